/*
 * Switches a mannequin between its normal and negative mesh sets by toggling a serialized list of
 * transforms. Awake records which of them start active. ToggleNegativeMesh(true) inverts that
 * snapshot and ToggleNegativeMesh(false) restores it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    public class MannequinDestructionController : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> toggleTransforms;
        private HashSet<Transform> enabledTransforms = new HashSet<Transform>();

        private void OnDestroy()
        {
            toggleTransforms.Clear();
            enabledTransforms.Clear();
        }
        
        private void Awake()
        {
            // The snapshot uses activeSelf, the object's own flag, so an inactive parent does not
            // affect it. It is taken in Awake, before any toggle can run.
            foreach (var iter in toggleTransforms)
            {
                if (iter.gameObject.activeSelf)
                {
                    enabledTransforms.Add(iter);
                }
            }
        }

        public void ToggleNegativeMesh(bool isNegative)
        {
            if (isNegative)
            {
                foreach (var xfrm in toggleTransforms)
                {
                    if (enabledTransforms.Contains(xfrm))
                        xfrm.gameObject.SetActive(false);
                    else
                        xfrm.gameObject.SetActive(true);
                }
            }
            else
            {
                foreach (var xfrm in toggleTransforms)
                {
                    if (enabledTransforms.Contains(xfrm))
                        xfrm.gameObject.SetActive(true);
                    else
                        xfrm.gameObject.SetActive(false);
                }
            }
        }
    }
}

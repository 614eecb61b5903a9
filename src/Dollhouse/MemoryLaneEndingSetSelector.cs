/*
 * On Start, reads the burnedEndMovie flag from the shared progress data and activates one of two
 * serialized object lists while deactivating the other, so only the set matching that ending
 * shows.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dollhouse
{
    public class MemoryLaneEndingSetSelector : MonoBehaviour
    {
        [SerializeField]
        List<Transform> burnedEndingSet = new List<Transform>();
        [SerializeField]
        List<Transform> unburnedEndingSet = new List<Transform>();

        void Start() {
            DollhouseAPI api = Singleton<DollhouseAPI>.Instance;

            // Both lists are set explicitly in each branch, so their active states in the scene
            // don't matter.
            if (api.progressData.burnedEndMovie) {
                foreach (Transform e in burnedEndingSet) {
                    e.gameObject.SetActive(true);
                }
                foreach (Transform e in unburnedEndingSet) {
                    e.gameObject.SetActive(false);
                }
            }
            else {
                foreach (Transform e in burnedEndingSet) {
                    e.gameObject.SetActive(false);
                }
                foreach (Transform e in unburnedEndingSet) {
                    e.gameObject.SetActive(true);
                }
            }
        }
    }
}//end of namespace

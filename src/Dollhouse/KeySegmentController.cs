/*
 * Forwards an interaction on this segment to the Key on it or an ancestor.
 */
using UnityEngine;

namespace Dollhouse
{
    public class KeySegmentController : MonoBehaviour
    {

        public void Interact(BoltEntity boltEnt)
        {
            GetComponentInParent<Key>().Interact(boltEnt);
        }

    }
}

/*
 * Caches the shared DollhouseAPI and returns early from trigger enter and exit for any collider
 * not tagged Player or Monster.
 */
using UnityEngine;

namespace Dollhouse
{
    public class EmilyAugmentField : MonoBehaviour
    {
        DollhouseAPI _api;
        bool somethingEntered;

        void Start() {
            _api = Singleton<DollhouseAPI>.Instance;
        }

        void OnTriggerEnter(Collider other) {
            if (other.tag != "Player" && other.tag != "Monster") {
                return;
            }
        }

        void OnTriggerExit(Collider other) {
            if (other.tag != "Player" && other.tag != "Monster") {
                return;
            }
        }
    }
}

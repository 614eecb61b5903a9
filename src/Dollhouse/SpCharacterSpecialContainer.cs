/*
 * Holds a SpecialKillableCharacterContainer value set in the Inspector and exposes it read-only
 * through data to other components.
 */
using UnityEngine;

namespace Dollhouse
{
    public class SpCharacterSpecialContainer : MonoBehaviour
    {
        [SerializeField]
        private SpecialKillableCharacterContainer _data;
        public SpecialKillableCharacterContainer data
        {
            get
            {
                return _data;
            }
        }
    }
}

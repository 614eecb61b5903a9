/*
 * Holds a CharacterRecordings value set in the Inspector and exposes it read-only through data.
 */
using UnityEngine;

namespace Dollhouse
{
    public class SpCharacterNormalContainer : MonoBehaviour
    {
        [SerializeField]
        private CharacterRecordings _data;
        public CharacterRecordings data
        {
            get
            {
                return _data;
            }
        }
    }
}

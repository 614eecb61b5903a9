/*
 * Any collider entering this trigger, with no tag check, makes characterSwitch show the character
 * of the configured type.
 */
using UnityEngine;
using Dollhouse.Mapgen;

namespace Dollhouse
{
    public class MemoryLaneLevelTrigger : MonoBehaviour
    {
        [SerializeField]
        KillableCharType type;

        [SerializeField]
        MemoryLaneCharacterSwitch characterSwitch;

        void OnTriggerEnter(Collider other)
        {
            characterSwitch.SwtichTo (type);
        }
    }
}

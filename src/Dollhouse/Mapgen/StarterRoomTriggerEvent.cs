/*
 * Passes a player's entry into this trigger on to room or hallway logic, but only for colliders
 * tagged Player that also carry a CharacterController. A room trigger calls the final-room event
 * on the TransitionalRoomController found among its parents. Any other trigger looks up the
 * hallway controller from the map node at its parent's position. It then reports the player's
 * BoltEntity as entering or leaving, depending on type.
 */
using Dollhouse.Mapgen;
using UnityEngine;

namespace Dollhouse.Mapgen
{
    public class StarterRoomTriggerEvent : MonoBehaviour
    {
        [SerializeField]
        private bool isRoomTrigger = false;
        public enum TriggerType
        {
            IntoTheLevel,
            OutFromTheLevel
        };
        public TriggerType type;

        DollhouseAPI _api;

        // Start is called before the first frame update
        void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.tag != "Player") return;
            if (!other.GetComponent<CharacterController>()) return;
            if (isRoomTrigger)
            {
                TransitionalRoomController tcurrentRoom = GetComponentInParent<TransitionalRoomController>();
                tcurrentRoom.FinalRoomEmilyEvent();
                return;
            }

            HallwayModelController hwm =  _api.mapgen.GetMapNodeModelController(_api.mapgen.GetMapNode(transform.parent.position)) as HallwayModelController;
            switch(type)
            {
                case TriggerType.IntoTheLevel:
                    hwm.EnteredHallways(other.GetComponent<BoltEntity>());
                    break;
                case TriggerType.OutFromTheLevel:
                // Any value other than IntoTheLevel, including values outside the enum, is handled
                // as an exit.
                default:
                    hwm.ExitedHallways(other.GetComponent<BoltEntity>());
                    break;
            }
        }
    }
}

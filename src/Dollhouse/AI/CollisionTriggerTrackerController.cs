/*
 * Tracks which player colliders and door interaction controllers are inside this object's trigger
 * volume, adding them on trigger enter and removing them on trigger exit, each matched by physics
 * layer. Each frame, while at least one player collider is inside, it calls OnContact on the
 * MonsterAIController that Start caches from this object or a parent. The door set is public so
 * other code can read it.
 */
using Dollhouse.Mapgen;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// We have to be a little sneaky to see what is in the collider. This script will help
/// </summary>
namespace Dollhouse.AI
{
    public class CollisionTriggerTrackerController : MonoBehaviour
    {
        /// <summary>
        /// Our monster ai.
        /// </summary>
        private MonsterAIController _ai;

        /// <summary>
        /// A set, so a collider reported as entering twice is still counted once, and a single exit
        /// clears it.
        /// </summary>
        private HashSet<Collider> playerColliders = new HashSet<Collider>();
        public HashSet<DoorMeshInteractionController> doors = new HashSet<DoorMeshInteractionController>();

        private void Start() {
            _ai = GetComponentInParent<MonsterAIController>();
        }

        private void Update() {
            if (playerColliders.Count > 0) {
                _ai.OnContact();
            }
        }

        private void OnTriggerEnter(Collider target) {
            if (target.gameObject.layer == LayerMask.NameToLayer("Player") && !playerColliders.Contains(target)) {
                playerColliders.Add(target);
            }

            if (target.gameObject.layer == LayerMask.NameToLayer("Interactive")) {
                DoorMeshInteractionController door = target.GetComponent<DoorMeshInteractionController>();
                // The Unity null check skips Interactive objects that lack a door component.
                if (door && !doors.Contains(door)) {
                    doors.Add(door);
                }
            }
        }

        private void OnTriggerExit(Collider target) {
            if (target.gameObject.layer == LayerMask.NameToLayer("Player") && playerColliders.Contains(target)) {
                playerColliders.Remove(target);
            }

            if (target.gameObject.layer == LayerMask.NameToLayer("Interactive")) {
                DoorMeshInteractionController door = target.GetComponent<DoorMeshInteractionController>();
                if (door && doors.Contains(door)) {
                    doors.Remove(door);
                }
            }
        }
    }
}//end of namespace

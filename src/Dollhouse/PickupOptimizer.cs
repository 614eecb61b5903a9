/*
 * Reduces network and physics work for pickups each frame. Once the level has loaded it keeps a
 * list of player entities, retaken when a new one appears, and makes pickup colliders ignore them.
 * Before load the server freezes the entity after 5 s; after load it unbinds the pickup transform
 * once after 10 s. With freezeFarEntities on, it idles the entity for far players' connections
 * and, on the server, freezes pickups that no player is near and that are still.
 */
using System.Collections.Generic;
using UnityEngine;
using Dollhouse;

namespace Dollhouse
{
    public class PickupOptimizer : Bolt.EntityBehaviour
    {
        [SerializeField] bool usePhysics = true;

        private DollhouseAPI _api;
        private float spawnTime;
        private Rigidbody[] rigs;
        private bool isFrozen;
        private bool isMoving;
        private bool isCloseToOnePlayer;
        private bool hasUnsetTransform;
        /// <summary>
        /// Players known at the last refresh; null until the level loads, and the early return
        /// before load keeps the distance loop from running while it is null.
        /// </summary>
        private List<BoltEntity> pEntities;

        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            spawnTime = Time.time;
            rigs = GetComponentsInChildren<Rigidbody>(true);
        }

        private bool HasNewPlayer()
        {
            foreach (BoltEntity p in _api.multiplayer.allPlayerEntities)
            {
                // Only additions are detected; a removed player stays in the list and is skipped
                // once it reads as null.
                if (!pEntities.Contains(p)) return true;
            }
            return false;
        }

        private void Update()
        {
            BoltEntity entity = base.entity;
            if (!entity.isAttached) return;

            // The player list is taken at load and retaken whenever a new player appears, so later
            // joiners are also ignored in collisions and checked for distance.
            if (_api.levelLoaded && (pEntities == null || HasNewPlayer()))
            {
                pEntities = new List<BoltEntity>(_api.multiplayer.allPlayerEntities);
                //Ignore player collisions
                if (entity.StateIs<IPickupState>())
                {
                    Collider[] cols = GetComponentsInChildren<Collider>();
                    foreach (Collider col in cols)
                    {
                        // Triggers keep detecting players; only solid colliders stop colliding
                        // with them.
                        if (col.isTrigger) continue;
                        foreach(BoltEntity playerEntity in pEntities)
                        {
                            // Each player entity's own Collider component is the one ignored.
                            Physics.IgnoreCollision(col, playerEntity.GetComponent<Collider>());
                        }
                    }
                }
            }
            else
            {
                if (!_api.levelLoaded)
                {
                    //Freeze immediately before player enters (to save network cost) - only for server
                    if (BoltNetwork.IsServer && !base.entity.isFrozen && base.entity.canFreeze && (Time.time - spawnTime) > 5)
                    {
                        // Checked each frame before load, but Freeze is only called while the
                        // entity is not already frozen and can freeze.
                        entity.Freeze(true);
                    }
                    return;
                }

                // Happens once, on the first frame at least 10 s after spawn with the level
                // loaded, and is skipped on frames that refresh the player list.
                if (_api.levelLoaded && (Time.time - spawnTime) > 10 && !hasUnsetTransform)
                {
                    hasUnsetTransform = true;
                    if (entity.StateIs<IPickupState>())
                    {
                        IPickupState state = base.entity.GetState<IPickupState>();

                        //Unregister transform as state might recycle and resend transform data
                        state.transform.ChangeTransforms(null);
                    }
                }
            }

            if (_api.features.freezeFarEntities)
            {
                isCloseToOnePlayer = false;
                foreach (BoltEntity pEntity in pEntities)
                {
                    if (pEntity == null) continue;
                    // Range is entitySyncDistanceMax map blocks; for example 4 and a MapBlockUnit
                    // of 8 give 32 units.
                    bool isCloseToStandardPlayer = (Vector3.Distance(pEntity.transform.position, transform.position) < _api.multiplayer.entitySyncDistanceMax * _api.mapgen.MapBlockUnit);
                    // For the player entity this client controls, also counts as near when the
                    // local player is swapped and the optimizer's perspective position is in
                    // range.
                    bool isCloseToTract = (pEntity.isAttached && pEntity.hasControl && _api.localPlayer.swapped && Vector3.Distance(_api.optimizer.PerspectivePosition, transform.position) < _api.multiplayer.entitySyncDistanceMax * _api.mapgen.MapBlockUnit);
                    if (isCloseToStandardPlayer || isCloseToTract)
                    {
                        isCloseToOnePlayer = true;
                        // Near players' connections get updates and far ones are idled; only the
                        // owner does this, and only for players with a controller.
                        if (entity.isOwner && pEntity.controller != null) entity.Idle(pEntity.controller, false);
                    }
                    else if (entity.isOwner && pEntity.controller != null) entity.Idle(pEntity.controller, true);
                }

                // Only the first rigidbody's velocity decides movement; no rigidbodies means not
                // moving.
                isMoving = (rigs != null && rigs.Length > 0) ? rigs[0].velocity.magnitude > .1f : false;


                if (!isCloseToOnePlayer && BoltNetwork.IsServer && !isMoving)
                {
                    // Freezing also waits for the 10 s transform unbinding.
                    if (entity.isOwner && !entity.isFrozen && entity.canFreeze && hasUnsetTransform)
                    {
                        isFrozen = true;
                        entity.Freeze(true);
                    }

                    if (usePhysics && rigs != null)
                    {
                        foreach (Rigidbody r in rigs)
                        {
                            if (!r.isKinematic) r.isKinematic = true;
                        }
                    }
                }
                else if (entity.isOwner && entity.isFrozen)
                {
                    // Any nearby player or movement unfreezes an owned frozen entity and lets its
                    // rigidbodies simulate again.
                    isFrozen = false;
                    entity.Freeze(false);
                    if (usePhysics && rigs != null)
                    {
                        foreach (Rigidbody r in rigs) r.isKinematic = false;
                    }
                }
            }
        }
    }
}

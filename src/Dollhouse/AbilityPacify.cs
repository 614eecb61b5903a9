/*
 * Runs the Pacify ability, which marks every player within effectRange of the user as unable to
 * attack for effectDuration. affectedPlayers maps each active user to the set it caught, so
 * overlapping uses by different users are tracked separately. CannotAttack reports whether a
 * player is in any set. EffectOn fills the set and hides the knife on the local controlled
 * player's HUD. A server-time coroutine waits out the duration, and EffectOff restores the HUD
 * only for players no other active user still covers. Setup and CleanUp empty the map.
 */
using Dollhouse;
using Dollhouse.AI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dollhouse
{
    public class AbilityPacify : Ability
    {
        [Header("Pacity Specific Variables")] [SerializeField]
        private float effectRange = 102.4f;

        /// <summary>
        /// Each key is a user with a running effect, and its value is the set of players caught at
        /// activation.
        /// </summary>
        Dictionary<BoltEntity, HashSet<BoltEntity>> affectedPlayers =
            new Dictionary<BoltEntity, HashSet<BoltEntity>>();

        /// <summary>
        /// Is the player an affected player of the Pacify ability
        /// </summary>
        /// <param name="playerEntity"></param>
        /// <returns></returns>
        public bool CannotAttack(BoltEntity playerEntity)
        {
            // This is a linear scan over all active users. It returns true as soon as any set
            // holds the player.
            foreach (HashSet<BoltEntity> sub in affectedPlayers.Values)
            {
                if (sub.Contains(playerEntity))
                {
                    return true;
                }
            }

            return false;
        }

        void Start()
        {
            _api = DollhouseAPI.Instance;
        }

        public override void Setup()
        {
            affectedPlayers.Clear();
        }

        public override void CleanUp()
        {
            base.CleanUp();
            affectedPlayers.Clear();
        }

        /// <summary>
        /// Applies the Ability's effect to the player
        /// </summary>
        /// <param name="playerEntity"></param>
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            // Any existing set for this user is replaced by a fresh one.
            this.affectedPlayers[playerEntity] = new HashSet<BoltEntity>();

            // The player list is walked once at activation, so players who enter the range later
            // are not affected.
            foreach (var ce in _api.multiplayer.allPlayerEntities)
            {
                //IF WITHIN RANGE, THEN APPLY EFFECTS
                if (Vector3.Distance(playerEntity.transform.position, ce.transform.position) < effectRange)
                {
                        this.affectedPlayers[playerEntity].Add(ce);
                        // HUD changes happen only on the client that controls the caught player.
                        // Other clients just record the player in the set.
                        if (_api.localPlayerEntity == ce && ce.hasControl)
                        {
                            _api.UI.hudDisplay.ShowTargetStatusEffect("AbilityPacify", effectDuration,
                                StatusEffectType.CANNOT_ATTACK);
                            _api.UI.hudDisplay.ShowKnife(false);
                        }
                }
            }

            StartCoroutine(EffectTracking(playerEntity));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            var startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            EffectOff(playerEntity);
        }

        public override void EffectOff(BoltEntity playerEntity)
        {
            base.EffectOff(playerEntity);
            if (affectedPlayers.ContainsKey(playerEntity))
            {
                foreach (var e in affectedPlayers[playerEntity])
                {
                    // Example: if A and B both catch C and A's effect ends first, C is still in
                    // B's set. C's knife stays hidden until B's effect also ends.
                    bool stillAffected = false;
                    foreach (var key in affectedPlayers.Keys)
                    {
                        if (key == playerEntity) continue;
                        if (affectedPlayers[key].Contains(e))
                        {
                            stillAffected = true;
                            break;
                        }
                    }

                    if (stillAffected) continue;

                    if (e == _api.localPlayerEntity && e.hasControl)
                    {
                        {
                            _api.UI.hudDisplay.ShowKnife(true);
                            //reverse what is applied
                            _api.UI.hudDisplay.HideTargetStatusEffect("AbilityPacify");
                        }
                    }
                }

                // The user's entry is removed only after the loop, because removing it while
                // iterating would invalidate the enumeration.
                affectedPlayers.Remove(playerEntity);
            }
        }
    }
}

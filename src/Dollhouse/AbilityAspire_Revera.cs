/*
 * Gives the Revera ability its effect: it plays the ability animation, runs a short camera
 * shockwave for the controlling player, and, on the owning peer, clears the cooldown of the
 * player's other loaded abilities. Update resets `cooldownGoodiesApplied` when the level is
 * exited. It rebuilds that table once per level start, so players who join late are still covered.
 * TrackingEffect runs for `effectDuration` on Bolt server time and then calls EffectOff, which
 * ends the activation that EffectOn began.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class AbilityAspire_Revera : Ability
    {
        /// <summary>
        /// True once `cooldownGoodiesApplied` has been built for the current level. Update sets it
        /// back to false after the level is exited, so the next level start rebuilds the table.
        /// </summary>
        bool isTracking = false;
        /// <summary>
        /// For each player entity, one `true` entry per ability slot that was loaded when tracking
        /// began. A player with 3 loaded slots gets [true, true, true].
        /// </summary>
        Dictionary<BoltEntity, List<bool>> cooldownGoodiesApplied = new Dictionary<BoltEntity, List<bool>>();
        void Update()
        {
            if (!BoltNetwork.IsRunning) return;
            if (BoltNetwork.IsConnected && _api.gameManager.IsSinglePlayer) return;

            var players = _api.multiplayer.allPlayerEntities.ToList();

            if (_api.exitedLevel && isTracking)
            {
                cooldownGoodiesApplied.Clear();
                isTracking = false;
            }

            if (!_api.levelStarted || _api.exitedLevel) return;

            // Runs only on the first Update after the level starts. It clears any earlier entries,
            // so a player who left is not carried over.
            if (_api.levelStarted && !isTracking)
            { // This is needed because all players might not be in the level at the same time and might start the game later
                cooldownGoodiesApplied.Clear();
                foreach (BoltEntity player in players)
                {
                    var state = player.GetState<IPlayerState>();
                    int abilitiesUsed = state.invBottles.abilityLoadedCount;

                    cooldownGoodiesApplied[player] = new List<bool>();
                    for (int i=0; i<abilitiesUsed; i++)
                    {
                        cooldownGoodiesApplied[player].Add(true);
                    }
                }
                isTracking = true;
            }

        }
        /// <summary>
        /// The animation goes through the PlayerController when there is one. Otherwise it drives
        /// the child Animator directly, setting the same trigger and animation ID by hand.
        /// </summary>
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            if (animationID != -1)
            {
                PlayerController.PlayerController controller = playerEntity.GetComponent<PlayerController.PlayerController>();
                if (controller != null)
                {
                    controller.DoAbilityAnimation(animationID);

                }
                else
                {
                    Animator anim = playerEntity.GetComponentInChildren<Animator>();
                    if (anim != null)
                    {
                        anim.SetTrigger("DoAbility");
                        anim.SetInteger("AbilityAnimID", animationID);
                    }
                }
            }

            StartCoroutine(TrackingEffect(playerEntity));

            // Only the owner writes `invBottles`, so non-owners stop after starting the visual
            // coroutine.
            if (!playerEntity.isOwner) return;
            // Reset the cooldown of all other equipped abilities that are not active
            var state = playerEntity.GetState<IPlayerState>();
            for (int i=0; i<state.invBottles.abilityLoadedCount; i++)
            {
                // Skips the slot that holds Revera itself, so using the ability does not refresh
                // its own cooldown.
                if ((int)abilityCode == state.invBottles.abilityIDs[i]) continue;
                int id = state.invBottles.abilityIDs[i];
                Ability otherAbility = _api.abilities.GetAbility(id, -1);
                // An ability that is still running keeps its cooldown. Only idle ones get a
                // last-use time of -1, which clears them.
                if (otherAbility.IsActive(playerEntity)) continue;
                state.invBottles.abilityLastUseTime[i] = -1;
            }
        }

        /// <summary>
        /// The pulse is set up only on the machine with control, so other peers just wait out the
        /// duration before EffectOff runs.
        /// </summary>
        IEnumerator TrackingEffect(BoltEntity playerEntity)
        {
            Camera playerCam = null;
            CameraFilterPack_Distortion_ShockWaveManualPulse pulseEffect = null;
            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                pulseEffect = playerCam.GetComponent<CameraFilterPack_Distortion_ShockWaveManualPulse>();
                if (pulseEffect != null)
                {
                    pulseEffect.PosX = 0.5f;
                    pulseEffect.PosY = 0.5f;
                    pulseEffect.enabled = true;
                    pulseEffect.Pulse();
                }
            }

            float startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                // Turns the shockwave filter off after 4 seconds even if the effect lasts longer.
                // With a 10-second duration, the filter is off from about 4s to 10s.
                if (pulseEffect != null && BoltNetwork.ServerTime - startTime > 4f && pulseEffect.enabled)
                {
                    pulseEffect.enabled = false;
                }
                yield return new WaitForEndOfFrame();
            }

            EffectOff(playerEntity);
        }

        
    }
}

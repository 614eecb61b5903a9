/*
 * Runs the Ghost ability, which shows a NO_FOCUS status to the controlling player for
 * effectDuration. On the owner it stamps lastSSDenyTime with server time. On other clients, if the
 * local player's sightSwap is active and the swarm manager's curMPFocus is this player, it calls
 * SwapRefresh. A coroutine timed on local Time.time, shifted while globally paused, then hides the
 * status and calls EffectOff.
 */
using Dollhouse;
using UnityEngine;
using System.Collections;

namespace Dollhouse
{
    public class AbilityGhost : Ability
    {
        /// <summary>
        /// Applies the Ability's effect to the player
        /// </summary>
        /// <param name="playerEntity"></param>
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);
            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            if (playerEntity.isOwner)
            {
                // Only the owner writes this networked state field; other clients receive it
                // through replication.
                playerState.lastSSDenyTime = BoltNetwork.ServerTime;
            }

            // This check runs only on clients where the user is not the local player.
            if (playerEntity != _api.localPlayerEntity)
            {
                BoltEntity localPlayer = _api.localPlayerEntity;
                if (_api.abilities.sightSwap.IsActive(localPlayer) &&
                    _api.swarmManager.curMPFocus == playerEntity)
                {
                    _api.swarmManager.SwapRefresh();
                }
            }

            StartCoroutine(EffectTracking(playerEntity));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            if (playerEntity.hasControl)
            {
                _api.UI.hudDisplay.ShowTargetStatusEffect("AbilityGhost", effectDuration, StatusEffectType.NO_FOCUS);
            }

            var startTime = Time.time;
            while (Time.time - startTime < effectDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            if (playerEntity.hasControl)
            {
                _api.UI.hudDisplay.HideTargetStatusEffect("AbilityGhost");
            }
            EffectOff(playerEntity);
        }

        /// <summary>
        /// The override only defers to the base EffectOff.
        /// </summary>
        public override void EffectOff(BoltEntity playerEntity)
        {
            base.EffectOff(playerEntity);
        }
    }
}

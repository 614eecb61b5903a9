/*
 * Runs the Disguise ability, which writes a character to the player's networked disguiseID for
 * effectDuration. A character belonging to another player whose killTarget is this player is
 * preferred. If there is none, a random playable character index is used. The PlayerController
 * disguise is restarted, and the controlling player sees a HIDDEN status. A coroutine timed on
 * local Time.time, shifted while paused and cut short on level exit, then clears the disguise and
 * calls EffectOff.
 */
using System.Collections;
using Dollhouse;
using UnityEngine;
using System.Linq;
using Dollhouse.AI;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class AbilityDisguise : Ability
    {
        /// <summary>
        /// Applies the Ability's effect to the player
        /// </summary>
        /// <param name="playerEntity"></param>
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);
            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            // These are the players currently hunting the user. Random.Range with ints excludes
            // the upper bound, so with two hunters the index is 0 or 1.
            var inThreatList = _api.multiplayer.allPlayerEntities.Where(
                p => p != playerEntity && p.GetState<IPlayerState>().killTarget == playerEntity).ToList();
            if (inThreatList.Count > 0)
            {
                BoltEntity curPlayer = inThreatList[Random.Range(0, inThreatList.Count)];
                playerState.disguiseID = curPlayer.GetState<IPlayerState>().characterID;
            }
            else
            {
                playerState.disguiseID = Random.Range(0, _api.upgradeData.playableCharacters.Count);
            }

            if (playerEntity.hasControl)
            {
                _api.UI.hudDisplay.ShowTargetStatusEffect("AbilityDisguise", effectDuration, StatusEffectType.HIDDEN);
            }

            PlayerController.PlayerController pController = playerEntity.GetComponent<PlayerController.PlayerController>();
            // Stopping any running disguise first makes a repeat use restart with the full
            // duration.
            pController.StopDisguise();
            pController.DoDisguise(effectDuration, false);

            StartCoroutine(EffecTracking(playerEntity));
        }

        IEnumerator EffecTracking(BoltEntity playerEntity)
        {
            var startTime = Time.time;
            while (Time.time - startTime < effectDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                if (_api.exitedLevel) break;

                yield return new WaitForEndOfFrame();
            }

            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            // -1 marks that no disguise is active.
            playerState.disguiseID = -1;
            if (playerEntity.hasControl)
            {
                _api.UI.hudDisplay.HideTargetStatusEffect("AbilityDisguise");
            }
            EffectOff(playerEntity);
        }
    }
}

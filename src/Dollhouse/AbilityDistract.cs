/*
 * Runs the Distract ability, which spawns a networked decoy of the player and tears it down when
 * the effect ends. CanIUse allows a use only when the ability is inactive on the player and no
 * decoy is stored in invBottles.decoyEntity. EffectOn shows HUD status, starts the tracking
 * coroutine and, on the owner, creates and records the decoy. The coroutine ends the effect when
 * its timer runs out or the decoy hides. EffectOff destroys the decoy on the owner, then hides the
 * HUD status and calls the base class.
 */
using System.Collections;
using Dollhouse;
using UnityEngine;
using Dollhouse.AI;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class AbilityDistract : Ability
    {
        /// <summary>
        /// Determines if player can use the ability.
        /// </summary>
        /// <param name="playerEntity"></param>
        /// <param name="ray"></param>
        /// <param name="hit"></param>
        /// <returns></returns>
        public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
        {
            // No raycast is done; hit is assigned only because it is an out parameter.
            hit = new RaycastHit();
            IPlayerState pState = playerEntity.GetState<IPlayerState>();
            if (pState == null)
            {
                return false;
            }

            // A stored decoy blocks another use until EffectOff clears the reference.
            return !IsActive(playerEntity) && pState.invBottles.decoyEntity == null;
        }

        /// <summary>
        /// Applies the Ability's effect to the player
        /// </summary>
        /// <param name="playerEntity"></param>
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);
            if (playerEntity.hasControl)
            {
                _api.UI.hudDisplay.ShowTargetStatusEffect("AbilityDistract", effectDuration, StatusEffectType.HIDDEN);
            }
            else if (!_api.gameManager.IsSinglePlayer && _api.localPlayerEntity != playerEntity)
            {
                IPlayerState lpState = _api.localPlayerEntity.GetState<IPlayerState>();
                if (lpState != null && lpState.killTarget == playerEntity)
                {
                    _api.UI.hudDisplay.ShowTargetStatusEffect("AbilityDistract", effectDuration, StatusEffectType.DIRECT_DISABLED);
                }
            }

            StartCoroutine(EffectTracking(playerEntity));

            // Only the owner creates the decoy, so each use spawns at most one. The
            // CustomSinglePlayerProgress debug load mode returns before any decoy is made.
            if (!playerEntity.isOwner) return;
            if (_api.gameManager.t_debug.loadMode == GameController.DebugSettings.TestLoadType.CustomSinglePlayerProgress) return;
            
            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            BoltEntity decoy = BoltNetwork.Instantiate(BoltPrefabs.PlayerDecoyPrefab, playerEntity.transform.position, playerEntity.transform.rotation);
            SmartAIController sm = decoy.GetComponent<SmartAIController>();
            // SetID links the decoy to the player and passes the character and skin IDs.
            sm.SetID(playerEntity, playerState.characterID, playerState.skinID);
            playerState.invBottles.decoyEntity = decoy;
        }

        IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            yield return new WaitForSeconds(0.25f); //roughly wait until the player has hidden after using this
            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            // The decoy is read after the wait. If no decoy exists, sManager is null and the loop
            // ends on the timer alone.
            SmartAIController sManager = playerState.invBottles.decoyEntity != null ? playerState.invBottles.decoyEntity.GetComponent<SmartAIController>() : null;

            var startTime = BoltNetwork.ServerTime;
            // The loop stops one second before effectDuration, or as soon as the decoy is hidden.
            // With effectDuration 8 and no early hide, EffectOff runs about 0.25 + 7 + 1.5 = 8.75
            // s after use.
            while (BoltNetwork.ServerTime - startTime < effectDuration - 1 && (!sManager || !sManager.isHidden))
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                if (_api.exitedLevel) break;

                float curProgress = BoltNetwork.ServerTime - startTime;
                yield return new WaitForEndOfFrame();
            }

            // If the timer ended the loop while the decoy was still out, the owner tells its AI
            // state to hide.
            if (playerEntity.isOwner && sManager && !sManager.isHidden)
            {
                IAIState state = sManager.state;
                state.Hide();
            }

            yield return new WaitForSeconds(1.5f); //catch for other players to get state of active
            EffectOff(playerEntity);
        }

        public override void EffectOff(BoltEntity playerEntity)
        {
            if (playerEntity.isOwner)
            {
                IPlayerState playerState = playerEntity.GetState<IPlayerState>();
                if (playerState.invBottles.decoyEntity != null)
                {
                    // BoltNetwork.Destroy is called only by the owner. The reference is cleared
                    // afterwards whether or not a decoy was present.
                    BoltNetwork.Destroy(playerState.invBottles.decoyEntity.gameObject);
                }

                playerState.invBottles.decoyEntity = null;
            }

            // The HUD status is hidden on every client, including those that never showed it.
            _api.UI.hudDisplay.HideTargetStatusEffect("AbilityDistract");
            base.EffectOff(playerEntity);
        }
    }
}

/*
 * Runs the Reveal ability, which exposes threats to the user for effectDuration. For the
 * controlling player, ShowThreats adds the outline layers to the RevealCamera and puts HUD
 * interest indicators on active mannequins and on monsters or hunting players; HideThreats
 * reverses this at the end. In multiplayer, the coroutine runs on every client and checks the
 * players each frame. Those whose killTarget is the user are outlined on the user's client, and on
 * their own client they see a REVEALED status. The timer uses server time and shifts while
 * globally paused.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dollhouse.AI;
using Dollhouse.PlayerController;
using UnityEngine;
using Bolt;

namespace Dollhouse
{
    public class AbilityReveal : Ability
    {
        public float revealDistance;

        [Header("Reveal Specific Variables")]
        public Color visualEffectRingColor = Color.red;

        void Start()
        {
            _api = DollhouseAPI.Instance;
        }

        /// <summary>
        /// Applies the Ability's effect to the player
        /// </summary>
        /// <param name="playerEntity"></param>
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            // An animationID of -1 skips the animation. Otherwise the PlayerController plays it,
            // or a child Animator gets the DoAbility trigger and AbilityAnimID.
            if (animationID != -1)
            {
                PlayerController.PlayerController pc = playerEntity.GetComponent<PlayerController.PlayerController>();
                if (pc != null)
                {
                    pc.DoAbilityAnimation(animationID);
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

            // Server time is passed as the start so every client times the effect on the same
            // clock.
            StartCoroutine(EffectTracking(playerEntity, BoltNetwork.ServerTime));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity, float startTime)
        {
            Camera playerCam = null;
            // Only the controlling client opens the reveal camera and indicators. Other clients
            // only run the per-player pass below.
            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                ShowThreats(playerCam);
            }

            // The player list is copied once, so players added later are not checked. Entries that
            // become null or detached are skipped in the loop.
            var allPlayers = _api.multiplayer.allPlayerEntities.ToList();
            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                // While paused, the loop yields one extra frame here and then still runs the
                // player pass before its normal yield.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                if (!_api.gameManager.IsSinglePlayer)
                {
                    foreach (BoltEntity pEntity in allPlayers)
                    {
                        if (pEntity == null || !pEntity.isAttached) continue;
                        if (playerEntity == pEntity) continue; //you don't target yourself
                        IPlayerState pState = pEntity.GetState<IPlayerState>();
                        PlayerController.PlayerController pController =
                            pEntity.GetComponent<PlayerController.PlayerController>();
                        // A hunter for whom Helpers.LoadedAugment reports the WardrobeAugment with
                        // 3 is revealed only within veil_revealRange of the user. Any other hunter
                        // is revealed at any distance.
                        if (Helpers.LoadedAugment(pEntity, PlayerUpgradeType.WardrobeAugment, 3))
                        {
                            if (pState.killTarget == playerEntity &&
                                Vector3.Distance(pEntity.transform.position, playerEntity.transform.position) <
                                _api.augments.wardrobe.veil_revealRange)
                            {
                                // The user's client draws the outline, and the hunter's own client
                                // shows the REVEALED status. Other clients do nothing. The
                                // isShowingOutline check keeps RevealTarget from being called
                                // again every frame.
                                if (playerEntity.hasControl)
                                {
                                    if (!pController.isShowingOutline)
                                    {
                                        pController.RevealTarget();
                                    }
                                }
                                else if (pController.entity.hasControl)
                                {
                                    _api.UI.hudDisplay.ShowTargetStatusEffect("Revealed", 10, StatusEffectType.REVEALED);
                                }
                            }
                            else
                            {
                                // A hunter with the augment that moves out of range, or stops
                                // targeting the user, has its outline removed or its status
                                // hidden.
                                if (playerEntity.hasControl)
                                {
                                    if (pController.isShowingOutline)
                                    {
                                        pController.UnrevealTarget();
                                    }
                                }
                                else if (pController.entity.hasControl)
                                {
                                    _api.UI.hudDisplay.HideTargetStatusEffect("Revealed");
                                }
                            }
                        }
                        else if (pState.killTarget == playerEntity)
                        {
                            if (playerEntity.hasControl)
                            {
                                if (!pController.isShowingOutline)
                                {
                                    pController.RevealTarget();
                                }
                            }
                            else if (pController.entity.hasControl)
                            {
                                _api.UI.hudDisplay.ShowTargetStatusEffect("Revealed", 10, StatusEffectType.REVEALED);
                            }
                        }
                        else
                        {
                            // Players not targeting the user are cleared every frame, so a target
                            // change during the effect is picked up on the next frame.
                            if (playerEntity.hasControl)
                            {
                                if (pController.isShowingOutline)
                                {
                                    pController.UnrevealTarget();
                                }
                            }
                            else if (pController.entity.hasControl)
                            {
                                _api.UI.hudDisplay.HideTargetStatusEffect("Revealed");
                            }
                        }
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            // Only the controlling client opened the threat view, so only that client closes it.
            if (playerEntity.hasControl)
            {
                HideThreats(playerCam);
            }

            EffectOff(playerEntity);
        }

        /// <summary>
        /// ShowThreats enables the PlayerOutline and MonsterOutline layers on the RevealCamera
        /// using bitwise OR, so a bit that is already set stays set. It then adds indicators and
        /// shows the threat indicator panel.
        /// </summary>
        private void ShowThreats(Camera playerCam)
        {
            Camera c = playerCam.transform.Find("RevealCamera").GetComponent<Camera>();
            c.cullingMask |= 1 << LayerMask.NameToLayer("PlayerOutline");
            c.cullingMask |= 1 << LayerMask.NameToLayer("MonsterOutline");
            c.gameObject.SetActive(true);
            // Mannequins get indicators in every mode, but only the ones that are not inactive.
            foreach (MonsterAIController mon in _api.swarmManager.curEnemyMannequins)
            {
                if (!mon.isInactive)
                {
                    _api.UI.hudDisplay.InterestIndicatorAdd(mon.motionController.transform, InterestIndicatorType.Mannequin);
                }

            }

            // In single player, each active monster is outlined for effectDuration and marked. In
            // multiplayer, players whose killTarget is the local player are marked as Monster and
            // every other player's indicator is removed.
            if (_api.gameManager.IsSinglePlayer)
            {
                foreach (MonsterAIController mon in _api.swarmManager.Monsters.Values)
                {
                    if (!mon.isInactive)
                    {
                        mon.motionController.RevealTarget(effectDuration);
                        _api.UI.hudDisplay.InterestIndicatorAdd(mon.motionController.transform, InterestIndicatorType.Monster);
                    }
                }
            }
            else
            {
                foreach (var pE in _api.multiplayer.allPlayerEntities)
                {
                    IPlayerState pState = pE.GetState<IPlayerState>();
                    if (pState.killTarget == _api.localPlayerEntity)
                    {
                        _api.UI.hudDisplay.InterestIndicatorAdd(pE.transform, InterestIndicatorType.Monster);
                    }
                    else
                    {
                        _api.UI.hudDisplay.InterestIndicatorRemove(pE.transform);
                    }
                }
            }
            _api.UI.hudDisplay.ShowThreatsIndicators();
        }

        /// <summary>
        /// HideThreats removes the indicators that ShowThreats may have added. In single player
        /// this covers every monster, active or not. In multiplayer it covers every player except
        /// the local one.
        /// </summary>
        private void HideThreats(Camera playerCam)
        {
            foreach (MonsterAIController mon in _api.swarmManager.curEnemyMannequins)
            {
                if (!mon.isInactive)
                {
                    _api.UI.hudDisplay.InterestIndicatorRemove(mon.motionController.transform);
                }
            }

            if (_api.gameManager.IsSinglePlayer)
            {
                foreach (MonsterAIController mon in _api.swarmManager.Monsters.Values)
                {
                    _api.UI.hudDisplay.InterestIndicatorRemove(mon.motionController.transform);
                }
            }
            else
            {
                foreach (BoltEntity pEntity in _api.multiplayer.allPlayerEntities)
                {
                    if (pEntity == _api.localPlayerEntity) continue;
                    PlayerController.PlayerController pController =
                        pEntity.GetComponent<PlayerController.PlayerController>();
                    _api.UI.hudDisplay.InterestIndicatorRemove(pController.transform);
                }
            }

            // Only the two outline bits are cleared. The camera is deactivated only when no other
            // layer bits remain, so layers added by other code keep it running. If the mask held
            // just these two layers, it becomes 0 and the camera is turned off.
            Camera c = playerCam.transform.Find("RevealCamera").GetComponent<Camera>();
            c.cullingMask &= ~(1 << LayerMask.NameToLayer("PlayerOutline"));
            c.cullingMask &= ~(1 << LayerMask.NameToLayer("MonsterOutline"));
            if (c.cullingMask == 0)
            {
                c.gameObject.SetActive(false);
            }
        }
    }
}

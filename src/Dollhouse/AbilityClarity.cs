/*
 * Runs the Clarity ability. When the effect starts, it plays the ability animation and starts a
 * coroutine timed on server time. For the controlling player only, the coroutine turns on the
 * OutLineCamW child camera of the player camera and gives it a white crease-shading outline. The
 * outline fades over the last fifth of effectDuration, and the camera is turned off before
 * EffectOff is called. While the game is globally paused, the start time is pushed forward so
 * paused frames do not count toward the duration.
 */
using System.Collections;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.AI;
using UnityEngine;

namespace Dollhouse
{
    public class AbilityClarity : Ability
    {
        /// <summary>
        /// highlightThickness is the starting crease intensity, and it also scales how fast the
        /// outline fades at the end.
        /// </summary>
        [Header("Clarity Specific Variables")]
        public float highlightThickness;
        public Shader applyWhite;
        public Color visualEffectRingColor;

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

            // An animationID of -1 means no animation. Otherwise the PlayerController plays it,
            // and an entity without one falls back to the DoAbility trigger and AbilityAnimID on a
            // child Animator.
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

            // Passing server time as the start lets every client measure the duration on the
            // shared clock.
            StartCoroutine(EffectTracking(playerEntity, BoltNetwork.ServerTime));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity, float startTime)
        {
            Camera playerCam = null;
            Camera revealCam = null;
            UnityStandardAssets.ImageEffects.CreaseShading creaseEffectW = null;
            // Only the controlling client gets the outline. Elsewhere creaseEffectW and revealCam
            // stay null, so the fade and the shutdown below are skipped.
            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                revealCam = playerCam.transform.Find("OutLineCamW").GetComponent<Camera>();
                revealCam.gameObject.SetActive(true);
                creaseEffectW = revealCam.GetComponent<UnityStandardAssets.ImageEffects.CreaseShading>();
                creaseEffectW.creaseApplyShader = applyWhite;
                creaseEffectW.intensity = highlightThickness;
            }

            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    // Moving startTime forward by each paused frame's time freezes the remaining
                    // duration while paused.
                    startTime += Time.deltaTime;
                }

                float currDurationLeft = effectDuration - (BoltNetwork.ServerTime - startTime);

                // With effectDuration 10, fading starts at 2 s left. Each frame removes
                // intensity*deltaTime*(highlightThickness/2), so the intensity decays in
                // proportion to its current value instead of dropping linearly to zero.
                if (creaseEffectW && currDurationLeft <= effectDuration * 0.2f)
                {
                    creaseEffectW.intensity -=
                        creaseEffectW.intensity * Time.deltaTime * (highlightThickness / (effectDuration * 0.2f));
                }

                yield return new WaitForEndOfFrame();
            }

            if (revealCam)
            {
                revealCam.gameObject.SetActive(false);
            }

            EffectOff(playerEntity);
        }
    }
}

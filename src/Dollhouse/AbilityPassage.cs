/*
 * Drives the Passage ability's visuals. It plays the ability animation and starts a server-time
 * coroutine. For the controlling player, the coroutine enables the OutLineCamG and OutLineCamY
 * child cameras of the player camera with green and yellow crease-shading outlines at
 * highlightThickness. Both outlines fade over the last fifth of effectDuration and are turned off
 * before EffectOff. Paused frames push the start time forward so they do not count.
 */
using System.Collections;
using Dollhouse;
using UnityEngine;
using Bolt;
using System.Collections.Generic;

namespace Dollhouse
{
    /// <summary>
    /// Class that represents the pass-through ability that lets a player 'pass-through' the monster by teleporting to the other side of them.
    /// If ouline imageEffect made it so monsters were only visible to the playes themselves and monster team then this ability would work better
    /// </summary>
    public class AbilityPassage : Ability
    {
        /// <summary>
        /// The two shaders are assigned to the outline cameras on every use. highlightThickness is
        /// both the starting intensity and the fade-rate scale.
        /// </summary>
        [Header("Passage Specific Visual Effect Variables")] [SerializeField]
        private Shader yellow;
        [SerializeField]
        private Shader green;
        [SerializeField]
        private float highlightThickness;
        [SerializeField] private Color visualEffectRingColor;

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

            //atempt to mod the visual effects
            StartCoroutine(EffectTracking(playerEntity, BoltNetwork.ServerTime));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity, float startTime)
        {
            Camera playerCam = null;
            UnityStandardAssets.ImageEffects.CreaseShading creaseEffectY = null;
            UnityStandardAssets.ImageEffects.CreaseShading creaseEffectG = null;
            // Only the controlling client touches the outline cameras. Elsewhere both effects stay
            // null and playerCam stays null.
            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                creaseEffectG = playerCam.transform.Find("OutLineCamG").GetComponent<UnityStandardAssets.ImageEffects.CreaseShading>();
                creaseEffectY = playerCam.transform.Find("OutLineCamY").GetComponent<UnityStandardAssets.ImageEffects.CreaseShading>();

                creaseEffectG.creaseApplyShader = green;
                creaseEffectY.creaseApplyShader = yellow;
                
                // The shaders are set before the cameras are enabled, so the first rendered frame
                // already uses them.
                creaseEffectY.gameObject.SetActive(true);
                creaseEffectG.gameObject.SetActive(true);
                creaseEffectG.intensity = highlightThickness;
                creaseEffectY.intensity = highlightThickness;
            }

            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                float currDurationLeft = effectDuration - (BoltNetwork.ServerTime - startTime);

                // The hasControl guard is needed because the effects are null on other clients.
                // With effectDuration 5, fading starts at 1 s left, and each frame both
                // intensities lose intensity*deltaTime*highlightThickness.
                if (playerEntity.hasControl && currDurationLeft <= effectDuration * 0.2f)
                {
                    creaseEffectG.intensity -=
                        creaseEffectG.intensity * Time.deltaTime * (highlightThickness / (effectDuration * 0.2f));
                    creaseEffectY.intensity -=
                        creaseEffectY.intensity * Time.deltaTime * (highlightThickness / (effectDuration * 0.2f));

                }

                yield return new WaitForEndOfFrame();
            }

            // playerCam is only non-null on the controlling client, which is the one that enabled
            // the cameras.
            if (playerCam != null)
            {
                creaseEffectY.gameObject.SetActive(false);
                creaseEffectG.gameObject.SetActive(false);

            }

            EffectOff(playerEntity);
        }
    }
}

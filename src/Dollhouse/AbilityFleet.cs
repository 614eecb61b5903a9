/*
 * Runs the Fleet ability. It broadcasts ApplyInfiniteStamina to the owner or controller, plays the
 * ability animation, and starts a coroutine timed on server time. For the controlling player, the
 * coroutine records the camera's field of view and turns on the fleet image effect. It then eases
 * the field of view toward maxFoV, then toward minFoV, then back toward the recorded default. At
 * the end it turns the effect off, sets the default exactly, and calls EffectOff. Paused frames
 * push the start time forward.
 */
using Dollhouse;
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    public class AbilityFleet : Ability
    {
        [Header("Fleet Specific Visual Effect Variables")]
        public float minFoV = 45f;

        public float maxFoV = 120f;
        public float distortSpeed = 5f;
        /// <summary>
        /// This is -1 until a controlled use records the camera's field of view. It is a single
        /// field on the component and is read back when the effect ends.
        /// </summary>
        private float defaultFoV = -1;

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
            // BroadcastMessage reaches the entity and its children. DontRequireReceiver avoids an
            // error when no component handles the message.
            if (playerEntity.isOwner || playerEntity.hasControl)
            {
                playerEntity.BroadcastMessage("ApplyInfiniteStamina", SendMessageOptions.DontRequireReceiver);
            }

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

            StartCoroutine(EffectTracking(playerEntity));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            ImageEffectsController imCon = null;
            Camera playerCam = null;
            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                // The field of view is captured before any change so it can be restored when the
                // effect ends.
                defaultFoV = playerCam.fieldOfView;
                imCon = playerCam.GetComponent<ImageEffectsController>();
            }

            if (imCon)
            {
                imCon.SetFleetAnimTarget(1f);
            }

            var startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                if (playerCam)
                {
                    float currProgress = BoltNetwork.ServerTime - startTime;
                    // The phases use absolute seconds, not fractions of the duration. From 0 to
                    // 0.4 s the view widens, but only while it is below maxFoV. From 0.4 to 0.8 s
                    // it narrows, and from 0.8 s it returns. At 60 fps with distortSpeed 5, t is
                    // about 0.083, so a frame moves 60 toward 120 by about 5 degrees.
                    if (currProgress < (0.4f) && playerCam.fieldOfView < maxFoV)
                    {
                        playerCam.fieldOfView =
                            Mathf.Lerp(playerCam.fieldOfView, maxFoV, Time.deltaTime * distortSpeed);
                    }
                    else if (currProgress >= (0.4f) && currProgress < 0.8f)
                    {
                        playerCam.fieldOfView =
                            Mathf.Lerp(playerCam.fieldOfView, minFoV, Time.deltaTime * distortSpeed);
                    }
                    else if (currProgress >= 0.8f)
                    {
                        playerCam.fieldOfView =
                            Mathf.Lerp(playerCam.fieldOfView, defaultFoV, Time.deltaTime * distortSpeed);
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            if (imCon)
            {
                imCon.SetFleetAnimTarget(0f);
            }

            if (playerCam)
            {
                // Lerp only approaches its target, so the default is set exactly here.
                playerCam.fieldOfView = defaultFoV;
            }

            EffectOff(playerEntity);
        }
    }
}

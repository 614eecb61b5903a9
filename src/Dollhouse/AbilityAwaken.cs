/*
 * Gives the Awaken ability its effect: it plays the ability animation, shows an "AbilityAwaken"
 * status on the HUD for the controlling player, and, after a half-second delay, fires a camera
 * shockwave pulse near the lower-right of the screen. The effect lasts `effectDuration` seconds of
 * Bolt server time. The timer is pushed back while the game is globally paused, and it ends early
 * if the level is exited. On both paths the HUD status is hidden and EffectOff is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    public class AbilityAwaken : Ability
    {
        void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }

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
            if (playerEntity.hasControl) {
                _api.UI.hudDisplay.ShowTargetStatusEffect("AbilityAwaken", effectDuration, StatusEffectType.INFINITE_FOCUS);
            }
            StartCoroutine(TrackingEffect(playerEntity));
        }

        IEnumerator TrackingEffect(BoltEntity playerEntity)
        {
            // The pulse starts 0.5 s after activation, but the HUD status is already shown in
            // EffectOn.
            yield return new WaitForSeconds(0.5f);
            Camera playerCam = null;
            CameraFilterPack_Distortion_ShockWaveManualPulse pulseEffect = null;
            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                pulseEffect = playerCam.GetComponent<CameraFilterPack_Distortion_ShockWaveManualPulse>();
                if (pulseEffect != null)
                {
                    // Screen-space center of the pulse, near the right edge and the bottom.
                    pulseEffect.PosX = 0.93f;
                    pulseEffect.PosY = 0.1f;
                    pulseEffect.enabled = true;
                    pulseEffect.Pulse();
                }
            }

            float startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                // Leaving the level ends the loop at once, so the status is still hidden and
                // EffectOff still runs.
                if (_api.exitedLevel) 
                    break;

                // Each paused frame moves `startTime` forward by that frame's delta, so paused
                // time does not count against the duration.
                if (_api.enableGlobalPausing && _api.localPlayer.paused) 
                    startTime += Time.deltaTime;

                // The shockwave filter is switched off once 4 seconds have passed, while the
                // effect itself can go on.
                if (BoltNetwork.ServerTime - startTime > 4f && pulseEffect != null && pulseEffect.enabled)
                {
                    pulseEffect.enabled = false;
                }
                yield return new WaitForEndOfFrame();
            }

            if (playerEntity.hasControl)
            {
                _api.UI.hudDisplay.HideTargetStatusEffect("AbilityAwaken");
            }

            EffectOff(playerEntity);
        }
    }
}

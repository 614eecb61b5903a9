/*
 * Gives Vesper's ability its effect: for the controlling player it drives the Vesper screen effect
 * to 1 and shows an "AbilityVesper" HUD status. It waits `effectDuration` seconds of Bolt server
 * time, or until the level is exited, then sets the effect target back to 0, hides the status and
 * calls EffectOff. Other peers run only the wait and EffectOff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class AbilityVisage_Vesper : Ability
    {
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
            StartCoroutine(TrackedEffect(playerEntity));
        }

        IEnumerator TrackedEffect(BoltEntity playerEntity)
        {
            ImageEffectsController imCon = null;
            if (playerEntity.hasControl)
            {
                imCon = _api.localPlayer.playerCam.GetComponent<ImageEffectsController>();
                // The target value is handed to ImageEffectsController, which is what moves the
                // effect toward it. This method only sets it to 1 at the start and to 0 at the
                // end.
                imCon.SetVesperAnimTarget(1f);
                _api.UI.hudDisplay.ShowTargetStatusEffect("AbilityVesper", effectDuration, StatusEffectType.INFINITE_FLASH);

            }

            float startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                if (_api.exitedLevel)
                    break;
                yield return new WaitForEndOfFrame();
            }

            // `imCon` is set only on the controlling peer, so the reset and HUD hide happen there
            // alone.
            if (imCon)
            {
                imCon.SetVesperAnimTarget(0f);
                _api.UI.hudDisplay.HideTargetStatusEffect("AbilityVesper");
            }

            base.EffectOff(playerEntity);
        }
    }
}

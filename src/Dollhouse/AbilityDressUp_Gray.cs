/*
 * Plays the ability animation, then applies a timed disguise effect. The locally controlled
 * entity's HUD shows a status icon, and every other entity has its disguise restarted for
 * effectDuration. The caster's disguiseID is set to 13. EffectTracking waits out the duration on
 * BoltNetwork.ServerTime, stopping early if the level is exited. It then hides the icon, resets
 * disguiseID to -1 and calls base.EffectOff.
 */
using Dollhouse.PlayerController;
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
	public class AbilityDressUp_Gray : Ability
	{
		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);
			if (animationID != -1)
			{
				PlayerController.PlayerController playerController = playerEntity.GetComponent<PlayerController.PlayerController>();
				if (playerController != null)
				{
					playerController.DoAbilityAnimation(animationID);
				}
				else
				{
					Animator animator = playerEntity.GetComponentInChildren<Animator>();
					if (animator != null)
					{
						animator.SetTrigger("DoAbility");
						animator.SetInteger("AbilityAnimID", animationID);
					}
				}
			}
			StartCoroutine(EffectTracking(playerEntity));
		}

		private IEnumerator EffectTracking(BoltEntity playerEntity)
		{
			foreach (BoltEntity allPlayerEntity in _api.multiplayer.allPlayerEntities)
			{
				// The locally controlled entity gets the HUD icon. Every other entity, including
				// the caster when it is remote, has its disguise stopped and restarted for
				// effectDuration.
				if (allPlayerEntity.hasControl)
				{
					_api.UI.hudDisplay.ShowTargetStatusEffect("AbilityGray", base.effectDuration, StatusEffectType.VIRUS);
				}
				else if (allPlayerEntity.hasControl && allPlayerEntity != playerEntity)
				{
					_api.UI.hudDisplay.ShowTargetStatusEffect("AbilityGray", base.effectDuration, StatusEffectType.INFECETED);
				}
				else
				{
					PlayerController.PlayerController playerController = allPlayerEntity.GetComponent<PlayerController.PlayerController>();
					playerController.StopDisguise();
					playerController.DoDisguise(base.effectDuration, true);
				}
				IPlayerState state = playerEntity.GetState<IPlayerState>();
				state.disguiseID = 13;
			}
			float startTime = BoltNetwork.ServerTime;
			while (BoltNetwork.ServerTime - startTime < base.effectDuration)
			{
				if (_api.exitedLevel)
				{
					break;
				}
				yield return new WaitForEndOfFrame();
			}
			foreach (BoltEntity allPlayerEntity in _api.multiplayer.allPlayerEntities)
			{
				if (allPlayerEntity.hasControl)
				{
					_api.UI.hudDisplay.HideTargetStatusEffect("AbilityGray");
				}
				IPlayerState state = playerEntity.GetState<IPlayerState>();
				state.disguiseID = -1;
			}
			base.EffectOff(playerEntity);
		}
	}
}

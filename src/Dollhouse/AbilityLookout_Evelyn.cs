/*
 * Plays the ability animation and runs a crystal camera filter on the controlling client in three
 * phases. The intro blends Value toward -1 over 2 s, the main phase blends toward 10 over
 * effectDuration minus 2 s, and after EffectOff an outro blends back toward -1. Clients without
 * the filter only wait out the timing and call EffectOff.
 */
using Dollhouse.PlayerController;
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
	public class AbilityLookout_Evelyn : Ability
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
			StartCoroutine(TrackingEffect(playerEntity));
		}

		private IEnumerator TrackingEffect(BoltEntity playerEntity)
		{
			Camera playerCam = null;
			CameraFilterPack_Vision_Crystal crystals = null;
			if (playerEntity.hasControl)
			{
				playerCam = _api.localPlayer.playerCam;
				crystals = playerCam.GetComponent<CameraFilterPack_Vision_Crystal>();
			}
			if ((bool)playerCam && (bool)crystals)
			{
				crystals.X = -0.45f;
				crystals.Y = 0.4f;
				crystals.enabled = true;
			}
			float targetVal = -1f;
			float introDuration = 2f;
			float startTime = BoltNetwork.ServerTime;
			// The intro blend starts from the filter's current Value, or from 0 when there is no
			// filter.
			float startVal = (bool)crystals ? crystals.Value : 0f;
			while (BoltNetwork.ServerTime - startTime < introDuration)
			{
				if ((bool)crystals)
				{
					crystals.Value = Mathf.Lerp(startVal, targetVal, (Time.time - startTime) / introDuration);
				}
				yield return new WaitForEndOfFrame();
			}
			if ((bool)crystals)
			{
				startVal = crystals.Value;
			}
			targetVal = 10f;
			while (BoltNetwork.ServerTime - startTime < base.effectDuration - introDuration)
			{
				// While global pausing is enabled and the local player is paused, startTime moves
				// forward by each frame's delta. Paused time therefore does not advance the main
				// phase.
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					startTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
					continue;
				}
				if ((bool)crystals)
				{
					crystals.Value = Mathf.Lerp(startVal, targetVal, (BoltNetwork.ServerTime - startTime) / (base.effectDuration - introDuration));
				}
				yield return new WaitForEndOfFrame();
			}
			EffectOff(playerEntity);
			if ((bool)crystals)
			{
				startVal = crystals.Value;
				targetVal = -1f;
				while (BoltNetwork.ServerTime - startTime < introDuration)
				{
					if ((bool)crystals)
					{
						crystals.Value = Mathf.Lerp(startVal, targetVal, (Time.time - startTime) / introDuration);
					}
					yield return new WaitForEndOfFrame();
				}
				// When Value is above -1.1 and the filter is still enabled, Value is snapped to -1
				// and the filter is disabled.
				if (crystals.Value > targetVal - 0.1f && crystals.enabled)
				{
					crystals.Value = targetVal;
					crystals.enabled = false;
				}
			}
		}

		public override void EffectOff(BoltEntity playerEntity)
		{
			base.EffectOff(playerEntity);
		}
	}
}

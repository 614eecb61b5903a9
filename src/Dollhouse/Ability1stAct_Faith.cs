/*
 * Plays the ability's animation on the caster, then runs a timed screen effect on the controlling
 * client. The effect is a shock-wave pulse at screen centre plus a warp filter that eases in over
 * the first half second and out over the last. TrackedEffect times itself against
 * BoltNetwork.ServerTime and calls base.EffectOff once effectDuration has passed.
 */
using Dollhouse.PlayerController;
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
	public class Ability1stAct_Faith : Ability
	{
		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);
			// An animationID of -1 means no animation. Otherwise the PlayerController is used, and
			// the Animator trigger and ID are set directly only when the entity has no controller.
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
			StartCoroutine(TrackedEffect(playerEntity));
		}

		private IEnumerator TrackedEffect(BoltEntity playerEntity)
		{
			Camera playerCam = null;
			CameraFilterPack_Vision_Warp2 fxFilter = null;
			// Only the client controlling this entity gets the filters. Elsewhere fxFilter stays
			// null, so the loop below only waits out the duration.
			if (playerEntity.hasControl)
			{
				playerCam = _api.localPlayer.playerCam;
				CameraFilterPack_Distortion_ShockWaveManualPulse shockWave = playerCam.GetComponent<CameraFilterPack_Distortion_ShockWaveManualPulse>();
				shockWave.PosX = 0.5f;
				shockWave.PosY = 0.5f;
				if (shockWave != null)
				{
					shockWave.enabled = true;
					shockWave.Pulse();
				}
				fxFilter = playerCam.GetComponent<CameraFilterPack_Vision_Warp2>();
				fxFilter.enabled = true;
			}
			float startTime = BoltNetwork.ServerTime;
			while (BoltNetwork.ServerTime - startTime < base.effectDuration)
			{
				if ((bool)fxFilter)
				{
					float elapsed = BoltNetwork.ServerTime - startTime;
					// Lerp with Time.deltaTime * 5 closes part of the remaining gap each frame,
					// about 8% at 60 fps. The pull is toward 0.6 in the first 0.5 s and toward 1
					// in the last 0.5 s, and Value is left alone in between.
					if (elapsed < 0.5f)
					{
						fxFilter.Value = Mathf.Lerp(fxFilter.Value, 0.6f, Time.deltaTime * 5f);
					}
					else if (elapsed > base.effectDuration - 0.5f)
					{
						fxFilter.Value = Mathf.Lerp(fxFilter.Value, 1f, Time.deltaTime * 5f);
					}
				}
				yield return new WaitForEndOfFrame();
			}
			if ((bool)fxFilter)
			{
				fxFilter.enabled = false;
			}
			base.EffectOff(playerEntity);
		}
	}
}

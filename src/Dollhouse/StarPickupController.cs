/*
 * Controls a networked star pickup. On attach it registers with the pickup manager and moves under
 * the map root; the owner fills the state's count and exp, while other peers make the rigidbody
 * kinematic. Interact is handled once per instance: only the controlling player gets the sound,
 * exp, save flag and tutorial message, and then the entity is destroyed through BoltNetwork. Focus
 * and Unfocus show or hide the hint and fade the glow of Interactive-layer renderers, with at most
 * one fade coroutine running at a time.
 */
using System.Collections;
using System.Collections.Generic;
using Bolt;
using UnityEngine;
using UdpKit;

using TMPro;

using Dollhouse.Mapgen;

namespace Dollhouse
{
	public class StarPickupController : EntityBehaviour<IPickupState>
	{
		[SerializeField]
		private PickupType starType = PickupType.StarBronze;

		/// <summary>
		/// The owner copies this into state.exp, which is the amount added as exp on pickup.
		/// </summary>
		[SerializeField, Range(1, 500)]
		private int worth = 1;

		[SerializeField]
		private Color glowColor = Color.cyan;

		[SerializeField, Range(0f, 1f)]
		private float minGlowVal = 0f;

		/// <summary>
		/// The current glow level is shared by Awake and the fade, so a new fade starts where the
		/// previous one stopped.
		/// </summary>
		private float curEmission;

		[SerializeField, Range(0f, 1f)]
		private float maxGlowVal = 0.5f;

		private List<Renderer> childRenderers = new List<Renderer>();

		private bool pickedUp = false;

		protected DollhouseAPI _api;

		private IEnumerator _lerpIenu;

		void Awake()
		{
			_api = DollhouseAPI.Instance;

			curEmission = minGlowVal;

			childRenderers.Clear();

			Renderer[] renderers = GetComponentsInChildren<Renderer>();

			MaterialPropertyBlock block = new MaterialPropertyBlock();

			foreach (var renderer in renderers)
			{
				// Ignore models set to other layers
				if (renderer.gameObject.layer != LayerMask.NameToLayer("Interactive")) { continue; }

				childRenderers.Add(renderer);

				renderer.GetPropertyBlock(block);

				// The glow intensity is converted to gamma space before scaling the emission
				// colour.
				block.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));

				renderer.SetPropertyBlock(block);
			}
		}

		public override void Attached()
		{
			_api.pickups.RegisterPickup(this);

			transform.SetParent(_api.mapgen.mapRootTransform);

			// Binds the networked transform state to this transform.
			state.SetTransforms(state.transform, transform);

			// On non-owners the rigidbody is made kinematic so local physics does not move it and
			// the networked transform drives it.
			if (!entity.isOwner)
			{
				Rigidbody rig = GetComponent<Rigidbody>();

				rig.isKinematic = true;
			}
			else
			{
				state.count = 1;

				state.exp = worth;
			}
		}

		public override void Detached()
		{
			_api.pickups.UnregisterPickup(this);
		}

		public void Interact(BoltEntity playerEntity)
		{
			// Guards against a second call reaching the rewards or destroy twice.
			if (pickedUp)
			{
				return;
			}

			pickedUp = true;

			// Only the player with control gets rewards; other peers just run the destroy below.
			if (playerEntity.hasControl)
			{
				_api.interactionController.PlayPickupSound(starType);

				// Star is collected
				_api.statsManager.AddToExp(state.exp);

				_api.saveWrapper.pickupsCollected[8] = true;

				_api.tutorialManager.PlayTargetInteractMessage("star");

				_api.UI.hudDisplay.HideMessageHintLine();
			}

			BoltNetwork.Destroy(gameObject);
		}

		#region Highlight Logic

		public void Focus()
		{
			_api.UI.hudDisplay.ShowMessageHint("popStars");

			// Stopping the running fade first keeps two fades from fighting over curEmission.
			if (_lerpIenu != null) { StopCoroutine(_lerpIenu); }

			_lerpIenu = LerpMeshEmission(maxGlowVal);

			StartCoroutine(_lerpIenu);
		}

		public void Unfocus()
		{
			_api.UI.hudDisplay.HideMessageHintLine();

			if (_lerpIenu != null) { StopCoroutine(_lerpIenu); }

			_lerpIenu = LerpMeshEmission(minGlowVal);

			StartCoroutine(_lerpIenu);
		}

		IEnumerator LerpMeshEmission(float lerpTarget)
		{
			MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

			// Each frame closes a share of the gap until it is within 0.01; e.g. at 60 fps about 8
			// percent of the remaining distance from 0 toward 0.5.
			while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
			{
				curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);

				foreach (var renderer in childRenderers)
				{
					renderer.GetPropertyBlock(_propBlock);

					_propBlock.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));

					renderer.SetPropertyBlock(_propBlock);
				}

				yield return new WaitForEndOfFrame();
			}

			// Snaps to the exact target, since the loop stops up to 0.01 short.
			curEmission = lerpTarget;

			foreach (var renderer in childRenderers)
			{
				renderer.GetPropertyBlock(_propBlock);

				_propBlock.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));

				renderer.SetPropertyBlock(_propBlock);
			}

			// Cleared so Focus and Unfocus see no fade running.
			_lerpIenu = null;

			yield break;
		}
		#endregion

	}
}

/*
 * Implements a two-step decoy ability. The first use spawns a networked decoy of the caster at its
 * current position. A second use while active teleports the caster onto the decoy and ends the
 * effect. The decoy is held in invBottles.decoyEntity, which CanIUse, both tracking coroutines and
 * EffectOff read, and only the owner creates, moves to or destroys it. While the ability is
 * selected, the controlling client follows the decoy with a HUD indicator. EffectTracking hides
 * the decoy shortly before the duration ends and then calls EffectOff.
 */
using Dollhouse.AI;
using Dollhouse.PlayerController;
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
	public class AbilityDeceive_Dahlia : Ability
	{
		/// <summary>
		/// FoV bounds for TeleportEffect: the camera widens toward maxFoV, narrows toward minFoV,
		/// then returns to its starting value.
		/// </summary>
		[SerializeField]
		[Range(30f, 180f)]
		private float minFoV = 45f;

		[SerializeField]
		[Range(30f, 180f)]
		private float maxFoV = 120f;

		[SerializeField]
		[Range(0f, 20f)]
		private float distortSpeed = 5f;

		/// <summary>
		/// Select and Deselect stop any running tracker before going on, so at most one indicator
		/// coroutine runs. localIsTracking is its loop flag, which Deselect clears.
		/// </summary>
		private IEnumerator localIndicatorIenu;

		private Transform localIndicatorTransform;

		private bool localIsTracking;

		private IEnumerator effectTrackingIenu;

		private void Start()
		{
			_api = DollhouseAPI.Instance;
			soundEffect = GetComponent<AudioSource>();
		}

		public override void Setup()
		{
			base.Setup();
			// The indicator object is created once, parented to this ability and reused across
			// Setup calls. The HUD indicator follows its position.
			if (localIndicatorTransform == null)
			{
				GameObject indicator = new GameObject("Dahlia's Indicator");
				localIndicatorTransform = indicator.transform;
				localIndicatorTransform.SetParent(base.transform);
			}
		}

		public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			IPlayerState state = playerEntity.GetState<IPlayerState>();
			// While the effect is active, the ability is usable only if a decoy exists to teleport
			// to. Otherwise it is usable only if none exists, so a second decoy can't be spawned.
			if (IsActive(playerEntity))
			{
				return state.invBottles.decoyEntity != null;
			}
			return state.invBottles.decoyEntity == null;
		}

		public override void Select(BoltEntity playerEntity)
		{
			base.Select(playerEntity);
			if (playerEntity.hasControl)
			{
				if (localIndicatorIenu != null)
				{
					StopCoroutine(localIndicatorIenu);
				}
				_api.UI.hudDisplay.InterestIndicatorAdd(localIndicatorTransform, InterestIndicatorType.DahliaDeceive);
				localIndicatorIenu = LocalPositionTracking(playerEntity);
				StartCoroutine(localIndicatorIenu);
			}
		}

		public override void Deselect(BoltEntity playerEntity)
		{
			base.Deselect(playerEntity);
			if (playerEntity.hasControl)
			{
				localIsTracking = false;
				if (localIndicatorIenu != null)
				{
					StopCoroutine(localIndicatorIenu);
				}
				_api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.DahliaDeceive);
				_api.UI.hudDisplay.InterestIndicatorRemove(localIndicatorTransform);
			}
		}

		private IEnumerator LocalPositionTracking(BoltEntity playerEntity)
		{
			IPlayerState playerState = playerEntity.GetState<IPlayerState>();
			bool isShowing = false;
			localIsTracking = true;
			while (localIsTracking)
			{
				if (_api.exitedLevel)
				{
					Deselect(playerEntity);
					yield break;
				}
				// The indicator eases toward the decoy at Time.deltaTime * 5 per frame and is
				// shown only once it is more than 12 units from the player. isShowing keeps Show
				// and Hide from being repeated every frame.
				if ((bool)localIndicatorTransform && IsActive(playerEntity) && playerState.invBottles.decoyEntity != null)
				{
					Vector3 position = playerState.invBottles.decoyEntity.transform.position;
					localIndicatorTransform.position = Vector3.Lerp(localIndicatorTransform.position, position, Time.deltaTime * 5f);
					if (Vector3.Distance(localIndicatorTransform.position, playerEntity.transform.position) > 12f)
					{
						if (!isShowing)
						{
							isShowing = true;
							_api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.DahliaDeceive);
						}
					}
					else if (isShowing)
					{
						isShowing = false;
						_api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.DahliaDeceive);
					}
				}
				else
				{
					_api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.DahliaDeceive);
				}
				yield return new WaitForEndOfFrame();
			}
		}

		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);
			IPlayerState state = playerEntity.GetState<IPlayerState>();
			// An existing decoy means this is the second use. The owner is moved onto it, the
			// camera effect plays, and the old tracker is stopped so it cannot call EffectOff
			// later. EffectOff then destroys the decoy.
			if (state.invBottles.decoyEntity != null)
			{
				if (playerEntity.isOwner)
				{
					playerEntity.transform.position = state.invBottles.decoyEntity.transform.position;
				}
				StartCoroutine(TeleportEffect(playerEntity));
				if (effectTrackingIenu != null)
				{
					StopCoroutine(effectTrackingIenu);
					effectTrackingIenu = null;
				}
				EffectOff(playerEntity);
				return;
			}
			if (playerEntity.hasControl)
			{
				_api.UI.hudDisplay.ShowTargetStatusEffect("AbilityDahlia", base.effectDuration, StatusEffectType.HIDDEN);
			}
			else if (!_api.gameManager.IsSinglePlayer && _api.localPlayerEntity != playerEntity)
			{
				IPlayerState localState = _api.localPlayerEntity.GetState<IPlayerState>();
				if (localState != null && localState.killTarget == playerEntity)
				{
					_api.UI.hudDisplay.ShowTargetStatusEffect("AbilityDahlia", base.effectDuration, StatusEffectType.DIRECT_DISABLED);
				}
			}
			if (playerEntity.isOwner)
			{
				BoltEntity decoyEntity = BoltNetwork.Instantiate(BoltPrefabs.PlayerDecoyPrefab, playerEntity.transform.position, playerEntity.transform.rotation);
				SmartAIController aiController = decoyEntity.GetComponent<SmartAIController>();
				// A Manni player's decoy gets the Manni character ID instead of state.characterID;
				// skinID is passed either way.
				if (state.isManni)
				{
					aiController.SetID(playerEntity, (int)CharacterType.Manni, state.skinID);
				}
				else
				{
					aiController.SetID(playerEntity, state.characterID, state.skinID);
				}
				aiController.ForceIdle();
				state.invBottles.decoyEntity = decoyEntity;
			}
			if (effectTrackingIenu != null)
			{
				StopCoroutine(effectTrackingIenu);
			}
			effectTrackingIenu = EffectTracking(playerEntity);
			StartCoroutine(effectTrackingIenu);
		}

		private IEnumerator EffectTracking(BoltEntity playerEntity)
		{
			IPlayerState playerState = playerEntity.GetState<IPlayerState>();
			float startTime = BoltNetwork.ServerTime;
			bool hidden = false;
			while (BoltNetwork.ServerTime - startTime < base.effectDuration)
			{
				float elapsed = BoltNetwork.ServerTime - startTime;
				if (_api.exitedLevel)
				{
					break;
				}
				if (playerEntity.isOwner)
				{
					// If the decoy is already gone, as after a teleport, the coroutine ends
					// without calling EffectOff.
					if (playerState != null && playerState.invBottles.decoyEntity == null)
					{
						yield break;
					}
					// Example: with effectDuration 10, the decoy is hidden once elapsed passes 9.3
					// s, and the hidden flag makes this happen once.
					if (!hidden && base.effectDuration - elapsed < 0.7f)
					{
						IAIState state = playerState.invBottles.decoyEntity.GetState<IAIState>();
						state.Hide();
						hidden = true;
					}
				}
				yield return new WaitForEndOfFrame();
			}
			EffectOff(playerEntity);
		}

		private IEnumerator TeleportEffect(BoltEntity playerEntity)
		{
			Camera playerCam = null;
			float defaultFoV = 60f;
			if (playerEntity.hasControl)
			{
				playerCam = _api.localPlayer.playerCam;
				defaultFoV = playerCam.fieldOfView;
				float startTime = BoltNetwork.ServerTime;
				// Runs a 2 s camera pulse: widen toward maxFoV for 0.4 s, narrow toward minFoV
				// until 0.8 s, then ease back to the FoV captured at the start.
				while (BoltNetwork.ServerTime - startTime < 2f)
				{
					float elapsed = BoltNetwork.ServerTime - startTime;
					if (elapsed < 0.4f && playerCam.fieldOfView < maxFoV)
					{
						playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, maxFoV, Time.deltaTime * distortSpeed);
					}
					else if (elapsed >= 0.4f && elapsed < 0.8f)
					{
						playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, minFoV, Time.deltaTime * distortSpeed);
					}
					else if (elapsed >= 0.8f)
					{
						playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, defaultFoV, Time.deltaTime * distortSpeed);
					}
					yield return new WaitForEndOfFrame();
				}
			}
		}

		public override void EffectOff(BoltEntity playerEntity)
		{
			_api.UI.hudDisplay.HideTargetStatusEffect("AbilityDahlia");
			base.EffectOff(playerEntity);
			// The HUD and base cleanup run on every client, but only the owner destroys the
			// networked decoy and clears the reference.
			if (playerEntity.isOwner)
			{
				IPlayerState state = playerEntity.GetState<IPlayerState>();
				if (state.invBottles.decoyEntity != null)
				{
					BoltNetwork.Destroy(state.invBottles.decoyEntity.gameObject);
				}
				state.invBottles.decoyEntity = null;
			}
		}
	}
}

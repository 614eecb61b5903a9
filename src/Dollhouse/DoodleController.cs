using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.PlayerController;
using Dollhouse.AI;
using Bolt;

namespace Dollhouse
{
	/// <summary>
	/// Networked chalk doodle on a wall; its image index and owner arrive through replicated state,
	/// and it can be erased by a player or monster walking into range.
	/// </summary>
	public class DoodleController : EntityBehaviour<IDoodleState> 
	{

		public int id{
			get{return state.id;}
		}

		/// <summary>
		// Depends on if it's the local player's mark
		/// </summary>
		[SerializeField]
		Color controllerColor = Color.white;
		[SerializeField]
		Color remoteColor = Color.red;

		/// <summary>
		/// Local player's own doodles use controllerColor, everyone else's use remoteColor; an
		/// unset owner counts as remote.
		/// </summary>
		Color doodleColor {
			get {
				if (state.owner != null && state.owner.hasControl) {
					return controllerColor;
				} else {
					return remoteColor;
				}
			}
		}

		/// <summary>
		/// Start value for the emission tween; Init darkens every PlayerDoodle renderer to this
		/// before any fade runs.
		/// </summary>
		float curEmission = 0.01f;

		private List<Renderer> childRenderers = new List<Renderer>();

		public Collider doodleCollider { get { return _collider; } }

		private DollhouseAPI _api;

		Renderer doodleRenderer;

		// The main image
		Material material;

		// Has this been Init (generated) already?
		bool hasInit = false;
		bool erasing = false;

		Collider _collider;

		int doodleIdCache;
		BoltEntity ownerCache;

		public bool canShowThroughWalls {
			get { 
				if (state.owner != null && state.owner.hasControl) {
					return true;
				}
				return false; 
			}
		}

		IEnumerator _lerpIenu;

		/// <summary>
		/// Guarded by hasInit so the state callbacks and OnHide are registered only once, even
		/// though both Attached and SetMetadata call it.
		/// </summary>
		void Init() {

			if (hasInit) {
				return;
			}

			// -1 means "no doodle chosen yet"; AnimateIn ignores it, so nothing is drawn until a
			// real id replicates.
			state.id = -1;

			// Animation happens on state replication, generation happens on Spawn() to be safe 
			state.AddCallback ("id", AnimateIn);
			state.AddCallback ("owner", GotOwner);

			// Handle being hidden by being erased
			state.OnHide += Hide;

			hasInit = true;

			//find all renderers in children that are on the layer 'PlayerDoodle'
			childRenderers.Clear();
			var vRenderers = GetComponentsInChildren<Renderer>();
			foreach(var ren in vRenderers) {
				if (ren.gameObject.layer ==LayerMask.NameToLayer("PlayerDoodle")) {
					childRenderers.Add(ren);
					
					//sets initial emission to be dark
					ren.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
				}
			}
		}

		// The doodle was spawned by "some player", so we can handle its information here
		public override void Attached()
		{
			Init ();

			// _api must be set before any state callback fires, since AnimateIn, GotOwner and
			// Detached all read it.
			_api = Singleton<DollhouseAPI>.Instance;
			// Disable the renderer by default, but store it for later
			doodleRenderer = GetComponent<Renderer>();
			_collider = GetComponent<Collider> ();

			if (doodleRenderer == null) {
				return;
			}

			// The mesh stays invisible until AnimateIn receives a valid id, so a doodle with no
			// texture yet is never shown.
			doodleRenderer.enabled = false;

			material = doodleRenderer.material;

			// Only one emission tween may run at a time; the previous one is stopped before a new
			// target is set.
			if(_lerpIenu != null) StopCoroutine(_lerpIenu);
			_lerpIenu = LerpMeshEmission(0.1f);
			StartCoroutine(_lerpIenu);
		}

		public override void Detached()
		{
			_api.wallAttachments.UnregisterDoodle (this);
		}

		void GotOwner() {

			// Registration waits for the owner to replicate, because HUD indicators are only added
			// when the owner is the local player.
			_api.wallAttachments.RegisterDoodle (this);

			if(state.owner == _api.localPlayerEntity) {
				_api.UI.hudDisplay.InterestIndicatorAdd(transform, InterestIndicatorType.Doodle);
				_api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.Doodle);
			}

		}

		void AnimateIn() {

			// Out-of-range ids, including the -1 default, are ignored so the playerDoodles lookup
			// cannot throw.
			if (state.id < 0 || state.id >= _api.upgradeData.playerDoodles.Count) {
				return;
			}
			
			doodleRenderer.enabled = true;
			var doodle = _api.upgradeData.playerDoodles [state.id];
			var temFromSparseTexture = doodle.preview;

			material.SetTexture("_MainTex", temFromSparseTexture);

			// Whatever it is, "do" the doodle.
			Show();

		}

		/// <summary>
		/// Sets the initial values for the mark. At the time of a mark place, this gets sent out
		/// </summary>
		public void SetMetadata(BoltEntity owner, int doodleID) {
			Init();

			if (doodleID < 0 || doodleID >= _api.upgradeData.playerDoodles.Count) {
				return;
			}

			doodleIdCache = doodleID;
			ownerCache = owner;
			
			// Send the state over;
			Invoke ("DelayedStateSet", 0.1f);
		}

		void DelayedStateSet() {
			state.id = doodleIdCache;
			state.owner = ownerCache;

			if(state.owner == _api.localPlayerEntity) {
				_api.statsManager.AddToStat(StatisticType.doodlesPlanted, 1);
			}
		}


		// Use collision system to remove doodles
		public void EnteredRange(Collider other) {

			if (erasing)
				return;

			// Only the entity owner decides erasure, so the slow, reveal and event happen once
			// rather than on every peer.
			if (! entity.isOwner) {
				return;
			}
				
			if (other.tag != "Player" && other.tag != "Monster") {
				return;
			}
				
			//no owner? evil
			if (state.owner == null) {
				return;
			}

			IPlayerState ownerState = state.owner.GetState<IPlayerState> ();
			if (ownerState == null) {
				Debug.LogWarning ("Could not find state for owner! ", gameObject);
				return;
			}

			bool is_monster = false;
			bool is_owner = false;
			bool monster_entity = false;

			var otherBolt = other.GetComponent<BoltEntity>();
			if(otherBolt != null && otherBolt.StateIs<IPlayerState>()) {
				var otherState = otherBolt.GetState<IPlayerState>();
				// A player whose kill target is this doodle's owner counts as the pursuer;
				// monster_entity is set for any entity with a player state.
				if((otherState != null) && otherState.killTarget == state.owner) {
					is_monster = true;
				}
				if((otherState != null)) monster_entity = true;
				if(otherBolt == state.owner) is_owner = true;
			}
				
			var _monster = other.GetComponentInParent<MonsterAIController>();

			if(_api.gameManager.IsSinglePlayer) {
				
				// In single player the pursuer is an AI monster instead, but Mannequins never
				// trigger the augment.
				if((other.gameObject.layer == LayerMask.NameToLayer("Monster")) && _monster != null) {
					if(_monster.scareType != MonsterScareType.Mannequin)
						is_monster = true;
				}
			}
				

			// Augment level 1 slows the pursuer and erases the doodle; level 5 below reveals it.
			// Both blocks can run on the same contact, and Hide ignores the second call.
			if (is_monster && Helpers.LoadedAugment (state.owner, PlayerUpgradeType.ChalkAugment, 1)) {
				if(_monster) {
					_monster.motionController.SlowTarget (_api.augments.chalks.erase_slowMultiplier, _api.augments.chalks.erase_slowDuration);
				
					_monster.RevealFor (_api.augments.chalks.erase_slowDuration, false);

					_api.augments.chalks.PlaySfx ((int)AugmentID.Chalk_Call);
				} else if(otherBolt) {
					var _player = otherBolt.GetComponent<PlayerController.PlayerController>();

					// Player pursuers get a fixed 2s slow, while monsters use erase_slowDuration.
					_player.SlowTarget ( _api.augments.chalks.erase_slowMultiplier , 2f );

					var evnt = TriggeredAugmentEvent.Create (GlobalTargets.Everyone);
					evnt.target = otherBolt;
					evnt.viewer = state.owner;
					evnt.category = (int)PlayerUpgradeType.ChalkAugment;
					evnt.id = (int)AugmentID.Chalk_Call;
					evnt.Send ();
				}

				state.Hide ();
			}

			if (is_monster && Helpers.LoadedAugment (state.owner, PlayerUpgradeType.ChalkAugment, 5)) {
				if (_api.gameManager.IsSinglePlayer && _monster) {
					
					_monster.RevealFor (_api.augments.chalks.erase_slowDuration, true);

					_monster.motionController.RevealTarget (_api.augments.chalks.caution_revealDuration);

					_api.augments.chalks.PlaySfx ((int)AugmentID.Chalk_Caution);
				} else if (!is_owner && monster_entity) {
					var evnt = TriggeredAugmentEvent.Create (GlobalTargets.Everyone);
					evnt.target = otherBolt;
					evnt.viewer = state.owner;
					evnt.category = (int)PlayerUpgradeType.ChalkAugment;
					evnt.id = (int)AugmentID.Chalk_Caution;
					evnt.Send();
				}

				state.Hide ();
			}

		}

		/// <summary>
		/// Lerps from a hidden state to a visible state between the doodles original
		/// </summary>
		void Show() {	

			// Fades to half of the owner-dependent colour over 0.6s, so the doodle never reaches
			// full brightness.
			StartCoroutine(_LerpDisplay(		
				doodleColor * .5f
				, 0.6f));
		}

		/// <summary>
		/// Hides the doodle
		/// </summary>
		void Hide() {
			// erasing also blocks EnteredRange, so a doodle that is fading out cannot fire
			// augments again.
			if (erasing) return;
			erasing = true;

			//remove from interest indicator list
			_api.UI.hudDisplay.InterestIndicatorRemove(transform);

			StartCoroutine (_Hide ());
		}

		/// <summary>
		/// emissive tween on doodle
		/// </summary>
		public void Focus() {
			if(_lerpIenu != null) StopCoroutine(_lerpIenu);
			_lerpIenu = LerpMeshEmission(1f);
			StartCoroutine(_lerpIenu);
		}

		/// <summary>
		/// emmissive tween off doodle
		/// </summary>
		public void Unfocus() {
			if(_lerpIenu != null) StopCoroutine(_lerpIenu);
			_lerpIenu = LerpMeshEmission(0.1f);
			StartCoroutine(_lerpIenu);
		}

		//emissive tween jobby
		IEnumerator LerpMeshEmission(float lerpTarget) {
			
			// Exponential approach: each frame covers deltaTime*10 of the remaining gap, e.g. at
			// 60fps about 17%. The loop stops within 0.01 and then snaps to the exact target.
			while(Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
				curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 10f);
				foreach(var ren in childRenderers) {
					
					ren.material.SetColor ("_EmissionColor", doodleColor * Mathf.LinearToGammaSpace(curEmission));
					
				}
				yield return new WaitForEndOfFrame ();
			}

			curEmission = lerpTarget;
			foreach(var ren in childRenderers) {
				
				ren.material.SetColor ("_EmissionColor", doodleColor * Mathf.LinearToGammaSpace(curEmission));
				
			}

			_lerpIenu = null;
		}

		/// <summary>
		/// Slowly destroys the doodle (usually over a 0.6s period)
		/// </summary>
		IEnumerator _Hide() {

			Color clearColor = new Color (0f, 0f, 0f, 0f);

			yield return _LerpDisplay(clearColor, 0.6f);

			// Only the owner destroys the networked entity; other peers just finish the fade.
			if (entity.isAttached && entity.isOwner) {
				BoltNetwork.Destroy(gameObject);
			}
		}

		/// <summary>
		/// Shifts the doodle to a certain color
		/// </summary>
		IEnumerator _LerpDisplay(Color endColor, float duration = 0.6f) {
			Color startColor = material.GetColor ("_Color");
			float startVal = startColor.a;
			float target = endColor.a;

			float startTime = BoltNetwork.ServerTime;

			while (BoltNetwork.ServerTime - startTime < duration) {
				float progress = (BoltNetwork.ServerTime - startTime) / duration;

				float curveVal = Mathfx.Hermite (0f, 1f, progress);

				Color curColor = Color.Lerp (startColor, endColor, curveVal);

				material.SetColor ("_Color", curColor);
				yield return new WaitForEndOfFrame ();
			}

			// The loop can end short of the final value, so the end colour is set explicitly.
			material.SetColor ("_Color", endColor);
		}
	}
}

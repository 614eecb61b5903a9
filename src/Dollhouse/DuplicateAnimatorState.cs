/*
 * Mirrors a target Animator onto this object's own Animator. Each frame Update copies root
 * position and rotation, playback speed and selected parameters; it copies bone rotations directly
 * instead when bypassAnimator is set or the target's animator is disabled. Visibility runs through
 * the shader "_Cutoff" value, material colour alpha and child light intensities scaled from values
 * recorded in Awake. Hide, Show and SetRevealTarget either apply SetCutOutImmediate at once or run
 * CutoutAnimation as the single coroutine tracked in fadeIEnu. OnAnimatorIK drives head look, hand
 * placement while AwakeID is 1 or 2, and a right-hand reach toward a kill target for five seconds
 * after Trigger.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Dollhouse {
	public class DuplicateAnimatorState : MonoBehaviour {
		private Animator _targetAnimator;

		[SerializeField]
		private Vector3 offset;

		[SerializeField]
		private bool neverCopyBone;

		private Animator _animator;
		private int _speedV_id;
		private int _speedH_id;
		private int _speedR_id;
		private int _crouch_id;
		private int _lookAngle_id;
		private int _kill_id;
		private int _ability_id;
		private int _awake_id;
		private bool canKill;

		/// <summary>
		/// Setting the target also records whether it uses one of the three named player
		/// controllers. It sets canKill only if the target declares a "Kill" parameter.
		/// </summary>
		public Animator targetAnimator {
			get {
				return _targetAnimator;
			}
			set {
				_targetAnimator = value;
				isPlayerAnimatorTarget = _targetAnimator.runtimeAnimatorController.name == "PlayerAnimationController-female" ||
				                         _targetAnimator.runtimeAnimatorController.name == "PlayerAnimationController-maleOverride" ||
				                         _targetAnimator.runtimeAnimatorController.name == "PlayerAnimationController-emilyOverride";
				canKill = false;
				foreach(AnimatorControllerParameter param in _targetAnimator.parameters) {
					if (param.nameHash == Animator.StringToHash("Kill")) {
						canKill = true;
						break;
					}
				}
			}
		}

		Texture2D originalTexture;

		/// <summary>
		/// Fetches the Animator lazily and refreshes isPlayerAnimatorSelf on every read; this
		/// getter is the only place that flag is assigned.
		/// </summary>
		public Animator dupplicatedAnimator {
			get {
				if(_animator == null)
					_animator = GetComponent<Animator>();
				isPlayerAnimatorSelf = _animator.runtimeAnimatorController.name == "PlayerAnimationController-female" ||
				                         _animator.runtimeAnimatorController.name == "PlayerAnimationController-maleOverride" ||
				                         _animator.runtimeAnimatorController.name == "PlayerAnimationController-emilyOverride";
				return _animator;
			}
		}

		/// <summary>
		/// Negative infinity keeps isKilling false until Trigger is given a target; after that the
		/// window lasts five seconds.
		/// </summary>
		private float killStartTime = float.NegativeInfinity;
		private bool isKilling {
			get {
				return Time.time - killStartTime < 5f;
			}
		}

		private Animator killTarget;
		
		private bool _bypassAnimator;

		/// <summary>
		/// Setting true disables this object's Animator so that Update copies bones and the root
		/// transform instead of parameters.
		/// </summary>
		public bool bypassAnimator {
			get {
				return _bypassAnimator;
			}
			set {
				_bypassAnimator = value;
				if(!_animator)
					_animator = GetComponent<Animator>();
				if(_bypassAnimator)
					_animator.enabled = false;
				else
					_animator.enabled = true;
			}
		}

		/// <summary>
		/// True while a cutout coroutine is tracked. CutoutAnimation clears it when it finishes,
		/// and the immediate path of Show clears it as well.
		/// </summary>
		public bool inTransition {
			get {
				return fadeIEnu != null;
			}
		}

		private bool _isShown;
		public bool isShown {
			get { return _isShown; }
		}

		/// <summary>
		/// Parameter names are hashed once here for the per-frame copies. Light intensities are
		/// recorded, including inactive lights, because fades scale from these values.
		/// </summary>
		void Awake() {
			_animator = GetComponent<Animator>();
			_speedV_id = Animator.StringToHash("speedV");
			_speedH_id = Animator.StringToHash("speedH");
			_speedR_id = Animator.StringToHash("speedR");
			_crouch_id = Animator.StringToHash("isCrouching");
			_lookAngle_id = Animator.StringToHash("lookAngle");
			_kill_id = Animator.StringToHash("Kill");
			_awake_id = Animator.StringToHash("AwakeID");
			_ability_id = Animator.StringToHash ("AbilityAnimID");

			Renderer renderer = GetComponentInChildren<Renderer>();
			// The detail albedo of the first child renderer is kept as the default texture.
			originalTexture = (Texture2D)renderer.material.GetTexture("_DetailAlbedoMap");
			_isShown = true;
			Light[] lights = GetComponentsInChildren<Light>(true);
			foreach(Light l in lights)
				defaultIntensities[l] = l.intensity;
		}

		private List<Transform> srcBones;
		private List<Transform> dscBones;
		private Transform headTransform;

		public Vector3 headForward {
			get {
				if(headTransform)
					return headTransform.forward;
				return transform.forward;
			}
		}

		private bool isPlayerAnimatorTarget;
		private bool isPlayerAnimatorSelf;

		/// <summary>
		/// Builds two parallel bone lists on the first call only, from whichever target is set at
		/// that moment. They are indexed in HumanBodyBones order, skipping LastBone. An entry is
		/// null when either rig lacks that bone, and that pair is skipped.
		/// </summary>
		void UpdateBones() {

			if (dscBones == null) {
				if (_animator == null) {
					_animator = GetComponent<Animator>();
				}
				srcBones = new List<Transform>();
				dscBones = new List<Transform>();
				foreach (HumanBodyBones bone in System.Enum.GetValues(typeof(HumanBodyBones))) {
					if (bone == HumanBodyBones.LastBone) continue;
					Transform srcBone = _targetAnimator.GetBoneTransform(bone);
					Transform dscBone = _animator.GetBoneTransform(bone);
					if (bone == HumanBodyBones.Head)
						headTransform = dscBone;
					srcBones.Add(srcBone);
					dscBones.Add(dscBone);
				}
			}

			for (int i = 0; i < srcBones.Count; i++) {
				if (srcBones[i] == null || dscBones[i] == null)
					continue;
				// Copies world rotation only; limb positions follow from the hierarchy and from
				// the root transform that Update copies.
				dscBones[i].rotation = srcBones[i].rotation;
			}
		}

		void Update() {
			if(targetAnimator == null)
				return;
			if(bypassAnimator) {
				UpdateBones();
				transform.position = targetAnimator.transform.position;
				transform.rotation = targetAnimator.transform.rotation;
				return;
			}

			// When the target is not animating itself, this Animator is turned off and bones are
			// copied so that the pose still matches, unless neverCopyBone is set.
			if (!this.targetAnimator.enabled) {
				if(_animator.enabled)
					_animator.enabled = false;
				if(!bypassAnimator && !neverCopyBone)
					UpdateBones();
			} else if(!_animator.enabled) {
				_animator.enabled = true;
			}
			// speedH and speedR are copied only if this controller declares them.
			foreach(AnimatorControllerParameter param in _animator.parameters) {
				if(param.nameHash == _speedH_id) {
					_animator.SetFloat(_speedH_id, targetAnimator.GetFloat(_speedH_id));
				} else if(param.nameHash == _speedR_id) {
					_animator.SetFloat (_speedR_id, targetAnimator.GetFloat (_speedR_id));
				}
			}
			// The remaining locomotion parameters are copied only when both sides use player
			// controllers.
			if (isPlayerAnimatorTarget && isPlayerAnimatorSelf) {
				_animator.SetFloat (_speedV_id, targetAnimator.GetFloat (_speedV_id));
				_animator.SetFloat (_lookAngle_id, targetAnimator.GetFloat (_lookAngle_id));
				_animator.SetInteger(_awake_id, targetAnimator.GetInteger(_awake_id));
				_animator.SetBool(_crouch_id, targetAnimator.GetBool(_crouch_id));
			}
			if (canKill) {
				_animator.SetBool(_kill_id, targetAnimator.GetBool(_kill_id));
			}
			_animator.speed = targetAnimator.speed;
			transform.position = targetAnimator.transform.position;
			transform.rotation = targetAnimator.transform.rotation;
		}

		/// <summary>
		/// The id goes to "DeathAnimID" for "DeathAnimation" and to AbilityAnimID for every other
		/// key. Passing a target starts the five-second kill reach.
		/// </summary>
		public void Trigger(string key, int id = 0, Animator target = null) {
			_animator.SetTrigger(key);
			if(key == "DeathAnimation") {
				_animator.SetInteger("DeathAnimID", id);
			} else {
				_animator.SetInteger(_ability_id, id);
			}
			if(target != null) {
				killTarget = target;
				killStartTime = Time.time;
			}
		}

		private Vector3 headLookPoisition;

		void OnAnimatorIK(int layerIndex) {
			if(_animator == null)
				return;
			// Vector3.zero means no look target, so the look weight is dropped to 0.
			if(headLookPoisition == Vector3.zero) {
				_animator.SetLookAtWeight(0f);
			} else {
				_animator.SetLookAtWeight(1f, 0.15f, 0.65f, 1f);
			}
			_animator.SetLookAtPosition(headLookPoisition);

			if(bypassAnimator)
				return;

			// AwakeID 1 or 2 holds both hands at full weight. Otherwise the weight decays by Lerp
			// each frame and snaps to 0 below 0.01; for example, 1.0 with deltaTime 0.02 becomes
			// 0.98.
			if(_animator.GetInteger("AwakeID") == 1 || _animator.GetInteger("AwakeID") == 2) {
				ikWeight = 1f;
				_animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, ikWeight);
				_animator.SetIKPositionWeight(AvatarIKGoal.RightHand, ikWeight);
			} else {
				if(ikWeight > 0f) {
					if(ikWeight < .01f)
						ikWeight = 0f;
					else
						ikWeight = Mathf.Lerp(ikWeight, 0f, Time.deltaTime);
					_animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, ikWeight);
					_animator.SetIKPositionWeight(AvatarIKGoal.RightHand, ikWeight);
				} else if(killTarget != null && isKilling) {
					// The reach point is two units below the kill target's head.
					Vector3 pos = killTarget.GetBoneTransform(HumanBodyBones.Head).position - Vector3.up * 2f;
					Vector3 dir = this.transform.position - killTarget.transform.position;
					float angle = Vector3.Angle(dir, killTarget.transform.forward);
					// Example: at an angle of 30 degrees both flippers are 1, so the hand is
					// offset one unit along the target's forward, with its sign set by the cross
					// product. Between 45 and 135 degrees sideFlipper3 is 0, which removes both
					// the offset and the rotation weight.
					float sideFlipper = angle > 90f ? -1f : 1f;
					float sideFlipper2 = Vector3.Cross(killTarget.transform.forward, dir).y > 0f ? 1f : -1f;
					float sideFlipper3 = angle > 45f && angle < 135f ? 0f : 1f;
					sideFlipper2 *= sideFlipper3;
					_animator.SetIKPosition(AvatarIKGoal.RightHand, pos + killTarget.transform.forward * sideFlipper * sideFlipper2);
					_animator.SetIKRotation(AvatarIKGoal.RightHand, transform.rotation);
					float t0 = Time.time - killStartTime;
					// The weights ramp up from 0.5 s to 1 s, then fade out until 2 s. For example,
					// t0 = 0.75 gives progress 0.5, a rotation weight of 0.25 × sideFlipper3 and a
					// position weight of 1/6.
					if(t0 < 1f && t0 > 0.5f) {
						float progress = (t0 - .5f) * 2f;
						_animator.SetIKRotationWeight(AvatarIKGoal.RightHand, progress / 2f * sideFlipper3);
						_animator.SetIKPositionWeight(AvatarIKGoal.RightHand, progress / 3f);
					} else if(t0 > 1f) {
						float progress = Mathf.Clamp01(t0 - 1f);
						_animator.SetIKRotationWeight(AvatarIKGoal.RightHand, (1f - progress) / 2f * sideFlipper3);
						_animator.SetIKPositionWeight(AvatarIKGoal.RightHand, (1f - progress) / 3f);
					}
				}
			}
			// While the weight is above zero, each hand is placed 1.1 units above the midpoint of
			// its thigh and 0.5 units out to that side.
			if (ikWeight > 0) {
				Transform LLowerLeg = _animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
				Transform RLowerLeg = _animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
				Transform LUpperLeg = _animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
				Transform RUpperLeg = _animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
				_animator.SetIKPosition(AvatarIKGoal.LeftHand, Vector3.Lerp (LUpperLeg.position, LLowerLeg.position, 0.5f) + Vector3.up * 1.1f - transform.right * .5f);
				_animator.SetIKPosition(AvatarIKGoal.RightHand, Vector3.Lerp (RUpperLeg.position, RLowerLeg.position, 0.5f) + Vector3.up * 1.1f + transform.right * .5f);
			}
		}

		public void SetHeadLook(Vector3 headLookPoisition) {
			this.headLookPoisition = headLookPoisition;
		}

		private float ikWeight = 1f;
		private IEnumerator fadeIEnu;
		private float curVal;
		Dictionary<Light, float> defaultIntensities = new Dictionary<Light, float>();

		/// <summary>
		/// Hides at once when the duration is zero or negative, or when the object is inactive,
		/// since an inactive object cannot start a coroutine; otherwise it replaces any running
		/// fade.
		/// </summary>
		public void Hide(float duration=0.25f) {
			_isShown = false;
			if(duration <= 0f || !gameObject.activeInHierarchy) {
				SetCutOutImmediate(0.0f);
				return;
			}
			if(fadeIEnu != null)
				StopCoroutine(fadeIEnu);
			fadeIEnu = CutoutAnimation(0f, duration);
			StartCoroutine(fadeIEnu);
		}

		/// <summary>
		/// Allows partial visibility; isShown is true for any amount above zero.
		/// </summary>
		public void SetRevealTarget(float amount, float duration = 0.25f) {
			_isShown = amount > 0f;
			if(duration <= 0f || !gameObject.activeInHierarchy) {
				SetCutOutImmediate(amount);
				return;
			}
			if(fadeIEnu != null)
				StopCoroutine(fadeIEnu);
			fadeIEnu = CutoutAnimation(amount, duration);
			StartCoroutine(fadeIEnu);
		}
		
		public void Show() {
			Show(0f);
		}

		/// <summary>
		/// Resets AwakeID to 0 on player controllers before revealing. The no-argument overload is
		/// always immediate.
		/// </summary>
		public void Show(float duration) {
			_isShown = true;
			if(_animator){
				if(_animator.runtimeAnimatorController.name == "PlayerAnimationController-female" ||
				   _animator.runtimeAnimatorController.name == "PlayerAnimationController-maleOverride" ||
				   _animator.runtimeAnimatorController.name == "PlayerAnimationController-emilyOverride") {
					_animator.SetInteger("AwakeID", 0);
				}
			}
			if(duration <= 0f || !gameObject.activeInHierarchy) {
				if(fadeIEnu != null) {
					StopCoroutine(fadeIEnu);
					fadeIEnu = null;
				}
				SetCutOutImmediate(1.0f);
				return;
			}
			if(fadeIEnu != null)
				StopCoroutine(fadeIEnu);
			fadeIEnu = CutoutAnimation(1.0f, duration);
			StartCoroutine(fadeIEnu);
		}

		/// <summary>
		/// Maps visibility to cutoff as Lerp(1, 0.01, sqrt(val)): 0 gives 1, 0.25 gives 0.505 and 1
		/// gives 0.01. Colour alpha is written only to materials with "_Color" but no "_Mode".
		/// Lights are scaled from their recorded intensity and disabled exactly at 0.
		/// </summary>
		public void SetCutOutImmediate(float val) {
			curVal = val;
			MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			foreach(Renderer r in renderers) {
				r.GetPropertyBlock(propBlock);
				propBlock.SetFloat("_Cutoff", Mathf.Lerp(1f, .01f, Mathf.Pow(curVal, .5f)));
				r.SetPropertyBlock(propBlock);
				foreach(var mat in r.materials) {
					if(!mat.HasProperty("_Mode") && mat.HasProperty("_Color")) {
						Color color = mat.GetColor("_Color");
						color.a = curVal;
						mat.SetColor("_Color", color);
					}
				}
			}
			foreach(Light l in defaultIntensities.Keys) {
				l.intensity = defaultIntensities[l] * curVal;
				if(curVal == 0f)
					l.enabled = false;
				else
					l.enabled = true;
			}
		}

		/// <summary>
		/// Skips renderers on the TransparentFX layer and those tagged Knife. A MeshException
		/// renderer gets only its creepyAlbedo, and is skipped if that is missing. Every other
		/// renderer gets the texture as detail albedo and emission map, plus the normal map if one
		/// is given.
		/// </summary>
		public void UseMonsterTexture(Texture2D targetTexture, Texture2D targetNormal = null) {
			MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			foreach(Renderer r in renderers) {
				if (r.gameObject.layer == LayerMask.NameToLayer ("TransparentFX")) {
					continue;
				}
				if (r.tag == "Knife") {
					continue;
				}
				if (r.tag == "MeshException") {
					MeshTextureException except = r.GetComponent<MeshTextureException> ();
					if (except == null) {
						continue;
					}
					if (except.creepyAlbedo == null) {
						continue;
					}
					r.GetPropertyBlock (propBlock);
					propBlock.SetTexture ("_DetailAlbedoMap", except.creepyAlbedo);
					r.SetPropertyBlock (propBlock);
					continue;
				}
				r.GetPropertyBlock(propBlock);
				propBlock.SetTexture("_DetailAlbedoMap", targetTexture);
				propBlock.SetTexture("_EmissionMap", targetTexture);
				if(targetNormal != null) {
					propBlock.SetTexture("_BumpMap", targetNormal);
				}
				r.SetPropertyBlock(propBlock);
			}
		}

		/// <summary>
		/// Stores tex as the new default. Unlike UseMonsterTexture, it does not skip TransparentFX
		/// and leaves the emission and normal maps as they are.
		/// </summary>
		public void UseDefaultTexture(Texture2D tex) {
			originalTexture = tex;
			MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			foreach(Renderer r in renderers) {
				if (r.tag == "Knife") {
					continue;
				}
				if (r.tag == "MeshException") {
					MeshTextureException except = r.GetComponent<MeshTextureException> ();
					if (except == null || except.defaultAlbedo == null) {
						continue;
					}
					r.GetPropertyBlock (propBlock);
					propBlock.SetTexture ("_DetailAlbedoMap", except.defaultAlbedo);
					r.SetPropertyBlock (propBlock);
					continue;
				}
				r.GetPropertyBlock(propBlock);
				propBlock.SetTexture("_DetailAlbedoMap", originalTexture);
				r.SetPropertyBlock(propBlock);
			}
		}

		public void ApplyFlash() {
			StartCoroutine(FlashAnimation());
		}

		public void CannotFlash() {
			StartCoroutine(NoFlashEffect());
		}

		/// <summary>
		/// Two short flashes: peak 0.5 fading over 0.25 s, a 0.1 s gap, then peak 0.1 fading over
		/// 0.5 s.
		/// </summary>
		IEnumerator NoFlashEffect() {
			yield return FlashAnimation(0.25f, 0.5f);
			yield return new WaitForSeconds(0.1f);
			yield return FlashAnimation(0.5f, 0.1f);
		}

		/// <summary>
		/// Sets emission to the target at once, then eases it to 0 over the duration and always
		/// ends at 0; a duration of zero or less skips the easing. Flash coroutines are not
		/// tracked, so they can overlap.
		/// </summary>
		IEnumerator FlashAnimation(float duration = 0.3f, float target = 1.0f) {
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
			float curEmission = target;
			foreach(Renderer r in renderers) {
				r.GetPropertyBlock(_propBlock);
				_propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
				r.SetPropertyBlock(_propBlock);
			}
			float startTime = Time.time;
			while(duration > 0f && Time.time - startTime < duration) {
				float progress = (Time.time - startTime) / duration;
				curEmission = Mathfx.Hermite(target, 0f, progress);
				foreach(Renderer r in renderers) {
					r.GetPropertyBlock(_propBlock);
					_propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
					r.SetPropertyBlock(_propBlock);
				}
				yield return new WaitForEndOfFrame();
			}
			curEmission = 0f;
			foreach(Renderer r in renderers) {
				r.GetPropertyBlock(_propBlock);
				_propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
				r.SetPropertyBlock(_propBlock);
			}
		}

		/// <summary>
		/// Starts from the current curVal, so a fade that interrupts another continues from where
		/// that one stopped.
		/// </summary>
		IEnumerator CutoutAnimation(float targetVisibility, float duration=0.25f) {
			MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			Light[] embeddedLights = GetComponentsInChildren<Light>(true);
			foreach(Light l in embeddedLights) {
				// Disabled lights are switched back on when fading in; otherwise their intensity
				// change would not show.
				if(targetVisibility > 0f && l.enabled == false)
					l.enabled = true;
			}
			float startTime = Time.time;
			float startVal = curVal;
			while(duration > 0f && Time.time - startTime < duration) {
				float progress = (Time.time - startTime) / duration;
				curVal = Mathfx.Hermite(startVal, targetVisibility, progress);
				foreach(Renderer r in renderers) {
					r.GetPropertyBlock(_propBlock);
					_propBlock.SetFloat("_Cutoff", Mathf.Lerp(1f, .01f, Mathf.Pow(curVal, .5f)));
					r.SetPropertyBlock(_propBlock);
					foreach(var mat in r.materials) {
						if(!mat.HasProperty("_Mode") && mat.HasProperty("_Color")) {
							Color color = mat.GetColor("_Color");
							color.a = curVal;
							mat.SetColor("_Color", color);
						}
					}
				}
				foreach(Light l in embeddedLights) {
					// Every child light must have been recorded in Awake, or this lookup throws.
					l.intensity = defaultIntensities[l] * curVal;
				}
				yield return new WaitForEndOfFrame();
			}
			curVal = targetVisibility;
			foreach(Renderer r in renderers) {
				r.GetPropertyBlock(_propBlock);
				_propBlock.SetFloat("_Cutoff", Mathf.Lerp(1f, .01f, Mathf.Pow(curVal, .5f)));
				r.SetPropertyBlock(_propBlock);
				foreach(var mat in r.materials) {
					if(!mat.HasProperty("_Mode") && mat.HasProperty("_Color")) {
						Color color = mat.GetColor("_Color");
						color.a = curVal;
						mat.SetColor("_Color", color);
					}
				}
			}
			// The final value is applied exactly, and lights are disabled when fully hidden.
			foreach(Light l in embeddedLights) {
				l.intensity = defaultIntensities[l] * curVal;
				if(curVal == 0f)
					l.enabled = false;
			}
			fadeIEnu = null;
		}
	}
}

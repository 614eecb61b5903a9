/*
 * Runs a footprint decal with two independent effects. PlacePrint positions the print at a foot
 * and dissolves it through _SliceAmount over duration, then deactivates it. ShowPrint and
 * HidePrint fade the _Color alpha through _Animate for viewers of Marie's follow ability. animIenu
 * keeps at most one of these fades running at a time. SetUp registers the print with that ability
 * and records an owner whose own prints are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class Footprint : MonoBehaviour
    {
        [SerializeField]
        private float duration = 8f;

		public Color startColor = Color.white;

		/// <summary>
		/// curFade 0 gives transparent black and 1 gives startColor. For example, 0.5 gives half of
		/// each startColor channel, alpha included.
		/// </summary>
		Color curFadeCol { get { return Color.Lerp (new Color (0f, 0f, 0f, 0f), startColor, curFade); } }

		Renderer footprintRenderer;

		BoltEntity owner;
		float curFade = 0f;

		IEnumerator animIenu;

		private DollhouseAPI _api;

		// Use this for initialization
		void Start () {
			_api = Singleton<DollhouseAPI>.Instance;
			footprintRenderer = GetComponent<Renderer> ();
		}

		/// <summary>
		/// Registration happens even when owner is null. A null owner means no viewer is excluded
		/// from seeing the print.
		/// </summary>
		public void SetUp(BoltEntity owner = null) {
			_api = Singleton<DollhouseAPI>.Instance;
			// The as cast yields null if the Marie ability is another type, and RegisterFootprint
			// would then throw.
			var abilFollow = _api.abilities.GetAbility (CharacterAbilityType.Marie) as AbilityFollow_Marie;

			abilFollow.RegisterFootprint (this);

			gameObject.SetActive (false);

			if (owner == null) {
				return;
			}

			//for marie to know not to show these footprints
			this.owner = owner;
		}

		public void ShowPrint(BoltEntity playerEntity) {

			//Marie shouldn't see her own footprints
			if (owner != null && playerEntity == owner) return;

			if (! gameObject.activeInHierarchy) {
				gameObject.SetActive (true);
			}
			//lerp to full alpha

			if (animIenu != null) StopCoroutine (animIenu);
			animIenu = _Animate(1f, 0.25f);
			StartCoroutine (animIenu);
		}

		public void HidePrint(BoltEntity playerEntity) {

			//Marie shouldn't see her own footprints
			if (owner != null && playerEntity == owner) return;

			//already turned off!
			if (! gameObject.activeInHierarchy) return;

			var ability = _api.abilities.GetAbility (CharacterAbilityType.Marie);

			//I still have the power to follow prints
			if (ability.IsActive (playerEntity)) {
				return;
			}

			//lerp to zero alpha
			if (animIenu != null) StopCoroutine (animIenu);
			animIenu = _Animate(0f, 0.25f);
			StartCoroutine (animIenu);
		}

		/// <summary>
		/// Places the print and should trace fading off
		/// </summary>
		/// <param name="foot">Foot.</param>
		public void PlacePrint(Transform foot, bool isLeft) {

			if (footprintRenderer == null) {
				footprintRenderer = GetComponent<Renderer> ();
			}

			// Placing zeroes the _Color alpha, so the print stays invisible until ShowPrint fades
			// it in.
			footprintRenderer.material.SetColor("_Color", new Color(
				0f,
				0f,
				0f,
				0f
			));
            
			Vector3 placePos = foot.transform.position;
			placePos.y = 0.3f; //acount for last foot hitting the ground :(
			transform.position = placePos;

			transform.rotation = new Quaternion (0f, foot.transform.rotation.y, 0f, 0f);
			transform.Rotate(0f, foot.eulerAngles.y, 0f);

			// Flips the X scale so left prints end with positive X and right prints with negative
			// X. A zero scale matches neither test.
			if (transform.localScale.x < 0 && isLeft || transform.localScale.x > 0 && (!isLeft)) {
				Vector3 placeScale = transform.localScale;
				placeScale.x *= -1;
				transform.localScale = placeScale;
			}
				
			gameObject.SetActive (true);

			StartCoroutine(_FadeOut());
		}

		IEnumerator _FadeOut() {

			if (footprintRenderer == null) {
				footprintRenderer = GetComponent<Renderer> ();
			}

			float t = 0f;
			while (t < duration) {
				// prog runs from 1 to 0, so _SliceAmount eases from 1 down to -1. For example, at
				// t = 4 of 8, prog is 0.5 and the value is 0.
				var prog = 1f - (t / duration);
				var animVal = Mathfx.Hermite (-1f, 1f, prog);
				footprintRenderer.material.SetFloat("_SliceAmount", animVal);
				yield return new WaitForEndOfFrame ();
				// Time is added after the yield, so the first frame always uses t = 0.
				t += Time.deltaTime;
			}
			gameObject.SetActive (false);
		}

		IEnumerator _Animate(float target, float duration = 0.25f) {

			if (footprintRenderer == null) {
				footprintRenderer = GetComponent<Renderer> ();
			}
			// The fade starts from the current curFade, so an interrupted fade continues smoothly.
			// For example, stopped at 0.6, a HidePrint fades from 0.6 to 0 over 0.25s.
			float start = curFade;
			float startTime = Time.time;
			while ((Time.time - startTime) < duration) {
				float progress = ((Time.time - startTime) / duration);
				curFade = Mathf.Lerp (start, target, progress);

				footprintRenderer.material.SetColor("_Color", curFadeCol);
				yield return new WaitForEndOfFrame ();
				// While global pausing is on and the local player is paused, startTime moves
				// forward by each frame's deltaTime, so elapsed time stays the same and the fade
				// freezes.
				startTime += (_api.enableGlobalPausing && _api.localPlayer.paused) ? Time.deltaTime : 0f;
			}
			
			curFade = target;

			footprintRenderer.material.SetColor("_Color", curFadeCol);

			animIenu = null;
		}

		public void Reset()
		{
			// Restores full startColor but leaves curFade as it was, so the next _Animate starts
			// from the old fade value.
			footprintRenderer.material.color = startColor;
		}
    }
}

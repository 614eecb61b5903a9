/*
 * Fades a static mannequin in and out by animating a visibility value from 0 to 1 into every child
 * renderer's cutout and colour alpha. It can also turn the mannequin's head toward the local
 * player's camera through Animator IK. Start caches the API, the collider, the renderers and the
 * animator. Show and Hide toggle the collider immediately and restart the single fade coroutine
 * from the current value. SetHeadLook only sets the flag that OnAnimatorIK reads on each IK pass.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse.AI
{
	public class MannequinStaticController : MonoBehaviour
	{
		private DollhouseAPI _api;

		private Collider _col;
		public Collider bodyCollider => _col;

		private Renderer[] renderers;
		/// <summary>
		/// Current visibility: 0 is hidden and 1 is shown. It starts at 0, so the first Show fades
		/// up from hidden.
		/// </summary>
		private float curVal;

		/// <summary>
		/// Only one fade runs at a time; a new Show or Hide stops the previous one and starts from
		/// curVal.
		/// </summary>
		private IEnumerator fadeIEnu;

		Animator animator;
		Vector3 headLookPosition;
		bool canLook = false;

		void Start()
		{
			_api = Singleton<DollhouseAPI>.Instance;
			_col = GetComponentInChildren<Collider>();
			renderers = GetComponentsInChildren<Renderer>();

			animator = GetComponent<Animator>();
		}

		public void Show(float duration = 0.25f)
		{
			if (_col)
			{
				_col.enabled = true;
			}

			if (fadeIEnu != null)
			{
				StopCoroutine(fadeIEnu);
			}

			fadeIEnu = CutoutAnimation(1f, duration);
			StartCoroutine(fadeIEnu);
		}

		public void Hide(float duration = 0.25f)
		{
			if (_col)
			{
				_col.enabled = false;
			}

			if (fadeIEnu != null)
			{
				StopCoroutine(fadeIEnu);
			}

			fadeIEnu = CutoutAnimation(0f, duration);
			StartCoroutine(fadeIEnu);
		}

		public void SetHeadLook(bool canLook)
		{
			this.canLook = canLook;
		}

		private void OnAnimatorIK(int layerIndex)
		{
			if (!canLook || !animator || layerIndex != 0)
				return;

			if (_api.localPlayer.playerCam)
			{
				var target = _api.localPlayer.playerCam.transform.position;
				// The look target updates only while the camera is within 120 degrees of the
				// mannequin's forward; otherwise the head keeps its last target.
				if (Vector3.Angle(transform.forward, target - transform.position) < 120)
				{
					headLookPosition = Vector3.Lerp(headLookPosition, target, Time.deltaTime * 5);
				}
			}

			animator.SetLookAtWeight(1f, 0.3f, 1f, 1f);
			animator.SetLookAtPosition(headLookPosition);
		}

		IEnumerator CutoutAnimation(float targetVisibility, float duration = 0.25f)
		{
			MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			float startTime = Time.time;
			float startVal = curVal;

			// A zero or negative duration skips the loop and snaps straight to the target.
			while (duration > 0 && Time.time - startTime < duration)
			{
				var progress = (Time.time - startTime) / duration;
				curVal = Mathfx.Hermite(startVal, targetVisibility, progress);
				foreach (Renderer renderer in renderers)
				{
					renderer.GetPropertyBlock(_propBlock);
					// The square root makes the cutout fall quickly at low visibility. curVal 1
					// gives a cutoff of 0.01, 0.25 gives about 0.5, and 0 gives 1.
					_propBlock.SetFloat("_Cutoff", Mathf.Lerp(1f, 0.01f, Mathf.Pow(curVal, 0.5f)));
					renderer.SetPropertyBlock(_propBlock);

					// Reading renderer.materials gives each renderer its own material instances,
					// so these alpha changes affect only this object.
					foreach (Material mat in renderer.materials)
					{
						if (!mat.HasProperty("_Mode") && mat.HasProperty("_Color"))
						{
							var tCol = mat.GetColor("_Color");
							tCol.a = curVal;
							mat.SetColor("_Color", tCol);
						}
					}
				}

				yield return new WaitForEndOfFrame();
			}

			// The final pass writes the exact target value that the eased loop may stop short of.
			curVal = targetVisibility;
			foreach (Renderer renderer in renderers)
			{
				renderer.GetPropertyBlock(_propBlock);
				_propBlock.SetFloat("_Cutoff", Mathf.Lerp(1f, 0.01f, Mathf.Pow(curVal, 0.5f)));
				renderer.SetPropertyBlock(_propBlock);

				foreach (Material mat in renderer.materials)
				{
					if (!mat.HasProperty("_Mode") && mat.HasProperty("_Color"))
					{
						var tCol = mat.GetColor("_Color");
						tCol.a = curVal;
						mat.SetColor("_Color", tCol);
					}
				}
			}

			fadeIEnu = null;

			yield break;
		}
	}
}

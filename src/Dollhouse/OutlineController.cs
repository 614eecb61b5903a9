/*
 * Fades the "_RimColor" of this object's renderer material between black and maxOutlineColor with
 * coroutines. The renderer is enabled only while the target red channel is nonzero. animIenu
 * tracks the single running animation, and each new request stops the previous one. ShowFor sets
 * revealing, which makes Show and Hide ignore calls until its timed pulse ends; Goto clears that
 * flag.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
	public class OutlineController : MonoBehaviour
	{
		public bool isShowing { get { return _isShowing; } }
		bool _isShowing = false;
		bool revealing = false;

		IEnumerator animIenu;

		Renderer outlineRenderer;
		Material material;

		[SerializeField]
		Color maxOutlineColor = Color.white;

		void Start()
		{
			outlineRenderer = GetComponent<Renderer>();
			if (outlineRenderer == null)
				return;

			outlineRenderer.enabled = false;
			// Renderer.material returns this renderer's own material instance, so colour changes
			// stay on this object.
			material = outlineRenderer.material;
		}

		public void Show()
		{
			if (revealing)
				return;

			if (animIenu != null)
				StopCoroutine(animIenu);

			animIenu = AnimateOutline(maxOutlineColor);
			StartCoroutine(animIenu);

			_isShowing = true;
		}

		public  void Hide(bool immediate)
		{
			if(immediate)
			{
				if (animIenu != null)
					StopCoroutine(animIenu);

				material.SetColor("_RimColor", Color.black);
				outlineRenderer.enabled = false;
			}
			else
			{
				Hide();
			}
		}

		public void Hide()
		{
			if (revealing)
				return;

			if (animIenu != null)
				StopCoroutine(animIenu);

			animIenu = AnimateOutline(Color.black);
			StartCoroutine(animIenu);

			_isShowing = false;
		}

		public void ShowFor(float displayTime)
		{
			if (animIenu != null)
				StopCoroutine(animIenu);

			animIenu = _ShowFor(displayTime);
			StartCoroutine(animIenu);
		}

		IEnumerator _ShowFor(float duration)
		{
			revealing = true;
			// Splits the duration 20/60/20; for example, 5 seconds gives a 1 s fade-in, a 3 s hold
			// and a 1 s fade-out.
			yield return AnimateOutline(maxOutlineColor, duration * 0.2f);
			yield return new WaitForSeconds(duration * 0.6f);
			yield return AnimateOutline(Color.black, duration * 0.2f);

			yield return null;
			revealing = false;
		}

		public void Goto(float target)
		{
			// target blends from black at 0 to maxOutlineColor at 1; 0.5 gives half of each
			// channel.
			Color endColor = Color.Lerp(Color.black, maxOutlineColor, target);

			if (animIenu != null)
				StopCoroutine(animIenu);

			revealing = false;
			animIenu = AnimateOutline(endColor, 0.2f);
			StartCoroutine(animIenu);
		}

		IEnumerator AnimateOutline(Color endColor, float duration = 0.5f)
		{
			Color startColor = material.GetColor("_RimColor");
			// Only the red channel turns the renderer on and off, so a maxOutlineColor with zero
			// red counts as "off".
			float startVal = startColor.r;
			float target = endColor.r;

			if (target != 0)
				outlineRenderer.enabled = true;

			// Timing follows Bolt's server time, not Unity frame time.
			var startTime = BoltNetwork.ServerTime;
			while( (BoltNetwork.ServerTime - startTime) < duration)
			{
				float progress = (BoltNetwork.ServerTime - startTime) / duration;
				// y = f(z0,z1,x) = SmoothInterpolate(z0,z1,x)
				float curveVal = Mathfx.Hermite(0f, 1f, progress);

				Color curColor = Color.Lerp(startColor, endColor, curveVal);

				material.SetColor("_RimColor", curColor);

				yield return new WaitForEndOfFrame();
			}

			// Setting the end colour after the loop ensures the animation finishes exactly on
			// endColor.
			material.SetColor("_RimColor", endColor);

			if (target == 0)
				outlineRenderer.enabled = false;
		}
	}
}

/*
 * Drives a placement preview for a doodle. Its colour signals whether a spot is suitable, and its
 * alpha switches between 0.5 when shown and 0 when hidden.
 */
using UnityEngine;

namespace Dollhouse
{
    public class DoodlePreviewController : MonoBehaviour
    {

        Renderer doodleRenderer;

        [SerializeField]
        Color suitableColor = Color.blue;

		[SerializeField]
		Color unsuitableColor = Color.red;

		bool _isShown = false;
        public bool isShown
        {
            get { return _isShown; }
        }

		// Use this for initialization
		void Awake () {
			doodleRenderer = GetComponent<Renderer> ();
		}

		public void Setup(Texture2D doodleTex) {
			if (! doodleRenderer) return;
			
			doodleRenderer.material.mainTexture = doodleTex;

			// Every new texture starts hidden until Show is called.
			Hide ();
		}

		public void SetState(bool suitable) {
			// Only the RGB channels are replaced, so the alpha set by Show or Hide survives a
			// change of tint.
			Color color = doodleRenderer.material.color;

			if (suitable) {
				color.r = suitableColor.r;
				color.g = suitableColor.g;
				color.b = suitableColor.b;
			} else {
				color.r = unsuitableColor.r;
				color.g = unsuitableColor.g;
				color.b = unsuitableColor.b;
			}

			doodleRenderer.material.color = color;
		}

		public void Show() {
			// The flag is set before the renderer check, so isShown reports the request even when
			// no Renderer was found.
			_isShown = true;
			if (! doodleRenderer) return;
			Color color = doodleRenderer.material.color;
			color.a = 0.5f;
			doodleRenderer.material.color = color;

			doodleRenderer.enabled = true;
		}

		public void Hide() {
			_isShown = false;

			if (! doodleRenderer) return;
			Color color = doodleRenderer.material.color;
			color.a = 0f;
			doodleRenderer.material.color = color;

			doodleRenderer.enabled = false;
		}

	}
}

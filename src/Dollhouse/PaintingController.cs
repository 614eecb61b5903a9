/*
 * AnimationCurveProperty walks a curve through a repeating cycle. PhraseMetaData pairs a text with
 * its rejection strings. PaintingController picks a random theme image that matches the painting's
 * orientation and puts it on the canvas material. If there is no image to use, it hides the
 * painting.
 */
using System.Collections.Generic;
using UnityEngine;

using Dollhouse.Mapgen;

namespace Dollhouse {
    [System.Serializable]
    public class AnimationCurveProperty {

        public AnimationCurve fadeCurve;
        public float timeLength = 1;

        float  _startTime;
        float  _currentTime;

        /// <summary>
        /// Copies the curve reference and the length; the curve object is shared, and the new
        /// instance starts with its times at zero.
        /// </summary>
        public AnimationCurveProperty(AnimationCurveProperty fadeCurve) {
            this.fadeCurve = fadeCurve.fadeCurve;
            this.timeLength = fadeCurve.timeLength;
        }

        public float currentTime {
            get { return _currentTime; }
        }
        /// <summary>
        /// Adds delta and samples the curve at the fraction of the cycle. For example, with
        /// timeLength 2 and an accumulated time of 3, it samples at (1.5 + _startTime) % 1, which
        /// is 0.5 when _startTime is 0.
        /// </summary>
        public float EvaluateStep(float delta) {
            _currentTime += delta;
            return fadeCurve.Evaluate((_currentTime / timeLength + _startTime) % 1);
        }
    }
    [System.Serializable]
    public class PhraseMetaData {
        public string text;
        public List<string> rejections;
    }
}

namespace Dollhouse {
    public class PaintingController : MonoBehaviour {

        protected DollhouseAPI _api;

        [SerializeField]
        private PaintingType type;
        [SerializeField]
        private Renderer canvasSurface;

        [SerializeField]
        private bool doneSetup = false;

        public void Setup() {
            _api = Singleton<DollhouseAPI>.Instance;

            var resources = _api.mapgen.themeResources;
            List<Texture2D> imageList;

            // Any type other than Landscape or Portrait uses the square image set.
            switch (type) {
                case PaintingType.Landscape: imageList = resources.landscapeImages; break;
                case PaintingType.Portrait: imageList = resources.portraitImages; break;
                default: imageList = resources.squareImages; break;
            }

            // With no images or no renderer, the painting is hidden and doneSetup stays false.
            if (imageList.Count == 0 || canvasSurface == null) {
                gameObject.SetActive(false);
                return;
            }

            // The integer Random.Range excludes its upper bound, so the index is always in
            // 0..Count-1.
            var tex = imageList[UnityEngine.Random.Range(0, imageList.Count)];
            canvasSurface.material.SetTexture("_MainTex", tex);
            // The same texture is used as the emission map, so the painting lights up with its own
            // image.
            canvasSurface.material.SetTexture("_EmissionMap", tex);
            doneSetup = true;
        }
    }
}

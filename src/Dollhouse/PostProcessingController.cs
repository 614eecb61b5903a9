using System;
using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// The post-processing stack of a camera: which effects are on and the settings the image
    /// effects and abilities drive at run time (depth of field focus, motion blur, chromatic
    /// aberration, vignette, grain, exposure and the user colour lookup blend). It keeps what is
    /// set on it for the renderer to read.
    /// </summary>
    public class PostProcessingController : MonoBehaviour
    {
        [Serializable]
        public class DepthOfFieldSettings
        {
            public float focusDistance = 10f;
            public float aperture = 5.6f;
        }

        [Serializable]
        public class MotionBlurSettings
        {
            [Range(0f, 1f)] public float frameBlending;
        }

        [Serializable]
        public class IntensitySettings
        {
            [Range(0f, 1f)] public float intensity;
        }

        [Serializable]
        public class ColorGradingSettings
        {
            [Serializable]
            public class BasicSettings
            {
                public float postExposure;
            }

            public BasicSettings basic = new BasicSettings();
        }

        [Serializable]
        public class UserLutSettings
        {
            [Range(0f, 1f)] public float contribution;
        }

        public bool enableAntialiasing = true;
        public bool enableAmbientOcclusion = true;
        public bool enableDepthOfField;
        public bool enableMotionBlur;
        public bool enableBloom = true;
        public bool enableUserLut;

        public DepthOfFieldSettings depthOfField = new DepthOfFieldSettings();
        public MotionBlurSettings motionBlur = new MotionBlurSettings();
        public IntensitySettings chromaticAberration = new IntensitySettings();
        public IntensitySettings vignette = new IntensitySettings();
        public IntensitySettings grain = new IntensitySettings();
        public ColorGradingSettings colorGrading = new ColorGradingSettings();
        public UserLutSettings userLut = new UserLutSettings();
    }
}

/*
 * Drives this camera's image effects every frame and keeps the effect components in step with game
 * state. Update reads the quality level and the "CustomGraphics" preference, eases the animation
 * values toward targets set through the public setters, then maps those values onto the
 * post-processing, glitch, fog and exposure settings. UpdateTargets runs before the effect methods
 * so they see this frame's eased values. lastQualityLevel is stored last so DoFogEffect can tell
 * when the quality level changed. Coroutines handle timed work (waking blur, blur removal, LUT
 * blends, fog transitions), and at most one fog animation is tracked at a time in _fogAnimIenu.
 */
using UnityEngine;
using Dollhouse.PlayerController;
using Dollhouse;
using System.Collections;
using System.Collections.Generic;
using System;
using Kino;
using VolumetricFogAndMist;

/// <summary>
/// Awake fetches the Camera with GetComponent and uses it without a null check, so this attribute
/// is what guarantees it exists.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ImageEffectsController : MonoBehaviour
{
    #region Settings (intended for variable editing)

    /// <summary>
    /// DoDoFEffect writes focalSize and focalDistance every frame while depth of field is active,
    /// so inspector values for those two are overwritten at runtime.
    /// </summary>
    [Serializable]
    public class DepthOfFieldSettings
    {
        public bool enabled = true;
        /// <summary>
        /// A default LayerMask of 0 matches no layers, so every raycast misses and focus settles at
        /// maxFocalLength.
        /// </summary>
        public LayerMask raycastMask;
        public float maxFocalLength = 12.8f;
        public float focalSize;
        public float focalDistance;
    }
    public DepthOfFieldSettings dofSettings = new DepthOfFieldSettings();
    [Serializable]
    public class SSAOSettings
    {
        public bool enabled = true;
    }
    public SSAOSettings ssaoSettings = new SSAOSettings();
    [Serializable]
    public class MotionBlurSettings
    {
        public bool enabled = true;
    }
    public MotionBlurSettings mbSettings = new MotionBlurSettings();
    [Serializable]
    public class ChromaticAbberationSettings
    {
        public bool enabled = true;
    }
    public ChromaticAbberationSettings caSettings = new ChromaticAbberationSettings();

    /// <summary>
    /// These are the upper bounds of scanLineJitter and horizontalShake, reached when the value
    /// driving them in DoGlitchEffect is 1.
    /// </summary>
    [Serializable]
    public class AnalogueGlitchSettings
    {
        public float abilityDetachScanMax = 0.6f;
        public float abilityDetachShakeMax = 0.1f;
    }
    public AnalogueGlitchSettings agSettings = new AnalogueGlitchSettings();

    /// <summary>
    /// Target width:height ratio used by DoAspectRatioKeeping; 21:9 gives a height/width ratio of
    /// about 0.4286.
    /// </summary>
    [SerializeField]
    private Vector2 aspectRatio = new Vector2(21, 9);

    #endregion
    #region Serialized member variable


    /// <summary>
    /// When false, Awake and Update point the camera at the shared render output texture and
    /// re-point it whenever that reference changes.
    /// </summary>
    [SerializeField]
    private bool bypassRendererOutput;

    /// <summary>
    /// Forces off the AA, depth of field, SSAO, bloom and motion blur toggles whatever the quality
    /// level or preferences; chromatic aberration, vignette, grain, glitch and fog values are still
    /// written.
    /// </summary>
    [SerializeField]
    private bool forceDisableAll;

    #endregion
    #region Private member variable
    private DollhouseAPI _api;
    private AmplifyColorEffect amplifyColor;
    private PostProcessingController postfx;
    private AnalogGlitch _glitch;
    private VolumetricFog _fog;
    private AudioLowPassFilter lowPass;
    private CameraFilterPack_TV_BrokenGlass brokenGlass;
    private CameraFilterPack_FX_Drunk2 drunkEffect;
    private UnityStandardAssets.ImageEffects.BlurOptimized movieBlur;
    private CameraFilterPack_3D_Distortion distortionWave;
    private CameraFilterPack_TV_Distorted distortionTV;
    private Camera curCam;
    private HeadLightController _attachedLight;
    private float cachedBrightness;
    /// <summary>
    /// Last height/width ratio applied by DoAspectRatioKeeping; it starts at 1, so the first call
    /// on any non-square screen computes new rects.
    /// </summary>
    private float lastAspect = 1f;
    /// <summary>
    /// Every camera under this object except this one, inactive ones included, collected once in
    /// Awake; they receive this camera's field of view each frame.
    /// </summary>
    private List<Camera> childCameras = new List<Camera>();
    public HeadLightController headLight
    {
        get { return _attachedLight; }
    }
    /// <summary>
    /// Smoothed focus distance carried between frames by DoDoFEffect.
    /// </summary>
    private float curLookDist;

    #endregion
    #region Private member variable (anim handling)

    /// <summary>
    /// Each target/cur pair works the same way: the setters write the target and UpdateTargets
    /// eases the cur value toward it each frame. Effects read the cur values, but DoGlitchEffect
    /// also reads some targets directly.
    /// </summary>
    private float targetFleetVal;
    private float curFleetVal;
    private float targetHideVal;
    private float curHideVal;
    private float targetDetachVal;
    private float curDetachVal;
    private float targetVesperVal;
    private float curVesperVal;
    private float targetMannequinVal;
    private float curMannequinVal;
    private float targetNegaManniVal;
    private float curNegaManniVal;
    private float targetStephenVal;
    private float curStephenVal;
    /// <summary>
    /// Set directly by SetShatterEffect with no easing.
    /// </summary>
    private float curShatterVal;
    /// <summary>
    /// Set to 1 by TriggerStaticEffect and decayed back to 0 by UpdateTargets.
    /// </summary>
    private float curStaticVal;
    /// <summary>
    /// True when a CutsceneController sits on a parent, using UnityEngine.Object's bool conversion;
    /// DoLowPassEffect reads it, while DoDoFEffect checks the game manager's flag instead.
    /// </summary>
    private bool inCutscene;
    /// <summary>
    /// Re-read from PlayerPrefs every frame; when it is 1, each toggle follows its own preference
    /// key instead of the quality level.
    /// </summary>
    private bool customGraphics;

    #endregion
    #region Private member variable (fog)
    private int curQualityLevel;
    /// <summary>
    /// The initial -1 differs from any real quality index, so the first frame counts as a quality
    /// change.
    /// </summary>
    private int lastQualityLevel = -1;
    /// <summary>
    /// Time.time of the last wind change. While global pausing holds the player paused, DoFogEffect
    /// pushes this forward by deltaTime so the wait does not run out during the pause.
    /// </summary>
    private float lastUpdatedFogWindDirection;
    /// <summary>
    /// The first wind change waits 30 s; after that each wait is drawn from 20–60 s.
    /// </summary>
    private float nextUpdateFogWindDirWaitDur = 30f;
    /// <summary>
    /// Set once per component lifetime, on the first in-game frame with fog; it applies theme
    /// colour, noise and turbulence.
    /// </summary>
    private bool appliedFogColor;
    private bool appliedFogStartLevel;
    /// <summary>
    /// Prevents the exit transition from restarting every frame; the level-start branch clears it
    /// so the next exit can fire.
    /// </summary>
    private bool appliedFogExitLevel;
    /// <summary>
    /// Cleared by DoFogScareEffect when it finishes, or by the wind refresh that replaces it.
    /// </summary>
    private bool appliedFogScare;

    /// <summary>
    /// Values animated by DoFogAnimation. DoFogEffect copies them onto the fog component whenever
    /// they differ; they start at 0.
    /// </summary>
    private float _fogAlpha;
    private float _fogBaseHeight;
    private float _fogHeight;
    private float _fogVoidFallOff;
    private float _fogVoidRadius;
    /// <summary>
    /// The currently running fog animation. Every branch that starts a new one stops this one
    /// first, so two animations never write the cached fog values at once.
    /// </summary>
    private IEnumerator _fogAnimIenu;
    #endregion
    #region Setters (kind of useless but whatever)

    public void SetFleetAnimTarget(float value) { targetFleetVal = value; }
    public void SetHideAnimTarget(float value) { targetHideVal = value; }
    public void SetDetachAnimTarget(float value) { targetDetachVal = value; }
    public void SetVesperAnimTarget(float value) { targetVesperVal = value; }
    public void SetStephenAnimTarget(float value) { targetStephenVal = value; }
    public void SetMannequinAnimTarget(float value) { targetMannequinVal = value; }
    public void SetNegativeManniEffectTarget(float value) { targetNegaManniVal = value; }

    /// <summary>
    /// Breaks the strength into four overlapping quarter bands. For example, 0.5 gives medium
    /// clamp01(2)=1 → 84, small clamp01(1)=1 → 84, high clamp01(0)=0 and big 0. A value of 0.6
    /// gives high 0.4 → 33.6. The component is enabled from the raw value before clamping, so zero
    /// or negative values disable it and store 0. If no broken glass component exists, nothing
    /// changes.
    /// </summary>
    public void SetShatterEffect(float value)
    {
        if (brokenGlass != null)
        {
            if (value > 0)
            {
                brokenGlass.enabled = true;
            }
            else
            {
                brokenGlass.enabled = false;
            }
            curShatterVal = Mathf.Clamp01(value);
            float broken_medium = Mathf.Clamp01(curShatterVal * 4);
            brokenGlass.Broken_Medium = broken_medium * 84f;
            float broken_small = Mathf.Clamp01((curShatterVal-.25f) * 4);
            brokenGlass.Broken_Small = broken_small * 84f;
            float broken_High = Mathf.Clamp01((curShatterVal-0.5f)*4);
            brokenGlass.Broken_High = broken_High * 84f;
            float broken_Big = Mathf.Clamp01((curShatterVal-0.75f)*4);
            brokenGlass.Broken_Big = broken_Big * 64f;
        }
    }
    /// <summary>
    /// Each call restarts the decay from full strength.
    /// </summary>
    public void TriggerStaticEffect() { curStaticVal = 1f; }
    #endregion
    #region Unity events
    /// <summary>
    /// All effect components are looked up on this GameObject, except the head light (searched in
    /// children) and the cutscene controller (searched in parents). Any of them may be missing,
    /// though several methods use postfx and movieBlur without checks.
    /// </summary>
    void Awake()
    {
        _api = Singleton<DollhouseAPI>.Instance;

        amplifyColor = GetComponent<AmplifyColorEffect>();
        postfx = GetComponent<PostProcessingController>();
        lowPass = GetComponent<AudioLowPassFilter>();
        _attachedLight = GetComponentInChildren<HeadLightController>();
        // The head light follows this camera's transform, and the fog component uses this
        // GameObject as its character.
        if (_attachedLight)
        {
            _attachedLight.SetTrackingTarget(transform);
        }
        _fog = GetComponent<VolumetricFog>();
        if (_fog)
        {
            _fog.character = gameObject;
        }
        _glitch = GetComponent<AnalogGlitch>();

        inCutscene = GetComponentInParent<CutsceneController>();

        brokenGlass = GetComponent<CameraFilterPack_TV_BrokenGlass>();
        drunkEffect = GetComponent<CameraFilterPack_FX_Drunk2>();
        distortionWave = GetComponent<CameraFilterPack_3D_Distortion>();
        distortionTV = GetComponent<CameraFilterPack_TV_Distorted>();
        movieBlur = GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();

        curCam = GetComponent<Camera>();

        if (!bypassRendererOutput)
        {
            // Requires the singleton API and its renderer to exist at Awake unless the output is
            // bypassed.
            curCam.targetTexture = _api.gameRenderer.renderOutputTexture;
        }

        // GetComponentsInChildren includes this object's own camera, so it is skipped to avoid
        // syncing the camera with itself.
        Camera[] c = GetComponentsInChildren<Camera>(true);
        foreach (Camera child in c)
        {
            if (curCam == child)
            {
                continue;
            }
            childCameras.Add(child);
        }
    }

    /// <summary>
    /// Destroys the head light's whole GameObject, not only the component.
    /// </summary>
    private void OnDestroy()
    {
        if (_attachedLight)
        {
            Destroy(_attachedLight.gameObject);
        }
    }

    void Update()
    {
        // Read every frame so that changing quality at runtime re-evaluates every toggle and the
        // fog settings.
        curQualityLevel = QualitySettings.GetQualityLevel();

        UpdateTargets();
        SyncFieldOfView();

        // If the renderer's output texture reference has changed since the last frame, the camera
        // follows it.
        if (!bypassRendererOutput && curCam.targetTexture != _api.gameRenderer.renderOutputTexture)
        {
            curCam.targetTexture = _api.gameRenderer.renderOutputTexture;
        }

        customGraphics = (PlayerPrefs.GetInt("CustomGraphics") == 1);

        DoAAEffect();
        DoDoFEffect();
        DoSSAOEffect();
        DoBloomEffect();
        DoMotionBlurEffect();
        DoChromaticsEffect();
        DoVignettingEffect();
        DoGrainsEffect();
        DoGlitchEffect();
        DoFogEffect();
        DoBrightnessUpdate();

        lastQualityLevel = curQualityLevel;
    }

    #endregion
    #region Animation Handling
    /// <summary>
    /// Each pair moves toward its target by a fraction deltaTime×rate of the remaining gap and
    /// snaps once within 0.01. For example, from 0 toward 1 at 60 fps with rate 3, the factor is
    /// 0.05, giving 0.05 and then 0.0975. Detach uses rate 4. Lerp clamps its t, so a frame longer
    /// than 1/3 s jumps straight to the target.
    /// </summary>
    private void UpdateTargets()
    {
        if (Mathf.Abs(targetFleetVal - curFleetVal) > 0.01f) {curFleetVal = Mathf.Lerp(curFleetVal,targetFleetVal,Time.deltaTime * 3f);}
        else if (curFleetVal != targetFleetVal) {curFleetVal = targetFleetVal;}

        if (Mathf.Abs(targetHideVal - curHideVal) > 0.01f) {curHideVal = Mathf.Lerp(curHideVal,targetHideVal,Time.deltaTime * 3f);}
        else if (curHideVal != targetHideVal) {curHideVal = targetHideVal;}

        if (Mathf.Abs(targetDetachVal - curDetachVal) > 0.01f) {curDetachVal = Mathf.Lerp(curDetachVal,targetDetachVal,Time.deltaTime * 4f);}
        else if (curDetachVal != targetDetachVal) {curDetachVal = targetDetachVal;}

        if (Mathf.Abs(targetVesperVal - curVesperVal) > 0.01f) {curVesperVal = Mathf.Lerp(curVesperVal,targetVesperVal,Time.deltaTime * 3f);}
        else if (curVesperVal != targetVesperVal) {curVesperVal = targetVesperVal;}

        if (Mathf.Abs(targetMannequinVal - curMannequinVal) > 0.01f) {curMannequinVal = Mathf.Lerp(curMannequinVal,targetMannequinVal,Time.deltaTime * 3f);}
        else if (curMannequinVal != targetMannequinVal) {curMannequinVal = targetMannequinVal;}

        if (Mathf.Abs(targetNegaManniVal - curNegaManniVal) > 0.01f) {curNegaManniVal = Mathf.Lerp(curNegaManniVal,targetNegaManniVal,Time.deltaTime * 3f);}
        else if (curNegaManniVal != targetNegaManniVal) {curNegaManniVal = targetNegaManniVal;}

        // Decays by a factor of (1 − deltaTime×1.2) per frame; at 60 fps that is 0.98 per frame,
        // so it drops from 1 below 0.01 in about 228 frames (≈3.8 s) and then snaps to 0.
        if (curStaticVal > 0f)
        {
            if (curStaticVal < 0.01f)
            {
                curStaticVal = 0f;
            }
            else
            {
                curStaticVal = Mathf.Lerp(curStaticVal, 0f, Time.deltaTime * 1.2f);
            }
        }

        // Stephen's value has no snap threshold and uses rate 5, so it approaches its target
        // without ever being set to it exactly.
        curStephenVal = Mathf.Lerp(curStephenVal, targetStephenVal, Time.deltaTime * 5f);
    }
    private void SyncFieldOfView()
    {
        foreach (Camera c in childCameras)
        {
            c.fieldOfView = curCam.fieldOfView;
        }
    }
    /// <summary>
    /// Both coroutines run at once: the blur fades over 0.5 s while the distortion settles over 1.5
    /// s. This needs the blur and both distortion components to be present.
    /// </summary>
    public void RemoveBlur()
    {
        StartCoroutine(RemoveBlurAnimation(0.5f));
        StartCoroutine(CalibrationAnimation(1.5f));
    }
    /// <summary>
    /// The blur stays at 3 until RemoveBlur or a slow wake changes it.
    /// </summary>
    public void AddBlur()
    {
        movieBlur.enabled = true;
        movieBlur.blurSize = 3f;
    }
    #endregion
    #region Effect Toggle

    /// <summary>
    /// Enabled at quality index 0–1 without custom graphics, or by the "AA" preference with custom
    /// graphics; forceDisableAll overrides both. The flag is written only when it changes state.
    /// </summary>
    private void DoAAEffect()
    {
        if (((curQualityLevel <= 1 && !customGraphics) || (PlayerPrefs.GetInt("AA") == 1 && customGraphics)) && !forceDisableAll)
        {
            if(!postfx.enableAntialiasing)
            {
                postfx.enableAntialiasing = true;
            }
        }
        else
        {
            if(postfx.enableAntialiasing)
            {
                postfx.enableAntialiasing = false;
            }
        }
    }

    private void DoDoFEffect()
    {
        // Same rule as AA with the "DOF" key, and also off whenever the game manager reports a
        // cutscene.
        if (((curQualityLevel <= 1 && !customGraphics) || (PlayerPrefs.GetInt("DOF") == 1 && customGraphics)) && !forceDisableAll && !_api.gameManager.inCutscene)
        {
            if(!postfx.enableDepthOfField)
            {
                postfx.enableDepthOfField = true;
            }
        }
        else
        {
            if(postfx.enableDepthOfField)
            {
                postfx.enableDepthOfField = false;
            }
        }

        // Focus comes from a forward raycast capped at maxFocalLength; a miss uses the cap.
        // Aperture shrinks with distance. With a 12.8 cap, a smoothed distance of 3.2 gives 1 −
        // 0.25 = 0.75, clamped to 0.65. A distance of 9.6 gives 0.25, and 12.8 gives 0, clamped to
        // 0.2. Both distance and size are smoothed at rate 5.
        if (postfx.enableDepthOfField && dofSettings.enabled)
        {
            float raycastDistance = dofSettings.maxFocalLength;
            RaycastHit hit;
            Ray ray = new Ray(transform.position,transform.forward);
            if (Physics.Raycast(ray, out hit, dofSettings.maxFocalLength, dofSettings.raycastMask))
            {
                raycastDistance = hit.distance;
            }

            curLookDist = Mathf.Lerp(curLookDist,raycastDistance,Time.deltaTime*5f);
            dofSettings.focalDistance = curLookDist;

            float convertedValue = curLookDist/dofSettings.maxFocalLength;
            float convertedFocalSize = Mathf.Clamp(1f-convertedValue, 0.2f, 0.65f);
            dofSettings.focalSize = Mathf.Lerp(dofSettings.focalSize, convertedFocalSize, Time.deltaTime*5f);

            if (postfx != null)
            {
                postfx.depthOfField.focusDistance = dofSettings.focalDistance;
                postfx.depthOfField.aperture = dofSettings.focalSize;
            }
        }
    }

    private void DoSSAOEffect()
    {
        // SSAO and bloom (below) allow one more quality index (≤ 2) than AA and depth of field.
        if (((curQualityLevel <= 2 && !customGraphics) || (PlayerPrefs.GetInt("SSAO") == 1 && customGraphics)) && !forceDisableAll)
        {
            if(!postfx.enableAmbientOcclusion)
            {
                postfx.enableAmbientOcclusion = true;
            }
        }
        else
        {
            if(postfx.enableAmbientOcclusion)
            {
                postfx.enableAmbientOcclusion = false;
            }
        }
    }

    private void DoBloomEffect()
    {
        if (((curQualityLevel <= 2 && !customGraphics) || (PlayerPrefs.GetInt("Bloom") == 1 && customGraphics)) && !forceDisableAll)
        {
            if(!postfx.enableBloom)
            {
                postfx.enableBloom = true;
            }
        }
        else
        {
            if(postfx.enableBloom)
            {
                postfx.enableBloom = false;
            }
        }
    }

    private void DoMotionBlurEffect()
    {
        // "< 2" admits the same quality indices as "≤ 1" for integers.
        if (((curQualityLevel < 2 && !customGraphics) || (PlayerPrefs.GetInt("MotionBlur") == 1 && customGraphics)) && !forceDisableAll)
        {
            if(!postfx.enableMotionBlur)
            {
                postfx.enableMotionBlur = true;
            }
        }
        else
        {
            if(postfx.enableMotionBlur)
            {
                postfx.enableMotionBlur = false;
            }
        }

        if (postfx.enableMotionBlur)
        {
            // Frame blending follows the Fleet value directly, so it only has an effect while
            // motion blur is enabled.
            postfx.motionBlur.frameBlending = curFleetVal;
        }
    }

    private void DoChromaticsEffect()
    {
        // Written every frame regardless of quality: 0.1 at Fleet 0 up to 1.0 at Fleet 1.
        postfx.chromaticAberration.intensity = Mathf.Lerp(0.1f,1.0f,curFleetVal);
    }

    private void DoVignettingEffect()
    {
        // The vignette takes the stronger of two curves. For example, with Vesper 0.5 and Hide 0,
        // it takes max(0.5, 0.45) = 0.5; Hide at 1 alone reaches 0.6.
        float targetValue = Mathf.Lerp(0.45f,0.55f,Mathf.Max(curVesperVal,curStephenVal,curShatterVal));
        float hideTargetValue = Mathf.Lerp(0.45f,0.6f,curHideVal);

        postfx.vignette.intensity = Mathf.Max(targetValue,hideTargetValue);
    }

    private void DoGrainsEffect()
    {
        // Strongest of the detach, Vesper, Stephen and static values, scaled to 0–0.7; a fresh
        // static trigger gives 0.7.
        postfx.grain.intensity = Mathf.Lerp(0.0f, 0.7f, Mathf.Max(curDetachVal, curVesperVal, curStephenVal, curStaticVal));
    }

    private void DoGlitchEffect()
    {
        if (_glitch == null)
        {
            return;
        }
        // The detach and Vesper checks use target values, so the glitch switches on as soon as
        // they are set, while static, mannequin and NegaManni use eased values.
        if (targetDetachVal > 0f || targetVesperVal > 0f || curStaticVal > 0f || curMannequinVal > 0f || curNegaManniVal > 0f)
        {
            if (!_glitch.enabled)
            {
                _glitch.enabled = true;
            }
        }
        else
        {
            if (_glitch.enabled)
            {
                _glitch.enabled = false;
            }
        }

        // Jitter follows the strongest of static, mannequin and NegaManni; shake uses only static
        // and mannequin. For example, mannequin 0.5 alone gives jitter 0.3 and shake 0.05 with the
        // default bounds.
        _glitch.scanLineJitter = Mathf.Lerp(0f, agSettings.abilityDetachScanMax, Mathf.Max(curStaticVal,curMannequinVal,curNegaManniVal));
        _glitch.horizontalShake = Mathf.Lerp(0f, agSettings.abilityDetachShakeMax, Mathf.Max(curStaticVal,curMannequinVal));
    }

    #endregion
    #region Coroutines
    /// <summary>
    /// The warning does not stop the call; the coroutine is still started.
    /// </summary>
    public void DoSlowWake()
    {
        if (!gameObject.activeSelf)
        {
            Debug.LogWarning("Camera is disabled while attempting to do slow wake!", gameObject);
        }
        StartCoroutine(_SlowWakeAnimation());
    }

    /// <summary>
    /// Runs in two phases. For 8 s, the pulse amplitude goes from 0.05 to 0.02 times a Perlin
    /// wobble of about 1–1.5 (at the midpoint, 0.035 × 1.25 ≈ 0.044), while blur runs along
    /// Mathfx.Hermite from 6 to 1.5. For the next 4 s, the amplitude goes to 0 and blur from 1.5 to
    /// 0. Only the drunk component is null-checked. Blur stays enabled in tutorial maps.
    /// </summary>
    private IEnumerator _SlowWakeAnimation()
    {
        if (!drunkEffect)
        {
            yield break;
        }
        float blurStartVal = 6f;
        float blurDownTarget = 0f;
        float blurUpTarget = 1.5f;
        float startTime = Time.time;
        float animDuration = 8f;
        float blurDownDuration = 4f;

        drunkEffect.enabled = true;

        drunkEffect.TogglePulse(true);
        drunkEffect.SetPulseAmplitude(0.05f);

        movieBlur.enabled = true;

        float endDrunk = 0f;

        while (Time.time - startTime < animDuration)
        {
            float progress = (Time.time-startTime)/animDuration;
            float animValDrunk = Mathf.Lerp(0.05f, 0.02f, progress);
            float smallMod = (Mathf.PerlinNoise(Time.time,0) + 2f)/2f;
            endDrunk = animValDrunk*smallMod;
            drunkEffect.SetPulseAmplitude(endDrunk);

            float animValBlur = Mathfx.Hermite(blurStartVal,blurUpTarget,progress);
            movieBlur.blurSize = animValBlur;
            // Waiting for end of frame makes each step run once per rendered frame.
            yield return new WaitForEndOfFrame();
        }

        movieBlur.blurSize = blurUpTarget;

        startTime = Time.time;

        while (Time.time - startTime < blurDownDuration)
        {
            float progress = (Time.time-startTime)/blurDownDuration;
            float animValDrunk = Mathf.Lerp(endDrunk, 0, progress);
            drunkEffect.SetPulseAmplitude(animValDrunk);

            float animValBlur = Mathfx.Hermite(blurUpTarget,blurDownTarget,progress);
            movieBlur.blurSize = animValBlur;
            yield return new WaitForEndOfFrame();
        }

        drunkEffect.enabled = false;

        // Outside tutorial maps the blur is switched off; in a tutorial it stays enabled with a
        // size of 0 from the last phase.
        if (!_api.mapgen.isTutorial)
        {
            movieBlur.enabled = false;
        }
    }

    /// <summary>
    /// Starts from whatever blur size is current, so it also works after AddBlur or a partial slow
    /// wake. The blur is disabled at the end whether or not the last step reached 0.
    /// </summary>
    private IEnumerator RemoveBlurAnimation(float blurDownDuration = 1.25f)
    {
        float startTime = Time.time;
        float blurStartVal = movieBlur.blurSize;

        while (Time.time - startTime < blurDownDuration)
        {
            float progress = (Time.time-startTime)/blurDownDuration;

            float animValBlur = Mathfx.Hermite(blurStartVal,0,progress);
            movieBlur.blurSize = animValBlur;
            yield return new WaitForEndOfFrame();
        }
        movieBlur.enabled = false;
    }

    /// <summary>
    /// Both distortion amounts fall linearly from 10 toward 0 over the duration, and both
    /// components are disabled afterwards.
    /// </summary>
    private IEnumerator CalibrationAnimation(float animDuration = 1f)
    {
        distortionWave.enabled = true;
        distortionTV.enabled = true;
        float startTime = Time.time;
        while (Time.time - startTime < animDuration)
        {
            float progress = (Time.time-startTime)/animDuration;

            float animValBlur = Mathf.Lerp(10f,0f,progress);
            distortionWave._FixDistance = animValBlur;
            distortionTV.Distortion = animValBlur;
            yield return new WaitForEndOfFrame();
        }
        distortionWave.enabled = false;
        distortionTV.enabled = false;
    }
    /// <summary>
    /// Guards the missing component here so the coroutine can use amplifyColor without checks.
    /// </summary>
    public void FadeOutLut(float animDuration)
    {
        if (amplifyColor == null)
        {
            Debug.LogWarning("Could not perform animation because AmplifyColorEffect component is not present.");
            return;
        }
        StartCoroutine(_FadeOutLut(animDuration));
    }

    /// <summary>
    /// BlendAmount rises linearly with the elapsed fraction and is then set to exactly 1. A
    /// duration of 0 or less skips the loop.
    /// </summary>
    private IEnumerator _FadeOutLut(float animDuration)
    {
        float startTime = Time.time;

        while (Time.time - startTime < animDuration)
        {
            float curAmount = (Time.time-startTime)/(animDuration);
            float animVal = Mathfx.Coserp(1,0,curAmount);
            amplifyColor.BlendAmount = curAmount;
            yield return new WaitForEndOfFrame();
        }
        amplifyColor.BlendAmount = 1f;
    }

    /// <summary>
    /// Blends over 5 s toward full (on) or none (off), starting from the current blend amount.
    /// </summary>
    public void ToggleAltBlend(bool on)
    {
        float targetVal = on ? 1f : 0f;
        StartCoroutine(_BlendTo(targetVal, 5f));
    }

    /// <summary>
    /// Exposure is tied to the blend value: 1 at blend 0 and 0.8 at blend 1 (blend 0.5 → 0.9).
    /// After the loop only BlendAmount is set to the exact target.
    /// </summary>
    private IEnumerator _BlendTo(float target, float animDuration = 0.5f)
    {
        float startVal = amplifyColor.BlendAmount;
        float startTime = Time.time;
        while (Time.time - startTime < animDuration)
        {
            float curAmount = (Time.time-startTime)/(animDuration);
            float blendVal = Mathfx.Sinerp(startVal, target, curAmount);
            float exposure = Mathf.Lerp(1f, 0.8f, blendVal);
            amplifyColor.BlendAmount = blendVal;
            amplifyColor.Exposure = exposure;
            yield return new WaitForEndOfFrame();
        }
        amplifyColor.BlendAmount = target;
    }

    /// <summary>
    /// Any mismatch between the fog component and the cached values, including one made elsewhere,
    /// makes DoFogEffect rewrite all five, so the cached values take precedence.
    /// </summary>
    private bool needToUpdateFog
    {
        get
        {
            if (_fog == null)
            {
                return false;
            }
            return _fog.alpha != _fogAlpha ||
                _fog.baselineHeight != _fogBaseHeight ||
                _fog.height != _fogHeight ||
                _fog.fogVoidFallOff != _fogVoidFallOff ||
                _fog.fogVoidRadius != _fogVoidRadius;
        }
    }
    /// <summary>
    /// Moves to the scare values over 5 s, waits each frame while the scare is active, then returns
    /// to the theme values over 5 s. It clears appliedFogScare at the end so a later scare can
    /// start again.
    /// </summary>
    public IEnumerator DoFogScareEffect()
    {
        yield return DoFogAnimation(0.65f, -2f, 100f, 0.6f, 25.6f, 5f);
        
        while (_api.scaresManager.isDoingFogScare)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return DoFogAnimation(_api.mapgen.themeResources.fogAlpha, _api.mapgen.themeResources.fogBaseHeight, _api.mapgen.themeResources.fogHeight, _api.mapgen.themeResources.fogVoidFallOff, _api.mapgen.themeResources.fogVoidRaidus, 5);
        appliedFogScare = false;
    }
    /// <summary>
    /// Start values come from the cached fields, not from the component, so an interrupted
    /// animation is continued smoothly from where it stopped. A duration of 0 applies the targets
    /// at once without waiting a frame. Otherwise progress follows Mathfx.Sinerp over the duration
    /// and ends with the exact targets. Only the cached fields are written; DoFogEffect copies them
    /// to the component.
    /// </summary>
    private IEnumerator DoFogAnimation(float targetAlpha, float targetBaseHeight, float targetHeight, float targetVoidFalloff, float targetVoidRadius, float duration = 5f)
    {
        float startTime = Time.time;
        float startAlpha = _fogAlpha;
        float startBaseHeight = _fogBaseHeight;
        float startHeight = _fogHeight;
        float startVoidFallOff = _fogVoidFallOff;
        float startVoidRadius = _fogVoidRadius;
        float progress = 0;
        if (duration == 0)
        {
            progress = 1f;
            _fogAlpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
            _fogBaseHeight = Mathf.Lerp(startBaseHeight, targetBaseHeight, progress);
            _fogHeight = Mathf.Lerp(startHeight, targetHeight, progress);
            _fogVoidFallOff = Mathf.Lerp(startVoidFallOff, targetVoidFalloff, progress);
            _fogVoidRadius = Mathf.Lerp(startVoidRadius, targetVoidRadius, progress);
            yield break;
        }
        while (Time.time - startTime < duration)
        {
            progress = Mathfx.Sinerp(0f, 1f, (Time.time - startTime)/duration);
            _fogAlpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
            _fogBaseHeight = Mathf.Lerp(startBaseHeight, targetBaseHeight, progress);
            _fogHeight = Mathf.Lerp(startHeight, targetHeight, progress);
            _fogVoidFallOff = Mathf.Lerp(startVoidFallOff, targetVoidFalloff, progress);
            _fogVoidRadius = Mathf.Lerp(startVoidRadius, targetVoidRadius, progress);
            yield return new WaitForEndOfFrame();
        }
        progress = 1f;
        _fogAlpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
        _fogBaseHeight = Mathf.Lerp(startBaseHeight, targetBaseHeight, progress);
        _fogHeight = Mathf.Lerp(startHeight, targetHeight, progress);
        _fogVoidFallOff = Mathf.Lerp(startVoidFallOff, targetVoidFalloff, progress);
        _fogVoidRadius = Mathf.Lerp(startVoidRadius, targetVoidRadius, progress);
    }
    #endregion
    #region Basic Operation
    /// <summary>
    /// Letterboxes or pillarboxes this camera and its children to aspectRatio. A 1920×1080 screen
    /// gives 0.5625 &gt; 0.4286, so the height share is 0.762 with 0.119 bars top and bottom. A
    /// 3440×1440 screen gives 0.4186, so the width share is 0.977 with 0.0116 side bars. Work is
    /// skipped while the ratio is exactly unchanged.
    /// </summary>
    void DoAspectRatioKeeping()
    {
        float screenAspect = ((float)Screen.height / (float)Screen.width);
        if (screenAspect == lastAspect)
        {
            return;
        }
        lastAspect = screenAspect;
        float scaleHeight = aspectRatio.y / aspectRatio.x;
        if (screenAspect > scaleHeight)
        {
            float percentScreenHeight = scaleHeight / screenAspect;
            float percentEmpty = (1f - percentScreenHeight) / 2f;
            Rect r = new Rect(0f, percentEmpty, 1f, percentScreenHeight);
            curCam.rect = r;
            foreach (Camera c in childCameras)
            {
                c.rect = r;
            }
        }
        else
        {
            float percentScreenWidth = screenAspect / scaleHeight;
            float percentEmpty = (1f - percentScreenWidth) / 2f;
            Rect r = new Rect(percentEmpty, 0f, percentScreenWidth, 1f);
            curCam.rect = r;
            foreach (Camera c in childCameras)
            {
                c.rect = r;
            }
        }
    }
    /// <summary>
    /// Only recomputed when the scares manager's brightness changes. The curve raises brightness to
    /// the power 1.5, then maps it onto 0.01–4 exposure: 0.5 → 0.354 → about 1.42. Values above 1
    /// clamp to 4.
    /// </summary>
    private void DoBrightnessUpdate()
    {
        if (!postfx)
        {
            return;
        }
        if (cachedBrightness != _api.scaresManager.curBrightness)
        {
            cachedBrightness = _api.scaresManager.curBrightness;
            float calcBrightness = Mathf.Pow(cachedBrightness, 1.5f);
            postfx.colorGrading.basic.postExposure = Mathf.Lerp(0.01f, 4f, calcBrightness);
        }
    }
    /// <summary>
    /// The cutoff changes in proportion to itself (norm = cutoff / 3500): at 3500 Hz and 60 fps it
    /// rises 200 Hz per frame in gameplay states, or falls 150 Hz per frame otherwise. Rising is
    /// pinned to 22100 once at or above it; falling is pinned to 300 once at or below it. The
    /// enabled state is chosen before the update, so it trails the new cutoff by one call.
    /// </summary>
    private void DoLowPassEffect()
    {
        if (lowPass != null && _api.mapgen != null)
        {
            if (lowPass.cutoffFrequency >= 22000)
            {
                lowPass.enabled = false;
            }
            else
            {
                lowPass.enabled = true;
            }
            float norm = lowPass.cutoffFrequency/3500f;

            if (_api.gameState == GameState.InGame || _api.gameState == GameState.Profiler || _api.gameState == GameState.Transition || inCutscene)
            {
                lowPass.cutoffFrequency = lowPass.cutoffFrequency < 22100 ? lowPass.cutoffFrequency + (norm*12000f)*Time.deltaTime : 22100;
            }
            else
            {
                lowPass.cutoffFrequency = lowPass.cutoffFrequency > 300 ? lowPass.cutoffFrequency - (norm*9000f)*Time.deltaTime : 300;
            }
        }
    }

    private void DoFogEffect()
    {
        // Shifting the timestamp forward by the paused time keeps the wind refresh from firing
        // during a pause.
        if (_api.enableGlobalPausing && _api.localPlayer.paused)
        {
            lastUpdatedFogWindDirection += Time.deltaTime;
        }
        if (_fog != null && _api != null && _api.mapgen.themeResources != null && _api.gameState == GameState.InGame)
        {
            // Scales fog cost with the quality index: stepping is 12 at index 0, 9 at 2 and 6 at
            // 4, while downsampling and texture update spread grow as index + 1.
            if (curQualityLevel != lastQualityLevel)
            {
                _fog.stepping = 12-((float)curQualityLevel/4f)*6f;
                _fog.downsampling = curQualityLevel+1;
                _fog.timeBetweenTextureUpdates = (curQualityLevel+1)/8f;
                _fog.updateTextureSpread = curQualityLevel+1;
            }
            // Runs once, on the first in-game frame. It snaps the fog (duration 0) to the theme
            // values with a void radius of 200, and marks the exit as applied so the exit branch
            // waits until a level start clears it.
            if (!appliedFogColor)
            {
                _fog.turbulenceStrength = _api.mapgen.themeResources.windTurbulence;
                _fog.noiseScale = _api.mapgen.themeResources.fogNoiseScale;
                _fog.color = _api.mapgen.themeResources.fogColor;

                if (_fogAnimIenu != null)
                {
                    StopCoroutine(_fogAnimIenu);
                }
                _fogAnimIenu = DoFogAnimation(_api.mapgen.themeResources.fogAlpha, _api.mapgen.themeResources.fogBaseHeight, _api.mapgen.themeResources.fogHeight, _api.mapgen.themeResources.fogVoidFallOff, 200, 0f);
                StartCoroutine(_fogAnimIenu);
                appliedFogExitLevel = true;

                appliedFogColor = true;
            }
            // Level start, exit and scare are exclusive within a frame, in that priority order.
            // Level start eases to the theme radius over 5 s, exit eases back to radius 200, and a
            // scare runs DoFogScareEffect.
            if (_api.levelStarted && !appliedFogStartLevel)
            {
                if (_fogAnimIenu != null)
                {
                    StopCoroutine(_fogAnimIenu);
                }
                _fogAnimIenu = DoFogAnimation(_api.mapgen.themeResources.fogAlpha, _api.mapgen.themeResources.fogBaseHeight, _api.mapgen.themeResources.fogHeight, _api.mapgen.themeResources.fogVoidFallOff, _api.mapgen.themeResources.fogVoidRaidus, 5f);
                StartCoroutine(_fogAnimIenu);
                appliedFogStartLevel = true;
                appliedFogExitLevel = false;
            }
            else if (_api.exitedLevel && !appliedFogExitLevel)
            {
                if (_fogAnimIenu != null)
                {
                    StopCoroutine(_fogAnimIenu);
                }
                _fogAnimIenu = DoFogAnimation(_api.mapgen.themeResources.fogAlpha, _api.mapgen.themeResources.fogBaseHeight, _api.mapgen.themeResources.fogHeight, _api.mapgen.themeResources.fogVoidFallOff, 200, 5f);
                StartCoroutine(_fogAnimIenu);
                appliedFogExitLevel = true;
            }
            else if (_api.scaresManager.isDoingFogScare && !appliedFogScare)
            {
                if (_fogAnimIenu != null)
                {
                    StopCoroutine(_fogAnimIenu);
                }
                _fogAnimIenu = DoFogScareEffect();
                StartCoroutine(_fogAnimIenu);
                appliedFogScare = true;
            }
            // Pushes the cached animated values onto the fog component only when they differ.
            if (needToUpdateFog)
            {
                _fog.alpha = _fogAlpha;
                _fog.baselineHeight = _fogBaseHeight;
                _fog.height = _fogHeight;
                _fog.fogVoidFallOff = _fogVoidFallOff;
                _fog.fogVoidRadius = _fogVoidRadius;
            }
            // Each refresh draws the next wait from 20–60 s and sets the wind from slowly varying
            // Perlin noise, with x and z each in roughly −1..1 and y at 0.
            if (Time.time - lastUpdatedFogWindDirection > nextUpdateFogWindDirWaitDur)
            {
                nextUpdateFogWindDirWaitDur = UnityEngine.Random.Range(20f,60f);
                lastUpdatedFogWindDirection = Time.time;
                Vector3 randomWindDirection = Vector3.forward;
                randomWindDirection.x = (Mathf.PerlinNoise(Time.time*0.01f, 0f)-0.5f)*2;
                randomWindDirection.z = (Mathf.PerlinNoise(0f, Time.time*0.01f)-0.5f)*2;
                _fog.windDirection = randomWindDirection;
                _fog.speed = _api.mapgen.themeResources.windSpeed;

                // During a level with no active scare, the void radius is re-eased over 8 s to the
                // theme radius ±25. appliedFogScare is cleared here because stopping a scare
                // coroutine during its return phase would skip its own reset of that flag.
                if (_api.levelStarted && !_api.scaresManager.isDoingFogScare && !_api.exitedLevel)
                {
                    if (_fogAnimIenu != null)
                    {
                        StopCoroutine(_fogAnimIenu);
                    }
                    appliedFogScare = false;
                    _fogAnimIenu = DoFogAnimation(_api.mapgen.themeResources.fogAlpha, _api.mapgen.themeResources.fogBaseHeight, _api.mapgen.themeResources.fogHeight, _api.mapgen.themeResources.fogVoidFallOff, _api.mapgen.themeResources.fogVoidRaidus + UnityEngine.Random.Range(-25f,25f), 8f);
                    StartCoroutine(_fogAnimIenu);
                }
            }
        }
    }
    #endregion

}

/*
 * Controls a group of child lights with their emissive meshes and light cone materials: fading
 * them on and off, flickering or dimming them, and playing flicker sounds. UpdateValues multiplies
 * a base factor, the on/off fade level, the flicker level and the enable level into one value
 * applied to every light intensity, material emission and cone alpha. LightsOn and LightsOff
 * coroutines fade curIntensity and share the interrupted flag so a newer call can cut short an
 * older one, while SetAble drives curAbleness and whether the lights are enabled. Windows skip
 * on/off fades and get a slow dim instead of a flicker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse;

public class LightController : MonoBehaviour
{
    // cached refs
    DollhouseAPI _api;

    private Light[] lightSources;
    private float originlIntensity = 1f;
    /// <summary>
    /// Target level for LightsOn fades and the factor SetIntensity writes straight to the lights.
    /// </summary>
    private float intensityModifier = 1f;
    [Range(0, 1)]
    private float curIntensity = 1;
    /// <summary>
    /// Enable level from 0 to 1, faded by AbleMod or forced to 0 or 1 by immediate SetAble calls.
    /// </summary>
    private float curAbleness = 1f;
    private Color unlit;
    private Dictionary<Light, float> originalIntensity = new Dictionary<Light, float>();
    /// <summary>
    /// Set for one frame by each new LightsOn or LightsOff so a fade loop that checks it then
    /// leaves early and skips its final values.
    /// </summary>
    private bool interrupted;

    public float flickerDelay = 0.05f;
    private float flickerModifier = 1f;

    // flicker control
    IEnumerator flickerIEnu;
    private Renderer[] lightMeshRenderers;
    /// <summary>
    /// Full emission per material captured at Start, so dimming always scales from the full value
    /// rather than from an already dimmed one.
    /// </summary>
    private Dictionary<Material, Color> maxEmission = new Dictionary<Material, Color>();
    private List<Material> lightConeMaterials = new List<Material>();

    // if it's a window, we don't want it to flicker or darken
    [SerializeField] private bool isWindow;

    private AudioSource audioSource;

    void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;

        lightSources = GetComponentsInChildren<Light>();
        lightMeshRenderers = GetComponentsInChildren<MeshRenderer>();

        // With no lights the object is deactivated and setup stops, so the material caches and
        // flicker audio source are not built.
        if (lightSources.Length == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        foreach (Light l in lightSources)
        {
            originalIntensity[l] = l.intensity;
        }
        unlit = Color.black;
        unlit.a = 0f;

        // store these for later lerping
        // not their current emissions, because those are changing when we dim/bright the lights.
        // we actually want the emissions to always lerp between off (0) and their full set emission
        foreach (Renderer r in lightMeshRenderers)
        {
            // Renderer.materials returns instance copies that later calls return again, so
            // UpdateValues finds the same keys in maxEmission. Materials without emission but with
            // a _FadeDist property are dimmed as light cones through their color alpha.
            foreach (Material m in r.materials)
            {
                if (m.HasProperty("_EmissionColor"))
                {
                    maxEmission[m] = m.GetColor("_EmissionColor");
                }
                else if (m.HasProperty("_FadeDist"))
                {
                    lightConeMaterials.Add(m);
                }
            }
        }

        // The flicker sound source comes from a prefab instantiated as a child; _FlickerAnimation
        // plays clips through it.
        var src = Resources.Load<GameObject>("OccludedFlickerSounds");
        var lightsRoot = Instantiate(src, transform);
        this.audioSource = lightsRoot.GetComponent<AudioSource>();
    }

    private void UpdateValues()
    {
        if (lightSources == null || lightSources.Length == 0)
        {
            return;
        }

        // Example: fade level 1, flicker 0.5 and enable 1 give 0.5, so a light stored at 2 gets
        // intensity 1 and emissions and cone alpha are halved.
        var curVal = originlIntensity * curIntensity * flickerModifier * curAbleness;
        foreach (Light l in lightSources)
        {
            l.intensity = originalIntensity[l] * curVal;
        }

        // Mesh emission is extra nice.
        foreach (Renderer r in lightMeshRenderers)
        {
            foreach (Material m in r.materials)
            {
                if (m.HasProperty("_EmissionColor"))
                {
                    m.SetColor(
                        "_EmissionColor", maxEmission[m] * curVal);
                }
            }
        }

        foreach (Material m in lightConeMaterials)
        {
            var c = m.GetColor("_Color");
            c.a = curVal;
            m.SetColor("_Color", c);
        }
    }

    IEnumerator ableIenu;
    public void SetAble(bool active, bool immediate = false)
    {
        // An inactive object cannot run coroutines, so then, or when immediate is asked, the level
        // and the lights' enabled state are set at once.
        if (gameObject.activeInHierarchy && !immediate)
        {
            if (ableIenu != null) StopCoroutine(ableIenu);
            ableIenu = AbleMod(active);
            StartCoroutine(ableIenu);
        }
        else
        {
            curAbleness = (active) ? 1 : 0;
            foreach (Light l in lightSources)
            {
                l.enabled = active;
            }
        }
    }

    public void OnDestroy()
    {
        StopAllCoroutines();
        maxEmission.Clear();
        lightConeMaterials.Clear();
    }

    public void SetIntensity(float amount)
    {
        SetIntensity(amount, -1);
    }

    public void SetIntensity(float amount, float range)
    {
        intensityModifier = amount;
        foreach (Light l in lightSources)
        {
            if (range > 0)
            {
                l.range = range;
            }
            // Writes intensity directly without fade, flicker or enable factors; the next
            // UpdateValues call recomputes it from them.
            l.intensity = originalIntensity[l] * originlIntensity * intensityModifier;
        }
    }

    IEnumerator AbleMod(bool onOffState, float duration = 0.25f)
    {
        float target = 0;
        if (onOffState)
        {
            target = 1;
            foreach (Light l in lightSources)
            {
                l.enabled = true;
            }
        }

        float startTime = Time.time;
        float startVal = curAbleness;
        // The fade time shrinks with the distance left while the timer still divides by the full
        // duration, so partial fades move at the same rate. Example: from 0.4 to 1 the loop runs
        // 0.15 s of the 0.25 s, then snaps to the target.
        float modDuration = duration * Mathf.Clamp01(Mathf.Abs(target - startVal));

        while (Time.time - startTime <= modDuration)
        {
            float timer = (Time.time - startTime) / duration;

            curAbleness = Mathfx.Sinerp(startVal, target, timer);
            UpdateValues();
            yield return new WaitForEndOfFrame();
        }

        curAbleness = target;
        UpdateValues();
        if (!onOffState)
        {
            foreach (Light l in lightSources)
            {
                l.enabled = false;
            }
        }
        yield break;
    }

    public void LightsOff()
    {
        if (this != null && gameObject.activeInHierarchy)
        {
            StartCoroutine(_LightsOff(false));
        }
    }

    public void LightsOff(bool skipAnimation)
    {
        StartCoroutine(_LightsOff(skipAnimation));
    }

    IEnumerator _LightsOff(bool skipAnimation)
    {
        if (isWindow)
        {
            yield break;
        }

        // Raising the flag and waiting a frame lets an older fade loop that checks it meanwhile
        // stop without applying its final values; this one then clears the flag and proceeds.
        interrupted = true;
        yield return new WaitForEndOfFrame();
        interrupted = false;
        if (!skipAnimation)
        {
            // Each frame closes five times deltaTime of the gap to zero; within 0.05 it jumps to 0
            // and disables the lights at once.
            while (Mathf.Abs(0 - curIntensity) > 0.05f && !interrupted)
            {
                curIntensity = Mathf.Lerp(curIntensity, 0f, Time.deltaTime * 5);
                UpdateValues();
                yield return new WaitForEndOfFrame();
            }
        }

        if (!interrupted)
        {
            curIntensity = 0;
            UpdateValues();
            SetAble(false, true);
        }
    }

    public void LightsOn()
    {
        if (this != null && gameObject.activeSelf && transform.parent.parent.parent.gameObject.activeSelf)
        {
            StartCoroutine(_LightsOn(false));
        }
    }

    public void LightsOn(bool skipAnimation)
    {
        StartCoroutine(_LightsOn(skipAnimation));
    }

    IEnumerator _LightsOn(bool skipAnimation)
    {
        if (isWindow)
        {
            yield break;
        }

        interrupted = true;
        yield return new WaitForEndOfFrame();
        interrupted = false;
        if (curIntensity == 0)
            curIntensity = 0.01f; // bit of a safety check for baking. probably unnecessary
        // Immediate enable sets curAbleness to 1 and turns every light on before the fade, so the
        // fade is carried by curIntensity alone.
        SetAble(true, true);

        if (!skipAnimation)
        {
            // Fades toward intensityModifier, the level last given to SetIntensity, at four times
            // deltaTime per frame.
            while (Mathf.Abs(intensityModifier - curIntensity) > 0.05f && !interrupted)
            {
                curIntensity = Mathf.Lerp(curIntensity, intensityModifier, Time.deltaTime * 4);
                UpdateValues();
                yield return new WaitForEndOfFrame();
            }
        }

        if (!interrupted)
        {
            curIntensity = intensityModifier;
            SetAble(true, true);
            UpdateValues();
        }
    }

    public void FlickerLights(float duration)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Only one flicker or dim runs at a time; a new call stops the previous one.
        if (flickerIEnu != null) StopCoroutine(flickerIEnu);

        if (isWindow)
        {
            // Windows get a smooth dim lasting three times as long. Example: duration 1 gives 3 s,
            // 0.75 s dimming and 2.25 s brightening.
            flickerIEnu = _DimAnimation(duration * 3f);
        }
        else
        {
            flickerIEnu = _FlickerAnimation(duration);
        }

        StartCoroutine(flickerIEnu);
    }

    public IEnumerator _DimAnimation(float duration)
    {
        float startTime = Time.time;
        var maxDimTime = duration * 0.25f;
        var maxUndimTime = duration * 0.75f;

        while (Time.time - startTime < maxDimTime)
        {
            var val = (Time.time - startTime) / maxDimTime; // normalized time

            flickerModifier = Mathfx.Coserp(1, 0, val);

            UpdateValues();

            yield return new WaitForEndOfFrame();
        }

        flickerModifier = 0;
        UpdateValues();

        yield return new WaitForEndOfFrame();

        startTime = Time.time;
        while (Time.time - startTime < maxUndimTime)
        {
            var val = (Time.time - startTime) / maxUndimTime; // normalized time

            flickerModifier = Mathfx.Coserp(0, 1, val);

            UpdateValues();

            yield return new WaitForEndOfFrame();
        }

        flickerModifier = 1;
        UpdateValues();
    }

    /// <summary>
    /// Cycles the flicker level: fall toward 0, hold dark for a random 0.1 to 0.8 s, rise back
    /// toward 1, repeat. The loop ends only when the level reaches 1 after duration has passed, so
    /// it finishes fully lit.
    /// </summary>
    public IEnumerator _FlickerAnimation(float duration)
    {
        bool done = false;
        float time = 0f;
        bool up = false;
        bool wait = false;
        float waitTime = 0f;

        while (!done)
        {
            // Under global pausing both the elapsed time and the dark hold freeze, and no values
            // are written.
            bool paused = _api.enableGlobalPausing && _api.localPlayer.paused;

            if (!paused)
                time += Time.deltaTime;

            if (paused || wait)
            {
                if (!paused && waitTime > 0)
                {
                    waitTime -= Time.deltaTime;
                }
                else if (!paused && waitTime <= 0)
                {
                    // waiting for whatever reason. done waiting. continue, on the next iter.
                    wait = false;
                    waitTime = 0;
                }
            }
            else
            {
                if (up)
                {
                    // play audio
                    var flickerClips = _api.soundClips.lightsFlickers;
                    // A random clip plays on each frame of the rise, except for windows or when
                    // the source is disabled.
                    if (flickerClips.Count > 0 && !isWindow && audioSource.enabled)
                    {
                        var cl = flickerClips[Random.Range(0, flickerClips.Count)];
                        audioSource.PlayOneShot(cl);
                    }

                    flickerModifier = Mathf.Lerp(flickerModifier, 1f, Time.deltaTime * 25);
                }
                else
                {
                    flickerModifier = Mathf.Lerp(flickerModifier, 0f, Time.deltaTime * 20);
                }

                // Reaching near zero flips direction and starts the dark hold; the rise begins
                // once the hold runs out.
                if (flickerModifier < 0.001f)
                {
                    flickerModifier = 0f;
                    up = true;
                    wait = true;
                    waitTime = Random.Range(0.1f, 0.8f);
                }
                else if (flickerModifier > 0.999f)
                {
                    flickerModifier = 1f;
                    up = false;
                    if (time > duration)
                    {
                        done = true;
                    }
                }
                UpdateValues();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    public void ResetLights()
    {
        // stops any current flicker animations, and returns lights to original state
        if (flickerIEnu != null)
        {
            StopCoroutine(flickerIEnu);
            flickerIEnu = null;
        }
        // Resets the flicker factor and restores enabled lights to their stored intensity
        // directly; fade and enable levels are untouched and apply again at the next UpdateValues.
        flickerModifier = 1f;
        foreach (Light l in lightSources)
        {
            if (l.enabled)
            {
                l.intensity = originalIntensity[l] * originlIntensity;
            }
        }
    }

    public void SetColour(Color newColour)
    {
        if (lightSources != null)
        {
            foreach (Light l in lightSources)
            {
                l.color = newColour;
            }
        }
    }
}

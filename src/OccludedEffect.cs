/*
 * Drives an AudioSource's volume each frame from the listener head's position. The volume is the
 * product of a directional spot factor, an occlusion factor, an external modifier and a level
 * on/off factor, each smoothed with Lerp. Occlusion counts the colliders hit by a raycast from the
 * source to the head. When a low-pass filter is present and enabled, occlusion also lowers its
 * cutoff and widens the spread. When the component is enabled or disabled, the AudioSource is
 * turned on or off with it, unless the component is marked as ignored by the optimizer.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class OccludedEffect : MonoBehaviour
{
    private DollhouseAPI _api;
    private AudioSource audioSource;
    private AudioLowPassFilter lowPassFilter;
    [SerializeField] private Transform targetHead;
    public bool isIgnoredByOptimizer;

    [Header("Spot Audio Section")]
    [SerializeField] private bool isBidirectional;
    [SerializeField, Range(0, 45)] private float dropOffAngle;
    [SerializeField, Range(0, 90)] private float spotAngle = 90;
    [SerializeField, Range(0, 1)] private float minimumVolume;

    [Header("Occluder Section")]
    [SerializeField] private float minimumColliderIgnoreSize = 5f;
    [SerializeField, Range(50, 22000)] private float minimumLowPass = 150f;
    [SerializeField, Range(10, 180)] private float occludedSpread = 160f;
    [SerializeField, Range(1, 20)] private float fadeSpeed = 5f;

    private bool enteredLevel;
    private bool exitedLevel;
    private float levelVol;
    private float curSpotVol = 1;
    private float curOcclVol = 1;

    /// <summary>
    /// Replaced in Start by the AudioSource's own spread, which is what the spread returns to when
    /// nothing occludes.
    /// </summary>
    private float startSpread = 30f;
    private float volumeMod = 1f;

    public float DropOffAngle
    {
        get { return dropOffAngle; }
    }

    public float SpotAngle
    {
        get { return spotAngle; }
        set { spotAngle = Mathf.Clamp(value, 0, 90); }
    }

    public bool IsBidirectional
    {
        get { return isBidirectional; }
    }

    public float ColliderIgnoreSize
    {
        get { return minimumColliderIgnoreSize; }
    }

    /// <summary>
    /// Start runs after the first OnEnable, when audioSource is still null. Disabling the source
    /// here therefore leaves it off until the next OnEnable, unless the component is ignored by the
    /// optimizer.
    /// </summary>
    private void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        audioSource = GetComponent<AudioSource>();
        audioSource.dopplerLevel = 0.01f;
        audioSource.spatialBlend = 1f;

        // Sources without a DoorController parent start silent and fade in through the Lerp in
        // Update.
        if (GetComponentInParent<Dollhouse.Mapgen.DoorController>() == null)
        {
            audioSource.volume = 0f;
        }

        if (!isIgnoredByOptimizer)
        {
            audioSource.enabled = false;
        }
        else
        {
            levelVol = 1;
            audioSource.volume = 1;
        }

        startSpread = audioSource.spread;

        lowPassFilter = GetComponent<AudioLowPassFilter>();
        if (lowPassFilter) lowPassFilter.cutoffFrequency = 22000;

        if (targetHead == null && Camera.main != null)
        {
            targetHead = Camera.main.transform;
        }
            
    }

    /// <summary>
    /// Re-enables the AudioSource on every enable after Start has cached it.
    /// </summary>
    private void OnEnable()
    {
        if (audioSource != null)
        {
            audioSource.enabled = true;
        }
    }

    /// <summary>
    /// A component ignored by the optimizer turns itself back on, so it keeps running. Otherwise
    /// the AudioSource is switched off with it.
    /// </summary>
    private void OnDisable()
    {
        if (isIgnoredByOptimizer)
        {
            enabled = true;
        }
        else
        {
            if (audioSource != null)
            {
                audioSource.enabled = false;
            }
        }      
    }

    private void Update()
    {
        // While paused, the volume is cut to zero at once rather than faded.
        if (_api.enableGlobalPausing && _api.localPlayer.paused && _api.levelStarted)
        {
            audioSource.volume = 0;
            return;
        }

        // The optimizer's head transform overrides the serialized or camera-based target every
        // frame.
        if (targetHead != _api.optimizer.PerspectiveHeadTransform)
        {
            targetHead = _api.optimizer.PerspectiveHeadTransform;
        }

        //Contingency for tests and generation preview
        if (targetHead == null && _api.mapgen.Settings.isOverridingMapgen && Camera.main)
        {
            targetHead = Camera.main.transform;
        }
           

        // Before the level starts or after it ends, the volume is left untouched, except during a
        // cutscene.
        if ((!_api.levelStarted || _api.exitedLevel) && !_api.gameManager.inCutscene)
        {
            return;
        }

        // Each flag is set once, so levelVol is forced only on the first frame after entering or
        // exiting the level.
        if (_api.levelStarted && !enteredLevel && !isIgnoredByOptimizer)
        {
            levelVol = 1;
            enteredLevel = true;
        }

        if (_api.exitedLevel && !exitedLevel && !isIgnoredByOptimizer)
        {
            levelVol = 0;
            exitedLevel = true;
        }

        if (targetHead == null)
        {
            return;
        }

        float dist = Vector3.Distance(targetHead.position, this.gameObject.transform.position);
        // Beyond 150 units, levelVol is zeroed, but this return skips the volume update below, so
        // the source keeps its current volume for now.
        if (dist > 150)
        {
            levelVol = 0;
            return;
        }
        levelVol = 1;

        Vector3 dir = targetHead.position - this.gameObject.transform.position;

        // A bidirectional source at the full 90 degrees hears in every direction, so the angle
        // test is skipped.
        if (spotAngle >= 90 && isBidirectional)
        {
            curSpotVol = 1;
        }
        else
        {
            Vector2 v1 = Helpers.Vec3toVec2(transform.position);
            Vector2 v2 = Helpers.Vec3toVec2(targetHead.position);

            Vector2 v1_to_v2 = v2 - v1;

            Vector2 forward = Helpers.Vec3toVec2(transform.forward);

            float angle = Vector2.Angle(forward, v1_to_v2);

            // Mirrors angles past 90 so the back of a bidirectional source behaves like the front.
            // For example, 150 degrees is treated as 30.
            if (isBidirectional && angle > 90)
            {
                angle = 180 - angle;
            }

            if (dropOffAngle <= 0)
            {
                if (angle > spotAngle)
                {
                    curSpotVol = 0;
                }
                else
                {
                    curSpotVol = 1;
                }
            }
            else
            {
                if (angle > spotAngle)
                {
                    // Volume falls linearly across dropOffAngle beyond the spot edge. For example,
                    // with spotAngle 30 and dropOffAngle 20, an angle of 40 gives (40-30)/20 = 0.5
                    // volume, and an angle of 60 caps at 20/20 = 1, giving 0.
                    float percentage = (Mathf.Min(angle - spotAngle, dropOffAngle)) / dropOffAngle;
                    curSpotVol = Mathf.Lerp(1, 0, percentage);
                }
                else
                {
                    curSpotVol = 1;
                }
            }

        }

        Ray ray = new Ray(this.transform.position, dir);
        RaycastHit[] hits = new RaycastHit[0];
        //If the audio is currently played, do raycast. Otherwise, resulting ouput will be 0 anyway
        if (audioSource.isPlaying || (isIgnoredByOptimizer && Vector3.Distance(transform.position, targetHead.position) < _api.mapgen.MapBlockUnit * 6))
        {
            // RaycastAll is limited to the distance to the head, so it only reports colliders
            // between the source and the listener.
            hits = Physics.RaycastAll(ray, dist);
        }


        // With no hits, the last curOcclVol, spread and cutoff are kept, and the volume fades at
        // rate 10 instead of 5.
        if (hits.Length == 0)
        {
            audioSource.volume = Mathf.Lerp(audioSource.volume, curSpotVol * curOcclVol * volumeMod * levelVol, Time.deltaTime * 10f);
            return;
        }


        int numOcclued = 0;
        foreach (RaycastHit h in hits)
        {
            // Colliders on the Player, Monster and LevelTriggers layers never count as occluders.
            if (h.collider.gameObject.layer == LayerMask.NameToLayer("Player")
                || h.collider.gameObject.layer == LayerMask.NameToLayer("Monster")
                || h.collider.gameObject.layer == LayerMask.NameToLayer("LevelTriggers"))
            {
                continue;
            }


            if (h.collider.bounds.size.magnitude > minimumColliderIgnoreSize || Vector3.Distance(h.point, this.transform.position) < 1)
            {
                numOcclued++;
            }
        }

        //Only apply LowPass if lowPassFilter enabled
        if (lowPassFilter != null && lowPassFilter.enabled)
        {
            float curLowPass = 22000;
            float curSpead = startSpread;

            if (numOcclued > 0)
            {
                curLowPass = minimumLowPass;
                curSpead = occludedSpread;
                // Each occluder scales the volume by 0.75 on top of minimumVolume. For example,
                // minimumVolume 0.6 with two occluders gives 0.6 * 0.5625 = 0.3375.
                curOcclVol = minimumVolume * Mathf.Pow(0.75f, numOcclued);
            }
            else
            {
                curOcclVol = 1;
            }

            // Spread and cutoff ease toward their targets at fadeSpeed per second. A cutoff of
            // 22000 is the value set in Start and used when nothing occludes.
            audioSource.spread = Mathf.Lerp(audioSource.spread, curSpead, Time.deltaTime * fadeSpeed);
            lowPassFilter.cutoffFrequency = Mathf.Lerp(lowPassFilter.cutoffFrequency, curLowPass, Time.deltaTime * fadeSpeed);

        }
        else
        {
            if (numOcclued > 0)
            {
                curOcclVol = minimumVolume * Mathf.Pow(0.75f, numOcclued);
            }
            else
            {
                curOcclVol = 1;
            }
        }

        // With t = deltaTime * 5, each frame at 60 fps moves the volume about 8% of the way toward
        // the target.
        audioSource.volume = Mathf.Lerp(audioSource.volume, curSpotVol * curOcclVol * volumeMod * levelVol, Time.deltaTime * 5f);
    }

    /// <summary>
    /// The modifier is multiplied into every later target volume and is not clamped.
    /// </summary>
    public void ChangeVolumeModifier(float volumeMod)
    {
        this.volumeMod = volumeMod;
    }
}

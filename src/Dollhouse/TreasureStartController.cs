/*
 * Runs a beacon station in the treasure room made of a light, a tinted beam, a player trigger and
 * a set of gears with looping audio. Start records each gear's configured spin speed and sets it
 * to zero, so the gears stand still until ActivateAllGears or SetGearActivate restores the
 * recorded speed. Enable and Disable, and their frame-delayed sequence versions, switch the
 * trigger, light and beam together. When the player enters the trigger, the linked
 * TreasureRoomController starts its puzzle or shows its answers and the beam is hidden; when the
 * player leaves, a white beam fades back in. Update pauses and resumes gear audio to follow the
 * local player's pause state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityStandardAssets.Utility;

namespace Dollhouse
{

public class TreasureStartController : MonoBehaviour
{
    /// <summary>
    /// Shared API instance fetched in Start; Update, EnableSequence and the trigger handlers read
    /// it.
    /// </summary>
    private DollhouseAPI _api;

    /// <summary>
    /// Set through SetTreasureRoom. While it is null, entering the trigger only plays the tutorial,
    /// and leaving it only brings back the white beam.
    /// </summary>
    private TreasureRoomController _treasure;

    private AudioSource _audio;

    #region EDITOR PROPERTIES

    [Header("Audio Clips")]
    [SerializeField]
    private AudioClip lightStartClip;
    [SerializeField]
    private AudioClip showAnswerClip;

    [SerializeField]
    private AutoMoveAndRotate[] gears;
    /// <summary>
    /// Although serialized, Start replaces this with a new array read from the gears, so any
    /// inspector values are overwritten. Entry i always belongs to gears[i].
    /// </summary>
    [SerializeField]
    private Vector3[] gearsSpinSpeed;
    /// <summary>
    /// Parallel to gears; an entry is null when that gear has no AudioSource.
    /// </summary>
    private AudioSource[] gearsAudio;

    [SerializeField]
    private GameObject light;
    [SerializeField]
    private Renderer beam;

    #endregion EDITOR PROPERTIES

    /// <summary>
    /// First collider found among the children in Start; SetTriggerState and SetCompleteState
    /// switch it.
    /// </summary>
    private Collider trigger;

    /// <summary>
    /// Handle of the running enable or disable sequence. Each sequence clears it when it finishes,
    /// so a non-null value means one is still pending.
    /// </summary>
    IEnumerator _beaconAnimIEnu = null;
    IEnumerator _beamIEnu;

    /// <summary>
    /// Records whether Update has already paused the gear audio, so Pause and UnPause are sent once
    /// per change of state rather than every frame.
    /// </summary>
    bool isPaused = false;

    private void Start()
    {
        _api = DollhouseAPI.Instance;

        _audio = GetComponent<AudioSource>();

        if (_audio != null)
        {
            _audio.loop = false;
        }

        // Stops any sequence or beam fade started before Start ran and clears the handles.
        if (_beaconAnimIEnu != null)
        {
            StopCoroutine(_beaconAnimIEnu);
            _beaconAnimIEnu = null;
        }

        if (_beamIEnu != null)
        {
            StopCoroutine(_beamIEnu);
            _beamIEnu = null;
        }

        if (gears != null)
        {
            gearsSpinSpeed = new Vector3[gears.Length];
            gearsAudio = new AudioSource[gears.Length];
            for (int i = 0; i < gears.Length; i++)
            {
                AudioSource tempSource = gears[i].GetComponent<AudioSource>();
                if (tempSource != null)
                {
                    tempSource.loop = true;
                    gearsAudio[i] = tempSource;
                }
                else
                {
                    gearsAudio[i] = null;
                }
                if (gearsAudio[i] != null)
                    gearsAudio[i].volume = 1f;
                // For example, a gear configured at (0, 0, 90) stores (0, 0, 90) here and is then
                // zeroed, so it stays still until it is activated.
                gearsSpinSpeed[i] = gears[i].rotateDegreesPerSecond.value;
                gears[i].rotateDegreesPerSecond.value = Vector3.zero;

            }
        }
        // Also disables every gear component and stops its audio, so the station starts out idle.
        StopAllGears();

        trigger = GetComponentInChildren<Collider>();
    }
    
    void Update()
    {
        // With global pausing off, gear audio keeps playing whatever the player's pause state.
        if (_api.enableGlobalPausing)
        {
            // if we pause this frame or the player is paused if pausing is enabled
                
            if (_api.localPlayer.paused && !isPaused)
            {
                isPaused = true;

                // pause all audio
                foreach (AudioSource source in gearsAudio)
                {
                    if (source != null && source.isActiveAndEnabled)
                        source.Pause();
                }
            }
            else if (!_api.localPlayer.paused && isPaused)
            {
                isPaused = false;
                    
                // unpause all audio
                foreach (AudioSource source in gearsAudio)
                {
                    if (source != null && source.isActiveAndEnabled)
                        source.UnPause();
                }
            }
        }
    }

    public void Disable()
    {
        SetTriggerState(false);
        StopAllGears();

        if (light != null)
        {
            light.SetActive(false);
        }

        if (beam != null)
        {
            StopBeam();
            beam.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Passing false restores the enabled state without the start clip. An enabled station shows
    /// its light and trigger, but its gears are still and it has no beam.
    /// </summary>
    public void Enable(bool playSound = true)
    {
        SetTriggerState(true);
        StopAllGears();
        
        if (light != null)
        {
            light.SetActive(true);
        }

        SetNoBeam();

        if (_audio != null && playSound)
        {
            _audio.PlayOneShot(lightStartClip);
        }
    }

    /// <summary>
    /// Cancels only the enable or disable sequence; a running beam fade carries on.
    /// </summary>
    public void StopSequence ()
    {
        if (_beaconAnimIEnu != null)
        {
            StopCoroutine(_beaconAnimIEnu);
            _beaconAnimIEnu = null;
        }
    }

    public void SetWhiteBeam ()
    {
        TurnBeamOn(Color.white);
    }

    public void SetRedBeam ()
    {
        TurnBeamOn(Color.red);
    }

    public void SetNoBeam ()
    {
        if (beam != null)
        {
            StopBeam();
            beam.gameObject.SetActive(false);
        }
    }

    public void SetTriggerState (bool enabled)
    {
        if (trigger != null)
        {
            trigger.enabled = enabled;
        }
    }

    /// <summary>
    /// An index past the end of gears is ignored. Enabling restores the speed recorded in Start and
    /// plays the gear audio from the beginning; disabling zeroes the speed and stops the audio.
    /// </summary>
    public void SetGearActivate (int targetGear, bool enabled)
    {
        if (gears != null && targetGear < gears.Length)
        {
            gears[targetGear].enabled = enabled;
            gears[targetGear].rotateDegreesPerSecond.value = enabled ? gearsSpinSpeed[targetGear] : Vector3.zero;
        }

        if (gearsAudio != null && targetGear < gearsAudio.Length && gearsAudio[targetGear] != null)
        {
            if (enabled)
            {
                gearsAudio[targetGear].Play();
            }
            else
            {
                gearsAudio[targetGear].Stop();
            }
        }
    }

    /// <summary>
    /// Zeroes each gear's speed, but the values recorded in gearsSpinSpeed are kept so
    /// ActivateAllGears can restore them.
    /// </summary>
    public void StopAllGears ()
    {
        foreach (AutoMoveAndRotate gear in gears)
        {
            gear.enabled = false;
            gear.rotateDegreesPerSecond.value = Vector3.zero;
        }

        foreach (AudioSource source in gearsAudio)
        {
            if (source != null)
            {
                source.Stop();
            }
        }
    }

    public void ActivateAllGears ()
    {
        for (int i = 0; i < gears.Length; i++)
        {
            if (gears[i] != null)
            {
                gears[i].enabled = true;
                gears[i].rotateDegreesPerSecond.value = gearsSpinSpeed[i];
            }
        }
        foreach (AudioSource source in gearsAudio)
        {
            if (source != null)
            {
                source.Play();
            }
        }
    }

    /// <summary>
    /// Solved look: gears spinning with audio, light and trigger off, beam hidden. Reading
    /// rend.material gives this renderer its own material instance before emission is turned off on
    /// it.
    /// </summary>
    public void SetCompleteState ()
    {
        ActivateAllGears();
        if (light != null)
        {
            light.SetActive(false);
        }
        if (trigger != null)
        {
            trigger.enabled = false;
        }

        if (_beamIEnu != null)
        {
            StopCoroutine(_beamIEnu);
            _beamIEnu = null;
        }

        if (beam != null)
        {
            StopBeam();
            beam.gameObject.SetActive(false);
        }

        Renderer rend = GetComponent<Renderer>();
        if (rend != null)
        {
            rend.material.DisableKeyword("_EMISSION");
        }
    }

    /// <summary>
    /// Does nothing until the "treasureEnter" tutorial flag has been reached. Otherwise it replaces
    /// any running sequence with a new enable sequence.
    /// </summary>
    public void EnableSequence ()
    {
        if (!_api.progressData.tutorialState.tutorialFlagsReached.Contains("treasureEnter"))
        {
            return;
        }
        if (_beaconAnimIEnu != null)
        {
            StopCoroutine(_beaconAnimIEnu);
        }
        _beaconAnimIEnu = _EnableSequence();
        StartCoroutine(_beaconAnimIEnu);
    }
    private IEnumerator _EnableSequence ()
    {
        StopAllGears();
        if (light != null)
        {
            light.SetActive(true);
        }

        Enable(true);

        // Enable has already run at this point. The wait only keeps the handle set until the end
        // of the frame, so a DisableSequence called in that frame stops this one first.
        yield return new WaitForEndOfFrame();

        _beaconAnimIEnu = null;
    }

    public void DisableSequence ()
    {
        if (_beaconAnimIEnu != null)
        {
            StopCoroutine(_beaconAnimIEnu);
        }
        _beaconAnimIEnu = _DisableSequence();
        StartCoroutine(_beaconAnimIEnu);
    }
    /// <summary>
    /// Disable runs only after the current frame ends; calling StopSequence or starting another
    /// sequence before then cancels it.
    /// </summary>
    private IEnumerator _DisableSequence ()
    {
        yield return new WaitForEndOfFrame();

        Disable();

        _beaconAnimIEnu = null;
    }

    public void SetTreasureRoom (TreasureRoomController target)
    {
        _treasure = target;
    }

    /// <summary>
    /// The first entry starts the puzzle and later entries show its answers. Either way the answer
    /// clip plays and the beam is hidden. The tutorial sequence plays on every entry.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            _api.tutorialManager.PlayTutorialSequence("treasureLight");

            if (_treasure != null)
            {
                if (!_treasure.hasStarted)
                {
                    _treasure.StartTreasurePuzzle();
                }
                else
                {
                    _treasure.ShowAnswers();
                }
                if (_audio != null)
                {
                    _audio.PlayOneShot(showAnswerClip);
                }
                SetNoBeam();
            }
        }
    }

    /// <summary>
    /// Shows the hits, then fades the white beam in, even when no treasure room is linked.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (_treasure != null)
            {
                _treasure.ShowHits();
            }
            SetWhiteBeam();
        }
    }

    /// <summary>
    /// Stops the fade coroutine only; callers hide the beam object themselves.
    /// </summary>
    private void StopBeam ()
    {
        if (_beamIEnu != null)
        {
            StopCoroutine(_beamIEnu);
            _beamIEnu = null;
        }
    }
    private void TurnBeamOn (Color targetCol)
    {
        if (beam != null)
        {
            if (_beamIEnu != null)
            {
                StopCoroutine(_beamIEnu);
            }
            _beamIEnu = _TurnBeamOn(targetCol);
            StartCoroutine(_beamIEnu);
        }
    }
    /// <summary>
    /// Fades the beam's _TintColor alpha from 0 to 1 over 0.25 s with SmoothStep. Trace: if the
    /// fade starts at time s, then timer = s + 0.25. At Time.time = s + 0.125 the ratio is (s +
    /// 0.125 + 0.25 − s − 0.25) / 0.25 = 0.5, and SmoothStep gives 0.5. Once Time.time passes timer
    /// the loop ends and the alpha is set to exactly 1.
    /// </summary>
    private IEnumerator _TurnBeamOn(Color targetCol)
    {
        Material mat = beam.material;
        Color col = targetCol;
        beam.gameObject.SetActive(true);
        col.a = 0f;
        mat.SetColor("_TintColor", col);

        float dur = 0.25f;
        float timer = Time.time + dur;

        while(timer >= Time.time)
        {
            col.a = Mathf.SmoothStep(0f, 1f, (Time.time + dur - timer)/dur);

            mat.SetColor("_TintColor", col);

            yield return new WaitForEndOfFrame();
        }
        col.a = 1f;
        mat.SetColor("_TintColor", col);

        _beamIEnu = null;
    }
}

}

using UnityEngine;

/// <summary>
/// This controls for a lot of the basic sound effects
/// </summary>
public class GeneralSFXController : MonoBehaviour {
    /// <summary>
    /// Instance of the API
    /// </summary>
    DollhouseAPI _api;

    /// <summary>
    /// The audio source component we will use
    /// </summary>
    AudioSource _audio;

    /// <summary>
    /// Whether or not the audio source is playing a clip
    /// </summary>
    public bool isPlaying { get { if (_audio != null) return _audio.isPlaying; else return false; } }
    /// <summary>
    /// A repeat or stop request is held here until the next Update. All three fields are cleared at
    /// the end of every frame.
    /// </summary>
    private bool playAudio;
    private bool stopAudio;
    private AudioClip newAudio;

    /// <summary>
    /// The detective scanning sound.
    /// </summary>
    [Header("Detective Scan Clips")]
    public AudioClip detectiveScanningClip;

    /// <summary>
    /// The detective complete sound
    /// </summary>
    public AudioClip detectiveCompleteClip;

    /// <summary>
    /// The MP sound to be played when we get a new target
    /// </summary>
    [Header("MP SFX Clips")]
    public AudioClip mpGetNewTargetClip;

    /// <summary>
    /// The MP sound to be played when we try to acquire a target, but was denied
    /// </summary>
    public AudioClip mpTargetDeniedClip;

    /// <summary>
    /// The MP sound to be played when our target as been killed
    /// </summary>
    public AudioClip mpTargetKilledClip;

    /// <summary>
    /// The MP sound to played when we killed the wrong target
    /// </summary>
    public AudioClip mpWrongTargetClip;

    /// <summary>
    /// The SFX to be played when the level up process started
    /// </summary>
    [Header("XP SFX Clips")]
    public AudioClip xpLevelUpStartClip;

    /// <summary>
    /// The SFX to be played when the level up process is completed
    /// </summary>
    public AudioClip xpLevelUpCompleteClip;

    /// <summary>
    /// The SFX to be played when you filled up the XP bar
    /// </summary>
    public AudioClip xpLevelUpFillClip;

    /// <summary>
    /// The SFX to be played whem you raise your cleanse up
    /// </summary>
    [Header("Cleanse UI Clips")]
    public AudioClip cleanseGainClip;

    /// <summary>
    /// The SFX to be played when you successfully store your cleanse
    /// </summary>
    public AudioClip cleanseStoreClip;

    /// <summary>
    /// The SFX to play when you stab the bandages in to the victim
    /// </summary>
    [Header("Hospital Puzzle Clips")]
    public AudioClip hospitalStabSound;

    /// <summary>
    /// The SFX to play when you remove the bandages
    /// </summary>
    public AudioClip hospitalUnstabSound;

    /// <summary>
    /// Registers itself with the API and turns looping off, so PlayClip starts from a non-looping
    /// source.
    /// </summary>
    void Start () 
	{
        _api = Singleton<DollhouseAPI>.Instance;
        _api.sfx = this;

        _audio = GetComponent<AudioSource>();
        if (_audio != null)
            _audio.loop = false;

        playAudio = false;
        stopAudio = false;
        newAudio = null;
    }

    /// <summary>
    /// A repeat request only starts when nothing is playing. Because the request is dropped at the
    /// end of the frame, callers have to call PlayClipRepeat every frame to keep a loop going. A
    /// play request wins over a stop request made in the same frame.
    /// </summary>
    void Update()
    {
        if (_audio != null)
        {
            if (playAudio)
            {
                if (!_audio.isPlaying)
                {
                    _audio.clip = newAudio;
                    // Once it has started, the clip keeps looping until StopAudio or PlayClip
                    // stops it.
                    _audio.loop = true;
                    _audio.Play();
                }
            }
            else if(stopAudio)
            {
                _audio.loop = false;
                _audio.Stop();
            }
        }

        stopAudio = false;
        playAudio = false;
        newAudio = null;
    }

    /// <summary>
    /// A one-shot cuts off whatever is playing, including a repeating clip. A null clip or a
    /// missing AudioSource does nothing.
    /// </summary>
    public void PlayClip(AudioClip target)
    {
        if(_audio != null && target != null)
        {
            _audio.Stop();
            _audio.clip = null;
            _audio.loop = false;
            _audio.PlayOneShot(target);
        }
    }

    /// <summary>
    /// This only queues the clip. It is applied in the next Update, and only if the source is idle
    /// then.
    /// </summary>
    public void PlayClipRepeat(AudioClip target)
    {
        playAudio = true;
        newAudio = target;
    }

    public void StopAudio()
    {
        stopAudio = true;
    }

}//end of class

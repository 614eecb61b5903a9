/*
 * On the first entry by a collider with the target tag, runs each enabled section: subtitle audio,
 * switching lights, temporarily activating objects, and playing a sequence of sound effects. The
 * audio and light sections finish at once, while the spawn and sound-effect sections finish inside
 * coroutines. Each finishing path calls CleanUpCheck, which destroys the object once every enabled
 * section is complete.
 */
using Dollhouse;
using System.Collections;
using UnityEngine;

public class MultiTrigger : MonoBehaviour
{
    [Header("Audio Trigger Section")]
    public bool audioTrigger = false;
    public string[] audioList;
    /// <summary>
    /// Completion flags read by CleanUpCheck; a section that is switched off counts as complete.
    /// </summary>
    bool audioComplete = false;

    [Header("Light Trigger Section")]
    public bool lightTrigger = false;
    public bool turnOn;
    public Light[] lightSources;
    bool lightComplete = false;



    [Header("Spawn Trigger Section")]
    public bool spawnTrigger = false;
    public GameObject[] spawnList;
    bool spawnComplete = false;

    [Header("Sound Effects Section")]
    public bool soundEffectTrigger = false;
    public AudioSource soundEffectSource;
    public AudioClip[] soundEffects;
    bool soundEffectsComplete = false;

    public string targetTag = "Player";

    private bool waiting = true;

    public float spawnDuration = 5.0f;
    private void Start()
    {

    }

    private void OnTriggerEnter(Collider target)
    {
        if (target.tag == targetTag && waiting)
        {
            if (audioTrigger)
            {
                DollhouseAPI _api = Singleton<DollhouseAPI>.Instance;
                if (_api != null && _api.subtitles != null)
                {
                    _api.subtitles.PlayTargetAudio(audioList);
                }
                // Set even when the API or the subtitles are missing, so that their absence never
                // keeps the object alive.
                audioComplete = true;
            }
            if (lightTrigger)
            {
                for (int i = 0; i < lightSources.Length; i++)
                {
                    if (lightSources[i] != null)
                    {
                        lightSources[i].enabled = turnOn;
                    }
                }
                lightComplete = true;
            }
            if (spawnTrigger)
            {
                foreach (GameObject spawnObject in spawnList)
                {
                    if (spawnObject != null)
                    {
                        spawnObject.SetActive(true);
                    }
                }
                StartCoroutine(_SpawnCheck());
            }
            if (soundEffectTrigger)
            {
                StartCoroutine(_SoundEffectsCheck());
            }
            waiting = false;
            // With no coroutine started this destroys the object now; otherwise whichever
            // coroutine finishes last does.
            CleanUpCheck();
        }
    }

    void CleanUpCheck()
    {
        bool doDestroy = true;
        // E.g. with only spawnTrigger on, the first check keeps the object, and it is destroyed
        // spawnDuration seconds later when the spawn coroutine marks itself complete.
        doDestroy &= audioComplete || !audioTrigger;
        doDestroy &= lightComplete || !lightTrigger;
        doDestroy &= spawnComplete || !spawnTrigger;
        doDestroy &= soundEffectsComplete || !soundEffectTrigger;
        if (doDestroy)
        {
            Destroy(this.gameObject);
        }
    }

    IEnumerator _SpawnCheck()
    {
        yield return new WaitForSeconds(spawnDuration);
        foreach (GameObject spawnObject in spawnList)
        {
            if (spawnObject != null)
            {
                spawnObject.SetActive(false);
            }
        }
        spawnComplete = true;
        CleanUpCheck();
    }
    IEnumerator _SoundEffectsCheck()
    {
        if (soundEffectSource != null)
        {
            int effectCounter = 0;
            // Plays each clip in order and waits for it to stop before starting the next; without
            // a source, this section completes at once.
            while (effectCounter < soundEffects.Length)
            {
                soundEffectSource.clip = soundEffects[effectCounter];
                soundEffectSource.Play();
                while (soundEffectSource.isPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }
                effectCounter++;
            }
        }
        soundEffectsComplete = true;
        CleanUpCheck();
    }
}

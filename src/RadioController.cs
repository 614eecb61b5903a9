/*
 * Plays a random excerpt of a clip on the attached AudioSource, fading the volume in and out. It
 * also pauses and resumes with the game when global pausing is enabled. Start subscribes to the
 * pause events, and the setup flag makes OnDestroy unsubscribe only if Start ran.
 */
using UnityEngine;

using System.Collections;

public class RadioController : MonoBehaviour {

    private DollhouseAPI _api;
    private AudioSource source;
    private bool setup;

    void Start () {
        _api = Singleton<DollhouseAPI>.Instance;
        _api.GamePause += OnPause;
        _api.GameUnpause += OnResume;
        source = GetComponent<AudioSource>();
        setup = true;
    }
    void OnDestroy() {
        if (setup) {
            _api.GamePause -= OnPause;
            _api.GameUnpause -= OnResume;
        }
    }
    void OnPause() {
        if (!_api.enableGlobalPausing) {
            return;
        }
        source.Pause();
    }
    void OnResume() {
        if (!_api.enableGlobalPausing) {
            return;
        }
        source.UnPause();
    }
    /// <summary>
    /// The duration is capped at the clip length; zero or a negative value plays the whole clip.
    /// </summary>
    public void Play(AudioClip clip, float duration = 0) {
        if (duration > 0) {
            StartCoroutine(_Play(clip, Mathf.Min(clip.length, duration)));
        } else {
            StartCoroutine(_Play(clip, clip.length));
        }
    }
    IEnumerator _Play(AudioClip clip, float duration) {
        source.clip = clip;
        source.loop = false;
        // The start is chosen so that the excerpt fits inside the clip. For example, a 30 s clip
        // with a 10 s duration starts between 0 and 20 s, and a full-length play starts at 0.
        source.time = UnityEngine.Random.Range(0, clip.length - duration);
        source.Play();


        float startTime = Time.time;

        // startTime is taken before the fade-in, so the fade-in time counts toward the duration.
        yield return LerpVolume(1f, 10f);


        while (Time.time - startTime < duration) {
            // Leaving the level cuts the wait short, but the fade-out still runs.
            if (_api.exitedLevel) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        yield return LerpVolume(0f, 10f);
    }

    IEnumerator LerpVolume(float target, float speed) {
        target = Mathf.Clamp01(target);

        // Each frame moves the volume a fraction of the remaining gap, deltaTime times speed, and
        // stops once it is within 0.001 of the target.
        while (Mathf.Abs(target - source.volume) > .001f) {
            source.volume = Mathf.Lerp(source.volume, target, Time.deltaTime * speed);
            yield return new WaitForEndOfFrame();
        }
    }
}

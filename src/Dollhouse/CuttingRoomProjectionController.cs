/*
 * Drives a projector that shows a character's cutting-room movie with a flickering bulb, a light
 * beam, spinning reels and buzz sounds. Setup requests the border, launch and end clips. PlayClip
 * picks the movie from the map override or from the pursuer persona's recordings, waits for it in
 * the entry room, then plays the launch clip, the main movie with subtitles and the end clip in
 * turn. _StopClip then fades out and releases the clips. curIntensity is the shared fade level:
 * the coroutines write it and Update turns it into bulb, beam and reel motion every frame. Every
 * timed wait is extended while the game is globally paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.Mapgen;

namespace Dollhouse {
  public class CuttingRoomProjectionController : MonoBehaviour {
    private DollhouseAPI _api;

    [SerializeField]
    private Debugger t_debug;

    [SerializeField]
    private string clipStartPath;

    [SerializeField]
    private string clipEndPath;

    [SerializeField]
    private Texture missingClipTex;

    [SerializeField]
    private string borderMovPath;

    [SerializeField]
    private AudioClip buzzStart;
    [SerializeField]
    private AudioClip buzzLoop;
    [SerializeField]
    private AudioClip buzzEnd;

    /// <summary>
    /// Replaced in Start by the child AudioSources. Index 0 plays the start buzz, 1 the looping
    /// buzz and 2 the end buzz.
    /// </summary>
    [SerializeField]
    private AudioSource[] audioSources;

    [Header("Lighting and Movements")]
    [SerializeField]
    private Renderer lightBulb;
    [SerializeField]
    private Renderer lightBeam;
    [SerializeField]
    private Light lightSource;
    [SerializeField]
    private Transform tapeRing1;
    [SerializeField]
    private Transform tapeRing2;

    /// <summary>
    /// Options shown in the Inspector: a test toggle and a character type.
    /// </summary>
    [Serializable]
    class Debugger {
      public bool enabledTesting;

      public KillableCharType type;
    }

    // State variables
    private Texture defaultTexture;
    /// <summary>
    /// Per-instance copy of the projector material. _ShadowTex holds the current clip, _boxTex the
    /// border and the alpha of _Color the fade.
    /// </summary>
    private Material projectorMat;

    // Media paths
    private bool isStartingRoom;
    private List<string> curDialogues = new List<string>();
    private string curMovPath;

    // Misc stats
    private Color defaultBeamCol;
    /// <summary>
    /// Copied from the last bulb value, so the reels stop whenever the light is fully dark.
    /// </summary>
    private float reelRotSpeed;
    /// <summary>
    /// Projector fade level from 0 to 1, written by the fade loops and multiplied into the flicker.
    /// </summary>
    private float curIntensity;

    /// <summary>
    /// True while _StopClip runs, so a second stop cannot start.
    /// </summary>
    private bool isStopping;

    private void Start() {
      _api = Singleton<DollhouseAPI>.Instance;

      Projector curProjector = GetComponentInChildren<Projector>();
      // The copy keeps this projector's colour and texture changes off any other projector that
      // shares the material asset.
      curProjector.material = new Material(curProjector.material);
      projectorMat = curProjector.material;

      // Setup lighting
      if(lightBeam) {
        defaultBeamCol = lightBeam.material.color;
        Color newCol = defaultBeamCol;
        newCol.a = 0f;
        lightBeam.material.color = newCol;
      }

      if(lightSource) {
        lightSource.intensity = 0f;
      }

      if(lightBulb) {
        lightBulb.material.SetColor("_EmissionColor", Color.black);
      }

      // The texture shown before any clip plays; _StopClip puts it back.
      defaultTexture = projectorMat.GetTexture("_ShadowTex");
      projectorMat.SetColor("_Color", new Color(1f, 1f, 1f, 0f));

      audioSources = GetComponentsInChildren<AudioSource>();
      // This only logs. With fewer than three sources, the later fixed index accesses throw.
      if(audioSources.Length != 3) {
        Debug.LogError("audioSources count in the Cutting Room Projectors does not equal 3.");
      }
    }

    private void Update() {
      // While the game is paused, the flicker and reels freeze in their last state.
      if(_api.enableGlobalPausing && _api.localPlayer.paused) {
        return;
      }

      // Produce flickering light
      float perlin = Mathf.PerlinNoise(Time.time * 8f, 0f);
      float intensity = Mathf.Lerp(0.4f, 1.0f, perlin);
      SetLightBulb(intensity * curIntensity);

      // SetLightBulb has just set reelRotSpeed; zero means the light is fully dark.
      if(reelRotSpeed == 0f) {
        return;
      }

      if(tapeRing1) {
        // The rotation is in degrees per frame, not per second: at speed 0.7 the rings turn 1.4
        // and 2.1 degrees each frame.
        tapeRing1.Rotate(new Vector3(-2.0f * reelRotSpeed, 0f, 0f));
      }

      if(tapeRing2) {
        tapeRing2.Rotate(new Vector3(-3.0f * reelRotSpeed, 0f, 0f));
      }
    }

    void OnDestroy() {
      // StopClip does nothing on an inactive object, so CleanUp also releases the clips directly
      // here.
      StopClip();
      CleanUp();
    }

    /// <summary>
    /// Requests the clips whose textures _PlayClip fetches, so call it before PlayClip. The border
    /// is requested only if it is not already ready.
    /// </summary>
    public void Setup() {
      if(!_api.videoClipsManager.IsReady(borderMovPath)) {
        _api.videoClipsManager.VideoClipRequest(borderMovPath, false);
      }

      _api.videoClipsManager.VideoClipRequest(clipStartPath, false);
      _api.videoClipsManager.VideoClipRequest(clipEndPath, false);
    }

    /// <summary>
    /// Releases the current movie and the three shared clips. Resetting curMovPath stops the movie
    /// from being released a second time.
    /// </summary>
    public void CleanUp() {
      if(curMovPath != string.Empty) {
        _api.videoClipsManager.CleanUp(curMovPath);
        curMovPath = string.Empty;
      }

      _api.videoClipsManager.CleanUp(borderMovPath);
      _api.videoClipsManager.CleanUp(clipStartPath);
      _api.videoClipsManager.CleanUp(clipEndPath);
    }

    public void PlayClip() {
      // Coroutines cannot start on an inactive object, so playback is skipped.
      if(!gameObject.activeInHierarchy) {
        return;
      }

      StartCoroutine(_PlayClip(_api.levelProgress.pursuerPersona));
    }

    /// <summary>
    /// The clamped value sets beam alpha, light intensity, emission and reel speed. _LerpEnd maps
    /// 0..1 to 0.2..1.9, so 0.5 gives 1.05.
    /// </summary>
    private void SetLightBulb(float curVal = 0f) {
      curVal = Mathf.Clamp01(curVal);

      // Set the beam
      if(lightBeam) {
        Color curBeamColor = defaultBeamCol;
        curBeamColor.a = curVal;
        lightBeam.material.color = curBeamColor;

        lightBeam.material.SetFloat("_LerpEnd", Mathf.Lerp(0.2f, 1.9f, curVal));
      }

      // Set the light source
      if(lightSource) {
        lightSource.intensity = curVal;
      }

      // Set the emission
      if(lightBulb) {
        lightBulb.material.SetColor("_EmissionColor", Color.Lerp(Color.black, Color.white, curVal));
      }

      reelRotSpeed = curVal;
    }

    private IEnumerator _PlayClip(KillableCharType type) {
      curDialogues = new List<string>();
      Texture playbackMov = missingClipTex;

      // The map-generation override replaces the persona's movie and dialogues.
      if(_api.mapgen.Settings.useProjectionOverride) {
        curMovPath = _api.mapgen.Settings.projectionOverrideClip;
        curDialogues = _api.mapgen.Settings.projetionOverrideDialogues;
      } else {
        CharacterRecordings record = _api.charactersData.GetCharacterRecordings(type);
        curMovPath = record.cuttingRoomMovieClip;
        curDialogues = record.cuttingRoomDialogues;
      }

      TransitionalRoomController roomController = GetComponentInParent<TransitionalRoomController>();
      // Only an entry room that is also a cutting or final room loads a real movie.
      isStartingRoom = roomController.IsEntryRoom && (roomController.IsCuttingRoom || roomController.IsFinalRoom);
      
      if(isStartingRoom) {
        Debug.Log("Attempting to load movie projection for " + curMovPath);
        _api.videoClipsManager.VideoClipRequest(curMovPath, false);
        playbackMov = _api.videoClipsManager.GetVideoTexture(curMovPath);

        // Waits at least 2 s, plus any time spent paused, then waits until the clip reports ready.
        // With 0.5 s paused, the first loop ends after about 2.5 s.
        float waitT = Time.time;
        while(Time.time - waitT < 2f) {
          if(_api.enableGlobalPausing && _api.localPlayer.paused) {
            waitT += Time.deltaTime;
          }

          yield return new WaitForEndOfFrame();
        }

        while(!_api.videoClipsManager.IsReady(curMovPath)) {
          yield return new WaitForEndOfFrame();
        }
      } else {
        // With an empty movie path, the later pause and cleanup steps skip the movie.
        curMovPath = string.Empty;
        playbackMov = missingClipTex;
        curDialogues = new List<string>();
      }

      // The tutorial adds another 4 s wait, which is also extended by paused time.
      if(_api.mapgen.isTutorial) {
        float waitT = Time.time;
        while(Time.time - waitT < 4f) {
          if(_api.enableGlobalPausing && _api.localPlayer.paused) {
            waitT += Time.deltaTime;
          }

          yield return new WaitForEndOfFrame();
        }
      }

      // Yielding the enumerator runs the playback as a nested coroutine, so StopAllCoroutines
      // cancels both.
      yield return _PlayClip(playbackMov);
    }

    private IEnumerator _PlayClip(Texture playbackMov) {
      audioSources[0].clip = buzzStart;
      audioSources[0].loop = false;
      audioSources[0].Play();

      // The loop buzz is scheduled on the audio DSP clock to start 3.95 s after the start buzz,
      // independent of frame timing.
      double scheduledLoopTime = AudioSettings.dspTime + 3.95;
      audioSources[1].clip = buzzLoop;
      audioSources[1].loop = true;
      audioSources[1].PlayScheduled(scheduledLoopTime);

      // Play the border 
      Texture boxBorderTex = _api.videoClipsManager.GetVideoTexture(borderMovPath);
      _api.videoClipsManager.PlayVideoClip(borderMovPath, true);
      projectorMat.SetTexture("_boxTex", boxBorderTex);

      // Fade in the launch clip
      Texture clipStartTex = _api.videoClipsManager.GetVideoTexture(clipStartPath);
      projectorMat.SetTexture("_ShadowTex", clipStartTex);
      _api.videoClipsManager.PlayVideoClip(clipStartPath, false);

      // t advances by frame time, so the fade-in lasts about one second. The same curIntensity
      // brightens the bulb in Update.
      float t = 0f;
      while(t < 1f) {
        curIntensity = Mathf.Clamp01(Mathfx.Hermite(-0.1f, 1.1f, t));
        projectorMat.SetColor("_Color", new Color(1f, 1f, 1f, curIntensity));

        t += Time.deltaTime;
        yield return new WaitForEndOfFrame();
      }

      // The launch clip holds for 3 s, extended by paused time, before the start buzz is cut.
      yield return PauseClip(clipStartPath, 3f);
      audioSources[0].Stop();

      // Play 
      projectorMat.SetTexture("_ShadowTex", playbackMov);
      if(isStartingRoom) {
        _api.videoClipsManager.PlayVideoClip(curMovPath, false);
      }

      // 10 s is the length used when no movie plays; otherwise the clip's own duration is used.
      float wait = 10f;
      if(isStartingRoom) {
        wait = _api.videoClipsManager.GetVideoDuration(curMovPath);

        if(curDialogues.Count > 0) {
          _api.subtitles.PlayTargetAudio(curDialogues.ToArray());
          // Set only when dialogues exist.
          _api.UI.loadingScreen.audioStarted = true;
        }
      }

      // This extra 0.5 s wait is not extended by pausing.
      yield return new WaitForSeconds(0.5f);
      yield return PauseClip(curMovPath, wait);

      audioSources[2].clip = buzzEnd;
      audioSources[2].loop = false;
      audioSources[2].Play();

      // Play the end clip
      Texture clipEndTex = _api.videoClipsManager.GetVideoTexture(clipEndPath);
      projectorMat.SetTexture("_ShadowTex", clipEndTex);
      _api.videoClipsManager.PlayVideoClip(clipEndPath, false);
      yield return PauseClip(clipEndPath, 2f);

      // The sequence always ends with the stop fade and cleanup.
      yield return _StopClip();
    }

    /// <summary>
    /// Waits `duration` seconds, extended by paused time. It pauses the loop buzz, the target clip
    /// and the border once when pausing starts, and resumes them once when it ends. The paused flag
    /// prevents repeating these calls every frame. An empty target affects only the buzz and the
    /// border.
    /// </summary>
    private IEnumerator PauseClip(string target, float duration) {
      float waitT = Time.time;
      bool paused = false;
      while(Time.time - waitT < duration) {
        if(_api.enableGlobalPausing && _api.localPlayer.paused) {
          waitT += Time.deltaTime;
          
          if(!paused) {
            paused = true;

            if(audioSources[1].isPlaying) {
              audioSources[1].Pause();
            }

            if(target != string.Empty) {
              _api.videoClipsManager.PauseVideoClip(target);
            }
            _api.videoClipsManager.PauseVideoClip(borderMovPath);
          }
        } else {
          if(paused) {
            paused = false;

            if(!audioSources[1].isPlaying) {
              audioSources[1].UnPause();
            }

            if(target != string.Empty) {
              _api.videoClipsManager.PlayVideoClip(target, false);
            }
            _api.videoClipsManager.PlayVideoClip(borderMovPath, true);
          }
        }

        yield return new WaitForEndOfFrame();
      }
    }

    public void StopClip() {
      if(isStopping || !gameObject.activeInHierarchy) {
        return;
      }

      // Cancels the playback coroutine at whatever step it has reached before fading out.
      StopAllCoroutines();
      StartCoroutine(_StopClip());
    }

    /// <summary>
    /// True only while the stop sequence is running, not after it has finished.
    /// </summary>
    public bool Stopped {
      get { return isStopping; }
    }

    private IEnumerator _StopClip() {
      Debug.Log("Stopping projector clips");

      isStopping = true;

      // Stop all current clips
      if(isStartingRoom && curDialogues.Count > 0) {
        _api.subtitles.StopAllAudio();
      }

      // If a buzz is still sounding, the end buzz plays and the loop stops one frame later.
      if(audioSources[1].isPlaying || audioSources[0].isPlaying) {
        audioSources[2].Stop();
        audioSources[2].clip = buzzEnd;
        audioSources[2].Play();
        yield return new WaitForEndOfFrame();

        audioSources[1].Stop();
      }

      float curProjectorBrightness = projectorMat.GetColor("_Color").a;
      // Skips the fade when already dark. Otherwise it fades over about one second, then forces
      // alpha to exactly 0.
      if(curProjectorBrightness > 0f) {
        float t = 0f;
        while(t < 1f) {
          curIntensity = 1f - Mathf.Clamp01(Mathfx.Hermite(-0.1f, 1.1f, t));
          projectorMat.SetColor("_Color", new Color(1f, 1f, 1f, curIntensity));

          t += Time.deltaTime;
          yield return new WaitForEndOfFrame();
        }

        projectorMat.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
      }

      // Releases the clips, then restores the default shadow texture and the recordings manager's
      // box texture.
      CleanUp();

      projectorMat.SetTexture("_ShadowTex", defaultTexture);
      Texture boxBorderTex = _api.recordingsManager.boxTexture2D;
      projectorMat.SetTexture("_boxTex", boxBorderTex);

      foreach(AudioSource audio in audioSources) {
        audio.Stop();
      }

      // Cleared last, so a later StopClip call can run again.
      isStopping = false;
      yield break;
    }
  }
}

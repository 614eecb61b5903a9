/*
 * Plays the tutorial video through a projector with buzzing audio, only in the tutorial map and
 * only while the DoneCutscenes section is not completed. Start preloads the clip and hooks
 * PlayBack to the end of level loading and CleanUp to level entry. Playback fades the projection
 * in and starts the buzz sounds. CleanUp runs when playback ends or on level entry; it fades the
 * projection out and releases the clip.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    public class TutorialProjection : MonoBehaviour
    {
        DollhouseAPI _api;

        [SerializeField]
        string tutorialClipPath;

        [SerializeField]
        AudioClip buzzStart;
        [SerializeField]
        AudioClip buzzLoop;
        [SerializeField]
        AudioClip buzzEnd;

        [SerializeField]
        AudioSource[] audioSources;

        Material projectorMat;

        void Start()
        {
            _api = DollhouseAPI.Instance;
            if ( !_api.mapgen.isTutorial )
                return;

            if ( _api.levelProgress.HasFlag( CompletedLevelSectionsType.DoneCutscenes ) )
                return;

            _api.LevelLoadEndEvent +=  PlayBack;
            _api.LevelEnterEvent += CleanUp;

            Projector projector = GetComponentInChildren<Projector>();
            projectorMat = projector.material;

            _api.videoClipsManager.VideoClipRequest( tutorialClipPath, false );

            // Overwrites the serialized array; playback and cleanup use indices 0, 1 and 2, so at
            // least three child AudioSources are needed.
            audioSources = GetComponentsInChildren<AudioSource>();
        }

        void PlayBack()
        {  
            _api.LevelLoadEndEvent -= PlayBack;
            playbackRoutine = StartCoroutine( ProjectorPlayback() );
        }

        Coroutine playbackRoutine;

        IEnumerator ProjectorPlayback()
        {
            // wait a sec, then show but make it black
            projectorMat.SetColor("_Color", new Color( 0,0,0,0 ) );
            yield return new WaitForSeconds(2);

            audioSources[0].clip = buzzStart;
            audioSources[0].loop = false;
            audioSources[0].Play();

            // Scheduled on the DSP clock so the loop begins 3.95 s after the start clip without
            // depending on frame timing.
            double scheduledLoopTime = AudioSettings.dspTime + 3.95d;
            audioSources[1].clip = buzzLoop;
            audioSources[1].loop = true;
            audioSources[1].PlayScheduled( scheduledLoopTime );

            //play cut-scen
            _api.videoClipsManager.PlayVideoClip( tutorialClipPath, false );
            projectorMat.SetTexture("_ShadowTex", _api.videoClipsManager.GetVideoTexture( tutorialClipPath ) );

            float duration = _api.videoClipsManager.GetVideoDuration( tutorialClipPath );

            //render it while we can
            float timer = 0;
            while ( timer < 1f )
            {
                float val = Mathf.Clamp01( Mathfx.Hermite(-0.1f, 1.1f, timer) );

                projectorMat.SetColor( "_Color", new Color( 1,1,1, val ) );
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(3);
            audioSources[0].Stop();

            // From the video start: about 1 s of fade-in, 3 s, then duration - 4.95 s, so cleanup
            // begins about 0.95 s before the clip ends. For example, a 20 s clip is cleaned up
            // near 19.05 s, and the 1 s fade-out finishes about when the clip does.
            yield return new WaitForSeconds(duration - 4.95f);

            CleanUp();
        }

        void CleanUp()
        {
            StartCoroutine( _CleanUp() );
        }

        bool cleanedUp = false;
        IEnumerator _CleanUp()
        {
            // cleanedUp lets only the first of the two routes to cleanup run; the later call exits
            // here.
            if ( cleanedUp )
                yield break;

            _api.LevelEnterEvent -= CleanUp;
            cleanedUp = true;

            if ( playbackRoutine != null )
                StopCoroutine( playbackRoutine );

            audioSources[1].Stop();

            audioSources[2].clip = buzzEnd;
            audioSources[2].loop = false;
            audioSources[2].Play();

            float timer = 0;
            while ( timer < 1f )
            {
                float val = 1f - Mathf.Clamp01( Mathfx.Hermite(-0.1f, 1.1f, timer) );

                projectorMat.SetColor( "_Color", new Color( 1,1,1, val ) );
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            _api.videoClipsManager.CleanUp( tutorialClipPath );
        }
    }
}

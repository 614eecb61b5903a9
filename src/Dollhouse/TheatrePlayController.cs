/*
 * Runs the theatre cutscene. Setup clears earlier playback, spawns the theatre camera and starts
 * StartPlayScene, which plays the opening sound, opens the curtains while the camera glides to its
 * end pose, dims the spotlight and then calls StartTheatreShow. That builds selectedPlayingList
 * from the saved movie (optional begin clip, one recording per saved clip, optional end clip) and
 * starts _PlayTheatre. _PlayTheatre steps curMovie through the list, preloads through SetupQueue
 * and runs transitions, then plays the ending, rates the movie and plays the closing dialogue
 * before Done. CleanupTheatre is hooked to OnSkip and stops both coroutines through the shared
 * handles cutSceneRunner and playMovieIEnu.
 */
using UnityEngine;
using UnityEngine.UI;
using Dollhouse.Mapgen;

namespace Dollhouse
{
    /** CUTSCENE CONTROLLER **/
    // This specific controller activates the Theatre Player functionalities.
    public class TheatrePlayController : CutsceneController
    {
        #region Fields

        /// <summary>
        /// Together with the game manager's testing flag, this lets Start call Setup itself and
        /// force the in-game state, so the scene can be played without the usual cutscene entry.
        /// </summary>
        [SerializeField]
        private bool isDebugging = false;

        [Header("Theatre")]
        [SerializeField]
        private Transform leftCurtain;
        [SerializeField]
        private Transform rightCurtain;
        /// <summary>
        /// World units each curtain moves outward, the left one along Vector3.left and the right
        /// one along Vector3.right.
        /// </summary>
        [SerializeField]
        private float openDistance;
        /// <summary>
        /// Seconds the curtains take to open; the camera move and turn last this plus two seconds.
        /// </summary>
        [SerializeField]
        private float openDuration;

        [SerializeField]
        private Light spotLight;
        /// <summary>
        /// Seconds over which the spotlight intensity eases from 0.5 to 0.
        /// </summary>
        [SerializeField]
        private float lightDimDuration;
        /// <summary>
        /// Spawned at cameraStartingTransform's position with identity rotation. The spawned
        /// instance is what CleanupTheatre destroys, and whether it exists decides whether a
        /// cleanup does anything.
        /// </summary>
        [SerializeField]
        private GameObject theatreCameraPrefab;
        [SerializeField]
        private Transform cameraStartingTransform = null;
        [SerializeField]
        private Transform cameraEndingTransform = null;
        private Camera theatreCamera = null;

        [Header("Movie Playback Section")]
        [SerializeField]
        private string[] storyDialogueList = null;
        [SerializeField]
        private RawImage theatreScreen = null;
        [SerializeField]
        private RawImage theatreBackScreen = null;
        [SerializeField]
        private RawImage theatreScreenVignette = null;

        [SerializeField]
        private AudioSource theatreAudio;
        [SerializeField]
        private AudioClip theatreStartClip;
        [SerializeField]
        private AudioClip theatreBackgroundMusic;
        [SerializeField]
        private AudioClip theatreStopClip;
        [SerializeField]
        private AudioClip theatreCheerBad;
        [SerializeField]
        private AudioClip theatreCheerOkay;
        [SerializeField]
        private AudioClip theatreCheerGood;
        [SerializeField]
        private AudioClip theatreCheerGreat;
        [SerializeField]
        private AudioClip endRecordingClip;

        /// <summary>
        /// Closing dialogue used when progress data marks the end movie as burned;
        /// afterPlayDialogUnburned is used otherwise.
        /// </summary>
        [SerializeField]
        private string[] afterPlayDialogBurned = new string[] { "REVERA_emilynoothatwasntyou", "silence1s", "Endrecording" };
        [SerializeField]
        private string[] afterPlayDialogUnburned = new string[] { "EM_momiwasnthonest", "silence1s", "ROSE_Foreveryoungifyouwant", "silence1s", "Endrecording" };
        /// <summary>
        /// Resource path played in place of any null playlist slot; it is not stopped when it
        /// finishes, and it is released each time the playlist or theatre is cleaned up.
        /// </summary>
        [SerializeField]
        private string blankClipPath = null;
        /// <summary>
        /// When non-empty, this fills playlist slot 0 and shifts every saved clip one slot later.
        /// </summary>
        [SerializeField]
        private string beginClip = null;
        [SerializeField]
        private string endClip = null;

        /// <summary>
        /// Cap in seconds on how long each middle clip plays. The step at -1 and the step at
        /// clipNumbers.Length - 2 use the full video duration instead.
        /// </summary>
        public float clipMaxLength = 3.0f;
        /// <summary>
        /// Playlist step counter for _PlayTheatre. After a step the clip loaded is
        /// selectedPlayingList[curMovie + 1], so starting at -1 makes the first step load slot 0.
        /// </summary>
        [SerializeField]
        private int curMovie = -1;

        /// <summary>
        /// Seconds a transition lasts. It is also how early before a clip's end the transition
        /// setup begins.
        /// </summary>
        private float theatreTransitionSpeed = 1.0f;
        /// <summary>
        /// Saved movie taken from progress data; while it is null, StartTheatreShow starts no
        /// playback.
        /// </summary>
        private MovieSaveData targetMovie = null;
        private Recording[] selectedPlayingList = null;
        /// <summary>
        /// Handle to the running _PlayTheatre coroutine, kept so a restart or cleanup can stop it
        /// before starting another.
        /// </summary>
        private System.Collections.IEnumerator playMovieIEnu = null;

        #endregion

        //
        // MONOBEHAVIOUR METHODS
        //

        #region Monobehaviour Methods

        // Method called before and prior to the Update method.
        void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            // Skipping therefore goes through CleanupTheatre, which tears down the camera, video
            // and coroutines.
            OnSkip += CleanupTheatre;            
            if(_api.gameManager.t_debug.isTesting && isDebugging)
            {
                Setup();   
                _api.gameState = GameState.InGame;
                _api.gameRenderer.ResolutionCheck();
                _api.gameRenderer.GameStateCheck();
            }
            theatreScreenVignette.color = new Color(1f, 1f, 1f, 0.25f);
        }
        #endregion

        //
        // THEATRE METHODS
        //

        #region Theatre Methods

        public override void Setup()
        {
            base.Setup();
            // Resets playback first. The CleanupTheatre call inside it does nothing unless a
            // theatre camera is left over from an earlier run.
            SetupTheatreScreen();
            RenderSettings.fog = true;
            RenderSettings.fogDensity = 0.001f;
            if(theatreCameraPrefab)
            {
                GameObject go = Instantiate(theatreCameraPrefab, cameraStartingTransform.position, Quaternion.identity);
                theatreCamera = go.GetComponent<Camera>();
            }
            // Stored in cutSceneRunner so CleanupTheatre can stop it.
            cutSceneRunner = StartPlayScene();
            StartCoroutine(cutSceneRunner);
        }
        
        private System.Collections.IEnumerator StartPlayScene() 
        {
            // Waits one frame so the scene is in place before the sound and eyelid fade begin.
            yield return new WaitForEndOfFrame();

            if(theatreStartClip != null && theatreAudio != null)
                theatreAudio.PlayOneShot(theatreStartClip);

            _api.UI.eyelidsController.FadeOutEyelids(0.25f);        

            yield return new WaitForSeconds(1f);


            // We will lerp the position of the curtains
            Vector3 leftCurtainClosedPos = leftCurtain.position;
            Vector3 rightCurtainClosedPos = rightCurtain.position;
            // Open positions are taken once from the closed ones, so the lerp keeps fixed
            // endpoints even though the curtains move every frame.
            Vector3 leftCurtainOpenPos = leftCurtain.position + Vector3.left * openDistance;
            Vector3 rightCurtainOpenPos = rightCurtain.position + Vector3.right * openDistance;

            // The iTween moves run on their own rather than in this coroutine, and outlast the
            // curtain opening by two seconds.
            iTween.MoveTo(theatreCamera.gameObject, iTween.Hash("position", cameraEndingTransform, "time", openDuration + 2f, "easetype", iTween.EaseType.easeInOutSine));
            iTween.RotateTo(theatreCamera.gameObject, iTween.Hash("rotation", cameraEndingTransform, "time", openDuration + 2f, "easetype", iTween.EaseType.easeInOutSine));
            
            float startTime = Time.time;
            bool startedPlayback = false;
            while(Time.time - startTime < openDuration)
            {
                float progress = (Time.time - startTime) / openDuration;
                // Hermite eases the 0..1 progress; at progress 0.5 the curtains are half open,
                // with slower motion near both ends.
                float curVal = Mathfx.Hermite(0f, 1f,progress);
                 // Starts the dialogue on the first frame past 5.5 seconds; startedPlayback keeps
                 // it from starting again.
                 if(Time.time - startTime > 5.5f && !startedPlayback)
                {
                    startedPlayback = true;
                    if(storyDialogueList != null)
                        _api.subtitles.PlayTargetAudio(storyDialogueList);
                }
                
                leftCurtain.position = Vector3.Lerp(leftCurtainClosedPos, leftCurtainOpenPos, curVal);
                rightCurtain.position = Vector3.Lerp(rightCurtainClosedPos, rightCurtainOpenPos, curVal);
                yield return new WaitForEndOfFrame();
            }

            // With an opening shorter than 5.5 seconds the loop never reaches that mark, so the
            // dialogue starts here instead.
            if(openDuration < 5.5f && !startedPlayback)
            {
                startedPlayback = true;
                if(storyDialogueList != null)
                        _api.subtitles.PlayTargetAudio(storyDialogueList);
            }

            startTime = Time.time;

            while(Time.time - startTime < lightDimDuration)
            {
                float progress = (Time.time - startTime) / lightDimDuration;
                // Intensity eases from 0.5 down to 0 whatever the light held before.
                float curVal = Mathfx.Hermite(0.5f, 0f, progress);
                spotLight.intensity = curVal;
                yield return new WaitForEndOfFrame();
            }

            if(theatreBackgroundMusic != null && theatreAudio != null)
            {
                // The background music replaces whatever the source was playing.
                theatreAudio.Stop();
                theatreAudio.clip = theatreBackgroundMusic;
                theatreAudio.Play();
            }

            // StartTheatreShow runs playback in its own coroutine. This one then idles until
            // isDone is set or a skip happens, so cutSceneRunner stays alive for the whole show.
            StartTheatreShow();
        
            while(!isDone && !HasSkipped)
                yield return new WaitForEndOfFrame();
        
        }
        /// <summary>
        /// Resets playback state: it drops the target movie, stops any running show, releases the
        /// playlist clips and runs the theatre cleanup. It fetches _api itself in case Start has
        /// not set it yet.
        /// </summary>
        public void SetupTheatreScreen() 
        {
            if(_api == null)
                _api = Singleton<DollhouseAPI>.Instance;

            if(targetMovie != null)
                targetMovie = null;

            if(playMovieIEnu != null) 
            {
                StopCoroutine(playMovieIEnu);
                playMovieIEnu = null;
            }

            CleanupCurrentPlaylist();
            CleanupTheatre();
        }
        /// <summary>
        /// Builds the playlist, then starts _PlayTheatre only if progress data supplied a movie;
        /// with no saved movie nothing plays.
        /// </summary>
        public void StartTheatreShow() 
        {
            SetupCurrentPlaylist();
            if(targetMovie != null) 
            {
                // Ensure no duplication exists.
                if(playMovieIEnu != null)
                    StopCoroutine(playMovieIEnu);

                playMovieIEnu = _PlayTheatre();
                StartCoroutine(playMovieIEnu);
            }
        }
        /// <summary>
        /// Releases the playlist clips and stops the show, then runs CleanupTheatre, which also
        /// stops cutSceneRunner when a camera exists.
        /// </summary>
        public void StopTheatreShow() 
        {
            CleanupCurrentPlaylist();
            if(playMovieIEnu != null) 
            {
                StopCoroutine(playMovieIEnu);
                playMovieIEnu = null;
            }
            CleanupTheatre();
        }

        /// <summary>
        /// Returns 2, 1 or 0. It counts empty slots in nuller, tallies the killable type of each
        /// filled slot and divides the top tally by the playlist length minus two. Example with 10
        /// slots: the loop checks indices 1 to 7. If all seven share one type, 7/8 = 0.875 &gt; 0.8
        /// gives 2. One empty slot caps this at 6/8 = 0.75, giving 1 because 1 &lt; 10/4 = 2 in
        /// integer division. Three empty slots give 0.
        /// </summary>
        private int GenerateRatings()
        {
            int rating = 0;
            int nuller = 0; // To see how many actually made it someplace.
            
            // One counter for each killable type value from 0 to 6.
            int[] deathCount = new int[7];

            // Skips the begin clip and the last two entries. Index i is shifted back by the begin
            // slot to read killableTypes, which has no entry for the begin clip.
            int beginning = (beginClip != null && beginClip.Length > 0) ? 1 : 0;
            for(int i = 1 ; i < selectedPlayingList.Length - 2; i++)
            {
                if(selectedPlayingList[i] == null || selectedPlayingList[i].name == string.Empty) 
                {
                    nuller++;
                    continue;
                }
                deathCount[(int)targetMovie.killableTypes[i - beginning]]++; // Just to see who they killed the most...
            }

            // Now, find the most popular death.
            KillableCharType murderChar = KillableCharType.Rose;
            int score = 0;
            for(int i = 0 ; i < deathCount.Length; i++)
            {
                if(score < deathCount[i]) 
                {
                    score = deathCount[i];
                    murderChar = (KillableCharType)i;
                }
            }

            // Complete a movie score
            float murderCount = (float)deathCount[(int)murderChar]/ (float)(selectedPlayingList.Length - 2);
            
            if(nuller < 2 && murderCount > 0.8f)    // If you ended in one in a murder scene!
                rating = 2;
            else if(nuller < (selectedPlayingList.Length/4))
                rating = 1;

            return rating;
        }

        /// <summary>
        /// Main playback loop. Each frame it advances movTimer and starts a transition once the
        /// clip is within theatreTransitionSpeed of its length. It stops a finished clip, and when
        /// none is current it loads the next one, or blanks the screens on the final step. It then
        /// calls SetupQueue and advances curMovie. After the loop come the ending clip, the rating
        /// cheer and the closing dialogue.
        /// </summary>
        private System.Collections.IEnumerator _PlayTheatre() 
        {
            // Setup
            float movieLength = Mathf.Infinity;
            string curClipPath = string.Empty;
            float movTimer = 0f;
            System.Collections.IEnumerator transitionIEnu = null;

            // Blocks until the first playlist entry is loaded; SetupCurrentPlaylist has already
            // requested it.
            while(!_api.videoClipsManager.IsReady(GetTheatreNextClip(-1)))
                yield return new WaitForEndOfFrame();

            if(targetMovie != null) 
            {
                // curMovie starts at -1 and counts playlist steps; the loop ends once the step at
                // clipNumbers.Length has finished.
                while(curMovie <= targetMovie.clipNumbers.Length) 
                { 
                    movTimer += Time.deltaTime;

                    // Example: a 3-second clip with 1-second transitions enters this window once
                    // movTimer passes 2 seconds. Because transitionIEnu stays set, only one
                    // transition starts per clip.
                    if(movieLength - movTimer < theatreTransitionSpeed) 
                    {
                        if(transitionIEnu == null) 
                        {
                            // Setup the pre-transition phase.
                            // Ensure movie clip exists.
                            if(curClipPath != string.Empty && curMovie < targetMovie.transitions.Length && targetMovie.transitions[curMovie] != MovieTransitions.CUT) 
                            {
                                switch(targetMovie.transitions[curMovie]) 
                                {
                                    case MovieTransitions.FADE_BLACK:
                                        // For both fades the back screen shows a solid colour
                                        // while the front screen fades out over it.
                                        theatreBackScreen.texture = null;
                                        theatreBackScreen.color = Color.black;
                                        break;

                                    case MovieTransitions.FADE_WHITE:
                                        theatreBackScreen.texture = null;
                                        theatreBackScreen.color = Color.white;
                                        break;

                                    case MovieTransitions.CROSSFADE:
                                        // Finds the next video
                                        string nextClipPath = GetTheatreNextClip(curMovie);
                                        if(nextClipPath != string.Empty) 
                                        {
                                            // Waits until the next video's ready
                                            while(!_api.videoClipsManager.IsReady(nextClipPath))
                                                yield return new WaitForEndOfFrame();

                                            // Creates the crossfade transition by:
                                            theatreBackScreen.texture = theatreScreen.texture;       // Freezing a background frame to hide any movie transitional skipping
                                            _api.videoClipsManager.PlayVideoWithTime(nextClipPath, GetTheatreNextCutPosition(curMovie), nextClipPath == blankClipPath);
                                            theatreScreen.texture = _api.videoClipsManager.GetVideoTexture(nextClipPath);
                                            theatreBackScreen.color = Color.white;
                                            theatreScreen.color = new Color(255f,255f,255f, 0f);
                                            // movTimer restarts here while the next clip is
                                            // already playing, so the current clip's length-based
                                            // stop is pushed back by a full movieLength.
                                            movTimer = 0f;
                                        }
                                        else 
                                        {
                                            // No next clip: clear the back screen.
                                            theatreBackScreen.texture = null;
                                            theatreBackScreen.color = Color.clear;
                                        }
                                        break;
                                }
                                // Runs for every non-CUT transition, including a CROSSFADE that
                                // found no next clip.
                                transitionIEnu = _TheatreClipTransition(targetMovie.transitions[curMovie]);
                                StartCoroutine(transitionIEnu);
                            }
                        }
                    }

                    // Check if Video is done playing
                    if(curClipPath != string.Empty && curClipPath != null) 
                    {
                        // A clip ends when the video player stops or when the possibly capped
                        // movieLength runs out, whichever comes first.
                        if(!_api.videoClipsManager.IsPlaying(curClipPath) || movieLength - movTimer <= 0f) 
                        {
                            // If not the blank clip, stop the video
                            if(curClipPath != blankClipPath)
                                _api.videoClipsManager.StopVideoClip(curClipPath);
                            curClipPath = string.Empty;
                        }
                    }

                    if(curClipPath == string.Empty || curClipPath == null) 
                    {
                        // Final step: there is no clip to load, so the screens and music are
                        // cleared. curMovie then passes clipNumbers.Length and the loop exits.
                        if(curMovie == targetMovie.clipNumbers.Length) 
                        {
                            movTimer = 0f;
                            curClipPath = string.Empty;

                            // Start the EndingScene:
                            theatreScreen.color = Color.clear;
                            theatreBackScreen.color = Color.clear;
                            if(theatreAudio != null)
                                theatreAudio.Stop();
                        }
                        else 
                        {
                            // Loads slot curMovie + 1; a null slot yields blankClipPath and a
                            // position past the list yields an empty path.
                            curClipPath = GetTheatreNextClip(curMovie);
                            if(curClipPath != string.Empty && curClipPath != null) 
                            {
                                // Cancels any crossfades in progress:
                                if(transitionIEnu != null) 
                                {
                                    // Any transition still running from the previous clip is cut
                                    // short, so the newly loaded clip starts without it.
                                    StopCoroutine(transitionIEnu);
                                    transitionIEnu = null;
                                }

                                movTimer = 0f;
                                
                                // Waits until the next video's ready
                                while(!_api.videoClipsManager.IsReady(curClipPath))
                                    yield return new WaitForEndOfFrame();

                                    // The cut position from the saved movie sets where playback of
                                    // this clip begins; the last argument is true only for the
                                    // blank clip.
                                    _api.videoClipsManager.PlayVideoWithTime(curClipPath, GetTheatreNextCutPosition(curMovie), curClipPath == blankClipPath);

                                // If the start or the end, keep it at full video length.
                                if(curMovie == -1 || curMovie == targetMovie.clipNumbers.Length - 2)
                                    movieLength = _api.videoClipsManager.GetVideoDuration(curClipPath);
                                else 
                                    movieLength = Mathf.Min(clipMaxLength, _api.videoClipsManager.GetVideoDuration(curClipPath));

                                theatreScreen.texture = _api.videoClipsManager.GetVideoTexture(curClipPath);
                                theatreScreen.color = Color.white;
                            }
                        }

                        // SetupQueue runs on every step, loaded or not. It releases the clip that
                        // just finished and preloads the clip after next.
                        SetupQueue(curMovie);
                        curMovie++;
                    }
                    yield return new WaitForEndOfFrame();
                }

                // Play the ending
                float startTime = Time.time;
                _api.videoClipsManager.PlayVideoClip(endClip, false);
                theatreScreen.texture = _api.videoClipsManager.GetVideoTexture(endClip);
                movieLength = 5.5f;
                while(Time.time - startTime < movieLength)
                {
                    yield return new WaitForEndOfFrame();
                }
                // The screen fades to black over one second while the coroutine moves on.
                theatreScreen.CrossFadeColor(Color.black, 1f, false, false);
                
                // Transition into the OutroScene:
                if(theatreStopClip != null && theatreAudio != null)
                    theatreAudio.PlayOneShot(theatreStopClip);
                yield return new WaitForSeconds(3f);

                // The rating only chooses which cheer plays.
                int ratings = GenerateRatings();

                if(ratings == 2)
                {
                    if(theatreCheerGood != null && theatreAudio != null)
                        theatreAudio.PlayOneShot(theatreCheerGood);
                }
                else if (ratings == 1)
                {
                    if(theatreCheerOkay != null && theatreAudio != null)
                        theatreAudio.PlayOneShot(theatreCheerOkay);
                }
                else if(theatreCheerBad != null && theatreAudio != null)
                    theatreAudio.PlayOneShot(theatreCheerBad);

                yield return new WaitForSeconds(5f);
                _api.UI.eyelidsController.FadeInEyelids(0.25f);

                // Closing dialogue depends on burnedEndMovie in progress data.
                string[] storyEndList = _api.progressData.burnedEndMovie ? afterPlayDialogBurned : afterPlayDialogUnburned;
                _api.subtitles.PlayTargetAudio(storyEndList);
                // Waits half a second before polling, then until the subtitle player reports its
                // audio is done.
                yield return new WaitForSeconds(0.5f);
                while(!_api.subtitles.IsDonePlayingAudio)
                    yield return new WaitForEndOfFrame();
                
                if(theatreAudio && endRecordingClip)
                    theatreAudio.PlayOneShot(endRecordingClip);
                yield return new WaitForSeconds(1f);

                // Hands off to the cutscene base once the recording sound has had a second to
                // play.
                Done();
            }
        }

        /// <summary>
        /// Fades over theatreTransitionSpeed seconds using SmoothStep. CROSSFADE takes the back
        /// screen from its current alpha to 0 while the front screen gets the complement. The black
        /// and white fades drop the front alpha from 1 to 0, revealing the solid back colour. Final
        /// alphas are set after each loop so the last value is exact.
        /// </summary>
        private System.Collections.IEnumerator _TheatreClipTransition(MovieTransitions transition) 
        {
            theatreScreen.color = Color.white;
            // timer holds the end time. (Time.time + speed - timer) / speed rises from 0 to 1 over
            // the transition; halfway through with a speed of 1 it is 0.5.
            float timer = Time.time + theatreTransitionSpeed;           // Current time of the Nth second.
            Color frontColour = theatreScreen.color;
            Color backColour = theatreBackScreen.color;
            float initialA = backColour.a;

            switch(transition) 
            {
                case MovieTransitions.CROSSFADE:
                    while(timer >= Time.time) 
                    {
                        backColour.a = Mathf.SmoothStep(initialA, 0f, (Time.time + theatreTransitionSpeed - timer) / theatreTransitionSpeed);
                        theatreBackScreen.color = backColour;

                        frontColour.a = 1 - backColour.a;
                        theatreScreen.color = frontColour;
                        yield return null;
                    }
                    backColour.a = 0f;
                    theatreBackScreen.color = backColour;

                    frontColour.a = 1f;
                    theatreScreen.color = frontColour;
                    break;

                case MovieTransitions.FADE_BLACK:
                case MovieTransitions.FADE_WHITE:
                    while(timer >= Time.time) 
                    {
                        frontColour.a = Mathf.SmoothStep(1f, 0f, (Time.time + theatreTransitionSpeed - timer) / theatreTransitionSpeed);
                        theatreScreen.color = frontColour;
                        yield return null;
                    }
                    frontColour.a = 0f;
                    theatreScreen.color = frontColour;
                    break;

                default:
                    // CUT or any other value ends after one frame with no change.
                    yield return null;
                    break;
            }
        }

        /// <summary>
        /// Returns the path of slot curClip + 1: blankClipPath for a null slot, or an empty string
        /// when there is no playlist or the index is past the end. Passing -1 gives the first slot.
        /// </summary>
        private string GetTheatreNextClip(int curClip)
        {
            string path = string.Empty;

            if(selectedPlayingList != null && curClip + 1 < selectedPlayingList.Length)
            {
                if(selectedPlayingList[curClip+1] != null) 
                {
                    path = selectedPlayingList[curClip + 1].resourcePath;
                }
                else 
                {
                    path = blankClipPath;
                }
            }
            return path; 
        }

        /// <summary>
        /// Reads targetMovie.cutPositions at curClip + 1 with no begin-slot offset, and falls back
        /// to FRONT when there is no movie or the index is out of range.
        /// </summary>
        private MovieCutPositions GetTheatreNextCutPosition(int curClip)
        {
            if(targetMovie != null && curClip + 1 < targetMovie.cutPositions.Length) 
            {
                return targetMovie.cutPositions[curClip + 1];
            }
            return MovieCutPositions.FRONT;
        }

        /// <summary>
        /// For step curMovie, names the finished clip (slot curMovie), the current clip (curMovie +
        /// 1) and the upcoming clip (curMovie + 2). Null slots become blankClipPath, and indices
        /// outside the list stay empty.
        /// </summary>
        private void SetupQueue(int curMovie) 
        {
            string playingQueue = string.Empty;
            string currentClip = string.Empty;
            string upcomingClip = string.Empty;

            if(curMovie >= 0 && curMovie < selectedPlayingList.Length) 
            {
                if(selectedPlayingList[curMovie] != null) 
                {
                    playingQueue = selectedPlayingList[curMovie].resourcePath;
                } 
                else 
                {
                    playingQueue = blankClipPath;
                }
            }

            if(curMovie+1 < selectedPlayingList.Length) 
            {
                if(selectedPlayingList[curMovie + 1] != null) 
                {
                    currentClip = selectedPlayingList[curMovie + 1].resourcePath;
                }
                else 
                {
                    currentClip = blankClipPath;
                }
            }

            if(curMovie+2 < selectedPlayingList.Length) 
            {
                if(selectedPlayingList[curMovie + 2] != null) 
                {
                    upcomingClip = selectedPlayingList[curMovie + 2].resourcePath;
                }
                else 
                {
                    upcomingClip = blankClipPath;
                }
            }

            // The finished clip is released only when its path differs from the current clip's, so
            // two blank slots in a row keep the blank clip loaded.
            if(playingQueue != currentClip) 
                _api.videoClipsManager.CleanUp(playingQueue);
            
            // Case of first clip, preload the next clip because we won't be cleaning
            if(curMovie < 0 && currentClip != string.Empty && !_api.videoClipsManager.IsReady(currentClip)) 
                _api.videoClipsManager.VideoClipRequest(currentClip, false);

            // Check for proper initialization of future clips
            if(upcomingClip != string.Empty && upcomingClip != null && !_api.videoClipsManager.IsReady(upcomingClip)) 
                _api.videoClipsManager.VideoClipRequest(upcomingClip, false);
        }

        /// <summary>
        /// Lays out the playlist. Example: 5 saved clips with both a begin and an end clip give 7
        /// slots: 0 begin, 1 to 5 recordings, 6 end.
        /// </summary>
        private void SetupCurrentPlaylist() 
        {
            CleanupCurrentPlaylist();

            targetMovie = _api.progressData.currentMovieSave;
            if(targetMovie == null)
                return;

            int totalListLength = targetMovie.clipNumbers.Length;
            int beginning = (beginClip != null && beginClip.Length > 0) ? 1 : 0;
            int ending = (endClip != null && endClip.Length > 0) ? 1 : 0;

            selectedPlayingList = new Recording[totalListLength + beginning + ending];
            
            if(beginning > 0) 
            {
                Recording rec = new Recording();
                rec.resourcePath = beginClip;
                selectedPlayingList[0] = rec;
            }

            for(int i = 0; i < targetMovie.clipNumbers.Length; i++) 
            {
                // A null slot here is later played as blankClipPath, and GenerateRatings counts it
                // as empty.
                selectedPlayingList[i+beginning] = _api.charactersData.GetRecording(targetMovie.killableTypes[i], targetMovie.clipNumbers[i]);
            }

            if(ending > 0) 
            {
                Recording rec = new Recording();
                rec.resourcePath = endClip;
                selectedPlayingList[selectedPlayingList.Length - 1] = rec;
            }


            // Preloads the first two slots ahead of the first IsReady wait in _PlayTheatre; slot 1
            // falls back to blankClipPath when null.
            if(selectedPlayingList.Length > 0) 
            {
                _api.videoClipsManager.VideoClipRequest(GetTheatreNextClip(-1), false);
            }
            if(selectedPlayingList.Length > 1) 
            {
                if(selectedPlayingList[1] != null) 
                {
                    _api.videoClipsManager.VideoClipRequest(selectedPlayingList[1].resourcePath, false);
                }
                else 
                {
                    _api.videoClipsManager.VideoClipRequest(blankClipPath, false);
                }
            }
        }

        /// <summary>
        /// Acts only when a theatre camera exists. It destroys the camera, marks the skip, releases
        /// the blank and end clips, stops subtitles and plays the end-recording entry. It then
        /// stops both coroutines and hides the screens. Without a camera it only logs, so a second
        /// call after teardown does nothing else.
        /// </summary>
        private void CleanupTheatre() 
        {
            if(theatreCamera)
            {
                Debug.Log("Triggering Theatre Skipping");
                Destroy(theatreCamera.gameObject);
                hasSkipped = true;
            }
            else
            {
                Debug.Log("Triggering Theatre Skipping and did not do anything");
                return;
            }

            //Blank preloaded just in case
            _api.videoClipsManager.CleanUp(blankClipPath);
            _api.videoClipsManager.CleanUp(endClip);
            _api.subtitles.StopAllAudio();
            _api.subtitles.PlayTargetAudio("Endrecording");
            if(cutSceneRunner != null) 
            {
                StopCoroutine(cutSceneRunner);
                cutSceneRunner = null;
            }
            if(playMovieIEnu != null)
            {
                StopCoroutine(playMovieIEnu);
                playMovieIEnu = null;
            }

            if(theatreScreen != null)
                theatreScreen.color = Color.clear;

            if(theatreBackScreen != null)
                theatreBackScreen.color = Color.clear;
        }

        /// <summary>
        /// Releases the path of every non-null playlist slot plus the blank clip, then drops
        /// targetMovie. selectedPlayingList itself stays until SetupCurrentPlaylist replaces it.
        /// </summary>
        private void CleanupCurrentPlaylist() 
        {
            if(selectedPlayingList != null) 
            {
                for(int i = 0; i < selectedPlayingList.Length; i++) 
                {
                    if(selectedPlayingList[i] != null)
                        _api.videoClipsManager.CleanUp(selectedPlayingList[i].resourcePath);
                }
            }

            // Blank preloaded just in case
            _api.videoClipsManager.CleanUp(blankClipPath);

            if(targetMovie != null)
                targetMovie = null;
        }
        #endregion
    }
}

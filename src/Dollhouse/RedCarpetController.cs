/*
 * Plays a scripted intro cutscene as one chain of coroutines. Setup hides the title canvas groups
 * and starts IntroSequence. IntroSequence picks its opening cards from the saved progress
 * (curLevel and burnedEndMovie), runs the tape intro only at level 0 or below, then runs the car
 * ride, the quote card and the red carpet walk before calling CleanUp and Done. Each stage waits
 * on real time through WaitForSeconds or per-frame loops over Time.time, and some stages start
 * side coroutines (job cards, image and text fades, scream fade) that run alongside them. State
 * shared across stages is the cutSceneRunner enumerator that CleanUp stops, the skip flag that
 * Names and TapeIntro poll through HasSkipped, and jobListPaused, which CarRide sets and RedCarpet
 * clears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dollhouse
{
    /// <summary>
    /// Builds on the CutsceneController base, whose Setup, Done, OnSkip, cutSceneRunner, hasSkipped
    /// and _api members it uses; nothing plays until Setup is called.
    /// </summary>
    public class RedCarpetController : CutsceneController
    {
        [SerializeField]
        private bool debug;
        [SerializeField]
        private CanvasGroup jobCardsUI;
        [SerializeField]
        private Text jobTitle;
        [SerializeField]
        private Text personnelName;
        [SerializeField]
        private Image presentedImage;
        /// <summary>
        /// Each entry becomes one job card: its jobTitle and name are written to the two Text
        /// fields, then jobCardsUI fades in, holds and fades out.
        /// </summary>
        [SerializeField]
        [Header("Job Cards Settings")]
        private List<JobPost> jobs = new List<JobPost>();
        /// <summary>
        /// Delay before the first card, counted from when Names starts, which is right after the
        /// car-ride camera is enabled.
        /// </summary>
        [SerializeField]
        private float waitForNameStartDuration = 2.0f;
        /// <summary>
        /// Hold time of each visible card; CarRide also waits this long after its ride loop ends
        /// before the eyelid fade-in.
        /// </summary>
        [SerializeField]
        private float jobDisplayDuration = 2.0f;
        [SerializeField]
        private float jobHiddenDuration = 1.0f;

        /// <summary>
        /// pauseBeforeFade, fadeSpeed and showDuration drive _PresentedFadeEffect; fadeSpeed is
        /// also the fade length in seconds of _DirectedFadeEffect.
        /// </summary>
        [Header("Fade Effect")]
        [SerializeField]
        private float pauseBeforeFade = 1.0f;
        [SerializeField]
        private float fadeSpeed = 1.0f;
        [SerializeField]
        private float showDuration = 10.0f;

        [SerializeField]
        [Header("Tape Intro Configs:")]
        private AudioSource tapeAudioSource;
        [SerializeField]
        private AudioClip tapeOpeningClip;
        [SerializeField]
        private AudioClip tapeOnClip;
        /// <summary>
        /// Subtitle audio names played as one sequence when the tape camera's glide begins.
        /// </summary>
        [SerializeField]
        private List<string> introDialogues;
        [SerializeField]
        private Camera tapeIntroCam;
        [SerializeField]
        private Transform tapeIntroEndPosition;
        [SerializeField]
        private AudioClip whooshClip;

        /// <summary>
        /// Length of the tape camera's glide to tapeIntroEndPosition; the earlier wait before
        /// tapeOnClip is a fixed 14 s and does not read this value.
        /// </summary>
        [SerializeField]
        private float tapeIntroPlayTime = 14.0f;
        [SerializeField]
        private float tapeIntroWhooshDuration = 3.0f;
        [SerializeField]
        private float inBlackDuration = 3.0f;

        /// <summary>
        /// carRideCam starts disabled with its AudioListener off (see Start); CarRide enables the
        /// listener first and the camera only after inBlackDuration, so ride audio is heard while
        /// the image is still off.
        /// </summary>
        [Header("Car Ride Settings")]

        [SerializeField]
        private Camera carRideCam;
        [SerializeField]
        private AudioSource carRideMusicSource;
        [SerializeField]
        private AudioClip carRideDoorOpenClip;
        [SerializeField]
        private AudioClip carRideDoorCloseClip;
        /// <summary>
        /// Each entry plays once, when ride time passes its timeToPlay; the hasPlayed flag is
        /// stored on the list entry itself and stays set afterwards.
        /// </summary>
        [SerializeField]
        private List<CutSceneDialogueData> rideDialogues;
        [SerializeField]
        private WindowMoviesProjector projector;

        [Header("Quote")]
        [SerializeField]
        private CanvasGroup quoteGroup;
        [SerializeField]
        private CanvasGroup year1995CanvasGroup;
        [SerializeField]
        private CanvasGroup year2005CanvasGroup;
        [SerializeField]
        private CanvasGroup enjoyCanvasGroup;
        [SerializeField]
        private CanvasGroup quoteCanvasGroup;
        [SerializeField]
        private CanvasGroup trueStoryCanvasGroup;
        [SerializeField]
        private CanvasGroup aStoryCanvasGroup;
        /// <summary>
        /// Hold time of the quote card between its 2 s fade-in and 2 s fade-out.
        /// </summary>
        [SerializeField]
        private float showQuoteTime;

        /// <summary>
        /// Length of the ride loop; the character swap at 4 s of ride time can only happen when
        /// this is longer than 4.
        /// </summary>
        [SerializeField]
        private float carRideDuration = 4.0f;

        [Header("Red Carpet Settings")]
        [SerializeField]
        private GameObject redCarpetPerspective;
        [SerializeField]
        private Transform emilyModel;
        [SerializeField]
        private Transform fireworksContainers;
        /// <summary>
        /// walkDialogues is the default walk list; momDialogues replaces it above level 10 when
        /// burnedEndMovie is set.
        /// </summary>
        [SerializeField]
        private List<CutSceneDialogueData> walkDialogues;
        [SerializeField]
        private List<CutSceneDialogueData> momDialogues;
        [SerializeField]
        private AudioSource screamSource;
        /// <summary>
        /// Length of the walk loop in RedCarpet, during which the chosen dialogue list is timed.
        /// </summary>
        [SerializeField]
        private float totalWalkTime = 20.0f;

        [Header("Intro End Title Settings")]

        [SerializeField]
        private Camera titleCam;
        [SerializeField]
        private Image titleImage;
        /// <summary>
        /// Read only by ShowEnjoy as its hold time; the title image in RedCarpet holds for a fixed
        /// 3 s instead.
        /// </summary>
        [SerializeField]
        private float displayTitleCardDuration = 4.0f;
        /// <summary>
        /// Used only for the title image's fade-out; its fade-in is a fixed 5 s.
        /// </summary>
        [SerializeField]
        private float titleCardAnimationDuration = 0.5f;
        [SerializeField]
        private Text directedByText;

        /// <summary>
        /// Objects for the car ride above level 10; the SkinMeshFaderController instances are faded
        /// with Show and Hide durations and deactivated once a hide has had time to finish.
        /// </summary>
        [Header("Epilogue Car Ride Settings")]
        [SerializeField]
        private Transform altCameraTransform;
        [SerializeField]
        private Transform emilyModelInstance;
        [SerializeField]
        private SkinMeshFaderController marieModelInstance;
        [SerializeField]
        private SkinMeshFaderController epilogueEmilyInstance;
        [SerializeField]
        private SkinMeshFaderController epilogueReveraInstace;
        [SerializeField]
        private SkinMeshFaderController epilogueFaithLeftInstance;
        [SerializeField]
        private SkinMeshFaderController epilogueFaithRightInstance;
        [SerializeField]
        private List<EpiloguePaintingController> paintings;

        /// <summary>
        /// Walk-scene objects used when curLevel is 10 or more; which model is activated depends on
        /// burnedEndMovie.
        /// </summary>
        [Header("Epilogue Red Carpet Settings")]
        [SerializeField]
        private Transform epilogueRedCarpetPrespective;
        [SerializeField]
        private Transform epilogueRedCarpetEmilyModelInstance;
        [SerializeField]
        private Transform epilogueRedCarpetReveraModelInstance;

        /// <summary>
        /// Only prepares state; the sequence itself begins in Setup. Subscribing CleanUp to OnSkip
        /// makes a skip stop the runner and audio, and disabling the ride camera and its listener
        /// keeps both off until CarRide turns them on.
        /// </summary>
        private IEnumerator Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            OnSkip += CleanUp;
            carRideCam.enabled = false;
            carRideCam.GetComponent<AudioListener>().enabled = false;
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// Called on skip through OnSkip and also at the normal end of IntroSequence. It stops
        /// music and subtitle audio, stops the stored runner, sets hasSkipped and hides the tape,
        /// ride and epilogue objects.
        /// </summary>
        public void CleanUp()
        {
            if (carRideMusicSource.isPlaying)
                carRideMusicSource.Stop();

            _api.subtitles.StopAllAudio();
            // The runner is nulled after stopping so a later call does not try to stop it again.
            if (cutSceneRunner != null)
            {
                StopCoroutine(cutSceneRunner);
                cutSceneRunner = null;
            }
            // Set on both the skip path and the normal end, so after the cutscene finishes the
            // flag reads as skipped either way.
            hasSkipped = true;

            tapeIntroCam.gameObject.SetActive(false);
            carRideCam.gameObject.SetActive(false);
            // Epilogue objects may be unassigned, so each is tested with Unity's implicit bool
            // before being hidden.
            if (epilogueRedCarpetPrespective)
                epilogueRedCarpetPrespective.gameObject.SetActive(false);
            if (epilogueRedCarpetReveraModelInstance)
                epilogueRedCarpetReveraModelInstance.gameObject.SetActive(false);
            if (epilogueRedCarpetEmilyModelInstance)
                epilogueRedCarpetEmilyModelInstance.gameObject.SetActive(false);
            quoteGroup.alpha = 0f;
        }

        /// <summary>
        /// All title canvas groups start invisible and non-interactive so each stage can fade its
        /// own group up from alpha 0; unassigned groups are skipped.
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            if (quoteGroup != null)
            {
                quoteGroup.alpha = 0f;
                quoteGroup.interactable = false;
                quoteGroup.blocksRaycasts = false;
            }
            if (year1995CanvasGroup != null)
            {
                year1995CanvasGroup.alpha = 0f;
                year1995CanvasGroup.interactable = false;
                year1995CanvasGroup.blocksRaycasts = false;
            }
            if (year2005CanvasGroup != null)
            {
                year2005CanvasGroup.alpha = 0f;
                year2005CanvasGroup.interactable = false;
                year2005CanvasGroup.blocksRaycasts = false;
            }
            if (enjoyCanvasGroup != null)
            {
                enjoyCanvasGroup.alpha = 0f;
                enjoyCanvasGroup.interactable = false;
                enjoyCanvasGroup.blocksRaycasts = false;
            }
            if (quoteCanvasGroup != null)
            {
                quoteCanvasGroup.alpha = 0f;
                quoteCanvasGroup.interactable = false;
                quoteCanvasGroup.blocksRaycasts = false;
            }
            if (trueStoryCanvasGroup != null)
            {
                trueStoryCanvasGroup.alpha = 0f;
                trueStoryCanvasGroup.interactable = false;
                trueStoryCanvasGroup.blocksRaycasts = false;
            }
            if (aStoryCanvasGroup != null)
            {
                aStoryCanvasGroup.alpha = 0f;
                aStoryCanvasGroup.interactable = false;
                aStoryCanvasGroup.blocksRaycasts = false;
            }
            // Stored in cutSceneRunner so CleanUp can stop the chain together with the stage it is
            // yielding on; coroutines started separately with StartCoroutine are not stopped by
            // that.
            cutSceneRunner = IntroSequence();
            StartCoroutine(cutSceneRunner);
        }

        /// <summary>
        /// Chooses the opening by progress: above level 0, one card picked by burnedEndMovie;
        /// otherwise the year card and then the tape intro, which itself ends with the true-story
        /// card. Every path then runs the car ride, quote and red carpet in that order. Example:
        /// curLevel 3 with burnedEndMovie false shows ShowAStory and goes straight to CarRide.
        /// </summary>
        IEnumerator IntroSequence()
        {
            _api.UI.eyelidsController.FadeOutEyelids(0.10f);
            if (_api.progressData.curLevel > 0)
            {
                if (_api.progressData.burnedEndMovie)
                {
                    yield return ShowTrueStory();

                }
                else
                {
                    yield return ShowAStory();

                }
            }
            else
            {
                yield return ShowYear1955();
                yield return TapeIntro();
            }
            
            yield return CarRide();
            yield return ShowQuote();

            // The door-close clip sits between the quote card and the walk scene; ShowQuote plays
            // the door-open clip as its card fades. Either plays only if the source and the clip
            // are assigned.
            if (carRideMusicSource && carRideDoorCloseClip)
                carRideMusicSource.PlayOneShot(carRideDoorCloseClip);

            yield return RedCarpet();

            // CleanUp runs before Done, so the normal path hides the cameras and epilogue objects
            // and stops audio just as a skip does.
            CleanUp();
            Done();
            cutSceneRunner = null;
        }

        /// <summary>
        /// Side coroutine started by CarRide below level 10; it cycles the job cards and checks
        /// HasSkipped after each wait so a skip ends it within one step. Each card takes 0.5 s in,
        /// jobDisplayDuration held, 0.5 s out and jobHiddenDuration hidden: with the defaults that
        /// is 4 s per card, so five jobs need 20 s after the 2 s start delay.
        /// </summary>
        IEnumerator Names()
        {
            yield return new WaitForSeconds(waitForNameStartDuration);
            foreach (JobPost job in jobs)
            {
                if (HasSkipped)
                    break;

                jobTitle.text = job.jobTitle;
                personnelName.text = job.name;

                yield return AnimateTitles(jobCardsUI, 1f, 0.5f);

                yield return new WaitForSeconds(jobDisplayDuration);

                if (HasSkipped)
                    break;

                yield return AnimateTitles(jobCardsUI, 0f, 0.5f);

                yield return new WaitForSeconds(jobHiddenDuration);

                if (HasSkipped)
                    break;

                // While jobListPaused is set, the next card is delayed by one extra frame.
                if (jobListPaused)
                    yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Set by CarRide once its ride loop ends and cleared by RedCarpet 1.5 s into the walk
        /// scene; Names reads it between cards.
        /// </summary>
        private bool jobListPaused = false;

        /// <summary>
        /// quoteGroup is raised to 1 for the card's lifetime and dropped back to 0 at the end. The
        /// eyelid fade-in starts just before the card's 2 s fade-out, so the two run together.
        /// Total length is 1 + 2 + 2 + 2 = 7 s.
        /// </summary>
        IEnumerator ShowYear1955()
        {
            quoteGroup.alpha = 1;
            yield return new WaitForSeconds(1f);
            yield return AnimateTitles(year1995CanvasGroup, 1f, 2f);
            yield return new WaitForSeconds(2f);
            _api.UI.eyelidsController.FadeInEyelids(0.25f);
            yield return AnimateTitles(year1995CanvasGroup, 0f, 2f);

            quoteGroup.alpha = 0;
        }

        /// <summary>
        /// Same pattern as the year card and closes the walk scene from level 10 up; with the
        /// default displayTitleCardDuration of 4 it lasts 1 + 2 + 4 + 2 = 9 s.
        /// </summary>
        IEnumerator ShowEnjoy()
        {
            quoteGroup.alpha = 1;
            yield return new WaitForSeconds(1f);
            yield return AnimateTitles(enjoyCanvasGroup, 1f, 2f);
            yield return new WaitForSeconds(displayTitleCardDuration);
            yield return AnimateTitles(enjoyCanvasGroup, 0f, 2f);

            quoteGroup.alpha = 0;
        }

        /// <summary>
        /// Unlike the other cards there is no 1 s lead-in, and the door-open clip starts together
        /// with the fade-out.
        /// </summary>
        IEnumerator ShowQuote()
        {
            quoteGroup.alpha = 1;
            yield return AnimateTitles(quoteCanvasGroup, 1f, 2f);
            yield return new WaitForSeconds(showQuoteTime);
            if (carRideMusicSource && carRideDoorOpenClip)
                carRideMusicSource.PlayOneShot(carRideDoorOpenClip);
            yield return AnimateTitles(quoteCanvasGroup, 0f, 2f);

            quoteGroup.alpha = 0;
        }

        /// <summary>
        /// Lerping alpha toward 2 over 0.5 s makes the value pass 1 after 0.25 s, so the card turns
        /// opaque in half the fade time; the fade-out then starts from whatever alpha the group
        /// holds. Reached from IntroSequence above level 0 and from the end of TapeIntro.
        /// </summary>
        IEnumerator ShowTrueStory()
        {
            quoteGroup.alpha = 1;
            yield return new WaitForSeconds(1f);

            yield return AnimateTitles(trueStoryCanvasGroup, 2f, 0.5f);
            yield return new WaitForSeconds(4f);
            yield return AnimateTitles(trueStoryCanvasGroup, 0f, 0.5f);

            quoteGroup.alpha = 0;
        }

        /// <summary>
        /// No lead-in wait: 0.5 s fade-in, 4 s hold and 0.5 s fade-out, 5 s in total.
        /// </summary>
        IEnumerator ShowAStory()
        {
            quoteGroup.alpha = 1;

            yield return AnimateTitles(aStoryCanvasGroup, 1f, 0.5f);
            yield return new WaitForSeconds(4f);
            yield return AnimateTitles(aStoryCanvasGroup, 0f, 0.5f);

            quoteGroup.alpha = 0;
        }

        /// <summary>
        /// Level-0 opening. It activates the tape camera, plays the opening clip, waits a fixed 14
        /// s for tapeOnClip and 2 s more, then glides the camera to tapeIntroEndPosition over
        /// tapeIntroPlayTime while the intro dialogue plays and the presented image fades on its
        /// own coroutine. After the glide it plays the whoosh, waits, shows the true-story card and
        /// only then deactivates the tape camera.
        /// </summary>
        IEnumerator TapeIntro()
        {
            tapeIntroCam.gameObject.SetActive(true);

            if (tapeAudioSource && tapeOpeningClip)
                tapeAudioSource.PlayOneShot(tapeOpeningClip);

            yield return new WaitForSeconds(14f);

            tapeAudioSource.PlayOneShot(tapeOnClip);

            yield return new WaitForSeconds(2f);

            _api.UI.eyelidsController.FadeOutEyelids(0.25f);

            if (introDialogues != null && introDialogues.Count > 0)
                _api.subtitles.PlayTargetAudio(introDialogues.ToArray());
            
            // Start and end positions are captured once, so the camera moves linearly in time:
            // with tapeIntroPlayTime 14, the camera sits halfway after 7 s.
            float curTimer = Time.time;
            Vector3 startCamPos = tapeIntroCam.transform.position;
            Vector3 endCamPos = tapeIntroEndPosition.position;

            if (presentedImage != null)
            {
                presentedImage.color = Color.clear;
                // Runs in parallel; the glide loop below does not wait for it.
                StartCoroutine(_PresentedFadeEffect());
            }

            // HasSkipped lets the glide end before tapeIntroPlayTime has passed.
            while (Time.time - curTimer <= tapeIntroPlayTime && !HasSkipped)
            {
                float progress = (Time.time - curTimer) / tapeIntroPlayTime;
                Vector3 curVal = Vector3.Lerp(startCamPos, endCamPos, progress);

                tapeIntroCam.transform.position = curVal;
                yield return new WaitForEndOfFrame();

            }

            // The tape audio is stopped before the whoosh, so the whoosh plays alone on the same
            // source.
            _api.UI.eyelidsController.FadeInEyelids(0.10f);

            if (tapeAudioSource != null)
            {
                tapeAudioSource.Stop();
            }

            if (whooshClip != null)
            {
                tapeAudioSource.PlayOneShot(whooshClip);
            }

            yield return new WaitForSeconds(tapeIntroWhooshDuration);
            yield return ShowTrueStory();

            tapeIntroCam.gameObject.SetActive(false);


            yield break;
        }

        /// <summary>
        /// Sets up the ride by level. Above 10 it swaps in the epilogue models, sets up the
        /// paintings and picks a projector clip and camera pose by burnedEndMovie; otherwise it
        /// plays the start clip with all epilogue extras off. It then waits with the camera off,
        /// enables audio before the camera and runs a timed loop that fires ride dialogue and, from
        /// level 10 up, swaps characters at 4 s and deactivates the faded ones about 1.1 s later.
        /// </summary>
        IEnumerator CarRide()
        {
            if (_api.progressData.curLevel > 10)
            {
                emilyModelInstance.gameObject.SetActive(false);
                epilogueEmilyInstance.gameObject.SetActive(true);
                foreach (EpiloguePaintingController pc in paintings)
                {
                    pc.Setup(_api.progressData.burnedEndMovie, _api.progressData.lastVanquished);
                }
                if (_api.progressData.burnedEndMovie)
                {
                    
                    projector.StartProjection(WindowMoviesProjectionType.LeftClip);
                    carRideCam.transform.position = altCameraTransform.position;
                    carRideCam.transform.rotation = altCameraTransform.rotation;
                    // These two are hidden with zero duration instead of deactivated, because the
                    // swap later in the ride shows them.
                    epilogueFaithLeftInstance.Hide(0f);
                    epilogueReveraInstace.Hide(0f);
                    epilogueFaithRightInstance.gameObject.SetActive(false);
                }
                else
                {
                    projector.StartProjection(WindowMoviesProjectionType.RightClip);
                    epilogueFaithLeftInstance.gameObject.SetActive(false);
                    epilogueReveraInstace.gameObject.SetActive(false);
                    // Faith-right likewise stays active but hidden, since the non-burned swap
                    // shows it.
                    epilogueFaithRightInstance.Hide(0f);
                }
            }
            else
            {
                projector.StartProjection(WindowMoviesProjectionType.StartClip);
                epilogueReveraInstace.gameObject.SetActive(false);
                epilogueFaithLeftInstance.gameObject.SetActive(false);
                epilogueFaithRightInstance.gameObject.SetActive(false);
            }
            
            yield return new WaitForSeconds(1.0f);

            if (carRideMusicSource != null && carRideMusicSource.clip != null)
            {
                carRideMusicSource.Play();
            }
            
            // Enabling the listener before the camera lets ride music be heard during the
            // inBlackDuration wait.
            carRideCam.GetComponent<AudioListener>().enabled = true;

            yield return new WaitForSeconds(inBlackDuration);

            carRideCam.enabled = true;

            _api.UI.eyelidsController.FadeOutEyelids(1f);
            // Job cards run only below level 10.
            if (_api.progressData.curLevel < 10)
            {
                StartCoroutine(Names());
            }

            // Starting replacedModel as true below level 10 disables the swap there, so the swap
            // runs only from level 10 upward.
            bool replacedModel = _api.progressData.curLevel < 10;
            float charTransformTime = 4f;
            float rideStartTime = Time.time;
            float modelReplaceTime = 0f;
            bool removedModel = false;
            while (Time.time - rideStartTime < carRideDuration)
            {
                foreach (CutSceneDialogueData data in rideDialogues)
                {
                    if (data.hasPlayed == false && Time.time - rideStartTime > data.timeToPlay)
                    {
                        data.hasPlayed = true;
                        _api.subtitles.PlayTargetAudio(data.name);
                    }
                }

                // Fires once, on the first frame past 4 s of ride time; the 1 s hides and 1.5 s
                // shows overlap, so old and new models cross-fade.
                if (Time.time - rideStartTime > charTransformTime && replacedModel == false)
                {
                    replacedModel = true;
                    modelReplaceTime = Time.time;
                    if (_api.progressData.burnedEndMovie)
                    {
                        epilogueEmilyInstance.Hide(1f);
                        epilogueFaithLeftInstance.Show(1.5f);
                        marieModelInstance.Hide(1f);
                        epilogueReveraInstace.Show(1.5f);
                    }
                    else
                    {
                        marieModelInstance.Hide(1f);
                        epilogueFaithRightInstance.Show(1.5f);
                    }
                }

                // Runs once, only above level 10, on the first frame more than 1.1 s after the
                // swap, which is just after the 1 s hides end; it deactivates the faded models
                // that are still active.
                if (_api.progressData.curLevel > 10 && replacedModel && Time.time - modelReplaceTime > 1.1f && removedModel == false)
                {
                    removedModel = true;
                    if (_api.progressData.burnedEndMovie)
                    {
                        if (epilogueEmilyInstance.gameObject.activeSelf == true)
                        {
                            epilogueEmilyInstance.gameObject.SetActive(false);
                        }

                        if (marieModelInstance.gameObject.activeSelf == true)
                        {
                            marieModelInstance.gameObject.SetActive(false);
                        }
                    }
                    else if (marieModelInstance.gameObject.activeSelf == true)
                    {
                        marieModelInstance.gameObject.SetActive(false);
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            // Pauses the card list between scenes; RedCarpet clears it.
            jobListPaused = true;

            // The 0.35 s wait lets the 0.25 s eyelid fade finish before the projector stops.
            yield return new WaitForSeconds(jobDisplayDuration);

            _api.UI.eyelidsController.FadeInEyelids(0.25f);
            yield return new WaitForSeconds(0.35f);


            if (projector != null)
                projector.StopProjection();
        }

        /// <summary>
        /// Moves a CanvasGroup's alpha from its current value to targetVal over fadeDuration
        /// seconds, once per frame, then snaps to targetVal so the end value is exact however the
        /// last frame landed. With useDouble the lerped value is squared: going from 0 to 1, alpha
        /// at half time is 0.25 instead of 0.5. A fadeDuration of 0 or less skips the loop and sets
        /// targetVal at once.
        /// </summary>
        IEnumerator AnimateTitles(CanvasGroup group, float targetVal, float fadeDuration = 0.5f, bool useDouble = false)
        {
            float startTime = Time.time;
            float startVal = group.alpha;
            while (Time.time - startTime < fadeDuration)
            {
                float progress = (Time.time - startTime) / fadeDuration;

                float curVal = Mathf.Lerp(startVal, targetVal, progress);

                if (useDouble == true)
                {
                    group.alpha = curVal * curVal;
                }
                else
                {
                    group.alpha = curVal;
                }

                yield return new WaitForEndOfFrame();
			}

            group.alpha = targetVal;
        }

        /// <summary>
        /// Image version of the same fade: it copies the colour once and changes only alpha, so the
        /// RGB stays as it was at the start of the fade.
        /// </summary>
        IEnumerator AnimateTitles(Image image, float targetVal, float fadeDuration = 0.5f, bool useDouble = false)
        {
            float startTime = Time.time;
            float starVal = image.color.a;
            Color color = image.color;
            while (Time.time - startTime < fadeDuration)
            {
                float progress = (Time.time - startTime) / fadeDuration;

                float curVal = Mathf.Lerp(starVal, targetVal, progress);

                if (useDouble == true)
                {
                    color.a = curVal * curVal;
                }
                else
                {
                    color.a = curVal;
				}

                image.color = color;

                yield return new WaitForEndOfFrame();
            }

            color.a = targetVal;
            image.color = color;
        }

        /// <summary>
        /// Switches from the ride to the walk scene, choosing crowd, perspective and model objects
        /// by curLevel and burnedEndMovie, then plays timed walk dialogue for totalWalkTime. Below
        /// level 10 it follows with a scream, the title camera, title image, directed-by text and a
        /// closing voice sequence; from level 10 up it ends with ShowEnjoy.
        /// </summary>
        IEnumerator RedCarpet()
        {
            RenderSettings.fogDensity = 0.003f;

            carRideCam.enabled = false;

            carRideCam.GetComponent<AudioListener>().enabled = false;

            // Crowds are gathered from this object's children; when burnedEndMovie is set they are
            // deactivated instead of flashing.
            CrowdPlacementController[] crowds = GetComponentsInChildren<CrowdPlacementController>();
            foreach (CrowdPlacementController crowd in crowds)
            {
                if (_api.progressData.burnedEndMovie)
                {
                    crowd.gameObject.SetActive(false);
                }
                else
                {
                    crowd.StartFlashing();
                }
            }

            ImageEffectsController imgCon = null;
            if (_api.progressData.curLevel < 10)
            {
                if (redCarpetPerspective != null)
                {
                    redCarpetPerspective.SetActive(true);
                }
                if (emilyModel != null)
                {
                    emilyModel.gameObject.SetActive(true);
                }
            }
            else
            {
                if (epilogueRedCarpetPrespective != null)
                {
                    epilogueRedCarpetPrespective.gameObject.SetActive(true);
                }
                if (_api.progressData.burnedEndMovie)
                {
                    if (epilogueRedCarpetReveraModelInstance)
                    {
                        epilogueRedCarpetReveraModelInstance.gameObject.SetActive(true);
                    }
                    if (fireworksContainers)
                    {
                        fireworksContainers.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (epilogueRedCarpetEmilyModelInstance)
                    {
                        epilogueRedCarpetEmilyModelInstance.gameObject.SetActive(true);
                    }
                }
            }

            _api.UI.eyelidsController.FadeOutEyelids(1f);

            yield return new WaitForSeconds(1.5f);

            // Clears the pause set at the end of CarRide, 1.5 s after this scene's eyelid fade
            // starts.
            jobListPaused = false;

            List<CutSceneDialogueData> dialogueList = walkDialogues;

            // Above level 10 the dialogue list depends on burnedEndMovie: either momDialogues
            // replaces the walk list, or the audio name of the last walk entry is replaced, which
            // needs walkDialogues to hold at least one entry.
            if (_api.progressData.curLevel > 10)
            {
                if (_api.progressData.burnedEndMovie)
                {
                    // The 16 s LUT fade runs only when the Revera instance is assigned and the
                    // epilogue perspective has an ImageEffectsController among its children.
                    if (epilogueRedCarpetReveraModelInstance != null)
                    {
                        imgCon = epilogueRedCarpetPrespective.GetComponentInChildren<ImageEffectsController>();
                        if (imgCon != null)
                        {
                            imgCon.FadeOutLut(16f);
                        }
                    }
                    dialogueList = momDialogues;
                }
                else
                {
                    walkDialogues[walkDialogues.Count - 1].name = "Iwonderwhatsinside";
                }
            }

            // Same once-per-entry timing as the ride loop, measured from the start of the walk.
            float rideStartTime = Time.time;
            while (Time.time - rideStartTime < totalWalkTime)
            {
                foreach (CutSceneDialogueData data in dialogueList)
                {
                    if (data.hasPlayed == false && Time.time - rideStartTime > data.timeToPlay)
                    {
                        data.hasPlayed = true;
                        _api.subtitles.PlayTargetAudio(data.name);
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            // Below level 10 the scream starts as the eyelids are cleared at once and the walk
            // scene gives way to the title camera; DampenScreams then fades the scream over 4 s
            // while the titles run.
            if (_api.progressData.curLevel < 10)
            {
                if (screamSource != null && screamSource.clip != null)
                {
                    screamSource.Play();
                }

                _api.UI.eyelidsController.KillInstant();

                foreach (CrowdPlacementController crowd in crowds)
                {
                    crowd.StopFlashing();
                }

                if (redCarpetPerspective != null)
                {
                    redCarpetPerspective.SetActive(false);
                }

                RenderSettings.fog = true;

                if (titleCam != null)
                {
                    titleCam.gameObject.SetActive(true);
                }

                yield return new WaitForSeconds(0.5f);

                _api.UI.eyelidsController.FadeOutEyelids(0.05f);

                StartCoroutine(DampenScreams(4f));

                yield return new WaitForSeconds(1f);

                if (titleImage != null)
                {

                    // Squared fade over 5 s: alpha is 0.25 after 2.5 s and 1 at 5 s, then the
                    // image holds 3 s and fades out over titleCardAnimationDuration.
                    yield return AnimateTitles(titleImage, 1f, 5f, true);

                    yield return new WaitForSeconds(3f);

                    yield return AnimateTitles(titleImage, 0f, titleCardAnimationDuration);

                    yield return new WaitForSeconds(1f);
                }

                if (directedByText != null)
                {
                    yield return _DirectedFadeEffect();

                }
                _api.UI.eyelidsController.FadeInEyelids(0.5f);

                yield return new WaitForSeconds(0.3f);

                // Three subtitle entries played in sequence. IsDonePlayingEffect is polled only
                // after a fixed 6 s, so this wait lasts at least 6 s and longer while playback
                // continues.
                string[] thanksForSharing = new string[] { "Emily_Ifoundawayout", "silence1s", "Emily_donttrustrose" };
                _api.subtitles.PlayTargetAudio(thanksForSharing);
                yield return new WaitForSeconds(6f);
                while (_api.subtitles.IsDonePlayingEffect == false)
                {
                    yield return new WaitForEndOfFrame();
                }
                yield return new WaitForSeconds(1f);

                if (titleCam != null)
                {
                    titleCam.gameObject.SetActive(false);
                }
            }
            else
            {
                // StopFlashing is skipped when burnedEndMovie is set, since those crowds were
                // deactivated at the start of the scene.
                foreach (CrowdPlacementController crowd in crowds)
                {
                    if (!_api.progressData.burnedEndMovie)
                    {
                        crowd.StopFlashing();
                    }
                }
                _api.UI.eyelidsController.FadeOutEyelids(1f);
                yield return new WaitForSeconds(1f);
                yield return ShowEnjoy();
            }
        }

        /// <summary>
        /// Sets screamSource volume each frame from Mathfx.Sinerp between 1 and 0 at the elapsed
        /// fraction of fadeDuration, then forces 0 so it ends silent even if the last frame fell
        /// short. It starts from 1 whatever the source's earlier volume was.
        /// </summary>
        IEnumerator DampenScreams(float fadeDuration = 3f)
        {
            float startTime = Time.time;
            while (Time.time - startTime < fadeDuration)
            {
                float progress = (Time.time - startTime) / fadeDuration;
                float curVal = Mathfx.Sinerp(1f, 0f, progress);
                screamSource.volume = curVal;
                yield return new WaitForEndOfFrame();
            }

            screamSource.volume = 0f;
        }

        /// <summary>
        /// After pauseBeforeFade, fades presentedImage in from transparent white with SmoothStep
        /// over fadeSpeed seconds, holds for showDuration and fades out the same way, snapping
        /// alpha to 1 and then 0 after each loop. The colour is plain white throughout, replacing
        /// the image's own tint.
        /// </summary>
        IEnumerator _PresentedFadeEffect()
        {
            yield return new WaitForSeconds(pauseBeforeFade);

            float timer = Time.time + fadeSpeed;

            Color tc = Color.white;
            tc.a = 0f;

            while (timer >= Time.time)
            {
                // timer holds the end time, so (Time.time + fadeSpeed - timer) / fadeSpeed is the
                // elapsed fraction. With fadeSpeed 1, 0.5 s in gives 0.5, which SmoothStep keeps
                // at 0.5, while 0.25 s in gives about 0.16.
                tc.a = Mathf.SmoothStep(0f, 1f, (Time.time + fadeSpeed - timer) / fadeSpeed);
                presentedImage.color = tc;
                yield return null;
            }

            tc.a = 1f;
            presentedImage.color = tc;

            yield return new WaitForSeconds(showDuration);

            timer = Time.time + fadeSpeed;

            while (timer >= Time.time)
            {
                tc.a = Mathf.SmoothStep(1f, 0f, (Time.time + fadeSpeed - timer) / fadeSpeed);
                presentedImage.color = tc;
                yield return null;
            }

            tc.a = 0f;
            presentedImage.color = tc;
        }

        /// <summary>
        /// Same SmoothStep fade on directedByText, with no lead-in pause and a fixed 3 s hold.
        /// RedCarpet waits for it to finish, which takes 2 × fadeSpeed + 3 s, or 5 s with the
        /// default fadeSpeed of 1.
        /// </summary>
        IEnumerator _DirectedFadeEffect()
        {
            float timer = Time.time + fadeSpeed;

            Color tc = Color.white;
            tc.a = 0f;

            while (timer >= Time.time)
            {
                tc.a = Mathf.SmoothStep(0f, 1f, (Time.time + fadeSpeed - timer) / fadeSpeed);
                directedByText.color = tc;
                yield return null;
            }

            tc.a = 1f;
            directedByText.color = tc;

            yield return new WaitForSeconds(3f);

            timer = Time.time + fadeSpeed;

            while (timer >= Time.time)
            {
                tc.a = Mathf.SmoothStep(1f, 0f, (Time.time + fadeSpeed - timer) / fadeSpeed);
                directedByText.color = tc;
                yield return null;
            }

            tc.a = 0f;
            directedByText.color = tc;
        }
    }
}

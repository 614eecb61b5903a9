/*
 * Drives a loading overlay that registers itself with the shared API singleton on Start, resets
 * each section to hidden, and then deactivates itself until a show method turns it back on.
 * Callers pick one presentation: single-player chapter sequences, an intro text card, a
 * multiplayer player roster, a progress circle fed by map-generation messages or movie pages, or a
 * story selector. Most presentations run as coroutines that fade CanvasGroups with
 * Mathf.SmoothStep. They share two flags: loadingScreenComplete, set when a sequence finishes, and
 * clickedToContinued, set by the continue prompt. ShowLoadingCanvas resets both flags each time
 * the overlay is shown. The progress circle follows the API's MapgenUpdateEvent, which is
 * subscribed during Start and removed in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Dollhouse.Multiplayer;

namespace Dollhouse
{
    /// <summary>
    /// Start publishes this instance as _api.UI.loadingScreen, and every public entry point below
    /// works on that single component's state.
    /// </summary>
    public class LoadingScreenController : MonoBehaviour
    {
        #region Main Variables
        [SerializeField] private float fadeDuration = 1f; //Fade duration is used to say how long (in seconds) it takes to fade from one UI/image to another.

        /// <summary>
        /// Root group for the whole overlay. ShowLoadingCanvas sets its alpha to 1, and
        /// HideLoadingCanvas and HideLoadingCircle set it to 0, independently of the nested section
        /// groups below.
        /// </summary>
        [SerializeField] private CanvasGroup loadingScreenCanvasGroup = null;
        public LoadingScreenInfo[] loadingText;

        [SerializeField] private Image loadingLogo = null;
        [SerializeField] private GameObject loadingBarBack = null;
        [SerializeField] private Image loadingBar = null;
        [SerializeField] private float rotateSpeed = 0f; //Rotation speed (in degrees per second) of the loader image of our logo.
        private bool loadingScreenComplete = false; //A check to see if the loading screen is complete. Used in the system which shows or hides the loading screen if the level is already loaded.
        /// <summary>
        /// Background image whose sprite and colour SetupScene sets; the sequences later recolour
        /// it to white, clear or black depending on whether a sprite is present.
        /// </summary>
        [SerializeField] private Image chapterBackground = null;
        private bool clickedToContinued = false;
        /// <summary>
        /// Turns true at the end of whichever sequence coroutine is running, or at once in
        /// SetMultiplayerSection. It turns false again in ShowLoadingCanvas and
        /// SetupLoadingScreenLock, so polling it tells when the first visual phase has ended.
        /// </summary>
        public bool FirstPartComplete
        {
            get { return loadingScreenComplete; } //This checks if the first part of a loading screen is complete.
        }
        /// <summary>
        /// Set by ButtonContinueClicked, or directly by ShowContinueScreen when there is no prompt
        /// to click; it is cleared together with FirstPartComplete.
        /// </summary>
        public bool ClickedToContinue
        {
            get { return clickedToContinued; } //This checks if the loading screen has received an input to continue.
        }
        /// <summary>
        /// Cached in Start. Most other methods dereference it, so they need Start to have run
        /// first.
        /// </summary>
        private DollhouseAPI _api;

        /// <summary>
        /// Runs once. It publishes this instance to the API, puts each section in its hidden
        /// default state, and then deactivates the GameObject so nothing shows until a show method
        /// reactivates it. The setup calls run while the object is still active, and
        /// SetupLoadingCircle subscribes to the map-generation event that LoadingScreenMoveEvent
        /// depends on.
        /// </summary>
        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.UI.loadingScreen = this;

            SetupSinglePlayerLoadingScreen();
            SetupIntroLoadingSection();
            SetupLoadingCircle();
            SetupLoadingMultiplayer();
            
            if (loadingLogo != null)
            {
                loadingLogo.color = Color.clear; //Sets the loadingLogo to a transparent color.
            }

            if (chapterBackground != null)
            {
                chapterBackground.color = Color.clear; //Sets the chapterBackground to a transparent color.
            }

            if (loadingBarBack != null)
            {
                loadingBarBack.SetActive(false);
            }

            if (loadingBar != null)
            {
                loadingBar.fillAmount = 0f;
            }

            // Stops any bar fill already in progress and clears its handle, so the bar keeps the
            // zero fill set just above.
            if(loadingBarFillIEnu != null)
            {
                StopCoroutine(loadingBarFillIEnu);
                loadingBarFillIEnu = null;
            }

            // The child camera is found even if it is inactive (the true argument) and is switched
            // on before the whole object is deactivated. It therefore comes back on together with
            // the overlay whenever ShowLoadingCanvas reactivates the GameObject.
            gameObject.GetComponentInChildren<Camera>(true).gameObject.SetActive(true);
            gameObject.SetActive(false);
        }

        private void OnDestroy() //When this object is destroyed, this will unsubscribe it from the API.
        {
            // Matches the += in SetupLoadingCircle; without it the API event would keep a
            // reference to this destroyed component.
            _api.MapgenUpdateEvent -= LoadingScreenMoveEvent;
        }

        /// <summary>
        /// Polls the continue input each frame, so the player action can dismiss the prompt as well
        /// as the UI button.
        /// </summary>
        private void Update()
        {
            // The prompt counts as open only while its alpha is exactly 1, the value
            // ShowContinueScreen writes. ButtonContinueClicked sets it back to 0, so a single
            // release is acted on once.
            if(pressContinueSection.alpha == 1f)
            {
                if (_api.playerActions.PressToContinue.WasReleased)
                {
                    ButtonContinueClicked();
                }
            }
        }

        private void ShowLoadingCanvas() //Show the loading canvas. This will initially make the object active and reset all necessary alpha/color things to set up the loading screen.
        {
            // Activation comes first, because coroutines started below, such as the logo rotation,
            // cannot start on an inactive GameObject.
            gameObject.SetActive(true);

            if (loadingLogo != null)
            {
                loadingLogo.color = Color.white; //Sets the color to white. This is so the colors aren't regenerated on every frame. Only set it once, so it is not very CPU intensive.
                // Rotation starts only when a logo is assigned, because _LogoRotate reads
                // loadingLogo's RectTransform.
                StartLogoRotate();
            }

            // The continue prompt is hidden and made non-clickable, and the loading icon is shown,
            // so each showing starts in the waiting state.
            if(pressContinueSection != null)
            {
                pressContinueSection.alpha = 0f;
                pressContinueSection.interactable = false;
                pressContinueSection.blocksRaycasts = false;
            }

            if(loadingIconSection != null)
            {
                loadingIconSection.alpha = 1f;
            }

            // Enables the overlay's own AudioListener, found even if inactive; HideLoadingCanvas
            // disables it again.
            gameObject.GetComponentInChildren<AudioListener>(true).enabled = true;

            if (loadingScreenCanvasGroup != null)
            {
                loadingScreenCanvasGroup.alpha = 1f; //Fully shows the whole loading screen.
            }

            if(loadingBar != null)
            {
                loadingBar.fillAmount = 0f;
            }

            // Resetting both flags here makes anything polling FirstPartComplete or
            // ClickedToContinue wait for the new sequence instead of seeing the previous one's
            // result.
            loadingScreenComplete = false;
            clickedToContinued = false;

            // Audio from before the load is stopped; _LoadingScreenScenes may later wait on the
            // subtitle queue.
            _api.subtitles.StopAllAudio();
        }
        /// <summary>
        /// Time.time of the most recent ShowLoadingBar call, exposed read-only through
        /// lastUpdatedLoadingBar; it stays 0 until the first call.
        /// </summary>
        private float _lastUpdatedLoadingBar = 0;
        public float lastUpdatedLoadingBar
        {
            get { return _lastUpdatedLoadingBar; }
        }
        /// <summary>
        /// Shows the bar background on first use and animates the fill towards amt. If an earlier
        /// animation is still running, the new one restarts from the bar's current fill.
        /// </summary>
        public void ShowLoadingBar(float amt)
        {
            _lastUpdatedLoadingBar = Time.time;
            if (loadingBarBack != null && !loadingBarBack.activeInHierarchy)
            {
                loadingBarBack.SetActive(true);
            }

            if(loadingBar != null)
            {
                // Stopping the old fill first keeps two coroutines from writing fillAmount at
                // once; the new one starts from wherever the old one left the bar.
                if(loadingBarFillIEnu != null)
                {
                    StopCoroutine(loadingBarFillIEnu);
                }
                loadingBarFillIEnu = _LoadingBarFill(amt);
                StartCoroutine(loadingBarFillIEnu);
            }

            // In multiplayer the same value is also passed to the multiplayer manager's
            // AnnounceLoadingAmount.
            if(!_api.gameManager.IsSinglePlayer)
            {
                _api.multiplayer.AnnounceLoadingAmount(amt);
            }
        }

        /// <summary>
        /// Handle of the running _LoadingBarFill, or null when none runs; the coroutine clears it
        /// itself when it finishes.
        /// </summary>
        private IEnumerator loadingBarFillIEnu = null;
        /// <summary>
        /// The animation time equals the distance to travel, so the bar moves at about one full bar
        /// per second. Going from 0.2 to 0.7 takes 0.5 seconds, and going from 0 to 1 takes one
        /// second.
        /// </summary>
        private IEnumerator _LoadingBarFill(float target)
        {
            float orig = loadingBar.fillAmount;
            float duration = Mathf.Abs(target - orig);
            float timer = Time.time + duration;

            while (timer >= Time.time)
            {
                // Progress is elapsed time over duration, since Time.time + duration - timer
                // equals Time.time minus the start time. In the 0.5 second example, 0.25 seconds
                // in gives 0.5, which SmoothStep maps to the midpoint 0.45.
                loadingBar.fillAmount = Mathf.SmoothStep(orig, target, (Time.time + duration - timer) / duration);
                yield return new WaitForEndOfFrame();
            }

            // The loop exits once Time.time passes timer, usually between frames, so the exact
            // target is written here.
            loadingBar.fillAmount = target;
            loadingBarFillIEnu = null;
        }

        /// <summary>
        /// Hides the background and zeroes the fill so the next ShowLoadingBar starts empty.
        /// </summary>
        public void HideLoadingBar()
        {
            if(loadingBarBack != null)
            {
                loadingBarBack.SetActive(false);
            }
            if(loadingBar != null)
            {
                loadingBar.fillAmount = 0f;
            }
        }

        public void SetupLoadingScreenLock() //This just sets up the FirstPartComplete AND ClickedToContinue.
        {
            loadingScreenComplete = false;
            clickedToContinued = false;
        }
        private void HideLoadingCanvas() //Hide the loading canvas, which makes the object inactive. This also disables the AudioListener for the loading screen.
        {
            gameObject.GetComponentInChildren<AudioListener>(true).enabled = false;
            if (loadingScreenCanvasGroup != null)
            {
                loadingScreenCanvasGroup.alpha = 0f;
            }
            if (loadingLogo != null)
            {
                loadingLogo.color = Color.clear; //Sets the color to transparent. This way it can fade back in later.
            }
            // Deactivating the GameObject below would also end the rotation coroutine, but
            // stopping it here also clears the logoRotate handle.
            StopLogoRotate();

            if (chapterBackground != null)
            {
                chapterBackground.color = Color.clear;
            }

            gameObject.SetActive(false);
            Debug.Log("Hiding Canvas");
        }
        /// <summary>
        /// Restarts rotation from the logo's current angles. A previous rotation is stopped first,
        /// so two coroutines never add to the same angle.
        /// </summary>
        private void StartLogoRotate()
        {
            if(logoRotate != null)
            {
                StopCoroutine(logoRotate);
            }

            logoRotate = _LogoRotate();
            StartCoroutine(logoRotate);
        }
        private void StopLogoRotate()
        {
            if(logoRotate != null)
            {
                StopCoroutine(logoRotate);
                logoRotate = null;
            }
        }
        private IEnumerator logoRotate = null;
        /// <summary>
        /// Spins the logo about its local Y axis at rotateSpeed degrees per second until stopped.
        /// rotateSpeed defaults to 0, so the logo stays still unless a speed is set in the
        /// Inspector.
        /// </summary>
        private IEnumerator _LogoRotate()
        {
            Vector3 tV3 = loadingLogo.rectTransform.localEulerAngles;

            while (true)
            {
                // The angle is kept below 360 by subtracting one turn. At 90 degrees per second,
                // 0.1 seconds after reaching 355 the value is 364, which wraps to 4.
                tV3.y += Time.deltaTime * rotateSpeed;
                if(tV3.y >= 360f)
                {
                    tV3.y -= 360f;
                }
                loadingLogo.rectTransform.localEulerAngles = tV3;
                yield return null;
            }
        }

    #endregion

    #region SinglePlayer Canvas
        [Header("Single Player")]
        [SerializeField] private CanvasGroup singleplayerCanvasGroup = null;

        [SerializeField] private CanvasGroup chapterStartCanvasGroup = null;
        [SerializeField] private Text chapterTitleText = null;
        [SerializeField] private Text chapterFlavourText = null;
        [SerializeField] private Sprite chapterBackDefaultSprite = null;
        [SerializeField] private Color chapterBackDefaultColour;

        [SerializeField] private CanvasGroup ratingCanvasGroup = null;
        [SerializeField] private CanvasGroup ratingDisplaySection = null;
        [SerializeField] private Text publisherNameText = null;
        [SerializeField] private Text publisherQuoteText = null;
        [SerializeField] private Image tierLevelSprite = null;
        [SerializeField] private Text tokenTotalCounter = null;
        /// <summary>
        /// Sprites indexed by tier. SetupSinglePlayerLoadingScreen assigns element 0 as the
        /// default, so an assigned array needs at least one entry.
        /// </summary>
        [SerializeField] private Sprite[] tierIconList = null;
        private int totalToken = 0;

        [SerializeField] private CanvasGroup completedSectionCanvasGroup = null;
        [SerializeField] private Text chapterCompleteTitleText = null;

        [SerializeField] private CanvasGroup tipsSectionCanvasGroup = null;
        [SerializeField] private Text tipsSectionText = null;

        [SerializeField] private CanvasGroup loadingIconSection = null;
        /// <summary>
        /// Press-to-continue prompt; Update treats it as open only while its alpha is 1.
        /// </summary>
        [SerializeField] private CanvasGroup pressContinueSection = null;
        [SerializeField] private Button pressContinueButton = null;

        [SerializeField] private CanvasGroup cutsceneCanvasGroup = null;
        [SerializeField] private CanvasGroup year1995CanvasGroup = null;
        [SerializeField] private CanvasGroup year2005CanvasGroup = null;
        [SerializeField] private CanvasGroup enjoyCanvasGroup = null;
        [SerializeField] private CanvasGroup quoteCanvasGroup = null;
        [SerializeField] private CanvasGroup trueStoryCanvasGroup = null;
        [SerializeField] private CanvasGroup aStoryCanvasGroup = null;

        /// <summary>
        /// One handle shared by every single-player sequence, so ShowLoadingScreen and
        /// ShowDefaultSequence can stop whichever one is running. Each sequence sets it back to
        /// null when it is done.
        /// </summary>
        private IEnumerator singlePlayerIEnu = null;
        /// <summary>
        /// Hold times in seconds; _LoadingScreenChapters reads element 0 as the time the
        /// completed-chapter screen stays up.
        /// </summary>
        [SerializeField] private float[] loadingScreenChaptersTimers = null;
        /// <summary>
        /// When true, _LoadingScreenScenes keeps running until the subtitle queue empties;
        /// SetupSinglePlayerLoadingScreen resets it to false.
        /// </summary>
        [HideInInspector] public bool audioStarted = false;

        /// <summary>
        /// Called from Start. Puts every single-player section into its hidden, non-interactive
        /// state and clears their texts, leaving only the loading icon visible.
        /// </summary>
        private void SetupSinglePlayerLoadingScreen()
        {
            if (singleplayerCanvasGroup != null)
            {
                singleplayerCanvasGroup.alpha = 0f; //Heads up - This hides the whole thing
            }

            if (chapterStartCanvasGroup != null)
            {
                chapterStartCanvasGroup.alpha = 0f;
                chapterStartCanvasGroup.interactable = false;
                chapterStartCanvasGroup.blocksRaycasts = false;
            }
            if(chapterTitleText != null)
            {
                chapterTitleText.text = string.Empty;
            }
            if(chapterFlavourText != null)
            {
                chapterFlavourText.text = string.Empty;
            }

            if (ratingCanvasGroup != null)
            {
                ratingCanvasGroup.alpha = 0f;
                ratingCanvasGroup.interactable = false;
                ratingCanvasGroup.blocksRaycasts = false;
            }
            if (ratingDisplaySection != null)
            {
                ratingDisplaySection.alpha = 0f;
                ratingDisplaySection.interactable = false;
                ratingDisplaySection.blocksRaycasts = false;
            }
            if(publisherNameText != null)
            {
                publisherNameText.text = string.Empty;
            }
            if(tierLevelSprite != null && tierIconList != null)
            {
                tierLevelSprite.sprite = tierIconList[0];
            }
            // The running token total is reset along with its counter text.
            if(tokenTotalCounter != null)
            {
                tokenTotalCounter.text = "0";
                totalToken = 0;
            }

            if (completedSectionCanvasGroup != null)
            {
                completedSectionCanvasGroup.alpha = 0f;
                completedSectionCanvasGroup.interactable = false;
                completedSectionCanvasGroup.blocksRaycasts = false;
            }
            if(chapterCompleteTitleText != null)
            {
                chapterCompleteTitleText.text = string.Empty;
            }

            if (tipsSectionCanvasGroup != null)
            {
                tipsSectionCanvasGroup.alpha = 0f;
                tipsSectionCanvasGroup.interactable = false;
                tipsSectionCanvasGroup.blocksRaycasts = false;
            }
            if (tipsSectionText != null)
            {
                tipsSectionText.text = string.Empty;
            }

            if (cutsceneCanvasGroup != null)
            {
                cutsceneCanvasGroup.alpha = 0f;
                cutsceneCanvasGroup.interactable = false;
                cutsceneCanvasGroup.blocksRaycasts = false;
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
            audioStarted = false;

            // Any sequence still running from an earlier showing is stopped.
            if (singlePlayerIEnu != null)
            {
                StopCoroutine(singlePlayerIEnu);
            }

            // The loading icon starts visible and the continue prompt hidden, matching the waiting
            // state that ShowLoadingCanvas also sets.
            if (loadingIconSection != null)
            {
                loadingIconSection.alpha = 1f;
                loadingIconSection.interactable = false;
                loadingIconSection.blocksRaycasts = false;
            }

            if(pressContinueSection != null)
            {
                pressContinueSection.alpha = 0f;
                pressContinueSection.interactable = false;
                pressContinueSection.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Localization keys for the intro text cards, indexed by the target passed to
        /// ShowIntroLoading; a key with no translation is shown as it is.
        /// </summary>
        [SerializeField] private string[] introLoadingStrings = null;

        /// <summary>
        /// Matches the first half of ShowLoadingScreen. It shows the canvas with the single-player
        /// group and the chapter texts filled in by SetupScene, but it starts no sequence and
        /// clears no section.
        /// </summary>
        private void ShowDefaultSequence()
        {
            ShowLoadingCanvas();
            if (singleplayerCanvasGroup != null)
            {
                singleplayerCanvasGroup.alpha = 1f; //Fully displays the singleplayer canvas.
            }

            if (singlePlayerIEnu != null)
            {
                StopCoroutine(singlePlayerIEnu);
                singlePlayerIEnu = null;
            }

            SetupScene();
        }

        //Show the loading screen based on the information given.
        public void ShowLoadingScreen(bool isUnloading = false, bool fromCutscene = false, bool fromWin = false)
        {
            // Shows the overlay, stops the previous single-player sequence and fills in the
            // chapter texts. It then picks one presentation from the flags and progress data
            // below.
            ShowLoadingCanvas(); //Show the loading canvas object.
            if (singleplayerCanvasGroup != null)
            {
                singleplayerCanvasGroup.alpha = 1f; //Fully displays the singleplayer canvas.
            }

            if (singlePlayerIEnu != null)
            {
                StopCoroutine(singlePlayerIEnu);
                singlePlayerIEnu = null;
            }


            SetupScene(); //Setup the scene up.

            CleanupScenes(); //Cleanup all screens other than the one we are going to look at. Namely chapter start screen.

            // Multiplayer, unless unloading, shows the player roster. Otherwise, level 0 with no
            // story chosen and cutscenes not done shows the story selector. Otherwise, the
            // chapter-start sequence plays only when the player is alive, not unloading, on an
            // even level or level 15, and cutscenes are done, absent, skipped by the debug flag,
            // or just finished. Example: single player alive on level 4, arriving from a cutscene,
            // plays LoadingScreenScenes; level 5, or any unload, falls to LoadingScreenOthers.
            if (!_api.gameManager.IsSinglePlayer && !isUnloading)
            {
                //If we are in multiplayer, this is activated.
                SetMultiplayerSection();
            }
            else if (_api.progressData.curLevel == 0 && !_api.progressData.storySelected && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes) && !isUnloading)
            {
                //No story has been selected yet, so let the player pick one.
                ShowStorySelector();
            }
            else
            {
                //Finally, create acceptable time duration to watch the complete screen before going into the game.
                if (!_api.gameManager.IsDead && (_api.progressData.curLevel % 2 == 0 || _api.progressData.curLevel == 15)
                    && !isUnloading && (_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes) || !_api.levelSettings[(int)_api.progressData.curLevel].mapgenSettings.hasCutScene || _api.gameManager.t_debug.skipCutScenes || fromCutscene))

                {
                    // Even when the chapter-start conditions hold, a load that follows a win shows
                    // the tips screen instead.
                    if (!fromWin)
                    {
                        LoadingScreenScenes();
                    }
                    else
                    {
                        LoadingScreenOthers();
                    }
                }
                else
                {
                    LoadingScreenOthers();
                }
            }
        }
        public void HideLoadingScreen() //Hides the loading screen.
        {
            HideLoadingCanvas();
        }

        /// <summary>
        /// Fills the chapter title, description, background and completed-chapter title from the
        /// level settings for the current level and story type. Both indices go straight into
        /// arrays, so curLevel and curStoryType must be within the ranges of those settings.
        /// </summary>
        private void SetupScene()
        {
            // Each placeholder except chapterStartCompleteText is overwritten below. On level 0
            // that text keeps its placeholder, because there is no previous chapter to name.
            string chapterStartCompleteText = "[NULL]";
            string chapterStartText = "[NULL]";
            string chapterStartDesc = "[NULL]";
            string randomTipsText = "[NULL]";
            Sprite chapterStartSprite = null;
            Color chapterStartSpriteColour = chapterBackDefaultColour; //The chapter background by default should always be whatever the default colour is.

            // Each text is looked up as a localization key; if the lookup returns null or empty,
            // the key itself is shown instead.
            chapterStartText = _api.local.GetStringValue(_api.gameManager.levelSettings[(int)_api.progressData.curLevel].loadingNameID[(int)_api.progressData.curStoryType], string.Empty);
            if(chapterStartText == null || chapterStartText == string.Empty)
            {
                chapterStartText = _api.gameManager.levelSettings[(int)_api.progressData.curLevel].loadingNameID[(int)_api.progressData.curStoryType];
            }

            if (_api.progressData.curLevel > 0) //If we are not on the first level of the game, grab the title of the level so that we can show the "title" + " complete."
            {
                // The completed title names the previous level: on level 3 it uses level 2's name
                // for the current story type. The localized completedmovie string is appended to
                // it when the texts are written.
                chapterStartCompleteText = _api.local.GetStringValue(_api.levelSettings[(int)_api.progressData.curLevel - 1].loadingNameID[(int)_api.progressData.curStoryType], string.Empty);
                if (chapterStartCompleteText == null || chapterStartCompleteText.Length == 0)
                {
                    chapterStartCompleteText = _api.levelSettings[(int)_api.progressData.curLevel - 1].loadingNameID[(int)_api.progressData.curStoryType];
                }
            }

            if(tipsSectionText != null) //If our tips section text is not null, we need to grab a random tips from the API general tips.
            {
                randomTipsText = string.Empty;
                // Random.Range with int bounds excludes the upper bound, so any index from 0 to
                // Length - 1 can be picked.
                if(_api.UI.generalTipsLocal.Length > 0)
                {
                    randomTipsText = _api.UI.generalTipsLocal[UnityEngine.Random.Range(0, _api.UI.generalTipsLocal.Length)];
                }

                if(randomTipsText.Length >= 0)
                {
                    randomTipsText = _api.local.GetStringValue(randomTipsText, string.Empty);
                }
                else
                {
                    randomTipsText = string.Empty;
                }

                tipsSectionText.text = randomTipsText;
            }

            chapterStartDesc = _api.local.GetStringValue(_api.gameManager.levelSettings[(int)_api.progressData.curLevel].loadingDesc[(int)_api.progressData.curStoryType], string.Empty);
            if(chapterStartDesc == null || chapterStartDesc == string.Empty)
            {
                chapterStartDesc = _api.gameManager.levelSettings[(int)_api.progressData.curLevel].loadingDesc[(int)_api.progressData.curStoryType];
            }

            // A path that is set is loaded from Resources. If the path is empty, or if loading
            // returns nothing, the sprite stays null and falls through to the default sprite and
            // colour below.
            if (_api.gameManager.levelSettings[(int)_api.progressData.curLevel].loadingSprites[(int)_api.progressData.curStoryType] != string.Empty)
            {
                chapterStartSprite = Resources.Load<Sprite>(_api.gameManager.levelSettings[(int)_api.progressData.curLevel].loadingSprites[(int)_api.progressData.curStoryType]);
            }

            if(chapterStartSprite == null) //If our chapter start sprite is null at this point, we need to do extras like use the default backround and colour too.
            {
                chapterStartSprite = chapterBackDefaultSprite;
                chapterStartSpriteColour = chapterBackDefaultColour;
            }
            else
            {
                chapterStartSpriteColour = Color.white; //Since our sprite was valid initially, we can safetly say that we need white as the colour.
            }

            // Unlike tipsSectionText, these references are written without null checks, so they
            // must be assigned for this method to complete.
            chapterTitleText.text = chapterStartText;
            chapterFlavourText.text = chapterStartDesc;

            chapterBackground.sprite = chapterStartSprite;
            chapterBackground.color = chapterStartSpriteColour;

            chapterCompleteTitleText.text = chapterStartCompleteText + " " + _api.local.GetStringValue("completedmovie", string.Empty);
        }

        private void CleanupScenes() //Cleanup the screens that is not supposed to be shown. (NOTE: This is usually to only show one over the other and not nested into each other)
        {
            if (chapterStartCanvasGroup != null) //Resets the chapter start canvas.
            {
                chapterStartCanvasGroup.alpha = 0f;
            }
            if (ratingCanvasGroup != null) //Resets the chapter ratings canvas.
            {
                ratingCanvasGroup.alpha = 0f;
            }
            if (completedSectionCanvasGroup != null) //Resets the chapter completed canvas.
            {
                completedSectionCanvasGroup.alpha = 0f;
            }
            // Only alpha is reset here; interactable and blocksRaycasts keep the values last set
            // on each group.
            if (tipsSectionCanvasGroup != null)
            {
                tipsSectionCanvasGroup.alpha = 0f;
            }
            // The multiplayer roster is hidden as well; SetMultiplayerSection shows it again.
            if(multiplayerLoadingCanvas != null)
            {
                multiplayerLoadingCanvas.alpha = 0f;
            }
        }

        //This is triggered from the menu, acting as the loading screen to the first chapter from the menu. (Intro)
        public void LoadingScreenMenuContinue()
        {
            // Stores the coroutine in the shared single-player handle, so a later
            // ShowLoadingScreen can stop it.
            singlePlayerIEnu = _LoadingScreenMenuContinue();
            StartCoroutine(singlePlayerIEnu);
        }
        private IEnumerator _LoadingScreenMenuContinue()
        {
            // The background is made visible only when a sprite exists; with no sprite it becomes
            // transparent instead of keeping the default colour set by SetupScene.
            if (chapterBackground != null)
            {
                if (chapterBackground.sprite == null)
                {
                    chapterBackground.color = Color.clear;
                }
                else
                {
                    chapterBackground.color = Color.white;
                }
            }

            // This is the fade pattern used throughout: timer is the end time, and the alpha goes
            // from 0 to 1 over fadeDuration seconds of scaled time. With the default of 1 second,
            // starting at Time.time 10 gives timer 11, and at 10.5 the progress is 0.5, which
            // SmoothStep leaves at 0.5 while easing both ends.
            float timer = Time.time + fadeDuration;
            while (timer >= Time.time)
            {
                chapterStartCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            chapterStartCanvasGroup.alpha = 1f;

            loadingScreenComplete = true;
            singlePlayerIEnu = null;
        }

        public void LoadingScreenChapters()
        {
            singlePlayerIEnu = _LoadingScreenChapters();
            StartCoroutine(singlePlayerIEnu);
        }
        /// <summary>
        /// Runs three phases. First, the completed-chapter screen fades in, holds for
        /// loadingScreenChaptersTimers[0] seconds and fades out. Next, the ratings group is shown
        /// and hidden again. Last, the chapter-start screen fades in and FirstPartComplete turns
        /// true. With a 1 second fade and a hold of 3, the completed screen is on for about 5
        /// seconds.
        /// </summary>
        private IEnumerator _LoadingScreenChapters()
        {
            float timer = Time.time + fadeDuration;
            while (timer >= Time.time)
            {
                completedSectionCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            completedSectionCanvasGroup.alpha = 1f;

            //Maintain the "complete screen" for a certain number of seconds before going onto the rest of the loading screen.
            timer = Time.time + loadingScreenChaptersTimers[0];
            while (timer >= Time.time)
            {
                yield return null;
            }

            timer = Time.time + fadeDuration;
            while (timer >= Time.time)
            {
                completedSectionCanvasGroup.alpha = Mathf.SmoothStep(1f, 0f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            completedSectionCanvasGroup.alpha = 0f; //Reset the previous alpha to 0 before going up to our base code.

            if (chapterBackground != null) //We need to reset the colour other than just up there.
            {
                if (chapterBackground.sprite == null)
                {
                    chapterBackground.color = Color.clear;
                }
                else
                {
                    chapterBackground.color = Color.white;
                }
            }

            //Get our ratings display sprites.
            if (_api != null)
            {
                // The ratings group is shown only when both the API and its reviewer exist, and it
                // is hidden again before the chapter-start fade.
                if (_api.reviewer != null)
                {
                    if (ratingCanvasGroup != null)
                    {
                        ratingCanvasGroup.alpha = 1f;
                    }

                    ReviewOutputGroup trog = null;
                    totalToken = 0;
                    tokenTotalCounter.text = totalToken.ToString();
                    for (int i = 0; i < 4; i++) //4 is for the amount of reviews we have set inside the API. Having this is a LIMIT of 4 reviews.
                    {
                        trog = null;
                        if (trog != null)
                        {
                            //Hide the specific review before we do anything to it.
                            ratingDisplaySection.alpha = 0f;

                            publisherNameText.text = trog.publisher;
                            publisherQuoteText.text = trog.quote;
                            tierLevelSprite.sprite = tierIconList[trog.tierLevel];
                            totalToken += trog.tokenCount;
                            tokenTotalCounter.text = totalToken.ToString();

                            //Show review.
                            timer = Time.time + fadeDuration;
                            while (timer >= Time.time)
                            {
                                ratingDisplaySection.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + fadeDuration - timer) / fadeDuration);
                                yield return null;
                            }
                            ratingDisplaySection.alpha = 1f;

                            timer = Time.time + loadingScreenChaptersTimers[1];
                            while (timer >= Time.time)
                            {
                                yield return null;
                            }

                            //Hide review
                            timer = Time.time + fadeDuration;
                            while (timer >= Time.time)
                            {
                                ratingDisplaySection.alpha = Mathf.SmoothStep(1f, 0f, (Time.time + fadeDuration - timer) / fadeDuration);
                                yield return null;
                            }
                            ratingDisplaySection.alpha = 0f;
                        }
                    }
                    if (ratingCanvasGroup != null)
                    {
                        ratingCanvasGroup.alpha = 0f;
                    }
                }
            }

            timer = Time.time + fadeDuration;
            while (timer >= Time.time)
            {
                chapterStartCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            chapterStartCanvasGroup.alpha = 1f;

            loadingScreenComplete = true;
            singlePlayerIEnu = null;
        }

        public void LoadingScreenScenes()
        {
            singlePlayerIEnu = _LoadingScreenScenes();
            StartCoroutine(singlePlayerIEnu);
        }
        /// <summary>
        /// Fades the chapter-start screen in. If audio was started for it, the sequence stays open
        /// until the subtitle queue is empty, so FirstPartComplete turns true only after queued
        /// subtitle audio has finished.
        /// </summary>
        private IEnumerator _LoadingScreenScenes()
        {
            if (chapterBackground != null) //We need to reset the colour other than just up there.
            {
                if (chapterBackground.sprite == null)
                {
                    chapterBackground.color = Color.clear;
                }
                else
                {
                    chapterBackground.color = Color.white;
                }
            }

            float timer = Time.time + fadeDuration;
            while (timer >= Time.time)
            {
                chapterStartCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            chapterStartCanvasGroup.alpha = 1f;

            // Checked once per frame after rendering; when audioStarted is false the loop is
            // skipped entirely.
            while (audioStarted && !_api.subtitles.IsQueueEmpty())
            {
                yield return new WaitForEndOfFrame();
            }

            loadingScreenComplete = true;
            singlePlayerIEnu = null;
        }

        /// <summary>
        /// Starts the tips sequence only when a tips group is assigned; without one nothing runs
        /// and FirstPartComplete stays false.
        /// </summary>
        public void LoadingScreenOthers()
        {
            if(tipsSectionCanvasGroup != null)
            {
                singlePlayerIEnu = _LoadingScreenOthers();
                StartCoroutine(singlePlayerIEnu);
            }
        }
        private IEnumerator _LoadingScreenOthers()
        {
            // A black background replaces the chapter sprite set by SetupScene, so only the fading
            // tips text shows.
            if (chapterBackground != null)
            {
                chapterBackground.color = Color.black;
            }

            float timer = Time.time + fadeDuration;
            while (timer >= Time.time)
            {
                tipsSectionCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            tipsSectionCanvasGroup.alpha = 1f;

            loadingScreenComplete = true;
            singlePlayerIEnu = null;
        }

        /// <summary>
        /// Starts a wait of one fade duration with the background and the tip cleared. Like
        /// LoadingScreenOthers, it starts only when the tips group is assigned, even though that
        /// group is not faded here.
        /// </summary>
        public void LoadingScreenBlackWithAudio()
        {
            if(tipsSectionCanvasGroup != null)
            {
                singlePlayerIEnu = _LoadingScreenBlack();
                StartCoroutine(singlePlayerIEnu);
            }
        }
        private IEnumerator _LoadingScreenBlack()
        {
            if (chapterBackground != null)
            {
                chapterBackground.color = Color.clear;
            }
            if(tipsSectionText != null)
            {
                tipsSectionText.text = string.Empty;
            }

            // The wait length reuses fadeDuration. Nothing fades during it, so the screen stays as
            // it is until loadingScreenComplete is set.
            float playDuration = fadeDuration;

            float timer = Time.time + playDuration;
            while (timer >= Time.time)
            {
                yield return null;
            }

            loadingScreenComplete = true;
            singlePlayerIEnu = null;
        }

        /// <summary>
        /// Swaps the loading icon for the press-to-continue prompt. The prompt needs both its group
        /// and its button assigned; otherwise the continue is treated as already given.
        /// </summary>
        public void ShowContinueScreen()
        {
            if(pressContinueSection != null && pressContinueButton != null)
            {
                pressContinueSection.alpha = 1f;
                pressContinueSection.interactable = true;
                pressContinueSection.blocksRaycasts = true;
            }
            else
            {
                clickedToContinued = true; //Mark as clicked to continue immediately to cancel out the if statements.
            }
            if (loadingIconSection != null)
            {
                loadingIconSection.alpha = 0f;
            }
        }

        /// <summary>
        /// Called from Update when the continue input is released, and public so it can also be
        /// wired to the prompt button. It sets the flag, hides the prompt and brings the loading
        /// icon back.
        /// </summary>
        public void ButtonContinueClicked()
        {
            clickedToContinued = true;
            if (pressContinueSection != null)
            {
                pressContinueSection.alpha = 0f;
                pressContinueSection.interactable = false;
                pressContinueSection.blocksRaycasts = false;
            }
            if (loadingIconSection != null)
            {
                loadingIconSection.alpha = 1f;
            }
        }
        #endregion

        #region Intro Canvas Related
        [Header ("Intro Loading Section")]
        [SerializeField] private CanvasGroup introLoadingCanvasGroup = null;
        [SerializeField] private Text introLoadingText = null;

        [SerializeField] private float introShowDuration = 5f; //How long the intro loading piece should be active for
        /// <summary>
        /// Handle of the running FadeIntroLoading; ShowIntroLoading stops it before starting a new
        /// one, so two cards never fade the same group.
        /// </summary>
        private IEnumerator introLoadingIEnu = null;

        /// <summary>
        /// Called from Start; hides the intro card, clears its text and stops any card animation.
        /// </summary>
        private void SetupIntroLoadingSection()
        {
            if (introLoadingCanvasGroup != null)
            {
                introLoadingCanvasGroup.alpha = 0f;
                introLoadingCanvasGroup.interactable = false;
                introLoadingCanvasGroup.blocksRaycasts = false;
            }
            if (introLoadingText != null)
            {
                introLoadingText.text = string.Empty;
            }

            if(introLoadingIEnu != null)
            {
                StopCoroutine(introLoadingIEnu);
                introLoadingIEnu = null;
            }
        }

        /// <summary>
        /// Shows intro card number target. The text changes only when target is within
        /// introLoadingStrings; otherwise the previous text stays. The fade then restarts from
        /// alpha 0 whenever the group is assigned.
        /// </summary>
        public void ShowIntroLoading(int target)
        {
            if (_api != null && introLoadingText != null && introLoadingStrings != null && introLoadingStrings.Length > target)
            {
                introLoadingText.text = _api.local.GetStringValue(introLoadingStrings[target], string.Empty);
                // An untranslated key leaves the text empty, so the key itself is shown.
                if (introLoadingText.text == null || introLoadingText.text.Length == 0)
                {
                    introLoadingText.text = introLoadingStrings[target];
                }
            }
            if (introLoadingIEnu != null)
            {
                StopCoroutine(introLoadingIEnu);
            }

            if (introLoadingCanvasGroup != null)
            {
                introLoadingIEnu = FadeIntroLoading();
                StartCoroutine(introLoadingIEnu);
            }
        }

        /// <summary>
        /// Fades the card in, holds it for introShowDuration and fades it out. With the defaults
        /// this takes 1 + 5 + 1, about 7 seconds, before FirstPartComplete turns true.
        /// </summary>
        private IEnumerator FadeIntroLoading()
        {
            float timer = Time.time + fadeDuration;
            while(timer >= Time.time)
            {
                introLoadingCanvasGroup.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            introLoadingCanvasGroup.alpha = 1f;

            timer = Time.time + introShowDuration;
            while(timer >= Time.time)
            {
                yield return null;
            }

            timer = Time.time + fadeDuration;
            while (timer >= Time.time)
            {
                introLoadingCanvasGroup.alpha = Mathf.SmoothStep(1f, 0f, (Time.time + fadeDuration - timer) / fadeDuration);
                yield return null;
            }
            introLoadingCanvasGroup.alpha = 0f;

            loadingScreenComplete = true;
            introLoadingIEnu = null;
        }
        #endregion

        #region Multiplayer Canvas Related
        [Header("Multiplayer Section")]
        [SerializeField] private CanvasGroup multiplayerLoadingCanvas = null;
        [SerializeField] private RectTransform multiplayerDisplayWrapper = null;
        /// <summary>
        /// One UI slot per possible player; SetMultiplayerSection fills them in order and hides the
        /// slots it does not use.
        /// </summary>
        [SerializeField] private LoadingPlayerUI[] playerInfo = null;
        [SerializeField] private Text multiplayerLevelTitleText = null;

        /// <summary>
        /// Marked Serializable so each slot's references appear in the Inspector as part of the
        /// playerInfo array.
        /// </summary>
        [System.Serializable]
        public class LoadingPlayerUI
        {
            public string player = null;
            public CanvasGroup playerSection;
            public Text playerText;
            public Text characterText;
            public Image characterImage;
            public Image loadingImage;
        }

        /// <summary>
        /// Hides the roster and every player slot and clears the map title.
        /// </summary>
        private void SetupLoadingMultiplayer()
        {
            if (multiplayerLoadingCanvas != null)
            {
                multiplayerLoadingCanvas.alpha = 0f;
                multiplayerLoadingCanvas.interactable = false;
                multiplayerLoadingCanvas.blocksRaycasts = false;
            }
            if (playerInfo != null)
            {
                for(int i=0; i<playerInfo.Length; i++)
                {
                    playerInfo[i].playerSection.alpha = 0f;
                }
            }
            if(multiplayerLevelTitleText != null)
            {
                multiplayerLevelTitleText.text = string.Empty;
            }
        }

        /// <summary>
        /// Shows the roster for the current party. Each visible party member fills the next slot
        /// with a player name, a character picture, a character name and an empty progress fill.
        /// The wrapper width and the map title are then set, and FirstPartComplete turns true at
        /// once because nothing is animated.
        /// </summary>
        public void SetMultiplayerSection()
        {
            if (multiplayerLoadingCanvas != null)
            {
                multiplayerLoadingCanvas.alpha = 1f;
            }

            System.Collections.Generic.List<PartyMemberInfo> partyInfo = _api.multiplayer.GetPartyInfo();
            System.Collections.Generic.List<MultiplayerManager.PreparationResultsInfo> playerPrepResults = _api.multiplayer.playerPrepResults;

            ulong testInt = 0;
            // j moves through partyInfo across all slots, so each party member is placed at most
            // once and in party order.
            int j = 0;
            for (int i=0; i<playerInfo.Length; i++)
            {
                // Skips members whose showFinal is false. Example: for party [A hidden, B, C] with
                // four slots, B goes in slot 0, C in slot 1, and slots 2 and 3 are hidden.
                for (; j < partyInfo.Count && !partyInfo[j].showFinal; j++) { }
                if(j < partyInfo.Count && partyInfo[j].showFinal)
                {
                    // Cleared first, then set to the player name after the character lookup.
                    playerInfo[i].playerText.text = string.Empty;

                    if (playerPrepResults != null)
                    {
                        for (int k=0; k<playerPrepResults.Count; k++)
                        {
                            // Preparation results carry the id as a string, so it is parsed to
                            // ulong to compare with the party id; ulong.Parse throws on a
                            // non-numeric id.
                            testInt = ulong.Parse(playerPrepResults[k].id);
                            if (partyInfo[j].id == testInt)
                            {
                                // characterID indexes playableCharacters; the localized character
                                // name is shown in lower case.
                                playerInfo[i].characterImage.sprite = _api.upgradeData.playableCharacters[(int)playerPrepResults[k].characterID].mpHUDCharacterImage;
                                playerInfo[i].characterText.text = _api.local.GetStringValue(_api.upgradeData.playableCharacters[(int)playerPrepResults[k].characterID].localNameID, string.Empty).ToLower();
                            }
                        }
                    }

                    playerInfo[i].loadingImage.fillAmount = 0f;
                    playerInfo[i].playerSection.alpha = 1f;
                    playerInfo[i].playerText.text = partyInfo[j].playerName;
                    // Moves past the member just placed, so the next slot searches from the
                    // following one.
                    j += 1;
                }
                else
                {
                    playerInfo[i].playerSection.alpha = 0f;
                }
            }

            ////We need to set the wrapper's size to that of the amount of characters there are (CharacterInnerWrapper's x * Characters).
            Vector2 tempSizeTransform = multiplayerDisplayWrapper.sizeDelta;
            // The width is the full party count times one slot's width, hidden members included:
            // three members with 200-wide slots give 600.
            tempSizeTransform.x = partyInfo.Count * playerInfo[0].playerSection.GetComponent<RectTransform>().sizeDelta.x;
            multiplayerDisplayWrapper.sizeDelta = tempSizeTransform;

            if(multiplayerLevelTitleText != null) //This is the code to set up the loading of the multiplayer level.
            {
                // Finds map name entries whose theme matches the versus level's generator type.
                // The loop does not stop at a match, so with several matches the title from the
                // last one remains.
                for(int i=0; i<_api.UI.mapNames.Length; i++)
                {
                    if(_api.gameManager.versusLevelSettings.mapgenSettings.type == _api.UI.mapNames[i].theme)
                    {
                        // The pair is chosen by GetRandomLocalStringPair from the generator's
                        // seed; its localID is looked up, and its value is shown if the lookup
                        // comes back empty.
                        LocalizationStringPair lsp = _api.UI.mapNames[i].GetRandomLocalStringPair(_api.mapgen.Settings.seed);
                        multiplayerLevelTitleText.text = _api.local.GetStringValue(lsp.localID, string.Empty);
                        if(multiplayerLevelTitleText.text == string.Empty)
                        {
                            multiplayerLevelTitleText.text = lsp.value;
                        }
                    }
                }
            }

            loadingScreenComplete = true;
        }
        /// <summary>
        /// Sets one slot's loading fill; an index at or past the slot count is ignored.
        /// </summary>
        public void SetMPLoadingAmount(int target, float fillAmt)
        {
            if (target < playerInfo.Length)
            {
                playerInfo[target].loadingImage.fillAmount = fillAmt;
            }
        }
        #endregion

        #region Loading Circle Related
        [Header ("Loading Circle")]
        [SerializeField] private CanvasGroup loadingCircleCanvas = null;

        [SerializeField] private Image loadingCircleImage = null;
        private IEnumerator loadingCircleAnimIEnu = null;
        /// <summary>
        /// Used as a duration: each change of the circle's fill takes fillSpeed seconds whatever
        /// the distance.
        /// </summary>
        [SerializeField] private float fillSpeed = 0.5f;

        [SerializeField] private Image loadingCircleVerticleDivider = null;
        [SerializeField] private Text savingMovieText = null;
        [SerializeField] private Text playingText = null;
        [SerializeField] private Text clipNameText = null;

        /// <summary>
        /// Hides the circle, stops any fill animation and subscribes LoadingScreenMoveEvent to the
        /// API's map-generation updates; OnDestroy removes the subscription.
        /// </summary>
        private void SetupLoadingCircle()
        {
            CleanupLoadingCircle();

            if (loadingCircleAnimIEnu != null)
            {
                StopCoroutine(loadingCircleAnimIEnu);
                loadingCircleAnimIEnu = null;
            }

            _api.MapgenUpdateEvent += LoadingScreenMoveEvent;
        }
        /// <summary>
        /// Hides the circle group and makes each of its parts transparent. Texts and fill amounts
        /// are kept, so the show methods below set what they need after calling it.
        /// </summary>
        private void CleanupLoadingCircle()
        {
            if(loadingCircleCanvas != null)
            {
                loadingCircleCanvas.alpha = 0f;
            }
            if(loadingCircleImage != null)
            {
                loadingCircleImage.color = Color.clear;
            }
            if(loadingCircleVerticleDivider != null)
            {
                loadingCircleVerticleDivider.color = Color.clear;
            }
            if (savingMovieText != null)
            {
                savingMovieText.color = Color.clear;
            }
            if (playingText != null)
            {
                playingText.color = Color.clear;
            }
            if(clipNameText != null)
            {
                clipNameText.color = Color.clear;
            }
        }

        /// <summary>
        /// Shows the overlay with the circle at zero fill and the saving-movie text; the playing
        /// text and clip name stay transparent because CleanupLoadingCircle cleared them.
        /// </summary>
        public void StartSavingMoviePage()
        {
            ShowLoadingCanvas();
            CleanupLoadingCircle();

            if (loadingScreenCanvasGroup != null)
            {
                loadingScreenCanvasGroup.alpha = 1f;
            }
            if (loadingCircleCanvas != null)
            {
                loadingCircleCanvas.alpha = 1f;
            }
            if (loadingCircleImage != null)
            {
                loadingCircleImage.color = Color.white;
                loadingCircleImage.fillAmount = 0f;
            }
            if (loadingCircleVerticleDivider != null)
            {
                loadingCircleVerticleDivider.color = Color.white;
            }
            if (savingMovieText != null)
            {
                savingMovieText.color = Color.white;
            }
        }

        /// <summary>
        /// Same layout as StartSavingMoviePage, but shows the playing text and targetClip as the
        /// clip name instead of the saving text.
        /// </summary>
        public void StartPlayingPage(string targetClip)
        {
            ShowLoadingCanvas();
            CleanupLoadingCircle();

            if (loadingScreenCanvasGroup != null)
            {
                loadingScreenCanvasGroup.alpha = 1f;
            }
            if (loadingCircleCanvas != null)
            {
                loadingCircleCanvas.alpha = 1f;
            }
            if (loadingCircleImage != null)
            {
                loadingCircleImage.color = Color.white;
                loadingCircleImage.fillAmount = 0f;
            }
            if (loadingCircleVerticleDivider != null)
            {
                loadingCircleVerticleDivider.color = Color.white;
            }
            if(playingText != null)
            {
                playingText.color = Color.white;
            }
            if (clipNameText != null)
            {
                clipNameText.text = targetClip;
                clipNameText.color = Color.white;
            }
        }

        /// <summary>
        /// Closes both the circle and the whole overlay; HideLoadingCanvas also disables the
        /// overlay's AudioListener and deactivates the object.
        /// </summary>
        public void HideLoadingCircle()
        {
            if(loadingScreenCanvasGroup != null)
            {
                loadingScreenCanvasGroup.alpha = 0f;
            }

            CleanupLoadingCircle();
            HideLoadingCanvas();
        }

        /// <summary>
        /// Maps each known map-generation status message to a progress fraction and animates the
        /// circle there. A message not listed, including the case that only breaks, leaves target
        /// at 0, so the circle animates back to empty.
        /// </summary>
        private void LoadingScreenMoveEvent(string input)
        {
            float target = 0f;

            // Example: "Sewing navigation graphs." gives 0.4, so the circle eases from its current
            // fill to 40 percent. Matching is exact, so a message that differs in case or
            // punctuation falls to default.
            switch (input)
            {
                case "Drawing a new design.":
                case "Drawing new designs.":
                    target = 0f;
                    break;
                case "Fabricating hallways.":
                    target = 0.1f;
                    break;
                case "Sewing navigation graphs.":
                    target = 0.4f;
                    break;
                case "Initializing optimizers.":
                    target = 0.6f;
                    break;
                case "Placing fun things.":
                    target = 0.9f;
                    break;
                case "Setting up HUD.":
                    target = 1f;
                    break;
                case "Fucked up!":
                    break;
                default:
                    break;
            }

            // Animates only while the GameObject is active, because Unity cannot start coroutines
            // on an inactive object; while the overlay is hidden, updates are dropped and the fill
            // does not change.
            if (loadingCircleImage != null && gameObject.activeSelf)
            {
                if(loadingCircleAnimIEnu != null)
                {
                    StopCoroutine(loadingCircleAnimIEnu);
                }
                loadingCircleAnimIEnu = _LoadingCircleChangeFill(target);
                StartCoroutine(loadingCircleAnimIEnu);
            }
        }

        /// <summary>
        /// Eases the fill from its current value to newFill over fillSpeed seconds, using the same
        /// end-time pattern as the fades, then sets newFill exactly.
        /// </summary>
        private IEnumerator _LoadingCircleChangeFill(float newFill)
        {
            if(loadingCircleImage != null)
            {
                float timer = Time.time + fillSpeed;
                float oldFill = loadingCircleImage.fillAmount;
                while (timer >= Time.time)
                {
                    loadingCircleImage.fillAmount = Mathf.SmoothStep(oldFill, newFill, (Time.time + fillSpeed - timer) / fillSpeed);
                    yield return null;
                }
                loadingCircleImage.fillAmount = newFill;
            }

            //Then cleanup and quit out once the circle is full.
            if (newFill >= 1f)
            {
                // A full circle hides the circle parts and marks the first part complete, so the
                // message that maps to 1 ends this phase.
                CleanupLoadingCircle();

                loadingScreenComplete = true;
            }
            loadingCircleAnimIEnu = null;
        }
        #endregion

        #region Story Selector Menu Related
        [Header("Story Controller Variables")]
        [SerializeField] private CanvasGroup storySelectorSection = null;
        [SerializeField] private CanvasGroup storySelectorWrapper = null;
        [SerializeField] private CanvasGroup[] storySelectorButtons = null;
        [SerializeField] private AudioClip selectClip = null;
        /// <summary>
        /// Fixed at one second and not exposed to the Inspector, unlike fadeDuration.
        /// </summary>
        private float storySelectorFadeDuration = 1f;
        /// <summary>
        /// Also acts as a busy flag: while the fade-in or the cleanup is running, StoryTypeClick
        /// ignores clicks.
        /// </summary>
        private IEnumerator storySelectorFadeIEnu = null;

        /// <summary>
        /// Restarts the selector fade-in, stopping any fade already in progress.
        /// </summary>
        public void ShowStorySelector()
        {
            if(storySelectorFadeIEnu != null)
            {
                StopCoroutine(storySelectorFadeIEnu);
            }

            storySelectorFadeIEnu = StorySelectorFadeIn();
            StartCoroutine(storySelectorFadeIEnu);
        }
        private IEnumerator StorySelectorFadeIn()
        {
            // The outer section is shown at full alpha at once; only the wrapper inside it fades
            // in.
            if(storySelectorSection != null)
            {
                storySelectorSection.alpha = 1f; //Turn it on completely
                storySelectorSection.interactable = true;
                storySelectorSection.blocksRaycasts = true;
            }

            //Time to fade in the canvas group.
            if(storySelectorWrapper != null)
            {
                storySelectorWrapper.interactable = true;
                storySelectorWrapper.blocksRaycasts = true;

                for (int i=0; i<storySelectorButtons.Length; i++) //Turn on the buttons ready to support us fading in the wrapper instead.
                {
                    storySelectorButtons[i].alpha = 1f;
                    storySelectorButtons[i].interactable = true;
                    storySelectorButtons[i].blocksRaycasts = true;
                }

                // Selects the first button in the current EventSystem so keyboard or controller
                // navigation has a starting point; storySelectorButtons needs at least one entry
                // here.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(storySelectorButtons[0].gameObject);

                float timer = Time.time + storySelectorFadeDuration;
                while(timer >= Time.time)
                {
                    storySelectorWrapper.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + storySelectorFadeDuration - timer) / storySelectorFadeDuration);
                    yield return new WaitForEndOfFrame();
                }
                storySelectorWrapper.alpha = 1f;
            }

            storySelectorFadeIEnu = null;
        }

        public void StoryTypeClick(int target) //This also begins the loading process with the other canvases.
        {
            // Returning while the handle is set stops a click during the fade-in, or a second
            // click during cleanup, from changing the story type.
            if(storySelectorFadeIEnu != null)
            {
                return;
            }

            _api.sfx.PlayClip(selectClip);
            // The chosen index is stored before the cleanup starts, because StorySelectorCleanup
            // highlights storySelectorButtons[curStoryType] and SetupScene indexes loading texts
            // with it; target must be a valid index for both.
            _api.progressData.curStoryType = target;
            _api.progressData.storySelected = true;
            _api.tutorialManager.TutorialReset();
            storySelectorFadeIEnu = StorySelectorCleanup();
            StartCoroutine(storySelectorFadeIEnu);
        }
        /// <summary>
        /// Leaves only the chosen button visible, fades the wrapper out, waits half a second, and
        /// plays the ThisisaRecording audio until the subtitle system reports it done. It then
        /// hides the selector and runs the same chapter setup and tips sequence used by
        /// ShowLoadingScreen's fallback.
        /// </summary>
        private IEnumerator StorySelectorCleanup()
        {
            if(storySelectorWrapper != null)
            {
                float timer = 0f;

                for (int i = 0; i < storySelectorButtons.Length; i++)
                {
                    storySelectorButtons[i].alpha = 0f;
                    storySelectorButtons[i].interactable = false;
                    storySelectorButtons[i].blocksRaycasts = false;
                }

                storySelectorButtons[_api.progressData.curStoryType].alpha = 1f;
                storySelectorButtons[_api.progressData.curStoryType].interactable = true;
                storySelectorButtons[_api.progressData.curStoryType].blocksRaycasts = true;

                timer = Time.time + storySelectorFadeDuration;
                while (timer >= Time.time)
                {
                    storySelectorWrapper.alpha = Mathf.SmoothStep(1f, 0f, (Time.time + storySelectorFadeDuration - timer) / storySelectorFadeDuration);
                    yield return new WaitForEndOfFrame();
                }
                storySelectorWrapper.alpha = 0f;
                storySelectorWrapper.interactable = false;
                storySelectorWrapper.blocksRaycasts = false;
            }



            // WaitForSeconds uses scaled time, so this pause stretches or stops with
            // Time.timeScale.
            yield return new WaitForSeconds(0.5f);
            _api.subtitles.PlayTargetAudio("ThisisaRecording");
            // Checked once per frame. FirstPartComplete stays false throughout, because the tips
            // sequence starts only after this audio ends.
            while (!_api.subtitles.IsDonePlayingAudio)
            {
                yield return new WaitForEndOfFrame();
            }

            if (storySelectorSection != null)
            {
                storySelectorSection.alpha = 0f;
                storySelectorSection.interactable = false;
                storySelectorSection.blocksRaycasts = false;
            }

            SetupScene(); //Setup the scene up.

            CleanupScenes(); //Cleanup all screens other than the one we are going to look at. Namely chapter start screen.

            // The tips sequence sets FirstPartComplete when its fade ends. storySelectorFadeIEnu
            // is cleared only after this call, so story clicks stay ignored until this point.
            LoadingScreenOthers();

            storySelectorFadeIEnu = null;
        }
        #endregion
    }
}

/*
 * Runs a Unity movie-editor screen where the player arranges collected clips into a fixed row of
 * playlist slots, gives each clip a cut position and a transition, plays the result on two layered
 * theatre screens, and then submits it. Pointer events and the controller mapping in
 * ControllerCheck call the same handlers. Those handlers keep movieData (every clip offered,
 * indexed like the clip tiles) and playlist (slot to clip, null when empty) in step, and after
 * each change they refresh the bonus-rule colours and the cut-target panel. Submitting saves the
 * playlist and computes the enhancement cards and four review results at once; coroutines then
 * walk through the curse dial, enhancement cards, review pages and chapter end, and finish with
 * StopInGameMenu. Start must run once to cache components and hide the object; ShowMovieEditor
 * loads resources before rebuilding the clip list, and HideMovieEditor stops playback and releases
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dollhouse;
using Dollhouse.AI;
using Dollhouse.Mapgen;

public class MovieEditorControllerV2 : MonoBehaviour
{
    /// <summary>
    /// Service object taken from DollhouseAPI.Instance in Start. Nearly every method reads
    /// progress, localization, video clips and input through it, so the editor has to go through
    /// Start before anything else is called.
    /// </summary>
    DollhouseAPI _api;

    /// <summary>
    /// Canvas on this object. It is enabled only while the editor is shown, and its worldCamera is
    /// also used to turn drag positions into local coordinates.
    /// </summary>
    Canvas rootCanvas;

    public bool clipIsReady;

    //------------------

    [Header ("Audio Variables")]
    [SerializeField]
    AudioClip addingClip;
    [SerializeField]
    AudioClip movingClip;
    [SerializeField]
    AudioClip removingClip;
    [SerializeField]
    AudioClip playClip;
    [SerializeField]
    AudioClip stopClip;
    [SerializeField]
    AudioClip previewClip;
    [SerializeField]
    AudioClip submitClip;
    [SerializeField]
    AudioClip transitionClip;
    [SerializeField]
    AudioClip lockedClip;
    [SerializeField]
    AudioClip newCurseCharacterClip;
    [SerializeField]
    AudioClip closeEditorClip;
    [SerializeField]
    AudioClip submissionClip;
    [SerializeField]
    AudioClip enhCardSFXSpin;
    [SerializeField]
    AudioClip bloodSplatterSFX;
    [SerializeField]
    AudioClip reviewSFXClapping;
    [SerializeField]
    AudioClip reviewSFXNext;
    [SerializeField]
    AudioClip reviewSFXPrev;
    [SerializeField]
    AudioClip reviewSFXTokenSound;
    [SerializeField]
    AudioClip reviewSFXEXPSound;
    [SerializeField]
    AudioClip reviewSFXLevelUp;
    [SerializeField]
    AudioClip reviewSFXEndChapter;
    /// <summary>
    /// Single source shared by every sound here. One-shots can overlap on it, but
    /// PlayTargetAudioOnLoop replaces its clip and StopAudio stops it, so a looping sound and the
    /// loop flag always belong to this one source.
    /// </summary>
    AudioSource _audio;

    //------------------

    CanvasGroup movieEditorCanvas;

    [Header("Movie Editor Variables")]
    [SerializeField]
    CanvasGroup movieEditorSection;
    /// <summary>
    /// Clip tiles. Tile i always shows movieData[i], and tiles past the end of movieData are made
    /// blank and non-interactive by UpdateMovieList.
    /// </summary>
    [SerializeField]
    MovieEditorClipUIComponents[] clipComponents;
    /// <summary>
    /// Slot widgets. Their count fixes the playlist length, the length of the random arrangement
    /// used for bonus rules, and how many save entries SaveMovie writes per chapter.
    /// </summary>
    [SerializeField]
    MovieEditorPlayListUIComponents[] playlistUI;
    [SerializeField]
    GameObject playButton;
    [SerializeField]
    GameObject stopButton;
    [SerializeField]
    GameObject addButtonLabel;
    [SerializeField]
    GameObject moveButtonLabel;
    [SerializeField]
    Text chapterTitleText;
    [SerializeField]
    Text collectedCountText;
    [SerializeField]
    Image filmReel;
    /// <summary>
    /// Prefix joined directly to thumbnailDefault, thumbnailBlacklist and wipFootagePath with
    /// string concatenation, so it must already end with whatever separator the Resources path
    /// needs.
    /// </summary>
    [SerializeField]
    string thumbnailResourceFolder;
    [SerializeField]
    string thumbnailDefault;
    Texture2D thumbnailDefaultTexture;
    /// <summary>
    /// Video path shown for unprocessed clips and also played for empty slots during playback.
    /// </summary>
    [SerializeField]
    string missingFootagePath;
    [SerializeField]
    string thumbnailBlacklist;
    Texture2D thumbnailBlacklistTexture;
    [SerializeField]
    string blacklistedFootagePath;
    [SerializeField]
    string wipFootagePath;
    Texture2D thumbnailWIPTexture;
    [SerializeField]
    Color playlistBackgroundColor;
    [SerializeField]
    Color playlistPosDefaultColor;
    [SerializeField]
    Color playlistPosSelectColor;
    [SerializeField]
    Color moviesBorderUnselected;
    [SerializeField]
    RectTransform cutIndicatorWrapper;
    [SerializeField]
    GameObject[] cutIndicatorObject;
    [SerializeField]
    GameObject[] cutIndicatorFill;
    [SerializeField]
    GameObject[] cutIndicatorX;
    /// <summary>
    /// One entry per clip offered this session, rebuilt by SetupMovieEditor. Entry i has clipPos i,
    /// and selectedPos is -1 when the clip is in no slot, otherwise the slot index.
    /// </summary>
    List<MovieEditorData> movieData;
    /// <summary>
    /// Slot array of length playlistUI.Length. Each non-null entry is the same object held in
    /// movieData, so a transition or cut change made through movieData is also seen through the
    /// slot.
    /// </summary>
    MovieEditorData[] playlist;
    /// <summary>
    /// Index into movieData of the clip last selected through OnSelectTargetClip. The add, remove,
    /// transition, cut and preview actions and a drag-drop all act on this clip.
    /// </summary>
    int cursorCurrentPos;
    /// <summary>
    /// Holds the film-reel coroutine now running. StopFilmReelEffect stops it and resets the
    /// rotation, so the spin, add, remove and preview effects never overlap; the lock shake is not
    /// stored here.
    /// </summary>
    IEnumerator filmReelAnimIEnu;

    //------------------

    [Header("Movie Theatre Variables")]
    [SerializeField]
    RawImage frontTheatreScreen;
    [SerializeField]
    RawImage backTheatreScreen;
    /// <summary>
    /// Path of the clip the playback loop is showing. It becomes string.Empty after the last slot
    /// has played.
    /// </summary>
    string currentLoadedVideo;
    /// <summary>
    /// Path requested ahead for the following slot. TransitionEffectIEnu reads it to start the next
    /// clip during a crossfade.
    /// </summary>
    string nextLoadedVideo;
    /// <summary>
    /// Path of the clip the preview coroutine loaded. An empty string means StopPreviewClip has
    /// nothing to stop or release.
    /// </summary>
    string currentPreview = string.Empty;
    bool isPlaying;
    float movieTimer;
    /// <summary>
    /// Copied from the video manager in SetupMoviePlaySection; the playback and transition
    /// coroutines read the manager's value directly.
    /// </summary>
    float transitionDuration;
    /// <summary>
    /// Transition of the clip now playing. It decides how that clip leaves the screen at its end,
    /// not how it enters.
    /// </summary>
    MovieTransitions playTransition;
    MovieCutPositions playCuts;
    MovieCutPositions nextCutPos;
    IEnumerator previewPlayerIEnu;
    IEnumerator playMovieIEnu;
    IEnumerator transitionIEnu;

    //------------------

    [Header("Drag And Drop Variables")]
    [SerializeField]
    CanvasGroup dragDropSection;
    [SerializeField]
    RectTransform dragContainer;
    [SerializeField]
    RawImage dragOverlay;
    [SerializeField]
    Color dragSelectedColour;

    //------------------

    [Header("Review Variables")]
    [SerializeField]
    CanvasGroup reviewSection;
    [SerializeField]
    CanvasGroup submitSection;
    [SerializeField]
    CanvasGroup submitWrapper;
    [SerializeField]
    CanvasGroup submitCurseSection;
    [SerializeField]
    Text submitCurseTargetText;
    [SerializeField]
    Text submitCurseDetailsText;
    [SerializeField]
    Image submitCurseTargetSplash;
    [SerializeField]
    GameObject submitCurseDetailsSection;
    [SerializeField]
    Button submitCurseContinueButton;
    [SerializeField]
    CanvasGroup submitDialSection;
    [SerializeField]
    Image submitDial;
    [SerializeField]
    Button submitSpeedupButton;
    /// <summary>
    /// Multiplier on the curse dial fill rate: 1 normally, 3 after SubmitSpeedup.
    /// </summary>
    float submitSpeed = 1;
    IEnumerator submitAnimIEnu;
    [SerializeField]
    CanvasGroup bloodWrapper;
    [SerializeField]
    RectTransform bloodMask;
    [SerializeField]
    RectTransform bloodSplatter;
    [SerializeField]
    CanvasGroup reviewResultsSection;
    [SerializeField]
    GameObject reviewPrevButton;
    [SerializeField]
    GameObject reviewNextButton;
    [SerializeField]
    GameObject reviewDoneButton;
    [SerializeField]
    Text reviewChapterTitleText;
    [SerializeField]
    Text reviewNewsPaperText;
    [SerializeField]
    Text reviewQuoteText;
    [SerializeField]
    Text reviewQuoteReviewerText;
    [SerializeField]
    Text reviewPlusExpText;
    [SerializeField]
    Text reviewScoreText;
    [SerializeField]
    Text reviewCurExpText;
    [SerializeField]
    Text reviewPrevLevelText;
    [SerializeField]
    Text reviewNextLevelText;
    [SerializeField]
    Text reviewCurTokenText;
    [SerializeField]
    Text reviewInfoText;
    [SerializeField]
    Image reviewTokenReceivedIcon;
    [SerializeField]
    Image reviewEXPBar;
    /// <summary>
    /// Quote tables. Entries 0, 2, 3 and 4 are read for the score, clue, kill and hint results in
    /// that order.
    /// </summary>
    [SerializeField]
    ReviewData[] reviewData;
    /// <summary>
    /// Indexed by tier 0 to 2. Each value is multiplied by 150 and rounded up to give a review
    /// result's experience.
    /// </summary>
    [SerializeField]
    float[] reviewEXPFactor;
    /// <summary>
    /// Token icon per tier 0 to 2, chosen by the shown result's tier.
    /// </summary>
    [SerializeField]
    Sprite[] reviewTokensSprites;
    /// <summary>
    /// Localization IDs indexed by review page; when no text exists the ID itself is shown.
    /// reviewPaperLocal works the same way.
    /// </summary>
    [SerializeField]
    string[] reviewInfos;
    [SerializeField]
    string[] reviewPaperLocal;
    [SerializeField]
    CanvasGroup chapterEndSection;
    [SerializeField]
    CanvasGroup chapterEndWrapper;
    [SerializeField]
    Text chapterEndTitle;
    /// <summary>
    /// Enhancement types awarded by the last submit, in slot order with any bonus card last. Its
    /// count sizes the card row and decides which cards are visible.
    /// </summary>
    List<MonsterScareType> enhancementGained;
    /// <summary>
    /// Index of the review page on screen, kept between 0 and reviewResults.Count - 1 by the page
    /// buttons.
    /// </summary>
    int currentReviewPage;
    /// <summary>
    /// Set by BeginSubmitProcess and cleared only in ShowMovieEditor, so a second submit request
    /// during one showing is ignored.
    /// </summary>
    bool submitButtonPressed;
    /// <summary>
    /// Sum of unlockCost over the player's loaded abilities, subtracted in the token readout on
    /// review pages.
    /// </summary>
    int tokenUsed;
    List<ReviewResultsData> reviewResults;
    IEnumerator reviewPageAnimIEnu;
    IEnumerator chapterEndAnimIEnu;

    //------------------

    [Header("Enhancement Section Variables")]
    [SerializeField]
    CanvasGroup enhancementCanvas;
    [SerializeField]
    RectTransform cardsSection;
    [SerializeField]
    EnhancementCardUI[] cards;
    /// <summary>
    /// Local positions of the cards, captured in Start before the object is deactivated.
    /// </summary>
    Vector3[] cardsDefaultPos;
    [SerializeField]
    Selectable enhSkipButton;
    [SerializeField]
    Selectable enhContButton;
    [SerializeField]
    Image enhCharacterImage;
    [SerializeField]
    Text enhClipTitleText;
    [SerializeField]
    Text enhClipInfoText;
    [SerializeField]
    Image cutCharacterImage;
    [SerializeField]
    Text cutCharacterNameText;
    [SerializeField]
    Text cutCharacterDetails;
    [SerializeField]
    string defaultCardBackPath;
    Sprite defaultCardBack;
    [SerializeField]
    string bonusCardBackPath;
    Sprite bonusCardBack;
    [SerializeField]
    string[] defaultCardFacesPath;
    Sprite[] defaultCardFaces;
    [SerializeField]
    string[] bonusCardFacesPath;
    Sprite[] bonusCardFaces;
    [SerializeField]
    string[] enhHeaderStrings;
    [SerializeField]
    string[] enhLocalID;
    /// <summary>
    /// Indexed by GetEnhDataPos, 0 to 7. Index 6 is the Prison slot, which is also shown directly
    /// on level 13.
    /// </summary>
    [SerializeField]
    Sprite[] enhCharacterChalkSprite;
    [SerializeField]
    string[] enhNameLocalID;
    [SerializeField]
    string[] enhInfoLocalID;
    [SerializeField]
    string enhBlacklistedNameLocalID;
    [SerializeField]
    string enhBlacklistedInfoLocalID;
    IEnumerator enhAnimIEnu;

    //------------------

    [Header("Continue Section Variables")]
    [SerializeField]
    CanvasGroup continueSection;
    [SerializeField]
    Selectable continueDefaultSelectable;
    /// <summary>
    /// Control to refocus after the continue or proceed overlay closes; both overlays share it.
    /// </summary>
    Selectable previousSelectable;

    //------------------

    [Header("Proceed Section Variables")]
    [SerializeField]
    CanvasGroup proceedSection;
    [SerializeField]
    Selectable proceedDefaultSelectable;

    //------------------

    [Header("Bonus Check Variables")]
    [SerializeField]
    RectTransform bonusRequirementContainer;
    /// <summary>
    /// Height added per visible bonus rule; the rule container is this times the rule count.
    /// </summary>
    [SerializeField]
    float bonusRequirementTextHeightFactor;
    [SerializeField]
    Text[] bonusRequirementText;
    [SerializeField]
    string[] bonusRequirementLocalID;
    [SerializeField]
    string[] bonusTypeLocalID;
    [SerializeField]
    Color defaultBonusTextColour;
    [SerializeField]
    Color correctBonusTextColour;
    /// <summary>
    /// Rules built by InitializeBonusRequirements. bonusCompleteList holds each rule's last result
    /// at the same index and must be at least as long as this list.
    /// </summary>
    List<BaseBonusRequirement> bonusRequirements;
    bool[] bonusCompleteList;

    //------------------

    [Header("Optimization Variables")]
    [SerializeField]
    Image[] optimizedImages;
    /// <summary>
    /// Parallel to optimizedImages: each path is loaded into its image on show and the sprite is
    /// cleared on hide.
    /// </summary>
    [SerializeField]
    string[] optimizedImagesPath;

    //------------------

    [Header("Hint Variables")]
    [SerializeField]
    CanvasGroup hintSection;
    [SerializeField]
    Image hintGradient;
    [SerializeField]
    string hintGradientSpritePath;
    [SerializeField]
    Image[] hintSplashes;
    /// <summary>
    /// Parallel to hintSplashes and must not be longer than it, because the async load requests are
    /// sized by hintSplashes.
    /// </summary>
    [SerializeField]
    string[] hintSpritesPaths;
    [SerializeField]
    CanvasGroup[] hintPages;
    [SerializeField]
    Button hintPrevButton;
    [SerializeField]
    Button hintNextButton;
    int curHintPage = 0;
    GameObject hintPrevSelected;
    IEnumerator hintFadeIEnu;
    IEnumerator hintAsyncLoadIEnu;

    //------------------

    [Header("Objective Variables")]
    [SerializeField]
    GameObject tutorialObjectiveWrapper;
    [SerializeField]
    Image tutorialObjectiveDoneCheck;
    [SerializeField]
    Text tutorialObjectiveText;
    [SerializeField]
    string[] tutorialObjectives;
    [SerializeField]
    Selectable tutorialObjectiveButtonLockTarget;
    /// <summary>
    /// Seconds the objective check mark takes to fill.
    /// </summary>
    const float OBJECTIVE_FADE_SPEED = 0.5f;
    /// <summary>
    /// Index into tutorialObjectives. SetupTutorialObjectives starts it at 2 and
    /// ShowNextTutorialObjective only ever moves it forward by one.
    /// </summary>
    int curTutorialObjective;
    IEnumerator tutorialObjectiveIEnu;

    /// <summary>
    /// Row width per enhancement card; three cards at the default 300 give a 900-wide row.
    /// </summary>
    [SerializeField]
    float cardSizeFactor = 300.0f;

   

    /// <summary>
    /// Cap on random redraws for a single bonus rule. Reaching it makes InitializeBonusRequirements
    /// stop and return false.
    /// </summary>
    int whileThresholdBreak = 250;

    void Start()
    {
        // Caches the service object and components and puts every section into its hidden, reset
        // state. ShowMovieEditor later relies on rootCanvas and _api set here.
        _api = DollhouseAPI.Instance;

        rootCanvas = GetComponent<Canvas>();
        SetupHelperSection();
        SetupMovieEditorSection();
        SetupMoviePlaySection();
        SetupDragAndDrop();
        SetupReviewSection();
        SetupEnhancements();
        SetupContinueSection();
        SetupProceedSection();
        SetupBonusRequirements();

        // The canvas stays disabled until ShowMovieEditor, even though every section has already
        // been reset.
        rootCanvas.enabled = false;

        //---

        cardsDefaultPos = new Vector3[cards.Length];
        for (int i = 0; i < cards.Length; i++)
        {
            // Card positions are read here, while the object is still active, before it is
            // deactivated below.
            cardsDefaultPos[i] = cards[i].transform.localPosition;
        }

        gameObject.SetActive(false);
    }

    void Update()
    {
        // Polls controller input every frame; ControllerCheck returns at once while the editor
        // canvas is hidden.
        ControllerCheck();
    }

    public void ShowMovieEditor()
    {
        gameObject.SetActive(true);

        rootCanvas.enabled = true;

        // Resources must load before SetupMovieEditor, which hands the default, blacklist and WIP
        // thumbnails to clips and slots.
        InitializedOp();

        // Enhancement and continue state are reset on every show, so buttons from an earlier
        // submit start hidden again.
        SetupEnhancements();
        SetupContinueSection();

        SetupMovieEditor();
        SetupReviewSection();

        SetupHintSection();

        // Clearing this re-arms BeginSubmitProcess for the new showing.
        submitButtonPressed = false;
        // The hint overlay opens on its own only the first time, tracked through the MovieHints
        // preference; the delayed coroutine waits for the new screen before opening it.
        if (PlayerPrefs.GetInt("MovieHints", 0) == 0)
        {
            PlayerPrefs.SetInt("MovieHints", 1);
            StartCoroutine(_DelayedShowHint());
        }

        if (movieEditorCanvas != null)
        {
            movieEditorCanvas.alpha = 1.0f;
            movieEditorCanvas.interactable = true;
            movieEditorCanvas.blocksRaycasts = true;
        }
        SetupTutorialObjectives();
    }

    public void HideMovieEditor()
    {
        if (movieEditorCanvas != null)
        {
            movieEditorCanvas.alpha = 0.0f;
            movieEditorCanvas.interactable = false;
            movieEditorCanvas.blocksRaycasts = false;
        }

        rootCanvas.enabled = false;

        if (movieData != null)
        {
            movieData.Clear();
        }

        // A running playback is stopped through the stop-button path, so its clips are stopped and
        // released before CleanupOp unloads assets.
        if (playMovieIEnu != null)
        {
            StoppedButtonPressed();
        }

        // CleanupOp drops loaded sprites and textures and asks Resources to unload unused assets,
        // so the next ShowMovieEditor must load them again.
        CleanupOp();

        gameObject.SetActive(false);
    }

    void SetupHelperSection()
    {
        // The CanvasGroup and AudioSource are looked up only once; later calls just reset them.
        // The group starts at alpha 0, which ControllerCheck reads as the editor being closed.
        if (movieEditorCanvas == null)
        {
            movieEditorCanvas = GetComponent<CanvasGroup>();
        }
        if (movieEditorCanvas != null)
        {
            movieEditorCanvas.alpha = 0.0f;
            movieEditorCanvas.interactable = false;
            movieEditorCanvas.blocksRaycasts = false;
        }
        if (_audio == null)
        {
            _audio = GetComponent<AudioSource>();
        }
        if (_audio != null)
        {
            _audio.loop = false;
        }
    }

    void SelectObject(Selectable target)
    {
        if (target != null)
        {
            // Null targets are ignored; the actual selection happens in the coroutine.
            StartCoroutine(_SelectObject(target));
        }
    }

    IEnumerator _SelectObject(Selectable target)
    {
        EventSystem es = EventSystem.current;
        // Clearing the selection and waiting for the end of the frame means a target that was
        // already selected is selected afresh, so its select handlers run again.
        es.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        target.Select();
    }

    void ControllerCheck()
    {
        // Input is read only while the editor's own CanvasGroup is visible; SetupHelperSection and
        // HideMovieEditor set its alpha to 0.
        if (movieEditorCanvas == null || movieEditorCanvas.alpha == 0.0f)
        {
            return;
        }

        // Cancel is resolved in priority order: step back one review page, close the hint overlay,
        // then, only on the editor screen before submitting, close the proceed overlay or toggle
        // the continue overlay. BackButtonPressed is reached only when no continue overlay exists.
        if (_api.playerActions.Cancel.WasPressed)
        {
            if (reviewPrevButton.activeInHierarchy)
            {
                ReviewPreviousButtonPressed();
            }
            else if (hintSection != null && hintSection.alpha > 0.0f)
            {
                HideHintSection();
            }
            else if (movieEditorSection != null && movieEditorSection.alpha > 0.0f &&
                submitSection.alpha == 0.0f)
            {
                if (proceedSection != null && proceedSection.alpha > 0.0f)
                {
                    HideProceedSection();
                }
                else if (continueSection != null)
                {
                    if (continueSection.alpha > 0.0f)
                    {
                        HideContinueSection();
                    }
                    else
                    {
                        ShowContinueSection();
                    }
                }
                else
                {
                    BackButtonPressed();
                }
            }
        }

        // While hints are open the shoulder buttons page through them, and every editor shortcut
        // in the else branch is skipped.
        if (hintSection != null && hintSection.alpha > 0.0f)
        {
            if (_api.playerActions.UIL1.WasPressed)
            {
                PreviousHintPage();
            }
            if (_api.playerActions.UIR1.WasPressed)
            {
                NextHintPage();
            }
        }
        else
        {
            // With a proceed overlay this button opens it, but only while the tutorial lock target
            // is interactable; without one it submits straight away.
            if (_api.playerActions.UIAction3.WasPressed)
            {
                if (proceedSection != null)
                {
                    if (proceedSection.alpha == 0.0f && tutorialObjectiveButtonLockTarget != null && tutorialObjectiveButtonLockTarget.interactable)
                    {
                        ShowProceedSection();
                    }
                }
                else
                {
                    SubmitButtonPressed();
                }
            }
            if (_api.playerActions.UIAction4.WasPressed)
            {
                RemoveButtonPressed();
            }

            if (_api.playerActions.Submit.WasPressed && !_api.playerActions.Submit.WasPressed)
            {
                if (reviewNextButton.activeInHierarchy)
                {
                    ReviewNextButtonPressed();
                }
                else if (reviewDoneButton.activeInHierarchy)
                {
                    ReviewDoneButtonPressed();
                }
                else if (movieEditorSection != null && movieEditorSection.alpha > 0.0f &&
                    submitSection.alpha == 0.0f)
                {
                    AddClipButtonPressed();
                }
            }

            // The shoulder buttons cycle the selected clip's transition and cut position only on
            // the editor screen and before submitting.
            if (movieEditorSection != null && movieEditorSection.alpha > 0.0f &&
                submitSection.alpha == 0.0f)
            {
                if (_api.playerActions.UIR1.WasPressed)
                {
                    TransitionButtonPressed();
                }
                if (_api.playerActions.UIL1.WasPressed)
                {
                    CutPositionButtonPressed();
                }
            }

            // One button toggles playback, choosing play or stop from isPlaying.
            if (_api.playerActions.UIR2.WasPressed)
            {
                if (playButton != null && !isPlaying)
                {
                    PlayButtonPressed();
                }
                else if (stopButton != null && isPlaying)
                {
                    StoppedButtonPressed();
                }
            }
            if (_api.playerActions.UIL3.WasPressed)
            {
                PreviewButtonPressed();
            }
        }

        if (movieEditorSection != null && movieEditorSection.alpha > 0.0f &&
                submitSection.alpha == 0.0f)
        {
            // Hints toggle on release rather than on press.
            if (_api.playerActions.UIR3.WasReleased)
            {
                ToggleHintSection();
            }
        }
    }

    #region General
    public void BackButtonPressed()
    {
        GameObject tempObj = EventSystem.current.currentSelectedGameObject;
        if (tempObj != null)
        {
            Selectable tempSelect = tempObj.GetComponent<Selectable>();
            // Sending a pointer exit to the focused control clears its hover look before the menu
            // closes.
            tempSelect.OnPointerExit(null);
        }

        PlayTargetAudio(closeEditorClip);

        // With the service present, closing is handed to StopInGameMenu with MovieEditorBack;
        // HideMovieEditor runs directly only without it.
        if (_api != null)
        {
            _api.localPlayer.StopInGameMenu.Invoke(GameState.MovieEditorBack);
        }
        else
        {
            HideMovieEditor();
        }
    }

    public void SubmitButtonPressed()
    {
        // The proceed overlay is closed without restoring the earlier focus, since the submit
        // screens replace the editor.
        if (proceedSection != null && proceedSection.alpha > 0.0f)
        {
            proceedSection.alpha = 0.0f;
            proceedSection.interactable = false;
            proceedSection.blocksRaycasts = false;
            previousSelectable = null;
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Objective 3 is reached only when the tutorial counter sits at 2; see
        // ShowNextTutorialObjective.
        ShowNextTutorialObjective(3);

        PlayTargetAudio(submitClip);
        BeginSubmitProcess();
    }

    public void SaveMovie()
    {
        if (_api != null)
        {
            // Each chapter of two levels owns five consecutive save entries. Level 5 gives 5 / 2 =
            // 2 by integer division, so entries 10 to 14; FloorToInt receives an already whole
            // number. MovieSaveDataCheck has to leave the arrays long enough for curPos plus the
            // playlist length.
            int curPos = Mathf.FloorToInt(_api.progressData.curLevel / 2) * 5;

            if (_api.progressData.currentMovieSave == null)
            {
                _api.progressData.currentMovieSave = new MovieSaveData();
                // A new save is named by its creation time.
                _api.progressData.currentMovieSave.name = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            _api.progressData.currentMovieSave.MovieSaveDataCheck();
            for (int i = 0; i < playlist.Length; i++)
            {
                // Empty and blacklisted slots keep whatever clip number and type the entry held,
                // but their transition and cut are reset to CUT and FRONT.
                if (playlist[i] != null && playlist[i].recording.state != RecordingProcessedState.Blacklisted)
                {
                    _api.progressData.currentMovieSave.clipNumbers[curPos + i] = playlist[i].recording.id;
                    _api.progressData.currentMovieSave.killableTypes[curPos + i] = playlist[i].recording.type;
                    _api.progressData.currentMovieSave.transitions[curPos + i] = playlist[i].transition;
                    _api.progressData.currentMovieSave.cutPositions[curPos + i] = playlist[i].cutPosition;
                }
                else
                {
                    _api.progressData.currentMovieSave.transitions[curPos + i] = MovieTransitions.CUT;
                    _api.progressData.currentMovieSave.cutPositions[curPos + i] = MovieCutPositions.FRONT;
                }
            }
        }
    }

    string GetTransitionString(MovieTransitions target)
    {
        string returnStr = null;
        if (_api != null)
        {
            // Scans the whole table without stopping, so if a type appears twice the last match
            // wins. Returns null when nothing matches or the service is missing, and the entry's
            // default text when localization returns nothing.
            for (int i = 0; i < _api.UI.transitionStrings.Length; i++)
            {
                if (_api.UI.transitionStrings[i].type == target)
                {
                    returnStr = _api.local.GetStringValue(_api.UI.transitionStrings[i].localID, string.Empty);
                    if (returnStr == null || returnStr == string.Empty)
                    {
                        returnStr = _api.UI.transitionStrings[i].defaultValue;
                    }
                }
            }
        }
        return returnStr;
    }

    string GetCutPositionString(MovieCutPositions target)
    {
        string returnStr = null;
        if (_api != null)
        {
            // Same lookup as GetTransitionString, over the cut-position table.
            for (int i = 0; i < _api.UI.cutPosStrings.Length; i++)
            {
                if (_api.UI.cutPosStrings[i].type == target)
                {
                    returnStr = _api.local.GetStringValue(_api.UI.cutPosStrings[i].localID, string.Empty);
                    if (returnStr == null || returnStr == string.Empty)
                    {
                        returnStr = _api.UI.cutPosStrings[i].defaultValue;
                    }
                }
            }
        }
        return returnStr;
    }
    #endregion

    #region Audio Functions
    void PlayTargetAudio(AudioClip target)
    {
        if (target != null && _audio != null)
        {
            // Loop is cleared so a one-shot never inherits the loop flag left by
            // PlayTargetAudioOnLoop.
            _audio.loop = false;
            _audio.PlayOneShot(target);
        }
    }

    void PlayTargetAudioOnLoop(AudioClip target)
    {
        // Does nothing while the source is already playing, so calling it every frame, as the
        // review count-up does, keeps one loop going instead of restarting it.
        if (target != null && _audio != null && !_audio.isPlaying)
        {
            _audio.loop = true;
            _audio.clip = target;
            _audio.Play();
        }
    }

    void StopAudio()
    {
        if (_audio != null)
        {
            _audio.loop = false;
            _audio.Stop();
        }
    }
    #endregion

    #region Movie Editor
    void SetupMovieEditorSection()
    {
        HideMovieEditorSection();

        // The playlist is sized from the slot widgets once here; SetupMovieEditor later only
        // empties its entries.
        playlist = new MovieEditorData[playlistUI.Length];
        for (int i = 0; i < playlist.Length; i++)
        {
            playlist[i] = null;
        }
        cursorCurrentPos = 0;
    }

    void SetupMovieEditor()
    {
        isPlaying = false;
        if (playButton != null)
        {
            playButton.SetActive(true);
        }
        if (stopButton != null)
        {
            stopButton.SetActive(false);
        }

        // Collects clips from the current level and from the last completed level. Unprocessed
        // clips are left out unless the debug flag shows all.
        List<Recording> curData = new List<Recording>();

        // Get the current level clips
        if (_api.levelProgress.recordingsCollected != null)
        {
            List<Recording> recordings = _api.levelProgress.recordingsCollected;
            for (int i = 0; i < recordings.Count; i++)
            {
                if (_api.gameManager.t_debug.movieEditorShowAll ||
                    recordings[i].state != RecordingProcessedState.Unprocessed)
                {
                    curData.Add(recordings[i]);
                }
            }
        }

        // Get the last level clips
        List<LevelProgresData> levels = _api.progressData.completedLevels;
        int lastLevel = levels.Count;
        if (lastLevel > 0)
        {
            LevelProgresData level = levels[lastLevel - 1];
            List<Recording> recordings = level.recordingsCollected;
            int temp = recordings.Count;
            for (int i = 0; i < recordings.Count; i++)
            {
                if (_api.gameManager.t_debug.movieEditorShowAll ||
                    recordings[i].state != RecordingProcessedState.Unprocessed)
                {
                    curData.Add(recordings[i]);
                }
            }
        }

        // Chapter index by integer halving, so levels 4 and 5 are chapter 2. Indicators 0 to 5 are
        // always shown and later ones only from chapter 6; the fill and X marks appear only on the
        // indicator whose index equals the chapter.
        int curLv = _api.progressData.curLevel / 2;
        for (int i = 0; i < cutIndicatorObject.Length; i++)
        {
            if (cutIndicatorObject[i] != null)
            {
                if (i < 6 || curLv >= 6)
                {
                    cutIndicatorObject[i].SetActive(true);
                }
                else
                {
                    cutIndicatorObject[i].SetActive(false);
                }
            }
        }

        // Wrapper width follows the same chapter-6 switch as the extra indicators.
        if (cutIndicatorWrapper != null)
        {
            Vector2 temp = cutIndicatorWrapper.sizeDelta;
            if (curLv >= 6)
            {
                temp.x = 298;
            }
            else
            {
                temp.x = 255;
            }
            cutIndicatorWrapper.sizeDelta = temp;
        }
        for (int i = 0; i < cutIndicatorFill.Length; i++)
        {
            if (cutIndicatorFill[i] != null)
            {
                cutIndicatorFill[i].SetActive(i == curLv);
            }
        }
        for (int i = 0; i < cutIndicatorX.Length; i++)
        {
            if (cutIndicatorX[i] != null)
            {
                cutIndicatorX[i].SetActive(i == curLv);
            }
        }

        // Localized chapter name for the current story type, falling back to the level's plain
        // name when no text exists.
        chapterTitleText.text = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].loadingNameID[_api.progressData.curStoryType], string.Empty);
        if (chapterTitleText.text == null || chapterTitleText.text == string.Empty)
        {
            chapterTitleText.text = _api.levelSettings[_api.progressData.curLevel].name;
        }

        if (collectedCountText != null)
        {
            // The count is padded to two digits, so three clips show as 03/15.
            collectedCountText.text = curData.Count.ToString("00") + "/" + 15;
        }

        if (movieData == null)
        {
            movieData = new List<MovieEditorData>();
        }
        movieData.Clear();

        // Each clip gets a new entry with FRONT, CUT and no slot. Its index becomes clipPos, which
        // MovieEditorDrop uses to find a slot's clip again.
        for (int i = 0; i < curData.Count; i++)
        {
            MovieEditorData temp = new MovieEditorData();
            temp.clipPos = i;
            temp.selectedPos = -1;
            temp.cutPosition = MovieCutPositions.FRONT;
            temp.transition = MovieTransitions.CUT;
            temp.recording = curData[i];

            // Thumbnail and path are written onto the shared Recording: blacklisted and
            // unprocessed clips get fixed footage and thumbnails, the others ask the video
            // manager, and any preview still null falls back to the WIP texture.
            if (curData[i].state == RecordingProcessedState.Blacklisted)
            {
                curData[i].resourcePath = blacklistedFootagePath;
                curData[i].preview = thumbnailBlacklistTexture;
            }
            else if (curData[i].state == RecordingProcessedState.Unprocessed)
            {
                curData[i].resourcePath = missingFootagePath;
                curData[i].preview = thumbnailDefaultTexture;
            }
            else
            {
                curData[i].preview = _api.videoClipsManager.VideoClipPreviewRequest(curData[i]);
            }

            if (curData[i].preview == null)
            {
                curData[i].preview = thumbnailWIPTexture;
            }

            movieData.Add(temp);
        }

        // Refreshes every tile, including those past movieData's end, which UpdateMovieList
        // blanks.
        for (int i = 0; i < clipComponents.Length; i++)
        {
            UpdateMovieList(i);
        }
        // Slots are emptied without touching movieData, whose entries were just created with
        // selectedPos -1.
        for (int i = 0; i < playlistUI.Length; i++)
        {
            playlist[i] = null;
            playlistUI[i].filmPosBack.color = playlistPosDefaultColor;
            playlistUI[i].SetCutPos(MovieCutPositions.FRONT);
            playlistUI[i].cutPosText.text = GetCutPositionString(MovieCutPositions.FRONT);
            playlistUI[i].preview.texture = thumbnailDefaultTexture;
            playlistUI[i].preview.color = Color.white;
            playlistUI[i].transitionText.text = GetTransitionString(MovieTransitions.CUT);
            playlistUI[i].characterIcon.color = Color.clear;
        }

        // The cut target and free-slot highlight are refreshed without sound for the empty
        // playlist before the first tile is focused.
        UpdateCutInfoSection();
        UpdatePlaylistBGIndicator();
        ShowMovieEditorSection();
        SelectObject(clipComponents[0].clipButton);

        if (filmReel != null)
        {
            filmReel.rectTransform.localEulerAngles = Vector3.zero;
        }
        if (filmReelAnimIEnu != null)
        {
            StopCoroutine(filmReelAnimIEnu);
            filmReelAnimIEnu = null;
        }
    }

    void ShowMovieEditorSection()
    {
        // The drag layer is shown and hidden together with the editor section.
        if (movieEditorSection != null)
        {
            movieEditorSection.alpha = 1.0f;
            movieEditorSection.interactable = true;
            movieEditorSection.blocksRaycasts = true;
        }
        ShowDragAndDropSection();
    }

    void HideMovieEditorSection()
    {
        if (movieEditorSection != null)
        {
            movieEditorSection.alpha = 0.0f;
            movieEditorSection.interactable = false;
            movieEditorSection.blocksRaycasts = false;
        }
        HideDragAndDropSection();
    }

    void HideAllSettingLayers()
    {
        if (clipComponents != null)
        {
            // Hides every tile's settings layer and dims its borders, so no tile looks selected.
            foreach (MovieEditorClipUIComponents item in clipComponents)
            {
                item.settingLayer.alpha = 0.0f;
                item.settingLayer.interactable = false;
                item.settingLayer.blocksRaycasts = false;

                foreach (Image border in item.borders)
                {
                    border.color = moviesBorderUnselected;
                }
            }
        }
    }

    void ShowTargetSettingLayer(int target)
    {
        // An index past the last tile does nothing.
        if (clipComponents != null && target < clipComponents.Length)
        {
            clipComponents[target].settingLayer.alpha = 1.0f;
            clipComponents[target].settingLayer.interactable = true;
            clipComponents[target].settingLayer.blocksRaycasts = true;

            foreach (Image border in clipComponents[target].borders)
            {
                border.color = Color.white;
            }

            UpdateAddMoveLabel(target);
        }
    }

    void UpdateAddMoveLabel(int target)
    {
        if (target < movieData.Count)
        {
            // A clip already in a slot shows the move label and others show add, because pressing
            // add on a placed clip moves it to the next free slot.
            bool isAdd = movieData[target].selectedPos == -1;

            if (addButtonLabel != null)
            {
                addButtonLabel.SetActive(isAdd);
            }
            if (moveButtonLabel != null)
            {
                moveButtonLabel.SetActive(!isAdd);
            }
        }
    }

    public void RemoveButtonPressed()
    {
        // Removing is refused with the lock sound and shake during playback or when the cursor is
        // outside movieData. A clip that is in no slot passes this check, but RemoveFromPlaylist
        // then does nothing.
        if (cursorCurrentPos >= 0 && cursorCurrentPos < movieData.Count && !isPlaying)
        {
            RemoveFromPlaylist(cursorCurrentPos);
            ShowNextTutorialObjective(2);
        }
        else
        {
            PlayTargetAudio(lockedClip);
            LockedFilmReelEffect();
        }
    }

    public void AddClipButtonPressed()
    {
        TargetAddClipSelected(cursorCurrentPos);
    }

    public void TransitionButtonPressed()
    {
        TargetTransitionButtonPressed(cursorCurrentPos);
        // The pop animation plays on the tile even when the change was refused during playback.
        if (cursorCurrentPos < clipComponents.Length)
        {
            clipComponents[cursorCurrentPos].StartTransPop();
        }
    }

    public void CutPositionButtonPressed()
    {
        TargetCutPositionButtonPressed(cursorCurrentPos);
        if (cursorCurrentPos < clipComponents.Length)
        {
            clipComponents[cursorCurrentPos].StartCutPop();
        }
    }

    public void OnSelectTargetClip(int target)
    {
        HideAllSettingLayers();
        ShowTargetSettingLayer(target);
        // From here on every controller action and any drop acts on this clip, and the info panel
        // shows its enhancement.
        cursorCurrentPos = target;
        SetupEnhancementInfo(target);
    }

    public void TargetAddClipSelected(int target)
    {
        if (target >= 0 && target < movieData.Count && !isPlaying)
        {
            // The search starts at the slot after the clip's own, which is slot 0 for an unplaced
            // clip since selectedPos is -1, and walks forward with wrap-around until it finds an
            // empty slot or returns to the clip's own slot.
            int tempPos = movieData[target].selectedPos + 1;
            int oldPos = movieData[target].selectedPos;

            // Search for next available blank spot
            for (int i = 0; i < playlist.Length; i++)
            {
                // Example with five slots, the clip in slot 2, slot 3 filled and slot 4 empty: the
                // scan checks 3, then 4, and stops there. With every other slot filled it wraps
                // through 0 and 1 back to 2, which equals oldPos, so nothing changes.
                if (tempPos == playlist.Length)
                {
                    tempPos = 0;
                }

                if (playlist[tempPos] == null || tempPos == oldPos)
                {
                    break;
                }
                tempPos++;
            }

            // For an unplaced clip with every slot filled, the scan ends with tempPos equal to
            // playlist.Length, so the clip is not placed anywhere.
            if (tempPos != oldPos)
            {
                // The old slot is cleared first, because UpdatePlaylist writes the new slot
                // without touching any other.
                RemoveFromPlaylist(target);
                if (tempPos < playlist.Length)
                {
                    UpdatePlaylist(target, tempPos);
                }


                if (oldPos == -1)
                {
                    PlayTargetAudio(addingClip);
                }
                else
                {
                    PlayTargetAudio(movingClip);
                }

                UpdateAddMoveLabel(target);
                AddFilmReelEffect();
            }
        }
        else if (isPlaying)
        {
            PlayTargetAudio(lockedClip);
            LockedFilmReelEffect();
        }
    }

    public void TargetTransitionButtonPressed(int target)
    {
        if (target >= 0 && target < movieData.Count && !isPlaying)
        {
            // Each press advances CUT, FADE_BLACK, FADE_WHITE, CROSSFADE and back to CUT; any
            // other value is left unchanged.
            if (movieData[target].transition == MovieTransitions.CUT)
            {
                movieData[target].transition = MovieTransitions.FADE_BLACK;
            }
            else if (movieData[target].transition == MovieTransitions.FADE_BLACK)
            {
                movieData[target].transition = MovieTransitions.FADE_WHITE;
            }
            else if (movieData[target].transition == MovieTransitions.FADE_WHITE)
            {
                movieData[target].transition = MovieTransitions.CROSSFADE;
            }
            else if (movieData[target].transition == MovieTransitions.CROSSFADE)
            {
                movieData[target].transition = MovieTransitions.CUT;
            }

            // UpdatePlaylist without a slot argument re-renders the clip's current slot, or only
            // its tile when it is in none.
            UpdateMovieList(target);
            UpdatePlaylist(target);
            PlayTargetAudio(transitionClip);
        }
        else if (isPlaying)
        {
            PlayTargetAudio(lockedClip);
            LockedFilmReelEffect();
        }
    }

    public void TargetCutPositionButtonPressed(int target)
    {
        if (target >= 0 && target < movieData.Count && !isPlaying)
        {
            // Cycles FRONT, MIDDLE, BACK and back to FRONT. The slot holds the same object, so the
            // refresh below shows the change there too.
            if (movieData[target].cutPosition == MovieCutPositions.FRONT)
            {
                movieData[target].cutPosition = MovieCutPositions.MIDDLE;
            }
            else if (movieData[target].cutPosition == MovieCutPositions.MIDDLE)
            {
                movieData[target].cutPosition = MovieCutPositions.BACK;
            }
            else if (movieData[target].cutPosition == MovieCutPositions.BACK)
            {
                movieData[target].cutPosition = MovieCutPositions.FRONT;
            }

            UpdateMovieList(target);
            UpdatePlaylist(target);
            PlayTargetAudio(transitionClip);
        }
        else if (isPlaying)
        {
            PlayTargetAudio(lockedClip);
            LockedFilmReelEffect();
        }
    }

    void RemoveFromPlaylist(int target)
    {
        // Acts only on a clip that really sits in a slot. The slot widget gets the same empty look
        // SetupMovieEditor gives it.
        if (target >= 0 && target < movieData.Count && movieData[target].selectedPos >= 0 && movieData[target].selectedPos < playlist.Length)
        {
            int playPos = movieData[target].selectedPos;
            movieData[target].selectedPos = -1;
            UpdateMovieList(target);

            playlist[playPos] = null;
            playlistUI[playPos].filmPosBack.color = playlistPosDefaultColor;
            playlistUI[playPos].SetCutPos(MovieCutPositions.FRONT);
            playlistUI[playPos].cutPosText.text = GetCutPositionString(MovieCutPositions.FRONT);
            playlistUI[playPos].preview.texture = thumbnailDefaultTexture;
            playlistUI[playPos].transitionText.text = GetTransitionString(MovieTransitions.CUT);
            playlistUI[playPos].characterIcon.color = Color.clear;

            PreloadVideo();

            UpdatePlaylistBGIndicator();

            PlayTargetAudio(removingClip);
            RemoveFilmReelEffect();

            // Bonus colours and the cut target depend on the playlist, so both are recomputed
            // after each removal, the cut panel with a sound if the target changed.
            CheckBonusRequirements();

            UpdateCutInfoSection(true);
        }
    }

    void UpdatePlaylist(int moviePos, int playlistPos = -1)
    {
        MovieEditorData temp = null;
        if (moviePos >= 0 && moviePos < movieData.Count)
        {
            temp = movieData[moviePos];
        }

        if (temp != null)
        {
            // -1 means refresh the clip's existing slot; for a clip with selectedPos -1 only its
            // tile is refreshed. Callers moving a clip must clear its old slot first, since this
            // never clears one.
            if (playlistPos == -1)
            {
                playlistPos = temp.selectedPos;
            }

            if (playlistPos >= 0 && playlistPos < playlistUI.Length)
            {
                temp.selectedPos = playlistPos;
                playlist[playlistPos] = temp;
                playlistUI[playlistPos].filmPosBack.color = playlistPosSelectColor;
                playlistUI[playlistPos].SetCutPos(temp.cutPosition);
                playlistUI[playlistPos].cutPosText.text = GetCutPositionString(temp.cutPosition);
                playlistUI[playlistPos].transitionText.text = GetTransitionString(temp.transition);

                if (temp.recording != null)
                {
                    playlistUI[playlistPos].preview.texture = temp.recording.preview;
                    playlistUI[playlistPos].characterIcon.color = Color.white;
                    // The slot icon is found by mapping the recording type to an enhancement type
                    // and that to its sprite index.
                    playlistUI[playlistPos].characterIcon.sprite = enhCharacterChalkSprite[GetEnhDataPos(GetEnhancementType(temp.recording.type))];
                }
                else
                {
                    playlistUI[playlistPos].preview.texture = thumbnailDefaultTexture;
                    playlistUI[playlistPos].characterIcon.color = Color.clear;
                }
            }
            UpdateMovieList(moviePos);
            PreloadVideo();
            UpdatePlaylistBGIndicator();

            CheckBonusRequirements();

            UpdateCutInfoSection(true);

            ShowNextTutorialObjective(1);
        }
    }

    void UpdatePlaylistBGIndicator()
    {
        // Highlights the first empty slot, the one an unplaced clip would fill next since its
        // search starts at slot 0. With every slot filled no slot is highlighted.
        int target = -1;
        for (int i = 0; i < playlist.Length; i++)
        {
            if (playlist[i] == null)
            {
                target = i;
                break;
            }
        }

        foreach (MovieEditorPlayListUIComponents item in playlistUI)
        {
            item.background.color = Color.clear;
        }

        if (target >= 0 && target < playlistUI.Length)
        {
            playlistUI[target].background.color = playlistBackgroundColor;
        }
    }

    void UpdateMovieList(int moviePos)
    {
        MovieEditorData temp = null;
        if (moviePos >= 0 && moviePos < movieData.Count)
        {
            temp = movieData[moviePos];
        }
        // Tile i shows movieData[i]. Without an entry the tile is blanked and stops blocking
        // raycasts, which MovieEditorEndDrag respects when it restores raycasts.
        if (moviePos < clipComponents.Length)
        {
            if (temp != null)
            {
                clipComponents[moviePos].clipCanvas.interactable = true;
                clipComponents[moviePos].clipCanvas.blocksRaycasts = true;
                clipComponents[moviePos].clipIcon.texture = temp.recording.preview;
                clipComponents[moviePos].clipIcon.color = Color.white;
                clipComponents[moviePos].cutText.text = GetCutPositionString(temp.cutPosition);
                clipComponents[moviePos].transition.text = GetTransitionString(temp.transition);
                clipComponents[moviePos].SetCutPosition(temp.cutPosition);
                clipComponents[moviePos].playlistPosSection.alpha = temp.selectedPos >= 0 ? 1.0f : 0.0f;
                // Shows the slot number 1-based; the section is hidden when selectedPos is -1.
                clipComponents[moviePos].playlistPosText.text = (temp.selectedPos + 1).ToString("0");
                clipComponents[moviePos].characterIcon.sprite = enhCharacterChalkSprite[GetEnhDataPos(GetEnhancementType(temp.recording.type))];
                clipComponents[moviePos].characterIcon.color = Color.white;
            }
            else
            {
                clipComponents[moviePos].clipCanvas.interactable = false;
                clipComponents[moviePos].clipCanvas.blocksRaycasts = false;
                clipComponents[moviePos].clipIcon.texture = null;
                clipComponents[moviePos].clipIcon.color = Color.clear;
                clipComponents[moviePos].playlistPosSection.alpha = 0.0f;
                clipComponents[moviePos].characterIcon.sprite = null;
                clipComponents[moviePos].characterIcon.color = Color.clear;
            }
        }
    }

    void AddFilmReelEffect()
    {
        // Stopping first resets the reel, so rapid presses restart the turn from 0 rather than
        // stacking.
        StopFilmReelEffect();
        filmReelAnimIEnu = _AddFilmReelEffect();
        StartCoroutine(filmReelAnimIEnu);
    }

    IEnumerator _AddFilmReelEffect()
    {
        if (filmReel == null)
        {
            filmReelAnimIEnu = null;
            yield break;
        }

        float duration = 0.25f;
        float timer = Time.time + duration;

        Vector3 tv3 = Vector3.zero;
        while (timer >= Time.time)
        {
            // Progress is ((Time.time + duration) - timer) / duration, the time since start over
            // the duration: 0.1 s into the 0.25 s turn gives 0.4. The reel eases toward -72
            // degrees and snaps back to 0 when done.
            tv3.z = Mathf.SmoothStep(0.0f, -72.0f, ((Time.time + duration) - timer) / duration);
            filmReel.rectTransform.localEulerAngles = tv3;
            yield return new WaitForEndOfFrame();
        }

        filmReel.rectTransform.localEulerAngles = Vector3.zero;
        filmReelAnimIEnu = null;
    }

    void RemoveFilmReelEffect()
    {
        StopFilmReelEffect();
        filmReelAnimIEnu = _RemoveFilmReelEffect();
        StartCoroutine(filmReelAnimIEnu);
    }

    IEnumerator _RemoveFilmReelEffect()
    {
        if (filmReel == null)
        {
            filmReelAnimIEnu = null;
            yield break;
        }

        float duration = 0.25f;
        float timer = Time.time + duration;

        Vector3 tv3 = Vector3.zero;
        while (timer >= Time.time)
        {
            // Same eased turn as the add effect, in the opposite direction.
            tv3.z = Mathf.SmoothStep(0.0f, 72.0f, ((Time.time + duration) - timer) / duration);
            filmReel.rectTransform.localEulerAngles = tv3;
            yield return new WaitForEndOfFrame();
        }

        filmReel.rectTransform.localEulerAngles = Vector3.zero;
        filmReelAnimIEnu = null;
    }

    void PlayFilmReelEffect()
    {
        StopFilmReelEffect();
        filmReelAnimIEnu = _PlayFilmReelEffect();
        StartCoroutine(filmReelAnimIEnu);
    }

    IEnumerator _PlayFilmReelEffect()
    {
        if (filmReel == null)
        {
            filmReelAnimIEnu = null;
            yield break;
        }

        Vector3 tv3 = Vector3.zero;
        float amt = 0.0f;
        while (true)
        {
            // Spins at 360 degrees per second, wrapped to stay within one turn, until
            // StopFilmReelEffect ends it.
            amt += Time.deltaTime * 360.0f;
            if (amt >= 360.0f)
            {
                amt -= 360.0f;
            }
            tv3.z = -amt;
            filmReel.rectTransform.localEulerAngles = tv3;
            yield return new WaitForEndOfFrame();
        }
    }

    void StopFilmReelEffect()
    {
        if (filmReelAnimIEnu != null)
        {
            StopCoroutine(filmReelAnimIEnu);
            filmReelAnimIEnu = null;
        }
        if (filmReel != null)
        {
            filmReel.rectTransform.localEulerAngles = Vector3.zero;
        }
    }

    void PreviewFilmReelEffect()
    {
        StopFilmReelEffect();
        filmReelAnimIEnu = _PreviewFilmReelEffect();
        StartCoroutine(filmReelAnimIEnu);
    }

    IEnumerator _PreviewFilmReelEffect()
    {
        if (filmReel == null)
        {
            filmReelAnimIEnu = null;
            yield break;
        }

        float duration = 0.15f;
        float timer = Time.time + duration;

        while (timer >= Time.time)
        {
            // Scales from 1 to 1.25 over 0.15 s, then snaps back to 1.
            filmReel.rectTransform.localScale = Vector3.one * Mathf.SmoothStep(1.0f, 1.25f, ((Time.time + duration) - timer) / duration); ;
            yield return new WaitForEndOfFrame();
        }
        filmReel.rectTransform.localScale = Vector3.one;
        filmReelAnimIEnu = null;
    }

    void LockedFilmReelEffect()
    {
        // Not stored in filmReelAnimIEnu, so StopFilmReelEffect does not cancel it and it can run
        // alongside a spin.
        StartCoroutine(_LockedFilmReelEffect());
    }

    IEnumerator _LockedFilmReelEffect()
    {
        if (filmReel == null)
        {
            yield break;
        }

        float duration = 0.3f;
        float timer = Time.time + duration;

        Vector2 tv2 = Vector2.zero;
        while (timer >= Time.time)
        {
            // The eased angle runs from 0 to 720 degrees, so the cosine swings the reel up to 10
            // units sideways through two full cycles in 0.3 s.
            tv2.x = Mathf.Cos(Mathf.Deg2Rad * Mathf.SmoothStep(0.0f, 720.0f, ((Time.time + duration) - timer) / duration)) * 10;
            filmReel.rectTransform.anchoredPosition = tv2;
            yield return new WaitForEndOfFrame();
        }
        filmReel.rectTransform.anchoredPosition = Vector3.zero;
    }
    #endregion

    #region Movie Theatre
    void SetupMoviePlaySection()
    {
        if (frontTheatreScreen != null)
        {
            frontTheatreScreen.texture = null;
            frontTheatreScreen.color = Color.clear;
        }
        if (backTheatreScreen != null)
        {
            backTheatreScreen.texture = null;
            backTheatreScreen.color = Color.clear;
        }
        currentLoadedVideo = string.Empty;

        isPlaying = false;
        currentLoadedVideo = string.Empty;
        nextLoadedVideo = string.Empty;
        currentPreview = string.Empty;
        playTransition = MovieTransitions.CUT;
        playCuts = MovieCutPositions.FRONT;
        nextCutPos = MovieCutPositions.FRONT;
        transitionDuration = _api.videoClipsManager.transitionDuration;
        // Any preview, playback or transition coroutine left running is stopped so nothing keeps
        // writing to the reset screens.
        if (previewPlayerIEnu != null)
        {
            StopCoroutine(previewPlayerIEnu);
            previewPlayerIEnu = null;
        }
        if (playMovieIEnu != null)
        {
            StopCoroutine(playMovieIEnu);
            playMovieIEnu = null;
        }
        if (transitionIEnu != null)
        {
            StopCoroutine(transitionIEnu);
            transitionIEnu = null;
        }
    }

    void PreloadVideo()
    {
    }

    IEnumerator TransitionEffectIEnu()
    {
        // Runs during the last transitionDuration seconds of a clip and is chosen by
        // playTransition, the transition of the clip now ending.
        if (frontTheatreScreen != null && backTheatreScreen != null)
        {
            Color frontColour = Color.white;
            Color backColour = Color.white;
            float timer = Time.time + _api.videoClipsManager.transitionDuration;

            switch (playTransition)
            {
                case MovieTransitions.CROSSFADE:
                    // Crossfade: the current clip moves to the back screen at full alpha, the next
                    // goes on the front at zero alpha and is started now, and the two alphas sum
                    // to 1 while the back fades out. On the last slot nextLoadedVideo is empty, so
                    // the front stays blank and the picture fades out.
                    frontColour = Color.white;
                    frontColour.a = 0.0f;
                    backColour = Color.white;
                    backTheatreScreen.color = backColour;
                    backTheatreScreen.texture = _api.videoClipsManager.GetVideoTexture(currentLoadedVideo);
                    frontTheatreScreen.color = frontColour;
                    if (nextLoadedVideo != null && nextLoadedVideo != string.Empty)
                    {
                        frontTheatreScreen.texture = _api.videoClipsManager.GetVideoTexture(nextLoadedVideo);
                        _api.videoClipsManager.PlayVideoWithTime(nextLoadedVideo, nextCutPos, false);
                    }
                    else
                    {
                        frontTheatreScreen.texture = null;
                    }

                    while (timer >= Time.time)
                    {
                        backColour.a = Mathf.SmoothStep(1.0f, 0.0f, (Time.time + _api.videoClipsManager.transitionDuration - timer) / _api.videoClipsManager.transitionDuration);
                        backTheatreScreen.color = backColour;
                        frontColour.a = 1.0f - backColour.a;
                        frontTheatreScreen.color = frontColour;
                        yield return null;
                    }

                    backColour.a = 0.0f;
                    backTheatreScreen.color = backColour;
                    frontColour.a = 1.0f;
                    frontTheatreScreen.color = frontColour;
                    break;
                case MovieTransitions.FADE_BLACK:
                    // Fade to black or white: the back screen becomes a plain colour and the front
                    // clip fades away over it. The next clip is not started here, so _PlayMovie
                    // starts it once this clip ends.
                    backColour = Color.black;
                    backTheatreScreen.color = backColour;
                    backTheatreScreen.texture = null;

                    while (timer >= Time.time)
                    {
                        frontColour.a = Mathf.SmoothStep(1.0f, 0.0f, (Time.time + _api.videoClipsManager.transitionDuration - timer) / _api.videoClipsManager.transitionDuration);
                        frontTheatreScreen.color = frontColour;
                        yield return new WaitForEndOfFrame();
                    }

                    frontColour.a = 0.0f;
                    frontTheatreScreen.color = frontColour;
                    break;
                case MovieTransitions.FADE_WHITE:
                    backColour = Color.white;
                    backTheatreScreen.color = backColour;
                    backTheatreScreen.texture = null;

                    while (timer >= Time.time)
                    {
                        frontColour.a = Mathf.SmoothStep(1.0f, 0.0f, (Time.time + _api.videoClipsManager.transitionDuration - timer) / _api.videoClipsManager.transitionDuration);
                        frontTheatreScreen.color = frontColour;
                        yield return new WaitForEndOfFrame();
                    }

                    frontColour.a = 0.0f;
                    frontTheatreScreen.color = frontColour;
                    break;
                case MovieTransitions.CUT:
                default:
                    // A straight cut only waits out the transition window; the switch happens when
                    // _PlayMovie moves to the next slot.
                    yield return new WaitForSeconds(_api.videoClipsManager.transitionDuration);
                    break;
            }
        }

        // Clearing the field tells _PlayMovie no transition is running; _PlayMovie also stops one
        // still running when each clip ends.
        transitionIEnu = null;
    }

    IEnumerator _PlayMovie()
    {
        if (frontTheatreScreen != null && backTheatreScreen != null)
        {
            // Empty slots play the missing-footage clip with FRONT and CUT, so every slot takes
            // the same playing time.
            if (playlist[0] == null)
            {
                currentLoadedVideo = missingFootagePath;
                playCuts = MovieCutPositions.FRONT;
                playTransition = MovieTransitions.CUT;
            }
            else
            {
                currentLoadedVideo = playlist[0].recording.resourcePath;
                playCuts = playlist[0].cutPosition;
                playTransition = playlist[0].transition;
            }
            _api.videoClipsManager.VideoClipRequest(currentLoadedVideo);

            float curPlaytime = 0.0f;
            // The transition starts this long into each clip: with a 5 s maximum and a 1 s
            // transition, at 4 s.
            float transitionCutoff = _api.videoClipsManager.clipMaxLength - _api.videoClipsManager.transitionDuration;
           

            MovieTransitions nextTransition = MovieTransitions.CUT;
            for (int i = 0; i < playlist.Length; i++)
            {
                // Waits for each clip to load; the first was requested above, each later one
                // during the clip before it.
                while (!_api.videoClipsManager.IsReady(currentLoadedVideo))
                {
                    yield return new WaitForEndOfFrame();
                }

                frontTheatreScreen.texture = _api.videoClipsManager.GetVideoTexture(currentLoadedVideo);
                frontTheatreScreen.color = Color.white;
                backTheatreScreen.texture = null;
                backTheatreScreen.color = Color.clear;

                // A crossfade has already started the next clip, so it is only started here when
                // the earlier transition did not start it.
                if (!_api.videoClipsManager.IsPlaying(currentLoadedVideo))
                {
                    _api.videoClipsManager.PlayVideoWithTime(currentLoadedVideo, playCuts, false);
                }

                movieTimer = Time.time;

                // Requests the following slot's clip now so it loads while this one plays. On the
                // last slot nothing is set, leaving nextLoadedVideo empty from the previous step.
                if (i + 1 < playlist.Length)
                {
                    if (playlist[i + 1] == null)
                    {
                        nextLoadedVideo = missingFootagePath;
                        nextCutPos = MovieCutPositions.FRONT;
                        nextTransition = MovieTransitions.CUT;
                    }
                    else
                    {
                        nextLoadedVideo = playlist[i + 1].recording.resourcePath;
                        nextCutPos = playlist[i + 1].cutPosition;
                        nextTransition = playlist[i + 1].transition;
                    }

                    // The same path in two adjacent slots is requested only once, and the
                    // end-of-clip release below also skips it so the shared clip stays loaded.
                    if (nextLoadedVideo != currentLoadedVideo)
                    {
                        _api.videoClipsManager.VideoClipRequest(nextLoadedVideo);
                    }
                }

                // Each clip runs for exactly clipMaxLength seconds of game time, with the
                // transition coroutine started once the cutoff is passed.
                do
                {
                    yield return new WaitForEndOfFrame();
                    curPlaytime = Time.time - movieTimer;

                    //Transition Processing
                    if (transitionIEnu == null && curPlaytime >= transitionCutoff)
                    {
                        transitionIEnu = TransitionEffectIEnu();
                        StartCoroutine(transitionIEnu);
                    }
                }
                while (curPlaytime < _api.videoClipsManager.clipMaxLength);

                if (transitionIEnu != null)
                {
                    StopCoroutine(transitionIEnu);
                    transitionIEnu = null;
                }
                // The finished clip is paused and released unless the next slot reuses it; then
                // the next slot's path, cut and transition become current.
                _api.videoClipsManager.PauseVideoClip(currentLoadedVideo);
                if (currentLoadedVideo != nextLoadedVideo)
                {
                    _api.videoClipsManager.CleanUp(currentLoadedVideo);
                }
                currentLoadedVideo = nextLoadedVideo;
                playCuts = nextCutPos;
                playTransition = nextTransition;
                nextLoadedVideo = string.Empty;
            }

            // After the last slot both screens are cleared and the play and stop buttons are
            // reset.
            frontTheatreScreen.texture = null;
            frontTheatreScreen.color = Color.clear;
            backTheatreScreen.texture = null;
            backTheatreScreen.color = Color.clear;

        }

        PlayTargetAudio(stopClip);
        StopFilmReelEffect();

        isPlaying = false;
        if (playButton != null)
        {
            playButton.SetActive(true);
        }
        if (stopButton != null)
        {
            stopButton.SetActive(false);
        }
        playMovieIEnu = null;
    }

    public void PlayButtonPressed()
    {
        // Ignored while a playback run exists. A running preview and any leftover transition are
        // stopped first so neither draws on the theatre screens.
        if (playMovieIEnu == null)
        {
            isPlaying = true;
            if (playButton != null)
            {
                playButton.SetActive(false);
            }
            if (stopButton != null)
            {
                stopButton.SetActive(true);
            }

            StopPreviewClip();

            if (transitionIEnu != null)
            {
                StopCoroutine(transitionIEnu);
                transitionIEnu = null;
            }
            PlayTargetAudio(playClip);
            PlayFilmReelEffect();
            playMovieIEnu = _PlayMovie();
            StartCoroutine(playMovieIEnu);
        }
    }

    public void StoppedButtonPressed()
    {
        isPlaying = false;
        if (playButton != null)
        {
            playButton.SetActive(true);
        }
        if (stopButton != null)
        {
            stopButton.SetActive(false);
        }

        if (frontTheatreScreen != null)
        {
            frontTheatreScreen.texture = null;
            frontTheatreScreen.color = Color.clear;
        }
        if (backTheatreScreen != null)
        {
            backTheatreScreen.texture = null;
            backTheatreScreen.color = Color.clear;
        }

        // Both coroutines are stopped first; then the current clip and any preloaded next clip are
        // stopped and released.
        if (playMovieIEnu != null)
        {
            StopCoroutine(playMovieIEnu);
            playMovieIEnu = null;
        }
        if (transitionIEnu != null)
        {
            StopCoroutine(transitionIEnu);
            transitionIEnu = null;
        }
        _api.videoClipsManager.StopVideoClip(currentLoadedVideo);
        _api.videoClipsManager.CleanUp(currentLoadedVideo);
        if (nextLoadedVideo != string.Empty)
        {
            _api.videoClipsManager.CleanUp(nextLoadedVideo);
        }

        PlayTargetAudio(stopClip);
        StopFilmReelEffect();
        PreloadVideo();
    }

    public void PreviewButtonPressed()
    {
        StartPreviewTargetClip(cursorCurrentPos);
        PlayTargetAudio(previewClip);
        PreviewFilmReelEffect();
    }

    void StartPreviewTargetClip(int target)
    {
        // Only one preview runs at a time: an existing one is stopped and its clip released first.
        if (previewPlayerIEnu != null)
        {
            StopPreviewClip();
        }
        previewPlayerIEnu = _PreviewClip(target);
        StartCoroutine(previewPlayerIEnu);
    }

    IEnumerator _PreviewClip(int target)
    {
        // Needs an index inside movieData and a clip with a non-empty path; otherwise the
        // coroutine only clears its own field.
        if (target >= 0 && target < movieData.Count && movieData[target].recording.resourcePath != string.Empty)
        {
            currentPreview = movieData[target].recording.resourcePath;
            _api.videoClipsManager.VideoClipRequest(currentPreview);
            while (!_api.videoClipsManager.IsReady(currentPreview))
            {
                yield return new WaitForEndOfFrame();
            }

            if (frontTheatreScreen != null)
            {
                frontTheatreScreen.texture = _api.videoClipsManager.GetVideoTexture(currentPreview );
                frontTheatreScreen.color = Color.white;
            }
            _api.videoClipsManager.PlayVideoWithTime(currentPreview, movieData[target].cutPosition, false);
            // Plays from the clip's cut position for the shorter of its length and the editor
            // maximum, or until the manager reports it stopped; a 3 s clip with a 5 s maximum runs
            // 3 s.
            float playDuration = Mathf.Min(_api.videoClipsManager.clipMaxLength, _api.videoClipsManager.GetVideoDuration(currentPreview));
            float timer = Time.time + playDuration;
            while (_api.videoClipsManager.IsPlaying(currentPreview) && timer >= Time.time)
            {
                yield return new WaitForEndOfFrame();
            }

            _api.videoClipsManager.StopVideoClip(currentPreview);
            _api.videoClipsManager.CleanUp(currentPreview);

            if (frontTheatreScreen != null)
            {
                frontTheatreScreen.texture = null;
                frontTheatreScreen.color = Color.clear;
            }

            if (target == 0)
            {
                PreloadVideo();
            }
        }
        previewPlayerIEnu = null;
    }

    void StopPreviewClip()
    {
        if (previewPlayerIEnu != null)
        {
            StopCoroutine(previewPlayerIEnu);
            previewPlayerIEnu = null;
        }
        // currentPreview is cleared only here, so this also releases a preview that already
        // finished on its own.
        if (currentPreview != string.Empty)
        {
            _api.videoClipsManager.StopVideoClip(currentPreview);
            _api.videoClipsManager.CleanUp(currentPreview);
            currentPreview = string.Empty;

            if (frontTheatreScreen != null)
            {
                frontTheatreScreen.texture = null;
                frontTheatreScreen.color = Color.clear;
            }

            PreloadVideo();
        }
    }

    public void SelectTargetClip(int target)
    {
        // Focuses a tile through the delayed SelectObject; an index past the last tile does
        // nothing.
        if (clipComponents != null && target < clipComponents.Length)
        {
            SelectObject(clipComponents[target].clipButton);
        }
    }
    #endregion

    #region Drag And Drop
    void SetupDragAndDrop()
    {
        if (dragOverlay != null)
        {
            dragOverlay.color = Color.clear;
            dragOverlay.raycastTarget = false;
        }
        HideDragAndDropSection();
    }

    void ShowDragAndDropSection()
    {
        if (dragDropSection != null)
        {
            dragDropSection.alpha = 1.0f;
            dragDropSection.interactable = true;
            dragDropSection.blocksRaycasts = true;
        }
    }

    void HideDragAndDropSection()
    {

        if (dragDropSection != null)
        {
            dragDropSection.alpha = 0.0f;
            dragDropSection.interactable = false;
            dragDropSection.blocksRaycasts = false;
        }
    }

    public void MovieEditorBeginDrag(BaseEventData data)
    {
        // Tiles stop blocking raycasts while dragging, so the drop raycast can reach the playlist
        // frames under the pointer.
        foreach (MovieEditorClipUIComponents item in clipComponents)
        {
            item.clipCanvas.blocksRaycasts = false;
        }

        if (dragOverlay != null)
        {
            // The dragged picture comes from the tile component on the parent of the selected
            // object.
            MovieEditorClipUIComponents target = data.selectedObject.transform.parent.GetComponent<MovieEditorClipUIComponents>();
            if (target != null)
            {
                dragOverlay.texture = target.clipIcon.texture;
            }
            dragOverlay.color = Color.white;
        }
    }

    public void MovieEditorDrag(BaseEventData data)
    {
        if (dragOverlay != null)
        {
            PointerEventData temp = (PointerEventData)data;
            Vector2 localPos = Vector2.zero;
            
            // Converts the pointer from screen space to dragContainer space with the canvas
            // camera; the overlay moves only when the conversion succeeds.
            if (dragContainer != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, temp.position, GetComponent<Canvas>().worldCamera, out localPos))
            {
                dragOverlay.rectTransform.anchoredPosition = localPos;
            }
        }
    }

    public void MovieEditorEndDrag(BaseEventData data)
    {
        if (dragOverlay != null)
        {
            dragOverlay.texture = null;
            dragOverlay.color = Color.clear;
        }

        foreach (MovieEditorClipUIComponents item in clipComponents)
        {
            // Only tiles that hold a clip get raycasts back, matching the state UpdateMovieList
            // set.
            if (item.clipCanvas.interactable)
            {
                item.clipCanvas.blocksRaycasts = true;
            }
        }
    }

    public void MovieEditorDrop(BaseEventData data)
    {
        if (dragOverlay != null)
        {
            PointerEventData temp = (PointerEventData)data;
            GameObject sender = temp.pointerCurrentRaycast.gameObject;

            int target = -1;

            // The slot is found by comparing the raycast hit with each slot's frame object; a drop
            // anywhere else does nothing.
            for (int i = 0; i < playlistUI.Length; i++)
            {
                if (playlistUI[i].frame.gameObject == sender)
                {
                    target = i;
                }
            }
            if (target >= 0)
            {
                // Dropping onto a filled slot first sends its clip back to the list. The dragged
                // clip, taken from cursorCurrentPos, then leaves its own slot and takes this one.
                if (playlist[target] != null)
                {
                    RemoveFromPlaylist(playlist[target].clipPos);
                }
                RemoveFromPlaylist(cursorCurrentPos);
                UpdatePlaylist(cursorCurrentPos, target);
            }
        }
    }
    #endregion

    #region Review Section
    void SetupReviewSection()
    {
        HideReviewSection();
        HideChapterEnd();

        if (submitSection != null)
        {
            submitSection.alpha = 0.0f;
            submitSection.interactable = false;
            submitSection.blocksRaycasts = false;
        }
        if (submitWrapper != null)
        {
            submitWrapper.alpha = 0.0f;
            submitWrapper.interactable = false;
            submitWrapper.blocksRaycasts = false;
        }
        if (submitDial != null)
        {
            submitDial.fillAmount = 0.0f;
        }
        submitSpeed = 1.0f;
        if (submitAnimIEnu != null)
        {
            StopCoroutine(submitAnimIEnu);
            submitAnimIEnu = null;
        }

        if (reviewResultsSection != null)
        {
            reviewResultsSection.alpha = 0.0f;
            reviewResultsSection.interactable = false;
            reviewResultsSection.blocksRaycasts = false;
        }
        if (reviewPrevButton != null)
        {
            reviewPrevButton.SetActive(false);
        }
        if (reviewNextButton != null)
        {
            reviewNextButton.SetActive(false);
        }
        if (reviewDoneButton != null)
        {
            reviewDoneButton.SetActive(false);
        }
        if (reviewPageAnimIEnu != null)
        {
            StopCoroutine(reviewPageAnimIEnu);
            reviewPageAnimIEnu = null;
        }

        if (chapterEndAnimIEnu != null)
        {
            StopCoroutine(chapterEndAnimIEnu);
            chapterEndAnimIEnu = null;
        }

        // A new list on each reset, so cards from an earlier submit are not kept.
        enhancementGained = new List<MonsterScareType>();

        if (bloodWrapper != null)
        {
            bloodWrapper.alpha = 0.0f;
            bloodWrapper.interactable = false;
            bloodWrapper.blocksRaycasts = false;
        }
    }

    void ShowReviewSection()
    {
        if (reviewSection != null)
        {
            reviewSection.alpha = 1.0f;
            reviewSection.interactable = true;
            reviewSection.blocksRaycasts = true;
        }
    }

    void HideReviewSection()
    {
        if (reviewSection != null)
        {
            reviewSection.alpha = 0.0f;
            reviewSection.interactable = false;
            reviewSection.blocksRaycasts = false;
        }
    }

    void BeginSubmitProcess()
    {
        // Runs once per showing, since the flag is cleared only by ShowMovieEditor.
        if (submitButtonPressed)
        {
            return;
        }

        submitButtonPressed = true;
        // The save and all results are computed at once, before any animation, so later screens
        // only display stored values. EvaluatePlaythrough also adds the enhancements and any
        // Prison experience to progress.
        SaveMovie();
        EvaluatePlaythrough();

        submitSpeed = 1;

        if (chapterEndTitle != null)
        {
            // Title is the localized chapter name plus the localized end word, lower-cased.
            string temp = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].loadingNameID[_api.progressData.curStoryType], string.Empty) + " " +
                _api.local.GetStringValue("end", string.Empty);
            chapterEndTitle.text = temp.ToLower();
        }
        HideChapterEnd();
        ShowReviewSection();

        if (movieEditorSection != null)
        {
            movieEditorSection.alpha = 0.0f;
            movieEditorSection.interactable = false;
            movieEditorSection.blocksRaycasts = false;
        }

        if (submitSection != null)
        {
            submitSection.alpha = 1.0f;
            submitSection.interactable = true;
            submitSection.blocksRaycasts = true;
        }


        if (submitDialSection != null)
        {
            submitDialSection.alpha = 1.0f;
        }
        if (reviewResultsSection != null)
        {
            reviewResultsSection.alpha = 1.0f;
        }

        if (submitSpeedupButton != null)
        {
            SelectObject(submitSpeedupButton);
        }
        if (submitCurseContinueButton != null)
        {
            submitCurseContinueButton.gameObject.SetActive(false);
        }

        if (submitAnimIEnu != null)
        {
            StopCoroutine(submitAnimIEnu);
        }
        // The dial animation needs the dial, the submit section and the wrapper; without any of
        // them the screen stays on the submit section.
        if (submitDial != null && submitSection != null && submitWrapper != null)
        {
            submitAnimIEnu = SubmitProcess();
            StartCoroutine(submitAnimIEnu);
        }
    }

    KillableCharType DetermineNextCutCharacter()
    {
        // Passes the recordings in filled slots and every recording offered this session to the
        // game manager, which picks the character.
        List<Recording> cutClips = new List<Recording>();
        for (int i = 0; i < playlist.Length; i++)
        {
            if (playlist[i] != null && playlist[i].recording != null)
            {
                cutClips.Add(playlist[i].recording);
            }
        }

        List<Recording> fullClips = new List<Recording>();
        for (int i = 0; i < movieData.Count; i++)
        {
            fullClips.Add(movieData[i].recording);
        }

        return _api.gameManager.DetermineNextVanquishedCharacter(cutClips, fullClips);
    }

    IEnumerator SubmitProcess()
    {
        // Waits for the submit sound to finish before revealing anything.
        if (submitClip != null)
        {
            yield return new WaitForSeconds(submitClip.length);
        }

        KillableCharType cutTarget = DetermineNextCutCharacter();

        string cutTargetName = string.Empty;
        string cutTargetDetails = string.Empty;

        // Level 13 replaces the chosen character with a fixed name, the sprite at index 6 and no
        // details panel.
        bool isImprisoned = _api.progressData.curLevel == 13;

        // Name keys and curse-text keys per character type; the Rose value uses a different name
        // key. Unknown values show ??? with no details.
        switch (cutTarget)
        {
            case KillableCharType.Alice:
                cutTargetName = "Alice";
                cutTargetDetails = "alicecurse";
                break;
            case KillableCharType.Dahlia:
                cutTargetName = "Dahlia";
                cutTargetDetails = "dahliacurse";
                break;
            case KillableCharType.Evelyn:
                cutTargetName = "Evelyn";
                cutTargetDetails = "evelyncurse";
                break;
            case KillableCharType.Ivy:
                cutTargetName = "Ivy";
                cutTargetDetails = "ivycurse";
                break;
            case KillableCharType.Katherine:
                cutTargetName = "Katherine";
                cutTargetDetails = "katcurse";
                break;
            case KillableCharType.Rose:
                cutTargetName = "Faith";
                cutTargetDetails = "faithcurse";
                break;
                case KillableCharType.Vesper:
                cutTargetName = "Vesper";
                cutTargetDetails = "vespercurse";
                break;
            default:
                cutTargetName = "???";
                cutTargetDetails = string.Empty;
                break;
        }
        if (isImprisoned)
        {
            cutTargetName = "Emily";
            cutTargetDetails = string.Empty;
        }

        // The key itself is the fallback when no localized name exists.
        cutTargetName = _api.local.GetStringValue(cutTargetName, cutTargetName);

        if (submitCurseTargetSplash != null)
        {
            if (isImprisoned)
            {
                submitCurseTargetSplash.sprite = enhCharacterChalkSprite[6];
            }
            else
            {
                submitCurseTargetSplash.sprite = GetCharacterChalkSprite(cutTarget);
            }
        }
        if (submitCurseSection != null)
        {
            submitCurseSection.alpha = 0.0f;
            submitCurseSection.interactable = false;
            submitCurseSection.blocksRaycasts = false;
        }
        if (submitCurseDetailsSection != null)
        {
            if (isImprisoned)
            {
                submitCurseDetailsSection.SetActive(false);
            }
            else
            {
                submitCurseDetailsSection.SetActive(true);
            }
        }
        if (submitCurseTargetText != null)
        {
            // The name fills the localized who-has-been-cut template, and the result is
            // upper-cased.
            submitCurseTargetText.text = string.Format(_api.local.GetStringValue("whohasbeencut", "whohasbeencut"), cutTargetName).ToUpper();
        }
        if (submitCurseDetailsText != null)
        {
            submitCurseDetailsText.text = _api.local.GetStringValue(cutTargetDetails, cutTargetDetails);
        }

        submitWrapper.alpha = 1.0f;

        PlayTargetAudioOnLoop(submissionClip);
        float amt = 0.0f;
        // The dial fills over 3 units of scaled time: 3 s at speed 1, or 1 s once SubmitSpeedup
        // sets speed 3.
        float target = 3.0f;


        while (amt <= target)
        {
            amt += Time.deltaTime * submitSpeed;
            submitDial.fillAmount = amt / target;
            yield return new WaitForEndOfFrame();
        }

        submitDial.fillAmount = 1;

        yield return new WaitForSeconds(0.2f);

        // The splatter camera is searched among inactive children too; it is switched on only for
        // the reveal and off again after the applause.
        RainCameraController bloodCam = GetComponentInChildren<RainCameraController>(true);
        if (bloodCam)
        {
            PlayTargetAudio(bloodSplatterSFX);
            bloodCam.gameObject.SetActive(true);
            bloodCam.Refresh();
            bloodCam.Play();
        }
        if (submitDialSection != null)
        {
            submitDialSection.alpha = 0.0f;
        }
        if (submitCurseSection != null)
        {
            submitCurseSection.alpha = 1.0f;
        }

        yield return new WaitForSeconds(1f);

        // The pause equals the applause length, or 0.5 s when no applause clip is set.
        float delay = 0.5f;
        if (reviewSFXClapping != null)
        {
            PlayTargetAudio(reviewSFXClapping);
            delay = reviewSFXClapping.length;
        }
        yield return new WaitForSeconds(delay);
        if (bloodCam)
        {
            bloodCam.gameObject.SetActive(false);
        }
        if (submitCurseContinueButton != null)
        {
            submitCurseContinueButton.gameObject.SetActive(true);
            SelectObject(submitCurseContinueButton);
        }
        submitAnimIEnu = null;
    }

    public void SubmissionContinueButtonClick()
    {
        if (submitAnimIEnu != null)
        {
            StopCoroutine(submitAnimIEnu);
        }
        submitAnimIEnu = _SubmissionContinueFade();
        StartCoroutine(submitAnimIEnu);
    }

    IEnumerator _SubmissionContinueFade()
    {
        // The card canvas is made visible before the submit section fades out, and review page 0
        // is filled now for later.
        if (enhancementCanvas != null)
        {
            enhancementCanvas.alpha = 1.0f;
        }
        currentReviewPage = 0;
        PopulateReviewPage(currentReviewPage);

        float fadeSpeed = 0.25f;
        float amt = Time.time + fadeSpeed;
        while (amt >= Time.time)
        {
            submitSection.alpha = Mathf.SmoothStep(1.0f, 0.0f, ((Time.time + fadeSpeed) - amt) / fadeSpeed);
            yield return new WaitForEndOfFrame();
        }
        submitSection.alpha = 0.0f;
        submitWrapper.alpha = 0.0f;
        if (bloodWrapper != null)
        {
            bloodWrapper.alpha = 0.0f;
        }
        submitSection.interactable = false;
        submitSection.blocksRaycasts = false;

        // Hands over to the enhancement cards once the submit section is fully hidden and no
        // longer interactive.
        ResetAndStartEnhancementPage();
        submitAnimIEnu = null;
    }

    public void SubmitSpeedup()
    {
        // Triples the dial fill rate; BeginSubmitProcess and SetupReviewSection put it back to 1.
        submitSpeed = 3;
    }

    MonsterScareType GetEnhancementType(KillableCharType cur)
    {
        // Maps a recording's character type to an enhancement. The Vesper type gives Prison on the
        // Hoosegow map theme, Rose gives None, and unknown types give Mannequin.
        switch (cur)
        {
            case KillableCharType.Alice:
                return MonsterScareType.Alice;
            case KillableCharType.Dahlia:
                return MonsterScareType.Dahlia;
            case KillableCharType.Evelyn:
                return MonsterScareType.Evelyn;
            case KillableCharType.Ivy:
                return MonsterScareType.Ivy;
            case KillableCharType.Katherine:
                return MonsterScareType.Katherine;
            case KillableCharType.Rose:
                return MonsterScareType.None;
            case KillableCharType.Vesper:
                if (_api.mapgen.Settings.type == MapThemeType.Hoosegow)
                {
                    return MonsterScareType.Prison;
                }
                else
                {
                    return MonsterScareType.Vesper;
                }
            default:
                return MonsterScareType.Mannequin;
        }
    }

    void EvaluatePlaythrough()
    {
        // Rebuilds reviewResults and enhancementGained from the playlist and level progress, and
        // as side effects adds enhancements and experience to progress and writes the ratings.
        if (reviewResults == null)
        {
            reviewResults = new List<ReviewResultsData>();
        }
        reviewResults.Clear();

        // Token Calc
        IPlayerState curPlayer = _api.localPlayerEntity.GetState<IPlayerState>();
        tokenUsed = 0;
        // Tokens used is the unlock cost summed over every loaded ability, shown later in the
        // token count on review pages.
        for (int i = 0; i < curPlayer.invBottles.abilityLoadedCount; i++)
        {
            PlayerUpgradeData ability = _api.upgradeData.GetAbilityFromID(curPlayer.invBottles.abilityIDs[i], curPlayer.characterID);
            if (ability != null)
            {
                tokenUsed += ability.unlockCost;
            }
        }

        // Enhancement Calc
        if (enhancementGained == null)
        {
            enhancementGained = new List<MonsterScareType>();
        }
        enhancementGained.Clear();
        if (_api.progressData.enhancements == null)
        {
            _api.progressData.enhancements = new List<MonsterScareType>();
        }
        // Every filled, non-blacklisted slot adds its enhancement both to the saved list and to
        // this submit's cards; a Prison enhancement also grants 150 experience immediately.
        if (movieData != null && playlist != null)
        {
            for (int i = 0; i < playlist.Length; i++)
            {
                if (playlist[i] != null && playlist[i].recording.state != RecordingProcessedState.Blacklisted)
                {
                    MonsterScareType temp = GetEnhancementType(playlist[i].recording.type);
                    if (temp == MonsterScareType.Prison)
                    {
                        _api.statsManager.AddToExp(150);
                    }
                    _api.progressData.enhancements.Add(temp);
                    enhancementGained.Add(temp);
                }
            }
        }
       
        // When every bonus rule holds, one random extra enhancement is added; integer Random.Range
        // excludes 7, so draws run from 0 to 6.
        bool bonusCheck = CheckBonusRequirements();
        if (bonusCheck)
        {
            MonsterScareType temp;
            switch (Random.Range(0, 7))
            {
                case 0:
                    temp = MonsterScareType.Alice;
                    break;
                case 1:
                    temp = MonsterScareType.Dahlia;
                    break;
                case 2:
                    temp = MonsterScareType.Evelyn;
                    break;
                case 3:
                    temp = MonsterScareType.Ivy;
                    break;
                case 4:
                    temp = MonsterScareType.Katherine;
                    break;
                case 5:
                    temp = MonsterScareType.None;
                    break;
                case 6:
                    temp = MonsterScareType.Vesper;
                    break;
                case 7:
                    temp = MonsterScareType.Vesper;
                    break;
                default:
                    temp = MonsterScareType.Mannequin;
                    break;
            }
            _api.progressData.enhancements.Add(temp);
            enhancementGained.Add(temp);
        }

        if (cardsSection != null)
        {
            // Card row width is the card count times cardSizeFactor; 3 cards at 300 give 900.
            cardsSection.sizeDelta = new Vector2(enhancementGained.Count * cardSizeFactor, cardsSection.sizeDelta.y);
        }
        for (int i = 0; i < cards.Length; i++)
        {
            // The last gained card uses the bonus back and face when the bonus was earned; cards
            // past the gained count are hidden.
            if (i < enhancementGained.Count)
            {
                cards[i].cardGroup.alpha = 1.0f;
                bool showBonus = bonusCheck && i == enhancementGained.Count - 1;
                int posTemp = GetEnhDataPos(enhancementGained[i]);
                cards[i].backImage.sprite = showBonus ? bonusCardBack : defaultCardBack;
                cards[i].faceImage.sprite = showBonus ? bonusCardFaces[posTemp] : defaultCardFaces[posTemp];
                cards[i].header.text = enhHeaderStrings[posTemp];
                cards[i].footer.text = _api.local.GetStringValue(enhInfoLocalID[posTemp], enhInfoLocalID[posTemp]);
                cards[i].type = enhancementGained[i];
                cards[i].SetCardState(false);
            }
            else
            {
                cards[i].cardGroup.alpha = 0.0f;
            }
        }
        

        // Review Calc
        ReviewResultsData temp2;
        string[] tempStrArr;
        // Base experience per review category, scaled by reviewEXPFactor[tier] and rounded up: a
        // factor of 0.5 would give 75.
        int challengeGiveEXP = 150;

        // Score
        temp2 = new ReviewResultsData();
        // Score tier compares the clips offered with the recording totals of this level and the
        // one before: 8 of 12 (0.67) is tier 0, 9 of 12 (0.75) tier 1, 12 of 12 tier 2.
        int totalRecordingCount = movieData.Count;
        int maxRecordingCount = _api.levelSettings[_api.progressData.curLevel].mapgenSettings.recordingsControl.total;
        if (_api.progressData.curLevel - 1 >= 0)
        {
            maxRecordingCount += _api.levelSettings[_api.progressData.curLevel - 1].mapgenSettings.recordingsControl.total;
        }
        if ((float)totalRecordingCount / maxRecordingCount < 0.75)
        {
            temp2.tier = 0;
        }
        else if ((float)totalRecordingCount / maxRecordingCount < 1)
        {
            temp2.tier = 1;
        }
        else
        {
            temp2.tier = 2;
        }
        // Every result stores experience as it stands now, after any Prison bonus, so each review
        // page animates from this same starting value.
        temp2.curExp = _api.statsManager.exp;
        tempStrArr = reviewData[0].GetRandomQuote(temp2.tier);
        temp2.expGain = Mathf.CeilToInt(reviewEXPFactor[temp2.tier] * challengeGiveEXP);
        temp2.writerLocal = _api.local.GetStringValue(tempStrArr[0], string.Empty);
        temp2.quoteLocal = _api.local.GetStringValue(tempStrArr[1], string.Empty);
        // When localization returns nothing, the raw key is shown.
        if (temp2.writerLocal == null || temp2.writerLocal == string.Empty)
        {
            temp2.writerLocal = tempStrArr[0];
        }
        if (temp2.quoteLocal == null || temp2.quoteLocal == string.Empty)
        {
            temp2.quoteLocal = tempStrArr[1];
        }
        temp2.scoreShow = totalRecordingCount + "/" + maxRecordingCount;
        reviewResults.Add(temp2);

        // Imprison Score
        temp2 = new ReviewResultsData();
        int primaryClueCount = 0;
        // Clues are read only on odd levels, from the completed record at curLevel - 1. Fewer than
        // 6 is tier 0, 6 or 7 tier 1, 8 or more tier 2, shown over 8.
        if (_api.progressData.curLevel % 2 == 1 && _api.progressData.curLevel - 1 >= 0 && _api.progressData.curLevel - 1 < _api.progressData.completedLevels.Count)
        {
            primaryClueCount = _api.progressData.completedLevels[_api.progressData.curLevel - 1].collectedClues.Count;
        }
        if (primaryClueCount < 6)
        {
            temp2.tier = 0;
        }
        else if (primaryClueCount < 8)
        {
            temp2.tier = 1;
        }
        else
        {
            temp2.tier = 2;
        }
        temp2.curExp = _api.statsManager.exp;
        tempStrArr = reviewData[2].GetRandomQuote(temp2.tier);
        temp2.expGain = Mathf.CeilToInt(reviewEXPFactor[temp2.tier] * challengeGiveEXP);
        temp2.writerLocal = _api.local.GetStringValue(tempStrArr[0], string.Empty);
        temp2.quoteLocal = _api.local.GetStringValue(tempStrArr[1], string.Empty);
        if (temp2.writerLocal == null || temp2.writerLocal == string.Empty)
        {
            temp2.writerLocal = tempStrArr[0];
        }
        if (temp2.quoteLocal == null || temp2.quoteLocal == string.Empty)
        {
            temp2.quoteLocal = tempStrArr[1];
        }
        temp2.scoreShow = primaryClueCount + "/8";
        reviewResults.Add(temp2);

        // Evil Helpers Killed
        temp2 = new ReviewResultsData();
        // Kills add this level's count to the last completed level's. Tiers run backwards: 5 or
        // more is tier 0, 1 to 4 tier 1, none tier 2.
        int evilKillCount = _api.progressData.curLevelProgress.numKilled;
        if (_api.progressData.completedLevels.Count >= 1)
        {
            evilKillCount += _api.progressData.completedLevels[_api.progressData.completedLevels.Count - 1].numKilled;
        }
        
        if (evilKillCount >= 5)
        {
            temp2.tier = 0;
        }
        else if (evilKillCount > 0)
        {
            temp2.tier = 1;
        }
        else
        {
            temp2.tier = 2;
        }
        temp2.curExp = _api.statsManager.exp;
        tempStrArr = reviewData[3].GetRandomQuote(temp2.tier);
        temp2.expGain = Mathf.CeilToInt(reviewEXPFactor[temp2.tier] * challengeGiveEXP);
        temp2.writerLocal = _api.local.GetStringValue(tempStrArr[0], string.Empty);
        temp2.quoteLocal = _api.local.GetStringValue(tempStrArr[1], string.Empty);
        if (temp2.writerLocal == null || temp2.writerLocal == string.Empty)
        {
            temp2.writerLocal = tempStrArr[0];
        }
        if (temp2.quoteLocal == null || temp2.quoteLocal == string.Empty)
        {
            temp2.quoteLocal = tempStrArr[1];
        }
        temp2.scoreShow = "x" + evilKillCount;
        reviewResults.Add(temp2);

        // Purity
        temp2 = new ReviewResultsData();
        int hintCount = 0;
        // Hints used on the level at curLevel - 1: 4 or more is tier 0, 1 to 3 tier 1, none tier
        // 2.
        if (_api.progressData.curLevel - 1 >= 0 && _api.progressData.curLevel - 1 < _api.progressData.completedLevels.Count)
        {
            hintCount = _api.progressData.completedLevels[_api.progressData.curLevel - 1].hintUsed;
        }
        if (hintCount >= 4)
        {
            temp2.tier = 0;
        }
        else if (hintCount > 0)
        {
            temp2.tier = 1;
        }
        else
        {
            temp2.tier = 2;
        }
        temp2.curExp = _api.statsManager.exp;
        tempStrArr = reviewData[4].GetRandomQuote(temp2.tier);
        temp2.expGain = Mathf.CeilToInt(reviewEXPFactor[temp2.tier] * challengeGiveEXP);
        temp2.writerLocal = _api.local.GetStringValue(tempStrArr[0], string.Empty);
        temp2.quoteLocal = _api.local.GetStringValue(tempStrArr[1], string.Empty);
        if (temp2.writerLocal == null || temp2.writerLocal == string.Empty)
        {
            temp2.writerLocal = tempStrArr[0];
        }
        if (temp2.quoteLocal == null || temp2.quoteLocal == string.Empty)
        {
            temp2.quoteLocal = tempStrArr[1];
        }
        temp2.scoreShow = "x" + hintCount;
        reviewResults.Add(temp2);

        // Ratings keep the four tiers in page order: score, clues, kills, hints.
        _api.levelProgress.ratings = new List<int>();
        foreach (ReviewResultsData item in reviewResults)
        {
            _api.levelProgress.ratings.Add(item.tier);
        }
    }

    void PopulateReviewPage(int target)
    {
        // Fills one page's texts from the stored results without changing experience; out-of-range
        // pages are ignored.
        if (target < reviewResults.Count)
        {
            reviewChapterTitleText.text = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].loadingNameID[_api.progressData.curStoryType], string.Empty);
            if (reviewChapterTitleText.text == null || reviewChapterTitleText.text == string.Empty)
            {
                reviewChapterTitleText.text = _api.levelSettings[_api.progressData.curLevel].name;
            }
            if (reviewNewsPaperText != null)
            {
                reviewNewsPaperText.text = _api.local.GetStringValue(reviewPaperLocal[target], string.Empty);
                if (reviewNewsPaperText.text == null || reviewNewsPaperText.text == string.Empty)
                {
                    reviewNewsPaperText.text = reviewPaperLocal[target];
                }
            }
            if (reviewQuoteText != null)
            {
                reviewQuoteText.text = _api.local.GetStringValue(reviewResults[target].quoteLocal, string.Empty);
                if (reviewQuoteText.text == null || reviewQuoteText.text == string.Empty)
                {
                    reviewQuoteText.text = reviewResults[target].quoteLocal;
                }
            }
            if (reviewQuoteReviewerText != null)
            {
                reviewQuoteReviewerText.text = _api.local.GetStringValue(reviewResults[target].writerLocal, string.Empty);
                if (reviewQuoteReviewerText.text == null || reviewQuoteReviewerText.text == string.Empty)
                {
                    reviewQuoteReviewerText.text = reviewResults[target].writerLocal;
                }
            }
            if (reviewPlusExpText != null)
            {
                reviewPlusExpText.text = "+" + reviewResults[target].expGain + " " + _api.local.GetStringValue("exptext", string.Empty);
            }
            if (reviewScoreText != null)
            {
                reviewScoreText.text = reviewResults[target].scoreShow;
            }
            int curEXP = reviewResults[target].curExp;
            // GetEXPData is read here as level index, progress within the level and amount needed.
            // Levels are shown 1-based, so index 2 shows 3 and 4.
            int[] curEXPLevel = _api.statsManager.GetEXPData(curEXP);
            if (reviewCurExpText != null)
            {
                reviewCurExpText.text = curEXPLevel[1] + "/" + curEXPLevel[2];
            }
            if (reviewPrevLevelText != null)
            {
                reviewPrevLevelText.text = "" + (curEXPLevel[0] + 1);
            }
            if (reviewNextLevelText != null)
            {
                reviewNextLevelText.text = "" + (curEXPLevel[0] + 2);
            }
            if (reviewInfoText != null)
            {
                reviewInfoText.text = _api.local.GetStringValue(reviewInfos[target], string.Empty);
                if (reviewInfoText.text == null || reviewInfoText.text == string.Empty)
                {
                    reviewInfoText.text = reviewInfos[target];
                }
            }
            if (reviewTokenReceivedIcon != null)
            {
                reviewTokenReceivedIcon.sprite = reviewTokensSprites[reviewResults[target].tier];
            }
            if (reviewEXPBar != null)
            {
                // For example 40 of 160 fills a quarter of the bar.
                reviewEXPBar.fillAmount = (float)curEXPLevel[1] / (float)curEXPLevel[2];
            }
            if (reviewCurTokenText != null)
            {
                // Token count is level index plus 7 minus tokens used: index 2 with 3 used shows
                // 6.
                reviewCurTokenText.text = "" + (curEXPLevel[0] + 7 - tokenUsed);
            }

            StartCoroutine(_DelayedReviewButtonSetup(target));
        }
    }

    IEnumerator _DelayedReviewButtonSetup(int target)
    {
        // All page buttons are hidden for 0.5 s; then done replaces next on the last page, prev
        // appears except on page 0, and next or done takes focus. ControllerCheck reads these
        // buttons' active state, so page input is ignored during the delay.
        if (reviewNextButton != null)
        {
            reviewNextButton.SetActive(false);
        }
        if (reviewPrevButton != null)
        {
            reviewPrevButton.SetActive(false);
        }
        if (reviewDoneButton != null)
        {
            reviewDoneButton.SetActive(false);
        }

        yield return new WaitForSeconds(0.5f);

        if (target == reviewResults.Count - 1)
        {
            if (reviewDoneButton != null)
            {
                reviewDoneButton.SetActive(true);
            }
            if (reviewNextButton != null)
            {
                reviewNextButton.SetActive(false);
            }
        }
        else
        {
            if (reviewNextButton != null)
            {
                reviewNextButton.SetActive(true);
            }
            if (reviewDoneButton != null)
            {
                reviewDoneButton.SetActive(false);
            }
        }

        if (target == 0)
        {
            if (reviewPrevButton != null)
            {
                reviewPrevButton.SetActive(false);
            }
        }
        else
        {
            if (reviewPrevButton != null)
            {
                reviewPrevButton.SetActive(true);
            }
        }
        if (reviewNextButton != null && reviewNextButton.activeInHierarchy)
        {
            SelectObject(reviewNextButton.GetComponentInChildren<Button>());
        }
        else if (reviewDoneButton != null && reviewDoneButton.activeInHierarchy)
        {
            SelectObject(reviewDoneButton.GetComponentInChildren<Button>());
        }
    }

    void AnimateReviewPage(int target)
    {
        PopulateReviewPage(target);
        if (reviewPageAnimIEnu != null)
        {
            StopCoroutine(reviewPageAnimIEnu);
        }
        reviewPageAnimIEnu = _AnimateReviewPage(target);
        StartCoroutine(reviewPageAnimIEnu);
    }

    IEnumerator _AnimateReviewPage(int target)
    {
        // Experience is granted only the first time a page is shown, so paging back and forth
        // never adds it twice.
        if (!reviewResults[target].displayed)
        {
            _api.statsManager.AddToExp(reviewResults[target].expGain);

            reviewResults[target].displayed = true;
        }

        if (reviewTokenReceivedIcon != null && reviewPlusExpText != null)
        {
            // The token icon and gain text pop from 1 to 1.25 over 0.1 s.
            float delay = 0.1f;
            float timer = Time.time + delay;
            PlayTargetAudio(reviewSFXTokenSound);
            while (timer >= Time.time)
            {
                Vector3 temp = Vector3.one * Mathf.SmoothStep(1.0f, 1.25f, ((Time.time + delay) - timer) / delay);
                reviewTokenReceivedIcon.rectTransform.localScale = temp;
                reviewPlusExpText.rectTransform.localScale = temp;
                
                yield return new WaitForEndOfFrame();
            }
            reviewTokenReceivedIcon.rectTransform.localScale = Vector3.one;
        }
        if (reviewEXPBar != null && reviewCurExpText != null)
        {
            // Counts from the stored start to start plus gain, refreshing bar and text each frame;
            // a change of level index plays the level-up sound, otherwise the count-up loop keeps
            // going.
            int curEXP = reviewResults[target].curExp;
            int targetEXP = reviewResults[target].curExp + reviewResults[target].expGain;

            int curLevel = _api.statsManager.GetEXPData(curEXP)[0];
            while (curEXP <= targetEXP)
            {
                int[] expData = _api.statsManager.GetEXPData(curEXP);

                reviewEXPBar.fillAmount = (float)expData[1] / (float)expData[2];
                reviewCurExpText.text = expData[1] + "/" + expData[2];

                if (curLevel != expData[0])
                {
                    curLevel = expData[0];
                    if (reviewPrevLevelText != null)
                    {
                        reviewPrevLevelText.text = "" + (expData[0] + 1);
                    }
                    if (reviewNextLevelText != null)
                    {
                        reviewNextLevelText.text = "" + (expData[0] + 2);
                    }
                    if (reviewCurTokenText != null)
                    {
                        reviewCurTokenText.text = "" + (expData[0] + 7 - tokenUsed);
                    }

                    PlayTargetAudio(reviewSFXLevelUp);
                }
                else
                {
                    PlayTargetAudioOnLoop(reviewSFXEXPSound);
                }

                yield return new WaitForEndOfFrame();
                // The step is about 100 per second but at least 1 per frame: at 60 fps round(1.67)
                // = 2 per frame, about 120 per second.
                curEXP += Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * 100)); // exp per second
            }

            // Just to make sure
            int[] temp = _api.statsManager.GetEXPData(targetEXP);
            // Final values come from the exact target, because the last step can pass it.
            reviewEXPBar.fillAmount = (float)temp[1] / (float)temp[2];
            reviewCurExpText.text = temp[1] + "/" + temp[2];
        }

        reviewPageAnimIEnu = null;
    }

    public void ReviewPreviousButtonPressed()
    {
        currentReviewPage--;
        // The page index is clamped at 0; the sound plays even when the page does not change.
        if (currentReviewPage >= 0)
        {
            AnimateReviewPage(currentReviewPage);
        }
        else
        {
            currentReviewPage = 0;
        }
        PlayTargetAudio(reviewSFXPrev);
    }

    public void ReviewNextButtonPressed()
    {
        currentReviewPage++;
        // The page index is clamped at the last result; the sound plays either way.
        if (currentReviewPage < reviewResults.Count)
        {
            AnimateReviewPage(currentReviewPage);
        }
        else
        {
            currentReviewPage = reviewResults.Count - 1;
        }
        PlayTargetAudio(reviewSFXNext);
    }

    public void ReviewDoneButtonPressed()
    {
        if (reviewNextButton != null)
        {
            reviewNextButton.SetActive(false);
        }
        if (reviewDoneButton != null)
        {
            reviewDoneButton.SetActive(false);
        }
        if (reviewPrevButton != null)
        {
            reviewPrevButton.SetActive(false);
        }

        // With the page buttons hidden, ControllerCheck no longer routes cancel or submit to the
        // review.
        ShowChapterEndSequence();
    }

    void HideChapterEnd()
    {
        // Hides the section and its wrapper and stops a running chapter-end coroutine, which would
        // otherwise still close the menu when it finished.
        if (chapterEndSection != null)
        {
            chapterEndSection.alpha = 0.0f;
            chapterEndSection.interactable = false;
            chapterEndSection.blocksRaycasts = false;
        }
        if (chapterEndWrapper != null)
        {
            chapterEndWrapper.alpha = 0.0f;
            chapterEndWrapper.interactable = false;
            chapterEndWrapper.blocksRaycasts = false;
        }
        if (chapterEndAnimIEnu != null)
        {
            StopCoroutine(chapterEndAnimIEnu);
            chapterEndAnimIEnu = null;
        }
    }

    void ShowChapterEndSequence()
    {
        if (chapterEndAnimIEnu != null)
        {
            StopCoroutine(chapterEndAnimIEnu);
        }
        // A running review count-up is stopped, and its loop sound with it.
        if (reviewPageAnimIEnu != null)
        {
            StopCoroutine(reviewPageAnimIEnu);
            reviewPageAnimIEnu = null;
            StopAudio();
        }

        if (reviewResultsSection != null)
        {
            reviewResultsSection.alpha = 0.0f;
            reviewResultsSection.interactable = false;
            reviewResultsSection.blocksRaycasts = false;
        }
        if (chapterEndSection != null)
        {
            chapterEndSection.alpha = 1.0f;
            chapterEndSection.interactable = true;
            chapterEndSection.blocksRaycasts = true;
        }
        if (chapterEndWrapper != null)
        {
            chapterEndWrapper.alpha = 0.0f;
            chapterEndAnimIEnu = _ShowChapterEndSequence();
            StartCoroutine(chapterEndAnimIEnu);
        }
        else
        {
            // Without the wrapper there is no sequence to show, so the menu closes at once.
            StopAudio();
            if (_api != null)
            {
                _api.localPlayer.StopInGameMenu.Invoke(GameState.MovieEditor);
            }
        }
    }

    IEnumerator _ShowChapterEndSequence()
    {
        float showDuration = 3.0f;
        float fadeDuration = 1.0f;
        float showBlackDuration = 3.0f;
        if (reviewSFXEndChapter != null)
        {
            PlayTargetAudio(reviewSFXEndChapter);
            // Hold time stretches to fit the end sound: black 3 s, fade in 1 s, hold, fade out 1
            // s, black 3 s. A 14 s sound gives max(3, 14 - 8) = 6 s, 14 s in all.
            showDuration = Mathf.Max(showDuration, reviewSFXEndChapter.length - (showBlackDuration + fadeDuration) * 2);
        }

        yield return new WaitForSeconds(showBlackDuration);

        float timer = Time.time + fadeDuration;
        while (timer >= Time.time)
        {
            chapterEndWrapper.alpha = Mathf.SmoothStep(0.0f, 1.0f, ((Time.time + fadeDuration) - timer) / fadeDuration);
            yield return new WaitForEndOfFrame();
        }
        chapterEndWrapper.alpha = 1.0f;

        yield return new WaitForSeconds(showDuration);
        
        timer = Time.time + fadeDuration;
        while (timer >= Time.time)
        {
            chapterEndWrapper.alpha = Mathf.SmoothStep(1.0f, 0.0f, ((Time.time + fadeDuration) - timer) / fadeDuration);
            yield return new WaitForEndOfFrame();
        }
        chapterEndWrapper.alpha = 0.0f;

        yield return new WaitForSeconds(showBlackDuration);
        StopAudio();
        
        // Only clears the field, since this coroutine is the one running.
        if (chapterEndAnimIEnu != null)
        {
            StopCoroutine(chapterEndAnimIEnu);
            chapterEndAnimIEnu = null;
        }

        if (_api != null)
        {
            // Closing through StopInGameMenu with the MovieEditor state ends the whole submit
            // flow.
            _api.localPlayer.StopInGameMenu.Invoke(GameState.MovieEditor);
        }
    }

    /// <summary>
    /// Stored outcome of one review category: tier 0 to 2 (indexing factors, sprites and ratings),
    /// the experience snapshot and gain, quote keys, score text, and whether its experience has
    /// been granted yet.
    /// </summary>
    class ReviewResultsData
    {
        public int tier;
        public int curExp;
        public int expGain;
        public string quoteLocal;
        public string writerLocal;
        public string scoreShow;
        public bool displayed;
    }
    #endregion

    #region Enhancements
    void SetupEnhancements()
    {
        // Back to the pre-spin layout: skip button shown and enabled, continue hidden, card
        // animation stopped.
        if (enhSkipButton != null)
        {
            enhSkipButton.gameObject.SetActive(true);
            enhSkipButton.interactable = true;
        }
        if (enhContButton != null)
        {
            enhContButton.gameObject.SetActive(false);
            enhContButton.interactable = true;
        }
        if (enhAnimIEnu != null)
        {
            StopCoroutine(enhAnimIEnu);
            enhAnimIEnu = null;
        }
    }

    void ResetAndStartEnhancementPage()
    {
        if (enhancementCanvas != null)
        {
            enhancementCanvas.alpha = 1.0f;
            enhancementCanvas.interactable = true;
            enhancementCanvas.blocksRaycasts = true;
        }
        if (enhSkipButton != null)
        {
            enhSkipButton.Select();
        }

        // Every card is reset with SetCardState(false) before the spin coroutine starts.
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i].SetCardState(false);
        }

        if (enhAnimIEnu != null)
        {
            StopCoroutine(enhAnimIEnu);
        }
        enhAnimIEnu = _EnhancementAnimations();
        StartCoroutine(enhAnimIEnu);
    }

    IEnumerator _EnhancementAnimations()
    {
        yield return new WaitForSeconds(0.5f);

        // Card Spin In
        for (int i = 0; i < cards.Length; i++)
        {
            // Each card starts its face-side animation with 540; hidden cards are started too but
            // are not waited for.
            cards[i].ShowFaceSide(540f);
        }

        PlayTargetAudioOnLoop(enhCardSFXSpin);
        bool spinning = true;
        // Waits until every visible card has finished, judged by its _animIEnu field becoming
        // null, while the spin sound loops.
        while (spinning)
        {
            spinning = false;
            foreach (EnhancementCardUI item in cards)
            {
                if (item._animIEnu != null && item.cardGroup.alpha > 0.0f)
                {
                    spinning = true;
                }
            }
            yield return new WaitForEndOfFrame();
        }

        StopAudio();

        if (enhSkipButton != null)
        {
            enhSkipButton.gameObject.SetActive(false);
        }
        if (enhContButton != null)
        {
            enhContButton.gameObject.SetActive(true);
            enhContButton.interactable = true;
            enhContButton.Select();
        }

        enhAnimIEnu = null;
    }

    public void EnhSkipButtonPressed()
    {
        if (enhAnimIEnu != null)
        {
            StopCoroutine(enhAnimIEnu);
        }

        for (int i = 0; i < cards.Length; i++)
        {
            // Skipping puts every card straight into SetCardState(true) and resizes the row as
            // EvaluatePlaythrough did.
            cards[i].SetCardState(true);
        }

        if (cardsSection != null)
        {
            cardsSection.sizeDelta = new Vector2(enhancementGained.Count * cardSizeFactor, cardsSection.sizeDelta.y);
        }

        if (enhSkipButton != null)
        {
            enhSkipButton.gameObject.SetActive(false);
        }
        if (enhContButton != null)
        {
            enhContButton.gameObject.SetActive(true);
            // Continue is shown but disabled; _EnableEnhNextButton enables and focuses it 0.2 s
            // later.
            enhContButton.interactable = false;
        }

        enhAnimIEnu = _EnableEnhNextButton();
        StartCoroutine(enhAnimIEnu);
    }

    IEnumerator _EnableEnhNextButton()
    {
        yield return new WaitForSeconds(0.2f);
        if (enhContButton != null)
        {
            enhContButton.interactable = true;
            yield return new WaitForEndOfFrame();
            enhContButton.Select();
        }
        enhAnimIEnu = null;
    }

    public void EnhNextButtonPressed()
    {
        if (enhContButton != null)
        {
            // Disabling continue at once means further presses do nothing while the hand-over
            // runs.
            enhContButton.interactable = false;
        }
        if (enhAnimIEnu != null)
        {
            StopCoroutine(enhAnimIEnu);
        }
        enhAnimIEnu = _EnhToReview();
        StartCoroutine(enhAnimIEnu);
    }

    IEnumerator _EnhToReview()
    {
        yield return new WaitForEndOfFrame();
        if (enhancementCanvas != null)
        {
            enhancementCanvas.alpha = 0.0f;
            enhancementCanvas.interactable = false;
            enhancementCanvas.blocksRaycasts = false;
        }
        if (reviewResultsSection != null)
        {
            reviewResultsSection.alpha = 1.0f;
            reviewResultsSection.interactable = true;
            reviewResultsSection.blocksRaycasts = true;
        }

        yield return new WaitForSeconds(0.5f);

        // The page index is still the 0 set by _SubmissionContinueFade, so the review opens on the
        // first page and grants its experience.
        AnimateReviewPage(currentReviewPage);
        enhAnimIEnu = null;
    }
    #endregion

    int GetEnhDataPos(MonsterScareType type)
    {
        // Index into the per-enhancement arrays (sprites, card faces, headers and localization
        // IDs), 0 to 7; unknown types, Mannequin included, fall back to 0.
        switch (type)
        {
            case MonsterScareType.Alice:
                return 0;
            case MonsterScareType.Dahlia:
                return 1;
            case MonsterScareType.Evelyn:
                return 2;
            case MonsterScareType.Ivy:
                return 3;
            case MonsterScareType.Katherine:
                return 4;
            case MonsterScareType.None:
                return 5;
                case MonsterScareType.Prison:
                return 6;
            case MonsterScareType.Vesper:
                return 7;
            default:
                return 0;
        }
    }

    //------------------

    void SetupEnhancementInfo(int target)
    {
        // Fills the info panel for a clip; indices past movieData are ignored.
        if (target >= movieData.Count)
        {
            return;
        }

        int temp = GetEnhDataPos(GetEnhancementType(movieData[target].recording.type));

        if (enhCharacterImage != null)
        {
            enhCharacterImage.sprite = enhCharacterChalkSprite[temp];
        }

        string tempNameStr = enhNameLocalID[temp];
        string tempInfoStr = enhInfoLocalID[temp];

        // Blacklisted clips show the blacklisted name and info instead of their enhancement's.
        if (movieData[target].recording.state == RecordingProcessedState.Blacklisted)
        {
            tempNameStr = enhBlacklistedNameLocalID;
            tempInfoStr = enhBlacklistedInfoLocalID;
        }

        if (enhClipTitleText != null)
        {
            enhClipTitleText.text = _api.local.GetStringValue(tempNameStr, string.Empty);
            if (enhClipTitleText.text == string.Empty)
            {
                enhClipTitleText.text = tempNameStr;
            }
        }
        if (enhClipInfoText != null)
        {
            enhClipInfoText.text = _api.local.GetStringValue(tempInfoStr, string.Empty);
            if (enhClipInfoText.text == string.Empty)
            {
                enhClipInfoText.text = tempInfoStr;
            }
        }
    }

    public CollectibleUIData GetEnhancementCollectibleData(int target)
    {
        CollectibleUIData returnData = new CollectibleUIData();

        // Each field is set only when its own array is long enough, so a short array leaves that
        // field at its default; the splash is loaded from Resources on every call.
        if (target < enhCharacterChalkSprite.Length)
        {
            returnData.icon = enhCharacterChalkSprite[target];
        }
        if (target < defaultCardFacesPath.Length)
        {
            returnData.splash = Resources.Load<Sprite>(defaultCardFacesPath[target]);
        }
        if (target < enhNameLocalID.Length)
        {
            returnData.titleLocal = enhNameLocalID[target];
        }
        if (target < enhInfoLocalID.Length)
        {
            returnData.bodyLocal = enhInfoLocalID[target];
        }

        return returnData;
    }

    public Sprite GetCharacterChalkSprite(KillableCharType target)
    {
        int temp = 0;
        // Maps character types to sprite indices 0 to 5 and 7; index 6 is never produced here and
        // unknown types use 0. Returns null when the array is too short.
        switch (target)
        {
            case KillableCharType.Alice:
            default:
                temp = 0;
                break;
            case KillableCharType.Dahlia:
                temp = 1;
                break;
            case KillableCharType.Evelyn:
                temp = 2;
                break;
            case KillableCharType.Ivy:
                temp = 3;
                break;
            case KillableCharType.Katherine:
                temp = 4;
                break;
            case KillableCharType.Rose:
                temp = 5;
                break;
            case KillableCharType.Vesper:
                temp = 7;
                break;
        }

        if (temp >= 0 && temp < enhCharacterChalkSprite.Length)
        {
            return enhCharacterChalkSprite[temp];
        }
        return null;
    }

    //------------------

    void UpdateCutInfoSection(bool playAudio = false)
    {
        // The shown name is captured before updating, so a change of cut target can be detected
        // below.
        string oldName = cutCharacterNameText.text;
        // On level 13 the sprite at index 6, a fixed name and ??? details replace the computed
        // target.
        bool isEmily = _api.progressData.curLevel == 13;
        KillableCharType nextTarget = DetermineNextCutCharacter();

        if (cutCharacterImage != null)
        {
            if (isEmily)
            {
                cutCharacterImage.sprite = enhCharacterChalkSprite[6];
            }
            else
            {
                cutCharacterImage.sprite = GetCharacterChalkSprite(nextTarget);
            }
        }

        string cutTargetName = string.Empty;
        string cutTargetDetails = string.Empty;

        switch (nextTarget)
        {
            case KillableCharType.Alice:
                cutTargetName = "Alice";
                cutTargetDetails = "alicecurse";
                break;
            case KillableCharType.Dahlia:
                cutTargetName = "Dahlia";
                cutTargetDetails = "dahliacurse";
                break;
            case KillableCharType.Evelyn:
                cutTargetName = "Evelyn";
                cutTargetDetails = "evelyncurse";
                break;
            case KillableCharType.Ivy:
                cutTargetName = "Ivy";
                cutTargetDetails = "ivycurse";
                break;
            case KillableCharType.Katherine:
                cutTargetName = "Katherine";
                cutTargetDetails = "katcurse";
                break;
            case KillableCharType.Rose:
                cutTargetName = "Faith";
                cutTargetDetails = "faithcurse";
                break;
            case KillableCharType.Vesper:
                cutTargetName = "Vesper";
                cutTargetDetails = "vespercurse";
                break;
            default:
                cutTargetName = "???";
                cutTargetDetails = string.Empty;
                break;
        }

        if (isEmily)
        {
            cutTargetName = "Emily";
            cutTargetDetails = "???";
        }

        if (cutCharacterDetails != null)
        {
            cutCharacterDetails.text = _api.local.GetStringValue(cutTargetDetails, cutTargetDetails);
        }
        if (cutCharacterNameText != null)
        {
            cutCharacterNameText.text = _api.local.GetStringValue(cutTargetName, cutTargetName);
        }

        // The sound plays only when asked for and the displayed name actually changed, comparing
        // localized texts.
        if (playAudio && oldName != cutCharacterNameText.text)
        {
            PlayTargetAudio(newCurseCharacterClip);
        }
    }

    void SetupContinueSection()
    {
        if (continueSection != null)
        {
            continueSection.alpha = 0.0f;
            continueSection.interactable = false;
            continueSection.blocksRaycasts = false;
        }
        previousSelectable = null;
    }

    public void ShowContinueSection()
    {
        // Remembers the focused control and clears its hover look, so HideContinueSection can
        // return focus to it.
        GameObject tempObj = EventSystem.current.currentSelectedGameObject;
        if (tempObj != null)
        {
            previousSelectable = tempObj.GetComponent<Selectable>();
            previousSelectable.OnPointerExit(null);
        }
        else
        {
            previousSelectable = null;
        }

        if (continueSection != null)
        {
            continueSection.alpha = 1.0f;
            continueSection.interactable = true;
            continueSection.blocksRaycasts = true;
        }
        if (continueDefaultSelectable != null)
        {
            SelectObject(continueDefaultSelectable);
        }
    }

    public void HideContinueSection()
    {
        GameObject tempObj = EventSystem.current.currentSelectedGameObject;
        if (tempObj != null)
        {
            Selectable tempSelect = tempObj.GetComponent<Selectable>();
            tempSelect.OnPointerExit(null);
        }

        if (continueSection != null)
        {
            continueSection.alpha = 0.0f;
            continueSection.interactable = false;
            continueSection.blocksRaycasts = false;
        }

        // Focus returns to the remembered control, or to the first clip tile when none was saved.
        if (previousSelectable != null)
        {
            SelectObject(previousSelectable);
        }
        else
        {
            SelectObject(clipComponents[0].clipButton);
        }
        previousSelectable = null;
    }

    public void OnPointerEnter(BaseEventData input)
    {
        PointerEventData temp = (PointerEventData)input;
        // Hovering focuses the control under the pointer, so mouse and controller share one
        // selection.
        GameObject sender = temp.pointerEnter;
        if (sender != null)
        {
            SelectObject(sender.GetComponent<Selectable>());
        }
    }

    void SetupProceedSection()
    {
        if (proceedSection != null)
        {
            proceedSection.alpha = 0.0f;
            proceedSection.interactable = false;
            proceedSection.blocksRaycasts = false;
        }
    }

    public void ShowProceedSection()
    {
        // Same save-and-focus steps as ShowContinueSection, sharing previousSelectable.
        GameObject tempObj = EventSystem.current.currentSelectedGameObject;
        if (tempObj != null)
        {
            previousSelectable = tempObj.GetComponent<Selectable>();
            previousSelectable.OnPointerExit(null);
        }
        else
        {
            previousSelectable = null;
        }

        if (proceedSection != null)
        {
            proceedSection.alpha = 1.0f;
            proceedSection.interactable = true;
            proceedSection.blocksRaycasts = true;
        }
        if (proceedDefaultSelectable != null)
        {
            SelectObject(proceedDefaultSelectable);
        }
    }

    public void HideProceedSection()
    {
        GameObject tempObj = EventSystem.current.currentSelectedGameObject;
        if (tempObj != null)
        {
            Selectable tempSelect = tempObj.GetComponent<Selectable>();
            tempSelect.OnPointerExit(null);
        }

        if (proceedSection != null)
        {
            proceedSection.alpha = 0.0f;
            proceedSection.interactable = false;
            proceedSection.blocksRaycasts = false;
        }

        if (previousSelectable != null)
        {
            SelectObject(previousSelectable);
        }
        else
        {
            SelectObject(clipComponents[0].clipButton);
        }
        previousSelectable = null;
    }

    //------------------

    public void SetupBonusRequirements()
    {
        // Clears all rules and their texts. With no rules CheckBonusRequirements returns false, so
        // no bonus card can be earned until InitializeBonusRequirements runs.
        if (bonusRequirements == null)
        {
            bonusRequirements = new List<BaseBonusRequirement>();
        }
        bonusRequirements.Clear();
        bonusCompleteList = new bool[0];

        for (int i = 0; i < bonusRequirementText.Length; i++)
        {
            bonusRequirementText[i].text = string.Empty;
            bonusRequirementText[i].color = Color.clear;
        }

        if (bonusRequirementContainer != null)
        {
            bonusRequirementContainer.sizeDelta = new Vector2(0.0f, 0.0f);
        }
    }

    public bool InitializeBonusRequirements()
    {
        // Builds random bonus rules for the current level: first a random cut and transition per
        // slot, then rules whose types, counts and neighbour pairs are all taken from that
        // arrangement. Returns false when a rule cannot be drawn within whileThresholdBreak tries,
        // keeping the rules made so far.
        if (bonusRequirements == null)
        {
            bonusRequirements = new List<BaseBonusRequirement>();
        }
        bonusRequirements.Clear();

        // Get Localization
        string[] localStrings = new string[bonusTypeLocalID.Length];
        // Localized piece-type names, each falling back to its key, are handed to every rule
        // through SetStrings.
        for (int i = 0; i < bonusTypeLocalID.Length; i++)
        {
            localStrings[i] = _api.local.GetStringValue(bonusTypeLocalID[i], string.Empty);
            if (localStrings[i] == null || localStrings[i] == string.Empty)
            {
                localStrings[i] = bonusTypeLocalID[i];
            }
        }

        MovieCutPositions[] tempCutArr = new MovieCutPositions[playlistUI.Length];
        MovieTransitions[] tempTransitionArr = new MovieTransitions[playlistUI.Length];
        for (int i = 0; i < playlistUI.Length; i++)
        {
            // Integer Random.Range excludes the upper bound, giving 0 to 2 for cuts and 0 to 3 for
            // transitions, which are cast to the enums.
            tempCutArr[i] = (MovieCutPositions)Random.Range(0, 3);
            tempTransitionArr[i] = (MovieTransitions)Random.Range(0, 4);
        }

        // Rule count is the level's setting clamped to 1..7: 0 gives 1, 10 gives 7.
        int maxBonus = Mathf.Max(Mathf.Min(7, _api.levelSettings[_api.progressData.curLevel].bonusNumRequirements), 1);
        BaseBonusRequirement tempRequirement = null;
        int j;
        
        // Counts how often each of the seven piece types appears in the random arrangement; each
        // slot adds one cut piece and one transition piece.
        Dictionary<BonusPiecesType, int> countDic = new Dictionary<BonusPiecesType, int>
        {
            { BonusPiecesType.FRONT, 0 },
            { BonusPiecesType.MIDDLE, 0 },
            { BonusPiecesType.BACK, 0 },
            { BonusPiecesType.CUT, 0 },
            { BonusPiecesType.BLACK, 0 },
            { BonusPiecesType.WHITE, 0 },
            { BonusPiecesType.CROSS, 0 }
        };

        for (int i = 0; i < playlistUI.Length; i++)
        {
            countDic[EffectEnumToBonusPieces(tempCutArr[i])]++;
            countDic[EffectEnumToBonusPieces(tempTransitionArr[i])]++;
        }

        // The first counter is the number of piece types present at least once, the second the
        // number seen fewer than 5 times. They cap how many at-least and at-most rules can be made
        // without reusing a type.
        int minCountPiecesLeftover = 0;
        int maxCountPiecesLeftover = 0;
        foreach (KeyValuePair<BonusPiecesType,int> item in countDic)
        {
            if (item.Value > 0)
            {
                minCountPiecesLeftover++;
            }
            if (item.Value < 5)
            {
                maxCountPiecesLeftover++;
            }
        }

        List<string> tempFollowList = new List<string>();
        // Every adjacent pair of slots adds its four pairings (cut-cut, cut-transition,
        // transition-cut, transition-transition) as unique first;second enum-name strings, the
        // pool for following rules.
        for (int i = 0; i < tempCutArr.Length - 1; i++)
        {
            string currentCut = EffectEnumToBonusPieces(tempCutArr[i]).ToString();
            string nextCut = EffectEnumToBonusPieces(tempCutArr[i + 1]).ToString();
            string currentTransition = EffectEnumToBonusPieces(tempTransitionArr[i]).ToString();
            string nextTransition = EffectEnumToBonusPieces(tempTransitionArr[i + 1]).ToString();

            if (!tempFollowList.Contains(currentCut + ";" + nextCut))
            {
                tempFollowList.Add(currentCut + ";" + nextCut);
            }
            if (!tempFollowList.Contains(currentCut + ";" + nextTransition))
            {
                tempFollowList.Add(currentCut + ";" + nextTransition);
            }
            if (!tempFollowList.Contains(currentTransition + ";" + nextCut))
            {
                tempFollowList.Add(currentTransition + ";" + nextCut);
            }
            if (!tempFollowList.Contains(currentTransition + ";" + nextTransition))
            {
                tempFollowList.Add(currentTransition + ";" + nextTransition);
            }
        }

        List<int> tempTypeUnique = new List<int>();
        List<int> tempTargetUnique = new List<int>();
        List<string> tempFollowUnique = new List<string>();
        List<string> tempNotFollowUnique = new List<string>();

        List<int> tempPool = new List<int>();

        BonusPiecesType tempFirst = BonusPiecesType.FRONT;
        BonusPiecesType tempSecond = BonusPiecesType.FRONT;

        int whileProtectCount = 0;
        for (int i = 0; i < maxBonus; i++)
        {
            // A rule kind is offered only while it still has unused choices; not-following is
            // always offered.
            tempPool.Clear();

            if (tempTypeUnique.Count < minCountPiecesLeftover)
            {
                tempPool.Add(0);
            }
            if (tempTargetUnique.Count < maxCountPiecesLeftover)
            {
                tempPool.Add(1);
            }
            if (tempFollowUnique.Count < tempFollowList.Count)
            {
                tempPool.Add(2);
            }
            tempPool.Add(3);


            if (tempPool.Count == 0)
            {
                break;
            }

            switch (tempPool[Random.Range(0, tempPool.Count)])
            {
                case 0: // At least
                default:
                    tempRequirement = new BonusRequirementMinimumCount();
                    whileProtectCount = 0;
                    do
                    {
                        // At-least: picks an unused type present in the arrangement and requires
                        // between 1 and one less than its count, since integer Range excludes the
                        // top; count 3 gives 1 or 2, count 1 gives 1.
                        j = Random.Range(0, 7);
                        whileProtectCount++;
                        if (whileProtectCount == whileThresholdBreak)
                        {
                            return false;
                        }
                    }
                    while (tempTypeUnique.Contains(j) || countDic[(BonusPiecesType)j] == 0);

                    tempTypeUnique.Add(j);
                    ((BonusRequirementMinimumCount)tempRequirement).requiredType = (BonusPiecesType)j;
                    ((BonusRequirementMinimumCount)tempRequirement).requiredCount = Random.Range(1, countDic[(BonusPiecesType)j]);
                    tempRequirement.SetStrings(localStrings);
                    break;
                case 1: // At most
                    tempRequirement = new BonusRequirementMaximumCount();
                    whileProtectCount = 0;
                    do
                    {
                        // At-most: picks an unused type seen fewer than 5 times and allows between
                        // its count and 4; count 2 gives 2, 3 or 4.
                        j = Random.Range(0, 7);
                        whileProtectCount++;
                        if (whileProtectCount == whileThresholdBreak)
                        {
                            return false;
                        }
                    }
                    while (tempTargetUnique.Contains(j) || countDic[(BonusPiecesType)j] >= 5);

                    tempTargetUnique.Add(j);
                    ((BonusRequirementMaximumCount)tempRequirement).requiredType = (BonusPiecesType)j;
                    ((BonusRequirementMaximumCount)tempRequirement).requiredCount = Random.Range(countDic[(BonusPiecesType)j], 5);
                    tempRequirement.SetStrings(localStrings);
                    break;
                case 2: // Following
                    tempRequirement = new BonusRequirementFollowing();
                    whileProtectCount = 0;
                    do
                    {
                        // Following: picks an unused pair from the follow list and parses both
                        // names back to piece types.
                        j = Random.Range(0, tempFollowList.Count);
                        whileProtectCount++;
                        if (whileProtectCount == whileThresholdBreak)
                        {
                            return false;
                        }
                    } 
                    while (tempFollowUnique.Contains(tempFollowList[j]));

                    tempFollowUnique.Add(tempFollowList[j]);
                    string[] temps = tempFollowList[j].Split(';');
                    ((BonusRequirementFollowing)tempRequirement).firstRequiredType = (BonusPiecesType)System.Enum.Parse(typeof(BonusPiecesType), temps[0]);
                    ((BonusRequirementFollowing)tempRequirement).secondRequiredType = (BonusPiecesType)System.Enum.Parse(typeof(BonusPiecesType), temps[1]);
                    tempRequirement.SetStrings(localStrings);
                    break;
                case 3: // Not Following
                    tempRequirement = new BonusRequirementNotFollowing();
                    bool matching = true;
                    whileProtectCount = 0;
                    do
                    {
                        // Not-following: draws random pairs until one is unused and never has the
                        // first type in a slot followed by the second in the next slot of the
                        // arrangement. The uniqueness key joins the two names without a separator.
                        tempFirst = (BonusPiecesType)Random.Range(0, 7);
                        tempSecond = (BonusPiecesType)Random.Range(0, 7);

                        matching = false;
                        for (int k = 0; k < playlistUI.Length - 1; k++)
                        {
                            if (EffectEnumToBonusPieces(tempCutArr[k]) == tempFirst ||
                                EffectEnumToBonusPieces(tempTransitionArr[k]) == tempFirst )
                            {
                                if (EffectEnumToBonusPieces(tempCutArr[k+1]) == tempSecond || 
                                    EffectEnumToBonusPieces(tempTransitionArr[k+1]) == tempSecond )
                                {
                                    matching = true;
                                }
                            }
                        }

                        whileProtectCount++;
                        if (whileProtectCount == whileThresholdBreak)
                        {
                            return false;
                        }
                    }
                    while (tempNotFollowUnique.Contains(tempFirst.ToString() + tempSecond.ToString()) || matching);

                    tempNotFollowUnique.Add(tempFirst.ToString() + tempSecond.ToString());
                    ((BonusRequirementNotFollowing)tempRequirement).firstRequiredType = tempFirst;
                    ((BonusRequirementNotFollowing)tempRequirement).secondRequiredType = tempSecond;
                    tempRequirement.SetStrings(localStrings);
                    break;
            }

            bonusRequirements.Add(tempRequirement);
        }


        // Completion flags are sized to the final rule count and all start false.
        bonusCompleteList = new bool[bonusRequirements.Count];
        for (int i = 0; i < bonusCompleteList.Length; i++)
        {
            bonusCompleteList[i] = false;
        }

        for (int i = 0; i < bonusRequirementText.Length; i++)
        {
            if (i < bonusRequirements.Count)
            {

                // Rule text comes from a template chosen by the rule's type value and is filled in
                // by the rule itself; texts past the rule count are blanked.
                string tempString = _api.local.GetStringValue(bonusRequirementLocalID[(int)bonusRequirements[i].type], string.Empty);
                if (tempString == null || tempString == string.Empty)
                {
                    tempString = bonusRequirementLocalID[(int)bonusRequirements[i].type];
                }
                bonusRequirementText[i].text = bonusRequirements[i].GetConditionString(tempString);
                bonusRequirementText[i].color = defaultBonusTextColour;
            }
            else
            {
                bonusRequirementText[i].text = string.Empty;
                bonusRequirementText[i].color = Color.clear;
            }
        }

        if (bonusRequirementContainer != null)
        {
            bonusRequirementContainer.sizeDelta = new Vector2(0, bonusRequirementTextHeightFactor * bonusRequirements.Count);
        }

        // Colours are set at once against the current playlist.
        CheckBonusRequirements();

        return true;
    }

    BonusPiecesType EffectEnumToBonusPieces(MovieCutPositions target)
    {
        // Maps cut positions to piece types; unknown values count as FRONT.
        switch (target)
        {
            case MovieCutPositions.FRONT:
            default:
                return BonusPiecesType.FRONT;
            case MovieCutPositions.MIDDLE:
                return BonusPiecesType.MIDDLE;
            case MovieCutPositions.BACK:
                return BonusPiecesType.BACK;
        }
    }

    BonusPiecesType EffectEnumToBonusPieces(MovieTransitions target)
    {
        // Maps transitions to piece types; unknown values count as CUT.
        switch (target)
        {
            case MovieTransitions.CUT:
            default:
                return BonusPiecesType.CUT;
            case MovieTransitions.FADE_BLACK:
                return BonusPiecesType.BLACK;
            case MovieTransitions.FADE_WHITE:
                return BonusPiecesType.WHITE;
            case MovieTransitions.CROSSFADE:
                return BonusPiecesType.CROSS;
        }
    }

    public bool CheckBonusRequirements()
    {
        // Starts false when there are no rules, so an empty rule set never awards a bonus;
        // otherwise each rule is tested against the playlist, its text coloured, and the results
        // combined with AND.
        bool isAllTrue = true && bonusRequirements.Count > 0;
        for (int i = 0; i < bonusRequirements.Count; i++)
        {
            // bonusCompleteList must be at least as long as bonusRequirements, which
            // InitializeBonusRequirements ensures.
            bonusCompleteList[i] = bonusRequirements[i].ConditionsMet(playlist);
            if (i < bonusRequirementText.Length)
            {
                bonusRequirementText[i].color = bonusCompleteList[i] ? correctBonusTextColour : defaultBonusTextColour;
                
            }
            
            isAllTrue &= bonusCompleteList[i];
        }

        return isAllTrue;
    }

    //------------------

    private void InitializedOp()
    {
        // Loads sprites only into images that have none and a non-empty path; CleanupOp clears
        // them again on hide.
        for (int i = 0; i < optimizedImages.Length; i++)
        {
            if (optimizedImages[i] != null && optimizedImages[i].sprite == null && optimizedImagesPath[i] != string.Empty)
            {
                optimizedImages[i].sprite = Resources.Load<Sprite>(optimizedImagesPath[i]);
            }
        }
        // Thumbnails load from folder and name joined directly; the WIP thumbnail uses
        // wipFootagePath as its name.
        thumbnailDefaultTexture = Resources.Load<Texture2D>(thumbnailResourceFolder + thumbnailDefault);
        thumbnailBlacklistTexture = Resources.Load<Texture2D>(thumbnailResourceFolder + thumbnailBlacklist);
        thumbnailWIPTexture = Resources.Load<Texture2D>(thumbnailResourceFolder + wipFootagePath);
        if (defaultCardBack == null)
        {
            defaultCardBack = Resources.Load<Sprite>(defaultCardBackPath);
        }
        if (bonusCardBack == null)
        {
            bonusCardBack = Resources.Load<Sprite>(bonusCardBackPath);
        }
        // Card sprite arrays are recreated when their path lists change length, and only missing
        // entries are loaded.
        if (defaultCardFaces == null || defaultCardFaces.Length != defaultCardFacesPath.Length)
        {
            defaultCardFaces = new Sprite[defaultCardFacesPath.Length];
        }
        for (int i = 0; i < defaultCardFaces.Length; i++)
        {
            if (defaultCardFaces[i] == null)
            {
                defaultCardFaces[i] = Resources.Load<Sprite>(defaultCardFacesPath[i]);
            }
        }
        if (bonusCardFaces == null || bonusCardFaces.Length != bonusCardFacesPath.Length)
        {
            bonusCardFaces = new Sprite[bonusCardFacesPath.Length];
        }
        for (int i = 0; i < bonusCardFaces.Length; i++)
        {
            if (bonusCardFaces[i] == null)
            {
                bonusCardFaces[i] = Resources.Load<Sprite>(bonusCardFacesPath[i]);
            }
        }
    }

    private void CleanupOp()
    {
        // Clears every reference this screen holds to loaded sprites and textures, including the
        // theatre screens and cards, before the unload call at the end so these assets are no
        // longer held here.
        for (int i = 0; i < optimizedImages.Length; i++)
        {
            if (optimizedImages[i] != null && optimizedImages[i].sprite != null)
            {
                optimizedImages[i].sprite = null;
            }
        }
        if (backTheatreScreen != null)
        {
            backTheatreScreen.texture = null;
        }
        if (frontTheatreScreen != null)
        {
            frontTheatreScreen.texture = null;
        }
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i].backImage.sprite = null;
            cards[i].faceImage.sprite = null;
        }
        if (thumbnailDefaultTexture != null)
        {
            thumbnailDefaultTexture = null;
        }
        if (thumbnailBlacklistTexture != null)
        {
            thumbnailBlacklistTexture = null;
        }
        if (thumbnailWIPTexture != null)
        {
            thumbnailWIPTexture = null;
        }
        if (defaultCardBack != null)
        {
            defaultCardBack = null;
        }
        if (bonusCardBack != null)
        {
            bonusCardBack = null;
        }
        if (defaultCardFaces != null)
        {
            for (int i = 0; i < defaultCardFaces.Length; i++)
            {
                if (defaultCardFaces[i] != null)
                {
                    defaultCardFaces[i] = null;
                }
            }
        }
        if (bonusCardFaces != null)
        {
            for (int i = 0; i < bonusCardFaces.Length; i++)
            {
                if (bonusCardFaces[i] != null)
                {
                    bonusCardFaces[i] = null;
                }
            }
        }

        CleanupHintSection();

        Resources.UnloadUnusedAssets();
    }

    void SetupHintSection()
    {
        // Resets the overlay to hidden on page 0, stops fades and earlier loads, and shows the
        // page buttons only when there is more than one page.
        if (hintSection != null)
        {
            hintSection.alpha = 0.0f;
            hintSection.interactable = false;
            hintSection.blocksRaycasts = false;
            hintSection.gameObject.SetActive(false);
        }
        curHintPage = 0;
        if (hintFadeIEnu != null)
        {
            StopCoroutine(hintFadeIEnu);
            hintFadeIEnu = null;
        }
        if (hintAsyncLoadIEnu != null)
        {
            StopCoroutine(hintAsyncLoadIEnu);
            hintAsyncLoadIEnu = null;
        }
        hintPrevSelected = null;
        for (int i = 0; i < hintPages.Length; i++)
        {
            if (hintPages[i] != null)
            {
                hintPages[i].alpha = 0.0f;
                hintPages[i].interactable = false;
                hintPages[i].blocksRaycasts = false;
            }
        }

        bool paging = hintPages.Length > 1;
        if (hintPrevButton != null)
        {
            hintPrevButton.gameObject.SetActive(paging);
        }
        if (hintNextButton != null)
        {
            hintNextButton.gameObject.SetActive(paging);
        }
        // The gradient loads synchronously; the splashes load in the background.
        if (hintGradient != null)
        {
            hintGradient.sprite = Resources.Load<Sprite>(hintGradientSpritePath);
        }

        if (hintSpritesPaths != null && hintSpritesPaths.Length > 0)
        {
            hintAsyncLoadIEnu = _LoadHintSpritesAsync();
            StartCoroutine(hintAsyncLoadIEnu);
        }
    }

    IEnumerator _LoadHintSpritesAsync()
    {
        // Requests are sized by hintSplashes but filled by hintSpritesPaths index, so paths must
        // not outnumber splash images; empty paths get no request.
        ResourceRequest[] requests = new ResourceRequest[hintSplashes.Length];
        for (int i = 0; i < hintSpritesPaths.Length; i++)
        {
            if (hintSpritesPaths[i] != null && hintSpritesPaths[i] != string.Empty)
            {
                requests[i] = Resources.LoadAsync<Sprite>(hintSpritesPaths[i]);
            }
        }

        bool loading = true;
        // Polls each frame, assigning each sprite as soon as its request finishes and dropping
        // that request, until none remain.
        while (loading)
        {
            loading = false;
            for (int i = 0; i < requests.Length; i++)
            {
                if (requests[i] != null)
                {
                    if (requests[i].isDone)
                    {
                        hintSplashes[i].sprite = (Sprite)requests[i].asset;
                        requests[i] = null;
                    }
                    else
                    {
                        loading = true;
                    }
                }
            }
            yield return new WaitForEndOfFrame();
        }
        hintAsyncLoadIEnu = null;
    }

    void CleanupHintSection()
    {
        if (hintSection != null)
        {
            hintSection.alpha = 0.0f;
            hintSection.interactable = false;
            hintSection.blocksRaycasts = false;
            hintSection.gameObject.SetActive(false);
        }
        curHintPage = 0;
        if (hintFadeIEnu != null)
        {
            StopCoroutine(hintFadeIEnu);
            hintFadeIEnu = null;
        }

        // Clears every splash and the gradient so their sprites can be unloaded; every entry of
        // hintSplashes must be assigned.
        if (hintSplashes.Length > 0)
        {
            for (int i = 0; i < hintSplashes.Length; i++)
            {
                hintSplashes[i].sprite = null;
            }
        }
        if (hintGradient != null)
        {
            hintGradient.sprite = null;
        }
    }

    public void ToggleHintSection()
    {
        // Ignored while a fade runs; fully visible means hide, anything else means show.
        if (hintSection != null && hintFadeIEnu == null)
        {
            if (hintSection.alpha == 1.0f)
            {
                HideHintSection();
            }
            else
            {
                ShowHintSection();
            }
        }
    }

    void ShowHintSection()
    {
        if (hintSection != null)
        {
            // Always opens on page 0; the focused control is remembered and focus is cleared while
            // hints are open.
            hintSection.gameObject.SetActive(true);
            hintSection.blocksRaycasts = true;
            curHintPage = 0;
            for (int i = 0; i < hintPages.Length; i++)
            {
                if (hintPages[i] != null)
                {
                    hintPages[i].alpha = 0.0f;
                    hintPages[i].interactable = false;
                    hintPages[i].blocksRaycasts = false;
                }
            }
            if (hintPages.Length > 0)
            {
                hintPages[0].alpha = 1.0f;
            }

            GameObject tempObj = EventSystem.current.currentSelectedGameObject;
            if (tempObj != null)
            {
                hintPrevSelected = tempObj;
                tempObj.GetComponent<Selectable>().OnPointerExit(null);
                EventSystem.current.SetSelectedGameObject(null);
            }

            if (hintFadeIEnu != null)
            {
                StopCoroutine(hintFadeIEnu);
            }
            hintFadeIEnu = _ShowHintSection();
            StartCoroutine(hintFadeIEnu);
        }
    }

    IEnumerator _ShowHintSection()
    {
        float duration = 0.1f;
        float timer = Time.time + duration;

        while (timer >= Time.time)
        {
            // Fades in over 0.1 s and becomes interactable only at the end.
            hintSection.alpha = Mathf.SmoothStep(0.0f, 1.0f, ((Time.time + duration) - timer) / duration);
            yield return new WaitForEndOfFrame();
        }
        hintSection.alpha = 1.0f;
        hintSection.interactable = true;
        hintFadeIEnu = null;
    }

    void HideHintSection()
    {
        if (hintSection != null)
        {
            hintSection.interactable = false;
            // Raycasts stay blocked during the fade-out, so clicks do not reach the editor until
            // _HideHintSection deactivates the object.
            hintSection.blocksRaycasts = true;
            GameObject tempObj = EventSystem.current.currentSelectedGameObject;
            if (tempObj != null)
            {
                tempObj.GetComponent<Selectable>().OnPointerExit(null);
                EventSystem.current.SetSelectedGameObject(null);
            }

            if (hintFadeIEnu != null)
            {
                StopCoroutine(hintFadeIEnu);
            }
            hintFadeIEnu = _HideHintSection();
            StartCoroutine(hintFadeIEnu);
        }
    }

    IEnumerator _HideHintSection()
    {
        float duration = 0.1f;
        float timer = Time.time + duration;

        while (timer >= Time.time)
        {
            hintSection.alpha = Mathf.SmoothStep(1.0f, 0.0f, ((Time.time + duration) - timer) / duration);
            yield return new WaitForEndOfFrame();
        }
        hintSection.alpha = 0.0f;
        hintSection.gameObject.SetActive(false);

        // Focus returns to the control that had it when the hints opened.
        if (hintPrevSelected != null)
        {
            EventSystem.current.SetSelectedGameObject(hintPrevSelected);
        }
        hintPrevSelected = null;

        hintFadeIEnu = null;
    }

    public void NextHintPage()
    {
        if (hintPages != null)
        {
            if (curHintPage < hintPages.Length)
            {
                hintPages[curHintPage].alpha = 0.0f;
            }
            // Wraps around: with three pages, next from page 2 goes to 0.
            curHintPage++;
            if (curHintPage >= hintPages.Length)
            {
                curHintPage = 0;
            }
            if (curHintPage >= 0 && curHintPage < hintPages.Length)
            {
                hintPages[curHintPage].alpha = 1.0f;
            }
        }
    }

    public void PreviousHintPage()
    {
        if (hintPages != null)
        {
            if (curHintPage < hintPages.Length)
            {
                hintPages[curHintPage].alpha = 0.0f;
            }
            // Wraps the other way: previous from page 0 goes to the last page.
            curHintPage--;
            if (curHintPage < 0)
            {
                curHintPage = hintPages.Length - 1;
            }
            if (curHintPage >= 0 && curHintPage < hintPages.Length)
            {
                hintPages[curHintPage].alpha = 1.0f;
            }
        }
    }

    IEnumerator _DelayedShowHint()
    {
        // Two frame ends give the first tile's delayed selection time to land before
        // ShowHintSection saves and clears the current selection.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ShowHintSection();
    }

    private void SetupTutorialObjectives()
    {
        if (tutorialObjectiveIEnu != null)
        {
            StopCoroutine(tutorialObjectiveIEnu);
            tutorialObjectiveIEnu = null;
        }
        // Starts at objective 2, so only ShowNextTutorialObjective(3), sent on submit, can advance
        // it.
        curTutorialObjective = 2;
        SetCurrentTutorialObjective();
    }

    void SetCurrentTutorialObjective()
    {
        if (tutorialObjectiveWrapper != null)
        {
            // Tutorial text and sequences apply only on level 1; on other levels the objective is
            // hidden and the locked control enabled.
            if (_api.progressData.curLevel == 1)
            {
                if (curTutorialObjective == 2)
                {
                    _api.tutorialManager.PlayTutorialSequence("movieEditor");
                }
                else if (curTutorialObjective == 3)
                {
                    _api.tutorialManager.PlayTutorialSequence("movieEditorSubmitted");
                }

                if (tutorialObjectiveButtonLockTarget != null)
                {
                    if (curTutorialObjective >= 2)
                    {
                        tutorialObjectiveButtonLockTarget.interactable = true;
                    }
                    else
                    {
                        tutorialObjectiveButtonLockTarget.interactable = false;
                    }
                }

                // The objective stays shown until the movieEditorSubmitted flag is reached, with
                // its check mark emptied.
                if (!_api.progressData.tutorialState.tutorialFlagsReached.Contains("movieEditorSubmitted"))
                {
                    tutorialObjectiveWrapper.SetActive(true);
                    if (tutorialObjectiveText != null)
                    {
                        tutorialObjectiveText.text = _api.local.GetStringValue(tutorialObjectives[curTutorialObjective], tutorialObjectives[curTutorialObjective]);
                    }
                    if (tutorialObjectiveDoneCheck != null)
                    {
                        tutorialObjectiveDoneCheck.fillAmount = 0.0f;
                    }
                }
                else
                {
                    tutorialObjectiveWrapper.SetActive(false);
                }
            }
            else
            {
                tutorialObjectiveWrapper.SetActive(false);
                if (tutorialObjectiveButtonLockTarget != null)
                {
                    tutorialObjectiveButtonLockTarget.interactable = true;
                }
            }
        }
    }

    void ShowNextTutorialObjective(int targetPos)
    {
        // Advances by exactly one step only, so out-of-order or repeated calls are ignored: at 2,
        // a call with 3 advances and calls with 1 or 2 do nothing.
        if (curTutorialObjective + 1 == targetPos)
        {
            curTutorialObjective = targetPos;
            if (tutorialObjectiveIEnu != null)
            {
                StopCoroutine(tutorialObjectiveIEnu);
            }
            if (tutorialObjectiveDoneCheck != null)
            {
                tutorialObjectiveIEnu = _AnimateObjectiveComplete();
                StartCoroutine(tutorialObjectiveIEnu);
            }
            else
            {
                SetCurrentTutorialObjective();
            }
        }
    }

    IEnumerator _AnimateObjectiveComplete()
    {
        float timer = Time.time + OBJECTIVE_FADE_SPEED;
        while (timer >= Time.time)
        {
            // The check mark fills over OBJECTIVE_FADE_SPEED seconds; after another 0.1 s the next
            // objective is shown.
            tutorialObjectiveDoneCheck.fillAmount = Mathf.SmoothStep(0.0f, 1.0f, ((Time.time + OBJECTIVE_FADE_SPEED) - timer) / OBJECTIVE_FADE_SPEED);
            yield return new WaitForEndOfFrame();
        }
        tutorialObjectiveDoneCheck.fillAmount = 1.0f;
        yield return new WaitForSeconds(0.1f);
        SetCurrentTutorialObjective();
        tutorialObjectiveIEnu = null;
    }
}

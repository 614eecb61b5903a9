/*
 * Runs a movie-editing screen: preview buttons are filled from recordings collected in the last
 * one or two completed levels, and the player places them into a row of playlist slots, picks a
 * transition and cut position per slot, previews clips, plays the playlist and saves it. Slots
 * hold indices into recordings, with -1 for empty, and a placed recording's button turns
 * non-interactable so it can't be placed twice. ShowMovieEditor calls Reset, which builds every
 * array Update reads. Each Update samples masterTimer, the clock all animation coroutines use,
 * then advances playback, ends finished previews, keeps clips requested and polls input.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System;
using Dollhouse;

public class MovieEditorController : MonoBehaviour {
    //Variable black magic
    private float masterTimer;
    //The API
    private DollhouseAPI _api;
    /// <summary>
    /// Focused on show when the first clip preview button is not interactable.
    /// </summary>
    public Selectable defaultSelectable;
    /// <summary>
    /// Its onClick is invoked whenever the Cancel action is pressed, so Cancel behaves like this
    /// button.
    /// </summary>
    public Button backSelectable;
    /// <summary>
    /// Shown only when InControl reports an active device whose name is not "None".
    /// </summary>
    public GameObject[] controllerIcons;
    /// <summary>
    /// Index 0 is the empty-button sprite with a controller active, index 1 without one.
    /// </summary>
    public Sprite[] emptySprites;
    /// <summary>
    /// rightSectionDefault is the fallback focus whenever no clip preview button is interactable,
    /// and the LookBackRight target.
    /// </summary>
    [SerializeField]
    private Button rightSectionDefault;
    #region Title/Footer/Recordings
    //Variables for the title
    [Header("Header")]
    public Text chapterNumber;
    /// <summary>
    /// Set from the localised level name, or the level's plain name when the lookup gives nothing.
    /// </summary>
    public Text chapterTitle;
    //Variables for the footer
    [Header("Footer")]
    public Text timerDisplayText;
    /// <summary>
    /// Shows the time BurnMovie adds; it is slid upward by _TimerPopupSlideUp and then hidden.
    /// </summary>
    public Text timerPopup;
    public Image expBar;
    public Color popupPositiveColour;
    /// <summary>
    /// Evaluated against elapsed seconds for the popup's y position; the time of its last key sets
    /// the animation length.
    /// </summary>
    public AnimationCurve popupTravel;
    //Variables for the recordings
    [Header("Movie Section")]
    public CanvasGroup movieEditorSection;
    /// <summary>
    /// Rebuilt in UpdateRecordingsAvailableSection to the length of clipPreviewButtons; entry i
    /// backs button i and is null where no recording exists.
    /// </summary>
    public Recording[] recordings;
    public Button[] clipPreviewButtons;
    private Button selectedClipButton;
    #endregion
    #region Movie Playlist
    /// <summary>
    /// Its length fixes the playlist length; each image's parent RectTransform gives the selector
    /// position for that slot.
    /// </summary>
    public RawImage[] moviePlaylistImages;
    /// <summary>
    /// One label per slot; its length also sets the length of transitionList.
    /// </summary>
    public Text[] transitionText;
    /// <summary>
    /// Table from transition type to localisation ID and fallback text, searched by Reset and
    /// TransitionButtonClick.
    /// </summary>
    public TransitionString[] transitionStrings;
    /// <summary>
    /// One cycling control per slot; its length sets cutPositionList's length and bounds the DPadUp
    /// check.
    /// </summary>
    public CutPositionUIComponents[] cutPosUI;
    /// <summary>
    /// Per slot, an index into recordings and clipPreviewButtons, or -1 for an empty slot.
    /// </summary>
    private int[] moviePlaylist;
    /// <summary>
    /// Transition applied at the end of slot i, when playback moves on to the next slot.
    /// </summary>
    private MovieTransitions[] transitionList;
    /// <summary>
    /// Start position passed to PlayVideoWithTime whenever a slot begins playing.
    /// </summary>
    private MovieCutPositions[] cutPositionList;
    /// <summary>
    /// Handle of the running popup animation, kept so BurnMovie can stop it before starting
    /// another.
    /// </summary>
    private IEnumerator timerPopupIEnu;
    #endregion
    #region Playback
    /// <summary>
    /// Front display for previews and playback; movieDisplayBack sits behind it and carries the
    /// fade colour or the outgoing frame during crossfades.
    /// </summary>
    public RawImage movieDisplayImage;
    public RawImage movieDisplayBack;
    public Image playButton;
    public Sprite playSprite;
    public Sprite pauseSprite;
    /// <summary>
    /// Interactable only while the current slot holds a clip, kept so by MovePlaylistSelector.
    /// </summary>
    public Button emptyButton;
    /// <summary>
    /// Hidden while a controller is active; its sprite flips between undoSprite and redoSprite on
    /// each Undo.
    /// </summary>
    public Button undoButton;
    public Sprite undoSprite;
    public Sprite redoSprite;
    /// <summary>
    /// curMovieNumber is the playlist slot being played; Stop and Reset return it to 0.
    /// </summary>
    [SerializeField]
    private int curMovieNumber;
    /// <summary>
    /// Seconds since the current slot started, compared against the clip duration in
    /// TransitionCheck.
    /// </summary>
    private float curMovieTimer;
    private bool movieIsPlaying;
    /// <summary>
    /// Together with previousFocus, records the slot touched by the last insert or empty and what
    /// it held before (clip index or -1); Undo replays that state.
    /// </summary>
    private int previousPlaylistPos;
    private int previousFocus;
    #endregion
    #region Movie Preview
    /// <summary>
    /// Slot that the next insert or empty acts on, shown by playlistSelector.
    /// </summary>
    private int curPlaylistPos;
    /// <summary>
    /// Index of the highlighted preview button; BurnMovie sets it to -1, which the insert paths
    /// test.
    /// </summary>
    private int currentClipSelected = -1;
    public RectTransform movieSelector;
    public RectTransform playlistSelector;
    public RectTransform dragContainer;
    public RawImage dragOverlay;
    public Color dragSelectedColour;
    /// <summary>
    /// Path of the clip being previewed; empty when none, and cleared by every CleanUpTarget call.
    /// </summary>
    private string currentPreviewPath = string.Empty;
    public string thumbnailResourceFolder;
    public string thumbnailDefault;
    private bool clipPreviewIsPlaying;
    #endregion
    /// <summary>
    /// IDs of every collected recording in list order, including any beyond the number of preview
    /// buttons.
    /// </summary>
    private int[] movieIDs;
    //Coroutine Handles
    private IEnumerator transitionIEnu;
    /// <summary>
    /// Handle of the running preview coroutine; PreviewCheck treats null as "preview finished".
    /// </summary>
    private IEnumerator queuedPlayIEnu;
    #region Sounds
    //Sound stuff
    private AudioSource movieEditorSound;
    /// <summary>
    /// selectSound plays for most actions; insertSound, undoSound and doneSound mark inserting,
    /// undoing and leaving.
    /// </summary>
    public AudioClip selectSound;
    public AudioClip insertSound;
    public AudioClip undoSound;
    public AudioClip doneSound;
    #endregion
    /// <summary>
    /// Path of the clip the playlist is on; an empty string means playback has not started, and
    /// Play then begins at slot 0.
    /// </summary>
    private string curRecPath;
    /// <summary>
    /// movieBlankPath is the clip shown for empty slots and during playback of an unfilled slot.
    /// </summary>
    [SerializeField]
    private string movieBlankPath;
    /// <summary>
    /// Paths MovieQueueCalls last requested for the current slot and the next slot, compared each
    /// frame to decide what to release and request.
    /// </summary>
    private string curRecordingOld;
    private string nextRecordingOld;
    #region Remix Variables
    //Saving Variables:
    [Header("Saving Variables")]
    [SerializeField]
    private CanvasGroup savingSection;
    /// <summary>
    /// Dial image in the saving panel; SetupSavingSection only hides the panel.
    /// </summary>
    [SerializeField]
    private Image savingDial;
    /// <summary>
    /// Seconds that BurnMovie adds to the displayed timer and shows in the popup.
    /// </summary>
    public float timeIncrease = 120f;
    /// <summary>
    /// Tint for preview buttons that hold an available recording, with alpha 0.5.
    /// </summary>
    public Color movieDefaultColor = new Color(255f, 255f, 255f, 0.5f);
    #endregion

    /// <summary>
    /// Subscribes HideMovieEditor to level unloading. _api is assigned only in Reset, which
    /// ShowMovieEditor calls right after activation and before Unity runs Start.
    /// </summary>
    private void Start() {
        _api.LevelUnloadStartEvent += HideMovieEditor;
    }

    /// <summary>
    /// Rebuilds all editor state from scratch: title and timer text, recordings, an empty playlist,
    /// CUT transitions, FRONT cut positions, stopped playback, cleared coroutines, selectors and
    /// controller-dependent UI.
    /// </summary>
    public void Reset() {
        if (_api==null)
            _api = DollhouseAPI.Instance;

        #region Title Stuff
        if(_api != null) {
            // Two levels per chapter: curLevel 5 gives "2-1", curLevel 4 gives "2-0".
            if(chapterNumber != null)
                chapterNumber.text = (_api.progressData.curLevel/2) + "-" + (_api.progressData.curLevel%2);
            if(chapterTitle != null) {
                // The localisation ID is picked per story type for the current level.
                chapterTitle.text = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].nameLocalID[_api.progressData.curStoryType], string.Empty);
                if(chapterTitle.text == null || chapterTitle.text == string.Empty)
                    chapterTitle.text = _api.levelSettings[_api.progressData.curLevel].name;
            }
            // countDownTimer shown as minutes, seconds and hundredths: 125.5 gives "02:05:50".
            timerDisplayText.text = Mathf.FloorToInt(_api.progressData.countDownTimer / 60).ToString("00") + ":" + Mathf.FloorToInt(_api.progressData.countDownTimer % 60).ToString("00") + ":" + Mathf.FloorToInt((_api.progressData.countDownTimer - Mathf.Floor(_api.progressData.countDownTimer)) * 100).ToString("00");
        }
        #endregion
        // Must run before the playlist is used, since slots index into recordings and insertion
        // depends on the button interactability set here.
        UpdateRecordingsAvailableSection();
        movieIsPlaying = false;
        clipPreviewIsPlaying = false;
        #region initialise playlist
        //moviePlaylist variables
        moviePlaylist = new int[moviePlaylistImages.Length];
        // Every slot starts empty (-1) with its image transparent.
        for(int i = 0; i < moviePlaylist.Length; i++) {
            moviePlaylist[i] = -1;
            moviePlaylistImages[i].texture = null;
            moviePlaylistImages[i].color = Color.clear;
        }
        #endregion
        #region Initialise transitions

        #region Initialise transistions to defaults
        transitionList = new MovieTransitions[transitionText.Length];
        // word ends as the text of the last CUT entry in transitionStrings; only a null lookup
        // result falls back to defaultValue, and with no CUT entry it stays null.
        string word=null;
        for(int i = 0; i < transitionStrings.Length; i++) {
            if(transitionStrings[i].type == MovieTransitions.CUT) {
                if(_api != null)
                    word = _api.local.GetStringValue(transitionStrings[i].localID, string.Empty);
                if(word == null)
                    word = transitionStrings[i].defaultValue;
            }
        }
        // Every slot starts as CUT and shows the same label.
        for(int i = 0; i < transitionList.Length; i++) {
            transitionList[i] = MovieTransitions.CUT; //Initialise transistions to cut
            transitionText[i].text = word;
        }
        #endregion

        #region Initialise cut positions to instant
        // Every slot starts at FRONT, and its UI control is set to match so later Increment calls
        // cycle from there.
        cutPositionList = new MovieCutPositions[cutPosUI.Length];
        for(int i = 0; i < cutPosUI.Length; i++) {
            cutPositionList[i] = MovieCutPositions.FRONT;
            cutPosUI[i].SetCurrent(cutPositionList[i]);
        }
        #endregion

        #endregion
        //Initialise playback variables
        curMovieNumber = 0;
        previousPlaylistPos = 0;
        previousFocus = 0;
        // Nothing has been inserted yet, so there is no step to undo.
        undoButton.interactable = false;
        undoButton.image.sprite = undoSprite;
        //Initialise coroutine handles to null
        if(transitionIEnu != null) {
            // Coroutines left from a previous session are stopped so they can't touch the display
            // or clear handles after the reset.
            StopCoroutine(transitionIEnu);
            transitionIEnu = null;
        }
        if (queuedPlayIEnu != null) {
            StopCoroutine(queuedPlayIEnu);
            queuedPlayIEnu = null;
        }
        //Initialise sound source
        movieEditorSound = GetComponent<AudioSource>();
        //Phase 3:
        currentClipSelected = 0;
        // Selection starts on clip 0 and slot 0; UpdateMovieSelectorIcon indexes
        // clipPreviewButtons with this, so at least one button must exist.
        curPlaylistPos = 0;
        UpdateMovieSelectorIcon();
        MovePlaylistSelector();
        if(dragOverlay != null)
            dragOverlay.color = Color.clear;

        // Cleared before Stop, so Stop skips releasing them and the next MovieQueueCalls sees a
        // change and requests the slot 0 and slot 1 clips afresh.
        curRecordingOld = string.Empty;
        nextRecordingOld = string.Empty;
        // Puts playback at slot 0 with empty displays; it also plays selectSound.
        Stop();
        SetupSavingSection();

        if (controllerIcons != null) {
            // With a controller, SightSwap performs undo, so the on-screen undo button is hidden
            // and the controller-style empty sprite is used.
            bool controllerActive = InControl.InputManager.ActiveDevice.Name != "None";
            for (int i = 0; i < controllerIcons.Length; i++) {
                if (controllerIcons[i] != null)
                    controllerIcons[i].SetActive(controllerActive);
            }

            if (controllerActive) {
                undoButton.gameObject.SetActive(false);
                emptyButton.image.sprite = emptySprites[0];
            } else {
                undoButton.gameObject.SetActive(true);
                emptyButton.image.sprite = emptySprites[1];
            }
        }
    }

    /// <summary>
    /// masterTimer is taken first so coroutines resumed later this frame compare against the
    /// current time, and TransitionCheck runs before MovieQueueCalls so a slot change from Next
    /// gets its clips requested in the same frame.
    /// </summary>
    private void Update() {
        masterTimer = Time.time;
        TransitionCheck();
        PreviewCheck();
        MovieQueueCalls();
        ControllerCheck();
    }

    /// <summary>
    /// The section stays transparent and blocks no input while Reset rebuilds it, then becomes
    /// visible and interactive.
    /// </summary>
    public void ShowMovieEditor() {
        gameObject.SetActive(true);
        if(movieEditorSection != null) {
            movieEditorSection.alpha = 0f;
            movieEditorSection.interactable = false;
            movieEditorSection.blocksRaycasts = false;
        }
        Reset();
        //Use the title screen's ui axis for movie editor navigation
        InControl.InControlInputModule inputModule = _api.interactionController.inputModule;
        if(inputModule != null)
            inputModule.MoveAction = _api.playerActions.Move;
        if(movieEditorSection != null) {
            movieEditorSection.alpha = 1f;
            movieEditorSection.interactable = true;
            movieEditorSection.blocksRaycasts = true;
        }
        // The first preview button gets focus when it holds a recording; otherwise
        // defaultSelectable does.
        if(clipPreviewButtons[0].interactable)
            SelectObject(clipPreviewButtons[0]);
        else if(defaultSelectable != null)
            SelectObject(defaultSelectable);
    }

    /// <summary>
    /// Hides the section, releases every recording's clip and the blank clip through the clip
    /// manager, restores the UIAxis move action and deactivates the object.
    /// </summary>
    public void HideMovieEditor() {
        if(movieEditorSection != null) {
            movieEditorSection.alpha = 0f;
            movieEditorSection.interactable = false;
            movieEditorSection.blocksRaycasts = false;
        }
        // recordings is null until UpdateRecordingsAvailableSection has run with a valid API.
        if(recordings != null) {
            for(int i = 0; i < recordings.Length; i++) {
                if(recordings[i] != null && recordings[i].resourcePath != null)
                    _api.videoClipsManager.CleanUp(recordings[i].resourcePath);
            }
        }
        _api.videoClipsManager.CleanUp(movieBlankPath);
        //Set the title menu's move action
        InControl.InControlInputModule inputModule = _api.interactionController.inputModule;
        if(inputModule != null)
            inputModule.MoveAction = _api.playerActions.UIAxis;
        //Turn off the local user interface
        gameObject.SetActive(false);
    }

    #region Selection stuffs
    /// <summary>
    /// Focus changes go through a coroutine so the selection is applied at the end of the frame.
    /// </summary>
    private void SelectObject(Selectable target) {
        if(target != null)
            StartCoroutine(_SelectObject(target));
    }

    /// <summary>
    /// Clearing the selection first makes the target receive a fresh select even when it was
    /// already selected, since the EventSystem ignores re-selecting the same object.
    /// </summary>
    private IEnumerator _SelectObject(Selectable target) {
        //Clear the event system's selected object
        EventSystem.current.SetSelectedGameObject(null);
        //Wait
        yield return new WaitForEndOfFrame();
        //Select the target object
        target.Select();
    }
    #endregion

    /// <summary>
    /// Polls InControl actions each frame and maps them to the same handlers the on-screen buttons
    /// use.
    /// </summary>
    private void ControllerCheck() {
        if (_api.playerActions.Cancel.WasPressed)
            backSelectable.onClick.Invoke();
        // Focuses the first clip button that is still available, if any.
        if (_api.playerActions.LookBackLeft.WasPressed) {
            for (int i = 0; i < clipPreviewButtons.Length; i++) {
                if (clipPreviewButtons[i].interactable) {
                    SelectObject(clipPreviewButtons[i]);
                    break;
                }
            }
        }
        if (_api.playerActions.LookBackRight.WasPressed && rightSectionDefault != null && rightSectionDefault.interactable)
            SelectObject(rightSectionDefault);

        if (_api.playerActions.DPadLeft.WasPressed)
            DecreasePlaylistSelector();
        if (_api.playerActions.DPadRight.WasPressed)
            IncreasePlaylistSelector();
        // The bounds checks are needed because cutPosUI and transitionText may be shorter than the
        // playlist.
        if (_api.playerActions.DPadUp.WasPressed && curPlaylistPos >= 0 && curPlaylistPos < cutPosUI.Length)
            CutPositionButtonClick(curPlaylistPos);
        if (_api.playerActions.DPadDown.WasPressed && curPlaylistPos >= 0 && curPlaylistPos < transitionText.Length)
            TransitionButtonClick(curPlaylistPos);
        // Emptying and undo are gated by the same interactability the on-screen buttons show.
        if (_api.playerActions.DoAction.WasPressed && emptyButton.interactable)
            EmptyAtCurrentPlaylistPos();
        if (_api.playerActions.SightSwap.WasPressed && undoButton.interactable)
            Undo();
    }

    #region Recording clips
    /// <summary>
    /// Builds the clip list from the most recently completed level's recordings, then the one
    /// before, and fills the preview buttons with their previews.
    /// </summary>
    private void UpdateRecordingsAvailableSection() {
        if(_api != null) {
            //Get the peak through records and the plateau rediscovery records
            System.Collections.Generic.List<Recording> fullList = new System.Collections.Generic.List<Recording>();
            System.Collections.Generic.List<Recording> completedRecordings = null;
            System.Collections.Generic.List<Recording> completedRecordings2 = null;
            int count = 0;
            int count2 = 0;
            //cache the current number of completed recordings
            if(_api.progressData.completedLevels.Count > 0) {
                // Recordings of the newest completed level come first in the list.
                completedRecordings = _api.progressData.completedLevels[_api.progressData.completedLevels.Count - 1].recordingsCollected;
                count = completedRecordings.Count;
                if(_api.progressData.completedLevels.Count > 1) {
                    // Only read when at least two levels have been completed.
                    completedRecordings2 = _api.progressData.completedLevels[_api.progressData.completedLevels.Count - 2].recordingsCollected;
                    count2 = completedRecordings2.Count;
                }
                //then list them from the previous round first
                if(completedRecordings != null) {
                    if(count <= completedRecordings.Count) {
                        for(int i = 0; i < count; i++) {
                            fullList.Add(completedRecordings[i]);
                        }
                    }
                }
                if(completedRecordings2 != null) {
                    if(count2 <= completedRecordings2.Count) {
                        for(int i = 0; i < count2; i++) {
                            fullList.Add(completedRecordings2[i]);
                        }
                    }
                }
            }

            //Get Recordings
            recordings = new Recording[clipPreviewButtons.Length];
            // With 3 buttons and 5 collected recordings, recordings gets the first 3 and movieIDs
            // has 5 entries, of which the first 3 are set.
            movieIDs = new int[fullList.Count];
            for(int i = 0; i < recordings.Length; i++) {
                if(i < fullList.Count) {
                    recordings[i] = fullList[i];
                    movieIDs[i] = fullList[i].id;
                    // The preview texture is requested from the clip manager and stored on the
                    // recording for later drag and playlist display.
                    recordings[i].preview = _api.videoClipsManager.VideoClipPreviewRequest(fullList[i]);
                } else {
                    recordings[i] = null;
                }
            }

            // Buttons without a recording become transparent and non-interactable; interactability
            // also marks a recording as already placed.
            for(int i = 0; i < clipPreviewButtons.Length; i++) {
                if(recordings[i] != null) {
                    clipPreviewButtons[i].GetComponent<RawImage>().texture = recordings[i].preview;
                    clipPreviewButtons[i].GetComponent<RawImage>().color = movieDefaultColor;
                    clipPreviewButtons[i].interactable = true;
                } else {
                    clipPreviewButtons[i].GetComponent<RawImage>().color = Color.clear;
                    clipPreviewButtons[i].interactable = false;
                }
            }
        }
    }

    /// <summary>
    /// Finds which preview button the drag started on by comparing the raycast hit with each
    /// button's GameObject; only available buttons can be dragged.
    /// </summary>
    public void MovieEditorBeginDrag(BaseEventData data) {
        if(dragOverlay != null) {
            PointerEventData pointerData = (PointerEventData)data;
            int target = -1;
            //Find out what's being dragged
            GameObject dragTarget = pointerData.pointerCurrentRaycast.gameObject;
            for(int i = 0; i < clipPreviewButtons.Length; i++) {
                if(clipPreviewButtons[i].gameObject == dragTarget)
                    target = i;
            }

            if(target > -1 && clipPreviewButtons[target].interactable) {
                // Selecting starts a preview and sets currentClipSelected, which EndDrag and Drop
                // then use.
                SelectMovie(target);
                clipPreviewButtons[currentClipSelected].GetComponent<RawImage>().texture = null;
                // The button shows a placeholder colour while its preview texture rides on the
                // overlay.
                clipPreviewButtons[currentClipSelected].GetComponent<RawImage>().color = dragSelectedColour;
                dragOverlay.texture = recordings[currentClipSelected].preview;
                dragOverlay.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Converts the pointer's screen position into dragContainer's local space through the canvas
    /// camera and moves the overlay there; if conversion fails the overlay stays put.
    /// </summary>
    public void MovieEditorDrag(BaseEventData data) {
        if(dragOverlay != null) {
            PointerEventData pointerData = (PointerEventData)data;
            Vector2 canvasCoordinate = Vector2.zero;
            if(dragContainer != null) {
                if(RectTransformUtility.ScreenPointToLocalPointInRectangle(dragContainer, pointerData.position, GetComponent<Canvas>().worldCamera, out canvasCoordinate)) {
                    dragOverlay.rectTransform.anchoredPosition = canvasCoordinate;
                }
            }
        }
    }

    /// <summary>
    /// Restores the dragged button's texture and tint and hides the overlay.
    /// </summary>
    public void MovieEditorEndDrag(BaseEventData data) {
        if(dragOverlay != null) {
            if(recordings[currentClipSelected] != null) {
                clipPreviewButtons[currentClipSelected].GetComponent<RawImage>().texture = recordings[currentClipSelected].preview;
            } else {
                clipPreviewButtons[currentClipSelected].GetComponent<RawImage>().texture = null;
            }
            clipPreviewButtons[currentClipSelected].GetComponent<RawImage>().color = movieDefaultColor;
            dragOverlay.texture = null;
            dragOverlay.color = Color.clear;
        }
    }

    /// <summary>
    /// A drop on a slot image makes that slot current; the insert then goes to the current slot
    /// even when the drop hit no slot.
    /// </summary>
    public void MovieEditorDrop(BaseEventData data) {
        if(dragOverlay != null) {
            PointerEventData pointerData = (PointerEventData)data;
            GameObject dropTarget = pointerData.pointerCurrentRaycast.gameObject;
            for(int i = 0; i < moviePlaylistImages.Length; i++) {
                if(moviePlaylistImages[i].gameObject == dropTarget) {
                    MoviePlaylistButtonPressed(i);
                }
            }
            // Inserts the selected clip using the same path as clicking a preview button.
            ClipPreviewButtonSelect();
        }
    }

    /// <summary>
    /// Moves the selector only when the slot changes, so re-pressing the current slot plays no
    /// sound.
    /// </summary>
    public void MoviePlaylistButtonPressed(int target) {
        if(curPlaylistPos != target) {
            PlaySound(selectSound);
            curPlaylistPos = target;
            MovePlaylistSelector();
        }
    }

    /// <summary>
    /// Sends focus to the first available clip, or to the right section when none are left.
    /// </summary>
    public void MoviePlaylistButtonSelected() {
        bool selected = true;
        for(int i = 0; i < clipPreviewButtons.Length && selected; i++) {
            if(clipPreviewButtons[i].interactable) {
                SelectObject(clipPreviewButtons[i]);
                selected = false;
            }
        }
        if(selected && rightSectionDefault != null && rightSectionDefault.interactable) {
            SelectObject(rightSectionDefault);
        }
    }

    /// <summary>
    /// Places the selector at the parent of the current slot's image and refreshes whether the
    /// empty button can be used.
    /// </summary>
    private void MovePlaylistSelector() {
        if(playlistSelector != null) {
            playlistSelector.anchoredPosition = moviePlaylistImages[curPlaylistPos].rectTransform.parent.GetComponent<RectTransform>().anchoredPosition;
        }
        if(emptyButton != null) {
            emptyButton.interactable = moviePlaylist[curPlaylistPos] >= 0;
         }
    }

    /// <summary>
    /// Stops at the last slot; unlike insertion, it does not wrap around.
    /// </summary>
    public void IncreasePlaylistSelector() {
        if(curPlaylistPos + 1 < moviePlaylistImages.Length) {
            curPlaylistPos++;
            MovePlaylistSelector();
        }
    }

    public void DecreasePlaylistSelector() {
        if(curPlaylistPos > 0) {
            curPlaylistPos--;
            MovePlaylistSelector();
        }
    }

    /// <summary>
    /// Choosing a different clip stops playlist playback; Stop leaves movieIsPlaying false, so a
    /// preview then always starts.
    /// </summary>
    public void SelectMovie(int target) {
        if(currentClipSelected != target) {
            PlaySound(selectSound);
            currentClipSelected = target;
            UpdateMovieSelectorIcon();
            Stop();
        }
        // Reselecting the same clip while the playlist is stopped restarts its preview.
        if(!movieIsPlaying) {
            PlayTargetClip(recordings[currentClipSelected]);
            clipPreviewIsPlaying = true;
        }
    }

    /// <summary>
    /// Inserts currentClipSelected at the current slot, frees any clip it replaces, records undo
    /// data, advances the slot and moves focus to the next available clip. Choosing the clip
    /// already in the slot empties the slot instead.
    /// </summary>
    public void ClipPreviewButtonSelect() {
        //Phase 1: Replace all movies in the playlist
        if(moviePlaylist[curPlaylistPos] >= 0 && currentClipSelected >= 0 && (currentClipSelected == moviePlaylist[curPlaylistPos] || clipPreviewButtons[currentClipSelected].interactable)) {
            // Runs when the slot is filled and the chosen clip is that same clip or still
            // available: the old clip's button is freed and the slot image cleared.
            clipPreviewButtons[moviePlaylist[curPlaylistPos]].interactable = true;
            clipPreviewButtons[moviePlaylist[curPlaylistPos]].GetComponent<RawImage>().color = movieDefaultColor;
            moviePlaylistImages[curPlaylistPos].texture = null;
            moviePlaylistImages[curPlaylistPos].color = Color.clear;
        }
        // After the step above, a clip already in this slot is interactable again, so toggling it
        // off passes this check.
        if(currentClipSelected >= 0 && clipPreviewButtons[currentClipSelected].interactable) {
            //Phase 2:
            previousPlaylistPos = curPlaylistPos;
            // Stores the slot's prior contents for Undo before they are overwritten.
            previousFocus = moviePlaylist[curPlaylistPos];
            if(currentClipSelected >= 0 && currentClipSelected != moviePlaylist[curPlaylistPos]) {
                moviePlaylist[curPlaylistPos] = currentClipSelected;
                moviePlaylistImages[curPlaylistPos].texture = recordings[currentClipSelected].preview;
                moviePlaylistImages[curPlaylistPos].color = Color.white;
                PlaySound(insertSound);
                // The placed clip can't be chosen again until it is removed from the playlist.
                clipPreviewButtons[currentClipSelected].interactable = false;
            } else {
                // Example: slot 2 holds clip 1 and clip 1 is chosen again; its button was just
                // freed, the indices match, so slot 2 becomes -1.
                moviePlaylist[curPlaylistPos] = -1;
            }
            undoButton.interactable = true;
            //Phase 3:
            curPlaylistPos++;
            // After the last slot the selector wraps to slot 0: with 5 slots, inserting at slot 4
            // moves to slot 0.
            if(curPlaylistPos >= moviePlaylist.Length)
                curPlaylistPos = curPlaylistPos - moviePlaylist.Length;
            MovePlaylistSelector();
            bool selected = true;
            // Focus search starts at the chosen clip and runs forward, then from the first button,
            // then falls back to the right section.
            for(int i = currentClipSelected; i < clipPreviewButtons.Length && selected; i++) {
                if(clipPreviewButtons[i].interactable) {
                    SelectObject(clipPreviewButtons[i]);
                    selected = false;
                }
            }
            if(selected) {
                for(int i = 0; i < currentClipSelected && selected; i++) {
                    if(clipPreviewButtons[i].interactable) {
                        SelectObject(clipPreviewButtons[i]);
                        selected = false;
                    }
                }
                if(selected && rightSectionDefault != null && rightSectionDefault.interactable) {
                    SelectObject(rightSectionDefault);
                }
            }
        }
    }

    /// <summary>
    /// Removes the current slot's clip, frees its button, records undo data and moves focus to the
    /// first available clip.
    /// </summary>
    public void EmptyAtCurrentPlaylistPos() {
        if(moviePlaylist[curPlaylistPos] >= 0) {
            previousPlaylistPos = curPlaylistPos;
            previousFocus = moviePlaylist[curPlaylistPos];
            clipPreviewButtons[moviePlaylist[curPlaylistPos]].interactable = true;
            clipPreviewButtons[moviePlaylist[curPlaylistPos]].GetComponent<RawImage>().color = movieDefaultColor;
            moviePlaylistImages[curPlaylistPos].texture = null;
            moviePlaylistImages[curPlaylistPos].color = Color.clear;
            moviePlaylist[curPlaylistPos] = -1;
            bool selected = true;
            for(int i = 0; i < clipPreviewButtons.Length && selected; i++) {
                if(clipPreviewButtons[i].interactable) {
                    SelectObject(clipPreviewButtons[i]);
                    selected = false;
                }
            }
            if(selected && rightSectionDefault != null) {
                SelectObject(rightSectionDefault);
            }
        }
        // Runs even when the slot was already empty, so the selector position and empty button
        // stay in sync.
        MovePlaylistSelector();
    }

    /// <summary>
    /// SelectMovie starts the preview coroutine before setting clipPreviewIsPlaying, so the flag is
    /// never set while the handle is still null.
    /// </summary>
    private void PreviewCheck() {
        // The preview is stopped once its queued playback has finished while the flag is set.
        if(clipPreviewIsPlaying && queuedPlayIEnu == null) {
            // The path is usually already cleared by the preview coroutine's own cleanup, in which
            // case only the display is hidden.
            if(!string.IsNullOrEmpty(currentPreviewPath))
                _api.videoClipsManager.StopVideoClip(currentPreviewPath);
            movieDisplayImage.color = Color.clear;
            clipPreviewIsPlaying = false;
        }
    }

    /// <summary>
    /// Requires currentClipSelected to be a valid button index; it is -1 after BurnMovie.
    /// </summary>
    public void UpdateMovieSelectorIcon() {
        if(movieSelector != null) {
            movieSelector.anchoredPosition = clipPreviewButtons[currentClipSelected].GetComponent<RectTransform>().anchoredPosition;
        }
    }
    #endregion

    #region Burning to notebook/music box
    /// <summary>
    /// Consumes the selected clip: its button is disabled, the selection cleared, timeIncrease
    /// added to the displayed timer with a popup, and undo disabled.
    /// </summary>
    public void BurnMovie() {
        if(currentClipSelected>=0) {
            clipPreviewButtons[currentClipSelected].interactable = false;
            currentClipSelected = -1;

            #region Timer varies
            //Pseudo increase
            //get variables from text render of timer:
            string[] tempTimerString = timerDisplayText.text.Split(':');
            // Only the text changes here; progressData.countDownTimer is only read.
            float timerDisplayTimer;
            if(_api != null){
                timerDisplayTimer = _api.progressData.countDownTimer;
            } else {
                // Without the API the time is parsed back from the displayed text: "02:05:00"
                // gives 125 seconds.
                timerDisplayTimer = (int.Parse(tempTimerString[0]) * 60) + int.Parse(tempTimerString[1]) + (int.Parse(tempTimerString[2]) / 100);
            }
            timerDisplayTimer += timeIncrease;
            // Example: 125.5 plus 120 gives 245.5, shown as "04:05:50".
            int timerDisplayFrames = Mathf.FloorToInt((timerDisplayTimer - Mathf.Floor(timerDisplayTimer)) * 100);
            int timerDisplaySeconds = Mathf.FloorToInt(timerDisplayTimer % 60);
            int timerDisplayMinutes = Mathf.FloorToInt(timerDisplayTimer / 60);
            timerDisplayText.text = timerDisplayMinutes.ToString("00") + ":" + timerDisplaySeconds.ToString("00") + ":" + timerDisplayFrames.ToString("00");
            //Display pseudo up arrow
            timerPopup.text = Mathf.FloorToInt(timeIncrease / 60).ToString("00") + ":" + Mathf.FloorToInt(timeIncrease % 60).ToString("00") + ":" + Mathf.FloorToInt((timeIncrease - Mathf.Floor(timeIncrease)) * 100).ToString("00");
            // With timeIncrease at 120 the popup reads "02:00:00".
            timerPopup.color = popupPositiveColour;
            // A running popup is stopped so two animations don't fight over its position.
            if(timerPopupIEnu != null)
                StopCoroutine(timerPopupIEnu);
            timerPopupIEnu = _TimerPopupSlideUp();
            StartCoroutine(timerPopupIEnu);
            #endregion
            //Reset undo button
            undoButton.interactable = false;
            undoButton.image.sprite = undoSprite;
        }
    }

    /// <summary>
    /// Slides the popup along popupTravel by time elapsed since start, then resets its position and
    /// hides it.
    /// </summary>
    private IEnumerator _TimerPopupSlideUp() {
        float duration = popupTravel.keys[popupTravel.length - 1].time;
        float timer = masterTimer + duration;
        Vector2 originalPos = new Vector2(30f, 0f);
        timerPopup.rectTransform.anchoredPosition = originalPos;
        Vector2 tempV2 = originalPos;
        // Elapsed time is masterTimer + duration - timer; the loop ends once it exceeds duration.
        while(timer >= masterTimer) {
            tempV2.y = popupTravel.Evaluate(masterTimer + duration - timer);
            timerPopup.rectTransform.anchoredPosition = tempV2;
            yield return null;
        }
        timerPopup.rectTransform.anchoredPosition = originalPos;
        timerPopup.color = Color.clear;
        timerPopupIEnu = null;
    }

    /// <summary>
    /// Saves the playlist first, then leaves via the MovieEditor game state.
    /// </summary>
    public void CloseButtonClick() {
        PlaySound(doneSound);
        SaveMovie();
        StartCoroutine(_StartSaving());
    }

    /// <summary>
    /// Leaves without saving, via the MovieEditorBack game state, or hides directly when there is
    /// no API.
    /// </summary>
    public void BackButtonClick() {
        PlaySound(doneSound);
        if(_api != null){
            _api.localPlayer.StopInGameMenu(GameState.MovieEditorBack);
        }else{
            HideMovieEditor();
        }
    }

    /// <summary>
    /// Writes this session's slots into the shared movie save record in blocks of 5 entries per
    /// chapter; curLevel 5 gives offset 10, so slot i goes to entry 10 + i.
    /// </summary>
    public void SaveMovie() {
        if(_api != null) {
            int offset = Mathf.FloorToInt(_api.progressData.curLevel / 2) * 5;
            // The first save creates the record and names it with the localised story type and a
            // yyyyMMddHHmm timestamp.
            if(_api.progressData.currentMovieSave == null) {
                _api.progressData.currentMovieSave = new MovieSaveData();
                string tempText = string.Empty;
                // Story type here is read from saveWrapper.progressData.
                switch(_api.saveWrapper.progressData.curStoryType) {
                    case 0:
                    default:
                    tempText = "mystery";
                    break;

                    case 1:
                    tempText = "biography";
                    break;

                    case 2:
                    tempText = "documentary";
                    break;

                    case 3:
                    tempText = "family";
                    break;
                }
                tempText = _api.local.GetStringValue(tempText, tempText);
                _api.progressData.currentMovieSave.name = tempText + " " + DateTime.Now.ToString("yyyyMMddHHmm");
            }
            // Called before the arrays are written through offset indices.
            _api.progressData.currentMovieSave.MovieSaveDataCheck();
            // Empty slots leave the clip ID and type entries untouched, while transitions and cut
            // positions are written for every slot.
            for(int i = 0; i < moviePlaylist.Length; i++) {
                if(moviePlaylist[i] >= 0) {
                    _api.progressData.currentMovieSave.clipNumbers[offset + i] = recordings[moviePlaylist[i]].id;
                    _api.progressData.currentMovieSave.killableTypes[offset + i] = recordings[moviePlaylist[i]].type;
                }
                _api.progressData.currentMovieSave.transitions[offset + i] = transitionList[i];
                _api.progressData.currentMovieSave.cutPositions[offset + i] = cutPositionList[i];
            }
            _api.progressData.currentMovieSave.time = DateTime.Now;
            // At level 13 the finished record is appended to the saved movie list.
            if(_api.progressData.curLevel == 13) {
                _api.saveWrapper.movies.Add(_api.progressData.currentMovieSave);
            }
        }
    }
    #endregion

    #region Playback
    //Should be called every frame in the update, checks whether the next two clips in the queue are up to date, and that the old clips are properly putaway
    private void MovieQueueCalls() {
        // Current slot maps to its clip or the blank clip; the next slot likewise, or an empty
        // string past the end.
        string target = string.Empty;
        string next = string.Empty;
        //First get the paths that we're supposed to be using
        if(moviePlaylist[curMovieNumber] >= 0) {
            target = recordings[moviePlaylist[curMovieNumber]].resourcePath;
        } else {
            target = movieBlankPath;
        }
        if(curMovieNumber + 1 < moviePlaylist.Length) {
            if(moviePlaylist[curMovieNumber + 1] >= 0) {
                next = recordings[moviePlaylist[curMovieNumber + 1]].resourcePath;
            } else {
                next = movieBlankPath;
            }
        } else {
            next = string.Empty;
        }
        //Checks whether to clean up the old clips and to request new ones
        if(curRecordingOld != target) {
            // The outgoing current clip is kept when it is the new next clip.
            if(curRecordingOld != null && curRecordingOld != string.Empty && curRecordingOld != next) {
                CleanUpTarget(curRecordingOld);
            }
            curRecordingOld = target;
            _api.videoClipsManager.VideoClipRequest(curRecordingOld, false);
        }
        if(nextRecordingOld != next) {
            // Likewise the outgoing next clip is kept when it has just become current.
            if(nextRecordingOld != null && nextRecordingOld != string.Empty && nextRecordingOld != curRecordingOld) {
                CleanUpTarget(nextRecordingOld);
            }
            nextRecordingOld = next;
            if(nextRecordingOld != null && nextRecordingOld != string.Empty) {
                _api.videoClipsManager.VideoClipRequest(nextRecordingOld, false);
            }
        }
    }

    /// <summary>
    /// Advances the slot clock; when a non-CUT transition's window starts it prepares the back
    /// image and starts the fade-out, and at the clip's end it calls Next.
    /// </summary>
    private void TransitionCheck() {
        if(movieIsPlaying) {
            curMovieTimer += Time.deltaTime; //Increase timer as appropriate       
            float curDuration = 0f; //Get duration of current clip
            if(moviePlaylist[curMovieNumber] >= 0) {
                curDuration = recordings[moviePlaylist[curMovieNumber]].duration;
            } else {
                curDuration = _api.videoClipsManager.GetVideoDuration(movieBlankPath);
            }
            // Durations are capped at clipMaxLength; with duration 6 and transitionDuration 1, the
            // fade starts after 5 seconds and Next runs at 6.
            curDuration = Mathf.Min(_api.videoClipsManager.clipMaxLength, curDuration);
            // transitionIEnu being null keeps the fade from restarting every frame inside the
            // window.
            if(curDuration - curMovieTimer < _api.videoClipsManager.transitionDuration && transitionIEnu == null && transitionList[curMovieNumber] != MovieTransitions.CUT) {
                switch(transitionList[curMovieNumber]) {
                    case MovieTransitions.FADE_BLACK:
                    movieDisplayBack.texture = null;
                    // The front image fades out over a solid back colour.
                    movieDisplayBack.color = Color.black;
                    break;

                    case MovieTransitions.FADE_WHITE:
                    movieDisplayBack.texture = null;
                    movieDisplayBack.color = Color.white;
                    break;

                    case MovieTransitions.CROSSFADE:
                    //Set the instant cut target to the next current clip
                    string nextTarget = null;
                    // Skips empty slots to find the next filled one.
                    for(int i = curMovieNumber + 1; i < moviePlaylist.Length; i++) {
                        if(moviePlaylist[i] >= 0) {
                            nextTarget = recordings[moviePlaylist[i]].resourcePath;
                            break;
                        }
                    }
                    if(!string.IsNullOrEmpty(nextTarget)) {
                        // The clock keeps running, so the slot being crossfaded out still ends on
                        // time.
                        // curMovieNumber + 1 must exist; the crossfade reaches here only when a
                        // later filled slot exists, so this index is in range.
                        _api.videoClipsManager.PlayVideoWithTime(nextTarget, cutPositionList[curMovieNumber + 1], false);
                        // The outgoing frame moves to the back image and the incoming clip goes in
                        // front at alpha 0, ready to be crossfaded.
                        movieDisplayBack.texture = movieDisplayImage.texture;
                        movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(nextTarget);
                        movieDisplayBack.color = Color.white;
                        movieDisplayImage.color = new Color(255f, 255f, 255f, 0f);
                    } else {
                        movieDisplayBack.texture = null;
                        movieDisplayBack.color = Color.clear;
                    }
                    break;

                    default:
                    break;
                }
                // Started for every non-CUT type; the CUT path is excluded by the check above.
                transitionIEnu = _TransitionEffectFadeOut(transitionList[curMovieNumber]);
                StartCoroutine(transitionIEnu);
            }
            if(curDuration - curMovieTimer <= 0)
                Next();
        }
    }

    /// <summary>
    /// Picks the fade-out for a transition type; the nested coroutine clears transitionIEnu when it
    /// ends.
    /// </summary>
    private IEnumerator _TransitionEffectFadeOut(MovieTransitions transition) {
        if(transition == MovieTransitions.CROSSFADE) {
            yield return _TransitionEffectFadeOutReversing();
        } else if(transition == MovieTransitions.CUT) {
            yield return null;
            transitionIEnu = null;
        } else {
            yield return _TransitionEffectFadeOut();
        }
    }

    //Fades out over transitionDuration and reports done
    private IEnumerator _TransitionEffectFadeOut() {
        // Front alpha eases from 1 to 0 over transitionDuration; with 0.5 seconds, it is 0.5 after
        // 0.25 seconds.
        Color tempC = movieDisplayImage.color;
        float transitionSpeed = _api.videoClipsManager.transitionDuration;
        float timer = masterTimer + transitionSpeed;
        tempC.a = 1.0f;
        movieDisplayImage.color = tempC;
        while(timer >= masterTimer) {
            tempC.a = Mathf.SmoothStep(1.0f, 0.0f, (masterTimer + transitionSpeed - timer) / transitionSpeed);
            movieDisplayImage.color = tempC;
            yield return null;
        }
        tempC.a = 0.0f;
        movieDisplayImage.color = tempC;
        transitionIEnu = null;
    }

    //Variant of fade out that reverses the visibility of the backing image (used only for crossfades)
    private IEnumerator _TransitionEffectFadeOutReversing() {
        // Back alpha eases from its current value to 0 while the front gets the complementary
        // alpha, so the incoming clip replaces the outgoing frame.
        Color tempC = movieDisplayBack.color;
        Color tempCb = movieDisplayImage.color;
        float transitionSpeed = _api.videoClipsManager.transitionDuration;
        float timer = masterTimer + transitionSpeed;
        float initialAlpha = movieDisplayBack.color.a;
        while(timer >= masterTimer) {
            tempC.a = Mathf.SmoothStep(initialAlpha, 0.0f, (masterTimer + transitionSpeed - timer) / transitionSpeed);
            movieDisplayBack.color = tempC;
            tempCb.a = 1 - tempC.a;
            movieDisplayImage.color = tempCb;
            yield return null;
        }
        // Ends with the front fully visible and the back hidden.
        tempC.a = 1.0f;
        movieDisplayImage.color = tempC;
        tempCb.a = 0.0f;
        movieDisplayBack.color = tempCb;
        transitionIEnu = null;
    }

    /// <summary>
    /// Next and Previous call this right after switching slots: CUT and CROSSFADE show the new clip
    /// at once with the back cleared, and fades ease the front in over the colour TransitionCheck
    /// set.
    /// </summary>
    private IEnumerator _TransitionEffectFadeIn(MovieTransitions transition) {
        if(transition == MovieTransitions.CROSSFADE) {
            movieDisplayBack.texture = null;
            movieDisplayBack.color = Color.clear;
            movieDisplayImage.color = Color.white;
            yield return null;
            transitionIEnu = null;
        } else if(transition == MovieTransitions.CUT) {
            movieDisplayBack.texture = null;
            movieDisplayBack.color = Color.clear;
            movieDisplayImage.color = Color.white;
            yield return null;
            transitionIEnu = null;
        } else {
            yield return _TransitionEffectFadeIn();
        }
    }

    /// <summary>
    /// Eases the front from 0 to 1 while the back goes from 1 to 0, ending with only the front
    /// visible.
    /// </summary>
    private IEnumerator _TransitionEffectFadeInReversing() {
        Color tempC = movieDisplayImage.color;
        Color tempCb = movieDisplayBack.color;
        float transitionSpeed = _api.videoClipsManager.transitionDuration;
        float timer = masterTimer + transitionSpeed;
        tempC.a = 0.0f;
        movieDisplayImage.color = tempC;
        tempCb.a = 1.0f;
        movieDisplayBack.color = tempCb;
        while(timer >= masterTimer) {
            tempC.a = Mathf.SmoothStep(0.0f, 1.0f, (masterTimer + transitionSpeed - timer) / transitionSpeed);
            movieDisplayImage.color = tempC;
            tempCb.a = 1 - tempC.a;
            movieDisplayBack.color = tempCb;
            yield return null;
        }
        tempC.a = 1.0f;
        movieDisplayImage.color = tempC;
        tempCb.a = 0.0f;
        movieDisplayBack.color = tempCb;
        transitionIEnu = null;
    }

    /// <summary>
    /// Front alpha eases from 0 to 1 over transitionDuration, revealing the new clip over the fade
    /// colour.
    /// </summary>
    private IEnumerator _TransitionEffectFadeIn() {
        Color tempC = movieDisplayImage.color;
        float transitionSpeed = _api.videoClipsManager.transitionDuration;
        float timer = masterTimer + transitionSpeed;
        tempC.a = 0.0f;
        movieDisplayImage.color = tempC;
        while(timer >= masterTimer) {
            tempC.a = Mathf.SmoothStep(0.0f, 1.0f, (masterTimer + transitionSpeed - timer) / transitionSpeed);
            movieDisplayImage.color = tempC;
            yield return null;
        }
        tempC.a = 1.0f;
        movieDisplayImage.color = tempC;
        transitionIEnu = null;
    }

    //Loads the target clip, waits, then plays the video
    private void PlayTargetClip(Recording rec) {
        // A pending preview is cancelled and its clip released so only one preview owns
        // currentPreviewPath.
        if(queuedPlayIEnu != null) {
            CleanUpTarget(currentPreviewPath);
            StopCoroutine(queuedPlayIEnu);
        }
        queuedPlayIEnu = _PlayTargetClip(rec);
        StartCoroutine(queuedPlayIEnu);
    }

    /// <summary>
    /// Requests the clip, allows 0.5 seconds before showing and playing it, keeps it at least 4
    /// seconds, then waits until it stops before releasing it and clearing the handle PreviewCheck
    /// watches.
    /// </summary>
    private IEnumerator _PlayTargetClip(Recording rec) {
        yield return new WaitForEndOfFrame();
        currentPreviewPath = rec.resourcePath;
        _api.videoClipsManager.VideoClipRequest(currentPreviewPath, false);
        yield return new WaitForSeconds(0.5f);
        movieDisplayImage.color = Color.white;
        _api.videoClipsManager.PlayVideoClip(currentPreviewPath, false);
        movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(currentPreviewPath);
        yield return new WaitForSeconds(4.0f);
        while(_api.videoClipsManager.IsPlaying(currentPreviewPath)) {
            yield return new WaitForEndOfFrame();
        }
        if(currentPreviewPath != string.Empty) {
            CleanUpTarget(currentPreviewPath);
        }
        queuedPlayIEnu = null;
    }

    //Clean up the target videoclip and clear the preview path
    private void CleanUpTarget(string selectedPath) {
        // Clears currentPreviewPath whichever path is released, including playlist clips released
        // by MovieQueueCalls and Stop.
        _api.videoClipsManager.CleanUp(selectedPath);
        currentPreviewPath = string.Empty;
    }

    /// <summary>
    /// Toggles playlist playback. Resuming restarts the current slot from its cut position because
    /// the slot clock is reset.
    /// </summary>
    public void Play() {
        PlaySound(selectSound);
        // Does nothing until the current slot's requested clip is ready; the select sound has
        // already played.
        if(curRecordingOld != null && curRecordingOld != string.Empty && !_api.videoClipsManager.IsReady(curRecordingOld))
            return;
        if(clipPreviewIsPlaying) {
            _api.videoClipsManager.StopVideoClip(currentPreviewPath);
            movieDisplayImage.color = Color.clear;
            clipPreviewIsPlaying = false;
        }
        if(!movieIsPlaying) {
            // After Stop the path is empty, so playback starts at slot 0 with its clip or the
            // blank clip.
            if(curRecPath == string.Empty) {
                FindNextClip();
                if(moviePlaylist[curMovieNumber] >= 0) {
                    curRecPath = recordings[moviePlaylist[curMovieNumber]].resourcePath;
                    movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(curRecPath);
                    movieDisplayImage.color = Color.white;
                } else {
                    curRecPath = movieBlankPath;
                    movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(curRecPath);
                    movieDisplayImage.color = Color.white;
                }
            }
            if(curRecPath != null && curRecPath != string.Empty) {
                curMovieTimer = 0.0f;
                _api.videoClipsManager.PlayVideoWithTime(curRecPath, cutPositionList[curMovieNumber], false);
                movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(curRecPath);
                movieIsPlaying = true;
                playButton.sprite = pauseSprite;
            }
        } else {
            _api.videoClipsManager.PauseVideoClip(curRecPath);
            movieIsPlaying = false;
            playButton.sprite = playSprite;
        }
    }

    /// <summary>
    /// Steps back at least one slot, skipping empty slots but stopping at slot 0; with [A, -1, B]
    /// and slot 2 it lands on slot 0.
    /// </summary>
    private void FindPreviousClip() {
        curMovieNumber--;
        while(curMovieNumber > 0) {
            if(moviePlaylist[curMovieNumber] >= 0)
                break;
            curMovieNumber--;
        }
        if(curMovieNumber < 0)
            curMovieNumber = 0;
    }

    /// <summary>
    /// Does not skip empty slots, since those play the blank clip.
    /// </summary>
    private void FindNextClip() {
        if(string.IsNullOrEmpty(curRecPath)) {
            curMovieNumber = 0;
            return;
        }
        curMovieNumber++;
    }

    /// <summary>
    /// Moves to the previous filled slot and fades in with the transition that leads into it, found
    /// by stepping back once more.
    /// </summary>
    public void Previous() {
        PlaySound(selectSound);
        if(curMovieNumber > 0) {
            _api.videoClipsManager.StopVideoClip(curRecPath);
            FindPreviousClip();
            // Example: at slot 3 with all slots filled, transTarget becomes 2, a second step lands
            // on 1, and transitionList[1] is used before returning to slot 2.
            int transTarget = curMovieNumber;
            FindPreviousClip();
            MovieTransitions switchTransition = MovieTransitions.CUT;
            // When the target is slot 0 the second step stays at 0, so CUT is used.
            if(curMovieNumber < transTarget) {
                switchTransition = transitionList[curMovieNumber];
            }
            curMovieNumber = transTarget;
            if(moviePlaylist[curMovieNumber] >= 0) {
                curRecPath = recordings[moviePlaylist[curMovieNumber]].resourcePath;
                movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(curRecPath);
                if(movieIsPlaying) {
                    curMovieTimer = 0.0f;
                    _api.videoClipsManager.PlayVideoWithTime(curRecPath, cutPositionList[curMovieNumber], false);
                    if(curMovieNumber > 0) {
                        if(transitionIEnu != null) {
                            StopCoroutine(transitionIEnu);
                        }
                        transitionIEnu = _TransitionEffectFadeIn(switchTransition);
                        StartCoroutine(transitionIEnu);
                    } else {
                        movieDisplayBack.texture = null;
                        movieDisplayBack.color = Color.clear;
                        movieDisplayImage.color = Color.white;
                    }
                }
            } else {
                // The target can only be empty at slot 0, since FindPreviousClip stops on filled
                // slots; playback then stops.
                Stop();
            }
        } else {
            // Already at slot 0, the current clip restarts from its cut position if playing.
            if(curRecPath != null && curRecPath != string.Empty) {
                _api.videoClipsManager.StopVideoClip(curRecPath);
                if(movieIsPlaying) {
                    curMovieTimer = 0.0f;
                    _api.videoClipsManager.PlayVideoWithTime(curRecPath, cutPositionList[curMovieNumber], false);
                    if(transitionIEnu != null) {
                        StopCoroutine(transitionIEnu);
                        transitionIEnu = null;
                    }
                    movieDisplayBack.texture = null;
                    movieDisplayBack.color = Color.clear;
                    movieDisplayImage.color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Slots 0 to 3 advance; from slot 4 on, playback stops.
    /// </summary>
    public void Next() {
        if(curMovieNumber < 4) {
            if(curRecPath != null && curRecPath != string.Empty) {
                _api.videoClipsManager.StopVideoClip(curRecPath);
            }
            // Read before moving, since the transition belongs to the slot being left.
            MovieTransitions currentTransition = transitionList[curMovieNumber];
            FindNextClip();
            if(moviePlaylist[curMovieNumber] >= 0) {
                curRecPath = recordings[moviePlaylist[curMovieNumber]].resourcePath;
                movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(curRecPath);
            } else {
                movieDisplayImage.texture = _api.videoClipsManager.GetVideoTexture(movieBlankPath);
                curRecPath = movieBlankPath;
            }
            if(movieIsPlaying) {
                curMovieTimer = 0.0f;
                _api.videoClipsManager.PlayVideoWithTime(curRecPath, cutPositionList[curMovieNumber], false);
                if(transitionIEnu != null) {
                    StopCoroutine(transitionIEnu);
                }
                transitionIEnu = _TransitionEffectFadeIn(currentTransition);
                StartCoroutine(transitionIEnu);
            }
        } else {
            //End of clip
            Stop();
        }
    }

    /// <summary>
    /// Stops the clip, cancels any transition, clears both displays, returns to slot 0 and releases
    /// the queued clips; the empty curRecPath makes the next Play start from the beginning.
    /// </summary>
    public void Stop() {
        if(curRecPath != null && curRecPath != string.Empty) {
            _api.videoClipsManager.StopVideoClip(curRecPath);
        }
            if(transitionIEnu != null) {
            StopCoroutine(transitionIEnu);
            transitionIEnu = null;
        }
        curRecPath = string.Empty;
        movieDisplayImage.texture = null;
        movieDisplayImage.color = Color.clear;
        movieDisplayBack.texture = null;
        movieDisplayBack.color = Color.clear;
        curMovieNumber = 0;
        movieIsPlaying = false;
        playButton.sprite = playSprite;
        if(curRecordingOld != null && curRecordingOld != string.Empty) {
            CleanUpTarget(curRecordingOld);
            curRecordingOld = string.Empty;
        }
        if(nextRecordingOld != null && nextRecordingOld != string.Empty) {
            CleanUpTarget(nextRecordingOld);
            nextRecordingOld = string.Empty;
        }
        PlaySound(selectSound);
    }

    /// <summary>
    /// Replays the recorded slot state: a previously held clip is reinserted, an empty slot is
    /// emptied again. Those calls record the state they replace, so a second Undo redoes; inserting
    /// clip 2 into empty slot 1 then undoing twice restores clip 2.
    /// </summary>
    public void Undo() {
        MoviePlaylistButtonPressed(previousPlaylistPos);
        if(previousFocus >= 0) {
            // SelectMovie also stops playlist playback and starts a preview of the restored clip.
            SelectMovie(previousFocus);
            ClipPreviewButtonSelect();
        } else {
            EmptyAtCurrentPlaylistPos();
        }
        if(undoButton.image.sprite == undoSprite)
            undoButton.image.sprite = redoSprite;
        else
            undoButton.image.sprite = undoSprite;
        PlaySound(undoSound);
    }

    /// <summary>
    /// Cycles the slot's transition CUT, FADE_BLACK, FADE_WHITE, CROSSFADE, then back to CUT, and
    /// updates its label the same way Reset does.
    /// </summary>
    public void TransitionButtonClick(int target) {
        switch(transitionList[target]) {
            case MovieTransitions.CUT:
            transitionList[target] = MovieTransitions.FADE_BLACK;
            break;

            case MovieTransitions.FADE_BLACK:
            transitionList[target] = MovieTransitions.FADE_WHITE;
            break;

            case MovieTransitions.FADE_WHITE:
            transitionList[target] = MovieTransitions.CROSSFADE;
            break;

            case MovieTransitions.CROSSFADE:
            transitionList[target] = MovieTransitions.CUT;
            break;

            default:
            break;
        }
        string tempC = null;
        for(int i = 0; i < transitionStrings.Length; i++) {
            if(transitionStrings[i].type == transitionList[target]) {
                if(_api != null)
                    tempC = _api.local.GetStringValue(transitionStrings[i].localID, string.Empty);
                if(tempC == null)
                    tempC = transitionStrings[i].defaultValue;
            }
        }
        transitionText[target].text = tempC;
        PlaySound(selectSound);
    }

    /// <summary>
    /// The UI control does the cycling; its curPos is cast to the cut position used at playback.
    /// </summary>
    public void CutPositionButtonClick(int target) {
        if(target >= 0 && target < cutPosUI.Length) {
            cutPosUI[target].Increment();
            cutPositionList[target] = (MovieCutPositions)cutPosUI[target].curPos;
        }
    }
    #endregion

    /// <summary>
    /// One AudioSource is shared, so a new sound cuts off the one playing.
    /// </summary>
    private void PlaySound(AudioClip target) {
        if(movieEditorSound != null) {
            movieEditorSound.Stop();
            movieEditorSound.clip = target;
            movieEditorSound.Play();
        }
    }

    /// <summary>
    /// The saving panel starts hidden and blocks no input.
    /// </summary>
    private void SetupSavingSection() {
        if(savingSection != null) {
            savingSection.alpha = 0.0f;
            savingSection.interactable = false;
            savingSection.blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Leaves through the MovieEditor game state, or hides directly without an API; the coroutine
    /// ends at once.
    /// </summary>
    private IEnumerator _StartSaving() {
        if(_api != null){
            _api.localPlayer.StopInGameMenu(GameState.MovieEditor);
        } else {
            HideMovieEditor();
        }
        yield break;
    }
}

/*
 * Drives the in-game clue journal. For the level being viewed, it builds a board of answer slots,
 * one per clue entry, and a left-hand list of collected clues that the player moves onto the board
 * by button, controller or drag and drop. SetupProfiler rebuilds all of this from the shared
 * DollhouseAPI data when the profiler opens and whenever the viewed chapter changes. The click,
 * drag and reset handlers then edit each CollectedClue's placementID together with the targetClue
 * of the board options. EvaluateJournal runs a timed overlay, scores the placements into
 * levelProgress and locks the board on success, while hint pages, continue screens, a demo stop
 * and level 0 tutorial objectives are each switched through CanvasGroup alpha, interactable and
 * blocksRaycasts.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using EventSys = UnityEngine.EventSystems.EventSystem;

using Dollhouse;
using Dollhouse.Mapgen;
using TMPro;

public class ProfilerUIController : MonoBehaviour {
	#region Variables
	private DollhouseAPI _api;
	[SerializeField] private CanvasGroup profilerCanvas;
	[SerializeField] private Text versionNumber;
	[SerializeField] private Button backSelectable;
	[SerializeField] private Button closeSelectable;
	[SerializeField] private Button cheatButton;
	[SerializeField] private Button resetButton;
	[SerializeField] private string levelLocalID;
	[SerializeField] private string discoveredLocalID;
	[SerializeField] private ProfilerButtonController profilerClueOptions;
	[SerializeField] private Text currentLevelTitleText;
	[SerializeField] private RectTransform profilerClueDrawboard;
	[SerializeField] private Text profilerLevelNumber;
	[SerializeField] private Text profilerCluesDiscovered;
	[SerializeField] private Button[] cluesAvailableButton;
	[SerializeField] private Text[] cluesAvailableText;
	[SerializeField] private CanvasGroup[] cluesBackText;
	[SerializeField] private Image[] cluesAvailableIcon;
	[SerializeField] private Button checkCluesButton;
	[SerializeField] private RectTransform dragDropContainer;
	[SerializeField] private RectTransform dragDropOverlay;
	[SerializeField] private Image dragDropBack;
	[SerializeField] private Text dragDropText;
	private Camera uiCam;
	[SerializeField] private Color selectedColour;
	[SerializeField] private Color defaultColour;
	[SerializeField] private Color usedColour;
	/// <summary>
	/// Try limits per token tier; an earlier tier pays more tokens, as worked out in
	/// EvaluateCalculation.
	/// </summary>
	[SerializeField] private int[] tokenRewardTier;
	/// <summary>
	/// Chapter index being viewed; it equals progressData.curLevel for the live level,
	/// Next/Previous step it by two, and the shown level number is chapter / 2 + 1.
	/// </summary>
	private int currentProfileChapter;
	/// <summary>
	/// Board options instantiated from profilerClueOptions, one per clue entry and indexed by entry
	/// index, so placementID values and unused indexes address this list directly; ProfilerCleanup
	/// destroys them.
	/// </summary>
	private List<ProfilerButtonController> profilerDrawingBoardOptions;

	[SerializeField] private Button previousLevelButton;
	[SerializeField] private Button nextLevelButton;
	[SerializeField] private Text interactButtonText;
	[SerializeField] private CanvasGroup currentIndicator;

	[SerializeField] private Text normalProfilerContinueText;
	[SerializeField] private Text detectiveRoomContinueText;
	[SerializeField] private Text tokenRewardText;

	/// <summary>
	/// Index of the left-hand clue slot picked for placement, which is also the index into
	/// cluesCollected; -1 means none is picked.
	/// </summary>
	private int profilerButtonSelected = -1;
	/// <summary>
	/// Left slot index being dragged, or -1 when no drag is active; OnPointerEnter ignores hovering
	/// while it is set.
	/// </summary>
	private int dragTarget = -1;
	/// <summary>
	/// Board index a drag landed on, set by ProfilerOnRightClick after a placement so that
	/// OnLineEndDrag can tell a landed drop from a missed one.
	/// </summary>
	private int dragDropTarget = -1;

	private KillableCharType killTarget;
	private CharacterClues clues;
	/// <summary>
	/// Clues shown in the left list for the viewed chapter, in shuffled order; position i matches
	/// left slot i, and each item's placementID is the board index it sits on or -1.
	/// </summary>
	private List<CollectedClue> cluesCollected;
	/// <summary>
	/// Holds the live level's cluesCollected while another chapter is viewed, so placements not yet
	/// evaluated come back on return; ShowProfiler clears it.
	/// </summary>
	private List<CollectedClue> storedClues;
	/// <summary>
	/// Clue entry indices left out of the journal for this chapter; they count toward the total but
	/// are shown filled in and disabled.
	/// </summary>
	private List<int> unused;
	/// <summary>
	/// Entry indices already answered in levelProgress.collectedClues; clues placed on these slots
	/// are locked against removal and reset.
	/// </summary>
	private List<int> collectedAnswers;
	/// <summary>
	/// Chapter arrow to reselect after a chapter switch when no left slot is usable.
	/// </summary>
	private Selectable nextPrevSelect;

	[Header("Evaluation Section")]
	[SerializeField] private Text incompleteText;
	[SerializeField] private Text completeText;
	[SerializeField] private Text correctText;
	[SerializeField] private Image correctIcon;
	[SerializeField] private Text incorrectText;
	[SerializeField] private Image incorrectIcon;
	[SerializeField] private Text attemptText;
	[SerializeField] private Image attemptIcon;
	[SerializeField] private CanvasGroup evaluationOverlay;
	[SerializeField] private Image evaluationLoadingIcon;
	[SerializeField] private Text evaluationLoadText;
	[SerializeField] private Text evaluationFailText;
	[SerializeField] private Text evaluationIncompleteText;
	[SerializeField] private Text evaluationCompleteText;
	[SerializeField] private Text evaluationExpText;
	[SerializeField] private Text instructionText;
	[SerializeField] private Image finishedStamp;
	[SerializeField] private Button speedUpButton;
	[SerializeField] private int expPerTier = 50;

	[Header("Continue Screen Variables")]
	[SerializeField] private CanvasGroup continueSection;
	[SerializeField] private Selectable continueDefaultSelect;
	[SerializeField] private CanvasGroup continueDoneSection;
	[SerializeField] private Selectable continueDoneDefaultSelect;
	/// <summary>
	/// Selection saved when a continue screen opens, restored when it hides.
	/// </summary>
	private Selectable previousSelectable;

	[Header("Audio Variables")]
	public AudioSource profilerSoundSource;
	[SerializeField] private AudioClip audioAccept;
	[SerializeField] private AudioClip audioDeny;
	[SerializeField] private AudioClip audioTab;
	[SerializeField] private AudioClip audioReset;
	[SerializeField] private AudioClip audioCheck;
	[SerializeField] private AudioClip audioBack;
	[SerializeField] private AudioClip audioSuccess;
	[SerializeField] private AudioClip audioFail;

	[Header("Hint Variables")]
	[SerializeField] private CanvasGroup hintSection;
	[SerializeField] private Image hintGradient;
	[SerializeField] private string hintGradientSpritePath;
	[SerializeField] private Image[] hintSplashes;
	[SerializeField] private string[] hintSpritesPaths;
	[SerializeField] private CanvasGroup[] hintPages;
	[SerializeField] private Button hintPrevButton;
	[SerializeField] private Button hintNextButton;
	private int curHintPage = 0;
	private GameObject hintPrevSelected;
	/// <summary>
	/// Coroutine handles are kept so a restart can stop the running one; the hint toggle is refused
	/// while hintFadeIEnu is non-null.
	/// </summary>
	private IEnumerator hintFadeIEnu = null;
	private IEnumerator hintAsyncLoadIEnu = null;

	[Header("Demo Variables")]
	[SerializeField] private CanvasGroup demoSection;
	[SerializeField] private Image demoSplashImage;
	[SerializeField] private string demoSplashPath;
	[SerializeField] private Button demoContinueButton;

	[Header("Tutorial Objective Variables")]
	[SerializeField] private GameObject tutorialObjectiveWrapper;
	[SerializeField] private Image tutorialObjectiveDoneCheck;
	[SerializeField] private Text tutorialObjectiveText;
	[SerializeField] private string[] tutorialObjectives;
	private int curTutorialObjective;
	private const float OBJECTIVE_FADE_SPEED = 0.5f;
	private IEnumerator tutorialObjectiveIEnu = null;

	/// <summary>
	/// Multiplier on the evaluation loading bar: 1 normally, 2 after the speed-up button.
	/// </summary>
	private float evaluationSpeed = 1f;
	#endregion

	/// <summary>
	/// Runs as a coroutine so the clue split happens at the end of the first frame instead of
	/// inside Start itself.
	/// </summary>
	private IEnumerator Start() {
		_api = Singleton<DollhouseAPI>.Instance;
		yield return new WaitForEndOfFrame();

		_api.cluesChopper.DivideAllClues();

		if (versionNumber != null) {
			versionNumber.text = "v." + _api.version;
		}
	}

	void Update() {
		// Input is polled only while the canvas is fully shown, so a hidden or fading profiler
		// ignores controller buttons.
		if (profilerCanvas != null && profilerCanvas.alpha == 1f) {
			ControllerCheck();
		}
	}

	#region Profiler UI
	public void ShowProfiler() {
		gameObject.SetActive(true);
		profilerCanvas.alpha = 1f;
		profilerCanvas.interactable = true;
		profilerCanvas.blocksRaycasts = true;

		// Opening always starts on the live level, and clearing storedClues makes its placements
		// rebuild from levelProgress rather than from a list kept from an earlier viewing.
		currentProfileChapter = _api.progressData.curLevel;
		storedClues = null;
		nextPrevSelect = null;

		if (continueSection != null) {
			continueSection.alpha = 0f;
			continueSection.interactable = false;
			continueSection.blocksRaycasts = false;
		}
		if (continueDoneSection != null) {
			continueDoneSection.alpha = 0f;
			continueDoneSection.interactable = false;
			continueDoneSection.blocksRaycasts = false;
		}

		// The normal continue label shows up to level 12 once cutscenes are done; in every other
		// case the detective room label shows.
		bool showToNormal = _api.progressData.curLevel <= 12 && _api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes);
		if (normalProfilerContinueText != null) {
			normalProfilerContinueText.gameObject.SetActive(showToNormal);
		}
		if (detectiveRoomContinueText != null) {
			detectiveRoomContinueText.gameObject.SetActive(!showToNormal);
		}

		SetupProfiler();
		SetupHintSection();
		SetupDemoSection();
		SetupTutorialObjectives();

		// PlayerPrefs persists between sessions, so the hint pages open on their own only the
		// first time the profiler is ever shown.
		if (PlayerPrefs.GetInt("ProfilerHints", 0) == 0) {
			PlayerPrefs.SetInt("ProfilerHints", 1);
			StartCoroutine(_DelayedShowHint());
		}
	}

	public void HideProfiler() {
		profilerCanvas.alpha = 0f;
		profilerCanvas.interactable = false;
		profilerCanvas.blocksRaycasts = false;

		CleanupHintSection();
		ProfilerCleanup();
		gameObject.SetActive(false);
	}

	void SelectObject(Selectable target) {
		if (target != null) {
			StartCoroutine(_SelectObject(target));
		}
	}

	/// <summary>
	/// The selection is cleared first because the event system ignores a request to select the
	/// object already selected. Waiting to the end of the frame then lets Select raise the select
	/// events again, for example to refresh the interact label.
	/// </summary>
	IEnumerator _SelectObject(Selectable target) {
		EventSys.current.SetSelectedGameObject(null);
		yield return new WaitForEndOfFrame();

		target.Select();
	}

	public void SelectOnHover(UnityEngine.EventSystems.BaseEventData input) {
		var pointerData = (UnityEngine.EventSystems.PointerEventData)input;
		var target = pointerData.pointerEnter.GetComponent<Button>();

		if (target != null) {
			SelectObject(target);
		}
	}

	void ControllerCheck() {
		// All input is ignored while the evaluation overlay is visible, so nothing can change the
		// board mid-evaluation.
		if (evaluationOverlay.alpha == 0f)
		{
			// Cancel first closes the hint pages. Otherwise it toggles the continue screen when
			// one exists, and only without one does it leave through the back action.
			if (_api.playerActions.Cancel.WasReleased) {
				if (hintSection != null && hintSection.alpha > 0f) {
					HideHintSection();
				}
				else if (continueSection != null) {
					if (continueSection.alpha == 0f) {
						ShowContinueScreen();
					}
					else {
						HideContinueScreen();
					}
				}
				else {
					BackButtonClick();
				}
			}

			if (hintSection != null && hintSection.alpha > 0f) {
				if (_api.playerActions.UIL1.WasReleased) {
					PreviousHintPage();
				}
				if (_api.playerActions.UIR1.WasReleased) {
					NextHintPage();
				}
			}
			else {
				// L1 and R1 page through the hints while they are open and switch chapters
				// otherwise, obeying the on-screen arrows' interactable state.
				if (_api.playerActions.UIL1.WasReleased && previousLevelButton.interactable) {
					PreviousLevelButtonClick();
				}
				if (_api.playerActions.UIR1.WasReleased && nextLevelButton.interactable) {
					NextLevelButtonClick();
				}

				// The third action button finishes the journal. Once the close button is showing,
				// it opens the continue-done screen when present or closes the profiler; before
				// that, it runs the evaluation through the check button.
				if (_api.playerActions.UIAction3.WasReleased) {
					if (closeSelectable.gameObject.activeInHierarchy && closeSelectable.interactable) {
						if (continueDoneSection != null) {
							ShowContinueDoneScreen();
						}
						else {
							CloseButtonClick();
						}
					}
					else if (checkCluesButton.gameObject.activeInHierarchy && checkCluesButton.interactable) {
						EvaluateJournal();
					}
				}

				if (_api.playerActions.UIAction4.WasReleased && resetButton.interactable) {
					ResetButtonClick();
				}
			}

			// The hint toggle is blocked while the continue screen or the evaluation overlay
			// covers the profiler.
			if (continueSection == null || continueSection.alpha <= 0f) {
				if (evaluationOverlay == null || evaluationOverlay.alpha <= 0f) {
					if (_api.playerActions.UIR3.WasReleased) {
						ToggleHintSection();
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole journal for currentProfileChapter. It picks the target and clue set,
	/// works out which entries are unused and which are pre-answered, and builds or reuses
	/// cluesCollected. It then fills the left slots, instantiates the board, and sets focus, tokens
	/// and the evaluation buttons. Called on open and after every chapter switch; ProfilerCleanup
	/// runs first so the old board options are destroyed.
	/// </summary>
	public void SetupProfiler() {
		if (_api != null) {
			ProfilerCleanup();

			if (previousLevelButton != null) {
				previousLevelButton.interactable = true;
			}
			if (nextLevelButton != null) {
				nextLevelButton.interactable = true;
			}

			if (currentIndicator != null) {
				if (currentProfileChapter == _api.progressData.curLevel) {
					currentIndicator.alpha = 1f;
				}
				else {
					currentIndicator.alpha = 0f;
				}
			}

			if (cheatButton != null) {
				// Navigation is set to None while the cheat button is disabled, so controller
				// navigation skips it.
				var targetNavigation = cheatButton.navigation;

				if (_api.gameManager.t_debug.enableCheats) {
					cheatButton.interactable = true;
					targetNavigation.mode = Navigation.Mode.Automatic;
					cheatButton.navigation = targetNavigation;
				}
				else {
					cheatButton.interactable = false;
					targetNavigation.mode = Navigation.Mode.None;
					cheatButton.navigation = targetNavigation;
				}
			}

			unused = null;

			List<CollectedClue> origCollectedClues = null;
			string specialCharactersTitle = string.Empty;
			// Live chapter: the level's target, collected answers and unused list are used, and
			// cluesCollected resumes from storedClues when a list was saved.
			if (currentProfileChapter == _api.progressData.curLevel) {
				killTarget = _api.levelProgress.pursuerPersona;
				clues = _api.charactersData.GetClues(killTarget, true);

				origCollectedClues = _api.levelProgress.collectedClues;

				unused = _api.levelProgress.unusedClueIndexes;
				cluesCollected = storedClues;
			}
			else {
				// Past chapter: every entry is marked unused, so no clues are collected, the left
				// list is empty and the board shows all entries read-only. When no completed
				// record exists for the index, the live target is used instead.
				cluesCollected = null;

				if (currentProfileChapter >= 0 && currentProfileChapter < _api.progressData.completedLevels.Count) {
					killTarget = _api.progressData.completedLevels[currentProfileChapter].pursuerPersona;
				}
				else {
					killTarget = _api.levelProgress.pursuerPersona;
				}

				origCollectedClues = new List<CollectedClue>();

				clues = _api.charactersData.GetClues(killTarget, true);
				unused = new List<int>();

				for (int i = 0; i < clues.entries.Count; i++) {
					unused.Add(i);
				}
			}

			bool specialCharacter = false;
			// Chapters from 15 on show either the epilogue clue set, when the end movie was
			// burned, or the target's clues, with every entry unused; the title string here is a
			// localisation key.
			if (currentProfileChapter >= 15) {
				if (_api.progressData.burnedEndMovie) {
					specialCharactersTitle = "movierevera";
					clues = _api.charactersData.epilogueBurnedClues;
				}
				else {
					clues = _api.charactersData.GetClues(killTarget, true);
				}

				origCollectedClues = new List<CollectedClue>();

				unused = new List<int>();

				for (int i = 0; i < clues.entries.Count; i++) {
					unused.Add(i);
				}
			}
			else if (_api.gameManager.inCutscene && _api.progressData.curLevel == 12 && currentProfileChapter == _api.progressData.curLevel) {
				specialCharacter = true;
				specialCharactersTitle = "CR1";
				clues = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.FalseAwakening).clues;

				unused = new List<int>();

				for (int i = 0; i < clues.entries.Count; i++) {
					unused.Add(i);
				}
			}
			else if (currentProfileChapter >= 0 && currentProfileChapter < _api.levelSettings.Count && _api.levelSettings[currentProfileChapter].mapgenSettings.type == MapThemeType.Hoosegow) {
				specialCharactersTitle = "moviemarie";
				clues = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison).clues;

				origCollectedClues = new List<CollectedClue>();
			}

			if (unused == null) {
				unused = new List<int>();
			}

			// Each stored answer index counts positions among the entries that are not unused, in
			// ascending order, and is mapped back to an entry index. Example: 5 entries with
			// unused {1, 3} give [0, 2, 4], so stored index 1 becomes entry 2, and a stored index
			// of 3 or more is dropped.
			collectedAnswers = new List<int>();
			if (origCollectedClues != null) {
				var origAnswerIndexes = new List<int>();
				for (int i = 0; i < origCollectedClues.Count; i++) {
					origAnswerIndexes.Add(origCollectedClues[i].index);
				}

				var cleanedClueIndexes = new List<int>();
				for (int i = 0; i < clues.entries.Count; i++) {
					if (!unused.Contains(i)) {
						cleanedClueIndexes.Add(i);
					}
				}
				cleanedClueIndexes.Sort();

				for (int i = 0; i < origAnswerIndexes.Count; i++) {
					if (origAnswerIndexes[i] < cleanedClueIndexes.Count) {
						collectedAnswers.Add(cleanedClueIndexes[origAnswerIndexes[i]]);
					}
				}
			}

			// Built fresh only when nothing was stored: one CollectedClue per entry that is not
			// unused, carrying its entry index, with pre-answered clues already placed on their
			// correct slot.
			if (cluesCollected == null) {
				cluesCollected = new List<CollectedClue>();
				for (int i = 0; i < clues.entries.Count; i++) {
					if (!unused.Contains(i)) {
						var collectedClue = new CollectedClue(clues.entries[i], killTarget, i);
						cluesCollected.Add(collectedClue);

						if (collectedAnswers.Contains(i)) {
							collectedClue.placementID = collectedClue.index;
						}
					}
				}

				// Reseeding with the map seed makes the shuffle repeat identically each time this
				// level's journal is rebuilt; it reseeds Unity's shared random generator. Each of
				// the 2 × Count passes moves a random clue to the end of the list.
				UnityEngine.Random.InitState(_api.mapgen.Settings.seed);
				for (int i = 0; i < cluesCollected.Count * 2; i++) {
					int id = UnityEngine.Random.Range(0, cluesCollected.Count);

					var clue = cluesCollected[id];
					cluesCollected.RemoveAt(id);
					cluesCollected.Add(clue);
				}
			}

			// Once the level's journal is complete, every clue is shown on its correct slot.
			if (currentProfileChapter == _api.progressData.curLevel && _api.levelProgress.proCom) {
				for (int i = 0; i < cluesCollected.Count; i++) {
					cluesCollected[i].placementID = cluesCollected[i].index;
				}
			}

			if (currentLevelTitleText != null) {
				// An empty localisation result falls back to showing the key itself.
				string charTitle = (specialCharactersTitle == string.Empty) ? _api.charactersData.GetCluesTitle(killTarget) : specialCharactersTitle;
				currentLevelTitleText.text = _api.local.GetStringValue(charTitle, string.Empty);

				if (currentLevelTitleText.text == string.Empty) {
					currentLevelTitleText.text = charTitle;
				}
			}

			string levelLocal = _api.local.GetStringValue(levelLocalID, string.Empty);
			if (levelLocal == null || levelLocal.Length == 0) {
				levelLocal = "LEVEL";
			}
			levelLocal = levelLocal.ToUpper();
			// Chapters come in pairs per level: chapters 0 and 1 show LEVEL 1, and chapter 4 shows
			// LEVEL 3.
			profilerLevelNumber.text = levelLocal + " " + ((currentProfileChapter / 2) + 1);

			string discoveredLocal = _api.local.GetStringValue(discoveredLocalID, string.Empty);
			if (discoveredLocal == null || discoveredLocal.Length == 0) {
				discoveredLocal = "CLUES DISCOVERED";
			}
			discoveredLocal = discoveredLocal.ToUpper();
			// Shows collected over available as two digits each: 3 collected out of 6 entries with
			// 1 unused reads 03/05.
			profilerCluesDiscovered.text = cluesCollected.Count.ToString("00") + "/" + ((clues == null ? 0 : clues.entries.Count) - unused.Count).ToString("00") + " " + discoveredLocal;

			profilerDrawingBoardOptions = new List<ProfilerButtonController>();

			if (clues != null) {
				bool currentChapter = (currentProfileChapter == _api.progressData.curLevel);

				// The text, back text and icon arrays are indexed in step with
				// cluesAvailableButton. Slot i shows cluesCollected[i] and is usable only on the
				// live chapter while its clue is unplaced; otherwise its text is hidden behind the
				// back text. Slots beyond the collected count are blanked.
				for (int i = 0; i < cluesAvailableButton.Length; i++) {
					if (i < cluesCollected.Count) {
						cluesAvailableText[i].text = cluesCollected[i].text.Replace("\r", string.Empty);

						if (currentChapter && cluesCollected[i].placementID == -1) {
							cluesAvailableButton[i].interactable = true;
							cluesAvailableText[i].color = Color.white;
							cluesAvailableButton[i].GetComponent<Image>().color = defaultColour;
						}
						else {
							cluesAvailableButton[i].interactable = false;
							cluesAvailableText[i].color = Color.clear;
							cluesBackText[i].alpha = 1f;

							cluesAvailableButton[i].GetComponent<Image>().color = defaultColour;
						}
					}
					else {
						cluesAvailableButton[i].interactable = false;
						cluesAvailableButton[i].GetComponent<Image>().color = Color.clear;
						cluesAvailableText[i].text = string.Empty;
						cluesBackText[i].alpha = 0f;
					}

					cluesAvailableIcon[i].color = Color.clear;
				}

				ProfilerButtonController newOption;
				Vector2 temp;

				int amount = 0;
				var origSpriteOption = profilerClueOptions.GetComponent<RectTransform>();
				// Board options are laid out down columns of 17 rows: x is the option width times
				// amount / 17, and y is minus the height times amount % 17, so amount 17 starts
				// the second column at the top. An entry containing a carriage return takes two
				// rows unless specialCharacter is set; if entry 0 has one, entry 1 sits at row 2.
				for (int i = 0; i < clues.entries.Count; i++) {
					newOption = Instantiate(profilerClueOptions);

					temp.x = origSpriteOption.sizeDelta.x * ((amount) / 17);
					temp.y = (-1f) * origSpriteOption.sizeDelta.y * (amount % 17);

					newOption.transform.SetParent(profilerClueDrawboard.transform);
					newOption.transform.localScale = Vector3.one;
					newOption.transform.localPosition = Vector3.zero;
					newOption.GetComponent<RectTransform>().anchoredPosition = temp;

					newOption.position = i;
					newOption.onClick = ProfilerOnRightClick;
					newOption.onDrop = OnLineDrop;
					newOption.onEnter = OnRightPointerEnter;
					newOption.onExit = OnRightPointerExit;
					newOption.onSelect = OnRightSelect;

					newOption.targetClue = -1;
					newOption.icon.color = Color.clear;

					newOption.targetButton.interactable = currentChapter;
					newOption.targetButton.GetComponent<Image>().color = defaultColour;

					newOption.backText.alpha = 1f;

					profilerDrawingBoardOptions.Add(newOption);

					amount++;
					if (clues.entries[i].Contains("\r") && !specialCharacter) {
						amount++;
					}
				}

				// Placed clues write their entry text into the board option at placementID and
				// record their cluesCollected index as its targetClue. Unused entries are filled
				// in, greyed with usedColour and disabled, and unused indexes outside the board or
				// entry list are skipped.
				if (currentProfileChapter == _api.progressData.curLevel) {
					for (int i = 0; i < cluesCollected.Count; i++) {
						if (cluesCollected[i].placementID >= 0) {
							profilerDrawingBoardOptions[cluesCollected[i].placementID].targetText.text = clues.entries[cluesCollected[i].placementID].Replace("\r", string.Empty);
							profilerDrawingBoardOptions[cluesCollected[i].placementID].backText.alpha = 0f;

							profilerDrawingBoardOptions[cluesCollected[i].placementID].targetClue = i;
						}
					}

					for (int i = 0; i < unused.Count; i++) {
						if (profilerDrawingBoardOptions.Count > unused[i] && clues.entries.Count > unused[i]) {
							profilerDrawingBoardOptions[unused[i]].targetText.text = clues.entries[unused[i]].Replace("\r", string.Empty);
							profilerDrawingBoardOptions[unused[i]].targetButton.interactable = false;
							profilerDrawingBoardOptions[unused[i]].targetButton.GetComponent<Image>().color = usedColour;

							profilerDrawingBoardOptions[unused[i]].backText.alpha = 0f;
						}
					}
				}
				else {
					// Past chapters show the text of every entry, all disabled.
					for (int i = 0; i < clues.entries.Count; i++) {
						if (i < profilerDrawingBoardOptions.Count) {
							profilerDrawingBoardOptions[i].targetText.text = clues.entries[i].Replace("\r", string.Empty);
							profilerDrawingBoardOptions[i].targetButton.interactable = false;
							profilerDrawingBoardOptions[i].targetButton.GetComponent<Image>().color = usedColour;

							profilerDrawingBoardOptions[i].backText.alpha = 0f;
						}
					}
				}
			}
			else {
				for (int i = 0; i < cluesAvailableButton.Length; i++) {
					cluesAvailableButton[i].interactable = false;
					cluesAvailableButton[i].GetComponent<Image>().color = Color.clear;
					cluesAvailableText[i].text = string.Empty;
					cluesBackText[i].alpha = 0f;

					cluesAvailableIcon[i].color = Color.clear;
				}
			}

			// Focus goes to the first usable left slot; with none, it goes to the chapter arrow
			// just pressed, or to the back button on open.
			bool firstFound = true;
			for (int i = 0; (i < cluesAvailableButton.Length && firstFound); i++) {
				if (cluesAvailableButton[i].interactable) {
					SelectObject(cluesAvailableButton[i]);
					firstFound = false;
				}
			}

			if (firstFound) {
				if (nextPrevSelect == null) {
					SelectObject(backSelectable);
				}
				else {
					SelectObject(nextPrevSelect);
				}
			}

			// The token count comes from live progress or from the completed record; a past
			// chapter with no record shows 0.
			int tokenReceived = 0;
			if (tokenRewardText != null) {
				if (currentProfileChapter == _api.progressData.curLevel) {
					tokenReceived = _api.levelProgress.numClueTokenReceived;
				}
				else if (currentProfileChapter < _api.progressData.completedLevels.Count) {
					tokenReceived = _api.progressData.completedLevels[currentProfileChapter].numClueTokenReceived;
				}

				tokenRewardText.text = "x" + tokenReceived;
			}

			profilerButtonSelected = -1;
			dragTarget = -1;
			dragDropTarget = -1;

			// The UI camera is cached for converting drag positions in OnLineDrag.
			if (uiCam == null) {
				uiCam = GetComponent<Canvas>().worldCamera;
			}

			if (dragDropBack != null) {
				dragDropBack.color = Color.clear;
			}

			if (finishedStamp != null) {
				// Past chapters always show the finished stamp; UpdateEvaluatedNumbers may also
				// show it on the live chapter.
				finishedStamp.color = currentProfileChapter == _api.progressData.curLevel ? Color.clear : Color.white;
			}

			SetupEvaluationSection();
		}
		else {
			Debug.LogError("API is set to null");
		}
	}

	public void ProfilerOnLeftClick(int target) {
		ProfilerOnLeftClick(target, false);
	}

	/// <summary>
	/// Makes left slot target the pending clue. It restores the colour of the slot picked before
	/// (usedColour if that slot is no longer interactable) and highlights the new one. It then
	/// moves focus to the first empty usable board option and shows the icon only on the picked
	/// slot.
	/// </summary>
	public void ProfilerOnLeftClick(int target, bool drag) {
		if (profilerButtonSelected >= 0) {
			if (cluesAvailableButton[profilerButtonSelected].interactable) {
				cluesAvailableButton[profilerButtonSelected].GetComponent<Image>().color = defaultColour;
			}
			else {
				cluesAvailableButton[profilerButtonSelected].GetComponent<Image>().color = usedColour;
			}
		}

		profilerButtonSelected = target;
		cluesAvailableButton[profilerButtonSelected].GetComponent<Image>().color = selectedColour;

		for (int i = 0; i < profilerDrawingBoardOptions.Count; i++) {
			if (profilerDrawingBoardOptions[i].targetButton.interactable && profilerDrawingBoardOptions[i].targetClue == -1) {
				SelectObject(profilerDrawingBoardOptions[i].targetButton);
				break;
			}
		}

		for (int i = 0; i < cluesAvailableButton.Length; i++) {
			if (i == target) {
				cluesAvailableIcon[i].color = Color.white;
			}
			else {
				cluesAvailableIcon[i].color = Color.clear;
			}
		}

		PlayClip(audioAccept);
	}

	/// <summary>
	/// Handles activation of board option target. A clue already on the option returns to the left
	/// list unless it is a locked pre-answer. Then, if a left clue is picked and the option is now
	/// empty, that clue is placed, so clicking a filled slot with a clue picked replaces the old
	/// clue. A locked slot keeps its clue and accepts nothing.
	/// </summary>
	void ProfilerOnRightClick(int target) {
		int targetClue = profilerDrawingBoardOptions[target].targetClue;
		if (targetClue >= 0 && !collectedAnswers.Contains(cluesCollected[targetClue].placementID)) {
			cluesCollected[targetClue].placementID = -1;

			cluesAvailableButton[targetClue].interactable = true;
			cluesAvailableText[targetClue].color = Color.white;
			cluesBackText[targetClue].alpha = 0f;
			cluesAvailableButton[targetClue].GetComponent<Image>().color = defaultColour;

			profilerDrawingBoardOptions[target].targetText.text = string.Empty;
			profilerDrawingBoardOptions[target].backText.alpha = 1f;

			profilerDrawingBoardOptions[target].targetClue = -1;

			ShowNextTutorialObjective(2);
		}

		if (profilerButtonSelected >= 0 && profilerDrawingBoardOptions[target].targetClue == -1) {
			cluesCollected[profilerButtonSelected].placementID = target;
			profilerDrawingBoardOptions[target].targetText.text = cluesCollected[profilerButtonSelected].text;
			profilerDrawingBoardOptions[target].targetClue = profilerButtonSelected;
			profilerDrawingBoardOptions[target].backText.alpha = 0f;

			cluesAvailableButton[profilerButtonSelected].interactable = false;
			cluesAvailableButton[profilerButtonSelected].GetComponent<Image>().color = defaultColour;
			cluesAvailableText[profilerButtonSelected].color = Color.clear;
			cluesBackText[profilerButtonSelected].alpha = 1f;
			profilerButtonSelected = -1;

			for (int i = 0; i < cluesAvailableButton.Length; i++) {
				if (cluesAvailableButton[i].interactable) {
					SelectObject(cluesAvailableButton[i]);
					break;
				}
			}

			// Marks a successful placement for OnLineEndDrag, which in Unity's input module runs
			// after the drop.
			dragDropTarget = target;

			// Objective 1 is reached by placing a clue and objective 2 by removing one;
			// ShowNextTutorialObjective advances only in that order.
			ShowNextTutorialObjective(1);
		}

		for (int i = 0; i < cluesAvailableButton.Length; i++) {
			cluesAvailableIcon[i].color = Color.clear;
		}

		PlayClip(audioAccept);
	}

	/// <summary>
	/// Starting a drag on a usable left slot picks it as a click would, shows the floating overlay
	/// with its text and hides the slot's text while dragging. dragDropTarget is cleared so that
	/// only a drop during this drag counts.
	/// </summary>
	public void OnLineBeginDrag(UnityEngine.EventSystems.BaseEventData input) {
		if (dragDropOverlay != null) {

			var pointerData = (UnityEngine.EventSystems.PointerEventData)input;
			int buttonIndex = -1;
			GameObject target = pointerData.pointerDrag;

			for (int i = 0; i < cluesAvailableButton.Length; i++) {
				if (cluesAvailableButton[i].gameObject == target) {
					buttonIndex = i;
				}
			}

			if (buttonIndex >= 0 && cluesAvailableButton[buttonIndex].interactable) {
				if (dragDropText != null && dragDropBack != null) {
					ProfilerOnLeftClick(buttonIndex, true);
					dragTarget = buttonIndex;

					dragDropBack.color = selectedColour;

					dragDropText.text = cluesAvailableText[dragTarget].text;
					dragDropText.color = Color.white;

					cluesAvailableText[dragTarget].color = Color.clear;
					cluesBackText[dragTarget].alpha = 1f;
				}
			}

			dragDropTarget = -1;
		}
	}

	public void OnLineDrag(UnityEngine.EventSystems.BaseEventData input) {
		if (dragDropOverlay != null) {

			var pointerData = (UnityEngine.EventSystems.PointerEventData)input;

			if (dragDropContainer != null) {
				Vector2 tempVec = Vector2.zero;

				// Moves the overlay to the pointer in the container's local space; the position
				// stays unchanged when the conversion fails.
				if (RectTransformUtility.ScreenPointToLocalPointInRectangle(dragDropContainer, pointerData.position, uiCam, out tempVec)) {
					dragDropOverlay.anchoredPosition = tempVec;
				}
			}
		}
	}

	/// <summary>
	/// Unity's input module sends the drop before the end-drag, so dragDropTarget already tells
	/// whether the clue landed. If it did, its slot stays hidden; otherwise its text comes back. On
	/// a missed drop the slot's colour is restored, but it stays picked for a later click on the
	/// board.
	/// </summary>
	public void OnLineEndDrag(UnityEngine.EventSystems.BaseEventData input) {
		if (dragDropBack != null && dragDropText != null) {
			dragDropBack.color = Color.clear;
			dragDropText.color = Color.clear;
		}

		if (dragTarget >= 0) {
			if (dragDropTarget >= 0) {
				cluesAvailableText[dragTarget].color = Color.clear;
				cluesBackText[dragTarget].alpha = 1f;
			}
			else {
				cluesAvailableText[dragTarget].color = Color.white;
				cluesBackText[dragTarget].alpha = 0f;
			}

			if (profilerButtonSelected >= 0) {
				if (cluesAvailableButton[profilerButtonSelected].interactable) {
					cluesAvailableButton[profilerButtonSelected].GetComponent<Image>().color = defaultColour;
				}
				else {
					cluesAvailableButton[profilerButtonSelected].GetComponent<Image>().color = usedColour;
				}
			}

			dragTarget = -1;
			dragDropTarget = -1;
		}
	}

	/// <summary>
	/// Uses the object under the pointer at release and runs the board click handler for the
	/// matching usable option.
	/// </summary>
	void OnLineDrop(UnityEngine.EventSystems.BaseEventData input) {
		if (dragDropOverlay != null) {

			var pointerData = (UnityEngine.EventSystems.PointerEventData)input;
			GameObject target = pointerData.pointerCurrentRaycast.gameObject;

			for (int i = 0; i < profilerDrawingBoardOptions.Count; i++) {
				if (profilerDrawingBoardOptions[i].targetButton.gameObject == target && profilerDrawingBoardOptions[i].targetButton.interactable) {
					ProfilerOnRightClick(i);
				}
			}
		}

		PlayClip(audioAccept);
	}

	/// <summary>
	/// Hovering a usable left slot selects it, except during a drag.
	/// </summary>
	public void OnPointerEnter(UnityEngine.EventSystems.BaseEventData input) {
		if (dragTarget == -1) {

			var pointerData = (UnityEngine.EventSystems.PointerEventData)input;
			int buttonIndex = -1;
			GameObject target = pointerData.pointerEnter;

			for (int i = 0; i < cluesAvailableButton.Length; i++) {
				if (cluesAvailableButton[i].gameObject == target) {
					buttonIndex = i;
				}
			}

			if (buttonIndex >= 0 && cluesAvailableButton[buttonIndex].interactable) {
				SelectObject(cluesAvailableButton[buttonIndex]);
			}
		}
	}

	public void OnPointerExit(UnityEngine.EventSystems.BaseEventData input) {
	}

	public void OnPointerSelect(UnityEngine.EventSystems.BaseEventData input) {
		if (interactButtonText != null) {
			interactButtonText.text = _api.local.GetStringValue("selectbutton", "SELECT");
		}
	}

	/// <summary>
	/// Hovering a usable board option selects it at once, without the end-of-frame delay that
	/// SelectObject adds.
	/// </summary>
	void OnRightPointerEnter(UnityEngine.EventSystems.BaseEventData input) {
		var pointerData = (UnityEngine.EventSystems.PointerEventData)input;
		GameObject target = pointerData.pointerEnter;

		for (int i = 0; i < profilerDrawingBoardOptions.Count; i++) {
			if (profilerDrawingBoardOptions[i].targetButton.gameObject == target && profilerDrawingBoardOptions[i].targetButton.interactable) {
				profilerDrawingBoardOptions[i].targetButton.Select();
			}
		}
	}
	
	void OnRightPointerExit(UnityEngine.EventSystems.BaseEventData input) {
		var pointerData = (UnityEngine.EventSystems.PointerEventData)input;
		GameObject target = pointerData.pointerEnter;

		for (int i = 0; i < profilerDrawingBoardOptions.Count; i++) {
			if (profilerDrawingBoardOptions[i].targetButton.gameObject == target && profilerDrawingBoardOptions[i].targetButton.interactable) {
				profilerDrawingBoardOptions[i].icon.color = Color.clear;
			}
		}
	}
	
	/// <summary>
	/// Clears every board icon and sets the interact label: ADD while a left clue is picked, REMOVE
	/// on an option holding a clue, and SELECT otherwise. Each localisation key falls back to the
	/// word shown.
	/// </summary>
	void OnRightSelect(UnityEngine.EventSystems.BaseEventData input) {
		for (int i = 0; i < profilerDrawingBoardOptions.Count; i++) {
			profilerDrawingBoardOptions[i].icon.color = Color.clear;
		}

		if (interactButtonText != null) {
			var selectButton = input.selectedObject.GetComponent<Button>();

			bool firstBreak = false;
			bool clueUsed = false;
			for (int i = 0; i < profilerDrawingBoardOptions.Count && !firstBreak; i++) {
				if (profilerDrawingBoardOptions[i].targetButton == selectButton) {
					firstBreak = true;
					if (profilerDrawingBoardOptions[i].targetClue >= 0) {
						clueUsed = true;
					}
				}
			}

			if (profilerButtonSelected >= 0) {
				interactButtonText.text = _api.local.GetStringValue("addclip", "ADD");
			}
			else if (clueUsed) {
				interactButtonText.text = _api.local.GetStringValue("remove", "REMOVE");
			}
			else {
				interactButtonText.text = _api.local.GetStringValue("selectbutton", "SELECT");
			}
		}
	}

	/// <summary>
	/// Destroys the instantiated board options and blanks the left slots, so each rebuild starts
	/// from the prefab.
	/// </summary>
	void ProfilerCleanup() {
		if (profilerDrawingBoardOptions != null) {
			for (int i = 0; i < profilerDrawingBoardOptions.Count; i++) {
				Destroy(profilerDrawingBoardOptions[i].gameObject);
			}
			profilerDrawingBoardOptions.Clear();
		}

		if (cluesAvailableText != null) {
			for (int i = 0; i < cluesAvailableText.Length; i++) {
				cluesAvailableText[i].text = string.Empty;
			}
		}
		if (cluesBackText != null) {
			for (int i = 0; i < cluesBackText.Length; i++) {
				cluesBackText[i].alpha = 0f;
			}
		}
	}

	/// <summary>
	/// Saves the live chapter's list before leaving, so its placements survive the switch. Steps
	/// forward two chapters and wraps to 0 past curLevel: with curLevel 4 the order is 0, 2, 4, 0.
	/// </summary>
	public void NextLevelButtonClick() {
		if (currentProfileChapter == _api.progressData.curLevel) {
			storedClues = cluesCollected;
		}

		currentProfileChapter += 2;
		if (currentProfileChapter > _api.progressData.curLevel) {
			currentProfileChapter = 0;
		}

		nextPrevSelect = nextLevelButton;
		PlayClip(audioTab);
		SetupProfiler();
	}

	/// <summary>
	/// Steps back two chapters and wraps to curLevel below 0: with curLevel 4, the order from 4 is
	/// 2, 0, 4.
	/// </summary>
	public void PreviousLevelButtonClick() {
		if (currentProfileChapter == _api.progressData.curLevel) {
			storedClues = cluesCollected;
		}

		currentProfileChapter -= 2;
		if (currentProfileChapter < 0) {
			currentProfileChapter = _api.progressData.curLevel;
		}

		nextPrevSelect = previousLevelButton;
		PlayClip(audioTab);
		SetupProfiler();
	}

	public void CloseButtonClick() {
		PlayClip(audioAccept);

		// In demo mode from level 2 on, closing shows the demo screen instead of leaving; its
		// continue button then leaves.
		if (_api.gameManager.isDemoMode && _api.progressData.curLevel >= 2) {
			ShowDemoSection();
		}
		else {
			_api.localPlayer.StopInGameMenu.Invoke(GameState.Profiler);
		}
	}

	public void DemoContinueButtonPressed() {
		_api.localPlayer.StopInGameMenu.Invoke(GameState.Profiler);
	}

	public void BackButtonClick() {
		_api.localPlayer.StopInGameMenu.Invoke(GameState.ProfilerBack);
	}

	/// <summary>
	/// Returns every placed clue to its left slot, except locked pre-answers. Left slot i and
	/// cluesCollected[i] share an index, while placementID addresses the board.
	/// </summary>
	public void ResetButtonClick() {
		for (int i = 0; i < cluesCollected.Count; i++) {
			if (cluesCollected[i].placementID >= 0 && !collectedAnswers.Contains(cluesCollected[i].placementID)) {
				profilerDrawingBoardOptions[cluesCollected[i].placementID].targetClue = -1;
				profilerDrawingBoardOptions[cluesCollected[i].placementID].targetText.text = string.Empty;
				profilerDrawingBoardOptions[cluesCollected[i].placementID].backText.alpha = 1f;

				cluesCollected[i].placementID = -1;

				cluesAvailableButton[i].interactable = true;
				cluesAvailableText[i].color = Color.white;
				cluesBackText[i].alpha = 0f;
				cluesAvailableButton[i].GetComponent<Image>().color = defaultColour;
			}
		}

		PlayClip(audioReset);
	}

	/// <summary>
	/// With cheats on, sets every clue's placementID to its correct entry and disables the whole
	/// left list.
	/// </summary>
	public void CheatButtonClick() {
		if (_api.gameManager.t_debug.enableCheats) {
			for (int i = 0; i < cluesCollected.Count; i++) {
				cluesCollected[i].placementID = cluesCollected[i].index;
				profilerDrawingBoardOptions[i].targetText.text = cluesCollected[i].text;
				profilerDrawingBoardOptions[i].backText.alpha = 0f;
			}

			for (int i = 0; i < cluesAvailableButton.Length; i++) {
				cluesAvailableButton[i].interactable = false;
				cluesAvailableButton[i].GetComponent<Image>().color = defaultColour;
				cluesAvailableText[i].color = Color.clear;
				cluesBackText[i].alpha = 1f;
			}
		}
	}

	#region Evaluation Section
	private IEnumerator _evaluationEffectsIEnu = null;
	private bool spedUp = false;
	/// <summary>
	/// Resets the evaluation area for the viewed chapter. On the live chapter below level 15, check
	/// and reset show until the level's journal is complete, and then close replaces them. Other
	/// chapters, the level 12 cutscene and levels from 15 on show none of the three. spedUp is left
	/// true so the speed-up button does nothing outside an evaluation.
	/// </summary>
	private void SetupEvaluationSection() {
		if (_evaluationEffectsIEnu != null) {
			StopCoroutine(_evaluationEffectsIEnu);	//Stop the journal evaluation effect if it's in process
			_evaluationEffectsIEnu = null;
		}

		HideAllEvaluationElements();			//Hide all evaluation related elements
		UpdateEvaluatedNumbers();				//Update the evaluation information

		//Get the evaluation section state so we know what elements to show
		var evaluationCompleted = false;
		if (_api.levelProgress.proCom) {
			evaluationCompleted = true;
		}
		else {
			evaluationCompleted = false;
		}

		if (currentProfileChapter == _api.progressData.curLevel) {	//Only show functionality on current profile chapter
			if (!(_api.gameManager.inCutscene && _api.progressData.curLevel == 12)){ //Hide functionality during the cutscene reveal
				if (_api.progressData.curLevel < 15) {
					if (closeSelectable != null) {
						closeSelectable.gameObject.SetActive(evaluationCompleted);
					}
					if (checkCluesButton != null) {
						checkCluesButton.gameObject.SetActive(!evaluationCompleted);
					}
					if (resetButton != null) {
						resetButton.gameObject.SetActive(!evaluationCompleted);
					}
				}
				else {
					if (closeSelectable != null) {
						closeSelectable.gameObject.SetActive(false);
					}
					if (checkCluesButton != null) {
						checkCluesButton.gameObject.SetActive(false);
					}
					if (resetButton != null) {
						resetButton.gameObject.SetActive(false);
					}
				}
			}
			else {
				if (closeSelectable != null) {
					closeSelectable.gameObject.SetActive(false);
				}
				if (checkCluesButton != null) {
					checkCluesButton.gameObject.SetActive(false);
				}
				if (resetButton != null) {
					resetButton.gameObject.SetActive(false);
				}
			}
		}
		else {
			if (closeSelectable != null) {
				closeSelectable.gameObject.SetActive(false);
			}
			if (checkCluesButton != null) {
				checkCluesButton.gameObject.SetActive(false);
			}
			if (resetButton != null) {
				resetButton.gameObject.SetActive(false);
			}
		}

		if (speedUpButton != null) {
			speedUpButton.interactable = false;
		}
		spedUp = true;
	}

	/// <summary>
	/// Restarts the evaluation sequence if one is already running.
	/// </summary>
	public void EvaluateJournal() {
		if (_evaluationEffectsIEnu != null) {
			StopCoroutine(_evaluationEffectsIEnu);
		}
		_evaluationEffectsIEnu = UpdateEvaluationNumbersEffects();
		StartCoroutine(_evaluationEffectsIEnu);

		PlayClip(audioCheck);
	}

	/// <summary>
	/// Shows the overlay and fills the loading ring over three seconds, then scores the journal and
	/// shows a fail, incomplete or complete result. After a two-second hold it fades out over half
	/// a second, locks the journal on success and reselects. ControllerCheck ignores input while
	/// the overlay is visible.
	/// </summary>
	private IEnumerator UpdateEvaluationNumbersEffects() {
		HideAllEvaluationElements(); //Hide all evaluation elements before we start
		if (evaluationOverlay != null) {
			evaluationOverlay.alpha = 1f;
			evaluationOverlay.interactable = true;
			evaluationOverlay.blocksRaycasts = true;

			if (speedUpButton != null) {
				speedUpButton.interactable = true;
				SelectObject(speedUpButton);
			}

			if (evaluationLoadText != null) {
				evaluationLoadText.color = Color.white;
			}
			if (evaluationLoadingIcon != null) {
				evaluationLoadingIcon.fillAmount = 0f;	//Reset loading icon
				spedUp = false;
				evaluationSpeed = 1f;
				float dur = 3f;
				float timer = 0f;
				// Time is scaled by evaluationSpeed, so the speed-up halves the remaining fill; at
				// 2 from the start, the full fill takes 1.5 seconds.
				while (timer <= dur) {
					timer += Time.deltaTime * evaluationSpeed;
					evaluationLoadingIcon.fillAmount = Mathf.SmoothStep(0f, 1f, (timer) / dur);

					yield return null;
				}
				evaluationLoadingIcon.fillAmount = 1f;
			}
		}

		EvaluateCalculation();								//Calculate first then update the numbers
		UpdateEvaluatedNumbers();

		if (evaluationOverlay != null) {
			if (evaluationLoadText != null) {
				evaluationLoadText.color = Color.clear; //Hide the loading text
			}

			// EvaluateCalculation counts an unplaced clue as wrong. The incomplete result
			// therefore appears only when every collected clue is correct but entries remain
			// uncollected, such as 4 collected plus 1 unused out of 6 entries.
			if (_api.levelProgress.numWrong > 0) {
				if (evaluationFailText != null) {
					evaluationFailText.color = Color.white;
				}
				PlayClip(audioFail);
			}
			else if (_api.levelProgress.numWrong <= 0 && (cluesCollected.Count + unused.Count) != clues.entries.Count) {
				if (evaluationIncompleteText != null) {
					evaluationIncompleteText.color = Color.white;
				}
				PlayClip(audioFail);
			}
			else {
				if (evaluationCompleteText != null) {
					evaluationCompleteText.color = Color.white;
				}
				PlayClip(audioSuccess);

				if (killTarget == KillableCharType.Vesper) {
					_api.statsManager.UnlockAchievement(AchievementType.ME_TOO);
				}
			}

			float delay = 2f;           //Start the fade out process
			float timer = Time.time + delay;
			while (timer >= Time.time) {
				yield return null;
			}

			delay = 0.5f;
			timer = Time.time + delay;
			while (timer >= Time.time) {
				// Time.time + delay - timer is the time since the fade began, so the fraction runs
				// from 0 to 1 over delay.
				evaluationOverlay.alpha = Mathf.SmoothStep(1f, 0f, ((Time.time + delay) - timer) / delay);

				yield return null;
			}

			evaluationOverlay.alpha = 0f;
			evaluationOverlay.interactable = false;
			evaluationOverlay.blocksRaycasts = false;
		}

		// Success needs no wrong placements and every entry either collected or unused.
		if (_api.levelProgress.numWrong == 0 && (cluesCollected.Count + unused.Count) == clues.entries.Count) {
			if (closeSelectable != null) {
				closeSelectable.gameObject.SetActive(true);     // Show the close button if success, else show the reset and evaluate button
			}
			if (checkCluesButton != null) {
				checkCluesButton.gameObject.SetActive(false);
			}
			if (resetButton != null) {
				resetButton.gameObject.SetActive(false);
			}

			foreach (var button in cluesAvailableButton) {
				button.interactable = false;                    //Disable interactibility
			}
			foreach (var target in profilerDrawingBoardOptions) {
				target.targetButton.interactable = false;                    //Disable interactibility
			}

			if (_api.progressData.curLevel == 0) {
				_api.statsManager.UnlockAchievement(AchievementType.SHORT_BEGINNINGS);
				ShowNextTutorialObjective(3);
			}
			if (_api.progressData.curLevel == 12) {
				_api.statsManager.UnlockAchievement(AchievementType.PIECING_IT_TOGETHER);
			}
		}

		// Focus goes to the first usable left slot, else to the first usable board option; after a
		// success neither exists and focus is left as it is.
		Selectable targetSelect = null;
		for (int i = 0; i < cluesAvailableButton.Length; i++) {
			if (cluesAvailableButton[i].interactable) {
				targetSelect = cluesAvailableButton[i];
				break;
			}
		}
		for (int i = 0; i < profilerDrawingBoardOptions.Count && targetSelect == null; i++) {
			if (profilerDrawingBoardOptions[i].targetButton.interactable) {
				targetSelect = profilerDrawingBoardOptions[i].targetButton;
				break;
			}
		}

		if (targetSelect != null) {
			SelectObject(targetSelect);
		}

		HideAllEvaluationElements();
	}

	/// <summary>
	/// Doubles the loading speed once per evaluation; the flag is cleared when the loading ring
	/// starts.
	/// </summary>
	public void SpeedUpButtonClick() {
		if (!spedUp) {
			evaluationSpeed = 2f;
			spedUp = true;
		}
	}

	private void HideAllEvaluationElements() {
		if (evaluationOverlay != null) {
			evaluationOverlay.alpha = 0f;
			evaluationOverlay.interactable = false;
			evaluationOverlay.blocksRaycasts = false;
		}
		if (evaluationLoadingIcon != null) {
			evaluationLoadingIcon.fillAmount = 0f;
		}
		if (evaluationLoadText != null) {
			evaluationLoadText.color = Color.clear;
		}
		if (evaluationFailText != null) {
			evaluationFailText.color = Color.clear;
		}
		if (evaluationIncompleteText != null) {
			evaluationIncompleteText.color = Color.clear;
		}
		if (evaluationCompleteText != null) {
			evaluationCompleteText.color = Color.clear;
		}
		if (evaluationExpText != null) {
			evaluationExpText.text = string.Empty;
		}
		if (instructionText != null) {
			instructionText.color = Color.clear;
		}
	}

	/// <summary>
	/// Scores only the live chapter. Each call counts one try and recounts right and wrong from
	/// zero: a clue is right when its placementID equals its entry index, and unplaced clues count
	/// as wrong.
	/// </summary>
	private void EvaluateCalculation() {
		if (currentProfileChapter == _api.progressData.curLevel) {
			_api.levelProgress.numTries++;      //Add number of tries

			_api.levelProgress.numRight = 0;
			_api.levelProgress.numWrong = 0;

			for (int i = 0; i < cluesCollected.Count; i++) {
				if (cluesCollected[i].placementID == cluesCollected[i].index) {
					_api.levelProgress.numRight++;
				}
				else {
					_api.levelProgress.numWrong++;
				}
			}

			// Tokens follow the first tier whose try limit is not exceeded. With tiers [1, 3, 5],
			// two tries match index 1 and give 3 − 1 = 2 tokens, and more than five tries leave
			// the count unchanged.
			if (_api.levelProgress.numWrong == 0 && (_api.levelProgress.numRight + unused.Count) == clues.entries.Count) {
				for (int i = 0; i < tokenRewardTier.Length; i++) {
					if (_api.levelProgress.numTries <= tokenRewardTier[i]) {
						_api.levelProgress.numClueTokenReceived = (tokenRewardTier.Length - i);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Writes attempts, right and wrong as two digits, and switches to the complete label once
	/// tries exist with nothing wrong. The experience shown is tokens × expPerTier, for example 2 ×
	/// 50 = 100. It also runs on every setup, reading levelProgress.
	/// </summary>
	public void UpdateEvaluatedNumbers() {
		if (attemptText != null) {
			attemptText.text = _api.levelProgress.numTries.ToString("00");
		}

		if (correctText != null) {
			correctText.text = _api.levelProgress.numRight.ToString("00");
		}

		if (incorrectText != null) {
			incorrectText.text = Mathf.Max(_api.levelProgress.numWrong, 0).ToString("00");
		}

		if (_api.levelProgress.numWrong <= 0 && _api.levelProgress.numTries > 0) {
			if (incompleteText != null) {
				incompleteText.color = Color.clear;
			}
			if (completeText != null) {
				completeText.color = Color.white;
			}
			if (evaluationExpText != null) {
				evaluationExpText.text = "+ " + (_api.levelProgress.numClueTokenReceived * expPerTier) + " " + _api.local.GetStringValue("exptab", "XP");
			}
			if (finishedStamp != null) {
				finishedStamp.color = Color.white;
			}

			// proCom guards the award, so experience is added only once per level, when every
			// entry that is not unused is placed right.
			if (!_api.levelProgress.proCom && _api.levelProgress.numRight == clues.entries.Count - _api.levelProgress.unusedClueIndexes.Count) {
				if (_api.progressData.curLevel == 0) {
					_api.statsManager.UnlockAchievement(AchievementType.SHORT_BEGINNINGS);
				}
				_api.statsManager.AddToExp(_api.levelProgress.numClueTokenReceived * expPerTier);
				_api.levelProgress.proCom = true;
			}
		}
		else {
			if (incompleteText != null) {
				incompleteText.color = Color.white;
			}
			if (completeText != null) {
				completeText.color = Color.clear;
			}
		}

		if (tokenRewardText != null && currentProfileChapter == _api.progressData.curLevel) {
			tokenRewardText.text = "x" + _api.levelProgress.numClueTokenReceived;
		}
	}
	#endregion

	#region Continue screen
	/// <summary>
	/// Hides both continue screens and forgets the saved selection.
	/// </summary>
	private void SetupContinueScreen() {
		if (continueSection != null) {
			continueSection.alpha = 0f;
			continueSection.interactable = false;
			continueSection.blocksRaycasts = false;
		}
		if (continueDoneSection != null) {
			continueDoneSection.alpha = 0f;
			continueDoneSection.interactable = false;
			continueDoneSection.blocksRaycasts = false;
		}

		previousSelectable = null;
	}

	/// <summary>
	/// At level 15, or during the level 12 cutscene, cancel leaves the profiler directly. Otherwise
	/// the current selection is saved and its hover state cleared before the continue screen takes
	/// focus.
	/// </summary>
	public void ShowContinueScreen() {
		if (_api.progressData.curLevel == 15 || ( _api.gameManager.inCutscene && _api.progressData.curLevel == 12 )) {
			BackButtonClick();
			return;
		}

		var curSelect = EventSys.current.currentSelectedGameObject;
		if (curSelect != null) {
			previousSelectable = curSelect.GetComponent<Selectable>();
			previousSelectable.OnPointerExit(null);
		}
		else {
			previousSelectable = null;
		}

		PlayClip(audioBack);

		if (continueSection != null) {
			continueSection.alpha = 1f;
			continueSection.interactable = true;
			continueSection.blocksRaycasts = true;
		}

		if (continueDefaultSelect != null) {
			SelectObject(continueDefaultSelect);
		}
	}

	/// <summary>
	/// Restores the selection saved on show, else falls back to the same focus order SetupProfiler
	/// uses.
	/// </summary>
	public void HideContinueScreen() {
		var curSelect = EventSys.current.currentSelectedGameObject;
		if (curSelect != null) {
			curSelect.GetComponent<Selectable>().OnPointerExit(null);
		}

		PlayClip(audioBack);

		if (continueSection != null) {
			continueSection.alpha = 0f;
			continueSection.interactable = false;
			continueSection.blocksRaycasts = false;
		}

		if (previousSelectable != null) {
			SelectObject(previousSelectable);
		}
		else {
			bool firstFound = true;
			for (int i = 0; (i < cluesAvailableButton.Length && firstFound); i++) {
				if (cluesAvailableButton[i].interactable) {
					SelectObject(cluesAvailableButton[i]);
					firstFound = false;
				}
			}

			if (firstFound) {
				if (nextPrevSelect == null) {
					SelectObject(backSelectable);
				}
				else {
					SelectObject(nextPrevSelect);
				}
			}
		}
	}

	/// <summary>
	/// Works like the continue screen but for the finished journal; only level 15 skips it.
	/// </summary>
	public void ShowContinueDoneScreen() {
		if(_api.progressData.curLevel == 15) {
			BackButtonClick();
			return;
		}

		var curSelect = EventSys.current.currentSelectedGameObject;
		if (curSelect != null) {
			previousSelectable = curSelect.GetComponent<Selectable>();
			previousSelectable.OnPointerExit(null);
		}
		else {
			previousSelectable = null;
		}

		PlayClip(audioBack);

		if (continueDoneSection != null) {
			continueDoneSection.alpha = 1f;
			continueDoneSection.interactable = true;
			continueDoneSection.blocksRaycasts = true;
		}

		if (continueDoneDefaultSelect != null) {
			SelectObject(continueDoneDefaultSelect);
		}
	}

	public void HideContinueDoneScreen() {
		var curSelect = EventSys.current.currentSelectedGameObject;
		if (curSelect != null) {
			curSelect.GetComponent<Selectable>().OnPointerExit(null);
		}

		PlayClip(audioBack);

		if (continueDoneSection != null) {
			continueDoneSection.alpha = 0f;
			continueDoneSection.interactable = false;
			continueDoneSection.blocksRaycasts = false;
		}

		if (previousSelectable != null) {
			SelectObject(previousSelectable);
		}
		else {
			bool firstFound = true;
			for (int i = 0; (i < cluesAvailableButton.Length && firstFound); i++) {
				if (cluesAvailableButton[i].interactable) {
					SelectObject(cluesAvailableButton[i]);
					firstFound = false;
				}
			}

			if (firstFound) {
				if (nextPrevSelect == null) {
					SelectObject(backSelectable);
				}
				else {
					SelectObject(nextPrevSelect);
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// The source is stopped before the clip is swapped, so each new sound cuts off the last.
	/// </summary>
	private void PlayClip(AudioClip target) {
		if (profilerSoundSource != null) {
			profilerSoundSource.Stop();
			profilerSoundSource.clip = target;
			profilerSoundSource.Play();
		}
	}

	#region Hint Screen
	/// <summary>
	/// Resets the hint screen to hidden on page 0 and stops any fade or load still running. The
	/// page arrows show only with two or more pages. The gradient loads at once, while the splash
	/// sprites load in the background.
	/// </summary>
	private void SetupHintSection() {
		if (hintSection != null) {
			hintSection.alpha = 0f;
			hintSection.interactable = false;
			hintSection.blocksRaycasts = false;

			hintSection.gameObject.SetActive(false);
		}

		curHintPage = 0;
		if (hintFadeIEnu != null) {
			StopCoroutine(hintFadeIEnu);
			hintFadeIEnu = null;
		}
		if (hintAsyncLoadIEnu != null) {
			StopCoroutine(hintAsyncLoadIEnu);
			hintAsyncLoadIEnu = null;
		}

		hintPrevSelected = null;

		for (int i = 0; i < hintPages.Length; i++) {
			if (hintPages[i] != null) {
				hintPages[i].alpha = 0f;
				hintPages[i].interactable = false;
				hintPages[i].blocksRaycasts = false;
			}
		}

		bool showSwitch = hintPages.Length > 1;
		if (hintPrevButton != null) {
			hintPrevButton.gameObject.SetActive(showSwitch);
		}
		if (hintNextButton != null) {
			hintNextButton.gameObject.SetActive(showSwitch);
		}

		if (hintGradient != null) {
			hintGradient.sprite = Resources.Load<Sprite>(hintGradientSpritePath);
		}
		if (hintSpritesPaths != null && hintSpritesPaths.Length > 0) {
			hintAsyncLoadIEnu = _LoadHintSpritesAsync();
			StartCoroutine(hintAsyncLoadIEnu);
		}
	}


	/// <summary>
	/// Starts one request per non-empty path. It then polls every frame, assigning each sprite as
	/// its request finishes and nulling that request, and it ends once all requests are null.
	/// </summary>
	private IEnumerator _LoadHintSpritesAsync() {
		// Path i loads into hintSplashes[i], so each path needs a splash slot at the same index.
		ResourceRequest[] requests = new ResourceRequest[hintSplashes.Length];

		for (int i = 0; i < hintSpritesPaths.Length; i++) {
			if (hintSpritesPaths[i] != null && hintSpritesPaths[i] != string.Empty) {
				requests[i] = Resources.LoadAsync(hintSpritesPaths[i], typeof(Sprite));
			}
		}

		bool loading = true;
		while (loading) {
			loading = false;

			for (int i = 0; i < requests.Length; i++) {
				if (requests[i] != null) {
					if (requests[i].isDone) {
						hintSplashes[i].sprite = requests[i].asset as Sprite;
						requests[i] = null;
					}
					else {
						loading = true;
					}
				}
			}

			yield return new WaitForEndOfFrame();
		}

		hintAsyncLoadIEnu = null;
	}


	/// <summary>
	/// Hides the hint screen and drops the loaded sprite references when the profiler closes.
	/// </summary>
	private void CleanupHintSection() {
		if (hintSection != null) {
			hintSection.alpha = 0f;
			hintSection.interactable = false;
			hintSection.blocksRaycasts = false;

			hintSection.gameObject.SetActive(false);
		}

		curHintPage = 0;
		if (hintFadeIEnu != null) {
			StopCoroutine(hintFadeIEnu);
			hintFadeIEnu = null;
		}
		if (hintSplashes.Length > 0) {
			for (int i = 0; i < hintSplashes.Length; i++) {
				hintSplashes[i].sprite = null;
			}
		}
		if (hintGradient != null) {
			hintGradient.sprite = null;
		}
	}

	/// <summary>
	/// Ignored while a fade is running, so rapid presses cannot overlap fades.
	/// </summary>
	public void ToggleHintSection() {
		if (hintSection != null && hintFadeIEnu == null) {
			if (hintSection.alpha == 1f) {
				HideHintSection();
			}
			else {
				ShowHintSection();
			}
		}
	}

	/// <summary>
	/// Opens on page 0. The current selection is saved and cleared so controller navigation does
	/// not move it behind the hint screen; it is restored when the screen hides.
	/// </summary>
	private void ShowHintSection() {
		if (hintSection != null) {
			hintSection.gameObject.SetActive(true);
			hintSection.blocksRaycasts = true;
			curHintPage = 0;

			for (int i = 0; i < hintPages.Length; i++) {
				if (hintPages[i] != null) {
					hintPages[i].alpha = 0f;
					hintPages[i].interactable = false;
					hintPages[i].blocksRaycasts = false;
				}
			}
			if (hintPages.Length > 0) {
				hintPages[0].alpha = 1f;
			}

			var eventSys = EventSys.current;

			var curSelect = eventSys.currentSelectedGameObject;
			if (curSelect != null) {
				hintPrevSelected = curSelect;
				curSelect.GetComponent<Selectable>().OnPointerExit(null);
				eventSys.SetSelectedGameObject(null);
			}

			if (hintFadeIEnu != null) {
				StopCoroutine(hintFadeIEnu);
			}
			hintFadeIEnu = _ShowHintSection();
			StartCoroutine(hintFadeIEnu);
		}
	}

	/// <summary>
	/// Fades in over 0.1 seconds and becomes interactable only once fully shown.
	/// </summary>
	private IEnumerator _ShowHintSection() {
		float duration = 0.1f;
		float timer = Time.time + duration;
		while(timer >= Time.time) {
			hintSection.alpha = Mathf.SmoothStep(0f, 1f, ((Time.time + duration) - timer) / duration);

			yield return new WaitForEndOfFrame();
		}
		hintSection.alpha = 1f;
		hintSection.interactable = true;

		hintFadeIEnu = null;
	}

	/// <summary>
	/// Interaction stops at once, while raycasts stay blocked during the 0.1-second fade-out; the
	/// object is then deactivated and the saved selection restored.
	/// </summary>
	private void HideHintSection() {
		if (hintSection != null) {
			hintSection.interactable = false;
			hintSection.blocksRaycasts = true;

			var eventSys = EventSys.current;

			var curSelect = eventSys.currentSelectedGameObject;
			if (curSelect != null) {
				curSelect.GetComponent<Selectable>().OnPointerExit(null);
				eventSys.SetSelectedGameObject(null);
			}

			if (hintFadeIEnu != null) {
				StopCoroutine(hintFadeIEnu);
			}
			hintFadeIEnu = _HideHintSection();
			StartCoroutine(hintFadeIEnu);
		}
	}

	private IEnumerator _HideHintSection() {
		float duration = 0.1f;
		float timer = Time.time + duration;
		while (timer >= Time.time) {
			hintSection.alpha = Mathf.SmoothStep(1f, 0f, ((Time.time + duration) - timer) / duration);

			yield return new WaitForEndOfFrame();
		}
		hintSection.alpha = 0f;

		hintSection.gameObject.SetActive(false);

		if (hintPrevSelected != null) {
			EventSys.current.SetSelectedGameObject(hintPrevSelected);
		}
		hintPrevSelected = null;

		hintFadeIEnu = null;
	}

	/// <summary>
	/// Hides the current page and shows the next, wrapping from the last page to the first.
	/// </summary>
	public void NextHintPage() {
		if (hintPages != null) {
			if (curHintPage < hintPages.Length) {
				hintPages[curHintPage].alpha = 0f;
			}
			curHintPage++;
			if (curHintPage >= hintPages.Length) {
				curHintPage = 0;
			}
			if (curHintPage >= 0 && curHintPage < hintPages.Length) {
				hintPages[curHintPage].alpha = 1f;
			}
		}
	}

	/// <summary>
	/// Hides the current page and shows the previous one, wrapping from the first page to the last.
	/// </summary>
	public void PreviousHintPage() {
		if (hintPages != null) {
			if (curHintPage < hintPages.Length) {
				hintPages[curHintPage].alpha = 0f;
			}
			curHintPage--;
			if (curHintPage < 0) {
				curHintPage = hintPages.Length - 1;
			}
			if (curHintPage >= 0 && curHintPage < hintPages.Length) {
				hintPages[curHintPage].alpha = 1f;
			}
		}
	}

	/// <summary>
	/// Waits two ends of frame, one more than the selection started by SetupProfiler, so that
	/// selection already exists when ShowHintSection saves it.
	/// </summary>
	private IEnumerator _DelayedShowHint() {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		ShowHintSection();
	}
	#endregion

	#region Demo Section
	private void SetupDemoSection() {
		if (demoSection != null) {
			demoSection.alpha = 0f;
			demoSection.interactable = false;
			demoSection.blocksRaycasts = false;
		}
	}

	/// <summary>
	/// Shows the demo stop screen, clears the hover state of the current selection and moves focus
	/// to the continue button.
	/// </summary>
	private void ShowDemoSection() {
		if (demoSection != null) {
			demoSection.alpha = 1f;
			demoSection.interactable = true;
			demoSection.blocksRaycasts = true;
		}
		if (demoContinueButton != null) {
			if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null) {
				UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().OnPointerExit(null);
			}
			demoContinueButton.Select();
		}
	}
	#endregion

	#region Tutorial objectives
	private void SetupTutorialObjectives() {
		if (tutorialObjectiveIEnu != null) {
			StopCoroutine(tutorialObjectiveIEnu);
			tutorialObjectiveIEnu = null;
		}
		// Objective numbering starts at 0 each time the profiler opens.
		curTutorialObjective = 0;
		SetCurrentTutorialObjective();
	}

	/// <summary>
	/// Applies the current objective, which only level 0 uses. Objective 2 starts the profiler
	/// tutorial sequence and objective 3 the completion one, and the check button stays disabled
	/// before objective 2. The panel hides once the completion flag is recorded; other levels hide
	/// it and enable checking.
	/// </summary>
	private void SetCurrentTutorialObjective() {
		if (tutorialObjectiveWrapper != null) {
			if (_api.progressData.curLevel == 0) {
				if (curTutorialObjective == 2) {
					_api.tutorialManager.PlayTutorialSequence("profiler");
				}
				else if (curTutorialObjective == 3) {
					_api.tutorialManager.PlayTutorialSequence("profilerComplete");
				}

				if (checkCluesButton != null) {
					if (curTutorialObjective >= 2) {
						checkCluesButton.interactable = true;
					}
					else {
						checkCluesButton.interactable = false;
					}
				}
				
				if (!_api.progressData.tutorialState.tutorialFlagsReached.Contains("profilerComplete")) {
					tutorialObjectiveWrapper.SetActive(true);

					if (tutorialObjectiveText != null) {
						// Objective strings are localisation keys that fall back to themselves.
						tutorialObjectiveText.text = _api.local.GetStringValue(tutorialObjectives[curTutorialObjective], tutorialObjectives[curTutorialObjective]);
					}
					if (tutorialObjectiveDoneCheck != null) {
						tutorialObjectiveDoneCheck.fillAmount = 0f;
					}
				}
				else {
					tutorialObjectiveWrapper.SetActive(false);
				}
			}
			else {
				tutorialObjectiveWrapper.SetActive(false);
				if (checkCluesButton != null) {
					checkCluesButton.interactable = true;
				}
			}
		}
	}

	/// <summary>
	/// Advances only when target is the next objective, so out-of-order triggers are ignored:
	/// removing a clue before placing one does nothing. With a tick image present, the tick
	/// animates before the next objective shows.
	/// </summary>
	private void ShowNextTutorialObjective(int target) {
		if (curTutorialObjective + 1 == target) {
			curTutorialObjective = target;

			if (tutorialObjectiveIEnu != null) {
				StopCoroutine(tutorialObjectiveIEnu);
			}
			if (tutorialObjectiveDoneCheck != null) {
				tutorialObjectiveIEnu = _AnimateObjectiveComplete();
				StartCoroutine(tutorialObjectiveIEnu);
			}
			else {
				SetCurrentTutorialObjective();
			}
		}
	}

	/// <summary>
	/// Fills the tick over OBJECTIVE_FADE_SPEED seconds, pauses 0.1 seconds, then shows the
	/// objective that is now current.
	/// </summary>
	private IEnumerator _AnimateObjectiveComplete() {
		float timer = Time.time + OBJECTIVE_FADE_SPEED;
		while (timer >= Time.time) {
			tutorialObjectiveDoneCheck.fillAmount = Mathf.SmoothStep(0f, 1f, ((Time.time + OBJECTIVE_FADE_SPEED) - timer) / OBJECTIVE_FADE_SPEED);

			yield return new WaitForEndOfFrame();
		}
		tutorialObjectiveDoneCheck.fillAmount = 1f;

		yield return new WaitForSeconds(0.1f);

		SetCurrentTutorialObjective();
		tutorialObjectiveIEnu = null;
	}
	#endregion
	#endregion
}

/*
 * Runs the in-game pause screen: a top-level tab menu, a loadout page (equipped upgrades, chalk
 * doodles, enhancement cards, counters and curse text), a collectibles browser and an evidence
 * browser, plus the options, continue-confirm, photo-mode and hint overlays. Initialize caches the
 * API singleton and hooks level unloading to HidePauseMenu, and Clear undoes that hook. Reset,
 * reached through ShowPauseMenu, rebuilds every page from player state and progress data;
 * HidePauseMenu releases what the open menu loaded. Pages are switched by setting CanvasGroup
 * alpha, interactable and blocksRaycasts, and Update, ControllerCheck, EscButtonPress and
 * ShowHintSection read those alphas to learn which page is open. Splash art loads in coroutines
 * whose handles are kept in fields so a rebuild or hide can stop them. Selection changes go
 * through SelectObject, which waits until the end of the frame so highlights redraw.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.PlayerController;
using Dollhouse.Mapgen;
using Dollhouse.AI;

// Class to control pause and loading menu
public class PauseMenuController : MonoBehaviour
{
    // Common variables
    [Header("Global Variables")]
    public CanvasGroup pauseMenu;
    /// <summary>
    /// Filled by Reset only in single player, where it reads like "3-2" from the level index; in
    /// multiplayer it is set to an empty string.
    /// </summary>
    public Text chapterNumber;
    public Text chapterNameText;
    public Text versionNumber;
    public Selectable augmentDefaultSelectable;
    public Selectable chalkDefaultSelectable;
    public Button defaultBackSelectable;
    public Text evidenceBonusExpText;
    [SerializeField] GameObject knifeIcon;
    [SerializeField] Image masterKey;

    /// <summary>
    /// Cached API singleton set by Initialize. Most methods here dereference it directly, so
    /// Initialize has to run before Reset, Update's input handling or any button callback.
    /// </summary>
    DollhouseAPI _api;

    [Header("Flow Control Variables")]
    [SerializeField] CanvasGroup threeTabSection;
    [SerializeField] CanvasGroup loadoutSection;
    [SerializeField] CanvasGroup collectibleSection;
    [SerializeField] CanvasGroup evidenceSection;
    [SerializeField] GameObject collectibleButtonSet;
    [SerializeField] GameObject evidenceButtonSet;
    [SerializeField] Selectable[] threeTabButtons;
    [SerializeField] Selectable defaultThreeTabSelect;
    [SerializeField] Selectable defaultLoadoutSelect;
    public Selectable optionButton;
    /// <summary>
    /// Control that was selected when the options overlay opened, so CloseOptionsMenu can give
    /// focus back to it. It is overwritten only when something was selected at that moment.
    /// </summary>
    Selectable optionPrevSelectable;

    [Header("Loadout Page Variables")]
    public CanvasGroup loadoutPage;
    public CanvasGroup loadoutInfoSection;

    public GameObject memoriesSection;
    public GameObject tapesSection;
    public GameObject mpMemoriesSection;

    // Counters
    public Text cluesCounterText;
    public Text keysCounterText;
    public Text essenceCounterText;
    public Text chalkCounterText;
    public Text reelCounterText;
    [SerializeField] Text healthCounterText;
    public Image purifiedIconImage;
    public Text purifiedCounterText;
    public Image blacklistIconImage;
    public Text blacklistCounterText;
    public Image cleansedIconImage;
    public Text cleansedCounterText;
    public Text tokenCounterText;
    public Text flashCounterText;
    public Text timerText;
    public CanvasGroup timerSection;

    /// <summary>
    /// Icon slots for upgrades that are in the upgrade data's cached unlock set but not in the
    /// progress data's unlock set. SetupLoadoutPage fills them from the front and hides the rest.
    /// </summary>
    [SerializeField] RawImage[] loadoutCleansedIcons;

    public Color defaultLoadoutColor;
    public RectTransform loadoutWrapper;
    public RawImage[] loadoutIconSlots;
    public Image[] chalkLoadoutSlots;
    /// <summary>
    /// Tinted with loadoutMonsterShowColour for indices below the number of filled loadout slots
    /// and made clear for the others, so they track how many upgrades are on display.
    /// </summary>
    public Image[] loadoutMonsterDisableImages;

    public CanvasGroup loadoutMonsterExplain;
    public Color loadoutMonsterShowColour;

    [SerializeField] RawImage loadoutIconImage;
    [SerializeField] Text loadoutTitleText;
    [SerializeField] Text loadoutFlavourText;
    [SerializeField] Text loadoutDetailText;
    [SerializeField] Image loadoutCooldownIcon;
    [SerializeField] Text loadoutCooldownText;
    [SerializeField] Image loadoutCostIcon;
    [SerializeField] Text loadoutCostText;
    [SerializeField] Image loadoutDurationIcon;
    [SerializeField] Text loadoutDurationText;

    [SerializeField] Text chalkTitleText;
    [SerializeField] Text abilityTitleText;
    [SerializeField] Color fadedTitleColor;

    /// <summary>
    /// Enhancement card buttons. Index i is active only while enhCardData holds more than i
    /// entries; enhCardFaces and enhCardCount use the same indexing.
    /// </summary>
    [SerializeField] GameObject[] enhCardButtons;
    [SerializeField] Image[] enhCardFaces;
    [SerializeField] Text[] enhCardCount;

    [SerializeField] CanvasGroup enhCardSection;
    [SerializeField] Text enhCardNameText;
    [SerializeField] Text enhCardDetailsText;
    [SerializeField] Image enhCardSplash;
    [SerializeField] Sprite enhCardBack;
    /// <summary>
    /// Compact list of owned enhancement card kinds, one entry per kind with a nonzero count. Card
    /// position i is therefore the i-th owned kind, not a fixed kind.
    /// </summary>
    List<CollectibleUIData> enhCardData;

    [SerializeField] GameObject curseSection;
    [SerializeField] Text curseText;

    [SerializeField] GameObject equippedBarBackSection;
    [SerializeField] GameObject enhCardBarBackSection;

    // Used to store loadout information selected
    LoadoutInfo[] loadoutInfo;
    /// <summary>
    /// loadoutInfo and loadoutChalk mirror loadoutIconSlots and chalkLoadoutSlots one to one.
    /// SetupLoadoutPage rebuilds both on each opening, and the Update*LoadoutInfo click handlers
    /// read them by slot index to fill the info panel.
    /// </summary>
    LoadoutInfo[] loadoutChalk;
    /// <summary>
    /// Icon and texts shown in the info panel for one loadout slot. An empty string in any text
    /// field makes UpdateLoadoutInformation hide that row.
    /// </summary>
    class LoadoutInfo
    {
        public Texture2D icon;
        public string name;
        public string flavour;
        public string details;
        public string cooldown;
        public string cost;
        public string duration;

        /// <summary>
        /// Every string field starts empty, not null, which matters: UpdateLoadoutInformation reads
        /// Length on cooldown, cost and duration with no null check, and chalk slots and augment
        /// slots never set those fields.
        /// </summary>
        public LoadoutInfo()
        {
            name = string.Empty;
            flavour = string.Empty;
            details = string.Empty;
            cooldown = string.Empty;
            cost = string.Empty;
            duration = string.Empty;
        }
    }

    [Header("Header Variables")]
    [SerializeField] CanvasGroup expSection;
    [SerializeField] Image expBar;
    [SerializeField] Text prevLevelText;
    [SerializeField] Text nextLevelText;
    [SerializeField] Text expText;
    //CHANGED - added level decorations
    [SerializeField] Image curLevelDecoration;

    [Header("Continue Splash Variables")]
    [SerializeField] CanvasGroup continueSplashSection;
    [SerializeField] Button continueBackButton;

    [Header("Objective Variables")]
    [SerializeField] CanvasGroup objectiveSection;
    [SerializeField] Text objectiveTitleText;

    [Header("Collectible Variables")]
    [SerializeField] Image[] collectibleTypeImages;
    /// <summary>
    /// Resource paths for the collectible type icons. Its length is also the wrap-around count used
    /// by IncrementCollectibleType and DecrementCollectibleType.
    /// </summary>
    [SerializeField] string[] collectibleTypeIconPath;

    [SerializeField] Text collectibleTypeTitleText;
    /// <summary>
    /// Localisation keys for the heading of each collectible type, indexed by type slot; a key with
    /// no translation is shown as the key itself.
    /// </summary>
    [SerializeField] string[] collectibleTypeTitleLocalID;

    [SerializeField] RectTransform collectibleDisplaySpace;
    [SerializeField] RectTransform collectibleDisplaySpaceMask;
    [SerializeField] GameObject collectibleEntryPrefab;
    /// <summary>
    /// Buttons instantiated from collectibleEntryPrefab for the type currently shown, in the same
    /// order as curCollectData, so a button's list index is also its data index.
    /// </summary>
    List<Button> collectibleItemsUI;

    /// <summary>
    /// Template deep-cloned into any collectible type that ends up with no entries, so each type
    /// list has at least one row to select.
    /// </summary>
    [SerializeField] CollectibleUIData emptyCollectibleData;
    /// <summary>
    /// Per-type detail panels indexed by the CollectibleTypes value of the entry cast to int.
    /// collectibleInfoSplash, collectibleInfoRawSplash, collectibleInfoExtraInfo and
    /// collectibleInfoFlares share that indexing, and ShowCollectibleItem makes only the matching
    /// panel visible.
    /// </summary>
    [SerializeField] CanvasGroup[] collectibleTypeInfoSection;
    [SerializeField] Image[] collectibleInfoSplash;
    [SerializeField] RawImage[] collectibleInfoRawSplash;
    [SerializeField] Text[] collectibleInfoExtraInfo;
    [SerializeField] CanvasGroup[] collectibleInfoFlares;
    [SerializeField] Image collectibleIconImage;
    [SerializeField] Text collectibleInfoTitleText;
    [SerializeField] Text collectibleInfoBodyText;

    [SerializeField] string cluesPhotoPath;
    /// <summary>
    /// Indexed by the theme code 0 to 6 that SetupCollectibleSection derives from the map theme of
    /// each collected tape.
    /// </summary>
    [SerializeField] string[] emilyTapePhotoPath;
    /// <summary>
    /// stationPhotoPath and the station title, body, extra and exp string arrays are parallel to
    /// saveWrapper.stationsSighted: entry i describes station i.
    /// </summary>
    [SerializeField] string[] stationPhotoPath;
    [SerializeField] string[] stationTitleString;
    [SerializeField] string[] stationBodyString;
    [SerializeField] string[] stationExtraString;
    [SerializeField] string[] stationExpString;
    /// <summary>
    /// Indexed by the remapped value SetupCollectibleSection picks for each row of
    /// saveWrapper.photoCollected, not by the row itself. Inside each item, splashPath and
    /// descLocal are indexed by the photo slot within that row.
    /// </summary>
    [SerializeField] PhotoUIData[] photoUIDatas;

    /// <summary>
    /// One list of collectible entries per type slot, sized to collectibleTypeImages and allocated
    /// once, then cleared and refilled by SetupCollectibleSection on each opening. Slots in use: 0
    /// pickups, 1 stations, 2 recordings, 3 clues, 4 tapes, 5 photos, 6 vinyl.
    /// </summary>
    List<CollectibleUIData>[] collectibleDatas;
    /// <summary>
    /// Reference to the collectibleDatas list of the type on screen, not a copy, so preview
    /// textures the recordings loader adds later appear through it.
    /// </summary>
    List<CollectibleUIData> curCollectData;
    /// <summary>
    /// Set to -1 by setup so the first ShowTargetCollectibleType(0) passes its same-type guard.
    /// </summary>
    int curCollectibleTypePos;
    int curCollectibleItemPos;
    /// <summary>
    /// Handle of the running recordings loader so a new setup can stop it; the loader sets it back
    /// to null when it finishes.
    /// </summary>
    IEnumerator recordingsAsyncIEnu;

    //CHANGED - Modified Evidence Logic Entirely
    [Header("Evidence Variables")]
    [SerializeField] Image[] evidenceSelectIcons;
    [SerializeField] string[] evidenceTypeIconPaths;
    /// <summary>
    /// Loaded from evidenceTypeIconPaths. Its length is the number of evidence categories, bounding
    /// ShowTargetEvidenceType and the wrap in Increment/DecrementEvidenceType.
    /// </summary>
    Sprite[] evidenceTypeIcons;
    [SerializeField] Color defaultSelectionTypeColour;
    [SerializeField] Color selectedSelectionTypeColour;

    [SerializeField] Text curEvidenceText;
    [SerializeField] string[] curEvidenceTypeLocalID;

    /// <summary>
    /// Index 0 is the unlit pip sprite; indices 1 to 4 are the lit sprites for pips one to four,
    /// chosen by SetupEvidenceProgressState from the evidence level.
    /// </summary>
    [SerializeField] Sprite[] evidenceProgressStates;
    /// <summary>
    /// Row buttons for the evidence list. evidenceItemText, evidenceWrapper, evidenceProgressBar
    /// and the four pip arrays share this row indexing.
    /// </summary>
    [SerializeField] Button[] evidenceItemButton;
    [SerializeField] Text[] evidenceItemText;
    [SerializeField] GameObject[] evidenceWrapper;
    [SerializeField] Image[] evidenceProgressBar;
    [SerializeField] Image[] evidenceProgressState1;
    [SerializeField] Image[] evidenceProgressState2;
    [SerializeField] Image[] evidenceProgressState3;
    [SerializeField] Image[] evidenceProgressState4;

    [SerializeField] Image targetSplash;
    [SerializeField] Image evidenceTypeIcon;
    [SerializeField] Text evidenceTitleText;
    [SerializeField] Text evidenceBodyText;
    [SerializeField] Text evidenceExpText;
    [SerializeField] GameObject evidenceBonusExpCrossbar;

    /// <summary>
    /// Placeholder row added when the chosen category has no matching progress record.
    /// </summary>
    [SerializeField] EvidenceUIData evidenceEmptyList;

    /// <summary>
    /// The seven evidence data arrays hold shared objects that are changed at runtime:
    /// ShowTargetEvidenceType writes exp and level into them, the async loader writes splash, and
    /// CleanupEvidenceSection resets splash and exp on hide.
    /// </summary>
    [SerializeField] EvidenceUIData[] evidenceDataMonster;
    [SerializeField] EvidenceUIData[] evidenceDataManni;
    [SerializeField] EvidenceUIData[] evidenceDataPenalty;
    [SerializeField] EvidenceUIData[] evidenceDataWall;
    [SerializeField] EvidenceUIData[] evidenceDataTrap;
    /// <summary>
    /// Also read by SetupCollectibleSection: pickup collectible i takes its splash path and text
    /// keys from entry i, so this array lines up with saveWrapper.pickupsCollected.
    /// </summary>
    [SerializeField] EvidenceUIData[] evidenceDataPickup;
    [SerializeField] EvidenceUIData[] evidenceDataEmily;

    /// <summary>
    /// Set to -1 by setup so the first ShowTargetEvidenceType(0) passes its same-category guard.
    /// </summary>
    int curEvidenceTypePos;
    /// <summary>
    /// Rows of the category on screen, in display order. It holds references to the shared evidence
    /// data objects, so level and exp written through it change those objects too.
    /// </summary>
    List<EvidenceUIData> curEvidenceTypeDatas;
    /// <summary>
    /// Handle of the splash loader coroutine; the loader clears it on completion and
    /// CleanupEvidenceSection clears it when stopping the loader.
    /// </summary>
    IEnumerator evidenceAsyncIEnu;

    //CHANGED - Pause Menu Audio
    [Header("Audio Section")]
    public AudioSource pauseMenuSoundSource;
    /// <summary>
    /// Both clips go through PlayTargetAudio, which restarts the single source, so a later sound
    /// cuts off an earlier one.
    /// </summary>
    [SerializeField] AudioClip selectingAudioClip;
    [SerializeField] AudioClip backAudioClip;

    //CHANGED - Hint Section Rework
    [Header("Hint Variables")]
    [SerializeField] CanvasGroup hintSection;
    [SerializeField] Image hintGradient;
    [SerializeField] string hintGradientSpritePath;
    [SerializeField] Image hintSplash;
    /// <summary>
    /// Indexed by hint type: 0 for the tab menu, 1 loadout, 2 collectibles, 3 evidence, as chosen
    /// in ShowHintSection. hintBodyLocalID uses the same indexing.
    /// </summary>
    [SerializeField] string[] hintSpritesPaths;
    [SerializeField] Text hintBodyText;
    [SerializeField] string[] hintBodyLocalID;
    /// <summary>
    /// Selection saved when the hint overlay opens and restored when its fade-out ends.
    /// </summary>
    GameObject hintPrevSelected;
    /// <summary>
    /// Non-null while a hint fade runs; ToggleHintSection ignores input during that time, so a show
    /// and a hide can't interleave.
    /// </summary>
    IEnumerator hintFadeIEnu;

    [Header("Tutorial Objective Variables")]
    [SerializeField] Image itemsTutorialImage;
    [SerializeField] Image evidenceTutorialImage;

    //CHANGED - Controller reworks, logic reworks
    // Resets the Menu to initial state
    public void Reset()
    {
        // Reactivates the object that Initialize and HidePauseMenu deactivate, so Update runs
        // again; it has to come before the setup calls below, since some of them start coroutines,
        // which Unity refuses on an inactive object.
        gameObject.SetActive(true);

        // Both stay empty when the API is missing; the number also stays empty in multiplayer.
        string chapterName = string.Empty;
        string chapterNum = string.Empty;

        // Update chapter name and chapter number text
        if (_api != null)
        {
            // Single player takes the name from the current level's settings, keyed by story type,
            // and falls back to the raw key when localisation returns nothing. The number counts
            // two levels per chapter: level index 5 gives 5/2+1 = 3 and 5%2+1 = 2, so "3-2".
            if (_api.gameManager.IsSinglePlayer)
            {
                chapterName = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].loadingNameID[_api.progressData.curStoryType], string.Empty);
                if(chapterName == null || chapterName == String.Empty)
                {
                    chapterName = _api.levelSettings[_api.progressData.curLevel].loadingNameID[_api.progressData.curStoryType];
                }
                chapterNum = (_api.progressData.curLevel / 2 + 1) + "-" + (_api.progressData.curLevel % 2 + 1);
            }
            else
            {
                // Multiplayer looks through the UI map name entries for those whose theme matches
                // the versus map; when several match, the last one wins.
                for (int i = 0; i < _api.UI.mapNames.Length; i++)
                {
                    if (_api.gameManager.versusLevelSettings.mapgenSettings.type == _api.UI.mapNames[i].theme)
                    {
                        // The text pair is picked by GetRandomLocalStringPair, given the map
                        // generation seed; only the localised text is used, so an untranslated key
                        // leaves the name empty.
                        chapterName = _api.local.GetStringValue(_api.UI.mapNames[i].GetRandomLocalStringPair(_api.mapgen.Settings.seed).localID, string.Empty);
                    }
                }
            }
        }

        // Null check to avoid missing text error
        if (chapterNameText != null)
            chapterNameText.text = chapterName;
        if (chapterNumber != null)
            chapterNumber.text = chapterNum;

        // Open up pause menu blocking input
        if ( pauseMenu == null )
            pauseMenu = gameObject.GetComponent< CanvasGroup >();
        // Update treats an alpha of exactly 1 as the open state when deciding whether to poll
        // controller input.
        pauseMenu.alpha = 1;
        pauseMenu.interactable = true;
        pauseMenu.blocksRaycasts = true;

        // These four run in both modes. SetupLoadoutPage reads the local player entity's state, so
        // that entity has to exist when the menu opens.
        SetupLoadoutPage();
        SetupExpSection();
        SetupContinueSplashVariables();
        SetupObjectiveSection();

        // Display knife
        if (knifeIcon != null)
        {
            // Shown only when the current level index is 15.
            if (_api.progressData.curLevel == 15)
            {
                knifeIcon.SetActive(true);
            }
            else
            {
                knifeIcon.SetActive(false);
            }
        }

        // Display master key
        if (masterKey != null)
        {
            // Shown at full colour when the level progress flags include the master key; otherwise
            // it is made invisible with a clear colour rather than deactivated.
            if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey))
            {
                masterKey.color = Color.white;
            }
            else
            {
                masterKey.color = Color.clear;
            }
        }

        // Opens the starting page: the tab menu in single player, the loadout page in multiplayer.
        SetupFlowControls();

        // Collectible and evidence lists are built only in single player; multiplayer starts on
        // the loadout page and never reaches those pages through the tab menu.
        if (_api.gameManager.IsSinglePlayer)
        {
            SetupCollectibleSection();
            SetupEvidenceSection();
        }

        // The hint overlay is reset and both tutorial pointer images are hidden first, so the
        // tutorial check below only has to decide which one to turn back on.
        SetupHintSection();
        if (itemsTutorialImage != null)
            itemsTutorialImage.gameObject.SetActive(false);
        if (evidenceTutorialImage != null)
            evidenceTutorialImage.gameObject.SetActive(false);

        // In the tutorial each pointer shows only between two flags: the items pointer after
        // "useFlashOnWall" and before "analyzeIntro", the evidence pointer after "analyzeWall" and
        // before "analyzedAll". ShowFlowMenu plays the sequence carrying the closing flag's name
        // when the matching page opens.
        if (_api.gameManager.IsSinglePlayer && _api.mapgen.isTutorial)
        {
            if (_api.progressData.tutorialState.tutorialFlagsReached.Contains("useFlashOnWall")
                && _api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeIntro") == false
                && itemsTutorialImage != null)
                itemsTutorialImage.gameObject.SetActive(true);
            if (_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeWall")
                && _api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzedAll") == false
                && evidenceTutorialImage != null)
                evidenceTutorialImage.gameObject.SetActive(true);
        }
    }

    void Start()
    {
        if (evidenceBonusExpText != null)
            evidenceBonusExpText.text = "+90 " + _api.local.GetStringValue("exptext", "EXP");
    }

    public void Initialize()
    {
        // Must run before anything else here touches _api; Reset, Update and the button handlers
        // assume it is set.
        _api = Singleton<DollhouseAPI>.Instance;
        if (_api != null)
        {
            // Level unloading closes the menu through HidePauseMenu. Clear removes this same
            // handler, so Initialize and Clear are meant to be called in pairs to avoid a double
            // subscription.
            _api.LevelUnloadProcessEvent += HidePauseMenu;
        }

        if (versionNumber != null)
        {
            versionNumber.text = "v." + _api.version;
        }

        // Starts inactive; Reset reactivates it when the menu is shown.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Counterpart of Initialize: detaches HidePauseMenu from the level unload event.
    /// </summary>
    public void Clear()
    {
        if (_api != null)
        {
            _api.LevelUnloadProcessEvent -= HidePauseMenu;
        }
    }

    // Used to update mission time
    void Update()
    {
        // The timer is split into minutes, seconds and hundredths: 125.5 seconds gives
        // floor(0.5*100) = 50, floor(125.5 % 60) = 5 and floor(125.5/60) = 2, shown as "02:05:50".
        if (_api != null && timerText != null)
        {
            // More complex calculation to get specific quotations
            int milliseconds = Mathf.FloorToInt((_api.progressData.countDownTimer - Mathf.Floor(_api.progressData.countDownTimer)) * 100);
            int seconds = Mathf.FloorToInt(_api.progressData.countDownTimer % 60);
            int minutes = Mathf.FloorToInt(_api.progressData.countDownTimer / 60);

            timerText.text = minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + milliseconds.ToString("00");
        }

        // Input is polled only at alpha exactly 1, so the options overlay (alpha 0) and the short
        // 0.99 phase after closing it both suppress it.
        if (pauseMenu != null && pauseMenu.alpha == 1)
        {
            // Check controller input
            ControllerCheck();
        }
    }

    // Handles to close the ESC setting
    public void QuitGame()
    {
        // Plays the confirm sound, then raises the API's level quit event; the listeners of that
        // event do the actual quitting.
        PlayTargetAudio(selectingAudioClip);
        _api.LevelQuitEvent.Invoke();
    }

    public void ResetGame()
    {
        PlayTargetAudio(selectingAudioClip);
    }

    /// <summary>
    /// Polls the API's player action set on each frame the menu is fully visible. Each check uses
    /// WasReleased, so an action fires once per release rather than every frame it is held.
    /// </summary>
    private void ControllerCheck()
    {
        // Cancel closes the topmost layer first: the continue splash, then the hint overlay, and
        // only when neither is visible does it act like the Esc button.
        if (_api.playerActions.Cancel.WasReleased)
        {
            if (continueSplashSection.alpha > 0)
            {
                HideContinueSplash();
            }
            else if (hintSection != null && hintSection.alpha > 0)
            {
                HideHintSection();
            }
            else
            {
                // Close pause menu
                EscButtonPress();
            }
        }

        // While the hint overlay is even partly visible, options, continue, photo mode and
        // category cycling are blocked; the hint toggle and wheel navigation below still work.
        if (!(hintSection != null && hintSection.alpha > 0))
        {
            if (_api.playerActions.UIAction3.WasReleased)
            {
                ShowOptionsMenu();
            }
            if (_api.playerActions.UIAction4.WasReleased)
            {
                ShowContinueSplash();
            }
            if (_api.playerActions.UIR2.WasReleased)
            {
                ShowPhotoMode();
            }
            // Shoulder buttons cycle categories on whichever of the evidence or collectible pages
            // is open; the evidence page is checked first.
            if (_api.playerActions.UIR1.WasReleased)
            {
                if (evidenceSection.alpha > 0)
                {
                    IncrementEvidenceType();
                }
                else if (collectibleSection.alpha > 0)
                {
                    IncrementCollectibleType();
                }
            }
            if (_api.playerActions.UIL1.WasReleased)
            {
                if (evidenceSection.alpha > 0)
                {
                    DecrementEvidenceType();
                }
                else if (collectibleSection.alpha > 0)
                {
                    DecrementCollectibleType();
                }
            }
        }
        if(_api.playerActions.UIR3.WasReleased)
        {
            ToggleHintSection();
        }

        // On the evidence page the mouse wheel moves the selection one step up or down through the
        // selected control's navigation neighbours; nothing happens when nothing is selected or
        // there is no neighbour.
        if (evidenceSection.alpha > 0)
        {
            if (_api.playerActions.MouseWheelUp.WasReleased)
            {
                GameObject current = EventSystem.current.currentSelectedGameObject;
                if (current != null)
                {
                    Selectable next = current.GetComponent<Selectable>().FindSelectableOnUp();
                    if (next != null)
                    {
                        next.Select();
                    }
                }
            }
            if (_api.playerActions.MouseWheelDown.WasReleased)
            {
                GameObject current = EventSystem.current.currentSelectedGameObject;
                if (current != null)
                {
                    Selectable next = current.GetComponent<Selectable>().FindSelectableOnDown();
                    if (next != null)
                    {
                        next.Select();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Selection helper used throughout; null targets are skipped and the real selection is
    /// deferred to a coroutine.
    /// </summary>
    private void SelectObject(Selectable target)
    {
        if(target != null)
        {
            StartCoroutine(_SelectObject(target));
        }
    }

    private IEnumerator _SelectObject(Selectable target)
    {
        // Clearing first matters because the event system ignores a request to select what is
        // already selected. After the clear and a wait to the end of the frame, Select raises the
        // select events again and the highlight is redrawn.
        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        target.Select();
    }

    /// <summary>
    /// Pointer-enter handler: hovering a button moves the keyboard and pad selection onto it, so
    /// mouse and pad highlights stay on one control. The event data is cast to PointerEventData
    /// unchecked, so this handler belongs on pointer events only.
    /// </summary>
    public void SelectOnHover(BaseEventData input)
    {
        PointerEventData data = (PointerEventData)input;
        Button target = data.pointerEnter.GetComponent<Button>();
        if (target != null)
        {
            SelectObject(target);
        }
    }

    // Show pause menu (Invoked)
    public void ShowPauseMenu()
    {
        // Named entry point for opening the menu; all the work happens in Reset.
        Reset();
    }

    // Hides Pause Menu (Invoked)
    public void HidePauseMenu()
    {
        // Makes the menu invisible and input-transparent, then releases what the open menu loaded:
        // hint sprites and fade, collectible entries and buttons, evidence splashes, exp and
        // loader.
        pauseMenu.alpha = 0;
        pauseMenu.interactable = false;
        pauseMenu.blocksRaycasts = false;

        CleanupHintSection();
        CleanupCollectibleSection();
        CleanupEvidenceSection();

        if(_api.levelLoaded && _api.localPlayerEntity != null)
        {
            _api.localPlayerEntity.GetComponent<PlayerController>().PreventFlash();
        }

        // Deactivating the object stops Update and any coroutine still running on it.
        gameObject.SetActive(false);

        // Refreshes the HUD tooltips once the menu has gone away.
        _api.UI.hudDisplay.SetTooltipDisplay();
    }

    // Button handling ESC settings on the pause menu
    public void EscButtonPress()
    {
        // Without the API it can only hide itself. With it, single player steps back from a
        // sub-page to the tab menu and a second press closes the menu; multiplayer closes at once.
        // Closing goes through the local player's StopInGameMenu for the pause state rather than
        // calling HidePauseMenu here.
        if (_api != null)
        {
            if (_api.gameManager.IsSinglePlayer)
            {
                if ((loadoutSection != null && loadoutSection.alpha > 0) ||
                    (collectibleSection != null && collectibleSection.alpha > 0) ||
                    (evidenceSection != null && evidenceSection.alpha > 0))
                {
                    ShowFlowMenu(0);
                }
                else
                {
                    _api.localPlayer.StopInGameMenu(GameState.PauseMenu);
                }
            }
            else
            {
                _api.localPlayer.StopInGameMenu(GameState.PauseMenu);
            }
        }
        else
        {
            HidePauseMenu();
        }

        // ShowFlowMenu already played the select sound; this call restarts the source with the
        // back sound, so stepping back is heard as the back sound only.
        PlayTargetAudio(backAudioClip);
    }

    private void SetupFlowControls()
    {
        if (_api.gameManager.IsSinglePlayer)
        {
            ShowFlowMenu(0);
        }
        else
        {
            ShowFlowMenu(1);
        }
    }

    /// <summary>
    /// Page indices: 0 tab menu, 1 loadout, 2 collectibles, 3 evidence. Any other value leaves
    /// every page hidden and only plays the sound.
    /// </summary>
    public void ShowFlowMenu(int target)
    {
        // Everything is hidden first so at most one page is open afterwards.
        HideFlowMenu();

        if (target == 0)
        {
            if (threeTabSection != null)
            {
                threeTabSection.alpha = 1;
                threeTabSection.interactable = true;
                threeTabSection.blocksRaycasts = true;
            }
            if( defaultThreeTabSelect != null)
            {
                SelectObject(defaultThreeTabSelect);
            }
        }
        else if (target == 1)
        {
            if (loadoutSection != null)
            {
                loadoutSection.alpha = 1;
                loadoutSection.interactable = true;
                loadoutSection.blocksRaycasts = true;
            }
            if (defaultLoadoutSelect != null)
            {
                SelectObject(defaultLoadoutSelect);
            }
        }
        else if (target == 2)
        {
            if (collectibleSection != null)
            {
                collectibleSection.alpha = 1;
                collectibleSection.interactable = true;
                collectibleSection.blocksRaycasts = true;
            }
            if (collectibleButtonSet != null)
            {
                collectibleButtonSet.SetActive(true);
            }
            // Jumps to collectible type 0. This relies on SetupCollectibleSection having run,
            // which Reset does only in single player; if type 0 is already current, the guard in
            // ShowTargetCollectibleType keeps the existing rows and selection.
            ShowTargetCollectibleType(0);

            // In the tutorial, opening this page starts the sequence "analyzeIntro"; the evidence
            // page below does the same with "analyzedAll".
            if(_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("analyzeIntro");
            }
        }
        else if (target == 3)
        {
            if (evidenceSection != null)
            {
                evidenceSection.alpha = 1;
                evidenceSection.interactable = true;
                evidenceSection.blocksRaycasts = true;
            }
            if (evidenceButtonSet != null)
            {
                evidenceButtonSet.SetActive(true);
            }
            // Same pattern for evidence: category 0 is requested, and if it is already current the
            // existing list and selection are left as they were.
            ShowTargetEvidenceType(0);

            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("analyzedAll");
            }
        }

        PlayTargetAudio(selectingAudioClip);
    }

    private void HideFlowMenu()
    {
        // The tab buttons' deselect and pointer-exit handlers are called directly with null event
        // data to drop any hover or selected look while their panel is hidden; each entry of
        // threeTabButtons has to be assigned.
        for(int i = 0; i < threeTabButtons.Length; i++)
        {
            threeTabButtons[i].OnDeselect(null);
            threeTabButtons[i].OnPointerExit(null);
        }

        if (threeTabSection != null)
        {
            threeTabSection.alpha = 0;
            threeTabSection.interactable = false;
            threeTabSection.blocksRaycasts = false;
        }
        if (loadoutSection != null)
        {
            loadoutSection.alpha = 0;
            loadoutSection.interactable = false;
            loadoutSection.blocksRaycasts = false;
        }
        if (collectibleSection != null)
        {
            collectibleSection.alpha = 0;
            collectibleSection.interactable = false;
            collectibleSection.blocksRaycasts = false;
        }
        if (evidenceSection != null)
        {
            evidenceSection.alpha = 0;
            evidenceSection.interactable = false;
            evidenceSection.blocksRaycasts = false;
        }
        if (collectibleButtonSet != null)
        {
            collectibleButtonSet.SetActive(false);
        }
        if (evidenceButtonSet != null)
        {
            evidenceButtonSet.SetActive(false);
        }
    }

    // Options menu related functions
    public void ShowOptionsMenu()
    {
        // Saves the current selection, opens the options screen and hides this menu; at alpha 0
        // Update stops polling controller input for this menu.
        GameObject current = EventSystem.current.currentSelectedGameObject;
        if (current != null)
        {
            optionPrevSelectable = current.GetComponent<Selectable>();
        }
        _api.UI.options.ShowOptions();

        pauseMenu.alpha = 0;
        pauseMenu.interactable = false;
        pauseMenu.blocksRaycasts = false;
    }

    public void CloseOptionsMenu()
    {
        // Input returns first, then focus goes back to the control saved when options opened, and
        // the options screen is hidden.
        pauseMenu.interactable = true;
        pauseMenu.blocksRaycasts = true;

        if (optionPrevSelectable != null)
        {
            SelectObject(optionPrevSelectable);
        }
        _api.UI.options.HideOptions();

        // Alpha 0.99 makes the menu visible while still failing Update's alpha == 1 test, so
        // controller input here is ignored until _CloseOptionMenu sets full alpha three
        // end-of-frame waits later.
        pauseMenu.alpha = 0.99f;
        StartCoroutine(_CloseOptionMenu());
    }

    // Coroutine to avoid missing button highlight
    private IEnumerator _CloseOptionMenu()
    {
        int frameSkips = 3;
        for (int i = 0; i < frameSkips; i++)
        {
            yield return new WaitForEndOfFrame();
        }

        pauseMenu.alpha = 1;
    }

    // This function should only be called once per level session!
    private int GetTotalCluesCount()
    {
        int count = 0;
        KillableCharType curCharType;

        int levelIndex = _api.progressData.curLevel;
        curCharType = _api.levelProgress.pursuerPersona;
        CharacterClues curCharClues = _api.charactersData.GetClues(curCharType, true);
        List<int> unusedCharacterClues = _api.levelProgress.unusedClueIndexes;

        // Check for burn ending continues
        if (levelIndex >= 15)
        {
            if (_api.progressData.burnedEndMovie)
            {
                curCharClues = _api.charactersData.epilogueBurnedClues;
            }
            else
            {
                curCharClues = _api.charactersData.GetClues(curCharType, true);
            }

            unusedCharacterClues = new List<int>();
            for (int j = 0; j < curCharClues.entries.Count; j++)
            {
                unusedCharacterClues.Add(j);
            }
        }
        else if (levelIndex >= 0 &&
            levelIndex < _api.levelSettings.Count &&
            _api.levelSettings[levelIndex].mapgenSettings.type == MapThemeType.Hoosegow)
        {
            curCharClues = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison).clues;
        }

        count = curCharClues.entries.Count - unusedCharacterClues.Count;
        return count;
    }

    public void SetupLoadoutPage()
    {
        // The local player entity's state supplies most of the counters below, so the entity has
        // to exist when the menu opens.
        IPlayerState ps = _api.localPlayerEntity.GetState<IPlayerState>();

        // Single player shows the tapes panel on the final level and the memories panel on other
        // levels; multiplayer shows only its own memories panel.
        if (_api.gameManager.IsSinglePlayer)
        {
            // Get endgame flag and show the right collected items display
            bool endgame = _api.mapgen.isFinalLevel;

            if (memoriesSection != null)
            {
                memoriesSection.SetActive(!endgame);
            }
            if (tapesSection != null)
            {
                tapesSection.SetActive(endgame);
            }
            if (mpMemoriesSection != null)
            {
                mpMemoriesSection.SetActive(false);
            }
        }
        else
        {
            if(memoriesSection != null)
            {
                memoriesSection.SetActive(false);
            }
            if(tapesSection != null)
            {
                tapesSection.SetActive(false);
            }
            if(mpMemoriesSection != null)
            {
                mpMemoriesSection.SetActive(true);
            }
        }

        // Update clues count values
        //CHANGED - Clues no longer tracks total, just did collected
        cluesCounterText.text = ps.cluesCollected.ToString();

        // Update item count values
        keysCounterText.text = ps.invKeys.CurrAmount + "/" + ps.invKeys.MaxAmount;
        // Inventory counters read current/maximum, so 2 of 5 keys shows "2/5"; the unlock token
        // count is padded to two digits.
        essenceCounterText.text = ps.invBottles.CurrAmount + "/" + ps.invBottles.MaxAmount;
        chalkCounterText.text = ps.invChalks.CurrAmount + "/" + ps.invChalks.MaxAmount;
        tokenCounterText.text = _api.localPlayer.unlockTokenCount.ToString("00");
        flashCounterText.text = ps.invLens.CurrAmount + "/" + ps.invLens.MaxAmount;
        healthCounterText.text = "0/3";

        // Update Cleanse counters
        if (_api.gameManager.IsSinglePlayer)
        {
            // The processed state of each recording is tallied into purified, blacklisted and
            // cleansed counts; any other state is not counted.
            reelCounterText.text = ps.invRecs.curCollectedCount.ToString();
            int purified = 0;
            int blacklisted = 0;
            int cleansed = 0;

            for (int i = 0; i < ps.invRecs.processedState.Length; i++)
            {
                switch ((RecordingProcessedState)ps.invRecs.processedState[i])
                {
                    case RecordingProcessedState.Purified:
                        purified++;
                        break;
                    case RecordingProcessedState.Blacklisted:
                        blacklisted++;
                        break;
                    case RecordingProcessedState.Cleanse:
                        cleansed++;
                        break;
                    default:
                        break;
                }
            }

            purifiedCounterText.text = purified.ToString();
            purifiedCounterText.color = Color.white;
            blacklistCounterText.text = blacklisted.ToString();
            blacklistCounterText.color = Color.white;
            cleansedCounterText.text = cleansed.ToString();
            cleansedCounterText.color = Color.white;

            purifiedIconImage.color = Color.white;
            blacklistIconImage.color = Color.white;
            cleansedIconImage.color = Color.white;

            // Cleans counter call setup
            List<int> initialAIDs = _api.progressData.unlockedUpgrades.normalAbilities;
            // The cleansed strip lists upgrades that the upgrade data's cached unlock set has and
            // the progress data's unlock set lacks. Abilities are compared by ID alone; augments
            // by ID and type together. Example: progress abilities [1, 2] and cached abilities [1,
            // 2, 5] put ability 5 in the first free icon.
            List<int> lev1AugIDs = _api.progressData.unlockedUpgrades.GetAugmentIDs();
            List<int> lev1AugTypes = _api.progressData.unlockedUpgrades.GetAugmentTypes();
            List<int> absoluteCleansedAIDs = _api.upgradeData.cachedUnlockedUpgrades.normalAbilities;
            List<int> absoluteCleansedAugIDs = _api.upgradeData.cachedUnlockedUpgrades.GetAugmentIDs();
            List<int> absoluteCleansedAugTypes = _api.upgradeData.cachedUnlockedUpgrades.GetAugmentTypes();
            // Icons fill forward from this position, abilities before augments; once the slots run
            // out, further items are dropped.
            int nextCleanseIconPos = 0;

            for (int i = 0; i < absoluteCleansedAIDs.Count; i++)
            {
                // Setup abilities
                if (!initialAIDs.Contains(absoluteCleansedAIDs[i]) &&
                    nextCleanseIconPos < loadoutCleansedIcons.Length &&
                    loadoutCleansedIcons[nextCleanseIconPos] != null)
                {
                    loadoutCleansedIcons[nextCleanseIconPos].texture = _api.upgradeData.GetAbilityFromID(absoluteCleansedAIDs[i], 0).icon;
                    loadoutCleansedIcons[nextCleanseIconPos].gameObject.SetActive(true);
                    nextCleanseIconPos += 1;
                }
            }
            for (int i = 0; i < absoluteCleansedAugIDs.Count; i++)
            {
                // Setup augments
                bool hasItemAlready = false;
                for (int j = 0; j < lev1AugIDs.Count; j++)
                {
                    // The progress augment ID and type lists are read as parallel lists, so index
                    // j of each describes one augment.
                    if (lev1AugIDs[j] == absoluteCleansedAugIDs[i] && lev1AugTypes[j] == absoluteCleansedAugTypes[i])
                    {
                        hasItemAlready = true;
                    }
                }

                if (nextCleanseIconPos < loadoutCleansedIcons.Length &&
                    loadoutCleansedIcons[nextCleanseIconPos] != null &&
                    hasItemAlready == false)
                {
                    loadoutCleansedIcons[nextCleanseIconPos].texture =
                        _api.upgradeData.GetAugmentFromID(absoluteCleansedAugIDs[i], absoluteCleansedAugTypes[i]).icon;
                    loadoutCleansedIcons[nextCleanseIconPos].gameObject.SetActive(true);
                    nextCleanseIconPos += 1;
                }
            }

            // Leftover slots are cleared and hidden so icons from an earlier opening don't linger.
            for (int i = nextCleanseIconPos; i < loadoutCleansedIcons.Length; i++)
            {
                if (loadoutCleansedIcons[i] != null)
                {
                    loadoutCleansedIcons[i].texture = null;
                    loadoutCleansedIcons[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Multiplayer keeps the reel count but hides the three processing counters and their
            // icons with a clear colour; the "00" text is invisible.
            reelCounterText.text = ps.invRecs.curCollectedCount.ToString();

            purifiedCounterText.text = "00";
            purifiedCounterText.color = Color.clear;
            blacklistCounterText.text = "00";
            blacklistCounterText.color = Color.clear;
            cleansedCounterText.text = "00";
            cleansedCounterText.color = Color.clear;

            purifiedIconImage.color = Color.clear;
            blacklistIconImage.color = Color.clear;
            cleansedIconImage.color = Color.clear;
        }

        // Only show/calculate timer if timer
        if (_api.mapgen.Settings.useCountDown)
        {
            timerSection.alpha = 1;
        }
        else
        {
            timerSection.alpha = 0;
        }

        // Same minutes:seconds:hundredths formatting as Update, so the timer text is already
        // filled on the first frame.
        int milliseconds = Mathf.FloorToInt((_api.progressData.countDownTimer - Mathf.Floor(_api.progressData.countDownTimer)) * 100);
        int seconds = Mathf.FloorToInt(_api.progressData.countDownTimer % 60);
        int minutes = Mathf.FloorToInt(_api.progressData.countDownTimer / 60);

        timerText.text = minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + milliseconds.ToString("00");
        timerSection.alpha = 0;

        // Reset loadout slots
        int loadoutSlotPos = 0;
        // loadoutSetSetup counts filled slots; loadoutSlotPos keeps that count after the loop so
        // the monster tint pass below knows how many slots hold an upgrade.
        int loadoutSetSetup = 0;
        // Rebuilt on each opening with one empty entry per icon slot; every slot is made
        // interactable here and the unused ones are switched off again further down. Each slot is
        // expected to carry a Button component.
        loadoutInfo = new LoadoutInfo[loadoutIconSlots.Length];
        for (int i = 0; i < loadoutInfo.Length; i++)
        {
            loadoutInfo[i] = new LoadoutInfo();
            loadoutIconSlots[i].GetComponent<Button>().interactable = true;
        }

        // Generate AI loadout Setup
        LinkedList<PlayerUpgradeData> slotUpgrades = new LinkedList<PlayerUpgradeData>();
        PlayerUpgradeData slotData = null;
        // Single player lists the equipped upgrades in a fixed order: normal abilities, then key,
        // chalk, bottle, wardrobe, eye and charge augments. IDs whose lookup returns null are
        // skipped, so later entries move up into the gap.
        if (_api.gameManager.IsSinglePlayer)
        {
            for (int i = 0; i < _api.progressData.equippedUpgrades.normalAbilities.Count; i++)
            {
                slotData = _api.upgradeData.GetAbilityFromID(_api.progressData.equippedUpgrades.normalAbilities[i], ps.characterID);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
            for (int i = 0; i < _api.progressData.equippedUpgrades.keyAugments.Count; i++)
            {
                slotData = _api.upgradeData.GetAugmentFromID(_api.progressData.equippedUpgrades.keyAugments[i], (int)PlayerUpgradeType.KeyAugment);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
            for (int i = 0; i < _api.progressData.equippedUpgrades.chalkAugments.Count; i++)
            {
                slotData = _api.upgradeData.GetAugmentFromID(_api.progressData.equippedUpgrades.chalkAugments[i], (int)PlayerUpgradeType.ChalkAugment);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
            for (int i = 0; i < _api.progressData.equippedUpgrades.globeAugments.Count; i++)
            {
                slotData = _api.upgradeData.GetAugmentFromID(_api.progressData.equippedUpgrades.globeAugments[i], (int)PlayerUpgradeType.BottleAugment);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
            for (int i = 0; i < _api.progressData.equippedUpgrades.wardrobeAugments.Count; i++)
            {
                slotData = _api.upgradeData.GetAugmentFromID(_api.progressData.equippedUpgrades.wardrobeAugments[i], (int)PlayerUpgradeType.WardrobeAugment);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
            for (int i = 0; i < _api.progressData.equippedUpgrades.threatAugments.Count; i++)
            {
                slotData = _api.upgradeData.GetAugmentFromID(_api.progressData.equippedUpgrades.threatAugments[i], (int)PlayerUpgradeType.EyeAugment);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
            for (int i = 0; i < _api.progressData.equippedUpgrades.chargeAugments.Count; i++)
            {
                slotData = _api.upgradeData.GetAugmentFromID(_api.progressData.equippedUpgrades.chargeAugments[i], (int)PlayerUpgradeType.ChargeAugment);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
        }
        else
        {
            // MP Equipping display
            foreach (PlayerUpgradeData d in _api.upgradeData.playableCharacters[ps.characterID].defaultUpgrades)
            {
                // Multiplayer starts with the character's default upgrades, then adds what is
                // loaded in the bottle inventory.
                slotUpgrades.AddLast(d);
            }

            // Both loops start at index 1, so loaded ability 0 and augment 0 are not added here.
            for (int i = 1; i < ps.invBottles.abilityLoadedCount; i++)
            {
                slotData = _api.upgradeData.GetAbilityFromID(ps.invBottles.abilityIDs[i], ps.characterID);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
            for (int i = 1; i < ps.invBottles.augmentIDs.Length; i++)
            {
                // An augment type of -1 marks the end of the used augment slots, so the scan stops
                // there.
                if (ps.invBottles.augmentTypes[i] == -1)
                {
                    break;
                }
                slotData = _api.upgradeData.GetAugmentFromID(ps.invBottles.augmentIDs[i], ps.invBottles.augmentTypes[i]);
                if (slotData != null)
                {
                    slotUpgrades.AddLast(slotData);
                }
            }
        }        

        // Only the first loadoutIconSlots.Length upgrades get a slot and extras are ignored; slot
        // order follows the list order built above.
        foreach(PlayerUpgradeData loadedSlotData in slotUpgrades)
        {
            if (loadoutSetSetup < loadoutIconSlots.Length)
            {
                // Configure icon
                loadoutIconSlots[loadoutSetSetup].texture = loadedSlotData.icon;
                loadoutIconSlots[loadoutSetSetup].color = defaultLoadoutColor;

                // Generate loadout struct
                loadoutInfo[loadoutSetSetup].icon = loadedSlotData.icon;
                // Name, flavour and details use the localised string when it isn't empty and the
                // upgrade's own text otherwise. Details come from the localised template with
                // descriptInsert formatted into it.
                loadoutInfo[loadoutSetSetup].name = _api.local.GetStringValue(loadedSlotData.localNameID, string.Empty);
                if (loadoutInfo[loadoutSetSetup].name == string.Empty)
                    loadoutInfo[loadoutSetSetup].name = loadedSlotData.name;

                loadoutInfo[loadoutSetSetup].flavour = _api.local.GetStringValue(loadedSlotData.localHeaderID, string.Empty);
                if (loadoutInfo[loadoutSetSetup].flavour == string.Empty)
                    loadoutInfo[loadoutSetSetup].flavour = loadedSlotData.descHeader;

                loadoutInfo[loadoutSetSetup].details = _api.local.GetStringValueFormat(loadedSlotData.localDescID, loadedSlotData.descriptInsert);
                if (loadoutInfo[loadoutSetSetup].details == string.Empty)
                    loadoutInfo[loadoutSetSetup].details = loadedSlotData.descContent;

                // Only ability upgrades get cooldown, cost and duration; for augments those fields
                // stay empty and the info panel hides their rows. Numbers use two-digit
                // formatting, so a cooldown of 5 shows "05".
                if (loadedSlotData.type == PlayerUpgradeType.AbilitiesUpgrade)
                {
                    // Grab ability stats relating to cooldown and use cost
                    if(loadedSlotData.name == "Copy" && 
                         ps.invBottles.lastUsedAbilityID > 1)
                    {
                        // The ability named "Copy" shows the cooldown, cost and duration of the
                        // last ability used when lastUsedAbilityID is above 1; its name and
                        // description still come from the Copy entry itself.
                        PlayerUpgradeData copyAbilityData = _api.upgradeData.GetAbilityFromID(ps.invBottles.lastUsedAbilityID, 0);
                        loadoutInfo[loadoutSetSetup].cooldown = copyAbilityData.cooldown.ToString("00");
                        loadoutInfo[loadoutSetSetup].cost = copyAbilityData.useCost.ToString("00");

                        Ability ab = _api.abilities.GetAbility(copyAbilityData.id, copyAbilityData.chID, false);
                        float abilityEffectDuration;
                        if (ab != null)
                        {
                            abilityEffectDuration = ab.effectDuration;
                        }
                        else
                        {
                            abilityEffectDuration = 0f;
                        }
                        // Duration stays empty, hiding its row, when the ability isn't found or
                        // its effect duration is 0 or less.
                        loadoutInfo[loadoutSetSetup].duration = abilityEffectDuration > 0 ? abilityEffectDuration.ToString("00") : string.Empty;
                    }
                    else
                    {
                        loadoutInfo[loadoutSetSetup].cooldown = loadedSlotData.cooldown.ToString("00");
                        loadoutInfo[loadoutSetSetup].cost = loadedSlotData.useCost.ToString("00");

                        Ability ab = _api.abilities.GetAbility(loadedSlotData.id, loadedSlotData.chID, false);
                        float abilityEffectDuration;
                        if (ab != null)
                        {
                            abilityEffectDuration = ab.effectDuration;
                        }
                        else
                        {
                            abilityEffectDuration = 0f;
                        }
                        loadoutInfo[loadoutSetSetup].duration = abilityEffectDuration > 0 ? abilityEffectDuration.ToString("00") : string.Empty;
                    }
                }

                loadoutSetSetup++;
            }
        }
        loadoutSlotPos = loadoutSetSetup;

        //Make the rest non-interactable
        for (; loadoutSetSetup < loadoutIconSlots.Length; loadoutSetSetup++)
        {
            // Slots without an upgrade stay in place but can't be clicked.
            loadoutIconSlots[loadoutSetSetup].GetComponent<Button>().interactable = false;
        }        

        // Layouts with ten or more slots show the tenth slot's parent only when there are at least
        // ten upgrades, widening the bar from 950 to 1100 to fit it.
        if (loadoutIconSlots.Length >= 10)
        {
            float newWrapperWidth = 950;
            if (slotUpgrades.Count < 10)
            {
                loadoutIconSlots[9].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                loadoutIconSlots[9].transform.parent.gameObject.SetActive(true);
                newWrapperWidth = 1100;
            }

            if (loadoutWrapper != null)
            {
                Vector2 size = loadoutWrapper.sizeDelta;
                size.x = newWrapperWidth;
                loadoutWrapper.sizeDelta = size;
            }
        }

        // Info and enhancement panels and their bar backings start hidden until a slot or card is
        // chosen.
        if (loadoutInfoSection != null)
        {
            loadoutInfoSection.alpha = 0;
        }
        if (enhCardSection != null)
        {
            enhCardSection.alpha = 0;
        }

        if (equippedBarBackSection != null)
        {
            equippedBarBackSection.SetActive(false);
        }
        if (enhCardBarBackSection != null)
        {
            enhCardBarBackSection.SetActive(false);
        }

        Color monsterShowColour = loadoutMonsterShowColour;
        if (loadoutMonsterDisableImages != null)
        {
            for (int i = 0; i < loadoutMonsterDisableImages.Length; i++)
            {
                if (i < loadoutSlotPos)
                {
                    loadoutMonsterDisableImages[i].color = monsterShowColour;
                }
                else
                {
                    loadoutMonsterDisableImages[i].color = Color.clear;
                }
            }
        }

        //CHANGED - Do not precondition loadout monster
        loadoutMonsterExplain.alpha = 0;

        // Reset loadout slots
        int chalkLoadoutSlotPos = 0;
        // Chalk slots follow the same pattern as the upgrade slots: reset all, fill in equipped
        // order, then disable the rest.
        loadoutChalk = new LoadoutInfo[chalkLoadoutSlots.Length];
        for (int i = 0; i < loadoutChalk.Length; i++)
        {
            loadoutChalk[i] = new LoadoutInfo();
            chalkLoadoutSlots[i].GetComponent<Button>().interactable = true;
        }

        // Generate loadout for equipped doodles
        for (int i = 0; i < _api.progressData.equippedDoodles.Count; i++)
        {
            if (chalkLoadoutSlotPos < chalkLoadoutSlots.Length)
            {
                // equippedDoodles holds indices into upgradeData.playerDoodles, not doodle IDs.
                int curDoodPos = _api.progressData.equippedDoodles[i];
                Doodle currentDoodle = _api.upgradeData.playerDoodles[curDoodPos];

                // Configure icon
                chalkLoadoutSlots[chalkLoadoutSlotPos].sprite = currentDoodle.menuTex;
                chalkLoadoutSlots[chalkLoadoutSlotPos].color = defaultLoadoutColor;

                // Generate loadout struct
                loadoutChalk[chalkLoadoutSlotPos].icon = currentDoodle.menuTex.texture;
                loadoutChalk[chalkLoadoutSlotPos].name = _api.local.GetStringValue(currentDoodle.localNameID, string.Empty);

                loadoutChalk[chalkLoadoutSlotPos].details = _api.local.GetStringValue(currentDoodle.localDescID, string.Empty);

                // Doodles carry only a name and a description, so the other rows stay empty and
                // hidden in the info panel; the name has no fallback, so an untranslated key hides
                // the title row.
                loadoutChalk[chalkLoadoutSlotPos].flavour = string.Empty;
                loadoutChalk[chalkLoadoutSlotPos].cooldown = string.Empty;
                loadoutChalk[chalkLoadoutSlotPos].cost = string.Empty;
                loadoutChalk[chalkLoadoutSlotPos].duration = string.Empty;

                chalkLoadoutSlotPos += 1;
            }
        }

        // Disable all other loadout slots
        for (; chalkLoadoutSlotPos < chalkLoadoutSlots.Length; chalkLoadoutSlotPos++)
        {
            chalkLoadoutSlots[chalkLoadoutSlotPos].GetComponent<Button>().interactable = false;
        }

        // Setup enhancement loadout
        if (enhCardData == null)
        {
            enhCardData = new List<CollectibleUIData>();
        }
        // The list object is reused across openings and emptied here so entries from a previous
        // opening don't pile up.
        enhCardData.Clear();
        // Eight buckets, one per MonsterScareType case in the switch below; the bucket index is
        // what GetEnhancementCollectibleData receives.
        int[] enhancmentCount = new int[8];
        for(int i =0; i < enhancmentCount.Length; i++)
        {
            enhancmentCount[i] = 0;
        }
        foreach (MonsterScareType i in _api.progressData.enhancements)
        {
            switch (i)
            {
                case MonsterScareType.Alice:
                    enhancmentCount[0] += 1;
                    break;
                case MonsterScareType.Dahlia:
                    enhancmentCount[1] += 1;
                    break;
                case MonsterScareType.Evelyn:
                    enhancmentCount[2] += 1;
                    break;
                case MonsterScareType.Ivy:
                    enhancmentCount[3] += 1;
                    break;
                case MonsterScareType.Katherine:
                    enhancmentCount[4] += 1;
                    break;
                case MonsterScareType.None:
                    enhancmentCount[5] += 1;
                    break;
                case MonsterScareType.Prison:
                    enhancmentCount[6] += 1;
                    break;
                case MonsterScareType.Vesper:
                    enhancmentCount[7] += 1;
                    break;
                default:
                    break;
            }
        }

        // Set content
        for(int i =0; i < enhancmentCount.Length; i++)
        {
            // Only owned kinds get an entry, labelled with their count: three cards of the first
            // kind and one of the fourth give two entries, "x3" then "x1".
            if(enhancmentCount[i] > 0)
            {
                CollectibleUIData cUIData = _api.UI.movieEditor.GetEnhancementCollectibleData(i);
                cUIData.extra = "x" + enhancmentCount[i];
                enhCardData.Add(cUIData);
            }
        }

        // Enable/Disable cards
        for(int i =0; i < enhCardButtons.Length; i++)
        {
            // Card slots beyond the number of owned kinds are hidden; their faces show the card
            // back and their counts "??".
            if (enhCardButtons[i] != null)
            {
                if (i < enhCardData.Count)
                {
                    enhCardButtons[i].gameObject.SetActive(true);
                }
                else
                {
                    enhCardButtons[i].gameObject.SetActive(false);
                }
            }
        }

        // Set card faces
        for (int i = 0; i < enhCardFaces.Length; i++)
        {
            if (enhCardFaces[i] != null)
            {
                if (i < enhCardData.Count)
                {
                    enhCardFaces[i].sprite = enhCardData[i].splash;
                }
                else
                {
                    enhCardFaces[i].sprite = enhCardBack;
                }
            }
        }

        // Set card count 
        for (int i = 0; i < enhCardFaces.Length; i++)
        {
            if (enhCardCount[i] != null)
            {
                if (i < enhCardData.Count)
                {
                    enhCardCount[i].text = enhCardData[i].extra;
                }
                else
                {
                    enhCardCount[i].text = "??";
                }
            }
        }

        // The curse panel exists only in single player. Its text comes from a fixed persona-to-key
        // table, showing the key itself when it has no translation and an empty key for personas
        // without a case.
        if(curseSection != null)
        {
            curseSection.gameObject.SetActive(_api.gameManager.IsSinglePlayer);
        }

        // Set curse descriptipt
        if (_api.gameManager.IsSinglePlayer && curseText != null)
        {
            string curseLocalID = string.Empty;

            switch (_api.progressData.curLevelProgress.pursuerPersona)
            {
                case KillableCharType.Alice:
                    curseLocalID = "alicecurse";
                    break;
                case KillableCharType.Dahlia:
                    curseLocalID = "dahliacurse";
                    break;
                case KillableCharType.Evelyn:
                    curseLocalID = "evelyncurse";
                    break;
                case KillableCharType.Ivy:
                    curseLocalID = "ivycurse";
                    break;
                case KillableCharType.Katherine:
                    curseLocalID = "katcurse";
                    break;
                case KillableCharType.Rose:
                    curseLocalID = "faithcurse";
                    break;
                case KillableCharType.Vesper:
                    curseLocalID = "vespercurse";
                    break;
                default:
                    break;
            }

            curseText.text = _api.local.GetStringValue(curseLocalID, curseLocalID);
        }
    }
    /// <summary>
    /// Click handler for an upgrade slot: shows its stored info, dims the chalk heading and turns
    /// the ability heading white. Targets at or past the end of loadoutInfo are ignored.
    /// </summary>
    public void UpdateAugmentLoadoutInfo(int target)
    {
        if (loadoutInfo != null && target < loadoutInfo.Length)
        {
            UpdateLoadoutInformation(loadoutInfo[target]);

            if(chalkTitleText != null)
            {
                chalkTitleText.color = fadedTitleColor;
            }

            if(abilityTitleText != null)
            {
                abilityTitleText.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Chalk slot counterpart: shows the doodle's info and swaps which heading is dimmed.
    /// </summary>
    public void UpdateChalkLoadoutInfo(int target)
    {
        if (loadoutChalk != null && target < loadoutChalk.Length)
        {
            UpdateLoadoutInformation(loadoutChalk[target]);

            if (chalkTitleText != null)
            {
                chalkTitleText.color = Color.white;
            }

            if (abilityTitleText != null)
            {
                abilityTitleText.color = fadedTitleColor;
            }
        }
    }

    /// <summary>
    /// Shared by both slot kinds. Each row shows in white when its text is non-empty and is hidden
    /// with a clear colour otherwise; hidden rows keep their old text, which stays invisible. Null
    /// input does nothing, not even the sound.
    /// </summary>
    private void UpdateLoadoutInformation(LoadoutInfo input)
    {
        if (input != null)
        {
            // Enable info section, disable enh section
            if(loadoutInfoSection != null)
            {
                loadoutInfoSection.alpha = 1;
            }
            if(enhCardSection != null)
            {
                enhCardSection.alpha = 0;
            }

            if(equippedBarBackSection != null)
            {
                equippedBarBackSection.SetActive(true);
            }
            if (enhCardBarBackSection != null)
            {
                enhCardBarBackSection.SetActive(false);
            }

            // Grab information from provided structure

            if (loadoutIconImage != null)
            {
                // Without an icon the image is turned clear; its old texture stays assigned.
                if (input.icon != null)
                {
                    loadoutIconImage.texture = input.icon;
                    loadoutIconImage.color = Color.white;
                }
                else
                {
                    loadoutIconImage.color = Color.clear;
                }
            }

            if (loadoutTitleText != null)
            {
                if (input.name != null && input.name.Length > 0)
                {
                    loadoutTitleText.text = input.name.ToUpper();
                    loadoutTitleText.color = Color.white;
                }
                else
                {
                    loadoutTitleText.color = Color.clear;
                }
            }
            if (loadoutFlavourText != null)
            {
                if (input.flavour != null && input.flavour.Length > 0)
                {
                    loadoutFlavourText.text = input.flavour;
                    loadoutFlavourText.color = Color.white;
                }
                else
                {
                    loadoutFlavourText.color = Color.clear;
                }
            }
            if (loadoutDetailText != null)
            {
                if (input.details != null && input.details.Length > 0)
                {
                    loadoutDetailText.text = input.details;
                    loadoutDetailText.color = Color.white;
                }
                else
                {
                    loadoutDetailText.color = Color.clear;
                }
            }

            if (loadoutCooldownText != null && loadoutCooldownIcon != null)
            {
                // Cooldown, cost and duration are read without a null check; LoadoutInfo's
                // constructor makes them empty strings by default.
                if (input.cooldown.Length > 0)
                {
                    loadoutCooldownText.text = input.cooldown;
                    loadoutCooldownText.color = Color.white;
                    loadoutCooldownIcon.color = Color.white;
                }
                else
                {
                    loadoutCooldownText.color = Color.clear;
                    loadoutCooldownIcon.color = Color.clear;
                }
            }
            if (loadoutCostText != null && loadoutCostIcon != null)
            {
                if (input.cost.Length > 0)
                {
                    loadoutCostText.text = input.cost;
                    loadoutCostText.color = Color.white;
                    loadoutCostIcon.color = Color.white;
                }
                else
                {
                    loadoutCostText.color = Color.clear;
                    loadoutCostIcon.color = Color.clear;
                }
            }
            if (loadoutDurationText != null && loadoutDurationIcon != null)
            {
                if (input.duration.Length > 0)
                {
                    loadoutDurationText.text = input.duration;
                    loadoutDurationText.color = Color.white;
                    loadoutDurationIcon.color = Color.white;
                }
                else
                {
                    loadoutDurationText.color = Color.clear;
                    loadoutDurationIcon.color = Color.clear;
                }
            }

            PlayTargetAudio(selectingAudioClip);
        }
    }

    /// <summary>
    /// Shows details for the owned card at position targetCard in enhCardData in place of the
    /// loadout info panel; positions with no owned card do nothing. Missing translations show "???"
    /// and a missing splash shows the card back.
    /// </summary>
    public void ShowEnhCardInfo(int targetCard)
    {
        if(targetCard < enhCardData.Count)
        {
            // Enable/Disable appropriate sections
            if (loadoutInfoSection != null)
            {
                loadoutInfoSection.alpha = 0;
            }
            if (enhCardSection != null)
            {
                enhCardSection.alpha = 1;
            }

            if (equippedBarBackSection != null)
            {
                equippedBarBackSection.SetActive(false);
            }
            if (enhCardBarBackSection != null)
            {
                enhCardBarBackSection.SetActive(true);
            }


            if (enhCardNameText != null)
            {
                enhCardNameText.text = _api.local.GetStringValue(enhCardData[targetCard].titleLocal, "???");
            }

            if (enhCardDetailsText != null)
            {
                enhCardDetailsText.text = _api.local.GetStringValue(enhCardData[targetCard].bodyLocal, "???");
            }

            if (enhCardSplash != null)
            {
                if (enhCardData[targetCard].splash != null)
                {
                    enhCardSplash.sprite = enhCardData[targetCard].splash;
                }
                else
                {
                    enhCardSplash.sprite = enhCardBack;
                }
            }
        }
    }

    //CHANGED - level decorations
    private void SetupExpSection()
    {
        // The header is made visible but never interactive, so it can't take focus.
        if(expSection != null)
        {
            expSection.alpha = 1;
            expSection.interactable = false;
            expSection.blocksRaycasts = false;
        }

        // GetEXPData is read as level index, exp into the level and exp needed for the next level:
        // [4, 250, 1000] shows levels 5 and 6, "250/1000" and a quarter-filled bar.
        int[] expData = _api.statsManager.GetEXPData(_api.statsManager.exp);

        int curExp = expData[1];
        int nextExp = expData[2];
        int prevLevel = expData[0] + 1;
        int nextLevel = expData[0] + 2;

        if (expBar != null)
        {
            expBar.fillAmount = (float)curExp / (float)nextExp;
        }
        if (prevLevelText != null)
        {
            prevLevelText.text = prevLevel.ToString();
        }
        if (nextLevelText != null)
        {
            nextLevelText.text = nextLevel.ToString();
        }
        if (expText != null)
        {
            expText.text = curExp + "/" + nextExp;
        }

        if (curLevelDecoration != null)
        {
            // One decoration per ten levels, clamped to the table: level 5 uses index 0, level 27
            // index 2, and any level past the table the last sprite. A null sprite at that index
            // hides the decoration.
            curLevelDecoration.sprite = _api.UI.levelDecorationSprites[Mathf.Clamp(prevLevel / 10, 0, _api.UI.levelDecorationSprites.Length - 1)];

            if (curLevelDecoration.sprite != null)
            {
                curLevelDecoration.gameObject.SetActive(true);
            }
            else
            {
                curLevelDecoration.gameObject.SetActive(false);
            }
        }
    }

    private void SetupContinueSplashVariables()
    {
        // The continue confirmation starts hidden on each opening.
        if (continueSplashSection != null)
        {
            continueSplashSection.alpha = 0;
            continueSplashSection.interactable = false;
            continueSplashSection.blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Opens the continue confirmation over the menu and moves focus to its back button.
    /// </summary>
    public void ShowContinueSplash()
    {
        PlayTargetAudio(selectingAudioClip);

        // Show continue splash section
        if (continueSplashSection != null)
        {
            continueSplashSection.alpha = 1;
            continueSplashSection.interactable = true;
            continueSplashSection.blocksRaycasts = true;
        }

        // Update selectables
        if (continueBackButton != null)
        {
            SelectObject(continueBackButton);
        }
    }

    /// <summary>
    /// ControllerCheck calls this first when Cancel is released while the splash is visible.
    /// </summary>
    public void HideContinueSplash()
    {
        PlayTargetAudio(backAudioClip);

        if (continueSplashSection != null)
        {
            continueSplashSection.alpha = 0;
            continueSplashSection.interactable = false;
            continueSplashSection.blocksRaycasts = false;
        }
    }

    //CHANGED - Show a null objective without problems
    private void SetupObjectiveSection()
    {
        // Mirrors the HUD's current objective; a null or empty objective hides the section instead
        // of showing a blank title.
        string currentObjectiveText = _api.UI.hudDisplay.currentObjectiveText;

        if(objectiveTitleText != null)
        {
            objectiveTitleText.text = currentObjectiveText;
        }

        if (objectiveSection != null)
        {
            if (currentObjectiveText == null || currentObjectiveText == string.Empty)
            {
                objectiveSection.alpha = 0;
            }
            else
            {
                objectiveSection.alpha = 1;
            }
        }
    }

    //CHANGED - Photo API moved to UI
    public void ShowPhotoMode()
    {
        // Closes the pause menu first, releasing its resources, then asks the local player to
        // enter the photo mode state.
        HidePauseMenu();
        _api.localPlayer.StartInGameMenu(GameState.PhotoMode);
    }

    /// <summary>
    /// Builds each collectible type list from save and progress data. Type slots are fixed (0
    /// pickups, 1 stations, 2 recordings, 3 clues, 4 tapes, 5 photos, 6 vinyl), and
    /// collectibleTypeImages is indexed up to 6, so it needs at least seven entries.
    /// </summary>
    private void SetupCollectibleSection()
    {
        // Load type icons
        for (int i = 0; i < collectibleTypeImages.Length; i++)
        {
            // Icons are loaded again on each opening because CleanupCollectibleSection clears
            // these sprites on hide; all start in the default colour and the first is marked
            // selected.
            if (i < collectibleTypeIconPath.Length)
            {
                collectibleTypeImages[i].sprite = Resources.Load<Sprite>(collectibleTypeIconPath[i]);
                collectibleTypeImages[i].color = defaultSelectionTypeColour;
            }
        }
        collectibleTypeImages[0].color = selectedSelectionTypeColour;

        curCollectibleTypePos = -1;
        curCollectibleItemPos = 0;

        // The lists are created once and reused; only their contents are rebuilt.
        if (collectibleDatas == null)
        {
            collectibleDatas = new List<CollectibleUIData>[collectibleTypeImages.Length];

            for (int i = 0; i < collectibleDatas.Length; i++)
            {
                collectibleDatas[i] = new List<CollectibleUIData>();
            }
        }

        // Generate collectible data
        for (int i = 0; i < collectibleDatas.Length; i++)
        {
            collectibleDatas[i].Clear();
        }
        // Pickup i is listed when save flag i is set, taking art and text keys from entry i of
        // evidenceDataPickup.
        for (int i = 0; i < _api.saveWrapper.pickupsCollected.Length; i++)
        {
            if (_api.saveWrapper.pickupsCollected[i] == true)
            {
                CollectibleUIData temp = new CollectibleUIData();
                temp.type = CollectibleTypes.PICKUP;
                temp.splash = Resources.Load<Sprite>(evidenceDataPickup[i].splashPath);
                temp.bodyLocal = evidenceDataPickup[i].bodyLocal;
                temp.titleLocal = evidenceDataPickup[i].titleLocal;
                // Each built-in type uses its own slot's type icon as the row icon; recordings are
                // the exception.
                temp.icon = collectibleTypeImages[0].sprite;

                collectibleDatas[0].Add(temp);
            }
        }
        for (int i = 0; i < _api.saveWrapper.stationsSighted.Length; i++)
        {
            if (_api.saveWrapper.stationsSighted[i] == true)
            {
                CollectibleUIData temp = new CollectibleUIData();
                temp.type = CollectibleTypes.STATION;
                temp.splash = Resources.Load<Sprite>(stationPhotoPath[i]);
                temp.bodyLocal = stationBodyString[i];
                temp.titleLocal = stationTitleString[i];
                temp.replaceLocal = stationExpString[i];
                // The station's extra line is localised now, with the key as fallback, while title
                // and body stay keys resolved at display time; replaceLocal carries the exp string
                // that ShowCollectibleItem formats into the body.
                temp.extra = _api.local.GetStringValue(stationExtraString[i], stationExtraString[i]);
                temp.icon = collectibleTypeImages[1].sprite;

                collectibleDatas[1].Add(temp);
            }
        }
        // A loader still running from an earlier opening is stopped so it can't write preview
        // textures into the rebuilt list.
        if (recordingsAsyncIEnu != null)
        {
            StopCoroutine(recordingsAsyncIEnu);
        }
        // StartCoroutine runs the loader synchronously up to its first yield, so the recording
        // entries are already in list 2 before the placeholder pass below; only their preview
        // textures arrive later.
        recordingsAsyncIEnu = _LoadRecordingsCollectibles();
        StartCoroutine(recordingsAsyncIEnu);

        // All clues share this one splash, loaded once per opening.
        Sprite cluesSplash = Resources.Load<Sprite>(cluesPhotoPath);
        List<CollectedClue> clues = new List<CollectedClue>();
        // Clues come from the record of each completed level, followed by the clues clicked in the
        // current level.
        for (int i = 0; i < _api.progressData.completedLevels.Count; i++)
        {
            for (int j = 0; j < _api.progressData.completedLevels[i].collectedClues.Count; j++)
            {
                clues.Add(_api.progressData.completedLevels[i].collectedClues[j]);
            }

        }

        foreach (DoodlePhraseController dpc in _api.wallAttachments.curLevelClues)
        {
            if (dpc.Clicked == true)
            {
                clues.Add(dpc.data);
            }
        }

        for (int i = 0; i < clues.Count; i++)
        {
            CollectibleUIData temp = new CollectibleUIData();
            string personaString = string.Empty;
            // The clue's persona becomes a plain name that ShowCollectibleItem inserts into the
            // generic body text; personas without a case get the default name.
            switch (clues[i].type)
            {
                case KillableCharType.Alice:
                    personaString = "Alice";
                    break;
                case KillableCharType.Dahlia:
                    personaString = "Dahlia";
                    break;
                case KillableCharType.Evelyn:
                    personaString = "Evelyn";
                    break;
                case KillableCharType.Ivy:
                    personaString = "Ivy";
                    break;
                case KillableCharType.Katherine:
                    personaString = "Katherine";
                    break;
                case KillableCharType.Rose:
                    personaString = "Rose";
                    break;
                case KillableCharType.Vesper:
                    personaString = "Vesper";
                    break;
                default:
                    personaString = "Marie";
                    break;
            }

            // The clue's own text is used as the title key, so it is displayed as-is when it has
            // no translation.
            temp.type = CollectibleTypes.CLUES;
            temp.splash = cluesSplash;
            temp.bodyLocal = "Frag_Generic";
            temp.titleLocal = clues[i].text;
            temp.replaceLocal = personaString;
            temp.icon = collectibleTypeImages[3].sprite;
            collectibleDatas[3].Add(temp);
        }

        for (int i = 0; i < _api.saveWrapper.emilyTapeCollected.Count; i++)
        {
            int targetThemeCode = 0;
            // Map theme to tape number 0 to 6; a theme without a case keeps 0. The number picks
            // the splash path and the title key, so code 2 gives "ETR_002".
            switch (_api.saveWrapper.emilyTapeCollected[i])
            {
                case MapThemeType.Hedge:
                    targetThemeCode = 0;
                    break;
                case MapThemeType.House:
                    targetThemeCode = 1;
                    break;
                case MapThemeType.Hotel:
                    targetThemeCode = 2;
                    break;
                case MapThemeType.Hospital:
                    targetThemeCode = 3;
                    break;
                case MapThemeType.Hollywood:
                    targetThemeCode = 4;
                    break;
                case MapThemeType.Hallway:
                    targetThemeCode = 5;
                    break;
                case MapThemeType.Hoosegow:
                    targetThemeCode = 6;
                    break;
                default:
                    break;
            }

            CollectibleUIData temp = new CollectibleUIData();
            temp.type = CollectibleTypes.TAPE;
            temp.splash = Resources.Load<Sprite>(emilyTapePhotoPath[targetThemeCode]);
            temp.bodyLocal = "Tapes_Generic";
            temp.titleLocal = "ETR_" + targetThemeCode.ToString("000");
            temp.replaceLocal = "Emily";
            temp.icon = collectibleTypeImages[4].sprite;
            collectibleDatas[4].Add(temp);
        }

        for (int i = 0; i < _api.saveWrapper.photoCollected.Count; i++)
        {
            int levelReplacementLocal = 0;
            string textReplacementLocal = string.Empty;
            // Photo row i maps to a photoUIDatas index and a name for the body text. The mapping
            // is not the identity: row 1 uses photoUIDatas[4], row 5 uses photoUIDatas[7], and
            // rows past 6 use index 5.
            switch (i)
            {
                case 0:
                    levelReplacementLocal = 0;
                    textReplacementLocal = "Alice";
                    break;
                case 2:
                    levelReplacementLocal = 1;
                    textReplacementLocal = "Dahlia";
                    break;
                case 3:
                    levelReplacementLocal = 2;
                    textReplacementLocal = "Evelyn";
                    break;
                case 4:
                    levelReplacementLocal = 3;
                    textReplacementLocal = "Ivy";
                    break;
                case 1:
                    levelReplacementLocal = 4;
                    textReplacementLocal = "Katherine";
                    break;
                case 6:
                    levelReplacementLocal = 6;
                    textReplacementLocal = "Rose";
                    break;
                case 5:
                    levelReplacementLocal = 7;
                    textReplacementLocal = "Vesper";
                    break;
                default:
                    levelReplacementLocal = 5;
                    textReplacementLocal = "Marie";
                    break;
            }

            for (int j = 0; j < _api.saveWrapper.photoCollected[i].Length; j++)
            {
                if (_api.saveWrapper.photoCollected[i][j] == true)
                {
                    CollectibleUIData temp = new CollectibleUIData();
                    temp.type = CollectibleTypes.PHOTO;
                    // Each set flag j adds photo j: splash and title key come from slot j of the
                    // mapped entry, while the entry's titleLocal becomes the shared body key.
                    temp.splash = Resources.Load<Sprite>(photoUIDatas[levelReplacementLocal].splashPath[j]);
                    temp.bodyLocal = photoUIDatas[levelReplacementLocal].titleLocal;
                    temp.titleLocal = photoUIDatas[levelReplacementLocal].descLocal[j];
                    temp.replaceLocal = textReplacementLocal;
                    temp.icon = collectibleTypeImages[5].sprite;

                    collectibleDatas[5].Add(temp);
                }
            }
        }

        // Update vinyl info
        for (int i = 0; i < _api.saveWrapper.vinylCollected.Length; i++)
        {
            if (_api.saveWrapper.vinylCollected[i] == true)
            {
                CollectibleUIData temp = new CollectibleUIData();
                // Vinyl i uses record i of the player's raw vinyl list, so the save flags and that
                // list share an index.
                VinylData target = _api.vinylPlayer.GetRawVinylList()[i];
                temp.type = CollectibleTypes.VINYL;
                temp.splash = Resources.Load<Sprite>(target.spritePath);
                temp.bodyLocal = "popvinyldesc";
                temp.titleLocal = target.nameLocalID;
                temp.icon = collectibleTypeImages[6].sprite;

                collectibleDatas[6].Add(temp);
            }
        }

        // Any type left empty gets a deep clone of the placeholder, typed to its slot so
        // ShowCollectibleItem opens the matching detail panel; cloning keeps these per-type
        // changes off the shared template.
        for (int i = 0; i < collectibleDatas.Length; i++)
        {
            if (collectibleDatas[i].Count == 0)
            {
                CollectibleUIData temp = emptyCollectibleData.DeepClone();

                temp.type = (CollectibleTypes)i;
                temp.icon = collectibleTypeImages[i].sprite;

                collectibleDatas[i].Add(temp);
            }
        }

        // Flares start hidden; ShowCollectibleItem raises one when the entry has a splash.
        for (int i = 0; i < collectibleInfoFlares.Length; i++)
        {
            if (collectibleInfoFlares[i] != null)
            {
                collectibleInfoFlares[i].alpha = 0;
                collectibleInfoFlares[i].interactable = false;
                collectibleInfoFlares[i].blocksRaycasts = false;
            }
        }

        // Cleanup collectible buttons
        if (collectibleItemsUI == null)
        {
            collectibleItemsUI = new List<Button>();
        }
    }

    /// <summary>
    /// Builds the recording entries in list 2, then fills in preview textures as their loads
    /// finish.
    /// </summary>
    private IEnumerator _LoadRecordingsCollectibles()
    {
        // Make requests
        List<Recording> collectedRecordings = new List<Recording>();

        // Go through level progress and get all the collected recordings
        foreach (LevelProgresData lpd in _api.progressData.completedLevels)
        {
            // Recordings from completed levels come first, then those collected in the current
            // level.
            foreach (Recording r in lpd.recordingsCollected)
            {
                collectedRecordings.Add(r);
            }
        }
        foreach (Recording r in _api.levelProgress.recordingsCollected)
        {
            collectedRecordings.Add(r);
        }

        // Grab collected recordings and attempt to create preview tex
        ResourceRequest[] requests = new ResourceRequest[collectedRecordings.Count];
        // Request slot i belongs to entry i of list 2: the list was cleared before this coroutine
        // started and entries are appended in this same order, so requests[i] and
        // collectibleDatas[2][i] match.
        for (int i = 0; i < collectedRecordings.Count; i++)
        {
            Recording r = collectedRecordings[i];

            CollectibleUIData temp = new CollectibleUIData();
            temp.type = CollectibleTypes.RECORDING;
            temp.titleLocal = r.localNameID;
            // The body starts as the character's display name and is used as a format argument
            // below.
            temp.bodyLocal = GetCharacterName(r.type);

            // A recording that already carries a preview uses it; otherwise a preview is requested
            // by resource path, and with neither the entry has no picture.
            if (r.preview != null)
            {
                temp.tSplash = r.preview;
            }
            else if (r.resourcePath != null && r.resourcePath != string.Empty)
            {
                requests[i] = _api.videoClipsManager.VideoClipPreviewRequestAsync(r.resourcePath);
            }

            // Recording icons come from the movie editor's chalk sprite for the recording's
            // character, not from the type icon.
            temp.icon = _api.UI.movieEditor.GetCharacterChalkSprite(r.type);

            collectibleDatas[2].Add(temp);
        }

        // Add on any replacements
        string genericVideoBody = _api.local.GetStringValue("Memories_Generic", string.Empty);
        // When the generic memories template has a translation, each body becomes that template
        // with the character name as {0}; otherwise the bare name stays.
        if(genericVideoBody != null && genericVideoBody != string.Empty)
        {
            for (int i = 0; i < collectibleDatas[2].Count; i++)
            {
                collectibleDatas[2][i].bodyLocal = string.Format(genericVideoBody, collectibleDatas[2][i].bodyLocal);
            }
        }

        // Wait for all preview tex to be generated
        bool complete = false;
        // Polls once per frame: a finished request hands its asset to the matching entry and is
        // nulled so it isn't handled twice; the loop ends once no request is pending. Even with no
        // requests it waits one end of frame before finishing.
        while (!complete)
        {
            complete = true;

            for(int i = 0; i < requests.Length; i++)
            {
                if(requests[i] != null)
                {
                    if (requests[i].isDone)
                    {
                        CollectibleUIData targetCUID = collectibleDatas[2][i];
                        targetCUID.tSplash = (Texture2D)requests[i].asset;
                        requests[i] = null;
                    }
                    else
                    {
                        complete = false;
                    }
                }
            }

            yield return new WaitForEndOfFrame();
        }
        // Clearing the handle tells the next setup there is no loader to stop.
        recordingsAsyncIEnu = null;
    }

    /// <summary>
    /// Maps a persona to the localised name of a fixed playableCharacters entry; personas without a
    /// case give an empty string.
    /// </summary>
    private string GetCharacterName(KillableCharType target)
    {
        switch (target)
        {
            case KillableCharType.Alice:
                return _api.local.GetStringValue(_api.upgradeData.playableCharacters[2].localNameID, string.Empty);
            case KillableCharType.Dahlia:
                return _api.local.GetStringValue(_api.upgradeData.playableCharacters[5].localNameID, string.Empty);
            case KillableCharType.Evelyn:
                return _api.local.GetStringValue(_api.upgradeData.playableCharacters[6].localNameID, string.Empty);
            case KillableCharType.Ivy:
                return _api.local.GetStringValue(_api.upgradeData.playableCharacters[3].localNameID, string.Empty);
            case KillableCharType.Katherine:
                return _api.local.GetStringValue(_api.upgradeData.playableCharacters[4].localNameID, string.Empty);
            case KillableCharType.Rose:
                return _api.local.GetStringValue(_api.upgradeData.playableCharacters[7].localNameID, string.Empty);
            case KillableCharType.Vesper:
                return _api.local.GetStringValue(_api.upgradeData.playableCharacters[8].localNameID, string.Empty);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Destroys the row buttons of the type shown before; their data stays in collectibleDatas.
    /// </summary>
    private void CleanupCollectibleButtons()
    {
        if (collectibleItemsUI == null)
        {
            collectibleItemsUI = new List<Button>();
        }
        for (int i = 0; i < collectibleItemsUI.Count; i++)
        {
            Destroy(collectibleItemsUI[i].gameObject);
        }
        collectibleItemsUI.Clear();
    }

    /// <summary>
    /// Switches the collectibles page to one type. Out-of-range targets and the type already shown
    /// are ignored, which is why setup resets the current type to -1.
    /// </summary>
    public void ShowTargetCollectibleType(int target)
    {
        if (target < 0 || target >= collectibleTypeImages.Length || curCollectibleTypePos == target)
        {
            return;
        }

        for (int i = 0; i < collectibleTypeImages.Length; i++)
        {
            collectibleTypeImages[i].color = defaultSelectionTypeColour;
        }

        collectibleTypeImages[target].color = selectedSelectionTypeColour;
        curCollectibleTypePos = target;

        CleanupCollectibleButtons();
        curCollectData = collectibleDatas[target];

        // Content height is entry count times the prefab height, so 7 entries 40 units tall give
        // 280 and the scroll area fits the list exactly.
        float elementHeight = collectibleEntryPrefab.GetComponent<RectTransform>().sizeDelta.y;

        // Resize main window
        collectibleDisplaySpace.sizeDelta = new Vector2(collectibleDisplaySpace.sizeDelta.x, curCollectData.Count * elementHeight);

        // Call up relevant element
        collectibleTypeTitleText.text = _api.local.GetStringValue(collectibleTypeTitleLocalID[target], string.Empty);
        if(collectibleTypeTitleText.text == null || collectibleTypeTitleText.text == string.Empty)
        {
            collectibleTypeTitleText.text = collectibleTypeTitleLocalID[target];
        }

        // Generate collectible list
        for (int i = 0; i < curCollectData.Count; i++)
        {
            // Each row is a fresh prefab instance placed by hand at y = -i * height under the
            // content rect; scale is reset to one because reparenting keeps world scale and can
            // leave the local scale changed.
            GameObject curInstance = Instantiate(collectibleEntryPrefab);
            Text childText = curInstance.GetComponentInChildren<Text>();

            curInstance.SetActive(true);
            curInstance.transform.SetParent(collectibleDisplaySpace);
            curInstance.transform.localPosition = new Vector3(0, -i * elementHeight, 0);
            curInstance.transform.localScale = Vector3.one;
            // A row label falls back to the raw title key when it has no translation.
            childText.text = _api.local.GetStringValue(curCollectData[i].titleLocal, string.Empty);
            if(childText.text == null || childText.text == string.Empty)
            {
                childText.text = curCollectData[i].titleLocal;
            }
            collectibleItemsUI.Add(curInstance.GetComponent<Button>());

        }

        // Show first item
        curCollectibleItemPos = 0;
        // Index 0 exists because setup adds a placeholder to any empty type.
        collectibleItemsUI[0].Select();
        ShowCollectibleItem();
    }

    /// <summary>
    /// Click handler for entry rows: finds which row is selected and shows it. If the selected
    /// object is a button outside this list, the previous position is shown again; when the
    /// selection isn't a button nothing happens.
    /// </summary>
    public void OnCollectibleOnClick()
    {
        GameObject prevSelectedGO = EventSystem.current.currentSelectedGameObject;
        Selectable prevSelectedSelectable = null;
        if (prevSelectedGO != null)
        {
            prevSelectedSelectable = prevSelectedGO.GetComponent<Button>();
        }
        if (prevSelectedSelectable != null)
        {
            for (int i = 0; i < collectibleItemsUI.Count; i++)
            {
                if (prevSelectedSelectable == collectibleItemsUI[i])
                {
                    curCollectibleItemPos = i;
                    break;
                }
            }

            ShowCollectibleItem();
        }
    }

    /// <summary>
    /// Selects row pos and shows its details; positions past the row count are ignored.
    /// </summary>
    public void ShowTargetCollectibleItem(int pos)
    {
        if (pos < collectibleItemsUI.Count)
        {
            curCollectibleItemPos = pos;
            SelectObject(collectibleItemsUI[pos]);
            ShowCollectibleItem();
        }
    }

    /// <summary>
    /// Fills the detail area for the entry at curCollectibleItemPos. The entry's type cast to int
    /// picks which per-type panel is visible and which splash, raw splash, flare and extra text
    /// widgets are written.
    /// </summary>
    private void ShowCollectibleItem()
    {
        int curType = (int)curCollectData[curCollectibleItemPos].type;

        if (collectibleIconImage != null)
        {
            if (curCollectData[curCollectibleItemPos].icon != null)
            {
                collectibleIconImage.sprite = curCollectData[curCollectibleItemPos].icon;
                collectibleIconImage.color = Color.white;
            }
            else
            {
                collectibleIconImage.color = Color.clear;
            }
        }

        if(collectibleInfoTitleText != null)
        {
            collectibleInfoTitleText.text = _api.local.GetStringValue(curCollectData[curCollectibleItemPos].titleLocal, string.Empty);
            if (collectibleInfoTitleText.text == null || collectibleInfoTitleText.text == string.Empty)
            {
                collectibleInfoTitleText.text = curCollectData[curCollectibleItemPos].titleLocal;
            }
        }
        if (collectibleInfoBodyText != null)
        {
            collectibleInfoBodyText.text = _api.local.GetStringValue(curCollectData[curCollectibleItemPos].bodyLocal, string.Empty);
            if(collectibleInfoBodyText.text == null || collectibleInfoBodyText.text == string.Empty)
            {
                collectibleInfoBodyText.text = curCollectData[curCollectibleItemPos].bodyLocal;
            }

            if (curCollectData[curCollectibleItemPos].type == CollectibleTypes.PHOTO ||
                curCollectData[curCollectibleItemPos].type == CollectibleTypes.CLUES ||
                curCollectData[curCollectibleItemPos].type == CollectibleTypes.TAPE)
            {
                // Photo, clue and tape bodies carry a {0} slot for a name: replaceLocal is
                // localised when possible, then lower-cased with the first letter capitalised, so
                // "hELLO" becomes "Hello", before being formatted in.
                string characterName = _api.local.GetStringValue(curCollectData[curCollectibleItemPos].replaceLocal, string.Empty);
                if(characterName == null || characterName == string.Empty)
                {
                    characterName = curCollectData[curCollectibleItemPos].replaceLocal;
                }

                if (characterName != null && characterName != string.Empty)
                {
                    char[] charArr = characterName.ToLower().ToCharArray();
                    charArr[0] = Char.ToUpper(charArr[0]);
                    characterName = new string(charArr);
                }
                collectibleInfoBodyText.text = string.Format(collectibleInfoBodyText.text, characterName);
            }
            else if (curCollectData[curCollectibleItemPos].type == CollectibleTypes.STATION)
            {
                // Station bodies get the raw exp string kept in replaceLocal formatted into their
                // {0} slot.
                collectibleInfoBodyText.text = string.Format(collectibleInfoBodyText.text, curCollectData[curCollectibleItemPos].replaceLocal);
            }
        }

        for (int i = 0; i < collectibleTypeInfoSection.Length; i++)
        {
            if (collectibleTypeInfoSection[i] != null)
            {
                if (i == curType)
                {
                    collectibleTypeInfoSection[i].alpha = 1;
                }
                else
                {
                    collectibleTypeInfoSection[i].alpha = 0;
                }
            }
        }

        // Sprite splashes go to this type's Image and texture splashes to its RawImage. Both
        // blocks set the same flare, so when a type has both widgets the raw texture block decides
        // the flare.
        if (collectibleInfoSplash != null &&
            curType < collectibleInfoSplash.Length &&
            collectibleInfoSplash[curType] != null)
        {
            if (curCollectData[curCollectibleItemPos].splash != null)
            {
                collectibleInfoSplash[curType].sprite = curCollectData[curCollectibleItemPos].splash;
                collectibleInfoSplash[curType].color = Color.white;

                if (collectibleInfoFlares[curType] != null)
                {
                    collectibleInfoFlares[curType].alpha = 1;
                }
            }
            else
            {
                collectibleInfoSplash[curType].color = Color.clear;
                if (collectibleInfoFlares[curType] != null)
                {
                    collectibleInfoFlares[curType].alpha = 0;
                }
            }
        }

        if (collectibleInfoRawSplash != null &&
            curType < collectibleInfoRawSplash.Length &&
            collectibleInfoRawSplash[curType] != null)
        {
            if (curCollectData[curCollectibleItemPos].tSplash != null)
            {
                collectibleInfoRawSplash[curType].texture = curCollectData[curCollectibleItemPos].tSplash;
                collectibleInfoRawSplash[curType].color = Color.white;

                if (collectibleInfoFlares[curType] != null)
                {
                    collectibleInfoFlares[curType].alpha = 1;
                }
            }
            else
            {
                collectibleInfoRawSplash[curType].color = Color.clear;

                if (collectibleInfoFlares[curType] != null)
                {
                    collectibleInfoFlares[curType].alpha = 0;
                }
            }
        }

        if (collectibleInfoExtraInfo != null &&
            curType < collectibleInfoExtraInfo.Length &&
            collectibleInfoExtraInfo[curType] != null)
        {
            collectibleInfoExtraInfo[curType].text = curCollectData[curCollectibleItemPos].extra;
        }

        PlayTargetAudio(selectingAudioClip);
    }

    /// <summary>
    /// Selection handler for entry rows that scrolls the list so the selected row stays inside the
    /// mask.
    /// </summary>
    public void OnCollectibleSelect()
    {
        GameObject currentSelectedGO = EventSystem.current.currentSelectedGameObject;
        Selectable currentSelectedSelectable = null;
        if (currentSelectedGO != null)
        {
            currentSelectedSelectable = currentSelectedGO.GetComponent<Button>();
        }

        if (currentSelectedSelectable != null)
        {

            // Get mask
            float posY = Mathf.Round(collectibleDisplaySpace.anchoredPosition.y);
            // Visible rows run from ceil(posY/height) up to ceil((posY+mask)/height), exclusive.
            // With 50-unit rows, a 300-unit mask and posY 100 that is rows 2 to 7; selecting row 9
            // sets the offset to (9-1)*50 = 400, leaving one row above it in view.
            float maskHeight = collectibleDisplaySpaceMask.sizeDelta.y;
            float entryHeight = collectibleEntryPrefab.GetComponent<RectTransform>().sizeDelta.y;

            int minYPos = Mathf.CeilToInt(posY / entryHeight);
            int maxYPos = Mathf.CeilToInt((posY + maskHeight) / entryHeight);

            // A selected button not found in the list counts as row 0.
            int curButton = 0;

            for(int i = 0; i < collectibleItemsUI.Count; i++)
            {
                if(collectibleItemsUI[i] == currentSelectedSelectable)
                {
                    curButton = i;
                    break;
                }
            }

            if(curButton < minYPos || curButton >= maxYPos)
            {
                collectibleDisplaySpace.anchoredPosition = new Vector2(collectibleDisplaySpace.anchoredPosition.x, (curButton-1) * entryHeight);
            }
        }
    }

    /// <summary>
    /// Undoes what SetupCollectibleSection and ShowTargetCollectibleType built: type icons, entry
    /// lists, splashes and instantiated rows. The list objects themselves are kept for reuse.
    /// </summary>
    private void CleanupCollectibleSection()
    {
        for (int i = 0; i < collectibleTypeImages.Length; i++)
        {
            collectibleTypeImages[i].sprite = null;
        }

        if (collectibleDatas != null)
        {
            for (int i = 0; i < collectibleDatas.Length; i++)
            {
                if (collectibleDatas[i] != null)
                {

                    collectibleDatas[i].Clear();
                }
            }
        }

        if (collectibleInfoSplash != null)
        {
            for (int i = 0; i < collectibleInfoSplash.Length; i++)
            {
                if (collectibleInfoSplash[i] != null)
                {
                    collectibleInfoSplash[i].sprite = null;
                }
            }
        }

        if (collectibleInfoRawSplash != null)
        {
            for (int i = 0; i < collectibleInfoRawSplash.Length; i++)
            {
                if (collectibleInfoRawSplash[i] != null)
                {
                    collectibleInfoRawSplash[i].texture = null;
                }
            }
        }

        // Cleanup collectible buttons
        if (collectibleItemsUI != null)
        {
            for (int i = 0; i < collectibleItemsUI.Count; i++)
            {
                Destroy(collectibleItemsUI[i].gameObject);
            }
            collectibleItemsUI.Clear();
        }
    }

    public void IncrementCollectibleType()
    {
        // Wraps around the type count: with seven types, stepping forward from 6 goes to 0 and, in
        // DecrementCollectibleType, stepping back from 0 goes to 6.
        int curSetting = curCollectibleTypePos + 1;
        if (curSetting >= collectibleTypeIconPath.Length)
        {
            curSetting = 0;
        }
        ShowTargetCollectibleType(curSetting);
        PlayTargetAudio(selectingAudioClip);
    }

    public void DecrementCollectibleType()
    {
        int curSetting = curCollectibleTypePos - 1;
        if (curSetting < 0)
        {
            curSetting = collectibleTypeIconPath.Length - 1;
        }
        ShowTargetCollectibleType(curSetting);
        PlayTargetAudio(backAudioClip);
    }

    /// <summary>
    /// Resets the evidence page for a new opening and starts loading every splash image in the
    /// background; the category rows themselves are built by ShowTargetEvidenceType.
    /// </summary>
    private void SetupEvidenceSection()
    {
        // Load the icons
        evidenceTypeIcons = new Sprite[evidenceTypeIconPaths.Length];
        // Category icons load synchronously here and are shared by the selector icons and the
        // detail header.
        for (int i = 0; i < evidenceTypeIcons.Length; i++)
        {
            evidenceTypeIcons[i] = Resources.Load<Sprite>(evidenceTypeIconPaths[i]);
        }

        // Set UI icons
        for (int i = 0; i < evidenceSelectIcons.Length; i++)
        {
            if (i < evidenceTypeIcons.Length)
            {
                evidenceSelectIcons[i].sprite = evidenceTypeIcons[i];
            }
        }

        // Clear evidence page
        foreach (GameObject go in evidenceWrapper)
        {
            // Every row starts hidden, with empty bars and unlit pips.
            go.SetActive(false);
        }
        foreach (Image i in evidenceProgressBar)
        {
            i.fillAmount = 0;
        }
        foreach (Image i in evidenceProgressState1)
        {
            i.sprite = evidenceProgressStates[0];
        }
        foreach (Image i in evidenceProgressState2)
        {
            i.sprite = evidenceProgressStates[0];
        }
        foreach (Image i in evidenceProgressState3)
        {
            i.sprite = evidenceProgressStates[0];
        }
        foreach (Image i in evidenceProgressState4)
        {
            i.sprite = evidenceProgressStates[0];
        }

        if (curEvidenceText != null)
        {
            curEvidenceText.text = string.Empty;
        }
        curEvidenceTypePos = -1;

        // Begin loading evidence resources
        if (evidenceAsyncIEnu != null)
        {
            // A loader left over from an earlier opening is stopped before a new one starts.
            StopCoroutine(evidenceAsyncIEnu);
        }
        evidenceAsyncIEnu = _EvidenceLoadAsync();
        StartCoroutine(evidenceAsyncIEnu);
    }

    /// <summary>
    /// Starts one asynchronous Sprite load for each entry of the seven evidence arrays, then polls
    /// once per frame until all have finished.
    /// </summary>
    private IEnumerator _EvidenceLoadAsync()
    {
        List<ResourceRequest> evidenceAsyncLoadsMonster = new List<ResourceRequest>();
        List<ResourceRequest> evidenceAsyncLoadsManni = new List<ResourceRequest>();
        List<ResourceRequest> evidenceAsyncLoadsPenalty = new List<ResourceRequest>();
        List<ResourceRequest> evidenceAsyncLoadsWall = new List<ResourceRequest>();
        List<ResourceRequest> evidenceAsyncLoadsTraps = new List<ResourceRequest>();
        List<ResourceRequest> evidenceAsyncLoadsPickup = new List<ResourceRequest>();
        List<ResourceRequest> evidenceAsyncLoadsEmily = new List<ResourceRequest>();

        Type spriteType = typeof(Sprite);
        for (int i = 0; i < evidenceDataMonster.Length; i++)
        {
            evidenceAsyncLoadsMonster.Add(Resources.LoadAsync(evidenceDataMonster[i].splashPath, spriteType));
        }
        for (int i = 0; i < evidenceDataManni.Length; i++)
        {
            evidenceAsyncLoadsManni.Add(Resources.LoadAsync(evidenceDataManni[i].splashPath, spriteType));
        }
        for (int i = 0; i < evidenceDataPenalty.Length; i++)
        {
            evidenceAsyncLoadsPenalty.Add(Resources.LoadAsync(evidenceDataPenalty[i].splashPath, spriteType));
        }
        for (int i = 0; i < evidenceDataWall.Length; i++)
        {
            evidenceAsyncLoadsWall.Add(Resources.LoadAsync(evidenceDataWall[i].splashPath, spriteType));
        }
        for (int i = 0; i < evidenceDataTrap.Length; i++)
        {
            evidenceAsyncLoadsTraps.Add(Resources.LoadAsync(evidenceDataTrap[i].splashPath, spriteType));
        }
        for (int i = 0; i < evidenceDataPickup.Length; i++)
        {
            evidenceAsyncLoadsPickup.Add(Resources.LoadAsync(evidenceDataPickup[i].splashPath, spriteType));
        }
        for (int i = 0; i < evidenceDataEmily.Length; i++)
        {
            evidenceAsyncLoadsEmily.Add(Resources.LoadAsync(evidenceDataEmily[i].splashPath, spriteType));
        }

        // Wait for callbacks
        bool complete = false;
        while (!complete)
        {
            complete = true;

            for (int i = 0; i < evidenceAsyncLoadsMonster.Count; i++)
            {
                // A load counts once isDone is true; its sprite is stored only when the entry has
                // no splash yet, so each entry is written at most once.
                complete &= evidenceAsyncLoadsMonster[i].isDone;

                if (evidenceAsyncLoadsMonster[i].isDone && evidenceDataMonster[i].splash == null)
                {
                    evidenceDataMonster[i].splash = (Sprite)evidenceAsyncLoadsMonster[i].asset;
                }
            }
            for (int i = 0; i < evidenceAsyncLoadsManni.Count; i++)
            {
                complete &= evidenceAsyncLoadsManni[i].isDone;
                if (evidenceAsyncLoadsManni[i].isDone && evidenceDataManni[i].splash == null)
                {
                    evidenceDataManni[i].splash = (Sprite)evidenceAsyncLoadsManni[i].asset;
                }
            }
            for (int i = 0; i < evidenceAsyncLoadsPenalty.Count; i++)
            {
                complete &= evidenceAsyncLoadsPenalty[i].isDone;
                if (evidenceAsyncLoadsPenalty[i].isDone && evidenceDataPenalty[i].splash == null)
                {
                    evidenceDataPenalty[i].splash = (Sprite)evidenceAsyncLoadsPenalty[i].asset;
                }
            }
            for (int i = 0; i < evidenceAsyncLoadsWall.Count; i++)
            {
                complete &= evidenceAsyncLoadsWall[i].isDone;
                if (evidenceAsyncLoadsWall[i].isDone && evidenceDataWall[i].splash == null)
                {
                    evidenceDataWall[i].splash = (Sprite)evidenceAsyncLoadsWall[i].asset;
                }
            }
            for (int i = 0; i < evidenceAsyncLoadsTraps.Count; i++)
            {
                complete &= evidenceAsyncLoadsTraps[i].isDone;
                if (evidenceAsyncLoadsTraps[i].isDone && evidenceDataTrap[i].splash == null)
                {
                    evidenceDataTrap[i].splash = (Sprite)evidenceAsyncLoadsTraps[i].asset;
                }
            }
            for (int i = 0; i < evidenceAsyncLoadsPickup.Count; i++)
            {
                complete &= evidenceAsyncLoadsPickup[i].isDone;
                if (evidenceAsyncLoadsPickup[i].isDone && evidenceDataPickup[i].splash == null)
                {
                    evidenceDataPickup[i].splash = (Sprite)evidenceAsyncLoadsPickup[i].asset;
                }
            }
            for (int i = 0; i < evidenceAsyncLoadsEmily.Count; i++)
            {
                complete &= evidenceAsyncLoadsEmily[i].isDone;
                if (evidenceAsyncLoadsEmily[i].isDone && evidenceDataEmily[i].splash == null)
                {
                    evidenceDataEmily[i].splash = (Sprite)evidenceAsyncLoadsEmily[i].asset;
                }
            }

            // Yield until next frame
            yield return new WaitForEndOfFrame();
        }
        // Clearing the handle tells setup and cleanup there is no loader left to stop.
        evidenceAsyncIEnu = null;
    }

    /// <summary>
    /// Releases what the evidence page loaded: category icons, selector sprites, the running
    /// loader, and each data entry's splash and exp.
    /// </summary>
    private void CleanupEvidenceSection()
    {
        // Clear icons
        if (evidenceTypeIcons != null)
        {
            for (int i = 0; i < evidenceTypeIcons.Length; i++)
            {
                evidenceTypeIcons[i] = null;
            }
        }

        for (int i = 0; i < evidenceSelectIcons.Length; i++)
        {
            evidenceSelectIcons[i].sprite = null;
        }

        // Clean any ongoing loading activity
        if (evidenceAsyncIEnu != null)
        {
            // The loader is stopped before the splashes are cleared below, so it can't write them
            // back afterwards.
            StopCoroutine(evidenceAsyncIEnu);
            evidenceAsyncIEnu = null;
        }

        // Evidence clearing
        for (int i = 0; i < evidenceDataMonster.Length; i++)
        {
            evidenceDataMonster[i].splash = null;
            evidenceDataMonster[i].exp = 0;
        }
        for (int i = 0; i < evidenceDataManni.Length; i++)
        {
            evidenceDataManni[i].splash = null;
            evidenceDataManni[i].exp = 0;
        }
        for (int i = 0; i < evidenceDataPenalty.Length; i++)
        {
            evidenceDataPenalty[i].splash = null;
            evidenceDataPenalty[i].exp = 0;
        }
        for (int i = 0; i < evidenceDataWall.Length; i++)
        {
            evidenceDataWall[i].splash = null;
            evidenceDataWall[i].exp = 0;
        }
        for (int i = 0; i < evidenceDataTrap.Length; i++)
        {
            evidenceDataTrap[i].splash = null;
            evidenceDataTrap[i].exp = 0;
        }
        for (int i = 0; i < evidenceDataPickup.Length; i++)
        {
            evidenceDataPickup[i].splash = null;
            evidenceDataPickup[i].exp = 0;
        }
        for (int i = 0; i < evidenceDataEmily.Length; i++)
        {
            evidenceDataEmily[i].splash = null;
            evidenceDataEmily[i].exp = 0;
        }
    }

    //CHANGED - More modifications for evidence
    // Display target evidence type
    public void ShowTargetEvidenceType(int target)
    {
        // Rebuilds the evidence list for one category. Out-of-range targets and the category
        // already shown are ignored.
        if (target < 0 || target >= evidenceTypeIcons.Length || curEvidenceTypePos == target)
        {
            return;
        }

        curEvidenceTypePos = target;

        for (int i = 0; i < evidenceSelectIcons.Length; i++)
        {
            if (i == target)
            {
                evidenceSelectIcons[i].color = selectedSelectionTypeColour;
            }
            else
            {
                evidenceSelectIcons[i].color = defaultSelectionTypeColour;
            }
        }

        // The category heading falls back to its key; the detail title copies it, and the body,
        // exp line and splash are blanked until a row is shown.
        if (curEvidenceText != null && target < curEvidenceTypeLocalID.Length)
        {
            curEvidenceText.text = _api.local.GetStringValue(curEvidenceTypeLocalID[target], string.Empty);
            if(curEvidenceText.text == null || curEvidenceText.text == string.Empty)
            {
                curEvidenceText.text = curEvidenceTypeLocalID[target];
            }
        }
        if (evidenceTypeIcon != null && target < evidenceTypeIcons.Length)
        {
            evidenceTypeIcon.sprite = evidenceTypeIcons[target];
        }

        if (evidenceTitleText != null)
        {
            evidenceTitleText.text = curEvidenceText.text;
        }
        if (evidenceBodyText != null)
        {
            evidenceBodyText.text = string.Empty;
        }
        if (evidenceExpText != null)
        {
            evidenceExpText.text = string.Empty;
        }

        if (targetSplash != null)
        {
            targetSplash.sprite = null;
            targetSplash.color = Color.clear;
        }

        if (curEvidenceTypeDatas == null)
        {
            curEvidenceTypeDatas = new List<EvidenceUIData>();
        }
        curEvidenceTypeDatas.Clear();

        EvidenceUIData[] targetEvidenceList = null;

        // The progress list is created when missing so the matching loop below can run on a fresh
        // save.
        if (_api.progressData.evidenceList == null)
        {
            _api.progressData.evidenceList = new List<DetectiveProgress>();
        }

        // Add evidence types
        if (target == 0)
        {
            // Categories 0 to 5 map to the monster, manni, penalty, wall, trap and
            // evidenceDataEmily arrays; the pickup array is not offered as a category here.
            targetEvidenceList = evidenceDataMonster;
        }
        else if (target == 1)
        {
            targetEvidenceList = evidenceDataManni;
        }
        else if (target == 2)
        {
            targetEvidenceList = evidenceDataPenalty;
        }
        else if (target == 3)
        {
            targetEvidenceList = evidenceDataWall;
        }
        else if (target == 4)
        {
            targetEvidenceList = evidenceDataTrap;
        }
        else if (target == 5)
        {
            targetEvidenceList = evidenceDataEmily;
        }

        // An entry is listed only when some progress record has its id; the first matching
        // record's collectedExp is copied into the entry. Listed entries keep their data-array
        // order.
        for (int i = 0; i < targetEvidenceList.Length; i++)
        {
            for (int j = 0; j < _api.progressData.evidenceList.Count; j++)
            {
                if (_api.progressData.evidenceList[j].type == targetEvidenceList[i].id)
                {
                    targetEvidenceList[i].exp = _api.progressData.evidenceList[j].collectedExp;
                    curEvidenceTypeDatas.Add(targetEvidenceList[i]);
                    break;
                }
            }
        }
        // Once the tutorial flag "unfocus" is set, the first entry of category 5 is added with exp
        // 4, on top of any entries found above.
        if (target == 5 && _api.progressData.tutorialState.tutorialFlagsReached.Contains("unfocus"))
        {
            targetEvidenceList[0].exp = 4;
            targetEvidenceList[0].level = 3;
            curEvidenceTypeDatas.Add(targetEvidenceList[0]);
        }

        // An empty category still shows one row: the shared placeholder.
        if (curEvidenceTypeDatas.Count == 0)
        {
            curEvidenceTypeDatas.Add(evidenceEmptyList);
        }

        // Display evidence in list
        for (int i = 0; i < evidenceItemText.Length; i++)
        {
            if (i < curEvidenceTypeDatas.Count)
            {
                // Has to run before the title check below, because it writes the entry's level
                // from its exp.
                SetupEvidenceProgressState(i);

                if(evidenceItemText[i] != null)
                {
                    // Titles show at level 2 and above, and at level 0; level 1 shows "???".
                    if(curEvidenceTypeDatas[i].level > 1 || curEvidenceTypeDatas[i].level == 0)
                    {
                        evidenceItemText[i].text = _api.local.GetStringValue(curEvidenceTypeDatas[i].titleLocal, curEvidenceTypeDatas[i].titleLocal);
                    }
                    else
                    {
                        evidenceItemText[i].text = "???";
                    }
                }

                if (evidenceItemButton[i] != null)
                {
                    evidenceItemButton[i].gameObject.SetActive(true);
                }
            }
            else
            {
                if (evidenceItemButton[i] != null)
                {
                    evidenceItemButton[i].gameObject.SetActive(false);
                }
            }
        }

        // The old selection's hover look is removed before focus moves to the first row.
        GameObject prevSelectedGO = EventSystem.current.currentSelectedGameObject;
        if (prevSelectedGO != null)
        {
            prevSelectedGO.GetComponent<Selectable>().OnPointerExit(null);
        }
        SelectObject(evidenceItemButton[0]);
        ShowTargetEvidenceItem(0);
    }

    /// <summary>
    /// Draws the progress of row target from its exp. GetEvidenceUnlockState returns four ints:
    /// element 0 becomes the entry's level and drives the pips, and all four feed the bar. An exp
    /// of -1 hides the row and returns before the bar and pips are touched.
    /// </summary>
    private void SetupEvidenceProgressState(int target)
    {
        // Defaults for a target past the data: level -1 keeps every pip unlit, and element 3 being
        // -1 fills the bar.
        int[] progression = { -1, -1, -1, -1 };

        if (target < curEvidenceTypeDatas.Count)
        {
            if (target < evidenceWrapper.Length)
            {
                evidenceWrapper[target].gameObject.SetActive(!(curEvidenceTypeDatas[target].exp == -1));
            }

            if (curEvidenceTypeDatas[target].exp == -1)
            {
                return;
            }

            progression = _api.gameManager.GetEvidenceUnlockState(curEvidenceTypeDatas[target].exp);

            curEvidenceTypeDatas[target].level = progression[0];
        }

        if (target < evidenceProgressBar.Length)
        {
            float fillAmount = 0;
            // Element 3 equal to -1 fills the bar completely; when element 1 is 1 or less
            // otherwise, the fill stays 0.
            if (progression[3] == -1)
            {
                fillAmount = 1f;
            }
            else if (progression[1] > 1)
            {
                // Whole levels plus a fraction of the next: element 1 is used as the level count
                // and elements 2 and 3 as progress inside the current level. With [2, 4, 1, 2] the
                // fill is 1/3 + (1/2)/3 = 0.5.
                fillAmount = (float)(progression[0] - 1) / (float)(progression[1]-1) + (float)progression[2] / (float)progression[3] / (progression[1] - 1);
            }
            evidenceProgressBar[target].fillAmount = fillAmount;
        }

        if (target < evidenceProgressState1.Length)
        {
            // Pip k is lit with sprite k once the level reaches k: level 2 lights pips one and two
            // and leaves three and four unlit.
            if (progression[0] > 0)
            {
                evidenceProgressState1[target].sprite = evidenceProgressStates[1];
            }
            else
            {
                evidenceProgressState1[target].sprite = evidenceProgressStates[0];
            }
        }
        if (target < evidenceProgressState2.Length)
        {
            if (progression[0] > 1)
            {
                evidenceProgressState2[target].sprite = evidenceProgressStates[2];
            }
            else
            {
                evidenceProgressState2[target].sprite = evidenceProgressStates[0];
            }
        }
        if (target < evidenceProgressState3.Length)
        {
            if (progression[0] > 2)
            {
                evidenceProgressState3[target].sprite = evidenceProgressStates[3];
            }
            else
            {
                evidenceProgressState3[target].sprite = evidenceProgressStates[0];
            }
        }
        if (target < evidenceProgressState4.Length)
        {
            if (progression[0] > 3)
            {
                evidenceProgressState4[target].sprite = evidenceProgressStates[4];
            }
            else
            {
                evidenceProgressState4[target].sprite = evidenceProgressStates[0];
            }
        }
    }

    // Cycle between evidence types
    public void IncrementEvidenceType()
    {
        // Same wrap rule as the collectibles, over the evidence category count.
        int curSetting = curEvidenceTypePos + 1;
        if (curSetting >= evidenceTypeIcons.Length)
        {
            curSetting = 0;
        }
        ShowTargetEvidenceType(curSetting);
        PlayTargetAudio(selectingAudioClip);
    }

    public void DecrementEvidenceType()
    {
        int curSetting = curEvidenceTypePos - 1;
        if (curSetting < 0)
        {
            curSetting = evidenceTypeIcons.Length - 1;
        }
        ShowTargetEvidenceType(curSetting);
        PlayTargetAudio(backAudioClip);
    }

    // Display target evidence item
    public void ShowTargetEvidenceItem(int target)
    {
        // Selects the row's button and shows its details. Reveal thresholds: title from level 2,
        // body from level 3, exp line from level 4; level 0 reveals title and body but not the exp
        // line.
        if (target < evidenceItemButton.Length)
        {
            SelectObject(evidenceItemButton[target]);
        }

        if(curEvidenceTypeDatas != null && target < curEvidenceTypeDatas.Count)
        {
            if (evidenceTitleText != null)
            {
                if (curEvidenceTypeDatas[target].level > 1 || curEvidenceTypeDatas[target].level == 0)
                {
                    evidenceTitleText.text = _api.local.GetStringValue(curEvidenceTypeDatas[target].titleLocal, curEvidenceTypeDatas[target].titleLocal);
                }
                else
                {
                    evidenceTitleText.text = "???";
                }
            }

            if (evidenceBodyText != null)
            {
                if (curEvidenceTypeDatas[target].level > 2 || curEvidenceTypeDatas[target].level == 0)
                {
                    evidenceBodyText.text = _api.local.GetStringValue(curEvidenceTypeDatas[target].bodyLocal, curEvidenceTypeDatas[target].bodyLocal);
                }
                else
                {
                    evidenceBodyText.text = "???";
                }
            }


            if (targetSplash != null)
            {
                // Entries flagged noSplash show no picture; otherwise the loaded splash is used,
                // which is still null if its load hasn't finished.
                if (curEvidenceTypeDatas[target].noSplash)
                {
                    targetSplash.sprite = null;
                    targetSplash.color = Color.clear;
                }
                else
                {
                    targetSplash.sprite = curEvidenceTypeDatas[target].splash;
                    targetSplash.color = Color.white;
                }
            }

            if (evidenceExpText != null)
            {
                if(curEvidenceTypeDatas[target].level < 4)
                {
                    evidenceExpText.text = "???";
                }
                else
                {
                    evidenceExpText.text = "+90 EXP";
                }
            }

            PlayTargetAudio(selectingAudioClip);
        }
    }

    // Generic Audio Handler
    private void PlayTargetAudio(AudioClip target)
    {
        // One sound at a time: the source is stopped and restarted with the new clip, so sounds
        // played through this method never overlap.
        if (pauseMenuSoundSource != null && target != null)
        {
            pauseMenuSoundSource.Stop();
            pauseMenuSoundSource.clip = target;
            pauseMenuSoundSource.Play();
        }
    }

    /// <summary>
    /// Puts the hint overlay in its hidden state for a new opening, cancels any fade and forgets
    /// the saved selection. The gradient sprite is loaded here and released by CleanupHintSection.
    /// </summary>
    private void SetupHintSection()
    {
        if (hintSection != null)
        {
            hintSection.alpha = 0;
            hintSection.interactable = false;
            hintSection.blocksRaycasts = false;

            hintSection.gameObject.SetActive(false);
        }

        if(hintFadeIEnu != null)
        {
            StopCoroutine(hintFadeIEnu);
            hintFadeIEnu = null;
        }

        hintPrevSelected = null;

        if (hintGradient != null)
        {
            hintGradient.sprite = Resources.Load<Sprite>(hintGradientSpritePath);
        }
    }

    /// <summary>
    /// Same hidden state as setup, and also drops the splash and gradient sprite references.
    /// </summary>
    private void CleanupHintSection()
    {
        if (hintSection != null)
        {
            hintSection.alpha = 0;
            hintSection.interactable = false;
            hintSection.blocksRaycasts = false;

            hintSection.gameObject.SetActive(false);
        }

        if (hintFadeIEnu != null)
        {
            StopCoroutine(hintFadeIEnu);
            hintFadeIEnu = null;
        }

        if (hintSplash != null)
        {
            hintSplash.sprite = null;
        }

        if (hintGradient != null)
        {
            hintGradient.sprite = null;
        }
    }

    public void ToggleHintSection()
    {
        // Ignored while hintFadeIEnu marks a fade in progress; otherwise an alpha of exactly 1
        // hides the overlay and any other alpha shows it.
        if (hintSection != null && hintFadeIEnu == null)
        {
            if (hintSection.alpha == 1)
            {
                HideHintSection();
            }
            else
            {
                ShowHintSection();
            }
        }
    }

    private void ShowHintSection()
    {
        if (hintSection != null)
        {
            // The overlay blocks raycasts at once but becomes interactable only when the fade-in
            // ends.
            hintSection.gameObject.SetActive(true);
            hintSection.blocksRaycasts = true;

            // The current selection is saved and cleared, with its hover look removed, so the page
            // behind loses its focus and highlight while the overlay is up.
            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (current != null)
            {
                hintPrevSelected = current;
                current.GetComponent<Selectable>().OnPointerExit(null);

                EventSystem.current.SetSelectedGameObject(null);
            }

            // The hint type follows the open page: loadout 1, collectibles 2, evidence 3, and 0
            // when none of those is visible, which is the tab menu.
            int targetHintType = 0;
            if (loadoutSection.alpha > 0)
            {
                targetHintType = 1;
            }
            else if (collectibleSection.alpha > 0)
            {
                targetHintType = 2;
            }
            else if (evidenceSection.alpha > 0)
            {
                targetHintType = 3;
            }

            if (hintSplash != null)
            {
                hintSplash.sprite = Resources.Load<Sprite>(hintSpritesPaths[targetHintType]);
            }
            if (hintBodyText != null)
            {
                hintBodyText.text = _api.local.GetStringValue(hintBodyLocalID[targetHintType], hintBodyLocalID[targetHintType]);
            }

            if (hintFadeIEnu != null)
            {
                StopCoroutine(hintFadeIEnu);
            }

            hintFadeIEnu = _ShowHintSection();
            StartCoroutine(hintFadeIEnu);
        }
    }

    /// <summary>
    /// Fades in over 0.1 seconds. (Time.time + duration - timer) is the time since the fade began,
    /// so 0.05 seconds in gives 0.5, and SmoothStep eases both ends. Alpha is forced to exactly 1
    /// afterwards, which ToggleHintSection's == 1 test relies on.
    /// </summary>
    private IEnumerator _ShowHintSection()
    {
        float duration = 0.1f;
        float timer = Time.time + duration;
        while (timer >= Time.time)
        {
            hintSection.alpha = Mathf.SmoothStep(0, 1, (Time.time + duration - timer) / duration);

            yield return new WaitForEndOfFrame();
        }

        hintSection.alpha = 1;
        hintSection.interactable = true;
        hintFadeIEnu = null;
    }

    /// <summary>
    /// Starts the fade-out. ControllerCheck calls this on Cancel without the toggle's fade guard,
    /// so a running fade is stopped first.
    /// </summary>
    private void HideHintSection()
    {
        if (hintSection != null)
        {
            hintSection.interactable = false;
            hintSection.blocksRaycasts = true;

            // The selection is cleared again for the fade; the one saved on opening is restored
            // when the fade finishes.
            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (current != null)
            {
                current.GetComponent<Selectable>().OnPointerExit(null);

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

    /// <summary>
    /// Mirror of the fade-in, from 1 to 0 over 0.1 seconds; then the overlay is deactivated, focus
    /// returns to the control saved on opening and the splash sprite is released. The gradient
    /// stays loaded until CleanupHintSection.
    /// </summary>
    private IEnumerator _HideHintSection()
    {
        float duration = 0.1f;
        float timer = Time.time + duration;
        while (timer >= Time.time)
        {
            hintSection.alpha = Mathf.SmoothStep(1, 0, (Time.time + duration - timer) / duration);

            yield return new WaitForEndOfFrame();
        }

        hintSection.alpha = 0;
        hintSection.gameObject.SetActive(false);

        if(hintPrevSelected != null)
        {
            EventSystem.current.SetSelectedGameObject(hintPrevSelected);
        }
        hintPrevSelected = null;

        if (hintSplash != null)
        {
            hintSplash.sprite = null;
        }

        // Clearing the handle last lets ToggleHintSection respond again.
        hintFadeIEnu = null;
    }
}

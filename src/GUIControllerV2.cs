using System.Collections;
using System.Collections.Generic;
using TMPro;
using Dollhouse;
using UnityEngine;
using UnityEngine.UI;

public partial class GUIControllerV2 : MonoBehaviour
{
    /// <summary>
    /// This is private and not marked [SerializeField], so Unity never fills it from the Inspector.
    /// It stays null until code in this class assigns it.
    /// </summary>
    DollhouseAPI _api;

    #region Generic GUI Variables & Functions
    // canvas group attached to parent hud canvas
    CanvasGroup hudCanvas;

    /// <summary>
    /// With [SerializeField], Unity saves this private reference with the scene or prefab and shows
    /// it in the Inspector. It is not public to other classes.
    /// </summary>
    [SerializeField]
    // main gui canvas
    GameObject guiCanvas;
    [SerializeField]
    bool showRecordingIndicators;

    /// <summary>
    /// This is not serialized, so every instance starts at 0 in play mode, whatever was last seen
    /// in the editor.
    /// </summary>
    float masterTimer;
    #endregion

    #region Resource Section Variables
    /// <summary>
    /// [Header] only draws a label in the Inspector and has no runtime effect. Every serialized
    /// field after it, up to the next [Header], is listed under this label.
    /// </summary>
    [Header("Resource Section Variables")]
    // canvas group to fade out this section
    [SerializeField]
    CanvasGroup resourceSection;
    [SerializeField]
    CanvasGroup resourceAltCounterSection;
    [SerializeField]
    CanvasGroup resourceTutorialWrapper;
    [SerializeField]
    CanvasGroup recordingResourceSection;
    [SerializeField]
    CanvasGroup recordingMPResourcesSection;

    [SerializeField]
    CanvasGroup timerSection;
    // the text to display the found resources
    [SerializeField]
    Text timerCounterText;
    [SerializeField]
    Text timerDiffText;
    [SerializeField]
    RectTransform timerDiffTextStartPos;
    // the base image to flash to
    [SerializeField]
    Sprite timerOriginalSprite;
    // the image to flash with
    [SerializeField]
    Sprite timerFlashingSprite;
    // the colour to tint for time is running out
    [SerializeField]
    Color timerWarningColor;

    // an array of all of the resource counters
    [SerializeField]
    GUIResourceCounter[] resourceCounters;
    // the curve that defines the resources animation
    [SerializeField]
    AnimationCurve GUIResourcesNotificationCurve;
    [SerializeField]
    AnimationCurve GUITimerDiffPositionCurve;
    [SerializeField]
    Color GUITimerDiffPosColor;
    [SerializeField]
    Color GUITimerDiffNegColor;

    [SerializeField]
    Text recordingCountText;
    [SerializeField]
    CanvasGroup recordingSubCounterSection;
    [SerializeField]
    Text recordingUnpolishedText;
    // the text to display all the cleansed recordings
    [SerializeField]
    Text recordingCleansedCountText;
    [SerializeField]
    Text recordingBlacklistedCountText;
    [SerializeField]
    Text recordingPurifiedCountText;
    [SerializeField]
    Text recordingLeftCounterText;
    [SerializeField]
	Text recordingDepositCountText;
	// lock and unlock
	[SerializeField]
	Image puzzleRoomLockedIcon;
    [SerializeField]
    Image puzzleRoomUnlockedIcon;


    // the rect transform of the recording background image for sizing
    [SerializeField]
    RectTransform recordingBackgroundImage;
    // the raw images for the cleansing abilities
    [SerializeField]
    RawImage[] cleansedAbilitiesIcons;

    // image of the resource projector icon
    [SerializeField]
    Image resourceProjectorImage;
    // when the robot head is turned on
    [SerializeField]
    Sprite resourceProjectSpriteOn;
    // when head is off
    [SerializeField]
    Sprite resourceProjectSpriteOff;


    // quest item section
    [SerializeField]
    CanvasGroup masterKeySection;
    // image for a held item
    [SerializeField]
    Image questItemImage;
    // image for master key
    [SerializeField]
    Sprite masterKeySprite;
    // image for knife
    [SerializeField]
    Sprite knifeSprite;
    // depending on if its 4:3 or 16:9 ratio
    [SerializeField]
    GameObject specialResourcesBack;

    // the text for how much charge is on the flashlight
    [SerializeField]
    Text flashChargeCounterText;
    // for the flashlight charge
    [SerializeField]
    Image flashlightChargeImage;
    // icon toggles on/off for the flashlight applicability
    [SerializeField]
    Image flashlightAvailableImage;
    // the hotkey to show underneath the flashlight icon
    [SerializeField]
    RectTransform flashlightHotkey;


    // the various nests tapes x / y section
    [SerializeField]
    CanvasGroup finalTapeSection;
    // the tapecounter x
    [SerializeField]
    Text finalTapeKeyCounter;
    // the tapecounter y
    [SerializeField]
    Text finalTapeKillCounter;

    // pause additional items display 
    [SerializeField]
    CanvasGroup healthPackSection;
    [SerializeField]
    Text healthPackCounterText;
    #endregion

    #region Resource Display Functions
    /// <summary>
    /// These coroutine handles are not serialized by Unity. They are null on every new instance
    /// until code in this class assigns them.
    /// </summary>
    float curTimerDisplayed;
    IEnumerator resourceSectionFadeIEnu;
    IEnumerator timerSectionFadeIEnu;
    IEnumerator timerFlashingIEnu;
    IEnumerator updateCleanseAbilitiesList;
    #endregion

    #region Info Section Variables
    [Header("Info Section Variables")]
    // the cavas group for it
    [SerializeField]
    CanvasGroup infoSection;
    // the pop up
    IEnumerator infoSectionFadeIEnu;
    // the header text
    [SerializeField]
    Text infoHeaderText;
    // the body text
    [SerializeField]
    Text infoBodyText;
    // the cost icon on the info section
    [SerializeField]
    Image infoCostIcon;
    // the cost text, pity
    [SerializeField]
    Text infoCostText;
    // the cooldown icon
    [SerializeField]
    Image infoCooldownIcon;
    // the cooldown text
    [SerializeField]
    Text infoCooldown;

    // the bar to the left of the icons to represent souls
    [SerializeField]
    Image infoVerticleBar;
    // the colour for the bar (default is white)
    [SerializeField]
    Color infoVerticleBarDefaultColor;
    // the sprite to display for when its clip duration
    [SerializeField]
    Sprite infoClipDurationSprite;
    // the spot to display for when its power duration
    [SerializeField]
    Sprite infoPowerDurationSprite;

    // the tip info for this
    [SerializeField]
    Text infoTipText;
    // the colour for the tips/flavour
    [SerializeField]
    Color infoTipTextColor;

    // the different header texts if there cost/cooldown/body is null/empty
    [SerializeField]
    string[] infoNoValueTitle;
    [SerializeField]
    string[] infoNoValueBody;
    #endregion

    #region Ability Display Variables
    [Header("Ability Section Variables")]
    // the canvas group for this section
    [SerializeField]
    CanvasGroup abilitySection;
    // the iEnumerator to move through fade out/in
    IEnumerator abilitySectionFadeIEnu;

    // power info
    GUIAbilityInfo[] powerInfo;
    // monster info
    GUIAbilityInfo[] monsterInfo;
    // flashlight info
    GUIAbilityInfo[] chalkInfo;
    // memory info
    GUIAbilityInfo[] reelInfo;
    // an array to setting up the ability icons
    [SerializeField]
    AbilitiesUIIcon[] abilitiesIcons;
    // an array of all the borders sprites
    [SerializeField]
    Sprite[] bordersSprites;
    // an array of all type powers (dash, punch, climb)
    [SerializeField]
    Image[] abilityTypeIcon;
    // an array of all the ability markers
    [SerializeField]
    GUIAbilityMarker[] abilityMarkers;
    // the tip text for all abilities
    [SerializeField]
    CanvasGroup abilityTipTextGroup;

    // the cooldown image for memory reel
    [SerializeField]
    Image memoryCooldownImage;
    // all of the icons that show when the memory reel is unavailabe
    [SerializeField]
    Image memoryUnavailableIcon;
    // the chalk icon in this display
    [SerializeField]
    Image chalkDisplayIcon;

    // the mask colour (element is a parent of main icon)
    [SerializeField]
    Color abilitiesMaskColor;
    // the shadow colour (ability card icon)
    [SerializeField]
    Color abilitiesShadowColor;
    // the colour for when the ability is unavailable
    [SerializeField]
    Color abilitiesLockColor;
    // spacing between the unselected icons (used on 16_9)
    [SerializeField]
    float abIconSpacingOffset;

    // the midtext section, the an image covering some current icons after the selected one
    [SerializeField]
    CanvasGroup abMidTextSection;
    // the cost text for the ability, if it is using souls (iirc)
    [SerializeField]
    Text abCostText;
    // the background image on souls cost
    [SerializeField]
    CanvasGroup abCostBackgroundCanvas;

    // the text for the selected ability
    [SerializeField]
    Text abCurAbilityText;
    // the current icon display section
    [SerializeField]
    CanvasGroup abilityCurCanvas;
    // the current icon used/displayed
    [SerializeField]
    Image abilityCurIcon;

    // the game object section for displaying the hotkey for selecting the next ability
    [SerializeField]
    GameObject nextSelectionHotkeySection;

    // the current display game object (chalk, memory, power or monster)
    GUIAbilityDisplay currentDisplay;
    // animating abilities
    IEnumerator abilitiesAnimationIEnu;
    /// <summary>
    /// This is not serialized. Like the other IEnumerator fields here, it starts as null.
    /// </summary>
    IEnumerator abilitiesMoveAnimationIEnu;
    // mainly used to prevent the section from showing when there is no ability/invalid ability
    bool hideAbilitiesSection;
    #endregion

    #region Saving Section Variables
    [Header("Saving Section Variables")]
    [SerializeField]
    CanvasGroup savingSection;
    [SerializeField]
    Image savingPin;
    // the default position for the save icon
    Vector2 savingPinDefaultPosition;
    // the position curve used to move on image vertically
    [SerializeField]
    AnimationCurve pinPositionCurve;
    // the animation used to make the pin move left and right
    IEnumerator pinAnimation;
    // the iEnumerator used to move the save icon's visibility
    IEnumerator savingTimerIEnu;
    #endregion

    #region Center Section Variables
    [Header("Center Section Variables")]
    // the canvas group for fading the section in an out
    [SerializeField]
    CanvasGroup centerSection;

    // all of the icons for the center GUI
    [SerializeField]
    Image mouseLeftIcon;
    [SerializeField]
    Image killableIcon;
    [SerializeField]
    Image chalkCenterIcon;
    [SerializeField]
    Image interactCenterIcon;
    // a list of all the icons for better referencing
    List<Image> centerImages;

    // the bottle resources in the center section: lasso, crackers, knife
    [SerializeField]
    CanvasGroup bottleResourcesSection;
    // the use ability hotkey represented by three icons
    [SerializeField]
    RectTransform useAbilityHotkey;

    [SerializeField]
    CanvasGroup chalkResourcesSection;
    // the canvasgroup to show/hide/fade the key
    [SerializeField]
    CanvasGroup keysResourcesSection;

    // some vanilla variables for the cursor for now
    [SerializeField]
    AnimationCurve mousePopCurve;
    [SerializeField]
    Color cursorFocusedColor;
    [SerializeField]
    Color cursorUnfocusedColor;

    // used to show the duration of the ability
    [SerializeField]
    Image durationMetre;

    // canvas group to turn a flash on/off
    [SerializeField]
    CanvasGroup flashIndicator;
    [SerializeField]
    CanvasGroup teleportIndicator;

    [SerializeField]
    Image detectiveScanIndicatorIcon;

    // iEnumerator to control the pop outs
    IEnumerator mouseIconAnimationIEnu;
    // to control the central section visibility/alpha
    IEnumerator centerSectionFadeIEnu;
    // to control the flash's alpha
    IEnumerator flashIndicatorSectionIEnu;
    // to control the bottle resource section
    IEnumerator bottleResourcesFadeIEnu;
    #endregion

    #region Sight Swap Section Variables
    [Header("Sight Swap Section Variables")]
    [SerializeField]
    CanvasGroup headerSection;

    [SerializeField]
    CanvasGroup headerLeftSection;
    [SerializeField]
    CanvasGroup headerRightSection;

    [SerializeField]
    Image headerFillReel;
    [SerializeField]
    Image headerHalfway;
    [SerializeField]
    Text headerTextReel;

    [SerializeField]
    Sprite headerHalfwayLocked;
    [SerializeField]
    Sprite headerHalfwayUnlocked;

    [SerializeField]
    Image headerFillClues;
    [SerializeField]
    Text headerTextClues;

    [SerializeField]
    float headerFillSpeed;

    [SerializeField]
    string[] headerStringReel;
    [SerializeField]
    string[] headerStringClues;

    [SerializeField]
    AnimationCurve headerIconPopCurve;

    // sight swap icon section
    [SerializeField]
    CanvasGroup sightSwapIconSection;
    [SerializeField]
    Image sightSwapUsedImage;
    [SerializeField]
    Image sightSwapUnavailableIcon;
    [SerializeField]
    GameObject sightSwapUseHotkey;

    [SerializeField]
    CanvasGroup sightSwapRoseEffect;

    [SerializeField]
    CanvasGroup swappedSightIconSection;
    [SerializeField]
    CanvasGroup returnSightIconSection;
    [SerializeField]
    Image returnSightCannotIcon;

    [SerializeField]
    CanvasGroup sightSwapRepairIconSection;
    [SerializeField]
    TextMeshProUGUI repairHintTextSection;
    [SerializeField]
    Text repairingFlavourText;

    [SerializeField]
    RawImage sightSwapRingImage;
    [SerializeField]
    RawImage returnRingImage;

    [SerializeField]
    CanvasGroup flashSection;
    [SerializeField]
    Image flashCooldownImage;
    [SerializeField]
    Image flashLockImage;
    [SerializeField]
    RectTransform flashHotkey;

    [SerializeField]
    Image repairingImage;
    [SerializeField]
    Image repairIconOverlay;

    [SerializeField]
    GameObject[] sightswapToggleHotkeys;

    [SerializeField]
    Image ghostIcon;
    [SerializeField]
    Image sightedIcon;
    [SerializeField]
    Sprite hiddenSprite;
    [SerializeField]
    Sprite revealedSprite;
    [SerializeField]
    Color revealledColour;

    // these two are used to hide the prompt if the closing/deploy sight swap is available/close
    [SerializeField]
    CanvasGroup hintSSHideLayer;

    [SerializeField]
    CanvasGroup scanScanText;
    [SerializeField]
    CanvasGroup scanScanningText;
    [SerializeField]
    CanvasGroup scanNothingText;
    [SerializeField]
    CanvasGroup scanFoundText;
    [SerializeField]
    CanvasGroup scanCannotText;
    [SerializeField]
    Image scanTrackIcon;
    [SerializeField]
    Image scanFillBarImage;
    [SerializeField]
    Image scanBlockIcon;
    [SerializeField]
    GameObject scanHotkeySection;

    // just in case you want to make it pulse
    bool sighSwapIsPulsing;
    /// <summary>
    /// These pulse and colour values are not serialized, so each one starts at 0 when the component
    /// is created.
    /// </summary>
    float sightSwapPulseCurVal;
    // the colour to be tweeners to
    float sightSwapColTargetVal;
    // current col in saturation of icon
    float sightSwapColCurVal;

    // whether or not the player is locked out of sight swapping
    bool sightswapManniLock;

    IEnumerator sightSwapSectionFadeIEnu;
    IEnumerator sightSwapIconSectionFadeIEnu;

    // fill the bar according to reel count/text count
    IEnumerator headerFillCluesIEnu;
    IEnumerator headerFillReelIEnu;

    // the animation for the lock icon
    IEnumerator lockIconPopIEnu;
    IEnumerator repairingEffectIEnu;
    IEnumerator repairPackEffectIEnu;
    IEnumerator ghostNotificationSlideIEnu;
    IEnumerator plusNotificationSlideIEnu;
    IEnumerator roseNotificationFadeIEnu;
    IEnumerator setScannerStateIEnu;

    /// <summary>
    /// A public field is still serialized even with [HideInInspector]. A value saved earlier in the
    /// scene or prefab is loaded at startup, but it cannot be seen or edited in the Inspector.
    /// </summary>
    [HideInInspector]
    public bool sightswaplock;
    [HideInInspector]
    public bool flashLock;
    #endregion
    
    #region Slide In Section Variables
    [Header("Slide In Section Variables")]
    [SerializeField]
    CanvasGroup slideInSection;

    [SerializeField]
    CanvasGroup chapterSlideSection;
    // for chpter number display
    [SerializeField]
    Text chapterSlideNumberText;
    // for chaper name display
    [SerializeField]
    Text chapterSlideNameText;
    // for chapter flavour text
    [SerializeField]
    Text chapterSlideFlavourText;

    // slide section for mp displays
    [SerializeField]
    CanvasGroup mpSlideSection;
    // for icon of characters or arenas
    [SerializeField]
    Image mpSlideIcon;
    // for the title for eff icon
    [SerializeField]
    Text mpSlideTitleText;
    // for the flavours text for eff icon
    [SerializeField]
    Text mpSlideBodyText;

    IEnumerator slideInSectionIEnu;
    #endregion

    #region Scoreboard Variables
    [Header("Scoreboard Variables")]
    // the scoreboard section
    [SerializeField]
    CanvasGroup scoreboardSection;
    // when viewing other characters, use this colour
    [SerializeField]
    Color scoreboardDefaultBackColour;
    // when playing as character, use this colour
    [SerializeField]
    Color scoreboardPlayerBackColour;
    [SerializeField]
    ScoreboardComponents[] scoreboardItems;
    [SerializeField]
    CanvasGroup scoreboardHeaderLeft;
    [SerializeField]
    CanvasGroup scoreboardHeaderRight;
    // the top images behind the user
    [SerializeField]
    Image scoreboardPlayerBar;
    [SerializeField]
    Text scoreboardPlayerScoreText;
    [SerializeField]
    Text scoreboardPlayerCharacterText;
    // the bottom images behind the user
    [SerializeField]
    Image scoreboardOthersBar;
    [SerializeField]
    Text scoreboardOthersScoreText;
    [SerializeField]
    Text scoreboardOtherNameText;
    [SerializeField]
    Text scoreboardLeaderTitleText;
    [SerializeField]
    Text scoreboardRunnerTitleText;
    [SerializeField]
    Image[] scoreboardFirstPlaceIcon;
    [SerializeField]
    Text scoreboardLevelTitle;
    [SerializeField]
    CanvasGroup scoreboardPlacementSection;
    [SerializeField]
    RectTransform scoreboardOtherSection;
    [SerializeField]
    RectTransform scoreboardPlayerSection;

    // check if showing the scoreboard
    bool showingScoreboard;

    IEnumerator scoreboardSectionFadeIEnu;
    IEnumerator scorebarPlayerPopIEnu;
    IEnumerator scorebarOtherPopIEnu;
    #endregion

    #region Fatigue Variables
    [Header("Fatigue Variables")]
    // the fatigue section
    [SerializeField]
    CanvasGroup fatigueSection;
    // every single fatigue bit
    [SerializeField]
    Image[] fatigueMetres;
    // the icon next to the meters, fast, mid, slow, locked
    [SerializeField]
    Image fatigueIcon;
    // the icon that lays above everything when locked
    [SerializeField]
    Image fatigueLockIcon;
    // fatigue sprites for setupo
    [SerializeField]
    Sprite fatigueFastSprite;
    [SerializeField]
    Sprite fatigueMidSprite;
    [SerializeField]
    Sprite fatigueSlowSprite;
    // for shortening animations down one direction or another
    int fatigueShowDirection;
    
    IEnumerator fatigueFadeIEnu;
    #endregion

    #region Tooltip Variables
    [Header("Tooltip Variables")]
    // the canvas group
    [SerializeField]
    CanvasGroup tooltipSection;
    // the text for the sight swap tooltip
    [SerializeField]
    Text tooltipSightSwap;
    // the text for the ability tooltip
    [SerializeField]
    Text tooltipUseAbility;
    // the text for the flashlight tooltip
    [SerializeField]
    Text tooltipUseChalk;
    // the text for the memory tooltip
    [SerializeField]
    Text tooltipPlayMemory;

    IEnumerator tooltipFadeIEnu;
    #endregion

    #region Objective Variables
    [Header("Objective Variables")]
    [SerializeField]
    CanvasGroup objectiveSection;
    [SerializeField]
    CanvasGroup objectiveWrapper;
    [SerializeField]
    Image objectiveCompleteIcon;
    [SerializeField]
    Text objectiveText;

    IEnumerator objectiveFadeIEnu;
    IEnumerator objectiveAnimIEnu;
    #endregion

    #region Recording Spawn Variables
    [Header("Recording Spawn Variables")]
    [SerializeField]
    CanvasGroup recordingSpawnSection;
    [SerializeField]
    Text recordingSpawnTimer;
    [SerializeField]
    Text recordingSpawnCount;
    [SerializeField]
    Image recordingSpawnIcon;
    [SerializeField]
    Image spawnTimerCountdown;

    IEnumerator recordingSpawnPopIEnu;
    IEnumerator recordingSpawnFadeIEnu;
    #endregion

    #region MP Round Display Section
    [Header("MP Round Display Section")]
    [SerializeField]
    CanvasGroup mpReadyActionSection;

    [SerializeField]
    TextMeshProUGUI mpReadyTextComponent;
    [SerializeField]
    Text mpSubTextComponent;
    [SerializeField]
    Text mpInsufficientPartySizeText;

    [SerializeField]
    CanvasGroup mpFinishReelSection;
    [SerializeField]
    Image mpFinishReelImage;
    [SerializeField]
    Image mpFinishReelStripImage;

    // for playing the round start clip
    [SerializeField]
    AudioClip mpRoundDisplayClip;
    /// <summary>
    /// Unlike the clip fields around it, this one is public. Other classes can read and replace it,
    /// and it still shows in the Inspector.
    /// </summary>
    public AudioClip mpCountdownClip;

    [SerializeField]
    GameObject mpRoundWrapperHide;

    /// <summary>
    /// Unity cannot serialize an IEnumerator, so [HideInInspector] has no visible effect here.
    /// Being public, other classes can read or overwrite this handle.
    /// </summary>
    [HideInInspector]
    public IEnumerator mpMessageShowIEnu;
    #endregion

    #region MP Start Display Section
    [Header("MP Start Display Section")]
    [SerializeField]
    CanvasGroup mpStartDisplaySection;

    // the string for the lights section
    [SerializeField]
    Text mpLightsText;

    // the section for the title of the match
    CanvasGroup mpStartTitleObject;

    // for playing the round start clip
    [SerializeField]
    AudioClip mpReadySound;
    #endregion

    #region Kill Target Variables
    [Header("Kill Target Variables")]
    [SerializeField]
    CanvasGroup multiplayerTargetContainer;
    [SerializeField]
    CanvasGroup multiplayerTargetSection;
    [SerializeField]
    Image multiplayerTargetIcon;
    [SerializeField]
    Color defaultDirectionCol;
    // arrow pointed to far away
    [SerializeField]
    Image multiplayerTargetDirection;
    // the score under the target
    [SerializeField]
    Text multiplayerTargetScore;
    // a sprite for when there's no target
    [SerializeField]
    Sprite multiplayerNoTargetSprite;
    [SerializeField]
    Sprite multiplayerTakeTenSprite;
    [SerializeField]
    Sprite multiplayerNoKnifeSprite;

    // the text that pops up below the main icons, usually just "No Target"
    [SerializeField]
    CanvasGroup multiplayerTargetTextSection;
    // to lock player out
    [SerializeField]
    CanvasGroup multiplayerKnifeIcon;
    [SerializeField]
    CanvasGroup multiplayerKnifeBlockedIcon;

    // used to control the kill target display
    bool showMPTarget;

    IEnumerator multiplayerTargetWrapperFadeIEnu;
    IEnumerator multiplayerTargetFadeIEnu;
    IEnumerator multiplayerKinfeAnimIEnu;
    #endregion

    #region Message Variables
    [Header("Message Variables")]
    [SerializeField]
    CanvasGroup messageSection;
    [SerializeField]
    TextMeshProUGUI messageTextPro;

    [SerializeField]
    CanvasGroup cluesMessageSection;
    [SerializeField]
    Text cluesMessageText;

    [SerializeField]
    CanvasGroup puzzleMessageSection;
    [SerializeField]
    Text puzzleMessageText;

    [SerializeField]
    CanvasGroup recordingMessageSection;
    [SerializeField]
    Text recordingMessageText;

    [SerializeField]
    GameObject expMessageWrapper;
    [SerializeField]
    CanvasGroup expMessageSection;
    [SerializeField]
    Text expMessageText;
    [SerializeField]
    GameObject levelSection;
    [SerializeField]
    Image levelExpFillBar;
    [SerializeField]
    Text curLevelText;
    [SerializeField]
    Image levelDecorations;

    [SerializeField]
    CanvasGroup levelUpSection;
    [SerializeField]
    Image[] levelUpFillBars;
    [SerializeField]
    Text levelUpCurLevelText;
    [SerializeField]
    Image levelUpLevelDecoration;

    // the other part of the radio to show/hide with the crackers
    [SerializeField]
    string masterKeyLocalID;

    /// <summary>
    /// This list is not serialized. It is null until code in this class creates it, so any read
    /// before that throws.
    /// </summary>
    List<TutorialInteractionMessages> interactMessageQueue;

    // iEnumerator to end a message
    IEnumerator messageFadeIEnu;
    IEnumerator cluesMessageFadeIEnu;
    IEnumerator puzzleMessageFadeIEnu;
    IEnumerator recordingMessageFadeIEnu;
    IEnumerator expMessageFadeIEnu;
    IEnumerator levelUpFadeIEnu;
    IEnumerator interactMessageQueueIEnu;

    #endregion

    #region Hint Message Variables
    [Header("Hint Message Variables")]
    [SerializeField]
    CanvasGroup hintMessageSection;
    [SerializeField]
    TextMeshProUGUI hintMsgText;
    // for only playing hints one at a time
    bool showingHintMessage;
    bool hideHintMessage;
    bool hintIsOnTimer;
    // iEnumerator to move it off screen
    IEnumerator hintMsgFadeIEnu;
    #endregion

    #region Flag Objective Variables
    [Header("Flag Objective Variables")]
    [SerializeField]
    CanvasGroup flagObjectiveSection;
    // the sprite that shows
    [SerializeField]
    Image flagObjectiveIcon;
    /// <summary>
    /// This is not serialized and starts false on every instance.
    /// </summary>
    bool flagOjbectiveHaveTarget;
    // the position of the target
    [SerializeField]
    Vector3 flagObjectivePosition;

    IEnumerator flagObjectiveFadeIEnu;
    #endregion

    #region Puzzle Objective Variables
    [Header("Puzzle Objective Variables")]
    [SerializeField]
    CanvasGroup puzzleObjectiveSection;
    [SerializeField]
    Image puzzleObjectiveIcon;

    // the items that show the clues on the outside of the icon
    List<Image> _puzzleObjectives;

    // if it has a target
    bool puzzleObjectiveHaveTarget;
    // all of the targets
    [SerializeField]
    List<Vector3> puzzleObjectivePosition;

    IEnumerator puzzleObjectiveFadeIEnu;
    #endregion

    #region Threats Indicator Variables
    [Header("Threats Indicator Variables")]
    [SerializeField]
    CanvasGroup threatsIndicatorSection;
    [SerializeField]
    GameObject threatsIndicatorPrefab;

    /// <summary>
    /// This is not serialized and starts false, so the indicators count as hidden until code sets
    /// it.
    /// </summary>
    bool isShowingThreatsIndicators;

    IEnumerator threatsIndicatorFadeIEnu;

    // the random sprites int he background
    [SerializeField]
    Sprite[] doodleSprites;
    // the controller to move them around
    ThreatsIndicatorController[] doodleSpritesAv;
    #endregion

    #region Detective Scan Variables
    [Header("Detective Scan Variables")]
    [SerializeField]
    CanvasGroup detectiveScanSection;
    [SerializeField]
    CanvasGroup detectiveScanWrapperSection;
    [SerializeField]
    CanvasGroup detectiveAnalyzingText;
    [SerializeField]
    CanvasGroup detectiveCompleteText;
    // image above companion for progress
    [SerializeField]
    Image detectiveScanBar;
    // splice of the image to togle
    [SerializeField]
    Image[] detectiveScanImage;

    /// <summary>
    /// This flag and the scan path, sprites and state below are runtime only. They start as false,
    /// null, null and 0.
    /// </summary>
    bool turnOnDetectiveScan;
    string detectiveImagePath;
    // the individual image
    Sprite[] detectiveSplitImages;
    
    float detectiveScanState;

    IEnumerator detectiveScanFadeIEnu;
    IEnumerator detectiveScanScrambleIEnu;
    IEnumerator detectiveScanWrapperFadeIEnu;
    #endregion

    #region Interactive Info Variables
    [Header("Interactive Info Variables")]
    [SerializeField]
    CanvasGroup interactiveInfoSection;
    [SerializeField]
    CanvasGroup interactiveInfoSectionWrapper;
    [SerializeField]
    Text interactiveInfoTitleText;
    [SerializeField]
    Text interactiveInfoBodyText;
    [SerializeField]
    Text interactiveInfoDisclaimerText;
    [SerializeField]
    Image interactiveInfoIconImage;

    IEnumerator interactiveInfoSectionIEnu;
    #endregion

    #region Tutorial Message Variables
    [Header("Tutorial Message Variables")]
    [SerializeField]
    CanvasGroup tutorialMessageSection;
    [SerializeField]
    Text tutorialMessageText;

    /// <summary>
    /// This queue is not serialized and is null until code in this class creates it.
    /// </summary>
    List<string> tutorialMessageQueue;

    IEnumerator tutorialMessageQueueIEnu;
    #endregion

    #region Status Effect Variables
    [Header("Status Effect Variables")]
    [SerializeField]
    CanvasGroup statusEffectSection;
    [SerializeField]
    CanvasGroup[] statusEffectElement;

    [SerializeField]
    Image[] statusEffectBackIcon;
    [SerializeField]
    Image[] statusEffectFrontIcon;
    [SerializeField]
    Text[] statusEffectText;
    [SerializeField]
    Sprite[] statusEffectSprites;
    [SerializeField]
    string[] statusEffectLocalID;

    /// <summary>
    /// This list is not serialized and is null until code in this class creates it.
    /// </summary>
    List<StatusEffectUIData> statusEffectEntries;

    IEnumerator statusEffectSectionFadeIEnu;
    #endregion

    #region MP Message Variables
    [Header("MP Message Variables")]
    [SerializeField]
    CanvasGroup mpMessageCanvas;
    [SerializeField]
    Text[] mpDisplayMessages;

    /// <summary>
    /// This list is not serialized and is null until code in this class creates it.
    /// </summary>
    List<MPMessageData> mpMessageData;

    IEnumerator mpMessageFadeIEnu;
    #endregion
}

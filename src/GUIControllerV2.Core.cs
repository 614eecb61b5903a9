using System.Collections;
using System.Collections.Generic;
using Dollhouse;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The part of the HUD controller that the other parts rest on: the start-up and per-frame clock
/// (masterTimer), the shared section fade and pop coroutines, the whole-HUD switches (default,
/// all hidden, centre only, timer, alpha), the countdown timer display, the tuning values and the
/// runtime lists that the ability wheel, objectives and interest indicators keep.
/// </summary>
public partial class GUIControllerV2 : MonoBehaviour
{
    #region Localization
    /// <summary>
    /// The localisation service, read from the API each time, because LocalizationAPI registers
    /// itself on the API in its own Start, which may run after this component's Start.
    /// </summary>
    LocalizationAPI _local
    {
        get
        {
            if (_api == null)
            {
                _api = Singleton<DollhouseAPI>.Instance;
            }
            return _api.local;
        }
    }
    #endregion

    #region Timer Display Variables
    // the running effect that shows a time difference next to the countdown
    IEnumerator timerDiffEffectIEnu;
    #endregion

    #region Ability Wheel Variables
    [Header("Ability Wheel Variables")]
    // the size of an unselected icon on the wheel
    [SerializeField]
    float abIconDefault = 50f;
    // the size of the selected icon
    [SerializeField]
    float abIconEnlarge = 70f;
    // the alpha of the two icons next to the selected one
    [SerializeField]
    float abIconDimmed = 0.5f;
    // the vertical distance between two icons on the wheel
    [SerializeField]
    float abIconSpacing = 55f;
    // the horizontal step each icon is pushed out by, per slot away from the selected one
    [SerializeField]
    float abXOffsetDefault = 5f;
    // how long the wheel takes to scroll one step (and the selected icon to grow)
    [SerializeField]
    float abilityScrollTime = 0.15f;

    // the selected index of each page, indexed by GUIAbilityDisplay
    int[] listPosition = new int[(int)GUIAbilityDisplay.MONSTER + 1];
    // the ability list of each page, indexed by GUIAbilityDisplay
    List<GUIAbilityInfo>[] abilityList = NewAbilityLists();
    #endregion

    #region Text And Message Timing Variables
    [Header("Text And Message Timing Variables")]
    // the colour every HUD text is shown with
    [SerializeField]
    Color defaultTextColor = Color.white;
    // how long a fade of a message or section takes
    [SerializeField]
    float messageFadeSpeed = 0.5f;
    // how long a message stays before it fades
    [SerializeField]
    float messageShowDuration = 3f;
    // how long an experience message stays
    [SerializeField]
    float expMessageShowDuration = 2f;
    // how long a tutorial hint message stays
    [SerializeField]
    float hintMessageShowDuration = 5f;
    // how long the smoke screen flash stays
    [SerializeField]
    float flashIndicatorDuration = 1f;
    // how long a notification takes to slide to its new place
    [SerializeField]
    float notificationSlideSpeed = 0.25f;
    // how many frames the saving pin shows for a timed save
    [SerializeField]
    int savingTimerCount = 120;
    // tiredness above this fills the fatigue metre
    [SerializeField]
    float fatigueThreshold = 0.6f;
    #endregion

    #region Objective Timing Variables
    [Header("Objective Timing Variables")]
    // how long the objective takes to fade in, fill its tick and fade out
    [SerializeField]
    float objectiveShowSpeed = 0.5f;
    // how long a completed objective stays before it fades out
    [SerializeField]
    float objectiveShowDuration = 2f;
    // distance from the camera where an objective marker starts to fade (x) and is faded out (y)
    [SerializeField]
    Vector2 objectiveFadeRange = new Vector2(10f, 50f);
    // opacity added to a distance-faded marker, so a far marker never disappears completely
    [SerializeField]
    float objectiveOpacityRange = 0.2f;

    /// <summary>
    /// The objective shown now (localised), empty when none. Other HUD parts read it, for example
    /// the pause menu's objective line.
    /// </summary>
    [HideInInspector]
    public string currentObjectiveText = string.Empty;
    // objective ids waiting to be shown after the current one
    List<string> objectiveQueue = new List<string>();
    #endregion

    #region Recording Spawn And MP Timing Variables
    [Header("Recording Spawn And MP Timing Variables")]
    // how long the recording spawn icon takes to pop
    [SerializeField]
    float recordingSpawnPopSpeed = 0.5f;
    // the scale the recording spawn icon pops to
    [SerializeField]
    float recordingSpawnMaxSize = 1.5f;
    // how long the MP round message takes to fade in and out
    [SerializeField]
    float mpTextFadeDuration = 0.5f;
    // the words of the MP start countdown (localisation keys; the key shows when it has no text)
    [SerializeField]
    List<string> mpReadyDisplayStrings = new List<string> { "ready", "set", "go" };
    // the kill message with a killer: {0} killer, {1} victim (localisation key)
    [SerializeField]
    string killStringValue = "mpkillmessage";
    // the kill message with no killer named: {0} victim (localisation key)
    [SerializeField]
    string manniKillString = "mpmannikillmessage";
    #endregion

    #region Interest Indicator Runtime Lists
    // indicators in use, by the transform they follow
    Dictionary<Transform, ThreatsIndicatorController> interestIndicatorInstancesUsed = new Dictionary<Transform, ThreatsIndicatorController>();
    // indicators made ahead and free for use
    List<ThreatsIndicatorController> interestIndicatorPool = new List<ThreatsIndicatorController>();
    // the entity of each player target, for the augment and reveal range checks
    Dictionary<Transform, BoltEntity> threatsIndicatorPlayerStates = new Dictionary<Transform, BoltEntity>();
    // the targets whose indicator has focus
    List<Transform> threatsIndicatorHasFocus = new List<Transform>();
    #endregion

    #region Unity Messages
    void Awake()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        // the canvas group on the HUD canvas this controller sits on (or above it)
        hudCanvas = GetComponentInParent<CanvasGroup>();

        // The engine's serializer never leaves an array field null; the loops of the setups rely
        // on that.
        if (scoreboardItems == null) { scoreboardItems = new ScoreboardComponents[0]; }
        if (statusEffectElement == null) { statusEffectElement = new CanvasGroup[0]; }
        if (mpDisplayMessages == null) { mpDisplayMessages = new Text[0]; }
    }

    void Start()
    {
        SetupCenterSection();
        SetupMessageSection();
        SetupHintMessageSection();
        SetupFlagObjectiveSection();
        SetupPuzzleObjectiveSection();
        SetupObjectiveSection();
        SetupFatigueSection();
        SetupScoreboard();
        SetupTooltipSection();
        SetupRecordingSpawnSection();
        SetupMPMessages();
        SetupMPTargetSection();
        SetupInteractiveSection();
        SetupTutorialMessageSection();
        SetupStatusEffectSection();
        SetupMPMessageSection();
        SetupDetectiveScan();
        SetupSavingSection();
        SetupTimerSection();
    }

    void Update()
    {
        // The HUD clock: every fade and pop is timed against it. It runs on real time, so HUD
        // effects finish while the game's time scale is 0.
        masterTimer += Time.unscaledDeltaTime;

        UpdateMPMessages();
        UpdateDetectiveScanCheck();

        // Markers are placed through the player camera; with no camera there is nothing to place.
        if (_api != null && _api.localPlayer != null && _api.localPlayer.playerCam != null)
        {
            UpdateFlagObjective();
            UpdatePuzzleObjective();
            if (threatsIndicatorSection != null)
            {
                UpdateInsterestIndicators();
            }
        }
    }
    #endregion

    #region Setup
    static List<GUIAbilityInfo>[] NewAbilityLists()
    {
        List<GUIAbilityInfo>[] lists = new List<GUIAbilityInfo>[(int)GUIAbilityDisplay.MONSTER + 1];
        for (int i = 0; i < lists.Length; i++)
        {
            lists[i] = new List<GUIAbilityInfo>();
        }
        return lists;
    }

    // the saving pin starts hidden at its laid-out place
    private void SetupSavingSection()
    {
        if (savingPin != null)
        {
            savingPinDefaultPosition = savingPin.rectTransform.anchoredPosition;
        }
        if (savingSection != null)
        {
            savingSection.alpha = 0f;
        }
    }

    // the countdown starts hidden; levels with a countdown show it
    private void SetupTimerSection()
    {
        if (timerSection != null)
        {
            timerSection.alpha = 0f;
            timerSection.gameObject.SetActive(false);
        }
        if (timerSectionFadeIEnu != null)
        {
            StopCoroutine(timerSectionFadeIEnu);
            timerSectionFadeIEnu = null;
        }
        if (timerDiffText != null)
        {
            timerDiffText.text = string.Empty;
        }
        curTimerDisplayed = -1f;
    }
    #endregion

    #region Whole HUD Functions
    public void ShowGUI()
    {
        if (guiCanvas != null)
        {
            guiCanvas.SetActive(true);
        }
    }

    public void HideGUI()
    {
        if (guiCanvas != null)
        {
            guiCanvas.SetActive(false);
        }
    }

    public void SetHUDAlpha(float alpha)
    {
        if (hudCanvas != null)
        {
            hudCanvas.alpha = alpha;
        }
    }

    // with no HUD canvas group the HUD counts as fully shown
    public float GetHUDAlpha()
    {
        return hudCanvas != null ? hudCanvas.alpha : 1f;
    }

    /// <summary>
    /// Brings back the gameplay HUD sections that HideAllGUISection switched off. The countdown
    /// timer is left as it is: ShowTimerSection shows it where the level has one.
    /// </summary>
    public void ShowDefaultGUISection()
    {
        SetSectionsActive(true);
        ShowRightSide();
    }

    /// <summary>
    /// Switches off every gameplay HUD section, the countdown timer included (used for cut-scenes,
    /// deaths, level ends and the scoreboard).
    /// </summary>
    public void HideAllGUISection()
    {
        SetSectionsActive(false);
        if (timerSection != null)
        {
            timerSection.gameObject.SetActive(false);
        }
        if (savingSection != null && savingPin != null)
        {
            HideSavingPin();
        }
        HideScorebarSection();
        HideRightSide();
    }

    // everything off but the centre (cursor) section
    public void ShowCenterSectionOnly()
    {
        HideAllGUISection();
        if (centerSection != null)
        {
            centerSection.gameObject.SetActive(true);
        }
        ShowCenterSection();
    }

    public void ShowTimerSection()
    {
        if (timerSection != null)
        {
            timerSection.gameObject.SetActive(true);
            if (timerSectionFadeIEnu != null)
            {
                StopCoroutine(timerSectionFadeIEnu);
            }
            timerSectionFadeIEnu = _FadeSectionEffect(timerSection, 1f, 0f);
            StartCoroutine(timerSectionFadeIEnu);
        }
    }

    private void SetSectionsActive(bool active)
    {
        CanvasGroup[] sections =
        {
            resourceSection, infoSection, abilitySection, centerSection, headerSection,
            sightSwapIconSection, tooltipSection, objectiveSection, threatsIndicatorSection,
            fatigueSection, recordingSpawnSection, multiplayerTargetContainer, flagObjectiveSection,
            puzzleObjectiveSection, detectiveScanSection, interactiveInfoSection
        };
        for (int i = 0; i < sections.Length; i++)
        {
            if (sections[i] != null)
            {
                sections[i].gameObject.SetActive(active);
            }
        }
    }
    #endregion

    #region Resource Counter And Timer Functions
    // sets a counter's current value and pulses its icon
    public void UpdateGUICounterCurrent(GUICounterType target, int newValue)
    {
        UpdateGUICounterCurrentNoAni(target, newValue);

        int intTarget = (int)target;
        if (resourceCounters != null && resourceCounters.Length > intTarget
            && GUIResourcesNotificationCurve != null && GUIResourcesNotificationCurve.length > 0)
        {
            GUICounterNotification(resourceCounters[intTarget]);
        }
    }

    /// <summary>
    /// Shows the countdown as m:ss, rounded up to the second. Infinity means the level has no
    /// countdown. From 30 seconds on the text takes the warning colour and the timer image
    /// flashes, one sprite swap per second.
    /// </summary>
    public void NewTime(float newTime)
    {
        float shown = float.IsInfinity(newTime) ? newTime : Mathf.Ceil(Mathf.Max(0f, newTime));
        if (shown == curTimerDisplayed)
        {
            return;
        }
        curTimerDisplayed = shown;

        bool warning = !float.IsInfinity(shown) && shown <= 30f;
        if (timerCounterText != null)
        {
            timerCounterText.text = float.IsInfinity(shown) ? "--:--" : FormatTime(shown);
            timerCounterText.color = warning ? timerWarningColor : defaultTextColor;
        }

        Image timerImage = timerSection != null ? timerSection.GetComponent<Image>() : null;
        if (timerImage != null)
        {
            if (warning && timerFlashingSprite != null && ((int)shown) % 2 == 0)
            {
                timerImage.sprite = timerFlashingSprite;
            }
            else if (timerOriginalSprite != null)
            {
                timerImage.sprite = timerOriginalSprite;
            }
        }
    }

    // shows "+0:30" / "-0:10" beside the countdown, moving along its curve and fading out
    public void TimeDifferenceEffect(float timeDiff)
    {
        if (timerDiffText == null)
        {
            return;
        }
        if (timerDiffEffectIEnu != null)
        {
            StopCoroutine(timerDiffEffectIEnu);
        }
        timerDiffEffectIEnu = _TimeDifferenceEffect(timeDiff);
        StartCoroutine(timerDiffEffectIEnu);
    }

    private IEnumerator _TimeDifferenceEffect(float timeDiff)
    {
        Color color = timeDiff >= 0f ? GUITimerDiffPosColor : GUITimerDiffNegColor;
        timerDiffText.text = (timeDiff >= 0f ? "+" : "-") + FormatTime(Mathf.Round(Mathf.Abs(timeDiff)));
        timerDiffText.color = color;

        Vector2 startPos = timerDiffTextStartPos != null ? timerDiffTextStartPos.anchoredPosition : timerDiffText.rectTransform.anchoredPosition;
        bool hasCurve = GUITimerDiffPositionCurve != null && GUITimerDiffPositionCurve.length > 0;
        // the effect lasts as long as the curve, or one second without one
        float duration = hasCurve ? GUITimerDiffPositionCurve.keys[GUITimerDiffPositionCurve.length - 1].time : 1f;
        if (duration <= 0f)
        {
            duration = 1f;
        }

        float timer = masterTimer + duration;
        while (timer >= masterTimer)
        {
            float elapsed = masterTimer + duration - timer;
            Vector2 pos = startPos;
            if (hasCurve)
            {
                pos.y += GUITimerDiffPositionCurve.Evaluate(elapsed);
            }
            timerDiffText.rectTransform.anchoredPosition = pos;
            color.a = Mathf.SmoothStep(1f, 0f, elapsed / duration);
            timerDiffText.color = color;
            yield return null;
        }

        timerDiffText.text = string.Empty;
        timerDiffText.rectTransform.anchoredPosition = startPos;
        timerDiffEffectIEnu = null;
    }

    // seconds as m:ss, e.g. 75 gives "1:15"
    private static string FormatTime(float seconds)
    {
        int total = Mathf.Max(0, (int)seconds);
        return (total / 60).ToString() + ":" + (total % 60).ToString("00");
    }
    #endregion

    #region Shared Section Effects
    /// <summary>
    /// Fades a section from its current alpha to fadeInValue over messageFadeSpeed after waiting
    /// delay seconds. A fade in switches the section's GameObject on first; a fade out to 0
    /// switches it off at the end.
    /// </summary>
    private IEnumerator _FadeSectionEffect(CanvasGroup section, float fadeInValue = 1f, float delay = 0f)
    {
        if (section == null)
        {
            yield break;
        }
        if (fadeInValue > 0f)
        {
            section.gameObject.SetActive(true);
        }
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        float startA = section.alpha;
        float timer = masterTimer + messageFadeSpeed;
        while (timer >= masterTimer)
        {
            section.alpha = Mathf.SmoothStep(startA, fadeInValue, (masterTimer + messageFadeSpeed - timer) / messageFadeSpeed);
            yield return null;
        }
        section.alpha = fadeInValue;

        if (fadeInValue <= 0f)
        {
            section.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fades a section in, keeps it for showDuration seconds (messageShowDuration when 0 or less,
    /// as the chapter slide passes -1) and fades it out again.
    /// </summary>
    private IEnumerator _FadeOnTimerEffect(CanvasGroup section, float showDuration = -1f)
    {
        if (section == null)
        {
            yield break;
        }
        if (showDuration <= 0f)
        {
            showDuration = messageShowDuration;
        }
        yield return _FadeSectionEffect(section, 1f, 0f);
        yield return new WaitForSeconds(showDuration);
        yield return _FadeSectionEffect(section, 0f, 0f);
    }

    /// <summary>
    /// Pops a HUD element: it grows to popSize over duration, shrinks back over duration and ends
    /// at its normal scale.
    /// </summary>
    private IEnumerator _PopSectionEffect(RectTransform target, float popSize, float duration)
    {
        if (target == null)
        {
            yield break;
        }

        float timer = masterTimer + duration;
        while (timer >= masterTimer)
        {
            target.localScale = Vector3.one * Mathf.SmoothStep(1f, popSize, (masterTimer + duration - timer) / duration);
            yield return null;
        }
        timer = masterTimer + duration;
        while (timer >= masterTimer)
        {
            target.localScale = Vector3.one * Mathf.SmoothStep(popSize, 1f, (masterTimer + duration - timer) / duration);
            yield return null;
        }
        target.localScale = Vector3.one;
    }
    #endregion
}

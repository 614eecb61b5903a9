/*
 * Runs a character-select screen. Reset copies the playable characters from the DollhouseAPI
 * singleton, lays out portraits, restores the saved character and costume, shows the model camera
 * and the experience and win statistics, and hides the hint overlay. CleanUp undoes the show/hide
 * object toggles and unloads the splash sprites. Two index pairs are kept apart: the focus (the
 * character and costume being previewed while hovering or browsing) and the selection (what
 * DoneButtonPress writes to progressData). Each frame, Update polls controller input while the
 * canvas is fully visible, refocuses a portrait when nothing is selected, and shows the
 * multiplayer voting timer. A costume counts as unlocked when the wins against that character
 * reach the outfit's cost.
 */
using Dollhouse;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CharacterSelectController : MonoBehaviour
{
  [Header("Debug Variables")]
  public List<PlayableCharacter> charactersInfo;
  /// <summary>
  /// Outfits of the focused character, refreshed by SetupCharacterDisplay. UpdateCostumeIcon
  /// indexes it with currentCostumeFocus.
  /// </summary>
  public List<Outfit> characterOutfits;
  /// <summary>
  /// Filled with the displayed name text when DoneButtonPress commits a choice.
  /// </summary>
  public string curCharacter = string.Empty;

  [Header("Global Variables")]
  public CanvasGroup characterSelectCanvas;
  public Camera modelCamera;
  /// <summary>
  /// Fetched lazily from the singleton by Reset and by ResetCharacterSelected.
  /// </summary>
  private DollhouseAPI _api;
  public MenuGUIController menu;
  public Button backSelect;
  public GameObject layoutWrapper;
  public Text selectCharacterText;
  public Text selectCostumeText;
  [SerializeField] private Text versionNumber;
  [SerializeField] private Text votingTimer;

  [Header("Character Pick Variables")]
  public RectTransform characterSelectWrapper;
  /// <summary>
  /// Portrait slots by character index. Slots without a matching character are hidden by
  /// SetupCharacterSection.
  /// </summary>
  public CharacterSelectUI[] characterPorts;
  public Color selectedPortColor;
  public Color defaultPortColor;
  public Color unavailablePortColor;
  public Text characterName;
  public Text characterBio;
  public Text characterTip;
  public Text costumeNameText;
  public RawImage[] infoIcons;
  public Text[] infoTexts;
  /// <summary>
  /// Matched to characters by case-insensitive name, not by index. charSplash is loaded from
  /// charSplashLocation and unloaded in CleanUp.
  /// </summary>
  public ModelData[] characterModels;
  public Image characterSplashImage;
  /// <summary>
  /// Slots in order: max bottles, charges, chalks and keys, each padded to two digits.
  /// </summary>
  [SerializeField] private Text[] resourcesText;
  /// <summary>
  /// Slot 0 shows current/needed experience. Slots 1 and 2 show the level value plus one and plus
  /// two.
  /// </summary>
  [SerializeField] private Text[] expText;
  [SerializeField] private Image expBar;
  /// <summary>
  /// Slots 0 and 1 hold wins and games played against the focused character. Slots 2 and 3 hold the
  /// totals summed over every versus statistic.
  /// </summary>
  [SerializeField] private Text[] characterPlayedStatsText;
  public Transform characterModelSection;
  private GameObject currentModel;
  private Sprite currentSprite;

  /// <summary>
  /// Character being previewed. It can differ from selectedCharacter, which is the committed
  /// choice.
  /// </summary>
  private int currentCharacterFocus = 0;
  private int currentModelPos = 0;
  /// <summary>
  /// Outfit index being browsed for the focused character. It wraps within that character's outfit
  /// count.
  /// </summary>
  private int currentCostumeFocus = 0;
  private int selectedCharacter = 0;
  private int selectedCostume = 0;
  /// <summary>
  /// Per-character flags; true paints the portrait in unavailablePortColor.
  /// UpdateCharacterSelectedList replaces the whole array.
  /// </summary>
  private bool[] characterSelected;
  public AudioSource soundSource;
  public AudioSource cancelSoundSource;
  public GameObject[] objectsToDeactivate;
  public GameObject[] objectsToActivate;
  /// <summary>
  /// Index of the character named "Manni", found by name in Reset. Its portrait is never painted in
  /// the unavailable colour.
  /// </summary>
  private int manniPos;
  /// <summary>
  /// Counts consecutive frames with no UI selection; Update refocuses a portrait when it reaches 2.
  /// </summary>
  private int unfocusTimer;

  [Header("Costume Variables")]
  [SerializeField] private CanvasGroup costumeSection;
  [SerializeField] private Image costumeTypeIcon;
  [SerializeField] private Button costumeUpArrow;
  [SerializeField] private Button costumeDownArrow;
  [SerializeField] private CanvasGroup costumeUnlocked;
  [SerializeField] private CanvasGroup costumeLocked;
  [SerializeField] private CanvasGroup costumeEquipped;
  [SerializeField] private Text costumeTypeText;
  [SerializeField] private Text costumeUnlockText;
  [SerializeField] private Image costumeLockIcon;
  [SerializeField] private Image costumeUnlockIcon;
  [SerializeField] private Sprite defaultCostumeSprite;

  [Header("Hint Variables")]
  [SerializeField] private CanvasGroup hintSection;
  [SerializeField] private Image hintGradient;
  [SerializeField] private string hintGradientSpritePath;
  [SerializeField] private Image[] hintSplashes;
  [SerializeField] private string[] hintSpritesPaths;
  [SerializeField] private CanvasGroup[] hintPages;
  [SerializeField] private Button hintPrevButton;
  [SerializeField] private Button hintNextButton;
  private int curHintPage;
  /// <summary>
  /// Selection saved when the hint opens, restored when the fade-out ends.
  /// </summary>
  private GameObject hintPrevSelected;
  /// <summary>
  /// Non-null only while a fade coroutine runs. ToggleHintSection ignores input during that time.
  /// </summary>
  private IEnumerator hintFadeIEnu;
  /// <summary>
  /// Handle to the running sprite-load coroutine, so SetupHintSection can stop a stale one.
  /// </summary>
  private IEnumerator hintAsyncLoadIEnu;

/***********/
  public void Reset()
  {
    // _api is fetched lazily, so Reset still runs if the singleton was not assigned earlier.
    if (_api == null)
    {
      _api = Singleton<DollhouseAPI>.Instance;
    }

    if (versionNumber != null)
    {
      if(_api != null)
      {
        versionNumber.text = "v." + _api.version;
      }
      else
      {
        //This means we are in engine. versionNumber and _api are both unavailable
        versionNumber.text = "v.Alpha";
      }
    }

    // Update polls input only when alpha is exactly 1, so setting it here enables controller
    // handling.
    characterSelectCanvas.alpha = 1;
    characterSelectCanvas.interactable = true;
    characterSelectCanvas.blocksRaycasts = true;
    selectedCharacter = 0;

    if (_api != null)
    {
      if (_api.upgradeData.playableCharacters != null)
      {
        // The list is rebuilt on every Reset, because CleanUp sets it to null when the screen
        // closes.
        charactersInfo = new List<PlayableCharacter>();
        foreach (PlayableCharacter pC in _api.upgradeData.playableCharacters)
        {
          charactersInfo.Add(pC);
        }
      }
      //otherwise not loaded correctly

      menu = _api.UI.mainMenu;

      // Restores the last committed character and the costume saved for that character;
      // costumeSelected holds one entry per character index.
      selectedCharacter = _api.progressData.curCharacterID;
      selectedCostume = _api.saveWrapper.costumeSelected[selectedCharacter];
    }

    // Focus starts on the committed selection, so the first display matches what is equipped.
    currentCharacterFocus = selectedCharacter;

    currentCostumeFocus = selectedCostume;


    // If several entries match, the last one wins. If none matches, manniPos keeps its previous
    // value, which starts at 0.
    for (int i = 0; i < _api.upgradeData.playableCharacters.Count; i++)
    {
      if (_api.upgradeData.playableCharacters[i].name == "Manni")
      {
        manniPos = i;
      }
    }

    if (charactersInfo != null)
    {
      // Availability flags are rebuilt only offline, or when they were never created. While
      // connected, flags received earlier from the network survive a Reset.
      if (BoltNetwork.IsRunning == false || BoltNetwork.IsConnected == false || characterSelected == null)
      {
        ResetCharacterSelected();
      }

      // Only the selected character's splash is loaded synchronously here, so the first display
      // has it; _CharacterModelLoad loads the rest one per frame.
      for (int i = 0; i < characterModels.Length; i++)
      {
        if (characterModels[i].name.ToLower() == charactersInfo[selectedCharacter].name.ToLower())
          characterModels[i].charSplash = Resources.Load<Sprite>(characterModels[i].charSplashLocation);
      }
    }

    //don't await for this
    StartCoroutine(_CharacterModelLoad());

    //Set up the character select menu
    SetupCharacterSection();

    //Set up the character display to show the character we last selected or the default
    SetupCharacterDisplay(selectedCharacter);

    //Deactivate the objects to hide when show the Character Select menu
    if (objectsToDeactivate != null)
    {
      for (int i = 0; i < objectsToDeactivate.Length; i++)
      {
        if (objectsToDeactivate[i] != null)
        {
          objectsToDeactivate[i].SetActive(false);
        }
      }
    }

    //Activate the objects to show when show the Character Select menu
    if (objectsToActivate != null)
    {
      for (int i = 0; i < objectsToActivate.Length; i++)
      {
        if (objectsToActivate[i] != null)
        {
          objectsToActivate[i].SetActive(true);
        }
      }
    }

    modelCamera.enabled = true;

    // Selecting the committed portrait's button makes controller navigation start from it.
    characterPorts[selectedCharacter].body.GetComponent<Button>().Select();

    //costume section
    SetupCostumeSection();

    //Big hacky, but oh well
    if (selectCharacterText != null) { selectCharacterText.gameObject.SetActive(true); }
    // SetupCharacterDisplay has just shown the costume prompt, because focus equals selection at
    // this point; these lines override that with the character prompt. The layout is then rebuilt
    // at once so the wrapper fits the changed text.
    if (selectCostumeText != null) { selectCostumeText.gameObject.SetActive(false); }
    if (layoutWrapper != null) { LayoutRebuilder.ForceRebuildLayoutImmediate(layoutWrapper.GetComponent<RectTransform>()); }

    unfocusTimer = 0;

    //hint menu
    SetupHintSection();

    // The flag is written before the delayed show, so the first-time hint appears once per
    // PlayerPrefs store even if the screen closes before it opens.
    if (PlayerPrefs.GetInt("CharacterHints", 0) == 0 )
    {
      PlayerPrefs.SetInt("CharacterHints", 1);
      StartCoroutine(_DelayedShowHint());
    }

    _api.statsManager.SetExpSource(false);
    // Index 0 is treated as the level, 1 as the experience within it and 2 as the amount needed.
    // For example {2, 30, 120} shows "30/120", "03" and "04", and fills the bar to 0.25.
    int[] curEXP = _api.statsManager.GetEXPData(_api.statsManager.exp);
    if (expText != null && expText.Length > 0)
    {
      expText[0].text = curEXP[1] + "/" + curEXP[2];
      expText[1].text = (curEXP[0] + 1).ToString("00");
      expText[2].text = (curEXP[0] + 2).ToString("00");
    }

    // The float casts avoid integer division, which would give 0 for any partial level.
    if (expBar != null) { expBar.fillAmount = (float)curEXP[1] / (float)curEXP[2]; }

    if (characterPlayedStatsText != null)
    {
      if (characterPlayedStatsText.Length > 2 && characterPlayedStatsText[2] != null)
      {
        // Sums the wins against all fourteen characters for the overall total.
        int totalWon = 0;
        totalWon += _api.statsManager.GetStat(StatisticType.versusAliceWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusDahliaWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusEvelynWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusFaithWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusGrayWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusIvyWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusKatherineWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusKingWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusManniWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusMarieWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusReveraWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusRoseWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusStephanWon);
        totalWon += _api.statsManager.GetStat(StatisticType.versusVesperWon);

        characterPlayedStatsText[2].text = totalWon.ToString();
      }

      if (characterPlayedStatsText.Length > 3 && characterPlayedStatsText[3] != null)
      {
        // Same fourteen statistics, summed as games played.
        int totalPlayed = 0;
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusAlicePlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusDahliaPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusEvelynPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusFaithPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusGrayPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusIvyPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusKatherinePlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusKingPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusManniPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusMariePlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusReveraPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusRosePlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusStephanPlayed);
        totalPlayed += _api.statsManager.GetStat(StatisticType.versusVesperPlayed);

        characterPlayedStatsText[3].text = totalPlayed.ToString();
      }
    }
  }

  /// <summary>
  /// Loads at most one missing splash per frame, spreading the synchronous Resources.Load cost;
  /// splashes already loaded by Reset are skipped.
  /// </summary>
  private IEnumerator _CharacterModelLoad()
  {
    for (int i = 0; i < characterModels.Length; i++)
    {
      if (characterModels[i].charSplash == null)
        characterModels[i].charSplash = Resources.Load<Sprite>(characterModels[i].charSplashLocation);
      yield return null;
    }
  }

  //Deactivate active models
  public void CleanUp()
  {
    // Setting this to null is harmless because Reset rebuilds the list from upgradeData.
    charactersInfo = null;
    //Deactivate the objects to hide when show the Character Select menu
    if (objectsToDeactivate != null)
    {
      for (int i = 0; i < objectsToDeactivate.Length; i++)
      {
        objectsToDeactivate[i].SetActive(true);
      }
    }

    //Activate the objects to show when show the Character Select menu
    if (objectsToActivate != null)
    {
      for (int i = 0; i < objectsToActivate.Length; i++)
      {
        objectsToActivate[i].SetActive(false);
      }
    }

    if (currentSprite != null) { currentSprite = null; }

    for (int i = 0; i < characterModels.Length; i++)
    {
      if (characterModels[i].charSplash != null)
      {
        // Unloads the sprite asset and clears the reference, so the next Reset or
        // _CharacterModelLoad loads it again.
        Resources.UnloadAsset(characterModels[i].charSplash);
        characterModels[i].charSplash = null;
      }
    }

    modelCamera.enabled = false;
    CleanupHintSection();

    // Runs last, after every read of upgradeData in this method.
    _api.upgradeData.Cleanup();
  }

  // Use this for initialization
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {
    if (characterSelectCanvas != null)
    { 
      // Input is ignored unless the canvas is fully shown.
      if (characterSelectCanvas.alpha == 1)
      {
        ControllerCheck();
      }
    }

    // Catches cases such as a click on empty space leaving nothing selected. Because the check is
    // ==2 rather than >=2, the refocus fires once per unselected stretch, on its second frame.
    if (EventSystem.current.currentSelectedGameObject == null)
    {
      unfocusTimer++;
      if (unfocusTimer == 2)
      {
        SelectObject(characterPorts[currentCharacterFocus].body.GetComponent<Button>());
      }
    }
    else { unfocusTimer = 0; }

    if (votingTimer != null)
    {
      // A negative timer means no voting sequence is running, so the text is blanked. Otherwise it
      // shows whole seconds; 9.7 shows "9".
      if (_api.UI.mpMenu.curSeqTimer >= 0)
      {
        votingTimer.text = Mathf.FloorToInt(_api.UI.mpMenu.curSeqTimer).ToString();
      }
      else
      {
        votingTimer.text = string.Empty;
      }
    }
  }

  private void ControllerCheck()
  {
    // Cancel closes the hint if it is visible at all, including mid-fade. Otherwise it goes
    // through DoneButtonPress, so cancelling commits the current selection and closes the screen.
    if (_api.playerActions.Cancel.WasReleased)
    {
      if (hintSection != null && hintSection.alpha > 0)
      {
        HideHintSection();
      }
      else
      {
        DoneButtonPress();
      }
    }

    // While the hint shows, the shoulder buttons page through it, and Submit and costume browsing
    // are ignored.
    if (hintSection != null && hintSection.alpha > 0)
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
      if (_api.playerActions.Submit.WasPressed)
      {
        SelectButtonPressed();
      }

      // A directional press counts only when the axis is past a 0.02 deadzone in the same
      // direction. Invoking the arrow button's onClick routes controller input through the same
      // listeners as a mouse click.
      if ((_api.playerActions.UIUp.WasPressed && _api.playerActions.UIAxis.Value.y > 0.02f) || _api.playerActions.UIIncrement.WasReleased)
      {
        if (costumeUpArrow != null) { costumeUpArrow.onClick.Invoke(); }
      }

      if ((_api.playerActions.UIDown.WasPressed && _api.playerActions.UIAxis.Value.y < -0.02f) || _api.playerActions.UIDecrement.WasReleased)
      {
        if (costumeDownArrow != null) { costumeDownArrow.onClick.Invoke(); }
      }
    }

    //update hint
    if (_api.playerActions.UIR3.WasReleased)
    {
      ToggleHintSection();
    }
  }

  /***  Managing UI  ***/
  private IEnumerator _SelectBack()
  {
    if (backSelect != null)
    {
      // Clears the selection first and selects the button after the frame ends, the same two-step
      // pattern as _SelectObject.
      EventSystem.current.SetSelectedGameObject(null);
      yield return new WaitForEndOfFrame();
      backSelect.Select();
    }

  }

  public void DoneButtonPress()
  {
    // Commits the selection, not the focus, to progressData.
    PlaySound();
    if (_api != null)
    {
      _api.progressData.curCharacterID = selectedCharacter;
      _api.progressData.curOutfit = selectedCostume;
      curCharacter = characterName.text;
    }

    // In online multiplayer, finds the token option whose amount equals the local unlock count;
    // the last match wins, with option 0 as the default. It then copies the multiplayer loadout
    // and doodles for that character and amount into progressData.
    if (BoltNetwork.IsRunning && !_api.gameManager.IsSinglePlayer)
    {
      int tokenID = 0;

      for (int i = 0; i < _api.multiplayer.TokenOptions.Count; i++)
      {
        if (_api.multiplayer.TokenOptions[i].amount == _api.localPlayer.unlockTokenCount)
          tokenID = i;
      }

      MPLoadout mpL = _api.UI.loadout.MPLoadoutCheckForNullOrEmpty(_api.progressData.curCharacterID, _api.multiplayer.TokenOptions[tokenID].amount);

      _api.progressData.equippedUpgrades = mpL.loadout;
      _api.progressData.equippedDoodles = mpL.doodles;
    }

    // The screen is closed by whichever menu owns it in the current game state; any other state
    // leaves it open.
    switch (_api.gameState)
    {
      case GameState.InMainMenu:
        menu.CloseCharacterSelect();
        break;

      case GameState.InMPMenu:
        _api.UI.mpMenu.CloseCharacterSelect();
        break;

      default:
        break;
    }
  }

  /// <summary>
  /// Closes without writing progressData. Any costumeSelected entries already written by
  /// SelectCharacterPort stay as they are.
  /// </summary>
  public void BackButtonPress()
  {
    PlaySound();
    switch (_api.gameState)
    {
      case GameState.InMainMenu:
        menu.CloseCharacterSelect();
        break;

      case GameState.InMPMenu:
        _api.UI.mpMenu.CloseCharacterSelect();
        break;

      default:
        break;
    }
  }

  private void SetupCharacterSection()
  {
    if (charactersInfo != null)
    {
      //Need to display the portraits
      int activePortraits = 0;
      Vector2 pos = Vector2.zero;
      // The first portrait's width is used as the cell width for every slot.
      float wideDist = characterPorts[0].icon.GetComponent<RectTransform>().sizeDelta.x;

      //Treat it like a grid
      for (int c = 0; c < characterPorts.Length; c++)
      {
        // A slot is shown only if a character exists at that index and has a non-null
        // modelPrefabPath. Visible slots are packed left to right with no gaps. For example, with
        // width 100 and only index 2 invalid among 0–3, x positions are 0, 100 and 200, and the
        // wrapper becomes 300 wide.
        if (c < charactersInfo.Count && charactersInfo[c].modelPrefabPath != null)
        {
          //make it visible
          characterPorts[c].icon.alpha = 1;
          characterPorts[c].icon.interactable = true;
          characterPorts[c].icon.blocksRaycasts = true;
          characterPorts[c].selected.color = Color.white;

          characterPorts[c].body.sprite = charactersInfo[c].upgradeMenuPreviewImage;

          //set position
          pos.x = activePortraits * wideDist;
          characterPorts[c].icon.GetComponent<RectTransform>().anchoredPosition = pos;

          //next cell
          activePortraits++;
        }
        else
        {
          //set off
          characterPorts[c].icon.alpha = 0;
          characterPorts[c].icon.interactable = false;
          characterPorts[c].icon.blocksRaycasts = false;
          characterPorts[c].selected.color = Color.clear;
          characterPorts[c].body.color = Color.clear;
        }
      }

      //set wrapper size
      if (characterSelectWrapper != null)
      {
        pos = characterSelectWrapper.sizeDelta;
        pos.x = wideDist * activePortraits;
        characterSelectWrapper.sizeDelta = pos;
      }
    }
  }

  
  public void SelectButtonPressed()
  {
    // Commits the focused character. Its button is then reselected so controller focus stays on
    // it.
    SelectCharacterPort(currentCharacterFocus);
    SelectObject(characterPorts[currentCharacterFocus].body.GetComponent<Button>());
  }

  //Update the selected character everywhere
  public void SelectCharacterPort(int newTarget)
  {
    // When connected, the request goes to the network and selectedCharacter is not changed here;
    // UpdateNewCharacterSelected is what sets it from an index. Offline, an out-of-range index is
    // ignored.
    if (BoltNetwork.IsRunning && BoltNetwork.IsConnected)
    {
      _api.multiplayer.RequestCharacterSelect(newTarget);
    }
    else if(newTarget >= 0 && newTarget < characterPorts.Length)
    {
      selectedCharacter = newTarget;
    }

    //costume
    int lvl = CurrentCosLevel(selectedCharacter);
    int cos = selectedCharacter == currentCharacterFocus ? currentCostumeFocus : _api.saveWrapper.costumeSelected[selectedCharacter];
    if (lvl >= _api.upgradeData.playableCharacters[selectedCharacter].outfits[cos].cost)
    {
      selectedCostume = cos;

      PlaySound();
    }
    else
    {
      selectedCostume = 0;
      PlayCancelSound();
    }

    // Saving the choice per character means returning focus to this character later restores this
    // costume.
    _api.saveWrapper.costumeSelected[selectedCharacter] = selectedCostume;

    SetupCharacterDisplay(newTarget);
  }

  private void UpdateCharacterSelectablePortrait()
  {
    // Creates the flags on demand if no network list has been received yet.
    if (characterSelected == null) { ResetCharacterSelected(); }
    for (int i = 0; i < characterPorts.Length; i++)
    {
      // The flag array may be shorter than the portrait array; portraits past its end get the
      // default colour.
      if (i < characterSelected.Length && characterSelected[i] == true)
      { characterPorts[i].body.color = unavailablePortColor; }
      else
      {
        characterPorts[i].body.color = defaultPortColor;
      }
    }

    //requested manni no grey
    characterPorts[manniPos].body.color = defaultPortColor;

    //no longer current character for selection
    characterPorts[selectedCharacter].body.color = selectedPortColor;

    // The character prompt shows while the previewed character is not the committed one. Otherwise
    // the costume prompt shows.
    if (selectCharacterText != null) { selectCharacterText.gameObject.SetActive(selectedCharacter != currentCharacterFocus); }
    if (selectCostumeText != null) { selectCostumeText.gameObject.SetActive(selectedCharacter == currentCharacterFocus); }
    if (layoutWrapper != null) { LayoutRebuilder.ForceRebuildLayoutImmediate(layoutWrapper.GetComponent<RectTransform>()); }

  }

  private void SetupCharacterDisplay(int newTarget)
  {
    // newTarget only gates the update. Everything shown comes from currentCharacterFocus and
    // currentCostumeFocus.
    if (newTarget >= 0 && newTarget < characterPorts.Length)
    {
      //portrait update
      UpdateCharacterSelectablePortrait();

      //Update character model
      currentSprite = _api.upgradeData.playableCharacters[currentCharacterFocus].outfits[currentCostumeFocus].outfitSplash;
      if (currentSprite == null)
      {
        for (int j = 0; j < characterModels.Length; j++)
        {
          if (characterModels[j].name.ToLower() == charactersInfo[currentCharacterFocus].name.ToLower())
          {
            currentSprite = characterModels[j].charSplash;

          }
        }
      }

      characterOutfits = charactersInfo[currentCharacterFocus].outfits;
      UpdateDisplayCostume();

      if (_api != null)
      {
        // Localized text needs _api, so it is skipped without it.
        SetCharacterInfoWithLocal(currentCharacterFocus);
      }
    }
  }

  private void SetCharacterInfoWithLocal(int newTarget)
  {
    characterName.text = _api.local.GetStringValue(charactersInfo[newTarget].localNameID).ToUpper();
    characterBio.text = _api.local.GetStringValue(charactersInfo[newTarget].localBioID);
    characterTip.text = _api.local.GetStringValue(charactersInfo[newTarget].localTipsID);
    // The costume name shows the saved equipped outfit, not the one being browsed.
    costumeNameText.text = _api.local.GetStringValue(characterOutfits[_api.saveWrapper.costumeSelected[currentCharacterFocus]].localNameID) + " " + _api.local.GetStringValue("equipped");

    // Slot 0 is reserved for the ConversionChanceBoost upgrade. CharactersUpgrade entries fill
    // slots from 1 upward until the icon slots run out.
    int j = 1;

    for (int i = 0; i < charactersInfo[newTarget].defaultUpgrades.Count; i++)
    {
      if (charactersInfo[newTarget].defaultUpgrades[i].type == PlayerUpgradeType.ConversionChanceBoost)
      {
        //the first char besides stat, need bigger font size
        infoIcons[0].texture = charactersInfo[newTarget].defaultUpgrades[i].icon;

        infoTexts[0].text = "<b>" + _api.local.GetStringValue(charactersInfo[newTarget].defaultUpgrades[i].localNameID).ToUpper() + " : </b>" + _api.local.GetStringValueFormat(charactersInfo[newTarget].defaultUpgrades[i].localDescID, charactersInfo[newTarget].defaultUpgrades[i].descriptInsert);
      }

      else if (charactersInfo[newTarget].defaultUpgrades[i].type == PlayerUpgradeType.CharactersUpgrade && j < infoIcons.Length)
      {
        infoIcons[j].texture = charactersInfo[newTarget].defaultUpgrades[i].icon;

        infoTexts[j].text = "<b>" + _api.local.GetStringValue(charactersInfo[newTarget].defaultUpgrades[i].localNameID).ToUpper() + " : </b>" + _api.local.GetStringValueFormat(charactersInfo[newTarget].defaultUpgrades[i].localDescID, charactersInfo[newTarget].defaultUpgrades[i].descriptInsert);
        j++;
      }
    }

    // Slot visibility follows the number of default upgrades, not how many slots were filled. With
    // 3 upgrades, slots 0–2 are shown and the rest are cleared.
    for (int i = 0; i < infoIcons.Length; i++)
    {
      if (i < charactersInfo[newTarget].defaultUpgrades.Count)
      {
        infoIcons[i].color = Color.white;
        infoTexts[i].color = Color.white;
      }
      else
      {
        infoIcons[i].color = Color.clear;
        infoTexts[i].color = Color.clear;
      }
    }

    
    if (resourcesText != null)
    {
      if (resourcesText.Length > 0 && resourcesText[0] != null)
      {
        // The "00" format pads single digits; 5 shows as "05".
        resourcesText[0].text = charactersInfo[newTarget].maxBottles.ToString("00");
      }

      if (resourcesText.Length > 1 && resourcesText[1] != null)
      {
        resourcesText[1].text = charactersInfo[newTarget].maxCharges.ToString("00");
      }

      if (resourcesText.Length > 2 && resourcesText[2] != null)
      {
        resourcesText[2].text = charactersInfo[newTarget].maxChalks.ToString("00");
      }

      if (resourcesText.Length > 3 && resourcesText[3] != null)
      {
        resourcesText[3].text = charactersInfo[newTarget].maxKeys.ToString("00");
      }
    }

    if (characterPlayedStatsText != null)
    {
      int wins = 0;
      int totalPlayed = 0;

      // Looked up by character name. A name with no case leaves both values at 0.
      switch (charactersInfo[newTarget].name)
      {
        case "Marie":
          wins = _api.statsManager.GetStat(StatisticType.versusMarieWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusMariePlayed);
          break;
        case "King":
          wins = _api.statsManager.GetStat(StatisticType.versusKingWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusKingPlayed);
          break;
        case "Alice":
          wins = _api.statsManager.GetStat(StatisticType.versusAliceWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusAlicePlayed);
          break;
        case "Ivy":
          wins = _api.statsManager.GetStat(StatisticType.versusIvyWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusIvyPlayed);
          break;
        case "Katherine":
          wins = _api.statsManager.GetStat(StatisticType.versusKatherineWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusKatherinePlayed);
          break;
        case "Dahlia":
          wins = _api.statsManager.GetStat(StatisticType.versusDahliaWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusDahliaPlayed);
          break;
        case "Evelyn":
          wins = _api.statsManager.GetStat(StatisticType.versusEvelynWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusEvelynPlayed);
          break;
        case "Rose":
          wins = _api.statsManager.GetStat(StatisticType.versusRoseWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusRosePlayed);
          break;
        case "Vesper":
          wins = _api.statsManager.GetStat(StatisticType.versusVesperWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusVesperPlayed);
          break;
        case "Revera":
          wins = _api.statsManager.GetStat(StatisticType.versusReveraWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusReveraPlayed);
          break;
        case "Faith":
          wins = _api.statsManager.GetStat(StatisticType.versusFaithWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusFaithPlayed);
          break;
        case "Stephen":
          wins = _api.statsManager.GetStat(StatisticType.versusStephanWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusStephanPlayed);
          break;
        case "Gray":
          wins = _api.statsManager.GetStat(StatisticType.versusGrayWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusGrayPlayed);
          break;
        case "Manni":
          wins = _api.statsManager.GetStat(StatisticType.versusManniWon);
          totalPlayed = _api.statsManager.GetStat(StatisticType.versusManniPlayed);
          break;
        default:
          break;
      }

      if (characterPlayedStatsText.Length > 0 && characterPlayedStatsText[0] != null)
      {
        characterPlayedStatsText[0].text = wins.ToString();
      }

      if (characterPlayedStatsText.Length > 1 && characterPlayedStatsText[1] != null)
      {
        characterPlayedStatsText[1].text = totalPlayed.ToString();
      }
    }
  }

  private void PlaySound()
  {
    if (soundSource != null)
    {
      // Stopping first restarts the clip from the beginning on rapid repeated presses.
      soundSource.Stop();
      soundSource.Play();
    }
  }
  private void PlayCancelSound()
  {
    if (cancelSoundSource != null)
    {
      cancelSoundSource.Stop();
      cancelSoundSource.Play();
    }
  }

  /***  Character Selecting Panel ***/
  //newTarget is the character's id
  //On Hover
  public void OnCharacterSelectHover(int newTarget)
  {
    // The saved costume is loaded into focus only when focus moves to a new character. Hovering
    // the same portrait again keeps the costume being browsed.
    if(currentCharacterFocus != newTarget)
    {
      currentCharacterFocus = newTarget;
      currentCostumeFocus = _api.saveWrapper.costumeSelected[currentCharacterFocus];
    }
    
    SetupCharacterDisplay(newTarget);
  }

  //OnPointerEnter
  public void SelectOnHover(BaseEventData input)
  {
    // The cast assumes the event comes from a pointer. Inside this method, the local Button named
    // selectedCharacter hides the int field of the same name.
    PointerEventData pointerData = (PointerEventData)input;//eventData.pointerCurrentRaycast for what was hovered over
    Button selectedCharacter = pointerData.pointerEnter.GetComponent<Button>();

    if (selectedCharacter != null)
    {
      SelectObject(selectedCharacter);
    }
  }

  /***  Built-in Unity Event Functions  ***/
  private void SelectObject(Selectable target)
  {
    // A null target is ignored, so no coroutine is started for it.
    if (target != null) { StartCoroutine(_SelectObject(target)); }
  }

  private IEnumerator _SelectObject(Selectable target)
  {
    // Clearing first and selecting after the frame ends makes the target register as a fresh
    // selection, even if it was already selected.
    EventSystem.current.SetSelectedGameObject(null);

    yield return new WaitForEndOfFrame();

    target.Select();
  }

  //Character Select
  public void ResetCharacterSelected()
  {
    if (_api == null)
    {
      _api = Singleton<DollhouseAPI>.Instance;
    }
    // One flag per playable character, all cleared.
    characterSelected = new bool[_api.upgradeData.playableCharacters.Count];
    for (int i = 0; i < characterSelected.Length; i++)
    {
      characterSelected[i] = false;
    }
  }
  public void UpdateCharacterSelectedList(bool[] selected)
  {
    // Keeps the given array itself and repaints the portraits at once.
    characterSelected = selected;
    UpdateCharacterSelectablePortrait();
  }
  public void UpdateNewCharacterSelected(int newTarget)
  {
    // Applies the same costume check as SelectCharacterPort, without sounds. A repeat of the
    // current selection is ignored.
    if (newTarget != selectedCharacter)
    {
      selectedCharacter = newTarget;

      //costume
      int lvl = CurrentCosLevel(selectedCharacter);
      int cos = selectedCharacter == currentCharacterFocus ? currentCostumeFocus : _api.saveWrapper.costumeSelected[selectedCharacter];
      if (lvl >= _api.upgradeData.playableCharacters[selectedCharacter].outfits[cos].cost)
      {
        selectedCostume = cos;
      }
      else
      {
        selectedCostume = 0;
      }
      _api.saveWrapper.costumeSelected[selectedCharacter] = selectedCostume;

      SetupCharacterDisplay(newTarget);
    }
  }

  /***  costume  ***/
  private void SetupCostumeSection()
  {
    // Makes the costume area visible but hides all three state panels; UpdateCostumeIcon then
    // shows exactly one of them.
    if (costumeSection != null)
    {
      costumeSection.alpha = 1;
      costumeSection.interactable = true;
      costumeSection.blocksRaycasts = true;
    }

    if (costumeUnlocked != null)
    {
      costumeUnlocked.alpha = 0;
      costumeUnlocked.interactable = false;
      costumeUnlocked.blocksRaycasts = false;
    }

    if (costumeLocked != null)
    {
      costumeLocked.alpha = 0;
      costumeLocked.interactable = false;
      costumeLocked.blocksRaycasts = false;
    }

    if (costumeLockIcon != null) { costumeLockIcon.color = Color.clear; }
    if (costumeUnlockIcon != null) { costumeUnlockIcon.color = Color.clear; }

    if (costumeEquipped != null)
    {
      costumeEquipped.alpha = 0;
      costumeEquipped.interactable = false;
      costumeEquipped.blocksRaycasts = false;
    }

    UpdateCostumeIcon();
  }

  private void UpdateCostumeIcon()
  {

    if (costumeTypeIcon != null)
    {
      //icon sprite to get
      costumeTypeIcon.sprite = _api.upgradeData.playableCharacters[currentCharacterFocus].outfits[currentCostumeFocus].icon;
      if (costumeTypeIcon.sprite == null)
      {
        costumeTypeIcon.sprite = defaultCostumeSprite;
      }
    }

    if (costumeTypeText != null)
    {
      costumeTypeText.text = _api.local.GetStringValue(characterOutfits[currentCostumeFocus].localNameID);
      // If the localized name is null or empty, the outfit's raw name is shown instead.
      if (costumeTypeText.text == null || costumeTypeText.text == string.Empty)
      {
        costumeTypeText.text = characterOutfits[currentCostumeFocus].name;
      }
    }

    int lvl = CurrentCosLevel(currentCharacterFocus);
    // Shows wins over cost; 3 wins against a cost of 10 shows "03/10".
    if (costumeUnlockText != null) { costumeUnlockText.text = lvl.ToString("00") + "/" + _api.upgradeData.playableCharacters[currentCharacterFocus].outfits[currentCostumeFocus].cost.ToString("00"); }

    //Set equipped, unlocked, and locked states.
    if (currentCostumeFocus == _api.saveWrapper.costumeSelected[currentCharacterFocus])
    {
      costumeEquipped.alpha = 1;
      costumeUnlocked.alpha = 0;
      costumeLocked.alpha = 0;

      if (costumeLockIcon != null) { costumeLockIcon.color = Color.clear; }
      if (costumeUnlockIcon != null) { costumeUnlockIcon.color = Color.white; }
    }
    else
    {
      if (lvl >= _api.upgradeData.playableCharacters[currentCharacterFocus].outfits[currentCostumeFocus].cost)
      {
        costumeEquipped.alpha = 0;
        costumeUnlocked.alpha = 1;
        costumeLocked.alpha = 0;

        if (costumeLockIcon != null) { costumeLockIcon.color = Color.clear; }
        if (costumeUnlockIcon != null) { costumeUnlockIcon.color = Color.white; }
      }
      else
      {
        costumeEquipped.alpha = 0;
        costumeUnlocked.alpha = 0;
        costumeLocked.alpha = 1;

        if (costumeLockIcon != null) { costumeLockIcon.color = Color.white; }
        if (costumeUnlockIcon != null) { costumeUnlockIcon.color = Color.clear; }
      }
    }
    
  }

  private int CurrentCosLevel(int target)
  {
    int value = 0;

    // The unlock level is the number of wins against this character. An unknown name logs an error
    // and yields 0.
    switch (_api.upgradeData.playableCharacters[target].name)
    {
      case "Marie":
        value = _api.statsManager.GetStat(StatisticType.versusMarieWon);
        break;
      case "King":
        value = _api.statsManager.GetStat(StatisticType.versusKingWon);
        break;
      case "Alice":
        value = _api.statsManager.GetStat(StatisticType.versusAliceWon);
        break;
      case "Ivy":
        value = _api.statsManager.GetStat(StatisticType.versusIvyWon);
        break;
      case "Katherine":
        value = _api.statsManager.GetStat(StatisticType.versusKatherineWon);
        break;
      case "Dahlia":
        value = _api.statsManager.GetStat(StatisticType.versusDahliaWon);
        break;
      case "Evelyn":
        value = _api.statsManager.GetStat(StatisticType.versusEvelynWon);
        break;
      case "Rose":
        value = _api.statsManager.GetStat(StatisticType.versusRoseWon);
        break;
      case "Vesper":
        value = _api.statsManager.GetStat(StatisticType.versusVesperWon);
        break;
      case "Revera":
        value = _api.statsManager.GetStat(StatisticType.versusReveraWon);
        break;
      case "Faith":
        value = _api.statsManager.GetStat(StatisticType.versusFaithWon);
        break;
      case "Stephen":
        value = _api.statsManager.GetStat(StatisticType.versusStephanWon);
        break;
      case "Gray":
        value = _api.statsManager.GetStat(StatisticType.versusGrayWon);
        break;
      case "Manni":
        value = _api.statsManager.GetStat(StatisticType.versusManniWon);
        break;
      default:
        Debug.LogError("Improper name: " + _api.upgradeData.playableCharacters[target].name);
        break;
    }

    // With the debug flag set, 255 is returned whatever the wins, so any cost up to 255 is met.
    if (_api.gameManager.t_debug.enableAllCostume)
    {
      return 255;
    }

    return value;
  }

  private void UpdateDisplayCostume()
  {
    // The splash comes from currentSprite, which SetupCharacterDisplay fills just before calling
    // this.
    characterSplashImage.sprite = currentSprite;
    UpdateCostumeIcon();
  }

  public void NextCostume()
  {
    // Wraps forward; with 3 outfits, index 2 goes to 0. Browsing changes only the focus; the saved
    // costume changes only through a selection.
    currentCostumeFocus++;
    if (currentCostumeFocus >= _api.upgradeData.playableCharacters[currentCharacterFocus].outfits.Count)
    {
      currentCostumeFocus = 0;
    }

    SetupCharacterDisplay(currentCharacterFocus);
  }

  public void PreviousCostume()
  {
    // Wraps backward; 0 goes to outfits.Count - 1.
    currentCostumeFocus--;
    if (currentCostumeFocus < 0)
    {
      currentCostumeFocus = _api.upgradeData.playableCharacters[currentCharacterFocus].outfits.Count - 1;
    }

    SetupCharacterDisplay(currentCharacterFocus);
  }

  /***  Hint  ***/
  private void SetupHintSection()
  {
    if (hintSection != null)
    {
      // Starts the overlay hidden and inactive.
      hintSection.alpha = 0;
      hintSection.interactable = false;
      hintSection.blocksRaycasts = false;
      hintSection.gameObject.SetActive(false);
    }

    curHintPage = 0;

    // Stops any fade or load left from an earlier showing, so a stale coroutine does not write to
    // the overlay after Reset.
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
        hintPages[i].alpha = 0;
        hintPages[i].interactable = false;
        hintPages[i].blocksRaycasts = false;
      }
    }

    // The previous and next buttons show only when there is more than one page.
    bool hasMultiPages = hintPages.Length > 1;

    if (hintPrevButton != null) { hintPrevButton.gameObject.SetActive(hasMultiPages); }
    if (hintNextButton != null) { hintNextButton.gameObject.SetActive(hasMultiPages); }

    if (hintGradient != null)
    {
      // The gradient loads synchronously; the splash sprites load asynchronously below.
      hintGradient.sprite = Resources.Load<Sprite>(hintGradientSpritePath);
    }

    if (hintSpritesPaths != null && hintSpritesPaths.Length > 0)
    {
      hintAsyncLoadIEnu = _LoadHintSpritesAsync();
      StartCoroutine(hintAsyncLoadIEnu);
    }
  }

  private IEnumerator _LoadHintSpritesAsync()
  {
    // Request slot i pairs hintSpritesPaths[i] with hintSplashes[i]. Null or empty paths get no
    // request.
    ResourceRequest[] requests = new ResourceRequest[hintSplashes.Length];

    //start
    for (int i = 0; i < hintSpritesPaths.Length; i++) 
    {
      if (hintSpritesPaths[i] != null && hintSpritesPaths[i] != string.Empty)
      {
        requests[i] = Resources.LoadAsync(hintSpritesPaths[i], typeof(Sprite));
      }
    }

    bool loading = true;

    // Polls every frame. Each finished request assigns its sprite and is set to null so it is not
    // handled twice; the loop ends once no request is pending.
    while(loading)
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

    // Clearing the handle tells SetupHintSection there is nothing to stop.
    hintAsyncLoadIEnu = null;
  }

  private void CleanupHintSection()
  {
    if (hintSection != null)
    {
      hintSection.alpha = 0;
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

    // Drops the sprite references so they are no longer held by the images.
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
    // Ignored while a fade runs, so a press mid-fade does nothing. The overlay counts as shown
    // only at alpha exactly 1.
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
    PlaySound();

    if (hintSection != null)
    {
      // Raycasts are blocked at once, so clicks cannot reach the screen behind. Interactable is
      // set only after the fade completes.
      hintSection.gameObject.SetActive(true);
      hintSection.blocksRaycasts = true;

      curHintPage = 0;

      for (int i = 0; i < hintPages.Length; i++)
      {
        if (hintPages[i] != null)
        {
          hintPages[i].alpha = 0;
          hintPages[i].interactable = false;
          hintPages[i].blocksRaycasts = false;
        }
      }

      if (hintPages.Length > 0)
      {
        hintPages[0].alpha = 1;
      }

      //cancel selection
      GameObject lastSelectedObj = EventSystem.current.currentSelectedGameObject;

      if (lastSelectedObj != null)
      {
        hintPrevSelected = lastSelectedObj;
        lastSelectedObj.GetComponent<Selectable>().OnPointerExit(null);
        EventSystem.current.SetSelectedGameObject(null);
      }

      if (hintFadeIEnu != null) { StopCoroutine(hintFadeIEnu); }
      hintFadeIEnu = _ShowHintSection();
      StartCoroutine(hintFadeIEnu);
    }
  }

  private IEnumerator _ShowHintSection()
  {
    float hintFadeDuration = 0.1f;
    // Fades over 0.1 s. Progress is the time elapsed since the start divided by the duration; 0.05
    // s in gives 0.5, and SmoothStep(0, 1, 0.5) is 0.5.
    float hintFadeTimer = Time.time + hintFadeDuration;

    while (hintFadeTimer >= Time.time)
    {
      hintSection.alpha = Mathf.SmoothStep(0, 1, (Time.time + hintFadeDuration - hintFadeTimer) / hintFadeDuration);
      yield return new WaitForEndOfFrame();
    }

    // Final values are forced after the loop, because the last frame's progress may fall short of
    // 1.
    hintSection.alpha = 1;
    hintSection.interactable = true;
    hintFadeIEnu = null;
  }

  private void HideHintSection()
  {
    PlaySound();

    if (hintSection != null)
    {
      // Interaction stops at once. The selection remembered by ShowHintSection is kept for
      // restoring after the fade.
      hintSection.interactable = false;
      hintSection.blocksRaycasts = true;

      GameObject lastSelectedObj = EventSystem.current.currentSelectedGameObject;

      if (lastSelectedObj != null)
      {
        lastSelectedObj.GetComponent<Selectable>().OnPointerExit(null);
        EventSystem.current.SetSelectedGameObject(null);
      }

      if (hintFadeIEnu != null) { StopCoroutine(hintFadeIEnu); }
      hintFadeIEnu = _HideHintSection();
      StartCoroutine(hintFadeIEnu);
    }
  }

  private IEnumerator _HideHintSection()
  {
    float hintFadeDuration = 0.1f;
    float hintFadeTimer = Time.time + hintFadeDuration;

    while (hintFadeTimer >= Time.time)
    {
      // Same 0.1 s SmoothStep timing as _ShowHintSection, running from 1 to 0.
      hintSection.alpha = Mathf.SmoothStep(1, 0, (Time.time + hintFadeDuration - hintFadeTimer) / hintFadeDuration);
      yield return new WaitForEndOfFrame();
    }

    hintSection.alpha = 0;
    hintSection.gameObject.SetActive(false);

    // Hands focus back to whatever was selected before the hint opened.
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
      // Hides the current page, then advances with wrap-around; with 3 pages, page 2 goes to 0.
      if (curHintPage < hintPages.Length)
      {
        hintPages[curHintPage].alpha = 0;
      }

      curHintPage++;

      if (curHintPage >= hintPages.Length)
      {
        curHintPage = 0;
      }

      if (curHintPage >= 0 && curHintPage < hintPages.Length)
      {
        hintPages[curHintPage].alpha = 1;
      }
    }
  }

  public void PreviousHintPage()
  {
    if (hintPages != null)
    {
      // Hides the current page, then steps back with wrap-around; page 0 goes to the last page.
      if (curHintPage < hintPages.Length)
      {
        hintPages[curHintPage].alpha = 0;
      }

      curHintPage--;


      if (curHintPage < 0)
      {
        curHintPage = hintPages.Length - 1;
      }

      if (curHintPage >= 0 && curHintPage < hintPages.Length)
      {
        hintPages[curHintPage].alpha = 1;
      }
    }
  }

  private IEnumerator _DelayedShowHint()
  {
    //Need to delay firstly to load the local txt file
    yield return new WaitForEndOfFrame();
    // Two end-of-frame waits pass before the overlay opens through the same path as a manual
    // toggle.
    yield return new WaitForEndOfFrame();
    ShowHintSection();
  }
}

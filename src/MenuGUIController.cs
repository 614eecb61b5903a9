using Dollhouse;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuGUIController : MonoBehaviour {
    private delegate void ContinueDelegate();

    [HeaderAttribute("Controller Variables")]
    private DollhouseAPI _api;

    [HeaderAttribute("Splash Variables")]
    [SerializeField]
    private float maxWait = 30f;

    [SerializeField]
    private float characterSelectFadeTime = 0.25f;

    [SerializeField]
    private float campaignButtonSpacing = 45f;

    //Menu Variables
    private float masterTime;
    private int selectedLevel;

    private Stack<MenuPagesID> menuStack;

    private Hashtable menuInfoTable;

    private float currentExperience;
    private float experienceRequire;
    private float currentLevel;

    //This is what will deactivate when you do applicable animations
    public CanvasGroup mainMenuCanvas;

    [HideInInspector]
    public bool corruptMessageStartup;

    //Weathervane 
    [SerializeField]
    private GameObject firstTimeBrightness; //The prefab of what happens the first time
    private GameObject firstTimeBrightnessInstance; //The initiated weathervane, which will also serve as a check if shown

    //Persistant save info
    private int chapterLevel = -1;
    private GameDifficulty continueDifficulty = GameDifficulty.NORMAL;

    private GameDifficulty selectedDifficulty = GameDifficulty.NORMAL;
    [SerializeField]
    private ChallengeInfo[] challengeInfos;
    [SerializeField]
    private StagesInformation[] chapterInfos;

    //Camera Animation variables
    [SerializeField]
    private AudioSource menuSoundSource;
    [SerializeField]
    private AudioClip[] menuSoundClips;
    [SerializeField]
    private AudioSource mainMenuBGMSource;
    [SerializeField]
    private OnRailController curtainsController;

    //Epilepsy Screen
    [SerializeField]
    private CanvasGroup epilepsySection;

    private IEnumerator epilepsyAnimIEnu;

    //Walker Variables
    private MainMenuWalkerController walkerController;

    //Various Menu Pages
    [HeaderAttribute("Menu Pages")]
    [SerializeField]
    private MenuPagesInfo[] menuInfo;

    [SerializeField]
    private CanvasGroup foregroundSection; //SuperTop from Unity

    [SerializeField]
    private CanvasGroup leftSection;
    [SerializeField]
    private CanvasGroup centerSection;

    [SerializeField]
    private CanvasGroup topSection; //Section one

    [SerializeField]
    private CanvasGroup bottomSection;

    //Header Section
    [HeaderAttribute("Header Section")]
    [SerializeField]
    private Text versionText;

    //Focus check
    [SerializeField]
    private bool searchingFoundTarget;
    private int uiFocusCheckCounter;
    private int uiFocusCheckCounterThreshold = 6;
    private ContinueDelegate currentDelegate;
    private bool foundFunction;
    private IEnumerator searchingSplashControllerIEnu;

    //Theatre/Movies Variables
    [HeaderAttribute("Theatre Variables")]
    [SerializeField]
    private CanvasGroup theatreGridSection;
    [SerializeField]
    private CanvasGroup theatreDisplaySection;

    [Serializable]
    public class TheatreUIElements {
        public string id;
        public CanvasGroup grouping;
        public Image thumbnail;
        public Image border;
        public Text title;
        public Image star;
    }

    [SerializeField]
    private TheatreUIElements[] theatreElements;

    [SerializeField]
    private Slider theatrePageControl;
    [SerializeField]
    private RawImage theatreScreen;
    [SerializeField]
    private RawImage theatreBackScreen;
    [SerializeField]
    private Text theatrePlayText;
    [SerializeField]
    private Text theatrePauseText;
    [SerializeField]
    private Text theatreNowPlayingText;
    [SerializeField]
    private Text theatrePreshowText;
    [SerializeField]
    private Image theatrePosterImage;
    [SerializeField]
    private Text theatreFilmName;

    [SerializeField]
    private Text[] theatreGridFilterText;

    [SerializeField]
    private AudioSource theatreAudioSource;
    [SerializeField]
    private string theatreMusicPath;
    private AudioClip theatreMusic;

    [SerializeField]
    private string thumbnailsAtlasPath;
    private Sprite[] thumbnailsSprites;

    [SerializeField]
    private string blankClipPath;

    [SerializeField]
    private Button[] theatreControlButtons;
    [SerializeField]
    private Text[] theatreFavouriteText;

    [SerializeField]
    private Text theatrePageDisplayText;
    [SerializeField]
    private Button[] theatrePageButtons;

    [SerializeField]
    private InputField newTitleInput;
    [SerializeField]
    private Selectable submitNewTitleInput;

    private List<MovieSaveData> currentWorkingList;
    private int curFilterType;
    private MovieSaveData theatreCurMovie;
    private Recording[] selectedPlayingList;
    private bool theatrePlaying;
    private IEnumerator theatrePlayingIEnu;

    //Character Selection
    [HeaderAttribute("Character Selection Variables")]
    [SerializeField]
    private CharacterSelectController characterSelect;
    [SerializeField]
    private GameObject mainMenuEmily;
    private Texture[][] costumeBackground;

    private IEnumerator mainMenuFadeIEnu;

    //Campaign Variables
    [HeaderAttribute("Campaign Menu Variables")]
    public Button[] campaignButtons;
    [SerializeField]
    private Text[] campaignDescriptions;

    //Sponsor Variables
    [HeaderAttribute("Sponsor Variables")]
    [SerializeField]
    private CanvasGroup[] sponsorSections;
    [SerializeField]
    private int[] sponsorSteamDisplayOrder;
    [SerializeField]
    private int[] sponsorPS4DisplayOrder;
    private float sponsorFadeSpeed = 1f;
    private float sponsorShowDuration = 3f;
    private float sponsorOffDuration;

    private IEnumerator sponsorAnimationIEnu;

    //Error/System Messages
    [HeaderAttribute("Menu Message Popup Variables")]
    [SerializeField]
    private MainMenuIconMessage[] menuMessages;

    [SerializeField]
    private Image messageIconImage;
    [SerializeField]
    private Text messageTitleText;
    [SerializeField]
    private Text messageBodyText;

    //The Vinyl that is playing in the backgournd
    [HeaderAttribute("Vinyl Variables")]
    [SerializeField]
    private CanvasGroup vinylSection;
    [SerializeField]
    private Image vinylSplashImage;

    [SerializeField]
    private Text vinylNameText;

    [SerializeField]
    private Button vinylDecrementButton;
    [SerializeField]
    private Button vinylIncrementButton;

    [SerializeField]
    private GameObject[] vinylButtonHotkeys;

    private List<VinylData> vinylData;
    [SerializeField]
    private Sprite vinylDefaultSprite;
    private string vinylPPID = "Vinyl";

    private IEnumerator Start() {
        if(_api == null) {
            _api = DollhouseAPI.Instance;
        }

        while(_api.local == null) {
            yield return new WaitForEndOfFrame();
        }

        _api.local.LanguageChangeEvent += UpdateVinylTextName;
        gameObject.SetActive(false);
    }

    public void Reset(bool skipSplash) {
        gameObject.SetActive(true);
        masterTime = Time.time;

        if(_api == null) {
            _api = DollhouseAPI.Instance;
        }

        GetSavedInformation();

        if(mainMenuCanvas != null) {
            mainMenuCanvas.alpha = 1f;
            mainMenuCanvas.interactable = true;
            mainMenuCanvas.blocksRaycasts = true;
        }

        if(curtainsController != null) {
            curtainsController.StopRail(true);
        }

        if(epilepsyAnimIEnu != null) {
            StopCoroutine(epilepsyAnimIEnu);
            epilepsyAnimIEnu = null;
        }

        if(epilepsySection != null) {
            epilepsySection.alpha = 0f;
            epilepsySection.interactable = false;
            epilepsySection.blocksRaycasts = false;
        }

        if(menuStack == null) {
            menuStack = new Stack<MenuPagesID>();
        }

        menuStack.Clear(); //Needed for various replays

        menuStack.Push(MenuPagesID.EPILEPSY);

        if(skipSplash) {
            menuStack.Push(MenuPagesID.SPONSOR);
            menuStack.Push(MenuPagesID.SPLASH);
            menuStack.Push(MenuPagesID.MAIN);
        }

        MenuPageChange();
        SetupHashtable();

        if(corruptMessageStartup) {
            MoveToTargetMenu("CORRUPT_SAVE");
        }

        corruptMessageStartup = false;

        if(versionText != null) {
            if(_api != null) {
                versionText.text = "v."+ _api.version; //so that dev's can see the precise revision we're using
            } else {
                versionText.text = "v.Alpha";
            }
        }

        SetupMovieTheatre();
        SetupCharacterSelectSection();
        SetupCampaignButtons();
        SetupSponsorSection();
        SetupVinylSection();

        if(PlayerPrefs.GetInt("FirstTimeBrightness", 0) == 0) {
            PlayerPrefs.SetInt("FirstTimeBrightness", 1);
            ShowFirstTimeBrightness();
            MainMenuBGM(false);

        } else {
            firstTimeBrightnessInstance = null;
            MainMenuBGM(true);
        }

        if(walkerController == null) {
            walkerController = GetComponent<MainMenuWalkerController>();
        }

        if(walkerController != null) {
            walkerController.SetupMainMenuWalker();
        }

        _api.gameState = GameState.InMainMenu;
    }

    //EO Reset

    public void CloseMainMenu() {
        mainMenuCanvas.alpha = 0f;
        mainMenuCanvas.interactable = false;
        mainMenuCanvas.blocksRaycasts = false;

        MainMenuBGM(false);

        for(int i = 0; i < menuMessages.Length; i++) {
            if(menuMessages[i] != null) {
                menuMessages[i].Cleanup();
            }
        }

        if(walkerController != null) {
            walkerController.CleanupAll();
        }

        if(thumbnailsSprites != null) {
            for(int i = 0; i < thumbnailsSprites.Length; i++) {
                thumbnailsSprites[i] = null;
            }

            thumbnailsSprites = null;
        }

        gameObject.SetActive(false);
    }

    //Weather Vane
    public void ShowFirstTimeBrightness() {
        if(firstTimeBrightness != null) {
            mainMenuCanvas.alpha = 0f;
            mainMenuCanvas.interactable = false;
            mainMenuCanvas.blocksRaycasts = false;

            firstTimeBrightnessInstance = Instantiate(firstTimeBrightness);
            firstTimeBrightnessInstance.transform.position = transform.position;
        }
    }

    public void FirstTimeBrightnessCloseCheck() {
        if(firstTimeBrightnessInstance != null) {

            mainMenuCanvas.alpha = 1f;
            mainMenuCanvas.interactable = true;
            mainMenuCanvas.blocksRaycasts = true;

            GameObject target = EventSystem.current.currentSelectedGameObject;

            if(target != null) {
                Selectable tSel = target.GetComponent<Selectable>();

                if(tSel != null) {
                    tSel.OnPointerExit(null);
                }
            }

            _api.UI.options.TurnBrightnessCamera(false);
            PlayerPrefs.Save();
            Destroy(firstTimeBrightnessInstance);
            firstTimeBrightnessInstance = null;

        }
    }

    public void ClosingFirstTimeBrightness() {
        firstTimeBrightnessInstance = null;

        mainMenuCanvas.alpha = 1f;
        mainMenuCanvas.interactable = true;
        mainMenuCanvas.blocksRaycasts = true;

        GameObject target = EventSystem.current.currentSelectedGameObject;

        if(target != null) {
            Selectable tSel = target.GetComponent<Selectable>();

            if(tSel != null) {
                tSel.OnPointerExit(null);
            }
        }

        MenuPageChange();

        MainMenuBGM(true);
    }

    public void GetSavedInformation() {
        if(_api != null) {
            chapterLevel = _api.progressData.curLevel;
            continueDifficulty = GameDifficulty.NORMAL;

            currentExperience = 150f;
            experienceRequire = 300f; //this goes with what level we're on
            currentLevel = 10f; // set current level here

            for(int i = 0; i < challengeInfos.Length; i++) {
                challengeInfos[i].bestScore = 0;
            }

            for(int i = 0; i < chapterInfos.Length; i++) {
                chapterInfos[i].bestScore = 0;
            }

        } else {
            chapterLevel = UnityEngine.Random.Range(0, 19);
            continueDifficulty = GameDifficulty.NORMAL;

            currentExperience = 0f;
            experienceRequire = 1f; //this goes with what level we're on
            currentLevel = 1f; // set current level here

            for(int i = 0; i < challengeInfos.Length; i++) {
                challengeInfos[i].bestScore = UnityEngine.Random.Range(0, 5);
            }

            for(int i = 0; i < chapterInfos.Length; i++) {
                chapterInfos[i].bestScore = UnityEngine.Random.Range(0, 5);
            }
        }
    }

    public void MainMenuBGM(bool play) {
        if(mainMenuBGMSource != null) {
            if(play) {
                mainMenuBGMSource.Play();
            } else {
                mainMenuBGMSource.Stop();
            }
        }
    }

    private void Update() {
        masterTime = Time.time;

        if(mainMenuCanvas != null && mainMenuCanvas.alpha == 1f) {
            ControllerCheck();
        }
    }

    //Generate a list of pages references with the start name given
    private void SetupHashtable() {
        if(menuInfoTable == null) {
            menuInfoTable = new Hashtable();
        }

        menuInfoTable.Clear();

        for(int i = 0; i < menuInfo.Length; i++) {
            menuInfoTable.Add(menuInfo[i].id, menuInfo[i]);
        }
    }

    public void MenuPlaySound(MenuSoundType type) {
        if(menuSoundSource != null) {
            menuSoundSource.clip = menuSoundClips[(int)type];
            menuSoundSource.Play();
        }
    }

    public void SelectOnHover(BaseEventData input) {
        PointerEventData data = (PointerEventData)input;
        Button pointerBut = data.pointerEnter.GetComponent<Button>();

        if(pointerBut != null) {
            SelectObject(pointerBut);
        }
    }

    public void OnCampaignButtonSelect(BaseEventData input) {
        Button target = input.selectedObject.GetComponent<Button>();

        for(int i = 0; i < campaignDescriptions.Length; i++) {
            if(campaignDescriptions[i] != null) {
                campaignDescriptions[i].gameObject.SetActive(false);
            }
        }

        for(int i = 0; i < campaignButtons.Length; i++) {
            if(target == campaignButtons[i]) {
                if(campaignDescriptions[i] != null) {
                    campaignDescriptions[i].gameObject.SetActive(true);
                }

                break;
            }
        }
    }

    private void ControllerCheck() {
        if(_api.playerActions.TextboxEscape.WasReleased && newTitleInput.isFocused) {
            EndEditTextbox();

        } else if(_api.playerActions.Cancel.WasReleased) {
            SelectCurrentBack();
        }

        if(_api.playerActions.UIL1.WasReleased) {
            if(theatreGridSection != null && theatreGridSection.alpha > 0f) {
                TheatreGridPreviousPage();
            } else if(vinylSection.interactable) {
                DecrementVinyl();
            }
        }

        if(_api.playerActions.UIR1.WasReleased) {
            if(theatreGridSection != null && theatreGridSection.alpha > 0f) {
                TheatreGridNextPage();
            } else if(vinylSection.interactable) {
                IncrementVinyl();
            }
        }
    }

    private void SelectObject(Selectable target) {
        if(target != null) {
            StartCoroutine(_SelectObject(target));
        }
    }

    private IEnumerator _SelectObject(Selectable target) {
        GameObject tgo = EventSystem.current.currentSelectedGameObject;

        if(tgo != null) {
            tgo.GetComponent<Selectable>().OnPointerExit(null);
        }

        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        target.Select();
    }


    private void SelectObject(GameObject target) {
        if(target != null) {
            StartCoroutine(_SelectObject(target));
        }
    }
    private IEnumerator _SelectObject(GameObject target) {
        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        EventSystem.current.SetSelectedGameObject(target);
    }

    private void UIFocusCheck() {
        if(mainMenuCanvas.alpha > 0 && EventSystem.current.currentSelectedGameObject == null) {
            uiFocusCheckCounter++;

            if(uiFocusCheckCounter >= uiFocusCheckCounterThreshold) {
                uiFocusCheckCounter = 0;
                //Get default for the other things
                MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[menuStack.Peek()];

                if(mTarget != null) {
                    SelectObject(mTarget.defaultSelected);
                }
            }

        } else {
            uiFocusCheckCounter = 0;
        }
    }

    public void MoveToTargetMenu(string newPage) {
        if(!_api.gameManager.isDemoMode && newPage == "DEMO") {
            MenuPagesID demo = MenuPagesID.AUTO_SAVE;
            menuStack.Push(demo);

        } else {
            MenuPagesID target = (MenuPagesID)Enum.Parse(typeof(MenuPagesID), newPage);
            menuStack.Push(target);
        }

        MenuPageChange();
        MenuPlaySound(MenuSoundType.CLICK);

    }

    public void MoveToPreviousPage() {
        if(menuStack.Count > 0) {
            menuStack.Pop();
        }

        MenuPageChange();
        MenuPlaySound(MenuSoundType.CANCEL);
    }

    public string CurrentMenu() {
        if(menuStack != null && menuStack.Count > 0) {
            return menuStack.Peek().ToString();
        }

        return string.Empty;
    }

    public void SelectCurrentPageDefault() {
        MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[menuStack.Peek()];

        if(mTarget.defaultSelected != null) {
            SelectObject(mTarget.defaultSelected);
        }
    }

    private void MenuPageChange() {
        if(EventSystem.current.currentSelectedGameObject != null) {
            EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().OnPointerExit(null);
        }

        if(menuInfoTable == null) {
            SetupHashtable();
        }

        MenuPagesID target = menuStack.Peek();

        if(menuInfoTable.ContainsKey(target)) {

            MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[target];

            Selectable[] allSels = GetComponentsInChildren<Selectable>();
            EventSystem.current.SetSelectedGameObject(null);

            //First turn all off
            foreach(Selectable sel in allSels) { //clean UI state
                sel.interactable = false;
            }

            //If we're not adding on more, then we set it all to off and do the events

            if(!mTarget.addGroup) {
                if(leftSection != null) {
                    leftSection.alpha = 0f;
                    leftSection.interactable = false;
                    leftSection.blocksRaycasts = false;
                }
                if(centerSection != null) {
                    centerSection.alpha = 0f;
                    centerSection.interactable = false;
                    centerSection.blocksRaycasts = false;
                }
                if(topSection != null) {
                    topSection.alpha = 0f;
                    topSection.interactable = false;
                    topSection.blocksRaycasts = false;
                }

                if(bottomSection != null) {
                    bottomSection.alpha = 0f;
                    bottomSection.interactable = false;
                    bottomSection.blocksRaycasts = false;
                }
                if(foregroundSection != null) {
                    foregroundSection.alpha = 0f;
                    foregroundSection.interactable = false;
                    foregroundSection.blocksRaycasts = false;
                }

                if(vinylSection != null) {
                    vinylSection.gameObject.SetActive(false);
                    vinylSection.interactable = false;
                    vinylSection.blocksRaycasts = false;
                }

                //shut off individually sections
                for(int i = 0; i < menuInfo.Length; i++) {

                    if(menuInfo[i].leftSection != null) {
                        menuInfo[i].leftSection.alpha = 0f;
                        menuInfo[i].leftSection.blocksRaycasts = false;
                        menuInfo[i].leftSection.interactable = false;
                    }
                    if(menuInfo[i].centerSection != null) {
                        menuInfo[i].centerSection.alpha = 0f;
                        menuInfo[i].centerSection.blocksRaycasts = false;
                        menuInfo[i].centerSection.interactable = false;
                    }
                    if(menuInfo[i].topSection != null) {
                        menuInfo[i].topSection.alpha = 0f;
                        menuInfo[i].topSection.blocksRaycasts = false;
                        menuInfo[i].topSection.interactable = false;
                    }

                    if(menuInfo[i].bottomSection != null) {
                        menuInfo[i].bottomSection.alpha = 0f;
                        menuInfo[i].bottomSection.blocksRaycasts = false;
                        menuInfo[i].bottomSection.interactable = false;
                    }

                    if(menuInfo[i].foregroundSection != null) {
                        menuInfo[i].foregroundSection.alpha = 0f;
                        menuInfo[i].foregroundSection.blocksRaycasts = false;
                        menuInfo[i].foregroundSection.interactable = false;
                    }
                }
            }

            //Then turn on the ones we have interactable!
            if(mTarget.leftSection != null) {
                mTarget.leftSection.alpha = 1f;
                mTarget.leftSection.blocksRaycasts = true;
                mTarget.leftSection.interactable = true;

                if(leftSection != null) {
                    leftSection.alpha = 1f;
                    leftSection.interactable = true;
                    leftSection.blocksRaycasts = true;
                }

                allSels = mTarget.leftSection.GetComponentsInChildren<Selectable>();

                foreach(Selectable sel in allSels) {
                    sel.interactable = true;
                }
            }
            if(mTarget.centerSection != null) {
                mTarget.centerSection.alpha = 1f;
                mTarget.centerSection.blocksRaycasts = true;
                mTarget.centerSection.interactable = true;

                if(centerSection != null) {
                    centerSection.alpha = 1f;
                    centerSection.interactable = true;
                    centerSection.blocksRaycasts = true;
                }

                allSels = mTarget.centerSection.GetComponentsInChildren<Selectable>();

                foreach(Selectable sel in allSels) {
                    sel.interactable = true;
                }
            }
            if(mTarget.topSection != null) {
                mTarget.topSection.alpha = 1f;
                mTarget.topSection.blocksRaycasts = true;
                mTarget.topSection.interactable = true;

                if(topSection != null) {
                    topSection.alpha = 1f;
                    topSection.interactable = true;
                    topSection.blocksRaycasts = true;
                }

                allSels = mTarget.topSection.GetComponentsInChildren<Selectable>();

                foreach(Selectable sel in allSels) {
                    sel.interactable = true;
                }
            }


            if(mTarget.bottomSection != null) {
                mTarget.bottomSection.alpha = 1f;
                mTarget.bottomSection.blocksRaycasts = true;
                mTarget.bottomSection.interactable = true;

                if(bottomSection != null) {
                    bottomSection.alpha = 1f;
                    bottomSection.interactable = true;
                    bottomSection.blocksRaycasts = true;
                }

                allSels = mTarget.bottomSection.GetComponentsInChildren<Selectable>();

                foreach(Selectable sel in allSels) {
                    sel.interactable = true;
                }
            }

            if(mTarget.foregroundSection != null) {
                mTarget.foregroundSection.alpha = 1f;
                mTarget.foregroundSection.blocksRaycasts = true;
                mTarget.foregroundSection.interactable = true;

                if(foregroundSection != null) {
                    foregroundSection.alpha = 1f;
                    foregroundSection.interactable = true;
                    foregroundSection.blocksRaycasts = true;
                }

                allSels = mTarget.foregroundSection.GetComponentsInChildren<Selectable>();

                foreach(Selectable sel in allSels) {
                    sel.interactable = true;
                }
            }

            if(mTarget.showVinyl) {
                vinylSection.gameObject.SetActive(true);
                vinylSection.alpha = 1f;
                vinylSection.interactable = true;
                vinylSection.blocksRaycasts = true;

                allSels = vinylSection.GetComponentsInChildren<Selectable>();

                foreach(Selectable sel in allSels) {
                    sel.interactable = true;
                }
            } else {
                if(mTarget.addGroup && vinylSection.gameObject.activeSelf) {
                    vinylSection.interactable = false;
                    vinylSection.blocksRaycasts = false;
                }
            }

            if(mTarget.defaultSelected != null) {
                SelectObject(mTarget.defaultSelected);

            }

            if(target == MenuPagesID.LIBRARY) {
                ShowTheatreGrid();
            }

            if(target == MenuPagesID.MAIN && curtainsController != null) {
                curtainsController.StartRail(false);
            }
        }

        CheckEpilepsyAnimation();
        CheckSponsorAnimation();
    }

    private void SelectCurrentBack() {

        if(menuStack != null && menuStack.Count > 0) {
            MenuPagesID target = menuStack.Peek();
            if(menuInfoTable.ContainsKey(target)) {

                MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[target];
                if(mTarget.backButton.gameObject.activeInHierarchy && mTarget.backButton.interactable) {

                    if(target == MenuPagesID.EDIT_INFO) { //have to do this check due to other events that can trigger this
                        Selectable curSel = null;

                        if(EventSystem.current.currentSelectedGameObject != null) {
                            curSel = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
                        }

                        if(curSel != null && curSel == mTarget.defaultSelected) {
                            mTarget.backButton.onClick.Invoke();
                        } else {
                            mTarget.defaultSelected.Select();
                        }
                    } else {
                        mTarget.backButton.onClick.Invoke();
                    }
                }
            }
        }
    }

    private void CheckEpilepsyAnimation() {
        if(epilepsySection != null) {
            MenuPagesID target = menuStack.Peek();
            if(target == MenuPagesID.EPILEPSY) {
                //Play, end
                if(epilepsyAnimIEnu != null) {
                    StopCoroutine(epilepsyAnimIEnu);
                }

                epilepsyAnimIEnu = _EpilepsyAnimation();
                StartCoroutine(epilepsyAnimIEnu);
            }
        }
    }

    private IEnumerator _EpilepsyAnimation() {
        yield return new WaitForSeconds(1f);
        float duration = 1f;
        float timer = Time.time + duration;

        while(timer >= Time.time) {
            epilepsySection.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + duration - timer) / duration);
            yield return new WaitForEndOfFrame();
        }

        epilepsySection.alpha = 1f;
        epilepsyAnimIEnu = null;

    }

    private void QuitGame() {
        PlayerPrefs.Save();
        Application.Quit();
        Debug.Log("QUIT!");
    }

    //Setup Current Delegate, Check if Delegate Exists!
    public void SearchDelegateDictionary(string targetFcn) {
        foundFunction = true;

        if(targetFcn == "VERSUS_SETUP") {
            Debug.Log("OBSELETE VERSUS SETUP");
        } else {
            foundFunction = false;

        }

        if(searchingSplashControllerIEnu != null) {
            StopCoroutine(searchingSplashControllerIEnu);
            searchingSplashControllerIEnu = null;
        }

        if(foundFunction) {
            searchingSplashControllerIEnu = _SearchingSplashIEnu();
            StartCoroutine(searchingSplashControllerIEnu);
        }
    }

    public void StopSearching() {
        if(searchingSplashControllerIEnu != null) {
            StopCoroutine(searchingSplashControllerIEnu);
            searchingSplashControllerIEnu = null;
        }

        MoveToPreviousPage();

        foundFunction = false;
    }

    private IEnumerator _SearchingSplashIEnu() {
        float maxTimer = masterTime + maxWait;

        while(maxTimer >= masterTime && !searchingFoundTarget) {
            yield return null;
        }

        StopSearching();

        if(searchingFoundTarget) { //i.e. didn't stop the search early
            currentDelegate();
        }


    }

    public void ContinueConfirmed() {
        if(foundFunction) {
            currentDelegate();
            MenuPlaySound(MenuSoundType.CONFIRM);

        } else {
            MoveToPreviousPage();
        }

        foundFunction = false;
    }

    public void ContinueDelegateDictionary(string targetFunction) {
        foundFunction = true;

        if(targetFunction == "QUIT") {
            currentDelegate = new ContinueDelegate(QuitGame);
        }else if(targetFunction == "SINGLE_PLAY") {
            _api.curGameMode = Dollhouse.Mapgen.GameModeType.CAMPAIGN;
            currentDelegate = new ContinueDelegate(StartNewSinglePlayer);

        } else if(targetFunction == "DELETE_VIDEO") {
            currentDelegate = new ContinueDelegate(DeleteTheatreClip);

        } else if(targetFunction == "CONTINUE") {
            _api.curGameMode = Dollhouse.Mapgen.GameModeType.CAMPAIGN;
            currentDelegate = new ContinueDelegate(ContinueSinglePlayer);

        } else if(targetFunction == "FINAL") {
            _api.curGameMode = Dollhouse.Mapgen.GameModeType.CAMPAIGN;
            currentDelegate = new ContinueDelegate(StartNewFinalTake);

        } else if(targetFunction == "ADVENTURE") {
            _api.curGameMode = Dollhouse.Mapgen.GameModeType.CAMPAIGN;
            currentDelegate = new ContinueDelegate(StartNewAdventure);

        } else {
            foundFunction = false;
        }
    }

    private void StartNewSinglePlayer() {
        StartNewCampaign();
        _api.gameManager.BoltStartSinglePlayer();
        CloseMainMenu();
    }

    //CAMPAIGN STUFF
    //the campaign in story menu handling

    private void StartNewCampaign(PlaythroughType type = PlaythroughType.Normal) {
        _api.curGameMode = Dollhouse.Mapgen.GameModeType.CAMPAIGN;
        _api.progressData = _api.gameManager.NewProgress;
        _api.saveWrapper.saveVerion = 3;
        _api.saveWrapper.hasValidSave = true;
        _api.statsManager.ResetExp(0);
        _api.progressData.playthroughType = type;
        _api.saveWrapper.NewGameReset();
        _api.upgradeData.Cleanup();
        _api.gameManager.LoadLevel();
    }

    private void ContinueSinglePlayer() {
        if(!ProgressDataManager.HasSave()) {
            return;
        }

        if(_api.saveWrapper.progressData == null) {
            _api.progressData = _api.gameManager.NewProgress;
        } else {
            _api.progressData = _api.saveWrapper.progressData.DeepClone();
        }

        _api.upgradeData.Cleanup(); //make sure not to spawn for camera fixture stuff
        _api.gameManager.LoadLevel();
        _api.gameManager.BoltStartSinglePlayer();

        CloseMainMenu();
    }

    private void StartNewAdventure() {
        StartNewCampaign(PlaythroughType.Adventure);
        _api.gameManager.BoltStartSinglePlayer();
        CloseMainMenu();
    }

    public void DeleteCurrentSave() {
        _api.saveWrapper.hasValidSave = false;
        _api.saveWrapper.ClearData();
        ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
        SetupCampaignButtons();
        MoveToPreviousPage();
        CampaignButtonFocus();
    }

    private void SetupMovieTheatre() {
        //Load up all pictures
        if(thumbnailsSprites == null || thumbnailsSprites.Length == 0) {
            thumbnailsSprites = Resources.LoadAll<Sprite>(thumbnailsAtlasPath);
        }

        //loading not needed as video manager handles the background track!

        //Reset
        SetupTheatreGrid();

        if(theatreDisplaySection != null) {
            theatreDisplaySection.alpha = 0f;
            theatreDisplaySection.interactable = false;
            theatreDisplaySection.blocksRaycasts = false;
        }

        if(theatreScreen != null) {
            theatreScreen.texture = null;
            theatreScreen.color = Color.clear;
        }

        if(theatreBackScreen != null) {
            theatreBackScreen.texture = null;
            theatreBackScreen.color = Color.clear;
        }

        if(theatrePlayText != null) {
            theatrePlayText.color = Color.white;
        }
        if(theatrePauseText != null) {
            theatrePauseText.color = Color.clear;
        }
        if(theatreNowPlayingText != null) {
            theatreNowPlayingText.color = Color.clear;
        }
        if(theatrePreshowText != null) {
            theatrePreshowText.color = Color.white;
        }

        for(int i = 0; i < theatreGridFilterText.Length; i++) {
            theatreGridFilterText[i].color = Color.clear;
        }

        curFilterType = (int)MoviesFilter.UNSORTED;
        theatreGridFilterText[curFilterType].color = Color.white;

        if(theatrePlayingIEnu != null) {
            StopCoroutine(theatrePlayingIEnu);
            theatrePlayingIEnu = null;
        }

        theatrePlaying = false;
        theatreCurMovie = null;

        //audio source doesn't handle the background track!
        if(theatreAudioSource != null) {
            theatreAudioSource.Stop();
            theatreAudioSource.clip = theatreMusic; //This is retrived within the video manager
        }
    }

    private void SetupTheatreGrid() {
        if(theatreGridSection != null) {
            theatreGridSection.alpha = 0f;
            theatreGridSection.interactable = false;
            theatreGridSection.blocksRaycasts = false;
        }

        if(theatrePageControl != null) {
            theatrePageControl.value = 0f;
        }

        TheatreUnsorted();
        UpdateTheatreGrid(true);
    }

    //Reset page when entering grid section
    public void ResetTheatreGrid() {
        if(theatrePageControl != null) {
            theatrePageControl.value = 0f;
        }
    }

    public void UpdateTheatreGrid(bool updateSelect = true) {
        int curPage = 0;

        if(theatrePageControl != null) {
            curPage = ((int)theatrePageControl.value) * (theatreElements.Length); //this value updates fist
        }

        SetupTheatreSlider();

        int count = currentWorkingList.Count;

        for(int i = 0; i < theatreElements.Length; i++) {

            if(theatreElements[i].thumbnail.sprite != null) {
                theatreElements[i].thumbnail.sprite = null;
            }

            if(curPage + i < count) {
                MovieSaveData mSaveTarget = currentWorkingList[curPage + i];

                theatreElements[i].grouping.alpha = 1f;
                theatreElements[i].grouping.interactable = true;
                theatreElements[i].grouping.blocksRaycasts = true;

                theatreElements[i].title.text = mSaveTarget.name;

                if(theatreElements[i].title.text == string.Empty) {
                    theatreElements[i].title.text = "<" + _api.local.GetStringValue("nameofpicturemenutab", string.Empty) + ">";
                }

                theatreElements[i].star.color = (mSaveTarget.favourite) ? Color.white : Color.clear;
                theatreElements[i].border.color = Color.clear;

                if(mSaveTarget.thumbnailID < thumbnailsSprites.Length) {
                    theatreElements[i].thumbnail.sprite = thumbnailsSprites[mSaveTarget.thumbnailID];
                } else if(thumbnailsSprites.Length > 0) {
                    theatreElements[i].thumbnail.sprite = thumbnailsSprites[0];
                } else {
                    theatreElements[i].thumbnail.sprite = null;
                }

                theatreElements[i].thumbnail.color = (theatreElements[i].thumbnail.sprite == null) ? Color.clear : Color.white;

            } else {
                theatreElements[i].grouping.alpha = 0f;
                theatreElements[i].grouping.interactable = false;
                theatreElements[i].grouping.blocksRaycasts = false;

                theatreElements[i].title.text = string.Empty;
                theatreElements[i].star.color = Color.clear;

                theatreElements[i].thumbnail.sprite = null;
                theatreElements[i].thumbnail.color = Color.clear;

                theatreElements[i].border.color = Color.clear;
            }

        }

        //Setup page pos buttons ez bug fix - the left of the page buttons should anchor to the picture first in the grid, otherwise null
        bool activateGridAvailable = (theatreElements[0].grouping.alpha > 0f);

        for(int i = 0; i < theatrePageButtons.Length; i++) {
            if(theatrePageButtons[i] != null) {
                Navigation curN = theatrePageButtons[i].navigation;

                if(activateGridAvailable) {
                    curN.selectOnRight = theatreElements[0].thumbnail.GetComponent<Selectable>();
                } else {
                    curN.selectOnRight = null;
                }

                theatrePageButtons[i].navigation = curN;
            }
        }

        //Select the first item if not empty
        if(theatreGridSection.alpha > 0) {
            if(updateSelect) {
                SelectObject(theatrePageButtons[0]);
            }
        }
    }

    private void TheatreUnsorted() {
        currentWorkingList = null;

        if(_api.saveWrapper != null) {
            currentWorkingList = _api.saveWrapper.movies;
        }

        if(currentWorkingList == null) {
            currentWorkingList = new List<MovieSaveData>();
        }

        SetupTheatreSlider();
    }

    private void TheatreAlphabeticalSort() {
        if(_api.saveWrapper != null && _api.saveWrapper.movies != null) {
            LinkedList<MovieSaveData> orderedMovies = new LinkedList<MovieSaveData>();

            if(_api.saveWrapper.movies.Count > 0) {
                orderedMovies.AddFirst(_api.saveWrapper.movies[0]);

                for(int i = 1; i < _api.saveWrapper.movies.Count; i++) {
                    for(LinkedListNode<MovieSaveData> temp = orderedMovies.First; temp != null; temp = temp.Next) {
                        if(temp.Value.name.CompareTo(_api.saveWrapper.movies[i].name) > 0) {
                            orderedMovies.AddBefore(temp, _api.saveWrapper.movies[i]);
                            break;
                        }
                    }

                    if(orderedMovies.Count <= i) {
                        orderedMovies.AddLast(_api.saveWrapper.movies[i]);
                    }
                }
            }

            currentWorkingList = new List<MovieSaveData>(orderedMovies);
        }

        SetupTheatreSlider();


    }

    private void TheatreMostRecentSort() {
        if(_api.saveWrapper != null && _api.saveWrapper.movies != null) {
            LinkedList<MovieSaveData> orderedMovies = new LinkedList<MovieSaveData>();

            if(_api.saveWrapper.movies.Count > 0) {
                orderedMovies.AddFirst(_api.saveWrapper.movies[0]);

                for(int i = 1; i < _api.saveWrapper.movies.Count; i++) {
                    for(LinkedListNode<MovieSaveData> temp = orderedMovies.First; temp != null; temp = temp.Next) {
                        if(temp.Value.time.CompareTo(_api.saveWrapper.movies[i].time) > 0) {
                            orderedMovies.AddBefore(temp, _api.saveWrapper.movies[i]);
                            break;
                        }
                    }

                    if(orderedMovies.Count <= i) {
                        orderedMovies.AddLast(_api.saveWrapper.movies[i]);
                    }
                }
            }

            currentWorkingList = new List<MovieSaveData>(orderedMovies);
        }

        SetupTheatreSlider();

    }

    private void TheatreFavouritesSort() {
        if(_api.saveWrapper != null && _api.saveWrapper.movies != null) {
            currentWorkingList = new List<MovieSaveData>();

            //faster to just loop than to use linq

            for(int i = 0; i < _api.saveWrapper.movies.Count; i++) {
                if(_api.saveWrapper.movies[i].favourite) {
                    currentWorkingList.Add(_api.saveWrapper.movies[i]);
                }
            }
        }

        SetupTheatreSlider();
    }

    private void SetupTheatreSlider() {
        if(currentWorkingList != null && theatreElements.Length > 0) {
            theatrePageControl.maxValue = Mathf.Max(0, Mathf.Ceil(currentWorkingList.Count / (float)theatreElements.Length) - 1f);

            if(theatrePageControl.value > theatrePageControl.maxValue) {
                theatrePageControl.value = 0f;
            }
        }

        //Update text joint within slider
        if(theatrePageDisplayText != null) {
            theatrePageDisplayText.text = (theatrePageControl.value + 1) + "/" + (theatrePageControl.maxValue + 1);
        }
    }

    private void HideTheatreScreen() {
        if(theatreDisplaySection != null) {
            theatreDisplaySection.alpha = 0f;
            theatreDisplaySection.interactable = false;
            theatreDisplaySection.blocksRaycasts = false;
        }

        if(theatreScreen != null) {
            theatreScreen.color = Color.clear;
        }

        if(theatreBackScreen != null) {
            theatreBackScreen.color = Color.clear;
        }

        if(theatrePlayText != null) {
            theatrePlayText.color = Color.white;
        }
        if(theatrePauseText != null) {
            theatrePauseText.color = Color.clear;
        }
        if(theatreNowPlayingText != null) {
            theatreNowPlayingText.color = Color.clear;
        }
        if(theatrePreshowText != null) {
            theatrePreshowText.color = Color.white;
        }

        CleanupTheatreClip();
    }

    private void ShowTheatreGrid() {
        if(theatreGridSection != null) {
            theatreGridSection.alpha = 1f;
            theatreGridSection.interactable = true;
            theatreGridSection.blocksRaycasts = true;
        }
    }

    private void HideTheatreGrid() {
        if(theatreGridSection != null) {
            theatreGridSection.alpha = 0f;
            theatreGridSection.interactable = false;
            theatreGridSection.blocksRaycasts = false;
        }
    }

    public void ResetFilter() {
        for(int i = 0; i < theatreGridFilterText.Length; i++) {
            theatreGridFilterText[i].color = Color.clear;
        }

        curFilterType = (int)MoviesFilter.UNSORTED;
        theatreGridFilterText[curFilterType].color = Color.white;

        TheatreUnsorted();
        UpdateTheatreGrid(true);
    }

    public void RotateFilter() {
        for(int i = 0; i < theatreGridFilterText.Length; i++) {
            theatreGridFilterText[i].color = Color.clear;
        }

        curFilterType++;

        if(curFilterType >= theatreGridFilterText.Length) {
            curFilterType = (int)MoviesFilter.UNSORTED;
        }

        theatreGridFilterText[curFilterType].color = Color.white; //Sync to equal the enum value
        UpdateFilterList();
        UpdateTheatreGrid(false);

    }

    public void UpdateFilterList() {
        switch(curFilterType) {
            case (int)MoviesFilter.ALPHABETICAL:
                TheatreAlphabeticalSort();
                break;
            case (int)MoviesFilter.MOST_RECENT:
                TheatreMostRecentSort();
                break;
            case (int)MoviesFilter.FAVOURITES:
                TheatreFavouritesSort();
                break;
            case (int)MoviesFilter.UNSORTED:
            default:
                TheatreUnsorted();
                break;

        }

    }

    public void TheatreGridNextPage() {
        if(theatrePageControl != null && (theatrePageControl.value + 1) <= theatrePageControl.maxValue) {
            theatrePageControl.value++;
            UpdateTheatreGrid(true);
        }
    }

    public void TheatreGridPreviousPage() {
        if(theatrePageControl != null && (theatrePageControl.value - 1) >= theatrePageControl.minValue) {
            theatrePageControl.value--;
            UpdateTheatreGrid(true);
        }
    }


    public void SelectMovieClip(int target) {
        int targetClip = (((int)theatrePageControl.value) * (theatreElements.Length)) + target; //this value updates fist

        if(targetClip < currentWorkingList.Count) {

            theatreCurMovie = currentWorkingList[targetClip];

            if(theatreCurMovie != null) {
                selectedPlayingList = new Recording[theatreCurMovie.clipNumbers.Length];

                for(int i = 0; i < theatreCurMovie.clipNumbers.Length; i++) {
                    selectedPlayingList[i] = _api.charactersData.GetRecording(theatreCurMovie.killableTypes[i], theatreCurMovie.clipNumbers[i]);
                }

                if(theatrePosterImage != null) {
                    if(theatreCurMovie.thumbnailID < thumbnailsSprites.Length) {
                        theatrePosterImage.sprite = thumbnailsSprites[theatreCurMovie.thumbnailID];
                    } else if(thumbnailsSprites.Length > 0) {
                        theatrePosterImage.sprite = thumbnailsSprites[0];
                    } else {
                        theatrePosterImage.sprite = null;
                    }
                }

                if(theatreFilmName != null) {
                    theatreFilmName.text = theatreCurMovie.name;

                    if(theatreFilmName.text == string.Empty) {
                        theatreFilmName.text = "<" + _api.local.GetStringValue("nameofpicturemenutab", string.Empty) + ">";
                    }
                }
            }

            SetupQueue(0);
            SetupTheatreClip();
            MoveToTargetMenu("THEATRE");
        }
    }


    private void SetupQueue(int curMovie) {
        string toCleanup = string.Empty;
        string toLoad = string.Empty;
        string toQueue = string.Empty;

        if(curMovie >= 0 && curMovie < selectedPlayingList.Length) {
            if(selectedPlayingList[curMovie] != null) {
                toCleanup = selectedPlayingList[curMovie].resourcePath;
            } else {
                toCleanup = blankClipPath;
            }
        }

        if((curMovie + 1) < selectedPlayingList.Length) {
            if(selectedPlayingList[curMovie + 1] != null) {
                toLoad = selectedPlayingList[curMovie + 1].resourcePath;
            } else {
                toLoad = blankClipPath;
            }
        }

        if((curMovie + 2) < selectedPlayingList.Length) {
            if(selectedPlayingList[curMovie + 2] != null) {
                toQueue = selectedPlayingList[curMovie + 2].resourcePath;
            } else {
                toQueue = blankClipPath;
            }
        }

        if(toCleanup != toLoad) {
            _api.videoClipsManager.CleanUp(toCleanup);
        }

        if(curMovie < 0 && toLoad != string.Empty) { //The first clip is triggered!
            _api.videoClipsManager.VideoClipRequest(toLoad, false);
        }

        if(toQueue != string.Empty) { //preload the next clip
            _api.videoClipsManager.VideoClipRequest(toQueue, false);
        }
    }

    private void CleanupCurrentPlaylist() {
        if(selectedPlayingList != null) {
            for(int i = 0; i < selectedPlayingList.Length; i++) {
                if(selectedPlayingList[i] != null) {
                    _api.videoClipsManager.CleanUp(selectedPlayingList[i].resourcePath);
                }
            }
        }

        _api.videoClipsManager.CleanUp(blankClipPath);
    }

    private IEnumerator TheatreDisplayCycle() {
        int curMovie = -1;
        string curMovieClipPath = string.Empty;

        float movTimer = 0f;

        float movieLength = float.PositiveInfinity;
        IEnumerator transitionIEnu = null;
        bool isPaused = false;

        MainMenuBGM(false); //Just safety

        while(true) {
            if(theatreCurMovie != null) {
                if(theatrePlaying) {
                    movTimer += Time.deltaTime;

                    if(theatreAudioSource != null && !theatreAudioSource.isPlaying) {
                        theatreAudioSource.Play();
                    }

                    if(curMovieClipPath != string.Empty && isPaused) { //resume any videostreams
                        isPaused = false;
                        _api.videoClipsManager.PlayVideoClip(curMovieClipPath, false);
                    }

                    if((movieLength - movTimer) < _api.videoClipsManager.transitionDuration && transitionIEnu == null && curMovieClipPath != string.Empty && theatreCurMovie.transitions[curMovie] != MovieTransitions.CUT) { //start transition
                        switch(theatreCurMovie.transitions[curMovie]) {
                            case MovieTransitions.FADE_BLACK:
                                theatreBackScreen.texture = null;
                                theatreBackScreen.color = Color.black;
                                break;
                            case MovieTransitions.FADE_WHITE:
                                theatreBackScreen.texture = null;
                                theatreBackScreen.color = Color.white;
                                break;
                            case MovieTransitions.CROSSFADE:
                                string nextTheatreClip = GetTheatreNextClip(curMovie);
                                MovieCutPositions nextTheatreClipCut = GetTheatreNextCutPosition(curMovie);

                                if(nextTheatreClip != string.Empty) {

                                    theatreBackScreen.texture = theatreScreen.texture;

                                    _api.videoClipsManager.PlayVideoWithTime(nextTheatreClip, nextTheatreClipCut, false);

                                    theatreScreen.texture = _api.videoClipsManager.GetVideoTexture(nextTheatreClip);
                                    theatreBackScreen.color = Color.white;
                                    theatreScreen.color = new Color(255, 255, 255, 0);

                                    movTimer = 0f; // this is a crossfade so go ahead and set the timer back to zero
                                } else {
                                    theatreBackScreen.texture = null;
                                    theatreBackScreen.color = Color.clear;
                                }
                                break;
                            default:
                                break;
                        }

                        transitionIEnu = _TheatreClipTransition(theatreCurMovie.transitions[curMovie]);
                        StartCoroutine(transitionIEnu);
                    }

                    if(curMovieClipPath != string.Empty) {
                        if(!_api.videoClipsManager.IsPlaying(curMovieClipPath) || (movieLength - movTimer) <= 0) { //MOVIE IS DONE
                            _api.videoClipsManager.StopVideoClip(curMovieClipPath);
                            curMovieClipPath = string.Empty;
                        }
                    }

                    //next movie clip
                    if(curMovieClipPath == string.Empty) {
                        //make sure it's not the last one
                        if(curMovie == theatreCurMovie.clipNumbers.Length) { //Just go back to the start
                            curMovie = -1;
                            movTimer = 0f;
                            curMovieClipPath = string.Empty;
                            theatreScreen.color = Color.clear;
                            theatreBackScreen.color = Color.clear;

                            if(theatreAudioSource != null) {
                                theatreAudioSource.Stop();
                            }

                            PauseTheatreClip();

                        } else {

                            curMovieClipPath = GetTheatreNextClip(curMovie);

                            SetupQueue(curMovie);
                            curMovie++;

                            if(curMovieClipPath != string.Empty) {

                                if(transitionIEnu != null) {
                                    StopCoroutine(transitionIEnu);
                                    transitionIEnu = null;
                                }

                                movTimer = 0f;

                                _api.videoClipsManager.PlayVideoWithTime(curMovieClipPath, GetTheatreNextCutPosition(curMovie), false);

                                movieLength = Mathf.Min(_api.videoClipsManager.clipMaxLength, _api.videoClipsManager.GetVideoDuration(curMovieClipPath));

                                theatreScreen.texture = _api.videoClipsManager.GetVideoTexture(curMovieClipPath);
                                theatreScreen.color = Color.white;

                                isPaused = false;
                            }
                        }

                    }
                } else {
                    if(curMovieClipPath != string.Empty && _api.videoClipsManager.IsPlaying(curMovieClipPath)) {
                        _api.videoClipsManager.PauseVideoClip(curMovieClipPath);
                        isPaused = true;
                    }

                    if(theatreAudioSource != null && theatreAudioSource.isPlaying) {
                        theatreAudioSource.Pause();
                    }
                }
            }

            yield return null;
        }
    }

    private IEnumerator _TheatreClipTransition(MovieTransitions transition) {
        theatreScreen.color = Color.white;
        float timer = masterTime + _api.videoClipsManager.transitionDuration;
        Color frontColour = theatreScreen.color;
        Color backColour = theatreBackScreen.color;
        float initialA = backColour.a;

        switch(transition) {
            case MovieTransitions.CROSSFADE:
                while(timer >= masterTime) {
                    backColour.a = Mathf.SmoothStep(initialA, 0f, (masterTime + _api.videoClipsManager.transitionDuration - timer) / _api.videoClipsManager.transitionDuration);
                    theatreBackScreen.color = backColour;
                    frontColour.a = 1f - backColour.a;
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

                while(timer >= masterTime) {
                    frontColour.a = Mathf.SmoothStep(1f, 0f, (masterTime + _api.videoClipsManager.transitionDuration - timer) / _api.videoClipsManager.transitionDuration);
                    theatreScreen.color = frontColour;
                    yield return null;
                }

                frontColour.a = 0f;
                theatreScreen.color = frontColour;

                break;
            case MovieTransitions.CUT:
            default:
                yield return null;
                break;
        }
    }

    private string GetTheatreNextClip(int curClip) {
        string nextClip = string.Empty;

        if(theatreCurMovie != null && curClip + 1 < theatreCurMovie.clipNumbers.Length) {
            if(selectedPlayingList[curClip + 1] != null) {
                nextClip = selectedPlayingList[curClip + 1].resourcePath;
            } else {
                nextClip = blankClipPath;
            }
        }

        return nextClip;
    }

    private MovieCutPositions GetTheatreNextCutPosition(int curClip) {
        if(theatreCurMovie != null && curClip + 1 < theatreCurMovie.cutPositions.Length) {
            return theatreCurMovie.cutPositions[curClip+1];
        }

        return MovieCutPositions.FRONT;
    }

    public void TogglePlayPauseClip() {
        if(theatrePlaying) {
            PauseTheatreClip();
        } else {
            PlayTheatreClip();
        }
    }

    private void PlayTheatreClip() {
        theatrePlaying = true;

        if(theatrePlayText != null) {
            theatrePlayText.color = Color.clear;
        }
        if(theatrePauseText != null) {
            theatrePauseText.color = Color.white;
        }
        if(theatreNowPlayingText != null) {
            theatreNowPlayingText.color = Color.white;
        }
        if(theatrePreshowText != null) {
            theatrePreshowText.color = Color.clear;
        }
    }

    private void PauseTheatreClip() {
        theatrePlaying = false;

        if(theatrePlayText != null) {
            theatrePlayText.color = Color.white;
        }
        if(theatrePauseText != null) {
            theatrePauseText.color = Color.clear;
        }
        if(theatreNowPlayingText != null) {
            theatreNowPlayingText.color = Color.clear;
        }
        if(theatrePreshowText != null) {
            theatrePreshowText.color = Color.white;
        }
    }

    private void SetupTheatreClip() {
        if(theatreControlButtons != null) {
            bool clipAvailable = false;

            if(theatreCurMovie != null) {
                clipAvailable = true;
            }

            for(int i = 0; i < theatreControlButtons.Length; i++) {
                theatreControlButtons[i].interactable = clipAvailable;
            }
        }

        if(theatreScreen != null) {
            theatreScreen.texture = null;
            theatreScreen.color = Color.clear;
        }

        if(theatreBackScreen != null) {
            theatreBackScreen.texture = null;
            theatreBackScreen.color = Color.clear;
        }

        if(theatreFavouriteText.Length >= 2) {
            if(theatreCurMovie.favourite) { //This is the actual star bool
                theatreFavouriteText[0].color = Color.clear;
                theatreFavouriteText[1].color = Color.white;
            } else {
                theatreFavouriteText[0].color = Color.white;
                theatreFavouriteText[1].color = Color.clear;
            }
        }

        if(theatrePlayingIEnu != null) {
            StopCoroutine(theatrePlayingIEnu);
        }

        theatrePlayingIEnu = TheatreDisplayCycle();
        StartCoroutine(theatrePlayingIEnu);
        PauseTheatreClip();
    }

    public void CleanupTheatreClip() {
        if(theatreScreen != null) {
            theatreScreen.texture = null;
            theatreScreen.color = Color.clear;
        }

        if(theatreBackScreen != null) {
            theatreBackScreen.texture = null;
            theatreBackScreen.color = Color.clear;
        }

        theatreCurMovie = null;
        theatrePlaying = false;

        if(theatrePlayingIEnu != null) {
            StopCoroutine(theatrePlayingIEnu);
            theatrePlayingIEnu = null;
        }

        theatreAudioSource.Stop();
        MainMenuBGM(true);
        CleanupCurrentPlaylist();
    }

    public void StartDeleteTheatreClip() {
        MoveToTargetMenu("CONTINUE");
        ContinueDelegateDictionary("DELETE_VIDEO");
    }

    private void DeleteTheatreClip() {
        //so we have to find the index in the first place!
        for(int i = 0; i < _api.saveWrapper.movies.Count; i++) {
            if(_api.saveWrapper.movies[i] == theatreCurMovie) {
                _api.saveWrapper.movies.RemoveAt(i);
                CleanupTheatreClip();
                ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
                break;
            }
        }

        //going back to main library menu now
        MoveToPreviousPage();
        MoveToPreviousPage();
        UpdateFilterList();
        UpdateTheatreGrid();
    }


    public void StartEditTheatreClip() {
        MoveToTargetMenu("EDIT_INFO");

        if(newTitleInput != null && theatreCurMovie != null) {
            newTitleInput.text = theatreCurMovie.name;
        }
    }

    public void EndEditTheatreClip() {
        if(newTitleInput != null && theatreCurMovie != null) {
            theatreCurMovie.name = newTitleInput.text;

            if(theatreFilmName != null) {
                theatreFilmName.text = theatreCurMovie.name;
            }

            ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);

        }

        MoveToPreviousPage();
    }

    public void EndEditTextbox() {
        if(newTitleInput != null) {
            newTitleInput.OnPointerExit(null);
        }

        if(submitNewTitleInput != null) {
            SelectObject(submitNewTitleInput);
        }
    }

    public void EditInfoInputFieldSelect() {

    }

    public void EditInfoInputFieldDeselect() {

    }

    public void ToggleFavouritesOption() {
        if(theatreCurMovie != null) {
            theatreCurMovie.favourite = !theatreCurMovie.favourite;

            if(theatreFavouriteText.Length >= 2) {
                if(theatreCurMovie.favourite) {
                    theatreFavouriteText[0].color = Color.clear;
                    theatreFavouriteText[1].color = Color.white;
                } else {
                    theatreFavouriteText[0].color = Color.white;
                    theatreFavouriteText[1].color = Color.clear;
                }
            }
        }
    }

    //
    //Character Select Functions
    //

    private void SetupCharacterSelectSection() {
        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
            mainMenuFadeIEnu = null;
        }

        if(_api != null) {
            costumeBackground = new Texture[_api.upgradeData.playableCharacters.Count][];

            for(int i = 0; i < costumeBackground.Length; i++) {
                costumeBackground[i] = new Texture[_api.upgradeData.playableCharacters[i].outfits.Count];

                for(int j = 0; j < _api.upgradeData.playableCharacters[i].outfits.Count; j++) {
                    costumeBackground[i][j] = _api.upgradeData.playableCharacters[i].outfits[j].fullbodyImage;
                }
            }
        }

        if(mainMenuEmily != null) {
            mainMenuEmily.SetActive(true);
        }
    }

    public void CloseCharacterSelect() {
        RenderSettings.skybox.SetFloat("_Exposure", 0f);

        characterSelect.CleanUp();

        characterSelect.transform.parent.gameObject.SetActive(false);

        mainMenuCanvas.interactable = true;
        mainMenuCanvas.blocksRaycasts = true;

        if(mainMenuEmily != null) {
            mainMenuEmily.SetActive(true);
        }
        MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[menuStack.Peek()];

        if(mTarget != null) {
            SelectObject(mTarget.defaultSelected);
        }

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(1f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    public void OpenCharacterSelect() {
        if(EventSystem.current.currentSelectedGameObject != null) {
            EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().OnPointerExit(null);
        }

        RenderSettings.skybox.SetFloat("_Exposure", 1f);

        characterSelect.transform.parent.gameObject.SetActive(true);
        characterSelect.Reset();

        mainMenuCanvas.interactable = false;
        mainMenuCanvas.blocksRaycasts = false;

        if(mainMenuEmily != null) {
            mainMenuEmily.SetActive(false);
        }

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(0f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    public void OpenEquipMenu() {
        if(EventSystem.current.currentSelectedGameObject != null) {
            EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().OnPointerExit(null);
        }

        _api.UI.loadout.ShowMenu(false);

        mainMenuCanvas.interactable = false;
        mainMenuCanvas.blocksRaycasts = false;

        if(mainMenuEmily != null) {
            mainMenuEmily.SetActive(false);
        }

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(0f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    public void CloseEquipMenu() {
        mainMenuCanvas.interactable = true;
        mainMenuCanvas.blocksRaycasts = true;

        if(mainMenuEmily != null) {
            mainMenuEmily.SetActive(true);
        }

        MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[menuStack.Peek()];

        if(mTarget != null) {
            SelectObject(mTarget.defaultSelected);
        }

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(1f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    private IEnumerator _CharacterSelectFade(float targetA) {
        float characterTimer = masterTime + characterSelectFadeTime;
        float orig = mainMenuCanvas.alpha;

        while(characterTimer > masterTime) {
            mainMenuCanvas.alpha = Mathf.SmoothStep(orig, targetA, (masterTime + characterSelectFadeTime - characterTimer) / characterSelectFadeTime);
            yield return null;
        }

        mainMenuCanvas.alpha = targetA;
        mainMenuFadeIEnu = null;
    }

    //
    //MP Menu fcns
    //
    public void OpenMPMenu() {
        OpenMPMenu(false);
    }

    public void OpenMPMenu(bool fromInvite) {
        if(SteamManager.CheckSteamReady() == false) {
            ShowMenuMessage("mperror");
            return;
        }

        if(EventSystem.current.currentSelectedGameObject != null) {
            EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().OnPointerExit(null);
        }

        if(!gameObject.activeInHierarchy) { //If we're opening up this scenes by default
            gameObject.SetActive(true);
        }

        //Stop sponsor animation if it exists, and only if it exists!
        if(sponsorAnimationIEnu != null) {
            StopCoroutine(sponsorAnimationIEnu);
        }

        RenderSettings.skybox.SetFloat("_Exposure", 1f);

        _api.UI.mpMenu.ShowMPMenu(fromInvite);
        _api.gameState = GameState.InMPMenu;

        mainMenuCanvas.interactable = false;
        mainMenuCanvas.blocksRaycasts = false;

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(0f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    public void CloseMPMenu() {
        RenderSettings.skybox.SetFloat("_Exposure", 0f);

        _api.UI.mpMenu.HideMPMenu(false);
        _api.gameState = GameState.InMainMenu;

        mainMenuCanvas.interactable = true;
        mainMenuCanvas.blocksRaycasts = true;

        MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[menuStack.Peek()];

        if(mTarget != null) {
            SelectObject(mTarget.defaultSelected);
        }

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(1f);
        StartCoroutine(mainMenuFadeIEnu);
    }


    //
    //Options Menu fcns
    //
    public void OpenOptionsMenu() {
        if(EventSystem.current.currentSelectedGameObject != null) {
            EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().OnPointerExit(null);
        }

        _api.UI.options.ShowOptions();

        mainMenuCanvas.interactable = false;
        mainMenuCanvas.blocksRaycasts = false;

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(0f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    public void CloseOptionsMenu() {
        mainMenuCanvas.interactable = true;
        mainMenuCanvas.blocksRaycasts = true;

        MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[menuStack.Peek()];

        if(mTarget != null) {
            SelectObject(mTarget.defaultSelected);
        }

        _api.UI.options.HideOptions();

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(1f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    //
    //Credits Menu fcns
    //
    public void OpenCreditsMenu() {
        if(EventSystem.current.currentSelectedGameObject != null) {
            EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().OnPointerExit(null);
        }

        _api.UI.credits.ShowCreditsMenu();

        mainMenuCanvas.interactable = false;
        mainMenuCanvas.blocksRaycasts = false;

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        mainMenuFadeIEnu = _CharacterSelectFade(0f);
        StartCoroutine(mainMenuFadeIEnu);
    }

    public void CloseCreditsMenu(bool fade = true) {
        mainMenuCanvas.interactable = true;
        mainMenuCanvas.blocksRaycasts = true;

        MenuPagesInfo mTarget = (MenuPagesInfo)menuInfoTable[menuStack.Peek()];

        if(mTarget != null) {
            SelectObject(mTarget.defaultSelected);
        }

        if(mainMenuFadeIEnu != null) {
            StopCoroutine(mainMenuFadeIEnu);
        }

        if(fade) {
            mainMenuFadeIEnu = _CharacterSelectFade(1f);
            StartCoroutine(mainMenuFadeIEnu);
        } else {
            mainMenuCanvas.alpha = 1f;
        }
    }

    private void SetupCampaignButtons() {
        //Check if there is a save
        if(ProgressDataManager.HasSave() && _api.saveWrapper.hasValidSave) {
            campaignButtons[0].gameObject.SetActive(true);
            campaignButtons[4].gameObject.SetActive(true);
        } else {
            campaignButtons[0].gameObject.SetActive(false);
            campaignButtons[4].gameObject.SetActive(false);
        }

        //Check if you have actually played the campaign yet again for adventure!
        if(_api.statsManager.GetStat(StatisticType.spPlayCount) > 0) {
            campaignButtons[2].gameObject.SetActive(true);
        } else {
            campaignButtons[2].gameObject.SetActive(false);
        }

        //OK this ones the tricky bit
        int count = 0;
        Vector2 movePos = Vector2.zero;

        for(int i = 0; i < campaignButtons.Length; i++) {
            if(campaignButtons[i].gameObject.activeInHierarchy) {
                movePos.y = campaignButtonSpacing * -count++;
                campaignButtons[i].GetComponent<RectTransform>().anchoredPosition = movePos;
            }
        }

        for(int i = 0; i < campaignDescriptions.Length; i++) {
            if(campaignDescriptions[i] != null) {
                campaignDescriptions[i].gameObject.SetActive(false);
            }
        }
    }

    public void CampaignButtonFocus() {
        for(int i = 0; i < campaignButtons.Length; i++) {
            if(campaignButtons[i].gameObject.activeInHierarchy) {
                SelectObject(campaignButtons[i]);
                break;
            }
        }
    }

    //aka start new game and the campaign button that triggered it
    public void StartNewGame() {
        //Check if you have an existing save
        if(ProgressDataManager.HasSave() && _api.saveWrapper.hasValidSave) { //File exists since you can't delete an currently loaded file
            MoveToTargetMenu("NEW_GAME");
            ContinueDelegateDictionary("SINGLE_PLAY");
        } else {
            StartNewSinglePlayer();
        }
    }

    private void StartNewFinalTake() {
        StartNewCampaign(PlaythroughType.Hardcore);
        _api.gameManager.BoltStartSinglePlayer();
        CloseMainMenu();
    }

    public void StartAdventureMode() {
        //Check if you have an existing save
        if(ProgressDataManager.HasSave() && _api.saveWrapper.hasValidSave) { //File exists since you can't delete an currently loaded file
            MoveToTargetMenu("NEW_GAME");
            ContinueDelegateDictionary("ADVENTURE");
        } else {
            StartNewAdventure();
        }
    }

    //
    //Sponsor Functions
    //
    private void SetupSponsorSection() {
        for(int i = 0; i < sponsorSections.Length; i++) {
            if(sponsorSections != null) {
                sponsorSections[i].alpha = 0f;
                sponsorSections[i].interactable = false;
                sponsorSections[i].blocksRaycasts = false;
            }
        }
    }

    private void CheckSponsorAnimation() {
        if(sponsorAnimationIEnu != null) {
            StopCoroutine(sponsorAnimationIEnu);
        }

        MenuPagesID target = menuStack.Peek();
        if(target == MenuPagesID.SPONSOR) {
            sponsorAnimationIEnu = _SponsorDisplaySequence();
            StartCoroutine(sponsorAnimationIEnu);
        } else {
            sponsorAnimationIEnu = null;
        }
    }

    private IEnumerator _SponsorDisplaySequence() {
        int[] targetDisplays = null;
#if !UNITY_PS4
        targetDisplays = sponsorSteamDisplayOrder;
#else
		targetDisplays = sponsorPS4DisplayOrder;
#endif

        if(targetDisplays != null) {
            yield return new WaitForSeconds(sponsorOffDuration);

            int disPos = 0;

            while(disPos < targetDisplays.Length) {

                if(targetDisplays[disPos] < sponsorSections.Length) {
                    //Fade in
                    float timer = Time.time + sponsorFadeSpeed;
                    while(timer >= Time.time) {
                        sponsorSections[targetDisplays[disPos]].alpha = Mathf.SmoothStep(0f, 1f, (Time.time + sponsorFadeSpeed - timer) / sponsorFadeSpeed);
                        yield return new WaitForEndOfFrame();
                    }

                    sponsorSections[targetDisplays[disPos]].alpha = 1f;
                    yield return new WaitForSeconds(sponsorShowDuration);

                    //Fade out
                    timer = Time.time + sponsorFadeSpeed;
                    while(timer >= Time.time) {
                        sponsorSections[targetDisplays[disPos]].alpha = Mathf.SmoothStep(1f, 0f, (Time.time + sponsorFadeSpeed - timer) / sponsorFadeSpeed);
                        yield return new WaitForEndOfFrame();
                    }

                    sponsorSections[targetDisplays[disPos]].alpha = 0f;
                    yield return new WaitForSeconds(sponsorOffDuration);
                }

                disPos++;
            }
        }

        MoveToTargetMenu("SPLASH"); //proceed to splash
        sponsorAnimationIEnu = null;
    }

    public void ShowMenuMessage(string targetID) {
        for(int i = 0; i < menuMessages.Length; i++) {
            if(menuMessages[i] != null && menuMessages[i].id == targetID) {
                if(messageIconImage != null) {
                    if(menuMessages[i].icon != null) {
                        messageIconImage.sprite = menuMessages[i].icon;
                        messageIconImage.color = Color.white;
                    } else {
                        messageIconImage.sprite = null;
                        messageIconImage.color = Color.clear;
                    }
                }

                if(messageTitleText != null) {
                    if(menuMessages[i].titleLocalID != string.Empty) {
                        messageTitleText.text = _api.local.GetStringValue(menuMessages[i].titleLocalID, string.Empty);
                    } else {
                        messageTitleText.text = string.Empty;
                    }
                }

                if(messageBodyText != null) {
                    if(menuMessages[i].bodyLocalID != string.Empty) {
                        messageBodyText.text = _api.local.GetStringValue(menuMessages[i].bodyLocalID, string.Empty);
                    } else {
                        messageBodyText.text = string.Empty;
                    }
                }

                MoveToTargetMenu("MENU_MESSAGE");
                break;
            }
        }
    }

    //
    //Vinyl Functions
    //
    private void SetupVinylSection() {
        vinylData = _api.vinylPlayer.GetVinylList();
        bool multipleVinyl = vinylData.Count > 1;

        if(vinylDecrementButton != null) {
            vinylDecrementButton.gameObject.SetActive(multipleVinyl);
        }

        if(vinylIncrementButton != null) {
            vinylIncrementButton.gameObject.SetActive(multipleVinyl);
        }

        for(int i = 0; i < vinylButtonHotkeys.Length; i++) {
            if(vinylButtonHotkeys[i] != null) {
                vinylButtonHotkeys[i].SetActive(multipleVinyl);
            }
        }

        UpdateVinyl();
    }

    public void IncrementVinyl() {
        int target = PlayerPrefs.GetInt(vinylPPID, 0);

        target++;

        if(target >= vinylData.Count) {
            target = 0;
        }

        PlayerPrefs.SetInt(vinylPPID, target);
        UpdateVinyl();
    }

    public void DecrementVinyl() {
        int target = PlayerPrefs.GetInt(vinylPPID, 0);

        target--;

        if(target < 0 && vinylData != null) {
            target = vinylData.Count - 1;
        }

        PlayerPrefs.SetInt(vinylPPID, target);
        UpdateVinyl();
    }

    private void UpdateVinylTextName() {
        if(vinylData != null) {
            int target = PlayerPrefs.GetInt(vinylPPID, 0);

            if(vinylNameText != null) {
                vinylNameText.text = _api.local.GetStringValue(vinylData[target].nameLocalID, vinylData[target].nameLocalID);
            }
        }
    }

    private void UpdateVinyl() {
        if(_api.vinylPlayer != null) {
            if(vinylData != null) {
                int target = PlayerPrefs.GetInt(vinylPPID, 0); //Set up a fail safe

                if(target >= vinylData.Count) {
                    target = 0;
                    PlayerPrefs.SetInt(vinylPPID, target); //just reset it
                }

                _api.vinylPlayer.PlayTargetVinyl(vinylData[target].id);

                if(vinylSplashImage != null) {
                    if(vinylSplashImage.sprite != null && vinylSplashImage.sprite != vinylDefaultSprite) {
                        Resources.UnloadAsset(vinylSplashImage.sprite);
                    }

                    Sprite targetSprite = Resources.Load<Sprite>(vinylData[target].spritePath);

                    if(targetSprite != null) {
                        vinylSplashImage.sprite = targetSprite;
                    } else {
                        vinylSplashImage.sprite = vinylDefaultSprite;
                    }
                }

                if(vinylNameText != null) {
                    vinylNameText.text = _api.local.GetStringValue(vinylData[target].nameLocalID, vinylData[target].nameLocalID);
                }
            }
        }
    }
}

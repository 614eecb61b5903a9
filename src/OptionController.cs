/*
 * Runs an options menu: it reads saved settings from PlayerPrefs and applies them to Unity's
 * QualitySettings, Screen, Application and the API's mixer, builds the resolution and language
 * choice lists, and handles page navigation, controller focus and key rebinding. Start applies the
 * saved graphics and audio values once and then hides the menu; ShowOptions reactivates it and
 * calls Reset, which rebuilds the page stack, the rebind list, the sliders and the custom-graphics
 * section in that order. The visible page is whichever optionPages entry has the id on top of
 * menuStack. Sliders are looked up by their string id in optionSlidersInfo, and the ...ChangeCheck
 * and ...Update methods read the saved preferences back and push them to the engine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using System.Linq;

public class OptionController : MonoBehaviour 
{
	[SerializeField] private CanvasGroup optionCanvas;
    [SerializeField] private Text versionNumber;
    /// <summary>
    /// Each page is found by comparing its id with the string on top of menuStack; several entries
    /// with the same id would all be shown together.
    /// </summary>
    [SerializeField] private OptionStackObject[] optionPages;
    [SerializeField] private CanvasGroup pcVideoSection;
    [SerializeField] private CanvasGroup consoleVideoSection;
    [SerializeField] private CanvasGroup consoleInGame;
    [SerializeField] private GameObject fpsCounterOption;
    
    private DollhouseAPI _api;
	
	/// <summary>
	/// Every Selectable under this object, filled once in Start; _SelectObject clears hover state
	/// on all of them before moving focus.
	/// </summary>
	private List<Selectable> selectableList;
	/// <summary>
	/// Counts consecutive UIFocusCheck calls made while nothing is selected; once it reaches the
	/// threshold, focus goes back to the current page's default control and the count restarts at
	/// zero.
	/// </summary>
	private int uiFocusCheckCounter = 0;
	private int uiFocusCheckCounterThreshold = 5;
	
	/// <summary>
	/// One menu page: its canvas group, the control that gets focus when the page opens, and the
	/// back button that the cancel input presses.
	/// </summary>
	[Serializable] public class OptionStackObject
    {
        public string id;
        public CanvasGroup section;
        public Selectable defaultSelect;
        public Button backButton;
    }
    
    #region Option Stack
    
    [Header("Option Stack Variables")]
    public string defaultStack;
    
    /// <summary>
    /// Page ids in navigation order. The top entry is the visible page, and an empty stack means
    /// the menu has been left, so Peek or Pop on it throws.
    /// </summary>
    private Stack<string> menuStack;
    
    #endregion
    
    #region Control Option Variables

    /// <summary>
    /// controlSections is indexed by fixed position in ControllerDisplayCheck: 0 when no device is
    /// active and 1 to 4 for the device styles, so it needs at least five entries.
    /// </summary>
    [Header("Controls Variable")]
    [SerializeField] private CanvasGroup[] controlSections;
    
    #region Rebindable Controls
    
    /// <summary>
    /// One rebindable action row: name is the key OptionsControlRebinding searches for, text shows
    /// the current keyboard or mouse binding, and rebind is tinted white while the row is listening
    /// for a new binding.
    /// </summary>
    [Serializable] public class ControlOptionButtons
    {
        public string name;
        public Button button;
        public Text text;
        public Image rebind;
        public PlayerAction action;
    }
	
    /// <summary>
    /// Filled by fixed index in SetupControlRebindables, so it needs at least 17 entries whose
    /// inspector order matches the actions assigned there.
    /// </summary>
    [SerializeField] private ControlOptionButtons[] controlRebindableButtons;
    /// <summary>
    /// Canvas group shown over the menu while a binding is being captured, so clicks cannot reach
    /// other controls.
    /// </summary>
    [SerializeField] private CanvasGroup rebindingShield;
	
	/// <summary>
	/// Index of the row being rebound; -1 means no rebinding is in progress, and ControllerCheck
	/// uses that to decide whether cancel leaves the page or stops the capture.
	/// </summary>
	private int oldTarget = -1;
    
    #endregion
    
    #endregion
    
    #region Option Slider Variables
    
    /// <summary>
    /// Describes one option slider. id is how code and UI events find it, and PPID is the
    /// PlayerPrefs key. Discrete sliders step through the options labels (0 to Count-1) and store
    /// an int. The others use nonDiscreteRange and store a float.
    /// </summary>
    [Serializable] public class OptionSliders
    {
        public string id;
        public string PPID;
        public Slider slider;
        public List<Text> options;
        public Button left;
        public Button right;
        public bool isDiscrete;
        public Vector2 nonDiscreteRange;
        public int defaultInt;
        public float defaultFloat;
    }
    
    [Header("Option Sliders")]
    [SerializeField] private OptionSliders[] optionSlidersInfo;
    
    [SerializeField] private Transform resolutionWrapper;
    [SerializeField] private GameObject resolutionTemplate;
    [SerializeField] private string resolutionID = "resolution";
    /// <summary>
    /// Unique screen sizes sorted from smallest to largest, built in SetupScreenResolutionOptions;
    /// a saved resolution value is an index into this array.
    /// </summary>
    private Resolution[] resolutions;
    /// <summary>
    /// Last size applied or found on screen; ResolutionUpdateCheck calls Screen.SetResolution only
    /// when the chosen size differs from it.
    /// </summary>
    private Resolution oldRes;
    
    [SerializeField] private Transform languageWrapper;
    [SerializeField] private GameObject languageTemplate;
    [SerializeField] private GameObject languageSliderObject;
    [SerializeField] private string languageID = "language";
    private string[] languages;
    /// <summary>
    /// Index of the language last applied; LanguageChangeCheck switches language only when the
    /// slider moves away from it.
    /// </summary>
    private int oldLanguage;
    
    /// <summary>
    /// True only while SetupOptionSliders loads saved values into the sliders; SliderValueUpdate
    /// returns at once while it is set, so loading writes no prefs and plays no sounds.
    /// </summary>
    private bool sliderInitalization = false;
    
    #endregion
    
    #region Miscellaneous Variables
    
    [Header("Miscellaneous Variables")]

    [SerializeField] private string qualityID = "quality";
    [SerializeField] private string qualityPS4ID = "qualityps4";
    [SerializeField] private string brightnessID = "brightness";

    /// <summary>
    /// The quality slider is inverted against Unity's levels: level = qualityTiers - saved value.
    /// With 4 tiers, a saved 0 selects level 4 and a saved 4 selects level 0.
    /// </summary>
    [SerializeField] private int qualityTiers = 4;
    [SerializeField] private int[] qualityPS4Tiers;
    [SerializeField] private int qualityPS4BaseDefault = 2;
    [SerializeField] private CustomCameraSettings[] qualityPS4Customs;
    [SerializeField] private CustomCameraSettings qualityPS4BaseCustom;

    /// <summary>
    /// Saved quality value that was last applied; GraphicsQualityUpdate switches level only when
    /// the saved value differs from it.
    /// </summary>
    private int initialQuality;
    
    [SerializeField] public ShadowsQualitySettings[] shadowQualityPresets;
	/// <summary>
	/// Shadow settings copied from the current quality level right after it is set;
	/// ShadowsQualityUpdate puts these back when custom graphics is off.
	/// </summary>
	private ShadowsQualitySettings curQualityShadows;
	
	[SerializeField] private string shadowID = "shadow";
    
    [SerializeField] private string vsyncID = "vsync";
    [SerializeField] private string vsyncPS4ID = "vsyncps4";
    /// <summary>
    /// vSyncCount of the current quality level, recorded at the same time as the shadow copy.
    /// </summary>
    private int vsyncSettings;
    
    [SerializeField] private CanvasGroup customGraphicsSettingsSection;
    [SerializeField] private string customGraphicsPPID = "CustomGraphics";
    
    [SerializeField] private GameObject brightnessCamera;
    
    #endregion
	
	#region Main Option Setup

	/// <summary>
	/// Applies saved audio, quality, display mode, shadows and vsync once, collects the
	/// selectables, sets which video sections are visible, then hides the menu until ShowOptions is
	/// called.
	/// </summary>
	private void Start()
	{
		_api = DollhouseAPI.Instance;
        if(_api.UI != null)
        {
        	_api.UI.options = this;
        }

        if(versionNumber != null)
        {
        	versionNumber.text = "v." + _api.version;
        }

        AudioSettingsChangeCheck();
        
        // Only entries with the quality id or the display-mode id do anything in this loop; all
        // other sliders are loaded later by SetupOptionSliders.
        for(int i = 0; i < optionSlidersInfo.Length; i++)
        {
        	if(optionSlidersInfo[i].id == qualityID)
            {
            	initialQuality = PlayerPrefs.GetInt(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultInt);
            	
            	// Example: a saved quality of 1 with qualityTiers 4 selects level 3.
            	QualitySettings.SetQualityLevel(qualityTiers - initialQuality);
            	
            	// The shadow values are copied only after the level is set, so the cache holds
            	// that level's own shadows before any custom preset is laid over them.
            	if(curQualityShadows == null)
                {
                    curQualityShadows = new ShadowsQualitySettings();
                }
                
                curQualityShadows.quality = QualitySettings.shadows;
                curQualityShadows.resolution = QualitySettings.shadowResolution;
                curQualityShadows.projections = QualitySettings.shadowProjection;
                curQualityShadows.distance = QualitySettings.shadowDistance;
                curQualityShadows.maskMode = QualitySettings.shadowmaskMode;
                curQualityShadows.nearPlaneOffset = QualitySettings.shadowNearPlaneOffset;
                curQualityShadows.cascade = QualitySettings.shadowCascades;
            	
            	vsyncSettings = QualitySettings.vSyncCount;
            }
            else if(optionSlidersInfo[i].id == "displaymode")
            {
            	// Display mode 0 is fullscreen, 1 is fullscreen that keeps running in the
            	// background, and 2 is windowed without running in the background; any other value
            	// is treated like 0.
            	int tempSetting = PlayerPrefs.GetInt(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultInt);
            	optionSlidersInfo[i].slider.value = tempSetting;
            	
            	bool toScreen = true;
            	bool toBackground = false;
            	
            	switch(tempSetting)
            	{
            		case 1:
            			toScreen = true;
            			toBackground = true;
            			break;
            	    case 2:
            			toScreen = false;
            			toBackground = false;
            			break;
            		case 0:
            		default:
            			toScreen = true;
            			toBackground = false;
            			break;
            	}
            	
            	// Outside single player the game keeps running when unfocused, whatever display
            	// mode is chosen.
            	if (!_api.gameManager.IsSinglePlayer)
                {
                    toBackground = true;
                }
            	
            	Application.runInBackground = toBackground;
            	Screen.fullScreen = toScreen;
            }
        }
        
        // Runs after the quality level is set so that, with custom graphics on, the saved preset
        // replaces that level's shadows.
        ShadowsQualityUpdate();
        
        if(fpsCounterOption != null)
        {
        	fpsCounterOption.gameObject.SetActive(true);
        }
        
        // Runs after SetQualityLevel so the saved vsync choice replaces the level's own
        // vSyncCount.
        VSyncSettingUpdate();
        
        if(selectableList == null)
        {
        	selectableList = new List<Selectable>();
        }
        
        selectableList.Clear();
        // Breadth-first walk over the whole hierarchy below this object: the list acts as a queue,
        // removing from the front and appending children at the back. Inactive children are walked
        // too.
        List<Transform> stack = new List<Transform>();
        stack.Add(transform);

        while(stack.Count > 0)
        {
        	Transform target = stack[0];
        	stack.RemoveAt(0);
        
	        foreach(Transform child in target)
	        {
	        	stack.Add(child);
	        }

        	Selectable currentSelectable = target.GetComponent<Selectable>();
        	
        	if(currentSelectable != null)
        	{
        		selectableList.Add(currentSelectable);
        	}
        }
        
        TurnBrightnessCamera(false);
        
        if(pcVideoSection != null)
        {
        	pcVideoSection.alpha = 1;
	        pcVideoSection.interactable = true;
	        pcVideoSection.blocksRaycasts = true;
        }
        
        if (consoleVideoSection != null)
        {
            consoleVideoSection.alpha = 0;
            consoleVideoSection.interactable = false;
            consoleVideoSection.blocksRaycasts = false;
        }
        
        if(consoleInGame != null)
        {
            consoleInGame.alpha = 0;
            consoleInGame.interactable = false;
            consoleInGame.blocksRaycasts = false;
        }

        // Called last because it deactivates the whole object.
        HideOptions();
	}

	/// <summary>
	/// Rebuilds the menu state each time it opens. The order matters: the stack first (it opens the
	/// default page), then the rebind list, then the sliders and custom graphics.
	/// </summary>
	public void Reset()
	{
		SetupStack();
		SetupControlSection();
		SetupOptionSliders();
		SetupMiscellaneous();
	}

	private void Update()
	{
		// Cancel input is handled only while the option canvas is fully visible.
		if (optionCanvas != null && optionCanvas.alpha == 1)
		{
			ControllerCheck();
		}
	}
	
	/// <summary>
	/// Cancel does one of two things. With no rebind in progress (oldTarget is -1) it presses the
	/// current page's back button; during a rebind it stops the capture instead.
	/// </summary>
	private void ControllerCheck()
    {
        if(_api.playerActions.Cancel.WasReleased)
        {
            if(oldTarget == -1)
            {
            	SelectDefaultBack();
            }
            else
            {
                CancelRebinding();
            }
        }
    }

    /// <summary>
    /// Presses the back button of each page whose id matches the top of menuStack, after a short
    /// delay.
    /// </summary>
    private void SelectDefaultBack()
    {
        string target = menuStack.Peek();
        if(target != null && target != String.Empty)
        {
        	for(int i = 0; i < optionPages.Length; i++)
            {
            	if(optionPages[i].id == target)
                {
                    StartCoroutine(_DelayBackInvoke(optionPages[i].backButton));
                }
            }
        }
    }

    private IEnumerator _DelayBackInvoke(Button target)
    {
        // The 0.1 s wait uses scaled time, so it depends on Time.timeScale.
        yield return new WaitForSeconds(0.1f);
        target.onClick.Invoke();
    }

    #endregion
	
	#region Canvas Information
	
	/// <summary>
	/// The object is activated before Reset, because Reset starts coroutines through SelectObject
	/// and Unity cannot start them on an inactive object.
	/// </summary>
	public void ShowOptions()
	{
		this.gameObject.SetActive(true);
		if(optionCanvas != null)
		{
			optionCanvas.alpha = 1;
			optionCanvas.interactable = true;
			optionCanvas.blocksRaycasts = true;
		}
        TurnBrightnessCamera(true);

        Reset();
	}
	
	/// <summary>
	/// Hides the canvas and turns off the brightness camera before deactivating the object, which
	/// also stops any running coroutines.
	/// </summary>
	public void HideOptions()
	{
		if (optionCanvas != null)
		{
			optionCanvas.alpha = 0;
			optionCanvas.interactable = false;
			optionCanvas.blocksRaycasts = false;
		}
        TurnBrightnessCamera(false);
        
        this.gameObject.SetActive(false);
	}

	#endregion

	#region Selections

	/// <summary>
	/// Null targets are ignored; the actual selection is deferred to _SelectObject.
	/// </summary>
	private void SelectObject(Selectable target)
	{
		if(target != null)
		{
			StartCoroutine(_SelectObject(target));
		}
	}
    
    /// <summary>
    /// Clears hover highlights and the current selection, then waits until the end of the frame
    /// before selecting the target, so the clearing has taken effect before the new selection is
    /// made.
    /// </summary>
    private IEnumerator _SelectObject(Selectable target)
    {
        GameObject tgo = EventSystem.current.currentSelectedGameObject;
        if(tgo != null)
        {
            // Passing null is enough for OnPointerExit to drop the hover state; the event data is
            // not read for that.
            tgo.GetComponent<Selectable>().OnPointerExit(null);
        }
        
        EventSystem.current.SetSelectedGameObject(null);
        
        if(selectableList != null)
        {
            foreach(Selectable selectable in selectableList)
            {
                selectable.OnPointerExit(null);
            }
        }
        
        yield return new WaitForEndOfFrame();
        target.Select();
    }
    
    /// <summary>
    /// Meant as a pointer event handler: input must be PointerEventData, otherwise the cast throws.
    /// A Button under the pointer is preferred over a Slider on the same object.
    /// </summary>
    public void SelectOnHover(BaseEventData input)
    {
        PointerEventData pointerData = (PointerEventData) input;
        Selectable current = null;
        
        if(pointerData.pointerEnter.GetComponent<Button>() != null)
        {
        	current = pointerData.pointerEnter.GetComponent<Button>();
        }
        else if(pointerData.pointerEnter.GetComponent<Slider>() != null)
        {
        	current = pointerData.pointerEnter.GetComponent<Slider>();
        }
        
        if(current != null)
        {
        	SelectObject(current);
        }
    }
    
    /// <summary>
    /// Hovering a slider's left or right arrow selects the slider itself, so focus and keyboard or
    /// controller steps stay on the slider. The first entry whose arrows match wins.
    /// </summary>
    public void SelectSliderButtonHover(BaseEventData input)
    {
    	PointerEventData pointerData = (PointerEventData) input; 
    	Button current = pointerData.pointerEnter.transform.GetComponent<Button>();
    	
    	if(current != null)
    	{
    		Slider target = null;
    		foreach(OptionSliders info in optionSlidersInfo)
        	{
        		if(info.left == current || info.right == current)
        		{
        			target = info.slider;
        			break;
        		}
        	}
        	
        	if(target != null)
        	{
        		SelectObject(target);
        	}
    	}
    }
    
    /// <summary>
    /// Restores focus for controller users. After five checks in a row with the canvas visible and
    /// nothing selected, it selects the current page's default control; any check with a selection
    /// resets the count.
    /// </summary>
    private void UIFocusCheck()
    {
    	if(optionCanvas.alpha > 0 && EventSystem.current.currentSelectedGameObject == null)
        {
        	uiFocusCheckCounter++;
        	if(uiFocusCheckCounter >= uiFocusCheckCounterThreshold)
            {
            	uiFocusCheckCounter = 0;
            	string target = menuStack.Peek();
            	if(target != null && target != String.Empty)
                {
                	for(int i = 0; i < optionPages.Length; i++)
                    {
                    	if(optionPages[i].id == target)
                        {
                            SelectObject(optionPages[i].defaultSelect);
                        }
                    }
                }
            }
        }
        else
        {
        	uiFocusCheckCounter = 0;
        }
    }

	#endregion
	
	#region Option Page Stack

	/// <summary>
	/// Starts from an empty stack holding only defaultStack.
	/// </summary>
	private void SetupStack()
	{
		FlushStack();
    }

    /// <summary>
    /// Pushes and shows a page. Pushing the same id twice needs two back steps to leave it.
    /// </summary>
    public void MoveToTargetMenu(string newPage)
    {
        menuStack.Push(newPage);
        
        MenuPageChange();
        MenuPlaySound(MenuSoundType.CLICK);
    }

    /// <summary>
    /// Pops the current page. If none remain, the menu that opened the options is asked to close
    /// them, based on the game state; other states close nothing.
    /// </summary>
    public void MoveToPreviousPage()
    {
        menuStack.Pop();

        if(menuStack.Count > 0)
        {
        	MenuPageChange();
        }
        else
        {
            GOTOPreviousMenu();
        }
        MenuPlaySound(MenuSoundType.CANCEL);
    }

    /// <summary>
    /// Creates the stack on first use, empties it and opens the default page. That also plays a
    /// click, because it goes through MoveToTargetMenu.
    /// </summary>
    public void FlushStack()
    {
    	if(menuStack == null)
    	{
    		menuStack = new Stack<string>();
    	}
    	
        menuStack.Clear();
        MoveToTargetMenu(defaultStack);
    }
    
    /// <summary>
    /// The selection is cleared and every page hidden first, so only pages with the top id end up
    /// visible. If several match, each one's default control is queued and the last one started
    /// wins.
    /// </summary>
    private void MenuPageChange()
    {
        EventSystem.current.SetSelectedGameObject(null);
        for(int i = 0; i < optionPages.Length; i++)
        {
			if(optionPages[i].section != null)
        	{
	        	optionPages[i].section.alpha = 0;
	        	optionPages[i].section.interactable = false;
	        	optionPages[i].section.blocksRaycasts = false;
			}
        }
        
        string target = menuStack.Peek();
        if(target != null && target != String.Empty)
        {
        	for(int i = 0; i < optionPages.Length; i++)
            {
            	if(optionPages[i].id == target)
                {
                	if(optionPages[i].section != null)
                	{
	                	optionPages[i].section.alpha = 1;
	                	optionPages[i].section.interactable = true;
	                	optionPages[i].section.blocksRaycasts = true;
                	}
                    
                    SelectObject(optionPages[i].defaultSelect);
                }
            }
        }
    }
    
    private void GOTOPreviousMenu()
    {
    	switch(_api.gameState)
    	{
    		case Dollhouse.GameState.InMainMenu:
    			_api.UI.mainMenu.CloseOptionsMenu();
    			break;
    		case Dollhouse.GameState.InMPMenu:
    			_api.UI.mpMenu.CloseOptionsMenu();
    			break;
    		case Dollhouse.GameState.PauseMenu:
    			_api.UI.pauseMenu.CloseOptionsMenu();
    			break;
    		default:
    			break;
    	}
    }
    
    /// <summary>
    /// All menu sounds go through the main menu, so _api.UI.mainMenu must exist even when options
    /// is opened from another menu.
    /// </summary>
    public void MenuPlaySound(MenuSoundType type)
    {
    	if(_api != null)
    	{
    		_api.UI.mainMenu.MenuPlaySound(type);
    	}
    }

    #endregion
    
    #region Control Settings

    /// <summary>
    /// Hides the rebinding shield before linking the rows to actions, so a capture left open from
    /// an earlier visit is not shown.
    /// </summary>
    private void SetupControlSection()
    {
        if(rebindingShield != null)
        {
        	rebindingShield.alpha = 0;
	      	rebindingShield.interactable = false;
        	rebindingShield.blocksRaycasts = false;
        }
        
        SetupControlRebindables();
    }

	/// <summary>
	/// _api may not be set yet if this runs before Start, so it is fetched here as well.
	/// </summary>
	private void SetupControlRebindables()
	{
        if(_api == null)
        {
        	_api = DollhouseAPI.Instance;
        }

        controlRebindableButtons[0].action = _api.playerActions.MoveForward;
        controlRebindableButtons[1].action = _api.playerActions.MoveBackward;
        controlRebindableButtons[2].action = _api.playerActions.MoveLeft;
        controlRebindableButtons[3].action = _api.playerActions.MoveRight;
        controlRebindableButtons[4].action = _api.playerActions.Sprint;
        controlRebindableButtons[5].action = _api.playerActions.LookBackLeft;
        controlRebindableButtons[6].action = _api.playerActions.LookBackRight;
        controlRebindableButtons[7].action = _api.playerActions.DoAction;
        controlRebindableButtons[8].action = _api.playerActions.UseChalk;
        controlRebindableButtons[9].action = _api.playerActions.PlayMemory;
        controlRebindableButtons[10].action = _api.playerActions.SightSwap;
        controlRebindableButtons[11].action = _api.playerActions.Interact;
        controlRebindableButtons[12].action = _api.playerActions.ItemIncrement;
        controlRebindableButtons[13].action = _api.playerActions.ItemDecrement;
        controlRebindableButtons[14].action = _api.playerActions.Scoreboard;
        controlRebindableButtons[15].action = _api.playerActions.UseFlash;
        controlRebindableButtons[16].action = _api.playerActions.ToggleLight;
    }
    
    /// <summary>
    /// Shows the control layout that matches the active input device and focuses the page. Sections
    /// 1 to 4 only get alpha set, while section 0, used when no device is active, is also made
    /// interactable and raycast-blocking.
    /// </summary>
    public void ControllerDisplayCheck()
    {
        for (int i = 0; i < controlSections.Length; i++)
        {
            if(controlSections[i] != null)
            {
                controlSections[i].alpha = 0;
                controlSections[i].interactable = false;
                controlSections[i].blocksRaycasts = false;
            }
        }

        SetupOptionsControlDisplay();

        string menuTarget = "control";
        bool hasController = false;
        
        // The active device is named "None" when no controller is in use, so the section at index
        // 0 is shown.
        if(InputManager.ActiveDevice.Name == "None")
        {
        	controlSections[0].alpha = 1;
            controlSections[0].interactable = true;
            controlSections[0].blocksRaycasts = true;	
        }
        else
        {
            switch (InputManager.ActiveDevice.DeviceStyle)
            {
                case InputDeviceStyle.PlayStation4:
                	controlSections[1].alpha = 1;
                	break;
                case InputDeviceStyle.Steam:
                	controlSections[2].alpha = 1;
                	break;
                case InputDeviceStyle.XboxOne:
                	controlSections[4].alpha = 1;
                	break;
                default:
                	controlSections[3].alpha = 1;
                	break;
            }
            hasController = true;
        }
        
        // With a controller, focus goes to the back button of the "control" page; otherwise it
        // goes to that page's default control.
        for(int i = 0; i < optionPages.Length; i++)
        {
        	if(optionPages[i].id == menuTarget)
            {
            	if(hasController)
                {
                    SelectObject(optionPages[i].backButton);
                }
                else
                {
                    SelectObject(optionPages[i].defaultSelect);
                }
            }
        }
    }

    public void RebindOptionsUpdate()
    {
        StartCoroutine(_RebindOptionsUpdate());
    }

    /// <summary>
    /// Waits two end-of-frame points before refreshing the labels and invoking ControlsUpdate, so
    /// the display reads the bindings a frame later than the call.
    /// </summary>
    private IEnumerator _RebindOptionsUpdate()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        MenuPlaySound(MenuSoundType.CLICK);
        SetupOptionsControlDisplay();
        _api.ControlsUpdate.Invoke();
    }

    /// <summary>
    /// Ends any rebinding UI state and redraws every label. Navigation is re-enabled, focus returns
    /// to the row that was being rebound, oldTarget goes back to -1 and the shield is hidden.
    /// </summary>
    public void SetupOptionsControlDisplay()
	{
		EventSystem.current.sendNavigationEvents = true;
		if(oldTarget >= 0 && oldTarget < controlRebindableButtons.Length)
		{
			SelectObject(controlRebindableButtons[oldTarget].button);
			oldTarget = -1;
		}
        
		if(rebindingShield != null)
		{
        	rebindingShield.alpha = 0;
        	rebindingShield.interactable = false;
        	rebindingShield.blocksRaycasts = false;
		}
		
		// Each row shows only its first keyboard or mouse binding, in upper case. A row with no
		// such binding shows an empty label, and rows with controller bindings only stay blank.
		for(int i = 0; i < controlRebindableButtons.Length; i++)
		{
			controlRebindableButtons[i].button.interactable = true;
            controlRebindableButtons[i].rebind.color = Color.clear;
            controlRebindableButtons[i].text.text = string.Empty;
			
			if (controlRebindableButtons[i].action.Bindings != null)
			{
				for (int j = 0; j < controlRebindableButtons[i].action.Bindings.Count; j++)
				{
					if (controlRebindableButtons[i].action.Bindings[j].DeviceClass == InputDeviceClass.Keyboard ||
						controlRebindableButtons[i].action.Bindings[j].DeviceClass == InputDeviceClass.Mouse)
					{
						controlRebindableButtons[i].text.text = _api.optionsBindings.GetDisplayName(controlRebindableButtons[i].action.Bindings[j].Name).ToUpper();
						// If the display-name lookup yields nothing, the binding's raw name is
						// shown instead.
						if (controlRebindableButtons[i].text.text == null || controlRebindableButtons[i].text.text == string.Empty)
						{
							controlRebindableButtons[i].text.text = controlRebindableButtons[i].action.Bindings[j].Name.ToUpper();
						}
						break;
					}
				}
			}
		}
    }

    /// <summary>
    /// Starts capturing a new binding for the row whose name matches target. While listening, the
    /// row's button is disabled, the rebind marker turns white and UI navigation is switched off,
    /// so controller input reaches the capture instead of moving focus.
    /// </summary>
    public void OptionsControlRebinding(string target)
    {
        for (int i = 0; i < controlRebindableButtons.Length; i++)
        {
            if (controlRebindableButtons[i].name == target)
            {
            	oldTarget = i;
                controlRebindableButtons[i].action.ListenForBinding();

                controlRebindableButtons[i].button.interactable = false;
                controlRebindableButtons[i].rebind.color = Color.white;

                EventSystem.current.sendNavigationEvents = false;

                if(rebindingShield != null)
                {
		        	rebindingShield.alpha = 1;
		        	rebindingShield.interactable = true;
        			rebindingShield.blocksRaycasts = true;
		        }
            }
        }
    }

    /// <summary>
    /// Needs oldTarget to be a valid row index, which ControllerCheck checks before calling.
    /// SetupOptionsControlDisplay then resets oldTarget to -1.
    /// </summary>
    public void CancelRebinding()
    {
    	controlRebindableButtons[oldTarget].action.StopListeningForBinding();
    	SetupOptionsControlDisplay();
    	
    	MenuPlaySound(MenuSoundType.CLICK);
    }

    /// <summary>
    /// Restores the action set through its Reset, then redraws the labels; nothing happens when the
    /// API or its actions are missing.
    /// </summary>
    public void OptionsControlReset()
    {
    	if(_api != null && _api.playerActions != null)
    	{
    		_api.playerActions.Reset();
    		SetupOptionsControlDisplay();

    		MenuPlaySound(MenuSoundType.CLICK);
    	}
    }
    
    #endregion
    
    #region Screen Resolution

	/// <summary>
	/// The choice lists are rebuilt before ranges are set, because SliderInfoChecks derives each
	/// discrete slider's maximum from its options count.
	/// </summary>
	private void SetupOptionSliders()
	{
		SetupScreenResolutionOptions();
		SetupLanguageOptions();
		
		sliderInitalization = true;
		SliderInfoChecks();
		SliderUpdateCheck();
		sliderInitalization = false;
	}
	
	
	/// <summary>
	/// Works on a local array that has the same name as the field, so the resolutions field is not
	/// changed here. It picks a fullscreen size from the largest-first list.
	/// </summary>
	private void SetupPS4ScreenResolution()
	{
		Resolution[] resolutions = Screen.resolutions;
		List<Resolution> resolutionList = new List<Resolution>();
        
        foreach(Resolution resolution in resolutions)
        {
        	bool addInNewResolution = true;
        	
        	// A size is skipped only when the same size is already listed and is at least 800x600,
        	// so smaller sizes can appear more than once.
        	foreach(Resolution oldResolution in resolutionList)
            {
            	if(oldResolution.width == resolution.width && oldResolution.height == resolution.height && oldResolution.width >= 800 && oldResolution.height >= 600)
                {
                	addInNewResolution = false;
                }
            }
            
            if(addInNewResolution)
            {
            	resolutionList.Add(resolution);
            }
        }
        
        // Sorts largest first by width, then by height: the key is width plus height times 0.0001,
        // so 1920x1200 (1920.12) comes before 1920x1080 (1920.108).
        resolutionList.Sort((Resolution r1, Resolution r2) => {
            return ((double) r2.width + (double) r2.height * 0.0001).CompareTo((double) r1.width + (double) r1.height * 0.0001);
        });
        
        resolutions = resolutionList.ToArray();
        
        Resolution targetRes = Screen.currentResolution;
        // With the feature flag on, the first listed size with the same reduced ratio that is
        // smaller in either dimension is applied. Example: on 3840x2160, a list of 3840x2160,
        // 2560x1440, 1920x1080 gives 2560x1440. If none qualifies, the resolution is left as it
        // is.
        if(_api.features.usePS4SetResolution)
        {
        	int[] ratio = GetReducedRatio(targetRes.width, targetRes.height);

            foreach (Resolution res in resolutions)
            {
                int[] tempRatio = GetReducedRatio(res.width, res.height);

                if(ratio[0] == tempRatio[0] && ratio[1] == tempRatio[1])
                {
                    if(targetRes.width > res.width || targetRes.height > res.height)
                    {
                        Screen.SetResolution(res.width, res.height, true);
                        break;
                    }
                }
            }
        }
        else
        {
            Screen.SetResolution(targetRes.width, targetRes.height, true);
        }
	}
	
	/// <summary>
	/// Divides both numbers by their greatest common divisor, found with Euclid's remainder loop.
	/// For 1920 and 1080 the pair goes 840/1080, 840/240, 120/240, 120/0, so the divisor is 120 and
	/// the result is {16, 9}.
	/// </summary>
	private int[] GetReducedRatio(int num1, int num2)
    {
        int a = num1;
        int b = num2;
        while(a != 0 && b != 0)
        {
            if(a > b)
            {
                a %= b;
            }
            else
            {
                b %= a;
            }
        }

        // The loop stops when one value reaches zero, and the other value is then the divisor.
        int gcd = a == 0 ? b : a;
        return new int[] { num1 / gcd, num2 / gcd };
    }
	
	/// <summary>
	/// Rebuilds the resolution labels from Screen.resolutions, which can list the same size once
	/// per refresh rate, so each size is kept only once. The slider is set to the entry matching
	/// the current screen size.
	/// </summary>
	private void SetupScreenResolutionOptions()
	{
		if(resolutionWrapper != null && resolutionTemplate != null)
		{
			int optionTarget = -1;
			// No break, so if several entries share the resolution id, the last one is used.
			for(int i = 0; i < optionSlidersInfo.Length; i++)
			{
				if(optionSlidersInfo[i].id == resolutionID)
				{
					optionTarget = i;
				}
			}
			
			if(optionTarget != -1)
			{
				if(optionSlidersInfo[optionTarget].options == null)
                {
                	optionSlidersInfo[optionTarget].options = new List<Text>();
                }
                
                // Labels from an earlier visit are destroyed and the list cleared, so reopening
                // the menu does not add duplicates.
                if(optionSlidersInfo[optionTarget].options.Count > 0)
                {
                	foreach(Text option in optionSlidersInfo[optionTarget].options)
                    {
                    	DestroyObject(option.gameObject); 
                    }
                    
                    optionSlidersInfo[optionTarget].options.Clear();
                }
				
				resolutions = Screen.resolutions;
				List<Resolution> resolutionList = new List<Resolution>();
		        
		        foreach(Resolution resolution in resolutions)
		        {
		        	bool addInNewResolution = true;
		        	
		        	foreach(Resolution oldResolution in resolutionList)
                    {
                    	if(oldResolution.width == resolution.width && oldResolution.height == resolution.height)
                        {
                        	addInNewResolution = false;
                        }
                    }
                    
                    // A size is dropped only when both its width is under 800 and its height is
                    // under 600; 640x480 is dropped, but 800x480 is kept.
                    if(resolution.width < 800 && resolution.height < 600)
                    {
                    	addInNewResolution = false;
                    }
                    
                    if(addInNewResolution)
                    {
                    	resolutionList.Add(resolution);
                    }
		        	
		        }
		        
		        // Same width-then-height key as the other sort, but ascending, so the last index
		        // holds the largest size.
		        resolutionList.Sort((Resolution r1, Resolution r2) => {
		            return ((double) r1.width + (double) r1.height * 0.0001).CompareTo((double) r2.width + (double) r2.height * 0.0001);
		        });
		        
		        resolutions = resolutionList.ToArray();
				
				// Each label is a copy of the template under the wrapper with the template's local
				// transform; label order matches resolution order, so slider value i means
				// resolutions[i].
				for(int i = 0; i < resolutions.Length; i++)
				{
					GameObject newOption = Instantiate(resolutionTemplate) as GameObject;
					newOption.transform.SetParent(resolutionWrapper);
					
					newOption.transform.localPosition = resolutionTemplate.transform.localPosition;
					newOption.transform.localEulerAngles = resolutionTemplate.transform.localEulerAngles;
					newOption.transform.localScale = resolutionTemplate.transform.localScale;
					
					Text newOptionText = newOption.GetComponent<Text>();
					newOptionText.text = resolutions[i].width + "x" + resolutions[i].height;
					
					optionSlidersInfo[optionTarget].options.Add(newOptionText);
				}
				// The default becomes the largest size, because the list is sorted in ascending
				// order.
				optionSlidersInfo[optionTarget].defaultInt = resolutions.Length - 1;
				
				Resolution currentRes = Screen.currentResolution;
				for(int i = 0; i < resolutions.Length; i++)
				{
					if(currentRes.width == resolutions[i].width && currentRes.height == resolutions[i].height)
					{
						optionSlidersInfo[optionTarget].slider.value = i;
						oldRes = resolutions[i];
					}
				}
			}
		}
	}
	
	#endregion
	
	#region Language
	
	/// <summary>
	/// Rebuilds the language labels in the order GetLanguages returns them and sets the slider to
	/// the current language's index. The language row is hidden while a BoltNetwork session is
	/// running.
	/// </summary>
	private void SetupLanguageOptions()
	{
		if(languageWrapper != null && languageTemplate != null)
		{
			int optionTarget = -1;
			// As with resolution, the last entry with the language id is used.
			for(int i = 0; i < optionSlidersInfo.Length; i++)
			{
				if(optionSlidersInfo[i].id == languageID)
				{
					optionTarget = i;
				}
			}
			
			if(optionTarget != -1)
			{
				if(optionSlidersInfo[optionTarget].options == null)
                {
                	optionSlidersInfo[optionTarget].options = new List<Text>();
                }
                
                if(optionSlidersInfo[optionTarget].options.Count > 0)
                {
                	foreach(Text option in optionSlidersInfo[optionTarget].options)
                    {
                    	DestroyObject(option.gameObject); 
                    }
                    
                    optionSlidersInfo[optionTarget].options.Clear();
                }
				
				languages = _api.local.GetLanguages();
				
				for(int i = 0; i < languages.Length; i++)
				{
					GameObject newOption = Instantiate (languageTemplate) as GameObject;
					newOption.transform.SetParent(languageWrapper);
					
					newOption.transform.localPosition = languageTemplate.transform.localPosition;
					newOption.transform.localEulerAngles = languageTemplate.transform.localEulerAngles;
					newOption.transform.localScale = languageTemplate.transform.localScale;
					
					Text newOptionText = newOption.GetComponent<Text>();
					newOptionText.text = languages[i];
					
					optionSlidersInfo[optionTarget].options.Add(newOptionText);
				}
				
				// If the current language is not in the list, the slider and oldLanguage keep
				// their previous values.
				string curLang = _api.local.GetCurrentLanguage();
				for(int i = 0; i < languages.Length; i++)
				{
					if(languages[i] == curLang)
					{
						optionSlidersInfo[optionTarget].slider.value = i;
						oldLanguage = i;
					}
				}
			}
		}
		
		if(languageSliderObject != null)
		{
			if(BoltNetwork.IsRunning)
			{
				languageSliderObject.SetActive(false);
			}
			else
			{
				languageSliderObject.SetActive(true);
			}
		}
	}
	
	#endregion
	
	#region Generic Slider Code
	
	/// <summary>
	/// Sets each slider's range. Discrete sliders take whole numbers from 0 to options count minus
	/// 1, so five labels give 0 to 4; the others use nonDiscreteRange.
	/// </summary>
	private void SliderInfoChecks()
	{
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			if(optionSlidersInfo[i].slider != null)
			{
				if(optionSlidersInfo[i].isDiscrete == true)
				{
					optionSlidersInfo[i].slider.wholeNumbers = true;
					optionSlidersInfo[i].slider.minValue = 0;
					optionSlidersInfo[i].slider.maxValue = optionSlidersInfo[i].options.Count - 1;
				}
				else
				{
					optionSlidersInfo[i].slider.wholeNumbers = false;
					optionSlidersInfo[i].slider.minValue = optionSlidersInfo[i].nonDiscreteRange.x;
					optionSlidersInfo[i].slider.maxValue = optionSlidersInfo[i].nonDiscreteRange.y;
				}
			}
		}
	}
	
	/// <summary>
	/// Loads each saved value into its slider. Discrete sliders show only the label at the current
	/// index and enable the arrows only where a step is still possible; entries with an empty PPID
	/// are skipped.
	/// </summary>
	private void SliderUpdateCheck()
	{
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			if(optionSlidersInfo[i].slider != null && optionSlidersInfo[i].PPID != string.Empty)
			{
				if(optionSlidersInfo[i].isDiscrete == true)
				{
					optionSlidersInfo[i].slider.value = PlayerPrefs.GetInt(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultInt);
					
					for(int j = 0; j < optionSlidersInfo[i].options.Count; j++)
					{
						optionSlidersInfo[i].options[j].color = Color.clear;
					}
					
					int curValue = (int)optionSlidersInfo[i].slider.value;
					if(curValue >= 0 && curValue < optionSlidersInfo[i].options.Count)
					{
						optionSlidersInfo[i].options[curValue].color = Color.white;
					}
					
					// At the minimum the left arrow is disabled, and at the maximum the right one;
					// a single-option slider has both disabled.
					if(curValue <= optionSlidersInfo[i].slider.minValue)
					{
						optionSlidersInfo[i].left.interactable = false;
					}
					else
					{
						optionSlidersInfo[i].left.interactable = true;
					}
					
					if(curValue >= optionSlidersInfo[i].slider.maxValue)
					{
						optionSlidersInfo[i].right.interactable = false;
					}
					else
					{
						optionSlidersInfo[i].right.interactable = true;
					}
				}
				else
				{
					optionSlidersInfo[i].slider.value = PlayerPrefs.GetFloat(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultFloat);
				}
			}
		}
	}

	/// <summary>
	/// Saves the slider named by target and refreshes its label and arrows the same way as
	/// SliderUpdateCheck, then plays a click. It does nothing while sliderInitalization is set.
	/// </summary>
	public void SliderValueUpdate(string target)
	{
		if(!sliderInitalization)
		{
			for(int i = 0; i < optionSlidersInfo.Length; i++)
			{
				if(optionSlidersInfo[i].id == target && optionSlidersInfo[i].slider != null && optionSlidersInfo[i].PPID != string.Empty)
				{
					if(optionSlidersInfo[i].isDiscrete == true)
					{
						int value = (int)optionSlidersInfo[i].slider.value;
						PlayerPrefs.SetInt(optionSlidersInfo[i].PPID, value);
						
						for(int j = 0; j < optionSlidersInfo[i].options.Count; j++)
						{
							optionSlidersInfo[i].options[j].color = Color.clear;
						}
						
						// Only the upper bound needs checking here: discrete sliders have a
						// minimum of 0 and whole-number values.
						if(value < optionSlidersInfo[i].options.Count)
						{
							optionSlidersInfo[i].options[value].color = Color.white;
						}
						
						if(value <= optionSlidersInfo[i].slider.minValue)
						{
							optionSlidersInfo[i].left.interactable = false;
						}
						else
						{
							optionSlidersInfo[i].left.interactable = true;
						}
						
						if(value >= optionSlidersInfo[i].slider.maxValue)
						{
							optionSlidersInfo[i].right.interactable = false;
						}
						else
						{
							optionSlidersInfo[i].right.interactable = true;
						}
					}
					else
					{
						PlayerPrefs.SetFloat(optionSlidersInfo[i].PPID, optionSlidersInfo[i].slider.value);
					}
					
					MenuPlaySound(MenuSoundType.CLICK);
				}
			}
		}
	}

	/// <summary>
	/// Steps the slider by one, which the Slider clamps to its maximum, then updates only the right
	/// arrow. Example: 3 with a maximum of 4 becomes 4, and the right arrow turns off.
	/// </summary>
	public void SliderIncrement(string target)
	{
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			if(optionSlidersInfo[i].id == target && optionSlidersInfo[i].slider != null)
			{
				optionSlidersInfo[i].slider.value++;
				
				if(optionSlidersInfo[i].right != null)
				{
					optionSlidersInfo[i].right.interactable = (optionSlidersInfo[i].slider.value < optionSlidersInfo[i].slider.maxValue);
				}
				
				SelectObject(optionSlidersInfo[i].slider);
			}
		}
	}
	
	/// <summary>
	/// The mirror of SliderIncrement: it clamps at the minimum and updates only the left arrow.
	/// </summary>
	public void SliderDecrement(string target)
	{
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			if(optionSlidersInfo[i].id == target && optionSlidersInfo[i].slider != null)
			{
				optionSlidersInfo[i].slider.value--;
				
				if(optionSlidersInfo[i].left != null)
				{
					optionSlidersInfo[i].left.interactable = (optionSlidersInfo[i].slider.value > optionSlidersInfo[i].slider.minValue);
				}
				
				SelectObject(optionSlidersInfo[i].slider);
			}
		}
	}
	
	#endregion
	
	#region Miscellaneous
	
	/// <summary>
	/// Only the custom-graphics section needs setting up here.
	/// </summary>
	public void SetupMiscellaneous()
	{
		CustomGraphicsCheck();
	}
	
	/// <summary>
	/// Applies the saved graphics choices. Vsync comes last, so the saved vsync pref overrides the
	/// vSyncCount a quality change brings with it.
	/// </summary>
	public void GraphicsSettingsChangeCheck()
	{
        BrightnessSettingsUpdate();
		GraphicsQualityUpdate();
		ShadowsQualityUpdate();
		VSyncSettingUpdate();
	}
	
	/// <summary>
	/// The brightness value itself is handled by the scares manager.
	/// </summary>
	public void BrightnessSettingsUpdate()
	{
		_api.scaresManager.SetBrightness();
	}
	
	/// <summary>
	/// Relies on the resolutions array built by SetupScreenResolutionOptions. The saved index is
	/// applied in fullscreen, and only when its size differs from oldRes.
	/// </summary>
	public void ResolutionUpdateCheck()
	{
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			if(optionSlidersInfo[i].id == resolutionID)
			{
				int value = PlayerPrefs.GetInt(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultInt);
				// After clamping, an index equal to the array length still fails the range check
				// below, so nothing is applied for it.
				value = Mathf.Clamp(value, 0, resolutions.Length);
				
				if(value >= 0 && value < resolutions.Length)
				{
					if(oldRes.width != resolutions[value].width || oldRes.height != resolutions[value].height)
					{
						oldRes = resolutions[value];
						
						Screen.SetResolution(resolutions[value].width, resolutions[value].height, true);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Applies the saved quality, captures the vsync slider, and applies the display-mode slider.
	/// These are found by id in one pass, and the vsync slider is updated after the loop, so the
	/// array order does not matter.
	/// </summary>
	public void GraphicsQualityUpdate()
	{
		Slider vsyncSlider = null;
		int vSyncValue = -1;
		
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			if(optionSlidersInfo[i].id == qualityID)
			{
				int value = PlayerPrefs.GetInt(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultInt);
                
				// A level change first writes the cached shadow and vsync values back, then
				// switches the level and caches that level's own values again, so
				// ShadowsQualityUpdate and the next change start from the new level.
				if(value != initialQuality)
				{
				    QualitySettings.shadows = curQualityShadows.quality;
                    QualitySettings.shadowResolution = curQualityShadows.resolution;
                    QualitySettings.shadowProjection = curQualityShadows.projections;
                    QualitySettings.shadowDistance = curQualityShadows.distance;
                    QualitySettings.shadowmaskMode = curQualityShadows.maskMode;
                    QualitySettings.shadowNearPlaneOffset = curQualityShadows.nearPlaneOffset;
                    QualitySettings.shadowCascades = curQualityShadows.cascade;
				    
				    QualitySettings.vSyncCount = vsyncSettings;
				    
					initialQuality = value;
					QualitySettings.SetQualityLevel(qualityTiers - value);
					
				    if(curQualityShadows == null)
	                {
	                    curQualityShadows = new ShadowsQualitySettings();
	                }

				    curQualityShadows.quality = QualitySettings.shadows;
	                curQualityShadows.resolution = QualitySettings.shadowResolution;
	                curQualityShadows.projections = QualitySettings.shadowProjection;
	                curQualityShadows.distance = QualitySettings.shadowDistance;
	                curQualityShadows.maskMode = QualitySettings.shadowmaskMode;
	                curQualityShadows.nearPlaneOffset = QualitySettings.shadowNearPlaneOffset;
	                curQualityShadows.cascade = QualitySettings.shadowCascades;

				    vsyncSettings = QualitySettings.vSyncCount;
					// Recorded so the vsync slider can show the vSyncCount of the new level after
					// the loop.
					vSyncValue = QualitySettings.vSyncCount;
					
				    ShadowsQualityUpdate();
				}
			}
			else if(optionSlidersInfo[i].id == vsyncID)
			{
				vsyncSlider = optionSlidersInfo[i].slider;
			}
			else if(optionSlidersInfo[i].id == "displaymode")
			{
                bool toScreen = true;
    			bool toBackground = false;

			    // Uses the slider's current value rather than the saved pref, with the same
			    // mapping as in Start: 0 fullscreen, 1 fullscreen running in background, 2
			    // windowed.
			    switch((int) optionSlidersInfo[i].slider.value)
                {
            		case 1:
            			toScreen = true;
                        toBackground = true;
            			break;
            	    case 2:
            			toScreen = false;
                        toBackground = false;
            			break;
            		case 0:
            		default:
            			toScreen = true;
                        toBackground = false;
                        break;
            	}

                if (!_api.gameManager.IsSinglePlayer)
                {
                    toBackground = true;
                }

                Application.runInBackground = toBackground;

			    bool lastScreenSetting = Screen.fullScreen;
			    Screen.fullScreen = toScreen;
			    
			    // When fullscreen changes, the current resolution is set again together with the
			    // new mode.
			    if(toScreen != lastScreenSetting)
                {
                    Resolution curRes = Screen.currentResolution;
                    Screen.SetResolution(curRes.width, curRes.height, toScreen);
                }
			}
		}
		
		// Only happens when the quality level actually changed in this call; vSyncValue stays -1
		// otherwise.
		if(vsyncSlider != null && vSyncValue != -1)
		{
			vsyncSlider.value = vSyncValue;
		}
	}
	
	/// <summary>
	/// With custom graphics off, the cached shadows of the current quality level are restored. With
	/// it on, the saved shadow choice selects the first preset whose shadowPreset value equals it;
	/// if none matches, the shadow settings are left unchanged.
	/// </summary>
	public void ShadowsQualityUpdate()
    {
        int customSetting = PlayerPrefs.GetInt(customGraphicsPPID, 0);
        if (customSetting == 0)//CUSTOM GRAPHICS MUST BE OFF
        {
            if (curQualityShadows != null)
            {
                QualitySettings.shadows = curQualityShadows.quality;
                QualitySettings.shadowResolution = curQualityShadows.resolution;
                QualitySettings.shadowProjection = curQualityShadows.projections;
                QualitySettings.shadowDistance = curQualityShadows.distance;
                QualitySettings.shadowmaskMode = curQualityShadows.maskMode;
                QualitySettings.shadowNearPlaneOffset = curQualityShadows.nearPlaneOffset;
                QualitySettings.shadowCascades = curQualityShadows.cascade;
            }
        }
        else
        {
            for (int i = 0; i < optionSlidersInfo.Length; i++)
            {
                if (optionSlidersInfo[i].id == shadowID)
                {
                    int target = PlayerPrefs.GetInt(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultInt);

                    for (int j = 0; j < shadowQualityPresets.Length; j++)
                    {
                        if ((int)shadowQualityPresets[j].shadowPreset == target)
                        {
                            QualitySettings.shadows = shadowQualityPresets[j].quality;
                            QualitySettings.shadowResolution = shadowQualityPresets[j].resolution;
                            QualitySettings.shadowProjection = shadowQualityPresets[j].projections;
                            QualitySettings.shadowDistance = shadowQualityPresets[j].distance;
                            QualitySettings.shadowmaskMode = shadowQualityPresets[j].maskMode;
                            QualitySettings.shadowNearPlaneOffset = shadowQualityPresets[j].nearPlaneOffset;
                            QualitySettings.shadowCascades = shadowQualityPresets[j].cascade;
                            break;
                        }
                    }
                    break;
                }
            }
        }
    }
	
	/// <summary>
	/// Writes the saved vsync value straight into QualitySettings.vSyncCount.
	/// </summary>
	public void VSyncSettingUpdate()
	{
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			if(optionSlidersInfo[i].id == vsyncID)
			{
				int value = PlayerPrefs.GetInt(optionSlidersInfo[i].PPID, optionSlidersInfo[i].defaultInt);
				QualitySettings.vSyncCount = value;
			}
		}
	}
	
	/// <summary>
	/// Saved volumes from 0 to 1 are mapped to mixer values from -80 to 0 by Lerp over the value
	/// raised to 0.3. Example: 0.5 gives about 0.812 and so about -15, 1 gives 0 and 0 gives -80.
	/// </summary>
	public void AudioSettingsChangeCheck()
	{
		float mixMaster = PlayerPrefs.GetFloat("MasterVolume", 1);
        float mixSFX = PlayerPrefs.GetFloat("SoundEffectsVolume", 1);
        float mixAmb = PlayerPrefs.GetFloat("AmbientEffectsVolume", 1);
        float mixMusic = PlayerPrefs.GetFloat("MusicVolume", 1);
        float mixVoice = PlayerPrefs.GetFloat("VoiceVolume", 1);

        _api.mixer.SetFloat("masterVol", Mathf.Lerp(-80f, 0f, Mathf.Pow(mixMaster, .3f)));
        _api.mixer.SetFloat("fxVol", Mathf.Lerp(-80f, 0f, Mathf.Pow(mixSFX, .3f)));
        _api.mixer.SetFloat("ambienceVol", Mathf.Lerp(-80f, 0f, Mathf.Pow(mixAmb, .3f)));
        _api.mixer.SetFloat("musicVol", Mathf.Lerp(-80f, 0f, Mathf.Pow(mixMusic, .3f)));
        _api.mixer.SetFloat("voiceVol", Mathf.Lerp(-80f, 0f, Mathf.Pow(mixVoice, .3f)));
	}
	
	/// <summary>
	/// Only moves the five audio sliders to their default floats. Nothing here writes PlayerPrefs
	/// or the mixer; AudioSettingsChangeCheck reads the saved values.
	/// </summary>
	public void ResetAudioSettings()
	{
		for(int i = 0; i < optionSlidersInfo.Length; i++)
		{
			switch(optionSlidersInfo[i].id)
			{
				case "master":
				case "sfx":
				case "ambient":
				case "voice":
				case "music":
					optionSlidersInfo[i].slider.value = optionSlidersInfo[i].defaultFloat;
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Mouse sensitivity is reset to its float default, and the other listed in-game sliders to
	/// their int defaults.
	/// </summary>
	public void ResetInGameSettings()
	{
		for (int i = 0; i < optionSlidersInfo.Length; i++)
		{
			switch (optionSlidersInfo[i].id)
			{
				case "mouse":
					optionSlidersInfo[i].slider.value = optionSlidersInfo[i].defaultFloat;
					break;
				case "smoothing":
				case "run":
				case "fps":
				case "tutorial":
				case "subtitle":
				case "subtitlesize":
                case "hud":
					optionSlidersInfo[i].slider.value = optionSlidersInfo[i].defaultInt;
					break;
				default:
					break;
			}
		}
	}
	
	/// <summary>
	/// An FPS pref of 1 shows the counter and an InvertY pref of 1 inverts the look axis; any other
	/// value turns them off. The language check runs last.
	/// </summary>
	public void InGameSettingsChangeCheck()
	{
        if(_api.debug != null)
        {
            _api.debug.SetFPSDisplay(PlayerPrefs.GetInt("FPS", 0) == 1);
        }
        
        _api.UI.hudControls.CheckAutoHUD();
		_api.playerActions.Rotate.InvertYAxis = (PlayerPrefs.GetInt("InvertY", 0) == 1);
		
		_api.subtitles.UpdateFontSize();
		LanguageChangeCheck();
	}
	
	/// <summary>
	/// Applies the language only when the slider index differs from oldLanguage. It then rebuilds
	/// the layouts of the listed open UI roots at once, so text in the new language is laid out
	/// without waiting for the next canvas update.
	/// </summary>
	private void LanguageChangeCheck()
    {
        for(int i = 0; i < optionSlidersInfo.Length; i++)
        {
        	if(optionSlidersInfo[i].id == languageID && optionSlidersInfo[i].slider.value != oldLanguage)
            {
                _api.local.SetCurrentLanguage(languages[(int)optionSlidersInfo[i].slider.value]);
                oldLanguage = (int) optionSlidersInfo[i].slider.value;

                if (_api.UI.pauseMenu != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_api.UI.pauseMenu.GetComponent<RectTransform>());
                }
                if (_api.UI.profiler != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_api.UI.profiler.GetComponent<RectTransform>());
                }
                if (_api.UI.movieEditor != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_api.UI.movieEditor.GetComponent<RectTransform>());
                }
                if(_api.UI.charSelectUI != null)
                {
                	LayoutRebuilder.ForceRebuildLayoutImmediate(_api.UI.charSelectUI.GetComponent<RectTransform>());
                }
                if(_api.UI.loadout != null)
                {
                	LayoutRebuilder.ForceRebuildLayoutImmediate(_api.UI.loadout.GetComponent<RectTransform>());
                }
            }
        }
	}
	
	/// <summary>
	/// Only the values 0 and 1 change the section's visibility. Shadows are reapplied only when the
	/// section exists.
	/// </summary>
	public void CustomGraphicsCheck()
	{
        if (customGraphicsSettingsSection != null)
        {
            int customSetting = PlayerPrefs.GetInt(customGraphicsPPID, 0);
            if(customSetting == 0)
            {
                customGraphicsSettingsSection.alpha = 0;
                customGraphicsSettingsSection.interactable = false;
                customGraphicsSettingsSection.blocksRaycasts = false;
            }
            else if(customSetting == 1)
            {
                customGraphicsSettingsSection.alpha = 1;
                customGraphicsSettingsSection.interactable = true;
                customGraphicsSettingsSection.blocksRaycasts = true;
            }

            ShadowsQualityUpdate();
        }
	}
	
	/// <summary>
	/// Copies the brightness entry's range and default float onto an outside slider; nothing
	/// happens if no entry has the brightness id.
	/// </summary>
	public void SetupFirstTimeBrightnessSliderValue(Slider target)
    {
        for(int i = 0; i < optionSlidersInfo.Length; i++)
        {
        	if(optionSlidersInfo[i].id == brightnessID)
            {
            	target.minValue = optionSlidersInfo[i].nonDiscreteRange.x;
            	target.maxValue = optionSlidersInfo[i].nonDiscreteRange.y;
            	target.value = optionSlidersInfo[i].defaultFloat;
            	
            	break;
            }
        }
    }
    
    /// <summary>
    /// Safe to call when no brightness camera is assigned; it just returns.
    /// </summary>
    public void TurnBrightnessCamera(bool toOn)
    {
    	if(brightnessCamera != null)
    	{
    		brightnessCamera.SetActive(toOn);
    	}
    }
	
	#endregion
}

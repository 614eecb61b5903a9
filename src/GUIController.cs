/*
 * Acts as a persistent UI hub that registers itself as the API's UI, finds its child menu and HUD
 * controllers, and runs eyelid-based screen transitions in response to API and player events. Each
 * menu, loading or logo transition is a coroutine that closes or fades the eyelids, swaps the
 * visible UI and game state, then opens them again, with the shared inTransition flag guarding
 * overlap. It also turns input bindings into TextMeshPro sprite tags for inline button prompts. It
 * holds the inspector data tables and sorts the id-keyed ones, plus small serializable records
 * that lazily load sprites from Resources.
 */
using InControl;
using System.Collections;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using Dollhouse.LoadoutMenu;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class GUIController : MonoBehaviour {
	private DollhouseAPI _api;

	[HideInInspector]
	public MenuGUIController mainMenu;
	[HideInInspector]
	public HUDController hudControls;
	[HideInInspector]
	public GUIControllerV2 hudDisplay;
	[HideInInspector]
	public PauseMenuController pauseMenu;
	[HideInInspector]
	public ProfilerUIController profiler;
	[HideInInspector]
	public MovieEditorControllerV2 movieEditor;
	[HideInInspector]
	public LoadoutMenuController loadout;
	[HideInInspector]
	public EyelidsController eyelidsController;
	[HideInInspector]
	public CreditController credits;
	[HideInInspector]
	public LoadingScreenController loadingScreen;
	[HideInInspector]
	public MultiplayerMenuController mpMenu;
	[HideInInspector]
	public MPResultsUIControllerV2 mpScoreboard;
	[HideInInspector]
	public TutorialPopupController tutorialPop;
	[HideInInspector]
	public OptionController options;
	[HideInInspector]
	public DeathCanvasController deathUI;
	[HideInInspector]
	public PhotoModeController photo;
	public CharacterSelectController charSelectUI;
    public CinematicsBarController _bars;
    public CinematicsBarController bars {
        get {
            return _bars;
        }
    }
	
	[SerializeField]
	private Camera _uiTargetCam;
	public Camera uiTargetCam {
		get {
			return _uiTargetCam;
		}
	}
	
	/// <summary>
	/// Set while any eyelid transition coroutine runs; menu open and close requests that arrive
	/// while it is set are dropped, not queued.
	/// </summary>
	private bool inTransition;

	[Serializable]
	public class ControllerIconMapping {
		public InputControlType control;
		public string icon;
		public InputDeviceStyle type;
	}

	[Serializable]
	public class KeyboardIconMapping {
		public InControl.Key key;
		public string icon;
	}

	[Serializable]
	public class MouseIconMapping {
        public InControl.Mouse mouse;
		public string icon;
	}

	/// <summary>
	/// Icon tables searched linearly by GetControllerMapping; the first matching entry wins, so
	/// duplicates after it are never used.
	/// </summary>
	[Header("Controller Mapping Variable")]

	public ControllerIconMapping[] controllerMapping;
	public KeyboardIconMapping[] keyboardMapping;
	public MouseIconMapping[]	 mouseMapping;

	/// <summary>
	/// Fallback sprite name returned whenever a binding has no entry in the tables above.
	/// </summary>
	public string		defaultIcon;
			
	[Header("UI Data Variables")]
	public GUIControllerV2.ObjectiveData[] objectiveDisplays;
	public string[] generalTipsLocal;
	public SubtitleController.AudioEffectDataGroup clipRecordingData;
	public MapThemeLocalization[] mapNames;
	public HintMessagePair[] hintMessages;
	public TutorialInteractionMessages[] interactMessages;
	public TranslationStringPair[] costumeTypeLocalID;
	public TransitionString[] transitionStrings;
	public CutPositionString[] cutPosStrings;
	public MPHintData[] mpHintDatas;
	public InteractiveInfo[] interactiveInfoData;
	public string[] hudLeftMessages;
	public Sprite[] levelDecorationSprites;

	/// <summary>
	/// Child lookups pass true so controllers on inactive objects are found too; a missing eyelids
	/// or pause controller throws here, since both are used at once.
	/// </summary>
	private void Awake () {
		_api = Singleton<DollhouseAPI>.Instance;
		_api.UI = this;

		_api.GameLogoEaseIn	+= GameLogoEaseIn;
		_api.GameLogoEaseOut	+= GameLogoEaseOut;
		_api.GameLoadEndEvent 	+= MainMenuEaseIn;
		_api.LevelLoadStartEvent += OnLoadingScreenIn;
		_api.LevelFadeIn		+= OnLoadingScreenOut;
		_api.MapgenUpdateEvent	+= OnMapgenMessageUpdate;
		// LevelFadeIn has two handlers, so the loading-screen fade-out and the in-game setup start
		// together when a level fades in.
		_api.LevelFadeIn		+= SetupOnLevelLoaded;
		_api.LevelUnloadProcessEvent	+= ResetOnLevelExit;

		mainMenu		= GetComponentInChildren<MenuGUIController>(true);
		hudControls		= GetComponentInChildren<HUDController>(true);
		hudDisplay		= GetComponentInChildren<GUIControllerV2>(true);
		eyelidsController	= GetComponentInChildren<EyelidsController>(true);
		// Activates the eyelids' parent, as every transition below drives the eyelids.
		eyelidsController.transform.parent.gameObject.SetActive(true);
		_bars			= GetComponentInChildren<CinematicsBarController>(true);
		credits			= GetComponentInChildren<CreditController>(true);

		pauseMenu		= GetComponentInChildren<PauseMenuController>(true);
		pauseMenu.Initialize();
		loadout			= GetComponentInChildren<LoadoutMenuController>(true);
		profiler		= GetComponentInChildren<ProfilerUIController>(true);
		movieEditor		= GetComponentInChildren<MovieEditorControllerV2>(true);
		mpScoreboard		= GetComponentInChildren<MPResultsUIControllerV2>(true);

		transform.position		= Vector3.zero;

		// needed to starting scene event is received
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy () {
		_api.LevelLoadStartEvent -= OnLoadingScreenIn;
		_api.LevelFadeIn		-= OnLoadingScreenOut;
		_api.MapgenUpdateEvent	-= OnMapgenMessageUpdate;
		_api.LevelFadeIn		-= SetupOnLevelLoaded;
		_api.LevelUnloadProcessEvent	-= ResetOnLevelExit;
	}

	/// <summary>
	/// Subscribes to the local player's menu events on every level fade-in; ResetOnLevelExit must
	/// run on unload to remove them, or the next level adds a second pair and each menu request
	/// starts two coroutines.
	/// </summary>
	private void SetupOnLevelLoaded () {
		_api.localPlayer.StartInGameMenu	+= EnableInGameMenu;
		_api.localPlayer.StopInGameMenu	+= DisableInGameMenu;
		_api.gameState	= GameState.InGame;

		if (_api.isTesting) {
			Debug.Log("Transition out from Loading Screens into Game");
		}
    }

    private void ResetOnLevelExit () {
        _api.localPlayer.StartInGameMenu    -= EnableInGameMenu;
        _api.localPlayer.StopInGameMenu     -= DisableInGameMenu;
    }

	/// <summary>
	/// Fades the eyelids in, waits until they report done and one physics step passes, then opens
	/// them, so the two eyelid animations never overlap.
	/// </summary>
	private IEnumerator _EyeLidEaseIn () {
		inTransition	= true;
		eyelidsController.FadeInEyelids(0.25f);

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForFixedUpdate();

		eyelidsController.OpenEyelids(0.15f);

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		inTransition	= false;
	}

	/// <summary>
	/// Mirror of _EyeLidEaseIn: closes, waits, then fades the eyelids out.
	/// </summary>
	private IEnumerator _EyeLidEasOut () {
		inTransition	= true;
		eyelidsController.CloseEyelids(0.15f);

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForFixedUpdate();
		
		eyelidsController.FadeOutEyelids(0.25f);
		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		inTransition	= false;
	}

	private void GameLogoEaseIn () {
		StartCoroutine(_GameLogoEaseIn());
	}

	private IEnumerator _GameLogoEaseIn () {
		yield return StartCoroutine(_EyeLidEaseIn());
	}

	private void GameLogoEaseOut () {
		StartCoroutine(_GameLogoEaseOut());
	}

	private IEnumerator _GameLogoEaseOut () {
		yield return StartCoroutine(_EyeLidEasOut());
	}

	private void MainMenuEaseIn () {
		StartCoroutine(_MainMenuEaseIn());
	}

	private IEnumerator _MainMenuEaseIn () {
		yield return StartCoroutine(_EyeLidEaseIn());
	}

	private void EnableInGameMenu (GameState type) {
		StartCoroutine(_OnInGameMenuIn(type));
	}

	/// <summary>
	/// Pauses the game, covers the screen (a fade if the player is swapped, a close otherwise),
	/// hides the HUD, shows the requested menu and records it in gameState, then uncovers the
	/// screen.
	/// </summary>
	private IEnumerator _OnInGameMenuIn (GameState type) {
		if (inTransition) {
			yield break;
		}

		_api.localPlayer.GamePause.Invoke();

		inTransition	= true;

		if (_api.localPlayer.swapped) {
			eyelidsController.FadeInEyelids(0.25f);
		}
		else {
			eyelidsController.CloseEyelids(0.15f);
		}

		// A fixed 0.25 s wait comes before polling InTransition.
		yield return new WaitForSeconds(0.25f);

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		// Runs whatever the request type, so even TutorialPopup, which shows nothing here, gets a
		// full cover and uncover cycle with the HUD off.
		hudControls.TurnOffHUD(false);
				
		bool turnOffPS4Notification = false;

		switch (type) {
		case GameState.PauseMenu:
				pauseMenu.ShowPauseMenu();
				_api.gameState	= GameState.PauseMenu;
				break;
		case GameState.LoadoutMenu:
				loadout.ShowMenu(false);
				_api.gameState	= GameState.LoadoutMenu;
				break;
		case GameState.Profiler:
				profiler.ShowProfiler();
				_api.gameState	= GameState.Profiler;
				break;
		case GameState.MovieEditor:
				movieEditor.ShowMovieEditor();
				_api.gameState	= GameState.MovieEditor;
				break;
		// The scoreboard can arrive while the pause menu (and its options) or photo mode is open,
		// so those are hidden first using the state stored before it is replaced.
		case GameState.InScoreboard:
				if (_api.gameState == GameState.PauseMenu) {
					pauseMenu.HidePauseMenu();
					if (options.gameObject.activeInHierarchy) {
						options.HideOptions();
					}
				} else if (_api.gameState == GameState.PhotoMode) {
					photo.HidePhotoMode();
				}
				
				mpScoreboard.ShowResultsScreen();
				_api.gameState	= GameState.InScoreboard;
				turnOffPS4Notification = true;
				break;
		case GameState.TutorialPopup:
				break;
		case GameState.DeathUI:
				_api.gameState	= GameState.DeathUI;
				deathUI.ShowDeathCanvas();
				break;
		case GameState.PhotoMode:
				_api.gameState	= GameState.PhotoMode;
				photo.ShowPhotoMode();
				break;
		}

		eyelidsController.FadeOutEyelids(0.25f);
		yield return new WaitForSeconds(0.25f);

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		// Reads the state set in the switch to log when the results screen has finished appearing.
		if (_api.gameState == GameState.InScoreboard) {
			_api.debug.Log("Completed Transitioning into the Results Screen", null);
		}

		inTransition	= false;
	}

	private void DisableInGameMenu (GameState type) {
		StartCoroutine(_OnInGameMenuOut(type));
	}

	/// <summary>
	/// Clears held player input, covers the screen, hides the menu named by type, then restores the
	/// HUD, uncovers the screen, sets InGame and unpauses.
	/// </summary>
	private IEnumerator _OnInGameMenuOut (GameState type) {
		if (inTransition) {
			yield break;
		}

		if (_api.localPlayerEntity != null) {
			_api.localPlayerEntity.GetComponent<PlayerController>().ResetControllerInput();
		}

		inTransition	= true;
		eyelidsController.FadeInEyelids(0.25f);

		yield return new WaitForEndOfFrame();

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		switch (type) {
		case GameState.PauseMenu:
			pauseMenu.HidePauseMenu();
			break;
		case GameState.LoadoutMenu:
			loadout.HideMenu();
			break;
		// On levels below 15, leaving the profiler ends the level: OnWinLevel is called and the
		// coroutine exits before the HUD, gameState and unpause steps below run.
		case GameState.Profiler:
			profiler.HideProfiler();
			if (_api.progressData.curLevel < 15) {
				_api.gameManager.OnWinLevel();
				inTransition	= false;
				yield break;
			}
			break;
		case GameState.ProfilerBack:
			profiler.HideProfiler();
			break;
		// Always ends the level the same way; the Back variants only hide the UI and go on to
		// resume play.
		case GameState.MovieEditor:
			movieEditor.HideMovieEditor();
			_api.gameManager.OnWinLevel();
			inTransition	= false;
			yield break;
		case GameState.MovieEditorBack:
			movieEditor.HideMovieEditor();
			inTransition	= false;
			break;
		case GameState.InScoreboard:
			mpScoreboard.HideResultsScreen();
			break;
		case GameState.TutorialPopup:
			break;
		case GameState.DeathUI:
				deathUI.HideDeathCanvas();
				break;
		case GameState.PhotoMode:
				photo.HidePhotoMode();
				break;
		}

		hudControls.hudEnable = true;
		hudControls.TurnOnHUD(false);

		if (_api.localPlayer.swapped) {
			eyelidsController.FadeOutEyelids(0.25f);
		}
		else {
			eyelidsController.OpenEyelids(0.15f);
		}

		yield return new WaitForEndOfFrame();

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		_api.gameState	= GameState.InGame;
		_api.localPlayer.GameUnpause.Invoke();

		inTransition	= false;
	}

	public void OnLoadingScreenIn () {
		StartCoroutine(_OnLoadingScreenIn());
	}

	/// <summary>
	/// Locks and closes the screen, waits 0.5 s, shows the loading screen behind the eyelids, then
	/// fades them out so the loading screen is visible.
	/// </summary>
	private IEnumerator _OnLoadingScreenIn () {
		inTransition = true;

		_api.UI.loadingScreen.SetupLoadingScreenLock();

		eyelidsController.CloseEyelids(0.15f);

		yield return new WaitForSeconds(0.5f);

        _api.UI.loadingScreen.ShowLoadingScreen(false, false, false);

        eyelidsController.FadeOutEyelids(0.25f);
		yield return new WaitForEndOfFrame();

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		inTransition = false;
	}

	public void OnLoadingScreenOut () {
		StartCoroutine(_OnLoadingScreenOut());
	}

	/// <summary>
	/// Covers the loading screen, hides it once 0.5 s of Time.time has passed, enables the player
	/// camera, then reveals the level with an opening chosen by mode and level.
	/// </summary>
	private IEnumerator _OnLoadingScreenOut () {
		inTransition = true;

		eyelidsController.FadeInEyelids(0.25f);

		// Time.time is scaled game time, so this wait stretches if the time scale is lowered.
		float lastTime	= Time.time;
		while (Time.time - lastTime < 0.5f) {
			yield return new WaitForEndOfFrame();
		}

		_api.UI.loadingScreen.HideLoadingScreen();

		if (_api.localPlayer.playerCam != null) {
			_api.localPlayer.playerCam.gameObject.SetActive(true);
		}

		yield return new WaitForEndOfFrame();

		while (eyelidsController.InTransition) {
			yield return new WaitForEndOfFrame();
		}

		// Single player: level 0 opens slowly over 3 s, a cutscene or level 15 over 1 s, and any
		// other level in 0.15 s; multiplayer fades out instead.
		if (_api.gameManager.IsSinglePlayer) {
			if (_api.progressData.curLevel == 0) {
				eyelidsController.OpenEyelidsSlow(3f);
			} else if (_api.gameManager.inCutscene || _api.progressData.curLevel == 15) {
				eyelidsController.OpenEyelids(1f);
			} else {
				eyelidsController.OpenEyelids(0.15f);
			}
		}
		else {
			eyelidsController.FadeOutEyelids(0.25f);
		}

		inTransition = false;
	}

	private void OnMapgenMessageUpdate (string message) {
	}

	/// <summary>
	/// Makes the element under the pointer the EventSystem selection, so hover and controller
	/// navigation share one highlight; data must be a PointerEventData or the cast throws.
	/// </summary>
	public void OnUIPointerEnter(BaseEventData data) {
		PointerEventData pointerData	= (PointerEventData)data;
		GameObject target	= pointerData.pointerCurrentRaycast.gameObject;
		EventSystem.current.SetSelectedGameObject(target);
	}

	/// <summary>
	/// Looks up localID and uses it as a format string with the icon tag as {0}; if the lookup
	/// gives null or empty, localID itself becomes the format. Example: "Press {0} to jump" yields
	/// the text with {0} replaced by the sprite tag for the action's first fitting binding.
	/// </summary>
	public string GetControllerInline (string localID, PlayerAction action) {
		string returnString = GetControllerString(action);

		string curLocString = _api.local.GetStringValue(localID, String.Empty);
		if (curLocString == null || curLocString == String.Empty) {
			curLocString = localID;
		}

		curLocString = string.Format(curLocString, returnString);

		return curLocString;
	}

	/// <summary>
	/// Picks the device family from InputManager.ActiveDevice: a device named "None" means keyboard
	/// and mouse, so only key or mouse bindings are considered; otherwise only device bindings.
	/// Returns an empty string if the action is null or has no binding of that family.
	/// </summary>
	public string GetControllerString (PlayerAction action) {
		string icon = string.Empty;
		bool isController = false;

		if (InputManager.ActiveDevice.Name == "None") {
			isController = false;
		}
		else {
			isController = true;
		}

		// Pull from action
		if (action != null && action.Bindings != null) {
			for (int i = 0; i < action.Bindings.Count; i++) {
				if (isController && action.Bindings[i].BindingSourceType == BindingSourceType.DeviceBindingSource ||
				    !isController && (action.Bindings[i].BindingSourceType == BindingSourceType.KeyBindingSource || 
				                  action.Bindings[i].BindingSourceType == BindingSourceType.MouseBindingSource)) {
					string data		= GetControllerMapping(action.Bindings[i]);
                    // Wraps the icon name in a TextMeshPro sprite tag at normal size; only the
                    // first fitting binding is used.
                    icon      = "<size=100%><sprite=\"" + data + "\" index=0></size>";
                    break;
				}
			}
		}

		return icon;
    }

	/// <summary>
	/// Resolves a binding to an icon name by searching the table for its source type, falling back
	/// to defaultIcon when nothing matches.
	/// </summary>
	private string GetControllerMapping (BindingSource input) {
		string icon	= string.Empty;

		if (input.BindingSourceType == BindingSourceType.DeviceBindingSource) {
			DeviceBindingSource devInput		= (DeviceBindingSource)input;
			InputDeviceStyle controllerStyle	= devInput.DeviceStyle;

			// Styles other than the four listed use the Xbox360 entries, so a device of an
			// unlisted style shows Xbox icons.
			switch (controllerStyle) {
			case InputDeviceStyle.Xbox360:
			case InputDeviceStyle.XboxOne:
			case InputDeviceStyle.PlayStation4:
			case InputDeviceStyle.Steam:
				break;
			default:
				controllerStyle	= InputDeviceStyle.Xbox360;
				break;
			}
			for (int i = 0; i < controllerMapping.Length; i++) {
				if (controllerMapping[i].control == devInput.Control && controllerMapping[i].type == controllerStyle) {
					icon	= controllerMapping[i].icon;
					break;
				}
			}
		}
		else if (input.BindingSourceType == BindingSourceType.KeyBindingSource) {
			KeyBindingSource keyInput	= (KeyBindingSource)input;
			for (int i = 0; i < keyboardMapping.Length; i++) {
				// Only the first key of the binding's key combination is compared, so a Shift+A
				// binding shows the Shift icon alone.
				if (keyboardMapping[i].key == keyInput.Control.GetInclude(0)) {
					icon = keyboardMapping[i].icon;
					break;
				}
			}
		}
		else if (input.BindingSourceType == BindingSourceType.MouseBindingSource) {
			MouseBindingSource mouseInput	= (MouseBindingSource)input;
			for (int i = 0; i < mouseMapping.Length; i++) {
				if (mouseMapping[i].mouse == mouseInput.Control) {
					icon = mouseMapping[i].icon;
					break;
				}
			}
		}

		if (icon == string.Empty) {
			icon = defaultIcon;
		}

		return icon;
	}

	/*
	 *	Due to multiple linear arrays, the single location is utilized to sort everything.
	 */
	public void SortUIData () {
		Array.Sort(objectiveDisplays, delegate(GUIControllerV2.ObjectiveData x, GUIControllerV2.ObjectiveData y) { return string.Compare(x.id, y.id); });
		Array.Sort(hintMessages, delegate(HintMessagePair x, HintMessagePair y) { return string.Compare(x.id, y.id); });
		Array.Sort(interactMessages, delegate(TutorialInteractionMessages x, TutorialInteractionMessages y) { return string.Compare(x.id, y.id); });
		Array.Sort(mpHintDatas, delegate(MPHintData x, MPHintData y) { return string.Compare(x.id, y.id); });
		Array.Sort(interactiveInfoData, delegate(InteractiveInfo x, InteractiveInfo y) { return string.Compare(x.id, y.id); });
		clipRecordingData.SortAudioEffectInfos();
    }

}

[Serializable]
public class MapThemeLocalization {
	public MapThemeType theme;
	public LocalizationStringPair[] values;

	/// <summary>
	/// Reseeds Unity's global random generator with seed, so one seed always picks the same entry,
	/// and later UnityEngine.Random calls anywhere continue from this seed. An empty values array
	/// yields a new default pair instead of throwing.
	/// </summary>
	public LocalizationStringPair GetRandomLocalStringPair (int seed) {
		UnityEngine.Random.InitState(seed);
		if (values.Length > 0) {
			return values[UnityEngine.Random.Range(0, values.Length)];
		} else {
			return new LocalizationStringPair();
		}
	}
}

[Serializable]
public class HintMessagePair {
	public string id;
	public string localID;
	public string action;
}

[Serializable]
public class TutorialInteractionMessages {
	public string id;
	public string localID;
	public string localID2;
	public string action;
	[HideInInspector]
	public bool firstDisplay;
}
[Serializable]
public class MPHintData {
	public string id;
	public string titleLocalID;
	public string bodyLocalID;

	[SerializeField]
	private string iconPath;

	/// <summary>
	/// Cache for icon; filled from Resources on first access while iconPath is non-null.
	/// </summary>
	private Sprite _icon;
	public Sprite icon {
		get {
			if (_icon == null && iconPath != null) {
				_icon = Resources.Load<Sprite>(iconPath);
			}
			return _icon;
		}
	}

	public bool shown;

	/// <summary>
	/// Unloads the loaded icon and clears the cache, so the next icon access loads it again.
	/// </summary>
	public void Cleanup() {
		if (_icon != null) {
			Resources.UnloadAsset(_icon);
			_icon = null;
		}
	}
}

[Serializable]
public class InteractiveInfo {
	public string id;
	public string titleLocalID;
	public string bodyLocalID;
	public string disclaimerLocalID;
	public Sprite interactiveSprite;
}

[Serializable]
public class SpriteItem {
	public string id = string.Empty;
	public string path = string.Empty;

	/// <summary>
	/// Loaded from Resources on first access when path is non-empty, or set directly through
	/// SetSprite.
	/// </summary>
	private Sprite _sprite;
	public Sprite sprite {
		get {
			if (_sprite == null && path != null && path != string.Empty) {
				_sprite = Resources.Load<Sprite>(path);
			}
			return _sprite;
		}
	}

	/// <summary>
	/// Replaces the cached sprite; the path is not consulted while a sprite is held.
	/// </summary>
	public void SetSprite(Sprite input) {
		_sprite = input;
	}

	/// <summary>
	/// Destroys the held sprite and clears the cache; a later sprite access reloads from path, or
	/// returns null if path is empty.
	/// </summary>
	public void Cleanup () {
		if (_sprite != null) {
			UnityEngine.Object.Destroy(_sprite);
			_sprite		= null;
		}
	}
}

/*
 * Holds a scene-wide singleton that gathers references to the game's controllers, save and
 * progress data, audio mixer, feature switches and event delegates, so other scripts reach them
 * through DollhouseAPI.Instance. Controllers fill in their own fields, as the debug display does
 * with debug in Awake, and several getters return fallbacks while those fields are still null.
 * Start loads the save wrapper, flags a corrupt save for the main menu, sets up the vinyl player
 * and then waits for the asset bundle manifest to load. Smaller serializable classes beside it
 * hold tuning values, feature switches, per-player state and input-name-to-label lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using InControl;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UdpKit;

using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.Multiplayer;
using Dollhouse.AI;
using Dollhouse.PlayerController;

/// <summary>
/// This file contains all the uniyt script references that need to be exposed to EI for modding purposes.
/// </summary>
public class DollhouseAPI : Singleton<DollhouseAPI>
{
    /// <summary>
    /// Shown by the debug display as "v." followed by this string.
    /// </summary>
    public string version;
    /// <summary>
    /// enableGlobalPausing compares this against CAMPAIGN.
    /// </summary>
    public GameModeType curGameMode;

    [HideInInspector]
    public GameRendererController gameRenderer;
    [HideInInspector]
    public CharacterDataContainer charactersData;
    [HideInInspector]
    public ProfilerDividerScript cluesChopper;
    [HideInInspector]
    public DollhousePlayerActions playerActions;

    // Game Managers
    [HideInInspector]
    public GameController gameManager;
    [HideInInspector]
    public MultiplayerManager multiplayer;
    [HideInInspector]
    public StatisticsManager statsManager;

    // Level Managers and Associated Scripts
    [HideInInspector]
    public MapGenerator mapgen;
    [HideInInspector]
    public DoorsManager doorsManager;

    [HideInInspector]
    public PickupPlacementController pickups;
    [HideInInspector]
    public WallFixturePlacementController wallAttachments;
    [HideInInspector]
    public MemoryBlockController wallBlocks;

    [HideInInspector]
    public GUIController UI;
    [HideInInspector]
    public LocalizationAPI local;
    [HideInInspector]
    public SubtitleController subtitles;
    [HideInInspector]
    public RenderingOptimizationController optimizer;
    
    [HideInInspector]
    public MonsterSwarmController swarmManager;
    [HideInInspector]
    public StageController scaresManager;
    [HideInInspector]
    public CornerScaresController cornerScares;

    // Player Information and Progress
    [HideInInspector]
    public InteractionController interactionController;
    [HideInInspector]
    public UpgradeMenuController upgradeData;
    
    [HideInInspector]
    public CountDownController countDownTimer;

    [HideInInspector]
    public List<LevelSettings> levelSettings;

    // Record Manager and Associated Scripts
    [HideInInspector]
    public RecordingEffect recordingsManager;
    [HideInInspector]
    public RecordingStationManager stationsManager;
    [HideInInspector]
    public MovieManager videoClipsManager;

    // Tutorial Manager and Associated Scripts
    [HideInInspector]
    public TutorialController tutorialManager;

    // Misc Scripts
    [HideInInspector]
    public AmbientMusicController ambientMusic;
    [HideInInspector]
    public GeneralSFXController sfx;
    [HideInInspector]
    public DollhouseDebugDisplay debug;
    [HideInInspector]
    public VinylController vinylPlayer;

    /// <summary>
    /// Written through gameState, so the renderer is told about every change.
    /// </summary>
    private GameState _gameState;
    /// <summary>
    /// Starts as an empty wrapper and is replaced by the loaded save in Start.
    /// </summary>
    private SaveWrapper _saveWrapper = new SaveWrapper();

    // Game result
    [HideInInspector]
    public ReviewController reviewer;
    [HideInInspector]
    public AugmentEnabler augments;
    [HideInInspector]
    public AbilityEnabler abilities;

    [HideInInspector]
    public PuzzleSoundController puzzleSound;

    /// <summary>
    /// Must be set before levelProgress is read, because that getter dereferences it.
    /// </summary>
    private PlayerProgress _progressData;

    // Game
    public Action GameLoadStartEvent;
    public Action GameLoadEndEvent;
    public Action GameLogoEaseIn;
    public Action GameLogoEaseOut;

    // Level
    public Action LevelLoadStartEvent;
    public Action LevelLoadProcessEvent;
    public Action LevelLoadEndEvent;

    public Action LevelFadeIn;
    public Action LevelEnterEvent;
    public Action<DeathType> LevelKilledEvent;
    public Action LevelQuitEvent;
    public Action LevelExitEvent;

    public Action LevelUnloadStartEvent;
    public Action LevelUnloadProcessEvent;
    public Action LevelUnloadEndEvent;


    // Map Gen
    public Action MapgenStartEvent;
    public Action MapgenEndEvent;

    /// <summary>
    /// Carries a string payload, unlike the other map generation events.
    /// </summary>
    public Action <string> MapgenUpdateEvent;

    // Player
    public Action FootstepEvent;
    public Action BurnRecording;

    // GamePause
    public Action GamePause;
    public Action GameUnpause;

    // Controls changed event
    public Action ControlsUpdate;

    /// <summary>
    /// Data serialized under the name "mixer" still loads into this field.
    /// </summary>
    [SerializeField] [FormerlySerializedAs("mixer")] private AudioMixer _mixer;

    public SoundClipManager soundClips;

    [SerializeField] private FeatureSet _features;
	[SerializeField] private EnhancementSettings _enhancementSettings;

    // Multiplayer, Player, Progress
    private BoltEntity _localPlayerEntity;
    /// <summary>
    /// Created at construction and never reassigned, so localPlayer never returns null.
    /// </summary>
    private PlayerAPI _localPlayer = new PlayerAPI();

    // exposed options key bindings
    public OptionControlDisplayController optionsBindings;
    

    /// <summary>
    /// The value is stored before GameStateCheck runs, so the renderer sees the new state; nothing
    /// is notified until a renderer has registered.
    /// </summary>
    public GameState gameState
    {
        get
        {
            return _gameState;
        }
        set
        {
            _gameState = value;
            if (gameRenderer != null)
            {
                gameRenderer.GameStateCheck();
            }
        }
    }

    public SaveWrapper saveWrapper
    {
        get { return _saveWrapper; }
    }

    public PlayerProgress progressData
    {
        get
        {
            return _progressData;
        }
        set
        {
            _progressData = value;
        }
    }

    /// <summary>
    /// Throws a NullReferenceException while progressData is still null.
    /// </summary>
    [HideInInspector]
    public LevelProgresData levelProgress
    {
        get { return _progressData.curLevelProgress; }
    }

    public AudioMixer mixer
    {
        get { return _mixer; }
    }

    public FeatureSet features
    {
        get { return _features; }
    }

    public EnhancementSettings enhacementSettings
    {
        get { return _enhancementSettings; }
    }

    public PlayerAPI localPlayer
    {
        get { return _localPlayer; }
    }

    public BoltEntity localPlayerEntity
    {
        get
        {
            return _localPlayerEntity;
        }
        set
        {
            _localPlayerEntity = value;
        }
    }

    public bool isTesting
    {
        get
        {
            // Unlike the level getters below, this reads gameManager directly, so a game manager
            // must already be registered.
            return gameManager.t_debug.isTesting;
        }
    }

    public bool levelLoaded
    {
        // Reports false until a game manager has registered, then forwards its flag; the next two
        // getters follow the same pattern.
        get
        {
            if (gameManager == null)
            {
                return false;
            }

            return gameManager.levelLoaded;
        }
    }

    public bool levelStarted
    {
        get
        {
            if (gameManager == null)
            {
                return false;
            }

            return gameManager.levelEntered;
        }
    }

    public bool exitedLevel
    {
        get
        {
            if (gameManager == null)
            {
                return false;
            }

            return gameManager.levelExited;
        }
    }

    public bool inSafeRoom
    {
        get
        {
            // Reports true when no ambient music controller is registered.
            if (ambientMusic == null)
            {
                return true;
            }

            return ambientMusic.isInSafeRoom;
        }
    }

    public bool enableGlobalPausing
    {
        get
        {
            // Global pausing applies only in campaign mode.
            return curGameMode == GameModeType.CAMPAIGN;
        }
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine; yielding Initialize makes it wait until the
    /// manifest request finishes.
    /// </summary>
    IEnumerator Start()
    {
        // The empty handler lets FootstepEvent be invoked without a null check even when nothing
        // else subscribes.
        FootstepEvent += ()=>{};
        
        //Setting the fps limit
        Application.targetFrameRate = 120;
        bool corrupted = false;
        // corrupted is filled through the out parameter; the loaded wrapper replaces the empty one
        // from field initialization.
        _saveWrapper = ProgressDataManager.LoadPlayerProgressData (out corrupted);

        // Needs UI and UI.mainMenu to be registered by this point whenever the save reports
        // corruption.
        if(corrupted)
        {
            // if the save was corrupted show the warning message
            UI.mainMenu.corruptMessageStartup = true;
        }

        if (vinylPlayer != null)
        {
            vinylPlayer.SetupVinyl();
        }

        yield return Initialize();
    }

    void InitializeSourceURL()
    {
        // Asset bundles are read from the StreamingAssets folder; the URL is given a trailing
        // slash.
        AssetBundleManager.SetSourceAssetBundleURL (Application.streamingAssetsPath + "/");
    }

    protected IEnumerator Initialize()
    {
        InitializeSourceURL ();

        // Initialize AssetBundleManifest which loads the AssetBundleManifest object.
        var request = AssetBundleManager.Initialize();
        // Initialize can return null, and then there is nothing to wait for.
        if (request != null)
        {
            yield return StartCoroutine(request);
        }
    }

    /// <summary>
    /// Opens the corrupt-save menu at once when the main menu is active, and otherwise sets its
    /// startup flag. With no registered UI, it looks for any MenuGUIController in the scene and
    /// sets the flag there; if none is found, nothing happens.
    /// </summary>
    void CorruptMessageCheck()
    {
        if (UI != null && UI.mainMenu != null)
        {
            if (UI.mainMenu.gameObject.activeInHierarchy)
            {
                UI.mainMenu.MoveToTargetMenu("CORRUPT_SAVE");
            }
            else
            {
                UI.mainMenu.corruptMessageStartup = true;
            }
        }
        else
        {
            var menuController = FindObjectOfType<MenuGUIController>();
            if (menuController != null)
            {
                menuController.corruptMessageStartup = true;
            }
        }
    }
	
	/// <summary>
	/// Maps an action name to the matching PlayerAction on playerActions, ignoring case, so
	/// "Sprint" and "SPRINT" both return playerActions.Sprint and "flash" returns UseFlash. Unknown
	/// names fall through to the default and return null, and a null target throws at ToLower.
	/// </summary>
	public PlayerAction GetPlayerActionFromString(string target)
	{
		PlayerAction newActionTarget = null;
		switch (target.ToLower())
		{
		case("interact"):
			newActionTarget = playerActions.Interact;
			break;
		case("doaction"):
			newActionTarget = playerActions.DoAction;
			break;
		case("sprint"):
			newActionTarget = playerActions.Sprint;
			break;
		case("crouch"):
			newActionTarget = playerActions.Crouch;
			break;
		case("lookbackleft"):
			newActionTarget = playerActions.LookBackLeft;
			break;
		case("lookbackright"):
			newActionTarget = playerActions.LookBackRight;
			break;
		case("itemincrement"):
			newActionTarget = playerActions.ItemIncrement;
			break;
		case("itemdecrement"):
			newActionTarget = playerActions.ItemDecrement;
			break;
		case("pause"):
			newActionTarget = playerActions.Pause;
			break;
		case("submit"):
			newActionTarget = playerActions.Submit;
			break;
		case("cancel"):
			newActionTarget = playerActions.Cancel;
			break;
		case("sightswap"):
			newActionTarget = playerActions.SightSwap;
			break;
        case ("scoreboard"):
                newActionTarget = playerActions.Scoreboard;
                break;
		case("usechalk"):
			newActionTarget = playerActions.UseChalk;
			break;
		case("playmemory"):
			newActionTarget = playerActions.PlayMemory;
			break;
		case ("flash"):
			newActionTarget = playerActions.UseFlash;
			break;
		case ("moveforward"):
			newActionTarget = playerActions.MoveForward;
			break;
		case ("movebackward"):
			newActionTarget = playerActions.MoveBackward;
			break;
		case ("togglelight"):
			newActionTarget = playerActions.ToggleLight;
			break;
		case ("uiaction3"):
			newActionTarget = playerActions.UIAction3;
			break;
		case ("uiaction4"):
			newActionTarget = playerActions.UIAction4;
			break;
		case ("uil1"):
			newActionTarget = playerActions.UIL1;
			break;
		case ("uil2"):
			newActionTarget = playerActions.UIL2;
			break;
		case ("uil3"):
			newActionTarget = playerActions.UIL3;
			break;
		case ("uir1"):
			newActionTarget = playerActions.UIR1;
			break;
		case ("uir2"):
			newActionTarget = playerActions.UIR2;
			break;
		case ("uir3"):
			newActionTarget = playerActions.UIR3;
			break;
		case ("uiincrement"):
			newActionTarget = playerActions.UIIncrement;
			break;
		case ("uidecrement"):
			newActionTarget = playerActions.UIDecrement;
			break;
		case ("presstocontinue"):
			newActionTarget = playerActions.PressToContinue;
			break;
		default:
			// no proper match was found, do nothing
			break;
		}

		return newActionTarget;
	}
}


/// <summary>
/// Holds three per-character decay factors set in the Inspector, limited to 0..1 by the Range
/// slider, and exposed through read-only getters.
/// </summary>
[Serializable]
public class EnhancementSettings
{
	// katherine mod decey val
	[SerializeField, Range(0, 1)] private float _katherineModVal = 0.98f;
	// rose mod decey val
	[SerializeField, Range(0, 1)] private float _roseModVal = 0.95f;
	// alice mod decay val
	[SerializeField, Range(0, 1)] private float _aliceModVal = 0.99f;

	public float katherineModVal
	{
		get { return this._katherineModVal; }
	}

	public float roseModVal
	{
		get { return this._roseModVal; }
	}

	public float aliceModVal
	{
		get { return this._aliceModVal; }
	}
}

/// <summary>
/// Holds per-player delegates, input state and camera references; DollhouseAPI creates one instance
/// and exposes it as localPlayer.
/// </summary>
public class PlayerAPI
{
    // Player Events for modding purposes
    public Action GamePause;
    public Action GameUnpause;
    public Action<GameState> StartInGameMenu;
    public Action<GameState> StopInGameMenu;

    public bool paused;

    // Mouse buttons (inputs)
    public CursorState m1State;
    public CursorState m2State;

    public Transform aimedTarget;

    public int unlockTokenCount;
    
	public Camera playerCam;

    protected Animator m_animator;

    public void SetAnimator (Animator a) {
        m_animator = a;
    }

    /// <summary>
    /// Returns null until an animator has been supplied through SetAnimator.
    /// </summary>
    public Transform GetBoneTransform (HumanBodyBones bone) {
        if (m_animator != null) {
            return m_animator.GetBoneTransform (bone);
        } else {
            return null;
        }
    }

    public bool aimed
    {
        get
        {
            return (aimedTarget != null);
        }
    }
    
    /// <summary>
    /// False when no player camera is assigned.
    /// </summary>
    public bool swapped
    {
        get
        {
            // technically swapped is if the player cam is disabled on the player character avatar
            return (playerCam != null && !playerCam.gameObject.activeSelf);
        }
    }
}

[Serializable]
public class OptionControlDisplayController
{
	public OptionsControlDisplay[] bindings;

	/// <summary>
	/// Linear search that returns the first binding whose inputName matches exactly, including
	/// case, or null.
	/// </summary>
	private OptionsControlDisplay FindControlDisplay(string target)
	{
		for (int i = 0; i < bindings.Length; i++)
		{
			if (bindings[i].inputName == target)
			{
				return bindings[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Falls back to the raw input name when no binding matches, so an unlisted "sprint" comes back
	/// as "sprint".
	/// </summary>
	public string GetDisplayName(string target)
	{
		OptionsControlDisplay curDisplay = FindControlDisplay(target);
		if (curDisplay != null)
		{
			return curDisplay.displayName;
		}

		return target;
	}
}

[Serializable]
public class OptionsControlDisplay
{
	public string inputName;
	public string displayName;
}


[Serializable]
public class TranslationStringPair
{
    public string id;
    public string value;
}

/// <summary>
/// Each switch is a serialized private bool with a getter and no setter, so its value comes from
/// the Inspector or the declared default.
/// </summary>
[Serializable]
public class FeatureSet
{
	// whether the a flash blinding triggers when taking damage
    [SerializeField] private bool _disableFlashOnDamage;
	// whether to reduce ability meter when taking damage
	[SerializeField] private bool _disableAbilityOnDamage;
	// when swapping to a monster's sight, whether to have the mecahnic when the screen can focus or not
	[SerializeField] private bool _disableFocusOnSightSwap;
    [SerializeField] private bool _doNotRecedeDoorFrame = true;
	// whether to not force the player back out of sight swap when it counts as if they are being chased.
	[SerializeField] private bool _doNotForcePlayerOutofSightswapOnChase = true;
	[SerializeField] private bool _doNotPopupOnFinalBossFightDeath = true;
	[SerializeField] private bool _freezeFarEntities;
    // whether proximity warnings, creepy statues, and indicators are on
    [SerializeField] private bool _proximity = true;
	// whether injuring the mannequin has a chance to spawn a random monster
	[SerializeField] private bool _mannequinHasChanceToSummonMonsterOnEachHit = true;
	// whether all monsters default to spawning as if they are invisible
	[SerializeField] private bool _monsterIsInvisibleByDefault;
    // whether all monsters default to not making any sounds when spawning
    [SerializeField] private bool _monsterIsSilentByDefault;
	// whether all monsters will try to go towards players after they swap from its visibility
	[SerializeField] private bool _monsterGoToPlayerAfterSightswap;
	// whether players unlock item slots based on when completing level
	[SerializeField] private bool _unlockSlotsByLevel;
    // whether the flashlight and batteries are using an ammo interface or an individual item one
    [SerializeField] private bool _useFlashAmmo;
	// whether to force pause on players when taking damage
	[SerializeField] private bool _usePauseAfterStruck = true;
    // whether recording stations are enabled
    [SerializeField] private bool _useProcessingStations;
    // whether necromancer recordings create a decoy effect to monsters when played
    [SerializeField] private bool _useRecordingDecoys;
    // whether the mannequin theme can never be played in levels that were created to be played within other story chapters
    [SerializeField] private bool _useStorySpecificThemes;
    // whether to force the game through the set resolution check for PS4
    [SerializeField] private bool _usePS4SetResolution;
    // spawns more big halls in a level
    [SerializeField] private bool _addMoreBigHalls;


    public bool disableFlashOnDamage
    {
        get { return this._disableFlashOnDamage; }
    }

	public bool disableAbilityOnDamage
	{
		get { return this._disableAbilityOnDamage; }
	}

	public bool disableFocusOnSightSwap
	{
		get { return this._disableFocusOnSightSwap; }
	}

    public bool doNotRecedeDoorFrame
    {
        get { return this._doNotRecedeDoorFrame; }
    }

	public bool doNotForcePlayerOutofSightswapOnChase
	{
		get { return this._doNotForcePlayerOutofSightswapOnChase; }
	}

	public bool doNotPopupOnFinalBossFightDeath
	{
		get { return this._doNotPopupOnFinalBossFightDeath; }
	}

	public bool freezeFarEntities
	{
		get { return this._freezeFarEntities; }
	}

	public bool proximity
	{
		get { return this._proximity; }
	}

	public bool mannequinHasChanceToSummonMonsterOnEachHit
	{
		get { return this._mannequinHasChanceToSummonMonsterOnEachHit; }
	}

    public bool monsterIsInvisibleByDefault
    {
        get { return this._monsterIsInvisibleByDefault; }
    }

    public bool monsterIsSilentByDefault
    {
        get { return this._monsterIsSilentByDefault; }
    }

	public bool monsterGoToPlayerAfterSightswap
	{
		get { return this._monsterGoToPlayerAfterSightswap; }
	}

	public bool unlockSlotsByLevel
	{
		get { return this._unlockSlotsByLevel; }
	}

    public bool useFlashAmmo
    {
        get { return this._useFlashAmmo; }
    }

    public bool usePauseAfterStruck
    {
        get { return this._usePauseAfterStruck; }
    }

    public bool useProcessingStations
    {
        get { return this._useProcessingStations; }
    }

    public bool useRecordingDecoys
    {
        get { return this._useRecordingDecoys; }
    }

    public bool useStorySpecificThemes
    {
        get { return this._useStorySpecificThemes; }
    }

    public bool usePS4SetResolution
    {
        get { return this._usePS4SetResolution; }
    }

    public bool addMoreBigHalls
    {
        get { return this._addMoreBigHalls; }
    }
}

/*
 * Runs the game's session lifecycle as one persistent scene object: boot, main menu, single-player
 * and versus level loading, cutscenes, saving, death, winning and unloading back to the menu.
 * Awake subscribes to DollhouseAPI events and starts the LoadGame coroutine, which either opens
 * the main menu or takes a debug shortcut. A level load runs as one coroutine that generates or
 * reuses the map, populates it and spawns the player. Each exit path (win, death, quit, forced
 * restart) ends in _UnloadLevel, which saves, tears down and then reloads, loads the next level or
 * returns to the menu. The loading, cutscene and unload flags, together with the stored coroutine
 * handles, keep these flows from overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Bolt;

using AssetBundles;

using UnityEngine.SceneManagement;

using Dollhouse.Mapgen;
using Dollhouse.PlayerController;

namespace Dollhouse {

    /// <summary>
    /// Any duplicate that wakes after the first instance has registered destroys itself, so all
    /// game flow goes through one long-lived controller reached via DollhouseAPI.gameManager.
    /// </summary>
    public class GameController : MonoBehaviour {

        /// <summary>
        /// Inspector-only switches that let LoadGame skip the production menu flow and start
        /// straight into a chosen state.
        /// </summary>
        [System.Serializable]
        public class DebugSettings {
            /// <summary>
            /// Production is the only mode that runs the normal menu flow. Every other value takes
            /// the debug branch in LoadGame, and NoLoad returns before any map is loaded.
            /// </summary>
            public enum TestLoadType { NoLoad, Production, NewGame, LoadSave, WinGame, CustomSinglePlayerProgress, MultiplayerServer, MultiplayerMenu, AbilityTestRig, Start }

            public TestLoadType loadMode;
            /// <summary>
            /// Asset holding the progress snapshot that the NoLoad, WinGame,
            /// CustomSinglePlayerProgress and MultiplayerServer debug modes copy in as the current
            /// progress.
            /// </summary>
            [SerializeField]
            private ProgressDataContainer targetData;
            public bool skipCutScenes;
            public bool enableCheats;
            public bool enableAllCostume;
            public bool bypassPuzzleDoors;
            public bool movieEditorShowAll;
            /// <summary>
            /// Zero means no override, as isUsingSeedOverride shows; any other value counts as an
            /// override.
            /// </summary>
            public int seedOverride;

            public MapThemeType testTheme = MapThemeType.Hallway;

            /// <summary>
            /// True for every mode except Production, including NoLoad.
            /// </summary>
            public bool isTesting {
                get { return loadMode != TestLoadType.Production; }
            }

            public bool isTestingSP {
                get { return loadMode == TestLoadType.CustomSinglePlayerProgress; }
            }

            /// <summary>
            /// Returns null when no target container is assigned, so debug modes that read it need
            /// the container set in the inspector.
            /// </summary>
            public PlayerProgress skipProgressData
            {
                get {
                    if(targetData != null) {
                        return targetData.data;
                    }
                    return null;
                } }

            public bool isUsingSeedOverride { get { return seedOverride != 0; } }
        }
        // debugging thangs
        public DebugSettings t_debug = new DebugSettings();

        /// <summary>
        /// Scene objects and prefabs shared by the menu, the death sequence and the ending.
        /// </summary>
        [System.Serializable]
        public class MainMenuSceneSettings {
            public Camera mainMenuCam;
            public GameObject mainMenuGO;
            /// <summary>
            /// Instantiated for death animations, for the body outline at a restore point and for
            /// the tutorial outline. Its DeathMonsterReveal component becomes cachedOutline.
            /// </summary>
            public GameObject deathSequencePrefab;

            /// <summary>
            /// Cutscenes played in order by _WinGame after the last level. The constructor seeds
            /// two scene names, and the inspector can replace them.
            /// </summary>
            public List<string> outroSceneList;

            public MainMenuSceneSettings() {
                List<string> defaultScenes = new List<string>();
                defaultScenes.Add("Red Carpet Opening");
                defaultScenes.Add("Final Theater");
                outroSceneList = defaultScenes;
            }
        }


        /// <summary>
        /// One container per campaign level. _LoadLevel indexes the resulting list by
        /// progressData.curLevel.
        /// </summary>
        [SerializeField]
        private List<LevelSettingsContainer> levelSettingsContainers;

        /// <summary>
        /// Built lazily on first access and then cached, so containers added to the serialized list
        /// after that first read are never picked up. Awake reads it once and hands it to the API.
        /// </summary>
        public List<LevelSettings> levelSettings {
            get {
                if(_levelSettings == null) {
                    _levelSettings = new List<LevelSettings>();
                    foreach(LevelSettingsContainer container in levelSettingsContainers) {
                        _levelSettings.Add(container.settings);
                    }
                }
                return _levelSettings;
            }
        }
        private List<LevelSettings> _levelSettings;
        /// <summary>
        /// Not read here. _LoadLevel only uses a LevelSettings passed in as an argument or the
        /// campaign list.
        /// </summary>
        public LevelSettings versusLevelSettings;

        // SINGLETON
        private static GameController m_instance;

        // GENERAL HELPERS
        private DollhouseAPI _api;

        // GAME OBJECTS
        private GameObject MonsterInstance;
        /// <summary>
        /// Never filled here; the spawned character is tracked through playerInstance instead.
        /// </summary>
        private List<GameObject> playerInstances;

        // CUR LEVEL
        private int curDoorId = -1;
        /// <summary>
        /// Cursor state for CheatTeleportToNextSafeRoom. curDoorId starts at -1 so the first
        /// increment lands on index 0, and this flag picks which room list that index reads.
        /// </summary>
        private bool isPuzzleRoom = true;
        /// <summary>
        /// Both cheat cursors start at -1 so their first pre-increment selects element 0.
        /// </summary>
        private int curStationID = -1;
        private int curWallId = -1;
        /// <summary>
        /// Cutscene scenes that are currently loaded. _UnloadLevel uses this list to unload them if
        /// a level is torn down mid-cutscene.
        /// </summary>
        private List<Scene> loadedScenes = new List<Scene>();
        /// <summary>
        /// Scene loaded for levels whose mapgen settings override generation. _WinGame and
        /// _UnloadLevel unload it by name when it is still loaded.
        /// </summary>
        private Scene staticLevelScene;
        private LevelSettings curLevelSettings;

        // LOADING
        private bool _isLoading;
        /// <summary>
        /// Set and cleared by the LevelLoadStart/End event handlers that Awake registers, and also
        /// switched directly around cutscene loads and at the end of _UnloadLevel. LoadLevel
        /// refuses to start while it is true.
        /// </summary>
        public bool IsLoading { get { return _isLoading; } }

        /// <summary>
        /// Template for a fresh campaign. NewProgress builds from it and never returns its data
        /// object directly.
        /// </summary>
        [SerializeField]
        private ProgressDataContainer newProgressContainer;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        [SerializeField]
        private ProgressDataContainer newDemoProgressContainer;

        /// <summary>
        /// Each read produces a new progress object from DeepClone of the template, with a
        /// first-level entry whose pursuer is Rose and with freshly initialised theme seeds, so
        /// repeated reads do not share level state.
        /// </summary>
        public PlayerProgress NewProgress {
            get {
                PlayerProgress data = newProgressContainer.data.DeepClone();
                data.curLevelProgress = new LevelProgresData(KillableCharType.Rose);
                data.InitThemeSeeds();
                return data;
            }
        }

        // GAME CONTROLS
        public MainMenuSceneSettings sceneControls = new MainMenuSceneSettings();

        /// <summary>
        /// Hidden in the inspector and not used in this class.
        /// </summary>
        [HideInInspector]
        public TreasureSpawner treasureSpawner;

        /// <summary>
        /// Passed to mainMenu.Reset by LoadMainMenu before being set to true, so only the first
        /// menu open sees the inspector value.
        /// </summary>
        public bool firstTimeLoad = false;

        /// <summary>
        /// Awake runs before OnEnable on the same object, so the first instance finds m_instance
        /// still null here and OnEnable then claims it. A later copy sees the claimed instance and
        /// destroys itself before it can subscribe a second set of handlers.
        /// </summary>
        void Awake()
        {
            if(m_instance != null) {
                Destroy(gameObject);
                return;
            }
            // The API singleton is the shared hub: the controller registers itself and the level
            // list there, then wires its handlers to the player pause events and the level exit,
            // kill and quit events.
            _api = Singleton<DollhouseAPI>.Instance;
            _api.gameManager = GetComponent<GameController>();
            _api.levelSettings = levelSettings;

            _api.localPlayer.GamePause += OnPauseGame;
            _api.localPlayer.GameUnpause += OnUnpauseGame;
            _api.LevelExitEvent += OnLevelExit;
            _api.LevelKilledEvent += OnPlayerDeath;
            _api.LevelQuitEvent += OnPlayerQuit;

            // These two handlers are what move IsLoading. Raising LevelLoadStartEvent anywhere
            // marks loading, and LevelLoadEndEvent clears it and also marks the level as loaded.
            _api.LevelLoadStartEvent += () => { _isLoading = true; };
            _api.LevelLoadEndEvent += () => { _isLoading = false; _levelLoaded = true; };

            // Starts with a blank campaign so progressData is never null before a save or debug
            // state replaces it.
            _api.progressData = _api.gameManager.NewProgress;
            _api.ControlsUpdate += () => {
            };
            // The controller survives scene loads because cutscene and level scenes are loaded and
            // unloaded while the session runs.
            DontDestroyOnLoad(gameObject);

            // LoadGame first waits one second, so SetupBoltSection below has already reset the
            // Bolt flags before any load mode reads them.
            StartCoroutine(LoadGame());

            SetupBoltSection();
            wasInGame = false;
        }

        /// <summary>
        /// Auto-pause on focus loss applies only in single player and only when the app is not set
        /// to run in the background. Cursor visibility is updated on every focus gain.
        /// </summary>
        void OnApplicationFocus(bool isFocused)
        {
            if(_api.gameManager.IsSinglePlayer && !Application.runInBackground) {
                if(isFocused) {
                    // we've gained focus
                    if(_api.gameState == GameState.InGame && _api.localPlayer.GameUnpause != null) {
                        _api.localPlayer.GameUnpause();
                    }
                }
                else {
                    // we've lost focus
                    if(_api.localPlayer.GamePause != null) {
                        _api.localPlayer.GamePause();
                    }
                }
            }
            if(isFocused) {
                // The cursor stays hidden during gameplay and cutscenes, and is shown in menus and
                // transitions.
                if(_api.gameState == GameState.InGame || inCutscene) {
                    Cursor.visible = false;
                }
                else {
                    Cursor.visible = true;
                }
            }
        }

        void OnEnable()
        {
            if(m_instance == null) {
                m_instance = this;
            }
        }

        #region SaveData

        /// <summary>
        /// Maps each pursuer to its achievement. Any other value, such as Rose, gives NONE.
        /// </summary>
        private AchievementType KillableToAchievement(KillableCharType type)
        {
            switch(type) {
                case KillableCharType.Alice: return AchievementType.ALICE_IN_WONDERLAND;
                case KillableCharType.Dahlia: return AchievementType.BLACK_DAHLIA;
                case KillableCharType.Evelyn: return AchievementType.EVELYNS_SECRET;
                case KillableCharType.Ivy: return AchievementType.POISON_IVY;
                case KillableCharType.Katherine: return AchievementType.HELLO_KATHERINE;
                case KillableCharType.Vesper: return AchievementType.LIFE_IS_STRANGE;
            }
            return AchievementType.NONE;
        }

        /// <summary>
        /// One-time pass over saved movies that grants end-game achievements. It stops early if
        /// either the PlayerPrefs flag or the save-file flag is already set, and it sets both only
        /// at the end. If an exception interrupts it (LoadGame catches it), neither flag is written
        /// and the pass runs again on the next launch.
        /// </summary>
        private void UnlockEndGameAchievements()
        {
            if(PlayerPrefs.GetInt("EndGameAchievementFixApplied", 0) > 0) {
                return;
            }
            if(_api.saveWrapper.hasAppliedEndGameAchievementFix) {
                return;
            }
            Debug.Log("Applying End Game Achievement Unlock Fix.");
            // Only movies saved up to a fixed cutoff time are processed; later ones are skipped.
            foreach(MovieSaveData movie in _api.saveWrapper.movies) {
                if(movie.time > System.DateTime.Parse("2019-08-19T00:00:00.0000000Z")) {
                    continue;
                }

                // The kill order is reversed and the first pursuer whose achievement is not yet
                // held gets unlocked, so each qualifying movie grants at most one achievement.
                var pursuerOrder = _api.charactersData.CalculateKillOrder(movie);
                pursuerOrder.Reverse();

                foreach(var pursuer in pursuerOrder) {
                    var achievement = KillableToAchievement(pursuer);
                    if(_api.statsManager.HasAchievement(achievement)) {
                        continue;
                    }
                    _api.statsManager.UnlockAchievement(achievement);
                    break;
                }
            }
            PlayerPrefs.SetInt("EndGameAchievementFixApplied", 1);
            PlayerPrefs.Save();
            _api.saveWrapper.hasAppliedEndGameAchievementFix = true;
            ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
        }

        #endregion

        #region LoadPhases

        /// <summary>
        /// Boot sequence started from Awake. The menu object is hidden first, then after a
        /// one-second wait the achievement pass runs and the debug load mode picks the path.
        /// </summary>
        private IEnumerator LoadGame()
        {
            if(sceneControls.mainMenuGO)
                sceneControls.mainMenuGO.SetActive(false);

            // This wait also lets the API's subsystems initialise before any of them is used
            // below.
            yield return new WaitForSeconds(1.0f);

            try
            {
                UnlockEndGameAchievements();
            }
            catch (System.Exception e)
            {
                Debug.Log("Could not process Achievements fix because " + e);
            }

            if (t_debug.loadMode == DebugSettings.TestLoadType.NoLoad) {
                // NoLoad starts a single-player Bolt session on the debug progress but never calls
                // LoadLevel. The coroutine ends right after this.
                _api.progressData = t_debug.skipProgressData.DeepClone();

                _api.UI.eyelidsController.FadeOutEyelids(0.25f);
                _api.gameManager.BoltStartSinglePlayer();
                yield break;
            }
            if(t_debug.loadMode != DebugSettings.TestLoadType.Production) {
                // short circuit debug flow here

                yield return new WaitForSeconds(0.5f);

                switch(t_debug.loadMode) {
                    // New game: Bolt starts in single-player mode, progress comes from the blank
                    // template and experience is reset to 0. LoadLevel then reads levelSettings at
                    // curLevel of that fresh progress.
                    case DebugSettings.TestLoadType.NewGame:
                        _api.gameManager.BoltStartSinglePlayer();
                        _api.curGameMode = GameModeType.CAMPAIGN;
                        _api.progressData = _api.gameManager.NewProgress;
                        _api.statsManager.ResetExp(0);
                        LoadLevel();
                        break;
                    case DebugSettings.TestLoadType.LoadSave:
                        _api.gameManager.BoltStartSinglePlayer();
                        _api.curGameMode = GameModeType.CAMPAIGN;
                        // Falls back to a blank campaign when the save holds no progress.
                        // Experience is reset only in that fallback, so an existing save keeps its
                        // experience.
                        _api.progressData = _api.saveWrapper.progressData == null ? _api.gameManager.NewProgress : _api.saveWrapper.progressData.DeepClone();
                        if(_api.saveWrapper.progressData == null) {
                            _api.statsManager.ResetExp(0);
                        }
                        LoadLevel();
                        break;
                    case DebugSettings.TestLoadType.WinGame:
                        _api.gameManager.BoltStartSinglePlayer();
                        _api.curGameMode = GameModeType.CAMPAIGN;
                        _api.progressData = _api.gameManager.t_debug.skipProgressData.DeepClone();
                        // Jumps straight to the ending sequence with the debug progress; no level
                        // is loaded first.
                        OnWinGame();
                        break;
                    case DebugSettings.TestLoadType.CustomSinglePlayerProgress:
                        _api.gameManager.BoltStartSinglePlayer();
                        _api.curGameMode = GameModeType.CAMPAIGN;
                        _api.progressData = t_debug.skipProgressData.DeepClone();
                        // Theme seeds are regenerated even though the rest of the debug snapshot
                        // is used as stored.
                        _api.progressData.InitThemeSeeds();
                        LoadLevel();
                        break;
                    case DebugSettings.TestLoadType.MultiplayerServer:
                        _api.progressData = t_debug.skipProgressData.DeepClone();
                        _api.curGameMode = GameModeType.VERSUS;
                        // Versus server start goes through the multiplayer service and does not
                        // call LoadLevel here.
                        BoltStartServer();
                        break;
                    case DebugSettings.TestLoadType.MultiplayerMenu:
                        _api.UI.eyelidsController.FadeOutEyelids(0.25f);

                        sceneControls.mainMenuGO.SetActive(true);
                        sceneControls.mainMenuCam.gameObject.SetActive(true);
                        _api.UI.mainMenu.Reset(true);
                        _api.UI.mainMenu.OpenMPMenu();
                        break;
                    case DebugSettings.TestLoadType.AbilityTestRig:
                        _api.UI.eyelidsController.FadeOutEyelids(0.25f);
                        _api.gameManager.BoltStartSinglePlayer();
                        // The test-rig scene is loaded only once Bolt reports it is running, since
                        // the server start above may not finish in the same frame.
                        while(!BoltNetwork.IsRunning) { yield return new WaitForEndOfFrame(); }
                        SceneManager.LoadScene("AnimTestRigScene");
                        break;
                }
            } else {
                // Production path: the menu load is bracketed by the game-load start and end
                // events.
                if(_api.GameLoadStartEvent != null) { _api.GameLoadStartEvent(); }
                yield return StartCoroutine(LoadMainMenu());
                if(_api.GameLoadEndEvent != null) { _api.GameLoadEndEvent(); }
            }
        }

        /// <summary>
        /// Shows the menu camera and menu root, hides the HUD and resets the menu. firstTimeLoad is
        /// passed to Reset before being set, so only the first call here can pass false.
        /// </summary>
        private IEnumerator LoadMainMenu()
        {
            sceneControls.mainMenuGO.SetActive(true);
            sceneControls.mainMenuCam.gameObject.SetActive(true);

            _api.UI.hudControls.TurnOffHUD(false);
            _api.UI.mainMenu.Reset(firstTimeLoad);

            firstTimeLoad = true;
            yield return null;
        }

        #endregion

        #region Bolt
        /// <summary>
        /// Stays true from a real BoltLauncher.Shutdown call until BoltShutdownComplete is called,
        /// so BoltShutdown does not call Shutdown again while a shutdown is in progress.
        /// </summary>
        private bool _boltShutting;
        public bool boltShutting { get { return _boltShutting; } }
        private bool _isSinglePlayer;
        public bool IsSinglePlayer { get { return _isSinglePlayer; } }

        /// <summary>
        /// Resets both Bolt flags. Awake calls it once.
        /// </summary>
        private void SetupBoltSection()
        {
            _boltShutting = false;
            _isSinglePlayer = false;
        }

        /// <summary>
        /// Clears single-player mode, switches the experience source off and resets multiplayer
        /// state before shutting Bolt down. Those resets run even when Bolt is not running.
        /// </summary>
        public void BoltShutdown()
        {
            _api.debug.Log("Bolt shutdown called.");

            _isSinglePlayer = false;
            _api.statsManager.SetExpSource(false);
            _api.multiplayer.Reset();
            if(BoltNetwork.IsRunning && !boltShutting) {
                _boltShutting = true;

                BoltLauncher.Shutdown();
            }
        }

        public void BoltShutdownComplete()
        {
            _boltShutting = false;
        }

        /// <summary>
        /// Single player runs as a local Bolt server on a NullPlatform UDP layer, so the level code
        /// that needs BoltNetwork.IsRunning or Bolt entities works the same as online. Any running
        /// session is shut down first.
        /// </summary>
        public void BoltStartSinglePlayer()
        {
            BoltShutdown();

            _isSinglePlayer = true;
            _api.statsManager.SetExpSource(true);
            BoltLauncher.SetUdpPlatform(new NullPlatform());
            BoltLauncher.StartServer();
        }

        /// <summary>
        /// Unlike the single-player start, this leaves any running session to the multiplayer
        /// service and turns the experience source off.
        /// </summary>
        public void BoltStartServer()
        {
            _isSinglePlayer = false;
            _api.multiplayer.StartServer();
            _api.statsManager.SetExpSource(false);
        }
        #endregion

        // HELPERS
        #region In-game Controller
        bool wasInGame;
        /// <summary>
        /// Records whether gameplay was running when the controller dropped, so
        /// OnControllerReconnect only resumes a game that this disconnect paused.
        /// </summary>
        public void OnControllerDisconnect()
        {
            wasInGame = _api.gameState == GameState.InGame;

            if(_api.gameState == GameState.InGame) {
                _api.GamePause();
            }
            if(_api.debug != null) {
                _api.debug.ShowControllerConnectionMessage();
            }
        }

        public void OnControllerReconnect()
        {

            // Unpausing depends only on the state stored at disconnect time. A menu that was open
            // before the disconnect therefore stays as it was.
            if(wasInGame) {
                _api.GameUnpause(); // don't unpause if the damn game was paused
            }
            if(_api.debug != null) {
                _api.debug.HideControllerConnectionMessage();
            }
        }
        #endregion

        // EVIDENCE (FREESTYLE DOODLE) UNLOCK THINGS

        public int[] evidenceExpPoints;

        /// <summary>
        /// returns list of ints, {0} is what index it's currently at.
        /// {1} is the count needed for the unlock
        /// {2} is the amount of progress towards next unlock
        /// {3} is the count needed for the next unlock
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public int[] GetEvidenceUnlockState(int exp)
        {
            // Every slot is -1 when no thresholds are configured. evidenceExpPoints holds per-step
            // costs, not running totals.
            int[] ret = { -1, -1, -1, -1 };

            if(evidenceExpPoints.Length == 0) {
                return ret;
            }
            // t is the running total needed to pass step i and prev the total already passed. With
            // costs {100, 200, 300} and exp 250: step 0 passes (prev 100, t 300), step 1 stops the
            // loop, idx ends as 1 and the result is {1, 3, 150, 200}.
            int prev = 0;
            int t = evidenceExpPoints[0];
            int idx = 0;
            // When exp reaches the full sum, every step passes. With costs {100, 200, 300} and exp
            // 600, idx becomes 3 and the result is {3, 3, 0, -1}, where -1 means there is no next
            // unlock.
            for(int i = 0; i < evidenceExpPoints.Length; ++i) {
                if(exp < t) {
                    break;
                }
                prev = t;
                if(i + 1 < evidenceExpPoints.Length) {
                    t += evidenceExpPoints[i + 1];
                }
                idx = i;
            }
            ++idx;
            ret[0] = idx;
            ret[1] = evidenceExpPoints.Length;
            // Progress is measured from the last fully passed total and clamped at 0.
            ret[2] = Mathf.Max(0, exp - prev);
            ret[3] = idx < evidenceExpPoints.Length ? evidenceExpPoints[idx] : -1;
            return ret;
        }

        // DISCORD CODE
        [SerializeField]
        string discordAddress;
        /// <summary>
        /// Opens the URL held in the serialized discordAddress field with the system's default
        /// handler.
        /// </summary>
        public void DiscordButtonClick()
        {
            Application.OpenURL(discordAddress);
        }

        // TELEPORT CHEAT STUFF

        IEnumerator doTeleportAction;

        /// <summary>
        /// Index into allPlayerEntities used by CheatSwitchControls; it wraps back to 0 past the
        /// end.
        /// </summary>
        int curFocusedPlayer = 0;
        /// <summary>
        /// Transform of the character last spawned by SpawnPlayer. Cutscenes, _WinGame and
        /// _UnloadLevel destroy it through Bolt.
        /// </summary>
        Transform playerInstance;

        /// <summary>
        /// Moves the local player to the hall node at the level exit, facing that exit door on the
        /// horizontal plane. Does nothing if there is no local player entity.
        /// </summary>
        public void CheatTeleportExitHall()
        {
            if(_api.localPlayerEntity == null) {
                return;
            }

            // Each teleport cheat fires the level-enter event first if the level has not started,
            // so the teleport behaves as if the player had walked in.
            if(!_api.levelStarted) {
                _api.LevelEnterEvent();
            }
            
            Vector3 hallPos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.ExitNode);
            Vector3 faceDirection = _api.mapgen.ExitNode.model.door.transform.position - hallPos;
            faceDirection.y = 0;

            // Every teleport cheat flags a teleport on the networked state before moving the
            // controller, so the jump is sent as a teleport rather than as movement.
            IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
            state.SetTeleport(state.transform);

            _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>().TeleportTo(hallPos, Quaternion.LookRotation(faceDirection, Vector3.up));
        }

        /// <summary>
        /// Steps through every puzzle room and then every treasure room, one per call. With 2
        /// puzzle and 1 treasure rooms, calls land on puzzle 0, puzzle 1, treasure 0, then puzzle 0
        /// again.
        /// </summary>
        public void CheatTeleportToNextSafeRoom(bool forcePuzzle)
        {
            if(_api.localPlayerEntity == null) {
                return;
            }
            Transform playerTransform = _api.localPlayerEntity.transform;

            if(!_api.levelStarted) {
                _api.LevelEnterEvent();
            }

            // On the final level the player is placed directly at the hall space of the room
            // holding the master key. This path bypasses the networked teleport and the cursor
            // update.
            if(_api.mapgen.isFinalLevel) {
                MasterKeyController masterkey = FindObjectOfType<MasterKeyController>();
                MapRoom final = _api.mapgen.GetRoom(masterkey.transform.position);
                playerTransform.position = _api.mapgen.MapSpaceToWorldSpace(final.hallSpace);
                return;
            }
            // Nothing to cycle through, so the call does nothing.
            if(_api.mapgen.Settings.puzzleRoomCount == 0 && _api.mapgen.Settings.treasureRoomCount == 0) {
                return; // NOT GOING TO WORK>...DITCH
            }
            if(isPuzzleRoom) {
                ++curDoorId;
                // The list only switches when the other kind has rooms, so a map with only puzzle
                // rooms keeps cycling through them.
                if(curDoorId >= _api.mapgen.Settings.puzzleRoomCount) {
                    curDoorId = 0;
                    if(_api.mapgen.Settings.treasureRoomCount > 0) {
                        isPuzzleRoom = false;
                    }
                }
            }
            else {
                ++curDoorId;
                if(curDoorId >= _api.mapgen.Settings.treasureRoomCount) {
                    curDoorId = 0;
                    if(_api.mapgen.Settings.puzzleRoomCount > 0) {
                        isPuzzleRoom = true;
                    }
                }
            }

            // forcePuzzle forces the puzzle list for this call but leaves curDoorId as it was
            // advanced above.
            isPuzzleRoom |= forcePuzzle;

            Vector3 hallPos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.StartNode);
            Vector3 faceDirection = playerTransform.forward;
            // Puzzle rooms are faced on the horizontal plane; for treasure rooms the player keeps
            // the current forward direction.
            if(isPuzzleRoom) {
                MapRoom mapRoom = _api.mapgen.PuzzleRooms.ToList()[curDoorId];
                hallPos = _api.mapgen.MapSpaceToWorldSpace(mapRoom.hallSpace);
                faceDirection = mapRoom.model.transform.position - hallPos;
                faceDirection.y = 0;
            }
            else {
                hallPos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.TreasureRooms.ToList()[curDoorId].hallSpace);
            }

            IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
            state.SetTeleport(state.transform);

            _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>().TeleportTo(hallPos, Quaternion.LookRotation(faceDirection, Vector3.up));
        }

        /// <summary>
        /// Cycles through the placed recording stations in turn, landing on the map node under each
        /// one and facing its first child. Nothing happens when no stations are placed.
        /// </summary>
        public void CheatTeleportToNextStation()
        {
            List<RecordingStationController> stations = _api.stationsManager.placedStations.ToList();
            if(stations.Count == 0) {
                return;
            }
            ++curStationID;
            // Wraps to the first station when the cursor passes the end, which also covers the
            // list shrinking between calls.
            if(stations.Count <= curStationID) {
                curStationID = 0;
            }

            if(!_api.levelStarted) {
                _api.LevelEnterEvent();
            }

            MapNode node = _api.mapgen.GetMapNode(stations[curStationID].transform.position);
            Vector3 hallPos = _api.mapgen.MapSpaceToWorldSpace(node);
            Vector3 faceDirection = stations[curStationID].transform.GetChild(0).position - hallPos;
            faceDirection.y = 0;

            IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
            state.SetTeleport(state.transform);

            _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>().TeleportTo(hallPos, Quaternion.LookRotation(faceDirection, Vector3.up));
        }

        /// <summary>
        /// Same cycling as the station cheat, over the wall blocks, facing the block itself from
        /// the node it stands on.
        /// </summary>
        public void CheatTeleportToNextFakeWall()
        {

            var blocks = _api.wallBlocks.Blocks.ToList();
            if(blocks.Count == 0) {
                return;
            }
            ++curWallId;
            if(blocks.Count <= curWallId) {
                curWallId = 0;
            }

            if(!_api.levelStarted) {
                _api.LevelEnterEvent();
            }

            MapNode node = _api.mapgen.GetMapNode(blocks[curWallId].transform.position);
            Vector3 hallPos = _api.mapgen.MapSpaceToWorldSpace(node);
            Vector3 faceDirection = blocks[curWallId].transform.position - hallPos;
            faceDirection.y = 0;

            IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
            state.SetTeleport(state.transform);

            _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>().TeleportTo(hallPos, Quaternion.LookRotation(faceDirection, Vector3.up));
        }


        /// <summary>
        /// Gives local input to the next player entity in allPlayerEntities, wrapping at the end,
        /// then refreshes the optimizer for the newly controlled entity.
        /// </summary>
        public void CheatSwitchControls()
        {
            List<BoltEntity> otherPlayers = _api.multiplayer.allPlayerEntities.ToList();
            ++curFocusedPlayer;
            if(curFocusedPlayer >= otherPlayers.Count) {
                curFocusedPlayer = 0;
            }

            _api.localPlayerEntity.ReleaseControl();
            otherPlayers[curFocusedPlayer].TakeControl();

            _api.optimizer.Refresh();
        }

        #region Loading

        /// <summary>
        /// Per-level phase flags. _LoadLevel clears them at the start, and they are set by the
        /// load-end handler, OnLevelEnter, OnLevelExit, death and unload.
        /// </summary>
        private bool _levelLoaded, _levelEntered, _levelExited, _inCutscene;
        public bool levelLoaded { get { return _levelLoaded; } }
        public bool levelEntered { get { return _levelEntered; } }
        public bool levelExited { get { return _levelExited; } }
        public bool inCutscene { get { return _inCutscene; } }

        public void LoadLevel()
        {
            LoadLevel(null, null);
        }

        /// <summary>
        /// Only one load at a time: a call made while IsLoading is true is dropped, callback
        /// included. Raising the load-start event here is what sets IsLoading, through the handler
        /// registered in Awake.
        /// </summary>
        public void LoadLevel(LevelSettings newSettings, System.Action callback = null)
        {
            if(IsLoading) {
                return;
            }

            if(_api.LevelLoadStartEvent != null) { _api.LevelLoadStartEvent(); }

            levelLoadEnumerator = _LoadLevel(newSettings, callback: callback);
            StartCoroutine(levelLoadEnumerator);
        }

        /// <summary>
        /// Handle to the running top-level load so OnPlayerQuit and _UnloadLevel can stop it.
        /// _LoadLevel clears it only when it reaches its normal end.
        /// </summary>
        IEnumerator levelLoadEnumerator;

        /// <summary>
        /// Loads one level in stages. With no settings given it reads the campaign entry at
        /// curLevel. killedLastGame marks a reload after death, which skips intro cutscenes.
        /// doNotClear keeps the current generated map and restores saved puzzle and treasure state
        /// instead of building fresh content.
        /// </summary>
        private IEnumerator _LoadLevel(LevelSettings lvlSetting = null, bool killedLastGame = false, bool doNotClear = false, System.Action callback = null)
        {
            float mapgenStartTime = Time.time;

            _api.gameState = GameState.Transition;

            _levelExited = false;
            _levelEntered = false;
            _levelLoaded = false;

            sceneControls.mainMenuCam.gameObject.SetActive(false);
            sceneControls.mainMenuGO.SetActive(false);

            if(lvlSetting != null) {
                curLevelSettings = lvlSetting;
            }
            else {
                // doNotClear reuses the existing map but still loads this level's mapgen settings
                // onto it. This is how the second level of a chapter runs on the map of the first.
                curLevelSettings = _api.levelSettings[_api.progressData.curLevel];

                if(doNotClear) {
                    _api.mapgen.LoadMapSettings(curLevelSettings.mapgenSettings);
                }
            }

            // Waits for Bolt to be running, since everything below spawns or checks networked
            // entities.
            while(!BoltNetwork.IsRunning) { yield return new WaitForEndOfFrame(); }

            // In multiplayer the loading screen is raised here; single player relies on one
            // already shown. Both paths then wait for its first part to finish before touching the
            // scene.
            if(!_api.gameManager.IsSinglePlayer) {
                _api.UI.loadingScreen.ShowLoadingScreen(true, false, false);
                _api.UI.eyelidsController.FadeOutEyelids(0.25f);
            }

            while(!_api.UI.loadingScreen.FirstPartComplete) {
                yield return new WaitForEndOfFrame();
            }
            _api.UI.loadingScreen.ShowLoadingBar(0);

            if(_api.gameRenderer != null) {
                _api.gameRenderer.ResolutionCheck();
            }

            // Intro cutscenes play only on a first entry: not after a death, not once
            // DoneCutscenes is flagged for this level, and not when debug skipping is on.
            if(!killedLastGame && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes) && curLevelSettings.mapgenSettings.hasCutScene && !t_debug.skipCutScenes) {
                yield return PlayCutscenes(curLevelSettings.mapgenSettings.cutScene);
            }

            _api.UI.loadingScreen.ShowLoadingBar(0);

            // turn on overrriden scene if selected
            if(curLevelSettings.mapgenSettings.isOverridingMapgen) {
                // Handcrafted levels load a scene from an asset bundle instead of generating a
                // map. The player spawns at the pose given by a TransitionalRoomController on a
                // root object (the last one found), or at the origin if there is none.
                _api.mapgen.LoadMapSettings(curLevelSettings.mapgenSettings);
                MapThemeMeta link = _api.mapgen.GetCutSceneData(curLevelSettings.mapgenSettings.staticLevelScene);
                AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(link.themeBundleName, link.themeSceneName, true);
                // A null request ends the load here. No end event is raised on this path.
                if(request == null) {
                    yield break;
                }
                yield return StartCoroutine(request);
                staticLevelScene = SceneManager.GetSceneByName(link.themeSceneName);

                Vector3 spawnedPosition = Vector3.zero;
                Quaternion spawnedRotation = Quaternion.identity;

                var staticLevelRootObjects = staticLevelScene.GetRootGameObjects();
                foreach(var rootObject in staticLevelRootObjects) {
                    var transitionScript = rootObject.GetComponent<TransitionalRoomController>();
                    if(transitionScript != null) {
                        spawnedPosition = transitionScript.SpawnPosition;
                        spawnedRotation = transitionScript.SpawnRotation;
                    }
                }

                _api.UI.loadingScreen.ShowLoadingBar(1);
                yield return new WaitForSeconds(0.5f);

                // Clears the death latch before spawning so PlayPlayerDeath can run again on this
                // level.
                _isDead = false;
                if(_api.gameManager.IsSinglePlayer) {
                    SpawnPlayer(spawnedPosition, spawnedRotation);
                }

                SetupMenus();
                if(_api.LevelLoadProcessEvent != null) { _api.LevelLoadProcessEvent(); }
                if(_api.LevelLoadEndEvent != null) { _api.LevelLoadEndEvent(); }
                // If the saved progress shows the exit room was already reached, the level counts
                // as exited right away.
                if(_api.levelProgress.HasFlag(CompletedLevelSectionsType.ReachedExitRoom)) {
                    _levelExited = true;
                }

                // Level 15 runs its own eyelid and loading-screen transition instead of the
                // LevelFadeIn event.
                if(_api.progressData.curLevel == 15) {// EPILOGUE)
                    _api.UI.eyelidsController.FadeInEyelids(0.25f);
                    yield return new WaitForSeconds(0.25f);
                    _api.UI.loadingScreen.HideLoadingScreen();
                    _api.UI.eyelidsController.FadeOutEyelids(0.25f);
                }
                else if(_api.LevelFadeIn != null && _api.progressData.curLevel != 15) {
                    _api.LevelFadeIn();
                }

                _api.UI.bars.HideSkipText(0.25f);
                _api.UI.loadingScreen.HideLoadingBar();
                yield break; // DONE WITH CURRENT PROCESS, EXIT EARLY
            }
            // Makes clue selection repeatable from the map seed. With seed 42 on a level that is
            // not a chapter start, the state is initialised to 53; a chapter start gets 52.
            Random.InitState(_api.mapgen.Settings.seed + (_api.mapgen.isStartingChapter ? 0 : 1) + 10);

            // Configure Clues
            _api.levelProgress.unusedClueIndexes = new List<int>();
            // Picks the clue set for the pursuer. The burned-movie epilogue and the Hoosegow theme
            // replace it with their own sets.
            CluesManager clueSettings = curLevelSettings.mapgenSettings.clueSettings;
            CharacterClues curClues = _api.charactersData.GetClues(_api.levelProgress.pursuerPersona, curLevelSettings.mapgenSettings.isChapterStart);
            if(_api.progressData.curLevel == 15 && _api.progressData.burnedEndMovie) {
                // EPILOGUE WITH BURNED MOVIE
                curClues = _api.charactersData.epilogueBurnedClues;
            }
            else if(_api.progressData.curLevel < _api.levelSettings.Count && _api.levelSettings[_api.progressData.curLevel].mapgenSettings.type == MapThemeType.Hoosegow) {
                curClues = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison).clues;
            }

            if(curClues != null) {
                // Marks entries.Count minus clueSettings.total distinct clue indexes as unused.
                // With 8 entries and a total of 5, three random indexes are drawn, redrawing
                // duplicates. If total is not below the entry count, none are marked.
                for(int i = 0; i < curClues.entries.Count - clueSettings.total; ++i) {
                    int entryIdx = 0;
                    do {
                        entryIdx = Random.Range(0, curClues.entries.Count);
                        // try one uktil you find one you haven't seen before
                    } while(_api.levelProgress.unusedClueIndexes.Contains(entryIdx));
                    _api.levelProgress.unusedClueIndexes.Add(entryIdx);
                }
            }

            // But first, if in the last chapter, and they passed through cutting room last time, swap it around
            if(_api.gameManager.IsSinglePlayer && !_api.mapgen.isStartingChapter && curLevelSettings.mapgenSettings.type == MapThemeType.Hoosegow && doNotClear && !killedLastGame) {
                // On the second level of a Hoosegow chapter, when continuing on the kept map in
                // single player and not after a death, the cutting room is swapped for the final
                // room.
                yield return _api.mapgen.SwapCuttingForFinalRoom();
            }

            // Generate the map .. if we need to
            if(!doNotClear) {
                // Transitional rooms are loaded only in single player and only when none of the
                // final, dress or cutting room models exist yet.
                bool loadTransitionalRooms = _api.mapgen.finalRoomModel == null && _api.mapgen.dressRoomModel == null && _api.mapgen.cuttingRoomModel == null;
                yield return _api.mapgen.GenerateNewMap(curLevelSettings, null, loadTransitionalRooms: (IsSinglePlayer && loadTransitionalRooms));
            }

            // If Bolt stopped during generation, the load is abandoned through the quit path.
            if(!BoltNetwork.IsRunning) {
                OnPlayerQuit();
                yield break;
            }

            // Single-player content pass: monster type, recordings (skipped on the final level),
            // reset doorways, doors, and stations only when the map is new.
            if(_api.gameManager.IsSinglePlayer) {

                _api.swarmManager.SetupCurMonsterType();
                if(!_api.mapgen.isFinalLevel)
                    yield return _api.recordingsManager.Setup();

                yield return new WaitForEndOfFrame();

                _api.mapgen.StartNode.model.ResetDoorway();
                _api.mapgen.ExitNode.model.ResetDoorway();

                yield return _api.doorsManager.PlaceDoors();

                if(!doNotClear) {
                    yield return _api.stationsManager.PlaceStations();
                }

                _api.UI.loadingScreen.ShowLoadingBar(0.5f);
            }
            // Wall attachments and abilities are set up in both modes as long as Bolt is still
            // running.
            if(BoltNetwork.IsRunning) {
                yield return _api.wallAttachments.PopulateWallStuffs();
                _api.abilities.Setup();
            }

            _isDead = false;
            if(_api.gameManager.IsSinglePlayer) {
                if(!doNotClear) {
                    yield return _api.wallBlocks.PopulateTraps();
                }
                yield return new WaitForEndOfFrame();
                
                // Puzzle controllers are touched only on even levels: restored from the saved
                // puzzle state when the map is kept, set up fresh otherwise.
                if(_api.progressData.curLevel % 2 == 0) {
                    foreach(var puzRoom in _api.mapgen.PuzzleRooms) {
                        var pController = puzRoom.model.GetComponent<PuzzleController>();
                        if(pController) {
                            if(doNotClear) {
                                pController.ReloadSaveState(_api.levelProgress.puzzleState);
                            }
                            else {
                                pController.Setup();
                            }
                        }
                    }
                }

                // Each treasure room resumes from every saved state whose room ID matches its
                // current ID.
                foreach(var tRoom in _api.mapgen.TreasureRooms) {
                    var tController = tRoom.model.GetComponent<TreasureRoomController>();
                    if(tController != null) {
                        for(int i = 0; i < _api.levelProgress.treasureStates.Count; ++i) {
                            if(_api.levelProgress.treasureStates[i].roomID == tController.curRoomID) {
                                tController.ResumeSaveState(_api.levelProgress.treasureStates[i]);
                            }
                        }
                    }
                }
            }

            if(BoltNetwork.IsRunning) {
                yield return _api.swarmManager.SetupMannequin();
            }

            if(_api.gameManager.IsSinglePlayer) {
                _api.UI.loadingScreen.ShowLoadingBar(0.8f);

                // Pickups are placed before the player spawns, and the monsters after.
                yield return _api.pickups.PutStuffIn();

                SpawnPlayer(_api.mapgen.playerSpawnPosition, _api.mapgen.playerSpawnRotation);

                // An unrecovered restore point from an earlier death gets the body outline placed
                // back at its saved pose. That outline becomes cachedOutline, which
                // SetupRestoreContainer and SaveProgress later read.
                if(_api.levelProgress.restorePoint.spawned && !_api.mapgen.isFinalLevel) {
                    GameObject deathSequenceInstance = Instantiate(sceneControls.deathSequencePrefab, _api.levelProgress.restorePoint.placement.position, _api.levelProgress.restorePoint.placement.rotation);
                    deathSequenceInstance.transform.SetParent(_api.mapgen.mapRootTransform);
                    cachedOutline = deathSequenceInstance.GetComponent<DeathMonsterReveal>();
                    cachedOutline.Clear();
                    cachedOutline.EnableBodyOutline();
                }

                yield return _api.swarmManager.SpawnMonsters();

                _api.UI.loadingScreen.ShowLoadingBar(0.85f);
                // The loading bar goes 0.85, 0.90, 0.95, 0.99 through map optimisation, optimizer
                // init and illusion walls.
                yield return _api.mapgen.Optimize();

                _api.UI.loadingScreen.ShowLoadingBar(0.90f);
                yield return _api.optimizer.Init();

                _api.UI.loadingScreen.ShowLoadingBar(0.95f);
                yield return _api.wallBlocks.PopulateIllusionWalls();

                _api.UI.loadingScreen.ShowLoadingBar(0.99f);
                // The continue prompt appears only after a fresh map, and the load waits for the
                // click. A kept-map reload proceeds without it.
                if(!doNotClear) {
                    _api.UI.loadingScreen.ShowContinueScreen();
                }

                while(!doNotClear && !_api.UI.loadingScreen.ClickedToContinue) { yield return new WaitForEndOfFrame(); }

                yield return new WaitForEndOfFrame();
                _api.UI.loadingScreen.ShowLoadingBar(1);

                // Unlock tokens are the player level plus 7, so level 3 grants 10.
                // SetupRestoreContainer spends these on equipped upgrades.
                _api.localPlayer.unlockTokenCount = _api.statsManager.curPlayerLevel + 7;
                yield return new WaitForSeconds(0.5f);
            }

            SetupMenus();

            yield return new WaitForEndOfFrame();
            if(_api.LevelLoadProcessEvent != null) { _api.LevelLoadProcessEvent(); }

            // Only campaign raises the load-end event here, which is what clears IsLoading and
            // sets levelLoaded on this path.
            if(_api.curGameMode == GameModeType.CAMPAIGN) {
                if(_api.LevelLoadEndEvent != null) { _api.LevelLoadEndEvent(); }
            }

            RenderSettings.fog = true;
            RenderSettings.fogDensity = 0.008f;

            _api.debug.Log("It took " + (Time.time - mapgenStartTime).ToString("F3") + " seconds to load this level.");

            // LevelFadeIn, levelLoaded, hiding the bar and hiding the skip text all depend on
            // campaign mode and on LevelFadeIn having a subscriber.
            if(_api.curGameMode == GameModeType.CAMPAIGN && _api.LevelFadeIn != null) {
                _api.LevelFadeIn();
                _levelLoaded = true;
                _api.UI.loadingScreen.HideLoadingBar();
                _api.UI.bars.HideSkipText(0.25f);
            }

            // The callback runs only at the end of this full path, not on the handcrafted-scene
            // path or on early exits.
            if(callback != null) {
                callback();
            }
            levelLoadEnumerator = null;
        }

        /// <summary>
        /// In the tutorial, if no restore point exists yet, this creates one at the exit node with
        /// one key and empty counts, and places the body outline there as cachedOutline.
        /// </summary>
        public void SpawnTutorialOutline()
        {
            if(_api.mapgen.isTutorial && !_api.levelProgress.restorePoint.spawned) {
                _api.levelProgress.restorePoint = new ProgressRestoreContainer();
                _api.levelProgress.restorePoint.bottleCount = 0;
                _api.levelProgress.restorePoint.chalkCount = 0;
                _api.levelProgress.restorePoint.chargeCount = 0;
                _api.levelProgress.restorePoint.keyCount = 1;
                _api.levelProgress.restorePoint.recordingsCollected = new List<Recording>();
                _api.levelProgress.restorePoint.recsUsed = 0;
                _api.levelProgress.restorePoint.spawned = true;
                _api.levelProgress.restorePoint.stationUsedCount = null;
                _api.levelProgress.restorePoint.unlockedUpgrade = null;
                _api.levelProgress.restorePoint.xp = 0;

                MapRoom[] puzzleRooms = _api.mapgen.PuzzleRooms.ToArray();
                _api.levelProgress.restorePoint.placement.position = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.ExitNode);
               
                _api.levelProgress.restorePoint.placement.rotation = Quaternion.identity;
                GameObject deathSequenceInstance = Instantiate(sceneControls.deathSequencePrefab, _api.levelProgress.restorePoint.placement.position, _api.levelProgress.restorePoint.placement.rotation);
                deathSequenceInstance.transform.SetParent(_api.mapgen.mapRootTransform);
                cachedOutline = deathSequenceInstance.GetComponent<DeathMonsterReveal>();
                cachedOutline.Clear();
                cachedOutline.EnableBodyOutline();
            }
        }

        /// <summary>
        /// With doNotLoadCharacter set, BoltPrefabs.PlayerEntityStandIn becomes the local entity
        /// and no character is spawned. Otherwise the server player spawns a character tagged with
        /// the local player id, and its transform is kept in playerInstance.
        /// </summary>
        private void SpawnPlayer(Vector3 position, Quaternion rotation)
        {
            if(_api.mapgen.Settings.doNotLoadCharacter) {
                _api.localPlayerEntity = BoltNetwork.Instantiate(BoltPrefabs.PlayerEntityStandIn);
                return;
            }
            var token = new Multiplayer.CharacterCustomizationToken();
            token.playerInfoKey = _api.multiplayer.GetLocalId();
            Multiplayer.PlayerRegistry.serverPlayer.Spawn(token, position, rotation);
            playerInstance = Multiplayer.PlayerRegistry.serverPlayer.character.transform;
        }

        /// <summary>
        /// Plays named cutscene scenes one after another: load from the bundle, show it, wait for
        /// its controller to finish, then unload the scene and bundle and free memory. Empty names
        /// and names without cutscene data are skipped.
        /// </summary>
        private IEnumerator PlayCutscenes(List<string> cutsceneNames, bool fromWin = false)
        {
            // loadedScenes mirrors what is loaded right now, so _UnloadLevel can clean up if a
            // level is torn down mid-cutscene.
            loadedScenes.Clear();

            List<CutsceneController> cutScenes = new List<CutsceneController>();
            _inCutscene = true;
            // Compared by value below, so when the last name also appears earlier, both of those
            // cutscenes are treated as the last one.
            string lastScene = cutsceneNames.Last();
            foreach(string sceneName in cutsceneNames) {
                if(sceneName == string.Empty) {
                    continue;
                }

                MapThemeMeta link = _api.mapgen.GetCutSceneData(sceneName);
                if(link == null) {
                    continue;
                }

                _isLoading = true;
                _api.debug.Log(Time.time + ": Loading Next Cutscene: " + sceneName);
                _api.UI.loadingScreen.ShowLoadingBar(0);
                AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(link.themeBundleName, link.themeSceneName, true);
                // A null load request ends the whole sequence at once, leaving inCutscene set.
                if(request == null) {
                    yield break;
                }

                StartCoroutine(request);
                // loading increments by 1% every 3 seconds
                float lastUpdateTime = Time.time;
                float loadingVal = 0.0f;

                while(!request.IsDone()) {
                    if(Time.time - lastUpdateTime > 3.0f) {
                        lastUpdateTime = Time.time;
                        loadingVal += 0.01f;
                        _api.UI.loadingScreen.ShowLoadingBar(loadingVal);
                    }
                    yield return new WaitForEndOfFrame();
                }
                _api.UI.loadingScreen.ShowLoadingBar(0.8f);

                Scene cutscene = SceneManager.GetSceneByName(link.themeSceneName);
                // The bundle request can report done before the scene itself is marked loaded, so
                // both are awaited.
                while(!cutscene.isLoaded) {
                    yield return new WaitForEndOfFrame();
                }
                _api.UI.loadingScreen.ShowLoadingBar(1);
                _isLoading = false;

                GameObject[] cutSceneRootObjects = cutscene.GetRootGameObjects();
                CutsceneController cutsceneController = null;
                // Every root object is searched, and a controller found under a later root
                // replaces an earlier one.
                foreach(var cutSceneGameObject in cutSceneRootObjects) {
                    var foundController = cutSceneGameObject.GetComponentInChildren<CutsceneController>();
                    if(foundController != null) {
                        cutsceneController = foundController;
                    }
                }
                loadedScenes.Add(cutscene);

                _api.UI.eyelidsController.FadeInEyelids(0.25f);
                yield return new WaitForSeconds(0.5f);
                _api.UI.loadingScreen.HideLoadingBar();
                _api.UI.loadingScreen.HideLoadingScreen();

                // A scene with no controller, or one already done, is shown and left loaded until
                // the end of the sequence instead of being played and unloaded.
                if(!cutsceneController || cutsceneController.isDone) {
                    continue;
                }

                cutsceneController.Setup();

                bool spawnedPlayerController = false;
                // Controllers that ask for it get a playable character at their own pose, or at a
                // TransitionalRoomController's spawn pose on the same object. That character is
                // destroyed after the cutscene ends.
                if(cutsceneController.spawnController) {
                    Vector3 spawnedPosition = cutsceneController.transform.position;
                    Quaternion spawnedRotation = cutsceneController.transform.rotation;

                    TransitionalRoomController transScript = cutsceneController.GetComponent<TransitionalRoomController>();
                    if(transScript != null) {
                        spawnedPosition = transScript.SpawnPosition;
                        spawnedRotation = transScript.SpawnRotation;
                    }

                    SpawnPlayer(spawnedPosition, spawnedRotation);
                    spawnedPlayerController = true;
                }

                while(!cutsceneController.isDone) {
                    yield return new WaitForEndOfFrame();
                }

                _isLoading = true;
                _api.UI.eyelidsController.FadeInEyelids(0.25f);
                yield return new WaitForSeconds(0.5f);
                // The flags tell the loading screen whether this was the last cutscene and whether
                // the sequence comes from the ending.
                _api.UI.loadingScreen.ShowLoadingScreen(false, sceneName == lastScene, fromWin);
                _api.UI.eyelidsController.FadeOutEyelids(0.25f);
                if(spawnedPlayerController && playerInstance != null) {
                    BoltNetwork.Destroy(playerInstance.gameObject);
                }

                while(!_api.UI.loadingScreen.FirstPartComplete) {
                    yield return new WaitForEndOfFrame();
                }

                _api.debug.Log(Time.time + ": Unloading Current Cutscene and related assets");

                // After the scene is unloaded, its bundle is released, unused assets are freed and
                // a GC is forced before the next cutscene loads.
                yield return SceneManager.UnloadSceneAsync(cutscene);
                loadedScenes.Remove(cutscene);
                AssetBundleManager.UnloadAssetBundle(link.themeBundleName);
                yield return Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }

            loadedScenes.Clear();
            _inCutscene = false;
            // Leaves the game in Transition; the caller decides the next state.
            _api.gameState = GameState.Transition;
        }

        /// <summary>
        /// Fills the HUD with the available recordings, the ability list and the doodles. The
        /// ability list is the normal abilities plus the first default upgrade of each playable
        /// character except the last, each stamped with its character index. With four characters,
        /// indexes 0 to 2 are added.
        /// </summary>
        private void SetupMenus()
        {
            var hud = _api.UI.hudDisplay;

            hud.SetupLevelReels(_api.recordingsManager.RecordingsAvailable);

            List<PlayerUpgradeData> abilityData = new List<PlayerUpgradeData>();
            abilityData.AddRange(_api.upgradeData.singlePlayerUpgrades.normalAbilities);
            PlayerUpgradeData ability;
            for(int i = 0; i < _api.upgradeData.playableCharacters.Count - 1; ++i) {
                ability = _api.upgradeData.playableCharacters[i].defaultUpgrades[0];
                ability.chID = i;
                abilityData.Add(ability);
            }

            hud.SetupAbilityInfo(abilityData);
            hud.SetupDoodleInfo(_api.upgradeData.playerDoodles);
        }

        /// <summary>
        /// Raises the level-enter event at most once per load; _LoadLevel and _UnloadLevel clear
        /// the latch.
        /// </summary>
        public void OnLevelEnter()
        {
            if(_levelEntered) {
                return;
            }

            _api.LevelEnterEvent();
            _levelEntered = true;
        }

        #endregion

        #region Saving Loading
        /// <summary>
        /// Marks the level as exited. Campaign also saves with the ReachedExitRoom flag, which
        /// _LoadLevel checks on handcrafted levels.
        /// </summary>
        public void OnLevelExit()
        {
            _levelExited = true;
            if(_api.curGameMode == GameModeType.VERSUS) {
                return;
            }
            SaveProgress(CompletedLevelSectionsType.ReachedExitRoom);
        }

        /// <summary>
        /// Builds the restore point for a death reload from the current outline pose, experience
        /// and inventory. It also resets the progress carry counts and experience for the retry.
        /// cachedOutline must already exist, as it does after the death sequence.
        /// </summary>
        public ProgressRestoreContainer SetupRestoreContainer()
        {
            ProgressRestoreContainer ret = new ProgressRestoreContainer();
            ret.spawned = true;

            ret.placement.position = cachedOutline.transform.position;
            ret.placement.rotation = cachedOutline.transform.rotation;

            ret.xp = _api.statsManager.exp;

            IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
            ret.bottleCount = state.invBottles.CurrAmount;
            ret.chalkCount = state.invChalks.CurrAmount;
            ret.chargeCount = state.invLens.CurrAmount;
            ret.keyCount = state.invKeys.CurrAmount;


            // Carried counts drop to zero, or to one each with the wardrobe augment loaded.
            _api.progressData.curChalks = 0;
            _api.progressData.curCharges = 0;
            _api.progressData.curChargeUsedPercentage = 1.0f;
            _api.progressData.curHealthpacks = 0;
            _api.progressData.curBottles = 0;
            _api.progressData.curKeys = 0;

            if(Helpers.LoadedAugment(_api.localPlayerEntity, PlayerUpgradeType.WardrobeAugment)) {
                _api.progressData.curChalks++;
                _api.progressData.curCharges++;
                _api.progressData.curHealthpacks++;
                _api.progressData.curBottles++;
                _api.progressData.curKeys++;
            }

            _api.statsManager.ResetExp(0);

            // Re-equips as many of the first three equipped upgrades as the unlock tokens cover,
            // in order. With 10 tokens and costs 4, 7, 3: the first is kept (6 left), the second
            // is skipped, the third is kept (3 left).
            if(_api.features.unlockSlotsByLevel && _api.gameManager.IsSinglePlayer) {
                var curEqUpgrades = _api.upgradeData.GetUpgradesFromRefs(_api.progressData.equippedUpgrades);
                if(curEqUpgrades.Count > 0) {
                    // Count how many abilities you have access to...
                    int toConsume = _api.localPlayer.unlockTokenCount;
                    _api.progressData.equippedUpgrades = new PlayerUpgradeRefs();
                    for(int i = 0; i < 3 && i < curEqUpgrades.Count; ++i) {
                        if(toConsume >= curEqUpgrades[i].unlockCost) {
                            _api.progressData.equippedUpgrades.AddRef(curEqUpgrades[i].type, curEqUpgrades[i].id);
                            toConsume -= curEqUpgrades[i].unlockCost;
                        }
                    }
                    // auto remove from the e/q
                }
            }

            // The restore point receives the previously cached unlocked upgrades, and the cache is
            // then refreshed from the current progress.
            ret.unlockedUpgrade = _api.upgradeData.cachedUnlockedUpgrades.DeepClone();
            _api.upgradeData.cachedUnlockedUpgrades = _api.progressData.unlockedUpgrades.DeepClone();

            // The station use counts are rebuilt in placement order, one entry per placed station.
            if(ret.stationUsedCount == null) {
                ret.stationUsedCount = new List<int>();
            }
            else {
                ret.stationUsedCount.Clear();
            }

            foreach(RecordingStationController station in _api.stationsManager.placedStations) {
                ret.stationUsedCount.Add(station.state.count);
            }

            // On a chapter's first level, collected recordings are split. Every valid one goes
            // into the restore point, while only the first totalRecsSpent valid ones (and with
            // processing stations, only processed ones) stay in the level progress. With 4
            // collected and 2 spent, at most 2 are kept there.
            if(_api.mapgen.isStartingChapter) {
                _api.levelProgress.recordingsCollected.Clear();
                int spent = _api.pickups.totalRecsSpent;
                int i = 0;
                for(int j = 0; j < state.invRecs.curCollectedCount; ++j) {
                    int recID = state.invRecs.Collected[j];
                    Recording collectRec = _api.recordingsManager.RecordingFromId(recID);
                    if(collectRec == null) {
                        continue;
                    }

                    Recording copy = collectRec.DeepClone();
                    if(_api.features.useProcessingStations) {
                        copy.state = (RecordingProcessedState) state.invRecs.processedState[j];
                        if(i < spent && copy.state != RecordingProcessedState.Unprocessed) {
                            _api.levelProgress.recordingsCollected.Add(copy);
                            ++i;
                        }
                        ret.recordingsCollected.Add(copy);
                    }
                    else {
                        if(i < spent) {
                            _api.levelProgress.recordingsCollected.Add(copy);
                            ++i;
                        }
                        ret.recordingsCollected.Add(copy);
                    }
                }
            }
            ret.recsUsed = _api.pickups.savedRecsSpent;
            return ret;
        }

        /// <summary>
        /// Writes the live level state into progress, advances the campaign when the type is
        /// CompletedLevel, and then saves both stats and the save file. Every exit, checkpoint and
        /// win path calls this.
        /// </summary>
        public void SaveProgress(CompletedLevelSectionsType type = CompletedLevelSectionsType.CompletedLevel)
        {
            _api.UI.hudDisplay.ShowSavingOnTimer();

            _api.levelProgress.AddFlag(type);
            
            // In a safe room the current room becomes the respawn room, clamped to 0 through
            // totalRoomCount + 2. With 10 rooms an ID of 15 is stored as 12.
            if(_api.inSafeRoom && type == CompletedLevelSectionsType.ReachedSafeRoom) {
                MapRoom curRoom = _api.mapgen.GetRoom(_api.localPlayerEntity.transform.position);
                if(curRoom != null) {
                    int idx = _api.mapgen.GetRoomID(curRoom);
                    idx = Mathf.Clamp(idx, 0, _api.mapgen.Settings.totalRoomCount + 2);
                    _api.levelProgress.spawnRoomID = idx;
                }
            }
            // Puzzle and treasure state are captured only on generated maps outside cutscenes.
            // Only the first puzzle room's controller is saved, and only once its puzzle has
            // started.
            if(!_api.mapgen.Settings.isOverridingMapgen && !_api.gameManager.inCutscene) {
                var puzzleRooms = _api.mapgen.PuzzleRooms;
                if(puzzleRooms.Count() > 0) {
                    var controller = puzzleRooms.First().model.GetComponent<PuzzleController>();
                    if(controller && controller.hasStarted) {
                        _api.levelProgress.puzzleState = controller.GenerateSaveState();
                    }
                }

                var treasureRooms = _api.mapgen.TreasureRooms;
                if(treasureRooms.Count() > 0) {
                    _api.levelProgress.treasureStates.Clear();
                    foreach(MapRoom room in treasureRooms) {
                        var tcontroller = room.model.GetComponent<TreasureRoomController>();
                        if(tcontroller) {
                            TreasureRoomSaveState state = tcontroller.GenerateSaveState();
                            if(state != null) {
                                _api.levelProgress.treasureStates.Add(state);
                            }
                        }
                    }
                }
            }

            if(_api.localPlayerEntity != null) {
                IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
                // The saved recording list is replaced only when the player holds at least one. An
                // empty inventory leaves the earlier list in place.
                if(state.invRecs.curCollectedCount > 0) {
                    _api.levelProgress.recordingsCollected.Clear();
                    for(int i = 0; i < state.invRecs.curCollectedCount; ++i) {
                        int recID = state.invRecs.Collected[i];
                        Recording collectRec = _api.recordingsManager.RecordingFromId(recID);
                        if(collectRec == null) {
                            continue;
                        }

                        Recording copy = collectRec.DeepClone();
                        if(_api.features.useProcessingStations) {
                            copy.state = (RecordingProcessedState) state.invRecs.processedState[i];
                        }
                        _api.levelProgress.recordingsCollected.Add(copy);
                    }
                }

                _api.progressData.curChalks = state.invChalks.CurrAmount;
                _api.progressData.curBottles = state.invBottles.CurrAmount;
                _api.progressData.curKeys = state.invKeys.CurrAmount;
                _api.progressData.curCharges = state.invLens.CurrAmount;
                _api.progressData.curChargeUsedPercentage = state.invLens.chargeUsedPercentage;
                _api.progressData.curHealthpacks = state.invLens.numHealthpacks;
                // Pickup totals are halved with integer division before being added, so 5 pickups
                // add 2.
                _api.levelProgress.collectedChksCount += state.invChalks.totalPickedUp / 2;
                _api.levelProgress.collectedBotsCount += state.invBottles.totalPickedUp / 2;
                _api.levelProgress.collectedLensCount += state.invLens.totalPickedUp / 2;
            }
            if(_api.features.useProcessingStations) {
                if(_api.levelProgress.stationUsedCounts != null) {
                    _api.levelProgress.stationUsedCounts.Clear();
                }
                else {
                    _api.levelProgress.stationUsedCounts = new List<int>();
                }
                int i = 0;
                foreach(RecordingStationController station in _api.stationsManager.placedStations) {
                    _api.levelProgress.stationUsedCounts.Add(station.state.count);
                    ++i;
                }
            }

            // Only clues the player clicked are kept.
            _api.levelProgress.collectedClues.Clear();
            foreach(DoodlePhraseController transform in _api.wallAttachments.curLevelClues) {
                if(transform.Clicked) {
                    _api.levelProgress.collectedClues.Add(transform.data);
                }
            }

            _api.levelProgress.doodlesPlaced.Clear();
            var doodles = _api.wallAttachments.playerDoodles;
            // Doodles whose parent is tagged Illusion are left out of the save.
            doodles = doodles.Where((DoodleController d) => { return d.transform.parent.tag != "Illusion"; });
            foreach(DoodleController doodle in doodles) {
                SavedTransform data = new SavedTransform();
                data.id = doodle.id;
                data.position = doodle.transform.position;
                data.rotation = doodle.transform.rotation;
                _api.levelProgress.doodlesPlaced.Add(data);
            }

            // One entry per door with an ID: 1 if unlocked, 0 if not. Puzzle and treasure doors
            // store their deposit count instead.
            _api.levelProgress.unlockedDoors.Clear();
            foreach(DoorController door in _api.doorsManager.doors) {
                if(door.id == -1) {
                    continue;
                }

                int amt = 0;
                if(door.hasUnlocked) {
                    amt = 1;
                }
                if(door.type == MapRoomType.PuzzleRoom || door.type == MapRoomType.TreasureRoom) {
                    amt = door.doorDepositCount;
                }

                _api.levelProgress.unlockedDoors.Add(amt);
            }

            _api.upgradeData.Save();

            // A finished level is archived. Before level 13, on a level that is not a chapter
            // start, the next vanquished character is chosen and added to the vanquished list.
            if(type == CompletedLevelSectionsType.CompletedLevel) {
                _api.progressData.completedLevels.Add(_api.levelProgress);
                KillableCharType pursuer = _api.levelProgress.pursuerPersona;

                if(!_api.mapgen.isStartingChapter && _api.progressData.curLevel < 13) {
                    pursuer = DetermineNextVanquishedCharacter();
                    _api.progressData.vanquishedCharacters.Add(pursuer);

                    // Evelyn's curse scales every carried count and rounds down. With a modifier
                    // of 0.5, 5 chalks become 2.
                    if(pursuer == KillableCharType.Evelyn) {
                        _api.progressData.curChalks = Mathf.FloorToInt(_api.progressData.curChalks * _api.swarmManager.curseEvelynModifier);
                        _api.progressData.curBottles = Mathf.FloorToInt(_api.progressData.curBottles * _api.swarmManager.curseEvelynModifier);
                        _api.progressData.curKeys = Mathf.FloorToInt(_api.progressData.curKeys * _api.swarmManager.curseEvelynModifier);
                        _api.progressData.curCharges = Mathf.FloorToInt(_api.progressData.curCharges * _api.swarmManager.curseEvelynModifier);
                        _api.progressData.curHealthpacks = Mathf.FloorToInt(_api.progressData.curHealthpacks * _api.swarmManager.curseEvelynModifier);
                    }
                }

                // Below level 15 the next level starts with the chosen pursuer, and curLevel
                // advances. A chapter start carries its placed doodles into the next level.
                if(_api.progressData.curLevel < 15) {
                    LevelProgresData newData = new LevelProgresData(pursuer);
                    if(_api.mapgen.isStartingChapter) {
                        newData.doodlesPlaced = _api.levelProgress.doodlesPlaced.ToList();
                    }

                    _api.progressData.curLevelProgress = newData;
                    ++_api.progressData.curLevel;
                }
            }

            // Once the player has recovered at the outline, the restore point is dropped so later
            // loads do not place it again.
            if(_api.levelProgress.restorePoint.spawned && cachedOutline && cachedOutline.recovery.hasRecovered) {
                _api.levelProgress.restorePoint.spawned = false;
            }

            _api.statsManager.Save();

            _api.saveWrapper.progressData = _api.progressData.DeepClone();
            ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
        }
        #endregion

        /// <summary>
        /// Gathers the recordings placed in the current movie for this chapter, plus the recordings
        /// archived two completed levels back and the current level's. Chapter n uses five clip
        /// slots from n * 5; level 6 reads slots 15 to 19. A clip number of -1 marks an empty slot.
        /// </summary>
        public KillableCharType DetermineNextVanquishedCharacter()
        {
            MovieSaveData movie = _api.progressData.currentMovieSave;
            int pursuerIdx = Mathf.FloorToInt((float) (_api.progressData.curLevel / 2)) * 5;
            List<Recording> placedRecs = new List<Recording>();
            for(int i = 0; i < 5; ++i) {
                int clipID = movie.clipNumbers[pursuerIdx + i];
                if(clipID != -1) {
                    Recording rec = _api.charactersData.GetRecording(movie.killableTypes[pursuerIdx + i], clipID);
                    placedRecs.Add(rec);
                }
            }

            List<Recording> archivedRecs = new List<Recording>();
            archivedRecs.AddRange(_api.progressData.completedLevels[_api.progressData.completedLevels.Count - 2].recordingsCollected);
            archivedRecs.AddRange(_api.levelProgress.recordingsCollected);

            return DetermineNextVanquishedCharacter(placedRecs, archivedRecs);
        }

        public KillableCharType DetermineNextVanquishedCharacter(List<Recording> pickedRecs, List<Recording> archivedRecs)
        {
            // Include every possible pursuer
            HashSet<KillableCharType> candidates = new HashSet<KillableCharType>() { KillableCharType.Alice, KillableCharType.Dahlia, KillableCharType.Evelyn, KillableCharType.Ivy, KillableCharType.Katherine, KillableCharType.Vesper };

            // Only pursuers not yet vanquished are candidates.
            Dictionary<KillableCharType, int> weights = new Dictionary<KillableCharType, int>();
            foreach(KillableCharType candidate in candidates) {
                if(!_api.progressData.vanquishedCharacters.Contains(candidate)) {
                    weights.Add(candidate, 0);
                }
            }

            // Each picked recording adds 10 to its pursuer and each archived one adds 1. Rose
            // recordings and nulls are skipped, and other non-candidates are logged and skipped.
            foreach(Recording rec in pickedRecs) {
                if(rec == null || rec.type == KillableCharType.Rose) {
                    continue;
                }
                if(!weights.ContainsKey(rec.type)) {
                    Debug.LogWarning("Recording " + rec.resourcePath + " should not be in the level");
                    continue;
                }
                weights[rec.type] += 10;
            }

            foreach(Recording rec in archivedRecs) {
                if(!weights.ContainsKey(rec.type)) {
                    if(rec.type != KillableCharType.Rose) {
                        Debug.LogWarning("Recording " + rec.resourcePath + " should not be in the level");
                    }
                    continue;
                }
                weights[rec.type]++;
            }

            // The lowest weight wins; because the comparison is >=, a tie goes to the later key in
            // dictionary order. With Alice 12, Dahlia 0 and Ivy 0, one of Dahlia or Ivy is chosen.
            // With no candidates left, Vesper is returned.
            if(weights.Count > 0) {
                KillableCharType ret = KillableCharType.Vesper;
                int minVal = int.MaxValue;

                foreach(KillableCharType key in weights.Keys) {
                    if(minVal >= weights[key]) {
                        minVal = weights[key];
                        ret = key;
                    }
                }
                return ret;
            }
            return KillableCharType.Vesper;
        }

        #region Win Section
        public void OnWinLevel()
        {
            StartCoroutine(_Win());
        }

        /// <summary>
        /// After a one-second pause and an eyelid fade, a chapter's first level unloads and reloads
        /// on the kept map. Any other level unloads with the map torn down, so the next one is
        /// generated.
        /// </summary>
        private IEnumerator _Win()
        {
            _api.gameState = GameState.Transition;

            yield return new WaitForSeconds(1.0f);

            _api.UI.eyelidsController.FadeInEyelids(0.25f);
            if(_api.mapgen.isStartingChapter && !_api.mapgen.isFinalLevel) {
                yield return _UnloadLevel(true, true);
            }
            else {
                yield return _UnloadLevel(false, true);
            }
        }
        #endregion

        #region Death Section

        /// <summary>
        /// Hard-coded to false.
        /// </summary>
        public bool isDemoMode { get { return false; } }

        /// <summary>
        /// Latch that keeps the death sequence from running twice. _LoadLevel clears it when a
        /// level is ready.
        /// </summary>
        private bool _isDead = false;
        /// <summary>
        /// Body outline from the latest death, restore point or tutorial. It is destroyed on a new
        /// death and on unload.
        /// </summary>
        private DeathMonsterReveal cachedOutline;

        /// <summary>
        /// Death is only tracked in single player.
        /// </summary>
        public bool IsDead {
            get {
                return _api.gameManager.IsSinglePlayer && _isDead;
            }
        }

        public void OnPlayerDeath(DeathType deathType)
        {
            Debug.Log("Executing Player Death Event");
            StartCoroutine(PlayPlayerDeath(deathType));
        }

        /// <summary>
        /// Ignored while an unload is already running. Otherwise it reloads the level on the kept
        /// map as a non-win.
        /// </summary>
        public void ForceRestart()
        {
            if(levelUnloadEnumerator != null) {
                return;
            }

            _api.gameState = GameState.Transition;
            levelUnloadEnumerator = _UnloadLevel(true, false);
            StartCoroutine(levelUnloadEnumerator);
        }

        /// <summary>
        /// Runs the death animation for the given cause, then unloads. A hardcore run invalidates
        /// the save and goes to the menu; any other run reloads the level on the kept map.
        /// </summary>
        private IEnumerator PlayPlayerDeath(DeathType deathType = DeathType.Monster)
        {
            if(_isDead) {
                yield break;
            }
            _api.debug.Log("Begin Player Death Sequence for type: " + deathType);
            _isDead = true;
            _api.localPlayerEntity.GetState<IPlayerState>().isKilling = true;

            _api.gameState = GameState.Transition;
            _levelExited = true;


            _api.UI.hudDisplay.HideAllMessageHintLine();
            _api.UI.hudDisplay.HideAllGUISection();
            _api.UI.hudDisplay.ClearAllStatusEffect();
            _api.subtitles.StopAllAudio();

            // Removes the outline of any earlier death before a new one is placed.
            if(cachedOutline) {
                Destroy(cachedOutline.gameObject);
            }

            if(_api.localPlayer.swapped)
                yield return new WaitForSeconds(0.75f);

            switch(deathType) {
                case DeathType.Monster:
                case DeathType.Mannequin:
                    
                    Transform targetTransform = _api.localPlayerEntity.transform;
                    Vector3 castPos = targetTransform.position + Vector3.up;
                    Quaternion bestRot = Quaternion.identity;
                    float longest = -1.0f;
                    // Tests headings from 0 to 179 degrees, one degree apart, skipping those
                    // within 30 degrees of the player's rotation. It keeps the heading whose ray
                    // from one unit above the player hits farthest away, which faces the reveal
                    // into the most open space.
                    for(int i = 0; i < 180; ++i) {
                        Quaternion rotTest = Quaternion.identity * Quaternion.AngleAxis(i, Vector3.up);
                        if(Quaternion.Angle(rotTest, targetTransform.rotation) < 30) {
                            continue;
                        }
                        Vector3 dir = rotTest * Vector3.forward;
                        Ray ray = new Ray(castPos, dir);
                        RaycastHit hit;
                        if(Physics.Raycast(ray, out hit)) {
                            if(hit.distance > longest) {
                                bestRot = rotTest;
                                longest = hit.distance;
                            }
                        }
                    }

                    Vector3 placementPos = targetTransform.position;
                    // The sequence is placed at floor height under the player.
                    placementPos.y = 0;

                    GameObject deathSequenceInstance = Instantiate(sceneControls.deathSequencePrefab, placementPos, bestRot);
                    yield return new WaitForEndOfFrame();  // wait for it to initially enable the skinned meshes

                    deathSequenceInstance.transform.SetParent(_api.mapgen.mapRootTransform);
                    cachedOutline = deathSequenceInstance.GetComponent<DeathMonsterReveal>();

                    if(deathType == DeathType.Mannequin) {
                        yield return cachedOutline.KillPlayer(_api.localPlayerEntity.GetComponent<PlayerController.PlayerController>(), AI.MonsterScareType.Mannequin);
                    }
                    else {
                        yield return cachedOutline.KillPlayer(_api.localPlayerEntity.GetComponent<PlayerController.PlayerController>(), _api.swarmManager.focus.scareType);
                    }

                    _api.UI.eyelidsController.Kill();

                    yield return new WaitForSeconds(5.0f);
                    // On the final level the death menu is shown instead of the death screen and
                    // unload, unless the feature flag turns that popup off.
                    if(_api.mapgen.isFinalLevel && !_api.features.doNotPopupOnFinalBossFightDeath) {
                        _api.localPlayer.StartInGameMenu(GameState.DeathUI);
                        cachedOutline.Clear();
                        yield break;
                    }
                    _api.UI.eyelidsController.StartDeathScreen();
                    yield return new WaitForSeconds(7.0f);

                    cachedOutline.Clear();
                    break;
                case DeathType.Explosion:
                case DeathType.Fire:

                    // spawn the monster death chamber prefab on, but don't transfer control
                    GameObject deathOutlineInstance = Instantiate(sceneControls.deathSequencePrefab, _api.localPlayerEntity.transform.position, _api.localPlayerEntity.transform.rotation);
                    deathOutlineInstance.transform.SetParent(_api.mapgen.mapRootTransform);
                    cachedOutline = deathOutlineInstance.GetComponent<DeathMonsterReveal>();
                    cachedOutline.Clear();
                    cachedOutline.PlayDeathSFX(deathType);

                    _api.swarmManager.lensDamage.Shock();
                    _api.swarmManager.LensDamageStart(false);

                    PlayerController.PlayerController pCon = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
                    pCon.state.isKilling = true;

                    pCon.DoDeathAnimation();

                    yield return new WaitForSeconds(5.0f);
                    _api.swarmManager.lensDamage.ToggleFireDamage(false, false);
                    _api.UI.eyelidsController.StartDeathScreen();
                    yield return new WaitForSeconds(7.0f);

                    break;
                default:
                    break;
            }

            _api.debug.Log("Comleted Death animation sequence, starting level unload");

            if(_api.progressData.isHardcore) {
                _api.saveWrapper.hasValidSave = false;
                yield return _UnloadLevel(false, false);
            }
            else {
                yield return _UnloadLevel(true);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing if an unload is already running. Otherwise it stops any running load and
        /// unloads to the menu without a reload.
        /// </summary>
        public void OnPlayerQuit()
        {
            if(levelUnloadEnumerator != null) {
                return;
            }
            if(levelLoadEnumerator != null) {
                StopCoroutine(levelLoadEnumerator);
                levelLoadEnumerator = null;
            }

            _api.gameState = GameState.Transition;

            if(_api.subtitles != null) {
                _api.subtitles.StopAllAudio();
            }

            _api.UI.eyelidsController.CloseEyelids(0.15f);
            levelUnloadEnumerator = _UnloadLevel(false);
            StartCoroutine(levelUnloadEnumerator);
        }

        /// <summary>
        /// Handle that stops the ending from starting twice; _WinGame clears it at the end.
        /// </summary>
        IEnumerator winIenu;

        public void OnWinGame()
        {
            if(winIenu != null) {
                return;
            }

            _api.gameState = GameState.Transition;

            winIenu = _WinGame();
            StartCoroutine(winIenu);
        }

        /// <summary>
        /// Ending sequence: play the closing message, store the movie with its thumbnail, unload
        /// any handcrafted scene, play the outro cutscenes and credits, then invalidate the save
        /// and return to the menu.
        /// </summary>
        private IEnumerator _WinGame()
        {
            _api.UI.eyelidsController.FadeInEyelids(0.25f);
            if(_api.progressData.burnedEndMovie) {
                _api.subtitles.PlayWithAudioEffect("Thisshouldbeaneasy");
            }
            else {
                _api.subtitles.PlayWithAudioEffect("Allmessageshavebeendeleted");
            }
            // The thumbnail ID is the last vanquished character's position plus 6 if the movie was
            // burned. Burned with Ivy gives 10; unburned with Alice gives 1.
            int burntOffset = _api.progressData.burnedEndMovie ? 6 : 0;
            int characterPos = GetCharacterPos(_api.progressData.lastVanquished);
            _api.progressData.currentMovieSave.thumbnailID = burntOffset + characterPos;
            _api.saveWrapper.movies.Add(_api.progressData.currentMovieSave);

            while(!_api.subtitles.IsDonePlayingEffect) {
                yield return new WaitForEndOfFrame();
            }

            if(playerInstance != null) {
                BoltNetwork.Destroy(playerInstance.gameObject);
            }

            _api.UI.hudControls.TurnOffHUD(false);

            _api.UI.loadingScreen.ShowLoadingScreen(true, false, false);
            if(curLevelSettings != null && curLevelSettings.mapgenSettings.isOverridingMapgen && staticLevelScene.isLoaded) {
                MapThemeMeta link = _api.mapgen.GetCutSceneData(staticLevelScene.name);
                yield return SceneManager.UnloadSceneAsync(staticLevelScene);
                AssetBundleManager.UnloadAssetBundle(link.themeBundleName);
                yield return Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }

            yield return PlayCutscenes(sceneControls.outroSceneList, true);

            _api.UI.eyelidsController.FadeInEyelids(0.25f);

            yield return new WaitForSeconds(1.0f);
            _api.UI.loadingScreen.HideLoadingScreen();
            _api.UI.eyelidsController.FadeOutEyelids(0.25f);
            yield return _api.UI.credits.ShowCreditsSequence(false);
            _api.UI.eyelidsController.FadeInEyelids(0.25f);
            yield return new WaitForEndOfFrame();
            _api.saveWrapper.hasValidSave = false;
            yield return _UnloadLevel(false, true);
            // The play count is read before it is incremented, so a first completion shows the
            // first-time message.
            if(_api.statsManager.GetStat(StatisticType.spPlayCount) > 0) {
                _api.UI.mainMenu.ShowMenuMessage("complete");
            }
            else {
                _api.UI.mainMenu.ShowMenuMessage("completefirst");
            }

            _api.statsManager.AddToStat(StatisticType.spPlayCount);
            _api.statsManager.EndGameChecks();
            winIenu = null;
        }

        /// <summary>
        /// Gives each pursuer a position from 1 to 6 for the thumbnail ID; any other type gives 0.
        /// </summary>
        int GetCharacterPos(KillableCharType type)
        {
            switch(type) {
                case KillableCharType.Alice:
                    return 1;
                case KillableCharType.Dahlia:
                    return 2;
                case KillableCharType.Evelyn:
                    return 3;
                case KillableCharType.Ivy:
                    return 4;
                case KillableCharType.Katherine:
                    return 5;
                case KillableCharType.Vesper:
                    return 6;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Handle to the running unload. While it is set, OnPlayerQuit and ForceRestart do nothing.
        /// It is cleared at the end of _UnloadLevel.
        /// </summary>
        IEnumerator levelUnloadEnumerator;

        /// <summary>
        /// Saves, tears the level down and chooses what comes next. reloadLevel reloads on the kept
        /// map, and won marks a level win; together with the level number and game mode they select
        /// one of four endings below.
        /// </summary>
        private IEnumerator _UnloadLevel(bool reloadLevel, bool won = false)
        {
            // Stored before saving because a win's SaveProgress advances curLevel.
            int previousLevel = _api.progressData.curLevel;

            _api.UI.hudDisplay.FinishObjective();
            _api.UI.hudDisplay.HideAllGUISection();
            _api.tutorialManager.StopAllCoroutines();

            // The save depends on the case. A win saves as completed. A generated-level death
            // counts a kill in halls or normal rooms, then either stores a restore point or, in a
            // safe room, saves a checkpoint. Other cases just write stats and the save file.
            if(BoltNetwork.IsRunning && _api.gameManager.IsSinglePlayer) {
                if(won) {
                    _api.statsManager.EndLevelChecks(won);
                    SaveProgress(CompletedLevelSectionsType.CompletedLevel);
                } else if(!_api.mapgen.Settings.isOverridingMapgen) {
                    if(!_isLoading) {
                        MapNode endNode = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);
                        if(endNode != null) {
                            if(endNode.type == NodeType.Hall || (endNode.type == NodeType.Room && endNode.containedInRoom.type == MapRoomType.NormalRoom)) {
                                ++_api.levelProgress.numKilled;
                            }
                        }
                    }
                    if(reloadLevel && !_api.mapgen.isFinalLevel) {
                        _api.levelProgress.restorePoint = SetupRestoreContainer();

                        _api.statsManager.Save();

                        _api.saveWrapper.progressData = _api.progressData.DeepClone();
                        ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
                    } else if(_api.ambientMusic.isInSafeRoom && !_api.gameManager.inCutscene) {
                        SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
                    }
                } else {
                    _api.statsManager.Save();
                    ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
                }
            }
            else {
                _api.statsManager.Save();
                ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
            }

            if(cachedOutline) {
                Destroy(cachedOutline.gameObject);
            }

            if(_api != null) {
                _api.localPlayer.paused = false;
            }

            if(_api.LevelLoadStartEvent != null) {
                // The load-start event fires only when another level will load, so IsLoading stays
                // true through the teardown.
                if(reloadLevel || (won && previousLevel != 15)) {
                    _api.LevelLoadStartEvent();
                }
            }

            // Scene and cutscene cleanup runs only when the unload-start event has a subscriber.
            if(_api.LevelUnloadStartEvent != null) {
                _api.LevelUnloadStartEvent();

                yield return new WaitForSeconds(0.5f);

                if(playerInstance != null) {
                    BoltNetwork.Destroy(playerInstance.gameObject);
                }

                if(curLevelSettings != null && curLevelSettings.mapgenSettings.isOverridingMapgen && staticLevelScene.isLoaded) {
                    MapThemeMeta link = _api.mapgen.GetCutSceneData(staticLevelScene.name);
                    yield return SceneManager.UnloadSceneAsync(staticLevelScene);
                    AssetBundleManager.UnloadAssetBundle(link.themeBundleName);
                }

                // If the level is torn down mid-cutscene, any running load is stopped and every
                // loaded cutscene scene and bundle is unloaded.
                if(inCutscene && loadedScenes.Count > 0) {
                    if(levelLoadEnumerator != null) {
                        StopCoroutine(levelLoadEnumerator);
                        levelLoadEnumerator = null;
                    }

                    foreach(Scene cutscene in loadedScenes) {
                        MapThemeMeta link = _api.mapgen.GetCutSceneData(cutscene.name);
                        yield return SceneManager.UnloadSceneAsync(cutscene);
                        AssetBundleManager.UnloadAssetBundle(link.themeBundleName);
                    }

                    loadedScenes.Clear();
                    _inCutscene = false;
                    _isLoading = false;
                }
            }

            _levelExited = true;
            _levelEntered = false;
            _levelLoaded = false;

            if(_api.LevelUnloadProcessEvent != null) { _api.LevelUnloadProcessEvent(); }
            yield return new WaitForSeconds(0.5f);
            if(_api.LevelUnloadEndEvent != null) { _api.LevelUnloadEndEvent(); }

            _api.abilities.CleanUp();

            // A campaign win on a level other than 15 that is not a reload tears the map and theme
            // down and then generates the next level.
            if(!reloadLevel && won && previousLevel != 15 && _api.curGameMode == GameModeType.CAMPAIGN) {
                // Setup the next level but do not uload it as well as do not show start button
                _api.recordingsManager.CleanUp();
                // Manager cleanup happens before the map reset and theme unload.
                _api.stationsManager.CleanUp();
                _api.upgradeData.Cleanup();
                _api.charactersData.Cleanup();
                yield return _api.mapgen.ResetLevel(_api.progressData.curLevel == 15);
                yield return _api.mapgen.UnloadTheme();
                yield return Resources.UnloadUnusedAssets();
                System.GC.Collect();
                yield return new WaitForSeconds(1.0f);
                StartCoroutine(_LoadLevel());
            }
            else if(reloadLevel && won && _api.curGameMode == GameModeType.CAMPAIGN) {
                // A chapter's first-level win reloads on the kept map; SaveProgress has already
                // advanced to the next level.
                _api.recordingsManager.CleanUp();
                
                System.GC.Collect();
                yield return new WaitForSeconds(1.0f);
                StartCoroutine(_LoadLevel(doNotClear: true));
            }
            else if(reloadLevel) {
                // Load a level but don't show start button
                System.GC.Collect();
                // A death or forced restart reloads the same settings on the kept map and skips
                // intro cutscenes.
                yield return new WaitForSeconds(1.0f);
                StartCoroutine(_LoadLevel(curLevelSettings, killedLastGame: true, doNotClear: true));
            }
            // Show Start GUI
            else {

                // Otherwise the run returns to the menu: the map and theme are torn down, Bolt is
                // shut down, the menu is shown and the mode's menu is opened.
                _api.UI.loadingScreen.ShowLoadingScreen(true, false, false);
                _api.UI.eyelidsController.FadeOutEyelids(0.25f);
                _api.recordingsManager.CleanUp();
                _api.stationsManager.CleanUp();
                yield return _api.mapgen.ResetLevel(true);
                yield return _api.mapgen.UnloadTheme();
                yield return new WaitForEndOfFrame();
                if(BoltNetwork.IsRunning) {
                    _api.gameManager.BoltShutdown();
                }
                _api.upgradeData.Cleanup();
                _api.charactersData.Cleanup();
                yield return Resources.UnloadUnusedAssets();
                System.GC.Collect();
                yield return new WaitForSeconds(1.0f);
                sceneControls.mainMenuGO.SetActive(true);
                sceneControls.mainMenuCam.gameObject.SetActive(true);
                _api.UI.hudControls.TurnOffHUD(false);
                _api.UI.loadingScreen.HideLoadingScreen();

                

                if(_api.curGameMode == GameModeType.CAMPAIGN) {
                    _api.UI.mainMenu.Reset(true);

                    // The failure message is shown after a hardcore loss with at least one kill
                    // recorded.
                    if(!won && _api.progressData.isHardcore && _api.progressData.numKilled > 0) {
                        _api.UI.mainMenu.ShowMenuMessage("spfail");
                    }

                    yield return new WaitForSeconds(2f);
                }
                else if(_api.curGameMode == GameModeType.VERSUS) {
                    // Versus restores the background-running option from the DisplayMode
                    // preference: 1 keeps the game running unfocused, anything else does not.
                    int initValue = PlayerPrefs.GetInt("DisplayMode");
                    if(initValue == 1) {
                        Application.runInBackground = true;
                    }
                    else {
                        Application.runInBackground = false;
                    }
                    _api.UI.mainMenu.Reset(true);
                    _api.UI.mainMenu.OpenMPMenu();

                    yield return new WaitForSeconds(1.0f);
                }

                _api.UI.eyelidsController.OpenEyelids(0.15f);
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }

            // Lens damage effects and the loading flag are reset on every path, including those
            // that started a new load.
            _api.swarmManager.lensDamage.SetShatterEffect(0);
            _api.swarmManager.lensDamage.ToggleFireDamage(false, false);
            _isLoading = false;
            levelUnloadEnumerator = null;
        }

        #region PauseGameplay

        /// <summary>
        /// Frees the cursor. The whole game is paused only when global pausing is enabled;
        /// otherwise only the local player is marked paused.
        /// </summary>
        public void OnPauseGame()
        {
            _api.localPlayer.paused = true;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            if(_api.enableGlobalPausing) {

                Debug.Log("Pausing the Game Globally");

                _api.GamePause();
            }
        }

        /// <summary>
        /// Mirrors OnPauseGame: it locks and hides the cursor, and resumes global play only when
        /// global pausing is enabled.
        /// </summary>
        public void OnUnpauseGame()
        {

            _api.localPlayer.paused = false;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            if (_api.enableGlobalPausing) {
                _api.GameUnpause();
            }
        }
        #endregion
    }
}

/*
 * Runs one networked player character. Each rendered frame, Update does local upkeep against the
 * replicated IPlayerState: augment refills, the doodle preview, flashlight charge, fire damage,
 * mannequin effects, lens healing and hide effects. Bolt's SimulateController turns latched input
 * into a PlayerCommand. ExecuteCommand replays that command to move the character through
 * PlayerMotor and, on a command's first execution only, to resolve interaction, chalk, abilities,
 * sight swap, flash, scanner and light toggling. Input flags set in PollKeys stay set until
 * SimulateController copies them into a command, so a press between simulation ticks is not lost.
 * Awake spawns the helper objects, Attached seeds state and registers callbacks, and Detached
 * destroys the helpers again.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Bolt;
using Dollhouse.Mapgen;
using Dollhouse.AI;

namespace Dollhouse.PlayerController
{
    /// <summary>
    /// Every gameplay value that other peers must see lives in the Bolt state (state.inv*,
    /// isSlowed, invisible and so on). The private fields below are per-copy timers, caches and
    /// input latches that each machine keeps for itself.
    /// </summary>
    public class PlayerController : EntityBehaviour<IPlayerState>
    {
        /// <summary>
        /// The inspector default is replaced in Awake by the stored "MouseSensitivity" preference
        /// (fallback 10) and re-read every frame while paused. A change made in a settings menu
        /// therefore applies as soon as play resumes.
        /// </summary>
        [Header("Mouse Movemvent Section")]
        private float MOUSE_SENSEITIVITY = 10f;
        /// <summary>
        /// Degree bounds that PollKeys clamps rotPitch into. When character movement is locked, the
        /// upper bound drops by 15, so a maxPitch of 60 allows only 45.
        /// </summary>
        [SerializeField, Range(-85.0f, 0.0f)]
        float minPitch;
        [SerializeField, Range(0f, 85.0f)]
        float maxPitch;

        /// <summary>
        /// Minimum gap in seconds between two ability scroll steps. scrollHitTime holds the
        /// earliest Time.time at which the next step may happen, so a step at 10.0 with 0.4 blocks
        /// scrolling until 10.4.
        /// </summary>
        [SerializeField, Range(0.17f, 0.5f)]
        private float scrollDebounce = 0.4f;
        private float scrollHitTime = 0f;

        /// <summary>
        /// Awake instantiates this prefab, parents it to the player and deactivates it. SightSwapOn
        /// and SightSwapOff toggle it, and RevealTarget checks its active flag.
        /// </summary>
        [SerializeField]
        private GameObject mainCameraPrefab;
        /// <summary>
        /// Inspector data saved under the name interactController still loads into this field
        /// through FormerlySerializedAs. Its InteractController becomes intControl.
        /// </summary>
        [SerializeField, FormerlySerializedAs("interactController")]
        private GameObject interactCheckerPrefab;
        /// <summary>
        /// Awake instantiates this prefab once and calls Setup on it with this entity. Detached
        /// destroys it.
        /// </summary>
        [SerializeField]
        private GameObject marieAugmentPrefab;

        /// <summary>
        /// Length of the interaction raycast that DoInteractFocus uses when features.proximity is
        /// off.
        /// </summary>
        [Header("Player Interaction Section")]
        [SerializeField]
        private float maxInteractDist;
        /// <summary>
        /// Layer mask for that raycast. Attached adds the Player layer in multiplayer, and
        /// KillKnifeOn and KillKnifeOff add and remove the Monster layer with bitwise OR and
        /// AND-NOT.
        /// </summary>
        [SerializeField]
        private LayerMask interactioMask;
        /// <summary>
        /// Awake spawns the preview from this prefab and parks it 1000 units below the origin
        /// whenever it is hidden.
        /// </summary>
        [SerializeField]
        private GameObject doodlePreviewPrefab;
        /// <summary>
        /// The single preview instance that DoDoodlePreview moves, shows and hides.
        /// </summary>
        private DoodlePreviewController doodlePreviewer;
        /// <summary>
        /// Played to the controlling player when DoSightSwap starts a health pack.
        /// </summary>
        [SerializeField]
        private AudioClip lensRepairClip;
        /// <summary>
        /// Base time in seconds for lens shatter to heal from 1 to 0. DoLensHealUpdate subtracts
        /// Time.deltaTime divided by this, scaled by modifiers, so with 10 a shatter of 0.5 heals
        /// in 5 seconds.
        /// </summary>
        [HeaderAttribute("The Eye")]
        [SerializeField, Range(1f, 60f)]
        private float maxEyeShatterHealDuration = 10f;
        /// <summary>
        /// While features.usePauseAfterStruck is on, healing is suspended for this many seconds
        /// after lastStruckTime.
        /// </summary>
        [SerializeField, Range(0f, 10f)]
        private float maxEyeShatterPauseDuration = 3f;
        /// <summary>
        /// Copied into state.invLens.maxRefillDuration in Attached. DoFlash then uses it as the
        /// wait before the next flash is allowed.
        /// </summary>
        [SerializeField, Range(1f, 30f)]
        private float maxEyeRefillDruation = 10f;
        /// <summary>
        /// Seconds of continuous holding needed to fill state.invLens.scannerVal from 0 to 1, so 5
        /// gives 0.2 per second.
        /// </summary>
        [SerializeField, Range(0.1f, 30f)]
        private float maxEyeScannerDuration = 5f;
        /// <summary>
        /// Count of released scans per sight swap at which DoScanner triggers the kick. At this
        /// count minus 2, single player plays a taunt instead.
        /// </summary>
        [SerializeField, Range(2, 10)]
        private int maxScannerTryCount = 3;
        /// <summary>
        /// Seconds one lens charge lasts with the light on. chargeUsedPercentage rises by
        /// Time.deltaTime divided by this, so with 10 the charge is spent after 10 seconds.
        /// </summary>
        [SerializeField, Range(1f, 30f)]
        private float maxFlashlightUsePerChargeDuration = 10f;
        /// <summary>
        /// Base slow duration in seconds applied to other players caught by a multiplayer flash,
        /// before any overload augment scaling.
        /// </summary>
        [SerializeField, Range(1f, 10f)]
        private float flashSlowDuration = 5f;
        /// <summary>
        /// These timestamps start at negative infinity, so every "time since" check passes until
        /// the first real event. Update shifts several of them forward while globally paused.
        /// </summary>
        private float lastTurnedOnLight = -Mathf.Infinity;
        private float lastCompletedScan = -Mathf.Infinity;
        private float lastStruckTime = -Mathf.Infinity;
        private float lastHurtByFireTime = -Mathf.Infinity;
        private float lastAppliedFireDamage = -Mathf.Infinity;
        /// <summary>
        /// DoLensHealUpdate and StruckByAmount map shatter 0..1 onto this glitch range with Lerp.
        /// Shatter 0.5 gives 0.35.
        /// </summary>
        private float maxStruckGlitchAmount = 0.5f;
        private float minStruckGlitchAmount = 0.2f;
        /// <summary>
        /// Target film-cutting speed for the scanner camera. DoScanner eases curScannerSpeed toward
        /// it each tick.
        /// </summary>
        private float tarScannerSpeed = 1f;
        /// <summary>
        /// Cleared when a scan completes or is denied, and set again only when the flash input is
        /// released or sight swap ends. One hold can therefore complete at most one scan.
        /// </summary>
        private bool canScan = true;

        [Header("Death")]
        [SerializeField]
        private AudioClip deathKillerClip;
        [SerializeField]
        private AudioClip deathVictimClip;

        // Stuff that might need editing
        public InteractController intControl;
        /// <summary>
        /// Augment helper created from marieAugmentPrefab in Awake.
        /// </summary>
        private AugmentMarie marieAugment;
        private Camera mainPlayerCamera;
        /// <summary>
        /// Image effect controller found on the spawned camera. Headlight, glitch, blur, hide and
        /// static effects all go through it, so Awake must run before any Update.
        /// </summary>
        private ImageEffectsController _imCon;
        /// <summary>
        /// Cached DollhouseAPI singleton. Nearly every subsystem this controller touches is reached
        /// through it.
        /// </summary>
        private DollhouseAPI _api;

        /// <summary>
        /// Exposes only the base heal duration, not the rate after eye augment or rosette
        /// modifiers.
        /// </summary>
        public float eyeHealDuration { get { return maxEyeShatterHealDuration; } }
        public Camera mainCamera { get { return mainPlayerCamera; } }
        /// <summary>
        /// Searches the child hierarchy on every read. It is false when no OutlineController
        /// exists.
        /// </summary>
        public bool isShowingOutline
        {
            get
            {
                OutlineController oc = GetComponentInChildren<OutlineController>();
                if (oc && oc.isShowing)
                {
                    return true;
                }
                return false;
            }
        }
        public ImageEffectsController imageController { get { return _imCon; } }
        /// <summary>
        /// True while DoDoodlePreview holds a focused doodle for erasing.
        /// </summary>
        public bool FocusedOnDoodle
        {
            get
            {
                return lastFocusedDoodle != null;
            }
        }
        /// <summary>
        /// CharacterController of this player. DoFlash on other players uses it as the visibility
        /// target.
        /// </summary>
        public Collider checkCol { get { return _cc; } }
        /// <summary>
        /// Mirrors mustWaitTillFullChange: after the light dies on an empty charge, it stays locked
        /// until recharge drops below 1 percent used.
        /// </summary>
        public bool flashlightMustWaitFull { get { return mustWaitTillFullChange; } }
        public AudioSource voiceSource { get { return _voiceSource; } }
        public bool flashlightLock { get { return _flashlightLock; } }

        // Controller stuff
        private Vector2 movement;

        /// <summary>
        /// Edge-style input latches. PollKeys only ever sets them to true. They are cleared after
        /// SimulateController copies them into a command, when paused, or by ResetControllerInput.
        /// pressedRun instead follows the run mode every poll.
        /// </summary>
        private bool pressedLookBackLeft;
        private bool pressedLookBackRight;
        private bool pressedRun;

        private bool pressedInteract;
        private bool pressedAction;
        private bool pressedSwap;
        private bool pressedToggleLight;

        /// <summary>
        /// Local ability index, wrapped by OnIncrementCurListFocus and OnDecrementCurListFocus. It
        /// is sent with every command, and ExecuteCommand writes it into
        /// state.invBottles.curFocusIndex.
        /// </summary>
        private int focusAbilityID;
        private int focusMonsterID;

        /// <summary>
        /// pressedUseFlash latches a release of the flash input, while pressingFlash latches
        /// holding it. DoScanner uses the held value to fill the scanner and the release to reset
        /// it.
        /// </summary>
        private bool pressedUseFlash;
        private bool pressingFlash;

        private bool pressedUseChalk;

        // System Stuff
        private float rotYaw;
        private float rotPitch;

        /// <summary>
        /// Sibling and child components fetched in Awake. Most methods assume they exist.
        /// </summary>
        private PlayerMotor _motor;
        private PlayerDoAction _action;
        private PlayerIK _ik;
        private Animator _animator;
        private CharacterController _cc;

        /// <summary>
        /// While true, DoInteractFocus drops any current focus and reports nothing hit.
        /// </summary>
        private bool preventInteraction;
        /// <summary>
        /// Server frame stamps used as repeat gates. An action waits until ServerFrame reaches the
        /// stamp plus a fixed gap (20 for interact and flash, 15 for light and swap), so an
        /// interact at frame 500 blocks the next one until frame 520.
        /// </summary>
        private int interactFrame;
        private int flashFrame;
        private int lightToggleFrame;
        private int swapFrame;

        /// <summary>
        /// Scan releases since the last successful sight swap. DoSightSwap resets it to 0, and
        /// DoScanner compares it with maxScannerTryCount.
        /// </summary>
        private int scanCount;

        /// <summary>
        /// Rigidbody that was last sent "Focus". It must be sent "Unfocus" and cleared before
        /// another body is focused.
        /// </summary>
        private Rigidbody lastFocusedItem;

        /// <summary>
        /// True between OnLevelEnter and OnLevelExit. PollKeys only scrolls ability focus while it
        /// is set.
        /// </summary>
        private bool canScrollCategory;
        /// <summary>
        /// While false, PollKeys zeroes movement and freezes yaw. The level-load paths, ForceLookAt
        /// and ReleaseLookAt switch it.
        /// </summary>
        private bool canMoveCharacter;

        /// <summary>
        /// Time of the last run toggle in toggle run mode. It gives the 0.2 second debounce and the
        /// 1 second idle auto-stop.
        /// </summary>
        private float lastPressedRun;
        private float lastUsedLightAmount;
        /// <summary>
        /// Server times of the last automatic refill per augment. LoadAugments staggers them, and
        /// Update shifts them while paused.
        /// </summary>
        private float keytraAugmentLastAddTime;
        private float chalkraAugmentLastAddTime;
        private float bottraAugmentLastAddTime;
        private float chargaAugmentLastAddTime;
        /// <summary>
        /// Server time of the last invisibility granted on entering a room. A value of 0 counts as
        /// never used.
        /// </summary>
        private float aliceFrameLastInvisibleTime;
        private float lastRunningTime;

        // Fail Check Stuffs
        private int curLoopFrameCount;

        /// <summary>
        /// Set by DoKillAnimation. While state.isKilling is set and this copy is not the killer,
        /// input is zeroed and flashing is refused.
        /// </summary>
        private bool isKiller;
        /// <summary>
        /// Tracks for remote players whether the local player is currently within the close
        /// indication distance. Crossing in or out calls EnterRange or ExitRange exactly once.
        /// </summary>
        private bool enteredRange = false;
        /// <summary>
        /// True while the mannequin status is applied. In the House theme it inverts yaw in
        /// PollKeys and movement in SimulateController; in the Hedge theme it blocks sight swap.
        /// </summary>
        private bool isUnderMannequinEffect = false;

        /// <summary>
        /// Transform of the own doodle chosen for erasing. TryDoodleRemove acts only when it is
        /// set.
        /// </summary>
        private Transform lastFocusedDoodle;

        /// <summary>
        /// First AudioSource under this player, used for kill and death voice clips and passed to
        /// the flash effect.
        /// </summary>
        private AudioSource _voiceSource;

        /// <summary>
        /// Monster camera the scanner effect was last bound to, and its film filter. Both are
        /// replaced whenever swarmManager.curMonsterCam changes.
        /// </summary>
        private Camera cachedScannerCam;
        private CameraFilterPack_OldFilm_Cutting2 cachedFilmEffect;
        /// <summary>
        /// Server frame of the last handled scan release. A new release is ignored until 10 frames
        /// later.
        /// </summary>
        private int lastScannedFrame;
        private bool scanKicked;
        private float curScannerSpeed;

        /// <summary>
        /// Set after one ban check per scan hold and cleared on release. DoFlash also returns early
        /// while it is set.
        /// </summary>
        private bool checkedBan;

        /// <summary>
        /// Set when the light runs out of charge. It keeps CanToggleLight false until recharging
        /// brings chargeUsedPercentage under 0.01, or until ResetWaitForRecharge is called.
        /// </summary>
        private bool mustWaitTillFullChange = false;
        /// <summary>
        /// External light lock set through SetToggleLightLock. CanToggleLight refuses while it is
        /// set.
        /// </summary>
        private bool _flashlightLock = false;

        // Augment related stat changes
        private int aliMods;
        private int dahMods;
        private int eveMods;
        private int ivyMods;
        private int katMods;
        private int vesMods;
        private int rosMods;

        /// <summary>
        /// Amount of shatter healed in the most recent DoLensHealUpdate, exposed for readers
        /// outside this class.
        /// </summary>
        public float lensHealDelta;
        /// <summary>
        /// Handles of running timed-effect coroutines. Starting the same effect again stops the
        /// previous run, so only one timer per effect exists.
        /// </summary>
        private IEnumerator slowIenu;
        private IEnumerator invisibilityIenu;
        private IEnumerator flashedIenu;

        /// <summary>
        /// Real time of the last server correction in ExecuteCommand. ShouldDrop measures from it.
        /// </summary>
        private float lastResetInterval;
        /// <summary>
        /// TeleportTo stores the requested pose here and raises this flag.
        /// </summary>
        private bool needToTeleport;
        /// <summary>
        /// Shatter value from the previous heal update. It lets DoLensHealUpdate detect the single
        /// frame when damage falls to zero.
        /// </summary>
        private float localShatterVal;
        private Vector3 teleportPosition = Vector3.zero;
        private Quaternion teleportRotation = Quaternion.identity;

        /// <summary>
        /// Set when DoSightSwap spends a health pack. It multiplies healing by 5 and is cleared
        /// once shatter reaches 0.
        /// </summary>
        private bool isUsingHealthPack;
        private IEnumerator disguiseIenu;

        #region Inherited Functions
        /// <summary>
        /// Event subscriptions and component lookups happen here so they exist before Bolt's
        /// Attached and before any level event fires.
        /// </summary>
        void Awake()
        {
            _api = DollhouseAPI.Instance;
            _api.LevelLoadEndEvent += OnLevelLoaded;
            _api.LevelEnterEvent += OnLevelEnter;
            _api.LevelExitEvent += OnLevelExit;

            _motor = GetComponent<PlayerMotor>();
            _action = GetComponent<PlayerDoAction>();
            _animator = GetComponentInChildren<Animator>();
            _ik = GetComponentInChildren<PlayerIK>();
            _cc = GetComponent<CharacterController>();

            _voiceSource = GetComponentInChildren<AudioSource>();

            // On a first tutorial run (no kills, cutscenes not done), the animator starts in awake
            // pose 1 with the view pitched 40 degrees. DelayedPlayerMovement(6) later moves it to
            // pose 2 and then 0.
            if (_animator != null)
            {
                if (_api.mapgen.isTutorial && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes) && _api.progressData.numKilled == 0)
                {
                    _animator.SetInteger("AwakeID", 1);
                    rotPitch = 40.0f;
                }
                else
                {
                    _animator.SetInteger("AwakeID", 0);
                }
            }

            // Seeding yaw from the spawn rotation keeps the first command from snapping the view
            // to 0.
            rotYaw = transform.localEulerAngles.y;

            // Singleplayer
            if (mainPlayerCamera == null)
            {
                // The camera is spawned at the origin with the player's rotation and then
                // parented. The interact checker receives this camera and the Bolt entity so its
                // checks follow the view.
                GameObject camGO = Instantiate(mainCameraPrefab, Vector3.zero, transform.rotation) as GameObject;
                camGO.transform.SetParent(transform);
                mainPlayerCamera = camGO.GetComponent<Camera>();
                _imCon = mainPlayerCamera.GetComponent<ImageEffectsController>();

                GameObject icGO = Instantiate(interactCheckerPrefab) as GameObject;
                icGO.transform.localPosition = Vector3.zero;
                icGO.transform.localEulerAngles = Vector3.zero;
                intControl = icGO.GetComponent<InteractController>();

                intControl.SetupCamera(camGO.GetComponent<Camera>());
                intControl.SetupBoltEntity(entity);
                // The camera stays inactive until SightSwapOn. The action component still receives
                // a reference to it.
                camGO.SetActive(false);

                _action.SetUpCamera(mainPlayerCamera);
            }

            // The preview is parked far below the level and hidden until the chalk input is held.
            if (doodlePreviewer == null)
            {
                GameObject dpGO = Instantiate(doodlePreviewPrefab) as GameObject;
                dpGO.transform.position = Vector3.up * -1000;
                doodlePreviewer = dpGO.GetComponent<DoodlePreviewController>();
                doodlePreviewer.Hide();
            }

            // Marie augment
            if (marieAugment == null)
            {
                GameObject marieGO = Instantiate(marieAugmentPrefab) as GameObject;
                marieAugment = marieGO.GetComponent<AugmentMarie>();
                marieAugment.Setup(entity);
            }

            _flashlightLock = false;

            // Runs after the prefab setup so the stored preference replaces the serialized
            // default.
            MOUSE_SENSEITIVITY = PlayerPrefs.GetFloat("MouseSensitivity", 10f);
        }

        /// <summary>
        /// Only the load-end handler is removed here. The enter and exit handlers are removed in
        /// Detached.
        /// </summary>
        void OnDestroy()
        {
            _api.LevelLoadEndEvent -= OnLevelLoaded;
        }

        /// <summary>
        /// Per rendered frame. Mouse-driven polling runs here, and the per-system updates run for
        /// every copy, each deciding internally whether it needs owner or control.
        /// </summary>
        void Update()
        {
            // Passing true enables mouse look. SimulateController polls with false so look
            // rotation advances once per rendered frame.
            if (entity.hasControl)
            {
                PollKeys(true);
            }

            if (_api.localPlayer.paused)
            {
                MOUSE_SENSEITIVITY = PlayerPrefs.GetFloat("MouseSensitivity", 10f);
            }

            // Time Tracking - Necessary local tracking
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                for (int idd = 0; idd < state.invBottles.abilityLoadedCount; idd++)
                {
                    if (state.invBottles.abilityLastUseTime[idd] > 0)
                    {
                        state.invBottles.abilityLastUseTime[idd] += Time.deltaTime;
                    }
                }
                lastTurnedOnLight += Time.deltaTime;
                lastCompletedScan += Time.deltaTime;
                lastStruckTime += Time.deltaTime;
            }

            // Augments
            DoAugmentUpdate();

            // Doodle
            if (doodlePreviewer != null)
            {
                DoDoodlePreview();
            }

            // Flashlight
            DoFlashLightUpdate();

            // Fire Damage
            if (_api.mapgen.isFinalLevel)
            {
                // Fire damage only applies on the final level.
                DoFireDamageUpdate();
            }

            // Mannequin Effect
            if (_api.mapgen.CurMapTheme == MapThemeType.Hedge ||
                _api.mapgen.CurMapTheme == MapThemeType.House ||
                _api.mapgen.CurMapTheme == MapThemeType.Hollywood)
            {
                // Mannequin effects are checked only in these three themes. Leaving them does not
                // run the deactivation path.
                DoMannequinUpdate();
            }

            // Lens Damage
            if (entity.hasControl || entity.isOwner)
            {
                // Both owner and controller run healing because both write
                // state.invLens.shatterVal.
                DoLensHealUpdate();
            }

            // member info caching
            if (state.playerInfoKey != null)
            {
                // playerInfoKey is parsed as an unsigned 64-bit id. A key that is not numeric
                // makes ulong.Parse throw. The party record receives current inventory totals only
                // while the entity is attached.
                PartyMemberInfo pMInfo = _api.multiplayer.GetPartyMemberInfo(ulong.Parse(state.playerInfoKey));
                if (pMInfo != null && entity.isAttached)
                {
                    pMInfo.cachedBottles = state.invBottles.totalPickedUp;
                    pMInfo.cachedChalk = state.invChalks.totalPickedUp;
                    pMInfo.cachedClues = state.cluesCollected;
                    pMInfo.cachedKeys = state.invKeys.totalPickedUp;
                    pMInfo.cachedRecs = state.invRecs.curCollectedCount;
                }
            }

            // Killer hide update
            DoHideUpdate();
        }
        #endregion

        #region Augment update
        /// <summary>
        /// Handles two independent jobs: proximity notifications for remote players in multiplayer,
        /// and timed inventory refills from augments for the owning or controlling copy.
        /// </summary>
        void DoAugmentUpdate()
        {
            if (!_api.gameManager.IsSinglePlayer)
            {
                // Only for copies that are not the local player, once the level has started. The
                // distance is measured to the local player's entity.
                if (_api.levelStarted && _api.localPlayerEntity != entity)
                {
                    if (Vector3.Distance(transform.position, _api.localPlayerEntity.transform.position) < _api.augments.special.minCloseIndicationDistance)
                    {
                        if (!enteredRange)
                        {
                            enteredRange = true;
                            _api.scaresManager.EnterRange(entity);
                        }
                    }
                    else
                    {
                        if (enteredRange)
                        {
                            enteredRange = false;
                            _api.scaresManager.ExitRange(entity);
                        }
                    }
                }
            }
            
            // Augment Logic
            if (entity.isOwner || entity.hasControl)
            {
                // Time update - first
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    // Shifting the refill stamps while paused keeps the pause from counting toward
                    // the cooldowns.
                    keytraAugmentLastAddTime += Time.deltaTime;
                    chalkraAugmentLastAddTime += Time.deltaTime;
                    bottraAugmentLastAddTime += Time.deltaTime;
                    chargaAugmentLastAddTime += Time.deltaTime;
                }

                // keytra
                if (Helpers.LoadedAugment(state, PlayerUpgradeType.KeyAugment, 3) && BoltNetwork.ServerTime - keytraAugmentLastAddTime > _api.augments.keys.keytra_pickupCooldownDuration)
                {
                    // Each refill adds one item when its augment entry is loaded and the cooldown
                    // has passed, capped at the maximum. With a 30 second cooldown last stamped at
                    // 100, a server time of 131 adds one and restamps to 131. The pickup sound
                    // plays even when the item is already at its maximum.
                    keytraAugmentLastAddTime = BoltNetwork.ServerTime;
                    state.invKeys.CurrAmount = Mathf.Min(state.invKeys.CurrAmount + 1, state.invKeys.MaxAmount);

                    _api.interactionController.PlayPickupSound(PickupType.Key);
                }

                // chalkra
                if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChalkAugment, 4) && BoltNetwork.ServerTime - chalkraAugmentLastAddTime > _api.augments.chalks.chalkra_refillDuration)
                {
                    chalkraAugmentLastAddTime = BoltNetwork.ServerTime;
                    state.invChalks.CurrAmount = Mathf.Min(state.invChalks.CurrAmount + 1, state.invChalks.MaxAmount);

                    _api.interactionController.PlayPickupSound(PickupType.Chalk);
                }

                // bottra
                if (Helpers.LoadedAugment(state, PlayerUpgradeType.BottleAugment, 2) && BoltNetwork.ServerTime - bottraAugmentLastAddTime > _api.augments.bottles.bottra_refillDuration)
                {
                    bottraAugmentLastAddTime = BoltNetwork.ServerTime;
                    state.invBottles.CurrAmount = Mathf.Min(state.invBottles.CurrAmount + 1, state.invBottles.MaxAmount);

                    _api.interactionController.PlayPickupSound(PickupType.Bottle);
                }

                // charga
                if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChargeAugment, 4) && BoltNetwork.ServerTime - chargaAugmentLastAddTime > _api.augments.charges.charga_refillDuration)
                {
                    chargaAugmentLastAddTime = BoltNetwork.ServerTime;
                    state.invLens.CurrAmount = Mathf.Min(state.invLens.CurrAmount + 1, state.invLens.MaxAmount);

                    _api.interactionController.PlayPickupSound(PickupType.Charge);
                }
            }
        }
        #endregion

        /// <summary>
        /// Chooses which of this player's own doodles is focused for erasing and drives the chalk
        /// placement preview. It runs only on the controlling copy.
        /// </summary>
        void DoDoodlePreview()
        {
            if (!entity.hasControl)
            {
                return;
            }

            // Candidates are non-destroyed doodles owned by this entity that
            // Helpers.WithinCursorRange accepts at their camera distance plus 100.
            var valDoods = _api.wallAttachments.playerDoodles.Where(dood => dood != null && dood.state.owner == entity &&
                                Helpers.WithinCursorRange(mainPlayerCamera, dood.doodleCollider, Vector3.Distance(dood.transform.position, mainPlayerCamera.transform.position) + 100f)).ToList();
            // Sorted by viewport distance from the screen centre (0.5, 0.5). A doodle at (0.6,
            // 0.5), at distance 0.1, ranks before one at (0.2, 0.8), at about 0.42, so valDoods[0]
            // is the most central.
            valDoods.Sort((DoodleController dood1, DoodleController dood2) =>
            {
                float centerVal1 = Vector2.Distance(Vector2.one * 0.5f, mainPlayerCamera.WorldToViewportPoint(dood1.transform.position));
                float centerVal2 = Vector2.Distance(Vector2.one * 0.5f, mainPlayerCamera.WorldToViewportPoint(dood2.transform.position));
                return centerVal1.CompareTo(centerVal2);
            });

            // Erase focus needs a candidate, a cursor that is not in the Chalk state and no
            // focused interactable item.
            bool enableFocus = valDoods.Count() > 0 && _api.localPlayer.m1State != CursorState.Chalk && lastFocusedItem == null;
            // While the chalk input is held, the preview is shown. On its first frame it is set up
            // with the texture of the currently selected doodle.
            if (_api.playerActions.UseChalk.IsPressed)
            {
                Vector3 startPosition = mainPlayerCamera.transform.position;
                Vector3 direction = mainPlayerCamera.transform.forward;
                Ray previewRay = new Ray(mainPlayerCamera.transform.position, mainPlayerCamera.transform.forward);

                RaycastHit hit;

                if (!doodlePreviewer.isShown)
                {
                    int dID = state.invChalks.curDoodleList[state.invChalks.curDoodleIndex];
                    Doodle curDoodle = _api.upgradeData.playerDoodles[dID];
                    Texture2D previewCurDoodle = curDoodle.preview;

                    doodlePreviewer.Setup(previewCurDoodle);
                    doodlePreviewer.Show();
                }

                // When the placement ray hits a valid wall, the preview snaps to the hit and erase
                // focus is suppressed, because the player is placing rather than erasing.
                bool hitWall = _action.FocusCheckDoodle(previewRay, out hit, false);
                if (hitWall)
                {
                    doodlePreviewer.SetState(true);

                    // Roll is derived from how obliquely the ray meets the wall, with the cross
                    // product's y sign choosing the direction. A head-on hit has an angle of 180
                    // and gets no roll. A 135 degree hit with positive cross y gives (45 * -1) /
                    // 180 = -0.25, which is -20 degrees about the negated normal.
                    float angleBetween = Vector3.Angle(previewRay.direction, hit.normal);
                    Vector3 crossProduct = Vector3.Cross(previewRay.direction, hit.normal);
                    float normalizeVal = (180 - angleBetween) * ((crossProduct.y) > 0 ? -1 : 1) / 180.0f;

                    Quaternion doodleRot = Quaternion.AngleAxis(normalizeVal * 80, -hit.normal) * Quaternion.LookRotation(-hit.normal);

                    doodlePreviewer.transform.position = hit.point;
                    doodlePreviewer.transform.rotation = doodleRot;

                    enableFocus = false;
                }
                else
                {
                    // With no wall hit, the preview floats 10 units ahead in its invalid state. It
                    // is hidden while an own doodle is focusable, so erasing takes priority, and
                    // re-shown otherwise.
                    doodlePreviewer.SetState(false);
                    doodlePreviewer.transform.position = startPosition + direction * 10f;
                    doodlePreviewer.transform.rotation = Quaternion.LookRotation(direction);

                    if (enableFocus && doodlePreviewer.isShown)
                    {
                        doodlePreviewer.Hide();
                    }
                    else if (!enableFocus && !doodlePreviewer.isShown)
                    {
                        doodlePreviewer.Show();
                    }
                }
            }
            else
            {
                // Releasing chalk hides the preview and parks it below the level again.
                if (doodlePreviewer.isShown)
                {
                    doodlePreviewer.Hide();
                }

                doodlePreviewer.transform.position = Vector3.up * -1000;
            }

            // Switching to a different doodle unfocuses the old indicator first. The "poperase"
            // hint shows only when focus begins from none.
            if (enableFocus)
            {
                if (lastFocusedDoodle && lastFocusedDoodle != valDoods[0].transform)
                {
                    _api.UI.hudDisplay.InterestIndicatorUnfocus(lastFocusedDoodle);
                    lastFocusedDoodle = null;
                }

                if (lastFocusedDoodle == null)
                {
                    _api.UI.hudDisplay.ShowMessageHint("poperase");
                }

                lastFocusedDoodle = valDoods[0].transform;
                _api.UI.hudDisplay.InterestIndicatorFocus(lastFocusedDoodle);
            }
            else if (lastFocusedDoodle)
            {
                // Losing focus clears the indicator, the hint line and the reference.
                _api.UI.hudDisplay.InterestIndicatorUnfocus(lastFocusedDoodle);
                _api.UI.hudDisplay.HideMessageHintLine();
                lastFocusedDoodle = null;
            }
        }

        /// <summary>
        /// Drains the current lens charge while the light is on and recharges it while off. It runs
        /// for the owner or controller and stops while globally paused.
        /// </summary>
        void DoFlashLightUpdate()
        {
            if (!entity.isOwner && !entity.hasControl)
            {
                return;
            }

            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                return;
            }

            // Draining happens only outside a safe room, or during a cutscene.
            if (state.invLens.isLightOn && (!_api.ambientMusic.isInSafeRoom || _api.gameManager.inCutscene))
            {
                // A charge is exhausted at more than 99 percent used. A killing player is also
                // forced down this path so the light turns off.
                if (state.invLens.chargeUsedPercentage > 0.99f || state.isKilling)
                {
                    // Not None Or Infinite
                    if (state.invLens.CurrAmount > 0 && !state.isKilling)
                    {
                        // With 10 seconds per charge, chargeUsedPercentage reaches 1 after 10
                        // seconds. With 2 charges left, one is spent, usage resets to 0 and the
                        // light keeps going.
                        state.invLens.CurrAmount--;
                        state.invLens.chargeUsedPercentage = 0;
                        lastTurnedOnLight = BoltNetwork.ServerTime;
                        lastUsedLightAmount = 0;

                        if (!state.isSwapped && _imCon.headLight)
                        {
                            _imCon.headLight.FlickerFlashLight(0.7f);
                            if (entity.hasControl)
                            {
                                _api.interactionController.PlayLightSound(3);
                            }

                            // Charga should not void scare
                            if (_api.gameManager.IsSinglePlayer && Time.time - _api.scaresManager.lastScareTime > 40 && UnityEngine.Random.Range(0, 1f) < 0.1f)
                            {
                                _api.scaresManager.Scare(StageScareType.LightsFlicker);
                            }
                        }
                    }
                    else
                    {
                        // No charge left, or killing: the light turns off and must fully recharge
                        // before it can be toggled again. An empty lens raises the scare chance to
                        // 50 percent.
                        state.invLens.isLightOn = false;
                        mustWaitTillFullChange = true;

                        if (_api.gameManager.IsSinglePlayer && Time.time - _api.scaresManager.lastScareTime > 40 && UnityEngine.Random.Range(0, 1f) < 0.5f)
                        {
                            _api.scaresManager.Scare(StageScareType.LightsFlicker);
                        }
                    }
                }
                else
                {
                    // Usage rises by the frame's share of one charge's duration and is clamped to
                    // 0..1.
                    state.invLens.chargeUsedPercentage = Mathf.Clamp01(state.invLens.chargeUsedPercentage + Time.deltaTime / maxFlashlightUsePerChargeDuration);

                    // Target is using vesper, so shut off
                    if (_api.swarmManager.CanPlayerKillMonster)
                    {
                        state.invLens.isLightOn = false;
                    }
                }
            }
            // Light is off, recharge
            else if (state.invLens.chargeUsedPercentage > 0.01f)
            {
                // The recharge rate depends on the larger animation speed axis. Below 0.1 the
                // factor is 0.6. At speed 1 it is 0.8 and at speed 2 it is 1.6, so moving
                // recharges faster.
                float curSpeedSqr = Mathf.Max(state.speedH, state.speedV);
                float chargeBurnFactor = curSpeedSqr < 0.1f ? 0.6f : curSpeedSqr * 0.8f;

                // With no spare charges the time per charge is cut to 75 percent. Standing with 10
                // seconds per charge, a full charge recovers at 0.06 per second, about 16.7
                // seconds; with zero charges it recovers at 0.08 per second, 12.5 seconds. The
                // energize augment then scales the time.
                float actualTimePerCharge = maxFlashlightUsePerChargeDuration;
                if (state.invLens.CurrAmount == 0)
                {
                    actualTimePerCharge = maxFlashlightUsePerChargeDuration * 0.75f;
                }
                if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChargeAugment, 0))
                {
                    actualTimePerCharge *= _api.augments.charges.energize_lightRechargeModifier;
                }
                
                state.invLens.chargeUsedPercentage = Mathf.Clamp01(state.invLens.chargeUsedPercentage - chargeBurnFactor * Time.deltaTime / actualTimePerCharge);
                // Below 1 percent used, the full-recharge lock is released.
                if (state.invLens.chargeUsedPercentage < 0.01f)
                {
                    mustWaitTillFullChange = false;
                }
            }
        }
        
        #region Fire Damage Update
        /// <summary>
        /// For 10 seconds after the last fire hit, shatter grows at 1/30 per second through
        /// StruckByAmount. If features.usePauseAfterStruck is on, each call also refreshes
        /// lastStruckTime for the controller, which keeps healing paused for the whole burn.
        /// </summary>
        void DoFireDamageUpdate()
        {
            if (Time.time - lastHurtByFireTime < 10f)
            {
                lastAppliedFireDamage = Time.time;
                StruckByAmount(Time.deltaTime / 30f, default(Vector3), false);

                // A full lens while burning kills the player, unless the game already considers
                // them dead.
                if (state.invLens.shatterVal >= 1f && !_api.gameManager.IsDead)
                {
                    _api.LevelKilledEvent(DeathType.Fire);
                }
            }
            else if (Time.time - lastHurtByFireTime > 10f && entity.hasControl)
            {
                if (_api.swarmManager.lensDamage.isShowingFireDamage)
                {
                    _api.swarmManager.lensDamage.ToggleFireDamage(false, lastHurtByFireTime < 0f);
                }
            }
        }
        #endregion

        #region Mannequin update
        /// <summary>
        /// Applies or removes the theme's mannequin status on the controlling copy, acting only
        /// when the desired state differs from isUnderMannequinEffect.
        /// </summary>
        void DoMannequinUpdate()
        {
            if (entity.hasControl)
            {
                // The mannequin count comes from swarmManager. In single player a safe room
                // suppresses the effect.
                int manniCount = _api.swarmManager.DoMannequinUpdate(this);

                // Logic to change stuff
                bool stateActivated = manniCount > 0 && !(_api.gameManager.IsSinglePlayer && _api.ambientMusic.isInSafeRoom);
                if (stateActivated != isUnderMannequinEffect)
                {
                    // Hedge disables focus and locks sight swap, House inverts controls, and
                    // Hollywood only sets the flag and plays the sound. More than one mannequin
                    // selects the worse status icon.
                    if (stateActivated)
                    {
                        if (_api.mapgen.CurMapTheme == MapThemeType.Hedge)
                        {
                            if (_api.localPlayer.swapped)
                            {
                                // On Hedge while swapped, activation is refused. The flag stays
                                // false and the check repeats next frame.
                                stateActivated = false;
                            }
                            else
                            {
                                _imCon.TriggerStaticEffect();
                                _imCon.SetNegativeManniEffectTarget(0.4f);
                                _api.UI.hudDisplay.ShowTargetStatusEffect("DisableFocus",
                                                                Mathf.Infinity,
                                                                manniCount > 1 ? StatusEffectType.WORSE_MANNI : StatusEffectType.MANNI
                                                               );
                                _api.UI.hudDisplay.SetSightSwapLockManni(true);
                            }
                        }
                        else if (_api.mapgen.CurMapTheme == MapThemeType.House)
                        {
                            _imCon.TriggerStaticEffect();
                            _imCon.SetNegativeManniEffectTarget(0.4f);
                            _api.UI.hudDisplay.ShowTargetStatusEffect("InverseControl",
                                                            Mathf.Infinity,
                                                            manniCount > 1 ? StatusEffectType.WORSE_CONTROLS : StatusEffectType.MANNI
                                                           );
                        }

                        if (stateActivated)
                        {
                            _api.swarmManager.PlayMannequinTriggeredSfx();
                        }
                    }
                    else
                    {
                        if (_api.mapgen.CurMapTheme == MapThemeType.Hedge)
                        {
                            _api.UI.hudDisplay.HideTargetStatusEffect("DisableFocus");
                            _api.UI.hudDisplay.SetSightSwapLockManni(false);
                        }
                        else if (_api.mapgen.CurMapTheme == MapThemeType.House)
                        {
                            _api.UI.hudDisplay.HideTargetStatusEffect("InverseControl");
                        }

                        // Deactivation fades the negative effect back to 0 in every theme.
                        _imCon.SetNegativeManniEffectTarget(0f);
                    }
                    isUnderMannequinEffect = stateActivated;

                }
            }
        }
        #endregion

        #region Lens Shatter and Heal
        /// <summary>
        /// Heals lens shatter each frame and detects the moment damage ends. It skips while paused
        /// or dead.
        /// </summary>
        void DoLensHealUpdate()
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                return;
            }

            if (_api.gameManager.IsDead)
            {
                return;
            }

            float curShatterVal = state.invLens.shatterVal;

            float appliedRoseModVal = 1f;
            if (_api.gameManager.IsSinglePlayer)
            {
                // Single player scales the heal duration by roseModVal raised to the rose rosette
                // count. With a roseModVal of 0.8 and 2 rosettes, a duration of 10 becomes 6.4
                // seconds.
                appliedRoseModVal = Mathf.Pow(_api.enhacementSettings.roseModVal, rosMods);
            }

            // Healing stops entirely during the post-strike pause window.
            float pauseDrainAmount = 1f;
            if (_api.features.usePauseAfterStruck && Time.time - lastStruckTime < maxEyeShatterPauseDuration)
            {
                pauseDrainAmount = 0f;
            }
            // A health pack multiplies healing by 5 and takes precedence over the 10 times rate
            // used while CanPlayerKillMonster is true.
            float itemDrainAmount = 1f;
            if (isUsingHealthPack)
            {
                itemDrainAmount = 5f;
            }
            else if (_api.swarmManager.CanPlayerKillMonster)
            {
                itemDrainAmount = 10f;
            }

            if (Helpers.LoadedAugment(state, PlayerUpgradeType.EyeAugment, 0))
            {
                // The eye augment also scales the duration. Without modifiers the frame heal is
                // Time.deltaTime / 10, so shatter 0.5 clears in 5 seconds, or in 1 second with a
                // health pack.
                float timeToLerp = Time.deltaTime / (maxEyeShatterHealDuration * _api.augments.special.screenHealingModifier * appliedRoseModVal);
                lensHealDelta = timeToLerp * pauseDrainAmount * itemDrainAmount; 
            }
            else
            {
                float timeToLerp = Time.deltaTime / (maxEyeShatterHealDuration * appliedRoseModVal);
                lensHealDelta = timeToLerp * pauseDrainAmount * itemDrainAmount;
            }
            curShatterVal -= lensHealDelta;
            bool justEnded = false;

            if (entity.hasControl)
            {
                // Damage ends only on the frame that crosses from positive to zero, compared with
                // last frame's value. The glitch and damage effects close and, in single player, a
                // Dahlia focus triggers its scare.
                if (localShatterVal > 0f && curShatterVal <= 0f)
                {
                    justEnded = true;
                    _imCon.SetMannequinAnimTarget(0f);
                    _api.swarmManager.LensDamageEnd();
                    isUsingHealthPack = false;

                    if (_api.gameManager.IsSinglePlayer && _api.swarmManager.focus && _api.swarmManager.focus.scareType == MonsterScareType.Dahlia)
                    {
                        _api.swarmManager.focus.TriggerScareEvent(MonsterScareType.Dahlia);
                    }
                }
                else if (curShatterVal > 0f)
                {
                    // While damaged, the glitch strength follows shatter between the minimum and
                    // maximum glitch amounts.
                    _imCon.SetMannequinAnimTarget(Mathf.Lerp(minStruckGlitchAmount, maxStruckGlitchAmount, curShatterVal));
                }
            }

            if (curShatterVal <= 0f)
            {
                // The health pack flag clears for every copy that reaches zero, not only the
                // controller.
                isUsingHealthPack = false;
            }

            // The value can go negative from the subtraction, so it is clamped before being
            // written to state and to the local copy.
            curShatterVal = Mathf.Clamp01(curShatterVal);
            state.invLens.shatterVal = curShatterVal;
            localShatterVal = curShatterVal;

            if (entity.hasControl)
            {
                // End case
                if (justEnded)
                {
                    _api.UI.hudControls.TurnRepairOff();
                }

                // Update normal state
                _api.swarmManager.lensDamage.SetShatterEffect(state.invLens.shatterVal);
            }
        }
        #endregion

        #region Hide Update
        /// <summary>
        /// Drives the hide overlay toward 1 whenever this player is invisible or has a Ghost,
        /// Disguise or Gray ability active, and toward 0 otherwise.
        /// </summary>
        void DoHideUpdate()
        {
            bool aliceEscapeActivated = _api.abilities.GetAbility(BasicAbilityType.Ghost).IsActive(entity);
            bool disgusiActivated = _api.abilities.GetAbility(BasicAbilityType.Disguise).IsActive(entity) || _api.abilities.GetAbility(CharacterAbilityType.Gray).IsActive(entity);
            if (state.invisible || disgusiActivated || aliceEscapeActivated)
            {
                _imCon.SetHideAnimTarget(1f);
            }
            else
            {
                _imCon.SetHideAnimTarget(0f);
            }
        }
        #endregion

        #region Level callbacks
        /// <summary>
        /// Runs when level loading ends. It sets up the loadout or the cutscene render mask,
        /// unlocks movement on the mode's schedule and relaxes collision for copies this machine
        /// does not control.
        /// </summary>
        private void OnLevelLoaded()
        {
            // Handle Special Killer Render Mask
            if (_api.gameManager.IsSinglePlayer)
            {
                if (!_api.gameManager.inCutscene)
                {
                    ResetLoadOut();
                }
                else
                {
                    // Remove alpha mask layer
                    var mask = _imCon.GetComponent<AmplifyColorRenderMask>();
                    // In cutscenes the third render layer is replaced with a black TransparentFX
                    // layer while the first two are kept. The mask therefore needs at least two
                    // layers.
                    var layer = new AmplifyColor.RenderLayer(LayerMask.GetMask("TransparentFX"), Color.black);

                    // Remove decal mask
                    mask.RenderLayers = new AmplifyColor.RenderLayer[]{ mask.RenderLayers[0], mask.RenderLayers[1], layer };
                }
            }

            // MP handling
            if (_api.mapgen.isTutorial && _api.progressData.numKilled == 0 && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes))
            {
                // First tutorial run waits 6 seconds and plays the awake animation. Multiplayer
                // waits 4 seconds. Single player unlocks at once except on the final level and
                // level 15.
                StartCoroutine(DelayedPlayerMovement(6));
            }
            else if (!_api.gameManager.IsSinglePlayer)
            {
                StartCoroutine(DelayedPlayerMovement());
            }
            else
            {
                if (!_api.mapgen.isFinalLevel && _api.progressData.curLevel != 15)
                {
                    canMoveCharacter = true;
                }
            }

            // Ignore collision
            if (!entity.hasControl)
            {
                // Remote copies ignore fake walls and every memory block collider, so blocks
                // placed locally don't obstruct other players' motion here.
                _motor.IngoreFakeWalls();
                IEnumerable<MemoryBlockLogic> mBlocks = _api.wallBlocks.Blocks;
                foreach (MemoryBlockLogic block in mBlocks)
                {
                    foreach (Collider col in block.GetComponentsInChildren<Collider>())
                    {
                        Physics.IgnoreCollision(col, _cc);
                    }
                }

                if (!entity.isOwner)
                {
                    // A copy that this machine neither controls nor owns turns its interact
                    // checker off.
                    intControl.enabled = false;
                }
            }
        }
        public void EnableCollision(Collider target)
        {
            // Passing false restores collision that DisableCollision or OnLevelLoaded switched
            // off.
            Physics.IgnoreCollision(target, _cc, false);
        }
        public void DisableCollision(Collider target)
        {
            Physics.IgnoreCollision(target, _cc);
        }

        /// <summary>
        /// Multiplayer start delay. It shows the ready prompt to the controller, waits 4 scaled
        /// seconds without counting pauses and then unlocks movement with the kill or survive hint.
        /// </summary>
        IEnumerator DelayedPlayerMovement()
        {
            if (entity.hasControl)
            {
                _api.UI.hudDisplay.ShowReadyAction();
            }

            yield return new WaitForSeconds(4);
            _api.UI.hudDisplay.ShowMPHints("killsurvive");
            canMoveCharacter = true;
        }

        /// <summary>
        /// Tutorial wake-up. The wait ignores paused time by pushing the start time forward. Pose 2
        /// then runs for 2.5 seconds; after 1.5 seconds the player is pushed forward at 3.5 units
        /// per second, about 3.5 units in total, before pose 0 and control return.
        /// </summary>
        IEnumerator DelayedPlayerMovement(float delayDuration)
        {
            float timer = Time.time;
            while (Time.time - timer < delayDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    timer += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            _animator.SetInteger("AwakeID", 2);

            timer = Time.time;
            while (Time.time - timer < 2.5f)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    timer += Time.deltaTime;
                }

                if (Time.time - timer > 1.5f)
                {
                    transform.position += transform.forward * Time.deltaTime * 3.5f;
                }

                yield return new WaitForEndOfFrame();
            }

            _animator.SetInteger("AwakeID", 0);
            canMoveCharacter = true;
        }

        /// <summary>
        /// Reopens ability scrolling and resets the loadout. The controller's scanner HUD, cached
        /// camera and film speeds are cleared. Remote copies switch their headlight to a point
        /// light.
        /// </summary>
        public void OnLevelEnter()
        {
            canScrollCategory = true;

            // Singleplayer, reset inventory
            ResetLoadOut();

            if (entity.hasControl)
            {
                // Reset scanner gauge
                _api.UI.hudDisplay.ShowState(ScanStates.SCAN);
                _api.UI.hudDisplay.SetScanBar(0f);

                // reset film effect
                cachedScannerCam = null;
                curScannerSpeed = 0;
                tarScannerSpeed = 0;

                if (_api.gameManager.IsSinglePlayer && !_api.mapgen.isStartingChapter)
                {
                    _imCon.ToggleAltBlend(true);
                }
            }

            if (!entity.hasControl)
            {
                _imCon.headLight.SetLightType(LightType.Point);
            }
        }

        /// <summary>
        /// Closes scrolling and forces any active sight swap back, so no player leaves a level in
        /// the swapped view.
        /// </summary>
        public void OnLevelExit()
        {
            canScrollCategory = false;
            if (_api.abilities.sightSwap.IsActive(entity))
            {
                _api.abilities.sightSwap.DoSwap(entity);
            }
            if (entity.hasControl && _api.gameManager.IsSinglePlayer && !_api.mapgen.isStartingChapter)
            {
                _imCon.ToggleAltBlend(false);
            }
        }
        #endregion

        #region Augments
        /// <summary>
        /// The refill stamps are offset by 0, 2, 4 and 6 seconds so the four augment refills don't
        /// fire on the same frame. With a 20 second chalk refill, the first chalk arrives about 22
        /// seconds in.
        /// </summary>
        void LoadAugments()
        {
            keytraAugmentLastAddTime = BoltNetwork.ServerTime;
            chalkraAugmentLastAddTime = BoltNetwork.ServerTime + 2;
            bottraAugmentLastAddTime = BoltNetwork.ServerTime + 4;
            chargaAugmentLastAddTime = BoltNetwork.ServerTime + 6;

            // Maximums must be current before the fill and clamp steps below compare against them.
            RecalculateMaxInventory();

            // This character upgrade fills every counter and the health packs to their maximums
            // for the owner.
            if (entity.isOwner && Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 9))
            {
                state.invBottles.CurrAmount = state.invBottles.MaxAmount;
                state.invChalks.CurrAmount = state.invChalks.MaxAmount;
                state.invKeys.CurrAmount = state.invKeys.MaxAmount;
                state.invLens.CurrAmount = state.invLens.MaxAmount;
                state.invLens.numHealthpacks = state.invLens.maxHealthpacks;
            }

            // The owner switches on each loaded bottle and wardrobe augment through the state.
            // UnloadAugments reverses them through the matching Off methods.
            if (entity.isOwner && Helpers.LoadedAugment(state, PlayerUpgradeType.BottleAugment, 0))
            {
                state.invBottles.AugmentIntellectActivate();
            }

            if (entity.isOwner && Helpers.LoadedAugment(state, PlayerUpgradeType.BottleAugment, 3))
            {
                state.invBottles.AugmentLaCutActivate();
            }

            if (entity.isOwner && Helpers.LoadedAugment(state, PlayerUpgradeType.WardrobeAugment, 1))
            {
                state.invBottles.AugmentHeelsActivate();
            }

            if (entity.isOwner && Helpers.LoadedAugment(state, PlayerUpgradeType.WardrobeAugment, 2))
            {
                state.invBottles.AugmentTightsActivate();
            }

            if (entity.isOwner && Helpers.LoadedAugment(state, PlayerUpgradeType.WardrobeAugment, 4))
            {
                state.invBottles.AugmentCoutureActivate();
            }

            // MP cheats
            if (!_api.gameManager.t_debug.enableCheats)
            {
                // Unless debug cheats are on, counters are clamped to maximums that may have
                // shrunk since the last level.
                state.invBottles.CurrAmount = Mathf.Min(state.invBottles.MaxAmount, state.invBottles.CurrAmount);
                state.invChalks.CurrAmount = Mathf.Min(state.invChalks.MaxAmount, state.invChalks.CurrAmount);
                state.invKeys.CurrAmount = Mathf.Min(state.invKeys.MaxAmount, state.invKeys.CurrAmount);
                state.invLens.CurrAmount = Mathf.Min(state.invLens.MaxAmount, state.invLens.CurrAmount);
                state.invLens.numHealthpacks = Mathf.Min(state.invLens.maxHealthpacks, state.invLens.numHealthpacks);
            }
        }

        void UnloadAugments()
        {
            // Each Off method passes a neutral value (1 or false) to the subsystem an augment
            // changed, and maximums are then rebuilt without augment bonuses.
            IntellectOff();
            LaCutOff();
            HeelsOff();
            TightsOff();
            CoutureOff();
            RecalculateMaxInventory();
        }

        /// <summary>
        /// Rebuilds inventory maximums from single player progress or the multiplayer character,
        /// then adds bonuses and refreshes the HUD counters.
        /// </summary>
        public void RecalculateMaxInventory()
        {
            if (_api.gameManager.IsSinglePlayer)
            {
                state.invKeys.MaxAmount = _api.progressData.maxKeys;
                state.invChalks.MaxAmount = _api.progressData.maxChalks;
                state.invBottles.MaxAmount = _api.progressData.maxBottles;
                state.invLens.MaxAmount = _api.progressData.maxCharges;
            }
            else
            {
                PlayableCharacter character = _api.upgradeData.playableCharacters[state.characterID];
                
                state.invKeys.MaxAmount = character.maxKeys;
                state.invChalks.MaxAmount = character.maxChalks;
                state.invBottles.MaxAmount = character.maxBottles;
                state.invLens.MaxAmount = character.maxCharges;
            }

            // Rosette bonuses apply unless the current pursuer matches that rosette's character.
            // With base chalks 3, two Ivy rosettes, a different pursuer and wardrobe augment 5,
            // the maximum becomes 6.
            if (_api.levelProgress.pursuerPersona != KillableCharType.Dahlia)
            {
                state.invBottles.MaxAmount += dahMods;
            }

            if (_api.levelProgress.pursuerPersona != KillableCharType.Ivy)
            {
                state.invChalks.MaxAmount += ivyMods;
            }

            if (_api.levelProgress.pursuerPersona != KillableCharType.Vesper)
            {
                state.invLens.MaxAmount += vesMods;
            }

            if (entity.isOwner && Helpers.LoadedAugment(state, PlayerUpgradeType.WardrobeAugment, 5))
            {
                state.invChalks.MaxAmount += 1;
                state.invBottles.MaxAmount += 1;
                state.invKeys.MaxAmount += 1;
                state.invLens.MaxAmount += 1;
            }

            _api.UI.hudDisplay.UpdateGUICounterMaxNoAni(GUICounterType.BOTTLE, state.invBottles.MaxAmount);
            _api.UI.hudDisplay.UpdateGUICounterMaxNoAni(GUICounterType.CHALK, state.invChalks.MaxAmount);
            _api.UI.hudDisplay.UpdateGUICounterMaxNoAni(GUICounterType.KEY, state.invKeys.MaxAmount);

            // The lens counter shows current charges together with the new maximum.
            _api.UI.hudDisplay.UpdateFlashChargeCounter(state.invLens.CurrAmount, state.invLens.MaxAmount);
        }

        public void ResetLoadOut()
        {
            // In single player the old data and augments are unloaded first so their modifiers
            // don't stack on reload.
            if (_api.gameManager.IsSinglePlayer)
            {
                _action.UnloadData();
                UnloadAugments();
            }
            _action.LoadData();
            LoadAugments();
        }

        public void ResetWaitForRecharge()
        {
            mustWaitTillFullChange = false;
        }
        #endregion

        #region Key Polling
        /// <summary>
        /// Reads the input actions into latches and, when mouse is true and this copy has control,
        /// updates view angles and ability scrolling. It does nothing while loading.
        /// </summary>
        private void PollKeys(bool mouse)
        {
            if (_api.gameManager.IsLoading)
            {
                return;
            }

            if (canMoveCharacter)
            {
                movement = _api.playerActions.Move.Value;
            }
            else
            {
                movement = Vector2.zero;
            }

            // Run Res
            if (PlayerPrefs.GetInt("PlayerRunMode", 0) == 0)
            {
                pressedRun = _api.playerActions.Sprint.IsPressed;
            }
            else
            {
                if (_api.playerActions.Sprint.WasReleased && Time.time - lastPressedRun > 0.2f)
                {
                    pressedRun = !pressedRun;
                    lastPressedRun = Time.time;
                }
                else if (Time.time - lastPressedRun > 1.0f && movement == Vector2.zero && pressedRun)
                {
                    pressedRun = false;
                }
            }
            // Latches are only set here, never cleared, so a press seen on any poll survives until
            // the next command is built.
            if (_api.playerActions.LookBackLeft.IsPressed)
            {
                pressedLookBackLeft = _api.playerActions.LookBackLeft.IsPressed;
            }
            if (_api.playerActions.LookBackRight.IsPressed)
            {
                pressedLookBackRight = _api.playerActions.LookBackRight.IsPressed;
            }
            if (_api.playerActions.Interact.WasReleased)
            {
                pressedInteract = _api.playerActions.Interact.WasReleased;
            }
            if (_api.playerActions.DoAction.WasReleased)
            {
                pressedAction = _api.playerActions.DoAction.WasReleased;
            }
            if (_api.playerActions.SightSwap.WasReleased)
            {
                pressedSwap = _api.playerActions.SightSwap.WasReleased;
            }
            if (_api.playerActions.UseChalk.WasReleased)
            {
                pressedUseChalk = _api.playerActions.UseChalk.WasReleased;
            }
            if (_api.playerActions.ToggleLight.WasReleased)
            {
                pressedToggleLight = _api.playerActions.ToggleLight.WasReleased;
            }

            // While swapped, scrolling the ability list counts as a flash release and drops the
            // hold, which resets an in-progress scan in DoScanner.
            var listFocusChangeState = _api.playerActions.ItemIncrement.IsPressed || _api.playerActions.ItemDecrement.IsPressed;
            if (state.isSwapped && listFocusChangeState)
            {
                pressedUseFlash = true;
                pressingFlash = false;
            }
            else
            {
                if (_api.playerActions.UseFlash.WasReleased)
                {
                    pressedUseFlash = _api.playerActions.UseFlash.WasReleased;
                }
                if (_api.playerActions.UseFlash.IsPressed)
                {
                    pressingFlash = _api.playerActions.UseFlash.IsPressed;
                }
            }

            // Mouse control - for Device control
            if (mouse && entity.hasControl)
            {
                if (!_api.localPlayer.paused)
                {
                    // Normal mouse turning
                    float newYaw = _api.playerActions.Rotate.X;
                    // Vertical input is negated before accumulating into pitch.
                    float newPitch = -_api.playerActions.Rotate.Y;

                    // While locked, or while being killed, single player on ordinary levels still
                    // allows pitch up to maxPitch minus 15. Yaw stays fixed.
                    if (!canMoveCharacter || (!isKiller && state.isKilling))
                    {
                        if (_api.gameManager.IsSinglePlayer && !_api.mapgen.isFinalLevel && !_api.gameManager.inCutscene && _api.progressData.curLevel != 15)
                        {
                            rotPitch += newPitch * MOUSE_SENSEITIVITY;
                            rotPitch = Mathf.Clamp(rotPitch, minPitch, maxPitch - 15f);
                        }
                    }
                    else
                    {
                        rotPitch += newPitch * MOUSE_SENSEITIVITY;
                        rotPitch = Mathf.Clamp(rotPitch, minPitch, maxPitch);

                        // House mannequin status mirrors horizontal look. The modulo keeps yaw
                        // between -360 and 360 degrees.
                        rotYaw += isUnderMannequinEffect && _api.mapgen.CurMapTheme == MapThemeType.House ? -newYaw * MOUSE_SENSEITIVITY : newYaw * MOUSE_SENSEITIVITY;
                        rotYaw %= 360.0f;
                    }

                }
                else
                {
                    // Reset these below in paused cases
                    pressedLookBackLeft = false;
                    // Pausing clears the edge latches so no stale press fires on resume. Run and
                    // flash are not cleared here.
                    pressedLookBackRight = false;
                    pressedInteract = false;
                    pressedAction = false;
                    pressedSwap = false;
                    pressedUseChalk = false;
                    pressedToggleLight = false;
                }

                // Focus selection
                // Only Increment/Decrement focus
                if (canScrollCategory && !_api.localPlayer.paused && !_api.swarmManager.CanPlayerKillMonster && !_api.localPlayer.swapped)
                {
                    bool hintState = false;

                    // Only one scroll step per debounce window. In the tutorial, any step plays
                    // the select-ability lesson.
                    if (Time.time > scrollHitTime && _api.playerActions.ItemIncrement.IsPressed)
                    {
                        scrollHitTime = Time.time + scrollDebounce;

                        OnIncrementCurListFocus();

                        hintState = true;
                    }
                    else if (Time.time > scrollHitTime && _api.playerActions.ItemDecrement.IsPressed)
                    {
                        scrollHitTime = Time.time + scrollDebounce;

                        OnDecrementCurListFocus();

                        hintState = true;
                    }

                    if (_api.mapgen.isTutorial && hintState)
                    {
                        _api.tutorialManager.PlayTutorialSequence("selectOtherAbility");
                    }
                }
            }
        }

        /// <summary>
        /// Steps the ability index forward with wraparound. With 3 loaded abilities it cycles 0, 1,
        /// 2, 0. Only the Abilities category responds.
        /// </summary>
        private void OnIncrementCurListFocus()
        {
            switch ((HudFocusType)state.categoryFocusID)
                {
                    case HudFocusType.Abilities:
                        if (focusAbilityID == state.invBottles.abilityLoadedCount - 1)
                        {
                            focusAbilityID = 0;
                        }
                        else
                        {
                            focusAbilityID++;
                        }
                        
                        _api.UI.hudDisplay.ShowCurrentAbility();
                        break;
                }
        }

        /// <summary>
        /// Steps backward with wraparound, so from 0 it goes to the last loaded index.
        /// </summary>
        private void OnDecrementCurListFocus()
        {
            switch ((HudFocusType)state.categoryFocusID)
                {
                    case HudFocusType.Abilities:
                        if (focusAbilityID == 0)
                        {
                            focusAbilityID = state.invBottles.abilityLoadedCount - 1;
                        }
                        else
                        {
                            focusAbilityID--;
                        }
                        
                        _api.UI.hudDisplay.ShowCurrentAbility();
                        break;
                }
        }
        #endregion

        /// <summary>
        /// Bolt attach. It registers the entity with multiplayer, abilities and, when mapgen is not
        /// overridden and no cutscene is running, the optimizer.
        /// </summary>
        public override void Attached()
        {
            _api.multiplayer.Register(entity);
            _api.abilities.RegisterEntity(entity);

            if (!_api.mapgen.Settings.isOverridingMapgen && !_api.gameManager.inCutscene)
            {
                _api.optimizer.Register(transform, true);
            }

            if (entity.isOwner && !_api.gameManager.inCutscene)
            {
                // Outside cutscenes the owner seeds state from saved progress: inventory counts,
                // charge usage, health packs, refill time, scanner value and the clue count.
                state.disguiseID = -1;
                state.lastSlowDuration = 2f;

                state.invKeys.CurrAmount = _api.progressData.curKeys;
                state.invChalks.CurrAmount = _api.progressData.curChalks;
                state.invChalks.curDoodleIndex = 0;


                state.invBottles.lastUsedMonsterAbility = -1.0f;
                state.invBottles.CurrAmount = _api.progressData.curBottles;

                state.categoryFocusID = 0;

                state.invLens.shatterVal = 0;
                state.invLens.CurrAmount = _api.progressData.curCharges;
                state.invLens.chargeUsedPercentage = _api.progressData.curChargeUsedPercentage;
                state.invLens.maxHealthpacks = _api.progressData.maxHealthpacks;
                state.invLens.numHealthpacks = _api.progressData.curHealthpacks;
                state.invLens.maxRefillDuration = maxEyeRefillDruation;
                state.invLens.nextFullTime = BoltNetwork.ServerTime;

                state.invLens.scannerVal = 0.5f;

                state.cluesCollected = _api.levelProgress.collectedClues.Count;

                // Apply rosettes
                if (_api.gameManager.IsSinglePlayer && _api.progressData.enhancements != null)
                {
                    // Each enhancement entry counts toward one rosette type, with None counting
                    // toward roses. Maximums are recalculated at once so the bonus slots exist
                    // before items are added.
                    foreach (var mod in _api.progressData.enhancements)
                    {
                        switch (mod)
                        {
                            case Dollhouse.AI.MonsterScareType.Alice:
                                aliMods++;
                                break;
                            case Dollhouse.AI.MonsterScareType.Dahlia:
                                dahMods++;
                                break;
                            case Dollhouse.AI.MonsterScareType.Evelyn:
                                eveMods++;
                                break;
                            case Dollhouse.AI.MonsterScareType.Ivy:
                                ivyMods++;
                                break;
                            case Dollhouse.AI.MonsterScareType.Katherine:
                                katMods++;
                                break;
                            case Dollhouse.AI.MonsterScareType.Vesper:
                                vesMods++;
                                break;
                            case Dollhouse.AI.MonsterScareType.None:
                                rosMods++;
                                break;
                        }
                    }

                    RecalculateMaxInventory();

                    if (_api.levelProgress.pursuerPersona != KillableCharType.Evelyn)
                    {
                        // Unless Evelyn is the pursuer, each Evelyn rosette grants one random item
                        // capped at its maximum. Range(0, 4) yields 0 to 3, so chalk, bottle, key
                        // and charge each have a 1 in 4 chance.
                        for (int i = 0; i < eveMods; i++)
                        {
                            switch (UnityEngine.Random.Range(0, 4))
                            {
                                case 0:
                                    state.invChalks.CurrAmount = Mathf.Min(state.invChalks.CurrAmount + 1, state.invChalks.MaxAmount);
                                    break;
                                case 1:
                                    state.invBottles.CurrAmount = Mathf.Min(state.invBottles.CurrAmount + 1, state.invBottles.MaxAmount);
                                    break;
                                case 2:
                                    state.invKeys.CurrAmount = Mathf.Min(state.invKeys.CurrAmount + 1, state.invKeys.MaxAmount);
                                    break;
                                default:
                                    state.invLens.CurrAmount = Mathf.Min(state.invLens.CurrAmount + 1, state.invLens.MaxAmount);
                                    break;
                            }
                        }
                    }
                }
            }

            // State mapping
            state.SetTransforms(state.transform, transform);
            state.SetAnimator(_animator);

            // Augment callbacks
            state.invBottles.OnAugmentIntellectActivate += IntellectIncreaseRecovery;
            state.invBottles.OnAugmentLaCutActivate += LaCutDoRefund;
            state.invBottles.OnAugmentEscapeTriggered += ApplyInvisibilityAfterDoode;
            state.invBottles.OnAugmentHeelsActivate += HeelsSpeedIncreased;
            state.invBottles.OnAugmentTightsActivate += TightsIncreaseRecovery;
            state.invBottles.OnAugmentCoutureActivate += CoutureIncreaseRunDuration;
            state.invBottles.OnAugmentRecoverActivate += RecoverActivate;

            // Misc callbacks
            state.AddCallback("invLens.isLightOn", ToggleLightState);
            state.AddCallback("invLens.nextFullTime", ApplyFlashEffect);
            // The controller shows the slowed status for lastSlowDuration while isSlowed is set
            // and hides it when it clears.
            state.AddCallback("isSlowed", () =>
            {
                if (state.isSlowed)
                {
                    if (entity.hasControl)
                    {
                        _api.UI.hudDisplay.ShowTargetStatusEffect("Slowed",
                                state.lastSlowDuration,
                                StatusEffectType.SLOWED);
                    }
                }
                else
                {
                    if (entity.hasControl)
                    {
                        _api.UI.hudDisplay.HideTargetStatusEffect("Slowed");
                    }
                }
            });

            // Flash behavios
            state.invLens.OnflashedByOthers += ApplyFlashedEffect;

            state.OnRevived += KillHideOff;

            // Initialization process
            for (int r = 0; r < state.invRecs.processedState.Length; r++)
            {
                // Every recording slot starts unprocessed at -1.
                state.invRecs.processedState[r] = -1;
            }

            // MP interactible state - others can interact with this entity, for saving's sake
            if (!_api.gameManager.IsSinglePlayer)
            {
                // In multiplayer the Player layer joins the interact mask so other players can be
                // raycast and targeted.
                interactioMask = interactioMask | (1 << LayerMask.NameToLayer("Player"));

                CameraModelSetup();
            }
        }

        /// <summary>
        /// Unsubscribes level events, unregisters from multiplayer when mapgen is not overridden
        /// and from abilities, cleans up IK, destroys the helper objects spawned in Awake and
        /// disables this component.
        /// </summary>
        public override void Detached()
        {
            // Clean up API connections
            _api.LevelEnterEvent -= OnLevelEnter;
            _api.LevelExitEvent -= OnLevelExit;
            if (!_api.mapgen.Settings.isOverridingMapgen)
            {
                _api.multiplayer.UnRegister(entity);
            }
            _api.abilities.UnregisterEntity(entity);

            _ik.CleanUp();

            if (doodlePreviewer)
            {
                Destroy(doodlePreviewer.gameObject);
            }
            if (intControl)
            {
                Destroy(intControl.gameObject);
            }
            if (marieAugment)
            {
                Destroy(marieAugment.gameObject);
            }

            enabled = false;
        }

        /// <summary>
        /// The controlling copy registers with the optimizer as local (false, where Attached passes
        /// true), becomes the API's local player, switches its cameras and IK to player mode and
        /// turns on interaction checking.
        /// </summary>
        public override void ControlGained()
        {
            if (!_api.mapgen.Settings.isOverridingMapgen && !_api.gameManager.inCutscene)
            {
                _api.optimizer.Register(transform, false);
            }

            _api.localPlayer.SetAnimator(_animator);
            _api.localPlayerEntity = entity;

            CameraModelSetup();
            intControl.enabled = true;
        }

        /// <summary>
        /// Losing control switches the cameras and IK back and stops interaction checking.
        /// </summary>
        public override void ControlLost()
        {
            CameraModelSetup();
            intControl.enabled = false;
        }

        /// <summary>
        /// Looks up the reveal and outline child cameras on the player camera. Either may be
        /// missing.
        /// </summary>
        void CameraModelSetup()
        {
            // Setup
            Transform revealTr = mainPlayerCamera.transform.Find("RevealCamera");
            Camera revealCam = revealTr != null ? revealTr.GetComponent<Camera>() : null;
            Transform outlineSTr = mainPlayerCamera.transform.Find("OutLineCamS");

            if (!entity.hasControl)
            {
                if (revealCam != null)
                {
                    // A copy without control renders the RecordingOutline layer on its reveal
                    // camera, shows the outline camera and uses the monster IK setup.
                    revealCam.cullingMask = revealCam.cullingMask | (1 << LayerMask.NameToLayer("RecordingOutline"));
                    revealCam.gameObject.SetActive(true);
                }

                if (outlineSTr != null)
                {
                    outlineSTr.gameObject.SetActive(true);
                }

                Debug.Log("Setup Camera for non-controlled character", this.gameObject);
                _ik.SetAsMonster();
            }
            else
            {
                if (revealCam != null)
                {
                    // The controlling copy removes that layer and turns the reveal camera off only
                    // when its culling mask is left empty.
                    revealCam.cullingMask = revealCam.cullingMask & ~(1 << LayerMask.NameToLayer("RecordingOutline"));
                    if (revealCam.cullingMask == 0)
                    {
                        revealCam.gameObject.SetActive(false);
                    }
                }

                if (outlineSTr != null)
                {
                    outlineSTr.gameObject.SetActive(false);
                }

                _ik.SetAsPlayer();
            }
        }

        #region Slow Status
        /// <summary>
        /// Writes the slow into replicated state and restarts the timer, so a new slow replaces the
        /// remaining time of an older one.
        /// </summary>
        public void SlowTarget(float targetAmount, float duration = 2f)
        {
            state.isSlowed = true;
            state.lastSlowModifier = targetAmount;
            state.lastSlowDuration = duration;

            if (slowIenu != null)
            {
                StopCoroutine(slowIenu);
            }
            slowIenu = SlowProgress(duration);
            StartCoroutine(slowIenu);
        }

        /// <summary>
        /// Counts on server time, adding paused time to the start so pauses don't consume the slow.
        /// Leaving the level ends the loop early, and the slow is still cleared.
        /// </summary>
        IEnumerator SlowProgress(float duration)
        {
            float startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < duration)
            {
                if (_api.exitedLevel)
                {
                    break;
                }

                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            state.isSlowed = false;
            if (entity.hasControl)
            {
                _api.UI.hudDisplay.HideTargetStatusEffect("Slowed");
            }

            slowIenu = null;
            yield break;
        }
        #endregion

        #region Visibility Status
        /// <summary>
        /// Does nothing while this player's own camera is active. Otherwise the outline shows until
        /// UnrevealTarget.
        /// </summary>
        public void RevealTarget()
        {
            if (mainPlayerCamera.gameObject.activeSelf)
            {
                return;
            }

            OutlineController oc = GetComponentInChildren<OutlineController>();
            if (oc != null)
            {
                oc.Show();
            }
        }

        /// <summary>
        /// Same guard as above, showing the outline for the given duration only.
        /// </summary>
        public void RevealTarget(float duration)
        {
            if (mainPlayerCamera.gameObject.activeSelf)
            {
                return;
            }

            OutlineController oc = GetComponentInChildren<OutlineController>();
            if (oc != null)
            {
                oc.ShowFor(duration);
            }
        }

        /// <summary>
        /// Same guard as above; hides the outline.
        /// </summary>
        public void UnrevealTarget()
        {
            if (mainPlayerCamera.gameObject.activeSelf)
            {
                return;
            }

            OutlineController oc = GetComponentInChildren<OutlineController>();
            if (oc != null)
            {
                oc.Hide();
            }
        }
        #endregion

        #region Player Related
        /// <summary>
        /// Adds lens damage unless the player is swapped and clamps it to 0..1. Shatter 0.3 hit by
        /// 0.05 becomes 0.35, which gives a glitch of 0.2 + 0.3 × 0.35 = 0.305. Any hit turns the
        /// light off.
        /// </summary>
        public void StruckByAmount(float shatterAddition, Vector3 hitDirection = default(Vector3), bool applyEffect = true)
        {
            if (state.isSwapped)
            {
                return;
            }
            float curShatterVal = state.invLens.shatterVal;

            curShatterVal += shatterAddition;
            curShatterVal = Mathf.Clamp01(curShatterVal);
            state.invLens.shatterVal = curShatterVal;
            
            if (state.invLens.isLightOn)
            {
                _imCon.headLight.FlickerFlashLight(0.7f);
                state.invLens.isLightOn = false;
                
                if (entity.hasControl)
                {
                    _api.interactionController.PlayLightSound(2);
                }
            }

            if (entity.hasControl)
            {
                _api.UI.hudControls.TurnRepairOn();
                _imCon.SetMannequinAnimTarget(Mathf.Lerp(minStruckGlitchAmount, maxStruckGlitchAmount, curShatterVal));

                // With applyEffect false, as in fire ticks, the damage still counts but the
                // shatter overlay and head jolt are skipped.
                if (applyEffect)
                {
                    _api.swarmManager.LensDamageStart(true);
                    _api.swarmManager.lensDamage.SetShatterEffect(state.invLens.shatterVal);

                    _ik.ApplyStruckHeadModifier(hitDirection);
                }

                // Only the controller stamps lastStruckTime, which starts the heal pause window.
                lastStruckTime = Time.time;
            }
        }

        /// <summary>
        /// Fire is ignored while the player can kill the monster. Otherwise each hit adds 0.05
        /// shatter, starts the 10 second burn window, shows the fire overlay and ends any sight
        /// swap.
        /// </summary>
        public void StruckByFire()
        {
            if (_api.swarmManager.CanPlayerKillMonster)
            {
                return;
            }

            lastHurtByFireTime = Time.time;
            StruckByAmount(0.05f);

            if (entity.hasControl)
            {
                _api.swarmManager.lensDamage.ToggleFireDamage(true);
            }

            if (_api.abilities.sightSwap.IsActive(entity))
            {
                _api.abilities.sightSwap.DoSwap(entity);
            }
        }

        /// <summary>
        /// Multiplayer only. With that character upgrade loaded, entering a room grants
        /// invisibility once per cooldown.
        /// </summary>
        public void EnteredRoom()
        {
            if (_api.gameManager.IsSinglePlayer)
            {
                return;
            }
            // Alice frame
            if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 2))
            {
                // A zero means Alice's frame has not been used yet. The cooldown is measured
                // on the server clock.
                if (aliceFrameLastInvisibleTime == 0 || BoltNetwork.ServerTime - aliceFrameLastInvisibleTime > _api.augments.characters.alice_frame_cooldown)
                {
                    aliceFrameLastInvisibleTime = BoltNetwork.ServerTime;
                    ApplyInvisibility(_api.augments.characters.alice_frame_invisibleDuration);
                }
            }
        }

        /// <summary>
        /// Restarts the invisibility timer. The controller sees its own status and, in single
        /// player, the focused monster's path is cleared. On other peers the status shows only to
        /// the player whose kill target this is.
        /// </summary>
        public void ApplyInvisibility(float duration)
        {
            if (invisibilityIenu != null)
            {
                StopCoroutine(invisibilityIenu);
            }
            invisibilityIenu = _ApplyInvisibility(duration);
            StartCoroutine(invisibilityIenu);

            if (entity.hasControl)
            {
                _api.UI.hudDisplay.ShowTargetStatusEffect("Invisibility",
                                                duration,
                                                StatusEffectType.HIDDEN);

                if (_api.gameManager.IsSinglePlayer && _api.swarmManager.focus)
                {
                    _api.swarmManager.focus.motionController.ClearPath();
                }
            }
            else
            {
                if (!_api.gameManager.IsSinglePlayer)
                {
                    if (_api.localPlayerEntity != entity)
                    {
                        IPlayerState localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
                        if (localPlayerState != null && localPlayerState.killTarget == entity)
                        {
                            _api.UI.hudDisplay.ShowTargetStatusEffect("Invisibility",
                                                            duration,
                                                            StatusEffectType.DIRECT_DISABLED);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Escape augment handler. It grants invisibility for the configured ivy escape duration.
        /// </summary>
        void ApplyInvisibilityAfterDoode()
        {
            ApplyInvisibility(_api.augments.characters.ivy_escape_invisibleDuration);
        }

        /// <summary>
        /// Hides the mesh and sets the replicated invisible flag for the duration in server time,
        /// with paused time excluded.
        /// </summary>
        IEnumerator _ApplyInvisibility(float duration)
        {
            _ik.HideMesh();
            state.invisible = true;

            float startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < duration)
            {
                if (_api.exitedLevel)
                {
                    yield break;
                }

                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            _ik.ShowMesh();
            state.invisible = false;
        }

        /// <summary>
        /// Stops the timer, restores the mesh and flag at once and hides the HUD status for the
        /// controller.
        /// </summary>
        public void StopInvisibility()
        {
            if (invisibilityIenu != null)
            {
                StopCoroutine(invisibilityIenu);
            }

            _ik.ShowMesh();
            state.invisible = false;

            if (entity.hasControl)
            {
                _api.UI.hudDisplay.HideTargetStatusEffect("Invisibility");
            }
        }

        /// <summary>
        /// Runs on every copy when nextFullTime changes, so every peer sees and hears this player's
        /// flash.
        /// </summary>
        void ApplyFlashEffect()
        {
            _api.swarmManager.FlashCanUseEffect(_voiceSource);
            _imCon.headLight.DoFlash();
        }

        /// <summary>
        /// Being flashed ends invisibility and blocks killing for 2 seconds. A repeat flash
        /// restarts the 2 seconds.
        /// </summary>
        public void ApplyFlashedEffect()
        {
            if (state.invisible)
            {
                StopInvisibility();
            }
            _ik.ApplyFlash();

            if (flashedIenu != null)
            {
                StopCoroutine(flashedIenu);
            }
            flashedIenu = _ApplyFlashedEffect(duration: 2f);
            StartCoroutine(flashedIenu);
        }

        /// <summary>
        /// cannotKill is replicated state, so the block is visible to every peer. The HUD entry is
        /// shown with lastSlowDuration while the block itself lasts duration.
        /// </summary>
        IEnumerator _ApplyFlashedEffect(float duration)
        {
            state.cannotKill = true;

            if (entity.hasControl)
            {
                _api.UI.hudDisplay.ShowTargetStatusEffect("flashedCannotKill",
                                                state.lastSlowDuration,
                                                StatusEffectType.CANNOT_ATTACK);
            }

            float startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < duration)
            {
                if (_api.exitedLevel)
                {
                    yield break;
                }

                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }
            state.cannotKill = false;

            if (entity.hasControl)
            {
                _api.UI.hudDisplay.HideTargetStatusEffect("flashedCannotKill");
            }
        }

        /// <summary>
        /// Cooldown multiplier is 1 minus the modifier times the loaded ability count, clamped. A
        /// modifier of 0.1 with 3 abilities gives 0.7, and 10 or more abilities give 0.
        /// </summary>
        void IntellectIncreaseRecovery()
        {
            float amount = _api.augments.bottles.intellectCooldownModifier * state.invBottles.abilityLoadedCount;
            amount = 1f - Mathf.Clamp01(amount);
            _api.abilities.UpdateCooldownModifier(entity, amount);
        }

        void IntellectOff()
        {
            _api.abilities.UpdateCooldownModifier(entity, 1f);
        }

        void LaCutDoRefund()
        {
            _api.abilities.SetRefunding(entity, true);
        }

        void LaCutOff()
        {
            _api.abilities.SetRefunding(entity, false);
        }

        /// <summary>
        /// Heels, tights and couture scale one motor stat each. Their Off counterparts pass 1 to
        /// restore it.
        /// </summary>
        void HeelsSpeedIncreased()
        {
            _motor.IncreaseMoveSpeed(_api.augments.wardrobe.heels_moveSpeedMod);
        }

        void HeelsOff()
        {
            _motor.IncreaseMoveSpeed(1f);
        }

        void TightsIncreaseRecovery()
        {
            _motor.IncreaseRecoverySpeed(_api.augments.wardrobe.tights_recoveryMod);
        }

        void TightsOff()
        {
            _motor.IncreaseRecoverySpeed(1f);
        }

        void CoutureIncreaseRunDuration()
        {
            _motor.IncreaseRunDuration(_api.augments.wardrobe.couture_runTimeMod);
        }

        void CoutureOff()
        {
            _motor.IncreaseRunDuration(1f);
        }

        void RecoverActivate()
        {
            _motor.ApplyRecoverSpeedUp();
        }

        /// <summary>
        /// Activating the player camera also triggers its static effect if a receiver exists and
        /// moves the IK to this perspective.
        /// </summary>
        public void SightSwapOn()
        {
            mainPlayerCamera.gameObject.SetActive(true);
            mainPlayerCamera.SendMessage("TriggerStaticEffect", SendMessageOptions.DontRequireReceiver);
            _ik.UseThisPerspective();
        }

        public void SightSwapOff()
        {
            mainPlayerCamera.gameObject.SetActive(false);
            _ik.DisablePerspective();
        }

        public void DoAbilityAnimation(int id=0)
        {
            _ik.DoAbilityAnimation(id);
        }

        /// <summary>
        /// The killer is slid to 8 units from the victim, along the line from victim to killer, on
        /// the owner or controller. Voice clips play only for the controller and only when both
        /// source and clip exist.
        /// </summary>
        public void DoKillAnimation(Animator otherAnimator, bool isKiller)
        {
            this.isKiller = isKiller;
            if (isKiller)
            {
                // Translate only on local controlled player
                if (entity.isOwner || entity.hasControl)
                {
                    Vector3 diff = (transform.position - otherAnimator.transform.position).normalized;
                    Vector3 targetPosition = otherAnimator.transform.position + diff * 8f;
                    StartCoroutine(DoKillerTranslation(targetPosition));
                }

                if (entity.hasControl && _voiceSource && deathKillerClip)
                {
                    _voiceSource.PlayOneShot(deathKillerClip);
                }

                _ik.DoKillerAnimation(otherAnimator);
            }
            else
            {
                if (entity.hasControl && _voiceSource && deathVictimClip)
                {
                    _voiceSource.PlayOneShot(deathVictimClip);
                }
                _ik.DoVictimAnimation(otherAnimator);
            }
        }

        public void DoDeathAnimation()
        {
            _ik.DoVictimAnimation(null);
        }

        /// <summary>
        /// Interpolates toward the target over half a second of fixed steps. curVal is t × 2, so t
        /// = 0.25 is halfway.
        /// </summary>
        IEnumerator DoKillerTranslation(Vector3 targetPosition)
        {
            Vector3 originalPosition = transform.position;
            for (float t = 0; t < 0.5f; t += Time.fixedDeltaTime)
            {
                float curVal = Mathf.Clamp01(t * 2f);
                transform.position = Vector3.Lerp(originalPosition, targetPosition, curVal);
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Freezes movement and sets pitch to the negated angle between forward and the line from a
        /// point 1.5 units below the controller's height above the origin to the target.
        /// Vector3.Angle is unsigned, so pitch is never positive.
        /// </summary>
        public void ForceLookAt(Transform lookTarget)
        {
            canMoveCharacter = false;

            // For some reason this works
            // IK is initialized at after in level because of how important/low the monster is
            _ik.DoForceLook(lookTarget);

            Vector3 height = transform.position + Vector3.up * (_cc.height - 1.5f);
            rotPitch = -Vector3.Angle(lookTarget.position - height, transform.forward);
        }

        /// <summary>
        /// Clears the forced look and gives movement back.
        /// </summary>
        public void ReleaseLookAt()
        {
            _ik.DoForceLook(null);
            canMoveCharacter = true;
        }

        public void KillHideOn()
        {
            _ik.HideMesh();
        }

        /// <summary>
        /// Also the OnRevived handler. It clears the killing flag, reopens the controller's eyelids
        /// and shows the mesh.
        /// </summary>
        public void KillHideOff()
        {
            state.isKilling = false;
            if (entity.hasControl)
            {
                _api.UI.eyelidsController.OpenEyelidsSlow(3f);
            }
            _ik.ShowMesh();
        }

        /// <summary>
        /// The knife adds the Monster layer to the interact mask so monsters can be targeted.
        /// KillKnifeOff removes it.
        /// </summary>
        public void KillKnifeOn()
        {
            _ik.EnableKnife();
            interactioMask = interactioMask | (1 << LayerMask.NameToLayer("Monster"));
        }

        public void KillKnifeOff()
        {
            _ik.DisableKnife();
            interactioMask = interactioMask & ~(1 << LayerMask.NameToLayer("Monster"));
        }
        #endregion

        #region Bolt stuff
        /// <summary>
        /// Clears every latch including run and held flash, unlike the paused path in PollKeys.
        /// </summary>
        public void ResetControllerInput()
        {
            pressedLookBackLeft = false;
            pressedLookBackRight = false;
            pressedRun = false;
            pressedInteract = false;
            pressedAction = false;
            pressedSwap = false;
            pressedToggleLight = false;
            pressedUseFlash = false;
            pressingFlash = false;
            pressedUseChalk = false;
        }

        /// <summary>
        /// Bolt calls this on the controlling machine each tick. Polling without mouse look, it
        /// builds the command from the latches and the current view angles.
        /// </summary>
        public override void SimulateController()
        {
            PollKeys(false);

            // Absolutly necessazery
            IPlayerCommandInput input = PlayerCommand.Create();

            // Input is zeroed while the controller is paused, while this player is a kill victim,
            // outside InGame, or in multiplayer once the countdown has run out.
            if ((entity.hasControl && _api.localPlayer.paused) || (!isKiller && state.isKilling) || _api.gameState != GameState.InGame || (!_api.gameManager.IsSinglePlayer && _api.progressData.countDownTimer <= 0))
            {
                input.Movement = Vector2.zero;
                input.LookBackLeft = false;
                input.LookBackRight = false;
                input.Run = false;
                input.Interact = false;
                input.DoAction = false;
                input.DoSwap = false;
                input.UseFlash = false;
                input.UseChalk = false;
                input.ToggleLight = false;
            }
            else
            {
                input.Movement = movement;
                input.LookBackLeft = pressedLookBackLeft;
                input.LookBackRight = pressedLookBackRight;
                input.Run = pressedRun;
                input.Interact = pressedInteract;

                // Chalk, light and swap are only forwarded outside cutscenes, and light only while
                // not swapped. Interaction, action and flash are forwarded regardless.
                if (!_api.gameManager.inCutscene)
                {
                    input.UseChalk = pressedUseChalk;
                    if (!_api.localPlayer.swapped)
                    {
                        input.ToggleLight = pressedToggleLight;
                    }
                    else
                    {
                        input.ToggleLight = false;
                    }

                    input.DoSwap = pressedSwap;
                }

                input.DoAction = pressedAction;
                input.UseFlash = pressedUseFlash;
                input.HoldFlash = pressingFlash;

                // Wrong Side Road Mode
                if (isUnderMannequinEffect && _api.mapgen.CurMapTheme == MapThemeType.House)
                {
                    // House mannequin status reverses movement as well as yaw.
                    input.Movement *= -1f;
                }

                // Reset state
                pressedLookBackLeft = false;
                // Latches are cleared only after a command has taken them, so each press reaches
                // exactly one command.
                pressedLookBackRight = false;
                pressedInteract = false;
                pressedAction = false;
                pressedSwap = false;
                pressedUseFlash = false;
                pressingFlash = false;
                pressedUseChalk = false;
                pressedToggleLight = false;
            }

            input.focusAbilityID = focusAbilityID;
            // Angles are normalised for the command. Yaw 90 becomes 0.25 and pitch 45 becomes
            // 0.25, and ExecuteCommand multiplies them back.
            input.Yaw = rotYaw / 360.0f;
            input.Pitch = rotPitch / 180.0f;

            entity.QueueInput(input);
        }

        /// <summary>
        /// Counts how many replays have run since the last first execution (curLoopFrameCount). It
        /// drops further replays only on a predicting client that does not own the entity, below 12
        /// frames per second, more than 0.002 seconds after the last correction and past 5 replays.
        /// </summary>
        bool ShouldDrop()
        {
            // Looks for mask set within one sub-window, not executing simulation multiple times
            // Detects frame rate drop
            if (entity.hasControl && !entity.isOwner && _api.debug.fps < 12 && (Time.realtimeSinceStartup - lastResetInterval) > 0.002f && curLoopFrameCount > 5)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Records a pending pose and flags it. Nothing moves here.
        /// </summary>
        public void TeleportTo(Vector3 targetPosition, Quaternion targetRotation)
        {
            needToTeleport = true;
            teleportPosition = targetPosition;
            teleportRotation = targetRotation;
        }

        /// <summary>
        /// Bolt runs this on the owner and on the predicting controller. With resetState it snaps
        /// the motor to the authoritative result; otherwise it simulates the command, and replays
        /// repeat only the movement.
        /// </summary>
        public override void ExecuteCommand(Command c, bool resetState)
        {
            PlayerCommand cmd = (PlayerCommand)c;

            // Reset State Enacting
            if (resetState)
            {
                _motor.SetState(cmd.Result.Position,
                                cmd.Result.Velocity,
                                state.tiredness);
                // The correction time starts the window that ShouldDrop measures.
                lastResetInterval = Time.realtimeSinceStartup;
            }
            else
            {
                // Reset state "ignoring" once
                if (!cmd.IsFirstExecution && ShouldDrop())
                {
                    return;
                }

                // A slowed player passes the replicated slow modifier to the motor; otherwise 1 is
                // used.
                float slowModifier = 1f;
                if (state.isSlowed)
                {
                    slowModifier = state.lastSlowModifier;
                }

                PlayerMotor.State updatedState = _motor.Move(cmd.Input.Movement,
                                                            cmd.Input.Run,
                                                            cmd.Input.Yaw * 360.0f,
                                                            slowModifier);

                cmd.Result.Position = updatedState.position;
                cmd.Result.Velocity = updatedState.velocity;

                // Replays increment the counter, and a first execution resets it to 0.
                curLoopFrameCount++;

                if (cmd.IsFirstExecution)
                {
                    curLoopFrameCount = 0;
                    // Pitch, tiredness and look-back flags, plus every gameplay action below,
                    // apply once per command on its first execution, so replays never repeat an
                    // interaction.
                    state.pitch = cmd.Input.Pitch * 180.0f;
                    state.tiredness = updatedState.tiredness;

                    state.lookBackLeft = cmd.Input.LookBackLeft;
                    state.lookBackRight = cmd.Input.LookBackRight;

                    // Actions stop in multiplayer when the countdown reaches 0.
                    if (_api.gameManager.IsSinglePlayer || _api.progressData.countDownTimer > 0)
                    {
                        if (entity.isOwner || entity.hasControl)
                        {
                            // We put expensive ray checks here just to be careful.
                            // since this is run twice per frame really...
                            Ray actionRay = new Ray(mainPlayerCamera.transform.position, mainPlayerCamera.transform.forward);

                            Collider hit;
                            bool hitObj = DoInteractFocus(actionRay, out hit);

                            RaycastHit wallHit;
                            bool hitWall = _action.FocusCheckDoodle(actionRay, out wallHit, true);

                            // Interactions
                            if (cmd.Input.Interact && hitObj)
                            {
                                DoInteract(cmd, hit);
                            }
                            else if (cmd.Input.Interact && !hitWall)
                            {
                                TryDoodleRemove();
                            }

                            // Chalk action
                            if (cmd.Input.UseChalk)
                            {
                                _action.ActionDoodle(wallHit, actionRay, hitWall);
                            }

                            // Ability current constraint needs to go first

                            // Ability switch
                            if (state.invBottles.curFocusIndex != cmd.Input.focusAbilityID)
                            {
                                Ability logAbility = _api.abilities.GetCurrentAbility(entity);
                                if (logAbility && logAbility.IsSelected(entity))
                                {
                                    logAbility.Deselect(entity);
                                }
                            }
                            state.invBottles.curFocusIndex = cmd.Input.focusAbilityID;

                            RaycastHit hitAbility;
                            bool hitAbilit = _action.FocusCheckAbility(actionRay, out hitAbility);

                            if (entity.hasControl)
                            {
                                if (!_api.ambientMusic.isInSafeRoom && !_api.gameManager.inCutscene)
                                {
                                    _api.UI.hudDisplay.DisplayUseAbilityHotkey(hitAbilit);
                                }
                            }

                            // Ability Usage
                            if (cmd.Input.DoAction)
                            {
                                _action.ActionAbility(hitAbilit);
                            }

                            // Ability Selection
                            Ability curAbility = _api.abilities.GetCurrentAbility(entity);
                            if (curAbility)
                            {
                                if (!curAbility.IsSelected(entity) && hitAbilit)
                                {
                                    curAbility.Select(entity);
                                }
                                else if (!hitAbilit)
                                {
                                    curAbility.Deselect(entity);
                                }
                            }

                            // Swap usage
                            RaycastHit ignoredHitInfo;
                            // Swap availability comes from the sight swap ability and is further
                            // blocked by the Hedge mannequin status. It also drives the
                            // controller's hotkey icon.
                            bool canDoSwap = _api.abilities.sightSwap.CanIUse(entity, new Ray(), out ignoredHitInfo);
                            canDoSwap &= !(_api.mapgen.CurMapTheme == MapThemeType.Hedge && isUnderMannequinEffect);
                            if (entity.hasControl)
                            {
                                _api.UI.hudDisplay.SetSightSwapIconHotKeySection(canDoSwap);
                            }

                            if (cmd.Input.DoSwap)
                            {
                                // Swapping is allowed during a running level outside safe rooms,
                                // or in the tutorial between picking up the repair kit and
                                // repairing the eye. Otherwise the controller gets a refusal.
                                if (_api.levelStarted && !_api.exitedLevel && !_api.ambientMusic.isInSafeRoom)
                                {
                                    DoSightSwap(canDoSwap);
                                }
                                else if (_api.mapgen.isTutorial && _api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpRepairKit") && !_api.progressData.tutorialState.tutorialFlagsReached.Contains("repairEye"))
                                {
                                    DoSightSwap(canDoSwap);
                                }
                                else
                                {
                                    if (entity.hasControl)
                                    {
                                        _api.abilities.sightSwap.CannotUseEffect();
                                        _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5f);
                                    }
                                }
                            }

                            // Flash usage 
                            if (cmd.Input.UseFlash && !state.isSwapped)
                            {
                                DoFlash();
                            }

                            // Scanner usage
                            DoScanner(cmd.Input.HoldFlash, cmd.Input.UseFlash);

                            // Toggle light
                            if (entity.hasControl)
                            {
                                _api.UI.hudDisplay.SetFlashlightHotkey(CanToggleLight());
                            }

                            if (cmd.Input.ToggleLight)
                            {
                                DoToggleLight();
                            }
                        }
                    }

                    // Writes the motor's animation speeds into state, where DoFlashLightUpdate
                    // also reads them for the recharge rate.
                    PerformAnimations(updatedState);
                }
            }
        }

        /// <summary>
        /// speedH and speedV are replicated, so other peers animate from the same values.
        /// </summary>
        void PerformAnimations(PlayerMotor.State motorState)
        {
            state.speedH = motorState.animVal.x;
            state.speedV = motorState.animVal.y;
        }
        #endregion

        #region Healing Kit
        public bool isHealing
        {
            get
            {
                return isUsingHealthPack;
            }
        }
        #endregion

        #region Interact System
        /// <summary>
        /// Returns whether an interactable, killable player or killable monster is in focus. Hit
        /// receives the collider. Focus and Unfocus messages and cursor states change only for the
        /// controlling copy.
        /// </summary>
        bool DoInteractFocus(Ray ray, out Collider hit)
        {
            // Pre-cursor
            if (_api.features.disableFocusOnSightSwap && _api.localPlayer.swapped && !_api.swarmManager.CanPlayerKillMonster)
            {
                if (lastFocusedItem != null)
                {
                    _api.localPlayer.m1State = CursorState.Unfocused;
                    lastFocusedItem.SendMessage("Unfocus", SendMessageOptions.DontRequireReceiver);
                    lastFocusedItem = null;
                }

                hit = null;
                return false;
            }

            if (preventInteraction)
            {
                if (lastFocusedItem != null)
                {
                    _api.localPlayer.m1State = CursorState.Unfocused;
                    lastFocusedItem.SendMessage("Unfocus", SendMessageOptions.DontRequireReceiver);
                    lastFocusedItem = null;
                }

                hit = null;
                return false;
            }

            bool _hit = false;

            hit = null;
            // Proximity mode takes the first non-null collider from the checker's array. Otherwise
            // a raycast of maxInteractDist against the interact mask is used.
            if (_api.features.proximity)
            {
                Collider[] results = intControl.GetInteractableObjectArray();
                if (results != null)
                {
                    for (int i = 0; i < results.Length; i++)
                    {
                        if (results[i] != null)
                        {
                            hit = results[i];
                            _hit = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                RaycastHit rayHit;
                _hit = Physics.Raycast(ray, out rayHit, maxInteractDist, interactioMask);
                hit = rayHit.collider;
            }

            if (_hit)
            {
                // Testing for killable state (regrettably, its mulptiplayer only)
                bool canCursorStateChange = hit.gameObject.layer == LayerMask.NameToLayer("Player") && !_api.gameManager.IsSinglePlayer;
                canCursorStateChange &= !_api.multiplayer.ThisRoundHasDoneKill(entity) && !state.cannotKill && (_api.multiplayer.nextRoundStartTime - BoltNetwork.ServerTime) > _api.multiplayer.roundGracePeriodDuration;
                if (canCursorStateChange)
                {
                    // Switch out everything
                    var hitPlayer = hit.GetComponentInParent<BoltEntity>();
                    if (hitPlayer == null || hitPlayer == entity)
                    {
                        return false;
                    }

                    if (hitPlayer.StateIs<IPlayerState>())
                    {
                        var playerState = hitPlayer.GetState<IPlayerState>();
                        if (playerState != null)
                        {
                            // The target must be visible, not busy killing and not hunting this
                            // player. Bots only need to be unhidden. Anything else is not
                            // killable.
                            canCursorStateChange &= !playerState.invisible && !playerState.isKilling && playerState.killTarget != entity;
                        }
                        else
                        {
                            canCursorStateChange = false;
                        }
                    }
                    else if (hitPlayer.StateIs<IAIState>())
                    {
                        SmartAIController bot = hitPlayer.GetComponent<SmartAIController>();
                        if (bot != null)
                        {
                            canCursorStateChange &= !bot.isHidden;
                        }
                        else
                        {
                            canCursorStateChange = false;
                        }
                    }
                }

                // Test For Monster interaction
                bool canMonsterStateChange = hit.gameObject.layer == LayerMask.NameToLayer("Monster");
                if (canMonsterStateChange)
                {
                    MonsterAIController ai = hit.GetComponentInParent<MonsterAIController>();
                    if (ai == null)
                    {
                        return false;
                    }

                    // Monsters with the Mannequin profile are never killable.
                    canMonsterStateChange &= ai.profile != AIProfile.Mannequin;
                }

                bool canInteract = hit.gameObject.layer == LayerMask.NameToLayer("Interactive") || hit.gameObject.layer == LayerMask.NameToLayer("Clue") || canCursorStateChange || canMonsterStateChange;
                if (canInteract)
                {
                    // Interaction point found
                    if (hit.attachedRigidbody != lastFocusedItem)
                    {
                        if (entity.hasControl)
                        {
                            _api.localPlayer.m1State = CursorState.Focused;
                            if (lastFocusedItem != null)
                            {
                                lastFocusedItem.SendMessage("Unfocus", SendMessageOptions.DontRequireReceiver);
                                lastFocusedItem = null;
                            }

                            if (hit.attachedRigidbody != null)
                            {
                                lastFocusedItem = hit.attachedRigidbody;
                                lastFocusedItem.SendMessage("Focus", SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }
                    else if (canCursorStateChange || canMonsterStateChange)
                    {
                        if (entity.hasControl)
                        {
                            if (lastFocusedItem != null)
                            {
                                // Test for modified cursor or not
                                lastFocusedItem.SendMessage("Unfocus", SendMessageOptions.DontRequireReceiver);
                                lastFocusedItem = null;
                            }

                            // Re-aiming at the same killable target switches the cursor. Single
                            // player before level 14 shows a puzzle hint with a plain focus cursor
                            // instead of the kill cursor.
                            if (_api.gameManager.IsSinglePlayer && _api.progressData.curLevel < 14)
                            {
                                _api.localPlayer.m1State = CursorState.Focused;
                                _api.UI.hudDisplay.ShowMessageHint("popgenpuzzle");
                            }
                            else
                            {
                                _api.localPlayer.m1State = CursorState.Killable;
                            }
                        }
                    }

                    return true;
                }

                // Something was hit but is not interactable, so focus is dropped.
                if (entity.hasControl)
                {
                    _api.localPlayer.m1State = CursorState.Unfocused;
                    if (lastFocusedItem != null)
                    {
                        lastFocusedItem.SendMessage("Unfocus", SendMessageOptions.DontRequireReceiver);
                        lastFocusedItem = null;
                    }
                }

                return false;
            }

            if (entity.hasControl)
            {
                _api.localPlayer.m1State = CursorState.Unfocused;
                if (lastFocusedItem != null)
                {
                    lastFocusedItem.SendMessage("Unfocus", SendMessageOptions.DontRequireReceiver);
                    lastFocusedItem = null;

                    // Unshow
                    _api.UI.hudDisplay.HideMessageHintLine();
                }
            }

            return false;
        }

        /// <summary>
        /// Shares interactFrame with DoInteract, so erasing and interacting use one 20 frame gate.
        /// The owner unfreezes a frozen doodle entity and disables its PickupOptimizer before
        /// hiding it.
        /// </summary>
        void TryDoodleRemove()
        {
            if (lastFocusedDoodle != null)
            {
                if (interactFrame + 20 > BoltNetwork.ServerFrame)
                {
                    return;
                }
                interactFrame = BoltNetwork.ServerFrame;

                DoodleController dc = lastFocusedDoodle.GetComponent<DoodleController>();
                if (entity.isOwner)
                {
                    if (dc.entity.isFrozen)
                    {
                        PickupOptimizer po = dc.GetComponent<PickupOptimizer>();
                        if (po)
                        {
                            po.enabled = false;
                        }
                        dc.entity.Freeze(false);
                    }

                    dc.state.Hide();
                }

                if (entity.hasControl)
                {
                    _api.interactionController.PlayDoodleSound(1);
                }
                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("eraseDoodle");
                }
                _api.UI.hudDisplay.HideMessageHintLine();
            }
        }

        /// <summary>
        /// The frame is stamped only after the layer fence passes, so a hit on an ignored layer
        /// doesn't use up the gate.
        /// </summary>
        void DoInteract(PlayerCommand cmd, Collider hit)
        {
            if (interactFrame + 20 > BoltNetwork.ServerFrame)
            {
                return;
            }

            // Interaction fence
            bool isPlayer = hit.gameObject.layer == LayerMask.NameToLayer("Player");
            bool isMonster = hit.gameObject.layer == LayerMask.NameToLayer("Monster");
            if (hit.gameObject.layer != LayerMask.NameToLayer("Interactive") && hit.gameObject.layer != LayerMask.NameToLayer("Clue") && !isPlayer && !isMonster)
            {
                return;
            }
            interactFrame = BoltNetwork.ServerFrame;

            Rigidbody target = hit.attachedRigidbody;
            if (target != null)
            {
                // Objects with a rigidbody receive "Interact" with this entity as the argument.
                target.SendMessage("Interact", entity, SendMessageOptions.DontRequireReceiver);
            }
            else if (isMonster)
            {
                MonsterAIController ai = hit.transform.GetComponentInParent<MonsterAIController>();
                if (ai == null)
                {
                    return;
                }

                _api.swarmManager.ExecutePlayerKillMonster(entity, ai);
            }
            else if (isPlayer && !_api.gameManager.IsSinglePlayer)
            {
                BoltEntity hitPlayer = hit.transform.GetComponentInParent<BoltEntity>();
                // Player kills are requested only by the owner and go to the server as a
                // KillingPlayerStart event. Self-hits are ignored.
                if (!entity.isOwner || hitPlayer == null || hitPlayer == entity)
                {
                    return;
                }

                Debug.Log("Player: " + entity.networkId + " kills " + hitPlayer.networkId);

                var target_kill = KillingPlayerStart.Create(GlobalTargets.OnlyServer);
                target_kill.killer = entity;
                target_kill.killed = hitPlayer;
                target_kill.Send();
            }
        }
        #endregion

        #region SightSwap

        /// <summary>
        /// Spends the swap input. When swapping is not possible it may start a health pack or show
        /// refusal feedback; otherwise it toggles the swap. Swap attempts are gated 15 frames
        /// apart.
        /// </summary>
        void DoSightSwap(bool canDoSwap)
        {
            if (swapFrame + 15 > BoltNetwork.ServerFrame)
            {
                return;
            }

            if (!canDoSwap)
            {
                // A health pack is used only when damaged, not swapped, not already healing and
                // with packs left. Resetting the fire timer to negative infinity ends any burn,
                // and the blur is removed.
                if (!isUsingHealthPack && !state.isSwapped && state.invLens.shatterVal > 0 && state.invLens.numHealthpacks > 0)
                {
                    state.invLens.numHealthpacks--;
                    isUsingHealthPack = true;
                    lastHurtByFireTime = Mathf.NegativeInfinity;
                    _imCon.RemoveBlur();

                    if (entity.hasControl)
                    {
                        if (lensRepairClip)
                        {
                            _api.interactionController.PlayTargetClip(lensRepairClip);
                        }
                        _api.UI.hudDisplay.ShowRepairingKitEffect();
                        if (_api.mapgen.isTutorial)
                        {
                            _api.tutorialManager.PlayTutorialSequence("repairEye");
                        }
                    }
                }
                else
                {
                    // Trackball instead
                    if (entity.hasControl)
                    {
                        // In single player, an Ivy focus in the middle of a tracking scare gets a
                        // static effect on the monster camera instead of the hint.
                        if (_api.gameManager.IsSinglePlayer && _api.swarmManager.focus && _api.swarmManager.focus.scareType == MonsterScareType.Ivy && _api.swarmManager.focus.ivyDoingScare)
                        {
                            // do tracking thing
                            _api.swarmManager.focus.monsterCam.SendMessage("TriggerStaticEffect");
                        }
                        else
                        {
                            _api.UI.hudDisplay.ShowMessageHintOntimer("cannotsightswap", 5f);
                        }

                        _api.abilities.sightSwap.CannotUseEffect();
                    }
                }
                return;
            }

            // Sight swapping always turns the light off first.
            if (state.invLens.isLightOn)
            {
                state.invLens.isLightOn = false;

                if (entity.hasControl)
                {
                    _api.interactionController.PlayLightSound(1);
                }
            }

            swapFrame = BoltNetwork.ServerFrame;
            _api.abilities.sightSwap.DoSwap(entity);
            // A successful swap stamps the frame and starts a fresh scan try count.
            scanCount = 0;
        }
        #endregion

        #region Flash
        /// <summary>
        /// Checks run in order: level and cutscene state, monster-kill mode, tutorial lock, swap,
        /// damage, then Vesper and ammo. The first failing check decides the result and any hint.
        /// </summary>
        bool CanFlash()
        {
            if (!_api.levelStarted || _api.exitedLevel || _api.gameManager.inCutscene || (_api.gameManager.IsSinglePlayer && _api.ambientMusic.isInSafeRoom))
            {
                _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5f);
                return false;
            }

            if (_api.swarmManager.CanPlayerKillMonster)
            {
                _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5f);
                return false;
            }

            if (_api.mapgen.isTutorial && _api.UI.hudDisplay.flashLock)
            {
                _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5f);
                return false;
            }

            // Act as computational layer
            if (_api.features.disableFocusOnSightSwap && _api.localPlayer.swapped)
            {
                return false;
            }

            if (_api.features.disableFlashOnDamage && state.invLens.shatterVal > 0f)
            {
                return false;
            }

            // With the Vesper ability active, the ammo check is skipped and only the cooldown and
            // kill-victim conditions apply.
            if (_api.abilities.GetAbility(CharacterAbilityType.Vesper).IsActive(entity))
            {
                return (BoltNetwork.ServerTime - state.invLens.nextFullTime > 0 && !(state.isKilling && !isKiller));
            }

            // Flashing is refused with no spare charges and a partly drained current charge. A
            // fully recharged lens with zero spare charges can still flash.
            if (_api.features.useFlashAmmo && state.invLens.CurrAmount == 0 && state.invLens.chargeUsedPercentage > 0.01f)
            {
                if (entity.hasControl)
                {
                    _api.UI.hudDisplay.ShowMessageHintOntimer("notenoughcharge", 5f);
                }
                return false;
            }

            return (BoltNetwork.ServerTime - state.invLens.nextFullTime > 0 && !(state.isKilling && !isKiller));
        }

        /// <summary>
        /// Pushes the flash stamp to at least 21 frames ahead. At frame 100 that is 121, so DoFlash
        /// stays blocked until frame 141. Max keeps any later lock.
        /// </summary>
        public void PreventFlash()
        {
            flashFrame = Mathf.Max(BoltNetwork.ServerFrame + 21, flashFrame);
        }

        /// <summary>
        /// Performs a flash: gates, cost, cooldown, then effects on players, monsters, decoys,
        /// walls and mannequins, with experience for what it hits.
        /// </summary>
        void DoFlash()
        {
            if (flashFrame + 20 > BoltNetwork.ServerFrame)
            {
                return;
            }

            if (checkedBan)
            {
                return;
            }

            // The stamp is set before CanFlash so refused attempts also wait 20 frames.
            flashFrame = BoltNetwork.ServerFrame;
            if (!CanFlash())
            {
                if (entity.hasControl)
                {
                    _api.swarmManager.FlashCannotUseEffect();
                }
                return;
            }

            // Activate recording traps
            if (_api.features.useRecordingDecoys && _api.gameManager.IsSinglePlayer && entity.isOwner)
            {
                var curTraps = _api.pickups.CurRecordingPickups;
                foreach (var trap in curTraps)
                {
                    var renderer = trap.GetComponentInChildren<Renderer>();
                    if (Helpers.IsInViewportOf(renderer, mainPlayerCamera) && Helpers.IsVisibleFrom(trap.GetComponentInChildren<Rigidbody>(), mainPlayerCamera))
                    {
                        if (trap.isTrap)
                        {
                            trap.PauseExpRenew(30f);
                        }
                    }
                }
            }

            if (entity.isOwner || entity.hasControl)
            {
                // Recharge
                if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChargeAugment, 1))
                {
                    // Sets the cooldown end that CanFlash compares with. A refill of 10 with a
                    // surge modifier of 0.5 allows the next flash 5 seconds later.
                    state.invLens.nextFullTime = BoltNetwork.ServerTime + state.invLens.maxRefillDuration * _api.augments.charges.surge_flashRateModifier;
                }
                else
                {
                    state.invLens.nextFullTime = BoltNetwork.ServerTime + state.invLens.maxRefillDuration;
                }

                // With the renewal augment, a roll at or below renewal_flashFreeChance makes the
                // flash free. A chance of 0.25 still charges about 75 percent of flashes.
                if (!Helpers.LoadedAugment(state, PlayerUpgradeType.ChargeAugment, 2) ||
                    Random.Range(0f, 1f) > _api.augments.charges.renewal_flashFreeChance)
                {
                    // Rates Ammo Logic
                    if (!_api.abilities.GetAbility(CharacterAbilityType.Vesper).IsActive(entity))
                    {
                        if (state.invLens.CurrAmount > 0)
                        {
                            state.invLens.CurrAmount--;
                        }
                        else
                        {
                            // Flashing with no spare charge burns the current charge completely,
                            // turns the light off and locks toggling until full recharge.
                            state.invLens.chargeUsedPercentage = 1.0f;
                            state.invLens.isLightOn = false;
                            mustWaitTillFullChange = true;
                        }
                    }
                }
            }

            // Flash other AI characters
            int totalPoints = 0;

            if (!_api.gameManager.IsSinglePlayer)
            {
                if (entity.isOwner)
                {
                    Debug.Log("Flash Player Logic start");
                    foreach (BoltEntity player in _api.multiplayer.allPlayerEntities)
                    {
                        if (player == entity)
                        {
                            continue;
                        }

                        PlayerController pc = player.GetComponent<PlayerController>();
                        if (Helpers.IsInViewportOf(pc.checkCol, mainPlayerCamera) && Helpers.IsVisibleFrom(pc.checkCol, mainPlayerCamera))
                        {
                            // Target has LOS
                            float targetFlashHalt = flashSlowDuration;
                            // Other players in view and line of sight are slowed. The modifier is
                            // 0.8 when this player is more than 90 degrees from the target's
                            // facing and 0.6 otherwise. Overload extends the time, so 5 becomes
                            // 7.5 with a 0.5 modifier, and tease scales the modifier and clamps it
                            // to 0..1.
                            float targetSlowVal = Vector3.Angle(transform.position - pc.transform.position, pc.transform.forward) > 90f ? 0.8f : 0.6f;
                            if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChargeAugment, 5))
                            {
                                targetFlashHalt *= (1 + _api.augments.charges.overload_slowModifier);
                            }

                            if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 8))
                            {
                                targetSlowVal *= _api.augments.characters.vesper_tease_speedIncrease;
                                targetSlowVal = Mathf.Clamp01(targetSlowVal);
                            }

                            pc.SlowTarget(targetSlowVal, targetFlashHalt);
                            pc.state.invLens.flashedByOthers();

                            // Each flashed player is worth 2 points.
                            totalPoints += 2;
                        }
                    }
                }
            }

            // Only the controller applies flash to walls, monsters, decoys and mannequins. Walls,
            // stuns, decoy destruction and mannequins return the points they award.
            if (!entity.hasControl)
            {
                return;
            }

            totalPoints += _api.wallBlocks.ApplyFlash(this);
            foreach (var monsterKVPair in _api.swarmManager.Monsters)
            {
                MonsterAIController monsterAi = monsterKVPair.Value;

                Collider monsterCol = monsterAi.bodyCollider;
                if (Helpers.IsInViewportOf(monsterCol.bounds, mainPlayerCamera) && Helpers.IsVisibleFrom(monsterCol, mainPlayerCamera))
                {
                    totalPoints += monsterAi.ApplyStun();
                }
            }
            foreach (MonsterAIController monsterAi in _api.swarmManager.decoys)
            {
                Collider monsterCol = monsterAi.bodyCollider;
                if (Helpers.IsInViewportOf(monsterCol.bounds, mainPlayerCamera) && Helpers.IsVisibleFrom(monsterCol, mainPlayerCamera))
                {
                    totalPoints += monsterAi.ApplyDecoyDestruction();
                }
            }
            totalPoints += _api.swarmManager.FlashMannequins(this);

            // Points are granted as experience only when the flash hit something.
            if (totalPoints > 0)
            {
                _api.UI.hudDisplay.ShowFlashIndicator();
                _api.statsManager.AddToExp(totalPoints);
            }
        }
        #endregion

        #region Scanning/Vesper
        /// <summary>
        /// Fills the replicated scanner value while the flash input is held during sight swap. It
        /// handles completion, denial and the once-per-hold ban check, and resets on release.
        /// </summary>
        void DoScanner(bool isHoldingScan, bool hasReleasedScan)
        {
            if (_api.swarmManager.CanPlayerKillMonster)
            {
                return;
            }

            // Outside sight swap the scanner is emptied and allowed again, so scanning only
            // happens while swapped.
            if (!state.isSwapped)
            {
                if (state.invLens.scannerVal > 0)
                {
                    state.invLens.scannerVal = 0;
                    if (!canScan)
                    {
                        canScan = true;
                    }
                }

                return;
            }

            if (entity.hasControl)
            {
                if (_api.swarmManager.isInNullCam)
                {
                    _api.UI.hudDisplay.ShowState(ScanStates.CANNOT);
                    return;
                }

                // Account for other monster cams
                if (_api.swarmManager.curMonsterCam != cachedScannerCam)
                {
                    // Slow down the effect
                    if (cachedFilmEffect != null)
                    {
                        cachedFilmEffect.Speed = 0f;
                    }

                    cachedScannerCam = _api.swarmManager.curMonsterCam;
                    cachedFilmEffect = cachedScannerCam.GetComponentInChildren<CameraFilterPack_OldFilm_Cutting2>();
                }
            }

            if (isHoldingScan && canScan)
            {
                // Just started
                if (state.invLens.scannerVal <= 0.001f)
                {
                    // Block when tracking...
                    bool isMonsterTracking = _api.gameManager.IsSinglePlayer && _api.swarmManager.focus && _api.swarmManager.focus.scareType == MonsterScareType.Ivy && _api.swarmManager.focus.ivyDoingScare;
                    if (isMonsterTracking || _api.swarmManager.inChaseSequence)
                    {
                        if (entity.hasControl)
                        {
                            _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5f);
                            _api.UI.hudDisplay.ShowState(ScanStates.NOTHING);
                            _api.abilities.sightSwap.PlayScanSfx(AbilitySightSwap.ScanAudioType.Denied);
                        }
                        canScan = false;
                        return;
                    }

                    if (entity.hasControl)
                    {
                        _api.UI.hudDisplay.ShowState(ScanStates.SCANNING);
                        curScannerSpeed = 0f;
                        tarScannerSpeed = 5.0f;

                        _api.abilities.sightSwap.PlayScanSfx(AbilitySightSwap.ScanAudioType.Start);
                    }
                }
                else if (state.invLens.scannerVal >= 0.999f)
                {
                    // Just Finished
                    canScan = false;
                    lastCompletedScan = BoltNetwork.ServerTime;

                    _api.abilities.sightSwap.CompletScanning(entity);
                }

                if (Helpers.LoadedAugment(state, PlayerUpgradeType.EyeAugment, 1))
                {
                    // Each tick adds the Bolt frame time divided by the scan duration. A 5 second
                    // duration adds 0.2 per second, and the details augment scales that duration.
                    state.invLens.scannerVal = Mathf.Clamp01(state.invLens.scannerVal + BoltNetwork.FrameDeltaTime / (maxEyeScannerDuration * _api.augments.special.detailsScanningModifier));
                }
                else
                {
                    state.invLens.scannerVal = Mathf.Clamp01(state.invLens.scannerVal + BoltNetwork.FrameDeltaTime / maxEyeScannerDuration);
                }

                if (entity.hasControl)
                {
                    _api.UI.hudDisplay.SetScanBar(state.invLens.scannerVal);
                }

                // In the single player tutorial with tracking blocked, the ban logic is skipped.
                bool blockLogic = _api.gameManager.IsSinglePlayer && _api.mapgen.Settings.isTutorial && _api.progressData.tutorialState.trackingBlock;
                if (!blockLogic)
                {
                    if (!checkedBan)
                    {
                        // Ban Logic
                        if (scanCount == maxScannerTryCount)
                        {
                            if (_api.gameManager.IsSinglePlayer)
                            {
                                StartCoroutine(BanFromScanning());
                            }
                            else
                            {
                                if (_api.abilities.sightSwap.IsActive(entity))
                                {
                                    _api.abilities.sightSwap.DoSwap(entity);
                                }
                            }

                            if (entity.hasControl)
                            {
                                _imCon.TriggerStaticEffect();
                                _api.abilities.sightSwap.PlayScanSfx(AbilitySightSwap.ScanAudioType.Kicked);
                            }
                        }
                        else if (maxScannerTryCount - 2 >= 0 && scanCount == maxScannerTryCount - 2 && _api.gameManager.IsSinglePlayer)
                        {
                            _api.swarmManager.PlayRandomTauntFrom(_api.swarmManager.focus.voiceSource, _api.abilities.sightSwap.abortTaunts.ToList());
                        }

                        checkedBan = true;
                    }
                }
            }
            else
            {
                if (hasReleasedScan)
                {
                    // A release counts once per 10 frames. Aborting mid-scan resets the
                    // controller's HUD, and every counted release raises scanCount, including one
                    // after a completed scan.
                    if (lastScannedFrame + 10 <= BoltNetwork.ServerFrame)
                    {
                        if (state.invLens.scannerVal > 0.001f && state.invLens.scannerVal < 0.999f)
                        {
                            if (entity.hasControl)
                            {
                                _api.abilities.sightSwap.PlayScanSfx(AbilitySightSwap.ScanAudioType.Abort);
                                _api.UI.hudDisplay.ShowState(ScanStates.SCAN);
                                _api.UI.hudDisplay.SetScanBar(0f);
                            }
                        }

                        scanCount++;
                        tarScannerSpeed = 0f;
                        state.invLens.scannerVal = 0f;
                        canScan = true;
                        checkedBan = false;
                        lastScannedFrame = BoltNetwork.ServerFrame;
                    }
                }
            }

            // Update scanning film effect
            if (cachedFilmEffect != null && entity.hasControl)
            {
                // The film speed eases toward its target by three times the frame time each tick.
                curScannerSpeed = Mathf.Lerp(curScannerSpeed, tarScannerSpeed, BoltNetwork.FrameDeltaTime * 3f);
                cachedFilmEffect.Speed = curScannerSpeed;
            }
        }

        /// <summary>
        /// Single player first plays a denial taunt, waits for the voice to finish and then waits a
        /// further 0.25 seconds excluding pauses. Then the lens shock forces the player out of
        /// monster sight.
        /// </summary>
        IEnumerator BanFromScanning()
        {
            if (_api.gameManager.IsSinglePlayer)
            {
                _api.swarmManager.PlayRandomTaunt(_api.swarmManager.focus, MonsterTauntType.FocusDenied);
                yield return new WaitForSeconds(0.5f);
                while (_api.swarmManager.focus.voiceSource.isPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }

                float startTime = Time.time;
                while (Time.time - startTime < 0.25f)
                {
                    if (_api.enableGlobalPausing && _api.localPlayer.paused)
                    {
                        startTime += Time.deltaTime;
                    }

                    yield return new WaitForEndOfFrame();
                }
            }

            _api.swarmManager.lensDamage.Shock();
            _api.swarmManager.ForceOutMonsterSight();

            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("kickTracking");
            }
        }
        #endregion

        #region Light toggle
        public void SetToggleLightLock(bool isLocked)
        {
            _flashlightLock = isLocked;
        }

        /// <summary>
        /// Toggling is refused in monster-kill mode or while damaged. It is allowed if the light is
        /// on (so it can always be turned off), or under 90 percent used, or with a spare charge,
        /// and only when not locked and not waiting for full recharge.
        /// </summary>
        bool CanToggleLight()
        {
            if (_api.swarmManager.CanPlayerKillMonster)
            {
                return false;
            }

            if (state.invLens.shatterVal > 0f)
            {
                return false;
            }

            return (state.invLens.isLightOn || state.invLens.chargeUsedPercentage < 0.9f || state.invLens.CurrAmount > 0) && !_flashlightLock && !mustWaitTillFullChange;
        }

        void DoToggleLight()
        {
            // Toggles are gated 15 frames apart, and a refused toggle also uses up the gate.
            if (lightToggleFrame + 15 > BoltNetwork.ServerFrame)
            {
                return;
            }
            lightToggleFrame = BoltNetwork.ServerFrame;

            if (!CanToggleLight())
            {
                if (entity.hasControl)
                {
                    _api.interactionController.PlayCannotPickupSound();
                    _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5f);
                }
                return;
            }
            state.invLens.isLightOn = !state.invLens.isLightOn;

            if (state.invLens.isLightOn)
            {
                // Turning on backdates the start by the time already used, so usage accounting
                // resumes where it stopped.
                lastTurnedOnLight = BoltNetwork.ServerTime - lastUsedLightAmount;

                // Waste last bit of charge to gain ammo count - don't worry about invincibility as CanToggleLight already handles that area
                if (state.invLens.chargeUsedPercentage >= 0.95f)
                {
                    state.invLens.chargeUsedPercentage = 0.0f;
                    state.invLens.CurrAmount--;
                }

                if (entity.hasControl)
                {
                    _api.interactionController.PlayLightSound(0);
                }

                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("useLight");
                }
            }
            else
            {
                // Turning off records how long the light was on for the next resume.
                lastUsedLightAmount = BoltNetwork.ServerTime - lastTurnedOnLight;
                if (entity.hasControl)
                {
                    _api.interactionController.PlayLightSound(1);
                }
            }
        }
        #endregion

        #region Disguise
        /// <summary>
        /// Applies the disguise look. For a non-mannequin disguise on another peer, the local
        /// player sees a status only if this player is their kill target. Each call restarts the
        /// removal timer.
        /// </summary>
        public void DoDisguise(float duration, bool isMannequin = false)
        {
            _ik.SetupDisguise(isMannequin);

            if (!isMannequin && !entity.hasControl)
            {
                IPlayerState localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
                if (localPlayerState != null && localPlayerState.killTarget == entity)
                {
                    _api.UI.hudDisplay.ShowTargetStatusEffect("TargetDisguised",
                                                    duration,
                                                    StatusEffectType.DIRECT_DISABLED);
                }
            }

            if (disguiseIenu != null)
            {
                StopCoroutine(disguiseIenu);
            }
            disguiseIenu = RemoveDisguise(duration);
            StartCoroutine(disguiseIenu);
        }

        /// <summary>
        /// Stops the timer and removes the disguise immediately, hiding the killer's status on
        /// other peers.
        /// </summary>
        public void StopDisguise()
        {
            if (disguiseIenu != null)
            {
                StopCoroutine(disguiseIenu);
            }

            if (!entity.hasControl)
            {
                IPlayerState localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
                if (localPlayerState != null && localPlayerState.killTarget == entity)
                {
                    _api.UI.hudDisplay.HideTargetStatusEffect("TargetDisguised");
                }
            }

            _ik.RemoveDisguise();
        }

        /// <summary>
        /// State callback for the light flag. When the light goes off because the lens is empty or
        /// damaged, the headlight call receives 1f; in every other case it receives 0.15f.
        /// </summary>
        void ToggleLightState()
        {
            if (_imCon && _imCon.headLight)
            {
                bool emptyState = state.invLens.chargeUsedPercentage >= 0.99f && state.invLens.CurrAmount == 0;
                bool hurtState = state.invLens.shatterVal > 0f;
                if (!state.invLens.isLightOn && (emptyState || hurtState))
                {
                    _imCon.headLight.ToggleLight(state.invLens.isLightOn, 1f);
                }
                else
                {
                    _imCon.headLight.ToggleLight(state.invLens.isLightOn, 0.15f);
                }
            }
        }

        /// <summary>
        /// Removes the disguise after waitTime seconds of server time, excluding pauses. Leaving
        /// the level removes it early.
        /// </summary>
        IEnumerator RemoveDisguise(float waitTime)
        {
            float startTime = BoltNetwork.ServerTime;
            while (BoltNetwork.ServerTime - startTime < waitTime)
            {
                if (_api.exitedLevel)
                {
                    break;
                }

                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            _ik.RemoveDisguise();
            disguiseIenu = null;
        }
        #endregion

        #region Hotkeys
        /// <summary>
        /// Each button name must end in a digit, read as a 1-based slot, so a name ending in 3
        /// selects index 2. A name not ending in a digit makes int.Parse throw. The focus index
        /// then steps one at a time until it equals the slot, and only if that slot exists in the
        /// focused category.
        /// </summary>
        void HotkeySystem(string[] hotkeys)
        {
            foreach (string key in hotkeys)
            {
                if (Input.GetButtonUp(key))
                {
                    int desiredIndex = int.Parse(key.Substring(key.Length - 1)) - 1;

                    switch ((HudFocusType)state.categoryFocusID)
                    {
                        case HudFocusType.Abilities:
                            if (state.invBottles.abilityLoadedCount > desiredIndex)
                            {
                                while (state.invBottles.curFocusIndex != desiredIndex)
                                {
                                    if (state.invBottles.curFocusIndex < desiredIndex)
                                    {
                                        state.invBottles.curFocusIndex++;
                                    }
                                    else
                                    {
                                        state.invBottles.curFocusIndex--;
                                    }
                                }
                            }
                            break;
                        case HudFocusType.Doodles:
                            if (state.invChalks.curDoodleList.Length > desiredIndex)
                            {
                                while (state.invChalks.curDoodleIndex != desiredIndex)
                                {
                                    if (state.invChalks.curDoodleIndex < desiredIndex)
                                    {
                                        state.invChalks.curDoodleIndex++;
                                    }
                                    else
                                    {
                                        state.invChalks.curDoodleIndex--;
                                    }
                                }
                            }
                            break;
                        case HudFocusType.Memories:
                            if (state.invRecs.curCollectedCount > desiredIndex)
                            {
                                while (state.invRecs.curFocusIndex != desiredIndex)
                                {
                                    if (state.invRecs.curFocusIndex < desiredIndex)
                                    {
                                        state.invRecs.curFocusIndex++;
                                    }
                                    else
                                    {
                                        state.invRecs.curFocusIndex--;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
        #endregion
    }
}

/*
 * Runs every hostile presence in a level. It spawns the chasing monster, decoys and enemy
 * mannequins, hides them during reprieves and places them again afterwards, and runs the timed
 * chase ("stand by") sequence. Update fires periodic scares and mannequin activations on a
 * five-second tick. It also handles the sight-swap cameras, mannequin flashing with experience
 * rewards, the final-level flame pool and the knife-kill sequence. State lives in the monster
 * dictionary and the mannequin lists, which the level events subscribed in Start clear and
 * refresh. SpawnMonsters and SetupMannequin must run after map generation. Most timed waits
 * stretch while the game is globally paused by shifting their start time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using Priority_Queue;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Dollhouse.AI
{
    /// <summary>
    /// A scene component. Start registers it as _api.swarmManager, and methods here also reach
    /// themselves back through that reference (FlashMannequins, _PlayerKillMonster), so that
    /// registration must happen before those run.
    /// </summary>
    public class MonsterSwarmController : MonoBehaviour
    {
                /// <summary>
                /// When this is anything other than MonsterScareType.None, KillableScareType
                /// returns it for every persona. That overrides the scare type of non-tutorial
                /// levels outside Hoosegow and Hell, and the voice chosen in the knife-kill
                /// sequence.
                /// </summary>
                [Header("Debug Settings")]
        [SerializeField]
        private MonsterScareType debugScareType;
        /// <summary>
        /// Bounds in seconds for the reprieve that StandBy waits after a chase in a starting
        /// chapter. Other chapters use a fixed 5 seconds instead.
        /// </summary>
        [SerializeField, Range(0f, 30f)]
        private float reprieveDurationMin;
        [SerializeField, Range(0f, 90f)]
        private float reprieveDurationMax;

        /// <summary>
        /// Set by SetupCurMonsterType in single player and reset to None on level unload. It picks
        /// the scare wait base in monsterScareWaitDuration and is handed to each monster spawned by
        /// SpawnMonsters.
        /// </summary>
        private MonsterScareType _curMonsterScareType;

        [Space(20)]
        [SerializeField]
        private GameObject _tauntAudioSourcePrefab;

        [SerializeField]
        private GameObject monsterPrefab;
        public GameObject monsterKnife;
        [SerializeField]
        private AudioClip _knifeAttackClip;
        [SerializeField]
        private AudioClip _knifeDeathClip;
        [SerializeField]
        private GameObject bloodPrefab;
        public GameObject distortionPrefab;
        [SerializeField]
        private GameObject maskedMonsterPrefab;
        [SerializeField]
        private Texture2D maskedMonsterTexture;

        /// <summary>
        /// Exposed through lensDamage and used for the white flashes and the ending brightness in
        /// the kill sequences.
        /// </summary>
        [SerializeField]
        private LensDamageController _lensDamage;
        [SerializeField]
        private AudioSource standBySource;
        [SerializeField]
        private AudioClip killMonsterClip;
        [SerializeField]
        private AudioClip finalEndingClip;
        /// <summary>
        /// isStandingBy is true from the start of StandBy until the chase ends. StopStandby,
        /// ToggleKillMonster(true), SpecialSwapOn, OnLevelExit and OnPlayerKilled also clear it. It
        /// feeds inChaseSequence and blocks new chases.
        /// </summary>
        private bool isStandingBy;
        /// <summary>
        /// True while the reprieve coroutine started by OnLevelEnter is hiding the monsters, until
        /// it places them again.
        /// </summary>
        private bool isInReprieve;
        /// <summary>
        /// Set by ToggleKillMonster and cleared by _PlayerKillMonster. ExecutePlayerKillMonster
        /// refuses non-Emily kills while it is false.
        /// </summary>
        private bool _playerCanKillMonster;
        private float lastChaseTime;

        [Header("Mannequin Settings")]
        [SerializeField]
        private RuntimeAnimatorController _mannequinRuntimeAnimator;

        /// <summary>
        /// Time.time stamps for the last enemy mannequin activation and the last poser
        /// reappearance. Update shifts both forward while paused so that paused time does not count
        /// toward the waits.
        /// </summary>
        private float mannequinActiveLastActivationTime;
        private float mannequinPoserLastActivationTime;
        /// <summary>
        /// A poser budget. The max is the number hidden at setup. The current count starts at the
        /// posers left visible and drops with each flash and each enemy activation. Update brings a
        /// hidden poser back only while current is below max. Example: 100 posers at a 0.6 usage
        /// give 40 hidden, so max is 40 and current is 60.
        /// </summary>
        private int maxAvailablePoserCount;
        private int curAvailablePoserCount;

        [SerializeField]
        private AudioSource lensAudioSource;
        [SerializeField]
        private AudioClip mannequinScareClip;
        [SerializeField]
        private AudioClip damageClip;
        [SerializeField]
        private AudioClip flashCannotUseClip;
        [SerializeField]
        private AudioClip flashedClip;

        [SerializeField]
        private RainCameraController bloodSplatterCam;

        /// <summary>
        /// Its active state means "viewing nothing". isInNullCam reads it, SwapOn turns it on when
        /// there is no focus, and SwapOff and SwapTo turn it off before another view takes over.
        /// </summary>
        [SerializeField]
        private Camera nullCamera;

        [SerializeField, Range(0, 1f)]
        private float _curseEvelynModifier;

        private DollhouseAPI _api;

        /// <summary>
        /// The single Emily unit. AddEmily destroys any previous one before making a replacement.
        /// </summary>
        private MonsterAIController emilyWalker;
        /// <summary>
        /// Created only on the final level as the parent of the pooled fires. OnLevelUnload uses a
        /// non-null value as the signal to tear the flame pool and safe floors down.
        /// </summary>
        private GameObject flamesContainer;

        /// <summary>
        /// Knife kills in this level, reset on unload. It indexes the vanquished-character list and
        /// the tape IDs. Reaching 7 starts the ending.
        /// </summary>
        private int numKilled;
        /// <summary>
        /// Set for the whole of _PlayerKillMonster. It stops overlapping kills and makes
        /// inChaseSequence and mannequinsCanAttack false.
        /// </summary>
        private bool _isInPlayerKilling;
        /// <summary>
        /// The monster the local player is tied to for sight swap, scares and chases. The focus
        /// property fills it lazily when it is null.
        /// </summary>
        private MonsterAIController _focus;
        private Camera _curMonsterCam;
        /// <summary>
        /// The other player being watched in multiplayer sight swap, and that player's camera. Both
        /// are cleared by SwapOff and replaced by SwapTo.
        /// </summary>
        private BoltEntity _mpFocus;
        private float lastTauntTime;
        /// <summary>
        /// Kept in BoltNetwork.ServerTime units, so the debounce in SwapNext and SwapPrev follows
        /// server time rather than local frame time.
        /// </summary>
        private float lastSwapToggleDebounceCheckTime;

        [Header("Monster Settings")]
        [SerializeField, Range(0, 10)]
        private int maxMonsterCount = 3;
        /// <summary>
        /// Exposed in map blocks. Callers multiply by MapBlockUnit, as this class does, to get
        /// world distances.
        /// </summary>
        public float respawnBlockRangeMin
        {
            get
            {
                return minRespawnBlockRange;
            }
        }
        public float respawnBlockRangeMax
        {
            get
            {
                return maxRespawnBlockRange;
            }
        }
        [Space(20)]
        [SerializeField, Range(8f, 15f)]
        private float minRespawnBlockRange = 12f;
        [SerializeField, Range(15f, 40f)]
        private float maxRespawnBlockRange = 30f;
        [SerializeField, Range(5f, 10f)]
        private float minChaseSpawnBlockRange = 7f;
        [SerializeField, Range(10f, 20f)]
        private float maxChaseSpawnBlockRange = 10f;

        /// <summary>
        /// SwapNext and SwapPrev ignore a press arriving less than this many seconds after the
        /// previous one.
        /// </summary>
        [SerializeField, Range(0.1f, 0.5f)]
        private float maxDebounceWaitDuration = 0.25f;

        /// <summary>
        /// Base seconds between scheduled scares for each scare type. monsterScareWaitDuration
        /// chooses one and adds the fudge.
        /// </summary>
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseRose = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseAlice = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseDahlia = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseEvelyn = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseIvy = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseKatherine = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseVesper = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBasePrison = 60f;
        [SerializeField, Range(30f, 240f)]
        private float scareWaitBaseFinalBoss = 60f;

        /// <summary>
        /// Half-width of the random spread around the chosen scare base. With base 60 and fudge 20
        /// the next wait is drawn from 40 to 80 seconds.
        /// </summary>
        [SerializeField, Range(1f, 30f)]
        private float scareWaitFudge = 20f;

        /// <summary>
        /// The wait before the first scheduled scare in a level. Update replaces it after each
        /// scare with the override from the map settings or a fresh draw.
        /// </summary>
        private float curScareWaitDuration = 30f;
        /// <summary>
        /// OnLevelEnter resets this to the entry time, so the first scare comes at least
        /// curScareWaitDuration after entering.
        /// </summary>
        private float lastScareExecutationTime = 1000f;

        /// <summary>
        /// Subtitle audio IDs used by _PlayTaunt when the list it is given is null or empty. At
        /// least one entry is needed then, or indexing the empty list fails.
        /// </summary>
        [SerializeField]
        private List<string> taunts = new List<string>();

        /// <summary>
        /// Number of decoy units AddDecoys creates per call.
        /// </summary>
        [SerializeField]
        private int dahliaDecoyCount = 2;

        [Header("Please Stand By")]
        [SerializeField, Range(5f, 20f)]
        private float minimumChaseDuration = 5f;
        /// <summary>
        /// Fixed chase length in multiplayer, where StandBy does not check inChaseSequence.
        /// </summary>
        private float mpChaseDuration = 15f;
        /// <summary>
        /// Pairs a vanquished character with the dialogue audio ID that ToggleKillMonster plays
        /// when the knife is enabled. If several entries match, the last one wins.
        /// </summary>
        [SerializeField]
        private List<KillableDialogueContainer> tapePickupDialogues = new List<KillableDialogueContainer>();

        /// <summary>
        /// Parallel arrays indexed by slot. A mannequin type's slot is the first index whose entry
        /// in mannequinTextureTypes matches it, and that index is then used for the paths, the
        /// cached textures and the experience values.
        /// </summary>
        [SerializeField]
        private MannequinType[] mannequinTextureTypes = new MannequinType[8];
        [SerializeField]
        private string[] mannequinNormalPaths = new string[8];
        /// <summary>
        /// Lazy caches filled from Resources on the first request for a slot. OnLevelUnload unloads
        /// and clears the colour textures but leaves the normals cached.
        /// </summary>
        private Texture2D[] mannequinNormals = new Texture2D[8];
        [SerializeField]
        private string[] mannequinTexturePaths = new string[8];
        private Texture2D[] mannequinTextures = new Texture2D[8];
        [SerializeField]
        private int[] mannequinExps = new int[8];
        /// <summary>
        /// Extra experience added for each flashed enemy mannequin that has a negative effect, on
        /// top of its type's value.
        /// </summary>
        [SerializeField, Range(-20, 20)]
        private int negativeMannequinExpMod = 2;

        [SerializeField, Range(10f, 40f)]
        private float mannequinPoseSwapWaitDuration = 30f;
        [SerializeField, Range(1, 5)]
        private int _maxActiveEnemyMannequinsCount = 3;
        /// <summary>
        /// SetupMannequin yields a frame after every this-many counted posers, which spreads the
        /// poser Setup calls over several frames.
        /// </summary>
        [SerializeField, Range(5, 30), Tooltip("The number of Mannequins setup in each frame.")]
        private int mannequinsSetUpPerFrame = 10;
        [SerializeField, Range(5f, 40f)]
        private float mannequinActivationWaitDuration = 10f;
        /// <summary>
        /// Added to the activation wait in multiplayer. With the defaults, enemy mannequins
        /// activate every 10 seconds alone and every 15 seconds in multiplayer.
        /// </summary>
        [SerializeField, Range(1f, 20f)]
        private float mannequinMultiplayerActivationModifier = 5f;
        /// <summary>
        /// Minimum seconds between hidden posers reappearing in Update.
        /// </summary>
        [SerializeField, Range(30f, 180f)]
        private float mannequinDelayedShowDuration = 90f;
        [SerializeField, Range(10f, 40f)]
        private float _mannequinHealingDuration = 20f;
        /// <summary>
        /// A negative flash in the Hallway theme strikes the player for 1 divided by this value.
        /// With 7, that is about 0.143 per strike.
        /// </summary>
        [SerializeField, Range(3, 13)]
        private int _maxHitsToTheEye = 7;
        /// <summary>
        /// Sets the per-flash damage of the multi-flash mannequin types: 1/3 + 0.05 ≈ 0.383 with
        /// the default, so the third flash passes 1.
        /// </summary>
        [SerializeField, Range(1, 10)]
        private int _maxFlashToDestroy = 3;

        [Header("Curses Settings")]
        [SerializeField, Range(1f, 5f)]
        private float _curseAliceModifier = 1.75f;
        [SerializeField, Range(0, 1f)]
        private float _curseDahliaModifier = .5f;
        [SerializeField, Range(0, 1f)]
        private float _curseIvyModifier = .5f;
        [SerializeField, Range(1f, 5f)]
        private float _curseKatherineModifier = 1.25f;
        [SerializeField, Range(0, 1f)]
        private float _curseVesperModifier = .5f;

        public RuntimeAnimatorController mannequinRuntimeAnimator
        {
            get
            {
                return _mannequinRuntimeAnimator;
            }
        }
        public float MannequinPoseSwapWaitDuration
        {
            get
            {
                return mannequinPoseSwapWaitDuration;
            }
        }
        public int maxActiveEnemyMannequinsCount
        {
            get
            {
                return _maxActiveEnemyMannequinsCount;
            }
        }
        public float mannequinHealingDuration
        {
            get
            {
                return _mannequinHealingDuration;
            }
        }
        public int maxHitsToTheEye
        {
            get
            {
                return _maxHitsToTheEye;
            }
        }

        public float monsterScareWaitDuration
        {
            get
            {
                // Each scare type maps to its base. None uses the Rose base, and any type not
                // listed here, such as Mannequin, keeps a base of 0. The float Random.Range result
                // is inclusive of both ends.
                float timeBase = 0;
                switch (_curMonsterScareType)
                {
                    case (MonsterScareType.None):
                        timeBase = scareWaitBaseRose;
                        break;
                    case (MonsterScareType.Alice):
                        timeBase = scareWaitBaseAlice;
                        break;
                    case (MonsterScareType.Dahlia):
                        timeBase = scareWaitBaseDahlia;
                        break;
                    case (MonsterScareType.Evelyn):
                        timeBase = scareWaitBaseEvelyn;
                        break;
                    case (MonsterScareType.Ivy):
                        timeBase = scareWaitBaseIvy;
                        break;
                    case (MonsterScareType.Katherine):
                        timeBase = scareWaitBaseKatherine;
                        break;
                    case (MonsterScareType.Vesper):
                        timeBase = scareWaitBaseVesper;
                        break;
                    case (MonsterScareType.Prison):
                        timeBase = scareWaitBasePrison;
                        break;
                    case (MonsterScareType.FinalBoss):
                        timeBase = scareWaitBaseFinalBoss;
                        break;
                }
                return Random.Range(timeBase - scareWaitFudge, timeBase + scareWaitFudge);
            }
        }
        public MonsterScareType curMonsterScareType
        {
            get
            {
                return _curMonsterScareType;
            }
        }

        public GameObject tauntAudioSourcePrefab
        {
            get
            {
                return _tauntAudioSourcePrefab;
            }
        }
        public AudioClip knifeAttackClip
        {
            get
            {
                return _knifeAttackClip;
            }
        }
        public AudioClip knifeDeathClip
        {
            get
            {
                return _knifeDeathClip;
            }
        }

        public LensDamageController lensDamage
        {
            get
            {
                return _lensDamage;
            }
        }
        public bool inChaseSequence
        {
            get
            {
                // True only while a chase is running, no knife kill is in progress and the player
                // is outside the safe room. StandBy's wait loops test it, so entering the safe
                // room or starting a kill ends their waits early.
                return isStandingBy && !_isInPlayerKilling && !_api.inSafeRoom;
            }
        }

        public bool InReprive
        {
            get
            {
                return isInReprieve;
            }
        }
        public bool CanPlayerKillMonster
        {
            get
            {
                return _playerCanKillMonster;
            }
        }

        //manny settings
        public bool mannequinsCanAttack
        {
            get
            {
                // Reads the local player's networked isKilling flag when an entity exists. A
                // versus match whose countdown has reached zero returns false before anything
                // else. Otherwise attacks need no global pause, no knife in use, no kill sequence
                // and no safe room.
                bool knifeEnabled = false;
                if (_api.localPlayerEntity)
                {
                    var playerState = _api.localPlayerEntity.GetState<IPlayerState>();
                    knifeEnabled = playerState.isKilling;
                }

                if (_api.curGameMode == GameModeType.VERSUS && _api.countDownTimer.curCountDownTime <= 0) return false;

                bool pauseFlag = _api.enableGlobalPausing && _api.localPlayer.paused;
                return !pauseFlag && !knifeEnabled && !IsInPlayerKilling && !_api.inSafeRoom;
            }
        }

        public float curseAliceModifier
        {
            get
            {
                return _curseAliceModifier;
            }
        }
        public float curseDahliaModifier
        {
            get
            {
                return _curseDahliaModifier;
            }
        }
        public float curseEvelynModifier
        {
            get
            {
                return _curseEvelynModifier;
            }
        }
        public float curseIvyModifier
        {
            get
            {
                return _curseIvyModifier;
            }
        }
        public float curseKatherineModifier
        {
            get
            {
                return _curseKatherineModifier;
            }
        }
        public float curseVesperModifier
        {
            get
            {
                return _curseVesperModifier;
            }
        }


        //cams settings
        public bool isInNullCam
        {
            get
            {
                // Dereferences nullCamera directly, so it needs the serialized camera assigned, as
                // does Start.
                return nullCamera.gameObject.activeSelf;
            }
        }

        public Dictionary<int, MonsterAIController> Monsters
        {
            get
            {
                // Returns a shallow copy, so callers may add or remove entries without touching
                // the internal dictionary, but they share the same controller objects.
                return new Dictionary<int, MonsterAIController>(monsters);
            }
        }

        public IEnumerable<MonsterAIController> decoys
        {
            get
            {
                // Returns the live sentinel list, so callers see later additions and the clear on
                // unload.
                return sentinels;
            }
        }
        public int killedCount
        {
            get
            {
                return numKilled;
            }
        }
        public bool IsInPlayerKilling
        {
            get
            {
                return _isInPlayerKilling;
            }
        }
        public MonsterAIController focus
        {
            get
            {
                // Computed only when no focus is held. It picks the active monster with the
                // smallest path distance to the player's map node, for example distance 4 over
                // distance 9. Ties keep the first one enumerated. It stays null when every monster
                // is inactive or none exist. A held focus is kept even if it later becomes
                // inactive.
                if (_focus == null)
                {
                    float shortest = Mathf.Infinity;
                    foreach (var item in monsters)
                    {
                        MonsterAIController mon = item.Value;
                        if (mon.isInactive) continue;
                        MapNode monNode = _api.mapgen.GetMapNode(mon.position);
                        MapNode playerNode = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);
                        int pathDistance = Helpers.ShortestPathDistance(monNode, playerNode);
                        if (pathDistance < shortest)
                        {
                            _focus = mon;
                            shortest = pathDistance;
                        }
                    }
                }
                return _focus;
            }
        }
        public Camera curMonsterCam
        {
            get
            {
                // In single player, an absent or inactive focus shows the null camera. On level 14
                // with killing enabled the player's own camera is used. Otherwise the focus
                // monster's camera is used. In multiplayer, the watched player's camera is used,
                // or the null camera when nobody is watched.
                if (_api.gameManager.IsSinglePlayer)
                {
                    if (_focus == null || _focus.isInactive)
                    {
                        return nullCamera;
                    }
                    //final character fix
                    if (_api.progressData.curLevel == 14 && _api.swarmManager.CanPlayerKillMonster)
                    {
                        return _api.localPlayer.playerCam;
                    }

                    return _focus.monsterCam;
                }
                else
                {
                    if (_mpFocus == null) return nullCamera;

                    return _curMonsterCam;
                }
            }
        }

        private IEnumerable<BoltEntity> swapTargets
        {
            get
            {
                // A lazily evaluated filter: other players whose kill target is the local player,
                // who are not in ghost mode and who are not mid-kill. It is recomputed on every
                // enumeration, so SwapNext and SwapPrev take a ToList snapshot before indexing.
                return _api.multiplayer.allPlayerEntities.Where(target =>
                {
                    if (target == _api.localPlayerEntity) return false;
                    var targetState = target.GetState<IPlayerState>();
                    bool isInGhostMode = _api.abilities.GetAbility(BasicAbilityType.Ghost).IsActive(target);
                    return targetState.killTarget == _api.localPlayerEntity && !isInGhostMode && !targetState.isKilling;
                });
            }
        }
        public BoltEntity curMPFocus
        {
            get
            {
                return _mpFocus;
            }
        }

        private BoltEntity _closestTargettingPlayer
        {
            get
            {
                // Picks the swap target with the smallest path distance between map nodes. The
                // first of equal distances wins. It returns null when no player is targeting the
                // local player.
                int shortest = int.MaxValue;
                BoltEntity closestTarget = null;

                foreach (BoltEntity target in swapTargets)
                {
                    MapNode monNode = _api.mapgen.GetMapNode(target.transform.position);
                    MapNode playerNode = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);
                    int pathDistance = Helpers.ShortestPathDistance(monNode, playerNode);
                    if (pathDistance < shortest)
                    {
                        shortest = pathDistance;
                        closestTarget = target;
                    }
                }
                return closestTarget;
            }
        }
        /// <summary>
        /// Held false while SwapTo switches cameras across a frame, which makes canSwapToggle false
        /// in the meantime.
        /// </summary>
        private bool _canSwapToggle = true;
        public bool canSwapToggle
        {
            get
            {
                // Allows toggling only between SwapTo runs, while the local player's sight-swap
                // ability is active and the null camera is not showing.
                return _canSwapToggle && _api.abilities.sightSwap.IsActive(_api.localPlayerEntity) && !isInNullCam;
            }
        }

        /// <summary>
        /// Filled by SetupMannequin and emptied on unload. The per-node maps are keyed by room and
        /// hall models so that lookups from a player's visible node set are direct.
        /// </summary>
        List<MannequinStaticController> staticMannequins = new List<MannequinStaticController>();
        Dictionary<MapNodeModelController, HashSet<MannequinStaticController>> staticMannequinsInNode = new Dictionary<MapNodeModelController, HashSet<MannequinStaticController>>();

        /// <summary>
        /// All posers in the scene. SetupMannequin fills it with FindObjectsOfType, including
        /// treasure-room posers, which most loops then skip.
        /// </summary>
        private List<MannequinPoserController> mannequinSpawnTargets = new List<MannequinPoserController>();
        /// <summary>
        /// The enemy mannequin pool and the subset currently shown. Update moves idle units into
        /// the active list, and ResetEnemyMannequin moves them back.
        /// </summary>
        private List<MonsterAIController> allEnemyMannequins = new List<MonsterAIController>();
        private List<MonsterAIController> activeEnemyMannequins = new List<MonsterAIController>();
        private Dictionary<MapNodeModelController, HashSet<MannequinPoserController>> mannequinPosersInNode = new Dictionary<MapNodeModelController, HashSet<MannequinPoserController>>();
        /// <summary>
        /// Per-player cache of visible posers, keyed together with the map node it was computed
        /// for. VisibleMannequinPositions rebuilds the entry when the player changes node.
        /// </summary>
        private Dictionary<PlayerController.PlayerController, List<MannequinPoserController>> _cachedVisibleMannequinPositions = new Dictionary<PlayerController.PlayerController, List<MannequinPoserController>>();
        private Dictionary<PlayerController.PlayerController, MapNode> _cachedPlayerMapNode = new Dictionary<PlayerController.PlayerController, MapNode>();
        public IEnumerable<MannequinPoserController> curMannequinPosers
        {
            get
            {
                return mannequinSpawnTargets;
            }
        }
        public IEnumerable<MonsterAIController> curEnemyMannequins
        {
            get
            {
                return allEnemyMannequins;
            }
        }
        public List<MannequinPoserController> VisibleMannequinPositions(PlayerController.PlayerController player)
        {
            // While the player stays in the same map node, the cached list instance is returned as
            // is. Callers must not change it; FlashMannequins builds a filtered copy instead.
            MapNode playerNode = _api.mapgen.GetMapNode(player.transform.position);

            if (_cachedPlayerMapNode.ContainsKey(player) && _cachedPlayerMapNode[player] == playerNode)
            {
                return _cachedVisibleMannequinPositions[player];
            }

            HashSet<MapNodeModelController> visibleNodes = playerNode.visibleNodes;
            List<MannequinPoserController> visibleTargets = new List<MannequinPoserController>();
            foreach (var item in visibleNodes)
            {
                // Requires mannequinPosersInNode to hold an entry for every visible node model.
                // SetupMannequin registers room models and halls reachable from the start node;
                // any other node would throw a missing-key error here.
                visibleTargets.AddRange(mannequinPosersInNode[item]);
            }

            _cachedVisibleMannequinPositions[player] = visibleTargets;
            _cachedPlayerMapNode[player] = playerNode;

            return visibleTargets;
        }
        public bool IsFocus(Transform thing)
        {
            // Reads the lazy focus property, so this call can also choose a focus when none is
            // held.
            if (focus == null) return false;
            else if (thing == focus.motionController.transform) return true;
            return false;
        }
        public Vector3 monsterPosition(int uid)
        {
            // Throws a missing-key exception for an ID that is not among the current monsters. IDs
            // are the random values assigned in SpawnMonsters.
            return monsters[uid].position;
        }

        //private monsters settings
        private Dictionary<int, MonsterAIController> monsters = new Dictionary<int, MonsterAIController>();
        /// <summary>
        /// Decoy units from AddDecoys, exposed as decoys. They are hidden and shown alongside the
        /// monsters, but they are not in the monsters dictionary and never become the focus.
        /// </summary>
        private List<MonsterAIController> sentinels = new List<MonsterAIController>();
        /// <summary>
        /// Map nodes that hold a final-level safe floor. Both the periodic fire in Update and the
        /// flame attack skip them.
        /// </summary>
        private List<MapNode> fireHallBlacklist = new List<MapNode>();
        private List<GameObject> safeFloorInstances = new List<GameObject>();
        /// <summary>
        /// A pool of 30 fire instances. They move from unused to used when placed and come back
        /// through RecoverUsedFlameNode.
        /// </summary>
        private List<FinalBossFireController> finalBossFireUnusedInstances = new List<FinalBossFireController>();
        private List<FinalBossFireController> finalBossFireUsedInstances = new List<FinalBossFireController>();
        /// <summary>
        /// Handles to running coroutines. Each is stopped before a replacement starts, so only one
        /// reprieve, one special swap animation and one chase runs at a time.
        /// </summary>
        private IEnumerator removeMonsterIenu;
        private IEnumerator specialSwapIenu;
        private IEnumerator scareIEnu;

        void Start()
        {
            // Subscribes to the level lifecycle events and then registers itself as swarmManager.
            // The null camera starts off so isInNullCam reads false.
            _api = DollhouseAPI.Instance;
            _api.LevelUnloadProcessEvent += this.OnLevelUnload;
            _api.LevelEnterEvent += this.OnLevelEnter;
            _api.LevelLoadEndEvent += this.OnLevelLoaded;
            _api.LevelExitEvent += this.OnLevelExit;
            _api.LevelKilledEvent += this.OnPlayerKilled;
            _api.swarmManager = this;

            nullCamera.gameObject.SetActive(false);
        }

        public void SetupCurMonsterType()
        {
            // In multiplayer this returns early and leaves the previous scare type in place, which
            // OnLevelUnload has reset to None.
            if (!_api.gameManager.IsSinglePlayer)
            {
                return;
            }
            _curMonsterScareType = MonsterScareType.None;
            // Hoosegow maps to Prison and Hell maps to FinalBoss whatever the persona. Other
            // themes use None in the tutorial and otherwise the pursuer persona, which may be
            // replaced by the debug type.
            switch (_api.mapgen.Settings.type)
            {
                case (MapThemeType.Hoosegow):
                    _curMonsterScareType = MonsterScareType.Prison;
                    break;
                case (MapThemeType.Hell):
                    _curMonsterScareType = MonsterScareType.FinalBoss;
                    break;
                default:
                    if (_api.mapgen.Settings.isTutorial)
                    {
                        _curMonsterScareType = MonsterScareType.None;
                    }
                    else
                    {
                        _curMonsterScareType = KillableScareType(_api.levelProgress.pursuerPersona);
                    }
                    break;
            }

            Debug.Log("Setting Current Monster Type: " + _curMonsterScareType.ToString());
        }
        public GameObject GetMonsterPrefab(MonsterScareType type)
        {
            // grab current monster prefab
            CharacterRecordings monsterCharacter = _api.charactersData.GetCharacterRecordings(_api.levelProgress.pursuerPersona);
            GameObject prefab = monsterCharacter.monsterPrefab;
            // In the starting chapter the masked prefab replaces every type except Mannequin. The
            // final level and the Hoosegow theme are excluded from that rule. Past this point, a
            // type not in the switch keeps the pursuer persona's prefab.
            if (_api.mapgen.isStartingChapter && type != MonsterScareType.Mannequin && !_api.mapgen.isFinalLevel && _api.mapgen.CurMapTheme != MapThemeType.Hoosegow)
            {
                prefab = maskedMonsterPrefab;
                return prefab;
            }

            switch (type)
            {
                case MonsterScareType.Alice:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Alice); prefab = monsterCharacter.monsterPrefab;
                    break;
                case MonsterScareType.Dahlia:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Dahlia); prefab = monsterCharacter.monsterPrefab;
                    break;
                case MonsterScareType.Evelyn:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Evelyn); prefab = monsterCharacter.monsterPrefab;
                    break;
                case MonsterScareType.Ivy:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Ivy); prefab = monsterCharacter.monsterPrefab;
                    break;
                case MonsterScareType.Katherine:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Katherine); prefab = monsterCharacter.monsterPrefab;
                    break;
                case MonsterScareType.Vesper:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Vesper); prefab = monsterCharacter.monsterPrefab;
                    break;
                case MonsterScareType.None:
                    SpecialKillableCharacterContainer specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Tutorial); prefab = specialContainer.monsterPrefab;
                    break;
                case MonsterScareType.Prison:
                    specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison); prefab = specialContainer.monsterPrefab;
                    break;
                case MonsterScareType.FinalBoss:
                    specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.FinalBoss); prefab = specialContainer.monsterPrefab;
                    break;
                case MonsterScareType.Mannequin:
                    prefab = _api.mapgen.themeResources.mannequinPrefab;
                    break;
            }
            return prefab;
        }
        public Texture2D GetMonsterTexture(MonsterScareType type)
        {
            // grab current monster prefab
            CharacterRecordings monsterCharacter = _api.charactersData.GetCharacterRecordings(_api.levelProgress.pursuerPersona);
            Texture2D modelTexture = monsterCharacter.monsterTexture;
            if (_api.mapgen.isStartingChapter && type != MonsterScareType.Mannequin && type != MonsterScareType.FinalBoss && _api.mapgen.CurMapTheme != MapThemeType.Hoosegow)
            {
                modelTexture = maskedMonsterTexture;
                return modelTexture;
            }

            switch (type)
            {
                case MonsterScareType.Alice:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Alice); modelTexture = monsterCharacter.monsterTexture;
                    break;
                case MonsterScareType.Dahlia:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Dahlia); modelTexture = monsterCharacter.monsterTexture;
                    break;
                case MonsterScareType.Evelyn:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Evelyn); modelTexture = monsterCharacter.monsterTexture;
                    break;
                case MonsterScareType.Ivy:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Ivy); modelTexture = monsterCharacter.monsterTexture;
                    break;
                case MonsterScareType.Katherine:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Katherine); modelTexture = monsterCharacter.monsterTexture;
                    break;
                case MonsterScareType.Vesper:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Vesper); modelTexture = monsterCharacter.monsterTexture;
                    break;
                case MonsterScareType.None:
                    SpecialKillableCharacterContainer specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Tutorial); modelTexture = specialContainer.monsterTexture;
                    break;
                case MonsterScareType.Prison:
                    specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison); modelTexture = specialContainer.monsterTexture;
                    break;
                case MonsterScareType.FinalBoss:
                    specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.FinalBoss); modelTexture = specialContainer.monsterTexture;
                    break;
                default:
                    break;
            }
            return modelTexture;
        }
        public Texture2D GetMannequinTexture(MannequinType type)
        {
            // Uses the first slot whose type matches and loads its texture from Resources on first
            // use. A missing asset leaves the slot null, so the load is tried again on the next
            // call. A type with no slot returns null.
            for (int i = 0; i < mannequinTextureTypes.Length; i++)
            {
                if (mannequinTextureTypes[i] == type)
                {
                    if (mannequinTextures[i] == null)
                    {
                        Texture2D newTexture = Resources.Load<Texture2D>(mannequinTexturePaths[i]);
                        mannequinTextures[i] = newTexture;
                    }

                    return mannequinTextures[i];
                }
            }
            return null;
        }
        public Texture2D GetNormalTexture(MannequinType type)
        {
            // Same slot lookup and lazy load as GetMannequinTexture, but for the normal map paths
            // and cache.
            for (int i = 0; i < mannequinTextureTypes.Length; i++)
            {
                if (mannequinTextureTypes[i] == type)
                {
                    if (mannequinNormals[i] == null)
                    {
                        Texture2D newTexture = Resources.Load<Texture2D>(mannequinNormalPaths[i]);
                        mannequinNormals[i] = newTexture;
                    }

                    return mannequinNormals[i];
                }
            }
            return null;
        }
        public int GetMannequinExp(MannequinType type)
        {
            // A type with no slot earns 0 experience.
            for (int i = 0; i < mannequinTextureTypes.Length; i++)
            {
                if (mannequinTextureTypes[i] == type)
                {
                    return mannequinExps[i];
                }
            }
            return 0;
        }
        public MonsterScareType KillableScareType(KillableCharType type)
        {
            // The debug override wins whenever it is set. Characters without a case of their own
            // map to None.
            if (debugScareType != MonsterScareType.None) return debugScareType;
            switch (type)
            {
                case KillableCharType.Alice:
                    return MonsterScareType.Alice;
                case KillableCharType.Dahlia:
                    return MonsterScareType.Dahlia;
                case KillableCharType.Evelyn:
                    return MonsterScareType.Evelyn;
                case KillableCharType.Ivy:
                    return MonsterScareType.Ivy;
                case KillableCharType.Katherine:
                    return MonsterScareType.Katherine;
                case KillableCharType.Vesper:
                    return MonsterScareType.Vesper;
                default:
                    return MonsterScareType.None;
            }
        }

        public IEnumerator SpawnMonsters()
        {
            // Waits for the end of the frame before reading positions, then clears any previous
            // monster entries. It does not destroy their objects; OnLevelUnload does that.
            yield return new WaitForEndOfFrame();

            monsters.Clear();
            Vector3 refPos = _api.localPlayerEntity.transform.position;
            // Each room's hall-space model is sorted by distance from the player and then reversed
            // so the farthest come first. The pick below takes from the farther half: with 10
            // rooms, Random.Range(0, 5) chooses among the 5 farthest.
            List<GameObject> sortedList = Helpers.SortByDist(refPos, _api.mapgen.Rooms.ToList().ConvertAll(t => _api.mapgen.GetMapNode(t.hallSpace).model.gameObject));
            sortedList.Reverse();
            int totalSpawned = 0;
            int vanquishedCount = _api.progressData.vanquishedCharacters.Count;

            // One monster is spawned per level, still limited by maxMonsterCount in the loop.
            totalSpawned = 1; //running 1 monster for main, 1 for prison

            if (_api.mapgen.isFinalLevel)
            {
                flamesContainer = new GameObject("Flames Container");

                // The final level pre-builds 30 fire instances under one container. It also places
                // safe floors on 5 evenly spaced nodes that are not big halls, and blacklists
                // those nodes for fire.
                for (int i = 0; i < 30; i++)
                {
                    GameObject fireInstance = Instantiate(_api.mapgen.themeResources.groundFlamePrefab);
                    FinalBossFireController fire = fireInstance.GetComponent<FinalBossFireController>();
                    finalBossFireUnusedInstances.Add(fire);
                    fireInstance.transform.SetParent(flamesContainer.transform);
                }
                var floorNodes = _api.mapgen.EvenlySpacedMapNodes(_api.mapgen.StartNode, 5, node => { return !node.isBigHall; });
                for (int i = 0; i < floorNodes.Count; i++)
                {
                    Vector3 pos = _api.mapgen.MapSpaceToWorldSpace(floorNodes[i]);
                    GameObject floor = Instantiate(_api.mapgen.themeResources.floorPrefab, pos, Quaternion.identity);
                    floor.transform.SetParent(floorNodes[i].model.transform);
                    fireHallBlacklist.Add(floorNodes[i]);
                    safeFloorInstances.Add(floor);
                }
            }

            for (int i = 0; i < totalSpawned && i < maxMonsterCount; i++)
            {
                if (_api.mapgen.isStartingChapter && totalSpawned >= 2 && i < totalSpawned / 2)
                {
                    continue;
                }
                if (sortedList.Count == 0) break;
                // The picked room is removed so that a later iteration cannot reuse it. An empty
                // list ends the loop early.
                GameObject pick = sortedList[Random.Range(0, sortedList.Count / 2)];
                sortedList.Remove(pick);

                Vector3 monsterPos = pick.transform.position; monsterPos.y = 0.1f;
                GameObject monster = Instantiate(monsterPrefab, monsterPos, Quaternion.identity);
                MonsterAIController monCon = monster.GetComponent<MonsterAIController>();
                // A random ID is broadcast to the monster's components and used as its dictionary
                // key.
                int uid = Random.Range(int.MinValue, int.MaxValue);
                monCon.BroadcastMessage("SetID", uid);
                monsters.Add(uid, monCon);

                // Outside the starting chapter the monster stalks. In the tutorial it wanders, and
                // otherwise it materializes. Adventure playthroughs make it wander whatever the
                // chapter.
                AIProfile goTargetPathingBehaviour = AIProfile.Materializer;
                if (!_api.mapgen.isStartingChapter)
                {
                    goTargetPathingBehaviour = AIProfile.Stalker;
                }
                else if (_api.mapgen.isTutorial)
                {
                    goTargetPathingBehaviour = AIProfile.Wanderer;
                }
                else
                {
                    goTargetPathingBehaviour = AIProfile.Materializer;
                }
                if (_api.progressData.playthroughType == PlaythroughType.Adventure)
                {
                    goTargetPathingBehaviour = AIProfile.Wanderer;
                }
                    

                monCon.Setup(goTargetPathingBehaviour, _curMonsterScareType);

                // The first spawned monster becomes the focus without any distance check.
                if (i == 0)
                {
                    _focus = monCon;
                }

                // keep asset deterministic
                Random.State state = Random.state;
                yield return new WaitForEndOfFrame();
                Random.state = state;
            }

        }
        public void AddDecoys()
        {
            // Decoys are placed in the farther half of the normal rooms, measured from a random
            // hall node. Picks are not removed, so two decoys can share a room. At least one
            // normal room is required, or the index is out of range.
            Vector3 pos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetRandomHallNode());
            List<GameObject> sortedList = Helpers.SortByDist(pos, _api.mapgen.NormalRooms.ToList().ConvertAll(t => _api.mapgen.GetMapNode(t.hallSpace).model.gameObject));
            sortedList.Reverse();
            for (int i = 0; i < dahliaDecoyCount; i++)
            {
                GameObject pick = sortedList[Random.Range(0, sortedList.Count / 2)];

                Vector3 monsterPos = pick.transform.position; monsterPos.y = 0.1f;

                GameObject monster = Instantiate(monsterPrefab, monsterPos, Quaternion.identity);
                MonsterAIController monCon = monster.GetComponent<MonsterAIController>();
                monCon.Setup(AIProfile.Decoy, MonsterScareType.Dahlia);
                // Decoys scare on creation except in Adventure playthroughs, and each is tracked
                // as a sentinel.
                if (_api.progressData.playthroughType != PlaythroughType.Adventure)
                {
                    monCon.DoScare();
                }
                sentinels.Add(monCon);
            }
        }
        public MonsterAIController AddEmily()
        {
            // Only one Emily exists at a time: the old one is destroyed before a new one is placed
            // on a random hall node at floor height 0.1.
            if (emilyWalker)
            {
                Destroy(emilyWalker.gameObject);
            }
            MapNode rndNode = _api.mapgen.GetRandomHallNode();
            Vector3 pos = _api.mapgen.MapSpaceToWorldSpace(rndNode);
            pos.y = 0.1f;

            GameObject monster = Instantiate(monsterPrefab, pos, Quaternion.identity);
            MonsterAIController monCon = monster.GetComponent<MonsterAIController>();
            monCon.Setup(AIProfile.Emily, MonsterScareType.None);
            emilyWalker = monCon;

            return emilyWalker;
        }

        void OnLevelUnload()
        {
            // Resets the per-level counters and destroys every monster, sentinel and enemy
            // mannequin. Posers are reset rather than destroyed, because they belong to the level.
            numKilled = 0;
            _playerCanKillMonster = false;
            _curMonsterScareType = MonsterScareType.None;

            foreach (var item in monsters)
            {
                Destroy(item.Value.gameObject);
            }
            monsters.Clear();
            foreach (var item in sentinels)
            {
                Destroy(item.gameObject);
            }
            sentinels.Clear();
            _focus = null;

            foreach (MannequinPoserController item in mannequinSpawnTargets)
            {
                item.Reset();
            }
            mannequinSpawnTargets.Clear();
            mannequinPosersInNode.Clear();
            staticMannequins.Clear();
            staticMannequinsInNode.Clear();
            foreach (var item in allEnemyMannequins)
            {
                Destroy(item.gameObject);
            }
            allEnemyMannequins.Clear();
            activeEnemyMannequins.Clear();

            // Cached mannequin colour textures are unloaded and cleared so the next level loads
            // its own. The normal map cache is kept.
            for (int i = 0; i < mannequinTextures.Length; i++)
            {
                Texture2D texture = mannequinTextures[i];
                Resources.UnloadAsset(texture);
                mannequinTextures[i] = null;
            }

            // Flame and safe-floor cleanup runs only when the final level created the flames
            // container.
            if (flamesContainer != null)
            {
                for (int i = 0; i < finalBossFireUsedInstances.Count; i++)
                {
                    Destroy(finalBossFireUsedInstances[i]);
                }
                finalBossFireUsedInstances.Clear();
                for (int i = 0; i < finalBossFireUnusedInstances.Count; i++)
                {
                    Destroy(finalBossFireUnusedInstances[i]);
                }
                finalBossFireUnusedInstances.Clear();
                fireHallBlacklist.Clear();
                for (int i = 0; i < safeFloorInstances.Count; i++)
                {
                    Destroy(safeFloorInstances[i]);
                }
                safeFloorInstances.Clear();
                Destroy(flamesContainer);
            }

            // The visibility caches and the triggered set hold per-level objects, so they are
            // cleared with everything else.
            _cachedVisibleMannequinPositions.Clear();
            _cachedPlayerMapNode.Clear();
            triggeredMannequin.Clear();
        }
        public void RenableMonsters(bool isFirstTime = false)
        {
            // Does nothing once the level has been exited, which guards the delayed callers: the
            // reprieve coroutine and the end of StandBy.
            if (_api.exitedLevel)
            {
                return;
            }

            foreach (var item in monsters)
            {
                MonsterAIController mon = item.Value;
                Vector3 pos = _api.localPlayerEntity.transform.position;
                MapNode rndNode = null;
                // The first placement in the tutorial puts the monster in its current room or in a
                // random normal room whose door is not locked, and tells the tutorial manager
                // which door that is.
                if (_api.mapgen.isTutorial && isFirstTime)
                {
                    MapRoom tutroom;
                    if (!_api.mapgen.GetRoom(mon.motionController.transform.position, out tutroom))
                    {

                        var nonLockedRooms = _api.mapgen.NormalRooms.Where(r => { return !_api.mapgen.GetDoorFor(r).isLocked; }).ToList();
                        tutroom = nonLockedRooms[Random.Range(0, nonLockedRooms.Count)];
                    }

                    if (tutroom != null) 
                    {
                        rndNode = _api.mapgen.GetMapNode(tutroom.model.transform.position);
                        _api.tutorialManager.SetMonsterDoor(tutroom);
                    }
                }
                else if (_api.mapgen.isStartingChapter)
                {
                    rndNode = _api.mapgen.GetRandomHallNode(pos, _api.mapgen.MapBlockUnit * minRespawnBlockRange, _api.mapgen.MapBlockUnit * maxRespawnBlockRange);
                }
                else if (!_api.mapgen.isStartingChapter && isFirstTime)
                {
                    rndNode = _api.mapgen.StartNode;
                }
                else
                {
                    rndNode = _api.mapgen.GetRandomHallNode(pos, _api.mapgen.MapBlockUnit * 5f, _api.mapgen.MapBlockUnit * 7f);
                }
                // Any case that produced no node falls back to a random hall node anywhere on the
                // map.
                if (rndNode == null)
                {
                    rndNode = _api.mapgen.GetRandomHallNode();
                }
                mon.TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));
                mon.ShowUnit();
                mon.DetermineAction(true);

                // In later chapters a placed monster taunts and starts chasing straight away.
                // Starting chapters leave it to its AI.
                if (!_api.mapgen.isStartingChapter)
                {
                    PlayRandomTaunt(mon, MonsterTauntType.PartTwoChase);
                    mon.OnChase();
                }
            }
            // Sentinels are shown and unpaused where they are, without being moved.
            foreach (var item in sentinels)
            {
                item.ShowUnit();
                item.Unpause();
                item.DetermineAction(true);
            }
        }

        void OnLevelExit()
        {
            // Leaving the level turns off the sight-swap pulse, closes any running chase music,
            // and hides every unit.
            _api.UI.hudDisplay.SightSwapPulseToggle(false, false);

            if (isStandingBy)
            {
                isStandingBy = false;
                _api.ambientMusic.OnChaseExit();
            }
            DisableAllMonsters();
        }
        void OnLevelLoaded()
        {
            // Rerolls every poser's type after loading and then hides all units. Entering the
            // level then starts the reprieve.
            foreach (MannequinPoserController poser in mannequinSpawnTargets)
            {
                poser.AssignRandomType();
            }

            DisableAllMonsters();
        }

        public void OnLevelEnter()
        {
            // Resets the activation and scare clocks to entry time, then restarts the reprieve
            // coroutine. The nested conditional gives 42 seconds for a starting chapter that is
            // also the final level, 10 seconds for other starting chapters, and 3 seconds
            // otherwise.
            mannequinActiveLastActivationTime = Time.time;
            lastScareExecutationTime = Time.time;
            if (removeMonsterIenu != null) StopCoroutine(removeMonsterIenu);
            removeMonsterIenu = _FuckOffEveryone(_api.mapgen.isStartingChapter ? _api.mapgen.isFinalLevel ? 42f : 10f : 3f);
            StartCoroutine(removeMonsterIenu);
        }

        private void DisableAllMonsters()
        {
            // Hides monsters, sentinels and enemy mannequins over 0.25 seconds.
            // activeEnemyMannequins is left as it is.
            foreach (var item in monsters)
            {
                MonsterAIController mon = item.Value;
                mon.HideUnit(.25f);
            }
            foreach (var item in sentinels)
            {
                item.HideUnit(.25f);
            }
            foreach (var enemyMann in allEnemyMannequins)
            {
                enemyMann.HideUnit(.25f);
            }
        }

        private IEnumerator _FuckOffEveryone(float duration)
        {
            // Clears pauseStandby so chases are allowed again once the reprieve ends. While the
            // reprieve runs, isInReprieve stays true.
            pauseStandby = false;
            foreach (var item in monsters)
            {
                MonsterAIController mon = item.Value;
                mon.HideUnit(.25f);
            }
            foreach (var enemyMann in allEnemyMannequins)
            {
                enemyMann.HideUnit(.25f);
            }
            float startTime = Time.time;
            isInReprieve = true;
            while (Time.time - startTime < duration)
            {
                if (_api.exitedLevel)
                {
                    yield break;
                }
                // Global pausing pushes the start time forward by each paused frame's delta, so
                // the reprieve lasts its full duration of unpaused play.
                if (_api.localPlayer.paused && _api.enableGlobalPausing)
                {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }


            // prevent chases & enemy shows
            if (!_api.mapgen.isStartingChapter)
            {
                if (_api.exitedLevel)
                {
                    yield break;
                }
                while (Vector3.Distance(_api.localPlayerEntity.transform.position, _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.StartNode)) < 72f)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            isInReprieve = false;
            // Tutorial levels keep using first-time placement until the "sightswapped" tutorial
            // flag has been reached.
            if (_api.mapgen.isTutorial && !_api.progressData.tutorialState.tutorialFlagsReached.Contains("sightswapped"))
            {
                RenableMonsters(true);
            }
            else
            {
                RenableMonsters(false);
            }
            // Clearing the handle tells OnLevelEnter there is nothing left to stop.
            removeMonsterIenu = null;
        }
        public void SwapOn()
        {
            // The first step turns the local player's own sight off through SightSwapOff. SwapOff
            // undoes it by calling SightSwapOn on the same controller.
            PlayerController.PlayerController playerCon = _api.localPlayerEntity.GetComponentInChildren<PlayerController.PlayerController>();
            playerCon.SightSwapOff();

            bool checkLocalFocus = false;
            if (_api.gameManager.IsSinglePlayer)
            {
                // Unlike the focus property, this recomputes the nearest active monster on every
                // call and overwrites any held focus. checkLocalFocus records whether one was
                // found.
                int shortest = int.MaxValue;
                foreach (var item in monsters)
                {
                    MonsterAIController mon = item.Value;
                    if (mon.isInactive) continue;
                    MapNode monNode = _api.mapgen.GetMapNode(mon.position);
                    MapNode playerNode = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);
                    int pathDistance = Helpers.ShortestPathDistance(monNode, playerNode);
                    if (pathDistance < shortest)
                    {
                        _focus = mon;
                        shortest = pathDistance;
                        checkLocalFocus = true;
                    }
                }
            }
            if (!checkLocalFocus)
            {
                if (_api.gameManager.IsSinglePlayer)
                {
                    nullCamera.gameObject.SetActive(true);
                }
                else
                {
                    BoltEntity focus = _closestTargettingPlayer;
                    // A target is taken only when more time remains before the next round than the
                    // grace period. Otherwise the null camera is shown and the kill-target HUD
                    // section is hidden.
                    if (focus && _api.multiplayer.nextRoundStartTime - BoltNetwork.ServerTime > _api.multiplayer.roundGracePeriodDuration)
                    {
                        foreach (RecordingController rec in _api.pickups.CurRecordingPickups)
                        {
                            OutlineController outline = rec.GetComponentInChildren<OutlineController>(true);
                            if (outline && outline.isActiveAndEnabled)
                            {
                                outline.Show();
                            }
                        }
                        _mpFocus = focus;
                        var targetCon = _mpFocus.GetComponentInChildren<PlayerController.PlayerController>();
                        targetCon.SightSwapOn();
                        _curMonsterCam = targetCon.mainCamera;
                        _api.UI.hudDisplay.ShowKillTargetSection();
                    }
                    else
                    {
                        nullCamera.gameObject.SetActive(true);
                        _curMonsterCam = null;
                        _api.UI.hudDisplay.HideKillTargetSection();
                    }
                }
            }
            else
            {
                if (_api.gameManager.IsSinglePlayer)
                {
                    // With a monster focus, its camera becomes the view. Outlines are shown on
                    // tape pickups on the final level and on recording pickups elsewhere.
                    focus.SetAsViewer();
                    _api.UI.hudDisplay.ShowKillTargetSection();

                    if (_api.mapgen.isFinalLevel)
                    {
                        foreach (TapeRecordingController rec in _api.pickups.CurTapePickups)
                        {
                            OutlineController outline = rec.GetComponentInChildren<OutlineController>(true);
                            if (outline && outline.isActiveAndEnabled)
                            {
                                outline.Show();
                            }
                        }
                    }
                    else
                    {
                        foreach (RecordingController rec in _api.pickups.CurRecordingPickups)
                        {
                            OutlineController outline = rec.GetComponentInChildren<OutlineController>(true);
                            if (outline && outline.isActiveAndEnabled)
                            {
                                outline.Show();
                            }
                        }
                    }
                }
            }
        }
        private IEnumerator SwapTo(BoltEntity playerEntity)
        {
            // Blocks further toggles until the switch completes. It also turns off the previous
            // target's view, or the null camera when no target was held.
            _canSwapToggle = false;
            if (_mpFocus)
            {
                var targetCon = _mpFocus.GetComponentInChildren<PlayerController.PlayerController>();
                targetCon.SightSwapOff();
            }
            else
            {
                nullCamera.gameObject.SetActive(false);
            }
            // Waits one frame so the previous view is fully off before the new target's camera is
            // enabled.
            yield return new WaitForEndOfFrame();
            _mpFocus = playerEntity;
            if (playerEntity)
            {
                var targetCon = _mpFocus.GetComponentInChildren<PlayerController.PlayerController>();
                targetCon.SightSwapOn();
                _curMonsterCam = targetCon.mainCamera;
            }
            else
            {
                // A null target shows the null camera and hides the recording outlines and HUD
                // section. If the null camera is already active, nothing else is changed.
                if (!nullCamera.gameObject.activeSelf)
                {
                    foreach (RecordingController rec in _api.pickups.CurRecordingPickups)
                    {
                        OutlineController outline = rec.GetComponentInChildren<OutlineController>(true);
                        if (outline && outline.isActiveAndEnabled)
                        {
                            outline.Hide();
                        }
                    }
                    nullCamera.gameObject.SetActive(true);
                    _curMonsterCam = null;
                    _api.UI.hudDisplay.HideKillTargetSection();
                }
            }
            _canSwapToggle = true;
        }

        public void SwapRefresh()
        {
            // Multiplayer only, and only while the local player's sight-swap ability is active.
            if (_api.gameManager.IsSinglePlayer)
            {
                return;
            }
            if (!_api.abilities.sightSwap.IsActive(_api.localPlayerEntity))
            {
                return;
            }

            // The first block finds a target when none is watched. The second block drops to the
            // null camera once the round grace window has started, or finds a new target when the
            // current one has stopped targeting the local player.
            if (_mpFocus == null || nullCamera.gameObject.activeSelf)
            {
                BoltEntity focus = _closestTargettingPlayer;
                if (focus)
                {
                    StartCoroutine(SwapTo(focus));
                }
            }

            List<BoltEntity> targets = swapTargets.ToList();
            int curIndex = targets.IndexOf(_mpFocus);
            if (curIndex < 0 && _api.multiplayer.nextRoundStartTime - BoltNetwork.ServerTime > _api.multiplayer.roundGracePeriodDuration)
            {
                BoltEntity focus = _closestTargettingPlayer;
                if (focus)
                {
                    StartCoroutine(SwapTo(focus));
                }
            }
            else if (_api.multiplayer.nextRoundStartTime - BoltNetwork.ServerTime <= _api.multiplayer.roundGracePeriodDuration)
            {
                StartCoroutine(SwapTo(null));
            }
        }
        public void SwapNext()
        {
            if (_api.gameManager.IsSinglePlayer)
            {
                return;
            }

            // The debounce stamp is updated only for presses that get through, so a burst of
            // presses inside 0.25 seconds counts as one.
            if (BoltNetwork.ServerTime - lastSwapToggleDebounceCheckTime < maxDebounceWaitDuration)
            {
                return;
            }

            lastSwapToggleDebounceCheckTime = BoltNetwork.ServerTime;

            if (_mpFocus == null || nullCamera.gameObject.activeSelf)
            {
                return;
            }

            List<BoltEntity> targets = swapTargets.ToList();
            int curIndex = targets.IndexOf(_mpFocus);
            // Steps forward and wraps: with 3 targets, index 2 moves to 0. If the current target
            // is not in the list, the nearest targeting player is taken instead.
            if (curIndex >= 0)
            {
                curIndex++;
                if (curIndex == targets.Count)
                {
                    curIndex = 0;
                }
                StartCoroutine(SwapTo(targets[curIndex]));
            }
            else
            {
                BoltEntity focus = _closestTargettingPlayer;
                if (focus)
                {
                    StartCoroutine(SwapTo(focus));
                }
            }
        }

        public void SwapPrev()
        {
            if (_api.gameManager.IsSinglePlayer)
            {
                return;
            }

            if (BoltNetwork.ServerTime - lastSwapToggleDebounceCheckTime < maxDebounceWaitDuration)
            {
                return;
            }
            lastSwapToggleDebounceCheckTime = BoltNetwork.ServerTime;

            if (_mpFocus == null || nullCamera.gameObject.activeSelf)
            {
                return;
            }

            List<BoltEntity> targets = swapTargets.ToList();
            int curIndex = targets.IndexOf(_mpFocus);
            // Steps backward and wraps: index 0 moves to the last of the targets. A current target
            // missing from the list falls back to the nearest targeting player.
            if (curIndex >= 0)
            {
                curIndex--;
                if (curIndex < 0)
                {
                    curIndex = targets.Count - 1;
                }
                StartCoroutine(SwapTo(targets[curIndex]));
            }
            else
            {
                BoltEntity focus = _closestTargettingPlayer;
                if (focus)
                {
                    StartCoroutine(SwapTo(focus));
                }
            }
        }
        public void SwapOff()
        {
            // Single player simply hides the null camera. Multiplayer also hides the recording
            // outlines and releases the watched player's view before clearing the stored target.
            if (_api.gameManager.IsSinglePlayer)
            {
                if (nullCamera != null)
                {
                    nullCamera.gameObject.SetActive(false);
                }
            }
            else
            {
                if (nullCamera != null && nullCamera.gameObject.activeSelf)
                {
                    nullCamera.gameObject.SetActive(false);
                }
                if (_mpFocus != null)
                {
                    foreach (RecordingController rec in _api.pickups.CurRecordingPickups)
                    {
                        OutlineController outline = rec.GetComponentInChildren<OutlineController>(true);
                        if (outline && outline.isActiveAndEnabled)
                        {
                            outline.Hide();
                        }
                    }

                    var targetCon = _mpFocus.GetComponentInChildren<PlayerController.PlayerController>();
                    targetCon.SightSwapOff();
                    _curMonsterCam = null;
                    _mpFocus = null;
                }
            }
            // In single player the focus monster goes back to being a view target, its HUD section
            // is hidden, and the outlines shown by SwapOn are removed.
            if (_api.gameManager.IsSinglePlayer && focus != null)
            {
                focus.SetAsViewTarget();
                _api.UI.hudDisplay.HideKillTargetSection();

                if (_api.mapgen.isFinalLevel)
                {
                    foreach (TapeRecordingController rec in _api.pickups.CurTapePickups)
                    {
                        OutlineController outline = rec.GetComponentInChildren<OutlineController>(true);
                        if (outline && outline.isActiveAndEnabled)
                        {
                            outline.Hide();
                        }
                    }
                }
                else
                {
                    foreach (RecordingController rec in _api.pickups.CurRecordingPickups)
                    {
                        OutlineController outline = rec.GetComponentInChildren<OutlineController>(true);
                        if (outline && outline.isActiveAndEnabled)
                        {
                            outline.Hide();
                        }
                    }
                }
            }

            // Restores the local player's own view. The kill-target HUD section comes back when
            // the player's state still has a kill target.
            PlayerController.PlayerController poserControl = _api.localPlayerEntity.GetComponentInChildren<PlayerController.PlayerController>();
            poserControl.SightSwapOn();
            if (poserControl.state.killTarget != null)
            {
                _api.UI.hudDisplay.ShowKillTargetSection();
            }
        }

        private void SpecialSwapOn()
        {
            // Cancels any animation in progress and clears isStandingBy, which ends the current
            // chase waits, before turning the monster-camera effect on.
            if (specialSwapIenu != null) StopCoroutine(specialSwapIenu);
            isStandingBy = false;
            specialSwapIenu = SpecialSwapAnimation(true);
            StartCoroutine(specialSwapIenu);

            Cursor.lockState = CursorLockMode.Locked;
        }
        private void SpecialSwapOff()
        {
            if (specialSwapIenu != null) StopCoroutine(specialSwapIenu);
            specialSwapIenu = SpecialSwapAnimation(false);
            StartCoroutine(specialSwapIenu);

            Cursor.lockState = CursorLockMode.Locked;
        }
        private IEnumerator SpecialSwapAnimation(bool isEnabled)
        {
            // Closes the eyelids, switches the MonsterCamEffect child of the player camera and the
            // sight-swap and kill-target HUD elements while they are shut, then reopens them.
            // After a further 0.25 seconds it sends KillKnifeOn or KillKnifeOff to the player
            // entity. Total time is about 0.75 seconds.
            _api.UI.eyelidsController.CloseEyelids(.15f);
            yield return new WaitForSeconds(0.5f);

            Camera mainCam = _api.localPlayer.playerCam;
            var monsterCamEffectTarget = mainCam.transform.Find("MonsterCamEffect");
            monsterCamEffectTarget.GetComponentInChildren<CameraFilterPack_OldFilm_Cutting2>().Speed = 5f;
            if (monsterCamEffectTarget != null)
            {
                monsterCamEffectTarget.gameObject.SetActive(isEnabled);
            }

            if (isEnabled)
            {
                _api.UI.hudDisplay.HideSightSwapIcon();
                _api.UI.hudDisplay.ShowKillTargetSection();
            }
            else
            {
                _api.UI.hudDisplay.ShowSightSwapIcon();
                _api.UI.hudDisplay.HideKillTargetSection();
            }
            _api.UI.eyelidsController.OpenEyelids(.15f);
            yield return new WaitForSeconds(0.25f);

            if (isEnabled)
            {
                _api.localPlayerEntity.SendMessage("KillKnifeOn", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                _api.localPlayerEntity.SendMessage("KillKnifeOff", SendMessageOptions.DontRequireReceiver);
            }
            specialSwapIenu = null;
            yield break;
        }
        public void DisableStandby()
        {
            // The flag is checked by both PleaseStandBy overloads. While it is set, no new chase
            // can begin; a running chase is not affected.
            disableStandby = true;
        }
        public void EnableStandby()
        {
            disableStandby = false;
        }
        public void PleaseStandByAfterExitRoom()
        {
            StartCoroutine(_PleaseStandByAfterExitRoom());
        }

        private IEnumerator _PleaseStandByAfterExitRoom()
        {
            // wait until player steps out of safe room
            while (_api.ambientMusic.isInSafeRoom)
            {
                if (!_api.levelLoaded) { yield break; }
                yield return new WaitForEndOfFrame();
            }

            float startTime = Time.time;
            while (Time.time - startTime < 5f)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
            PleaseStandby();
            yield break;
        }
        private bool disableStandby;
        public void PleaseStandBy(MonsterAIController monster, bool isSoft = false)
        {
            // Refused while standby is disabled, a chase is running, or the post-chase reprieve
            // holds pauseStandby.
            if (disableStandby || isStandingBy || pauseStandby)
                return;

            // The calling monster becomes the focus, and every other monster and sentinel is
            // hidden so that only the chaser remains visible.
            _focus = monster;
            foreach (var item in monsters)
            {
                MonsterAIController curMon = item.Value;
                if (curMon == focus) continue;
                curMon.HideUnit(.25f);
            }
            foreach (var item in sentinels)
            {
                item.HideUnit(.25f);
            }

            // Any previous chase coroutine is stopped before the new one starts.
            if (scareIEnu != null) StopCoroutine(scareIEnu);
            scareIEnu = StandBy(isSoft);
            StartCoroutine(scareIEnu);
        }
        public void PleaseStandby(bool isSoft = false)
        {
            if (disableStandby || isStandingBy || pauseStandby)
                return;
            if (scareIEnu != null) StopCoroutine(scareIEnu);
            Vector3 pos = _api.localPlayerEntity.transform.position;
            // Moves the current focus into a ring 4 to 6 map blocks from the player before
            // starting the chase.
            MapNode rndNode = _api.mapgen.GetRandomHallNode(pos, _api.mapgen.MapBlockUnit * 4f, _api.mapgen.MapBlockUnit * 6f);
            focus.TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));

            scareIEnu = StandBy(isSoft); StartCoroutine(scareIEnu);
        }
        /// <summary>
        /// Set when a chase ends so that no new chase can start until the post-chase wait finishes.
        /// StandBy, the reprieve coroutine and OnPlayerKilled clear it.
        /// </summary>
        private bool pauseStandby;
        public void StopStandby()
        {
            // Ends the running chase's waits and blocks new ones. The StandBy coroutine itself
            // keeps running to its end, where it clears pauseStandby again.
            if (isStandingBy)
            {
                isStandingBy = false;
                pauseStandby = true;
            }
        }

        private IEnumerator StandBy(bool isSoft = false)
        {
            // Adventure playthroughs never chase, and pauseStandby is left unchanged.
            if (_api.progressData.isAdventure)
            {
                yield break;
            }
            isStandingBy = true;
            lastChaseTime = Time.time;

            // Records the countdown at the start of the chase. The difference is taken at the end
            // so the HUD can show how much time the chase cost.
            float timeDiff = _api.progressData.countDownTimer;

            if (_api.gameManager.IsSinglePlayer)
            {
                focus.ShowUnit();
                focus.OnChase();

                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("chase");
                }
            }

            _api.ambientMusic.OnChaseEnter(isSoft);
            float startTime = Time.time;

            if (_api.gameManager.IsSinglePlayer && _api.mapgen.isStartingChapter)
            {

                float chaseDuration = minimumChaseDuration;
                if (_api.mapgen.Settings.overrideMonsterChaseDurationMax)
                {
                    chaseDuration = _api.mapgen.Settings.monsterChaseDurationMax;
                }

                // The chase length grows 1.5 seconds per story type step. Example: a base of 5
                // with story type 2 gives 8 seconds of unpaused time.
                chaseDuration += (float)_api.progressData.curStoryType * 1.5f;

                while (Time.time - startTime < chaseDuration && inChaseSequence)
                {
                    if (_api.localPlayer.paused && _api.enableGlobalPausing)
                    {
                        startTime += Time.deltaTime;
                    }
                    yield return new WaitForEndOfFrame();
                }

                // After the minimum time, the chase continues while the monster is still
                // targeting, the player is sight-swapped, or the monster is in the player camera's
                // viewport.
                while (focus != null && (focus.isTargetting || _api.localPlayer.swapped || Helpers.IsInViewportOf(focus.bodyCollider, _api.localPlayer.playerCam)) && inChaseSequence)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else if (_api.gameManager.IsSinglePlayer && !_api.mapgen.isStartingChapter)
            {
                // Later chapters have no time limit. The chase runs until inChaseSequence turns
                // false or the level is exited.
                while (focus != null && !_api.exitedLevel && inChaseSequence)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                // Multiplayer waits a fixed 15 seconds of plain time, with no pause adjustment.
                while (Time.time - startTime < mpChaseDuration)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            _api.ambientMusic.OnChaseExit();

            if (_api.gameManager.IsSinglePlayer)
            {
                if (focus != null)
                {
                    focus.HideUnit(.25f);
                }

                // Turns the start reading into the amount spent. Example: 300 at the start and 290
                // now give 10, shown below as -10.
                timeDiff -= _api.progressData.countDownTimer;
            }

            // Leaves any active sight swap, then marks the chase over and sets pauseStandby so a
            // new chase cannot begin during the wait that follows.
            ForceOutMonsterSight();
            isStandingBy = false;
            pauseStandby = true;
            yield return new WaitForSeconds(.5f);

            if (_api.gameManager.IsSinglePlayer)
            {
                _api.UI.hudDisplay.TimeDifferenceEffect(-timeDiff);
            }

            // Starting chapters wait a random reprieve between the two serialized bounds. Later
            // chapters wait 5 seconds. Paused frames extend the wait.
            float waitDuration = _api.mapgen.isStartingChapter ? Random.Range(reprieveDurationMin, reprieveDurationMax) : 5f;

            float waitStartTime = Time.time;
            while (Time.time - waitStartTime < waitDuration)
            {
                if (_api.localPlayer.paused && _api.enableGlobalPausing)
                {
                    waitStartTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            pauseStandby = false;

            if (!_api.exitedLevel)
            {
                // Places the monsters again only if the player is still in the level. The handle
                // is then cleared.
                RenableMonsters();
            }
            scareIEnu = null;
        }

        public void ForceOutMonsterSight()
        {
            var playerEntity = _api.localPlayerEntity;
            // Only acts while sight swap is active. DoSwap switches it off, and the player camera
            // gets a static effect if it has a receiver for it.
            if (_api.abilities.sightSwap.IsActive(playerEntity))
            {
                _api.abilities.sightSwap.DoSwap(playerEntity);
                _api.localPlayer.playerCam.SendMessage("TriggerStaticEffect", SendMessageOptions.DontRequireReceiver);
            }

        }

        void OnPlayerKilled(DeathType deathType)
        {
            // A death during a chase closes the chase music and clears pauseStandby as well, then
            // hides all units.
            if (isStandingBy)
            {
                isStandingBy = false;
                pauseStandby = false;
                _api.ambientMusic.OnChaseExit();
            }

            DisableAllMonsters();
        }
        public void PlayRandomTaunt(MonsterAIController target, MonsterTauntType type)
        {
            // Uses the monster's own scare type to pick the voice.
            PlayRandomTaunt(target, type, target.scareType);
        }
        public void PlayRandomTaunt(MonsterAIController target, MonsterTauntType tauntType, MonsterScareType scareType)
        {
            List<string> multiplayerTaunts = new List<string>();

            CharacterRecordings monsterCharacter = null;
            SpecialKillableCharacterContainer specialContainer = null;

            // The scare type selects the character whose taunts are used. None uses the Rose
            // recordings. Types with no case, such as Mannequin, leave the list empty, so
            // _PlayTaunt falls back to the serialized taunts.
            switch (scareType)
            {
                case MonsterScareType.None:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Rose);
                    break;
                case MonsterScareType.Alice:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Alice);
                    break;
                case MonsterScareType.Dahlia:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Dahlia);
                    break;
                case MonsterScareType.Evelyn:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Evelyn);
                    break;
                case MonsterScareType.Ivy:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Ivy);
                    break;
                case MonsterScareType.Katherine:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Katherine);
                    break;
                case MonsterScareType.Vesper:
                    monsterCharacter = _api.charactersData.GetCharacterRecordings(KillableCharType.Vesper);
                    break;
                case MonsterScareType.Prison:
                    specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison);
                    break;
                case MonsterScareType.FinalBoss:
                    specialContainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.FinalBoss);
                    break;
            }
            if (monsterCharacter != null)
            {
                multiplayerTaunts = monsterCharacter.GetTaunts(tauntType);
            }
            if (specialContainer != null)
            {
                multiplayerTaunts = specialContainer.GetTaunts(tauntType);
            }
            // A FocusDenied taunt with no character lines falls back to the sight-swap ability's
            // kick taunts.
            if (tauntType == MonsterTauntType.FocusDenied)
            {
                if (multiplayerTaunts == null || multiplayerTaunts.Count == 0)
                {
                    multiplayerTaunts = _api.abilities.sightSwap.kickTaunts.ToList();
                }
            }

            // A monster without a voice source plays nothing.
            AudioSource source = target.voiceSource;
            if (source == null) return;
            PlayRandomTauntFrom(source, multiplayerTaunts);
        }


        public void PlayRandomTauntFrom(AudioSource targetSource, List<string> customTaunts = null)
        {
            List<string> taunts = this.taunts;
            if (customTaunts != null && customTaunts.Count > 0) taunts = customTaunts;

            // The list is passed on as is; _PlayTaunt chooses between it and the serialized
            // fallback itself.
            StartCoroutine(_PlayTaunt(targetSource, customTaunts));
        }
        IEnumerator _PlayTaunt(AudioSource targetSource, List<string> customTaunts = null)
        {
            // A source that is already speaking is not interrupted. That taunt is dropped.
            if (targetSource.isPlaying) yield break;

            List<string> tauntList = taunts;
            if (customTaunts != null && customTaunts.Count > 0) tauntList = customTaunts;

            string pickedTaunt = tauntList[Random.Range(0, tauntList.Count)];
            // Looks up the picked ID in the subtitles system. An unknown ID plays nothing.
            AudioEntry entry = _api.subtitles.FindAudioFromID(pickedTaunt);
            if (entry == null) yield break;

            AudioClip clip = entry.GetAudio();

            // Waits for asynchronous audio loading and gives up if it fails. After playback ends,
            // the entry's audio is unloaded to free the clip.
            while (clip.loadState == AudioDataLoadState.Loading)
            {
                yield return new WaitForEndOfFrame();
            }
            if (clip.loadState == AudioDataLoadState.Failed) yield break;

            targetSource.clip = clip;
            targetSource.Play();
            yield return new WaitForEndOfFrame();
            while (targetSource.isPlaying)
            {
                yield return new WaitForEndOfFrame();
            }
            entry.UnloadAudio();
        }
        public void LensDamageStart(bool playSfx = false)
        {
            if (bloodSplatterCam == null) return;

            // Restarts the 5-second blood effect even if one is already running. The damage sound
            // plays only when playSfx is true and a lens source is assigned.
            if (lensDamageIenu != null) StopCoroutine(lensDamageIenu);
            lensDamageIenu = LensDamageCoroutine();
            StartCoroutine(lensDamageIenu);

            if (damageClip == null)
            {
                Debug.LogWarning("Missing Player Take Damage Audio Clip.", gameObject);
                return;
            }

            if (lensAudioSource)
            {
                if (playSfx)
                {
                    lensAudioSource.PlayOneShot(damageClip);
                }
            }
            else
            {
                Debug.LogWarning("Missing Audio Source for lens.", gameObject);
            }
        }

        public void PlayLensDamageAudio()
        {
            if (damageClip != null)
            {
                // Assumes lensAudioSource is assigned; only the clip is checked.
                lensAudioSource.PlayOneShot(damageClip);
            }
        }

        public void PlayMannequinTriggeredSfx()
        {
            if (mannequinScareClip)
            {
                lensAudioSource.PlayOneShot(mannequinScareClip);
            }
        }
        IEnumerator lensDamageIenu;
        private IEnumerator LensDamageCoroutine()
        {
            // Shows and replays the blood splatter camera for 5 seconds of unpaused time, then
            // ends it through LensDamageEnd.
            bloodSplatterCam.gameObject.SetActive(true);
            bloodSplatterCam.Refresh();
            bloodSplatterCam.Play();

            float bloodStartTime = Time.time;
            while (Time.time - bloodStartTime < 5f)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    bloodStartTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
            LensDamageEnd();
            lensDamageIenu = null;

            yield break;
        }

        public void LensDamageEnd()
        {
            if (lensAudioSource)
            {
                // Stopping the lens source also cuts any other one-shot currently playing on it.
                lensAudioSource.Stop();
            }
            if (bloodSplatterCam)
            {
                bloodSplatterCam.gameObject.SetActive(false);
            }
        }
        public void FlashCannotUseEffect()
        {
            if (lensAudioSource && flashCannotUseClip)
            {
                lensAudioSource.PlayOneShot(flashCannotUseClip, 1.0f);
            }
        }
        public void FlashCanUseEffect(AudioSource targetSrc = null)
        {
            // Plays on the lens source when no target is given, otherwise on the given source, and
            // in either case only if the clip is assigned.
            if (targetSrc == null && lensAudioSource && flashedClip)
            {
                lensAudioSource.PlayOneShot(flashedClip);
            }
            else if (targetSrc && flashedClip)
            {
                targetSrc.PlayOneShot(flashedClip);
            }
        }

        public IEnumerator SetupMannequin()
        {
            // Seeds Random with the map seed so that mannequin setup, removal and placement repeat
            // for the same map. Every yield below saves and restores the random state for the same
            // reason.
            int seed = _api.mapgen.Settings.seed;
            Random.InitState(seed);
            Random.State seedState = Random.state;

            // Static mannequins are collected from the scene and shown.
            staticMannequins = new List<MannequinStaticController>(FindObjectsOfType<MannequinStaticController>());
            foreach (MannequinStaticController item in staticMannequins)
            {
                item.Show(.25f);
            }
                // round up static mannequins
                _api.mapgen.Settings.mannequinUsedPercentage *= Mathf.Clamp01(Mathf.Pow(1.1f, _api.progressData.curStoryType));
                mannequinSpawnTargets = new List<MannequinPoserController>(FindObjectsOfType<MannequinPoserController>());
                int count = 0;
                foreach (var mann in mannequinSpawnTargets)
                {
                    if (mann.inTreasureRoom) continue;

                    mann.Setup();

                    // Yields after the counted posers at positions 0, 10, 20 and so on with the
                    // default of 10, so the first yield comes right after the first Setup.
                    if (count % mannequinsSetUpPerFrame == 0)
                    {
                        //fix determinism
                        seedState = Random.state;
                        yield return new WaitForEndOfFrame();
                        Random.state = seedState;
                    }
                    count++;
                }

            // fix determinism
            seedState = Random.state;
            yield return new WaitForEndOfFrame();
            Random.state = seedState;


            #region Static Mannequin Removal
            // removal of static mannequins
            List<MannequinPoserController> normStaticMannequins = mannequinSpawnTargets.Where(mann => { return !mann.inTreasureRoom; }).ToList();
            // The number to hide is (1 - usage) times the non-treasure posers. The loop hides
            // whole posers while the count is below it, so 14.5 hides 15. Example: 50 posers at
            // usage 0.7 give 15 hidden at random.
            float totalRemoved = (1f - _api.mapgen.Settings.mannequinUsedPercentage) * normStaticMannequins.Count;
            count = 0;
            while (count < totalRemoved && normStaticMannequins.Count > 0)
            {
                int idx = Random.Range(0, normStaticMannequins.Count);

                MannequinPoserController poser = normStaticMannequins[idx];
                poser.Hide(false);
                normStaticMannequins.RemoveAt(idx);
                count++;
            }

            //removes mannequins close to archways
            foreach (var item in normStaticMannequins.ToList())
            {
                foreach (var arch in _api.mapgen.archways)
                {
                    if (Vector3.Distance(item.transform.position, arch.transform.position) < 8f)
                    {
                        item.Hide(false);
                    }
                }
            }

            curAvailablePoserCount = normStaticMannequins.Count;
            maxAvailablePoserCount = (int)(totalRemoved);
            #endregion

            seedState = Random.state;
            yield return new WaitForEndOfFrame();
            Random.state = seedState;

            allEnemyMannequins = new List<MonsterAIController>();
            // Outside Adventure, creates the enemy mannequin pool: one unit per allowed active
            // mannequin, each in the farther half of the normal rooms and set up as a FlashOnce
            // mannequin. They start hidden until Update activates them.
            if (!_api.progressData.isAdventure)
            {
                // create new monster
                Vector3 pos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetRandomHallNode());
                List<GameObject> sortedList = Helpers.SortByDist(pos, _api.mapgen.NormalRooms.ToList().ConvertAll(t => _api.mapgen.GetMapNode(t.hallSpace).model.gameObject));
                sortedList.Reverse();
                for (int i = 0; i < maxActiveEnemyMannequinsCount; i++)
                {
                    GameObject pick = sortedList[Random.Range(0, sortedList.Count / 2)];

                    Vector3 monsterPos = pick.transform.position; monsterPos.y = 0.1f;

                    GameObject monster = Instantiate(monsterPrefab, monsterPos, Quaternion.identity);
                    MonsterAIController monCon = monster.GetComponent<MonsterAIController>();
                    int uid = Random.Range(int.MinValue, int.MaxValue);
                    monCon.BroadcastMessage("SetID", uid);
                    monCon.Setup(AIProfile.Mannequin, MonsterScareType.Mannequin);
                    monCon.Setup(MannequinType.FlashOnce);

                    allEnemyMannequins.Add(monCon);
                }
            }


            // fix determinism
            seedState = Random.state;
            yield return new WaitForEndOfFrame();
            Random.state = seedState;


            // Records the posers and statics under every room model, including inactive children,
            // for the per-node lookups.
            foreach (MapRoom room in _api.mapgen.Rooms)
            {
                if (room.model == null) continue;
                mannequinPosersInNode[room.model] = new HashSet<MannequinPoserController>(room.model.GetComponentsInChildren<MannequinPoserController>(true));
                staticMannequinsInNode[room.model] = new HashSet<MannequinStaticController>(room.model.GetComponentsInChildren<MannequinStaticController>(true));
            }

            MapNode curNode = _api.mapgen.StartNode;
            List<MapNode> availableNodes = new List<MapNode>();
            HashSet<MapNode> visitedNodes = new HashSet<MapNode>();
            availableNodes.Add(curNode);

            // Breadth-first walk from the start node that records each hall's posers and statics.
            // It queues only neighbours that are not rooms, and nodes of other types are visited
            // without being recorded. Halls not reachable this way get no entry.
            while (availableNodes.Count > 0)
            {
                curNode = availableNodes[0];
                availableNodes.RemoveAt(0);
                if (visitedNodes.Contains(curNode)) continue;

                visitedNodes.Add(curNode);
                if (curNode.type == NodeType.Hall)
                {
                    mannequinPosersInNode[curNode.model] = new HashSet<MannequinPoserController>(curNode.model.GetComponentsInChildren<MannequinPoserController>(true));
                    staticMannequinsInNode[curNode.model] = new HashSet<MannequinStaticController>(curNode.model.GetComponentsInChildren<MannequinStaticController>(true));

                    int connectedCount = curNode.connected.Count;
                    for (int i = 0; i < connectedCount; i++)
                    {
                        if (!visitedNodes.Contains(curNode.connected[i].to) && curNode.connected[i].to.type != NodeType.Room)
                        {
                            availableNodes.Add(curNode.connected[i].to);
                        }
                    }
                }
            }
        }

        public void IgnoreManniPhysics()
        {
            // Stops collisions between every player collider and every poser and enemy mannequin.
            // Players who join later are not covered until this is called again.
            IEnumerable<BoltEntity> player_entities = _api.multiplayer.allPlayerEntities;
            foreach (MannequinPoserController mann in mannequinSpawnTargets)
            {
                foreach (BoltEntity pEntity in player_entities)
                {
                    Physics.IgnoreCollision(mann.bodyCollider, pEntity.GetComponent<Collider>());
                }
            }
            foreach (MonsterAIController mann in allEnemyMannequins)
            {
                foreach (BoltEntity pEntity in player_entities)
                {
                    Physics.IgnoreCollision(mann.bodyCollider, pEntity.GetComponent<Collider>());
                }
            }
        }

        private bool manniDisable;
        private float lastUpdateCheckTime;
        public int DoMannequinUpdate(PlayerController.PlayerController pCon)
        {
            if (!_api.levelLoaded)
            {
                return 0;
            }
            // Returns 0 when no negative mannequin near the player counts as triggered. It returns
            // 1 when one does, and 2 when one does and the evidence for the current theme's
            // detective type is complete.
            int levelStatus = 0;
            float nearTreshold = 25.6f;
            float farTreshold = 51.2f;
            // The Hedge theme roughly doubles both thresholds.
            if (_api.mapgen.CurMapTheme == MapThemeType.Hedge)
            {
                nearTreshold = 51.2f;
                farTreshold = 102.8f;
            }

            List<MannequinPoserController> visibleNodes = VisibleMannequinPositions(pCon);
            foreach (MannequinPoserController posController in visibleNodes)
            {
                if (!posController.canHide)
                    continue;

                if (posController.hasNegativeEffect)
                {
                    // Hysteresis: a mannequin becomes triggered within the near distance and is
                    // released beyond the far one, keeping its state in between. isTriggered is
                    // read before the update, so a mannequin that just came within range counts
                    // from the next call on.
                    float distance = Vector3.Distance(posController.transform.position, pCon.transform.position);
                    bool isTriggered = triggeredMannequin.Contains(posController.transform);
                    if (distance <= nearTreshold && !isTriggered)
                    {
                        triggeredMannequin.Add(posController.transform);
                    }
                    else if ((distance >= farTreshold && isTriggered))
                    {
                        triggeredMannequin.Remove(posController.transform);
                    }

                    if (isTriggered)
                    {
                        if (levelStatus <= 1 && _api.progressData.completedEvidenceList.Contains(Helpers.GetDetectiveType(_api.mapgen.CurMapTheme)))
                        {
                            levelStatus = 2;
                        }
                        else if (levelStatus == 0)
                        {
                            levelStatus = 1;
                        }
                    }
                }
            }

            // The same test for shown enemy mannequins, keyed by their motion transform. The
            // ToList copy keeps the loop valid if the list changes during it.
            foreach (MonsterAIController manController in activeEnemyMannequins.ToList())
            {
                if (manController.isInactive)
                {
                    continue;
                }
                if (manController.hasNegativeEffect)
                {
                    float distance = Vector3.Distance(manController.motionController.transform.position, pCon.transform.position);
                    bool isTriggered = triggeredMannequin.Contains(manController.motionController.transform);
                    if (distance <= nearTreshold && !isTriggered)
                    {
                        triggeredMannequin.Add(manController.motionController.transform);
                    }
                    else if ((distance >= farTreshold && isTriggered))
                    {
                        triggeredMannequin.Remove(manController.motionController.transform);
                    }

                    if (isTriggered)
                    {
                        if (levelStatus <= 1 && _api.progressData.completedEvidenceList.Contains(Helpers.GetDetectiveType(_api.mapgen.CurMapTheme)))
                        {
                            levelStatus = 2;
                        }
                        else if (levelStatus == 0)
                        {
                            levelStatus = 1;
                        }
                    }
                }
            }
            return levelStatus;
        }
        /// <summary>
        /// Mannequin transforms counted as triggered by DoMannequinUpdate. It persists between
        /// calls and is cleared on unload.
        /// </summary>
        private HashSet<Transform> triggeredMannequin = new HashSet<Transform>();

        public void DisableManni()
        {
            // While set, Update builds its candidate lists but activates no enemy mannequin and
            // leaves the activation timer unchanged.
            manniDisable = true;
        }
        public void EnableManni()
        {
            manniDisable = false;
        }

        void Update()
        {
            // Nothing runs before the level starts, after it is exited, or when the map settings
            // override generation.
            if (!_api.levelStarted || _api.exitedLevel) return;

            if (_api.mapgen.Settings.isOverridingMapgen)
            {
                return;
            }

            // While globally paused, every timestamp moves forward with the frame time so paused
            // time does not count toward any interval.
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                lastUpdateCheckTime += Time.deltaTime;
                mannequinActiveLastActivationTime += Time.deltaTime;
                mannequinPoserLastActivationTime += Time.deltaTime;
                lastScareExecutationTime += Time.deltaTime;
                return;
            }
            // Safe rooms and sight swap suspend the schedule entirely, though unlike pausing the
            // clocks keep running.
            if (_api.ambientMusic.isInSafeRoom || _api.localPlayer.swapped)
            {
                return;
            }
            // The schedule below runs at most once every 5 seconds.
            if (Time.time - lastUpdateCheckTime < 5f)
            {
                return;
            }
            lastUpdateCheckTime = Time.time;
            Vector3 localPlayerPos = _api.localPlayerEntity.transform.position;

            // final level fire monster instance goes here.
            if (_api.gameManager.IsSinglePlayer && _api.mapgen.isFinalLevel && finalBossFireUnusedInstances.Count > 0)
            {
                FinalBossFireController target = finalBossFireUnusedInstances[0];

                var nodes = _api.mapgen.MapNodesInRange(_api.mapgen.GetMapNode(localPlayerPos), 51f, 300f, n => { return n.type == NodeType.Hall && !fireHallBlacklist.Contains(n); }).ToList();
                MapNode rndNode = nodes.Count > 0 ? nodes[Random.Range(0, nodes.Count)] : _api.mapgen.GetRandomHallNode();
                target.transform.position = rndNode != null ? _api.mapgen.MapSpaceToWorldSpace(rndNode) : _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetRandomHallNode());
                finalBossFireUsedInstances.Add(target);
                finalBossFireUnusedInstances.Remove(target);
                target.RiseSmoke();
            }

            // A scheduled scare needs single player outside Adventure, the wait elapsed, no sight
            // swap, no chase and no safe room. The next wait comes from the settings override or
            // from monsterScareWaitDuration.
            if (_api.gameManager.IsSinglePlayer && _api.progressData.playthroughType != PlaythroughType.Adventure
                    && Time.time - lastScareExecutationTime > curScareWaitDuration && !_api.localPlayer.swapped && !inChaseSequence && !_api.ambientMusic.isInSafeRoom)
            {
                focus.DoScare();
                lastScareExecutationTime = Time.time;
                if (_api.mapgen.Settings.overrideMonsterScareWaitDuration)
                {
                    curScareWaitDuration = _api.mapgen.Settings.monsterScareWaitDuration;
                }
                else
                {
                    curScareWaitDuration = monsterScareWaitDuration;
                }
            }

            // Brings back one hidden poser when the delay has passed and the budget allows.
            // Candidates are non-treasure posers whose canHide is false, farther than 10 map
            // blocks, and outside the camera's field of view measured 16 units above them. Success
            // ends this tick before any enemy activation.
            if (Time.time - mannequinPoserLastActivationTime > mannequinDelayedShowDuration && !_api.localPlayer.swapped && curAvailablePoserCount < maxAvailablePoserCount)
            {
                List<MannequinPoserController> targets = mannequinSpawnTargets.Where(mann => { return mann != null && !mann.inTreasureRoom && !mann.canHide
                                                                                                && Vector3.Distance(_api.localPlayerEntity.transform.position, mann.transform.position) > _api.mapgen.MapBlockUnit * 10f
                                                                                                && !Helpers.WithinFOV(_api.localPlayer.playerCam, mann.transform.position + Vector3.up * 16f, 1f); }).ToList();

                if (targets.Count > 0)
                {
                    MannequinPoserController manPos = targets[Random.Range(0, targets.Count)];
                    manPos.AssignRandomType();
                    manPos.Show(.25f);

                    curAvailablePoserCount++;
                    mannequinPoserLastActivationTime = Time.time;
                    return;
                }
            }

            // Enemy activation waits mannequinActivationWaitDuration, plus the multiplayer
            // modifier outside single player.
            float curMannActivationWaitDuration = _api.gameManager.IsSinglePlayer ? mannequinActivationWaitDuration : mannequinActivationWaitDuration + mannequinMultiplayerActivationModifier;
            if (Time.time - mannequinActiveLastActivationTime > curMannActivationWaitDuration)
            {
                MapNode pNode = _api.mapgen.GetMapNode(localPlayerPos);
                if (pNode == null)
                {
                    return;
                }
                HashSet<MapNodeModelController> visibleNodes = pNode.visibleNodes;

                List<MannequinPoserController> availableSpawnPoints = new List<MannequinPoserController>();
                foreach (var item in visibleNodes)
                {
                    availableSpawnPoints.AddRange(mannequinPosersInNode[item]);
                }

                // Visible-node posers are sorted nearest first, then filtered to active ones more
                // than 25.6 units away whose canHide is true and which are outside the camera
                // viewport.
                availableSpawnPoints.Sort((man1, man2) =>
                {
                    return Vector3.Distance(localPlayerPos, man1.transform.position).CompareTo(Vector3.Distance(localPlayerPos, man2.transform.position));
                });

                List<MannequinPoserController> targets = availableSpawnPoints.Where(man =>
                {
                    return man.gameObject.activeSelf && Vector3.Distance(_api.localPlayerEntity.transform.position, man.transform.position) > 25.6f
                                && man.canHide && !Helpers.IsInViewportOf(man.bodyCollider, _api.localPlayer.playerCam);
                }).ToList();


                // Idle enemy mannequins are those in the pool but not active. The activation timer
                // resets whenever idle ones exist, even if no target is found this time.
                List<MonsterAIController> availableSpawners = allEnemyMannequins.Except(activeEnemyMannequins).ToList();
                if (manniDisable)
                {
                    return;
                }
                if (availableSpawners.Count > 0)
                {
                    mannequinActiveLastActivationTime = Time.time;
                }
                else
                {
                    return;
                }
                // Each idle unit takes the nearest remaining target. The unit is shown, performs
                // its scare at that poser, and is marked active, and each activation lowers the
                // poser budget by one.
                foreach (MonsterAIController availSpawner in availableSpawners)
                {
                    if (targets.Count == 0) break;

                    availSpawner.ShowUnit();
                    availSpawner.DoMannequinScare(targets[0]);
                    curAvailablePoserCount--;

                    activeEnemyMannequins.Add(availSpawner);
                    targets.RemoveAt(0);
                }
            }
        }

        public void ResetEnemyMannequin(MonsterAIController target)
        {
            // Returns a unit to the idle pool and hides it, which makes it eligible for the next
            // activation.
            activeEnemyMannequins.Remove(target);
            target.HideUnit(.25f);
        }

        public void ResetStaticMannequins()
        {
            Debug.Log("Reseting Mannequin types and hasNegativeEffect state");
            // Rerolls every poser's type and negative state. The ToList snapshot keeps the loop
            // valid if the list changes.
            foreach (MannequinPoserController poser in mannequinSpawnTargets.ToList())
            {
                poser.AssignRandomType();
            }
        }

        public float GetMannequinDamageAmount(MannequinType type)
        {
            float modifier = 0;

            // Single-flash types take full damage. The multi-flash types take 1/_maxFlashToDestroy
            // + 0.05, about 0.383 with the default of 3. Any other type takes 0.
            switch (type)
            {
                case (MannequinType.FlashOnce):
                case (MannequinType.FlashOnceMoveFaster):
                case (MannequinType.FlashOnceMustDestroy):
                case (MannequinType.Hell):
                    modifier = 1f;
                    break;
                case (MannequinType.FlashMult):
                case (MannequinType.FlashMultMustDestroy):
                case (MannequinType.FlashMultHaveHeal):
                    modifier = 1f / _maxFlashToDestroy + .05f;
                    break;
            }

            return modifier;
        }
        public int FlashMannequins(PlayerController.PlayerController player)
        {
            // Returns no experience while paused or sight-swapped, before the level starts, or
            // after it is exited.
            if (_api.localPlayer.paused)
            {
                return 0;
            }
            if (_api.localPlayer.swapped)
            {
                return 0;
            }
            if (!_api.levelStarted)
            {
                return 0;
            }
            if (_api.exitedLevel)
            {
                return 0;
            }

            Camera sourceCam = player.mainCamera;
            MapNode curNode = _api.mapgen.GetMapNode(sourceCam.transform.position);

            if (curNode == null) return 0;

            HashSet<MapNodeModelController> visibleNodes = curNode.visibleNodes;

            // Static mannequins in visible nodes that are active, inside the camera viewport and
            // visible from it are hidden.
            foreach (MapNodeModelController pair in visibleNodes)
            {
                // handled disabled mannequins
                HashSet<MannequinStaticController> staticMannequins = staticMannequinsInNode[pair];
                foreach (MannequinStaticController targetMan in staticMannequins)
                {
                    if (targetMan.gameObject.activeSelf && Helpers.IsInViewportOf(targetMan.bodyCollider, sourceCam)
                        && Helpers.IsVisibleFrom(targetMan.bodyCollider, sourceCam))
                    {
                        targetMan.Hide(.25f);
                    }
                }
            }

            List<MannequinPoserController> curTargets = VisibleMannequinPositions(player);
            // Flashes posers that are active, inside the viewport and visible. Every type except
            // FlashOnce counts as removed and adds its experience. Each one lowers the poser
            // budget, even those whose canHide was false and took no flash.
            curTargets = curTargets.Where(poser => { return poser.gameObject.activeSelf && Helpers.IsInViewportOf(poser.bodyCollider, sourceCam) && Helpers.IsVisibleFrom(poser.bodyCollider, sourceCam); }).ToList();
            int removedCount = 0;
            int expToReceive = 0;
            bool hasNegativeEffect = false;

            foreach (MannequinPoserController target in curTargets)
            {
                if (target.canHide)
                {
                    target.ApplyFlash(GetMannequinDamageAmount(target.type));
                }
                if (target.type != MannequinType.FlashOnce)
                {
                    removedCount += 1;
                    expToReceive += GetMannequinExp(target.type);
                }
                if (target.hasNegativeEffect)
                {
                    hasNegativeEffect = true;
                }
                curAvailablePoserCount--;
            }

            // Destroying at least one mannequin during a Vesper scare by the focus monster
            // triggers that scare's event.
            if (removedCount > 0 && _api.gameManager.IsSinglePlayer && _api.swarmManager.focus && _api.swarmManager.focus.scareType == MonsterScareType.Vesper && _api.swarmManager.focus.DoingScare)
            {
                _api.swarmManager.focus.TriggerScareEvent(MonsterScareType.Vesper);
            }

            foreach (MonsterAIController target in activeEnemyMannequins)
            {
                // In the Hollywood theme, a negative enemy mannequin that faces the player within
                // 45 degrees cannot be flashed. It gives the camera a static effect instead.
                if (target.hasNegativeEffect && _api.mapgen.CurMapTheme == MapThemeType.Hollywood)
                {
                    Vector3 direction = _api.localPlayerEntity.transform.position - target.motionController.transform.position;
                    if (Vector3.Angle(direction, target.monsterCam.transform.forward) < 45)
                    {
                        player.mainCamera.GetComponent<ImageEffectsController>().TriggerStaticEffect();
                        continue;
                    }
                }
                if (Helpers.IsInViewportOf(target.colliderBounds, sourceCam) && Helpers.IsVisibleFrom(target.bodyCollider, sourceCam))
                {
                    target.ApplyFlash(GetMannequinDamageAmount(target.mannequinType));
                    if (target.mannequinType != MannequinType.FlashOnce)
                    {
                        removedCount += 1;
                        expToReceive += GetMannequinExp(target.mannequinType);
                    }
                    if (target.hasNegativeEffect)
                    {
                        hasNegativeEffect = true;
                        expToReceive += negativeMannequinExpMod;
                    }
                }
            }

            // Theme reactions: in Hoosegow a negative flash starts a soft chase when none is
            // running. In Hallway it strikes the player for a share of the eye hits, locally in
            // single player or on a client. In multiplayer it also sends a strike event to the
            // server, and the scare sound plays on every Hallway flash.
            if (_api.mapgen.CurMapTheme == MapThemeType.Hoosegow)
            {
                if (hasNegativeEffect && !inChaseSequence && !_api.localPlayer.swapped)
                {
                    PleaseStandby(true);
                    PlayMannequinTriggeredSfx();
                }
            }
            else if (_api.mapgen.CurMapTheme == MapThemeType.Hallway)
            {
                if (hasNegativeEffect && !_api.localPlayer.swapped)
                {
                    if (_api.gameManager.IsSinglePlayer || BoltNetwork.IsClient)
                    {
                        player.StruckByAmount(1f / _api.swarmManager.maxHitsToTheEye, Vector3.up, BoltNetwork.IsClient);
                    }
                    if (!_api.gameManager.IsSinglePlayer)
                    {
                        MannequinStrikeDamageEvent ev = MannequinStrikeDamageEvent.Create(GlobalTargets.OnlyServer);
                        ev.executer = player.entity;
                        ev.Send();
                    }
                }
                PlayMannequinTriggeredSfx();
            }

            // Every removed mannequin counts toward the statistic. Removing five or more with one
            // flash unlocks the achievement.
            _api.statsManager.AddToStat(StatisticType.mannequinsDestroyed, removedCount);
            if (removedCount >= 5)
            {
                _api.statsManager.UnlockAchievement(AchievementType.PERFECT_SHOT);
            }
            return expToReceive;
        }

        public void PerformFlameAttack()
        {
            StartCoroutine(_PerformFlameAttack());
        }
        private IEnumerator _PerformFlameAttack(int maxDepth = 10)
        {
            if (_api.mapgen.themeResources.groundFlamePrefab == null)
            {
                yield break;
            }
            // Spreads fire outward from the focus monster's map node across halls in depth order.
            // Each deeper ring waits 0.5 seconds, and the spread stops on reaching depth 10 or
            // running out of nodes or pooled fires. Depths 0 to 9 are lit, so it takes about 4.5
            // seconds.
            MapNode startNode = _api.mapgen.GetMapNode(focus.motionController.transform.position);

            SimplePriorityQueue<MapNode> openSet = new SimplePriorityQueue<MapNode>();
            HashSet<MapNode> closedSet = new HashSet<MapNode>();
            Dictionary<MapNode, int> depthForNode = new Dictionary<MapNode, int>();

            int curDepth = 0;
            depthForNode[startNode] = curDepth;
            openSet.Enqueue(startNode, depthForNode[startNode]);

            while (openSet.Count > 0)
            {
                MapNode curNode = openSet.Dequeue();
                closedSet.Add(curNode);
                int checkNodeDepth = depthForNode[curNode];

                if (checkNodeDepth >= maxDepth)
                {
                    openSet.Clear();
                    closedSet.Clear();
                    depthForNode.Clear();
                    yield break;
                }
                if (curDepth < checkNodeDepth)
                {
                    curDepth = checkNodeDepth;
                    yield return new WaitForSeconds(.5f);
                }

                // do fire stuff
                if (curNode.type == NodeType.Hall && curNode.model && !fireHallBlacklist.Contains(curNode) && finalBossFireUnusedInstances.Count > 0)
                {
                    FinalBossFireController target = finalBossFireUnusedInstances[0];
                    target.transform.position = _api.mapgen.MapSpaceToWorldSpace(curNode);
                    finalBossFireUsedInstances.Add(target);
                    finalBossFireUnusedInstances.Remove(target);
                    target.PerformAttack();
                }

                for (int i = 0; i < curNode.connected.Count; i++)
                {
                    MapNode nextNode = curNode.connected[i].to;

                    // Only hall neighbours that have not been processed are queued, each with its
                    // parent's depth plus one.
                    if (closedSet.Contains(nextNode) || nextNode.type != NodeType.Hall)
                    {
                        continue;
                    }

                    depthForNode[nextNode] = checkNodeDepth + 1;
                    openSet.Enqueue(nextNode, checkNodeDepth + 1);
                }
            }
        }

        public void RecoverUsedFlameNode(FinalBossFireController targetFlame)
        {
            if (targetFlame == null)
            {
                return;
            }
            // The object is renamed even when it is not in the used list. Only a used fire is
            // moved to the origin and returned to the unused pool.
            targetFlame.gameObject.name = "Ground Fire (Disabled)";
            if (!finalBossFireUsedInstances.Contains(targetFlame))
            {
                return;
            }
            targetFlame.transform.position = Vector3.zero;
            finalBossFireUsedInstances.Remove(targetFlame);
            finalBossFireUnusedInstances.Add(targetFlame);
        }
        public void ToggleKillMonster(bool canKillMonster, bool enableFlames = false)
        {
            // Enabling ends the chase, silences every monster's particles and audio, hides the
            // tapes, shows the knife and plays the taunt and dialogue before the special swap.
            // Disabling reverses the tapes, knife and swap, and restarts the flames only when
            // asked.
            _playerCanKillMonster = canKillMonster;
            if (canKillMonster)
            {
                isStandingBy = false;
                // override flame emitter
                foreach (var item in monsters.Values)
                {
                    ParticleSystem[] psIenu = item.characterAnimator.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem particle in psIenu)
                    {
                        particle.Stop();
                    }
                    AudioSource monAudio = item.characterAnimator.GetComponentInChildren<AudioSource>();
                    monAudio.Stop();
                }
                foreach (TapeRecordingController tape in _api.pickups.CurTapePickups)
                {
                    tape.Hide();
                }
                _api.UI.hudDisplay.ShowKnife(true);

                MonsterScareType killer = focus.scareType;
                string audioId = "ATFB_Marie";
                // For the first six kills, the voice comes from the vanquished list counted back
                // from its second-to-last entry, clamped at 0. Example: 7 vanquished with 0 kills
                // gives index 5; with 3 kills it gives index 2. The vanquished list must not be
                // empty.
                if (numKilled < 6)
                {
                    int tapeIdx = _api.progressData.vanquishedCharacters.Count - 2 - numKilled;
                    if (tapeIdx < 0)
                    {
                        tapeIdx = 0;
                    }
                    KillableCharType tapeChar = _api.progressData.vanquishedCharacters[tapeIdx];
                    killer = KillableScareType(tapeChar);
                    foreach (var item in tapePickupDialogues)
                    {
                        if (tapeChar == item.type)
                        {
                            audioId = item.audioId;
                        }
                    }
                }
                PlayRandomTaunt(focus, MonsterTauntType.Chase, killer);
                _api.subtitles.PlayWithAudioEffect(audioId);
                SpecialSwapOn();
            }
            else
            {
                if (enableFlames)
                {
                    foreach (var item in monsters.Values)
                    {
                        ParticleSystem[] psIenu = item.characterAnimator.GetComponentsInChildren<ParticleSystem>();
                        foreach (ParticleSystem particle in psIenu)
                        {
                            particle.Play();
                        }
                        AudioSource monAudio = item.characterAnimator.GetComponentInChildren<AudioSource>();
                        monAudio.Play();

                    }
                }
                foreach (TapeRecordingController tape in _api.pickups.CurTapePickups)
                {
                    tape.Show();
                }
                _api.UI.hudDisplay.ShowKnife(false);
                SpecialSwapOff();

            }
        }

        public void ExecuteKnifeBlood(Vector3 position, Quaternion rotation)
        {
            if (!bloodPrefab)
            {
                return;
            }
            StartCoroutine(KnifeBloodAnimations(position, rotation));
        }

        private IEnumerator KnifeBloodAnimations(Vector3 position, Quaternion rotation)
        {
            Debug.Log("Spawning Blood Instance");
            GameObject bloodInstance = Instantiate(bloodPrefab, position, rotation);
            bloodInstance.SetActive(true);

            yield return new WaitForSeconds(1.0f);
            Destroy(bloodInstance);
        }

        public void ExecutePlayerKillMonster(BoltEntity player, MonsterAIController targetMonster)
        {
            // Emily kills skip the kill-mode and overlap checks. Other kills need kill mode
            // enabled and no kill already in progress.
            if (targetMonster && targetMonster.profile == AIProfile.Emily)
            {
                StartCoroutine(_PlayerKillEmily(player, targetMonster));
            }
            else
            {
                if (!_playerCanKillMonster || _isInPlayerKilling) return;

                _isInPlayerKilling = true;
                StartCoroutine(_PlayerKillMonster(player, targetMonster));
            }
        }
        private IEnumerator _PlayerKillEmily(BoltEntity player, MonsterAIController targetMonster)
        {
            // Flashes, plays the death animation, hides Emily and grants 100 experience. It then
            // points indicators at tapes on the final level or at recordings elsewhere for 5
            // seconds of unpaused time.
            lensDamage.Flash(Color.white, 1f);
            targetMonster.DoKilledAnimation(player.transform);
            targetMonster.HideUnit(.5f);

            _api.statsManager.AddToExp(100);

            List<Transform> indicatedRecs = new List<Transform>();
            if (_api.mapgen.isFinalLevel)
            {
                List<TapeRecordingController> tapes = _api.pickups.CurTapePickups;
                foreach (var tape in tapes)
                {
                    Renderer recRenderer = tape.recRenderer;
                    indicatedRecs.Add(tape.transform);
                }
            }
            else
            {
                List<RecordingController> recs = _api.pickups.CurRecordingPickups;
                foreach (var rec in recs)
                {
                    Renderer recRenderer = rec.recRenderer;
                    indicatedRecs.Add(rec.transform);
                }
            }

            foreach (Transform rec in indicatedRecs)
            {
                 _api.UI.hudDisplay.InterestIndicatorAdd(rec, InterestIndicatorType.Recording);
            }
            _api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.Recording);

            float startTime = Time.time;
            while (Time.time - startTime <5f)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
            _api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.Recording);

            // Pickups collected during those 5 seconds are already destroyed, so their indicators
            // are skipped.
            foreach (Transform rec in indicatedRecs)
            {
                if (!rec)
                {
                    continue;
                }
                _api.UI.hudDisplay.InterestIndicatorRemove(rec.transform);
            }
        }
        private IEnumerator _PlayerKillMonster(BoltEntity killer, MonsterAIController targetMonster)
        {
            PlayerController.PlayerController killerController = killer.GetComponent<PlayerController.PlayerController>();
            // Marks the killer as killing through networked state for the whole sequence, which
            // mannequinsCanAttack reads.
            killerController.state.isKilling = true;
            killerController.DoKillAnimation(targetMonster.GetComponentInChildren<Animator>(), true);

            targetMonster.DoKilledAnimation(killerController.transform);
            // Speeds are interpolated by kill count out of 7. The first kill uses 1.05 and 2;
            // after three kills they are about 0.943 and 1.657.
            targetMonster.motionController.ApplySpeedModifier(Mathf.Lerp(1.05f, .8f, numKilled / 7f), Mathf.Lerp(2f, 1.2f, numKilled / 7f));
            yield return new WaitForSeconds(.8f);

            if (killMonsterClip)
            {
                standBySource.PlayOneShot(killMonsterClip);
            }

            DuplicateAnimatorState dupper = null;
            // The first seven kills spawn a mirror corpse of the character being killed, taken
            // from the vanquished list for the first six. The seventh uses the first playable
            // character's model.
            if (numKilled < 7)
            {
                MonsterScareType playerScareType = MonsterScareType.FinalBoss;
                if (numKilled < 6)
                {
                    int tapeIdx = _api.progressData.vanquishedCharacters.Count - 2 - numKilled;
                    if (tapeIdx < 0)
                    {
                        tapeIdx = 0;
                    }
                    KillableCharType tapeChar = _api.progressData.vanquishedCharacters[tapeIdx];
                    playerScareType = KillableScareType(tapeChar);
                }
                PlayRandomTaunt(focus, MonsterTauntType.KilledByPlayer, playerScareType);

                GameObject prefab = _api.swarmManager.GetMonsterPrefab(playerScareType);
                if (playerScareType == MonsterScareType.FinalBoss)
                {
                    prefab = _api.upgradeData.playableCharacters[0].modelPrefab;
                }
                if (prefab == null)
                {
                    Debug.LogWarning("Missing monster mirror prefab for :" + playerScareType.ToString());
                }

                GameObject mirror = Instantiate(prefab, targetMonster.motionController.transform.position, targetMonster.motionController.transform.rotation);
                dupper = mirror.GetComponent<DuplicateAnimatorState>();
                if (dupper == null)
                {
                    dupper = mirror.AddComponent<DuplicateAnimatorState>();
                }

                // fix layer of child objects
                var childObjects = dupper.GetComponentsInChildren<Collider>();
                foreach (Collider col in childObjects)
                {
                    if (col.gameObject.layer == LayerMask.NameToLayer("Player"))
                    {
                        col.gameObject.layer = LayerMask.NameToLayer("Monster");
                    }
                }
                var childRenderers = dupper.GetComponentsInChildren<Renderer>();
                foreach (Renderer ren in childRenderers)
                {
                    if (ren.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly"))
                    {
                        ren.gameObject.layer = LayerMask.NameToLayer("Monster");
                    }
                    else if (ren.gameObject.layer == LayerMask.NameToLayer("Player"))
                    {
                        ren.gameObject.layer = LayerMask.NameToLayer("Monster");
                    }
                }
                yield return new WaitForEndOfFrame();
                // After one frame, the death animation variant follows the killer's bearing:
                // variant 1 when the killer is more than 90 degrees off the mirror's forward
                // direction, otherwise variant 2.
                Vector3 usDirection = killerController.transform.position - dupper.transform.position;
                float usAngle = Vector3.Angle(usDirection, dupper.transform.forward);
                if (usAngle > 90f)
                {
                    if (dupper != null) dupper.Trigger("DeathAnimation", 1);
                }
                else
                {
                    if (dupper != null) dupper.Trigger("DeathAnimation", 2);
                }

                dupper.dupplicatedAnimator.speed = .75f;
                dupper.Show();
            }

            DuplicateAnimatorState origSkin = targetMonster.GetComponentInChildren<DuplicateAnimatorState>(true);
            targetMonster.HideUnit(0.1f);
            _api.swarmManager.lensDamage.Flash(.1f, 1f, 1f, 1f);

            // Hides the real monster, flashes white and plays the tape line for this kill number,
            // then leaves kill mode, which reverses the special swap.
            string curTapeID = _api.pickups.GetTapeID(numKilled);
            _api.subtitles.PlayWithAudioEffect(curTapeID);

            _playerCanKillMonster = false;
            ToggleKillMonster(false);

            yield return new WaitForSeconds(2);

            // teleport after ordeal
            Vector3 pos = _api.localPlayerEntity.transform.position;
            MapNode rndNode = null;
            // After two seconds the monster is moved 12 to 30 blocks from the player. If that
            // fails it is placed anywhere beyond the near radius, then anywhere at all.
            rndNode = _api.mapgen.GetRandomHallNode(pos, _api.mapgen.MapBlockUnit * minRespawnBlockRange, _api.mapgen.MapBlockUnit * maxRespawnBlockRange);
            if (rndNode == null)
            {
                rndNode = _api.mapgen.GetRandomHallNode(pos, _api.mapgen.MapBlockUnit * minRespawnBlockRange, Mathf.Infinity);
            }
            if (rndNode == null)
            {
                rndNode = _api.mapgen.GetRandomHallNode();
            }
            targetMonster.ShowUnit();
            targetMonster.TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));

            yield return new WaitForEndOfFrame();

            if (origSkin != null)
            {
                origSkin.Show(.25f);
            }
            // Clears the kill guards and counts the kill. The first kill plays an extra line.
            _isInPlayerKilling = false;
            killerController.state.isKilling = false;
            numKilled++;

            if (numKilled == 1)
            {
                _api.subtitles.PlayTargetAudio("EM_whatareyoudoing");
            }
            // The seventh kill ends the game. It unlocks the achievement, forces the player to
            // look at the mirror's head, fires the level-exit event and switches to the transition
            // state. It then waits for subtitles before the bright fade, final lines and win, and
            // finally destroys the mirror.
            if (numKilled >= 7)
            {
                _api.statsManager.UnlockAchievement(AchievementType.SEVEN_REASONS_WHY);

                PlayerController.PlayerController player = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
                player.ForceLookAt(dupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.Head));
                _api.LevelExitEvent.Invoke();

                _api.UI.hudDisplay.FinishObjective();
                _api.gameState = GameState.Transition;

                _api.ambientMusic.StopAllLoops(1f);

                yield return new WaitForSeconds(5f);

                _api.UI.hudDisplay.HideAllGUISection();

                if (dupper != null) dupper.Hide(2f);

                while (!_api.subtitles.IsDonePlayingAudio)
                {
                    yield return new WaitForEndOfFrame();
                }

                _api.swarmManager.lensDamage.EndingBright(4f);

                if (finalEndingClip)
                {
                    standBySource.PlayOneShot(finalEndingClip);
                }
                yield return new WaitForSeconds(2f);

                _api.subtitles.PlayTargetAudio("ROSE_Afteralltheseyears");

                yield return new WaitForSeconds(4f);
                _api.progressData.burnedEndMovie = true;
                _api.gameManager.OnWinLevel();
                yield return new WaitForSeconds(2);
                if (dupper) Destroy(dupper.gameObject);

                yield break;
            }

            // Other kills fade the mirror out after 4 seconds. After 4 more, outside Adventure,
            // they relight every monster's flames and audio and then destroy the mirror.
            yield return new WaitForSeconds(4);
            if (dupper != null) dupper.Hide(2f);
            yield return new WaitForSeconds(4);

            if (_api.progressData.playthroughType != PlaythroughType.Adventure)
            {
                foreach (var item in monsters.Values)
                {
                    ParticleSystem[] psIenu = item.characterAnimator.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem particle in psIenu)
                    {
                        particle.Play();
                    }
                    AudioSource monAudio = item.characterAnimator.GetComponentInChildren<AudioSource>();
                    if (monAudio) monAudio.Play();
                }
            }

            Destroy(dupper.gameObject);
        }
    }
}

/*
 * Per-level generation settings: the theme and seed, story overrides (cutscenes, static scene,
 * phone call, projection, radio ids), monster timing, map size and shape, spacing and percentages
 * for placed objects, and one spawn manager per pickup kind. Computed properties turn the raw
 * fields into answers. They report which overrides are active, add up the room count, draw a
 * randomized scare wait and decide whether the archway-to-trap value applies. DeepClone produces a
 * copy that shares none of its serialized fields or nested serializable objects with the source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dollhouse.Mapgen {

    #region MapgenSettings
    [System.Serializable]
    public class MapgenSettings {

        [Header("Level Specific Settings")]

        // General Map Type
        public MapThemeType type;
        public bool isChapterStart = true;

        // Used for tutorial level generation
        public int seed;
        public bool isTutorial;

        public List<string> cutScene = new List<string>();
        public string staticLevelScene;

        public List<string> phoneCallOverride = new List<string>();
        public string projectionOverrideClip  = string.Empty;
        public List<string> projetionOverrideDialogues = new List<string>();
        public string tapeRecordingOverride  = string.Empty;

        [Range(0f, 30f)]
        public float levelLoadedRadioDuration;
        [Space(5f)]
        public string levelLoadedRadioId = string.Empty;
        public string intoLevelRadioId = string.Empty;
        public string exitLevelRadioId = string.Empty;

        public bool doNotLoadCharacter;

        /// <summary>
        /// True whenever the static scene name is anything other than the empty string.
        /// </summary>
        public bool isOverridingMapgen {
            get {
                return this.staticLevelScene != string.Empty;
            }
        }

        public bool useCountDown {
            get {
                // Reads the global game manager on each access, so DollhouseAPI.Instance must
                // already exist. Single-player games get no countdown.
                return !DollhouseAPI.Instance.gameManager.IsSinglePlayer;
            }
        }

        /// <summary>
        /// These flags are true when their list has at least one entry or their string is
        /// non-empty; they check nothing else.
        /// </summary>
        public bool hasCutScene {
            get {
                return this.cutScene.Count > 0;
            }
        }

        public bool isOverridingPhoneCall {
            get {
                return this.phoneCallOverride.Count > 0;
            }
        }

        public bool useProjectionOverride {
            get {
                return this.projectionOverrideClip != string.Empty;
            }
        }

        /// <summary>
        /// The next two fields are private but serialized; they are read only through
        /// monsterScareWaitDuration as a center and a half-width.
        /// </summary>
        [SerializeField]
        [Range(30f, 240f)]
        private float scareExecutionWaitDurationBase = 60f;
        [SerializeField]
        [Range(10f, 30f)]
        private float scareExecutionWaitDurationFudge = 20f;
        [Header("Monster Specific Options")]
        public bool overrideMonsterScareWaitDuration;

        /// <summary>
        /// Exposed read-only through monsterChaseDurationMax.
        /// </summary>
        [SerializeField]
        [Range(5f, 40f)]
        private float _monsterChaseDurationMax = 10f;
        public bool overrideMonsterChaseDurationMax;

        // MonsterSettings
        public float monsterScareWaitDuration 
            {
            get {
                // Uniform between base minus fudge and base plus fudge. The defaults of 60 and 20
                // give 40 to 80 seconds, and the lowest possible setting (30 and 30) gives 0 to
                // 60. A new value is drawn on every read.
                return UnityEngine.Random.Range(
                    this.scareExecutionWaitDurationBase - this.scareExecutionWaitDurationFudge,
                    this.scareExecutionWaitDurationBase + this.scareExecutionWaitDurationFudge);
            }
        }
        public float monsterChaseDurationMax { get { return this._monsterChaseDurationMax; } }

        [Header("Map Size and Shape Options")]

        [Range(4,70)]
        [FormerlySerializedAs("roomCount")]
        public int normalRoomCount = 20;

        [Range(0,3)]
        public int puzzleRoomCount = 1;

        [Range(0,3)]
        public int treasureRoomCount = 1;

        /// <summary>
        /// Adds all three room kinds. The defaults 20 + 1 + 1 give 22.
        /// </summary>
        public int totalRoomCount { get { return this.normalRoomCount + this.puzzleRoomCount + this.treasureRoomCount; } }

        [Range(0f, 1f)]
        public float mapShapeSkew = 0.8f;

        public float mapBlockUnit = 2.5f;

        // how space out the paths between the non-room positions are.
        public float compactness = 2.4f;

        // how space out the whole set of rooms and paths are. This represents the side with a single room
        // occupying a entire row does not
        [Range(0f, 1f)]
        public float roomSpacing = 0.1f;

        [Range(0f, 1f)]
        public float pruneRate = 0.1f;

        public float branchCost = 2.7f;

        [Header("Object Spacing Options")]

        //Lighting
        [Range(1, 15)]
        public int lightSpacing = 2;
        /// <summary>
        /// Percent of total lights in the map to be lit
        /// </summary>
        [Range(0f, 1f)]
        public float litRoomPercentage = 1f;

        //For furniture in rooms
        [Range(1, 10)]
        public int furnitureSpacing = 3;

        //For hallway blocks with multiple doors
        [Range(1, 10)]
        public int doorSpacing = 3;

        [Range(0f, 1f)]
        public float percentageLockedDoors = 0.3f;

        [Range(5, 10)]
        public int mannequinSpacing = 5;

        [Range(0, 5)]
        public int mannequinSpacingFudgeValue = 2;

        [Range(0f, 1f)]
        public float mannequinUsedPercentage = 1f;

        [Range(0f, 1f)]
        public float debrisPlacementChance = 0.5f;

        /// <summary>
        /// A negative value means no override. The range allows -1 to 1 so that the inspector can
        /// select that case.
        /// </summary>
        [SerializeField]
        [Range(-1f, 1f)]
        private float _archwayToTrapPercentage = 0.3f;

        /// <summary>
        /// Values at or below 0.0001 count as no debris, so tiny float leftovers do not turn debris
        /// on.
        /// </summary>
        public bool hasDebris { get { return this.debrisPlacementChance > 0.0001; } }

        /// <summary>
        /// Zero counts as an override (&gt;= 0), so 0 asks for no archway traps, while -1 leaves
        /// the value unused. For example, 0.3 gives true here and 0.3 from archwayToTrapPercentage.
        /// </summary>
        public bool overrideArchwayToTrapPercentage { get { return this._archwayToTrapPercentage >= 0f; } }
        public float archwayToTrapPercentage { get { return this._archwayToTrapPercentage; } }


        /// <summary>
        /// If a pickup target is used for pickup spots, how often does it contain
        /// another pickup target inside.
        /// </summary>
        [Range(0f, 1f)]
        public float nestedTargetToPickupSpotChance = 0.1f;

        [Range(0, 12)]
        public int illusionWallCount = 3;

        // Allow Sections
        public List<IllusionWallType> allowedWallTypes = new List<IllusionWallType>();
        public List<TrapType> allowedTrapTypes = new List<TrapType>();
        public List<Dollhouse.AI.MannequinType> allowedMannequins = new List<Dollhouse.AI.MannequinType>();
        public List<StageScareType> allowedAmbientScares = new List<StageScareType>();

        #region InteractiveObject Spawn Controls

        [Header("Object Specific Settings")]

        public RecordingsManager recordingsControl;
        public ChalksManager chalksControl;
        public EssencesManager essencesControl;
        public InteractiveManager lensesControl;
        public InteractiveManager healthControl;
        public KeysManager keys;
        public CluesManager clueSettings;
        public ExpPickupManager expControl;

        #endregion
        // insert everything above this line

        public MapgenSettings()
        {
        }

        public MapgenSettings DeepClone()
        {
            // The copy is a round trip through JsonUtility, which creates new instances of the
            // nested serializable manager objects and lists. Only fields Unity serializes survive
            // the round trip; any other field in the clone gets its initializer value.
            string json = JsonUtility.ToJson(this);
            return JsonUtility.FromJson<MapgenSettings>(json);
        }
    }
    #endregion

}

/*
 * Saves and loads the player's progress as a SaveWrapper serialized with BinaryFormatter, and
 * defines the serializable progress classes that go into it. Saving writes the bytes to a local
 * file under Application.persistentDataPath and, when Steam Cloud is enabled and the data fits the
 * reported quota, also to Steam remote storage. Loading reads the local file, replaces its bytes
 * with the cloud copy when one is available and non-empty, then deserializes through
 * ProgressDeserializationBinder. That binder rejects types outside an allow-list. Fields missing
 * from older saves are filled with defaults, and any failure returns an empty SaveWrapper with the
 * corrupted flag set.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// Resolves each type name read from save data during deserialization and throws for any type
    /// that IsPermittedType does not accept.
    /// </summary>
    public sealed class ProgressDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
            {
                // The type is looked up in the executing assembly first, so a save whose recorded
                // assembly name no longer matches still binds. The recorded assembly name is only
                // tried when that lookup fails.
                string executingAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, executingAssemblyName));
                if (type == null)
                {
                    type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                }

                // A SerializationException thrown here reaches the first catch in
                // DeserializeBytesToSaveData, so a save with an unknown or rejected type loads as
                // corrupt.
                if (type == null || !IsPermittedType(type))
                {
                    throw new SerializationException("Unexpected type in save data: " + typeName);
                }

                return type;
            }

            // Returning null when either name is empty leaves type resolution to the formatter's
            // default lookup.
            return null;
        }

        /// <summary>
        /// Accepts a type only if it passes the checks below. Arrays are judged by their element
        /// type, and a closed generic needs every argument and its open definition to pass. For
        /// example, List&lt;bool[]&gt; passes because bool is primitive and List&lt;&gt; is in
        /// System.Collections.Generic. Dictionary&lt;MapThemeType, int&gt; passes because both
        /// arguments pass and Dictionary&lt;&gt; is in that namespace.
        /// </summary>
        private static bool IsPermittedType(Type type)
        {
            if (type.IsArray)
            {
                return IsPermittedType(type.GetElementType());
            }

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsPermittedType(argument))
                    {
                        return false;
                    }
                }
                return IsPermittedType(type.GetGenericTypeDefinition());
            }

            // Anything declared in the game's own assembly is allowed. Outside it, only
            // primitives, enums, the listed value types, the open Nullable<> and types in the
            // System.Collections.Generic namespace are allowed.
            return type.Assembly == System.Reflection.Assembly.GetExecutingAssembly()
                || type.IsPrimitive || type.IsEnum
                || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Nullable<>)
                || type.Namespace == "System.Collections.Generic";
        }
    }

    public class ProgressDataManager
    {
        private static string SaveFileName { get { return "Save.dat"; } }

        public static void SavePlayerProgressData(SaveWrapper data)
        {
            // The whole wrapper is serialized into memory first, so the same byte array can go to
            // both the local file and Steam Cloud.
            var binaryFormatter = new BinaryFormatter();
            var memoryStream = new MemoryStream();
            binaryFormatter.Serialize(memoryStream, data);
            byte[] bytes = memoryStream.ToArray();

            // File.Create replaces any existing save, and the finally block closes the stream even
            // if the write throws.
            var fileStream = File.Create(Application.persistentDataPath + "/" + SaveFileName);
            try
            {
                fileStream.Write(bytes, 0, bytes.Length);
            }
            catch (FileNotFoundException serEx)
            {
                Debug.Log("Failed to deserialize. Reason:" + serEx.Message);
                throw;
            }
            finally
            {
                fileStream.Close();
            }

            // The cloud copy is written only when cloud storage is enabled for both the account
            // and the app. Any exception from Steam is logged and swallowed, so a cloud failure
            // never undoes the local save.
            if (Steamworks.SteamRemoteStorage.IsCloudEnabledForAccount() && Steamworks.SteamRemoteStorage.IsCloudEnabledForApp())
            {
                try
                {
                    ulong freeBytes = 0;
                    ulong totalBytes = 0;
                    Steamworks.SteamRemoteStorage.GetQuota(out totalBytes, out freeBytes);
                    // The size is compared against the total quota reported by GetQuota, and the
                    // value returned in freeBytes is not checked.
                    if ((ulong)bytes.Length <= totalBytes)
                    {
                        bool status = Steamworks.SteamRemoteStorage.FileWrite(SaveFileName, bytes, bytes.Length);
                        if (!status)
                        {
                            Debug.Log("Steam Cloud Save FileWrite failed");
                        }
                        else
                        {
                            Debug.Log("Steam Cloud Save properly - Current[" + bytes.Length + "], Max[" + totalBytes + "]");
                        }
                    }
                    else
                    {
                        Debug.Log("Steam Cloud quota exceeded - Current[" + bytes.Length + "], Max[" + totalBytes + "]");
                    }
                }
                catch
                {
                    Debug.Log("Exception: Steam Cloud Failed to save");
                }
            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need the corrupted flag.
        /// </summary>
        public static bool HasSave()
        {
            bool corrupt = false;
            return HasSave(out corrupt);
        }

        /// <summary>
        /// Reports a save if either the local file or a Steam Cloud file exists. The corrupted flag
        /// is always false here; only deserialization sets it.
        /// </summary>
        public static bool HasSave(out bool corrupted)
        {
            corrupted = false;
            bool steamDataFile = false;
            try
            {
                // Wrapped in an empty catch, so an exception from Steam counts as no cloud file
                // and the local check still decides.
                if (Steamworks.SteamRemoteStorage.FileExists(SaveFileName))
                {
                    steamDataFile = true;
                }
            }
            catch { }

            if (!File.Exists(Application.persistentDataPath + "/" + SaveFileName) && !steamDataFile)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes only the local file. A Steam Cloud copy, if present, still makes HasSave return
        /// true afterwards.
        /// </summary>
        public static void ClearSave()
        {
            if (File.Exists(Application.persistentDataPath + "/" + SaveFileName))
            {
                File.Delete(Application.persistentDataPath + "/" + SaveFileName);
            }
        }

        /// <summary>
        /// Returns a fresh SaveWrapper when HasSave finds nothing. Otherwise the result is produced
        /// by DeserializeBytesToSaveData, which also sets the corrupted flag.
        /// </summary>
        public static SaveWrapper LoadPlayerProgressData(out bool corrupted)
        {
            corrupted = false;
            if (!HasSave(out corrupted))
            {
                return new SaveWrapper();
            }

            //Load via local files
            byte[] bytes = new byte[0];
            // The local file is read first, so it is what gets used when the cloud read is
            // skipped, throws or returns no data.
            if (File.Exists(Application.persistentDataPath + "/" + SaveFileName))
            {
                bytes = File.ReadAllBytes(Application.persistentDataPath + "/" + SaveFileName);
            }

            //Load via Steam Cloud
            try
            {
                // FileExists alone is not enough: the cloud copy is read only when cloud storage
                // is enabled for both the account and the app.
                if (Steamworks.SteamRemoteStorage.IsCloudEnabledForAccount() && Steamworks.SteamRemoteStorage.IsCloudEnabledForApp() && Steamworks.SteamRemoteStorage.FileExists(SaveFileName))
                {
                    var fileData = new byte[Steamworks.SteamRemoteStorage.GetFileSize(SaveFileName)];
                    Steamworks.SteamRemoteStorage.FileRead(SaveFileName, fileData, fileData.Length);

                    // A zero-length cloud read keeps the local bytes. If neither source yields
                    // data, the empty array fails to deserialize and the save is reported as
                    // corrupt.
                    if (fileData != null && fileData.Length > 0)
                    {
                        bytes = fileData;
                    }
                }
            }
            catch { }

            return DeserializeBytesToSaveData(bytes, out corrupted);
        }

        /// <summary>
        /// Deserializes the bytes into a SaveWrapper and fills defaults for fields that are still
        /// null. Every exception in the try block, including a failed cast to SaveWrapper, sets
        /// corrupt to true and returns a new empty SaveWrapper.
        /// </summary>
        public static SaveWrapper DeserializeBytesToSaveData(byte[] bytes, out bool corrupt)
        {
            corrupt = false;
            SaveWrapper save;
            try
            {
                var saveDataDeserializer = new BinaryFormatter();
                // The binder limits which types the stream may instantiate; see IsPermittedType.
                saveDataDeserializer.Binder = new ProgressDeserializationBinder();
                using (var memoryStream = new MemoryStream(bytes))
                {
                    // BinaryFormatter does not run constructors or field initializers. Fields that
                    // are absent from an older save therefore come back null and are filled in
                    // below. A null result throws on the first field access below and is caught as
                    // corrupt.
                    save = (SaveWrapper)saveDataDeserializer.Deserialize(memoryStream);

                    //Check for nulls on new payloads

                    if (save.loadout == null)
                    {
                        save.loadout = new LoadoutManager();
                    }

                    if (save.movies == null)
                    {
                        save.movies = new System.Collections.Generic.List<MovieSaveData>();
                    }

                    if (save.stats == null)
                    {
                        save.stats = new StatsContainer();
                    }

                    if (save.emilyTapeCollected == null)
                    {
                        save.emilyTapeCollected = new System.Collections.Generic.List<Mapgen.MapThemeType>();
                    }

                    if (save.costumeSelected == null)
                    {
                        // Default costume selection is 14 slots, all set to index 0.
                        save.costumeSelected = new int[14];
                        for (int i = 0; i < save.costumeSelected.Length; i++)
                        {
                            save.costumeSelected[i] = 0;
                        }
                    }

                    if (save.vinylCollected == null)
                    {
                        // 25 vinyl slots are created, and only slot 0 starts collected.
                        save.vinylCollected = new bool[25];
                        save.vinylCollected[0] = true;
                        for (int i = 1; i < save.vinylCollected.Length; i++)
                        {
                            save.vinylCollected[i] = false;
                        }
                    }

                    if (save.photoCollected == null)
                    {
                        // Eight entries of five flags each are created, all false.
                        save.photoCollected = new System.Collections.Generic.List<bool[]>();
                        for (int i = 0; i < 8; i++)
                        {
                            save.photoCollected.Add(new bool[5]);
                            for (int j = 0; j < save.photoCollected[i].Length; j++)
                            {
                                save.photoCollected[i][j] = false;
                            }
                        }
                    }

                    
                    if (save.pickupsCollected == null)
                    {                        
                        // Nine pickup flags and, below, three station flags are created, all
                        // starting false.
                        save.pickupsCollected = new bool[9];                        
                        for (int i = 0; i < save.pickupsCollected.Length; i++)
                        {
                            save.pickupsCollected[i] = false;
                        }
                    }

                    if (save.stationsSighted == null)
                    {
                        save.stationsSighted = new bool[3];
                        for (int i = 0; i < save.stationsSighted.Length; i++)
                        {
                            save.stationsSighted[i] = false;
                        }
                    }
                }
            }
            catch (SerializationException serEx)
            {
                // The error is logged and an empty wrapper is returned with corrupt set, so the
                // caller can tell a failed load from a missing save.
                Debug.LogError("Failed to deserialize. Reason:" + serEx.Message);
                corrupt = true;
                //we'll just return nothing because others will handle the loading of the save file for us.
                return new SaveWrapper();
            }
            catch (Exception)
            {
                //we'll just return nothing because others will handle the loading of the save file for us.
                Debug.LogError("Failed to deserialize.  Reason: UNKNOWN");
                corrupt = true;
                return new SaveWrapper();
            }

            if (save == null)
            {
                save = new SaveWrapper();
            }

            return save;
        }
    }

    /// <summary>
    /// Serializable state of one playthrough. The Range and Space attributes only shape the Unity
    /// inspector; nothing in this class clamps the values in code.
    /// </summary>
    [Serializable]
    public class PlayerProgress
    {
        public PlaythroughType playthroughType;
        public int curLevel;
        public LevelProgresData curLevelProgress;
        public System.Collections.Generic.List<LevelProgresData> completedLevels = new System.Collections.Generic.List<LevelProgresData>();
        public System.Collections.Generic.List<Dollhouse.AI.MonsterScareType> enhancements;

        public float playTime;
        public int curCharacterID;

        public System.Collections.Generic.List<KillableCharType> vanquishedCharacters = new System.Collections.Generic.List<KillableCharType>() { KillableCharType.Rose };

        [Range(0, 32)]
        public int maxChalks = 10;
        [Range(0, 32)]
        public int maxKeys = 4;

        //Revive
        [Range(0, 32)]
        public int curBottles = 2;
        [Range(0, 32)]
        public int maxBottles = 3;

        //Battery
        [Range(0, 32)]
        public int curCharges = 1;
        [Range(0, 32)]
        public int maxCharges = 3;

        [Range(0, 1)]
        public float curChargeUsedPercentage = 1f;

        [Range(0, 31)]
        public int maxHealthpacks = 3;

        public PlayerUpgradeRefs equippedUpgrades;
        public PlayerUpgradeRefs unlockedUpgrades;
        public TutorialState tutorialState = new TutorialState();

        [Space(10)]
        [Range(0, 32)]
        public int curChalks;
        [Range(0, 32)]
        public int curKeys;
        [Range(0, 31)]
        public int curHealthpacks;

        [Space(10)]
        public int curOutfit;
        public bool burnedEndMovie;

        public bool storySelected;
        public int curStoryType;

        public MovieSaveData currentMovieSave;
        public System.Collections.Generic.List<DetectiveProgress> evidenceList;

        public System.Collections.Generic.Dictionary<Mapgen.MapThemeType, int> themeSeeds = new System.Collections.Generic.Dictionary<Dollhouse.Mapgen.MapThemeType, int>();

        public float countDownTimer = 793;
        public System.Collections.Generic.List<DetectionTypes> completedEvidenceList = new System.Collections.Generic.List<DetectionTypes>();

        public System.Collections.Generic.List<int> equippedDoodles = new System.Collections.Generic.List<int>();

        public bool isHardcore { get { return playthroughType == PlaythroughType.Hardcore; } }
        public bool isAdventure { get { return playthroughType == PlaythroughType.Adventure; } }

        /// <summary>
        /// Sums numKilled over every completed level and adds the current level's count.
        /// curLevelProgress must not be null, or reading this throws.
        /// </summary>
        public int numKilled
        {
            get
            {
                int total = 0;
                foreach (var level in completedLevels)
                {
                    total += level.numKilled;
                }

                return curLevelProgress.numKilled + total;
            }
        }

        /// <summary>
        /// Falls back to the enum's integer value when no seed was stored, so a theme without an
        /// entry still gets a fixed seed.
        /// </summary>
        public int GetSeed (Mapgen.MapThemeType type)
        {
            if (themeSeeds.ContainsKey(type))
            {
                return themeSeeds[type];
            }

            return (int)type;
        }

        /// <summary>
        /// Returns the most recent entry. The list starts with Rose, and Rose is also returned if
        /// the list has been emptied.
        /// </summary>
        public KillableCharType lastVanquished
        {
            get
            {
                if (vanquishedCharacters.Count > 0)
                {
                    return vanquishedCharacters[vanquishedCharacters.Count - 1];
                }

                return KillableCharType.Rose;
            }
        }

        public void InitThemeSeeds()
        {
            // This reseeds the shared UnityEngine.Random state, which also affects every other
            // caller of it. DateTime.Now.Millisecond only ranges from 0 to 999.
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            themeSeeds.Clear();
            foreach (var type in System.Enum.GetValues(typeof(Mapgen.MapThemeType)))
            {
                // Enum.GetValues can list the same value more than once, and the ContainsKey check
                // keeps Add from throwing on such a duplicate.
                if (!themeSeeds.ContainsKey((Mapgen.MapThemeType)type))
                {
                    themeSeeds.Add((Mapgen.MapThemeType)type, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
                }
            }
        }

        /// <summary>
        /// Copies the object graph by serializing and deserializing it in memory without the custom
        /// binder. Every type reachable from this object must be serializable.
        /// </summary>
        public PlayerProgress DeepClone()
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, this);
                ms.Position = 0;
                return (PlayerProgress)formatter.Deserialize(ms);
            }
        }
    }

    /// <summary>
    /// Per-level progress, kept in PlayerProgress both as the current level and in the completed
    /// list.
    /// </summary>
    [Serializable]
    public class LevelProgresData
    {
        [SerializeField]
        private KillableCharType _pursuerPersona;
        public int numKilled;          //used to evaluate if player was vanquished  (numKilled > 0)
        public int collectedBotsCount;
        public int collectedChksCount;
        public int collectedLensCount;
        public int collectedRpksCount;
        public System.Collections.Generic.List<int> ratings;
        public ProgressRestoreContainer restorePoint = new ProgressRestoreContainer();

        [Space(10)]
        public System.Collections.Generic.List<Recording> recordingsCollected = new System.Collections.Generic.List<Recording>();

        public int spawnRoomID;
        public int numTries;
        public int numRight;
        public int numWrong = -1;
        public bool proCom = false;
        public int numClueTokenReceived = 0;
        public PuzzleSaveState puzzleState = null;
        public System.Collections.Generic.List<int> stationUsedCounts = new System.Collections.Generic.List<int>();
        public int hintUsed = 0;
        public float playTime = 0f;

        public System.Collections.Generic.List<SavedTransform> doodlesPlaced = new System.Collections.Generic.List<SavedTransform>();

        [SerializeField]
        private System.Collections.Generic.List<CompletedLevelSectionsType> completedLevelEvents = new System.Collections.Generic.List<CompletedLevelSectionsType>();
        public System.Collections.Generic.List<int> unusedClueIndexes = new System.Collections.Generic.List<int>();
        public System.Collections.Generic.List<CollectedClue> collectedClues = new System.Collections.Generic.List<CollectedClue>();
        public System.Collections.Generic.List<int> unlockedDoors = new System.Collections.Generic.List<int>();
        public System.Collections.Generic.List<TreasureRoomSaveState> treasureStates = new System.Collections.Generic.List<TreasureRoomSaveState>();

        /// <summary>
        /// Reassigns completedLevelEvents even though the field initializer already created it.
        /// Deserialized instances bypass this constructor, which is why HasFlag and AddFlag check
        /// for null.
        /// </summary>
        public LevelProgresData(KillableCharType pursuerPersona)
        {
            _pursuerPersona = pursuerPersona;
            completedLevelEvents = new System.Collections.Generic.List<CompletedLevelSectionsType>();
        }

        public KillableCharType pursuerPersona { get { return _pursuerPersona; } }
        public bool playerWasKilled { get { return numKilled > 0; } }

        /// <summary>
        /// A null list, which is possible after deserializing an older save, reads as no flags set.
        /// </summary>
        public bool HasFlag(CompletedLevelSectionsType type)
        {
            if (completedLevelEvents == null)
            {
                return false;
            }

            return completedLevelEvents.Contains(type);
        }

        /// <summary>
        /// Creates the list on demand and ignores a flag that is already present, so each section
        /// type is stored at most once.
        /// </summary>
        public void AddFlag(CompletedLevelSectionsType type)
        {
            if (completedLevelEvents == null)
            {
                completedLevelEvents = new System.Collections.Generic.List<CompletedLevelSectionsType>();
            }

            if (completedLevelEvents.Contains(type))
            {
                return;
            }

            completedLevelEvents.Add(type);
        }
    }

    /// <summary>
    /// Position and rotation are stored as plain float fields, and the properties rebuild a Vector3
    /// and a Quaternion on every read. The serialized form therefore holds only floats.
    /// </summary>
    [Serializable]
    public class SavedTransform
    {
        public int id;

        [SerializeField]
        private float pos_x;
        [SerializeField]
        private float pos_y;
        [SerializeField]
        private float pos_z;
        public Vector3 position
        {
            get { return new Vector3(pos_x, pos_y, pos_z); }
            set
            {
                pos_x = value.x;
                pos_y = value.y;
                pos_z = value.z;
            }
        }

        [SerializeField]
        private float rot_x;
        [SerializeField]
        private float rot_y;
        [SerializeField]
        private float rot_z;
        [SerializeField]
        private float rot_w;
        public Quaternion rotation
        {
            get { return new Quaternion(rot_x, rot_y, rot_z, rot_w); }
            set
            {
                rot_x = value.x;
                rot_y = value.y;
                rot_z = value.z;
                rot_w = value.w;
            }
        }
    }

    /// <summary>
    /// Snapshot of counters, placement and collected items kept in each LevelProgresData as its
    /// restorePoint.
    /// </summary>
    [Serializable]
    public class ProgressRestoreContainer
    {
        public bool spawned;
        public int xp = 0;
        public int keyCount = 0;
        public int chalkCount = 0;
        public int chargeCount;
        public int bottleCount;

        public SavedTransform placement = new SavedTransform();
        public System.Collections.Generic.List<Recording> recordingsCollected = new System.Collections.Generic.List<Recording>();
        public PlayerUpgradeRefs unlockedUpgrade = new PlayerUpgradeRefs();

        public int recsUsed = 0;
        public System.Collections.Generic.List<int> stationUsedCount = new System.Collections.Generic.List<int>();
    }

    /// <summary>
    /// The private fields are still saved, because BinaryFormatter serializes every field
    /// regardless of access. They can only be set through the constructor.
    /// </summary>
    [Serializable]
    public class CollectedClue
    {
        private string _text;
        private KillableCharType _type;
        private int _index;
        public int placementID = -1;

        public CollectedClue(string text, KillableCharType type, int index)
        {
            _text = text;
            _type = type;
            _index = index;
        }

        public string text { get { return _text; } }
        public KillableCharType type { get { return _type; } }
        public int index { get { return _index; } }
    }
}

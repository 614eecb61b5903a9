/*
 * Holds the save data: player progress, per-character loadouts, recorded movies, stats, costume
 * choices and collection flags. The constructor fills defaults. ClearData rebuilds the collection
 * flags and progress for a full restart. NewGameReset clears only the pickup and station flags and
 * keeps everything else. LoadoutManager keeps a flat list of MPLoadout entries keyed by character
 * ID and tier. MovieSaveData stores fixed-length per-clip arrays, and MovieSaveDataCheck rebuilds
 * any of those arrays that is null or not clipCount long.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dollhouse.Mapgen;
using UnityEngine;

namespace Dollhouse
{
    [Serializable]
    public class SaveWrapper
    {
        /// <summary>
        /// Starts at 3, the same value as VersionAdded on the OptionalField attribute below.
        /// </summary>
        public int saveVerion = 3;

        //player stats, includes chalk amount and upgrades
        public PlayerProgress progressData;

        //inventory item.
        public LoadoutManager loadout;

        //all movies
        public List<MovieSaveData> movies;

        //stats, need a wrapper class
        public StatsContainer stats;

        //costumes data, mapped to pc id
        public int[] costumeSelected;
        /// <summary>
        /// The trailing comments label slot i as 100*i+1, so index 3 is labelled 301+. There are 25
        /// slots, and only index 0 starts true.
        /// </summary>
        public bool[] vinylCollected;
        /// <summary>
        /// Holds 8 arrays of 5 flags each. The outer index follows the pc1 to pc8 labels, and the
        /// inner index picks one of five photos.
        /// </summary>
        public List<bool[]> photoCollected;                     // Keep relelvance about progress of phontos
        public bool[] pickupsCollected;                         //if pickup has been collected
        /// <summary>
        /// Has 3 slots in the order baby, exit, boss.
        /// </summary>
        public bool[] stationsSighted;                          //index is station return index, if true, player has encountered a point of interest, [baby station, exit, boss]
        /// <summary>
        /// The constructor keeps this initializer. ClearData replaces the list with a new empty
        /// one.
        /// </summary>
        public List<MapThemeType> emilyTapeCollected = new List<MapThemeType>();
        /// <summary>
        /// None of the methods here sets this to true, so it stays false until other code assigns
        /// it.
        /// </summary>
        public bool hasValidSave = false;
        /// <summary>
        /// Tells .NET serialization formatters that data written without this field can still be
        /// read. In that case the field reads as false.
        /// </summary>
        [OptionalField(VersionAdded = 3)]
        public bool hasAppliedEndGameAchievementFix = false;

        /// <summary>
        /// Leaves progressData null. ClearData is the method here that creates a PlayerProgress, so
        /// a fresh wrapper has no progress until that call or some other assignment.
        /// </summary>
        public SaveWrapper()
        {
            //nulls
            progressData = null;

            //default to empty, reset on new game but not load
            movies = new List<MovieSaveData>();

            loadout = new LoadoutManager();
            stats = new StatsContainer();

            //pc: 0
            //killer: 1
            //cops: 2
            //children: 3
            //boss: 4
            costumeSelected = new int[14];
            for (int i = 0; i < costumeSelected.Length; i++)
            {
                costumeSelected[i] = 0;
            }
            
            // Only the first slot starts collected. ClearData repeats this same table.
            vinylCollected = new[]
            {
                //only first is collected by default
                true,           //1+
                false,          //101+
                false,          //201+
                false,          //301+
                false,          //401+
                
                false,          //501+
                false,          //601+
                false,          //701+
                false,          //801+
                false,          //901+

                false,          //1001+
                false,          //1101+
                false,          //1201+
                false,          //1301+
                false,          //1401+

                false,          //1501+
                false,          //1601+
                false,          //1701+
                false,          //1801+
                false,          //1901+

                false,          //2001+
                false,          //2101+
                false,          //2201+
                false,          //2301+
                false,          //2401+
            };
            
            photoCollected = new List<bool[]>
            {
                new[] {false, false, false, false, false},      //pc1
                new[] {false, false, false, false, false},      //pc2
                new[] {false, false, false, false, false},      //pc3
                new[] {false, false, false, false, false},      //pc4
                new[] {false, false, false, false, false},      //pc5
                new[] {false, false, false, false, false},      //pc6
                new[] {false, false, false, false, false},      //pc7
                new[] {false, false, false, false, false}       //pc8
            };
            
            pickupsCollected = new[]
            {
                false,      //hope
                false,      //curiosity
                false,      //picture
                false,      //bear
                false,      //key
                false,      //coat
                false,      //crowbar
                false,      //knife
                false       //headlamp
            };
            
            stationsSighted = new[]
            {
                false,      //baby
                false,      //exit
                false,      //boss
            };
        }

        /// <summary>
        /// Clear all data, on new game restart
        /// </summary>
        public void ClearData()
        {
            // Assigns new arrays instead of clearing the old ones in place, so any code still
            // holding an old array keeps its old values. Movies, loadout, stats, costumeSelected
            // and hasValidSave are not touched.
            vinylCollected = new[]
            {
                //only first is collected by default
                true,           //1+
                false,          //101+
                false,          //201+
                false,          //301+
                false,          //401+
                
                false,          //501+
                false,          //601+
                false,          //701+
                false,          //801+
                false,          //901+

                false,          //1001+
                false,          //1101+
                false,          //1201+
                false,          //1301+
                false,          //1401+

                false,          //1501+
                false,          //1601+
                false,          //1701+
                false,          //1801+
                false,          //1901+

                false,          //2001+
                false,          //2101+
                false,          //2201+
                false,          //2301+
                false,          //2401+
            };
            
            photoCollected = new List<bool[]>
            {
                new[] {false, false, false, false, false},      //pc1
                new[] {false, false, false, false, false},      //pc2
                new[] {false, false, false, false, false},      //pc3
                new[] {false, false, false, false, false},      //pc4
                new[] {false, false, false, false, false},      //pc5
                new[] {false, false, false, false, false},      //pc6
                new[] {false, false, false, false, false},      //pc7
                new[] {false, false, false, false, false}       //pc8
            };

            pickupsCollected = new[]
            {
                false,      //hope
                false,      //curiosity
                false,      //picture
                false,      //bear
                false,      //key
                false,      //coat
                false,      //crowbar
                false,      //knife
                false       //headlamp
            };
            
            stationsSighted = new[]
            {
                false,      //baby
                false,      //exit
                false,      //boss
            };

            emilyTapeCollected = new List<MapThemeType>();
            
            // Replaces progress with a fresh instance, which drops progress that NewGameReset
            // would keep.
            progressData = new PlayerProgress();
        }
        
        //
        // Clear data after game is finished, so player can start new game with persisted progress data like chalk and unlocks
        //
        public void NewGameReset()
        {
            // A null array is created at the same size the constructor uses (9 pickups, 3
            // stations). An existing array is cleared in place and keeps its length, even if that
            // length differs. Vinyls, photos, tapes, progress, loadouts and movies survive.
            if (pickupsCollected == null)
            {
                pickupsCollected = new bool[9];
            }

            for (int i = 0; i < pickupsCollected.Length; i++)
            {
                pickupsCollected[i] = false;
            }

            if (stationsSighted == null)
            {
                stationsSighted = new bool[3];
            }

            for (int i = 0; i < stationsSighted.Length; i++)
            {
                stationsSighted[i] = false;
            }            
        }
    }

    #region LoadoutSaving

    [Serializable]
    public class LoadoutManager
    {
        [SerializeField] private List<MPLoadout> loadouts;

        /// <summary>
        /// Does a linear scan and returns the first entry whose character ID and tier both match,
        /// or null when none does. The result is the stored instance, so changing it changes the
        /// saved loadout; MPLoadout.DeepClone gives an independent copy. The list is created here
        /// if a loaded record left it null.
        /// </summary>
        public MPLoadout GetTargetLoadout(int cID, int tier)
        {
            if (loadouts == null)
            {
                loadouts = new List<MPLoadout>();
            }
            for (int i = 0; i < loadouts.Count; i++)
            {
                if (loadouts[i].characterID == cID && loadouts[i].tierClass == tier)
                {
                    return loadouts[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Ignores a null loadout and any negative character ID or tier. The loop does not break,
        /// so every entry with the same ID and tier pair is replaced. If none matches, the loadout
        /// is appended. For example, saving (2,1) into [(2,0),(2,1)] replaces the second entry. The
        /// caller's instance itself is stored, not a copy.
        /// </summary>
        public void SaveTargetLoadout(MPLoadout newLoadout)
        {
            if (loadouts == null)
            {
                loadouts = new List<MPLoadout>();
            }
            if (newLoadout != null && newLoadout.characterID >= 0 && newLoadout.tierClass >= 0)
            {
                bool hasLoadout = false;
                for (int i = 0; i < loadouts.Count; i++)
                {
                    if (loadouts[i].characterID == newLoadout.characterID && loadouts[i].tierClass == newLoadout.tierClass)
                    {
                        loadouts[i] = newLoadout;
                        hasLoadout = true;
                    }
                }
                if (!hasLoadout)
                {
                    loadouts.Add(newLoadout);
                }
            }
        }
    }

    [Serializable]
    public class MPLoadout
    {
        public int characterID;
        public int tierClass;
        //equipped upgrades
        public PlayerUpgradeRefs loadout;
        //unlocked doodles
        public List<int> doodles;     //just drawn ToysID

        /// <summary>
        /// Every new loadout starts with an empty upgrade set and a doodle list holding the single
        /// ID 0.
        /// </summary>
        public MPLoadout(int cid, int tier)
        {
            characterID = cid;
            tierClass = tier;
            loadout = new PlayerUpgradeRefs();
            doodles = new List<int>();
            doodles.Add(0);     //originally you already had beabie
        }

        /// <summary>
        /// The constructor first builds a fresh upgrade set and a doodles list of [0]. The
        /// initializer then overwrites both with copies of this instance's data. The clone
        /// therefore matches the source exactly, and a null list stays null.
        /// </summary>
        public MPLoadout DeepClone()
        {
            return new MPLoadout(characterID, tierClass)
            {
                loadout = loadout == null ? null : loadout.DeepClone(),
                doodles = doodles == null ? null : new List<int>(doodles)
            };
        }
    }
    #endregion

    // MovieManager wrapped for saving
    [Serializable]
    public class MovieSaveData
    {
        public string name;
        public bool favourite;
        public int thumbnailID;
        public int[] clipNumbers;
        public KillableCharType[] killableTypes;
        public MovieTransitions firstTransition;
        public MovieTransitions[] transitions;
        public MovieCutPositions[] cutPositions;
        public DateTime time;

        /// <summary>
        /// A private field is not serialized by Unity, so the length always comes from this
        /// initializer (35).
        /// </summary>
        private int clipCount = 35;
        
        /// <summary>
        /// Every per-clip slot gets a default: clip -1, KillableCharType.Rose, a CUT transition and
        /// the FRONT cut position. The time is the local clock at construction.
        /// </summary>
        public MovieSaveData()
        {
            name = String.Empty;
            favourite = false;
            thumbnailID = 0;        // 3_18 init as 1, but we don't need to get photo from other player
            firstTransition = MovieTransitions.CUT;

            clipNumbers = new int[clipCount];
            killableTypes = new KillableCharType[clipCount];
            transitions = new MovieTransitions[clipCount];
            cutPositions = new MovieCutPositions[clipCount];
            time = DateTime.Now;
            for (int i = 0; i < clipCount; i++)
            {
                clipNumbers[i] = -1;
                killableTypes[i] = KillableCharType.Rose;
                transitions[i] = MovieTransitions.CUT;
                cutPositions[i] = MovieCutPositions.FRONT;
            }
        }

        // 3_18 clip number changed twice.. so..
        public void MovieSaveDataCheck()
        {
            // 1_30 Handling clip count changed from 25 to 35
            if (clipNumbers == null || clipNumbers.Length != clipCount)
            {
                // Each array is checked on its own. A null or mismatched array is replaced with
                // default values, and its old entries are not copied across. A 25-entry
                // clipNumbers, for example, becomes 35 entries of -1 while the other arrays keep
                // their contents.
                clipNumbers = new int[clipCount];
                for (int i = 0; i < clipCount; i++)
                {
                    clipNumbers[i] = -1;
                }
            }

            if (killableTypes == null || killableTypes.Length != clipCount)
            {
                killableTypes = new KillableCharType[clipCount];
                for (int i = 0; i < clipCount; i++)
                {
                    killableTypes[i] = KillableCharType.Rose;
                }
            }


            if (transitions == null || transitions.Length != clipCount)
            {
                transitions = new MovieTransitions[clipCount];
                for (int i = 0; i < clipCount; i++)
                {
                    transitions[i] = MovieTransitions.CUT;
                }
            }
            
            if (cutPositions == null || cutPositions.Length != clipCount)
            {
                cutPositions = new MovieCutPositions[clipCount];
                for (int i = 0; i < clipCount; i++)
                {
                    cutPositions[i] = MovieCutPositions.FRONT;
                }
            }
        }
    }
}

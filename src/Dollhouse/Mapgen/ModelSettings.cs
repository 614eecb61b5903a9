/*
 * Serializable asset tables used to build hallways and rooms. HallResources groups hall-block
 * prefab sets by block shape and door layout, along with furniture and fixture groups and a reverb
 * preset. RoomResources keeps room prefab lists keyed by grid size for each room type. It looks up
 * prefabs for a size and type, lists the normal sizes that have prefabs, finds the smallest and
 * largest normal size and picks a random furniture set. The other classes are plain data holders.
 * The Hall1Doors, Hall2Doors and Hall3Doors classes split block prefabs into lists by the number
 * and side of their doors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dollhouse.Mapgen {

    #region HallResources
    [System.Serializable]
    public class HallResources
    {
        public Hall1Doors hallIBlocks;
        public Hall2Doors hallLBlocks;
        public Hall1Doors hallTBlocks;
        public Hall3Doors hallUBlocks;
        public List<GameObject> hallXBlocks = new List<GameObject>();
        public GroupModelController bigHallFurnituresCenter;
        public GroupModelController bigHallFurnitures;
        public GroupModelController smallFurnitures;
        public GroupModelController wallFixtures;
        public GroupModelController floorFixutres;
        /// <summary>
        /// Defaults every theme's halls to the Hallway reverb unless the asset sets another preset.
        /// </summary>
        public UnityEngine.AudioReverbPreset reverbType = UnityEngine.AudioReverbPreset.Hallway;
    }
    #endregion

    #region RoomResources
    [Serializable]
    public class RoomResources
    {
        [FormerlySerializedAs("roomSizes")]
        public List<RoomSizeData> normalRoomSizes;
        public List<RoomSizeData> puzzleRoomSizes = new List<RoomSizeData>();
        [FormerlySerializedAs("treasureRooms")]
        public List<RoomSizeData> treasureRoomSizes = new List<RoomSizeData>();

        public AudioClip ambientPuzzleRoomClip;
        public AudioClip ambientTreasureRoomClip;

        public RoomSizeData exitRoom;
        public AudioClip ambientCuttingRoomClip;
        public AudioClip ambientDressingRoomClip;
        public AudioClip ambientFinalRoomClip;

        public List<RoomFurnitureSet> furnitureSets = new List<RoomFurnitureSet>();

        public List<GameObject> GetRooms(Vector2 size, MapRoomType type = MapRoomType.NormalRoom) {
            switch (type) {
                case MapRoomType.NormalRoom:
                    foreach (RoomSizeData meta in normalRoomSizes) {
                        // Uses Unity's Vector2 equality, which allows tiny float differences but
                        // otherwise needs an exact size match. The first matching entry wins.
                        if (size == meta.size) {
                            // Returns the stored list itself, so changes made by a caller affect
                            // this resource table.
                            return meta.prefabs;
                        }
                    }
                    break;
                case MapRoomType.PuzzleRoom:
                    foreach (RoomSizeData meta in puzzleRoomSizes) {
                        if (size == meta.size) {
                            return meta.prefabs;
                        }
                    }
                    break;
                case MapRoomType.TreasureRoom:
                    foreach (RoomSizeData meta in treasureRoomSizes) {
                        if (size == meta.size) {
                            return meta.prefabs;
                        }
                    }
                    break;
                case MapRoomType.FinalExitRoom:
                    // The final exit room ignores the requested size and returns the single exit
                    // room's prefabs.
                    return exitRoom.prefabs;
                default:
                    break;
            }
            // Reached when no entry has the size, or when the type is not one of the four handled
            // cases.
            return null;
        }

        public List<Vector2> availableSizes {
            get {
                // Only normal rooms are considered, and only sizes that have at least one prefab.
                // Each read builds a new list, and repeated sizes appear more than once.
                List<Vector2> returnList = new List<Vector2>();
                foreach (RoomSizeData meta in normalRoomSizes) {
                    if (meta.prefabs.Count > 0) {
                        returnList.Add(meta.size);
                    }
                }
                return returnList;
            }
        }

        public Vector2 minRoomSize {
            get {
                // Aggregate starts from the first element and throws on an empty list. Sizes are
                // compared by diagonal length, so sizes (1,1), (2,1) and (3,3) have lengths 1.41,
                // 2.24 and 4.24, giving a minimum of (1,1). The comparison is strict, so of two
                // sizes with the same length, such as (2,3) and (3,2), the earlier one is kept.
                RoomSizeData minRoomSizeData = normalRoomSizes.Aggregate((curmin, x) => (curmin == null || x.size.magnitude < curmin.size.magnitude ? x : curmin));
                return minRoomSizeData.size;
            }
        }

        public Vector2 maxRoomSize {
            get {
                // Same walk as minRoomSize with the comparison reversed; for the sizes above it
                // gives (3,3), and ties again keep the earlier entry.
                RoomSizeData maxRoomSizeData = normalRoomSizes.Aggregate((curmax, x) => (curmax == null || x.size.magnitude > curmax.size.magnitude ? x : curmax));
                return maxRoomSizeData.size;
            }
        }
        
        public RoomFurnitureSet randomFurnitureSet {
            get {
                if (furnitureSets.Count > 0) {
                    // The integer Random.Range excludes its upper bound, so the index runs from 0
                    // to Count - 1.
                    return furnitureSets[UnityEngine.Random.Range(0, furnitureSets.Count)];
                }
                // Null when no furniture sets are configured, so callers must handle a room with
                // no set.
                return null;
            }
        }
    }
    #endregion

    [Serializable]
    public class RoomFurnitureSet {
        public string name;
        public GroupModelController wideFurnitures;
        public GroupModelController shortFurnitures;
        public GroupModelController cornerFurnitures;
        public GroupModelController longFurnitures;
        public GroupModelController centerFurnitures;

        public Material wallMaterial;
        public Material floorMaterial;
        public string floorTag;
    }

    /// <summary>
    /// Creates a list of Prefab pool controllers
    /// This list is collected from each room model that exists.
    /// </summary>
    [System.Serializable]
    public class RoomSizeData
    {
        public string name;
        public Vector2 size;
        public List<GameObject> prefabs;

        public RoomSizeData()
        {
            // Gives instances created in code a non-null list; deserialized assets replace it with
            // their stored list.
            this.prefabs = new List<GameObject>();
        }
    }

    [System.Serializable]
    public class RoomMetaData
    {
        public GameObject model;
        public Vector2 size;
    }

    [System.Serializable]
    public class AmbientMetaData
    {
        public string audioLocation;
        public AudioClip audioClip;
        public bool moves;
        public bool inRooms;
        public bool followsPlayer = true;
    }

    #region Hall Door Sets
    //This is a data storage class that holds 3 different arrays for each type of door combinations
    [System.Serializable]
    public class Hall1Doors
    {
        public List<GameObject> noDoors = new List<GameObject>();
        public List<GameObject> oneDoor = new List<GameObject>();
    }
    [System.Serializable]
    public class Hall2Doors
    {
        public List<GameObject> noDoors = new List<GameObject>();
        public List<GameObject> oneDoorL = new List<GameObject>();
        public List<GameObject> oneDoorR = new List<GameObject>();
    }
    [System.Serializable]
    public class Hall3Doors
    {
        public List<GameObject> noDoors = new List<GameObject>();
        public List<GameObject> oneDoorC = new List<GameObject>();
        public List<GameObject> oneDoorL = new List<GameObject>();
        public List<GameObject> oneDoorR = new List<GameObject>();
    }
    #endregion
}

/*
 * Keeps the list of recording stations registered in the current level, places networked station
 * prefabs on hallway nodes, and sets which stations are usable when a level loads. Start registers
 * this manager with the shared API and subscribes to the level load and unload events. On load in
 * the starting chapter, use counts stored in level progress are matched to registered stations by
 * list position. Stations below their maximum count become interactive, the server copies each
 * count into station state, and every station is reset. A per-player set of station ids tracks
 * which stations each player is still processing, and it is cleared on unload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dollhouse.Mapgen;

namespace Dollhouse
{
    public class RecordingStationManager : MonoBehaviour
    {
        private DollhouseAPI _api;

        /// <summary>
        /// List position matters, because OnLevelLoaded pairs each entry with the stationUsedCounts
        /// element at the same index.
        /// </summary>
        private List<RecordingStationController> _placedStations = new List<RecordingStationController>();
        public IEnumerable<RecordingStationController> placedStations => _placedStations;

        // player -> <set of station ids>
        //  contains states where a player is still processing a given station
        private Dictionary<BoltEntity, HashSet<int>> currentlyProcessing = new Dictionary<BoltEntity, HashSet<int>>();

        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.stationsManager = this;
            _api.LevelLoadEndEvent += OnLevelLoaded;
            _api.LevelUnloadProcessEvent += OnLevelUnload;
        }

        public void OnLevelLoaded()
        {
            if (_api.mapgen.isStartingChapter && _api.localPlayerEntity != null)
            {
                var localPlayer = _api.localPlayerEntity.GetState<IPlayerState>();

                // Missing counts, or counts whose length differs from the station list, are
                // replaced by zeros, so 4 stations give four zeros and the old counts are dropped.
                if (_api.levelProgress.stationUsedCounts == null || _api.levelProgress.stationUsedCounts.Count != _placedStations.Count)
                {
                    _api.levelProgress.stationUsedCounts = new List<int>();
                    foreach (var station in _placedStations)
                    {
                        _api.levelProgress.stationUsedCounts.Add(0);
                    }
                }


                var stationIndex = 0;
                foreach (var station in _placedStations)
                {
                    if (_api.levelProgress.stationUsedCounts.Count > 0 && stationIndex < _api.levelProgress.stationUsedCounts.Count)
                    {
                        // Only the server writes the networked count, while every peer sets
                        // interactivity locally.
                        if (BoltNetwork.IsServer)
                        {
                            station.state.count = _api.levelProgress.stationUsedCounts[stationIndex];
                        }

                        if (_api.levelProgress.stationUsedCounts[stationIndex] < station.maxUsableCount)
                        {
                            station.EnableInteractivity();
                        }
                        else
                        {
                            station.DisableInteractivity();
                        }
                    }
                    else
                    {
                        station.DisableInteractivity();
                    }

                    station.Reset();
                    stationIndex += 1;
                }
            }
            else
            {
                // Outside the starting chapter, or without a local player, every registered
                // station is disabled.
                foreach(var station in _placedStations)
                {
                    station.DisableInteractivity();
                }
            }
        }

        public void OnLevelUnload()
        {
            foreach (var station in _placedStations)
            {
                station.Reset();
            }
            // Processing state is emptied here, so ids from the old level do not carry over.
            currentlyProcessing.Clear();
        }

        public void SetProcessingId(BoltEntity pEntity, int id)
        {
            if (currentlyProcessing.ContainsKey(pEntity))
            {
                // A duplicate id leaves the player's set unchanged.
                if (!currentlyProcessing[pEntity].Contains(id))
                {
                    currentlyProcessing[pEntity].Add(id);
                }
            }
            else
            {
                currentlyProcessing[pEntity] = new HashSet<int> { id };
            }
        }

        public bool IsProcessingId(BoltEntity pEntity, int id)
        {
            return (currentlyProcessing.ContainsKey(pEntity) && currentlyProcessing[pEntity].Contains(id));
        }

        // For the most part, we only want to clean this up when we leave the game entirely
        public void CleanUp()
        {
            if (!_api.features.useProcessingStations) { return; }

            if (_placedStations.Count == 0) { return; }

            // On clients the registry is left as it is.
            if (BoltNetwork.IsServer)
            {
                _placedStations.Clear();
            }
        }

        public void Register(RecordingStationController station)
        {
            // Registering the same station twice keeps a single entry, which preserves the
            // count-to-index pairing.
            if (!_placedStations.Contains(station))
            {
                _placedStations.Add(station);
            }
        }

        public void Unregister(RecordingStationController station)
        {
            if (_placedStations.Contains(station))
            {
                _placedStations.Remove(station);
            }
        }

        public IEnumerator PlaceStations()
        {
            if (_api.features.useProcessingStations)
            {
                // Seeding from the exit node's seed makes the random choices below repeat for the
                // same map.
                Random.InitState(_api.mapgen.ExitNode.seed - 2);

                // get set of allowed map nodes
                var rooms = _api.mapgen.Rooms.ToList();
                // Rooms must be non-empty, since an empty list gives Random.Range(0, 0) = 0 and
                // the indexing then throws.
                var startingRoom = rooms[Random.Range(0, rooms.Count)];
                var startingHall = _api.mapgen.GetMapNode(startingRoom.hallSpace);

                var restrictedHallTypes = new HashSet<HallwayType> { HallwayType.X, HallwayType.U };

                var potentialSpawnPoints = new List<MapNode>{ };
                var maxGap = 16;

                // Each pass tightens the spacing by 2 until there are more candidates than the
                // stations wanted plus 3, e.g. 16, 14, 12 and so on. If that count is never
                // reached, this loop stops after the pass with a spacing of 2.
                while(potentialSpawnPoints.Count <= _api.mapgen.Settings.recordingsControl.totalStationsSpawned + 3 && maxGap > 0)
                {
                    // Candidates must be normal-sized halls with a model that has no door, no
                    // placed furniture, and a type other than X or U.
                    potentialSpawnPoints = _api.mapgen.EvenlySpacedMapNodes(
                        startingHall,
                        maxGap,
                        n => (
                        !n.isBigHall
                        && n.model
                        && !n.model.HasDoor()
                        && !n.model.placedFurniture
                        && !restrictedHallTypes.Contains(n.model.type)));
                    maxGap -= 2;
                }

                // Sort Potential Spawn nodes:
                // This is *arbitrary but ensures that in loops with pretty much entirely X
                // intersections, the first alpha pairs will be as close to the start of the loop as possible
                var fstNode = _api.mapgen.Rooms.ToList()[0].hallSpace;
                // With x zeroed on both sides, each distance is just the difference in y. For
                // example, a reference y of 0 sorts nodes by the absolute value of their y,
                // ascending.
                fstNode.x = 0;
                potentialSpawnPoints.Sort((m1, m2) =>
                {
                    var c1 = m1.coordinates;
                    c1.x = 0;
                    var c2 = m2.coordinates;
                    c2.x = 0;
                    return Vector2.Distance(c1, fstNode).CompareTo(Vector2.Distance(c2, fstNode));
                });

                var bpTypeList = new List<Bolt.PrefabId>{
                    BoltPrefabs.RecordingStationPurify,
                    BoltPrefabs.RecordingStationBlacklist,
                    BoltPrefabs.RecordingStationCleanse
                };

                var levelSettings = _api.mapgen.Settings.recordingsControl.stationTypesAvailable;


                // Holds indices into potentialSpawnPoints. Each index is removed once used, so no
                // location receives two stations.
                var unusedPoints = Enumerable.Range(0, potentialSpawnPoints.Count).ToList();
                // The logged maxGap is 2 below the spacing that the last pass actually used.
                Debug.Log($"Possible Station Locations = {unusedPoints.Count}, with gap sized = {maxGap}");

                foreach (var station in levelSettings)
                {
                    var p = station.type;
                    var n = station.count;
                    // The station type is cast to an index into bpTypeList, and values outside 0
                    // to 2 are skipped.
                    if (!(bpTypeList.Count > (int)p && (int)p >= 0)) { continue; }

                    var prefab = bpTypeList[(int)p];
                    for(int i = 0; i < n; i++)
                    {
                        int locationIndex = 0;
                        if (unusedPoints.Count > 3)
                        {
                            // With more than three points left, even iterations draw from the
                            // first half of the sorted list and odd iterations from the second.
                            // With 10 points, even draws 0 to 4 and odd draws 5 to 9.
                            var branchSelection = (i) % 2;
                            if (branchSelection == 0)
                            {
                                locationIndex = Random.Range(0, unusedPoints.Count / 2);
                            } else
                            {
                                locationIndex = Random.Range(unusedPoints.Count / 2, unusedPoints.Count);
                            }
                        } else
                        {
                            locationIndex = Random.Range(0, unusedPoints.Count);
                        }

                        var leafNode = potentialSpawnPoints[unusedPoints[locationIndex]];
                        var hallway = leafNode.model;

                        if (hallway == null)
                        {
                            unusedPoints.RemoveAt(locationIndex);
                            // A node without a model is discarded and the iteration repeated, so n
                            // placements are still attempted.
                            i -= 1;
                            continue;
                        }

                        // instantiate recording station controller : hallway serves as (NetworkEntity parent)
                        var star = _api.mapgen.MapSpaceToWorldSpace(leafNode);
                        var rot = hallway.transform.rotation;
                        var rsc = BoltNetwork.Instantiate(bpTypeList[(int)p], star, rot);

                        var furnitureStart = hallway.transform.Find("Furnitures/");

                        // The station becomes a child of the hallway's Furnitures transform, so it
                        // moves with that hallway.
                        rsc.transform.SetParent(furnitureStart);
                        unusedPoints.RemoveAt(locationIndex);
                    }
                }
            } else
            {
                // The coroutine has no yield when the feature is on either, so placement completes
                // on its first step.
                yield break;
            }
        }


    }
}

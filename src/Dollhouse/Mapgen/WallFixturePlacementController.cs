/*
 * Places decorative fixtures and clue phrases on hallway and room walls after a level is
 * generated, and keeps a per-node index of player-placed doodles so visibility queries work per
 * map node. PopulateWallStuffs is a coroutine that splits each edge path into straight free hall
 * runs, turns short leftovers and registered room transforms into clue spots, spawns networked
 * clues on the server, then decorates each run with theme attachments. Both spawn helpers raycast
 * from 16 units above a point toward a wall and store the result in attachments under a random
 * integer key. Start must run first, since it fetches the API and subscribes to level load and
 * unload. OnLevelUnload destroys attachments and doodles and clears every collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UnityEngine;

namespace Dollhouse.Mapgen
{
    /// <summary>
    /// Start registers this component on the API as wallAttachments, so other code reaches it
    /// through the API.
    /// </summary>
    public class WallFixturePlacementController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start; every other method dereferences it, so a call before Start throws a
        /// NullReferenceException.
        /// </summary>
        DollhouseAPI _api;

        [SerializeField] GameObject cluePrefab;
        /// <summary>
        /// A closed run of free hall nodes with at least this many nodes becomes a decorated hall;
        /// a shorter non-empty run gives one random node as a hall clue spot.
        /// </summary>
        [SerializeField] int minSegment = 3;
        /// <summary>
        /// A straight run is cut once it already holds this many nodes; with the default 5, the
        /// sixth straight node starts a new run.
        /// </summary>
        [SerializeField] int maxSegment = 5;

        // gets all doodles that the player placed in the level
        List<DoodleController> _playerDoodles = new List<DoodleController>();

        public IEnumerable<DoodleController> playerDoodles { get { return _playerDoodles; } }

        /// <summary>
        /// Filled by RegisterDoodle, keyed by the node controller at the doodle's position when it
        /// was registered.
        /// </summary>
        Dictionary<MapNodeModelController, HashSet<DoodleController>> placedDoodlesAtNode = new Dictionary<MapNodeModelController, HashSet<DoodleController>>();
        /// <summary>
        /// Per-player caches: the visible set is reused while the player's stored node stays the
        /// same.
        /// </summary>
        Dictionary<BoltEntity, HashSet<DoodleController>> _cachedVisibleDoodles = new Dictionary<BoltEntity, HashSet<DoodleController>>();
        Dictionary<BoltEntity, MapNode> _cachedPlayerMapNode = new Dictionary<BoltEntity, MapNode>();

        /// <summary>
        /// The returned set is the cached instance itself, so a caller that changes it also changes
        /// the cache for that player.
        /// </summary>
        public HashSet<DoodleController> VisibleDoodles(BoltEntity playerEntity)
        {
            var playerMapNode = _api.mapgen.GetMapNode(playerEntity.transform.position);

            // Moving to another node fails the == check and rebuilds the set for that player.
            var viableCache = _cachedPlayerMapNode.ContainsKey(playerEntity) && _cachedPlayerMapNode[playerEntity] == playerMapNode;
            if (viableCache) return _cachedVisibleDoodles[playerEntity];

            var visibleNodes = playerMapNode.visibleNodes;
            var visibleDoodles = new HashSet<DoodleController>();
            // On Test theme maps, every DoodleController in the scene counts as visible, whatever
            // the node visibility.
            if (_api.mapgen.Settings.type == MapThemeType.Test)
            {
                visibleDoodles = new HashSet<DoodleController>(FindObjectsOfType<DoodleController>());
            }
            else
            {
                foreach (var node in visibleNodes)
                {
                    // Visible nodes with no registered doodles are skipped.
                    if (!placedDoodlesAtNode.ContainsKey(node)) continue;
                    visibleDoodles.UnionWith(placedDoodlesAtNode[node]);
                }
            }

            _cachedVisibleDoodles[playerEntity] = visibleDoodles;
            _cachedPlayerMapNode[playerEntity] = playerMapNode;

            return visibleDoodles;
        }

        // Gets all of the clues that are spawned in the current level

        public IEnumerable<DoodlePhraseController> curLevelClues { get { return spawnedClues.Values; } }
        public int CheatGetTotalCluesCount { get { return spawnedClues.Count; } }

        // FOR CHEATS ONLY, PUTS CLUES IN RANDOM CLUE POINTS
        public void CheatPutCluesInTransform(Transform clueRoot)
        {
            // Moves each spawned clue onto a child of clueRoot, pairing child and clue by index.
            List<DoodlePhraseController> thingsPlaced = new List<DoodlePhraseController>();

            // Random children are removed until there are no more children than clues.
            // SetParent(null) detaches the child at once, because Destroy only takes effect at the
            // end of the frame; without it childCount would never drop and the loop would not end.
            while (clueRoot.childCount > spawnedClues.Count)
            {
                var child = clueRoot.GetChild(UnityEngine.Random.Range(0, clueRoot.childCount));
                child.SetParent(null);
                Destroy(child.gameObject);
            }

            for (int i = 0; i < clueRoot.childCount; i++)
            {
                var clueObject = clueRoot.GetChild(i);
                // ElementAt(i) follows the dictionary's enumeration order, so the i-th child gets
                // the i-th clue.
                spawnedClues.Values.ElementAt(i).transform.position = clueObject.position;
                spawnedClues.Values.ElementAt(i).transform.rotation = clueObject.rotation;
                spawnedClues.Values.ElementAt(i).transform.SetParent(clueObject);
                thingsPlaced.Add(spawnedClues.Values.ElementAt(i));
            }

            // Clues that received no child are destroyed.
            foreach (var c in spawnedClues.Values)
            {
                if (!thingsPlaced.Contains(c))
                {
                    Destroy(c.gameObject);
                }
            }
        }

        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.wallAttachments = this;

            _api.LevelLoadEndEvent += OnLevelLoad;
            _api.LevelUnloadProcessEvent += OnLevelUnload;
        }

        /// <summary>
        /// Adds the doodle to the player list only once, then files it under the node controller at
        /// its current position; the HashSet ignores a repeat at the same node.
        /// </summary>
        public void RegisterDoodle(DoodleController doodle)
        {
            if (!playerDoodles.Contains(doodle))
            {
                _playerDoodles.Add(doodle);
            }

            // The node is taken from the position at call time, so a doodle moved later stays
            // filed under this node.
            var mapNode = _api.mapgen.GetMapNode(doodle.transform.position);
            var mapNodeController = _api.mapgen.GetMapNodeModelController(mapNode);
            if (placedDoodlesAtNode.ContainsKey(mapNodeController))
            {
                placedDoodlesAtNode[mapNodeController].Add(doodle);
            }
            else
            {
                placedDoodlesAtNode[mapNodeController] = new HashSet<DoodleController> { doodle };
            }
        }

        /// <summary>
        /// Removal looks up the node at the doodle's current position, so it finds the entry from
        /// RegisterDoodle only if the doodle is still on the same node.
        /// </summary>
        public void UnregisterDoodle(DoodleController doodle)
        {
            if (playerDoodles.Contains(doodle))
            {
                _playerDoodles.Remove(doodle);
            }

            var mapNode = _api.mapgen.GetMapNode(doodle.transform.position);
            var mapNodeController = _api.mapgen.GetMapNodeModelController(mapNode);
            // For an unknown node, only the list removal happens.
            if (!placedDoodlesAtNode.ContainsKey(mapNodeController)) return;
            var doodles = placedDoodlesAtNode[mapNodeController];
            if (doodles.Count > 0 && doodles.Contains(doodle))
            {
                doodles.Remove(doodle);
            }
        }

        void OnLevelLoad()
        {
            // Saved doodles are recreated only in single player.
            if (!_api.gameManager.IsSinglePlayer) return;

            foreach (var doodle in _api.levelProgress.doodlesPlaced)
            {
                // A saved doodle is recreated only when the overlap test finds at least one
                // collider within 0.25 units; the new entity is then parented to the parent of the
                // first collider found.
                Collider[] colls = Physics.OverlapSphere(doodle.position, 0.25f, ~LayerMask.NameToLayer("Doodle"));

                if (colls.Length == 0)
                {
                    continue;
                }

                var doodleEntity = BoltNetwork.Instantiate(BoltPrefabs.DoodlePlayer, doodle.position, doodle.rotation);
                var craydoc = doodleEntity.GetComponent<DoodleController>();
                // Gives the recreated doodle the local player entity and its saved id.
                craydoc.SetMetadata(_api.localPlayerEntity, doodle.id);

                if (colls.Length > 0)
                {
                    doodleEntity.transform.SetParent(colls[0].transform.parent);
                }
            }
        }

        void OnLevelUnload()
        {
            // Attachments, including clue objects, are destroyed locally, while doodles are
            // destroyed through Bolt so networked entities are removed.
            foreach (var attatchment in attachments.Values)
            {
                Destroy(attatchment);
            }
            foreach (var crayon in FindObjectsOfType<DoodleController>())
            {
                BoltNetwork.Destroy(crayon.gameObject);
            }
            attachments.Clear();
            clueRoomPositions.Clear();
            spawnedClues.Clear();
            placedDoodlesAtNode.Clear();
            _playerDoodles.Clear();
            _cachedPlayerMapNode.Clear();
            _cachedVisibleDoodles.Clear();
            freeHalls.Clear();
        }

        /// <summary>
        /// Straight hall runs built by PopulateWallStuffs and read by the decoration pass and
        /// OnDrawGizmos; each run is its own list instance.
        /// </summary>
        HashSet<List<MapNode>> freeHalls = new HashSet<List<MapNode>>();
        /// <summary>
        /// Every spawned object, keyed by a random int; spawned clues are also stored in
        /// spawnedClues under the same key.
        /// </summary>
        Dictionary<int, GameObject> attachments = new Dictionary<int, GameObject>();
        /// <summary>
        /// Room clue spots from AddCluePosition; the clue raycast goes along -forward, so forward
        /// should face away from the wall.
        /// </summary>
        List<Transform> clueRoomPositions = new List<Transform>();
        Dictionary<int, DoodlePhraseController> spawnedClues = new Dictionary<int, DoodlePhraseController>();

        public void AddCluePosition(Transform position)
        {
            clueRoomPositions.Add(position);
        }

        /// <summary>
        /// Waits until the end of the frame, then seeds Random from the exit node seed and chapter
        /// flag, so picks repeat for the same map. Example: seed 100 gives 88 in the starting
        /// chapter and 89 otherwise.
        /// </summary>
        public IEnumerator PopulateWallStuffs()
        {
            yield return new WaitForEndOfFrame();

            UnityEngine.Random.InitState(_api.mapgen.ExitNode.seed - 12 + (_api.mapgen.isStartingChapter ? 0 : 1));

            // With no theme attachments, nothing is placed, clues included.
            if (_api.mapgen.themeResources.wallAttachments.Count == 0)
            {
                Debug.Log("----------------- wallattachments.count == 0");
                yield break;
            }


            var paths = _api.mapgen.EdgePaths;
            var clueNodesHall = new List<MapNode>();
            var visitedNodes = new HashSet<MapNode>();

            freeHalls.Clear();

            // A node is free unless an earlier run already used it, it is an X hall, or it is a T
            // hall with a door; a blocked node closes the current run.
            foreach (var path in paths)
            {
                var listOfFreeMapnodesInHall = new List<MapNode>();

                MapNode last = null;
                var currentDir = Vector2.up;

                foreach (var mapNode in path)
                {
                    // Stops the whole coroutine if Bolt stops running or disconnects during the
                    // walk.
                    if (!BoltNetwork.IsRunning || !BoltNetwork.IsConnected) yield break;

                    // Marking segments as invalid
                    if (visitedNodes.Contains(mapNode)
                        || (mapNode.model.type == HallwayType.X)
                        || (mapNode.model.type == HallwayType.T && mapNode.model.HasDoor()))
                    {
                        // Closing a run: with minSegment 3, a 3-node run goes to freeHalls and a
                        // 2-node run gives one random node as a hall clue spot.
                        if (listOfFreeMapnodesInHall.Count >= minSegment)
                        {
                            freeHalls.Add(listOfFreeMapnodesInHall);
                        }
                        else if (listOfFreeMapnodesInHall.Count > 0)
                        {
                            clueNodesHall.Add(listOfFreeMapnodesInHall[UnityEngine.Random.Range(0, listOfFreeMapnodesInHall.Count)]);
                        }
                        listOfFreeMapnodesInHall = new List<MapNode>();

                        continue;
                    }

                    // The run direction is set from its first two nodes, then each later step is
                    // compared with it. Example: (0,0),(0,1),(0,2),(1,2) sets (0,1) at the second
                    // node; at (1,2) the step (1,0) differs, so the 3-node run is closed and (1,2)
                    // starts the next run.
                    if (listOfFreeMapnodesInHall.Count > 1)
                    {
                        var newDir = mapNode.coordinates - last.coordinates;

                        if (newDir != currentDir || listOfFreeMapnodesInHall.Count >= maxSegment)
                        {
                            if (listOfFreeMapnodesInHall.Count >= minSegment)
                            {
                                freeHalls.Add(listOfFreeMapnodesInHall);
                            }
                            else if (listOfFreeMapnodesInHall.Count > 0)
                            {
                                clueNodesHall.Add(listOfFreeMapnodesInHall[UnityEngine.Random.Range(0, listOfFreeMapnodesInHall.Count)]);
                            }
                            listOfFreeMapnodesInHall = new List<MapNode>();
                        }
                    }
                    else if (listOfFreeMapnodesInHall.Count == 1)
                    {
                        currentDir = mapNode.coordinates - last.coordinates;
                    }

                    // Visited nodes are shared across all paths, so a node on two paths is used
                    // once and acts as a break on the second.
                    visitedNodes.Add(mapNode);
                    listOfFreeMapnodesInHall.Add(mapNode);
                    last = mapNode;
                }
            }

            // The Random state is saved across the frame wait and restored, so Random use
            // elsewhere during that frame does not shift the clue picks.
            var randomState = UnityEngine.Random.state;

            yield return new WaitForEndOfFrame();

            UnityEngine.Random.state = randomState;

            var noMoreRooms = false;
            // Working copy, so room spots can be removed as they are used without changing the
            // registered list.
            var unusedPositions = clueRoomPositions.ToList();

            Debug.Log($"Clues: total number of free room spots is {unusedPositions.Count}, " +
                $"total number of free hall spots is {clueNodesHall.Count}");

            var clueSettings = _api.mapgen.Settings.clueSettings;

            // When no clues are found, nothing is picked, an error is logged, and the server spawn
            // block below is skipped.
            var curClues = _api.charactersData.GetClues(_api.levelProgress.pursuerPersona, _api.mapgen.isStartingChapter);

            List<int> pickedClueEntries = new List<int>();

            if (curClues != null)
            {
                // Entry indexes listed in unusedClueIndexes are excluded; the rest are candidates.
                for (int i = 0; i < curClues.entries.Count; i++)
                {
                    if (!_api.levelProgress.unusedClueIndexes.Contains(i))
                    {
                        pickedClueEntries.Add(i);
                    }
                }
            }
            else
            {
                Debug.LogError("Could not find clues for "
                                  + _api.levelProgress.pursuerPersona
                                  + " in level "
                                  + _api.progressData.curLevel);
            }

            List<int> spawningClueEntries = new List<int>();
            int rnum = 0;

            // Draws round(80%) of the candidates with no repeats, rerolling duplicates. Example: 7
            // candidates give RoundToInt(5.6) = 6 distinct entries.
            for (int i = 0; i < (Mathf.RoundToInt(pickedClueEntries.Count * 0.8f)); i++)
            {
                do
                {
                    rnum = UnityEngine.Random.Range(0, pickedClueEntries.Count);
                } while (spawningClueEntries.Contains(pickedClueEntries[rnum]));

                spawningClueEntries.Add(pickedClueEntries[rnum]);
            }

            // Only the server spawns clues: at most clueSettings.total, and never more than the
            // entries drawn.
            if (BoltNetwork.IsServer && curClues != null && curClues.entries.Count > 0)
            {
                for (var i = 0; i < clueSettings.total && i < spawningClueEntries.Count; i++)
                {
                    bool validLocationFound = false;
                    // Each attempt removes the room spot or hall node it tries, so the loop ends
                    // once a clue spawns or both pools are empty.
                    while (!validLocationFound)
                    {
                        if (unusedPositions.Count == 0)
                        {
                            // Once set, noMoreRooms stays set for the remaining clues.
                            noMoreRooms = true;
                        }

                        // An empty hall list ends the search for this clue unless it can still go
                        // to a room spot.
                        if (clueNodesHall.Count == 0 && (noMoreRooms || i >= clueSettings.InRoomCount))
                        {
                            Debug.LogWarning("No More Locations to pick from!");
                            validLocationFound = true;
                        }
                        else if (i < clueSettings.InRoomCount && !noMoreRooms)
                        {
                            // Room clues
                            Transform clueRoomPosition = unusedPositions[UnityEngine.Random.Range(0, unusedPositions.Count)];

                            unusedPositions.Remove(clueRoomPosition);
                            // The first InRoomCount clues use room spots while any remain; later
                            // clues, or these once rooms run out, go to halls.
                            int clueRoomIndex = SpawnCluesAtPosition(-clueRoomPosition.forward, clueRoomPosition.position);

                            if (clueRoomIndex != -1)
                            {
                                var spawnedClue = attachments[clueRoomIndex].GetComponentInChildren<DoodlePhraseController>();
                                spawnedClue.SetMetadata(spawningClueEntries[i]);
                                spawnedClues.Add(clueRoomIndex, spawnedClue);
                                // The clue is parented under the node controller at the room
                                // spot's position.
                                spawnedClue.transform.SetParent(_api.mapgen.GetMapNodeModelController(_api.mapgen.GetMapNode(clueRoomPosition.position)).transform);
                                validLocationFound = true;
                            }
                            else
                            {
                                Debug.LogWarning("cannot put thing at this Room", clueRoomPosition);
                            }
                        }
                        else
                        {
                            // Hall clues
                            MapNode clueNodeHall = clueNodesHall[UnityEngine.Random.Range(0, clueNodesHall.Count)];
                            clueNodesHall.Remove(clueNodeHall);

                            HashSet<Vector3> oneThing = new HashSet<Vector3>();
                            HashSet<Vector3> otherThings = new HashSet<Vector3>();

                            // Gathers world-space offsets to the connected nodes; the first
                            // direction that OtherDirections returns is used as the wall to face.
                            foreach (NodeConnector connectedThing in clueNodeHall.connected)
                            {
                                MapNode otherNode = connectedThing.to;
                                var diff = _api.mapgen.MapSpaceToWorldSpace(otherNode.coordinates) - _api.mapgen.MapSpaceToWorldSpace(clueNodeHall.coordinates);
                                otherThings.Add(diff);
                            }

                            oneThing = Helpers.OtherDirections(otherThings);

                            // The node is already removed from the pool, so the next pass tries
                            // another spot.
                            if (oneThing.Count == 0)
                            {
                                Debug.Log($"Bad Clue Hall picked: {clueNodeHall.model.type}");
                                continue;
                            }

                            var dir = oneThing.ElementAt(0);

                            int clueHallIndex = SpawnCluesAtPosition(dir, clueNodeHall.model.transform.position);

                            if (clueHallIndex != -1)
                            {
                                var spawnedClue = attachments[clueHallIndex].GetComponentInChildren<DoodlePhraseController>();
                                spawnedClue.SetMetadata(spawningClueEntries[i]);
                                spawnedClues.Add(clueHallIndex, spawnedClue);
                                spawnedClue.transform.SetParent(_api.mapgen.GetMapNodeModelController(clueNodeHall).transform);
                                validLocationFound = true;
                            }
                            else
                            {
                                Debug.Log("cannot put thing at this mapnode");
                            }
                        }
                    }
                }

            }

            Debug.Log("total number of free segments: " + freeHalls.Count);

            // Reseeded with the same value as at the start, so decoration does not depend on the
            // draws the server-only clue pass used.
            UnityEngine.Random.InitState(_api.mapgen.ExitNode.seed - 12 + (_api.mapgen.isStartingChapter ? 0 : 1));

            foreach (var hall in freeHalls)
            {
                // Even-length halls switch between the two index pairs every two nodes, odd-length
                // halls every node. Example: n = 6 uses the first pair at 0, 1, 4, 5; n = 5 uses
                // it at 0, 2, 4.
                var n = hall.Count;
                var even = n % 2;
                var attachmentChoices = _api.mapgen.themeResources.wallAttachments;

                var leftIndex = UnityEngine.Random.Range(0, attachmentChoices.Count);
                var rightIndex = UnityEngine.Random.Range(0, attachmentChoices.Count);
                // The alternate index is offset by 1 or 2 in either direction and wrapped.
                // Example: 4 choices, leftIndex 3, offset +2 gives 5, wrapped to 1.
                var otherLeft = Clip(leftIndex + UnityEngine.Random.Range(1, 3) * (UnityEngine.Random.Range(0f, 1f) > .5f ? 1 : -1), attachmentChoices.Count);
                var otherRight = Clip(rightIndex + UnityEngine.Random.Range(1, 3) * (UnityEngine.Random.Range(0f, 1f) > .5f ? 1 : -1), attachmentChoices.Count);
                // With one choice, Clip cannot bring an offset of 2 back into range, so both
                // alternates are set to 0.
                if (attachmentChoices.Count == 1)
                {
                    otherLeft = 0;
                    otherRight = 0;
                }

                // Wall sides come from the first two nodes of the hall, which exist while
                // minSegment is at least 2.
                var dir = (_api.mapgen.MapSpaceToWorldSpace(hall[1]) - _api.mapgen.MapSpaceToWorldSpace(hall[0])).normalized;
                var left = Vector3.Cross(dir, Vector3.up);

                for (var i = 0; i < n; i++)
                {
                    if (even == 0)
                    {
                        if (i % 4 < 2)
                        {
                            SpawnOnWallAtLocation(left, hall[i].model, leftIndex);
                            SpawnOnWallAtLocation(-left, hall[i].model, rightIndex);
                        }
                        else
                        {
                            SpawnOnWallAtLocation(left, hall[i].model, otherLeft);
                            SpawnOnWallAtLocation(-left, hall[i].model, otherRight);
                        }
                    }
                    else if (i % 2 == 0)
                    {
                        SpawnOnWallAtLocation(left, hall[i].model, leftIndex);
                        SpawnOnWallAtLocation(-left, hall[i].model, rightIndex);
                    }
                    else
                    {
                        SpawnOnWallAtLocation(left, hall[i].model, otherLeft);
                        SpawnOnWallAtLocation(-left, hall[i].model, otherRight);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps by one period only, so the result is in range for index in [-max, 2*max). Example:
        /// Clip(-1, 4) = 3 and Clip(5, 4) = 1.
        /// </summary>
        int Clip(int index, int max)
        {
            if (index < 0)
            {
                return index + max;
            }
            else if (index >= max)
            {
                return index - max;
            }
            return index;
        }

        /// <summary>
        /// Server only. Casts a ray from 16 units above position with a reach of 0.75 of a map
        /// block, and spawns a networked clue facing the hit normal only if the hit is on the
        /// Doodle layer. Returns its random key, or -1.
        /// </summary>
        int SpawnCluesAtPosition(Vector3 wallDir, Vector3 position)
        {
            if (!BoltNetwork.IsServer) return -1;

            var top = Vector3.up * 16f;
            var source = position + top;

            var hit = new RaycastHit();
            var ray = new Ray(source, wallDir);
            if (Physics.Raycast(ray, out hit, _api.mapgen.MapBlockUnit * .75f))
            {
                if (hit.transform.gameObject.layer != LayerMask.NameToLayer("Doodle")) return -1;

                BoltEntity attach = BoltNetwork.Instantiate(BoltPrefabs.DoodleCluePhrase, hit.point, Quaternion.LookRotation(hit.normal));
                attach.transform.SetParent(_api.mapgen.mapRootTransform);
                attach.BroadcastMessage("Setup", SendMessageOptions.DontRequireReceiver);
                // The key draw also advances Random, which changes later picks in the same pass.
                int result = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
                attachments[result] = attach.gameObject;



                return result;
            }
            else
            {
                Debug.LogWarning("Clue placement raycasting could not hit anything.");
                return -1;
            }

        }

        /// <summary>
        /// Like SpawnCluesAtPosition, but with half a block of reach and a local Instantiate,
        /// parented to the node controller at position.
        /// </summary>
        int SpawnOnWallAtLocation(Vector3 wallDir, Vector3 position, GameObject prefab)
        {
            var top = Vector3.up * 16f;

            var source = position + top;

            var hit = new RaycastHit();
            var ray = new Ray(source, wallDir);
            if (Physics.Raycast(ray, out hit, _api.mapgen.MapBlockUnit / 2f))
            {
                if (hit.transform.gameObject.layer != LayerMask.NameToLayer("Doodle")) return -1;

                var attach = Instantiate(prefab, hit.point, Quaternion.LookRotation(hit.normal));
                var mapNodeModel = _api.mapgen.GetMapNodeModelController(_api.mapgen.GetMapNode(position));
                attach.transform.SetParent(mapNodeModel.transform);
                attach.BroadcastMessage("Setup", SendMessageOptions.DontRequireReceiver);
                int result = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
                attachments[result] = attach;

                return result;
            }
            return -1;
        }

        /// <summary>
        /// Skips a wall when a furniture piece's forward is within 10 degrees of -wallDir. Hall
        /// nodes cast from their centre; other nodes cast from a random nav node, which uses a
        /// Random draw.
        /// </summary>
        int SpawnOnWallAtLocation(Vector3 wallDir, MapNodeModelController mod, int index)
        {
            // check if front has furnitures
            var furnitures = mod.furnitures;
            if (furnitures.Count > 0)
            {
                // if there's a bookshelf, etc, dont place any fixtures
                foreach (var furniture in furnitures)
                {
                    if (Vector3.Angle(-wallDir, furniture.transform.forward) < 10f)
                    {
                        return -1;
                    }
                }
            }

            var position = mod.transform.position;
            bool isEntranceNode = (_api.mapgen.GetMapNode(mod.transform.position).type == NodeType.Hall);

            if (!isEntranceNode)
            {
                position = mod.navNodes[UnityEngine.Random.Range(0, mod.navNodes.Count)].transform.position;
            }

            var prefab = _api.mapgen.themeResources.wallAttachments[index];
            return SpawnOnWallAtLocation(wallDir, position, prefab);
        }

        void OnDrawGizmos()
        {
            foreach (var hall in freeHalls)
            {
                var prv = hall[0];
                for (int i = 1; i < hall.Count; i++)
                {
                    var curr = _api.mapgen.MapSpaceToWorldSpace(prv);
                    var next = _api.mapgen.MapSpaceToWorldSpace(hall[i]);

                    Gizmos.color = Color.black;
                    Gizmos.DrawLine(curr + Vector3.up * 10f, next + Vector3.up * 10f);
                    prv = hall[i];
                }
            }
        }
    }
}

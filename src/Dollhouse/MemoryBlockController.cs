/*
 * Places illusion walls and deathtraps on a generated map and moves walls to new spots on request,
 * seeding UnityEngine.Random from the map settings seed so that placement repeats for a given
 * seed. PopulateTraps swaps randomly chosen archways for trap prefabs until the trap-to-archway
 * ratio passes a threshold. PopulateIllusionWalls collects evenly spaced candidate hall nodes,
 * instantiates walls at some of them, and records which node each wall occupies. FindSpotFor moves
 * a wall by trading its node for a free one, using the same unused and used placement collections.
 * ApplyFlash removes the walls and traps the player's camera can see and totals their experience,
 * and OnLevelUnload clears all of this state. Start must run before the other methods, because
 * they all read _api.
 */
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Dollhouse
{
    public class MemoryBlockController : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; every other method reads the map generator and the players through it.
        /// </summary>
        private DollhouseAPI _api;

        /// <summary>
        /// Rebuilt on each PopulateTraps call; a wall-mounted trap is removed from it when no
        /// archway can take that trap.
        /// </summary>
        private List<GameObject> allowedTrapPrefabs;

        #region Inspector Variables
        [Header("Wall Section")]
        [SerializeField, Range(2, 20)] private int acceptableHallDistanceBetweenBlocks = 7;
        [SerializeField] private IllusionWallType[] wallTypes = new IllusionWallType[] {
            IllusionWallType.Fake, IllusionWallType.FlashOnce, IllusionWallType.FlashOnceNoFadeIn, IllusionWallType.FlashMulti, IllusionWallType.FlashMultNoFadeIn, IllusionWallType.Solid
        };
        /// <summary>
        /// Parallel to wallTypes: GetWallExp returns wallExp[i] for the first i whose wallTypes[i]
        /// matches, e.g. FlashMulti at index 3 gives 5.
        /// </summary>
        [SerializeField] private int[] wallExp = new int[] { 0, 5, 10, 5, 10, 0 };

        [Header("Trap Section")]
        [SerializeField] private List<GameObject> trapPrefabs = new List<GameObject>();
        /// <summary>
        /// Used as the trap-to-archway ratio unless the map settings override it.
        /// </summary>
        [SerializeField, Range(0, 1)] private float defaultTrapPercentage = 0.3f;
        [SerializeField, Range(0, 10)] private int flashedTrapExp = 2;
        #endregion

        private List<MemoryBlockLogic> blockList = new List<MemoryBlockLogic>();
        /// <summary>
        /// Blocks that have a FindSpotFor coroutine running, so that a block is never relocated by
        /// two coroutines at once.
        /// </summary>
        private HashSet<MemoryBlockLogic> askingForSpot = new HashSet<MemoryBlockLogic>();
        /// <summary>
        /// Candidate hall nodes that currently hold no wall; FindSpotFor takes nodes from this list
        /// and returns them to it.
        /// </summary>
        private List<MapNode> unusedWallPlacements = new List<MapNode>();
        /// <summary>
        /// Node that each placed wall stands on, so that relocation can hand the old node back to
        /// the unused list.
        /// </summary>
        private Dictionary<MemoryBlockLogic, MapNode> usedWallPlacements = new Dictionary<MemoryBlockLogic, MapNode>();

        private List<DeathtrapController> trapList = new List<DeathtrapController>();

        public IEnumerable<MemoryBlockLogic> Blocks => blockList;
        public IEnumerable<DeathtrapController> Traps => trapList;

        void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.wallBlocks = this;
            _api.LevelUnloadProcessEvent += OnLevelUnload;
        }

        /// <summary>
        /// Adds a trap to the list ApplyFlash checks; a trap already in the list is not added
        /// again.
        /// </summary>
        public void Register(DeathtrapController trap)
        {
            if (!trapList.Contains(trap))
            {
                trapList.Add(trap);
            }
        }

        public IEnumerator PopulateTraps()
        {
            // Traps are placed only in single player, and never on the Hell theme or when no
            // prefabs are assigned.
            if (!_api.gameManager.IsSinglePlayer) yield break;
            if (trapPrefabs.Count == 0 || _api.mapgen.CurMapTheme == MapThemeType.Hell) yield break;

            // Initialize random state.
            UnityEngine.Random.InitState(_api.mapgen.Settings.seed - 16);
            // Archways within 8 map block units of the start or exit node are never turned into
            // traps.
            List<ArchwayController> unusedArchways = _api.mapgen.archways.ToList();
            unusedArchways = unusedArchways.Where(arch =>
            {
                bool closeToStart = Vector3.Distance(_api.mapgen.MapSpaceToWorldSpace(_api.mapgen.StartNode), arch.transform.position) < _api.mapgen.MapBlockUnit * 8f;
                bool closeToEnd = Vector3.Distance(_api.mapgen.MapSpaceToWorldSpace(_api.mapgen.ExitNode), arch.transform.position) < _api.mapgen.MapBlockUnit * 8f;
                return (!closeToStart & !closeToEnd);
            }).ToList();
            // Held as a float so that the ratio in the loop below is not integer division.
            float totalArchwayCount = unusedArchways.Count;
            float totalTrapCount = 0;

            {
                allowedTrapPrefabs = new List<GameObject>();
                foreach (var trap in trapPrefabs)
                {
                    var tcom = trap.GetComponent<DeathtrapController>();
                    // Ceiling trap types are skipped on Hollywood and Hedge maps; any other prefab
                    // is kept only if the settings allow its type.
                    if (_api.mapgen.CurMapTheme == MapThemeType.Hollywood || _api.mapgen.CurMapTheme == MapThemeType.Hedge)
                    {
                        if (tcom.type == TrapType.CeilingDrop || tcom.type == TrapType.CeilingSwing)
                            continue;
                    }
                    if (_api.mapgen.Settings.allowedTrapTypes.Contains(tcom.type))
                    {
                        allowedTrapPrefabs.Add(trap);
                    }
                }
            }
            if (allowedTrapPrefabs.Count == 0) yield break;

            // Do work.
            float archToTrapPercentage = _api.mapgen.Settings.overrideArchwayToTrapPercentage ? _api.mapgen.Settings.archwayToTrapPercentage : defaultTrapPercentage;
            // The ratio is checked before each placement, so it can end one trap past the target:
            // with 10 archways and 0.3, 3/10 still passes, a 4th trap is placed, and 4/10 stops
            // the loop.
            while (totalTrapCount / totalArchwayCount <= archToTrapPercentage && unusedArchways.Count > 0 && allowedTrapPrefabs.Count > 0)
            {
                int pickedTrapId = UnityEngine.Random.Range(0, allowedTrapPrefabs.Count);
                int pickedId = UnityEngine.Random.Range(0, unusedArchways.Count);
                ArchwayController pickedArch = unusedArchways[pickedId];
                var pickedTrapType = allowedTrapPrefabs[pickedTrapId].GetComponent<DeathtrapController>().type;
                // Wall-mounted types need an archway whose eight neighbouring map nodes include no
                // Room node, so the archway is picked again from those that qualify.
                if (pickedTrapType == TrapType.WallBlades || pickedTrapType == TrapType.WallSpears || pickedTrapType == TrapType.HarderWallBlades)
                {
                    // Make sure this decoration is primed for this type of trap
                    List<ArchwayController> validDecos = unusedArchways.Where(arch =>
                    {
                        Vector2 mapSpace = _api.mapgen.WorldSpaceToMapSpace(arch.transform.position);
                        for (int x = -1; x <= 1; x++)
                        {
                            for (int y = -1; y <= 1; y++)
                            {
                                if (x == 0 && y == 0) continue;
                                // Neighbours beyond the map edge are skipped instead of being
                                // counted as rooms.
                                if (mapSpace.x + x < 0 || mapSpace.x + x >= _api.mapgen.Dimension.x || mapSpace.y + y < 0 || mapSpace.y + y >= _api.mapgen.Dimension.y) continue;
                                var n = _api.mapgen.GetMapNode(Mathf.RoundToInt(mapSpace.x) + x, Mathf.RoundToInt(mapSpace.y) + y);
                                if (n.type == NodeType.Room) return false;
                            }
                        }
                        return true;
                    }).ToList();

                    // When no archway fits, this prefab leaves the pool and the loop tries again
                    // with the others.
                    if (validDecos.Count == 0)
                    {
                        allowedTrapPrefabs.RemoveAt(pickedTrapId);
                        continue;
                    }
                    pickedId = UnityEngine.Random.Range(0, validDecos.Count);
                    pickedArch = validDecos[pickedId];
                }

                GameObject trapInstance = Instantiate(allowedTrapPrefabs[pickedTrapId], pickedArch.transform.position, pickedArch.transform.rotation);
                // The trap takes the archway's place in the hierarchy; the archway is then hidden
                // and leaves the pool.
                trapInstance.transform.SetParent(pickedArch.transform.parent);

                unusedArchways.Remove(pickedArch);
                pickedArch.gameObject.SetActive(false);
                totalTrapCount++;
                // Every third trap waits for the end of the frame, and Random.state is saved and
                // restored around that wait so that other code using UnityEngine.Random during the
                // frame cannot shift this seeded sequence.
                if (totalTrapCount % 3 == 0)
                {
                    var tempState = UnityEngine.Random.state;
                    yield return new WaitForEndOfFrame();
                    UnityEngine.Random.state = tempState;
                }
            }
            yield break;
        }

        public IEnumerator PopulateIllusionWalls()
        {
            yield return new WaitForEndOfFrame();
            if (_api.mapgen.CurMapTheme == MapThemeType.Hell) yield break;
            if (_api.mapgen.Settings.allowedWallTypes.Count == 0) yield break;

            // Initialize random state.
            UnityEngine.Random.InitState(_api.mapgen.Settings.seed - 756);
            MapNode startNode = _api.mapgen.GetRandomHallNode();
            // A candidate must be at least 8 map units from the start and exit nodes, more than 36
            // world units from every archway, and have a model and three or more connections, and
            // it must not be a big hall whose every neighbour is a big hall, a dead end, or behind
            // a door.
            unusedWallPlacements = _api.mapgen.EvenlySpacedMapNodes(startNode, acceptableHallDistanceBetweenBlocks, node =>
            {
                var worldSpace = _api.mapgen.MapSpaceToWorldSpace(node);
                bool closeToStart = Vector2.Distance(_api.mapgen.StartNode.coordinates, node.coordinates) < 8;
                bool closeToEnd = Vector2.Distance(_api.mapgen.ExitNode.coordinates, node.coordinates) < 8;

                if (closeToStart || closeToEnd) return false;
                foreach (ArchwayController arch in _api.mapgen.archways)
                {
                    if (Vector3.Distance(worldSpace, arch.transform.position) <= 36f)
                    {
                        return false;
                    }
                }
                if (node.model != null && node.connected.Count >= 3)
                {
                    if (node.isBigHall && node.connected.All(n => n.to.isBigHall || n.to.connected.Count == 1 || n.type == PathType.Door))
                        return false;
                    else
                        return true;
                }
                return false;
            });

            Debug.Log("Total possible fake wall placement locations: " + unusedWallPlacements.Count);
            if (unusedWallPlacements.Count <= 0) yield break;
            if (_api.mapgen.themeResources.wallIllusionSolid == null) yield break;

            // The bound is checked against the shrinking list: with 5 candidates and a high
            // illusionWallCount, walls go in at i=0 (5 left, then 4) and i=1 (then 3), then 2 <
            // 3-1 fails, giving 2 walls and leaving spare nodes for relocation.
            for (int i = 0; i < unusedWallPlacements.Count - 1 && i < _api.mapgen.Settings.illusionWallCount; i++)
            {
                MapNode pickedWall = unusedWallPlacements[UnityEngine.Random.Range(0, unusedWallPlacements.Count)];
                unusedWallPlacements.Remove(pickedWall);

                // Determine rotation.
                List<NodeConnector> possibles = new List<NodeConnector>(pickedWall.connected);
                // A wall spans a non-door connection to a hall that is not big; a node without one
                // is dropped and does not count towards the total.
                possibles.RemoveAll(n => n.type == PathType.Door || n.to.isBigHall);
                if (possibles.Count == 0)
                {
                    --i;
                    continue;
                }
                MapNode possibleHall = possibles[UnityEngine.Random.Range(0, possibles.Count)].to;
                Vector3 wallDir = possibleHall.model.transform.position - pickedWall.model.transform.position;
                // Faces along the connection, then turns 90° about the vertical axis; the wall
                // sits midway between the two node models.
                Quaternion wallRotation = Quaternion.LookRotation(wallDir.normalized, Vector3.up) * Quaternion.AngleAxis(90, Vector3.up);
                Vector3 wallPosition = Vector3.Lerp(pickedWall.model.transform.position, possibleHall.model.transform.position, 0.5f);

                // Actually create the wall and set its properties.
                var wallObj = Instantiate(_api.mapgen.themeResources.wallIllusionSolid, wallPosition, wallRotation);
                wallObj.transform.SetParent(_api.mapgen.mapRootTransform);
                var wallCom = wallObj.GetComponent<MemoryBlockLogic>();
                wallCom.Setup();
                blockList.Add(wallCom);
                // Records the node so that FindSpotFor can free it when this wall moves.
                usedWallPlacements.Add(wallCom, pickedWall);
            }

            // On tutorial maps every wall is sent away fully as soon as it has been placed.
            if (_api.mapgen.isTutorial)
            {
                foreach (var block in blockList)
                {
                    block.GoAway(fully: true);
                }
            }
        }

        /// <summary>
        /// Linear search over the parallel arrays; a type that is not listed gives 0.
        /// </summary>
        public int GetWallExp(IllusionWallType type)
        {
            for (int i = 0; i < wallTypes.Length; i++)
            {
                if (wallTypes[i] == type)
                    return wallExp[i];
            }
            return 0;
        }

        /// <summary>
        /// Wall objects are destroyed, while traps are only dropped from the list.
        /// </summary>
        void OnLevelUnload()
        {
            unusedWallPlacements.Clear();
            usedWallPlacements.Clear();
            askingForSpot.Clear();
            foreach (var block in blockList) Destroy(block.gameObject);
            blockList.Clear();
            trapList.Clear();
        }

        /// <summary>
        /// Returns true when a relocation starts and false when one is already running for this
        /// block.
        /// </summary>
        public bool AskForNewPlacement(MemoryBlockLogic block)
        {
            if (!askingForSpot.Contains(block))
            {
                askingForSpot.Add(block);
                StartCoroutine(FindSpotFor(block));
                return true;
            }

            return false;
        }

        /// <summary>
        /// A wall or trap counts only if it is inside the camera viewport and visible past
        /// occluders, with layer 2 and the Doodle layer left out of the mask. The result is the sum
        /// of their experience: one FlashMulti wall and two traps with default values give 5 + 2 +
        /// 2 = 9.
        /// </summary>
        public int ApplyFlash(PlayerController.PlayerController pCon)
        {
            int exp = 0;
            Camera cam = pCon.mainCamera;
            foreach (MemoryBlockLogic block in blockList)
            {
                if (block.wallRenderer.IsInViewportOf(cam))
                {
                    if (block.wallCollider.IsVisibleFrom(cam, ~(1 << 2 | 1 << LayerMask.NameToLayer("Doodle"))))
                    {
                        block.GoAway(false, true);
                        exp += GetWallExp(block.type);
                    }
                }
            }
            foreach (DeathtrapController trap in trapList)
            {
                if (trap.GetComponentInChildren<Renderer>(true).IsInViewportOf(cam))
                {
                    if (trap.GetComponent<Rigidbody>().IsVisibleFrom(cam, ~(1 << 2 | 1 << LayerMask.NameToLayer("Doodle"))))
                    {
                        trap.GoAway();
                        exp += flashedTrapExp;
                    }
                }
            }
            return exp;
        }

        /// <summary>
        /// Hides the block's doodles, waits one second, then checks every 0.25 seconds until some
        /// free node qualifies.
        /// </summary>
        IEnumerator FindSpotFor(MemoryBlockLogic block)
        {
            var doodleControllers = block.GetComponentsInChildren<DoodleController>(true);
            foreach (DoodleController dc in doodleControllers) dc.state.Hide();

            yield return new WaitForSeconds(1f);

            List<MapNode> goodSpots = new List<MapNode>();
            while (goodSpots.Count == 0)
            {
                goodSpots = unusedWallPlacements.Where(t =>
                {
                    bool lookingAtIt = Helpers.WithinFOV(_api.localPlayer.playerCam, _api.mapgen.GetMapNodeModelController(t).gameObject, 1f);
                    // True when the node's model is within 102.4 world units of the local player.
                    bool inWayOfItem = Vector3.Distance(_api.localPlayerEntity.transform.position, _api.mapgen.GetMapNodeModelController(t).transform.position) < 102.4f;
                    foreach (ArchwayController arch in _api.mapgen.archways)
                    { // if not within a certain range of 18 units, add it to valid placements
                        if (Vector3.Distance(_api.mapgen.MapSpaceToWorldSpace(t), arch.transform.position) < 18f)
                        {
                            return false;
                        }
                    }
                    // Later steps pick a connection that is not a door and does not lead to a big
                    // hall, so nodes without one are rejected here.
                    if (!t.connected.Any(n => n.type != PathType.Door && !n.to.isBigHall)) return false;
                    // The same as "not near the player, or not in view": a nearby node qualifies
                    // only while the player is not looking at it.
                    return (!lookingAtIt && inWayOfItem) || !inWayOfItem;
                }).ToList();

                yield return new WaitForSeconds(.25f);
                // After the wait, nodes taken in the meantime by another relocation are dropped.
                goodSpots.RemoveAll(n => !unusedWallPlacements.Contains(n));
            }

            // Place wall in new location
            var curNode = usedWallPlacements[block];
            usedWallPlacements.Remove(block);

            var selected = goodSpots[UnityEngine.Random.Range(0, goodSpots.Count)];
            unusedWallPlacements.Remove(selected);
            usedWallPlacements.Add(block, selected);

            List<NodeConnector> connections = new List<NodeConnector>(selected.connected);
            connections.RemoveAll(n => n.type == PathType.Door || n.to.isBigHall);
            // The filter above required such a connection, so this list is not empty.
            var endNode = connections[UnityEngine.Random.Range(0, connections.Count)].to;

            Vector3 direction = endNode.model.transform.position - selected.model.transform.position;
            Quaternion rotation = Quaternion.LookRotation(direction.normalized, Vector3.up) * Quaternion.AngleAxis(90, Vector3.up);
            Vector3 position = Vector3.Lerp(selected.model.transform.position, endNode.model.transform.position, 0.5f);

            block.transform.position = position;
            block.transform.rotation = rotation;

            block.Setup();

            unusedWallPlacements.Add(curNode);
            askingForSpot.Remove(block);
            yield break;
        }
    }
}

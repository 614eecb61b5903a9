/*
 * Keeps only the map pieces around the tracked viewpoint rendered and audible. Init caches
 * per-model renderers, particle systems, mirrors, light controllers and movers for every room and
 * every hall reachable from the start node, then hides everything and shows only what the head
 * trackee's node can see. Each frame Update checks the registered trackees' nodes and the local
 * player's swap state. On a change it recomputes the visible set with GetUpdatedNodes and toggles
 * only the differences against the previous sets, for visible nodes, nearby nodes and occluded
 * sounds. Register must run before Init, because Init indexes lastKnownNode by headTrackee.
 */
using Dollhouse.Mapgen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.Utility;

namespace Dollhouse
{
    public class RenderingOptimizationController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start and dereferenced by almost every method, so Init, Register and Update
        /// all rely on Start having already run.
        /// </summary>
        private DollhouseAPI _api;
        /// <summary>
        /// When true, hall mesh renderers on the "Floor" layer are never cached, so Renderer-mode
        /// culling leaves them visible; room renderers are cached without this filter.
        /// </summary>
        [SerializeField] private bool removeFloorTiles = true;
        /// <summary>
        /// When true, DisableNodes and EnableNodes never call SetAble on light controllers. The
        /// light step sits inside the Renderer-mode branch, so GameObject mode skips it either way.
        /// </summary>
        [SerializeField] private bool ignoreLightControllers = true;
        /// <summary>
        /// Makes Init stop before any culling, sound or particle work and before isRunning is set,
        /// so Update never acts; DisableNodes and EnableNodes also return at once.
        /// </summary>
        [SerializeField] private bool debugDisable;
        /// <summary>
        /// GameObject deactivates whole node objects and has no separate near pass. Renderer
        /// toggles renderers and particle objects in the main pass, and toggles particle playback,
        /// mirrors and movers in the near pass.
        /// </summary>
        public enum CullMode {GameObject, Renderer}
        [SerializeField] private CullMode cullMode;
        /// <summary>
        /// Map themes for which GetUpdatedNodes drops rooms behind closed doors and halls farther
        /// than 170 units; Init reads it once per level into cullDoorsOnceClosed.
        /// </summary>
        [SerializeField] private List<MapThemeType> closedDoorWhiteList = new List<MapThemeType>();
        private bool cullDoorsOnceClosed;
        /// <summary>
        /// The transform whose node decides visibility and sound. Register sets it for a
        /// non-monster "Player", and Update moves it to another trackee when the swap state
        /// changes.
        /// </summary>
        private Transform headTrackee;
        public Vector3 PerspectivePosition { get { return headTrackee == null ? Vector3.zero : headTrackee.position; } }
        public Vector3 PerspectiveDirection { get { return headTrackee == null ? Vector3.forward : headTrackee.forward; } }
        public Transform PerspectiveHeadTransform {
            get {
                if (headTrackee == null) return null;
                // Searches inactive children too; if no Animator is found, the trackee's own
                // transform stands in for the head.
                var animator = headTrackee.GetComponentInChildren<Animator>(true);
                return animator != null ? animator.GetBoneTransform(HumanBodyBones.Head) : headTrackee;
            }
        }
        /// <summary>
        /// Radius in world units for the near pass. At the default of 72, a visible node whose
        /// transform is 80 units from the head trackee stays rendered, but its particles, mirrors
        /// and movers are turned off in Renderer mode.
        /// </summary>
        [SerializeField] [Range(0, 200)] private float nearCullDistance = 72f;
        /// <summary>
        /// Swap flag seen on the previous Update; a difference from the current flag forces a
        /// recompute and a new head trackee.
        /// </summary>
        private bool cachedSwapState;
        /// <summary>
        /// Every model cached by Init. Update does nothing while this set is empty.
        /// </summary>
        private HashSet<MapNodeModelController> allNodes = new HashSet<MapNodeModelController>();
        private HashSet<Transform> trackees = new HashSet<Transform>();
        /// <summary>
        /// Node per trackee. Register and Init may store a room node or null here, but Update only
        /// ever writes non-null hall-type nodes.
        /// </summary>
        private Dictionary<Transform, MapNode> lastKnownNode = new Dictionary<Transform, MapNode>();
        private HashSet<Transform> isMonster = new HashSet<Transform>();
        /// <summary>
        /// Per-model caches filled by Init. DisableNodes and EnableNodes index them directly, so a
        /// model that Init did not cache throws KeyNotFoundException.
        /// </summary>
        private Dictionary<MapNodeModelController, HashSet<Renderer>> renderersOf = new Dictionary<MapNodeModelController, HashSet<Renderer>>();
        private Dictionary<MapNodeModelController, DoorController> doorsOf = new Dictionary<MapNodeModelController, DoorController>();
        private Dictionary<MapNodeModelController, HashSet<ParticleSystem>> particlesOf = new Dictionary<MapNodeModelController, HashSet<ParticleSystem>>();
        private Dictionary<MapNodeModelController, HashSet<MirrorReflection>> mirrorsOf = new Dictionary<MapNodeModelController, HashSet<MirrorReflection>>();
        private Dictionary<MapNodeModelController, HashSet<LightController>> lightsOf = new Dictionary<MapNodeModelController, HashSet<LightController>>();
        private Dictionary<MapNodeModelController, HashSet<AutoMoveAndRotate>> moversOf = new Dictionary<MapNodeModelController, HashSet<AutoMoveAndRotate>>();
        /// <summary>
        /// Set true only at the end of Init and false on level unload; Update is inert while it is
        /// false.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Set by Refresh so the next Update recomputes visibility even when no trackee moved.
        /// </summary>
        private bool needToRefresh;
        //Old sets for comparison
        private HashSet<MapNodeModelController> oldNodes = new HashSet<MapNodeModelController>();
        /// <summary>
        /// Near set applied on the previous recompute; Init leaves it empty, so the first recompute
        /// in Update enables the whole near set.
        /// </summary>
        private HashSet<MapNodeModelController> oldNears = new HashSet<MapNodeModelController>();
        /// <summary>
        /// Sounds enabled on the previous recompute; Update disables and enables only the
        /// difference against this set.
        /// </summary>
        private HashSet<OccludedEffect> oldSounds = new HashSet<OccludedEffect>();
        /// <summary>
        /// Raised with a copy of each new non-empty visible set. It is invoked without a null
        /// check, so a subscriber must be attached before Update first recomputes.
        /// </summary>
        public Action<HashSet<MapNodeModelController>> ChangedPerspective;

        /// <summary>
        /// Publishes this component as the API's optimizer and hooks OnLevelUnload so that caches
        /// reset between levels. It does not call Init.
        /// </summary>
        private IEnumerator Start()
        {
            _api = DollhouseAPI.Instance;
            _api.optimizer = this;
            _api.LevelUnloadProcessEvent += OnLevelUnload;

            if (_api.mapgen == null)
                yield break;
        }

        /// <summary>
        /// Stops Update and forgets all trackees and caches, so trackees must be registered again
        /// and Init run again for the next level.
        /// </summary>
        public void OnLevelUnload() {
            isRunning = false;
            cachedSwapState = false;
            headTrackee = null;
            trackees.Clear();
            lastKnownNode.Clear();
            oldNodes.Clear();
            oldNears.Clear();
            oldSounds.Clear();
            allNodes.Clear();
            renderersOf.Clear();
            doorsOf.Clear();
            particlesOf.Clear();
            mirrorsOf.Clear();
            lightsOf.Clear();
            moversOf.Clear();
        }

        /// <summary>
        /// Has no yield return, so when it runs as a coroutine all of its work happens in the first
        /// step.
        /// </summary>
        public IEnumerator Init()
        {
            Debug.Log("Starting optimizer.");
            //checks whitelist
            cullDoorsOnceClosed = closedDoorWhiteList.Contains(_api.mapgen.CurMapTheme);

            // allNodes is replaced, but the per-model dictionaries are only overwritten key by
            // key, so entries for models from earlier calls stay unless OnLevelUnload cleared
            // them.
            allNodes = new HashSet<MapNodeModelController>();
            oldNodes.Clear();
            oldNears.Clear();
            oldSounds.Clear();

            //Cache Renderers
            foreach (var room in _api.mapgen.Rooms)
            {
                // Rooms cache only the renderers under active children, while particle systems,
                // mirrors and movers include inactive children.
                allNodes.Add(room.model);
                renderersOf[room.model] = new HashSet<Renderer>(room.model.GetComponentsInChildren<MeshRenderer>());
                renderersOf[room.model].UnionWith(room.model.GetComponentsInChildren<ParticleSystemRenderer>());
                renderersOf[room.model].UnionWith(room.model.GetComponentsInChildren<SkinnedMeshRenderer>());
                particlesOf[room.model] = new HashSet<ParticleSystem>(room.model.GetComponentsInChildren<ParticleSystem>(true));
                mirrorsOf[room.model] = new HashSet<MirrorReflection>(room.model.GetComponentsInChildren<MirrorReflection>(true));
                lightsOf[room.model] = new HashSet<LightController>(room.model.lightControllers);
                moversOf[room.model] = new HashSet<AutoMoveAndRotate>(room.model.GetComponentsInChildren<AutoMoveAndRotate>(true));
            }

            // Breadth-first walk from the start node across halls only. A node can be queued twice
            // before it is visited, so the visited check is done when the node is dequeued.
            MapNode startNode = _api.mapgen.StartNode;
            List<MapNode> queue = new List<MapNode>();
            HashSet<MapNode> visited = new HashSet<MapNode>();
            queue.Add(startNode);
            while (queue.Count > 0)
            {
                startNode = queue[0];
                queue.RemoveAt(0);
                if (visited.Contains(startNode))
                {
                    continue;
                }
                visited.Add(startNode);
                // Only hall nodes are cached and expanded. If the start node is not a hall, the
                // walk ends at once and only rooms are cached.
                if (startNode.type == NodeType.Hall)
                {
                    allNodes.Add(startNode.model);
                    MeshRenderer[] meshRs = startNode.model.GetComponentsInChildren<MeshRenderer>();

                    SkinnedMeshRenderer[] skinnedMeshRs =
                        startNode.model.GetComponentsInChildren<SkinnedMeshRenderer>();
                    ParticleSystemRenderer[] psRs =
                        startNode.model.GetComponentsInChildren<ParticleSystemRenderer>();
                    if (removeFloorTiles)
                    {
                        // NameToLayer is evaluated for each renderer. If no "Floor" layer exists
                        // it returns -1, and no renderer is removed.
                        meshRs = meshRs.Where(t => t.gameObject.layer != LayerMask.NameToLayer("Floor")).ToArray();
                    }
                    renderersOf[startNode.model] = new HashSet<Renderer>(meshRs);
                    renderersOf[startNode.model].UnionWith(skinnedMeshRs);
                    renderersOf[startNode.model].UnionWith(psRs);
                    if (startNode.model.HasDoor())
                    {
                        doorsOf[startNode.model] = startNode.model.door;
                    }
                    // Unlike rooms, halls cache particle systems and mirrors only from active
                    // children; movers still include inactive ones.
                    particlesOf[startNode.model] = new HashSet<ParticleSystem>(startNode.model.GetComponentsInChildren<ParticleSystem>());
                    mirrorsOf[startNode.model] = new HashSet<MirrorReflection>(startNode.model.GetComponentsInChildren<MirrorReflection>());
                    lightsOf[startNode.model] = new HashSet<LightController>(startNode.model.lightControllers);
                    moversOf[startNode.model] = new HashSet<AutoMoveAndRotate>(startNode.model.GetComponentsInChildren<AutoMoveAndRotate>(true));

                    int numberOfConnections = startNode.connected.Count;
                    for (int i = 0; i < numberOfConnections; i++)
                    {
                        // Room neighbours are never queued, because the room loop above already
                        // cached them.
                        if (!visited.Contains(startNode.connected[i].to) && startNode.connected[i].to.type != NodeType.Room)
                            queue.Add(startNode.connected[i].to);
                    }
                }
            }

            // Refreshes every non-head trackee to its current node when one is found. The head
            // keeps the node that Register recorded, because the sound and visibility steps below
            // depend on it.
            foreach (var trackee in trackees)
            {
                startNode = _api.mapgen.GetMapNode(trackee.position);
                if (trackee != headTrackee && lastKnownNode[trackee] != startNode && startNode != null)
                    lastKnownNode[trackee] = startNode;
            }

            // sloppy solution for an issue where once you switch rooms there's no other nodes that register you moving
            // to the soon to be new active room, and when you move there's no update
            // so apparently reloading the game fixes this, but not every case...
            if (_api.mapgen.isFinalLevel) lastKnownNode[headTrackee] = _api.mapgen.StartNode;
            if (debugDisable) yield break;

            // Inside a room, the first visible set is just that room's model and the model of the
            // hall at its hallSpace, whatever the room's visibleNodes hold.
            if (lastKnownNode[headTrackee].type == NodeType.Room)
            {
                var visibleNodes = new HashSet<MapNodeModelController>()
                    {
                        lastKnownNode[headTrackee].containedInRoom.model,
                        _api.mapgen.GetMapNode(lastKnownNode[headTrackee].containedInRoom.hallSpace).model,
                    }
                    ;
                // Disabling everything before enabling the visible set makes sure no piece stays
                // shown from an earlier state. The near pair then does the same for particles,
                // mirrors and movers.
                DisableNodes(allNodes);
                EnableNodes(visibleNodes);
                DisableNodes(allNodes, true);
                EnableNodes(visibleNodes, true);
                oldNodes = visibleNodes;
            }
            else
            {
                // forceIncludeRooms skips the door and distance filter, so the first set is the
                // head node's full visibleNodes, plus the surrounding nodes of other trackees in
                // GameObject mode.
                var updatedNodes = GetUpdatedNodes(false, true);
                DisableNodes(allNodes);
                EnableNodes(updatedNodes);
                DisableNodes(allNodes, true);
                EnableNodes(updatedNodes, true);
                oldNodes = updatedNodes;
            }

            //Disable Sounds
            OccludedEffect[] hearableNodes = FindObjectsOfType<OccludedEffect>();
            foreach (var sound in hearableNodes)
            {
                if (sound == null)
                    continue;
                if (sound.isIgnoredByOptimizer)
                    continue;
                sound.enabled = false;
            }
            //Enable Appropriate Sounds
            oldSounds = lastKnownNode[headTrackee].hearableNodes;
            foreach (var sound in oldSounds)
            {
                if (sound == null)
                    continue;
                sound.enabled = true;
            }
            //Enables particles
            UpdateParticlesState(true);

            isRunning = true;
        }

        /// <summary>
        /// Each frame it updates trackee nodes, handles a swap by picking a new head, and on any
        /// change applies the new visible, near and sound sets as differences.
        /// </summary>
        private void Update()
        {
            if (!isRunning || allNodes.Count == 0)
                return;
            bool changedTrackeeRoom = false;
            // Room nodes are skipped, so a trackee that walks into a room keeps the last hall it
            // stood in as its known node.
            if (_api.levelLoaded)     //check to see if trackees have moved
                foreach (var trackee in trackees)
                {
                    if (trackee == null)
                        continue;
                    MapNode con = _api.mapgen.GetMapNode(trackee.position);
                    if (con == null || con.type == NodeType.Room)  //con will be null if trackee is in between nodes
                        continue;
                    //if node has changed, update data
                    if (lastKnownNode[trackee] != con)
                    {
                        changedTrackeeRoom = true;
                        lastKnownNode[trackee] = con;
                    }
                }

            bool nowSwapState = _api.localPlayer.swapped;
            //if local player has swapped
            if (nowSwapState != cachedSwapState)
            {
                changedTrackeeRoom = true;
                foreach (var trackee in trackees)
                {
                    // In single player the head becomes a "Player"-tagged non-monster when
                    // unswapped, or the swarm's focus "Monster" when swapped. If several trackees
                    // match, the last one iterated wins; if none match, the head is unchanged.
                    if (_api.gameManager.IsSinglePlayer)
                    {
                        if ((trackee.tag == "Player" && !isMonster.Contains(trackee) && !nowSwapState) ||
                            (trackee.tag == "Monster" && _api.swarmManager.IsFocus(trackee) && nowSwapState))
                        {
                            headTrackee = trackee;
                        }
                    }
                    else
                    {
                        // In multiplayer, trackees without a BoltEntity are skipped. Unswapped,
                        // any non-monster can become head; swapped, only the entity equal to
                        // curMPFocus can.
                        BoltEntity netEnt = trackee.GetComponent<BoltEntity>();
                        if (netEnt == null)
                            continue;
                        if ((!isMonster.Contains(trackee) && !nowSwapState) || (netEnt == _api.swarmManager.curMPFocus && nowSwapState))
                        {
                            headTrackee = trackee;
                        }
                    }
                }

                // On the Hell theme, particle emission is off while the player is swapped or
                // CanPlayerKillMonster holds, and on otherwise.
                if (_api.mapgen.CurMapTheme == MapThemeType.Hell)
                {
                    bool swappedEffects = nowSwapState || _api.swarmManager.CanPlayerKillMonster;
                    UpdateParticlesState(!swappedEffects);
                }
            }
            cachedSwapState = nowSwapState;

            if (changedTrackeeRoom || needToRefresh)
            {
                needToRefresh = false;
                // needToRefresh is already cleared, so an empty result leaves all sets as they
                // were and the refresh is not retried.
                HashSet<MapNodeModelController> contiguousNodesNew = GetUpdatedNodes();
                if (contiguousNodesNew.Count == 0)
                    return;
                // A copy is passed, so subscribers cannot change the set that becomes oldNodes.
                ChangedPerspective.Invoke(new HashSet<MapNodeModelController>(contiguousNodesNew));
                //deactivate
                var toDeactivate = new HashSet<MapNodeModelController>(oldNodes.Except(contiguousNodesNew));
                DisableNodes(toDeactivate);
                //activate
                var toActivate = new HashSet<MapNodeModelController>(contiguousNodesNew.Except(oldNodes));
                EnableNodes(toActivate);
                oldNodes = contiguousNodesNew;

                //Nears
                //Should be a subset of the thing you can see
                //Track nodes near trackee
                var newVisibleNodes = GetUpdatedNodes(true);
                // Holds the nodes leaving the near set; they get the near-pass disable.
                var needToSubmitNears = new HashSet<MapNodeModelController>(oldNears.Except(newVisibleNodes));
                DisableNodes(needToSubmitNears, true);
                // Holds the nodes entering the near set; they get the near-pass enable.
                var needToDisableNears = new HashSet<MapNodeModelController>(newVisibleNodes.Except(oldNears));
                EnableNodes(needToDisableNears, true);
                oldNears = newVisibleNodes;

                //Managing Sounds
                HashSet<OccludedEffect> newSounds = lastKnownNode[headTrackee].hearableNodes;
                HashSet<OccludedEffect> states_to_submit = new HashSet<OccludedEffect>(oldSounds.Except(newSounds));
                foreach (var sound in states_to_submit)
                {
                    if (sound == null)
                        continue;
                    if (sound.isIgnoredByOptimizer)
                        continue;
                    sound.enabled = false;
                }
                HashSet<OccludedEffect> toEnable = new HashSet<OccludedEffect>(newSounds.Except(oldSounds));
                foreach (var sound in toEnable)
                {
                    if (sound == null)
                        continue;
                    sound.enabled = true;
                }
                oldSounds = newSounds;
            }
        }

        /// <summary>
        /// Sets only the emission module's enabled flag on every cached system, so the systems keep
        /// simulating existing particles but emit no new ones. Play, Stop and SetActive are handled
        /// by the culling passes.
        /// </summary>
        public void UpdateParticlesState(bool enable)
        {
            if (enable)
            {
                foreach (var particles in particlesOf.Values)
                {
                    foreach(var particle in particles)
                    {
                        var main = particle.emission;
                        main.enabled = true;
                    }
                }
            } 
            else
            {
                foreach (var particles in particlesOf.Values)
                {
                    foreach (var particle in particles)
                    {
                        var main = particle.emission;
                        main.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only the head trackee contributes its node's visible set. Other trackees add their
        /// surrounding nodes, and only in GameObject mode.
        /// </summary>
        private HashSet<MapNodeModelController> GetUpdatedNodes(bool onlyNearbys = false, bool forceIncludeRooms = false)
        {
            HashSet<MapNodeModelController> contiguousNodesNew = new HashSet<MapNodeModelController>();
            foreach (var trackee in trackees)
            {
                if (trackee == headTrackee)
                {
                    var node = lastKnownNode[trackee];
                    HashSet<MapNodeModelController> tmp = lastKnownNode[trackee].visibleNodes;
                    // in beginning only set our current spaces to enabled and skip the rest of the map to optimize load times
                    // afterwards do all the checks to see what was changed and enable/disable accordingly
                    if (!_api.levelStarted)
                        tmp = lastKnownNode[trackee].type == NodeType.Room ?
                            _api.mapgen.GetMapNode(lastKnownNode[trackee].containedInRoom.hallSpace).visibleNodes :
                            lastKnownNode[trackee].visibleNodes;
                    // True when the head trackee stands in a room whose hall door reports
                    // isCompletelyClosed; it is used only by the door filter below.
                    bool isInClosedRoom = false;
                    if (node.type == NodeType.Room)
                    {
                        var hall = _api.mapgen.GetMapNode(node.containedInRoom.hallSpace);
                        if (hall.model.door.isCompletelyClosed)
                        {
                            isInClosedRoom = true;
                        }
                    }
                    // The near pass filters only by distance from the head trackee; the door rules
                    // do not apply here.
                    if (onlyNearbys)
                    {
                        foreach (var mapNodeContainer in tmp)
                        {
                            if (Vector3.Distance(trackee.position, mapNodeContainer.transform.position) < nearCullDistance)
                            {
                                contiguousNodesNew.Add(mapNodeContainer);
                            }
                        }
                    }
                    else
                    {
                        // Door and distance filtering happens only for whitelisted themes and
                        // never during Init's forced pass.
                        if (cullDoorsOnceClosed && !forceIncludeRooms)
                        {
                            var hallsAdded = new HashSet<MapNodeModelController>();
                            foreach (var mapNodeContainer in tmp)
                            {
                                if (mapNodeContainer.Settings.type == NodeType.Hall)
                                {
                                    // From inside a closed room, the only hall kept is the one at
                                    // the room's own hallSpace.
                                    if (isInClosedRoom && node.type == NodeType.Room)
                                    {
                                        if (_api.mapgen.GetMapNode(mapNodeContainer.transform.position) != _api.mapgen.GetMapNode(node.containedInRoom.hallSpace))
                                        {
                                            continue;
                                        }
                                    }
                                    // Halls are kept only within 170 units: a hall at 150 is
                                    // included, one at 180 is dropped.
                                    if(Vector3.Distance(trackee.position, mapNodeContainer.transform.position) < 170f)
                                    {
                                        contiguousNodesNew.Add(mapNodeContainer);
                                    }
                                }
                                else if (mapNodeContainer.Settings.type == NodeType.Room)
                                {
                                    // The room holding the head trackee is always added. Any other
                                    // room is added only if its hall door is not completely closed
                                    // or reports open. hallsAdded collects these room models.
                                    MapRoom room = _api.mapgen.GetRoom(mapNodeContainer.transform.position);
                                    if (node.type == NodeType.Room && _api.mapgen.GetRoom(node) == room)
                                    {
                                        hallsAdded.Add(mapNodeContainer);
                                    }
                                    var p = _api.mapgen.GetMapNode(room.hallSpace);
                                    if (!p.model.door.isCompletelyClosed || p.model.door.isOpen)
                                    {
                                        if (!hallsAdded.Contains(mapNodeContainer))
                                        {
                                            hallsAdded.Add(mapNodeContainer);
                                        }
                                    }
                                }
                            }
                            // Halls were added straight to the result, so after this merge the set
                            // holds halls plus the rooms that passed.
                            contiguousNodesNew.UnionWith(hallsAdded);
                        }
                        else
                            contiguousNodesNew.UnionWith(tmp);
                    }
                }
                else if (cullMode == CullMode.GameObject)
                {
                    // Each other trackee adds its own node's model and the models of its connected
                    // nodes.
                    contiguousNodesNew.UnionWith(GetSurroundingNodes(lastKnownNode[trackee]));
                }
            }
            return contiguousNodesNew;
        }

        /// <summary>
        /// Keeps every non-room model and every room model whose gateway door's isClosed is false;
        /// it checks isClosed rather than isCompletelyClosed.
        /// </summary>
        private HashSet<MapNodeModelController> RemoveClosedRooms(HashSet<MapNodeModelController> controllers)
        {
            HashSet<MapNodeModelController> partsWithoutRooms = new HashSet<MapNodeModelController>();
            foreach (var controller in controllers)
            {
                // Rooms are found by the node at the model's position, then the door is read from
                // the hall at that room's hallSpace.
                MapNode node = _api.mapgen.GetMapNode(controller.transform.position);
                if (node.type == NodeType.Room)
                {
                    MapNode gatewayNode = _api.mapgen.GetMapNode(node.containedInRoom.hallSpace);

                    bool isClosed = gatewayNode.model.door.isClosed;
                    if (!isClosed)
                        partsWithoutRooms.Add(controller);
                }
                else
                {
                    partsWithoutRooms.Add(controller);
                }
            }
            return partsWithoutRooms;
        }

        //Returns connected nodeContainers, and this node
        //returns empty if node is undefined
        private HashSet<MapNodeModelController> GetSurroundingNodes(MapNode node)
        {
            HashSet<MapNodeModelController> results = new HashSet<MapNodeModelController>();
            // A trackee recorded with a null node contributes nothing to the visible set.
            if (node == null)
                return results;
            results.Add(_api.mapgen.GetMapNodeModelController(node));
            foreach (var connector in node.connected)
            {
                MapNode curNode = connector.to;
                MapNodeModelController curModel = _api.mapgen.GetMapNodeModelController(curNode);
                if (results.Contains(curModel)) continue;
                results.Add(curModel);
            }
            return results;
        }

        /// <summary>
        /// Records the trackee's current node, which may be null or a room node. A non-monster
        /// tagged "Player" becomes head, and later registrations replace earlier heads. Registering
        /// the same transform again updates its monster flag.
        /// </summary>
        public void Register(Transform trackee, bool isMonster)
        {
            if (!trackees.Contains(trackee))
            {
                trackees.Add(trackee);
            }
            // Needs mapgen to be ready, because the trackee's node is read from its current
            // position.
            lastKnownNode[trackee] = _api.mapgen.GetMapNode(trackee.position);

            if (trackee.tag == "Player" && !isMonster)
            {
                headTrackee = trackee;
            }
            if (isMonster)
                this.isMonster.Add(trackee);
            else
            {
                if (this.isMonster.Contains(trackee))
                {
                    this.isMonster.Remove(trackee);
                }
            }
        }

        public void Register(PickupOptimizer interactive)
        {
            return;
        }

        //Disables a mapnodecontainer
        private void DisableNodes(HashSet<MapNodeModelController> cons, bool cullNear = false) {
            if (debugDisable)
                return;
            // In GameObject mode the main pass has already deactivated the whole object, so the
            // near pass has nothing left to hide.
            if (cullNear && cullMode == CullMode.GameObject)
                return;
            if(cullMode == CullMode.GameObject)
            {
                foreach (var mapNodeContainer in cons)
                {
                    if (mapNodeContainer == null)
                        continue;
                    mapNodeContainer.gameObject.SetActive(false);
                }
            } else
            {
                foreach (var mapNodeContainer in cons)
                {
                    // The near pass stops particle playback and disables mirrors and movers but
                    // leaves renderers on. The main pass hides renderers and deactivates particle
                    // objects.
                    if (cullNear)
                    {
                        //Particles
                        var particles = particlesOf[mapNodeContainer];
                        foreach (var particle in particles)
                        {
                            if (particle == null)
                                continue;
                            particle.Stop();
                        }
                        //Mirrors
                        var mirrors = mirrorsOf[mapNodeContainer];
                        foreach (var mirror in mirrors)
                        {
                            if (mirror == null)
                                continue;
                            mirror.enabled = false;
                        }
                        //Movers
                        var movers = moversOf[mapNodeContainer];
                        if (moversOf != null)
                        {
                            foreach (var mover in moversOf[mapNodeContainer])
                            {
                                if (mover == null)
                                    continue;
                                mover.enabled = false;
                            }
                        }
                    } else
                    {
                        var renderers = renderersOf[mapNodeContainer];
                        foreach (var renderer in renderers)
                        {
                            if (renderer == null)
                                continue;
                            renderer.enabled = false;
                        }
                        var particles = particlesOf[mapNodeContainer];
                        foreach (var particle in particles)
                        {
                            if (particle == null)
                                continue;
                            particle.gameObject.SetActive(false);
                        }
                    }
                    // Lights are switched in both passes, so in Renderer mode a node leaving only
                    // the near set also loses its lights.
                    if (!ignoreLightControllers)
                    {
                        var lights = lightsOf[mapNodeContainer];
                        foreach (var light in lights)
                        {
                            if (light == null)
                                continue;
                            light.SetAble(false);
                        }
                    }
                }
            }
        }

        //Reactivates a mapnodecontainer
        private void EnableNodes(HashSet<MapNodeModelController> cons, bool cullNear = false)
        {
            if (debugDisable)
                return;
            // cullNear is ignored here, so in GameObject mode a near-pass enable also reactivates
            // the whole object.
            if (cullMode == CullMode.GameObject)
            {
                foreach (var mapNodeContainer in cons)
                {
                    if (mapNodeContainer == null)
                        continue;
                    mapNodeContainer.gameObject.SetActive(true);
                }
            } else
            {
                foreach (var mapNodeContainer in cons)
                {
                    if (mapNodeContainer != null)
                    {
                        if (cullNear)
                        {
                            //Particles
                            var particles = particlesOf[mapNodeContainer];
                            if (particles != null)
                                foreach (var particle in particles)
                                {
                                    // Particle systems tagged "MeshException" are never restarted
                                    // by the near pass.
                                    if (particle == null || particle.tag == "MeshException")
                                        continue;
                                    particle.Play();
                                }
                            //Mirrors
                            var mirrors = mirrorsOf[mapNodeContainer];
                            if (mirrors != null)
                                foreach (var mirror in mirrors)
                                {
                                    if (mirror == null)
                                        continue;
                                    mirror.enabled = true;
                                }
                            //Movers
                            var movers = moversOf[mapNodeContainer];
                            if (moversOf != null)
                                foreach (var mover in moversOf[mapNodeContainer])
                                {
                                    if (mover == null)
                                        continue;
                                    mover.enabled = true;
                                }
                        } else
                        {
                            var renderers = renderersOf[mapNodeContainer];
                            if (renderers != null)
                                foreach (var renderer in renderers)
                                {
                                    if (renderer == null)
                                        continue;
                                    renderer.enabled = true;
                                }
                            var particles = particlesOf[mapNodeContainer];
                            foreach (var particle in particles)
                            {
                                if (particle == null)
                                    continue;
                                // Particle objects are reactivated even when the near pass has
                                // them stopped; playback resumes only when the node re-enters the
                                // near set.
                                particle.gameObject.SetActive(true);
                            }
                        }
                        if (!ignoreLightControllers)
                        {
                            var lights = lightsOf[mapNodeContainer];
                            foreach (var light in lights)
                            {
                                if (light == null)
                                    continue;
                                light.SetAble(true);
                            }
                        }
                    }
                }
            }
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// Only sets a flag; the recompute happens in the next Update, and only while the optimizer
        /// is running.
        /// </summary>
        public void Refresh()
        {
            Debug.Log("Refresh Called");
            needToRefresh = true;
        }

        //Gets all hall nodeContainers in range of Vector3 maxDistance
        private HashSet<MapNode> AllNodesInRange(MapNode startNode, float maxDistance)
        {
            return null;
        }
    }
}

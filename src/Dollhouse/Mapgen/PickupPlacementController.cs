namespace Dollhouse.Mapgen {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Bolt;
    using UnityEngine;
    using AI;
    
    public class PickupPlacementController : MonoBehaviour {
        /// <summary>
        /// Default per-room cap that PlaceObjects hands to GetStaticPlacementPositions; recordings
        /// and repair kits override it with 1. Because roomUsedCount is shared by every category,
        /// the cap counts all pickups already in a room, not only those of one type.
        /// </summary>
        [Range(1, 10)]
        [SerializeField]
        int maxRoomPickupCount = 3;

        // Add Pickups
        [Header("Custom Pickups")]
        [SerializeField]
        private GameObject emilyTapeRecordingPrefab = null;
        
        /// <summary>
        /// PlaceTapePickups uses this prefab instead of emilyTapeRecordingPrefab on the final
        /// level. Both are spawned with plain Instantiate rather than through Bolt.
        /// </summary>
        [SerializeField]
        private GameObject finalLevelTapeRecordingPrefab = null;
        
        /// <summary>
        /// Placed by PutStuffIn only on the final level and only when assigned; its transform is
        /// then kept in finalMasterKeyTransform so that later room spots stay away from it.
        /// </summary>
        [SerializeField]
        private GameObject finalLevelMasterKeyPrefab = null;
        
        /// <summary>
        /// Instantiated once for each vinyl of the current monster type by PlaceVinyls; photoPrefab
        /// is instantiated once for each uncollected photo index by PlacePhotos.
        /// </summary>
        [SerializeField]
        private GameObject vinylPrefab = null;
        
        [SerializeField]
        private GameObject photoPrefab = null;

        /// <summary>
        /// Read-only accessors for the serialized effect prefabs below; nothing in this class
        /// instantiates them.
        /// </summary>
        public GameObject explosionPrefab {
            get {
                return _explosionPrefab;
            }
        }

        public GameObject healEffectPrefab {
            get {
                return _healEffectPrefab;
            }
        }

        // Vars
        DollhouseAPI _api = null;
        /// <summary>
        /// _api is assigned in Start, and every other method reads through it, so none of them can
        /// run before Start has run.
        /// </summary>
        [Header("Others")]
        [SerializeField]
        GameObject _explosionPrefab = null;
        [SerializeField]
        GameObject _healEffectPrefab = null;
        /// <summary>
        /// Next metadata index that PlaceObject gives to a recording. PutStuffIn resets it to 0,
        /// and it stops advancing once it reaches RecordingsAvailable.Count.
        /// </summary>
        int currentSpawnIndex = 0;
        /// <summary>
        /// Counter that GetTapeID reads and advances. PutStuffIn and OnLevelUnload reset it to 0,
        /// and an explicit id passed to GetTapeID overwrites it.
        /// </summary>
        int curTapePickupCount = 0;
        float nextSpawnDuration = -1f;

        /// <summary>
        /// Builds a new list on each call and drops entries that Unity reports as null (destroyed
        /// objects), so callers may modify the result without touching spawnedRecordings.
        /// </summary>
        public List<RecordingController> CurRecordingPickups {
            get {
                return spawnedRecordings.Where(r => r != null).ToList();
            }
        }

        /// <summary>
        /// The only use shown here is Update pushing this timestamp forward while the game is
        /// paused.
        /// </summary>
        float lastSpawnTime = 0f;
        /// <summary>
        /// Next recording ID handed out by AddRecordings; it wraps back below
        /// recordingsControl.total.
        /// </summary>
        int totalRecsSpawned = 0;
        /// <summary>
        /// Saved and unsaved spending are kept apart so that savedRecsSpent can report the saved
        /// part alone while totalRecsSpent adds both; OnLevelUnload zeroes both.
        /// </summary>
        int _savedRecsSpent = 0;
        int _unsavedRecsSpent = 0;

        /// <summary>
        /// spawnedPickups is maintained by RegisterPickup/UnregisterPickup and spawnedRecordings by
        /// RegisterRec/UnregisterRec, while spawnedTapes is filled directly by PlaceTapePickups.
        /// OnLevelUnload destroys the objects in all three.
        /// </summary>
        List<EntityBehaviour<IPickupState>> spawnedPickups = new List<EntityBehaviour<IPickupState>>();
        List<RecordingController> spawnedRecordings = new List<RecordingController>();
        List<TapeRecordingController> spawnedTapes = new List<TapeRecordingController>();
        public List<TapeRecordingController> CurTapePickups {
            get {
                return spawnedTapes.Where(r => r != null).ToList();
            }
        }
        [SerializeField]
        [Range(30f, 120f)]
        float minPickupSpawnTime = 10f;
        [SerializeField]
        [Range(60f, 600f)]
        float maxPickupSpawnTime = 20f;
        /// <summary>
        /// Position and Time.time of the most recently unregistered recording; the time stays -1
        /// until the first one is unregistered.
        /// </summary>
        Vector3 _lastPickedRecPosition = Vector3.zero;
        float _lastPickedRecTime = -1f;
        /// <summary>
        /// Plain GameObjects that are not Bolt entities (dolls, vinyls, photos). OnLevelUnload
        /// destroys them immediately, not with a delay.
        /// </summary>
        List<GameObject> colletibles = new List<GameObject>();
        /// <summary>
        /// PutStuffIn fills these pools from every PickupPlacementTargetController in the scene,
        /// split by NodeType. A spot leaves its pool when something is placed on it and comes back
        /// through UnregisterRec or UnregisterPickup.
        /// </summary>
        List<PickupPlacementTargetController> unusedRoomPickupSpots = new List<PickupPlacementTargetController>();
        List<PickupPlacementTargetController> unusedHallPickupSpots = new List<PickupPlacementTargetController>();
        /// <summary>
        /// Running counts of static spots given out per room, per big-hall ID and per hall node.
        /// PutStuffIn does not reset them, so they build up across every category until
        /// OnLevelUnload, and the per-room and per-hall caps are cumulative.
        /// </summary>
        Dictionary<MapRoom, int> roomUsedCount = new Dictionary<MapRoom, int>();
        Dictionary<int, int> bigHallUsedCount = new Dictionary<int, int>();
        Dictionary<MapNode, int> hallUsedCount = new Dictionary<MapNode, int>();
        /// <summary>
        /// The key is the spawned object's transform, not the spot's transform, so that the
        /// Unregister methods can find the spot from the pickup alone.
        /// </summary>
        Dictionary<Transform, PickupPlacementTargetController> usedPickupSpots = new Dictionary<Transform, PickupPlacementTargetController>();
        /// <summary>
        /// Null unless the final-level master key has been placed; GetStaticPlacementPositions then
        /// rejects room spots within one MapBlockUnit of it.
        /// </summary>
        Transform finalMasterKeyTransform = null;

        public Vector3 LastPickedRecPosition {
            get {
                return _lastPickedRecPosition;
            }
        }

        public float LastPickedRecTime {
            get {
                return _lastPickedRecTime;
            }
        }

        /// <summary>
        /// Publishes this component as _api.pickups and subscribes OnLevelLoaded and OnLevelUnload
        /// to the level load and unload events.
        /// </summary>
        void Start() {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.pickups = this;
            _api.LevelLoadEndEvent += OnLevelLoaded;
            _api.LevelUnloadProcessEvent += OnLevelUnload;
        }

        void Update() {
            // Does nothing outside a running single-player level.
            if (!_api.levelStarted || _api.exitedLevel || !_api.gameManager.IsSinglePlayer) {
                return;
            }
            // While the local player is paused and global pausing is on, adds each frame's
            // deltaTime to lastSpawnTime, which moves that timestamp forward by the paused time;
            // Update does nothing else.
            if (_api.localPlayer.paused && _api.enableGlobalPausing) {
                lastSpawnTime += Time.deltaTime;
                return;
            }
        }

        // Cached recording pickup from a finished game
        public void OnLevelLoaded() {
            // In single player, removes each spawned recording that the level progress already
            // lists as collected (matched by localNameID) and writes it straight into the player's
            // inventory.
            if (_api.gameManager.IsSinglePlayer) {
                var ps = _api.localPlayerEntity.GetState<IPlayerState>();
                // Iterates over a copy, so the loop is unaffected if spawnedRecordings changes
                // while entities are destroyed.
                foreach (var rec in spawnedRecordings.ToList()) {
                    List<Recording> cachedRecs = _api.levelProgress.recordingsCollected;
                    Recording curRec = _api.recordingsManager.RecordingFromId(rec.state.id);
                    Recording found = cachedRecs.FirstOrDefault(t => t.localNameID == curRec.localNameID);
                    if (found != null) {
                        // Appends at the current count: the old value is the slot, then the count
                        // goes up. For example, with a count of 2 the id and processed state are
                        // written to slot 2 and the count becomes 3.
                        int index = ps.invRecs.curCollectedCount;
                        ps.invRecs.curCollectedCount++;
                        ps.invRecs.Collected[index] = rec.state.id;
                        ps.invRecs.processedState[index] = (int)found.state;
                        // The network entity is destroyed once its id is in the inventory, so it
                        // cannot be picked up a second time.
                        BoltNetwork.Destroy(rec.gameObject);
                    }
                }
            }
        }

        public void OnLevelUnload() {
            // Bolt.Entity cleanup
            if (spawnedPickups == null) {
                return;
            }
            Debug.Log("despawning " + spawnedPickups.Count + " pickups");
            // Bolt entities, recordings and tapes are destroyed with a short delay and plain
            // collectibles immediately (see ClearElements); each list is emptied afterwards.
            ClearElements(spawnedPickups);
            ClearElements(spawnedRecordings);
            ClearElements(spawnedTapes);
            ClearElements(colletibles);

            // PutStuffIn refills the spot pools but never clears the usage counts, so this reset
            // is what lets the next level start with empty room and hall caps.
            unusedHallPickupSpots.Clear();
            unusedRoomPickupSpots.Clear();
            usedPickupSpots.Clear();
            roomUsedCount.Clear();
            hallUsedCount.Clear();
            bigHallUsedCount.Clear();
            // Recording IDs, spending totals, the tape counter and the master key reference are
            // reset so that the next level begins from zero.
            totalRecsSpawned = 0;
            _savedRecsSpent = _unsavedRecsSpent = 0;
            curTapePickupCount = 0;
            finalMasterKeyTransform = null;
        }

        /// <summary>
        /// Takes a non-generic IList so that one routine can handle lists of components and lists
        /// of GameObjects. A component's GameObject is destroyed after 0.1 seconds, a plain
        /// GameObject right away, and null entries are skipped. The list is cleared even when
        /// nothing was destroyed.
        /// </summary>
        void ClearElements(System.Collections.IList things) {
            for (int i = 0; i < things.Count; i++) {
                MonoBehaviour mb = things[i] as MonoBehaviour;
                if (mb != null && mb.gameObject != null) {
                    Destroy(mb.gameObject, 0.1f);
                }
                else {
                    GameObject go = things[i] as GameObject;
                    if (go != null) {
                        Destroy(go);
                    }
                }
            }
            things.Clear();
        }

        /// <summary>
        /// Greedy spacing filter: keeps a spot only if it is at least dist away from every spot
        /// already kept. The first spot is always kept, and the result depends on input order. For
        /// example, spots at x = 0, 30 and 60 with dist 51.2 keep 0 and 60, because 30 lies within
        /// 51.2 of 0.
        /// </summary>
        private List<Transform> FilterDistance(List<PickupPlacementTargetController> staticSpots, float dist) {
            var temp = new List<Transform>();
            foreach (var r in staticSpots) {
                bool isValid = true;
                foreach (var n in temp) {
                    if (Vector3.Distance(r.transform.position, n.transform.position) < dist) {
                        isValid = false;
                        break;
                    }
                }
                if (isValid) {
                    temp.Add(r.transform);
                }
            }
            return temp;
        }

        /// <summary>
        /// Returns up to total transforms that no nearby player camera can see, preferring static
        /// spots and falling back to nav nodes.
        /// </summary>
        public List<Transform> InvisibleSpawnTargets(int total) {
            var pCams = new List<Camera>();
            var pNodes = new List<MapNode>();
            // Collects the camera of every player entity, so that visibility is tested for all
            // players and not only the local one.
            var players = _api.multiplayer.allPlayerEntities.ToList();
            foreach (var bolt in players) {
                var player = bolt.GetComponent<Dollhouse.PlayerController.PlayerController>();
                pCams.Add(player.mainCamera);
                var node = _api.mapgen.GetMapNode(bolt.transform.position);
                pNodes.Add(node);
            }

            // Both unused pools are combined and shuffled, so the greedy FilterDistance below
            // keeps different spots on each call.
            var staticSpots = Helpers.Shuffle(unusedHallPickupSpots.Concat(unusedRoomPickupSpots).ToList());
            staticSpots = staticSpots.Where(spot => {
                for (int i = 0; i < pCams.Count; i++) {
                    // Cameras more than four MapBlockUnits away are ignored. A spot is rejected
                    // only when a nearby camera has it inside the viewport (x and y strictly
                    // between 0 and 1) and in front of it (z > 0); walls are not taken into
                    // account.
                    if (Vector3.Distance(pCams[i].transform.position, spot.transform.position) > (_api.mapgen.MapBlockUnit * 4f)) {
                        continue;
                    }
                    Vector3 screenPos = pCams[i].WorldToViewportPoint(spot.transform.position);
                    bool isVisible = screenPos.x > 0f && screenPos.x < 1f && screenPos.y > 0f && screenPos.y < 1f && screenPos.z > 0f;
                    if (isVisible) {
                        return false;
                    }
                }
                return true;
            }).ToList();

            // Spaces the visible-safe spots 51.2 units apart, then keeps the first total of them.
            var spawnCandidates = FilterDistance(staticSpots, 51.2f).Take(total).ToList();
            // On a shortfall, takes one random nav node from each of five evenly spaced nodes
            // around a random hall node, applies the same visibility test and adds only the
            // missing number. For example, total 4 with one static spot asks for 3 more; because
            // there are only five fallback nodes, the result can still come up short.
            if (spawnCandidates.Count < total) {
                var startNode = _api.mapgen.GetRandomHallNode();
                var spreadNodes = _api.mapgen.EvenlySpacedMapNodes(startNode, 5);
                int stillNeeded = total - spawnCandidates.Count;
                var tempTrans = new List<Transform>();
                foreach (var node in spreadNodes)
                {
                    var type = _api.mapgen.GetMapNodeModelController(node);
                    var navNode = type.navNodes[UnityEngine.Random.Range(0, type.navNodes.Count)];
                    tempTrans.Add(navNode.transform);
                }
                tempTrans = Helpers.Shuffle(tempTrans);
                tempTrans = tempTrans.Where(spot => {
                    for (int i = 0; i < pCams.Count; i++) {
                        if (Vector3.Distance(pCams[i].transform.position, spot.position) > (_api.mapgen.MapBlockUnit * 4f)) {
                            continue;
                        }
                        var screenPos = pCams[i].WorldToViewportPoint(spot.position);
                        bool isVisible = screenPos.x > 0f && screenPos.x < 1f && screenPos.y > 0f && screenPos.y < 1f && screenPos.z > 0f;
                        if (isVisible) {
                            return false;
                        }
                    }
                    return true;
                }).Take(stillNeeded).ToList();
                spawnCandidates.AddRange(tempTrans);
            }
            // An empty result is only logged; AddMore and AddMoreThings return early on it, and
            // AddRecording falls back to a random hall nav node.
            if (spawnCandidates.Count == 0) {
                Debug.Log("No Placement Candidates available!");
            }
            return spawnCandidates;
        }

        public void AddRecordings(float nextAddRecTime, int addRecCount)
        {
            // In networked multiplayer with a positive delay, tells every peer the server time of
            // the next spawn and its size before spawning locally.
            if (nextAddRecTime > 0f && BoltNetwork.IsRunning && !_api.gameManager.IsSinglePlayer)
            {
                RecordingSpawnEvent evnn = RecordingSpawnEvent.Create(GlobalTargets.Everyone);
                evnn.NextSpawn = BoltNetwork.ServerTime + nextAddRecTime;
                evnn.SpawnAmount = addRecCount;
                evnn.Send();
            }

            // The candidates are fetched once for the whole batch; each AddRecording call removes
            // the transform it uses, so no two recordings in the batch share a spot.
            var spawnCandidates = InvisibleSpawnTargets(addRecCount);
            for (int i = 0; i < addRecCount; i++)
            {
                // The ID passed is the value before the increment, and the counter wraps at
                // recordingsControl.total. For example, with a total of 5 and a counter of 4, ID 4
                // is used, the counter becomes 5 and is reduced to 0.
                AddRecording(totalRecsSpawned++, spawnCandidates);
                if (totalRecsSpawned >= _api.mapgen.Settings.recordingsControl.total)
                    totalRecsSpawned -= _api.mapgen.Settings.recordingsControl.total;
            }
        }

        /// <summary>
        /// Picks a random transform and removes it from the caller's list so that repeated calls do
        /// not reuse it. With an empty list, it uses a random nav node of a random hall node. The
        /// recording is spawned through Bolt, named after PickupType.Recording, and given recID as
        /// its metadata.
        /// </summary>
        public void AddRecording(int recID, List<Transform> targetTransforms)
        {
            Transform spawnTransform = null;
            if (targetTransforms.Count == 0) {
                var startNode = _api.mapgen.GetRandomHallNode();
                var typ = _api.mapgen.GetMapNodeModelController(startNode);
                var nav = typ.navNodes[UnityEngine.Random.Range(0, typ.navNodes.Count)];
                spawnTransform = nav.transform;
            }
            else {
                spawnTransform = targetTransforms[UnityEngine.Random.Range(0, targetTransforms.Count)];
                targetTransforms.Remove(spawnTransform);
            }

            if (spawnTransform != null) {
                var rec = BoltNetwork.Instantiate(BoltPrefabs.Recording, spawnTransform.position, Quaternion.identity);
                rec.name = PickupType.Recording.ToString();
                RecordingController recComp = rec.GetComponent<RecordingController>();
                recComp.SetMetaData(recID);
            }
        }

        /// <summary>
        /// The candidate list holds at most count transforms, so the loop places one pickup per
        /// candidate until the list is empty. A spot with a PickupPlacementTargetController is used
        /// exactly; any other spot is dropped from above. A null candidate ends the whole call.
        /// </summary>
        public void AddMore(PickupType pickupType, int count)
        {
            var spawnCandidates = InvisibleSpawnTargets(count);
            if (spawnCandidates.Count == 0)
                return;
            while (count > 0 && spawnCandidates.Count > 0) {
                Transform spawnTransform = spawnCandidates[UnityEngine.Random.Range(0, spawnCandidates.Count)];
                if (spawnTransform == null) {
                    return;
                }
                else {
                    spawnCandidates.Remove(spawnTransform);
                    bool usePresetPosition = spawnTransform.GetComponent<PickupPlacementTargetController>() != null;
                    PlaceObject(pickupType, spawnTransform, usePresetPosition);
                }
            }
        }

        /// <summary>
        /// The pickup type comes from count % 6 as count counts down. For example, count 6 gives 0,
        /// 5, 4, 3, 2, 1: charge or chalk, repair kit, key or bronze star, bottle, chalk, then
        /// charge or chalk.
        /// </summary>
        public void AddMoreThings(int count) {
            var spawnCandidates = InvisibleSpawnTargets(count);
            if (spawnCandidates.Count == 0) {
                return;
            }
            for (; count > 0 && spawnCandidates.Count > 0; count--) {
                Transform spawnTransform = spawnCandidates[UnityEngine.Random.Range(0, spawnCandidates.Count)];
                spawnCandidates.Remove(spawnTransform);
                if (spawnTransform == null) {
                    return;
                }
                else {
                    // This local flag is true for a spot without a
                    // PickupPlacementTargetController, so the negated value passed to PlaceObject
                    // places exactly on placement targets and drops from above onto nav nodes.
                    bool usePresetPosition = spawnTransform.GetComponent<PickupPlacementTargetController>() == null;
                    switch (count % 6) {
                        case 0:
                        case 1:
                            if (_api.features.useFlashAmmo) {
                                PlaceObject(PickupType.Charge, spawnTransform, !usePresetPosition);
                            }
                            else {
                                PlaceObject(PickupType.Chalk, spawnTransform, !usePresetPosition);
                            }
                            break;
                        case 2:
                            PlaceObject(PickupType.Chalk, spawnTransform, !usePresetPosition);
                            break;
                        case 3:
                            PlaceObject(PickupType.Bottle, spawnTransform, !usePresetPosition);
                            break;
                        case 4:
                            var rooms = _api.mapgen.Rooms;
                            // Starts at the room count and loses one for each room whose door
                            // isLocked, so it ends as the number of rooms whose door is not
                            // locked. A key is placed while that number is above zero, otherwise a
                            // bronze star. For example, 6 rooms with 2 locked give 4, so a key is
                            // placed.
                            int lockedCount = rooms.Count();
                            foreach (var room in rooms) {
                                DoorController door = _api.mapgen.GetDoorFor(room);
                                if (door.isLocked) {
                                    lockedCount--;
                                }
                            }
                            if (lockedCount > 0) {
                                PlaceObject(PickupType.Key, spawnTransform, !usePresetPosition);
                            }
                            else {
                                PlaceObject(PickupType.StarBronze, spawnTransform, !usePresetPosition);
                            }
                            break;
                        case 5:
                            PlaceObject(PickupType.RepairKit, spawnTransform, !usePresetPosition);
                            break;
                    }   
                }
            }
        }

        /// <summary>
        /// Adds the recording only once, so a repeated registration causes no duplicate.
        /// </summary>
        public void RegisterRec(RecordingController item) {
            MapNode node = _api.mapgen.GetMapNode(item.transform.position);
            if(!spawnedRecordings.Contains(item)) {
                spawnedRecordings.Add(item);
            }
        }
        /// <summary>
        /// Records where and when the recording was removed for LastPickedRecPosition and
        /// LastPickedRecTime. If it sat on a static spot, the spot goes back to the room pool for
        /// NodeType.Room and to the hall pool for any other type.
        /// </summary>
        public void UnregisterRec(RecordingController item) {
            MapNode node = _api.mapgen.GetMapNode(item.transform.position);
            _lastPickedRecPosition = item.transform.position;
            _lastPickedRecTime = UnityEngine.Time.time;
            if (spawnedRecordings.Contains(item)) {
                spawnedRecordings.Remove(item);
            }
            if (usedPickupSpots.ContainsKey(item.transform)) {
                var placementTarget = usedPickupSpots[item.transform];
                if (placementTarget.type == NodeType.Room) {
                    unusedRoomPickupSpots.Add(placementTarget);
                }
                else {
                    unusedHallPickupSpots.Add(placementTarget);
                }
                usedPickupSpots.Remove(item.transform);
            }
        }

        /// <summary>
        /// Adds the pickup only once, so a repeated registration causes no duplicate.
        /// </summary>
        public void RegisterPickup(EntityBehaviour<IPickupState> item)
        {
            if (!spawnedPickups.Contains(item)) {
                spawnedPickups.Add(item);
            }
            MapNode node = _api.mapgen.GetMapNode(item.transform.position);
        }
        /// <summary>
        /// Like UnregisterRec, returns the spot to its pool. Here the mapping is removed before the
        /// null check, so a destroyed spot is dropped rather than put back in a pool.
        /// </summary>
        public void UnregisterPickup(EntityBehaviour<IPickupState> item)
        {
            if (spawnedPickups.Contains(item)) {
                spawnedPickups.Remove(item);
            }

            if (usedPickupSpots.ContainsKey(item.transform)) {
                var placementTarget = usedPickupSpots[item.transform];
                usedPickupSpots.Remove(item.transform);
                if (placementTarget == null) {
                    return;
                }
                if (placementTarget.type == NodeType.Room) {
                    unusedRoomPickupSpots.Add(placementTarget);
                }
                else {
                    unusedHallPickupSpots.Add(placementTarget);
                }
            }
        }

        /// <summary>
        /// Spending counts as saved unless save is false.
        /// </summary>
        public void DepositRecs(int recsSpent, bool save = true) {
            if (save) {
                _savedRecsSpent += recsSpent;
            }
            else {
                _unsavedRecsSpent += recsSpent;
            }
        }

        public int totalRecsSpent {
            get {
                return _savedRecsSpent + _unsavedRecsSpent;
            }
        }

        public int savedRecsSpent {
            get {
                return _savedRecsSpent;
            }
        }

        /// <summary>
        /// Returns a tape name and advances the counter. An explicit id (anything but -1) first
        /// sets the counter. While the counter is below 6, the name is "finalLevel" plus a
        /// vanquished character; from 6 on it is "finalLevelEmilyDone".
        /// </summary>
        public string GetTapeID(int id = -1)
        {
            string result = String.Empty;
            if (id != -1)
            {
                curTapePickupCount = id;
            }

            if (curTapePickupCount < 6) {
                var vanquished = _api.progressData.vanquishedCharacters;
                // The index counts back from the second-to-last vanquished character. For example,
                // 5 vanquished and id 1 gives 5 - 2 - 1 = 2; with the default id -1 the counter
                // is used, so 4 vanquished and counter 1 gives 1. Negative results clamp to 0.
                int frozenWidowProgress = (vanquished.Count - 2) - curTapePickupCount;
                if (frozenWidowProgress < 0)
                    frozenWidowProgress = 0;

                // When there are no more vanquished characters than the counter, returns an empty
                // string without advancing the counter, so the next call tries the same slot. For
                // example, 2 vanquished with the counter at 2 returns empty.
                if (vanquished.Count <= curTapePickupCount)
                    return string.Empty;
                
                KillableCharType t = vanquished[frozenWidowProgress];
                result =  "finalLevel" +t.ToString();
            }
            else {
                result = "finalLevelEmilyDone";
            }

            // Advanced after each name that is produced, so consecutive calls walk further back
            // through the vanquished list.
            curTapePickupCount++;
            return result;
        }

        /// <summary>
        /// Order matters: dolls first, then in single player recordings or tapes, vinyls, photos
        /// and the final-level key, then repair kits, keys, lenses, bottles, chalks and stars.
        /// Earlier categories take static spots and raise the usage counts that later ones see.
        /// </summary>
        public IEnumerator PutStuffIn()
        {
            // Waits for the end of the frame both before and after resetting the recording and
            // tape counters.
            yield return new WaitForEndOfFrame();
            currentSpawnIndex = 0;
            curTapePickupCount = 0;
            yield return new WaitForEndOfFrame();
            
            MapNode startNode = _api.mapgen.StartNode;
            // Every category below reseeds the random generator from this seed, so each category's
            // layout depends only on the map and progress, not on how many random numbers earlier
            // steps used.
            int seed = startNode.seed;
            // Starts with 4 categories (repair kits, keys, bottles, chalks); lenses and the
            // single-player categories raise it. The shortfall of floor spots is divided by this
            // number.
            int totalCategories = 4;

            // should be a pretty fixed list
            var pickupSpots = FindObjectsOfType<PickupPlacementTargetController>();
            // The pools are rebuilt from every placement target in the scene and the used map is
            // cleared. The per-room and per-hall counts are left as they are.
            unusedHallPickupSpots.Clear();
            unusedHallPickupSpots.AddRange(pickupSpots.Where(spot => spot.type == NodeType.Hall));

            unusedRoomPickupSpots.Clear();
            unusedRoomPickupSpots.AddRange(pickupSpots.Where(spot => spot.type == NodeType.Room));
            usedPickupSpots.Clear();

            EssencesManager bottleControls = _api.mapgen.Settings.essencesControl;
            ChalksManager chalkControls = _api.mapgen.Settings.chalksControl;
            InteractiveManager healthControls = _api.mapgen.Settings.healthControl;
            // The key total is computed as the locked share of normal rooms, rounded up, minus
            // doors already unlocked, plus 2. For example, 10 rooms at 0.25 gives ceil(2.5) = 3,
            // and 1 unlocked door gives 3 - 1 + 2 = 4.
            KeysManager keyControls = _api.mapgen.Settings.keys;
            InteractiveManager lensControls = _api.mapgen.Settings.lensesControl;

            // Overwrite the Key total to spawn enough for locked doors
            keyControls.total = Mathf.Max(0, Mathf.CeilToInt(_api.mapgen.Settings.normalRoomCount * _api.mapgen.Settings.percentageLockedDoors) - _api.levelProgress.unlockedDoors.Count(d => d>0) +2);
            // Bottles, chalks and lenses are scaled by 0.9 to the power of curStoryType, floored,
            // then reduced by the number already collected, with a minimum of 0; health is scaled
            // only. For example, 10 bottles at story 2 gives floor(8.1) = 8, and 3 collected leave
            // 5. After this, the pursuer's curse multiplies one of these totals.
            bottleControls.total = Mathf.Max(0, Mathf.FloorToInt(bottleControls.total * Mathf.Pow(0.9f, _api.progressData.curStoryType)) - _api.levelProgress.collectedBotsCount);
            chalkControls.total = Mathf.Max(0, Mathf.FloorToInt(chalkControls.total * Mathf.Pow(0.9f, _api.progressData.curStoryType)) - _api.levelProgress.collectedChksCount);
            healthControls.total = Mathf.FloorToInt(healthControls.total * Mathf.Pow(0.9f, _api.progressData.curStoryType));
            lensControls.total = Mathf.Max(0, Mathf.FloorToInt(lensControls.total * Mathf.Pow(0.9f, _api.progressData.curStoryType)) - _api.levelProgress.collectedLensCount);

            // Global Curses
            if (_api.levelProgress.pursuerPersona == KillableCharType.Dahlia) {
                // Bottle Supply Reduction
                bottleControls.total = Mathf.FloorToInt((bottleControls.total) * _api.swarmManager.curseDahliaModifier);
            }
            else if (_api.levelProgress.pursuerPersona == KillableCharType.Ivy) {
                // Chk Supply Reduction
                chalkControls.total = Mathf.FloorToInt((chalkControls.total) * _api.swarmManager.curseIvyModifier);
            }
            else if (_api.levelProgress.pursuerPersona == KillableCharType.Vesper) {
                // Lens Supply Reduction
                lensControls.total = Mathf.FloorToInt(lensControls.total * _api.swarmManager.curseVesperModifier);
            }

            // big ones:
            int totalSpotsRequired = bottleControls.total + chalkControls.total + healthControls.total + keyControls.total;
            // Lenses count toward the spot budget, and as a category, only when flash ammo is
            // enabled.
            if (_api.features.useFlashAmmo) {
                totalSpotsRequired += lensControls.total;
                totalCategories++;
            }

            // Single player adds recordings and exp stars to the budget with three categories
            // (recordings, silver, bronze). In multiplayer, keys are scaled by 1.25 only after the
            // budget total is fixed, so the extra keys are not in it.
            if (_api.gameManager.IsSinglePlayer) {
                totalSpotsRequired += _api.mapgen.Settings.recordingsControl.total;
                totalCategories++; // for recs
                // Old Exp Star Control
                totalSpotsRequired += _api.mapgen.Settings.expControl.total;
                totalCategories += 2; // Silver and bronze
            } else {
                // Key spawn percentage
                keyControls.total = Mathf.FloorToInt(keyControls.total * 1.25f);
            }
            // Floor spots are needed only for what the static pools cannot hold. For example, 27
            // required against 20 static spots leaves 7, and with 4 categories each share is
            // ceil(7 / 4) = 2.
            int numFloorSpotsNeeded = totalSpotsRequired - (unusedHallPickupSpots.Count + unusedRoomPickupSpots.Count);
            numFloorSpotsNeeded = numFloorSpotsNeeded < 0 ? 0 : numFloorSpotsNeeded;

            var numSpotsDistributed = Mathf.CeilToInt((float)numFloorSpotsNeeded / totalCategories);
            int numFloorSpots = 0;

            Debug.Log("Total static spots in the level: " + (unusedHallPickupSpots.Count + unusedRoomPickupSpots.Count) + ", Total floor spots required: " + numFloorSpotsNeeded);

            // SPAWN DOLLS
            yield return PlaceDolls();

            if (_api.gameManager.IsSinglePlayer) {
                // SPAWN RECORDINGS
                numFloorSpotsNeeded -= numSpotsDistributed;
                numFloorSpotsNeeded = numFloorSpotsNeeded < 0 ? 0 : numFloorSpotsNeeded;
                numFloorSpots = numFloorSpotsNeeded < numSpotsDistributed ? numFloorSpotsNeeded : numSpotsDistributed;
                // Each category reseeds with its own offset plus a chapter flag and numKilled, so
                // the same map with different progress lays out differently, while identical
                // inputs reproduce the same layout.
                UnityEngine.Random.InitState(seed + 45 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);

                // On the final level the recordings' floor share goes to tapes. Elsewhere,
                // recordings are placed through PlaceObjects, and one tape is added if this map
                // theme's tape has not been collected yet.
                if (_api.mapgen.isFinalLevel) {
                    // Final Tape Pickups
                    PlaceTapePickups(numFloorSpots);
                }
                else {
                    yield return PlaceObjects(PickupType.Recording, numFloorSpots);
                    yield return new WaitForSeconds(0.1f);

                    if (!_api.saveWrapper.emilyTapeCollected.Contains(_api.mapgen.CurMapTheme)) {
                        PlaceTapePickups(0);
                    }
                }

                yield return new WaitForSeconds(0.1f);

                // Vinyls and photos are not reseeded here; they continue the random sequence left
                // by the step before.
                PlaceVinyls();

                yield return new WaitForSeconds(0.1f);

                PlacePhotos();

                yield return new WaitForSeconds(0.1f);
                
                // Place Master Key
                if (_api.mapgen.isFinalLevel && finalLevelMasterKeyPrefab) {
                    UnityEngine.Random.InitState(seed + 44 + _api.levelProgress.numKilled);
                    var rooms = _api.mapgen.NormalRooms.ToList();
                    if (rooms.Count == 0) {
                        yield break;
                    }
                    var room = rooms[UnityEngine.Random.Range(0, rooms.Count)];
                    var navNodes = room.model.navNodes;
                    if (navNodes.Count == 0) {
                        yield break;
                    }
                    var node = navNodes[navNodes.Count - 1];
                    GameObject keyPickup = Instantiate(finalLevelMasterKeyPrefab, node.transform.position, node.transform.rotation);
                    keyPickup.transform.SetParent(_api.mapgen.mapRootTransform);
                    finalMasterKeyTransform = keyPickup.transform;
                }
            }

            yield return new WaitForSeconds(0.1f);
            // REPAIR KITS
            Debug.Log("Placing " + healthControls.total + " RepairKits Into the Map. ");
            // Repair kits take the next floor share. Each following category repeats the same
            // subtract, clamp, reseed and place steps with its own seed offset.
            numFloorSpotsNeeded -= numSpotsDistributed;
            numFloorSpotsNeeded = numFloorSpotsNeeded < 0 ? 0 : numFloorSpotsNeeded;
            numFloorSpots = numFloorSpotsNeeded < numSpotsDistributed ? numFloorSpotsNeeded : numSpotsDistributed;
            UnityEngine.Random.InitState(seed + 3 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);
            yield return PlaceObjects(PickupType.RepairKit, numFloorSpots);
            yield return new WaitForSeconds(0.1f);
            // KEY START
            Debug.Log("Placing " + keyControls.total + " Key Into the Map. ");
            numFloorSpotsNeeded -= numSpotsDistributed;
            numFloorSpotsNeeded = numFloorSpotsNeeded < 0 ? 0 : numFloorSpotsNeeded;
            numFloorSpots = numFloorSpotsNeeded < numSpotsDistributed ? numFloorSpotsNeeded : numSpotsDistributed;
            UnityEngine.Random.InitState(seed - 1 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);
            yield return PlaceObjects(PickupType.Key, numFloorSpots);
            yield return new WaitForSeconds(0.1f);
            // CHARGES / LENSES START.
            if (_api.features.useFlashAmmo) {
                Debug.Log("Placing " + lensControls.total + " Lens Into the Map. ");
                numFloorSpotsNeeded -= numSpotsDistributed;
                numFloorSpotsNeeded = numFloorSpotsNeeded < 0 ? 0 : numFloorSpotsNeeded;
                numFloorSpots = numFloorSpotsNeeded < numSpotsDistributed ? numFloorSpotsNeeded : numSpotsDistributed;
                UnityEngine.Random.InitState(seed + 2 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);
                yield return PlaceObjects(PickupType.Charge, numFloorSpots);
                yield return new WaitForSeconds(0.1f);
            }
            // ESSENCES START.
            Debug.Log("Placing " + bottleControls.total + " Bottles Into the Map. ");
            numFloorSpotsNeeded -= numSpotsDistributed;
            numFloorSpotsNeeded = numFloorSpotsNeeded < 0 ? 0 : numFloorSpotsNeeded;
            numFloorSpots = numFloorSpotsNeeded < numSpotsDistributed ? numFloorSpotsNeeded : numSpotsDistributed;
            UnityEngine.Random.InitState(seed - 12 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);
            yield return PlaceObjects(PickupType.Bottle, numFloorSpots);
            yield return new WaitForSeconds(0.1f);
            // CHALKS START.
            Debug.Log("Placing " + chalkControls.total + " Chalks Into the Map. ");
            numFloorSpotsNeeded -= numSpotsDistributed;
            numFloorSpotsNeeded = numFloorSpotsNeeded < 0 ? 0 : numFloorSpotsNeeded;
            numFloorSpots = numFloorSpotsNeeded < numSpotsDistributed ? numFloorSpotsNeeded : numSpotsDistributed;
            UnityEngine.Random.InitState(seed + 8 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);
            yield return PlaceObjects(PickupType.Chalk, numFloorSpots);
            yield return new WaitForSeconds(0.1f);

            // In multiplayer, expControl.total is set to four per player entity before the stars
            // are placed.
            if (!_api.gameManager.IsSinglePlayer) {
                _api.mapgen.Settings.expControl.total = _api.multiplayer.allPlayerEntities.Count() * 4;
            }

            // if this is moved to when map is created, it would take up some merged map spots over regular allocations
            Debug.Log("Placing " + _api.mapgen.Settings.expControl.total + " exp Into the Map. ");
            UnityEngine.Random.InitState(seed + 73 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);
            // Stars get no floor share, so both star types use static spots only; silver and
            // bronze are each reseeded.
            yield return PlaceObjects(PickupType.StarSilver, 0);
            yield return new WaitForSeconds(0.1f);

            UnityEngine.Random.InitState(seed + 74 + (_api.mapgen.isStartingChapter ? 0 : 1) + _api.levelProgress.numKilled);
            yield return PlaceObjects(PickupType.StarBronze, 0);
            yield return new WaitForSeconds(0.1f);
        }

        /// <summary>
        /// Spawns local doll collectibles, only in single player and never on the final level.
        /// </summary>
        public IEnumerator PlaceDolls()
        {
            if (_api.mapgen.isFinalLevel || !_api.gameManager.IsSinglePlayer) {
                yield break;
            }

            // Reseeded before any spot is chosen, so doll placement is the same for a given start
            // node.
            UnityEngine.Random.InitState(_api.mapgen.StartNode.seed + 11);
            MonsterScareType curDollType = _api.swarmManager.curMonsterScareType;
            string dollStraing = curDollType.ToString();
            if (curDollType == MonsterScareType.Faith) {
                dollStraing = "Faith";
            }

            // Loads the doll prefab for the current monster type from Resources asynchronously and
            // yields at each end of frame until it finishes.
            ResourceRequest dollPrefabOp = Resources.LoadAsync("Dolls/Dolls-" + dollStraing);
            while (!dollPrefabOp.isDone) {
                yield return new WaitForEndOfFrame();
            }

            GameObject dollPrefab = (GameObject)dollPrefabOp.asset;

            DetectionTypes monType = Helpers.MonsterScareTypeToDetectionType(_api.swarmManager.curMonsterScareType);
            int curExp = 0;
            int dollCount = 0;
            // curExp comes from the first evidence entry with the matching detection type, and
            // maxExp is the sum of evidenceExpPoints. The doll count is the remaining gap plus 1
            // to 3, or 0 once the gap is closed. For example, a max of 10 and 7 collected give 3 +
            // (1..3) = 4 to 6 dolls.
            foreach (DetectiveProgress p in _api.progressData.evidenceList) {
                if (p.type == monType) {
                    curExp = p.collectedExp;
                    break;
                }
            }
            int maxExp = 0;
            for (int i = 0; i < _api.gameManager.evidenceExpPoints.Length; i++) {
                maxExp += _api.gameManager.evidenceExpPoints[i];
            }

            if (curExp < maxExp) {
                dollCount = Mathf.Max(0, maxExp - curExp) + UnityEngine.Random.Range(1, 4);
            }

            // Asks for dollCount hall spots and half as many room spots, one per room, at a height
            // of at least 2.
            var targetTransforms = GetStaticPlacementPositions(hallCount: dollCount, roomCount: dollCount / 2, maxPerRoom: 1, minHeight: 2f).ToList();
            Debug.Log("Number of Good Spots for Dolls: " + targetTransforms.Count);

            for (int i = 0; i < dollCount; i++) {
                Transform spawnTransform = null;
                // Once static spots run out, each remaining doll goes on a random nav node of a
                // random hall node.
                if (targetTransforms.Count == 0) {
                    var startNode = _api.mapgen.GetRandomHallNode();
                    var typ = _api.mapgen.GetMapNodeModelController(startNode);
                    var nav = typ.navNodes[UnityEngine.Random.Range(0, typ.navNodes.Count)];
                    spawnTransform = nav.transform;
                }
                else {
                    spawnTransform = targetTransforms[UnityEngine.Random.Range(0, targetTransforms.Count)];
                    targetTransforms.Remove(spawnTransform);
                }

                if (spawnTransform != null) {
                    // Dolls get a random yaw and are parented to the spot's parent, while vinyls
                    // and photos go under the map root. A static spot that is used leaves its pool
                    // and is recorded in usedPickupSpots.
                    GameObject o = Instantiate(dollPrefab, spawnTransform.position, Quaternion.Euler(0f, UnityEngine.Random.Range(-180f, 180f), 0f));
                    o.transform.SetParent(spawnTransform.parent);
                    PickupPlacementTargetController spot = spawnTransform.GetComponent<PickupPlacementTargetController>();
                    if (spot) {
                        if (unusedHallPickupSpots.Contains(spot)) {
                            unusedHallPickupSpots.Remove(spot);
                        }
                        if (unusedRoomPickupSpots.Contains(spot)) {
                            unusedRoomPickupSpots.Remove(spot);
                        }
                        usedPickupSpots.Add(o.transform, spot);
                    }
                    colletibles.Add(o);
                }
            }
        }

        /// <summary>
        /// Places one vinyl for each entry in the vinyl list that matches the current monster type;
        /// it returns early when there are none.
        /// </summary>
        public void PlaceVinyls() {
            MonsterScareType curVinylType = _api.swarmManager.curMonsterScareType;
            var targetVinyls = _api.vinylPlayer.GetVinylList().Where(v => v.type == curVinylType).ToList();
            if (targetVinyls.Count == 0) {
                return;
            }
            // Asks for one hall spot and three room spots per vinyl, at most one per room and at
            // least 2 high, so that room spots make up most of the pool.
            var targetTransforms = GetStaticPlacementPositions(hallCount: targetVinyls.Count, roomCount: targetVinyls.Count * 3, maxPerRoom: 1, minHeight: 2f).ToList();
            Debug.Log("targetTransforms for Vinyls " + targetTransforms.Count);

            for (int i = 0; i < targetVinyls.Count; i++) {
                Transform spawnTransform = null;
                if (targetTransforms.Count == 0) {
                    MapNode startNode = _api.mapgen.GetRandomHallNode();
                    var typ = _api.mapgen.GetMapNodeModelController(startNode);
                    var nav = typ.navNodes[UnityEngine.Random.Range(0, typ.navNodes.Count)];
                    spawnTransform = nav.transform;
                }
                else {
                    spawnTransform = targetTransforms[UnityEngine.Random.Range(0, targetTransforms.Count)];
                    targetTransforms.Remove(spawnTransform);
                }

                if (spawnTransform != null) {
                    GameObject o = Instantiate(vinylPrefab, spawnTransform.position, Quaternion.Euler(0f, UnityEngine.Random.Range(-180f, 180f), 0f));
                    o.transform.SetParent(_api.mapgen.mapRootTransform);
                    PickupPlacementTargetController spot = spawnTransform.GetComponent<PickupPlacementTargetController>();
                    if (spot) {
                        if (unusedHallPickupSpots.Contains(spot)) {
                            unusedHallPickupSpots.Remove(spot);
                        }
                        if (unusedRoomPickupSpots.Contains(spot)) {
                            unusedRoomPickupSpots.Remove(spot);
                        }
                        usedPickupSpots.Add(o.transform, spot);
                    }

                    // Vinyl i gets the id of targetVinyls[i], so each spawned object matches one
                    // list entry.
                    VinylPickupController vp = o.GetComponent<VinylPickupController>();
                    if (vp) {
                        vp.Setup(targetVinyls[i].id);
                    }
                    colletibles.Add(o);
                }
            }
        }

        /// <summary>
        /// Places the photos of the current chapter that have not been collected yet, never on the
        /// final level.
        /// </summary>
        public void PlacePhotos() {
            if (_api.mapgen.isFinalLevel) {
                return;
            }
            // The chapter comes from lastVanquished cast to an int; the Hoosegow theme forces
            // chapter 7.
            int chapterID = (int)_api.progressData.lastVanquished;
            if (_api.mapgen.CurMapTheme == MapThemeType.Hoosegow) {
                chapterID = 7; // hoosegow
            }

            // Make an ints array for available photo pickups (exclude collected)
            List<int> collectedIDs = new List<int>();
            // When the save has no photo data yet, creates 8 chapters of 5 photos, all false, and
            // stores it in the save wrapper.
            if (_api.saveWrapper.photoCollected == null) {
                _api.saveWrapper.photoCollected = new List<bool[]>();
                for (int i = 0; i < 8; i++) {
                    _api.saveWrapper.photoCollected.Add(new bool[5]);
                    for (int j = 0; j < _api.saveWrapper.photoCollected[i].Length; j++)
                    {
                        _api.saveWrapper.photoCollected[i][j] = false;
                    }
                }
            }
            // collectedIDs holds the indices not yet collected: for example, [true, false, true,
            // false, false] gives 1, 3 and 4.
            int len = _api.saveWrapper.photoCollected[chapterID].Length;
            for (int i = 0; i < len; i++) {
                if (!_api.saveWrapper.photoCollected[chapterID][i]) {
                    collectedIDs.Add(i);
                }
            }

            if (collectedIDs.Count == 0) {
                return; // early check if all collected current
            }

            // Asks for one hall spot and one room spot per photo, at least 1 high; the log counts
            // only spots above 2.
            var targetTransforms = GetStaticPlacementPositions(hallCount: collectedIDs.Count, roomCount: collectedIDs.Count, maxPerRoom: 1, minHeight: 1f).ToList();
            Debug.Log("targetTransforms for Photos: " + targetTransforms.Where(t => t.transform.position.y > 2f).Count());

            for (int i = 0; i < collectedIDs.Count; i++)
            {
                Transform spawnTransform = null;
                if (targetTransforms.Count == 0) {
                    MapNode startNode = _api.mapgen.GetRandomHallNode();
                    var typ = _api.mapgen.GetMapNodeModelController(startNode);
                    var nav = typ.navNodes[UnityEngine.Random.Range(0, typ.navNodes.Count)];
                    spawnTransform = nav.transform;
                }
                else {
                    spawnTransform = targetTransforms[UnityEngine.Random.Range(0, targetTransforms.Count)];
                    targetTransforms.Remove(spawnTransform);
                }

                if (spawnTransform != null) {
                    GameObject o = Instantiate(photoPrefab, spawnTransform.position, Quaternion.Euler(0f, UnityEngine.Random.Range(-180f, 180f), 0f));
                    o.transform.SetParent(_api.mapgen.mapRootTransform);
                    PickupPlacementTargetController spot = spawnTransform.GetComponent<PickupPlacementTargetController>();
                    if (spot) {
                        if (unusedHallPickupSpots.Contains(spot)) {
                            unusedHallPickupSpots.Remove(spot);
                        }
                        if (unusedRoomPickupSpots.Contains(spot)) {
                            unusedRoomPickupSpots.Remove(spot);
                        }
                        usedPickupSpots.Add(o.transform, spot);
                    }

                    PhotoPickupController pp = o.GetComponent<PhotoPickupController>();
                    if (pp) {
                        // Each photo object gets the index it represents, paired by position with
                        // collectedIDs.
                        pp.Setup(collectedIDs[i]);
                    }
                    colletibles.Add(o);
                }
            }
        }

        // GetStaticPlacementPositions
        private HashSet<Transform> GetStaticPlacementPositions(int hallCount = 5, int roomCount = 5, bool isRec = false, int maxPerRoom = 3, float minHeight = -1f)
        {
            // Chooses up to roomCount room spots and hallCount hall spots from the unused pools,
            // keeping to per-room and per-hall caps. An unmet room request is moved onto the hall
            // count, and any hall shortfall is filled with floor positions. The result is a set,
            // so a transform appears at most once.
            var placementPositionTransforms = new HashSet<Transform>();

            // Rooms -------------
            var roomSpots = unusedRoomPickupSpots.ToList();
            // For tutorial recordings, keeps only spots in the lower half of the map (by map-node
            // y). It widens that band by 0.1 of the map height on each pass until there are enough
            // spots or the limit is reached.
            if (_api.mapgen.isTutorial && isRec)
            {
                roomSpots = roomSpots.Where(t => _api.mapgen.GetMapNode(t.transform.position).coordinates.y < (_api.mapgen.Dimension.y * 0.5f)).ToList();
                float spawnDist = 0.6f;
                while (roomSpots.Count < roomCount)
                {
                    if (spawnDist >= 1f)
                    {
                        break;
                    }

                    roomSpots = unusedRoomPickupSpots.Where(t => _api.mapgen.GetMapNode(t.transform.position).coordinates.y < (_api.mapgen.Dimension.y * spawnDist)).ToList();
                    spawnDist += 0.1f;
                    spawnDist = Mathf.Min(spawnDist, 1.0f);
                }
            }
            // A minHeight of zero or less (the default is -1) turns the height filter off.
            if (minHeight > 0f) {
                roomSpots = roomSpots.Where(n => n.transform.position.y >= minHeight).ToList();
            }

            // Each drawn spot is removed from the candidate list before it is checked, so a
            // rejected draw with i-- cannot repeat forever. For example, roomCount 3 with only 2
            // acceptable spots places 2, finds the list empty at i = 2, and adds 1 to hallCount.
            for (int i = 0; i < roomCount; i++)
            {
                if (roomSpots.Count == 0)
                {
                    hallCount += (roomCount - i);
                    break;
                }
                PickupPlacementTargetController spot = roomSpots[UnityEngine.Random.Range(0, roomSpots.Count)];
                roomSpots.Remove(spot);
                MapRoom room = _api.mapgen.GetRoom(spot.transform.position);
                // Rejects a room that has already reached maxPerRoom; the count includes spots
                // given out to earlier categories.
                if (roomUsedCount.ContainsKey(room) && roomUsedCount[room] >= maxPerRoom)
                {
                    i--;
                    continue;
                }
                else if (finalMasterKeyTransform != null && Vector3.Distance(spot.transform.position, finalMasterKeyTransform.position) < _api.mapgen.MapBlockUnit) {
                    // avoid final level key pickup
                    i--;
                    continue;
                }
                else
                {
                    // The room's count goes up only when a spot is actually accepted.
                    if (roomUsedCount.ContainsKey(room))
                        roomUsedCount[room]++;
                    else
                        roomUsedCount[room]=1;
                    placementPositionTransforms.Add(spot.transform);
                }
            }

            // Halls -------------
            var hallSpots = unusedHallPickupSpots.ToList();
            // Tutorial recordings use the same widening band as rooms. In all other cases, hall
            // spots within 8 map units of the start node are excluded.
            if (_api.mapgen.isTutorial && isRec)
            {
                hallSpots = hallSpots.Where(t => _api.mapgen.GetMapNode(t.transform.position).coordinates.y < (_api.mapgen.Dimension.y * 0.5f)).ToList();
                float spawnDist = 0.6f;
                while (hallSpots.Count < hallCount)
                {
                    if (spawnDist > 1f)
                    {
                        break;
                    }
                    hallSpots = unusedHallPickupSpots.Where(t => _api.mapgen.GetMapNode(t.transform.position).coordinates.y < (_api.mapgen.Dimension.y * spawnDist)).ToList();
                    spawnDist += 0.1f;
                    spawnDist = Mathf.Min(spawnDist, 1.1f);
                }
            }
            else
            {
                hallSpots = hallSpots.Where(t => Vector3.Distance(_api.mapgen.GetMapNode(t.transform.position).coordinates, _api.mapgen.StartNode.coordinates) > 8f).ToList();
            }
            if (minHeight > 0f) {
                hallSpots = hallSpots.Where(n => n.transform.position.y >= minHeight).ToList();
            }

            // Helper
            var filteredSpots = FilterDistance(hallSpots, 51.2f);

            // Counts the hall spots that could not be found once the spaced list runs out.
            int stillNeeded = 0;
            for (int i = 0; i < hallCount; i++)
            {
                if (filteredSpots.Count == 0)
                {
                    stillNeeded = hallCount - i;
                    break;
                }
                Transform pSpot = filteredSpots[UnityEngine.Random.Range(0, filteredSpots.Count)];
                filteredSpots.Remove(pSpot);

                MapNode hallNode = _api.mapgen.GetMapNode(pSpot.transform.position);
                // Big halls share one counter per bigHallID, capped at maxPerRoom. An ordinary
                // hall node takes at most two spots, since a third is rejected once its count
                // exceeds 1.
                if(hallNode.isBigHall)
                {
                    if (bigHallUsedCount.ContainsKey(hallNode.bigHallID) && bigHallUsedCount[hallNode.bigHallID] >= maxPerRoom)
                    {
                        i--;
                        continue;
                    }
                    else
                    {
                        if (bigHallUsedCount.ContainsKey(hallNode.bigHallID))
                            bigHallUsedCount[hallNode.bigHallID]++;
                        else
                            bigHallUsedCount[hallNode.bigHallID] = 1;
                    }
                }
                else if (hallUsedCount.ContainsKey(hallNode) && hallUsedCount[hallNode] > 1)
                {
                    i--;
                    continue;
                } else {
                    if (hallUsedCount.ContainsKey(hallNode))
                        hallUsedCount[hallNode]++;
                    else
                        hallUsedCount[hallNode]=1;
                }
                placementPositionTransforms.Add(pSpot.transform);
            }

            // Floor Spots - filler
            if (stillNeeded > 0)
            {
                // The shortfall is split with the smaller half going as the hall count and the
                // rest as the room count. For example, 5 missing gives hallCount 2 and roomCount 3
                // for GetFloorPlacementPositions.
                Debug.Log("Missing " + stillNeeded + " spaces for interactive placement");

                int stillRooms = stillNeeded / 2;
                int stillHalls = stillNeeded - stillRooms;
                placementPositionTransforms.UnionWith(
                    this.GetFloorPlacementPositions(
                        _api.mapgen.GetRandomHallNode(),
                        hallCount: stillRooms,
                        roomCount: stillHalls,
                        isRec: false
                    )
                );
            }

            // Static spots returned here are not yet taken out of the pools; the caller does that
            // when it places something on them.
            return placementPositionTransforms;
        }

        /// <summary>
        /// Chooses room models and hall-node models, then returns one random nav node from each.
        /// Because models are collected in a set, a hall chosen twice counts once, and fewer
        /// transforms than requested can be returned.
        /// </summary>
        private HashSet<Transform> GetFloorPlacementPositions(MapNode startNode, int hallCount = 5, int roomCount = 5, bool isRec = false)
        {
            var mapNodeModelControllerPositions = new HashSet<MapNodeModelController>();

            // Rooms -------------
            var rooms = _api.mapgen.NormalRooms.ToList();
            if (_api.mapgen.isTutorial && isRec)
            {
                rooms = _api.mapgen.NormalRooms.Where(t => t.startPos.y < (_api.mapgen.Dimension.y * 0.5f)).ToList();
                float spawnDist = 0.6f;
                while (rooms.Count < roomCount)
                {
                    if (spawnDist >= 1f)
                    {
                        break;
                    }

                    rooms = _api.mapgen.NormalRooms.Where(t => t.startPos.y < (_api.mapgen.Dimension.y * spawnDist)).ToList();
                    spawnDist += 0.1f;
                    spawnDist = Mathf.Min(spawnDist, 1.0f);
                }
            }
            // Rooms are drawn without repeats; once none are left, the rest of the room request
            // moves onto the hall count.
            for (int i = 0; i < roomCount; i++)
            {
                if (rooms.Count == 0)
                {
                    hallCount += (roomCount - i);
                    break;
                }
                MapRoom mapRoom = rooms[UnityEngine.Random.Range(0, rooms.Count-1)];
                rooms.Remove(mapRoom);
                mapNodeModelControllerPositions.Add(mapRoom.model);
            }

            // Halls -------------
            var hallnodesdonotuse = _api.mapgen.EvenlySpacedMapNodes(
                    startNode,
                    UnityEngine.Random.Range(4, 6),
                    node => node.type == NodeType.Hall && node.model.navNodes.Count > 0
                );
            
            // The hall pool is 4 or 5 evenly spaced hall nodes around startNode (the integer Range
            // excludes 6), each with at least one nav node.
            var availableHalls = hallnodesdonotuse.ToList();
            if (_api.mapgen.isTutorial && isRec)
            {
                availableHalls = availableHalls.Where(t => t.coordinates.y < (_api.mapgen.Dimension.y * 0.5f)).ToList();
                float spawnDist = 0.6f;
                while (availableHalls.Count < hallCount)
                {
                    if (spawnDist > 1f)
                    {
                        break;
                    }

                    availableHalls = hallnodesdonotuse.Where(t => t.coordinates.y < (_api.mapgen.Dimension.y * spawnDist)).ToList();
                    spawnDist += 0.1f;
                    spawnDist = Mathf.Min(spawnDist, 1.1f);
                }
            }
            else
            {
                // Outside tutorial recordings, hall nodes within 7 map units of the start node are
                // dropped.
                availableHalls = availableHalls.Where(t => Vector2.Distance(t.coordinates, _api.mapgen.StartNode.coordinates) > 7f).ToList();
            }
            hallnodesdonotuse.Clear();

            // When the pool is empty, a random hall node is used instead, which may repeat a model
            // already in the set.
            for (int i = 0; i < hallCount; i++)
            {
                MapNode mapHallNode = _api.mapgen.StartNode;
                if (availableHalls.Count == 0)
                {
                    mapHallNode = _api.mapgen.GetRandomHallNode();
                }
                else
                {
                    mapHallNode = availableHalls[UnityEngine.Random.Range(0, availableHalls.Count)];
                    availableHalls.Remove(mapHallNode);
                }
                mapNodeModelControllerPositions.Add(_api.mapgen.GetMapNodeModelController(mapHallNode));
            }

            var transforms = new HashSet<Transform>();
            foreach (MapNodeModelController modelController in mapNodeModelControllerPositions)
            {
                // Expects each chosen model to have at least one nav node; the pool halls are
                // filtered for this.
                NavNode navNode = modelController.navNodes[UnityEngine.Random.Range(0, modelController.navNodes.Count)];
                transforms.Add(navNode.transform);
            }

            rooms.Clear();
            availableHalls.Clear();

            return transforms;
        }

        /// <summary>
        /// Spawns tape pickups locally through Instantiate. The final level mixes floor and static
        /// spots; elsewhere exactly one static room spot is requested.
        /// </summary>
        void PlaceTapePickups(int numFloorSpots = 0) {
            RecordingsManager recsControl = _api.mapgen.Settings.recordingsControl;
            MapNode startNode = _api.mapgen.GetRandomHallNode();
            var roomSpotCount = numFloorSpots;
            var hallSpotCount = 0;

            // Floor spots are split between rooms and halls only when there are two or more. For
            // example, 5 gives 2 rooms and 3 halls, while 1 gives 1 room and 0 halls.
            if (roomSpotCount > 1)
            {
                roomSpotCount = numFloorSpots / 2;
                hallSpotCount = numFloorSpots - roomSpotCount;
            }

            IEnumerable<Transform> allTransforms;
            var floorSpotTransforms = this.GetFloorPlacementPositions(
                startNode,
                hallCount: hallSpotCount,
                roomCount: roomSpotCount,
                isRec: true
            );
            // On the final level, the static request is the configured recording counts minus the
            // floor share, one per room and at least 2 high. Elsewhere only the static set is
            // iterated.
            if (_api.mapgen.isFinalLevel) {
                var staticSpot = GetStaticPlacementPositions(recsControl.InHallCount - hallSpotCount, recsControl.InRoomCount - roomSpotCount, true, 1, 2f);
                allTransforms = floorSpotTransforms.Concat(staticSpot);
            }
            else {
                allTransforms = GetStaticPlacementPositions(0, 1, true, 1, -1f);
            }
            
            foreach (Transform transform in allTransforms)
            {
                Vector3 pos = transform.position;
                bool preset = false;
                // Floor spots spawn 18 units above the nav node so the tape falls into place;
                // static spots are used exactly.
                if (floorSpotTransforms.Contains(transform))
                {
                    pos += Vector3.up * 18f;
                }
                else
                {
                    preset = true;
                }

                GameObject prefab = emilyTapeRecordingPrefab;
                if (_api.mapgen.isFinalLevel) {
                    prefab = finalLevelTapeRecordingPrefab; // Final Level Tape
                }

                GameObject recording = Instantiate(
                    prefab,
                    pos,
                    Quaternion.Euler(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(-180f, 180f), 0f)
                );
                recording.transform.SetParent(_api.mapgen.mapRootTransform);
                // The controller is taken from a child of the spawned tape, and that is what
                // CurTapePickups reports.
                spawnedTapes.Add(recording.GetComponentInChildren<TapeRecordingController>());

                if (preset)
                {
                    PickupPlacementTargetController placementTarget = transform.GetComponent<PickupPlacementTargetController>();
                    if (unusedHallPickupSpots.Contains(placementTarget))
                    {
                        unusedHallPickupSpots.Remove(placementTarget);
                    }
                    if (unusedRoomPickupSpots.Contains(placementTarget))
                    {
                        unusedRoomPickupSpots.Remove(placementTarget);
                    }
                    // Static spots leave their pools and map the tape's transform to the spot; the
                    // indexer overwrites an existing key instead of throwing.
                    usedPickupSpots[recording.transform] = placementTarget;
                }
            }
        }

        /// <summary>
        /// Places one pickup category: it reads per-type room and hall counts, takes numFloorSpots
        /// of them from floor positions and the rest from static spots, then spawns one pickup per
        /// position.
        /// </summary>
        private IEnumerator PlaceObjects(PickupType type, int numFloorSpots)
        {
            int inRoomCount = 0;
            int inHallCount = 0;
            int maxPerRoom = maxRoomPickupCount;
            // Types not listed keep 0 room and 0 hall spots. Recordings and repair kits are capped
            // at one per room.
            switch (type)
            {
                case PickupType.Bottle:
                    inRoomCount = _api.mapgen.Settings.essencesControl.InRoomCount;
                    inHallCount = _api.mapgen.Settings.essencesControl.InHallCount;
                    break;
                case PickupType.Chalk:
                    inRoomCount = _api.mapgen.Settings.chalksControl.InRoomCount;
                    inHallCount = _api.mapgen.Settings.chalksControl.InHallCount;
                    break;
                case PickupType.Recording:
                    inRoomCount = _api.mapgen.Settings.recordingsControl.InRoomCount;
                    inHallCount = _api.mapgen.Settings.recordingsControl.InHallCount;
                    maxPerRoom = 1;
                    break;
                case PickupType.Key:
                    inRoomCount = _api.mapgen.Settings.keys.InRoomCount;
                    inHallCount = _api.mapgen.Settings.keys.InHallCount;
                    break;
                case PickupType.Charge:
                    inRoomCount = _api.mapgen.Settings.lensesControl.InRoomCount;
                    inHallCount = _api.mapgen.Settings.lensesControl.InHallCount;
                    break;
                case PickupType.RepairKit:
                    inRoomCount = _api.mapgen.Settings.healthControl.InRoomCount;
                    inHallCount = _api.mapgen.Settings.healthControl.InHallCount;
                    maxPerRoom = 1;
                    break;
                case PickupType.StarGold:
                    inRoomCount = 1;
                    inHallCount = 0;
                    break;
                case PickupType.StarBronze:
                    // Exp stars split the configured counts: bronze gets the high-exp share
                    // rounded down, silver gets the rest rounded up. For example, 10 room spots at
                    // 0.25 give bronze floor(2.5) = 2 and silver ceil(7.5) = 8.
                    inRoomCount = Mathf.FloorToInt(_api.mapgen.Settings.expControl.InRoomCount * _api.mapgen.Settings.expControl.highExpPercentage);
                    inHallCount = Mathf.FloorToInt(_api.mapgen.Settings.expControl.InHallCount * _api.mapgen.Settings.expControl.highExpPercentage);
                    break;
                case PickupType.StarSilver:
                    inRoomCount = Mathf.CeilToInt(_api.mapgen.Settings.expControl.InRoomCount * (1.0f - _api.mapgen.Settings.expControl.highExpPercentage));
                    inHallCount = Mathf.CeilToInt(_api.mapgen.Settings.expControl.InHallCount * (1.0f - _api.mapgen.Settings.expControl.highExpPercentage));
                    break;
            }

            MapNode startNode = _api.mapgen.GetRandomHallNode();
            var roomSpotCount = numFloorSpots;
            var hallSpotCount = 0;

            // The same split as in PlaceTapePickups: 5 floor spots give 2 rooms and 3 halls, and 1
            // gives 1 room and 0 halls.
            if (roomSpotCount > 1)
            {
                roomSpotCount = numFloorSpots / 2;
                hallSpotCount = numFloorSpots - roomSpotCount;
            }

            // Get a collection of floorSpotTransforms & staticSpotTransforms
            var staticSpots = GetStaticPlacementPositions(inHallCount - hallSpotCount, inRoomCount - roomSpotCount, type==PickupType.Recording, maxPerRoom: maxPerRoom);
            // The static request is the configured counts minus the floor share, so floor
            // positions replace static ones rather than adding to them; a negative count requests
            // nothing. Static spots are chosen first, with the tutorial filter only for
            // recordings.
            var floorSpots = this.GetFloorPlacementPositions(
                startNode,
                hallCount: hallSpotCount,
                roomCount: roomSpotCount,
                isRec: type == PickupType.Recording
            );
            // Floor positions come first, then static ones, and each gets exactly one pickup.
            var spots = floorSpots.Concat(staticSpots);

            // Spawn something once for every position
            foreach (Transform spawnTransform in spots) {
                bool usePresetPosition = true;
                // A position counts as preset only if it carries a
                // PickupPlacementTargetController, so nav-node floor positions are dropped from
                // above.
                if (spawnTransform.GetComponent<PickupPlacementTargetController>() == null) {
                    usePresetPosition = false;
                }

                PlaceObject(type, spawnTransform, usePresetPosition);
            }

            // Saves the random state before waiting for the end of the frame and restores it
            // afterwards, so random calls made elsewhere during the wait do not change this
            // sequence.
            var randomState = UnityEngine.Random.state;
            yield return new WaitForEndOfFrame(); // Offsets for the next one
            UnityEngine.Random.state = randomState;
        }

        // Place one object on a position
        private void PlaceObject(PickupType type, Transform targetSpot, bool usePresetPosition = false)
        {
            // Spawns one networked pickup at a spot. A preset spot places it exactly with a random
            // yaw and marks the spot used; otherwise it is spawned 18 units up, tilted, and pushed
            // away with a spin.
            PrefabId prefabID = new PrefabId();
            switch (type)
            {
                case PickupType.Bottle:
                    prefabID = BoltPrefabs.EssenceBottle;
                    break;
                case PickupType.Chalk:
                    prefabID = BoltPrefabs.ChalkPickup;
                    break;
                case PickupType.Recording:
                    prefabID = BoltPrefabs.Recording;
                    break;
                case PickupType.Key:
                    prefabID = BoltPrefabs.SegmentedKey;
                    break;
                case PickupType.Charge:
                    prefabID = BoltPrefabs.LensPickup;
                    break;
                case PickupType.RepairKit:
                    prefabID = BoltPrefabs.RepairKitPickup;
                    break;
                case PickupType.StarBronze:
                    prefabID = BoltPrefabs.BronzeStarPickup;
                    break;
                case PickupType.StarSilver:
                    prefabID = BoltPrefabs.SilverStarPickup;
                    break;
            }

            // Preset spots get only a random yaw; dropped pickups also get a tilt of up to 30
            // degrees on x.
            Vector3 spawnPosition = targetSpot.position;
            Quaternion spawnRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(-180f, 180f), 0f);
            if (!usePresetPosition) {
                spawnPosition += Vector3.up * 18f;
                spawnRotation = Quaternion.Euler(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(-180f, 180f), 0f);
            }

            // Instantiated through Bolt so that the pickup exists on every peer, and named after
            // its type.
            BoltEntity bEnt = BoltNetwork.Instantiate(prefabID, spawnPosition, spawnRotation);
            bEnt.transform.name = type.ToString();

            if (type == PickupType.Recording)
            {
                // Recordings get sequential metadata indices while any remain in
                // RecordingsAvailable; beyond that, no metadata is set here.
                if (currentSpawnIndex < _api.recordingsManager.RecordingsAvailable.Count)
                {
                    RecordingController recCom = bEnt.GetComponent<RecordingController>();
                    recCom.SetMetaData(currentSpawnIndex);
                    currentSpawnIndex++;
                }
            }
            else if (type == PickupType.Chalk) {
                Chalk chalk = bEnt.GetComponent<Chalk>();
            }

            if (!usePresetPosition)
            {
                // To place this we need to choose one of the NodeConnector paths at random
                Rigidbody rigidBody = bEnt.GetComponentInChildren<Rigidbody>();

                // Get path options and then randomly choose one that may get us there (x or z)
                var directionOptions = new HashSet<Vector3>();

                // Collects the world-space vector from the pickup's map node to each connected
                // node, which gives the directions that lead out of it.
                MapNode mapNode = _api.mapgen.GetMapNode(rigidBody.transform.position);
                foreach (NodeConnector nodeConnector in mapNode.connected)
                {
                    MapNode mapNodeTo = nodeConnector.to;
                    Vector3 vector3 = _api.mapgen.MapSpaceToWorldSpace(mapNodeTo.coordinates) - _api.mapgen.MapSpaceToWorldSpace(mapNode.coordinates);
                    directionOptions.Add(vector3);
                }

                // Picks a random direction from those Helpers.OtherDirections returns for the
                // connected directions and applies an impulse of 200 along it. If there are none,
                // the push uses a random direction instead.
                var otherDirectionOptions = Helpers.OtherDirections(directionOptions).ToList();
                // Early check to make sure we have an available direction
                if (otherDirectionOptions.Count > 0)
                {
                    //we should have a direction to go to
                    Vector3 pushDirection = otherDirectionOptions[UnityEngine.Random.Range(0, otherDirectionOptions.Count)];

                    float power = 200f;
                    rigidBody.AddForce(pushDirection * power, ForceMode.Impulse);
                }
                else
                {
                    //we shouldnt be here, something wrong with the mapdata, just push in a random direction
                    Vector3 pushDirection = new Vector3(UnityEngine.Random.Range(-1, 1), 0f, UnityEngine.Random.Range(-1, 1));

                    float power = 200f;
                    rigidBody.AddForce(pushDirection * power, ForceMode.Impulse);
                }

                // Add a little tumble
                Vector3 rotateForce = Vector3.one;
                // The torque is 1 on y and between 1 and π on x and z, in the body's local space,
                // so the pickup tumbles as it falls.
                rotateForce.x *= UnityEngine.Random.Range(1f, Mathf.PI);
                rotateForce.z *= UnityEngine.Random.Range(1f, Mathf.PI);
                rigidBody.AddRelativeTorque(rotateForce);
            }
            else
            {
                // A preset spot leaves whichever pool holds it and is recorded against the
                // entity's transform, so UnregisterPickup or UnregisterRec can return it later.
                PickupPlacementTargetController placementTarget = targetSpot.GetComponent<PickupPlacementTargetController>();
                if (unusedHallPickupSpots.Contains(placementTarget))
                {
                    unusedHallPickupSpots.Remove(placementTarget);
                }
                if (unusedRoomPickupSpots.Contains(placementTarget))
                {
                    unusedRoomPickupSpots.Remove(placementTarget);
                }

                usedPickupSpots[bEnt.transform] = placementTarget;
            }
        }
    }
}

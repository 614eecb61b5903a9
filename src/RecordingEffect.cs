/*
 * Runs the recording projection effect: it picks the level's batch of recordings, plays a
 * recording, blacklist, rewind or standby clip through the video clips manager, and shows that
 * clip's texture on pooled projector objects placed in map nodes near the player. Start builds a
 * pool of 50 projectors and reads clip durations, and Setup fills the per-level batch that
 * RecordingsAvailable and RecordingFromId read. Play, BlackList, Rewind and Standby each call
 * ResetProjections, set curProjectionType and start a coroutine that ends in _Stop. While a type
 * is set, each perspective change runs a depth-limited walk from the player's node and moves
 * projectors between the pool and the nodes by comparing the new visible set with the previous
 * one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dollhouse;
using Dollhouse.Mapgen;
using UnityEngine;
using UnityEngine.Video;

using Bolt;
using UdpKit;

public class RecordingEffect : MonoBehaviour
{
    [SerializeField] private bool t_debug;

    /// <summary>
    /// Instantiated 50 times in Start, and each copy is expected to carry a
    /// RecordingsProjectorController, which GetComponent fetches.
    /// </summary>
    [SerializeField] private GameObject projectorPrefab;

    [Header("Projector Background settings")]
    private bool useStaticBorders;
    [SerializeField] private string boxTexturePath;
    /// <summary>
    /// With static borders this texture is passed to Show as both the border and the last argument;
    /// with video borders it is only the last argument.
    /// </summary>
    [SerializeField] public Texture2D boxTexture2D;

    [SerializeField] private Texture2D standbyTexture;

    [SerializeField] private string blacklistPath;
    [SerializeField] private string rewindPath;

    [Header("Projector Audio settings")]
    [SerializeField] private AudioSource burnSource;
    [SerializeField] private AudioClip runnClip;
    [SerializeField] private AudioClip burnClip;
    [SerializeField] private AudioClip standByClip;

    /// <summary>
    /// None means nothing is projecting: isProjecting, OnPause, OnUnpause and UpdatePerspective all
    /// do nothing while the type is None.
    /// </summary>
    public enum ProjectionType
    {
        None,
        Blacklist,
        Playback,
        Rewind,
        Standby
    };

    private DollhouseAPI _api;

    private Recording curRec;
    /// <summary>
    /// Target loudness for burnSource, written by the coroutines and LerpVolume and copied onto the
    /// AudioSource each frame in Update.
    /// </summary>
    private float curVol = 1f;

    private bool doneSetup;

    /// <summary>
    /// Free projectors. EnableNodes takes them from index 0, and DisableNodes and ResetProjections
    /// put them back.
    /// </summary>
    private List<RecordingsProjectorController> unusedProjectors = new List<RecordingsProjectorController>();
    /// <summary>
    /// Projectors currently assigned to each visible node, so DisableNodes can hide and return
    /// exactly those when the node leaves sight.
    /// </summary>
    private Dictionary<MapNodeModelController, HashSet<RecordingsProjectorController>> nodesWithProjectors = new Dictionary<MapNodeModelController, HashSet<RecordingsProjectorController>>();

    private ProjectionType curProjectionType;
    /// <summary>
    /// Handle to the running projection coroutine, kept so a new projection or a reset can stop it
    /// with StopCoroutine.
    /// </summary>
    private IEnumerator videoPlayerIEnu;

    private bool useStaticProjection;
    /// <summary>
    /// Getter with a side effect: it also resets useStaticProjection and sets it to true for the
    /// video-backed cases, so reading it changes that field.
    /// </summary>
    private Texture curProjectionTexture
    {
        get
        {
            Texture tex = null;
            useStaticProjection = false;
            switch (curProjectionType)
            {
                case ProjectionType.Playback:
                    if (curRec != null)
                    {
                        tex = _api.videoClipsManager.GetVideoTexture(curRec.resourcePath);
                        useStaticProjection = true;
                    }
                    break;
                case ProjectionType.Blacklist:
                    tex = _api.videoClipsManager.GetVideoTexture(blacklistPath);
                    useStaticProjection = true;
                    break;
                case ProjectionType.Rewind:
                    tex = _api.videoClipsManager.GetVideoTexture(rewindPath);
                    useStaticProjection = true;
                    break;
                case ProjectionType.Standby:
                    // Standby picks a still image: the generic standbyTexture for the starting
                    // chapter below level 12, the pursuer persona's image for other levels below
                    // 12, and the Prison container's image from level 12 on.
                    if (_api.mapgen.isStartingChapter && _api.progressData.curLevel < 12)
                    {
                        tex = standbyTexture;
                    }
                    // shift perspective
                    else if (_api.progressData.curLevel < 12)
                    {
                        CharacterRecordings record = _api.charactersData.GetCharacterRecordings(_api.levelProgress.pursuerPersona);
                        tex = record.standbyImg;
                    }
                    else
                    {
                        SpecialKillableCharacterContainer sCont = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison);
                        tex = sCont.standbyImg;
                    }
                    // Any branch that finds no image falls back to standbyTexture, so Standby
                    // returns null only if standbyTexture itself is unset.
                    if (tex == null)
                    {
                        tex = standbyTexture;
                    }
                    break;
            }
            return tex;
        }
    }

    public bool isProjecting
    {
        get
        {
            // True from the moment Play, BlackList, Rewind or Standby sets a type until _Stop or
            // ResetProjections sets it back to None.
            return (curProjectionType != ProjectionType.None);
        }
    }

    /// <summary>
    /// Depth limit for the node walk in ProcessNewNodes. Update overwrites it from the quality
    /// level once a level is running.
    /// </summary>
    private int maxDepth = 3;
    /// <summary>
    /// Batch of recordings to draw from for this level.
    /// </summary>
    private List<Recording> recordingsToSpawn = new List<Recording>();
    public List<Recording> RecordingsAvailable
    {
        get
        {
            // Returns a copy, so callers can change the list without changing the batch; the
            // Recording objects themselves are shared.
            return new List<Recording>(recordingsToSpawn);
        }
    }
    /// <summary>
    /// Inverse of IdFromRecording: an id is just the index into the current batch, and anything
    /// outside 0..Count-1 gives null.
    /// </summary>
    public Recording RecordingFromId(int id)
    {
        if (id < 0 || id >= recordingsToSpawn.Count)
        {
            return null;
        }
        return recordingsToSpawn[id];
    }
    public int IdFromRecording(Recording given)
    {
        if (given == null)
        {
            return -1;
        }
        int curId = 0;
        // Matches on localNameID rather than on reference, so a different Recording object with
        // the same localNameID gets the same index; the first match wins.
        foreach (Recording found in recordingsToSpawn)
        {
            if (found.localNameID == given.localNameID)
            {
                return curId;
            }
            curId += 1;
        }
        return -1;
    }
    private HashSet<MapNodeModelController> oldNodes = new HashSet<MapNodeModelController>();

    private bool _hasRecInRange;
    public bool hasRecInRange
    {
        get { return _hasRecInRange; }
    }

    /// <summary>
    /// Runs as a coroutine so that the optimizer subscription happens only after a 0.1 second wait;
    /// perspective changes raised before that are not received.
    /// </summary>
    private IEnumerator Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        _api.recordingsManager = this;

        // Every level load end, exit or unload hard-resets the projection, so no projectors or
        // clips carry over between levels.
        _api.LevelLoadEndEvent += ResetProjections;
        _api.LevelExitEvent += ResetProjections;
        _api.LevelUnloadProcessEvent += ResetProjections;

        _api.GamePause += OnPause;
        _api.GameUnpause += OnUnpause;
        
		yield return new WaitForSeconds(0.1f);
        _api.optimizer.ChangedPerspective += UpdatePerspective;

        // Clears any projection coroutine before the pool exists, since EnableNodes would have no
        // projectors to draw from yet.
        if (videoPlayerIEnu != null)
        {
            StopCoroutine(videoPlayerIEnu);
            videoPlayerIEnu = null;
        }

        MovieDurationDataSetup();

        useStaticBorders = true;

        GameObject projectorContainer = new GameObject("ProjectorContainer");
        projectorContainer.transform.SetParent(transform);

        // Fixed pool size: EnableNodes uses up to three projectors per visible node and never
        // creates more, so the visible nodes must not need more than 50 in total.
        for (int countVideoProj = 0; countVideoProj < 50; countVideoProj += 1)
        {
            GameObject projector = Instantiate(projectorPrefab);
            RecordingsProjectorController projController = projector.GetComponent<RecordingsProjectorController>();
            unusedProjectors.Add(projController);
            
            projector.transform.SetParent(projectorContainer.transform);
        }
        // Update does nothing until this is set, so burnSource volume is not touched before the
        // pool exists.
        doneSetup = true;
    }

    [SerializeField]
    private string movieDurationFile = "movieClipDurations";

    public IEnumerator Setup()
    {
        // Seeds Unity's shared Random so the same map seed gives the same batch. Example: seed 100
        // gives 91 for the starting chapter and 92 otherwise.
        Random.InitState((_api.mapgen.Settings.seed + ((_api.mapgen.isStartingChapter) ? 0 : 1)) - 9);
        int numRecordings = this._api.mapgen.Settings.recordingsControl.total;
        // With a total of 0 the method returns before replacing recordingsToSpawn, so whatever the
        // list already held is kept.
        if (numRecordings == 0)
        {
            yield break;
        }
        List<Recording> collected = new List<Recording>();
        // Gathers every recording collected in completed levels, plus the vanquished characters,
        // so GetRecordings can pick the batch with that progress in hand.
        foreach (LevelProgresData completed in this._api.progressData.completedLevels)
        {
            collected.AddRange(completed.recordingsCollected);
        }
        List<KillableCharType> vanquished = new List<KillableCharType>(this._api.progressData.vanquishedCharacters);
        this.recordingsToSpawn = _api.charactersData.GetRecordings(_api.progressData.curLevel, numRecordings, vanquished, collected);
    }

    private void MovieDurationDataSetup()
    {
        TextAsset movieDur = Resources.Load<TextAsset>(movieDurationFile);

        if (movieDur != null)
        {
            Dictionary<string, float> filenameToDur = new Dictionary<string, float>();
            // Each line is expected as name;seconds. Duplicate names keep their first value, and
            // lines without exactly one ';' are ignored. float.Parse uses the invariant culture and
            // throws on text it cannot read.
            string[] movieOptions = movieDur.text.Split('\n');

            for (var j = 0; j < movieOptions.Length; j++)
            {
                string[] namedump = movieOptions[j].Split(';');
                if (namedump.Length == 2 && !filenameToDur.ContainsKey(namedump[0]))
                {
                    filenameToDur.Add(namedump[0], float.Parse(namedump[1], CultureInfo.InvariantCulture));
                }
            }
            // After parsing, each character's recordings and then the Prison recordings get a
            // duration only when their resourcePath is a key in the file. Example: a line
            // "clipA;12.5" sets duration 12.5 on a recording whose resourcePath is "clipA"; other
            // recordings keep their current duration.
            KillableCharType[] killableCharArray = (KillableCharType[])KillableCharType.GetValues(typeof(KillableCharType));

            List<Recording> charRecords;
            foreach (KillableCharType kilCharType in killableCharArray)
            {
                charRecords = this._api.charactersData.GetCharacterRecordings(kilCharType).recordings;
                for (int i = 0; i < charRecords.Count; i++)
                {
                    if (filenameToDur.ContainsKey(charRecords[i].resourcePath))
                    {
                        charRecords[i].duration = filenameToDur[charRecords[i].resourcePath];
                    }
                }
            }

            // For Prison recordings
            charRecords = this._api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison).recordings;

            for (int i = 0; i < charRecords.Count; i++)
            {
                if (filenameToDur.ContainsKey(charRecords[i].resourcePath))
                {
                    charRecords[i].duration = filenameToDur[charRecords[i].resourcePath];
                }
            }
        }
    }

    /// <summary>
    /// Frees each preview and any loaded video for the batch, then empties it; RecordingFromId
    /// returns null for every id until Setup runs again.
    /// </summary>
    public void CleanUp()
    {
        foreach (Recording rec in recordingsToSpawn)
        {
            Resources.UnloadAsset(rec.preview);
            rec.preview = null;
            if (_api.videoClipsManager.IsReady(rec.resourcePath))
            {
                _api.videoClipsManager.CleanUp(rec.resourcePath);
            }
        }
        recordingsToSpawn.Clear();
    }

    private void OnPause()
    {
        // Pauses only what is running for the current type, checking IsReady first so a clip still
        // loading is left alone.
        if (isProjecting)
        {
            burnSource.Pause();
            if (curProjectionType == ProjectionType.Playback)
            {
                if (curRec != null)
                {
                    if (curRec.resourcePath != string.Empty && _api.videoClipsManager.IsReady(curRec.resourcePath))
                    {
                        _api.videoClipsManager.PauseVideoClip(curRec.resourcePath);
                    }
                }
            }
            else if (curProjectionType == ProjectionType.Blacklist)
            {
                if (_api.videoClipsManager.IsReady(blacklistPath))
                {
                    _api.videoClipsManager.PauseVideoClip(blacklistPath);
                }
            }
            else if (curProjectionType == ProjectionType.Rewind)
            {
                if (_api.videoClipsManager.IsReady(rewindPath))
                {
                    _api.videoClipsManager.PauseVideoClip(rewindPath);
                }
            }

            // The border clip only plays in Standby, which clears useStaticBorders; with static
            // borders there is nothing to pause.
            if (!useStaticBorders)
            {
                if (_api.videoClipsManager.IsReady(boxTexturePath))
                {
                    _api.videoClipsManager.PauseVideoClip(boxTexturePath);
                }
            }
        }
    }

    private void OnUnpause()
    {
        if (isProjecting)
        {
            burnSource.UnPause();
            // Restarts each clip with the same boolean argument its starting coroutine uses in
            // _BlackList, _Rewind and _Standby, and false for a playback recording.
            if (curProjectionType == ProjectionType.Playback)
            {
                if (curRec != null)
                {
                    if (curRec.resourcePath != string.Empty && _api.videoClipsManager.IsReady(curRec.resourcePath))
                    {
                        _api.videoClipsManager.PlayVideoClip(curRec.resourcePath, false);
                    }
                }
            }
            else if (curProjectionType == ProjectionType.Blacklist)
            {
                if (_api.videoClipsManager.IsReady(blacklistPath))
                {
                    _api.videoClipsManager.PlayVideoClip(blacklistPath, true);
                }
            }
            else if (curProjectionType == ProjectionType.Rewind)
            {
                if (_api.videoClipsManager.IsReady(rewindPath))
                {
                    _api.videoClipsManager.PlayVideoClip(rewindPath, false);
                }
            }

            if (!useStaticBorders)
            {
                if (_api.videoClipsManager.IsReady(boxTexturePath))
                {
                    _api.videoClipsManager.PlayVideoClip(boxTexturePath, true);
                }
            }
        }
    }

    private void Update()
    {
        if (!doneSetup)
        {
            return;
        }
        // Applied before the level check so a fade from LerpVolume still reaches the AudioSource
        // after the level has ended.
        burnSource.volume = curVol;

        if (!_api.levelStarted || _api.exitedLevel)
        {
            return;
        }

        // Higher quality levels walk fewer nodes. Example: quality 0 gives 5, quality 2 gives 3,
        // and quality 4 or above gives 1.
        maxDepth = Mathf.Max(0, 4 - QualitySettings.GetQualityLevel()) + 1;
    }

    private void UpdatePerspective(HashSet<MapNodeModelController> newNodes)
    {
        if (t_debug)
        {
            Debug.Log("We are updating recording playback perspective");
        }
        // The range flag is recomputed only while no monsters are in range; otherwise it keeps its
        // last value and the HUD pulse is left as is.
        if (!_api.scaresManager.hasMonstersInRange)
        {
            _hasRecInRange = false;
            foreach (RecordingController rc in _api.pickups.CurRecordingPickups)
            {
                // Any recording pickup closer to the local player than the augment's minimum
                // indication distance sets the flag, and the loop stops at the first one.
                if (Vector3.Distance(rc.transform.position, _api.localPlayerEntity.transform.position) < _api.augments.special.timelessRecIndicationDistMin)
                {
                    _hasRecInRange = true;
                    break;
                }
            }

            // The HUD pulse turns on only when a recording is in range and the player has the eye
            // augment at level 3 loaded.
            if (hasRecInRange && Helpers.LoadedAugment(_api.localPlayerEntity, PlayerUpgradeType.EyeAugment, 3))
            {
                _api.UI.hudDisplay.SightSwapPulseToggle(true, false);
            }
            else
            {
                _api.UI.hudDisplay.SightSwapPulseToggle(false, false);
            }
        }

        if (!isProjecting)
        {
            return;
        }

        // Replaces the optimizer's set with the nodes reachable from the player within maxDepth,
        // so only that reachable subset drives projectors.
        newNodes = ProcessNewNodes(newNodes); // checks for visible but closed doors inside

        // removing projections 
        HashSet<MapNodeModelController> disableNodes = new HashSet<MapNodeModelController>(oldNodes.Except(newNodes));
        DisableNodes(disableNodes);

        // enabling in sigth projections
        HashSet<MapNodeModelController> toEnable = new HashSet<MapNodeModelController>(newNodes.Except(oldNodes));
        EnableNodes(toEnable);

        // Becomes the baseline for the next call. ResetProjections empties it so the first update
        // after a new projection treats every visible node as new.
        oldNodes = newNodes; // don't care about previous empty
    }

    /// <summary>
    /// Fade out and disable nodes when they're no longer within player's sight.
    /// </summary>
    /// <param name="nodes"></param>
    private void DisableNodes(HashSet<MapNodeModelController> nodes)
    {
        foreach (MapNodeModelController node in nodes)
        {
            // Nodes that never received projectors, such as rooms EnableNodes skipped, are
            // ignored.
            if (nodesWithProjectors.ContainsKey(node))
            {
                HashSet<RecordingsProjectorController> projs = nodesWithProjectors[node];
                nodesWithProjectors.Remove(node);
                foreach (RecordingsProjectorController rpc in projs)
                {
                    unusedProjectors.Add(rpc);
                    if (t_debug)
                    {
                        Debug.Log("Projector fade out clip.");
                    }
                    rpc.Hide();
                }

                // Empties the removed set so the same projectors cannot also be reached through
                // it.
                projs.Clear();

            }
        }
    }

    /// <summary>
    /// Start displaying recordings in visible map nodes.
    /// </summary>
    /// <param name="nodes"></param>
    private void EnableNodes(HashSet<MapNodeModelController> nodes)
    {
        foreach (MapNodeModelController node in nodes)
        {
            HashSet<RecordingsProjectorController> thisNodesProjs;
            if (nodesWithProjectors.ContainsKey(node))
            {
                thisNodesProjs = nodesWithProjectors[node];
                thisNodesProjs.Clear();
            }
            else
            {
                thisNodesProjs = new HashSet<RecordingsProjectorController>();
            }

            MapRoom thisRoom;
            if (_api.mapgen.GetRoom(node.transform.position, out thisRoom))
            {
                // Only normal rooms and nodes with no room at all get projectors; any other room
                // type skips the node entirely, including the default projector below.
                if (thisRoom.type != MapRoomType.NormalRoom)
                {
                    continue;
                }

                int doorCount = 0;
                // it is a lounge
                MapNode thisNode = _api.mapgen.GetMapNode(node.transform.position);
                // Places a projector at the far end of each connection that is not a door, at most
                // two per node, so a node gets up to three projectors with the default one.
                for (int i = 0; i < thisNode.connected.Count; i += 1)
                {
                    if (thisNode.connected[i].type == PathType.Door)
                    {
                        continue;
                    }

                    if (doorCount >= 2) { continue; }

                    // only ever going to spawn two for lounges.
                    RecordingsProjectorController rpc = unusedProjectors[0];

                    Vector3 geo = _api.mapgen.MapSpaceToWorldSpace(thisNode.connected[i].to);
                    rpc.transform.position = geo;

                    // The video border is used only while Standby has cleared useStaticBorders and
                    // the border clip is loaded; otherwise the static box texture fills both
                    // slots.
                    if (!useStaticBorders && _api.videoClipsManager.IsReady(boxTexturePath))
                    {
                        Texture borders = _api.videoClipsManager.GetVideoTexture(boxTexturePath);
                        rpc.Show(curProjectionTexture, borders, boxTexture2D);
                    }
                    else
                    {
                        rpc.Show(curProjectionTexture, boxTexture2D, boxTexture2D);
                    }

                    thisNodesProjs.Add(rpc);
                    unusedProjectors.Remove(rpc);

                    doorCount += 1;
                }
            }

            // default case should just work
            RecordingsProjectorController defRpc = unusedProjectors[0];
            unusedProjectors.Remove(defRpc);
            defRpc.transform.position = node.transform.position;

            if (!useStaticBorders && _api.videoClipsManager.IsReady(boxTexturePath))
            {
                Texture borders = _api.videoClipsManager.GetVideoTexture(boxTexturePath);
                defRpc.Show(curProjectionTexture, borders, boxTexture2D);
            }
            else
            {
                defRpc.Show(curProjectionTexture, boxTexture2D, boxTexture2D);
            }

            thisNodesProjs.Add(defRpc);
            nodesWithProjectors[node] = thisNodesProjs;
        }
    }

    /// <summary>
    /// Processes news nodes in light of the reference point (currently: player location).
    /// Optionally filters results before returning.
    /// </summary>
    /// <param name="shownNodes"></param>
    /// <returns></returns>
    private HashSet<MapNodeModelController> ProcessNewNodes(HashSet<MapNodeModelController> shownNodes)
    {
        HashSet<MapNodeModelController> visibleNodes = new HashSet<MapNodeModelController>();
        Vector3 playerPos = _api.optimizer.PerspectivePosition;
        
        // Breadth-style walk from the player's node. nodeToDepth holds the depth each node was
        // reached at and referenced holds nodes already expanded, so none is expanded twice.
        MapNode firstNode = _api.mapgen.GetMapNode(playerPos);
        // Node to depth for visited nodes
        HashSet<MapNode> pending = new HashSet<MapNode>()
        {
            firstNode
        };
        HashSet<MapNode> referenced = new HashSet<MapNode>();
        Dictionary<MapNode, int> nodeToDepth = new Dictionary<MapNode, int>()
        {
            { firstNode, 0 }
        };
        while (pending.Count > 0)
        {
            // pending is a HashSet, so ElementAt(0) takes whichever element enumerates first, not
            // the oldest; adding a node already pending does not duplicate it but does overwrite
            // its recorded depth.
            MapNode node = pending.ElementAt(0);
            referenced.Add(node);
            pending.Remove(node);
            MapNodeModelController nodeController = _api.mapgen.GetMapNodeModelController(node);
            int depth = nodeToDepth[node];
            // The starting node is always included, even if it is not in shownNodes.
            visibleNodes.Add(nodeController);

            foreach (NodeConnector conn in node.connected)
            {
                MapNode connectedNode = conn.to;
                int newDepth = depth + 1;
                MapNodeModelController connController = _api.mapgen.GetMapNodeModelController(connectedNode);
                // Room-to-room links are never followed, and a U hallway without a door is never
                // entered.
                if ((node.type == NodeType.Room && connectedNode.type == NodeType.Room))
                {
                    continue;
                }
                if (connectedNode.type == NodeType.Hall && ((HallwayModelController)connController).type == HallwayType.U && !((HallwayModelController)connController).HasDoor())
                {
                    continue;
                }

                bool closedDoor = false;
                // For a door link the door belongs to whichever end is the hallway: the current
                // node if it is a hall, otherwise the connected node. Both casts need a
                // HallwayModelController there.
                if (conn.type == PathType.Door)
                {
                    if (node.type == NodeType.Hall)
                    {
                        HallwayModelController hall = (HallwayModelController)nodeController;
                        if (hall)
                        {
                            closedDoor = hall.door.isClosed;
                        }
                    }
                    else
                    {
                        HallwayModelController hall = (HallwayModelController)connController;
                        if (hall)
                        {
                            closedDoor = hall.door.isClosed;
                        }
                    }
                }
                // A neighbour is queued only if the optimizer showed it, it has not been expanded,
                // it lies within maxDepth, and no closed door is in the way. Example: with
                // maxDepth 3, nodes at depth 3 are included and depth 4 is not.
                if (shownNodes.Contains(connController) && !referenced.Contains(connectedNode) && newDepth <= maxDepth && !closedDoor)
                {

                    nodeToDepth[connectedNode] = newDepth;
                    pending.Add(connectedNode);
                }
            }
        }
        return visibleNodes;
    }

    /// <summary>
    /// Eases curVol from its current value to the clamped target with a Hermite curve. Example:
    /// duration 1 and 0.5 seconds elapsed gives progress 0.5; the last line lands exactly on the
    /// target.
    /// </summary>
    IEnumerator LerpVolume(float target, float duration = 1f)
    {
        target = Mathf.Clamp01(target);
        float startVal = curVol;
        float startTime = Time.time;

        while (Time.time - startTime < duration)
        {
            float progress = (Time.time - startTime) / duration;
            float curVal = Mathfx.Hermite(startVal, target, progress);

            curVol = curVal;
            yield return new WaitForEndOfFrame();
        }

        curVol = target;
    }

    /// <summary>
    /// Ends the current projection with the fade-out in _Stop rather than the instant cut in
    /// ResetProjections; videoPlayerIEnu is stopped but keeps its value.
    /// </summary>
    public void StopProjections()
    {
        if (videoPlayerIEnu != null)
        {
            StopCoroutine(videoPlayerIEnu);
        }
        StartCoroutine(_Stop());
    }

    /// <summary>
    /// Instant teardown with no fade: stops and unloads the current type's clip and the border
    /// clip, sets the type to None, hides every assigned projector and returns it to the pool.
    /// </summary>
    private void ResetProjections()
    {
        useStaticBorders = true;

        if (videoPlayerIEnu != null)
        {
            StopCoroutine(videoPlayerIEnu);
        }

        if (curProjectionType == ProjectionType.Playback)
        {
            if (curRec != null)
            {
                // curRec is cleared only when it had a non-empty resourcePath.
                if (curRec.resourcePath != string.Empty)
                {
                    if (_api.videoClipsManager.IsReady(curRec.resourcePath))
                    {
                        if (_api.videoClipsManager.IsPlaying(curRec.resourcePath))
                        {
                            _api.videoClipsManager.StopVideoClip(curRec.resourcePath);
                        }
                        _api.videoClipsManager.CleanUp(curRec.resourcePath);

                    }
                    curRec = null;
                }
            }
        }
        else if (curProjectionType == ProjectionType.Blacklist)
        {
            if (_api.videoClipsManager.IsPlaying(blacklistPath))
            {
                _api.videoClipsManager.StopVideoClip(blacklistPath);
            }
            _api.videoClipsManager.CleanUp(blacklistPath);
        }
        else if (curProjectionType == ProjectionType.Rewind)
        {
            if (_api.videoClipsManager.IsPlaying(rewindPath))
            {
                _api.videoClipsManager.StopVideoClip(rewindPath);
            }
            _api.videoClipsManager.CleanUp(rewindPath);
        }

        if (_api.videoClipsManager.IsReady(boxTexturePath))
        {
            if (_api.videoClipsManager.IsPlaying(boxTexturePath))
            {
                _api.videoClipsManager.StopVideoClip(boxTexturePath);
            }
            _api.videoClipsManager.CleanUp(boxTexturePath);
        }

        curProjectionType = ProjectionType.None;

        foreach (KeyValuePair<MapNodeModelController, HashSet<RecordingsProjectorController>> projs in nodesWithProjectors)
        {
            HashSet<RecordingsProjectorController> set = projs.Value;

            foreach (RecordingsProjectorController rpc in set)
            {
                unusedProjectors.Add(rpc);
                rpc.Hide();
            }

            set.Clear();
        }

        nodesWithProjectors.Clear();
        // oldNodes must be emptied along with the projectors: otherwise the next UpdatePerspective
        // would see nodes still in view as old and never give them projectors again.
        oldNodes.Clear(); // needed so that disables take place on transition
    }

    public void Play(Recording rec)
    {
        if (rec == null)
        {
            return;
        }
        // The reset comes first so the previous clip and projectors are gone before the new type
        // becomes visible to UpdatePerspective.
        ResetProjections();
        curProjectionType = ProjectionType.Playback;
        curRec = rec;
        videoPlayerIEnu = _Play();
        StartCoroutine(videoPlayerIEnu);
    }
    private IEnumerator _Play()
    {
        float startTime = Time.time;
        curVol = 1f;

        if (curRec.resourcePath != string.Empty)
        {
            float maxWaitLoadDuration = 5f; // MAGIC NUMBER
            if (!_api.videoClipsManager.IsReady(curRec.resourcePath))
            {
                _api.videoClipsManager.VideoClipRequest(curRec.resourcePath);
            }

            // Waits up to 5 seconds for the clip to load. If it is still not ready after that, the
            // coroutine ends without sound, dimming or _Stop.
            while (!_api.videoClipsManager.IsReady(curRec.resourcePath) && Time.time - startTime < maxWaitLoadDuration)
            {
                yield return new WaitForEndOfFrame();
            }

            if (!_api.videoClipsManager.IsReady(curRec.resourcePath) && Time.time - startTime >= maxWaitLoadDuration)
            {
                yield break;
            }

            _api.videoClipsManager.PlayVideoClip(curRec.resourcePath);
            if (t_debug)
            {
                Debug.Log("Pojecting Recording Video:" + curRec.name);
            }
        }
        else
        {
            // A recording without a resourcePath plays no video but still gets the sound, the
            // dimming and the timed stop below.
            if (t_debug)
            {
                Debug.Log("Cannot find movieClip for recording: " + curRec.name);
            }
        }

        //load video in, sound effect, etc.
        burnSource.clip = runnClip;
        burnSource.Play();

        _api.scaresManager.Dim();

        // One frame passes before the optimizer refresh and the burn call.
        yield return new WaitForEndOfFrame();
        _api.optimizer.Refresh();
        _api.BurnRecording();

        startTime = Time.time;
        // The clock restarts here, so loading time does not count. Each paused frame moves
        // startTime forward by that frame's length, so paused time is not counted. Example:
        // duration 10 stops after 9.5 seconds of unpaused play.
        while (Time.time - startTime < curRec.duration - 0.5f) // Padding time to prevent shards popping/blinking too early
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                startTime += Time.deltaTime;
            }
            yield return new WaitForEndOfFrame();
        }

        yield return _Stop();
    }

    private IEnumerator _Stop()
    {
        // Projectors are hidden but stay in nodesWithProjectors; they return to unusedProjectors
        // only in DisableNodes or ResetProjections.
        foreach(KeyValuePair<MapNodeModelController, HashSet<RecordingsProjectorController>> projs in nodesWithProjectors)
        {
            HashSet<RecordingsProjectorController> set = projs.Value;

            foreach (RecordingsProjectorController rpc in set)
            {
                rpc.Hide();
            }
        }

        // The type is cached and cleared before the waits, so UpdatePerspective stops placing
        // projectors right away while the cleanup below still knows which clip to unload.
        ProjectionType cachedProjType = (curProjectionType); 
        curProjectionType = ProjectionType.None;
        
        _api.scaresManager.UnDim();

        // Fades the audio to silence over the default 1 second, then waits 0.8 seconds before
        // stopping the source.
        yield return StartCoroutine(LerpVolume(0f));

        yield return new WaitForSeconds(0.8f); // Magic time to let fragments fall

        burnSource.Stop();

        // The border clip is stopped and unloaded only if it is still playing; a loaded but
        // stopped border clip stays loaded.
        if (_api.videoClipsManager.IsPlaying(boxTexturePath))
        {
            _api.videoClipsManager.StopVideoClip(boxTexturePath);
            _api.videoClipsManager.CleanUp(boxTexturePath);
        }

        if (cachedProjType == ProjectionType.Playback)
        {
            if (curRec != null)
            {
                if (_api.videoClipsManager.IsPlaying(curRec.resourcePath))
                {
                    _api.videoClipsManager.StopVideoClip(curRec.resourcePath);
                }
                _api.videoClipsManager.CleanUp(curRec.resourcePath);
                curRec = null;
            }
        }
        else if (cachedProjType == ProjectionType.Blacklist)
        {
            if (_api.videoClipsManager.IsPlaying(blacklistPath))
            {
                _api.videoClipsManager.StopVideoClip(blacklistPath);
            }
            _api.videoClipsManager.CleanUp(blacklistPath);
        }
        else if (cachedProjType == ProjectionType.Rewind)
        {
            if (_api.videoClipsManager.IsPlaying(rewindPath))
            {
                _api.videoClipsManager.StopVideoClip(rewindPath);
            }
            _api.videoClipsManager.CleanUp(rewindPath);
        }
    }

    public void Standby()
    {
        ResetProjections();
        curProjectionType = ProjectionType.Standby;
        videoPlayerIEnu = _Standby();
        StartCoroutine(videoPlayerIEnu);
    }

    private IEnumerator _Standby()
    {
        // Clearing useStaticBorders makes EnableNodes and the pause handlers use the border video
        // for this projection.
        useStaticBorders = false;

        if (!_api.videoClipsManager.IsReady(boxTexturePath))
        {
            _api.videoClipsManager.VideoClipRequest(boxTexturePath);

            // Unlike _Play, this waits with no timeout until the border clip is ready.
            while (!_api.videoClipsManager.IsReady(boxTexturePath))
            {
                yield return new WaitForEndOfFrame();
            }
        }
        _api.videoClipsManager.PlayVideoClip(boxTexturePath, true); // is always showing

        // Standby lasts as long as the swarm chase sequence, then fades out through _Stop and
        // restores static borders.
        while (_api.swarmManager.inChaseSequence)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return _Stop();
        useStaticBorders = true;
        
        videoPlayerIEnu = null;
    }

    public void BlackList(Recording rec)
    {
        ResetProjections();
        curProjectionType = ProjectionType.Blacklist;
        videoPlayerIEnu = _BlackList();
        StartCoroutine(videoPlayerIEnu);
    }

    private IEnumerator _BlackList()
    {
        // Requests the clip only when it is not already loaded, then waits with no timeout.
        if (!_api.videoClipsManager.IsReady(blacklistPath))
        {
            _api.videoClipsManager.VideoClipRequest(blacklistPath);
        }

        while (!_api.videoClipsManager.IsReady(blacklistPath))
        {
            yield return new WaitForEndOfFrame();
        }

        curVol = 1f;
        burnSource.clip = runnClip;
        burnSource.Play();

        _api.videoClipsManager.PlayVideoClip(blacklistPath, true);

        _api.scaresManager.Dim();

        float startTime = Time.time;

        // Ends at whichever comes first: the clip stops playing, or 5 seconds of unpaused time
        // pass.
        while (_api.videoClipsManager.IsPlaying(blacklistPath) && Time.time - startTime < 5f) // magic duration as long as blacklist vid
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                startTime += Time.deltaTime;
            }
            yield return new WaitForEndOfFrame();
        }

        yield return _Stop();
        videoPlayerIEnu = null;
    }

    public void Rewind()
    {
        ResetProjections();
        curProjectionType = ProjectionType.Rewind;
        videoPlayerIEnu = _Rewind();
        StartCoroutine(videoPlayerIEnu);
    }

    private IEnumerator _Rewind()
    {
        // Unlike _Play and _BlackList, this requests the rewind clip even when it is already
        // ready.
        _api.videoClipsManager.VideoClipRequest(rewindPath);
        while (!_api.videoClipsManager.IsReady(rewindPath))
        {
            yield return new WaitForEndOfFrame();
        }

        curVol = 1f;
        burnSource.clip = runnClip;
        burnSource.Play();
        _api.videoClipsManager.PlayVideoClip(rewindPath, false);

        _api.scaresManager.Dim();

        float startTime = Time.time;

        // Ends when the clip stops or after 1.5 seconds of unpaused time, with pauses extending
        // the limit the same way as in _Play.
        while (_api.videoClipsManager.IsPlaying(rewindPath) && Time.time - startTime < 1.5f) // approximate time of vid
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                startTime += Time.deltaTime;
            }
            yield return new WaitForEndOfFrame();
        }

        yield return _Stop();
        videoPlayerIEnu = null;
    }
}

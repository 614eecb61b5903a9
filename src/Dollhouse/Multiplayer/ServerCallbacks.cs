/*
 * Runs the host-side match flow for a Bolt versus game. It accepts or refuses joins, tracks the
 * lobby phases (vote, character pick, prep) with flags, and starts map generation once every
 * player has prepped. Generation goes as a chain of Bolt events: MapgenStartEvent loads the level,
 * MapgenEndEvent gates entity spawning in SetupNetworkEntities, MapgenOptimizeStartEvent runs
 * optimization, and MapgenOptimizerEndEvent starts TimedRoundCycling, which runs the timed match,
 * item drops, recording rounds and kill-target picks. Kills go from KillingPlayerStart through the
 * GracePeriod coroutine and ClearVictimInventory, and KillingPlayerDone respawns the victim away
 * from the other players. Disconnects and interrupted loads all end in UnloadDueToDisconnect.
 */
using Bolt;
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UdpKit;
using UnityEngine;

namespace Dollhouse.Multiplayer
{
    /// <summary>
    /// Bolt creates this listener only when the game runs as host, so every callback below runs on
    /// the server.
    /// </summary>
    [BoltGlobalBehaviour(BoltNetworkModes.Host)]
    public class ServerCallbacks : GlobalEventListener
    {
        /// <summary>
        /// Cached in Start. Every callback reads it, so Bolt events must not arrive before Start
        /// has run.
        /// </summary>
        private DollhouseAPI _api;
        private bool isTestServer = false;
        /// <summary>
        /// The four phase flags are set by VotingStartEvent (vote), ShowVoteResults (char),
        /// _DelayCharacterCheck (prep) and MapgenStartEvent (mapgen), and are reset in
        /// BoltStartDone. Disconnected reads them to pick a status code and to decide which
        /// readiness check to run again.
        /// </summary>
        private bool prepStarted = false;
        private bool charStarted = false;
        private bool voteStarted = false;
        private bool mapgenStarted = false;

        /// <summary>
        /// Index of the playable character named "Manni". It stays 0 when no name matches. New
        /// lobby entries start on this index, and the "cha" handler lets several players hold it at
        /// once.
        /// </summary>
        private int manniPos = 0;
        /// <summary>
        /// Lobby character picks, one entry per "ini" chat message, keyed by the id string the
        /// sender put after the command head.
        /// </summary>
        private List<PlayerCharacterSelectedPair> characterSelected;

        private void Start()
        {
            _api = DollhouseAPI.Instance;

            // When more than one entry matches, the loop keeps the last matching index.
            for (int i = 0; i < _api.upgradeData.playableCharacters.Count; i++)
            {
                if (_api.upgradeData.playableCharacters[i].name == "Manni")
                    manniPos = i;
            }
        }

        /// <summary>
        /// Each read builds a new 10-character string, drawing every character from the 36-symbol
        /// alphabet with Unity's Random, so two reads almost never return the same value.
        /// </summary>
        private string serverID
        {
            get
            {
                return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 10)
                  .Select(s => s[UnityEngine.Random.Range(0, s.Length)]).ToArray());
            }
        }

        /// <summary>
        /// Counts the recording rounds started in the current match. TimedRoundCycling resets it to
        /// 0 and increments it once per round.
        /// </summary>
        private int curRoundId = 0;

        /// <summary>
        /// Set when a shutdown or a total disconnect happens while loading. OnMapgenComplete,
        /// SetupNetworkEntities and TimedRoundCycling check it and unload instead of moving to the
        /// next step.
        /// </summary>
        private bool interruptedMapgen = false;
        /// <summary>
        /// Set once the server starts leaving on its own, so BoltShutdownBegin does not call
        /// LeaveServer a second time.
        /// </summary>
        private bool shutdownInitiated = false;
        #region Bolt Callbacks

        /// <summary>
        /// The server player is registered first, before the test-mode and single-player checks, so
        /// it exists in PlayerRegistry in every mode.
        /// </summary>
        public override void BoltStartDone()
        {
            Debug.Log("Bolt started as Host");

            // some weird race condition where the server player object gets created before bolt on the server is ready for it
            PlayerRegistry.CreateServerPlayer();

            // In the test load mode the host sends a fixed vote right away, so voting does not
            // wait for manual input.
            if (_api.gameManager.t_debug.loadMode == GameController.DebugSettings.TestLoadType.MultiplayerServer)
            {
                isTestServer = true;
                _api.multiplayer.SendVote(new int[] { 2, 0, 0, 0 });
            }
            else
            {
                isTestServer = false;
            }

            // Single-player stops here, so no server info, seed or phase reset is done and
            // characterSelected is not created or cleared.
            if (_api.gameManager.IsSinglePlayer)
            {
                return;
            }

            var data = new ServerInfo();
            // Unity's integer Range excludes the upper bound, so the seed can be any int except
            // int.MaxValue. The seed is also stored in the versus mapgen settings so
            // ConnectRequest can give joiners the same value.
            data.seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            data.internalID = isTestServer ? "IOMJZ8WYOA2" : serverID;

            _api.gameManager.versusLevelSettings.mapgenSettings.seed = data.seed;

            // Set server info
            BoltNetwork.SetServerInfo("Game" + serverID, data);

            // Publishes internalID, which is the fixed test id or one serverID read. The session
            // name above uses a different serverID read.
            _api.multiplayer.AnnounceBoltServerID(data.internalID);
            prepStarted = false;
            charStarted = false;
            voteStarted = false;
            mapgenStarted = false;

            // The list is created only once and cleared on every start, so picks from an earlier
            // session never carry over.
            if (characterSelected == null)
            {
                characterSelected = new List<PlayerCharacterSelectedPair>();
            }
            characterSelected.Clear();
        }

        /// <summary>
        /// Runs when Bolt begins shutting down. LeaveServer is skipped when shutdownInitiated shows
        /// the server already left itself.
        /// </summary>
        public override void BoltShutdownBegin(AddCallback callbacks)
        {
            Debug.Log("Bolt shutdown: cleaning up PlayerRegistry.");
            // Do not announce the host leaving if we shut down from a non-multiplayer scene On visiting a non-multiplayer scene, if multiplayer lobby ui gets enabled 
            // again, it will set us back to the game screen while the game is not loading it..
            if (!shutdownInitiated)
            {
                // During loading the lobby UI is not shown. The flag is set instead, so the mapgen
                // callbacks unload the level when they next run.
                if (_api.gameManager.IsLoading)
                {
                    interruptedMapgen = true;
                }
                else
                {
                    _api.UI.mpMenu.LeaveServer("youleftlobby", false);
                }
            }
            // Registers BoltShutdownCompleted with Bolt, so the registry is cleared only after
            // shutdown has finished.
            callbacks.Invoke(BoltShutdownCompleted);
        }

        private void BoltShutdownCompleted()
        {
            PlayerRegistry.Clear();
        }

        #endregion

        #region Connect Requests

        /// <summary>
        /// Checks run in order: a full server is refused with isFull, then a loading or running
        /// match is refused with gameStarted. Otherwise the join is accepted and the token carries
        /// the map seed.
        /// </summary>
        public override void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token)
        {
            Debug.Log("Checking Credentials before deciding to allow connection");

            // The count includes the host's own player record, which BoltStartDone creates.
            if (PlayerRegistry.Count >= _api.multiplayer.MaxPlayersAccepted)
            {
                var token2 = new ConnectRejectToken();
                token2.isFull = true;
                // refuse the connection
                BoltNetwork.Refuse(endpoint, token2);
            }
            else if (_api.gameManager.IsLoading || _api.levelStarted)
            {
                var token2 = new ConnectRejectToken();
                token2.gameStarted = true;
                // refuse the connection
                BoltNetwork.Refuse(endpoint, token2);
            }
            else
            {
                Debug.Log("Accepted connection request from player!");
                var data = new ConnectAcceptedToken();
                data.seed = _api.gameManager.versusLevelSettings.mapgenSettings.seed;

                // accept the connection
                BoltNetwork.Accept(endpoint, data);
            }
        }

        /// <summary>
        /// Every accepted connection gets a player record. Disconnected later flags that record but
        /// keeps it.
        /// </summary>
        public override void Connected(BoltConnection con)
        {
            PlayerRegistry.CreateClientPlayer(con);
        }

        /// <summary>
        /// Marks the leaver, clears its party-list binding, broadcasts connection status, and then
        /// either tears down the session or re-runs the readiness check for the current phase.
        /// </summary>
        public override void Disconnected(BoltConnection con)
        {
            var player = PlayerRegistry.GetPlayer(con);
            // The record stays in the registry with disconnected set, and spawn, kill and scoring
            // code skips records flagged this way.
            if (player != null)
            {
                player.disconnected = true;
            }
            _api.debug.Log("Disconnected Client id: " + con.ConnectionId + ", due to: " + con.DisconnectReason.ToString());

            List<PartyMemberInfo> members = _api.multiplayer.GetPartyInfo();
            // Clearing boltConnected makes AnnounceAllConnectionStatus report this member with a
            // leading 0.
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i] != null && members[i].boltCon == con)
                {
                    members[i].boltCon = null;
                    members[i].boltConnected = false;
                }
            }

            // Announce connection status to use for the party list member icons                                                 
            if (mapgenStarted)
            {
                // The cmd code follows the furthest phase reached: 3 after mapgen started, 2
                // during voting, 1 otherwise. The "zca" chat path uses 0.
                AnnounceAllConnectionStatus(3);
            }
            else if (voteStarted)
            {
                AnnounceAllConnectionStatus(2);
            }
            else
            {
                AnnounceAllConnectionStatus(1);
            }

            // if everyone has disconnected (besides the server), we should try to kick and start it back up again.
            if (PlayerRegistry.everyoneDisconnected && (prepStarted || voteStarted || charStarted))
            {
                // How the session stops depends on game state: in a level it unloads at once
                // (unless the level was already exited), during a transition it defers through
                // interruptedMapgen, and in the lobby it leaves the server.
                if (_api.gameState == GameState.InGame || _api.gameState == GameState.PauseMenu || _api.gameState == GameState.PhotoMode)
                {
                    if (!_api.exitedLevel)
                        UnloadDueToDisconnect();
                }
                else if (_api.gameState == GameState.Transition)
                {
                    _api.debug.Log("Mapgen interrupted because everyone disconnected.");
                    interruptedMapgen = true;
                }
                else if (_api.gameState == GameState.InMPMenu)
                {
                    shutdownInitiated = true;
                    _api.UI.mpMenu.LeaveServer("youleftlobby", true);
                    _api.debug.Log("Everyone has disconnected.");
                }
            }
            else
            {
                // The leaver may have been the last player the current phase was waiting on, so
                // the phase's completion check runs again here.
                if (prepStarted)
                {
                    // Count > 1 requires at least one client besides the host before generation
                    // starts, and mapgenStarted stops a second start.
                    if (PlayerRegistry.everyoneHasPreped && PlayerRegistry.Count > 1 && !mapgenStarted)
                    {
                        var evnt = MapgenStartEvent.Create(GlobalTargets.OnlyServer);
                        evnt.Send();
                    }
                    return;
                }
                else if (charStarted)
                {
                    // Re-checks character prep results after a frame, as SendPrepDataEvent does.
                    StartCoroutine(_DelayCharacterCheck());
                }
                else if (voteStarted)
                {
                    if (PlayerRegistry.everyoneHasVoted)
                    {
                        _api.multiplayer.CompileVoteResults();
                    }
                }
            }
        }

        #endregion

        #region Custom Event Callbacks

        public override void OnEvent(VotingStartEvent evnt)
        {
            // Voting counts as started here, and Disconnected then reports status code 2.
            voteStarted = true;
            //in case last player DCd and we are still in lobby
            _api.multiplayer.CloseLobby();
        }

        public override void OnEvent(ShowVoteResults evnt)
        {
            charStarted = true;
        }

        public override void OnEvent(SendPrepToServer evnt)
        {
            // Stores the sender's loadout and marks them prepped. The ID lists come in as strings
            // and are parsed by StringToList.
            PlayerObject player = PlayerRegistry.GetPlayer(evnt.RaisedBy);
            player.hasPreped = true;

            player.characterID = evnt.curCharacterID;
            player.outfitID = evnt.outfitID;
            player.equippedDoodleIDs = _api.multiplayer.StringToList(evnt.doodleIDs);
            player.equippedAbilityIDs = _api.multiplayer.StringToList(evnt.abilityIDs);
            player.equippedAugmentIDs = _api.multiplayer.StringToList(evnt.augmentIDs);
            player.equippedAugmentTypes = _api.multiplayer.StringToList(evnt.augmentTypes);

            if (isTestServer)
            {
                Debug.Log("Loading abilities received for " + evnt.curCharacterID + " with " + evnt.abilityIDs);
            }

            // Once every registered player has prepped, the host sends MapgenStartEvent to itself
            // and handles it in the OnEvent below.
            if (PlayerRegistry.everyoneHasPreped && PlayerRegistry.Count > 0)
            {
                var mEvnt = MapgenStartEvent.Create(GlobalTargets.OnlyServer);
                mEvnt.Send();
            }
            else if (PlayerRegistry.everyoneHasPreped && isTestServer)
            {
                var mEvnt = MapgenStartEvent.Create(GlobalTargets.OnlyServer);
                mEvnt.Send();
            }
        }

        /// <summary>
        /// Clears the lobby hint flags, hides the multiplayer menu and loads the versus level.
        /// OnMapgenComplete is passed in as the completion callback.
        /// </summary>
        public override void OnEvent(MapgenStartEvent evnt)
        {
            //make sure the lobby doesn't show up after mapgen starts
            for (int i = 0; i < _api.UI.mpHintDatas.Length; i++)
            {
                if (_api.UI.mpHintDatas[i] != null)
                {
                    _api.UI.mpHintDatas[i].shown = false;
                }

            }

            Debug.Log("Server side mapgen started");

            // Set before loading starts, so any disconnect during the load reports status code 3.
            mapgenStarted = true;
            _api.UI.mpMenu.HideMPMenu(true);

            _api.gameManager.LoadLevel(_api.gameManager.versusLevelSettings, OnMapgenComplete);
        }

        /// <summary>
        /// Runs when LoadLevel finishes. If the load was interrupted or Bolt stopped, it unloads.
        /// Otherwise it tells the clients that generation has ended.
        /// </summary>
        public void OnMapgenComplete()
        {
            if (interruptedMapgen || !BoltNetwork.IsRunning)
            {
                UnloadDueToDisconnect();
                return;
            }

            var evnt = MapgenEndEvent.Create(GlobalTargets.OnlyClients);
            evnt.Send();
        }

        public override void OnEvent(MapgenEndEvent evnt)
        {
            // Marks whichever player raised the event as having a loaded map. SetupNetworkEntities
            // waits until every player is marked.
            var player = PlayerRegistry.GetPlayer(evnt.RaisedBy);
            player.hasLoadedMap = true;

            // Ignore duplicate calls
            if (setupNetworkEntitiesIenu != null)
                return;

            // The enumerator is kept in a field, so later MapgenEndEvents return early instead of
            // starting a second spawn pass. It is reset to null when the pass ends or aborts.
            setupNetworkEntitiesIenu = SetupNetworkEntities();
            StartCoroutine(setupNetworkEntitiesIenu);
        }
        private IEnumerator setupNetworkEntitiesIenu = null;
        /// <summary>
        /// Waits frame by frame until every player has loaded the map, then places doors and
        /// pickups in that order. Each connected player then spawns at a random hall node, and the
        /// host sends itself MapgenOptimizeStartEvent.
        /// </summary>
        private IEnumerator SetupNetworkEntities()
        {
            while (!PlayerRegistry.everyoneHasLoadedMap)
            {
                yield return new WaitForEndOfFrame();
            }

            if (interruptedMapgen || !BoltNetwork.IsRunning)
            {
                UnloadDueToDisconnect();
                setupNetworkEntitiesIenu = null;
                yield break;
            }
            // spawn things!!!

            // put in the doors
            yield return _api.doorsManager.PlaceDoors();

            // Spawn in the trash and other pickups
            yield return _api.pickups.PutStuffIn();

            var players = PlayerRegistry.allPlayers.ToList();
            var monsterPlayer = players[UnityEngine.Random.Range(0, players.Count)];

            bool testServeSpawn = false;
            foreach (var player in players)
            {
                // Disconnected players get no character, so later loops over allPlayerEntities do
                // not include them.
                if (player.disconnected)
                    continue;

                var node = _api.mapgen.GetRandomHallNode();
                Vector3 worldSpot = _api.mapgen.MapSpaceToWorldSpace(node);

                var customizeToken = new CharacterCustomizationToken();
                customizeToken.characterID = player.characterID;
                customizeToken.skinID = player.outfitID;

                // Assign reconnect credentials key if available 
                if (player.isClient)
                {
                    // For clients, the id from the connect token becomes playerInfoKey. The host
                    // uses its local id instead.
                    var credToken = (PlayerCredToken)player.connection.ConnectToken;
                    if (credToken != null)
                    {
                        customizeToken.playerInfoKey = credToken.id;
                    }
                }
                else
                {
                    customizeToken.playerInfoKey = _api.multiplayer.GetLocalId();
                }

                // all charas spawn by Manni
                if (customizeToken.characterID == (int)CharacterType.Manni)
                {
                    // Unity's integer Range excludes its upper bound, so a player who picked Manni
                    // is given a replacement ID strictly below Manni's enum value and never Manni
                    // itself.
                    int totalCharaNum = (int)CharacterType.Manni;
                    customizeToken.replacementCharID = UnityEngine.Random.Range(0, totalCharaNum);
                }

                player.Spawn(customizeToken, worldSpot, Quaternion.identity);
                // spawns dummy playerControllers for easy testing of multiplayer on one computer using synced debug buttons
                if (isTestServer && !testServeSpawn)
                {
                    // Fake controllers are spawned only once, right after the first connected
                    // player spawns, and they walk out from that player's node.
                    testServeSpawn = true;
                    var visitedNodes = new HashSet<MapNode>();
                    var remainingCharacterIDs = new List<int>();
                    // Candidate IDs run from 0 up to and including Manni's enum value.
                    for (int i = 0; i <= (int)CharacterType.Manni; i++)
                    {
                        remainingCharacterIDs.Add(i);
                    }
                    visitedNodes.Add(node);
                    MapNode cur = node;

                    // Three fakes by default. When custom fake players are enabled, the custom ID
                    // list and count are used instead.
                    int clYSpawnCount = 3;
                    if (_api.multiplayer.t_isUsingCustomFakePlayers)
                    {
                        remainingCharacterIDs = _api.multiplayer.t_customFakePlayerIds;
                        clYSpawnCount = _api.multiplayer.t_customFakePlayersCount;
                    }

                    for (int i = 0; i < clYSpawnCount; i++)
                    {
                        // Moves to the first neighbour that has at least two connections and is
                        // not in visitedNodes. If there is none, it falls back to a random hall
                        // node.
                        var nextHalls = cur.connected.Where(con => con.to.connected.Count >= 2 && !visitedNodes.Contains(con.to)).ToList();
                        if (nextHalls.Count > 0)
                        {
                            cur = nextHalls[0].to;
                        }
                        else
                        {
                            cur = _api.mapgen.GetRandomHallNode();
                        }

                        Vector3 fakeWorldSpot = _api.mapgen.MapSpaceToWorldSpace(cur);
                        
                        var fakeCustomizeToken = new CharacterCustomizationToken();
                        // Each drawn ID is removed, so fakes get distinct characters while the
                        // list has entries left.
                        fakeCustomizeToken.characterID = remainingCharacterIDs[UnityEngine.Random.Range(0, remainingCharacterIDs.Count)];
                        remainingCharacterIDs.Remove(fakeCustomizeToken.characterID);
                        fakeCustomizeToken.skinID = 0;
                        // The fake's loop index, as a string, serves as its playerInfoKey.
                        fakeCustomizeToken.playerInfoKey = i.ToString();

                        BoltEntity fakePlayerController = BoltNetwork.Instantiate(BoltPrefabs.PlayerControllerPrefab, fakeCustomizeToken, fakeWorldSpot, Quaternion.identity);
                    }
                }



            }

            // Spawning is done, so the host sends itself the optimization step.
            var mapgenEvnt = MapgenOptimizeStartEvent.Create(GlobalTargets.OnlyServer);
            mapgenEvnt.Send();

            // Cleared at the end so the next match can run a spawn pass again.
            setupNetworkEntitiesIenu = null;
        }

        public override void OnEvent(MapgenOptimizeStartEvent evnt)
        {
            StartCoroutine(MapgenOptimizeStep());
        }

        /// <summary>
        /// Optimizes the map and then runs the optimizer, moving the loading bar from 0.8 to 0.9 to
        /// 1. The clients are told only after both steps finish.
        /// </summary>
        private IEnumerator MapgenOptimizeStep()
        {
            _api.UI.loadingScreen.ShowLoadingBar(0.8f);
            yield return _api.mapgen.Optimize();

            _api.UI.loadingScreen.ShowLoadingBar(0.9f);
            yield return _api.optimizer.Init();
            _api.swarmManager.IgnoreManniPhysics();
            _api.UI.loadingScreen.ShowLoadingBar(1f);

            var mapgenEvnt = MapgenOptimizerEndEvent.Create(GlobalTargets.OnlyClients);
            mapgenEvnt.Send();
        }

        public override void OnEvent(MapgenOptimizerEndEvent evnt)
        {
            // Works like the MapgenEndEvent handler: it marks the raiser as optimized, and the
            // stored enumerator lets only the first event start round tracking.
            var player = PlayerRegistry.GetPlayer(evnt.RaisedBy);
            player.hasOptimized = true;

            // Ignore duplicate calls
            if (roundTrackingIenu != null)
                return;

            roundTrackingIenu = TimedRoundCycling();
            StartCoroutine(roundTrackingIenu);
        }

        private IEnumerator roundTrackingIenu = null;

        /// <summary>
        /// Hunter-to-target pairs assigned in the current recording round. SelectNewKillTarget
        /// reads it to avoid mutual pairs.
        /// </summary>
        private Dictionary<BoltEntity, BoltEntity> curRoundKillTargets = new Dictionary<BoltEntity, BoltEntity>();
        /// <summary>
        /// Victim-to-killer pairs for kills started this round. KillingPlayerStart fills it and
        /// each new recording round clears it.
        /// </summary>
        private Dictionary<BoltEntity, BoltEntity> lastRoundKilledBy = new Dictionary<BoltEntity, BoltEntity>();
        /// <summary>
        /// Waits until every player has optimized, gives clients control of their characters, and
        /// schedules a synced countdown. It then loops once per frame, running drops, door locks
        /// and recording rounds, until a score reaches maxPoint, the timer ends or Bolt stops. Both
        /// endings send LevelEndEvent.
        /// </summary>
        IEnumerator TimedRoundCycling()
        {
            while (!PlayerRegistry.everyoneHasOptimized)
            {
                yield return new WaitForEndOfFrame();
            }

            if (interruptedMapgen || !BoltNetwork.IsRunning)
            {
                UnloadDueToDisconnect();
                setupNetworkEntitiesIenu = null;
                yield break;
            }

            foreach (var client in PlayerRegistry.allPlayers)
            {
                // Control is assigned only to connected clients whose character is not yet
                // controlled, so a second pass does not reassign control.
                if (client.isClient && !client.disconnected && !client.character.isControlled)
                {
                    client.character.AssignControl(client.connection);
                }
            }

            // Start is 4 seconds of server time ahead, which leaves room for the countdown. For
            // example, ServerTime 100 and countDownTimer 300 give a start of 104 and an end of
            // 404.
            float targetStartTime = BoltNetwork.ServerTime + 4;
            float targetEndTime = targetStartTime + _api.progressData.countDownTimer;

            // Telling all clients to play countdown
            var mapgenEvnt = LevelStartEvent.Create(GlobalTargets.OnlyServer);
            mapgenEvnt.targetStartTime = targetStartTime;
            mapgenEvnt.targetEndTime = targetEndTime;
            mapgenEvnt.Send();

            // Recording state is set up before waiting, so the first UpdateRecState call in the
            // loop has a base to work from.
            _api.multiplayer.InitRecState();

            // this wait means the server and client are in sync for knowing when the game starts!
            while (!_api.levelStarted && BoltNetwork.IsRunning)
            {
                yield return new WaitForEndOfFrame();
            }

            // The first drop waits a full AddDropWaitTime. The first recording round fires on the
            // first loop pass, because nextAddRecTime is the current time.
            float nextAddDropTime = BoltNetwork.ServerTime + _api.multiplayer.AddDropWaitTime;
            float nextAddRecTime = BoltNetwork.ServerTime;

            curRoundId = 0;
            // Track game progress!
            while (BoltNetwork.ServerTime < targetEndTime && BoltNetwork.IsRunning)
            {
                // A snapshot is taken each frame. A score check on any connected player at or
                // above maxPoint ends the match early.
                var curPlayers = PlayerRegistry.allPlayers.ToList();
                if (curPlayers.Exists(p => !p.disconnected && p.character != null && _api.multiplayer.score(p.character.GetState<IPlayerState>()) >= _api.multiplayer.maxPoint))
                {
                    //this sends us through levelManager down to level end event (like the endgame actions achievement and county win sfx and stopping timer)
                    var score_end_evnt = LevelEndEvent.Create(GlobalTargets.OnlyServer);
                    score_end_evnt.Send();
                    yield break;
                }

                // Game is continuing

                // Spawn time
                if (BoltNetwork.ServerTime >= nextAddDropTime)
                {
                    // The next drop time advances by a fixed step, not from "now", so drops keep
                    // their cadence even when a frame is late. Each drop adds 3 pickups per
                    // connected player; for example, 4 players give 12.
                    nextAddDropTime += _api.multiplayer.AddDropWaitTime;
                    _api.pickups.AddMoreThings(_api.multiplayer.CurConnectedPlayersCount * 3);

                    // Collects the rooms and map nodes that hold players, so the lock below never
                    // closes a door on someone.
                    List<MapRoom> playerHallways = new List<MapRoom>();
                    List<MapNode> playerNodes = new List<MapNode>();
                    foreach (var playerEntity in _api.multiplayer.allPlayerEntities)
                    {
                         MapRoom playerRoom;
                        if (_api.mapgen.GetRoom(playerEntity.transform.position, out playerRoom))
                        {
                            playerHallways.Add(playerRoom);
                        }

                        MapNode playerNode = _api.mapgen.GetMapNode(playerEntity.transform.position);
                        playerNodes.Add(playerNode);
                    }

                    // Locks at most one door per drop. The door is the first one belonging to a
                    // normal room with no players, that is not already locked, and whose door node
                    // holds no player. An open door is closed before it is locked.
                    var normalRooms = _api.mapgen.NormalRooms.ToList();
                    var freeHallways = normalRooms.Except(playerHallways);
                    foreach (var hall in freeHallways)
                    {
                        var doorNode = _api.mapgen.GetMapNode(hall.hallSpace);
                        var door = doorNode.model.door;
                        if (door.isLocked || playerNodes.Contains(doorNode)) continue;            
                        if (!door.isClosed)
                        {
                            door.Close();
                        }
                        door.Lock();
                        Debug.Log("Locking free door.", door.gameObject);
                        break;
                    }
                }

                // Recording time
                if (BoltNetwork.ServerTime >= nextAddRecTime && _api.countDownTimer.curCountDownTime > 10)
                {
                    // Recording rounds start only while more than 10 seconds remain on the
                    // countdown.
                    _api.multiplayer.UpdateRecState();
                    var waitTime = _api.multiplayer.AddRecWaitTime;

                    // If the following round would begin within 20 seconds of match end, this
                    // round is stretched to 10 seconds past the end. For example, with
                    // nextAddRecTime 380, waitTime 60 and end 404: 460 > 404, so waitTime becomes
                    // 34 and the next round time of 414 is never reached.
                    if (nextAddRecTime + waitTime + 20 > targetEndTime)
                    {
                        waitTime = (targetEndTime - nextAddRecTime) + 10;
                    }

                    nextAddRecTime += waitTime;

                    // Three recordings per player entity, capped at 13. For example, 5 players
                    // give 15, which is clamped to 13.
                    var spawnCount = _api.multiplayer.allPlayerEntities.Count() * 3;
                    spawnCount = Mathf.Clamp(spawnCount, 0, 13);//Clamp to the highest correlating count (7 players at that time) so no more are spawned
                    // Caps the spawn so the total does not pass maxRecsSpawned. For example, with
                    // a maximum of 20, a current count of 15 and a spawn of 9, the spawn is cut to
                    // 5. At or above the maximum it becomes 0.
                    if ((_api.pickups.CurRecordingPickups.Count < _api.multiplayer.maxRecsSpawned) && (_api.pickups.CurRecordingPickups.Count + spawnCount > _api.multiplayer.maxRecsSpawned))
                    {
                        spawnCount = Mathf.Max(0, _api.multiplayer.maxRecsSpawned - _api.pickups.CurRecordingPickups.Count);
                    }
                    else if (_api.pickups.CurRecordingPickups.Count >= _api.multiplayer.maxRecsSpawned)
                    {
                        spawnCount = 0;
                    }

                    _api.pickups.AddRecordings(waitTime, spawnCount);

                    // The previous round's targets are copied before clearing, so target selection
                    // can steer away from repeating them.
                    var lastRoundKillTargets = new Dictionary<BoltEntity, BoltEntity>(curRoundKillTargets);
                    curRoundKillTargets.Clear();
                    var priorityOrderedPlayers = _api.multiplayer.allPlayerEntities.ToList();

                    // Since ToList returns a copy of the list, we can use Shuffle for an idea on equal score list, so anyone could get a better priority for taking targets.
                    priorityOrderedPlayers = Helpers.Shuffle(priorityOrderedPlayers);
                    // After the shuffle, players who had no target last round sort ahead of those
                    // who had one, so they pick targets first.
                    priorityOrderedPlayers.Sort((p1, p2) => (lastRoundKillTargets.ContainsKey(p1) ? 1 : 0).CompareTo((lastRoundKillTargets.ContainsKey(p2) ? 1 : 0)));
                    foreach (var playerEntity in priorityOrderedPlayers)
                    {
                        IPlayerState playerState = playerEntity.GetState<IPlayerState>();
                        // A player with the LastLaugh augment who was killed last round keeps the
                        // target GracePeriod gave them. Every other player gets a new target.
                        if (!Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.CharactersUpgrade, (int)CharactersAugments.LastLaugh) || !lastRoundKilledBy.ContainsKey(playerEntity))
                        {
                            SelectNewKillTarget(playerEntity, lastRoundKillTargets);
                        }

                        // EvelynsLastWill adds evelyn_lastWill_addCount to bottles, chalks and
                        // keys every round. Each amount is clamped to its maximum.
                        if (Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.CharactersUpgrade, (int)CharactersAugments.EvelynsLastWill))
                        {
                            playerState.invBottles.CurrAmount += _api.augments.characters.evelyn_lastWill_addCount;
                            if (playerState.invBottles.CurrAmount > playerState.invBottles.MaxAmount) playerState.invBottles.CurrAmount = playerState.invBottles.MaxAmount;

                            playerState.invChalks.CurrAmount += _api.augments.characters.evelyn_lastWill_addCount;
                            if (playerState.invChalks.CurrAmount > playerState.invChalks.MaxAmount) playerState.invChalks.CurrAmount = playerState.invChalks.MaxAmount;

                            playerState.invKeys.CurrAmount += _api.augments.characters.evelyn_lastWill_addCount;
                            if (playerState.invKeys.CurrAmount > playerState.invKeys.MaxAmount) playerState.invKeys.CurrAmount = playerState.invKeys.MaxAmount;
                        }
                    }

                    // Kill history is cleared only after targets are picked, because the LastLaugh
                    // check above reads it.
                    lastRoundKilledBy.Clear();
                    var next_round_evnt = LevelRoundStartEvent.Create(GlobalTargets.OnlyServer);
                    next_round_evnt.Send();
                    curRoundId++;
                }
                yield return new WaitForEndOfFrame();
            }

            // Reached when the timer runs out or Bolt stops running.
            var game_end_evnt = LevelEndEvent.Create(GlobalTargets.OnlyServer);
            game_end_evnt.Send();
        }

        public override void OnEvent(SendVoteToServer evnt)
        {
            PlayerObject player = PlayerRegistry.GetPlayer(evnt.RaisedBy);

            player.hasVoted = true;
            // The vote is stored in the order theme, size, budget, duration. Results are compiled
            // when the last player votes.
            player.voteResults = new int[4];
            player.voteResults[0] = evnt.theme;
            player.voteResults[1] = evnt.size;
            player.voteResults[2] = evnt.budget;
            player.voteResults[3] = evnt.duration;

            if (PlayerRegistry.everyoneHasVoted)
            {
                _api.multiplayer.CompileVoteResults();
            }
        }

        public override void OnEvent(SendNewChatMessage evnt)
        {
            // Each message is a 3-character command head followed by a key. Anything shorter is
            // dropped.
            if (evnt.message == null || evnt.message.Length < 3)
                return;

            DateTime dt = DateTime.Now;
            var evntMsg = UpdateMessages.Create(GlobalTargets.OnlyServer);
            // The timestamp comes from the host's local clock.
            evntMsg.time = dt.ToString("HH:mm:ss");
            string head = evnt.message.Substring(0, 3);
            string key = evnt.message.Substring(3);

            switch (head)
            {
                case "ini":
                    // Registers the sender's key on Manni's index, so a new player starts on the
                    // character that several players may share.
                    characterSelected.Add(new PlayerCharacterSelectedPair(key, manniPos));
                    evntMsg.message = "ininull";
                    break;

                case "cha":
                    // The key must hold a 20-character id followed by a two-digit index; for
                    // example, the id followed by "03" selects index 3.
                    if (key.Length < 22)
                        break;

                    string ch1_key = key.Substring(0, 20);
                    int select_num;
                    // A value such as "-1" parses but is rejected by the range check below.
                    if (!int.TryParse(key.Substring(20, 2), out select_num))
                        break;

                    if (select_num < 0 || select_num >= _api.upgradeData.playableCharacters.Count)
                        break;

                    bool can_be_selected = true;
                    bool[] disabled_list = new bool[_api.upgradeData.playableCharacters.Count];
                    int idx = -1;

                    for (int i = 0; i < disabled_list.Length; i++)
                    {
                        disabled_list[i] = false;
                    }

                    // A pick is blocked when anyone in the list already holds that index, unless
                    // it is Manni's index. Every other player's current character is marked
                    // disabled.
                    for (int i = 0; i < characterSelected.Count; i++)
                    {
                        if (characterSelected[i].character == select_num && manniPos != select_num)
                        {
                            can_be_selected = false;
                        }

                        if (characterSelected[i].id == ch1_key)
                        {
                            idx = i;
                        }
                        else
                        {
                            disabled_list[characterSelected[i].character] = true;
                        }
                    }

                    // A sender who never sent "ini" gets no reply.
                    if (idx < 0)
                        break;

                    if (can_be_selected)
                    {
                        characterSelected[idx].character = select_num;
                    }

                    // The sender's own resulting character is also marked, so the flag list shows
                    // every taken slot.
                    disabled_list[characterSelected[idx].character] = true;

                    // The reply is "cha", the id, a two-digit character index, and then one "1" or
                    // "0" per playable character. For example, with four characters, sender on 2
                    // and another player on 0: "cha" + id + "02" + "1010".
                    evntMsg.message = "cha" + ch1_key + characterSelected[idx].character.ToString("00");

                    for (int i = 0; i < disabled_list.Length; i++)
                    {
                        evntMsg.message += disabled_list[i] ? "1" : "0";
                    }

                    break;

                case "zca":
                    // The key is parsed as an unsigned party id. Matching members among the first
                    // 8 are bound to the sender's connection, and status code 0 is broadcast.
                    List<PartyMemberInfo> members = _api.multiplayer.GetPartyInfo();
                    ulong curPlayerId = 0;
                    if (ulong.TryParse(key, out curPlayerId))
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            if (i < members.Count && members[i] != null && members[i].id == curPlayerId)
                            {
                                members[i].boltCon = evnt.RaisedBy;
                                members[i].boltConnected = true;
                            }
                        }

                        AnnounceAllConnectionStatus(0);
                    }

                    // The empty message stops the chat send below. This command only updates party
                    // status.
                    evntMsg.message = string.Empty;
                    break;

                case "msg":
                    // Chat text is echoed with its head, so receivers can route on the same
                    // 3-character prefix.
                    evntMsg.message = head + key;
                    break;
            }

            // Unknown heads leave message null, so nothing is sent.
            if (evntMsg.message != null && evntMsg.message != string.Empty)
            {
                evntMsg.Send();
            }
        }

        /// <summary>
        /// Fills the event's eight player slots. A slot holds "1" or "0" for connected, followed by
        /// the id zero-padded to 20 digits, or "N" when there is no member. For example, a
        /// connected member with id 42 gives "1" plus 00000000000000000042.
        /// </summary>
        private void AnnounceAllConnectionStatus(int cmd)
        {
            var members = _api.multiplayer.GetPartyInfo();

            string playerInfo = string.Empty;//id
            PartyStatusEvent curStatusEvnt = PartyStatusEvent.Create(GlobalTargets.OnlyServer);
            curStatusEvnt.cmd = cmd;

            for (int i = 0; i < 8; i++)
            {
                if (i < members.Count && members[i] != null)
                {
                    playerInfo = "" + ((members[i].boltConnected) ? 1 : 0) + members[i].id.ToString("00000000000000000000");
                }
                else
                {
                    playerInfo = "N";
                }

                switch (i)
                {
                    case 0:
                        curStatusEvnt.playerID1 = playerInfo;
                        break;
                    case 1:
                        curStatusEvnt.playerID2 = playerInfo;
                        break;
                    case 2:
                        curStatusEvnt.playerID3 = playerInfo;
                        break;
                    case 3:
                        curStatusEvnt.playerID4 = playerInfo;
                        break;
                    case 4:
                        curStatusEvnt.playerID5 = playerInfo;
                        break;
                    case 5:
                        curStatusEvnt.playerID6 = playerInfo;
                        break;
                    case 6:
                        curStatusEvnt.playerID7 = playerInfo;
                        break;
                    case 7:
                        curStatusEvnt.playerID8 = playerInfo;
                        break;
                }
            }

            curStatusEvnt.Send();
        }

        public override void OnEvent(SendPrepDataEvent evnt)
        {
            StartCoroutine(_DelayCharacterCheck());
        }

        /// <summary>
        /// Waits until the end of the frame before comparing counts. It expects one prep result per
        /// client connection plus one for the host; for example, 3 clients need 4 results. It then
        /// broadcasts "chvnull" and moves to the prep phase.
        /// </summary>
        private IEnumerator _DelayCharacterCheck()
        {
            yield return new WaitForEndOfFrame();
            if (_api.multiplayer.playerPrepResults.Count - 1 == BoltNetwork.Connections.Count())
            {
                var charEvnt = UpdateMessages.Create(GlobalTargets.OnlyServer);
                charEvnt.message = "chvnull";
                charEvnt.Send();

                prepStarted = true;
            }
        }

        /// <summary>
        /// inKillMode holds both sides of each pending player kill, isUnrehearsedDeath holds
        /// victims struck again by their killer during the grace period, and isKilling maps killer
        /// to victim.
        /// </summary>
        private HashSet<BoltEntity> inKillMode = new HashSet<BoltEntity>();
        private HashSet<BoltEntity> isUnrehearsedDeath = new HashSet<BoltEntity>();
        private Dictionary<BoltEntity, BoltEntity> isKilling = new Dictionary<BoltEntity, BoltEntity>();

        /// <summary>
        /// Applies one strike to the sender's lens. When the lens is nearly shattered, it starts an
        /// environmental kill with no killer.
        /// </summary>
        public override void OnEvent(MannequinStrikeDamageEvent evnt)
        {
            PlayerObject affectedPlayer = PlayerRegistry.GetPlayer(evnt.RaisedBy);
            if (affectedPlayer.disconnected) return;

            // The isServer flag of the affected player is passed through to StruckByAmount.
            var evntCon = affectedPlayer.isServer;
            var affectedPlayerController = affectedPlayer.character.GetComponent<PlayerController.PlayerController>();

            if (evnt.hasNegativeEffect)
            {
                if (_api.mapgen.CurMapTheme == MapThemeType.Hotel)
                {
                    // hotel
                    // every hit after the second stops give negative effect
                    affectedPlayerController.StruckByAmount(1f / (_api.swarmManager.maxHitsToTheEye - 1f), Vector3.up, evntCon);
                }
                else if (_api.mapgen.CurMapTheme == MapThemeType.Hospital)
                {
                    // hospital
                    // slow 80% and 100 % tiredness
                    affectedPlayerController.SlowTarget(0.8f, 2);
                    // Hospital hits also apply the slow and full tiredness, along with the normal
                    // per-hit fraction.
                    affectedPlayerController.state.tiredness = 1;
                    affectedPlayerController.StruckByAmount(1f / _api.swarmManager.maxHitsToTheEye, Vector3.up, evntCon);
                }
                else
                {
                    // other map
                    affectedPlayerController.StruckByAmount(1f / _api.swarmManager.maxHitsToTheEye, Vector3.up, evntCon);
                }
            }
            else
            {
                affectedPlayerController.StruckByAmount(1f / _api.swarmManager.maxHitsToTheEye, Vector3.up, evntCon);
            }

            // The 0.99 threshold together with the isKilling check sends at most one start event
            // while a kill is in progress.
            if (affectedPlayerController.state.invLens.shatterVal >= 0.99f && !affectedPlayerController.state.isKilling)
            {
                var killEvent = KillingPlayerStart.Create(GlobalTargets.OnlyClients);
                killEvent.killer = null;
                killEvent.killed = affectedPlayer.character;
                killEvent.Send();
            }
        }
        public override void OnEvent(SetSpecificDoorState evnt)
        {
            // Requests are ignored for a missing entity, for entities without door state, and for
            // locked or disabled doors.
            if (evnt.TargetDoor == null) return;
 
            if (!evnt.TargetDoor.StateIs<IDoorState>())
            {
                return;
            }

            var door = evnt.TargetDoor.GetComponent<DoorController>();
            if (door.isLocked || door.isDisabled) return;

            if (evnt.newDoorState)
            {
                door.Open();
            }
            else
            {
                door.Close();
            }
        }

        // Note: this is executed on the server
        private void ClearVictimInventory(BoltEntity victimEntity, BoltEntity killerEntity)
        {
            IPlayerState victimState = victimEntity.GetState<IPlayerState>();
            _api.pickups.AddMore(PickupType.Chalk, victimState.invChalks.CurrAmount / 2);
            _api.pickups.AddMore(PickupType.Bottle, victimState.invBottles.CurrAmount / 2);
            _api.pickups.AddMore(PickupType.Key, victimState.invKeys.CurrAmount);
            _api.pickups.AddMore(PickupType.Charge, victimState.invLens.CurrAmount / 2);
            _api.pickups.AddMore(PickupType.RepairKit, victimState.invLens.numHealthpacks / 1);
            victimState.invChalks.CurrAmount = 0;
            victimState.invBottles.CurrAmount = 0;
            victimState.invLens.chargeUsedPercentage = 1;
            victimState.invLens.numHealthpacks = 0;
            victimState.invLens.CurrAmount = 0;
            victimState.invKeys.CurrAmount = 0;
            
            if(Helpers.LoadedAugment(victimEntity, PlayerUpgradeType.WardrobeAugment, (int)WardrobeAugments.ScavengerHunt))
            {
                victimState.invChalks.CurrAmount++;
                victimState.invBottles.CurrAmount++;
                victimState.invLens.CurrAmount++;
                victimState.invKeys.CurrAmount++;
                victimState.invLens.numHealthpacks++;
            }

            int victimPoint = 0;
            if (killerEntity == null)
            {
                // An environmental death costs the victim every recording, and all of them are
                // dropped as pickups.
                victimPoint = victimState.invRecs.curCollectedCount;
                victimState.invRecs.curCollectedCount = 0;
            }
            else
            {
                IPlayerState killerState = killerEntity.GetState<IPlayerState>();
                if (victimEntity == killerState.killTarget)
                {
                    // For a correct target, the killer gains killRightKillerGain and the victim
                    // loses min(count, killRightVictimLose), and that loss is dropped. For
                    // example, with gain 3, lose 5 and a victim holding 7: the victim goes to 2,
                    // the killer gets +3 and 5 drop.
                    int killerPoint = _api.multiplayer.killRightKillerGain;
                    if ((victimState.invRecs.curCollectedCount - killerPoint) >= 0)
                    {
                        victimPoint = Mathf.Min(victimState.invRecs.curCollectedCount, _api.multiplayer.killRightVictimLose);
                        victimState.invRecs.curCollectedCount -= victimPoint;
                        killerState.invRecs.curCollectedCount += killerPoint;
                    }
                    else
                    {
                        // This expression reduces to the victim's count. For example, with gain 3
                        // and a victim holding 2: the killer gets +2, the victim goes to 0, and 2
                        // drop.
                        victimPoint = killerPoint - (killerPoint - victimState.invRecs.curCollectedCount);
                        victimState.invRecs.curCollectedCount = 0;
                        killerState.invRecs.curCollectedCount += victimPoint;
                    }
                }
                else
                {
                    // A wrong target moves points only when the victim was struck again during the
                    // grace period. victimPoint stays 0 in this branch, so nothing drops.
                    int killerPoint = isUnrehearsedDeath.Contains(victimEntity) ? _api.multiplayer.killWrongGainPoint : 0;
                    if ((victimState.invRecs.curCollectedCount - killerPoint) >= 0)
                    {
                        victimState.invRecs.curCollectedCount -= killerPoint;
                        killerState.invRecs.curCollectedCount += killerPoint;
                    }
                    else
                    {
                        int part = killerPoint - (killerPoint - victimState.invRecs.curCollectedCount);
                        victimState.invRecs.curCollectedCount = 0;
                        killerState.invRecs.curCollectedCount += part;
                    }
                }
                // Uses the same maxRecsSpawned cap as the recording rounds, so a kill never pushes
                // ground recordings past the limit.
                if ((_api.pickups.CurRecordingPickups.Count < _api.multiplayer.maxRecsSpawned) && (_api.pickups.CurRecordingPickups.Count + victimPoint > _api.multiplayer.maxRecsSpawned))
                {
                    victimPoint = Mathf.Max(0, _api.multiplayer.maxRecsSpawned - _api.pickups.CurRecordingPickups.Count);
                }
                else if (_api.pickups.CurRecordingPickups.Count >= _api.multiplayer.maxRecsSpawned)
                {
                    victimPoint = 0;
                }
            }

            if (victimPoint > 0)
            {
                _api.pickups.AddRecordings(-1, victimPoint);
            }
        }

        public override void OnEvent(KillingPlayerStart evnt)
        {
            if (evnt.killed == null) return;

            IPlayerState playerState = evnt.killed.GetState<IPlayerState>();
            // The victim's counts are captured before any clearing, so the animation event carries
            // the amounts the victim held.
            int vicBottle = playerState.invBottles.CurrAmount;
            int vicLens = playerState.invLens.CurrAmount;
            int vicRecs = playerState.invRecs.curCollectedCount;
            int vicChalks = playerState.invChalks.CurrAmount;
            int vicKeys = playerState.invKeys.CurrAmount;

            // With no killer (lens shatter), the isKilling flag lets a victim go through this only
            // once. Their inventory is cleared at once and the death always counts as correct.
            if (evnt.killer == null)
            {
                if (playerState.isKilling)
                    return;

                playerState.isKilling = true;
                ClearVictimInventory(evnt.killed, null);

                var killEvent = KillingPlayerAnimation.Create(GlobalTargets.OnlyServer);
                killEvent.killer = null;
                killEvent.victim = evnt.killed;
                killEvent.killedCorrectTarget = true;
                killEvent.bottle = vicBottle;
                killEvent.lens = vicLens;
                killEvent.recs = vicRecs;
                killEvent.chalks = vicChalks;
                killEvent.keys = vicKeys;
                killEvent.Send();

                return;
            }
            else  if (evnt.killed.StateIs<IAIState>())
            {
                var killEvent = KillingPlayerAnimation.Create(GlobalTargets.OnlyServer);
                killEvent.killer = evnt.killer;
                killEvent.victim = evnt.killed;
                killEvent.killedCorrectTarget = false;
                killEvent.bottle = vicBottle;
                killEvent.lens = vicLens;
                killEvent.recs = vicRecs;
                killEvent.chalks = vicChalks;
                killEvent.keys = vicKeys;
                killEvent.Send();

                return;
            }


            // A second start on a victim who is already pending, from the same killer, marks the
            // death as unrehearsed. That changes the wrong-target payout in ClearVictimInventory.
            if (inKillMode.Contains(evnt.killed))
            {
                if (isKilling.ContainsKey(evnt.killed) && isKilling[evnt.killed] == evnt.killer)
                {
                    isUnrehearsedDeath.Add(evnt.killed);
                }
                return;
            }

            // A killer who is already in a pending kill cannot start another. Both entities then
            // become busy until GracePeriod ends.
            if (inKillMode.Contains(evnt.killer)) return;
            inKillMode.Add(evnt.killed);
            inKillMode.Add(evnt.killer);

            isKilling[evnt.killer] = evnt.killed;
            lastRoundKilledBy[evnt.killed] = evnt.killer;

            StartCoroutine(GracePeriod(evnt.killed, evnt.killer));
        }

        /// <summary>
        /// After killTriggerGraceDuration seconds, it locks both players into killing, decides
        /// correctness, scores and clears the inventory, and frees the tracking entries before
        /// sending the animation.
        /// </summary>
        private IEnumerator GracePeriod(BoltEntity victimEntity, BoltEntity killerEntity)
        {
            yield return new WaitForSeconds(_api.multiplayer.killTriggerGraceDuration);

            IPlayerState victimState = victimEntity.GetState<IPlayerState>();
            IPlayerState killerState = killerEntity.GetState<IPlayerState>();

            victimState.isKilling = true;
            killerState.isKilling = true;

            int vicBottle = victimState.invBottles.CurrAmount;
            int vicLens = victimState.invLens.CurrAmount;
            int vicRecs = victimState.invRecs.curCollectedCount;
            int vicChalks = victimState.invChalks.CurrAmount;
            int vicKeys = victimState.invKeys.CurrAmount;

            // With LastLaugh, the victim's target becomes the killer. The next round keeps it,
            // because the victim appears in lastRoundKilledBy.
            if (Helpers.LoadedAugment(victimEntity, PlayerUpgradeType.CharactersUpgrade, (int)CharactersAugments.LastLaugh))
            {
                victimState.killTarget = killerEntity;
            }

            // Correctness is read before killTarget is cleared below.
            bool killedCorrectTarget = victimEntity == killerState.killTarget;
            ClearVictimInventory(victimEntity, killerEntity);
            killerState.killTarget = null;

            inKillMode.Remove(victimEntity);
            inKillMode.Remove(killerEntity);
            isKilling.Remove(killerEntity);
            isUnrehearsedDeath.Remove(victimEntity);

            var killEvent = KillingPlayerAnimation.Create(GlobalTargets.OnlyServer);
            killEvent.killer = killerEntity;
            killEvent.victim = victimEntity;
            killEvent.killedCorrectTarget = killedCorrectTarget;
            killEvent.bottle = vicBottle;
            killEvent.lens = vicLens;
            killEvent.recs = vicRecs;
            killEvent.chalks = vicChalks;
            killEvent.keys = vicKeys;
            killEvent.Send();
        }

        /// <summary>
        /// One lobby pick: the sender's id string and the index of the chosen playable character.
        /// </summary>
        private class PlayerCharacterSelectedPair
        {
            public string id;
            public int character;

            public PlayerCharacterSelectedPair(string id, int cha)
            {
                this.id = id;
                character = cha;
            }
        }

        /// <summary>
        /// Builds the candidate list: every other entity that has player state, minus anyone whose
        /// own target this round is this player, so no two players hunt each other. An empty list
        /// leaves the player with no target. The previous target is weighted 1 and everyone else 0,
        /// and the list is shuffled first, so the previous target is chosen only when it is the
        /// sole candidate.
        /// </summary>
        private void SelectNewKillTarget(BoltEntity playerEntity, Dictionary<BoltEntity, BoltEntity> lastRoundKillTargets)
        {
            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            var potentialTargets = _api.multiplayer.allPlayerEntities.Where(otherEntity =>
            {
                // We are null or, we are not ourselves
                if (otherEntity == null) return false;
                if (otherEntity == playerEntity) return false;
                // we are a player with state
                var otherState = otherEntity.GetState<IPlayerState>();
                if (otherState == null) return false;
                // we are not someone elses kill target
                if (curRoundKillTargets.ContainsKey(otherEntity) && curRoundKillTargets[otherEntity] == playerEntity) return false;
                return true;
            }).ToList();


           
            
            if (potentialTargets.Count() == 0)
            {
                playerState.killTarget = null;
                return;
            }

            var weights = new Dictionary<BoltEntity, int>();
            potentialTargets = Helpers.Shuffle(potentialTargets);
            // For each potential player assign a weight amount, we want to prioritize players outside of our last kill list
            foreach (var target in potentialTargets)
            {
                if (!weights.ContainsKey(target))
                {
                    weights[target] = 0;
                }

                if (lastRoundKillTargets.ContainsKey(playerEntity) && lastRoundKillTargets[playerEntity] == target)
                {
                    weights[target] += 1;
                }
            }

            // Select the player with the lowest weight
            BoltEntity selectedTarget = null;
            int lowestWeight = int.MaxValue;
            foreach (var target in potentialTargets)
            {
                if (weights[target] < lowestWeight)
                {
                    selectedTarget = target;
                    lowestWeight = weights[target];
                }
            }
            playerState.killTarget = selectedTarget;
            curRoundKillTargets[playerEntity] = selectedTarget;
            // The sound plays on the host each time a target is assigned.
            _api.sfx.PlayClip(_api.sfx.mpGetNewTargetClip);
        }

        public override void OnEvent(KillingPlayerDone evnt)
        {
            // Runs when a death animation ends. It marks which side finished, and once the victim
            // is done it moves them to a spot away from the other players and revives them.
            IPlayerState killedState = evnt.killed.GetState<IPlayerState>();

            // Was the event caused by a server escape?
            PlayerObject player = PlayerRegistry.GetPlayer(evnt.killed);
            if (evnt.killer == null)
            {
                // A null killer means an environmental death, and only the victim's flag is set.
                player.doneAnimatingDeath = true; // Just set this to true for the client who sent the event...
            }
            else
            {
                // Either side may raise this event, and only the raiser's done flag is set here.
                // The killer's isKilling is cleared every time.
                IPlayerState killerState = evnt.killer.GetState<IPlayerState>();
                PlayerObject playerKiller = PlayerRegistry.GetPlayer(evnt.killer);

                //its already set for the player if the escape happened but they could still end up being the killer
                if (playerKiller == PlayerRegistry.GetPlayer(evnt.RaisedBy))
                    playerKiller.doneAnimatingDeath = true;

                //same for player who is victim (although rare since server kills all the players)
                if (player == PlayerRegistry.GetPlayer(evnt.RaisedBy))
                {
                    player.doneAnimatingDeath = true;
                    killedState.isKilling = false;
                }

                // actual core of method:
                killerState.isKilling = false;
            }

            // Continue only if we are done animating
            if (player != null && !player.doneAnimatingDeath)
                return;

            // start regrouping the player to a location that makes sense based on the number of rooms in the mapgen settings
            // this code mirrors the one that does initial player spawning
            int roomCount = _api.mapgen.Settings.totalRoomCount;
            // The distance threshold starts at 190. The first size option smaller than the map's
            // room count sets it to 190*sqrt(size/70); for example, size 70 keeps 190 and size 35
            // gives about 134. The result depends on the order of SizeOptions.
            var sizes = _api.multiplayer.SizeOptions.ToList();
            float mapNodeDistanceThreshold = 190;
            
            foreach (var s in sizes)
            {
                if(roomCount > s.size)
                {
                    mapNodeDistanceThreshold = 190 * Mathf.Sqrt((float)s.size / 70);
                    break;
                }
            }

            List<BoltEntity> players = _api.multiplayer.allPlayerEntities.ToList();
            var playerPositions = players.ConvertAll((BoltEntity entity) => entity.transform.position).ToList();
            // Asks mapgen for nodes outside the threshold around every player position.
            var validNodes = _api.mapgen.GetNodesNotInRange(playerPositions, mapNodeDistanceThreshold);
            //if we fail to find a valid node just use the original node that the player occupied
            for (int i = 0; validNodes.Count < 2 && i < 4; i++)
            {
                // While fewer than two nodes qualify, the radius shrinks by 20% up to four times:
                // 190, 152, 121.6, 97.3, 77.8.
                mapNodeDistanceThreshold *= 0.8f;
                validNodes = _api.mapgen.GetNodesNotInRange(playerPositions, mapNodeDistanceThreshold);
            }

            if (validNodes.Count < 1)
            {
                // When no node qualifies, the log records the map seed, theme and size, and a
                // connected player is dropped at a random hall node.
                Debug.LogWarning("There are no locations far apart enough for teleporting players! " + "\nseed: " + _api.mapgen.Settings.seed + "\ntheme: " + _api.mapgen.Settings.type + "\nsize: " + _api.mapgen.Settings.totalRoomCount);
                if (!player.disconnected)// if the player hasn't disconnected, we cant dump them in space, so throw them to a random hall node
                    evnt.killed.transform.position = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetRandomHallNode());
            }
            else
            {
                // A room or a hallway is picked with roughly even odds. If no room qualifies, the
                // hallway path is used instead.
                bool hasSpawnedInRoom = UnityEngine.Random.Range(0f, 1f) > 0.5f; // Change this value to controll % chance of rooms
                bool hasBeenSpawned = false;
                if (hasSpawnedInRoom)
                {
                    var validRooms = validNodes.Where((mapnode) => mapnode.type == NodeType.Room).ToList();
                    if (validRooms.Count > 0)
                    {
                        var destNode = validRooms[UnityEngine.Random.Range(0, validRooms.Count)];
                        // A locked door is unlocked first, so the player is not trapped in the
                        // room. The player lands on a random nav node inside.
                        var door = _api.mapgen.GetDoorFor(destNode);
                        if (door.isLocked)
                        {
                            door.Unlock();
                        }

                        var navNodes = destNode.containedInRoom.model.navNodes;
                        evnt.killed.transform.position = navNodes[UnityEngine.Random.Range(0, navNodes.Count)].transform.position;
                        hasBeenSpawned = true;
                    }
                    else
                    {
                        hasSpawnedInRoom = false;
                    }
                }

                if (!hasSpawnedInRoom)
                {
                    // Hallways of type U, half halls and halls without a model are excluded.
                    var validHalls = validNodes.Where((mapNode) => mapNode.type == NodeType.Hall && mapNode.model != null && mapNode.model.type != HallwayType.U && !mapNode.isHalfHall).ToList();
                    if (validHalls.Count > 0)
                    {
                        var destNode = validHalls[UnityEngine.Random.Range(0, validHalls.Count)];
                        evnt.killed.transform.position = _api.mapgen.MapSpaceToWorldSpace(destNode);
                        hasBeenSpawned = true;
                    }
                }

                if (!hasBeenSpawned)
                {
                    // If no room or hallway qualified, the player goes to the nav node closest to
                    // a random hall node.
                    var destNode = _api.mapgen.GetRandomHallNode();
                    var navNode = _api.mapgen.GetClosestNavNode(destNode);
                    evnt.killed.transform.position = navNode.transform.position;
                }
            }

            // The lens is set to a small non-zero shatter value before Revived is called.
            killedState.invLens.shatterVal = 0.001f;
            killedState.Revived();
        }

        #endregion

        #region Clean ups
        /// <summary>
        /// Sets shutdownInitiated first, so the later Bolt shutdown skips the lobby-leave message.
        /// It then quits the level, flushes the menu stack and shows the "gamedisconnected"
        /// message.
        /// </summary>
        private void UnloadDueToDisconnect()
        {
            shutdownInitiated = true;
            _api.LevelQuitEvent.Invoke();
            _api.UI.mpMenu.FlushMPMenuStack();
            _api.UI.mpMenu.UpdateNetworkMessage("gamedisconnected");
        }
        #endregion
    }
}

/*
 * Handles the client side of joining a hosted match and loading it. Session list updates are
 * searched for the session whose token matches the target host id, and its seed goes into the
 * versus map settings before connecting. Server events then drive loading: map generation, then
 * optimization, each answered with an end event to the server. Disconnects and shutdowns during
 * loading set interruptedMapgen so the running step unloads when it finishes, and
 * shutdownInitiated keeps the shutdown handler from leaving the server again after an unload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UdpKit;
using System;

namespace Dollhouse.Multiplayer
{
    [BoltGlobalBehaviour(BoltNetworkModes.Client)]
    public class ClientCallbacks : Bolt.GlobalEventListener
    {
        private DollhouseAPI _api;

        /// <summary>
        /// Compared with &gt; in SessionListUpdated, so two updates search before the lobby is
        /// left.
        /// </summary>
        private const int maxConnectAttempts = 1;
        private int curConnectAttempt;
        private UdpSession curSession;
        private bool isTestClient;
        private bool interruptedMapgen;
        /// <summary>
        /// Set while mapgen or the optimizer runs; Disconnected uses them to leave unloading to
        /// that step's completion.
        /// </summary>
        private bool isRunningMapgen;
        private bool isRunningOptimizer;
        private bool completedLoading;
        /// <summary>
        /// Set once this client has unloaded or left, so BoltShutdownBegin skips its own
        /// LeaveServer.
        /// </summary>
        private bool shutdownInitiated;
        private HashSet<Guid> attemptedServers = new HashSet<Guid>();

        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }

        public override void BoltStartDone()
        {
            Debug.Log("Bolt started as Client");
            isTestClient = false;
        }

        public override void BoltShutdownBegin(Bolt.AddCallback callbacks)
        {
            Debug.Log("Bolt shutdown: cleaning up multiplayer variables.");

            // While loading, leaving is deferred to the loading steps, which see interruptedMapgen
            // and unload themselves.
            if (!shutdownInitiated)
            {
                if (_api.gameManager.IsLoading)
                {
                    interruptedMapgen = true;
                }
                else
                {
                    _api.UI.mpMenu.LeaveServer("hostdisconnected", false);
                }
            }

            // Hands BoltShutdownCompleted to Bolt so it runs once shutdown finishes.
            callbacks.Invoke(BoltShutdownCompleted);
        }

        private void BoltShutdownCompleted()
        {
            _api.gameManager.BoltShutdownComplete();
            _api.multiplayer.CleanUp();
        }

        public override void SessionListUpdated(Map<Guid, UdpSession> sessionList)
        {
            // Connected clients ignore later session list updates.
            if (!BoltNetwork.IsConnected)
            {
                //At this point we're attempting to connect and having no success. Leave lobby.
                if (curConnectAttempt > maxConnectAttempts)
                {
                    // Counter trace: updates at 0 and 1 search and increment; at 2 the lobby is
                    // left.
                    _api.multiplayer.LeaveLobby(true);
                    _api.UI.mpMenu.FlushMPMenuStack();
                    _api.UI.mpMenu.UpdateNetworkMessage("failedtojoingame");
                    return;
                }

                curConnectAttempt++;

                bool shouldLog = true;
                foreach (var session in sessionList)
                {
                    UdpSession sesh = session.Value;

                    // Every session's token is cast to ServerInfo; its internalID identifies the
                    // host being joined.
                    ServerInfo info = (ServerInfo)sesh.GetProtocolToken();
                    if (info.internalID == _api.multiplayer.targetBoltServerID)
                    {
                        Debug.Log("[" + Time.time + "] Found Host ID: " + _api.multiplayer.targetBoltServerID);
                        // The seed is set before connecting because MapgenStartEvent later loads
                        // the level from these versus settings.
                        shouldLog = false;
                        //Set Seed
                        _api.gameManager.versusLevelSettings.mapgenSettings.seed = info.seed;

                        //Setup Player Info
                        PlayerCredToken token = new PlayerCredToken();
                        token.id = _api.multiplayer.GetLocalId();
                        curSession = sesh;
                        // Connects with a token carrying the local id; the result arrives in
                        // Connected, ConnectFailed or ConnectRefused.
                        BoltNetwork.Connect(sesh, token);
                    }
                }

                if (shouldLog)
                {
                    Debug.Log("[" + Time.time + "] Failed to find Host ID: " + _api.multiplayer.targetBoltServerID);
                }
            }
        }
            

        public override void ConnectFailed(UdpKit.UdpEndPoint endpoint, Bolt.IProtocolToken token)
        {
            _api.debug.Log("Bolt connection failed");
            _api.multiplayer.LeaveLobby(true);
            _api.UI.mpMenu.UpdateNetworkMessage("failedtojoingame");
        }

        public override void ConnectRefused(UdpKit.UdpEndPoint endpoint, Bolt.IProtocolToken token)
        {
            _api.debug.Log("Bolt connection refused");
            _api.multiplayer.LeaveLobby(true);
            _api.UI.mpMenu.UpdateNetworkMessage("failedtojoingame");
        }

        public override void Connected(BoltConnection connection)
        {
            _api.debug.Log("Bolt connected to host");
            _api.multiplayer.connection = connection;

            //Send off MPToken with connection ID
            SendNewChatMessage evnt = SendNewChatMessage.Create(Bolt.GlobalTargets.OnlyServer);
            // Sends the full local id to the server only, prefixed with a fixed literal marker.
            evnt.message = "zca" + _api.multiplayer.GetFullLocalID();
            evnt.Send();

            if (isTestClient)
            {
                _api.multiplayer.SendVote(new int[4] { 0, 0, 0, 0 });
            }

            //Close Matchmaking
            _api.UI.mpMenu.JoinServer();
        }

        public override void Disconnected(BoltConnection connection)
        {
            _api.debug.Log("Disconnected From Server due to: " + connection.DisconnectReason.ToString());
            // In play, the level is unloaded unless it was already exited.
            if (_api.gameState == GameState.InGame || _api.gameState == GameState.PauseMenu || _api.gameState == GameState.PhotoMode)
            {
                if (!_api.exitedLevel) UnloadDueToDisconnect();
            }
            else if (_api.gameState == GameState.Transition)
            {
                interruptedMapgen = true;
                // During a transition, unloading happens here only when no loading step is running
                // and the level has not started; otherwise the running step unloads when it sees
                // interruptedMapgen.
                if (!isRunningMapgen && !isRunningOptimizer && !_api.levelStarted)
                {
                    UnloadDueToDisconnect();
                }
            }
            else if(_api.gameState == GameState.InMPMenu)
            {
                // Marked first so the following Bolt shutdown does not also call LeaveServer.
                shutdownInitiated = true;
                _api.UI.mpMenu.LeaveServer("hostdisconnected", true);
            }
        }

        private IEnumerator TimeoutCheck()
        {
            bool isConnected = true;
            float progressLastUpdateTime = BoltNetwork.ServerTime;
            _api.UI.loadingScreen.ShowLoadingBar(0);
            yield return new WaitForSeconds(.5f);
            while (isConnected)
            {
                if (_api.levelStarted) yield break;
                if (interruptedMapgen || BoltNetwork.ServerTime - _api.UI.loadingScreen.lastUpdatedLoadingBar > 20f)
                {
                    UnloadDueToDisconnect();
                    isConnected = false;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        public override void OnEvent(MapgenStartEvent evnt)
        {
            // Clears every non-null hint's shown flag so hints can show again for this match.
            for(int i = 0; i < _api.UI.mpHintDatas.Length; i ++)
            {
                if (_api.UI.mpHintDatas[i] != null)
                {
                    _api.UI.mpHintDatas[i].shown = false;
                }
            }
            _api.debug.Log("Client side mapgen started");
            isRunningMapgen = true;
            _api.UI.mpMenu.HideMPMenu(true);
            // OnMapgenComplete is the callback given to LoadLevel; isRunningMapgen stays true
            // until it runs.
            _api.gameManager.LoadLevel(_api.gameManager.versusLevelSettings, OnMapgenComplete);
        }

        public void OnMapgenComplete()
        {
            _api.debug.Log("Client side mapgen completed");
            isRunningMapgen = false;
            // A disconnect or Bolt stop during generation unloads instead of reporting to the
            // server.
            if (interruptedMapgen || !BoltNetwork.IsRunning)
            {
                UnloadDueToDisconnect();
            }
            else
            {
                MapgenEndEvent evnt = MapgenEndEvent.Create(Bolt.GlobalTargets.OnlyServer);
                evnt.Send();
            }
        }

        public override void OnEvent(MapgenOptimizeStartEvent evnt)
        {
            StartCoroutine(MapgenOptimizeStep());
        }

        private IEnumerator MapgenOptimizeStep()
        {
            // The flag spans both yields so a disconnect in between is left to the check below.
            isRunningOptimizer = true;
            _api.UI.loadingScreen.ShowLoadingBar(.8f); //.8
            // The loading bar moves to 0.8, 0.9, then 1 around the two yielded steps.
            yield return _api.mapgen.Optimize();
            _api.UI.loadingScreen.ShowLoadingBar(.9f); //.9
            yield return _api.optimizer.Init();
            _api.swarmManager.IgnoreManniPhysics();
            isRunningOptimizer = false;
            _api.UI.loadingScreen.ShowLoadingBar(1f); //1
            if (interruptedMapgen || !BoltNetwork.IsRunning)
            {
                UnloadDueToDisconnect();
            }
            else
            {
                MapgenOptimizerEndEvent evnt = MapgenOptimizerEndEvent.Create(Bolt.GlobalTargets.OnlyServer);
                evnt.Send();
            }
        }

        private void UnloadDueToDisconnect()
        {
            // Set before the events are raised so a later BoltShutdownBegin sees it.
            shutdownInitiated = true;
            // LevelExitEvent is raised only if the level has not been exited; LevelQuitEvent is
            // raised every time.
            if (!_api.exitedLevel) _api.LevelExitEvent.Invoke();
            _api.LevelQuitEvent.Invoke();
            _api.UI.mpMenu.FlushMPMenuStack();
            _api.multiplayer.PopulatePartyList();
            _api.UI.mpMenu.UpdateNetworkMessage("gamedisconnected");
        }
    }
}

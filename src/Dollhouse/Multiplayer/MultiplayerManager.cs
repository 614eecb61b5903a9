/*
 * Coordinates online matches on top of Steam lobbies and Bolt networking, and keeps the match
 * rules used during play. A Steam lobby is created or found first, the host publishes its Bolt
 * server id as lobby data, and clients start a Bolt client once they read that id. Party members
 * come from the lobby member list, and their names, avatars and stats arrive later through Steam
 * callbacks that update the same lists. During a match it keeps player and decoy entities, a
 * two-round record of who killed whom, the score formula and the seeded vote-option and
 * recording-timer draws. Bolt events and lobby chat messages use short prefixes such as "cha",
 * "ldb", "ini" and "cmd", followed by a 20-digit zero-padded player id where one is needed.
 */
using UnityEngine;
using Steamworks;
using Bolt;
using UdpKit;
using UdpKit.Platform;
using udpkit.platform.photon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Random = UnityEngine.Random;

namespace Dollhouse.Multiplayer {
    public class MultiplayerManager : MonoBehaviour {
        /// <summary>
        /// Holds the information about other Players in the match who have chosen who they want to target for elimination.
        /// </summary>
        [System.Serializable]
        public class PreparationResultsInfo {
            public string id;
            public int characterID;
        }

        /// <summary>
        /// Created or emptied by SendVote, so each vote starts with no preparation results from
        /// earlier.
        /// </summary>
        public List<PreparationResultsInfo> playerPrepResults;

        /// <summary>
        /// Saved copy of Unity's global Random state for the recording timer. The recording draws
        /// stay in their own seeded sequence even when other code uses Random between calls.
        /// </summary>
        private UnityEngine.Random.State addRecState;
        private DollhouseAPI _api;

        // Following fields are for testing the application
        [SerializeField]
        private int serverPort = 33000;
        /// <summary>
        /// Also used as the member limit passed to SteamMatchmaking.CreateLobby in _CreateLobby.
        /// </summary>
        [SerializeField, Range(2, 8)]
        private int maxPlayersAccepted = 8;

        /// <summary>
        /// The public t_ properties below read this list. t_customFakePlayerIds returns a new list
        /// from ToList, so callers cannot change this field through it.
        /// </summary>
        [SerializeField]
        private List<int> t_fakePlayerIds = new List<int>();

        /// <summary>
        /// Get the Fake Player Id list, the full list of player ids on the server. This property is for testing.
        /// </summary>
        public List<int> t_customFakePlayerIds => t_fakePlayerIds.ToList();

        /// <summary>
        /// The number of items in the fake player ids. This property is for testing.
        /// </summary>
        public int t_customFakePlayersCount => t_fakePlayerIds.Count;

        /// <summary>
        /// A utility property for testing, to check if we are currently using custom test values.
        /// </summary>
        public bool t_isUsingCustomFakePlayers => t_fakePlayerIds.Count > 0;

        [SerializeField, Range(0.5f, 16f)]
        private float _maxEntitySyncDistance = 6f;

        /// <summary>
        /// This retrieves the Maximum Distance for Entities to be synced in multiplayer.
        /// </summary>
        public float entitySyncDistanceMax => _maxEntitySyncDistance;

        // score value
        [Header("Score value")]
        [Range(0, 26)]
        public int maxRecsSpawned = 20;

        /// <summary>
        /// Upper cap applied by both score overloads, whatever the reel count.
        /// </summary>
        [Range(0, 26)]
        public int maxPoint = 999;

        [SerializeField, Range(0, 13)]
        private int _scoreReelWorth = 1;

        [Space(10)]
        [SerializeField, Range(0, 26)]
        private int _killRightKillerGain = 3;

        [SerializeField, Range(0, 26)]
        private int _killRightVictimLose = 3;

        [SerializeField, Range(0, 26)]
        private int _killUnrehearsedGain = 1;

        [SerializeField, Range(0, 26)]
        private int _killWrongExchangePoint = 1;

        [SerializeField, Range(0, 1f)]
        private float _killTriggerGraceDuration = 0.1f;

        /// <summary>
        /// Player Score per Reel recorded, does not account for maximum.
        /// </summary>
        public int scoreReelWorth => _scoreReelWorth;

        /// <summary>
        /// Player Score gain from killing right, given to the Player who lands the kill hit.
        /// </summary>
        public int killRightKillerGain => _killRightKillerGain;

        /// <summary>
        /// Player Score lost from being killed right, given to the Player who is killed in the previous round.
        /// </summary>
        public int killRightVictimLose => _killRightVictimLose;

        /// <summary>
        /// Player Score gain from killing non-target, noms, and decoys, given to Player who lands the kill hit.
        /// </summary>
        public int killUnrehearsedGain => _killUnrehearsedGain;

        /// <summary>
        /// Player Score gain from killing someone without the Rose effect active, both Victim and Killer receives this.
        /// </summary>
        public int killWrongGainPoint => _killWrongExchangePoint;

        [Space(10)]
        [SerializeField, Range(5, 60)]
        private float addPointWaitTime = 10;
        [SerializeField, Range(5, 60)]
        private float addDropWaitTime = 40;
        /// <summary>
        /// Range limits for UpdateRecState: each recording wait is drawn between these two values.
        /// </summary>
        [SerializeField, Range(5, 120)]
        private float addRecordingWaitTimeMin = 30;
        [SerializeField, Range(10, 120)]
        private float addRecordingWaitTimeMax = 60;
        /// <summary>
        /// Current recording wait. It keeps its initial 30 until UpdateRecState draws a new value.
        /// </summary>
        private float addRecordingWaitTime = 30;

        /// <summary>
        /// Read by isInGracePeriod: the grace period covers the last this-many seconds before
        /// _nextRoundStartTime.
        /// </summary>
        [SerializeField, Range(3f, 20f)]
        private float _gracePeriodDuration = 5f;

        public float roundGracePeriodDuration => _gracePeriodDuration;

        /// <summary>
        /// A brief moment, typically 0.1 second, used to allow kills that are barely missed they should've been registered. Hardly noticeable by players on their end.
        /// </summary>
        public float killTriggerGraceDuration => _killTriggerGraceDuration;

        /// <summary>
        /// Execute only once per round family on load so RecSpawner.cs are synced on all clients.
        /// </summary>
        public void InitRecState() {
            // Seeds the global Random with the map generation seed and saves the state. Clients
            // with the same seed start the recording sequence at the same point. This must run
            // before UpdateRecState, which otherwise restores an unseeded default state.
            Random.InitState(_api.mapgen.Settings.seed);
            addRecState = Random.state;
        }
        /// <summary>
        /// Restores the saved state, draws one wait, and saves the state again, so each call moves
        /// one step along the seeded sequence. For example, with min 30 and max 60 each call gives
        /// a float in that range, and the Nth call gives the same value on every client.
        /// </summary>
        public void UpdateRecState() {
            Random.state = addRecState;
            addRecordingWaitTime = Random.Range(addRecordingWaitTimeMin, addRecordingWaitTimeMax); // seconds to wait to spawn another recording
            addRecState = Random.state;
        }
        
        public float AddPointWaitTime {
            get {
                return addPointWaitTime;
            }
        }

        public float AddDropWaitTime {
            get {
                return addDropWaitTime;
            }
        }

        public float AddRecWaitTime => addRecordingWaitTime;

        [Header("Multiplayer Voting Values")]
        [SerializeField]
        private List<ThemeVoteOption> themeOptions = new List<ThemeVoteOption>();
        [SerializeField]
        private List<SizeVoteOption> sizeOptions = new List<SizeVoteOption>();
        public IEnumerable<SizeVoteOption> SizeOptions => sizeOptions;
        [SerializeField]
        private List<TokenVoteOption> tokenOptions = new List<TokenVoteOption>();
        [SerializeField]
        private List<TimeVoteOption> timeOptions = new List<TimeVoteOption>();
        public List<TimeVoteOption> TimeOptions => timeOptions;
        public List<TokenVoteOption> TokenOptions => tokenOptions;
        /// <summary>
        /// Builds up to three choices for each vote category. It reseeds the global Random from the
        /// versus level seed on every read, so each read with the same seed and option lists gives
        /// the same picks on every client. The reseed also resets Random for any later caller.
        /// Returns null until both _api and its gameManager exist.
        /// </summary>
        public AvailableVoteOptions CurVoteOptions {
            get {
                if (_api == null) {
                    return null;
                }

                if (_api.gameManager == null) {
                    return null;
                }

                // Reseeding here makes the picks depend only on the seed and the order of the
                // serialized lists, not on earlier Random use.
                Random.InitState(_api.gameManager.versusLevelSettings.mapgenSettings.seed);

                AvailableVoteOptions returnVal = new AvailableVoteOptions();

                // Select 3 random candidate from the list.
                Func<List<BaseVoteOption>, List<BaseVoteOption>> randomizer = delegate (List<BaseVoteOption> options) {
                    // Null or empty input gives an empty list, so that category shows no options.
                    List<BaseVoteOption> picked = new List<BaseVoteOption>();
                    if (options == null || options.Count == 0) {
                        return picked;
                    }

                    // Rejection sampling: random indices repeat until min(3, Count) distinct
                    // options are picked. A list of 2 gives both of its options in random order,
                    // and a list of 10 gives 3 of them.
                    while (picked.Count < Mathf.Min(3, options.Count)) {
                        int ranVal = Random.Range(0, options.Count);
                        BaseVoteOption selected = options[ranVal];
                        if (!picked.Contains(selected)) {
                            picked.Add(selected);
                        }
                    }
                    return picked;
                };

                // Theme Options.
                List<BaseVoteOption> themeTypeOptions = randomizer(themeOptions.ConvertAll(t => (BaseVoteOption)t));
                // Theme picks keep their random order. The other three categories are sorted
                // ascending below.
                returnVal.themeOptions = themeTypeOptions.ConvertAll(t => (ThemeVoteOption)t);

                // Level Size Options.
                List<BaseVoteOption> sizeTypeOptions = randomizer(sizeOptions.ConvertAll(t => (BaseVoteOption)t));
                List<SizeVoteOption> parsedSizeOp = sizeTypeOptions.ConvertAll(t => (SizeVoteOption)t);
                // Sorted by size so the smallest picked size comes first, for example picks 12, 4,
                // 8 become 4, 8, 12.
                parsedSizeOp.Sort((SizeVoteOption s1, SizeVoteOption s2) => s1.size.CompareTo(s2.size));
                returnVal.sizeOptions = parsedSizeOp;

                // Token Options.
                List<BaseVoteOption> tokenTypeOptions = randomizer(tokenOptions.ConvertAll(t => (BaseVoteOption)t));
                List<TokenVoteOption> parsedTokenOp = tokenTypeOptions.ConvertAll(t => (TokenVoteOption)t);
                // Sorted by token amount, ascending.
                parsedTokenOp.Sort((TokenVoteOption t1, TokenVoteOption t2) => t1.amount.CompareTo(t2.amount));
                returnVal.tokenOptions = parsedTokenOp;

                // Time Options.
                List<BaseVoteOption> timeTypeOptions = randomizer(timeOptions.ConvertAll(t => (BaseVoteOption)t));
                List<TimeVoteOption> parsedTimeOp = timeTypeOptions.ConvertAll(t => (TimeVoteOption)t);
                // Sorted by duration in minutes, ascending.
                parsedTimeOp.Sort((TimeVoteOption t1, TimeVoteOption t2) => t1.durationInMinutes.CompareTo(t2.durationInMinutes));
                returnVal.timeOptions = parsedTimeOp;

                return returnVal;

            }
        }

        /// <summary>
        /// Filled by Register and emptied by UnRegister and CleanUp. CurConnectedPlayersCount
        /// counts this list, including entries that now compare equal to null. The all...
        /// enumerables leave those entries out.
        /// </summary>
        private List<BoltEntity> playerEntities = new List<BoltEntity>();
        private List<BoltEntity> decoyEntities = new List<BoltEntity>();
        public int MaxPlayersAccepted => maxPlayersAccepted;
        public int curRegion => BoltRuntimeSettings.instance.photonCloudRegionIndex;
        public int CurConnectedPlayersCount => playerEntities.Count;
        public IEnumerable<BoltEntity> allPlayerEntities => playerEntities.Where(p => p != null);
        public int curDecoysCount => decoyEntities.Count;
        public IEnumerable<BoltEntity> allDecoyEntities => decoyEntities.Where(p => p != null);

        // death logic mechanism
        private Dictionary<BoltEntity, HashSet<BoltEntity>> lastRoundKilledBy = new Dictionary<BoltEntity, HashSet<BoltEntity>>();
        /// <summary>
        /// Both dictionaries map a victim to the set of entities that killed it. IncrementRound
        /// moves this round's map into lastRoundKilledBy, so kill checks cover only the current and
        /// the previous round.
        /// </summary>
        private Dictionary<BoltEntity, HashSet<BoltEntity>> thisRoundKilledBy = new Dictionary<BoltEntity, HashSet<BoltEntity>>();
        /// <summary>
        /// True if the entity appears as a killer of any victim in the current round. Kills from
        /// the previous round do not count.
        /// </summary>
        public bool ThisRoundHasDoneKill(BoltEntity entity) {
            foreach (KeyValuePair<BoltEntity, HashSet<BoltEntity>> kv in thisRoundKilledBy) {
                HashSet<BoltEntity> killedBy = kv.Value;
                if (killedBy.Contains(entity)) {
                    return true;
                }
            }

            return false;
        }

        private float _nextRoundStartTime;
        public float nextRoundStartTime => _nextRoundStartTime;
        /// <summary>
        /// Compares the time left until the next round with the grace duration. With the next round
        /// at 100, server time 97 and a duration of 5, 3 &lt; 5 gives true. It stays true once
        /// server time passes the start, because the difference becomes negative.
        /// </summary>
        public bool isInGracePeriod => (_nextRoundStartTime - BoltNetwork.ServerTime) < _gracePeriodDuration;

        [Header("MP Lobby Variables")]
        public string targetBoltServerID = string.Empty;

        private bool publicLobby = true;

        /// <summary>
        /// Score is collected reels times scoreReelWorth, capped at maxPoint. For example, 7 reels
        /// at worth 1 gives 7, and any product above maxPoint returns maxPoint.
        /// </summary>
        public int score(IPlayerState playerState) {
            int returnScore = 0;
            returnScore += playerState.invRecs.curCollectedCount * scoreReelWorth;
            return Mathf.Min(returnScore, maxPoint);
        }

        /// <summary>
        /// Same formula as the player-state overload, using the cached reel count stored on a party
        /// member.
        /// </summary>
        public int score(PartyMemberInfo member) {
            int returnScore = 0;
            returnScore += member.cachedRecs * scoreReelWorth;
            return Mathf.Min(returnScore, maxPoint);
        }

        // Methods
        private void Start() {
            // Registers itself on the API singleton before any platform setup, because later calls
            // reach this manager through _api.multiplayer.
            _api = DollhouseAPI.Instance;
            _api.multiplayer = this;
            partyInfoChanged = false;
            StartPlatformSpecific();
            mpStarted = true;

            // Check if we were invited to a game
            string[] args = System.Environment.GetCommandLineArgs();
            bool gotInvite = false;
            ulong lobbyID = 0;
            // Looks for "+connect_lobby <id>" in the command line. A later occurrence overwrites
            // an earlier one, and an id that fails to parse clears gotInvite.
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == "+connect_lobby" && i + 1 < args.Length) {
                    gotInvite = ulong.TryParse(args[i + 1], out lobbyID);
                }
            }

            if (gotInvite) {
                StartCoroutine(_InviteCheck(lobbyID));
            }
        }

        public void Reset() {
            StartPlatformSpecificInMenu();
        }

        /// <summary>
        /// Waits 60 frames before joining the invited lobby. OnAcceptInvite only acts when
        /// gameState is the main menu or the MP menu.
        /// </summary>
        private IEnumerator _InviteCheck(ulong roomID) {
            // Might not be true, but playing it safe
            for (int i = 0; i < 60; i++) {
                yield return new WaitForEndOfFrame();
            }
            OnAcceptInvite((CSteamID)roomID);
        }

        private void Update() {
            // Party UI refreshes only in the MP menu. Outside it the flag stays set, so the
            // refresh runs on the first frame back in the menu.
            if (_api.gameState == GameState.InMPMenu && partyInfoChanged) {
                partyInfoChanged = false;
                _api.UI.mpMenu.SetupPartySection();
            }
        }

        // player info
        private ulong playerID = 0;
        private bool mpStarted;

        // Party info
        private bool partyInfoChanged;
        /// <summary>
        /// Index i here matches index i in currentLobbyMembers after _PopulatePartyList. Stats,
        /// avatar and name callbacks depend on that match when they write into this list.
        /// </summary>
        private List<PartyMemberInfo> partyInfo;

        // Getters
        public ulong GetLocalID() {
            return playerID;
        }

        public string GetLocalId() {
            return playerID.ToString();
        }

        public string GetFullLocalID() {
            // Pads to 20 digits, enough for any ulong, so receivers can read the id from a
            // fixed-width slice of a message, as the "kic" case in OnChatMessageReceive does with
            // Substring(0, 20).
            return playerID.ToString("00000000000000000000");
        }

        /// <summary>
        /// Returns null when partyInfo is unset or has no entry with the local id, for example
        /// before Steam has filled the list.
        /// </summary>
        public string GetLocalUsername() {
            if (partyInfo != null) {
                for (int i = 0; i < partyInfo.Count; i++) {
                    if (partyInfo[i].id == playerID) {
                        return partyInfo[i].playerName;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Drops all tracked entities and both kill records, then rebuilds the party from the
        /// current lobby state.
        /// </summary>
        public void CleanUp() {
            playerEntities.Clear();
            decoyEntities.Clear();
            lastRoundKilledBy.Clear();
            thisRoundKilledBy.Clear();
            PopulatePartyList();
        }

        public void IncrementRound() {
            // Reads the local player's rose state before the round shift, so the notification is
            // hidden only when the shift actually ends the effect.
            bool underWrongRoseEffect = IsUnderRoseEffect(_api.localPlayerEntity);

            lastRoundKilledBy.Clear();
            // The new dictionary holds references to this round's HashSets. Clearing
            // thisRoundKilledBy afterwards empties only its own dictionary, so the copied sets
            // stay filled. Kills from two rounds ago are dropped here.
            lastRoundKilledBy = new Dictionary<BoltEntity, HashSet<BoltEntity>>(thisRoundKilledBy);

            thisRoundKilledBy.Clear();

            _api.UI.hudDisplay.ShowMPKnife();
            if (underWrongRoseEffect && !IsUnderRoseEffect(_api.localPlayerEntity)) {
                _api.UI.hudDisplay.HideRoseEffectNotication(false);
            }

        }

        public void SetNextRoundStartTime(float nextRoundStartTime) {
            _nextRoundStartTime = nextRoundStartTime;
        }

        /// <summary>
        /// On the server, players holding augment 7 may get their first ability ready again. After
        /// that the kill is recorded on every peer that calls this, and local HUD feedback is shown
        /// when the local player is the killer.
        /// </summary>
        public void RegisterKill(BoltEntity killer, BoltEntity victim) {
            if (BoltNetwork.IsServer) {
                foreach (BoltEntity playerEntity in _api.multiplayer.playerEntities) {
                    if (!Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.CharactersUpgrade, 7)) {// only give benefit if the player has the Shadow augment
                        continue;
                    }

                    // The helpers look up their second argument as the victim key and their first
                    // as the killer. This checks whether playerEntity was killed by the current
                    // victim in the previous or current round. If so, setting
                    // abilityLastUseTime[0] to -1 clears that ability's last-use time.
                    if (WasKilledLastRoundBy(victim, playerEntity) || WasKilledThisRoundBy(victim, playerEntity)) {
                        IPlayerState playerState = playerEntity.GetState<IPlayerState>();
                        playerState.invBottles.abilityLastUseTime[0] = -1;
                    }
                }
            }

            // Duplicate kills by the same killer on the same victim collapse into one entry,
            // because the value is a set.
            if (!thisRoundKilledBy.ContainsKey(victim)) {
                thisRoundKilledBy[victim] = new HashSet<BoltEntity>();
            }
            thisRoundKilledBy[victim].Add(killer);

            // remove local knife icon and display marked kill notification if victims augments allows you to do so
            if (killer == _api.localPlayerEntity) {
                // The knife icon stays hidden until IncrementRound shows it again for the next
                // round.
                _api.UI.hudDisplay.HideMPKnife();

                if (Helpers.LoadedAugment(victim, PlayerUpgradeType.CharactersUpgrade, 7)) {// victim has the Shadow augment
                    _api.UI.hudDisplay.ShowRoseEffectNotification(false);
                }
            }
        }

        public void FinishMatch() {
            // Returns early when the level has already been exited, so a second call does not run
            // the end ceremony twice.
            if(_api.exitedLevel) { return; }
            StartCoroutine(_FinishMatchIenu());
        }

        private IEnumerator _FinishMatchIenu() {
            // Order matters: the exit event fires and any open in-game menu is closed before the
            // end-game HUD is shown.
            _api.LevelExitEvent.Invoke();
            if (_api.gameState != GameState.InGame) _api.localPlayer.StopInGameMenu.Invoke(_api.gameState);

            // star ceremony
            _api.UI.hudDisplay.ShowCenterSectionOnly();
            _api.UI.hudDisplay.ShowMPEndGame();
            // The star ceremony stays on screen for 5.5 seconds before the HUD is turned off and
            // the scoreboard menu opens.
            yield return new WaitForSeconds(5.5f);

            // deactivate level transition UI + recdisplay
            _api.UI.hudDisplay.ShowDefaultGUISection();
            _api.UI.hudControls.TurnOffHUD(false);
            _api.UI.hudControls.StopRecordingSpawnTimer();
            _api.localPlayer.StartInGameMenu.Invoke(GameState.InScoreboard);
        }

        private bool WasKilledLastRoundBy(BoltEntity killer, BoltEntity victim) {
            // Parameter names aside, this looks up the second argument as the victim key and tests
            // whether the first argument is among its killers. WasKilledThisRoundBy does the same
            // on the current round.
            return lastRoundKilledBy.ContainsKey(victim) && lastRoundKilledBy[victim].Contains(killer);
        }

        private bool WasKilledThisRoundBy(BoltEntity killer, BoltEntity victim) {
            return thisRoundKilledBy.ContainsKey(victim) && thisRoundKilledBy[victim].Contains(killer);
        }

        /// <summary>
        /// True if the given entity killed any victim holding augment 7 in the previous or current
        /// round. The augment is checked on each victim key every time, so a victim whose loadout
        /// changes can change the result.
        /// </summary>
        public bool IsUnderRoseEffect(BoltEntity killer) {
            foreach (KeyValuePair<BoltEntity, HashSet<BoltEntity>> kv in lastRoundKilledBy) {
                BoltEntity entity = kv.Key;
                HashSet<BoltEntity> killedBy = kv.Value;
                bool victimHasAugment = Helpers.LoadedAugment(entity, PlayerUpgradeType.CharactersUpgrade, 7);

                if (killedBy.Contains(killer) && victimHasAugment) {
                    return true;
                }
            }

            foreach (KeyValuePair<BoltEntity, HashSet<BoltEntity>> kv in thisRoundKilledBy) {
                BoltEntity entity = kv.Key;
                HashSet<BoltEntity> killedBy = kv.Value;
                bool victimHasAugment = Helpers.LoadedAugment(entity, PlayerUpgradeType.CharactersUpgrade, 7);

                if (killedBy.Contains(killer) && victimHasAugment) {
                    return true;
                }
            }

            return false;
        }

        public void StartServer() {
            // Any running Bolt instance is shut down first so a new server can be launched.
            if (BoltNetwork.IsRunning) {
                _api.gameManager.BoltShutdown();
            }

            // Progress is replaced with fresh data unless the debug testing flag is set. Demo mode
            // always gets fresh progress.
            if (!_api.gameManager.t_debug.isTesting || _api.gameManager.isDemoMode) {
                _api.progressData = _api.gameManager.NewProgress;
            }

            // The Photon region comes from the index set in Bolt's runtime settings. StartClient
            // does not set a region.
            BoltLauncher.SetUdpPlatform(new PhotonPlatform {
                Config = {
                    Region = PhotonRegion.GetRegion((PhotonRegion.Regions)curRegion)
                }
            });
            BoltLauncher.StartServer();
        }

        public void StartClient() {
            if (!_api.gameManager.t_debug.isTesting || _api.gameManager.isDemoMode) {
                _api.progressData = _api.gameManager.NewProgress;
            }

            // Clients also start with fresh progress under the same testing and demo-mode rule as
            // the server.
            BoltLauncher.SetUdpPlatform(new PhotonPlatform());
            BoltLauncher.StartClient();
        }

        public void CloseClient() {
            // Local lists are cleared before Bolt shuts down, then the menu lockdown message is
            // shown.
            CleanUp();
            _api.gameManager.BoltShutdown();

            _api.UI.mpMenu.ShowTargetMPLockdownMessage("deathfinaltake");
        }

        public void SendVote(int[] selection) {
            // The selection must hold at least four entries in this order: theme, size, budget,
            // duration. Reliable ordered delivery is requested for the vote.
            var evnt = SendVoteToServer.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            evnt.isReady = true;
            evnt.theme = selection[0];
            evnt.size = selection[1];
            evnt.budget = selection[2];
            evnt.duration = selection[3];
            evnt.Send();

            // Prep results from any earlier vote are dropped here.
            if (playerPrepResults == null) {
                playerPrepResults = new List<PreparationResultsInfo>();
            } else {
                playerPrepResults.Clear();
            }
        }

        public void SendPrep() {
            _api.debug.Log("Sending Prep to Server");
            // Loadout lists are sent as semicolon-separated zero-padded strings. Doodles use
            // 3-digit padding, abilities and augments use 2-digit padding, and StringToList reads
            // them back.
            var evnt = SendPrepToServer.Create(GlobalTargets.OnlyServer);
            evnt.curCharacterID = _api.progressData.curCharacterID;
            evnt.outfitID = _api.progressData.curOutfit;
            // Padding sets a minimum width only: with "000", 7 becomes "007" and 1234 stays
            // "1234".
            evnt.doodleIDs = ListToString3(_api.progressData.equippedDoodles);
            evnt.abilityIDs = ListToString2(_api.progressData.equippedUpgrades.normalAbilities);
            evnt.augmentIDs = ListToString2(_api.progressData.equippedUpgrades.GetAugmentIDs());
            evnt.augmentTypes = ListToString2(_api.progressData.equippedUpgrades.GetAugmentTypes());
            evnt.Send();
        }

        public void SendCharacter() {
            _api.debug.Log("Sending Character to Server");
            var evnt = SendPrepDataEvent.Create(GlobalTargets.Everyone);
            evnt.characterID = _api.progressData.curCharacterID;
            evnt.id = playerID.ToString();
            evnt.Send();
        }

        public void Register(BoltEntity entity) {
            // Entities are sorted by Bolt state type. Entities with neither player nor AI state
            // are ignored.
            if (entity.StateIs<IPlayerState>()) {
                playerEntities.Add(entity);
            } else if (entity.StateIs<IAIState>()) {
                decoyEntities.Add(entity);
            }
        }

        public void UnRegister(BoltEntity entity) {
            // Any entity that is not a player is looked up in the decoy list, whatever its state
            // type.
            if (entity.StateIs<IPlayerState>()) {
                if (playerEntities.Contains(entity)) {
                    playerEntities.Remove(entity);
                }
            } else if (decoyEntities.Contains(entity)) {
                decoyEntities.Remove(entity);
            }
        }

        /// <summary>
        /// Joins values with ";" and no trailing separator. For example [3, 14] gives "3;14", and
        /// an empty list gives an empty string. The 2 and 3 variants differ only in zero padding.
        /// </summary>
        public string ListToString1(List<int> list) {
            string returnVal = string.Empty;

            for (int i = 0; i < list.Count; i++) {
                returnVal += list[i].ToString("0");
                if (i < (list.Count - 1)) {
                    returnVal += ";";
                }
            }
            return returnVal;
        }

        public string ListToString2(List<int> list) {
            string returnVal = string.Empty;

            for (int i = 0; i < list.Count; i++) {
                returnVal += list[i].ToString("00");
                if (i < (list.Count - 1)) {
                    returnVal += ";";
                }
            }
            return returnVal;
        }

        public string ListToString3(List<int> list) {
            string returnVal = string.Empty;

            for (int i = 0; i < list.Count; i++) {
                returnVal += list[i].ToString("000");
                if (i < (list.Count - 1)) {
                    returnVal += ";";
                }
            }
            return returnVal;
        }

        public List<int> StringToList(string input) {
            List<int> returnVal = new List<int>();

            // Empty chunks are skipped, so "" and "5;;6" give [] and [5, 6]. int.Parse throws on
            // any non-numeric chunk.
            var chunks = input.Split(';');
            foreach (string chunk in chunks) {
                if (chunk.Length > 0) {
                    returnVal.Add(int.Parse(chunk));
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Set once results are sent and cleared by StartVote, so CompileVoteResults sends at most
        /// once per vote.
        /// </summary>
        private bool hasVoteCompiled;
        public void CompileVoteResults() {
            if (!hasVoteCompiled) {
                ShowVoteResults evnt = ShowVoteResults.Create(GlobalTargets.Everyone);
                int[] results = PlayerRegistry.VoteResults();
                evnt.theme = results[0];
                // Size is not taken from the votes. It comes from the player count: index =
                // count/2 - 1, clamped to the list. For example, 2 players give index 0, 5 give 1,
                // and 8 give 3, or the last index if there are fewer options.
                int targetSizeIndex = Mathf.Clamp((PlayerRegistry.PlayerCount / 2) - 1, 0, sizeOptions.Count - 1);
                evnt.size = sizeOptions[targetSizeIndex].size;
                evnt.budget = results[2];
                evnt.duration = results[3];
                evnt.Send();
                hasVoteCompiled = true;
            }
        }

        public void RequestCharacterSelect(int newTarget) {
            var evnt = SendNewChatMessage.Create(GlobalTargets.OnlyServer);
            // Message layout is "cha", then the 20-digit local id, then the 2-digit target, for
            // example "cha" + 20 digits + "04".
            evnt.message = "cha" + playerID.ToString("00000000000000000000") + newTarget.ToString("00");
            evnt.Send();
        }

        public void UpdatePartyConnection(string[] input) {
            // First section is connection bools
            ulong temp = 0;
            string curParse = string.Empty;

            for (int i = 0; i < input.Length; i++) {
                // Each entry is "1" or "0" followed by a decimal player id. For example, "142"
                // marks player 42 connected and "042" marks them disconnected. Entries with any
                // other first character, or an id that does not parse, are skipped.
                curParse = string.Empty + input[i][0];

                if (curParse == "1" || curParse == "0") {
                    if (ulong.TryParse(input[i].Substring(1), out temp)) {

                        // attempt to find in party info
                        for (int j = 0; j < partyInfo.Count; j++) {
                            if (partyInfo[j].id == temp) {
                                partyInfo[j].boltConnected = (curParse == "1") ? true : false;
                            }
                        }
                    }
                }
            }


            // The flag is set even when no entry matched, so the menu's party section always
            // refreshes.
            partyInfoChanged = true;
        }

        // Setters
        public void AnnounceLoadingAmount(float amt) {
            // Nothing is sent unless Bolt is both running and connected. The message is "ldb" +
            // 20-digit id + the amount's default ToString text.
            if (!BoltNetwork.IsConnected || !BoltNetwork.IsRunning) { return; }

            var evnt = UpdateMessages.Create(GlobalTargets.Everyone);
            evnt.message = "ldb" + playerID.ToString("00000000000000000000") + amt.ToString();
            evnt.Send();
        }

        public void SetLoadingAmount(ulong target, float amt) {
            int pos = 0;

            // pos counts only members with showFinal before the target, so it is the target's slot
            // among shown members. With A shown, B hidden and C shown, target C gets pos 1.
            for (int i = 0; i < partyInfo.Count; i++) {
                if (partyInfo[i].id == target) {
                    _api.UI.loadingScreen.SetMPLoadingAmount(pos, amt);
                }

                if (partyInfo[i].showFinal) {
                    pos++;
                }
            }
        }

        /// <summary>
        /// While true, OnChatUpdate ignores lobby membership changes. Cleared on lobby entry and by
        /// LobbyCleanup.
        /// </summary>
        private bool voteStarting;

        public void SetVoteStarting(bool newBool) {
            voteStarting = newBool;
        }

        // Steam implementations start here
        private CGameID m_GameID;                   // Our GameID
        /// <summary>
        /// Refilled by OnGetLobbiesList on every lobby-list reply. OnGetLobbyInfo matches lobby
        /// data replies against it.
        /// </summary>
        private List<CSteamID> lobbyIDS;            // Currently gettable lobbies
        private CSteamID current_lobbyCSteamID;     // Our current lobbyID (in struct CSteamID format)

        /// <summary>
        /// Rebuilt by _PopulatePartyList. KickPlayer and ShowTargetProfile use its indices, so a
        /// target index is valid only against the latest rebuild.
        /// </summary>
        private List<CSteamID> currentLobbyMembers; // List of members currently in our joined lobby

        /// <summary>
        /// These fields hold the Steamworks.NET callback handles created in _StartPlatformSpecific,
        /// keeping references to the registered handlers.
        /// </summary>
        protected Callback<LobbyCreated_t> Callback_lobbyCreated;
        protected Callback<LobbyMatchList_t> Callback_lobbyList;
        protected Callback<LobbyDataUpdate_t> Callback_lobbyInfo;
        protected Callback<LobbyEnter_t> Callback_lobbyEnter;
        protected Callback<LobbyChatUpdate_t> Callback_chatUpdate;
        protected Callback<UserStatsReceived_t> Callback_userStatsReceived;
        protected Callback<PersonaStateChange_t> Callback_userInfoReceived;
        protected Callback<LobbyChatMsg_t> Callback_chatMessageReceived;
        protected Callback<GameOverlayActivated_t> Callback_gameOverlayActivated;
        protected Callback<GameLobbyJoinRequested_t> Callback_acceptedGameInvite;

        private void StartPlatformSpecific() {
            // Starts each run with an empty party and no lobby, and stops a pending Bolt id
            // announcement, before the callbacks are registered again.
            partyInfo = new List<PartyMemberInfo>();
            current_lobbyID = 0;

            if (announceBoltIDIEnu != null) {
                StopCoroutine(announceBoltIDIEnu);
                announceBoltIDIEnu = null;
            }

            _StartPlatformSpecific();
        }

        public bool CurrentlyInRoom() {
            // A lobby id of 0 means not in a lobby. OnLobbyEntered sets it, and leave, close and
            // failure paths reset it to 0.
            return current_lobbyID != 0;
        }

        public void StartPlatformSpecificInMenu() {
            _StartPlatformSpecificInMenu();
        }

        public void StopPlatformSpecificInMenu() {
            _StopPlatformSpecificInMenu();
        }

        public void SetPlayerID() {
            _SetPlayerID();
        }

        public void CreateLobby() {
            // Does nothing while already in a lobby. The Bolt server and the Steam lobby request
            // start together, and the lobby id arrives through the callbacks.
            if (current_lobbyID == 0) {
                _api.UI.mpMenu.UpdateNetworkMessage("hostingserver");
                _api.UI.mpMenu.ShowTargetMPLockdownMessage("hostingserver");

                _api.gameManager.BoltStartServer();
                _CreateLobby();
            }
        }

        // quick match logic
        private IEnumerator quickMatchConnectIEnu;

        public void StartQuickMatch() {
            // Ignored while in a lobby. Otherwise a search coroutine starts and falls back to
            // hosting.
            if (current_lobbyID == 0) {
                _api.UI.mpMenu.UpdateNetworkMessage("searchingmenutab");
                _StartQuickMatch();
            }
        }

        public void StopQuickMatch() {
            _api.UI.mpMenu.UpdateNetworkMessage("Searchcancelled");
            _StopQuickMatch();
        }

        public void StartManualMatching() {
            _StartManualMatching();
        }

        // Getters
        public List<PartyMemberInfo> GetPartyInfo() {
            return partyInfo;
        }

        public void PopulatePartyList() {
            _PopulatePartyList();
        }

        public void UpdatePartyList() {
            // showFinal is copied from boltConnected, which decides who SetLoadingAmount counts as
            // a shown slot.
            for (int i = 0; i < partyInfo.Count; i++) {
                if (partyInfo[i] != null) {
                    partyInfo[i].showFinal = partyInfo[i].boltConnected;
                }
            }
            partyInfoChanged = true;
        }

        public PartyMemberInfo GetPartyMemberInfo(ulong playerID) {
            foreach (PartyMemberInfo member in partyInfo) {
                if (member.id == playerID) {
                    return member;
                }
            }
            return null;
        }

        // Setters
        public void LeaveLobby(bool showMessage = true) {
            // The lockdown message is optional so callers can leave quietly.
            _LeaveLobby();
            if (showMessage) {
                _api.UI.mpMenu.ShowTargetMPLockdownMessage("deathfinaltake");
            }
        }

        public void LobbyCleanup() {
            // Resets the vote and character flags before the platform cleanup.
            voteStarting = false;
            allCharacterSelected = false;
            _LobbyCleanup();
        }

        public void KickPlayer(int target) {
            _KickPlayer(target);
        }

        public void ShowTargetProfile(int target) {
            if (target >= 0) {
                _ShowTargetProfile(target);
            }
        }

        public void SetServerName(string input) {
            _SetServerName(input);
        }

        public void SetServerPassword(string input) {
            _SetServerPassword(input);
        }

        public void OnServerPrivacyToggle() {
            _OnServerPrivacyToggle();
        }

        public void StartVote() {
            // The compiled flag is cleared first so CompileVoteResults can send again for this
            // vote.
            hasVoteCompiled = false;
            _StartVote();
        }

        // Bolt ID logic
        public string defaultLobbyImagePath;
        public bool isHost;
        public bool allCharacterSelected;
        /// <summary>
        /// Handle of the running _AnnounceBoltServerID coroutine, kept so a new announcement or
        /// StartPlatformSpecific can stop it.
        /// </summary>
        private IEnumerator announceBoltIDIEnu;

        /// <summary>
        /// Preallocated textures, one per party slot index. GetAvatarFromInt copies avatar pixels
        /// into the texture at the member's index.
        /// </summary>
        [SerializeField]
        private Texture2D[] playerIconTextures;

        public void AnnounceBoltServerID(string id) {
            // Only one announcement runs at a time: a pending one is stopped before the new id is
            // announced.
            if (announceBoltIDIEnu != null) {
                StopCoroutine(announceBoltIDIEnu);
            }
            announceBoltIDIEnu = _AnnounceBoltServerID(id);
            StartCoroutine(announceBoltIDIEnu);
        }

        public void InviteFriend() {
            _InviteFriend();
        }

        public void CloseLobby() {
            _CloseLobby();
        }

        public void OnAsyncEvent(object callbackClass) {
            _OnAsyncEvent(callbackClass);
        }

        public void InitializeVoting() {
            // Sends "ini" + 20-digit id to the server, then resets character selection.
            SendNewChatMessage evnt = SendNewChatMessage.Create(GlobalTargets.OnlyServer);
            evnt.message = "ini" + playerID.ToString("00000000000000000000");
            evnt.Send();

            _api.UI.charSelectUI.ResetCharacterSelected();
            int newChar = 0;
            // The selected character becomes the last playable character named "Manni", or index 0
            // if none has that name.
            for (int i = 0; i < _api.upgradeData.playableCharacters.Count; i++) {
                if (_api.upgradeData.playableCharacters[i].name == "Manni") {
                    newChar = i;
                }
            }
            _api.progressData.curCharacterID = newChar;
        }

        // STEAM SECTION
        private void _StartPlatformSpecific() {
            // Each Steam result type is routed to its handler. Lobby creation, listing, entry,
            // chat, stats, persona and invite events all come back through these.
            Callback_lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            Callback_lobbyList = Callback<LobbyMatchList_t>.Create(OnGetLobbiesList);
            Callback_lobbyInfo = Callback<LobbyDataUpdate_t>.Create(OnGetLobbyInfo);
            Callback_lobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
            Callback_chatUpdate = Callback<LobbyChatUpdate_t>.Create(OnChatUpdate);
            Callback_userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            Callback_userInfoReceived = Callback<PersonaStateChange_t>.Create(OnUserInfoReceived);
            Callback_chatMessageReceived = Callback<LobbyChatMsg_t>.Create(OnChatMessageReceive);
            Callback_gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
            Callback_acceptedGameInvite = Callback<GameLobbyJoinRequested_t>.Create(OnAcceptInvite);

            // Ensure quick match start coroutine is disabled
            _StopQuickMatch();

            current_lobbyID = 0;
            current_lobbyCSteamID = new CSteamID();
            // Without Steam, the local id stays 0 and the party list is not filled, so partyInfo
            // stays empty.
            if (SteamManager.Initialized) {
                m_GameID = new CGameID(SteamUtils.GetAppID());
                playerID = SteamUser.GetSteamID().m_SteamID;

                PopulatePartyList();
            } else {
                m_GameID = new CGameID();
                playerID = 0;
            }

        }

        private void _StartPlatformSpecificInMenu() {
            // The Steam id is fetched here only if startup did not set it, then the solo party is
            // rebuilt.
            if (playerID == 0) {
                m_GameID = new CGameID(SteamUtils.GetAppID());
                playerID = SteamUser.GetSteamID().m_SteamID;
            }

            PopulatePartyList();
            current_lobbyID = 0;
        }

        private void _StopPlatformSpecificInMenu() {

        }

        private void _SetPlayerID() {

        }

        /// <summary>
        /// Steam lobby id as a plain number. 0 means no lobby, and most lobby actions check it
        /// before acting.
        /// </summary>
        private ulong current_lobbyID;
        /// <summary>
        /// Quick match sends 4 lobby list requests 10 seconds apart, about 40 seconds, before
        /// hosting instead.
        /// </summary>
        private const int NUM_QUICK_TRIES = 4;
        private const float WAIT_BETWEEN_TRIES = 10f;
        /// <summary>
        /// Set once a join or host is under way, so OnGetLobbiesList issues at most one quick-match
        /// join per search.
        /// </summary>
        private bool connectedToLobby;

        public BoltConnection connection;

        private void _CreateLobby() {
            // The lobby is created private. The flag and UI follow, and _AnnounceBoltServerID
            // later toggles it to public once the Bolt id is set.
            SteamAPICall_t handle = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, maxPlayersAccepted);
            publicLobby = false;
            _api.UI.mpMenu.SetServerPrivacyText(publicLobby);
        }

        // Happens on Host Recieve Only
        private void OnLobbyCreated(LobbyCreated_t result) {
            // Host side: on success the lobby gets a display name built from the persona name, an
            // empty password entry and a lobbyType tag that quick-match filters compare against.
            if (result.m_eResult == EResult.k_EResultOK) {
                current_lobbyCSteamID = (CSteamID)result.m_ulSteamIDLobby;
                Debug.Log("Lobby created - " + current_lobbyCSteamID + " - SUCCESS!");

                string lobbyName = SteamFriends.GetPersonaName() + "'s game";
                SteamMatchmaking.SetLobbyData(current_lobbyCSteamID, "name", lobbyName);
                SteamMatchmaking.SetLobbyData(current_lobbyCSteamID, "password", string.Empty);

                // set the lobbytype so other platforms don't connect to us
                if (_api.gameManager.t_debug.isTesting) {
                    // Testing builds tag lobbies "Development". Quick match in testing finds only
                    // those, and other builds leave them out.
                    SteamMatchmaking.SetLobbyData(current_lobbyCSteamID, "lobbyType", "Development");
                }
                else {
                    SteamMatchmaking.SetLobbyData(current_lobbyCSteamID, "lobbyType", "Production");
                }

                // Ensure lobby is not joinable until the host's bolt game is ready
                SteamMatchmaking.SetLobbyJoinable(current_lobbyCSteamID, false);
            } else {
                Debug.Log("Failed to create Lobby: " + result.m_eResult);
            }
        }

        /// <summary>
        /// connectedToLobby is cleared so the new search can join, and any earlier search coroutine
        /// is stopped before the new one starts.
        /// </summary>
        private void _StartQuickMatch() {
            connectedToLobby = false;
            _StopQuickMatch();
            quickMatchConnectIEnu = _QuickMatchMatching();
            StartCoroutine(quickMatchConnectIEnu);
        }


        private IEnumerator _QuickMatchMatching() {
            Debug.Log("Starting to look for lobbies");
            // The string filter is added before every request, because each RequestLobbyList uses
            // the filters added since the previous request. Replies arrive in OnGetLobbiesList
            // while this loop waits.
            for (int counter = 0; counter < NUM_QUICK_TRIES; counter++) {
                Debug.Log("Try " + counter + "...");
                if (_api.gameManager.t_debug.isTesting) {
                    SteamMatchmaking.AddRequestLobbyListStringFilter("lobbyType", "Development", ELobbyComparison.k_ELobbyComparisonEqual);
                } else {
                    SteamMatchmaking.AddRequestLobbyListStringFilter("lobbyType", "Development", ELobbyComparison.k_ELobbyComparisonNotEqual);
                }
                var try_getList = SteamMatchmaking.RequestLobbyList();
                yield return new WaitForSeconds(WAIT_BETWEEN_TRIES);
            }
            Debug.Log("No lobbies found");

            // The handle is cleared before CreateLobby, so lobby list replies arriving later take
            // the manual path instead of joining.
            quickMatchConnectIEnu = null;
            CreateLobby();
        }

        private void _StopQuickMatch() {
            if (quickMatchConnectIEnu != null) {
                StopCoroutine(quickMatchConnectIEnu);
                quickMatchConnectIEnu = null;
            }
        }

        private void _StartManualMatching() {
            _StopQuickMatch();

            // Stopping quick match first makes OnGetLobbiesList treat the reply as a manual
            // listing and request lobby data instead of joining.
            var try_getList = SteamMatchmaking.RequestLobbyList();
        }

        private void OnGetLobbiesList(LobbyMatchList_t result) {
            // The stored list is replaced on every reply. Quick-match and manual handling run only
            // until a join has been started.
            if (lobbyIDS == null) {
                lobbyIDS = new List<CSteamID>();
            }
            lobbyIDS.Clear();

            if (result.m_nLobbiesMatching > 0) {
                string lobbyName = string.Empty;
                for (int i = 0; i < result.m_nLobbiesMatching; i++) {
                    CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);
                    lobbyIDS.Add(lobbyID);
                    if (!connectedToLobby) {// only attempt if I haven't already tried to connect
                        if (quickMatchConnectIEnu != null) {
                            // During quick match, the first listed lobby with fewer than 5 members
                            // is joined, and connectedToLobby blocks any further joins from this
                            // reply.
                            if (SteamMatchmaking.GetNumLobbyMembers(lobbyID) < 5) {// if quickmatching is on - join first not full one
                                var joinGame = SteamMatchmaking.JoinLobby(lobbyID);
                                connectedToLobby = true;
                            }
                        } else {// else - request the info for the name
                            // Lobbies that already have a name need no data request. The others
                            // get one, answered in OnGetLobbyInfo.
                            lobbyName = SteamMatchmaking.GetLobbyData(lobbyID, "name");
                            if (lobbyName != null && lobbyName != string.Empty) {
                                continue;
                            }
                            SteamMatchmaking.RequestLobbyData(lobbyID);
                        }
                    }
                }
            }
        }

        private void OnGetLobbyInfo(LobbyDataUpdate_t results) {
            // Only logs the names of listed lobbies, and only while in the menu with no lobby and
            // no Bolt connection.
            if (current_lobbyID == 0 && lobbyIDS != null && !BoltNetwork.IsConnected) {
                // Called when application is in menu
                for (int i = 0; i < lobbyIDS.Count; i++) {
                    if (lobbyIDS[i].m_SteamID == results.m_ulSteamIDLobby) {
                        Debug.Log(SteamMatchmaking.GetLobbyData(lobbyIDS[i], "name") + " found!");
                    }
                }
            }
        }

        private void OnLobbyEntered(LobbyEnter_t results) {
            // Both id fields are set before the response is checked, and reset again on failure.
            _StopQuickMatch();
            current_lobbyID = results.m_ulSteamIDLobby;
            current_lobbyCSteamID = (CSteamID)results.m_ulSteamIDLobby;

            if (results.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) {
                Debug.Log("Lobby joined!");
                // The owner is treated as host. The Steam creator also receives this event, which
                // sets current_lobbyID and lets _AnnounceBoltServerID proceed.
                if (SteamMatchmaking.GetLobbyOwner(current_lobbyCSteamID) == (CSteamID)playerID) {// this is the host
                    connectedToLobby = true;
                    isHost = true;
                    _api.UI.mpMenu.UpdateNetworkMessage("hostingserver");
                    _api.UI.mpMenu.DisplayServerName(SteamMatchmaking.GetLobbyData(current_lobbyCSteamID, "name"));
                    _api.UI.mpMenu.DisplayServerPassword(string.Empty);
                } else {
                    string hostinfo = SteamMatchmaking.GetLobbyData(current_lobbyCSteamID, "bolt_id");

                    _api.UI.mpMenu.CleanUpSearch();
                    // A non-empty bolt_id means the host has published its Bolt server. It is
                    // stored in targetBoltServerID before the Bolt client starts.
                    if (hostinfo != string.Empty) {// target is ready to connect!
                        connectedToLobby = true;
                        isHost = false;
                        targetBoltServerID = hostinfo;

                        if (!_api.gameManager.t_debug.isTesting || _api.gameManager.isDemoMode) {
                            _api.progressData = _api.gameManager.NewProgress;
                        }
                        BoltLauncher.SetUdpPlatform(new PhotonPlatform());
                        BoltLauncher.StartClient();

                        _api.UI.mpMenu.UpdateNetworkMessage("attempttoconnect");
                        _api.UI.mpMenu.ShowTargetMPLockdownMessage("attempttoconnect");
                    } else {
                        // We attempted to connect to a non-ready game, report it and leave
                        connectedToLobby = false;
                        _api.UI.mpMenu.UpdateNetworkMessage("failedtojoingame");

                        // A lobby without bolt_id is left straight away, and the local state goes
                        // back to no lobby.
                        SteamMatchmaking.LeaveLobby(current_lobbyCSteamID);
                        current_lobbyCSteamID = new CSteamID();
                        current_lobbyID = 0;

                        PopulatePartyList();
                        _api.UI.mpMenu.FlushMPMenuStack();
                    }
                }

                // Runs after every successful entry, including the leave branch, so the party list
                // matches whatever lobby state remains.
                PopulatePartyList();
                allCharacterSelected = false;
                voteStarting = false;
            } else {
                // Failed entry clears connectedToLobby, so a later lobby list can try another
                // join.
                Debug.Log("Failed to join lobby.");
                connectedToLobby = false;
                current_lobbyCSteamID = new CSteamID();
                current_lobbyID = 0;
            }
        }


        private void _CloseLobby() {
            // Leaves without the "cmdend" broadcast and without shutting down Bolt. _LeaveLobby
            // does both.
            SteamMatchmaking.LeaveLobby(current_lobbyCSteamID);
            current_lobbyCSteamID = new CSteamID();
            current_lobbyID = 0;
        }

        private void _LeaveLobby() {
            // A host sends "cmdend" before leaving. Members receive it in OnChatMessageReceive and
            // shut down their own Bolt session.
            if (current_lobbyID != 0) {
                if (isHost) {
                    string chatMessage = "cmdend";
                    byte[] strBuff = Encoding.UTF8.GetBytes(chatMessage);

                    SteamMatchmaking.SendLobbyChatMsg(current_lobbyCSteamID, strBuff, strBuff.Length);
                }
                SteamMatchmaking.LeaveLobby(current_lobbyCSteamID);
                current_lobbyCSteamID = new CSteamID();
                current_lobbyID = 0;
            }

            // Bolt is shut down and the party rebuilt even when no lobby was joined.
            _api.gameManager.BoltShutdown();
            PopulatePartyList();
        }

        private void _LobbyCleanup() {

        }

        private void _InviteFriend() {
            // Opens the Steam overlay invite dialog for the current lobby id.
            SteamFriends.ActivateGameOverlayInviteDialog(current_lobbyCSteamID);
        }

        /// <summary>
        /// On a join or leave, if the change was made by the local player, host or client status is
        /// decided again from the lobby owner. The party list is then rebuilt, except while
        /// voteStarting is set.
        /// </summary>
        private void OnChatUpdate(LobbyChatUpdate_t results) {
            // Only process this when not in the process of starting the game
            if (!voteStarting) {
                // Somebody joined or left the game - fully refresh the list
                if (playerID == results.m_ulSteamIDMakingChange) {
                    // This is us that made the update
                    if (SteamMatchmaking.GetLobbyOwner(current_lobbyCSteamID) == (CSteamID)playerID) {
                        isHost = true;
                        _api.UI.mpMenu.HostServerReady();
                        _api.UI.mpMenu.DisplayServerName(SteamMatchmaking.GetLobbyData(current_lobbyCSteamID, "name"));
                        _api.UI.mpMenu.DisplayServerPassword(string.Empty);
                    } else {
                        isHost = false;
                        _api.UI.mpMenu.JoinServer();
                    }
                }

                PopulatePartyList();
            }
        }

        private void _PopulatePartyList(bool async = false) {
            // Builds a new list so the old partyInfo can supply carried-over data. Outside a lobby
            // the party is only the local player.
            List<PartyMemberInfo> temp = new List<PartyMemberInfo>();

            if (currentLobbyMembers == null) {
                currentLobbyMembers = new List<CSteamID>();
            }
            currentLobbyMembers.Clear();

            // Member ids are taken from Steam in index order, and that order becomes the index
            // order of partyInfo.
            if (current_lobbyID > 0) {
                int numMembers = SteamMatchmaking.GetNumLobbyMembers(current_lobbyCSteamID);
                for (int i = 0; i < numMembers; i++) {
                    currentLobbyMembers.Add(SteamMatchmaking.GetLobbyMemberByIndex(current_lobbyCSteamID, i));
                }
            } else {
                currentLobbyMembers.Add((CSteamID)playerID);
            }

            for (int i = 0; i < currentLobbyMembers.Count; i++) {
                temp.Add(new PartyMemberInfo());

                // ID
                temp[i].id = currentLobbyMembers[i].m_SteamID;

                // Get some ot their stats
                SteamUserStats.RequestUserStats(currentLobbyMembers[i]);

                // Check if we already know their info, or if it's not cached yet. If it's not cached, it will call OnUserInfoReceived when it is and then call this function again to update
                if (!SteamFriends.RequestUserInformation(currentLobbyMembers[i], false)) {
                    // Username
                    temp[i].playerName = SteamFriends.GetFriendPersonaName(currentLobbyMembers[i]);

                    // Picture
                    temp[i].playerIcon = GetAvatarFromInt(SteamFriends.GetMediumFriendAvatar(currentLobbyMembers[i]), i);
                }

                // Check if this player was already in our game at some point, and if so set their bolt id to be the last seen bolt conn for them
                foreach (PartyMemberInfo pmi in partyInfo) {
                    // Matches by id with the previous list. Empty names and null icons fall back
                    // to the old values, and character, costume and Bolt connection carry over.
                    // Exp is not carried over and waits for OnUserStatsReceived.
                    if (pmi.id == temp[i].id) {
                        // No name, just use old one
                        if (temp[i].playerName == null || temp[i].playerName == string.Empty) {
                            temp[i].playerName = pmi.playerName;
                        }
                        // Now picure, use old one
                        if (temp[i].playerIcon == null) {
                            temp[i].playerIcon = pmi.playerIcon;
                        }

                        //Copy over old data
                        temp[i].characterID = pmi.characterID;
                        temp[i].costumeID = pmi.costumeID;
                        temp[i].boltCon = pmi.boltCon;
                        temp[i].boltConnected = pmi.boltConnected;
                    }
                }
            }


            // The list is replaced as a whole, so references held elsewhere to the old list no
            // longer change.
            partyInfo = temp;

            // Solo entry 0 is marked connected with no Bolt connection.
            if (current_lobbyID == 0) {
                // We're alone, set some temp data
                partyInfo[0].boltCon = null;
                partyInfo[0].boltConnected = true;
            }

            partyInfoChanged = true;
        }

        private Sprite GetAvatarFromInt(int target, int pos) {
            Texture2D img = null;
            Sprite playerIcon = null;

            uint width;
            uint height;
            // Steam avatars come as RGBA bytes, 4 per pixel. For example a 64x64 image needs
            // 64*64*4 = 16384 bytes. Returns null when the handle has no valid size or the pixels
            // cannot be read.
            bool isValid = SteamUtils.GetImageSize(target, out width, out height);
            int iWidth = (int)width;
            int iHeight = (int)height;

            if (isValid && iWidth > 0 && iHeight > 0) {
                // sizeof(int) is 4, one byte per RGBA channel.
                byte[] avatar = new byte[iWidth * iHeight * sizeof(int)];

                if (SteamUtils.GetImageRGBA(target, avatar, iWidth * iHeight * sizeof(int))) {
                    img = new Texture2D(iWidth, iHeight, TextureFormat.RGBA32, false);

                    // Load the data into our texture
                    img.LoadRawTextureData(avatar);
                    img.Apply();
                    img = Helpers.FlipTexture(img);

                    // We will be unhappy when a new non-cubic, non-power of two image comes around
                    playerIconTextures[pos].SetPixels32(img.GetPixels32());
                    playerIconTextures[pos].Apply();

                    // Assign picture
                    playerIcon = Sprite.Create(playerIconTextures[pos], new Rect(0.0f, 0.0f, playerIconTextures[pos].width, playerIconTextures[pos].height), new Vector2(0.5f, 0.5f));
                }
            }

            return playerIcon;
        }

        private void SteamNotInLobbyCheck() {
            // Resets both lists to just the local player, marked connected with no Bolt
            // connection. Name and avatar are filled at once only when Steam already has them.
            if (currentLobbyMembers == null) {
                currentLobbyMembers = new List<CSteamID>();
            }
            if (partyInfo == null) {
                partyInfo = new List<PartyMemberInfo>();
            }

            currentLobbyMembers.Clear();
            partyInfo.Clear();

            // Add ourselves, but no other info
            if (currentLobbyMembers.Count == 0) {
                // Member 0 is us
                currentLobbyMembers.Add((CSteamID)playerID);
                partyInfo.Add(new PartyMemberInfo());
                partyInfo[0].id = currentLobbyMembers[0].m_SteamID;
                partyInfo[0].boltCon = null;
                partyInfo[0].boltConnected = true;

                // Get our steam user stats
                SteamUserStats.RequestUserStats((CSteamID)playerID);

                // Check if we already know our info, or if it's not cached yet. If it's not cached, it will call OnUserInfoReceived when it is and then call this function again to update
                if (!SteamFriends.RequestUserInformation((CSteamID)playerID, false)) {
                    // Username
                    partyInfo[0].playerName = SteamFriends.GetFriendPersonaName((CSteamID)playerID);

                    // Picture
                    partyInfo[0].playerIcon = GetAvatarFromInt(SteamFriends.GetMediumFriendAvatar((CSteamID)playerID), 0);

                    partyInfoChanged = true;
                }
            }
        }

        private void OnUserStatsReceived(UserStatsReceived_t results) {
            // Stats for other apps are ignored. On success the member's index in
            // currentLobbyMembers picks the partyInfo entry, and "mpExp" is written only if Steam
            // returns it.
            if (m_GameID == (CGameID)results.m_nGameID) {
                if (results.m_eResult == EResult.k_EResultOK) {
                    for (int i = 0; i < currentLobbyMembers.Count; i++) {
                        if (currentLobbyMembers[i] == results.m_steamIDUser && i < partyInfo.Count) {
                            int expPoints = -1;

                            if (SteamUserStats.GetUserStat(results.m_steamIDUser, "mpExp", out expPoints)) {
                                partyInfo[i].exp = expPoints;
                            }
                            break;
                        }
                    }
                } else {
                    Debug.Log("User info not received for " + results.m_steamIDUser + " because " + results.m_eResult);
                }
            }
        }

        private void OnUserInfoReceived(PersonaStateChange_t results) {
            // If this player is in our party, refresh
            for (int i = 0; i < currentLobbyMembers.Count; i++) {
                // Updates the matching member in place: the name whenever Steam now returns one,
                // the avatar only when the change flags equal the avatar flag exactly.
                if (currentLobbyMembers[i].m_SteamID == results.m_ulSteamID) {
                    // Check which kind of change happened to this user
                    // Check name
                    string personaName = SteamFriends.GetFriendPersonaName(currentLobbyMembers[i]);
                    if (personaName != null && personaName != string.Empty) {
                        partyInfo[i].playerName = personaName;
                        partyInfoChanged = true;
                    }
                    // Check picture
                    if (results.m_nChangeFlags == EPersonaChange.k_EPersonaChangeAvatar) {
                        Sprite playerIcon = GetAvatarFromInt(SteamFriends.GetMediumFriendAvatar(currentLobbyMembers[i]), i);
                        if (playerIcon != null) {
                            partyInfo[i].playerIcon = playerIcon;
                        }
                        partyInfoChanged = true;
                    }
                }
            }
        }

        private void OnChatMessageReceive(LobbyChatMsg_t results) {
            if (results.m_ulSteamIDLobby == current_lobbyID) {
                CSteamID speakerID;
                // Messages from other lobbies are ignored. The 4096-byte buffer is decoded as
                // UTF-8 with trailing zero bytes trimmed.
                byte[] strBuff = new byte[4096];
                EChatEntryType entryType;

                SteamMatchmaking.GetLobbyChatEntry((CSteamID)results.m_ulSteamIDLobby, (int)results.m_iChatID, out speakerID, strBuff, strBuff.Length, out entryType);

                // Get our message
                string message = Encoding.UTF8.GetString(strBuff).TrimEnd('\0');

                // Get our command string, and cut it out of the message
                string messageHeader = message.Substring(0, 3);
                // The first three characters select the type: "cmd", or "msg" for plain chat. The
                // rest is passed on as the payload.
                message = message.Substring(3);
                switch (messageHeader) {
                    case "cmd":
                        // Commands count only when sent by the current lobby owner. Others are
                        // dropped silently.
                        if (speakerID != SteamMatchmaking.GetLobbyOwner((CSteamID)results.m_ulSteamIDLobby)) {
                            break;
                        }
                        string command = message.Substring(0, 3);
                        message = message.Substring(3);
                        switch (command) {
                            case "kic":
                                // "kic" is followed by a 20-digit member id. Only the kicked
                                // member leaves and resets its menus.
                                CSteamID targetPlayer = (CSteamID)ulong.Parse(message.Substring(0, 20));
                                if (targetPlayer == (CSteamID)playerID) {
                                    CloseLobby();
                                    _api.UI.mpMenu.FlushMPMenuStack();
                                    _api.UI.mpMenu.CleanUpSearch();
                                }
                                break;
                            case "end":
                                // "end" shuts down Bolt if running and clears local match state.
                                // It does not leave the Steam lobby here.
                                if (BoltNetwork.IsRunning) { _api.gameManager.BoltShutdown(); }
                                CleanUp();
                                _api.UI.mpMenu.FlushMPMenuStack();
                                _api.UI.mpMenu.UpdateNetworkMessage("failedtojoingame");
                                break;
                            default:
                                Debug.LogError("Steam command received, but unknown command: " + command);
                                break;
                        }
                        break;
                    case "msg":
                        string playerName = SteamFriends.GetFriendPersonaName(speakerID);
                        // Chat lines are stamped with the receiver's local clock, not the
                        // sender's.
                        string dateTimeString = System.DateTime.Now.ToString("HH:mm:ss");
                        string chatMessage = "[" + dateTimeString + "]" + playerName + ": " + message;
                        _api.UI.mpMenu.UpdateChatboxNewLine(chatMessage);
                        break;
                    default:
                        Debug.LogError("Steam chat message received, but unknown type");
                        break;
                }
            }
        }

        private void _KickPlayer(int target) {
            // Sends "cmdkic" + 20-digit member id. The same index is passed to
            // PlayerRegistry.KickPlayer, so both lists must be in the same order.
            string chatMessage = "cmd" + "kic" + currentLobbyMembers[target].m_SteamID.ToString("00000000000000000000");
            byte[] strBuff = Encoding.UTF8.GetBytes(chatMessage);
            SteamMatchmaking.SendLobbyChatMsg(current_lobbyCSteamID, strBuff, strBuff.Length);

            // Remove from bolt
            PlayerRegistry.KickPlayer(target);
        }

        private void _ShowTargetProfile(int target) {
            // Opens the Steam overlay profile of the member at this index in currentLobbyMembers.
            SteamFriends.ActivateGameOverlayToUser("steamid", currentLobbyMembers[target]);
        }

        private void OnGameOverlayActivated(GameOverlayActivated_t results) {
        }

        private void _SetServerName(string input) {
            SteamMatchmaking.SetLobbyData(current_lobbyCSteamID, "name", input);
            _api.UI.mpMenu.DisplayServerName(SteamMatchmaking.GetLobbyData(current_lobbyCSteamID, "name"));
        }

        private void _SetServerPassword(string input) {
        }

        /// <summary>
        /// Steam invite callback: passes the lobby id on to the shared join path.
        /// </summary>
        private void OnAcceptInvite(GameLobbyJoinRequested_t results) {
            OnAcceptInvite(results.m_steamIDLobby);
        }

        private void OnAcceptInvite(CSteamID lobby) {
            // We want to go to the MP menu if not already there
            if (_api.gameState == GameState.InMainMenu) {
                // Back to the main menu, and hop to MP
                _api.UI.mainMenu.MoveToTargetMenu("MAIN");
                // The join below runs only if gameState reads InMPMenu at the second check.
                _api.UI.mainMenu.OpenMPMenu();
            }
            if (_api.gameState == GameState.InMPMenu) {
                // Join the new lobby
                SteamMatchmaking.JoinLobby(lobby);
            }
        }

        private void _OnServerPrivacyToggle() {
            // invert privacy
            if (publicLobby) {
                // The lobby type and publicLobby are flipped together. The flag is the only record
                // of the current type.
                SteamMatchmaking.SetLobbyType(current_lobbyCSteamID, ELobbyType.k_ELobbyTypePrivate);
            } else {
                SteamMatchmaking.SetLobbyType(current_lobbyCSteamID, ELobbyType.k_ELobbyTypePublic);
            }
            publicLobby = !publicLobby;
            _api.UI.mpMenu.SetServerPrivacyText(publicLobby);
        }

        private void _StartVote() {
            // We don't want other people joining now
            SteamMatchmaking.SetLobbyJoinable(current_lobbyCSteamID, false);

            // The lobby is made unjoinable before VotingStartEvent is broadcast, so the party is
            // fixed for the vote.
            VotingStartEvent evnt = VotingStartEvent.Create(GlobalTargets.Everyone);
            evnt.Send();
        }
        /// <summary>
        /// Waits each frame until OnLobbyEntered sets current_lobbyID, then publishes the Bolt id
        /// and opens the lobby. Clients reading bolt_id in OnLobbyEntered depend on this order.
        /// </summary>
        private IEnumerator _AnnounceBoltServerID(string id) {
            // wait until we have successfully created steam lobby
            while (current_lobbyID == 0) {
                yield return new WaitForEndOfFrame();
            }

            // Announce this Bolt server's ID to Steam for clients to connect to
            SteamMatchmaking.SetLobbyData(current_lobbyCSteamID, "bolt_id", id);
            // The lobby becomes joinable only now. OnLobbyCreated left it closed until the Bolt id
            // exists.
            SteamMatchmaking.SetLobbyJoinable(current_lobbyCSteamID, true);
            _api.UI.mpMenu.HostServerReady();

            // The lobby starts private from _CreateLobby, so this toggle normally makes it public
            // once it is ready.
            _api.multiplayer.OnServerPrivacyToggle();

            // The handle is cleared so later announcements and StartPlatformSpecific see no
            // running announcement.
            this.announceBoltIDIEnu = null;
        }

        private void _OnAsyncEvent(object callbackClass) {

        }
    }
}

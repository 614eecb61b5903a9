/*
 * Receives the game's Bolt events on every peer and turns them into local game, UI and statistics
 * changes. On startup it registers the protocol tokens and decides whether it runs in server test
 * mode; in that mode voting UI, kill statistics, achievements and server death bookkeeping are
 * skipped. Level start, round and recording events drive coroutines that wait on
 * BoltNetwork.ServerTime, so every peer switches state at the same server moment. Kill events
 * start per-peer animation coroutines that finish by broadcasting KillingPlayerDone to everyone.
 * Vote, chat, loading, party and preparation events are copied into the multiplayer manager and
 * menus.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Bolt;

using UnityEngine;

using Dollhouse.Mapgen;
using Dollhouse.PlayerController;

namespace Dollhouse.Multiplayer
{
    /// <summary>
    /// Global Bolt listener: registers the protocol tokens and handles the multiplayer events.
    /// </summary>
    [BoltGlobalBehaviour]
    public class TokenCallbacks : GlobalEventListener
    {
        /// <summary>
        /// Cached in Start and read by every handler below.
        /// </summary>
        private DollhouseAPI _api;
        /// <summary>
        /// Handle to the running RoundDisplaySequence, so a new RecordingSpawnEvent can stop the
        /// old one; the sequence clears it when it ends.
        /// </summary>
        private IEnumerator sequenceIEnu;

        /// <summary>
        /// Reset to 0 when a level starts and increased at the top of each RoundDisplaySequence, so
        /// the first recording spawn shows round 1.
        /// </summary>
        private int curRound = 0;

        /// <summary>
        /// Starts true and is settled in BoltStartDone; while true, several handlers skip UI, stats
        /// and server bookkeeping.
        /// </summary>
        bool isTestMode = true;

        void Start()
        {
            _api = DollhouseAPI.Instance;
        }

        #region Bolt Callbacks
        /// <summary>
        /// Runs before Bolt finishes starting; a token class must be registered before any packet
        /// carrying it can be written or read.
        /// </summary>
        public override void BoltStartBegin()
        {
            BoltNetwork.RegisterTokenClass<ServerInfo>();
            BoltNetwork.RegisterTokenClass<ConnectRejectToken>();
            BoltNetwork.RegisterTokenClass<ConnectAcceptedToken>();
            BoltNetwork.RegisterTokenClass<PlayerCredToken>();

            BoltNetwork.RegisterTokenClass<CharacterCustomizationToken>();
            BoltNetwork.RegisterTokenClass<DoorCustomizationToken>();
            BoltNetwork.RegisterTokenClass<DoodleCustomizationToken>();
            BoltNetwork.RegisterTokenClass<DecoyCustomizationToken>();
        }
        public override void BoltStartDone()
        {
            // Test mode is on only when the debug load mode is MultiplayerServer.
            if (_api.gameManager.t_debug.loadMode == GameController.DebugSettings.TestLoadType.MultiplayerServer)
            {
                isTestMode = true;
            } else
            {
                isTestMode = false;
            }

            // Multiplayer state is cleared on every start as well as after shutdown, so a new
            // session never sees the last one's data.
            _api.multiplayer.CleanUp();
        }

        /// <summary>
        /// Cleanup is handed to Bolt as a callback, so it runs only once shutdown has completed.
        /// </summary>
        public override void BoltShutdownBegin(AddCallback callbacks)
        {
            Debug.Log("Bolt shutdown: cleaning up multiplayer variables.");

            callbacks.Invoke(BoltShutdownCompleted);
        }
        void BoltShutdownCompleted()
        {
            // The game manager is told first, then multiplayer state is cleared.
            _api.gameManager.BoltShutdownComplete();
            _api.multiplayer.CleanUp();
        }
        #endregion

        #region Level
        public override void OnEvent(LevelStartEvent evnt)
        {
            // The match end time is set at once; the rest waits for the shared start time.
            _api.countDownTimer.TargetEndTime = evnt.targetEndTime;
            StartCoroutine(LevelStartSetup(evnt.targetStartTime));
        }

        /// <summary>
        /// Resets the round counter, advances the multiplayer round, then fires the load-end and
        /// fade-in hooks only if something is subscribed. It then polls once per frame until server
        /// time reaches targetStartTime, so each peer enters the level at the same server moment;
        /// if that time has already passed, entry is immediate.
        /// </summary>
        IEnumerator LevelStartSetup(float targetStartTime)
        {
            curRound = 0;
            _api.multiplayer.IncrementRound();

            if (_api.LevelLoadEndEvent != null)
            {
                _api.LevelLoadEndEvent();
            }

            if (_api.LevelFadeIn != null)
            {
                _api.LevelFadeIn();
            }

            while (BoltNetwork.ServerTime < targetStartTime)
            {
                yield return new WaitForEndOfFrame();
            }

            _api.gameManager.OnLevelEnter();
        }
        #endregion

        /// <summary>
        /// A new round advances the round counter and refreshes the swarm view.
        /// </summary>
        public override void OnEvent(LevelRoundStartEvent evnt)
        {
            _api.multiplayer.IncrementRound();
            _api.swarmManager.SwapRefresh();
        }

        public override void OnEvent(LevelEndEvent evnt)
        {
            // A player who has already left the level records no stats and does not finish the
            // match again.
            if (_api.exitedLevel)
            {
                return;
            }

            IPlayerState localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
            // Folds all player entities, keeping the higher score; the comparison is strict, so a
            // tie goes to the later entity. With scores 5, 7, 7 the third entity wins, and the
            // second scores as a loss. Aggregate without a seed throws on an empty sequence.
            bool localIsWinner = _api.localPlayerEntity == _api.multiplayer.allPlayerEntities.Aggregate(
                (p1, p2) =>
                {
                    return _api.multiplayer.score(p1.GetState<IPlayerState>()) > _api.multiplayer.score(p2.GetState<IPlayerState> ()) ? p1 : p2;
                });

            // if player chose a character, track stat
            if(localPlayerState != null)
            {
                // Manni games are counted on their own and skip the character switch.
                if(localPlayerState.isManni)
                {
                    _api.statsManager.AddToStat(StatisticType.versusManniPlayed);
                    if (localIsWinner)
                    {
                        _api.statsManager.AddToStat(StatisticType.versusManniWon);
                    }
                } else
                {
                    // Each listed character adds a played statistic, plus a won statistic when the
                    // local player won. An id not listed records nothing. The Ravenna case feeds
                    // the versusRevera statistics.
                    switch(localPlayerState.characterID)
                    {
                        case (int)CharacterType.Marie:
                            _api.statsManager.AddToStat(StatisticType.versusMariePlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusMarieWon);
                            }
                            break;
                        case (int)CharacterType.King:
                            _api.statsManager.AddToStat(StatisticType.versusKingPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusKingWon);
                            }
                            break;
                        case (int)CharacterType.Alice:
                            _api.statsManager.AddToStat(StatisticType.versusAlicePlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusAliceWon);
                            }
                            break;
                        case (int)CharacterType.Ivy:
                            _api.statsManager.AddToStat(StatisticType.versusIvyPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusIvyWon);
                            }
                            break;
                        case (int)CharacterType.Katherine:
                            _api.statsManager.AddToStat(StatisticType.versusKatherinePlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusKatherineWon);
                            }
                            break;
                        case (int)CharacterType.Dahlia:
                            _api.statsManager.AddToStat(StatisticType.versusDahliaPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusDahliaWon);
                            }
                            break;
                        case (int)CharacterType.Evelyn:
                            _api.statsManager.AddToStat(StatisticType.versusEvelynPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusEvelynWon);
                            }
                            break;
                        case (int)CharacterType.Rose:
                            _api.statsManager.AddToStat(StatisticType.versusRosePlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusRoseWon);
                            }
                            break;
                        case (int)CharacterType.Vesper:
                            _api.statsManager.AddToStat(StatisticType.versusVesperPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusVesperWon);
                            }
                            break;
                        case (int)CharacterType.Ravenna:
                            _api.statsManager.AddToStat(StatisticType.versusReveraPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusReveraWon);
                            }
                            break;
                        case (int)CharacterType.Faith:
                            _api.statsManager.AddToStat(StatisticType.versusFaithPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusFaithWon);
                            }
                            break;
                        case (int)CharacterType.Stephan:
                            _api.statsManager.AddToStat(StatisticType.versusStephanPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusStephanWon);
                            }
                            break;
                        case (int)CharacterType.Gray:
                            _api.statsManager.AddToStat(StatisticType.versusGrayPlayed);
                            if (localIsWinner)
                            {
                                _api.statsManager.AddToStat(StatisticType.versusGrayWon);
                            }
                            break;
                    }
                }
            }

            // track win for local player
            _api.statsManager.EndLevelChecks(true);

            // Closes the match after all stats are recorded.
            _api.multiplayer.FinishMatch();
        }

        #region Recordings
        public override void OnEvent(RecordingPlayback evnt)
        {
            // Default effect length when no recording plays: a standby message, or an id out of
            // range.
            float recTime = 5.0f;
            // spawn in recording message
            if (evnt.recID >= 0 && evnt.recID < _api.recordingsManager.RecordingsAvailable.Count)
            {
                Recording curRec = _api.recordingsManager.RecordingsAvailable[evnt.recID];
                if (evnt.isPleaseStandby)
                {
                    // A standby message blacklists the recording instead of playing it, and the
                    // duration stays at 5 seconds.
                    _api.recordingsManager.BlackList(curRec);
                }
                else
                {
                    _api.recordingsManager.Play(curRec);
                    recTime = curRec.duration;
                }
            }

            // apply recording effect on player
            if (!_api.features.useProcessingStations)
            {
                IPlayerState localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();

                foreach (var player in _api.multiplayer.allPlayerEntities)
                {
                    if (localPlayerState.killTarget == player)
                    {
                        PlayerController.PlayerController pcont = player.GetComponent<PlayerController.PlayerController>();

                        if (pcont)
                        {
                            pcont.ApplyInvisibility(recTime);
                        }
                    }
                }
            }

        }

        public override void OnEvent(VotingStartEvent evnt)
        {
            // Server test mode skips the vote screen and voting entirely.
            if (!isTestMode)
            {
                _api.multiplayer.SetVoteStarting(true);
                _api.UI.mpMenu.MoveToVoteScreen();
                _api.UI.mpMenu.UpdateNetworkMessage("sessionhasstarted");
                _api.multiplayer.InitializeVoting();
            }
        }

        public override void OnEvent(ShowVoteResults evnt)
        {
            AvailableVoteOptions voteOps = _api.multiplayer.CurVoteOptions;
            // Theme and duration both index themeOptions, while budget indexes tokenOptions. Size
            // is not an index; it is added to the theme's modifier. A bad index drops the whole
            // result with no change.
            if (!IsValidIndex(voteOps.themeOptions, evnt.theme) ||
                !IsValidIndex(voteOps.themeOptions, evnt.duration) ||
                !IsValidIndex(voteOps.tokenOptions, evnt.budget))
            {
                return;
            }

            // Order handed to the preparation menu: theme, size, budget, duration.
            int[] results = new int[] { evnt.theme, evnt.size, evnt.budget, evnt.duration };
            if (!isTestMode)
            {
                _api.UI.mpMenu.StartPreparationMenu(results);
            }
            _api.gameManager.versusLevelSettings.mapgenSettings.type = voteOps.themeOptions[evnt.theme].type;
            // Room count is the voted size plus the theme's modifier; size 10 with a modifier of
            // −3 gives 7 rooms.
            _api.gameManager.versusLevelSettings.mapgenSettings.normalRoomCount = evnt.size + voteOps.themeOptions[evnt.theme].sizeModifier;
            // Minutes become seconds: a 12.5 minute duration option gives 750 seconds.
            _api.progressData.countDownTimer = 60f * voteOps.themeOptions[evnt.duration].durationInMinutes;
            _api.localPlayer.unlockTokenCount = voteOps.tokenOptions[evnt.budget].amount;
            _api.countDownTimer.SetMPTimer(_api.progressData.countDownTimer);

            // Test mode replaces theme and timer with the debug values and sends preparation data
            // at once, since no menu will.
            if (isTestMode)
            {
                _api.gameManager.versusLevelSettings.mapgenSettings.type = _api.gameManager.t_debug.testTheme;
                _api.progressData.countDownTimer = _api.gameManager.t_debug.skipProgressData.countDownTimer;

                _api.multiplayer.SendPrep();
            }

            // Checked last, so with cheats on the Test theme wins over both the vote and the test
            // theme.
            if (_api.gameManager.t_debug.enableCheats)
            {
                _api.gameManager.versusLevelSettings.mapgenSettings.type = MapThemeType.Test;
            }
        }

        /// <summary>
        /// False for a null sequence or an index outside 0 to Count−1; Count() may walk the whole
        /// sequence.
        /// </summary>
        private static bool IsValidIndex<T>(IEnumerable<T> items, int index)
        {
            return items != null && index >= 0 && index < items.Count();
        }
        #endregion

        #region Updates
        public override void OnEvent(UpdateMessages evnt)
        {
            // A message is a three-letter command followed by its payload; one of three characters
            // or fewer is ignored, so a command with no payload is dropped.
            if (evnt.message.Length > 3)
            {
                string cmd = evnt.message.Substring(0, 3);
                string message = evnt.message.Substring(3);

                switch (cmd)
                {
                    // Payload: a 20-character player key, a two-digit character id at offsets
                    // 20–21, then one status character per playable character. For key + "03" +
                    // "0110", id is 3 and characters 1 and 2 are taken. Shorter payloads or a bad
                    // id are ignored.
                    case "cha":
                        int id;
                        if (message.Length < 22 || !int.TryParse(message.Substring(20, 2), out id))
                        {
                            break;
                        }
                        string key = message.Substring(0, 20);
                        string status = message.Substring(22);

                        //update if someone is already picking this specific character
                        bool[] cur_charsata = new bool[_api.upgradeData.playableCharacters.Count];
                        for (int i = 0; i < cur_charsata.Length; i++)
                        {
                            // Status '1' marks a character as taken; any other character, or a
                            // status string shorter than the roster, counts as free.
                            cur_charsata[i] = i < status.Length && status[i] == '1' ? true : false;
                        }

                        if (_api.UI.charSelectUI != null)
                        {

                            // Only the player whose key matches the local id moves their own
                            // selection; everyone updates the taken list.
                            if (key == _api.multiplayer.GetFullLocalID())
                            {
                                _api.UI.charSelectUI.UpdateNewCharacterSelected(id);
                            }
                            _api.UI.charSelectUI.UpdateCharacterSelectedList(cur_charsata);
                        }
                        break;

                    case "plu":
                        if (_api.multiplayer != null && _api.gameState == GameState.InMPMenu)
                        {
                        }
                        break;

                    case "chv":
                        // Just a confirmation for characters loaded
                        _api.multiplayer.allCharacterSelected = true;
                        break;

                    case "msg":
                        // The sender's time is put in square brackets before the message text.
                        _api.UI.mpMenu.UpdateChatboxNewLine("[" + evnt.time + "]" + message);
                        break;

                    case "ldb":
                        // Payload: a 20-character player id followed by the loading amount. Length
                        // must exceed 20 so the amount is not empty, and both parts must parse or
                        // nothing is stored.
                        if (message.Length > 20)
                        {
                            ulong curPlayerlID;
                            float curLoadingPercent;

                            if (ulong.TryParse(message.Substring(0, 20), out curPlayerlID) &&
                                float.TryParse(message.Substring(20), out curLoadingPercent))
                            {
                                _api.multiplayer.SetLoadingAmount(curPlayerlID, curLoadingPercent);
                            }
                        }


                        break;
                }
            }
        }

        public override void OnEvent(PartyStatusEvent evnt)
        {
            // Always eight slots; the connection state is updated before the list itself.
            string[] partyIDs = new string[] { evnt.playerID1, evnt.playerID2, evnt.playerID3, evnt.playerID4, evnt.playerID5, evnt.playerID6, evnt.playerID7, evnt.playerID8 };

            _api.multiplayer.UpdatePartyConnection(partyIDs);

            // Command 1 builds the party list, 2 refreshes it; 0 and any other value only update
            // connections.
            switch (evnt.cmd)
            {
                //none
                case 0:
                    break;
                //first
                case 1:
                    _api.multiplayer.PopulatePartyList();
                    break;
                //update
                case 2:
                    _api.multiplayer.UpdatePartyList();
                    break;
            }
        }
        #endregion

        public override void OnEvent(TriggeredAugmentEvent evnt)
        {
            // Only chalk augments are handled here; other categories do nothing.
            if (evnt.category == (int)PlayerUpgradeType.ChalkAugment)
            {
                switch (evnt.id)
                {
                    // call out for the killer
                    case (int)AugmentID.Chalk_Call:

                        // Only the peer that controls the viewer hears the call.
                        if (evnt.viewer.hasControl)
                        {
                            _api.augments.chalks.PlaySfx((int)AugmentID.Chalk_Call);
                        }

                        break;

                        //hide and reveal killer
                    case (int)AugmentID.Chalk_Caution:

                        // On the viewer's controlling peer, the target is revealed for the caution
                        // duration and marked with a monster indicator.
                        if (evnt.viewer.hasControl)
                        {
                            PlayerController.PlayerController targetPc = evnt.target.GetComponent<PlayerController.PlayerController>();

                            targetPc.RevealTarget(_api.augments.chalks.caution_revealDuration);
                            _api.UI.hudDisplay.InterestIndicatorAdd(targetPc.transform, InterestIndicatorType.Monster);
                            _api.augments.chalks.PlaySfx((int)AugmentID.Chalk_Caution);
                        }

                        break;
                }
            }
        }

        #region Abilities
        public override void OnEvent(ExecuteAbilityEvent evnt)
        {
            // Forwarded unchanged; the abilities system picks the effect from the ability and
            // character ids.
            _api.abilities.ExecuteEffect(evnt.executer, evnt.abilityID, evnt.characterID);
        }

        #endregion

        #region Killing

        /// <summary>
        /// Routes one death event. The kill message and the victim's inventory come first. A death
        /// without a killer plays the lone death; a killed AI decoy plays the decoy sequence.
        /// Neither counts a kill. Otherwise the kill is registered, the server marks both players
        /// as still animating, sight swap and achievements are handled, the local killer's stats
        /// and feedback are applied, and the paired kill animation starts.
        /// </summary>
        public override void OnEvent(KillingPlayerAnimation evnt)
        {
            BoltEntity localPlayerEntity = _api.localPlayerEntity;
            IPlayerState localPlayerState = localPlayerEntity.GetState<IPlayerState>();

            DisplayKillMessage(evnt.killer, evnt.victim);

            // If the local player is the victim show inventory
            if (evnt.victim == _api.localPlayerEntity)
            {
                // The local victim's eyelid screen shows the carried items: bottles, lens,
                // recordings, chalk and keys.
                _api.UI.eyelidsController.SetMPInventoryData(evnt.bottle, evnt.lens, evnt.recs, evnt.chalks, evnt.keys);
            }

            // if there is no killer, play the death on its own
            if (evnt.killer == null)
            {
                StartCoroutine(KilledAnimation(evnt.victim));
                return;
            }

            if (evnt.victim.StateIs<IAIState>())
            {
                StartCoroutine(DecoyKillAnimation(evnt.victim, evnt.killer));
                return;
            }

            //Increase the player kill count.
            _api.multiplayer.RegisterKill(evnt.killer, evnt.victim);

            //Mark both players as still animating the death.
            if (BoltNetwork.IsServer && !isTestMode)
            {
                PlayerObject playerObject = PlayerRegistry.GetPlayer(evnt.killer);
                playerObject.doneAnimatingDeath = false;
                PlayerObject victimObject = PlayerRegistry.GetPlayer(evnt.victim);
                victimObject.doneAnimatingDeath = false;
            }

            // Only the victim's owner or controller performs the swap, so it is not run on every
            // peer.
            if (_api.abilities.sightSwap.IsActive(evnt.victim))
            {
                if (evnt.victim.isOwner || evnt.victim.hasControl)
                {
                    _api.abilities.sightSwap.DoSwap(evnt.victim);
                }
            }

            if (!isTestMode && evnt.victim == _api.localPlayerEntity)
            {
                IPlayerState killerState = evnt.killer.GetState<IPlayerState>();
                ulong steamId = 0;
                // The killer's key is read as a Steam id; if parsing fails it stays 0 and the
                // Steam query is skipped.
                ulong.TryParse(killerState.playerInfoKey, out steamId);
                bool insider = false;

                if (SteamManager.Initialized && steamId != 0)
                {
                    Steamworks.CSteamID steamPlayer = new Steamworks.CSteamID(steamId);

                    // grab achievement data from killer
                    Steamworks.SteamUserStats.GetUserAchievement(steamPlayer, AchievementType.IT_FOLLOWS.ToString(), out insider);
                }

                // The local victim gains IT_FOLLOWS when the killer already holds it, and only if
                // the victim does not have it yet.
                if (insider && !_api.statsManager.HasAchievement(AchievementType.IT_FOLLOWS))
                {
                    _api.statsManager.UnlockAchievement(AchievementType.IT_FOLLOWS);
                }
            }

            if (!isTestMode && evnt.killer == _api.localPlayerEntity)
            {
                _api.statsManager.AddToStat(StatisticType.killCount);
                // The right target earns 20 exp and a kill hint; any other kill earns 2 exp and an
                // off-script hint.
                if (evnt.killedCorrectTarget)
                {
                    _api.UI.hudDisplay.ShowMPHints("kill");
                    _api.sfx.PlayClip(_api.sfx.mpTargetKilledClip);
                    _api.statsManager.AddToExp(20);
                }
                else
                {
                    _api.UI.hudDisplay.ShowMPHints("offscript");
                    _api.sfx.PlayClip(_api.sfx.mpWrongTargetClip);
                    _api.statsManager.AddToExp(2);
                }
            }

            StartCoroutine(KillingAnimation(evnt.victim, evnt.killer, evnt.killedCorrectTarget));
        }

        /// <summary>
        /// Killer drops its disguise and stabs the decoy; 0.75 s later the server hides the decoy,
        /// and 1 s after that the knife is put away, 1.75 s in all. Unlike the two other sequences,
        /// it sends no KillingPlayerDone.
        /// </summary>
        IEnumerator DecoyKillAnimation(BoltEntity decoy, BoltEntity killer)
        {
            Dollhouse.PlayerController.PlayerController killerController = killer.GetComponent<Dollhouse.PlayerController.PlayerController>();
            Dollhouse.PlayerController.PlayerController decoyController = decoy.GetComponent<Dollhouse.PlayerController.PlayerController>();
            killerController.StopDisguise();
            killerController.DoKillAnimation(decoy.GetComponentInChildren<Animator>(), true);

            yield return new WaitForSeconds(0.75f);

            if (BoltNetwork.IsServer)
            {
                decoy.GetState<IAIState>().Hide();
            }

            yield return new WaitForSeconds(1f);

            //stop killer's knife animation
            killerController.KillKnifeOff();
        }

        /// <summary>
        /// Death with no killer. Collision between the victim and the local player is turned off
        /// during the animation and restored at the end. The victim's controlling peer shocks its
        /// lens and clears the HUD. It waits 4 s, closes the eyelids, and after 0.5 s hides the
        /// body and shows a death screen with no killer (−1). After 6 s more the HUD returns. Other
        /// peers hide the body at 4.5 s. Both paths take 10.5 s before KillingPlayerDone is sent
        /// with a null killer.
        /// </summary>
        IEnumerator KilledAnimation(BoltEntity victim)
        {
            Dollhouse.PlayerController.PlayerController victimController = victim.GetComponent<Dollhouse.PlayerController.PlayerController>();

            victimController.StopDisguise();
            victimController.DoKillAnimation(null, false);

            IPlayerState localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
            if (_api.localPlayerEntity != victimController.entity)
            {
                victimController.DisableCollision(_api.localPlayerEntity.GetComponent<Collider>());
            }

            // A peer watching this victim through a swap refreshes its view away from the dead
            // player.
            if (_api.swarmManager.curMPFocus == victim && _api.localPlayer.swapped)
            {
                _api.swarmManager.SwapRefresh();
            }

            if (victim.hasControl)
            {
                _api.swarmManager.lensDamage.Shock();
                _api.UI.hudDisplay.HideMessageHintLine();
                _api.UI.hudDisplay.HideAllGUISection();
                _api.UI.hudDisplay.ClearAllStatusEffect();

                yield return new WaitForSeconds(4f);

                _api.UI.eyelidsController.CloseEyelids(0.15f);

                yield return new WaitForSeconds(0.5f);

                victimController.KillHideOn();

                _api.UI.eyelidsController.StartDeathScreen(-1, false);

                yield return new WaitForSeconds(6f);
                _api.UI.hudDisplay.ShowDefaultGUISection();
            }
            else
            {
                yield return new WaitForSeconds(4.5f);

                victimController.KillHideOn();

                yield return new WaitForSeconds(6f);
            }

            if (_api.localPlayerEntity != victimController.entity)
            {
                victimController.EnableCollision(_api.localPlayerEntity.GetComponent<Collider>());
            }

            //Tell stuff that the player is done processing the kill animation.
            KillingPlayerDone doneAnimEvent = KillingPlayerDone.Create(GlobalTargets.Everyone);
            doneAnimEvent.killed = victim;
            doneAnimEvent.killer = null;
            doneAnimEvent.Send();
        }

        /// <summary>
        /// Paired kill seen from each peer. Both disguises drop and the two animators are linked.
        /// After 0.5 s, collision with the local player is turned off, the swapped view refreshes,
        /// and the lens shocks for the victim or flashes for the killer. Timings differ by role:
        /// victim 11 s, with the body hidden at 5 s; killer 4.5 s, hidden at 3.75 s; anyone else
        /// 10.5 s, hidden at 4.5 s. Each peer then restores collision and sends its own
        /// KillingPlayerDone, so the events arrive at different times.
        /// </summary>
        IEnumerator KillingAnimation(BoltEntity victim, BoltEntity killer, bool isTarget)
        {
            Dollhouse.PlayerController.PlayerController victimController = victim.GetComponent<Dollhouse.PlayerController.PlayerController>();
            Dollhouse.PlayerController.PlayerController killerController = killer.GetComponent<Dollhouse.PlayerController.PlayerController>();
            victimController.StopDisguise();
            killerController.StopDisguise();
            killerController.DoKillAnimation(victim.GetComponentInChildren<Animator>(), true);
            victimController.DoKillAnimation(killer.GetComponentInChildren<Animator>(), false);

            yield return new WaitForSeconds(0.5f);

            if (_api.localPlayerEntity != victimController.entity)
            {
                victimController.DisableCollision(_api.localPlayerEntity.GetComponent<Collider>());
            }

            IPlayerState localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
            if (_api.swarmManager.curMPFocus == victim && _api.localPlayer.swapped)
            {
                _api.swarmManager.SwapRefresh();
            }

            if (victim.hasControl)
            {
                _api.swarmManager.lensDamage.Shock();
            }
            else if (killer.hasControl)
            {
                _api.swarmManager.lensDamage.Flash(0.3f, 2, 1);
            }

            // A peer whose own target has just died hears the denied clip.
            if (localPlayerState.killTarget == victim)
            {
                _api.sfx.PlayClip(_api.sfx.mpTargetDeniedClip);
            }

            if (victim == _api.localPlayerEntity)
            {
                _api.UI.hudDisplay.HideMessageHintLine();
                _api.UI.hudDisplay.HideAllGUISection();
                _api.UI.hudDisplay.ClearAllStatusEffect();

                yield return new WaitForSeconds(1f);
                killerController.KillKnifeOff();

                yield return new WaitForSeconds(3f);

                _api.UI.eyelidsController.CloseEyelids(0.15f);

                yield return new WaitForSeconds(0.5f);

                victimController.KillHideOn();

                // A Manni killer shows the Manni death screen with isTarget false; otherwise the
                // killer's character and the target flag choose it.
                if (killerController.state.isManni)
                {
                    _api.UI.eyelidsController.StartDeathScreen((int)CharacterType.Manni, false);
                }
                else
                {
                    _api.UI.eyelidsController.StartDeathScreen((int)killerController.state.characterID, isTarget);
                }

                yield return new WaitForSeconds(6f);
                _api.UI.hudDisplay.ShowDefaultGUISection();
            }
            else if (killer == _api.localPlayerEntity)
            {
                // The killer's sequence is the shortest: knife off at 1 s, body hidden 2.25 s
                // later, done after 0.75 s more.
                _api.UI.hudDisplay.ShowFlashIndicator();

                yield return new WaitForSeconds(1f);

                killerController.KillKnifeOff();
                yield return new WaitForSeconds(2.25f);
                victimController.KillHideOn();
                yield return new WaitForSeconds(0.75f);
            }
            else
            {
                yield return new WaitForSeconds(1f);

                killerController.KillKnifeOff();
                yield return new WaitForSeconds(3f);
                victimController.KillHideOn();
                yield return new WaitForSeconds(6f);
            }

            if (_api.localPlayerEntity != victimController.entity)
            {
                victimController.EnableCollision(_api.localPlayerEntity.GetComponent<Collider>());
            }

            //Tell stuff that the player is done processing the kill animation.
            KillingPlayerDone doneAnimEvent = KillingPlayerDone.Create(GlobalTargets.Everyone);
            doneAnimEvent.killed = victim;
            doneAnimEvent.killer = killer;
            doneAnimEvent.Send();
        }

        /// <summary>
        /// Looks up both names through playerInfoKey parsed as a ulong. A name stays empty when the
        /// entity is null, is not a player (a decoy), has a missing or unparseable key, or is not
        /// in the party. With no killer the line reads " killed Name".
        /// </summary>
        void DisplayKillMessage(BoltEntity killer, BoltEntity victim)
        {
            string killerName = string.Empty;
            if (killer != null && killer.StateIs<IPlayerState>())
            {
                string killerKey = killer.GetState<IPlayerState>().playerInfoKey;

                ulong killerId;
                if (killerKey != null && killerKey != string.Empty && ulong.TryParse(killerKey, out killerId))
                {
                    PartyMemberInfo killerInfo = _api.multiplayer.GetPartyMemberInfo(killerId);

                    if (killerInfo != null)
                    {
                        killerName = killerInfo.playerName;
                    }
                }
            }

            string victimName = string.Empty;
            if (victim != null && victim.StateIs<IPlayerState>())
            {
                string victimKey = victim.GetState<IPlayerState>().playerInfoKey;

                ulong victimId;
                if (victimKey != null && victimKey != string.Empty && ulong.TryParse(victimKey, out victimId))
                {
                    PartyMemberInfo victimInfo = _api.multiplayer.GetPartyMemberInfo(victimId);

                    if (victimInfo != null)
                    {
                        victimName = victimInfo.playerName;
                    }
                }
            }

            Debug.Log(killerName + " killed " + victimName);
            _api.UI.hudDisplay.ShowMPKillEvent(killerName, victimName);
        }
        #endregion

        public override void OnEvent(SendPrepDataEvent evnt)
        {
            // The list is created on the first preparation message.
            if (_api.multiplayer.playerPrepResults == null)
            {
                _api.multiplayer.playerPrepResults = new List<MultiplayerManager.PreparationResultsInfo>();
            }

            MultiplayerManager.PreparationResultsInfo newPrepInfo = new MultiplayerManager.PreparationResultsInfo();
            newPrepInfo.id = evnt.id;
            newPrepInfo.characterID = evnt.characterID;

            bool isFound = false;
            // Upsert keyed by player id: a matching entry is replaced, otherwise the new one is
            // appended. The loop does not stop at the first match, so every entry with that id is
            // replaced.
            for (int i = 0; i < _api.multiplayer.playerPrepResults.Count; i++)
            {
                if (_api.multiplayer.playerPrepResults[i].id == newPrepInfo.id)
                {
                    isFound = true;
                    _api.multiplayer.playerPrepResults[i] = newPrepInfo;
                }
            }

            if (!isFound)
            {
                _api.multiplayer.playerPrepResults.Add(newPrepInfo);
            }
        }

        public override void OnEvent(RecordingSpawnEvent evnt)
        {
            // The respawn timer and the next round start both use the same server time.
            _api.UI.hudControls.StartRecordingRespawnTimer(evnt.NextSpawn);
            _api.multiplayer.SetNextRoundStartTime(evnt.NextSpawn);
            // The spawn icon pops only when at least one recording spawned.
            if (evnt.SpawnAmount > 0)
            {
                _api.UI.hudDisplay.PopRecordingSpawnIcon();
            }

            // Stopping the old sequence first keeps its waits and countdown from overlapping the
            // new round's display.
            if (sequenceIEnu != null)
            {
                StopCoroutine(sequenceIEnu);
            }

            sequenceIEnu = RoundDisplaySequence();
            StartCoroutine(sequenceIEnu);

            _api.swarmManager.SwapRefresh();

            // The kill target section is not shown while the swarm is in null cam.
            if (!_api.swarmManager.isInNullCam)
            {
                _api.UI.hudDisplay.ShowKillTargetSection();
            }
        }

        /// <summary>
        /// Shows the new round, then waits until roundGracePeriodDuration seconds before
        /// nextRoundStartTime. With a start at 100, server time 40 and a 10 s grace period, the
        /// wait is 50 s. If the match timer has run out by then, it stops with no round-end UI.
        /// Otherwise it shows round end, hides the knife, and counts down once per second from
        /// floor(grace) − 1 to 1; a 10 s grace shows 9 down to 1.
        /// </summary>
        private IEnumerator RoundDisplaySequence()
        {
            curRound++;

            foreach (var player in _api.multiplayer.allPlayerEntities)
            {
                _api.localPlayerEntity.SendMessage("KillKnifeOn", SendMessageOptions.DontRequireReceiver);
            }

            _api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.Recording);
            if (curRound >= 1)
            {
                _api.UI.hudDisplay.ShowMPNewRound(curRound);
            }

            yield return new WaitForSeconds(_api.multiplayer.nextRoundStartTime - BoltNetwork.ServerTime - _api.multiplayer.roundGracePeriodDuration);
            yield return new WaitForFixedUpdate();

            // Match already over: nothing more to show, and the handle is cleared so no stale
            // coroutine is stopped later.
            if (_api.countDownTimer.TargetEndTime - BoltNetwork.ServerTime < 0f)
            {
                sequenceIEnu = null;
                yield break;
            }

            _api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.Recording);
            _api.UI.hudDisplay.ShowMPRoundEnd(curRound);
            _api.UI.hudDisplay.ShowMPHints("take10");
            _api.UI.hudDisplay.HideMPKnife();
            _api.swarmManager.SwapRefresh();

            for (var i = Mathf.FloorToInt(_api.multiplayer.roundGracePeriodDuration) - 1; i > 0; i--)
            {
                yield return new WaitForSeconds(1f);
                _api.UI.hudDisplay.ShowMPTakeRound(i);
            }
            // Cleared on normal completion so the next spawn does not stop a finished coroutine.
            sequenceIEnu = null;
        }
    }
}

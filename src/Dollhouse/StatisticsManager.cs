/*
 * Keeps the player's counters, experience and achievements in one StatsContainer and mirrors them
 * to Steam user stats. Game code feeds it through AddToStat, AddToExp, the end-of-level and
 * end-of-game checks and UnlockAchievement. AddToStat runs CheckAchievement for the stat it
 * touched, and these changes raise m_bStoreStats. Start waits for Steam and then registers the
 * callbacks. Update asks for the current stats until Steam accepts the request, and while
 * m_bStoreStats is set it pushes every stat and calls StoreStats. When Steam's values arrive,
 * stats are overwritten with Steam's numbers and achievements are merged so that an unlock on
 * either side is kept; the expFromSp switch picks which experience stat and level curve the
 * experience members use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Steamworks;

namespace Dollhouse
{
    public class StatisticsManager: MonoBehaviour
    {
        /// <summary>
        /// Set in Start from DollhouseAPI.Instance, so every member that goes through it needs
        /// Start to have run first.
        /// </summary>
        private DollhouseAPI _api;
        /// <summary>
        /// Single store for the integer stats, keyed by StatisticType, and the achievement flags,
        /// keyed by AchievementType; Save puts its Copy() into the save wrapper.
        /// </summary>
        private StatsContainer statsContainer = new StatsContainer();

        /// <summary>
        /// Set by SetExpSource. True reads StatisticType.exp with the single-player curve; false
        /// reads StatisticType.mpExp with the steeper multiplayer curve.
        /// </summary>
        private bool expFromSp = false;

        /// <summary>
        /// Achievements that OnUserStatsReceived skips when it reads and merges Steam's achievement
        /// flags.
        /// </summary>
        private List<AchievementType> unusedAchievements = new List<AchievementType>()
        {
            AchievementType.NONE,
            AchievementType.HEY_THATS_US,
            AchievementType.RECOLLECTED,
            AchievementType.STARTING_TO_REMEMBER,
            AchievementType.SOUND_OF_MUSIC,
            AchievementType.CIRCLE_UNBROKEN,
            AchievementType.EXPERT_EDITOR
        };




        /// <summary>
        /// Reads only the stat that expFromSp selects; the other mode's total stays stored but is
        /// not reflected here.
        /// </summary>
        public int exp { get { return expFromSp ? statsContainer.GetInt(StatisticType.exp) : statsContainer.GetInt(StatisticType.mpExp); } }

        public int curPlayerLevel { get { return LevelForExp(exp); } }

        /// <summary>
        /// Equip slots open every 8 levels from level 10 and stop at 6. Level 9 gives 7 / 8 = 0,
        /// level 10 gives 1, level 18 gives 2 and level 50 gives 48 / 8 = 6. Below level 2 the
        /// integer division truncates toward zero and the clamp holds the result at 0.
        /// </summary>
        public int curEquipSlotsUnlocked { get { return Mathf.Clamp((curPlayerLevel-2) / 8, 0, 6); } }

        /// <summary>
        /// Inverse of the slot formula. At level 10 one slot is open, so the next opens at 2 * 8 +
        /// 2 = 18; with all 6 open it returns 58, above the level cap of 50.
        /// </summary>
        public int nextEquipSlotUnlockLevel { get { return (curEquipSlotsUnlocked + 1) * 8 + 2; } }

        /// <summary>
        /// Width of the current level in experience. In single-player at level 10 this is
        /// ExpForLevel(11) - ExpForLevel(10) = 2926 - 2600 = 326.
        /// </summary>
        public int expForNextLevel { get { return ExpForLevel(curPlayerLevel+1) - ExpForLevel(curPlayerLevel); } }



        /// <summary>
        /// Total experience needed to reach a level, quadratic in the level: single-player uses 6L²
        /// + 200L (level 10 needs 2600) and multiplayer uses 86L² + 200L (level 10 needs 10600).
        /// Each clamp ceiling is exactly the value at level 50 (25000 and 225000), matching the cap
        /// in LevelForExp.
        /// </summary>
        public int ExpForLevel(int level)
        {

            return expFromSp ? Mathf.Clamp(6 * level * level + 200 * level, 0, 25000) : Mathf.Clamp(86 * level * level + 200 * level, 0, 225000);
        }


        /// <summary>
        /// Inverse of ExpForLevel from the quadratic formula, floored so that any total between two
        /// thresholds gives the lower level. Single-player 2600 xp: sqrt(24 * 2600 + 40000) = 320,
        /// and (320 - 200) / 12 = 10; 2925 xp gives about 10.99, floored to 10. Multiplayer 10600
        /// xp: sqrt(344 * 10600 + 40000) = 1920, and 1720 / 172 = 10. Results are clamped to 0..50.
        /// </summary>
        public int LevelForExp(int xp)
        {

            return  expFromSp ? Mathf.Clamp(Mathf.FloorToInt((1.0f / 12.0f) * (-200 + Mathf.Sqrt(24 * xp + 40000))), 0, 50)
                    : Mathf.Clamp(Mathf.FloorToInt((1.0f / 172.0f) * (-200 + Mathf.Sqrt(344 * xp + 40000))), 0, 50);
        }


        // 0 = cur level, 1 = exp sinse last, 2 = exp for level.
        public int[] GetEXPData(int xp)
        {
            // Single-player example with 2700 xp: level 10, 2700 - 2600 = 100 into the level, and
            // 326 needed to finish it, giving {10, 100, 326}.
            int level = LevelForExp(xp);
            int sinseLast = xp - ExpForLevel(level);
            int thisLevelMax = ExpForLevel(level + 1) - ExpForLevel(level);
            return new int[] { level, sinseLast, thisLevelMax };
        }

        public void SetExpSource( bool sp  )
        {
            // Changes which stat and curve every experience member reads from this call on;
            // neither total is converted into the other.
            expFromSp = sp;
        }

        /// <summary>
        /// Writes the single-player exp stat directly, so CheckAchievement does not run. It then
        /// gives the local player curPlayerLevel + 7 unlock tokens, where curPlayerLevel reads
        /// whichever stat expFromSp selects; in single-player mode, value 0 gives level 0 and 7
        /// tokens. m_bStoreStats then makes Update push the new value to Steam.
        /// </summary>
        public void ResetExp(int value = 0)
        {
            statsContainer.SetInt(StatisticType.exp, value);
            _api.localPlayer.unlockTokenCount = curPlayerLevel + 7;
            m_bStoreStats = true;
        }

        #region SteamStats

        /// <summary>
        /// Held in fields so the Steamworks.NET callback registrations made in Start stay alive;
        /// they route to the three handlers below.
        /// </summary>
        protected Callback<UserStatsReceived_t> m_UserStatsReceived;
        protected Callback<UserStatsStored_t> m_UserStatsStored;
        protected Callback<UserAchievementStored_t> m_UserAchievementStored;

        /// <summary>
        /// App ID of the running game, set in Start. Each handler compares it with the callback's
        /// game ID and ignores callbacks for other games.
        /// </summary>
        private CGameID m_GameID;

        /// <summary>
        /// Becomes true once SteamUserStats.RequestCurrentStats returns true, so Update keeps
        /// asking only until Steam accepts the request.
        /// </summary>
        private bool m_bRequestedStats;
        private bool m_bStatsValid;
        /// <summary>
        /// Flag raised by local changes and by the merge in OnUserStatsReceived; Update clears it
        /// only after StoreStats returns true.
        /// </summary>
        private bool m_bStoreStats;

        public void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if (!SteamManager.Initialized) { return; }

            if ((ulong)m_GameID == pCallback.m_nGameID)
            {
                if (pCallback.m_eResult == EResult.k_EResultOK)
                {
                    _api.debug.Log("Received stats and achievements from Steam\n");
                    foreach(AchievementType achievement in System.Enum.GetValues(typeof(AchievementType)))
                    {
                        // Listed achievements are neither read nor merged, so their local flags
                        // stay as UnlockAchievement left them.
                        if (unusedAchievements.Contains(achievement) ) { continue; }
                        bool hasAchieved;
                        if (SteamUserStats.GetAchievement(achievement.ToString(), out hasAchieved))
                        {
                            // Merge rule: an achievement Steam reports as earned is copied in, and
                            // one the container lacks stays unearned. Only when the container
                            // holds it and Steam does not (for example, one unlocked while Steam
                            // was not initialized) is it sent to Steam and a store scheduled.
                            if (hasAchieved || !statsContainer.GetBool(achievement))
                            {
                                statsContainer.SetBool(achievement, hasAchieved);
                            }
                            else
                            {
                                SteamUserStats.SetAchievement(achievement.ToString());
                                m_bStoreStats = true;
                            }
                        }
                        else
                        {
                            // A failed lookup only logs; the local flag is left as it was.
                            Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement "
                                            + achievement.ToString() + "\nIs it registered in the Steam Partner site?");
                        }
                    }
                    // Stats are not merged. Each stat Steam returns replaces the local count, and
                    // a stat whose GetStat call fails keeps its local value.
                    foreach(StatisticType stat in System.Enum.GetValues(typeof(StatisticType)))
                    {
                        int value = -1;
                        if (SteamUserStats.GetStat(stat.ToString(), out value))
                        {
                            
                            statsContainer.SetInt(stat, value);
                        }
                    }
                }
                else
                {
                    _api.debug.Log("RequestStats - failed, " + pCallback.m_eResult);
                }
            }
        }

        public void OnUserStatsStored(UserStatsStored_t pCallback)
        {
            if ((ulong)m_GameID == pCallback.m_nGameID)
            {
                if (pCallback.m_eResult == EResult.k_EResultOK)
                {
                    _api.debug.Log("StoreStats - success");
                }
                else if (pCallback.m_eResult == EResult.k_EResultInvalidParam)
                {

                    _api.debug.Log("StoreStats - some failed to validate");
                    // Steam rejected some stored values and reverted them, so replaying a
                    // successful received callback re-reads Steam's values and brings the
                    // container back in line with what Steam kept.
                    UserStatsReceived_t callback = new UserStatsReceived_t();
                    callback.m_eResult = EResult.k_EResultOK;
                    callback.m_nGameID = (ulong)m_GameID;
                    OnUserStatsReceived(callback);
                }
                else
                {
                    _api.debug.Log("StoreStats - failed, " + pCallback.m_eResult);
                }
            }
        }

        public void OnAchievementStored(UserAchievementStored_t pCallback)
        {
            if ((ulong)m_GameID == pCallback.m_nGameID)
            {
                // A max progress of 0 marks a full unlock; otherwise the callback reports progress
                // toward a progress-tracked achievement.
                if (0 == pCallback.m_nMaxProgress)
                {
                    _api.debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
                }
                else
                {
                    _api.debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
                }
            }
        }

        IEnumerator Start()
        {
            // Runs as a coroutine. It registers this manager with the API at once, then polls once
            // per frame until Steam is initialized before it creates the callbacks.
            _api = DollhouseAPI.Instance;
            _api.statsManager = this;

            while (!SteamManager.Initialized)
            {
                yield return new WaitForEndOfFrame();
            }

            // Set before the callbacks are registered, because the handlers compare incoming game
            // IDs with it.
            m_GameID = new CGameID(SteamUtils.GetAppID());

            // cache the callbacks
            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

            yield break;
        }

        void Update()
        {
            // Without Steam nothing is requested or stored; m_bStoreStats stays raised, so pending
            // changes go out once Steam is available.
            if (!SteamManager.Initialized)
                return;

            if (!m_bRequestedStats)
            {
                // Is Steam Loaded? if no, can't get stats, done
                if (!SteamManager.Initialized)
                {
                    m_bRequestedStats = true;
                    return;
                }

                // If yes, request our stats
                bool bSuccess = SteamUserStats.RequestCurrentStats();

                // This function should only return false if we weren't logged in, and we already checked that.
                // But handle it being false again anyway, just ask again later.
                m_bRequestedStats = bSuccess;
            }

            if (m_bStoreStats)
            {
                // Every stat is sent, not only the changed ones. Achievements were already queued
                // by the SetAchievement calls, and StoreStats commits both.
                foreach(StatisticType stat in System.Enum.GetValues(typeof(StatisticType)))
                {
                    SteamUserStats.SetStat(stat.ToString(), statsContainer.GetInt(stat));
                }

                bool bSuccess = SteamUserStats.StoreStats();
                // If this failed, we never sent anything to the server, try
                // again later.
                m_bStoreStats = !bSuccess;
            }
        }

        #endregion steamstat

        #region Stats

        public int GetStat(StatisticType stat) { return statsContainer.GetInt(stat); }
        
        /// <summary>
        /// Central path for changing a counter. It adds value (default 1, may be negative), runs
        /// the threshold checks for that stat and schedules a Steam store.
        /// </summary>
        public void AddToStat(StatisticType stat, int value = 1)
        {
            statsContainer.AddInt(stat, value);
            CheckAchievement(stat);
            m_bStoreStats = true;
        }

        public void AddToExp(int value)
        {
            // Nothing happens at the level cap of 50, so experience stops accumulating there.
            if(value == 0 || curPlayerLevel == 50 ) { return; }

            if(value < 0)
            {
                // A loss can only take the player back to the start of the current level, never
                // down a level. Single-player at 2700 xp, where level 10 starts at 2600: a loss of
                // 300 becomes -100 and ends at 2600.
                int curPlayerExp = exp - ExpForLevel(curPlayerLevel);
                if(Mathf.Abs(value) > curPlayerExp)
                {
                    value = -curPlayerExp;
                }
            }

            // Level-up effects run when the total after the change reaches the next threshold.
            // maxLvlReached is written directly, not through AddToStat, as the level before the
            // gain plus one, so a gain that crosses several thresholds still records one level
            // above the old one. AddToStat below then sets the store flag.
            if (ExpForLevel(curPlayerLevel + 1) <= exp + value)
            {
                if(_api.gameState == GameState.InGame)
                {
                    _api.UI.hudDisplay.ShowLevelUp();
                    if(_api.mapgen.isTutorial)
                    {
                        _api.tutorialManager.PlayTutorialSequence("levelUp");
                    }
                }
                if(GetStat(StatisticType.maxLvlReached) < curPlayerLevel+1)
                {
                    statsContainer.SetInt(StatisticType.maxLvlReached,curPlayerLevel+1);

                    if(_api.upgradeData.CollectedDoodles().Count == _api.upgradeData.playerDoodles.Count)
                    {
                    }
                }
            }

            if (expFromSp)
            {
                // Goes through AddToStat so CheckAchievement runs. Only StatisticType.exp has a
                // case there (WHEEL_OF_FATE at level 50), so multiplayer experience unlocks
                // nothing.
                AddToStat(StatisticType.exp, value);
            }
            else
            {
                AddToStat(StatisticType.mpExp, value);
            }
            

            if (_api.gameState == GameState.InGame) {
                // The HUD shows the amount after the loss clamp above, which may differ from what
                // was requested.
                _api.UI.hudDisplay.ShowExpMessage(value);
            }
        }

        

        public void Save()
        {
            _api.saveWrapper.stats = statsContainer.Copy();
        }


        #endregion

        #region Achievements

        public bool HasAchievement(AchievementType ach)
        {
            // Reads only the local flag; Steam's state reaches it through OnUserStatsReceived.
            return statsContainer.GetBool(ach);
        }

        //These are live checks and put effectively all achievement checking in one place
        public void CheckAchievement(StatisticType stat)
        {
            // Only the stat that just changed is tested, so a threshold already passed unlocks on
            // that stat's next change, or never if the stat stops changing. Most tests use >=, but
            // archivedMemories needs more than 50, that is 51.
            switch(stat)
            {
                case StatisticType.exp:
                    if(curPlayerLevel == 50)
                    {
                        UnlockAchievement(AchievementType.WHEEL_OF_FATE);
                    }
                break;
                case StatisticType.recsCollected:
                    if(statsContainer.GetInt(StatisticType.recsCollected) >= 500)
                    {
                        UnlockAchievement(AchievementType.EXPERT_ARCHIVIST);
                    }                
                break;
                case StatisticType.archivedMemories: 
                    if(statsContainer.GetInt(StatisticType.archivedMemories) > 50) {
                        UnlockAchievement(AchievementType.SHATTERED_MEMORIES);
                    }
                break;
                case StatisticType.keysCollected: 
                    if(statsContainer.GetInt(StatisticType.keysCollected) >= 500)
                    {
                        UnlockAchievement(AchievementType.KEY_COLLECTOR);
                    }
                break;
                case StatisticType.chalksCollected:
                    if(statsContainer.GetInt(StatisticType.chalksCollected) >= 500)
                    {
                        UnlockAchievement(AchievementType.CHALK_COLLECTOR);
                    }
                break;
                case StatisticType.bottlesCollected: 
                    if(statsContainer.GetInt(StatisticType.bottlesCollected) >= 500)
                    {
                        UnlockAchievement(AchievementType.BOTTLE_COLLECTOR);
                    }
                break;
                case StatisticType.chargesCollected: 
                    if(statsContainer.GetInt(StatisticType.chargesCollected) >= 500)
                    {
                        UnlockAchievement(AchievementType.CHARGE);
                    }
                break;
                case StatisticType.doodlesPlanted: 
                    if(statsContainer.GetInt(StatisticType.doodlesPlanted) >= 1000 )
                    {
                        UnlockAchievement(AchievementType.MASTERS_OF_ILLUSTRATION);
                    }
                break;
                case StatisticType.killCount:
                    // Because of the else, a count that reaches 500 in one call unlocks only
                    // BACKSTAB; a count that grows by 1 passes 1 first and gets HERE_IT_IS then.
                    if( statsContainer.GetInt(StatisticType.killCount) >= 500)
                    {
                        UnlockAchievement(AchievementType.BACKSTAB);
                    }
                    else if( statsContainer.GetInt(StatisticType.killCount) >= 1) 
                    {
                        UnlockAchievement(AchievementType.HERE_IT_IS);
                    }
                break;
                case StatisticType.recollPlayCount:
                    // Same pattern as killCount: a count that jumps straight past 250 skips
                    // STARTING_TO_REMEMBER.
                    if( statsContainer.GetInt(StatisticType.recollPlayCount) >= 250) 
                    {
                        UnlockAchievement(AchievementType.RECOLLECTED);
                    }
                    else if( statsContainer.GetInt(StatisticType.recollPlayCount) >= 1) 
                    {
                        UnlockAchievement(AchievementType.STARTING_TO_REMEMBER);
                    }
                break;
                case StatisticType.mannequinsDestroyed: 
                    if(statsContainer.GetInt(StatisticType.mannequinsDestroyed) >= 1000)
                    {
                        UnlockAchievement(AchievementType.FATAL_FRAME);
                    }
                break;
                case StatisticType.versusAlicePlayed:
                case StatisticType.versusDahliaPlayed:
                case StatisticType.versusEvelynPlayed:
                case StatisticType.versusFaithPlayed:
                case StatisticType.versusGrayPlayed:
                case StatisticType.versusIvyPlayed:
                case StatisticType.versusKatherinePlayed:
                case StatisticType.versusKingPlayed:
                case StatisticType.versusManniPlayed:
                case StatisticType.versusMariePlayed:
                case StatisticType.versusReveraPlayed:
                case StatisticType.versusRosePlayed:
                case StatisticType.versusStephanPlayed:
                case StatisticType.versusVesperPlayed:
                    // Any play-count change rechecks all 14 characters; the unlock needs each one
                    // played at least once.
                    if(versusCharacters.All(t => statsContainer.GetInt(t) >= 1))
                    {
                        UnlockAchievement(AchievementType.ALL_STAR_CAST);
                    }
                break;
                case StatisticType.versusAliceWon:
                case StatisticType.versusDahliaWon:
                case StatisticType.versusEvelynWon:
                case StatisticType.versusFaithWon:
                case StatisticType.versusGrayWon:
                case StatisticType.versusIvyWon:
                case StatisticType.versusKatherineWon:
                case StatisticType.versusKingWon:
                case StatisticType.versusManniWon:
                case StatisticType.versusMarieWon:
                case StatisticType.versusReveraWon:
                case StatisticType.versusRoseWon:
                case StatisticType.versusStephanWon:
                case StatisticType.versusVesperWon:
                    // versusCharacters holds the Played stats, so both tests here read play
                    // counts, not win counts, and they run only when a Won stat changes.
                    // WALK_OF_FAME needs every character at 25 plays; ROLE_MODEL needs any one at
                    // 100.
                    if(versusCharacters.All(t => statsContainer.GetInt(t) >= 25))
                    {
                        UnlockAchievement(AchievementType.WALK_OF_FAME);
                    }

                    if( versusCharacters.Exists(t => statsContainer.GetInt(t) >= 100))
                    {
                        UnlockAchievement(AchievementType.ROLE_MODEL);
                    }

                break;
            }
            
        }

        /// <summary>
        /// The 14 per-character play-count stats read by the versus checks in CheckAchievement.
        /// </summary>
        List<StatisticType> versusCharacters = new List<StatisticType>()
        {
            StatisticType.versusAlicePlayed,
            StatisticType.versusDahliaPlayed,
            StatisticType.versusEvelynPlayed,
            StatisticType.versusFaithPlayed,
            StatisticType.versusGrayPlayed,
            StatisticType.versusIvyPlayed,
            StatisticType.versusKatherinePlayed,
            StatisticType.versusKingPlayed,
            StatisticType.versusManniPlayed,
            StatisticType.versusMariePlayed,
            StatisticType.versusReveraPlayed,
            StatisticType.versusRosePlayed,
            StatisticType.versusStephanPlayed ,
            StatisticType.versusVesperPlayed
        };

        public void EndLevelChecks(bool won)
        {
            // Single-player: finishing while progressData.curLevel is 1 grants ON_THE_CASE, and
            // finishing the final level grants one of two endings depending on burnedEndMovie.
            // Multiplayer: every finished level grants HOW_IT_BEGAN, plus JOIN_THE_PARTY when the
            // entity count equals MaxPlayersAccepted.
            if(_api.gameManager.IsSinglePlayer)
            {
                if(_api.progressData.curLevel == 1) {
                    UnlockAchievement(AchievementType.ON_THE_CASE);
                }

                if(_api.mapgen.isFinalLevel)
                {
                    if(_api.progressData.burnedEndMovie)
                    {
                        UnlockAchievement(AchievementType.BROKEN_FAMILY);
                    }
                    else
                    {
                        UnlockAchievement(AchievementType.HOME_SWEET_HOME);
                    }
                }
            }
            else
            {
                UnlockAchievement(AchievementType.HOW_IT_BEGAN);
                if(_api.multiplayer.allPlayerEntities.Count( ) == _api.multiplayer.MaxPlayersAccepted ) {
                    UnlockAchievement(AchievementType.JOIN_THE_PARTY);
                }
            }
        }

        public void EndGameChecks()
        {
            if(_api.progressData.countDownTimer <= 0.0f) {
            }
            

            List<LevelSettings> allLevels = _api.levelSettings;
            List<LevelProgresData> completedlevels = _api.progressData.completedLevels;


            // Every end-game achievement requires the completed-level count to equal the
            // configured level count; otherwise the method does nothing further.
            if(completedlevels.Count == allLevels.Count){
                UnlockAchievement(AchievementType.ONCE_UPON_A_TIME);

                // no deaths
                if(_api.progressData.numKilled == 0 ) {
                    UnlockAchievement(AchievementType.INVISIBLE_WOMAN);
                }
                // complete movie
                bool allClips =true;
                // A clip number of -1 marks a missing clip, and one is enough to deny REMEMBER_ME;
                // an empty clip list counts as complete.
                foreach (int clip in _api.progressData.currentMovieSave.clipNumbers)
                {
                    if(clip == -1) { 
                        allClips = false;
                        break;
                    }
                }
                if(allClips) {
                    UnlockAchievement(AchievementType.REMEMBER_ME);
                }

                // game complete achievements

                KillableCharType vanq = _api.progressData.vanquishedCharacters[_api.progressData.vanquishedCharacters.Count-1];

            
                int totalRecs = 0;
                foreach (LevelSettings level in allLevels)
                {
                   totalRecs += level.mapgenSettings.recordingsControl.total;
                }
                
                int allCollectedRecs = 0;
                foreach (LevelProgresData level in completedlevels)
                {
                   allCollectedRecs += level.recordingsCollected.Count;
                }


                // Only the last entry of vanquishedCharacters counts, so each completion grants at
                // most one character achievement, and the list must not be empty because index
                // Count - 1 would throw. Characters without a case grant nothing.
                switch (vanq)
                {
                    case KillableCharType.Alice:
                        UnlockAchievement(AchievementType.ALICE_IN_WONDERLAND);

                    break;
                    case KillableCharType.Dahlia:
                        UnlockAchievement(AchievementType.BLACK_DAHLIA);
                    break;
                    case KillableCharType.Evelyn:
                        UnlockAchievement(AchievementType.EVELYNS_SECRET);
                    break;
                    case KillableCharType.Ivy:
                        UnlockAchievement(AchievementType.POISON_IVY);
                    break;
                    case KillableCharType.Katherine:
                        UnlockAchievement(AchievementType.HELLO_KATHERINE);
                    break;
                    case KillableCharType.Vesper:
                        UnlockAchievement(AchievementType.LIFE_IS_STRANGE);
                    break;
                }

                // Hollywood
                bool hasFame = true;
                bool hasBlacklisted = true;
                // Checks even indices below 14, which are 0, 2 and so on up to 12: seven entries.
                // A checked level with no recordings denies both achievements. HOLLYWOOD_LEGEND
                // needs no blacklisted recording in any checked level; HOLLYWOOD_BLACKOUT needs
                // every recording in them blacklisted.
                for (int i = 0; i < completedlevels.Count; i++)
                {
                    if( i%2 == 1) { continue; } // Only check levels
                    if( i >= 14) { continue; } // Ignore last level

                    LevelProgresData level = completedlevels[i];
                    if( level.recordingsCollected.Count == 0) {
                        hasFame = false;
                        hasBlacklisted = false;
                        break;
                    }
                    if(level.recordingsCollected.Any(r => r.state == RecordingProcessedState.Blacklisted) ) { 
                        hasFame = false;
                    }
                    if(level.recordingsCollected.Any(r => r.state != RecordingProcessedState.Blacklisted) ) { 
                        hasBlacklisted = false;
                    }
                    // Both outcomes are settled once both flags are false, so the loop stops
                    // early.
                    if(!hasFame && !hasBlacklisted) {
                        break;
                    }

                }
                if (hasFame) {
                    UnlockAchievement(AchievementType.HOLLYWOOD_LEGEND);
                }
                if (hasBlacklisted) {
                    UnlockAchievement(AchievementType.HOLLYWOOD_BLACKOUT);
                }

                // tiara
                bool hasTiara = completedlevels.All(lvl => lvl.ratings != null &&
                 lvl.ratings.All(r => r == 2) );
                
                // Every completed level needs a ratings list whose entries all equal 2. A null
                // list fails; an empty list passes.
                if(hasTiara) {
                    UnlockAchievement(AchievementType.CRITICS_CHOICE);
                }

                // Everyone
                if(HasAchievement( AchievementType.ALICE_IN_WONDERLAND) 
                && HasAchievement( AchievementType.BLACK_DAHLIA)
                && HasAchievement( AchievementType.EVELYNS_SECRET)
                && HasAchievement( AchievementType.POISON_IVY)
                && HasAchievement( AchievementType.HELLO_KATHERINE)
                && HasAchievement( AchievementType.LIFE_IS_STRANGE)) {
                    // Checked after the switch so the run that earns the sixth character
                    // achievement also unlocks this one. The six are gathered across separate
                    // completions, since each run grants at most one.
                    UnlockAchievement(AchievementType.DOLLHOUSE);
                }
            }
            
        }




        public void UnlockAchievement(AchievementType ach)
        {
            // Already-held achievements return here, which also stops the recursion below.
            if(HasAchievement(ach)) { return; }
            

            // The local flag is set before the count test so AchievedCount includes it.
            statsContainer.SetBool(ach, true);

            // "I Want It All"
            if(ach != AchievementType.NONE && statsContainer.AchievedCount == 45) {
                // Fires when the count is exactly 45 after this set. A repeated call for
                // I_WANT_IT_ALL returns at the HasAchievement check, so the recursion stops.
                UnlockAchievement(AchievementType.I_WANT_IT_ALL);   
            }

            // Without Steam the unlock stays local. The merge in OnUserStatsReceived later sends
            // it, because the container holds it and Steam does not.
            if (SteamManager.Initialized)
                {
                SteamUserStats.SetAchievement(ach.ToString());
            }

            m_bStoreStats = true;

        }

        #endregion achievements

    }
}

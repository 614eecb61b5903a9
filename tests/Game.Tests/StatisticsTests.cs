using System;
using System.Collections.Generic;
using Dollhouse;
using Steamworks;
using UnityEngine;
using Xunit;

public class StatisticsTests
{
    [Fact]
    public void ExpMovesThePlayerLevelAndTheEquipSlots()
    {
        DollhouseAPI api = Booted.MainMenu();
        StatisticsManager stats = api.statsManager;
        // Single player counts EXP on its own curve, apart from the multiplayer total.
        api.gameManager.BoltStartSinglePlayer();

        // Exactly the EXP of level 1 is a level-up, and the record of the highest level follows it.
        stats.AddToExp(stats.ExpForLevel(1));
        Assert.Equal(1, stats.curPlayerLevel);
        Assert.Equal(1, stats.GetStat(StatisticType.maxLvlReached));
        Assert.Equal(0, stats.curEquipSlotsUnlocked);

        stats.AddToExp(stats.ExpForLevel(10) + 5 - stats.exp);
        Assert.Equal(10, stats.curPlayerLevel);
        Assert.Equal(1, stats.curEquipSlotsUnlocked);
        Assert.Equal(18, stats.nextEquipSlotUnlockLevel);
        Assert.Equal(new[] { 10, 5, stats.ExpForLevel(11) - stats.ExpForLevel(10) }, stats.GetEXPData(stats.exp));
        Assert.Equal(0, stats.GetStat(StatisticType.mpExp));

        // A loss takes back at most what was gained inside the level.
        stats.AddToExp(-1000);
        Assert.Equal(stats.ExpForLevel(10), stats.exp);
        Assert.Equal(10, stats.curPlayerLevel);

        // Level 50 is the top: all six slots, its achievement, and no more EXP counted.
        stats.AddToExp(stats.ExpForLevel(50) - stats.exp);
        Assert.Equal(50, stats.curPlayerLevel);
        Assert.Equal(6, stats.curEquipSlotsUnlocked);
        Assert.True(stats.HasAchievement(AchievementType.WHEEL_OF_FATE));
        int top = stats.exp;
        stats.AddToExp(500);
        Assert.Equal(top, stats.exp);
    }

    [Fact]
    public void AStatCrossingItsThresholdUnlocksTheAchievementOnce()
    {
        DollhouseAPI api = Booted.MainMenu();
        StatisticsManager stats = api.statsManager;
        int hereItIsStored = 0;
        Callback<UserAchievementStored_t> stored = Callback<UserAchievementStored_t>.Create(c =>
        {
            if (c.m_rgchAchievementName == "HERE_IT_IS") hereItIsStored++;
        });

        stats.AddToStat(StatisticType.killCount);
        EngineLoop.Run(3);
        stats.AddToStat(StatisticType.killCount, 498);
        EngineLoop.Run(3);

        Assert.True(stats.HasAchievement(AchievementType.HERE_IT_IS));
        Assert.True(SteamUserStats.GetAchievement("HERE_IT_IS", out bool achieved) && achieved);
        Assert.Equal(1, hereItIsStored);
        Assert.False(stats.HasAchievement(AchievementType.BACKSTAB));
        Assert.True(SteamUserStats.GetStat("killCount", out int kills));
        Assert.Equal(499, kills);

        stats.AddToStat(StatisticType.killCount);
        EngineLoop.Run(3);
        Assert.True(stats.HasAchievement(AchievementType.BACKSTAB));
        Assert.True(SteamUserStats.GetAchievement("BACKSTAB", out achieved) && achieved);
        Assert.Equal(1, hereItIsStored);
        GC.KeepAlive(stored);
    }

    [Fact]
    public void StatsExpLevelAndAchievementsComeBackAfterAQuit()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        StatisticsManager stats = api.statsManager;
        stats.AddToStat(StatisticType.keysCollected, 7);
        stats.AddToStat(StatisticType.killCount);
        // In the menu EXP counts as multiplayer EXP; the player level rides on it.
        stats.AddToExp(stats.ExpForLevel(3));
        stats.Save();
        ProgressDataManager.SavePlayerProgressData(api.saveWrapper);
        EngineLoop.Run(2);
        api.UI.mainMenu.ContinueDelegateDictionary("QUIT");
        api.UI.mainMenu.ContinueConfirmed();
        Assert.True(EngineLoop.HasQuit);

        // Steam gives them back at the next boot; the save file carries its own copy.
        stats = Booted.MainMenu(folder).statsManager;
        Assert.Equal(7, stats.GetStat(StatisticType.keysCollected));
        Assert.Equal(stats.ExpForLevel(3), stats.GetStat(StatisticType.mpExp));
        Assert.Equal(3, stats.curPlayerLevel);
        Assert.True(stats.HasAchievement(AchievementType.HERE_IT_IS));
        Assert.Equal(7, DollhouseAPI.Instance.saveWrapper.stats.GetInt(StatisticType.keysCollected));
    }

    [Fact]
    public void AnOldMovieOnTheSaveGrantsTheAchievementOfItsLastKill()
    {
        // Each block of five clips is a chapter; the least-seen character among those not seen
        // later is the one killed in it. Kill order: Alice, Dahlia, Evelyn, Ivy, Katherine, Vesper.
        MovieSaveData movie = new MovieSaveData();
        movie.time = new DateTime(2019, 8, 1, 0, 0, 0, DateTimeKind.Utc);
        KillableCharType[][] blocks =
        {
            new[] { KillableCharType.Dahlia, KillableCharType.Evelyn, KillableCharType.Ivy, KillableCharType.Katherine, KillableCharType.Vesper },
            new[] { KillableCharType.Evelyn, KillableCharType.Ivy, KillableCharType.Katherine, KillableCharType.Vesper, KillableCharType.Rose },
            new[] { KillableCharType.Ivy, KillableCharType.Katherine, KillableCharType.Vesper, KillableCharType.Rose },
            new[] { KillableCharType.Katherine, KillableCharType.Vesper, KillableCharType.Rose },
            new[] { KillableCharType.Vesper, KillableCharType.Rose },
            new[] { KillableCharType.Rose },
        };
        for (int b = 0; b < blocks.Length; b++)
        {
            for (int c = 0; c < blocks[b].Length; c++)
            {
                movie.killableTypes[b * 5 + c] = blocks[b][c];
                movie.clipNumbers[b * 5 + c] = 1 + c;
            }
        }
        string folder = Booted.NewSaveFolder();
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
        SaveWrapper save = new SaveWrapper();
        save.movies.Add(movie);
        ProgressDataManager.SavePlayerProgressData(save);

        DollhouseAPI api = Booted.MainMenu(folder);

        Assert.Equal(new[] { KillableCharType.Alice, KillableCharType.Dahlia, KillableCharType.Evelyn, KillableCharType.Ivy, KillableCharType.Katherine, KillableCharType.Vesper },
            api.charactersData.CalculateKillOrder(movie));
        Assert.True(api.statsManager.HasAchievement(AchievementType.LIFE_IS_STRANGE));
        Assert.True(SteamUserStats.GetAchievement("LIFE_IS_STRANGE", out bool achieved) && achieved);
        Assert.False(api.statsManager.HasAchievement(AchievementType.BLACK_DAHLIA));
        Assert.True(api.saveWrapper.hasAppliedEndGameAchievementFix);
    }

    [Fact]
    public void TheEndOfALevelAndOfTheGameUnlockTheirAchievements()
    {
        DollhouseAPI api = Booted.MainMenu();
        StatisticsManager stats = api.statsManager;
        // A multiplayer level ends (the menu is not single player).
        stats.EndLevelChecks(true);
        Assert.True(stats.HasAchievement(AchievementType.HOW_IT_BEGAN));

        api.gameManager.BoltStartSinglePlayer();
        PlayerProgress progress = api.progressData;
        progress.curLevel = 1;
        stats.EndLevelChecks(true);
        Assert.True(stats.HasAchievement(AchievementType.ON_THE_CASE));

        // Every level done with top reviews and no death, purified recordings, a full movie, Katherine the last kill.
        foreach (LevelSettings unused in api.levelSettings)
        {
            LevelProgresData level = new LevelProgresData(KillableCharType.Rose) { ratings = new List<int> { 2, 2, 2, 2 } };
            level.recordingsCollected.Add(new Recording { type = KillableCharType.Alice, state = RecordingProcessedState.Purified });
            progress.completedLevels.Add(level);
        }
        progress.vanquishedCharacters.Add(KillableCharType.Katherine);
        progress.currentMovieSave = new MovieSaveData();
        for (int i = 0; i < progress.currentMovieSave.clipNumbers.Length; i++)
        {
            progress.currentMovieSave.clipNumbers[i] = 1;
        }
        stats.EndGameChecks();

        foreach (AchievementType a in new[] { AchievementType.ONCE_UPON_A_TIME, AchievementType.INVISIBLE_WOMAN, AchievementType.REMEMBER_ME,
            AchievementType.HELLO_KATHERINE, AchievementType.HOLLYWOOD_LEGEND, AchievementType.CRITICS_CHOICE })
        {
            Assert.True(stats.HasAchievement(a), a.ToString());
        }
        Assert.False(stats.HasAchievement(AchievementType.HOLLYWOOD_BLACKOUT));
        Assert.False(stats.HasAchievement(AchievementType.DOLLHOUSE));
    }

    [Fact]
    public void TheReviewRatesTheLevelAndEvidenceExpGivesItsUnlockState()
    {
        DollhouseAPI api = Booted.MainMenu();
        ReviewController review = api.reviewer;
        // Multiplayer has no timer: no rating.
        Assert.Null(review.GetResults(0));

        api.gameManager.BoltStartSinglePlayer();
        api.progressData.countDownTimer = api.countDownTimer.COUNTDOWNMAX - 250f;
        for (int i = 0; i < 4; i++)
        {
            api.levelProgress.collectedClues.Add(new CollectedClue("clue", KillableCharType.Alice, i));
        }

        ReviewOutputGroup recordings = review.GetResults(0);
        ReviewOutputGroup time = review.GetResults(1);
        ReviewOutputGroup memories = review.GetResults(2);
        Assert.Equal(("THE COLLECTOR", 2, 3, 150), (recordings.publisher, recordings.tierLevel, recordings.tokenCount, recordings.exp));
        Assert.Equal(api.local.GetStringValue("review_collector_0_star3"), recordings.quote);
        // 250 seconds is within 600 and 300 but not 120; 4 clues reach 1 and 3 but not 5.
        Assert.Equal(("L.A. EXPRESS", 1, 2, 100), (time.publisher, time.tierLevel, time.tokenCount, time.exp));
        Assert.Equal(api.local.GetStringValue("review_laexpress_0_star2"), time.quote);
        Assert.Equal(("DAILY INSIDER", 1, 2, 100), (memories.publisher, memories.tierLevel, memories.tokenCount, memories.exp));
        // Detections are not counted: one more than the loosest tier, so no detection tier is met.
        Assert.Null(review.GetResults(3));

        // Evidence steps { 0, 2, 2, 2 }: {level, steps, EXP into the level, EXP of the next step}.
        Assert.Equal(new[] { 1, 4, 0, 2 }, api.gameManager.GetEvidenceUnlockState(0));
        Assert.Equal(new[] { 2, 4, 1, 2 }, api.gameManager.GetEvidenceUnlockState(3));
        Assert.Equal(new[] { 4, 4, 0, -1 }, api.gameManager.GetEvidenceUnlockState(6));
    }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the first scene through Launcher.Boot() with the save folder in a new empty directory
/// (or a given one, to boot again on the same save) and runs it until the main menu is up.
/// </summary>
public static class Booted
{
    public static string NewSaveFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static DollhouseAPI MainMenu(string saveFolder = null)
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", saveFolder ?? NewSaveFolder());
        DollhouseAPI api = Launcher.Boot();
        Assert.True(Launcher.RunUntilMainMenu(api), "the main menu did not come up");
        return api;
    }

    /// <summary>Runs frames until the condition holds; fails after maxFrames.</summary>
    public static void RunUntil(Func<bool> condition, string what, int maxFrames = 600)
    {
        Assert.True(EngineLoop.RunUntil(condition, maxFrames), what);
    }
}

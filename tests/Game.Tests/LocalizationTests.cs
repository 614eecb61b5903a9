using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void TextsAreReadInTheDefaultLanguageAndInTheOneChosen()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        LocalizationAPI local = api.local;

        Assert.Equal("Name of picture", local.GetStringValue("nameofpicturemenutab"));
        Assert.Equal(new[] { "English", "Français" }, local.GetLanguages());
        // The subtitle is looked up by the clip name as written; its localID is the lowercase key
        // the translation table holds.
        Assert.Equal("thisisarecording", Assert.Single(api.subtitles.GetSubtitleEntries("ThisisaRecording")).localID);

        local.SetCurrentLanguage("Français");

        // The preference keeps the language code, not the display name passed in.
        Assert.Equal("fr", PlayerPrefs.GetString("Language"));
        Assert.Equal(new[] { "Nom du film", "Ceci est un enregistrement." },
            local.GetStringValues(new[] { "nameofpicturemenutab", "thisisarecording" }));

        // The choice is kept: the next start reads French.
        Application.Quit();
        EngineLoop.Step();
        local = Booted.MainMenu(folder).local;
        Assert.Equal("Français", local.GetCurrentLanguage());
        Assert.Equal("Nom du film", local.GetStringValue("nameofpicturemenutab"));
    }

    [Fact]
    public void AStartInFrenchReadsAnEntryForEveryIdThatEnglishHas()
    {
        // Read from a default start, before the French preference is written below.
        string[] english = Ids(Booted.MainMenu().local);
        string folder = Booted.NewSaveFolder();
        // The folder is set before the preferences are written and saved, so the start below reads
        // "fr".
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
        PlayerPrefs.SetString("Language", "fr");
        PlayerPrefs.Save();

        Assert.Equal(english, Ids(Booted.MainMenu(folder).local));
    }

    private static string[] Ids(LocalizationAPI local)
    {
        // Sorted so the comparison does not depend on the dictionary's order.
        return ((Dictionary<string, LanguageEntryInfo>)SceneObjects.Get(local, "translationTable")).Keys.OrderBy(id => id).ToArray();
    }

    [Fact]
    public void AnUnknownLanguageFallsBackToTheDefault()
    {
        string folder = Booted.NewSaveFolder();
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
        PlayerPrefs.SetString("Language", "xx");
        PlayerPrefs.Save();

        LocalizationAPI local = Booted.MainMenu(folder).local;

        // The unknown code is not kept: the start rewrites it to the default.
        Assert.Equal("en", PlayerPrefs.GetString("Language"));
        Assert.Equal("Name of picture", local.GetStringValue("nameofpicturemenutab"));

        local.SetCurrentLanguage("Français");
        // An unknown name drops back to English even right after French was chosen.
        local.SetCurrentLanguage("Klingon");
        Assert.Equal("en", PlayerPrefs.GetString("Language"));
        Assert.Equal("Name of picture", local.GetStringValue("nameofpicturemenutab"));
    }

    [Fact]
    public void TheRecordingShowsItsSubtitleForItsWindowThenHidesIt()
    {
        SubtitleController subtitles = Booted.MainMenu().subtitles;
        CanvasGroup section = (CanvasGroup)SceneObjects.Get(subtitles, "subtitleSection");
        Text line = (Text)SceneObjects.Get(subtitles, "subtitleText");

        // As the loading screen plays it: the placeholder clip lasts 3 s, its line is timed 0 to 2 s.
        subtitles.PlayTargetAudio("ThisisaRecording");
        EngineLoop.Run(60);
        Assert.Equal(1f, section.alpha);
        Assert.Equal("This is a recording.", line.text);

        // Together the two runs must pass the line's 2 s end but stop short of the clip's 3 s, so
        // the subtitle is hidden while the audio still plays.
        EngineLoop.Run(66);
        Assert.Equal(0f, section.alpha);
        Assert.Equal(string.Empty, line.text);
        Assert.False(subtitles.IsDonePlayingAudio);
        Booted.RunUntil(() => subtitles.IsDonePlayingAudio, "the recording did not end at its length", 60);
    }
}

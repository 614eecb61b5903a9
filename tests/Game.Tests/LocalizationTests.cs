using System;
using UnityEngine;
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
        Assert.Equal("thisisarecording", Assert.Single(api.subtitles.GetSubtitleEntries("ThisisaRecording")).localID);

        local.SetCurrentLanguage("Français");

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
    public void AnUnknownLanguageFallsBackToTheDefault()
    {
        string folder = Booted.NewSaveFolder();
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
        PlayerPrefs.SetString("Language", "xx");
        PlayerPrefs.Save();

        LocalizationAPI local = Booted.MainMenu(folder).local;

        Assert.Equal("en", PlayerPrefs.GetString("Language"));
        Assert.Equal("Name of picture", local.GetStringValue("nameofpicturemenutab"));

        local.SetCurrentLanguage("Français");
        local.SetCurrentLanguage("Klingon");
        Assert.Equal("en", PlayerPrefs.GetString("Language"));
        Assert.Equal("Name of picture", local.GetStringValue("nameofpicturemenutab"));
    }
}

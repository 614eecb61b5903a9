using System;
using System.Collections.Generic;
using System.Linq;
using Dollhouse;
using Dollhouse.LoadoutMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuPagesTests
{
    private static CharacterSelectController CharacterSelect(DollhouseAPI api)
    {
        return (CharacterSelectController)SceneObjects.Get(api.UI.mainMenu, "characterSelect");
    }

    private static SaveWrapper SavedFile()
    {
        bool corrupted;
        SaveWrapper save = ProgressDataManager.LoadPlayerProgressData(out corrupted);
        Assert.False(corrupted);
        return save;
    }

    [Fact]
    public void CharacterSelectKeepsTheChosenCostumeAndRefusesALockedOne()
    {
        DollhouseAPI api = Booted.MainMenu();
        api.UI.mainMenu.OpenCharacterSelect();
        CharacterSelectController select = CharacterSelect(api);
        EngineLoop.Run(3);
        Assert.Equal(1, PlayerPrefs.GetInt("CharacterHints", 0));

        select.NextCostume();
        select.SelectButtonPressed();
        Assert.Equal(1, api.saveWrapper.costumeSelected[0]);

        // The third outfit costs 5 wins against the character: refused, back to the first.
        select.NextCostume();
        select.SelectButtonPressed();
        Assert.Equal(0, api.saveWrapper.costumeSelected[0]);
        api.statsManager.AddToStat(StatisticType.versusMarieWon, 5);
        select.SelectButtonPressed();
        Assert.Equal(2, api.saveWrapper.costumeSelected[0]);

        select.DoneButtonPress();
        Assert.Equal(2, api.progressData.curOutfit);
        Assert.False(select.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void LoadoutEquipsIntoTheUnlockedSlotsOnly()
    {
        DollhouseAPI api = Booted.MainMenu();
        // Level 10: one equip slot open.
        api.statsManager.AddToStat(StatisticType.exp, api.statsManager.ExpForLevel(10));
        api.statsManager.AddToStat(StatisticType.mpExp, 10600);
        api.UI.mainMenu.OpenEquipMenu();
        EngineLoop.Run(3);
        LoadoutMenuController loadout = api.UI.loadout;
        LoadoutMenuPopup popup = loadout.GetComponentInChildren<LoadoutMenuPopup>(true);
        LoadoutMenuPanel[] panels = loadout.GetComponentsInChildren<LoadoutMenuPanel>(true);
        LoadoutMenuPanel equipped = panels.First(p => p.type == PlayerUpgradeType.NA);
        LoadoutMenuPanel keys = panels.First(p => p.type == PlayerUpgradeType.KeyAugment);

        Button equip = (Button)SceneObjects.Get(popup, "equipButton");

        // 20 tokens' worth is past the level 10 player's 17 tokens: refused with the slot free.
        LoadoutMenuPanel chalks = panels.First(p => p.type == PlayerUpgradeType.ChalkAugment);
        LoadoutUpgradeItem dear = chalks.items[1];
        dear.OnClick();
        Assert.False(equip.interactable);
        popup.Equip();
        Assert.DoesNotContain(dear, equipped.items);
        popup.Popdown();
        EngineLoop.Run(30);

        LoadoutUpgradeItem first = keys.items[0];
        first.OnClick();
        Assert.True(equip.interactable);
        popup.Equip();
        Assert.Contains(first, equipped.items);

        LoadoutUpgradeItem second = keys.items[0];
        second.OnClick();
        Assert.False(equip.interactable);
        popup.Equip();
        Assert.DoesNotContain(second, equipped.items);

        loadout.HideMenu();
        api.UI.mainMenu.CloseEquipMenu();
        MPLoadout saved = SavedFile().loadout.GetTargetLoadout(api.progressData.curCharacterID, api.localPlayer.unlockTokenCount);
        Assert.Equal(new List<int> { 0 }, saved.loadout.keyAugments);
    }

    [Fact]
    public void VinylStepsOverTheUnlockedRecords()
    {
        DollhouseAPI api = Booted.MainMenu();
        VinylData[] records = api.vinylPlayer.GetRawVinylList();
        AudioSource audio = (AudioSource)SceneObjects.Get(api.vinylPlayer, "_audio");
        MenuGUIController menu = api.UI.mainMenu;

        menu.IncrementVinyl();
        Assert.Equal(0, PlayerPrefs.GetInt("Vinyl", -1));

        api.vinylPlayer.UnlockVinyl(records[2].id);
        menu.Reset(true);
        menu.IncrementVinyl();
        Assert.Equal(1, PlayerPrefs.GetInt("Vinyl", -1));
        Booted.RunUntil(() => audio.clip == records[2].audioClip && audio.isPlaying, "the second unlocked record plays");
        menu.IncrementVinyl();
        Assert.Equal(0, PlayerPrefs.GetInt("Vinyl", -1));
        menu.DecrementVinyl();
        Assert.Equal(1, PlayerPrefs.GetInt("Vinyl", -1));
    }

    [Fact]
    public void TheatreRenamesFavouritesAndDeletesASavedMovie()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        string[] names = { "g", "b", "e", "a", "f", "c", "d" };
        for (int i = 0; i < names.Length; i++)
        {
            MovieSaveData movie = new MovieSaveData();
            movie.name = names[i];
            movie.clipNumbers = new int[0];
            movie.killableTypes = new KillableCharType[0];
            movie.transitions = new MovieTransitions[0];
            movie.cutPositions = new MovieCutPositions[0];
            api.saveWrapper.movies.Add(movie);
        }
        ProgressDataManager.SavePlayerProgressData(api.saveWrapper);

        api = Booted.MainMenu(folder);
        MenuGUIController menu = api.UI.mainMenu;
        var grid = (MenuGUIController.TheatreUIElements[])SceneObjects.Get(menu, "theatreElements");
        menu.MoveToTargetMenu("MAIN");
        menu.MoveToTargetMenu("LIBRARY");
        menu.RotateFilter();
        Assert.Equal(new[] { "a", "b", "c", "d", "e", "f" }, grid.Select(e => e.title.text));
        menu.TheatreGridNextPage();
        Assert.Equal("g", grid[0].title.text);
        Assert.Equal(0f, grid[1].grouping.alpha);
        menu.TheatreGridPreviousPage();

        menu.SelectMovieClip(1);
        Assert.Equal("THEATRE", menu.CurrentMenu());
        menu.ToggleFavouritesOption();
        menu.StartEditTheatreClip();
        InputField title = (InputField)SceneObjects.Get(menu, "newTitleInput");
        Assert.Equal("b", title.text);
        title.text = "renamed";
        menu.EndEditTextbox();
        menu.EndEditTheatreClip();
        MovieSaveData saved = SavedFile().movies[1];
        Assert.Equal("renamed", saved.name);
        Assert.True(saved.favourite);

        // Back to the library, on to the favourites filter.
        menu.CleanupTheatreClip();
        menu.MoveToPreviousPage();
        menu.RotateFilter();
        menu.RotateFilter();
        Assert.Equal("renamed", grid[0].title.text);
        Assert.Equal(0f, grid[1].grouping.alpha);

        menu.SelectMovieClip(0);
        menu.StartDeleteTheatreClip();
        menu.ContinueConfirmed();
        Assert.Equal("LIBRARY", menu.CurrentMenu());
        Assert.DoesNotContain(SavedFile().movies, m => m.name == "renamed");
        Assert.Equal(6, SavedFile().movies.Count);
    }
}

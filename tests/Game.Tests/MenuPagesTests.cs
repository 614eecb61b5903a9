/*
 * Drives the main menu's sub-pages on a booted scene (character select, loadout, vinyl records and
 * the theatre) by clicking their buttons through the MainMenuTests helpers, stepping the engine
 * between steps. Results are checked on the in-memory save wrapper, progress data and player
 * prefs, or on the file read back from disk. Tests that need a fresh save make a folder with
 * Booted.NewSaveFolder, and a second Booted.MainMenu(folder) boot shows what was written. Private
 * scene fields are reached by string name through SceneObjects.Get, so those names must match the
 * scene components' fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dollhouse;
using Dollhouse.LoadoutMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuPagesTests
{
    private static CharacterSelectController CharacterSelect(DollhouseAPI api)
    {
        return (CharacterSelectController)SceneObjects.Get(api.UI.mainMenu, "characterSelect");
    }

    /// <summary>
    /// MainMenuTests.Click raises the pointer click and steps the engine once, so the handler's
    /// effects are in place before the next assertion.
    /// </summary>
    private static void Click(Button button)
    {
        MainMenuTests.Click(button);
    }

    /// <summary>
    /// Reads the progress file from disk, not the live save wrapper, and fails the test if the
    /// loader reports corruption; the theatre test uses it to prove that renames and deletions
    /// reached the file.
    /// </summary>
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
        // Reset(true) puts the menu straight on the main page with the start chain beneath it, as
        // MainMenuTests checks.
        api.UI.mainMenu.Reset(true);
        Click(MainMenuTests.Button(api.UI.mainMenu, MenuPagesID.MAIN, "CharacterSelect"));
        CharacterSelectController select = CharacterSelect(api);
        // Three frames let the select page open; the CharacterHints pref reading 1 shows that this
        // first opening has been recorded.
        EngineLoop.Run(3);
        Assert.Equal(1, PlayerPrefs.GetInt("CharacterHints", 0));
        Assert.Equal("MARIE", select.characterName.text);

        // The first opening shows the hint overlay: its pages step round, its button closes it.
        CanvasGroup hint = (CanvasGroup)SceneObjects.Get(select, "hintSection");
        var hintPages = (CanvasGroup[])SceneObjects.Get(select, "hintPages");
        Booted.RunUntil(() => hint.interactable, "the hint overlay did not come up");
        // With two hint pages, previous from the first wraps to the last (alphas 0, 1), and next
        // then wraps back (1, 0).
        Click((Button)SceneObjects.Get(select, "hintPrevButton"));
        Assert.Equal(new[] { 0f, 1f }, hintPages.Select(p => p.alpha));
        Click((Button)SceneObjects.Get(select, "hintNextButton"));
        Assert.Equal(new[] { 1f, 0f }, hintPages.Select(p => p.alpha));
        Click(ChildButton(select, "Hint"));
        Booted.RunUntil(() => !hint.gameObject.activeSelf, "the hint button did not close the overlay");

        Button next = (Button)SceneObjects.Get(select, "costumeUpArrow");
        // Clicking a portrait's body button confirms the outfit currently shown for that
        // character.
        Button marie = select.characterPorts[0].body.GetComponent<Button>();

        // The up arrow moves to outfit 1 and the portrait click stores it, so costumeSelected[0]
        // becomes 1.
        Click(next);
        Click(marie);
        Assert.Equal(1, api.saveWrapper.costumeSelected[0]);

        // The third outfit costs 5 wins against the character: refused, back to the first.
        Click(next);
        Click(marie);
        Assert.Equal(0, api.saveWrapper.costumeSelected[0]);
        // Once the stat is raised, the same click is accepted and index 2 is stored.
        api.statsManager.AddToStat(StatisticType.versusMarieWon, 5);
        Click(marie);
        Assert.Equal(2, api.saveWrapper.costumeSelected[0]);

        // Hovering a portrait shows that character; the other arrow steps back from its first outfit to its second.
        Button king = select.characterPorts[1].body.GetComponent<Button>();
        // The hover goes through the portrait's EventTrigger rather than the Button, with
        // pointerEnter set to the king portrait's object.
        king.GetComponent<EventTrigger>().OnPointerEnter(new PointerEventData(EventSystem.current) { pointerEnter = king.gameObject });
        Booted.RunUntil(() => select.characterName.text == "KING", "hovering the portrait did not show its character");
        // Two down steps from outfit 0 end on index 1, the value checked after the click below.
        Click((Button)SceneObjects.Get(select, "costumeDownArrow"));
        Click((Button)SceneObjects.Get(select, "costumeDownArrow"));
        Click(king);
        Assert.Equal(1, api.saveWrapper.costumeSelected[1]);

        // Done keeps the choice; back leaves it as it was.
        Click(ChildButton(select, "Done"));
        // Done copies the hovered character and its outfit into progressData (character 1, outfit
        // 1) and hides the page's parent.
        Assert.Equal(1, api.progressData.curCharacterID);
        Assert.Equal(1, api.progressData.curOutfit);
        Assert.False(select.transform.parent.gameObject.activeSelf);
        Click(MainMenuTests.Button(api.UI.mainMenu, MenuPagesID.MAIN, "CharacterSelect"));
        // Picking Marie and then leaving by back keeps curCharacterID at 1 and gives the main
        // canvas its input again.
        Click(marie);
        Click(select.backSelect);
        Assert.False(select.transform.parent.gameObject.activeSelf);
        Assert.True(api.UI.mainMenu.mainMenuCanvas.interactable);
        Assert.Equal(1, api.progressData.curCharacterID);
    }

    private static Button ChildButton(Component owner, string name)
    {
        // includeInactive is true, so buttons under inactive objects are found as well; Single
        // throws if no button or more than one has the name.
        return owner.GetComponentsInChildren<Button>(true).Single(b => b.name == name);
    }

    [Fact]
    public void LoadoutEquipsIntoTheUnlockedSlotsOnly()
    {
        // A fresh folder makes the stats start from a new save; the same folder is booted again
        // near the end to read the stored loadout.
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        // Level 10: one equip slot open.
        api.statsManager.AddToStat(StatisticType.exp, api.statsManager.ExpForLevel(10));
        api.statsManager.AddToStat(StatisticType.mpExp, 10600);
        api.UI.mainMenu.Reset(true);
        Click(MainMenuTests.Button(api.UI.mainMenu, MenuPagesID.MAIN, "Loadout"));
        EngineLoop.Run(3);
        LoadoutMenuController loadout = api.UI.loadout;
        LoadoutMenuPopup popup = loadout.GetComponentInChildren<LoadoutMenuPopup>(true);
        LoadoutMenuPanel[] panels = loadout.GetComponentsInChildren<LoadoutMenuPanel>(true);
        // The NA panel lists what is equipped, while each typed panel lists the upgrades of that
        // type.
        LoadoutMenuPanel equipped = panels.First(p => p.type == PlayerUpgradeType.NA);
        LoadoutMenuPanel keys = panels.First(p => p.type == PlayerUpgradeType.KeyAugment);

        Button equip = (Button)SceneObjects.Get(popup, "equipButton");
        Button cancel = (Button)SceneObjects.Get(popup, "cancelButton");

        // 20 tokens' worth is past the level 10 player's 17 tokens: refused with the slot free.
        LoadoutMenuPanel chalks = panels.First(p => p.type == PlayerUpgradeType.ChalkAugment);
        LoadoutUpgradeItem dear = chalks.items[1];
        Click(dear.GetComponent<Button>());
        Assert.False(equip.interactable);
        // Button.OnPointerClick does nothing on a non-interactable button, so this click must not
        // add the item to the equipped panel.
        Click(equip);
        Assert.DoesNotContain(dear, equipped.items);
        Click(cancel);
        // Thirty frames give the cancelled popup time to close.
        EngineLoop.Run(30);
        Assert.False(popup.gameObject.activeSelf);

        LoadoutUpgradeItem first = keys.items[0];
        Click(first.GetComponent<Button>());
        Assert.True(equip.interactable);
        Click(equip);
        Assert.Contains(first, equipped.items);

        LoadoutUpgradeItem second = keys.items[0];
        Click(second.GetComponent<Button>());
        // With the level's single slot already filled, the next key augment cannot be equipped.
        Assert.False(equip.interactable);
        Click(equip);
        Assert.DoesNotContain(second, equipped.items);

        // The doodle slot opens the picker: a locked doodle is refused, an unlocked one is equipped.
        List<Doodle> doodles = api.upgradeData.playerDoodles;
        LoadoutMenuDoodle picker = loadout.GetComponentInChildren<LoadoutMenuDoodle>(true);
        Click(ChildButton(loadout, "Doodle"));
        Assert.True(picker.gameObject.activeSelf);
        // Every doodle but the equipped one (the slot's, lifted over the picker) is listed.
        LoadoutMenuDoodleButton[] cells = picker.GetComponentsInChildren<LoadoutMenuDoodleButton>().Where(c => c.data != null && c.name != "Doodle").ToArray();
        // Ordering by list index and comparing with all doodles minus the first shows that doodle
        // 0 starts equipped in a fresh save.
        Assert.Equal(doodles.Skip(1), cells.Select(c => c.data).OrderBy(doodles.IndexOf));
        // Doodle 7 is locked in this save, so the picker stays open; doodle 1 then equips and the
        // picker closes on its own.
        Click(cells.Single(c => c.data == doodles[7]).GetComponent<Button>());
        Assert.True(picker.gameObject.activeSelf);
        Click(cells.Single(c => c.data == doodles[1]).GetComponent<Button>());
        Booted.RunUntil(() => !picker.gameObject.activeSelf, "the picker did not close");
        Assert.Equal(new List<int> { 1 }, api.progressData.equippedDoodles);

        // Back: the menu closes, the main page takes clicks again, the save holds the loadout.
        Click(ChildButton(loadout, "Back"));
        Assert.False(loadout.gameObject.activeSelf);
        Click(MainMenuTests.Button(api.UI.mainMenu, MenuPagesID.MAIN, "Loadout"));
        Assert.True(loadout.gameObject.activeSelf);
        // The stored loadout is looked up by character and token count, so both are read before
        // the reboot replaces api.
        int character = api.progressData.curCharacterID;
        int tokens = api.localPlayer.unlockTokenCount;
        api = Booted.MainMenu(folder);
        MPLoadout saved = api.saveWrapper.loadout.GetTargetLoadout(character, tokens);
        Assert.Equal(new List<int> { 0 }, saved.loadout.keyAugments);
        Assert.Equal(new List<int> { 1 }, saved.doodles);
    }

    [Fact]
    public void VinylStepsOverTheUnlockedRecords()
    {
        // One record: the main page shows no record buttons.
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        api.UI.mainMenu.Reset(true);
        // With a single unlocked record the increment button stays hidden.
        Assert.False(((Button)SceneObjects.Get(api.UI.mainMenu, "vinylIncrementButton")).gameObject.activeInHierarchy);
        // Unlocking raw record 2 and saving gives the next boot two unlocked records.
        api.vinylPlayer.UnlockVinyl(api.vinylPlayer.GetRawVinylList()[2].id);
        ProgressDataManager.SavePlayerProgressData(api.saveWrapper);

        api = Booted.MainMenu(folder);
        VinylData[] records = api.vinylPlayer.GetRawVinylList();
        AudioSource audio = (AudioSource)SceneObjects.Get(api.vinylPlayer, "_audio");
        MenuGUIController menu = api.UI.mainMenu;
        Button next = (Button)SceneObjects.Get(menu, "vinylIncrementButton");
        Button previous = (Button)SceneObjects.Get(menu, "vinylDecrementButton");
        menu.Reset(true);

        Click(next);
        // The Vinyl pref holds the position among the unlocked records: position 1 plays raw
        // record 2.
        Assert.Equal(1, PlayerPrefs.GetInt("Vinyl", -1));
        Booted.RunUntil(() => audio.clip == records[2].audioClip && audio.isPlaying, "the second unlocked record plays");
        // With two records, next from position 1 wraps to 0 and previous wraps back to 1.
        Click(next);
        Assert.Equal(0, PlayerPrefs.GetInt("Vinyl", -1));
        Click(previous);
        Assert.Equal(1, PlayerPrefs.GetInt("Vinyl", -1));
    }

    [Fact]
    public void TheatreRenamesFavouritesAndDeletesASavedMovie()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        // Seven unsorted titles: sorted by name, the first six fill page one and g goes alone to
        // page two, where the second cell is hidden.
        string[] names = { "g", "b", "e", "a", "f", "c", "d" };
        for (int i = 0; i < names.Length; i++)
        {
            MovieSaveData movie = new MovieSaveData();
            movie.name = names[i];
            movie.clipNumbers = new int[0];
            movie.killableTypes = new KillableCharType[0];
            movie.transitions = new MovieTransitions[0];
            movie.cutPositions = new MovieCutPositions[0];
            // A thumbnail id past the thumbnails atlas.
            movie.thumbnailID = 9;
            api.saveWrapper.movies.Add(movie);
        }
        ProgressDataManager.SavePlayerProgressData(api.saveWrapper);

        api = Booted.MainMenu(folder);
        MenuGUIController menu = api.UI.mainMenu;
        var grid = (MenuGUIController.TheatreUIElements[])SceneObjects.Get(menu, "theatreElements");
        // The library page's default button is the filter; the first click sorts the grid by
        // title.
        Button filter = (Button)MainMenuTests.Page(menu, MenuPagesID.LIBRARY).defaultSelected;
        Button[] pages = (Button[])SceneObjects.Get(menu, "theatrePageButtons");
        menu.Reset(true);
        Click(MainMenuTests.Button(menu, MenuPagesID.MAIN, "Theatre"));
        Assert.Equal("LIBRARY", menu.CurrentMenu());
        Click(filter);
        Assert.Equal(new[] { "a", "b", "c", "d", "e", "f" }, grid.Select(e => e.title.text));
        Click(pages[1]);
        Assert.Equal("g", grid[0].title.text);
        Assert.Equal(0f, grid[1].grouping.alpha);
        Click(pages[0]);

        // After sorting, grid[1] holds "b"; its poster shows thumbnail sprite 0, even though the
        // movie's thumbnail id is 9.
        Click(grid[1].thumbnail.GetComponent<Button>());
        Assert.Equal("THEATRE", menu.CurrentMenu());
        Assert.Same(((Sprite[])SceneObjects.Get(menu, "thumbnailsSprites"))[0], ((Image)SceneObjects.Get(menu, "theatrePosterImage")).sprite);
        Click((Button)MainMenuTests.Page(menu, MenuPagesID.THEATRE).defaultSelected);
        Assert.Equal(Color.white, ((Text)SceneObjects.Get(menu, "theatrePauseText")).color);
        Click(MainMenuTests.Button(menu, MenuPagesID.THEATRE, "Favourite"));
        Click(MainMenuTests.Button(menu, MenuPagesID.THEATRE, "Edit"));
        InputField title = (InputField)SceneObjects.Get(menu, "newTitleInput");
        // The edit field starts with the movie's current name.
        Assert.Equal("b", title.text);
        title.text = "renamed";
        Click(MainMenuTests.Button(menu, MenuPagesID.EDIT_INFO, "Submit"));
        Assert.Equal("THEATRE", menu.CurrentMenu());
        // Index 1 in the file is "b", the second movie added, now renamed and marked as a
        // favourite.
        MovieSaveData saved = SavedFile().movies[1];
        Assert.Equal("renamed", saved.name);
        Assert.True(saved.favourite);

        // Back to the library, on to the favourites filter.
        Click(MainMenuTests.Page(menu, MenuPagesID.THEATRE).backButton);
        Assert.Equal("LIBRARY", menu.CurrentMenu());
        // Two more filter clicks move on to the favourites filter, where only the renamed movie is
        // listed.
        Click(filter);
        Click(filter);
        Assert.Equal("renamed", grid[0].title.text);
        Assert.Equal(0f, grid[1].grouping.alpha);

        Click(grid[0].thumbnail.GetComponent<Button>());
        Click(MainMenuTests.Button(menu, MenuPagesID.THEATRE, "Delete"));
        // Delete first asks on the CONTINUE page, and its default button confirms.
        Assert.Equal("CONTINUE", menu.CurrentMenu());
        Click((Button)MainMenuTests.Page(menu, MenuPagesID.CONTINUE).defaultSelected);
        Assert.Equal("LIBRARY", menu.CurrentMenu());
        Assert.DoesNotContain(SavedFile().movies, m => m.name == "renamed");
        // The file drops from seven movies to six.
        Assert.Equal(6, SavedFile().movies.Count);
    }
}

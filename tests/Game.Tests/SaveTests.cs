using System.IO;
using Dollhouse;
using Dollhouse.Mapgen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test boots on its own save folder and boots again on the same folder to read back what the
/// first boot wrote.
/// </summary>
public class SaveTests
{
    /// <summary>Starts a new campaign from the menu and saves during play, with a few collectibles set.</summary>
    private static PlayerProgress PlayAndSave(DollhouseAPI api)
    {
        // The values below are set after the campaign starts and before SaveProgress, so they are
        // in the saved file.
        MainMenuTests.Click(CampaignTests.OpenCampaign(api).campaignButtons[1]);
        api.saveWrapper.costumeSelected[1] = 2;
        api.saveWrapper.vinylCollected[3] = true;
        api.saveWrapper.movies.Add(new MovieSaveData { name = "first take" });
        api.saveWrapper.loadout.SaveTargetLoadout(new MPLoadout(2, 1));
        api.levelProgress.restorePoint.placement.position = new Vector3(1f, 2f, 3f);
        api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
        return api.progressData;
    }

    /// <summary>
    /// A save counts as shown only when both the first button and the delete button are active.
    /// </summary>
    private static bool ContinueShown(MenuGUIController menu)
    {
        return menu.campaignButtons[0].gameObject.activeSelf && menu.campaignButtons[4].gameObject.activeSelf;
    }

    [Fact]
    public void ASaveMadeInPlayIsReadBackByAFreshBoot()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        Assert.False(ContinueShown(api.UI.mainMenu));
        PlayerProgress played = PlayAndSave(api);

        api = Booted.MainMenu(folder);

        SaveWrapper save = api.saveWrapper;
        Assert.True(save.hasValidSave);
        Assert.Equal(played.GetSeed(MapThemeType.Hotel), save.progressData.GetSeed(MapThemeType.Hotel));
        Assert.True(save.progressData.curLevelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes));
        Assert.Equal(new Vector3(1f, 2f, 3f), save.progressData.curLevelProgress.restorePoint.placement.position);
        Assert.Equal(2, save.costumeSelected[1]);
        Assert.True(save.vinylCollected[3]);
        Assert.Equal("first take", Assert.Single(save.movies).name);
        Assert.NotNull(save.loadout.GetTargetLoadout(2, 1));
        Assert.True(ContinueShown(api.UI.mainMenu));
        Assert.Equal("EPILEPSY", api.UI.mainMenu.CurrentMenu());
    }

    [Fact]
    public void ADamagedSaveBringsUpTheCorruptSavePage()
    {
        string folder = Booted.NewSaveFolder();
        PlayAndSave(Booted.MainMenu(folder));
        string file = Path.Combine(folder, "Save.dat");
        byte[] bytes = File.ReadAllBytes(file);
        // Keeps the first half of the file, e.g. 1000 bytes become bytes 0 to 499.
        File.WriteAllBytes(file, bytes[..(bytes.Length / 2)]);

        DollhouseAPI api = Booted.MainMenu(folder);

        Assert.Equal("CORRUPT_SAVE", api.UI.mainMenu.CurrentMenu());
        Assert.False(api.saveWrapper.hasValidSave);
        Assert.False(ContinueShown(api.UI.mainMenu));

        // Its button goes on to the start chain (once the brightness screen of a boot that saved no settings is closed).
        MainMenuTests.CloseFirstTimeBrightness();
        MainMenuTests.Click((Button)MainMenuTests.Page(api.UI.mainMenu, MenuPagesID.CORRUPT_SAVE).defaultSelected);
        Assert.Equal("EPILEPSY", api.UI.mainMenu.CurrentMenu());
    }

    [Fact]
    public void DeletingTheSaveLeavesNoValidSave()
    {
        string folder = Booted.NewSaveFolder();
        PlayAndSave(Booted.MainMenu(folder));
        DollhouseAPI api = Booted.MainMenu(folder);
        Assert.True(ContinueShown(api.UI.mainMenu));

        // The campaign page's delete button opens the DELETE page, whose confirm button deletes.
        MenuGUIController menu = CampaignTests.OpenCampaign(api);
        MainMenuTests.Click(menu.campaignButtons[4]);
        Assert.Equal("DELETE", menu.CurrentMenu());
        MainMenuTests.Click((Button)MainMenuTests.Page(menu, MenuPagesID.DELETE).defaultSelected);
        Assert.Equal("CAMPAIGN", menu.CurrentMenu());
        Assert.False(ContinueShown(menu));

        api = Booted.MainMenu(folder);
        Assert.False(api.saveWrapper.hasValidSave);
        // After the delete the level progress may be null, and null counts as not having done the
        // cutscenes.
        Assert.False(api.saveWrapper.progressData.curLevelProgress?.HasFlag(CompletedLevelSectionsType.DoneCutscenes) ?? false);
        Assert.False(ContinueShown(api.UI.mainMenu));
    }
}

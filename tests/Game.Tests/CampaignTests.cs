using System.Linq;
using System.Reflection;
using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.Multiplayer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CampaignTests
{
    [Fact]
    public void NewCampaignStartsTheLocalServerAndOffersTheStoryChoice()
    {
        DollhouseAPI api = Booted.MainMenu();
        int players = PlayerRegistry.Count;
        api.statsManager.SetExpSource(true);
        api.statsManager.AddToExp(500);
        Assert.Equal(500, api.statsManager.exp);

        // No save: the campaign page offers no continue or delete, and new game starts at once.
        MenuGUIController menu = OpenCampaign(api);
        Assert.Equal(new[] { false, true, false, true, false }, menu.campaignButtons.Select(b => b.gameObject.activeSelf));
        MainMenuTests.Click(menu.campaignButtons[1]);

        Assert.Equal(0, api.progressData.curLevel);
        Assert.False(api.progressData.storySelected);
        Assert.Equal(0, api.statsManager.exp);
        Assert.True(api.saveWrapper.hasValidSave);
        Assert.True(api.gameManager.IsLoading);
        Assert.True(api.gameManager.IsSinglePlayer);

        Booted.RunUntil(() => BoltNetwork.IsServer && PlayerRegistry.Count == players + 1, "the local server did not start with its player");
        Assert.True(PlayerRegistry.serverPlayer.isServer);

        // The loading screen offers the story choice and takes a click only once it has faded in.
        Transform loading = api.UI.loadingScreen.transform;
        CanvasGroup selector = loading.Find("storySelectorSection").GetComponent<CanvasGroup>();
        CanvasGroup wrapper = loading.Find("storySelectorWrapper").GetComponent<CanvasGroup>();
        Booted.RunUntil(() => selector.alpha == 1f && selector.interactable, "the story selector was not offered");
        ClickStory(api, 2);
        Assert.False(api.progressData.storySelected);
        Booted.RunUntil(() => wrapper.alpha == 1f, "the story selector did not fade in");
        ClickStory(api, 2);
        Assert.Equal(2, api.progressData.curStoryType);
        Assert.True(api.progressData.storySelected);

        // The load goes on to the level's theme, whose scene no file holds, past the clue choice:
        // of the pursuer's 8 clues the level uses 5, the other 3 are picked from the seed.
        Booted.RunUntil(() => SceneManager.GetSceneByName("Theme_House").isLoaded, "the load did not reach the theme scene", 1200);
        Assert.Equal(MapThemeType.House, api.mapgen.CurMapTheme);
        Assert.Equal(GameState.Transition, api.gameState);
        Assert.Equal(3, api.levelProgress.unusedClueIndexes.Distinct().Count());

        // The level load's menu setup (after the map, which is not made here) tags each
        // character's ability but the last one's with the character.
        typeof(GameController).GetMethod("SetupMenus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(api.gameManager, null);
        Assert.Equal(1, api.upgradeData.playableCharacters[1].defaultUpgrades[0].chID);
    }

    [Fact]
    public void ContinueLoadsTheSavedLevel()
    {
        string folder = Booted.NewSaveFolder();
        SaveAfterTheFirstLevel(folder);

        DollhouseAPI api = Booted.MainMenu(folder);
        Assert.Equal(1, api.saveWrapper.progressData.curLevel);
        MenuGUIController menu = OpenCampaign(api);
        Booted.RunUntil(() => EventSystem.current.currentSelectedGameObject == menu.campaignButtons[0].gameObject, "continue was not focused");
        Assert.True(((Text[])SceneObjects.Get(menu, "campaignDescriptions"))[0].gameObject.activeSelf);
        MainMenuTests.Click(menu.campaignButtons[0]);
        Assert.Equal("CONTINUE", menu.CurrentMenu());
        Assert.False(api.gameManager.IsLoading);
        MainMenuTests.Click((Button)MainMenuTests.Page(menu, MenuPagesID.CONTINUE).defaultSelected);

        Assert.Equal(1, api.progressData.curLevel);
        Assert.Equal(1, api.progressData.curStoryType);
        Assert.True(api.gameManager.IsLoading);
        Booted.RunUntil(() => SceneManager.GetSceneByName("Theme_Hotel").isLoaded, "the load did not reach the saved level's theme", 1200);
        Assert.Equal(MapThemeType.Hotel, api.mapgen.CurMapTheme);
    }

    [Fact]
    public void StartingOverASaveAsksFirst()
    {
        string folder = Booted.NewSaveFolder();
        SaveAfterTheFirstLevel(folder);

        // Adventure is offered once the campaign has been played.
        DollhouseAPI api = Booted.MainMenu(folder);
        api.statsManager.AddToStat(StatisticType.spPlayCount);
        MenuGUIController menu = OpenCampaign(api);
        MainMenuTests.Click(menu.campaignButtons[2]);
        Assert.Equal("NEW_GAME", menu.CurrentMenu());
        Assert.False(api.gameManager.IsLoading);

        MainMenuTests.Click((Button)MainMenuTests.Page(menu, MenuPagesID.NEW_GAME).defaultSelected);
        Assert.Equal(0, api.progressData.curLevel);
        Assert.True(api.progressData.isAdventure);
        Assert.True(api.gameManager.IsLoading);
        Booted.RunUntil(() => BoltNetwork.IsServer, "the local server did not start");

        // The final take always asks first.
        api = Booted.MainMenu(folder);
        menu = OpenCampaign(api);
        MainMenuTests.Click(menu.campaignButtons[3]);
        Assert.Equal("FINAL_TAKE", menu.CurrentMenu());
        Assert.False(api.gameManager.IsLoading);
        MainMenuTests.Click((Button)MainMenuTests.Page(menu, MenuPagesID.FINAL_TAKE).defaultSelected);
        Assert.True(api.progressData.isHardcore);
        Assert.True(api.gameManager.IsLoading);
    }

    /// <summary>From the main page (where the menu returns after play), the campaign entry.</summary>
    internal static MenuGUIController OpenCampaign(DollhouseAPI api)
    {
        MenuGUIController menu = api.UI.mainMenu;
        menu.Reset(true);
        MainMenuTests.Click((Button)MainMenuTests.Page(menu, MenuPagesID.MAIN).defaultSelected);
        Assert.Equal("CAMPAIGN", menu.CurrentMenu());
        return menu;
    }

    /// <summary>Plays a new campaign up to the theme and saves it as the first level's end saves it.</summary>
    private static void SaveAfterTheFirstLevel(string folder)
    {
        DollhouseAPI api = Booted.MainMenu(folder);
        MainMenuTests.Click(OpenCampaign(api).campaignButtons[1]);
        CanvasGroup wrapper = api.UI.loadingScreen.transform.Find("storySelectorWrapper").GetComponent<CanvasGroup>();
        Booted.RunUntil(() => wrapper.alpha == 1f, "the story selector did not fade in");
        ClickStory(api, 1);
        Booted.RunUntil(() => SceneManager.GetSceneByName("Theme_House").isLoaded, "the load did not reach the theme scene", 1200);

        // SaveProgress's last steps (the map it reads before them is not made here).
        ++api.progressData.curLevel;
        api.saveWrapper.progressData = api.progressData.DeepClone();
        ProgressDataManager.SavePlayerProgressData(api.saveWrapper);
    }

    /// <summary>Clicks the loading screen's button for a story type.</summary>
    internal static void ClickStory(DollhouseAPI api, int story)
    {
        EngineLoop.Step(); // the fade's last frame can reach alpha 1 a frame before it ends
        Transform wrapper = api.UI.loadingScreen.transform.Find("storySelectorWrapper");
        wrapper.Find("StoryButton " + story).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
    }
}

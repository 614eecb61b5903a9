using System.Collections.Generic;
using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.Multiplayer;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MultiplayerTests
{
    // The first lobby the Steam stand-in makes after a reset.
    static readonly CSteamID FirstLobby = (CSteamID)0x0186000000000001UL;

    static MultiplayerMenuController OpenMenu(DollhouseAPI api)
    {
        api.UI.mainMenu.Reset(true);
        MainMenuTests.Click(MainMenuTests.Button(api.UI.mainMenu, MenuPagesID.MAIN, "Multiplayer"));
        EngineLoop.Run(2);
        Assert.Equal(GameState.InMPMenu, api.gameState);
        return api.UI.mpMenu;
    }

    static void Host(DollhouseAPI api)
    {
        Click((Button)SceneObjects.Get(api.UI.mpMenu, "startLobbyButton"));
        // Hosting counts as done once the server's id is written into the lobby data.
        Booted.RunUntil(() => SteamMatchmaking.GetLobbyData(FirstLobby, "bolt_id") != string.Empty, "the server's id was not announced in the lobby");
    }

    static void Click(Button button)
    {
        MainMenuTests.Click(button);
    }

    /// <summary>A button of a page (by its name under the page's section).</summary>
    static Button PageButton(MultiplayerMenuController mp, MPMenuID id, string name)
    {
        foreach (MPMenuPagesInfo page in mp.mpPages)
        {
            if (page.id == id)
            {
                return page.centerSection.transform.Find(name).GetComponent<Button>();
            }
        }
        return null;
    }

    /// <summary>Leaves the hosted lobby with the lobby's close button and its confirm.</summary>
    static void CloseLobby(MultiplayerMenuController mp)
    {
        Click(PageButton(mp, MPMenuID.LOBBY_HOST, "Close"));
        Click(PageButton(mp, MPMenuID.CLOSE_LOBBY, "Confirm"));
    }

    static bool PageShown(MultiplayerMenuController mp, MPMenuID id)
    {
        foreach (MPMenuPagesInfo page in mp.mpPages)
        {
            if (page.id == id)
            {
                // Only an alpha of exactly 1 counts as shown; a page mid-fade does not.
                return page.centerSection.alpha == 1;
            }
        }
        return false;
    }

    static string NetworkMessage(MultiplayerMenuController mp)
    {
        return ((Text)SceneObjects.Get(mp, "networkMessageText")).text;
    }

    /// <summary>The lobbies the game's last lobby search listed.</summary>
    static List<CSteamID> Search(DollhouseAPI api)
    {
        api.multiplayer.StartManualMatching();
        EngineLoop.Run(2);
        // Two frames let the search fill the private lobby list before it is read.
        return (List<CSteamID>)SceneObjects.Get(api.multiplayer, "lobbyIDS");
    }

    /// <summary>The how-to page shown (the others hidden).</summary>
    static bool HowToPageShown(MultiplayerMenuController mp, int shown)
    {
        CanvasGroup[] pages = (CanvasGroup[])SceneObjects.Get(mp, "howToPages");
        for (int i = 0; i < pages.Length; i++)
        {
            // The shown page must be at alpha 1 and every other page not.
            if ((pages[i].alpha == 1) != (i == shown))
            {
                return false;
            }
        }
        return true;
    }

    [Fact]
    public void HostingALobbyRunsTheServerWithChatAndANameAndLeavingStopsItAndTheMenuGoesBack()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);
        Assert.True(PageShown(mp, MPMenuID.MAIN));

        // The how-to opens over the main page on its first page; its buttons turn and wrap the pages.
        CanvasGroup howTo = (CanvasGroup)SceneObjects.Get(mp, "howToCanvas");
        Click(PageButton(mp, MPMenuID.MAIN, "HowTo"));
        Assert.Equal(1f, howTo.alpha);
        Assert.True(HowToPageShown(mp, 0));
        Click(howTo.transform.Find("Next").GetComponent<Button>());
        Assert.True(HowToPageShown(mp, 1));
        // Two steps back from page 1 reach page 2, a wrap over three pages: 1, 0, 2.
        Click(howTo.transform.Find("Previous").GetComponent<Button>());
        Click(howTo.transform.Find("Previous").GetComponent<Button>());
        Assert.True(HowToPageShown(mp, 2));
        Button closeHowTo = howTo.transform.Find("Close").GetComponent<Button>();
        Click(closeHowTo);
        Assert.Equal(0f, howTo.alpha);
        // Closing also stops the close button taking clicks.
        Assert.False(closeHowTo.IsInteractable());

        Host(api);
        string persona = SteamFriends.GetPersonaName();
        Assert.Equal(persona + "'s game", SteamMatchmaking.GetLobbyData(FirstLobby, "name"));
        Assert.Equal("Production", SteamMatchmaking.GetLobbyData(FirstLobby, "lobbyType"));
        Assert.Equal(4, SteamMatchmaking.GetLobbyDataCount(FirstLobby)); // name, password (empty), lobbyType, bolt_id
        Assert.True(BoltNetwork.IsServer);
        // The host is the only registered player.
        Assert.Equal(1, PlayerRegistry.Count);
        Assert.True(PlayerRegistry.serverPlayer.isServer);
        Assert.True(api.multiplayer.isHost);
        Assert.True(PageShown(mp, MPMenuID.LOBBY_HOST));
        Assert.Equal(persona, mp.partyMemberDisplays[0].playerName.text);

        // The name page: its input takes the focus, its confirm renames the lobby and goes back.
        Click(PageButton(mp, MPMenuID.LOBBY_HOST, "Name"));
        InputField name = (InputField)SceneObjects.Get(mp, "serverNameInput");
        // The focus moves over frames, hence the wait rather than a direct check.
        Booted.RunUntil(() => EventSystem.current.currentSelectedGameObject == name.gameObject, "the name input did not take the focus");
        name.text = "Night shift";
        Click(PageButton(mp, MPMenuID.NAME_CHANGE, "Confirm"));
        Assert.Equal("Night shift", SteamMatchmaking.GetLobbyData(FirstLobby, "name"));
        Assert.Equal("Night shift", ((Text)name.placeholder).text);
        Assert.True(PageShown(mp, MPMenuID.LOBBY_HOST));

        InputField input = (InputField)SceneObjects.Get(mp, "chatboxInputField");
        // The text is set while the input is selected and the selection then cleared, which is
        // what sends the message here.
        EventSystem.current.SetSelectedGameObject(input.gameObject);
        input.text = "hello";
        EventSystem.current.SetSelectedGameObject(null);
        Text chat = (Text)SceneObjects.Get(mp, "chatboxOutputText");
        // Only the end is compared; what comes before the closing bracket is not checked.
        Booted.RunUntil(() => chat.text.EndsWith("]" + persona + ": hello"), "the chat message did not arrive");

        // While hosted and public, the lobby is the one search result; after leaving, the search
        // finds none.
        Assert.Equal(new List<CSteamID> { FirstLobby }, Search(api));

        CloseLobby(mp);
        // The lock screen stays up for a while after leaving, hence the wait.
        Booted.RunUntil(() => !mp.lockeddown, "the lock screen stayed up after leaving");
        Assert.False(BoltNetwork.IsRunning);
        Assert.False(api.multiplayer.CurrentlyInRoom());
        Assert.Equal(0, PlayerRegistry.Count);
        Assert.True(PageShown(mp, MPMenuID.MAIN));
        Assert.Equal(api.local.GetStringValue("youleftlobby"), NetworkMessage(mp));
        Assert.Empty(Search(api));

        // The main page's back returns to the main menu, whose main page takes clicks again.
        MenuGUIController menu = api.UI.mainMenu;
        Click(PageButton(mp, MPMenuID.MAIN, "Back"));
        Assert.Equal(GameState.InMainMenu, api.gameState);
        Assert.False(mp.gameObject.activeSelf);
        Assert.True(menu.mainMenuCanvas.interactable);
        MainMenuTests.Click(MainMenuTests.Button(menu, MenuPagesID.MAIN, "Multiplayer"));
        Assert.Equal(GameState.InMPMenu, api.gameState);
        Assert.True(PageShown(mp, MPMenuID.MAIN));
    }

    [Fact]
    public void AClientThatFindsNoServerFailsAndCanLeaveTheLockScreenToHost()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);

        api.multiplayer.StartClient();
        Booted.RunUntil(() => NetworkMessage(mp) == api.local.GetStringValue("failedtojoingame"), "the failed connection was not reported");
        Assert.False(BoltNetwork.IsRunning);
        Assert.False(api.multiplayer.CurrentlyInRoom());
        // The failed start leaves no shutdown still pending.
        Assert.False(api.gameManager.boltShutting);

        // The failed join leaves the lock screen up: its back returns to the main page.
        Assert.True(PageShown(mp, MPMenuID.LOCKSCREEN));
        Click(PageButton(mp, MPMenuID.LOCKSCREEN, "Back"));
        Assert.True(PageShown(mp, MPMenuID.MAIN));

        // The main page's options open over the menu, which takes clicks again after their back.
        CanvasGroup menuCanvas = (CanvasGroup)SceneObjects.Get(mp, "multiplayerMenu");
        Click(PageButton(mp, MPMenuID.MAIN, "Options"));
        Assert.False(menuCanvas.interactable);
        // While the options are open the main page's buttons take no clicks.
        Assert.False(PageButton(mp, MPMenuID.MAIN, "startLobbyButton").IsInteractable());
        Click(api.UI.options.transform.Find("Page main/Back").GetComponent<Button>());
        Assert.True(menuCanvas.interactable);

        // So does the loadout, after its own back (each click once the menu's fade has ended).
        EngineLoop.Run(30);
        Click(PageButton(mp, MPMenuID.MAIN, "Loadout"));
        EngineLoop.Run(30);
        Assert.False(menuCanvas.interactable);
        Click(api.UI.loadout.transform.Find("Back").GetComponent<Button>());
        Assert.False(api.UI.loadout.gameObject.activeSelf);
        Assert.True(menuCanvas.interactable);

        Host(api);
        Assert.True(BoltNetwork.IsServer);
        CloseLobby(mp);
        Assert.False(BoltNetwork.IsRunning);
    }

    [Fact]
    public void APrivateLobbyIsNotListed()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);
        Host(api);

        // Privacy toggles: the first click hides the lobby from search, the second lists it again.
        Click(PageButton(mp, MPMenuID.LOBBY_HOST, "Privacy"));
        Assert.Empty(Search(api));
        Click(PageButton(mp, MPMenuID.LOBBY_HOST, "Privacy"));
        Assert.Equal(new List<CSteamID> { FirstLobby }, Search(api));

        CloseLobby(mp);
        Assert.False(BoltNetwork.IsRunning);
    }

    [Fact]
    public void AVoteNeedsMorePlayersThanTheHost()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);
        Host(api);

        Click((Button)SceneObjects.Get(mp, "startVoteButton"));
        EngineLoop.Run(1);
        // The warning locks the menu at once but the lobby stays listed; it clears on its own
        // within the wait below.
        Assert.True(mp.lockeddown);
        Assert.Equal(api.local.GetStringValue("needmorep"), ((Text)SceneObjects.Get(mp, "lockdownText")).text);
        Assert.Equal(new List<CSteamID> { FirstLobby }, Search(api));
        Booted.RunUntil(() => !mp.lockeddown, "the warning stayed up", 240);
        Assert.True(PageShown(mp, MPMenuID.LOBBY_HOST));

        CloseLobby(mp);
    }

    [Fact]
    public void QuickMatchWithNoLobbyHostsOne()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);

        Click(PageButton(mp, MPMenuID.MAIN, "QuickMatch"));
        // The mode is set at the click; a lobby is hosted only after the match search, hence the
        // long wait.
        Assert.Equal(GameModeType.VERSUS, api.curGameMode);
        Booted.RunUntil(() => api.multiplayer.CurrentlyInRoom(), "the quick match did not host a lobby", 3000);
        Assert.True(BoltNetwork.IsServer);
        Assert.Equal("Production", SteamMatchmaking.GetLobbyData(FirstLobby, "lobbyType"));

        CloseLobby(mp);
        Assert.False(BoltNetwork.IsRunning);
    }

    [Fact]
    public void AVersusMatchRunsFromTheVoteThroughPreparationAndTheMapLoadToItsResults()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);
        Host(api);
        // A second player in the party, with the recordings its player caches during the match.
        api.multiplayer.GetPartyInfo().Add(new PartyMemberInfo { id = 2, playerName = "Rival", cachedRecs = 2 });

        // What the lobby's vote button reaches with a full lobby.
        api.multiplayer.StartVote();
        Booted.RunUntil(() => PageShown(mp, MPMenuID.VOTING), "the vote did not open");
        // The House theme is found by type, so the test does not rely on the order of theme
        // options.
        int house = api.multiplayer.CurVoteOptions.themeOptions.FindIndex(t => t.type == MapThemeType.House);
        // One vote per kind: the theme, then the first, second and third option of the other three
        // kinds.
        int[] votes = { house, 0, 1, 2 };
        for (int kind = 0; kind < votes.Length; kind++)
        {
            // The grids are the fields votingButtons1 to votingButtons4, one per kind.
            var buttons = (MultiplayerMenuController.VotingButtonGrouping[])SceneObjects.Get(mp, "votingButtons" + (kind + 1));
            Click(buttons[votes[kind]].button);
        }
        Click((Button)SceneObjects.Get(mp, "readyButton"));

        Booted.RunUntil(() => PageShown(mp, MPMenuID.PRESHOW), "the vote's results did not open the preparation");
        Assert.Equal(MapThemeType.House, api.gameManager.versusLevelSettings.mapgenSettings.type);
        Assert.Equal("10 rooms", ((Text[])SceneObjects.Get(mp, "votingResults"))[1].text);
        Assert.Equal("10 tokens", ((Text[])SceneObjects.Get(mp, "votingResults"))[2].text);
        // The token count taken into the match follows the vote's result.
        Assert.Equal(10, api.localPlayer.unlockTokenCount);

        // The characters are chosen when the time for it runs out; then ready sends the preparation.
        Button ready = (Button)SceneObjects.Get(mp, "prepReadyButton");
        // The flag is private and set when the choice's time runs out.
        Booted.RunUntil(() => (bool)SceneObjects.Get(mp, "charSelected"), "the character choice did not end", 1500);
        Click(ready);
        Booted.RunUntil(() => SceneManager.GetSceneByName("Theme_House").isLoaded, "the map load did not reach the theme scene", 1200);
        Assert.False(mp.gameObject.activeSelf);

        // In the level, the match's end (what the countdown calls when its time runs out) opens the
        // results: the rival ranks first, the host second, and the host gains the base EXP.
        Booted.RunUntil(() => !(bool)SceneObjects.Get(api.UI, "inTransition"), "the loading screen did not come in");
        TestPlayer.Spawn(api);
        api.LevelFadeIn();
        Booted.RunUntil(() => api.gameState == GameState.InGame, "the level did not fade in");
        int exp = api.statsManager.exp;
        // The base EXP goes by rank: the winner's base is the larger one.
        SceneObjects.Set(api.UI.mpScoreboard, "expBaseAmount", new[] { 100, 50, 50, 50, 50, 50, 50, 50 });
        api.multiplayer.FinishMatch();
        MPResultsUIControllerV2 results = api.UI.mpScoreboard;
        Button quit = (Button)SceneObjects.Get(results, "quitButton");
        Booted.RunUntil(() => api.gameState == GameState.InScoreboard && quit.gameObject.activeInHierarchy, "the results did not reach their end", 1500);
        var slideIns = (CanvasGroup[])SceneObjects.Get(results, "resultsSlideIns");
        var names = (Text[])SceneObjects.Get(results, "playerNameTexts");
        Assert.Equal(new[] { "Rival", SteamFriends.GetPersonaName() }, new[] { names[0].text, names[1].text });
        // Two players, so only the first two slide-ins show.
        Assert.Equal(new[] { 1f, 1f, 0f }, new[] { slideIns[0].alpha, slideIns[1].alpha, slideIns[2].alpha });
        Assert.Equal("+50 " + api.local.GetStringValue("exptext"), ((Text[])SceneObjects.Get(results, "expTexts"))[0].text);
        Assert.Equal(exp + 50, api.statsManager.exp);

        // Show opens the players' stats, hide closes them; quit asks first and its confirm leaves.
        CanvasGroup stats = (CanvasGroup)SceneObjects.Get(results, "dataSection");
        Click((Button)SceneObjects.Get(results, "showButton"));
        Assert.Equal(1f, stats.alpha);
        Text[] recordings = (Text[])SceneObjects.Get(results, "playerRecordingTexts");
        // The rival's 2 comes from its cachedRecs; the host cached none.
        Assert.Equal(new[] { "2", "0" }, new[] { recordings[0].text, recordings[1].text });
        Click((Button)SceneObjects.Get(results, "hideButton"));
        Assert.Equal(0f, stats.alpha);
        Click(quit);
        // The confirm is held as a GameObject, hence GetComponent.
        Click(((GameObject)SceneObjects.Get(results, "quitConfirmButton")).GetComponent<Button>());
        Booted.RunUntil(() => !results.gameObject.activeSelf, "leaving did not close the results", 1200);
        Assert.Equal(GameState.InMPMenu, api.gameState);
        Assert.False(BoltNetwork.IsRunning);
    }
}

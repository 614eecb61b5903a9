using System.Collections.Generic;
using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.Multiplayer;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MultiplayerTests
{
    // The first lobby the Steam stand-in makes after a reset.
    static readonly CSteamID FirstLobby = (CSteamID)0x0186000000000001UL;

    static MultiplayerMenuController OpenMenu(DollhouseAPI api)
    {
        api.UI.mainMenu.OpenMPMenu();
        EngineLoop.Run(2);
        Assert.Equal(GameState.InMPMenu, api.gameState);
        return api.UI.mpMenu;
    }

    static void Host(DollhouseAPI api)
    {
        api.UI.mpMenu.HostServer();
        Booted.RunUntil(() => SteamMatchmaking.GetLobbyData(FirstLobby, "bolt_id") != string.Empty, "the server's id was not announced in the lobby");
    }

    static bool PageShown(MultiplayerMenuController mp, MPMenuID id)
    {
        foreach (MPMenuPagesInfo page in mp.mpPages)
        {
            if (page.id == id)
            {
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
        return (List<CSteamID>)SceneObjects.Get(api.multiplayer, "lobbyIDS");
    }

    [Fact]
    public void HostingALobbyRunsTheServerWithChatAndLeavingStopsIt()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);
        Assert.True(PageShown(mp, MPMenuID.MAIN));

        Host(api);
        string persona = SteamFriends.GetPersonaName();
        Assert.Equal(persona + "'s game", SteamMatchmaking.GetLobbyData(FirstLobby, "name"));
        Assert.Equal("Production", SteamMatchmaking.GetLobbyData(FirstLobby, "lobbyType"));
        Assert.Equal(4, SteamMatchmaking.GetLobbyDataCount(FirstLobby)); // name, password (empty), lobbyType, bolt_id
        Assert.True(BoltNetwork.IsServer);
        Assert.Equal(1, PlayerRegistry.Count);
        Assert.True(PlayerRegistry.serverPlayer.isServer);
        Assert.True(api.multiplayer.isHost);
        Assert.True(PageShown(mp, MPMenuID.LOBBY_HOST));
        Assert.Equal(persona, mp.partyMemberDisplays[0].playerName.text);

        ((InputField)SceneObjects.Get(mp, "chatboxInputField")).text = "hello";
        mp.SendNewLineToChatbox();
        Text chat = (Text)SceneObjects.Get(mp, "chatboxOutputText");
        Booted.RunUntil(() => chat.text.EndsWith("]" + persona + ": hello"), "the chat message did not arrive");

        Assert.Equal(new List<CSteamID> { FirstLobby }, Search(api));

        mp.CloseServer();
        Booted.RunUntil(() => !mp.lockeddown, "the lock screen stayed up after leaving");
        Assert.False(BoltNetwork.IsRunning);
        Assert.False(api.multiplayer.CurrentlyInRoom());
        Assert.Equal(0, PlayerRegistry.Count);
        Assert.True(PageShown(mp, MPMenuID.MAIN));
        Assert.Equal("youleftlobby", NetworkMessage(mp));
        Assert.Empty(Search(api));
    }

    [Fact]
    public void AClientThatFindsNoServerFailsAndCanHostAfterwards()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);

        api.multiplayer.StartClient();
        Booted.RunUntil(() => NetworkMessage(mp) == "failedtojoingame", "the failed connection was not reported");
        Assert.False(BoltNetwork.IsRunning);
        Assert.False(api.multiplayer.CurrentlyInRoom());
        Assert.False(api.gameManager.boltShutting);

        Host(api);
        Assert.True(BoltNetwork.IsServer);
        mp.CloseServer();
        EngineLoop.Run(2);
        Assert.False(BoltNetwork.IsRunning);
    }

    [Fact]
    public void APrivateLobbyIsNotListed()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);
        Host(api);

        mp.ToggleServerPrivacy();
        Assert.Empty(Search(api));
        mp.ToggleServerPrivacy();
        Assert.Equal(new List<CSteamID> { FirstLobby }, Search(api));

        mp.CloseServer();
        EngineLoop.Run(2);
    }

    [Fact]
    public void AVoteNeedsMorePlayersThanTheHost()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);
        Host(api);

        mp.StartVote();
        EngineLoop.Run(2);
        Assert.True(mp.lockeddown);
        Assert.Equal("needmorep", ((Text)SceneObjects.Get(mp, "lockdownText")).text);
        Assert.Equal(new List<CSteamID> { FirstLobby }, Search(api));
        Booted.RunUntil(() => !mp.lockeddown, "the warning stayed up", 240);
        Assert.True(PageShown(mp, MPMenuID.LOBBY_HOST));

        mp.CloseServer();
        EngineLoop.Run(2);
    }

    [Fact]
    public void QuickMatchWithNoLobbyHostsOne()
    {
        DollhouseAPI api = Booted.MainMenu();
        MultiplayerMenuController mp = OpenMenu(api);

        mp.StartServerSearching();
        Assert.Equal(GameModeType.VERSUS, api.curGameMode);
        Booted.RunUntil(() => api.multiplayer.CurrentlyInRoom(), "the quick match did not host a lobby", 3000);
        Assert.True(BoltNetwork.IsServer);
        Assert.Equal("Production", SteamMatchmaking.GetLobbyData(FirstLobby, "lobbyType"));

        mp.CloseServer();
        EngineLoop.Run(2);
        Assert.False(BoltNetwork.IsRunning);
    }
}

using Dollhouse.Multiplayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Bolt events on the hosted server reach only the targets they name.</summary>
public class NetworkEventTests
{
    [Fact]
    public void TheServerDoesNotReceiveAnEventForOnlyTheClients()
    {
        DollhouseAPI api = Booted.MainMenu();
        int players = PlayerRegistry.Count;
        api.UI.mainMenu.Reset(true);
        MainMenuTests.Click(MainMenuTests.Button(api.UI.mainMenu, MenuPagesID.MAIN, "Multiplayer"));
        EngineLoop.Run(2);
        MainMenuTests.Click((Button)SceneObjects.Get(api.UI.mpMenu, "startLobbyButton"));
        Booted.RunUntil(() => BoltNetwork.IsServer && PlayerRegistry.Count == players + 1, "the server did not start with its player");

        // The host's map build ends with an event for the clients; the server's own callbacks
        // count a map as loaded only from an event that reaches them.
        Object.FindObjectOfType<ServerCallbacks>().OnMapgenComplete();
        EngineLoop.Run(3);
        Assert.False(PlayerRegistry.serverPlayer.hasLoadedMap);
    }
}

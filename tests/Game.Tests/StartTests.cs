/*
 * Boots the game to its main menu and checks the state it starts in: the menu game state, the page
 * shown, the menu object active, and the managers on the API.
 */
using Dollhouse;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootReachesTheMainMenu()
    {
        DollhouseAPI api = Booted.MainMenu();

        Assert.Equal(GameState.InMainMenu, api.gameState);
        // After boot the menu shows the page named EPILEPSY, not MAIN.
        Assert.Equal("EPILEPSY", api.UI.mainMenu.CurrentMenu());
        Assert.True(api.UI.mainMenu.gameObject.activeSelf);
        // The managers registered themselves on the API while the scene woke.
        Assert.NotNull(api.gameManager);
        Assert.NotNull(api.statsManager);
        Assert.NotNull(api.local);
        Assert.NotNull(api.playerActions);
    }
}

using System.Linq;
using Dollhouse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InGameMenusTests
{
    [Fact]
    public void CaseFileOpensAndClosesBackToTheGameOrOnToTheLevelsEnd()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder());
        ProfilerUIController caseFile = api.UI.profiler;
        CanvasGroup canvas = (CanvasGroup)SceneObjects.Get(caseFile, "profilerCanvas");

        api.localPlayer.StartInGameMenu(GameState.Profiler);
        Settle(api, GameState.Profiler, "the case file did not open");
        Assert.True(caseFile.gameObject.activeSelf);
        Assert.Equal(1f, canvas.alpha);
        Assert.True(api.localPlayer.paused);

        caseFile.BackButtonClick();
        Settle(api, GameState.InGame, "the case file's back button did not return to the game");
        Assert.False(caseFile.gameObject.activeSelf);
        Assert.False(api.localPlayer.paused);

        // Closing it forward (below the last level) wins the level.
        api.localPlayer.StartInGameMenu(GameState.Profiler);
        Settle(api, GameState.Profiler, "the case file did not open again");
        caseFile.CloseButtonClick();
        Booted.RunUntil(() => api.gameState == GameState.Transition, "closing the case file did not end the level");
        Assert.False(caseFile.gameObject.activeSelf);
    }

    [Fact]
    public void MovieEditorBuildsAndSavesAMovieThatTheTheatreListsAfterTheGamesEnd()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = InLevel(folder);
        api.levelProgress.recordingsCollected.AddRange(new[]
        {
            Clip(5, KillableCharType.Katherine, RecordingProcessedState.Unprocessed),
            Clip(0, KillableCharType.Alice, RecordingProcessedState.Cleanse),
            Clip(1, KillableCharType.Dahlia, RecordingProcessedState.Blacklisted),
            Clip(2, KillableCharType.Ivy, RecordingProcessedState.Purified),
        });

        api.localPlayer.StartInGameMenu(GameState.MovieEditor);
        Settle(api, GameState.MovieEditor, "the movie editor did not open");
        MovieEditorControllerV2 editor = api.UI.movieEditor;
        // The editor lists the processed clips only: Alice, Dahlia, Ivy.
        editor.TargetAddClipSelected(0);
        editor.TargetAddClipSelected(2);
        editor.TargetAddClipSelected(1);
        editor.TargetTransitionButtonPressed(0);
        editor.TargetCutPositionButtonPressed(2);
        editor.TargetCutPositionButtonPressed(2);
        editor.SaveMovie();

        MovieSaveData movie = api.progressData.currentMovieSave;
        Assert.Equal(new[] { 0, 2, -1, -1, -1 }, movie.clipNumbers.Take(5));
        Assert.Equal(new[] { KillableCharType.Alice, KillableCharType.Ivy }, movie.killableTypes.Take(2));
        Assert.Equal(MovieTransitions.FADE_BLACK, movie.transitions[0]);
        Assert.Equal(new[] { MovieCutPositions.FRONT, MovieCutPositions.BACK, MovieCutPositions.FRONT }, movie.cutPositions.Take(3));

        editor.BackButtonPressed();
        Settle(api, GameState.InGame, "the movie editor's back button did not return to the game");
        Assert.False(editor.gameObject.activeSelf);

        // The game's end keeps the movie with the saves; the theatre of the next start lists it.
        api.gameManager.OnWinGame();
        Assert.Contains(movie, api.saveWrapper.movies);
        Booted.RunUntil(() => ProgressDataManager.LoadPlayerProgressData(out _).movies.Count == 1, "the movie was not saved", 1800);

        api = Booted.MainMenu(folder);
        MenuGUIController menu = api.UI.mainMenu;
        var grid = (MenuGUIController.TheatreUIElements[])SceneObjects.Get(menu, "theatreElements");
        menu.MoveToTargetMenu("MAIN");
        menu.MoveToTargetMenu("LIBRARY");
        Assert.Equal(1f, grid[0].grouping.alpha);
        Assert.Equal(0f, grid[1].grouping.alpha);
        Assert.Equal(new[] { 0, 2, -1 }, api.saveWrapper.movies[0].clipNumbers.Take(3));
    }

    [Fact]
    public void PhotoModeShowsAndHidesItsPanel()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder());
        PhotoModeController photo = api.UI.photo;
        CanvasGroup panel = (CanvasGroup)SceneObjects.Get(photo, "photoCanvas");

        api.localPlayer.StartInGameMenu(GameState.PhotoMode);
        Settle(api, GameState.PhotoMode, "photo mode did not open");
        Assert.True(photo.GetComponent<Canvas>().enabled);
        Booted.RunUntil(() => panel.alpha == 1f, "the photo panel did not show");

        api.localPlayer.StopInGameMenu(GameState.PhotoMode);
        Settle(api, GameState.InGame, "photo mode did not close");
        Assert.Equal(0f, panel.alpha);
        Assert.False(api.localPlayer.paused);
    }

    [Fact]
    public void SafeRoomLoadoutOpensOnTheGamesLoadoutAndClosesBackToTheGame()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder());
        Dollhouse.LoadoutMenu.LoadoutMenuController loadout = api.UI.loadout;

        api.localPlayer.StartInGameMenu(GameState.LoadoutMenu);
        Settle(api, GameState.LoadoutMenu, "the loadout did not open");
        Assert.True(loadout.gameObject.activeSelf);
        Assert.NotNull(api.progressData.equippedUpgrades);

        api.localPlayer.StopInGameMenu(GameState.LoadoutMenu);
        Settle(api, GameState.InGame, "the loadout did not close");
        Assert.False(loadout.gameObject.activeSelf);
        Assert.False(api.localPlayer.paused);
    }

    [Fact]
    public void DeathScreenFadesInAndRetryRestartsTheLevel()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder());
        DeathCanvasController death = api.UI.deathUI;
        CanvasGroup canvas = (CanvasGroup)SceneObjects.Get(death, "deathCanvas");

        api.localPlayer.StartInGameMenu(GameState.DeathUI);
        Settle(api, GameState.DeathUI, "the death screen did not open");
        Booted.RunUntil(() => canvas.alpha == 1f, "the death screen did not fade in");
        Assert.True(api.localPlayer.paused);

        death.RetryButtonPress();
        Assert.Equal(GameState.Transition, api.gameState);
        Booted.RunUntil(() => !death.gameObject.activeSelf, "the death screen did not close");
        Assert.Equal(0f, canvas.alpha);
    }

    [Fact]
    public void LosingFocusPausesSinglePlayerAndRegainingItResumesOnlyInGame()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder());

        EngineLoop.Broadcast("OnApplicationFocus", false);
        Assert.True(api.localPlayer.paused);
        EngineLoop.Broadcast("OnApplicationFocus", true);
        Assert.False(api.localPlayer.paused);

        // In a menu the game stays paused when focus comes back.
        api.localPlayer.StartInGameMenu(GameState.Profiler);
        Settle(api, GameState.Profiler, "the case file did not open");
        EngineLoop.Broadcast("OnApplicationFocus", false);
        EngineLoop.Broadcast("OnApplicationFocus", true);
        Assert.True(api.localPlayer.paused);
    }

    [Fact]
    public void PauseMenuOpensOnItsHubWithThePlayersItemsAndEscapeLeavesAPageBeforeTheMenu()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), level =>
        {
            level.progressData.curKeys = 2;
            TestPlayer.Spawn(level);
        });
        PauseMenuController pause = api.UI.pauseMenu;
        CanvasGroup hub = (CanvasGroup)SceneObjects.Get(pause, "threeTabSection");
        CanvasGroup loadout = (CanvasGroup)SceneObjects.Get(pause, "loadoutSection");

        api.localPlayer.StartInGameMenu(GameState.PauseMenu);
        Settle(api, GameState.PauseMenu, "the pause menu did not open");
        Assert.True(pause.gameObject.activeSelf);
        Assert.Equal(1f, pause.pauseMenu.alpha);
        Assert.Equal(1f, hub.alpha);
        Assert.True(api.localPlayer.paused);
        // The loadout counts come from the player's state, seeded from the progress.
        Assert.Equal("2/" + api.progressData.maxKeys, pause.keysCounterText.text);

        // Escape on a page goes back to the hub; on the hub it closes the menu.
        pause.ShowFlowMenu(1);
        pause.EscButtonPress();
        Assert.Equal(1f, hub.alpha);
        Assert.Equal(0f, loadout.alpha);
        EngineLoop.Run(30);
        Assert.Equal(GameState.PauseMenu, api.gameState);

        pause.EscButtonPress();
        Settle(api, GameState.InGame, "escape on the hub did not close the pause menu");
        Assert.False(pause.gameObject.activeSelf);
        Assert.Equal(0f, pause.pauseMenu.alpha);
        Assert.False(api.localPlayer.paused);
    }

    [Fact]
    public void PhotoModeFromThePauseMenuGoesBackToItOnSubmit()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), level => TestPlayer.Spawn(level));
        PauseMenuController pause = api.UI.pauseMenu;
        PhotoModeController photo = api.UI.photo;
        CanvasGroup panel = (CanvasGroup)SceneObjects.Get(photo, "photoCanvas");
        api.localPlayer.StartInGameMenu(GameState.PauseMenu);
        Settle(api, GameState.PauseMenu, "the pause menu did not open");

        pause.ShowPhotoMode();
        Assert.False(pause.gameObject.activeSelf);
        Settle(api, GameState.PhotoMode, "photo mode did not open from the pause menu");
        Booted.RunUntil(() => panel.alpha == 1f, "the photo panel did not show");
        Assert.True(api.localPlayer.paused);

        photo.OnPhotoModeSubmit();
        Assert.Equal(0f, panel.alpha);
        Settle(api, GameState.PauseMenu, "photo mode's submit did not return to the pause menu");
        Assert.True(pause.gameObject.activeSelf);
        Assert.Equal(1f, pause.pauseMenu.alpha);
        Assert.True(api.localPlayer.paused);
    }

    [Fact]
    public void MovieSubmissionScoresThePlaythroughAndEachReviewPageGivesItsExpOnceBeforeTheLevelEnds()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), level => TestPlayer.Spawn(level));
        api.levelProgress.recordingsCollected.AddRange(new[]
        {
            Clip(0, KillableCharType.Alice, RecordingProcessedState.Cleanse),
            Clip(1, KillableCharType.Dahlia, RecordingProcessedState.Blacklisted),
            Clip(2, KillableCharType.Ivy, RecordingProcessedState.Purified),
        });
        api.localPlayer.StartInGameMenu(GameState.MovieEditor);
        Settle(api, GameState.MovieEditor, "the movie editor did not open");
        MovieEditorControllerV2 editor = api.UI.movieEditor;
        editor.TargetAddClipSelected(0);
        editor.TargetAddClipSelected(1);

        // A blacklisted clip gives no enhancement; the ratings: clips and clues at the lowest tier,
        // no kills and no hints at the highest.
        editor.SubmitButtonPressed();
        Assert.Equal(new[] { Dollhouse.AI.MonsterScareType.Alice }, api.progressData.enhancements);
        Assert.Equal(new[] { 0, 0, 2, 2 }, api.levelProgress.ratings);

        Button next = (Button)SceneObjects.Get(editor, "submitCurseContinueButton");
        Booted.RunUntil(() => next.gameObject.activeSelf, "the submission did not offer to continue");
        editor.SubmissionContinueButtonClick();
        EngineLoop.Run(30);
        editor.EnhSkipButtonPressed();
        editor.EnhNextButtonPressed();
        // Tier factors 0.5, 0.5, 1.5, 1.5 of 150 EXP, each page once, also when paged back.
        Booted.RunUntil(() => api.statsManager.exp == 75, "the first review page gave no EXP");
        for (int i = 0; i < 3; i++)
        {
            editor.ReviewNextButtonPressed();
        }
        editor.ReviewPreviousButtonPressed();
        editor.ReviewNextButtonPressed();
        EngineLoop.Run(30);
        Assert.Equal(600, api.statsManager.exp);

        editor.ReviewDoneButtonPressed();
        Booted.RunUntil(() => api.gameState == GameState.Transition, "the review's end did not end the level", 1200);
        Assert.False(editor.gameObject.activeSelf);
    }

    /// <summary>
    /// Boots, starts single player, does the level load's part (levelLoad: spawning the player)
    /// and raises the level's fade-in as the level load does.
    /// </summary>
    private static DollhouseAPI InLevel(string folder, System.Action<DollhouseAPI> levelLoad = null)
    {
        DollhouseAPI api = Booted.MainMenu(folder);
        api.gameManager.BoltStartSinglePlayer();
        // The level load starts once the local server is up; the fade-in comes after its loading
        // screen is in.
        Booted.RunUntil(() => BoltNetwork.IsServer && InTransition(api), "the level load did not start");
        Booted.RunUntil(() => !InTransition(api), "the loading screen did not come in");
        levelLoad?.Invoke(api);
        api.LevelFadeIn();
        Settle(api, GameState.InGame, "the level did not fade in");
        return api;
    }

    /// <summary>Runs until the state is reached and the menu transition has finished.</summary>
    private static void Settle(DollhouseAPI api, GameState state, string what)
    {
        Booted.RunUntil(() => api.gameState == state && !InTransition(api), what);
    }

    private static bool InTransition(DollhouseAPI api)
    {
        return (bool)SceneObjects.Get(api.UI, "inTransition");
    }

    private static Recording Clip(int id, KillableCharType type, RecordingProcessedState state)
    {
        return new Recording { id = id, name = type + " " + id, type = type, state = state, resourcePath = "Recordings/" + type + id };
    }
}

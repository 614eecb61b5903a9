using System.Collections.Generic;
using System.Linq;
using Dollhouse;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class InGameMenusTests
{
    [Fact]
    public void CaseFileOpensAndClosesBackToTheGameOrItsLinesOnTheBoardEndTheLevel()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), CollectedSave);
        ProfilerUIController caseFile = api.UI.profiler;
        CanvasGroup canvas = (CanvasGroup)SceneObjects.Get(caseFile, "profilerCanvas");
        // Hidden from the boot until it is opened.
        Assert.Equal(0f, canvas.alpha);

        api.localPlayer.StartInGameMenu(GameState.Profiler);
        Settle(api, GameState.Profiler, "the case file did not open");
        Assert.True(caseFile.gameObject.activeSelf);
        Assert.Equal(1f, canvas.alpha);
        Assert.True(api.localPlayer.paused);
        // Nothing checked yet: no finished stamp.
        Assert.Equal(Color.clear, ((Image)SceneObjects.Get(caseFile, "finishedStamp")).color);
        // The back button asks first; the prompt's back returns to the case file, its default leaves.
        Button back = (Button)SceneObjects.Get(caseFile, "backSelectable");
        CanvasGroup prompt = (CanvasGroup)SceneObjects.Get(caseFile, "continueSection");
        Click(back);
        Assert.Equal(1f, prompt.alpha);
        Click(prompt.transform.Find("Back").GetComponent<Button>());
        Assert.Equal(0f, prompt.alpha);
        Assert.Equal(GameState.Profiler, api.gameState);

        Click(back);
        Click((Button)SceneObjects.Get(caseFile, "continueDefaultSelect"));
        Settle(api, GameState.InGame, "the case file's back button did not return to the game");
        Assert.False(caseFile.gameObject.activeSelf);
        Assert.False(api.localPlayer.paused);

        // Each line dragged onto its slot, checked, and closed forward (below the last level)
        // wins the level.
        api.localPlayer.StartInGameMenu(GameState.Profiler);
        Settle(api, GameState.Profiler, "the case file did not open again");
        // The first line is selected, and names the interact button's action.
        Assert.Equal(api.local.GetStringValue("selectbutton", "SELECT"), ((Text)SceneObjects.Get(caseFile, "interactButtonText")).text);
        var clues = (List<CollectedClue>)SceneObjects.Get(caseFile, "cluesCollected");
        var slots = (List<ProfilerButtonController>)SceneObjects.Get(caseFile, "profilerDrawingBoardOptions");
        Button[] lines = (Button[])SceneObjects.Get(caseFile, "cluesAvailableButton");
        for (int i = 0; i < clues.Count; i++)
        {
            Drag(lines[i], slots[clues[i].index]);
            Assert.Equal(clues[i].index, clues[i].placementID);
        }
        Click((Button)SceneObjects.Get(caseFile, "checkCluesButton"));
        Button close = (Button)SceneObjects.Get(caseFile, "closeSelectable");
        Booted.RunUntil(() => close.gameObject.activeInHierarchy, "the check did not offer to close");
        Assert.True(api.levelProgress.proCom);
        // Right at the first check: the top tier's three tokens, each worth 50 EXP.
        Assert.Equal("x3", ((Text)SceneObjects.Get(caseFile, "tokenRewardText")).text);
        Assert.Equal(150, api.statsManager.exp);
        Click(close);
        Booted.RunUntil(() => api.gameState == GameState.Transition, "closing the case file did not end the level");
        Assert.False(caseFile.gameObject.activeSelf);
    }

    [Fact]
    public void MovieEditorBuildsAndSavesAMovieThatTheTheatreListsAfterTheGamesEnd()
    {
        string folder = Booted.NewSaveFolder();
        // The level's cutting room builds the bonus goals before the editor opens.
        DollhouseAPI api = InLevel(folder, level => Assert.True(level.UI.movieEditor.InitializeBonusRequirements()));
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
        var clips = (MovieEditorClipUIComponents[])SceneObjects.Get(editor, "clipComponents");
        Click(clips[0].clipButton);
        Click(clips[2].clipButton);
        Click(clips[1].clipButton);
        // A pointer over a clip shows its settings.
        Hover(clips[0].clipButton);
        Click(clips[0].settingLayer.transform.Find("Transition").GetComponent<Button>());
        Hover(clips[2].clipButton);
        Button cut = clips[2].settingLayer.transform.Find("CutPosition").GetComponent<Button>();
        Click(cut);
        Click(cut);
        // A blacklisted clip's title says so; the goal is shown in words (a raw id holds a '_').
        Hover(clips[1].clipButton);
        Assert.Equal(api.local.GetStringValue("enhblacklistedname"), ((Text)SceneObjects.Get(editor, "enhClipTitleText")).text);
        Text goal = ((Text[])SceneObjects.Get(editor, "bonusRequirementText"))[0];
        Assert.NotEmpty(goal.text);
        Assert.DoesNotContain("_", goal.text);
        editor.SaveMovie();
        // Play shows stop in its place, stop shows play again.
        GameObject play = (GameObject)SceneObjects.Get(editor, "playButton");
        GameObject stop = (GameObject)SceneObjects.Get(editor, "stopButton");
        Click(play.GetComponent<Button>());
        Assert.False(play.activeSelf);
        Assert.True(stop.activeSelf);
        EngineLoop.Run(10);
        Click(stop.GetComponent<Button>());
        Assert.True(play.activeSelf);
        Assert.False(stop.activeSelf);

        MovieSaveData movie = api.progressData.currentMovieSave;
        Assert.Equal(new[] { 0, 2, -1, -1, -1 }, movie.clipNumbers.Take(5));
        Assert.Equal(new[] { KillableCharType.Alice, KillableCharType.Ivy }, movie.killableTypes.Take(2));
        Assert.Equal(MovieTransitions.FADE_BLACK, movie.transitions[0]);
        Assert.Equal(new[] { MovieCutPositions.FRONT, MovieCutPositions.BACK, MovieCutPositions.FRONT }, movie.cutPositions.Take(3));

        // Left while the movie plays, the editor opened again plays it again.
        Click(play.GetComponent<Button>());
        Click(editor.transform.Find("Back").GetComponent<Button>());
        Click((Button)SceneObjects.Get(editor, "continueDefaultSelectable"));
        Settle(api, GameState.InGame, "the movie editor's back button did not return to the game");
        api.localPlayer.StartInGameMenu(GameState.MovieEditor);
        Settle(api, GameState.MovieEditor, "the movie editor did not open again");
        Click(play.GetComponent<Button>());
        Assert.False(play.activeSelf);

        // Back asks first; the prompt's default leaves.
        Click(editor.transform.Find("Back").GetComponent<Button>());
        Click((Button)SceneObjects.Get(editor, "continueDefaultSelectable"));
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
    public void ANewGameWithAStoryClickGoesIntoTheLevelWherePhotoModeOpensAndLeavesToThePauseMenu()
    {
        DollhouseAPI api = Booted.MainMenu();
        MainMenuTests.CloseFirstTimeBrightness();
        MainMenuTests.Click(CampaignTests.OpenCampaign(api).campaignButtons[1]);
        CanvasGroup wrapper = api.UI.loadingScreen.transform.Find("storySelectorWrapper").GetComponent<CanvasGroup>();
        Booted.RunUntil(() => wrapper.alpha == 1f, "the story selector did not fade in");
        CampaignTests.ClickStory(api, 1);
        Booted.RunUntil(() => SceneManager.GetSceneByName("Theme_House").isLoaded && !InTransition(api), "the load did not reach the level", 1200);
        TestPlayer.Spawn(api);
        api.LevelFadeIn();
        Settle(api, GameState.InGame, "the level did not fade in");

        PhotoModeController photo = api.UI.photo;
        CanvasGroup panel = (CanvasGroup)SceneObjects.Get(photo, "photoCanvas");
        api.localPlayer.StartInGameMenu(GameState.PhotoMode);
        Settle(api, GameState.PhotoMode, "photo mode did not open");
        Assert.True(photo.GetComponent<Canvas>().enabled);
        Booted.RunUntil(() => panel.alpha == 1f, "the photo panel did not show");

        // Leaving photo mode's button goes to the pause menu.
        EventSystem.current.SetSelectedGameObject(null);
        Assert.Equal(0f, panel.alpha);
        Settle(api, GameState.PauseMenu, "leaving photo mode did not open the pause menu");
        Assert.True(api.localPlayer.paused);
    }

    [Fact]
    public void SafeRoomLoadoutOpensOnTheGamesLoadoutEquipsADoodleAndClosesBackToTheGame()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder());
        Dollhouse.LoadoutMenu.LoadoutMenuController loadout = api.UI.loadout;

        api.localPlayer.StartInGameMenu(GameState.LoadoutMenu);
        Settle(api, GameState.LoadoutMenu, "the loadout did not open");
        Assert.True(loadout.gameObject.activeSelf);
        Assert.NotNull(api.progressData.equippedUpgrades);

        // A new campaign has no doodle equipped: the slot holds the first one and opens the picker.
        var picker = loadout.GetComponentInChildren<Dollhouse.LoadoutMenu.LoadoutMenuDoodle>(true);
        Click(loadout.transform.Find("Doodle").GetComponent<Button>());
        Assert.True(picker.gameObject.activeSelf);
        Doodle second = api.upgradeData.playerDoodles[1];
        Click(picker.GetComponentsInChildren<Dollhouse.LoadoutMenu.LoadoutMenuDoodleButton>().Single(c => c.data == second && c.name != "Doodle").GetComponent<Button>());
        Booted.RunUntil(() => !picker.gameObject.activeSelf, "the picker did not close");
        Assert.Equal(new List<int> { 1 }, api.progressData.equippedDoodles);

        Click(loadout.transform.Find("Back").GetComponent<Button>());
        Settle(api, GameState.InGame, "the loadout's back did not close it");
        Assert.False(loadout.gameObject.activeSelf);
        Assert.False(api.localPlayer.paused);
    }

    [Theory]
    [InlineData("deathCanvas/firstButton", 0)]
    [InlineData("deathCanvas/GiveUp", 1)]
    public void DeathScreenFadesInAndRetryRestartsTheLevelOrGiveUpWinsIt(string button, int level)
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder());
        DeathCanvasController death = api.UI.deathUI;
        CanvasGroup canvas = (CanvasGroup)SceneObjects.Get(death, "deathCanvas");

        api.localPlayer.StartInGameMenu(GameState.DeathUI);
        Settle(api, GameState.DeathUI, "the death screen did not open");
        Booted.RunUntil(() => canvas.alpha == 1f, "the death screen did not fade in");
        Assert.True(api.localPlayer.paused);

        Click(death.transform.Find(button).GetComponent<Button>());
        Assert.Equal(GameState.Transition, api.gameState);
        Booted.RunUntil(() => !death.gameObject.activeSelf, "the death screen did not close");
        Assert.Equal(0f, canvas.alpha);
        Booted.RunUntil(() => api.progressData.curLevel == level && api.gameManager.IsLoading, "the level did not load again");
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
    public void PauseMenuOpensOnItsHubWithThePlayersItemsItsButtonsOpenAndLeaveItsPagesAndQuitReturnsToTheMainMenu()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), level =>
        {
            level.progressData.curKeys = 2;
            level.progressData.enhancements.Add(Dollhouse.AI.MonsterScareType.Alice);
            level.progressData.equippedUpgrades.keyAugments.Add(0);
            System.Array.Fill(level.saveWrapper.pickupsCollected, true);
            level.progressData.evidenceList.Add(new DetectiveProgress(DetectionTypes.MANNI_1, 0));
            level.progressData.evidenceList.Add(new DetectiveProgress(DetectionTypes.MANNI_2, 0));
            CollectedSave(level);
            TestPlayer.Spawn(level);
        });
        PauseMenuController pause = api.UI.pauseMenu;
        CanvasGroup hub = (CanvasGroup)SceneObjects.Get(pause, "threeTabSection");
        CanvasGroup loadout = (CanvasGroup)SceneObjects.Get(pause, "loadoutSection");
        var tabs = (Selectable[])SceneObjects.Get(pause, "threeTabButtons");

        api.localPlayer.StartInGameMenu(GameState.PauseMenu);
        Settle(api, GameState.PauseMenu, "the pause menu did not open");
        Assert.True(pause.gameObject.activeSelf);
        Assert.Equal(1f, pause.pauseMenu.alpha);
        Assert.Equal(1f, hub.alpha);
        Assert.True(api.localPlayer.paused);
        // The loadout counts come from the player's state, seeded from the progress.
        Assert.Equal("2/" + api.progressData.maxKeys, pause.keysCounterText.text);

        // A tab opens its page; on the loadout page a selected slot and a clicked card show their details.
        Click(tabs[0]);
        Assert.Equal(1f, loadout.alpha);
        Assert.Equal(0f, hub.alpha);
        pause.loadoutIconSlots[0].GetComponent<Button>().Select();
        Assert.Equal("KEY UPGRADE 1", ((Text)SceneObjects.Get(pause, "loadoutTitleText")).text);
        Click(pause.transform.Find("loadoutSection/EnhancementCard 0").GetComponent<Button>());
        Assert.Equal(1f, ((CanvasGroup)SceneObjects.Get(pause, "enhCardSection")).alpha);

        // Back on a page goes back to the hub; on the hub it closes the menu.
        Click(pause.defaultBackSelectable);
        Assert.Equal(1f, hub.alpha);
        Assert.Equal(0f, loadout.alpha);

        // On the collectibles page a row pressed shows its item and the list scrolls to it.
        Click(tabs[1]);
        RectTransform list = (RectTransform)SceneObjects.Get(pause, "collectibleDisplaySpace");
        Button row = list.GetChild(7).GetComponent<Button>();
        row.OnPointerDown(new PointerEventData(EventSystem.current));
        Click(row);
        Assert.Equal(api.local.GetStringValue("pickup7"), ((Text)SceneObjects.Get(pause, "collectibleInfoTitleText")).text);
        Assert.Equal(300f, list.anchoredPosition.y);
        // The next types list the stations, a recording of each persona, no clue, the tape and the
        // photo, each showing its first item.
        Button next = pause.transform.Find("CollectibleButtonSet/Next").GetComponent<Button>();
        var rows = (List<Button>)SceneObjects.Get(pause, "collectibleItemsUI");
        Text body = (Text)SceneObjects.Get(pause, "collectibleInfoBodyText");
        Click(next);
        Assert.Equal(3, rows.Count);
        Assert.Equal(string.Format(api.local.GetStringValue("station0_desc"), 50), body.text);
        Booted.RunUntil(() => SceneObjects.Get(pause, "recordingsAsyncIEnu") == null, "the recordings did not load");
        Click(next);
        Assert.Equal(7, rows.Count);
        rows[2].OnPointerDown(new PointerEventData(EventSystem.current));
        Click(rows[2]);
        Assert.Equal(string.Format(api.local.GetStringValue("Memories_Generic"), "Dahlia"), body.text);
        Click(next);
        Click(next);
        Assert.Equal(api.local.GetStringValue("ETR_002"), ((Text)SceneObjects.Get(pause, "collectibleInfoTitleText")).text);
        Click(next);
        Assert.Equal(string.Format(api.local.GetStringValue("Photos_Generic"), "Dahlia"), body.text);
        Click(pause.defaultBackSelectable);

        // On the evidence page the next type lists the mannequins found, a row shows its item.
        Click(tabs[2]);
        Click(pause.transform.Find("EvidenceButtonSet/Next").GetComponent<Button>());
        var manni = (EvidenceUIData[])SceneObjects.Get(pause, "evidenceDataManni");
        Click(((Button[])SceneObjects.Get(pause, "evidenceItemButton"))[1]);
        Assert.NotNull(manni[1].splash);
        Assert.Same(manni[1].splash, ((Image)SceneObjects.Get(pause, "targetSplash")).sprite);
        Click(pause.defaultBackSelectable);
        EngineLoop.Run(30);
        Assert.Equal(GameState.PauseMenu, api.gameState);

        // The options open over the menu and their back returns to it.
        Click(pause.optionButton);
        Assert.Equal(0f, pause.pauseMenu.alpha);
        Assert.Equal(1f, ((CanvasGroup)SceneObjects.Get(api.UI.options, "optionCanvas")).alpha);
        Click(api.UI.options.transform.Find("Page main/Back").GetComponent<Button>());
        Booted.RunUntil(() => pause.pauseMenu.alpha == 1f, "the options' back did not return to the pause menu");
        Assert.Equal(0f, ((CanvasGroup)SceneObjects.Get(api.UI.options, "optionCanvas")).alpha);
        Click(pause.transform.Find("Reset").GetComponent<Button>());
        Assert.Equal(SceneObjects.Get(pause, "selectingAudioClip"), pause.pauseMenuSoundSource.clip);

        Click(pause.defaultBackSelectable);
        Settle(api, GameState.InGame, "the back button on the hub did not close the pause menu");
        Assert.False(pause.gameObject.activeSelf);
        Assert.Equal(0f, pause.pauseMenu.alpha);
        Assert.False(api.localPlayer.paused);

        // Quitting unloads the level (the map is reset, the theme unloaded, the local server shut)
        // and brings the main menu back on its main page.
        api.localPlayer.StartInGameMenu(GameState.PauseMenu);
        Settle(api, GameState.PauseMenu, "the pause menu did not open again");
        Click(pause.transform.Find("Quit").GetComponent<Button>());
        Booted.RunUntil(() => api.gameState == GameState.InMainMenu, "quitting did not bring the main menu back");
        Assert.False(BoltNetwork.IsRunning);
        Assert.Equal(1f, MainMenuTests.Page(api.UI.mainMenu, MenuPagesID.MAIN).centerSection.alpha);
        Assert.True(api.gameManager.sceneControls.mainMenuCam.gameObject.activeInHierarchy);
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

        Click(pause.transform.Find("PhotoMode").GetComponent<Button>());
        Assert.False(pause.gameObject.activeSelf);
        Settle(api, GameState.PhotoMode, "photo mode did not open from the pause menu");
        Booted.RunUntil(() => panel.alpha == 1f, "the photo panel did not show");
        Assert.True(api.localPlayer.paused);

        Click((Button)SceneObjects.Get(photo, "defaultSelect"));
        Assert.Equal(0f, panel.alpha);
        // Leaving before the hint's timer ends still switches the photo canvas off.
        Assert.False(photo.GetComponent<Canvas>().enabled);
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
        var clips = (MovieEditorClipUIComponents[])SceneObjects.Get(editor, "clipComponents");
        Click(clips[0].clipButton);
        Click(clips[1].clipButton);

        // A blacklisted clip gives no enhancement; the ratings: clips and clues at the lowest tier,
        // no kills and no hints at the highest.
        Click(editor.transform.Find("Submit").GetComponent<Button>());
        Click((Button)SceneObjects.Get(editor, "proceedDefaultSelectable"));
        Assert.Equal(new[] { Dollhouse.AI.MonsterScareType.Alice }, api.progressData.enhancements);
        Assert.Equal(new[] { 0, 0, 2, 2 }, api.levelProgress.ratings);

        Button next = (Button)SceneObjects.Get(editor, "submitCurseContinueButton");
        Booted.RunUntil(() => next.gameObject.activeSelf, "the submission did not offer to continue");
        Click(next);
        EngineLoop.Run(30);
        Click((Button)SceneObjects.Get(editor, "enhSkipButton"));
        var cards = (EnhancementCardUI[])SceneObjects.Get(editor, "cards");
        Click(cards[0].GetComponent<Button>());
        Booted.RunUntil(() => cards[0].transform.localEulerAngles.y == 0f, "the card did not flip");
        Button enhNext = (Button)SceneObjects.Get(editor, "enhContButton");
        Booted.RunUntil(() => enhNext.IsInteractable(), "the enhancements did not offer to go on");
        Click(enhNext);
        // Tier factors 0.5, 0.5, 1.5, 1.5 of 150 EXP, each page once, also when paged back.
        Booted.RunUntil(() => api.statsManager.exp == 75, "the first review page gave no EXP");
        foreach (string page in new[] { "ReviewNext", "ReviewNext", "ReviewNext", "ReviewPrevious", "ReviewNext", "ReviewDone" })
        {
            Button button = editor.transform.Find(page).GetComponent<Button>();
            Booted.RunUntil(() => button.gameObject.activeInHierarchy, "the review did not offer " + page);
            Click(button);
        }
        Assert.Equal(600, api.statsManager.exp);

        Booted.RunUntil(() => api.gameState == GameState.Transition, "the review's end did not end the level", 1200);
        Assert.False(editor.gameObject.activeSelf);
    }

    [Fact]
    public void AnActivatedPuzzleHintIsOnTheInteractiveLayerAgain()
    {
        Booted.MainMenu();
        GameObject go = new GameObject("PuzzleHint");
        PuzzleHintController hint = go.AddComponent<PuzzleHintController>();
        GameObject model = new GameObject("Model");
        model.AddComponent<MeshRenderer>();
        model.transform.SetParent(go.transform, false);
        EngineLoop.Step();
        Assert.Equal(LayerMask.NameToLayer("Default"), model.layer);

        hint.Activate();
        Assert.Equal(LayerMask.NameToLayer("Interactive"), go.layer);
        Assert.Equal(LayerMask.NameToLayer("Interactive"), model.layer);
    }

    [Fact]
    public void TheHUDSetsUpOnTheLevelLoadAndShowsItsCounterStatusEffectAbilityPageObjectiveAndHint()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), LevelLoadsPlayerMenusAndHUD);
        GUIControllerV2 hud = api.UI.hudDisplay;
        IPlayerState state = api.localPlayerEntity.GetState<IPlayerState>();

        // A clue picked up: its counter, then its header.
        state.cluesCollected = 1;
        Text header = (Text)SceneObjects.Get(hud, "headerTextClues");
        Booted.RunUntil(() => header.text == "CLUES", "the clue header did not show");
        // A status effect shows its text in the first slot.
        hud.ShowTargetStatusEffect("Slowed", 5f, StatusEffectType.SLOWED);
        EngineLoop.Run(2);
        Assert.Equal(api.local.GetStringValue("status_slowed"), ((Text[])SceneObjects.Get(hud, "statusEffectText"))[0].text);
        // Scrolling to the doodles puts their marker in the centre and names the player's doodles.
        state.categoryFocusID = (int)HudFocusType.Doodles;
        EngineLoop.Run(2);
        var marks = (Image[])SceneObjects.Get(hud, "abilityTypeIcon");
        Assert.Same(((GUIAbilityMarker[])SceneObjects.Get(hud, "abilityMarkers"))[1].iconSprite, marks[1].sprite);
        Assert.Equal(api.local.GetStringValue("doodle_0"), ((GUIControllerV2.AbilitiesUIIcon[])SceneObjects.Get(hud, "abilitiesIcons"))[0].nameText.text);
        // An objective and a hint show their translated texts.
        hud.ShowTargetObjective("findescape");
        hud.ShowMessageHint("sprint");
        EngineLoop.Run(60);
        Assert.Equal(api.local.GetStringValue("objective_findescape"), ((Text)SceneObjects.Get(hud, "objectiveText")).text);
        Assert.Equal(api.local.GetStringValue("hint_sprint").ToUpper(), ((TMPro.TextMeshProUGUI)SceneObjects.Get(hud, "hintMsgText")).text);
        // An objective queued while the shown one is hidden follows it; clearing the objectives
        // during its start stops it.
        CanvasGroup objective = (CanvasGroup)SceneObjects.Get(hud, "objectiveWrapper");
        hud.QueueObjective("exposeit");
        hud.HideObjective();
        Booted.RunUntil(() => objective.alpha == 0f, "the objective did not hide");
        Booted.RunUntil(() => objective.alpha == 1f, "the queued objective did not start");
        hud.ClearObjectives();
        EngineLoop.Run(300);
        Assert.Equal(0f, objective.alpha);
        Assert.Equal(string.Empty, ((Text)SceneObjects.Get(hud, "objectiveText")).text);
    }

    [Fact]
    public void AChasesMusicPulsesTheDangerCameraUntilTheChaseEnds()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), level => TestPlayer.Spawn(level));
        // The pursuer the swarm focuses on, at the player (the level's monsters are its assets).
        GameObject monster = new GameObject("Monster");
        monster.SetActive(false);
        monster.transform.SetParent(api.localPlayerEntity.transform, false);
        Dollhouse.AI.MonsterAIController pursuer = monster.AddComponent<Dollhouse.AI.MonsterAIController>();
        pursuer.motionController = monster.AddComponent<Dollhouse.AI.MonsterAnimationController>();
        SceneObjects.Set(api.swarmManager, "_focus", pursuer);
        var danger = (RainCameraController)SceneObjects.Get(api.ambientMusic, "dangerSenseCam");
        Camera camera = danger.GetComponent<Camera>();
        Assert.False(camera.enabled);

        api.ambientMusic.OnChaseEnter(false);
        EngineLoop.Run(10);
        Assert.True(camera.enabled);
        float alpha = danger.Alpha;
        EngineLoop.Run(10);
        Assert.InRange(danger.Alpha, 0.4f, 0.6f);
        Assert.NotEqual(alpha, danger.Alpha);

        api.ambientMusic.OnChaseExit();
        Booted.RunUntil(() => !camera.enabled, "the danger camera did not turn off after the chase");
    }

    [Fact]
    public void AnIdlePickupFarFromThePlayersFreezesAndThawsWithItsPhysicsWhenOneComesNear()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), level => TestPlayer.Spawn(level));
        // The level load marks the level loaded after its fade-in.
        SceneObjects.Set(api.gameManager, "_levelLoaded", true);
        SceneObjects.Set(api.features, "_freezeFarEntities", true);
        GameObject prefab = new GameObject("Pickup");
        prefab.SetActive(false);
        prefab.AddComponent<Rigidbody>().useGravity = false;
        prefab.AddComponent<Dollhouse.PickupOptimizer>();
        BoltEntity pickup = BoltNetwork.Instantiate(prefab, new Vector3(1000f, 0f, 0f), Quaternion.identity);
        Rigidbody body = pickup.GetComponent<Rigidbody>();
        Booted.RunUntil(() => pickup.isFrozen && body.isKinematic, "the far pickup did not freeze", 1200);

        pickup.transform.position = api.localPlayerEntity.transform.position;
        EngineLoop.Run(2);
        Assert.False(pickup.isFrozen);
        Assert.False(body.isKinematic);
    }

    [Fact]
    public void OnceTheScareCooldownRunsOutTheLevelsLightsFlicker()
    {
        DollhouseAPI api = InLevel(Booted.NewSaveFolder(), level =>
        {
            LevelLoadsPlayerMenusAndHUD(level);
            // The scares the stage allows, its cooldown's base and the first cooldown, 5 s.
            SceneObjects.Set(level.scaresManager, "enabledScares", new List<Dollhouse.Mapgen.StageScareType> { Dollhouse.Mapgen.StageScareType.LightsFlicker });
            SceneObjects.Set(level.scaresManager, "coolDownTimeBase", 30f);
            SceneObjects.Set(level.scaresManager, "_coolDownTime", 5f);
        });
        // The player steps out of the starting room into the hall (its trigger enters the level).
        api.gameManager.OnLevelEnter();
        // Before the cooldown the ambient light stays at its normal level; after it, a scare dims it.
        EngineLoop.Run(120);
        Assert.True(RenderSettings.ambientLight.r > 0.3f);
        Booted.RunUntil(() => RenderSettings.ambientLight.r < 0.2f, "no scare dimmed the lights after the cooldown", 600);
    }

    private static void Click(Selectable button)
    {
        ((Button)button).OnPointerClick(new PointerEventData(EventSystem.current));
    }

    /// <summary>The pointer comes over a view, and the frame ends.</summary>
    private static void Hover(Component view)
    {
        view.GetComponent<EventTrigger>().OnPointerEnter(new PointerEventData(EventSystem.current) { pointerEnter = view.gameObject });
        EngineLoop.Step();
    }

    /// <summary>Drags a line onto a board slot and drops it there.</summary>
    private static void Drag(Button line, ProfilerButtonController slot)
    {
        EventTrigger trigger = line.GetComponent<EventTrigger>();
        PointerEventData data = new PointerEventData(EventSystem.current) { pointerDrag = line.gameObject };
        trigger.OnBeginDrag(data);
        trigger.OnDrag(data);
        data.pointerCurrentRaycast = new RaycastResult { gameObject = slot.targetButton.gameObject };
        slot.OnDrop(data);
        trigger.OnEndDrag(data);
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

    /// <summary>The level load's part: the map's settings, the player, the menus' data, then the HUD's setup.</summary>
    private static void LevelLoadsPlayerMenusAndHUD(DollhouseAPI level)
    {
        level.mapgen.LoadMapSettings(level.levelSettings[0].mapgenSettings);
        TestPlayer.Spawn(level);
        typeof(GameController).GetMethod("SetupMenus", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(level.gameManager, null);
        typeof(HUDController).GetMethod("OnLevelLoaded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(level.UI.hudControls, null);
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

    /// <summary>
    /// What a few levels leave in the save: a recording of each persona, the three stations
    /// sighted, Emily's tape from the hotel and a photo of Dahlia.
    /// </summary>
    private static void CollectedSave(DollhouseAPI level)
    {
        foreach (KillableCharType type in System.Enum.GetValues(typeof(KillableCharType)))
        {
            if (type != KillableCharType.GHOST)
            {
                level.levelProgress.recordingsCollected.Add(Clip((int)type, type, RecordingProcessedState.Purified));
            }
        }
        System.Array.Fill(level.saveWrapper.stationsSighted, true);
        level.saveWrapper.emilyTapeCollected.Add(Dollhouse.Mapgen.MapThemeType.Hotel);
        level.saveWrapper.photoCollected[(int)KillableCharType.Dahlia][0] = true;
    }

    private static Recording Clip(int id, KillableCharType type, RecordingProcessedState state)
    {
        return new Recording { id = id, name = type + " " + id, type = type, state = state, resourcePath = "Recordings/" + type + id };
    }
}

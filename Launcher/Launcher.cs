using System;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.AI;
using Dollhouse.LoadoutMenu;
using Dollhouse.Mapgen;
using Dollhouse.Multiplayer;
using InControl;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does what the engine's player does with the game's first scene: creates its boot objects with
/// their real components and the plainest working serialized values, and activates them.
/// No level scene, prefab or art is made here.
/// </summary>
public static partial class Launcher
{
    /// <summary>The boot scene's main parts, for the scene data each area of the game adds.</summary>
    private sealed class BootScene
    {
        public SceneObjects Scene;
        public DollhouseAPI Api;
        public GameController Game;
        public GameObject Managers;
        public GameObject Gui;
        public MenuGUIController Menu;
    }

    // The view data that each area's scripts bind, in Launcher.<Area>.cs.
    static partial void MainMenuScene(BootScene boot);
    static partial void CampaignScene(BootScene boot);
    static partial void SaveScene(BootScene boot);
    static partial void OptionsScene(BootScene boot);
    static partial void StatisticsScene(BootScene boot);
    static partial void MenuPagesScene(BootScene boot);
    static partial void MultiplayerScene(BootScene boot);
    static partial void InGameMenusScene(BootScene boot);
    static partial void HUDScene(BootScene boot);

    /// <summary>Builds the first scene on a fresh engine and wakes it. Run frames afterwards.</summary>
    public static DollhouseAPI Boot()
    {
        EngineLoop.Reset();
        SceneObjects scene = new SceneObjects();

        // The game controller, kept across loads, holds the API object, the main menu's scene and
        // the managers: the level unload destroys the first scene's other roots.
        GameObject gameGO = scene.Root("GameController");
        DollhouseAPI api = scene.Child<DollhouseAPI>(gameGO, "DollhouseAPI");
        api.version = "1.0";
        SceneObjects.Set(api, "_mixer", new AudioMixer());
        GameController game = scene.Add<GameController>(gameGO);
        game.t_debug.loadMode = GameController.DebugSettings.TestLoadType.Production;
        ProgressDataContainer newProgress = scene.Child<ProgressDataContainer>(gameGO, "NewProgress");
        SceneObjects.Set(game, "newProgressContainer", newProgress);
        LevelSettingsContainer level = scene.Child<LevelSettingsContainer>(gameGO, "Level 1");
        SceneObjects.Set(game, "levelSettingsContainers", new List<LevelSettingsContainer> { level });

        GameObject mainMenuGO = scene.Child(gameGO, "MainMenu");
        Camera menuCam = scene.Child<Camera>(mainMenuGO, "MainMenuCamera");
        menuCam.gameObject.tag = "MainCamera";
        game.sceneControls.mainMenuGO = mainMenuGO;
        game.sceneControls.mainMenuCam = menuCam;

        // The managers that register themselves on the API.
        GameObject managers = scene.Child(gameGO, "Managers");
        scene.Child<StatisticsManager>(managers, "StatisticsManager");
        scene.Child<MultiplayerManager>(managers, "MultiplayerManager");
        scene.Child<UpgradeMenuController>(managers, "UpgradeMenuController");
        InteractionController interaction = scene.Child<InteractionController>(managers, "InteractionController");
        scene.Add<InControlInputModule>(interaction.gameObject);
        LocalizationAPI local = scene.Child<LocalizationAPI>(managers, "Localization");
        SubtitleController subtitles = scene.Add<SubtitleController>(local.gameObject);
        SceneObjects.Set(subtitles, "fontSizes", new int[] { 24, 32, 40 });
        VinylController vinyl = scene.Child<VinylController>(managers, "VinylController");
        SceneObjects.Set(vinyl, "vinyls", Records());
        scene.Child<DollhouseDebugDisplay>(managers, "DollhouseDebugDisplay");
        CharacterData(scene, scene.Child<CharacterDataContainer>(managers, "CharacterDataContainer"));
        scene.Child<GameRendererController>(managers, "GameRendererController");
        scene.Child<MovieManager>(managers, "MovieManager");
        scene.Child<AmbientMusicController>(managers, "AmbientMusicController");
        scene.Child<GeneralSFXController>(managers, "GeneralSFXController");
        scene.Child<MapGenerator>(managers, "MapGenerator");
        scene.Child<DoorsManager>(managers, "DoorsManager");
        scene.Child<PickupPlacementController>(managers, "PickupPlacementController");
        scene.Child<WallFixturePlacementController>(managers, "WallFixturePlacementController");
        scene.Child<MemoryBlockController>(managers, "MemoryBlockController");
        scene.Child<MonsterSwarmController>(managers, "MonsterSwarmController");
        scene.Child<StageController>(managers, "StageController");
        scene.Child<CornerScaresController>(managers, "CornerScaresController");
        RecordingEffect recordings = scene.Child<RecordingEffect>(managers, "RecordingEffect");
        GameObject projector = scene.Child(recordings.gameObject, "ProjectorPrefab");
        scene.Add<RecordingsProjectorController>(projector);
        projector.SetActive(false);
        SceneObjects.Set(recordings, "projectorPrefab", projector);
        scene.Child<RecordingStationManager>(managers, "RecordingStationManager");
        scene.Child<RenderingOptimizationController>(managers, "RenderingOptimizationController");
        scene.Child<TutorialController>(managers, "TutorialController");
        scene.Child<AugmentEnabler>(managers, "AugmentEnabler");
        scene.Child<AbilityEnabler>(managers, "AbilityEnabler");
        scene.Child<CountDownController>(managers, "CountDownController");
        scene.Child<ReviewController>(managers, "ReviewController");
        scene.Child<ProfilerDividerScript>(managers, "ProfilerDividerScript");
        scene.Child<PuzzleSoundController>(managers, "PuzzleSoundController");

        // The GUI with its menus as children.
        GameObject guiGO = scene.Root("GUI");
        guiGO.AddComponent<RectTransform>();
        EditorLabels(scene.Add<GUIController>(guiGO));
        MenuGUIController menu = scene.Child<MenuGUIController>(guiGO, "MainMenu");
        MenuPages(scene, menu);
        scene.Child<HUDController>(guiGO, "HUD");
        scene.Child<GUIControllerV2>(guiGO, "HUDDisplay");
        scene.Child<EyelidsController>(scene.Child(guiGO, "Eyelids"), "EyelidsController");
        scene.Child<CinematicsBarController>(guiGO, "CinematicsBars");
        scene.Child<CreditController>(guiGO, "Credits", typeof(Canvas));
        scene.Child<PauseMenuController>(guiGO, "PauseMenu");
        scene.Child<LoadoutMenuController>(guiGO, "LoadoutMenu");
        scene.Child<ProfilerUIController>(guiGO, "Profiler");
        scene.Child<MovieEditorControllerV2>(guiGO, "MovieEditor", typeof(Canvas));
        scene.Child<MPResultsUIControllerV2>(guiGO, "MPResults");
        LoadingScreenController loading = scene.Child<LoadingScreenController>(guiGO, "LoadingScreen");
        SceneObjects.Set(loading, "tierIconList", new Sprite[] { new Sprite() });
        scene.Child<Camera>(loading.gameObject, "LoadingCamera");
        scene.Child<OptionController>(guiGO, "Options");
        scene.Child<MultiplayerMenuController>(guiGO, "MultiplayerMenu");
        scene.Child<PhotoModeController>(guiGO, "PhotoMode", typeof(Canvas));
        scene.Child<DeathCanvasController>(guiGO, "DeathCanvas");

        // The event system, under the GUI that is kept across loads.
        scene.Child<EventSystem>(guiGO, "EventSystem");

        BootScene boot = new BootScene { Scene = scene, Api = api, Game = game, Managers = managers, Gui = guiGO, Menu = menu };
        MainMenuScene(boot);
        CampaignScene(boot);
        SaveScene(boot);
        OptionsScene(boot);
        StatisticsScene(boot);
        MenuPagesScene(boot);
        MultiplayerScene(boot);
        InGameMenusScene(boot);
        HUDScene(boot);

        scene.ActivateAll();
        return api;
    }

    /// <summary>
    /// The main menu's page list: one page for each id the code names, each with its own
    /// CanvasGroup section and a default button, under one section parent. The CAMPAIGN page holds
    /// the five campaign buttons (continue, new game, adventure, final take, delete) with a
    /// description beside each; new game, always shown, is its default.
    /// </summary>
    private static void MenuPages(SceneObjects scene, MenuGUIController menu)
    {
        GameObject menuGO = menu.gameObject;
        SceneObjects.Set(menu, "mainMenuCanvas", scene.Add<CanvasGroup>(menuGO));
        CanvasGroup center = scene.Child<CanvasGroup>(menuGO, "CenterSection");
        SceneObjects.Set(menu, "centerSection", center);
        SceneObjects.Set(menu, "epilepsySection", scene.Child<CanvasGroup>(menuGO, "EpilepsySection"));
        List<MenuPagesInfo> pages = new List<MenuPagesInfo>();
        foreach (MenuPagesID id in Enum.GetValues(typeof(MenuPagesID)))
        {
            MenuPagesInfo page = new MenuPagesInfo();
            SceneObjects.Serialized(page);
            page.id = id;
            page.idName = id.ToString();
            page.centerSection = scene.Child<CanvasGroup>(center.gameObject, id.ToString());
            if (id == MenuPagesID.CAMPAIGN)
            {
                menu.campaignButtons = scene.Children<Button>(page.centerSection, "CampaignButton", 5);
                SceneObjects.Set(menu, "campaignDescriptions", scene.Children<Text>(page.centerSection, "CampaignDescription", 5));
                page.defaultSelected = menu.campaignButtons[1];
            }
            else
            {
                page.defaultSelected = scene.Child<Button>(page.centerSection.gameObject, id + " Default");
            }
            pages.Add(page);
        }
        SceneObjects.Set(menu, "menuInfo", pages.ToArray());
        SceneObjects.Set(menu, "menuSoundClips", Blank<AudioClip>(Enum.GetValues(typeof(MenuSoundType)).Length));
    }

    /// <summary>Blank placeholder art, as many as the code indexes.</summary>
    private static T[] Blank<T>(int n) where T : new()
    {
        T[] art = new T[n];
        for (int i = 0; i < n; i++)
        {
            art[i] = new T();
        }
        return art;
    }

    /// <summary>The vinyl records: a few, no art or sound (their paths name no file).</summary>
    private static VinylData[] Records()
    {
        string[] ids = { "vinyl_a", "vinyl_b", "vinyl_c" };
        VinylData[] records = new VinylData[ids.Length];
        for (int i = 0; i < ids.Length; i++)
        {
            records[i] = new VinylData();
            SceneObjects.Serialized(records[i]);
            records[i].id = ids[i];
            records[i].nameLocalID = ids[i];
        }
        return records;
    }

    /// <summary>
    /// One data container for each pursuer and each special character the code looks up, and the
    /// local ids of the clues the boot splits (a pursuer's chapter-start clues, the special
    /// characters', the versus and the epilogue clues).
    /// </summary>
    private static void CharacterData(SceneObjects scene, CharacterDataContainer characters)
    {
        foreach (KillableCharType type in Enum.GetValues(typeof(KillableCharType)))
        {
            SpCharacterNormalContainer c = scene.Child<SpCharacterNormalContainer>(characters.gameObject, type.ToString());
            c.data.type = type;
            c.data.name = type.ToString();
            c.data.cluesP1.localID = "clues_" + type.ToString().ToLower();
            c.data.cluesTitleLocal = "cluestitle_" + type.ToString().ToLower();
        }
        foreach (SpecialKillableType type in Enum.GetValues(typeof(SpecialKillableType)))
        {
            SpCharacterSpecialContainer c = scene.Child<SpCharacterSpecialContainer>(characters.gameObject, type.ToString());
            c.data.type = type;
            c.data.name = type.ToString();
            c.data.clues.localID = "clues_" + type.ToString().ToLower();
        }
        characters.mpClues.localID = "clues_mp";
        characters.epilogueBurnedClues.localID = "clues_epilogue";
    }

    /// <summary>
    /// The movie editor's labels: the text id of each transition and of each cut position, with
    /// the name shown where no translation holds it.
    /// </summary>
    private static void EditorLabels(GUIController gui)
    {
        gui.transitionStrings = Array.ConvertAll((MovieTransitions[])Enum.GetValues(typeof(MovieTransitions)),
            t => new TransitionString { type = t, localID = "transition_" + t.ToString().ToLower(), defaultValue = t.ToString() });
        gui.cutPosStrings = Array.ConvertAll((MovieCutPositions[])Enum.GetValues(typeof(MovieCutPositions)),
            p => new CutPositionString { type = p, localID = "cutpos_" + p.ToString().ToLower(), defaultValue = p.ToString() });
    }

    /// <summary>Runs frames until the main menu is up (or maxFrames pass); true when it is.</summary>
    public static bool RunUntilMainMenu(DollhouseAPI api, int maxFrames = 1200)
    {
        return EngineLoop.RunUntil(() => api.gameState == GameState.InMainMenu, maxFrames);
    }
}

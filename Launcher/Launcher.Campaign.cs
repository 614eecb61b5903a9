using System.Collections.Generic;
using Dollhouse;
using Dollhouse.Mapgen;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// The campaign's scene data: two levels with what the load reads (plain values, three story types
/// each, one story theme each whose scene no file holds, clues), the map generator's navigation
/// surface and transitional rooms, the loading screen's listener and its story selector buttons.
/// </summary>
public static partial class Launcher
{
    /// <summary>The story types the selector offers (the index of curStoryType).</summary>
    private const int StoryTypes = 3;

    static partial void CampaignScene(BootScene boot)
    {
        List<LevelSettingsContainer> levels = (List<LevelSettingsContainer>)SceneObjects.Get(boot.Game, "levelSettingsContainers");
        levels.Add(boot.Scene.Child<LevelSettingsContainer>(boot.Game.gameObject, "Level 2"));
        for (int i = 0; i < levels.Count; i++)
        {
            Level(levels[i].settings, i);
        }

        // The first pursuer's clues for a chapter start, a line each (the profiler splits them into
        // entries), of which the load keeps the level's total.
        foreach (SpCharacterNormalContainer c in boot.Managers.GetComponentsInChildren<SpCharacterNormalContainer>(true))
        {
            if (c.data.type == KillableCharType.Rose)
            {
                c.data.cluesP1.entry = "Red\r\nDoor\r\nKey\r\nStage\r\nFilm\r\nMask\r\nDoll\r\nRose";
            }
        }

        // The themes: the versus map's test theme, the levels' story themes and the versus vote's
        // third (House, Hotel, Hospital), each a scene no file holds. The map is built
        // on the generator's navigation surface; the transitional rooms are scenes of their own.
        MapGenerator mapgen = boot.Managers.GetComponentInChildren<MapGenerator>(true);
        SceneObjects.Set(mapgen.mapThemes, "themeTypes", new List<MapThemeMeta>
        {
            new MapThemeMeta { type = MapThemeType.Test, themeBundleName = "themes/test", themeSceneName = "Theme_Test" },
            new MapThemeMeta { type = MapThemeType.House, themeBundleName = "themes/house", themeSceneName = "Theme_House" },
            new MapThemeMeta { type = MapThemeType.Hotel, themeBundleName = "themes/hotel", themeSceneName = "Theme_Hotel" },
            new MapThemeMeta { type = MapThemeType.Hospital, themeBundleName = "themes/hospital", themeSceneName = "Theme_Hospital" },
        });
        boot.Scene.Add<NavMeshSurface>(mapgen.gameObject);
        SceneObjects.Set(mapgen, "cuttingRoomSceneData", new MapThemeMeta { themeBundleName = "rooms/cutting", themeSceneName = "CuttingRoom" });
        SceneObjects.Set(mapgen, "dressingRoomSceneData", new MapThemeMeta { themeBundleName = "rooms/dressing", themeSceneName = "DressingRoom" });

        LoadingScreenController loading = boot.Gui.GetComponentInChildren<LoadingScreenController>(true);
        boot.Scene.Add<AudioListener>(loading.GetComponentInChildren<Camera>(true).gameObject);
        // The story selector is hidden until the loading screen offers it.
        CanvasGroup section = (CanvasGroup)SceneObjects.Get(loading, "storySelectorSection");
        CanvasGroup wrapper = (CanvasGroup)SceneObjects.Get(loading, "storySelectorWrapper");
        foreach (CanvasGroup hidden in new CanvasGroup[] { section, wrapper })
        {
            hidden.alpha = 0f;
            hidden.interactable = false;
            hidden.blocksRaycasts = false;
        }
        // A button for each story type, each choosing its story.
        CanvasGroup[] stories = new CanvasGroup[StoryTypes];
        for (int i = 0; i < StoryTypes; i++)
        {
            int story = i;
            Button button = boot.Scene.Child<Button>(wrapper.gameObject, "StoryButton " + i, typeof(CanvasGroup));
            button.onClick.AddListener(() => loading.StoryTypeClick(story));
            stories[i] = button.GetComponent<CanvasGroup>();
        }
        SceneObjects.Set(loading, "storySelectorButtons", stories);
        SceneObjects.Set(loading, "selectClip", new AudioClip());
    }

    /// <summary>
    /// A level's texts for each story type (their ids, no translation holds them) and its map, in
    /// the story's themes (House, then Hotel), one a level.
    /// </summary>
    private static void Level(LevelSettings level, int index)
    {
        level.name = "Level " + (index + 1);
        level.nameLocalID = Story("level" + index + "_name");
        level.description = Story("level" + index + "_desc");
        level.loadingNameID = Story("level" + index + "_loading");
        level.loadingDesc = Story("level" + index + "_loadingdesc");
        level.loadingSprites = Story(string.Empty);
        MapThemeType theme = MapThemeType.House + index;
        level.mapThemeTypes = new MapThemeType[] { theme, theme, theme };
        level.mapgenSettings.type = theme;
        level.mapgenSettings.isChapterStart = index == 0;
        level.mapgenSettings.clueSettings.total = 5;
    }

    private static string[] Story(string id)
    {
        string[] ids = new string[StoryTypes];
        for (int i = 0; i < StoryTypes; i++)
        {
            ids[i] = id.Length == 0 ? id : id + "_" + i;
        }
        return ids;
    }
}

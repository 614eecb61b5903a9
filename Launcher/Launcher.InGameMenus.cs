using System;
using Dollhouse;
using Dollhouse.AI;
using UnityEngine;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The in-game menus' rows and buttons that their scripts bind. The pause menu's pages and the
    /// movie editor's submission and review also read the local player's state, which only a
    /// spawned player gives.
    /// </summary>
    static partial void InGameMenusScene(BootScene boot)
    {
        SceneObjects scene = boot.Scene;
        // The scares manager pauses and resumes its own sound with the game.
        scene.Add<AudioSource>(boot.Managers.GetComponentInChildren<StageController>(true).gameObject);

        // The level decorations the menus show beside the player's level, one per ten levels.
        boot.Gui.GetComponent<GUIController>().levelDecorationSprites = Blank<Sprite>(5);

        PauseMenu(scene, boot.Gui.GetComponentInChildren<PauseMenuController>(true));
        CaseFile(scene, boot.Gui.GetComponentInChildren<ProfilerUIController>(true));
        MovieEditor(scene, boot.Gui.GetComponentInChildren<MovieEditorControllerV2>(true));
        PlayerParts(scene, boot);
    }

    /// <summary>
    /// The parts of the scene that a player in a level reads: the lens camera the swarm manager
    /// shows lens damage on, the abilities a player's frame looks up, the HUD's resource counters.
    /// </summary>
    private static void PlayerParts(SceneObjects scene, BootScene boot)
    {
        MonsterSwarmController swarm = boot.Managers.GetComponentInChildren<MonsterSwarmController>(true);
        GameObject lens = scene.Child(swarm.gameObject, "LensCamera");
        scene.Add<Camera>(lens);
        scene.Add<CameraFilterPack_TV_BrokenGlass>(lens);
        scene.Add<CameraFilterPack_Colors_Adjust_ColorRGB>(lens);
        scene.Add<Kino.AnalogGlitch>(lens);
        SceneObjects.Set(swarm, "_lensDamage", scene.Add<LensDamageController>(lens));

        // The abilities a player's frame reads; the ability manager registers them in its Start.
        GameObject abilities = boot.Managers.GetComponentInChildren<AbilityEnabler>(true).gameObject;
        Ability(scene, abilities, typeof(AbilitySightSwap), 0, -1); // its own code, no basic one
        Ability(scene, abilities, typeof(AbilityAwaken), BasicAbilityType.Awaken, -1);
        Ability(scene, abilities, typeof(AbilityDisguise), BasicAbilityType.Disguise, -1);
        Ability(scene, abilities, typeof(AbilityGhost), BasicAbilityType.Ghost, -1);
        Ability(scene, abilities, typeof(AbilityPacify), BasicAbilityType.Pacify, -1);
        Ability(scene, abilities, typeof(AbilityDressUp_Gray), BasicAbilityType.CharacterSpecific, (int)CharacterAbilityType.Gray);

        // The HUD's resource counters, one for each counter type.
        GUIControllerV2 hud = boot.Gui.GetComponentInChildren<GUIControllerV2>(true);
        GUIResourceCounter[] counters = scene.Rows<GUIResourceCounter>(hud, Enum.GetValues(typeof(GUICounterType)).Length);
        for (int i = 0; i < counters.Length; i++)
        {
            counters[i].type = (GUICounterType)i;
        }
        SceneObjects.Set(hud, "resourceCounters", counters);
    }

    private static void Ability(SceneObjects scene, GameObject manager, Type type, BasicAbilityType code, int character)
    {
        GameObject go = scene.Child(manager, type.Name);
        Ability ability = (Ability)go.AddComponent(type);
        SceneObjects.Serialized(ability);
        ability.abilityCode = code;
        ability.characterID = character;
    }

    /// <summary>
    /// The pause menu's galleries: an icon and a title id for each collectible type with the list's
    /// row template, and for each evidence type an icon path and a title id, and a column of
    /// evidence rows with their progress marks.
    /// </summary>
    private static void PauseMenu(SceneObjects scene, PauseMenuController pause)
    {
        int collectibleTypes = System.Enum.GetValues(typeof(CollectibleTypes)).Length;
        SceneObjects.Set(pause, "collectibleTypeImages", scene.Children<Image>(pause, "CollectibleType", collectibleTypes));
        SceneObjects.Set(pause, "collectibleTypeIconPath", Ids("Collectibles/type", collectibleTypes));
        SceneObjects.Set(pause, "collectibleTypeTitleLocalID", Ids("collectibletype", collectibleTypes));
        SceneObjects.Set(pause, "collectibleTypeInfoSection", scene.Children<CanvasGroup>(pause, "CollectibleInfo", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoSplash", scene.Children<Image>(pause, "CollectibleSplash", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoRawSplash", scene.Children<RawImage>(pause, "CollectibleRawSplash", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoExtraInfo", scene.Children<Text>(pause, "CollectibleExtra", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoFlares", scene.Children<CanvasGroup>(pause, "CollectibleFlare", collectibleTypes));
        Button entry = scene.Child<Button>(pause.gameObject, "CollectibleEntry", typeof(Image));
        scene.Child<Text>(entry.gameObject, "Title");
        SceneObjects.Set(pause, "collectibleEntryPrefab", entry.gameObject);

        // Evidence: monster, mannequin, penalty, wall, trap and tape kinds.
        const int evidenceTypes = 6;
        const int rows = 6;
        SceneObjects.Set(pause, "evidenceTypeIconPaths", Ids("Evidence/type", evidenceTypes));
        SceneObjects.Set(pause, "evidenceSelectIcons", scene.Children<Image>(pause, "EvidenceType", evidenceTypes));
        SceneObjects.Set(pause, "curEvidenceTypeLocalID", Ids("evidencetype", evidenceTypes));
        SceneObjects.Set(pause, "evidenceProgressStates", Blank<Sprite>(5));
        SceneObjects.Set(pause, "evidenceItemButton", scene.Children<Button>(pause, "EvidenceItem", rows));
        SceneObjects.Set(pause, "evidenceItemText", scene.Children<Text>(pause, "EvidenceItemText", rows));
        GameObject[] wrappers = new GameObject[rows];
        for (int i = 0; i < rows; i++)
        {
            wrappers[i] = scene.Child(pause.gameObject, "EvidenceWrapper " + i);
        }
        SceneObjects.Set(pause, "evidenceWrapper", wrappers);
        SceneObjects.Set(pause, "evidenceProgressBar", scene.Children<Image>(pause, "EvidenceBar", rows));
        for (int state = 1; state <= 4; state++)
        {
            SceneObjects.Set(pause, "evidenceProgressState" + state, scene.Children<Image>(pause, "EvidenceState" + state, rows));
        }
    }

    /// <summary>n ids (or resource paths) made of a stem and the index.</summary>
    private static string[] Ids(string stem, int n)
    {
        string[] ids = new string[n];
        for (int i = 0; i < n; i++)
        {
            ids[i] = stem + i;
        }
        return ids;
    }

    /// <summary>The case file: its canvas, the clue board's slot template and a column of clue buttons.</summary>
    private static void CaseFile(SceneObjects scene, ProfilerUIController profiler)
    {
        scene.Add<Canvas>(profiler.gameObject);
        ProfilerButtonController slot = scene.Child<ProfilerButtonController>(profiler.gameObject, "ClueSlot");
        slot.targetButton.gameObject.AddComponent<Image>();
        SceneObjects.Set(profiler, "profilerClueOptions", slot);
        const int clueButtons = 8;
        SceneObjects.Set(profiler, "cluesAvailableButton", ImageButtons(scene, profiler, "ClueButton", clueButtons));
        SceneObjects.Set(profiler, "cluesAvailableText", scene.Children<Text>(profiler, "ClueText", clueButtons));
        SceneObjects.Set(profiler, "cluesBackText", scene.Children<CanvasGroup>(profiler, "ClueBack", clueButtons));
        SceneObjects.Set(profiler, "cluesAvailableIcon", scene.Children<Image>(profiler, "ClueIcon", clueButtons));
    }

    /// <summary>
    /// The movie editor: the level's clip list (the count shows a level's fifteen), the playlist's five
    /// slots (one block of the saved movie), each with a mark for every cut position.
    /// </summary>
    private static void MovieEditor(SceneObjects scene, MovieEditorControllerV2 editor)
    {
        int cuts = System.Enum.GetValues(typeof(MovieCutPositions)).Length;
        MovieEditorClipUIComponents[] clips = new MovieEditorClipUIComponents[15];
        for (int i = 0; i < clips.Length; i++)
        {
            clips[i] = scene.Child<MovieEditorClipUIComponents>(editor.gameObject, "Clip " + i);
            SceneObjects.Set(clips[i], "cutPositions", scene.Children<CanvasGroup>(clips[i], "Cut", cuts));
        }
        SceneObjects.Set(editor, "clipComponents", clips);
        MovieEditorPlayListUIComponents[] playlist = scene.Rows<MovieEditorPlayListUIComponents>(editor, 5);
        foreach (MovieEditorPlayListUIComponents slot in playlist)
        {
            SceneObjects.Set(slot, "cutPosIcons", scene.Children<CanvasGroup>(editor, "CutIcon", cuts));
        }
        SceneObjects.Set(editor, "playlistUI", playlist);
        // One character mark and one name and text id for each character the clips can show.
        const int characters = 8;
        SceneObjects.Set(editor, "enhCharacterChalkSprite", Blank<Sprite>(characters));
        SceneObjects.Set(editor, "enhNameLocalID", Ids("enhname", characters));
        SceneObjects.Set(editor, "enhInfoLocalID", Ids("enhinfo", characters));

        // The submission's enhancement cards (one per playlist slot and a bonus one) and their art
        // for each character, and the review: a reviewer with a quote for each of the five kinds,
        // an EXP factor, a token mark and a text for each of the three tiers and four pages.
        EnhancementCardUI[] cards = new EnhancementCardUI[playlist.Length + 1];
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i] = scene.Child<EnhancementCardUI>(editor.gameObject, "Card " + i, typeof(CanvasGroup));
        }
        SceneObjects.Set(editor, "cards", cards);
        SceneObjects.Set(editor, "enhHeaderStrings", Ids("enhheader", characters));
        SceneObjects.Set(editor, "defaultCardFacesPath", Ids("Cards/face", characters));
        SceneObjects.Set(editor, "bonusCardFacesPath", Ids("Cards/bonus", characters));
        ReviewData[] reviews = new ReviewData[5];
        for (int i = 0; i < reviews.Length; i++)
        {
            reviews[i] = new ReviewData
            {
                writerLocals = new[] { "reviewer" + i },
                writer1 = new[] { "review" + i + "_quote" },
                writer2 = new string[0],
                writer3 = new string[0],
            };
        }
        SceneObjects.Set(editor, "reviewData", reviews);
        SceneObjects.Set(editor, "reviewEXPFactor", new float[] { 0.5f, 1f, 1.5f });
        SceneObjects.Set(editor, "reviewTokensSprites", Blank<Sprite>(3));
        SceneObjects.Set(editor, "reviewInfos", Ids("reviewinfo", 4));
        SceneObjects.Set(editor, "reviewPaperLocal", Ids("reviewpaper", 4));
    }

    /// <summary>n buttons drawn with an image (the code colours their Image).</summary>
    private static Button[] ImageButtons(SceneObjects scene, Component owner, string name, int n)
    {
        Button[] buttons = new Button[n];
        for (int i = 0; i < n; i++)
        {
            buttons[i] = scene.Child<Button>(owner.gameObject, name + " " + i, typeof(Image));
        }
        return buttons;
    }
}

using System;
using Dollhouse;
using Dollhouse.AI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The in-game menus' rows and buttons that their scripts bind, each button, row and trigger
    /// calling its handler: the pause menu, the case file (hidden until it is opened), the movie
    /// editor, photo mode and the death screen. The pause menu's pages and the movie editor's
    /// submission and review also read the local player's state, which only a spawned player gives.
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
        PhotoMode(scene, boot.Gui.GetComponentInChildren<PhotoModeController>(true));
        DeathScreen(scene, boot.Gui.GetComponentInChildren<DeathCanvasController>(true));
        PlayerParts(scene, boot);
    }

    /// <summary>Photo mode: its selected button submits (back to the pause menu), and so does leaving it.</summary>
    private static void PhotoMode(SceneObjects scene, PhotoModeController photo)
    {
        Button select = ViewAsButton(scene, photo, "defaultSelect");
        Click(select, photo.OnPhotoModeSubmit);
        Trigger(scene, select, EventTriggerType.Deselect, data => photo.OnPhotoModeDeselect());
    }

    /// <summary>The death screen: its first button retries the level, the other gives up.</summary>
    private static void DeathScreen(SceneObjects scene, DeathCanvasController death)
    {
        CanvasGroup canvas = (CanvasGroup)SceneObjects.Get(death, "deathCanvas");
        Button retry = (Button)SceneObjects.Get(death, "firstButton");
        retry.transform.SetParent(canvas.transform, false);
        Click(retry, death.RetryButtonPress);
        Click(scene.Child<Button>(canvas.gameObject, "GiveUp"), death.GiveUpButtonPress);
    }

    /// <summary>The button that a serialized selectable of owner is: the bound view made a button.</summary>
    private static Button ViewAsButton(SceneObjects scene, Component owner, string field)
    {
        Selectable view = (Selectable)SceneObjects.Get(owner, field);
        if (view is Button button)
        {
            return button;
        }
        GameObject go = view.gameObject;
        UnityEngine.Object.DestroyImmediate(view);
        button = scene.Add<Button>(go);
        SceneObjects.Set(owner, field, button);
        return button;
    }

    /// <summary>
    /// The parts of the scene that a player in a level reads: the lens camera the swarm manager
    /// shows lens damage on (with its fire particles), the abilities a player's frame looks up, the
    /// HUD's resource counters.
    /// </summary>
    private static void PlayerParts(SceneObjects scene, BootScene boot)
    {
        MonsterSwarmController swarm = boot.Managers.GetComponentInChildren<MonsterSwarmController>(true);
        GameObject lens = scene.Child(swarm.gameObject, "LensCamera");
        scene.Add<Camera>(lens);
        scene.Add<CameraFilterPack_TV_BrokenGlass>(lens);
        scene.Add<CameraFilterPack_Colors_Adjust_ColorRGB>(lens);
        scene.Add<Kino.AnalogGlitch>(lens);
        scene.Child<ParticleSystem>(lens, "FireParticles");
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
    /// The pause menu: the hub's tabs to its pages (loadout, collectibles, evidence), the back
    /// button, photo mode, reset and the quit to the main menu beside them, and its sounds; the
    /// loadout page's ability and doodle slots, each showing its details when selected, and its
    /// enhancement cards; the galleries: an icon and a title id for each collectible type with the
    /// list's row template and the pickups' ids, and for each evidence type an icon path and a
    /// title id, and a column of evidence rows with their progress marks.
    /// </summary>
    private static void PauseMenu(SceneObjects scene, PauseMenuController pause)
    {
        // The hub's tabs open pages 1 to 3, the first is selected on the hub; the back button
        // leaves a page, or the menu from the hub.
        CanvasGroup hub = (CanvasGroup)SceneObjects.Get(pause, "threeTabSection");
        Button[] tabs = new Button[3];
        for (int i = 0; i < tabs.Length; i++)
        {
            int page = i + 1;
            tabs[i] = i == 0 ? ViewAsButton(scene, pause, "defaultThreeTabSelect") : scene.Child<Button>(hub.gameObject, "Tab " + i);
            tabs[i].transform.SetParent(hub.transform, false);
            Click(tabs[i], () => pause.ShowFlowMenu(page));
        }
        SceneObjects.Set(pause, "threeTabButtons", tabs);
        Click(pause.defaultBackSelectable, pause.EscButtonPress);
        Click(scene.Child<Button>(pause.gameObject, "PhotoMode"), pause.ShowPhotoMode);
        Click(scene.Child<Button>(pause.gameObject, "Reset"), pause.ResetGame);
        Click(scene.Child<Button>(pause.gameObject, "Quit"), pause.QuitGame);
        SceneObjects.Set(pause, "selectingAudioClip", new AudioClip());
        SceneObjects.Set(pause, "backAudioClip", new AudioClip());

        // The loadout page: four ability slots and four doodle slots, and a card for each of the
        // eight enhancement kinds.
        CanvasGroup loadoutPage = (CanvasGroup)SceneObjects.Get(pause, "loadoutSection");
        const int slots = 4;
        pause.loadoutIconSlots = new RawImage[slots];
        pause.chalkLoadoutSlots = new Image[slots];
        for (int i = 0; i < slots; i++)
        {
            int slot = i;
            pause.loadoutIconSlots[i] = scene.Child<RawImage>(loadoutPage.gameObject, "AbilitySlot " + i, typeof(Button));
            Trigger(scene, pause.loadoutIconSlots[i], EventTriggerType.Select, data => pause.UpdateAugmentLoadoutInfo(slot));
            pause.chalkLoadoutSlots[i] = scene.Child<Image>(loadoutPage.gameObject, "DoodleSlot " + i, typeof(Button));
            Trigger(scene, pause.chalkLoadoutSlots[i], EventTriggerType.Select, data => pause.UpdateChalkLoadoutInfo(slot));
        }
        GameObject[] cardButtons = new GameObject[8];
        for (int i = 0; i < cardButtons.Length; i++)
        {
            int card = i;
            Button button = scene.Child<Button>(loadoutPage.gameObject, "EnhancementCard " + i);
            Click(button, () => pause.ShowEnhCardInfo(card));
            cardButtons[i] = button.gameObject;
        }
        SceneObjects.Set(pause, "enhCardButtons", cardButtons);

        int collectibleTypes = System.Enum.GetValues(typeof(CollectibleTypes)).Length;
        SceneObjects.Set(pause, "collectibleTypeImages", scene.Children<Image>(pause, "CollectibleType", collectibleTypes));
        SceneObjects.Set(pause, "collectibleTypeIconPath", Ids("Collectibles/type", collectibleTypes));
        SceneObjects.Set(pause, "collectibleTypeTitleLocalID", Ids("collectibletype", collectibleTypes));
        SceneObjects.Set(pause, "collectibleTypeInfoSection", scene.Children<CanvasGroup>(pause, "CollectibleInfo", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoSplash", scene.Children<Image>(pause, "CollectibleSplash", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoRawSplash", scene.Children<RawImage>(pause, "CollectibleRawSplash", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoExtraInfo", scene.Children<Text>(pause, "CollectibleExtra", collectibleTypes));
        SceneObjects.Set(pause, "collectibleInfoFlares", scene.Children<CanvasGroup>(pause, "CollectibleFlare", collectibleTypes));
        // The list's row template, under an inactive holder: a click on a row shows its item, its
        // selection scrolls the list to it when it is out of view. The rows are 50 high and the
        // list's mask shows six. The pickups' rows take their ids from one entry per pickup flag.
        GameObject templates = scene.Child(pause.gameObject, "Templates");
        templates.SetActive(false);
        Button entry = scene.Child<Button>(templates, "CollectibleEntry", typeof(Image));
        ((RectTransform)entry.transform).sizeDelta = new Vector2(100f, 50f);
        scene.Child<Text>(entry.gameObject, "Title");
        Click(entry, pause.OnCollectibleOnClick);
        Trigger(scene, entry, EventTriggerType.Select, data => pause.OnCollectibleSelect());
        SceneObjects.Set(pause, "collectibleEntryPrefab", entry.gameObject);
        ((RectTransform)SceneObjects.Get(pause, "collectibleDisplaySpaceMask")).sizeDelta = new Vector2(100f, 300f);
        EvidenceUIData[] pickups = new EvidenceUIData[9];
        for (int i = 0; i < pickups.Length; i++)
        {
            pickups[i] = new EvidenceUIData { titleLocal = "pickup" + i, bodyLocal = "pickup" + i + "_desc", splashPath = "Evidence/pickup" + i };
        }
        SceneObjects.Set(pause, "evidenceDataPickup", pickups);
        SceneObjects.Set(pause, "emptyCollectibleData", new CollectibleUIData { titleLocal = "collectibleempty", bodyLocal = "collectibleempty_desc" });
        CollectibleTables(pause);

        // Evidence: monster, mannequin, penalty, wall, trap and tape kinds.
        const int evidenceTypes = 6;
        const int rows = 11; // a kind's detection types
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
        PauseMenuControls(scene, pause);
    }

    /// <summary>
    /// The pause menu's controls that its keys also reach: the options button, the continue splash
    /// (opened beside the tabs, its back button on it), the hint toggle with one hint for each page
    /// (hub, loadout, collectibles, evidence), the type arrows of the collectibles and evidence
    /// pages (in the button sets that the code shows with their page), and the evidence rows on the
    /// evidence page, each showing its item; and the evidence each kind lists: one entry for each
    /// detection type of its group, and the tape kind's one tape.
    /// </summary>
    private static void PauseMenuControls(SceneObjects scene, PauseMenuController pause)
    {
        Click(ViewAsButton(scene, pause, "optionButton"), pause.ShowOptionsMenu);
        CanvasGroup splash = (CanvasGroup)SceneObjects.Get(pause, "continueSplashSection");
        Click(scene.Child<Button>(pause.gameObject, "ContinueSplash"), pause.ShowContinueSplash);
        Button splashBack = (Button)SceneObjects.Get(pause, "continueBackButton");
        splashBack.transform.SetParent(splash.transform, false);
        Click(splashBack, pause.HideContinueSplash);
        Click(scene.Child<Button>(pause.gameObject, "Hint"), pause.ToggleHintSection);
        SceneObjects.Set(pause, "hintSpritesPaths", Ids("Hints/pause", 4));
        SceneObjects.Set(pause, "hintBodyLocalID", Ids("pausehint", 4));

        GameObject collectibleArrows = scene.Child(pause.gameObject, "CollectibleButtonSet");
        Click(scene.Child<Button>(collectibleArrows, "Previous"), pause.DecrementCollectibleType);
        Click(scene.Child<Button>(collectibleArrows, "Next"), pause.IncrementCollectibleType);
        SceneObjects.Set(pause, "collectibleButtonSet", collectibleArrows);
        GameObject evidenceArrows = scene.Child(pause.gameObject, "EvidenceButtonSet");
        Click(scene.Child<Button>(evidenceArrows, "Previous"), pause.DecrementEvidenceType);
        Click(scene.Child<Button>(evidenceArrows, "Next"), pause.IncrementEvidenceType);
        SceneObjects.Set(pause, "evidenceButtonSet", evidenceArrows);

        Transform evidencePage = ((CanvasGroup)SceneObjects.Get(pause, "evidenceSection")).transform;
        Button[] evidenceRows = (Button[])SceneObjects.Get(pause, "evidenceItemButton");
        for (int i = 0; i < evidenceRows.Length; i++)
        {
            int row = i;
            evidenceRows[i].transform.SetParent(evidencePage, false);
            Click(evidenceRows[i], () => pause.ShowTargetEvidenceItem(row));
        }
        string[] groups = { "MONSTER", "MANNI", "MANNI_PENALTY", "ILLUSION_WALLS", "TRAP" };
        string[] kinds = { "evidenceDataMonster", "evidenceDataManni", "evidenceDataPenalty", "evidenceDataWall", "evidenceDataTrap" };
        for (int k = 0; k < groups.Length; k++)
        {
            System.Collections.Generic.List<EvidenceUIData> entries = new System.Collections.Generic.List<EvidenceUIData>();
            foreach (DetectionTypes type in Enum.GetValues(typeof(DetectionTypes)))
            {
                string name = type.ToString();
                if (name.Substring(0, name.LastIndexOf('_')) == groups[k])
                {
                    entries.Add(new EvidenceUIData { id = type, titleLocal = name.ToLower(), bodyLocal = name.ToLower() + "_desc", splashPath = "Evidence/" + name.ToLower() });
                }
            }
            SceneObjects.Set(pause, kinds[k], entries.ToArray());
        }
        SceneObjects.Set(pause, "evidenceDataEmily", new[] { new EvidenceUIData { titleLocal = "emilytape", bodyLocal = "emilytape_desc", splashPath = "Evidence/emilytape" } });
    }

    /// <summary>
    /// The collectibles that the save's flags index: a photo path and text ids for each of the
    /// three stations (purifying, blacklisting, cleansing, as the tutorial marks them sighted; the
    /// body shows the EXP the station gives), a photo path for each theme code's Emily tape, and
    /// for each of the eight photo rows (Alice, Dahlia, Evelyn, Ivy, Katherine, Marie, Rose,
    /// Vesper) a text shown with the persona's name and five photos' titles and paths.
    /// </summary>
    private static void CollectibleTables(PauseMenuController pause)
    {
        string[] stations = Ids("station", 3);
        SceneObjects.Set(pause, "stationPhotoPath", Ids("Collectibles/station", 3));
        SceneObjects.Set(pause, "stationTitleString", stations);
        SceneObjects.Set(pause, "stationBodyString", Array.ConvertAll(stations, id => id + "_desc"));
        SceneObjects.Set(pause, "stationExpString", new[] { "50", "200", "0" });
        SceneObjects.Set(pause, "stationExtraString", Array.ConvertAll(stations, id => id + "_extra"));
        SceneObjects.Set(pause, "emilyTapePhotoPath", Ids("Collectibles/tape", 7));
        string[] personas = { "alice", "dahlia", "evelyn", "ivy", "katherine", "marie", "rose", "vesper" };
        SceneObjects.Set(pause, "photoUIDatas", Array.ConvertAll(personas, name => new PhotoUIData
        {
            titleLocal = "Photos_Generic",
            descLocal = Ids("photo", 5),
            splashPath = Ids("Collectibles/photo_" + name, 5),
        }));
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

    /// <summary>
    /// The case file, hidden until it is opened: its canvas, the clue board's slot template and a
    /// column of clue lines, each picked by a click or dragged onto the board (a pointer over one
    /// selects it, its selection names the interact button's action); the back, check, reset and
    /// close buttons, the chapter arrows, the evaluation's speed-up, the cheat (the code enables
    /// it with the cheats), the demo's continue, and the done screen's close and back.
    /// </summary>
    private static void CaseFile(SceneObjects scene, ProfilerUIController profiler)
    {
        scene.Add<Canvas>(profiler.gameObject);
        CanvasGroup canvas = (CanvasGroup)SceneObjects.Get(profiler, "profilerCanvas");
        canvas.alpha = 0f;
        canvas.interactable = false;
        canvas.blocksRaycasts = false;
        ProfilerButtonController slot = scene.Child<ProfilerButtonController>(profiler.gameObject, "ClueSlot");
        slot.targetButton.gameObject.AddComponent<Image>();
        SceneObjects.Set(profiler, "profilerClueOptions", slot);
        SceneObjects.Set(profiler, "levelLocalID", "profilerlevel");
        SceneObjects.Set(profiler, "discoveredLocalID", "cluesdiscovered");
        SceneObjects.Set(profiler, "tokenRewardTier", new[] { 1, 3, 5 });
        const int clueButtons = 8;
        Button[] lines = ImageButtons(scene, profiler, "ClueButton", clueButtons);
        for (int i = 0; i < lines.Length; i++)
        {
            int line = i;
            Click(lines[i], () => profiler.ProfilerOnLeftClick(line));
            Trigger(scene, lines[i], EventTriggerType.BeginDrag, profiler.OnLineBeginDrag);
            Trigger(scene, lines[i], EventTriggerType.Drag, profiler.OnLineDrag);
            Trigger(scene, lines[i], EventTriggerType.EndDrag, profiler.OnLineEndDrag);
            Trigger(scene, lines[i], EventTriggerType.PointerEnter, profiler.OnPointerEnter);
            Trigger(scene, lines[i], EventTriggerType.Select, profiler.OnPointerSelect);
        }
        SceneObjects.Set(profiler, "cluesAvailableButton", lines);
        SceneObjects.Set(profiler, "cluesAvailableText", scene.Children<Text>(profiler, "ClueText", clueButtons));
        SceneObjects.Set(profiler, "cluesBackText", scene.Children<CanvasGroup>(profiler, "ClueBack", clueButtons));
        SceneObjects.Set(profiler, "cluesAvailableIcon", scene.Children<Image>(profiler, "ClueIcon", clueButtons));

        Click((Button)SceneObjects.Get(profiler, "backSelectable"), profiler.ShowContinueScreen);
        Click((Button)SceneObjects.Get(profiler, "checkCluesButton"), profiler.EvaluateJournal);
        Click((Button)SceneObjects.Get(profiler, "resetButton"), profiler.ResetButtonClick);
        Click((Button)SceneObjects.Get(profiler, "closeSelectable"), profiler.CloseButtonClick);
        Click((Button)SceneObjects.Get(profiler, "previousLevelButton"), profiler.PreviousLevelButtonClick);
        Click((Button)SceneObjects.Get(profiler, "nextLevelButton"), profiler.NextLevelButtonClick);
        Click((Button)SceneObjects.Get(profiler, "speedUpButton"), profiler.SpeedUpButtonClick);
        Click((Button)SceneObjects.Get(profiler, "cheatButton"), profiler.CheatButtonClick);
        Click((Button)SceneObjects.Get(profiler, "demoContinueButton"), profiler.DemoContinueButtonPressed);
        // The done screen (the level's end, asked first): its default closes the case file
        // forward, its other button goes back to it.
        CanvasGroup done = (CanvasGroup)SceneObjects.Get(profiler, "continueDoneSection");
        Button doneClose = ViewAsButton(scene, profiler, "continueDoneDefaultSelect");
        doneClose.transform.SetParent(done.transform, false);
        Click(doneClose, profiler.CloseButtonClick);
        Click(scene.Child<Button>(done.gameObject, "DoneBack"), profiler.HideContinueDoneScreen);
        CaseFileControls(scene, profiler);
    }

    /// <summary>
    /// The case file's continue screen, which Cancel and the back button open: its default leaves
    /// the case file back to the level (as Cancel does where the screen is not offered), its other
    /// button goes back to the case file; and its hint button with the hint's pages.
    /// </summary>
    private static void CaseFileControls(SceneObjects scene, ProfilerUIController profiler)
    {
        Prompt(scene, profiler, "continueSection", "continueDefaultSelect", profiler.BackButtonClick, profiler.HideContinueScreen);
        HintControls(scene, profiler, profiler.gameObject, profiler.ToggleHintSection, profiler.PreviousHintPage, profiler.NextHintPage);
    }

    /// <summary>
    /// A screen's hint: a button toggling it (under toggleParent), and the overlay's pages with its
    /// previous and next buttons on it.
    /// </summary>
    private static void HintControls(SceneObjects scene, Component owner, GameObject toggleParent, UnityAction toggle, UnityAction previous, UnityAction next, int pages = 3)
    {
        CanvasGroup overlay = (CanvasGroup)SceneObjects.Get(owner, "hintSection");
        SceneObjects.Set(owner, "hintPages", scene.Children<CanvasGroup>(overlay, "HintPage", pages));
        foreach (string field in new[] { "hintPrevButton", "hintNextButton" })
        {
            Button button = (Button)SceneObjects.Get(owner, field);
            button.transform.SetParent(overlay.transform, false);
            Click(button, field == "hintPrevButton" ? previous : next);
        }
        Click(scene.Child<Button>(toggleParent, "Hint"), toggle);
    }

    /// <summary>
    /// The movie editor: the level's clip list (the count shows a level's fifteen), each clip's
    /// button (a pointer over it selects it, its selection shows its settings, its click adds or
    /// moves it in the playlist) and its settings' transition and cut buttons; the playlist's five
    /// slots (one block of the saved movie), each with a mark for every cut position; the back and
    /// submit buttons; the submission's continue and speed-up, the enhancement cards (each flips
    /// on a click) with their skip and next, and the review's previous, next and done.
    /// </summary>
    private static void MovieEditor(SceneObjects scene, MovieEditorControllerV2 editor)
    {
        int cuts = System.Enum.GetValues(typeof(MovieCutPositions)).Length;
        MovieEditorClipUIComponents[] clips = new MovieEditorClipUIComponents[15];
        for (int i = 0; i < clips.Length; i++)
        {
            clips[i] = scene.Child<MovieEditorClipUIComponents>(editor.gameObject, "Clip " + i);
            SceneObjects.Set(clips[i], "cutPositions", scene.Children<CanvasGroup>(clips[i], "Cut", cuts));
            int clip = i;
            Button button = clips[i].clipButton;
            Trigger(scene, button, EventTriggerType.PointerEnter, data => editor.SelectTargetClip(clip));
            Trigger(scene, button, EventTriggerType.Select, data => editor.OnSelectTargetClip(clip));
            Click(button, () => editor.TargetAddClipSelected(clip));
            GameObject settings = clips[i].settingLayer.gameObject;
            Click(scene.Child<Button>(settings, "Transition"), () => editor.TargetTransitionButtonPressed(clip));
            Click(scene.Child<Button>(settings, "CutPosition"), () => editor.TargetCutPositionButtonPressed(clip));
        }
        Click(scene.Child<Button>(editor.gameObject, "Back"), editor.ShowContinueSection);
        Click(scene.Child<Button>(editor.gameObject, "Submit"), editor.ShowProceedSection);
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
        SceneObjects.Set(editor, "enhBlacklistedNameLocalID", "enhblacklistedname");
        SceneObjects.Set(editor, "enhBlacklistedInfoLocalID", "enhblacklistedinfo");
        // The bonus goals: a label for each piece (the cut positions' and transitions' ids, in
        // BonusPiecesType order), a format for each goal type, and up to seven goal rows.
        SceneObjects.Set(editor, "bonusTypeLocalID", new[] { "cutpos_front", "cutpos_middle", "cutpos_back", "transition_cut", "transition_fade_black", "transition_fade_white", "transition_crossfade" });
        SceneObjects.Set(editor, "bonusRequirementLocalID", Array.ConvertAll(Enum.GetNames(typeof(BonusRequirementType)), type => "bonusrequirement_" + type.ToLower()));
        SceneObjects.Set(editor, "bonusRequirementText", scene.Children<Text>((RectTransform)SceneObjects.Get(editor, "bonusRequirementContainer"), "BonusRequirement", 7));

        // The submission's enhancement cards (one per playlist slot and a bonus one) and their art
        // for each character, and the review: a reviewer with a quote for each of the five kinds,
        // an EXP factor, a token mark and a text for each of the three tiers and four pages.
        EnhancementCardUI[] cards = new EnhancementCardUI[playlist.Length + 1];
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i] = scene.Child<EnhancementCardUI>(editor.gameObject, "Card " + i, typeof(CanvasGroup));
            Click(scene.Add<Button>(cards[i].gameObject), cards[i].FlipCard);
        }
        Click((Button)SceneObjects.Get(editor, "submitCurseContinueButton"), editor.SubmissionContinueButtonClick);
        Click((Button)SceneObjects.Get(editor, "submitSpeedupButton"), editor.SubmitSpeedup);
        Click(ViewAsButton(scene, editor, "enhSkipButton"), editor.EnhSkipButtonPressed);
        Click(ViewAsButton(scene, editor, "enhContButton"), editor.EnhNextButtonPressed);
        SceneObjects.Set(editor, "reviewPrevButton", ReviewButton(scene, editor, "ReviewPrevious", editor.ReviewPreviousButtonPressed));
        SceneObjects.Set(editor, "reviewNextButton", ReviewButton(scene, editor, "ReviewNext", editor.ReviewNextButtonPressed));
        SceneObjects.Set(editor, "reviewDoneButton", ReviewButton(scene, editor, "ReviewDone", editor.ReviewDoneButtonPressed));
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
        MovieEditorControls(scene, editor);
    }

    /// <summary>
    /// The movie editor's controls that its keys also reach, on the editor's section: play and
    /// stop (one shown at a time), remove and preview of the selected clip, and the hint button
    /// with the hint's pages; and the prompts that the submit and back buttons open, as the keys
    /// do: the proceed section (its default submits) and the continue section (its default leaves
    /// the editor), each with a button going back to the editor.
    /// </summary>
    private static void MovieEditorControls(SceneObjects scene, MovieEditorControllerV2 editor)
    {
        GameObject section = ((CanvasGroup)SceneObjects.Get(editor, "movieEditorSection")).gameObject;
        Button play = scene.Child<Button>(section, "Play");
        Click(play, editor.PlayButtonPressed);
        SceneObjects.Set(editor, "playButton", play.gameObject);
        Button stop = scene.Child<Button>(section, "Stop");
        Click(stop, editor.StoppedButtonPressed);
        SceneObjects.Set(editor, "stopButton", stop.gameObject);
        Click(scene.Child<Button>(section, "Remove"), editor.RemoveButtonPressed);
        Click(scene.Child<Button>(section, "Preview"), editor.PreviewButtonPressed);
        HintControls(scene, editor, section, editor.ToggleHintSection, editor.PreviousHintPage, editor.NextHintPage);

        Prompt(scene, editor, "proceedSection", "proceedDefaultSelectable", editor.SubmitButtonPressed, editor.HideProceedSection);
        Prompt(scene, editor, "continueSection", "continueDefaultSelectable", editor.BackButtonPressed, editor.HideContinueSection);
    }

    /// <summary>A prompt section: its default selectable confirms, its back button hides it.</summary>
    private static void Prompt(SceneObjects scene, Component owner, string section, string confirmField, UnityAction confirm, UnityAction hide)
    {
        CanvasGroup prompt = (CanvasGroup)SceneObjects.Get(owner, section);
        Button yes = ViewAsButton(scene, owner, confirmField);
        yes.transform.SetParent(prompt.transform, false);
        Click(yes, confirm);
        Click(scene.Child<Button>(prompt.gameObject, "Back"), hide);
    }

    /// <summary>A review page button: the object the code shows and hides, holding the button.</summary>
    private static GameObject ReviewButton(SceneObjects scene, Component editor, string name, UnityAction handler)
    {
        Button button = scene.Child<Button>(editor.gameObject, name);
        Click(button, handler);
        return button.gameObject;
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

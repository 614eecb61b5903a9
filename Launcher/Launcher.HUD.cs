using System;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.AI;
using Dollhouse.Mapgen;
using UnityEngine;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The level's HUD and the tables the GUI looks its texts up in: the HUD's ability carousel,
    /// headers, status-effect slots, scoreboard rows, kill feed and threat indicator template; the
    /// objectives, hints, map names, versus hints, station infos and pickup messages by the ids
    /// their callers pass.
    /// </summary>
    static partial void HUDScene(BootScene boot)
    {
        SceneObjects scene = boot.Scene;
        HUD(scene, boot.Gui.GetComponentInChildren<GUIControllerV2>(true));
        TextTables(boot.Gui.GetComponent<GUIController>());

        // The level's managers: the chase music's danger camera (off until a chase), the swarm's
        // taunt (the one recording the subtitles know) and the corner scares the levels allow.
        AmbientMusicController music = boot.Managers.GetComponentInChildren<AmbientMusicController>(true);
        Camera danger = scene.Child<Camera>(music.gameObject, "DangerSenseCamera");
        danger.enabled = false;
        SceneObjects.Set(music, "dangerSenseCam", scene.Add<RainCameraController>(danger.gameObject));
        SceneObjects.Set(boot.Managers.GetComponentInChildren<MonsterSwarmController>(true), "taunts", new List<string> { "ThisisaRecording" });
        SceneObjects.Set(boot.Managers.GetComponentInChildren<CornerScaresController>(true), "whiteList",
            new List<CornerScareType>((CornerScareType[])Enum.GetValues(typeof(CornerScareType))));
    }

    /// <summary>
    /// The GUI's text tables, an entry for each id the code passes: the objectives, the hints (no
    /// key inlined), the versus themes' names, the versus hints, the stations' infos on a
    /// processed recording and the pickups' first-sight messages.
    /// </summary>
    private static void TextTables(GUIController gui)
    {
        string objectives = "cannister collectmemories collectmemories13 editmemories editscript exposeit eyepick finalboss findescape "
            + "headbackcutting headbacktodressing lookleft lookright masterkey obgfinish objanalyzedoll objanalyzeman objanalyzememblock "
            + "objanalyzetrap objcollectcharge objcollectchlkbox objcollectkey objcollectstock objdoodle3times objerase3times objfindrepair "
            + "objflashdisabletrap objflashmannequin objflashmemoryblock objfocus objhealyoureye objlightprompt objplayback objsprint "
            + "objswapabilities objunfocus objunlockdoor objunlocklostroom objuseability objviewitem objviewscanned pickupradio puzzleroom "
            + "puzzlestart resumesearch returnstation scanformemory unlockpuzzle usesafe";
        gui.objectiveDisplays = Array.ConvertAll(objectives.Split(' '),
            id => new GUIControllerV2.ObjectiveData { id = id, displayLocal = "objective_" + id });
        string hints = "ability abiloncd bodybag bodybags cannotsightswap carousel carousel2 casefile chalk clockpuzzle closedoor clue "
            + "cutting detectscan doodle dressing emilypuzzle escapeKeyFocus escapeKeyPicked essence eye flashlight focus ghosting key "
            + "lenscharge lockeddoor lookleft lookright masterKeyFocus memory movie nextability notenoughchalk notenoughcharge "
            + "notenoughrepairkit notenoughstock notrightnow obgfinish openDoorReq openExitDoorReq openFinalDoorReq opendoor painting "
            + "photoFocus playback popStars popblackmem popchalkfull popchargefull poperase popescape popextractedmem popgenpuzzle "
            + "popkeyfull poprepairkitfull popsecmem popstockfull promptfocus puzintfilmset puzzle puzzlebeacon radio repaireye repairkit "
            + "returnsightswap safe sprint stab tapeRecFocus togglehint tvpuzzle unlockdoor vinylFocus wakeup";
        gui.hintMessages = Array.ConvertAll(hints.Split(' '), id => new HintMessagePair { id = id, localID = "hint_" + id, action = "" });
        gui.mapNames = Array.ConvertAll(new[] { MapThemeType.House, MapThemeType.Hotel, MapThemeType.Hospital }, t => new MapThemeLocalization
        {
            theme = t,
            values = new[] { new LocalizationStringPair { localID = "mapname_" + t.ToString().ToLower(), value = "The " + t } },
        });
        gui.mpHintDatas = Array.ConvertAll("death offdeath kill killsurvive offscript take10 lastshot".Split(' '),
            id => new MPHintData { id = id, titleLocalID = "mphint_" + id, bodyLocalID = "mphint_" + id + "_desc" });
        gui.interactiveInfoData = Array.ConvertAll(new[] { "Cleanse", "Blacklist", "Secure" },
            id => new InteractiveInfo { id = id, titleLocalID = "info_" + id.ToLower(), bodyLocalID = "info_" + id.ToLower() + "_desc", disclaimerLocalID = "" });
        gui.interactMessages = Array.ConvertAll("essence photo vinyl clue star key chalk repairkit".Split(' '),
            id => new TutorialInteractionMessages { id = id, localID = "interact_" + id, localID2 = "interact_" + id, action = "" });
    }

    /// <summary>
    /// The HUD: the three ability type marks (left, centre, right) and a marker for each list
    /// (LUCID, CHALK, REEL), five ability slots whose name and name back fade with a CanvasGroup
    /// and a slot border for each list, the headers' texts (not full, full), a status-effect text
    /// for each type and three slots to show them, the scoreboard's rows and its two leader marks,
    /// the kill feed's lines, and the threat indicator template.
    /// </summary>
    private static void HUD(SceneObjects scene, GUIControllerV2 hud)
    {
        SceneObjects.Set(hud, "abilityTypeIcon", scene.Children<Image>(hud, "AbilityType", 3));
        SceneObjects.Set(hud, "abilityMarkers", Array.ConvertAll(new[] { "LUCID", "CHALK", "REEL" },
            n => new GUIAbilityMarker { name = n, iconSprite = new Sprite(), altIconSprite = new Sprite() }));
        GUIControllerV2.AbilitiesUIIcon[] icons = scene.Rows<GUIControllerV2.AbilitiesUIIcon>(hud, 5);
        foreach (GUIControllerV2.AbilitiesUIIcon icon in icons)
        {
            icon.nameGroup = scene.Add<CanvasGroup>(icon.nameText.gameObject);
            icon.nameBackGroup = scene.Add<CanvasGroup>(icon.nameBackground.gameObject);
        }
        SceneObjects.Set(hud, "abilitiesIcons", icons);
        SceneObjects.Set(hud, "bordersSprites", Blank<Sprite>(3));
        SceneObjects.Set(hud, "headerStringReel", new[] { "headerreel", "headerreelfull" });
        SceneObjects.Set(hud, "headerStringClues", new[] { "CLUES", "ALL CLUES" });

        string[] effects = Enum.GetNames(typeof(StatusEffectType));
        SceneObjects.Set(hud, "statusEffectLocalID", Array.ConvertAll(effects, e => "status_" + e.ToLower()));
        SceneObjects.Set(hud, "statusEffectSprites", Blank<Sprite>(effects.Length));
        CanvasGroup[] slots = scene.Children<CanvasGroup>(hud, "StatusEffect", 3);
        SceneObjects.Set(hud, "statusEffectElement", slots);
        SceneObjects.Set(hud, "statusEffectBackIcon", Array.ConvertAll(slots, s => scene.Child<Image>(s.gameObject, "Back")));
        SceneObjects.Set(hud, "statusEffectFrontIcon", Array.ConvertAll(slots, s => scene.Child<Image>(s.gameObject, "Front")));
        SceneObjects.Set(hud, "statusEffectText", Array.ConvertAll(slots, s => scene.Child<Text>(s.gameObject, "Text")));

        SceneObjects.Set(hud, "scoreboardItems", scene.Rows<ScoreboardComponents>(hud, 8));
        SceneObjects.Set(hud, "scoreboardFirstPlaceIcon", scene.Children<Image>(hud, "FirstPlace", 2));
        SceneObjects.Set(hud, "mpDisplayMessages", scene.Children<Text>(hud, "MPMessage", 4));

        GameObject templates = scene.Child(hud.gameObject, "Templates");
        templates.SetActive(false);
        SceneObjects.Set(hud, "threatsIndicatorPrefab", scene.Child<ThreatsIndicatorController>(templates, "ThreatsIndicator").gameObject);
    }
}

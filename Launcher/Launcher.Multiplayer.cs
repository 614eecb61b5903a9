using System;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.Multiplayer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The multiplayer menu: one page for each id the code names (its own CanvasGroup section,
    /// under one section parent inside the menu's canvas group), the party displays, the kick
    /// buttons with their labels, the chat output with its size fitter, the server name and
    /// password placeholders, and the scene's skybox material, which opening the menu sets. The
    /// pages' buttons, each page's default one of its own controls: hosting, the quick match, the
    /// how-to, the options, the loadout and quit on the main page; the vote, privacy, invite, kick,
    /// cast, name, password and close on the host's lobby, leave on the player's; the confirm and
    /// edit pages' confirms; the kick page's player buttons; the three choices of each vote and the
    /// ready button; the preparation's result rows, cast, safe, ready and options buttons and a
    /// character icon for each playable character; a back button on every page but the
    /// preparation; the how-to's pages and buttons. A party display opens its player's profile, the
    /// chat input sends its line when its edit ends and its slider scrolls it, and the results'
    /// leave confirm leaves the scoreboard. The character select is the main menu's, shared; the
    /// vote's choices are a few themes, sizes, token counts and times; the loading screen has a row
    /// for each versus player.
    /// </summary>
    static partial void MultiplayerScene(BootScene boot)
    {
        SceneObjects scene = boot.Scene;
        if (RenderSettings.skybox == null)
        {
            RenderSettings.skybox = new Material();
        }

        MultiplayerMenuController mp = boot.Gui.GetComponentInChildren<MultiplayerMenuController>(true);
        GameObject mpGO = mp.gameObject;
        GameObject pagesGO = scene.Child(mpGO, "Pages");
        MPMenuID[] ids = (MPMenuID[])Enum.GetValues(typeof(MPMenuID));
        MPMenuPagesInfo[] pages = new MPMenuPagesInfo[ids.Length];
        for (int i = 0; i < ids.Length; i++)
        {
            MPMenuPagesInfo page = new MPMenuPagesInfo();
            SceneObjects.Serialized(page);
            page.id = ids[i];
            page.centerSection = scene.Child<CanvasGroup>(pagesGO, ids[i].ToString());
            pages[i] = page;
        }
        mp.mpPages = pages;
        Func<MPMenuID, GameObject> pageGO = id => Array.Find(pages, p => p.id == id).centerSection.gameObject;

        // The menu's canvas group is on the menu itself, over its pages, so a screen opened over
        // the menu (options, loadout, character select) takes the pages' clicks away.
        UnityEngine.Object.Destroy(((CanvasGroup)SceneObjects.Get(mp, "multiplayerMenu")).gameObject);
        SceneObjects.Set(mp, "multiplayerMenu", scene.Add<CanvasGroup>(mpGO));

        mp.partyMemberDisplays = scene.Rows<MultiplayerMenuController.PartyDisplays>(mp, 8);
        mp.defaultPlayerSprite = new Sprite();
        Button[] kickButtons = scene.Children<Button>(mp, "KickButton", 7);
        foreach (Button kick in kickButtons)
        {
            scene.Child<Text>(kick.gameObject, "Label");
        }
        SceneObjects.Set(mp, "playerKickButtons", kickButtons);

        Text chatOutput = (Text)SceneObjects.Get(mp, "chatboxOutputText");
        scene.Add<ContentSizeFitter>(chatOutput.gameObject);
        foreach (string field in new[] { "serverNameInput", "serverPassInput" })
        {
            InputField input = (InputField)SceneObjects.Get(mp, field);
            input.placeholder = scene.Child<Text>(input.gameObject, "Placeholder");
        }

        MenuButtons(scene, mp, pageGO);
        VoteAndPreparation(scene, boot, mp, pageGO);
        MPBackButtons(scene, mp);
        MPHowTo(scene, mp);

        // The party displays open their player's profile.
        for (int i = 0; i < mp.partyMemberDisplays.Length; i++)
        {
            int target = i;
            scene.Add<Button>(mp.partyMemberDisplays[i].section.gameObject).onClick.AddListener(() => mp.OnPartyClick(target));
        }

        // The chat input sends its line when its edit ends; its slider scrolls the chat.
        ((InputField)SceneObjects.Get(mp, "chatboxInputField")).onEndEdit.AddListener(line => mp.SendNewLineToChatbox());
        ((Slider)SceneObjects.Get(mp, "chatboxSlider")).onValueChanged.AddListener(value => mp.ChatboxSliderValueChanged());

        // The character select the lobby's cast opens, and the one the vote resets, is the main menu's.
        CharacterSelectController select = (CharacterSelectController)SceneObjects.Get(boot.Menu, "characterSelect");
        SceneObjects.Set(mp, "characterSelect", select);
        boot.Gui.GetComponent<GUIController>().charSelectUI = select;

        // The results' leave confirm button (on its confirm section) leaves the scoreboard.
        MPResultsUIControllerV2 results = boot.Gui.GetComponentInChildren<MPResultsUIControllerV2>(true);
        CanvasGroup confirm = (CanvasGroup)SceneObjects.Get(results, "leaveConfirmCanvas");
        Button leave = scene.Child<Button>(confirm.gameObject, "QuitConfirm");
        leave.onClick.AddListener(results.LeaveScoreboardConfirmed);
        SceneObjects.Set(results, "quitConfirmButton", leave.gameObject);
        Results(scene, results);
    }

    /// <summary>
    /// The versus results: a base EXP for each party index, the EXP texts (gain, level + 1,
    /// level + 2, progress) in their section, a slide-in with the player's name for each player a
    /// lobby holds, and the stats panel's row for each (name, recordings, keys, bottles, chalk).
    /// The show, hide and quit buttons call their handlers.
    /// </summary>
    private static void Results(SceneObjects scene, MPResultsUIControllerV2 results)
    {
        int players = 8;
        SceneObjects.Set(results, "expBaseAmount", new[] { 50, 50, 50, 50, 50, 50, 50, 50 });
        SceneObjects.Set(results, "expTexts", scene.Children<Text>((CanvasGroup)SceneObjects.Get(results, "expSection"), "ExpText", 4));
        CanvasGroup[] slideIns = scene.Children<CanvasGroup>((CanvasGroup)SceneObjects.Get(results, "resultsSection"), "SlideIn", players);
        CanvasGroup[] rows = scene.Children<CanvasGroup>((CanvasGroup)SceneObjects.Get(results, "dataSection"), "Row", players);
        SceneObjects.Set(results, "resultsSlideIns", slideIns);
        SceneObjects.Set(results, "playerDataSections", rows);
        SceneObjects.Set(results, "playerNameTexts", Array.ConvertAll(slideIns, s => scene.Child<Text>(s.gameObject, "Name")));
        foreach (string field in new[] { "playerNameDataTexts", "playerRecordingTexts", "playerKeyTexts", "playerBottleTexts", "playerChalkTexts" })
        {
            SceneObjects.Set(results, field, Array.ConvertAll(rows, r => scene.Child<Text>(r.gameObject, field)));
        }
        Click(ViewAsButton(scene, results, "showButton"), results.ShowStatsButtonPressed);
        Click(ViewAsButton(scene, results, "hideButton"), results.HideStatsButtonPressed);
        Click(ViewAsButton(scene, results, "quitButton"), results.LeaveScoreboardRequested);
    }

    /// <summary>
    /// The pages' buttons and default focus. The main page: quick match (its default), hosting,
    /// the how-to, the options, the loadout and quit. The host's lobby: the vote (its default),
    /// privacy, invite, kick, cast, the server name and password pages, and close, also its back.
    /// The player's lobby: leave, its default and back. The confirm pages (close, leave, quit): a
    /// confirm (their default). The name and password pages: the input (their default) and a
    /// confirm. The kick page: a button for each player and its cancel (its default and back).
    /// Every other page but the preparation has a back button to the page below (from the main
    /// page, to the main menu), its default where it has no other control.
    /// </summary>
    private static void MenuButtons(SceneObjects scene, MultiplayerMenuController mp, Func<MPMenuID, GameObject> page)
    {
        GameObject main = page(MPMenuID.MAIN);
        Button host = (Button)SceneObjects.Get(mp, "startLobbyButton");
        host.transform.SetParent(main.transform, false);
        host.onClick.AddListener(mp.HostServer);
        Button quick = scene.Child<Button>(main, "QuickMatch");
        quick.onClick.AddListener(mp.StartServerSearching);
        MPPage(mp, MPMenuID.MAIN).defaultFocus = quick;
        Click(scene.Child<Button>(main, "HowTo"), mp.ShowHowToPage);
        Click(scene.Child<Button>(main, "Options"), mp.OpenOptionsMenu);
        Click(scene.Child<Button>(main, "Loadout"), mp.OpenEquipMenu);
        Click(scene.Child<Button>(main, "Quit"), () => mp.MoveToTargetMenu("QUIT"));

        GameObject lobby = page(MPMenuID.LOBBY_HOST);
        Button vote = (Button)SceneObjects.Get(mp, "startVoteButton");
        vote.transform.SetParent(lobby.transform, false);
        vote.onClick.AddListener(mp.StartVote);
        MPPage(mp, MPMenuID.LOBBY_HOST).defaultFocus = vote;
        Button privacy = scene.Child<Button>(lobby, "Privacy");
        privacy.onClick.AddListener(mp.ToggleServerPrivacy);
        privacy.onClick.AddListener(mp.SetNewServerPrivacyText);
        scene.Child<Button>(lobby, "Invite").onClick.AddListener(mp.SetupInviteSection);
        scene.Child<Button>(lobby, "Kick").onClick.AddListener(mp.SetupKickPlayer);
        scene.Child<Button>(lobby, "Cast").onClick.AddListener(mp.CastButton);
        Click(scene.Child<Button>(lobby, "Name"), () => mp.MoveToTargetMenu("NAME_CHANGE"));
        Click(scene.Child<Button>(lobby, "Password"), () => mp.MoveToTargetMenu("PASS_CHANGE"));
        MPPage(mp, MPMenuID.LOBBY_HOST).backButton = scene.Child<Button>(lobby, "Close");
        Click(MPPage(mp, MPMenuID.LOBBY_HOST).backButton, () => mp.MoveToTargetMenu("CLOSE_LOBBY"));
        Button leave = scene.Child<Button>(page(MPMenuID.LOBBY_PLAYER), "Leave");
        Click(leave, () => mp.MoveToTargetMenu("LEAVE_LOBBY"));
        MPPage(mp, MPMenuID.LOBBY_PLAYER).defaultFocus = leave;
        MPPage(mp, MPMenuID.LOBBY_PLAYER).backButton = leave;

        MPConfirm(scene, MPPage(mp, MPMenuID.CLOSE_LOBBY), mp.CloseServer);
        MPConfirm(scene, MPPage(mp, MPMenuID.LEAVE_LOBBY), () => mp.LeaveServer());
        MPConfirm(scene, MPPage(mp, MPMenuID.QUIT), mp.QuitGame);
        var edits = new (MPMenuID, string, UnityAction)[]
        {
            (MPMenuID.NAME_CHANGE, "serverNameInput", mp.SetServerName),
            (MPMenuID.PASS_CHANGE, "serverPassInput", mp.SetServerPassword),
        };
        foreach ((MPMenuID id, string field, UnityAction confirm) in edits)
        {
            InputField input = (InputField)SceneObjects.Get(mp, field);
            input.transform.SetParent(page(id).transform, false);
            MPConfirm(scene, MPPage(mp, id), confirm);
            MPPage(mp, id).defaultFocus = input;
        }

        // Kick button i shows party member i + 1 (the list leaves the host out).
        Button[] kicks = (Button[])SceneObjects.Get(mp, "playerKickButtons");
        for (int i = 0; i < kicks.Length; i++)
        {
            int target = i + 1;
            kicks[i].transform.SetParent(page(MPMenuID.KICK_PLAYER).transform, false);
            kicks[i].onClick.AddListener(() => mp.KickPlayer(target));
        }
        Button cancelKick = (Button)SceneObjects.Get(mp, "cancelKickButton");
        cancelKick.transform.SetParent(page(MPMenuID.KICK_PLAYER).transform, false);
        cancelKick.onClick.AddListener(mp.MoveToPreviousPage);
        MPPage(mp, MPMenuID.KICK_PLAYER).defaultFocus = cancelKick;
        MPPage(mp, MPMenuID.KICK_PLAYER).backButton = cancelKick;
    }

    /// <summary>The menu's page of the id.</summary>
    private static MPMenuPagesInfo MPPage(MultiplayerMenuController mp, MPMenuID id)
    {
        return Array.Find(mp.mpPages, p => p.id == id);
    }

    /// <summary>A page's confirm button, its default (the back button comes with the others).</summary>
    private static void MPConfirm(SceneObjects scene, MPMenuPagesInfo page, UnityAction confirm)
    {
        page.defaultFocus = scene.Child<Button>(page.centerSection.gameObject, "Confirm");
        Click(page.defaultFocus, confirm);
    }

    /// <summary>The back button of every page that has none yet, but the preparation's.</summary>
    private static void MPBackButtons(SceneObjects scene, MultiplayerMenuController mp)
    {
        foreach (MPMenuPagesInfo page in mp.mpPages)
        {
            if (page.backButton == null && page.id != MPMenuID.PRESHOW)
            {
                page.backButton = scene.Child<Button>(page.centerSection.gameObject, "Back");
                Click(page.backButton, mp.MoveToPreviousPage);
                if (page.defaultFocus == null)
                {
                    page.defaultFocus = page.backButton;
                }
            }
        }
    }

    /// <summary>
    /// The how-to over the pages: its background, three pages each with its splash, the art's
    /// paths, and its buttons (previous, next, close), which its opening makes usable.
    /// </summary>
    private static void MPHowTo(SceneObjects scene, MultiplayerMenuController mp)
    {
        CanvasGroup canvas = (CanvasGroup)SceneObjects.Get(mp, "howToCanvas");
        ((Image)SceneObjects.Get(mp, "howToBackground")).transform.SetParent(canvas.transform, false);
        SceneObjects.Set(mp, "howToBackgroundPath", "MPHowTo/Background");
        CanvasGroup[] pages = scene.Children<CanvasGroup>(canvas, "HowToPage", 3);
        Image[] splashes = new Image[pages.Length];
        string[] paths = new string[pages.Length];
        for (int i = 0; i < pages.Length; i++)
        {
            splashes[i] = scene.Child<Image>(pages[i].gameObject, "Splash");
            paths[i] = "MPHowTo/Page " + i;
        }
        SceneObjects.Set(mp, "howToPages", pages);
        SceneObjects.Set(mp, "howToSplashes", splashes);
        SceneObjects.Set(mp, "howToSpritesPath", paths);
        Button previous = scene.Child<Button>(canvas.gameObject, "Previous");
        Button next = scene.Child<Button>(canvas.gameObject, "Next");
        Button close = scene.Child<Button>(canvas.gameObject, "Close");
        Click(previous, mp.PreviousHowToPage);
        Click(next, mp.NextHowToPage);
        Click(close, mp.HideHowToPage);
        SceneObjects.Set(mp, "howToButtons", new[] { previous, next, close });
    }

    /// <summary>
    /// The vote's choices (three of each kind: themes, sizes, token counts, times),
    /// its buttons, and the preparation page's rows and buttons.
    /// </summary>
    private static void VoteAndPreparation(SceneObjects scene, BootScene boot, MultiplayerMenuController mp, Func<MPMenuID, GameObject> page)
    {
        MultiplayerManager manager = boot.Managers.GetComponentInChildren<MultiplayerManager>(true);
        MapThemeType[] themes = { MapThemeType.House, MapThemeType.Hotel, MapThemeType.Hospital };
        List<ThemeVoteOption> themeOptions = (List<ThemeVoteOption>)SceneObjects.Get(manager, "themeOptions");
        List<SizeVoteOption> sizeOptions = (List<SizeVoteOption>)SceneObjects.Get(manager, "sizeOptions");
        for (int i = 0; i < 3; i++)
        {
            string theme = themes[i].ToString();
            themeOptions.Add(new ThemeVoteOption { name = theme, localId = theme.ToLower(), type = themes[i], durationInMinutes = 7 });
            sizeOptions.Add(new SizeVoteOption { name = "Size " + i, localId = "size" + i, size = 10 + 5 * i });
            manager.TokenOptions.Add(new TokenVoteOption { name = "Tokens " + i, localId = "tokens" + i, amount = 5 + 5 * i });
            manager.TimeOptions.Add(new TimeVoteOption { name = "Time " + i, localId = "time" + i, durationInMinutes = 7 + 3 * i });
        }

        // The vote: a button for each choice of each kind (VoteFor's number is kind * 10 + choice).
        GameObject voting = page(MPMenuID.VOTING);
        for (int kind = 0; kind < 4; kind++)
        {
            MultiplayerMenuController.VotingButtonGrouping[] buttons = new MultiplayerMenuController.VotingButtonGrouping[3];
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = scene.Child<Button>(voting, "Vote " + kind + i, typeof(Image));
                buttons[i] = new MultiplayerMenuController.VotingButtonGrouping
                {
                    button = button,
                    background = button.GetComponent<Image>(),
                    highlight = scene.Child<Image>(button.gameObject, "Highlight"),
                    text = scene.Child<Text>(button.gameObject, "Text"),
                };
                int vote = kind * 10 + i;
                button.onClick.AddListener(() => mp.VoteFor(vote));
            }
            SceneObjects.Set(mp, "votingButtons" + (kind + 1), buttons);
        }
        var firstChoices = (MultiplayerMenuController.VotingButtonGrouping[])SceneObjects.Get(mp, "votingButtons1");
        MPPage(mp, MPMenuID.VOTING).defaultFocus = firstChoices[0].button;
        Button ready = (Button)SceneObjects.Get(mp, "readyButton");
        ready.transform.SetParent(voting.transform, false);
        ready.onClick.AddListener(mp.ReadyButtonPress);

        // The preparation: the result rows (theme, size, tokens, time) with the words after the
        // numbers, the cast and safe buttons in their sections, ready, and the characters' icons.
        GameObject prep = page(MPMenuID.PRESHOW);
        Text[] rows = new Text[4];
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i] = scene.Child<Text>(prep, "Result " + i);
        }
        SceneObjects.Set(mp, "votingResults", rows);
        SceneObjects.Set(mp, "votingResultsLocalID", new[] { "rooms", "tokens", "minutes" });
        PrepButton(mp, prep, "prepCastButton", "prepButtonCast").onClick.AddListener(mp.PrepCastButtonClick);
        PrepButton(mp, prep, "prepSafeButton", "prepButtonSafe").onClick.AddListener(mp.PrepInventoryClick);
        Button prepReady = (Button)SceneObjects.Get(mp, "prepReadyButton");
        prepReady.transform.SetParent(prep.transform, false);
        prepReady.onClick.AddListener(mp.PrepReadyButtonPressed);
        MPPage(mp, MPMenuID.PRESHOW).defaultFocus = (Button)SceneObjects.Get(mp, "prepButtonCast");
        UnityEngine.Object.Destroy(((Selectable)SceneObjects.Get(mp, "prepOptionButton")).gameObject);
        Button prepOptions = scene.Child<Button>(prep, "prepOptionButton");
        Click(prepOptions, mp.OpenOptionsMenu);
        SceneObjects.Set(mp, "prepOptionButton", prepOptions);
        int characters = boot.Managers.GetComponentInChildren<UpgradeMenuController>(true).playableCharacters.Count;
        Image[] icons = new Image[characters];
        for (int i = 0; i < icons.Length; i++)
        {
            icons[i] = scene.Child<Image>(prep, "Character " + i);
        }
        SceneObjects.Set(mp, "allSelectedCharacterIcons", icons);

        // The loading screen's row for each player of a versus load (as many as a lobby holds).
        LoadingScreenController loading = boot.Gui.GetComponentInChildren<LoadingScreenController>(true);
        SceneObjects.Set(loading, "playerInfo", scene.Rows<LoadingScreenController.LoadingPlayerUI>(loading, 8));
    }

    /// <summary>A preparation button inside its section, both on the page.</summary>
    private static Button PrepButton(MultiplayerMenuController mp, GameObject page, string section, string button)
    {
        CanvasGroup group = (CanvasGroup)SceneObjects.Get(mp, section);
        group.transform.SetParent(page.transform, false);
        Button b = (Button)SceneObjects.Get(mp, button);
        b.transform.SetParent(group.transform, false);
        return b;
    }
}

using System;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.Mapgen;
using Dollhouse.Multiplayer;
using UnityEngine;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The multiplayer menu: one page for each id the code names (its own CanvasGroup section and a
    /// default button, under one section parent), the party displays, the kick buttons with their
    /// labels, the chat output with its size fitter, the server name and password placeholders, and
    /// the scene's skybox material, which opening the menu sets. The pages' buttons: hosting and the
    /// quick match on the main page; the vote, privacy, invite, kick, cast and close on the host's
    /// lobby, the close confirmed by its own page's default button; the kick page's player buttons;
    /// the three choices of each vote and the ready button; the preparation's result rows, cast,
    /// safe and ready buttons and a character icon for each playable character. A party display
    /// opens its player's profile, the chat input sends its line when its edit ends, and the
    /// results' leave confirm leaves the scoreboard. The character select is the main menu's,
    /// shared; the vote's choices are a few themes, sizes, token counts and times; the loading
    /// screen has a row for each versus player.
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
            page.defaultFocus = scene.Child<Button>(page.centerSection.gameObject, ids[i] + " Default");
            pages[i] = page;
        }
        mp.mpPages = pages;
        Func<MPMenuID, GameObject> pageGO = id => Array.Find(pages, p => p.id == id).centerSection.gameObject;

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

        // The party displays open their player's profile.
        for (int i = 0; i < mp.partyMemberDisplays.Length; i++)
        {
            int target = i;
            scene.Add<Button>(mp.partyMemberDisplays[i].section.gameObject).onClick.AddListener(() => mp.OnPartyClick(target));
        }

        // The chat input sends its line when its edit ends.
        ((InputField)SceneObjects.Get(mp, "chatboxInputField")).onEndEdit.AddListener(line => mp.SendNewLineToChatbox());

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
    }

    /// <summary>
    /// The main page's and the host lobby's buttons, the lobby's close confirm page and the kick page.
    /// </summary>
    private static void MenuButtons(SceneObjects scene, MultiplayerMenuController mp, Func<MPMenuID, GameObject> page)
    {
        Button host = (Button)SceneObjects.Get(mp, "startLobbyButton");
        host.transform.SetParent(page(MPMenuID.MAIN).transform, false);
        host.onClick.AddListener(mp.HostServer);
        scene.Child<Button>(page(MPMenuID.MAIN), "QuickMatch").onClick.AddListener(mp.StartServerSearching);

        GameObject lobby = page(MPMenuID.LOBBY_HOST);
        Button vote = (Button)SceneObjects.Get(mp, "startVoteButton");
        vote.transform.SetParent(lobby.transform, false);
        vote.onClick.AddListener(mp.StartVote);
        Button privacy = scene.Child<Button>(lobby, "Privacy");
        privacy.onClick.AddListener(mp.ToggleServerPrivacy);
        privacy.onClick.AddListener(mp.SetNewServerPrivacyText);
        scene.Child<Button>(lobby, "Invite").onClick.AddListener(mp.SetupInviteSection);
        scene.Child<Button>(lobby, "Kick").onClick.AddListener(mp.SetupKickPlayer);
        scene.Child<Button>(lobby, "Cast").onClick.AddListener(mp.CastButton);
        scene.Child<Button>(lobby, "Close").onClick.AddListener(() => mp.MoveToTargetMenu("CLOSE_LOBBY"));
        MPMenuPagesInfo close = Array.Find(mp.mpPages, p => p.id == MPMenuID.CLOSE_LOBBY);
        ((Button)close.defaultFocus).onClick.AddListener(mp.CloseServer);
        close.backButton = scene.Child<Button>(close.centerSection.gameObject, "Back");
        close.backButton.onClick.AddListener(mp.MoveToPreviousPage);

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

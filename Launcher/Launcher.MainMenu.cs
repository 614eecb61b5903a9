using System;
using Dollhouse;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menu's own scene data: the epilepsy warning's text inside its page and the button that
/// goes on to the sponsors; the sponsor logos and the order they show in; the splash button that
/// opens the main page; the main page's entries (campaign, credits, quit, options, multiplayer,
/// theatre, character select, loadout, Discord); the campaign page's buttons; the confirm of each
/// page that asks first; a back button for each page; the message popups the code shows by id;
/// the first boot's brightness screen; the credits' listener.
/// </summary>
public static partial class Launcher
{
    /// <summary>The ids the game shows ShowMenuMessage with.</summary>
    private static readonly string[] MenuMessageIds = { "mperror", "spfail", "complete", "completefirst" };

    /// <summary>The start chain and the main page: their Cancel does not go back a page (set below).</summary>
    private static readonly MenuPagesID[] StartPages = { MenuPagesID.EPILEPSY, MenuPagesID.SPONSOR, MenuPagesID.SPLASH, MenuPagesID.MAIN };

    static partial void MainMenuScene(BootScene boot)
    {
        SceneObjects scene = boot.Scene;
        MenuGUIController menu = boot.Menu;
        MenuPagesInfo[] pages = (MenuPagesInfo[])SceneObjects.Get(menu, "menuInfo");
        Func<MenuPagesID, MenuPagesInfo> page = id => MenuPage(menu, id);

        // Every page after the main page has a button back to the page below.
        foreach (MenuPagesInfo p in pages)
        {
            if (Array.IndexOf(StartPages, p.id) < 0)
            {
                p.backButton = scene.Child<Button>(p.centerSection.gameObject, p.id + " Back");
                p.backButton.onClick.AddListener(menu.MoveToPreviousPage);
            }
        }

        // The warning text fades in on the epilepsy page; its button (also on Cancel) goes on.
        MenuPagesInfo epilepsy = page(MenuPagesID.EPILEPSY);
        CanvasGroup warning = (CanvasGroup)SceneObjects.Get(menu, "epilepsySection");
        warning.transform.SetParent(epilepsy.centerSection.transform, false);
        Chain(epilepsy, () => menu.MoveToTargetMenu("SPONSOR"));

        // Two sponsor logos on the sponsor page, shown in order; Cancel does not skip them.
        MenuPagesInfo sponsor = page(MenuPagesID.SPONSOR);
        SceneObjects.Set(menu, "sponsorSections", scene.Children<CanvasGroup>(sponsor.centerSection, "Sponsor", 2));
        SceneObjects.Set(menu, "sponsorSteamDisplayOrder", new int[] { 0, 1 });
        SceneObjects.Set(menu, "sponsorPS4DisplayOrder", new int[] { 0, 1 });
        sponsor.backButton = scene.Child<Button>(sponsor.centerSection.gameObject, "SPONSOR Back");
        sponsor.backButton.gameObject.SetActive(false);

        // The splash's button (also on Cancel) opens the main page.
        Chain(page(MenuPagesID.SPLASH), () => menu.MoveToTargetMenu("MAIN"));

        // The main page: campaign (its default; the focus goes to the first campaign button shown),
        // credits and quit (Cancel asks to quit too), and an entry for each other area the menu opens.
        MenuPagesInfo main = page(MenuPagesID.MAIN);
        Click(main.defaultSelected, () => { menu.MoveToTargetMenu("CAMPAIGN"); menu.CampaignButtonFocus(); });
        Click(scene.Child<Button>(main.centerSection.gameObject, "Credits"), menu.OpenCreditsMenu);
        Button quit = scene.Child<Button>(main.centerSection.gameObject, "Quit");
        Click(quit, () => { menu.MoveToTargetMenu("QUIT"); menu.ContinueDelegateDictionary("QUIT"); });
        main.backButton = quit;
        Click(scene.Child<Button>(main.centerSection.gameObject, "Options"), menu.OpenOptionsMenu);
        Click(scene.Child<Button>(main.centerSection.gameObject, "Multiplayer"), menu.OpenMPMenu);
        Click(scene.Child<Button>(main.centerSection.gameObject, "Theatre"), () =>
        {
            menu.ResetTheatreGrid();
            menu.ResetFilter();
            menu.MoveToTargetMenu("LIBRARY");
        });
        Click(scene.Child<Button>(main.centerSection.gameObject, "CharacterSelect"), menu.OpenCharacterSelect);
        Click(scene.Child<Button>(main.centerSection.gameObject, "Loadout"), menu.OpenEquipMenu);
        Click(scene.Child<Button>(main.centerSection.gameObject, "Discord"), boot.Game.DiscordButtonClick);

        // The campaign page's buttons by index: continue and final take ask first, new game and
        // adventure ask first only over a save, delete opens its page; the selected one shows its
        // description.
        Button[] campaign = menu.campaignButtons;
        Click(campaign[0], () => { menu.MoveToTargetMenu("CONTINUE"); menu.ContinueDelegateDictionary("CONTINUE"); });
        Click(campaign[1], menu.StartNewGame);
        Click(campaign[2], menu.StartAdventureMode);
        Click(campaign[3], () => { menu.MoveToTargetMenu("FINAL_TAKE"); menu.ContinueDelegateDictionary("FINAL"); });
        Click(campaign[4], () => menu.MoveToTargetMenu("DELETE"));
        foreach (Button button in campaign)
        {
            Trigger(scene, button, EventTriggerType.Select, menu.OnCampaignButtonSelect);
        }

        // The pages that ask first: their default confirms (a page with nothing to confirm goes
        // back), the delete page's deletes the save; their back buttons stay.
        foreach (MenuPagesID id in new[] { MenuPagesID.QUIT, MenuPagesID.NEW_GAME, MenuPagesID.CONTINUE, MenuPagesID.FINAL_TAKE, MenuPagesID.CORRUPT_SAVE })
        {
            Click(page(id).defaultSelected, menu.ContinueConfirmed);
        }
        Click(page(MenuPagesID.DELETE).defaultSelected, menu.DeleteCurrentSave);

        // The message page's default closes it.
        Click(page(MenuPagesID.MENU_MESSAGE).defaultSelected, menu.MoveToPreviousPage);

        MainMenuIconMessage[] messages = new MainMenuIconMessage[MenuMessageIds.Length];
        for (int i = 0; i < messages.Length; i++)
        {
            messages[i] = new MainMenuIconMessage();
            SceneObjects.Serialized(messages[i]);
            messages[i].id = MenuMessageIds[i];
            messages[i].titleLocalID = MenuMessageIds[i] + "_title";
            messages[i].bodyLocalID = MenuMessageIds[i] + "_body";
            messages[i].iconPath = "MenuIcons/" + MenuMessageIds[i];
        }
        SceneObjects.Set(menu, "menuMessages", messages);

        FirstTimeBrightness(scene, boot);

        // The credits play their music through their own listener, and scroll for a short while.
        CreditController credits = boot.Gui.GetComponentInChildren<CreditController>(true);
        scene.Add<AudioListener>(credits.gameObject);
        SceneObjects.Set(credits, "bgmPath", "Music/Credits");
        SceneObjects.Set(credits, "duration", 5f);
    }

    /// <summary>
    /// The brightness screen the menu shows over itself on the first boot, a copy of a view kept
    /// under an inactive holder: its main section with the brightness slider (a change saves and
    /// applies it) and the continue button, and the continue prompt whose default closes the screen
    /// and whose back button returns to the slider.
    /// </summary>
    private static void FirstTimeBrightness(SceneObjects scene, BootScene boot)
    {
        GameObject templates = scene.Child(boot.Gui, "Templates");
        templates.SetActive(false);
        GameObject view = scene.Child(templates, "FirstTimeBrightness");
        scene.Add<CanvasGroup>(view);
        FirstTimeBrightnessController brightness = view.AddComponent<FirstTimeBrightnessController>();
        CanvasGroup main = scene.Child<CanvasGroup>(view, "MainSection");
        Slider slider = scene.Child<Slider>(main.gameObject, "BrightnessSlider");
        Button next = scene.Child<Button>(main.gameObject, "Continue");
        CanvasGroup prompt = scene.Child<CanvasGroup>(view, "ContinueSection");
        Button yes = scene.Child<Button>(prompt.gameObject, "Yes");
        Button back = scene.Child<Button>(prompt.gameObject, "Back");
        SceneObjects.Set(brightness, "mainSection", main);
        SceneObjects.Set(brightness, "brightnessSlider", slider);
        SceneObjects.Set(brightness, "continueButton", next);
        SceneObjects.Set(brightness, "continueCanvas", prompt);
        SceneObjects.Set(brightness, "defaultContinue", yes);
        SceneObjects.Set(brightness, "backButton", back);
        SceneObjects.Set(brightness, "brightnessSSID", "GraphicsBrightness");
        scene.Add<FirstTimeBrightnessController>(view);
        slider.onValueChanged.AddListener(value => brightness.BrightnessSliderUpdate());
        Click(next, brightness.ShowContinueCanvas);
        Click(yes, brightness.CloseFirstBrightnessController);
        Click(back, brightness.HideContinueCanvas);
        SceneObjects.Set(boot.Menu, "firstTimeBrightness", view);
    }

    /// <summary>A page of the start chain: its default button goes on, and so does Cancel.</summary>
    private static void Chain(MenuPagesInfo page, UnityAction next)
    {
        Click(page.defaultSelected, next);
        page.backButton = (Button)page.defaultSelected;
    }

    private static void Click(Selectable button, UnityAction action)
    {
        ((Button)button).onClick.AddListener(action);
    }

    /// <summary>An entry of the object's event trigger: the handler runs on that event.</summary>
    private static void Trigger(SceneObjects scene, Component target, EventTriggerType type, UnityAction<BaseEventData> action)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(action);
        scene.Add<EventTrigger>(target.gameObject).triggers.Add(entry);
    }

    private static MenuPagesInfo MenuPage(MenuGUIController menu, MenuPagesID id)
    {
        return Array.Find((MenuPagesInfo[])SceneObjects.Get(menu, "menuInfo"), p => p.id == id);
    }
}

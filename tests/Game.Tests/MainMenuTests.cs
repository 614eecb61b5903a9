using System;
using System.Collections.Generic;
using System.Linq;
using Dollhouse;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu's page stack on the booted scene: the start chain, a sub-page and back, messages, credits, options, multiplayer, quit.</summary>
public class MainMenuTests
{
    [Fact]
    public void StartChainLeadsToMainAndQuitEndsTheLoop()
    {
        DollhouseAPI api = Booted.MainMenu();
        MenuGUIController menu = api.UI.mainMenu;

        // The first boot shows the brightness screen over the menu: its slider saves the brightness,
        // continue asks to confirm, back returns to the slider, yes gives the menu back.
        FirstTimeBrightnessController screen = UnityEngine.Object.FindObjectOfType<FirstTimeBrightnessController>();
        Assert.False(menu.mainMenuCanvas.interactable);
        Slider slider = screen.GetComponentInChildren<Slider>();
        ShowFirstTimeBrightness(screen);
        slider.value = 0.7f;
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("GraphicsBrightness", 0f));
        CanvasGroup prompt = (CanvasGroup)SceneObjects.Get(screen, "continueCanvas");
        Click(BrightnessButton(screen, "Continue"));
        Booted.RunUntil(() => prompt.interactable, "continue did not ask to confirm");
        Click(BrightnessButton(screen, "Back"));
        Booted.RunUntil(() => prompt.alpha == 0f && !prompt.interactable, "back did not return to the slider");
        CloseFirstTimeBrightness();
        Assert.True(menu.mainMenuCanvas.interactable);
        Booted.RunUntil(() => screen == null, "the brightness screen was not removed", 120);

        AssertPage(menu, MenuPagesID.EPILEPSY);
        CanvasGroup warning = (CanvasGroup)SceneObjects.Get(menu, "epilepsySection");
        Booted.RunUntil(() => warning.alpha == 1f, "the epilepsy warning did not fade in");
        Submit(menu);
        AssertPage(menu, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        // The sponsor logos show one after the other, then the splash comes up by itself.
        CanvasGroup[] sponsors = (CanvasGroup[])SceneObjects.Get(menu, "sponsorSections");
        Booted.RunUntil(() => sponsors[0].alpha == 1f, "the first sponsor did not show");
        Booted.RunUntil(() => sponsors[1].alpha == 1f && sponsors[0].alpha == 0f, "the second sponsor did not follow");
        Booted.RunUntil(() => menu.CurrentMenu() == "SPLASH", "the sponsors did not lead to the splash");
        AssertPage(menu, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        Submit(menu);
        AssertPage(menu, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        // Lost focus comes back to the page's default; it opens the campaign page, whose back button returns.
        EventSystem.current.SetSelectedGameObject(null);
        menu.SelectCurrentPageDefault();
        Submit(menu);
        AssertPage(menu, MenuPagesID.CAMPAIGN, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);
        Click(Page(menu, MenuPagesID.CAMPAIGN).backButton);
        AssertPage(menu, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        // Quit asks first; its back button keeps the game running, its confirm ends the loop.
        Click(Button(menu, MenuPagesID.MAIN, "Quit"));
        AssertPage(menu, MenuPagesID.QUIT, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);
        Click(Page(menu, MenuPagesID.QUIT).backButton);
        EngineLoop.Run(2);
        Assert.False(EngineLoop.HasQuit);
        AssertPage(menu, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        Click(Button(menu, MenuPagesID.MAIN, "Quit"));
        Submit(menu);
        Assert.Equal(0, EngineLoop.Run(10));
        Assert.True(EngineLoop.HasQuit);
    }

    [Fact]
    public void MessagesCreditsAndOptionsReturnToTheMainPageAndMultiplayerOpens()
    {
        DollhouseAPI api = Booted.MainMenu();
        MenuGUIController menu = api.UI.mainMenu;
        menu.Reset(true);
        AssertPage(menu, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        // A message the scene has opens the message page with its icon; an unknown id shows nothing.
        menu.ShowMenuMessage("nosuchmessage");
        Assert.Equal("MAIN", menu.CurrentMenu());
        menu.ShowMenuMessage("spfail");
        AssertPage(menu, MenuPagesID.MENU_MESSAGE, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);
        Image icon = (Image)SceneObjects.Get(menu, "messageIconImage");
        Assert.NotNull(icon.sprite);
        Assert.Equal(Color.white, icon.color);
        Assert.Equal("Final take failed", ((Text)SceneObjects.Get(menu, "messageTitleText")).text);
        Assert.Equal("Someone was lost. The final take allows no death.", ((Text)SceneObjects.Get(menu, "messageBodyText")).text);
        Submit(menu);
        AssertPage(menu, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        // The credits take the menu's input and fade it out while they run, then give both back.
        Click(Button(menu, MenuPagesID.MAIN, "Credits"));
        Booted.RunUntil(() => api.UI.credits.isRunning, "the credits did not start");
        Assert.False(menu.mainMenuCanvas.interactable);
        Booted.RunUntil(() => menu.mainMenuCanvas.alpha == 0f, "the menu did not fade out");
        Booted.RunUntil(() => !api.UI.credits.isRunning && menu.mainMenuCanvas.alpha == 1f, "the credits did not return to the menu", 1200);
        Assert.True(menu.mainMenuCanvas.interactable);
        Assert.False(api.UI.credits.GetComponent<Canvas>().enabled);
        AssertPage(menu, MenuPagesID.MAIN, MenuPagesID.SPLASH, MenuPagesID.SPONSOR, MenuPagesID.EPILEPSY);

        // The options take the menu's input until their first page's back button returns it.
        Click(Button(menu, MenuPagesID.MAIN, "Options"));
        Assert.True(api.UI.options.gameObject.activeSelf);
        Assert.False(menu.mainMenuCanvas.interactable);
        Click(api.UI.options.GetComponentsInChildren<Button>().Single(b => b.name == "Back" && b.transform.parent.name == "Page main"));
        Assert.False(api.UI.options.gameObject.activeSelf);
        Assert.True(menu.mainMenuCanvas.interactable);

        Click(Button(menu, MenuPagesID.MAIN, "Multiplayer"));
        Assert.Equal(GameState.InMPMenu, api.gameState);
        Assert.True(api.UI.mpMenu.gameObject.activeSelf);
    }

    /// <summary>The first boot's brightness screen: continue, then yes.</summary>
    internal static void CloseFirstTimeBrightness()
    {
        FirstTimeBrightnessController screen = UnityEngine.Object.FindObjectOfType<FirstTimeBrightnessController>();
        Button yes = BrightnessButton(screen, "Yes");
        ShowFirstTimeBrightness(screen);
        Click(BrightnessButton(screen, "Continue"));
        Booted.RunUntil(() => yes.IsInteractable(), "the brightness screen did not ask to confirm");
        Click(yes);
    }

    /// <summary>Runs the brightness screen's start: it shows its controls after a short pause.</summary>
    private static void ShowFirstTimeBrightness(FirstTimeBrightnessController screen)
    {
        EngineLoop.Step();
        Booted.RunUntil(() => screen.GetComponent<CanvasGroup>().alpha == 1f, "the brightness screen was not shown");
    }

    private static Button BrightnessButton(FirstTimeBrightnessController screen, string name)
    {
        return screen.GetComponentsInChildren<Button>().Single(b => b.name == name);
    }

    /// <summary>Submits the selected object as the event system does, once the page's default is selected.</summary>
    private static void Submit(MenuGUIController menu)
    {
        Selectable target = Page(menu, Enum.Parse<MenuPagesID>(menu.CurrentMenu())).defaultSelected;
        Booted.RunUntil(() => EventSystem.current.currentSelectedGameObject == target.gameObject, "the page's default was not selected");
        ((ISubmitHandler)target).OnSubmit(new BaseEventData(EventSystem.current));
        EngineLoop.Step();
    }

    internal static void Click(Button button)
    {
        button.OnPointerClick(null);
        EngineLoop.Step();
    }

    internal static Button Button(MenuGUIController menu, MenuPagesID id, string name)
    {
        return Page(menu, id).centerSection.GetComponentsInChildren<Button>().Single(b => b.name == name);
    }

    internal static MenuPagesInfo Page(MenuGUIController menu, MenuPagesID id)
    {
        return ((MenuPagesInfo[])SceneObjects.Get(menu, "menuInfo")).Single(p => p.id == id);
    }

    /// <summary>The stack (top first) and the sections: only the top page's CanvasGroup is shown and takes input.</summary>
    private static void AssertPage(MenuGUIController menu, params MenuPagesID[] stack)
    {
        Assert.Equal(stack, ((Stack<MenuPagesID>)SceneObjects.Get(menu, "menuStack")).ToArray());
        foreach (MenuPagesInfo page in (MenuPagesInfo[])SceneObjects.Get(menu, "menuInfo"))
        {
            bool top = page.id == stack[0];
            Assert.True(page.centerSection.alpha == (top ? 1f : 0f), page.id + " alpha " + page.centerSection.alpha);
            Assert.Equal(top, page.centerSection.interactable);
        }
    }
}

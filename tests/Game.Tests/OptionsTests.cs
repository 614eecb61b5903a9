using System.Linq;
using Dollhouse;
using Dollhouse.PlayerController;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Key = InControl.Key;

/// <summary>
/// Drives the options menu only through its own pages, arrows and sliders, then checks what each
/// change reaches: mixer parameters, PlayerPrefs, QualitySettings, HUD, subtitles and bindings.
/// </summary>
public class OptionsTests
{
    /// <summary>
    /// Resets the main menu first so the Options button is looked up on the MAIN page, and runs two
    /// frames after the click before the controller is handed back.
    /// </summary>
    private static OptionController OpenOptions(DollhouseAPI api)
    {
        api.UI.mainMenu.Reset(true);
        MainMenuTests.Click(MainMenuTests.Button(api.UI.mainMenu, MenuPagesID.MAIN, "Options"));
        EngineLoop.Run(2);
        return api.UI.options;
    }

    /// <summary>
    /// Tests that boot again on the same folder quit through here, because the bindings are only
    /// checked in PlayerPrefs after the quit confirm.
    /// </summary>
    private static void QuitGame(DollhouseAPI api)
    {
        api.UI.mainMenu.ContinueDelegateDictionary("QUIT");
        api.UI.mainMenu.ContinueConfirmed();
        Assert.True(EngineLoop.HasQuit);
    }

    /// <summary>
    /// Fails the test when the mixer parameter is not exposed, instead of reading a default.
    /// </summary>
    private static float Mixer(DollhouseAPI api, string name)
    {
        float value;
        Assert.True(api.mixer.GetFloat(name, out value), name + " is not set");
        return value;
    }

    /// <summary>
    /// Single throws when no row or more than one row has the id, so a renamed row fails loudly.
    /// </summary>
    private static OptionController.OptionSliders Row(OptionController options, string id)
    {
        return ((OptionController.OptionSliders[])SceneObjects.Get(options, "optionSlidersInfo")).Single(r => r.id == id);
    }

    private static Text BindingLabel(OptionController options, string name)
    {
        return ((OptionController.ControlOptionButtons[])SceneObjects.Get(options, "controlRebindableButtons")).Single(b => b.name == name).text;
    }

    /// <summary>Clicks a button of the options (a path under the options object) and runs a frame.</summary>
    private static void Click(OptionController options, string path)
    {
        Click(options.transform.Find(path).GetComponent<Button>());
    }

    private static void Click(Button button)
    {
        MainMenuTests.Click(button);
    }

    /// <summary>Clicks a row's left or right arrow (its page must be open).</summary>
    private static void Step(OptionController options, string id, int times, bool right)
    {
        for (int i = 0; i < times; i++)
        {
            Click(right ? Row(options, id).right : Row(options, id).left);
        }
    }

    /// <summary>Drags a range row's slider to a value (its page must be open) and runs a frame.</summary>
    private static void Drag(OptionController options, string id, float value)
    {
        // Sets the value without any pointer input; the frame that follows lets the change reach
        // the mixer and PlayerPrefs.
        Row(options, id).slider.value = value;
        EngineLoop.Run(1);
    }

    [Fact]
    public void VolumeAndQualityAreAppliedSavedAndBackAfterAFreshBoot()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        // Full volume is 0 dB on the mixer before anything is touched.
        Assert.Equal(0f, Mixer(api, "masterVol"));
        OptionController options = OpenOptions(api);

        Click(options, "Page main/Open audio");
        Drag(options, "master", 0f);
        Assert.Equal(0f, PlayerPrefs.GetFloat("MasterVolume", 1f));
        // Slider 0 maps to the -80 dB floor, and only the master parameter moves; music stays at 0
        // dB.
        Assert.Equal(-80f, Mixer(api, "masterVol"));
        Assert.Equal(0f, Mixer(api, "musicVol"));
        Click(options, "Page audio/Back");
        Click(options, "Page main/Open graphics");
        Step(options, "quality", 1, true);
        Assert.Equal(2, PlayerPrefs.GetInt("Quality"));
        // Quality tiers are stored inverted: tier 2 of 4 is quality level 2, tier 1 was level 3.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Click(options, "Page graphics/Back");
        Click(options, "Page main/Back");
        // Back on the main page closes the whole options object, not just a page.
        Assert.False(options.gameObject.activeSelf);
        QuitGame(api);

        // A second boot on the same folder must read both values back into the mixer, the quality
        // level and the sliders.
        api = Booted.MainMenu(folder);
        Assert.Equal(-80f, Mixer(api, "masterVol"));
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        options = OpenOptions(api);
        Assert.Equal(0f, Row(options, "master").slider.value);
        Assert.Equal(2f, Row(options, "quality").slider.value);
    }

    [Fact]
    public void ShadowsComeFromThePresetOnlyWithCustomGraphics()
    {
        DollhouseAPI api = Booted.MainMenu();
        ShadowQuality levelShadows = QualitySettings.shadows;
        // The level's own shadows must be on, or the check after custom graphics are turned off
        // could not tell a restore from the disabled value.
        Assert.NotEqual(ShadowQuality.Disable, levelShadows);
        OptionController options = OpenOptions(api);
        Click(options, "Page main/Open graphics");

        Step(options, "custom", 1, true);
        Assert.Equal(1f, ((CanvasGroup)SceneObjects.Get(options, "customGraphicsSettingsSection")).alpha);
        // Three steps left take the shadow row down to OFF, which is saved and applied at once.
        Step(options, "shadow", 3, false);
        Assert.Equal((int)PresetShadowQuality.OFF, PlayerPrefs.GetInt("Shadows", -1));
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);

        // Turning custom graphics off hides the section and brings back the quality level's
        // shadows.
        Step(options, "custom", 1, false);
        Assert.Equal(0f, ((CanvasGroup)SceneObjects.Get(options, "customGraphicsSettingsSection")).alpha);
        Assert.Equal(levelShadows, QualitySettings.shadows);
    }

    [Fact]
    public void InGameSettingsAndLanguageAreAppliedAndResetsRestoreTheDefaults()
    {
        DollhouseAPI api = Booted.MainMenu();
        OptionController options = OpenOptions(api);
        Text subtitle = (Text)SceneObjects.Get(api.subtitles, "subtitleText");
        Text languageLabel = Row(options, "language").slider.transform.parent.Find("Label").GetComponent<Text>();
        Assert.Equal("Language", languageLabel.text);
        Click(options, "Page main/Open ingame");

        Step(options, "fps", 1, true);
        Step(options, "invert", 1, true);
        Step(options, "hud", 1, false);
        // Two steps right take the subtitle font from 24 to 40; the page reset brings it back to
        // 24.
        Step(options, "subtitlesize", 2, true);
        Assert.True((bool)SceneObjects.Get(api.debug, "fpsCounterShown"));
        Assert.True(api.playerActions.Rotate.InvertYAxis);
        Assert.Equal(0f, api.UI.hudDisplay.GetHUDAlpha());
        Assert.Equal(40, subtitle.fontSize);

        Step(options, "language", 1, true);
        Assert.Equal("fr", PlayerPrefs.GetString("Language"));
        Assert.Equal("Langue", languageLabel.text);
        // French is the last language, so its right arrow is disabled until the row steps back.
        Assert.False(Row(options, "language").right.interactable);
        Step(options, "language", 1, false);
        Assert.Equal("Language", languageLabel.text);
        Assert.True(Row(options, "language").right.interactable);

        // Hovering an arrow selects its row's slider.
        Button arrow = Row(options, "tutorial").right;
        arrow.GetComponent<EventTrigger>().OnPointerEnter(new PointerEventData(EventSystem.current) { pointerEnter = arrow.gameObject });
        EngineLoop.Run(1);
        Assert.Same(Row(options, "tutorial").slider.gameObject, EventSystem.current.currentSelectedGameObject);

        // The in-game page reset covers FPS, HUD alpha and subtitle size together.
        Click(options, "Page ingame/Reset");
        Assert.Equal(0, PlayerPrefs.GetInt("FPS"));
        Assert.False((bool)SceneObjects.Get(api.debug, "fpsCounterShown"));
        Assert.Equal(1f, api.UI.hudDisplay.GetHUDAlpha());
        Assert.Equal(24, subtitle.fontSize);

        Click(options, "Page ingame/Back");
        Click(options, "Page main/Open audio");
        // The master volume is moved off 1 first so the audio reset has something to undo.
        Drag(options, "master", 0.5f);
        Click(options, "Page audio/Reset");
        Assert.Equal(1f, PlayerPrefs.GetFloat("MasterVolume"));
        Assert.Equal(0f, Mixer(api, "masterVol"));
    }

    [Fact]
    public void ABindingIsSavedOnQuitLoadedOnBootAndResetToTheDefaults()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        OptionController options = OpenOptions(api);
        Click(options, "Page main/Open control");
        // The control page needs a frame before its labels show the current keys.
        EngineLoop.Run(1);
        Assert.Equal("W", BindingLabel(options, "forward").text);

        Click(options, "Page control/Bind forward");
        PlayerAction forward = api.playerActions.MoveForward;
        Assert.True(forward.IsListeningForBinding);
        // The key the player presses (no keyboard reaches the stand-in): InControl binds it and reports it.
        forward.StopListeningForBinding();
        forward.AddBinding(new KeyBindingSource(Key.X));
        api.playerActions.ListenOptions.OnBindingAdded(forward, new KeyBindingSource(Key.X));
        EngineLoop.Run(3);
        Assert.Equal("X", BindingLabel(options, "forward").text);
        // The new key replaces W rather than being added beside it.
        Assert.DoesNotContain(forward.Bindings, b => b == new KeyBindingSource(Key.W));
        QuitGame(api);
        // Quitting writes exactly the string that Save gives for the current actions.
        Assert.Equal(api.playerActions.Save(), PlayerPrefs.GetString("Bindings"));

        api = Booted.MainMenu(folder);
        Assert.Contains(api.playerActions.MoveForward.Bindings, b => b == new KeyBindingSource(Key.X));
        options = OpenOptions(api);
        Click(options, "Page main/Open control");
        EngineLoop.Run(1);
        Assert.Equal("X", BindingLabel(options, "forward").text);

        Click(options, "Page control/Reset");
        Assert.Equal("W", BindingLabel(options, "forward").text);
        QuitGame(api);
        // After the reset, quitting stores the default bindings rather than the X binding.
        Assert.Equal(DollhousePlayerActions.CreateWithDefaultBindings().Save(), PlayerPrefs.GetString("Bindings"));
    }

    [Fact]
    public void EscapeCancelsARebindAndKeepsTheBinding()
    {
        DollhouseAPI api = Booted.MainMenu();
        OptionController options = OpenOptions(api);
        Click(options, "Page main/Open control");
        Click(options, "Page control/Bind forward");
        PlayerAction forward = api.playerActions.MoveForward;
        Assert.True(forward.IsListeningForBinding);

        // Escape is refused as a binding: listening stops, the button is usable again and W is
        // kept.
        bool bound = api.playerActions.ListenOptions.OnBindingFound(forward, new KeyBindingSource(Key.Escape));

        Assert.False(bound);
        Assert.False(forward.IsListeningForBinding);
        Button button = ((OptionController.ControlOptionButtons[])SceneObjects.Get(options, "controlRebindableButtons")).Single(b => b.name == "forward").button;
        Assert.True(button.interactable);
        Assert.Equal("W", BindingLabel(options, "forward").text);
    }
}

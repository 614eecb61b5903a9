using System.Linq;
using Dollhouse;
using Dollhouse.PlayerController;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Key = InControl.Key;

public class OptionsTests
{
    private static OptionController OpenOptions(DollhouseAPI api)
    {
        api.UI.mainMenu.OpenOptionsMenu();
        EngineLoop.Run(2);
        return api.UI.options;
    }

    private static void QuitGame(DollhouseAPI api)
    {
        api.UI.mainMenu.ContinueDelegateDictionary("QUIT");
        api.UI.mainMenu.ContinueConfirmed();
        Assert.True(EngineLoop.HasQuit);
    }

    private static float Mixer(DollhouseAPI api, string name)
    {
        float value;
        Assert.True(api.mixer.GetFloat(name, out value), name + " is not set");
        return value;
    }

    private static OptionController.OptionSliders Row(OptionController options, string id)
    {
        return ((OptionController.OptionSliders[])SceneObjects.Get(options, "optionSlidersInfo")).Single(r => r.id == id);
    }

    private static Text BindingLabel(OptionController options, string name)
    {
        return ((OptionController.ControlOptionButtons[])SceneObjects.Get(options, "controlRebindableButtons")).Single(b => b.name == name).text;
    }

    [Fact]
    public void VolumeAndQualityAreAppliedSavedAndBackAfterAFreshBoot()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        Assert.Equal(0f, Mixer(api, "masterVol"));
        OptionController options = OpenOptions(api);

        options.SliderDecrement("master");
        options.AudioSettingsChangeCheck();
        options.SliderIncrement("quality");
        options.GraphicsSettingsChangeCheck();

        Assert.Equal(0f, PlayerPrefs.GetFloat("MasterVolume", 1f));
        Assert.Equal(-80f, Mixer(api, "masterVol"));
        Assert.Equal(0f, Mixer(api, "musicVol"));
        Assert.Equal(2, PlayerPrefs.GetInt("Quality"));
        // Quality tiers are stored inverted: tier 2 of 4 is quality level 2, tier 1 was level 3.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        options.MoveToPreviousPage();
        Assert.False(options.gameObject.activeSelf);
        QuitGame(api);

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
        Assert.NotEqual(ShadowQuality.Disable, levelShadows);
        OptionController options = OpenOptions(api);

        options.SliderIncrement("custom");
        options.CustomGraphicsCheck();
        Assert.Equal(1f, ((CanvasGroup)SceneObjects.Get(options, "customGraphicsSettingsSection")).alpha);
        options.SliderDecrement("shadow");
        options.SliderDecrement("shadow");
        options.SliderDecrement("shadow");
        Assert.Equal((int)PresetShadowQuality.OFF, PlayerPrefs.GetInt("Shadows", -1));
        options.GraphicsSettingsChangeCheck();
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);

        options.SliderDecrement("custom");
        options.CustomGraphicsCheck();
        Assert.Equal(0f, ((CanvasGroup)SceneObjects.Get(options, "customGraphicsSettingsSection")).alpha);
        Assert.Equal(levelShadows, QualitySettings.shadows);
    }

    [Fact]
    public void InGameSettingsAreAppliedAndResetsRestoreTheDefaults()
    {
        DollhouseAPI api = Booted.MainMenu();
        OptionController options = OpenOptions(api);

        options.SliderIncrement("fps");
        options.SliderIncrement("invert");
        options.SliderDecrement("hud");
        options.SliderDecrement("master");
        options.InGameSettingsChangeCheck();
        Assert.True((bool)SceneObjects.Get(api.debug, "fpsCounterShown"));
        Assert.True(api.playerActions.Rotate.InvertYAxis);
        Assert.Equal(0f, api.UI.hudDisplay.GetHUDAlpha());

        options.ResetAudioSettings();
        options.ResetInGameSettings();
        Assert.Equal(1f, PlayerPrefs.GetFloat("MasterVolume"));
        Assert.Equal(0, PlayerPrefs.GetInt("FPS"));
        Assert.Equal(1, PlayerPrefs.GetInt("HUD"));
        options.InGameSettingsChangeCheck();
        Assert.False((bool)SceneObjects.Get(api.debug, "fpsCounterShown"));
        Assert.Equal(1f, api.UI.hudDisplay.GetHUDAlpha());
    }

    [Fact]
    public void ABindingIsSavedOnQuitLoadedOnBootAndResetToTheDefaults()
    {
        string folder = Booted.NewSaveFolder();
        DollhouseAPI api = Booted.MainMenu(folder);
        OptionController options = OpenOptions(api);
        options.MoveToTargetMenu("control");
        options.ControllerDisplayCheck();
        EngineLoop.Run(2);
        Assert.Equal("W", BindingLabel(options, "forward").text);

        options.OptionsControlRebinding("forward");
        PlayerAction forward = api.playerActions.MoveForward;
        Assert.True(forward.IsListeningForBinding);
        // The key the player presses (no keyboard reaches the stand-in): InControl binds it and reports it.
        forward.StopListeningForBinding();
        forward.AddBinding(new KeyBindingSource(Key.X));
        api.playerActions.ListenOptions.OnBindingAdded(forward, new KeyBindingSource(Key.X));
        EngineLoop.Run(3);
        Assert.Equal("X", BindingLabel(options, "forward").text);
        Assert.DoesNotContain(forward.Bindings, b => b == new KeyBindingSource(Key.W));
        QuitGame(api);
        Assert.Equal(api.playerActions.Save(), PlayerPrefs.GetString("Bindings"));

        api = Booted.MainMenu(folder);
        Assert.Contains(api.playerActions.MoveForward.Bindings, b => b == new KeyBindingSource(Key.X));
        options = OpenOptions(api);
        options.MoveToTargetMenu("control");
        options.ControllerDisplayCheck();
        EngineLoop.Run(2);
        Assert.Equal("X", BindingLabel(options, "forward").text);

        options.OptionsControlReset();
        Assert.Equal("W", BindingLabel(options, "forward").text);
        QuitGame(api);
        Assert.Equal(DollhousePlayerActions.CreateWithDefaultBindings().Save(), PlayerPrefs.GetString("Bindings"));
    }

    [Fact]
    public void EscapeCancelsARebindAndKeepsTheBinding()
    {
        DollhouseAPI api = Booted.MainMenu();
        OptionController options = OpenOptions(api);
        options.MoveToTargetMenu("control");
        options.ControllerDisplayCheck();
        options.OptionsControlRebinding("forward");
        PlayerAction forward = api.playerActions.MoveForward;
        Assert.True(forward.IsListeningForBinding);

        bool bound = api.playerActions.ListenOptions.OnBindingFound(forward, new KeyBindingSource(Key.Escape));

        Assert.False(bound);
        Assert.False(forward.IsListeningForBinding);
        Button button = ((OptionController.ControlOptionButtons[])SceneObjects.Get(options, "controlRebindableButtons")).Single(b => b.name == "forward").button;
        Assert.True(button.interactable);
        Assert.Equal("W", BindingLabel(options, "forward").text);
    }
}

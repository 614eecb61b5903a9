using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The options menu's view data: its pages (the main page, one page for each group of settings,
    /// the controls page), one slider row for each setting the code names (its id, the PlayerPrefs
    /// key it is kept under, its choices or range and its default), the key binding rows, the
    /// control sections and the shadow presets. Each slider saves itself through SliderValueUpdate
    /// when its value changes and is applied at once by its page's apply handler; a row of choices
    /// has arrows that step it and, hovered, select it (a range is dragged: the arrows step by one
    /// and need whole numbers); each page's back button goes back a page; the audio, in-game and
    /// controls pages have a reset button; the language row has a label in the chosen language.
    /// </summary>
    static partial void OptionsScene(BootScene boot)
    {
        SceneObjects scene = boot.Scene;
        OptionController options = boot.Gui.GetComponentInChildren<OptionController>(true);
        // The options' canvas: shown and hidden with the menu; Cancel is watched while it shows.
        SceneObjects.Set(options, "optionCanvas", scene.Add<CanvasGroup>(options.gameObject));

        // Pages: "main" first (the stack's default), then the pages it opens.
        string[] pageIds = { "main", "audio", "graphics", "ingame", "control" };
        Dictionary<string, GameObject> pages = new Dictionary<string, GameObject>();
        OptionController.OptionStackObject[] stack = new OptionController.OptionStackObject[pageIds.Length];
        for (int i = 0; i < pageIds.Length; i++)
        {
            string id = pageIds[i];
            CanvasGroup section = scene.Child<CanvasGroup>(options.gameObject, "Page " + id);
            pages[id] = section.gameObject;
            stack[i] = new OptionController.OptionStackObject
            {
                id = id,
                section = section,
                backButton = scene.Child<Button>(section.gameObject, "Back"),
            };
            stack[i].backButton.onClick.AddListener(options.MoveToPreviousPage);
        }
        options.defaultStack = "main";
        for (int i = 1; i < pageIds.Length; i++)
        {
            string id = pageIds[i];
            Button open = scene.Child<Button>(pages["main"], "Open " + id);
            open.onClick.AddListener(() => options.MoveToTargetMenu(id));
            if (id == "control")
            {
                open.onClick.AddListener(options.ControllerDisplayCheck);
            }
            stack[i].defaultSelect = stack[i].backButton;
        }
        stack[0].defaultSelect = pages["main"].GetComponentInChildren<Button>(true);
        SceneObjects.Set(options, "optionPages", stack);

        // The slider rows, one for each setting, on their page.
        List<OptionController.OptionSliders> rows = new List<OptionController.OptionSliders>
        {
            Range(scene, options, pages["audio"], "master", "MasterVolume", 0f, 1f, 1f),
            Range(scene, options, pages["audio"], "music", "MusicVolume", 0f, 1f, 1f),
            Range(scene, options, pages["audio"], "sfx", "SoundEffectsVolume", 0f, 1f, 1f),
            Range(scene, options, pages["audio"], "ambient", "AmbientEffectsVolume", 0f, 1f, 1f),
            Range(scene, options, pages["audio"], "voice", "VoiceVolume", 0f, 1f, 1f),

            // Quality tiers 0..4 select quality levels 4..0; tier 1 is the engine's starting level 3.
            Choices(scene, options, pages["graphics"], "quality", "Quality", 5, 1),
            Choices(scene, options, pages["graphics"], "displaymode", "DisplayMode", 3, 0),
            // Its choices are the screen's resolutions, made from the template below.
            Choices(scene, options, pages["graphics"], "resolution", "Resolution", 0, 0),
            Choices(scene, options, pages["graphics"], "vsync", "VSync", 2, 1),
            Range(scene, options, pages["graphics"], "brightness", "GraphicsBrightness", 0f, 1f, 0.4f),
            Choices(scene, options, pages["graphics"], "custom", "CustomGraphics", 2, 0),
            Choices(scene, options, pages["graphics"], "shadow", "Shadows", 6, (int)PresetShadowQuality.MEDIUM),
            Choices(scene, options, pages["graphics"], "aa", "AA", 2, 0),
            Choices(scene, options, pages["graphics"], "dof", "DOF", 2, 0),
            Choices(scene, options, pages["graphics"], "ssao", "SSAO", 2, 0),
            Choices(scene, options, pages["graphics"], "bloom", "Bloom", 2, 0),
            Choices(scene, options, pages["graphics"], "motionblur", "MotionBlur", 2, 0),

            Range(scene, options, pages["ingame"], "mouse", "MouseSensitivity", 1f, 20f, 10f),
            Choices(scene, options, pages["ingame"], "smoothing", "MouseSmoothing", 2, 0),
            Choices(scene, options, pages["ingame"], "run", "PlayerRunMode", 2, 0),
            Choices(scene, options, pages["ingame"], "invert", "InvertY", 2, 0),
            Choices(scene, options, pages["ingame"], "fps", "FPS", 2, 0),
            Choices(scene, options, pages["ingame"], "tutorial", "Tutorial", 2, 1),
            Choices(scene, options, pages["ingame"], "subtitle", "Subtitles", 2, 1),
            Choices(scene, options, pages["ingame"], "subtitlesize", "SubtitleSize", 3, 0),
            Choices(scene, options, pages["ingame"], "hud", "HUD", 2, 1),
            // The localization keeps the language's name ("Language", a string); the row keeps its
            // choice's index under its own key. Its choices are the languages, English first.
            Choices(scene, options, pages["ingame"], "language", "LanguageIndex", 0, 0),
        };
        SceneObjects.Set(options, "optionSlidersInfo", rows.ToArray());

        // A row's change is applied at once: by its page's handler, or the row's own.
        foreach (OptionController.OptionSliders row in rows)
        {
            UnityAction apply = row.id == "resolution" ? options.ResolutionUpdateCheck
                : row.id == "custom" ? options.CustomGraphicsCheck
                : row.slider.transform.IsChildOf(pages["audio"].transform) ? options.AudioSettingsChangeCheck
                : row.slider.transform.IsChildOf(pages["graphics"].transform) ? options.GraphicsSettingsChangeCheck
                : (UnityAction)options.InGameSettingsChangeCheck;
            row.slider.onValueChanged.AddListener(value => apply());
        }

        // The resets (their rows' changes save and apply the defaults).
        scene.Child<Button>(pages["audio"], "Reset").onClick.AddListener(options.ResetAudioSettings);
        scene.Child<Button>(pages["ingame"], "Reset").onClick.AddListener(options.ResetInGameSettings);
        scene.Child<Button>(pages["control"], "Reset").onClick.AddListener(options.OptionsControlReset);

        // The templates the resolution and language choices are made from, beside their rows.
        OptionController.OptionSliders resolution = rows.Find(r => r.id == "resolution");
        SceneObjects.Set(options, "resolutionWrapper", resolution.slider.transform.parent);
        SceneObjects.Set(options, "resolutionTemplate", Template(scene, resolution));
        OptionController.OptionSliders language = rows.Find(r => r.id == "language");
        SceneObjects.Set(options, "languageWrapper", language.slider.transform.parent);
        SceneObjects.Set(options, "languageTemplate", Template(scene, language));
        SceneObjects.Set(options, "languageSliderObject", language.slider.transform.parent.gameObject);
        LocalizationTextHelper label = scene.Child<LocalizationTextHelper>(language.slider.transform.parent.gameObject, "Label", typeof(Text));
        label.textID = "optionslanguage";

        // One shadow preset for each preset level, from off to the highest.
        OptionController.OptionSliders shadow = rows.Find(r => r.id == "shadow");
        ShadowsQualitySettings[] presets = new ShadowsQualitySettings[shadow.options.Count];
        for (int i = 0; i < presets.Length; i++)
        {
            PresetShadowQuality preset = (PresetShadowQuality)i;
            presets[i] = new ShadowsQualitySettings
            {
                id = preset.ToString(),
                shadowPreset = preset,
                quality = i == 0 ? ShadowQuality.Disable : i < 3 ? ShadowQuality.HardOnly : ShadowQuality.All,
                resolution = (ShadowResolution)Mathf.Clamp(i - 2, 0, 3),
                projections = ShadowProjection.StableFit,
                distance = i * 20f,
                maskMode = ShadowmaskMode.DistanceShadowmask,
                nearPlaneOffset = 3f,
                cascade = i < 4 ? 1 : 2,
            };
        }
        options.shadowQualityPresets = presets;

        // The controls page: a section for each kind of device (keyboard and mouse, PlayStation 4,
        // Steam, other pads, Xbox One) and a button for each action that can be bound again.
        SceneObjects.Set(options, "controlSections", scene.Children<CanvasGroup>(pages["control"].transform.GetComponent<CanvasGroup>(), "Controls", 5));
        string[] controls =
        {
            "forward", "backward", "left", "right", "sprint", "lookleft", "lookright", "action", "chalk",
            "memory", "sightswap", "interact", "itemnext", "itemprevious", "scoreboard", "flash", "light",
        };
        OptionController.ControlOptionButtons[] buttons = new OptionController.ControlOptionButtons[controls.Length];
        for (int i = 0; i < controls.Length; i++)
        {
            string name = controls[i];
            Button button = scene.Child<Button>(pages["control"], "Bind " + name);
            buttons[i] = new OptionController.ControlOptionButtons
            {
                name = name,
                button = button,
                text = scene.Child<Text>(button.gameObject, "Key"),
                rebind = scene.Child<Image>(button.gameObject, "Listening"),
            };
            button.onClick.AddListener(() => options.OptionsControlRebinding(name));
        }
        SceneObjects.Set(options, "controlRebindableButtons", buttons);

        // The HUD setting shows or hides the HUD display's canvas.
        scene.Add<CanvasGroup>(boot.Gui.GetComponentInChildren<GUIControllerV2>(true).gameObject);
    }

    /// <summary>A row with a choice of n (its labels), saved as the chosen index.</summary>
    private static OptionController.OptionSliders Choices(SceneObjects scene, OptionController options, GameObject page, string id, string ppid, int n, int defaultIndex)
    {
        OptionController.OptionSliders row = Row(scene, options, page, id, ppid);
        row.isDiscrete = true;
        row.defaultInt = defaultIndex;
        GameObject rowGO = row.slider.transform.parent.gameObject;
        row.left = scene.Child<Button>(rowGO, "Left");
        row.right = scene.Child<Button>(rowGO, "Right");
        row.left.onClick.AddListener(() => options.SliderDecrement(id));
        row.right.onClick.AddListener(() => options.SliderIncrement(id));
        foreach (Button arrow in new[] { row.left, row.right })
        {
            Trigger(scene, arrow, EventTriggerType.PointerEnter, options.SelectSliderButtonHover);
        }
        for (int i = 0; i < n; i++)
        {
            row.options.Add(scene.Child<Text>(rowGO, "Choice " + i));
        }
        return row;
    }

    /// <summary>A row with a range, saved as the value.</summary>
    private static OptionController.OptionSliders Range(SceneObjects scene, OptionController options, GameObject page, string id, string ppid, float min, float max, float defaultValue)
    {
        OptionController.OptionSliders row = Row(scene, options, page, id, ppid);
        row.nonDiscreteRange = new Vector2(min, max);
        row.defaultFloat = defaultValue;
        return row;
    }

    private static OptionController.OptionSliders Row(SceneObjects scene, OptionController options, GameObject page, string id, string ppid)
    {
        GameObject rowGO = scene.Child(page, "Option " + id);
        OptionController.OptionSliders row = new OptionController.OptionSliders
        {
            id = id,
            PPID = ppid,
            slider = scene.Child<Slider>(rowGO, "Slider"),
            options = new List<Text>(),
        };
        row.slider.onValueChanged.AddListener(value => options.SliderValueUpdate(id));
        return row;
    }

    /// <summary>The inactive label a row's choices are copied from.</summary>
    private static GameObject Template(SceneObjects scene, OptionController.OptionSliders row)
    {
        GameObject template = scene.Child<Text>(row.slider.transform.parent.gameObject, "Choice Template").gameObject;
        template.SetActive(false);
        return template;
    }
}

using System;
using Dollhouse.Multiplayer;
using UnityEngine;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The multiplayer menu: one page for each id the code names (its own CanvasGroup section and a
    /// default button, under one section parent), the party displays, the kick buttons with their
    /// labels, the chat output with its size fitter, the server name and password placeholders, and
    /// the scene's skybox material, which opening the menu sets.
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
    }
}

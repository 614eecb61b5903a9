using System.Collections.Generic;
using Dollhouse;
using Dollhouse.LoadoutMenu;
using UnityEngine;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The main menu's other pages: the character select screen (its portraits, one per playable
    /// character) with the characters, their outfits and the upgrades they can equip; the loadout
    /// menu's panels (the equipped row and one pool row per upgrade kind), its detail popup and the
    /// slot and item templates the panels copy, with equip slots opening by player level; the
    /// vinyl records' sound paths; the theatre's page and control buttons, favourite labels and
    /// blank thumbnails; the skybox material that opening the character select sets.
    /// </summary>
    static partial void MenuPagesScene(BootScene boot)
    {
        SceneObjects scene = boot.Scene;
        RenderSettings.skybox = new Material();
        // Equip slots open with the player level.
        SceneObjects.Set(boot.Api.features, "_unlockSlotsByLevel", true);

        UpgradeMenuController upgrades = boot.Managers.GetComponentInChildren<UpgradeMenuController>(true);
        upgrades.playableCharacters = Characters();
        upgrades.singlePlayerUpgrades.keyAugments = Upgrades(PlayerUpgradeType.KeyAugment, "key", 1, 2);
        upgrades.singlePlayerUpgrades.chalkAugments = Upgrades(PlayerUpgradeType.ChalkAugment, "chalk", 1, 20);

        CharacterSelect(scene, boot, upgrades.playableCharacters.Count);
        Loadout(scene, boot);

        // The records' sounds: each record its own clip.
        VinylController vinyl = boot.Managers.GetComponentInChildren<VinylController>(true);
        foreach (VinylData record in vinyl.GetRawVinylList())
        {
            record.audioPath = "Vinyls/" + record.id;
        }

        // The theatre: its page buttons (previous, next), the movie controls and the favourite
        // labels (off, on); the thumbnails atlas as a few blank sprites, indexed by thumbnail id.
        SceneObjects.Set(boot.Menu, "theatrePageButtons", scene.Children<Button>(boot.Menu, "TheatrePageButton", 2));
        SceneObjects.Set(boot.Menu, "theatreControlButtons", scene.Children<Button>(boot.Menu, "TheatreControlButton", 3));
        SceneObjects.Set(boot.Menu, "theatreFavouriteText", scene.Children<Text>(boot.Menu, "TheatreFavouriteText", 2));
        SceneObjects.Set(boot.Menu, "thumbnailsSprites", Blank<Sprite>(4));
    }

    /// <summary>Three characters the code knows by name, each with a free outfit, a second free one and one that costs wins.</summary>
    private static List<PlayableCharacter> Characters()
    {
        var characters = new List<PlayableCharacter>();
        foreach (string name in new[] { "Marie", "King", "Alice" })
        {
            PlayableCharacter c = new PlayableCharacter();
            SceneObjects.Serialized(c);
            c.name = name;
            c.localNameID = name.ToLower();
            foreach (int cost in new[] { 0, 0, 5 })
            {
                Outfit outfit = new Outfit();
                SceneObjects.Serialized(outfit);
                outfit.name = name + " outfit " + c.outfits.Count;
                outfit.cost = cost;
                c.outfits.Add(outfit);
            }
            characters.Add(c);
        }
        return characters;
    }

    /// <summary>Upgrades of one kind, ids 0.. in list order, with the given costs.</summary>
    private static List<PlayerUpgradeData> Upgrades(PlayerUpgradeType type, string name, params int[] costs)
    {
        var list = new List<PlayerUpgradeData>();
        for (int i = 0; i < costs.Length; i++)
        {
            PlayerUpgradeData data = new PlayerUpgradeData();
            SceneObjects.Serialized(data);
            data.id = i;
            data.type = type;
            data.name = name + " " + i;
            data.unlockCost = costs[i];
            list.Add(data);
        }
        return list;
    }

    /// <summary>The character select screen under its own parent, hidden until the menu opens it.</summary>
    private static void CharacterSelect(SceneObjects scene, BootScene boot, int characters)
    {
        GameObject parent = scene.Child(boot.Gui, "CharacterSelect");
        parent.SetActive(false);
        CharacterSelectController select = scene.Child<CharacterSelectController>(parent, "CharacterSelectController");
        select.characterPorts = scene.Rows<CharacterSelectUI>(select, characters);
        foreach (CharacterSelectUI port in select.characterPorts)
        {
            scene.Add<Button>(port.body.gameObject);
        }
        SceneObjects.Set(boot.Menu, "characterSelect", select);
    }

    /// <summary>
    /// The loadout menu: the equipped row (four slots), a pool row for each kind of upgrade the
    /// data has (two slots each), the detail popup, and the templates of a slot, an item and the
    /// slot lock under an inactive holder.
    /// </summary>
    private static void Loadout(SceneObjects scene, BootScene boot)
    {
        LoadoutMenuController menu = boot.Gui.GetComponentInChildren<LoadoutMenuController>(true);
        GameObject menuGO = menu.gameObject;
        menuGO.SetActive(false);

        GameObject templates = scene.Child(menuGO, "Templates");
        templates.SetActive(false);
        LoadoutMenuSlot slot = scene.Child<LoadoutMenuSlot>(templates, "Slot", typeof(Animator));
        LoadoutUpgradeItem item = scene.Child<LoadoutUpgradeItem>(templates, "Item", typeof(Button));
        LoadoutUpgradeItem lockItem = scene.Child<LoadoutUpgradeItem>(templates, "Lock", typeof(Button));

        Panel(scene, menuGO, PlayerUpgradeType.NA, 4, slot, item, lockItem);
        Panel(scene, menuGO, PlayerUpgradeType.KeyAugment, 2, slot, item, lockItem);
        Panel(scene, menuGO, PlayerUpgradeType.ChalkAugment, 2, slot, item, lockItem);

        // The popup, with the slot unlock line in its own row (the popup hides the row, not itself).
        GameObject popupGO = scene.Child(menuGO, "Popup");
        popupGO.AddComponent<Animator>();
        LoadoutMenuPopup popup = popupGO.AddComponent<LoadoutMenuPopup>();
        SceneObjects.Set(popup, "slotUnlockText", scene.Child<Text>(scene.Child(popupGO, "SlotUnlockRow"), "SlotUnlockText"));
        scene.Add<LoadoutMenuPopup>(popupGO);
        System.Type kindType = typeof(LoadoutMenuPopup).GetNestedType("UpgradeTypeData", System.Reflection.BindingFlags.NonPublic);
        var typeImages = (System.Collections.IList)SceneObjects.Get(popup, "typeImages");
        foreach (PlayerUpgradeType type in new[] { PlayerUpgradeType.NA, PlayerUpgradeType.KeyAugment, PlayerUpgradeType.ChalkAugment })
        {
            object kind = System.Activator.CreateInstance(kindType, true);
            SceneObjects.Set(kind, "type", type);
            SceneObjects.Set(kind, "text", type.ToString());
            typeImages.Add(kind);
        }
    }

    /// <summary>A loadout row: its slot placeholders as its only children, its items laid out beside it.</summary>
    private static void Panel(SceneObjects scene, GameObject menuGO, PlayerUpgradeType type, int slots,
        LoadoutMenuSlot slot, LoadoutUpgradeItem item, LoadoutUpgradeItem lockItem)
    {
        GameObject go = scene.Child(menuGO, type + " Panel");
        LoadoutMenuPanel panel = go.AddComponent<LoadoutMenuPanel>();
        panel.itemsParent = scene.Child(menuGO, type + " Items").GetComponent<RectTransform>();
        SceneObjects.Set(panel, "focusParent", menuGO.GetComponent<RectTransform>());
        SceneObjects.Set(panel, "_type", type);
        SceneObjects.Set(panel, "slotPrefab", slot.gameObject);
        SceneObjects.Set(panel, "itemPrefab", item.gameObject);
        SceneObjects.Set(panel, "lockPrefab", lockItem.gameObject);
        scene.Add<LoadoutMenuPanel>(go);
        for (int i = 0; i < slots; i++)
        {
            scene.Child(go, "Slot " + i);
        }
    }
}

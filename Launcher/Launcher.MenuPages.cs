using System;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.LoadoutMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Launcher
{
    /// <summary>
    /// The main menu's other pages: the character select screen (its portraits, one per playable
    /// character, each picking its character on a click and taking the focus on hover, the costume
    /// arrows, the done and back buttons, the hint button and the hint overlay's two pages with
    /// their page buttons) with the characters, their outfits and the upgrades they can
    /// equip, and the doodles; the loadout menu's panels (the equipped row and one pool row per
    /// upgrade kind), its doodle slot and picker, its detail popup with its buttons and the slot
    /// and item templates the panels copy, with equip slots opening by player level; the vinyl records' sound paths and the main page's record
    /// buttons; the theatre's library grid, page and filter buttons, the movie page's controls and
    /// favourite labels, the title edit page and blank thumbnails; the loading screen's tips and
    /// continue button; the skybox material that opening the character select sets.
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
        upgrades.playerDoodles = Doodles();

        CharacterSelect(scene, boot, upgrades.playableCharacters.Count);
        Loadout(scene, boot);

        // The records' sounds: each record its own clip. Their buttons (previous, next) show with
        // the main page.
        VinylController vinyl = boot.Managers.GetComponentInChildren<VinylController>(true);
        foreach (VinylData record in vinyl.GetRawVinylList())
        {
            record.audioPath = "Vinyls/" + record.id;
        }
        MenuGUIController menu = boot.Menu;
        MenuPage(menu, MenuPagesID.MAIN).showVinyl = true;
        CanvasGroup vinylSection = (CanvasGroup)SceneObjects.Get(menu, "vinylSection");
        foreach (string field in new[] { "vinylDecrementButton", "vinylIncrementButton" })
        {
            ((Button)SceneObjects.Get(menu, field)).transform.SetParent(vinylSection.transform, false);
        }
        Click((Button)SceneObjects.Get(menu, "vinylDecrementButton"), menu.DecrementVinyl);
        Click((Button)SceneObjects.Get(menu, "vinylIncrementButton"), menu.IncrementVinyl);

        Theatre(scene, menu);

        // The loading screen's tips, and its continue button in its continue prompt.
        boot.Gui.GetComponent<GUIController>().generalTipsLocal = new[] { "tip_0", "tip_1" };
        LoadingScreenController loading = boot.Gui.GetComponentInChildren<LoadingScreenController>(true);
        Button next = (Button)SceneObjects.Get(loading, "pressContinueButton");
        next.transform.SetParent(((CanvasGroup)SceneObjects.Get(loading, "pressContinueSection")).transform, false);
        Click(next, loading.ButtonContinueClicked);
    }

    /// <summary>
    /// The theatre. The library page: the grid section with six movie slots (a slot's thumbnail is
    /// its button), the page buttons (previous, next), the filter (its default) with a label for
    /// each filter. The movie page: the poster, the controls (play/pause, its default; edit;
    /// delete), the favourite button with its labels (off, on), and a back button that also ends
    /// the movie.
    /// The edit page: the title input (its default) and the submit button. The thumbnails atlas
    /// as a few blank sprites, indexed by thumbnail id.
    /// </summary>
    private static void Theatre(SceneObjects scene, MenuGUIController menu)
    {
        MenuPagesInfo library = MenuPage(menu, MenuPagesID.LIBRARY);
        CanvasGroup grid = (CanvasGroup)SceneObjects.Get(menu, "theatreGridSection");
        grid.transform.SetParent(library.centerSection.transform, false);
        var slots = new MenuGUIController.TheatreUIElements[6];
        for (int i = 0; i < slots.Length; i++)
        {
            int slot = i;
            slots[i] = new MenuGUIController.TheatreUIElements();
            SceneObjects.Serialized(slots[i]);
            slots[i].grouping = scene.Child<CanvasGroup>(grid.gameObject, "Slot " + i);
            scene.Views(slots[i].grouping, slots[i]);
            Click(scene.Add<Button>(slots[i].thumbnail.gameObject), () => menu.SelectMovieClip(slot));
        }
        SceneObjects.Set(menu, "theatreElements", slots);
        Button[] pageButtons = scene.Children<Button>(library.centerSection, "TheatrePageButton", 2);
        Click(pageButtons[0], menu.TheatreGridPreviousPage);
        Click(pageButtons[1], menu.TheatreGridNextPage);
        SceneObjects.Set(menu, "theatrePageButtons", pageButtons);
        Click(library.defaultSelected, menu.RotateFilter);
        SceneObjects.Set(menu, "theatreGridFilterText", scene.Children<Text>(library.defaultSelected, "FilterText", Enum.GetValues(typeof(MoviesFilter)).Length));

        MenuPagesInfo theatre = MenuPage(menu, MenuPagesID.THEATRE);
        SceneObjects.Set(menu, "theatrePosterImage", scene.Child<Image>(theatre.centerSection.gameObject, "Poster"));
        Button play = (Button)theatre.defaultSelected;
        Button edit = scene.Child<Button>(theatre.centerSection.gameObject, "Edit");
        Button delete = scene.Child<Button>(theatre.centerSection.gameObject, "Delete");
        Click(play, menu.TogglePlayPauseClip);
        Click(edit, menu.StartEditTheatreClip);
        Click(delete, menu.StartDeleteTheatreClip);
        SceneObjects.Set(menu, "theatreControlButtons", new[] { play, edit, delete });
        Button favourite = scene.Child<Button>(theatre.centerSection.gameObject, "Favourite");
        Click(favourite, menu.ToggleFavouritesOption);
        SceneObjects.Set(menu, "theatreFavouriteText", scene.Children<Text>(favourite, "FavouriteText", 2));
        theatre.backButton.onClick.AddListener(menu.CleanupTheatreClip);

        MenuPagesInfo editInfo = MenuPage(menu, MenuPagesID.EDIT_INFO);
        InputField title = (InputField)SceneObjects.Get(menu, "newTitleInput");
        title.transform.SetParent(editInfo.centerSection.transform, false);
        Trigger(scene, title, EventTriggerType.Select, data => menu.EditInfoInputFieldSelect());
        Trigger(scene, title, EventTriggerType.Deselect, data => menu.EditInfoInputFieldDeselect());
        Button submit = (Button)editInfo.defaultSelected;
        submit.name = "Submit";
        Click(submit, menu.EndEditTheatreClip);
        UnityEngine.Object.Destroy(((Selectable)SceneObjects.Get(menu, "submitNewTitleInput")).gameObject);
        SceneObjects.Set(menu, "submitNewTitleInput", submit);
        editInfo.defaultSelected = title;

        SceneObjects.Set(menu, "thumbnailsSprites", Blank<Sprite>(4));
    }

    /// <summary>
    /// One character per <see cref="CharacterType"/>, in its order and named as it, with the ids
    /// of their name, bio and tip, their ability and their own upgrade (the augment id of a
    /// character's own upgrade is its character id; the character ability's id is
    /// <see cref="BasicAbilityType.CharacterSpecific"/>), each with a free outfit, a second free
    /// one and one that costs wins (outfit names shared by position). Only Marie, King and Alice
    /// have a model path, so the character select shows only them.
    /// </summary>
    private static List<PlayableCharacter> Characters()
    {
        var characters = new List<PlayableCharacter>();
        foreach (CharacterType type in Enum.GetValues(typeof(CharacterType)))
        {
            string name = type.ToString();
            PlayableCharacter c = new PlayableCharacter();
            SceneObjects.Serialized(c);
            c.name = name;
            c.localNameID = name.ToLower();
            c.localBioID = c.localNameID + "_bio";
            c.localTipsID = c.localNameID + "_tip";
            if (type > CharacterType.Alice)
            {
                c.modelPrefabPath = null;
            }
            c.defaultUpgrades.Add(Upgrade(PlayerUpgradeType.AbilitiesUpgrade, (int)BasicAbilityType.CharacterSpecific, c.localNameID + "_ability"));
            c.defaultUpgrades.Add(Upgrade(PlayerUpgradeType.CharactersUpgrade, (int)type, c.localNameID + "_upgrade"));
            foreach (int cost in new[] { 0, 0, 5 })
            {
                Outfit outfit = new Outfit();
                SceneObjects.Serialized(outfit);
                outfit.name = name + " outfit " + c.outfits.Count;
                outfit.localNameID = "outfit_" + c.outfits.Count;
                outfit.cost = cost;
                c.outfits.Add(outfit);
            }
            characters.Add(c);
        }
        return characters;
    }

    /// <summary>
    /// Eight doodles, each one's id its list position, with the ids of their name and description:
    /// four the player starts with, two that player levels 5 and 10 unlock and two that achievements
    /// unlock.
    /// </summary>
    private static List<Doodle> Doodles()
    {
        var doodles = new List<Doodle>();
        for (int i = 0; i < 8; i++)
        {
            Doodle doodle = new Doodle();
            SceneObjects.Serialized(doodle);
            doodle.name = "doodle " + i;
            doodle.localNameID = "doodle_" + i;
            doodle.localDescID = doodle.localNameID + "_desc";
            doodle.menuTexPath = "Doodles/" + i;
            doodles.Add(doodle);
        }
        doodles[4].type = doodles[5].type = Doodle.DoodleType.Levels;
        doodles[4].levelID = 5;
        doodles[5].levelID = 10;
        doodles[6].type = doodles[7].type = Doodle.DoodleType.Achievements;
        doodles[6].achievement = AchievementType.CHALK_COLLECTOR;
        doodles[7].achievement = AchievementType.MASTERS_OF_ILLUSTRATION;
        return doodles;
    }

    /// <summary>Upgrades of one kind, ids 0.. in list order, with the given costs.</summary>
    private static List<PlayerUpgradeData> Upgrades(PlayerUpgradeType type, string name, params int[] costs)
    {
        var list = new List<PlayerUpgradeData>();
        for (int i = 0; i < costs.Length; i++)
        {
            PlayerUpgradeData data = Upgrade(type, i, name + "_" + i);
            data.name = name + " " + i;
            data.unlockCost = costs[i];
            list.Add(data);
        }
        return list;
    }

    /// <summary>An upgrade named by the id of its name, with the ids of its header and description made from it.</summary>
    private static PlayerUpgradeData Upgrade(PlayerUpgradeType type, int id, string localNameID)
    {
        PlayerUpgradeData data = new PlayerUpgradeData();
        SceneObjects.Serialized(data);
        data.id = id;
        data.type = type;
        data.name = localNameID;
        data.localNameID = localNameID;
        data.localDescID = localNameID + "_desc";
        data.localHeaderID = localNameID + "_header";
        return data;
    }

    /// <summary>The character select screen under its own parent, hidden until the menu opens it.</summary>
    private static void CharacterSelect(SceneObjects scene, BootScene boot, int characters)
    {
        GameObject parent = scene.Child(boot.Gui, "CharacterSelect");
        parent.SetActive(false);
        CharacterSelectController select = scene.Child<CharacterSelectController>(parent, "CharacterSelectController");
        select.characterPorts = scene.Rows<CharacterSelectUI>(select, characters);
        // The chosen character's upgrade rows: the stat boost's, then its own upgrade's.
        select.infoIcons = scene.Children<RawImage>(select, "InfoIcon", 2);
        select.infoTexts = scene.Children<Text>(select, "InfoText", 2);
        for (int i = 0; i < characters; i++)
        {
            int character = i;
            Button portrait = scene.Add<Button>(select.characterPorts[i].body.gameObject);
            Click(portrait, () => select.SelectCharacterPort(character));
            Trigger(scene, portrait, EventTriggerType.PointerEnter, select.SelectOnHover);
            Trigger(scene, portrait, EventTriggerType.Select, data => select.OnCharacterSelectHover(character));
        }
        Click((Button)SceneObjects.Get(select, "costumeUpArrow"), select.NextCostume);
        Click((Button)SceneObjects.Get(select, "costumeDownArrow"), select.PreviousCostume);
        Click(select.backSelect, select.BackButtonPress);
        Click(scene.Child<Button>(select.gameObject, "Done"), select.DoneButtonPress);
        // The hint overlay's button (over the overlay) and its two pages with their page buttons.
        HintControls(scene, select, select.gameObject, select.ToggleHintSection, select.PreviousHintPage, select.NextHintPage, 2);
        SceneObjects.Set(boot.Menu, "characterSelect", select);
    }

    /// <summary>
    /// The loadout menu: its back button, the equipped row (four slots), a pool row for each kind
    /// of upgrade the data has (two slots each), the doodle slot and picker, the detail popup with
    /// its texts' ids and its buttons (equip, unlock, remove, cancel), and the templates of a slot, an item and the slot lock (a click on
    /// an item or the lock opens the popup) under an inactive holder.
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
        Click(item.GetComponent<Button>(), item.OnClick);
        Click(lockItem.GetComponent<Button>(), lockItem.OnClick);

        Click(scene.Child<Button>(menuGO, "Back"), menu.BackButtonPress);

        Panel(scene, menuGO, PlayerUpgradeType.NA, 4, slot, item, lockItem);
        Panel(scene, menuGO, PlayerUpgradeType.KeyAugment, 2, slot, item, lockItem);
        Panel(scene, menuGO, PlayerUpgradeType.ChalkAugment, 2, slot, item, lockItem);
        DoodlePicker(scene, menuGO);

        // The popup, with the slot unlock line in its own row (the popup hides the row, not itself).
        GameObject popupGO = scene.Child(menuGO, "Popup");
        popupGO.AddComponent<Animator>();
        LoadoutMenuPopup popup = popupGO.AddComponent<LoadoutMenuPopup>();
        SceneObjects.Set(popup, "defaultDescTextID", "emptyslot");
        SceneObjects.Set(popup, "defaultMsgsTextID", "emptyslot_desc");
        SceneObjects.Set(popup, "slotUnlockText", scene.Child<Text>(scene.Child(popupGO, "SlotUnlockRow"), "SlotUnlockText"));
        scene.Add<LoadoutMenuPopup>(popupGO);
        System.Type kindType = typeof(LoadoutMenuPopup).GetNestedType("UpgradeTypeData", System.Reflection.BindingFlags.NonPublic);
        var typeImages = (System.Collections.IList)SceneObjects.Get(popup, "typeImages");
        foreach (PlayerUpgradeType type in new[] { PlayerUpgradeType.NA, PlayerUpgradeType.KeyAugment, PlayerUpgradeType.ChalkAugment })
        {
            object kind = System.Activator.CreateInstance(kindType, true);
            SceneObjects.Set(kind, "type", type);
            SceneObjects.Set(kind, "text", type.ToString());
            SceneObjects.Set(kind, "textLocalID", "upgrade_" + type.ToString().ToLower());
            typeImages.Add(kind);
        }
        Click((Button)SceneObjects.Get(popup, "equipButton"), popup.Equip);
        Click((Button)SceneObjects.Get(popup, "unlockButton"), popup.Unlock);
        Click((Button)SceneObjects.Get(popup, "removeButton"), popup.Unequip);
        Click((Button)SceneObjects.Get(popup, "cancelButton"), popup.Popdown);
    }

    /// <summary>
    /// The loadout's equipped doodle slot (a click opens the picker) and the doodle picker, with
    /// the templates it copies under an inactive holder: a cell (a click equips its doodle into
    /// the slot), a row of six cell holders and a section title with a label per doodle kind.
    /// </summary>
    private static void DoodlePicker(SceneObjects scene, GameObject menuGO)
    {
        LoadoutMenuDoodleButton slot = scene.Child<LoadoutMenuDoodleButton>(menuGO, "Doodle", typeof(Button));
        Click(slot.GetComponent<Button>(), slot.OnClick);

        LoadoutMenuDoodle picker = scene.Child<LoadoutMenuDoodle>(menuGO, "DoodlePicker", typeof(Animator));
        GameObject templates = scene.Child(picker.gameObject, "Templates");
        templates.SetActive(false);
        GameObject cellGO = scene.Child(templates, "DoodleCell");
        LoadoutMenuDoodleButton cell = cellGO.AddComponent<LoadoutMenuDoodleButton>();
        SceneObjects.Set(cell, "lockAnimator", scene.Child<Animator>(cellGO, "Lock"));
        SceneObjects.Set(cell, "doodleIcon", scene.Child<Image>(cellGO, "Icon"));
        Click(scene.Add<Button>(cellGO), cell.OnClick);
        GameObject row = scene.Child(templates, "DoodleRow");
        for (int i = 0; i < 6; i++)
        {
            scene.Child(row, "Cell " + i);
        }
        GameObject title = scene.Child(templates, "DoodleTitle");
        GameObject labels = scene.Child(title, "Labels");
        foreach (Doodle.DoodleType type in new[] { Doodle.DoodleType.Standard, Doodle.DoodleType.Levels, Doodle.DoodleType.Achievements })
        {
            scene.Child(labels, type.ToString());
        }
        SceneObjects.Set(picker, "doodleItemPrefab", cellGO);
        SceneObjects.Set(picker, "rowItemPrefab", row);
        SceneObjects.Set(picker, "rowTitlePrefab", title);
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

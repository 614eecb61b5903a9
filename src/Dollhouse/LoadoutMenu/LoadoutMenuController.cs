using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dollhouse.LoadoutMenu
{
    /// <summary>
    /// The loadout (equip) menu. Its child panels are one equipped panel (type NA) and one pool
    /// panel per upgrade kind; items move between them by drag and drop or through the popup.
    /// The menu edits the player's equipped upgrades and badges (progressData.equippedUpgrades and
    /// equippedDoodles); outside a single-player game (the main and multiplayer menus, a
    /// multiplayer match) these are the character's MPLoadout for the current token tier in the
    /// save (saveWrapper.loadout), which is written back, and the save file written, when the menu
    /// closes.
    /// Rules: an upgrade can be equipped when it is unlocked (single-player game: in the unlocked
    /// upgrades of the progress or of this run; saved loadouts: always), not equipped yet, not a
    /// second unique upgrade of its kind, when an unlocked equip slot is free and when the sum of
    /// the equipped upgrades' costs (unlockCost) stays within the player's tokens
    /// (localPlayer.unlockTokenCount; outside a game the player level + 7, as a level load sets
    /// them). Equip slots open with the player level when the level-unlock feature is on
    /// (StatisticsManager.curEquipSlotsUnlocked).
    /// </summary>
    public class LoadoutMenuController : MonoBehaviour
    {
        /// <summary>
        /// What the menu's panels, slots, items and popups share: menu state, drag focus, sounds
        /// and the rules of equipping, all carried out by the menu.
        /// </summary>
        public class Messenger
        {
            public enum MenuState { InMain, InPopup, InDoodle }

            [Serializable]
            public class DebugSettings
            {
                public bool enabled;
                public bool showDragMessages;
            }

            private readonly LoadoutMenuController menu;

            public Messenger(LoadoutMenuController menu)
            {
                this.menu = menu;
            }

            public MenuState state = MenuState.InMain;
            public DebugSettings t_debug = new DebugSettings();

            // Drag and focus
            public LoadoutUpgradeItem focusItem;
            public LoadoutMenuSlot focusSlot;
            public LoadoutMenuPanel targetPanel;
            public RectTransform focusParent;
            public bool isUnlocking;

            // Sounds
            public AudioSource audioSource;
            public AudioClip clickClip;
            public AudioClip equipClip;
            public AudioClip unequipClip;
            public AudioClip invalidClip;
            public AudioClip unlockClip;
            public AudioClip popupClip;
            public AudioClip popdownClip;

            /// <summary>
            /// Raised after every change of the loadout so each item re-checks its lock state.
            /// </summary>
            public event Action CostCheckAllCall;

            public void CostCheckAll()
            {
                if (CostCheckAllCall != null) CostCheckAllCall();
            }

            public LoadoutMenuPanel ParentPanel(LoadoutUpgradeItem item) { return menu.ParentPanel(item); }
            public bool CanEquip() { return menu.CanEquip(focusItem); }
            public void Equip(LoadoutUpgradeItem item) { menu.Equip(item); }
            public bool CanInsertTo(LoadoutUpgradeItem item, LoadoutMenuSlot slot) { return menu.CanInsertTo(item, slot); }
            public void InsertTo(LoadoutUpgradeItem item, LoadoutMenuSlot slot) { menu.InsertTo(item, slot); }
            public void Remove(LoadoutUpgradeItem item) { menu.Remove(item); }
            public void Unlock(LoadoutUpgradeItem item) { menu.Unlock(item); }
            public void CostCheck(LoadoutUpgradeItem item) { menu.CostCheck(item); }
            public void ShowPopup(LoadoutUpgradeItem item) { menu.ShowPopup(item); }
            public void ShowDoodle(LoadoutMenuDoodleButton button) { menu.ShowDoodle(button); }
            public void UpdateEquipped() { menu.SaveLoadout(); }
            public void DisableFocus() { menu.SetFocusable(false); }
            public void ResetFocus() { menu.SetFocusable(true); }
        }

        [SerializeField] private RectTransform focusParent;
        [SerializeField] private AudioClip clickClip;
        [SerializeField] private AudioClip equipClip;
        [SerializeField] private AudioClip unequipClip;
        [SerializeField] private AudioClip invalidClip;
        [SerializeField] private AudioClip unlockClip;
        [SerializeField] private AudioClip popupClip;
        [SerializeField] private AudioClip popdownClip;
        [SerializeField] private Messenger.DebugSettings t_debug = new Messenger.DebugSettings();

        private DollhouseAPI _api;
        private Messenger messenger;
        private bool isMultiplayer;
        private bool savedLoadout;

        private readonly List<LoadoutMenuPanel> panels = new List<LoadoutMenuPanel>();
        private LoadoutMenuPanel equippedPanel;
        private LoadoutMenuPopup popup;
        private LoadoutMenuDoodle doodleMenu;
        private readonly List<LoadoutMenuDoodleButton> equippedDoodleButtons = new List<LoadoutMenuDoodleButton>();

        private void Awake()
        {
            FindParts();
        }

        private void Update()
        {
            // The player's Cancel goes back, as the back button does, while no popup is up.
            if (messenger.state == Messenger.MenuState.InMain && _api.playerActions.Cancel.WasReleased)
            {
                BackButtonPress();
            }
        }

        private void FindParts()
        {
            if (messenger != null) return;

            messenger = new Messenger(this);
            messenger.t_debug = t_debug;
            messenger.focusParent = focusParent != null ? focusParent : GetComponent<RectTransform>();
            messenger.audioSource = GetComponent<AudioSource>();
            if (messenger.audioSource == null) messenger.audioSource = gameObject.AddComponent<AudioSource>();
            messenger.clickClip = clickClip;
            messenger.equipClip = equipClip;
            messenger.unequipClip = unequipClip;
            messenger.invalidClip = invalidClip;
            messenger.unlockClip = unlockClip;
            messenger.popupClip = popupClip;
            messenger.popdownClip = popdownClip;

            panels.AddRange(GetComponentsInChildren<LoadoutMenuPanel>(true));
            equippedPanel = panels.Find(p => p.type == PlayerUpgradeType.NA);
            popup = GetComponentInChildren<LoadoutMenuPopup>(true);
            doodleMenu = GetComponentInChildren<LoadoutMenuDoodle>(true);
            foreach (LoadoutMenuDoodleButton button in GetComponentsInChildren<LoadoutMenuDoodleButton>(true))
            {
                // Buttons inside the badge picker are its grid cells, the others the equipped badges.
                if (doodleMenu == null || !button.transform.IsChildOf(doodleMenu.transform))
                {
                    equippedDoodleButtons.Add(button);
                }
            }
        }

        #region Show and hide

        /// <summary>
        /// Opens the menu on the single-player game's loadout, or elsewhere on the saved loadout of
        /// the current character and token tier.
        /// </summary>
        public void ShowMenu(bool isMultiplayer)
        {
            FindParts();
            _api = Singleton<DollhouseAPI>.Instance;
            this.isMultiplayer = isMultiplayer;
            savedLoadout = isMultiplayer || !_api.gameManager.IsSinglePlayer;

            if (!BoltNetwork.IsRunning)
            {
                // Outside a game the tokens follow the player level, as a level load sets them.
                _api.localPlayer.unlockTokenCount = _api.statsManager.curPlayerLevel + 7;
            }

            PlayerProgress progress = _api.progressData;
            if (savedLoadout)
            {
                MPLoadout mp = MPLoadoutCheckForNullOrEmpty(progress.curCharacterID, _api.localPlayer.unlockTokenCount);
                progress.equippedUpgrades = mp.loadout;
                progress.equippedDoodles = mp.doodles;
            }
            if (progress.equippedUpgrades == null) progress.equippedUpgrades = new PlayerUpgradeRefs();
            if (progress.equippedDoodles == null || progress.equippedDoodles.Count == 0) progress.equippedDoodles = new List<int> { 0 };

            gameObject.SetActive(true);
            messenger.state = Messenger.MenuState.InMain;
            messenger.focusItem = null;
            messenger.focusSlot = null;
            messenger.targetPanel = null;
            messenger.isUnlocking = false;

            if (popup != null) popup.Setup(messenger);
            if (doodleMenu != null) doodleMenu.Setup(messenger);

            BuildPanels();
            SetupEquippedDoodles();
            messenger.CostCheckAll();
            SetFocusable(true);
        }

        /// <summary>
        /// Writes the loadout back, clears the panels and closes the menu.
        /// </summary>
        public void HideMenu()
        {
            FindParts();
            if (_api == null) _api = Singleton<DollhouseAPI>.Instance;

            if (gameObject.activeSelf && _api.progressData != null)
            {
                SaveLoadout();
                if (savedLoadout)
                {
                    ProgressDataManager.SavePlayerProgressData(_api.saveWrapper);
                }
            }
            foreach (LoadoutMenuPanel panel in panels)
            {
                panel.CleanUp();
            }
            messenger.state = Messenger.MenuState.InMain;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Closes the menu through its owner for the game state: the main or multiplayer menu (the
        /// multiplayer one closes only while the menu is still shown, so it is hidden after), or in
        /// a level the in-game menu's close.
        /// </summary>
        public void BackButtonPress()
        {
            switch (_api.gameState)
            {
                case GameState.InMainMenu:
                    _api.UI.mainMenu.CloseEquipMenu();
                    HideMenu();
                    break;
                case GameState.InMPMenu:
                    _api.UI.mpMenu.CloseEquipMenu();
                    HideMenu();
                    break;
                case GameState.LoadoutMenu:
                    _api.localPlayer.StopInGameMenu(GameState.LoadoutMenu);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The saved multiplayer loadout of the character for the token tier; a new one (no
        /// upgrades, the starting badge) is made and stored in the save when there is none or its
        /// lists are missing.
        /// </summary>
        public MPLoadout MPLoadoutCheckForNullOrEmpty(int characterID, int tier)
        {
            if (_api == null) _api = Singleton<DollhouseAPI>.Instance;

            SaveWrapper save = _api.saveWrapper;
            if (save.loadout == null) save.loadout = new LoadoutManager();

            MPLoadout loadout = save.loadout.GetTargetLoadout(characterID, tier);
            if (loadout == null)
            {
                loadout = new MPLoadout(characterID, tier);
                save.loadout.SaveTargetLoadout(loadout);
            }
            if (loadout.loadout == null) loadout.loadout = new PlayerUpgradeRefs();
            if (loadout.doodles == null || loadout.doodles.Count == 0) loadout.doodles = new List<int> { 0 };
            return loadout;
        }

        private void BuildPanels()
        {
            UpgradeMenuController upgrades = _api.upgradeData;
            List<PlayerUpgradeData> equipped = upgrades.GetUpgradesFromRefs(_api.progressData.equippedUpgrades);

            foreach (LoadoutMenuPanel panel in panels)
            {
                panel.CleanUp();
                if (panel == equippedPanel)
                {
                    panel.Setup(equipped, equipped.Count, UnlockedEquipSlots(), messenger);
                    continue;
                }

                List<PlayerUpgradeData> all = upgrades.singlePlayerUpgrades.GetList(panel.type);
                var unlocked = new List<PlayerUpgradeData>();
                var locked = new List<PlayerUpgradeData>();
                if (all != null)
                {
                    foreach (PlayerUpgradeData data in all)
                    {
                        if (IsEquipped(equipped, data)) continue;
                        (IsUnlocked(data) ? unlocked : locked).Add(data);
                    }
                }
                var list = new List<PlayerUpgradeData>(unlocked);
                list.AddRange(locked);
                panel.Setup(list, unlocked.Count, list.Count, messenger);
            }
        }

        private void SetupEquippedDoodles()
        {
            List<Doodle> doodles = _api.upgradeData.playerDoodles;
            List<int> equipped = _api.progressData.equippedDoodles;
            for (int i = 0; i < equippedDoodleButtons.Count && i < equipped.Count; i++)
            {
                int index = equipped[i];
                if (index >= 0 && index < doodles.Count)
                {
                    equippedDoodleButtons[i].Setup(doodles[index], false, messenger);
                }
            }
        }

        #endregion

        #region Rules

        private int UnlockedEquipSlots()
        {
            if (_api.features != null && _api.features.unlockSlotsByLevel && !isMultiplayer)
            {
                return _api.statsManager.curEquipSlotsUnlocked;
            }
            return int.MaxValue;
        }

        private bool IsUnlocked(PlayerUpgradeData data)
        {
            if (data == null) return false;
            if (savedLoadout) return true;

            List<int> saved = _api.progressData.unlockedUpgrades != null ? _api.progressData.unlockedUpgrades.GetRef(data.type) : null;
            List<int> run = _api.upgradeData.cachedUnlockedUpgrades != null ? _api.upgradeData.cachedUnlockedUpgrades.GetRef(data.type) : null;
            return (saved != null && saved.Contains(data.id)) || (run != null && run.Contains(data.id));
        }

        private static bool IsEquipped(List<PlayerUpgradeData> equipped, PlayerUpgradeData data)
        {
            foreach (PlayerUpgradeData e in equipped)
            {
                if (e.type == data.type && e.id == data.id) return true;
            }
            return false;
        }

        private static bool IsFixed(PlayerUpgradeData data)
        {
            // A character's own upgrade and the character ability (id 1) always stay where they are.
            return data.type == PlayerUpgradeType.CharactersUpgrade || (data.type == PlayerUpgradeType.AbilitiesUpgrade && data.id == 1);
        }

        private int TokensSpent(LoadoutUpgradeItem except)
        {
            int spent = 0;
            if (equippedPanel == null) return spent;
            foreach (LoadoutUpgradeItem item in equippedPanel.items)
            {
                if (item != except && item.data != null) spent += item.data.unlockCost;
            }
            return spent;
        }

        private int FreeEquipSlots()
        {
            if (equippedPanel == null) return 0;
            int free = 0;
            foreach (LoadoutMenuSlot slot in equippedPanel.slots)
            {
                if (!slot.filled && !slot.locked) free++;
            }
            return free;
        }

        /// <summary>
        /// Whether the item may join the equipped panel (ignoring free slots): unlocked, not
        /// fixed, within the tokens and not a second unique upgrade of its kind.
        /// </summary>
        private bool Equippable(LoadoutUpgradeItem item)
        {
            if (item == null || item.data == null || item.locked || IsFixed(item.data)) return false;
            if (TokensSpent(item) + item.data.unlockCost > _api.localPlayer.unlockTokenCount) return false;

            if (equippedPanel != null)
            {
                foreach (LoadoutUpgradeItem other in equippedPanel.items)
                {
                    if (other == item || other.data == null) continue;
                    if (other.data.type == item.data.type && other.data.id == item.data.id) return false;
                    if (item.data.isUnique && other.data.type == item.data.type && other.data.isUnique) return false;
                }
            }
            return true;
        }

        public bool CanEquip(LoadoutUpgradeItem item)
        {
            if (equippedPanel == null || equippedPanel.Contains(item)) return false;
            return Equippable(item) && FreeEquipSlots() > 0;
        }

        public bool CanInsertTo(LoadoutUpgradeItem item, LoadoutMenuSlot slot)
        {
            if (item == null || item.data == null || slot == null || slot.locked) return false;

            LoadoutMenuPanel target = panels.Find(p => p.Contains(slot));
            if (target == null) return false;
            if (target != equippedPanel)
            {
                // Pool items only move within their own kind's panel.
                return target.type == item.data.type;
            }
            if (!Equippable(item)) return false;
            // Moving inside the equipped panel needs no free slot; joining it needs one, unless
            // the slot's item is pushed back to its pool.
            return equippedPanel.Contains(item) || FreeEquipSlots() > 0 || slot.filled;
        }

        #endregion

        #region Actions

        public LoadoutMenuPanel ParentPanel(LoadoutUpgradeItem item)
        {
            foreach (LoadoutMenuPanel panel in panels)
            {
                if (panel.Contains(item)) return panel;
            }
            return HomePanel(item);
        }

        private LoadoutMenuPanel HomePanel(LoadoutUpgradeItem item)
        {
            if (item != null && item.data != null)
            {
                LoadoutMenuPanel home = panels.Find(p => p != equippedPanel && p.type == item.data.type);
                if (home != null) return home;
            }
            return equippedPanel;
        }

        public void Equip(LoadoutUpgradeItem item)
        {
            if (!CanEquip(item))
            {
                PlayInvalid();
                return;
            }
            LoadoutMenuPanel from = ParentPanel(item);
            if (from != null) from.Remove(item);

            item.transform.SetParent(equippedPanel.itemsParent);
            equippedPanel.InsertToEnd(item);
            SaveLoadout();
        }

        public void InsertTo(LoadoutUpgradeItem item, LoadoutMenuSlot slot)
        {
            if (!CanInsertTo(item, slot))
            {
                PlayInvalid();
                return;
            }
            LoadoutMenuPanel target = panels.Find(p => p.Contains(slot));
            LoadoutMenuPanel from = ParentPanel(item);
            if (from != null && from.Contains(item)) from.Remove(item, from != target);

            item.transform.SetParent(target.itemsParent);
            item.MoveTo(Helpers.SwitchToRectTransform(slot.GetComponent<RectTransform>(), target.itemsParent));
            LoadoutUpgradeItem pushedOut = target.InsertTo(item, slot);
            if (pushedOut != null && pushedOut != item)
            {
                SendHome(pushedOut);
            }
            SaveLoadout();
        }

        public void Remove(LoadoutUpgradeItem item)
        {
            if (item == null || item.data == null || IsFixed(item.data)) return;
            if (equippedPanel != null && equippedPanel.Contains(item))
            {
                equippedPanel.Remove(item);
                SendHome(item);
                SaveLoadout();
            }
        }

        private void SendHome(LoadoutUpgradeItem item)
        {
            LoadoutMenuPanel home = HomePanel(item);
            if (home == null || home == equippedPanel) return;
            item.transform.SetParent(home.itemsParent);
            home.InsertToFirstLocked(item);
        }

        /// <summary>
        /// The lock item of the equipped panel opens the next equip slot once the player level
        /// allows it; a locked upgrade is unlocked (recorded in the progress) when its cost fits
        /// the player's tokens.
        /// </summary>
        public void Unlock(LoadoutUpgradeItem item)
        {
            if (item == null) return;
            LoadoutMenuPanel panel = ParentPanel(item);

            if (item.data == null)
            {
                if (panel != null && panel.totalUnlockedSlots < UnlockedEquipSlots())
                {
                    panel.Unlock();
                }
                else
                {
                    PlayInvalid();
                }
                return;
            }

            if (!item.locked || item.data.unlockCost > _api.localPlayer.unlockTokenCount)
            {
                PlayInvalid();
                return;
            }

            if (_api.progressData.unlockedUpgrades == null) _api.progressData.unlockedUpgrades = new PlayerUpgradeRefs();
            _api.progressData.unlockedUpgrades.AddRef(item.data.type, item.data.id);
            if (_api.upgradeData.cachedUnlockedUpgrades != null)
            {
                _api.upgradeData.cachedUnlockedUpgrades.AddRef(item.data.type, item.data.id);
            }

            messenger.isUnlocking = true;
            if (panel != null) panel.Unlock(item);
            else item.locked = false;
            messenger.CostCheckAll();
        }

        /// <summary>
        /// Re-checks an item's lock: pool items are locked until unlocked; equipped items never.
        /// </summary>
        public void CostCheck(LoadoutUpgradeItem item)
        {
            if (item == null || item.data == null) return;
            if (equippedPanel != null && equippedPanel.Contains(item))
            {
                item.locked = false;
                return;
            }
            item.locked = !IsUnlocked(item.data);
        }

        public void ShowPopup(LoadoutUpgradeItem item)
        {
            if (popup == null || item == null) return;
            messenger.focusItem = item;
            popup.Popup(item);
        }

        public void ShowDoodle(LoadoutMenuDoodleButton button)
        {
            if (doodleMenu == null || button == null) return;
            doodleMenu.Popup(button);
        }

        /// <summary>
        /// Writes the equipped panel's upgrades and the equipped badges to the progress, and for
        /// saved loadouts to the saved loadout of the character and token tier.
        /// </summary>
        public void SaveLoadout()
        {
            PlayerProgress progress = _api.progressData;

            if (equippedPanel != null)
            {
                var refs = new PlayerUpgradeRefs();
                foreach (LoadoutUpgradeItem item in equippedPanel.items)
                {
                    if (item.data != null && !IsFixed(item.data)) refs.AddRef(item.data.type, item.data.id);
                }
                progress.equippedUpgrades = refs;
            }

            if (equippedDoodleButtons.Count > 0)
            {
                List<Doodle> doodles = _api.upgradeData.playerDoodles;
                var equippedDoodles = new List<int>();
                foreach (LoadoutMenuDoodleButton button in equippedDoodleButtons)
                {
                    int index = button.data != null ? doodles.IndexOf(button.data) : -1;
                    if (index >= 0) equippedDoodles.Add(index);
                }
                progress.equippedDoodles = equippedDoodles;
            }

            if (savedLoadout)
            {
                MPLoadout mp = MPLoadoutCheckForNullOrEmpty(progress.curCharacterID, _api.localPlayer.unlockTokenCount);
                mp.loadout = progress.equippedUpgrades;
                mp.doodles = progress.equippedDoodles;
                _api.saveWrapper.loadout.SaveTargetLoadout(mp);
            }

            messenger.CostCheckAll();
        }

        /// <summary>
        /// Opening a popup drops the selection of the menu behind it; closing it selects the last
        /// focused item again.
        /// </summary>
        public void SetFocusable(bool focusable)
        {
            if (EventSystem.current == null) return;
            if (!focusable)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            else if (messenger.focusItem != null)
            {
                EventSystem.current.SetSelectedGameObject(messenger.focusItem.gameObject);
            }
        }

        private void PlayInvalid()
        {
            if (messenger.audioSource != null && messenger.invalidClip != null)
            {
                messenger.audioSource.PlayOneShot(messenger.invalidClip);
            }
        }

        #endregion
    }
}

/*
 * Shows a detail popup beside a clicked loadout item and runs the equip, unlock and remove actions
 * for it. Popup positions the panel and its pointer arrow next to the item, moves the item under
 * focusParent, fills the text from localized strings with serialized fallbacks, and picks which
 * action buttons appear. The action methods ask the shared messenger to change the loadout, then
 * call Popdown, which returns the menu state to InMain. Popdown reverses the animators and
 * restores the item, and two coroutines delay moving the item back to its old parent and hiding
 * the popup. Setup must run before Popup, because nearly every step goes through the messenger.
 */
using Dollhouse;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dollhouse.LoadoutMenu {
    public class LoadoutMenuPopup : MonoBehaviour {
        private DollhouseAPI _api;
        private LoadoutMenuController.Messenger messenger;

        [SerializeField] private Animator blurAnimator;
        private Animator animator;
        
        [SerializeField] private RectTransform focusParent;

        [SerializeField] private RectTransform leftAngle;
        [SerializeField] private RectTransform rightAngle;

        /// <summary>
        /// The item being shown, its parent before the popup moved it, and its component. They stay
        /// set after Popdown so that a later Popup or a pending WaitToSetParent can restore the
        /// parent.
        /// </summary>
        private RectTransform itemRect;
        private RectTransform originParent;
        private LoadoutUpgradeItem item;

        /// <summary>
        /// Type icons and labels, found by matching PlayerUpgradeType. The entry with type NA is
        /// used for empty-slot items.
        /// </summary>
        [SerializeField] private List<UpgradeTypeData> typeImages = new List<UpgradeTypeData>();

        [SerializeField] private Image typeImageDisplay;
        [SerializeField] private Text typeTextDisaply;

        [Space(20.0f)]
        [SerializeField] private string defaultDescText;
        [SerializeField] private string defaultDescTextID;
        [SerializeField] private Text descTextField;

        [SerializeField] private string defaultMsgsText;
        [SerializeField] private string defaultMsgsTextID;
        [SerializeField] private Text msgsTextField;

        [SerializeField] private RectTransform unlockRect;
        [SerializeField] private Text unlockTextCount;
        [SerializeField] private Text slotUnlockText;

        [SerializeField] private RectTransform useRect;
        [SerializeField] private Text useTextCount;

        [SerializeField] private RectTransform cooldownRect;
        [SerializeField] private Text cooldownTextCount;

        [SerializeField] private RectTransform durationRect;
        [SerializeField] private Text durationTextCount;

        [Space(20.0f)]
        [SerializeField] private Button equipButton;
        [SerializeField] private Button unlockButton;
        [SerializeField] private Button removeButton;
        [SerializeField] private Button cancelButton;

        /// <summary>
        /// Handles of the running hide and re-parent coroutines, kept so that a new Popup can stop
        /// them before it reuses the popup.
        /// </summary>
        private IEnumerator transitionCo;
        private IEnumerator parentCo;

        [System.Serializable]
        private class UpgradeTypeData {
            public Sprite image;

            public PlayerUpgradeType type = PlayerUpgradeType.NA;
            public string text = string.Empty;

            public string textLocalID = string.Empty;
        }

        /// <summary>
        /// Returns the first entry whose type matches, or null. typeImages therefore needs an entry
        /// for each upgrade type that can be shown.
        /// </summary>
        private UpgradeTypeData meta(PlayerUpgradeType type) {
            foreach(UpgradeTypeData data in typeImages) {
                if(type == data.type) {
                    return data;
                }
            }
            return null;
        }

        private UpgradeTypeData defaultMeta {
            get {
                foreach(UpgradeTypeData data in typeImages) {
                    if(data.type == PlayerUpgradeType.NA) {
                        return data;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The popup starts hidden. The Animator lookup happens here, so Popup must not run before
        /// Start.
        /// </summary>
        void Start() {
            _api = Singleton<DollhouseAPI>.Instance;
            animator = GetComponent<Animator>();

            gameObject.SetActive(false);
        }

        public void Setup(LoadoutMenuController.Messenger messenger) {
            this.messenger = messenger;
        }

        public void Popup(LoadoutUpgradeItem item) {
            // A quick reopen cancels the pending hide. A cancelled re-parent is done at once, so
            // the previous item goes back to its own container and does not stay under
            // focusParent.
            if(transitionCo != null) {
                StopCoroutine(transitionCo);
            }

            if(parentCo != null) {
                StopCoroutine(parentCo);
                parentCo = null;
                if(itemRect != null) {
                    itemRect.SetParent(originParent);
                }
            }

            messenger.audioSource.PlayOneShot(messenger.popupClip);
            
            messenger.DisableFocus();

            gameObject.SetActive(true);
            this.item = item;

            messenger.state = LoadoutMenuController.Messenger.MenuState.InPopup;

            animator.SetBool("Covered", true);
            blurAnimator.SetBool("Covered", true);

            itemRect = item.GetComponent<RectTransform>();
            RectTransform popupRect = GetComponent<RectTransform>();

            Vector2 itemPosition = Helpers.SwitchToRectTransform(itemRect, popupRect);
            Vector2 popupPosition = itemPosition;

            // Items past the middle of the screen width get the popup on their left, with the
            // right arrow. For example, at a width of 1920 an item at x 1200 exceeds 960, so the
            // popup moves left by its own width plus 10. Otherwise it sits right of the item,
            // offset by the item's width plus 10.
            if(itemPosition.x > Screen.currentResolution.width / 2.0f) {
                leftAngle.gameObject.SetActive(false);
                rightAngle.gameObject.SetActive(true);

                popupPosition.x -= popupRect.sizeDelta.x + 10.0f;
            } else {
                leftAngle.gameObject.SetActive(true);
                rightAngle.gameObject.SetActive(false);

                popupPosition.x += itemRect.sizeDelta.x + 10.0f;
            }

            // Items in the lower part of the parent rect (y below −height/2.2, e.g. −500 for a
            // height of 1100) have the popup raised by the popup height minus the item height.
            if(-itemPosition.y > transform.parent.GetComponent<RectTransform>().rect.height/2.2f) {
                popupPosition.y += popupRect.sizeDelta.y - itemRect.sizeDelta.y;
            }

            popupRect.anchoredPosition = popupPosition;

            // The arrow keeps its own x. Its y points at roughly the item's middle: −itemHeight/2
            // + 15 normally, or −popupHeight + itemHeight/2 + 15 when the popup was raised.
            Vector2 angleOffset = Vector2.zero;
            
            if(-itemPosition.y > transform.parent.GetComponent<RectTransform>().rect.height/2.2f) {
                popupPosition.y += popupRect.sizeDelta.y - itemRect.sizeDelta.y;
                angleOffset.y = -popupRect.sizeDelta.y + itemRect.sizeDelta.y/2.0f + 15.0f;
            } else {
                angleOffset.y = -itemRect.sizeDelta.y/2.0f + 15.0f;
            }

            if(leftAngle.gameObject.activeSelf) {
                angleOffset.x = leftAngle.anchoredPosition.x;
                leftAngle.anchoredPosition = angleOffset;
            } else {
                angleOffset.x = rightAngle.anchoredPosition.x;
                rightAngle.anchoredPosition = angleOffset;
            }

            // The item is moved under focusParent while the popup is open. Its button is disabled
            // so it cannot be clicked again until Popdown turns it back on.
            originParent = itemRect.parent.GetComponent<RectTransform>();
            itemRect.SetParent(focusParent);
            itemRect.GetComponent<Button>().interactable = false;

            // Items with data describe a real upgrade. Every text field first tries a localized
            // lookup and falls back to the upgrade's own text when that lookup returns null or
            // empty.
            if(item.data != null) {
                if(slotUnlockText != null) {
                    slotUnlockText.transform.parent.gameObject.SetActive(false);
                }
                
                UpgradeTypeData data = meta(item.data.type);
                typeImageDisplay.sprite = data.image;

                typeTextDisaply.text = _api.local.GetStringValue(data.textLocalID, string.Empty);
                if(typeTextDisaply.text == null || typeTextDisaply.text == string.Empty) {
                    typeTextDisaply.text = data.text;
                }

                descTextField.text = _api.local.GetStringValue(item.data.localNameID, string.Empty).ToUpper();
                if(descTextField.text == null || descTextField.text == string.Empty) {
                    descTextField.text = item.data.descHeader.ToUpper();
                }

                msgsTextField.text = _api.local.GetStringValueFormat(item.data.localDescID, item.data.descriptInsert);
                if(msgsTextField.text == null || msgsTextField.text == string.Empty) {
                    msgsTextField.text = item.data.descContent;
                }

                // Each cost row shows only when it applies: unlock while the item is locked, use
                // cost above 0, cooldown above 0.
                unlockRect.gameObject.SetActive(item.locked);
                unlockTextCount.text = item.data.unlockCost.ToString();

                useRect.gameObject.SetActive(item.data.useCost > 0);
                useTextCount.text = item.data.useCost.ToString();

                cooldownRect.gameObject.SetActive(item.data.cooldown > 0.0f);
                cooldownTextCount.text = item.data.cooldown.ToString();

                bool durationVisiable = false;

                // A duration appears only for ability upgrades whose ability has a positive
                // effectDuration. The format "00" pads it, so 5 shows as "05".
                if(item.data.type == PlayerUpgradeType.AbilitiesUpgrade) {
                    Ability ability = _api.abilities.GetAbility(item.data.id, item.data.chID, false);

                    if(ability != null && ability.effectDuration > 0.0f) {
                        durationVisiable = true;
                        durationTextCount.text = ability.effectDuration.ToString("00"); 
                    }
                }

                durationRect.gameObject.SetActive(durationVisiable);
            } else {
                UpgradeTypeData data = defaultMeta;
                typeImageDisplay.sprite = data.image;

                typeTextDisaply.text = _api.local.GetStringValue(data.textLocalID, string.Empty);
                if(typeTextDisaply.text == null || typeTextDisaply.text == string.Empty) {
                    typeTextDisaply.text = data.text;
                }

                descTextField.text = _api.local.GetStringValue(defaultDescTextID, string.Empty);
                if(descTextField.text == null || descTextField.text == string.Empty) {
                    descTextField.text = defaultDescText;
                }

                msgsTextField.text = _api.local.GetStringValue(defaultMsgsTextID, string.Empty);
                if(msgsTextField.text == null || msgsTextField.text == string.Empty) {
                    msgsTextField.text = defaultMsgsText;
                }

                if(slotUnlockText != null) {
                    slotUnlockText.transform.parent.gameObject.SetActive(true);
                    string unlockedat = _api.local.GetStringValue("unlockedatlevel", string.Empty);
                    slotUnlockText.text = string.Format(unlockedat, _api.statsManager.nextEquipSlotUnlockLevel);
                }

                unlockRect.gameObject.SetActive(false);
                useRect.gameObject.SetActive(false);
                cooldownRect.gameObject.SetActive(false);
                durationRect.gameObject.SetActive(false);
            }

            LoadoutMenuPanel panel = messenger.ParentPanel(item);
            // Items inside a panel of type NA get no Equip button. Character upgrades and ability
            // id 1 get no Remove button either. Other items get Remove, enabled only when unlocked
            // and not unique.
            if(panel.type == PlayerUpgradeType.NA) {
                if(item.data != null) {
                    if(item.data.type == PlayerUpgradeType.CharactersUpgrade || (item.data.type == PlayerUpgradeType.AbilitiesUpgrade && item.data.id == 1)) {
                        equipButton.gameObject.SetActive(false);
                        removeButton.gameObject.SetActive(false);
                    } else {
                        equipButton.gameObject.SetActive(false);
                        removeButton.gameObject.SetActive(true);
                        removeButton.interactable = (!item.locked) && (!item.data.isUnique);
                    }
                } else {
                    equipButton.gameObject.SetActive(false);
                    removeButton.gameObject.SetActive(false);
                }
            } else {
                if(item.locked) {
                    equipButton.gameObject.SetActive(false);
                    removeButton.gameObject.SetActive(false);
                } else {
                    equipButton.gameObject.SetActive(true);
                    removeButton.gameObject.SetActive(false);

                    equipButton.interactable = messenger.CanEquip();
                }
            }

            // The first active, interactable button in the order equip, unlock, remove becomes
            // selected, with cancel as the default. This gives keyboard and controller input a
            // starting point.
            GameObject selectedObject = cancelButton.gameObject;
            if(equipButton.gameObject.activeSelf && equipButton.interactable) {
                selectedObject = equipButton.gameObject;
            } else if(unlockButton.gameObject.activeSelf && unlockButton.interactable) {
                selectedObject = unlockButton.gameObject;
            } else if(removeButton.gameObject.activeSelf && removeButton.interactable) {
                selectedObject = removeButton.gameObject;
            }
            EventSystem.current.SetSelectedGameObject(selectedObject);
        }

        public void Unequip() {
            messenger.audioSource.PlayOneShot(messenger.unequipClip);

            messenger.Remove(item);
            // Popdown(false) skips the delayed re-parent, leaving the item's placement to
            // messenger.Remove.
            Popdown(false);
        }

        public void Unlock() {
            messenger.audioSource.PlayOneShot(messenger.unlockClip);

            // The item goes back to its old parent before messenger.Unlock runs, and no delayed
            // re-parent follows.
            itemRect.SetParent(originParent);
            messenger.Unlock(item);
            Popdown(false);
        }

        public void Equip() {
            messenger.audioSource.PlayOneShot(messenger.equipClip);

            messenger.Equip(item);
            Popdown(false);
        }

        /// <summary>
        /// No-argument overload, presumably for UI events. It restores the item's parent after a
        /// delay.
        /// </summary>
        public void Popdown() {
            Popdown(true);
        }

        public void Popdown(bool setParent) {
            messenger.state = LoadoutMenuController.Messenger.MenuState.InMain;

            animator.SetBool("Covered", false);
            blurAnimator.SetBool("Covered", false);

            // If no item has been shown since the popup was created, it is simply hidden, without
            // sound or coroutines.
            if(itemRect == null) {
                gameObject.SetActive(false);
                return;
            }

            messenger.audioSource.PlayOneShot(messenger.popdownClip);

            if(setParent) {
                // The re-parent after 0.25 s falls before the hide at 0.3 s, so the item is back
                // in its container before the popup disappears.
                parentCo = WaitToSetParent();
                StartCoroutine(parentCo);
            }

            itemRect.GetComponent<Button>().interactable = true;
            messenger.ResetFocus();

            transitionCo = WaitToDisalbe();
            StartCoroutine(transitionCo);
        }

        private IEnumerator WaitToSetParent() {
            yield return new WaitForSeconds(0.25f);
            // Cleared before the re-parent, so a Popup arriving later does not restore the parent
            // a second time.
            parentCo = null;

            if(itemRect == null) {
                yield break;
            }

            itemRect.SetParent(originParent);
        }

        private IEnumerator WaitToDisalbe() {
            // The delay lets the "Covered" false animation play before the object is deactivated.
            yield return new WaitForSeconds(0.3f);

            gameObject.SetActive(false);
            transitionCo = null;
        }
    }
}

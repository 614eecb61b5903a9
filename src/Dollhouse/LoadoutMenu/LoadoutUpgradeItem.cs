/*
 * Represents one upgrade card in the loadout menu, driven by pointer and drag events. Setup fills
 * it from PlayerUpgradeData, or marks it as an empty slot when the data is null, and subscribes it
 * to the messenger's cost checks. A drag moves the card under messenger.focusParent and keeps it
 * under the cursor. On release it either goes into messenger.focusSlot, glides back to where it
 * was, or is removed. Update animates the glide set by MoveTo, and ResetPosition ends any glide at
 * once before a click, select or new drag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dollhouse.LoadoutMenu {
    public class LoadoutUpgradeItem : MonoBehaviour, 
        IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler {
            
        private DollhouseAPI _api;
        private PlayerUpgradeData _data;

        [SerializeField] private Animator lockAnimator;
        [SerializeField] private Text unlockField;

        [SerializeField] private Sprite goldFrame;
        [SerializeField] private Sprite silverFrame;
        [SerializeField] private Sprite plusFrame;

        [SerializeField] private Text nameField;
        [SerializeField] private Image iconField;

        private bool _locked = false;

        /// <summary>
        /// The distance from the pointer to the card at drag start, reapplied while dragging so the
        /// card does not jump to the cursor.
        /// </summary>
        private Vector2 mouseOffset = Vector2.zero;
        private Vector2 targetVector = Vector2.zero;

        private LoadoutMenuController.Messenger messenger;

        private Vector2 iconSize;

        /// <summary>
        /// The parent and position from before a drag, used to send the card back when the drop
        /// fails. They are cleared when a glide finishes.
        /// </summary>
        private RectTransform originalContainer;
        private Vector2 originalPosition;

        private bool startMoving = false;

        public PlayerUpgradeData data { get { return _data; } }
        
        public bool locked { 
            get {
                return _locked; 
            }

            set {
                _locked = value;
                lockAnimator.SetBool("Locked", value);
            }
        }

        // Use this for initialization
        void Start() {
            _api = Singleton<DollhouseAPI>.Instance;
            iconSize = iconField.GetComponent<RectTransform>().sizeDelta;
        }

        // Update is called once per frame
        void Update() {
            if(startMoving) {
                RectTransform rect = GetComponent<RectTransform>();
                // Moves 10·deltaTime of the remaining distance each frame, about a sixth at 60
                // fps. Within 0.1 units it snaps to the target, which ends the glide.
                rect.anchoredPosition = Vector2.Lerp(rect.anchoredPosition, targetVector, Time.deltaTime * 10.0f);

                if(Vector2.Distance(rect.anchoredPosition, targetVector) < 0.1f) {
                    rect.anchoredPosition = targetVector;
                }
             
                if(targetVector == rect.anchoredPosition) { 
                    startMoving = false;
                    originalContainer = null;
                    originalPosition = Vector2.zero;
                }
            }
        }

        public void Setup(PlayerUpgradeData data, LoadoutMenuController.Messenger messenger) {
            this.messenger = messenger;
            this._data = data;

            if(_api == null) {
                _api = Singleton<DollhouseAPI>.Instance;
            }

            // Null data means the card stands for an empty, locked slot. It shows only the next
            // slot unlock level and is not subscribed to cost checks.
            if(data == null) {
                unlockField.text = _api.statsManager.nextEquipSlotUnlockLevel.ToString();
                return;
            }

            // Builds a sprite covering the whole icon texture with a centred pivot.
            iconField.sprite = Sprite.Create(
                data.icon, 
                new Rect(
                    0, 0, 
                    data.icon.width, data.icon.height),
                new Vector2(0.5f, 0.5f));

            nameField.text = _api.local.GetStringValue(data.localNameID, string.Empty);
            if(nameField.text == null || nameField.text == string.Empty) {
                nameField.text = data.name;
            }

            unlockField.text = data.unlockCost.ToString();
            // Paired with the unsubscribe in OnDestroy. Removing a handler that was never added,
            // as for empty cards, has no effect.
            this.messenger.CostCheckAllCall += CostCheck;
        }

        public void OnDestroy() {
            if(messenger != null) {
                messenger.CostCheckAllCall -= CostCheck;
            }
        }

        public void Hide() {

        }

        /// <summary>
        /// Ends any running glide by snapping to its target and clearing the saved origin.
        /// Physics.SyncTransforms pushes the new transform into physics at once.
        /// </summary>
        private void ResetPosition() {
            if(startMoving) {
                RectTransform rect = GetComponent<RectTransform>();
                rect.anchoredPosition = targetVector;

                originalContainer = null;
                originalPosition = Vector2.zero;
                startMoving = false;

                Physics.SyncTransforms();
            }
        }

        public void OnSelect(BaseEventData eventData) {
            ResetPosition();
            messenger.ShowPopup(this);
        }

        public void OnClick() {
            ResetPosition();
            messenger.audioSource.PlayOneShot(messenger.clickClip);
            messenger.ShowPopup(this);
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // Dragging over cards is ignored outside the main menu state. Otherwise the card
            // becomes messenger.focusItem and the EventSystem selection.
            if(eventData.dragging && messenger.state != LoadoutMenuController.Messenger.MenuState.InMain) {
                return;
            }

            messenger.focusItem = this;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData) {
        }

        public void MoveTo(Vector2 position) {
            // A new target first finishes the current glide, so two glides never overlap.
            if(startMoving) {
                ResetPosition();
            }

            startMoving = true;
            targetVector = position;
        }

        public void OnBeginDrag(PointerEventData eventData) {
            // Locked cards, character upgrades and ability id 1 cannot be dragged. They play the
            // invalid sound and shake the icon, and OnDrag and OnEndDrag check the same rule.
            if(_locked || data.type == PlayerUpgradeType.CharactersUpgrade || (data.type == PlayerUpgradeType.AbilitiesUpgrade && data.id == 1)) {
                messenger.audioSource.PlayOneShot(messenger.invalidClip);
                iTween.ShakePosition(iconField.gameObject, iTween.Hash("x", 0.1f, "time", 0.5f));
                return;
            }

            messenger.audioSource.PlayOneShot(messenger.clickClip);

            // The icon grows by 1.2 during the drag, e.g. 100×100 becomes 120×120. OnEndDrag
            // restores the size saved in Start.
            iconField.GetComponent<RectTransform>().sizeDelta = iconSize * 1.2f;

            if(messenger.t_debug.enabled) {
                if(messenger.t_debug.showDragMessages) {
                    Debug.Log("Start dragging " + transform.name);
                }
            }

            ResetPosition();

            RectTransform rect = GetComponent<RectTransform>();
            Vector2 focusParentPositions = Vector2.zero;

            // The origin is saved before moving the card under focusParent, because the offset and
            // the drop fallback are both measured in that parent's space.
            originalContainer = transform.parent.GetComponent<RectTransform>();
            originalPosition = rect.anchoredPosition;
            transform.SetParent(messenger.focusParent);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(messenger.focusParent, eventData.position, eventData.pressEventCamera, out focusParentPositions);
            mouseOffset = rect.anchoredPosition - focusParentPositions;
        }

        public void OnDrag(PointerEventData eventData) {
            if(_locked || data.type == PlayerUpgradeType.CharactersUpgrade || (data.type == PlayerUpgradeType.AbilitiesUpgrade && data.id == 1)) {
                return;
            }

            RectTransform rect = GetComponent<RectTransform>();
            Vector2 focusParentPositions = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(messenger.focusParent, eventData.position, eventData.pressEventCamera, out focusParentPositions);

            Vector2 position = focusParentPositions + mouseOffset;
            rect.anchoredPosition = position;
        }

        public void OnEndDrag(PointerEventData eventData) {
            if(_locked || data.type == PlayerUpgradeType.CharactersUpgrade || (data.type == PlayerUpgradeType.AbilitiesUpgrade && data.id == 1)) {
                return;
            }

            iconField.GetComponent<RectTransform>().sizeDelta = iconSize;

            if(messenger.t_debug.enabled) {
                if(messenger.t_debug.showDragMessages) {
                    Debug.Log("Stopped dragging " + transform.name);
                }
            }

            // A drop on an allowed, non-disabled slot inserts the card. If it fails, a card from a
            // typed panel glides back to its origin, and a card from the NA panel is removed.
            if(messenger.CanInsertTo(this, messenger.focusSlot) && !messenger.focusSlot.disabled) {
                messenger.audioSource.PlayOneShot(messenger.equipClip);
                messenger.InsertTo(this, messenger.focusSlot);
            } else if(messenger.ParentPanel(this).type != PlayerUpgradeType.NA) {
                transform.SetParent(originalContainer);
                MoveTo(originalPosition);
            } else {
                messenger.audioSource.PlayOneShot(messenger.unequipClip);
                messenger.Remove(this);
            }
        }

        public void CostCheck() {
            messenger.CostCheck(this);
        }
    }
}

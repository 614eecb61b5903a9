/*
 * Acts as a drop target for dragged loadout items and tracks its locked, droppable and disabled
 * looks through Animator bools. While a drag passes over an empty or matching unlocked slot, it
 * records itself as messenger.focusSlot. LoadoutUpgradeItem reads that value when the drag ends,
 * and leaving the slot clears it again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dollhouse.LoadoutMenu {
    public class LoadoutMenuSlot: MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        [SerializeField] private Sprite unlockableIcon;
        [SerializeField] private Image circleImageRenderer;

        private Animator _animator;
        private LoadoutUpgradeItem _item;

        private bool _locked = false;
        private bool _droppable;

        private LoadoutMenuController.Messenger messenger;

        /// <summary>
        /// A slot counts as filled whenever it holds an item reference.
        /// </summary>
        public bool filled { get { return _item != null; } }

        public LoadoutUpgradeItem item { 
            get {
                return _item;
            }

            set {
                _item = value;
            }
        }

        public bool locked {
            get {
                return _locked;
            } set {
                _locked = value;

                // The setter may run before Start, so the Animator is fetched lazily here.
                if(_animator == null) {
                    _animator = GetComponent<Animator>();
                }

                _animator.SetBool("Locked", value);
            }
        }

        public bool droppable {
            get {

                return _droppable;
            }

            set {
                _droppable = value;

                if(_animator == null) {
                    _animator = GetComponent<Animator>();
                }

                _animator.SetBool("Droppable", value);
            }
        }

        /// <summary>
        /// Reads the Animator's "Disabled" bool directly, so it needs _animator to be set already
        /// by Start, locked, droppable or Disable.
        /// </summary>
        public bool disabled {
            get {
                return _animator.GetBool("Disabled");
            }
        }

        private void Start() {
            _animator = GetComponent<Animator>();
        }

        public void Setup(LoadoutMenuController.Messenger messenger) {
            this.messenger = messenger;
        }

        public void Disable(bool replaceIcon) {
            if(_animator == null) {
                _animator = GetComponent<Animator>();
            }

            // Only an empty slot becomes disabled. Calling this on a filled slot clears the flag.
            _animator.SetBool("Disabled", _item == null);

            if(replaceIcon) {
                circleImageRenderer.sprite = unlockableIcon;
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            if(messenger == null) {
                return;
            }

            if(eventData.dragging) {
                // During a drag, only an empty slot or the slot holding the dragged focus item can
                // become the drop target, and only while unlocked.
                if(_item == null || _item == messenger.focusItem) {
                    if(!_locked) {
                        _animator.SetBool("Hover", true);

                        if(messenger.t_debug.enabled) {
                            if(messenger.t_debug.showDragMessages) {
                                Debug.Log("Dragging over " + transform.name + " Zone");
                            }
                        }

                        messenger.focusSlot = this;
                    }
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData) {
            if(messenger == null) {
                return;
            }

            _animator.SetBool("Hover", false);

            if(messenger.t_debug.enabled) {
                if(messenger.t_debug.showDragMessages) {
                    Debug.Log("Dragging out of " + transform.name + " Zone");
                }
            }

            // Cleared only if this slot is the current target, so exiting an old slot after
            // entering a new one does not wipe the new target.
            if(messenger.focusSlot == this) {
                messenger.focusSlot = null;
            }
        }
    }
}

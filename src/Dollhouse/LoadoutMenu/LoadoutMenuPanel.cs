/*
 * Manages a set of loadout slots and the upgrade items placed in them. Setup turns the panel's
 * child placeholders into slots on first use and fills them from the given data. The insert,
 * remove and shuffle methods then move items between slots as carry-over chains: an item placed
 * into a slot takes that slot's occupant along to the next one. Each moved item gets a new target
 * through MoveTo while all items stay under itemsParent. For NA panels, a locked placeholder item
 * marks the next slot to unlock; Unlock walks it forward one slot at a time while
 * curUnlockBtnIndex tracks its slot.
 */
using System.Collections;
using System.Collections.Generic;
using Dollhouse;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dollhouse.LoadoutMenu
{
    public class LoadoutMenuPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDropHandler
    {

		[SerializeField] private GameObject slotPrefab;
		[SerializeField] private GameObject itemPrefab;
        [SerializeField] private GameObject lockPrefab;
        public RectTransform itemsParent;
        [SerializeField] private RectTransform focusParent;
        [SerializeField] private PlayerUpgradeType _type;

        public PlayerUpgradeType type
        {
            get
            {
                return _type;
            }
        }

        private List<LoadoutMenuSlot> _slots = new List<LoadoutMenuSlot>();
		/// <summary>
		/// Copies the list only, not the slots, so setting item through an element of the copy
		/// still changes the real slot.
		/// </summary>
		public List<LoadoutMenuSlot> slots
		{
			get
			{
				return new List<LoadoutMenuSlot> (_slots);
			}
		}

        /// <summary>
        /// Items of filled slots, in slot order.
        /// </summary>
        public List<LoadoutUpgradeItem> items
        {
            get
            {
                List<LoadoutUpgradeItem> _items = new List<LoadoutUpgradeItem>();
                foreach(LoadoutMenuSlot curSlot in _slots)
                {
                    if(curSlot.filled)
                    {
                        _items.Add(curSlot.item);
                    }
                }
                return _items;
            }
        }

        /// <summary>
        /// Returns curUnlockBtnIndex, the number of unlocked slots as Setup caps it to the slot
        /// count and as Unlock advances it.
        /// </summary>
        public int totalUnlockedSlots
        {
            get
            {
                return curUnlockBtnIndex;
            }
        }

        private LoadoutMenuController.Messenger messenger;

        //Index of the unlockd button that display how to unlock
        //that points to the current unlocked locks
        private int curUnlockBtnIndex = 0;

        public void Setup(List<PlayerUpgradeData> dataList, int unlockedItemCount, int unlockedSlotCount, LoadoutMenuController.Messenger messenger)
        {
            this.messenger = messenger;

			// Slots are built on the first call only, so later calls reuse them.
			if (_slots.Count == 0)
			{
				for (int i = 0; i < this.transform.childCount; i++)
				{
					Transform spawnLocation = this.transform.GetChild(i);
					// Each slot is created without a parent, and its placeholder is destroyed only
					// after 0.1 s, so childCount stays the same while this loop runs.
					GameObject instance = GameObject.Instantiate(slotPrefab, spawnLocation.position, spawnLocation.rotation);
					LoadoutMenuSlot instanceSlot = instance.GetComponent<LoadoutMenuSlot>();
					instance.name = string.Format("slot ({0})", i);
					_slots.Add (instanceSlot);
					GameObject.Destroy(spawnLocation.gameObject, 0.1f);
				}
				for (int i = 0; i < _slots.Count; i++)
				{
					LoadoutMenuSlot curSlot = _slots[i];
					curSlot.transform.SetParent (this.transform);
					curSlot.transform.localScale = Vector3.one;
				}
			}

			if (dataList.Count > _slots.Count)
			{
				Debug.LogError (string.Format ("{0} panel tried to accommadate more items than slots.", this.type.ToString () ));
			}

			// With 5 slots and unlockedSlotCount 7, this is 5, meaning every slot is unlocked.
			this.curUnlockBtnIndex = Mathf.Min(unlockedSlotCount, _slots.Count);

			for (int i = 0; i < slots.Count; i++)
			{
                _slots[i].Setup(messenger);

                // Typed panels pass the unlocked state to Disable, while NA panels mark slots at
                // or past unlockedSlotCount as locked.
                if(type != PlayerUpgradeType.NA)
                {
                    _slots[i].Disable(i < unlockedSlotCount);
                }
                else
                {
                    _slots[i].locked = (i >= unlockedSlotCount);
                }
                    
				if (i < dataList.Count)
				{

                    Transform spawnLocation = _slots[i].transform;
					GameObject itemObject = GameObject.Instantiate (itemPrefab, spawnLocation.position, spawnLocation.rotation);
                    LoadoutUpgradeItem instanceItem = itemObject.GetComponent<LoadoutUpgradeItem>();

                    _slots [i].item = instanceItem;
                    // Items at or past unlockedItemCount start locked: 3 data entries with
                    // unlockedItemCount 1 lock items 1 and 2.
                    _slots [i].item.locked = (i >= unlockedItemCount);
                    itemObject.transform.SetParent (this.itemsParent);
					itemObject.transform.localScale = Vector3.one;
					instanceItem.Setup (dataList [i], messenger);
				}
                else if(type == PlayerUpgradeType.NA && i == unlockedSlotCount && unlockedSlotCount < _slots.Count)
                {
                    // For NA panels, the lock button goes into the slot at unlockedSlotCount when
                    // no data item fills it. For example, 5 slots, 2 entries and unlockedSlotCount
                    // 3 put it in slot 3, with curUnlockBtnIndex pointing there and no doodle
                    // data.
                    Transform spawnLocation = _slots[i].transform;
                    GameObject lockObject = GameObject.Instantiate (lockPrefab, spawnLocation.position, spawnLocation.rotation);
                    LoadoutUpgradeItem instanceLock = lockObject.GetComponent<LoadoutUpgradeItem>();
                    _slots [i].item = instanceLock;
                    _slots [i].item.locked = true;

                    this.curUnlockBtnIndex = i;
                    lockObject.transform.SetParent(this.itemsParent);
                    lockObject.transform.localScale = Vector3.one;
                    instanceLock.Setup(null, messenger);
                }
                else
                {
                    _slots[i].item = null;
                }
			}
        }

        /// <summary>
        /// Destroys every placed item's object; the slots stay for the next Setup.
        /// </summary>
        public void CleanUp()
        {
            foreach (LoadoutMenuSlot curSlot in _slots)
            {
                if (curSlot.filled)
                {
                    GameObject.Destroy(curSlot.item.gameObject);
                }
            }
        }

		private void Update()
		{
			
		}


		public void OnPointerEnter(PointerEventData eventData)
		{
            if (this.messenger == null) return;

            // During a drag, the first panel entered becomes messenger.targetPanel; a target
            // already set is left in place.
            if (eventData.dragging)
			{
				if (this.messenger.targetPanel == null)
				{
					this.messenger.targetPanel = this;
				}
			}
		}

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.messenger == null) return;

            // An exit during a drag only logs, and only when debug drag messages are enabled.
            if (eventData.dragging)
            {
                if(this.messenger.focusItem != null && this.messenger.t_debug.enabled && this.messenger.t_debug.showDragMessages)
                {
                    Debug.Log(string.Format("Exit {0} Zone", transform.name));
                }
            }
        }

		public void OnDrop(PointerEventData eventData)
		{
		}

		/// <summary>
		/// Compares slot contents by reference, so passing null matches any empty slot.
		/// </summary>
		public bool Contains(LoadoutUpgradeItem item)
		{
			foreach (LoadoutMenuSlot curSlot in _slots)
			{
				if (curSlot.item == item)
				{
					return true;
				}
			}
           
            return false;
		}

		public bool Contains(LoadoutMenuSlot slot)
		{
			return _slots.Contains (slot);
		}

        public void Unlock()
        {
            StartCoroutine(UnlockSlotAnimation());
        }

        /// <summary>
        /// Expects curUnlockBtnIndex to be a slot whose item is the lock button. With 5 slots and
        /// index 2, slot 2 and its item unlock, the lock button glides to slot 3 and is stored
        /// there as a locked item, and the index becomes 3. From index 4 the index reaches 5, so
        /// the button is hidden and sent 3000 units up instead.
        /// </summary>
        private IEnumerator UnlockSlotAnimation()
        {
            //Get the last lock
            LoadoutMenuSlot unlockableSlot = _slots[curUnlockBtnIndex];
            unlockableSlot.item.locked = false;
            unlockableSlot.locked = false;

            //Wait a little bit before continuing
            yield return new WaitForSeconds(0.25f);
            
            LoadoutUpgradeItem lockedItem = unlockableSlot.item;
            unlockableSlot.item = null;
            
            curUnlockBtnIndex++;

            if (curUnlockBtnIndex < _slots.Count)
            {
                Vector2 _targetPosition = Helpers.SwitchToRectTransform(_slots[curUnlockBtnIndex].GetComponent<RectTransform>(), this.itemsParent);
                lockedItem.MoveTo(_targetPosition);

                yield return new WaitForSeconds(0.15f);

                _slots[curUnlockBtnIndex].item = lockedItem;
                _slots[curUnlockBtnIndex].item.locked = true;
            }
            else
            {
                lockedItem.Hide();
                yield return new WaitForSeconds(0.15f);

                lockedItem.MoveTo(Vector2.up * 3000f);
            }
        }

        public void Unlock(LoadoutUpgradeItem item)
        {
            StartCoroutine(UnlockItemAnimation(item));
        }

        /// <summary>
        /// Moves the unlocked item in front of every locked item. Scanning from the first slot, if
        /// a locked item turns up before the item itself, the item is taken out without shuffling
        /// and reinserted with InsertToFirstLocked; reaching the item first leaves it in place.
        /// </summary>
        private IEnumerator UnlockItemAnimation(LoadoutUpgradeItem item)
        {
            item.locked = false;
            yield return new WaitForSeconds(0.25f);
            for (int i = 0; i < _slots.Count; i++)
            {
                if (_slots[i].item == item) break;
                else if (_slots[i].item != null && _slots[i].item != item && _slots[i].item.locked)
                {
                    Remove(item, false);
                    InsertToFirstLocked(item);
                    break;
                }
            }

            // Cleared only after any reordering has been done.
            this.messenger.isUnlocking = false;
        }

		/// <summary>
		/// Places item in slot and pushes the old occupant along the following unlocked slots, each
		/// displaced item taking the next one's place until an empty slot ends the chain. Slots
		/// before the target and locked slots are left alone, and item itself is not moved with
		/// MoveTo. For example, A, B, C with X into slot 1 gives A, X, B and returns C.
		/// </summary>
		public LoadoutUpgradeItem InsertTo(LoadoutUpgradeItem item, LoadoutMenuSlot slot)
		{
			int index = 0;
			//Cycle until we reach the desired slot
			LoadoutUpgradeItem carryOver = null;
            for (; index < _slots.Count; index++)
			{
                //Once we reach the slot, set carry over and assign item to the slot
                if (_slots[index] == slot)
				{
					carryOver = _slots[index].item;
					_slots[index].item = item;
				}
                //If slots still remain, assign the carry over as before and set to next
                else if (carryOver != null && !_slots[index].locked)
				{
					LoadoutUpgradeItem newCarryOver = _slots[index].item;

					//Set the item to the transform of this slot
					//So we can just lerp the to-be-swapped-out item and not have to mess with SetParent
					Vector2 goTo = Helpers.SwitchToRectTransform (_slots[index].GetComponent<RectTransform>(), itemsParent);
					carryOver.MoveTo (goTo);
					slots[index].item = carryOver;

					//Assign the new carry over for the next loop
					carryOver = newCarryOver;
				}
			}
            // Returns the item pushed past the last slot, or null when the chain ended in an empty
            // slot or the slot is not in this panel.
            return carryOver;
		}

        /// <summary>
        /// Puts the item in the first empty slot; when every slot is full, nothing changes.
        /// </summary>
        public void InsertToEnd(LoadoutUpgradeItem item)
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                if (!_slots[i].filled)
                {
                    _slots[i].item = item;
                    Vector2 goTo = Helpers.SwitchToRectTransform(_slots[i].GetComponent<RectTransform>(), itemsParent);
                    item.MoveTo(goTo);
                    break;
                }
            }
        }

        /// <summary>
        /// Puts item in front of the first locked item and pushes later locked items back one slot.
        /// With U, L1, L2 and an empty slot, an unlocked X passes U, takes L1's slot, L1 takes L2's
        /// and L2 fills the empty slot, giving U, X, L1, L2. If no empty slot follows, the last
        /// locked item carried is left out of every slot.
        /// </summary>
        public void InsertToFirstLocked(LoadoutUpgradeItem item)
        {
            int index = 0;
            for (LoadoutUpgradeItem carryOver = item; index < _slots.Count && carryOver != null; index++)
            {
                //Check and see if a locked item exist
                if (_slots[index].filled && _slots[index].item.locked && carryOver != null)
                {
                    LoadoutUpgradeItem newCarryOver = _slots[index].item;

                    //Set the item to the transform of this slot
                    //So we can just lerp the to-be-swapped-out item and not have to mess with SetParent
                    Vector2 goTo = Helpers.SwitchToRectTransform(_slots[index].GetComponent<RectTransform>(), itemsParent);
                    carryOver.MoveTo(goTo);
                    slots[index].item = carryOver;

                    //Assign the new carry over for the next loop
                    carryOver = newCarryOver;
                }
                //Jsut look for an empty slot
                else if (carryOver != null)
                {
                    if (carryOver.locked || !_slots[index].filled)
                    {
                        //Set the item to the transform of this slot
                        //So we can just lerp the to-be-swapped-out item and not have to mess with SetParent
                        Vector2 goTo = Helpers.SwitchToRectTransform(_slots[index].GetComponent<RectTransform>(), itemsParent);
                        carryOver.MoveTo(goTo);
                        _slots[index].item = carryOver;

                        //Assign the new carry over for the next loop
                        carryOver = null;

                    }
                }
            }
        }

		public void Remove(LoadoutUpgradeItem item)
		{
            Remove(item, true);
		}

        /// <summary>
        /// Empties the slot holding item, or does nothing if no slot holds it; the loop stops after
        /// the match.
        /// </summary>
        public void Remove(LoadoutUpgradeItem item, bool shuffleForward)
        {
         
            int index = 0;
            bool exitLoop = true;
            for (; index < _slots.Count && exitLoop; index++)
            {
                if (_slots[index].item == item)
                {
                    _slots[index].item = null;
                    exitLoop = false;

                    // Closes the gap only when shuffleForward is set, the panel is not NA, and the
                    // next slot holds an item and is unlocked.
                    if (index + 1 < _slots.Count && _slots[index + 1].filled && !_slots[index + 1].locked && this.type != PlayerUpgradeType.NA && shuffleForward)
                    {
                        ShuffleForwardTo(_slots[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills slot by moving the items after it one step toward it, starting from the last
        /// filled slot. With A, empty, C, D and slot 1, D is lifted out, C's slot takes D and slot
        /// 1 takes C, giving A, C, D, empty.
        /// </summary>
        public void ShuffleForwardTo(LoadoutMenuSlot slot)
        {
            int index = _slots.Count - 1;
            LoadoutUpgradeItem carryOver = null;
            bool exitLoop = true;
            for (; index >= 0 && exitLoop; index--)
            {

                if (_slots[index] == slot) exitLoop = false;

                if (carryOver != null)
                {
                    LoadoutUpgradeItem newCarryOver = _slots[index].item;

                    //Set the item to the transform of this slot
                    //So we can just lerp the to-be-swapped-out item and not have to mess with SetParent
                    Vector2 goTo = Helpers.SwitchToRectTransform(_slots[index].GetComponent<RectTransform>(), itemsParent);
                    carryOver.MoveTo(goTo);
                    _slots[index].item = carryOver;

                    //Assign the new carry over for the next loop
                    carryOver = newCarryOver;
                }
                else if (carryOver == null && _slots[index].filled)
                {
                    carryOver = _slots[index].item;
                    _slots[index].item = null;
                }
            }
        }

        /// <summary>
        /// Looks for the last empty slot before slot and, if one exists, moves slot's item and
        /// every item between them one step toward the front. With empty, B, C, D and slot 3, the
        /// result is B, C, D, empty. slot must belong to this panel.
        /// </summary>
        public void ShuffleForwardFrom(LoadoutMenuSlot slot)
        {
            int index = 0;
            int missingIndex = -1;
            for (; index < _slots.Count; index++)
            {
                if (_slots[index] == slot) break;

                if (!_slots[index].filled)
                {
                    missingIndex = index;
                }
            }

            if (missingIndex >= 0)
            {
                bool exitLoop = true;
                LoadoutUpgradeItem carryOver = null;
                for (; index >= 0 && exitLoop; index--)
                {
                    if (index == missingIndex) exitLoop = false;

                    if (carryOver != null)
                    {
                        LoadoutUpgradeItem newCarryOver = _slots[index].item;

                        //Set the item to the transform of this slot
                        //So we can just lerp the to-be-swapped-out item and not have to mess with SetParent
                        Vector2 goTo = Helpers.SwitchToRectTransform(_slots[index].GetComponent<RectTransform>(), itemsParent);
                        carryOver.MoveTo(goTo);
                        _slots[index].item = carryOver;

                        //Assign the new carry over for the next loop
                        carryOver = newCarryOver;
                    }
                    else if (_slots[index] == slot)
                    {
                        carryOver = _slots[index].item;
                        _slots[index].item = null;
                    }
                }
            }
        }
    }
}

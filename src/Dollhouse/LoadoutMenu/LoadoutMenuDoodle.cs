/*
 * Runs the doodle picker popup. Start spawns one picker item per player doodle, parks them
 * off-screen in a pool keyed by doodle and then hides the picker. Each Popup borrows pool items
 * into newly built header and row objects for the Standard, Levels and Achievements sections. The
 * loadout button that opened the picker is lifted onto focusRect as targetReplacement, and picking
 * an item copies its doodle onto that button and closes the picker. PopDown undoes Popup by
 * restoring the button, parking the pool again and destroying the section objects, so the two
 * alternate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dollhouse.LoadoutMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dollhouse.LoadoutMenu
{
    public class LoadoutMenuDoodle : MonoBehaviour
    {
        private LoadoutMenuController.Messenger messenger;

        private DollhouseAPI _api;
        [SerializeField] private Animator blurAnimator;
        private Animator animator;

        [SerializeField] private RectTransform reusableContainer;
        [SerializeField] private GameObject rowItemPrefab;
        [SerializeField] private GameObject rowTitlePrefab;
        [SerializeField] private GameObject doodleItemPrefab;
        [SerializeField] private RectTransform scrollContainer, focusRect;
        [SerializeField] private Text nameText, descText;
        [SerializeField] private RectTransform doodleContainer;
        [SerializeField] private ScrollRect doodleScrollRect;

        private RectTransform originalParent;
        private LoadoutMenuDoodleButton targetReplacement;
        private List<Doodle> unlockedDoodles;
        private List<Doodle> equippedDoodles;
        private GameObject first;
        /// <summary>
        /// Running _Replace coroutine, or null when no close is pending.
        /// </summary>
        private IEnumerator replaceIenu;

        /// <summary>
        /// Each doodle in playerDoodles owns one pooled picker item for the component's lifetime; a
        /// doodle listed twice would make Add throw.
        /// </summary>
        private Dictionary<Doodle, GameObject> spawnedGameObjects = new Dictionary<Doodle, GameObject>(); 

        /// <summary>
        /// Spawns the pool over several frames. counter is tested before it increments, so the loop
        /// yields after item 0 and then after items 6, 12 and so on: one item in the first frame,
        /// then six per frame. SetupSection looks up every listed doodle here, so Popup needs this
        /// to have finished.
        /// </summary>
        private IEnumerator Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            animator = this.GetComponent<Animator>();
            yield return new WaitForEndOfFrame();

            List<Doodle> allList = _api.upgradeData.playerDoodles;

            int counter = 0;
            foreach (Doodle curDoodle in allList)
            {
                GameObject doodleInstance = GameObject.Instantiate(doodleItemPrefab);
                doodleInstance.transform.localPosition = Vector3.one * 90000f;
                doodleInstance.transform.SetParent(reusableContainer);
                doodleInstance.transform.localScale = Vector3.one;

                spawnedGameObjects.Add(curDoodle, doodleInstance);

                if ((counter % 6) == 0)
                {
                    yield return new WaitForEndOfFrame();
                }

                counter++;
            }

            this.gameObject.SetActive(false);
        }

        public void Setup(LoadoutMenuController.Messenger messenger)
        {
            this.messenger = messenger;
        }

        public void Popup(LoadoutMenuDoodleButton item)
        {
            // If an earlier pick is still waiting to close, its coroutine is stopped so its
            // delayed SetActive(false) cannot hide the picker being opened now.
            if (this.replaceIenu != null)
            {
                StopCoroutine(this.replaceIenu);
            }

            this.messenger.audioSource.PlayOneShot(this.messenger.popupClip);
            this.messenger.DisableFocus();

            this.gameObject.SetActive(true);

            //Set state
            this.messenger.state = LoadoutMenuController.Messenger.MenuState.InDoodle;

            //Set animation
            animator.SetBool("Covered", true);
            blurAnimator.SetBool("Covered", true);
            targetReplacement = item;

            //Push item to front
            originalParent = item.transform.parent.GetComponent<RectTransform>();
            item.transform.SetParent(focusRect);
            item.GetComponent<Button>().interactable = false;

            //Position the view from where the doodle is focused at
            RectTransform _srcItem = item.GetComponent<RectTransform>();
            RectTransform _targetMenu = this.GetComponent<RectTransform>();
            // Puts the picker beside the button. Once the button's position is expressed in the
            // menu's space, x moves past the button's width plus a 10-unit gap, and y rises by the
            // menu's height less 74.
            Vector2 _targetLocation = Helpers.SwitchToRectTransform(_srcItem, _targetMenu);
            _targetLocation.x += _srcItem.sizeDelta.x + 10f;
            _targetLocation.y += _targetMenu.sizeDelta.y - 74f;
            _targetMenu.anchoredPosition = _targetLocation;

            List<Doodle> fullList = _api.upgradeData.playerDoodles;
            List<int> unlockedIndexes = _api.upgradeData.CollectedDoodles();
            List<int> equippedIndexes = _api.progressData.equippedDoodles;

            // A doodle counts as unlocked or equipped when its index in playerDoodles is in the
            // matching index list; IndexOf finds the first match, so a doodle listed twice is
            // judged by its first position.
            unlockedDoodles = fullList.FindAll((d) => unlockedIndexes.Contains(fullList.IndexOf(d)));
            equippedDoodles = fullList.FindAll((d) => equippedIndexes.Contains(fullList.IndexOf(d)));

            List<Doodle> listDefault = fullList.FindAll((d) => d.type == Doodle.DoodleType.Standard);
            SetupSection(listDefault, Doodle.DoodleType.Standard);

            List<Doodle> listSkill = fullList.FindAll((d) => d.type == Doodle.DoodleType.Levels);
            SetupSection(listSkill, Doodle.DoodleType.Levels);

            List<Doodle> listAchievements = fullList.FindAll((d) => d.type == Doodle.DoodleType.Achievements);
            listAchievements = listAchievements.FindAll((d) => d.achievement != AchievementType.NONE);
            SetupSection(listAchievements, Doodle.DoodleType.Achievements);

            StartCoroutine(DelayedSelect());
        }

        private IEnumerator DelayedSelect()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            EventSystem curEvent = EventSystem.current;
            if (first)
            {
                first.GetComponent<Selectable>().Select();
            }
        }

        /// <summary>
        /// Orders a section as unlocked-but-not-equipped doodles first, then locked ones, each
        /// group keeping playerDoodles order. Unlocked equipped doodles are dropped from both
        /// groups, and Union removes repeats. For example, A unlocked, B unlocked and equipped, and
        /// C locked gives A, C.
        /// </summary>
        private void SetupSection(List<Doodle> list, Doodle.DoodleType type)
        {
            List<Doodle> listUnlocked = unlockedDoodles.FindAll((d) => d.type == type);
            list.RemoveAll((d) => listUnlocked.Contains(d));
            listUnlocked.RemoveAll((d) => equippedDoodles.Contains(d));
            list = listUnlocked.Union(list).ToList();

            RectTransform currentRow = null;
            for (int i = 0; i < list.Count; i++)
            {
                if (i == 0)
                {
                    GameObject titleObject = GameObject.Instantiate(rowTitlePrefab);
                    titleObject.transform.SetParent(scrollContainer);
                    titleObject.transform.localScale = Vector3.one;
                    titleObject.transform.localPosition = Vector3.zero;
                    Transform title = titleObject.transform.GetChild(0);
                    // The header's first child holds one variant per section type at child 0, 1
                    // and 2 for Standard, Levels and Achievements; the two that do not match are
                    // hidden.
                    switch (type)
                    {
                        case Doodle.DoodleType.Standard:
                            title.GetChild(1).gameObject.SetActive(false);
                            title.GetChild(2).gameObject.SetActive(false);
                            break;
                        case Doodle.DoodleType.Levels:
                            title.GetChild(0).gameObject.SetActive(false);
                            title.GetChild(2).gameObject.SetActive(false);
                            break;
                        case Doodle.DoodleType.Achievements:
                            title.GetChild(1).gameObject.SetActive(false);
                            title.GetChild(0).gameObject.SetActive(false);
                            break;
                        default:
                            break;
                    }
                        
                }

                // A new row starts every six items, and item i fills holder i % 6 of the current
                // row, so item 8 lands in holder 2 of the second row; the row prefab needs at
                // least six children.
                if (i % 6 == 0)
                {
                    GameObject rowObject = GameObject.Instantiate(rowItemPrefab);
                    rowObject.transform.SetParent(scrollContainer);
                    rowObject.transform.localScale = Vector3.one;
                    rowObject.transform.localPosition = Vector3.zero;
                    currentRow = rowObject.GetComponent<RectTransform>();
                }

                Doodle curDoodle = list[i];

                Transform itemHolder = currentRow.GetChild(i % 6);
                GameObject curGameObject = spawnedGameObjects[curDoodle];
                curGameObject.transform.SetParent(itemHolder);
                curGameObject.transform.localPosition = Vector3.zero;

                LoadoutMenuDoodleButton itemController = curGameObject.GetComponent<LoadoutMenuDoodleButton>();
                itemController.Setup(curDoodle, !unlockedDoodles.Contains(curDoodle), this.messenger);

                if (i == 0 && type == Doodle.DoodleType.Standard)
                {
                    first = curGameObject;
                }

            }
        }

        public void SetCurDoodle(Doodle doodle)
        {
            nameText.text = _api.local.GetStringValue(doodle.localNameID, string.Empty);
            if (nameText.text == null || nameText.text == string.Empty)
            {
                nameText.text = doodle.name;
            }

            descText.text = _api.local.GetStringValue(doodle.localDescID, string.Empty);
            if (descText.text == null || descText.text == string.Empty)
            {
                descText.text = doodle.description;
            }

            // Scrolls only as far as needed to show the selected row, treating doodleContainer's y
            // as the distance scrolled from the top.
            float viewHeight = doodleScrollRect.GetComponent<RectTransform>().sizeDelta.y;
            float curPos = doodleContainer.anchoredPosition.y;
            
            //Find selected x and y position
            float selectedPos = Mathf.Abs(spawnedGameObjects[doodle].transform.parent.parent.localPosition.y);
            float cellHeight = spawnedGameObjects[doodle].transform.parent.parent.GetComponent<RectTransform>().sizeDelta.y;

            float bottom = (viewHeight + curPos);
            float curItemBottom = (selectedPos + cellHeight);
            Vector2 newPos = doodleContainer.anchoredPosition;
            if(curPos > selectedPos)
            {
                // Row above the view: with selectedPos 400, cellHeight 100 and curPos 500, the
                // offset becomes 250, leaving one and a half rows of space above the row.
                newPos.y = (selectedPos - (1.5f * cellHeight));
            }
            else if(bottom < curItemBottom)
            {
                // Row below the view: with viewHeight 600, curPos 0, selectedPos 700 and
                // cellHeight 100, bottom is 600 and the row ends at 800, so the offset grows by
                // 200.
                newPos.y += (curItemBottom - bottom);
            }
            doodleContainer.anchoredPosition = newPos;
        }

        public void Replace(LoadoutMenuDoodleButton doodle)
        {
            replaceIenu = _Replace(doodle);
            StartCoroutine(replaceIenu);
        }

        private IEnumerator _Replace(LoadoutMenuDoodleButton doodle)
        {
            //Replace doodle
            this.targetReplacement.Setup(doodle.data);

            //Animation
            this.messenger.UpdateEquipped();
            // Setup(Doodle) above only swaps the target's data, icon and name, leaving its lock
            // state and messenger as they were.
            PopDown();

            //Wait for animation to complete, then hide
            yield return new WaitForSeconds(0.250f);
            this.gameObject.SetActive(false);
            replaceIenu = null;
        }

        /// <summary>
        /// Relies on the targetReplacement and originalParent that Popup stored, so it must not run
        /// before the first Popup.
        /// </summary>
        public void PopDown()
        {
            this.messenger.audioSource.PlayOneShot(this.messenger.popdownClip);

            this.targetReplacement.GetComponent<Button>().interactable = true;
            this.targetReplacement.transform.SetParent(this.originalParent);
            this.messenger.ResetFocus();

            //Set animation
            animator.SetBool("Covered", false);
            blurAnimator.SetBool("Covered", false);

            //return all doodles to object pool
            foreach(GameObject curObject in spawnedGameObjects.Values)
            {
                // Pool items leave the rows before the rows are destroyed; otherwise they would go
                // with them as children and the pool would lose them.
                curObject.transform.localPosition = Vector3.one * 90000f;
                curObject.transform.SetParent(reusableContainer);
            }

            //Destroy all system displays (headers and rows)
            for (int i = 0; i < scrollContainer.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so childCount stays fixed during
                // this loop and GetChild(i) reaches every header and row.
                GameObject.Destroy(scrollContainer.GetChild(i).gameObject);
            }

            this.messenger.state = LoadoutMenuController.Messenger.MenuState.InMain;
        }
    }
}

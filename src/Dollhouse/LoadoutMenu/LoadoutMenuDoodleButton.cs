/*
 * Drives one doodle button in one of two roles, chosen by whether nameText is assigned. With a
 * name label it is a loadout button that asks the messenger to open the picker; without one it is
 * a picker item that reports hovers and clicks to its parent LoadoutMenuDoodle.
 */
using Dollhouse;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dollhouse.LoadoutMenu
{
    public class LoadoutMenuDoodleButton : MonoBehaviour, ISelectHandler, IPointerEnterHandler
    {
        private LoadoutMenuController.Messenger messenger;
        private LoadoutMenuDoodle parentDoodleController;

		[SerializeField] private Animator lockAnimator;
        [SerializeField] private Text nameText;
		[SerializeField] private Image doodleIcon;

		public Doodle data;
        
        private bool isLocked;

		private bool startMoving = false;
		private Vector2 targetVector = Vector2.zero;
		
        void Start()
		{
            // Only picker items, which lack a name label, look up the picker above them.
            if(nameText == null)
			{
				parentDoodleController = GetComponentInParent <LoadoutMenuDoodle>();
			}
		}

		private void Update()
		{
			if(startMoving)
			{
				RectTransform curRect = GetComponent<RectTransform>();
				// Eases toward targetVector by Time.deltaTime * 20 of the remaining gap each
				// frame, about a third at 60 frames per second, then snaps within 0.1 and stops.
				curRect.anchoredPosition = Vector2.Lerp(curRect.anchoredPosition, targetVector, Time.deltaTime * 20f);
				if(Vector2.Distance(curRect.anchoredPosition, targetVector) < 0.1f)
				{
					curRect.anchoredPosition = targetVector;
				}

				if(targetVector == curRect.anchoredPosition)
				{
					startMoving = false;
				}
			}
		}

		public void Setup(Doodle data, bool isLocked, LoadoutMenuController.Messenger messenger)
        {
            // Lock state and messenger are set only here; Setup(Doodle) leaves them as they were.
            this.isLocked = isLocked;
            this.messenger = messenger;

            Setup(data);
            lockAnimator.SetBool("Locked", isLocked);
        }

		public void Setup(Doodle data)
		{
			this.data = data;

			doodleIcon.sprite = data.menuTex;

            DollhouseAPI _api = Singleton<DollhouseAPI>.Instance;
            if(nameText != null && _api != null)
            {
                nameText.text = _api.local.GetStringValue(data.localNameID, string.Empty);
                if(nameText.text == string.Empty)
                {
                    nameText.text = data.name;
                }
            }

		}

		public void OnClick()
		{
            // A locked button only plays the invalid sound and shakes. Otherwise a loadout button
            // opens the picker and a picker item equips its doodle.
            if(isLocked)
            {
                messenger.audioSource.PlayOneShot(messenger.invalidClip);
                iTween.ShakePosition(doodleIcon.gameObject, iTween.Hash("x", .1f, "time", 0.5f));
            }
            else if (nameText != null)
            {
                messenger.audioSource.PlayOneShot(messenger.clickClip);
                this.messenger.ShowDoodle(this);
            }
            else
            {
                messenger.audioSource.PlayOneShot(messenger.equipClip);
                parentDoodleController.Replace(this);
            }
		}

        public void OnSelect(BaseEventData eventData)
        {
            if (nameText == null)
            {
                parentDoodleController.SetCurDoodle(data);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Selecting the button also raises OnSelect when it was not already selected, so both
            // hover and keyboard navigation reach SetCurDoodle.
            EventSystem.current.SetSelectedGameObject(this.gameObject);

            if (nameText == null)
            {
                parentDoodleController.SetCurDoodle(data);
            }
        }

		public void MoveTo(Vector2 position)
		{
			startMoving = true;
			targetVector = position;
		}
    }
}

using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dollhouse
{
    /// <summary>
    /// One slot of the profiler's drawing board. It knows its place on the board (position) and
    /// the clue placed in it (targetClue, -1 for none), and hands its button's click (with its
    /// position) and the pointer, drop and select events it receives to the callbacks the
    /// profiler sets on it.
    /// </summary>
    public class ProfilerButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDropHandler, ISelectHandler
    {
        public Button targetButton;
        public Text targetText;
        public CanvasGroup backText;
        public Image icon;

        public int position;
        public int targetClue = -1;

        public Action<int> onClick;
        public Action<BaseEventData> onDrop;
        public Action<BaseEventData> onEnter;
        public Action<BaseEventData> onExit;
        public Action<BaseEventData> onSelect;

        private void Start()
        {
            if (targetButton != null)
            {
                targetButton.onClick.AddListener(() =>
                {
                    if (onClick != null) onClick(position);
                });
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (onEnter != null) onEnter(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (onExit != null) onExit(eventData);
        }

        public void OnDrop(PointerEventData eventData)
        {
            if (onDrop != null) onDrop(eventData);
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (onSelect != null) onSelect(eventData);
        }
    }
}

/*
 * Drives one on-screen threat icon: Setup picks its sprite from the indicator type and stores its
 * target and color. Show and Hide then switch the Image color at once, while a coroutine fades the
 * separate curCol value toward the same color. Lock blocks Show and Hide until Unlock, so a locked
 * icon keeps its current state. Only one fade runs at a time, because each Show or Hide stops the
 * previous fade before starting its own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Dollhouse
{
	public class ThreatsIndicatorController : MonoBehaviour
    {
        [SerializeField]
        Sprite monsterSprite = null;
        [SerializeField]
        Sprite mannequinSprite = null;
        [SerializeField]
        Sprite recordingSprite = null;
        [SerializeField]
        Sprite doodleSprite = null;
        [SerializeField]
        Sprite kingAbilitySprite = null;
        [SerializeField]
        Sprite ivyAbilitySprite = null;
        [SerializeField]
        Sprite dahliaAbilitySprite = null;
        [SerializeField]
        Image targetIcon = null;

        InterestIndicatorType _type;
        RectTransform _rectTransform;
        Transform _followTarget;
        /// <summary>
        /// Faded color exposed through curCol; it lags behind targetIcon.color, which Show and Hide
        /// set immediately, by up to half a second.
        /// </summary>
        Color _curCol;

        public Image iconRenderer { get { return targetIcon; } }
        public InterestIndicatorType type { get { return _type; } }
        public RectTransform rectTransform { get { return _rectTransform; } }
        public Color curCol { get { return _curCol; } }
        public bool isShown { get { return _isShown; } }

        /// <summary>
        /// Records the last Show or Hide that got past the lock, not whether the fade has finished.
        /// </summary>
        public bool _isShown = false;

        bool locked = false;
        Color iconColor;
        /// <summary>
        /// Handle of the running fade so the next Show or Hide can stop it; LerpAnimation clears it
        /// when it finishes.
        /// </summary>
        IEnumerator lerpIenu;

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        public void Setup(InterestIndicatorType type, Transform target, Color targetColor, Sprite replaceSprite = null)
        {
            _followTarget = target;
            iconColor = targetColor;

            // Returns before _type is assigned, so without an icon the type property keeps its
            // previous value.
            if (targetIcon == null)
                return;

            _type = type;

            switch (type)
            {
                case InterestIndicatorType.Monster:
                    targetIcon.sprite = monsterSprite;
                    break;
                case InterestIndicatorType.Mannequin:
                    targetIcon.sprite = mannequinSprite;
                    break;
                case InterestIndicatorType.Recording:
                case InterestIndicatorType.StephenRec:
                    targetIcon.sprite = recordingSprite;
                    break;
                case InterestIndicatorType.Doodle:
                    targetIcon.sprite = doodleSprite;
                    break;
                case InterestIndicatorType.KingRewind:
                    targetIcon.sprite = kingAbilitySprite;
                    break;
                case InterestIndicatorType.IvyDrawn:
                    targetIcon.sprite = ivyAbilitySprite;
                    break;
                case InterestIndicatorType.DahliaDeceive:
                    targetIcon.sprite = dahliaAbilitySprite;
                    break;
            }

            // A supplied sprite overrides the type's default, including for types with no case
            // above.
            if (replaceSprite != null)
                targetIcon.sprite = replaceSprite;
        }

        public void Show()
        {
            if (locked)
                return;

            if (targetIcon != null)
                targetIcon.color = iconColor;

            // Coroutines cannot start on an inactive or disabled behaviour, so the color jumps
            // straight to the target.
            if (!isActiveAndEnabled)
            {
                _curCol = iconColor;
            }
            else
            {
                if (lerpIenu != null)
                    StopCoroutine(lerpIenu);

                // The fade starts from whatever curCol holds now, so reversing mid-fade continues
                // from the partial color.
                lerpIenu = LerpAnimation(iconColor, 0.5f);
                StartCoroutine(lerpIenu);
            }

            _isShown = true;
        }

        public void Hide()
        {
            if (locked)
                return;

            if (targetIcon != null)
                targetIcon.color = Color.clear;

            if (!isActiveAndEnabled)
            {
                _curCol = Color.clear;
            }
            else
            {
                if (lerpIenu != null)
                    StopCoroutine(lerpIenu);

                lerpIenu = LerpAnimation(Color.clear, 0.5f);
                StartCoroutine(lerpIenu);
            }

            _isShown = false;
        }

        public void Lock()
        {
            locked = true;
        }

        public void Unlock()
        {
            locked = false;
        }


        IEnumerator LerpAnimation(Color targetColor, float animDuration = 0.5f)
        {
            // Already at the target: ends at once without clearing lerpIenu.
            if (_curCol == targetColor)
                yield break;
            
            float startTime = Time.time;
            Color startColor = _curCol;

            while (Time.time - startTime < animDuration)
            {
                // For example, 0.25 s into a 0.5 s fade gives 0.5, halfway between start and
                // target.
                float curProgress = (Time.time - startTime) / animDuration;
                _curCol = Color.Lerp(startColor, targetColor, curProgress);

                yield return new WaitForEndOfFrame();
            }

            // The loop can exit with progress just below 1, so the exact target is set here.
            _curCol = targetColor;
            lerpIenu = null;
            yield break;
        }

    }
}

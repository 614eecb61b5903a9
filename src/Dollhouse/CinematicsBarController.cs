/*
 * Shows and hides a skip prompt, with an optional mute-commentary hint, by fading a CanvasGroup's
 * alpha in a coroutine. ShowSkipText stamps the time and fills in the mute text, Update hides the
 * prompt once five seconds pass without another call, and UpdateProgress drives the fill of the
 * progress image. Show and hide share one coroutine handle, so each new fade stops the one in
 * flight and starts from the current alpha.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace Dollhouse
{
    public class CinematicsBarController : MonoBehaviour
    {
        /// <summary>
        /// Reports isShown, which turns true when a fade-in starts and false when a fade-out
        /// starts, not when either finishes.
        /// </summary>
        public bool isSkipShown
        {
            get
            {
                return isShown;
            }
        }
        /// <summary>
        /// Fetched once in Awake; ShowSkipText uses it for the action lookup and the inline
        /// controller text, so the prompt should not be shown before Awake runs.
        /// </summary>
        DollhouseAPI _api;

        [SerializeField]
		CanvasGroup skipTextGroup;
		[SerializeField]
		Image skipProgressImage;
		[SerializeField]
		TextMeshProUGUI muteText;

        bool isShown;
        /// <summary>
        /// Time.time of the latest ShowSkipText call, compared against in Update for the
        /// five-second auto-hide.
        /// </summary>
        float lastShown;

        void Awake()
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }

        void Update()
        {
            // Each ShowSkipText call moves lastShown forward, so repeated calls keep the prompt
            // up; shown at t=10 and again at t=13, it hides just after t=18.
            if(Time.time - lastShown > 5 && isShown)
            {
                HideSkipText();
            }
        }

        public void ShowSkipText(float duration = 0.25f, MuteState muteState = MuteState.Hidden)
        {
            // Stamped before the early return below, so calls made while already shown still
            // extend the auto-hide timer.
            lastShown = Time.time;
            
            // Set mute text up depending on the mute state
            switch (muteState)
            {
                case MuteState.Hidden:
                    if(muteText)
                    {
                        muteText.enabled = false;
                    }
                    break;
                default:
                    if (muteText)
                    {
                        muteText.enabled = true;

                        string localizationKey = string.Empty;
                        // Mute and unmute both use the interact binding; only the localization key
                        // differs.
                        string actionString = "interact";
                        switch (muteState)
                        {
                            case MuteState.Mute:
                                localizationKey = "mutecommentary";
                                break;
                            case MuteState.UnMute:
                                localizationKey = "unmutecommentary";
                                break;
                        }

                        // Get the action to be used to mute the commentary
                        var action = _api.GetPlayerActionFromString(actionString);
                        // Without the action or the UI helper, the raw key is shown instead of the
                        // formatted text.
                        if (action != null && _api.UI != null)
                        {
                            muteText.text = _api.UI.GetControllerInline(localizationKey, action);
                        }
                        else
                        {
                            muteText.text = localizationKey;
                        }
                    }
                    break;
            }

            // Mute text is refreshed on every call, but a fade only starts on the change from
            // hidden to shown.
            if (isShown == true)
            {
                return;
            }

            isShown = true;

            // Reset progress
            UpdateProgress(0f);

            // Stopping the running fade keeps two coroutines from writing the alpha in the same
            // frame.
            if (animIenu != null)
            {
                StopCoroutine(animIenu);
            }
            animIenu = AnimateGroupVisibility(1f, duration);
            StartCoroutine(animIenu);
        }

        public void HideSkipText(float duration = 0.25f)
        {
            // Cleared at once, so Update stops calling this and the next ShowSkipText starts a
            // fresh fade-in.
            isShown = false;

            if (animIenu != null)
            {
                StopCoroutine(animIenu);
            }
            animIenu = AnimateGroupVisibility(0f, duration);
            StartCoroutine(animIenu);
        }

		public void UpdateProgress(float progress)
		{
			if (skipProgressImage)
			{
				skipProgressImage.fillAmount = progress;
			}
		}

        IEnumerator animIenu;
        IEnumerator AnimateGroupVisibility(float target = 0f, float duration = 0.25f)
        { 
            // Starting from the current alpha lets an interrupted fade carry on smoothly; a
            // fade-out stopped at 0.6 fades back in from 0.6.
            float startVal = skipTextGroup.alpha;

            // Start the timer
            float startTime = Time.time;

            // Animate over the time described
            while (Time.time - startTime <= duration)
            {
                // Calculate the progress
                var progress = (Time.time - startTime) / duration;

                // Interpolate the alpha between the two
                skipTextGroup.alpha = Mathfx.Hermite(startVal, target, progress);

                // Steps once per frame, so the loop can end up to a frame past the duration; the
                // assignment after it sets the exact target.
                yield return new WaitForEndOfFrame();
            }

            // Make sure it ends with the target alpha
            skipTextGroup.alpha = target;

            // The mute text is turned off only after a fade-out completes, so it fades along with
            // the group.
            if (muteText && target == 0f)
            {
                muteText.enabled = false;
            }

            // Clearing the handle lets the next show or hide skip StopCoroutine.
            animIenu = null;
            yield break;
        }
    }
}

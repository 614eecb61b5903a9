/*
 * Runs a scrolling credits screen: it fades a canvas group in, slides the credits rect upward over
 * `duration`, starts a music clip after two seconds, then fades out and restores the main menu
 * music. `ShowCreditsSequence` is the coroutine that drives all of it. `DoCreditsSequence` starts
 * it directly, and `ShowCreditsMenu` wraps it and also closes the credits menu afterward. While a
 * sequence runs, `Update` watches the Cancel action and sets the shared `_hasSkipped` flag once it
 * is held long enough, which ends the scroll loop early. `StopCreditSequence` aborts at once and
 * resets the same state the coroutine resets at its end. `Start` must run first, since it caches
 * the API, canvas and starting anchor the other methods read.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dollhouse {
	public class CreditController : MonoBehaviour {

		[SerializeField]
		CanvasGroup creditsContainer;
		[SerializeField]
		RectTransform creditsTransform;


		[SerializeField]
		AudioSource creditsBGM;
		[SerializeField]
		string bgmPath;

		[SerializeField, Range(5, 300)]
		float duration = 20f;

		[SerializeField, Range(1, 5)]
		float holdSkipDuration = 2f;


		DollhouseAPI _api;
		Canvas rootCanvas;
		AudioListener _listener;
		Vector2 startAnchor;

		/// <summary>
		/// Recomputed in `ShowCreditsSequence` from the root and credits heights before it is read.
		/// </summary>
		float animHeight = 900f;
		float timeToHold;
		bool _hasSkipped;

		bool _isRunning;
		public bool isRunning {
			get { return _isRunning; }
		}

		private void Start() {
			_api = Singleton<DollhouseAPI>.Instance;

			rootCanvas = GetComponent<Canvas>();
			rootCanvas.enabled = false;

			startAnchor = creditsTransform.anchoredPosition;

			_listener = GetComponent<AudioListener>();
			if (_listener != null) {
				_listener.enabled = false;
			}
		}

		private void Update() {
			if (isRunning) {
				if (!_hasSkipped) {
					if (_api != null && _api.playerActions != null) {

						// Any key re-shows the skip prompt with the mute option hidden.
						if (!_api.localPlayer.paused && !_hasSkipped && Input.anyKey) {
							_api.UI.bars.ShowSkipText(0.25f,MuteState.Hidden);
						}

						if (!_api.localPlayer.paused && _api.playerActions.Cancel.IsPressed) {
							timeToHold += Time.deltaTime;
							// Example: with `holdSkipDuration` 2, holding Cancel for 1s shows a
							// half-filled bar, and passing 2s sets the skip flag that breaks the
							// scroll loop.
							if (timeToHold > holdSkipDuration) {
								_hasSkipped = true;
								// `float.MinValue` keeps the timer far below the threshold; the
								// next sequence resets it to 0.
								timeToHold = float.MinValue;
								_api.UI.bars.UpdateProgress(0f);
							} else {
								_api.UI.bars.UpdateProgress(timeToHold / holdSkipDuration);
							}
						} else if (timeToHold > 0) {
							timeToHold = 0;
							_api.UI.bars.UpdateProgress(0f);
						}
					}
				}
			}
		}

		public void DoCreditsSequence() {
			StartCoroutine(ShowCreditsSequence());
		}

		public void StopCreditSequence() {
			// This halts `ShowCreditsSequence` and any fade mid-way, so every piece of state that
			// coroutine would restore at its end is reset here by hand.
			StopAllCoroutines();

			_api.UI.bars.HideSkipText(0.25f);
			
			creditsContainer.alpha = 0f;
			creditsTransform.anchoredPosition = startAnchor;
			
			_isRunning = false;
			rootCanvas.enabled = false;

			CreditsMusic(false);
			_api.UI.mainMenu.MainMenuBGM(true);
			_api.UI.mainMenu.CloseCreditsMenu(false);

			if (creditsBGM != null) {
				// Unloading frees the clip's memory, and the null clip makes `CreditsMusic` load
				// it again from `bgmPath` on the next run.
				Resources.UnloadAsset(creditsBGM.clip);
				creditsBGM.clip = null;
			}
		}

		public void ShowCreditsMenu() {
			StartCoroutine(_ShowCreditsMenu());
		}

		IEnumerator _ShowCreditsMenu() {
			yield return ShowCreditsSequence(true);
			_api.UI.mainMenu.CloseCreditsMenu(true);
		}

		public IEnumerator ShowCreditsSequence(bool isMenuSequence = false) {
			// A call while a sequence is already running returns at once instead of starting a
			// second scroll.
			if (_isRunning) {
				yield break;
			}
						
			_api.UI.mainMenu.MainMenuBGM(false);

			rootCanvas.enabled = true;
			_isRunning = true;
			timeToHold = 0;
			_hasSkipped = false;

			yield return AnimateGroupVisibility(1, 1.25f);

			if (isMenuSequence) {
				yield return new WaitForSeconds(1f);
			}

			_api.UI.bars.ShowSkipText(0.25f, MuteState.Hidden);

			RectTransform rectRoot = GetComponent<RectTransform>();
			// The target y is the root height plus the credits height; for example, a 1080 root
			// and 3000 of credits give a target anchored y of 4080.
			animHeight = rectRoot.sizeDelta.y;
			animHeight += creditsTransform.sizeDelta.y;

			Vector2 targetAnchor = new Vector2(startAnchor.x, animHeight);

			bool playedClip = false;
			float startTime = Time.time;
			while (Time.time - startTime <= duration && !_hasSkipped) {
				// Progress runs from 0 to 1 over `duration`; with 20s, at 5s the credits are a
				// quarter of the way to the target.
				float progress = (Time.time - startTime) / duration;
				creditsTransform.anchoredPosition = Vector2.Lerp(startAnchor, targetAnchor, progress);
				// The music starts once, after two seconds of scrolling.
				if (!playedClip && Time.time - startTime > 2f) {
					playedClip = true;
					CreditsMusic(true);
				}
				yield return new WaitForEndOfFrame();
			}
			
			_api.UI.bars.HideSkipText(0.25f);

			// Menu sequences fade out in 0.25s, others over 1.25s.
			if (isMenuSequence) {
				yield return AnimateGroupVisibility(0, 0.25f);
			} else {
				yield return AnimateGroupVisibility(0, 1.25f);
			}
			
			creditsTransform.anchoredPosition = startAnchor;

			_isRunning = false;
			rootCanvas.enabled = false;

			CreditsMusic(false);
			_api.UI.mainMenu.MainMenuBGM(true);

			if (creditsBGM != null) {
				Resources.UnloadAsset(creditsBGM.clip);
				creditsBGM.clip = null;
			}
		}


		IEnumerator AnimateGroupVisibility(float target = 0f , float duration = 0.25f) {
			float startVal = creditsContainer.alpha;

			float startTime = Time.time;
			while (Time.time - startTime <= duration) {
				float progress = (Time.time - startTime) / duration;
				creditsContainer.alpha = Mathfx.Hermite(startVal, target, progress);
				yield return new WaitForEndOfFrame();
			}

			// The last frame's progress can stop short of 1, so the exact target alpha is set
			// after the loop.
			creditsContainer.alpha = target;
			yield break;
		}


		void CreditsMusic(bool play) {
			if (creditsBGM != null) {
				if (creditsBGM.clip == null) {
					creditsBGM.clip = Resources.Load<AudioClip>(bgmPath);
				}
				if (play) {
					// The AudioListener on this object is switched on and off together with the
					// music.
					_listener.enabled = true;
					creditsBGM.Play();
				} else {
					_listener.enabled = false;
					creditsBGM.Stop();
				}
			}
		}
	}
}

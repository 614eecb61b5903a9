/*
 * Base class for skippable cutscenes: subclasses assign `cutSceneRunner` and optionally `OnSkip`,
 * call `Setup` to begin, and call `Done` when finished. Once started, `Update` shows the skip
 * prompt on any key, fills a progress bar while Cancel is held, and calls `Skip` after
 * `holdSkipDuration`. It also flips subtitle mute when Interact is released. After `Done` or a
 * successful skip, `isDone` is true and `Update` stops handling input.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse {


	public class CutsceneController : MonoBehaviour {

		
		[SerializeField]
		bool _canSkip;
		public bool canSkip {
			get { return _canSkip; }
		}

		[SerializeField]
		bool _canMute;
		public bool canMute {
			get { return _canMute; }
		}

		[SerializeField]
		bool _spawnController;
		public bool spawnController {
			get { return _spawnController; }
		}

		protected bool hasSkipped;
		public bool HasSkipped {
			get { return hasSkipped; }
		}

		bool _isDone;
		public bool isDone {
			get {
				// A skip counts as done, so callers waiting on `isDone` also finish after a skip.
				return _isDone || hasSkipped;
			}
		}

		bool _hasStarted;

		protected IEnumerator cutSceneRunner;
		protected System.Action OnSkip;

		[SerializeField]
		Material skyboxMaterial;
		
		protected DollhouseAPI _api;

		bool isMuted;
		float timeToHold;

		[SerializeField, Range(1, 5)]
		float holdSkipDuration = 2f;

		void Start() {
			_api = Singleton<DollhouseAPI>.Instance;
		}

		public void Update() {
			if (_hasStarted) {
				if (canSkip) {
					if (!isDone) {
						if (_api != null && _api.playerActions != null) {

							if (!hasSkipped) {
								if (!_api.localPlayer.paused && Input.anyKey) {
									if (_api.UI.bars.isSkipShown == false) {
										_api.UI.bars.ShowSkipText(0.25f , canMute ? ( isMuted ? MuteState.Muted : MuteState.CanMute ) : MuteState.Hidden);
									}
								}
							}

							if (!_api.localPlayer.paused && _api.playerActions.Cancel.IsPressed) {
								timeToHold += Time.deltaTime;
								if (timeToHold > holdSkipDuration) {
									bool skipped = Skip();
									if (skipped) {
										// `float.MinValue` keeps the hold from firing again; when
										// `Skip` returns false, the timer stays above the
										// threshold and the skip is retried every frame.
										timeToHold = float.MinValue;
										_api.UI.bars.UpdateProgress(0f);
										_api.UI.bars.HideSkipText(0.25f);
									}
								} else {
									_api.UI.bars.UpdateProgress(timeToHold / holdSkipDuration);
								}
							} else if (timeToHold > 0) {
								timeToHold = 0;
								_api.UI.bars.UpdateProgress(0f);
							}

							// Mute
							if (!_api.localPlayer.paused && _api.playerActions.Interact.WasReleased) {
								isMuted = !isMuted;
								_api.subtitles.ToggleMute(isMuted);
								_api.UI.bars.ShowSkipText(0.25f , canMute ? (isMuted ? MuteState.Muted : MuteState.CanMute) : MuteState.Hidden);
							}
						}
					}
				}
			}
		}

		public virtual void Done() {
			_api.UI.bars.UpdateProgress(0f);
			_api.UI.bars.HideSkipText(0.25f);
			// Subtitles are unmuted so a mute chosen during this cutscene does not carry over.
			_api.subtitles.ToggleMute(false);
			Debug.Log("Done Cutscene");
			_isDone = true;

		}

		public virtual bool Skip() {
			// With no runner assigned there is nothing to skip, so it returns false and changes no
			// state.
			if (cutSceneRunner == null) {
				return false;
			}
			
			_api.UI.bars.UpdateProgress(0f);
			_api.UI.bars.HideSkipText(0.25f);
			_api.subtitles.ToggleMute(false);
			hasSkipped = true;

			if (OnSkip != null) {
				OnSkip();
			}

			return true;
		}
		
		public virtual void Setup() {

			if(skyboxMaterial != null) {
				RenderSettings.skybox = skyboxMaterial;
			}

			if (canSkip) {
				_api.UI.bars.ShowSkipText(0.25f, canMute ? (isMuted ? MuteState.Muted : MuteState.CanMute) : MuteState.Hidden);
			}

			_hasStarted = true;
		}

		
	}


}

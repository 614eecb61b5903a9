/*
 * Rings a phone in a transitional room and, on pickup, plays a list of audio ids. Start picks that
 * list: the settings' phone-call override for an exit room when overriding, or else the pursuer's
 * dressing-room call for non-cutting rooms. It subscribes the matching lifecycle events. RingPhone
 * waits 4 seconds and rings until pickedUp is set by Interact or StopRinging, then fades the
 * ringing out.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Dollhouse.Mapgen;
using Bolt;

namespace Dollhouse.Mapgen {
	public class TransitionalRoomDialogueController : MonoBehaviour {
		AudioSource audioSource;
		DollhouseAPI _api;
		string[] dialogues;
		bool isRinging = false;
		bool pickedUp = false;

		void Start() {
			_api = Singleton<DollhouseAPI>.Instance;
			
			if (_api.mapgen == null) {
				return;
			}
			
			var controller = GetComponentInParent<TransitionalRoomController>();
			var pursuer = _api.levelProgress.pursuerPersona;
			var recordings = _api.charactersData.GetCharacterRecordings(pursuer);
			if (_api.mapgen.Settings.isOverridingPhoneCall && controller.IsExitRoom) {
				_api.LevelExitEvent += OnLevelExited;
				dialogues = _api.mapgen.Settings.phoneCallOverride.ToArray();
			}
			else if (!controller.IsCuttingRoom) {
				_api.LevelLoadEndEvent += OnLevelLoaded;
				_api.LevelEnterEvent += EnteredLevel;
				dialogues = recordings.dressingRoomPhoneCall.ToArray();
			}

			audioSource = GetComponentInChildren<AudioSource>();
			var subRenderers = GetComponentsInChildren<Renderer>();
			// Without dialogues the phone goes on the Default layer. Otherwise it goes on the
			// Interactive layer.
			if (dialogues == null || dialogues.Length == 0) {
				foreach (var r in subRenderers) {
					r.gameObject.layer = LayerMask.NameToLayer("Default");
				}
			}
			else {
				foreach (var r in subRenderers) {
					r.gameObject.layer = LayerMask.NameToLayer("Interactive");
				}
			}
		}

		void OnDestroy() {
			_api.LevelLoadEndEvent -= OnLevelLoaded;
			_api.LevelExitEvent -= OnLevelExited;
			_api.LevelEnterEvent -= EnteredLevel;
		}
		
		public void OnLevelLoaded() {
			RingPhone();
		}

		public void OnLevelExited() {
			if (!_api.gameManager.IsSinglePlayer) {
				return;
			}
			RingPhone();
		}

		public void RingPhone() {
			if (!gameObject.activeInHierarchy || dialogues == null || dialogues.Length == 0) {
				return;
			}
			Debug.Log("Ring Phone");
			StartCoroutine(_RingPhone());
		}
		
		void EnteredLevel() {
			StopRinging();
		}

		IEnumerator _RingPhone() {
			yield return new WaitForSeconds(4f);
			isRinging = true;
			if (audioSource.clip != null) {
				audioSource.Play();
			}
			while (!pickedUp) {
				yield return new WaitForEndOfFrame();
			}
			isRinging = false;

			float timer = 0;
			while (timer <= 1) {
				// The timer runs from 0 to just past 1 second. Subtracting the clamped ease value
				// from 1 makes the volume fall as the value rises.
				float vol = 1 - Mathf.Clamp01(Mathfx.Sinerp(0, 1.1f, timer));
				audioSource.volume = vol;
				timer += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			audioSource.Stop();
		}

		public void Interact(BoltEntity playerEntity) {
			if (!isRinging) {
				return;
			}
			if (pickedUp) {
				return;
			}
			pickedUp = true;
			_api.subtitles.PlayTargetAudio(dialogues);
		}

		/// <summary>
		/// Setting pickedUp ends the ring loop even without an interaction. The dialogue audio is
		/// stopped only if it was already picked up.
		/// </summary>
		public void StopRinging() {
			if (pickedUp) {
				_api.subtitles.StopAllAudio();
			}
			pickedUp = true;
		}
	}
}

/*
 * Runs a transitional room (a cutting, dressing or final-entry room) next to a generated level,
 * reacting to the level lifecycle events raised by the shared DollhouseAPI singleton. Start hooks
 * LevelLoaded, LevelEntered, LevelExited and LevelUnload onto those events and OnDestroy removes
 * them, so set-up, radio lines, the projector clip, doll placement and door state follow the load,
 * enter, exit and unload order. Whether a room counts as entry or exit comes from its
 * RoomModelController room type and the mapgen's starting-chapter flag, and the handlers branch on
 * that split. The spawn properties choose where the player appears from tutorial and cutscene
 * progress.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System;
using System.Linq;
using Bolt;

namespace Dollhouse.Mapgen {
	/// <summary>
	/// Start fetches the required RoomModelController, and the room-type properties read its
	/// roomType, so they need Start to have run first.
	/// </summary>
	[RequireComponent(typeof(RoomModelController))]
	public class TransitionalRoomController : MonoBehaviour {
		/// <summary>
		/// Filled in Start, and also lazily by the spawn and IsExitRoom getters so those work if
		/// read before Start.
		/// </summary>
		private DollhouseAPI _api;

		[Serializable]
		public class TransitionalRoomDebug {
			public bool enabled;
		};

		[SerializeField]
		private TransitionalRoomDebug debug;
		[SerializeField]
		private Transform playerSpawnPoint;
		/// <summary>
		/// The old serialized name keeps values saved under it. This point is used in the tutorial
		/// before cutscenes are done, and when curLevel is 12 during a cutscene.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("tutorialSpawnPoint")]
		private Transform alternateSpawnPoint;
		[SerializeField]
		private AudioSource doorSource;
		[SerializeField]
		private InGameMenuPopupController profiler;
		[SerializeField]
		private InGameMenuPopupController projector;
		[SerializeField]
		private Collider chairCollider;

		/// <summary>
		/// Checks run in order: tutorial with cutscenes not done and an alternate point set, then
		/// curLevel 12 during a cutscene, then the player spawn point. For example, a tutorial room
		/// with DoneCutscenes unset returns the alternate point; a normal room with no player point
		/// returns Vector3.zero.
		/// </summary>
		public Vector3 SpawnPosition {
			get {
				if (_api == null) {
					_api = Singleton<DollhouseAPI>.Instance;
				}

				if (!_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
					if (_api.mapgen.isTutorial && alternateSpawnPoint != null) {
						return alternateSpawnPoint.position;
					}
				}

				if (_api.progressData.curLevel == 12 && _api.gameManager.inCutscene) {
					return alternateSpawnPoint.position;
				}

				if (playerSpawnPoint == null) {
					return Vector3.zero;
				}

				return playerSpawnPoint.position;
			}
		}

		/// <summary>
		/// Follows the same order of checks as SpawnPosition and falls back to Quaternion.identity
		/// when no player spawn point is set.
		/// </summary>
		public Quaternion SpawnRotation {
			get {
				if (_api == null) {
					_api = Singleton<DollhouseAPI>.Instance;
				}

				if (!_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
					if (_api.mapgen.isTutorial && alternateSpawnPoint != null) {
						return alternateSpawnPoint.rotation;
					}
				}

				if (_api.progressData.curLevel == 12 && _api.gameManager.inCutscene) {
					return alternateSpawnPoint.rotation;
				}

				if (playerSpawnPoint == null) {
					return Quaternion.identity;
				}

				return playerSpawnPoint.rotation;
			}
		}

		/// <summary>
		/// Unlike the position and rotation getters, this has no curLevel 12 case, and it returns
		/// null when no player spawn point is set.
		/// </summary>
		public Transform SpawnTransform {
			get {
				if (_api == null) {
					_api = Singleton<DollhouseAPI>.Instance;
				}

				if (!_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
					if (_api.mapgen.isTutorial && alternateSpawnPoint != null) {
						return alternateSpawnPoint;
					}
				}

				if (playerSpawnPoint == null) {
					return null;
				}

				return playerSpawnPoint;
			}
		}

		public bool IsCuttingRoom {
			get { return roomModelController.roomType == MapRoomType.CuttingRoom; }
		}

		public bool IsDressingRoom {
			get { return roomModelController.roomType == MapRoomType.DressingRoom; }
		}

		public bool IsFinalRoom {
			get { return roomModelController.roomType == MapRoomType.FinalEntryRoom; }
		}

		/// <summary>
		/// Any room that is not an exit room counts as entry, including when the API or mapgen is
		/// missing and IsExitRoom returns false.
		/// </summary>
		public bool IsEntryRoom {
			get { return !IsExitRoom; }
		}

		public bool IsExitRoom {
			get {
				if (_api == null) {
					_api = Singleton<DollhouseAPI>.Instance;
				}
				
				if (_api == null || _api.mapgen == null) {
					return false;
				}

				// && binds before ||. Outside a starting chapter, cutting and final rooms are
				// exits. In a starting chapter, only a dressing room is an exit. For example, a
				// cutting room is an exit normally but an entry room when isStartingChapter is
				// true.
				return (IsCuttingRoom || IsFinalRoom) && !_api.mapgen.isStartingChapter || IsDressingRoom && _api.mapgen.isStartingChapter;
			}
		}

		/// <summary>
		/// Null until Start runs GetComponent.
		/// </summary>
		private RoomModelController roomModelController = null;

		void Start() {
			_api = Singleton<DollhouseAPI>.Instance;
			_api.LevelLoadEndEvent += LevelLoaded;
			_api.LevelEnterEvent += LevelEntered;
			_api.LevelExitEvent += LevelExited;
			_api.LevelUnloadStartEvent += LevelUnload;

			roomModelController = GetComponent<RoomModelController>();
		}

		/// <summary>
		/// Removes the same four handlers Start added, so the singleton's events stop calling into
		/// a destroyed room.
		/// </summary>
		void OnDestroy() {
			_api.LevelEnterEvent -= LevelEntered;
			_api.LevelLoadEndEvent -= LevelLoaded;
			_api.LevelExitEvent -= LevelExited;
			_api.LevelUnloadStartEvent -= LevelUnload;
		}

		/// <summary>
		/// Does the room's set-up once the level has loaded. Later steps rely on the door fetched
		/// here and on the exit light being turned off before the lock check decides whether to
		/// light it.
		/// </summary>
		private void LevelLoaded() {
			// Inactive rooms do nothing, and neither does any room when the mapgen settings are
			// overriding generation.
			if (!gameObject.activeInHierarchy || _api.mapgen.Settings.isOverridingMapgen) {
				return;
			}

			if (_api.levelProgress.playerWasKilled) {
				if (_api.mapgen.isTutorial) {
					_api.tutorialManager.PlayTutorialSequence("death");
				}
				else {
					_api.UI.hudDisplay.ShowMessageHintOntimer("ghosting", 5f);

					// Lost XP is the restore point's xp minus current exp, or 0 minus exp with no
					// restore point. For example, 500 at the restore point and 420 now gives 80,
					// shown as "-80 " followed by the localized "exptext" string.
					int xplost = (_api.levelProgress.restorePoint != null ? _api.levelProgress.restorePoint.xp : 0) - _api.statsManager.exp;
					string message = "-" + xplost + " " + _api.local.GetStringValue("exptext", string.Empty);
					_api.UI.hudDisplay.ShowMessage(message, -1f);
				}
			}

			// In the tutorial's entry cutting room, the chair collider is left as is and enabled
			// 10 seconds later by EnableChairCollider, which is invoked by its name string. Every
			// other room enables it at once.
			if (_api.mapgen.isTutorial && IsCuttingRoom && IsEntryRoom) { 
				Invoke("EnableChairCollider", 10f);
			}
			else if (chairCollider != null) {
				chairCollider.enabled = true;
			}


			if (IsCuttingRoom) {	
				var chalkBoard = GetComponentInChildren<CuttingRoomChalkBoardController>();
				// The chalkboard is set up with the scare type that the swarm manager maps from
				// the last vanquished value.
				var lastScare = _api.swarmManager.KillableScareType(_api.progressData.lastVanquished);
				chalkBoard.Setup(lastScare);
		
				if (IsEntryRoom) {
					var dollPlacement = GetComponentInChildren<TransitionalRoomDollPlacementController>();
					dollPlacement.Setup();
				}

				else if (IsExitRoom) { // makes sure that the bonus requirements are setup before the interface is shown
					// The call is retried in this same frame until it reports true.
					while (!_api.UI.movieEditor.InitializeBonusRequirements()) { }
				}
			}
			
			// The projector sequence runs only in entry cutting or final rooms, and only while
			// cutscenes are not done.
			if ((IsCuttingRoom || IsFinalRoom) && IsEntryRoom && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
				StartCoroutine(CuttingRoomDelayedProjection());
			}
			
			if (IsFinalRoom) {
				FinalRoomSetup();
			}

			// The door is needed both by the dressing-room set-up and by the lock check further
			// down.
			var door = _api.mapgen.GetDoorFor(roomModelController);
			if (IsDressingRoom) {
				DressingRoomSetup(door);
			}

			// The search includes inactive children, and the light starts off so that only the
			// else branch below lights it.
			var exitLight = GetComponentInChildren<RoomExitLight>(true);
			if (exitLight) {
				exitLight.TurnLightOff(0f);
			}
			
			// The door is locked in two cases. The first is a dressing room outside a starting
			// chapter, either on level 1 before the "revealIt" tutorial flag or on a later level
			// before cutscenes are done. The second is the final room of a starting chapter before
			// cutscenes are done. For example, a dressing room on level 3 with cutscenes pending
			// disables the door, and its exit light stays off.
			if (!_api.mapgen.isStartingChapter && IsDressingRoom && (_api.progressData.curLevel == 1 && !_api.progressData.tutorialState.tutorialFlagsReached.Contains("revealIt") ||
				_api.progressData.curLevel > 1 && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) ||
				_api.mapgen.isStartingChapter && IsFinalRoom && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes))
			{
				door.DisableInteractivity(false);
			}
			else if (exitLight && IsEntryRoom) {
				exitLight.TurnLightOn(8f);
			}

			// The tutorial manager is handed this room's objects only on level 0 (profiler and
			// pickup spawner) and level 1 (projector and dressing recorder).
			if (_api.progressData.curLevel == 0) {
				_api.tutorialManager.SetProfiler(profiler);
				_api.tutorialManager.SetPickupSpawner(GetComponentInChildren<TutorialPickupSpawnerController>(true));
			}
			else if (_api.progressData.curLevel == 1) {
				_api.tutorialManager.SetProjector(projector);
				_api.tutorialManager.SetDressingRecorder(GetComponentInChildren<DressingRoomRecorder>(true));
			}

			// Every popup, inactive ones included, re-checks its availability after the set-up
			// above.
			InGameMenuPopupController[] popupAvailabilities = GetComponentsInChildren<InGameMenuPopupController>(true);
			for (int i = 0; i < popupAvailabilities.Length; i++) {
				popupAvailabilities[i].DetermineAvailability();
			}
		}

		/// <summary>
		/// Plays the level-loaded radio line, waits for its configured duration, then plays the
		/// projector clip unless the level has already started.
		/// </summary>
		private IEnumerator CuttingRoomDelayedProjection() {
			if (_api.mapgen.Settings.levelLoadedRadioId != string.Empty) {
				_api.subtitles.PlayWithAudioEffect(_api.mapgen.Settings.levelLoadedRadioId);
				float startTime = Time.time;
				while (Time.time - startTime < _api.mapgen.Settings.levelLoadedRadioDuration) {
					if (_api.enableGlobalPausing && _api.localPlayer.paused) {
						// Shifting the start time forward each paused frame keeps paused time from
						// counting. For example, a 6 second duration with 2 seconds paused ends
						// about 8 seconds after the start.
						startTime += Time.deltaTime;
					}

					yield return new WaitForEndOfFrame();
				}
			}

			// If the player entered the level during the wait, the projection is skipped.
			if (_api.levelStarted) {
				yield break;
			}
			var projectionController = this.GetComponentInChildren<CuttingRoomProjectionController>();
			projectionController.Setup();
			projectionController.PlayClip();
		}

		/// <summary>
		/// In an entry room, this opens the present box, shows the objective for the current
		/// progress and, once cutscenes are done, hides the recorder and calls Interact on the door
		/// for the local player. In an exit room, it closes the box.
		/// </summary>
		private void DressingRoomSetup(DoorController curDoor) {
			var itemControllers = GetComponentsInChildren<DressingRoomItemController>(true);
			foreach (var itemController in itemControllers) {
				itemController.DetermineAvailability();
			}
			
			var recorder = GetComponentInChildren<PresentBoxController>();
			if (IsEntryRoom)
			{
				recorder.Open();

				if (_api.progressData.curLevel == 1)
				{
					// do nothing
				}

				else if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.ReachedExitRoom)) {
					// The objectives are checked in order: ReachedExitRoom first, then
					// DoneCutscenes, then the default "exposeit".
					_api.UI.hudDisplay.ShowTargetObjective("editmemories");
				}
				else if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
					_api.UI.hudDisplay.ShowTargetObjective("headbackcutting");
				}
				else {
					_api.UI.hudDisplay.ShowTargetObjective("exposeit");
				}

				var mirrorReflection = GetComponentInChildren<MirrorReflection>(true);
				if (mirrorReflection) {
					mirrorReflection.dressingRoomOverride = true;
				}
				// Tells the mirror set-up whether the cutscene shortcut path was taken.
				bool cutsceneShortcut = false;
				if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
					var rec = GetComponentInChildren<DressingRoomRecorder>(true);
					if (rec) {
						rec.gameObject.SetActive(false);
					}

					EnableDoors();
					curDoor.Interact(_api.localPlayerEntity);
					cutsceneShortcut = true;
				}
				
				if (mirrorReflection) {
					mirrorReflection.Setup(cutsceneShortcut);
				}
			}
			if (IsExitRoom) {
				recorder.Close();
			}
		}

		/// <summary>
		/// An entry final room starts its cinematics if the component is present, and an exit final
		/// room switches off every child light.
		/// </summary>
		private void FinalRoomSetup() {
			if (IsEntryRoom) {
				var cinematicsController = GetComponent<FinalRoomCinematicsController>();
				if (cinematicsController) {
					cinematicsController.StartSequence();
				}
			}
			else if (IsExitRoom) {
				var lights = GetComponentsInChildren<LightController>();
				foreach (var l in lights) {
					l.LightsOff();
				}
			}
		}

		/// <summary>
		/// Called by name through Invoke from LevelLoaded, so renaming it breaks that delay.
		/// </summary>
		void EnableChairCollider() {
			if (chairCollider != null) {
				chairCollider.enabled = true;
			}
			if (_api.mapgen.isTutorial) {
				_api.tutorialManager.PlayTutorialSequence("lookAround");
			}
		}

		/// <summary>
		/// In entry rooms before cutscenes are done, the first non-empty radio id is played with a
		/// 0.15 second delay. The order is: the settings line, then the theme's cutting or dressing
		/// clip, then the pursuer's dressing-room recording.
		/// </summary>
		void LevelEntered() {
			if (!_api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes) && gameObject.activeInHierarchy && IsEntryRoom) {
				var settings = _api.mapgen.Settings;
				if (settings.intoLevelRadioId != string.Empty) {
					_api.subtitles.PlayWithAudioEffectWithDelay(settings.intoLevelRadioId, 0.15f);
				}
				else if (IsCuttingRoom && _api.mapgen.themeResources.radioClipCuttRoomExitIntoLevel != string.Empty) {
					_api.subtitles.PlayWithAudioEffectWithDelay(_api.mapgen.themeResources.radioClipCuttRoomExitIntoLevel, 0.15f);
				}
				else if (IsDressingRoom && _api.mapgen.themeResources.radioClipDresRoomExitIntoLevel != string.Empty) {
					_api.subtitles.PlayWithAudioEffectWithDelay(_api.mapgen.themeResources.radioClipDresRoomExitIntoLevel, 0.15f);
				}
				else if (IsDressingRoom && _api.charactersData.GetCharacterRecordings(_api.levelProgress.pursuerPersona).dressingRoomExitRadioId != string.Empty) {
					_api.subtitles.PlayWithAudioEffectWithDelay(_api.charactersData.GetCharacterRecordings(_api.levelProgress.pursuerPersona).dressingRoomExitRadioId, 0.15f);
				}

				_api.UI.hudDisplay.ShowInterestsIndicatorSection();
			}

			// Entering from the dressing room gives the master key and clears every exit chain.
			if (IsEntryRoom && IsDressingRoom) {
				_api.doorsManager.exitLocks.PickedUpMasterKey();
				_api.doorsManager.exitLocks.RemoveAllChains();
			}
			// The doll and projector clip set up on load are removed once the player enters the
			// level from the cutting room.
			if (IsEntryRoom && IsCuttingRoom) {
				var dollPlacement = GetComponentInChildren<TransitionalRoomDollPlacementController>();
				dollPlacement.CleanUp();
				// Stop playing the projector clip since the level has already entered
				var projectionController = this.GetComponentInChildren<CuttingRoomProjectionController>();
				projectionController.StopClip();
			}

			if (_api.mapgen.isFinalLevel) {
				var cinematicsController = GetComponent<FinalRoomCinematicsController>();
				if (cinematicsController) {
					cinematicsController.OnLevelEntered();
				}
			}
		}

		/// <summary>
		/// Single-player only. Plays the exit radio line in the exit room, hides the interests HUD,
		/// and starts the end-of-frame objective coroutine.
		/// </summary>
		void LevelExited() {
			if (!_api.gameManager.IsSinglePlayer) {
				return;
			}
			if (gameObject.activeInHierarchy && IsExitRoom) {
				// The empty branch keeps the tutorial's dressing exit room silent.
				if (_api.mapgen.isTutorial && IsExitRoom && IsDressingRoom) {}
				else if (_api.mapgen.Settings.exitLevelRadioId != string.Empty) {
					_api.subtitles.PlayWithAudioEffect(_api.mapgen.Settings.exitLevelRadioId);
				}
				else if (IsCuttingRoom && _api.mapgen.themeResources.radioClipLevelExitIntoCuttRoom != string.Empty) {
					_api.subtitles.PlayWithAudioEffect(_api.mapgen.themeResources.radioClipLevelExitIntoCuttRoom);
				}
				else if (IsDressingRoom && _api.mapgen.themeResources.radioClipLevelExitIntoDresRoom != string.Empty) {
					_api.subtitles.PlayWithAudioEffect(_api.mapgen.themeResources.radioClipLevelExitIntoDresRoom);
				}
				_api.UI.hudDisplay.HideInterestsIndicatorSection();

				if (IsFinalRoom && chairCollider) {
					var cloth = chairCollider.GetComponentInChildren<Cloth>();
					if (cloth) {
						// Damping is set to 1 here and reset to 0 one frame later by
						// DelayedEnterRoomObjective.
						cloth.damping = 1;
					}
				}

				if (IsCuttingRoom) {
					var projectionController = GetComponentInChildren<CuttingRoomProjectionController>();
					projectionController.Setup();
					projectionController.PlayClip();
				}
				StartCoroutine(DelayedEnterRoomObjective());
			}
		}

		/// <summary>
		/// Unlike LevelEntered, these lookups are null-checked, because unload can happen in rooms
		/// without those children.
		/// </summary>
		void LevelUnload() {
			if (IsExitRoom && IsCuttingRoom) {
				var dollPlacement = GetComponentInChildren<TransitionalRoomDollPlacementController>();
				if (dollPlacement) {
					dollPlacement.CleanUp();
				}
				var projectionController = this.GetComponentInChildren<CuttingRoomProjectionController>();
				if (projectionController) {
					projectionController.StopClip();
				}
			}
			if (IsDressingRoom) {
				var rec = GetComponentInChildren<DressingRoomRecorder>(true);
				if (rec) {
					rec.CleanUp();
				}
			}
		}

		private IEnumerator DelayedEnterRoomObjective() {
			yield return new WaitForEndOfFrame();
			if (IsFinalRoom) {
				if (chairCollider) {
					var cloth = chairCollider.GetComponentInChildren<Cloth>();
					if (cloth) {
						cloth.damping = 0f;
					}
				}
				_api.scaresManager.Dim();
				_api.subtitles.PlayTargetAudio("EM_Piano1");
				yield return new WaitForSeconds(5);
				_api.subtitles.PlayWithAudioEffect("rose-incredible");
			}
		}

		/// <summary>
		/// Enables door interaction and lights the exit light at once. DressingRoomSetup uses this
		/// on its cutscene shortcut.
		/// </summary>
		public void EnableDoors() {
			var door = _api.mapgen.GetDoorFor(roomModelController);
			door.EnableInteractivity();

			var exitLight = GetComponentInChildren<RoomExitLight>(true);
			if (exitLight) {
				exitLight.TurnLightOn(0);
			}
		}

		/// <summary>
		/// The reverse of EnableDoors: it disables interaction and switches the exit light off at
		/// once.
		/// </summary>
		public void DisableDoors() {
			var door = _api.mapgen.GetDoorFor(roomModelController);
			door.DisableInteractivity(false);

			var exitLight = GetComponentInChildren<RoomExitLight>(true);
			if (exitLight) {
				exitLight.TurnLightOff(0);
			}
		}

		/// <summary>
		/// Skipped on the final level, without a chair collider, or once started. The flag is set
		/// at the start of the coroutine, so repeat calls do nothing.
		/// </summary>
		public void FinalRoomEmilyEvent() {
			if (_api.mapgen.isFinalLevel || chairCollider == null || startedFinalEmilyEvent) {
				return;
			}
			StartCoroutine(_FinalRoomEmilyEvent());
		}

		private bool startedFinalEmilyEvent = false;
		/// <summary>
		/// Timeline: 2 seconds, then a flash with all lights off; 0.75 seconds later lights on; 0.1
		/// seconds later flickering, undimming and the projector clip.
		/// </summary>
		private IEnumerator _FinalRoomEmilyEvent() {
			startedFinalEmilyEvent = true;
			yield return new WaitForSeconds(2);
			var lights = GetComponentsInChildren<LightController>(true);
			_api.swarmManager.lensDamage.Flash(0.1f, -1, -1, -1); 
			foreach (var l in lights) {
				l.LightsOff(true);
			}
			yield return new WaitForSeconds(0.75f);
			foreach (var l in lights) {
				l.LightsOn(true);
			}
			yield return new WaitForSeconds(0.1f);
			foreach (var l in lights) {
				l.FlickerLights(2);
			}
			_api.scaresManager.UnDim();

			var projectionController = this.GetComponentInChildren<CuttingRoomProjectionController>();
			projectionController.Setup();
			projectionController.PlayClip();
		}
	}
}

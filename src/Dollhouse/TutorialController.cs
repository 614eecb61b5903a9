/*
 * Runs the single-player tutorial as one linear chain of string flags kept in
 * progressData.tutorialState.tutorialFlagsReached. When a level finishes loading,
 * _SetupTutorialState rebuilds the scene from the saved flags: it locks or unlocks pickups, doors,
 * abilities and HUD sections, then picks the objective and flag marker of the furthest milestone
 * reached. During play, other code calls PlayTutorialSequence with a step id. It checks that the
 * step before it was reached, starts that step's coroutine and records the id, so each step runs
 * once. Most coroutines play a voice line, wait a set amount of unpaused time, then show the next
 * objective and place a flag on the nearest matching object. Scene objects register themselves
 * through the Set... methods, and they must do so before setup reads those fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dollhouse.Mapgen;
using Dollhouse.AI;
using Dollhouse.PlayerController;
namespace Dollhouse{
	public class TutorialController : MonoBehaviour {
		DollhouseAPI _api;
		AudioSource _audio;
		[SerializeField] private AudioClip cuttingDoorActivateClip = null;
		/// <summary>
		/// Holds a frame number. PlayTutorialSequence only acts when Time.frameCount is greater
		/// than it, so a step that starts on frame 100 stores 101 and blocks calls on frames 100
		/// and 101; frame 102 is the first that can start another step.
		/// </summary>
		int tutorialSequenceCD; //placed to prevent dupe playing
		TutorialRadioController tutorialRadio;
		TutorialLensController tutorialEye;
		InGameMenuPopupController safeMenuPopper;
		RepairKitPickupController repairKit;
		DoorController monsterDoor;
		MapRoom monsterRoom;
		public AudioClip unlockMonsterAudioClip;
		InGameMenuPopupController profiler;
		TreasureStartController treasureRoom;
		InGameMenuPopupController projector;
		DressingRoomRecorder dressingRecorder;
		TutorialPickupSpawnerController pickupSpawner;
		Vector3 stationLocation;
		/// <summary>
		/// The four pickup arrays are filled only in the level-0 branch of setup and stay null on
		/// other levels. Every lock/unlock helper checks for null, so calling the helpers there
		/// does nothing.
		/// </summary>
		EssenceController[] bottlePickups;
		Key[] keyPickups;
		Chalk[] chalkPickups;
		LensPickupController[] lensPickup;
		/// <summary>
		/// Counts up in TutorialLookCheck and TutorialMoveCheck. Both timers go back to zero only
		/// in setup, when the starting room has not been left.
		/// </summary>
		float lookTimer;
		float moveTimer;
		/// <summary>
		/// Found only while "foundPlayback" has not been reached. Later steps that flag it check
		/// for null first.
		/// </summary>
		RestorePointRecoveryController deathPoint;
		/// <summary>
		/// Includes inactive children, because the lookup passes true. _AnalyzedTrap and
		/// ManniFlashCheck look it up again, so scanners that appear later in play are picked up
		/// too.
		/// </summary>
		DetectiveScanController[] analyzedController;
		/// <summary>
		/// The mannequin scanner that the HUD flag currently points at during the analyze-mannequin
		/// step. ManniFlashCheck compares a flashed scanner against it.
		/// </summary>
		DetectiveScanController manniScan;
		/// <summary>
		/// Non-null while a _PlayScanned coroutine is running, so a repeated PlayScanned call does
		/// not start a second one. The coroutine sets it back to null as its last step.
		/// </summary>
		IEnumerator scanIEnu;
		/// <summary>
		/// Starts true and is set true again by _PlaySightSwap. _PlayScanned waits until
		/// _PlaySightSwap turns it false after its voice line.
		/// </summary>
		bool scanDelay = true;
		/// <summary>
		/// Stops a second _PlayTreasureEnter from starting while the first is still waiting,
		/// because the "treasureEnter" flag is added only when that coroutine ends.
		/// </summary>
		bool treasureEnterPlaying;
		RecordingStationController[] stations;
		// Use this for initialization
		void Start () {
			// Registers this instance as the API's tutorialManager. The timer checks below reach
			// PlayTutorialSequence through that reference.
			_api = Singleton<DollhouseAPI>.Instance;
			_api.tutorialManager = this;
			_audio = GetComponent<AudioSource>();
			// Setup runs after every level load for as long as this object is subscribed. Nothing
			// here unsubscribes.
			_api.LevelLoadEndEvent += SetupTutorialState;
		}
		#region ActualTutorial
		void SetupTutorialState(){
			// Only single-player games get tutorial state, and only on the tutorial map or on
			// levels 0 and 1.
			if(_api.gameManager.IsSinglePlayer){
				if(_api.mapgen.isTutorial || _api.progressData.curLevel == 0 || _api.progressData.curLevel == 1){
					StartCoroutine(_SetupTutorialState());
				}
			}
		}
		IEnumerator _SetupTutorialState(){
			// Puts the whole rebuild off until the end of the frame in which the load event fired.
			yield return new WaitForEndOfFrame();
			// The cheats branch is empty. Setup goes on the same way with cheats on or off.
			if(_api.gameManager.t_debug.enableCheats){
				//do nothing
			}
			//NOTE: BEWARE THAT THIS ONLY LINEARLY CHECKS FOR THINGS!
			if (!_api.progressData.tutorialState.tutorialFlagsReached.Contains("leaveStartingRoom")) {
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("lookAround");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("lookOverLeftShoulder");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("lookOverRightShoulder");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("moveAround");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("sprint");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("pickUpRadio");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("pickUpEye");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("pickUpRepairKit");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("repairEye");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("useLight");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("equipSafe");
			}
			if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("selectOtherAbility")){
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("foundPlayback");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("findBottles");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("bottleToCast");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("useAbility");
			}
			if (!_api.progressData.tutorialState.tutorialFlagsReached.Contains("openDoor")) {
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("findKey");
			}
			if (!_api.progressData.tutorialState.tutorialFlagsReached.Contains("eraseDoodle")) {
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("findChalk");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("useChalk");
			}
			if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeIntro")){
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("findCharge");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("useFlashOnTrap");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("useFlashOnManni");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("useFlashOnWall");
			}
			if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzedAll")){
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("analyzeDoll");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("analyzeTrap");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("analyzeManni");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("analyzeWall");
			}
			if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("unfocus")){
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("sightswapped");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("successfulScan");
			}
			if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("returnStation")){
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("findMemory");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("findStation");
                _api.progressData.tutorialState.tutorialFlagsReached.Remove("promptReturn");
            }
			if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachedDressingRoomUnlocked")){
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("profiler");
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("profilerComplete");
			}
            // With the master key in level progress, both end-of-level flags are put back,
            // whatever the checks above removed.
            if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey)) {
                _api.progressData.tutorialState.tutorialFlagsReached.Add("masterKey");   //if we're here, we still need this
                _api.progressData.tutorialState.tutorialFlagsReached.Add("reachedDressingRoomUnlocked");   //if we're here, we still need this
            }

			// Works out how many recordings the player can still put toward the puzzle. It counts
			// processedState entries other than -1, subtracts the ones already spent and adds the
			// ones deposited at the puzzle-room door.
			IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
			int subtotal = 0;
			foreach(int i in state.invRecs.processedState){
				if(i != -1){
					subtotal++;
				}
			}
			int depositedCount = 0;
			// If several doors are puzzle-room doors, the deposit count of the last one in the
			// list is used.
			foreach(DoorController d in _api.doorsManager.doors){
				if(d.type == MapRoomType.PuzzleRoom){
					depositedCount = d.doorDepositCount;
				}
			}
			// Example: 5 processed, 2 spent and 1 deposited gives 4. With a required count of 6,
			// "enoughMemory" is removed and that step can fire again.
			if(subtotal - _api.pickups.totalRecsSpent + depositedCount < _api.mapgen.Settings.recordingsControl.puzzleRequiredCount){
				_api.progressData.tutorialState.tutorialFlagsReached.Remove("enoughMemory");
			}
            if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpReveal")){
                _api.progressData.tutorialState.tutorialFlagsReached.Remove("revealIt");
            }
            if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachCuttingRoom")){
                _api.progressData.tutorialState.tutorialFlagsReached.Remove("movieEditor");
                _api.progressData.tutorialState.tutorialFlagsReached.Remove("movieEditorSubmitted");
            }
			// Resetting the cooldown to 0 lets the first PlayTutorialSequence call after load go
			// through at once.
			tutorialSequenceCD = 0;
			manniScan = null;
			// These three values are overwritten by each milestone check below that is satisfied.
			// The last one in code order wins, and that is the one shown at the end.
			string curObjective = string.Empty;
			bool useFlag = false;
			Vector3 flagObjectivePos = Vector3.zero;
			if(_api.progressData.curLevel == 0){
				// These scene-wide searches are done once per load. The lock/unlock helpers and
				// the step coroutines later work on the same arrays.
				bottlePickups = GameObject.FindObjectsOfType<EssenceController>();
				keyPickups = GameObject.FindObjectsOfType<Key>();
				chalkPickups = GameObject.FindObjectsOfType<Chalk>();
				lensPickup = GameObject.FindObjectsOfType<LensPickupController>();
				analyzedController = _api.mapgen.mapRootTransform.GetComponentsInChildren<DetectiveScanController>(true);
				List<RecordingStationController> _stations = new List<RecordingStationController>();
				// Copies the placed stations into an array. If placedStations is null, the array
				// is empty rather than null.
				if(_api.stationsManager.placedStations != null){
					foreach(RecordingStationController station in _api.stationsManager.placedStations){
						_stations.Add(station);
					}
				}
				stations = _stations.ToArray();
				if(_api.mapgen.cuttingRoomModel != null){
					// The first popup under the cutting-room model that opens the loadout menu
					// becomes safeMenuPopper. The equip-safe step relies on it.
					foreach(InGameMenuPopupController popper in _api.mapgen.cuttingRoomModel.GetComponentsInChildren<InGameMenuPopupController>(true)){
						if(popper != null && popper.GetTargetMenu() == GameState.LoadoutMenu){
							safeMenuPopper = popper;
							break;
						}
					}
					tutorialEye = _api.mapgen.cuttingRoomModel.GetComponentInChildren<TutorialLensController>(true);
					tutorialRadio = _api.mapgen.cuttingRoomModel.GetComponentInChildren<TutorialRadioController>(true);
					// The repair kit exists only if a spawner was registered through
					// SetPickupSpawner before this point. Otherwise repairKit stays null and its
					// steps are skipped.
					if(pickupSpawner != null){
						pickupSpawner.SpawnThings();
						repairKit = pickupSpawner.GetSpawnedRepairKit().GetComponent<RepairKitPickupController>();
					}
				}
				PlayerController.PlayerController player = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
				// The tutorial outline and the death point are only needed before the playback
				// step is found. After that, deathPoint stays null.
				if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("foundPlayback")){
					_api.gameManager.SpawnTutorialOutline();
					deathPoint = GameObject.FindObjectOfType<RestorePointRecoveryController>();
				}
				// Once the starting room has been left, its radio, lens and repair kit are hidden,
				// the transitional doors open, the blur clears and the light toggle is unlocked.
				// Otherwise every prop is shown but cannot be used, the doors are shut and the
				// light is locked.
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("leaveStartingRoom")){
					curObjective = "objplayback";
					if(deathPoint != null){
						flagObjectivePos = deathPoint.transform.position;
						useFlag = true;
					}
					// There is no null check on the search result, so the scene must contain a
					// TransitionalRoomController.
					GameObject.FindObjectOfType<TransitionalRoomController>().EnableDoors();
					if(tutorialRadio != null){
						tutorialRadio.gameObject.SetActive(false);
					}
					if(tutorialEye != null){
						tutorialEye.gameObject.SetActive(false);
					}
					if(repairKit != null){
						repairKit.gameObject.SetActive(false);
					}
					player.imageController.RemoveBlur();
					player.SetToggleLightLock(false);
				}
				else {
					curObjective = string.Empty;
					flagObjectivePos = Vector3.zero;
					useFlag = false;
					GameObject.FindObjectOfType<TransitionalRoomController>().DisableDoors();
					if(tutorialRadio != null){
						tutorialRadio.gameObject.SetActive(true);
						tutorialRadio.DisableInteractivity();
					}
					if(tutorialEye != null){
						tutorialEye.gameObject.SetActive(true);
						tutorialEye.SetInteractable(false);
					}
					if(repairKit != null){
						repairKit.gameObject.SetActive(true);
						repairKit.DisableInteractivity();
					}
					if(safeMenuPopper != null){
						safeMenuPopper.SetActive(false, false);
					}
					lookTimer = 0f;
					moveTimer = 0f;
					player.imageController.AddBlur();
					player.SetToggleLightLock(true);
				}
				// Each item group is unlocked one milestone early. Keys become usable once
				// "selectOtherAbility" is reached, even before "openDoor". Later groups stay
				// locked until the milestone before them is in the flags.
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("selectOtherAbility")){
					curObjective = "objcollectkey";
					// The flag goes to the first non-null key in search order, not the nearest
					// one.
					if(keyPickups != null){
						for(int i = 0; i < keyPickups.Length; i++){
							if(keyPickups[i] != null){
								flagObjectivePos = keyPickups[i].transform.position;
								useFlag = true;
								break;
							}
						}
					}
					UnlockAllBottles();
				}
				else {
					LockAllBottles();
				}
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("openDoor")){
					curObjective = "objcollectchlkbox";
					if(chalkPickups != null){
						for(int i = 0; i < chalkPickups.Length; i++){
							if(chalkPickups[i] != null){
								flagObjectivePos = chalkPickups[i].transform.position;
								useFlag = true;
								break;
							}
						}
					}
					UnlockAllKeys();
				}
				else {
					if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("selectOtherAbility")){
						LockAllKeys();
					} 
					else{
						UnlockAllKeys();
					}
				}
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("eraseDoodle")){
					curObjective = "objcollectcharge";
					if(lensPickup != null){
						for(int i = 0; i < lensPickup.Length; i++){
							if(lensPickup[i] != null){
								flagObjectivePos = lensPickup[i].transform.position;
								useFlag = true;
								break;
							}
						}
					}
					UnlockAllChalks();
				}
				else {
					if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("openDoor")){
						LockAllChalks();
					}
					else{
						UnlockAllChalks();
					}
				}

				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeIntro")){
					curObjective = "objanalyzedoll";
					if(analyzedController != null){
						for(int i = 0; i < analyzedController.Length; i++){
							if(analyzedController[i] != null){
								// In setup the flag goes to the first scanner of any MONSTER type
								// in array order. _AnalyzeIntro picks the nearest one outside the
								// monster room instead.
								if(analyzedController[i].primeType == DetectionTypes.MONSTER_1
								||analyzedController[i].primeType == DetectionTypes.MONSTER_2
								||analyzedController[i].primeType == DetectionTypes.MONSTER_3
								||analyzedController[i].primeType == DetectionTypes.MONSTER_4
								||analyzedController[i].primeType == DetectionTypes.MONSTER_5
								||analyzedController[i].primeType == DetectionTypes.MONSTER_6
								||analyzedController[i].primeType == DetectionTypes.MONSTER_7
								||analyzedController[i].primeType == DetectionTypes.MONSTER_8
								||analyzedController[i].primeType == DetectionTypes.MONSTER_9
								||analyzedController[i].primeType == DetectionTypes.MONSTER_10
								||analyzedController[i].primeType == DetectionTypes.MONSTER_11){
									flagObjectivePos = analyzedController[i].transform.position;
									useFlag = true;
									break;
								}
							}
						}
					}
					UnlockAllChargePickup();
					// The flash on the HUD stays locked until "analyzeIntro" is reached, and then
					// it is unlocked here.
					_api.UI.hudDisplay.UnlockFlash();
				}
				else {
					_api.UI.hudDisplay.LockFlash();
					if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("eraseDoodle")){
						LockAllChargePickup();
					}
					else{
						UnlockAllChargePickup();
					}
				}

				// After all analyses, every scanner is enabled and the Manni swarm runs. Before
				// that, every scanner is disabled, and once the intro has played the doll scanners
				// are switched back on.
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzedAll")){
					curObjective = "findescape";
					DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
					foreach(DoorController door in doors){
						if(door.isExitDoor){
							useFlag = true;
							// Door flags sit 15 units above the door mesh.
							flagObjectivePos = door.doorMeshTransform.position + Vector3.up * 15;
							break;
						}
					}
					if(analyzedController != null){
						for(int i = 0; i < analyzedController.Length; i++){
							analyzedController[i].Enable();
						}
					}
					_api.swarmManager.EnableManni();
				}
				else {
					if(analyzedController != null){
						for(int i = 0; i < analyzedController.Length; i++){
							analyzedController[i].Disable();
						}
					}
					if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeIntro") && analyzedController != null){
						for(int i = 0; i < analyzedController.Length; i++){
							if(analyzedController[i] != null){
								// TutorialEnableCheck receives a category string; which scanners
								// respond to it is decided by the scanner.
								analyzedController[i].TutorialEnableCheck("doll");
							}
						}
					}
					_api.swarmManager.DisableManni();
				}
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachedDressingRoomLocked")){
					curObjective = "puzzleroom";
					DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
					foreach(DoorController door in doors){
						if(door.type == MapRoomType.PuzzleRoom){
							useFlag = true;
							flagObjectivePos = door.doorMeshTransform.position + Vector3.up * 15;
							break;
						}
					}
				}
				// Sight swap is only available from the locked puzzle-room milestone on. Before
				// that it is locked again on each load.
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachedPuzzleRoomLocked")){
					curObjective = "objfocus";
					useFlag = false;
					flagObjectivePos = Vector3.zero;
					_api.abilities.sightSwap.UnlockSightswap();
				}
				else {
					_api.abilities.sightSwap.LockSightswap();
				}
				// After "unfocus" the monster is released, recordings are shown and tracking is no
				// longer blocked. Before it, recordings are hidden and trackingBlock stays true.
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("unfocus")){
					curObjective = "collectmemories";
					useFlag = false;
					flagObjectivePos = Vector3.zero;
					UnlockMonster();
					UnlockRecordings();
					_api.abilities.sightSwap.UnlockSightswap();
					_api.progressData.tutorialState.trackingBlock = false;
				}
				else {
					LockRecordings();
					_api.progressData.tutorialState.trackingBlock = true;
				}

				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findMemory")){
					curObjective = "cannister";
					if(stations != null){
						// Picks the Purified station nearest the player. The test on _station uses
						// Unity's object-to-bool conversion, which is false for null and for
						// destroyed objects.
						RecordingStationController _station = stations.Where(t=>t.processType == RecordingProcessedState.Purified).OrderBy(t=> Vector3.Distance(t.transform.position, _api.localPlayerEntity.transform.position)).FirstOrDefault();
						if (_station) {
							_station.GiveAttention();
							_station.EnableInteractivity();
							if(!_station.isDisabled){
								useFlag = true;
								flagObjectivePos = _station.transform.position + Vector3.up * 15;
							}
						}
						else {
							// Without a Purified station, stations are enabled in order until the
							// first one that is not disabled gets the flag. Stations after that
							// one are left as they were.
							foreach(RecordingStationController st in stations){
								st.EnableInteractivity();
								if(!st.isDisabled){
									useFlag = true;
									flagObjectivePos = st.transform.position + Vector3.up * 15;
									break;
								}
							}
						}

					}
				}
				else {
					// Until a memory is found, every station is non-interactive and drops its
					// attention marker.
					if(stations != null){
						foreach(RecordingStationController st in stations){
							st.TakeAttention();
							st.DisableInteractivity();
						}
					}
				}
				// Resuming the search clears the flag and makes every station interactive again.
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("returnStation")){
					curObjective = "resumesearch";
					useFlag = false;
					flagObjectivePos = Vector3.zero;
					if(stations != null){
						foreach(RecordingStationController st in stations){
							st.TakeAttention();
							st.EnableInteractivity();
						}
					}
				}

				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("enoughMemory")){
					curObjective = "unlockpuzzle";				
					// The objective is shown here and shown again at the end of setup with the
					// same key.
					_api.UI.hudDisplay.ShowTargetObjective("unlockpuzzle");
					DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
					foreach(DoorController door in doors){
						if(door.type == MapRoomType.PuzzleRoom){
							useFlag = true;
							flagObjectivePos = door.doorMeshTransform.position + Vector3.up * 15;
							break;
						}
					}
				}
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("puzzleStart")){
					curObjective = "puzzlestart";
					useFlag = false;
					flagObjectivePos = Vector3.zero;
					PuzzleController puz = GameObject.FindObjectOfType<PuzzleController>();
					if(puz != null){
						// If the puzzle had started, its reveal is switched back on with false
						// passed in. Once "puzzleDone" is also set, the next block switches it off
						// again.
						puz.ActivateReveal(false);
					}
				}
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("puzzleDone")){
					curObjective = "masterkey";
					MasterKeyController mk = GameObject.FindObjectOfType<MasterKeyController>();
					if(mk != null){
						useFlag = true;
						// Here the master key flag sits 2 units above the key's position.
						// _PlayPuzzleDone passes the key's Transform instead.
						flagObjectivePos = mk.transform.position + Vector3.up * 2f;
					}
					PuzzleController puz = GameObject.FindObjectOfType<PuzzleController>();
					if(puz != null){
						puz.DeactivateReveal();
					}
				}
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("masterKey")){
					curObjective = "headbacktodressing";
					DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
					foreach(DoorController door in doors){
						if(door.isExitDoor){
							useFlag = true;
							flagObjectivePos = door.doorMeshTransform.position + Vector3.up * 15;
							break;
						}
					}
				}

				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachedDressingRoomUnlocked")){
					curObjective = "editscript";
					// The profiler flag and unlock need a popup registered through SetProfiler.
					// Without one, the objective text is still set.
					if(profiler != null){
						useFlag = true;
						flagObjectivePos = profiler.transform.position;
						UnlockProfiler();
					}
				}
				else {
					LockProfiler();
				}

				//CHECK TO DISABLE CURRENT ABILITY DISPLAY (because it seems to preview the current ability-type.)
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpEye")){
					_api.UI.hudDisplay.ShowDefaultGUISection();
				}
				else {
					_api.UI.hudDisplay.ShowCenterSectionOnly();
					_api.UI.hudDisplay.ShowObjectiveSection();
					_api.UI.hudDisplay.HideRepairingText();
				}
				if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("repairEye")){
					_api.UI.hudDisplay.ShowRepairingText();
				}
				// These two sections are shown or hidden to match the flags, so reloading after
				// their steps restores them.
				_api.UI.hudDisplay.ShowTutorialResourcesSection(_api.progressData.tutorialState.tutorialFlagsReached.Contains("foundPlayback"));
				_api.UI.hudDisplay.ShowRecordingsSection(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findMemory"));
			}
			else if(_api.progressData.curLevel == 1){
                // On level 1, before the reveal is picked up, the profile sequence replays and the
                // dressing-room recorder stays non-interactive until _PlayProfile enables it.
                if (_api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpReveal")) {
                    DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
                    foreach(DoorController door in doors){
                        if(door.isExitDoor){
                            useFlag = true;
                            flagObjectivePos = door.doorMeshTransform.position + Vector3.up * 15;
                            break;
                        }
                    }
                    curObjective = "headbackcutting";
                }
                else {
                    PlayProfile();
                    if(dressingRecorder != null){
                        dressingRecorder.DisableInteractivity();
                    }
                }
                if (_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachCuttingRoom")){
					// The projector must have been registered through SetProjector to get a flag.
					// The lock and unlock calls skip it when it is null.
					if(projector != null){
						useFlag = true;
						flagObjectivePos = projector.transform.position;
					}
                    curObjective = "editmemories";
					UnlockProjector();
                }
                else {
                    LockProjector();
                }
			}

			// An empty objective leaves the HUD as it is. The flag is only started if some
			// satisfied milestone set useFlag.
			if(curObjective != null && curObjective != string.Empty){
				_api.UI.hudDisplay.ShowTargetObjective(curObjective);
			}
			if(useFlag){
				_api.UI.hudDisplay.StartFlagObjective(flagObjectivePos);
			}
		}

		public void PlayTutorialSequence(string id){
			// Calls are ignored on the same frame as the last step and on the frame after it,
			// outside single player and while BoltNetwork is not running.
			if(tutorialSequenceCD < Time.frameCount && _api.gameManager.IsSinglePlayer && BoltNetwork.IsRunning){
				// An id already in the flags never plays again. Repeated calls from per-frame
				// checks are dropped here.
				if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains(id)){
					bool playing = false;
					// Most cases start their step only when the step before it is already in the
					// flags, so calls that come out of order are dropped without being recorded.
					// An id with no case leaves playing false and nothing is stored.
					switch(id){
                        case "lookAround":
                            PlayLookAround();
                            playing = true;
                            break;
                        case "lookOverLeftShoulder":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("lookAround")){
                                PlayLookLeftShoulder();
                                playing = true;
                            }
                            break;
                        case "lookOverRightShoulder":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("lookOverLeftShoulder")){
                                PlayLookRightShoulder();
                                playing = true;
                            }
                            break;
                        // "moveAround" has no prerequisite here. TutorialMoveCheck only calls it
                        // once "lookOverRightShoulder" is set.
                        case "moveAround":
                            PlayMoveAround();
                            playing = true;
                            break;
                        case "sprint":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("lookOverRightShoulder")){
                                PlaySprint();
                                playing = true;
                            }
                            break;
						case "pickUpRadio":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("sprint")){
                                PlayPickupRadio();
                                playing = true;
                            }
                            break;
                        case "pickUpEye":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpRadio")){
                                PlayPickUpEye();
                                playing = true;
                            }
                            break;
                        case "pickUpRepairKit":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpEye")){
                                PlayPickupRepairKit();
                                playing = true;
                            }
                            break;
                        case "repairEye":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpRepairKit")){
                                PlayRepairEye();
                                playing = true;
                            }
                            break;
                        case "useLight":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("repairEye")){
                                PlayFlashlight();
                                playing = true;
                            }
                            break;
                        case "equipSafe":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("useLight")){
                                PlayEquipSafe();
                                playing = true;
                            }
                            break;
                        case "leaveStartingRoom":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("equipSafe")){
                                PlayLevelEntered();
                                playing = true;
                            }
                            break;

						case "foundPlayback":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("leaveStartingRoom")){
                                PlayFoundPlayback();
                                playing = true;
                            }
                            break;
						case "findBottles":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("foundPlayback")){
                                PlayFindBottles();
                                playing = true;
                            }
                            break;
						// Some cases only record the flag and play nothing. Other steps can then
						// use that flag as a prerequisite.
						case "bottleToCast":
                            playing = true;
                            break;
						case "useAbility":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findBottles")){
                                PlayUseAbility();
                                playing = true;
                            }
                            break;
						case "selectOtherAbility":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("useAbility")){
                                PlayOtherAbility();
                                playing = true;
                            }
                            break;
						case "findKey":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("selectOtherAbility")){
                                PlayFindKey();
                                playing = true;
                            }
                            break;
						case "openDoor":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findKey")){
                                PlayOpenDoor();
                                playing = true;
                            }
                            break;
                        case "findChalk":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("openDoor")){
                                PlayFindChalk();
                                playing = true;
                            }
                            break;
                        case "useChalk":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findChalk")){
                                PlayUseChalk();
                                playing = true;
                            }
                            break;
                        case "eraseDoodle":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("useChalk")){
                                PlayEraseDoodle();
                                playing = true;
                            }
                            break;
                        case "findCharge":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("eraseDoodle")){
                                PlayCharge();
                                playing = true;
                            }
                            break;
                        case "useFlashOnTrap":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findCharge")){
                                PlayFlashTrap();
                                playing = true;
                            }
                            break;
                        case "useFlashOnManni":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("useFlashOnTrap")){
                                PlayFlashManni();
                                playing = true;
                            }
                            break;
                        case "useFlashOnWall":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("useFlashOnManni")){
	                            PlayFlashWall();
                                playing = true;
                            }
                            break;
						case "analyzeIntro":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("useFlashOnWall")){
	                            AnalyzedIntro();
                                playing = true;
                            }
                            break;
						case "analyzeDoll":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeIntro")){
	                            AnalyzedDoll();
                                playing = true;
                            }
                            break;
						case "analyzeTrap":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeDoll")){
	                            AnalyzedTrap();
                                playing = true;
                            }
                            break;
						case "analyzeManni":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeTrap")){
	                            AnalyzedManni();
                                playing = true;
                            }
                            break;
						case "analyzeWall":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeManni")){
	                            AnalyzedWall();
                                playing = true;
                            }
                            break;
						case "analyzedAll":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeWall")){
	                            AnalyzedMenu();
                                playing = true;
                            }
                            break;
						case "reachedDressingRoomLocked":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzedAll")){
	                            PlayEndLocked();
                                playing = true;
                            }
                            break;
						case "reachedPuzzleRoomLocked":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachedDressingRoomLocked")){
	                            PlayPuzzleLocked();
                                playing = true;
                            }
                            break;
						case "sightswapped":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("reachedPuzzleRoomLocked")){
	                            PlaySightSwap();
                                playing = true;
                            }
                            break;
						case "successfulScan":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("sightswapped")){
	                            PlayScanned();
                                playing = true;
                            }
                            break;
						case "unfocus":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("successfulScan")){
	                            PlayUnfocused();
                                playing = true;
                            }
                            break;
						case "kickTracking":
	                        PlayKickTracking();
                            playing = true;
                            break;
						case "findMemory":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("unfocus")){
	                            PlayCannister();
                                playing = true;
                            }
                            break;
						case "findStation":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findMemory")){
	                            PlayStation();
                                playing = true;
                            }
                            break;
						case "promptReturn":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findStation")){
	                            PlayReturnStation();
                                playing = true;
                            }
                            break;
						// "returnStation" needs "findStation", the same as "promptReturn", so it
						// can be reached without the return prompt ever playing.
						case "returnStation":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("findStation")){
	                            PlayResumeSearch();
                                playing = true;
                            }
                            break;
						case "enoughMemory":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("returnStation")){
	                            PlayPuzzleReady();
                                playing = true;
                            }
                            break;
						case "puzzleStart":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("enoughMemory")){
	                            PlayPuzzleStart();
                                playing = true;
                            }
                            break;
						// From this case on, most ids have no prerequisite and play as soon as
						// they are first called.
						case "puzzleBeacon":
	                        PlayPuzzleBeacon();
                            playing = true;
                            break;
						case "puzzleFirst":
	                        PlayPuzzleFirst();
                            playing = true;
                            break;
						case "puzzleDone":
	                        PlayPuzzleDone();
                            playing = true;
                            break;
						case "masterKey":
	                        PlayMasterKey();
                            playing = true;
                            break;
						case "reachedDressingRoomUnlocked":
	                        PlayLevelEnd();
                            playing = true;
                            break;
						case "profiler":
	                        PlayProfiler();
                            playing = true;
                            break;
						case "profilerComplete":
	                        PlayCleanup();
                            playing = true;
                            break;
						case "levelUp":
	                        PlayLevelUp();
                            playing = true;
                            break;
                        case "chase":
                            PlayChase();
                            playing = true;
							break;
						case "death":
	                        PlayDeath();
                            playing = true;
                            break;
						case "newStations":
                            playing = true;
                            break;
						case "manniCurse":
	                        PlayManniCurse();
                            playing = true;
                            break;
						// This case leaves playing false, so the id is not recorded here.
						// _PlayTreasureEnter adds it after its wait, and until then
						// treasureEnterPlaying blocks repeats. The cooldown is still set.
						case "treasureEnter":
							if(!treasureEnterPlaying){
								treasureEnterPlaying = true;
								PlayTreasureEnter();
							}
							tutorialSequenceCD = Time.frameCount + 1;
							break;
						case "treasureLight":
	                        PlayTreasureLightStep();
                            playing = true;
                            break;
						case "treasurePass":
	                        PlayTreasurePass();
                            playing = true;
                            break;
						case "treasureFail":
	                        PlayTreasureFail();
                            playing = true;
                            break;
						case "pickUpReveal":
	                        PlayBandage();
                            playing = true;
                            break;
						case "revealIt":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("pickUpReveal")){
	                            PlayExpose();
                                playing = true;
                            }
                            break;
						case "reachCuttingRoom":
                            if(_api.progressData.tutorialState.tutorialFlagsReached.Contains("revealIt")){
	                            PlayEscape();
                                playing = true;
                            }
                            break;
                        case "movieEditor":
                            playing = true;
                            break;
						case "movieEditorSubmitted":
	                        PlayMemories();
							playing = true;
                            break;
					}
					if(playing){
						// Recording the id and setting the cooldown on the same frame gives the
						// frame example on tutorialSequenceCD.
						_api.progressData.tutorialState.tutorialFlagsReached.Add(id);
						tutorialSequenceCD = Time.frameCount + 1;
					}
				}
			}
		}

		public void TutorialReset(){
			// Replaces the whole state object, which drops every flag and lock value at once.
			_api.progressData.tutorialState = new TutorialState();
		}

		public void PlayTargetInteractMessage(string target){
			bool FirstSight = false;
			TutorialInteractionMessages Selected = null;
			// Takes the first message whose id matches and clears its firstDisplay on every
			// lookup. A message therefore shows only on the first request for that target.
			foreach(TutorialInteractionMessages msg in _api.UI.interactMessages){
				if(msg.id == target){
					FirstSight = msg.firstDisplay;
					msg.firstDisplay = false;
					Selected = msg;
					break;
				}
			}
			// Nothing shows if no message matched or its localID2 is null or empty.
			if(FirstSight && Selected != null && Selected.localID2 != null && Selected.localID2 != string.Empty){
				_api.UI.hudDisplay.ShowTargetTutorialMessage(Selected.localID2);
			}
		}

		public void PlayAudio(AudioClip target){
			// Does nothing without an AudioSource on this object. PlayOneShot lets clips overlap.
			if(_audio != null){
				_audio.PlayOneShot(target);
			}
		}

		public void SetMonsterDoor(MapRoom newRoom){
			monsterRoom = newRoom;
			// Registering the room also locks it at once, so the monster starts shut in.
			monsterDoor = _api.mapgen.GetDoorFor(newRoom);
			LockMonster();
		}
		public void LockMonster(){
			if(monsterDoor != null){
				// Closes the door and disables it, stores the lock in progress state, turns off
				// swarm standby and locks corner scares.
				monsterDoor.Close();
				monsterDoor.DisableInteractivity();
			}
			_api.progressData.tutorialState.monsterLocked = true;
			_api.swarmManager.DisableStandby();
			_api.cornerScares.Lock();
		}
		public bool GetMonsterLock(){
			return _api.progressData.tutorialState.monsterLocked;
		}
		public void UnlockMonster(){
			if(monsterDoor != null){
				monsterDoor.EnableInteractivity();
			}
			_api.progressData.tutorialState.monsterLocked = false;
			// The Unity bool test skips the re-setup when there is no focus. Otherwise focus is
			// set up again with the Materializer profile and keeps its own scareType.
			if(_api.swarmManager.focus){
				_api.swarmManager.focus.Setup(AIProfile.Materializer, _api.swarmManager.focus.scareType);
			}
			_api.swarmManager.EnableStandby();
			_api.cornerScares.Unlock();
			if(unlockMonsterAudioClip != null){
				PlayAudio(unlockMonsterAudioClip);
			}
		}

		public bool ContainsFlag(string target){
			bool result = false;
			// Returns false, rather than throwing, when the state or its flag list is null.
			if(_api.progressData.tutorialState != null && _api.progressData.tutorialState.tutorialFlagsReached != null){
                if (_api.progressData.tutorialState.tutorialFlagsReached.Contains(target)) {
                    result = true;
                }
			}
			return result;
		}
		#endregion

		#region TriggerFunctions
		public void SetProfiler(InGameMenuPopupController target){
			// Each setter ignores null, so a reference already registered is never cleared by a
			// later null call.
			if(target != null){
				profiler = target;
			}
		}
		public void LockProfiler(){
			if(profiler != null){
				profiler.SetActive(false, false);
			}
		}
		public void UnlockProfiler(bool sound = false){
			if(profiler != null){
				profiler.SetActive(true, sound);
			}
		}

		void LockRecordings(){
			// Searches the whole scene on each call, so recordings that spawn later are covered
			// the next time this runs.
			RecordingController[] recordings = GameObject.FindObjectsOfType<RecordingController>();
			foreach(RecordingController rec in recordings){
				rec.HideRecording();
			}
		}
		void UnlockRecordings(){
			RecordingController[] recordings = GameObject.FindObjectsOfType<RecordingController>();
			foreach(RecordingController rec in recordings){
				rec.ShowRecording();
			}
		}

		void LockFlashlight(){
			// Both flashlight helpers fetch the PlayerController from the local player entity on
			// every call.
			_api.localPlayerEntity.GetComponent<PlayerController.PlayerController>().SetToggleLightLock(true);
		}
		void UnlockFlashlight(){
			_api.localPlayerEntity.GetComponent<PlayerController.PlayerController>().SetToggleLightLock(false);
		}

		//recursively set layers of this object and all children.
		public void RecursiveLayerChange(Transform target, int newLayer){
			// Sets the layer first, then recurses into each direct child. Enumerating a Transform
			// yields its children, so the whole subtree is covered depth-first.
			target.gameObject.layer = newLayer;
			foreach(Transform t in target){
				RecursiveLayerChange(t, newLayer);
			}
		}

		public void SetTreasureRoom(TreasureStartController target){
			if(target != null){
				treasureRoom = target;
			}
		}

		public void SetProjector(InGameMenuPopupController target){
			if(target != null){
				projector = target;
			}
		}
		public void LockProjector(){
			if(projector != null){
				projector.SetActive(false, false);
			}
		}
		public void UnlockProjector(bool sound = false){
			if(projector != null){
				projector.SetActive(true, sound);
			}
		}

		public void SetDressingRecorder(DressingRoomRecorder target){
			if(target != null){
				dressingRecorder = target;
			}
		}
		public void SetPickupSpawner(TutorialPickupSpawnerController target){
			if(target != null){
				pickupSpawner = target;
			}
		}

		public void SetStationLocationUsed(Vector3 target){
			// Stored for _PlayReturnStation, which flags a point 20 units above this location.
			stationLocation = target;
		}

		void LockAllBottles(){
			if(bottlePickups != null){
				for(int i =0; i < bottlePickups.Length; i++){
					// Skips entries that are null or, under Unity's equality, destroyed since the
					// search. The other lock/unlock helpers work the same way.
					if(bottlePickups[i] != null){
						bottlePickups[i].DisableInteractivity();
					}
				}
			}
		}
		void UnlockAllBottles(){
			if(bottlePickups != null){
				for(int i = 0; i < bottlePickups.Length; i++){
					if(bottlePickups[i] != null){
						bottlePickups[i].EnableInteractivity();
					}
				}
			}
		}
		void LockAllKeys(){
			if(keyPickups != null){
				for(int i = 0; i < keyPickups.Length; i++){
					if(keyPickups[i] != null){
						keyPickups[i].DisableInteractivity();
					}
				}
			}
		}
		void UnlockAllKeys(){
			if(keyPickups != null){
				for(int i = 0; i < keyPickups.Length; i++){
					if(keyPickups[i] != null){
						keyPickups[i].EnableInteractivity();
					}
				}
			}
		}
		void LockAllChalks(){
			if(chalkPickups != null){
				for(int i = 0; i < chalkPickups.Length; i++){
					if(chalkPickups[i] != null){
						chalkPickups[i].DisableInteractivity();
					}
				}
			}
		}
		void UnlockAllChalks(){
			if(chalkPickups != null){
				for(int i = 0; i < chalkPickups.Length; i++){
					if(chalkPickups[i] != null){
						chalkPickups[i].EnableInteractivity();
					}
				}
			}
		}
		void LockAllChargePickup(){
			if(lensPickup != null){
				for(int i = 0; i < lensPickup.Length; i++){
					if(lensPickup[i] != null){
						lensPickup[i].DisableInteractivity();
					}
				}
			}
		}
		void UnlockAllChargePickup(){
			if(lensPickup != null){
				for(int i = 0; i < lensPickup.Length; i++){
					if(lensPickup[i] != null){
						lensPickup[i].EnableInteractivity();
					}
				}
			}
		}
		#endregion
		#region Triggers
		public void StationPausePopup(RecordingProcessedState state){
			// The popup waits for the pause menu across frames, so it runs as a coroutine.
			StartCoroutine(_StationPausePopup(state));
		}

		public IEnumerator _StationPausePopup(RecordingProcessedState state){
			bool toShow = false;
			// Each station type has its own stationsSighted entry. The popup shows only on the
			// first sighting of that type, and the entry is marked at once so later calls find it
			// already set.
			switch(state){
				case RecordingProcessedState.Purified:
					toShow = !_api.saveWrapper.stationsSighted[0];
					_api.saveWrapper.stationsSighted[0] = true;
					break;
				case RecordingProcessedState.Blacklisted:
					toShow = !_api.saveWrapper.stationsSighted[1];
					_api.saveWrapper.stationsSighted[1] = true;
					break;
				case RecordingProcessedState.Cleanse:
					toShow = !_api.saveWrapper.stationsSighted[2];
					_api.saveWrapper.stationsSighted[2] = true;
					break;
				default:
					//do nothing
                    break;
			}
			if(toShow){
                // Opens the pause menu if the player is not already paused, then keeps waiting
                // each frame until gameState reports PauseMenu.
                if (!_api.localPlayer.paused) {
					_api.localPlayer.StartInGameMenu.Invoke(GameState.PauseMenu);
				}
				while(_api.gameState != GameState.PauseMenu){
					yield return new WaitForEndOfFrame();
				}
				_api.UI.pauseMenu.ShowFlowMenu(2);
				_api.UI.pauseMenu.ShowTargetCollectibleType(1);
				int showTarget = 0;
				// The item index is the number of sighted entries before position (int)state.
				// Example: with (int)state equal to 2 and sighted values true, false, true, index
				// 0 counts and index 1 does not, so the index is 1.
				for(int i = 0; i < _api.saveWrapper.stationsSighted.Length; i++){
					if((int)state == i){
						break;
					}
					if(_api.saveWrapper.stationsSighted[i]){
						showTarget++;
					}
				}
				_api.UI.pauseMenu.ShowTargetCollectibleItem(showTarget);
			}
		}
		#endregion
		#region Conclusion
		public void TutorialLookCheck(float deltaTime) {
			if(_api.gameManager.IsSinglePlayer && _api.mapgen.isTutorial){
				// The timer adds up frame time. Once it reaches 1 second it asks for "lookAround"
				// on every call, and the flag check drops the repeats.
				lookTimer += deltaTime;
				if(lookTimer >= 1){
					_api.tutorialManager.PlayTutorialSequence("lookAround");
				}
			}
		}
		public void TutorialMoveCheck(float deltaTime) {
			// Counting starts only after "lookOverRightShoulder". After 2 seconds of counted time,
			// "moveAround" is requested.
			if(_api.gameManager.IsSinglePlayer && _api.mapgen.isTutorial && _api.progressData.tutorialState.tutorialFlagsReached.Contains("lookOverRightShoulder")){
				moveTimer += deltaTime;
				if(moveTimer >= 2){
					_api.tutorialManager.PlayTutorialSequence("moveAround");
				}
			}
		}

		void PlayLookAround(){
			StartCoroutine(_PlayLookAround());
		}
		IEnumerator _PlayLookAround(){
			// Shows the objective at the end of the frame, then the on-screen hint half a second
			// later for 5 seconds.
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("lookleft");
			yield return new WaitForSeconds(0.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("lookleft", 5.0f);

		}
		void PlayLookLeftShoulder(){
			StartCoroutine(_PlayLookLeftShoulder());
		}
		IEnumerator _PlayLookLeftShoulder(){
			// Each look step clears the previous hint line before showing its own objective and,
			// after a delay, its hint.
			_api.UI.hudDisplay.HideAllMessageHintLine();
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("lookright");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("lookright", 5.0f);
		}
		void PlayLookRightShoulder(){
			StartCoroutine(_PlayLookRightShoulder());
		}
		IEnumerator _PlayLookRightShoulder(){
			_api.UI.hudDisplay.HideAllMessageHintLine();
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objsprint");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("sprint", 5.0f);
		}
		void PlayMoveAround() {
			StartCoroutine(_PlayMoveAround());
		}
		IEnumerator _PlayMoveAround(){
			// Shows the same objective and hint keys as the right-shoulder step.
			_api.UI.hudDisplay.HideAllMessageHintLine();
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objsprint");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("sprint", 5.0f);
		}

		void PlaySprint(){
			StartCoroutine(_PlaySprint());
		}
		IEnumerator _PlaySprint(){
			_api.UI.hudDisplay.HideAllMessageHintLine();
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("pickupradio");
			yield return new WaitForSeconds(0.5f);
			// Flags the radio and makes it interactive only after the half-second delay. Setup
			// left it non-interactive.
			if(tutorialRadio != null){
				_api.UI.hudDisplay.StartFlagObjective(tutorialRadio.transform.position);
				tutorialRadio.EnableInteractivity();
			}
		}
		void PlayPickupRadio(){
			StartCoroutine(_PlayPickupRadio());
		}
		IEnumerator _PlayPickupRadio(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialradio");
			// With cheats on, the wait is one frame. Otherwise the lens objective waits for 33
			// seconds of unpaused time, counted only while the player is not paused.
			if(_api.gameManager.t_debug.enableCheats){
				yield return new WaitForEndOfFrame();
			} else {
				float timer = 0;
				while(timer <= 33){
					if(!_api.localPlayer.paused){
						timer += Time.deltaTime;
					}
					yield return new WaitForEndOfFrame();
				}
			}
			_api.UI.hudDisplay.ShowTargetObjective("eyepick");
			if(tutorialEye != null){
				_api.UI.hudDisplay.StartFlagObjective(tutorialEye.transform.position);
				// The lens becomes interactable only here, so the player cannot pick it up before
				// the radio line's wait is over.
				tutorialEye.SetInteractable(true);
			}
		}
		void PlayPickUpEye(){
			// Both coroutines run side by side. The second one keeps the lens damaged while the
			// first one walks the player to the repair kit.
			StartCoroutine(_PlayPickUpEye());
			StartCoroutine(_KeepShatteredEye());
		}
		IEnumerator _PlayPickUpEye(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			yield return new WaitForSeconds(2.0f);
			_api.UI.hudDisplay.ShowDefaultGUISection();
			_api.subtitles.PlayWithAudioEffect("tutorialBrokenEye");
			float timer = 0;
			// The same pause-aware wait is used in the coroutines below: time counts only on
			// unpaused frames, so 5 means 5 seconds of play after the voice line starts.
			while(timer <= 5){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("objfindrepair");
			//show flag now!
			if(repairKit != null){
				repairKit.EnableInteractivity();
				repairKit.GiveAttention();
				_api.UI.hudDisplay.StartFlagObjective(repairKit.transform.position);
			}
		}
		IEnumerator _KeepShatteredEye(){
			_api.swarmManager.PlayLensDamageAudio();
			IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
			// Every frame until "repairEye" is recorded, this sets shatterVal to 0.5 and shows the
			// objective and current ability again, undoing any other change. The loop ends on the
			// first frame after the flag appears.
			while(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("repairEye")){
				state.invLens.shatterVal = 0.5f;
				_api.UI.hudDisplay.ShowObjectiveSection();
				_api.UI.hudDisplay.ShowCurrentAbility();
				yield return new WaitForEndOfFrame();
			}
		}
		void PlayPickupRepairKit(){
			StartCoroutine(_PlayPickupRepairKit());
		}
		IEnumerator _PlayPickupRepairKit(){
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.ShowTargetObjective("objhealyoureye");
		}
		void PlayRepairEye(){
			StartCoroutine(_PlayRepairEye());
		}
		IEnumerator _PlayRepairEye(){
			yield return new WaitForEndOfFrame();
			// The light toggle locked during setup is released here, at the repair step.
			UnlockFlashlight();
			_api.UI.hudDisplay.ShowRepairingText();
			_api.UI.hudDisplay.ShowTargetObjective("objlightprompt");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("flashlight", 5.0f);
		}
		void PlayFlashlight(){
			StartCoroutine(_PlayFlashlight());
		}
		IEnumerator _PlayFlashlight(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.HideAllMessageHintLine();
			_api.subtitles.PlayWithAudioEffect("tutorialFlashlight");
			float timer = 0;
			while(timer <= 8.0f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("usesafe");
			if(safeMenuPopper != null){
				// The safe popup is switched on with sound and given an attention marker.
				// _PlayEquipSafe removes that marker.
				safeMenuPopper.SetActive(true, true);
				safeMenuPopper.GiveAttention();
				_api.UI.hudDisplay.StartFlagObjective(safeMenuPopper.transform.position);
			}
		}
		void PlayEquipSafe(){
			StartCoroutine(_PlayEquipSafe());
		}
		IEnumerator _PlayEquipSafe(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialsafe");
			if(safeMenuPopper != null){
				safeMenuPopper.TakeAttention();
			}
			float timer = 0;
			while(timer <= 5.2f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// Opens the transitional doors, which setup disabled, then plays the activation clip.
			// The scene must contain the controller because the result is not null-checked.
			GameObject.FindObjectOfType<TransitionalRoomController>().EnableDoors();
			PlayAudio(cuttingDoorActivateClip);
		}
		void PlayLevelEntered(){
			StartCoroutine(_PlayLevelEntered());
		}
		IEnumerator _PlayLevelEntered(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialLevelStart");
			float timer = 0;
			while(timer <= 18){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("objplayback");
			// The flag appears only if setup found a death point.
			if(deathPoint != null){
				_api.UI.hudDisplay.StartFlagObjective(deathPoint.transform.position);
			}
		}
		void PlayFoundPlayback(){
			StartCoroutine(_PlayFoundPlayback());
		}
		IEnumerator _PlayFoundPlayback(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.ShowTutorialResourcesSection(true);
			_api.subtitles.PlayWithAudioEffect("tutorialPlayback");
			float timer = 0;
			while(timer <= 9.8f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// Bottles are unlocked only after the playback line's wait.
			UnlockAllBottles();
			_api.UI.hudDisplay.ShowTargetObjective("objcollectstock");
			if(bottlePickups != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				Vector3 closestPos = Vector3.zero;
				for(int i = 0; i < bottlePickups.Length; i++){
					if(bottlePickups[i] != null){
						MapNode node = _api.mapgen.GetMapNode(bottlePickups[i].transform.position);
						if(node != null){
							// Pickups whose position maps to no node are skipped. The rest qualify
							// unless their node is a room node inside the monster's room, and the
							// nearest qualifying one by straight-line distance gets the flag.
							if(node.type != NodeType.Room || (node.type == NodeType.Room && node.containedInRoom != monsterRoom)){
								dist = Vector3.Distance(_api.localPlayerEntity.transform.position, bottlePickups[i].transform.position);
								if(dist < closest){
									closest = dist;
									closestPos = bottlePickups[i].transform.position;
								}
							}
						}
					}
				}
				_api.UI.hudDisplay.StartFlagObjective(closestPos);
			}
		}
		void PlayFindBottles(){
			StartCoroutine(_PlayFindBottles());
		}
		IEnumerator _PlayFindBottles(){
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.ShowTargetObjective("objuseability");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("ability", 5.0f);
		}
		void PlayBottlesToCast(){
			StartCoroutine(_PlayBottlesToCast());
		}
		IEnumerator _PlayBottlesToCast(){
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objuseability");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("ability", 5.0f);
		}
		void PlayUseAbility(){
			StartCoroutine(_PlayUseAbility());
		}
		IEnumerator _PlayUseAbility(){
			_api.UI.hudDisplay.HideAllMessageHintLine();
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objswapabilities");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("nextability", 5.0f);
		}
		void PlayOtherAbility(){
			StartCoroutine(_PlayOtherAbility());
		}
		IEnumerator _PlayOtherAbility(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.HideAllMessageHintLine();
			_api.subtitles.PlayWithAudioEffect("tutorialSwappedAbilities");
			float timer = 0;
			while(timer <= 5){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			UnlockAllKeys();
			_api.UI.hudDisplay.ShowTargetObjective("objcollectkey");
			if(keyPickups != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				Vector3 closestPos = Vector3.zero;
				for(int i = 0; i < keyPickups.Length; i++){
					if(keyPickups[i] != null){
						MapNode node = _api.mapgen.GetMapNode(keyPickups[i].transform.position);
						if(node != null){
							if(node.type != NodeType.Room || (node.type == NodeType.Room && node.containedInRoom != monsterRoom)){
								dist = Vector3.Distance(_api.localPlayerEntity.transform.position, keyPickups[i].transform.position);
								if(dist < closest){
									closest = dist;
									closestPos = keyPickups[i].transform.position;
								}
							}
						}
					}
				}
				_api.UI.hudDisplay.StartFlagObjective(closestPos);
			}
			// Saves with the DoneCutscenes section. Several later steps save the same way after
			// their flag is recorded.
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void PlayFindKey(){
			StartCoroutine(_PlayFindKey());
		}
		IEnumerator _PlayFindKey(){
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objunlockdoor");
			DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
			foreach(DoorController door in doors){
				// Flags the first door in search order that is locked, belongs to a normal room
				// and is neither the entry nor the exit.
				if(!door.isExitDoor && !door.isEntryDoor && door.isLocked && door.type == MapRoomType.NormalRoom){
					_api.UI.hudDisplay.StartFlagObjective(door.doorMeshTransform.position + Vector3.up * 15);
					//show flag above here
					break;
				}
			}
		}
		void PlayOpenDoor(){
			StartCoroutine(_PlayOpenDoor());
		}
		IEnumerator _PlayOpenDoor(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialDoor");
			float timer = 0;
			while(timer <= 5.5f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			UnlockAllChalks();
			_api.UI.hudDisplay.ShowTargetObjective("objcollectchlkbox");
			//show flag for closest chalk pickup
			if(chalkPickups != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				Vector3 closestPos = Vector3.zero;
				for(int i = 0; i < chalkPickups.Length; i++){
					if(chalkPickups[i] != null){
						MapNode node = _api.mapgen.GetMapNode(chalkPickups[i].transform.position);
						if(node != null){
							if(node.type != NodeType.Room || (node.type == NodeType.Room && node.containedInRoom != monsterRoom)){
								dist = Vector3.Distance(_api.localPlayerEntity.transform.position, chalkPickups[i].transform.position);
								if(dist < closest){
									closest = dist;
									closestPos = chalkPickups[i].transform.position;
								}
							}
						}
					}
				}
				_api.UI.hudDisplay.StartFlagObjective(closestPos);
			}
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void PlayFindChalk(){
			StartCoroutine(_PlayFindChalk());
		}
		IEnumerator _PlayFindChalk(){
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.ShowTargetObjective("objdoodle3times");
			_api.UI.hudDisplay.ShowMessageHintOntimer("doodle", 5.0f);
		}
		void PlayUseChalk(){
			StartCoroutine(_PlayUseChalk());
		}
		IEnumerator _PlayUseChalk(){
			_api.UI.hudDisplay.HideAllMessageHintLine();
			yield return new WaitForEndOfFrame();
			// Waits three end-of-frame points before showing the erase objective and its hint.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objerase3times");
			_api.UI.hudDisplay.ShowMessageHintOntimer("poperase", 5.0f);
		}
		void PlayEraseDoodle(){
			StartCoroutine(_PlayEraseDoodle());
		}
		IEnumerator _PlayEraseDoodle(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.HideAllMessageHintLine();
			_api.subtitles.PlayWithAudioEffect("tutorialChalkUse");
			float timer = 0;
			while(timer <= 5.5f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			UnlockAllChargePickup();
			_api.UI.hudDisplay.ShowTargetObjective("objcollectcharge");
			if(lensPickup != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				Vector3 closestPos = Vector3.zero;
				for(int i = 0; i < lensPickup.Length; i++){
					if(lensPickup[i] != null){
						MapNode node = _api.mapgen.GetMapNode(lensPickup[i].transform.position);
						if(node != null){
							if(node.type != NodeType.Room || (node.type == NodeType.Room && node.containedInRoom != monsterRoom)){
								dist = Vector3.Distance(_api.localPlayerEntity.transform.position, lensPickup[i].transform.position);
								if(dist < closest){
									closest = dist;
									closestPos = lensPickup[i].transform.position;
								}
							}
						}
					}
				}
				_api.UI.hudDisplay.StartFlagObjective(closestPos);
			}
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void PlayCharge(){
			StartCoroutine(_PlayCharge());
		}
		IEnumerator _PlayCharge(){
			yield return new WaitForEndOfFrame();
			// The flash is unlocked at the charge step. Setup does the same once "analyzeIntro" is
			// reached.
			_api.UI.hudDisplay.UnlockFlash();
			_api.UI.hudDisplay.ShowTargetObjective("objflashdisabletrap");
			if(_api.wallBlocks.Traps != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				Vector3 closestPos = Vector3.zero;
				// The nearest trap gets the flag. Traps get no map-node filter, so a trap in the
				// monster's room can be chosen.
				foreach(DeathtrapController trap in _api.wallBlocks.Traps){
					dist = Vector3.Distance(_api.localPlayerEntity.transform.position, trap.transform.position);
					if(dist < closest){
						closest = dist;
						closestPos = trap.transform.position;
					}
				}
				_api.UI.hudDisplay.StartFlagObjective(closestPos);
			}
		}
		void PlayFlashTrap(){
			StartCoroutine(_PlayFlashTrap());
		}
		IEnumerator _PlayFlashTrap(){
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objflashmannequin");
			if(_api.wallBlocks.Traps != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				Vector3 closestPos = Vector3.zero;
				// Only mannequins that are visible and pass the same map-node and monster-room
				// filter as the pickups can be chosen. The nearest one gets the flag.
				foreach(MannequinPoserController mee in _api.swarmManager.curMannequinPosers){
					if(mee.isManniVisible){
						MapNode node = _api.mapgen.GetMapNode(mee.transform.position);
						if(node != null){
							if(node.type != NodeType.Room || (node.type == NodeType.Room && node.containedInRoom != monsterRoom)){
								dist = Vector3.Distance(_api.localPlayerEntity.transform.position, mee.transform.position);
								if(dist < closest){
									closest = dist;
									closestPos = mee.transform.position;
								}
							}
						}
					}
				}
				_api.UI.hudDisplay.StartFlagObjective(closestPos);
			}
		}
		void PlayFlashManni(){
			StartCoroutine(_PlayFlashManni());
		}
		IEnumerator _PlayFlashManni(){
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ShowTargetObjective("objflashmemoryblock");
			if(_api.wallBlocks.Blocks != null){
				// Flags only the first block and asks wallBlocks to place that block again.
				foreach(MemoryBlockLogic mem in _api.wallBlocks.Blocks){
					_api.UI.hudDisplay.StartFlagObjective(mem.transform.position);
					_api.wallBlocks.AskForNewPlacement(mem);
					break;
				}
			}
		}
		void PlayFlashWall(){
			StartCoroutine(_PlayFlashWall());
		}
		IEnumerator _PlayFlashWall(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialFlashMenu");
			float timer = 0;
			while(timer <= 7.5f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("objviewitem");
			yield return new WaitForSeconds(2.0f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("wakeup", 5.0f);
		}
		void AnalyzedIntro(){
			StartCoroutine(_AnalyzeIntro());
		}
		IEnumerator _AnalyzeIntro(){
			// Waits until the player is unpaused before finishing the old objective, and checks
			// again before the voice line.
			while(_api.localPlayer.paused){
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			while(_api.localPlayer.paused){
				yield return new WaitForEndOfFrame();
			}
			_api.subtitles.PlayWithAudioEffect("tutorialAnalyzeIntro");
			float timer = 0;
			while(timer <= 7){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("objanalyzedoll");
			Vector3 flagLocation = Vector3.zero;
			if(analyzedController != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				for(int i = 0; i < analyzedController.Length; i++){
					if(analyzedController[i] != null){
						// Each scanner gets the "doll" check, but only MONSTER-type scanners
						// outside the monster room count as flag targets. The nearest of those
						// gets the flag.
						analyzedController[i].TutorialEnableCheck("doll");
						if(analyzedController[i].primeType == DetectionTypes.MONSTER_1
						||analyzedController[i].primeType == DetectionTypes.MONSTER_2
						||analyzedController[i].primeType == DetectionTypes.MONSTER_3
						||analyzedController[i].primeType == DetectionTypes.MONSTER_4
						||analyzedController[i].primeType == DetectionTypes.MONSTER_5
						||analyzedController[i].primeType == DetectionTypes.MONSTER_6
						||analyzedController[i].primeType == DetectionTypes.MONSTER_7
						||analyzedController[i].primeType == DetectionTypes.MONSTER_8
						||analyzedController[i].primeType == DetectionTypes.MONSTER_9
						||analyzedController[i].primeType == DetectionTypes.MONSTER_10
						||analyzedController[i].primeType == DetectionTypes.MONSTER_11){
							MapNode node = _api.mapgen.GetMapNode(analyzedController[i].transform.position);
							if(node != null){
								if(node.type != NodeType.Room || (node.type == NodeType.Room && node.containedInRoom != monsterRoom)){
									dist = Vector3.Distance(_api.localPlayerEntity.transform.position, analyzedController[i].transform.position);
									if(dist < closest){
										closest = dist;
										flagLocation = analyzedController[i].transform.position;
									}
								}
							}
						}
					}
				}
			}
			// If no target was found, the flag location stays at zero and the doll step is
			// requested at once. The cooldown from recording "analyzeIntro" passed long ago, so
			// the call goes through and the prerequisite is already set.
			if(flagLocation != Vector3.zero){
				_api.UI.hudDisplay.StartFlagObjective(flagLocation);
			}
			else {
				PlayTutorialSequence("analyzeDoll");
			}
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void AnalyzedDoll(){
			StartCoroutine(_AnalyzedDoll());
		}
		IEnumerator _AnalyzedDoll(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialAnalyzeDoll");
			float timer = 0;
			while(timer <= 6){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("objanalyzetrap");
			Vector3 flagLocation = Vector3.zero;
			if(analyzedController != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				for(int i = 0; i < analyzedController.Length; i++){
					if(analyzedController[i] != null){
						analyzedController[i].TutorialEnableCheck("trap");
						if(analyzedController[i].primeType == DetectionTypes.TRAP_1
						||analyzedController[i].primeType == DetectionTypes.TRAP_2
						||analyzedController[i].primeType == DetectionTypes.TRAP_3
						||analyzedController[i].primeType == DetectionTypes.TRAP_4
						||analyzedController[i].primeType == DetectionTypes.TRAP_5
						||analyzedController[i].primeType == DetectionTypes.TRAP_6
						||analyzedController[i].primeType == DetectionTypes.TRAP_7
						||analyzedController[i].primeType == DetectionTypes.TRAP_8
						||analyzedController[i].primeType == DetectionTypes.TRAP_9
						||analyzedController[i].primeType == DetectionTypes.TRAP_10
						||analyzedController[i].primeType == DetectionTypes.TRAP_11){
							// Trap scanners are chosen by distance alone, with no map-node filter.
							// If none exist, the trap step is requested at once.
							dist = Vector3.Distance(_api.localPlayerEntity.transform.position, analyzedController[i].transform.position);
							if(dist < closest){
								closest = dist;
								flagLocation = analyzedController[i].transform.position;
							}
						}
					}
				}
			}
			if(flagLocation != Vector3.zero){
				_api.UI.hudDisplay.StartFlagObjective(flagLocation);
			}
			else {
				PlayTutorialSequence("analyzeTrap");
			}
		}
		void AnalyzedTrap(){
			StartCoroutine(_AnalyzedTrap());
		}
		IEnumerator _AnalyzedTrap(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialAnalyzeTrap");
			float timer = 0;
			while(timer <= 6){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("objanalyzeman");
			Vector3 flagLocation = Vector3.zero;
			int pickPos = 0;
			// Looks up the scanners again so that mannequin scanners spawned since setup are
			// included.
			analyzedController = _api.mapgen.mapRootTransform.GetComponentsInChildren<DetectiveScanController>(true);
			if(analyzedController != null){
				float closest = float.PositiveInfinity;
				float dist = 0;
				for(int i = 0; i < analyzedController.Length; i++){
					if(analyzedController[i] != null){
						analyzedController[i].TutorialEnableCheck("manni");
						if(analyzedController[i].primeType == DetectionTypes.MANNI_1 
						|| analyzedController[i].primeType == DetectionTypes.MANNI_2
						|| analyzedController[i].primeType == DetectionTypes.MANNI_3
						|| analyzedController[i].primeType == DetectionTypes.MANNI_4
						|| analyzedController[i].primeType == DetectionTypes.MANNI_5
						|| analyzedController[i].primeType == DetectionTypes.MANNI_6
						|| analyzedController[i].primeType == DetectionTypes.MANNI_7
						|| analyzedController[i].primeType == DetectionTypes.MANNI_8
						|| analyzedController[i].primeType == DetectionTypes.MANNI_9
						|| analyzedController[i].primeType == DetectionTypes.MANNI_10
						|| analyzedController[i].primeType == DetectionTypes.MANNI_11
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_1
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_2
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_3
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_4
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_5
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_6
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_7
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_8
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_9
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_10
						|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_11){
							// Only scanners active in the hierarchy qualify. pickPos records the
							// index of the nearest one, so manniScan can point at the scanner that
							// was flagged.
							if(analyzedController[i].gameObject.activeInHierarchy){
								MapNode node = _api.mapgen.GetMapNode(analyzedController[i].transform.position);
								if(node != null){
									if(node.type != NodeType.Room || (node.type == NodeType.Room && node.containedInRoom != monsterRoom)){
										dist = Vector3.Distance(_api.localPlayerEntity.transform.position, analyzedController[i].transform.position);
										if(dist < closest){
											closest = dist;
											flagLocation = analyzedController[i].transform.position;
											pickPos = i;
										}
									}
								}
							}
						}
					}
				}
			}
			if(flagLocation != Vector3.zero){
				_api.UI.hudDisplay.StartFlagObjective(flagLocation);
				manniScan = analyzedController[pickPos];
			}
		}
		public void ManniFlashCheck(DetectiveScanController target){
			// Acts only in the tutorial, between the trap and mannequin milestones, and only when
			// the flashed scanner is the one currently flagged.
			if(_api.mapgen.isTutorial 
			&& _api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeTrap") 
			&& !_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeManni") 
			&& manniScan != null 
			&& manniScan == target){
				Vector3 flagLocation = Vector3.zero;
				analyzedController = _api.mapgen.mapRootTransform.GetComponentsInChildren<DetectiveScanController>(true);
				if(analyzedController != null){
					float closest = float.PositiveInfinity;
					float dist = 0;
					for(int i = 0; i < analyzedController.Length; i++){
						if(analyzedController[i] != null){
							if(analyzedController[i].primeType == DetectionTypes.MANNI_1 
							|| analyzedController[i].primeType == DetectionTypes.MANNI_2
							|| analyzedController[i].primeType == DetectionTypes.MANNI_3
							|| analyzedController[i].primeType == DetectionTypes.MANNI_4
							|| analyzedController[i].primeType == DetectionTypes.MANNI_5
							|| analyzedController[i].primeType == DetectionTypes.MANNI_6
							|| analyzedController[i].primeType == DetectionTypes.MANNI_7
							|| analyzedController[i].primeType == DetectionTypes.MANNI_8
							|| analyzedController[i].primeType == DetectionTypes.MANNI_9
							|| analyzedController[i].primeType == DetectionTypes.MANNI_10
							|| analyzedController[i].primeType == DetectionTypes.MANNI_11
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_1
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_2
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_3
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_4
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_5
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_6
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_7
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_8
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_9
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_10
							|| analyzedController[i].primeType == DetectionTypes.MANNI_PENALTY_11){
								// There is no distance test and no break, so the last active
								// mannequin scanner in array order, other than the flashed one,
								// becomes the new target. With none, the flag and manniScan stay
								// as they were.
								if(analyzedController[i].gameObject.activeInHierarchy && target != analyzedController[i]){
									flagLocation = analyzedController[i].transform.position;
									manniScan = analyzedController[i];
								}
							}
						}
					}
				}
				if(flagLocation != Vector3.zero){
					_api.UI.hudDisplay.StartFlagObjective(flagLocation);
				}
			}
		}
		void AnalyzedManni(){
			StartCoroutine(_AnalyzedManni());
		}
		IEnumerator _AnalyzedManni(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialmanni");
			float timer = 0;
			while(timer <= 8){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// The Manni swarm is switched on here. Setup only switches it on once "analyzedAll" is
			// reached.
			_api.swarmManager.EnableManni();
			_api.UI.hudDisplay.ShowTargetObjective("objanalyzememblock");
			Vector3 flagLocation = Vector3.zero;
			if(analyzedController != null){
				for(int i = 0; i < analyzedController.Length; i++){
					if(analyzedController[i] != null){
						analyzedController[i].TutorialEnableCheck("wall");
					}
				}
			}
			// The first memory block gets the flag. If the collection is empty, the location stays
			// at zero and no flag is started.
			foreach(MemoryBlockLogic mem in _api.wallBlocks.Blocks){
				flagLocation = mem.transform.position;
				break;
			}
			if(flagLocation != Vector3.zero){
				_api.UI.hudDisplay.StartFlagObjective(flagLocation);
			}
		}
		void AnalyzedWall(){
			StartCoroutine(_AnalyzedWall());
		}
		IEnumerator _AnalyzedWall(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialAnalyzeWall");
			float timer = 0;
			while(timer <= 10.5f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// After the voice wait, one more frame passes and any flag is cleared again before the
			// objective. The wake-up hint follows 3 seconds later.
			yield return new WaitForEndOfFrame();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.ShowTargetObjective("objviewscanned");
			yield return new WaitForSeconds(3);
			_api.UI.hudDisplay.ShowMessageHintOntimer("wakeup", 5.0f);
		}
		void AnalyzedMenu(){
			StartCoroutine(_AnalyzedMenu());
		}
		IEnumerator _AnalyzedMenu(){
			while(_api.localPlayer.paused){
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.FinishObjective();
			while(_api.localPlayer.paused){
				yield return new WaitForEndOfFrame();
			}
			_api.subtitles.PlayWithAudioEffect("tutorialAnalyzedAll");
			float timer = 0;
			while(timer <= 12){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("findescape");
			DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
			foreach(DoorController door in doors){
				if(door.isExitDoor){
					// Flags the first exit door found, 15 units above its mesh.
					_api.UI.hudDisplay.StartFlagObjective(door.doorMeshTransform.position + Vector3.up * 15);
					//show flag above here
					break;
				}
			}
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void PlayEndLocked(){
			StartCoroutine(_PlayEndLocked());
		}
		IEnumerator _PlayEndLocked(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialendlocked");
			float timer = 0;
			while(timer <= 10.0f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("puzzleroom");
			DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
			foreach(DoorController door in doors){
				if(door.type == MapRoomType.PuzzleRoom){
					_api.UI.hudDisplay.StartFlagObjective(door.doorMeshTransform.position + Vector3.up * 15);
					//show flag above here
					break;
				}
			}
		}
		void PlayPuzzleLocked(){
			StartCoroutine(_PlayPuzzleLocked());
		}
		IEnumerator _PlayPuzzleLocked(){
			_api.subtitles.PlayWithAudioEffect("tutorialpuzzlelocked");
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			float timer = 0;
			while(timer <= 12.6f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// Sight swap is unlocked and the full HUD shown only after the puzzle-locked line. The
			// focus hint comes 2 seconds after the objective.
			_api.abilities.sightSwap.UnlockSightswap();
			_api.UI.hudDisplay.ShowDefaultGUISection();
			_api.UI.hudDisplay.ShowTargetObjective("objfocus");
			yield return new WaitForSeconds(2);
			_api.UI.hudDisplay.ShowMessageHintOntimer("promptfocus", 5.0f);
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void PlaySightSwap(){
			StartCoroutine(_PlaySightSwap());
		}
		IEnumerator _PlaySightSwap(){
			// Locks sight swap and blocks tracking while the line plays. After 1 second plus 11
			// seconds of unpaused time, scanDelay is released so _PlayScanned can go on.
			scanDelay = true;
			_api.progressData.tutorialState.trackingBlock = true;
			_api.UI.hudDisplay.HideAllMessageHintLine();
			_api.abilities.sightSwap.LockSightswap();
			_api.UI.hudDisplay.ShowDefaultGUISection();
			// Recordings are shown as soon as this step starts, before setup's "unfocus" check
			// would show them.
			UnlockRecordings();
			float timer = 0;
			while(timer <= 1f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.subtitles.PlayWithAudioEffect("tutorialsightswap");
			_api.UI.hudDisplay.ShowTargetObjective("scanformemory");
			_api.UI.hudDisplay.ShowMessageHintOntimer("focus", 5.0f);
			timer = 0;
			while(timer <= 11.0f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			scanDelay = false;
		}
		void PlayScanned(){
			// Stores the coroutine before starting it, so a second call while it waits is ignored.
			if(scanIEnu == null){
				scanIEnu = _PlayScanned();
				StartCoroutine(scanIEnu);
			}
		}
		IEnumerator _PlayScanned(){
			_api.UI.hudDisplay.FinishObjective();
			// If the scan happens during the sight-swap line, this waits for scanDelay to turn
			// false before unlocking sight swap again.
			while(scanDelay){
				yield return new WaitForEndOfFrame();
			}
			_api.abilities.sightSwap.UnlockSightswap();
			_api.UI.hudDisplay.ShowTargetObjective("objunfocus");
			yield return new WaitForSeconds(1.5f);
			_api.UI.hudDisplay.ShowMessageHintOntimer("returnsightswap", 5.0f);
			scanIEnu = null;
		}
		void PlayUnfocused(){
			StartCoroutine(_PlayUnfocused());
		}
		IEnumerator _PlayUnfocused(){
			_api.UI.hudDisplay.HideAllMessageHintLine();
			yield return new WaitForEndOfFrame();
			_api.subtitles.PlayWithAudioEffect("tutorialunfocus");
			// Releases the monster and triggers an immediate chase through cornerScares. Tracking
			// is unblocked and progress saved right after.
			UnlockMonster();
			_api.cornerScares.DoEmilyChaseImmediately();
			_api.UI.hudDisplay.ShowTargetObjective("collectmemories");
			_api.progressData.tutorialState.trackingBlock = false;
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void PlayKickTracking(){
			_api.subtitles.PlayWithAudioEffect("tutorialkicked");
		}
		
		void PlayCannister(){
			StartCoroutine(_PlayCannister());
		}
		IEnumerator _PlayCannister(){
			_api.subtitles.PlayWithAudioEffect("tutorialpickupfilmcanister");
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.ShowRecordingsSection(true);
			float timer = 0;
			while(timer <= 9.5f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("cannister");
			if(stations != null){
				// Does the same station choice as setup's findMemory block: the nearest Purified
				// station, or else the first enabled station that is not disabled.
				RecordingStationController _station = stations.Where(t=>t.processType == RecordingProcessedState.Purified).OrderBy(t=> Vector3.Distance(t.transform.position, _api.localPlayerEntity.transform.position)).FirstOrDefault();
				if (_station) {
					_station.GiveAttention();
					_station.EnableInteractivity();
					if(!_station.isDisabled){
						_api.UI.hudDisplay.StartFlagObjective(_station.transform.position + Vector3.up * 15);
					}
				} else {
					foreach(RecordingStationController st in stations){
						st.EnableInteractivity();
						if(!st.isDisabled){
							_api.UI.hudDisplay.StartFlagObjective(st.transform.position + Vector3.up * 15);
							break;
						}
					}
				}
			}
		}
		void PlayStation(){
			StartCoroutine(_PlayStation());
		}
		IEnumerator _PlayStation(){
			_api.subtitles.PlayWithAudioEffect("tutorialstation");
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			float timer = 0;
			while(timer <= 3.5f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
		}
		void PlayReturnStation(){
			StartCoroutine(_PlayReturnStation());
		}
		IEnumerator _PlayReturnStation(){
			_api.subtitles.PlayWithAudioEffect("tutorialreturnstation");
			// Skipped once "returnStation" is recorded, so the return prompt does not overwrite a
			// later objective. The point is 20 units above the location registered through
			// SetStationLocationUsed.
			if(!_api.progressData.tutorialState.tutorialFlagsReached.Contains("returnStation")){
				_api.UI.hudDisplay.ShowTargetObjective("returnstation");
				_api.UI.hudDisplay.StartFlagObjective(stationLocation + Vector3.up * 20);
			}
			yield return new WaitForEndOfFrame();
		}
		void PlayResumeSearch(){
			StartCoroutine(_PlayResumeSearch());
		}
		IEnumerator _PlayResumeSearch(){
			_api.subtitles.PlayWithAudioEffect("tutorialresumesearch");
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			float timer = 0;
			while(timer <= 14){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// After the resume line, every station loses its attention marker and becomes
			// interactive.
			if(stations != null){
				foreach(RecordingStationController st in stations){
					st.TakeAttention();
					st.EnableInteractivity();
				}
			}
			_api.UI.hudDisplay.ShowTargetObjective("resumesearch");
			_api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
		}
		void PlayPuzzleReady(){
			StartCoroutine(_PlayPuzzleReady());
		}
		IEnumerator _PlayPuzzleReady(){
			_api.subtitles.PlayWithAudioEffect("tutorialpuzzleready");
			_api.UI.hudDisplay.FinishObjective();
			float timer = 0;
			while(timer <= 8f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("unlockpuzzle");
			DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
			foreach(DoorController door in doors){
				if(door.type == MapRoomType.PuzzleRoom){
					// Flags the first puzzle-room door, 15 units above its mesh.
					_api.UI.hudDisplay.StartFlagObjective(door.doorMeshTransform.position + Vector3.up *15);
					break;
				}
			}
		}
		void PlayPuzzleStart(){
			StartCoroutine(_PlayPuzzleStart());
		}
		IEnumerator _PlayPuzzleStart(){
			_api.subtitles.PlayWithAudioEffect("tutorialpuzzlestart");
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			float timer = 0;
			while(timer <= 8.5f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("puzzlestart");
			PuzzleController puz = GameObject.FindObjectOfType<PuzzleController>();
			if(puz != null){
				// Switches the puzzle reveal on with false after the start line. Setup does the
				// same on reload.
				puz.ActivateReveal(false);
			}
		}
		void PlayPuzzleBeacon(){
			_api.subtitles.PlayWithAudioEffect("tutorialpuzzlebeacon");
		}
		void PlayPuzzleFirst(){
			_api.subtitles.PlayWithAudioEffect("tutorialpuzzlefirst");
		}
		void PlayPuzzleDone(){
			StartCoroutine(_PlayPuzzleDone());
		}
		IEnumerator _PlayPuzzleDone(){
			_api.UI.hudDisplay.FinishObjective();
			_api.subtitles.PlayWithAudioEffect("tutorialpuzzledone");
			float timer = 0;
			while(timer <= 5.8f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("masterkey");
			//show flag for this key
			MasterKeyController mk = GameObject.FindObjectOfType<MasterKeyController>();
			if(mk != null){
				// This flag call takes the key's Transform rather than a position.
				_api.UI.hudDisplay.StartFlagObjective(mk.transform);
			}
		}
		void PlayMasterKey(){
			StartCoroutine(_PlayMasterKey());
		}
		IEnumerator _PlayMasterKey(){
			_api.subtitles.PlayWithAudioEffect("tutorialmasterkey");
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			float timer = 0;
			while(timer <= 9.8f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("headbacktodressing");
			DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
			foreach(DoorController door in doors){
				if(door.isExitDoor){
					_api.UI.hudDisplay.StartFlagObjective(door.doorMeshTransform.position + Vector3.up * 15);
					//show flag above here
					break;
				}
			}
		}
		void PlayLevelEnd(){
			StartCoroutine(_PlayLevelEnd());
		}
		IEnumerator _PlayLevelEnd(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			float timer = 0;
			// Waits 2 seconds before the level-end line and 10 more after it, both counted only
			// while unpaused.
			while(timer <= 2){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.subtitles.PlayWithAudioEffect("tutoriallevelend");
			timer = 0;
			while(timer <= 10){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("editscript");
			//Show flag to Dressing Room recording table
			if(profiler != null){
				_api.UI.hudDisplay.StartFlagObjective(profiler.transform.position);
			}
			// Unlocks the profiler with sound; the call does nothing if no profiler was
			// registered.
			UnlockProfiler(true);
		}
		void PlayProfiler(){
		}
		void PlayCleanup(){
			_api.UI.hudDisplay.FinishObjective();
			_api.UI.hudDisplay.ClearFlagObjective();
			// Finishing the profiler clears the objective and flag and stops all subtitle audio.
			_api.subtitles.StopAllAudio();
		}
		void PlayTreasureEnter(){
			StartCoroutine(_PlayTreasureEnter());
		}
		IEnumerator _PlayTreasureEnter(){
			_api.subtitles.PlayWithAudioEffect("tutorialtreasureenter");
			float timer = 0;
			while(timer <= 7f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// Records the flag itself after 7 seconds of unpaused time, because the
			// "treasureEnter" case leaves it unrecorded. It then clears the guard and starts the
			// treasure room's sequence if one was registered.
			_api.progressData.tutorialState.tutorialFlagsReached.Add("treasureEnter");
			treasureEnterPlaying = false;
			if(treasureRoom != null){
				treasureRoom.EnableSequence();
			}
		}
		void PlayTreasureLightStep(){
			_api.subtitles.PlayWithAudioEffect("tutorialtreasurelight");
		}
		void PlayTreasurePass(){
			_api.subtitles.PlayWithAudioEffect("tutorialtreasurepass");
		}
		void PlayTreasureFail(){
			_api.subtitles.PlayWithAudioEffect("tutorialtreasurefail");
		}
		void PlayDeath(){
			// The line plays after a delay of 2 passed to the subtitle system.
			_api.subtitles.PlayWithAudioEffectWithDelay("rose-death-retry-0", 2);
		}
		void PlayNewStations(){
			_api.subtitles.PlayWithAudioEffect("newstations");
		}
		void PlayLevelUp(){
			_api.subtitles.PlayWithAudioEffect("levelUp");
		}
        void PlayChase()
        {
            _api.subtitles.PlayWithAudioEffect("tutorialchase");
        }
        void PlayManniCurse(){
			_api.subtitles.PlayWithAudioEffect("tutorialManniCurse");
		}
		void PlayProfile(){
			StartCoroutine(_PlayProfile());
		}
		IEnumerator _PlayProfile(){
			float timer = 0;
			while(timer <= 1f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			// Plays after 1 second of unpaused time. After 4.6 more seconds the recorder that
			// setup disabled becomes interactive and is flagged one unit below its position.
			_api.subtitles.PlayWithAudioEffect("tutorialprofile");
			timer = 0;
			while(timer <= 4.6f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("exposeit");
			//show que
			if(dressingRecorder != null){
				dressingRecorder.EnableInteractivity();
				_api.UI.hudDisplay.StartFlagObjective(dressingRecorder.transform.position + Vector3.down);
			}

		}
		void PlayBandage(){
			// Picking up the reveal clears the current flag and objective. "revealIt" then needs
			// this flag before it plays.
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.FinishObjective();
		}
		void PlayExpose(){
			StartCoroutine(_PlayExpose());
		}
		IEnumerator _PlayExpose(){
			float timer = 0;
			while(timer <= 1f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.subtitles.PlayWithAudioEffect("tutorialexpose");
			timer = 0;
			while(timer <= 5.2f){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			DoorController[] doors = GameObject.FindObjectsOfType<DoorController>();
			foreach(DoorController door in doors){
				if(door.isExitDoor){
					_api.UI.hudDisplay.StartFlagObjective(door.doorMeshTransform.position + Vector3.up * 15);
					//show flag above here
					break;
				}
			}
			_api.UI.hudDisplay.ShowTargetObjective("headbackcutting");
			// After the expose line the exit door is flagged and collapsingLock is released.
			_api.progressData.tutorialState.collapsingLock = false;
		}
		void PlayEscape(){
			_api.subtitles.PlayWithAudioEffect("tutorialescape");
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.FinishObjective();
			// The line plays and the HUD clears at once. The coroutine holds the projector unlock
			// back for 20 seconds of unpaused time.
			StartCoroutine(_PlayEscape());
		}
		IEnumerator _PlayEscape(){
			float timer = 0;
			while(timer <= 20){
				if(!_api.localPlayer.paused){
					timer += Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}
			_api.UI.hudDisplay.ShowTargetObjective("editmemories");
			//show flag
			if(projector != null){
				_api.UI.hudDisplay.StartFlagObjective(projector.transform.position);
			}
			// Unlocks the projector with sound; the call does nothing if no projector was
			// registered.
			UnlockProjector(true);
		}
		void PlayMemories(){
			// Submitting in the movie editor only clears the flag and objective.
			_api.UI.hudDisplay.ClearFlagObjective();
			_api.UI.hudDisplay.FinishObjective();
		}
		#endregion
	}
}

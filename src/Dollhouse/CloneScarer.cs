/*
 * Runs timed single-player scares in the early levels. Update waits out a global cooldown, picks a
 * random eligible scare type and runs it as one coroutine held in _scareProgression, and no new
 * scare is picked until that coroutine clears the reference. Per-type timestamps in
 * lastDoneScareTime, indexed by the enum's integer value, add a longer per-type cooldown. Pauses,
 * safe rooms and chase sequences push both kinds of timestamp forward so cooldowns do not run down
 * then. Level events from DollhouseAPI spawn the hidden Emily unit and an inactive mannequin on
 * load, reset timers on entry, stop the running scare on exit and destroy the mannequin on unload.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using Dollhouse.AI;

namespace Dollhouse
{
    /// <summary>
    /// Member order matters: each value's integer is used as an index into lastDoneScareTime, which
    /// Awake fills with one slot per value.
    /// </summary>
    public enum CornerScareType { BehindDoor, Corner, FarHall, EmilyChase }

    public class CornerScaresController : MonoBehaviour
    {
        /// <summary>
        /// Pushes the global and per-type timestamps to now plus offset, so the next scare waits
        /// offset plus nextScareWaitDuration seconds. Slots still at -1 (type never run) are left
        /// alone, so those types stay eligible as soon as the global cooldown passes.
        /// </summary>
        public void ResetTimes(float offset = 0) {
            lastExecutedScareTime = Time.time + offset;
            for (int i = 0; i < lastDoneScareTime.Count; i++) {
                if (lastDoneScareTime[i] > 0) {
                    lastDoneScareTime[i] = Time.time + offset;
                }
            }
        }

		[SerializeField]
        private GameObject cornerMannequinPrefab;
		[SerializeField]
		private AudioClip scareClip;

        private DollhouseAPI _api;
		/// <summary>
		/// Time.time when the last scare started or ended; Update compares it with
		/// nextScareWaitDuration to gate any new scare.
		/// </summary>
		private float lastExecutedScareTime;
        [SerializeField, Range(1, 360)]
        private float nextScareWaitDuration = 30;

        [SerializeField]
        private List<CornerScareType> whiteList = new List<CornerScareType>();

        [SerializeField]
        List<string> sfxEmilySpawned = new List<string> ();
        [SerializeField]
        List<string> sfxEmilyDespawned = new List<string> ();
        [SerializeField]
        List<string> sfxEmilyCloseby = new List<string> ();
        [SerializeField]
        List<string> sfxEmilyCaught = new List<string> ();

        /// <summary>
        /// The running scare coroutine, or null. Update picks a new scare only while it is null,
        /// and each scare sets it back to null at its end.
        /// </summary>
        IEnumerator _scareProgression;
        
        private List<CornerScareType> availableScares = new List<CornerScareType>();
        /// <summary>
        /// Per-type Time.time of the last completion, indexed by (int)CornerScareType; -1 means
        /// never run, which skips the per-type cooldown.
        /// </summary>
        private List<float> lastDoneScareTime = new List<float>();

		/// <summary>
		/// Mannequin used by the far-hall scare: created inactive in Setup and destroyed in
		/// CleanUp. Update does nothing while it is null.
		/// </summary>
		private EmilyController cornerInstance;

        private bool locked = false;
        /// <summary>
        /// Lock corner scares for cutscene etc.
        /// </summary>
        public void Lock() {
            locked = true;
        }

        /// <summary>
        /// Unlock corner scares from script
        /// </summary>
        public void Unlock() {
            locked = false;
            // With no offset, the next scare waits a full nextScareWaitDuration after unlocking
            // instead of firing at once.
            ResetTimes();
        }

        void Awake () 
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.LevelLoadEndEvent += Setup;
            _api.LevelEnterEvent += OnLevelEnter;
            _api.LevelExitEvent += OnLevelExit;
            _api.LevelUnloadProcessEvent += CleanUp;

            // One -1 per enum value, so every type starts as never run.
            foreach(CornerScareType cornerScare in System.Enum.GetValues(typeof(CornerScareType))) {
                lastDoneScareTime.Add(-1);
            }

            _api.cornerScares = this;
        }

        MonsterAIController emilyInstance;
        public void Setup()
        {
            // Same level conditions that Update checks: nothing is created in multiplayer, from
            // level 12 on, or outside the starting chapter, so emilyInstance and cornerInstance
            // stay null there.
            if (!_api.gameManager.IsSinglePlayer || _api.progressData.curLevel >= 12 || !_api.mapgen.isStartingChapter)
                return;
            // Emily is added to the swarm on load and hidden at once; EmilyChase later teleports
            // and shows her.
            emilyInstance = _api.swarmManager.AddEmily();
            emilyInstance.HideUnit(0.25f);
            if (cornerMannequinPrefab != null) {
                GameObject go = GameObject.Instantiate(cornerMannequinPrefab);
                cornerInstance = go.GetComponent<EmilyController>();
                // Kept inactive until HallScare places and shows it.
                go.SetActive(false);
            }
        }
        public void CleanUp()
        {
            if (!_api.gameManager.IsSinglePlayer)
                return;
            if(cornerInstance != null)
                Destroy(cornerInstance.gameObject);
        }
        public void OnLevelEnter()
        {
            if (!_api.gameManager.IsSinglePlayer)
                return;
            if(emilyInstance)
                emilyInstance.HideUnit(0.25f);
            // With offset 30 and the default 30 s wait, the first scare can start only about 60 s
            // after entering, because Time.time - (enter + 30) must exceed 30.
            ResetTimes(30);
        }
        public void OnLevelExit()
        {
            if (!_api.gameManager.IsSinglePlayer)
                return;
            // Stopping the coroutine skips the scare's own ending, so the reference is cleared
            // here to let Update pick again; timestamps are not refreshed here, but OnLevelEnter
            // resets them.
            if (_scareProgression != null) {
                StopCoroutine(_scareProgression);
                _scareProgression = null;
            }
            if (emilyInstance)
                emilyInstance.HideUnit(0.25f);
        }
        void Update()
        {
            // If outside game, or during a transition.
            if (_api.exitedLevel || !_api.levelStarted || locked)
                return;
            if (_api.progressData.curLevel >= 12 || !_api.mapgen.isStartingChapter) // Emily doesnt appear in these levels
                return;
            if (!_api.gameManager.IsSinglePlayer || cornerInstance == null)
                return;
            // No scares while the player is being killed, can kill a monster, is swapped or is
            // dead.
            if (_api.swarmManager.IsInPlayerKilling || _api.swarmManager.CanPlayerKillMonster || _api.localPlayer.swapped || _api.gameManager.IsDead)
                return;

            // By operator precedence, the pause check needs global pausing enabled, while the safe
            // room or a chase sequence is enough on its own. Adding deltaTime each frame moves
            // every timestamp forward, so time spent here does not count toward any cooldown.
            if (_api.enableGlobalPausing && _api.localPlayer.paused || _api.inSafeRoom || _api.swarmManager.inChaseSequence) {
                lastExecutedScareTime += Time.deltaTime;
                for (int i = 0; i < lastDoneScareTime.Count; i++) {
                    if (lastDoneScareTime[i] > 0) {
                        lastDoneScareTime[i] += Time.deltaTime;
                    }
                }
            }

            // Global gate: with nextScareWaitDuration 30 and the last scare at t=100, a pick
            // happens only after t=130, and only when no scare is running.
            if (_scareProgression == null && (Time.time - lastExecutedScareTime) > nextScareWaitDuration) {
                availableScares.Clear();
                foreach (CornerScareType cornerScare in System.Enum.GetValues(typeof(CornerScareType))) {

                    if (!whiteList.Contains(cornerScare))
                        continue;

                    // BehindDoor is held back while the focused monster is doing an Alice scare.
                    if(cornerScare == CornerScareType.BehindDoor && _api.swarmManager.focus.scareType == MonsterScareType.Alice && _api.swarmManager.focus.DoingScare)
                        continue;

                    // The per-type cooldown is twice the global one: with 30 s, the same type can
                    // repeat only after 60 s, while never-run types (-1) qualify at once.
                    if (lastDoneScareTime[(int)cornerScare] < 0 || (Time.time - lastDoneScareTime[(int)cornerScare]) > (nextScareWaitDuration * 2)) {
                        availableScares.Add(cornerScare);
                    }
                }

                // With nothing eligible, the global timestamp stays unchanged, so this check
                // repeats every frame until a type's cooldown runs out.
                if (availableScares.Count == 0)
                    return;

                // Uniform pick among the eligible types; Random.Range with int bounds excludes the
                // upper bound.
                switch (availableScares[Random.Range(0, availableScares.Count)]) {
                    case CornerScareType.BehindDoor:
                        _scareProgression = DoorScare();
                        break;
                    case CornerScareType.FarHall:
                        _scareProgression = HallScare();
                        break;
                    case CornerScareType.Corner:
                        _scareProgression = CornerScare();
                        break;
                    case CornerScareType.EmilyChase:
                        _scareProgression = EmilyChase();
                        break;
                }

                // StartCoroutine runs the scare up to its first yield before returning, so a scare
                // that ends without yielding has already cleared _scareProgression by now; the
                // line below restarts the global cooldown from the start time.
                StartCoroutine(_scareProgression);
                lastExecutedScareTime = Time.time;
            }
        }
        IEnumerator DoorScare() {
            lastDoneScareTime[(int)CornerScareType.BehindDoor] = Time.time;
            lastExecutedScareTime = Time.time;
            _scareProgression = null;
            yield break;
        }
        IEnumerator HallScare()
        {
            // Candidates are nodes visible from the player's node that are at least 5 block units
            // from the camera, are halls and lie within 45 degrees of the view direction, so the
            // mannequin appears far down a hall the player faces.
            MapNode localNode = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);

            List<Transform> spawnedPositions = new List<Transform>();
            foreach (MapNodeModelController mapNodeView in localNode.visibleNodes) {

                if (Vector3.Distance(mapNodeView.transform.position, _api.optimizer.PerspectivePosition) < (_api.mapgen.MapBlockUnit * 5f))
                    continue;
                
                if (_api.mapgen.GetMapNode(mapNodeView.transform.position).type != NodeType.Hall)
                    continue;

                Vector3 relativeDirection = (mapNodeView.transform.position - _api.optimizer.PerspectivePosition);

                if (Vector3.Angle(relativeDirection, _api.optimizer.PerspectiveDirection) < (45))
                {
                    spawnedPositions.Add(mapNodeView.transform);
                }
            }

            if (spawnedPositions.Count > 0)
            {
                Transform pickedNode = spawnedPositions[Random.Range(0, spawnedPositions.Count)];

                cornerInstance.transform.position = pickedNode.transform.position;

                Vector3 selfDir = _api.optimizer.PerspectivePosition - cornerInstance.transform.position;
                // Zeroing y keeps the mannequin upright while it turns to face the camera.
                selfDir.y = 0;
                cornerInstance.transform.forward = selfDir;
                cornerInstance.gameObject.SetActive(true);

                // Mid-section fade-out and light flicker
                CapsuleCollider cornerCap = cornerInstance.GetComponent<CapsuleCollider>();

                bool started = false;
                bool qualify = true;
                bool trigger = false;
                float startTime = Time.time;
                float timer = 0;
                float removalTimer = 0;
                // One pass per frame until the scare either triggers or is called off.
                while (qualify)
                {
                    float curDist = Vector3.Distance(_api.optimizer.PerspectivePosition, cornerInstance.transform.position);

                     // STARTING
					if(!_api.localPlayer.swapped && curDist < _api.mapgen.MapBlockUnit * 2.5f && Helpers.IsInViewportOf(cornerCap, _api.localPlayer.playerCam) && Helpers.IsVisibleFrom(cornerCap, _api.localPlayer.playerCam)) {
                        // timer grows only while the player is not swapped, is within 2.5 block
                        // units, and the mannequin's capsule is both in the camera's viewport and
                        // visible. Otherwise it drains back toward zero, so looking away undoes
                        // progress.
                        started = true;
                        timer += Time.deltaTime;
                    } else {
                        // Changed into just decrementing instead (optimization) so visual effect cant surpass where the time value is.
                        timer -= Time.deltaTime;
                        if (timer <= 0)
                            timer = 0;
                    }
                    // VISUAL EFFECT Here
					cornerInstance.SetLight(Mathf.Clamp01(timer/2f));
					// The light level is timer/2 clamped to 0..1, so it has reached 0.625 when
					// timer passes 1.25 s of looking, which triggers the scare.
					if (timer > 1.25f) {
						qualify = false;
						trigger = true;
					}
					// TIMING RESOLUTION
					else if(started || curDist > _api.mapgen.MapBlockUnit*5f) {
						if(_api.localPlayer.swapped || !Helpers.IsInViewportOf(cornerCap, _api.localPlayer.playerCam)) {
							removalTimer += Time.deltaTime;
						}
						if(removalTimer > 5f && curDist > _api.mapgen.MapBlockUnit*5f) {
							qualify = false;
						}
					}

                    yield return new WaitForEndOfFrame();
                }
                
                if (trigger)
				{
					PlayerController.PlayerController playerControllerInCurrentCam = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
					playerControllerInCurrentCam.StruckByAmount(0.5f, default(Vector3), true);

                    if (scareClip) {
                        _api.sfx.PlayClip(scareClip);
                    }
                    
                    // Outside Adventure playthroughs the trigger starts a chase; in Adventure it
                    // only plays the camera's static effect, when the camera and its
                    // ImageEffectsController exist.
                    if (_api.progressData.playthroughType != PlaythroughType.Adventure) {
						_api.scaresManager.StartChase (false, false);
					} else {
						Camera cam = _api.localPlayer.playerCam; // get player controller component cam ref;

						if (cam) {
							ImageEffectsController img = cam.GetComponent<ImageEffectsController> ();
							if (img) {
								img.TriggerStaticEffect ();
							}
						}
					}
				}

                // Light and active state are reset whether or not the scare triggered, so the
                // mannequin is ready for the next run.
                cornerInstance.SetLight(0);

                cornerInstance.gameObject.SetActive(false);
            }

            // Stamped after the scare ends, including when no candidate node was found, so both
            // cooldowns count from the end of the scare.
            lastDoneScareTime[(int)CornerScareType.FarHall] = Time.time;
            lastExecutedScareTime = Time.time;
            _scareProgression = null;
            yield break;
        }
        IEnumerator CornerScare()
        {
            lastDoneScareTime[(int)CornerScareType.Corner] = Time.time;
            lastExecutedScareTime = Time.time;
            _scareProgression = null;
            yield break;
        }

        IEnumerator ChaseEffect () {
            yield break;
        }

        public void DoEmilyChaseImmediately() {
            // Bypasses Update's gates and cooldown checks; goNearPlayer makes Emily pursue the
            // player's position instead of choosing her own action.
            _scareProgression = EmilyChase(true);
            StartCoroutine(_scareProgression);

            lastExecutedScareTime = Time.time;
        }
        IEnumerator EmilyChase(bool goNearPlayer = false) 
        {
            // The chase lasts at most 40 s of unpaused time.
            float waitDuration = 40;

            // The spawn hall node comes from GetRandomHallNode around the player, with 5 and 8
            // block units as its distance arguments.
            MapNode targetNode = _api.mapgen.GetRandomHallNode(_api.localPlayerEntity.transform.position, _api.mapgen.MapBlockUnit * 5, _api.mapgen.MapBlockUnit * 8);
            emilyInstance.TeleportTo(_api.mapgen.MapSpaceToWorldSpace(targetNode));
            emilyInstance.ShowUnit();

            if(goNearPlayer)
                emilyInstance.DoPursuitAction(_api.localPlayerEntity.transform.position);
            else
                emilyInstance.DetermineAction(true);
            
            if (sfxEmilySpawned.Count > 0) {
                _api.swarmManager.PlayRandomTauntFrom(emilyInstance.voiceSource, sfxEmilySpawned);
            }
            
            float startTime = Time.time;
            float lastPlayedCloseTime = Time.time;
            float nextPlayCloseTime = 9f;

            // Ends on timeout, when Emily becomes inactive, or when a chase sequence begins.
            while ((Time.time - startTime) < waitDuration && !emilyInstance.isInactive && !_api.swarmManager.inChaseSequence) {

                // Shifting both start times while paused keeps the timeout and the taunt interval
                // from advancing.
                if(_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                    lastPlayedCloseTime += Time.deltaTime;
                }

                float distFromPlayer = Vector3.Distance(_api.localPlayerEntity.transform.position, emilyInstance.position);
                
                // The close-by taunt plays only between 1.5 and 3 block units, after the first 4
                // s, and once the interval has passed: 9 s at first, then a new random 6 to 12 s
                // after each taunt.
                if(distFromPlayer < (_api.mapgen.MapBlockUnit * 3) && distFromPlayer > (_api.mapgen.MapBlockUnit * 1.5f) && Time.time - lastPlayedCloseTime > nextPlayCloseTime && (Time.time - startTime) > 4) {
                    _api.swarmManager.PlayRandomTauntFrom(emilyInstance.voiceSource, sfxEmilyCloseby);
                    lastPlayedCloseTime = Time.time;
                    nextPlayCloseTime = Random.Range(6f, 12f);
                }

                yield return new WaitForEndOfFrame();
            }

            // A timeout or a chase sequence counts as Emily leaving; the remaining exit, Emily
            // going inactive, plays the caught lines.
            if((Time.time - startTime) >= waitDuration || _api.swarmManager.inChaseSequence) {
                if (sfxEmilyDespawned.Count > 0) {
                    _api.swarmManager.PlayRandomTauntFrom(emilyInstance.voiceSource, sfxEmilyDespawned);
                }
            }
            else {
                if (sfxEmilyCaught.Count > 0) {
                    _api.swarmManager.PlayRandomTauntFrom(emilyInstance.voiceSource, sfxEmilyCaught);
                }
            }

            yield return new WaitForSeconds(0.5f);
            if (!emilyInstance.isInactive) {
                emilyInstance.HideUnit(1);
            }
            // This wait keeps _scareProgression set for 10 more seconds, so no new scare starts
            // before then, and both cooldowns count from after it.
            yield return new WaitForSeconds(10);

            lastDoneScareTime[(int)CornerScareType.EmilyChase] = Time.time;
            lastExecutedScareTime = Time.time;
            _scareProgression = null;
            yield break;
        }
    }
}

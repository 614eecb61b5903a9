/*
 * Drives the level's ambient lighting and its timed "scare" effects. Start registers the component
 * with DollhouseAPI and hooks level and pause events. OnLevelLoaded gathers the lights, radios and
 * eligible doors. Each frame Update eases the ambient light toward a target, which darkens as the
 * nearest tracked monster gets closer. In single player, Update also fires Scare when a randomized
 * cooldown runs out. Scare picks a type and starts one coroutine, stored in scareIEnu; most scares
 * share FlickerLights, Dim and Undim, which write curFlickerMod, and some may roll
 * scareChaseChance to start ScareChase.
 */
using System.Collections;
using System.Collections.Generic;
using Dollhouse.AI;
using Dollhouse.Mapgen;
using UnityEngine;
using System.Linq;

namespace Dollhouse {
    /// <summary>
    /// Start fetches the AudioSource on the same GameObject, and Scare plays it when each scare
    /// begins.
    /// </summary>
    public class StageController : MonoBehaviour {
        DollhouseAPI _api;

        [Header("General Settings")]
        [SerializeField]
        List<StageScareType> enabledScares = new List<StageScareType>();

        [Header("Debug Options")]
        [SerializeField]
        [Tooltip ("Set to None to prevent Scare from picking the selected one every time.")]
        StageScareType testScareID = StageScareType.None;

        [SerializeField]
        [RangeAttribute(30, 240)]
        private float coolDownTimeBase;
        [SerializeField]
        [RangeAttribute(10, 60)]
        private float coolDownTimeFudge;

        /// <summary>
        /// Time the current cooldown began. Update pushes it forward by deltaTime while scares are
        /// blocked, so blocked time does not count toward the cooldown.
        /// </summary>
        float coolDownStartTime;

        float _coolDownTime;
        public float lastScareTime { get { return coolDownStartTime; } }
        public float curCoolDownTime { get { return _coolDownTime; } }
        /// <summary>
        /// A property, not a stored value, so every read rolls a new random cooldown.
        /// </summary>
        float newCoolDownTime => coolDownTimeBase + Random.Range (-coolDownTimeFudge, coolDownTimeFudge);

        [SerializeField]
        [RangeAttribute (0, 1)]
        private float scareChaseChance;

        [Range (0.5f, 2f)]
        [SerializeField]
        float dimAnimationDuration = 0.75f;

        [HeaderAttribute ("Ambient  Scare")]
        [Range (0, 1)]
        [SerializeField]
        float maxIntensity = 0.6f;
        [Range (0, 1)]
        [SerializeField]
        float normIntensity = 0.4f;
        [Range (0, 1)]
        [SerializeField]
        float minIntensity;

        [HeaderAttribute ("Lights Flicker Scare")]
        [Range (1, 10)]
        [SerializeField]
        float maxFlickerDuration = 3f;
        [Range (0, 0.8f)]
        [SerializeField]
        float maxFlickerIntensity = 0.2f;
        /// <summary>
        /// Multiplier on curColVal written by Dim and Undim; 1 means no dimming.
        /// </summary>
        float curFlickerMod = 1;
        List<LightController> _lights = new List<LightController> ();

        [HeaderAttribute ("Door Slam Scare")]
        [SerializeField]
        float slamDistance = 300f;
        [Range (0, 0.8f)]
        [SerializeField]
        float maxDoorIntensity = 0.2f;
        List<DoorController> _doors = new List<DoorController> ();

        [HeaderAttribute ("Radio Scare")]
        [Range (5, 10)]
        [SerializeField]
        float minRadioScareDuration = 5;
        [Range (1, 15)]
        [SerializeField]
        float maxRadioScareDuration = 10;
        [Range (0, 0.8f)]
        [SerializeField]
        float maxRadioIntensity = 0.2f;
        List<RadioController> radios = new List<RadioController> ();

        [HeaderAttribute ("Shake Map Scare")]
        [SerializeField]
        [Range (0, 0.8f)]
        float maxShakeIntensity = 0.2f;
        [SerializeField]
        AudioClip shakeMapClip;
        [SerializeField]
        int shakeDuration = 10;

        [HeaderAttribute ("Fog Obscure Scare")]
        [SerializeField]
        [Range (1, 25)]
        float FogObscureDuration = 7f;

        [HeaderAttribute ("Distorting Air Scare")]
        [SerializeField]
        [Range (1, 20)]
        float airDistortionDuration = 7f;
        [SerializeField]
        ParticleSystem airDistortionTransform;
        [SerializeField]
        AudioSource airDistortionSource;

        [HeaderAttribute ("Rising Water Scare")]
        [SerializeField]
        [Range (10, 30)]
        float risingWaterDuration = 10f;
        [SerializeField]
        Transform risingWaterTransform;
        [SerializeField]
        [Range (2, 15)]
        float risingWaterHeightMax = 10f;
        float waterStartHeight = -5f;
        /// <summary>
        /// Current water height, kept between the rising, holding and lowering phases so the
        /// holding phase keeps the risen height.
        /// </summary>
        float waterCurHeight = -5f;

        /// <summary>
        /// The coroutine for the current scare, which StopAllDurationScares stops. SlamDoors,
        /// PlayRadio and ShakeMap set it back to null when they finish on their own.
        /// </summary>
        IEnumerator scareIEnu;
        /// <summary>
        /// Recorded by Scare so CleanUp knows which effects to revert.
        /// </summary>
        StageScareType curScareType;
        AudioSource audioSource;

        /// <summary>
        /// Holds the brightness preference set in SetBrightness and exposed as curBrightness.
        /// </summary>
        float curAmbInt = 0.4f;
        public float curBrightness => curAmbInt;

        /// <summary>
        /// Base ambient level eased each frame in Update. It is multiplied by curFlickerMod when
        /// the light is applied.
        /// </summary>
        float curColVal = 1f;

        bool paused = false;

        HashSet<int> monstersInRange = new HashSet<int> ();
        HashSet<BoltEntity> playersInRange = new HashSet<BoltEntity> ();
        /// <summary>
        /// True if either set is non-empty; these are HashSets, so repeated enters of the same id
        /// or entity count once.
        /// </summary>
        public bool hasMonstersInRange => monstersInRange.Count > 0 || playersInRange.Count > 0;

        bool _isInFogScare = false;

        /// <summary>
        /// Subscriptions: level exit stops the running scare, and unload clears the per-level
        /// collections and disables Update.
        /// </summary>
        void Start () {
            _api = DollhouseAPI.Instance;
            _api.scaresManager = this;

            _api.LevelLoadEndEvent += OnLevelLoaded;
            _api.LevelEnterEvent += OnLevelEnter;
            _api.LevelExitEvent += StopAllDurationScares;
            _api.LevelUnloadProcessEvent += OnLevelExit;

            _api.GamePause += OnPause;
            _api.GameUnpause += OnUnpause;

            audioSource = GetComponent<AudioSource> ();

            // The first cooldown is rolled here; later ones are rolled in Update after each
            // automatic scare.
            _coolDownTime = newCoolDownTime;
        }

        void OnLevelEnter () {
            // Tutorials return before enabling, so after OnLevelExit sets enabled false, Update
            // stays off through a tutorial level.
            if (_api.mapgen.isTutorial) return;
            enabled = true;
            coolDownStartTime = Time.time;
        }

        void OnLevelLoaded () {
            _lights = new List<LightController> (FindObjectsOfType<LightController> ());
            radios = new List<RadioController> (FindObjectsOfType<RadioController>());
            // Only doors that are not disabled and belong to normal rooms can be slammed.
            _doors = new List<DoorController> (_api.doorsManager.doors.Where (d => !d.isDisabled && d.type == MapRoomType.NormalRoom));

            coolDownStartTime = Time.time;

            // Starts the new level at normal brightness and clears any dim left from a scare that
            // was cut short.
            curColVal = normIntensity;
            curFlickerMod = 1;
            SetBrightness ();
        }

        public void SetBrightness () {
            // Lerp with 0 and 1 just clamps the stored preference to [0,1]; it defaults to 0.4
            // when unset.
            curAmbInt = Mathf.Lerp (0, 1, PlayerPrefs.GetFloat ("GraphicsBrightness", 0.4f));
            _SetBrightInternal ();
        }

        void _SetBrightInternal () {
            // Sets a grey ambient light whose level is curColVal times curFlickerMod; for example
            // 0.4 times a dimmed 0.2 gives 0.08.
            RenderSettings.ambientLight = Color.Lerp (Color.black, Color.white, curColVal * curFlickerMod);
        }

        void OnPause () {
            paused = true;
            if (audioSource.isPlaying) audioSource.Pause ();
        }

        void OnUnpause () {
            paused = false;
            if (!audioSource.isPlaying) audioSource.UnPause ();
        }

        void OnLevelExit () {
            // Disabling the component stops Update until OnLevelEnter turns it back on. Clearing
            // the lists drops references to the old level's objects.
            enabled = false;
            radios.Clear ();
            _lights.Clear ();
            _doors.Clear ();
            monstersInRange.Clear ();
            playersInRange.Clear ();
            curColVal = 1;
        }

        void Update () {
            // Runs outside active play. Each Lerp with a deltaTime factor closes that fraction of
            // the remaining gap per frame, so the value approaches its target smoothly: toward
            // minIntensity on death, toward full white after leaving the final level, and toward
            // maxIntensity otherwise.
            if (!_api.levelStarted || _api.exitedLevel) {
                if (_api.gameManager.IsDead) {
                    curColVal = Mathf.Lerp (curColVal, minIntensity, Time.deltaTime);
                } else if (_api.mapgen.isFinalLevel && _api.exitedLevel) {
                    curColVal = Mathf.Lerp (curColVal, 1, Time.deltaTime * 0.5f);
                } else {
                    curColVal = Mathf.Lerp (curColVal, maxIntensity, Time.deltaTime * 0.5f);
                }
                _SetBrightInternal ();
                return;
            }

            Vector3 playerPos = _api.localPlayerEntity.transform.position;

            MapNode curNode = _api.mapgen.GetMapNode (playerPos);
            if (monstersInRange.Count > 0) {
                // Distance to the nearest tracked monster in map blocks; entries in playersInRange
                // do not affect brightness here.
                float minDist = monstersInRange.Min (uid => Vector3.Distance (_api.swarmManager.monsterPosition (uid), playerPos) / _api.mapgen.MapBlockUnit);
                float normVal = Mathf.Clamp01 (minDist / 5); // normalize to 5 block units
                float targetVal = normVal * (1 - minIntensity) + minIntensity; // normalize to [minInt,1] range
                // Example with minIntensity 0.1: a monster 2.5 blocks away gives normVal 0.5 and
                // target 0.55. At 5 blocks or more the target is 1, and at distance 0 it is 0.1.
                curColVal = Mathf.Lerp (curColVal, targetVal, Time.deltaTime);
            }
            else if (curNode != null && curNode.isBigHall) {
                curColVal = Mathf.Lerp (curColVal, maxIntensity, Time.deltaTime * 0.5f);
            } else {
                curColVal = Mathf.Lerp (curColVal, normIntensity, Time.deltaTime * 0.5f);
            }
            _SetBrightInternal ();

            // While any of these hold, coolDownStartTime slides forward with time, so the elapsed
            // cooldown is frozen rather than lost.
            if (_api.swarmManager.inChaseSequence || paused || _api.inSafeRoom || !_api.levelStarted) {
                coolDownStartTime += Time.deltaTime;
                return;
            }

            // When the cooldown runs out in single player, an ambient scare is started and a new
            // cooldown is rolled and restarted here.
            if (_api.gameManager.IsSinglePlayer && !_api.mapgen.isFinalLevel && !_api.mapgen.isTutorial && Time.time - coolDownStartTime > _coolDownTime && !_api.gameManager.IsDead && !_api.swarmManager.IsInPlayerKilling && !_api.swarmManager.inChaseSequence) {
                Scare ();
                _coolDownTime = newCoolDownTime;
                coolDownStartTime = Time.time;
            }
        }

        /// <summary>
        /// Adds the monster id; the HUD pulse is switched on only if Helpers.LoadedAugment reports
        /// the EyeAugment with argument 2 for the local player.
        /// </summary>
        public void EnterRange (int monsterID) {
            if (!monstersInRange.Contains (monsterID)) monstersInRange.Add (monsterID);
            if (!Helpers.LoadedAugment (_api.localPlayerEntity, PlayerUpgradeType.EyeAugment, 2)) return;
            if (monstersInRange.Count > 0) {
                _api.UI.hudDisplay.SightSwapPulseToggle (true, true);
            }
        }

        /// <summary>
        /// Same as the monster overload, but tracks networked player entities in a separate set.
        /// </summary>
        public void EnterRange (BoltEntity entity) {
            if (!playersInRange.Contains(entity)) playersInRange.Add (entity);
            if (!Helpers.LoadedAugment (_api.localPlayerEntity, PlayerUpgradeType.EyeAugment, 2)) return;
            if (playersInRange.Count > 0) {
                _api.UI.hudDisplay.SightSwapPulseToggle (true, true);
            }
        }

        /// <summary>
        /// Removes the id. When the monster set becomes empty and the augment check passes, it
        /// calls SightSwapPulseToggle(true,false) if the recordings manager reports a recording in
        /// range, otherwise (false,true).
        /// </summary>
        public void ExitRange (int monsterID) {
            if (monstersInRange.Contains (monsterID)) monstersInRange.Remove (monsterID);
            if (!Helpers.LoadedAugment (_api.localPlayerEntity, PlayerUpgradeType.EyeAugment, 2)) return;

            if (monstersInRange.Count == 0) {
                if (_api.recordingsManager.hasRecInRange) {
                    _api.UI.hudDisplay.SightSwapPulseToggle (true, false);
                } else {
                    _api.UI.hudDisplay.SightSwapPulseToggle (false, true);
                }
            }
        }

        /// <summary>
        /// Same as the monster overload, but for playersInRange; each set is checked for emptiness
        /// on its own.
        /// </summary>
        public void ExitRange (BoltEntity entity) {
            if (playersInRange.Contains (entity)) playersInRange.Remove (entity);
            if (!Helpers.LoadedAugment (_api.localPlayerEntity, PlayerUpgradeType.EyeAugment, 2)) return;

            if (playersInRange.Count == 0) {
                if (_api.recordingsManager.hasRecInRange) {
                    _api.UI.hudDisplay.SightSwapPulseToggle (true, false);
                } else {
                    _api.UI.hudDisplay.SightSwapPulseToggle (false, true);
                }
            }
        }

        /// <summary>
        /// Picks the scare type. Ordinary calls use the map settings' allowedAmbientScares and
        /// event calls use the theme's eventAmbientScares. If the chosen list is empty it falls
        /// back to enabledScares. The integer Random.Range excludes its upper bound, so a list of 3
        /// yields index 0 to 2.
        /// </summary>
        public void Scare (bool isEvent = false) {
            if (testScareID == StageScareType.None) {
                StageScareType scareType = StageScareType.None;
                if (!isEvent && _api.mapgen.Settings.allowedAmbientScares.Count > 0) {
                    scareType = _api.mapgen.Settings.allowedAmbientScares[Random.Range (0, _api.mapgen.Settings.allowedAmbientScares.Count)];
                } else if (isEvent && _api.mapgen.themeResources.eventAmbientScares.Count > 0) {
                    scareType = _api.mapgen.themeResources.eventAmbientScares[Random.Range (0, _api.mapgen.themeResources.eventAmbientScares.Count)];
                } else {
                    if (enabledScares.Count == 0) {
                        return;
                    }
                    scareType = enabledScares[Random.Range (0, enabledScares.Count)];
                }
                Scare (scareType);
            } else {
                Scare (testScareID);
            }
        }

        /// <summary>
        /// Does nothing in a safe room, for None, or when dead; otherwise it pauses the base music
        /// loop for 1.5 seconds and plays this component's AudioSource before starting the effect.
        /// </summary>
        public void Scare (StageScareType sid, float duration = -1) {
            if (_api.inSafeRoom) return;

            if (sid == StageScareType.None) return;

            if (_api.gameManager.IsDead) return;

            _api.ambientMusic.PauseBaseLoop (1.5f);
            audioSource.Play ();

            switch (sid) {
                case (StageScareType.LightsFlicker):
                    // duration is honoured only by LightsFlicker; a value of 0 or less falls back
                    // to maxFlickerDuration.
                    if (duration > 0f) {
                        scareIEnu = FlickerLights (duration);
                    } else {
                        scareIEnu = FlickerLights ();
                    }
                    break;
                case (StageScareType.RadioSounds):
                    scareIEnu = PlayRadio ();
                    break;
                case (StageScareType.SlamDoors):
                    scareIEnu = SlamDoors ();
                    break;
                case (StageScareType.ShakeMap):
                    scareIEnu = ShakeMap ();
                    break;
                case (StageScareType.FogObscure):
                    scareIEnu = FogObscure ();
                    break;
                case (StageScareType.DistortingAir):
                    scareIEnu = AirDistort ();
                    break;
                case (StageScareType.RisingWater):
                    scareIEnu = RisingWater ();
                    break;
            }
            // Recorded before the coroutine starts, so a stop during the first frame still cleans
            // up the right type.
            curScareType = sid;
            if (scareIEnu != null) StartCoroutine (scareIEnu);
        }

        public void StartChase (bool forced = false, bool isHard = false) {
            StartCoroutine (ScareChase (forced, isHard));
        }

        /// <summary>
        /// Unless forced, this bails out in adventure mode, during a reprieve, or when the tutorial
        /// has the monster locked. It then shows a static effect and waits a short delay before
        /// placing a monster.
        /// </summary>
        IEnumerator ScareChase (bool forced = false, bool isHard = false, float scareChaseWaitDuration = 0.25f) {
            if (_api.swarmManager.inChaseSequence || _api.exitedLevel) yield break;

            if (!forced) {
                if (_api.progressData.isAdventure) yield break;
                if (_api.swarmManager.InReprive) yield break;

                if (_api.mapgen.isTutorial && _api.progressData.tutorialState.monsterLocked) yield break;

                Camera pCam = _api.localPlayer.playerCam;
                ImageEffectsController pEff = pCam.GetComponent<ImageEffectsController>();
                if (pCam && pEff) {
                    pEff.TriggerStaticEffect();
                }

                float startTime = Time.time;
                // Paused frames move startTime forward, so the wait counts only unpaused time.
                while (Time.time - startTime <= scareChaseWaitDuration) {
                    if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                        startTime += Time.deltaTime;
                    }
                    yield return new WaitForEndOfFrame ();
                }
            }

            Vector3 position = _api.localPlayerEntity.transform.position;
            // Asks for a random hall node between 3 and 5 map blocks from the player; if none
            // exists, no chase starts.
            MapNode rndNode = _api.mapgen.GetRandomHallNode (position, _api.mapgen.MapBlockUnit * 3, _api.mapgen.MapBlockUnit * 5);
            if (rndNode == null) {
                yield break;
            }

            Dictionary<int, MonsterAIController> monsters = _api.swarmManager.Monsters;
            MonsterAIController monster = _api.swarmManager.focus;

            // When the local player is swapped, the chase needs some monster other than the focus
            // that is not already doing a scare. With one monster, or no such candidate, the chase
            // is abandoned.
            if (_api.localPlayer.swapped) {
                if (monsters.Count > 1) {
                    foreach (var m in monsters.Values) {
                        if (monster == m) continue;
                        if (m.DoingScare) continue;
                        monster = m;
                        break;
                    }
                    if (monster == _api.swarmManager.focus) yield break;
                }
                else {
                    yield break;
                }
            }

            // The monster is teleported, activated and unpaused before OnChase, so it starts the
            // chase from the chosen hall node.
            monster.TeleportTo (_api.mapgen.MapSpaceToWorldSpace (rndNode));
            monster.gameObject.SetActive (true);

            monster.Unpause ();
            monster.OnChase ();

            // The swarm manager is given the focus monster and the negation of isHard; the scare
            // coroutines all pass isHard true.
            _api.swarmManager.PleaseStandBy (_api.swarmManager.focus, !isHard);
        }

        /// <summary>
        /// Stops the stored scare coroutine and reverts its effects through CleanUp; it does
        /// nothing if no scare is stored.
        /// </summary>
        public void StopAllDurationScares () {
            if (scareIEnu != null) {
                StopCoroutine (scareIEnu);
                CleanUp ();
                scareIEnu = null;
            }
        }

        /// <summary>
        /// Public light dimming to 0.2 of the current level, using the same curve as the scares.
        /// </summary>
        public void Dim () {
            StartCoroutine (Dim (0.2f));
        }

        public void UnDim () {
            StartCoroutine (Undim (0.2f));
        }

        /// <summary>
        /// Reverts whatever the type in curScareType left behind: undims lights, eases the sway
        /// back to rest, clears the fog flag, silences and stops the air distortion, or lowers the
        /// water.
        /// </summary>
        void CleanUp () {
            switch (curScareType) {
                case (StageScareType.LightsFlicker):
                case (StageScareType.SlamDoors):
                    StartCoroutine (Undim (maxRadioIntensity));
                    break;
                case (StageScareType.ShakeMap):
                    StartCoroutine (_StopSwaying ());
                    StartCoroutine (Undim (maxRadioIntensity));
                    break;
                case (StageScareType.FogObscure):
                    _isInFogScare = false;
                    break;
                case (StageScareType.DistortingAir):
                    if (airDistortionSource) airDistortionSource.volume = 0;
                    airDistortionTransform.Stop ();
                    break;
                case (StageScareType.RisingWater):
                    StartCoroutine (LoweringWater ());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The parameter is the target multiplier; it hides the field of the same name. It eases
        /// curFlickerMod from 1 to the target by Mathfx.Hermite, then sets the target exactly. For
        /// example, with a 0.75 second duration, progress is 0.5 at 0.375 seconds.
        /// </summary>
        IEnumerator Dim (float maxIntensity) {
            float startTime = Time.time;
            curFlickerMod = 1f;
            while (Time.time - startTime < dimAnimationDuration) {
                float curVal = (Time.time - startTime) / dimAnimationDuration;
                curFlickerMod = Mathfx.Hermite (1, maxIntensity, curVal);
                yield return new WaitForEndOfFrame ();
            }
            curFlickerMod = maxIntensity;
        }

        /// <summary>
        /// Mirror of Dim over twice the duration (1.5 seconds for 0.75), ending at exactly 1.
        /// </summary>
        IEnumerator Undim (float maxIntensity) {
            float raiseTime = dimAnimationDuration * 2;
            float startTime = Time.time;
            while (Time.time - startTime < raiseTime) {
                float curVal = (Time.time - startTime) / raiseTime;
                curFlickerMod = Mathfx.Hermite (maxIntensity, 1, curVal);
                yield return new WaitForEndOfFrame ();
            }
            curFlickerMod = 1;
        }

        /// <summary>
        /// Parameterless form used by Scare, lasting maxFlickerDuration.
        /// </summary>
        IEnumerator FlickerLights () {
            yield	return FlickerLights (maxFlickerDuration);
        }

        /// <summary>
        /// Dims first, tells every light gathered at level load to flicker for the duration, waits
        /// out that duration without counting paused frames, then undims.
        /// </summary>
        IEnumerator FlickerLights (float duration) {
            yield return Dim (maxFlickerIntensity);

            for (int a = 0; a < _lights.Count; a++) {
                _lights[a].FlickerLights (duration);
            }

            float startTime = Time.time;
            while (Time.time - startTime <= duration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame ();
            }

            yield return Undim (maxFlickerIntensity);
        }

        /// <summary>
        /// Yields nothing and ends at once.
        /// </summary>
        IEnumerator Whisper () {
            yield break;
        }

        /// <summary>
        /// Flickers for 3 seconds, then goes through the level's doors nearest first. Each door
        /// within slamDistance is opened if it is closed and unlocked, or slammed if it is open;
        /// closed locked doors are left alone. There is a random 0.25 to 0.75 second pause after
        /// each handled door.
        /// </summary>
        IEnumerator SlamDoors () {
            yield return FlickerLights (3f);

            // Sorts a copy, so _doors keeps its order; distances are measured from the optimizer's
            // perspective position.
            List<DoorController> sortedDoors = new List<DoorController> (_doors);
            sortedDoors.Sort ((d1, d2) => {
                return Vector3.Distance (d1.transform.position, _api.optimizer.PerspectivePosition).CompareTo (Vector3.Distance (d2.transform.position, _api.optimizer.PerspectivePosition));
            });

            yield return Dim (maxDoorIntensity);
            for (int i = 0; i < sortedDoors.Count; ++i) {
                if (Vector3.Distance (sortedDoors[i].transform.position, _api.optimizer.PerspectivePosition) > slamDistance) continue;
                if (sortedDoors[i].isClosed) {
                    if (!sortedDoors[i].isLocked) {
                        sortedDoors[i].Open ();
                    }
                }
                else {
                    sortedDoors[i].SlamClose (false, null);
                }
                yield return new WaitForSeconds (Random.Range (0.25f, 0.75f));
            }
            // check if scare chase instead
            if (_api.gameManager.IsSinglePlayer && Random.Range (0f, 1f) < scareChaseChance) {
                StartCoroutine (ScareChase (false, true));
            }

            yield return Undim (maxDoorIntensity);
            scareIEnu = null;
        }

        /// <summary>
        /// Only the radio nearest the perspective position plays, using a random theme clip for a
        /// random duration. If there are no clips or no radios it ends at once.
        /// </summary>
        IEnumerator PlayRadio () {
            List<RadioController> sortedRadios = new List<RadioController> (radios);
            sortedRadios.Sort ((d1, d2) => {
                return Vector3.Distance (d1.transform.position, _api.optimizer.PerspectivePosition).CompareTo (Vector3.Distance (d2.transform.position, _api.optimizer.PerspectivePosition));
            });

            List<AudioClip> clips = _api.mapgen.themeResources.radioClips;

            if (clips.Count > 0 && sortedRadios.Count > 0) {
                AudioClip clip = clips[Random.Range (0, clips.Count)];

                float duration = Random.Range (minRadioScareDuration, maxRadioScareDuration);
                sortedRadios[0].Play (clip, duration);

                float startTime = Time.time;
                while (Time.time - startTime <= duration) {
                    if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                        startTime += Time.deltaTime;
                    }
                    yield return new WaitForEndOfFrame ();
                }
            }
            scareIEnu = null;
            yield break;
        }

        /// <summary>
        /// Flickers, dims, plays the shake clip at half volume, then sways for shakeDuration
        /// seconds. After the sway it may start a chase, then undims.
        /// </summary>
        IEnumerator ShakeMap () {
            yield return FlickerLights (3f);

            yield return Dim (maxShakeIntensity);

            audioSource.PlayOneShot (shakeMapClip, 0.5f);
            Transform map = _api.mapgen.mapRootTransform;

            Vector3 targetPivot = _api.optimizer.PerspectivePosition;
            Vector3 targetRotation = Vector3.zero;

            // The integer Random.Range gives 0 to 99; each value moves _Sway to a different
            // stretch of the noise field, so every shake follows a different path.
            int bias = Random.Range(0,100);
            yield return _Sway (shakeDuration,bias);

            // check if scare chase instead
            if (_api.gameManager.IsSinglePlayer && Random.Range (0f, 1f) < scareChaseChance) {
                StartCoroutine (ScareChase (false, true));
            }


            yield return Undim (maxRadioIntensity);
            scareIEnu = null;
        }

        /// <summary>
        /// Samples Perlin noise on two separate axes at curTime/5 plus bias, shifts and scales the
        /// samples into pitch and roll angles, and slerps the previous rotation toward them by
        /// deltaTime*3 each frame for smooth motion. The result only goes into _swayRot, read
        /// through SwayRot. The sway eases back to rest at the end.
        /// </summary>
        IEnumerator _Sway (float shakeDuration, int bias) {
            float maxAngle = 45f;
            Vector3 targetRotation = Vector3.zero;
            float startTime = Time.time;

            float curTime = Time.time - startTime;
            float x = (Mathf.PerlinNoise (curTime / 5 + bias, 0) - 0.4652731f) * maxAngle;
            float y = (Mathf.PerlinNoise (0, curTime / 5 + bias) - 0.4652731f) * maxAngle;
            targetRotation = new Vector3 (x, 0, y);
            while (Time.time - startTime < shakeDuration) {
                curTime = Time.time - startTime;
                x = (Mathf.PerlinNoise (curTime / 5 + bias, 0) - 0.4652731f) * maxAngle;
                y = (Mathf.PerlinNoise (0, curTime / 5 + bias) - 0.4652731f) * maxAngle;
                Vector3 curRotation = Vector3.Slerp (targetRotation, new Vector3 (x, 0, y), Time.deltaTime * 3);
                _swayRot = Quaternion.Euler (curRotation);
                targetRotation = curRotation;
                yield return new WaitForEndOfFrame ();
            }

            yield return _StopSwaying ();
        }

        IEnumerator _StopSwaying () {
            // Eases toward identity until within 0.1 degrees, then snaps there, so the loop ends
            // even though the slerp never quite arrives.
            while (Quaternion.Angle (_swayRot, Quaternion.identity) > 0.1f) {
                _swayRot = Quaternion.Slerp (_swayRot, Quaternion.identity, Time.deltaTime * 3);
                yield return new WaitForEndOfFrame ();
            }
            _swayRot = Quaternion.identity;
        }

        /// <summary>
        /// This class only writes the rotation; other code reads it through this property.
        /// </summary>
        public Quaternion SwayRot => _swayRot;
        Quaternion _swayRot = Quaternion.identity;

        public bool isDoingFogScare => _isInFogScare;
        /// <summary>
        /// Sets the flag read through isDoingFogScare for the scare's whole length. The chase roll
        /// happens once: at the halfway point when the duration is over 5 seconds (3.5 seconds for
        /// 7), otherwise after the wait ends.
        /// </summary>
        IEnumerator FogObscure () {
            _isInFogScare = true;

            yield return FlickerLights (3f);

            float startTime = Time.time;
            bool doneScare = false;
            while (Time.time - startTime <= FogObscureDuration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                if (!doneScare  && FogObscureDuration > 5 && (Time.time - startTime)/FogObscureDuration > 0.5f) {
                    // check if scare chase instead
                    if (_api.gameManager.IsSinglePlayer && Random.Range (0f, 1f) < scareChaseChance) {
                        StartCoroutine (ScareChase (false, true));
                    }
                    doneScare = true;
                }
                yield return new WaitForEndOfFrame ();
            }
            if (!doneScare && FogObscureDuration <=5) {
                // check if scare chase instead
                if (_api.gameManager.IsSinglePlayer && Random.Range (0f, 1f) < scareChaseChance) {
                    StartCoroutine (ScareChase (false, true));
                }
                doneScare = true;
            }

            _isInFogScare = false;
        }

        IEnumerator AirDistort () {
            // Needs the particle system; without it the scare does nothing, not even the flicker.
            if (!airDistortionTransform) yield break;

            yield return FlickerLights (3f);

            airDistortionTransform.gameObject.SetActive (true);
            // Spawns the distortion 100 units ahead of the viewer along the perspective direction.
            airDistortionTransform.transform.position = _api.optimizer.PerspectivePosition + _api.optimizer.PerspectiveDirection * 100;
            airDistortionTransform.Play ();

            float startTime = Time.time;
            float transitionDuration = 3f;
            bool doneScare = false;
            if (airDistortionSource) {
                airDistortionSource.Play ();

                while (Time.time - startTime < transitionDuration) {
                    float progress = (Time.time - startTime) / transitionDuration;
                    airDistortionSource.volume = Mathf.Lerp (0, 1, progress);
                    yield return new WaitForEndOfFrame ();
                }
            }

            startTime = Time.time;
            while (Time.time - startTime < airDistortionDuration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                } else {
                    // Each unpaused frame it moves 0.15*deltaTime of the remaining gap toward the
                    // viewer, so it closes in gradually.
                    airDistortionTransform.transform.position =Vector3.Lerp (airDistortionTransform.transform.position, _api.optimizer.PerspectivePosition,Time.deltaTime*0.15f);
                }
                // The first time it comes within 12 units, a single-player game shocks the lens
                // and starts a chase with no chance roll; doneScare stops any repeat.
                if (!doneScare && Vector3.Distance (airDistortionTransform.transform.position, _api.optimizer.PerspectivePosition) < 12f) {
                    // check if scare chase instead
                    if (_api.gameManager.IsSinglePlayer) {
                        _api.swarmManager.lensDamage.Shock ();
                        StartCoroutine (ScareChase (false, true));
                    }
                    doneScare = true;
                }
                yield return new WaitForEndOfFrame ();
            }

            if (airDistortionSource) {
                startTime = Time.time;
                while (Time.time - startTime < transitionDuration) {
                    float progress = (Time.time - startTime) / transitionDuration;
                    airDistortionSource.volume = Mathf.Lerp (1, 0, progress);
                    yield return new WaitForEndOfFrame ();
                }
                airDistortionSource.Stop ();
            }
            airDistortionTransform.Stop ();

            // Waits 3 seconds after stopping the particles, then parks the object far away and
            // deactivates it.
            yield return new WaitForSeconds (3f);
            airDistortionTransform.transform.position = Vector3.back * 1000;
            airDistortionTransform.gameObject.SetActive (false);

        }

        /// <summary>
        /// Requires the water transform. The water follows the viewer horizontally while its height
        /// rises from waterStartHeight to risingWaterHeightMax over 5 seconds. It holds for
        /// risingWaterDuration, which ends early on level exit or in a safe room, then may start a
        /// chase and lowers.
        /// </summary>
        IEnumerator RisingWater () {
            if (!risingWaterTransform) yield break;

            yield return FlickerLights (3f);

            risingWaterTransform.gameObject.SetActive (true);

            float transitionDuration = 5f;
            float startTime = Time.time;

            while (Time.time - startTime < transitionDuration && !_api.exitedLevel) {
                Vector3 targetPos = _api.optimizer.PerspectivePosition;
                float progress = (Time.time - startTime) / transitionDuration;
                waterCurHeight = Mathfx.Hermite (waterStartHeight, risingWaterHeightMax, progress);
                targetPos.y = waterCurHeight;
                risingWaterTransform.position = targetPos;
                yield return new WaitForEndOfFrame ();
            }

            startTime = Time.time;
            // The water keeps being re-centred on the viewer at the held height; paused frames do
            // not count.
            while (Time.time - startTime < risingWaterDuration && !_api.exitedLevel && !_api.inSafeRoom) {
                Vector3 targetPos = _api.optimizer.PerspectivePosition;
                targetPos.y = waterCurHeight;
                risingWaterTransform.position = targetPos;
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame ();
            }

            // check if scare chase instead
            if (_api.gameManager.IsSinglePlayer && Random.Range (0f, 1f) < scareChaseChance) {
                StartCoroutine (ScareChase (false, true));
            }

            yield return LoweringWater ();
        }

        /// <summary>
        /// Takes 5 seconds normally, or 0.5 seconds after level exit or in a safe room. It always
        /// lowers from risingWaterHeightMax to waterStartHeight, then hides the water.
        /// </summary>
        IEnumerator LoweringWater () {
            float transitionDuration = 5;
            if (_api.exitedLevel || _api.inSafeRoom) transitionDuration = 0.5f;
            float startTime = Time.time;
            while (Time.time - startTime < transitionDuration) {
                Vector3 targetPos = _api.optimizer.PerspectivePosition;
                float progress = (Time.time - startTime) / transitionDuration;
                waterCurHeight = Mathfx.Hermite (risingWaterHeightMax, waterStartHeight, progress);
                targetPos.y = waterCurHeight;
                risingWaterTransform.position = targetPos;
                yield return new WaitForEndOfFrame ();
            }

            risingWaterTransform.gameObject.SetActive (false);
        }
    }
}

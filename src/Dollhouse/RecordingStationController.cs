/*
 * Turns a player's unprocessed recording into a processed one over a networked, multi-step cycle,
 * with this station's configured type deciding the result. The station's phase is the replicated
 * state.id, cast from StationState: Idle, Processing, Finished or Cooldown. The number of
 * completed retrievals is kept in state.count. An Idle interaction claims a recording, and on the
 * owner it starts _ProcessingWork, which asks the server for playback, waits for the projection to
 * end and sets Finished. A Finished interaction writes the result into the player's inventory,
 * grants experience or an upgrade, and starts _PerformCooldown, which ends in Reset. Update and
 * the focus and attention methods drive the glow and the flickering bulb through curEmission and
 * curIntensity, which the coroutines change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TMPro;
using Dollhouse.Mapgen;

namespace Dollhouse {
    /// <summary>
    /// A Bolt entity behaviour over IPickupState: id holds a StationState as an int, count holds
    /// finished retrievals, and the Collected event raises OnCollected, which drives the deposit
    /// animation.
    /// </summary>
    public class RecordingStationController : Bolt.EntityBehaviour<IPickupState> {
        /// <summary>
        /// Decides which processed state a retrieved recording receives, whether the icon shows a
        /// rolled upgrade, and which hint and label appear while focused.
        /// </summary>
        [SerializeField] private RecordingProcessedState type = RecordingProcessedState.Unprocessed;
        public RecordingProcessedState processType { get { return this.type; } }

        [SerializeField] private TextMeshPro textRenderer;
        [SerializeField] private MeshRenderer iconRenderer;
        [SerializeField] private Texture2D cooldownTexture;
        [SerializeField] private Texture2D disabledTexture;

        [SerializeField] private List<Renderer> glowRenderers = new List<Renderer>();
        /// <summary>
        /// Floor of the glow: the bottom of the pulse in Update and the target that Unfocus lerps
        /// back to.
        /// </summary>
        [SerializeField, Range(0, 1)] private float minGlowVal;

        [Header("Interaction Settings")]
        [SerializeField, Range(1, 15)] private int _maxUsableCount = 5;
        public int maxUsableCount { get { return this._maxUsableCount; } }

        [SerializeField] private Color glowCol = Color.white;
        [SerializeField, Range(0, 1)] private float maxPulseVal = 0.125f;
        [SerializeField, Range(0, 1)] private float maxGlowVal = 0.5f;

        /// <summary>
        /// Cooldown length in seconds, also the first number shown on the countdown text.
        /// </summary>
        [SerializeField, Range(5, 180)] private float cooldownDuration = 40f;
        /// <summary>
        /// Seconds after a single-player retrieval during which the next deposit sends the focus
        /// monster toward this station.
        /// </summary>
        [SerializeField, Range(30, 60)] private float monsterChaseTriggerDuraion = 40f;
        /// <summary>
        /// Server time of the last accepted Interact, used for the 0.2 s debounce.
        /// </summary>
        private float lastInteractTime = -1f;
        /// <summary>
        /// Negative infinity makes Time.time minus this value infinite, so the chase check fails
        /// until a first retrieval sets a real time.
        /// </summary>
        private float lastRetrieveTime = float.NegativeInfinity;

        [Header("Animation Settings")]
        [SerializeField] private AudioSource recordingSource;
        [SerializeField] private AudioClip processingClip;
        [SerializeField] private AudioClip tickingClip;
        [SerializeField] private AudioClip depositClip;
        [SerializeField] private AudioClip completeClip;
        [SerializeField] private AudioClip retrieveClip;
        [SerializeField] private AudioClip resetClip;

        [Space(15)]
        [SerializeField] private AudioSource handleSource;
        [SerializeField] private AudioClip handleLatchClip;

        [Space(15)]
        [SerializeField] private Transform recMeshTransform;
        [SerializeField] private Transform recTargetTransform;
        [SerializeField] private Transform reelMeshTransform;
        [SerializeField] private Transform explosionTransform;

        [Space(15)]
        [SerializeField] private Renderer lightBeam;
        [SerializeField] private Renderer lightBulb;
        [SerializeField] private Light lightSource;
        [SerializeField] private Light focusLight;

        private DollhouseAPI _api;

        private bool _disabled = false;
        /// <summary>
        /// Index into the player's inventory recording arrays, chosen at deposit and reused at
        /// retrieval to write the processed state; -1 means no index is chosen.
        /// </summary>
        private int latestUnprocessed = -1;
        public bool isDisabled { get { return this._disabled; } }

        /// <summary>
        /// Renderers that started on the Interactive layer; enabling and disabling moves them
        /// between Interactive and Default.
        /// </summary>
        private List<Renderer> interactiveRenderers = new List<Renderer>();
        private bool isPulsing = false;
        /// <summary>
        /// Current glow level set by LerpMeshEmission; Update also uses it as a floor under the
        /// pulse.
        /// </summary>
        private float curEmission = 0f;
        /// <summary>
        /// Scales the flickering bulb; _ProcessingAnimations ramps it up before the spin and back
        /// down after.
        /// </summary>
        private float curIntensity = 0f;
        /// <summary>
        /// Counts deposits accepted on this instance.
        /// </summary>
        private int timesUsed = 0;

        private Animator handleAnimator;
        private Vector3 originalRecPos;
        private Quaternion originalRecRot;
        /// <summary>
        /// Handle of the running visual sequence, kept so a new trigger can stop the old one first.
        /// </summary>
        private IEnumerator animIenu;
        /// <summary>
        /// Handle of the running processing or cooldown coroutine; Interact reads a non-null value
        /// during Cooldown as a real countdown in progress.
        /// </summary>
        private IEnumerator procIenu;

        /// <summary>
        /// Icon texture taken in Awake and put back after a cooldown and when the station is
        /// enabled.
        /// </summary>
        private Texture defaultIcon;
        private Color defaultIconEmissionColour;

        /// <summary>
        /// Upgrade rolled by Reset or EnableInteractivity for Cleanse stations; it is shown as the
        /// icon and granted at retrieval.
        /// </summary>
        private PlayerUpgradeData cachedUpgrade;
        /// <summary>
        /// Hint loop that runs while the player is focused on the station.
        /// </summary>
        private IEnumerator _hintIEnu;
        /// <summary>
        /// The one emission lerp in progress, replaced on each Focus and Unfocus.
        /// </summary>
        private IEnumerator _lerpIenu;
        void Awake() {
            this._api = Singleton<DollhouseAPI>.Instance;

            handleAnimator = GetComponentInChildren<Animator>();

            // Only renderers already on the Interactive layer are recorded, so the list can find
            // them again after DisableInteractivity moves them to Default.
            Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < allRenderers.Length; i++) {
                Renderer curRender = allRenderers[i];
                if (curRender.gameObject.layer == LayerMask.NameToLayer("Interactive")) {
                    interactiveRenderers.Add(curRender);
                }
            }

            // Stores the rest pose, because the processing animation tweens the recording mesh
            // into the slot and spins it, and Reset must put it back.
            if (recMeshTransform) {
                originalRecPos = recMeshTransform.position;
                originalRecRot = recMeshTransform.rotation;
            }

            // Caches the icon texture and emission colour before Reset or DisableInteractivity
            // overwrite the material.
            if (iconRenderer) {
                defaultIcon = iconRenderer.material.mainTexture;
                defaultIconEmissionColour = iconRenderer.material.GetColor("_EmissionColor");
            }
        }

        void Update() {
            if (isPulsing == true) {
                // The sine of Time.time·2π completes one pulse per second and is shifted from
                // −1..1 into 0..1, e.g. per is 1 at t = 0.25 s and 0 at t = 0.75 s.
                float per = (Mathf.Sin((Time.time * Mathf.PI * 2)) + 1) / 2f; //0 to 1

                // Taking the max with curEmission keeps a focused station from dimming under the
                // pulse, e.g. a pulse range of 0.1–0.125 with curEmission 0.5 gives a steady 0.5.
                float pingPongVal = Mathf.Max(Mathf.Lerp(minGlowVal, maxPulseVal, per), curEmission);

                for (int i = 0; i < this.glowRenderers.Count; i++) {
                    this.glowRenderers[i].material.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(pingPongVal));
                }
            }

            //flickering
            if (state.id == (int)StationState.Processing || curIntensity > 0f) {
                // Runs while Processing or while the ramp leaves some intensity; Perlin noise
                // sampled at 8 units per second is mapped into 0.4–1, e.g. noise 0.5 gives 0.7 of
                // curIntensity.
                float val = Mathf.PerlinNoise((Time.time * 8f), 0f); //noise
                float lerpVal = Mathf.Lerp(0.4f, 1f, val);

                this.SetLightBulb(lerpVal * curIntensity);
            }
        }

        private void SetLightBulb(float curVal = 0f) {
            // Clamped so alpha, the beam lerp and the light intensity stay within 0–1; the default
            // 0 switches everything off, which Reset and the end of the animation rely on.
            curVal = Mathf.Clamp01(curVal);

            if (lightBeam) {
                Color tempcol = Color.white; tempcol.a = curVal;
                lightBeam.material.color = tempcol;
                // The beam's _LerpEnd runs from 0.2 when off to 1.9 at full strength.
                lightBeam.material.SetFloat("_LerpEnd", Mathf.Lerp(0.2f, 1.9f, curVal));
            }
            
            if (lightSource) {
                if (curVal > 0f) {
                    lightSource.intensity = curVal;
                } else {
                    lightSource.intensity = 0f;
                }
            }

            if (lightBulb) {
                lightBulb.material.SetColor("_EmissionColor", Color.Lerp(Color.black, Color.white, curVal));
            }
        }
        /// <summary>
        /// Returns every visual to idle, rolls a new upgrade for Cleanse stations, and disables the
        /// station once its uses are spent. It runs on attach, at the end of each cooldown, and
        /// directly after the final retrieval.
        /// </summary>
        public void Reset() {
            this.SetLightBulb();

            if (handleAnimator) {
                handleAnimator.SetBool("Closed", false);
            }

            if (recMeshTransform) {
                recMeshTransform.gameObject.SetActive(false);

                recMeshTransform.position = originalRecPos;
                recMeshTransform.rotation = originalRecRot;

                Renderer recRend = recMeshTransform.GetComponent<Renderer>();
                // Sets _Cutoff back to zero, undoing the 0-to-1 cutoff ramp from the end of
                // _ProcessingAnimations.
                recRend.material.SetFloat("_Cutoff", 0f);
            }

            if (reelMeshTransform) {
                reelMeshTransform.gameObject.SetActive(false);
            }

            if (explosionTransform) {
                explosionTransform.gameObject.SetActive(false);
            }

            if (textRenderer) {
                textRenderer.text = string.Empty;
            }

            // A Cleanse station with uses left rolls a fresh upgrade for its icon; a null roll
            // leaves nothing to grant, so the station is disabled.
            if (iconRenderer && this.type == RecordingProcessedState.Cleanse) {
                if (state.count < maxUsableCount) { //cleanse
                    cachedUpgrade = _api.upgradeData.GetRandomUpgrade();
                    if (cachedUpgrade != null) {
                        iconRenderer.material.mainTexture = cachedUpgrade.icon;
                        iconRenderer.material.SetTexture("_EmissionMap", cachedUpgrade.icon);
                    } else {
                        DisableInteractivity();
                    }
                } else {
                    DisableInteractivity();
                }
            }

            // Other types, or a Cleanse station without an icon renderer, are disabled only when
            // the count is spent.
            if ((!iconRenderer || this.type != RecordingProcessedState.Cleanse) && state.count >= maxUsableCount) {
                DisableInteractivity();
            }

            // Only the owner writes the replicated id; other peers receive it.
            if (entity.isOwner) {
                state.id = (int)StationState.Idle;
                latestUnprocessed = -1;
            }
        }

        #region interactivity

        /// <summary>
        /// Registers with the stations manager and subscribes ProcessingAnimations to OnCollected
        /// before Reset runs. The count is zeroed first so that Reset's check for spent uses sees
        /// zero.
        /// </summary>
        public override void Attached() {
            this._api.stationsManager.Register(this);
            state.OnCollected += ProcessingAnimations;
            state.count = 0; //max uses

            this.Reset();
        }
        public override void Detached() {
            this._api.stationsManager.Unregister(this);
        }

        public void Interact(BoltEntity playerEntity) {
            // Server-time debounce, e.g. calls at 10.05 and 10.15 s: the second is dropped.
            if (BoltNetwork.ServerTime - lastInteractTime < 0.2f) return;
            lastInteractTime = BoltNetwork.ServerTime;

            if (_api.gameManager.IsSinglePlayer) {
                _api.tutorialManager.StationPausePopup(this.type);
            }

            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            if (playerEntity.hasControl) _api.UI.hudDisplay.HideMessageHintLine();

            // Idle: looks for the first collected recording whose processed state is -1 and that
            // no station is already processing for this player, e.g. with states [2, -1, -1] and
            // index 1 claimed elsewhere, index 2 is picked.
            if (state.id == (int)StationState.Idle) {
                var processedRec = playerState.invRecs.processedState;
                latestUnprocessed = -1;
                for (int i = 0; i < playerState.invRecs.curCollectedCount; i++) {
                    if (processedRec[i] == -1 && _api.stationsManager.IsProcessingId(playerEntity, i) == false) {
                        latestUnprocessed = i;
                        break;
                    }
                }

                if (latestUnprocessed == -1) {
                    if (playerEntity.hasControl) {
                        string no_recs_str = "msnorecs";
                        string translation = _api.local.GetStringValue(no_recs_str, string.Empty);
                        // Falls back to the raw key when localisation returns null or empty; the
                        // same pattern is used for the other hint messages.
                        if (translation == null || translation == string.Empty) {
                            translation = no_recs_str;
                        }
                        _api.UI.hudDisplay.ShowMessageHintOntimer(translation);
                    }
                    _api.interactionController.PlayCannotPickupSound();
                    return;
                } else {
                    this.timesUsed += 1;
                }

                // Claims the index in the stations manager so other stations skip it; the
                // recording id itself comes from Collected at that index.
                _api.stationsManager.SetProcessingId(playerEntity, latestUnprocessed);
                int recID = playerState.invRecs.Collected[latestUnprocessed];
                
                if (entity.isOwner) {
                    state.id = (int)StationState.Processing;

                    // Single player starts the animation directly; otherwise the Collected event
                    // reaches the OnCollected subscription added in Attached.
                    if(_api.gameManager.IsSinglePlayer) {
                        this.ProcessingAnimations();
                    } else {
                        state.Collected();
                    }
                    // Started on the owner only; it is what moves the state to Finished.
                    procIenu = _ProcessingWork(recID);
                    StartCoroutine(procIenu);
                }

                // Chase trigger, e.g. retrieval at 100 s and a window of 40: a deposit at 130 s
                // qualifies, one at 145 s does not. The monster is placed on a random hall node
                // 4–5 map block units from the station and then pursues it.
                if (_api.gameManager.IsSinglePlayer && _api.mapgen.isTutorial == false && Time.time - lastRetrieveTime < monsterChaseTriggerDuraion) {
                    Dollhouse.AI.MonsterAIController focusMon = _api.swarmManager.focus;
                    if (focusMon) {
                        MapNode tryNode = _api.mapgen.GetRandomHallNode(this.transform.position, _api.mapgen.MapBlockUnit * 4f, _api.mapgen.MapBlockUnit * 5f);
                        focusMon.TeleportTo(_api.mapgen.MapSpaceToWorldSpace(tryNode));

                        focusMon.DoPursuitAction(this.transform.position);
                    }
                }

                if (_api.mapgen.isTutorial == true) {
                    _api.tutorialManager.SetStationLocationUsed(this.transform.position);
                    _api.tutorialManager.PlayTutorialSequence("findStation");
                }
            } else if (state.id == (int)StationState.Finished) {
                int expToAdd = 0;

                if (entity.isOwner) {
                    if (this.type == RecordingProcessedState.Blacklisted) { //blacklist
                        playerState.invRecs.processedState[latestUnprocessed] = (int)RecordingProcessedState.Blacklisted;
                        expToAdd = 200;
                    } else if (this.type == RecordingProcessedState.Cleanse) { //give ability
                        playerState.invRecs.processedState[latestUnprocessed] = (int)RecordingProcessedState.Cleanse;
                        if (cachedUpgrade != null) {
                            _api.upgradeData.cachedUnlockedUpgrades.AddRef(cachedUpgrade.type, cachedUpgrade.id);
                            _api.UI.hudDisplay.UpdateCleansedAbilityDisplay(true);
                        }
                    } else {
                        playerState.invRecs.processedState[latestUnprocessed] = (int)RecordingProcessedState.Purified;
                        expToAdd = 50;
                    }
                }
                // Single-player tally: processed recordings minus spent ones plus deposits at the
                // puzzle-room door, where the last matching door wins. E.g. 3 − 1 + 2 = 4 against
                // a requirement of 4 plays "enoughMemory" in the tutorial.
                if (_api.gameManager.IsSinglePlayer) {
                    int curRecCount = 0;
                    foreach (var cur in playerState.invRecs.processedState) {
                        if (cur != (int)RecordingProcessedState.Unprocessed) {
                            curRecCount++;
                        }
                    }

                    int doorDepositCount = 0;
                    for (int i = 0; i < _api.doorsManager.doors.Count; i++) {
                        var curDoor = _api.doorsManager.doors[i];
                        if (curDoor.type == MapRoomType.PuzzleRoom) {
                            doorDepositCount = curDoor.doorDepositCount;
                        }
                    }

                    if (curRecCount - _api.pickups.totalRecsSpent + doorDepositCount >= _api.mapgen.Settings.recordingsControl.puzzleRequiredCount) {
                        if (_api.mapgen.isTutorial) {
                            _api.tutorialManager.PlayTutorialSequence("enoughMemory");
                        }
                    } else if (_api.mapgen.isTutorial) {
                        _api.tutorialManager.PlayTutorialSequence("returnStation");
                    }

                    // The chase window is measured from this time at the next deposit.
                    lastRetrieveTime = Time.time;
                }

                _api.statsManager.AddToExp(expToAdd);
                _api.statsManager.AddToStat(StatisticType.archivedMemories);
                
                if (recordingSource && retrieveClip) {
                    this.recordingSource.PlayOneShot(retrieveClip);
                }

                // Cooldown is written before the count rises, so the last retrieval still passes
                // through Cooldown before Reset sets Idle.
                if (entity.isOwner) {
                    state.id = (int)StationState.Cooldown;
                }

                // With maxUsableCount 5, the fifth retrieval raises count to 5. Cooldown is then
                // skipped, and Reset disables the station.
                state.count++;

                if (state.count < maxUsableCount) {
                    procIenu = _PerformCooldown();
                    StartCoroutine(procIenu);
                } else {
                    this.Reset();
                }
            } else {
                // Only the controlling player sees the refusal message and hears the sound;
                // Processing shows the in-use key.
                if (playerEntity.hasControl) {
                    string translateKey = string.Empty;
                    if (state.id == (int)StationState.Cooldown) {
                        if (procIenu != null) {
                            translateKey = "mscooldown"; //on cooldown display
                        } else {
                            translateKey = "mscantuse"; //cooldown but blocked by temp station collect in progress
                        }
                    } else {
                        translateKey = "msinuse"; //busy display
                    }

                    string translation = _api.local.GetStringValue(translateKey, string.Empty);
                    if (translation == null || translation == string.Empty) {
                        translation = translateKey;
                    }
                    _api.UI.hudDisplay.ShowMessageHintOntimer(translation);
                    _api.interactionController.PlayCannotPickupSound();
                }
            }
        }

        /// <summary>
        /// Closes the handle, shows the cooldown icon and the countdown, loops the ticking audio,
        /// and counts down cooldownDuration seconds with pausing taken into account. It then
        /// restores the icon and calls Reset, which sets Idle on the owner.
        /// </summary>
        private IEnumerator _PerformCooldown() {
            if (reelMeshTransform) {
                reelMeshTransform.gameObject.SetActive(false);
            }

            if (recMeshTransform) {
                recMeshTransform.gameObject.SetActive(false);
            }

            if (handleAnimator) {
                handleAnimator.SetBool("Closed", true);
            }
            if (handleSource && handleLatchClip) {
                handleSource.PlayOneShot(handleLatchClip);
            }

            var cooldownStartTime = Time.time;
            var lastUpdateTextTime = Time.time;

            if (textRenderer) {
                textRenderer.text = this.cooldownDuration.ToString();
            }

            if (iconRenderer) {
                iconRenderer.material.mainTexture = cooldownTexture;
                iconRenderer.material.SetTexture("_EmissionMap", cooldownTexture);
            }
            
            if (recordingSource && tickingClip) {
                recordingSource.clip = tickingClip;
                recordingSource.loop = true;
                recordingSource.Play();
            }
            // Leaving the level breaks the loop early, but the closing steps and Reset still run.
            while (Time.time - cooldownStartTime < this.cooldownDuration) {
                if(_api.exitedLevel) break;

                // While paused, both start times move forward by each frame's delta so paused time
                // does not count, e.g. 3 s paused stretches a 40 s cooldown to about 43 s.
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    cooldownStartTime += Time.deltaTime;
                    lastUpdateTextTime += Time.deltaTime;
                    if (recordingSource.isPlaying) {
                        recordingSource.Pause();
                    }
                }
                else if(!recordingSource.isPlaying) recordingSource.UnPause();
                // The text shows the remaining seconds truncated, e.g. 40 − 12.3 gives "27". The
                // baseline keeps the overshoot, so 1.02 s elapsed makes the next baseline
                // Time.time − 0.02.
                if (textRenderer && Time.time - lastUpdateTextTime > 1f) {
                    textRenderer.text = ((int)(cooldownDuration - Time.time + cooldownStartTime)).ToString();
                    lastUpdateTextTime = Time.time - ((Time.time - lastUpdateTextTime) - 1f);
                }

                yield return new WaitForEndOfFrame();
            }

            if (textRenderer) {
                textRenderer.text = "0";
            }

            if (recordingSource) {
                recordingSource.Stop();
                if (resetClip) {
                    recordingSource.PlayOneShot(resetClip);
                }
            }

            if (handleAnimator) {
                handleAnimator.SetBool("Closed", false);
            }

            // Half a second between the reset sound and the icon restore and Reset.
            yield return new WaitForSeconds(0.5f);

            if (iconRenderer) {
                iconRenderer.material.mainTexture = defaultIcon;
                iconRenderer.material.SetTexture("_EmissionMap", defaultIcon);
            }

            this.Reset();

            procIenu = null;
        }

        /// <summary>
        /// Runs on the owner only. It stops any running projection, waits 1.25 s with pausing taken
        /// into account, then sends a RecordingPlayback event to the server only. It waits for the
        /// projection to start and then to end, adds 2 s, and sets Finished.
        /// </summary>
        private IEnumerator _ProcessingWork(int recId) {
            if (_api.recordingsManager.isProjecting) {
                _api.recordingsManager.StopProjections();
            }

            var waitDuration = 1.25f;
            var startTime = Time.time;
            while (Time.time - startTime < waitDuration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            RecordingPlayback playbackStart = RecordingPlayback.Create(Bolt.GlobalTargets.OnlyServer);
            // Blacklisted stations flag their playback as standby.
            playbackStart.isPleaseStandby = (type == RecordingProcessedState.Blacklisted);
            playbackStart.recID = recId;
            playbackStart.timeAdded = 0f;
            playbackStart.Send();

            // Polled every frame until the recordings manager reports that projection has begun.
            while (_api.recordingsManager.isProjecting == false) {
                yield return new WaitForEndOfFrame();
            }

            // The duration comes from the recording entry when recId is within
            // RecordingsAvailable, otherwise 5 s.
            if (recId < _api.recordingsManager.RecordingsAvailable.Count) {
                waitDuration = _api.recordingsManager.RecordingsAvailable[recId].duration;
            } else {
                waitDuration = 5f;
            }

            startTime = Time.time;
            while (_api.recordingsManager.isProjecting) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            waitDuration = 2f;
            startTime = Time.time;
            while (Time.time - startTime < waitDuration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            if (_api.mapgen.isTutorial == true) {
                _api.tutorialManager.PlayTutorialSequence("promptReturn");
            }

            yield return new WaitForEndOfFrame();

            // Finished lets the next Interact retrieve the result.
            state.id = (int)StationState.Finished;

            procIenu = null;
        }

        /// <summary>
        /// Stops any sequence still running so that only one animation coroutine drives the mesh,
        /// light and audio.
        /// </summary>
        private void ProcessingAnimations() {
            Debug.Log("Process Station Animation", this.gameObject);
            if (animIenu != null) {
                StopCoroutine(animIenu);
            }

            animIenu = _ProcessingAnimations();
            StartCoroutine(animIenu);
        }
        /// <summary>
        /// Deposit sound and processing loop, a 1 s bounce tween of the mesh into the slot, a 1.1 s
        /// wait, and the handle latching. Then the bulb ramps up over 1 s, the mesh spins while
        /// projecting, and finally the reel and burst appear while the bulb ramps down and the mesh
        /// fades and hides.
        /// </summary>
        private IEnumerator _ProcessingAnimations() {
            if (recordingSource && depositClip) {
                recordingSource.PlayOneShot(depositClip);
            }

            if (recordingSource && processingClip) {
                recordingSource.clip = processingClip;
                recordingSource.loop = true;
                recordingSource.Play();
            }

            if (recMeshTransform && recTargetTransform) {
                recMeshTransform.gameObject.SetActive(true);

                //main mover to interact
                iTween.MoveTo(recMeshTransform.gameObject, iTween.Hash("position", recTargetTransform, "time", 1f, "easetype", iTween.EaseType.easeOutBounce));
                iTween.RotateTo(recMeshTransform.gameObject, iTween.Hash("rotation", recTargetTransform, "time", 1f, "easetype", iTween.EaseType.easeOutBounce));
            }

            var waitDuration = 1.1f; 
            var startTime = Time.time;
            while (Time.time - startTime < waitDuration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            if (handleAnimator) {
                handleAnimator.SetBool("Closed", true);
            }
            if (handleSource && handleLatchClip) {
                handleSource.PlayOneShot(handleLatchClip);
            }
            
            float timer = 0f;
            // The timer advances only while unpaused, so a pause freezes the ramp. The Hermite
            // endpoints lie outside 0–1, so clamping holds off and full for part of the second.
            while (timer < 1f) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                curIntensity = Mathf.Clamp01(Mathfx.Hermite(-0.1f, 1.1f, timer));

                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            waitDuration = 0.15f; 
            startTime = Time.time;
            while (Time.time - startTime < waitDuration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            // Spin speed in degrees per second rises linearly from 0 to 1080 over the first 3 s of
            // projection and then holds, e.g. 540 °/s at 1.5 s, about the mesh's local forward
            // axis.
            float sourceRot = 0f;
            float targetRot = 360f * 3;

            float curTime = 0f;

            waitDuration = 3.75f; 
            startTime = Time.time;
            while (_api.recordingsManager.isProjecting) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    startTime += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                if (recMeshTransform) {
                    float curSpeed = Mathf.Lerp(sourceRot, targetRot, Mathf.Clamp01(curTime / 3f));
                    curTime += Time.deltaTime;

                    recMeshTransform.Rotate(Vector3.forward, Time.deltaTime * curSpeed, Space.Self);
                }

                // Stations that are not Blacklisted ease the focus light toward 20 at a rate of
                // 0.25·dt per frame.
                if (focusLight && this.type != RecordingProcessedState.Blacklisted) {
                    focusLight.intensity = Mathf.Lerp(focusLight.intensity, 20f, Time.deltaTime * 0.25f);
                }

                yield return new WaitForEndOfFrame();
            }

            if (recordingSource && processingClip) {
                recordingSource.Stop();
            }

            if (reelMeshTransform) {
                reelMeshTransform.gameObject.SetActive(true);
            }

            if (explosionTransform) {
                explosionTransform.gameObject.SetActive(true);
            }

            if (recordingSource && completeClip) {
                recordingSource.PlayOneShot(completeClip);
            }

            timer = 0f;
            while (timer < 1f) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused) {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                // The bulb follows the mirrored curve down while curVisible rises from 0 to 1 and
                // feeds the mesh's _Cutoff.
                curIntensity = Mathf.Clamp01(Mathfx.Hermite(1.1f, -0.1f, timer));

                float curVisible = Mathf.Clamp01(Mathfx.Hermite(-0.05f, 1.05f, timer));

                if (focusLight && this.type != RecordingProcessedState.Blacklisted) {
                    // The focus light eases back toward 1 here and is snapped to exactly 1 after
                    // the loop.
                    focusLight.intensity = Mathf.Lerp(focusLight.intensity, 1f, Time.deltaTime * 5f);
                }

                if (recMeshTransform) {
                    Renderer recRend = recMeshTransform.GetComponent<Renderer>();
                    recRend.material.SetFloat("_Cutoff", curVisible);
                }

                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            if (handleAnimator) {
                handleAnimator.SetBool("Closed", false);
            }
            this.SetLightBulb();

            if (focusLight && this.type != RecordingProcessedState.Blacklisted) {
                focusLight.intensity = 1f;
            }

            if (recMeshTransform) {
                recMeshTransform.gameObject.SetActive(false);
            }
            
            animIenu = null;
        }

        /// <summary>
        /// Called when the player is looking near or at the station, will provide tooltips and UI visibility
        /// </summary>
        public void Focus() {
            // The hint loop is started only once per focus; the emission lerp is always restarted
            // toward maxGlowVal, replacing any lerp in progress.
            if (_hintIEnu == null) {
                _hintIEnu = _HintMessageDisplay();
                StartCoroutine(_hintIEnu);
            }
            if (_lerpIenu != null) StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }
        /// <summary>
        /// Each frame while focused, shows a hint for the current state (none during Cooldown) and
        /// a type label; the Unprocessed type shows no label.
        /// </summary>
        private IEnumerator _HintMessageDisplay() {
            while (true) {
                if (state.id == (int)StationState.Idle) {
                    if (this.type == RecordingProcessedState.Blacklisted) { //blacklist
                        _api.UI.hudDisplay.ShowMessageHint("popblackmem");
                    } else {
                        _api.UI.hudDisplay.ShowMessageHint("popsecmem");
                    }
                } else if (state.id == (int)StationState.Processing) {
                    _api.UI.hudDisplay.HideMessageHintLine();
                } else if (state.id == (int)StationState.Finished) {
                    _api.UI.hudDisplay.ShowMessageHint("popextractedmem");
                }

                switch (this.type) {
                    case RecordingProcessedState.Blacklisted: _api.UI.hudControls.ShowTargetInteractiveInfo("Blacklist"); break;
                    case RecordingProcessedState.Cleanse: _api.UI.hudControls.ShowTargetInteractiveInfo("Cleanse"); break;
                    case RecordingProcessedState.Purified: _api.UI.hudControls.ShowTargetInteractiveInfo("Secure"); break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Called when the player is looking away from the station, will disable tooltips and UI visibility
        /// </summary>
        public void Unfocus() {
            // Hides the hint, ends the hint loop, and lerps the glow back down to minGlowVal.
            _api.UI.hudDisplay.HideMessageHintLine();
            if (_hintIEnu != null) {
                StopCoroutine(_hintIEnu);
                _hintIEnu = null;
            }
            if (_lerpIenu != null) StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        /// <summary>
        /// Called when the entity has seen the player, intended for the entity to start pulsing
        /// </summary>
        public void GiveAttention() {
            // While set, Update rewrites the glow every frame; once cleared, the last value stays
            // until an emission lerp changes it.
            isPulsing = true;
        }

        /// <summary>
        /// Called when the entity no longer sees the player, intended for the entity to stop pulsing
        /// </summary>
        public void TakeAttention() {
            isPulsing = false;
        }

        /// <summary>
        /// Called to enable the station
        /// </summary>
        public void EnableInteractivity() {
            // Cleanse stations roll a fresh upgrade and stay disabled if none is available; a
            // spent count also blocks enabling. When blocked, nothing changes.
            bool canEnable = true;

            if (this.type == RecordingProcessedState.Cleanse) { //test if cleanses are available, else may be nothing to cleanse
                cachedUpgrade = _api.upgradeData.GetRandomUpgrade();
                if (cachedUpgrade == null) {
                    canEnable = false;
                }
            }

            if (state.count >= maxUsableCount) {
                canEnable = false;
            }

            if (canEnable) {
                this._disabled = false;

                for (int i = 0; i < interactiveRenderers.Count; i++) {
                    interactiveRenderers[i].gameObject.layer = LayerMask.NameToLayer("Interactive");
                }

                if (iconRenderer) {
                    if (this.type == RecordingProcessedState.Cleanse) {
                        iconRenderer.material.mainTexture = cachedUpgrade.icon;
                        iconRenderer.material.SetTexture("_EmissionMap", cachedUpgrade.icon);
                    } else {
                        // Restores the emission colour that DisableInteractivity set to black.
                        iconRenderer.material.mainTexture = defaultIcon;
                        iconRenderer.material.SetColor("_EmissionColor", defaultIconEmissionColour);
                        iconRenderer.material.SetTexture("_EmissionMap", defaultIcon);
                    }
                }

                if (focusLight) {
                    focusLight.enabled = true;
                }
            }
        }

        /// <summary>
        /// Called to disable the station
        /// </summary>
        public void DisableInteractivity() {
            // Moves the interactive renderers to Default, shows the disabled icon with black
            // emission, turns off the focus light, and stops the hint loop; the emission lerp is
            // left running.
            this._disabled = true;

            for (int i = 0; i < interactiveRenderers.Count; i++) {
                interactiveRenderers[i].gameObject.layer = LayerMask.NameToLayer("Default");
            }

            if (iconRenderer) {
                iconRenderer.material.mainTexture = disabledTexture;
                iconRenderer.material.SetColor("_EmissionColor", Color.black);
                iconRenderer.material.SetTexture("_EmissionMap", disabledTexture);
            }

            if (focusLight) {
                focusLight.enabled = false;
            }
            if (_hintIEnu != null) {
                StopCoroutine(_hintIEnu);
                _hintIEnu = null;
            }
        }
        #endregion

        #region Smooth Lerps

        /// <summary>
        /// Exponential approach at 5·dt per frame until within 0.01, then snaps to the target. E.g.
        /// from 0 to 0.5 at 60 fps, each frame closes about 8% of the gap and the lerp takes about
        /// 45 frames (0.75 s).
        /// </summary>
        private IEnumerator LerpMeshEmission(float lerpTarget) {
            while (Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);

                for (int i = 0; i < this.glowRenderers.Count; i++) {
                    this.glowRenderers[i].material.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
                }

                yield return new WaitForEndOfFrame();
            }
            curEmission = lerpTarget;

            for (int i = 0; i < this.glowRenderers.Count; i++) {
                this.glowRenderers[i].material.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
            }

            _lerpIenu = null;
        }
        #endregion
    }
}

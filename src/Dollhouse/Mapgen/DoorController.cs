/*
 * Runs one networked door: on attach it reads its setup token, builds the door mesh, sounds and
 * optional lock from the theme resources, and registers with the doors manager. Player interaction
 * flows through Interact into an entry/exit path or a normal path, which can spend keys or deposit
 * recordings for puzzle and treasure rooms. Open, Close, SlamClose and Interrupt start coroutines
 * that write state.angle on the owner and leave the per-step rotation in curDeltaAngle. Non-owners
 * follow the replicated open and angle values through state callbacks. The mesh only turns when
 * UpdateTransformState is called, and focus, flash and pulse effects drive the emission glow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bolt;
using Dollhouse.AI;
using Dollhouse.Multiplayer;
using UnityEngine;
using UnityEngine.Audio;

namespace Dollhouse.Mapgen
{
    /// <summary>
    /// Bolt behaviour bound to IDoorState, the replicated door state. state.open codes the door as
    /// 0 open, 2 closed and 3 slam closed, and state.angle holds the swing in degrees from the
    /// closed pose.
    /// </summary>
    public class DoorController : EntityBehaviour<IDoorState>
    {
        /// <summary>
        /// True while an angle coroutine is moving the mesh. OnDoorHingeOpen skips its knob sound
        /// while it is set.
        /// </summary>
        bool isInTranstion = false;
        public Transform pivot;
        /// <summary>
        /// Full swing in degrees. Angles are measured as the unsigned angle between the mesh's
        /// forward and originalOrientation, and animations run between 0 and this value.
        /// </summary>
        public float maxOpeningAngle;
        [SerializeField] AudioSource doorHingeSrc;
        [SerializeField] AudioSource doorKnobSrc;
        /// <summary>
        /// Looping howl that is silent while the door is open and raised to full volume when it
        /// closes. Attached creates one when none is assigned.
        /// </summary>
        [SerializeField] AudioSource howlSource;
        [SerializeField] Transform lockParentTransform;
        public Transform lockTransform { get { return lockParentTransform; } }
        int _id;
        DollhouseAPI _api;
        LockController lockControls;
        /// <summary>
        /// Forward direction of the mesh right after it is spawned closed. Every start angle in the
        /// coroutines is measured against it.
        /// </summary>
        Vector3 originalOrientation;
        bool _disabled;
        bool _isEntryDoor;
        bool _isExitDoor;
        MapRoomType _doorType;
        bool _hasUnlocked;
        /// <summary>
        /// Only one angle animation runs at a time: each starter stops the coroutine held here
        /// before storing the new one, so two coroutines never write curDeltaAngle or state.angle
        /// together.
        /// </summary>
        IEnumerator _doorAnim;
        /// <summary>
        /// Time.time of the last hinge or slam sound. Hinge sounds wait noPlaySoundDuration (1 s)
        /// after it, and the interpolation slam sound waits 2 s.
        /// </summary>
        float playedSoundTime;
        /// <summary>
        /// For puzzle and treasure doors, set once the door has been opened or marked as already
        /// paid for, so later interactions open it directly instead of depositing again.
        /// </summary>
        bool hasOpenedDoor;
        /// <summary>
        /// Set while DelayedDoorOpen waits on the recording animation, so a second interaction in
        /// that window goes through the deposit branch rather than opening early.
        /// </summary>
        bool isSpecialRoomOpening;
        /// <summary>
        /// Rotation still to be applied to the mesh, in degrees. Each coroutine step overwrites it
        /// rather than adding to it, so UpdateTransformState has to run between steps for the mesh
        /// to follow every step.
        /// </summary>
        float curDeltaAngle;

        /// <summary>
        /// BoltNetwork.ServerTime of the last recording deposit. Interact ignores all input for 2.1
        /// s after it so the deposit animation can play.
        /// </summary>
        float lastDeposited;
        /// <summary>
        /// Starts at -1 so the first Interact passes the 0.1 s throttle.
        /// </summary>
        float lastInteractTime = -1;
        float noPlaySoundDuration = 1;

        //interruption variables
        int interruptCount;

        /// <summary>
        /// Recordings already paid into this door. It is seeded from levelProgress.unlockedDoors in
        /// SetupDoor and raised by each deposit in _InteractNormal.
        /// </summary>
        int _doorDepositCount;

        //state properties
        public bool isDisabled { get { return _disabled; } }
        public bool isEntryDoor { get { return _isEntryDoor; } }
        public bool isExitDoor { get { return _isExitDoor; } }
        /// <summary>
        /// True only for open code 0. When the entity is not attached, this and the other open-code
        /// checks report false.
        /// </summary>
        public bool isOpen
        {
            get
            {
                if (!entity.isAttached)
                {
                    return false;
                }

                return state.open == 0;
            }
        }
        /// <summary>
        /// Covers both a normal close (2) and a slam (3), so Close and the interaction branches
        /// treat a slammed door as closed.
        /// </summary>
        public bool isClosed
        {
            get
            {
                if (!entity.isAttached)
                {
                    return false;
                }

                return state.open == 2 || state.open == 3;
            }
        }
        public bool isSlamClosed
        {
            get
            {
                if (!entity.isAttached)
                {
                    return false;
                }

                return state.open == 3;
            }
        }
        /// <summary>
        /// Based on the replicated angle rather than the open code, so a door marked closed can
        /// still be swinging shut. It reports true when no entity is attached.
        /// </summary>
        public bool isCompletelyClosed
        {
            get
            {
                if (!entity.isAttached)
                {
                    return true;
                }

                return state.angle < 1f;
            }
        }
        /// <summary>
        /// True within 1 degree of maxOpeningAngle. With a 90 degree swing, any angle above 89
        /// counts.
        /// </summary>
        public bool isCompletelyOpened
        {
            get
            {
                if (!entity.isAttached)
                {
                    return false;
                }

                return Mathf.Abs(maxOpeningAngle - state.angle) < 1;
            }
        }
        public bool isLocked
        {
            get
            {
                return state.isLocked;
            }
        }
        bool inCollision = false;
        DoorSoundClips doorSoundClips;
        public int id { get { return _id; } }
        public MapRoomType type { get { return _doorType; } }
        public bool hasUnlocked { get { return _hasUnlocked; } }
        /// <summary>
        /// UpdateTransformState uses this to skip frames with no pending rotation.
        /// </summary>
        bool needToUpdateTransform
        {
            get
            {
                return curDeltaAngle != 0;
            }
        }
        public int doorDepositCount { get { return _doorDepositCount; } }
        public Transform doorMeshTransform
        {
            get
            {
                return doorMesh.transform;
            }
        }
        GameObject doorMesh;
        List<Renderer> doorMeshRenderers = new List<Renderer>();
        List<Renderer> plankRenderers = new List<Renderer>();

        bool isPulsing;
        float curEmission = 0;
        /// <summary>
        /// Running emission coroutine (LerpMeshEmission or FlashAnim). Focus, Unfocus and Flash
        /// stop it before starting a new one so two fades never fight over curEmission.
        /// </summary>
        IEnumerator _lerpIenu;
        [SerializeField] Color glowCol = Color.white;
        /// <summary>
        /// Emission levels for the unfocused and focused glow, faded between by LerpMeshEmission.
        /// minGlowVal is also the starting glow set in SetupDoor.
        /// </summary>
        [SerializeField, Range(0, 1)] float minGlowVal;
        [SerializeField, Range(0, 1)] float maxGlowVal = .5f;

        /// <summary>
        /// Registers the door with the doors manager and picks up a LockController that may already
        /// be a child. Lock builds one from the theme when none is found.
        /// </summary>
        void Start()
        {
            _api = DollhouseAPI.Instance;
            lockControls = GetComponentInChildren<LockController>();

            _api.doorsManager.Register(this);
        }

        /// <summary>
        /// Hooks the Bolt events and property callbacks before anything else. The owner then marks
        /// the door closed (2), which on other peers reaches UpdateDoorState through the "open"
        /// callback. The attach token carries the door id and its disabled, locked, entry and exit
        /// flags, which feed SetupDoor.
        /// </summary>
        public override void Attached()
        {
            state.OnDoorUnlocked += OnDoorUnlocked;
            state.OnDoorLocked += OnDoorLocked;
            state.OnDoorOpen += OnDoorOpen;
            state.AddCallback("open", UpdateDoorState);
            state.AddCallback("angle", UpdateDoorAngle);
            if (entity.isOwner)
            {
                state.open = 2;
            }

            if (entity.attachToken != null)
            {
                DoorCustomizationToken customData = (DoorCustomizationToken)entity.attachToken;
                _id = customData.id;
                SetupDoor(customData.isDisabled, customData.isLocked, customData.isEntry, customData.isExit);
            }
            // Picks one of the theme's howl clips at random and starts it looping at volume 0. The
            // hinge handlers later raise it to 1 when the door closes and drop it back when it
            // opens.
            List<AudioClip> howlClips = _api.mapgen.themeResources.howlingDoors;
            if (howlClips.Count > 0)
            {
                if (howlSource != null)
                {
                    howlSource.clip = howlClips[UnityEngine.Random.Range(0, howlClips.Count)];
                    howlSource.volume = 0;
                    howlSource.loop = true;
                    howlSource.Play();
                }
                else
                {
                    // No howl source was assigned, so a 3D source is built on the first mixer
                    // group matching "Doors". It uses logarithmic rolloff from 2.48 to 120 units.
                    howlSource = gameObject.AddComponent<AudioSource>();
                    howlSource.outputAudioMixerGroup = _api.mixer.FindMatchingGroups("Doors")[0];
                    howlSource.maxDistance = 120;
                    howlSource.minDistance = 2.48f;
                    howlSource.spatialBlend = 1;
                    howlSource.rolloffMode = AudioRolloffMode.Logarithmic;
                    howlSource.clip = howlClips[UnityEngine.Random.Range(0, howlClips.Count)];
                    howlSource.loop = true;
                    howlSource.volume = 0;
                    howlSource.Play();
                }
            }
        }

        /// <summary>
        /// Starts the looping Pulser glow. The isPulsing guard keeps repeated calls from stacking
        /// extra pulser coroutines. TakeAttention clears the flag, and Pulser exits on its next
        /// check.
        /// </summary>
        public void GiveAttention()
        {
            if (isPulsing)
            {
                return;
            }

            isPulsing = true;
            StartCoroutine(Pulser());
        }

        public void TakeAttention()
        {
            isPulsing = false;
        }

        /// <summary>
        /// Pulses every tagged renderer once per second. curVal = (sin(2πt)+1)/2 runs from 0 to 1,
        /// so at t = 0.25 s it is 1 and emission is 0.125. Taking the max with curEmission means a
        /// stronger focus glow is never dimmed by the pulse. While the game is globally paused it
        /// just waits a frame without updating.
        /// </summary>
        IEnumerator Pulser()
        {
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
            while (isPulsing)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    float curVal = (Mathf.Sin(Time.time * Mathf.PI * 2) + 1) / 2;
                    float emission = Mathf.Max(Mathf.Lerp(0, .125f, curVal), curEmission);
                    foreach (Renderer r in doorMeshRenderers)
                    {
                        r.GetPropertyBlock(_propBlock);
                        _propBlock.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(emission));
                        r.SetPropertyBlock(_propBlock);
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            yield break;
        }

        /// <summary>
        /// Builds the door from its token flags. Falls back to the API singleton when Start has not
        /// yet set _api. Then it links the door to the hallway model at its position, reparents it
        /// under the map root, and takes its type from the room it leads to, using NormalRoom when
        /// there is none.
        /// </summary>
        void SetupDoor(bool isDisabled, bool isLocked, bool isEntrance, bool isExit)
        {
            if (_api == null)
            {
                _api = DollhouseAPI.Instance;
            }
            HallwayModelController hwMod = _api.mapgen.GetMapNodeModelController(_api.mapgen.GetMapNode(transform.position)) as HallwayModelController;
            hwMod.SetDoorTo(this);
            transform.SetParent(_api.mapgen.mapRootTransform);
            MapRoom room = _api.mapgen.GetRoom(this);
            _doorType = room != null ? room.type : MapRoomType.NormalRoom;

            // In single player, outside the starting chapter, every door that is not an entry or
            // exit is forced to disabled.
            if (_api.gameManager.IsSinglePlayer && !_api.mapgen.isStartingChapter && !(isEntrance || isExit))
            {
                isDisabled = true;
            }

            // Mesh and clip choice. Entry and exit doors use the starter set, except Dressing or
            // FinalExit rooms, which use the exit set when the theme provides an exit mesh. Puzzle
            // doors use the puzzle set. Treasure doors use the treasure mesh with the puzzle
            // clips. All other doors keep the standard set.
            MapResources res = _api.mapgen.themeResources;
            GameObject doorObj = res.standardDoorMesh;
            doorSoundClips = res.standardDoorClips;
            if (isEntrance || isExit)
            {
                if (_doorType == MapRoomType.CuttingRoom)
                {
                    doorObj = res.starterDoorMesh;
                    doorSoundClips = res.startDoorClips;
                }
                else if ((_doorType == MapRoomType.DressingRoom || _doorType == MapRoomType.FinalExitRoom) && res.exitDoorMesh != null)
                {
                    doorObj = res.exitDoorMesh;
                    doorSoundClips = res.exitDoorClips;
                }
                else
                {
                    doorObj = res.starterDoorMesh;
                    doorSoundClips = res.startDoorClips;
                }
            }
            else if (_doorType == MapRoomType.PuzzleRoom)
            {
                doorObj = res.puzzleDoorMesh;
                doorSoundClips = res.puzzleDoorClips;
            }
            else if (_doorType == MapRoomType.TreasureRoom)
            {
                doorObj = res.treasureDoorMesh;
                doorSoundClips = res.puzzleDoorClips;
            }

            if (_doorType != MapRoomType.NormalRoom && _api.mapgen.themeResources.requireDoorMeshReplacement)
            {
                hwMod.RemoveDoorFrames(_api.mapgen.themeResources.doorwayMeshPrefab);
            }
            // The prefab's own local offset is rotated into the door's frame and added to its
            // position, so the spawned mesh keeps its authored offset from the hinge object.
            doorMesh = Instantiate(doorObj, transform.position + transform.rotation * doorObj.transform.localPosition, transform.rotation, transform);
            curEmission = minGlowVal;
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
            Renderer[] mrs = doorMesh.GetComponentsInChildren<Renderer>(true);
            // Only renderers on the "Interactive" layer are collected. They are the ones that
            // glow, get hidden and shown, and are moved to Default when interactivity is disabled.
            foreach (Renderer r in mrs)
            {
                if (r.gameObject.layer == LayerMask.NameToLayer("Interactive"))
                {
                    doorMeshRenderers.Add(r);
                    r.GetPropertyBlock(_propBlock);
                    _propBlock.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
                    r.SetPropertyBlock(_propBlock);
                }
            }

            originalOrientation = doorMesh.transform.forward;

            // Once the exit room has been reached in this level's progress, every door is
            // disabled. Planks are only nailed across NormalRoom doors.
            if (isDisabled ||_api.levelProgress.HasFlag(CompletedLevelSectionsType.ReachedExitRoom))
            {
                DisableInteractivity(type == MapRoomType.NormalRoom);
            }

            if (isEntrance)
            {
                _isEntryDoor = true;
            }
            else if (isExit)
            {
                _isExitDoor = true;
            }
            if (isLocked)
            {
                Lock();
            }

            PuzzleDoorController dAnim = doorMesh.GetComponent<PuzzleDoorController>();
            // Number of recordings needed to open the door. Puzzle and treasure rooms read their
            // counts from the recordings settings; other types need 1.
            int targetRecAmt = 1;
            if (type == MapRoomType.TreasureRoom)
            {
                targetRecAmt = _api.mapgen.Settings.recordingsControl.treasureRequiredCount;
            }
            else if(type == MapRoomType.PuzzleRoom)
            {
                targetRecAmt = _api.mapgen.Settings.recordingsControl.puzzleRequiredCount;
            }
            // Previously saved deposits for this door id. An id outside the saved list, including
            // a negative one, counts as 0 deposits.
            _doorDepositCount = (_id >= 0 && _id < _api.levelProgress.unlockedDoors.Count) ? _api.levelProgress.unlockedDoors[_id] : 0;

            // Restores saved progress. A fully paid normal door is unlocked. A fully paid puzzle
            // or treasure door is marked opened, its animation is jumped to the end, and the full
            // required count is booked through DepositRecs. A partly paid special door books only
            // what was saved. For example, 2 of 3 deposits books 2.
            if (_doorDepositCount >= targetRecAmt)
            {
                switch (type)
                {
                    case MapRoomType.NormalRoom:
                        state.isLocked = false;
                        state.DoorUnlocked();
                        break;
                    case MapRoomType.TreasureRoom:
                    case MapRoomType.PuzzleRoom:
                        hasOpenedDoor = true;
                        _hasUnlocked = true;
                        if (dAnim)
                        {
                            dAnim.CompleteAnimation();
                        }
                        if(type == MapRoomType.TreasureRoom)
                        {
                            _api.pickups.DepositRecs(_api.mapgen.Settings.recordingsControl.treasureRequiredCount, true);
                        }
                        else
                        {
                            _api.pickups.DepositRecs(_api.mapgen.Settings.recordingsControl.puzzleRequiredCount, true);
                        }
                        break;
                }
            }
            else if(type == MapRoomType.TreasureRoom || type == MapRoomType.PuzzleRoom)
            {
                _api.pickups.DepositRecs(_doorDepositCount, true);
            }

            // Shows the remaining requirement on the door mesh without animating. For example, a
            // required count of 3 with 1 saved deposit shows 2.
            if (type == MapRoomType.TreasureRoom)
            {
                if (dAnim)
                {
                    dAnim.UpdateRequirement(_api.mapgen.Settings.recordingsControl.treasureRequiredCount - _doorDepositCount, false);
                }
            }
            else if (type == MapRoomType.PuzzleRoom)
            {
                if (dAnim)
                {
                    dAnim.UpdateRequirement(_api.mapgen.Settings.recordingsControl.puzzleRequiredCount - _doorDepositCount, false);
                }
            }

            if (type == MapRoomType.TreasureRoom || type == MapRoomType.PuzzleRoom)
            {
                if (_disabled)
                {
                    LightController[] lcs = doorMesh.GetComponentsInChildren<LightController>();
                    foreach(LightController lc in lcs)
                    {
                        lc.LightsOff();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the theme's lock system at the lock anchor the first time a door without a
        /// LockController is locked, and wires it to the mesh's interaction controller. Then it
        /// sets the replicated flag and closes the lock.
        /// </summary>
        public void Lock()
        {
            if (lockControls == null)
            {
                MapResources res = _api.mapgen.themeResources;
                GameObject l = Instantiate(res.lockSystem, lockParentTransform.position, lockParentTransform.rotation);
                l.transform.SetParent(transform);
                lockControls = l.GetComponent<LockController>();
                lockControls.Setup(doorMesh.GetComponent<DoorMeshInteractionController>());
            }
            state.isLocked = true;
            lockControls.Lock();
        }

        /// <summary>
        /// Raises the DoorUnlocked event, which runs OnDoorUnlocked for the unlock sound and lock
        /// animation, and then clears the replicated flag.
        /// </summary>
        public void Unlock()
        {
            state.DoorUnlocked();
            state.isLocked = false;
        }

        /// <summary>
        /// Moves the glowing renderers and the mesh root to the Default layer. With placePlanks, it
        /// turns on the child plank group, picks one random plank layout, remembers its renderers
        /// so Hide and Show cover them, and freezes the entity.
        /// </summary>
        public void DisableInteractivity(bool placePlanks = false)
        {
            if (type == MapRoomType.CuttingRoom)
            {
                Debug.Log("Disabling Cutting Room Door");
            }
            _disabled = true;
            if (placePlanks)
            {
                GroupModelController mc = GetComponentInChildren<GroupModelController>(true);
                if (mc != null)
                {
                    if (!mc.gameObject.activeSelf)
                    {
                        mc.gameObject.SetActive(true);
                    }
                    mc.PickRandomOption();
                    plankRenderers.AddRange(mc.GetComponentsInChildren<MeshRenderer>());
                }
            }
            foreach (Renderer r in doorMeshRenderers)
            {
                r.gameObject.layer = LayerMask.NameToLayer("Default");
            }
            doorMesh.gameObject.layer = LayerMask.NameToLayer("Default");
            if (placePlanks)
            {
                StartCoroutine(FreezeEntity());
            }
        }

        /// <summary>
        /// Undoes the layer change of DisableInteractivity and unfreezes the entity. It does not
        /// remove planks or restore a destroyed rigidbody.
        /// </summary>
        public void EnableInteractivity()
        {
            _disabled = false;
            foreach (Renderer r in doorMeshRenderers)
            {
                r.gameObject.layer = LayerMask.NameToLayer("Interactive");
            }
            doorMesh.gameObject.layer = LayerMask.NameToLayer("Interactive");
            if (entity.isFrozen)
            {
                entity.Freeze(false);
            }
        }

        public void Hide()
        {
            foreach (Renderer r in doorMeshRenderers)
            {
                r.enabled = false;
            }
            foreach (Renderer r in plankRenderers)
            {
                r.enabled = false;
            }
        }

        public void Show()
        {
            foreach (Renderer r in doorMeshRenderers)
            {
                r.enabled = true;
            }
            foreach (Renderer r in plankRenderers)
            {
                r.enabled = true;
            }
        }

        /// <summary>
        /// Makes the plank-sealed door static for good. The optimizer is switched off and the
        /// rigidbody made kinematic at once. The coroutine waits for the level to finish loading
        /// before freezing the Bolt entity, then renames the object and destroys the rigidbody.
        /// </summary>
        IEnumerator FreezeEntity()
        {
            PickupOptimizer optimizer = GetComponent<PickupOptimizer>();
            if (optimizer)
            {
                optimizer.enabled = false;
            }
            Rigidbody doorRig = doorMesh.GetComponentInChildren<Rigidbody>();
            doorRig.isKinematic = true;
            while(!_api.levelLoaded) yield return new WaitForEndOfFrame();
            if (entity.canFreeze)
            {
                entity.Freeze(true);
            }
            gameObject.name = "Fake Door";
            Destroy(doorRig);
        }

        /// <summary>
        /// Picks the hint for the door under the cursor. Exit doors hint by level: the final level
        /// gets its own text, even level numbers "dressing", odd ones "cutting". Locked doors hint
        /// by whether the local player holds any key. Otherwise the door hints opening or closing.
        /// </summary>
        public void Focus()
        {
            if (isExitDoor)
            {
                if (_api.mapgen.isFinalLevel)
                {
                    _api.UI.hudDisplay.ShowMessageHint("popescape");
                }
                else if(_api.progressData.curLevel % 2 == 0)
                {
                    _api.UI.hudDisplay.ShowMessageHint("dressing");
                }
                else
                {
                    _api.UI.hudDisplay.ShowMessageHint("cutting");
                }
            }
            else if (isLocked)
            {
                IPlayerState pState = _api.localPlayerEntity.GetState<IPlayerState>();
                if (pState.invKeys.CurrAmount == 0)
                {
                    _api.UI.hudDisplay.ShowMessageHint("lockeddoor");
                }
                else
                {
                    _api.UI.hudDisplay.ShowMessageHint("unlockdoor");
                }
            }
            else if (isClosed)
            {
                _api.UI.hudDisplay.ShowMessageHint("opendoor");
            }
            else
            {
                _api.UI.hudDisplay.ShowMessageHint("closedoor");
            }
            if (lockControls != null)
            {
                lockControls.Focus();
            }
            if (isLocked)
            {
                _api.localPlayer.m1State = CursorState.DoorLocked;
            }
            else
            {
                _api.localPlayer.m1State = CursorState.Door;
            }

            // Replaces any running fade with a fade up to maxGlowVal. Unfocus does the same
            // towards minGlowVal.
            if (_lerpIenu != null)
            {
                StopCoroutine(_lerpIenu);
            }
            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Unfocus()
        {
            _api.UI.hudDisplay.HideMessageHintLine();
            if (lockControls != null)
            {
                lockControls.Unfocus();
            }
            if (_lerpIenu != null)
            {
                StopCoroutine(_lerpIenu);
            }
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Flash()
        {
            if (_lerpIenu != null)
            {
                StopCoroutine(_lerpIenu);
            }
            _lerpIenu = FlashAnim();
            StartCoroutine(_lerpIenu);
        }

        /// <summary>
        /// Glows up and back down by running the two fades one after the other inside this
        /// coroutine.
        /// </summary>
        IEnumerator FlashAnim()
        {
            yield return LerpMeshEmission(maxGlowVal);
            yield return LerpMeshEmission(minGlowVal);
            yield break;
        }

        /// <summary>
        /// Only the player who owns playerEnt acts, and not while the door is being pushed by a
        /// collision. Calls within 0.1 s of the last one, or within 2.1 s of a deposit, are
        /// dropped. A player with the key augment (level 1) makes the next swing use the slam
        /// speed-up.
        /// </summary>
        public void Interact(BoltEntity playerEnt)
        {
            if (!playerEnt.isOwner || inCollision)
            {
                return;
            }

            if ((BoltNetwork.ServerTime - lastInteractTime < .1f) || BoltNetwork.ServerTime - lastDeposited < 2.1f)
            {
                return;
            }

            lastInteractTime = BoltNetwork.ServerTime;
            if (Helpers.LoadedAugment(playerEnt, PlayerUpgradeType.KeyAugment, 1))
            {
                state.augmentSlamming = true;
            }

            if (_isEntryDoor || _isExitDoor)
            {
                _InteractSpecial();
            }
            else
            {
                _InteractNormal(playerEnt);
            }
        }

        /// <summary>
        /// Exit doors stay shut until exitLocks.CanOpen. Until then they show a timed hint (plus
        /// the tutorial sequence in the tutorial) and raise DoorLocked. Once allowed, all chains
        /// are removed, and the door opens only if the level has not been exited yet and it is
        /// closed. Entry doors open only before the level starts and while not already fully open.
        /// </summary>
        void _InteractSpecial()
        {
            if (_isExitDoor)
            {
                if (!_api.doorsManager.exitLocks.CanOpen)
                {
                    if (_api.mapgen.isFinalLevel)
                    {
                        _api.UI.hudDisplay.ShowMessageHintOntimer("openFinalDoorReq", 5);
                    }
                    else if (_api.mapgen.isStartingChapter)
                    {
                        _api.UI.hudDisplay.ShowMessageHintOntimer("openExitDoorReq", 5);
                        if (_api.mapgen.isTutorial)
                        {
                            _api.tutorialManager.PlayTutorialSequence("reachedDressingRoomLocked");
                        }
                    }
                    state.DoorLocked();
                }
                else
                {
                    _api.doorsManager.exitLocks.RemoveAllChains();
                    if (_api.exitedLevel) return;
                    if (isClosed)
                    {
                        state.DoorOpen();
                        Open();
                    }
                }
            }
            else if (_isEntryDoor && !isCompletelyOpened && !_api.levelStarted)
            {
                state.DoorOpen();
                Open();
            }
        }

        /// <summary>
        /// An open door is closed. A closed puzzle or treasure door goes through the recording
        /// deposit branch and returns. Other closed doors open, or, when locked, use up a key
        /// unless the player is allowed to bypass.
        /// </summary>
        void _InteractNormal(BoltEntity playerEnt)
        {
            IPlayerState pState = playerEnt.GetState<IPlayerState>();

            if (isOpen)
            {
                Close();
            }
            else if (isClosed)
            {
                bool canBypassLocked = false;
                if (type == MapRoomType.PuzzleRoom || type == MapRoomType.TreasureRoom)
                {
                    // Recordings still free to spend: collected ones, or with processing stations
                    // the filled processed slots (not -1), minus everything already spent. At most
                    // one is paid per interaction. For example, 5 held and 4 spent gives 1. 3 held
                    // and 3 spent gives 0, which leads to the locked hint.
                    int recCount = pState.invRecs.curCollectedCount;
                    if (_api.features.useProcessingStations)
                    {
                        recCount = 0;
                        foreach (int i in pState.invRecs.processedState)
                        {
                            if (i != -1)
                            {
                                recCount++;
                            }
                        }
                    }

                    int depositCount = recCount - _api.pickups.totalRecsSpent;

                    if (depositCount > 1)
                    {
                        depositCount = 1;
                    }
                    // Recordings still owed. With puzzleRequiredCount 3 and 2 already paid, amt is
                    // 1, so a single deposit unlocks the door. With 0 paid, amt is 3 and the
                    // deposit only lowers the shown requirement to 2.
                    int amt = 0;
                    if (type == MapRoomType.PuzzleRoom)
                    {
                        amt = _api.mapgen.Settings.recordingsControl.puzzleRequiredCount - _doorDepositCount;
                    }
                    else if (type == MapRoomType.TreasureRoom)
                    {
                        amt = _api.mapgen.Settings.recordingsControl.treasureRequiredCount - _doorDepositCount;
                    }

                    bool unlockDoor = depositCount >= amt;

                    if (unlockDoor || _hasUnlocked || _api.gameManager.t_debug.bypassPuzzleDoors)
                    {
                        // Already paid for and not mid-animation: just open.
                        if (hasOpenedDoor && !isSpecialRoomOpening)
                        {
                            state.DoorOpen();
                            Open();
                        }
                        else
                        {
                            // In single player there is a 30% chance to teleport the swarm's focus
                            // monster to a hall node 4 to 5 map blocks away and send it after this
                            // door.
                            if (_api.gameManager.IsSinglePlayer && UnityEngine.Random.Range(0, 1f) < .3f)
                            {
                                MonsterAIController mAI = _api.swarmManager.focus;
                                if (mAI)
                                {
                                    //triggerMonster pursuit
                                    MapNode farNode = _api.mapgen.GetRandomHallNode(transform.position, _api.mapgen.MapBlockUnit * 4, _api.mapgen.MapBlockUnit * 5);
                                    mAI.TeleportTo(_api.mapgen.MapSpaceToWorldSpace(farNode));
                                    mAI.DoPursuitAction(transform.position);
                                }
                            }
                            // Paying the last recording: the deposit time starts the 2.1 s input
                            // lockout, the door opens after the recording animation, and the
                            // remaining amount is booked.
                            lastDeposited = BoltNetwork.ServerTime;
                            StartCoroutine(DelayedDoorOpen());
                            _api.pickups.DepositRecs(amt, false);

                            if (type == MapRoomType.PuzzleRoom)
                            {
                                PuzzleDoorController dAnim = doorMesh.GetComponent<PuzzleDoorController>();
                                if (dAnim != null)
                                {
                                    dAnim.StopAllCoroutines();
                                    dAnim.CompleteAnimation();
                                }
                            }
                            _hasUnlocked = true;
                            _doorDepositCount += depositCount;
                        }
                    }
                    else if (depositCount > 0)
                    {
                        // Partial payment: one recording is booked, and the mesh counts down the
                        // remaining requirement with an animation.
                        lastDeposited = BoltNetwork.ServerTime;
                        _api.pickups.DepositRecs(depositCount, false);

                        PuzzleDoorController rAnim = doorMesh.GetComponent<PuzzleDoorController>();
                        if (rAnim)
                        {
                            rAnim.UpdateRequirement(amt - depositCount, true);
                        }

                        _doorDepositCount += depositCount;
                    }
                    else
                    {
                        _api.UI.hudDisplay.ShowMessageHintOntimer("openDoorReq", 5);
                        if (_api.mapgen.isTutorial && type == MapRoomType.PuzzleRoom)
                        {
                            _api.tutorialManager.PlayTutorialSequence("reachedPuzzleRoomLocked");
                        }
                        state.DoorLocked();
                    }

                    return;
                }
                else
                {
                    // In multiplayer a locked normal door opens without a key when GetRoom finds a
                    // room at the player's position. In other cases only treasure doors get that
                    // bypass.
                    if (type == MapRoomType.NormalRoom && !_api.gameManager.IsSinglePlayer)
                    {
                        MapRoom r;
                        if (_api.mapgen.GetRoom(playerEnt.transform.position, out r))
                        {
                            canBypassLocked = true;
                        }
                    }
                    else
                    {
                        MapRoom r;
                        if ((type == MapRoomType.TreasureRoom) && _api.mapgen.GetRoom(playerEnt.transform.position, out r))
                        {
                            canBypassLocked = true;
                        }
                    }
                }

                if (!isLocked)
                {
                    state.DoorOpen();
                    Open();
                }
                else
                {
                    if (isLocked)
                    {
                        // Uses up one of the player's keys unless the bypass applies. The door is
                        // then unlocked through the replicated flag and event before opening.
                        if (pState.invKeys.CurrAmount > 0 || canBypassLocked)
                        {
                            if (!canBypassLocked)
                            {
                                pState.invKeys.CurrAmount--;
                            }
                            if (_api.mapgen.isTutorial)
                            {
                                _api.tutorialManager.PlayTutorialSequence("openDoor");
                            }
                            state.isLocked = false;
                            state.DoorUnlocked();
                            Open();
                        }
                        else
                        {
                            state.DoorLocked();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the door opened at once so later interactions skip payment. It waits for the
        /// mesh's recording animation and then opens. isSpecialRoomOpening stays set for the wait
        /// so interactions in between do not open it early.
        /// </summary>
        IEnumerator DelayedDoorOpen()
        {
            hasOpenedDoor = true;
            isSpecialRoomOpening = true;
            PuzzleDoorController pAnim = doorMesh.GetComponent<PuzzleDoorController>();
            yield return pAnim.RecAnimation();
            state.DoorOpen();
            Open();
            isSpecialRoomOpening = false;
            yield break;
        }

        /// <summary>
        /// Remote peers only, since the owner already played these sounds when it changed the
        /// state. It plays the hinge sound that matches the new open code, and on open it refreshes
        /// the optimizer.
        /// </summary>
        public void UpdateDoorState()
        {
            if (entity.isOwner)
            {
                return;
            }

            if (isSlamClosed)
            {
                OnDoorHingeSlam();
            }
            else if (isClosed)
            {
                OnDoorHingeClose();
            }
            else if (isOpen)
            {
                OnDoorHingeOpen();
                _api.optimizer.Refresh();
            }
        }

        /// <summary>
        /// Remote peers only: starts a fresh interpolation towards the replicated angle. The state
        /// itself is not written, so the owner stays the only writer.
        /// </summary>
        public void UpdateDoorAngle()
        {
            if (entity.isOwner)
            {
                return;
            }
            if (_doorAnim != null)
            {
                StopCoroutine(_doorAnim);
            }
            _doorAnim = _InterpolateAngle(state.angle);
            StartCoroutine(_doorAnim);
        }

        /// <summary>
        /// Applies the pending rotation about the hinge pivot, around the downward axis, and clears
        /// it. Returns true when the mesh moved.
        /// </summary>
        public bool UpdateTransformState()
        {
            if (needToUpdateTransform)
            {
                doorMesh.transform.RotateAround(pivot.position, -Vector3.up, curDeltaAngle);
                curDeltaAngle = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A door that is neither locked nor disabled is opened. The owner sets open code 0, and
        /// every caller starts the local swing. A locked door that is not disabled only raises the
        /// DoorLocked event. A disabled door does nothing.
        /// </summary>
        public void Open()
        {
            if (!isLocked && !_disabled)
            {
                if (entity.isOwner)
                {
                    state.open = 0;
                }
                OnDoorHingeOpen();
                if (_doorAnim != null)
                {
                    StopCoroutine(_doorAnim);
                }
                _doorAnim = _Open();
                StartCoroutine(_doorAnim);
            }
            else if (isLocked && !_disabled)
            {
                state.DoorLocked();
            }
        }

        /// <summary>
        /// Does nothing on a door already closed or slammed. Otherwise the owner writes code 2 and
        /// the close swing starts.
        /// </summary>
        public void Close()
        {
            if (isClosed)
            {
                return;
            }
            if (entity.isOwner)
            {
                state.open = 2;
            }
            OnDoorHingeClose();
            if (_doorAnim != null)
            {
                StopCoroutine(_doorAnim);
            }
            _doorAnim = _Close();
            StartCoroutine(_doorAnim);
        }

        /// <summary>
        /// Skips doors that are not open unless forceSlam is set. It also skips inactive
        /// components, because Unity cannot start coroutines on them. Setting augmentSlamming makes
        /// _Close run at the slam speed.
        /// </summary>
        public void SlamClose(bool forceSlam = false, AudioSource extraSFX = null)
        {
            if (!forceSlam && !isOpen)
            {
                return;
            }

            if (!isActiveAndEnabled)
            {
                return;
            }
            if (entity.isOwner)
            {
                state.open = 3;
            }
            OnDoorHingeSlam();
            state.augmentSlamming = true;
            if (_doorAnim != null)
            {
                StopCoroutine(_doorAnim);
            }
            _doorAnim = _Close(true);
            StartCoroutine(_doorAnim);
        }

        /// <summary>
        /// Bolt DoorUnlocked event handler: records the unlock, opens the lock model if active, and
        /// plays a random unlock clip.
        /// </summary>
        void OnDoorUnlocked()
        {
            _hasUnlocked = true;
            if (lockControls && lockControls.isActiveAndEnabled)
            {
                lockControls.Unlock();
            }

            if (doorKnobSrc && doorKnobSrc.enabled)
            {
                List<AudioClip> clips = doorSoundClips.unlock;
                if (clips != null && clips.Count > 0)
                {
                    doorKnobSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)]);
                }
            }
        }

        /// <summary>
        /// DoorLocked event handler: plays a random locked clip and flickers the keyhole.
        /// </summary>
        void OnDoorLocked()
        {
            if (doorKnobSrc)
            {
                List<AudioClip> clips = doorSoundClips.locked;
                if (clips != null && clips.Count > 0 && doorKnobSrc.enabled)
                {
                    doorKnobSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)]);
                }
            }
            if (lockControls)
            {
                lockControls.FlickerKeyhole();
            }
        }

        void OnDoorOpen()
        {
            if (doorKnobSrc != null && doorKnobSrc.enabled)
            {
                List<AudioClip> clips = doorSoundClips.open;
                if (clips != null && clips.Count > 0)
                {
                    doorKnobSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)]);
                }
            }
        }

        /// <summary>
        /// A closed door brings the howl up to full, through the OccludedEffect modifier when one
        /// is present. The hinge clip waits at least noPlaySoundDuration since the last hinge
        /// sound.
        /// </summary>
        void OnDoorHingeClose()
        {
            if (howlSource)
            {
                OccludedEffect oe = howlSource.GetComponent<OccludedEffect>();
                if (oe != null)
                {
                    oe.ChangeVolumeModifier(1);
                }
                else
                {
                    howlSource.volume = 1;
                }
            }

            if (doorHingeSrc && Time.time - playedSoundTime > noPlaySoundDuration)
            {
                List<AudioClip> clips = doorSoundClips.closeHinge;
                if (clips != null && doorHingeSrc.enabled)
                {
                    doorHingeSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)], 1);
                }
                playedSoundTime = Time.time;
            }
        }

        /// <summary>
        /// Slam clip, held to the same one-second spacing as the hinge sounds.
        /// </summary>
        void OnDoorHingeSlam()
        {
            if (doorHingeSrc && doorHingeSrc.enabled && Time.time - playedSoundTime > noPlaySoundDuration)
            {
                List<AudioClip> clips = doorSoundClips.closeSlam;
                doorHingeSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)]);
                playedSoundTime = Time.time;
            }
        }

        /// <summary>
        /// An open door silences the howl. The knob clip is skipped while an animation is already
        /// moving the door.
        /// </summary>
        void OnDoorHingeOpen()
        {
            if (howlSource)
            {
                OccludedEffect oe = howlSource.GetComponent<OccludedEffect>();
                if (oe != null)
                {
                    oe.ChangeVolumeModifier(0f);
                }
                else
                {
                    howlSource.volume = 0;
                }
            }

            if (doorKnobSrc && !isInTranstion)
            {
                List<AudioClip> clips = doorSoundClips.openHinge;
                if (clips != null && clips.Count > 0)
                {
                    doorKnobSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)]);
                }
            }
        }

        /// <summary>
        /// Something is blocking the door. Entry and exit doors that are closed stay put. Otherwise
        /// the door is nudged 5 degrees open if closed or 5 degrees shut if open, clamped to 0 to
        /// maxOpeningAngle. For example, an open door at 3 degrees goes to 0, and because that is
        /// below 20 the state is set to closed.
        /// </summary>
        public void Interrupt(Transform other)
        {
            inCollision = true;
            if (isClosed)
            {
                if (_isEntryDoor || _isExitDoor)
                {
                    return;
                }
            }
            if (_doorAnim != null)
            {
                StopCoroutine(_doorAnim);
            }

            float delta = isClosed ? 5 : -5;
            float targetAngle = Mathf.Clamp(state.angle + delta, 0, maxOpeningAngle);
            
            _doorAnim = _InterpolateAngle(targetAngle, true);
            StartCoroutine(_doorAnim);

            if (targetAngle < 20)
            {
                state.open = 2;
            } 
            interruptCount++;
        }

        public void Uninterrupt()
        {
            inCollision = false;
        }

        /// <summary>
        /// Moves the mesh towards targetAngle. A gap under 0.25 degrees is applied as a single
        /// delta. updateState is true when this door drives its own angle (Interrupt): it eases
        /// with Sinerp and writes state.angle. False is the remote-follow case: it moves linearly
        /// without writing state.
        /// </summary>
        IEnumerator _InterpolateAngle(float targetAngle, bool updateState = false)
        {
            isInTranstion = true;
            float startAngle = Vector3.Angle(doorMesh.transform.forward, originalOrientation);

            if (Mathf.Abs(targetAngle - startAngle) < .25f)
            {
                if (Mathf.Abs(targetAngle - startAngle) > 0)
                {
                    if (updateState)
                    {
                        state.angle = targetAngle;
                    }
                    curDeltaAngle = targetAngle - startAngle;
                }
                yield break;
            }

            float lastOpenAngle = startAngle;
            // Duration scales with how far the door has to move. With MaxDoorAnimDuration 1 s and
            // a 90 degree swing, going 0 to 45 takes 0.5 s. When following, that is cut to 0.2 s
            // and the start is moved back 0.05 s, so progress starts at 0.25 and the catch-up
            // takes 0.15 s.
            float openTimeModifier = Mathf.Clamp01(Mathf.Abs(targetAngle - lastOpenAngle) / maxOpeningAngle);
            float startTime = BoltNetwork.ServerTime;
            Rigidbody doorRigidBody = doorMesh.GetComponent<Rigidbody>();
            // Non-kinematic only while moving, so the mesh can take part in physics during the
            // swing. It goes back to kinematic at the end.
            doorRigidBody.isKinematic = false;

            float openTime = _api.doorsManager.MaxDoorAnimDuration * openTimeModifier;
            if (!updateState)
            {
                openTime *= .4f;
                startTime -= openTime * .25f;
            }

            while (BoltNetwork.ServerTime - startTime < openTime)
            {
                float progress = (BoltNetwork.ServerTime - startTime) / openTime;
                float nextStep = updateState ? Mathfx.Sinerp(startAngle, targetAngle, progress) :  Mathf.Lerp(startAngle, targetAngle, progress);

                curDeltaAngle = nextStep - lastOpenAngle;
                lastOpenAngle = nextStep;
                if (updateState)
                {
                    state.angle = lastOpenAngle;
                }

                // Uses Time.time against playedSoundTime, the same clock as the hinge sounds.
                if (isClosed && state.angle < 10 && (Time.time - playedSoundTime) > 2)
                {
                    // slam closed SFX happens here cause its the last closing sound now
                    List<AudioClip> clips = doorSoundClips.closeSlam;
                    if(clips != null && clips.Count > 0)
                    {
                        doorHingeSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)], 1);
                    }
                    playedSoundTime = Time.time;
                }
                // Steps on the physics clock, matching the rigidbody toggling above.
                yield return new WaitForFixedUpdate();
            }
            doorRigidBody.isKinematic = true;
            isInTranstion = false;
        }

        /// <summary>
        /// Owner-side open swing, eased from the current angle to maxOpeningAngle. Each step writes
        /// state.angle, which other peers follow, and leaves the step's delta for
        /// UpdateTransformState.
        /// </summary>
        IEnumerator _Open()
        {
            hasOpenedDoor = true;
            isInTranstion = true;
            float startAngle = Vector3.Angle(doorMesh.transform.forward, originalOrientation);
            float lastOpenAngle = startAngle;
            float openTimeModifier = 1 - lastOpenAngle / maxOpeningAngle;
            float startTime = BoltNetwork.ServerTime;
            Rigidbody doorRigidBody = doorMesh.GetComponent<Rigidbody>();
            doorRigidBody.isKinematic = false;
            float openTime = _api.doorsManager.MaxDoorAnimDuration * openTimeModifier;
            if (state.augmentSlamming)
            {
                openTime *= _api.augments.keys.slam_bonusSpeedUp;
            }

            while (BoltNetwork.ServerTime - startTime < openTime)
            {
                // Each step measures progress against the full duration, scaled by
                // slam_bonusSpeedUp while augmentSlamming is set, so the slam flag can change
                // speed mid-swing.
                openTime = state.augmentSlamming ? _api.augments.keys.slam_bonusSpeedUp * _api.doorsManager.MaxDoorAnimDuration : _api.doorsManager.MaxDoorAnimDuration;

                float progress = (BoltNetwork.ServerTime - startTime) / openTime;
                state.angle = Mathfx.Sinerp(startAngle, maxOpeningAngle, progress);

                curDeltaAngle = state.angle - lastOpenAngle;
                lastOpenAngle = state.angle;
                yield return new WaitForFixedUpdate();
            }
            curDeltaAngle = state.angle - maxOpeningAngle;
            doorRigidBody.isKinematic = true;
            // End of the swing: the slam boost is used up, the door is no longer in transition,
            // and interrupt counting starts over.
            state.augmentSlamming = false;
            isInTranstion = false;
            interruptCount = 0;
            if (isCompletelyOpened && type == MapRoomType.CuttingRoom || type == MapRoomType.DressingRoom)
            {
                DisableInteractivity();
            }
        }

        /// <summary>
        /// Owner-side close swing, eased from the current angle to 0, with the same timing as
        /// _Open. The slam clip plays at most once per swing, when the angle drops below 10.
        /// </summary>
        IEnumerator _Close(bool slam = false)
        {
            isInTranstion = true;
            bool playedSound = false;
            float startAngle = Vector3.Angle(doorMesh.transform.forward, originalOrientation);
            float lastOpenAngle = startAngle;
            float openTimeModifier = lastOpenAngle / maxOpeningAngle;
            float startTime = BoltNetwork.ServerTime;
            Rigidbody doorRigidBody = doorMesh.GetComponent<Rigidbody>();
            doorRigidBody.isKinematic = false;
            float closeTime = _api.doorsManager.MaxDoorAnimDuration * openTimeModifier;
            if (state.augmentSlamming)
            {
                closeTime *= _api.augments.keys.slam_bonusSpeedUp;
            }

            while (BoltNetwork.ServerTime - startTime < closeTime)
            {
                closeTime = state.augmentSlamming ? _api.augments.keys.slam_bonusSpeedUp * _api.doorsManager.MaxDoorAnimDuration : _api.doorsManager.MaxDoorAnimDuration;
                float progress = (BoltNetwork.ServerTime - startTime) / closeTime;
                state.angle = Mathfx.Sinerp(startAngle, 0, progress);

                curDeltaAngle = state.angle - lastOpenAngle;

                if (state.angle < 10 && !playedSound)
                {
                    // slam closed SFX happens here cause its the last closing sound now
                    List<AudioClip> clips = doorSoundClips.closeSlam;
                    if (clips != null && clips.Count > 0)
                    {
                        doorHingeSrc.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)], 1);
                    }
                    playedSound = true;
                }
                lastOpenAngle = state.angle;
                yield return new WaitForFixedUpdate();
            }
            doorRigidBody.isKinematic = true;
            state.augmentSlamming = false;
            isInTranstion = false;
            interruptCount = 0;
        }

        /// <summary>
        /// Eases curEmission towards lerpTarget by deltaTime × 5 of the gap each frame. At 60 fps
        /// that is about 8% of the gap, so the fade slows as it nears the target. It stops within
        /// 0.01, snaps to the exact target and clears _lerpIenu. Every renderer's property block is
        /// updated at each step.
        /// </summary>
        IEnumerator LerpMeshEmission(float lerpTarget)
        {
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
            while (Mathf.Abs(lerpTarget - curEmission) > .01f)
            {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);
                foreach (Renderer r in doorMeshRenderers)
                {
                    r.GetPropertyBlock(_propBlock);
                    _propBlock.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
                    r.SetPropertyBlock(_propBlock);
                }
                yield return new WaitForEndOfFrame();
            }
            curEmission = lerpTarget;
            foreach (Renderer r in doorMeshRenderers)
            {
                r.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
                r.SetPropertyBlock(_propBlock);
            }
            _lerpIenu = null;
            yield break;
        }
    }
}

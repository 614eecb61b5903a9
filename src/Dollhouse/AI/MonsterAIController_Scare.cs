/*
 * Scripted scares for each MonsterScareType. DoScare arms canDoScare (never in adventure), and
 * each frame Update calls PerformScares, which dispatches to the routine for the unit's type. A
 * true result uses up that frame's AI. TriggerScareEvent starts the event-driven scares for
 * Dahlia, Ivy, Katherine and Vesper from outside. Most scares place the monster with TeleportTo,
 * point it with its forward vector, start the scare audio and particles, and force awareness with
 * OnChase. The shared helpers choose the scare clip, fade looped audio and run timed particle
 * bursts.
 */
namespace Dollhouse.AI
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Dollhouse.Mapgen;
    using UnityEngine;

    public partial class MonsterAIController : MonoBehaviour
    {
        [Header("Scare Section")]
        [SerializeField]
        private AudioSource scareEffectSource;

        /// <summary>
        /// Distortion particles created in Initialize when the swarm manager has a prefab, so every
        /// use checks for null.
        /// </summary>
        private ParticleSystem scareParticles;

        /// <summary>
        /// The duration Alice allows players to swap for before opening the door on them.
        /// </summary>
        [SerializeField]
        [Range(20f, 60f)]
        private float aliceMaxDoorWaitDuration = 20f;

        /// <summary>
        /// Dahlia's damage radius, measured in map blocks.
        /// </summary>
        [SerializeField]
        [Range(0f, 10f)]
        private float dahliaDamageHallDistance = 8f;
        /// <summary>
        /// Dahlia drains 1/dahliaMaxDamageDuration of lens per second while in range. At 20 that is
        /// 0.05 a second, so going from 0 to the 0.8 cap takes 16 seconds.
        /// </summary>
        [SerializeField]
        [Range(0.1f, 30f)]
        private float dahliaMaxDamageDuration = 20f;
        /// <summary>
        /// How long a destroyed decoy stays hidden before _DecoyFlashEffect respawns it.
        /// </summary>
        [SerializeField]
        [Range(0.1f, 120f)]
        private float dahliaRespawnWaitDuration = 10.8f;
        /// <summary>
        /// Dahlia only damages while the lens shatter value is at or below this cap.
        /// </summary>
        [SerializeField]
        [Range(0.01f, 0.99f)]
        private float dahliaMaxDamageAmount = 0.8f;

        /// <summary>
        /// Evelyn waits this long after a recording is picked up before spawning near its spot.
        /// </summary>
        [SerializeField]
        [Range(0f, 10f)]
        private float evelynSpawnCloseByAfterDuration = 3f;

        #region Paramters: Ivy
        [SerializeField]
        [Range(5f, 20f)]
        private float ivySightswapLockDuration = 5.7f;
        #endregion
        #region Backers
        /// <summary>
        /// Set by Setup. It picks the scare routine, clips, textures, taunt rules and many per-type
        /// branches.
        /// </summary>
        private MonsterScareType _scareType = MonsterScareType.None;
        #endregion
        #region Internals: General
        /// <summary>
        /// Armed by DoScare, and by DoMannequinScare for mannequins. Each scare routine clears it
        /// when its scare completes or is cancelled, and OnDisable clears it for Alice, Mannequin,
        /// Prison and Evelyn.
        /// </summary>
        private bool canDoScare = false;

        /// <summary>
        /// Set by DoScare. FinalBoss logic measures from it: 5 seconds without interest, 15 seconds
        /// before it may kill, and a 10-second scare timeout.
        /// </summary>
        private float scareStartTime = 0f;
        #endregion

        #region Scare SFX
        /// <summary>
        /// Handle to the running volume fade, so a new fade stops the old one.
        /// </summary>
        private IEnumerator scareEffectVolumeIenu = null;
        /// <summary>
        /// Lets DoDahliaScare start or stop the audio only on a change instead of every frame.
        /// </summary>
        private bool scareEffectPlaying = false;
        #endregion
        #region Internals: Vesper
        private bool _vesperInitiatedScare = false;
        #endregion
        #region Internals: Alice
        /// <summary>
        /// Alice's scare has begun once aliceInitTime is positive, and resetting it to -1 ends it.
        /// </summary>
        private bool aliceDidInit { get => aliceInitTime > 0f; }
        private float aliceInitTime = -1f;
        /// <summary>
        /// Seconds the player has stayed swapped during the Alice scare. Past 5, the door is forced
        /// open.
        /// </summary>
        private float aliceWaitSwapDuration = 0f;

        /// <summary>
        /// The closed normal room Alice is waiting in. When a nearer candidate appears, she moves
        /// there.
        /// </summary>
        private MapRoom curAliceRoom;
        #endregion
        #region Internal: Dahlia
        /// <summary>
        /// Moved forward while the player is paused. Dahlia deals no damage for 5 seconds after a
        /// trigger event sets it.
        /// </summary>
        private float lastExitedDahliaScare = -1f;
        #endregion
        #region Internals: Ivy
        private float ivyScareStartTime = -1f;
        /// <summary>
        /// True while fewer than ivySightswapLockDuration seconds have passed since
        /// ivyScareStartTime.
        /// </summary>
        public bool ivyDoingScare { get => Time.time - ivyScareStartTime <= ivySightswapLockDuration; }

        private bool _ivyInitiatedScare = false;
        #endregion
        #region Internals: Katherine
        private bool _katherineInitiatedScare = false;
        #endregion
        #region Internals: Prison
        private bool _prisonInitiatedScare = false;
        /// <summary>
        /// Time of the last Prison placement. After 10 seconds DoPrisonScare repositions the
        /// monster.
        /// </summary>
        private float lastInitiatedPrisonScare = -1;
        #endregion

        #region Internals: Final Boss
        private bool _finalBossInitiatedScare = false;
        #endregion
        #region Unit State
        public MonsterScareType scareType { get => _scareType; }

        public bool DoingScare
        {
            get
            {
                /// There is a lockout on swaps. This piece below handles that lockout.  Of course there is another solution.  YOu can flag the state of the player in the augment engine then check
                /// that state in the scare manager.  This will mean that the player won't encounter another monster while they are shattered. 
                if (_api.gameManager.IsSinglePlayer && _api.abilities.GetAbility(BasicAbilityType.Shatter).IsActive(_api.localPlayerEntity))
                {
                    return false;
                }

                return canDoScare;
            }
        }
        #endregion

        /// <summary>
        /// An adventure playthrough never arms a scare. Otherwise the scare timer starts now.
        /// </summary>
        public void DoScare()
        {
            if (_api.progressData.playthroughType != PlaythroughType.Adventure)
            {
                canDoScare = true;
                scareStartTime = Time.time;
            }
        }

        /// <summary>
        /// Dispatches by scare type. Alice, Evelyn at its spawn and Mannequin can return true and
        /// take over the frame. The others always return false, so the normal AI keeps running
        /// beside them.
        /// </summary>
        private bool PerformScares()
        {
            if (!canDoScare)
            {
                return false;
            }

            switch (scareType)
            {
                case MonsterScareType.Vesper:
                    return DoVesperScare();
                case MonsterScareType.Alice:
                    return DoAliceScare();
                case MonsterScareType.Dahlia:
                    return DoDahliaScare();
                case MonsterScareType.Ivy:
                    return DoIvyScare();
                case MonsterScareType.Evelyn:
                    return DoEvelynScare();
                case MonsterScareType.Katherine:
                    return DoKatherineScare();
                case MonsterScareType.Prison:
                    return DoPrisonScare();
                case MonsterScareType.FinalBoss:
                    return DoFinalBossScare();
                case MonsterScareType.Mannequin:
                    return DoMannequinScare();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Dahlia, Ivy, Katherine and Vesper react to outside trigger events. Other types
        /// ignore them.
        /// </summary>
        public void TriggerScareEvent(MonsterScareType type)
        {
            switch (type)
            {
                case (MonsterScareType.Dahlia):
                    TriggerScareEventDahlia();
                    break;
                case (MonsterScareType.Ivy):
                    TriggerScareEventIvy();
                    break;
                case (MonsterScareType.Katherine):
                    TriggerScareEventKatherine();
                    break;
                case (MonsterScareType.Vesper):
                    TriggerScareEventVesper();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The clip comes back through the out parameter, and the return value says whether it
        /// should loop. Named characters read their recordings, with Rose as the fallback, while
        /// Prison and FinalBoss read their special containers.
        /// </summary>
        private bool GetScareClip(out AudioClip targetClip)
        {
            if (scareType != MonsterScareType.Prison && scareType != MonsterScareType.FinalBoss)
            {
                CharacterRecordings targetRecData;

                switch (scareType)
                {
                    default:
                        targetRecData = _api.charactersData.GetCharacterRecordings(KillableCharType.Rose);
                        break;
                    case MonsterScareType.Alice:
                        targetRecData = _api.charactersData.GetCharacterRecordings(KillableCharType.Alice);
                        break;
                    case MonsterScareType.Dahlia:
                        targetRecData = _api.charactersData.GetCharacterRecordings(KillableCharType.Dahlia);
                        break;
                    case MonsterScareType.Evelyn:
                        targetRecData = _api.charactersData.GetCharacterRecordings(KillableCharType.Evelyn);
                        break;
                    case MonsterScareType.Ivy:
                        targetRecData = _api.charactersData.GetCharacterRecordings(KillableCharType.Ivy);
                        break;
                    case MonsterScareType.Katherine:
                        targetRecData = _api.charactersData.GetCharacterRecordings(KillableCharType.Katherine);
                        break;
                    case MonsterScareType.Vesper:
                        targetRecData = _api.charactersData.GetCharacterRecordings(KillableCharType.Vesper);
                        break;
                }

                targetClip = targetRecData.scareEffect;
                return targetRecData.scareUseLoop;
            }
            else
            {
                SpecialKillableCharacterContainer scccontainer;

                switch (scareType)
                {
                    case MonsterScareType.Prison:
                        scccontainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison);
                        break;
                    default:
                    case MonsterScareType.FinalBoss:
                        scccontainer = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.FinalBoss);
                        break;
                }

                targetClip = scccontainer.scareEffect;
                return scccontainer.scareUseLoop;
            }
        }

        private void PlayScareGfx(float duration = 1f)
        {
            StartCoroutine(_ScareGfx(duration));
        }

        /// <summary>
        /// Plays the scare particles for the given duration, extending the wait by frame time while
        /// the player is paused, then stops them.
        /// </summary>
        private IEnumerator _ScareGfx(float duration = 1f)
        {
            if (scareParticles)
            {
                scareParticles.Play();
            }

            float startTime = Time.time;
            while (Time.time - startTime < duration)
            {
                if (_api.enableGlobalPausing)
                {
                    if (_api.localPlayer.paused)
                    {
                        startTime += Time.deltaTime;
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            if (scareParticles)
            {
                scareParticles.Stop();
            }
        }

        /// <summary>
        /// Always plays a triggered-scare taunt, even without a clip. A looping clip starts silent
        /// and fades to full volume over 0.5 seconds, replacing any fade in progress. A one-shot
        /// clip plays at full volume straight away.
        /// </summary>
        private void StartScareSfx()
        {
            _api.swarmManager.PlayRandomTaunt(this, MonsterTauntType.TriggeredScare);
            AudioClip scareEffectClip;

            bool canLoop = GetScareClip(out scareEffectClip);

            if (scareEffectClip == null || scareEffectSource == null)
            {
                return;
            }

            if (canLoop)
            {
                if (scareEffectVolumeIenu != null)
                {
                    StopCoroutine(scareEffectVolumeIenu);
                }

                scareEffectSource.volume = 0f;
                scareEffectSource.clip = scareEffectClip;
                scareEffectSource.loop = true;
                scareEffectSource.Play();

                scareEffectVolumeIenu = AnimateScareVolume(1f, 0.50f);
                StartCoroutine(scareEffectVolumeIenu);
            }
            else
            {
                scareEffectSource.volume = 1f;
                scareEffectSource.clip = scareEffectClip;
                scareEffectSource.loop = false;
                scareEffectSource.Play();
            }

            scareEffectPlaying = true;
        }

        /// <summary>
        /// Fades to silence over 1 second and stops the source in the completion callback. The
        /// playing flag clears at once, so DoDahliaScare can restart it during the fade.
        /// </summary>
        private void StopScareSfx()
        {
            if (scareEffectSource == null)
            {
                return;
            }

            if (scareEffectVolumeIenu != null)
            {
                StopCoroutine(scareEffectVolumeIenu);
            }

            scareEffectPlaying = false;


            scareEffectVolumeIenu = AnimateScareVolume(0f, 1f, delegate
            {
                scareEffectSource.Stop();
            });


            StartCoroutine(scareEffectVolumeIenu);
        }

        /// <summary>
        /// Lerps linearly from the current volume to the target. Fading from 0.2 to 1 over 0.5
        /// seconds gives 0.6 at 0.25 seconds. It then sets the exact target, runs the callback and
        /// clears the handle.
        /// </summary>
        private IEnumerator AnimateScareVolume(float target, float duration, System.Action callback = null)
        {
            float startVal = scareEffectSource.volume;
            float startTime = Time.time;
            while (Time.time - startTime < duration)
            {
                float progress = (Time.time - startTime) / duration;
                float newVol = Mathf.Lerp(startVal, target, progress);

                scareEffectSource.volume = newVol;

                yield return new WaitForEndOfFrame();
            }

            scareEffectSource.volume = target;

            callback?.Invoke();

            scareEffectVolumeIenu = null;
        }


        /// <summary>
        /// Only clears the flag set by TriggerScareEventVesper. It never takes over the frame.
        /// </summary>
        private bool DoVesperScare()
        {
            if (_vesperInitiatedScare)
            {
                _vesperInitiatedScare = false;
            }
            return false;
        }

        /// <summary>
        /// Keeps the mannequin positions the swarm manager reports as visible that are also in the
        /// player's camera viewport, nearest first. With none it returns and changes nothing.
        /// </summary>
        private void TriggerScareEventVesper()
        {
            var localPlayerController = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
            List<MannequinPoserController> mpcList = _api.swarmManager.VisibleMannequinPositions(localPlayerController);
            //Sort them based on who is closet to the player
            mpcList = mpcList.Where(poser => Helpers.IsInViewportOf(poser.bodyCollider, localPlayerController.mainCamera)).ToList();
            mpcList.Sort((p1, p2) =>
            {
                float dist1 = Vector3.Distance(localPlayerController.transform.position, p1.transform.position);
                float dist2 = Vector3.Distance(localPlayerController.transform.position, p2.transform.position);
                return dist1.CompareTo(dist2);
            });

            /// if we have at least 1 option
            if (mpcList.Count > 0)
            {
                _vesperInitiatedScare = true;

                canDoScare = false;
            }
            else { return; }

            //Find the closest mannequin
            MannequinPoserController targetedMPC = mpcList[0];

            // The monster teleports to the map node of the nearest visible mannequin and faces
            // along the line from the player's node to it, away from the player. It then unpauses
            // and is forced into a chase.
            Vector3 originalPosition = _api.localPlayerEntity.transform.position;
            Vector3 startScarePosition = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetMapNode(originalPosition));
            Vector3 endingScarePosition = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetMapNode(targetedMPC.transform.position));

            TeleportTo(endingScarePosition);
            _api.ambientMusic.PauseBaseLoop();

            StartScareSfx();
            PlayScareGfx();

            motionController.transform.forward = endingScarePosition - startScarePosition;

            Unpause();

            OnChase();
        }

        /// <summary>
        /// Alice's first call stops her motion, hides her and stamps the start. Later calls wait
        /// while the player is paused, give up after aliceMaxDoorWaitDuration, burst out of her
        /// room when its door opens near the player or is forced after 5 seconds of swapping, and
        /// otherwise keep her in the nearest closed normal room. It returns false on every ending
        /// and true while waiting.
        /// </summary>
        private bool DoAliceScare()
        {
            if (!aliceDidInit)
            {
                motionController.StopForScare();
                dupper.Hide();

                aliceInitTime = Time.time;
            }
            else
            {
                if (_api.enableGlobalPausing)
                {
                    if (_api.localPlayer.paused)
                    {
                        return false;
                    }
                }

                if (Time.time - aliceInitTime > aliceMaxDoorWaitDuration)
                {
                    MapNode rndNode = _api.mapgen.GetRandomHallNode(_api.localPlayerEntity.transform.position, _api.mapgen.MapBlockUnit * 10f, Mathf.Infinity);

                    motionController.ResumeFromScare();
                    TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));

                    OnDisable();
                    return false;
                }

                if (curAliceRoom != null)
                {
                    if (curAliceRoom.type == MapRoomType.NormalRoom)
                    {
                        DoorController roomDoor = _api.mapgen.GetDoorFor(curAliceRoom);
                        float roomToPlayerDist = Vector3.Distance(roomDoor.transform.position, _api.localPlayerEntity.transform.position);

                        bool forcedDoorOpen = false;
                        if (_api.localPlayer.swapped)
                        {
                            aliceWaitSwapDuration += Time.deltaTime;
                            if (aliceWaitSwapDuration > 5f)
                            {
                                roomDoor.Open();
                                forcedDoorOpen = true;
                            }
                        }
                        else
                        {
                            aliceWaitSwapDuration = 0f;
                        }

                        if (roomDoor.isOpen)
                        {
                            // She comes out when the player is within one block of the opened
                            // door, or when the door was forced. Lights, music pause, audio and
                            // particles only play when it was not forced.
                            if (roomToPlayerDist < _api.mapgen.MapBlockUnit || forcedDoorOpen)
                            {
                                motionController.ResumeFromScare();

                                dupper.Show(0.5f);

                                OnChase();
                                canDoScare = false;
                                aliceInitTime = -1f;

                                if (!forcedDoorOpen)
                                {
                                    _api.scaresManager.Scare(StageScareType.LightsFlicker, 1f);
                                    _api.ambientMusic.PauseBaseLoop();

                                    StartScareSfx();
                                    PlayScareGfx();
                                }

                                return false;
                            }
                        }
                    }
                }

                #region Find The Closet Closed Hall Room
                float nRoomDist = Mathf.Infinity;
                // Starts from the room at world origin. If no closed normal room is found, that
                // room remains the choice.
                MapRoom nextRoom = _api.mapgen.GetRoom(Vector3.zero);
                foreach (MapRoom rm in _api.mapgen.Rooms)
                {
                    if (rm.type != MapRoomType.NormalRoom) { continue; }

                    float curDist = Vector3.Distance(_api.mapgen.MapSpaceToWorldSpace(rm.hallSpace), _api.localPlayerEntity.transform.position);

                    DoorController dController = _api.mapgen.GetDoorFor(rm);
                    if (dController.isOpen)
                    {
                        continue;
                    }

                    MapRoom playerRoom = _api.mapgen.GetRoom(_api.localPlayerEntity.transform.position);
                    // The room the player is in is skipped, so Alice never waits behind the
                    // player's own door.
                    if (playerRoom is object && playerRoom == rm)
                    {
                        continue;
                    }

                    if (curDist < nRoomDist)
                    {
                        nextRoom = rm;
                        nRoomDist = curDist;
                    }
                }
                #endregion

                // A move happens only when the nearest candidate changes and the player is not
                // swapped. She then waits at the room's start position, facing its hall space.
                if (curAliceRoom != nextRoom && !_api.localPlayer.swapped)
                {
                    curAliceRoom = nextRoom;

                    Vector3 startScarePosition = _api.mapgen.MapSpaceToWorldSpace(nextRoom.startPos);
                    Vector3 endingScarePosition = _api.mapgen.MapSpaceToWorldSpace(nextRoom.hallSpace);

                    TeleportTo(startScarePosition);
                    motionController.transform.forward = endingScarePosition - startScarePosition;
                }
            }

            return true;
        }

        /// <summary>
        /// Works as a continuous aura rather than a single event. It is frozen while the player is
        /// paused, stops its audio in a safe room and deals no damage while the player is swapped.
        /// Within dahliaDamageHallDistance blocks, 5 seconds after the last trigger and while the
        /// player is neither healing nor killing, it drains the lens per frame and keeps the audio
        /// on. It always returns false.
        /// </summary>
        private bool DoDahliaScare()
        {
            if (_api.enableGlobalPausing)
            {
                if (_api.localPlayer.paused)
                {
                    lastExitedDahliaScare += Time.deltaTime;
                    return false;
                }
            }

            if (_api.ambientMusic.isInSafeRoom)
            {
                if (scareEffectPlaying)
                {
                    StopScareSfx();
                }
                return false;
            }

            if (_api.localPlayer.swapped)
            {
                /// This is here to deal with cameras. We just don't want it to damage a player as those are somehow re-instating the personality. 
                return false;
            }

            var curLocal = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();

            float distTo = Vector3.Distance(motionController.transform.position, _api.localPlayerEntity.transform.position);
            if ((Time.time - lastExitedDahliaScare) > 5f && distTo < _api.mapgen.MapBlockUnit * dahliaDamageHallDistance && !curLocal.isHealing && !curLocal.state.isKilling)
            {
                if (curLocal.state.invLens.shatterVal <= dahliaMaxDamageAmount)
                {
                    curLocal.StruckByAmount((1f / dahliaMaxDamageDuration) * Time.deltaTime, Vector3.zero, false);
                }

                if (!scareEffectPlaying)
                {
                    StartScareSfx();
                }
            }
            else
            {
                if (scareEffectPlaying)
                {
                    StopScareSfx();
                }
            }

            return false;
        }

        private void TriggerScareEventDahlia()
        {
            lastExitedDahliaScare = Time.time;
        }

        /// <summary>
        /// Fires once. It waits until a recording has been picked up more than
        /// evelynSpawnCloseByAfterDuration ago, the player is unswapped and more than 3 blocks from
        /// the pickup spot, and the monster is outside the player's view. It then appears at the
        /// nav node nearest the pickup and disarms, returning true for that frame.
        /// </summary>
        private bool DoEvelynScare()
        {
            if (_api.pickups.LastPickedRecTime > 0f
                && Time.time - _api.pickups.LastPickedRecTime > evelynSpawnCloseByAfterDuration
                && !_api.localPlayer.swapped
                && Vector3.Distance(_api.pickups.LastPickedRecPosition, _api.localPlayerEntity.transform.position) > _api.mapgen.MapBlockUnit * 3f
                && !Helpers.WithinFOV(_api.localPlayer.playerCam, motionController.gameObject, 1f))
            {
                NavNode targetNode = _api.mapgen.GetClosestNavNode(_api.pickups.LastPickedRecPosition);
                TeleportTo(targetNode.transform.position);
                DetermineAction(true);

                canDoScare = false;
                _api.ambientMusic.PauseBaseLoop();

                StartScareSfx();
                PlayScareGfx();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the initiated flag once the Ivy window has passed, so a later trigger can start
        /// another Ivy scare.
        /// </summary>
        private bool DoIvyScare()
        {
            ///Force End The Scare
            if (_ivyInitiatedScare && !ivyDoingScare)
            {
                _ivyInitiatedScare = false;
            }

            return false;
        }

        /// <summary>
        /// Ignored during an Ivy scare, a chase or while inactive. It forces a sightswap with a
        /// lens shock when none is active and shows the lock status effect. It then teleports 4 to
        /// 6 blocks from the player, faces away from the player along the line from the player's
        /// node, plays audio and particles, and starts a chase.
        /// </summary>
        private void TriggerScareEventIvy()
        {
            if (_ivyInitiatedScare || _api.swarmManager.inChaseSequence || isInactive) return;

            ivyScareStartTime = Time.time;

            _ivyInitiatedScare = true;
            canDoScare = false;

            #region Do sight-swap
            if (!_api.abilities.sightSwap.IsActive(_api.localPlayerEntity))
            {
                _api.abilities.sightSwap.DoSwap(_api.localPlayerEntity);
                _api.swarmManager.lensDamage.Shock();
            }

            _api.UI.hudDisplay.ShowTargetStatusEffect("IvyScare", ivySightswapLockDuration, StatusEffectType.FOCUSED);
            #endregion

            Vector3 originalPosition = _api.localPlayerEntity.transform.position;
            MapNode rndNode = _api.mapgen.GetRandomHallNode(originalPosition, _api.mapgen.MapBlockUnit * 4f, _api.mapgen.MapBlockUnit * 6f);
            TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));

            Vector3 startScarePosition = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetMapNode(originalPosition));
            Vector3 endingScarePosition = _api.mapgen.MapSpaceToWorldSpace(rndNode);
            motionController.transform.forward = endingScarePosition - startScarePosition;

            _api.ambientMusic.PauseBaseLoop();

            StartScareSfx();
            PlayScareGfx();

            /// Chase On
            OnChase();
        }

        private bool DoKatherineScare()
        {
            if (_katherineInitiatedScare)
            {
                /// Marks completion of act
                _katherineInitiatedScare = false;
            }
            return false;
        }

        /// <summary>
        /// Like Ivy's trigger, but with no forced sightswap and no particles, and it is refused
        /// while the player is swapped. After teleporting 4 to 6 blocks away it also walks to where
        /// the player stood.
        /// </summary>
        private void TriggerScareEventKatherine()
        {
            if (_katherineInitiatedScare || _api.swarmManager.inChaseSequence || _api.localPlayer.swapped) return;

            _katherineInitiatedScare = true;
            canDoScare = false;

            Vector3 originalPosition = _api.localPlayerEntity.transform.position;
            MapNode rndNode = _api.mapgen.GetRandomHallNode(originalPosition, _api.mapgen.MapBlockUnit * 4f, _api.mapgen.MapBlockUnit * 6f);
            TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));

            Vector3 startScarePosition = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetMapNode(originalPosition));
            Vector3 endingScarePosition = _api.mapgen.MapSpaceToWorldSpace(rndNode);
            motionController.transform.forward = endingScarePosition - startScarePosition;

            _api.ambientMusic.PauseBaseLoop();

            Debug.Log("Do Katherine Scare");

            StartScareSfx();
            OnChase();
            SetPursuitPath(originalPosition);
        }

        /// <summary>
        /// Every 10 seconds the monster is placed 5 to 7 blocks from the player and walks to the
        /// player's spot at that moment. While it stands on an L, T or X hallway node within 4
        /// blocks and in the player's view, it takes a non-door connection more than 30 degrees off
        /// its forward (the last one found wins) and spawns the wall drop 45 percent of the way
        /// toward it.
        /// </summary>
        private bool DoPrisonScare()
        {
            if (!_prisonInitiatedScare)
            {
                Vector3 originalPosition = _api.localPlayerEntity.transform.position;
                MapNode rndNode = _api.mapgen.GetRandomHallNode(originalPosition, _api.mapgen.MapBlockUnit * 5f, _api.mapgen.MapBlockUnit * 7f);
                TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));

                SetPursuitPath(originalPosition);

                _prisonInitiatedScare = true;
                lastInitiatedPrisonScare = Time.time;
            }
            else
            {
                if (Time.time - lastInitiatedPrisonScare > 10f)
                {
                    _prisonInitiatedScare = false;
                    lastInitiatedPrisonScare = -1;
                }
            }

            //Attempt To Trigger Scare
            MapNode myMapNode = _api.mapgen.GetMapNode(motionController.transform.position);

            if (myMapNode == null)
            {
                return false;
            }

            if (myMapNode.type == NodeType.Hall)
            {
                if (myMapNode.model.type == HallwayType.L || myMapNode.model.type == HallwayType.T || myMapNode.model.type == HallwayType.X)
                {
                    bool isInView = Helpers.WithinFOV(_api.localPlayer.playerCam, motionController.transform.position + Vector3.up * 16f, 1f);
                    bool isInRange = Vector3.Distance(motionController.transform.position, _api.localPlayerEntity.transform.position) < _api.mapgen.MapBlockUnit * 4f;

                    if (isInView && isInRange)
                    {
                        MapNode targetConnected = null;
                        foreach (NodeConnector connector in myMapNode.connected)
                        {
                            if (connector.type == PathType.Door)
                            {
                                continue;
                            }
                            Vector3 nodeAPos = _api.mapgen.MapSpaceToWorldSpace(connector.to);
                            Vector3 nodeBPos = _api.mapgen.MapSpaceToWorldSpace(myMapNode);

                            Vector3 directionToTarget = nodeAPos - nodeBPos;
                            if (Vector3.Angle(directionToTarget, motionController.transform.forward) > 30f)
                            {
                                targetConnected = connector.to;
                            }
                        }

                        if (targetConnected != null)
                        {
                            // The scare disarms once a side connection is found, even if this
                            // theme has no wallDrops prefab.
                            canDoScare = false;

                            Vector3 endNode = _api.mapgen.MapSpaceToWorldSpace(targetConnected);
                            Vector3 myNode = _api.mapgen.MapSpaceToWorldSpace(myMapNode);

                            Vector3 middleNode = Vector3.Lerp(myNode, endNode, 0.45f);

                            Quaternion dropRotation = Quaternion.LookRotation(endNode - myNode);

                            if (_api.mapgen.themeResources.wallDrops != null)
                            {
                                _api.ambientMusic.PauseBaseLoop();

                                StartScareSfx();
                                PlayScareGfx();
                                UnityEngine.Object.Instantiate(_api.mapgen.themeResources.wallDrops, middleNode, dropRotation);
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cancels during a chase, in adventure or while the player can kill monsters. The first
        /// step, taken out of the player's view and while unswapped, teleports to the node 7 steps
        /// along the player's facing direction and walks back to the player's spot. It reaches the
        /// flame attack within 4 blocks, or gives up 10 seconds after scareStartTime, and always
        /// returns false.
        /// </summary>
        private bool DoFinalBossScare()
        {
            if (_api.swarmManager.CanPlayerKillMonster || _api.swarmManager.inChaseSequence || _api.progressData.isAdventure)
            {
                _finalBossInitiatedScare = false;
                canDoScare = false;
                return false;
            }

            Vector3 originalPosition = _api.localPlayerEntity.transform.position;

            if (!_finalBossInitiatedScare && !_api.localPlayer.swapped && !Helpers.IsInViewportOf(ccCollider, _api.localPlayer.playerCam))
            {
                MapNode fromNode = _api.mapgen.GetMapNode(originalPosition);

                MapNode targetNode = _api.mapgen.GetNodeInDirectionAndDepth(fromNode, _api.localPlayerEntity.transform.forward, 7);

                TeleportTo(_api.mapgen.MapSpaceToWorldSpace(targetNode));

                Vector3 startScarePosition = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetMapNode(originalPosition));
                Vector3 endingScarePosition = _api.mapgen.MapSpaceToWorldSpace(targetNode);
                motionController.transform.forward = endingScarePosition - startScarePosition;

                SetPursuitPath(originalPosition);

                _finalBossInitiatedScare = true;
            }
            else if (_finalBossInitiatedScare && Vector3.Distance(motionController.transform.position, originalPosition) < _api.mapgen.MapBlockUnit * 4f)
            {
                StartScareSfx();

                _api.swarmManager.PerformFlameAttack();

                _finalBossInitiatedScare = false;
                canDoScare = false;
            }
            else if (_finalBossInitiatedScare && Time.time - scareStartTime > 10f)
            {
                _finalBossInitiatedScare = false;
                canDoScare = false;
            }

            return false;
        }
    }
}

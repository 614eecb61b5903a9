/*
 * A unit with the Mannequin scare type disguises itself as one of the level's mannequin posers. It
 * hides the poser, teleports onto it, freezes its own animator and copies the poser's bone
 * rotations. MannequinPreUpdate runs every Update, even while paused, freezing the unit while the
 * player can see it or cannot be hunted and resuming it after a delay. DoMannequinScare is the
 * scare step while canDoScare is set, MannequinAction is the per-profile action, and ApplyFlash
 * with DelayedMannequinRemoval wear down health and, at zero, remove and respawn the unit. Pause
 * flags, health, lastMannequinReplacementTime and the scan controller are shared with the main
 * controller.
 */
namespace Dollhouse.AI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Dollhouse.Mapgen;
    using UnityEngine;

    public partial class MonsterAIController : MonoBehaviour
    {
        /// <summary>
        /// Straight-line distance band from the player in which DoMannequinScare may pick a poser
        /// to replace.
        /// </summary>
        [Header("Mannequins")]
        #region Paramter: Mannequins
        [SerializeField]
        [Range(12.8f * 2f, 12.8f * 8f)]
        private float minMannequinDistance = 20f;
        [SerializeField]
        [Range(12.8f * 4f, 12.8f * 16f)]
        private float maxMannequinDistance = 40f;

        /// <summary>
        /// The duration the Mannequin stays disguised before it moves elsewhere.
        /// </summary>
        [SerializeField]
        [Range(5, 60f)]
        private float mannequinMaxDisguiseDuration = 12f;

        /// <summary>
        /// The duration before the Mannequin moves when not in the player's vision.
        /// </summary>
        [SerializeField]
        [Range(0.1f, 3f)]
        private float mannequinLookMoveDelayDuration = 2f;

        /// <summary>
        /// Exponent applied to the lens shatter value when each hit may summon the monster. With 5,
        /// a value of 0.9 gives about 0.59, which never reaches the 0.8 to 1 roll, while 0.97 gives
        /// about 0.86 and succeeds when the roll is at most that.
        /// </summary>
        [SerializeField]
        [Range(.1f, 5f)]
        private float eyeShatterSummonMonsterModifier = 5f;

        /// <summary>
        /// Played when a flash lands and stopped before the unit is removed.
        /// </summary>
        [SerializeField]
        private ParticleSystem flashFire;
        /// <summary>
        /// Set by Setup(MannequinType) from the replaced poser. It picks the textures, speed
        /// modifier, healing and keep-targeting rules.
        /// </summary>
        private MannequinType _mannequinType = MannequinType.FlashOnce;

        /// <summary>
        /// Copied from the replaced poser. It changes attack reach, damage, the sounds on flash and
        /// the scan detection types.
        /// </summary>
        private bool _hasNegativeEffect = false;

        #endregion

        #region Backers
        public MannequinType mannequinType { get => _mannequinType; }

        public bool hasNegativeEffect { get => _hasNegativeEffect; }
        #endregion

        #region Internal Values
        /// <summary>
        /// Set to 1 when a disguise is taken and lowered by flashes. The healing and flicker in
        /// MannequinPreUpdate only run while it is strictly between 0 and 1.
        /// </summary>
        private float health;

        /// <summary>
        /// Whether the monster has replaced a mannequin with itself.
        /// </summary>
        private bool doneMannequinReplacement { get => lastMannequinReplacementTime > 0f; }

        /// <summary>
        /// Look point shared with Update's head-look smoothing, so both ease from the same
        /// position.
        /// </summary>
        private Vector3 curLookPos;

        private float lastMannequinReplacementTime;
        /// <summary>
        /// The poser currently being impersonated. Its animator is the source of the copied bone
        /// rotations.
        /// </summary>
        private MannequinPoserController targetMannequin;
        /// <summary>
        /// Scan controller on the duplicate, looked up lazily including inactive children.
        /// </summary>
        private DetectiveScanController dsc;
        #endregion
        #region Public Methods: Unit Controls

        /// <summary>
        /// Applies the poser type's mannequin and normal textures to the duplicate and a
        /// type-specific speed modifier: 1.15 for the faster type, 0.95 for must-destroy types, 1
        /// for CantFlash and 1.05 for the rest.
        /// </summary>
        public void Setup(MannequinType mannequinType)
        {
            _mannequinType = mannequinType;

            if (dsc == null)
            {
                dsc = dupper.GetComponentInChildren<DetectiveScanController>(true);
            }

            if (dupper == null)
            {
                return;
            }

            dupper.UseMonsterTexture(_api.swarmManager.GetMannequinTexture(mannequinType), _api.swarmManager.GetNormalTexture(mannequinType));

            switch (_mannequinType)
            {
                case (MannequinType.FlashOnce):
                case (MannequinType.FlashMult):
                case (MannequinType.FlashMultHaveHeal):
                case (MannequinType.Hell):
                    motionController.ApplySpeedModifier(1.05f, 2f);
                    break;
                case (MannequinType.FlashOnceMoveFaster):
                    motionController.ApplySpeedModifier(1.15f, 2f);
                    break;
                case (MannequinType.FlashOnceMustDestroy):
                case (MannequinType.FlashMultMustDestroy):
                    motionController.ApplySpeedModifier(0.95f, 2f);
                    break;
                case (MannequinType.CantFlash):
                    motionController.ApplySpeedModifier(1f, 2f);
                    break;
            }
        }

        /// <summary>
        /// Decides freezing first. The mannequin pauses and stamps lastPlayerLookTime while it is
        /// in the player's camera viewport, the player is swapped, disguised, invisible or killing,
        /// or the player can kill monsters. Once none hold for longer than
        /// mannequinLookMoveDelayDuration, with mannequins allowed to attack and the player not
        /// paused, it unpauses. Last seen at 10 seconds with a 2-second delay, it moves after 12.
        /// </summary>
        private void MannequinPreUpdate()
        {
            #region InView Check
            BoltEntity targetEntity = _api.localPlayerEntity;
            IPlayerState targetData = _api.localPlayerEntity.GetState<IPlayerState>();

            bool amDisguised = _api.abilities.GetAbility(BasicAbilityType.Disguise).IsActive(targetEntity) || _api.abilities.GetAbility(CharacterAbilityType.Gray).IsActive(targetEntity);

            if (Helpers.IsInViewportOf(ccCollider.bounds, _api.localPlayer.playerCam) ||
                _api.localPlayer.swapped ||
                amDisguised ||
                targetData.invisible ||
                _api.swarmManager.IsInPlayerKilling ||
                _api.swarmManager.CanPlayerKillMonster)
            {
                if (!monsterPaused)
                {
                    Pause();

                }

                inPlayerLook = true;
                lastPlayerLookTime = Time.time;
            }
            else if (monsterPaused && !_api.localPlayer.paused && Time.time - lastPlayerLookTime > mannequinLookMoveDelayDuration && _api.swarmManager.mannequinsCanAttack)
            {

                inPlayerLook = false;
                Unpause();
            }
            #endregion

            #region Fades
            float distToPlayer = Vector3.Distance(motionController.transform.position, _api.localPlayerEntity.transform.position);

            // In multiplayer the model fades out within 8 units and back in beyond 10. The 2-unit
            // gap and the transition check stop it from flickering at the edge.
            if (profile == AIProfile.Mannequin && !_api.gameManager.IsSinglePlayer)
            {
                if (distToPlayer < 8f && dupper.isShown && !dupper.inTransition)
                {
                    if (scareParticles)
                    {
                        scareParticles.Play();
                    }
                    dupper.Hide(0.3f);
                }
                else if (distToPlayer > 10f && !dupper.isShown && !dupper.inTransition)
                {
                    if (scareParticles)
                    {
                        scareParticles.Stop();
                    }
                    dupper.Show(0.3f);
                }
            }

            // While frozen within 75 units, the head turns toward the player's eye height when the
            // player faces more than 35 degrees away and is in front of the mannequin. It moves at
            // 5 times frame time per frame.
            if (monsterPaused && distToPlayer < 75f)
            {
                Vector3 targetDirection = motionController.transform.position - _api.localPlayerEntity.transform.position;
                float angle = Vector3.Angle(_api.localPlayerEntity.transform.forward, targetDirection);
                Vector3 usDirection = _api.localPlayerEntity.transform.position - motionController.transform.position;
                float usAngle = Vector3.Angle(motionController.transform.forward, usDirection);
                if (angle > 35f && usAngle < 90f)
                {
                    Vector3 lookTarget = _api.localPlayerEntity.transform.position + Vector3.up * 18f;
                    curLookPos = Vector3.Lerp(curLookPos, lookTarget, Time.deltaTime * 5f);
                    dupper.SetHeadLook(curLookPos);
                }
            }

            if (health <= 0f || health >= 1f)
            {
                return;
            }


            // Heals fully over mannequinHealingDuration seconds. With 10 seconds, half health
            // refills in 5.
            if (mannequinType == MannequinType.FlashMultHaveHeal)
            {
                health += Time.deltaTime / _api.swarmManager.mannequinHealingDuration;
                health = Mathf.Clamp01(health);
            }

            if (dupper && dupper.inTransition) return;

            // Cutout value is health plus a small Perlin jitter and a once-per-second sine of up
            // to 0.05, clamped, which makes a damaged mannequin flicker around its health.
            float staticAppearance = health + 0.01f * Mathf.PerlinNoise(Time.time, 0f) + 0.05f * Mathf.Sin(Time.time * Mathf.PI * 2f);
            staticAppearance = Mathf.Clamp01(staticAppearance);

            dupper.SetCutOutImmediate(staticAppearance);
            #endregion
        }

        /// <summary>
        /// Works in two phases. Without a disguise, it picks a poser and takes its place, returning
        /// false if none qualifies so the normal AI still runs. With a disguise, it springs a chase
        /// when the player is within 3 blocks but not looking, relocates after
        /// mannequinMaxDisguiseDuration unseen, or else keeps copying the pose, and it returns true
        /// in each case.
        /// </summary>
        public bool DoMannequinScare(MannequinPoserController mannequin = null)
        {
            if (!doneMannequinReplacement)
            {
                // canDoScare is set before a poser is found, so the scare stays armed and this
                // search repeats each frame until one qualifies.
                canDoScare = true;

                health = 1f;

                // Sorted nearest first, so the loop takes the closest poser that passes every
                // filter.
                List<MannequinPoserController> validMannequins = _api.swarmManager.curMannequinPosers.Where(m => m != null && !m.inTreasureRoom).ToList();
                validMannequins.Sort((p1, p2) =>
                {
                    float dist1 = Vector3.Distance(_api.localPlayerEntity.transform.position, p1.transform.position);
                    float dist2 = Vector3.Distance(_api.localPlayerEntity.transform.position, p2.transform.position);

                    return dist1.CompareTo(dist2);
                });

                if (mannequin == null)
                {
                    foreach (MannequinPoserController poser in validMannequins)
                    {
                        if (Vector3.Distance(_api.localPlayerEntity.transform.position, poser.transform.position) > maxMannequinDistance)
                        {
                            continue;
                        }
                        if (Vector3.Distance(_api.localPlayerEntity.transform.position, poser.transform.position) < minMannequinDistance)
                        {
                            continue;
                        }

                        if (!poser.canHide)
                        {
                            continue;
                        }

                        if (poser.inTreasureRoom)
                        {
                            continue;
                        }

                        if (poser.inRoom)
                        {
                            if (_api.mapgen.GetDoorFor(poser.curRoom).isLocked)
                            {
                                continue;
                            }
                        }

                        // The first remaining poser whose raised position is outside the player's
                        // field of view is chosen, so the swap is never seen.
                        if (!Helpers.WithinFOV(_api.localPlayer.playerCam, poser.transform.position + Vector3.up * 16f, 1f))
                        {
                            targetMannequin = poser;
                            break;
                        }
                    }
                }
                else
                {
                    targetMannequin = mannequin;
                }


                if (targetMannequin != null)
                {
                    Setup(targetMannequin.type);

                    _hasNegativeEffect = targetMannequin.hasNegativeEffect;
                    MannequinDestructionController mdc = dupper.GetComponent<MannequinDestructionController>();
                    if (mdc)
                    {
                        mdc.ToggleNegativeMesh(_hasNegativeEffect);
                    }

                    dupper.Show();

                    targetMannequin.Hide(true);

                    motionController.Pause();

                    // A mannequin with a negative effect whose theme evidence is not yet completed
                    // scans as the theme's type, with the poser's type as a bonus. Otherwise it
                    // scans as the poser's type. The scan state copies the hidden poser's canScan.
                    if (dsc != null)
                    {
                        if (_hasNegativeEffect && !_api.progressData.completedEvidenceList.Contains(Helpers.GetDetectiveType(_api.mapgen.CurMapTheme)))
                        {
                            dsc.SetDetectionType(Helpers.GetDetectiveType(_api.mapgen.CurMapTheme));
                            dsc.SetBonusDetectionType(Helpers.GetDetectiveType(targetMannequin.type), true, 1);
                        }
                        else
                        {
                            dsc.SetDetectionType(Helpers.GetDetectiveType(targetMannequin.type));
                        }

                        DetectiveScanController c_dsc = targetMannequin.GetComponentInChildren<DetectiveScanController>(true);

                        if (c_dsc.canScan)
                        {
                            dsc.Enable();
                            dsc.ResetScanState(0f);
                        }
                        else
                        {
                            dsc.Disable();
                            dsc.ResetScanState(3f);
                        }
                    }


                    // Stands exactly where the poser stood. Disabling m_animator lets the bone
                    // rotations copied below stay in place.
                    motionController.Teleport(targetMannequin.transform.position);
                    motionController.transform.rotation = targetMannequin.transform.rotation;

                    m_animator.enabled = false;

                    Animator targetAnimator = targetMannequin.GetComponentInChildren<Animator>(true);
                    // Copies each humanoid bone's rotation from the poser. LastBone only marks the
                    // end of the enum, and bones missing on either rig are skipped.
                    foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
                    {
                        if (bone == HumanBodyBones.LastBone) continue;
                        Transform source = targetAnimator.GetBoneTransform(bone);
                        Transform dest = m_animator.GetBoneTransform(bone);

                        if (source == null || dest == null)
                        {
                            continue;
                        }
                        else
                        {
                            dest.rotation = source.rotation;
                        }
                    }

                    // The timestamp marks the disguise as taken and starts the
                    // mannequinMaxDisguiseDuration clock.
                    lastMannequinReplacementTime = Time.time;
                    doneMonsterContact = false;

                    return true;
                }

                return false;
            }

            if (Vector3.Distance(_api.localPlayerEntity.transform.position, motionController.transform.position) < _api.mapgen.MapBlockUnit * 3f && !Helpers.IsInViewportOf(bodyCollider.bounds, _api.localPlayer.playerCam))
            {
                // Disarming first stops PerformScares calling back in while DelayedMannequinChase
                // waits its one second.
                canDoScare = false;

                StartCoroutine(DelayedMannequinChase());
            }
            else if (Time.time - lastMannequinReplacementTime > mannequinMaxDisguiseDuration && !Helpers.IsInViewportOf(bodyCollider.bounds, _api.localPlayer.playerCam))
            {
                // Relocates to a hall node at least 6 blocks from the player, restores the
                // animator and clears the disguise before handing the unit back to the swarm
                // manager.
                MapNode targetNode = _api.mapgen.GetRandomHallNode(_api.localPlayerEntity.transform.position, _api.mapgen.MapBlockUnit * 6f, Mathf.Infinity);
                TeleportTo(_api.mapgen.MapSpaceToWorldSpace(targetNode));

                canDoScare = false;

                lastMannequinReplacementTime = -1f;
                targetMannequin = null;

                m_animator.enabled = true;
                doneMonsterContact = false;

                _api.swarmManager.ResetEnemyMannequin(this);
            }
            else
            {
                //KEEP COPYING THINGS
                Animator targetAnimator = targetMannequin.GetComponentInChildren<Animator>(true);
                // Copying every frame keeps the disguise's bones matching the poser's rig for as
                // long as it is held.
                foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
                {
                    if (bone == HumanBodyBones.LastBone) continue;
                    Transform source = targetAnimator.GetBoneTransform(bone);
                    Transform dest = m_animator.GetBoneTransform(bone);

                    if (source == null || dest == null)
                    {
                        continue;
                    }
                    else
                    {
                        dest.rotation = source.rotation;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Plays the theme's activation clip, waits 1 second, then forces a chase and drops the
        /// disguise. Unpause then resumes motion, because doneMannequinReplacement is already false
        /// unless the player is looking.
        /// </summary>
        private IEnumerator DelayedMannequinChase()
        {
            Debug.Log("Triggering Mannequin Chase");

            if (_api.mapgen.themeResources.mannequinActivateClip)
            {
                tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinActivateClip);
            }

            yield return new WaitForSeconds(1f);

            OnChase();

            lastMannequinReplacementTime = -1f;
            targetMannequin = null;

            doneMonsterContact = false;

            m_animator.enabled = true;
            Unpause();
        }

        /// <summary>
        /// The per-profile action for Mannequins. It hands the unit back to the swarm manager when
        /// the player is more than 6 path nodes away and out of sight (must-destroy types are
        /// kept), or when the player stands in a non-normal room. It then either attacks or
        /// pursues.
        /// </summary>
        private void MannequinAction()
        {
            int distToPlayer = Helpers.ShortestPathDistance(_api.mapgen, motionController.transform.position, _api.localPlayerEntity.transform.position);
            if (distToPlayer > 6)
            {
                bool keepTargetFlash = mannequinType == MannequinType.FlashMultMustDestroy || mannequinType == MannequinType.FlashOnceMustDestroy;

                if (!keepTargetFlash && !isInactive)
                {
                    if (!_api.localPlayer.swapped && !Helpers.IsInViewportOf(ccCollider, _api.localPlayer.playerCam))
                    {
                        _api.swarmManager.ResetEnemyMannequin(this);
                    }
                }
            }

            MapNode playerWatching = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);
            if (playerWatching.type == NodeType.Room)
            {
                MapRoom container = _api.mapgen.GetRoom(playerWatching);
                if (container.type != MapRoomType.NormalRoom)
                {
                    _api.swarmManager.ResetEnemyMannequin(this);
                }
            }

            Vector2 targetMotion = chaseTargetMotion;
            // Takes the larger of the two signed speeds. Kill timing follows the same rule as
            // DoTargetting, timeToKill * (motion + 0.25).
            float motionVal = Mathf.Max(targetMotion.x, targetMotion.y);
            if (isTargetting
                && _api.swarmManager.mannequinsCanAttack
                && !(_api.abilities.GetAbility(BasicAbilityType.Shatter).IsActive(_api.localPlayerEntity))
                && durationInContact > (timeToKill * (motionVal + 0.25f))
                && durationInView > 0.5f
                && !attackedPlayer
                && motionController.canAttack)
            {
                Debug.Log("Perform attack!", gameObject);
                // The integer overload excludes the upper bound, so the attack animation id is one
                // of 101 to 105.
                var animIndex = UnityEngine.Random.Range(101, 106);

                m_animator.SetInteger("DeathAnimID", animIndex);
                m_animator.SetTrigger("DeathAnimation");
                dupper.Trigger("DeathAnimation", animIndex);

                attackedPlayer = true;

                // Coroutines can only start on an active GameObject. If it is inactive,
                // attackedPlayer stays set and no damage runs.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(DelayedMannequinAttack());
                }
            }
            else
            {
                // While moving, the path is only refreshed when the player is 2 to 3 nodes away
                // and the current path is over a second old.
                bool isCloseAndInMotion = distToPlayer > 1 && distToPlayer < 4 && Time.time - lastUpdatedPath > 1f;
                if (motionController.InMotion && !isCloseAndInMotion)
                {
                    return;
                }

                lastUpdatedPath = Time.time;
                if (gameObject.activeInHierarchy)
                {
                    SetPursuitPath(chaseTargetTransform);
                }
            }
        }

        /// <summary>
        /// The 0.5-second wind-up does not advance while the player is swapped or paused, or while
        /// the mannequin is paused. Damage is then applied only if the target is still within half
        /// a block (a full block for a negative-effect mannequin in the Hotel theme) and Distract
        /// is inactive. A 1.5-second pause-aware cool-down follows before attackedPlayer clears.
        /// </summary>
        private IEnumerator DelayedMannequinAttack()
        {
            float attackWaitDuration = 0.5f;
            float startTime = Time.time;
            while (Time.time - startTime < attackWaitDuration)
            {
                if (_api.localPlayer.swapped || monsterPaused || _api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            if (_api.mapgen.themeResources.mannequinAttackClip)
            {
                tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinAttackClip);
            }


            float attackDist = _api.mapgen.MapBlockUnit * 0.5f;
            if (hasNegativeEffect && _api.mapgen.CurMapTheme == MapThemeType.Hotel)
            {
                attackDist = _api.mapgen.MapBlockUnit * 1;
            }

            float distToPlayer = Vector3.Distance(motionController.transform.position, chaseTargetTransform.position);
            if (distToPlayer < attackDist && !(_api.abilities.GetAbility(BasicAbilityType.Distract).IsActive(_api.localPlayerEntity)))
            {
                #region Calculate Damage Direction

                Vector3 damageDir = Vector3.forward;

                Vector3 enemyForward = motionController.transform.position - chaseTargetTransform.position;
                Vector3 playerForward = chaseTargetTransform.forward;

                // Angle between the player's forward and the direction to the mannequin. Under 45
                // degrees (in front) gives right and over 135 (behind) gives left. In between, the
                // sign of the cross product's y picks down or up.
                float strangle = Vector3.Angle(enemyForward, playerForward);
                int strangleSide = Vector3.Cross(enemyForward, playerForward).y > 0 ? -1 : 1;

                if (strangle > 135f || strangle < 45f)
                {
                    if (strangle > 90f)
                    {
                        damageDir = Vector3.left;
                    }
                    else
                    {
                        damageDir = Vector3.right;
                    }
                }
                else
                {
                    if (strangleSide > 0)
                    {
                        damageDir = Vector3.down;
                    }
                    else
                    {
                        damageDir = Vector3.up;
                    }
                }
                #endregion
                #region Apply Player Effects

                PlayerController.PlayerController localPlayerController = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
                if (_api.gameManager.IsSinglePlayer)
                {
                    if (!_api.gameManager.IsDead)
                    {
                        // In single player, a hit that would push shatterVal past 1 kills instead.
                        // For example, 4 maximum hits and a shatter of 0.8 give 0.8 + 0.25 = 1.05,
                        // which is lethal.
                        if ((localPlayerController.state.invLens.shatterVal + (1f / _api.swarmManager.maxHitsToTheEye)) > 1)
                        {
                            _api.LevelKilledEvent(DeathType.Mannequin);
                            attackedPlayer = false;
                            yield break;
                        }
                    }
                }

                // A negative-effect hit in the Hotel deals 1/maxHitsToTheEye. Elsewhere it deals
                // 1/(maxHits - 1), and in the Hospital it also slows and sets tiredness to 1.
                // Plain hits deal 1/(maxHits - 1) in single player only. With 5 maximum hits that
                // is 0.2 against 0.25.
                if (hasNegativeEffect)
                {
                    if (_api.gameManager.IsSinglePlayer || BoltNetwork.IsClient)
                    {
                        if (_api.mapgen.CurMapTheme == MapThemeType.Hotel)
                        {
                            localPlayerController.StruckByAmount((1f / (_api.swarmManager.maxHitsToTheEye)), damageDir, true);
                        }
                        else
                        {
                            if (_api.mapgen.CurMapTheme == MapThemeType.Hospital)
                            {
                                localPlayerController.SlowTarget(0.8f, 2f);
                                localPlayerController.state.tiredness = 1f;
                            }

                            localPlayerController.StruckByAmount((1f / (_api.swarmManager.maxHitsToTheEye - 1f)), damageDir, true);
                        }
                    }
                }
                else
                {
                    if (_api.gameManager.IsSinglePlayer)
                    {
                        localPlayerController.StruckByAmount((1f / (_api.swarmManager.maxHitsToTheEye - 1f)), damageDir, true);
                    }
                }

                if (!_api.gameManager.IsSinglePlayer)
                {
                    // In multiplayer the server is told of the strike through a Bolt event, and
                    // clients also turn on the repair control.
                    MannequinStrikeDamageEvent damageEvent = MannequinStrikeDamageEvent.Create(Bolt.GlobalTargets.OnlyServer);
                    damageEvent.executer = _api.localPlayerEntity;
                    damageEvent.hasNegativeEffect = _hasNegativeEffect;
                    damageEvent.Send();

                    if (BoltNetwork.IsClient)
                    {
                        _api.UI.hudControls.TurnRepairOn();
                    }
                }
                else
                {
                    // Single player only. Outside a chase, a maxed lens, or a lucky roll when
                    // per-hit summoning is enabled, shocks the lens and asks the swarm manager to
                    // stand by.
                    bool eyeMaxed = localPlayerController.state.invLens.shatterVal >= 1f;
                    if (_api.features.mannequinHasChanceToSummonMonsterOnEachHit)
                    {
                        eyeMaxed = Mathf.Pow(localPlayerController.state.invLens.shatterVal, eyeShatterSummonMonsterModifier) >= UnityEngine.Random.Range(0.8f, 1f);
                    }
                    if (_api.gameManager.IsSinglePlayer && !_api.swarmManager.inChaseSequence && eyeMaxed)
                    {
                        _api.swarmManager.lensDamage.Shock();
                        _api.swarmManager.PleaseStandby(true);
                    }
                }



                #endregion
            }

            attackWaitDuration = 1.5f;
            startTime = Time.time;
            while (Time.time - startTime < attackWaitDuration)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                yield return new WaitForEndOfFrame();
            }

            // Clearing this lets MannequinAction start another attack once the cool-down ends.
            attackedPlayer = false;
        }

        /// <summary>
        /// Always slows the unit for the stun duration, extended by Overload as in _StunEffect. The
        /// removal coroutine is skipped once health is already 0.
        /// </summary>
        public void ApplyFlash(float damageApplied = 1f)
        {
            float curStunDuration = timeForStun;

            if (Helpers.LoadedAugment(_api.localPlayerEntity, PlayerUpgradeType.ChargeAugment, (int)ChargeType.Overload))
            {
                curStunDuration = curStunDuration * (1f + _api.augments.charges.overload_slowModifier);
            }

            motionController.SlowTarget(0.8f, curStunDuration);

            if (health <= 0f)
            {
                return;
            }

            StartCoroutine(DelayedMannequinRemoval(damageApplied));
        }

        /// <summary>
        /// Zero damage only plays the cannot-flash response. Otherwise health drops, for example
        /// from 1 to 0.6 on a 0.4 hit. The unit plays a death animation with fire, particles and
        /// flash, and reveals to the new health over 1.5 seconds for a full hit or 0.5 for a
        /// partial one. A surviving unit freezes its pose after 1 second.
        /// </summary>
        public IEnumerator DelayedMannequinRemoval(float damageApplied)
        {
            if (damageApplied == 0)
            {
                dupper.CannotFlash();
                yield break;
            }

            health = Mathf.Clamp01(health - damageApplied);

            m_animator.speed = 1f;

            int animID = UnityEngine.Random.Range(5, 6);
            m_animator.SetInteger("DeathAnimID", animID);
            m_animator.SetTrigger("DeathAnimation");
            dupper.Trigger("DeathAnimation", animID);

            if (flashFire)
            {
                flashFire.Play();
            }
            PlayScareGfx();
            dupper.ApplyFlash();

            if (damageApplied >= 1f) dupper.SetRevealTarget(health, 1.5f);
            else dupper.SetRevealTarget(health, 0.5f);

            // Negative-effect mannequins play the penalty clip. Others play the flashed clip while
            // they survive and the destroyed clip at exactly zero health.
            if (hasNegativeEffect)
            {
                if (_api.mapgen.themeResources.mannequinPenaltyClip)
                {
                    tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinPenaltyClip);
                }
            }
            else
            {
                if (health > 0f)
                {
                    if (_api.mapgen.themeResources.mannequinFlashedClip)
                    {
                        tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinFlashedClip);
                    }
                }
                else if (health == 0f)
                {
                    if (_api.mapgen.themeResources.mannequinDestroyedClip)
                    {
                        tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinDestroyedClip);
                    }
                }
            }

            if (health > 0f)
            {
                yield return new WaitForSeconds(1f);

                m_animator.speed = 0f;
                yield break;
            }

            if (damageApplied >= 1f)
            {
                yield return new WaitForSeconds(1.5f);
            }

            if (flashFire)
            {
                flashFire.Stop();
            }

            // Disabling the component stops Update, and this coroutine keeps running. The unit is
            // hidden, its animator frozen and movement disabled until the player is unpaused and
            // the collider is out of view, so the respawn happens off screen.
            this.enabled = false;
            HideUnit(0.1f);
            yield return new WaitForSeconds(0.1f);

            m_animator.speed = 0f;
            motionController.enabled = false;

            while (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                yield return new WaitForEndOfFrame();
            }

            while (Helpers.IsInViewportOf(ccCollider, _api.localPlayer.playerCam))
            {
                yield return new WaitForEndOfFrame();
            }

            // Rebind resets the animator before it comes back. The unit then teleports to a hall
            // node at least 10 blocks from the player, reports to the tutorial hooks, drops any
            // disguise and is handed back to the swarm manager.
            m_animator.Rebind();
            motionController.enabled = true;
            this.enabled = true;
            MapNode newNode = _api.mapgen.GetRandomHallNode(_api.localPlayerEntity.transform.position, _api.mapgen.MapBlockUnit * 10f, Mathf.Infinity);
            TeleportTo(_api.mapgen.MapSpaceToWorldSpace(newNode));

            if (dsc == null)
            {
                dsc = GetComponentInChildren<DetectiveScanController>(true);
            }

            if (dsc != null)
            {
                _api.tutorialManager.ManniFlashCheck(dsc);
            }

            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("useFlashOnManni");
            }

            if (doneMannequinReplacement)
            {
                canDoScare = false;
                lastMannequinReplacementTime = -1f;
                targetMannequin = null;

                m_animator.enabled = true;
                doneMonsterContact = false;
            }


            _api.swarmManager.ResetEnemyMannequin(this);
        }
        #endregion
    }
}

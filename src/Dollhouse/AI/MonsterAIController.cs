/*
 * MonsterAIController drives one monster unit in the level. Setup stores the profile and scare
 * type and calls Initialize, which subscribes to the global API's events and the child motion
 * controller's callbacks and builds the visible duplicate model, the monster camera and the taunt
 * audio source. Update reads _api, so it needs Initialize to have run first. Each Update it runs
 * auto-hide and taunt timing, then lets an armed scare take the frame, then refreshes sight and
 * hearing timers, decides whether the unit is targetting, and DetermineAction hands off to a
 * per-profile action that issues pursuit or wander paths. The sensing timestamps are shared by
 * these steps and by the pause handlers, which shift them forward so paused time is not counted.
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
        #region Parameters: General Monster Settings
        /// <summary>
        /// When true, the sensing, pathing and kill code writes Debug.Log traces for this unit.
        /// </summary>
        public bool t_debug = false;


        /// <summary>
        /// Base length of a wander plan. Initialize sizes the ActionHistory at histSize * 1.4,
        /// truncated, and SetWanderPath asks WanderTo for an integer length from histSize - 3 up to
        /// histSize + 2. For example, histSize 10 gives a history of 14 and plans of 7 to 12 steps.
        /// </summary>
        [Header("General Section")]
        [SerializeField]
        private int histSize;

        /// <summary>
        /// The time in seconds it takes for himitis to decide if it should get a new path action.
        /// </summary>
        [SerializeField]
        [Range(0.10f, 10f)]
        private float timeToDetermineAction = 0.25f;

        /// <summary>
        /// Window in seconds for staying aware of the target. Once Time.time minus the last
        /// sighting, hearing or contact exceeds it, the matching accumulated duration is reset.
        /// IsInterested also uses it to decide whether a sighting or sound still counts.
        /// </summary>
        [SerializeField]
        [Range(00f, 10f)]
        private float timeToLoseInterest = 2.5f;

        /// <summary>
        /// Base number of targetting seconds needed before DoTargetting asks the swarm manager to
        /// start a chase. DoTargetting scales it down when the player is very close.
        /// </summary>
        [SerializeField]
        [Range(00f, 10f)]
        private float timeToChaseMode = 2.5f;

        /// <summary>
        /// Grace period after OnChase stamps chaseStartTime. During it, DoTargetting's kill branch
        /// cannot fire, even if enough contact time has built up.
        /// </summary>
        [SerializeField]
        [Range(00f, 5f)]
        float chaseStartKillBufferDuration = 1.5f;

        /// <summary>
        /// The time to that the himitis will take to kill the player.
        /// </summary>
        [SerializeField]
        [Range(00f, 10f)]
        float timeToKill = 5f;

        /// <summary>
        /// Base stun and slow length. _StunEffect and ApplyFlash multiply it by (1 +
        /// overload_slowModifier) when the player has the Overload charge augment loaded.
        /// </summary>
        [SerializeField]
        [Range(0.5f, 5f)]
        private float timeForStun = 2f;

        /// <summary>
        /// The duration in seconds that the monster must wait after it teleports before it does it again.
        /// </summary>
        [SerializeField]
        [Range(10f, 120f)]
        private float monsterTeleportWaitDuration = 30f;

        /// <summary>
        /// The Amount of seconds the monster must be out of range of the player before teleporting to the player
        /// </summary>
        [SerializeField]
        [Range(1f, 60f)]
        private float monsterChaseTeleportDuration = 5f;

        /// <summary>
        /// The amount of seconds that the monster must wait before it redirects to the player
        /// </summary>
        [SerializeField]
        [Range(10f, 120f)]
        private float monsterRedirectWaitDuration = 45f;

        /// <summary>
        /// The amount of seconds that the monster must wait before it moves to the player after a sightswap
        /// </summary>
        [SerializeField]
        [Range(5f, 60f)]
        private float sightswapWaitMoveToDuration = 15f;

        /// <summary>
        /// Initialize replaces this with an instance of the swarm manager's taunt prefab. Update
        /// moves it to the duplicate's head bone every frame, and OnDestroy destroys its
        /// GameObject.
        /// </summary>
        [SerializeField]
        private AudioSource tauntSource;

        #endregion

        #region Parameters: Vision Settings
        /// <summary>
        /// Threshold in seconds that durationInView or durationHeard must pass before IsInterested
        /// and OnContact treat the target as noticed. OnHeardFootsteps also adds it in one step
        /// when the target is within a block.
        /// </summary>
        [Header("Vision Section")]
        [SerializeField]
        [Range(0f, 5f)]
        private float realizationTime = 0.5f;

        /// <summary>
        /// Only profiles other than Mannequin instantiate this. If it is null for such a profile,
        /// _monsterCam stays null.
        /// </summary>
        [SerializeField]
        private GameObject monsterCamPrefab;
        #endregion

        #region Parameters: Footstep Settings
        /// <summary>
        /// Hearing reach in path-distance units per unit of target motion. OnHeardFootsteps
        /// compares targetPathDistance to footstepCheckDist times the target's largest animator
        /// speed, so a target standing still is only heard at path distance 0.
        /// </summary>
        [Header("Foot Section")]
        [SerializeField]
        [Range(0f, 10f)]
        private float footstepCheckDist = 0.5f;
        #endregion

        #region Backers: Initialize
        /// <summary>
        /// Global API singleton, resolved in Initialize. OnDestroy treats null as a sign the unit
        /// was never initialized and skips unsubscribing.
        /// </summary>
        private DollhouseAPI _api;

        private AIProfile _profile;

        /// <summary>
        /// Guards Initialize so repeated Setup calls do not subscribe events twice or build a
        /// second camera and duplicate.
        /// </summary>
        private bool initialized = false;
        #endregion

        #region Backers: Unit Components
        public AudioSource voiceSource { get => tauntSource; }

        [HideInInspector]
        public MonsterAnimationController motionController;

        /// <summary>
        /// Animator on the motion controller. It receives the death and stun triggers, and the
        /// duplicate model copies its state through dupper.targetAnimator.
        /// </summary>
        private Animator m_animator;

        /// <summary>
        /// Kept inactive except while SetAsViewer is in effect. UpdateLastSeen still reads its
        /// farClipPlane and fieldOfView as the monster's vision range and cone.
        /// </summary>
        private Camera _monsterCam;
        #endregion

        #region Backers: Tracking
        private HumanBodyBones[] bones;

        /// <summary>
        /// Backing store for durationTargetting. It is the seconds of continuous interest and makes
        /// isTargetting true while above zero.
        /// </summary>
        private float _durTarget;
        /// <summary>
        /// lastSeenTarget, lastHeardTarget and lastInContact hold Time.time stamps, where zero
        /// means unset. durationInView, durationHeard and durationInContact are seconds accumulated
        /// while those stamps stay inside timeToLoseInterest.
        /// </summary>
        private float lastSeenTarget;
        private float durationInView;
        private float lastHeardTarget;
        private float durationHeard;
        /// <summary>
        /// Path distance to the local player in map nodes, written by UpdateLastHeard. When the
        /// estimate is out of range it is capped at floor(minCloseIndicationDistance /
        /// MapBlockUnit), and ResetPathing sets it to Infinity, so footstep checks fail until the
        /// next refresh.
        /// </summary>
        private float targetPathDistance;
        /// <summary>
        /// Time of the last UpdateLastHeard pass that did work. It limits the path-distance query
        /// to once every 0.25 seconds, and ResetPathing's zero lets the next pass run at once.
        /// </summary>
        private float lastUpdatedPathDist;
        /// <summary>
        /// Stamped whenever a path is issued. The action methods compare it to one second so a
        /// close monster may replan while still moving, but not every frame.
        /// </summary>
        private float lastUpdatedPath;
        private float lastInContact;
        private float durationInContact;
        /// <summary>
        /// Set by OnChase. DoTargetting measures chaseStartKillBufferDuration from it.
        /// </summary>
        private float chaseStartTime;
        /// <summary>
        /// Time of the last taunt. A negative value makes the next check taunt at once. HideUnit
        /// sets it to 0 and ShowUnit to the current time.
        /// </summary>
        private float lastTauntTime;
        private float nextTauntWaitDuration;
        #endregion

        #region Emissions: Backers
        public AIProfile profile { get => _profile; }

        public Camera monsterCam { get => _monsterCam; }
        #endregion

        #region Backers
        /// <summary>
        /// Reads the animator's transform, so it is only valid after Initialize has assigned
        /// m_animator.
        /// </summary>
        public Vector3 position { get => m_animator.transform.position; }

        public bool isTargetting
        {
            get
            {
                bool targetCheck = false;

                // In an adventure playthrough targetCheck is set for every profile, so
                // isTargetting returns false there whatever the timers hold.
                if (profile == AIProfile.Mannequin)
                {
                    if (_api.progressData.isAdventure)
                    {
                        targetCheck = true;
                    }
                }
                else
                {
                    if (_api.progressData.isAdventure)
                    {
                        targetCheck = true;
                    }
                }

                // Besides the adventure rule, being in a safe room also forces false, even while
                // durationTargetting is positive.
                return durationTargetting > 0f && !_api.inSafeRoom && !targetCheck;
            }
        }

        /// <summary>
        /// PickTargetOfInterest adds frame time to this while IsInterested holds and zeroes it
        /// otherwise. OnChase sets it to 5 to force targetting.
        /// </summary>
        private float durationTargetting { get => _durTarget; set => _durTarget = value; }
        #endregion

        #region Unity Properties
        /// <summary>
        /// ccCollider is assigned in Initialize. These accessors expose the motion controller's
        /// collider and its bounds for viewport checks.
        /// </summary>
        public Bounds colliderBounds { get => ccCollider.bounds; }

        public Collider bodyCollider { get => ccCollider; }

        public DuplicateAnimatorState characterAnimator { get => dupper; }

        public bool isInactive { get => _isInactive; }
        #endregion

        /// <summary>
        /// Returns the nearest decoy, by straight-line distance to the motion controller, while the
        /// Distract ability is active on the local player and decoys exist. Otherwise it returns
        /// the local player's transform. It returns null without _api, and also when Distract is
        /// active but no decoys are counted.
        /// </summary>
        private Transform chaseTargetTransform
        {
            get
            {
                if (!_api) return null;

                Transform target = null;
                if (_api.abilities && _api.abilities.GetAbility(BasicAbilityType.Distract).IsActive(_api.localPlayerEntity))
                {
                    if (_api.multiplayer && _api.multiplayer.curDecoysCount > 0)
                    {
                        List<BoltEntity> curDecoysList = _api.multiplayer.allDecoyEntities.ToList();

                        // The first decoy seeds the search, and the loop replaces it with any
                        // closer one. Reading index 0 rests on the curDecoysCount > 0 check above.
                        BoltEntity targetBolt = curDecoysList[0];
                        float closeDist = Vector3.Distance(targetBolt.transform.position, motionController.transform.position);
                        foreach (BoltEntity cDecoy in curDecoysList)
                        {
                            float cDist = Vector3.Distance(cDecoy.transform.position, motionController.transform.position);

                            if (cDist < closeDist)
                            {
                                closeDist = cDist;
                                targetBolt = cDecoy;
                            }
                        }

                        target = targetBolt.transform;
                    }
                }
                else
                {
                    if (_api.localPlayerEntity)
                    {
                        target = _api.localPlayerEntity.transform;
                    }
                }

                // Records the latest result. The getter still recomputes the target on every read.
                if (cachedTargetTranform != target) cachedTargetTranform = target;

                return target;
            }
        }

        /// <summary>
        /// Looks the Animator up again through chaseTargetTransform on every access, so it follows
        /// whichever target is current.
        /// </summary>
        private Animator chaseTargetAnimator
        {
            get
            {
                if (chaseTargetTransform == null) return null;

                return chaseTargetTransform.GetComponentInChildren<Animator>();
            }
        }

        /// <summary>
        /// Reads the target animator's speedH and speedV floats, or a zero vector without an
        /// animator. Hearing reach and the contact time needed to kill both scale with the larger
        /// of the two.
        /// </summary>
        private Vector2 chaseTargetMotion
        {
            get
            {
                Vector2 targetMotion = Vector2.zero;

                Animator targetAnimator = chaseTargetAnimator;
                if (targetAnimator)
                {
                    targetMotion.x = targetAnimator.GetFloat("speedH");
                    targetMotion.y = targetAnimator.GetFloat("speedV");
                }

                return targetMotion;
            }
        }

        /// <summary>
        /// Clears sensing state after teleports, hiding and disabling. It does not touch
        /// durationInContact or durationTargetting.
        /// </summary>
        public void ResetPathing()
        {
            lastUpdatedPathDist = 0f;
            targetPathDistance = Mathf.Infinity;
            lastSeenTarget = 0f;
            lastHeardTarget = 0f;
            durationInView = 0f;
            durationHeard = 0f;
            lastInContact = 0f;
        }

        #region Public Methods: Init

        /// <summary>
        /// The order matters. The motion controller must be found before anything is parented to
        /// it, m_animator must exist before the duplicate is bound to it, and profile and scareType
        /// must already be set (Setup does this), since the camera, texture, scale and knife
        /// branches read them. Mannequins return before the boss, knife, Dahlia and taunt-timer
        /// steps.
        /// </summary>
        public void Initialize()
        {
            if (initialized) return;
            initialized = true;

            // Every unit shares this one API instance. Its events are unsubscribed again in
            // OnDestroy.
            _api = Singleton<DollhouseAPI>.Instance;

            _api.LevelEnterEvent += OnLevelEnter;
            _api.FootstepEvent += OnHeardFootsteps;
            _api.GamePause += OnGlobalGamePause;
            _api.GameUnpause += OnGlobalGameUnPause;

            motionController = GetComponentInChildren<MonsterAnimationController>();
            motionController.OnArrival += OnArrival;
            motionController.OnProgress += OnProgress;
            motionController.OnObstacle += OnObstacle;

            // The distortion particles follow the motion controller and start stopped. Update's
            // auto-hide plays them while the model is hidden and stops them when it is shown.
            if (_api && _api.swarmManager.distortionPrefab)
            {
                GameObject sp = Instantiate(_api.swarmManager.distortionPrefab, transform.position, transform.rotation);

                sp.transform.SetParent(motionController.transform);

                scareParticles = sp.GetComponent<ParticleSystem>();

                scareParticles.Stop();
            }

            // Non-Mannequin profiles get the prefab camera with its effects configured. Mannequins
            // get a bare Camera, so monsterCam is non-null for them and UpdateLastSeen can read
            // its clip plane and field of view.
            if (profile != AIProfile.Mannequin)
            {
                if (monsterCamPrefab != null)
                {
                    GameObject monsterCamGO = Instantiate(monsterCamPrefab);
                    monsterCamGO.transform.SetParent(motionController.transform);

                    _monsterCam = monsterCamGO.GetComponent<Camera>();

                    AmplifyColorEffect amp = _monsterCam.GetComponent<AmplifyColorEffect>();
                    if (amp)
                    {
                        amp.enabled = false;
                    }

                    Transform mceTrans = _monsterCam.transform.Find("MonsterCamEffect");
                    if (mceTrans != null) mceTrans.gameObject.SetActive(true);

                    Transform rcTrans = _monsterCam.transform.Find("RevealCamera");
                    var rc = rcTrans != null ? rcTrans.GetComponent<Camera>() : null;
                    if (rc != null)
                    {
                        // Removes the RecordingOutline layer from the reveal camera's culling
                        // mask. SetAsViewer adds it back, and SetAsViewTarget removes it again.
                        rc.cullingMask &= ~(1 << LayerMask.NameToLayer("RecordingOutline"));
                    }

                    Transform ocsTrans = _monsterCam.transform.Find("OutLineCamS");
                    if (ocsTrans != null) ocsTrans.gameObject.SetActive(true);

                    // The camera stays off until SetAsViewer switches the player's view to this
                    // monster.
                    _monsterCam.gameObject.SetActive(false);
                }
            }
            else
            {
                GameObject monsterCamGO = new GameObject("MonsterCam", typeof(Camera));
                monsterCamGO.transform.SetParent(motionController.transform);
                _monsterCam = monsterCamGO.GetComponent<Camera>();
                _monsterCam.gameObject.SetActive(false);
            }

            // Parented to the motion controller so it travels with the unit. Update then moves it
            // onto the head bone every frame.
            GameObject tas = Instantiate(_api.swarmManager.tauntAudioSourcePrefab, transform.position + Vector3.up * 18f, transform.rotation);
            tas.transform.SetParent(motionController.transform);
            tauntSource = tas.GetComponent<AudioSource>();

            m_animator = motionController.GetComponent<Animator>();
            ccCollider = motionController.GetComponent<Collider>();
            ResetPathing();
            // For example, histSize 10 gives an ActionHistory of 14, because 10 * 1.4 is truncated
            // to an int.
            hist = new ActionHistory((int)(histSize * 1.4));
            // Seeds OnProgress, which records a history segment only when the reported node
            // differs from curNode.
            curNode = _api.mapgen.GetMapNode(motionController.transform.position);

            // Every unit starts paused. OnLevelEnter unpauses Decoy and Emily, other profiles wait
            // for an outside Unpause or ShowUnit, and Mannequins unpause themselves in
            // MannequinPreUpdate.
            monsterPaused = true;

            #region Dupper Setup

            GameObject monsterPrefab = _api.swarmManager.GetMonsterPrefab(scareType);
            // Mannequins take their texture from mannequinType, while other profiles use
            // scareType.
            Texture2D curTexture = profile == AIProfile.Mannequin ? _api.swarmManager.GetMannequinTexture(mannequinType) : _api.swarmManager.GetMonsterTexture(scareType);
            if (monsterPrefab == null)
            {
                Debug.LogWarning("Missing monster mirror prefab for :" + scareType);
            }
            // Emily swaps in a prefab loaded from Resources with no texture and gets a 0.95 speed
            // modifier. Every other profile gets 1.05.
            if (profile == AIProfile.Emily)
            {
                monsterPrefab = Resources.Load<GameObject>("Prefabs/EmilyWalkerPrefab");
                curTexture = null;
                motionController.ApplySpeedModifier(0.95f, 2f);
            }
            else
            {
                motionController.ApplySpeedModifier(1.05f, 2f);
            }

            // dupper is the visible duplicate model. It copies m_animator's state, so the logic
            // animator drives what the player sees.
            GameObject dupperGO = Instantiate(monsterPrefab, transform.position, transform.rotation);
            dupper = dupperGO.GetComponent<DuplicateAnimatorState>();
            if (dupper == null)
            {
                dupper = dupperGO.AddComponent<DuplicateAnimatorState>();
            }
            dupper.targetAnimator = m_animator;

            // Colliders left on the Player layer are moved to Monster, so the copied model is not
            // treated as a player body.
            Collider[] childCollision = dupper.GetComponentsInChildren<Collider>();
            foreach (Collider col in childCollision)
            {
                if (col.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    col.gameObject.layer = LayerMask.NameToLayer("Monster");
                }
            }

            // Renderers on ReflectionOnly move to Monster and are remembered in
            // controllerReflectionOnly. SetAsViewer puts them back on ReflectionOnly while the
            // player looks through this monster's camera.
            Renderer[] allDupperR = dupper.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in allDupperR)
            {
                if (rend.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly"))
                {
                    rend.gameObject.layer = LayerMask.NameToLayer("Monster");
                    controllerReflectionOnly.Add(rend);
                }
                else if (rend.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    rend.gameObject.layer = LayerMask.NameToLayer("Monster");
                }
            }

            // The duplicate is parented to this root rather than the motion controller, so it
            // follows only through the animator copy and not the motion transform.
            dupperGO.transform.SetParent(transform);

            // Must follow the duplicate's creation, because SetName scales dupper.
            SetName();

            // A textured unit starts as a view target, with its camera off and reflection
            // renderers on the Monster layer.
            if (curTexture != null)
            {
                dupper.UseMonsterTexture(curTexture);
                SetAsViewTarget();
            }
            else if (_profile != AIProfile.Emily)
            {
                Debug.LogError("Missing Monster Texture for prefab: " + scareType);
            }

            // Mannequins share the logic animator's controller with the duplicate and stop here.
            // DoMannequinScare later freezes m_animator and copies poser bones into it.
            if (profile == AIProfile.Mannequin)
            {
                dupper.dupplicatedAnimator.runtimeAnimatorController = m_animator.runtimeAnimatorController;
                dupper.targetAnimator = m_animator;
                return;
            }

            // In adventure, a FinalBoss model has all its particle systems and its first child
            // AudioSource stopped.
            if (scareType == MonsterScareType.FinalBoss && _api.progressData.playthroughType == PlaythroughType.Adventure)
            {
                ParticleSystem[] allParticleSystems = characterAnimator.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem particles in allParticleSystems)
                {
                    particles.Stop();
                }

                AudioSource characterAudioSource = characterAnimator.GetComponentInChildren<AudioSource>();
                if (characterAudioSource)
                {
                    characterAudioSource.Stop();
                }
            }

            #endregion


            #region Knife Setup

            GameObject knifePrefab = _api.swarmManager.monsterKnife;
            if (knifePrefab != null && _profile != AIProfile.Emily)
            {
                // The knife is placed at the duplicate's left middle-finger base bone and parented
                // to it, so it moves with the hand animation. Emily never gets one.
                Transform knifeParent = dupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.LeftMiddleProximal);

                //Instantiate and set as Child
                GameObject knife = Instantiate(knifePrefab, knifeParent.position, knifeParent.rotation);
                Transform knifeTransform = knife.transform;
                knifeTransform.SetParent(knifeParent);

                //Move to proper hand position
                knifeTransform.localPosition = knifePrefab.transform.localPosition / 10f;
                knifeTransform.localRotation = knifePrefab.transform.localRotation;
            }
            #endregion


            // A non-decoy Dahlia asks the swarm manager for decoys and arms its scare at once.
            // DoScare still refuses to arm in adventure.
            if (scareType == MonsterScareType.Dahlia && profile != AIProfile.Decoy)
            {
                _api.swarmManager.AddDecoys();
                DoScare();
            }

            lastTauntTime = Time.time;

            // The first normal taunt comes 45 to 60 seconds after initialization. Update stretches
            // this wait by 1.5 for most scare types.
            nextTauntWaitDuration = UnityEngine.Random.Range(45f, 60f);
        }

        /// <summary>
        /// The profile and scare type are stored before Initialize because Initialize branches on
        /// both. Emily's motion setup receives two extra values that the others leave at their
        /// defaults.
        /// </summary>
        public void Setup(AIProfile profile, MonsterScareType scareType)
        {
            Debug.Log("Setting AIProfile Type to " + profile);
            _profile = profile;
            _scareType = scareType;

            Initialize();

            if (profile == AIProfile.Emily)
            {
                motionController.Setup(scareType, profile, 10f, -1f);
            }
            else
            {
                motionController.Setup(scareType, profile);
            }
        }

        /// <summary>
        /// Scales both the motion controller and the duplicate by profile: Decoy and default
        /// profiles 1.2, Mannequin 1.1, Emily 1. It also writes the profile, scare type or map
        /// theme, and active state into the GameObject name, so it is re-run whenever _isInactive
        /// changes.
        /// </summary>
        private void SetName()
        {
            string stateName = isInactive ? "Inactive" : "Active";
            if (profile == AIProfile.Decoy)
            {
                motionController.transform.localScale = Vector3.one * 1.2f;
                dupper.transform.localScale = Vector3.one * 1.2f;
                name = "Sentinel (" + scareType.ToString() + ") (" + stateName + ")";
            }
            else if (profile == AIProfile.Mannequin)
            {
                motionController.transform.localScale = Vector3.one * 1.1f;
                dupper.transform.localScale = Vector3.one * 1.1f;
                name = "Mannequin (" + _api.mapgen.CurMapTheme + ") (" + stateName + ")";
            }
            else if (profile == AIProfile.Emily)
            {
                motionController.transform.localScale = Vector3.one;
                dupper.transform.localScale = Vector3.one;
                name = "Emily (" + _api.mapgen.CurMapTheme + ") (" + stateName + ")";
            }
            else
            {
                motionController.transform.localScale = Vector3.one * 1.2f;
                dupper.transform.localScale = Vector3.one * 1.2f;
                name = "Monster (" + scareType.ToString() + ") (" + stateName + ")";
            }
        }

        /// <summary>
        /// Makes this monster's camera the active view and fires its static effect. SendMessage
        /// with DontRequireReceiver does not error when nothing handles it. It also restores
        /// ReflectionOnly renderers and lets the reveal camera draw RecordingOutline, and
        /// SetAsViewTarget undoes each step.
        /// </summary>
        public void SetAsViewer()
        {
            monsterCam.gameObject.SetActive(true);
            monsterCam.SendMessage("TriggerStaticEffect", SendMessageOptions.DontRequireReceiver);

            foreach (Renderer rend in controllerReflectionOnly)
            {
                rend.gameObject.layer = LayerMask.NameToLayer("ReflectionOnly");
            }

            Transform rcTrans = monsterCam.transform.Find("RevealCamera");
            var rc = rcTrans != null ? rcTrans.GetComponent<Camera>() : null;
            if (rc != null)
            {
                rc.cullingMask |= 1 << LayerMask.NameToLayer("RecordingOutline");
            }
        }

        /// <summary>
        /// Renderers are reset before the camera check, so units without a camera still return
        /// their reflection renderers to the Monster layer.
        /// </summary>
        public void SetAsViewTarget()
        {
            foreach (Renderer rend in controllerReflectionOnly)
            {
                rend.gameObject.layer = LayerMask.NameToLayer("Monster");
            }

            if (!monsterCam) return;

            monsterCam.gameObject.SetActive(false);

            Transform rcTrans = monsterCam.transform.Find("RevealCamera");
            var rc = rcTrans != null ? rcTrans.GetComponent<Camera>() : null;
            if (rc != null)
            {
                rc.cullingMask &= ~(1 << LayerMask.NameToLayer("RecordingOutline"));
            }
        }

        /// <summary>
        /// uid identifies this unit to the scares manager in UpdateLastHeard's EnterRange and
        /// ExitRange calls.
        /// </summary>
        private void SetID(int id)
        {
            uid = id;
        }

        /// <summary>
        /// Coroutines stop first so none run after teardown. A null _api means Initialize never ran
        /// and nothing was subscribed.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();

            if (_api == null) return;

            if (tauntSource != null) Destroy(tauntSource.gameObject);

            _api.LevelEnterEvent -= OnLevelEnter;
            _api.FootstepEvent -= OnHeardFootsteps;
            _api.GamePause -= OnGlobalGamePause;
            _api.GameUnpause -= OnGlobalGameUnPause;
        }

        /// <summary>
        /// With monsterPaused set, Update returns right after the Mannequin pre-update, so no
        /// sensing or actions run.
        /// </summary>
        public void Pause()
        {
            monsterPaused = true;
            motionController.Pause();
        }

        public void Unpause()
        {
            /// A Mannequin must not move while it is disguised or in the player's line of sight.
            monsterPaused = false;

            if (profile == AIProfile.Mannequin)
            {
                if (doneMannequinReplacement || inPlayerLook)
                {
                    return;
                }
            }
            // An Alice whose scare has begun (aliceInitTime set) keeps motion stopped.
            // DoAliceScare resumes her with ResumeFromScare when the scare resolves.
            if (scareType == MonsterScareType.Alice && aliceDidInit) return;

            motionController.Unpause();
        }

        /// <summary>
        /// The start time is recorded even for inactive units, so OnGlobalGameUnPause can shift
        /// every unit's timestamps by the same pause length.
        /// </summary>
        public void OnGlobalGamePause()
        {
            pauseStartTime = Time.time;

            if (!_isInactive)
            {
                Pause();
            }
        }

        /// <summary>
        /// Shifting positive timestamps forward keeps paused time out of the elapsed values. For
        /// example, a sighting at 101 with a pause from 103 to 107 becomes 105, so at 107 only 2
        /// seconds have passed, the same as before the pause. Unset stamps, zero or negative, are
        /// left alone.
        /// </summary>
        public void OnGlobalGameUnPause()
        {
            float pauseDuration = Time.time - pauseStartTime;

            if (lastSeenTarget > 0) lastSeenTarget += pauseDuration;
            if (lastHeardTarget > 0) lastHeardTarget += pauseDuration;

            if (lastInContact > 0) lastInContact += pauseDuration;

            if (lastMannequinReplacementTime > 0) lastMannequinReplacementTime += pauseDuration;

            if (!_isInactive)
            {
                Unpause();
            }
        }
        #endregion

        private void OnLevelEnter()
        {
            /// Unsub to cut down on update call out list
            _api.LevelEnterEvent -= OnLevelEnter;

            if (profile == AIProfile.Decoy || profile == AIProfile.Emily)
            {
                // Decoy and Emily start moving on level entry. Other profiles stay paused from
                // Initialize until something else resumes them.
                Unpause();
            }

            /// Setting the time to the current add 60f gives it a minute before the teleporting is enabled.  This fixed the section where the monster teleports before the enter trigger on chapter load.
            materializerLastTeleportTime = Time.time + 60f;
        }

        /// <summary>
        /// Ends a scare in progress so the unit comes back clean. Alice regains motion and
        /// visibility, a Mannequin drops its disguise and gets its animator back, and Prison and
        /// Evelyn just disarm. Sensing is reset in every case, and DoAliceScare also calls this
        /// directly when Alice times out.
        /// </summary>
        private void OnDisable()
        {
            if (canDoScare)
            {
                switch (scareType)
                {
                    case MonsterScareType.Alice:
                        motionController.Unpause();

                        dupper.Show();

                        canDoScare = false;
                        aliceInitTime = -1f;
                        break;
                    case MonsterScareType.Mannequin:
                        canDoScare = false;

                        lastMannequinReplacementTime = -1f;
                        targetMannequin = null;

                        m_animator.enabled = true;
                        doneMonsterContact = false;

                        motionController.Unpause();
                        break;
                    case MonsterScareType.Prison:
                    case MonsterScareType.Evelyn:
                        canDoScare = false;
                        break;
                }
            }

            ResetPathing();
        }

        #region Nav State Machine
        private void Update()
        {
            // Inactive units and units outside a running level do nothing. The Mannequin
            // pre-update still runs while paused, because it decides when a paused mannequin may
            // move again.
            if (isInactive || !_api.levelStarted || _api.exitedLevel) return;

            if (profile == AIProfile.Mannequin)
            {
                MannequinPreUpdate();
            }

            if (monsterPaused) return;

            if (attackedPlayer) return;
            ///Skeleton Appearance Checks
            if (dupper != null)
            {
                if (!ignoreAutoHide)
                {
                    MapNode myNode = _api.mapgen.GetMapNode(motionController.transform.position);
                    // Only rooms of a non-normal type count here. Inside such a room the auto-hide
                    // below always hides the model.
                    bool inRoom = myNode != null && myNode.type == NodeType.Room && (myNode.containedInRoom.type != MapRoomType.NormalRoom);


                    // Moves the look point 5 percent of the way per frame toward the controller's
                    // head target, which smooths the duplicate's head turn.
                    curLookPos = Vector3.Lerp(curLookPos, motionController.HeadLookPosition, .05f);
                    dupper.SetHeadLook(curLookPos);

                    // Hysteresis: outside adventure the model appears within 2.5 blocks and
                    // disappears beyond 3, and between the two nothing changes. With a 10-unit
                    // block it shows under 25 units and hides above 30. FinalBoss, and Prison
                    // outside adventure, are always shown.
                    if (_api.features.monsterIsInvisibleByDefault && profile != AIProfile.Mannequin && profile != AIProfile.Emily)
                    {
                        float distToPlayer = Vector3.Distance(motionController.transform.position, _api.localPlayerEntity.transform.position);

                        bool monsterType = scareType == MonsterScareType.FinalBoss;
                        bool prisonTypeSinglePlayer = scareType == MonsterScareType.Prison && _api.progressData.playthroughType != PlaythroughType.Adventure;

                        bool closeCheck = distToPlayer < _api.mapgen.MapBlockUnit * 2.5f && _api.progressData.playthroughType !=
                            PlaythroughType.Adventure;

                        closeCheck |= monsterType || prisonTypeSinglePlayer;

                        // In a special room closeCheck is cleared and farCheck forced on, so the
                        // model hides whatever the distance or type.
                        closeCheck &= !inRoom;

                        bool farCheck = distToPlayer > _api.mapgen.MapBlockUnit * 3f;

                        farCheck &= !(monsterType || prisonTypeSinglePlayer);

                        farCheck |= inRoom;

                        if (closeCheck)
                        {
                            // Only changes of state start a 1.5-second fade, so the fade is not
                            // restarted every frame. The distortion particles run only while the
                            // model is hidden.
                            if (!dupper.isShown)
                            {
                                if (scareParticles)
                                {
                                    scareParticles.Stop();
                                }

                                dupper.Show(1.5f);
                            }
                        }
                        else if (farCheck)
                        {
                            if (dupper.isShown)
                            {

                                if (scareParticles)
                                {
                                    scareParticles.Play();
                                }
                                dupper.Hide(1.5f);

                            }
                        }


                    }
                }
            }

            if (tauntSource != null)
            {
                // While the player is paused under global pausing, moving the last taunt time
                // forward keeps the pause out of the taunt wait.
                if (_api.enableGlobalPausing)
                {
                    if (_api.localPlayer.paused)
                    {
                        lastTauntTime += Time.deltaTime;
                    }
                }

                // For example, a drawn wait of 50 seconds becomes 75 for every scare type except
                // FinalBoss and Prison.
                float curWaitDuration = nextTauntWaitDuration;
                /// This check is here because the flying monsters will taunt less addative to movement
                if (scareType != MonsterScareType.FinalBoss && scareType != MonsterScareType.Prison) curWaitDuration = nextTauntWaitDuration * 1.5f;

                if (scareType != MonsterScareType.Mannequin)
                {
                    if (_profile != AIProfile.Emily)
                    {
                        // Mannequin scare types and Emily never play normal taunts. A negative
                        // lastTauntTime makes the next eligible frame taunt at once and draw a new
                        // 45 to 60 second wait.
                        if (lastTauntTime < 0f || Time.time - lastTauntTime > curWaitDuration)
                        {
                            lastTauntTime = Time.time;
                            nextTauntWaitDuration = UnityEngine.Random.Range(45f, 60f);
                            _api.swarmManager.PlayRandomTaunt(this, MonsterTauntType.Normal);
                        }
                    }
                }
                // Keeps the taunt audio at the duplicate's head bone, so the voice moves with the
                // animated head.
                tauntSource.transform.position = dupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.Head).position;
            }


            if (attackedPlayer && profile != AIProfile.Mannequin && profile != AIProfile.Emily)
            {
                // give them some time to continue their kill animation
                if (Time.time - playerKilledTime > 0.5f)
                {
                    gameObject.SetActive(false);
                }
            }

            // An armed scare that returns true uses up the frame, so sensing and action choice are
            // skipped. Scares that return false let the normal AI run in the same frame.
            if (DoingScare && PerformScares()) return;

            // The order matters. Sight and hearing update the timers IsInterested reads,
            // PickTargetOfInterest turns interest into durationTargetting, and DetermineAction
            // reads that through isTargetting.
            UpdateLastSeen();
            UpdateLastHeard();
            PickTargetOfInterest();
            DetermineAction();
        }

        /// <summary>
        /// Increases durationInView by frame time only when the target passes every test in turn:
        /// it has a collider, it lies within the monster camera's far clip distance, its angle from
        /// the monster's forward in the 2D projection is at most 1.2 times the camera's fieldOfView
        /// (72 degrees for a 60-degree FOV), and Helpers.IsVisibleFrom accepts it.
        /// </summary>
        private void UpdateLastSeen()
        {
            Vector3 viewportPos = motionController.transform.position + Vector3.up * 16f;
            Transform probePoint = chaseTargetTransform;
            Collider probeCollider = probePoint != null ? probePoint.GetComponent<Collider>() : null;
            if (attackedPlayer || probePoint == null || probeCollider == null) return;

            // The lapse check runs before the range and angle tests, so a target that left range
            // still has its view time cleared once timeToLoseInterest passes.
            if (Time.time - lastSeenTarget > timeToLoseInterest)
            {
                durationInView = 0f;
            }

            if (Vector3.Distance(motionController.transform.position, probePoint.position) > monsterCam.farClipPlane)
            {
                return;
            }

            Vector2 targetPos = Helpers.Vec3toVec2(probePoint.position);
            Vector2 selfPos = Helpers.Vec3toVec2(motionController.transform.position);

            float myAngle = Vector2.Angle(targetPos - selfPos, Helpers.Vec3toVec2(motionController.transform.forward));
            if (Mathf.Abs(myAngle) > monsterCam.fieldOfView * 1.2f)
            {
                return;
            }

            bool canIRealize = Helpers.IsVisibleFrom(probeCollider, monsterCam);
            if (!canIRealize)
            {
                return;
            }
            else
            {
                if (t_debug)
                {
                    Debug.Log("AI Saw Something", gameObject);
                }
                durationInView += Time.deltaTime;
                lastSeenTarget = Time.time;
            }
        }

        /// <summary>
        /// Beyond its hearing timeout, this pass refreshes targetPathDistance, the scare-range
        /// state and the player outline, at most every 0.25 seconds. A cheap estimate decides
        /// first. Out of range, the distance is capped and the unit leaves range. In range, the
        /// exact shortest path is taken, and only Wanderer-like profiles can enter range or drive
        /// the outline.
        /// </summary>
        private void UpdateLastHeard()
        {
            if (attackedPlayer) return;
            if (Time.time - lastHeardTarget > timeToLoseInterest)
            {
                durationHeard = 0f;
            }

            if (Time.time - lastUpdatedPathDist < 0.25f) return;
            lastUpdatedPathDist = Time.time;

            MapNode from = _api.mapgen.GetMapNode(motionController.transform.position);
            MapNode to = _api.mapgen.GetMapNode(_api.localPlayerEntity.transform.position);

            float costEstimate = Helpers.PathCostEstimate(from, to);

            // Both sides are in map-block units. minCloseIndicationDistance is divided by
            // MapBlockUnit to turn world distance into a node count.
            if (costEstimate > _api.augments.special.minCloseIndicationDistance / _api.mapgen.MapBlockUnit)
            {
                targetPathDistance = Mathf.FloorToInt(_api.augments.special.minCloseIndicationDistance / _api.mapgen.MapBlockUnit);
                _api.scaresManager.ExitRange(uid);
                UpdateTargetOutline(0f);
            }
            else
            {
                targetPathDistance = Helpers.ShortestPathDistance(from, to);

                // Emily, Decoy and Mannequin units stop after storing the distance. They never
                // call EnterRange or change the outline, though the out-of-range branch above
                // still calls ExitRange for them.
                if (profile == AIProfile.Emily || profile == AIProfile.Decoy || profile == AIProfile.Mannequin) return;

                if (targetPathDistance < _api.augments.special.minCloseIndicationDistance / _api.mapgen.MapBlockUnit)
                {
                    _api.scaresManager.EnterRange(uid);
                }

                // When several monsters are nearby, only the swarm manager's focus unit drives the
                // player's outline.
                if (_api.swarmManager.focus != this)
                {
                    return;
                }

                // In this branch the estimate is at most the range, so val lies between 0 and 1.
                // For example, a range of 5 blocks and an estimate of 2 gives 0.4.
                float val = costEstimate / (_api.augments.special.minCloseIndicationDistance / _api.mapgen.MapBlockUnit);

                UpdateTargetOutline(val);
            }
        }

        private void UpdateTargetOutline(float target)
        {
            // An inactive player camera is taken to mean the player is looking through a monster.
            // Only then is the outline set to the target value, otherwise it is hidden.
            bool inMonsterView = !_api.localPlayer.playerCam.gameObject.activeSelf;

            //Cache here does not refresh in-time for this routine
            cachedLocalPlayerOutline = _api.localPlayerEntity.GetComponentInChildren<OutlineController>();
            if (cachedLocalPlayerOutline != null)
            {
                if (inMonsterView)
                {
                    cachedLocalPlayerOutline.Goto(target);
                }
                else
                {
                    cachedLocalPlayerOutline.Hide(true);
                }
            }
        }

        /// <summary>
        /// Refilled on every UpdateTargetOutline call rather than reused.
        /// </summary>
        private OutlineController cachedLocalPlayerOutline;

        /// <summary>
        /// Stamped when DoTargetting kills the player.
        /// </summary>
        private float playerKilledTime;
        /// <summary>
        /// Set when a kill or mannequin attack starts. It stops Update, sensing and the action
        /// branches until FakeAttackAnimations or DelayedMannequinAttack clear it.
        /// </summary>
        private bool attackedPlayer;
        /// <summary>
        /// Set by _RevealEffect while a reveal runs, so Update's distance auto-hide does not hide a
        /// revealed model.
        /// </summary>
        private bool ignoreAutoHide = false;

        // internal helpers
        private ActionHistory hist;
        private MapNode curNode;
        /// <summary>
        /// Set by Pause and cleared by Unpause. It is true from Initialize until something unpauses
        /// the unit.
        /// </summary>
        private bool monsterPaused;
        float pauseStartTime;

        /// <summary>
        /// The duplicate renderers moved off ReflectionOnly in Initialize. SetAsViewer and
        /// SetAsViewTarget flip them between ReflectionOnly and Monster.
        /// </summary>
        List<Renderer> controllerReflectionOnly = new List<Renderer>();

        private Collider ccCollider;

        private DuplicateAnimatorState dupper;

        /// <summary>
        /// Set while MannequinPreUpdate sees the mannequin watched or the player unable to be
        /// hunted. Unpause keeps a Mannequin still while it holds.
        /// </summary>
        private bool inPlayerLook = false;
        /// <summary>
        /// Last time the mannequin was watched. MannequinPreUpdate waits
        /// mannequinLookMoveDelayDuration past it before resuming.
        /// </summary>
        private float lastPlayerLookTime = -1f;
        /// <summary>
        /// OnContact sets this when a disguised mannequin is touched outside the player's view.
        /// Disguise changes and resets clear it.
        /// </summary>
        private bool doneMonsterContact = false;

        /// <summary>
        /// True for the length of _StunEffect. It blocks DoTargetting's kill branch.
        /// </summary>
        private bool isStunned = false;
        /// <summary>
        /// Set by HideUnit and cleared by ShowUnit. Update, OnArrival and SetName all read it.
        /// </summary>
        private bool _isInactive = false;

        private Transform cachedTargetTranform;

        /// <summary>
        /// Assigned through SetID. Passed to the scares manager as this unit's key.
        /// </summary>
        int uid;

        /// <summary>
        /// Handles to running coroutines, so a new reveal or stun stops the previous one instead of
        /// stacking. stunIenu is shared by stuns and decoy destruction, so starting one cancels the
        /// other.
        /// </summary>
        IEnumerator tempRevealIenu;
        IEnumerator stunIenu;

        #region Action Determination
        /// <summary>
        /// Time of the last throttled DetermineAction pass.
        /// </summary>
        float lastActionRequest = 0f;

        #region For Materializer
        /// <summary>
        /// OnLevelEnter sets this 60 seconds into the future, so the random materializer teleport
        /// waits at least 60 seconds plus monsterTeleportWaitDuration after level entry.
        /// </summary>
        float materializerLastTeleportTime = -1;
        /// <summary>
        /// Spaces the materializer's moves toward the player: 5 seconds apart after a sightswap,
        /// and monsterRedirectWaitDuration apart for long-distance redirects.
        /// </summary>
        float materializerLastMoveCloserTime = -1;
        #endregion

        #region For Stalker
        /// <summary>
        /// Last time the stalker was within 5 blocks of its target. The out-of-range teleport waits
        /// monsterChaseTeleportDuration past it.
        /// </summary>
        float stalkerLastInRangeTime = -1;
        #endregion
        #endregion

        #region Queries
        /// <summary>
        /// Set by DoKilledAnimation for the length of the victim animation. OnArrival ignores
        /// arrivals while it is set.
        /// </summary>
        private bool isBeingKilled = false;

        /// <summary>
        /// OnArrival and OnObstacle throttle stamps. The counter counts obstacle reports that got
        /// past the 2-second throttle and is reset only by the teleport in OnObstacle.
        /// </summary>
        float lastArrivalRequest = 0f;
        float lastObstacleRequest = 0;
        int obstacleRequestCounter = 0;
        #endregion



        /// <summary>
        /// Called for every footstep event. If the path distance is within footstepCheckDist times
        /// the target's motion, the gap since the last hearing is added to durationHeard when
        /// inside timeToLoseInterest, and the total is reset otherwise. For example, hearings at 10
        /// and 11 seconds add 1. A target within one block in a straight line adds realizationTime
        /// in one step.
        /// </summary>
        public void OnHeardFootsteps()
        {
            if (!gameObject.activeSelf) return;

            float curDist = targetPathDistance;

            Vector2 targetMotion = chaseTargetMotion;
            float motionVal = Mathf.Max(Mathf.Abs(targetMotion.x), Mathf.Abs(targetMotion.y));
            if (curDist <= footstepCheckDist * motionVal)
            {
                if (Time.time - lastHeardTarget < timeToLoseInterest)
                {
                    durationHeard += (Time.time - lastHeardTarget);
                }
                else
                {
                    durationHeard = 0f;
                }

                lastHeardTarget = Time.time;
            }
            else
            {
                if (Vector3.Distance(motionController.transform.position, chaseTargetTransform.position) < _api.mapgen.MapBlockUnit)
                {
                    durationHeard += realizationTime;
                    lastHeardTarget = Time.time;
                }
            }
        }

        /// <summary>
        /// Called from outside when the monster touches its target. It builds durationInContact
        /// only when the target is within one block and already noticed, either by view or hearing
        /// past realizationTime or through targetting. DoTargetting and MannequinAction compare the
        /// total against timeToKill.
        /// </summary>
        public void OnContact()
        {
            if (monsterPaused || chaseTargetTransform == null) return;

            // A disguised mannequin touched while outside the player's view records that contact
            // before any range test.
            if (doneMannequinReplacement && !Helpers.WithinFOV(_api.localPlayer.playerCam, motionController.transform.position + Vector3.up * 16f, 1f))
            {
                doneMonsterContact = true;
            }
            if (Vector3.Distance(motionController.transform.position, chaseTargetTransform.position) > _api.mapgen.MapBlockUnit)
            {
                return;
            }
            if (durationInView < realizationTime && durationHeard < realizationTime && !isTargetting) return;

            // Consecutive contacts inside the interest window add the gap between them, so calls
            // at 20.0 and 20.1 add 0.1. A longer gap starts the total again from zero.
            if (lastInContact > 0 && Time.time - lastInContact < timeToLoseInterest)
            {
                if (durationInContact < 0) durationInContact = 0;
                durationInContact += (Time.time - lastInContact);
            }
            else
            {
                durationInContact = 0f;
            }

            lastInContact = Time.time;
        }

        /// <summary>
        /// Forces full awareness. Both sensing durations go far above any threshold, targetting is
        /// set to 5 seconds, and the sighting and hearing stamps are placed 4 seconds ahead. Called
        /// at 30 with timeToLoseInterest 2.5, interest holds until 36.5. Contact time restarts, and
        /// chaseStartTime begins the kill buffer.
        /// </summary>
        public void OnChase()
        {
            durationInView = 10f;
            durationHeard = 10f;
            durationTargetting = 5f;

            durationInContact = 0f;

            lastSeenTarget = Time.time + 4f;
            lastHeardTarget = Time.time + 4f;

            chaseStartTime = Time.time;
        }

        /// <summary>
        /// Removes the unit from play: it pauses, fades the duplicate, disables the collider, marks
        /// itself inactive so Update stops, clears paths and sensing, disables the scan controller
        /// and turns off every child renderer, including inactive ones. SetName runs after the flag
        /// so the name reads Inactive.
        /// </summary>
        public void HideUnit(float hideTransitionDuration = 0.25f)
        {
            Pause();
            dupper.Hide(hideTransitionDuration);
            ccCollider.enabled = false;

            _isInactive = true;
            motionController.ClearPath();
            ResetPathing();

            lastTauntTime = 0f;
            SetName();

            if (dsc == null)
            {
                dsc = dupper.GetComponentInChildren<DetectiveScanController>(true);
            }

            if (dsc)
            {
                dsc.Disable();
            }

            Renderer[] allRenderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer rend in allRenderers)
            {
                rend.enabled = false;
            }
        }

        /// <summary>
        /// Reverses HideUnit. Motion resumes only if the player is not paused, and only Emily's
        /// duplicate is shown again here. The scan controller comes back only when it reports
        /// canScan, and the taunt timer restarts from now.
        /// </summary>
        public void ShowUnit()
        {
            if (!_api.localPlayer.paused) { Unpause(); }
            if (_profile == AIProfile.Emily)
            {
                dupper.Show(0.5f);
            }
            ccCollider.enabled = true;

            _isInactive = false;
            SetName();

            if (dsc == null)
            {
                dsc = dupper.GetComponentInChildren<DetectiveScanController>(true);
            }

            if(dsc && dsc.canScan)
            {
                dsc.Enable();
            }

            Renderer[] allRenderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer rend in allRenderers)
            {
                rend.enabled = true;
            }

            lastTauntTime = Time.time;
        }

        /// <summary>
        /// A new reveal stops any running one, so the reveal length always counts from the latest
        /// call.
        /// </summary>
        public void RevealFor(float duration = 2f, bool showIndicator = false)
        {
            if (tempRevealIenu != null)
            {
                StopCoroutine(tempRevealIenu);
            }

            tempRevealIenu = _RevealEffect(duration, showIndicator);

            StartCoroutine(tempRevealIenu);
        }

        /// <summary>
        /// Shows the duplicate and optionally adds a HUD interest indicator, with a different
        /// indicator type for mannequins. It waits out the duration, pushing startTime forward
        /// while the player is paused, so a 2-second reveal with 1 second of pause ends after 3.
        /// Prison and FinalBoss stay visible afterward, and other types fade out over 1 second.
        /// </summary>
        IEnumerator _RevealEffect(float duration, bool showIndicator)
        {
            ignoreAutoHide = true;

            dupper.Show();

            if (showIndicator)
            {
                if (scareType == MonsterScareType.Mannequin)
                {
                    _api.UI.hudDisplay.InterestIndicatorAdd(motionController.transform, InterestIndicatorType.Monster_One);
                }
                else
                {
                    _api.UI.hudDisplay.InterestIndicatorAdd(motionController.transform, InterestIndicatorType.Monster_Zero);
                }

                _api.UI.hudDisplay.ShowThreatsIndicators();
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

            if (scareType != MonsterScareType.Prison && scareType != MonsterScareType.FinalBoss)
            { dupper.Hide(1f); }

            if (showIndicator)
            {
                _api.UI.hudDisplay.InterestIndicatorRemove(motionController.transform);
            }


            ignoreAutoHide = false;

            tempRevealIenu = null;
        }

        /// <summary>
        /// Returns the duration of the stun effect in seconds.
        /// </summary>
        public int ApplyStun()
        {
            RevealFor(2f);
            if (stunIenu != null)
            {
                StopCoroutine(stunIenu);
            }

            stunIenu = _StunEffect();

            StartCoroutine(stunIenu);

            return 2;
        }

        /// <summary>
        /// Flashes the model, stuns movement for 3 seconds, plays death animation id 7 on both
        /// animators and slows to 0.8 for the stun duration. For example, timeForStun 2 with an
        /// overload_slowModifier of 0.5 gives 3 seconds. After the pause-aware wait it calls
        /// OnChase, so the monster comes out of a stun fully aware of its target.
        /// </summary>
        IEnumerator _StunEffect()
        {
            Debug.Log("Apply Stun to Monster", gameObject);
            isStunned = true;

            dupper.ApplyFlash();

            motionController.ApplyStun(3f);

            if (_api.mapgen.isStartingChapter)
            {
                m_animator.SetInteger("DeathAnimID", 7);
                m_animator.SetTrigger("DeathAnimation");
                dupper.Trigger("DeathAnimation", 7);
            }
            else
            {
                m_animator.SetInteger("DeathAnimID", 7);
                m_animator.SetTrigger("DeathAnimation");
                dupper.Trigger("DeathAnimation", 7);
            }

            float curStunDuration = timeForStun;

            if (Helpers.LoadedAugment(_api.localPlayerEntity, PlayerUpgradeType.ChargeAugment, (int)ChargeType.Overload))
            {
                curStunDuration = curStunDuration * (1f + _api.augments.charges.overload_slowModifier);
            }

            motionController.SlowTarget(0.8f, curStunDuration);

            float startTime = Time.time;
            while (Time.time - startTime < curStunDuration)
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
            isStunned = false;
            OnChase();

            stunIenu = null;
        }

        /// <summary>
        /// Only for Decoys
        /// </summary>
        public int ApplyDecoyDestruction()
        {
            if (stunIenu != null)
            {
                StopCoroutine(stunIenu);
            }

            stunIenu = _DecoyFlashEffect();


            StartCoroutine(stunIenu);
            return 1;
        }

        /// <summary>
        /// Flashes, hides the unit after 0.25 seconds and waits dahliaRespawnWaitDuration, with
        /// pauses excluded. It then respawns at a random hall node between respawnBlockRangeMin and
        /// respawnBlockRangeMax blocks from the optimizer's perspective position and shows itself
        /// again.
        /// </summary>
        private IEnumerator _DecoyFlashEffect()
        {
            dupper.ApplyFlash();

            yield return new WaitForSeconds(0.25f);

            HideUnit();

            float startTime = Time.time;
            while (Time.time - startTime < dahliaRespawnWaitDuration)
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

            MapNode rndNode = _api.mapgen.GetRandomHallNode(_api.optimizer.PerspectivePosition, _api.mapgen.MapBlockUnit * _api.swarmManager.respawnBlockRangeMin, _api.mapgen.MapBlockUnit * _api.swarmManager.respawnBlockRangeMax);
            TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));

            ShowUnit();
        }

        /// <summary>
        /// The checks run in order. A tutorial monster lock, or a FinalBoss in the first 5 seconds
        /// of its scare, blocks interest. An active chase sequence forces interest before the
        /// ghost, disguise and invisibility checks are reached. Otherwise concealment or a player
        /// able to kill monsters blocks it, and finally a fresh sighting or hearing past the
        /// realization threshold grants it.
        /// </summary>
        private bool IsInterested()
        {
            BoltEntity targetEntity = _api.localPlayerEntity;
            IPlayerState targetData = _api.localPlayerEntity.GetState<IPlayerState>();

            if (_api.mapgen.isTutorial)
            {
                if (_api.progressData.tutorialState.monsterLocked)
                {
                    return false;
                }
            }

            if (_scareType == MonsterScareType.FinalBoss && Time.time - scareStartTime < 5f)
            {
                return false;
            }
            if (!attackedPlayer && !_api.mapgen.isStartingChapter)
            {
                if (_api.swarmManager.inChaseSequence)
                {
                    return true;
                }

            }

            bool amGhost = _api.abilities.GetAbility(BasicAbilityType.Ghost).IsActive(targetEntity);
            bool amDisguised = _api.abilities.GetAbility(BasicAbilityType.Disguise).IsActive(targetEntity) || _api.abilities.GetAbility(CharacterAbilityType.Gray).IsActive(targetEntity);

            if (attackedPlayer || targetData.invisible || amDisguised || amGhost || _api.swarmManager.CanPlayerKillMonster)
            {
                return false;
            }

            float curRealizationTimeModifier = realizationTime;
            // While the player is sightswapped outside a chase, only 0.1 seconds of sight or
            // hearing is needed to notice.
            if (_api.localPlayer.swapped && !_api.swarmManager.inChaseSequence)
            {
                curRealizationTimeModifier = 0.1f;
            }

            if (durationInView > curRealizationTimeModifier && Time.time - lastSeenTarget < timeToLoseInterest) return true;
            if (durationHeard > curRealizationTimeModifier && Time.time - lastHeardTarget < timeToLoseInterest) return true;

            return false;
        }

        /// <summary>
        /// Turns IsInterested into durationTargetting. During a chase sequence it also plays chase
        /// taunts every 10 to 20 seconds, except for Emily and Mannequin.
        /// </summary>
        private void PickTargetOfInterest()
        {
            if (IsInterested())
            {
                durationTargetting += Time.deltaTime;

                if (_api.swarmManager.inChaseSequence)
                {
                    if (lastTauntTime < 0f || Time.time - lastTauntTime > nextTauntWaitDuration)
                    {
                        lastTauntTime = Time.time;
                        nextTauntWaitDuration = UnityEngine.Random.Range(10f, 20f);
                        if (profile != AIProfile.Emily && profile != AIProfile.Mannequin)
                        {
                            _api.swarmManager.PlayRandomTaunt(this, MonsterTauntType.Chase);
                        }
                    }
                }
            }
            else
            {
                durationTargetting = 0f;
            }
        }

        /// <summary>
        /// Updates head tracking on every call. Non-targetting units are throttled to one decision
        /// per timeToDetermineAction unless immediateCheck is set, while targetting units decide
        /// every call. Emily shares the Decoy wander behaviour.
        /// </summary>
        public void DetermineAction(bool immediateCheck = false)
        {
            if (_api.swarmManager.IsInPlayerKilling)
            {
                return;
            }

            if (!isTargetting)
            {
                motionController.SetHeadTarget(false);

            }
            else if (chaseTargetAnimator != null)
            {
                motionController.SetHeadTarget(true, chaseTargetAnimator.GetBoneTransform(HumanBodyBones.Head));
            }

            if (Time.time - lastActionRequest < timeToDetermineAction && !isTargetting && !immediateCheck)
            {
                return;
            }
            lastActionRequest = Time.time;

            switch (profile)
            {
                case (AIProfile.Wanderer):
                    WandererAction();
                    break;
                case (AIProfile.Materializer):
                    MaterializerAction();
                    break;
                case (AIProfile.Stalker):
                    StalkerAction();
                    break;
                case (AIProfile.Patroller):
                    PatrollerAction();
                    break;
                case (AIProfile.Emily):
                    DecoyAction();
                    break;
                case (AIProfile.Decoy):
                    DecoyAction();
                    break;
                case (AIProfile.Mannequin):
                    MannequinAction();
                    break;
            }
        }

        /// <summary>
        /// Handles a targetting unit. It first tries to kill, and if that does not fire, it either
        /// asks the swarm manager to start a chase when close enough, or keeps pursuing the target.
        /// </summary>
        private void DoTargetting()
        {
            float motionVal = Mathf.Max(Mathf.Abs(chaseTargetMotion.x), Mathf.Abs(chaseTargetMotion.y));
            bool canDoSightSwap = !_api.mapgen.isStartingChapter;

            #region Attack The Player
            // A kill needs durationInContact above timeToKill * (motion + 0.25). With timeToKill
            // 5, a running target (motion 1) needs 6.25 seconds of contact, and a still one 1.25.
            // The target must also be outside adventure, unstunned, in a chase sequence past the
            // start buffer, and canAttack must hold.
            if (!_api.progressData.isAdventure && !isStunned && !attackedPlayer && _api.swarmManager.inChaseSequence && Time.time - chaseStartTime > chaseStartKillBufferDuration && durationInContact > (timeToKill * (motionVal + 0.25f)) && motionController.canAttack)
            {
                if (scareType == MonsterScareType.FinalBoss && Time.time - scareStartTime < 15f)
                {
                    return;
                }

                if (scareType == MonsterScareType.Alice && aliceDidInit)
                {
                    return;
                }

                if (_api.abilities.GetAbility(BasicAbilityType.Pacify).IsActive(_api.localPlayerEntity))
                {
                    return;
                }

                // Set before the Distract branch, so both outcomes block another attack.
                // FakeAttackAnimations clears it for decoys, and on the early return for a dead
                // player it stays set.
                attackedPlayer = true;

                if (_api.abilities.GetAbility(BasicAbilityType.Distract).IsActive(_api.localPlayerEntity))
                {
                    StartCoroutine(FakeAttackAnimations(chaseTargetTransform));
                }
                else
                {
                    if (_api.gameManager.IsDead)
                    {
                        return;
                    }

                    // Forces the player out of any monster view before reporting the death and
                    // hiding the duplicate.
                    _api.swarmManager.ForceOutMonsterSight();
                    _api.LevelKilledEvent(DeathType.Monster);

                    dupper.Hide();

                    playerKilledTime = Time.time;

                    if (t_debug)
                    {
                        Debug.Log("AI - Killed Player!");
                    }
                }
                return;
            }
            #endregion

            float curDist = Vector3.Distance(motionController.transform.position, _api.localPlayerEntity.transform.position);
            // Lowers the targetting time needed when the player is very near. At a distance of 0.1
            // blocks the factor is 0.4, so a 2.5-second timeToChaseMode drops to 1 second, and
            // from 0.25 blocks on the full time applies.
            float durationTargettingChaseModifier = Mathf.Clamp01(curDist / _api.mapgen.Settings.mapBlockUnit * 4f);
            // A chase may start only within 5 blocks, outside a chase sequence, before any attack
            // and outside a safe room. Otherwise the unit simply pursues.
            if (durationTargetting > timeToChaseMode * durationTargettingChaseModifier && (curDist < _api.mapgen.Settings.mapBlockUnit * 5f) && !_api.swarmManager.inChaseSequence && !attackedPlayer && !_api.inSafeRoom)
            {
                if (!_api.features.doNotForcePlayerOutofSightswapOnChase)
                {
                    // A Katherine unit only forces the player out of sight after
                    // ivySightswapLockDuration has passed since ivyScareStartTime. Other types
                    // always do, unless the feature flag disables it.
                    if ((scareType == MonsterScareType.Katherine && Time.time - ivyScareStartTime > ivySightswapLockDuration) || scareType != MonsterScareType.Katherine)
                    {
                        _api.swarmManager.ForceOutMonsterSight();
                    }
                }

                // The second argument is true in the starting chapter, where sightswap is not
                // allowed.
                _api.swarmManager.PleaseStandBy(this, !canDoSightSwap);

                if (profile != AIProfile.Emily && profile != AIProfile.Mannequin)
                {
                    // Plays a chase taunt when more than 4 seconds have passed since the last
                    // taunt, and draws a 20 to 40 second wait for the next one.
                    if (lastTauntTime < 0f || Time.time - lastTauntTime > 4f)
                    {
                        nextTauntWaitDuration = UnityEngine.Random.Range(20f, 40f);
                        _api.swarmManager.PlayRandomTaunt(this, MonsterTauntType.Chase);
                    }
                }
            }
            else
            {
                SetPursuitPath(chaseTargetTransform);
            }
        }

        /// <summary>
        /// Plays the attack on a decoy instead of the player. It plays death animation 0, waits 0.5
        /// seconds, hides the decoy through its networked IAIState, clears attackedPlayer and asks
        /// for a new action at once.
        /// </summary>
        private IEnumerator FakeAttackAnimations(Transform decoy)
        {
            Debug.Log("Killing Decoy", gameObject);

            motionController.ResetPath();

            m_animator.SetInteger("DeathAnimID", 0);
            m_animator.SetTrigger("DeathAnimation");
            dupper.Trigger("DeathAnimation", 0);

            yield return new WaitForSeconds(0.5f);

            if (decoy)
            {
                BoltEntity decoyEntity = decoy.GetComponent<BoltEntity>();
                IAIState decoyState = decoyEntity.GetState<IAIState>();


                decoyState.Hide();
            }

            attackedPlayer = false;

            DetermineAction(true);
        }

        /// <summary>
        /// Targets when aware, otherwise starts a new wander plan only once the previous path has
        /// finished.
        /// </summary>
        private void WandererAction()
        {
            if (isTargetting && !attackedPlayer)
            {
                DoTargetting();
                return;
            }

            if (motionController.InMotion)
            {
                return;
            }

            StartCoroutine(SetWanderPath());
        }

        /// <summary>
        /// The safe room or tutorial lock branch starts a wander when idle but does not return, so
        /// the checks below still run in the same call.
        /// </summary>
        private void MaterializerAction()
        {
            if (_api.inSafeRoom || (_api.mapgen.isTutorial && _api.tutorialManager.GetMonsterLock()))
            {
                if (motionController.InMotion)
                {
                    return;
                }

                StartCoroutine(SetWanderPath());
            }

            IPlayerState playerState = _api.localPlayerEntity.GetState<IPlayerState>();

            /// A check to see if the moster needs to move to the player as it has been standing by too long
            if (_api.features.monsterGoToPlayerAfterSightswap &&
                _api.progressData.playthroughType != PlaythroughType.Adventure &&
                _api.localPlayer.swapped &&
                (BoltNetwork.ServerTime - playerState.lastSwappedTime > sightswapWaitMoveToDuration) &&
                (Time.time - materializerLastMoveCloserTime > 5f))
            {
                materializerLastMoveCloserTime = Time.time;

                SetPursuitPath(chaseTargetTransform);
                if (Vector3.Distance(chaseTargetTransform.position, motionController.transform.position) < 120f)
                {
                    OnChase();
                }
                return;
            }

            if (isTargetting && !attackedPlayer)
            {
                DoTargetting();
                return;
            }

            Vector3 playerPosition = chaseTargetTransform.position;
            float dist = Vector3.Distance(playerPosition, motionController.transform.position);
            // Within 4 blocks, a path older than 1 second may be replaced even while moving, so a
            // close monster keeps following the player.
            bool isCloseAndInMotion = dist < _api.mapgen.MapBlockUnit * 4f && Time.time - lastUpdatedPath > 1f;

            if (motionController.InMotion && !isCloseAndInMotion)
            {
                return;
            }

            // A hall node 4 to 10 blocks from the player, used by both the teleport and the
            // long-distance redirect below.
            MapNode target = _api.mapgen.GetRandomHallNode(playerPosition, _api.mapgen.MapBlockUnit * 4f, _api.mapgen.MapBlockUnit * 10f);
            if (!_api.localPlayer.swapped || _api.swarmManager.focus != this)
            {
                // Each evaluation has a 10 percent chance to teleport, but only after the
                // cooldown, while the monster is out of the player's viewport and the player
                // cannot kill monsters. It respawns within the swarm's respawn block range of the
                // player and then paths toward the chosen hall node.
                if (UnityEngine.Random.Range(0f, 1f) < 0.10f && Time.time - materializerLastTeleportTime > monsterTeleportWaitDuration && !Helpers.IsInViewportOf(colliderBounds, _api.localPlayer.playerCam) && !_api.swarmManager.CanPlayerKillMonster)
                {
                    MapNode newMn = _api.mapgen.GetRandomHallNode(playerPosition, _api.mapgen.MapBlockUnit * _api.swarmManager.respawnBlockRangeMin, _api.mapgen.MapBlockUnit * _api.swarmManager.respawnBlockRangeMax);
                    TeleportTo(_api.mapgen.MapSpaceToWorldSpace(newMn));
                    SetPursuitPath(_api.mapgen.MapSpaceToWorldSpace(target));

                    materializerLastTeleportTime = Time.time;
                    return;
                }
            }

            // Beyond 20 blocks, once monsterRedirectWaitDuration has passed since the last move
            // closer, the unit walks to the hall node near the player instead of wandering.
            if (dist > _api.mapgen.MapBlockUnit * 20f && (Time.time - materializerLastMoveCloserTime > monsterRedirectWaitDuration) && !_api.swarmManager.CanPlayerKillMonster)
            {
                SetPursuitPath(_api.mapgen.MapSpaceToWorldSpace(target));
                materializerLastMoveCloserTime = Time.time;
                return;
            }

            StartCoroutine(SetWanderPath());
        }

        /// <summary>
        /// Keeps the stalker near the player. In a safe room it falls back to wandering. Out of
        /// range for longer than monsterChaseTeleportDuration, and with the player more than 7
        /// blocks from the exit, it teleports close, plays the scare clip and a taunt, and starts a
        /// chase. After that it targets or pursues.
        /// </summary>
        private void StalkerAction()
        {
            if (_api.inSafeRoom)
            {
                WandererAction();
                return;
            }

            Vector3 playerPosition = chaseTargetTransform.position;
            float dist = Vector3.Distance(playerPosition, motionController.transform.position);
            if (dist < _api.mapgen.MapBlockUnit * 5f)
            {
                stalkerLastInRangeTime = Time.time;
            }
            else
            {
                Vector3 exitNodePos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.ExitNode);
                if ((Time.time - stalkerLastInRangeTime > monsterChaseTeleportDuration) && Vector3.Distance(playerPosition, exitNodePos) > _api.mapgen.MapBlockUnit * 7f)
                {
                    // Gathers nodes around the player's node using range values of 10 and 4
                    // blocks. The filter drops nodes lower in world height than the player when
                    // the player is below the exit node, and drops nodes lower than the exit
                    // otherwise.
                    List<MapNode> isolatedNodes = _api.mapgen.MapNodesInRange(_api.mapgen.GetMapNode(playerPosition), _api.mapgen.MapBlockUnit * 10, _api.mapgen.MapBlockUnit * 4f, delegate (MapNode n)
                    {
                        if (playerPosition.y < exitNodePos.y)
                        {
                            if (_api.mapgen.MapSpaceToWorldSpace(n).y < playerPosition.y)
                            {
                                return false;
                            }
                        }
                        else if (_api.mapgen.MapSpaceToWorldSpace(n).y < exitNodePos.y)
                        {
                            return false;
                        }
                        return true;
                    }).ToList();

                    // When filtered nodes exist, half the time one of them is used. Otherwise the
                    // unit lands at a hall node 4 to 5 blocks from the player.
                    if (isolatedNodes.Count > 0 && UnityEngine.Random.Range(0f, 1f) < 0.5f)
                    {
                        MapNode targetNode = isolatedNodes[UnityEngine.Random.Range(0, isolatedNodes.Count)];
                        TeleportTo(_api.mapgen.MapSpaceToWorldSpace(targetNode));
                    }
                    else
                    {
                        MapNode rndNode = _api.mapgen.GetRandomHallNode(playerPosition, _api.mapgen.MapBlockUnit * 4f, _api.mapgen.MapBlockUnit * 5f);
                        TeleportTo(_api.mapgen.MapSpaceToWorldSpace(rndNode));
                    }

                    CharacterRecordings cRecord = _api.charactersData.GetCharacterRecordings(KillableCharType.Vesper);
                    if (cRecord != null)
                    {
                        _api.sfx.PlayClip(cRecord.scareEffect);
                    }

                    _api.swarmManager.PlayRandomTaunt(this, MonsterTauntType.Chase);
                    stalkerLastInRangeTime = Time.time;

                    OnChase();
                    SetPursuitPath(chaseTargetTransform);
                }
            }

            if (isTargetting && !attackedPlayer)
            {
                DoTargetting();
            }
            else
            {
                bool isCloseAndInMotion = dist < _api.mapgen.MapBlockUnit * 4f && Time.time - lastUpdatedPath > 1f;
                if (motionController.InMotion && !isCloseAndInMotion)
                {
                    return;
                }
                SetPursuitPath(chaseTargetTransform);
            }
        }

        /// <summary>
        /// In a safe room it runs the wanderer action and then carries on with its own logic. When
        /// idle and not targetting, it patrols between reachable recording pickups.
        /// </summary>
        private void PatrollerAction()
        {
            if (_api.inSafeRoom)
            {
                WandererAction();
            }
            if (isTargetting && !attackedPlayer)
            {
                DoTargetting();

            }
            else
            {
                if (motionController.InMotion)
                {
                    return;
                }

                /// Tempo section for randomness
                List<GameObject> recPickupLocs = new List<GameObject>();
                // Only active pickups count, either in halls or in rooms whose door is unlocked. A
                // pickup with no map node is logged and skipped.
                List<RecordingController> curRecList = _api.pickups.CurRecordingPickups;
                foreach (RecordingController recPickup in curRecList)
                {
                    /// This is here because we can't trust the motion of the object, as they seem to be forgotten on some tutorial chapters
                    if (recPickup == null) continue;

                    GameObject curRecGameObject = recPickup.gameObject;
                    if (curRecGameObject.activeSelf)
                    {
                        MapNode mNode = _api.mapgen.GetMapNode(curRecGameObject.transform.position);
                        if (mNode == null)
                        {
                            Debug.LogError("Could not find mapnode for recording", curRecGameObject.gameObject);
                            continue;
                        }

                        MapRoom container = null;
                        if (_api.mapgen.GetRoom(mNode, out container))
                        {
                            if (!_api.mapgen.GetDoorFor(container).isLocked)
                            {
                                recPickupLocs.Add(recPickup.gameObject);
                            }
                        }
                        else
                        {
                            recPickupLocs.Add(recPickup.gameObject);
                        }

                    }
                }

                /// If we cannot find 2 recording locations, Go to exit room instead
                if (recPickupLocs.Count < 2)
                {
                    recPickupLocs.Add(_api.mapgen.ExitNode.model.gameObject);
                }

                if (recPickupLocs.Count < 2)
                {
                    recPickupLocs.Add(_api.mapgen.ClosetDoorHallNodeToExit.model.gameObject);
                }

                recPickupLocs = Helpers.SortByDist(motionController.transform.position, recPickupLocs);

                // Dropping the nearest destination sends the patroller to the second nearest. For
                // example, with one pickup and the exit, it heads for whichever of the two is
                // farther, which keeps it alternating.
                recPickupLocs.RemoveAt(0); // remove closest one

                if (recPickupLocs.Count > 0)
                {
                    SetPursuitPath(recPickupLocs[0].transform.position);
                }
                else
                {
                    StartCoroutine(SetWanderPath());
                }

            }
        }

        /// <summary>
        /// Decoy and Emily only wander, starting a new plan whenever the previous path has
        /// finished.
        /// </summary>
        private void DecoyAction()
        {
            if (motionController.InMotion)
            {
                return;
            }

            StartCoroutine(SetWanderPath());
        }

        #endregion

        /// <summary>
        /// Called when the monster is being killed. The path is cleared at once, and the victim
        /// animation plays after a delay.
        /// </summary>
        public void DoKilledAnimation(Transform other)
        {
            isBeingKilled = true;

            motionController.ResetPath();
            StartCoroutine(DelayedVictimAnimation(other));
        }

        /// <summary>
        /// After 0.85 seconds, animation 1 plays if the killer is more than 90 degrees off the
        /// duplicate's forward, that is behind it, and animation 2 plays otherwise. isBeingKilled
        /// stays set 2 more seconds.
        /// </summary>
        private IEnumerator DelayedVictimAnimation(Transform other)
        {
            yield return new WaitForSeconds(0.85f);

            Vector3 usDirection = other.position - dupper.transform.position;
            float usAngle = Vector3.Angle(usDirection, dupper.transform.forward);
            if (usAngle > 90f)
            {
                //Change to first animation
                m_animator.SetInteger("DeathAnimID", 1);
                m_animator.SetTrigger("DeathAnimation");
                dupper.Trigger("DeathAnimation", 1);
            }
            else
            {
                //Change to the second Animation
                m_animator.SetInteger("DeathAnimID", 2);
                m_animator.SetTrigger("DeathAnimation");
                dupper.Trigger("DeathAnimation", 2);
            }
            yield return new WaitForSeconds(2f);
            isBeingKilled = false;
        }

        public void OnArrival(MonsterPathMessage msg)
        {
            if (t_debug)
            {
                Debug.Log("Arrived at destination");
            }

            // Reacts to at most one arrival every 5 seconds, and never while inactive, attacking
            // or being killed. It then asks for an immediate decision.
            if (Time.time - lastArrivalRequest < 5f || isInactive || attackedPlayer||isBeingKilled)
            {
                return;
            }

            lastArrivalRequest = Time.time;
            DetermineAction(true);
        }

        public void OnProgress(MonsterPathMessage msg)
        {
            // add the progress to the movement history so we can track ping-ponging
            MapNode newNode = msg.curNode;
            // Only node changes are recorded, so repeated progress messages inside one node add a
            // single segment.
            if (newNode != curNode)
            {
                hist.AddSegment(newNode);
                curNode = newNode;
            }
        }

        /// <summary>
        /// Reports past the 2-second throttle trigger a normal decision and count toward a
        /// teleport. After more than two counted reports, with the player not swapped and no
        /// tutorial lock, the monster teleports to a hall node at least 10 blocks from the player,
        /// and the count restarts.
        /// </summary>
        public void OnObstacle()
        {
            if (t_debug)
            {
                Debug.Log("AI - Ran into obstacles. Determining next action.");
            }

            if (Time.time - lastObstacleRequest < 2f)
            {
                return;
            }
            lastObstacleRequest = Time.time;

            obstacleRequestCounter++;
            DetermineAction();

            if (_api.mapgen.isTutorial)
            {
                if (_api.tutorialManager.GetMonsterLock())
                {
                    return;
                }
            }

            if (obstacleRequestCounter > 2)
            {
                if (!_api.localPlayer.swapped)
                {
                    // just teleport to the player don't bother
                    MapNode node = _api.mapgen.GetRandomHallNode(_api.localPlayerEntity.transform.position, _api.mapgen.MapBlockUnit * 10f, Mathf.Infinity);
                    TeleportTo(_api.mapgen.MapSpaceToWorldSpace(node));

                    obstacleRequestCounter = 0;
                }
            }
        }

        /// <summary>
        /// Public entry point for sending this unit to a fixed world position.
        /// </summary>
        public void DoPursuitAction(Vector3 target)
        {
            SetPursuitPath(target);
        }

        /// <summary>
        /// Sends the motion controller to a fixed point and stamps lastUpdatedPath for the
        /// replanning checks.
        /// </summary>
        private void SetPursuitPath(Vector3 target)
        {
            if (t_debug)
            {
                Debug.Log("AI - Beginning new Pursuit Path. (To Location)");
            }

            motionController.SetMoveTarget(target);

            lastUpdatedPath = Time.time;
        }

        /// <summary>
        /// Follows a moving transform rather than a fixed point. A null target is ignored and
        /// lastUpdatedPath is left unchanged.
        /// </summary>
        private void SetPursuitPath(Transform target)
        {
            if (t_debug)
            {
                Debug.Log("AI - Beginning new Pursuit Path. (To Transform)");
            }

            if (target == null)
            {
                return;
            }
            motionController.SetPath(target);
            lastUpdatedPath = Time.time;
        }

        /// <summary>
        /// Runs as a coroutine and plans after the current frame ends. Under a tutorial monster
        /// lock it picks a random nav node inside the current room. Otherwise WanderTo plans a
        /// route of histSize - 3 to histSize + 2 steps and the unit walks to the nav node nearest
        /// its end.
        /// </summary>
        private IEnumerator SetWanderPath()
        {
            if (t_debug)
            {
                Debug.Log("AI - Beginning new Wander Path.");
            }

            yield return new WaitForEndOfFrame();

            NavNode startNode = _api.mapgen.GetClosestNavNode(motionController.transform.position);
            // need to check to make sure we can find where we are
            if (t_debug && startNode == null)
            {
                Debug.LogError("Cannot Find the closest NavNode for the starting position!");
            }
            if (startNode == null) { yield break; }

            MapNode mapNodeStart = _api.mapgen.GetMapNode(startNode.transform.position);

            MapNode mapNodeExit = null;
            NavNode targetNav = null;
            if (_api.mapgen.isTutorial && _api.tutorialManager.GetMonsterLock())
            {
                MapRoom curMapRoom = _api.mapgen.GetRoom(mapNodeStart);
                if (curMapRoom != null)
                {
                    targetNav = curMapRoom.model.navNodes[UnityEngine.Random.Range(0, curMapRoom.model.navNodes.Count)];
                }
            }
            else
            {
                mapNodeExit = WanderTo(mapNodeStart, UnityEngine.Random.Range(histSize - 3, histSize + 3));
                targetNav = _api.mapgen.GetClosestNavNode(mapNodeExit);
            }

            // need to check to make sure we can find where we are
            if (startNode == null)
            {
                Debug.LogError("Cannot Find the closest MapNode for the ending position!", this.gameObject);
                yield break;
            }
            if (targetNav == null)
            {
                Debug.LogError("Cannot Find the closest NavNode for the ending position!", this.gameObject);
                yield break;
            }

            motionController.SetMoveTarget(targetNav.transform.position);

            lastUpdatedPath = Time.time;
        }

        /// <summary>
        /// Clears the old path and sensing before moving. SyncTransforms makes physics queries in
        /// the same frame see the new position.
        /// </summary>
        public void TeleportTo(Vector3 position)
        {
            motionController.ClearPath();
            ResetPathing();

            motionController.Teleport(position);
            UnityEngine.Physics.SyncTransforms();
        }

        /// <summary>
        /// Only the yaw toward faceTarget is kept, so the unit stays upright.
        /// </summary>
        public void TeleportTo(Vector3 position, Vector3 faceTarget)
        {
            motionController.transform.LookAt(faceTarget);
            motionController.transform.eulerAngles = new Vector3(0f, motionController.transform.eulerAngles.y, 0f);

            TeleportTo(position);
        }

        /// <summary>
        /// A best-first search with no goal. gScore counts steps from the start, and the first
        /// dequeued node at least totalNodes steps away is returned after its route is added to the
        /// history. Priorities come from hist.Heuristic, plus a penalty while the player can kill
        /// monsters. If the reachable graph runs out first, it returns null.
        /// </summary>
        private MapNode WanderTo(MapNode startNode, int totalNodes)
        {
            HashSet<MapNode> explored = new HashSet<MapNode>();
            var open = new Priority_Queue.SimplePriorityQueue<MapNode>();
            var openHS = new HashSet<MapNode>();

            var cameFrom = new Dictionary<MapNode, MapNode>();

            var gScore = new Dictionary<MapNode, float>();
            var fScore = new Dictionary<MapNode, float>();

            gScore[startNode] = 0;
            fScore[startNode] = gScore[startNode] + hist.Heuristic(startNode);
            open.Enqueue(startNode, gScore[startNode]);
            openHS.Add(startNode);

            //Add the user augment to avoid player
            bool avoidPlayer = false;
            float playerAvoidDistance = 76f;
            if (_api.swarmManager.CanPlayerKillMonster) { avoidPlayer = true; }

            while (open.Count > 0)
            {
                MapNode current = open.Dequeue();

                if (gScore[current] >= totalNodes)
                {
                    // reconstruct plan
                    AddPlanToCost(cameFrom, current);
                    return current;
                }

                openHS.Remove(current);
                explored.Add(current);

                for (int i = 0; i < current.connected.Count; i++)
                {
                    float tentativeGScore = gScore[current] + 1f;
                    MapNode neighbor = current.connected[i].to;
                    // An already explored neighbour is skipped unless this route reaches it in
                    // fewer steps.
                    if (explored.Contains(neighbor) && gScore.ContainsKey(neighbor))
                    {
                        if (tentativeGScore >= gScore[neighbor])
                        {
                            continue;
                        }
                    }

                    if (!openHS.Contains(neighbor) || tentativeGScore < gScore[neighbor])
                    {
                        cameFrom[neighbor] = current;
                        gScore[neighbor] = tentativeGScore;
                        float newFScore = gScore[neighbor] + hist.Heuristic(current, neighbor);

                        float neighborDist = Vector3.Distance(_api.mapgen.MapSpaceToWorldSpace(neighbor), _api.localPlayerEntity.transform.position);
                        // The avoidance penalty is 76 minus the distance for nodes within 76 units
                        // of the player. A neighbour 50 units away gets +26 and so sorts later.
                        if (avoidPlayer && neighborDist < playerAvoidDistance)
                        {
                            newFScore = newFScore + (playerAvoidDistance - Mathf.Clamp(neighborDist, 0f, playerAvoidDistance));
                        }

                        fScore[neighbor] = newFScore;

                        if (!openHS.Contains(neighbor))
                        {
                            open.Enqueue(neighbor, newFScore);
                            openHS.Add(neighbor);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks cameFrom back from the chosen end node and records every node on the route, the
        /// start included, as planned in the history.
        /// </summary>
        private void AddPlanToCost(Dictionary<MapNode, MapNode> cameFrom, MapNode curNode)
        {
            while (curNode != null)
            {
                hist.AddPlan(curNode);
                if (cameFrom.ContainsKey(curNode))
                {
                    curNode = cameFrom[curNode];
                }
                else
                {
                    curNode = null;
                }
            }
        }
    }
}

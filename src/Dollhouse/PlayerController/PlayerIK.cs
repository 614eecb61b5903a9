/*
 * Drives a networked player's first-person head look, camera aim and visible body model. Update
 * picks a body-relative camera rotation and a look-back rotation each frame, based on the
 * animator's AwakeID, the kill state, any forced look target and single-player flags. OnAnimatorIK
 * then casts a ray along that rotation, smooths the resulting point into curLookTarget, feeds it
 * to the animator's look-at and aims the camera at it. FixedUpdate keeps the spawned duplicate
 * models on this transform with the same head look. Attached spawns those models and the knife.
 * The kill, disguise and hit methods change shared fields (killStartTime, _camBone,
 * headStruckModifier) that the per-frame methods read.
 */
using Bolt;
using Dollhouse.AI;
using Dollhouse.Multiplayer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.PlayerController
{
    public class PlayerIK : EntityBehaviour<IPlayerState>
    {
        /// <summary>
        /// Layers the look ray in OnAnimatorIK can hit; a hit distance shortens how far out the
        /// look point is placed.
        /// </summary>
        [SerializeField]
        private LayerMask mouseLookLayers;
        /// <summary>
        /// Offset applied in the head bone's rotation frame to get headPos, where Update places the
        /// camera every frame.
        /// </summary>
        [SerializeField]
        private Vector3 offset = Vector3.zero;
        /// <summary>
        /// Yaw in degrees used for m_LookBackRot while a shoulder look-back flag is set; positive
        /// for right, negated for left.
        /// </summary>
        [SerializeField]
        private float maxLookBackAngle = 120;
        /// <summary>
        /// Rate of look-target smoothing when mouse smoothing is on; scaled by deltaTime, so 7 at
        /// 60 fps moves about 0.117 of the remaining distance per frame.
        /// </summary>
        [SerializeField]
        [Range(4f, 15f)]
        private float headLerpSpeed = 7f;

        private DollhouseAPI _api;
        private Animator _animator;
        private CharacterController _cc;
        /// <summary>
        /// Head bone that positions the camera; starts on this animator, then is replaced by the
        /// head of the duplicate model or the disguise model.
        /// </summary>
        private Transform _camBone;
        private Camera mainCam;
        /// <summary>
        /// Body-relative look rotation chosen by Update; used by headRotation when no look-back is
        /// active.
        /// </summary>
        private Quaternion m_CameraTargetRot;
        private Quaternion m_LookBackRot;
        /// <summary>
        /// Extra rotation added to the look ray after a hit; set by _ApplyHeadModifier and returned
        /// to identity within 0.25 seconds.
        /// </summary>
        private Quaternion headStruckModifier = Quaternion.identity;
        private Quaternion headRotation
        {
            get
            {
                // eulerAngles.y lies in 0..360, so any nonzero look-back yaw (a -120 rotation
                // reads as 240) selects the look-back rotation; identity falls through to the
                // camera target.
                return Mathf.Abs(m_LookBackRot.eulerAngles.y) > 0f ? m_LookBackRot : m_CameraTargetRot;
            }
        }
        /// <summary>
        /// Idle sway strength; stays 0 until LevelLoaded sets it to 1, then decays in Update.
        /// </summary>
        private float curStrength;
        /// <summary>
        /// Yaw accumulated from rotate input while AwakeID is 1, clamped to ±30 degrees.
        /// </summary>
        private float rotYaw;
        private DuplicateAnimatorState defaultDupper;
        private DuplicateAnimatorState disguiseDupper;
        /// <summary>
        /// Amplitude in degrees of the Perlin-noise sway while AwakeID is 1.
        /// </summary>
        private float maxSpinAngle = 50f;
        /// <summary>
        /// Smoothed world-space look point; written in OnAnimatorIK and pushed to both duplicate
        /// models.
        /// </summary>
        private Vector3 curLookTarget = Vector3.zero;
        private Transform lookTargetTransform;
        /// <summary>
        /// Side of the current kill; isKilling with isKiller false marks this player as the victim.
        /// </summary>
        private bool isKiller;
        private Animator killTarget;
        private Transform knifeInstanceTransform;
        private List<Renderer> controllerReflectionOnly = new List<Renderer>();
        /// <summary>
        /// Negative infinity makes every "elapsed since kill &lt; n" check false until a kill or
        /// victim animation starts.
        /// </summary>
        private float killStartTime = float.NegativeInfinity;

        public bool isForcedHeadLook
        {
            get
            {
                // Unity's null comparison also reports a destroyed target as null, which ends the
                // forced look.
                return lookTargetTransform != null;
            }
        }

        public Vector3 headPos
        {
            get
            {
                // The offset is rotated by the head bone, so it stays fixed relative to the head
                // as it turns.
                return _camBone.position + (_camBone.rotation * offset);
            }
        }

        void Awake()
        {
            // The handler removes itself on first call, so only the first level load after Awake
            // starts the sway.
            _api = DollhouseAPI.Instance;
            _api.LevelLoadEndEvent += LevelLoaded;

            _animator = GetComponent<Animator>();
            _cc = GetComponentInParent<CharacterController>();
            // Provisional head bone; Attached replaces it with the spawned model's head.
            _camBone = _animator.GetBoneTransform(HumanBodyBones.Head);
        }

        void LevelLoaded()
        {
            _api.LevelLoadEndEvent -= LevelLoaded;
            // Full strength starts the sway, which Update then decays toward zero.
            curStrength = 1f;
        }

        /// <summary>
        /// Returns 0 when the target is within 90 degrees of forward, otherwise +1 if it lies to
        /// the right and -1 to the left. For example, a target 135 degrees away on the right gives
        /// 1 and one 45 degrees away gives 0.
        /// </summary>
        float ShoulderRot(Transform targetTransform)
        {
            var targetPos = targetTransform.position - transform.position;
            var sign = Vector3.Cross(transform.forward, targetPos).y > 0 ? 1 : -1;
            var angle = Vector3.Angle(targetPos, transform.forward);
            var weight = angle > 90 ? 1 : 0;

            return weight * sign;
        }

        void Update()
        {
            // mainCam is only found in Attached or the monster/player setters, so the update does
            // nothing until then.
            if (mainCam == null || _camBone == null)
            {
                return;
            }

            // The camera follows the head bone before any rotation is chosen.
            mainCam.transform.position = headPos;

            // controls
            if (_animator.GetInteger("AwakeID") == 1)
            {
                // While AwakeID is 1, yaw comes from input scaled by 7 and clamped, plus Perlin
                // sway in both axes. Perlin output near 0..1 is remapped to about -1..1, so noise
                // 0.75 gives 0.5, times 50 gives 25 degrees, times a curStrength of 0.5 gives
                // 12.5. The clamp runs before the sway is added, so the final yaw can exceed ±30.
                var dX = _api.playerActions.Rotate.InvertXAxis ? -_api.playerActions.Rotate.X : _api.playerActions.Rotate.X;

                rotYaw += dX * 7f;

                var yComponent = (Mathf.PerlinNoise(Time.time / 5f, 0) - 0.5f) * 2;
                var xComponent = (Mathf.PerlinNoise(0, Time.time / 5f) - 0.5f) * 2;

                yComponent *= maxSpinAngle;
                xComponent *= maxSpinAngle;

                yComponent *= curStrength;
                xComponent *= curStrength;

                rotYaw = Mathf.Clamp(rotYaw, -30, 30);
                m_CameraTargetRot = Quaternion.Euler(state.pitch + xComponent, rotYaw + yComponent, 0f);
            }

            else if (!_api.gameManager.IsSinglePlayer && state.isKilling && BoltNetwork.ServerTime - killStartTime < 5f && !isKiller)
            {
                if (BoltNetwork.ServerTime - killStartTime < 1f && this.entity.hasControl)
                {
                    if (killTarget != null)
                    {
                        var rotation = ShoulderRot(killTarget.transform);

                        _animator.SetFloat("lookAngle", rotation, 0.1f, Time.deltaTime);
                    }
                    else
                    {
                        _animator.SetFloat("lookAngle", 0, 0.1f, Time.deltaTime);
                    }
                }

                else
                {
                    _animator.SetFloat("lookAngle", 0, 0.1f, Time.deltaTime);
                }
                // The camera target copies the head bone's local rotation so the view follows the
                // death animation.
                m_CameraTargetRot = _camBone.localRotation;
                return;
            }

            else if (isForcedHeadLook)
            {
                // Forced look turns the shoulders toward the target with slower damping (0.5) and
                // keeps only pitch from the player.
                var rotation = ShoulderRot(lookTargetTransform);

                _animator.SetFloat("lookAngle", rotation, 0.5f, Time.deltaTime);
                m_CameraTargetRot = Quaternion.Euler(state.pitch, 0, 0);
            }
            
            else if(_api.gameManager.IsSinglePlayer && state.isKilling && !isKiller)
            {
                // Single-player victims follow the head bone, as above, but without the time
                // window or early return.
                m_CameraTargetRot = _camBone.localRotation;
            }

            else if (_api.gameManager.IsSinglePlayer && _api.localPlayer.swapped && !_api.mapgen.isFinalLevel)
            {
                // A swapped single-player character outside the final level looks straight along
                // the body.
                m_CameraTargetRot = Quaternion.identity;
            }

            else
            {
                m_CameraTargetRot = Quaternion.Euler(state.pitch, 0f, 0f);
            }

            // idle sway
            if (curStrength > 0)
            {
                // Lerping toward 0 by 0.2 times deltaTime shrinks the strength by about 20% per
                // second, so 1 reaches 0.01 after roughly 23 seconds; below that it snaps to 0 and
                // the branch stops running.
                if (curStrength < 0.01f)
                {
                    curStrength = 0;
                }

                else
                {
                    curStrength = Mathf.Lerp(curStrength, 0f, Time.deltaTime * 0.2f);
                }
            }

            // This block runs after the branches above, so its lookAngle call is the last one each
            // frame.
            if (state.lookBackLeft)
            {
                _animator.SetFloat("lookAngle", -1, 0.1f, Time.deltaTime);
                m_LookBackRot = Quaternion.Euler(0f, -maxLookBackAngle, 0f);

                if (_api.mapgen.isTutorial)
                {
                    // Called every frame the look-back flag stays set.
                    _api.tutorialManager.PlayTutorialSequence("lookOverLeftShoulder");
                }
            }

            else if (state.lookBackRight)
            {
                _animator.SetFloat("lookAngle", 1, 0.1f, Time.deltaTime);
                m_LookBackRot = Quaternion.Euler(0f, maxLookBackAngle, 0f);

                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("lookOverRightShoulder");
                }
            }

            else
            {
                _animator.SetFloat("lookAngle", 0, 0.1f, Time.deltaTime);
                // Identity makes headRotation fall back to m_CameraTargetRot.
                m_LookBackRot = Quaternion.identity;
            }
        }

        public override void Attached()
        {
            // Cleared first so a repeated attach does not list renderers twice.
            controllerReflectionOnly.Clear();

            // setup
            if (entity.attachToken != null)
            {
                CharacterCustomizationToken token = (CharacterCustomizationToken)entity.attachToken;

                // Only the owner writes the networked state; other peers receive it.
                if (entity.isOwner)
                {
                    state.characterID = token.characterID;
                    state.playerInfoKey = token.playerInfoKey;
                }

                // get prefab
                PlayableCharacter playerUnit = _api.upgradeData.playableCharacters[token.characterID];

                var characterModel = playerUnit.modelPrefab;

                if (_api.gameManager.IsSinglePlayer)
                {
                    // Single-player always spawns the first character's model, but skins are still
                    // taken from the token's character.
                    characterModel = _api.upgradeData.playableCharacters[0].modelPrefab;
                }
                // load character in
                if (characterModel != null)
                {
                    // spawn in skin
                    GameObject damagableModelInstance = Instantiate(characterModel, transform.parent.position, transform.parent.rotation);

                    defaultDupper = damagableModelInstance.GetComponent<DuplicateAnimatorState>();
                    // The duplicate copies this animator's state onto the visible model.
                    defaultDupper.targetAnimator = _animator;

                    // The camera now follows the visible model's head.
                    _camBone = defaultDupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.Head);

                    // deal with reflection only layers here

                    var renderers = defaultDupper.GetComponentsInChildren<Renderer>();

                    foreach (var rend in renderers)
                    {
                        // ReflectionOnly renderers are remembered so UseThisPerspective and
                        // DisablePerspective can switch them. For peers without control they move
                        // to the Player layer at once.
                        if (rend.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly"))
                        {
                            controllerReflectionOnly.Add(rend);

                            if (!entity.hasControl)
                            {
                                rend.gameObject.layer = LayerMask.NameToLayer("Player");
                            }
                        }
                    }

                    var knifePrefab = _api.swarmManager.monsterKnife;

                    if (knifePrefab != null)
                    {
                        Transform handTransform = defaultDupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.RightHand);
                        GameObject knifeInstance = Instantiate(knifePrefab, handTransform.position, handTransform.rotation);

                        knifeInstanceTransform = knifeInstance.transform;

                        // The knife is parented to the right hand, so it follows the hand and is
                        // destroyed with the model.
                        knifeInstanceTransform.SetParent(handTransform);

                        // Keeps the prefab's local rotation but a tenth of its local offset.
                        knifeInstanceTransform.transform.localPosition = knifePrefab.transform.localPosition / 10f;
                        knifeInstanceTransform.transform.localRotation = knifePrefab.transform.localRotation;

                        if (_api.gameManager.IsSinglePlayer)
                        {
                            // Hidden in single-player until EnableKnife turns it on.
                            knifeInstanceTransform.gameObject.SetActive(false);
                        }
                    }

                    // apply skin
                    if (token.skinID >= 0 && token.skinID < playerUnit.outfits.Count)
                    {
                        state.skinID = token.skinID;

                        var skinData = playerUnit.outfits[token.skinID].outfit;

                        if (skinData.Length > 0)
                        {
                            defaultDupper.UseDefaultTexture(skinData[0]);
                        }
                    }
                }
                else
                {
                    // Only logs; party info and the camera are still set up below.
                    Debug.LogError("Missing character model for: " + playerUnit.name);
                }

                // manny
                if (entity.isOwner && token.characterID == 13)
                {
                    state.characterID = token.replacementCharID;
                    state.isManni = true;
                }

                // party member info
                if (token.playerInfoKey != null)
                {
                    // ulong.Parse throws if the key is not a number.
                    var partyMemberInfo = _api.multiplayer.GetPartyMemberInfo(ulong.Parse(token.playerInfoKey));

                    if (partyMemberInfo != null && entity.isAttached)
                    {
                        if (token.characterID == 13)
                        {
                            partyMemberInfo.characterID = token.replacementCharID;
                            partyMemberInfo.isManni = true;
                        }
                        else
                        {
                            // For non-owners this is the replicated state value, not the token.
                            partyMemberInfo.characterID = state.characterID;
                            partyMemberInfo.isManni = false;
                        }

                        partyMemberInfo.costumeID = token.skinID;
                        partyMemberInfo.isLocal = entity.hasControl;
                    }
                }
            }

            if (mainCam == null)
            {
                // Searches inactive children too. The initial target rotation is then taken from
                // the camera.
                mainCam = transform.parent.GetComponentInChildren<Camera>(true);
            }

            m_CameraTargetRot = mainCam.transform.localRotation;
        }

        public void CleanUp()
        {
            // Destroys the spawned models; the knife goes with the default model because it is
            // parented to its hand.
            if (defaultDupper != null)
            {
                Destroy(defaultDupper.gameObject);
            }

            if (disguiseDupper != null)
            {
                Destroy(disguiseDupper.gameObject);
            }
        }

        public override void ControlGained()
        {
            // The previous local camera is turned off before this one is registered as the local
            // player camera.
            if (_api.localPlayer.playerCam)
            {
                _api.localPlayer.playerCam.gameObject.SetActive(false);
            }

            _api.localPlayer.playerCam = mainCam;

            // Before the level starts, the camera stays inactive.
            if (_api.levelStarted)
            {
                mainCam.gameObject.SetActive(true);
            }

            UseThisPerspective();
        }

        public override void ControlLost()
        {
            DisablePerspective();
        }

        void FixedUpdate()
        {
            // The duplicates are moved to this transform and given the current look point in every
            // physics step.
            if (defaultDupper != null)
            {
                defaultDupper.SetHeadLook(curLookTarget);

                defaultDupper.transform.position = transform.position;
                defaultDupper.transform.rotation = transform.rotation;
            }

            if (disguiseDupper != null)
            {
                disguiseDupper.SetHeadLook(curLookTarget);

                disguiseDupper.transform.position = transform.position;
                disguiseDupper.transform.rotation = transform.rotation;
            }
        }

        void OnAnimatorIK(int layerIndex)
        {
            // Without a camera there is no ray start or aim target.
            if (mainCam == null)
            {
                return;
            }

            var camPos = mainCam.transform.position;

            // Default look distance when the ray hits nothing.
            var raycastMax = 120f;
            // Rays start 1.5 units below the controller height; in AwakeID 1 or 2 they start at
            // the camera instead.
            var raycastStart = transform.position + Vector3.up * (_cc.height - 1.5f);

            if (_animator.GetInteger("AwakeID") == 1 || _animator.GetInteger("AwakeID") == 2)
            {
                raycastStart = camPos;
            }

            // Direction is body rotation, then head or look-back rotation, then the hit modifier.
            var rayDir = transform.rotation * headRotation * headStruckModifier * Vector3.forward;


            // perform raycast
            if (Physics.Raycast(raycastStart, rayDir, out RaycastHit hit, 200f, mouseLookLayers))
            {
                // The ray reaches 200 units, but a miss leaves the distance at 120.
                raycastMax = hit.distance;
            }

            // if moving
            if (Mathf.Abs(_animator.GetFloat("speedH")) > 0.5f || Mathf.Abs(_animator.GetFloat("speedV")) > 0.5f || raycastMax < 10f || state.isKilling && !isKiller)
            {
                raycastMax = 200f;
            }

            // calculate final position
            var finalTargetLook = raycastStart + (rayDir * raycastMax);

            // In the first second as a victim, the look point is the killer's head bone.
            if (state.isKilling && !isKiller && killTarget != null && BoltNetwork.ServerTime - killStartTime < 1)
            {
                finalTargetLook = killTarget.GetBoneTransform(HumanBodyBones.Head).position;
            }

            else if (isForcedHeadLook)
            {
                // Forced look aims from the camera toward the target, then projects that
                // direction, with the hit modifier, from the ray start.
                var direction = lookTargetTransform.position - camPos;
                var forwardHeadLook = Quaternion.LookRotation(direction, Vector3.up) * headStruckModifier;

                finalTargetLook = forwardHeadLook * Vector3.forward * raycastMax + raycastStart;
            }

            // Smoothing rate depends on the mode: 2 per second in awake or victim states, 3 for
            // forced look, otherwise headLerpSpeed. When the MouseSmoothing pref is 0, which is
            // also GetInt's result for a missing key, the point snaps with no smoothing.
            if(_animator.GetInteger("AwakeID") == 1 || _animator.GetInteger("AwakeID") == 2 || ((state.isKilling && !isKiller) && killTarget != null))
            {
                curLookTarget = Vector3.Lerp(curLookTarget, finalTargetLook, 2f * Time.deltaTime);
            }
            // lerp to head rotation
            else if (isForcedHeadLook)
            {
                curLookTarget = Vector3.Lerp(curLookTarget, finalTargetLook, 3 * Time.deltaTime);
            }

            else
            {
                if (PlayerPrefs.GetInt("MouseSmoothing") == 0)
                {
                    curLookTarget = finalTargetLook;
                }
                else
                {
                    curLookTarget = Vector3.Lerp(curLookTarget, finalTargetLook, headLerpSpeed * Time.deltaTime);
                }
            }

            // Full overall weight, with body 0.2, head 0.65 and eyes 1.
            _animator.SetLookAtWeight(1, 0.2f, 0.65f, 1f);
            _animator.SetLookAtPosition(curLookTarget);

            // After 1.5 seconds as a victim the camera slerps toward the head bone's local
            // rotation. The rate grows from 1 to 100 over 5 seconds: at 4 seconds (4-1.5)/5 = 0.5
            // gives 50.5, so about 0.84 per frame at 60 fps.
            if (state.isKilling && !isKiller && killTarget != null && BoltNetwork.ServerTime - killStartTime > 1.5f)
            {
                var timeAfterCamSnap = (BoltNetwork.ServerTime - killStartTime - 1.5f) / 5f;
                var killVictimMisdirectAmt = Mathf.Clamp01(Mathf.Lerp(0f, 1f, timeAfterCamSnap));

                var lerpT = Mathf.Clamp01(Time.deltaTime * Mathf.Lerp(1, 100, killVictimMisdirectAmt));
                var newRot = Quaternion.Slerp(mainCam.transform.localRotation, _camBone.transform.localRotation, lerpT);

                mainCam.transform.localRotation = newRot;
            }

            else
            {
                // Otherwise the camera aims at the smoothed look point.
                mainCam.transform.LookAt(curLookTarget);
            }

            // look at point
            if (defaultDupper != null)
            {
                defaultDupper.SetHeadLook(curLookTarget);
            }

            if (disguiseDupper != null)
            {
                disguiseDupper.SetHeadLook(curLookTarget);
            }
        }       

        /// <summary>
        /// Switches to the controlling player's view: remembered renderers go back to
        /// ReflectionOnly and the duplicates keep animating even when culled. Disguise renderers
        /// are not in the list.
        /// </summary>
        public void UseThisPerspective()
        {
            foreach (var rend in controllerReflectionOnly)
            {
                rend.gameObject.layer = LayerMask.NameToLayer("ReflectionOnly");
            }

            if (defaultDupper)
            {
                defaultDupper.dupplicatedAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }

            if (disguiseDupper)
            {
                disguiseDupper.dupplicatedAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }

        /// <summary>
        /// Reverses UseThisPerspective: renderers go to the Player layer and culled duplicate
        /// animators stop updating transforms.
        /// </summary>
        public void DisablePerspective()
        {
            foreach (var rend in controllerReflectionOnly)
            {
                rend.gameObject.layer = LayerMask.NameToLayer("Player");
            }

            if (defaultDupper)
            {
                defaultDupper.dupplicatedAnimator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            }

            if (disguiseDupper)
            {
                disguiseDupper.dupplicatedAnimator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            }
        }

        public void HideMesh()
        {
            // Only the default model fades, and only while active, so a disguise is unaffected.
            if (defaultDupper != null && defaultDupper.gameObject.activeSelf)
            {
                defaultDupper.Hide(0.75f);
            }
        }

        public void ShowMesh()
        {
            if (defaultDupper != null && defaultDupper.gameObject.activeSelf)
            {
                defaultDupper.Show(0.75f);
            }
        }

        public void DoAbilityAnimation(int id)
        {
            // Triggers both this animator and the default duplicate with the same ID.
            _animator.SetInteger("AbilityAnimID", id);
            _animator.SetTrigger("DoAbility");

            if (defaultDupper != null)
            {
                defaultDupper.Trigger("DoAbility", id, null);
            }
        }

        public void DoForceLook(Transform lookTarget)
        {
            // Passing null ends the forced look.
            lookTargetTransform = lookTarget;
        }

        public void DoKillerAnimation(Animator killTarget)
        {
            // Starts the kill clock read by Update and OnAnimatorIK; as killer, the victim-only
            // branches stay off.
            killStartTime = BoltNetwork.ServerTime;
            isKiller = true;
            this.killTarget = killTarget;

            _animator.SetInteger("DeathAnimID", 0);
            _animator.SetTrigger("DeathAnimation");

            if (defaultDupper != null)
            {
                defaultDupper.Trigger("DeathAnimation", 0, killTarget);
            }

            // spawn blood
            StartCoroutine(DelayedKillerAction());
        }

        IEnumerator DelayedKillerAction()
        {
            // Blood appears at the knife half a second later; this needs the knife instance from
            // Attached.
            yield return new WaitForSeconds(0.5f);

            var bloodPos = knifeInstanceTransform.position;
            var bloodRot = knifeInstanceTransform.rotation;

            _api.swarmManager.ExecuteKnifeBlood(bloodPos, bloodRot);
        }

        public void DoVictimAnimation(Animator killTarget)
        {
            // Starts the kill clock with isKiller false, which enables the victim camera and look
            // branches.
            killStartTime = BoltNetwork.ServerTime;
            isKiller = false;
            this.killTarget = killTarget;

            if (killTarget == null)
            {
                StartCoroutine(DelayedVictimAnimation(null));
            }
            else
            {
                StartCoroutine(DelayedVictimAnimation(killTarget));
            }
        }

        IEnumerator DelayedVictimAnimation(Animator killTarget)
        {
            // With a killer, the death animation waits 0.85 seconds and then depends on the
            // killer's direction: more than 90 degrees from forward (behind) plays ID 1, otherwise
            // ID 2. Without one, ID 3 plays at once.
            if (killTarget != null)
            {
                yield return new WaitForSeconds(0.85f);

                var usDirection = killTarget.transform == null ? transform.forward : killTarget.transform.position - transform.position;
                var usAngle = Vector3.Angle(usDirection, transform.forward);

                if (usAngle > 90f)
                {
                    _animator.SetInteger("DeathAnimID", 1);
                    _animator.SetTrigger("DeathAnimation");

                    if (defaultDupper != null)
                    {
                        defaultDupper.Trigger("DeathAnimation", 1, null);
                    }
                }
                else
                {
                    _animator.SetInteger("DeathAnimID", 2);
                    _animator.SetTrigger("DeathAnimation");

                    if (defaultDupper != null)
                    {
                        defaultDupper.Trigger("DeathAnimation", 2, null);
                    }
                }
            }
            else
            {
                _animator.SetInteger("DeathAnimID", 3);
                _animator.SetTrigger("DeathAnimation");

                if (defaultDupper != null)
                {
                    defaultDupper.Trigger("DeathAnimation", 3, null);
                }
            }
        }

        public void SetAsMonster()
        {
            // The camera may not be found yet if this runs before Attached.
            if (mainCam == null)
            {
                mainCam = transform.parent.GetComponentInChildren<Camera>(true);
            }

            if (mainCam != null)
            {
                // The MonsterCamEffect child is turned on for the monster view; SetAsPlayer turns
                // it off. Both clear killTarget.
                var monsterCamEffectNObj = mainCam.transform.Find("MonsterCamEffect");

                if (monsterCamEffectNObj != null)
                {
                    monsterCamEffectNObj.gameObject.SetActive(true);
                }
            }
            killTarget = null;
        }

        public void SetAsPlayer()
        {
            if (mainCam == null)
            {
                mainCam = transform.parent.GetComponentInChildren<Camera>(true);
            }

            if (mainCam != null)
            {
                var monsterCamEffectNObj = mainCam.transform.Find("MonsterCamEffect");

                if (monsterCamEffectNObj != null)
                {
                    monsterCamEffectNObj.gameObject.SetActive(false);
                }
            }
            killTarget = null;
        }

        public void EnableKnife()
        {
            // Shows the knife and plays ability animation 101.
            knifeInstanceTransform.gameObject.SetActive(true);
            DoAbilityAnimation(101);
        }

        public void DisableKnife()
        {
            knifeInstanceTransform.gameObject.SetActive(false);
        }

        public void SetupDisguise(bool isMannequin = false)
        {
            // The default model is hidden, not destroyed, so RemoveDisguise can restore it.
            if (defaultDupper != null)
            {
                defaultDupper.gameObject.SetActive(false);
            }

            var properDisguiseIdx = state.disguiseID;
            // A disguise ID of -1 falls back to character 0.
            if (properDisguiseIdx == -1)
            {
                properDisguiseIdx = 0;
            }

            PlayableCharacter playerUnit = _api.upgradeData.playableCharacters[properDisguiseIdx];

            // Single-player and mannequin disguises use the mannequin monster prefab instead of a
            // character model.
            var characterModel = _api.gameManager.IsSinglePlayer || isMannequin ? _api.swarmManager.GetMonsterPrefab(MonsterScareType.Mannequin) : playerUnit.modelPrefab;

            if (characterModel != null)
            {
                GameObject damagableModelInstance = Instantiate(characterModel, transform.parent.position, transform.parent.rotation);

                disguiseDupper = damagableModelInstance.GetComponent<DuplicateAnimatorState>();

                // Prefabs without the component get one added, then are driven by this animator's
                // controller.
                if (disguiseDupper == null)
                {
                    disguiseDupper = damagableModelInstance.AddComponent<DuplicateAnimatorState>();
                }

                disguiseDupper.dupplicatedAnimator.runtimeAnimatorController = _animator.runtimeAnimatorController;
                disguiseDupper.targetAnimator = _animator;

                // The camera follows the disguise head until RemoveDisguise.
                _camBone = disguiseDupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.Head);

                // For peers without control, ReflectionOnly renderers move to Player; they are not
                // added to controllerReflectionOnly.
                if (!entity.hasControl)
                {
                    var renderers = disguiseDupper.GetComponentsInChildren<Renderer>();

                    foreach (var rend in renderers)
                    {
                        if (rend.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly"))
                        {
                            rend.gameObject.layer = LayerMask.NameToLayer("Player");
                        }
                    }
                }
            }
        }

        public void RemoveDisguise()
        {
            if (defaultDupper != null)
            {
                defaultDupper.gameObject.SetActive(true);
                // Takes the head from the Animator on the default model's object and restores the
                // model.
                _camBone = defaultDupper.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
            }

            if (disguiseDupper != null)
            {
                Destroy(disguiseDupper.gameObject);
            }
        }

        public void ApplyStruckHeadModifier(Vector3 hitDirection)
        {
            // A new hit stops any running hit animation before starting again.
            if (hitIenu != null)
            {
                StopCoroutine(hitIenu);
            }

            hitIenu = _ApplyHeadModifier(hitDirection);

            StartCoroutine(hitIenu);
        }

        public void ApplyFlash()
        {
            // The flash is applied to whichever models exist.
            if(defaultDupper)
            {
                defaultDupper.ApplyFlash();
            }

            if(disguiseDupper)
            {
                disguiseDupper.ApplyFlash();
            }
        }

        IEnumerator _ApplyHeadModifier(Vector3 hitDirection)
        {
            // The scaled direction is used as Euler degrees, e.g. (1, 0, 0) becomes a 15-degree
            // pitch, then slerps to identity over 0.25 seconds, so it is about 7.5 degrees
            // halfway.
            hitDirection *= 15f;

            var startingModifier = Quaternion.Euler(hitDirection.x, hitDirection.y, 0);

            headStruckModifier = startingModifier;
            var animDuration = 0.25f;
            var startTime = Time.time;

            while (Time.time - startTime < animDuration)
            {
                var progress = (Time.time - startTime) / animDuration;

                headStruckModifier = Quaternion.Slerp(startingModifier, Quaternion.identity, progress);

                yield return new WaitForEndOfFrame();
            }

            // Ends exactly at identity, whatever the last frame's progress.
            headStruckModifier = Quaternion.identity;

            hitIenu = null;
        }

        /// <summary>
        /// Handle to the running hit coroutine so the next hit can stop it.
        /// </summary>
        IEnumerator hitIenu = null;
    }
}

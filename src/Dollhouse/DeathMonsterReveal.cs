/*
 * Stages the death sequence shown when the player is killed: the player's camera is handed to the
 * victim's head bone while, in the monster case, a scaled copy of the killer monster mirrors
 * killerAnimator. Each KillPlayer overload runs as a coroutine that eases the camera onto that
 * head and then starts TrackCamera, which pins the camera to the head for animateDeathTime
 * seconds. The monster overload stores the copy's mirror component in dupper, which TrackCamera
 * and TriggerKillerAnimations read and Clear destroys. It also adds the kill sound, the lens
 * damage and a taunt at fixed delays.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using Dollhouse.PlayerController;
using Dollhouse.AI;

namespace Dollhouse
{
    public class DeathMonsterReveal : MonoBehaviour
    {
        [SerializeField] private KillableCharType killerType;

        [SerializeField] private GameObject cameraPrefab;
        /// <summary>
        /// The mirror copy is spawned at this animator's pose and is told to follow it, and Clear
        /// hides its GameObject.
        /// </summary>
        [SerializeField] private Animator killerAnimator;
        /// <summary>
        /// Supplies the head bone the camera is eased onto and then locked to, and receives the
        /// Kill flag that starts the victim's death; Clear hides its GameObject.
        /// </summary>
        [SerializeField] private Animator victimAnimator;

        /// <summary>
        /// One source plays every death sound, and PlayDeathSFX swaps its clip before playing, so a
        /// new death sound restarts the source.
        /// </summary>
        [SerializeField] private AudioSource killSource;
        [SerializeField] private AudioClip trapDeathSfx;
        [SerializeField] private AudioClip fireDeathSfx;
        [SerializeField] private AudioClip monsterDeathSfx;
        [SerializeField] private AudioClip mannequinDeathSfx;

        [SerializeField, Range(1f, 4f)] private float turnHeadSpeed = 2f;
        /// <summary>
        /// Seconds between the death sound starting and the victim's Kill flag and lens damage in
        /// the monster overload.
        /// </summary>
        [SerializeField, Range(0f, 4f)] private float knifeHitTime = 2f;
        /// <summary>
        /// Seconds for which TrackCamera keeps the camera locked to the victim's head.
        /// </summary>
        [SerializeField, Range(3f, 6f)] private float animateDeathTime = 4f;
        /// <summary>
        /// Shown by EnableBodyOutline; the attribute lets Unity load values still saved under the
        /// name given in it.
        /// </summary>
        [SerializeField, FormerlySerializedAs("femaleDeathOutline")] private Transform deathOutline;

        private DollhouseAPI _api;

        /// <summary>
        /// Only the monster overload of KillPlayer assigns this, and nothing resets it, so
        /// TrackCamera started by the other overload still aims any earlier mirror that Clear has
        /// not destroyed.
        /// </summary>
        private DuplicateAnimatorState dupper;

        private RestorePointRecoveryController _recovery;
        public RestorePointRecoveryController recovery => _recovery;

        private void Awake()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            // The true argument includes inactive children, so the controller is found even while
            // its object is disabled.
            _recovery = GetComponentInChildren<RestorePointRecoveryController>(true);
        }

        public void EnableBodyOutline()
        {
            if (deathOutline)
            {
                deathOutline.gameObject.SetActive(true);
            }
        }

        public void Clear()
        {
            // Unity's object test also treats a destroyed mirror as false, so a second Clear skips
            // the Destroy; destroying the GameObject removes the whole spawned copy.
            if (dupper)
            {
                Destroy(dupper.gameObject);
            }

            // Both rigs are hidden, but the 1.2 scale that the monster overload gives
            // killerAnimator is left in place.
            killerAnimator.gameObject.SetActive(false);
            victimAnimator.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reveal without a monster: it disables the player's PlayerIK, sets the victim's Kill flag
        /// at once, eases the camera onto the victim's head over 0.25 s and then hands over to
        /// TrackCamera.
        /// </summary>
        public IEnumerator KillPlayer(PlayerController.PlayerController player)
        {
            Camera targetCam = player.mainCamera;
            PlayerIK ik = player.GetComponentInChildren<PlayerIK>();
            // Requires a PlayerIK under the player; the result is used without a check.
            ik.enabled = false;

            Transform headBoneTransform = victimAnimator.GetBoneTransform(HumanBodyBones.Head);

            victimAnimator.SetBool("Kill", true);

            float camLerpTime = 0.25f;
            float startTime = Time.time;
            while (Time.time - startTime < camLerpTime)
            {
                // Example: 0.125 s in, the raw fraction is 0.5, and Mathfx.Sinerp turns it into
                // this frame's blend weight.
                float progress = Mathfx.Sinerp(0f, 1f, (Time.time - startTime) / camLerpTime);
                // Slerp runs from the camera's own current pose toward the head bone, and that
                // pose changes every frame, so with progress going from 0 to 1 the camera eases
                // from where it is onto the head.
                targetCam.transform.rotation = Quaternion.Slerp(targetCam.transform.rotation, headBoneTransform.rotation, progress);
                // Vector3.Slerp treats both positions as vectors from the world origin, blending
                // their direction and length rather than moving along a straight line.
                targetCam.transform.position = Vector3.Slerp(targetCam.transform.position, headBoneTransform.position, progress);

                yield return new WaitForEndOfFrame();
            }

            // The loop stops once 0.25 s have passed, possibly short of progress 1, and
            // TrackCamera then sets the camera exactly onto the head each frame; this coroutine
            // ends while TrackCamera keeps running on this component.
            StartCoroutine(TrackCamera(targetCam));
        }

        /// <summary>
        /// Monster reveal: it spawns a mirror of the killer, eases the camera to the victim's head
        /// while the killer's death animation starts, then plays the kill sound and, knifeHitTime
        /// seconds later, the victim's death and lens damage, with a taunt 3 s after that unless
        /// the killer is a Mannequin.
        /// </summary>
        public IEnumerator KillPlayer(PlayerController.PlayerController player, MonsterScareType killerType)
        {
            Camera targetCam = player.mainCamera;
            PlayerIK ik = player.GetComponentInChildren<PlayerIK>();
            ik.enabled = false;

            // Prefab and skin texture are both looked up by the same scare type.
            GameObject prefab = _api.swarmManager.GetMonsterPrefab(killerType);
            Texture2D targetTexture = _api.swarmManager.GetMonsterTexture(killerType);
            if (prefab == null)
            {
                Debug.LogWarning("Missing monster mirror prefab for :" + killerType);
            }
            // The copy starts at the killer animator's position and rotation; SetParent keeps that
            // world pose while making it a child of this object.
            GameObject mirror = Instantiate(prefab, killerAnimator.transform.position, killerAnimator.transform.transform.rotation);
            mirror.transform.SetParent(transform);
            mirror.transform.localScale = Vector3.one * 1.2f;
            killerAnimator.transform.localScale = Vector3.one * 1.2f; // Apparently some children of the monster animator prefabs don't track their scale properly

            // Temporary model mirroring
            dupper = mirror.GetComponent<DuplicateAnimatorState>();
            if (dupper == null)
            {
                dupper = mirror.AddComponent<DuplicateAnimatorState>();
                // A freshly added mirror component gets one frame before its dupplicatedAnimator
                // is used; a prefab that already has one skips this wait.
                yield return new WaitForEndOfFrame();
            }
            // The copy receives the killer's controller and targets killerAnimator, and one more
            // frame passes before Show.
            dupper.dupplicatedAnimator.runtimeAnimatorController = killerAnimator.runtimeAnimatorController;
            dupper.targetAnimator = killerAnimator;
            yield return new WaitForEndOfFrame();

            // Set monsters to the proper layers to cast shadows
            dupper.Show(0.15f);
            // GetComponentsInChildren without includeInactive skips inactive children, so only
            // active colliders and renderers are re-layered; an object with both a collider and a
            // renderer is moved by the first loop and matches neither test in the second.
            Collider[] childObjects = dupper.GetComponentsInChildren<Collider>();
            foreach (Collider child in childObjects)
            {
                // For the thermal props
                if (child.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    child.gameObject.layer = LayerMask.NameToLayer("Monster");
                }
            }
            Renderer[] childRenderers = dupper.GetComponentsInChildren<Renderer>();
            foreach (Renderer child in childRenderers)
            {
                // For monster to cast shadow, but not be rendered by player's camera
                if (child.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly"))
                {
                    child.gameObject.layer = LayerMask.NameToLayer("Monster");
                }
                // For casting shadows + hiding reflection probe issues
                else if (child.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    child.gameObject.layer = LayerMask.NameToLayer("Monster");
                }
            }

            // Variant skin for the monster texture, if needed
            dupper.UseMonsterTexture(targetTexture);

            // Attach knife models to the hands
            GameObject knifePrefab = (_api.swarmManager.monsterKnife);
            // The knife is skipped for Mannequin killers or when no knife prefab is set.
            if (knifePrefab != null && killerType != MonsterScareType.Mannequin)
            {
                Transform knifeAttachPoint = dupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.RightHand);
                GameObject knife = Instantiate(knifePrefab, knifeAttachPoint.position, knifeAttachPoint.rotation);
                Transform knifeTransform = knife.transform;
                // The knife is spawned at the mirror's right-hand pose, parented, then given its
                // local pose: a prefab local position of (0.5, 0, 0) becomes (0.05, 0, 0) in hand
                // space, and the rotation is copied unchanged.
                knifeTransform.SetParent(knifeAttachPoint);
                knifeTransform.transform.localPosition = knifePrefab.transform.localPosition / 10f;
                knifeTransform.transform.localRotation = knifePrefab.transform.localRotation;
            }

            // Lerp camera towards the killerAnimator
            Transform headBoneTransform = victimAnimator.GetBoneTransform(HumanBodyBones.Head);
            float camLerpStartTime = Time.time;
            float camLerpTime = 0.6f;
            // The head pose is read once, so the lerp ends at the head as it was when the
            // lerp began.
            Vector3 startPos = headBoneTransform.position;
            Quaternion startRot = headBoneTransform.rotation;

            bool triggeredAnimations = false;
            // With 0.6 s and 60 frames per second, the loop runs about 36 frames.
            while (Time.time - camLerpStartTime < camLerpTime)
            {
                float progress = Mathfx.Sinerp(0f, 1f, (Time.time - camLerpStartTime) / camLerpTime);
                // As in the other overload, the start point is the camera's own pose, which moves
                // every frame.
                targetCam.transform.rotation = Quaternion.Slerp(targetCam.transform.rotation, startRot, progress);
                targetCam.transform.position = Vector3.Slerp(targetCam.transform.position, startPos, progress);

                // Fires once, on the first frame past 30% of the lerp, which is 0.18 s in; the
                // flag stops later frames from retriggering.
                if (!triggeredAnimations && ((Time.time - camLerpStartTime) / camLerpTime) > 0.3f)
                {
                    TriggerKillerAnimations(killerType);
                    triggeredAnimations = true;
                }

                // The mirror's head is aimed at the moving camera on every frame of the lerp.
                dupper.SetHeadLook(targetCam.transform.position);

                yield return new WaitForEndOfFrame();
            }

            StartCoroutine(TrackCamera(targetCam));

            // Mannequin killers get the mannequin sound and every other scare type gets the
            // monster sound.
            PlayDeathSFX(killerType == MonsterScareType.Mannequin ? DeathType.Mannequin : DeathType.Monster);

            yield return new WaitForSeconds(knifeHitTime);
            // With the defaults, the victim's death starts 2 s after the sound, while TrackCamera
            // still has about 2 of its 4 s left to hold the camera on the head.
            victimAnimator.SetBool("Kill", true);
            _api.swarmManager.lensDamage.SetShatterEffect(1f);
            _api.swarmManager.lensDamage.Shock();
            _api.swarmManager.LensDamageStart(false);

            yield return new WaitForSeconds(3.0f);

            // The taunt comes 3 s after the hit and is skipped for Mannequin killers.
            if (killerType != MonsterScareType.Mannequin)
                _api.swarmManager.PlayRandomTaunt(_api.swarmManager.focus, MonsterTauntType.AttackedPlayer);
        }

        /// <summary>
        /// Each frame for animateDeathTime seconds it copies the victim's head position and
        /// rotation onto the camera, so the view follows the death animation.
        /// </summary>
        private IEnumerator TrackCamera(Camera targetCam)
        {
            Transform headBoneTransform = victimAnimator.GetBoneTransform(HumanBodyBones.Head);
            float startTime = Time.time;

            while ((Time.time - startTime) < animateDeathTime)
            {
                // Update duplicated animator's camera looking position
                if (dupper)
                    dupper.SetHeadLook(targetCam.transform.position);

                // Match camera to actual head of the death monster that's killed the player
                targetCam.transform.position = headBoneTransform.position;
                targetCam.transform.rotation = headBoneTransform.rotation;
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Without a killSource it does nothing; otherwise it plays the clip chosen for deathType
        /// once.
        /// </summary>
        public void PlayDeathSFX(DeathType deathType = DeathType.Monster)
        {
            if (killSource)
            {
                // A DeathType outside these four cases leaves the last assigned clip in place.
                switch (deathType)
                {
                    case DeathType.Monster:
                        killSource.clip = monsterDeathSfx;
                        break;
                    case DeathType.Mannequin:
                        killSource.clip = mannequinDeathSfx;
                        break;
                    case DeathType.Fire:
                        killSource.clip = fireDeathSfx;
                        break;
                    case DeathType.Explosion:
                        killSource.clip = trapDeathSfx;
                        break;
                }

                // An unset clip field for the chosen type ends here without playing.
                if (!killSource.clip)
                {
                    return;
                }

                killSource.loop = false;
                killSource.Play();
            }
        }


        private void TriggerKillerAnimations(MonsterScareType killerType)
        {
            // Killer types other than Mannequin, Prison and FinalBoss use ID 0.
            int DeathID = 0;
            if (killerType == MonsterScareType.Mannequin)
            {
                // The int overload of Random.Range excludes its maximum, so this picks 11, 12 or
                // 13.
                DeathID = Random.Range(11, 14);
            }
            else if (killerType == MonsterScareType.Prison)
            {
                DeathID = 1;
            }
            else if (killerType == MonsterScareType.FinalBoss)
            {
                DeathID = 1;
            }


            killerAnimator.SetTrigger("DeathAnimation");
            killerAnimator.SetInteger("DeathAnimID", DeathID);
            // The same trigger and ID go to the mirror, so this needs dupper set, which only the
            // monster overload does before calling here.
            dupper.Trigger("DeathAnimation", DeathID);
        }
    }
}

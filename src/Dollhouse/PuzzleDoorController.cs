/*
 * Puzzle door display made of a counter text, an optional treasure counter, pass and fail signs,
 * and one mesh that slides from its rest pose onto a target transform. Awake picks the reel mesh
 * when processing stations are on, otherwise the rec mesh, but only if the target exists, and
 * stores that mesh's rest pose. RecAnimation plays the unlock tween, then CompleteAnimation snaps
 * the mesh onto the target and sets the counter to "0". UpdateRequirement either sets the counter
 * directly or replays the tween, then shows particles, writes the number and hides the mesh back
 * at rest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Dollhouse {
    public class PuzzleDoorController : MonoBehaviour {

        DollhouseAPI _api;

        [SerializeField]
        private TextMeshPro textTarget;
        [SerializeField]
        private Transform RecMeshTransform;
        [SerializeField]
        private Transform ReelMeshTransform;
        [SerializeField]
        private Transform RecTargetTransform;
        [SerializeField]
        private AudioSource source;

        [SerializeField]
        private TextMeshPro treasureRoomText;

        [SerializeField]
        private GameObject passTexture;
        [SerializeField]
        private GameObject failTexture;

        /// <summary>
        /// Stays null when the chosen mesh or the target is missing, and every animation step then
        /// checks it and skips.
        /// </summary>
        private Transform animatedTransform;
        private Vector3 originalPosition;
        private Quaternion originalRotation;

        private void Awake() {
            _api = Singleton<DollhouseAPI>.Instance;

            if (_api.features.useProcessingStations) {
                if (ReelMeshTransform && RecTargetTransform) {
                    animatedTransform = ReelMeshTransform;
                }
            } else {
                if (RecMeshTransform && RecTargetTransform) {
                    animatedTransform = RecMeshTransform;
                }
            }

            if (animatedTransform) {
                originalPosition = animatedTransform.position;
                originalRotation = animatedTransform.rotation;
            }
        }

        public IEnumerator RecAnimation() {
            yield return new WaitForEndOfFrame();

            if (animatedTransform) {
                animatedTransform.gameObject.SetActive(true);
            }
            if (source && _api.mapgen.themeResources.puzzleDoorUnlockClip) {
                source.PlayOneShot(_api.mapgen.themeResources.puzzleDoorUnlockClip);
            }
            if (animatedTransform) {
                // iTween takes the Transform as the destination. The tweens last 1 s, and the 1.1
                // s wait below lets them finish before CompleteAnimation snaps the pose.
                iTween.MoveTo(animatedTransform.gameObject, iTween.Hash("position", RecTargetTransform, "time", 1f, "easetype", iTween.EaseType.easeInOutCubic));
                iTween.RotateTo(animatedTransform.gameObject, iTween.Hash("rotation", RecTargetTransform, "time", 1f, "easetype", iTween.EaseType.easeInOutCubic));
            }

            HideAllTexture();

            yield return new WaitForSeconds(1.1f);
            CompleteAnimation();
        }

        public void CompleteAnimation() {
            // Repeats Awake's mesh choice, so the pose snap works even when animatedTransform is
            // null.
            _api = Singleton<DollhouseAPI>.Instance;

            if (_api.features.useProcessingStations) {
                if (ReelMeshTransform && RecTargetTransform) {
                    ReelMeshTransform.gameObject.SetActive(true);
                    ReelMeshTransform.position = RecTargetTransform.position;
                    ReelMeshTransform.rotation = RecTargetTransform.rotation;
                }
            } else {
                if (RecMeshTransform && RecTargetTransform) {
                    RecMeshTransform.gameObject.SetActive(true);
                    RecMeshTransform.position = RecTargetTransform.position;
                    RecMeshTransform.rotation = RecTargetTransform.rotation;
                }
            }

            // The counter reads zero once the door has unlocked.
            textTarget.text = "0";
        }

        public void UpdateRequirement(int requiredCount, bool performAnimation = false) {
            if (performAnimation) {
                StartCoroutine(UpdateRequirementAnimations(requiredCount));
            } else {
                textTarget.text = requiredCount.ToString();
            }
        }

        [SerializeField]
        private ParticleSystem updateParticles;

        private IEnumerator UpdateRequirementAnimations(int requiredCount) {
            yield return new WaitForEndOfFrame();

            if (!animatedTransform) {
                textTarget.text = requiredCount.ToString();
                yield break;
            }

            // Each run starts from the stored rest pose, so repeated calls replay the same motion.
            animatedTransform.position = originalPosition;
            animatedTransform.rotation = originalRotation;
            animatedTransform.gameObject.SetActive(true);

            // The particles are switched off first, so the later SetActive(true) is a fresh
            // activation.
            updateParticles.gameObject.SetActive(false);
            if (source) {
                List<AudioClip> unlockClips = _api.mapgen.themeResources.puzzleDoorClips.unlock;
                // Only the first unlock clip is used; an empty list plays nothing.
                if (unlockClips.Count > 0) {
                    source.PlayOneShot(unlockClips[0]);
                }
            }

            // Any tween still running from an earlier call is stopped so the new tweens do not
            // overlap it.
            iTween.Stop(animatedTransform.gameObject);

            iTween.MoveTo(animatedTransform.gameObject, iTween.Hash("position", RecTargetTransform, "time", 1f, "easetype", iTween.EaseType.easeInOutCubic));
            iTween.RotateTo(animatedTransform.gameObject, iTween.Hash("rotation", RecTargetTransform, "time", 1f, "easetype", iTween.EaseType.easeInOutCubic));

            yield return new WaitForSeconds(1.1f);

            updateParticles.gameObject.SetActive(true);
            textTarget.text = requiredCount.ToString();

            // Once the number is written, the mesh is hidden and put back at rest, ready for the
            // next update.
            animatedTransform.gameObject.SetActive(false);
            animatedTransform.position = originalPosition;
            animatedTransform.rotation = originalRotation;

            // Particles stay visible for 4 s before being hidden.
            yield return new WaitForSeconds(4f);
            updateParticles.gameObject.SetActive(false);
        }

        public void UpdateTreasureCounter(string newNumber) {
            if (treasureRoomText != null) {
                treasureRoomText.text = newNumber;
            }
        }

        public void ShowPassTexture() {
            if (passTexture != null) {
                passTexture.SetActive(true);
            }
        }

        public void ShowFailTexture() {
            if (failTexture != null) {
                failTexture.SetActive(true);
            }
        }

        /// <summary>
        /// RecAnimation calls this so neither sign shows during the unlock.
        /// </summary>
        public void HideAllTexture() {
            if (passTexture != null) {
                passTexture.SetActive(false);
            }

            if (failTexture != null) {
                failTexture.SetActive(false);
            }
        }
    }
}

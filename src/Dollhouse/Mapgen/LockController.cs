/*
 * Drives a door lock's UI. Start fades the root canvas group in. Focus and Unfocus fade a key
 * prompt in or out. Unlock fades the lock out and then deactivates it. Setup supplies the door
 * whose outline Lock moves to the "DoorLocked" layer and Unlock moves to "DoorUnlocked". Focus and
 * Unfocus share focusIenu, so starting one fade stops the one still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Dollhouse.Mapgen
{
    public class LockController : MonoBehaviour {
        private DollhouseAPI _api;
        private DoorMeshInteractionController doorMesh;

        [SerializeField]
        private Animator m_keyholeAnimator = null;
        [SerializeField]
        private CanvasGroup rootGroup = null;
        [SerializeField]
        private CanvasGroup keyGroup = null;
        /// <summary>
        /// Holds the key-prompt fade that is currently running, so the opposite fade can stop it
        /// first; Animate resets it to null at the end of every fade, including root fades.
        /// </summary>
        private IEnumerator focusIenu = null;

        void Start() {
            _api = Singleton<DollhouseAPI>.Instance;
            StartCoroutine(Show());
        }
        public void Setup(DoorMeshInteractionController doorMesh) {
            this.doorMesh = doorMesh;
        }
        public void FlickerKeyhole() {
            m_keyholeAnimator.SetTrigger("flicker");
        }
        public void Lock() {
            if (doorMesh == null) {
                return;
            }
            doorMesh.doorOutline.gameObject.layer = LayerMask.NameToLayer("DoorLocked");
        }
        public void Unlock() {
            m_keyholeAnimator.SetTrigger("flicker");
            // The layer change happens at once, while the fade-out and deactivation finish over
            // the following frames.
            StartCoroutine(DisableLock());
            doorMesh.doorOutline.gameObject.layer = LayerMask.NameToLayer("DoorUnlocked");
        }

        private IEnumerator DisableLock() {
            yield return Hide();
            gameObject.SetActive(false);
        }

        public void Focus() {
            var player = _api.localPlayerEntity.GetState<IPlayerState>();

            // Without keys in the inventory, hovering the lock shows no key prompt.
            if (player.invKeys.CurrAmount == 0) {
                return;
            }

            if (focusIenu != null) {
                StopCoroutine(focusIenu);
            }

            focusIenu = ShowKeyMessage();
            // StartCoroutine cannot run on an inactive object, so the enumerator is stored but
            // only started while the object is active.
            if (gameObject.activeInHierarchy) {
                StartCoroutine(focusIenu);
            }
        }
        public void Unfocus() {
            if (focusIenu != null) {
                StopCoroutine(focusIenu);
            }

            focusIenu = HideKeyMessage();
            if (gameObject.activeInHierarchy) {
                StartCoroutine(focusIenu);
            }
        }

        private IEnumerator ShowKeyMessage() {
            // The group is activated before fading in, so the fade is visible.
            keyGroup.gameObject.SetActive(true);
            yield return Animate(keyGroup, 1f);
        }
        private IEnumerator HideKeyMessage() {
            yield return Animate(keyGroup, 0f);
            // It is deactivated only after the fade-out has finished.
            keyGroup.gameObject.SetActive(false);
        }
        private IEnumerator Show(float animDuration = 0.5f) {
            yield return Animate(rootGroup, 1f);
        }
        private IEnumerator Hide(float animDuration = 0.5f) {
            yield return Animate(rootGroup, 0f);
        }

        /// <summary>
        /// Eases the alpha from its current value toward target with a Hermite curve over
        /// animDuration. For example, with 0.5 s the alpha is halfway along the curve at 0.25 s.
        /// The loop ends once the elapsed time reaches animDuration, so the last alpha written is
        /// the one from the final frame inside the loop.
        /// </summary>
        private IEnumerator Animate(CanvasGroup canvas, float target, float animDuration = 0.5f) {
            float startVal = canvas.alpha;
            float startTime = Time.time;

            while (Time.time - startTime < animDuration) {
                float progress = (Time.time - startTime) / animDuration;
                float curVal = Mathfx.Hermite(startVal, target, progress);
                canvas.alpha = curVal;
                yield return new WaitForEndOfFrame();
            }

            focusIenu = null;
        }
    }
}

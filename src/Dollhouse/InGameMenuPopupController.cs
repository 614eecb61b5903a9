/*
 * Turns an object into an entry point for an in-game menu. Child renderers that are on the
 * Interactive layer at Awake are collected once. They are moved between the Interactive and
 * Default layers to turn interaction on or off, and they glow through their emission colour. Focus
 * and Unfocus show or hide a hint and ease the glow toward maxGlowVal or minGlowVal through one
 * tracked coroutine, while GiveAttention makes Update lay a one-second sine pulse over that glow.
 * Interact opens targetMenu through the local player, and DetermineAvailability sets the layers
 * from the parent transitional room's entry and exit flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    public class InGameMenuPopupController : MonoBehaviour
    {
        /// <summary>
        /// Passed to StartInGameMenu by Interact; it also picks the hint shown in Focus and whether
        /// Interact stops a projection clip.
        /// </summary>
        [SerializeField] GameState targetMenu;
        [SerializeField] AudioClip activateClip, interactClip;
        /// <summary>
        /// Linear-space emission targets: Focus eases toward maxGlowVal and Unfocus toward
        /// minGlowVal.
        /// </summary>
        [SerializeField] [Range(0f, 1f)] float minGlowVal=0f, maxGlowVal=0.5f;
        /// <summary>
        /// Read only by DetermineAvailability, which drops interaction in a room of the matching
        /// kind when the flag is false.
        /// </summary>
        [SerializeField] bool enabledInEntryRoom = true, enabledInExitRoom = true;

        DollhouseAPI _api;
        /// <summary>
        /// Renderers stay in the list after SetActive(false) moves them to Default, which lets the
        /// layer be switched back later.
        /// </summary>
        List<Renderer> interactiveRenderers = new List<Renderer>();
        AudioSource _audioSource;
        bool isPulsing;
        /// <summary>
        /// Eased glow level, written by LerpMeshEmission and used by Update as the floor of the
        /// pulse.
        /// </summary>
        float curEmission;
        /// <summary>
        /// Handle of the running glow coroutine, so each new Focus or Unfocus can stop the previous
        /// one before starting its own.
        /// </summary>
        IEnumerator _lerpIenu;

        public GameState GetTargetMenu() {
            return targetMenu;
        }

        public AudioClip GetActivateClip() {
            return activateClip;
        }

        void Awake()
        {
            _api = DollhouseAPI.Instance;
            Renderer[] arr = GetComponentsInChildren<Renderer>();
            interactiveRenderers.Clear();
            foreach(Renderer r in arr) {
                // Only renderers already on Interactive when Awake runs are ever managed by this
                // component.
                if(r.gameObject.layer == LayerMask.NameToLayer("Interactive")) {
                    interactiveRenderers.Add(r);
                }
            }
            _audioSource = GetComponent<AudioSource>();
            if(_audioSource != null) {
                _audioSource.loop = false;
                _audioSource.playOnAwake = false;
            }
        }

        void Update()
        {
            if(isPulsing) {
                // val runs from 0 to 1 with a one-second period; at Time.time 0.25 the sine is 1,
                // so val is 1 and the pulse peaks at 0.125.
                float val = (Mathf.Sin(Time.time * Mathf.PI * 2) + 1f)/2f;
                // While focused the glow sits near maxGlowVal, e.g. 0.5, which is above the 0.125
                // peak, so the pulse is hidden until Unfocus lowers curEmission.
                float emissionVal = Mathf.Max(Mathf.Lerp(0f, 0.125f, val), curEmission);
                foreach(Renderer r in interactiveRenderers) {
                    // Reading Renderer.material gives each renderer its own material instance, so
                    // the glow does not change shared materials.
                    r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(emissionVal));
                }
            }
        }

        public void GiveAttention() {
            isPulsing = true;
        }

        public void TakeAttention() {
            isPulsing = false;
        }

        public void SetActive(bool active, bool withSound=false) {
            int targetLayer = LayerMask.NameToLayer(active ? "Interactive" : "Default");
            foreach(Renderer r in interactiveRenderers) {
                r.gameObject.layer = targetLayer;
            }
            if(active && withSound) {
                PlaySound(activateClip);
            }
        }

        public void PlaySound(AudioClip target) {
            if(_audioSource != null) {
                _audioSource.PlayOneShot(target);
            }
        }

        public void DetermineAvailability() {
            _api = DollhouseAPI.Instance;
            Mapgen.TransitionalRoomController roomCtrl = GetComponentInParent<Mapgen.TransitionalRoomController>();
            if(roomCtrl == null) return;

            // && binds tighter than ||: interaction is removed in an entry room whose entry flag
            // is off, or in an exit room whose exit flag is off.
            if(roomCtrl.IsEntryRoom && !enabledInEntryRoom || roomCtrl.IsExitRoom && !enabledInExitRoom) {
                foreach(Renderer r in interactiveRenderers) {
                    r.gameObject.layer = LayerMask.NameToLayer("Default");
                }
                Unfocus();
            }
            else if(!_api.mapgen.isTutorial){
                foreach(Renderer r in interactiveRenderers) {
                    r.gameObject.layer = LayerMask.NameToLayer("Interactive");
                }
            }
        }

        public void Interact(BoltEntity ent) {
            _api.localPlayer.StartInGameMenu.Invoke(targetMenu);
            if(targetMenu == GameState.MovieEditor) {
                // The search covers inactive children of the parent, so a projection controller is
                // found even when it is disabled.
                CuttingRoomProjectionController ctrl = transform.parent.GetComponentInChildren<CuttingRoomProjectionController>(true);
                if(ctrl != null && !ctrl.Stopped) {
                    ctrl.StopClip();
                }
            }
            // Only the client that controls the entity hides its own hint line.
            if(ent.hasControl) _api.UI.hudDisplay.HideMessageHintLine();
            PlaySound(interactClip);
        }

        public void Focus() {
            if(targetMenu == GameState.Profiler) {
                // On level 13 or below, once cutscenes are done, the profiler is offered as the
                // case file; otherwise it is offered as the puzzle.
                if(_api.progressData.curLevel <= 13 && _api.levelProgress.HasFlag(CompletedLevelSectionsType.DoneCutscenes)) {
                    _api.UI.hudDisplay.ShowMessageHint("casefile");
                }
                else {
                    _api.UI.hudDisplay.ShowMessageHint("puzzle");
                }
            }
            else if(targetMenu == GameState.LoadoutMenu) {
                _api.UI.hudDisplay.ShowMessageHint("safe");
            }
            else if(targetMenu == GameState.MovieEditor) {
                _api.UI.hudDisplay.ShowMessageHint("movie");
            }
            // Stopping the previous ease keeps a single coroutine writing curEmission.
            if(_lerpIenu != null) StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Unfocus() {
            _api.UI.hudDisplay.HideMessageHintLine();
            if(_lerpIenu != null) StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        IEnumerator LerpMeshEmission(float lerpTarget) {
            // Lerp with factor deltaTime*5 eases exponentially; at 60 fps the factor is about
            // 0.083, so going from 0 toward 0.5 the first step reaches about 0.042.
            while(Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);
                foreach(Renderer r in interactiveRenderers) {
                    r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
                }
                yield return new WaitForEndOfFrame();
            }
            // Snaps exactly to the target once within 0.01, so the final value is not left
            // slightly short.
            curEmission = lerpTarget;
            foreach(Renderer r in interactiveRenderers) {
                r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }
            // Clearing the handle stops a later Focus or Unfocus from calling StopCoroutine on a
            // coroutine that has already finished.
            _lerpIenu = null;
        }
    }
}

/*
 * Runs one collectible photo in the level. Start caches the child renderers and colliders. Setup
 * gives the photo its index, and Focus and Unfocus fade the glow up or down through one coroutine
 * at a time. Interact records the photo in save data under a character row, grants experience and
 * checks whether every photo is collected. Then it destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dollhouse
{
    public class PhotoPickupController : MonoBehaviour
    {
        // gui properties
        [SerializeField]
        [Range(0, 1)]
        private float minGlowVal;
        [SerializeField]
        [Range(0, 1)]
        private float maxGlowVal = 0.5f;
        [SerializeField]
        private Color glowColor;

        // component references
        private DollhouseAPI _api;
        /// <summary>
        /// Start replaces these lists, but starting them empty means Hide, Show or a fade before
        /// Start loop over nothing rather than null.
        /// </summary>
        private List<Renderer> childRenderers = new List<Renderer>();
        private List<Collider> childColliders = new List<Collider>();
        /// <summary>
        /// The fades share this value, so a new fade starts from wherever the last one stopped.
        /// </summary>
        private float curEmission = 0.1f;
        /// <summary>
        /// Destroy only takes effect at frame end, so this flag stops a second Interact in the same
        /// frame from granting experience again.
        /// </summary>
        private bool pickedUp;

        #region PickupSetup Functions
        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            childRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
            childColliders = new List<Collider>(GetComponentsInChildren<Collider>());
        }

        /// <summary>
        /// Column index into the chosen character's row of photoCollected; Setup must set it before
        /// Interact.
        /// </summary>
        private int id;
        public void Setup(int id)
        {
            this.id = id;
        }
        #endregion

        public void Interact(BoltEntity playerEntity)
        {
            if (pickedUp) return;

            // Only the player who controls the entity gets the sound, hint and tutorial message;
            // the save, experience and destroy below run for every caller.
            if (playerEntity.hasControl)
            {
                _api.interactionController.PlayPickupSound(Mapgen.PickupType.Vinyl);
                _api.UI.hudDisplay.HideMessageHintLine();
                _api.tutorialManager.PlayTargetInteractMessage("photo");
                Debug.Log("PHOTO PICKED UP");
            }
            
            pickedUp = true;
            _api.statsManager.AddToExp(10);
            // On the Hoosegow theme the GHOST row is used, otherwise the row of the last
            // vanquished character type.
            if (_api.mapgen.CurMapTheme == Mapgen.MapThemeType.Hoosegow)
            {
                _api.saveWrapper.photoCollected[(int) KillableCharType.GHOST][id] = true;
            }
            else
            {
                var lastVanquished = _api.progressData.lastVanquished;
                _api.saveWrapper.photoCollected[(int)lastVanquished][id] = true;
            }

            // CHECK PHOTO COLLECTION ACHIEVEMENT
            var photoCheck = true;
            // The achievement needs every entry in every row to be true; one false ends the scan,
            // e.g. rows [true,true] and [true,false] give false.
            foreach (var foo in _api.saveWrapper.photoCollected)
            {
                if (foo.Any(p => p == false))
                {
                    photoCheck = false;
                    break;
                }
            }
            if (photoCheck)
            {
                _api.statsManager.UnlockAchievement(AchievementType.PICTURE_TO_BURN);
            }

            Destroy(gameObject);
        }

        #region Show/Hide and Focus/Unfocus
        public void Focus()
        {
            _api.UI.hudDisplay.ShowMessageHint("photoFocus");
            // The running fade is stopped first so two coroutines do not fight over curEmission.
            if (_lerpIenu != null)
                StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Unfocus()
        {
            _api.UI.hudDisplay.HideMessageHintLine();
            if (_lerpIenu != null)
                StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Hide()
        {
            foreach (var renderer in childRenderers)
                renderer.enabled = false;
            foreach (var collider in childColliders)
                collider.enabled = false;

            // deactivate outline
            var outline = GetComponentInChildren<OutlineController>(true);
            // Passing true includes inactive objects, so Show can still find the outline that Hide
            // turned off.
            if (outline)
                outline.gameObject.SetActive(false);
        }

        public void Show()
        {
            foreach (var renderer in childRenderers)
                renderer.enabled = true;
            foreach (var collider in childColliders)
                collider.enabled = true;

            // active outline
            var outline = GetComponentInChildren<OutlineController>(true);
            if (outline)
                outline.gameObject.SetActive(true);
        }
        #endregion

        private IEnumerator _lerpIenu;
        /// <summary>
        /// Each frame curEmission moves a deltaTime*5 share of the gap; at 60 fps that is about
        /// 0.083, so 0.1 toward 0.5 becomes about 0.133. Once within 0.01 the loop stops and the
        /// exact target is applied.
        /// </summary>
        private IEnumerator LerpMeshEmission(float lerpTarget)
        {
            // propertyblock
            var _propBlock = new MaterialPropertyBlock();

            // animate
            while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
            {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);

                // apply color values
                foreach (var r in childRenderers)
                {
                    // Reading the existing block first keeps any other per-renderer properties
                    // while only the emission color changes.
                    r.GetPropertyBlock(_propBlock);
                    _propBlock.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                    r.SetPropertyBlock(_propBlock);
                }

                yield return new WaitForEndOfFrame();
            }

            //set final val 
            curEmission = lerpTarget;
            foreach (var r in childRenderers)
            {
                r.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                r.SetPropertyBlock(_propBlock);
            }

            // Clearing the handle marks that no fade is running.
            _lerpIenu = null;
            yield break;
        }
    }

}

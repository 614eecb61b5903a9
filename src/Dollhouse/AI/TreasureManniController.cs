using Bolt;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.AI
{
    /// <summary>
    /// Attached to manequins seen in the last set of treasure rooms
    /// </summary>
    public class TreasureManniController : MonoBehaviour
    {
        // the treasure room associated
        public TreasureRoomController room;

        // set 1 if right
        public int value;

        // used to make sure that if this was flashed flashed gets set to true
        // layer very similar to how it works for mannequins and tentacles
        public bool flashed;

        // animator that handles LookF animation
        private Animator _animator;
        
        // for lerping the cutoff variable in shader which mimics dissolving into particles like mirrors
        private IEnumerator fadeIEnu;

        // check so that start only runs once - start can also be triggered through CheckStart before Unity calls it
        private bool started = false;
        /// <summary>
        /// Current dissolve amount, from 0 (solid) to 1 (gone). It is not reset by Reset, so the
        /// next fade starts from where the last one ended.
        /// </summary>
        private float curVal;

        void Start()
        {
            // The guard lets CheckStart run this early without Unity's own Start call repeating
            // the setup.
            if (!started)
            {
                // hide mannequins
                var pos = GetComponent<MannequinPoserController>();
                if(pos != null)
                {
                    pos.SkipPosingSetup();
                }

                // setup animator
                _animator = GetComponent<Animator>();

                // collder turn on - make it part of the environment so flashlight just registers it like a wall
                // needed to make mesh collider because default collider doesn't account for the small helmet so flashlight cannot collide with it
                var _mesh = GetComponentInChildren<SkinnedMeshRenderer>();

                var _collider = GetComponentInChildren<MeshCollider>();

                // create mesh to replace the preset ones provided for the prefab
                if (_mesh != null && _collider != null)
                {
                    //create mesh from the skinned mesh renderer and update the Mesh Collider to that
                    Mesh m = new Mesh();
                    // Baking takes the skinned mesh in its current pose, so the collider matches
                    // this pose rather than the prefab's mesh.
                    _mesh.BakeMesh(m);
                    _collider.sharedMesh = m;
                }
                started = true;
            }
        }

        /// <summary>
        /// Used by treasure room to make sure manni starts as well so play sounds work.
        /// </summary>
        public void CheckStart()
        {
            // Running Start early makes sure the animator is set before the object is deactivated.
            Start();

            // immediately turn off just so that if the play correct sequence is greater than 1, only the first one plays the sound correctly
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Triggered by weaponcontroller.cshp when the flashlight touches this enemy
        /// </summary>
        /// <returns></returns>
        public void ApplyDestruction()
        {
            flashed = true;

            ApplyManniDestruction();
        }

        /// <summary>
        /// Play the death animation and dissolve
        /// </summary>
        public void ApplyManniDestruction()
        {
            _animator.SetTrigger("DeathAnimation");
            // The upper bound of the int Range is exclusive, so this always gives 5.
            _animator.SetInteger("DeathAnimID", UnityEngine.Random.Range(5, 6));
            _animator.speed = 1f;

            // lerp fading 
            if (fadeIEnu != null)
            {
                StopCoroutine(fadeIEnu);
            }
            // Fades to fully dissolved over 1 second, starting from the current dissolve amount.
            fadeIEnu = fadeEffect(1f, 1f);
            StartCoroutine(fadeIEnu);
        }

        /// <summary>
        /// Reset in end/start cycle
        /// </summary>
        public void Reset()
        {
            flashed = false;

            if(fadeIEnu != null)
            {
                StopCoroutine(fadeIEnu);
                fadeIEnu = null;
            }
            // make mannequins turn around after being hidden
            GetComponent<MannequinPoserController>().ResetCanHide();

            var _renderers = GetComponentsInChildren<Renderer>();
            foreach (var rend in _renderers)
            {
                // Each Renderer.material access makes a per-renderer material instance, so these
                // changes affect only this mannequin.
                rend.material.SetFloat("_Cutoff", 0f);
                var col = rend.material.GetColor("_Color");
                col.a = 1f;
                rend.material.SetColor("_Color", col);
            }

            // activate just in case it wasn't for some reason
            gameObject.SetActive(true);
        }

        /// <summary>
        /// TreasureRoomController calls this when deleting manni. disable so that doesn't transition immediately 
        /// and check so that destrucion detection can skip this
        /// </summary>
        public void Cleanup()
        {
            // Deactivating also stops this object's running coroutines in Unity.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Lerp effect on the opacity and cutoff to simulate the dissolving effect
        /// </summary>
        /// <param name="target"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        IEnumerator fadeEffect(float target, float duration = 0.25f)
        {
            var _renderers = GetComponentsInChildren<Renderer>();
            float startTime = Time.time;
            float startVal = curVal;
            while (Time.time - startTime < duration)
            {
                float progress = (Time.time - startTime) / duration;
                // Eases from the start value to the target; progress stays below 1 inside the
                // loop, and the target is set exactly afterwards.
                curVal = Mathfx.Hermite(startVal, target, progress);

                foreach (var rend in _renderers)
                {
                    rend.material.SetFloat("_Cutoff", curVal);
                    var col = rend.material.GetColor("_Color");
                    // Opacity is the inverse of the cutoff: at 0.4 cutoff the alpha is 0.6.
                    col.a = 1f - curVal;
                    rend.material.SetColor("_Color", col);
                }

                yield return new WaitForEndOfFrame();
            }
            curVal = target;

            foreach (var rend in _renderers)
            {
                rend.material.SetFloat("_Cutoff", curVal);
                var col = rend.material.GetColor("_Color");
                col.a = 1f - curVal;
                rend.material.SetColor("_Color", col);
            }

            // turn off object after dissolving
            gameObject.SetActive(false);

            fadeIEnu = null;
        }
    }
}

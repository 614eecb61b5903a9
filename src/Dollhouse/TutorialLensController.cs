/*
 * Drives the tutorial lens pickup. It hides itself at Start; SetInteractable later moves it onto
 * the Interactive layer and starts a sine pulse of emission in Update. Focus and Unfocus ease a
 * separate level, curEmission, toward 1 or 0, and the pulse never drops below it, so a focused
 * lens stays lit. Interact removes the camera blur, hides the hint, hands off to the tutorial
 * manager and hides the lens again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    public class TutorialLensController : MonoBehaviour
    {
        DollhouseAPI _api;

        [SerializeField]
        TutorialRadioController radio;
        [SerializeField]
        InGameMenuPopupController safeRenderer;

        [SerializeField]
        AudioClip activateClip;
        [SerializeField]
        AudioClip interactClip;
        AudioSource _audioSource;

        bool isPulsing;

        [SerializeField]
        [Range(0f, 1f)]
        float minPulseVal = 0f;
        [SerializeField]
        [Range(0f, 1f)]
        float maxPulseVal = .5f;
        float curEmission = 0f;

        void Start()
        {
            _api = DollhouseAPI.Instance;

            // Renderers are gathered before the object deactivates itself, because
            // GetComponentsInChildren skips inactive objects by default and would then find none.
            childRenderers = new List<Renderer>( GetComponentsInChildren<Renderer>());

            gameObject.SetActive(false);
            _audioSource = GetComponent<AudioSource>();
        }

        List<Renderer> childRenderers = new List<Renderer>();
        void Update()
        {
            if ( isPulsing )
            {
                // Sine with a one-second period mapped to 0..1; with the default 0..0.5 range, at
                // t = 0.25 s it gives 1, so selfPulse is 0.5.
                float lerptVal = ( Mathf.Sin( Time.time * Mathf.PI * 2f ) + 1 ) / 2f;
                float selfPulse = Mathf.Lerp( minPulseVal, maxPulseVal, lerptVal );

                float emissionPulse = Mathf.Max( selfPulse, curEmission );

                foreach ( Renderer r in childRenderers )
                {
                    r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(emissionPulse) );
                }
            }
        }

        public void PlayAudio(AudioClip target)
        {
            if ( _audioSource != null )
                _audioSource.PlayOneShot(target);
        }

        IEnumerator _lerpIenu = null;
        public void Interact(BoltEntity playerEntity)
        {
            ImageEffectsController imageEffects = 
                _api.localPlayer.playerCam.GetComponent<ImageEffectsController>();

            if ( imageEffects )
            {
                imageEffects.RemoveBlur();
            }

            _api.UI.hudDisplay.HideMessageHintLine();
            _api.tutorialManager.PlayAudio( interactClip );
            _api.tutorialManager.PlayTutorialSequence("pickUpEye");

            gameObject.SetActive(false);
        }

        public void SetInteractable( bool enabled )
        {
            // Passing false only changes the layers; isPulsing is set here only to true, so an
            // already pulsing lens keeps pulsing.
            string layerIndex = enabled ? "Interactive" : "Default";
            int layer = LayerMask.NameToLayer(layerIndex);

            gameObject.layer = layer;

            foreach( Renderer r in childRenderers )
            {
                r.gameObject.layer = layer;
            }

            if ( enabled )
            {
                PlayAudio( activateClip );
                isPulsing = true;
            }
        }





        #region Focus and Unfocus
        public void Focus()
        {
            _api.UI.hudDisplay.ShowMessageHint("eye");

            // Stopping the running ease first keeps only one coroutine writing curEmission.
            if ( _lerpIenu != null )
                StopCoroutine(_lerpIenu);
                    
            _lerpIenu = LerpMeshEmission( 1f );
            StartCoroutine(_lerpIenu);
        }

        public void Unfocus()
        {
            _api.UI.hudDisplay.HideMessageHintLine();

            if ( _lerpIenu != null )
                StopCoroutine(_lerpIenu);

            _lerpIenu = LerpMeshEmission( 0f );
            StartCoroutine(_lerpIenu);
        }

        IEnumerator LerpMeshEmission( float lerpTarget )
        {
            while( Mathf.Abs( lerpTarget - curEmission) > 0.01f )
            {
                // Each frame closes a deltaTime × 5 share of the remaining gap: at 60 fps about
                // 8%, so going from 0 to within 0.01 of 1 takes about 53 frames, near 0.9 s.
                curEmission = Mathf.Lerp( curEmission, lerpTarget, Time.deltaTime * 5f );

                foreach( Renderer r in childRenderers )
                {
                    r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace( curEmission ) );
                }
                yield return new WaitForEndOfFrame();
            }

            // The loop stops within 0.01 of the target, so the value is snapped and written once
            // more.
            curEmission = lerpTarget;
            foreach( Renderer r in childRenderers )
            {
                r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace( curEmission ) );
            }
            _lerpIenu = null;
            yield break;
        }
        #endregion
    }
}

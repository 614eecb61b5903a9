/*
 * Controls the tutorial radio pickup, which hides itself at Start. EnableInteractivity and
 * DisableInteractivity switch its renderers between the Interactive and Default layers and start
 * or stop its effect audio. GiveAttention runs a pulsing emission coroutine, while Focus and
 * Unfocus ease a separate emission level; both write through MaterialPropertyBlocks. Update pauses
 * the effect audio during a global pause and resumes it afterwards if the radio is still
 * interactive. Interact opens the room doors when no lens is assigned, runs the tutorial step in
 * tutorial maps and hides the radio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Dollhouse.Mapgen;
using UnityEngine.SceneManagement;

namespace Dollhouse
{
    public class TutorialRadioController : MonoBehaviour
    {
        DollhouseAPI _api;

        [SerializeField]
        string dialogue;

        [SerializeField]
        Transform safe;
        [SerializeField]
        Transform journal;

        [SerializeField]
        TutorialLensController lens;

        bool isInteractive;

        float curEmission = 0f;

        AudioSource fxSource;

        [SerializeField]
        AudioClip interactClip;

        void Start()
        {
            _api = DollhouseAPI.Instance;
            // Collected before SetActive(false), since GetComponentsInChildren and
            // GetComponentInChildren skip inactive objects by default.
            renderers = new List<Renderer>( GetComponentsInChildren<Renderer>());
            fxSource = GetComponentInChildren<AudioSource>();

            gameObject.SetActive(false);
            isInteractive = false;
        }

        void Update()
        {
            // Pause wins: while paused, a playing source is paused; otherwise an interactive radio
            // whose source is not playing is unpaused.
            if ( _api.enableGlobalPausing && _api.localPlayer.paused )
            {
                if ( fxSource && fxSource.isPlaying )
                    fxSource.Pause();
            }
            else if ( isInteractive && fxSource && !fxSource.isPlaying )
            {
                fxSource.UnPause();
            }

        }

        List<Renderer> renderers = new List<Renderer>();
        /// <summary>
        /// Starts true, so GiveAttention, including the call from EnableInteractivity, does nothing
        /// until TakeAttention has set it false once.
        /// </summary>
        bool isPulsing = true;
        public void GiveAttention()
        {
            if ( isPulsing == true )
                return;

            isPulsing = true;
            StartCoroutine( Pulser() );
        }

        public void TakeAttention()
        {
            isPulsing = false;
        }

        IEnumerator Pulser()
        {
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
            while ( isPulsing == true)
            {
                // While paused, the loop keeps running but skips updating the emission.
                if ( _api.enableGlobalPausing && _api.localPlayer.paused )
                {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                // Same one-second sine as the lens, scaled to at most 0.125 emission; Max keeps
                // the focus level when it is higher, so curEmission 1 gives 1.
                float curVal = ( Mathf.Sin( Time.time * Mathf.PI * 2f ) + 1 ) / 2f;

                float pulsedVal = Mathf.Lerp(0.0f, 0.125f, curVal);
                float emission = Mathf.Max(pulsedVal, curEmission);

                foreach( Renderer r in renderers )
                {
                    // Reading the block first keeps other properties already set on the renderer's
                    // block, and property blocks leave the shared material untouched.
                    r.GetPropertyBlock( _propBlock );
                    _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace( emission ) );
                    r.SetPropertyBlock( _propBlock );
                }
                yield return new WaitForEndOfFrame();
            }
        }

        public void Interact(BoltEntity playerEntity)
        {
            // With no lens assigned, this radio enables the parent TransitionalRoomController's
            // doors itself; with a lens set, the doors are left alone.
            if ( lens == null )
            {
                TransitionalRoomController room = 
                    GetComponentInParent<TransitionalRoomController>();

                room.EnableDoors();
            }

            if ( _api.mapgen.isTutorial )
            {
                _api.tutorialManager.PlayTutorialSequence("pickUpRadio");
                _api.tutorialManager.PlayAudio( interactClip );
            }

            _api.UI.hudDisplay.HideMessageHintLine();
            gameObject.SetActive(false);
        }

        #region Focus and Unfocus
        IEnumerator _lerpIenu = null;
        public void Focus()
        {
            _api.UI.hudDisplay.ShowMessageHint("radio");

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
        #endregion

        #region Interactivity
        public void EnableInteractivity()
        {
            isInteractive = true;

            foreach( Renderer r in renderers )
            {
                r.gameObject.layer = LayerMask.NameToLayer("Interactive");
            }

            GiveAttention();

            if ( fxSource )
                fxSource.Play();
        }

        public void DisableInteractivity()
        {
            isInteractive = false;

            foreach( Renderer r in renderers )
            {
                r.gameObject.layer = LayerMask.NameToLayer("Default");
            }

            if ( fxSource )
                fxSource.Stop();
        }
        #endregion


        IEnumerator LerpMeshEmission( float lerpTarget )
        {
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

            // Same easing as TutorialLensController.LerpMeshEmission: a deltaTime × 5 share of the
            // gap per frame, then a snap to the target.
            while( Mathf.Abs( lerpTarget - curEmission) > 0.01f )
            {
                curEmission = Mathf.Lerp( curEmission, lerpTarget, Time.deltaTime * 5f );

                foreach( Renderer r in renderers )
                {
                    r.GetPropertyBlock( _propBlock );
                    _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace( curEmission ) );
                    r.SetPropertyBlock( _propBlock );
                }
                yield return new WaitForEndOfFrame();
            }

            curEmission = lerpTarget;
            foreach( Renderer r in renderers )
            {
                r.GetPropertyBlock( _propBlock );
                _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace( curEmission ) );
                r.SetPropertyBlock( _propBlock );
            }
            _lerpIenu = null;
            yield break;
        }
    }
}

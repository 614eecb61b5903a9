using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// Attaches to each point light gameobject.
    /// Provides functions to toggle lights on the gameobj and particle emissions
    /// </summary>
    public class TreasureLightsController : MonoBehaviour
    {
        [SerializeField]
        private Renderer emission;
        private Renderer pointEmission;

        private TreasureRoomController targetTreasure;

        // whether when lights are hit, the treasureroom logic considers that as success or not
        private bool isAnswer;
        // whether this light was hit by spotlight yet
        private bool hit;
        // whether the hit state of this light matches whether it is an answer
        public bool isCorrect {
            get {
                // A light counts as correct either when it is an answer and was hit, or when it is
                // not an answer and was left alone; every light starts correct until answers are
                // assigned.
                return isAnswer == hit;
            }
        }

        // trigger area around light . player -> gameobj -> in triggerarea -> success/fail
        private Collider trigger;

        // audio source for hit effects
        private AudioSource _audio;

        // the backgrounds and lines that block some visual effects, this toggles on and off based on hit so effect is seen properly after getting hit
        private OccludedEffect[] _occluders;

        // lights
        private LightController _light;

        // ienumerators for effects
        private IEnumerator effectsIEnu;
        private IEnumerator lightIEnu;


        private void Start()
        {
            // make sure trigger is deactivated at start
            trigger = GetComponent<Collider>();
            if (trigger != null)
            {
                // The trigger stays off until Reset or Enable, so the player cannot score hits
                // before the room has laid out a sequence.
                trigger.enabled = false;
            }

            // setup audiosource
            _audio = GetComponentInChildren<AudioSource>();
            if (_audio != null)
            {
                _audio.loop = false;
                // Fully 3D so the hit sound comes from this light's position in the room.
                _audio.spatialBlend = 1f;
            }

            // lights
            _light = GetComponentInChildren<LightController>();
            if (_light != null)
            {
                _light.LightsOff();
            }

            if (emission != null)
            {
                // toggle off gameobject
                emission.gameObject.SetActive(false);
            }

            // emission material
            pointEmission = GetComponent<Renderer>();
            if (pointEmission != null)
            {
                // A property block changes the colour on this renderer alone, so lights that share
                // a material do not recolour each other.
                var _propBlock = new MaterialPropertyBlock();

                pointEmission.GetPropertyBlock(_propBlock);
                // Idle look: black base with white emission, the same values Reset and LightOff
                // restore.
                _propBlock.SetColor("_Color", Color.black);
                _propBlock.SetColor("_EmissionColor", Color.white);
                pointEmission.SetPropertyBlock(_propBlock);
            }
            
            // particle and backgrounds that need to be hidden when hit
            _occluders = GetComponentsInChildren<OccludedEffect>();

            // coroutine check
            if(effectsIEnu != null)
            {
                // Start can run after a coroutine was already started on this component, so any
                // running effect is stopped first.
                StopCoroutine(effectsIEnu);
                effectsIEnu = null;
            }
            
            // coroutine check
            if (lightIEnu != null)
            {
                StopCoroutine(lightIEnu);
                lightIEnu = null;
            }

            // defaults
            isAnswer = false;
            hit = false;
        }

        // set target treasure room
        public void SetTreasure(TreasureRoomController target)
        {
            targetTreasure = target;
        }

        // resets all lights and associated particle effects and sets to default
        public  void Reset()
        {
            // light
            if (_light != null)
            {
                // Reset is where a light becomes hittable again; the trigger is enabled at its end
                // and hit is cleared.
                _light.LightsOff();
            }

            // particle effeect
            if (emission != null)
            {
                StopBeam();

                var _propBlock = new MaterialPropertyBlock();

                emission.GetPropertyBlock(_propBlock);
                // The beam colour goes back to opaque white, undoing any clear or red colour from
                // earlier off or wrong states.
                _propBlock.SetColor("_Color", Color.white);
                emission.SetPropertyBlock(_propBlock);

                emission.gameObject.SetActive(false);
            }

            // emission material
            if (pointEmission != null)
            {
                var _propBlock = new MaterialPropertyBlock();

                pointEmission.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_Color", Color.black);
                _propBlock.SetColor("_EmissionColor", Color.white);
                pointEmission.SetPropertyBlock(_propBlock);
            }

            // trigger
            if(trigger != null)
            {
                // The trigger is enabled here, unlike Start, which means Reset arms the light for
                // a new attempt.
                trigger.enabled = true;
            }

            hit = false;
        }

        /// <summary>
        /// When this light is hit by spotlight, does this count as a a correct answer or not
        /// </summary>
        /// <param name="target"></param>
        public void SetAnswer(bool target)
        {
            isAnswer = target;
        }

        /// <summary>
        /// Deactivate light and effects
        /// </summary>
        public void Disable()
        {
            // trigger
            if (trigger != null)
            {
                trigger.enabled = false;
            }

            // particle effects and backgrounds
            foreach (var effect in _occluders)
            {
                // Only the occluders are hidden; the light, beam and emission colours are left as
                // they are.
                effect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Enable both light and effects
        /// </summary>
        public void Enable()
        {
            // trigger
            if (trigger != null)
            {
                trigger.enabled = true;
            }

            // particle effects and backgrounds
            foreach (var effect in _occluders)
            {
                effect.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// This light is a correct answer, turn on lights and inform treasureroom that one correct answer has been got
        /// </summary>
        public void LightOnRight()
        {
            Debug.Log("Right Lights");

            LightOn();

            if (targetTreasure != null)
            {
                // The room checks the whole grid here, so the puzzle succeeds only on the hit that
                // makes every light correct.
                targetTreasure.CompletionCheck();
            }
        }

        /// <summary>
        /// This light has been hit but isn't correct answer, turn on red effects and tellroom to stop because it got a wrong answer
        /// </summary>
        public void LightOnWrong()
        {
            Debug.Log("Wrong Lights");

            if (_light != null)
            {
                _light.LightsOn();
            }

            // The beam fades in red, unlike the white used by LightOn.
            var oColor = Color.red;
            // particle effect
            if (emission != null)
            {
                TurnBeamLightOn(oColor);
            }

            // emission material
            if (pointEmission != null)
            {
                var _propBlock = new MaterialPropertyBlock();

                pointEmission.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_Color", Color.red);
                _propBlock.SetColor("_EmissionColor", Color.red);
                pointEmission.SetPropertyBlock(_propBlock);
            }

            // treasure room listens for failure
            if (targetTreasure != null)
            {
                // A single wrong hit fails the whole room at once.
                targetTreasure.PuzzleCompleteFailed();
            }
        }

        /// <summary>
        /// Turns off light and beam and shows red emission
        /// This only applies if it never got hit already or it got hit but hit the right answer
        /// </summary>
        public void ShowRedEmission()
        {
            // skip lights that were hit as a wrong answer
            if (!hit || isAnswer)
            {
                // A light that was hit but is not an answer keeps its red beam; every other light
                // is darkened and gets a red emission.
                if (_light != null)
                {
                    _light.LightsOff();
                }

                var oColor = Color.red;
                // particle effect
                if (emission != null)
                {
                    StopBeam();
                    emission.gameObject.SetActive(false);
                }

                // emission material
                if (pointEmission != null)
                {
                    var _propBlock = new MaterialPropertyBlock();

                    pointEmission.GetPropertyBlock(_propBlock);
                    _propBlock.SetColor("_Color", Color.red);
                    _propBlock.SetColor("_EmissionColor", Color.red);
                    pointEmission.SetPropertyBlock(_propBlock);
                }
            }
        }

        /// <summary>
        /// Turn off lights and effect, it will be like they aren't there at all, compared to LightOffWithEmission where emission is still visible
        /// </summary>
        public void LightOff()
        {
            if (_light != null)
            {
                _light.LightsOff();
            }

            // One property block is reused for both renderers; each Get call overwrites it with
            // that renderer's own values first.
            var _propBlock = new MaterialPropertyBlock();
            if (emission != null)
            {
                StopBeam();
                emission.gameObject.SetActive(false);

                emission.GetPropertyBlock(_propBlock);
                // Alpha zero hides the beam even if something turns its object back on.
                _propBlock.SetColor("_Color", Color.clear);
                emission.SetPropertyBlock(_propBlock);
            }
            if (pointEmission != null)
            {
                pointEmission.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_Color", Color.black);
                _propBlock.SetColor("_EmissionColor", Color.white);
                pointEmission.SetPropertyBlock(_propBlock);
            }
        }

        /// <summary>
        /// Turn off lights but still show emission if it applies, looks neater
        /// </summary>
        public void LightOffWithEmission()
        {
            if (_light != null)
            {
                _light.LightsOff();
            }

            var _propBlock = new MaterialPropertyBlock();
            // particle effect
            if (emission != null)
            {
                StopBeam();
                emission.gameObject.SetActive(false);

                emission.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_Color", Color.clear);
                emission.SetPropertyBlock(_propBlock);
            }

            // emission material
            if (pointEmission != null)
            {
                pointEmission.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_Color", Color.white);
                // White base with black emission makes an unlit light visible without a glow;
                // compare LightOff's black base with white emission.
                _propBlock.SetColor("_EmissionColor", Color.black);
                pointEmission.SetPropertyBlock(_propBlock);
            }
        }

        /// <summary>
        /// Turn on light and emission
        /// </summary>
        public void LightOn()
        {
            if (_light != null)
            {
                _light.LightsOn();
            }

            if(emission != null)
            {
                TurnBeamLightOn(Color.white);
            }
            
            if (pointEmission != null)
            {
                var _propBlock = new MaterialPropertyBlock();

                pointEmission.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_Color", Color.white);
                _propBlock.SetColor("_EmissionColor", Color.white);
                pointEmission.SetPropertyBlock(_propBlock);
            }
        }

        /// <summary>
        /// Show if this light is the correct answer
        /// </summary>
        public void ShowAnswer()
        {
            if(isAnswer)
            {
                LightOn();
            }
            else
            {
                LightOffWithEmission();
            }
        }

        /// <summary>
        /// Show if this light has been hit
        /// </summary>
        public void ShowHit()
        {
            if (hit)
            {
                LightOn();
            }
            else
            {
                LightOffWithEmission();
            }
        }

        // flicker the lights and effects to make failed sequences visible
        public void StartFlickerEffects()
        {
            // Only answer lights flicker, so after a failure the flicker shows which lights should
            // have been hit.
            if(isAnswer)
            {
                if (effectsIEnu != null)
                {
                    // Any earlier flicker is stopped so that two loops never fight over the same
                    // light.
                    StopCoroutine(effectsIEnu);
                }
                effectsIEnu = _StartFlickerLight();
                StartCoroutine(effectsIEnu);
            }
        }

        // coroutine for flicker effect 
        // applies to both lights and emission
        IEnumerator _StartFlickerLight()
        {
            while (true)
            {
                LightOn();

                // Each on and off phase lasts a random 0.05 to 0.15 seconds, so a full cycle is
                // about 0.1 to 0.3 seconds and the lights do not blink in step.
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.15f));

                LightOffWithEmission();

                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.15f));
            }
        }

        // stop flicker lights
        public void StopFlickerEffects()
        {
            if (effectsIEnu != null)
            {
                StopCoroutine(effectsIEnu);
                effectsIEnu = null;
            }
        }

        /// <summary>
        /// Only colliders on the Player layer count; anything else that enters the trigger is
        /// ignored.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            // player must be the one hitting this for it to count as hit
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                // hit is set before the result callbacks, so CompletionCheck already sees this
                // light as correct.
                hit = true;

                // result depending on whether this light is the correct answer or not
                if (isAnswer)
                {
                    LightOnRight();
                }
                else
                {
                    LightOnWrong();
                }

                // disable further hitting
                Disable();

                // play sound clip and turn on all the relevant effects
                if (_audio != null)
                {
                    // The occluders are shown again only when there is an audio source; without
                    // one they stay hidden after Disable.
                    foreach (var effect in _occluders)
                    {
                        effect.gameObject.SetActive(true);
                    }
                    _audio.Play();
                }                
            }
        }

        /// <summary>
        /// This stops only the fade coroutine; it leaves the beam's colour and active state as they
        /// are.
        /// </summary>
        private void StopBeam()
        {
            if (lightIEnu != null)
            {
                StopCoroutine(lightIEnu);
                lightIEnu = null;
            }
        }

        /// <summary>
        /// The emission for lights fades in over 0.25 seconds instead of toggling suddenly
        /// </summary>
        /// <param name="newColor"></param>
        private void TurnBeamLightOn(Color newColor)
        {
            if(emission != null)
            {
                // coroutine check
                if (lightIEnu != null)
                {
                    StopCoroutine(lightIEnu);
                }
                // The coroutine is kept in a field so that StopBeam or a later call can cancel a
                // fade that is still running.
                lightIEnu = _TurnBeamLightOn(newColor);

                StartCoroutine(lightIEnu);
            }
        }

        /// <summary>
        /// Coroutine for fading in emission over 0.25 SMOOTHSTEP
        /// </summary>
        /// <param name="newCol"></param>
        /// <returns></returns>
        private IEnumerator _TurnBeamLightOn(Color newCol)
        {
            var col = newCol;
            // activate object
            emission.gameObject.SetActive(true);

            // set alpha to 0
            col.a = 0;
            var _propBlock = new MaterialPropertyBlock();
            _propBlock.SetColor("_Color", col);
            // The property block starts empty, so only _Color is overridden on the beam during the
            // fade.
            emission.SetPropertyBlock(_propBlock);

            // lerp
            float dur = 0.25f;
            float timer = Time.time + dur;

            while (timer >= Time.time)
            {
                // Time.time + dur - timer is the time since the fade began, so at 0.125s the
                // progress is 0.5 and SmoothStep gives alpha 0.5. Progress can go slightly past 1
                // on the last frame, which is why alpha is set to exactly 1 after the loop.
                col.a = Mathf.SmoothStep(0, 1, ((Time.time + dur - timer) / dur));
                _propBlock.SetColor("_Color", col);
                emission.SetPropertyBlock(_propBlock);

                yield return new WaitForEndOfFrame();
            }

            // end
            col.a = 1;
            _propBlock.SetColor("_Color", col);
            emission.SetPropertyBlock(_propBlock);
            // Cleared so that StopBeam does not later try to stop a coroutine that has already
            // finished.
            lightIEnu = null;
        }
    }
}

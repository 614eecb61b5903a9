/*
 * Drives a light found under this object. Its intensity is built from a base value, a flicker
 * factor, an on/off fade factor and an additive flash term. The flash, fade and flicker coroutines
 * each change one of these terms and call UpdateLightIntensity, which recomputes the intensity and
 * switches the light off whenever it is exactly zero. lightIEnu holds the one fade or flicker that
 * may run at a time; flashes are not tracked and can overlap it. Update makes this object follow a
 * target set with SetTrackingTarget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.PlayerController
{
    public class HeadLightController : MonoBehaviour
    {
        private DollhouseAPI _api;

        Light attachedLight;

        AudioSource flashSource;

        float curModifier;
        float flashModifier;

        /// <summary>
        /// Captured from the light in Awake; the final intensity is scaled from it.
        /// </summary>
        private float defaultLightIntensity = 1;
        private float flickerModifier = 1;

        /// <summary>
        /// Reads true only while the computed intensity is non-zero, so during a fade-out it stays
        /// true until the fade reaches zero.
        /// </summary>
        public bool isOn
        {
            get
            {
                return attachedLight.enabled;
            }
        }

        Transform trackingTarget;

        System.Collections.IEnumerator lightIEnu = null;

        /// <summary>
        /// curModifier starts at 0, so the UpdateLightIntensity call here gives an intensity of
        /// zero and the light starts disabled until ToggleLight turns it on.
        /// </summary>
        void Awake()
        {
            _api = Singleton<DollhouseAPI>.Instance;

            attachedLight = GetComponentInChildren<Light>();

            if (attachedLight)
            {
                attachedLight.transform.SetParent(null);
                defaultLightIntensity = attachedLight.intensity;
            }

            UpdateLightIntensity();
        }
        
        void Update()
        {
            if (trackingTarget)
            {
                transform.position = trackingTarget.position;
                // A lerp factor of deltaTime * 10 closes about a sixth of the rotation gap per
                // frame at 60 fps, while the position snaps at once.
                transform.rotation = Quaternion.Lerp(transform.rotation, trackingTarget.rotation, Time.deltaTime * 10F);
            }
        }

        public void SetTrackingTarget(Transform target)
        {
            trackingTarget = target;
        }

        /// <summary>
        /// Chooses the flash by the light's current type; a spot flash also widens the cone.
        /// </summary>
        public void DoFlash()
        {
            if (attachedLight.type == LightType.Spot)
            {
                StartCoroutine(FlashAnimationSpot());
            }
            else
            {
                StartCoroutine(FlashAnimationPoint());
            }
        }

        public void SetLightType(LightType type)
        {
            attachedLight.type = type;
        }

        /// <summary>
        /// With a base intensity of 2 and the light on, halfway through the flash the added term is
        /// 75, giving 77, and the spot angle is 130. The cone always ends at 90 degrees, whatever
        /// it was before.
        /// </summary>
        IEnumerator FlashAnimationSpot(float duration = 0.35F)
        {
            var startVal = 150;

            float startTime = Time.time;
            while (Time.time - startTime < duration)
            {
                var progress = (Time.time - startTime) / duration;

                flashModifier = Mathf.Lerp(startVal, 0.0F, progress);
                attachedLight.spotAngle = Mathf.Lerp(170, 90, progress);

                UpdateLightIntensity();

                yield return new WaitForEndOfFrame();
            }

            flashModifier = 0;
            attachedLight.spotAngle = 90;
            UpdateLightIntensity();
        }

        /// <summary>
        /// Same as the spot flash but with a smaller peak of 10 and no change to the cone.
        /// </summary>
        IEnumerator FlashAnimationPoint(float duration = 0.35F)
        {
            var startVal = 10;

            float startTime = Time.time;
            while (Time.time - startTime < duration)
            {
                var progress = (Time.time - startTime) / duration;

                flashModifier = Mathf.Lerp(startVal, 0.0F, progress);

                UpdateLightIntensity();

                yield return new WaitForEndOfFrame();
            }

            flashModifier = 0;
            UpdateLightIntensity();
        }

        public void ToggleLight(bool lightState, float duration = 0.15F)
        {
            // A toggle cancels any running fade or flicker; a cancelled flicker's
            // flickerModifier is reset to 1.
            if (lightIEnu != null)
            {
                StopCoroutine(lightIEnu);
                lightIEnu = null;
                flickerModifier = 1;
            }

            // A duration of exactly 0 applies the new state at once; any other value fades from
            // the current curModifier, so reversing a toggle halfway starts from the partial
            // value.
            float newLightValue = lightState ? 1.0F : 0.0F;

            if (duration == 0)
            {
                curModifier = newLightValue;
                UpdateLightIntensity();
            }
            else
            {
                lightIEnu = AnimateIntensity(newLightValue, duration);
                StartCoroutine(lightIEnu);
            }
        }

        /// <summary>
        /// Because flashModifier is added rather than multiplied, a flash lights the lamp even
        /// while it is toggled off (curModifier 0). When the flash ends, the intensity returns to 0
        /// and the light is disabled again.
        /// </summary>
        void UpdateLightIntensity()
        {
            attachedLight.intensity = defaultLightIntensity * flickerModifier * curModifier + flashModifier;

            if (attachedLight.intensity == 0)
            {
                if (attachedLight.enabled)
                {
                    attachedLight.enabled = false;
                }
            }
            else
            {
                if (!attachedLight.enabled)
                {
                    attachedLight.enabled = true;
                }
            }
        }

        /// <summary>
        /// Linear fade from wherever curModifier is now. The target is set exactly at the end, and
        /// lightIEnu is cleared so that a flicker can start afterwards.
        /// </summary>
        IEnumerator AnimateIntensity(float target = 0.0F, float duration = 0.25F)
        {
            float startVal = curModifier;

            float startTime = Time.time;
            while (Time.time - startTime < duration)
            {
                curModifier = Mathf.Lerp(startVal, target, (Time.time - startTime) / duration);

                UpdateLightIntensity();

                yield return new WaitForEndOfFrame();
            }

            curModifier = target;
            UpdateLightIntensity();

            lightIEnu = null;
            yield break;
        }

        /// <summary>
        /// Does nothing while a fade or another flicker is running; ToggleLight, by contrast,
        /// cancels them.
        /// </summary>
        public void FlickerFlashLight(float duration = 0.7F)
        {
            if (attachedLight && lightIEnu == null)
            {
                lightIEnu = _FlickerLightEffect(duration);
                StartCoroutine(lightIEnu);
            }
        }

        /// <summary>
        /// Each cycle eases the factor toward 0.39 until it is at or below 0.4, clamps it to 0.4,
        /// then eases it toward 1.1 until it reaches 0.999 and clamps it to 1. The effect ends only
        /// at the top of a cycle once time passes duration, so it can run past duration and always
        /// finishes at 1.
        /// </summary>
        IEnumerator _FlickerLightEffect(float duration = .7F)
        {
            bool done = false;
            float time = 0;

            bool up = false;
            bool wait = false;
            float waitTime = 0;

            while (!done)
            {
                // While globally paused, the factor is frozen, but time still grows after the
                // yield below, so a pause counts toward the duration.
                var pauseState = _api.enableGlobalPausing && _api.localPlayer.paused;

                if (pauseState || wait)
                {
                    if (!pauseState && waitTime > 0)
                    {
                        waitTime -= Time.deltaTime;
                    }
                    else if (!pauseState && waitTime <= 0)
                    {
                        wait = false;
                        waitTime = 0;
                    }
                }
                else
                {
                    if (up)
                    {
                        flickerModifier = Mathf.Lerp(flickerModifier, 1.1F, Time.deltaTime * 15);
                    }
                    else
                    {
                        flickerModifier = Mathf.Lerp(flickerModifier, 0.39F, Time.deltaTime * 16);
                    }

                    if (!up && flickerModifier <= 0.4F)
                    {
                        flickerModifier = 0.4F;
                        up = true;
                    }
                    else if (up && flickerModifier >= 0.999F)
                    {
                        flickerModifier = 1.0F;
                        up = false;

                        if (time > duration)
                        {
                            done = true;
                        }
                    }

                    UpdateLightIntensity();
                }

                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }

            yield return new WaitForEndOfFrame();
            UpdateLightIntensity();

            lightIEnu = null;
            yield break;
        }
    }
}

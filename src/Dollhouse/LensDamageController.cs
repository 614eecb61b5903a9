/*
 * Drives damage feedback on a separate lens camera: a color flash, a glitch burst, a staged
 * broken-glass filter and fire particles, each switched by public calls from gameplay code. Start
 * caches the filter components, disables them and records the glitch component's starting
 * strengths for later shocks. Each timed effect runs in a coroutine kept in a field, so a new
 * request stops the previous one of the same kind before starting. Update turns the camera on only
 * while hasDamageEffect reports an enabled filter or an active fire particle object.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// Component added to lens view camera to apply various effects when player
    /// damage occurs
    /// </summary>
    public class LensDamageController : MonoBehaviour
    {
        private Kino.AnalogGlitch glitch;
        public bool isShowingFireDamage => fireParticles.isPlaying;
        /// <summary>
        /// Counts the fire particle object as an effect while it is still active, not only while it
        /// emits, so the camera keeps rendering during the two-second delayed shutdown after fire
        /// is stopped.
        /// </summary>
        public bool hasDamageEffect
        {
            get
            {
                return brokenGlass.enabled || flasher.enabled || glitch.enabled || (fireParticles && fireParticles.gameObject.activeInHierarchy);
            }
        }

        private CameraFilterPack_TV_BrokenGlass brokenGlass;
        private CameraFilterPack_Colors_Adjust_ColorRGB flasher;
        private ParticleSystem fireParticles;
        private float curShatterVal = 0;

        /// <summary>
        /// Glitch strengths read in Start; each shock restarts from these peaks and decays to zero.
        /// </summary>
        private float colorDrift;
        private float horizontalShake;
        private float scanLineJitter;

        /// <summary>
        /// Handles to the running flash, shock and fire shutdown coroutines, kept so a repeat call
        /// can stop the earlier one instead of having two write the same component.
        /// </summary>
        private IEnumerator flashIenu;
        private IEnumerator curShockIenu;
        private IEnumerator fireShutdownIenu;

        private Camera effectCam;

        void Start()
        {
            effectCam = GetComponent<Camera>();
            brokenGlass = GetComponent<CameraFilterPack_TV_BrokenGlass>();
            brokenGlass.enabled = false;
            flasher = GetComponent<CameraFilterPack_Colors_Adjust_ColorRGB>();
            flasher.enabled = false;
            fireParticles = GetComponentInChildren<ParticleSystem>();

            glitch = GetComponentInChildren<Kino.AnalogGlitch>();

            if (glitch)
            {
                colorDrift = glitch.colorDrift;
                horizontalShake = glitch.horizontalShake;
                scanLineJitter = glitch.scanLineJitter;
            }

            glitch.enabled = false;
        }

        void Update()
        {
            // render lens camera view only when there's active damage effects
            // since this comp is in a separate hierarchy than main cam, all
            // post processing is applied regardless of camera culling mask
            if (hasDamageEffect)
            {
                if (!effectCam.enabled)
                    effectCam.enabled = true;
            }
            else
            {
                if (effectCam.enabled)
                    effectCam.enabled = false;
            }
        }

        public void EndingBright(float duration = 5f)
        {
            StartCoroutine(_EndingAnim(duration));
        }

        /// <summary>
        /// Ramps all three channels together from 0 to 1 over animDuration, holds for two seconds,
        /// then runs a one-second white flash that fades to zero and disables the filter. It is not
        /// stored in flashIenu, so Flash calls made meanwhile do not stop it and both write the
        /// filter.
        /// </summary>
        IEnumerator _EndingAnim(float animDuration = 5f)
        {
            flasher.enabled = true;
            if (!flasher)
                yield break;

            float startTime = Time.time;

            while (Time.time - startTime < animDuration)
            {
                var curProgress = Mathfx.Sinerp(0, 1, (Time.time - startTime) / animDuration);
                var curR = Mathf.Lerp(0, 1, curProgress);
                var curG = Mathf.Lerp(0, 1, curProgress);
                var curB = Mathf.Lerp(0, 1, curProgress);
                flasher.Red = curR;
                flasher.Green = curG;
                flasher.Blue = curB;

                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(2f);
            yield return _FlashAnim(1f, 1f, 1f, 1f);
        }

        /// <summary>
        /// Both overloads share flashIenu, so a new flash stops any running flash and restarts from
        /// the new color at full strength.
        /// </summary>
        public void Flash(Color col, float duration = 1f)
        {
            if (flashIenu != null) StopCoroutine(flashIenu);
            flashIenu = _FlashAnim(col.r, col.g, col.b, duration);
            StartCoroutine(flashIenu);
        }

        public void Flash(float duration = 0.1f, float r = 1, float g = 1, float b = 1)
        {
            if (flashIenu != null) StopCoroutine(flashIenu);
            flashIenu = _FlashAnim(r, g, b, duration);
            StartCoroutine(flashIenu);
        }

        /// <summary>
        /// Fades each channel from the given value to zero over animDuration, then zeroes the
        /// channels and disables the filter so hasDamageEffect can drop back to false.
        /// </summary>
        IEnumerator _FlashAnim(float r, float g, float b, float animDuration = 0.1f)
        {
            flasher.enabled = true;
            if (!flasher) yield break;

            float startTime = Time.time;

            while (Time.time - startTime < animDuration)
            {
                var curProgress = Mathfx.Sinerp(0, 1, (Time.time - startTime) / animDuration);
                var curR = Mathf.Lerp(r, 0, curProgress);
                var curG = Mathf.Lerp(g, 0, curProgress);
                var curB = Mathf.Lerp(b, 0, curProgress);
                flasher.Red = curR;
                flasher.Green = curG;
                flasher.Blue = curB;

                yield return new WaitForEndOfFrame();
            }
            flasher.Red = 0f;
            flasher.Green = 0f;
            flasher.Blue = 0f;
            flasher.enabled = false;
        }

        /// <summary>
        /// Pairs a quarter-second reddish flash (1, 0.2, 0.2) with a glitch burst; restarting the
        /// coroutine resets the glitch to full strength even if an earlier shock was still
        /// decaying.
        /// </summary>
        public void Shock()
        {
            Flash(0.25f, 1f, 0.2f, 0.2f);
            if (curShockIenu != null) StopCoroutine(curShockIenu);
            curShockIenu = ShockCoroutine();
            StartCoroutine(curShockIenu);
        }

        IEnumerator ShockCoroutine()
        {
            float startGlitch = Time.time;

            glitch.enabled = true;
            glitch.colorDrift = colorDrift;
            glitch.horizontalShake = horizontalShake;
            glitch.scanLineJitter = scanLineJitter;

            // Lerp toward zero by Time.deltaTime shrinks each value by that fraction per frame,
            // about 1.7 percent at 60 fps, so it never reaches zero alone; once scan line jitter
            // falls under 0.01 all three are zeroed, ending the loop at its next check.
            while (glitch.scanLineJitter > 0)
            {
                glitch.colorDrift = Mathf.Lerp(glitch.colorDrift, 0f, Time.deltaTime);
                glitch.horizontalShake = Mathf.Lerp(glitch.horizontalShake, 0f, Time.deltaTime);
                glitch.scanLineJitter = Mathf.Lerp(glitch.scanLineJitter, 0f, Time.deltaTime);

                if (glitch.scanLineJitter < 0.01f)
                {
                    startGlitch = -1;
                    glitch.colorDrift = 0f;
                    glitch.horizontalShake = 0f;
                    glitch.scanLineJitter = 0f;
                }

                yield return new WaitForEndOfFrame();
            }

            // Disabling the glitch lets hasDamageEffect turn false when nothing else is showing.
            glitch.enabled = false;
            curShockIenu = null;
            yield break;
        }

        public void SetShatterEffect(float value)
        {
            if (brokenGlass != null)
            {
                // Any positive value turns the filter on; zero or negative turns it off, though
                // the stage values below are still written.
                if (value > 0)
                {
                    brokenGlass.enabled = true;
                }
                else
                {
                    brokenGlass.enabled = false;
                }

                curShatterVal = Mathf.Clamp01(value);

                // have 4 endpoints each with different stages of shattering
                // sequentailly activate each
                float firstStageProgress = Mathf.Clamp01(curShatterVal * 4f);
                // Each stage spans a quarter of the range and ramps to full across it. Example:
                // value 0.6 gives stages 1, 1, 0.4 and 0, so Medium and Small are 84, High is 33.6
                // and Big stays 0; only value 1 fills Big to 64.
                brokenGlass.Broken_Medium = firstStageProgress * 84f;
                float secondStageProgress = Mathf.Clamp01((curShatterVal-0.25f) * 4f);
                brokenGlass.Broken_Small = secondStageProgress * 84f;
                float thirdStageProgress = Mathf.Clamp01((curShatterVal-0.5f) * 4f);
                brokenGlass.Broken_High = thirdStageProgress * 84f;
                float fourthStageProgress = Mathf.Clamp01((curShatterVal-0.75f) * 4f);
                brokenGlass.Broken_Big = fourthStageProgress * 64f;
            }
        }

        /// <summary>
        /// Enabling cancels any pending shutdown first, so a fire restarted within the two-second
        /// delay is not hidden by the old coroutine.
        /// </summary>
        public void ToggleFireDamage(bool enabledDamage, bool fastStop = false)
        {
            if (enabledDamage)
            {
                if (fireShutdownIenu != null) StopCoroutine(fireShutdownIenu);
                fireShutdownIenu = null;
                fireParticles.gameObject.SetActive(true);
                fireParticles.Play();
            }
            else
            {
                // Stopping emission lets existing particles finish while the delayed shutdown
                // hides the object after two seconds.
                fireParticles.Stop();
                if (fireShutdownIenu != null) StopCoroutine(fireShutdownIenu);
                fireShutdownIenu = delayedParticleShutdown();
                StartCoroutine(fireShutdownIenu);

                // force remaining particles to be suddenly destroyed
                if (fastStop)
                {
                    // Buffer sized to the system's maximum so GetParticles can return every live
                    // particle; only the first liveCount entries are read and written back.
                    var particles = new ParticleSystem.Particle[fireParticles.main.maxParticles];
                    int liveCount = fireParticles.GetParticles(particles);
                    for (int i = 0; i < liveCount; i++)
                    {
                        // Caps remaining lifetime at half a second so particles die well before
                        // the two-second shutdown deactivates the object.
                        if (particles[i].remainingLifetime > 0.5f)
                        {
                            particles[i].remainingLifetime = 0.5f;
                        }
                    }
                    fireParticles.SetParticles(particles, liveCount);
                }
            }
        }

        IEnumerator delayedParticleShutdown(float duration = 2f)
        {
            yield return new WaitForSeconds(duration);
            fireParticles.gameObject.SetActive(false);
        }

    }
}

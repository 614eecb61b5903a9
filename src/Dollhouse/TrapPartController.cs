using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    // Hazard to kill players, gives hazards cohesion into a single trap providing the animation, audio and damage states.
    public class TrapPartController : MonoBehaviour
    {
        [Header("Timing")]
        [SerializeField, Range(0.1f, 5.0f)] float startDelay = 2.0f;
        [SerializeField, Range(0.1f, 5.0f)] float extendDuration = 0.75f;
        [SerializeField, Range(1.0f, 10.0f)] float retractDuration = 8.0f;
        [SerializeField, Range(1.0f, 20.0f)] float afterRetractWaitDuration = 8.0f;
        [SerializeField, Range(1.0f, 20.0f)] float afterFlashWaitDuration = 8.0f;

        [Header("Audio")]
        [SerializeField] AudioClip extendClip;
        [SerializeField] AudioClip retractClip;
        [SerializeField] AudioClip flashedClip;

        // Support parameters.
        [SerializeField] bool actAsWallWhileExtended;
        [SerializeField] bool autoRetract;
        [SerializeField] bool canKillDuringRetract;
        [SerializeField] string extendTrigger = string.Empty;
        [SerializeField] string retractTrigger = string.Empty;

        // Local stuff.
        private List<BoltEntity> playerEntities = new List<BoltEntity>();
        private List<Renderer> interactiveRenderers = new List<Renderer>();

        private DollhouseAPI _api;
        private Animator checker;
        private AudioSource audioSource;
        private BoxCollider killCollider;

        // Local vars for management
        private bool isExtending;
        private float lastTriggerHit;
        private bool canTriggerKill;
        private bool isRunning;

        private ParticleSystem[] flashParticles;
        private IEnumerator execution;


        /// <summary>
        /// Get our components and collect the interactive renderers.
        /// </summary>
        private void Start() {
			_api = Singleton<DollhouseAPI>.Instance;

            killCollider = GetComponent<BoxCollider>();
            audioSource = GetComponentInChildren<AudioSource>(true);
            checker = GetComponent<Animator>();

            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                if (renderer.gameObject.layer == LayerMask.NameToLayer("Interactive"))
                {
                    interactiveRenderers.Add(renderer);
                }
            }
            // Particles are fetched including inactive children, since they stay hidden until a
            // freeze. Renderers are gathered only from active children on the Interactive layer.
            flashParticles = GetComponentsInChildren<ParticleSystem>(true);
        }


        /// <summary>
        /// Starts running the trap, restarting any execution in progress.
        /// </summary>
        public void Play()
        {
            // This discards any running cycle or freeze and starts over from startDelay.
            isRunning = true;
            if (execution != null) {
                StopCoroutine(execution);
            }
            execution = ExecuteTrap();
            StartCoroutine(execution);
        }


        /// <summary>
        /// Pause with freezeTrap method that resets back to starting position
        /// </summary>
        public void Pause()
        {
            if (execution != null)
            {
                StopCoroutine(execution);
            }
            execution = FreezeTrap();
            StartCoroutine(execution);
            return;
        }

        /// <summary>
        /// Stopping the animation.
        /// </summary>
        public void Stop()
        {
            // This only clears the loop flag. The current pass, including its waits, still
            // finishes unless the object is deactivated.
            isRunning = false;
        }


        /// <summary>
        /// Turn this trap off for now with a flash effect and hide.
        /// </summary>
        private IEnumerator FreezeTrap()
        {
            // No damage is dealt until ExecuteTrap sets this again at its next extend.
            canTriggerKill = false;

            if (audioSource != null && audioSource.enabled && flashedClip)
            {
                audioSource.PlayOneShot(flashedClip);
            }

            StartCoroutine(FlashAnimation(0.75f, 1.0f));
            // On the Ignore Raycast layer, default raycasts skip these renderers until
            // ToggleState(true) at the end of the freeze.
            ToggleState(false);

            foreach (ParticleSystem particle in flashParticles)
            {
                particle.gameObject.SetActive(true);
                particle.Play();
            }

            float startTime = Time.time;
            while (Time.time - startTime < 0.25f)
            {
                if (PauseCheck())
                {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            if (!autoRetract)
            {
                checker.SetTrigger(retractTrigger);
                // The retract sound plays only if the freeze caught the part while extending.
                if (audioSource != null && audioSource.enabled && retractClip && isExtending)
                {
                    audioSource.PlayOneShot(retractClip);
                }
            }

            // Retract runs at double animator speed for half of retractDuration, so with 8 s the
            // frozen part is back in 4 s. The collider goes back to being a trigger, so it no
            // longer blocks as a wall.
            checker.speed = 2;
            killCollider.isTrigger = true;
            startTime = Time.time;
            while (Time.time - startTime < retractDuration / 2)
            {
                if (PauseCheck())
                {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
            checker.speed = 1;

            startTime = Time.time;
            while (Time.time - startTime < afterFlashWaitDuration)
            {
                if (PauseCheck())
                {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            ToggleState(true);

            foreach (ParticleSystem particle in flashParticles)
            {
                particle.gameObject.SetActive(false);
            }

            // The normal cycle resumes from startDelay. It loops only if isRunning is still set.
            yield return ExecuteTrap();
        }


        /// <summary>
        /// Executing the trap's animation with durations.
        /// </summary>
        private IEnumerator ExecuteTrap()
        {

            float startTime = Time.time;
            // While paused, each frame's delta is added to startTime so paused time does not
            // count. A 2 s delay with a 1 s pause in it lasts 3 s. The other waits work the same
            // way.
            while (Time.time - startTime < startDelay)
            {
                if (PauseCheck())
                {
                    startTime += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            while (isRunning) {
                if (extendTrigger == "Drop") {
                    // The collider is lowered by an eighth of the world height: at y = 32 its
                    // center sits 4 units down. Heights above 40 pick the 4 meter drop trigger,
                    // above 30 the 3 meter one, anything lower the 2 meter one.
                    killCollider.center = Vector3.up * -transform.position.y / 8.0f;
                    string dropTrigger = "DTP_AnimTrigger_WallTraps_WallBlades_2MeterDrop";
                    if (transform.position.y > 40) {
                        dropTrigger = "DTP_AnimTrigger_WallTraps_WallBlades_4MeterDrop";
                    } else if (transform.position.y > 30) {
                        dropTrigger = "DTP_AnimTrigger_WallTraps_WallBlades_3MeterDrop";
                    }
                    checker.SetTrigger(dropTrigger);
                } else {
                    checker.SetTrigger(extendTrigger);
                }

                if (audioSource != null && audioSource.enabled && extendClip != null){
                    audioSource.PlayOneShot(extendClip);
                }

                isExtending = true;
                canTriggerKill = true;

                // Check our damage state if were are sitting on the trap for some odd reason.
                DealDamage();

                startTime = Time.time;
                while (Time.time - startTime < extendDuration)
                {
                    // Once no player is inside, killing stops and the collider turns solid, so the
                    // extended part acts as a wall. While a player stays inside it remains a
                    // trigger. A dead local player leaves it a trigger.
                    if (actAsWallWhileExtended)
                    {
                        if (playerEntities.Count == 0 && canTriggerKill){
                            canTriggerKill = false;
                            if (!_api.gameManager.IsDead) {
                                killCollider.isTrigger = false;
                            }
                        }
                    }

                    if (PauseCheck())
                    {
                        startTime += Time.deltaTime;
                    }

                    yield return new WaitForEndOfFrame();
                }

                isExtending = false;
                // With canKillDuringRetract the part keeps hurting through the retract wait.
                if (!canKillDuringRetract)
                {
                    canTriggerKill = false;
                }

                if (!autoRetract)
                {
                    checker.SetTrigger(retractTrigger);
                    if (audioSource != null && audioSource.enabled && retractClip != null)
                    {
                        audioSource.PlayOneShot(retractClip);
                    }
                }

                startTime = Time.time;
                while (Time.time - startTime < retractDuration)
                {
                    if (PauseCheck())
                    {
                        startTime += Time.deltaTime;
                    }

                    yield return new WaitForEndOfFrame();
                }

                // Wall parts become triggers again after retracting. Other parts stop killing here
                // at the latest.
                if (actAsWallWhileExtended)
                {
                    if (!_api.gameManager.IsDead) {
                        killCollider.isTrigger = true;
                    }
                }
                else
                {
                    canTriggerKill = false;
                }

                startTime = Time.time;
                while (Time.time - startTime < afterRetractWaitDuration)
                {
                    if (PauseCheck())
                    {
                        startTime += Time.deltaTime;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        /// <summary>
        /// Creates a flash animation by modifying the emission value.
        /// </summary>
        /// <param name="duration">Seconds to animate for, if not positive do not ease</param>
        /// <returns> IEnumerator with Yield.</returns>
        private IEnumerator FlashAnimation(float duration = 0.2f, float target = 1.0f)
        {
            // Turn on Render
            float curEmission = target;
            foreach (Renderer interactiveRenderer in interactiveRenderers)
            {
                // Accessing material gives each renderer its own instance, so the flash does not
                // change shared materials.
                interactiveRenderer.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }

            float startTime = Time.time;
            while(duration > 0.0f && Time.time - startTime < duration)
            {
                // Hermite Interpolation
                float progress = (Time.time - startTime) / duration;
                curEmission = Mathfx.Hermite(target, 0.0f, progress);

                // Update
                foreach (Renderer interactiveRenderer in interactiveRenderers)
                {
                    interactiveRenderer.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
                }
                yield return new WaitForEndOfFrame();
            }

            curEmission = 0.0f;
            foreach (Renderer interactiveRenderer in interactiveRenderers)
            {
                interactiveRenderer.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }
        }


        /// <summary>
        /// Checks for paused condiitons and updates the animation speed accordingly.
        /// </summary>
        /// <returns> True for whether or not to add time to the level. </returns>
        private bool PauseCheck()
        {
            // Check pausing if it is enganged.
            if(_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                // The animator is frozen while paused and brought back to speed 1 afterwards. Any
                // speed of 1 or more is left as it is.
                if (checker.speed > 0.0f)
                {
                    checker.speed = 0;
                }
                return true;
            }

            if(checker.speed < 1.0f)
            {
                checker.speed = 1;
            }
            return false;
        }


        /// <summary>
        /// Check if a player can be damaged and apply damage if they should be.
        /// </summary>
        private void DealDamage()
        {
            if (!canTriggerKill)
            {
                return;
            }

            // At most one hit per second. The stamp is taken before the pause and player checks,
            // so those calls also start a new one-second window.
            if(Time.time - lastTriggerHit < 1)
            {
                return;
            }
            lastTriggerHit = Time.time;

            // Check pausing if it is enganged.
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                return;
            }

            // Only the local player is damaged. Remote entities in the list are ignored here.
            if (playerEntities.Contains(_api.localPlayerEntity))
            {
                PlayerController.PlayerController player = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();

                // Kill outright in single player when this hit would shatter the lens.
                if (_api.gameManager.IsSinglePlayer && !_api.gameManager.IsDead &&
                    player.state.invLens.shatterVal > 0.80f &&
                    ((player.state.invLens.shatterVal + (1.0f / _api.swarmManager.maxHitsToTheEye)) > 1.0f))
                {
                    _api.LevelKilledEvent.Invoke(DeathType.Explosion);
                    return;
                }

                player.SlowTarget(0.8f, 2);
                // With maxHitsToTheEye 5 the strike amount passed is 0.25.
                player.StruckByAmount(1.0f / (_api.swarmManager.maxHitsToTheEye - 1.0f), Vector3.up, true);
            }
        }


        /// <summary>
        /// Toggles the layer of the interactive renderers between Interactive and Ignore Raycast.
        /// </summary>
        /// <param name="isEnabled">Enables the layer.</param>
        public void ToggleState(bool isEnabled)
        {
            if (isEnabled)
            {
                foreach (Renderer renderer in interactiveRenderers)
                {
                    renderer.gameObject.layer = LayerMask.NameToLayer("Interactive");
                }
            }
            else
            {
                foreach (Renderer renderer in interactiveRenderers)
                {
                    renderer.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                }
            }
        }


        /// <summary>
        /// Add the player booly to a list of players we are checking against the killzone. Do not do this for remotes.
        ///     We cannot get a reliable Owner on a trigger unless the parent holds it, which it will not.
        /// </summary>
        /// <param name="other">Something that has touched us.</param>
        private void OnTriggerEnter(Collider other)
        {
            if(other.gameObject.layer == LayerMask.NameToLayer("Player")){
                BoltEntity entity = other.GetComponentInParent<BoltEntity>();
                // The entity is found through the parents of the touching collider. One entity
                // touching with several colliders is listed once.
                if (entity && !playerEntities.Contains(entity))
                {
                    playerEntities.Add(entity);
                }

                // Entering also tries a hit at once, subject to canTriggerKill and the cooldown.
                DealDamage();
            }
        }


        /// <summary>
        /// Removes the player from a list of players we are checking against the killzone.
        /// </summary>
        /// <param name="other">Something that has exited us.</param>
        private void OnTriggerExit(Collider other)
        {
            if(other.gameObject.layer == LayerMask.NameToLayer("Player")){
                BoltEntity entity = other.GetComponentInParent<BoltEntity>();
                if (entity && playerEntities.Contains(entity))
                {
                    playerEntities.Remove(entity);
                }
            }
        }
    }
}

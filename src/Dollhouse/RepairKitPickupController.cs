/*
 * Networked repair-kit pickup built on Bolt entity state. On attach it registers with the pickup
 * registry, moves under the map root and binds the network transform. On the owner it seeds count
 * and exp; elsewhere the rigidbody is made kinematic so it follows the network transform. Interact
 * checks the player's free kit slots, gives feedback and exp on the controlling machine, and only
 * where the player entity is owned adds the kits and destroys this entity. Focus/Unfocus and
 * GiveAttention/TakeAttention drive the emission glow of the child renderers on the Interactive
 * layer, which Awake collects once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse {
    public class RepairKitPickupController : Bolt.EntityBehaviour<IPickupState> {
        protected DollhouseAPI _api;

        /// <summary>
        /// Copied into state.exp by the owner in Attached; it is granted as exp through the state,
        /// not read here directly.
        /// </summary>
        [SerializeField] [Range(1, 5)] private int worth = 1;
        [SerializeField] private Color glowColor = Color.cyan;
        [SerializeField] [Range(0, 1)] private float maxGlowVal = 0.5f;
        [SerializeField] [Range(0, 1)] private float minGlowVal = 0;

        /// <summary>
        /// Set by DisableInteractivity. It makes Interact and Focus return early, but Unfocus still
        /// runs so a glow can fade out.
        /// </summary>
        private bool _disabled;
        private bool isPulsing;
        /// <summary>
        /// Shared by the focus fade and the pulser: the fade writes it, and the pulser uses it as a
        /// lower bound so a focused kit never dims below the focus glow.
        /// </summary>
        private float curEmission;

        private IEnumerator _lerpIenu;
        private List<Renderer> childRenderers = new List<Renderer>();
        private List<Collider> childColliders = new List<Collider>();
        private float spawnTime = -1;

        private void Awake() {
            _api = Singleton<DollhouseAPI>.Instance;

            curEmission = minGlowVal;

            //only take on those from interactive layer
            childRenderers.Clear();
            // Only children already on the Interactive layer are kept. The same lists are reused
            // to move exactly these objects between the Default and Interactive layers later.
            Renderer[] temp = GetComponentsInChildren<Renderer>();
            foreach (Renderer render in temp)
                if (render.gameObject.layer == LayerMask.NameToLayer("Interactive"))
                    childRenderers.Add(render);
            Collider[] temp2 = GetComponentsInChildren<Collider>();
            foreach (Collider collider in temp2)
                if (collider.gameObject.layer == LayerMask.NameToLayer("Interactive"))
                    childColliders.Add(collider);

        }

        public override void Attached() {
            _api.pickups.RegisterPickup(this);
            transform.SetParent(_api.mapgen.mapRootTransform);

            // Binds the replicated transform to this object after re-parenting, so the map root
            // becomes its parent on every peer.
            state.SetTransforms(state.transform, transform);

            if (!entity.isOwner) {
                Rigidbody rigid = GetComponent<Rigidbody>();
                rigid.isKinematic = true;
            } else {
                state.count = 1;
                state.exp = worth;
            }

            spawnTime = BoltNetwork.Time;
        }

        public override void Detached() {
            _api.pickups.UnregisterPickup(this);
        }

        public void Interact(BoltEntity playerEntity) {
            if (_disabled)
                return;

            IPlayerState unitState = playerEntity.GetState<IPlayerState>();

            int count = state.count;
            //enough space? yes or no
            bool enough = unitState.invLens.numHealthpacks < unitState.invLens.maxHealthpacks;
            if (enough == false) {
                if (playerEntity.hasControl) {
                    _api.UI.hudDisplay.ShowMessageHint("poprepairkitfull");
                    _api.interactionController.PlayCannotPickupSound();
                }
                return;
            }

            // Sound, hint, tutorial and exp run only on the controlling player's machine, so they
            // happen once rather than on every peer.
            if (playerEntity.hasControl) {
                _api.interactionController.PlayPickupSound(Mapgen.PickupType.RepairKit);
                _api.tutorialManager.PlayTargetInteractMessage("repairkit");
                _api.UI.hudDisplay.HideMessageHintLine();
                if (_api.mapgen.isTutorial) {
                    _api.tutorialManager.PlayTutorialSequence("pickUpRepairKit");
                }
                _api.statsManager.AddToExp(state.exp);
            }

            // The inventory write and the entity destroy happen only where the player entity is
            // owned.
            if (!playerEntity.isOwner)
                return;

            // Bonus for character 6: if the Evelyn ability was last used within its
            // effectDuration, the kit counts double. For example, a use 2 s ago with a duration of
            // 5 turns count 1 into 2. A last-use time of zero or less skips the bonus.
            if (unitState.characterID == 6) {
                Ability temp = _api.abilities.GetAbility(CharacterAbilityType.Evelyn);
                float lastUseTime = Helpers.AbilityLastUsedTime(playerEntity, 1);
                if (lastUseTime > 0) {
                    if (BoltNetwork.ServerTime - lastUseTime < temp.effectDuration)
                        count *= 2;
                }
            }

            // Capped at the maximum, so 4 of 5 plus 2 gives 5 and the extra kit is lost.
            unitState.invLens.numHealthpacks = Mathf.Min(unitState.invLens.numHealthpacks + count, unitState.invLens.maxHealthpacks);

            if (_api.gameManager.IsSinglePlayer)
                _api.saveWrapper.pickupsCollected[4] = true;

            // Removes the networked entity; Detached then takes it off the pickup registry.
            BoltNetwork.Destroy(gameObject);
        }

        public void Focus() {
            if (_disabled)
                return;

            _api.UI.hudDisplay.ShowMessageHint("repairkit");
            // Stops any running fade before starting a new one, so two coroutines never write
            // curEmission at once.
            if (_lerpIenu != null)
                StopCoroutine(_lerpIenu);

            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Unfocus() {
            _api.UI.hudDisplay.HideMessageHintLine();

            if (_lerpIenu != null)
                StopCoroutine(_lerpIenu);

            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        /// <summary>
        /// Eases toward the target by deltaTime*5 of the remaining gap each frame. At 60 fps that
        /// is about 8%, so 0 to 0.5 first reaches about 0.042. It stops within 0.01 and snaps to
        /// the exact value. Property blocks tint each renderer without editing the shared
        /// materials.
        /// </summary>
        private IEnumerator LerpMeshEmission(float lerpTarget) {
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

            while (Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);
                foreach (Renderer rend in childRenderers) {
                    rend.GetPropertyBlock(_propBlock);
                    _propBlock.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                    rend.SetPropertyBlock(_propBlock);
                }
                yield return new WaitForEndOfFrame();
            }

            curEmission = lerpTarget;

            foreach (Renderer rend in childRenderers) {
                rend.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                rend.SetPropertyBlock(_propBlock);
            }
            // Clears the handle so the next Focus or Unfocus knows no fade is running.
            _lerpIenu = null;
        }

        public void EnableInteractivity() {
            _disabled = false;
            foreach (Renderer render in childRenderers)
                render.gameObject.layer = LayerMask.NameToLayer("Interactive");
            foreach (Collider collider in childColliders)
                collider.gameObject.layer = LayerMask.NameToLayer("Interactive");
        }

        /// <summary>
        /// Moving the collected children to Default takes them off the Interactive layer.
        /// EnableInteractivity moves the same children back.
        /// </summary>
        public void DisableInteractivity() {
            _disabled = true;
            foreach (Renderer render in childRenderers) {
                render.gameObject.layer = LayerMask.NameToLayer("Default");
            }
            foreach (Collider collider in childColliders) {
                collider.gameObject.layer = LayerMask.NameToLayer("Default");
            }
        }

        /// <summary>
        /// The flag keeps a second pulser from starting. TakeAttention only clears it, and the
        /// running pulser exits at its next loop check.
        /// </summary>
        public void GiveAttention() {
            if (isPulsing)
                return;

            isPulsing = true;
            StartCoroutine(Pulser());
        }

        public void TakeAttention() {
            isPulsing = false;
        }

        private IEnumerator Pulser() {
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

            while (isPulsing) {
                // While the game is paused, the pulser waits each frame without changing the glow.
                if ((_api.enableGlobalPausing) && (_api.localPlayer.paused)) { //PAUSE!
                    yield return new WaitForEndOfFrame();
                } else { //do following
                    // A sine remapped to 0..1 with one cycle per second, scaled to 0..0.125. For
                    // example, Time.time 0.25 gives sin(π/2)=1, so 0.125. It never goes below
                    // curEmission.
                    float curVal = (Mathf.Sin(Time.time * Mathf.PI * 2) + 1) / 2;
                    float emission = Mathf.Max(Mathf.Lerp(0, 0.125f, curVal), curEmission);

                    foreach (Renderer rend in childRenderers) {
                        rend.GetPropertyBlock(_propBlock);
                        _propBlock.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(emission));
                        rend.SetPropertyBlock(_propBlock);
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }
}

/*
 * Networked charge pickup: Attached registers it with the pickup list, parents it under the map
 * root and, on the owning peer, seeds the synchronized count and experience. Interact checks the
 * player's lens inventory, gives local feedback to the controlling player, and lets only the peer
 * owning the player entity add charges and destroy the pickup. Focus, Unfocus and the pulse
 * coroutine all write the emission color of the child renderers collected in Awake, with
 * curEmission as the shared level. The interactivity toggles move those children between layers
 * and set a flag that makes Interact and Focus return early.
 */
using System.Collections;
using System.Collections.Generic;
using Bolt;
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// Component added to lent charge objects to handle distribution and
    /// pickup events
    /// </summary>
    public class LensPickupController : Bolt.EntityBehaviour<IPickupState>
    {
        /// <summary>
        /// Experience value, copied into state.exp by the owner in Attached; the number of charges
        /// granted comes from state.count instead.
        /// </summary>
        [SerializeField]
        [Range(1, 3)]
        private int worth = 1;
        [SerializeField]
        private Color glowColor = Color.cyan;

        [SerializeField]
        [Range(0, 1)]
        private float minGlowVal = 0f;

        [SerializeField]
        [Range(0, 1)]
        private float maxGlowVal = 0.5f;

        /// <summary>
        /// Current glow level shared by the focus lerp and the pulse, so the pulse never draws
        /// dimmer than the focus glow.
        /// </summary>
        private float curEmission;

        private List<Renderer> childRenderers = new List<Renderer>();
        private List<Collider> childColliders = new List<Collider>();
        private float spawnTime = -1;
        private bool _disabled;
        private bool isPulsing;

        // cached refs
        protected DollhouseAPI _api;

        private void Awake()
        {
            _api = Singleton<DollhouseAPI>.Instance;

            curEmission = minGlowVal;

            // Only children on the Interactive layer are tracked, so glow and layer toggles leave
            // other child renderers and colliders alone; each tracked renderer starts at
            // minGlowVal emission.
            childRenderers.Clear();
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                if (r.gameObject.layer == LayerMask.NameToLayer("Interactive"))
                {
                    childRenderers.Add(r);
                    // Renderer.material gives each renderer its own material copy, so glowing one
                    // pickup does not change others sharing the asset.
                    r.material.SetColor(
                        "_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
                }
            }

            Collider[] colliders = GetComponentsInChildren<Collider>();
            foreach (Collider c in colliders)
            {
                if (c.gameObject.layer == LayerMask.NameToLayer("Interactive"))
                {
                    childColliders.Add(c);
                }
            }
        }

        public override void Attached()
        {
            _api.pickups.RegisterPickup(this);

            transform.SetParent(_api.mapgen.mapRootTransform);
            state.SetTransforms(state.transform, transform);

            // Non-owners make the rigidbody kinematic so local physics does not fight the
            // transform synced from the owner's state.
            if (!entity.isOwner)
            {
                var rigidbody = GetComponent<Rigidbody>();
                rigidbody.isKinematic = true;
            }
            else
            {
                state.count = 1;
                state.exp = worth;
            }
        }

        public override void Detached()
        {
            _api.pickups.UnregisterPickup(this);
        }

        public void Interact(BoltEntity playerEntity)
        {
            if (_disabled) return;

            var playerState = playerEntity.GetState<IPlayerState>();
            // Local worth starts from the synced count and may be doubled and then raised by one
            // below. Example: count 1, a recent ability use gives 2, a winning augment roll gives
            // 3; with CurrAmount 4 and MaxAmount 5 the result is capped at 5.
            int worth = state.count;

            // A full inventory stops the pickup here, so it stays in the world.
            bool stillWant = playerState.invLens.CurrAmount < playerState.invLens.MaxAmount;

            // we don't have room to collect
            if (!stillWant)
            {
                if (playerEntity.hasControl)
                {
                    _api.UI.hudDisplay.ShowMessageHint("popchargefull");
                    _api.interactionController.PlayCannotPickupSound();
                }

                return;
            }

            // Sound, tutorial, hint and stats run only on the peer controlling the player, so each
            // is counted once.
            if (playerEntity.hasControl)
            {
                _api.interactionController.PlayPickupSound(PickupType.Charge);
                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("findCharge");
                }

                _api.UI.hudDisplay.HideMessageHintLine();
                _api.statsManager.AddToStat(StatisticType.chargesCollected, 1);
                _api.statsManager.AddToExp(state.exp);
            }

            // always reset wait time, since they still got something
            PlayerController.PlayerController hunter =
                playerEntity.GetComponent<PlayerController.PlayerController>();
            if (hunter)
                hunter.ResetWaitForRecharge();

            // Inventory changes and destruction happen only on the peer owning the player entity;
            // other peers stop after the feedback above.
            if (!playerEntity.isOwner) return;

            // special cases charge worth modification
            if (playerState.characterID == 6)
            {
                // effect: evelyn. doubles charges gets for some time after using her ability
                var ab = _api.abilities.GetAbility(CharacterAbilityType.Evelyn);
                // For character ID 6 the amount doubles while the ability's effect window,
                // measured in server time since its last use, is open; a last use time of zero or
                // less counts as never used.
                float lastUseTime = Helpers.AbilityLastUsedTime(playerEntity, 1);
                if (lastUseTime > 0 && BoltNetwork.ServerTime - lastUseTime < ab.effectDuration)
                {
                    worth *= 2;
                }
            }

            if (Helpers.LoadedAugment(
                playerEntity, PlayerUpgradeType.ChargeAugment,
                (int)ChargeType.EnlightenedAuraOfDiscovery))
            {
                // chance to gain one extra charge from any source
                var r = UnityEngine.Random.Range(0f, 1f);
                // Adds one charge when the roll falls below the configured chance.
                if (r < _api.augments.charges.enlight_pickupChance)
                {
                    worth++;
                }
            }

            // totalPickedUp counts the pickup even when the cap discards part of its worth.
            playerState.invLens.totalPickedUp++;
            playerState.invLens.CurrAmount = 
                Mathf.Min(playerState.invLens.CurrAmount + worth, playerState.invLens.MaxAmount);

            if (_api.gameManager.IsSinglePlayer) {
                _api.saveWrapper.pickupsCollected[(int)PickupType.Charge] = true;
            }
            BoltNetwork.Destroy(gameObject);
        }

        // charge was detected in the player's lens focus.
        // show a hint to the player that we detected charges,
        // and have the material do a subtle "bump" as part of effect.
        IEnumerator _lerpIenu;
        public void Focus()
        {
            if (_disabled) return;

            _api.UI.hudDisplay.ShowMessageHint("lenscharge");

            // Stopping the previous lerp lets Focus and Unfocus interrupt each other mid-fade,
            // continuing from the current curEmission.
            if (_lerpIenu != null) StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Unfocus()
        {
            _api.UI.hudDisplay.HideMessageHintLine();

            if (_lerpIenu != null) StopCoroutine(_lerpIenu);
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        private IEnumerator LerpMeshEmission(float lerpTarget)
        {
            // Each frame closes five times deltaTime of the remaining gap; fading 0 to 0.5 at 60
            // fps the first step adds about 0.04. Within 0.01 of the target it snaps and writes
            // the exact value.
            while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
            {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);
                foreach (Renderer r in childRenderers)
                {
                    r.material.SetColor(
                        "_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                }
                yield return new WaitForEndOfFrame();
            }

            curEmission = lerpTarget;
            foreach (Renderer r in childRenderers)
            {
                r.material.SetColor(
                    "_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
            }

            _lerpIenu = null;
            yield break;
        }

        public void EnableInteractivity()
        {
            _disabled = false;
            foreach (Renderer r in childRenderers)
            {
                r.gameObject.layer = LayerMask.NameToLayer("Interactive");
            }

            foreach (Collider c in childColliders)
            {
                c.gameObject.layer = LayerMask.NameToLayer("Interactive");
            }
        }

        /// <summary>
        /// Moves tracked children to Default and sets the flag that makes Interact and Focus return
        /// early; Unfocus still runs. EnableInteractivity reverses both using the same lists from
        /// Awake.
        /// </summary>
        public void DisableInteractivity()
        {
            _disabled = true;
            foreach (Renderer r in childRenderers)
            {
                r.gameObject.layer = LayerMask.NameToLayer("Default");
            }

            foreach (Collider c in childColliders)
            {
                c.gameObject.layer = LayerMask.NameToLayer("Default");
            }
        }

        /// <summary>
        /// The flag keeps a second Pulser from starting while one runs; TakeAttention only clears
        /// it, and the running Pulser exits at its next check.
        /// </summary>
        public void GiveAttention()
        {
            if (isPulsing)
                return;

            isPulsing = true;
            StartCoroutine(Pulser());
        }

        public void TakeAttention()
        {
            isPulsing = false;
        }

        IEnumerator Pulser()
        {
            while (isPulsing)
            {
                // While the local player is paused under global pausing, the pulse writes nothing
                // but keeps looping.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                // Sine with a one-second period mapped to 0..1, giving an emission between 0 and
                // 0.125; Max keeps a brighter focus glow from being dimmed.
                var curVal = (Mathf.Sin(Time.time * Mathf.PI * 2) + 1) * 0.5f;
                var emission = Mathf.Max(Mathf.Lerp(0, 0.125f, curVal), curEmission);

                foreach (Renderer r in childRenderers)
                {
                    r.material.SetColor(
                        "_EmissionColor", glowColor * Mathf.LinearToGammaSpace(emission));
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }
}

/*
 * Networked essence (bottle) pickup. Once attached, it registers with the shared pickup registry,
 * and the owner fills in the replicated count and exp. Interact refuses when the player's bottle
 * inventory is full; otherwise it plays local feedback and records stats and exp for the
 * controlling client. The owning client then adds the count, possibly boosted by an ability or
 * augment, and destroys the entity. Focus and Unfocus fade the emission of the renderers found in
 * Awake, and Pulser adds a one-second sine pulse floored at that fade. DisableInteractivity moves
 * the found objects off the Interactive layer and makes Interact and Focus return early.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Dollhouse
{

    /// <summary>
    /// The shared IPickupState carries count and exp from the owner's Attached to every client's
    /// Interact.
    /// </summary>
    public class EssenceController : Bolt.EntityBehaviour<IPickupState>
    {

        /// <summary>
        /// The owner copies this into state.exp in Attached, and the player with control receives
        /// it through AddToExp.
        /// </summary>
        [SerializeField]
        [Range(1f, 3f)]
        private int worth = 1;


        [SerializeField]
        private Color glowColor = Color.white;

        /// <summary>
        /// Starting emission in Awake and the target of Unfocus.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float minGlowVal = 0f;

        /// <summary>
        /// Target emission of Focus.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float maxGlowVal = 0.5f;

        protected DollhouseAPI _api;
        /// <summary>
        /// Only children on the Interactive layer at Awake are kept, and the list is never rebuilt
        /// afterwards.
        /// </summary>
        private List<Renderer> childRenderers = new List<Renderer>();
        private List<Collider> childColliders = new List<Collider>();
        /// <summary>
        /// Checked by Interact and Focus, but not by Unfocus, so fading out still works while
        /// disabled.
        /// </summary>
        private bool _disabled = false;
        private bool isPulsing = false;
        /// <summary>
        /// Shared between the fade coroutine, which changes it, and Pulser, which never shows less
        /// than it.
        /// </summary>
        private float curEmission;
        private float spawnTime;
        /// <summary>
        /// Lets a new fade stop the old one, so two fades never fight over curEmission.
        /// </summary>
        IEnumerator _lerpIenu;

        void Awake()
        {
            _api = DollhouseAPI.Instance;
            curEmission = minGlowVal;

            childRenderers.Clear();
            Renderer[] rens = GetComponentsInChildren<Renderer>();
            for (int r = 0; r < rens.Length; r++)
            {
                if (rens[r].gameObject.layer == LayerMask.NameToLayer("Interactive"))
                {
                    childRenderers.Add(rens[r]);
                    // Accessing material makes a per-renderer copy, so this starting emission and
                    // later changes stay on this pickup.
                    rens[r].material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                }
            }

            Collider[] cols = GetComponentsInChildren<Collider>();
            for (int c = 0; c < cols.Length; c++)
            {
                if (cols[c].gameObject.layer == LayerMask.NameToLayer("Interactive"))
                {
                    childColliders.Add(cols[c]);
                }
            }
        }

        /// <summary>
        /// Called when the entity joins the network session. It binds the replicated transform,
        /// reparents under the map root and registers with the pickup registry.
        /// </summary>
        public override void Attached()
        {
            _api.pickups.RegisterPickup(this);
            state.SetTransforms(state.transform, transform);
            transform.SetParent(_api.mapgen.mapRootTransform);

            // A kinematic Rigidbody on non-owners keeps local physics from moving an object whose
            // transform follows the replicated state.
            if (!entity.isOwner)
            {
                Rigidbody rb = GetComponent<Rigidbody>();
                rb.isKinematic = true;
            }
            else
            {
                // The owner alone sets the replicated count to one and exp to worth.
                state.count = 1;
                state.exp = worth;
            }

            // note time spawned
            spawnTime = BoltNetwork.Time;
        }

        public override void Detached()
        {
            _api.pickups.UnregisterPickup(this);
        }

        /// <summary>
        /// The order matters: the room check, then feedback on the controlling client, then the
        /// inventory change and destroy on the owning client. A player who is both does all three.
        /// </summary>
        public void Interact(BoltEntity playerEntity)
        {
            if (_disabled) return;

            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            int count = state.count;

            // play cannot pick up sound
            bool hasRoom = (playerState.invBottles.CurrAmount < playerState.invBottles.MaxAmount);
            // The check is only CurrAmount below MaxAmount, so 4 of 5 passes even if the boosted
            // count is larger.
            if (!hasRoom)
            {
                if (playerEntity.hasControl)
                {
                    _api.UI.hudDisplay.ShowMessageHint("popstockfull");
                    _api.interactionController.PlayCannotPickupSound();
                }
                return;
            }

            if (playerEntity.hasControl)
            {
                _api.interactionController.PlayPickupSound(Mapgen.PickupType.Bottle);

                _api.statsManager.AddToStat(StatisticType.bottlesCollected, 1);
                _api.tutorialManager.PlayTargetInteractMessage("essence");
                _api.UI.hudDisplay.HideMessageHintLine();
                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("findBottles");
                }

                _api.statsManager.AddToExp(state.exp);
            }

            // only owning client does inventory +
            if (!playerEntity.isOwner) return;

            playerState.invBottles.totalPickedUp++;
            if (playerState.characterID == 6)
            {
                Ability ability = _api.abilities.GetAbility(CharacterAbilityType.Evelyn);
                float abilityUseTime = Helpers.AbilityLastUsedTime(playerEntity, 1);
                // The ability counts when it has a use time above zero and less than
                // effectDuration has passed since. For example, a use at 50 with duration 8 is
                // still active at 57, so count goes from 1 to 2.
                if (abilityUseTime > 0 && BoltNetwork.ServerTime - abilityUseTime < ability.effectDuration)
                {
                    count *= 2;
                }
            }
            if (Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.BottleAugment, 1))
            {
                float aromasRoll = UnityEngine.Random.Range(0f, 1f);
                // A single random roll. If it is below aromas_pickupChance, one extra bottle is
                // added on top of any doubling.
                if (aromasRoll < _api.augments.bottles.aromas_pickupChance)
                {
                    count += 1;
                }
            }
            // For example, CurrAmount 3, MaxAmount 4 and count 3 gives min(6, 4) = 4, and the rest
            // is lost.
            playerState.invBottles.CurrAmount = Mathf.Min(playerState.invBottles.CurrAmount + count, playerState.invBottles.MaxAmount);


            if (_api.gameManager.IsSinglePlayer)
            {
                _api.saveWrapper.pickupsCollected[5] = true;
            }
            // Only the owning client reaches this, so the networked entity is destroyed once, by
            // its owner.
            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Any running fade is stopped and a new one starts from the current curEmission toward
        /// maxGlowVal.
        /// </summary>
        public void Focus()
        {
            if (_disabled) return;

            _api.UI.hudDisplay.ShowMessageHint("essence");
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

        /// <summary>
        /// An ease-out: each frame closes Time.deltaTime * 5 of the remaining gap, which is 0.1 at
        /// 50 fps, until within 0.01 of the target.
        /// </summary>
        IEnumerator LerpMeshEmission(float lerpTarget)
        {
            while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
            {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);
                for (int i = 0; i < childRenderers.Count; i++)
                {
                    childRenderers[i].material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                }
                yield return new WaitForEndOfFrame();
            }
            // Final snap, so the resting emission equals the target exactly.
            curEmission = lerpTarget;
            for (int i = 0; i < childRenderers.Count; i++)
            {
                childRenderers[i].material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
            }
            _lerpIenu = null;

            yield break;
        }

        public void EnableInteractivity()
        {
            _disabled = false;
            // change layer to interactive
            for (int r = 0; r < childRenderers.Count; r++)
            {
                childRenderers[r].gameObject.layer = LayerMask.NameToLayer("Interactive");
            }
            for (int c = 0; c < childColliders.Count; c++)
            {
                childColliders[c].gameObject.layer = LayerMask.NameToLayer("Interactive");
            }
        }

        /// <summary>
        /// Moves the stored children to Default and sets _disabled. EnableInteractivity reverses it
        /// using the same lists from Awake.
        /// </summary>
        public void DisableInteractivity()
        {
            _disabled = true;
            // change layer to default
            for (int r = 0; r < childRenderers.Count; r++)
            {
                childRenderers[r].gameObject.layer = LayerMask.NameToLayer("Default");
            }
            for (int c = 0; c < childColliders.Count; c++)
            {
                childColliders[c].gameObject.layer = LayerMask.NameToLayer("Default");
            }
        }

        /// <summary>
        /// Starts Pulser only if none is flagged as running. TakeAttention stops it by clearing
        /// isPulsing.
        /// </summary>
        public void GiveAttention()
        {
            if (isPulsing) return;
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
                // Paused frames skip the update, leaving the last emission in place.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    // Sine with a one-second period mapped to 0 through 1. It is 0.5 at whole
                    // seconds, 1 at a quarter past and 0 at three quarters.
                    float curVal = (Mathf.Sin(Time.time * Mathf.PI * 2f) + 1f) / 2f;
                    // The pulse rises at most to 0.125 and never below curEmission, so the focus
                    // glow stays visible while pulsing.
                    float emission = Mathf.Max(Mathf.Lerp(0f, 0.125f, curVal), curEmission);
                    for (int i = 0; i < childRenderers.Count; i++)
                    {
                        childRenderers[i].material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(emission));
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
        }

    }

}

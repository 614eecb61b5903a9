/*
 * Networked key pickup. When attached, it registers with the shared pickup registry, and the owner
 * writes the replicated count and exp. Interact rejects a player whose key inventory is full;
 * otherwise it gives the controlling client sound, tutorial, hint, stats and exp. The owning
 * client then adds a count that an ability and two augments can each raise, clamps it, and
 * destroys the entity. Focus and Unfocus drive an emission fade on the renderers collected in
 * Awake, and Pulser overlays a sine pulse floored at that fade. Enable/DisableInteractivity
 * relayer the collected objects and switch Interact and Focus on and off.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// IPickupState holds count and exp. The owner sets them in Attached, and Interact reads them
    /// on the client that runs it.
    /// </summary>
    public class Key : Bolt.EntityBehaviour<IPickupState>
    {

        /// <summary>
        /// Copied into state.exp by the owner, and added to the controlling player's exp when the
        /// key is picked up.
        /// </summary>
        [SerializeField]
        [Range(1f, 3f)]
        private int worth = 1;


        [SerializeField]
        private Color glowColor = Color.white;

        [SerializeField]
        [Range(0f, 1f)]
        private float minGlowVal = 0f;

        [SerializeField]
        [Range(0f, 1f)]
        private float maxGlowVal = 0.5f;

        protected DollhouseAPI _api;
        /// <summary>
        /// Gathered in Awake from the Interactive layer. Later layer changes do not refill it, so
        /// relayering always acts on the original set.
        /// </summary>
        private List<Renderer> childRenderers = new List<Renderer>();
        private List<Collider> childColliders = new List<Collider>();
        /// <summary>
        /// When true, Interact and Focus do nothing. Unfocus ignores it so a glow can still fade.
        /// </summary>
        private bool _disabled = false;
        private bool isPulsing = false;
        /// <summary>
        /// Fade level that LerpMeshEmission animates and Pulser uses as its lower bound.
        /// </summary>
        private float curEmission;
        private float spawnTime;
        /// <summary>
        /// Lets Focus and Unfocus cancel the fade in progress before starting the next.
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
                    // Renderer.material instantiates a per-renderer material, so emission set here
                    // and later affects only this key.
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
        /// Called on network attach. It registers with the pickup registry, binds the replicated
        /// transform and moves the key under the map root.
        /// </summary>
        public override void Attached()
        {
            _api.pickups.RegisterPickup(this);
            state.SetTransforms(state.transform, transform);
            transform.SetParent(_api.mapgen.mapRootTransform);

            // Non-owner copies turn kinematic so their physics does not fight the transform
            // replicated from the owner.
            if (!entity.isOwner)
            {
                Rigidbody rb = GetComponent<Rigidbody>();
                rb.isKinematic = true;
            }
            else
            {
                // Only the owner writes state: one key per pickup and exp from worth.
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
        /// Feedback and stats happen on the controlling client, and the inventory change and
        /// destroy happen on the owning client. Both are skipped when there is no room.
        /// </summary>
        public void Interact(BoltEntity playerEntity)
        {
            if (_disabled) return;

            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            int count = state.count;

            // play cannot pick up sound
            bool hasRoom = (playerState.invKeys.CurrAmount < playerState.invKeys.MaxAmount);
            // Room means CurrAmount is below MaxAmount. Bonuses added later may overshoot and are
            // clamped at the end.
            if (!hasRoom)
            {
                if (playerEntity.hasControl)
                {
                    _api.UI.hudDisplay.ShowMessageHint("popkeyfull");
                    _api.interactionController.PlayCannotPickupSound();
                }
                return;
            }

            if (playerEntity.hasControl)
            {
                _api.interactionController.PlayPickupSound(Mapgen.PickupType.Key);
                _api.tutorialManager.PlayTargetInteractMessage("key");
                _api.UI.hudDisplay.HideMessageHintLine();
                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("findKey");
                }

                _api.statsManager.AddToStat(StatisticType.keysCollected, 1);
                _api.statsManager.AddToExp(state.exp);
            }

            // only owning client does inventory +
            if (!playerEntity.isOwner) return;

            playerState.invKeys.totalPickedUp++;
            if (playerState.characterID == 6)
            {
                Ability ability = _api.abilities.GetAbility(CharacterAbilityType.Evelyn);
                float abilityUseTime = Helpers.AbilityLastUsedTime(playerEntity, 1);
                // Active when the ability has a use time above zero and less than effectDuration
                // has elapsed. For example, a use at 200 with duration 5 doubles a pickup at 203.
                if (abilityUseTime > 0 && BoltNetwork.ServerTime - abilityUseTime < ability.effectDuration)
                {
                    count *= 2;
                }
            }
            if (Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.KeyAugment, 0))
            {
                // totalPickedUp was already incremented above. With ironPick_bonusSpacing 3, the
                // 3rd, 6th and 9th keys each add one extra.
                int count_b = playerState.invKeys.totalPickedUp % _api.augments.keys.ironPick_bonusSpacing;
                if (count_b == 0)
                {
                    count += 1;
                }
            }
            if (Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.KeyAugment, 2))
            {
                // A random roll below spares_pickupChance adds one more. All bonuses can stack: 1
                // doubles to 2, ironPick makes 3, spares makes 4.
                float sparesRoll = UnityEngine.Random.Range(0f, 1f);
                if (sparesRoll < _api.augments.keys.spares_pickupChance)
                {
                    count += 1;
                }
            }
            // For example, CurrAmount 2, MaxAmount 3 and count 4 gives min(6, 3) = 3.
            playerState.invKeys.CurrAmount = Mathf.Min(playerState.invKeys.CurrAmount + count, playerState.invKeys.MaxAmount);


            if (_api.gameManager.IsSinglePlayer)
            {
                _api.saveWrapper.pickupsCollected[3] = true;
            }
            // Only the owning path reaches this, so the owner alone destroys the networked key.
            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Cancels any running fade and eases from the current curEmission up to maxGlowVal.
        /// </summary>
        public void Focus()
        {
            if (_disabled) return;

            _api.UI.hudDisplay.ShowMessageHint("key");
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
        /// Closes Time.deltaTime * 5 of the gap per frame, for example a tenth at 50 fps, stopping
        /// once within 0.01.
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
            // Snaps to the target so the resting glow is exact.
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
        /// Moves the collected children to Default and blocks Interact and Focus.
        /// EnableInteractivity restores the same objects.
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
        /// Prevents a second Pulser while isPulsing is set. TakeAttention ends the loop by clearing
        /// the flag.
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
                // Paused frames only wait, so the emission holds its last value.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    // One-second sine mapped to 0 through 1. It peaks at Time.time 0.25 and
                    // bottoms out at 0.75.
                    float curVal = (Mathf.Sin(Time.time * Mathf.PI * 2f) + 1f) / 2f;
                    // The pulse reaches at most 0.125 and is floored at curEmission, so a stronger
                    // focus glow hides it.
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

/*
 * Networked chalk pickup. When attached, it registers itself with the shared pickup registry, and
 * the owner fills in the replicated count and exp. On Interact it checks the player's chalk
 * inventory for room and gives sound, hints, stats and exp to the controlling client. The owning
 * client then adds a possibly boosted count and destroys the entity. Focus and Unfocus fade an
 * emission glow on the renderers gathered in Awake, and GiveAttention runs a sine pulse that never
 * drops below that fade, because both coroutines read curEmission. Enable/DisableInteractivity
 * move those same gathered objects between layers and gate Interact and Focus.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Dollhouse
{

    /// <summary>
    /// The owner writes count and exp into the shared IPickupState in Attached, and Interact reads
    /// them back on whichever client runs it.
    /// </summary>
    public class Chalk : Bolt.EntityBehaviour<IPickupState>
    {

        /// <summary>
        /// The owner copies this into state.exp, and it is granted as exp to the stats of the
        /// player with control when they pick the chalk up.
        /// </summary>
        [SerializeField]
        [Range(1f, 3f)]
        private int worth = 1;


        [SerializeField]
        private Color glowColor = Color.white;

        /// <summary>
        /// Emission level that Awake starts from and that Unfocus fades back to.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float minGlowVal = 0f;

        /// <summary>
        /// Emission level that Focus fades toward.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float maxGlowVal = 0.5f;

        protected DollhouseAPI _api;
        /// <summary>
        /// Built once in Awake from the children on the Interactive layer. Later layer changes move
        /// these same objects but never rebuild the lists.
        /// </summary>
        private List<Renderer> childRenderers = new List<Renderer>();
        private List<Collider> childColliders = new List<Collider>();
        /// <summary>
        /// Makes Interact and Focus return at once. Unfocus does not check it, so an existing glow
        /// can still fade out.
        /// </summary>
        private bool _disabled = false;
        private bool isPulsing = false;
        /// <summary>
        /// Current fade level. LerpMeshEmission writes it and Pulser uses it as a floor.
        /// </summary>
        private float curEmission;
        private float spawnTime;
        /// <summary>
        /// Holds the running fade so the next Focus or Unfocus can stop it before starting another.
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
                    // Renderer.material gives each renderer its own material instance, so the
                    // emission set here does not change other objects that share the asset.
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
        /// Called when the entity joins the network session. It registers with the pickup registry,
        /// reparents under the map root and binds the replicated transform to this transform.
        /// </summary>
        public override void Attached()
        {
            _api.pickups.RegisterPickup(this);

            transform.SetParent(_api.mapgen.mapRootTransform);
            state.SetTransforms(state.transform, transform);

            // Copies that do not own the entity make their Rigidbody kinematic, so local physics
            // does not push around an object whose transform comes from the replicated state.
            if (!entity.isOwner)
            {
                Rigidbody rb = GetComponent<Rigidbody>();
                rb.isKinematic = true;
            }
            else
            {
                // Only the owner writes the replicated values: one item per pickup, and exp taken
                // from worth.
                state.count = 1;
                state.exp = worth;
            }

            // note time spawned
            spawnTime = BoltNetwork.Time;
        }

        /// <summary>
        /// Balances the RegisterPickup call made in Attached.
        /// </summary>
        public override void Detached()
        {
            _api.pickups.UnregisterPickup(this);
        }

        /// <summary>
        /// A full inventory stops everything: feedback, stats and inventory change. Otherwise the
        /// controlling client gets sound, hints, stats and exp, and the owning client then changes
        /// the inventory and destroys the entity.
        /// </summary>
        public void Interact(BoltEntity playerEntity)
        {
            if (_disabled) return;

            IPlayerState playerState = playerEntity.GetState<IPlayerState>();
            int count = state.count;

            // play cannot pick up sound
            bool hasRoom = (playerState.invChalks.CurrAmount < playerState.invChalks.MaxAmount);
            // Room only means CurrAmount is below MaxAmount, so a boosted count can exceed the gap
            // and is clamped further down.
            if (!hasRoom)
            {
                if (playerEntity.hasControl)
                {
                    _api.UI.hudDisplay.ShowMessageHint("popchalkfull");
                    _api.interactionController.PlayCannotPickupSound();
                }
                return;
            }

            if (playerEntity.hasControl)
            {
                _api.interactionController.PlayPickupSound(Mapgen.PickupType.Chalk);

                _api.statsManager.AddToStat(StatisticType.chalksCollected, 1);
                _api.tutorialManager.PlayTargetInteractMessage("chalk");
                _api.UI.hudDisplay.HideMessageHintLine();
                if (_api.mapgen.isTutorial)
                {
                    _api.tutorialManager.PlayTutorialSequence("findChalk");
                }

                _api.statsManager.AddToExp(state.exp);
            }

            // only owning client does inventory +
            if (!playerEntity.isOwner) return;

            playerState.invChalks.totalPickedUp++;
            if (playerState.characterID == 6)
            {
                Ability ability = _api.abilities.GetAbility(CharacterAbilityType.Evelyn);
                float abilityUseTime = Helpers.AbilityLastUsedTime(playerEntity, 1);
                // The ability must have a use time above zero and have been used less than
                // effectDuration ago. For example, used at 100 with duration 10, a pickup at 105
                // doubles count from 1 to 2.
                if (abilityUseTime > 0 && BoltNetwork.ServerTime - abilityUseTime < ability.effectDuration)
                {
                    count *= 2;
                }
            }
            if (Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.ChalkAugment, 2))
            {
                float aromasRoll = UnityEngine.Random.Range(0f, 1f);
                // One roll per pickup. A roll under variety_pickupChance adds one more item after
                // any doubling.
                if (aromasRoll < _api.augments.chalks.variety_pickupChance)
                {
                    count += 1;
                }
            }
            // Clamped to MaxAmount. For example, CurrAmount 4, MaxAmount 5 and a count of 3 gives
            // min(7, 5) = 5, and the extra is dropped.
            playerState.invChalks.CurrAmount = Mathf.Min(playerState.invChalks.CurrAmount + count, playerState.invChalks.MaxAmount);


            if (_api.gameManager.IsSinglePlayer)
            {
                _api.saveWrapper.pickupsCollected[0] = true;
            }
            // Reached only on the owning client's path, so only the owner destroys the networked
            // entity.
            BoltNetwork.Destroy(gameObject);
        }

        /// <summary>
        /// Restarts the fade from the current curEmission, so an Unfocus followed quickly by a
        /// Focus reverses smoothly instead of jumping.
        /// </summary>
        public void Focus()
        {
            if (_disabled) return;

            _api.UI.hudDisplay.ShowMessageHint("chalk");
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
        /// Each frame curEmission moves by Time.deltaTime * 5 of the remaining gap. At 50 fps that
        /// is 0.1, so going from 0 toward 0.5 it reads 0.05, then 0.095, and it stops once within
        /// 0.01.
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

            // Snaps to the exact target so the glow does not rest up to 0.01 away from it.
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
        /// Moves the gathered children to Default. Because the lists came from the Interactive
        /// layer in Awake, EnableInteractivity can still restore exactly these objects.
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
        /// The isPulsing guard keeps a second Pulser from starting. TakeAttention only clears the
        /// flag, and the loop exits at its next check.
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
                // While paused the loop only waits a frame, so the last emission stays on screen.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    // A sine with a one-second period mapped to the range 0 to 1. At Time.time
                    // 0.25 it is 1, and at 0.75 it is 0.
                    float curVal = (Mathf.Sin(Time.time * Mathf.PI * 2f) + 1f) / 2f;
                    // The pulse peaks at 0.125 and is floored at curEmission, so while focused at
                    // 0.5 the focus glow wins and the pulse is hidden.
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

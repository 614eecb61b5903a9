/*
 * Base component for one ability, tracking for each player entity whether the effect is running
 * and whether the ability is selected. Its duration comes from upgrade data for this ability's
 * code and character ID. EffectOn marks a player as running and plays the sound: the full source
 * on the controlling client, or a one-shot on the player's voice source elsewhere. EffectOff
 * clears the mark and stops the sound only on the controlling client. CanIUse refuses while a
 * timed effect is still inside its duration. Setup and CleanUp reset both sets, and subclasses
 * override the virtual hooks.
 */
using Dollhouse.AI;
using Dollhouse.PlayerController;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    public class Ability : MonoBehaviour
    {
        [Header("Common Ability Variables")]
        public BasicAbilityType abilityCode;
        /// <summary>
        /// Left at −1 for abilities that are not character-specific; it is passed to the upgrade
        /// lookup as is.
        /// </summary>
        public int characterID = -1;
        public bool isMonster;
        public bool isAimable;
        [Range(-1, 7)]
        public int animationID = -1;
        [SerializeField]
        protected AudioSource soundEffect;
        [SerializeField]
        private AudioClip cannotUseClip;

        public float effectDuration
        {
            get
            {
                // _api is assigned in Start, so reading this earlier has no API to query.
                PlayerUpgradeData ability = _api.upgradeData.GetAbilityFromID((int)abilityCode, characterID);
                // With no upgrade entry the duration is 0, which CanIUse treats as always usable.
                if (ability == null)
                    return 0f;

                return ability.effectDuration;
            }
        }
        protected DollhouseAPI _api;
        protected HashSet<BoltEntity> isRunning = new HashSet<BoltEntity>();
        protected HashSet<BoltEntity> isSelected = new HashSet<BoltEntity>();

        public bool IsSelected(BoltEntity playerEntity)
        {
            return isSelected.Contains(playerEntity);
        }

        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            if (!soundEffect)
                soundEffect = GetComponentInChildren<AudioSource>();
        }

        public bool IsActive(BoltEntity playerEntity)
        {
            // Pass abilities rely only on the running set, which their own coroutine clears.
            if(abilityCode == BasicAbilityType.Pass)
            {
                return isRunning.Contains(playerEntity);
            }

            // We need to figure out which ability this is referring to.
            IPlayerState pState = playerEntity.GetState<IPlayerState>();
            // Only the first loaded slot holding this ability's code decides the answer, either
            // way.
            for(int i =  0; i < pState.invBottles.abilityLoadedCount; i++)
            {
                int abilityID = pState.invBottles.abilityIDs[i];
                // Active means used (−1 marks never used), still within the duration and marked
                // running; used at 100 with duration 5, it is active at 103 and not at 106.
                if(abilityID == (int) abilityCode && pState.invBottles.abilityLastUseTime[i] != -1f && (BoltNetwork.ServerTime - pState.invBottles.abilityLastUseTime[i]) < effectDuration && isRunning.Contains(playerEntity))
                {
                    return true;
                }
                else if (abilityID == (int)abilityCode)
                {
                    return false;
                }
            }

            return false;
        }

        public virtual void Setup()
        {
            isRunning.Clear();
            isSelected.Clear();
        }

        public virtual void CleanUp()
        {
            isRunning.Clear();
            isSelected.Clear();
            if (soundEffect != null)
                soundEffect.Stop();
        }
        
        public virtual void Select(BoltEntity playerEntity)
        {
            if (!isSelected.Contains(playerEntity))
                isSelected.Add(playerEntity);
        }

        public virtual void Deselect(BoltEntity playerEntity)
        {
            if (isSelected.Contains(playerEntity))
                isSelected.Remove(playerEntity);
        }


        public virtual void Register(BoltEntity playerEntity) { }

        public virtual void Unregister(BoltEntity playerEntity) { }
        public virtual void CannotUseEffect()
        {
            if (soundEffect && cannotUseClip)
                soundEffect.PlayOneShot(cannotUseClip, 1f);
        }
        public virtual bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();

            // Instant abilities have no running window to wait out.
            if (effectDuration == 0f)
                return true;

            return !IsActive(playerEntity);
        }

        public virtual void EffectOn(BoltEntity playerEntity)
        {
            if (!isRunning.Contains(playerEntity))
                isRunning.Add(playerEntity);

            // The controlling client hears the full source, while other copies play the clip once
            // through the player's voice source.
            if (playerEntity.hasControl)
            {
                if (soundEffect != null)
                    soundEffect.Play();
            }
            else
            {
                var pControl = playerEntity.GetComponent<PlayerController.PlayerController>();
                if (soundEffect && soundEffect.clip && pControl)
                    pControl.voiceSource.PlayOneShot(soundEffect.clip);
            }
        }

        public virtual void EffectOff(BoltEntity playerEntity)
        {
            if (isRunning.Contains(playerEntity))
                isRunning.Remove(playerEntity);

            // Only the controlling client started the full source, so only it stops it.
            if (!playerEntity.hasControl)
                return;

            if (soundEffect != null)
                soundEffect.Stop();
        }
    }
}

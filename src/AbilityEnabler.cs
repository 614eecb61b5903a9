/*
 * Gathers every Ability component under this object at start and files each one into one of three
 * lookup tables: monster abilities by ability code, character-specific abilities by character ID,
 * and all others by ability code. It also publishes itself on the shared API singleton. Player
 * entities are registered and unregistered with each active child ability, which also creates or
 * drops their cooldown multiplier and refund flag. Queries find the ability in a player's focused
 * bottle slot, test whether it can be used, and run its effect. Cooldown and use cost start from
 * upgrade data and are then adjusted by character rules, enhancements, augments, the refund flag
 * and the per-entity multiplier.
 */
using Bolt;
using Dollhouse;
using Dollhouse.AI;
using Dollhouse.PlayerController;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilityEnabler : MonoBehaviour
{ //script on the ability manager
    /// <summary>
    /// Keyed by the integer value of BasicAbilityType; never holds CharacterSpecific entries or
    /// monster abilities.
    /// </summary>
    private Dictionary<int, Ability> basicAbilities = new Dictionary<int, Ability>();
    /// <summary>
    /// Keyed by the ability's characterID, so there is at most one character-specific ability per
    /// character.
    /// </summary>
    private Dictionary<int, Ability> characterAbilities = new Dictionary<int, Ability>();
    private Dictionary<int, Ability> monsterAbilities = new Dictionary<int, Ability>();

    [HideInInspector]
    public Dollhouse.AbilitySightSwap sightSwap;

    private DollhouseAPI _api;
    /// <summary>
    /// Players in this set pay one less charge per use; see GetFinalUseCost and SetRefunding.
    /// </summary>
    HashSet<BoltEntity> isRefunding = new HashSet<BoltEntity>();
    /// <summary>
    /// Per-player multiplier applied last in GetFinalCooldown; it is set to 1 on registration and
    /// can be replaced through UpdateCooldownModifier.
    /// </summary>
    Dictionary<BoltEntity, float> cooldownModifier = new Dictionary<BoltEntity, float>();

    [SerializeField]
    private AudioClip generalCannotUseClip;

    [SerializeField]
    private AudioSource generalAbilitySource;

    private void Start()
    {
        // Other code reaches this component through _api.abilities, so that assignment must happen
        // before anything asks for an ability.
        _api = Singleton<DollhouseAPI>.Instance;
        _api.abilities = this;
        if (!generalAbilitySource)
            generalAbilitySource = GetComponent<AudioSource>();
        if (!generalAbilitySource)
            generalAbilitySource = gameObject.AddComponent<AudioSource>();
        sightSwap = GetComponentInChildren<Dollhouse.AbilitySightSwap>(true);
        // Passing true includes inactive children, so disabled ability objects are still indexed;
        // the register, setup and cleanup passes below omit it and reach only active ones.
        Ability[] abilities = GetComponentsInChildren<Ability>(true);
        foreach (Ability ability in abilities)
        {
            if (ability.isMonster)
            {
                // When two abilities share a key, the first one found is kept and the later one is
                // only logged.
                if (monsterAbilities.ContainsKey((int)ability.abilityCode))
                    Debug.LogError($"Already contains monster ability for this code! Conflicted name: {ability.name} vs. {monsterAbilities[(int)ability.abilityCode].name}", ability.gameObject);
                else
                    monsterAbilities[(int)ability.abilityCode] = ability;
                // Monster abilities are filed by code alone, even when their code is
                // CharacterSpecific.
                continue;
            }
            if (ability.abilityCode == BasicAbilityType.CharacterSpecific)
            {
                if (characterAbilities.ContainsKey(ability.characterID))
                    Debug.LogError($"Already contains ability for this code! {ability.characterID}, conflicted name: {ability.name} vs. {characterAbilities[ability.characterID].name}", ability.gameObject);
                else
                    characterAbilities[ability.characterID] = ability;
            }
            else
            {
                if (basicAbilities.ContainsKey((int)ability.abilityCode))
                    Debug.LogError($"Already contains ability for this code! {ability.abilityCode}, conflicted name: {ability.name} vs. {basicAbilities[(int)ability.abilityCode].name}", ability.gameObject);
                else
                    basicAbilities[(int)ability.abilityCode] = ability;
            }
        }
    }


    public void RegisterEntity(BoltEntity playerEntity)
    {
        Ability[] abilities = GetComponentsInChildren<Ability>();
        foreach (Ability ability in abilities)
            ability.Register(playerEntity);
        cooldownModifier[playerEntity] = 1f;
    }

    public void UnregisterEntity(BoltEntity playerEntity)
    {
        Ability[] abilities = GetComponentsInChildren<Ability>();
        foreach (Ability ability in abilities)
            ability.Unregister(playerEntity);
        cooldownModifier.Remove(playerEntity);
        if (isRefunding.Contains(playerEntity))
            isRefunding.Remove(playerEntity);
    }

    public void Setup()
    {
        Ability[] abilities = GetComponentsInChildren<Ability>();
        foreach (Ability ability in abilities)
            ability.Setup();
    }

    public void CleanUp()
    {
        Ability[] abilities = GetComponentsInChildren<Ability>();
        foreach (Ability ability in abilities)
            ability.CleanUp();
    }

    /// <summary>
    /// characterID matters only when abilityID is CharacterSpecific; for example
    /// GetAbility(CharacterSpecific, 3) reads characterAbilities[3]. A monster ID that is missing
    /// falls through to the final null without checking the other tables.
    /// </summary>
    public Ability GetAbility(int abilityID, int characterID = -1, bool isMonster = false)
    {
        if(isMonster)
        {
            if (monsterAbilities.ContainsKey(abilityID))
                return monsterAbilities[abilityID];
        }
        else if(abilityID == (int) BasicAbilityType.CharacterSpecific)
        {
            if (characterAbilities.ContainsKey(characterID))
                return characterAbilities[characterID];
            return null;
        }else if(basicAbilities.ContainsKey(abilityID))
        {
            return basicAbilities[abilityID];
        }

        // Couldn't find ability

        return null;
    }

    public Ability GetAbility(BasicAbilityType abilityID)
    {
        if (basicAbilities.ContainsKey((int)abilityID))
            return basicAbilities[(int)abilityID];
        Debug.LogError("Could not find ability: " + abilityID);
        return null;
    }

    public Ability GetAbility(CharacterAbilityType abilityID)
    {
        // The enum value is used as a character ID key into the character table, not as an ability
        // code.
        if (characterAbilities.ContainsKey((int)abilityID))
            return characterAbilities[(int)abilityID];
        Debug.LogError("Could not find ability: " + abilityID);
        return null;
    }

    public Ability GetCurrentAbility(BoltEntity playerEntity)
    {
        // Non-player entities have no bottle inventory, so they get no ability.
        if (!playerEntity.StateIs<IPlayerState>())
            return null;

        IPlayerState pEntity = playerEntity.GetState<IPlayerState>();
        int focusIndex = pEntity.invBottles.curFocusIndex;

        int abilityID = pEntity.invBottles.abilityIDs[focusIndex];

        return GetAbility(abilityID, pEntity.characterID, false);
    }

    /// <summary>
    /// Returns false with an empty hit when nothing is loaded, the focused slot holds -1, or no
    /// ability is registered for it; monster abilities are never consulted here.
    /// </summary>
    public bool CanUseAbility(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
    {
        IPlayerState pEntity = playerEntity.GetState<IPlayerState>();

        hit = new RaycastHit();
        if (pEntity.invBottles.abilityLoadedCount == 0)
            return false;

        int selectedFocusIndex = pEntity.invBottles.curFocusIndex;
        int abilityID = pEntity.invBottles.abilityIDs[selectedFocusIndex];

        if (abilityID == -1)
            return false;

        if(abilityID == (int) BasicAbilityType.CharacterSpecific)
        {
            if (characterAbilities.ContainsKey(pEntity.characterID))
                return characterAbilities[pEntity.characterID].CanIUse(playerEntity, ray, out hit);
        }
        else
        {
            if (basicAbilities.ContainsKey(abilityID))
                return basicAbilities[abilityID].CanIUse(playerEntity, ray, out hit);
        }

        return false;
    }

    public void PlayCannotUseClip()
    {
        if (generalCannotUseClip && generalAbilitySource)
            generalAbilitySource.PlayOneShot(generalCannotUseClip);
    }

    public void UpdateCooldownModifier(BoltEntity pEntity, float modifier)
    {
        cooldownModifier[pEntity] = modifier;
    }

    /// <summary>
    /// Result = upgrade cooldown × enhancement or curse factor × optional augment factors ×
    /// per-entity multiplier.
    /// </summary>
    public float GetFinalCooldown(BoltEntity pEntity, int abilityID)
    {
        IPlayerState pState = pEntity.GetState<IPlayerState>();

        PlayerUpgradeData data = _api.upgradeData.GetAbilityFromID(abilityID, pState.characterID);
        float ability = data.cooldown;

        // Character 4's ability 1 takes the cooldown of the ability last used, looked up as
        // character 0, and returns early so none of the multipliers below apply.
        if(abilityID == 1 && pState.characterID == 4 && pState.invBottles.lastUsedAbilityID > 1)
        {
            PlayerUpgradeData lastData = _api.upgradeData.GetAbilityFromID(pState.invBottles.lastUsedAbilityID, 0);
            return lastData.cooldown;
        }


        // Example: base 10, katherineModVal 0.9 and two Katherine enhancements give 10 × 0.9² =
        // 8.1; outside this case the swarm curse modifier is used instead.
        if (_api.gameManager.IsSinglePlayer && _api.progressData.enhancements != null && _api.levelProgress.pursuerPersona != KillableCharType.Katherine)
        {
            int countK = 0;
            foreach(MonsterScareType enhancement in _api.progressData.enhancements)
            {
                if (enhancement == MonsterScareType.Katherine)
                    countK++;
            }
            ability *= Mathf.Pow(_api.enhacementSettings.katherineModVal, countK);
        }
        else
        {
            ability *= _api.swarmManager.curseKatherineModifier;
        }

        // Character 5's augment lowers ability 1's cooldown only while a decoy entity exists.
        if(abilityID == 1 && pState.characterID == 5)
        {
            bool activeAugment = Helpers.LoadedAugment(pEntity, PlayerUpgradeType.CharactersUpgrade, 5);
            if (activeAugment && pState.invBottles.decoyEntity != null)
                ability *= _api.augments.characters.dahlia_lustful_cooldownModifier;
        }

        if(pState.characterID == 7)
        {
            if (Helpers.LoadedAugment(pEntity, PlayerUpgradeType.CharactersUpgrade, 7))
            {
                ability *= _api.augments.characters.rose_iv_cooldownModifier;
            }
        }

        // Entities that were never registered fall back to a neutral multiplier of 1 instead of a
        // missing key.
        if (!cooldownModifier.ContainsKey(pEntity))
            cooldownModifier[pEntity] = 1f;
        return ability * cooldownModifier[pEntity];
    }

    public int GetFinalUseCost(BoltEntity pEntity, int abilityID)
    {
        IPlayerState pState = pEntity.GetState<IPlayerState>();

        PlayerUpgradeData data = _api.upgradeData.GetAbilityFromID(abilityID, pState.characterID);
        // Character 5's ability 1 is always free, before any other adjustment.
        if (abilityID == 1 && pState.characterID == 5)
            return 0;
        int cost = data.useCost;

        if(pState.characterID == 10)
        {
            float curTime = BoltNetwork.ServerTime;
            // Character 10 pays one less when ability 1 was used more recently than this ability's
            // own cooldown, measured in server time.
            if ((curTime - Helpers.AbilityLastUsedTime(pEntity, 1)) < data.cooldown)
                cost -= 1;
        }

        if (isRefunding.Contains(pEntity))
            cost -= 1;


        // The two reductions can push the cost below zero, for example 1 − 1 − 1 = −1, so it is
        // clamped to 0.
        return Mathf.Max(cost, 0);
    }

    /// <summary>
    /// Repeated calls with the same value have no further effect.
    /// </summary>
    public void SetRefunding(BoltEntity playerEntity, bool refunding)
    {

        if (refunding && !isRefunding.Contains(playerEntity))
        {
            isRefunding.Add(playerEntity);
        }else if(!refunding && isRefunding.Contains(playerEntity))
        {
            isRefunding.Remove(playerEntity);
        }
    }

    public void ExecuteEffect(BoltEntity playerEntity, int abilityID, int characterID)
    {
        IPlayerState pEntity = playerEntity.GetState<IPlayerState>();


        // ID 1 is routed to the character table by the given characterID, and any other ID to the
        // basic table; unknown IDs do nothing and monster abilities are not reached.
        if(abilityID == 1)
        {
            if(characterAbilities.ContainsKey(characterID))
            {
                characterAbilities[characterID].EffectOn(playerEntity);
            }
        }
        else
        {
            if(basicAbilities.ContainsKey(abilityID))
                basicAbilities[abilityID].EffectOn(playerEntity);
        }
    }
}

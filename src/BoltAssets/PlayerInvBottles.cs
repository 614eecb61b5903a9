// Object property invBottles of IPlayerState (a player's bottles and abilities);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Array lengths are chosen here (the state asset that set them is not in the project).
using System;
using BoltInternal;

/// <summary>
/// Property block reached as IPlayerState.invBottles. Every setter passes its own name to Set, so a
/// change is reported under that name, and a wrong string would report it under another.
/// </summary>
public class PlayerInvBottles : PlayerInventory
{
    int _curFocusIndex;
    int _abilityLoadedCount;
    int _lastUsedAbilityID;
    float _lastUsedMonsterAbility;
    BoltEntity _decoyEntity;

    public PlayerInvBottles(NetworkState state, string path)
        : base(state, path)
    {
        // Lengths are fixed here. abilityIDs and abilityLastUseTime both hold 4, so an ability
        // slot index fits both, and augmentIDs and augmentTypes both hold 8. Change each pair
        // together.
        abilityIDs = Array<int>("abilityIDs", 4);
        abilityLastUseTime = Array<float>("abilityLastUseTime", 4);
        augmentIDs = Array<int>("augmentIDs", 8);
        augmentTypes = Array<int>("augmentTypes", 8);
    }

    public int curFocusIndex
    {
        get { return _curFocusIndex; }
        // Assign through this property, not the field. Writing _curFocusIndex or any other backing
        // field directly skips Set, so nothing is reported.
        set { Set(ref _curFocusIndex, value, "curFocusIndex"); }
    }

    public int abilityLoadedCount
    {
        get { return _abilityLoadedCount; }
        set { Set(ref _abilityLoadedCount, value, "abilityLoadedCount"); }
    }

    public int lastUsedAbilityID
    {
        get { return _lastUsedAbilityID; }
        set { Set(ref _lastUsedAbilityID, value, "lastUsedAbilityID"); }
    }

    public float lastUsedMonsterAbility
    {
        get { return _lastUsedMonsterAbility; }
        set { Set(ref _lastUsedMonsterAbility, value, "lastUsedMonsterAbility"); }
    }

    public BoltEntity decoyEntity
    {
        get { return _decoyEntity; }
        set { Set(ref _decoyEntity, value, "decoyEntity"); }
    }

    public NetworkArray<int> abilityIDs { get; private set; }

    public NetworkArray<float> abilityLastUseTime { get; private set; }

    public NetworkArray<int> augmentIDs { get; private set; }

    public NetworkArray<int> augmentTypes { get; private set; }

    public event Action OnAugmentIntellectActivate;

    /// <summary>
    /// Each trigger hands its own event to Trigger. The events carry no arguments, so a handler
    /// learns only that it fired.
    /// </summary>
    public void AugmentIntellectActivate()
    {
        Trigger(OnAugmentIntellectActivate);
    }

    public event Action OnAugmentLaCutActivate;

    public void AugmentLaCutActivate()
    {
        Trigger(OnAugmentLaCutActivate);
    }

    public event Action OnAugmentEscapeTriggered;

    public void AugmentEscapeTriggered()
    {
        Trigger(OnAugmentEscapeTriggered);
    }

    public event Action OnAugmentHeelsActivate;

    public void AugmentHeelsActivate()
    {
        Trigger(OnAugmentHeelsActivate);
    }

    public event Action OnAugmentTightsActivate;

    public void AugmentTightsActivate()
    {
        Trigger(OnAugmentTightsActivate);
    }

    public event Action OnAugmentCoutureActivate;

    public void AugmentCoutureActivate()
    {
        Trigger(OnAugmentCoutureActivate);
    }

    public event Action OnAugmentRecoverActivate;

    public void AugmentRecoverActivate()
    {
        Trigger(OnAugmentRecoverActivate);
    }
}

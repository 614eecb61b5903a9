// Object property invLens of IPlayerState (a player's lens (flash charges, healthpacks, scanner));
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using System;
using BoltInternal;

/// <summary>
/// Property block reached as IPlayerState.invLens. It has no arrays, so the constructor only passes
/// state and path to the base.
/// </summary>
public class PlayerInvLens : PlayerInventory
{
    float _chargeUsedPercentage;
    bool _isLightOn;
    float _shatterVal;
    float _scannerVal;
    float _nextFullTime;
    float _maxRefillDuration;
    int _numHealthpacks;
    int _maxHealthpacks;

    public PlayerInvLens(NetworkState state, string path)
        : base(state, path)
    {
    }

    public float chargeUsedPercentage
    {
        get { return _chargeUsedPercentage; }
        // Writing a backing field directly bypasses Set, so the change is never reported. The same
        // holds for every setter here.
        set { Set(ref _chargeUsedPercentage, value, "chargeUsedPercentage"); }
    }

    public bool isLightOn
    {
        get { return _isLightOn; }
        set { Set(ref _isLightOn, value, "isLightOn"); }
    }

    public float shatterVal
    {
        get { return _shatterVal; }
        set { Set(ref _shatterVal, value, "shatterVal"); }
    }

    public float scannerVal
    {
        get { return _scannerVal; }
        set { Set(ref _scannerVal, value, "scannerVal"); }
    }

    public float nextFullTime
    {
        get { return _nextFullTime; }
        set { Set(ref _nextFullTime, value, "nextFullTime"); }
    }

    public float maxRefillDuration
    {
        get { return _maxRefillDuration; }
        set { Set(ref _maxRefillDuration, value, "maxRefillDuration"); }
    }

    public int numHealthpacks
    {
        get { return _numHealthpacks; }
        set { Set(ref _numHealthpacks, value, "numHealthpacks"); }
    }

    public int maxHealthpacks
    {
        get { return _maxHealthpacks; }
        set { Set(ref _maxHealthpacks, value, "maxHealthpacks"); }
    }

    /// <summary>
    /// Event names are On plus the trigger name as written, hence the lower-case f.
    /// </summary>
    public event Action OnflashedByOthers;

    public void flashedByOthers()
    {
        Trigger(OnflashedByOthers);
    }
}

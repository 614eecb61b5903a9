// The counts every inventory object property of IPlayerState has (keys, chalks, bottles, lens);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using BoltInternal;

public abstract class PlayerInventory : NetworkObject
{
    int _CurrAmount;
    int _MaxAmount;
    int _totalPickedUp;

    protected PlayerInventory(NetworkState state, string path)
        : base(state, path)
    {
    }

    public int CurrAmount
    {
        get { return _CurrAmount; }
        set { Set(ref _CurrAmount, value, "CurrAmount"); }
    }

    public int MaxAmount
    {
        get { return _MaxAmount; }
        set { Set(ref _MaxAmount, value, "MaxAmount"); }
    }

    public int totalPickedUp
    {
        get { return _totalPickedUp; }
        set { Set(ref _totalPickedUp, value, "totalPickedUp"); }
    }
}

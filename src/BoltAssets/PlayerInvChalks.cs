// Object property invChalks of IPlayerState (a player's chalks and doodles);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Array lengths are chosen here (the state asset that set them is not in the project).
using BoltInternal;

public class PlayerInvChalks : NetworkObject
{
    int _CurrAmount;
    int _MaxAmount;
    int _totalPickedUp;
    int _curDoodleIndex;

    public PlayerInvChalks(NetworkState state, string path)
        : base(state, path)
    {
        curDoodleList = Array<int>("curDoodleList", 8);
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

    public int curDoodleIndex
    {
        get { return _curDoodleIndex; }
        set { Set(ref _curDoodleIndex, value, "curDoodleIndex"); }
    }

    public NetworkArray<int> curDoodleList { get; private set; }
}

// Object property invChalks of IPlayerState (a player's chalks and doodles);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Array lengths are chosen here (the state asset that set them is not in the project).
using BoltInternal;

public class PlayerInvChalks : PlayerInventory
{
    int _curDoodleIndex;

    public PlayerInvChalks(NetworkState state, string path)
        : base(state, path)
    {
        curDoodleList = Array<int>("curDoodleList", 8);
    }

    public int curDoodleIndex
    {
        get { return _curDoodleIndex; }
        set { Set(ref _curDoodleIndex, value, "curDoodleIndex"); }
    }

    public NetworkArray<int> curDoodleList { get; private set; }
}

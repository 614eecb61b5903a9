// Object property invRecs of IPlayerState (a player's recordings);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Array lengths are chosen here (the state asset that set them is not in the project).
using BoltInternal;

public class PlayerInvRecs : NetworkObject
{
    int _curCollectedCount;
    int _curFocusIndex;

    public PlayerInvRecs(NetworkState state, string path)
        : base(state, path)
    {
        Collected = Array<int>("Collected", 32);
        playTime = Array<float>("playTime", 32);
        processedState = Array<int>("processedState", 32);
    }

    public int curCollectedCount
    {
        get { return _curCollectedCount; }
        set { Set(ref _curCollectedCount, value, "curCollectedCount"); }
    }

    public int curFocusIndex
    {
        get { return _curFocusIndex; }
        set { Set(ref _curFocusIndex, value, "curFocusIndex"); }
    }

    public NetworkArray<int> Collected { get; private set; }

    public NetworkArray<float> playTime { get; private set; }

    public NetworkArray<int> processedState { get; private set; }
}

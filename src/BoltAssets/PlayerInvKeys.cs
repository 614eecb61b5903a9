// Object property invKeys of IPlayerState (a player's keys);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using BoltInternal;

public class PlayerInvKeys : PlayerInventory
{
    public PlayerInvKeys(NetworkState state, string path)
        : base(state, path)
    {
    }
}

// The result object of a PlayerCommand;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using UnityEngine;

public class PlayerCommandResult : IPlayerCommandResult
{
    public Vector3 Position { get; set; }
    public Vector3 Velocity { get; set; }
}

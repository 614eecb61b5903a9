// Result of the player command (PlayerCommand.Result);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using UnityEngine;

public interface IPlayerCommandResult
{
    Vector3 Position { get; set; }
    Vector3 Velocity { get; set; }
}

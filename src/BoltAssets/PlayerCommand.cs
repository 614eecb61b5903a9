// The player command: Create() gives a command whose input the controller fills and hands to
// BoltEntity.QueueInput; ExecuteCommand reads Input and writes Result;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using Bolt;
using UnityEngine;

public class PlayerCommand : Command, IPlayerCommandInput
{
    readonly PlayerCommandResult _result = new PlayerCommandResult();

    PlayerCommand()
    {
    }

    public IPlayerCommandInput Input { get { return this; } }
    public IPlayerCommandResult Result { get { return _result; } }

    public Vector2 Movement { get; set; }
    public float Yaw { get; set; }
    public float Pitch { get; set; }
    public bool Run { get; set; }
    public bool LookBackLeft { get; set; }
    public bool LookBackRight { get; set; }
    public bool Interact { get; set; }
    public bool DoAction { get; set; }
    public bool DoSwap { get; set; }
    public bool UseFlash { get; set; }
    public bool HoldFlash { get; set; }
    public bool UseChalk { get; set; }
    public bool ToggleLight { get; set; }
    public int focusAbilityID { get; set; }

    public static PlayerCommand Create()
    {
        return new PlayerCommand();
    }
}

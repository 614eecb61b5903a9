// Input of the player command (PlayerCommand.Input);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using Bolt;
using UnityEngine;

public interface IPlayerCommandInput : INetworkCommandData
{
    Vector2 Movement { get; set; }
    float Yaw { get; set; }
    float Pitch { get; set; }
    bool Run { get; set; }
    bool LookBackLeft { get; set; }
    bool LookBackRight { get; set; }
    bool Interact { get; set; }
    bool DoAction { get; set; }
    bool DoSwap { get; set; }
    bool UseFlash { get; set; }
    bool HoldFlash { get; set; }
    bool UseChalk { get; set; }
    bool ToggleLight { get; set; }
    int focusAbilityID { get; set; }
}

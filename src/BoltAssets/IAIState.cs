// Network state of a player decoy (IAIState);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using System;
using Bolt;

public interface IAIState : IState
{
    NetworkTransform transform { get; }
    int characterID { get; set; }
    int skinID { get; set; }
    BoltEntity owner { get; set; }
    float speedH { get; set; }
    float speedV { get; set; }
    event Action OnHide;
    void Hide();
}

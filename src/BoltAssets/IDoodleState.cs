// Network state of a chalk doodle (IDoodleState);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using System;
using Bolt;

public interface IDoodleState : IState
{
    int id { get; set; }
    BoltEntity owner { get; set; }
    event Action OnHide;
    void Hide();
}

// Network state of a pickup (IPickupState);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using System;
using Bolt;

public interface IPickupState : IState
{
    NetworkTransform transform { get; }
    int id { get; set; }
    int count { get; set; }
    int exp { get; set; }
    event Action OnCollected;
    void Collected();
}

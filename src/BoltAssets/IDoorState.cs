// Network state of a door (IDoorState);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using System;
using Bolt;

public interface IDoorState : IState
{
    int open { get; set; }
    float angle { get; set; }
    bool isLocked { get; set; }
    bool augmentSlamming { get; set; }
    event Action OnDoorOpen;
    void DoorOpen();
    event Action OnDoorLocked;
    void DoorLocked();
    event Action OnDoorUnlocked;
    void DoorUnlocked();
}

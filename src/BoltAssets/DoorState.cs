// The state object of IDoorState;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Setting a property to a new value raises its AddCallback callbacks; a trigger raises its On… event.
using System;
using BoltInternal;

public class DoorState : NetworkState, IDoorState
{
    int _open;
    float _angle;
    bool _isLocked;
    bool _augmentSlamming;

    public int open
    {
        get { return _open; }
        set { Set(ref _open, value, "open"); }
    }

    public float angle
    {
        get { return _angle; }
        set { Set(ref _angle, value, "angle"); }
    }

    public bool isLocked
    {
        get { return _isLocked; }
        set { Set(ref _isLocked, value, "isLocked"); }
    }

    public bool augmentSlamming
    {
        get { return _augmentSlamming; }
        set { Set(ref _augmentSlamming, value, "augmentSlamming"); }
    }

    public event Action OnDoorOpen;

    public void DoorOpen()
    {
        Trigger(OnDoorOpen);
    }

    public event Action OnDoorLocked;

    public void DoorLocked()
    {
        Trigger(OnDoorLocked);
    }

    public event Action OnDoorUnlocked;

    public void DoorUnlocked()
    {
        Trigger(OnDoorUnlocked);
    }
}

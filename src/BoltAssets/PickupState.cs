// The state object of IPickupState;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Setting a property to a new value raises its AddCallback callbacks; a trigger raises its On… event.
using System;
using Bolt;
using BoltInternal;

public class PickupState : NetworkState, IPickupState
{
    readonly NetworkTransform _transform = new NetworkTransform();
    int _id;
    int _count;
    int _exp;

    public NetworkTransform transform { get { return _transform; } }

    public int id
    {
        get { return _id; }
        set { Set(ref _id, value, "id"); }
    }

    public int count
    {
        get { return _count; }
        set { Set(ref _count, value, "count"); }
    }

    public int exp
    {
        get { return _exp; }
        set { Set(ref _exp, value, "exp"); }
    }

    public event Action OnCollected;

    public void Collected()
    {
        Trigger(OnCollected);
    }
}

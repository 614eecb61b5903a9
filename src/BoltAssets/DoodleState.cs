// The state object of IDoodleState;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Setting a property to a new value raises its AddCallback callbacks; a trigger raises its On… event.
using System;
using BoltInternal;

public class DoodleState : NetworkState, IDoodleState
{
    int _id;
    BoltEntity _owner;

    public int id
    {
        get { return _id; }
        set { Set(ref _id, value, "id"); }
    }

    public BoltEntity owner
    {
        get { return _owner; }
        set { Set(ref _owner, value, "owner"); }
    }

    public event Action OnHide;

    public void Hide()
    {
        Trigger(OnHide);
    }
}

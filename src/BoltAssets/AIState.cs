// The state object of IAIState;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Setting a property to a new value raises its AddCallback callbacks; a trigger raises its On… event.
using System;
using Bolt;
using BoltInternal;

public class AIState : NetworkState, IAIState
{
    readonly NetworkTransform _transform = new NetworkTransform();
    int _characterID;
    int _skinID;
    BoltEntity _owner;
    float _speedH;
    float _speedV;

    public NetworkTransform transform { get { return _transform; } }

    public int characterID
    {
        get { return _characterID; }
        set { Set(ref _characterID, value, "characterID"); }
    }

    public int skinID
    {
        get { return _skinID; }
        set { Set(ref _skinID, value, "skinID"); }
    }

    public BoltEntity owner
    {
        get { return _owner; }
        set { Set(ref _owner, value, "owner"); }
    }

    public float speedH
    {
        get { return _speedH; }
        set { Set(ref _speedH, value, "speedH"); }
    }

    public float speedV
    {
        get { return _speedV; }
        set { Set(ref _speedV, value, "speedV"); }
    }

    public event Action OnHide;

    public void Hide()
    {
        Trigger(OnHide);
    }
}

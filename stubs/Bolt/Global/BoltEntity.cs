// Stand-in for BoltEntity (Photon Bolt networking plug-in): plain replacement. The component that makes
// an object networked. BoltNetwork.Instantiate attaches it with its state object; this process (the
// server) owns it; TakeControl/AssignControl/ReleaseControl move control and raise ControlGained /
// ControlLost; every frame (BoltNetwork's poll) an attached, unfrozen entity runs SimulateOwner,
// SimulateController and then ExecuteCommand for each command queued with QueueInput.
using System;
using System.Collections.Generic;
using Bolt;
using UnityEngine;

public class BoltEntity : MonoBehaviour
{
    IState _state;
    bool _attached;
    bool _isOwner;
    bool _hasControl;
    bool _frozen;
    bool _canFreeze = true;
    BoltConnection _controller;
    IProtocolToken _attachToken;
    NetworkId _networkId;
    PrefabId _prefabId;
    Queue<Command> _commands = new Queue<Command>();
    HashSet<BoltConnection> _idleFor = new HashSet<BoltConnection>();

    public bool isAttached { get { return _attached; } }
    public bool isOwner { get { return _attached && _isOwner; } }
    public bool hasControl { get { return _attached && _hasControl; } }
    public bool isControlled { get { return hasControl || _controller != null; } }
    public BoltConnection controller { get { return _controller; } }
    public bool isFrozen { get { return _frozen; } }

    public bool canFreeze
    {
        get { return _canFreeze; }
        set { _canFreeze = value; }
    }

    public IProtocolToken attachToken { get { return _attachToken; } }
    public NetworkId networkId { get { return _networkId; } }
    public PrefabId prefabId { get { return _prefabId; } }

    public TState GetState<TState>()
    {
        if (_state is TState)
            return (TState)_state;
        Debug.LogError("BoltEntity " + name + ": its state is " + (_state == null ? "none" : _state.GetType().Name) + ", not " + typeof(TState).Name);
        return default(TState);
    }

    public bool StateIs<TState>()
    {
        return _state is TState;
    }

    public void TakeControl()
    {
        if (!CheckOwner("TakeControl"))
            return;
        if (_hasControl)
            return;
        _controller = null;
        _commands.Clear();
        _hasControl = true;
        ForEachBehaviour(b => b.ControlGained());
    }

    public void AssignControl(BoltConnection connection)
    {
        if (!CheckOwner("AssignControl"))
            return;
        if (connection == null)
        {
            Debug.LogError("BoltEntity " + name + ": AssignControl needs a connection");
            return;
        }
        ReleaseControl();
        _controller = connection;
    }

    public void ReleaseControl()
    {
        if (!CheckOwner("ReleaseControl"))
            return;
        _controller = null;
        _commands.Clear();
        if (!_hasControl)
            return;
        _hasControl = false;
        ForEachBehaviour(b => b.ControlLost());
    }

    public void Freeze(bool freeze)
    {
        if (freeze && !_canFreeze)
            return;
        _frozen = freeze;
    }

    /// <summary>Marks the entity idle (not updated) for that connection.</summary>
    public void Idle(BoltConnection connection, bool idle)
    {
        if (connection == null)
            return;
        // Only recorded in _idleFor, which nothing here reads, whereas Bolt stops sending the
        // entity's updates to an idle connection.
        if (idle)
            _idleFor.Add(connection);
        else
            _idleFor.Remove(connection);
    }

    /// <summary>Queues a command (from its Create()) for execution on the next simulated frame.</summary>
    public bool QueueInput(INetworkCommandData data)
    {
        var command = data as Command;
        if (command == null || !hasControl)
        {
            Debug.LogError("BoltEntity " + name + ": QueueInput needs a command and control of the entity");
            return false;
        }
        command.ServerFrame = BoltNetwork.ServerFrame;
        _commands.Enqueue(command);
        return true;
    }

    public static explicit operator GameObject(BoltEntity entity)
    {
        return entity == null ? null : entity.gameObject;
    }

    bool CheckOwner(string what)
    {
        if (isOwner)
            return true;
        Debug.LogError("BoltEntity " + name + ": " + what + " is only allowed on an attached entity this peer owns");
        return false;
    }

    EntityBehaviour[] Behaviours()
    {
        return GetComponentsInChildren<EntityBehaviour>(true);
    }

    void ForEachBehaviour(Action<EntityBehaviour> call)
    {
        foreach (var behaviour in Behaviours())
        {
            if (behaviour == null)
                continue;
            try
            {
                call(behaviour);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal void Attach(PrefabId prefabId, NetworkId networkId, IState state, IProtocolToken attachToken)
    {
        _state = state;
        _prefabId = prefabId;
        _networkId = networkId;
        _attachToken = attachToken;
        _isOwner = true;
        _hasControl = false;
        _controller = null;
        _frozen = false;
        _commands = new Queue<Command>();
        _idleFor = new HashSet<BoltConnection>();
        _attached = true;
        foreach (var behaviour in Behaviours())
            behaviour.entity = this;
        ForEachBehaviour(b => b.Attached());
    }

    internal void Detach()
    {
        if (!_attached)
            return;
        ForEachBehaviour(b => b.Detached());
        _attached = false;
        _hasControl = false;
        _controller = null;
        _commands.Clear();
    }

    internal void Simulate()
    {
        if (!_attached || _frozen || !gameObject.activeInHierarchy)
            return;
        if (_isOwner)
            ForEachActiveBehaviour(b => b.SimulateOwner());
        if (_hasControl)
            ForEachActiveBehaviour(b => b.SimulateController());
        while (_attached && _commands.Count > 0)
        {
            Command command = _commands.Dequeue();
            command.IsFirstExecution = true;
            ForEachActiveBehaviour(b => b.ExecuteCommand(command, false));
        }
    }

    void ForEachActiveBehaviour(Action<EntityBehaviour> call)
    {
        ForEachBehaviour(b =>
        {
            if (b.isActiveAndEnabled)
                call(b);
        });
    }

    // Destroyed without BoltNetwork.Destroy: detached as well.
    void OnDestroy()
    {
        if (_attached)
            BoltNetwork.DetachEntity(this);
    }
}

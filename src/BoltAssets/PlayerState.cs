// The state object of IPlayerState;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Setting a property to a new value raises its AddCallback callbacks; a trigger raises its On… event.
using System;
using Bolt;
using BoltInternal;

/// <summary>
/// Networked state of one player. Scalar properties go through Set with their own name, and the
/// five inventories are sub-objects built on this state.
/// </summary>
public class PlayerState : NetworkState, IPlayerState
{
    /// <summary>
    /// Readonly, so the transform is one object for the life of the state: change its contents,
    /// never replace it.
    /// </summary>
    readonly NetworkTransform _transform = new NetworkTransform();
    int _characterID;
    int _skinID;
    int _disguiseID;
    int _categoryFocusID;
    int _cluesCollected;
    string _playerInfoKey;
    BoltEntity _killTarget;
    bool _isManni;
    bool _isKilling;
    bool _cannotKill;
    bool _invisible;
    bool _isSlowed;
    float _lastSlowDuration;
    float _lastSlowModifier;
    bool _isSwapped;
    float _lastSwappedTime;
    float _lastSSDenyTime;
    bool _lookBackLeft;
    bool _lookBackRight;
    float _pitch;
    float _speedH;
    float _speedV;
    float _tiredness;

    public PlayerState()
    {
        // Each path string matches the name of the property it fills, so keep the two in step when
        // renaming.
        invBottles = new PlayerInvBottles(this, "invBottles");
        invChalks = new PlayerInvChalks(this, "invChalks");
        invKeys = new PlayerInvKeys(this, "invKeys");
        invLens = new PlayerInvLens(this, "invLens");
        invRecs = new PlayerInvRecs(this, "invRecs");
    }

    public NetworkTransform transform { get { return _transform; } }

    public int characterID
    {
        get { return _characterID; }
        // Write through the property. Assigning _characterID or any other backing field skips Set,
        // so no AddCallback callback runs.
        set { Set(ref _characterID, value, "characterID"); }
    }

    public int skinID
    {
        get { return _skinID; }
        set { Set(ref _skinID, value, "skinID"); }
    }

    public int disguiseID
    {
        get { return _disguiseID; }
        set { Set(ref _disguiseID, value, "disguiseID"); }
    }

    public int categoryFocusID
    {
        get { return _categoryFocusID; }
        set { Set(ref _categoryFocusID, value, "categoryFocusID"); }
    }

    public int cluesCollected
    {
        get { return _cluesCollected; }
        set { Set(ref _cluesCollected, value, "cluesCollected"); }
    }

    /// <summary>
    /// Null until first set, as is killTarget, so readers must allow for that.
    /// </summary>
    public string playerInfoKey
    {
        get { return _playerInfoKey; }
        set { Set(ref _playerInfoKey, value, "playerInfoKey"); }
    }

    public BoltEntity killTarget
    {
        get { return _killTarget; }
        set { Set(ref _killTarget, value, "killTarget"); }
    }

    public bool isManni
    {
        get { return _isManni; }
        set { Set(ref _isManni, value, "isManni"); }
    }

    public bool isKilling
    {
        get { return _isKilling; }
        set { Set(ref _isKilling, value, "isKilling"); }
    }

    public bool cannotKill
    {
        get { return _cannotKill; }
        set { Set(ref _cannotKill, value, "cannotKill"); }
    }

    public bool invisible
    {
        get { return _invisible; }
        set { Set(ref _invisible, value, "invisible"); }
    }

    public bool isSlowed
    {
        get { return _isSlowed; }
        set { Set(ref _isSlowed, value, "isSlowed"); }
    }

    public float lastSlowDuration
    {
        get { return _lastSlowDuration; }
        set { Set(ref _lastSlowDuration, value, "lastSlowDuration"); }
    }

    public float lastSlowModifier
    {
        get { return _lastSlowModifier; }
        set { Set(ref _lastSlowModifier, value, "lastSlowModifier"); }
    }

    public bool isSwapped
    {
        get { return _isSwapped; }
        set { Set(ref _isSwapped, value, "isSwapped"); }
    }

    public float lastSwappedTime
    {
        get { return _lastSwappedTime; }
        set { Set(ref _lastSwappedTime, value, "lastSwappedTime"); }
    }

    public float lastSSDenyTime
    {
        get { return _lastSSDenyTime; }
        set { Set(ref _lastSSDenyTime, value, "lastSSDenyTime"); }
    }

    public bool lookBackLeft
    {
        get { return _lookBackLeft; }
        set { Set(ref _lookBackLeft, value, "lookBackLeft"); }
    }

    public bool lookBackRight
    {
        get { return _lookBackRight; }
        set { Set(ref _lookBackRight, value, "lookBackRight"); }
    }

    public float pitch
    {
        get { return _pitch; }
        set { Set(ref _pitch, value, "pitch"); }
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

    public float tiredness
    {
        get { return _tiredness; }
        set { Set(ref _tiredness, value, "tiredness"); }
    }

    /// <summary>
    /// Private setters: the constructor sets all five once, so none is null or replaced afterwards.
    /// </summary>
    public PlayerInvBottles invBottles { get; private set; }

    public PlayerInvChalks invChalks { get; private set; }

    public PlayerInvKeys invKeys { get; private set; }

    public PlayerInvLens invLens { get; private set; }

    public PlayerInvRecs invRecs { get; private set; }

    public event Action OnRevived;

    /// <summary>
    /// Carries no value, so a handler learns only that it fired.
    /// </summary>
    public void Revived()
    {
        Trigger(OnRevived);
    }
}

// Network state of a player character (IPlayerState);
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
using System;
using Bolt;

public interface IPlayerState : IState
{
    NetworkTransform transform { get; }
    int characterID { get; set; }
    int skinID { get; set; }
    int disguiseID { get; set; }
    int categoryFocusID { get; set; }
    int cluesCollected { get; set; }
    string playerInfoKey { get; set; }
    BoltEntity killTarget { get; set; }
    bool isManni { get; set; }
    bool isKilling { get; set; }
    bool cannotKill { get; set; }
    bool invisible { get; set; }
    bool isSlowed { get; set; }
    float lastSlowDuration { get; set; }
    float lastSlowModifier { get; set; }
    bool isSwapped { get; set; }
    float lastSwappedTime { get; set; }
    float lastSSDenyTime { get; set; }
    bool lookBackLeft { get; set; }
    bool lookBackRight { get; set; }
    float pitch { get; set; }
    float speedH { get; set; }
    float speedV { get; set; }
    float tiredness { get; set; }
    PlayerInvBottles invBottles { get; }
    PlayerInvChalks invChalks { get; }
    PlayerInvKeys invKeys { get; }
    PlayerInvLens invLens { get; }
    PlayerInvRecs invRecs { get; }
    event Action OnRevived;
    void Revived();
}

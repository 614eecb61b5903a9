// Stand-in for BoltNetworkModes (Photon Bolt networking plug-in): plain replacement, the mode a
// [BoltGlobalBehaviour] is created in: Host (a server, also single player) or Client.
public enum BoltNetworkModes
{
    None = 0,
    Host = 1,
    Client = 2,
}

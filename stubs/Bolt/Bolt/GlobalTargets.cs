// Stand-in for Bolt.GlobalTargets (Photon Bolt networking plug-in): plain replacement, who a global event
// is for. Only this process exists here (the server, which also plays), so every target includes it.
namespace Bolt
{
    public enum GlobalTargets
    {
        Everyone = 0,
        Others = 1,
        OnlyServer = 2,
        AllClients = 3,
        OnlyClients = 4,
    }
}

// Stand-in for Bolt.GlobalTargets (Photon Bolt networking plug-in): plain replacement, who a global event
// is for. Only this process exists here (the server, which also plays): Everyone, OnlyServer and
// AllClients (the clients and the playing server) include it; Others (every peer but the sender) and
// OnlyClients (the remote clients only) do not.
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

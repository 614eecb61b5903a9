// Stand-in for Bolt.AddCallback (Photon Bolt networking plug-in): plain replacement, handed to
// BoltShutdownBegin; a listener registers with it what to run once the shutdown is done.
namespace Bolt
{
    public delegate void AddCallback(System.Action callback);
}

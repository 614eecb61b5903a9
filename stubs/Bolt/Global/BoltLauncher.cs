// Stand-in for BoltLauncher (Photon Bolt networking plug-in): plain replacement, starts and stops the
// in-process Bolt of BoltNetwork. A server (or single player) starts on the next frame; a client starts
// too but finds no server (ConnectFailed). Shutdown raises BoltShutdownBegin, destroys the entities and
// the global behaviours, clears the session and runs the callbacks the listeners registered.
using UdpKit;

public static class BoltLauncher
{
    public static void SetUdpPlatform(UdpPlatform platform)
    {
        BoltNetwork.SetPlatform(platform);
    }

    public static void StartServer()
    {
        BoltNetwork.Start(true);
    }

    public static void StartSinglePlayer()
    {
        BoltNetwork.Start(true);
    }

    public static void StartClient()
    {
        BoltNetwork.Start(false);
    }

    public static void Shutdown()
    {
        BoltNetwork.Shutdown();
    }
}

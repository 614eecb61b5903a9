// Stand-in for UdpKit.UdpPlatform (Photon Bolt networking plug-in): plain replacement, the base of the
// socket platforms handed to BoltLauncher.SetUdpPlatform. No platform opens a socket here.
namespace UdpKit
{
    public abstract class UdpPlatform
    {
    }
}

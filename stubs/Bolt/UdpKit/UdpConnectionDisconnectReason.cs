// Stand-in for UdpKit.UdpConnectionDisconnectReason (Photon Bolt networking plug-in): plain replacement,
// why a connection ended.
namespace UdpKit
{
    public enum UdpConnectionDisconnectReason
    {
        Unknown = 0,
        Timeout = 1,
        Error = 2,
        Disconnected = 3,
    }
}

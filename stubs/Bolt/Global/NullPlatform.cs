// Stand-in for NullPlatform (Photon Bolt networking plug-in): plain replacement, the socket platform
// that opens no socket (a local, single-player server).
public class NullPlatform : UdpKit.UdpPlatform
{
}

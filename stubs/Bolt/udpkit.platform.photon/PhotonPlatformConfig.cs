// Stand-in for udpkit.platform.photon.PhotonPlatformConfig (Photon Bolt networking plug-in): plain
// replacement, keeps the settings set on it.
using UdpKit.Platform;

namespace udpkit.platform.photon
{
    public class PhotonPlatformConfig
    {
        public PhotonRegion Region { get; set; }
    }
}

// Stand-in for udpkit.platform.photon.PhotonPlatform (Photon Bolt networking plug-in): plain replacement,
// the Photon cloud socket platform with its settings; it opens no socket (Bolt here runs in-process only).
using UdpKit;

namespace udpkit.platform.photon
{
    public class PhotonPlatform : UdpPlatform
    {
        readonly PhotonPlatformConfig _config = new PhotonPlatformConfig();

        public PhotonPlatform()
        {
        }

        public PhotonPlatform(PhotonPlatformConfig config)
        {
            _config = config ?? new PhotonPlatformConfig();
        }

        public PhotonPlatformConfig Config { get { return _config; } }
    }
}

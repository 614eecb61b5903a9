// Stand-in for UdpKit.Platform.PhotonRegion (Photon Bolt networking plug-in): plain replacement, a Photon
// cloud region chosen by index; nothing connects to it here.
namespace UdpKit.Platform
{
    public class PhotonRegion
    {
        public enum Regions
        {
            EU = 0,
            US = 1,
            ASIA = 2,
            JP = 3,
            AU = 4,
            USW = 5,
            SA = 6,
            CAE = 7,
            KR = 8,
            IN = 9,
            RU = 10,
            RUE = 11,
        }

        PhotonRegion(Regions region)
        {
            Region = region;
        }

        public Regions Region { get; private set; }

        public string Code { get { return Region.ToString().ToLowerInvariant(); } }

        public static PhotonRegion GetRegion(Regions region)
        {
            return new PhotonRegion(region);
        }

        public override string ToString()
        {
            return Code;
        }
    }
}

// Stand-in for Bolt.IProtocolToken (Photon Bolt networking plug-in): plain replacement, a token that
// writes itself to and reads itself from a UdpPacket.
using UdpKit;

namespace Bolt
{
    public interface IProtocolToken
    {
        void Write(UdpPacket packet);
        void Read(UdpPacket packet);
    }
}

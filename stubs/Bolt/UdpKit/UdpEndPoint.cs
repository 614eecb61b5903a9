// Stand-in for UdpKit.UdpEndPoint (Photon Bolt networking plug-in): plain replacement, an address and a
// port; this process opens no sockets, so the endpoints it reports are the empty one.
namespace UdpKit
{
    public struct UdpEndPoint
    {
        public readonly uint Address;
        public readonly ushort Port;

        public UdpEndPoint(uint address, ushort port)
        {
            Address = address;
            Port = port;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}:{4}", (Address >> 24) & 0xFF, (Address >> 16) & 0xFF, (Address >> 8) & 0xFF, Address & 0xFF, Port);
        }
    }
}

// Stand-in for Bolt.ReliabilityModes (Photon Bolt networking plug-in): plain replacement, how an event is
// sent; in this process every event is delivered once, in order.
namespace Bolt
{
    public enum ReliabilityModes
    {
        Unreliable = 0,
        ReliableOrdered = 1,
    }
}

// Stand-in for Bolt.INetworkCommandData (Photon Bolt networking plug-in): plain replacement, the input
// part of a command, handed to BoltEntity.QueueInput.
namespace Bolt
{
    public interface INetworkCommandData
    {
    }
}

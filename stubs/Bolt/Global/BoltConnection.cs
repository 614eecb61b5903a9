// Stand-in for BoltConnection (Photon Bolt networking plug-in): plain replacement, a connection to a
// remote peer. No remote peer exists in this process, so the game never gets one; the class keeps what
// is set on it.
using Bolt;
using UdpKit;

public class BoltConnection
{
    internal BoltConnection(uint connectionId, UdpEndPoint remoteEndPoint, IProtocolToken connectToken)
    {
        ConnectionId = connectionId;
        RemoteEndPoint = remoteEndPoint;
        ConnectToken = connectToken;
    }

    public uint ConnectionId { get; private set; }
    public UdpEndPoint RemoteEndPoint { get; private set; }
    public IProtocolToken ConnectToken { get; private set; }
    public UdpConnectionDisconnectReason DisconnectReason { get; internal set; }

    /// <summary>Free for the game's use.</summary>
    public object UserData { get; set; }

    /// <summary>Round-trip time in seconds.</summary>
    public float PingNetwork { get; internal set; }

    public void Disconnect()
    {
        BoltNetwork.CloseConnection(this, UdpConnectionDisconnectReason.Disconnected);
    }

    public override string ToString()
    {
        return "[BoltConnection " + ConnectionId + " " + RemoteEndPoint + "]";
    }
}

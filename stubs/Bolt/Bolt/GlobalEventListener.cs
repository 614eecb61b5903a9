// Stand-in for Bolt.GlobalEventListener (Photon Bolt networking plug-in): plain replacement. A script
// deriving from it receives Bolt's callbacks (start, shutdown, connections, sessions) and, through the
// game's generated BoltInternal.GlobalEventListenerBase, the OnEvent overloads of the game's events,
// while it is enabled.
using System;
using UdpKit;

namespace Bolt
{
    public class GlobalEventListener : BoltInternal.GlobalEventListenerBase
    {
        public virtual void BoltStartBegin() { }
        public virtual void BoltStartDone() { }
        public virtual void BoltShutdownBegin(AddCallback registerDoneCallback) { }
        public virtual void SessionListUpdated(Map<Guid, UdpSession> sessionList) { }
        public virtual void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void Connected(BoltConnection connection) { }
        public virtual void Disconnected(BoltConnection connection) { }
    }
}

// Stand-in for UdpKit.UdpSession (Photon Bolt networking plug-in): plain replacement, a listed game
// session and the token its host published. No session is ever listed in this process.
using System;
using Bolt;

namespace UdpKit
{
    public class UdpSession
    {
        readonly IProtocolToken _token;

        public UdpSession(Guid id, string hostName, IProtocolToken token)
        {
            Id = id;
            HostName = hostName;
            _token = token;
        }

        public Guid Id { get; private set; }
        public string HostName { get; private set; }

        public IProtocolToken GetProtocolToken()
        {
            return _token;
        }
    }
}

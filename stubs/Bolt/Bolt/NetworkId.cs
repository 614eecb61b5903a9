// Stand-in for Bolt.NetworkId (Photon Bolt networking plug-in): plain replacement, the id an entity gets
// when it is attached (numbered from 1 in this process).
using System;

namespace Bolt
{
    public struct NetworkId : IEquatable<NetworkId>
    {
        public readonly ulong PackedValue;

        public NetworkId(ulong packedValue)
        {
            PackedValue = packedValue;
        }

        public bool IsZero { get { return PackedValue == 0; } }

        public bool Equals(NetworkId other)
        {
            return PackedValue == other.PackedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkId && Equals((NetworkId)obj);
        }

        public override int GetHashCode()
        {
            return PackedValue.GetHashCode();
        }

        public static bool operator ==(NetworkId a, NetworkId b)
        {
            return a.PackedValue == b.PackedValue;
        }

        public static bool operator !=(NetworkId a, NetworkId b)
        {
            return a.PackedValue != b.PackedValue;
        }

        public override string ToString()
        {
            return "[NetworkId:" + PackedValue + "]";
        }
    }
}

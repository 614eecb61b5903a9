// Stand-in for Bolt.PrefabId (Photon Bolt networking plug-in): plain replacement, the number that names a
// networked prefab (see BoltNetwork.RegisterPrefab).
using System;

namespace Bolt
{
    [Serializable]
    public struct PrefabId : IEquatable<PrefabId>
    {
        public int Value;

        public PrefabId(int value)
        {
            Value = value;
        }

        public bool Equals(PrefabId other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is PrefabId && Equals((PrefabId)obj);
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public static bool operator ==(PrefabId a, PrefabId b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(PrefabId a, PrefabId b)
        {
            return a.Value != b.Value;
        }

        public override string ToString()
        {
            return "[PrefabId:" + Value + "]";
        }
    }
}

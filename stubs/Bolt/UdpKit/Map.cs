// Stand-in for UdpKit.Map<TKey, TValue> (Photon Bolt networking plug-in): plain replacement, a read-only
// map enumerated as key/value pairs (the session list handed to SessionListUpdated).
using System.Collections;
using System.Collections.Generic;

namespace UdpKit
{
    public class Map<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        readonly Dictionary<TKey, TValue> _items;

        public Map()
        {
            _items = new Dictionary<TKey, TValue>();
        }

        public Map(IDictionary<TKey, TValue> items)
        {
            _items = new Dictionary<TKey, TValue>(items);
        }

        public int Count { get { return _items.Count; } }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

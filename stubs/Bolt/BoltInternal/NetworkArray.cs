// Stand-in for the array properties of Photon Bolt states (networking plug-in): plain replacement, a
// fixed-length array; setting an element to a new value raises the state's "<path>[]" callbacks with
// the element's index.
using System.Collections;
using System.Collections.Generic;
using Bolt;

namespace BoltInternal
{
    public class NetworkArray<T> : IEnumerable<T>
    {
        readonly T[] _items;
        readonly NetworkState _state;
        readonly string _path;

        public NetworkArray(NetworkState state, string path, int length)
        {
            _state = state;
            _path = path;
            _items = new T[length];
        }

        public int Length { get { return _items.Length; } }

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_items[index], value))
                    return;
                _items[index] = value;
                _state.RaisePropertyChanged(_path + "[]", new ArrayIndices(index));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

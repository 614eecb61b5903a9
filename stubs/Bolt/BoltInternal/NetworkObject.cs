// Stand-in for the object-property base of Photon Bolt (networking plug-in): plain replacement. A
// sub-object of a state (e.g. a player's inventory); its properties are named "<path>.<name>" for
// the state's callbacks.
using System;

namespace BoltInternal
{
    public abstract class NetworkObject
    {
        protected NetworkObject(NetworkState state, string path)
        {
            State = state;
            Path = path;
        }

        protected NetworkState State { get; private set; }
        protected string Path { get; private set; }

        protected bool Set<T>(ref T field, T value, string name)
        {
            return State.Set(ref field, value, Path + "." + name);
        }

        protected void Trigger(Action handler)
        {
            State.Trigger(handler);
        }

        protected NetworkArray<T> Array<T>(string name, int length)
        {
            return new NetworkArray<T>(State, Path + "." + name, length);
        }
    }
}

// Stand-in for Bolt.PropertyCallback (Photon Bolt networking plug-in): plain replacement, the callback a
// state raises when a property (or an array element, with its indices) changes.
namespace Bolt
{
    public delegate void PropertyCallback(IState state, string propertyPath, ArrayIndices arrayIndices);
}

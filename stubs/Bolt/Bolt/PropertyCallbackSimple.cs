// Stand-in for Bolt.PropertyCallbackSimple (Photon Bolt networking plug-in): plain replacement, the
// argument-less form of PropertyCallback.
namespace Bolt
{
    public delegate void PropertyCallbackSimple();
}

// Stand-in for Bolt.NetworkTransform (Photon Bolt networking plug-in): plain replacement, a state's
// transform property: keeps the scene transforms it is bound to. Nothing is sent; this process is the only peer.
using UnityEngine;

namespace Bolt
{
    public class NetworkTransform
    {
        public Transform Simulate { get; private set; }
        public Transform Render { get; private set; }

        /// <summary>Set by IState.SetTeleport until the next change of transforms.</summary>
        public bool Teleported { get; internal set; }

        public void ChangeTransforms(Transform simulate)
        {
            ChangeTransforms(simulate, null);
        }

        public void ChangeTransforms(Transform simulate, Transform render)
        {
            Simulate = simulate;
            Render = render;
            Teleported = false;
        }
    }
}

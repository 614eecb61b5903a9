// Stand-in for Bolt.IState (Photon Bolt networking plug-in): plain replacement, what every networked
// state offers: property callbacks and the transform / animator it is bound to.
using UnityEngine;

namespace Bolt
{
    public interface IState
    {
        void AddCallback(string path, PropertyCallback callback);
        void AddCallback(string path, PropertyCallbackSimple callback);
        void SetTransforms(NetworkTransform transform, Transform simulate);
        void SetTransforms(NetworkTransform transform, Transform simulate, Transform render);
        void SetTeleport(NetworkTransform transform);
        void SetAnimator(Animator animator);
    }
}

/*
 * Freezes this object's Rigidbody by making it kinematic while the local player is paused under
 * global pausing, and releases it afterward.
 */
using UnityEngine;

namespace Dollhouse
{
	[RequireComponent (typeof (Rigidbody))]
    public class RigidBodyPauseController : MonoBehaviour
    {
        private DollhouseAPI _api;
        private Rigidbody _rigidbody;

        void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
		    _rigidbody = GetComponent<Rigidbody>();
        }

        void Update()
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                if (!_rigidbody.isKinematic)
                    _rigidbody.isKinematic = true;
            }
            else if (_rigidbody.isKinematic)
            {
                // Releasing also clears kinematic on a body that was already kinematic before any
                // pause.
                _rigidbody.isKinematic = false;
            }
        }
    }
}

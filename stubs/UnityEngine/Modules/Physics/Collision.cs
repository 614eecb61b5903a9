// Stand-ins for UnityEngine.Collision, ControllerColliderHit and RaycastHit (Unity engine): plain
// replacements holding what a contact or hit reports. Nothing collides and raycasts hit nothing, so
// these only ever hold what they are given.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject
        {
            get { return collider != null ? collider.gameObject : null; }
        }
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }
    }
}

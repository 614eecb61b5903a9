// Stand-ins for UnityEngine.Joint, SpringJoint and Cloth (Unity engine): plain replacements that keep
// their settings; nothing is simulated.
namespace UnityEngine
{
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public float breakForce { get; set; } = Mathf.Infinity;
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float maxDistance { get; set; }
    }

    public class Cloth : Component
    {
        public float damping { get; set; }
    }
}

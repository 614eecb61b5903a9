// Stand-ins for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider and
// CharacterController (Unity engine): plain replacements. Colliders keep their shape and report real
// world bounds from it and their transform; nothing collides. CharacterController.Move moves the
// transform by the motion and never lands on ground.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>World-space box around the shape.</summary>
        public Bounds bounds
        {
            // The enabled flag is ignored here. Unity gives an empty box when the collider is
            // disabled or its object is inactive.
            get { return LocalBoxToWorld(LocalCenter, LocalSize); }
        }

        internal virtual Vector3 LocalCenter
        {
            get { return Vector3.zero; }
        }

        internal virtual Vector3 LocalSize
        {
            get { return Vector3.zero; }
        }

        Bounds LocalBoxToWorld(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            var world = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                world.Encapsulate(t.TransformPoint(corner));
            }
            return world;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter
        {
            get { return center; }
        }

        internal override Vector3 LocalSize
        {
            get { return size; }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Vector3 LocalCenter
        {
            get { return center; }
        }

        internal override Vector3 LocalSize
        {
            // The box is scaled per axis through the transform. Unity scales a sphere by its
            // largest scale component, so under non-uniform scale this box is smaller.
            get { return Vector3.one * (radius * 2f); }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        // Along the local y axis (the engine's default direction).
        internal override Vector3 LocalCenter
        {
            get { return center; }
        }

        internal override Vector3 LocalSize
        {
            get { return new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f); }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Vector3 LocalCenter
        {
            get { return sharedMesh == null ? Vector3.zero : sharedMesh.bounds.center; }
        }

        internal override Vector3 LocalSize
        {
            get { return sharedMesh == null ? Vector3.zero : sharedMesh.bounds.size; }
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        /// <summary>Nothing is below it: there is no ground to stand on.</summary>
        public bool isGrounded
        {
            get { return false; }
        }

        public Vector3 velocity { get; private set; }

        internal override Vector3 LocalCenter
        {
            get { return center; }
        }

        internal override Vector3 LocalSize
        {
            get { return new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f); }
        }

        /// <summary>Moves the transform by the whole motion (nothing is in the way).</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            return CollisionFlags.None;
        }
    }

    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }
}

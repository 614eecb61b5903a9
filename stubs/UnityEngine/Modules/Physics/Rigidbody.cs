// Stand-in for UnityEngine.Rigidbody and ForceMode (Unity engine): plain replacement. Keeps its
// settings and velocity; an impulse or velocity change alters the velocity at once, other forces and
// torques are not integrated because nothing is simulated.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 centerOfMass { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            if (mode == ForceMode.VelocityChange)
                velocity += force;
            else if (mode == ForceMode.Impulse)
                velocity += force / mass;
        }

        /// <summary>The velocity part only; the turning part is not simulated.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
        }

        /// <summary>Rotation is not simulated.</summary>
        public void AddRelativeTorque(Vector3 torque)
        {
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }
}

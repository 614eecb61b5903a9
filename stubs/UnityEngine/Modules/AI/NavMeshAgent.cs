// Stand-ins for UnityEngine.AI.NavMeshAgent and NavMeshSurface (Unity engine, navigation): plain
// replacements. A surface's BuildNavMesh marks that navigation data exists (RemoveData clears it);
// an active agent is on the navmesh while some data exists. The agent keeps its destination and
// settings and reports a straight path to the destination; nothing moves it except Move and Warp.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;
        bool m_HasPath;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }

        public bool isOnNavMesh
        {
            get { return isActiveAndEnabled && NavMeshSurface.s_Built.Count > 0; }
        }

        /// <summary>Paths are found at once.</summary>
        public bool pathPending
        {
            get { return false; }
        }

        public bool hasPath
        {
            get { return m_HasPath; }
        }

        public Vector3 destination
        {
            get { return m_HasPath ? m_Destination : transform.position; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public Vector3 pathEndPosition
        {
            get { return m_HasPath ? m_Destination : transform.position; }
        }

        /// <summary>The path is a straight line, so the next corner is its end.</summary>
        public Vector3 steeringTarget
        {
            get { return pathEndPosition; }
        }

        public float remainingDistance
        {
            get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; }
        }

        public void ResetPath()
        {
            m_HasPath = false;
        }

        public void Move(Vector3 offset)
        {
            transform.position += offset;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_HasPath = false;
            velocity = Vector3.zero;
            return true;
        }
    }

    public class NavMeshSurface : MonoBehaviour
    {
        internal static readonly HashSet<NavMeshSurface> s_Built = new HashSet<NavMeshSurface>();

        public void BuildNavMesh()
        {
            s_Built.Add(this);
        }

        public void RemoveData()
        {
            s_Built.Remove(this);
        }

        void OnDestroy()
        {
            s_Built.Remove(this);
        }
    }
}

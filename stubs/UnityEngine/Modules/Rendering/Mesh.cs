// Stand-ins for UnityEngine.Mesh, MeshFilter and TextMesh (Unity engine): plain replacements. A mesh
// keeps its vertices and triangles and gives the bounds of its vertices; a mesh filter keeps its mesh;
// a text mesh keeps its text. Nothing is drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public Bounds bounds
        {
            get
            {
                if (m_Vertices.Length == 0)
                    return new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(m_Vertices[0], Vector3.zero);
                for (int i = 1; i < m_Vertices.Length; i++)
                    b.Encapsulate(m_Vertices[i]);
                return b;
            }
        }

        internal void CopyFrom(Mesh source)
        {
            vertices = source == null ? null : source.m_Vertices;
            triangles = source == null ? null : source.m_Triangles;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
    }
}

// Stand-ins for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and ParticleSystemRenderer
// (Unity engine): plain replacements. A renderer keeps its materials, property block and settings and
// reports its bounds from its mesh and transform; nothing is drawn, so it is never visible.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        [System.NonSerialized]
        readonly MaterialProperties m_PropertyBlock = new MaterialProperties();
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool receiveShadows { get; set; } = true;

        /// <summary>Nothing is drawn, so no camera ever sees it.</summary>
        public bool isVisible
        {
            get { return false; }
        }

        /// <summary>The first material; a blank one is made when there is none yet.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null)
                    material = new Material();
                return m_Materials[0];
            }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length == 0 ? null : m_Materials[0]; }
            set { material = value; }
        }

        public Material[] materials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>World bounds of the mesh (from a MeshFilter on the object) or a point at the position.</summary>
        public virtual Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Mesh mesh = f != null ? f.sharedMesh : null;
                return WorldBounds(mesh);
            }
        }

        internal Bounds WorldBounds(Mesh mesh)
        {
            Transform t = transform;
            if (mesh == null)
                return new Bounds(t.position, Vector3.zero);
            Bounds local = mesh.bounds;
            Vector3 min = local.min, max = local.max;
            var world = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                world.Encapsulate(t.TransformPoint(corner));
            }
            return world;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
                m_PropertyBlock.CopyFrom(new MaterialProperties());
            else
                m_PropertyBlock.CopyFrom(properties.m_Properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.m_Properties.CopyFrom(m_PropertyBlock);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get { return WorldBounds(sharedMesh); }
        }

        /// <summary>Nothing is animated: the baked mesh is a copy of the shared mesh as it is.</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null)
                return;
            mesh.CopyFrom(sharedMesh);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}

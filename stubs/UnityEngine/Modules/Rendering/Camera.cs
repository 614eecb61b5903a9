// Stand-in for UnityEngine.Camera (Unity engine): plain replacement. Keeps its settings and does the
// real projection math (world <-> viewport <-> screen, rays) from its transform, field of view and
// pixel rectangle; renders nothing.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        float m_Aspect = -1f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = Mathf.Clamp(value, 0.00001f, 179f); }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowHDR { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Normalized viewport rectangle on the screen (or target texture).</summary>
        public Rect rect
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }

        float TargetWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        float TargetHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth, h = TargetHeight;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set
            {
                float w = TargetWidth, h = TargetHeight;
                if (w > 0f && h > 0f)
                    m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth
        {
            get { return Mathf.RoundToInt(pixelRect.width); }
        }

        public int pixelHeight
        {
            get { return Mathf.RoundToInt(pixelRect.height); }
        }

        /// <summary>Width over height of the pixel rectangle unless set explicitly.</summary>
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f)
                    return m_Aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in FindAll(typeof(Camera), false))
                {
                    var c = (Camera)o;
                    if (c.enabled && c.gameObject.CompareTag("MainCamera"))
                        return c;
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get { return FindAll(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray(); }
        }

        public void CopyFrom(Camera other)
        {
            if (other == null)
                return;
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Aspect = other.m_Aspect;
            m_Rect = other.m_Rect;
            depth = other.depth;
            cullingMask = other.cullingMask;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            depthTextureMode = other.depthTextureMode;
            renderingPath = other.renderingPath;
            allowHDR = other.allowHDR;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render()
        {
        }

        /// <summary>Nothing is drawn.</summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }

        // ---- projection math ----

        // Half extents of the view at distance 1 (perspective projection).
        void HalfExtents(out float halfW, out float halfH)
        {
            halfH = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            halfW = halfH * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfW, halfH;
            HalfExtents(out halfW, out halfH);
            // Behind the camera the projection flips, as the engine's does.
            float z = Mathf.Abs(local.z) < 1e-7f ? 1e-7f : local.z;
            float x = local.x / (z * halfW);
            float y = local.y / (z * halfH);
            return new Vector3(0.5f + 0.5f * x, 0.5f + 0.5f * y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfW, halfH;
            HalfExtents(out halfW, out halfH);
            float x = (position.x - 0.5f) * 2f;
            float y = (position.y - 0.5f) * 2f;
            var local = new Vector3(x * halfW * position.z, y * halfH * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            float w = p.width == 0f ? 1f : p.width;
            float h = p.height == 0f ? 1f : p.height;
            return new Vector3((position.x - p.x) / w, (position.y - p.y) / h, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}

// Stand-ins for UnityEngine.Light, Projector and ReflectionProbe (Unity engine): plain replacements
// that keep what is set on them; nothing is lit, projected or rendered.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public Texture cookie { get; set; }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        public Rendering.ReflectionProbeMode mode { get; set; } = Rendering.ReflectionProbeMode.Baked;
        public Rendering.ReflectionProbeRefreshMode refreshMode { get; set; } = Rendering.ReflectionProbeRefreshMode.OnAwake;
        public bool boxProjection { get; set; }
        public int cullingMask { get; set; } = -1;
        public float farClipPlane { get; set; } = 1000f;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);

        /// <summary>Nothing is rendered; the render id of the (empty) job is returned.</summary>
        public int RenderProbe()
        {
            return ++s_RenderId;
        }

        static int s_RenderId;
    }
}

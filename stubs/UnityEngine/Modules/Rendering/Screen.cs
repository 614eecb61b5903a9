// Stand-ins for UnityEngine.Screen, Resolution, Cursor, CursorLockMode, QualitySettings and
// RenderSettings (Unity engine): plain replacements. There is no display: the screen is one
// 1920x1080 desktop mode at 60 Hz, and everything set on these classes is kept and reported back
// until the engine is reset (EngineLoop.Reset, a new run), which brings back the start values.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static readonly Resolution s_Desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        static int s_Width = s_Desktop.width;
        static int s_Height = s_Desktop.height;

        public static int width
        {
            get { return s_Width; }
        }

        public static int height
        {
            get { return s_Height; }
        }

        public static bool fullScreen { get; set; } = true;

        static Screen()
        {
            EngineLoop.OnReset += () => { s_Width = s_Desktop.width; s_Height = s_Desktop.height; fullScreen = true; };
        }

        /// <summary>The desktop mode (in full screen, the mode last set).</summary>
        public static Resolution currentResolution
        {
            get
            {
                if (!fullScreen)
                    return s_Desktop;
                return new Resolution { width = s_Width, height = s_Height, refreshRate = s_Desktop.refreshRate };
            }
        }

        /// <summary>The modes the (one, stand-in) display offers.</summary>
        public static Resolution[] resolutions
        {
            get { return new[] { s_Desktop }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size takes effect at once here. In Unity the switch happens when the current
            // frame finishes, so width and height still read the old size until then.
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        static Cursor()
        {
            EngineLoop.OnReset += () => { visible = true; lockState = CursorLockMode.None; };
        }
    }

    public static class QualitySettings
    {
        static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = 3;

        static QualitySettings()
        {
            EngineLoop.OnReset += () =>
            {
                s_Level = 3;
                vSyncCount = 1;
                antiAliasing = 0;
                shadows = ShadowQuality.All;
                shadowResolution = ShadowResolution.Medium;
                shadowProjection = ShadowProjection.StableFit;
                shadowmaskMode = ShadowmaskMode.DistanceShadowmask;
                shadowCascades = 2;
                shadowDistance = 40f;
                shadowNearPlaneOffset = 3f;
            };
        }

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void SetQualityLevel(int index)
        {
            // Only the index changes here. Unity also applies that level's settings.
            s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
        }

        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static ShadowmaskMode shadowmaskMode { get; set; } = ShadowmaskMode.DistanceShadowmask;
        public static int shadowCascades { get; set; } = 2;
        public static float shadowDistance { get; set; } = 40f;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static float fogDensity { get; set; } = 0.01f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox { get; set; }

        static RenderSettings()
        {
            EngineLoop.OnReset += () => { fog = false; fogDensity = 0.01f; ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); skybox = null; };
        }
    }
}

// Stand-in for UnityEngine.SystemInfo (Unity engine): plain replacement; image effects count as supported.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static bool supportsImageEffects
        {
            get { return true; }
        }
    }
}

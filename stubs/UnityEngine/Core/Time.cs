// Stand-in for UnityEngine.Time (Unity engine): plain replacement driven by EngineLoop. A frame lasts a
// fixed 1/60 s of unscaled time, so runs are repeatable; timeScale scales game time.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameDuration = 1f / 60f;

        // Kept in double so that long runs do not drift.
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_FixedTime;
        internal static double s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;

        internal static void Reset()
        {
            s_Time = 0f;
            s_UnscaledTime = 0f;
            s_FixedTime = 0f;
            s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
        }

        public static float deltaTime
        {
            get { return s_InFixedStep ? s_FixedDeltaTime : FrameDuration * s_TimeScale; }
        }

        public static float unscaledDeltaTime
        {
            get { return FrameDuration; }
        }

        public static float smoothDeltaTime
        {
            get { return deltaTime; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        public static float time
        {
            get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
        }

        public static float fixedTime
        {
            get { return (float)s_FixedTime; }
        }

        public static float unscaledTime
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(s_Time - s_LevelLoadTime); }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_UnscaledTime; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        // Longest stretch of game time that fixed steps catch up on in one frame.
        internal const float MaximumDeltaTime = 1f / 3f;
    }
}

// Stand-in for UnityEngine.Video.VideoPlayer and its enums (Unity engine): plain replacement. Keeps
// its source and settings; Prepare finishes on the next frame (raising prepareCompleted), Play/Pause/
// Stop set the play state, setting time seeks at once. Nothing is decoded: a prepared video is an
// empty stream (no frames, at a nominal 30 frames per second), and time does not run it out.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;

        [System.NonSerialized]
        bool m_PreparePending;

        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        [field: System.NonSerialized]
        public bool isPrepared { get; private set; }

        [field: System.NonSerialized]
        public bool isPlaying { get; private set; }

        double m_Time;

        /// <summary>Setting the time seeks at once and raises seekCompleted.</summary>
        public double time
        {
            get { return m_Time; }
            set
            {
                m_Time = value;
                if (seekCompleted != null)
                    seekCompleted(this);
            }
        }

        public ulong frameCount
        {
            get { return 0; }
        }

        public float frameRate
        {
            get { return isPrepared ? 30f : 0f; }
        }

        public void Prepare()
        {
            if (isPrepared || m_PreparePending)
                return;
            m_PreparePending = true;
            EngineLoop.OnFrame += FinishPrepare;
        }

        void FinishPrepare()
        {
            EngineLoop.OnFrame -= FinishPrepare;
            if (!m_PreparePending)
                return;
            m_PreparePending = false;
            isPrepared = true;
            if (prepareCompleted != null)
                prepareCompleted(this);
        }

        public void Play()
        {
            Prepare();
            isPlaying = true;
        }

        public void Pause()
        {
            Prepare();
            isPlaying = false;
        }

        public void Stop()
        {
            m_PreparePending = false;
            EngineLoop.OnFrame -= FinishPrepare;
            isPrepared = false;
            isPlaying = false;
            m_Time = 0;
        }
    }

    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2
    }

    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3
    }
}

// Stand-ins for UnityEngine.AudioSource, AudioRolloffMode and AudioSettings (Unity engine): plain
// replacements. A source keeps its clip and settings; Play/PlayOneShot/PlayScheduled make it report
// isPlaying until Stop or Pause. Nothing is heard and time does not run a clip out.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [System.NonSerialized]
        bool m_Paused;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float time { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        [field: System.NonSerialized]
        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0f;
            isPlaying = true;
            m_Paused = false;
        }

        /// <summary>Playback would start at the given DSP time; it counts as playing from now.</summary>
        public void PlayScheduled(double time)
        {
            Play();
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
                return;
            isPlaying = true;
            m_Paused = false;
        }

        public void Stop()
        {
            isPlaying = false;
            m_Paused = false;
            time = 0f;
        }

        public void Pause()
        {
            if (isPlaying)
                m_Paused = true;
            isPlaying = false;
        }

        public void UnPause()
        {
            if (m_Paused)
                isPlaying = true;
            m_Paused = false;
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public static class AudioSettings
    {
        /// <summary>The audio clock: follows the game's unscaled time.</summary>
        public static double dspTime
        {
            get { return Time.realtimeSinceStartup; }
        }
    }
}

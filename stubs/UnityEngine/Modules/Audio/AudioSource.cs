// Stand-ins for UnityEngine.AudioSource, AudioRolloffMode and AudioSettings (Unity engine): plain
// replacements. A source keeps its clip and settings; Play/PlayOneShot/PlayScheduled make it report
// isPlaying until Stop or Pause. Nothing is heard, but a played clip runs: each frame its time moves on by
// the frame's unscaled time times the pitch (audio does not follow Time.timeScale), and a clip that is
// not looping stops at its length (a looping one starts over).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> s_Playing = new List<AudioSource>();

        static AudioSource()
        {
            EngineLoop.OnFrame += AdvancePlaying;
            EngineLoop.OnReset += s_Playing.Clear;
        }

        static void AdvancePlaying()
        {
            AudioSource[] playing = s_Playing.ToArray();
            s_Playing.Clear();
            foreach (AudioSource source in playing)
            {
                if (source == null || !source.isPlaying || source.clip == null)
                    continue;
                float length = source.clip.length;
                source.time += Time.unscaledDeltaTime * source.pitch;
                if (source.time >= length)
                {
                    if (!source.loop)
                    {
                        source.Stop();
                        continue;
                    }
                    source.time = length > 0f ? source.time % length : 0f;
                }
                s_Playing.Add(source);
            }
        }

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
            Run();
        }

        void Run()
        {
            if (!s_Playing.Contains(this))
                s_Playing.Add(this);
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
            {
                isPlaying = true;
                Run();
            }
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

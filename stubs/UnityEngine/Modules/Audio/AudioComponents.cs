// Stand-ins for UnityEngine.AudioListener, AudioLowPassFilter, AudioReverbZone and AudioReverbPreset
// (Unity engine): plain replacements that keep what is set on them; nothing is heard or filtered.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public class AudioReverbZone : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.Generic;
    }

    public enum AudioReverbPreset
    {
        Off = 0,
        Generic = 1,
        Livingroom = 5,
        Hallway = 13
    }
}

// Stand-in for UnityEngine.AudioClip and AudioDataLoadState (Unity engine): plain replacement. A clip
// keeps its sample count and frequency (its length follows from them); its data is always loaded.
// The parameterless constructor gives the blank placeholder that Resources.Load hands out.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip()
        {
        }

        public int samples { get; internal set; }
        public int frequency { get; internal set; } = 44100;

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public AudioDataLoadState loadState
        {
            get { return AudioDataLoadState.Loaded; }
        }
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }
}

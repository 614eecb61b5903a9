// Stand-in for UnityEngine.AudioClip and AudioDataLoadState (Unity engine): plain replacement. A clip
// keeps its sample count and frequency (its length follows from them); its data is always loaded.
// The parameterless constructor gives the blank placeholder that Resources.Load hands out; for a WAV file
// Resources.Load reads the sample count and frequency from the file's header.
using System;
using System.IO;
using System.Text;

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

        // Reads the "fmt " chunk (channels, sample rate, bits per sample) and the size of the "data"
        // chunk of a RIFF WAVE file; the samples are not kept.
        internal void ReadWavHeader(string file)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                    return;
                reader.ReadUInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                    return;
                int channels = 1, bits = 8;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    uint size = reader.ReadUInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.ReadUInt16();
                        channels = reader.ReadUInt16();
                        frequency = (int)reader.ReadUInt32();
                        reader.ReadUInt32();
                        reader.ReadUInt16();
                        bits = reader.ReadUInt16();
                    }
                    else if (id == "data")
                    {
                        samples = (int)(size / (uint)Math.Max(1, channels * bits / 8));
                        return;
                    }
                    reader.BaseStream.Position = next;
                }
            }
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

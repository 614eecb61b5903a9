// Stand-ins for UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity engine): plain replacements.
// A mixer keeps its exposed float parameters and its groups (a blank mixer has the one "Master"
// group); nothing is mixed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();

        public AudioMixer()
        {
            m_Groups.Add(new AudioMixerGroup("Master"));
        }

        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Floats.TryGetValue(name, out value);
        }

        public bool ClearFloat(string name)
        {
            return m_Floats.Remove(name);
        }

        /// <summary>The groups whose path ("Master/…") contains subPath, ignoring case.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup g in m_Groups)
                if (string.IsNullOrEmpty(subPath) || g.m_Path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)
                    found.Add(g);
            return found.ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        internal readonly string m_Path;

        public AudioMixerGroup()
        {
            m_Path = string.Empty;
        }

        internal AudioMixerGroup(string path)
        {
            m_Path = path;
            name = path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}

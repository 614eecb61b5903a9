/*
 * Describes voice clips with their subtitle timings. Each clip is loaded lazily from Resources by
 * path and cached in its entry until unloaded.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AudioEntry
{
    public string id;
    public string audioPath;

    [SerializeField] private AudioClip audioClip;
    public List<SubtitleEntry> subtitles;

    /// <summary>
    /// True until a clip has been loaded or assigned.
    /// </summary>
    public bool isNull { get { return (audioClip == null); } }

    public AudioClip GetAudio()
    {
        if (audioClip == null)
        {
            LoadAudio();
        }
        return audioClip;
    }

    public void LoadAudio(AudioClip clip)
    {
        audioClip = clip;
        if (audioClip == null)
        {
            Debug.Log("Input audio clip is null");
        }
    }

    public void LoadAudio()
    {
        if (audioPath != null && audioPath.Length > 0 && audioClip == null)
        {
            audioClip = Resources.Load<AudioClip>(audioPath);
            if (audioClip == null)
            {
                Debug.Log("Audio file [" + id + "] failed to load");
            }
        }
    }

    /// <summary>
    /// Skipped when audioPath is empty, so a clip assigned directly without a path stays
    /// referenced.
    /// </summary>
    public void UnloadAudio()
    {
        if (audioClip != null && audioPath != null && audioPath.Length > 0)
        {
            Resources.UnloadAsset(audioClip);
            audioClip = null;
        }
    }
}

[System.Serializable]
public class SubtitleEntry
{
    public string id;
    public float startTime;
    public float endTime;
    public string localID;
    public string subtitle;
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class containing all custom soundtracks as lists of clips.
/// </summary>
[Serializable]
public class SoundClipManager
{
    /// <summary>
    /// Classic footsteps depending on material type.
    /// </summary>
    public FootStepSoundClips classicFootSteps;

    /// <summary>
    /// Sounds used at flicker light effect. Could be shared between lights.
    /// </summary>
    [Header("Lights effects shared")] public List<AudioClip> lightsFlickers;
}

/// <summary>
/// Classic footsteps depending on material type.
/// </summary>
[Serializable]
public class FootStepSoundClips
{
    /// <summary>
    /// One clip list per floor material, filled in the editor; any list may be left empty.
    /// </summary>
    public List<AudioClip> carpet;
    public List<AudioClip> concrete;
    public List<AudioClip> debris;
    public List<AudioClip> grass;
    public List<AudioClip> metal;
    public List<AudioClip> soil;
    public List<AudioClip> stone;
    public List<AudioClip> wooden;
}

/// <summary>
/// Serializable so Unity can show and save these lists as a nested block in the inspector; each
/// list holds the clip variants for one door action.
/// </summary>
[Serializable]
public class DoorSoundClips
{
    /// <summary>
    /// Hinge sounds are kept apart from the slam so a close can use either.
    /// </summary>
    public List<AudioClip> closeHinge;
    public List<AudioClip> openHinge;
    public List<AudioClip> closeSlam;

    public List<AudioClip> locked;
    public List<AudioClip> unlock;
    public List<AudioClip> open;
}

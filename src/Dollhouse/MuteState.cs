namespace Dollhouse
{
    /// <summary>
    /// What the skip text of the cinematics bars shows about muting: nothing, that muting is
    /// possible, or the current muted state.
    /// </summary>
    public enum MuteState
    {
        Hidden,
        CanMute,
        Muted,
        Mute,
        UnMute,
    }
}

namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The state of a recording station, stored as int in its network state id (0, Idle, is the
    /// state a new station starts in).
    /// </summary>
    public enum StationState
    {
        Idle,
        Processing,
        Finished,
        Cooldown,
    }
}

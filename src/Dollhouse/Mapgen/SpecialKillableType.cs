namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The special (non-vanquishable) character containers: tutorial, false awakening, prison and
    /// final boss. Only used by name and as dictionary keys.
    /// </summary>
    public enum SpecialKillableType
    {
        Tutorial,
        FalseAwakening,
        Prison,
        FinalBoss,
    }
}

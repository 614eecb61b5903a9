namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The death traps a level may place.
    /// </summary>
    public enum TrapType
    {
        WallBlades,
        HarderWallBlades,
        WallSpears,
        CeilingSwing,
        CeilingDrop,
    }
}

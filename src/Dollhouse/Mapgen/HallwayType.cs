namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The shape of a hallway piece, named after the letter its openings draw (End: one opening).
    /// </summary>
    public enum HallwayType
    {
        End,
        I,
        L,
        T,
        U,
        X,
    }
}

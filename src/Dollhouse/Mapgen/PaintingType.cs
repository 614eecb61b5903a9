namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The frame shape of a painting.
    /// </summary>
    public enum PaintingType
    {
        Portrait,
        Landscape,
    }
}

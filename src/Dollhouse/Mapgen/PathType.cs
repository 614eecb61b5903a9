namespace Dollhouse.Mapgen
{
    /// <summary>
    /// How two connected map nodes are joined: an open passage or a door.
    /// </summary>
    public enum PathType
    {
        Clear,
        Door,
    }
}

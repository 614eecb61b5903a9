namespace Dollhouse.Mapgen
{
    /// <summary>
    /// What a map grid cell holds. A new MapNode is Impassable until the generator marks it.
    /// </summary>
    public enum NodeType
    {
        Impassable,
        Hall,
        Room,
    }
}

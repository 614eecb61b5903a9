namespace Dollhouse
{
    /// <summary>
    /// The difficulty the save was started with. Normal is 0, the default of a new save.
    /// </summary>
    public enum PlaythroughType
    {
        Normal,
        Adventure,
        Hardcore,
    }
}

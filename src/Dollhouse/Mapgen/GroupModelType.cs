namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The kind of props a GroupModelController places.
    /// </summary>
    public enum GroupModelType
    {
        WallFixtures,
        SmallFurnitures,
        LargeFurnitures,
        CornerFurnitures,
        CenterFurnitures,
        Decal,
        DoorPlanks,
        NestedProps,
        Debris,
        Mannequins,
    }
}

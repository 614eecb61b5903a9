namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The kind of room a door or room model leads into. Doors with no room get NormalRoom.
    /// None is the hallway (no room) for ambient music; Unknown is a type no door is given.
    /// </summary>
    public enum MapRoomType
    {
        None,
        NormalRoom,
        PuzzleRoom,
        TreasureRoom,
        CuttingRoom,
        DressingRoom,
        FinalEntryRoom,
        FinalExitRoom,
        Unknown,
    }
}

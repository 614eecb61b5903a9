namespace Dollhouse
{
    /// <summary>
    /// Milestones reached in the current level (kept as a list in LevelProgresData, not as bit flags).
    /// </summary>
    public enum CompletedLevelSectionsType
    {
        ReachedSafeRoom,
        HaveMasterKey,
        ReachedExitRoom,
        CompletedLevel,
        DoneCutscenes,
    }
}

namespace Dollhouse
{
    /// <summary>
    /// What a station did with a collected recording; stored as int in IPlayerState.invRecs.processedState,
    /// where -1 marks an unprocessed slot and the HUD counts 0 as cleansed, 1 as blacklisted, 2 as purified.
    /// </summary>
    public enum RecordingProcessedState
    {
        Unprocessed = -1,
        Cleanse = 0,
        Blacklisted = 1,
        Purified = 2,
    }
}

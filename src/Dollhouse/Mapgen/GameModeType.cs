namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The kind of game being played (DollhouseAPI.curGameMode). CAMPAIGN is 0, the default.
    /// </summary>
    public enum GameModeType
    {
        CAMPAIGN,
        VERSUS,
    }
}

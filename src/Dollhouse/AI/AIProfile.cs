namespace Dollhouse.AI
{
    /// <summary>
    /// The behaviour a monster is set up with (MonsterAIController.Setup).
    /// </summary>
    public enum AIProfile
    {
        Stalker,
        Wanderer,
        Patroller,
        Mannequin,
        Materializer,
        Decoy,
        Emily,
    }
}

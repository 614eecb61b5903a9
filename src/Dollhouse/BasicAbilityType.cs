namespace Dollhouse
{
    /// <summary>
    /// Ids of the abilities a player can load (IPlayerState.invBottles.abilityIDs). 0 is the
    /// flash, 1 the character's own ability (AbilityEnabler, GetAbilityFromID: ids 0 and 1 are the
    /// character's defaults). The basic abilities from 2 on are in an inferred (alphabetical) order.
    /// </summary>
    public enum BasicAbilityType
    {
        CharacterSpecific = 1,
        Awaken = 2,  // 2.. inferred order
        Disguise,
        Distract,
        Fleet,
        Ghost,
        Pacify,
        Pass,
        Shatter,
    }
}

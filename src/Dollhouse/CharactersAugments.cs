namespace Dollhouse
{
    /// <summary>
    /// Ids of the characters' own upgrades (PlayerUpgradeType.CharactersUpgrade). The id is the
    /// character id (UpgradeMenuController.GetAugmentFromID returns playableCharacters[id]'s upgrade).
    /// </summary>
    public enum CharactersAugments
    {
        F_MARIE_SEE = 0,  // Marie
        EvelynsLastWill = 6,  // Evelyn
        LastLaugh = 12,  // inferred: the kill-target revenge has no numbered use; Gray (12) is one of the ids left
    }
}

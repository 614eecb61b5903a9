namespace Dollhouse
{
    /// <summary>
    /// The kind of an upgrade (ability or augment). Stored as int in network events and in the
    /// saved augment type lists (PlayerUpgradeRefs.GetAugmentTypes). Values inferred: the playable
    /// kinds first, in the order of PlayerUpgradeLists; NA is the "no kind" of an empty loadout slot.
    /// </summary>
    public enum PlayerUpgradeType
    {
        NormAbility,
        KeyAugment,
        ChalkAugment,
        BottleAugment,
        WardrobeAugment,
        EyeAugment,
        ChargeAugment,
        CharactersUpgrade,  // a character's own upgrade; its augment id is the character id
        PersonalAugment,
        Unselected,
        NA,
        // Inferred aliases: PlayerUpgradeRefs.GetAugmentIDs skips only CharactersUpgrade, Unselected,
        // NA and PersonalAugment and says every other kind has a list, so these two share the
        // value of a kind that has one (abilities) or is skipped (the character's own stat boost).
        AbilitiesUpgrade = NormAbility,
        ConversionChanceBoost = PersonalAugment,
    }
}

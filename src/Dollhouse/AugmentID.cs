namespace Dollhouse
{
    /// <summary>
    /// Ids of the chalk augments (PlayerUpgradeType.ChalkAugment), as sent in TriggeredAugmentEvent.id
    /// and passed to AugmentsChalks.PlaySfx. Values from the ids the scripts test: 1 is the erase
    /// augment (slows and calls out the pursuer; PlaySfx 1 plays the erase clip), 5 the caution augment.
    /// </summary>
    public enum AugmentID
    {
        Chalk_Call = 1,  // erase: call out the pursuer
        Chalk_Caution = 5,  // caution: reveal the pursuer
    }
}

namespace Dollhouse
{
    /// <summary>
    /// Ids of the wardrobe augments (PlayerUpgradeType.WardrobeAugment).
    /// </summary>
    public enum WardrobeAugments
    {
        ScavengerHunt = 0,  // inferred: heels 1, tights 2, veil 3, couture 4 and 5 are used by number; 0 is left
    }
}

namespace Dollhouse
{
    /// <summary>
    /// Ids of the charge (flash) augments (PlayerUpgradeType.ChargeAugment), in the order of the
    /// AugmentsCharges sections: energize 0, surge 1, renewal 2, enlight 3, charga 4, overload 5.
    /// </summary>
    public enum ChargeType
    {
        EnlightenedAuraOfDiscovery = 3,  // enlight: chance of an extra charge
        Overload = 5,  // overload: flash slows more
    }
}

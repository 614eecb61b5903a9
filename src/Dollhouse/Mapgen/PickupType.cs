namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The pickups placed on a map. Values index SaveWrapper.pickupsCollected (9 slots): Chalk 0,
    /// Key 3, RepairKit 4 and Bottle 5 are written with those numbers by their pickups; 2 is the clue
    /// and 7 the tape (not pickups), 8 the stars. Charge 1 and Recording 6 are inferred from the
    /// slots left; the stars and the vinyl have no slot of their own and follow.
    /// </summary>
    public enum PickupType
    {
        Chalk = 0,
        Charge = 1,  // inferred
        Key = 3,
        RepairKit = 4,
        Bottle = 5,
        Recording = 6,  // inferred
        StarBronze = 8,  // star slot
        StarSilver,
        StarGold,
        Vinyl,
    }
}

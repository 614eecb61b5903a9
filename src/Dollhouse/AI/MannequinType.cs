namespace Dollhouse.AI
{
    /// <summary>
    /// How a mannequin reacts to the flash. Eight kinds (MonsterSwarmController keeps one texture
    /// type per kind in an 8-slot array).
    /// </summary>
    public enum MannequinType
    {
        FlashOnce,
        FlashMult,
        CantFlash,
        FlashOnceMustDestroy,
        FlashMultMustDestroy,
        FlashOnceMoveFaster,
        FlashMultHaveHeal,
        Hell,
    }
}

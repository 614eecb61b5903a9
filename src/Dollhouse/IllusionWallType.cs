namespace Dollhouse
{
    /// <summary>
    /// The kinds of memory block wall, in the order of MemoryBlockController's default wallTypes.
    /// </summary>
    public enum IllusionWallType
    {
        Fake,
        FlashOnce,
        FlashOnceNoFadeIn,
        FlashMulti,
        FlashMultNoFadeIn,
        Solid,
    }
}

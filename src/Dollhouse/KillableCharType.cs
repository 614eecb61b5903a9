namespace Dollhouse
{
    /// <summary>
    /// The characters that can be vanquished. Values index per-character arrays: the photo save
    /// rows (SaveWrapper.photoCollected, 8 rows, written at [(int)lastVanquished] and at GHOST's
    /// row; PauseMenuController reads row 0 as Alice, 1 Katherine, 2 Dahlia, 3 Evelyn, 4 Ivy,
    /// 5 Vesper, 6 Rose and the last as the ghost's) and the movie death count (7 slots, every
    /// character but GHOST).
    /// </summary>
    public enum KillableCharType
    {
        Alice = 0,
        Katherine = 1,
        Dahlia = 2,
        Evelyn = 3,
        Ivy = 4,
        Vesper = 5,
        Rose = 6,
        GHOST = 7,
    }
}

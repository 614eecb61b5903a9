namespace Dollhouse
{
    /// <summary>
    /// What an on-screen interest indicator points at (HUD threat indicators).
    /// </summary>
    public enum InterestIndicatorType
    {
        Player,
        Monster,
        Monster_Zero,
        Monster_One,
        Mannequin,
        Recording,
        StephenRec,
        KingRewind,
        DahliaDeceive,
        IvyDrawn,
        Doodle,
    }
}

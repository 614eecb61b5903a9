namespace Dollhouse.PlayerController
{
    /// <summary>
    /// How the player moves during a cutscene.
    /// </summary>
    public enum CutscenePlayerMotionType
    {
        Walking,
        WalkForwardOnly,
        Seated,
        FixedLength,
    }
}

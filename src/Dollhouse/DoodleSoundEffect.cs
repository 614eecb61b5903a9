namespace Dollhouse
{
    /// <summary>
    /// Ids for InteractionController.PlayDoodleSound: 0 the placement clip; any id without a clip of
    /// its own (here 2) the cannot-use clip.
    /// </summary>
    public enum DoodleSoundEffect
    {
        Draw = 0,
        FailedToDraw = 2,
    }
}

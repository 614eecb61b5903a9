namespace Dollhouse
{
    /// <summary>
    /// Which clip a window movies projector shows on the red carpet.
    /// </summary>
    public enum WindowMoviesProjectionType
    {
        StartClip,
        LeftClip,
        RightClip,
    }
}

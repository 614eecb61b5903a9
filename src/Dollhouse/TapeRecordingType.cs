namespace Dollhouse
{
    /// <summary>
    /// Which tape recording a TapeRecordingController plays.
    /// </summary>
    public enum TapeRecordingType
    {
        Emily,
        FinalLevel,
        Epilogue,
    }
}

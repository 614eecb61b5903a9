// Global event RecordingPlayback;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(RecordingPlayback).
using Bolt;

public class RecordingPlayback : Event
{
    RecordingPlayback(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public int recID { get; set; }
    public bool isPleaseStandby { get; set; }
    public float timeAdded { get; set; }

    public static RecordingPlayback Create(GlobalTargets targets)
    {
        return new RecordingPlayback(targets, ReliabilityModes.ReliableOrdered);
    }

    public static RecordingPlayback Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new RecordingPlayback(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

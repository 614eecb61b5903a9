// Global event RecordingSpawnEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(RecordingSpawnEvent).
using Bolt;

public class RecordingSpawnEvent : Event
{
    RecordingSpawnEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public float NextSpawn { get; set; }
    public int SpawnAmount { get; set; }

    public static RecordingSpawnEvent Create(GlobalTargets targets)
    {
        return new RecordingSpawnEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static RecordingSpawnEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new RecordingSpawnEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

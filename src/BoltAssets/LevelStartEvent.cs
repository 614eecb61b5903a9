// Global event LevelStartEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(LevelStartEvent).
using Bolt;

public class LevelStartEvent : Event
{
    LevelStartEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public float targetStartTime { get; set; }
    public float targetEndTime { get; set; }

    public static LevelStartEvent Create(GlobalTargets targets)
    {
        return new LevelStartEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static LevelStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new LevelStartEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

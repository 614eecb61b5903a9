// Global event LevelEndEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(LevelEndEvent).
using Bolt;

public class LevelEndEvent : Event
{
    LevelEndEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public static LevelEndEvent Create(GlobalTargets targets)
    {
        return new LevelEndEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static LevelEndEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new LevelEndEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

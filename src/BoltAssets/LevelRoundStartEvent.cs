// Global event LevelRoundStartEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(LevelRoundStartEvent).
using Bolt;

public class LevelRoundStartEvent : Event
{
    LevelRoundStartEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public static LevelRoundStartEvent Create(GlobalTargets targets)
    {
        return new LevelRoundStartEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static LevelRoundStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new LevelRoundStartEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

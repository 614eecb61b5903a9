// Global event TriggeredAugmentEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(TriggeredAugmentEvent).
using Bolt;

public class TriggeredAugmentEvent : Event
{
    TriggeredAugmentEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public BoltEntity viewer { get; set; }
    public BoltEntity target { get; set; }
    public int category { get; set; }
    public int id { get; set; }

    public static TriggeredAugmentEvent Create(GlobalTargets targets)
    {
        return new TriggeredAugmentEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static TriggeredAugmentEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new TriggeredAugmentEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

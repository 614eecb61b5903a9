// Global event MapgenEndEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(MapgenEndEvent).
using Bolt;

public class MapgenEndEvent : Event
{
    MapgenEndEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public static MapgenEndEvent Create(GlobalTargets targets)
    {
        return new MapgenEndEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static MapgenEndEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new MapgenEndEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

// Global event MapgenOptimizeStartEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(MapgenOptimizeStartEvent).
using Bolt;

public class MapgenOptimizeStartEvent : Event
{
    MapgenOptimizeStartEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public static MapgenOptimizeStartEvent Create(GlobalTargets targets)
    {
        return new MapgenOptimizeStartEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static MapgenOptimizeStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new MapgenOptimizeStartEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

// Global event MapgenStartEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(MapgenStartEvent).
using Bolt;

public class MapgenStartEvent : Event
{
    MapgenStartEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public static MapgenStartEvent Create(GlobalTargets targets)
    {
        return new MapgenStartEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static MapgenStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new MapgenStartEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

// Global event MapgenOptimizerEndEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(MapgenOptimizerEndEvent).
using Bolt;

public class MapgenOptimizerEndEvent : Event
{
    MapgenOptimizerEndEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public static MapgenOptimizerEndEvent Create(GlobalTargets targets)
    {
        return new MapgenOptimizerEndEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static MapgenOptimizerEndEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new MapgenOptimizerEndEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

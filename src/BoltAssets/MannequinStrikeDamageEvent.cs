// Global event MannequinStrikeDamageEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(MannequinStrikeDamageEvent).
using Bolt;

public class MannequinStrikeDamageEvent : Event
{
    MannequinStrikeDamageEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public BoltEntity executer { get; set; }
    public bool hasNegativeEffect { get; set; }

    public static MannequinStrikeDamageEvent Create(GlobalTargets targets)
    {
        return new MannequinStrikeDamageEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static MannequinStrikeDamageEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new MannequinStrikeDamageEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

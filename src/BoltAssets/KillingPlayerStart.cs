// Global event KillingPlayerStart;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(KillingPlayerStart).
using Bolt;

public class KillingPlayerStart : Event
{
    KillingPlayerStart(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public BoltEntity killer { get; set; }
    public BoltEntity killed { get; set; }

    public static KillingPlayerStart Create(GlobalTargets targets)
    {
        return new KillingPlayerStart(targets, ReliabilityModes.ReliableOrdered);
    }

    public static KillingPlayerStart Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new KillingPlayerStart(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

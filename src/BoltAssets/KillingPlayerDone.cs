// Global event KillingPlayerDone;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(KillingPlayerDone).
using Bolt;

public class KillingPlayerDone : Event
{
    KillingPlayerDone(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public BoltEntity killer { get; set; }
    public BoltEntity killed { get; set; }

    public static KillingPlayerDone Create(GlobalTargets targets)
    {
        return new KillingPlayerDone(targets, ReliabilityModes.ReliableOrdered);
    }

    public static KillingPlayerDone Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new KillingPlayerDone(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

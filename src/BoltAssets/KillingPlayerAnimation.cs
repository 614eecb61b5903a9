// Global event KillingPlayerAnimation;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(KillingPlayerAnimation).
using Bolt;

public class KillingPlayerAnimation : Event
{
    KillingPlayerAnimation(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public BoltEntity killer { get; set; }
    public BoltEntity victim { get; set; }
    public bool killedCorrectTarget { get; set; }
    public int bottle { get; set; }
    public int lens { get; set; }
    public int recs { get; set; }
    public int chalks { get; set; }
    public int keys { get; set; }

    public static KillingPlayerAnimation Create(GlobalTargets targets)
    {
        return new KillingPlayerAnimation(targets, ReliabilityModes.ReliableOrdered);
    }

    public static KillingPlayerAnimation Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new KillingPlayerAnimation(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

// Global event SendPrepDataEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(SendPrepDataEvent).
using Bolt;

public class SendPrepDataEvent : Event
{
    SendPrepDataEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public string id { get; set; }
    public int characterID { get; set; }

    public static SendPrepDataEvent Create(GlobalTargets targets)
    {
        return new SendPrepDataEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static SendPrepDataEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new SendPrepDataEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

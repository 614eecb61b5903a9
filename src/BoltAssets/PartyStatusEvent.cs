// Global event PartyStatusEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(PartyStatusEvent).
using Bolt;

public class PartyStatusEvent : Event
{
    PartyStatusEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public int cmd { get; set; }
    public string playerID1 { get; set; }
    public string playerID2 { get; set; }
    public string playerID3 { get; set; }
    public string playerID4 { get; set; }
    public string playerID5 { get; set; }
    public string playerID6 { get; set; }
    public string playerID7 { get; set; }
    public string playerID8 { get; set; }

    public static PartyStatusEvent Create(GlobalTargets targets)
    {
        return new PartyStatusEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static PartyStatusEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new PartyStatusEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

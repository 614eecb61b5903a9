// Global event SendPrepToServer;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(SendPrepToServer).
using Bolt;

public class SendPrepToServer : Event
{
    SendPrepToServer(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public int curCharacterID { get; set; }
    public int outfitID { get; set; }
    public string doodleIDs { get; set; }
    public string abilityIDs { get; set; }
    public string augmentIDs { get; set; }
    public string augmentTypes { get; set; }

    public static SendPrepToServer Create(GlobalTargets targets)
    {
        return new SendPrepToServer(targets, ReliabilityModes.ReliableOrdered);
    }

    public static SendPrepToServer Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new SendPrepToServer(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

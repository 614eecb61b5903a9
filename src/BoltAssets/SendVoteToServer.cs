// Global event SendVoteToServer;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(SendVoteToServer).
using Bolt;

public class SendVoteToServer : Event
{
    SendVoteToServer(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public bool isReady { get; set; }
    public int theme { get; set; }
    public int size { get; set; }
    public int budget { get; set; }
    public int duration { get; set; }

    public static SendVoteToServer Create(GlobalTargets targets)
    {
        return new SendVoteToServer(targets, ReliabilityModes.ReliableOrdered);
    }

    public static SendVoteToServer Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new SendVoteToServer(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

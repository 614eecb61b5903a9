// Global event ShowVoteResults;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(ShowVoteResults).
using Bolt;

public class ShowVoteResults : Event
{
    ShowVoteResults(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public int theme { get; set; }
    public int size { get; set; }
    public int budget { get; set; }
    public int duration { get; set; }

    public static ShowVoteResults Create(GlobalTargets targets)
    {
        return new ShowVoteResults(targets, ReliabilityModes.ReliableOrdered);
    }

    public static ShowVoteResults Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new ShowVoteResults(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

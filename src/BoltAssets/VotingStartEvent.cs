// Global event VotingStartEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(VotingStartEvent).
using Bolt;

public class VotingStartEvent : Event
{
    VotingStartEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public static VotingStartEvent Create(GlobalTargets targets)
    {
        return new VotingStartEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static VotingStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new VotingStartEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

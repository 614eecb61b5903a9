// Global event UpdateMessages;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(UpdateMessages).
using Bolt;

public class UpdateMessages : Event
{
    UpdateMessages(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public string message { get; set; }
    public string time { get; set; }

    public static UpdateMessages Create(GlobalTargets targets)
    {
        return new UpdateMessages(targets, ReliabilityModes.ReliableOrdered);
    }

    public static UpdateMessages Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new UpdateMessages(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

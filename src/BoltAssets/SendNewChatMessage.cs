// Global event SendNewChatMessage;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(SendNewChatMessage).
using Bolt;

public class SendNewChatMessage : Event
{
    SendNewChatMessage(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public string message { get; set; }

    public static SendNewChatMessage Create(GlobalTargets targets)
    {
        return new SendNewChatMessage(targets, ReliabilityModes.ReliableOrdered);
    }

    public static SendNewChatMessage Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new SendNewChatMessage(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

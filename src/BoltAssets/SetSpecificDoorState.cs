// Global event SetSpecificDoorState;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(SetSpecificDoorState).
using Bolt;

public class SetSpecificDoorState : Event
{
    SetSpecificDoorState(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public BoltEntity TargetDoor { get; set; }
    public bool newDoorState { get; set; }

    public static SetSpecificDoorState Create(GlobalTargets targets)
    {
        return new SetSpecificDoorState(targets, ReliabilityModes.ReliableOrdered);
    }

    public static SetSpecificDoorState Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new SetSpecificDoorState(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

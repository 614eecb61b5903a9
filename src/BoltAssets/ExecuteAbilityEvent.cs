// Global event ExecuteAbilityEvent;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// Send() delivers it to GlobalEventListener.OnEvent(ExecuteAbilityEvent).
using Bolt;

public class ExecuteAbilityEvent : Event
{
    ExecuteAbilityEvent(GlobalTargets targets, ReliabilityModes reliability)
        : base(targets, reliability)
    {
    }

    public BoltEntity executer { get; set; }
    public int characterID { get; set; }
    public int abilityID { get; set; }

    public static ExecuteAbilityEvent Create(GlobalTargets targets)
    {
        return new ExecuteAbilityEvent(targets, ReliabilityModes.ReliableOrdered);
    }

    public static ExecuteAbilityEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return new ExecuteAbilityEvent(targets, reliability);
    }

    protected internal override void Dispatch(GlobalEventListener listener)
    {
        listener.OnEvent(this);
    }
}

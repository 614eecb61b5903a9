// Stand-in for BoltGlobalBehaviourAttribute (Photon Bolt networking plug-in): plain replacement. Marks a
// MonoBehaviour that Bolt creates by itself when it starts (on its own GameObject, kept across scene
// loads) and destroys when it shuts down; with a mode, only when Bolt starts in that mode.
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class BoltGlobalBehaviourAttribute : Attribute
{
    /// <summary>Created in every mode.</summary>
    public BoltGlobalBehaviourAttribute()
        : this(BoltNetworkModes.None)
    {
    }

    public BoltGlobalBehaviourAttribute(BoltNetworkModes mode)
    {
        Mode = mode;
    }

    /// <summary>The mode it is created in; None means every mode.</summary>
    public BoltNetworkModes Mode { get; private set; }
}

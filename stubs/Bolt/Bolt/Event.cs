// Stand-in for Bolt.Event (Photon Bolt networking plug-in): plain replacement, the base of the game's
// global events. Send() queues the event; on the next frame it is delivered to every enabled
// GlobalEventListener in this process (the only peer, so every target includes it), raised by this
// process: RaisedBy null, FromSelf true.
namespace Bolt
{
    public abstract class Event
    {
        protected Event(GlobalTargets targets, ReliabilityModes reliability)
        {
            Targets = targets;
            Reliability = reliability;
        }

        public GlobalTargets Targets { get; private set; }
        public ReliabilityModes Reliability { get; private set; }

        /// <summary>The connection the event came from; null for an event raised in this process.</summary>
        public BoltConnection RaisedBy { get; internal set; }

        public bool FromSelf { get; internal set; }

        public void Send()
        {
            RaisedBy = null;
            FromSelf = true;
            BoltNetwork.QueueEvent(this);
        }

        /// <summary>Calls the listener's OnEvent overload for this event's type.</summary>
        protected internal abstract void Dispatch(GlobalEventListener listener);
    }
}

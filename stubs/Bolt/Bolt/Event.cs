// Stand-in for Bolt.Event (Photon Bolt networking plug-in): plain replacement, the base of the game's
// global events. This process is the server, which also plays, and the only peer: an event whose targets
// include it (Everyone, OnlyServer, AllClients) is queued by Send() and delivered on the next frame to
// every enabled GlobalEventListener in this process, raised by this process: RaisedBy null, FromSelf
// true; one for Others or OnlyClients goes to remote peers only, so with none here nobody receives it.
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
            if (Targets == GlobalTargets.Others || Targets == GlobalTargets.OnlyClients)
                return;
            BoltNetwork.QueueEvent(this);
        }

        /// <summary>Calls the listener's OnEvent overload for this event's type.</summary>
        protected internal abstract void Dispatch(GlobalEventListener listener);
    }
}

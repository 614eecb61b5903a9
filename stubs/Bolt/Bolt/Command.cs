// Stand-in for Bolt.Command (Photon Bolt networking plug-in): plain replacement, the base of the game's
// commands. A command queued with BoltEntity.QueueInput is executed once, on the next simulated frame.
namespace Bolt
{
    public abstract class Command : INetworkCommandData
    {
        /// <summary>True on a command's first execution (the only one in this process).</summary>
        public bool IsFirstExecution { get; internal set; }

        /// <summary>The server frame the command was queued in.</summary>
        public int ServerFrame { get; internal set; }
    }
}

// The game's part of Bolt.GlobalEventListener;
// written by hand in place of the code the Bolt networking plug-in generates from the game's assets.
// One OnEvent overload per global event; Bolt.GlobalEventListener (the stand-in) derives from it.
using UnityEngine;

namespace BoltInternal
{
    /// <summary>
    /// As a MonoBehaviour, a listener derived from this class lives on a GameObject; each event's
    /// Dispatch calls listener.OnEvent(this), and overload resolution on the event's own type picks
    /// the matching method below.
    /// </summary>
    public class GlobalEventListenerBase : MonoBehaviour
    {
        /// <summary>
        /// Bodies are empty, so a listener handles only the events it overrides and ignores the
        /// rest; a new event class needs its own overload here, or the OnEvent(this) call in its
        /// Dispatch won't compile.
        /// </summary>
        public virtual void OnEvent(LevelStartEvent evnt) { }
        public virtual void OnEvent(LevelRoundStartEvent evnt) { }
        public virtual void OnEvent(LevelEndEvent evnt) { }
        public virtual void OnEvent(MapgenStartEvent evnt) { }
        public virtual void OnEvent(MapgenEndEvent evnt) { }
        public virtual void OnEvent(MapgenOptimizeStartEvent evnt) { }
        public virtual void OnEvent(MapgenOptimizerEndEvent evnt) { }
        public virtual void OnEvent(VotingStartEvent evnt) { }
        public virtual void OnEvent(SendVoteToServer evnt) { }
        public virtual void OnEvent(ShowVoteResults evnt) { }
        public virtual void OnEvent(SendPrepToServer evnt) { }
        public virtual void OnEvent(SendPrepDataEvent evnt) { }
        public virtual void OnEvent(SendNewChatMessage evnt) { }
        public virtual void OnEvent(UpdateMessages evnt) { }
        public virtual void OnEvent(PartyStatusEvent evnt) { }
        public virtual void OnEvent(KillingPlayerStart evnt) { }
        public virtual void OnEvent(KillingPlayerDone evnt) { }
        public virtual void OnEvent(KillingPlayerAnimation evnt) { }
        public virtual void OnEvent(MannequinStrikeDamageEvent evnt) { }
        public virtual void OnEvent(SetSpecificDoorState evnt) { }
        public virtual void OnEvent(TriggeredAugmentEvent evnt) { }
        /// <summary>
        /// An override reads executer, characterID and abilityID from evnt, as the sender set them.
        /// </summary>
        public virtual void OnEvent(ExecuteAbilityEvent evnt) { }
        public virtual void OnEvent(RecordingPlayback evnt) { }
        public virtual void OnEvent(RecordingSpawnEvent evnt) { }
    }
}

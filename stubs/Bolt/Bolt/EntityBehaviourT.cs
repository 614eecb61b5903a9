// Stand-in for Bolt.EntityBehaviour<TState> (Photon Bolt networking plug-in): plain replacement, an
// EntityBehaviour whose entity carries a state of type TState (the generic type picks the state class
// that BoltNetwork.Instantiate creates for the entity).
namespace Bolt
{
    public class EntityBehaviour<TState> : EntityBehaviour where TState : IState
    {
        public TState state
        {
            get
            {
                var e = entity;
                return e == null ? default(TState) : e.GetState<TState>();
            }
        }
    }
}

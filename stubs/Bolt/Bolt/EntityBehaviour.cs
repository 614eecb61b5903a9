// Stand-in for Bolt.EntityBehaviour (Photon Bolt networking plug-in): plain replacement, a script on a
// networked object; BoltEntity calls its callbacks (attach, detach, control, simulation, commands).
using UnityEngine;

namespace Bolt
{
    public class EntityBehaviour : MonoBehaviour
    {
        BoltEntity _entity;

        /// <summary>The BoltEntity on this object or on its nearest parent.</summary>
        public BoltEntity entity
        {
            get
            {
                if (_entity == null)
                    _entity = GetComponentInParent<BoltEntity>(true);
                return _entity;
            }
            internal set { _entity = value; }
        }

        public virtual void Attached() { }
        public virtual void Detached() { }
        public virtual void SimulateOwner() { }
        public virtual void SimulateController() { }
        public virtual void ControlGained() { }
        public virtual void ControlLost() { }
        public virtual void ExecuteCommand(Command command, bool resetState) { }
    }
}

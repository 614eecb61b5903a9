/*
 * Forwards each collider that enters this trigger to the parent's DoodleController.
 */
using Bolt;
using UnityEngine;

namespace Dollhouse
{
	
	public class DoodleClosenessTrigger : EntityBehaviour<IDoodleState>
	{
		void OnTriggerEnter(Collider other)
		{
			DoodleController dc = transform.parent.GetComponent<DoodleController>();
			dc.EnteredRange(other);
		}
	}
}

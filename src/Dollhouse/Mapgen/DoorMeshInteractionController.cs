/*
 * Forwards interactions from a door's collidable mesh to the DoorController above it, but only
 * while that controller's object is active. Non-normal doors move their outline to the DoorSpecial
 * layer. Collisions from player entities or NavMesh agents interrupt the door, and their exit
 * clears the interruption. On the Hotel theme, a door picked as the thirteenth also triggers its
 * number helper.
 */
using UnityEngine;
using Bolt;
using UnityEngine.AI;
using TMPro;

namespace Dollhouse.Mapgen
{
	public class DoorMeshInteractionController : MonoBehaviour
	{
		private DollhouseAPI _api;
		private DoorController _dc;

		public Renderer doorOutline;

		void Start()
		{
			if (_api == null)
			{
				_api = Singleton<DollhouseAPI>.Instance;
			}

			_dc = GetComponentInParent<DoorController>();
			if(_dc.type != MapRoomType.NormalRoom)
			{
				if (doorOutline != null)
				{
					doorOutline.gameObject.layer = LayerMask.NameToLayer("DoorSpecial");
				}
				else
				{
					Debug.LogError("Missing Door Outline!", _dc.gameObject);
				}
			}
		}

		public void Interact(BoltEntity be)
		{
			if(_dc.gameObject.activeSelf)
			{
				_dc.Interact(be);

				if (_api.mapgen.CurMapTheme == MapThemeType.Hotel) {
					var randHelper = GetComponentInChildren<RandomNumberHelper> ();
					if (randHelper && randHelper.isThirteen) {
						randHelper.Interact ();
					}
				}
			}
		}

		public void Focus()
		{
			if(_dc.gameObject.activeSelf)
			{
				_dc.Focus();
			}
		}

		public void Unfocus()
		{
			if(_dc.gameObject.activeSelf)
			{
				_dc.Unfocus();
			}
		}

		void OnCollisionEnter(Collision other)
		{
			BoltEntity be = other.gameObject.GetComponent<BoltEntity>();
			if (be != null && be.StateIs<IPlayerState>())
			{
				// A collider that is both a player entity and an agent calls Interrupt twice.
				_dc.Interrupt(be.transform);
			}

			NavMeshAgent agent = other.gameObject.GetComponent<NavMeshAgent>();
			if(agent != null)
			{
				_dc.Interrupt(agent.transform);
			}
		}

		void OnCollisionExit(Collision other)
		{
			BoltEntity be = other.gameObject.GetComponent<BoltEntity>();
			if (be != null && be.StateIs<IPlayerState>())
			{
				_dc.Uninterrupt();
			}

			NavMeshAgent agent = other.gameObject.GetComponent<NavMeshAgent>();
			if(agent != null)
			{
				_dc.Uninterrupt();
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.Mapgen
{
	/// <summary>
	/// Holds interchangeable prop children; one gets picked and the others are destroyed, while
	/// staticProps are always kept.
	/// </summary>
	public class GroupModelController : MonoBehaviour
	{
		public bool doneSetup;
		public GroupModelType type;

		private Transform _pickedProp;
		[SerializeField] private List<Transform> staticProps = new List<Transform>();

		// Houses all the random PROPS neatly away in a GroupModelController.
		// Ex - CeilingGroup (GroupModelController).PropMask (GroupModelController).NestedPropGroup (GroupModelController).hole_lamp_0_nest (not GMC - Func).

		public Transform pickedProp
		{
			get => _pickedProp;
		}

		public void Clear()
		{
			// Throws if nothing has been picked.
			_pickedProp.gameObject.SetActive(false);
			_pickedProp = null;
		}

		public Transform PickRandomOption()
		{
			return PickRandomOption(0);
		}

		/// <summary>
		/// useLights &gt; 0 keeps props with lights or nested groups, &lt; 0 keeps props without
		/// lights, and 0 keeps all.
		/// </summary>
		public Transform PickRandomOption(int useLights)
		{
			if(pickedProp)
				pickedProp.gameObject.SetActive(false);

			var props = new List<Transform>();
			for (var i = 0; i < transform.childCount; i++)
			{
				var prop = transform.GetChild(i);
				// Conditionally adds prop to a list based on the useLights int parameter. 
				// Lights handled first = mixed > with lights, > without lights.				

				if (staticProps.Contains(prop))
				{
					continue;
				}

				if (useLights > 0)
				{ // Add prop if it has LightController or NestedGroup(NGTC)Controller.
					if (prop.GetComponentsInChildren<LightController>(true).Length > 0 || prop.GetComponentsInChildren<NestedGroupTargetController>(true).Length > 0)
					{
						props.Add(prop);
					}
				}
				else if (useLights < 0)
				{ // Add prop to list if it doesn't have LightController.
					if (prop.GetComponentsInChildren<LightController>(true).Length == 0)
					{
						props.Add(prop);
					}
				}
				else
				{
					props.Add(prop);
				}
			}
			if (props.Count > 0)
			{
				var i = Random.Range(0, props.Count);
				_pickedProp = props[i];
				_pickedProp.gameObject.SetActive(true);
				for (var j = 0; j < transform.childCount; j++)
				{
					var prop = transform.GetChild(j);
					if (pickedProp != prop && !staticProps.Contains(prop))
					{
						// The delay gives pending setup on the destroyed siblings time to finish
						// this frame.
						Destroy(prop.gameObject, 0.2f);
					}
				}
				doneSetup = true;
				return pickedProp;
			}
			else
			{
				// With no match, every non-static child is destroyed and the group stays unset.
				for (var i = 0; i < transform.childCount; i++)
				{
					var prop = transform.GetChild(i);
					if (!staticProps.Contains(prop))
					{
						Destroy(prop.gameObject, 0.2f);
					}
				}
				return null;
			}
		}

		void Start()
		{
			if (type == GroupModelType.NestedProps && !doneSetup)
			{
				var api = Singleton<DollhouseAPI>.Instance;
				var mapNode = transform.GetComponentInParent<MapNodeModelController>();
				var node = api.mapgen.GetMapNode(mapNode.transform.position);
				if (node == null)
				{
					return;
				}

				// Seed built from node, sibling index and setup count, so every client picks the
				// same props with no sync.
				Random.InitState(node.seed + transform.GetSiblingIndex() + mapNode.nestedGroupSetupCount); // seedless deterministic for party members

				// checking hall settings
				int curLightCount = node.isBigHall ? 2 : 1;
				if (node.type == NodeType.Room)
				{
					curLightCount = 0;
				}
				// Low groups, halls that forbid lights, or nodes already at their light budget get
				// light-free props.
				if (transform.position.y < 5 || (!node.isBigHall && mapNode.Settings != null && !mapNode.Settings.canPlaceLight) || mapNode.lightControllers.Count >= curLightCount) // is ceiling?
				{
					PickRandomOption(-1);
				}
				else
				{
					PickRandomOption(1);
				}

				var paintingGroups = GetComponentsInChildren<PaintingController>();
				foreach (var paintingGroup in paintingGroups)
				{
					paintingGroup.Setup();
				}
			}
		}
	}
}

/*
 * Test scene helper: at start, it calls Setup with one shared settings object on every
 * HallwayModelController.
 */
using UnityEngine;

namespace Dollhouse.Mapgen
{
	public class GroupModelControllerTest : MonoBehaviour
	{
		public MapNodeModelSettings settings = new MapNodeModelSettings();

		void Start()
		{           
				var hallwayControllers = FindObjectsOfType<HallwayModelController>();
				foreach (var hwc in hallwayControllers)
				{
					hwc.Setup(settings);
				}           
		}

		void Update()
		{
		}
	}
}

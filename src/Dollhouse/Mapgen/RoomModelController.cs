/*
 * Prepares a generated room once its settings are known: it randomly removes optional props, sets
 * up paintings and posters, then swaps furniture placeholders under the "Furnitures" child for
 * prefabs chosen from the settings by collider shape. The first placeholder is kept as a clue
 * position under the map root instead. Furniture groups are then set up in shuffled order, and
 * lights may be switched off. A 0.2 second delayed step then configures and renders the room's
 * reflection probe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.Mapgen
{
	public class RoomModelController : MapNodeModelController
	{
		public Vector2 size;

		public MapRoomType roomType;
		/// <summary>
		/// Read by the ambient controller's room reverb zone to set its preset for this room.
		/// </summary>
		public AudioReverbPreset reverbType = AudioReverbPreset.Livingroom;

		/// <summary>
		/// Each object listed here is destroyed during Setup with a chance of about one half.
		/// </summary>
		[SerializeField]
		private List<GameObject> possibleRemovalAssets = new List<GameObject>();

		public bool isDynamic
		{
			get
			{
				return furnitureSpots.Count > 1;
			}
		}

		private void Start()
		{
			
		}

		public void Setup(MapNodeModelSettings settings)
		{
			if (_api == null)
			{
				_api = DollhouseAPI.Instance;
			}

			this.settings = settings;

			startNavNodeCount = navNodes.Count;

			foreach (var asset in possibleRemovalAssets)
			{
				if (Random.Range(0f, 1f) > 0.5f)
				{
					Destroy(asset);
				}
			}

			// Setup paintings
			PaintingController[] paintings = GetComponentsInChildren<PaintingController>();

			foreach (var paint in paintings)
			{
				paint.Setup();
			}

			// Setup posters
			PosterController[] posters = GetComponentsInChildren<PosterController>();

			foreach (var poster in posters)
			{
				poster.Setup();
			}

			// FURNITURE REPLACEMENT STEP
			List<Transform> furToAddRemove = new List<Transform>();

			Transform furRoot = transform.Find("Furnitures/");

			if (furRoot)
			{
				// Children are copied into a list first because the loop below reparents and
				// destroys them, which would shift child indices during direct iteration.
				for (int i = 0; i < furRoot.childCount; i++)
				{
					furToAddRemove.Add(furRoot.GetChild(i));
				}
			}

			bool added = false;

			foreach (var fur in furToAddRemove)
			{
				// Only the first child in hierarchy order becomes a clue position; every later
				// child is a placeholder to replace.
				if (!added)
				{
					_api.wallAttachments.AddCluePosition(fur);
					fur.SetParent(_api.mapgen.mapRootTransform);
					added = true;
				}
				else
				{
					GameObject source = null;

					// The checks below run in order and the first match wins: depth over 2 picks a
					// long fixture, width over 2 a wide piece, negative x centre a corner piece,
					// height over 1.5 a centre fixture, negative z centre a small piece; e.g. a
					// collider sized (3, 1, 1) gets a wide piece.
					BoxCollider col = fur.GetComponent<BoxCollider>();

					/**
					 * Furniture scenario selections
					 */
					if (col.size.z > 2 && settings.longFixtures != null)
					{
						source = settings.longFixtures.gameObject;
					}
					else if (col.size.x > 2 && settings.wideFurnitures != null)
					{
						source = settings.wideFurnitures.gameObject;
					}
					else if (col.center.x < 0 && settings.cornerFurniture != null)
					{
						source = settings.cornerFurniture.gameObject;
					}
					else if (col.size.y > 1.5f && settings.centerFixtures != null)
					{
						source = settings.centerFixtures.gameObject;
					}
					else if (col.center.z < 0 && settings.smallFurnitures != null)
					{
						source = settings.smallFurnitures.gameObject;
					}

					// With no match the placeholder is left in place and not destroyed.
					if (source == null)
					{
						Debug.Log("No target furnitures for Room " + name);
						continue;
					}

					GameObject result = Instantiate(source, fur.position, fur.rotation);

					// The replacement takes the placeholder's parent so it stays inside the room
					// hierarchy.
					result.transform.SetParent(fur.parent);

					Destroy(fur.gameObject);
				}
			}


			List<GroupModelController> furs = furnitures;

			furs = furs.Shuffle();

			foreach (var fur in furs)
			{
				SetupGroup(fur, settings);
			}

			// Passing true also finds lights on inactive children, so they stay off if later
			// enabled.
			if (!settings.canPlaceLight && roomType == MapRoomType.NormalRoom)
			{
				LightController[] lights = GetComponentsInChildren<LightController>(true);

				foreach (var light in lights)
				{
					light.LightsOff();
				}
			}

			Invoke("DelayedSetupStep", 0.2f);
		}

		private void DelayedSetupStep()
		{
			ReflectionProbe target = GetComponentInChildren<ReflectionProbe>();

			if (target == null)
			{
				return;
			}

			target.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
			target.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
			target.boxProjection = true;

			target.farClipPlane = 120;

			// Clears the Navigation layer bit so navigation objects are left out of the probe's
			// reflections.
			target.cullingMask &= ~(1 << LayerMask.NameToLayer("Navigation"));

			target.RenderProbe();

			// Reflection probe boxes are axis aligned, so at 90 or 270 degrees yaw the x and z
			// extents are swapped to follow the rotated room; e.g. a yaw of 89.6 rounds to 90 and
			// swaps.
			int yaw = Mathf.RoundToInt(transform.localEulerAngles.y);
			if (yaw == 90 || yaw == 270)
			{
				Vector3 size = target.size;

				var x = size.x;
				size.x = size.z;
				size.z = x;

				target.size = size;
			}
		}
	}
}

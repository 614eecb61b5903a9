/*
 * Tracks every registered DoorController. Each physics step it updates their transforms and syncs
 * physics once if any moved. On the server, PlaceDoors marks random normal rooms as locked, then
 * spawns networked doors over the hallway graph and numbers them. In a Hotel single-player map it
 * may mark one registered door as the thirteenth. Unloading a level destroys the registered doors
 * and clears the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Priority_Queue;
using Dollhouse.Multiplayer;

namespace Dollhouse.Mapgen
{
    public class DoorsManager : MonoBehaviour
    {
		public float MaxDoorAnimDuration
		{
			get => doorAnimationDuration;
		}

		public ExitLocksController exitLocks;

		public List<DoorController> doors
		{
			// Returns a copy, so callers cannot change the registered list.
			get => new List<DoorController>(doorList);
		}

		private DollhouseAPI _api;

		[SerializeField] private float doorAnimationDuration = 2.0f;
		private List<DoorController> doorList = new List<DoorController>();

		void Start()
		{
			_api = Singleton<DollhouseAPI>.Instance;
			_api.LevelUnloadProcessEvent += OnLevelUnload;
			_api.doorsManager = this;
		}

		private float lastRefreshed = -1;
		void FixedUpdate()
		{
			bool needsPhysicsUpdate = false;
			bool needsRefresh = false;

			foreach (var door in doorList)
			{
				var updated = door.UpdateTransformState();
				needsPhysicsUpdate |= updated;

				// An optimizer refresh is requested when an attached door that moved is at angle 2
				// or less, at most once per 0.1 s.
				if (updated && door.entity.isAttached && door.state.angle <= 2 && Time.time - lastRefreshed > 0.1f)
				{
					lastRefreshed = Time.time;
					needsRefresh = true;
				}
			}

			if (needsPhysicsUpdate)
			{
				Physics.SyncTransforms();
			}

			if(needsRefresh)
			{
				_api.optimizer.Refresh();
			}
		}

		public void OnLevelUnload()
		{
			foreach(var door in doorList)
			{
				if(door != null && door.gameObject != null)
				{
					Destroy(door.gameObject);
				}
			}

			doorList.Clear();
		}

		public void Register(DoorController door)
		{
			doorList.Add(door);
		}

		public System.Collections.IEnumerator PlaceDoors()
		{
			// unity doesn't allow returning out of Enumerators
			if(!BoltNetwork.IsServer)
			{
				yield break;
			}

			MapgenSettings settings = _api.mapgen.Settings;
			MapResources models = _api.mapgen.themeResources;

			int lockCount = 0;
			// Seeds Unity's shared Random from the map seed, so the same seed gives the same
			// locked-room picks.
			Random.InitState(settings.seed - 817);

			List<MapRoom> lockableRooms = new List<MapRoom>(_api.mapgen.NormalRooms);
			List<MapRoom> lockedRooms = new List<MapRoom>();
			int numLockedDoors = Mathf.FloorToInt(settings.percentageLockedDoors * settings.normalRoomCount);

			if (_api.gameManager.IsSinglePlayer)
			{
				if (_api.levelProgress.pursuerPersona != KillableCharType.Alice)
				{
					var activeAlices = 0;
					for (var i = 0; i < _api.progressData.enhancements.Count; i++)
					{
						if (_api.progressData.enhancements[i] == AI.MonsterScareType.Alice)
						{
							activeAlices++;
						}
					}

					// For example, a percentage of 0.2 over 20 rooms gives 4 doors. With
					// aliceModVal 0.5 and two Alice enhancements, that becomes floor(4 × 0.25) =
					// 1.
					numLockedDoors = Mathf.FloorToInt(numLockedDoors * Mathf.Pow(_api.enhacementSettings.aliceModVal, activeAlices));
				}
				else
				{
					// The Alice curse modifier may raise the count, but it is capped at the number
					// of normal rooms.
					numLockedDoors = Mathf.Min(Mathf.FloorToInt(numLockedDoors * _api.swarmManager.curseAliceModifier), settings.normalRoomCount);
				}
			}

			while (lockCount < numLockedDoors) {
				MapRoom room = lockableRooms [Random.Range (0, lockableRooms.Count)];
				MapNode cNode = _api.mapgen.GetMapNode (room.hallSpace);
				cNode.hasLockedDoor = true;
				lockCount++;
				lockedRooms.Add (room);
				// Removing each pick means no room is locked twice.
				lockableRooms.Remove (room);
			}

			yield return new WaitForEndOfFrame();

			HashSet<MapNode> usedSet = new HashSet<MapNode>();
			var depth = new SimplePriorityQueue<MapNode>();
			// The priority is the hop count from the start node, so halls are visited in breadth
			// order. Room nodes are never entered.
			depth.Enqueue(_api.mapgen.StartNode, 0);
			var doorID = 0;

			while (depth.Count > 0)
			{
				float curDepth = depth.GetPriority(depth.First);
				MapNode cNext = depth.Dequeue();
				// A node can be queued again before it is dequeued, so repeats are skipped.
				if (usedSet.Contains(cNext))
				{
					continue;
				}
				usedSet.Add(cNext);

				foreach (NodeConnector cNC in cNext.connected)
				{
					MapNode cNodeNext = cNC.to;
					if (!usedSet.Contains(cNodeNext) && cNodeNext.type != NodeType.Room)
					{
						depth.Enqueue(cNodeNext, curDepth + 1);
					}
				}

				if (cNext.type == NodeType.Hall && cNext.model.HasDoor()) {
					bool isEntry = cNext == _api.mapgen.StartNode && _api.gameManager.IsSinglePlayer;
					bool isExit = cNext == _api.mapgen.ExitNode && _api.gameManager.IsSinglePlayer;

					var customDoor = new DoorCustomizationToken();
					customDoor.isDisabled = cNext.hasFakeDoor;
					// Entry and exit exist only in single player, and neither is ever locked.
					customDoor.isLocked = cNext.hasLockedDoor && !isEntry && !isExit;
					customDoor.isEntry = isEntry;
					customDoor.isExit = isExit;

					if (cNext.hasFakeDoor)
					{
						customDoor.id = -1;
					}
					else
					{
						// initialize the door progress array as needed
						if (_api.levelProgress.unlockedDoors.Count <= doorID)
						{
							_api.levelProgress.unlockedDoors.Add(0);
						}

						customDoor.id = doorID;
						doorID++;
					}

					BoltEntity doorEnt = BoltNetwork.Instantiate(models.hallDoorPrefab, customDoor, cNext.model.DoorwayDirection.position, cNext.model.DoorwayDirection.rotation);
					if (isExit)
					{
						var doorLocks = Instantiate(models.exitLockSetPrefab, cNext.model.transform.position, cNext.model.door.transform.rotation);
						exitLocks = doorLocks.transform.GetComponentInChildren<ExitLocksController>();
						doorLocks.transform.parent = cNext.model.door.transform;
					}
				}
			}

			yield return new WaitForSeconds(0.25f); // give time for all the doors to get initialized on client.

			// 13th Door Stuff
			if (_api.gameManager.IsSinglePlayer && _api.mapgen.CurMapTheme == MapThemeType.Hotel && doorList.Count > 10 && Random.Range(0f, 1f) < 0.3f)
			{
				var randomDoor = doorList[Random.Range(0, doorList.Count)];
				if (randomDoor != null)
				{
					var randHelper = randomDoor.GetComponentInChildren<RandomNumberHelper>();
					if (randHelper != null)
					{
						randHelper.SetAsThirteen();
					}
				}
			}
			yield break;
		}
	}
}

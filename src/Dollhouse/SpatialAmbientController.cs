/*
 * Drives positional ambient audio for a level: each instance picks one behaviour from its
 * serialized Type in Start and runs it as a coroutine stored in curAction. The base ambience
 * behaviours loop a theme clip and fade volume by whether the viewpoint is in a hall or a room.
 * The reverb zone behaviours move the object toward a map node chosen from the viewpoint. The
 * static and moving behaviours play random one-shot clips at positions picked around the
 * viewpoint. Start and the API's level events set levelLoaded and levelEntered, which gate these
 * loops, and the unload event stops the coroutine and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using Dollhouse.Mapgen;

namespace Dollhouse
{
	public class SpatialAmbientController : MonoBehaviour
	{
		/// <summary>
		/// Selects which single coroutine Start runs for this instance.
		/// </summary>
		public enum Type
		{
			roomBaseSpatial,
			hallwayBaseSpatial,
			RoomReverbZone,
			HallReverbZone,
			StaticSpatial,
			MovingSpatial
		}

		[SerializeField]
		private Type type = Type.roomBaseSpatial;

		private AudioSource source;
		private AudioReverbZone reverbZone;

		private DollhouseAPI _api;

		private AmbientMusicController parentController;

		/// <summary>
		/// Kept so OnLevelUnload can stop the exact coroutine that Start began.
		/// </summary>
		private IEnumerator curAction;

		/// <summary>
		/// levelLoaded is set true in Start and false on unload; levelEntered is set only by the
		/// level enter event and cleared on unload.
		/// </summary>
		private bool levelLoaded = false;
		private bool levelEntered = false;

		// Use this for initialization
		void Start()
		{
			parentController = GetComponentInParent<AmbientMusicController>();

			_api = DollhouseAPI.Instance;

			// Both handlers are removed again in OnLevelUnload before the object is destroyed.
			_api.LevelUnloadStartEvent += OnLevelUnload;
			_api.LevelEnterEvent += OnLevelEnter;

			levelLoaded = true;

			source = GetComponent<AudioSource>();

			reverbZone = GetComponent<AudioReverbZone>();

			switch (type)
			{
				case Type.roomBaseSpatial:
					curAction = RoomBase();
					StartCoroutine(curAction);
					break;
				case Type.hallwayBaseSpatial:
					curAction = HallwayBase();
					StartCoroutine(curAction);
					break;
				case Type.RoomReverbZone:
					// Room zones take their preset from the room model at this object's position,
					// hall zones from the theme's hall pieces.
					reverbZone.reverbPreset = _api.mapgen.GetRoom(transform.position).model.reverbType;
					curAction = RoomReverbZone();
					StartCoroutine(curAction);
					break;
				case Type.HallReverbZone:
					reverbZone.reverbPreset = _api.mapgen.themeResources.hallPieces.reverbType;
					curAction = HallwayReverbZone();
					StartCoroutine(curAction);
					break;

				case Type.StaticSpatial:
					curAction = Incidentals();
					StartCoroutine(curAction);
					break;

				case Type.MovingSpatial:
					curAction = MovingElements();
					StartCoroutine(curAction);
					break;
				default:

					break;
			}
		}

		private void OnLevelEnter()
		{
			levelEntered = true;
		}

		private void OnLevelUnload()
		{
			// Unsubscribing first keeps the API from calling into this object after it is
			// destroyed.
			_api.LevelEnterEvent -= OnLevelEnter;
			_api.LevelUnloadStartEvent -= OnLevelUnload;

			levelLoaded = false;
			levelEntered = false;

			if (curAction != null)
			{
				StopCoroutine(curAction);
			}

			Destroy(gameObject);
		}

		IEnumerator RoomBase()
		{
			if (_api == null || _api.mapgen.themeResources.roomBaseAmbience == null)
			{
				yield break;
			}

			// The theme's room volume is pushed to the mixer parameter once, before playback
			// starts.
			_api.mixer.SetFloat("baseRoomVol", _api.mapgen.themeResources.roomBaseVolume);

			source.clip = _api.mapgen.themeResources.roomBaseAmbience;

			source.loop = true;
			source.Play();

			while (levelLoaded)
			{
				// While paused, the source is paused and the volume fade is skipped; UnPause
				// resumes it once the pause ends.
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					if (source.isPlaying) { source.Pause(); }
					yield return new WaitForEndOfFrame();
					continue;
				}
				else
				{
					if (!source.isPlaying) { source.UnPause(); }
				}

				yield return new WaitForEndOfFrame();

				Vector3 curPos = _api.optimizer.PerspectivePosition;

				MapNode curNode = _api.mapgen.GetMapNode(curPos);

				if (curNode == null)
				{
					continue;
				}

				// In halls the room ambience eases toward 0.25, elsewhere toward 1; at 60 fps each
				// frame closes about 1.7 percent of the remaining gap.
				if (curNode.type == NodeType.Hall)
				{
					source.volume = Mathf.Lerp(source.volume, 0.25f, Time.deltaTime);
				}
				else
				{
					source.volume = Mathf.Lerp(source.volume, 1f, Time.deltaTime);
				}
			}
		}

		IEnumerator HallwayBase()
		{
			if (_api == null || _api.mapgen.themeResources.hallwayBaseAmbience == null)
			{
				yield break;
			}

			_api.mixer.SetFloat("baseHallVol", _api.mapgen.themeResources.hallwayBaseVolume);

			source.clip = _api.mapgen.themeResources.hallwayBaseAmbience;

			source.loop = true;
			source.Play();


			// Besides unloading, this loop also ends once the API reports the level as exited.
			while (levelLoaded && !_api.exitedLevel)
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					if (source.isPlaying) { source.Pause(); }
					yield return new WaitForEndOfFrame();
					continue;
				}
				else
				{
					if (!source.isPlaying) { source.UnPause(); }
				}

				Vector3 curPos = _api.optimizer.PerspectivePosition;

				MapNode curNode = _api.mapgen.GetMapNode(curPos);

				// A frame with no map node under the perspective is skipped, as in RoomBase.
				if (curNode == null)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}

				if (curNode.type == NodeType.Hall)
				{
					source.volume = Mathf.Lerp(source.volume, 1f, Time.deltaTime);
				}
				else
				{
					MapRoom room = null;

					if (_api.mapgen.GetRoom(curNode, out room))
					{
						Vector3 hallSpaceCenter = _api.mapgen.MapSpaceToWorldSpace(room.hallSpace);

						float distance = Vector3.Distance(curPos, hallSpaceCenter);

						// Volume falls linearly from 1 at the room's hall space to 0 at two map
						// block units away; e.g. with a unit of 4, a distance of 2 gives 1 - 2/8 =
						// 0.75, and 8 or more gives 0.
						float percentage = 1 - (Mathf.Clamp(distance, 0, _api.mapgen.MapBlockUnit * 2) / (_api.mapgen.MapBlockUnit * 2));

						// The factor of 4 makes this fade faster than the hall fade above.
						source.volume = Mathf.Lerp(source.volume, percentage, Time.deltaTime * 4);
					}
				}

				yield return new WaitForEndOfFrame();
			}
		}


		IEnumerator RoomReverbZone()
		{
			while (!levelLoaded)
			{
				yield return new WaitForEndOfFrame();
			}

			// The room is captured once after loading, so the zone stays tied to the room it was
			// spawned in.
			MapRoom curRoom = _api.mapgen.GetRoom(transform.position);

			while (!levelEntered)
			{
				yield return new WaitForEndOfFrame();
			}

			while (levelEntered)
			{
				Vector3 curPos = _api.optimizer.PerspectivePosition;

				MapNode curNode = _api.mapgen.GetMapNode(curPos);

				MapNode tarNode = curNode;

				if (curNode == null)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}

				// If is hall, locked to starting point on room.
				if (curNode.type == NodeType.Hall)
				{
					tarNode = _api.mapgen.GetMapNode(curRoom.startPos);
				}

				// If current visiting room is different than the room currently loaded, lock to starting point
				if (curNode.containedInRoom != curRoom)
				{
					tarNode = _api.mapgen.GetMapNode(curRoom.startPos);
				}

				// Eases toward the target node's world position at a rate of three times the frame
				// time rather than jumping there.
				transform.position = Vector3.Lerp(transform.position,
												  _api.mapgen.MapSpaceToWorldSpace(tarNode.coordinates),
												  Time.deltaTime * 3f);

				yield return new WaitForEndOfFrame();
			}
		}

		IEnumerator HallwayReverbZone()
		{
			while (!levelLoaded)
			{
				yield return new WaitForEndOfFrame();
			}

			// Placed at the map's start node before entry so the zone is in a valid place from the
			// first frame.
			transform.position = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.StartNode.coordinates);

			while (!levelEntered)
			{
				yield return new WaitForEndOfFrame();
			}

			while (levelLoaded && !_api.exitedLevel)
			{
				Vector3 curPos = _api.optimizer.PerspectivePosition;
				MapNode curNode = _api.mapgen.GetMapNode(curPos);

				MapNode hallNode = curNode;

				if (curNode == null)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}

				// Inside a room the target becomes that room's hall space node, so the zone stays
				// in the hallway next to the current room.
				if (curNode.type == NodeType.Room)
				{
					hallNode = _api.mapgen.GetMapNode(curNode.containedInRoom.hallSpace);
				}

				transform.position = Vector3.Lerp(transform.position,
				                                _api.mapgen.MapSpaceToWorldSpace(hallNode.coordinates),
				                                Time.deltaTime * 3f);

				yield return new WaitForEndOfFrame();
			}
		}

		IEnumerator Incidentals()
		{
			List<AudioClip> clips = _api.mapgen.themeResources.cracklings;

			if (_api == null || clips.Count == 0)
			{
				yield break;
			}


			while (!levelEntered)
			{
				yield return new WaitForEndOfFrame();
			}

			// A value of -99 makes the first wait check pass as soon as the level is entered,
			// unless the wait is very long.
			float lastPlayed = -99f;

			float nextPlayWaitDuration = parentController.staticWaitDuration;

			MapRoom curRoom = null;

			while (levelEntered && !_api.exitedLevel)
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					// Pushing lastPlayed forward by each paused frame keeps paused time from
					// counting toward the wait.
					lastPlayed += Time.deltaTime;
					if (source.isPlaying) { source.Pause(); }
					yield return new WaitForEndOfFrame();
					continue;
				}
				else
				{
					if (!source.isPlaying) { source.UnPause(); }
				}

				Vector3 curPos = _api.optimizer.PerspectivePosition;

				MapNode curNode = _api.mapgen.GetMapNode(curPos);

				if (curNode == null)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}

				if (Time.time - lastPlayed > nextPlayWaitDuration)
				{
					int range = 2;

					List<MapNode> availablePositions = new List<MapNode>();

					int xCenter = (int)curNode.coordinates.x;
					int yCenter = (int)curNode.coordinates.y;

					/**
					 * WHEN IN HALL, SPAWN CRACKLINGS AROUND CURRENT LOCATION
					 */
					if (curNode.type == NodeType.Hall)
					{
						// Each axis runs from centre minus 2 up to centre plus 1, a 4 by 4 block;
						// e.g. centre (5, 5) covers x and y 3 to 6, and only non-hall nodes are
						// collected.
						for (int i = xCenter - range; i < xCenter + range; i++)
						{
							for (int j = yCenter - range; j < yCenter + range; j++)
							{
								MapNode node = _api.mapgen.GetMapNode(i, j);

								if (node != null && node.type != NodeType.Hall)
								{
									availablePositions.Add(node);
								}
							}
						}

						if (availablePositions.Count == 0)
						{
							yield return new WaitForEndOfFrame();
							continue;
						}

						MapNode pickedPosition = availablePositions[Random.Range(0, availablePositions.Count)];

						if (pickedPosition.type == NodeType.Hall)
						{
							transform.position = _api.mapgen.MapSpaceToWorldSpace(pickedPosition) + Vector3.up * 30;
						}
						else
						{
							transform.position = _api.mapgen.MapSpaceToWorldSpace(pickedPosition);
						}

						// curRoom records the room the clip was placed in, which the volume fade
						// below uses.
						if (pickedPosition.type == NodeType.Room)
						{
							curRoom = pickedPosition.containedInRoom;
						}
						else
						{
							curRoom = null;
						}
					}
					/**
					 * WHEN IN ROOM, SPAWN CRACKLINGS IN HALLWAY AWAY FROM CURRENT POSITION
					 * EVERY ROOM HAS ONE ATTACHED TO IT
					 */ 
					else
					{
						// Each axis runs from -2 up to centre plus 1, collecting only hall nodes;
						// e.g. centre (5, 5) scans -2 to 6 on both axes.
						for (int i = -range; i < xCenter + range; i++)
						{
							for (int j = -range; j < yCenter + range; j++)
							{
								MapNode node = _api.mapgen.GetMapNode(i, j);

								if (node != null && node.type == NodeType.Hall)
								{
									availablePositions.Add(node);
								}
							}
						}

						// An empty list is skipped, as in the hall branch.
						if (availablePositions.Count == 0)
						{
							yield return new WaitForEndOfFrame();
							continue;
						}

						MapNode pickedPosition = availablePositions[Random.Range(0, availablePositions.Count)];

						// The hall position is raised 30 units above the node.
						transform.position = _api.mapgen.MapSpaceToWorldSpace(pickedPosition) + Vector3.up * 30;
					}

					AudioClip pickedClip = clips[Random.Range(0, clips.Count)];
					source.clip = pickedClip;
					source.loop = false;
					source.Play();

					// lastPlayed is pushed into the future, so the next clip waits for clip length
					// plus the wait plus or minus 10 s; e.g. an 8 s clip, a 20 s wait and an
					// offset of -3 play the next one 25 s after this starts.
					lastPlayed = Time.time + pickedClip.length + Random.Range(-10f, 10f);
				}

				// In the hallway
				if (curRoom != null && !_api.mapgen.isFinalLevel)
				{
					// In the exact room as this object
					if (curNode.type == NodeType.Room && curNode.containedInRoom == curRoom)
					{
						source.volume = Mathf.Lerp(source.volume, 0f, Time.deltaTime * 4);
					}
					else // not in same room
					{
						source.volume = Mathf.Lerp(source.volume, 1f, Time.deltaTime * 4);
					}
				}


				yield return new WaitForEndOfFrame();
			}
		}

		IEnumerator MovingElements()
		{
			List<AudioClip> clips = _api.mapgen.themeResources.movingClips;

			if (_api == null || clips.Count == 0)
			{
				yield break;
			}


			while (!levelEntered)
			{
				yield return new WaitForEndOfFrame();
			}

			float lastPlayed = -99f;

			float nextPlayWaitDuration = parentController.movingWaitDuration;

			Vector3 movingDirection = Vector3.forward;

			while (levelEntered && !_api.exitedLevel)
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					lastPlayed += Time.deltaTime;
					if (source.isPlaying) { source.Pause(); }
					yield return new WaitForEndOfFrame();
					continue;
				}
				else
				{
					if (!source.isPlaying) { source.UnPause(); }
				}

				if (Time.time - lastPlayed > nextPlayWaitDuration)
				{
					Vector3 curPos = _api.optimizer.PerspectivePosition;
					MapNode curNode = _api.mapgen.GetMapNode(curPos);
					if (curNode == null)
					{
						yield return new WaitForEndOfFrame();
						continue;
					}
					Vector3 curNodePos = _api.mapgen.MapSpaceToWorldSpace(curNode);

					// A random connection of the viewer's node gives the direction the sound will
					// drift in.
					MapNode pickedNode = curNode.connected[Random.Range(0, curNode.connected.Count)].to;

					Vector3 pickedPos = _api.mapgen.MapSpaceToWorldSpace(pickedNode);

					movingDirection = pickedPos - curNodePos;

					var factor = Random.Range(0f, 1f) > 0.5f ? -1 : 1;

					// Crossing with up gives a horizontal perpendicular, and the random factor
					// picks the left or right side.
					Vector3 spawnOffset = Vector3.Cross(movingDirection, Vector3.up) * factor;

					spawnOffset = spawnOffset.normalized;

					// The height offset is either 5 units below or 30 units above the node.
					Vector3 upOffset = Vector3.up * (Random.Range(0f, 1f) > 0.5f ? -5 : 30);

					transform.position = (curNodePos + spawnOffset * parentController.movingDistance) + upOffset;

					AudioClip pickedClip = clips[Random.Range(0, clips.Count)];

					source.clip = pickedClip;
					source.loop = false;

					source.Play();

					lastPlayed = Time.time + pickedClip.length + Random.Range(-10f, 10f);
				}

				// Translate works in local space by default, so the object drifts each frame along
				// movingDirection at a tenth of its length per second.
				transform.Translate(movingDirection * Time.deltaTime * 0.1f);

				yield return new WaitForEndOfFrame();
			}
		}
	}
}

/*
 * Drives level music on three AudioSources (base ambient, safe room, chase) and sets up spatial
 * ambience and reverb zones, keyed to level load and unload events on the DollhouseAPI singleton.
 * On load it starts the BaseLoop coroutine and, in single player, the SafeLoop coroutine; both run
 * until unload clears levelLoaded. Room enter and exit calls cross-fade between the base and safe
 * sources through animIenu, which holds one transition at a time. Chase enter and exit calls swap
 * in chase music and run ChaseSequence, which pulses the danger-sense camera. AnimateVolume is the
 * shared fade helper that every other path yields on or starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using Dollhouse.Mapgen;

namespace Dollhouse
{
	public class AmbientMusicController : MonoBehaviour
	{
		#region CONSTANTS

		[HeaderAttribute("Ambient Music Section")]
		[RangeAttribute(30f, 240f)]
		[SerializeField]
		private float waitTimeAverage = 40f;

		[SerializeField]
		[RangeAttribute(0f, 30f)]
		private float waitFudgeFactor = 20f;

		[SerializeField]
		private AudioClip defaultSafeRoomClip;

		[SerializeField]
		private AudioClip defaultVersusClip;

		[SerializeField]
		private AudioSource musicSrcBase;

		[SerializeField]
		private AudioSource musicSrcSafe;

		[SerializeField]
		[RangeAttribute(0.2f, 3f)]
		private float softLoopDangerDuration = 1f;

		[SerializeField]
		[RangeAttribute(0f, 1f)]
		private float softLoopDangerAlphaMin = 0.4f;

		[SerializeField]
		[RangeAttribute(0f, 1f)]
		private float softLoopDangerAlphaMax = 0.6f;

		[HeaderAttribute("Chase Music Section")]
		[SerializeField]
		private AudioClip chaseLoopClipSoft;

		[SerializeField]
		private RainCameraController dangerSenseCam;

		[SpaceAttribute(5f)]
		[SerializeField]
		private AudioClip chaseStartClip;

		[SerializeField]
		private AudioClip chaseLoopClipHard;

		[SerializeField]
		private AudioSource musicSrcChase;

		[HeaderAttribute("Reverb and Spatial Effects Section")]
		[SerializeField]
		private Transform reverbZonesParent;

		[SerializeField]
		private Transform spatialAmbience;

		[SerializeField]
		private GameObject baseRoomAmbiencePrefab;

		[SerializeField]
		private GameObject baseHallwayAmbiencePrefab;

		[SerializeField]
		private GameObject roomReverbZonePrefab;

		[SerializeField]
		private GameObject hallReverbZonePrefab;

		[HeaderAttribute("Static Ambient Elements Settings")]
		[RangeAttribute(10f, 50f)]
		public float staticWaitDuration = 15f;

		[SerializeField]
		private GameObject incidentalAmbiencePrefab;

		[HeaderAttribute("Moving Ambient Elements Settings")]
		[RangeAttribute(10f, 50f)]
		public float movingWaitDuration = 15f;

		[RangeAttribute(25.6f, 102.4f)]
		public float movingDistance = 51.2f;

		[SerializeField]
		private GameObject movingAmbiencePrefab;

		[SerializeField]
		private bool t_debug = true;

		#endregion

		#region PRIVATES

		DollhouseAPI _api;

		private float playTimeBase;

		private float waitTimeBase;

		private float playTimeSafe;

		private float waitTimeSafe;

		private bool levelLoaded;
		private bool _isInSafeRoom = false;
		private bool _isInRoom = false;

		private bool isSoftChase;

		private bool isInChaseMode;

		private MapRoomType curRoomType;

		private List<AudioClip> baseClips;

		private IEnumerator safeLoopIEnu;

		private IEnumerator baseLoopIEnu;

		private IEnumerator animIenu;

		private IEnumerator chaseIenu;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Example: an average of 40 and a fudge of 20 give a wait anywhere from 20 to 60 seconds.
		/// </summary>
		public float nextWaitDuration
		{
			get
			{
				return waitTimeAverage + UnityEngine.Random.Range(-waitFudgeFactor, waitFudgeFactor);
			}
		}

		public bool isInSafeRoom
		{
			get
			{
				return _isInSafeRoom;
			}
		}

		public bool isInRoom
		{
			get
			{
				return _isInRoom;
			}
		}

		#endregion

		#region MONOBEHAVIOURS

		void Start()
		{
			_api = Singleton<DollhouseAPI>.Instance;
			_api.ambientMusic = this;

			_api.LevelLoadEndEvent += OnLevelLoad;
			_api.LevelUnloadStartEvent += OnLevelUnload;
		}

		#endregion

		#region INVOKABLE_CALLBACKS

		private void OnLevelLoad()
		{
			levelLoaded = true;

			// First track delay: 2 seconds on the final level, the average wait in single player,
			// and none in versus. BaseLoop compares it against playTimeBase.
			if (_api.mapgen.isFinalLevel)
				waitTimeBase = 2f;
			else if (_api.gameManager.IsSinglePlayer)
				waitTimeBase = waitTimeAverage;
			else
				waitTimeBase = 0f;

			// With mapgen overridden, no ambience objects are created and no music coroutine
			// starts.
			if (_api.mapgen.Settings.isOverridingMapgen)
				return;


			Debug.Log("Loading Ambiebt stuff for level: " + _api.progressData.curLevel);

			// Sets base room + hallway reverb
			GameObject tmpRoomGO = Instantiate(baseRoomAmbiencePrefab, Vector3.right * 500f, Quaternion.identity);
			tmpRoomGO.transform.SetParent(spatialAmbience);

			GameObject tmpHallGO = Instantiate(baseHallwayAmbiencePrefab, Vector3.forward * 500f, Quaternion.identity);
			tmpHallGO.transform.SetParent(spatialAmbience);

			GameObject tmpIncidentalGO = Instantiate(incidentalAmbiencePrefab, Vector3.forward * 500f, Quaternion.identity);
			tmpIncidentalGO.transform.SetParent(spatialAmbience);

			GameObject tmpMovingGO = Instantiate(movingAmbiencePrefab, Vector3.forward * 500f, Quaternion.identity);
			tmpMovingGO.transform.SetParent(spatialAmbience);


			// Loads reverb zones per room, hallways
			var theValues = _api.mapgen.Rooms;
			foreach (var element in theValues)
			{
				MapRoom room = element;


				// One reverb zone per room, placed at the room's start position converted to world
				// space. A single hallway zone follows at the start node.
				GameObject tmpReverbZone = Instantiate(roomReverbZonePrefab, _api.mapgen.MapSpaceToWorldSpace(room.startPos), Quaternion.identity);
				tmpReverbZone.transform.SetParent(reverbZonesParent);
			}

			GameObject tmpHallwayZone = Instantiate(hallReverbZonePrefab, _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.StartNode.coordinates), Quaternion.identity);
			tmpHallwayZone.transform.SetParent(reverbZonesParent);

			// Both loops start only when the theme supplies resources. Single player begins inside
			// the safe room, so the safe loop is set up right away.
			if (_api.mapgen.themeResources != null)
			{
				baseLoopIEnu = BaseLoop();
				StartCoroutine(baseLoopIEnu);

				if (_api.gameManager.IsSinglePlayer)
				{
					_isInSafeRoom = true;

					SetupSafeLoop();

					safeLoopIEnu = SafeLoop();
					StartCoroutine(safeLoopIEnu);
				}
				else
				{
					_isInSafeRoom = false;
				}
			}
		}

		private void OnLevelUnload()
		{
			levelLoaded = false;

			// A zero duration makes AnimateVolume skip its fade, so StartCoroutine sets volume to
			// 0 and runs the stop-and-clear callback at once. Clearing levelLoaded above ends the
			// BaseLoop and SafeLoop while loops.
			StartCoroutine(AnimateVolume(musicSrcBase, 0f, 0f, () =>
				{
					musicSrcBase.Stop();
					musicSrcBase.clip = null;
				}));

			StartCoroutine(AnimateVolume(musicSrcSafe, 0f, 0f, () =>
				{
					musicSrcSafe.Stop();
					musicSrcSafe.clip = null;
				}));

			StartCoroutine(AnimateVolume(musicSrcChase, 0f, 0f, () =>
				{
					musicSrcChase.Stop();
					musicSrcChase.clip = null;
				}));
		}

		/// <summary>
		/// _isInRoom tracks any room. The safe-room cross-fade ignores rooms of type None and
		/// repeat entries while already in a safe room. A new room type picks a fresh clip through
		/// SetupSafeLoop. The same type just fades the existing safe clip back in.
		/// </summary>
		public void OnRoomEnter(BoltEntity player, MapRoomType type)
		{
			if (_isInRoom == false)
			{
				_isInRoom = true;
			}

			if (type == MapRoomType.None)
				return;

			if (_isInSafeRoom)
				return;

			_isInSafeRoom = true;

			if (type != curRoomType)
			{
				SetupSafeLoop();
			}
			else
			{
				// Stopping the running transition first keeps two fades from fighting over the
				// same sources.
				if (animIenu != null)
				{
					StopCoroutine(animIenu);
				}

				animIenu = TransitionToSafeLoop();
				StartCoroutine(animIenu);
			}
		}

		public void OnRoomExit(BoltEntity player, MapRoomType type)
		{
			if (_isInRoom == true)
			{
				_isInRoom = false;
			}

			if (type == MapRoomType.None)
				return;

			// Only an exit from a safe room fades back to the base loop. Otherwise the call ends
			// here.
			if (_isInSafeRoom)
				_isInSafeRoom = false;
			else
				return;

			if (animIenu != null)
				StopCoroutine(animIenu);

			animIenu = TransitionToBaseLoop();
			StartCoroutine(animIenu);
		}

		public void StopAllLoops(float fadeOutDuration = 2f)
		{
			// Only the base and chase sources fade. The safe source is left as it is.
			StartCoroutine(AnimateVolume(musicSrcBase, 0f, fadeOutDuration, null));
			StartCoroutine(AnimateVolume(musicSrcChase, 0f, fadeOutDuration, null));
		}

		public void PauseBaseLoop(float crossFadeDuration = 0.25f)
		{
			if (_api.mapgen.isFinalLevel)
				return;
			StartCoroutine(PauseCrossFade(crossFadeDuration));
		}

		private IEnumerator PauseCrossFade(float crossFadeDuration = 0.25f)
		{
			// Fades the base source, then stops it and clears its clip. Volume is
			// restored a frame later so the next track plays at full level.
			yield return AnimateVolume(musicSrcBase, 0f, crossFadeDuration, null);

			musicSrcBase.Stop();
			musicSrcBase.clip = null;

			yield return new WaitForEndOfFrame();

			musicSrcBase.volume = 1f;

			// Restarts BaseLoop's timer, so the next base track waits 30 seconds from now,
			// including when BaseLoop is already in its wait loop.
			playTimeBase = Time.time;
			waitTimeBase = 30f;
		}

		public void OnChaseEnter(bool isSoftChase)
		{
			this.isSoftChase = isSoftChase;

			isInChaseMode = true;
			// Resets volume in case a previous soft chase exit faded this source to 0.
			musicSrcChase.volume = 1f;

			if (!_api.mapgen.isFinalLevel)
			{
				if (isSoftChase)
				{
					// A soft chase does nothing here unless chaseLoopClipSoft is assigned. The
					// theme's soft track is preferred over it when present.
					if (chaseLoopClipSoft)
					{
						StartCoroutine(AnimateVolume(musicSrcBase, 0f, 1.5f, null));

						musicSrcChase.loop = true;
						if (_api.mapgen.themeResources.chaseTrackSoft)
						{
							musicSrcChase.clip = _api.mapgen.themeResources.chaseTrackSoft;
						}
						else
						{
							musicSrcChase.clip = chaseLoopClipSoft;
						}
						musicSrcChase.Play();
					}
				}
				else
				{
					// A hard chase always fades out the base loop and plays the start stinger if
					// one is set. The looping hard track, again preferring the theme's, needs
					// chaseLoopClipHard to be assigned.
					StartCoroutine(AnimateVolume(musicSrcBase, 0f, 1.5f, null));

					if (chaseStartClip)
					{
						musicSrcChase.PlayOneShot(chaseStartClip);
					}

					if (!_api.mapgen.isStartingChapter)
					{
						_api.recordingsManager.Standby();
					}

					if (chaseLoopClipHard)
					{
						musicSrcChase.loop = true;
						if (_api.mapgen.themeResources.chaseTrackHard)
						{
							musicSrcChase.clip = _api.mapgen.themeResources.chaseTrackHard;
						}
						else
						{
							musicSrcChase.clip = chaseLoopClipHard;
						}
						musicSrcChase.Play();
					}
				}
			}
			else if (chaseStartClip)
			{
				// On the final level only the stinger plays, and the base loop is left untouched.
				musicSrcChase.PlayOneShot(chaseStartClip);
			}

			if (chaseIenu != null)
				StopCoroutine(chaseIenu);

			// ChaseSequence is restarted each time, so repeated calls never stack camera pulses.
			chaseIenu = ChaseSequence();
			StartCoroutine(chaseIenu);
		}

		public void OnChaseExit()
		{
			// On the final level no chase loop was started, so clearing the flag is enough to end
			// ChaseSequence.
			if (_api.mapgen.isFinalLevel)
			{
				isInChaseMode = false;
				return;
			}

			if (isInChaseMode)
			{
				// A soft chase fades out over 1.5 seconds. A hard chase winds its pitch down to
				// zero over 5 seconds before stopping.
				if (isSoftChase)
				{
					StartCoroutine(AnimateVolume(musicSrcChase, 0f, 1.5f, null));
				}
				else
				{
					StartCoroutine(SlowAndStop(musicSrcChase, 5f));
				}
			}

			isInChaseMode = false;
		}

		private IEnumerator TransitionToBaseLoop()
		{
			// The two fades run one after the other, so the full transition takes 3 seconds. The
			// base source is unpaused first because BaseLoop may have paused it.
			yield return AnimateVolume(musicSrcSafe, 0f, 1.5f, null);

			musicSrcBase.UnPause();
			yield return AnimateVolume(musicSrcBase, 1f, 1.5f, null);

			animIenu = null;
		}

		private IEnumerator TransitionToSafeLoop()
		{
			yield return AnimateVolume(musicSrcBase, 0f, 1.5f, null);

			yield return AnimateVolume(musicSrcSafe, 1f, 1.5f, null);

			animIenu = null;
		}

		/// <summary>
		/// Each pass waits for the level to start, then waits until playTimeBase plus waitTimeBase
		/// has passed, then plays a new clip and sets the next wait. Example: a 90 second clip with
		/// a nextWaitDuration of 35 gives a waitTimeBase of 125.
		/// </summary>
		private IEnumerator BaseLoop()
		{
			baseClips = _api.mapgen.themeResources.ambientTracks;

			_api.mixer.SetFloat("baseLoopVol", _api.mapgen.themeResources.baseAmbientTrackVolume);
			while (levelLoaded)
			{
				// An empty track list ends the coroutine and clears baseLoopIEnu.
				if (baseClips.Count == 0)
					break;

				// Wait for the player to load into a level
				while (!_api.levelStarted && !_api.exitedLevel)
				{
					yield return new WaitForEndOfFrame();
				}

				// Wait to play
				while (playTimeBase + waitTimeBase > Time.time && levelLoaded)
				{
					if (_api.enableGlobalPausing && _api.localPlayer.paused)
					{
						// Shifting the start time forward by each paused frame keeps paused time
						// from counting toward the wait.
						playTimeBase += Time.deltaTime;

						if (musicSrcBase.isPlaying && musicSrcBase.volume > 0)
						{
							musicSrcBase.Pause();
						}
						yield return new WaitForEndOfFrame();
					}
					else
					{
						// Resuming music. 
						if (!musicSrcBase.isPlaying && musicSrcBase.volume > 0 && musicSrcBase.clip)
						{
							musicSrcBase.UnPause();
						}
						yield return new WaitForEndOfFrame();
					}
				}

				// If we ended play due to level unloading
				if (!levelLoaded || _api.exitedLevel)
				{
					break;
				}

				AudioClip pickedClip = baseClips[UnityEngine.Random.Range(0, baseClips.Count)];

				// Versus base loops
				if (!_api.gameManager.IsSinglePlayer && defaultVersusClip)
				{
					musicSrcBase.clip = defaultVersusClip;
					musicSrcBase.loop = true;
				}
				else
				{
					musicSrcBase.clip = pickedClip;
					musicSrcBase.loop = false;
				}

				float timeToAdd = 0f;

				if (_api.gameManager.IsSinglePlayer)
				{
					if (_api.mapgen.themeResources.useAmbientWaitTimeOverride)
					{
						// An override of zero or less sets an infinite wait and loops the clip, so
						// this loop never picks another track. Versus adds no wait, so the next
						// pick follows straight after the clip ends.
						if (_api.mapgen.themeResources.nextAmbientMusicWaitDuration <= 0f)
						{
							timeToAdd = Mathf.Infinity;
							musicSrcBase.loop = true;
						}
						else
						{
							timeToAdd = _api.mapgen.themeResources.nextAmbientMusicWaitDuration;
						}
					}
					else
					{
						timeToAdd = nextWaitDuration;
					}
				}

				musicSrcBase.Play();
				playTimeBase = Time.time;

				waitTimeBase = musicSrcBase.clip.length + timeToAdd;
			}

			baseLoopIEnu = null;
		}

		void SetupSafeLoop()
		{
			// Looks up the room at the local player's position and does nothing when there is
			// none. curRoomType is what OnRoomEnter compares against to decide whether to reuse
			// the clip.
			MapRoom curRoom = _api.mapgen.GetRoom(_api.localPlayerEntity.transform.position);

			if (curRoom != null)
			{
				musicSrcSafe.Stop();

				curRoomType = curRoom.type;

				Debug.Log("Picking Room Ambient: " + curRoomType);

				AudioClip safeRoomClip = null;
				switch (curRoomType)
				{
				case MapRoomType.FinalEntryRoom:
					safeRoomClip = _api.mapgen.themeResources.roomPieces.ambientFinalRoomClip;
					break;
				case MapRoomType.CuttingRoom:
					safeRoomClip = _api.mapgen.themeResources.roomPieces.ambientCuttingRoomClip;
					break;
				case MapRoomType.DressingRoom:
					safeRoomClip = _api.mapgen.themeResources.roomPieces.ambientDressingRoomClip;
					break;
				case MapRoomType.PuzzleRoom:
					safeRoomClip = _api.mapgen.themeResources.roomPieces.ambientPuzzleRoomClip;
					break;
				case MapRoomType.TreasureRoom:
					safeRoomClip = _api.mapgen.themeResources.roomPieces.ambientTreasureRoomClip;
					break;
				// The final exit room gets no safe music and no transition.
				case MapRoomType.FinalExitRoom:
					musicSrcSafe.Stop();
					return;
				}

				// Room types without a case, and themes with no clip for the type, fall back to
				// the default safe clip.
				if (safeRoomClip == null)
					safeRoomClip = defaultSafeRoomClip;

				musicSrcSafe.clip = safeRoomClip;
				musicSrcSafe.loop = true;

				musicSrcSafe.Play();

				if (animIenu != null)
					StopCoroutine(animIenu);

				animIenu = TransitionToSafeLoop();
				StartCoroutine(animIenu);
			}
		}

		private IEnumerator SafeLoop()
		{
			// After a short delay, this loop only mirrors the global pause state on the safe
			// source each frame until unload.
			yield return new WaitForSeconds(0.25f);
			while (levelLoaded)
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					if (musicSrcSafe.isPlaying)
					{
						musicSrcSafe.Pause();
					}
					yield return new WaitForEndOfFrame();
				}
				else
				{
					if (!musicSrcSafe.isPlaying)
					{
						musicSrcSafe.UnPause();
					}
					yield return new WaitForEndOfFrame();
				}
			}
		}

		/// <summary>
		/// Eases with Hermite from the current volume to the target over the duration. The fade is
		/// skipped when the duration is 0 or the volume is already within 0.001 of the target.
		/// Volume is always set exactly to the target before the callback. Example: with a 1.5
		/// second fade, progress is 0.5 at 0.75 seconds.
		/// </summary>
		private IEnumerator AnimateVolume(AudioSource targetSrc, float target = 0f, float animationDuration = 1.5f, System.Action callback = null)
		{
			if (targetSrc == null)
				yield break;

			if (animationDuration > 0f && Mathf.Abs(targetSrc.volume - target) > 0.001f)
			{
				float startVolume = targetSrc.volume;
				float animationStartTime = Time.time;
				while (Time.time - animationStartTime < animationDuration)
				{
					float curProgress = Time.time - animationStartTime;

					float curVolume = Mathfx.Hermite(startVolume, target, (curProgress / animationDuration));
					targetSrc.volume = curVolume;

					yield return new WaitForEndOfFrame();
				}
			}
			targetSrc.volume = target;

			if (callback != null)
				callback();
		}

		private IEnumerator ChaseSequence()
		{
			Camera cam = dangerSenseCam.GetComponent<Camera>();
			cam.enabled = true;
			dangerSenseCam.Refresh();
			dangerSenseCam.Play();

			var curTime = 0f;
			while (isInChaseMode && _api.localPlayerEntity)
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					if (musicSrcChase.isPlaying)
					{
						musicSrcChase.Pause();
					}
					yield return new WaitForEndOfFrame();
				}
				else
				{
					if (!musicSrcChase.isPlaying)
					{
						musicSrcChase.UnPause();
					}
					yield return new WaitForEndOfFrame();

					float monsterDistance = Vector3.Distance(_api.localPlayerEntity.transform.position, _api.swarmManager.focus.motionController.transform.position);
					// The ratio is the monster's distance over 8 map block units, clamped to 0..1.
					// Example: at 4 blocks it is 0.5, the cycle period scales by
					// Lerp(0.5,1,0.5)=0.75, and alpha is halved. At 8 blocks or more alpha is 0,
					// and closer means faster, stronger pulses.
					float pitchRatio = Mathf.Clamp01(monsterDistance / (_api.mapgen.MapBlockUnit * 8f));

					curTime += Time.deltaTime / (softLoopDangerDuration * Mathf.Lerp(0.5f, 1f, pitchRatio));

					// Cosine of curTime times PI completes one pulse every 2 units of curTime,
					// mapped to 0..1.
					float curCycle = (Mathf.Cos(curTime * Mathf.PI) + 1f) / 2f;
					dangerSenseCam.Alpha = Mathf.Lerp(softLoopDangerAlphaMin, softLoopDangerAlphaMax, curCycle) * (1 - pitchRatio);

					yield return new WaitForEndOfFrame();
				}
			}

			// Runs once chase mode ends or the local player entity is gone. The camera stays on
			// half a second longer after Stop.
			dangerSenseCam.Stop();

			yield return new WaitForSeconds(0.5f);

			cam.enabled = false;
		}

		private IEnumerator SlowAndStop(AudioSource targetSrc, float pitchDownTime = 8f)
		{
			float startPitch = targetSrc.pitch;
			float startTime = Time.time;

			while (Time.time - startTime < pitchDownTime)
			{
				float curVal = (Time.time - startTime) / pitchDownTime;
				// Sinerp takes the pitch from its start value to 0 over the given time. Pitch goes
				// back to 1 a frame after Stop, so the next clip on this source plays normally.
				float pitch = Mathfx.Sinerp(startPitch, 0f, curVal);

				targetSrc.pitch = pitch;

				yield return new WaitForEndOfFrame();
			}

			targetSrc.Stop();

			yield return new WaitForEndOfFrame();

			targetSrc.pitch = 1f;
		}

		#endregion
	}
}

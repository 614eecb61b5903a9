/*
 * Spawns and drives one posed mannequin body that fades, turns its head toward the local player
 * and reacts to camera flashes. Setup clones the theme's mannequin prefab as the child body,
 * called dupper here. Hide, Show, ApplyFlash and AssignRandomType then use that body without null
 * checks, so Setup must run before them. Each frame Update calls UpdatePerspective, which
 * deactivates distant bodies, fades close ones in multiplayer and opens head-tracking windows, and
 * then sets the body's cutout from health. ApplyFlash lowers health and plays sounds and
 * particles; at zero it turns off the collider and scanner. The _canHide and setupCompleted flags
 * gate most of this behaviour.
 */
using System.Collections;
using Dollhouse.Mapgen;
using UnityEngine;

namespace Dollhouse.AI
{
	public class MannequinPoserController : MonoBehaviour
	{
		/// <summary>
		/// The stand's Collider is what bodyCollider returns. Awake moves the stand to the Monster
		/// layer, Setup removes its Renderer, and Hide and Show toggle it.
		/// </summary>
		[SerializeField] private Transform stand;
		[SerializeField] private Transform pole;
		/// <summary>
		/// When set, ApplyFlash leaves health alone and hands the hit to a TreasureManniController
		/// instead.
		/// </summary>
		[SerializeField] private bool treasureRoom;

		private MannequinType _type;
		/// <summary>
		/// Set by AssignRandomType. It swaps the flash sounds for the penalty clip, changes what
		/// the scanner detects and, in the Hollywood theme, stops hiding.
		/// </summary>
		private bool _hasNegativeEffect;

		/// <summary>
		/// A pose index from 0 to 8, written to the animator's "index" parameter by
		/// DelayedAnimatorDisable.
		/// </summary>
		private int curPoseId;
		private DollhouseAPI _api;
		private DuplicateAnimatorState dupper;
		private Renderer _renderer;
		private AudioSource tauntSource;
		private bool setupCompleted = false;
		private float lastSwapped = 0f;
		/// <summary>
		/// Time of the last counted flash. Healing waits until 2 seconds have passed since then.
		/// </summary>
		private float lastFlashed = 0f;
		/// <summary>
		/// Seconds between head-tracking windows, drawn from 30 to 90 each time a window opens.
		/// </summary>
		private float nextChangeViewTime;
		/// <summary>
		/// Start of the current head-tracking window; tracking runs for 15 seconds after it.
		/// </summary>
		private float lastChangedView;
		/// <summary>
		/// World position of the body right after Setup; FlashPositionReset slides the body back
		/// here after a flash.
		/// </summary>
		private Vector3 oriPos;

		private Vector3 lookTarget;
		/// <summary>
		/// Smoothed head target, eased toward lookTarget each frame so the head doesn't snap.
		/// </summary>
		private Vector3 curLookPos;

		private DetectiveScanController dsc;
		/// <summary>
		/// Handle to the running position-reset coroutine, so a new flash can stop it and restart
		/// it.
		/// </summary>
		private IEnumerator _positionReseter;
		private ParticleSystem scareParticles;

		/// <summary>
		/// True while DelayedAnimatorDisable holds the animator on to settle a pose;
		/// UpdatePerspective won't switch the animator off meanwhile.
		/// </summary>
		private bool waitingForPose = false;
		private MapRoom _curRoom;
		/// <summary>
		/// 1 is full and 0 is destroyed. Update only heals and animates the cutout strictly between
		/// those values.
		/// </summary>
		private float health = 1f;
		private bool _canHide = true;

		public bool inTreasureRoom => treasureRoom;
		public MannequinType type => _type;
		public bool hasNegativeEffect => _hasNegativeEffect;
		/// <summary>
		/// In the Hollywood theme, a negatively affected mannequin cannot hide while its head
		/// points within 45 degrees of the local player. For example, a player 30 degrees off the
		/// head's forward keeps it out.
		/// </summary>
		public bool canHide
		{
			get
			{
				if (hasNegativeEffect && _api.mapgen.CurMapTheme == MapThemeType.Hollywood)
				{
					Vector3 lookDir = _api.localPlayerEntity.transform.position - dupper.transform.position;
					if (Vector3.Angle(lookDir, dupper.headForward) < 45)
					{
						return false;
					}
				}
				return _canHide && setupCompleted;
			}
		}

		/// <summary>
		/// False before Setup and after the body has been destroyed, because the Unity null check
		/// on dupper fails then.
		/// </summary>
		public bool isManniVisible => dupper != null ? dupper.gameObject.activeInHierarchy && dupper.isShown : false;
		public bool inRoom => _curRoom != null;

		public MapRoom curRoom => _curRoom;

		/// <summary>
		/// Finds the renderer lazily, including inactive children, when Setup hasn't cached one
		/// yet.
		/// </summary>
		public Bounds rendererBounds
		{
			get
			{
				if (_renderer == null)
				{
					_renderer = GetComponentInChildren<Renderer>(true);
				}

				return _renderer.bounds;
			}
		}

		/// <summary>
		/// Returns null instead of a missing or destroyed collider, so callers can test it
		/// directly.
		/// </summary>
		public Collider bodyCollider
		{
			get
			{
				var col = stand.GetComponent<Collider>();
				if (col)
				{
					return col;
				}
				else
				{
					return null;
				}
			}
		}

		// Setup Manni with random selection
		public void Setup()
		{
			// Setup runs once until Reset clears setupCompleted.
			if (setupCompleted)
			{
				return;
			}

			// The taunt speaker is created only once and placed 18 units above the root. It is
			// parented to the root so it moves with the mannequin and survives Reset.
			if (!tauntSource)
			{
				var mannispeaker = Instantiate(_api.swarmManager.tauntAudioSourcePrefab, transform.position + Vector3.up * 18, transform.rotation);

				mannispeaker.transform.SetParent(transform);
				tauntSource = mannispeaker.GetComponent<AudioSource>();
				OccludedEffect effect = tauntSource.GetComponent<OccludedEffect>();
				effect.isIgnoredByOptimizer = false;
			}

			var prefab = _api.mapgen.themeResources.mannequinPrefab;

			// With no prefab, setupCompleted stays false, so a later Setup call tries again.
			if (prefab == null)
			{
				Debug.LogError("Missing Mannequins");
				return;
			}

			// The body spawns 1 unit above the root and is parented to it. Show and
			// UpdatePerspective later reset its local position to zero.
			var go = Instantiate(prefab, transform.position + Vector3.up * 1, transform.rotation);

			go.transform.SetParent(transform);
			dupper = go.GetComponent<DuplicateAnimatorState>();
			if (dupper == null)
			{
				dupper = go.AddComponent<DuplicateAnimatorState>();
			}
			// The pose must be picked before the coroutine starts, because the coroutine reads
			// curPoseId after the first frame ends.
			curPoseId = GetRandomTransitionID();
			dupper.dupplicatedAnimator.runtimeAnimatorController = _api.swarmManager.mannequinRuntimeAnimator;
			StartCoroutine(DelayedAnimatorDisable());
			dupper.transform.localScale = Vector3.one * 1.05f;

			_renderer = dupper.GetComponentInChildren<Renderer>();

			if (stand != null)
			{
				// Only the stand's renderer is removed; its collider stays and remains the hit
				// body.
				DestroyImmediate(stand.GetComponent<Renderer>());
			}

			// Stores the containing room in _curRoom, which inRoom and curRoom report.
			_api.mapgen.GetRoom(transform.position, out _curRoom);

			// A zero-length Show makes the body visible at once and also sets _canHide, which
			// canHide requires together with setupCompleted.
			Show(0f);

			setupCompleted = true;

			if (scareParticles)
			{
				scareParticles.Stop();
			}

			// Captured after Show, once the body has its final position.
			oriPos = dupper.transform.position;
		}

		/// <summary>
		/// Enables the animator, waits for the end of the frame, then sets the pose index. It holds
		/// for 2 seconds so the pose can settle and then freezes the animator. The dupper check
		/// covers a Reset that destroys the body during the wait.
		/// </summary>
		IEnumerator DelayedAnimatorDisable()
		{
			waitingForPose = true;

			dupper.dupplicatedAnimator.enabled = true;
			yield return new WaitForEndOfFrame();
			dupper.dupplicatedAnimator.SetInteger("index", curPoseId);
			yield return new WaitForSeconds(2f);
			if (dupper)
			{
				dupper.dupplicatedAnimator.enabled = false;
			}

			waitingForPose = false;
		}

		void Awake()
		{
			// The first head-tracking window can open 30 to 90 seconds into the game.
			nextChangeViewTime = UnityEngine.Random.Range(30f, 90f);
			_api = Singleton<DollhouseAPI>.Instance;
			dsc = GetComponentInChildren<DetectiveScanController>(true);

			if (stand)
			{
				stand.gameObject.layer = LayerMask.NameToLayer("Monster");
			}

			// Distortion particles are parented to the mannequin and stay stopped until a scare
			// plays them.
			if (_api && _api.swarmManager.distortionPrefab)
			{
				var go = Instantiate(_api.swarmManager.distortionPrefab, transform.position, transform.rotation);
				go.transform.SetParent(transform);
				scareParticles = go.GetComponent<ParticleSystem>();
				scareParticles.Stop();
			}
		}

		void Update()
		{
			if (!_api.levelStarted)
			{
				return;
			}

			UpdatePerspective();

			// At full health or once destroyed there is nothing to heal or animate, so the cutout
			// is left as it is.
			if (health <= 0f || health >= 1f)
			{
				return;
			}

			// Healing goes from 0 to 1 in mannequinHealingDuration seconds. For example, with a
			// duration of 10, health 0.4 recovers fully in 6 seconds, starting 2 seconds after the
			// last flash.
			if (type == MannequinType.FlashMultHaveHeal && Time.time - lastFlashed > 2f)
			{
				health += Time.deltaTime / _api.swarmManager.mannequinHealingDuration;
				health = Mathf.Clamp01(health);
			}

			// Mid-transition, dupper is left to drive its own cutout and is not overwritten here.
			if (dupper && dupper.inTransition)
			{
				return;
			}

			// The cutout wobbles around health. At health 0.5 it ranges roughly from 0.47 to 0.54:
			// a one-second sine of amplitude 0.03 plus a small Perlin term.
			float finalVal = health + 0.01f * Mathf.PerlinNoise(Time.time, 0f) + 0.03f * Mathf.Sin(Time.time * Mathf.PI * 2f);

			finalVal = Mathf.Clamp01(finalVal);

			dupper.SetCutOutImmediate(finalVal);
		}

		/// <summary>
		/// Called every frame after the level starts. It culls and fades the body by distance and,
		/// during a 15-second window, turns its head toward the local player.
		/// </summary>
		private void UpdatePerspective()
		{
			if (dupper)
			{
				if (canHide)
				{
					float distFromPlayer = Vector3.Distance(_api.optimizer.PerspectivePosition, transform.position);
					// Beyond 180 units the body is switched off, but not mid-transition. Coming
					// back into range puts it at local zero and replays the pose, because
					// reactivation leaves the animator needing a new pose.
					if (distFromPlayer > 180)
					{
						if (!dupper.inTransition && dupper.gameObject.activeSelf)
						{
							dupper.gameObject.SetActive(false);
						}
					}
					else if (!dupper.gameObject.activeSelf)
					{
						dupper.transform.localPosition = Vector3.zero;
						dupper.gameObject.SetActive(true);
						StartCoroutine(DelayedAnimatorDisable());
					}

					if (!dupper.gameObject.activeSelf)
					{
						return;
					}

					// In multiplayer only, the body fades out within 6 units and back in beyond 7.
					// The gap between 6 and 7 stops it flickering at a single threshold.
					if (!_api.gameManager.IsSinglePlayer)
					{
						if (distFromPlayer < 6f && dupper.isShown && !dupper.inTransition)
						{
							dupper.Hide(0.5f);
							if (scareParticles)
							{
								scareParticles.Play();
							}
						}
						else if (distFromPlayer > 7f && !dupper.isShown && !dupper.inTransition)
						{
							dupper.Show(0.5f);
							if (scareParticles)
							{
								scareParticles.Stop();
							}
						}
					}

					// When the timer runs out, a new window opens only if the player is within
					// 51.2 units; otherwise the check repeats every frame. A 30% roll moves the
					// start 15 seconds back, so that window is already over and no tracking
					// happens in that cycle.
					if (Time.time - lastChangedView >= nextChangeViewTime)
					{
						if (distFromPlayer <= 51.2f)
						{
							lastChangedView = Time.time;

							if (UnityEngine.Random.Range(0f, 1f) < 0.3f)
							{
								lastChangedView -= 15f;
							}

							nextChangeViewTime = UnityEngine.Random.Range(30f, 90f);
						}
					}
					else
					{
						if (Time.time - lastChangedView < 15f)
						{
							var lookDir = transform.position - _api.localPlayerEntity.transform.position;
							float perspectiveDirectionDot = Vector3.Angle(_api.localPlayerEntity.transform.forward, lookDir);

							Vector3 playerDir = _api.localPlayerEntity.transform.position - transform.position;
							float dot = Vector3.Angle(transform.forward, playerDir);
							// The head tracks only while the mannequin is more than 35 degrees off
							// the player's facing, that is, out of their central view, and the
							// player is in front of the mannequin.
							if (perspectiveDirectionDot > 35 && dot < 90)
							{
								if (!dupper.dupplicatedAnimator.enabled)
								{
									dupper.dupplicatedAnimator.enabled = true;
								}

								// add a little offset so the eyes will look toward the player chest level
								lookTarget = _api.localPlayerEntity.transform.position + Vector3.up * 18f;
								curLookPos = Vector3.Lerp(curLookPos, lookTarget, Time.deltaTime * 5f);
								dupper.SetHeadLook(curLookPos);
							}
							else
							{
								if (!waitingForPose)
								{
									if (dupper.dupplicatedAnimator.enabled)
									{
										dupper.dupplicatedAnimator.enabled = false;
									}
								}
							}
						}
					}
				}
				else
				{
					// Once hiding is blocked (hidden, destroyed or facing the player in
					// Hollywood), the body is switched off as soon as no transition is running.
					if (!dupper.inTransition)
					{
						dupper.gameObject.SetActive(false);
					}
				}
			}
		}

		// called from swarm manager
		public void AssignRandomType()
		{
			// try pick random type
			_type = MannequinType.FlashOnce;

			// An empty allowed list leaves the type as FlashOnce.
			if (_api.mapgen.Settings.allowedMannequins.Count > 0)
			{
				_type = _api.mapgen.Settings.allowedMannequins[UnityEngine.Random.Range(0, _api.mapgen.Settings.allowedMannequins.Count)];
			}

			health = 1f;

			dupper.UseMonsterTexture(_api.swarmManager.GetMannequinTexture(_type), _api.swarmManager.GetNormalTexture(_type));

			//Check if all penalties can be applied
			bool allPenaltiesCanBeApplied = _api.mapgen.isStartingChapter && _api.levelProgress.puzzleState != null && _api.levelProgress.puzzleState.started || !_api.mapgen.isStartingChapter;
			// is adventure destroy
			if (_api.progressData.playthroughType == PlaythroughType.Adventure)
			{
				allPenaltiesCanBeApplied = false;
			}
			// is multiplayer (reflexcontroller work)
			if (!_api.gameManager.IsSinglePlayer)
			{
				allPenaltiesCanBeApplied = false;
			}
			// Types that must be destroyed never get the penalty; the others get it with a 35%
			// chance.
			if (allPenaltiesCanBeApplied && _type != MannequinType.FlashMultMustDestroy && _type != MannequinType.FlashOnceMustDestroy && UnityEngine.Random.Range(0f, 1f) < 0.35f)
			{
				_hasNegativeEffect = true;
			}
			else
			{
				_hasNegativeEffect = false;
			}

			MannequinDestructionController mDest = dupper.GetComponent<MannequinDestructionController>();
			if (mDest)
			{
				mDest.ToggleNegativeMesh(_hasNegativeEffect);
			}

			SetupDetectiveType();
		}

		/// <summary>
		/// Call this after _hasNegativeEffect is set, because the detection types depend on it.
		/// </summary>
		private void SetupDetectiveType()
		{
			if (dsc == null)
			{
				dsc = GetComponentInChildren<DetectiveScanController>(true);
			}

			if (null != dsc)
			{
				// A penalised mannequin whose theme evidence isn't collected yet is scanned for
				// the theme's type, with its own type as a bonus. Otherwise the scanner looks only
				// for its own type.
				if (_hasNegativeEffect && !_api.progressData.completedEvidenceList.Contains(Helpers.GetDetectiveType(_api.mapgen.CurMapTheme)))
				{
					dsc.SetDetectionType(Helpers.GetDetectiveType(_api.mapgen.CurMapTheme));
					dsc.SetBonusDetectionType(Helpers.GetDetectiveType(_type), true, 1);
				}
				else
				{
					dsc.SetDetectionType(Helpers.GetDetectiveType(_type));

				}

				// In the tutorial the scanner stays off until the "analyzeTrap" flag is reached.
				// Show and ResetCanHide use the same gate.
				if (!_api.mapgen.isTutorial || _api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeTrap"))
				{
					dsc.Enable();
				}
			}
		}

		/// <summary>
		/// Marks setup done and records the room without spawning a body, so dupper stays unset and
		/// a later Setup returns early.
		/// </summary>
		public void SkipPosingSetup()
		{
			if (setupCompleted)
			{
				return;
			}

			_api.mapgen.GetRoom(transform.position, out _curRoom);

			setupCompleted = true;
		}

		/// <summary>
		/// Destroys the body and clears setupCompleted so Setup can build a new one. The Unity null
		/// check on dupper fails once the destruction completes.
		/// </summary>
		public void Reset()
		{
			Destroy(dupper.gameObject);
			setupCompleted = false;
			_canHide = false;
			health = 1f;
			if (dsc == null)
			{
				dsc = GetComponentInChildren<DetectiveScanController>(true);
			}

			if (dsc != null)
			{
				dsc.Disable();
			}

			if (scareParticles)
			{
				scareParticles.Stop();
			}
		}

		/// <summary>
		/// The immediate path fades over zero seconds; the other uses the body's default fade
		/// duration.
		/// </summary>
		public void Hide(bool immedidate = false)
		{
			if (immedidate)
			{
				dupper.Hide(0f);
			}
			else
			{
				dupper.Hide();
			}

			// The stand and its collider both turn off, and _canHide turns false so flashes are
			// ignored while hidden.
			stand.gameObject.SetActive(false);

			if (bodyCollider)
			{
				bodyCollider.enabled = false;
			}

			_canHide = false;
			if (dsc == null)
			{
				dsc = GetComponentInChildren<DetectiveScanController>(true);
			}

			if (dsc != null)
			{
				dsc.Disable();
			}
		}

		public void Show(float duration = 0.25f)
		{
			// A body switched off by distance culling is reactivated at local zero, and its pose
			// is replayed.
			if (!dupper.gameObject.activeInHierarchy)
			{
				dupper.gameObject.SetActive(true);
				dupper.transform.localPosition = Vector3.zero;
				StartCoroutine(DelayedAnimatorDisable());
			}

			// Every renderer is re-enabled and moved to the Monster layer, except those on
			// TransparentFX.
			var rs = dupper.GetComponentsInChildren<Renderer>();
			foreach (var r in rs)
			{
				r.gameObject.SetActive(true);
				if (r.gameObject.layer != LayerMask.NameToLayer("TransparentFX"))
				{
					r.gameObject.layer = LayerMask.NameToLayer("Monster");
				}
			}

			dupper.Show(duration);

			stand.gameObject.SetActive(true);

			if (bodyCollider)
			{
				bodyCollider.enabled = true;
			}

			_canHide = true;
			if (dsc == null)
			{
				dsc = GetComponentInChildren<DetectiveScanController>(true);
			}

			if (dsc != null)
			{
				if (!_api.mapgen.isTutorial || _api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeTrap"))
				{
					dsc.Enable();
					// Reshowing also resets the scanner's progress.
					dsc.ResetScanState();
				}
			}

			if (scareParticles)
			{
				scareParticles.Stop();
			}
		}

		private int GetRandomTransitionID()
		{
			// The integer overload excludes the upper bound, giving 0 to 8.
			return UnityEngine.Random.Range(0, 9);
		}

		public void ApplyFlash(float damage = 1f)
		{
			// Ignored while hidden, destroyed or before Show.
			if (!_canHide)
			{
				return;
			}

			// Zero damage plays the can't-flash response and leaves health unchanged.
			if (damage == 0f)
			{
				dupper.CannotFlash();
				return;
			}

			if (!treasureRoom)
			{
				// For example, health 1 hit for 0.4 drops to 0.6 and plays the flashed clip. A
				// later hit for 0.7 clamps to 0 and plays the destroyed clip. A penalised
				// mannequin plays the penalty clip on every hit instead.
				health = Mathf.Clamp01(health - damage);


				if (hasNegativeEffect)
				{
					if (_api.mapgen.themeResources.mannequinPenaltyClip)
					{
						tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinPenaltyClip);
					}
				}
				else if (health > 0f)
				{
					if (_api.mapgen.themeResources.mannequinFlashedClip)
					{
						tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinFlashedClip);
					}
				}
				else if (health == 0f)
				{
					if (_api.mapgen.themeResources.mannequinDestroyedClip)
					{
						tauntSource.PlayOneShot(_api.mapgen.themeResources.mannequinDestroyedClip);
					}
				}

				// Restarts the 2-second healing delay that Update checks.
				lastFlashed = Time.time;

				PlayScareGfx(2f);

				dupper.dupplicatedAnimator.enabled = true;
				// The integer range excludes 8, so the death animation variant is 5, 6 or 7.
				int random = UnityEngine.Random.Range(5, 8);
				dupper.Trigger("DeathAnimation", random);
				dupper.ApplyFlash();
				dupper.SetRevealTarget(health, 0.5f);

				// Restarts the slide back so that overlapping flashes don't run two resets at
				// once.
				if (_positionReseter != null)
				{
					StopCoroutine(_positionReseter);
				}
				_positionReseter = FlashPositionReset();
				StartCoroutine(_positionReseter);

			}
			else
			{
				var treasureManni = GetComponent<TreasureManniController>();
				if (treasureManni != null)
				{
					treasureManni.ApplyDestruction();
				}
			}

			// shut down detection when mannequin destroyed
			if (health <= 0f)
			{
				if (bodyCollider)
				{
					bodyCollider.enabled = false;
				}

				_canHide = false;
				if (dsc == null)
				{
					dsc = GetComponentInChildren<DetectiveScanController>(true);
				}

				if (dsc != null)
				{
					dsc.Disable();

					if (_api.mapgen.isTutorial)
					{
						_api.tutorialManager.ManniFlashCheck(dsc);
					}


				}
			}

			if (_api.mapgen.isTutorial)
			{
				_api.tutorialManager.PlayTutorialSequence("useFlashOnManni");
			}
		}

		/// <summary>
		/// Waits 1 second, then slides the body back to oriPos over 0.25 seconds. While the game is
		/// paused, startTime moves forward so the slide holds still. The animator is frozen again
		/// at the end.
		/// </summary>
		IEnumerator FlashPositionReset()
		{
			yield return new WaitForSeconds(1f);

			var staPos = dupper.transform.position;
			float startTime = Time.time;
			float animDur = 0.25f;
			while (Time.time - startTime < animDur)
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					startTime = startTime + Time.deltaTime;
				}
				else
				{
					dupper.transform.position = Vector3.Lerp(staPos, oriPos, (Time.time - startTime) / animDur);
				}

				yield return new WaitForEndOfFrame();
			}

			dupper.transform.position = oriPos;
			dupper.dupplicatedAnimator.enabled = false;

			yield break;
		}

		/// <summary>
		/// Allows hiding again and re-enables the scanner under the tutorial gate, without changing
		/// visibility.
		/// </summary>
		public void ResetCanHide()
		{
			_canHide = true;
			if (dsc == null)
			{
				dsc = GetComponentInChildren<DetectiveScanController>(true);
			}

			if (dsc != null)
			{
				if (!_api.mapgen.isTutorial || _api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeTrap"))
				{
					dsc.Enable();
				}
			}
		}

		private void PlayScareGfx(float duration = 1f)
		{
			StartCoroutine(_ScareGfx(duration));
		}

		/// <summary>
		/// Plays the particles for the given duration. Pausing pushes startTime forward, so paused
		/// time doesn't count.
		/// </summary>
		private IEnumerator _ScareGfx(float duration = 1f)
		{
			if (scareParticles)
			{
				scareParticles.Play();
			}

			float startTime = Time.time;
			while (Time.time - startTime < duration)
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					startTime = startTime + Time.deltaTime;
				}
				yield return new WaitForEndOfFrame();
			}

			if (scareParticles)
			{
				scareParticles.Stop();
			}
		}
	}
}

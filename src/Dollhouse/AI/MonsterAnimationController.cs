/*
 * Drives a networked monster each frame through its NavMeshAgent and Animator, and also steers
 * where its head and camera look. Update first picks a head-look point. Unless paused, it then
 * raises progress events, handles doors, updates pursuit and attack state, applies speeds through
 * UpdateAnimatorSpeed, decides on running, and feeds blend values in MoveTowards. Several flags
 * are shared: stopForDoor, stopForScare, isStunned and _canAttack are set by coroutines, public
 * calls or Update. UpdateAnimatorSpeed reads them to halt or resume the agent. Awake ends by
 * pausing, so the monster stays still until Unpause is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Dollhouse.Mapgen;
using UnityEngine.AI;
using Bolt;
using System.Linq;

namespace Dollhouse.AI
{
	public class MonsterAnimationController : MonoBehaviour 
	{
		/// <summary>
		/// ResetPath raises OnArrival with an Arrived message. Update raises OnProgress with a
		/// Moving message and the new node each time the monster's map node changes.
		/// </summary>
		public Action<MonsterPathMessage> OnArrival;
		public Action<MonsterPathMessage> OnProgress;
		public Action OnObstacle;
		[SerializeField] private MonsterDebugSettings t_debug;
		[SerializeField] private float walkSpeed = 14.5f;
		[SerializeField] private float runSpeed = 38.5f;
		[SerializeField]
		[Range(1,20)]
		private float _timeWaitToStartRunning = 5f;
		public float timeWaitToStartRunning 
		{
			get {return _timeWaitToStartRunning;}
		}
		private MonsterScareType _scareType;
		private AIProfile _profile;
		[SerializeField]
		private LayerMask collisionCheckLayers;
		[SerializeField]
		private Camera monsterCam;
		[HeaderAttribute("HeadLook")]
		float MOUSE_SENSEITIVITY = 10f;
		[SerializeField]
		[Range(-85.0f, 0.0f)]
		float minPitch = -75f;
		[SerializeField]
		[Range(0.0f, 85.0f)]
		float maxPitch = 70f;
		[SerializeField]
		[Range(-140f, 0.0f)]
		float minYaw = -120f;
		[SerializeField]
		[Range(0.0f, 140f)]
		float maxYaw = 120f;
		[SerializeField]
		private bool monsterPaused = false;
		private float rotYaw = 0.0f;
        private float rotPitch = 0.0f;
        private PlayerController.DollhousePlayerActions playerActions;
		private DollhouseAPI _api;
		NavMeshAgent m_agent;
		protected Animator m_animator;
		int _speedV_id,_speedH_id,_speedR_id;
		bool _inMotion = false;
		public bool InMotion 
		{
			get 
			{
				// Also refreshes _inMotion. The agent counts as moving only when it has a live
				// path whose end is more than two radii away, and when it has been stalled for
				// less than 0.5 s, measured by curStoppedDuration from UpdateAnimatorSpeed.
				_inMotion = m_agent.isOnNavMesh && !m_agent.pathPending && m_agent.hasPath && !m_agent.isStopped && Vector3.Distance(transform.position, m_agent.pathEndPosition) > m_agent.radius * 2f && curStoppedDuration < 0.5f;
				return _inMotion;
			}
		}
		private float defaultMonsterSpeed = 1f;
		private float maxSpeedModifier = 2f;
		private float curSpeedModifier = 1f;
		public float curAnimatorSpeedTarget 
		{
			// Example: with a default of 1, a modifier of 1.5 and a slow of 0.5, the target is
			// 0.75. The result is always clamped to the range 0 to 2.
			get {return Mathf.Clamp(isSlowed? (defaultMonsterSpeed * curSpeedModifier) * lastSlowMod : (defaultMonsterSpeed * curSpeedModifier), 0f, 2);}
		}
		public float curNavAgentSpeedTarget 
		{
			get 
			{
				var aspeed = curAnimatorSpeedTarget;
				// Targets above 1 blend from walk to run speed. With 1.5 the result is Lerp(14.5,
				// 38.5, 0.5) = 26.5. Targets at or below 1 scale the walk speed, so 0.75 gives
				// 10.875.
				if (aspeed > 1)
					return Mathf.Lerp(walkSpeed, runSpeed, Mathf.Clamp(aspeed, 0, 2) - 1);
				else 
					return Mathf.Lerp(0, walkSpeed, Mathf.Clamp01(aspeed));
			}
		}
		private float forwardTurnModifier = 0f;
		private float doorWaitDuration = 2f;
		private float doorWaitTime = 0f;
		private float lastUpdatedChaseTargetPosition = 0f;
		private float curStoppedDuration;
		private bool stopForDoor;
		private bool stopForScare;
		private float tiredness;
		/// <summary>
		/// Starts true, so the first TryToRun call with zero tiredness only clears this flag.
		/// Running can begin from the next call.
		/// </summary>
		private bool waitingForRecovery = true;
		private bool canRun = false;
		private bool isLookingAtTarget;
		public Vector3 HeadLookPosition {get{return curHeadLookPos;}}
		public bool canAttack {get{return _canAttack;}}
		Transform headTransform, targetHeadTransform;
		private Transform pursuitTargetTransform;
		private CollisionTriggerTrackerController collisionTracker;
		private Vector2 velocity = Vector2.zero;
		/// <summary>
		/// Subscribes to LevelEnterEvent, which OnDestroy undoes, and caches the animator parameter
		/// hashes. It places the monster camera near the head and ends with Pause.
		/// </summary>
		private void Awake() 
		{
			_api = Singleton<DollhouseAPI>.Instance;
			_api.LevelEnterEvent += OnLevelEnter;
			m_animator = GetComponent<Animator>();
			_speedV_id = Animator.StringToHash ("speedV");
			_speedH_id = Animator.StringToHash ("speedH");
			_speedR_id = Animator.StringToHash ("speedR");
			m_animator.SetInteger ("AwakeID", 0);
			m_agent = GetComponent<NavMeshAgent>();
			collisionTracker = GetComponentInChildren<CollisionTriggerTrackerController> ();
			if (monsterCam != null) {
				monsterCam.transform.localPosition = new Vector3 (0.0f, 0.08f, 0.05f);
			}
			headTransform = m_animator.GetBoneTransform(HumanBodyBones.Head);
			curHeadLookPos = headTransform.position + (headTransform.forward * 100);
			playerActions = _api.playerActions;
			MOUSE_SENSEITIVITY = PlayerPrefs.GetFloat ("MouseSensitivity",10.0f);
			Pause();
		}
		public void OnDestroy() 
		{
			if (_api == null)
				return;
			_api.LevelEnterEvent -= OnLevelEnter;
		}
		/// <summary>
		/// Looks up the camera again on each level entry, including inactive children.
		/// </summary>
		private void OnLevelEnter() 
		{
			try {
				monsterCam = GetComponentInChildren<Camera>(true);
			} catch (Exception ex) {
				Debug.LogError (ex,this.gameObject);
			}
		}
		public void Setup(MonsterScareType scareType, AIProfile profile, float walkSpeed = -1, float runSpeed = -1) 
		{
			if (walkSpeed > 0)
				this.walkSpeed = walkSpeed;
			if (runSpeed > 0)
				this.runSpeed = runSpeed;
			_scareType = scareType;
			_profile = profile;
			// Mannequins get a fixed stopping distance of 8, which also widens the attack and
			// re-target ranges checked in Update.
			if (scareType == MonsterScareType.Mannequin) {
				m_agent = GetComponent<NavMeshAgent>();
				m_agent.stoppingDistance = 8.0f;
			}
		}
		void OnDisable() 
		{
			if ((bool)m_agent) 
				m_agent.enabled = false;
		}
		void OnEnable() 
		{
			if (m_animator == null)
				return;
			m_animator.SetInteger ("AwakeID", 0);
			if ((bool)m_agent) 
				m_agent.enabled = true;
		}

		public void Pause() 
		{
			monsterPaused = true;
			UpdateAnimatorSpeed (0);
		}
		public void Unpause() 
		{
			monsterPaused = false;
			UpdateAnimatorSpeed (1);
		}
		public void StopForScare() 
		{
			stopForScare = true;
		}
		public void ResumeFromScare() 
		{
			stopForScare = false;
		}
		public void ApplySpeedModifier(float defaultSpeed, float maxRunSpeed = 2f) 
		{
			defaultMonsterSpeed = defaultSpeed;
			maxSpeedModifier = maxRunSpeed;
		}
		/// <summary>
		/// Any blocking flag, or a target speed of 0, halts the agent. The animator itself is
		/// switched off only for a plain pause with no flag set, so stunned, attacking or
		/// door-waiting monsters keep animating. While halting, the agent velocity is cached in the
		/// velocity field. The resume branch gives it back when its magnitude exceeds 0.1 and then
		/// clears it.
		/// </summary>
		public void UpdateAnimatorSpeed(float targetSpeed = 1f) 
		{
			m_animator.speed = targetSpeed;
			if (targetSpeed == 0 || isStunned || _canAttack || stopForDoor || stopForScare) 
			{
				if (m_animator.enabled && !isStunned && !_canAttack && !stopForDoor && !stopForScare)
					m_animator.enabled = false;
				if ((bool)m_agent && m_agent.isOnNavMesh) 
				{
					m_agent.isStopped = true;
					m_agent.acceleration = 0;
					m_agent.speed = 0;
					if (m_agent.velocity.magnitude > 0) 
					{
						velocity = m_agent.velocity;
					}
					m_agent.velocity = Vector3.zero;
				}
			}
			else {
				if (!m_animator.enabled)
					m_animator.enabled = true;
				if ((bool)m_agent && m_agent.isActiveAndEnabled && m_agent.isOnNavMesh) 
				{
					m_agent.isStopped = false;
					// Acceleration tracks 1.3 times the speed, so a speed of 26.5 gets an
					// acceleration of 34.45.
					m_agent.acceleration = curNavAgentSpeedTarget * 1.3f;
					m_agent.speed = curNavAgentSpeedTarget;
					if (velocity.magnitude > 0.1f) 
					{
						m_agent.velocity = velocity;
						velocity = Vector2.zero;
					}
				}
			}
			// Stall time builds while the animator is nearly frozen or the agent barely moves. It
			// is not counted while waiting for a door or scare, and resets as soon as movement
			// resumes.
			if ((m_animator.speed < 0.01f || m_agent.velocity.magnitude < 0.1f) && !stopForDoor && !stopForScare) {
				curStoppedDuration += Time.deltaTime;
			}
			else 
			{
				if (curStoppedDuration > 0f)
					curStoppedDuration = 0f;
			}
		}
		
		bool isStunned = false;
		IEnumerator stunIenu;
		/// <summary>
		/// Restarting the coroutine makes a new stun replace whatever time the previous one had
		/// left, rather than adding to it.
		/// </summary>
		public void ApplyStun(float duration) 
		{
			isStunned = true;
			if(stunIenu != null)
				StopCoroutine(stunIenu);
			stunIenu = StunProgress (duration);
			StartCoroutine(stunIenu);
		}
		IEnumerator StunProgress(float duration) 
		{
			// Uses the networked server clock. While the local player is globally paused, the
			// start time is pushed forward so paused frames don't count. Leaving the level ends
			// the effect early.
			float startTime = BoltNetwork.ServerTime;
			while (BoltNetwork.ServerTime - startTime < duration) 
			{
				if (_api.exitedLevel)
					break;
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
					startTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			isStunned = false;
			stunIenu = null;
			yield break;
		}
		bool isSlowed = false;
		float lastSlowMod = 1f;
		IEnumerator slowIenu;
		/// <summary>
		/// While isSlowed is set, lastSlowMod multiplies curAnimatorSpeedTarget. A new call
		/// replaces both the factor and the remaining time.
		/// </summary>
		public void SlowTarget(float targetAmount,float duration) 
		{
			isSlowed = true;
			lastSlowMod = targetAmount;
			if(slowIenu != null)
				StopCoroutine(slowIenu);
			slowIenu = SlowProgress (duration);
			StartCoroutine(slowIenu);
		}
		IEnumerator SlowProgress(float duration) 
		{
			float startTime = BoltNetwork.ServerTime;
			while (BoltNetwork.ServerTime - startTime < duration) 
			{
				if (_api.exitedLevel)
					break;
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
					startTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			isSlowed = false;
			slowIenu = null;
			yield break;
		}
		public void RevealTarget(float duration) 
		{
			var outline = GetComponentInChildren<OutlineController> ();
			if (outline != null) {
				outline.ShowFor (duration);
			}
		}
		#region Moving
		/// <summary>
		/// Passing null only drops the pursuit target and keeps the current agent destination.
		/// </summary>
		public void SetPath(Transform pursuitTarget = null)
		{
			pursuitTargetTransform = pursuitTarget;
			if (pursuitTargetTransform == null)
				return;
			SetMoveTarget(pursuitTarget.position);
		}
		public void SetMoveTarget(Vector3 position)
		{
			m_agent.destination = position;
		}
		public void Teleport(Vector3 position) 
		{
			m_agent.Warp (position);
		}
		/// <summary>
		/// These steps run only on the NavMesh, where setting a destination and resetting the path
		/// are valid.
		/// </summary>
		public void ClearPath() 
		{
			pursuitTargetTransform = null;
			if(m_agent.isOnNavMesh) {
				m_agent.destination = transform.position;
				m_agent.velocity = Vector3.zero;
				m_agent.ResetPath();
			}
		}
		public void ResetPath()
		{
			ClearPath();
			var pathArgs = new MonsterPathMessage(MonsterPathMessage.MonsterPathState.Arrived);
			OnArrival(pathArgs);
		}
		#endregion
		/// <summary>
		/// Takes one of two routes. A closed, usable door in the collision tracker within 6 units
		/// starts the StopForDoorCheck wait. Otherwise a door from nearby map cells may get a
		/// random open request.
		/// </summary>
		private void CheckForClosedDoor(MapNode curNode) 
		{
			DoorController targetDoor = null;
			if (curNode == null || stopForScare) {
				return;
			}
			if (collisionTracker && collisionTracker.doors.Count > 0 && !stopForDoor) 
			{
				for (int i = 0; i < collisionTracker.doors.Count; i++) {
					DoorMeshInteractionController m = (DoorMeshInteractionController) collisionTracker.doors.ElementAt(i);
					targetDoor = m.GetComponentInParent<DoorController> ();
					if (targetDoor) {
						// Skipped doors still remain in targetDoor. If the tracker held only
						// skipped doors, the neighbour search below does not run and the guard
						// after it returns.
						if (targetDoor.isDisabled || targetDoor.isLocked || targetDoor.type != MapRoomType.NormalRoom)
							continue;
					}
					if (targetDoor && targetDoor.isClosed && Vector3.Distance (transform.position, m.transform.position) < 6f) {
						StartCoroutine (StopForDoorCheck (targetDoor));
						return;
					}
				}
			}
			bool doorCloser = false;
			if (targetDoor == null) {
				// Both offsets run from -1 to 0, so only four cells are searched, including the
				// current one. The break leaves only the inner loop, so a door found at x = 0
				// replaces one found at x = -1.
				for (int x = -1; x < 1; x++) {
					for (int y = -1; y < 1; y++) {
						var n = _api.mapgen.GetMapNode ((int)curNode.coordinates.x + x, (int)curNode.coordinates.y + y);
						if (n != null && n.model && n.model.HasDoor ()) {
							targetDoor = n.model.door;
							break;
						}
					}
				}
			}
			if (targetDoor == null || targetDoor.type != MapRoomType.NormalRoom || targetDoor.isDisabled || stopForDoor)
				return;
			if (!doorCloser && !targetDoor.isLocked) {
				var LookDir = targetDoor.transform.position - transform.position;
				float angle = Vector3.Angle (LookDir, transform.forward);
				// The 10% roll happens on every frame the door lies within 60 degrees ahead, so
				// over several frames an open request becomes likely.
				if (angle < 60f && UnityEngine.Random.Range (0f, 1f) < 0.1f) {
					doorCloser = true;
				}
			}
			if (doorCloser && !targetDoor.isOpen) {
				if (targetDoor.isLocked || targetDoor.isDisabled || stopForDoor)
					return;
				var openEvent = SetSpecificDoorState.Create (GlobalTargets.OnlyServer);
				openEvent.TargetDoor = targetDoor.entity;
				openEvent.newDoorState = true;
				openEvent.Send ();
			}
        }
		/// <summary>
		/// Holds the monster until the door swings to at least 70 degrees and at least 1 s has
		/// passed. During the wait it backs away at 6 units/s while within 8 units of the door. An
		/// open request is re-sent every 2 s. With maxDoorTryCount = 2, sends happen at counts 0 to
		/// 3. When the count reaches 2 and the player is swapped, the player is pushed back. At
		/// count 3 an unswapped monster gives up through ResetPath.
		/// </summary>
		IEnumerator StopForDoorCheck(DoorController targetDoor) 
		{
			stopForDoor = true;
			doorWaitTime = -1;
			var minWaitDuration = 1f;
			float startTime = Time.time;
			int openDoorTryCount = 0, maxDoorTryCount = UnityEngine.Random.Range(2,4);
			while (targetDoor.state.angle < 70 || Time.time - startTime < minWaitDuration) 
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					startTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
					continue;
				}
				if(Vector3.Distance(transform.position,targetDoor.doorMeshTransform.position) < 8) {
					transform.position -= transform.forward * Time.deltaTime * 6f;
				}
				if (Time.time - doorWaitTime > doorWaitDuration)
				{
					var openEvent = SetSpecificDoorState.Create (GlobalTargets.OnlyServer);
					openEvent.TargetDoor = targetDoor.entity;
					openEvent.newDoorState = true;
					openEvent.Send ();
					doorWaitTime = Time.time;
					if (openDoorTryCount > maxDoorTryCount && !_api.localPlayer.swapped) 
					{
						ResetPath();
						stopForDoor = false;
						yield break;
					}
					if (openDoorTryCount == maxDoorTryCount && _api.localPlayer.swapped)
					{
						StartCoroutine (MovePlayerBack ());
					}
					openDoorTryCount++;
				}
				yield return new WaitForEndOfFrame();
			}
			stopForDoor = false;
		}
		/// <summary>
		/// For 0.5 s, moves the local player's CharacterController along the monster-to-player
		/// direction, scaling each step by a Sinerp value between 0 and 12.
		/// </summary>
		IEnumerator MovePlayerBack() 
		{
			var localCharacter = _api.localPlayerEntity.GetComponent<CharacterController> ();
			float maxPushDist = 12;
			float pushDuration = 0.5f;
			var startTime = Time.time;
			float lastPush = 0;
			while ((Time.time - startTime) < pushDuration) 
			{
				if (_api.enableGlobalPausing && _api.localPlayer.paused)
				{
					startTime += Time.deltaTime;
					yield return new WaitForEndOfFrame ();
					continue;
				}
				var lerpedDist = Mathfx.Sinerp (0, maxPushDist, (Time.time - startTime) / pushDuration);
				var distDir = lerpedDist - lastPush;
				var dir = _api.localPlayerEntity.transform.position - transform.position;

				localCharacter.Move (dir.normalized * Time.deltaTime * distDir);
				yield return new WaitForEndOfFrame ();
			}

		}
		private Vector3 curHeadLookPos = Vector3.zero;
		private MapNode pastNode;
		bool _canAttack = false;
		float closeToPlayerDuration = 0f;
		/// <summary>
		/// The head-look point is chosen in priority order: an attraction target, then the local
		/// player when within 20 units, then mouse control while the player is swapped, and
		/// otherwise a raycast ahead along the path.
		/// </summary>
		void Update() 
		{
			var headLook = headTransform.position + transform.forward * 0.8f + transform.up * 0.3f;
			if (_api.localPlayer.playerCam == null)
				return;
			Vector3 headPosTarget = transform.position + Vector3.up * 18f + transform.forward * 220f;
			if(monsterCam == null)
				return;
			monsterCam.transform.position = headLook;
			if(isLookingAtTarget && targetHeadTransform != null) 
			{
				curHeadLookPos = Vector3.Slerp(curHeadLookPos,targetHeadTransform.position,Time.deltaTime * 3);
			}
			else if(Vector3.Distance(_api.localPlayerEntity.transform.position,transform.position) < 20) 
			{
				curHeadLookPos = Vector3.Slerp(curHeadLookPos,_api.localPlayerEntity.transform.position + Vector3.up * 16,Time.deltaTime * 1.5f);
			}
			else if (_api.localPlayer.swapped && !_api.localPlayer.paused) {
				PollKeys ();
				Quaternion localRotation = Quaternion.Euler (rotPitch, rotYaw, 0.0f);
				var h_point = transform.position + Vector3.up * 16.5f;
				var lookForward = transform.rotation * localRotation * Vector3.forward;
				var test = h_point + lookForward * 200;
				curHeadLookPos = Vector3.Lerp(curHeadLookPos,test, 2 * Time.deltaTime);
			}
			else {
				Vector2 fwdOnMap = _api.mapgen.WorldSpaceToMapSpace(transform.position + transform.forward * 25.6f);
				Vector3 fwdOnMapDir = (m_agent.steeringTarget - transform.position);
				// Uses the agent's steering target when it is more than 5 units away. Otherwise it
				// uses a point 25.6 units ahead, rounded through map space.
				Vector3 dir = (fwdOnMapDir).magnitude > 5 ? fwdOnMapDir : (_api.mapgen.MapSpaceToWorldSpace(fwdOnMap) - transform.position);
				RaycastHit hit;
				if (Physics.Raycast (transform.position + Vector3.up * 18, dir, out hit, 220,(int)collisionCheckLayers)) 
				{
					// Hits nearer than 12 units are ignored, and the look goes to a far point
					// along the same direction so the head does not stare at close walls.
					if (hit.distance >= 12)
						headPosTarget = hit.point;
					else 
					{
						headPosTarget = transform.position + Vector3.up * 18f + dir * 200;
					}
				}
				curHeadLookPos = Vector3.Slerp(curHeadLookPos,headPosTarget,Time.deltaTime * 1.5f);
			}
			if (t_debug.enabled)
				Debug.DrawLine(headTransform.position, curHeadLookPos, Color.red + Color.gray);
			#region AI
			// A pause stops only the AI part. The head-look and camera placement above keep
			// updating.
			if(monsterPaused)
				return;
			//find closest node to this
			var curNode = _api.mapgen.GetMapNode(transform.position);
			if (curNode != pastNode) {
				var progMessage = new MonsterPathMessage (MonsterPathMessage.MonsterPathState.Moving,curNode);
				OnProgress(progMessage);
				pastNode = curNode;
			}
			CheckForClosedDoor(curNode);
			if(pursuitTargetTransform != null)
			{
				var dis = Vector3.Distance(transform.position,pursuitTargetTransform.position);
				var curNodeT = _api.mapgen.GetMapNode(transform.position);
				var nextNodeT = _api.mapgen.GetMapNode(pursuitTargetTransform.position);
				bool accesible = curNodeT.CanReach (nextNodeT);
				bool nohaveDoor = !curNodeT.HasDoorBetween (nextNodeT);
				//States
				if (accesible && nohaveDoor && dis < m_agent.stoppingDistance + 2f)
				{
					_canAttack = true;
				}
				else if (Time.time - lastUpdatedChaseTargetPosition > 1 && dis > m_agent.stoppingDistance + 3f && Vector3.Distance(m_agent.pathEndPosition,pursuitTargetTransform.position) > m_agent.stoppingDistance + 3f) 
				{
					m_agent.destination = pursuitTargetTransform.position;
					lastUpdatedChaseTargetPosition = Time.time;
					_canAttack = false;
				}
				else 
					_canAttack = false;
				// Closeness time grows within 1.25 map blocks and resets only beyond 3.5 blocks.
				// In between, it is held.
				if(dis < _api.mapgen.MapBlockUnit * 1.25f) 
				{
					closeToPlayerDuration += Time.deltaTime;
				}
				else if(closeToPlayerDuration > 0f && dis > _api.mapgen.MapBlockUnit * 3.5f) 
				{
					closeToPlayerDuration = 0f;
				}
			}
			else if(Vector3.Distance(m_agent.pathEndPosition,transform.position) < m_agent.radius) 
			{
				ResetPath();
				_canAttack = false;
			}
			UpdateAnimatorSpeed();
			// The final boss tries to run only while the player can kill it. Emily tries to run
			// within 2 blocks of the perspective position and stops beyond 5 blocks. Any other
			// monster tries once it has stayed close for longer than timeWaitToStartRunning.
			if (_api.mapgen.isFinalLevel && _scareType == MonsterScareType.FinalBoss) 
			{
				if (_api.swarmManager.CanPlayerKillMonster) 
				{
					TryToRun ();
				}
				else 
					canRun = false;
			}
			else if(_profile == AIProfile.Emily) 
			{
				var emilyDist = Vector3.Distance(transform.position, _api.optimizer.PerspectivePosition);
				if(emilyDist < _api.mapgen.MapBlockUnit * 2) 
				{
					TryToRun();
				}
				else if(emilyDist > _api.mapgen.MapBlockUnit * 5) 
				{
					canRun = false;
				}
			}
			//set canRun Here
			else if(closeToPlayerDuration > timeWaitToStartRunning) 
			{
				TryToRun();
			}
			else 
				canRun = false;
			MoveTowards();
			#endregion
		}
		/// <summary>
		/// Full tiredness stops running and requires recovery. Running is allowed again only after
		/// tiredness falls back to 0, which takes one call to clear the wait and another to set
		/// canRun.
		/// </summary>
		void TryToRun() 
		{
			if(tiredness >= 1) 
			{
				waitingForRecovery = true;
				canRun = false;
			}
			else if(tiredness <= 0 && waitingForRecovery) 
			{
				waitingForRecovery = false;
			}
			else if(!waitingForRecovery) 
			{
				canRun = true;
			}
		}
		void MoveTowards() 
		{
			// Smooths over about 0.15 s. At 60 fps, 0.0167 / 0.15 gives a blend factor of about
			// 0.11 per frame.
			float lerpDelta = Mathf.Min (1, Time.deltaTime / 0.15f);
			//find angle between current movement direction and current facing direction 
			//that determines whether or not it will move directly or first turn in the right direction(left/right)
			Vector3 directionTarget = (m_agent.steeringTarget - transform.position);
			float angle = Vector3.SignedAngle(transform.forward, directionTarget, Vector3.up);
			float turnModifier = 1 - Mathf.Abs (angle) / m_agent.angularSpeed;
			forwardTurnModifier = Mathf.Lerp(forwardTurnModifier, turnModifier, lerpDelta);
			//Transform to Local space (m_animator.movePosition Param)
			float velocityX = Vector3.Dot (this.transform.right, m_agent.velocity);
			float velocityZ = Vector3.Dot (this.transform.forward, m_agent.velocity);
			// Agent velocity in local axes is divided by walk speed and capped at 1, or at 2 when
			// the agent is faster than walking. A forward speed of 26.5 with a walk speed of 14.5
			// gives 1.83.
			float animSpeedX = (velocityX > 0 ? 1 : -1) * Mathf.Clamp (Math.Abs(velocityX) / walkSpeed, 0,m_agent.speed > walkSpeed ? 2 : 1);
			float animSpeedZ = (velocityZ > 0 ? 1 : -1) * Mathf.Clamp (Math.Abs(velocityZ) / walkSpeed, 0,m_agent.speed > walkSpeed ? 2 : 1);
			m_animator.SetFloat (_speedH_id, Mathf.Clamp(animSpeedX, -2f, 2f), 0.1f, Time.deltaTime);
			m_animator.SetFloat (_speedV_id, Mathf.Clamp(animSpeedZ, -2f, 2f), 0.1f, Time.deltaTime);
			if (canRun) 
			{
				// The boost builds only when the steering target is more than 25.6 units away and
				// within 30 degrees. Tiredness goes from 0 to 1 in 5 s of boosting and falls back
				// over 10 s.
				if (tiredness < 1 && directionTarget.magnitude > 25.6f && Mathf.Abs(angle) < 30)
				{
					curSpeedModifier = Mathf.Lerp (curSpeedModifier, maxSpeedModifier, Time.deltaTime);
					tiredness = Mathf.Clamp01(tiredness + Time.deltaTime / 5);
				}
			}
			else 
			{
				//interpolate back to 1
				curSpeedModifier = Mathf.Lerp (curSpeedModifier, 1, Time.deltaTime * 3);
				if(tiredness > 0) 
				{
					tiredness = Mathf.Clamp01(tiredness - Time.deltaTime / 10);
				}
			}
		}
		/// <summary>
		/// While paused, the sensitivity setting is re-read so menu changes apply. Yaw and pitch
		/// build up per frame and are clamped to the serialized limits.
		/// </summary>
		protected void PollKeys () 
		{
			if (_api.localPlayer.paused)
				MOUSE_SENSEITIVITY = PlayerPrefs.GetFloat ("MouseSensitivity",10.0f);
			var invertX = playerActions.Rotate.InvertXAxis ? -playerActions.Rotate.X : playerActions.Rotate.X;
			rotYaw += invertX * MOUSE_SENSEITIVITY;
			rotYaw = Mathf.Clamp (rotYaw, minYaw, maxYaw);
			var invertY = playerActions.Rotate.InvertYAxis ? playerActions.Rotate.Y : -playerActions.Rotate.Y;
			rotPitch += invertY * MOUSE_SENSEITIVITY;
			rotPitch = Mathf.Clamp (rotPitch, minPitch, maxPitch);
		}
		/// <summary>
		/// Each IK pass points the head and the monster camera at the same smoothed look point
		/// computed in Update.
		/// </summary>
		void OnAnimatorIK(int layerIndex) 
		{
			if (m_animator == null || monsterCam == null)
				return;
			m_animator.SetLookAtWeight (1, 0.15f, 1f);
			m_animator.SetLookAtPosition (curHeadLookPos);
			monsterCam.transform.LookAt (curHeadLookPos);
		}
		//called by target attracion!
		public void SetHeadTarget(bool islooking, Transform target = null) 
		{
			isLookingAtTarget = islooking;
			targetHeadTransform = target;
		}
	}
}

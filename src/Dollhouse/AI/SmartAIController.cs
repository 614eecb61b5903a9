/*
 * Drives a networked AI figure that walks from where it spawns to a random hall position. On
 * attach it binds its transform and animator to the networked state, subscribes to the hide event,
 * and starts a coroutine that finds the nearest nav nodes, runs Helpers.FindPath and hands the
 * result to SmartMotor. Only the owner advances movement in Update, writing the motor's animation
 * values into state. SetID stores character and skin ids and writes them into state 0.2 s later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse;
using Dollhouse.Mapgen;

namespace Dollhouse.AI
{
    public class SmartAIController : Bolt.EntityBehaviour<IAIState>
    {
        [SerializeField] private SmartDebug t_debug;
        private DollhouseAPI _api;
        private SmartMotor _motor;
        private Animator _animator;
        private CharacterController _charCon;
        private bool isPaused;
        private bool _forcedIdle;
        /// <summary>
        /// Hidden is read from the CharacterController, which only HideMesh disables in this class.
        /// </summary>
        public bool isHidden { get => !_charCon.enabled; }
        // Multiplayer Helpers
        private BoltEntity cachedOwner;
        /// <summary>
        /// Ids received by SetID, held until DelayedSetID copies them into networked state; -1
        /// means not set.
        /// </summary>
        private int cachedCharId = -1;
        private int cachedSkinId = -1;
        private void Awake()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            //Get References
            _motor = GetComponent<SmartMotor>();
            _animator = GetComponentInChildren<Animator>();
            _charCon = GetComponent<CharacterController>();

            //Setup Variables
            _motor.SetMoveSpeedModifier(1.5f);
            if (_animator != null)
            {
                _animator.SetInteger("AwakeID", 0);
            }

            //Set Debug Test Path
            if (t_debug.enableDebug && t_debug.testPath.Count > 0)
            {
                // Debug mode starts walking the inspector test path at once, and Attached then
                // skips the random pursuit path.
                _motor.SetPath(transform.position, t_debug.testPath);
            }
        }

        public override void Attached()
        {
            state.SetTransforms(state.transform, transform);
            state.SetAnimator(_animator);
            // -1 makes SmartIK's characterID callback return without building a model until SetID
            // supplies a real id.
            state.characterID = -1;
            state.OnHide += HideMesh;
            
            if (!t_debug.enableDebug)
            {
                Vector3 destination = GetTargetPosition();
                // The path is found in a coroutine, so the motor has no path and Move returns zero
                // animation until FindPath finishes.
                StartCoroutine(SetPursuitPath(destination));
            }

            _api.multiplayer.Register(entity);
        }

        public override void Detached()
        {
            _api.multiplayer.UnRegister(entity);
        }

        public void SetID(BoltEntity owner, int charId, int skinId)
        {
            cachedCharId = charId;
            cachedSkinId = skinId;
            state.owner = owner;
            // Owner is written at once but the ids follow 0.2 s later; Invoke finds the method by
            // name, so renaming DelayedSetID breaks this call.
            Invoke("DelayedSetID", .2f);
        }

        private void DelayedSetID()
        {
            state.characterID = cachedCharId;
            state.skinID = cachedSkinId;
            if (_animator != null)
            {
                _animator.SetInteger("AwakeID", 0);
            }
        }

        #region OPTIMIZATION
        private void Pause()
        {
            // Freezes the figure for a global pause: animation stops, cloth damping goes to 1 and
            // rigidbodies stop simulating.
            _animator.speed = 0;
            Cloth[] clothes = GetComponentsInChildren<Cloth>();
            foreach(Cloth cl in clothes)
            {
                cl.damping = 1;
            }
            Rigidbody[] rigs = GetComponentsInChildren<Rigidbody>();
            foreach(Rigidbody rig in rigs)
            {
                rig.isKinematic = true;
            }
        }

        private void Unpause()
        {
            // Sets fixed values (speed 1, damping 0, non-kinematic) rather than values saved by
            // Pause.
            _animator.speed = 1;
            Cloth[] clothes = GetComponentsInChildren<Cloth>();
            foreach (Cloth cl in clothes)
            {
                cl.damping = 0;
            }
            Rigidbody[] rigs = GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rig in rigs)
            {
                rig.isKinematic = false;
            }
        }
        #endregion

        public void ForceIdle()
        {
            // Nothing in this class clears the flag, so once set the owner writes zero speeds
            // every frame and never moves again.
            _forcedIdle = true;
        }

        private void Update()
        {
            if (!entity.isAttached) return;
            // Non-owners only receive the synced transform and animation values, so they skip
            // movement.
            if (!entity.isOwner) return;

            if (_forcedIdle)
            {
                this.state.speedH = 0;
                this.state.speedV = 0;
                return;
            }

            if (_api.enableGlobalPausing)
            {
                // Pause and Unpause run only when the local player's paused flag changes, not
                // every frame.
                if (_api.localPlayer.paused && !isPaused)
                {
                    isPaused = true;
                    Pause();
                }
                else if (!_api.localPlayer.paused && isPaused)
                {
                    isPaused = false;
                    Unpause();
                }

                if (isPaused) return;
            }
            //Move towards destination
            SmartMotor.State state = _motor.Move();
            // The local named state shadows the networked state property, which is why the lines
            // below reach it through this.state.
            if (t_debug.enableDebug)
            {
                // Debug mode feeds the animator directly, damped over 0.05 s; otherwise the values
                // go to networked state, which Attached bound to the animator.
                _animator.SetFloat("speedH", state.animVal.x, .05f, Time.deltaTime);
                _animator.SetFloat("speedV", state.animVal.y, .05f, Time.deltaTime);
            }
            else
            {
                this.state.speedH = state.animVal.x;
                this.state.speedV = state.animVal.y;
            }
        }

        /// <summary>
        /// Returns Vector3.zero when theme resources are missing; otherwise passes the current
        /// position and twelve MapBlockUnit to mapgen for a random hall node and converts it to
        /// world space.
        /// </summary>
        private Vector3 GetTargetPosition()
        {
            //Confirm theme resources are loaded. If not, we're loaded in already and this shouldn't be possible.
                if (_api.mapgen.themeResources == null) return Vector3.zero;
            //Find a node to wander to
            var pos = _api.mapgen.GetRandomHallNode(transform.position, _api.mapgen.MapBlockUnit * 12);
            Vector3 destination = _api.mapgen.MapSpaceToWorldSpace(pos);
            return destination;
        }

        private void HideMesh()
        {
            DuplicateAnimatorState dupper = GetComponentInChildren<DuplicateAnimatorState>();
            // Hides the duplicated model with an argument of 1.5; disabling the
            // CharacterController then makes isHidden report true.
            dupper.Hide(1.5f);
            _charCon.enabled = false;
        }

        #region COROUTINES
        private IEnumerator SetPursuitPath(Vector3 target)
        {
            if (t_debug.enableDebug)
            {
                Debug.Log("AI - Beginning new Pursuit Path. (To Location)", gameObject);
            }
            //Get location of last transform
            NavNode startNode = _api.mapgen.GetClosestNavNode(transform.position);
            //Get location of setLocation
            NavNode endNode = _api.mapgen.GetClosestNavNode(target);

            //Ensure we found both nodes, otherwise don't bother
            if (startNode == null)
            {
                if (t_debug.enableDebug) Debug.LogError("Unable to find path - no navNodes close by to starting position", gameObject);
                // Without either end node no path is requested and the motor keeps whatever path
                // it had.
                yield break;
            }
            if (endNode == null)
            {
                if (t_debug.enableDebug) Debug.LogError("Unable to find path - no navNodes close by to ending position.", _api.mapgen.GetMapNodeModelController(_api.mapgen.GetMapNode(target)));
                yield break;
            }

            //Setup path from last transform to associated nodes
            List<NavNode> path = null;
            // FindPath runs as a nested coroutine and reports through the callback, so path stays
            // null unless the callback assigns it.
            yield return StartCoroutine(Helpers.FindPath(_api, startNode, endNode, returnedPath => path = returnedPath));

            if (path == null && t_debug.enableDebug)
            {
                Debug.LogError("Unable to find path - no clear path between starting position and ending position!", gameObject);
            }

            // A null path is ignored by SmartMotor.SetPath, leaving the figure standing; target is
            // appended as a final point when it differs from the last node.
            _motor.SetPath(transform.position, path, target);
        }
        #endregion
    }
}

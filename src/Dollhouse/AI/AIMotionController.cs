/*
 * Drives an animated character along a list of nav nodes by feeding a forward-speed parameter to
 * its Animator and turning its local rotation a step each frame toward the current node. When no
 * valid node is left, it stands still and turns toward the local player whenever they are more
 * than 40 degrees off its facing. SetPath replaces the route and restarts it at the first node. A
 * global pause freezes the animator, and OnAnimatorIK eases a look-at weight toward a target set
 * by SetLookTarget.
 */
using System.Collections.Generic;
using UnityEngine;
using Dollhouse;

using Dollhouse.Mapgen;

namespace Dollhouse.AI
{
    /// <summary>
    /// Controller for NPC movement along a path of nav nodes
    /// </summary>
    public class AIMotionController : MonoBehaviour
    {
        // Tracking               
        [SerializeField]
        private List<NavNode> waypoints = new List<NavNode>();
        /// <summary>
        /// Index into waypoints of the node being walked to; it resets to 0 when a route ends or a
        /// new path is set.
        /// </summary>
        private int curWayIndex = 0;

        [SerializeField]
        private bool isLoop = false;

        private DollhouseAPI _api;

        // Animation
        protected Animator m_animator;

        // animator parameter id
        private int _speedV_id;

        // Motion
        private Quaternion m_CharacterTargetRot;

        // IK
        private Transform lookTarget = null;
        /// <summary>
        /// Moved toward 1 while a look target exists and toward 0 otherwise, in OnAnimatorIK.
        /// </summary>
        private float lookAtWeight = 0;

        // Particles for distortion effect
        private ParticleSystem distortionParticles;

        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            // setup animator parameter id caches
            _speedV_id = Animator.StringToHash("speedV");

            m_animator = GetComponent<Animator>();
            m_animator.SetInteger("AwakeID", 0);
            m_animator.speed = 0.8f;

            m_CharacterTargetRot = transform.localRotation;

            if (_api && _api.swarmManager.distortionPrefab)
            {
                var instance = GameObject.Instantiate(_api.swarmManager.distortionPrefab, transform.position, transform.rotation);
                // Parenting makes the particle copy follow the character.
                instance.transform.SetParent(transform);
                distortionParticles = instance.GetComponent<ParticleSystem>();
                // move to layer just for reflections
                instance.layer = LayerMask.NameToLayer("ReflectionOnly");
            }
        }

        void Update()
        {

            if (_api.gameState == GameState.Transition)
            {
                return;
            }

            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                // Animator speed 0 marks the pause, and the else branch resumes at 0.8 only when
                // speed is exactly 0.
                if (m_animator.speed > 0)
                {
                    m_animator.speed = 0;
                }
                return;
            } else if (m_animator.speed == 0)
            {
                m_animator.speed = 0.8f;
            }
            

            // Idle applies when there is no route, when the index is past its end, or when the
            // current node is gone while a local player exists.
            if (waypoints.Count == 0 || waypoints.Count <= curWayIndex || (waypoints[curWayIndex] == null && _api.localPlayerEntity != null))
            {

                // Clearing an exhausted or broken route makes later frames see an empty list.
                if (waypoints.Count <= curWayIndex || waypoints[curWayIndex] == null) { waypoints.Clear(); }
                
                m_animator.SetFloat(_speedV_id, 0, 0.25f, Time.deltaTime);

                if (_api.localPlayerEntity == null) { return; }
                
                var relDirection = _api.localPlayerEntity.transform.position - transform.position;
                
                // The sign of the cross product's y picks the side the player is on. For example,
                // a player 90 degrees off turns the character 27 degrees this frame, and each
                // frame closes 30 percent of the angle until it is within 40.
                var dirSign = Vector3.Cross(relDirection, transform.forward).y > 0 ? -1 : 1;
                var relAngle = Vector3.Angle(relDirection, transform.forward);
               if ( relAngle > 40)
                {
                    m_CharacterTargetRot *= Quaternion.Euler(0, dirSign * relAngle * 0.3f, 0);
                    transform.localRotation = m_CharacterTargetRot;
                }

                return;
            }

            var target = waypoints[curWayIndex].transform.position;
            var difference = target - transform.position;

            // Only the flattened target is used for the arrival distance, while difference keeps
            // the height offset for speed and angle.
            target.y = transform.position.y;
            
            var dist = Vector3.Distance(transform.position, target);
            if (dist < 3.86f)
            {
                curWayIndex += 1;
                if (curWayIndex >= waypoints.Count){
                    curWayIndex = 0;
                    // The index is reset before the clear, so it is valid for whatever route comes
                    // next.
                    if (!isLoop) { waypoints.Clear(); }

                }
            }

            var dirSign2 = Vector3.Cross(difference, transform.forward).y > 0 ? -1 : 1;
            var angleToTarget = Vector3.Angle(difference, transform.forward);
            
            var speed = Mathf.Clamp(difference.magnitude, 0.05f, 1f);
            // Speed is the distance clamped to 0.05 through 1, scaled by the fourth root of a
            // discount that reaches zero at 45 degrees. At 22.5 degrees the factor is 0.5 to the
            // power 0.25, about 0.84, and the turn is (22.5/180)^1.25*60, about 4.5 degrees.
            var speedDiscount = 1f - Mathf.Clamp(angleToTarget / 45f, 0f, 1f);
            var rotSpeed = Mathf.Pow(angleToTarget / 180f, 1.25f) * 60f;

            speed *= Mathf.Pow(speedDiscount, 0.25f);

            m_animator.SetFloat(_speedV_id, speed, 0.25f, Time.deltaTime);
            m_CharacterTargetRot *= Quaternion.Euler(0, dirSign2 * rotSpeed, 0);
            transform.localRotation = m_CharacterTargetRot;

            

        }

        public void SetPath(List<NavNode> path, bool isLoop = false)
        {

            m_animator.SetInteger("AwakeID", 0);

            this.isLoop = isLoop;
            // The list is kept by reference, so clearing it at the end of the route also empties
            // the caller's list.
            waypoints = path;
            curWayIndex = 0;
        }

        public void SetLookTarget(Transform target)
        {
            lookTarget = target;
        }

        void OnAnimatorIK(int layerIndex)
        {
            // The weight applied here is the previous frame's value, and the Lerp below then moves
            // it by a deltaTime fraction of the remaining gap.
            m_animator.SetLookAtWeight(lookAtWeight, 0.25f, 1.0f, 1.0f);

            if (lookTarget != null)
            {
                //Weight = 1 : the character will look at the target
                m_animator.SetLookAtPosition(lookTarget.position);
                lookAtWeight = Mathf.Lerp(lookAtWeight, 1, Time.deltaTime);
            }
            else
            {
                lookAtWeight = Mathf.Lerp(lookAtWeight, 0, Time.deltaTime);
            }
        }
    }
}

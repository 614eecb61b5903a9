/*
 * Moves a CharacterController-driven player once per network frame and tracks a sprint stamina
 * value called tiredness. Move(Vector2, bool, float, float) turns local input into world motion,
 * slows it near walls found by raycasts, picks walking or sprint speed from tiredness, applies
 * speed buffs, drag and a downward cap on external velocity, then returns the resulting State.
 * SetState overwrites that State from outside and teleports the transform. Stamina, speed
 * modifiers and buff start times persist in fields between calls, and the timed buffs compare
 * BoltNetwork.ServerTime against those stored times. WallCheck runs before any speed is computed
 * because it refreshes cachedMotionModifier, which scales the input.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Dollhouse.PlayerController
{
    public class PlayerMotor : MonoBehaviour
    {
        /// <summary>
        /// Layers hit by the wall and ceiling raycasts; IngoreFakeWalls clears one layer bit from
        /// this mask at runtime.
        /// </summary>
        [SerializeField] private LayerMask layerMask;

        private DollhouseAPI _api;
        private State        _state;
        
        private CharacterController _cc;
        /// <summary>
        /// Upper bound applied to the vertical part of _state.velocity in every Move, so that
        /// component is always at least 98.1 units downward with the default value.
        /// </summary>
        [SerializeField] private float gravityForce = -98.1f;

        [SerializeField] private float movingSpeed = 14.5f;
        [SerializeField] private float runningSpeed = 38.5f;
        [SerializeField] private Vector3 normalCenter = new Vector3(0.5f, 9.5f, 0.6f);
        [SerializeField] private float normalHeight = 17.5f;

        /// <summary>
        /// With all modifiers at 1, runDuration is the seconds of sprinting that raise tiredness
        /// from 0 to 1, and recoveryDuration is the seconds of rest that bring it back from 1 to 0.
        /// </summary>
        [SerializeField] private float runDuration = 9.5f;
        [SerializeField] private float recoveryDuration = 10f;

        [SerializeField] private float maxVelocity = 40f;
        [SerializeField] private Vector3 drag = new Vector3(1f, 0f, 1f);

        [SerializeField] private float maxCheckDist = 12.8f;
        [SerializeField] private float stopDistance = 2f;

        [Space(20)]
        [SerializeField] private float crouchingSpeed = 9f;
        [SerializeField] private Vector3 crouchedCenter = new Vector3(0.5f, 7.5f, 0.6f);
        [SerializeField] private float crouchedHeight = 14.5f;

        /// <summary>
        /// Server time of the latest sprint frame taken while not too tired; drives the 0.5 s
        /// tiredness carry-over and the 1 s delay before recovery.
        /// </summary>
        private float lastRunTime = 0f;
        private float curMoveSpeed;

        /// <summary>
        /// Exhaustion latch: set when tiredness reaches 1 and cleared only once it falls below 0.3,
        /// which blocks sprint speed in between.
        /// </summary>
        private bool  isTooTired = false;
        private float moveSpeedModifier = 1f;

        /// <summary>
        /// Zero means never applied; otherwise stamina stays full until the Fleet ability's
        /// effectDuration has passed since this time.
        /// </summary>
        private float infiniteStaminaApplyTime = 0f;
        
        private float standbyModifier = 1f;
        
        
        private float characterAugmentRecoverApplyTime = 0f;
        private float wardrobeAugmentTightsMultiplier = 1f;
        private float wardrobeCoutureModifier = 1f;

        
        /// <summary>
        /// Input from the latest WallCheck, read by WallCheckStep to choose ray directions; in the
        /// modifier, x scales sideways input and y scales forward/back input.
        /// </summary>
        private Vector3 cachedMotion = Vector2.zero;
        private Vector2 cachedMotionModifier = Vector2.one;

        /// <summary>
        /// Caches the API singleton and the CharacterController and seeds the state position from
        /// the transform, all of which Move and SetState rely on.
        /// </summary>
        void Awake()
        {
            this._api     = DollhouseAPI.Instance;
            this._cc      = this.GetComponent<CharacterController>();
            this._state   = new State();
            
            this._state.position = this.transform.localPosition;
        }

        /// <summary>
        /// For each input axis, casts one ray along the direction being pushed and turns the hit
        /// distance into a 0..1 speed factor; hits on objects tagged "interactive" are ignored and
        /// leave the factor at 1.
        /// </summary>
        void WallCheckStep()
        {
            var checkDistance = maxCheckDist + this._cc.radius;
            var safeDistance  = stopDistance + this._cc.radius;

            // Rays start a quarter of the controller height above the transform position.
            var center = this.transform.position + Vector3.up * this._cc.height * 0.25f;

            RaycastHit hit;
            if (cachedMotion.z > 0.01f)
            {
                if (Physics.Raycast(center, this.transform.forward, out hit, checkDistance, this.layerMask) && hit.transform.tag != "interactive")
                {
                    // The fraction is 0 at the safe distance and 1 at the full check distance:
                    // with the defaults the span is 12.8 - 2 = 10.8, so a hit 5.4 beyond the safe
                    // distance gives 0.5 before Sinerp.
                    cachedMotionModifier.y = Mathfx.Sinerp(0f, 1f, (hit.distance - safeDistance) / (checkDistance - safeDistance));
                }
                else
                {
                    cachedMotionModifier.y = 1f;
                }
            }
            else if (cachedMotion.z < 0.01f)
            {
                if (Physics.Raycast(center, -this.transform.forward, out hit, checkDistance, this.layerMask) && hit.transform.tag != "interactive")
                {
                    cachedMotionModifier.y = Mathfx.Sinerp(0f,1f, (hit.distance - safeDistance) / (checkDistance - safeDistance));
                }
                else 
                {
                    cachedMotionModifier.y = 1f;
                }
            }

            // Same scheme for the sideways axis; since the else branch tests < 0.01, zero input on
            // an axis casts toward the negative side.
            if (cachedMotion.x > 0.01f)
            {
                if (Physics.Raycast(center, this.transform.right, out hit, checkDistance, this.layerMask) && hit.transform.tag != "interactive")
                {
                    cachedMotionModifier.x = Mathfx.Sinerp(0f, 1f, (hit.distance - safeDistance) / (checkDistance - safeDistance));
                }
                else
                {
                    cachedMotionModifier.x = 1f;
                }
            }
            else if (cachedMotion.x < 0.01f)
            {
                if (Physics.Raycast(center, -this.transform.right, out hit, checkDistance, this.layerMask) && hit.transform.tag != "interactive")
                {
                    cachedMotionModifier.x = Mathfx.Sinerp(0f, 1f, (hit.distance - safeDistance) / (checkDistance - safeDistance));
                }
                else
                {
                    cachedMotionModifier.x = 1f;
                }
            }
        }

        /// <summary>
        /// Overwrites position, velocity and tiredness from outside and moves the transform to
        /// match; a tiredness of 1 or more sets the exhaustion latch and HUD lock, but a lower
        /// value does not clear them.
        /// </summary>
        public void SetState(Vector3 position, Vector3 velocity, float tiredness)
        {
            this._state.position  = position;
            this._state.velocity = velocity;
            this._state.tiredness = tiredness;

            if (tiredness >= 1f)
            {
                this.isTooTired = true;

                if (this._api.UI.hudDisplay != null)
                {
                    this._api.UI.hudDisplay.SetFatigueLock(true);
                }
            }

            var positionDelta = Vector3.Distance(this.transform.localPosition, this._state.position);

            this.transform.localPosition = this._state.position;

            // Syncing makes raycasts and collisions this frame see the teleported position; moves
            // of 0.01 or less skip it.
            if (positionDelta > 0.01f)
            {
                Physics.SyncTransforms();
            }
        }

        /// <summary>
        /// Scales a per-second velocity by the frame delta and reads the position back, because the
        /// CharacterController may stop short on collisions.
        /// </summary>
        void Move(Vector3 velocity)
        {
            this._cc.Move(velocity * BoltNetwork.FrameDeltaTime);

            this._state.position = this.transform.localPosition;
        }

        /// <summary>
        /// These three setters replace their multiplier rather than stacking with the previous
        /// value.
        /// </summary>
        public void IncreaseMoveSpeed(float modifier)
        {
            this.moveSpeedModifier = modifier;
        }

        public void IncreaseRecoverySpeed(float modifier)
        {
            this.wardrobeAugmentTightsMultiplier = modifier;
        }

        public void IncreaseRunDuration(float modifier)
        {
            this.wardrobeCoutureModifier = modifier;
        }
			
        public void ApplyInfiniteStamina()
        {
            this.infiniteStaminaApplyTime = BoltNetwork.ServerTime;
        }
				
        /// <summary>
        /// ServerTime minus float.MaxValue is always negative, so the elapsed-time check in Move
        /// never exceeds the effect duration and stamina stays full permanently.
        /// </summary>
        public void InfiniteStaminaForeverCheat()
        {
            this.infiniteStaminaApplyTime = float.MaxValue;
        }

        public void ApplyRecoverSpeedUp()
        {
            this.characterAugmentRecoverApplyTime = BoltNetwork.ServerTime;
        }

        public void ApplyStandbySpeedUp(float duration)
        {
            this.StartCoroutine(StandbySpeedDuration(duration));
        }

        /// <summary>
        /// Each call sets a 10% speed boost and resets it to 1 when its wait ends, so with
        /// overlapping calls the first one to finish ends the boost.
        /// </summary>
        private IEnumerator StandbySpeedDuration(float duration)
        {
            this.standbyModifier = 1.1f;

            yield return new WaitForSeconds(duration);

            this.standbyModifier = 1f;
        }

        /// <summary>
        /// Runs one frame of movement: wall slowdown, animation values, speed and tiredness,
        /// exhaustion latch, velocity drag, then the controller move; it returns a copy of the
        /// updated State.
        /// </summary>
        public State Move(Vector2 movement, bool running, float yaw, float slowModifier)
        {
            var isMoving = false;
            var velocity = Vector3.zero;
            velocity.z = movement.y;
            velocity.x = movement.x;

            velocity = this.WallCheck(velocity);

            this._state.animVal = Vector2.zero;

            // Animation values come from the wall-scaled input in local space, before the yaw
            // rotation.
            var nNormMovement = velocity.normalized;
            this._state.animVal.x = nNormMovement.x;
            this._state.animVal.y = nNormMovement.z;

            if (velocity.x != 0 || velocity.z != 0)
            {
                isMoving = true;
                // Rotates local input into world space by yaw and normalizes it, so diagonal input
                // is no faster than straight input; speed is applied later through curMoveSpeed.
                velocity = Vector3.Normalize(Quaternion.Euler(0, yaw, 0) * velocity);
            }

            // Restores the standing collider shape every frame.
            if (this._cc.center != this.normalCenter)
            {
                this._cc.center = this.normalCenter;
            }

            if (this._cc.height != this.normalHeight)
            {
                this._cc.height = this.normalHeight;
            }

            this.curMoveSpeed = this.movingSpeed;
            
            if (isMoving)
            {
                // Per-frame stamina cost; for example, with a 0.02 s frame and modifiers at 1 it
                // is 0.02 / 9.5 ≈ 0.0021, and it is 0 while the latch is set.
                var tirednessIncrement = isTooTired ? 0 : (BoltNetwork.FrameDeltaTime / runDuration * this.wardrobeCoutureModifier);
                var didRun = false;

                if (running)
                {
                    // Sprinting needs more than 0.1 forward or sideways input, and the check below
                    // excludes backward input.
                    if (movement.y > 0.1f || Math.Abs(movement.x) > 0.1f)
                    {
                        // Locomotion addition
                        if (movement.y >= 0.0f)
                        {

                            // A cubic curve keeps sprint speed near full for most of the bar:
                            // tiredness 0.5 gives 0.125.
                            var tiredCurve = Mathf.Pow(this._state.tiredness, 3);

                            // Animation values double at zero tiredness and shrink toward 1x as
                            // tiredness rises; at tiredness 0.5 the factor is 1.875.
                            this._state.animVal *= Mathf.Lerp(2, 1f, isTooTired ? 1 : tiredCurve);

                            if (infiniteStaminaApplyTime <= 0f || (BoltNetwork.ServerTime - infiniteStaminaApplyTime) > this._api.abilities.GetAbility(BasicAbilityType.Fleet).effectDuration)
                            {
                                // While the player can kill the monster or is in a safe room,
                                // sprinting costs nothing and tiredness resets to 0.
                                if (this._api.swarmManager.CanPlayerKillMonster || this._api.inSafeRoom)
                                {
                                    this._state.tiredness = 0f;
                                }
                                else
                                {
                                    this._state.tiredness += tirednessIncrement;
                                }
                            }
                            else
                            {
                                this._state.tiredness = 0f;
                            }

                            // At tiredness 0.5 the speed is Lerp(38.5, 14.5, 0.125) = 35.5; when
                            // exhausted it is the walking speed.
                            this.curMoveSpeed = Mathf.Lerp(this.runningSpeed, this.movingSpeed, isTooTired ? 1 : tiredCurve);

                            if (!this.isTooTired)
                                this.lastRunTime = BoltNetwork.ServerTime;

                            if (this._api.mapgen.isTutorial)
                            {
                                this._api.tutorialManager.PlayTutorialSequence("sprint");
                            }

                            didRun = true;
                        }
                    }
                }

                if (!didRun)
                {
                    // For 0.5 s after the last sprint frame, moving without sprinting still adds
                    // tiredness.
                    if (BoltNetwork.ServerTime - this.lastRunTime < 0.5f && !isTooTired)
                    {
                        this._state.tiredness += tirednessIncrement;
                    }
                }

                // Buffs multiply in order; with every buff at 1, the 35.5 sprint example ends at
                // 35.5 × 0.9 = 31.95 after the final scale.
                this.curMoveSpeed *= slowModifier;
                this.curMoveSpeed *= moveSpeedModifier;
                this.curMoveSpeed *= standbyModifier;
                
                if (BoltNetwork.ServerTime - this.characterAugmentRecoverApplyTime < this._api.augments.characters.king_recover_duration)
                {
					this.curMoveSpeed *= this._api.augments.characters.king_recover_speedMultiplier;
                }

                this.curMoveSpeed *= 0.9f;
            }
            else 
            {
                // Idle speed is 0, which also makes the monster push in OnControllerColliderHit
                // zero.
                this.curMoveSpeed = 0;
            }

            // Tiredness recovers when walking, standing still or exhausted, but never while sprint
            // input is held and moving unless exhausted.
            if ((isMoving && !running) || (!isMoving || isTooTired))
            {
                var tirednessDelta = (BoltNetwork.FrameDeltaTime / recoveryDuration) * this.wardrobeAugmentTightsMultiplier;

                if (this._api.gameManager.IsSinglePlayer && this._api.swarmManager.inChaseSequence && this._api.mapgen.isStartingChapter == false)
                {
                    // A 1.2 multiplier shortens full recovery from 10 s to about 8.3 s.
                    tirednessDelta *= 1.2f;
                }

                // Recovery pauses only when global pausing is enabled and the local player is
                // paused.
                if ((this._api.localPlayer.paused == false && this._api.enableGlobalPausing) || this._api.enableGlobalPausing == false)
                {
                    // Recovery starts only after more than 1 s has passed since the last sprint
                    // frame.
                    if ((BoltNetwork.ServerTime - this.lastRunTime) > 1)
                    {
                        this._state.tiredness -= tirednessDelta;
                    }
                }
            }

            // Clamp to 0..1 before the latch check, so the >= 1 test matches a full bar exactly.
            this._state.tiredness = Mathf.Clamp01(this._state.tiredness);

            if (this._state.tiredness >= 1f)
            {
                this.isTooTired = true;
            }
            else if (this._state.tiredness < 0.3f && this.isTooTired)
            {
                this.isTooTired = false;
            }

            if (this._api.UI.hudDisplay != null)
            {
                this._api.UI.hudDisplay.SetFatigueLock(this.isTooTired);
            }

            // Movement         
            this._state.velocity = Vector3.ClampMagnitude(this._state.velocity, this.maxVelocity);

            // Drag moves each axis toward zero by drag × frame delta without crossing zero; the
            // default y drag is 0.
            this._state.velocity.x = this.ApplyDrag(this._state.velocity.x, this.drag.x);
            this._state.velocity.y = this.ApplyDrag(this._state.velocity.y, this.drag.y);
            this._state.velocity.z = this.ApplyDrag(this._state.velocity.z, this.drag.z);
            
            // Caps the vertical velocity at gravityForce, so the stored velocity always includes
            // at least that downward pull.
            this._state.velocity.y = Mathf.Min(this._state.velocity.y, this.gravityForce);             

            // Final motion is input direction times speed plus the stored external velocity.
            this.Move(velocity * this.curMoveSpeed + this._state.velocity);

            // Facing combines the yaw with the scare manager's sway rotation.
            this.transform.localRotation = Quaternion.Euler(0, yaw, 0) * _api.scaresManager.SwayRot;

            if (this._state.velocity.magnitude > 0.01f)
            {
                Physics.SyncTransforms();
            }

            this._state.position = this.transform.localPosition;
            return this._state;
        }

        /// <summary>
        /// Pushes a NavMeshAgent on a "Monster"-tagged collider sideways along the player's move
        /// direction, skipping mostly downward contacts such as landing on it; at speed 31.95 each
        /// hit moves it about 0.16 units.
        /// </summary>
        void OnControllerColliderHit(ControllerColliderHit hit)
		{
            if (hit.collider.gameObject.CompareTag("Monster") == false)
                return;

            var otherAgent = hit.collider.GetComponent<UnityEngine.AI.NavMeshAgent>();

            if (otherAgent == null)
                return;

            if (hit.moveDirection.y < -0.3)
                return;

            var velocity = new Vector3(hit.moveDirection.x, 0f, hit.moveDirection.z);

            otherAgent.Move(velocity * this.curMoveSpeed * 0.005f);		
		}

        /// <summary>
        /// Keeps the player crouched while something other than an "interactive" object lies within
        /// half the controller height plus 4 above the collider center; otherwise the crouch
        /// follows the input.
        /// </summary>
        public bool CrouchCheck(bool curCrouched, bool inputCrouchState)
        {
            if (curCrouched)
            {
                var distance = this._cc.height / 2f + 4f;
                var origin = this.transform.position + this._cc.center;

                if (Physics.Raycast(origin, this.transform.up, out var hitinfo, distance, this.layerMask) && hitinfo.transform.tag != "interactive")
                {
                    return true;
                }
            }

            return inputCrouchState;
        }

        /// <summary>
        /// Stores the input for WallCheckStep, then scales each axis by the factor it computed.
        /// </summary>
        Vector3 WallCheck(Vector3 motion)
        {
            this.cachedMotion = motion;

            this.WallCheckStep();

            motion.z *= cachedMotionModifier.y;
            motion.x *= cachedMotionModifier.x;

            return motion;
        }

        /// <summary>
        /// Removes the "MemoryBlock" layer from the mask, so the wall and ceiling rays pass through
        /// objects on that layer.
        /// </summary>
        public void IngoreFakeWalls()
        {
            this.layerMask &= ~(1 << LayerMask.NameToLayer("MemoryBlock"));
        }

        /// <summary>
        /// Example: value -3, drag 1 and a 0.02 s frame give -2.98, and the Min and Max calls stop
        /// the value at zero instead of letting it flip sign.
        /// </summary>
        float ApplyDrag(float value, float drag)
        {
            if (value < 0f)
            {
                return Mathf.Min(value + drag * BoltNetwork.FrameDeltaTime, 0f);
            }
            else if (value > 0f)
            {
                return Mathf.Max(value - drag * BoltNetwork.FrameDeltaTime, 0f);
            }

            return value;
        }

        /// <summary>
        /// Because this is a struct, Move returns a copy, and changes the caller makes do not reach
        /// the motor unless passed back through SetState.
        /// </summary>
        public struct State
        {
            public Vector3 position;
            public Vector3 velocity;

            public Vector2 animVal;

            public float tiredness;
        }
    }
}

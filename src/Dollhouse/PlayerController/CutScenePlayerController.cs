using System.Collections;
using UnityEngine;
namespace Dollhouse.PlayerController {
	public class CutScenePlayerController : MonoBehaviour
	{

        DollhouseAPI _api;

        //walking/idling type of motion
        [Header("Character Movement Section")]
        [SerializeField]
        private CutscenePlayerMotionType motionType;

        [SerializeField]
        private Transform targetTransform;



        [Header("Mouse Movemvent Section")]

        private float MOUSE_SENSEITIVITY = 10f;

        [SerializeField]
        private float movingSpeed = 14.5f;
        [SerializeField]
        private float runningSpeed = 38.5f;

        [SerializeField]

        [Header("Misc Section")]
        private Vector3 offset;
        [SerializeField]
        private GameObject cameraPrefab;

        private DollhousePlayerActions playerActions;

        [Range(-85.0f, 0.0f)]
        [SerializeField]
        private float minPitch = -75.0f;
        [Range (0, 85)]
        [SerializeField]
        private float maxPitch = 70.0f;
        [Range (-140, 0)]
        [SerializeField]
        private float minYaw = -120.0f;
        [Range (0f, 140f)]
        [SerializeField]
        private float maxYaw = 120.0f;
        [Range(0f, 2f)]
        [SerializeField] private float speedModifier = 1f;
        [SerializeField] private float moveDuration = 30f;

        private Quaternion m_CameraTargetRot;
        private Vector3 curLookTarget;

        private Vector2 movement = Vector2.zero;
        private Vector3 startPos;

        private float ikWeight = 1f;
        private float startTime = -1f;

        private bool running = false;

        private float rotYaw = 0f;
        private float rotPitch = 0f;

        //enviornment and player specific fileds
        private CharacterController _cc;
        private Animator _anim;
        private Transform _camBone;
        private Camera mainCam;

        private void Start()
        {
            // Can be null in a scene without the API, so it is checked before use.
            _api = Singleton<DollhouseAPI>.Instance;

            // use api player actions if available, otherwise use default bindings
            if (_api != null && _api.playerActions != null) {
                playerActions = _api.playerActions;
            }
            else {
                playerActions = DollhousePlayerActions.CreateWithDefaultBindings();
            }

            startPos = transform.position;
            rotYaw = 0;
            rotPitch = 0;
            _cc = GetComponent<CharacterController>();
            _anim = GetComponent<Animator>();

            // speedModifier scales both the animation playback speed and the movement speed in
            // Move.
            _anim.speed = speedModifier;
            if (motionType == CutscenePlayerMotionType.Seated)
            {
                //setup the IK that makes player sit down
                _anim.SetInteger("AwakeID", 1);
                ikWeight = 1f;
            }
            else
            {
                //setup the animation that makes player wake up
                _anim.SetInteger("AwakeID", 0);
                // AwakeID 1 is the seated pose, where the hand IK holds full weight. Otherwise the
                // IK starts at zero.
                ikWeight = 0;
            }
            //if there is no camera setup yet
            if (mainCam == null && cameraPrefab != null) {
                GameObject newcam = Instantiate(cameraPrefab);
                mainCam = newcam.GetComponent<Camera>();
                mainCam.transform.SetParent(this.transform);
            }

            if (_api != null && mainCam != null) {
                // Registers this camera as the local player's camera so other systems use it.
                _api.localPlayer.playerCam = mainCam;
            }

            // Head bone; FixedUpdate places the camera relative to it every physics step.
            _camBone = _anim.GetBoneTransform(HumanBodyBones.Head);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        // This function runs when the Animator has been updated
        // The method points the head and camera at the look target and sets the hand IK
        private void OnAnimatorIK()
        {
            if (mainCam == null)
                return;

            //get the target positions to look at (based on camera - we want his head to look in the direction of camera's center of view)
            var eyePos = transform.position + (Vector3.up * 16.5f); //this is a magic number because it should be headbone's height, but it's hard to retrieve;
            var curTar = mainCam.transform.position;
            var rot = transform.rotation * m_CameraTargetRot * Vector3.forward;

            var newTarget = eyePos + (rot * 200); //arbitrary distance to make look target as a point with enough distance
            // Smoothing at 7 per second keeps the head and camera from snapping when the mouse
            // moves quickly.
            curLookTarget = Vector3.Lerp(curLookTarget, newTarget, 7 * Time.deltaTime);

            //set the positions and weights for looking at camera - this will be anim-driven, so player head will be turned always in direction where camera looks at
            _anim.SetLookAtWeight(1, 0.2f, .65f, 1);
            _anim.SetLookAtPosition(curLookTarget);

            mainCam.transform.LookAt(curLookTarget);

            if (_anim.GetInteger("AwakeID") == 1)
            {
                _anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, ikWeight);
                _anim.SetIKPositionWeight(AvatarIKGoal.RightHand, ikWeight);
            }
            else if (ikWeight > 0) //if sitting up
            {
                // Snaps to zero below 0.01 because the Lerp toward 0 would otherwise never reach
                // it.
                if (ikWeight < 0.01f)
                    ikWeight = 0;
                else
                    ikWeight = Mathf.Lerp(ikWeight,0,Time.deltaTime);

                _anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, ikWeight);
                _anim.SetIKPositionWeight(AvatarIKGoal.RightHand, ikWeight);
            }


            //set IK that rests the hands on the thighs
            if (ikWeight > 0)
            {
                var lLowerLeg = _anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
                var rLowerLeg = _anim.GetBoneTransform(HumanBodyBones.RightLowerLeg);
                var lUpperLeg = _anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
                var rUpperLeg = _anim.GetBoneTransform(HumanBodyBones.RightUpperLeg);

                // Hands rest on the middle of each thigh, raised 1.1 units and pushed 0.5 units
                // outward to the side.
                _anim.SetIKPosition(AvatarIKGoal.LeftHand, Vector3.Lerp(lUpperLeg.position, lLowerLeg.position, 0.5f) + Vector3.up * 1.1f - transform.right * 0.5f);
                _anim.SetIKPosition(AvatarIKGoal.RightHand, Vector3.Lerp(rUpperLeg.position, rLowerLeg.position, 0.5f) + Vector3.up * 1.1f + transform.right * 0.5f);
            }

        }

        void Update()
        {
            if (!mainCam)
            { //if no camera to use for cutscene, don't do any actions
                return;
            }


            // Read every frame so a changed setting applies mid-scene; the default is 10.
            MOUSE_SENSEITIVITY = PlayerPrefs.GetFloat("MouseSensitivity", 10f);


            if (motionType != CutscenePlayerMotionType.Walking)
            {
                _anim.SetFloat("lookAngle", rotYaw / maxYaw, 0.1f, Time.deltaTime);
                // The square of the yaw fraction cuts pitch as the head turns to the side.
                // Example: at full yaw the factor is 1-1+0.2 = 0.2.
                float egzp = Mathf.Abs(rotYaw / maxYaw);//square the value
                egzp = egzp * egzp;
                egzp = Mathf.Clamp01(1 - egzp + 0.2f);
                m_CameraTargetRot = Quaternion.Euler(rotPitch * egzp, rotYaw, 0);
            }
            else //if Player is walking, the body already turns with the yaw - we only control pitch
            {
                m_CameraTargetRot = Quaternion.Euler(rotPitch, 0, 0);
            }

            // get input: this version works on constant keypresses
            // which is how keyboard movement usaully works
            PollKeys();
        }

        void  FixedUpdate()
        {
            if (!mainCam)
                return;

            // position the camera using the offset from our selected height
            mainCam.transform.position =  _camBone.position + (_camBone.rotation * offset);

            if (motionType == CutscenePlayerMotionType.FixedLength)
            {
                // The timed move starts only once the eyes open, so moveDuration counts from that
                // moment.
                if (startTime < 0 && !_api.UI.eyelidsController.eyeClosed)
                    startTime = Time.time;

                if (startTime >= 0)
                    FixedDistanceMove();
            }
            else
            {
                if(!_api.UI.eyelidsController.eyeClosed)
                    Move();
            }

        }

        void PollKeys()
        {
            //this is here, so we can invert our axes
            float horizontal = playerActions.Rotate.InvertXAxis ? -playerActions.Rotate.X : playerActions.Rotate.X;
            // Sensitivity is applied per frame with no deltaTime, so turn speed depends on the raw
            // input values.
            rotYaw += horizontal * MOUSE_SENSEITIVITY ;

            if (motionType == CutscenePlayerMotionType.Walking)
            {
                // The modulo keeps yaw within -360 to 360 instead of clamping it.
                rotYaw = rotYaw % 360f; //wrap the yaw when walking freely; other cutscenes clamp it
            }
            else
            {
                rotYaw = Mathf.Clamp(rotYaw, minYaw, maxYaw);
            }

            // The Y axis is negated by default so that pushing up looks up (negative pitch).
            float vertical = playerActions.Rotate.InvertYAxis ? playerActions.Rotate.Y : -playerActions.Rotate.Y;
            rotPitch += vertical * MOUSE_SENSEITIVITY;
            rotPitch = Mathf.Clamp (rotPitch, minPitch, maxPitch);

            // use normal movement inputs
            //if this is the playerController:
            if(motionType == CutscenePlayerMotionType.Walking)
            {
                // set the movement vector from our inputs
                movement = playerActions.Move.Value;
                running = playerActions.Sprint.IsPressed;
            }

            else if(motionType == CutscenePlayerMotionType.WalkForwardOnly)
            {
                movement = Vector2.up;
                return;
            }

            //if we dont walk around, but instead stand around
            else
            {
                movement = Vector2.zero;
                return;
            }
        }

        void FixedDistanceMove()
        {
            // t runs from 0 to 1 over moveDuration seconds; Lerp clamps it, so the character then
            // stays at the target.
            Vector3 curTarget = Vector3.Lerp(startPos, targetTransform.position, (Time.time - startTime) / moveDuration);
            float dist = Vector3.Distance(transform.position,curTarget);

            transform.position = curTarget;
            // The transform is moved directly, so colliders are synced before the physics step
            // uses them.
            Physics.SyncTransforms();

            float velocity = dist / Time.fixedDeltaTime;
            Vector2 speeds = Vector2.zero;
            // The fourth root squashes the speed into the animator range. Example: a velocity of
            // 16×movingSpeed gives speedV 2.
            speeds.y = Mathf.Pow(velocity / movingSpeed, 0.25f); //this can be run for the default performance, but just not to make it 'too precise'

                                                                 //fire animations
            _anim.SetFloat("speedV", speeds.y, 0.15f, Time.fixedDeltaTime);// these are changing in discrete styled rather than smooth
                                                                // can probably multiply by something to make it a little more animation friendly
            _anim.SetFloat("speedH", speeds.x, 0.15f, Time.fixedDeltaTime);
        }

        void Move()
        {
            bool movebuttonpressed = false;

            //create a vector3 out of our vector2 so we can use it for a move call;
            Vector3 movevector = Vector3.zero;
            Vector2 speeds = Vector2.zero;
            movevector.z = movement.y;
            movevector.x = movement.x;

            speeds = Vector2.zero;
            // The normalized input drives the blend tree regardless of whether a gamepad stick is
            // only part-pressed.
            speeds.x = movevector.normalized.x;//sideways for animator
            speeds.y = movevector.normalized.z;//forward for animator

            //we are making the assumption that the movement vector is normalized
            //technically, the new unity input system gives us exactly that from our bindings, so this is valid
            //for all cases: we are asking for the cameras opinion on the matter of 'forward', and applying that value
            //to our own movement, because the camera doesn't move, the player does

            if (movevector.x != 0 || movevector.z != 0)
            {
                movebuttonpressed = true;
                //if Player is the one controlling camera, we want to move in the direction of dragging
                if (motionType == CutscenePlayerMotionType.Walking)
                {
                    movevector = Vector3.Normalize(Quaternion.Euler(0, rotYaw, 0) * movevector);
                }
                else // if camera is controlling Player, we want Player to move in forward direction
                {
                    // In the non-walking modes the movement follows the body's facing rather than
                    // the camera yaw.
                    movevector = Vector3.Normalize((transform.localRotation) * movevector);
                }

            }

            // adjust the character's speed
            if (movebuttonpressed)
            {
                // we would like to use our base speed, but we want to adjust it by some kind of modifier applied to it
                // we can think of this as the 'maximum possible speed' we can do
                float speed = movingSpeed;

                // if we are currently sprinting, we want to use our sprint speed
                // otherwise, we will continue as we are currently already set up to
                
                if (running)
                {
                    // Sprinting only applies when moving forward; strafing or moving backward
                    // keeps the walk speed.
                    if (movement.y > 0) {
                        speed = runningSpeed;

                        //double the animator speed while sprinting
                        speeds.y *= 2f;
                    }
                    else {
                        speed = movingSpeed;
                    }
                   
                    }

                //filters
                speed = speed * speedModifier;

                //add the velocity of the character to the transform;
                _cc.Move(movevector * (speed * Time.fixedDeltaTime));

            }

            //add a little force to make us stick to the ground;
            //apply some level of gravity, which enables moving downhill
            _cc.Move(Vector3.down * 9.81f * 10f * Time.fixedDeltaTime);

            //rotate the model to face the look direction
            if (motionType == CutscenePlayerMotionType.Walking)
            {
                transform.localRotation = Quaternion.Euler(0, rotYaw, 0);
            }

            _anim.SetFloat("speedV", speeds.y, 0.15f, Time.fixedDeltaTime);// these are changing in discrete styled rather than smooth
                                                        // can probably multiply by something to make it a little more animation friendly
            _anim.SetFloat("speedH", speeds.x, 0.15f, Time.fixedDeltaTime);
            
            
        }
        public void Kill(Transform killerTransform)
        {
            StartCoroutine(KillAnimation(killerTransform));
        }

        IEnumerator KillAnimation(Transform killerTransform)
        {
            // The delay gives the hit time to land before the death animation starts.
            yield return new WaitForSeconds(0.85f);
            var usDirection = killerTransform.position - transform.position;
            var usAngle = Vector3.Angle(usDirection, transform.forward);

            // An angle above 90 degrees means the killer is behind us, so we fall forward, away
            // from the killer.
            if (usAngle > 90)
            {
                //they attacked us from the back
                _anim.SetTrigger("DeathForward");
            }
            else
            {
                _anim.SetTrigger("DeathBackward");
            }
        }
    }
}

/*
 * Drives a first-person test character. Update reads input in PollKeys, moves and turns the
 * CharacterController in Move, and starts kills in Act, while OnAnimatorIK aims the head, camera
 * and right hand using the pitch rotation that Update stores. A kill casts a ray from the camera,
 * records the start time, and calls Kill on the victim's own rig, whose coroutine picks a death
 * animation based on which side the killer stands. For three seconds after that start time, input
 * is ignored and the IK blends the hand toward the victim's neck. Third-person mode disables the
 * camera and skips both Update and the IK.
 */
using UnityEngine;
using System.Collections;
using System;

public class AnimTestRig : MonoBehaviour // An early dev class used to test out the different animations on characters
{
    [Header("Test Rig Variables")]
    [SerializeField] bool testKill;
    [SerializeField, Range(-85, 0)]
    float minPitch;
    [SerializeField, Range(0, 85)]
    float maxPitch;

    [Header("Misc Section")]
    [SerializeField] Vector3 offset;
    [SerializeField] GameObject knifePrefab;
    [SerializeField] GameObject cameraPrefab;
    [SerializeField] bool isThirdPerson;


    Dollhouse.PlayerController.DollhousePlayerActions playerActions; // Used for the custom PlayerInput to allow modifiable input

    [Header("Mouse Movemvent Section")]
    float MOUSE_SENSEITIVITY = 10.0f;

    [Header("Character Movement Section")]
    [SerializeField]
    float crouchingSpeed = 9.0f;
    [SerializeField]
    float movingSpeed = 14.5f;
    [SerializeField]
    float runningSpeed = 38.5f;

    Quaternion m_CameraTargetRot;
    Vector3 curLookTarget;

    Vector2 movement;

    float killStartTime = float.NegativeInfinity;

    bool running;
    bool crouching;

    /// <summary>
    /// Because the start time begins at negative infinity, the elapsed time is infinite and this
    /// stays false until Act sets the start time; after that it is true while less than 3 seconds
    /// have passed.
    /// </summary>
    bool killing { get { return (Time.time - killStartTime > 0) && (Time.time - killStartTime < 3f); } }

    float rotYaw, rotPitch;

    CharacterController _cc;
    Animator _anim;
    Transform _camBone;
    Camera mainCam;

    Transform knifeInstanceTransform;
    Animator killTarget;
    void Start() {
        // Get and/or Instantiate Components
        playerActions = Dollhouse.PlayerController.DollhousePlayerActions.CreateWithDefaultBindings(); // Custom PlayerInput
        rotYaw = 0;
        rotPitch = 0;
        _cc = GetComponent<CharacterController>();
        _anim = GetComponent<Animator>();
        _anim.SetInteger("AwakeID", 0);

        if (mainCam == null && cameraPrefab != null) {
            GameObject prefabInstance = Instantiate(cameraPrefab);
            mainCam = prefabInstance.GetComponent<Camera>();
            mainCam.transform.SetParent(transform); // Camera rotation needs to be relative to player
        }

        if (isThirdPerson) { // This is used for debugging the kill animations
            if (mainCam != null)
                mainCam.gameObject.SetActive(false);

            Renderer[] meshRenderers = transform.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in meshRenderers) {
                if (renderer.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly")) {
                    renderer.gameObject.layer = LayerMask.NameToLayer("Player"); // Hide arms
                }
            }
        }

        DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
        // The camera is handed to the local player only in first person, since third-person mode
        // has just disabled it.
        if (api != null && mainCam != null && !isThirdPerson) {
            api.localPlayer.playerCam = mainCam;
        }


        _camBone = _anim.GetBoneTransform(HumanBodyBones.Head); // Used for first person
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;


        // Attach knife prefab to character hand
        if (knifePrefab != null) {
            Transform handTransform = _anim.GetBoneTransform(HumanBodyBones.RightMiddleProximal);
            GameObject knifeInstance = Instantiate(knifePrefab, handTransform.position, handTransform.rotation);
            knifeInstanceTransform = knifeInstance.transform;
            knifeInstanceTransform.SetParent(handTransform);
            // The knife is parented to the finger bone and then given the prefab's own local
            // position and rotation, so the prefab's transform sets the grip offset relative to
            // that bone.
            knifeInstanceTransform.transform.localPosition = knifePrefab.transform.localPosition;
            knifeInstanceTransform.transform.localRotation = knifePrefab.transform.localRotation;
        }
    }
    void OnAnimatorIK() {

        if (mainCam == null || isThirdPerson) { // Just FP
            return;
        }


        // The head aim starts from a point 16.5 units above the character root and reaches 200
        // units out, along the body rotation combined with the pitch that Update stores.
        Vector3 neckOrigLocal = transform.position + Vector3.up * 16.5f;
        Vector3 camPos = mainCam.transform.position;

        Vector3 camDir = transform.rotation * m_CameraTargetRot * Vector3.forward;
        Vector3 lookTarget = neckOrigLocal + camDir * 200f;
            Debug.DrawLine(neckOrigLocal, lookTarget);

        // During a kill, the look target switches to the victim's head and the right hand goal is
        // placed one unit below the victim's neck.
        if (killTarget != null && killing) {
            lookTarget = killTarget.GetBoneTransform(HumanBodyBones.Head).position;

            // Determine if we're approaching from the front or back
            Vector3 handPos = killTarget.GetBoneTransform(HumanBodyBones.Neck).position - Vector3.up;
            Vector3 targetToUs = transform.position - killTarget.transform.position;
            
            // Vector3.Angle gives 0 to 180 degrees between the victim's facing and the direction
            // to us, so an angle under 90 means we stand in front of it.
            float killAngle = Vector3.Angle(targetToUs, killTarget.transform.forward);

            // 1 for front, -1 for back
            float angleDirection = killAngle > 90 ? -1 : +1;

            // Determine if we are approaching from the left or right
            float xSpan = Vector3.Cross(killTarget.transform.forward, targetToUs).y > 0 ? 1 : -1;

            // fade is 0 for side approaches (angle strictly between 45 and 135) and 1 otherwise.
            // The hand shifts one unit along the victim's forward axis only on a side approach,
            // while the hand rotation weight applies only from the front or back.
            float fade = killAngle > 45 && killAngle < 135 ? 0 : 1;
            xSpan *= (1 - fade);

            _anim.SetIKPosition(AvatarIKGoal.RightHand, handPos + killTarget.transform.forward * angleDirection * xSpan);
            _anim.SetIKRotation(AvatarIKGoal.RightHand, transform.rotation);

            float delta = Time.time - killStartTime;

            // The weights ramp up between 0.5 and 1 second into the kill and back down over the
            // next second. For example, at 0.75 seconds normTime is 0.5, which gives a rotation
            // weight of 0.25 times fade and a position weight of about 0.17. The peaks are 0.5 for
            // rotation and 1/3 for position.
            if (delta < 1 && delta > .5f) {
                float normTime = (delta - .5f) * 2f;
                _anim.SetIKRotationWeight (AvatarIKGoal.RightHand, (normTime / 2) * fade);
                _anim.SetIKPositionWeight (AvatarIKGoal.RightHand, normTime / 3);
            }
            else if (delta > 1) {
                float normTime = Mathf.Clamp01(delta - 1);
                _anim.SetIKRotationWeight (AvatarIKGoal.RightHand, ((1 - normTime) / 2) * fade);
                _anim.SetIKPositionWeight (AvatarIKGoal.RightHand, (1 - normTime) / 3);
            }
        }

        // Lerping by 7 times the frame time eases the look point toward the target, closing about
        // 12 percent of the gap per frame at 60 frames per second. The camera then looks at the
        // same eased point.
        curLookTarget = Vector3.Lerp(curLookTarget, lookTarget, 7 * Time.deltaTime);
        _anim.SetLookAtWeight(1, .2f, .65f, 1);
        _anim.SetLookAtPosition(curLookTarget);
        mainCam.transform.LookAt(curLookTarget);
    }
    void Update() {
        if (isThirdPerson || !mainCam){
            return;
        }

        // Sensitivity is re-read every frame, so a changed setting applies at once; it defaults to
        // 10.
        MOUSE_SENSEITIVITY = PlayerPrefs.GetFloat("MouseSensitivity", 10);

        // The camera follows the head bone, with offset rotated into the head's frame.
        mainCam.transform.position = _camBone.position + (_camBone.rotation * offset);
        // Only pitch is kept here. Move applies yaw to the whole body, and OnAnimatorIK multiplies
        // the two back together.
        m_CameraTargetRot = Quaternion.Euler(rotPitch, 0, 0);
        if (killing) {
            _anim.SetFloat("speedV", 0, .15f, Time.deltaTime);
            _anim.SetFloat("speedH", 0, .15f, Time.deltaTime);
        }
        else {
            PollKeys();
            Move();
            Act();
        }
    }


    void PollKeys()
    {
		float xRot = playerActions.Rotate.InvertXAxis ? -playerActions.Rotate.X : playerActions.Rotate.X;
        rotYaw += xRot * MOUSE_SENSEITIVITY;
        // The C# remainder keeps the sign, so yaw stays between -360 and 360; for example, -370
        // becomes -10.
        rotYaw %= 360;

		// Y input is negated unless InvertYAxis is set. The result is clamped to the inspector
		// range, whose sliders keep minPitch at or below 0 and maxPitch at or above 0.
		float yRot = playerActions.Rotate.InvertYAxis ? playerActions.Rotate.Y : -playerActions.Rotate.Y;
		rotPitch += yRot * MOUSE_SENSEITIVITY;
        rotPitch = Mathf.Clamp(rotPitch, minPitch, maxPitch);

		movement = playerActions.Move.Value;
        running = playerActions.Sprint.IsPressed;
    }
    void Move() {
        bool isMoving = false;
        Vector3 dir = Vector3.zero;

        Vector2 animDir = Vector2.zero;

        dir.z = movement.y;
        dir.x = movement.x;

        animDir = Vector2.zero;
        // The animator gets the normalized local input, so full diagonal input gives about 0.71 on
        // each axis; dir is only rotated by yaw into world space afterwards.
        animDir.x = dir.normalized.x;
        animDir.y = dir.normalized.z;

        if (dir.x != 0 || dir.z != 0) {
            isMoving = true;

            dir = Vector3.Normalize(Quaternion.Euler(0, rotYaw, 0) * dir);
        }

        if (isMoving) {
            float movementSpeed = movingSpeed;
            // Crouching takes precedence over running. Running also doubles the forward animation
            // value, so full forward input sends 2 to speedV.
            if (crouching) {
                movementSpeed = crouchingSpeed;
            }
            else if (running) {
                movementSpeed = runningSpeed;
                animDir.y *= 2;
            }
            _cc.Move(dir * movementSpeed * Time.deltaTime);
		}
		
        //Rotate the character according to rotYaw
        transform.localRotation = Quaternion.Euler(0, rotYaw, 0);

		// Both blend parameters are damped over 0.15 seconds, so they ease toward 0 when input
		// stops.
		_anim.SetFloat("speedV", animDir.y, .15f, Time.deltaTime);
		_anim.SetFloat("speedH", animDir.x, .15f, Time.deltaTime);

        if (crouching) {
            _anim.SetBool("isCrouching", true);
        }
        else {
            _anim.SetBool("isCrouching", false);
        }
    }

    void Act() {

        if (testKill) {
            // Only with testKill set does releasing SightSwap fire a 500-unit ray from the camera.
            // A hit on a Player-tagged collider starts our attack and tells the victim's rig to
            // die.
            if (playerActions.SightSwap.WasReleased) {
                RaycastHit hit;
                Ray ray = new Ray(mainCam.transform.position, mainCam.transform.forward);
                if (Physics.Raycast(ray, out hit, 500)) {
                    if (hit.collider.tag == "Player") {
                        killStartTime = Time.time;
                        _anim.SetTrigger("Attack");
                        AnimTestRig rig = hit.collider.GetComponent<AnimTestRig>();

                        rig.Kill(transform);
                        killTarget = rig.GetComponent<Animator>();
                    }
                }
            }
        }

    }

    public void Kill(Transform killerTransform) {
        StartCoroutine(KillAnimation(killerTransform));
    }

    IEnumerator KillAnimation(Transform killerTransform) {
        // The death trigger fires 0.85 seconds after Kill is called.
        yield return new WaitForSeconds(.85f);


        Vector3 usDirection = killerTransform.position - transform.position;
        // Where are they facing relative to us, within 180 degrees.
        float usAngle = Vector3.Angle(usDirection, transform.forward);

        // An angle over 90 degrees means the killer stands behind the victim, which then plays
        // DeathForward; otherwise it plays DeathBackward.
        if (usAngle > 90) {
            _anim.SetTrigger("DeathForward");
        }
        else {
            _anim.SetTrigger("DeathBackward");
        }
    }
}

/*
 * Pans the menu camera toward a target from a coroutine and can snap it back to its starting
 * position. Reset stops a pan by setting a flag that the loop checks every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuCameraController : MonoBehaviour {
    private Vector3 originalPosition;
    private bool interrupted;

    void Start() {
        originalPosition = transform.position;
    }

    void Update() {
        
    }

    public void StartPanning(Vector3 targetPosition) {
        StartCoroutine(_PanCamera(targetPosition));
    }

    private IEnumerator _PanCamera(Vector3 targetPosition) {
        interrupted = false;

        // A pan stops once the remaining distance drops to 20% of the starting distance or Reset
        // sets interrupted.
        float maxDist = Vector3.Distance(transform.position, targetPosition);
        float curSpeed = 0.0f;

        float curDist = maxDist;
        float curRatio = curDist / maxDist;

        while(curRatio > 0.2f && !interrupted) {
            Vector3 curTargetDirection = targetPosition - transform.position;
            float angle = Vector3.Angle(curTargetDirection, transform.forward);

            // The target direction blends toward the camera's right vector as the angle from
            // forward grows, reaching pure right at 15° or more. The vector is not normalised, so
            // the step also scales with the remaining distance.
            Vector3 curDirection = Vector3.Lerp(curTargetDirection, transform.right, Mathf.Clamp01(angle/15.0f));

            // The speed factor rises by deltaTime/2.8 every frame, so the pan keeps accelerating,
            // reaching about 1 after 2.8 seconds.
            curSpeed += Time.deltaTime/2.8f;
            transform.Translate(curDirection * Time.deltaTime * curSpeed, Space.World);

            curDist = Vector3.Distance(transform.position, targetPosition);
            curRatio = curDist / maxDist;
            
            yield return new WaitForEndOfFrame();
        }
    }

    public void Reset() {
        transform.position = originalPosition;
        interrupted = true;
    }
}

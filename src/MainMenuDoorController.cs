/*
 * Swings a door open around a pivot from a coroutine, slowing as it nears maxOpeningAngle, and can
 * snap it back to its starting pose. Each Open stops any opening still in progress through the
 * shared interrupted flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuDoorController : MonoBehaviour {
    public float maxOpeningAngle = 120f;

    public Transform pivot;

    public AudioSource doorHingeSrc;
    public AudioSource doorKnobSrc;

    private bool interrupted;
    private Vector3 originalOrientation;
    private Vector3 originalPosition;

    private enum DoorState {
        Opened,
        TransitionToOpened,
        TransitionToClosed,
        Closed,
    };

    void Start() {
        originalOrientation = transform.forward;
        originalPosition = transform.position;
    }

    void Update() {
        
    }

    public void Reset() {
        interrupted = true;
        transform.forward = originalOrientation;
        transform.position = originalPosition;
    }

    public void Open() {
        StartCoroutine(_Open());
    }

    private IEnumerator _Open() {
        // Setting the flag and waiting one frame lets an earlier _Open loop see it and exit before
        // this one clears it and starts.
        interrupted = true;
        yield return new WaitForEndOfFrame();
        interrupted = false;
        float curAngle = Vector3.Angle(transform.forward, originalOrientation);
        
        while(curAngle < maxOpeningAngle && !interrupted) {
            float ratio = curAngle / maxOpeningAngle;
            // The speed goes from 16.5 when closed to 2.5 at the limit and is squared per second.
            // For example, at 60° of 120 it is 9.5, giving 90.25° per second.
            float curSpeed = Mathf.Lerp(16.5f, 2.5f, ratio);

            transform.RotateAround(pivot.position, -Vector3.up, curSpeed * curSpeed *Time.deltaTime);
            curAngle = Vector3.Angle(transform.forward, originalOrientation);

            yield return new WaitForEndOfFrame();
        }
    }
}

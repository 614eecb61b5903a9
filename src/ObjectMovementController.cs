/*
 * Moves this object back and forth between its starting local position and endingTransform's local
 * position, one coroutine cycle at a time. Update starts MoveObject whenever no cycle is running.
 * Each cycle picks a direction at random, travels a random fraction of the remaining distance with
 * eased motion, plays a clip, and pauses. It then clears the handle so that the next cycle can
 * begin.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ObjectMovementController : MonoBehaviour
{
    [Header("Game Object Settings")]
    Vector3 startingTransformPos;
    [SerializeField]
    Transform endingTransform;
    [SerializeField]
    Vector2 movementDuration = Vector2.zero;
    [SerializeField]
    Vector2 pauseDuration = Vector2.zero;
    public bool randomMovmentDuration = false, randomPauseDuration = false;

    AudioSource _audio = null;
    [SerializeField]
    AudioClip audioToStart, audioToEnd, audioJammed;

    [SerializeField]
    float jammedFactor = 0.05f;

    IEnumerator objectMovementIEnu = null;
    
    void Start()
    {
        startingTransformPos = transform.localPosition;

        // Clears any running cycle so that Update starts a fresh one.
        if (objectMovementIEnu != null)
        {
            StopCoroutine(objectMovementIEnu);
            objectMovementIEnu = null;
        }

        _audio = GetComponent<AudioSource>();
        
    }

    void Update()
    {
        if (objectMovementIEnu == null)
        {
            objectMovementIEnu = MoveObject();
            StartCoroutine(objectMovementIEnu);
        }
    }

    IEnumerator MoveObject()
    {
        float duration = 0f;

        duration = movementDuration.x;
        if (randomMovmentDuration)
        {
            duration = Random.Range(movementDuration.x, movementDuration.y);
        }

        var curPos = transform.localPosition;
        bool toEnd = Random.value >= 0.5;
        bool jammed = false;

        var directionVector = (toEnd ? endingTransform.localPosition : startingTransformPos) - curPos;

        float amount = 0;
        
        if (directionVector.magnitude > 0)
        {
            // With a gap of 4 and a roll of 0.6 the object moves 2.4; a roll below jammedFactor,
            // such as 0.03 against the default 0.05, marks it jammed and moves it only 0.12.
            amount = Random.value;
            if (amount < jammedFactor)
            {
                jammed = true;
            }

            amount *= directionVector.magnitude;
            directionVector.Normalize();
        }

        if (jammed)
        {
            PlayAudio(audioJammed);
        } else if (toEnd)
        {
            PlayAudio(audioToEnd);
        } else
        {
            PlayAudio(audioToStart);
        }
            

        float timer = Time.time + duration;
        while (timer >= Time.time)
        {
            // Progress is elapsed time over duration, because timer equals the start time plus
            // duration; a zero duration jumps straight to 1.
            float progress = duration > 0f ? (Time.time + duration - timer) / duration : 1f;
            transform.localPosition = curPos + Mathf.SmoothStep(0, amount, progress) * directionVector;
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact end point, since the last loop frame may stop short of progress 1.
        transform.localPosition = curPos + amount * directionVector;

        duration = pauseDuration.x;
        if (randomPauseDuration)
        {
            duration = Random.Range(pauseDuration.x, pauseDuration.y);
        }
        yield return new WaitForSeconds(duration);

        objectMovementIEnu = null;
    }

    IEnumerator WaitSec(float amt)
    {
        yield return new WaitForSeconds(amt);
        objectMovementIEnu = null;
    }

    void PlayAudio(AudioClip target) {
        if(_audio!= null){
            _audio.clip = target;
            _audio.Play();
        }
    }
}

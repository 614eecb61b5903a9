/*
 * On the first Player-tagged entry into this trigger, moves movingObject to targetTransform with
 * iTween over animationTime seconds and plays the object's child AudioSource for the same time.
 */
using UnityEngine;
using System.Collections;

public class MoveObjectToTargetTransform : MonoBehaviour
{
    [SerializeField]
    private GameObject movingObject;
    [SerializeField]
    private Transform targetTransform;

    private bool doneAnimation = false;
    [SerializeField]
    private float animationTime = 5;
    [SerializeField]
    iTween.EaseType animType = iTween.EaseType.spring;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Player")
        {
            return;
        }

        if(doneAnimation)
        {
            return;
        }

        // Set before the move starts, so later entries are ignored and the move runs only once.
        doneAnimation = true;

        iTween.MoveTo(movingObject, iTween.Hash("time", animationTime, "position", targetTransform, "easetype", animType));
        StartCoroutine(AudioPlayback());
    }

    IEnumerator AudioPlayback()
    {
        AudioSource source = movingObject.GetComponentInChildren<AudioSource>();
        if(source == null)
        {
            // Without an AudioSource the move still runs, just silently.
            yield break;
        }
        source.Play();
        yield return new WaitForSeconds(animationTime);
        source.Stop();
        yield break;
    }

}

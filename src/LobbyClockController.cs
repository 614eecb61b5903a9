/*
 * Drives a wall-clock puzzle. currentTime is a minute count inside a 12-hour cycle (0 to 719) that
 * the two interact callbacks step forward or back by 30, and the clock is solved when it equals
 * targetTime. Each step checks completion, which clears the HUD marker at the clock, then starts a
 * coroutine that eases both hands to their new angles. StartPuzzle and EndPuzzle switch the face
 * and hands between the Default and Interactive layers and set their glow. EndPuzzle and
 * SolvePuzzle both snap the hands to the target, and handMoveIEnu holds the running animation so
 * each method can stop it first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse;

public class LobbyClockController : MonoBehaviour
{
    private DollhouseAPI _api;

    [SerializeField] LobbyClockInteract increaseInteract;
    [SerializeField] LobbyClockInteract decreaseInteract;
    [SerializeField] GameObject clockFace;

    [SerializeField] Transform hourHand;
    [SerializeField] Transform minuteHand;
   
    [SerializeField] AudioSource sound;
    [SerializeField] AudioClip moveHandAudio;

    [Range(0,1)]
    [SerializeField] float minGlowVal;
    [Range(0,1)]
    [SerializeField] float maxGlowVal = 0.25f;
    [SerializeField] float handMoveSpeed = 0.1f;
    [SerializeField] float currentTime;
    [SerializeField] float targetTime;

    IEnumerator handMoveIEnu;

    /// <summary>
    /// This is an exact float comparison, so it holds only if targetTime can be reached from
    /// currentTime in 30-minute steps.
    /// </summary>
    public bool complete { get { return currentTime == targetTime; } }

    private void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        // Registers the two step methods as the callbacks of the two interact objects.
        increaseInteract.SetInteraction(IncreaseTime);
        decreaseInteract.SetInteraction(DecreaseTime);
        clockFace.layer = LayerMask.NameToLayer("Default");
        hourHand.gameObject.layer = LayerMask.NameToLayer("Default");
        minuteHand.gameObject.layer = LayerMask.NameToLayer("Default");
        SetHighlightHands(false);
    }

    public void StartPuzzle()
    {
        if(handMoveIEnu != null)
        {
            StopCoroutine(handMoveIEnu);
            handMoveIEnu = null;
        }
        increaseInteract.StartPuzzle();
        decreaseInteract.StartPuzzle();

        clockFace.layer = LayerMask.NameToLayer("Interactive");
        hourHand.gameObject.layer = LayerMask.NameToLayer("Interactive");
        minuteHand.gameObject.layer = LayerMask.NameToLayer("Interactive");
        SetHighlightHands(true);
    }

    public void EndPuzzle()
    {
        if (handMoveIEnu != null)
        {
            StopCoroutine(handMoveIEnu);
            handMoveIEnu = null;
        }

        increaseInteract.EndPuzzle();
        decreaseInteract.EndPuzzle();

        clockFace.layer = LayerMask.NameToLayer("Default");
        hourHand.gameObject.layer = LayerMask.NameToLayer("Default");
        minuteHand.gameObject.layer = LayerMask.NameToLayer("Default");
        SetHighlightHands(false);

        currentTime = targetTime;

        Vector3 hourPos = hourHand.localEulerAngles;
        Vector3 minPos = minuteHand.localEulerAngles;
        // The hour angle uses whole hours only. For currentTime 390, floor(6.5) = 6 gives 6 / 12 *
        // 360 = 180 degrees, and the minute hand gets 30 / 60 * 360 = 180 degrees.
        float tHa = Mathf.Floor(currentTime / 60) / 12 * 360;
        float tMa = (currentTime % 60) / 60 * 360;
        hourPos.z = tHa;
        minPos.z = tMa;
        hourHand.localEulerAngles = hourPos;
        minuteHand.localEulerAngles = minPos;
    }

    public bool GetComplete()
    {
        return currentTime == targetTime;
    }

    
    public void SolvePuzzle()
    {
        currentTime = targetTime;
        if (handMoveIEnu != null)
        {
            StopCoroutine(handMoveIEnu);
            handMoveIEnu = null;
        }
        Vector3 hourPos = hourHand.localEulerAngles;
        Vector3 minPos = minuteHand.localEulerAngles;
        float tHa = Mathf.Floor(currentTime / 60) / 12 * 360;
        float tMa = (currentTime % 60) / 60 * 360;
        hourPos.z = tHa;
        minPos.z = tMa;
        hourHand.localEulerAngles = hourPos;
        minuteHand.localEulerAngles = minPos;
    }

    public void SetTargetTime(float target)
    {
        targetTime = target;
    }
    public void IncreaseTime()
    {
        currentTime += 30;
        // Wraps the value into 0 to 719: 705 + 30 = 735 becomes 15.
        while(currentTime >= 720)
        {
            currentTime -= 720;
        }
        CheckCompletion();
        AnimateClockHands();
    }
    public void DecreaseTime()
    {
        currentTime -= 30;
        // Stepping down from 0 gives -30, which wraps to 690.
        while (currentTime < 0)
        {
            currentTime += 720;
        }
        CheckCompletion();
        AnimateClockHands();
    }

    void CheckCompletion()
    {
        if(currentTime == targetTime)
        {
            // Removes the objective marker at the clock's position once the time matches.
            _api.UI.hudDisplay.RemoveTargetPuzzleObjective(transform.position);
        }
    }

    #region ClockHand
    void AnimateClockHands()
    {
        // Stopping the previous coroutine first keeps two animations from moving the hands at
        // once; the new one starts from wherever the hands stopped.
        if(handMoveIEnu != null)
        {
            StopCoroutine(handMoveIEnu);
        }
        handMoveIEnu = _AnimateClockHands();
        StartCoroutine(handMoveIEnu);
    }
    IEnumerator _AnimateClockHands()
    {
        PlayClockSound();
        float originalHPos = hourHand.localEulerAngles.z;
        float originalMPos = minuteHand.localEulerAngles.z;
        float targetHPos = Mathf.Floor(currentTime / 60) / 12 * 360;
        float targetMPos = (currentTime % 60) / 60 * 360;

        float timer = Time.time + handMoveSpeed;
        Vector3 tha = hourHand.localEulerAngles;
        Vector3 tma = minuteHand.localEulerAngles;
        while (timer >= Time.time)
        {
            // The fraction is the time elapsed over handMoveSpeed and runs from 0 to 1, and
            // SmoothStep eases each angle between its start and target.
            tha.z = Mathf.SmoothStep(originalHPos, targetHPos, (Time.time + handMoveSpeed - timer) / handMoveSpeed);
            tma.z = Mathf.SmoothStep(originalMPos, targetMPos, (Time.time + handMoveSpeed - timer) / handMoveSpeed);
            hourHand.localEulerAngles = tha;
            minuteHand.localEulerAngles = tma;
            yield return new WaitForEndOfFrame();
        }
        // The exact target is set afterwards because the last frame in the loop may stop short of
        // it.
        tha.z = targetHPos;
        tma.z = targetMPos;
        hourHand.localEulerAngles = tha;
        minuteHand.localEulerAngles = tma;

        // Clearing the handle tells the other methods that no animation is running.
        handMoveIEnu = null;
    }
    #endregion

    void PlayClockSound()
    {
        if (sound != null)
        {
            sound.PlayOneShot(moveHandAudio);
        }
    }

    void SetHighlightHands(bool highlight)
    {
        float var = 0;
        if (highlight)
        {
            var = maxGlowVal;
        }
        else
        {
            var = minGlowVal;
        }
        // The glow is applied as white emission scaled by the gamma-space value of maxGlowVal or
        // minGlowVal.
        Color col = Color.white * Mathf.LinearToGammaSpace(var);
        if (hourHand != null)
        {
            hourHand.GetComponent<Renderer>().material.SetColor("_EmissionColor", col);
        }
        if (minuteHand != null)
        {
            minuteHand.GetComponent<Renderer>().material.SetColor("_EmissionColor", col);
        }
    }
}

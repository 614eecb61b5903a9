/*
 * Runs one pin of a lockpicking minigame, coordinated by a PicklockController that plays sounds
 * and counts successes and errors. Initialize places the pin and draws a random target in 0..1.
 * SliderUpdate stores the slider value and fades the button image as it nears the target.
 * OnPinClick tests that stored value against the target: a hit unlocks the pin, a miss reports an
 * error.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PinController : MonoBehaviour {
    public float pinSpacing = 20;
    public Button button;
    public Image buttonImage;
    
    public Image screwTop;
    public float targetPos = 48;
    public float unlockSpeed = 1;

    public AudioClip successClip;
    public AudioClip failClip;

    public PicklockController master;

    public float maxAlpha = 0.5f;

    public float target;
    public float currentValue;
    public float marginOfError;
    public bool unlocked;
    
    public void Initialize(PicklockController masterController, int pinNumber, int pinCount, float margin)
    {
        this.master = masterController;
        this.target = Random.value;
        // Centres the row of pins on x = 0; with pinCount 3 and spacing 20, pins 0, 1 and 2 sit at
        // -20, 0 and 20.
        this.transform.localPosition =new Vector3(pinSpacing * (pinNumber - ((float)(pinCount-1)/2)), 0, 0);
        this.transform.localScale = Vector3.one;
        this.transform.localRotation = Quaternion.identity;
        this.marginOfError = margin;
        SliderUpdate(0.5f);
    }


    IEnumerator aniIEnu;

    public void UnlockPin()
    {
        if(this.button != null)
        {
            button.interactable = false;
        }
        if(screwTop)
        {
            // Stops any running animation first, so two coroutines never write screwTop's position
            // at once.
            if (aniIEnu != null)
                StopCoroutine(aniIEnu);
            aniIEnu = _UnlockPin();
            StartCoroutine(aniIEnu);
        }
        else
        {
            master.AddSuccess();
        }
        unlocked = true;
    }

    public IEnumerator _UnlockPin()
    {
        float originalPos = screwTop.transform.localPosition.y;
        Vector3 tempV3 = screwTop.transform.localPosition;

        float unlockTime = 0;

        // Lerp clamps t at 1, so after unlockSpeed seconds the y equals targetPos exactly and the
        // loop ends.
        while(screwTop.transform.localPosition.y != targetPos)
        {
            unlockTime += Time.deltaTime;
            tempV3.y = Mathf.Lerp(originalPos, targetPos, unlockTime / unlockSpeed);
            screwTop.transform.localPosition = tempV3;
            yield return null;
        }
        master.AddSuccess();
    }

    /// <summary>
    /// Returns true if this pin was the one that matches the slider
    /// </summary>
    public bool SliderUpdate(float sliderValue)
    {
        bool aboveTarget =false;
        currentValue = sliderValue;
        if (buttonImage != null)
        {
            if(!unlocked && !unlocked)
            {
                Color tempcolor = buttonImage.color;

                if(target <= currentValue + marginOfError && target >= currentValue - marginOfError)
                {
                    tempcolor.a = 0;
                    aboveTarget = true;
                }
                else
                {
                    // Alpha rises with distance beyond the margin; with maxAlpha 0.5, margin 0.05
                    // and distance 0.25, alpha is 1 - 0.3 = 0.7, reaching 1 at distance 0.55.
                    tempcolor.a = 1 - Mathf.Max(maxAlpha - (Mathf.Abs(target - currentValue) - marginOfError), 0);
                }
                buttonImage.color = tempcolor;
            }
        }
        return aboveTarget;
    }

    public void OnPinClick()
    {

        // Uses the same inclusive window as SliderUpdate, so a faded-out button always counts as a
        // hit.
        if(currentValue + marginOfError >= target && currentValue - marginOfError <= target)
        {
            UnlockPin();
            if(successClip != null)
                master.PlaySound(successClip);
        }
        else
        {
            master.AddError();
            if(failClip != null)
                master.PlaySound(failClip);
        }
    }

    public void CleanUp()
    {
        Destroy(transform.gameObject);
    }

}

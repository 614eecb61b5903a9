/*
 * Drives a tutorial checklist whose objectives each have a strike-out image that starts
 * transparent and fades in once when ShowStrikeOut marks it. The strikes array records which
 * objectives are struck, and IsStruck reports it. The strikeoutFadeIEnu array holds each running
 * fade so that a later call can stop it. Reset sizes both arrays from strikeOutImages, so it must
 * run before ShowStrikeOut.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialUIController : MonoBehaviour
{
    public Text titleText;
    public Text[] objectiveTexts;
    public Image[] strikeOutImages;

    public bool[] strikes;
    
    /// <summary>
    /// One slot per strike-out image, null until a fade is started for that index.
    /// </summary>
    IEnumerator[] strikeoutFadeIEnu;

    /// <summary>
    /// Fade duration in seconds: alpha reaches 1 once the timer reaches this value.
    /// </summary>
    public float fadeInSpeed = 0.5f;

    void Start ()
    {
        Reset();
        HideAllStrikeOuts();
	}

    public void Reset()
    {
        strikeoutFadeIEnu = new IEnumerator[strikeOutImages.Length];

        strikes = new bool[strikeOutImages.Length];
        for (int i = 0; i < strikes.Length; ++i)
        {
            strikes[i] = false;
        }

        HideAllStrikeOuts();
    }

    void HideAllStrikeOuts()
    {
        for (int i = 0; i < strikeOutImages.Length; ++i)
        {
            HideStrikeOut(i);
        }
    }

    void HideStrikeOut(int target)
    {
        if (target >= 0 && target < strikeOutImages.Length)
        {
            strikeOutImages[target].color = new Color(1f, 1f, 1f, 0f);
        }
    }

    public void ShowStrikeOut(int target)
    {
        if (target >= 0 && target < strikeOutImages.Length)
        {
            Debug.Log(target);
            // Striking an index that is already struck does nothing, so each fade runs at most
            // once per Reset.
            if (!strikes[target])
            {
                strikes[target] = true;

                if (strikeoutFadeIEnu[target] != null)
                {
                    StopCoroutine(strikeoutFadeIEnu[target]);
                }
                strikeoutFadeIEnu[target] = _FadeInStrikeOut(target);
                StartCoroutine(strikeoutFadeIEnu[target]);
            }
        }
    }

    public bool IsStruck(int target)
    {
        if(target >= 0 && target < strikeOutImages.Length)
        {
            return strikes[target];
        }
        return false;
    }

    IEnumerator _FadeInStrikeOut(int target)
    {
        Color tempColor = strikeOutImages[target].color;
        float timer = 0.0f;

        // The loop exits once alpha is within 0.01 of 1. For example, with fadeInSpeed 0.5,
        // SmoothStep clamps to 1 at a timer of 0.5 or later, so the fade takes about half a
        // second.
        while (Mathf.Abs(1 - tempColor.a) > 0.01f)
        {
            tempColor.a = Mathf.SmoothStep(0f, 1f, timer / fadeInSpeed);
            strikeOutImages[target].color = tempColor;
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
        }
        // Snaps to full opacity, since the loop can stop just short of 1.
        tempColor.a = 1f;
        strikeOutImages[target].color = tempColor;
    }

    /// <summary>
    /// Stops every tracked fade and clears its slot.
    /// </summary>
    void StrikeIEnuCleanUp()
    {
        for (int i = 0; i < strikeoutFadeIEnu.Length; ++i)
        {
            if (strikeoutFadeIEnu[i] != null)
            {
                StopCoroutine(strikeoutFadeIEnu[i]);
                strikeoutFadeIEnu[i] = null;
            }
        }
    }

}

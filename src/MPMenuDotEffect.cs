/*
 * Makes an Image flicker at random. Whenever no coroutine is pending, Update rolls once: about one
 * roll in ten dims the alpha to 0.1 for 0.1 to 1 second, and the rest wait one second. The ienum
 * field acts as a busy flag, and each coroutine clears it when it finishes. Disabling the object
 * clears the flag and restores full alpha.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MPMenuDotEffect : MonoBehaviour
{
    private Image targetImage;
    private IEnumerator ienum;

    /// <summary>
    /// A roll flickers only when Random.value exceeds this, so about 10% of rolls flicker.
    /// </summary>
    private float threshold = 0.9f;
    private float flickerHoldDurationMin = 0.1f;
    private float flickerHoldDurationMax = 1f;

    void Start()
    {
        targetImage = GetComponent<Image>();
        ienum = null;
    }

    void OnDisable()
    {
        // Deactivation stops running coroutines, so let Update roll again on re-enable.
        ienum = null;
        if(targetImage != null)
        {
            Color tc = targetImage.color;
            tc.a = 1f;
            targetImage.color = tc;
        }
    }

    void Update() // no delta time :O
    {
        // The null check allows one coroutine at a time, so a roll happens about once per second,
        // not every frame.
        if(targetImage != null && ienum == null)
        {
            if(Random.value > threshold)
            {
                ienum = Flicker();
            }
            else
            {
                ienum = WaitDelay(1f);
            }
            StartCoroutine(ienum);
        }
    }

    IEnumerator Flicker()
    {
        Color tc = targetImage.color;
        tc.a = 0.1f;
        targetImage.color = tc;

        yield return new WaitForSeconds(Random.Range(flickerHoldDurationMin, flickerHoldDurationMax));
        
        tc.a = 1f;
        targetImage.color = tc;

        ienum = null;
    }

    IEnumerator WaitDelay(float timer)
    {
        yield return new WaitForSeconds(timer);
        ienum = null;
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FirstTimeBrightnessController : MonoBehaviour
{
    DollhouseAPI _api;
    private float fadeSpeed = 0.1f;
    private CanvasGroup mainCanvas;

    [SerializeField] private CanvasGroup mainSection;
    [SerializeField] private Text versionNumber;
    [SerializeField] private RawImage effectImage;
    [SerializeField] private Slider brightnessSlider;
    [SerializeField] private Selectable backButton;
    [SerializeField] private Selectable continueButton;
    [SerializeField] private string brightnessSSID;
    [SerializeField] private Selectable defaultContinue;
    [SerializeField] private CanvasGroup continueCanvas;
    private IEnumerator continueFadeIEnu;

    [Header("Audio Variables")]
    [SerializeField] private AudioClip sliderUpdateClip;
    [SerializeField] private AudioClip proceedClip;
    [SerializeField] private AudioClip cancelClip;
    private AudioSource _audio;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Get api
        _api = Singleton<DollhouseAPI>.Instance;
        mainCanvas = GetComponent<CanvasGroup>();
        if(versionNumber != null)
        {
            versionNumber.text = "v." + _api.version;
        }

        // Reset continue text active
        if (continueFadeIEnu != null)
        {
            StopCoroutine(continueFadeIEnu);
            continueFadeIEnu = null;
        }
        if (continueCanvas != null)
        {
            continueCanvas.alpha = 0f;
            continueCanvas.interactable = false;
            continueCanvas.blocksRaycasts = false;
        }

        // Turn brightness camera on
        _api.UI.options.TurnBrightnessCamera(true);

        // Set components
        if (mainCanvas != null)
        {
            // Alpha stays just below 1 until the pause ends, so Update ignores input, which only
            // runs when the alpha is exactly 1.
            mainCanvas.alpha = 0.999f;
            mainCanvas.interactable = true;
            mainCanvas.blocksRaycasts = true;
        }
        if (mainSection != null)
        {
            mainSection.alpha = 0f;
            mainSection.interactable = false;
            mainSection.blocksRaycasts = false;
        }

        SetupAudio();

        // Quick pause
        yield return new WaitForSeconds(1f);

        // Reveal components
        if (brightnessSlider != null)
        {
            _api.UI.options.SetupFirstTimeBrightnessSliderValue(brightnessSlider);
            brightnessSlider.Select();
        }
        if (mainCanvas != null)
        {
            // Reaching exactly 1 here turns on Update's input and selection checks.
            mainCanvas.alpha = 1f;
        }
        if (mainSection != null)
        {
            mainSection.alpha = 1f;
            mainSection.interactable = true;
            mainSection.blocksRaycasts = true;
        }
    }

    /// <summary>
    /// Called from the brightness canvas to close this canvas
    /// </summary>
    public void CloseFirstBrightnessController()
    {
        // Play audio
        PlayAudio(proceedClip);

        // Check main canvas, change alpha slightly
        if(mainCanvas != null)
        {
            // Dropping the alpha below 1 stops Update from calling this method again while the
            // fade-out runs.
            mainCanvas.alpha = 0.99f;
        }

        // Fade screen
        _api.UI.mainMenu.ClosingFirstTimeBrightness();

        // Turn brightness camera off
        _api.UI.options.TurnBrightnessCamera(false);

        // Fade out and destroy this canvas
        StartCoroutine(_CloseFirstBrightness());
    }

    /// <summary>
    /// Fades this canvas out, saves the prefs and destroys it
    /// </summary>
    private IEnumerator _CloseFirstBrightness()
    {
        // Set duration to 1s
        float duration = 1f;

        // Fade the canvas out
        float timer = Time.time + duration;
        while (timer >= Time.time)
        {
            // The fraction climbs from 0 to about 1 across the second, e.g. halfway through it is
            // 0.5 and the alpha is near 0.5; it starts at 0.99 so the alpha never returns to
            // exactly 1.
            mainCanvas.alpha = Mathf.SmoothStep(0.99f, 0, ((Time.time + duration) - timer) / duration);
            yield return new WaitForEndOfFrame();
        }

        // Save prefs
        PlayerPrefs.Save();

        // Destroy
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Reads mainCanvas, defaultContinue, brightnessSlider, continueButton and continueCanvas
    /// without null checks, so all of them must be assigned.
    /// </summary>
    private void Update()
    {
        // Check input
        if(mainCanvas.alpha == 1f)
        {
            if (_api.playerActions.DoAction.WasReleased || _api.playerActions.Submit.WasReleased)
                CloseFirstBrightnessController();

            // Check if nothing is selected
            GameObject curSelected = EventSystem.current.currentSelectedGameObject;
            // Selection is kept on the slider or a continue control so gamepad and keyboard focus
            // is never lost.
            if(curSelected == null || curSelected != defaultContinue.gameObject && curSelected != brightnessSlider.gameObject && curSelected != continueButton.gameObject)
            {
                // Any alpha above zero, even partway through a fade, counts as the prompt being
                // shown.
                if(continueCanvas.alpha > 0f)
                {
                    defaultContinue.Select();
                }
                else
                {
                    brightnessSlider.Select();
                }
            }
        }
    }

    /// <summary>
    /// Called from the value updates of the brightness slider
    /// </summary>
    public void BrightnessSliderUpdate()
    {
        // Check brightness slider
        if (brightnessSlider != null)
        {
            // Save to player prefs
            PlayerPrefs.SetFloat(brightnessSSID, brightnessSlider.value);

            // Update brightness
            UpdateBrightness();

            // Play clip
            PlayAudio(sliderUpdateClip);
        }
    }

    /// <summary>
    /// Update brightness of the game
    /// </summary>
    private void UpdateBrightness()
    {
        _api.scaresManager.SetBrightness();
    }

    /// <summary>
    /// Called from various components to activate the continue canvas
    /// </summary>
    public void ShowContinueCanvas()
    {
        PlayAudio(proceedClip);
        // Stops a fade still running so two fades never fight over the alpha.
        if(continueFadeIEnu != null)
        {
            StopCoroutine(continueFadeIEnu);
        }
        // The handle is kept so a later show or hide can stop this fade.
        continueFadeIEnu = _ContinueFadeEffect(1f);
        StartCoroutine(continueFadeIEnu);
    }

    /// <summary>
    /// Called from various functions to turn off the continue canvas
    /// </summary>
    public void HideContinueCanvas()
    {
        PlayAudio(cancelClip);
        if(continueFadeIEnu != null)
        {
            StopCoroutine(continueFadeIEnu);
        }
        continueFadeIEnu = _ContinueFadeEffect(0f);
        StartCoroutine(continueFadeIEnu);
    }

    private IEnumerator _ContinueFadeEffect(float targetA)
    {
        float timer = Time.time + fadeSpeed;
        while(timer >= Time.time)
        {
            // Goes from 1 - targetA to targetA, so the fade always starts at the far end even when
            // cut off partway through.
            continueCanvas.alpha = Mathf.SmoothStep(1f - targetA, targetA, ((Time.time + fadeSpeed) - timer) / fadeSpeed);
            yield return new WaitForEndOfFrame();
        }

        // The loop can stop just short of the target, so the exact value is set here.
        continueCanvas.alpha = targetA;
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (go != null)
        {
            Selectable goS = go.GetComponent<Selectable>();
            if (goS != null)
            {
                // Clears any hover highlight left on the control that was selected before the
                // switch.
                goS.OnPointerExit(null);
            }
        }
        // Only full transparency hides the prompt and sends focus back to the slider; any other
        // target shows it.
        if (targetA == 0f)
        {
            continueCanvas.interactable = false;
            continueCanvas.blocksRaycasts = false;
            if (brightnessSlider != null)
            {
                brightnessSlider.Select();
            }
        }
        else
        {
            continueCanvas.interactable = true;
            continueCanvas.blocksRaycasts = true;
            if (defaultContinue != null)
            {
                defaultContinue.Select();
            }
        }

        // A null handle means no fade is running.
        continueFadeIEnu = null;
    }

    /// <summary>
    /// Setup audio
    /// </summary>
    private void SetupAudio()
    {
        _audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Play the target audio clip
    /// </summary>
    /// <param name="target"> The audio clip to play </param>
    private void PlayAudio(AudioClip target)
    {
        if(_audio != null && target != null)
        {
            _audio.clip = target;
            _audio.Play();
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class PicklockController : MonoBehaviour
{
    [Range(0, 1)]
    public float overallOpacity = 0.8f;                                           //Controls the transparency of the UI
    public int pinCount = 1;                                                        //How many pins are in the lock
    public int errorLimit = 1;                                                      //How many errors are given before the Pick Fails
    public float pinSpacing = 20f;                                                  //For aestethic purposes, defines the space between pins
    public float marginOfError;                                                     //0(exact) --> 1(off by a lot)

    [Space(20), Header("Components:")]
    public CanvasGroup UICanvas;                                                    //Game object that holds all the pick graphics
    public GameObject pinObject;                                                    //Prefab
    public Transform pinSection;                                                    //Transform in the canvas where the pins live
    public Slider picklockSlider;                                                   //Draggable control
    public Image sliderIndicator;                                                   //Used to indicate that the pin is connecting

    [Space(20), Header("Sounds:")]
    public AudioClip successClip;
    public AudioClip failClip;
    public AudioClip startPickSound;
    public AudioClip onPinConnectSound;

    //Private
    int errorCount;
    int successCount;
    PinController[] pinButtonList;                                                  //Used as a manager
    AudioSource soundPlayer;
    bool locked = true;                                                         //This is true when the pick is operating

    //Debugging
    [Space(20)]
    public bool debugFlag = false;
    bool debugToggle = true;

    /// <summary>
    /// Initialization
    /// </summary>
    void Start()
    {
        // RequireComponent ensures the AudioSource exists; PlaySound relies on it being fetched
        // here.
        soundPlayer = GetComponent<AudioSource>();
    }

    /// <summary>
    /// *Debugging
    /// </summary>
    public void Update()
    {
        if (debugFlag)
        {
            // Cleared at once so each tick of the flag runs a single start or end, alternating
            // between the two.
            debugFlag = false;
            if (debugToggle)
            {
                StartPicklock();
            }
            else
            {
                EndPicklock();
            }
            debugToggle = !debugToggle;
        }
    }

    /// <summary>
    /// Start The Pick
    /// Make the canvas UI appear, create the pins, play the statup sound
    /// </summary>
    public void StartPicklock()
    {
        // Only runs while locked; after a success it does nothing until Relock is called. A
        // failure leaves locked true, so the pick can be started again.
        if (locked)
        {
            errorCount = 0;
            successCount = 0;
            if (UICanvas)
            {
                UICanvas.alpha = overallOpacity;
                UICanvas.interactable = true;
                UICanvas.blocksRaycasts = true;
            }
            if (picklockSlider)
            {
                // Starts the slider at the middle of the default 0 to 1 range.
                picklockSlider.value = 0.5f;
            }
            if (pinCount > 0)
            {
                // Each start builds a fresh list sized to pinCount; entries stay null when
                // pinObject or pinSection is missing.
                pinButtonList = new PinController[pinCount];
                for (int i = 0; i < pinCount; i++)
                {
                    if (pinObject && pinSection)
                    {
                        GameObject go = Instantiate(pinObject) as GameObject;
                        go.transform.parent = pinSection;
                        pinButtonList[i] = go.GetComponent<PinController>();
                        pinButtonList[i].Initialize(this, i, pinCount, marginOfError);
                    }
                }
            }
            if (startPickSound != null)
            {
                PlaySound(startPickSound);
            }
        }
    }

    /// <summary>
    /// End Pick
    /// Make the UI disappear, play sound
    /// </summary>
    public void EndPicklock()
    {
        if (UICanvas)
        {
            UICanvas.alpha = 0;
            UICanvas.interactable = false;
            UICanvas.blocksRaycasts = false;
        }
        // The list cleaned up here is the one built by the last StartPicklock call.
        if (pinSection)
        {
            //Resets the pins
            for (int i = 0; i < pinButtonList.Length; i++)
            {
                pinButtonList[i].CleanUp();
            }
        }
    }

    //--------------------------------------------------------------------------

    /// <summary>
    /// Use input from the player to determine whether they are connecting to a pin
    /// </summary>
    public void OnPickSliderChange()
    {
        float sliderVal = picklockSlider.value;
        bool indicatorVal = false;
        for (int i = 0; i < pinButtonList.Length; i++)
        {
            // SliderUpdate is called before the ||, so every pin gets the new value even after an
            // earlier pin has already reported contact.
            indicatorVal = pinButtonList[i].SliderUpdate(sliderVal) || indicatorVal;
        }
        //Sets the indicator's value based on the result from the pins
        if (sliderIndicator != null)
        {
            if (indicatorVal == true)
            {
                sliderIndicator.enabled = true;
            }
            else
            {
                sliderIndicator.enabled = false;
            }
        }
        // The connect sound restarts on every slider change while any pin reports contact.
        if(onPinConnectSound != null && indicatorVal)
        {
            PlaySound(onPinConnectSound);
        }
    }

    /// <summary>
    /// DEBUG - The "use-key" button immediately adds success
    /// </summary>
    public void UseKeyButtonClick()
    {
        // One below pinCount, so the single increment in AddSuccess reaches it; with 4 pins this
        // sets 3 and the lock opens at 4.
        successCount = pinCount - 1;
        AddSuccess();
    }

    //--------------------------------------------------------------------------

    /// <summary>
    /// If the player successfully connects a pin, check for victory, play sound
    /// </summary>
    public void AddSuccess()
    {
        successCount++;
        if (successCount >= pinCount)
        {
            EndPicklock();
            locked = false; //Stops the pick from being used again until Relock is called
            Debug.Log("SUCCESS!");
            if(successClip != null)
            {
                PlaySound(successClip);
            }
        }
    }

    /// <summary>
    /// Ends pick if the error count exceeds the limit set by the player, plays sound
    /// </summary>
    public void AddError()
    {
        errorCount++;
        // Equality means the fail branch runs only on the error that reaches errorLimit; with a
        // limit of 3 the third error ends the pick and later errors do nothing more.
        if (errorCount == errorLimit)
        {
            EndPicklock();
            Debug.Log("FAIL!");
            if (failClip != null)
            {
                PlaySound(failClip);
            }
        }
    }

    //--------------------------------------------------------------------------

    /// <summary>
    /// Sets the clip and plays it
    /// </summary>
    /// <param name="newClip"></param>
    public void PlaySound(AudioClip newClip)
    {
        // Replacing the clip stops whatever was playing, so only one sound is heard at a time.
        soundPlayer.clip = newClip;
        soundPlayer.Play();
    }

    //--------------------------------------------------------------------------

    /// <summary>
    /// *Debugging
    /// If you want to relock the pick, without reloading the scene
    /// </summary>
    public void Relock()
    {
        locked = true;
    }
}

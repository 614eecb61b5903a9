/*
 * Runs one carousel puzzle piece: Setup gives it a random start angle and a steady spin, and each
 * interaction toggles between a slowdown coroutine and a speedup coroutine. When a slowdown ends
 * with the carousel's local yaw within 40 degrees of zero, the piece completes and turns off its
 * light, triggers and interactive layer. A jammed piece refuses the first attempt to stop it with
 * a fail sound. One AudioSource plays every clip, and Update halts the spin and mutes the sound
 * while the local player is paused.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityStandardAssets.Utility;

public class MerryGoRoundController : MonoBehaviour
{
    DollhouseAPI _api;

    public bool complete;
    public bool jammed;
    /// <summary>
    /// Interact increments it, a jammed piece blocks while it is below 2, slowdown sets it to 1 and
    /// speedup to 0. Traced from a spin: first press gives 1 and is blocked, the second gives 2 and
    /// stops, the next gives 2 and restarts, then the cycle repeats.
    /// </summary>
    private int jamCounter;
    /// <summary>
    /// Set on each accepted toggle and cleared at the end of the frame by _DelayLockLogic, so at
    /// most one toggle goes through per frame.
    /// </summary>
    bool delayLocked;
    public GameObject carousel;

    [SerializeField]
    private GameObject interactTriggers;

    [SerializeField]
    [FormerlySerializedAs("renderer")]
    private Renderer carouselRenderer;

    [SerializeField]
    private GameObject lightSource;

    [SerializeField]
    private Renderer lightbulbRenderer;
    
    [HeaderAttribute("Audio")]
    [SerializeField]
    private AudioSource preventChangeSound;

    [SerializeField]
    private AudioSource sound;

    [SerializeField]
    private AudioClip startSpinAudio;

    [SerializeField]
    private AudioClip failStartAudio;
    
    [SerializeField]
    private AudioClip spinningAudio;
    
    [SerializeField]
    private AudioClip completeAudio;

    AutoMoveAndRotate spinScript;
    /// <summary>
    /// Degrees per second about y for the spin script; SetSpinSpeed replaces it, and Setup,
    /// _SlowdownSpin and _SpeedupSpin all start from it.
    /// </summary>
    float originalSpinSpeed = 60.0f;
    /// <summary>
    /// Used as the length of the slowdown in seconds.
    /// </summary>
    public float decelerationRate = 3.0f;
    /// <summary>
    /// Seconds _SpeedupSpin waits before handing over to the looping spin sound.
    /// </summary>
    public float accelerationRage = 0.5f;
    /// <summary>
    /// Holds the state the carousel is heading to; Interact flips it when a coroutine starts,
    /// before the motion finishes.
    /// </summary>
    bool spinning;
    IEnumerator spinIEnu;
    IEnumerator soundIEnu;

    [SerializeField]
    [Range(0, 1)]
    private float minGlowVal;

    [HeaderAttribute("Interaction")]
    [SerializeField]
    [Range(0, 1)]
    private float maxGlowVal = 0.5f;
    private float curEmission;
    private IEnumerator _lerpIenu;

    void Start()
    {
        if (_api == null)
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }
        if(sound != null)
        {
            sound.GetComponent<OccludedEffect>().isIgnoredByOptimizer = true;
        }
        // Starts switched off; Setup must be called to make it spin and accept interaction.
        // TurnOffPiece also caches the spin script.
        TurnOffPiece();
    }

    void Update()
    {
        // The script is re-enabled whenever the game is not paused, so stopping or turning off the
        // carousel depends on its zero speed, not on the disabled flag.
        if(spinScript != null) {
            if(_api.localPlayer.paused) {
                if(spinScript.enabled) {
                    spinScript.enabled = false;
                    if(sound != null) { sound.volume = 0; }
                }
            }
            else {
                if(!spinScript.enabled) {
                    spinScript.enabled = true;
                    if(sound != null) { sound.volume = 1; }
                }
            }
        }
    }

    public void Setup()
    {
        if(carousel != null)
        {
            Vector3 tv3 = Vector3.zero;
            // Any start yaw from 0 to 360, so the piece may begin inside the 40-degree window; it
            // still completes only through a slowdown.
            tv3.y = Random.Range(0f, 360f);
            carousel.transform.localEulerAngles = tv3;
        }

        if(spinScript != null)
        {
            spinScript.enabled = true;
            spinScript.rotateDegreesPerSecond.value.y = originalSpinSpeed;
        }
        CarouselSpinSound();
        complete = false;
        spinning = true;
        jamCounter = 0;
        gameObject.layer = LayerMask.NameToLayer("Interactive");
        carouselRenderer.gameObject.layer = LayerMask.NameToLayer("Interactive");
        interactTriggers.SetActive(true);
        lightSource.SetActive(true);
        lightbulbRenderer.material.EnableKeyword("_EMISSION");
        // Drops a leftover slowdown or speedup so it cannot change speed or complete the piece
        // after this reset.
        if(spinIEnu != null)
        {
            StopCoroutine(spinIEnu);
            spinIEnu = null;
        }
    }

    public void CompletePiece()
    {
        complete = true;
        // Zeroing the speed is what stops it, since Update keeps the script enabled.
        spinScript.rotateDegreesPerSecond.value = new Vector3(0, 0, 0);
        StopSound();
        gameObject.layer = LayerMask.NameToLayer("Default");
        carouselRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        interactTriggers.SetActive(false);
        lightSource.SetActive(false);
        lightbulbRenderer.material.DisableKeyword("_EMISSION");
   }

    public void TurnOffPiece()
    {
        if (carousel != null)
        {
            spinScript = carousel.GetComponent<AutoMoveAndRotate>();
            spinScript.enabled = false;
            spinScript.rotateDegreesPerSecond.value.y = 0;
        }
        gameObject.layer = LayerMask.NameToLayer("Default");
        carouselRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        interactTriggers.SetActive(false);
        lightSource.SetActive(false);
        lightbulbRenderer.material.DisableKeyword("_EMISSION");
    }

    public void Interact()
    {
        bool allowedToSpin = true;
        jamCounter++;
        // While jamCounter is below 2 a jammed piece plays the fail sound and ignores the press.
        if(jammed && jamCounter < 2)
        {
            allowedToSpin = false;
            PuzzleFailStartSound();
        }

        if (allowedToSpin && spinScript != null && !delayLocked)
        {
            // Stopping the running coroutine lets a press reverse a slowdown or speedup partway.
            if(spinIEnu != null)
            {
                StopCoroutine(spinIEnu);
                spinIEnu = null;
            }

            if(spinning)
            {
                spinIEnu = _SlowdownSpin();
            }
            else
            {
                spinIEnu = _SpeedupSpin();
            }

            if(spinIEnu != null)
            {
                // spinning flips now, so Focus shows the hint for the new state at once.
                spinning = !spinning;
                StartCoroutine(spinIEnu);
                delayLocked = true;
                StartCoroutine(_DelayLockLogic());
            }
        }
    }

    IEnumerator _SlowdownSpin()
    {
        //display help message and make puzzle hard enough that it'll always turn off the message eventually
        _api.UI.hudDisplay.ShowMessageHint("carousel");
        // Setting 1 means the next press reaches 2 and is accepted even when jammed, so restarting
        // is never blocked.
        jamCounter = 1;
    
        float timer = 0;
        Vector3 tv3 = spinScript.rotateDegreesPerSecond.value;
        // Speed eases from originalSpinSpeed to 0 with SmoothStep over decelerationRate seconds,
        // and pitch falls by the same fraction; the timer stops while paused. At 1.5 of 3 seconds
        // with speed 60, speed is 30 and pitch 0.5.
        while(timer <= decelerationRate)
        {
            if (!_api.localPlayer.paused)
            {
                timer += Time.deltaTime;
            }
            tv3.y = Mathf.SmoothStep(originalSpinSpeed, 0, timer / decelerationRate);
            spinScript.rotateDegreesPerSecond.value = tv3;
			if (sound != null)
			{
				sound.pitch = (decelerationRate - timer) / decelerationRate;
			}
            yield return new WaitForEndOfFrame();

        }
        tv3.y = 0;
        spinScript.rotateDegreesPerSecond.value = tv3;
        StopSound();
        // localEulerAngles.y lies in 0 to 360, so at most one subtraction maps it to -180 to 180:
        // 350 becomes -10 and passes, 200 becomes -160 and fails.
        float curY = carousel.transform.localEulerAngles.y;
        while(curY > 180)
        {
            curY -= 360;
        }
        // A failed stop leaves the carousel still with spinning false, so the next press speeds it
        // up again.
        if(curY <= 40 && curY >= -40)
        {
            _api.UI.hudDisplay.HideMessageHintLine();
            _api.tutorialManager.PlayTutorialSequence("puzzleFirst");
            CompletePiece();
            PuzzleCompleteSound();
            _api.UI.hudDisplay.RemoveTargetPuzzleObjective(transform.position);
        }
        spinIEnu = null;
    }

    IEnumerator _SpeedupSpin()
    {
        _api.UI.hudDisplay.ShowMessageHint("carousel2");       
        jamCounter = 0;
        PuzzleStartSound();
        Vector3 tv3 = spinScript.rotateDegreesPerSecond.value;
        // Full speed is set at once; there is no ramp up.
        tv3.y = originalSpinSpeed;
        spinScript.rotateDegreesPerSecond.value = tv3;
        yield return new WaitForSeconds(accelerationRage);
        // The spin loop then still waits for the start clip to end, in _WaitForSpinSound.
        CarouselSpinSound();
        spinIEnu = null;
    }

    IEnumerator _DelayLockLogic()
    {
        // Keeps delayLocked set until the end of the current frame.
        yield return new WaitForEndOfFrame();
        delayLocked = false;
    }

    public void SetSpinSpeed(float newTarget)
    {
        // Caches the spin script if not yet found; the new speed takes effect at the next Setup,
        // speedup or slowdown, not on the current spin.
        if(spinScript == null && carousel != null)
        {
            spinScript = carousel.GetComponent<AutoMoveAndRotate>();
        }
        originalSpinSpeed = newTarget;
    }

    private void PuzzleStartSound()
    {
        // Stopping the pending spin-loop wait keeps it from replacing this clip once the clip
        // ends; the other sound helpers do the same.
        if(soundIEnu != null)
        {
            StopCoroutine(soundIEnu);
            soundIEnu = null;
        }
		if (sound != null)
		{
			sound.clip = startSpinAudio;
			sound.loop = false;
			sound.pitch = 1;
			sound.Play();
		}
    }

    private void PuzzleFailStartSound()
    {
        if(soundIEnu != null)
        {
            StopCoroutine(soundIEnu);
            soundIEnu = null;
        }
		if (sound != null)
		{
			sound.clip = failStartAudio;
			sound.loop = false;
			sound.pitch = 1;
			sound.Play();
		}
    }

    private void PuzzleCompleteSound()
    {
        if(soundIEnu != null)
        {
            StopCoroutine(soundIEnu);
            soundIEnu = null;
        }
		if (sound != null)
		{
		    sound.clip = completeAudio;
		    sound.loop = false;
		    sound.pitch = 1;
		    sound.Play();
		}
    }

    private void CarouselSpinSound()
    {
        if(soundIEnu != null)
        {
            StopCoroutine(soundIEnu);
        }

        // Coroutines cannot start on an inactive GameObject, so an inactive piece starts the spin
        // loop directly.
        if(gameObject.activeInHierarchy)
        {
            soundIEnu = _WaitForSpinSound();
            StartCoroutine(soundIEnu);
        }
        else
        {
            sound.clip = spinningAudio;
            sound.loop = true;
            sound.pitch = 1;
            sound.Play();
        }
    }

    IEnumerator _WaitForSpinSound()
    {
        if(sound != null)
        {
            // Waits for any one-shot clip, such as the start sound, to end before looping the spin
            // clip.
            while(sound.isPlaying)
            {
                yield return new WaitForEndOfFrame();
            }
            sound.clip = spinningAudio;
            sound.loop = true;
            sound.pitch = 1;
            sound.Play();
        }
        soundIEnu = null;
    }

    private void StopSound()
    {
        if(soundIEnu != null)
        {
            StopCoroutine(soundIEnu);
            soundIEnu = null;
        }
        // sound may be unassigned, as in the other sound helpers.
        if(sound != null)
        {
            sound.Stop();
            sound.loop = false;
            sound.pitch = 1;
        }
    }

    public void Focus() {
        if(spinning) {
            _api.UI.hudDisplay.ShowMessageHint("carousel2");
        }
        else {
            _api.UI.hudDisplay.ShowMessageHint("carousel");
        }

		// The new fade starts from the current curEmission, so a quick refocus continues smoothly.
		if(_lerpIenu != null) {	StopCoroutine(_lerpIenu); }
		_lerpIenu = LerpMeshEmission(maxGlowVal);
		StartCoroutine(_lerpIenu);
	}

	public void Unfocus() {
		_api.UI.hudDisplay.HideMessageHintLine();

		if(_lerpIenu != null) {	StopCoroutine(_lerpIenu); }
		_lerpIenu = LerpMeshEmission(minGlowVal);
		StartCoroutine(_lerpIenu);
	}

	private IEnumerator LerpMeshEmission(float lerpTarget)
	{
		Renderer rend = carouselRenderer;

        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
        {
			curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);
			if(rend) { rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission)); }
			yield return new WaitForEndOfFrame();
        }

		curEmission = lerpTarget;
		if(rend) { rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission)); }
        _lerpIenu = null;
	}
}

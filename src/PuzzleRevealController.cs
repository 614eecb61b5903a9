/*
 * Puzzle beacon that, when used, shows the puzzle objective and hint for 30 seconds while its
 * lightbulb blinks. It moves through three states. Inactive is Default layer with no emission.
 * Ready, set by Activate, is Interactive layer with the button glowing. Triggered, set by
 * Interact, is Default layer with the cap glowing, and a timer coroutine returns it to ready.
 * timerIEnu doubles as the triggered flag: _LightEffects loops while it is non-null, and
 * Deactivate uses it to decide whether an objective needs clearing. Focus/Unfocus fade the
 * emission of this object's own renderer.
 */
using System.Collections;
using Dollhouse;
using UnityEngine;

public class PuzzleRevealController : MonoBehaviour {

    private DollhouseAPI _api;

    [SerializeField] private Renderer lightbulb;
    [SerializeField] private GameObject lightSource;
    [SerializeField] private Renderer button;
    [SerializeField] private Renderer cap;

    [Header("Interact Focus")]
    [SerializeField] private Color glowCol = Color.white;
    [SerializeField] [Range(0, 1)] private float maxGlowVal = 0.25f;
    [SerializeField] [Range(0, 1)] private float minGlowVal = 0;

    [Header("Audio")]
    [SerializeField] private AudioSource interactSound;
    [SerializeField] private AudioSource activeSound;
    [SerializeField] private AudioSource turnOnSound;

    private PuzzleHintController _hint;
    private PuzzleController puzzle;

    private IEnumerator timerIEnu;
    private float curEmission;
    private IEnumerator _lerpIenu;

    /// <summary>
    /// Fixes the loop flags so only activeSound repeats. It starts with every emission keyword off,
    /// then Deactivate puts the beacon on the Default layer. No timer exists yet, so Deactivate
    /// clears nothing else.
    /// </summary>
    private void Start() {
        _api = Singleton<DollhouseAPI>.Instance;

        if (interactSound != null)
            interactSound.loop = false;

        if (activeSound != null)
            activeSound.loop = true;

        if (turnOnSound != null)
            turnOnSound.loop = false;

        if (lightbulb != null)
            lightbulb.material.DisableKeyword("_EMISSION");

        if (lightSource != null)
            lightSource.SetActive(false);

        if (button != null)
            button.material.DisableKeyword("_EMISSION");


        if (cap != null)
            cap.material.DisableKeyword("_EMISSION");

        Deactivate();
    }

    public void SetHint(PuzzleHintController hint) {
        _hint = hint;
    }

    /// <summary>
    /// Stores the puzzle that Interact later reads, so Activate must run before Interact. With
    /// playSound false it only changes layers and keywords, with no turn-on sound and no glow fade.
    /// </summary>
    public void Activate(PuzzleController target, bool playSound = true) {
        int interactLayer = LayerMask.NameToLayer("Interactive");
        gameObject.layer = interactLayer;
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer child in childRenderers) {
            child.gameObject.layer = interactLayer;
        }

        if (button != null)
            button.material.EnableKeyword("_EMISSION");


        if (cap != null)
            cap.material.DisableKeyword("_EMISSION");

        if (playSound) {
            if (turnOnSound != null)
                turnOnSound.Play();

            if (_lerpIenu != null)
                StopCoroutine(_lerpIenu);

            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }

        puzzle = target;
    }

    public void Deactivate() {
        int defaultLayer = LayerMask.NameToLayer("Default");
        gameObject.layer = defaultLayer;
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer child in childRenderers) {
            child.gameObject.layer = defaultLayer;
        }

        if (button != null)
            button.material.DisableKeyword("_EMISSION");

        if (cap != null)
            cap.material.DisableKeyword("_EMISSION");

        // Only a triggered beacon has an objective, hint and looping sound to clear. Nulling the
        // handle also ends the _LightEffects loop on its next frame.
        if (timerIEnu != null) {
            StopCoroutine(timerIEnu);
            timerIEnu = null;

            if (_hint != null)
                _hint.ShowDefault();

            _api.UI.hudDisplay.ClearPuzzleObjective();

            if (activeSound != null)
                activeSound.Stop();
        }
    }

    /// <summary>
    /// Each use adds one to hintUsed for the current level. The puzzle pieces and completeness
    /// counts come from the puzzle set in Activate.
    /// </summary>
    public void Interact() {
        _api.UI.hudDisplay.StartPuzzleObjective(puzzle.GetPuzzlePieces());
        _api.progressData.curLevelProgress.hintUsed++;
        if (_hint != null)
            _hint.ShowHint();

        if (interactSound != null)
            interactSound.Play();

        if (activeSound != null)
            activeSound.Play();

        // Moving to Default makes the beacon non-interactive while its objective is shown.
        // _ShowPuzzleObjectiveDuration moves it back.
        int defaultLayer = LayerMask.NameToLayer("Default");
        gameObject.layer = defaultLayer;
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer child in childRenderers) {
            child.gameObject.layer = defaultLayer;
        }

        if (button != null)
            button.material.DisableKeyword("_EMISSION");


        if (cap != null)
            cap.material.EnableKeyword("_EMISSION");

        // Restarts the 30-second window from now, replacing any earlier timer.
        if (timerIEnu != null)
            StopCoroutine(timerIEnu);

        timerIEnu = _ShowPuzzleObjectiveDuration();
        StartCoroutine(timerIEnu);

        StartCoroutine(_LightEffects());

        int[] curProgress = puzzle.GetPuzzleCompletenessCount();
        _api.UI.hudDisplay.ShowPuzzleMessage(curProgress[0], curProgress[1]);

        // Level 0 also plays the puzzleBeacon tutorial sequence.
        if (_api.progressData.curLevel == 0)
            _api.tutorialManager.PlayTutorialSequence("puzzleBeacon");

        _api.statsManager.UnlockAchievement(AchievementType.THERE_IS_ALWAYS_A_LIGHTHOUSE);
    }

    /// <summary>
    /// Blinks the bulb as a sawtooth that rises from dark to full once per second. For example,
    /// timer 1.25 gives cycle 0.25. It runs until timerIEnu is cleared by the timer's end or by
    /// Deactivate, then switches emission off.
    /// </summary>
    private IEnumerator _LightEffects() {
        if (lightbulb != null) {
            lightbulb.material.EnableKeyword("_EMISSION");

            float cycle = 0;
            float timer = 0;

            while (timerIEnu != null) {
                timer += Time.deltaTime;
                cycle = timer - Mathf.Floor(timer);
                lightbulb.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(cycle));
                yield return new WaitForEndOfFrame();
            }

            lightbulb.material.DisableKeyword("_EMISSION");
        }
    }

    /// <summary>
    /// After 30 seconds it restores the ready state: default hint, cleared objective, Interactive
    /// layer, button glow on, cap glow off and looping sound stopped. The final null both marks the
    /// beacon ready and stops _LightEffects.
    /// </summary>
    private IEnumerator _ShowPuzzleObjectiveDuration() {
        yield return new WaitForSeconds(30);

        if (_hint != null)
            _hint.ShowDefault();

        _api.UI.hudDisplay.ClearPuzzleObjective();

        int interactLayer = LayerMask.NameToLayer("Interactive");
        gameObject.layer = interactLayer;
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer child in childRenderers) {
            child.gameObject.layer = interactLayer;
        }

        if (button != null)
            button.material.EnableKeyword("_EMISSION");

        if (cap != null)
            cap.material.DisableKeyword("_EMISSION");

        if (activeSound != null)
            activeSound.Stop();

        timerIEnu = null;
    }

    public void Focus() {
        _api.UI.hudDisplay.ShowMessageHint("puzzlebeacon");
        if (_lerpIenu != null)
            StopCoroutine(_lerpIenu);

        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }

    public void Unfocus() {
        _api.UI.hudDisplay.HideMessageHintLine();
        if (_lerpIenu != null)
            StopCoroutine(_lerpIenu);

        _lerpIenu = LerpMeshEmission(minGlowVal);
        StartCoroutine(_lerpIenu);
    }

    /// <summary>
    /// Eases emission by deltaTime*5 of the remaining gap per frame and snaps once within 0.01. It
    /// uses rend.material, which gives this renderer its own material copy.
    /// </summary>
    private IEnumerator LerpMeshEmission(float lerpTarget) {
        Renderer rend = GetComponent<Renderer>();
        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
            curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);
            rend.material.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
            yield return new WaitForEndOfFrame();
        }

        curEmission = lerpTarget;
        rend.material.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
        _lerpIenu = null;
    }
}

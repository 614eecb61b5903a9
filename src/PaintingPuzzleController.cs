/*
 * Drives one painting in an ordered selection puzzle. Other code assigns its textures, its place
 * in the order (-1 means untagged) and the current order position. StartPuzzle makes it
 * interactive. Interact lights it and shows an eye overlay: the painting stays lit with the right
 * texture when it is the tagged one whose turn has come. Otherwise it shows the wrong or order
 * texture and switches off again after one second. Focus and Unfocus ease the canvas glow up or
 * down.
 */
using System.Collections;
using UnityEngine;

public class PaintingPuzzleController : MonoBehaviour
{
    private DollhouseAPI _api;

    [SerializeField]
    private GameObject eyeShadow;

    [SerializeField]
    private GameObject eyePlane;

    private Renderer eyeRenderer;

    private Texture rightTexture;

    private Texture wrongTexture;

    private Texture orderTexture;

    [SerializeField]
    private Renderer paintingCanvas;

    [SerializeField]
    private Renderer paintingFrame;

    [SerializeField]
    private GameObject interactiveSection;

    [SerializeField]
    private GameObject lightSource;

    [SerializeField]
    private Renderer lightEmission;

    /// <summary>
    /// The position in the order that may currently be selected. It is pushed in through
    /// SetCurrentOrderPos.
    /// </summary>
    [SerializeField]
    private int curOrderPos;

    /// <summary>
    /// -1 means untagged, and Start resets it to -1 whatever the serialized value is.
    /// </summary>
    [SerializeField]
    private int order = -1;

    [SerializeField]
    private bool isChecked;

    [Header("Audio")]
    [SerializeField]
    private AudioSource sound;

    [SerializeField]
    private AudioClip paintingOnAudio;

    [SerializeField]
    private AudioClip paintingOffAudio;

    /// <summary>
    /// The running one-second reset after a wrong pick. It is stopped before a new one starts, so
    /// repeated wrong picks restart the timer.
    /// </summary>
    private IEnumerator wrongIEnu;

    [SerializeField]
    [Range(0f, 1f)]
    private float minGlowVal;

    [Header("Focus")]
    [SerializeField]
    [Range(0f, 1f)]
    private float maxGlowVal = 0.5f;

    /// <summary>
    /// Current glow level, which LerpMeshEmission moves toward its target.
    /// </summary>
    private float curEmission;

    private IEnumerator _lerpIenu;

    /// <summary>
    /// With the operator precedence, this is (order &gt;= 0) == isChecked, or a tagged painting
    /// whose turn has passed. Examples: order -1 and unchecked gives true; order 2, unchecked,
    /// curOrderPos 3 gives true; order 2, unchecked, curOrderPos 2 gives false.
    /// </summary>
    public bool complete => order >= 0 == isChecked || (order >= 0 && order < curOrderPos);

    /// <summary>
    /// Resets to the idle, non-interactive look: Default layers, interactive section hidden, light
    /// and emission off, untagged, eye hidden with a white tint, and any pending wrong-answer reset
    /// stopped.
    /// </summary>
    private void Start()
    {
        if (_api == null)
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }
        base.gameObject.layer = LayerMask.NameToLayer("Default");
        paintingFrame.gameObject.layer = LayerMask.NameToLayer("Default");
        paintingCanvas.gameObject.layer = LayerMask.NameToLayer("Default");
        interactiveSection.SetActive(value: false);
        lightSource.SetActive(value: false);
        lightEmission.material.DisableKeyword("_EMISSION");
        order = -1;
        if (eyeShadow != null)
        {
            eyeShadow.SetActive(value: false);
        }
        if (eyePlane != null)
        {
            eyePlane.SetActive(value: false);
            eyeRenderer = eyePlane.GetComponent<Renderer>();
            if (eyeRenderer != null)
            {
                eyeRenderer.material.SetColor("_Color", Color.white);
            }
        }
        if (wrongIEnu != null)
        {
            StopCoroutine(wrongIEnu);
            wrongIEnu = null;
        }
    }

    /// <summary>
    /// Sets both the main texture and the emission map, so the glow shows the same picture.
    /// </summary>
    public void SetPaintingTexture(Texture target)
    {
        if (paintingCanvas != null)
        {
            paintingCanvas.material.SetTexture("_MainTex", target);
            paintingCanvas.material.SetTexture("_EmissionMap", target);
        }
    }

    public void SetRightTexture(Texture target)
    {
        rightTexture = target;
    }

    public void SetWrongTexture(Texture target)
    {
        wrongTexture = target;
    }

    public void SetOrderTexture(Texture target)
    {
        orderTexture = target;
    }

    public bool GetIsTagged()
    {
        return order >= 0;
    }

    public void SetOrderPosition(int newPos)
    {
        order = newPos;
    }

    /// <summary>
    /// Removes this painting's HUD target only when the position actually changes past its own
    /// order. Example: order 1 and curOrderPos 1, then newPos 2: the position changed and 1 &lt; 2,
    /// so the target is removed. Calling again with 2 does nothing.
    /// </summary>
    public void SetCurrentOrderPos(int newPos)
    {
        if (newPos != curOrderPos && order > -1 && order < newPos)
        {
            _api.UI.hudDisplay.RemoveTargetPuzzleObjective(base.transform.position);
        }
        curOrderPos = newPos;
    }

    /// <summary>
    /// Returns 1 only for a tagged painting that is checked, and 0 otherwise.
    /// </summary>
    public int CheckOrder()
    {
        if (order >= 0 && isChecked)
        {
            return 1;
        }
        return 0;
    }

    public bool GetIsChecked()
    {
        return isChecked;
    }

    /// <summary>
    /// Applies the checked look directly, with no sound, no order check and no one-second reset.
    /// The right texture is shown only for a tagged painting.
    /// </summary>
    public void SetIsChecked(bool active)
    {
        isChecked = active;
        if (isChecked)
        {
            lightSource.SetActive(value: true);
            lightEmission.material.EnableKeyword("_EMISSION");
            if (order >= 0)
            {
                if (eyePlane != null)
                {
                    eyePlane.SetActive(value: true);
                }
                if (eyeRenderer != null && rightTexture != null)
                {
                    eyeRenderer.material.SetTexture("_MainTex", rightTexture);
                }
            }
        }
        else
        {
            lightSource.SetActive(value: false);
            lightEmission.material.DisableKeyword("_EMISSION");
            if (eyePlane != null)
            {
                eyePlane.SetActive(value: false);
            }
        }
    }

    public void StartPuzzle()
    {
        base.gameObject.layer = LayerMask.NameToLayer("Interactive");
        paintingFrame.gameObject.layer = LayerMask.NameToLayer("Interactive");
        paintingCanvas.gameObject.layer = LayerMask.NameToLayer("Interactive");
        interactiveSection.SetActive(value: true);
        lightSource.SetActive(value: false);
        lightEmission.material.DisableKeyword("_EMISSION");
        isChecked = false;
    }

    public void EndPuzzle()
    {
        // Unity's overloaded comparison, so nothing is touched once the object has been destroyed.
        if (!(base.gameObject == null))
        {
            base.gameObject.layer = LayerMask.NameToLayer("Default");
            paintingFrame.gameObject.layer = LayerMask.NameToLayer("Default");
            paintingCanvas.gameObject.layer = LayerMask.NameToLayer("Default");
            interactiveSection.SetActive(value: false);
            lightSource.SetActive(value: false);
            lightEmission.material.DisableKeyword("_EMISSION");
            // A tagged painting ends checked and an untagged one unchecked, which makes complete
            // true either way.
            isChecked = order >= 0;
        }
    }

    private void PlayLightsOnSound()
    {
        if (sound != null)
        {
            sound.PlayOneShot(paintingOnAudio);
        }
    }

    private void PlayLightsOffSound()
    {
        if (sound != null)
        {
            sound.PlayOneShot(paintingOffAudio);
        }
    }

    /// <summary>
    /// Does nothing while the painting is checked. Every pick lights the painting and plays the on
    /// sound first.
    /// </summary>
    public void Interact()
    {
        if (!isChecked)
        {
            isChecked = true;
            lightSource.SetActive(value: true);
            lightEmission.material.EnableKeyword("_EMISSION");
            PlayLightsOnSound();
            // A correct pick stays checked and lit. Its interactive section is hidden, it shows
            // the right texture, and its HUD target and hint line are cleared.
            if (order >= 0 && curOrderPos == order)
            {
                interactiveSection.SetActive(value: false);
                if (eyePlane != null)
                {
                    eyePlane.SetActive(value: true);
                }
                if (eyeRenderer != null && rightTexture != null)
                {
                    eyeRenderer.material.SetTexture("_MainTex", rightTexture);
                }
                _api.UI.hudDisplay.RemoveTargetPuzzleObjective(base.transform.position);
                _api.UI.hudDisplay.HideMessageHintLine();
                return;
            }
            // A wrong pick is unchecked at once, so it can be picked again while the one-second
            // reset runs.
            isChecked = false;
            if (eyePlane != null)
            {
                eyePlane.SetActive(value: true);
            }
            if (eyeRenderer != null)
            {
                // The wrong texture is for untagged paintings or those whose turn has passed, and
                // the order texture is for ones still ahead. Example: order 3 with curOrderPos 1
                // gives the order texture; order -1 or order 0 with curOrderPos 2 gives the wrong
                // texture.
                if ((order < 0 || order < curOrderPos) && wrongTexture != null)
                {
                    eyeRenderer.material.SetTexture("_MainTex", wrongTexture);
                }
                else if (orderTexture != null)
                {
                    eyeRenderer.material.SetTexture("_MainTex", orderTexture);
                }
            }
            if (wrongIEnu != null)
            {
                StopCoroutine(wrongIEnu);
            }
            wrongIEnu = _WrongAnswer();
            StartCoroutine(wrongIEnu);
        }
    }

    /// <summary>
    /// After one second, turns the light, emission and eye off and plays the off sound.
    /// </summary>
    private IEnumerator _WrongAnswer()
    {
        yield return new WaitForSeconds(1f);
        lightSource.SetActive(value: false);
        lightEmission.material.DisableKeyword("_EMISSION");
        if (eyePlane != null)
        {
            eyePlane.SetActive(value: false);
        }
        PlayLightsOffSound();
        wrongIEnu = null;
    }

    public void Focus()
    {
        _api.UI.hudDisplay.ShowMessageHint("painting");
        if (_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }
        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }

    public void Unfocus()
    {
        _api.UI.hudDisplay.HideMessageHintLine();
        if (_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }
        _lerpIenu = LerpMeshEmission(minGlowVal);
        StartCoroutine(_lerpIenu);
    }

    /// <summary>
    /// Moves the glow a fraction of the remaining gap each frame (deltaTime times 5), then snaps to
    /// the target once within 0.01. Example: from 0 toward 0.5 at 60 fps, the first step reaches
    /// about 0.042. The value is converted from linear to gamma before it is applied as the
    /// emission color.
    /// </summary>
    private IEnumerator LerpMeshEmission(float lerpTarget)
    {
        Renderer rend = paintingCanvas;
        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
        {
            curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);
            // Unity's bool conversion skips a destroyed or missing renderer.
            if ((bool)rend)
            {
                rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }
            yield return new WaitForEndOfFrame();
        }
        curEmission = lerpTarget;
        if ((bool)rend)
        {
            rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
        }
        _lerpIenu = null;
    }
}

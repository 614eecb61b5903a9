/*
 * Shows one of three hint views (default, new hint, complete), tracked in state as 0, 1 and 2.
 * Interact toggles between default and hint with a sound. The complete view ignores interaction
 * until ShowDefault is called. Activate and Deactivate move the object to the Interactive or
 * Default layer, and PuzzleController calls them at puzzle start, load and completion.
 */
using UnityEngine;

public class PuzzleHintController : MonoBehaviour
{
    private DollhouseAPI _api;

    [SerializeField]
    private GameObject defaultHint;

    [SerializeField]
    private GameObject newHint;

    [SerializeField]
    private GameObject completeHint;

    private AudioSource _audio;

    /// <summary>
    /// 0 is default, 1 is the new hint and 2 is complete. The Show methods are the only places that
    /// set it.
    /// </summary>
    private int state;

    private void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        _audio = GetComponent<AudioSource>();
        if (_audio != null)
        {
            _audio.loop = false;
        }
        // Starts non-interactive and showing the default view.
        Deactivate();
    }

    public void Activate()
    {
        // The counterpart of Deactivate: the view stays as it is, and the object and its children
        // move back to the Interactive layer, where the player can interact with the hint.
        int interactiveLayer = LayerMask.NameToLayer("Interactive");
        base.gameObject.layer = interactiveLayer;
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            renderer.gameObject.layer = interactiveLayer;
        }
    }

    /// <summary>
    /// Closes an open hint back to the default view, but keeps the complete view when state is 2,
    /// as after CompletePuzzleControl.
    /// </summary>
    public void Deactivate()
    {
        if (state == 2)
        {
            ShowComplete();
        }
        else
        {
            ShowDefault();
        }
        int defaultLayer = LayerMask.NameToLayer("Default");
        base.gameObject.layer = defaultLayer;
        // Only this object and the child objects that carry a Renderer change layer.
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            renderer.gameObject.layer = defaultLayer;
        }
    }

    public void ShowDefault()
    {
        if (defaultHint != null)
        {
            defaultHint.SetActive(value: true);
        }
        if (newHint != null)
        {
            newHint.SetActive(value: false);
        }
        if (completeHint != null)
        {
            completeHint.SetActive(value: false);
        }
        state = 0;
    }

    public void ShowHint()
    {
        if (defaultHint != null)
        {
            defaultHint.SetActive(value: false);
        }
        if (newHint != null)
        {
            newHint.SetActive(value: true);
        }
        if (completeHint != null)
        {
            completeHint.SetActive(value: false);
        }
        state = 1;
    }

    public void ShowComplete()
    {
        if (defaultHint != null)
        {
            defaultHint.SetActive(value: false);
        }
        if (newHint != null)
        {
            newHint.SetActive(value: false);
        }
        if (completeHint != null)
        {
            completeHint.SetActive(value: true);
        }
        state = 2;
    }

    /// <summary>
    /// Toggles default and hint with a sound. In the complete state nothing happens and no sound
    /// plays.
    /// </summary>
    public void Interact()
    {
        if (state != 2)
        {
            if (state == 0)
            {
                ShowHint();
            }
            else if (state == 1)
            {
                ShowDefault();
            }
            if (_audio != null)
            {
                _audio.Play();
            }
        }
    }

    public void Focus()
    {
        _api.UI.hudDisplay.ShowMessageHint("togglehint");
    }

    public void Unfocus()
    {
        _api.UI.hudDisplay.HideMessageHintLine();
    }
}

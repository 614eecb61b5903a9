/*
 * Keeps a TextMeshPro UI label showing the controller inline text for the named action. It fills
 * the label at Start and again on every ControlsUpdate, and unsubscribes in OnDestroy.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class InlineControllerHelper : MonoBehaviour
{
    private DollhouseAPI _api;
    private TextMeshProUGUI _tmp;

    public string action;

    private void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;
        _tmp = GetComponent<TextMeshProUGUI>();
        SetIcon();
        _api.ControlsUpdate += SetIcon;
    }

    private void OnDestroy()
    {
        if (_api != null)
        {
            _api.ControlsUpdate -= SetIcon;
        }
    }

    private void SetIcon()
    {
        if (_tmp != null)
        {
            // An unknown action name or a missing UI leaves the current text unchanged.
            InControl.PlayerAction action = _api.GetPlayerActionFromString(this.action);
            if (action != null && _api.UI != null)
            {
                _tmp.text = _api.UI.GetControllerInline("{0}", action);
            }
        }
    }
}

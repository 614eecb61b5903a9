/*
 * Writes a localized string into the text component on the same object, checked in the order
 * TextMesh, TextMeshPro, TextMeshProUGUI, then UI Text. Start caches that component and the
 * LocalizationAPI from DollhouseAPI.local and writes the text once. It then subscribes UpdateText
 * to LanguageChangeEvent, and also to ControllerUpdateEvent when useAction is set; OnDestroy
 * removes the same handlers. Both writers build the string the same way: look up textID, fall back
 * to defaultValue, format in the inserts, apply the case setting and, for both TextMeshPro kinds,
 * optionally pass it through the controller inline formatter.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class LocalizationStringPair
{
    public string localID = string.Empty;
    public string value = string.Empty;
    public Font font;
}

/// <summary>
/// One format argument. value is either literal text or, when isLocalID is set, an id translated
/// before use, falling back to the id itself if no translation is found.
/// </summary>
[System.Serializable]
public class LocalizationStringInsert
{
    public string value;
    public bool isLocalID;
}

[DisallowMultipleComponent]
public class LocalizationTextHelper : MonoBehaviour
{
    public string textID = string.Empty;
    [TextArea(3, 5)]
    public string defaultValue = string.Empty;
    public string action = string.Empty;
    public Font defaultFont;
    public TextHelperCapType capType;
    public bool useAction = false;
    public bool useStringInserts = false;
    public LocalizationStringInsert[] stringInserts;

    /// <summary>
    /// Each check calls GetComponent on every read, so the priority order is evaluated again in
    /// Start and in each writer.
    /// </summary>
    public bool is3D { get { return GetComponent<TextMesh>() != null; } }
    public bool isTMP { get { return GetComponent<TextMeshPro>() != null; } }
    public bool isTMPUI { get { return GetComponent<TextMeshProUGUI>() != null; } }

    private Text targetText;
    private TextMesh target3D;
    private TextMeshPro targetTMP;
    private TextMeshProUGUI targetTMPUI;

    private LocalizationAPI _localAPI;

    /// <summary>
    /// _localAPI comes from DollhouseAPI.local, which LocalizationAPI sets in its Start; if that
    /// has not run yet, the calls below hit a null reference.
    /// </summary>
    private void Start()
    {
        DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
        _localAPI = api.local;
        if (is3D)
        {
            target3D = GetComponent<TextMesh>();
        }
        else if (isTMP)
        {
            targetTMP = GetComponent<TextMeshPro>();
        }
        else if (isTMPUI)
        {
            targetTMPUI = GetComponent<TextMeshProUGUI>();
        }
        else
        {
            targetText = GetComponent<Text>();
        }
        SetTextDefault();
        _localAPI.LanguageChangeEvent += UpdateText;
        if (useAction)
        {
            _localAPI.ControllerUpdateEvent += UpdateText;
        }
    }

    private void OnDestroy()
    {
        if (_localAPI != null)
        {
            _localAPI.LanguageChangeEvent -= UpdateText;
            // Unsubscribes under the same useAction condition that Start used to subscribe.
            if (useAction)
            {
                _localAPI.ControllerUpdateEvent -= UpdateText;
            }
        }
    }

    /// <summary>
    /// The initial write, called from Start. It differs from UpdateText only in warnings: here they
    /// honor ignoreLocalizationWarnings and report a missing textID separately.
    /// </summary>
    private void SetTextDefault()
    {
        string get = _localAPI.GetStringValue(textID, string.Empty);
        // A translation that is an empty string counts as missing too, so defaultValue is shown.
        if (get == null || get == string.Empty)
        {
            get = defaultValue;

            if (!_localAPI.ignoreLocalizationWarnings)
            {
                if (textID != string.Empty && textID != null)
                {
                    Debug.LogWarning(name + " (id: " + textID + ") value not found.", gameObject);
                }
                else
                {
                    Debug.LogWarning(name + "is missing textID!", gameObject);
                }
            }
        }

        // Example: get "Press {0} to {1}" with the inserts key_jump (isLocalID) and the literal
        // win, where key_jump translates to "Jump", gives "Press Jump to win". Every placeholder
        // index must be below stringInserts.Length or string.Format throws a FormatException, and
        // literal braces must be doubled.
        if (useStringInserts)
        {
            string[] inserts = new string[stringInserts.Length];
            for (int i = 0; i < stringInserts.Length; i++)
            {
                if (stringInserts[i] != null)
                {
                    if (stringInserts[i].isLocalID)
                    {
                        inserts[i] = _localAPI.GetStringValue(stringInserts[i].value, string.Empty);
                        if (inserts[i] == null || inserts[i] == string.Empty)
                        {
                            inserts[i] = stringInserts[i].value;
                        }
                    }
                    else
                    {
                        inserts[i] = stringInserts[i].value;
                    }
                }
                else
                {
                    // A null insert becomes empty text so its placeholder still formats.
                    inserts[i] = string.Empty;
                }
            }

            get = string.Format(get, inserts);
        }

        if (capType == TextHelperCapType.LOWER)
        {
            get = get.ToLower();
        }
        else if (capType == TextHelperCapType.UPPER)
        {
            get = get.ToUpper();
        }

        float pWidth = -1f;
        float sWidth = -1f;

        if (is3D)
        {
            target3D.text = get;
        }
        else if (isTMP)
        {
            DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
            // The action is looked up even when useAction is false; the inline formatter runs only
            // when all three conditions hold.
            InControl.PlayerAction action = api.GetPlayerActionFromString(this.action);
            if (action != null && api.UI != null && useAction)
            {
                targetTMP.text = api.UI.GetControllerInline(get, action);
            }
            else
            {
                targetTMP.text = get;
            }

            pWidth = targetTMP.preferredWidth;
            sWidth = targetTMP.rectTransform.sizeDelta.x;
        }
        else if (targetTMPUI)
        {
            DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
            InControl.PlayerAction action = api.GetPlayerActionFromString(this.action);
            if (action != null && api.UI != null && useAction)
            {
                targetTMPUI.text = api.UI.GetControllerInline(get, action);
            }
            else
            {
                targetTMPUI.text = get;
            }

            pWidth = targetTMPUI.preferredWidth;
            sWidth = targetTMPUI.rectTransform.sizeDelta.x;
        }
        else
        {
            targetText.text = get;
            pWidth = targetText.preferredWidth;
            sWidth = targetText.rectTransform.sizeDelta.x;
        }
    }

    /// <summary>
    /// Handler for language and controller changes. It repeats the steps of SetTextDefault but logs
    /// a warning for every missing translation, regardless of ignoreLocalizationWarnings.
    /// </summary>
    private void UpdateText()
    {
        string get = _localAPI.GetStringValue(textID, string.Empty);
        if (get == null || get == string.Empty)
        {
            get = defaultValue;
            Debug.LogWarning(name + " (id: " + textID + ") value not found.", gameObject);
        }

        if (useStringInserts)
        {
            string[] inserts = new string[stringInserts.Length];
            for(int i = 0; i < stringInserts.Length; i++)
            {
                if (stringInserts[i] != null)
                {
                    if (stringInserts[i].isLocalID)
                    {
                        inserts[i] = _localAPI.GetStringValue(stringInserts[i].value, string.Empty);
                        if (inserts[i] == null || inserts[i] == string.Empty)
                        {
                            inserts[i] = stringInserts[i].value;
                        }
                    }
                    else
                    {
                        inserts[i] = stringInserts[i].value;
                    }
                }
                else
                {
                    inserts[i] = string.Empty;
                }
            }

            get = string.Format(get, inserts);
        }

        if (capType == TextHelperCapType.LOWER)
        {
            get = get.ToLower();
        }
        else if(capType == TextHelperCapType.UPPER)
        {
            get = get.ToUpper();
        }

        float pWidth = -1f;
        float sWidth = -1f;

        if (is3D)
        {
            target3D.text = get;
        }
        else if (isTMP)
        {
            DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
            InControl.PlayerAction action = api.GetPlayerActionFromString(this.action);
            if (action != null && api.UI != null && useAction)
            {
                targetTMP.text = api.UI.GetControllerInline(get, action);
            }
            else
            {
                targetTMP.text = get;
            }

            pWidth = targetTMP.preferredWidth;
            sWidth = targetTMP.rectTransform.sizeDelta.x;
        }
        else if (targetTMPUI)
        {
            DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
            InControl.PlayerAction action = api.GetPlayerActionFromString(this.action);
            if (action != null && api.UI != null && useAction)
            {
                targetTMPUI.text = api.UI.GetControllerInline(get, action);
            }
            else
            {
                targetTMPUI.text = get;
            }

            pWidth = targetTMPUI.preferredWidth;
            sWidth = targetTMPUI.rectTransform.sizeDelta.x;
        }
        else
        {
            targetText.text = get;
            pWidth = targetText.preferredWidth;
            sWidth = targetText.rectTransform.sizeDelta.x;
        }
    }
}

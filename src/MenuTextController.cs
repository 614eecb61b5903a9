/*
 * UITextPairing links a UI Text to a string; the controller holds the splash title pairing and a
 * DollhouseAPI reference.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UITextPairing
{
    public Text tui;
    public string sv;
}
public class MenuTextController : MonoBehaviour
{
    private DollhouseAPI _api;

    //splash page
    [Header("Splash Page")]
    public UITextPairing splashTitle;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset.
    /// </summary>
    public void Reset()
    {
    }

    private void SetLocalization()
    {
        
    }

    private void SetTextUI()
    {
    }
}

/*
 * Serializable record holding a name, message text, localID string and font.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class PredeterminedMessage
{
    public string name;
    public string message;
    public string localID;
    public Font font;
}

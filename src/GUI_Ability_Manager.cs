/*
 * Serializable data holders for abilities and markers, filled in through the Unity inspector; no
 * logic runs here.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class GUIAbilityInfo
{
    public string name;
    /// <summary>
    /// The inspector draws description as a fixed three-line text area.
    /// </summary>
    [TextAreaAttribute(3, 3)]
    public string description;
    public string localID;
    public Sprite iconSprite;
    public float cost;
    public float cooldown;
    public float duration;
}

[System.Serializable]
public class GUIAbilityMarker
{
    public string name;
    public Sprite iconSprite;
    public Sprite altIconSprite;
}

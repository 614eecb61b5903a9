/*
 * Serializable pairing of a GUIHeaderInfo value with a sprite icon.
 */
using UnityEngine;

[System.Serializable]
public class HeaderDropdownInfo
{
    public GUIHeaderInfo name;
    public Sprite icon;
}

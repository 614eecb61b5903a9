using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


/**
 * Class <c> GUIResourceCounter </c> is a slot of variables that are unique to each resource.
 */
[System.Serializable]
public class GUIResourceCounter
{
    /// <summary>
    /// One entry for each counter type.
    /// </summary>
    public GUICounterType type;
    public Image counterIcon;
    /// <summary>
    /// Arrays, so the same number can appear in more than one Text field.
    /// </summary>
    public Text[] counterText;
    public Text[] fullCounterText;
    public int currentCount;
    public int maxCount;

    public Vector2 origSize;
    /// <summary>
    /// Running coroutine handle, not saved with the asset.
    /// </summary>
    public IEnumerator iEnu;
}

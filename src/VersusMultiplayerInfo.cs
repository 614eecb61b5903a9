/*
 * Serializable versus multiplayer entries: a name, flavour text and image per setting, grouped
 * into named pages.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class VersusMultiplayerInfo {
	[TextArea(1, 1)]
	public string name;
	[TextArea(3, 3)]
	public string flavour;
	public Texture2D image;
}

[System.Serializable]
public class VersusMultiplayInfoPage {
	public string name;
	public VersusMultiplayerInfo[] settings = new VersusMultiplayerInfo[3];
}

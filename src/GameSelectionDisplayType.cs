/*
 * Serializable UI references for one named game-selection layout: a canvas group, a split count,
 * and arrays of buttons, texts and images.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class GameSelectionDisplayType {
	public string name;

	public CanvasGroup canvas;
	public int splitCount;
	public Button[] button;
	public Text[] titleText;
	public Text[] selectedText;
	public Text[] footerFlavor;
	public RawImage[] backgroundImage;
	public Image[] borderImage;
}

/*
 * Serializable description of one menu page: its ID, canvas groups per screen section,
 * default-selected control, back button and display flags.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MenuPagesInfo {
	public string idName;
	public MenuPagesID id;
	public CanvasGroup leftSection;
	public CanvasGroup centerSection;
	public CanvasGroup topSection;
	public CanvasGroup bottomSection;
	public CanvasGroup foregroundSection;
	public Selectable defaultSelected;
	public Button backButton;

	public bool showVinyl;
	public bool addGroup;
}

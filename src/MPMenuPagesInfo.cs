/*
 * Describes one menu page set up in the inspector: its left and center sections, default focus,
 * back button and overlay and chatbox flags. InitalizeSelectableList gathers the Selectables under
 * the center section, then the left, into selectableList. The enable and disable methods switch
 * interactable across that list, building it first if it is null.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MPMenuPagesInfo
{
    public string stringID;
    public MPMenuID id;

    public CanvasGroup leftSection;
    public CanvasGroup centerSection;
    public Selectable defaultFocus;

    public Button backButton;

    public bool overlay;
    public bool chatbox;

    [HideInInspector]
    public List<Selectable> selectableList;

    public void InitalizeSelectableList()
    {
        if(selectableList == null)
        {
            selectableList = new List<Selectable>();
        }
        // Clearing lets repeated calls rebuild the list instead of appending duplicates.
        selectableList.Clear();
        
        if(centerSection != null)
        {
            // GetComponentsInChildren includes the section's own object and, called with no
            // argument, skips inactive children.
            Selectable[] sArr = centerSection.gameObject.GetComponentsInChildren<Selectable>();
            for(int i = 0; i < sArr.Length; i++)
            {
                selectableList.Add(sArr[i]);
            }
        }
        if(leftSection != null)
        {
            Selectable[] sArr = leftSection.gameObject.GetComponentsInChildren<Selectable>();
            for(int i = 0; i < sArr.Length; i++)
            {
                selectableList.Add(sArr[i]);
            }
        }
    }

    public void EnableAllSelectable()
    {
        // The list is built only when null, so Selectables added later are missed until
        // InitalizeSelectableList runs again.
        if(selectableList == null)
        {
            InitalizeSelectableList();
        }

        for(int i = 0; i < selectableList.Count; i++)
        {
            selectableList[i].interactable = true;
        }
    }

    public void DisableAllSelectable()
    {
        if(selectableList == null)
        {
            InitalizeSelectableList();
        }

        for(int i = 0; i < selectableList.Count; i++)
        {
            selectableList[i].interactable = false;
        }
    }
}

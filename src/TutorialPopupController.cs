/*
 * Shows one-time tutorial popups: ShowTargetTutorial looks up a TutorialUIData entry by id, fills
 * the popup the first time that id is requested and hides it on later requests, remembering seen
 * ids in PlayerPrefs. HideTutorialUI makes the canvas group invisible, runs any pending callback
 * once and deactivates the object. A caller's callback therefore runs when the popup closes, or
 * immediately when there is nothing to show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TutorialUIData
{
    public int id;
    public Sprite backgroundSprite;
    public Sprite icon;
    public string titleLocal;
    public string detailLocal;
}

public class TutorialPopupController : MonoBehaviour
{
    DollhouseAPI _api;

    [SerializeField]
    CanvasGroup tutorialPopup = null;
    [SerializeField]
    CanvasGroup rightSectionCanvas = null;
    [SerializeField]
    Image tutorialBackgroundPicture = null;          //Left section, background image
    [SerializeField]
    Image tutorialIcon = null;                       //Left section, top, icon
    [SerializeField]
    Text tutorialTitleText = null;                   //Left section, middle
    [SerializeField]
    Text tutorialDetailText = null;                  //Left section, bottom
    [SerializeField]
    TutorialUIData[] tutorialData;
    /// <summary>
    /// Set by ShowTargetTutorial and run at most once by HideTutorialUI; a new ShowTargetTutorial
    /// replaces it without running the old one.
    /// </summary>
    System.Action _tutorialCallback;

    /// <summary>
    /// Prefix of each seen flag in PlayerPrefs; for example, id 3 uses the key TUT_3.
    /// </summary>
    const string TUT_PRE = "TUT_";

    void Start()
    {
        if (_api == null)
            _api = Singleton<DollhouseAPI>.Instance;

        // This also deactivates the object, so it stays off until ShowTutorialUI activates it.
        HideTutorialUI();
    }

    public void ShowTutorialUI()
    {
        gameObject.SetActive(true);

        if (tutorialPopup != null)
        {
            tutorialPopup.alpha = 1;
            tutorialPopup.interactable = true;
            tutorialPopup.blocksRaycasts = true;
        }

        if (tutorialBackgroundPicture != null)
        {
            var _bgPic = tutorialBackgroundPicture.GetComponent<Button>();
            _bgPic.Select();
        }
    }

    public void HideTutorialUI()
    {
        if (tutorialPopup != null)
        {
            tutorialPopup.alpha = 0;
            tutorialPopup.interactable = false;
            tutorialPopup.blocksRaycasts = false;
        }

        // Stops a running tutorial popup animation
        if (tutorialPopupAnimIEnu != null)
        {
            StopCoroutine(tutorialPopupAnimIEnu);
            tutorialPopupAnimIEnu = null;
        }

        if (_tutorialCallback != null)
        {
            // Cleared after the call so a second close does not run it again.
            _tutorialCallback();
            _tutorialCallback = null;
        }

        gameObject.SetActive(false);
    }

    public void ShowTargetTutorial(int target, System.Action callback = null)
    {
        _tutorialCallback = callback;

        TutorialUIData curTutDat = null;
        if (tutorialData != null)
        {
            // There is no break, so if several entries share an id the last one wins.
            for (int i = 0; i < tutorialData.Length; ++i)
                if (tutorialData[i].id == target)
                    curTutDat = tutorialData[i];
        }

        // This is the first time playing tutorial
        bool isFirstTime = true;
        if (curTutDat != null)
        {
            int firstTime = PlayerPrefs.GetInt(TUT_PRE + curTutDat.id, 0);
            // The flag is written before display, so only the first request for an id reads 0; a
            // second request reads 1 and hides the popup instead.
            PlayerPrefs.SetInt(TUT_PRE + curTutDat.id, 1);
            isFirstTime = firstTime == 0;
        }

        // An unknown id leaves curTutDat null and falls through to HideTutorialUI, which still
        // runs the callback.
        if (isFirstTime && curTutDat != null)
        {
            // Background image
            if (tutorialBackgroundPicture != null)
            {
                tutorialBackgroundPicture.sprite = curTutDat.backgroundSprite;

                if (tutorialBackgroundPicture.sprite == null)
                {
                    // A clear color keeps an Image with no sprite from drawing as a solid
                    // rectangle.
                    tutorialBackgroundPicture.color = Color.clear;
                }
                else
                {
                    tutorialBackgroundPicture.color = Color.white;
                }
            }

            // Picture
            if (tutorialIcon != null)
            {
                tutorialIcon.sprite = curTutDat.icon;

                if (tutorialIcon.sprite == null)
                {
                    tutorialIcon.color = Color.clear;
                }
                else
                {
                    tutorialIcon.color = Color.white;
                }
            }
            // Title and detail text (Local)
            if (tutorialTitleText != null)
                tutorialTitleText.text = _api.local.GetStringValue(curTutDat.titleLocal, string.Empty);
            if (tutorialDetailText != null)
                tutorialDetailText.text = _api.local.GetStringValue(curTutDat.detailLocal, string.Empty);

            // Hide the right section when there is no title and no detail text
            if (rightSectionCanvas != null)
            {
                // Missing keys fall back to empty text, so an entry with neither title nor detail
                // hides the right section.
                if (tutorialTitleText.text == string.Empty && tutorialDetailText.text == string.Empty)
                    rightSectionCanvas.alpha = 0;
                else
                    rightSectionCanvas.alpha = 1;
            }
        }
        else
        {
            HideTutorialUI();
        }
    }

    public void ShutdownTutorial()
    {
        _api.localPlayer.StopInGameMenu(Dollhouse.GameState.TutorialPopup);
    }

    public void ResetTutorialPopups()
    {
        for (int i = 0; i < tutorialData.Length; ++i)
        {
            // Resetting to 0 makes each listed id count as first time on its next request.
            PlayerPrefs.SetInt(TUT_PRE + tutorialData[i].id, 0);
        }
    }

    /// <summary>
    /// Handle of a running popup animation, stopped and cleared by HideTutorialUI.
    /// </summary>
    IEnumerator tutorialPopupAnimIEnu;
}

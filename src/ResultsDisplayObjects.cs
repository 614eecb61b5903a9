/*
 * Serializable groups of UI references for a results screen: one for a per-player row and one for
 * the winner panel. Neither class has any logic.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ResultsDisplayObjects
{
    public CanvasGroup canvas;
    public RectTransform wrapperRect;
    public Image icon;
    public Text username;
    public Text score;
    public Text bottle;

    public Text chalk;
    public Text key;
    public Text rec;
    public Text clue;

    public Text time;
}


[System.Serializable]
public class WinnerResultsDisplayObjects
{
    /// <summary>
    /// The winner panel has three sections, each with a CanvasGroup and a RectTransform, and the
    /// same stat texts as a row, with winnerName in place of username and no icon.
    /// </summary>
    public CanvasGroup winnerTitleSection;
    public RectTransform winnerTitleRect;

    public CanvasGroup winnerFooterSection;
    public RectTransform winnerFooterRect;

    public CanvasGroup winnerScoreSection;
    public RectTransform winnerScoreRect;


    public Text winnerName;
    public Text score;
    public Text bottle;
    public Text chalk;
    public Text key;
    public Text rec;
    public Text clue;
    public Text time;
}

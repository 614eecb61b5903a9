/*
 * Serializable data and UI helpers for the movie editor. They include string entries keyed by
 * transition or cut position, a cut-position selector that shows one label and moves a highlight,
 * and playlist UI that hides the icon of the chosen cut position. MovieEditorData is the per-clip
 * record whose transition and cutPosition the bonus requirements inspect.
 */
using UnityEngine;
using UnityEngine.UI;
using Dollhouse;

[System.Serializable]
public class TransitionString
{
  public MovieTransitions type;
  public string localID;
  public string defaultValue;
}

[System.Serializable]
public class CutPositionString
{
  public MovieCutPositions type;
  public string localID;
  public string defaultValue;
}

[System.Serializable]
public class CutPositionUIComponents
{
  public Text[] posText;
  public Image highlight;
  [HideInInspector]
  public int curPos;

  public void ShowCurrent()
  {
    // An out-of-range curPos changes nothing. The anchor x is curPos times 0.5, so positions 0, 1
    // and 2 land at 0, 0.5 and 1, with min, max and pivot sharing that point.
    if (curPos >= 0 && curPos < posText.Length)
    {
      for(int i = 0; i < posText.Length; i++)
      {
        posText[i].color = Color.clear;
      }
      posText[curPos].color = Color.white;

      Vector2 anchorPoint = highlight.rectTransform.anchorMin;
      anchorPoint.x = curPos * 0.5f;

      highlight.rectTransform.anchorMin = anchorPoint;
      highlight.rectTransform.anchorMax = anchorPoint;
      highlight.rectTransform.pivot = anchorPoint;
    }
  }

  public void Increment()
  {
    // Wraps past the last label back to the start; with three labels, 2 becomes 0.
    curPos += 1;

    if (curPos >= posText.Length)
    {
      curPos -= posText.Length;
    }

    ShowCurrent();
  }

  public void SetCurrent(MovieCutPositions target)
  {
    SetCurrent((int)target);
  }

  public void SetCurrent(int target)
  {
    curPos = target;
    
    // Wraps once in each direction: with three labels, -1 becomes 2 and 4 becomes 1.
    if (curPos < 0)
    {
      curPos = Mathf.Clamp(curPos + posText.Length, 0, posText.Length);
    }
    
    if (curPos >= posText.Length)
    {
      curPos = Mathf.Clamp(curPos - posText.Length, 0, posText.Length);
    }

    ShowCurrent();
  }
}

[System.Serializable]
public class MovieEditorPlayListUIComponents
{
  public Image frame;
  public Image background;
  public RawImage preview;
  public Text transitionText;
  public Text cutPosText;
  [SerializeField] CanvasGroup[] cutPosIcons;
  public Image filmPosBack;
  public Image characterIcon;

  public void SetCutPos(MovieCutPositions target)
  {
    for(int i = 0; i < cutPosIcons.Length; i++)
    {
      if (i == (int)target)
      {
        // The icon at the selected position's index is hidden with alpha 0, and every other icon
        // is shown.
        cutPosIcons[i].alpha = 0;
      }
      else
      {
        cutPosIcons[i].alpha = 1;
      }
    }
  }
}

[System.Serializable]
public class MovieEditorData {
  public int clipPos;
  public int selectedPos;
  public MovieTransitions transition;
  public MovieCutPositions cutPosition;
  public Recording recording;
}

/*
 * Holds the UI pieces of one movie editor clip and drives two small effects on them.
 * SetCutPosition shows or hides marker groups for a cut position, and StartCutPop and
 * StartTransPop play a quick scale pop on the cut and transition icons. Each pop keeps its own
 * coroutine handle, which is stopped before a new one starts, so a repeated trigger restarts the
 * pop instead of stacking two.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MovieEditorClipUIComponents : MonoBehaviour {

    public CanvasGroup clipCanvas;
    public Button clipButton;
    public RawImage clipIcon;
    public Image[] borders;

    public CanvasGroup settingLayer;
    
    [SerializeField]
    CanvasGroup[] cutPositions;
    public Text transition;
    public Text cutText;

    public CanvasGroup playlistPosSection;
    public Text playlistPosText;

    public Image cutIcon;
    public Image transIcon;

    public Image characterIcon;

    IEnumerator cutAnimIEnu;
    IEnumerator transAnimIEnu;

    /// <summary>
    /// The group whose index equals the enum value is hidden and every other group is shown, so
    /// cutPositions must be ordered to match MovieCutPositions.
    /// </summary>
    public void SetCutPosition( MovieCutPositions target)
    {
        for(int iPlace = 0; iPlace < cutPositions.Length; iPlace++)
        {
            if(iPlace == (int)target)
            {
                cutPositions[iPlace].alpha = 0;
            }
            else
            {
                cutPositions[iPlace].alpha = 1;
            }
        }
    }
    
    public void StartCutPop()
    {
        if(cutAnimIEnu != null)
        {
            StopCoroutine(cutAnimIEnu);
            cutAnimIEnu = null;
        }
        if(cutIcon != null)
        {
            cutAnimIEnu = _CutPop();
            StartCoroutine(cutAnimIEnu);
        }
    }

    IEnumerator _CutPop()
    {
        float duration = 0.25f;
        float timer = Time.time + duration;

        while(timer >= Time.time)
        {
            // The fraction is the time elapsed over duration: 0.125 seconds in gives 0.5, which
            // SmoothStep eases to a scale of 1.125.
            cutIcon.rectTransform.localScale = Vector3.one * Mathf.SmoothStep(1f, 1.25f, (Time.time + duration - timer) / duration);
            yield return new WaitForEndOfFrame();
        }

        // Once the quarter second ends, the icon returns to normal size instead of staying near
        // 1.25.
        cutIcon.rectTransform.localScale = Vector3.one;
        cutAnimIEnu = null;
    }

    public void StartTransPop()
    {
        if(transAnimIEnu != null)
        {
            StopCoroutine(transAnimIEnu);
            transAnimIEnu = null;
        }
        if(transIcon != null)
        {
            transAnimIEnu = _TransPop();
            StartCoroutine(transAnimIEnu);
        }
    }

    IEnumerator _TransPop()
    {
        float duration = 0.25f;
        float timer = Time.time + duration;

        while(timer >= Time.time)
        {
            transIcon.rectTransform.localScale = Vector3.one * Mathf.SmoothStep(1f, 1.25f, (Time.time + duration - timer) / duration);
            yield return new WaitForEndOfFrame();
        }

        transIcon.rectTransform.localScale = Vector3.one;
        transAnimIEnu = null;
    }
}

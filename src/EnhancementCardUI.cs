/*
 * Flips a UI card between its back and its face, either at once through SetCardState or animated
 * through ShowBackSide, ShowFaceSide and FlipCard, which run RotateCardTo as a coroutine. The
 * whole card turns about Y: the back shows at 0 degrees and the face at 180. The two child canvas
 * groups are swapped by alpha as the angle crosses each quarter turn. showingFace records the side
 * being aimed for, and _animIEnu holds the running rotation, which each entry point stops before
 * starting another. Start caches the card's components, so the state methods need it to have run
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dollhouse.AI;

public class EnhancementCardUI : MonoBehaviour 
{
    [HideInInspector]
    public CanvasGroup cardGroup;
    RectTransform cardTransform;

    [SerializeField]
    CanvasGroup faceGroup;
    [SerializeField]
    CanvasGroup backGroup;

    public UnityEngine.UI.Image backImage;
    public UnityEngine.UI.Image faceImage;

    public UnityEngine.UI.Text header;
    public UnityEngine.UI.Text footer;

    [HideInInspector]
    public MonsterScareType type;

    bool showingFace = false;

    public IEnumerator _animIEnu;

    float rotationSpeed = 360;

	// Use this for initialization
	void Start () 
    {
        cardGroup = GetComponent<CanvasGroup>();
        cardTransform = GetComponent<RectTransform>();

        if(backGroup != null)
        {
            backGroup.GetComponent<Transform>().localEulerAngles = Vector3.zero;
        }
        if(faceGroup != null)
        {
            // The face child is pre-turned 180 degrees so that, once the card itself is at 180,
            // the two turns cancel and the face reads the right way round.
            faceGroup.GetComponent<Transform>().localEulerAngles = new Vector3(0, 180, 0);
        }
        if(_animIEnu != null)
        {
            StopCoroutine(_animIEnu); 
            _animIEnu = null;
        }
        SetCardState(false);
	}

    #region Animate Card
    /// <summary>
    /// Simple Set Card State
    /// </summary>
    public void SetCardState(bool isFace)
    {
        showingFace = isFace;

        if(_animIEnu != null)
        {
            StopCoroutine(_animIEnu);
            _animIEnu = null;
        }

        if(showingFace)
        {
            if(backGroup != null)
            {
                backGroup.alpha = 0;
            }
            if(faceGroup != null)
            {
                faceGroup.alpha = 1;
            }
            cardTransform.localEulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            if(backGroup != null)
            {
                backGroup.alpha = 1;
            }
            if(faceGroup != null)
            {
                faceGroup.alpha = 0;
            }
            cardTransform.localEulerAngles = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Switch from Front &lt;&gt; Back
    /// </summary>
    public void FlipCard()
    {
        if(showingFace)
        {
            ShowBackSide();
        }
        else
        {
            ShowFaceSide();
        }
    }

    /// <summary>
    /// Show the Back of the Card
    /// </summary>
    public void ShowBackSide(float targetRotate = 0)
    {
        // Does nothing if the back is already the target, so repeated calls don't restart the
        // turn.
        if(showingFace)
        {
            showingFace = false;
            if(_animIEnu != null)
            {
                StopCoroutine(_animIEnu);
            }
            _animIEnu = RotateCardTo(targetRotate);
            StartCoroutine(_animIEnu);
        }
    }

    /// <summary>
    /// Show the Front of the Card
    /// </summary>
    public void ShowFaceSide(float targetRotate = 180)
    {
        if(!showingFace)
        {
            showingFace = true;
            if(_animIEnu != null)
            {
                StopCoroutine(_animIEnu);
            }
            _animIEnu = RotateCardTo(targetRotate);
            StartCoroutine(_animIEnu);
        }
    }

    /// <summary>
    /// Rotate the Card Around Itself
    /// </summary>
    public IEnumerator RotateCardTo(float targetRotation)
    {
        // Starts from the current world Y angle; at a rotationSpeed of 360, a turn from 0 to 180
        // takes half a second.
        float curPos = cardTransform.eulerAngles.y;
        int mod = 0;
        Vector3 angle = new Vector3(0, curPos, 0);

        float gainAmt = 0;
        float gainDir = 1;

        // gainDir picks the direction: going from 180 toward 0 it is -1, and going from 0 toward
        // 180 it stays +1.
        if(targetRotation < curPos)
        {
            gainDir = -1;
        }

        while((gainDir > 0 && angle.y < targetRotation) || (gainDir < 0 && angle.y > targetRotation))
        {
            gainAmt = rotationSpeed * Time.deltaTime;
            // The step is clamped to the remaining gap, so the angle never passes the target.
            angle.y += gainDir * Mathf.Min(gainAmt, Mathf.Abs(targetRotation - angle.y));

            cardTransform.localEulerAngles = angle;
            // mod is the quarter turn the angle sits in. An angle of 45 gives 0 and 300 gives 3,
            // and both show the back; 100 and 200 give 1 and 2 and show the face.
            mod = Mathf.FloorToInt(angle.y / 90f) % 4;
            if(mod == 0 || mod == 3)
            {
                if(backGroup != null)
                {
                    if(backGroup.alpha != 1)
                    {
                        backGroup.alpha = 1;
                    }
                }
                if(faceGroup != null)
                {
                    if(faceGroup.alpha != 0)
                    {
                        faceGroup.alpha = 0;
                    }
                }
            }
            else
            {
                if(backGroup != null)
                {
                    if(backGroup.alpha != 0)
                    {
                        backGroup.alpha = 0;
                    }
                }
                if(faceGroup != null)
                {
                    if(faceGroup.alpha != 1)
                    {
                        faceGroup.alpha = 1;
                    }
                }
            }

            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact target and clears _animIEnu so the next flip starts from a clean
        // state.
        angle.y = targetRotation;
        cardTransform.localEulerAngles = angle;
        _animIEnu = null;
    }
    #endregion

}

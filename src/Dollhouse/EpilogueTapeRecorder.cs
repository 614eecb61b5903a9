/*
 * Drives an interactable tape recorder. Focus shows a hint and fades the emission of each child
 * renderer up, and Unfocus hides the hint and fades it down. The first interaction passes the
 * player entity and this transform to the parent DetectiveOfficeController's epilogue sequence.
 * Focus and Unfocus share one coroutine slot, so a new fade stops the running one and continues
 * from the current emission value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Dollhouse;

namespace Dollhouse
{
public class EpilogueTapeRecorder : MonoBehaviour
{
    [SerializeField, Range(0.0f, 1.0f)]
    float minGlowVal, maxGlowVal = 0.5f;

    bool isPulsing = false;
    float curEmission = 0.0f;

    bool isPlaying = false;

    List<Renderer> childRenderers = new List<Renderer>();

    IEnumerator _lerpIenu;

    // Start is called before the first frame update
    void Start()
    {
        childRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
    }

    public void Interact(BoltEntity playerEntity)
    {
        // isPlaying is not reset in this class, so later interactions only hide the hint line.
        if(!isPlaying)
        {
            isPlaying = true;
            // Requires a DetectiveOfficeController on this object or one of its parents.
            DetectiveOfficeController spawnedOffice = transform.GetComponentInParent<DetectiveOfficeController>();
            spawnedOffice.DoEpilogueTapeSequence(playerEntity, transform);
        }

        DollhouseAPI.Instance.UI.hudDisplay.HideMessageHintLine();
    }

    public void Focus()
    {
        DollhouseAPI.Instance.UI.hudDisplay.ShowMessageHint("obgfinish");

        if(_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }

        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }

    public void Unfocus()
    {
        DollhouseAPI.Instance.UI.hudDisplay.HideMessageHintLine();

        if (_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }

        _lerpIenu = LerpMeshEmission(minGlowVal);
        StartCoroutine(_lerpIenu);
    }

    IEnumerator LerpMeshEmission(float lerpTarget)
    {
        while(Mathf.Abs(lerpTarget - curEmission) > .01f)
        {
            // Each frame closes deltaTime × 5 of the remaining gap; at 60 fps that is about 8%.
            // From 0 toward 0.5 the loop ends within 0.01 of the target, and the value then snaps
            // to it.
            curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5.0f);
            foreach(Renderer rend in childRenderers)
            {
                // Renderer.material gives each renderer its own material instance, so the shared
                // material asset is left untouched.
                rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            }

            yield return new WaitForEndOfFrame();
        }

        curEmission = lerpTarget;
        foreach (Renderer rend in childRenderers)
        {
            rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
        }

        // Clearing the slot lets the next Focus or Unfocus skip StopCoroutine when no fade is
        // running.
        _lerpIenu = null;
    }
}
}

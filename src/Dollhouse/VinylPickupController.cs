/*
 * Handles a vinyl pickup: it glows while focused, and when collected it unlocks a vinyl record by
 * its id. Setup gives it the id; Start collects the child renderers and colliders, which Hide and
 * Show switch and the glow coroutine tints. Focus and Unfocus each replace the running emission
 * coroutine, easing toward maxGlowVal or minGlowVal. Interact gives experience, unlocks the vinyl
 * and destroys the object, and plays feedback only for the entity that has control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.Mapgen;

namespace Dollhouse {

public class VinylPickupController : MonoBehaviour
{
    [SerializeField]
    [Range(0f, 1f)]
    private float minGlowVal;

    [SerializeField]
    [Range(0f, 1f)]
    private float maxGlowVal = 0.5f;

    [SerializeField]
    private Color glowColor;

    private DollhouseAPI _api;

    /// <summary>
    /// Makes Interact act once; a second call before destruction takes effect returns straight
    /// away.
    /// </summary>
    private bool pickedUp = false;

    private List<Renderer> childRenderers = new List<Renderer>();
    private List<Collider> childColliders = new List<Collider>();

    private IEnumerator _lerpIenu;

    /// <summary>
    /// Shared by the Focus and Unfocus lerps, so a reversed lerp continues from the level where the
    /// other one stopped.
    /// </summary>
    private float curEmission = 0.1f;

    /// <summary>
    /// Empty until Setup is called; Interact passes it to UnlockVinyl unchanged.
    /// </summary>
    private string id = string.Empty;

    private void Start ()
    {
        _api = DollhouseAPI.Instance;
        childRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
        childColliders = new List<Collider>(GetComponentsInChildren<Collider>());
    }

    public void Setup (string id)
    {
        this.id = id;
    }

    public void Interact (BoltEntity playerEntity)
    {
        if (pickedUp){ return; }

        if (playerEntity.hasControl)
        {
            _api.interactionController.PlayPickupSound(PickupType.Vinyl);
            _api.UI.hudDisplay.HideMessageHintLine();
            _api.tutorialManager.PlayTargetInteractMessage("vinyl");
        }

        // Experience and the unlock apply whichever entity interacts; only the sound, hint and
        // tutorial message need control.
        pickedUp = true;

        _api.statsManager.AddToExp(40);

        _api.vinylPlayer.UnlockVinyl(id);
        
        Destroy(gameObject);
    }

    public void Focus ()
    {
        _api.UI.hudDisplay.ShowMessageHint("vinylFocus");

        if (_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }
        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }
    public void Unfocus ()
    {
        _api.UI.hudDisplay.HideMessageHintLine();

        if (_lerpIenu != null)
        {
            StopCoroutine(_lerpIenu);
        }
        _lerpIenu = LerpMeshEmission(minGlowVal);
        StartCoroutine(_lerpIenu);
    }

    public void Hide ()
    {
        foreach(Renderer rend in childRenderers)
        {
            rend.enabled = false;
        }
        foreach(Collider col in childColliders)
        {
            col.enabled = false;
        }

        // Searches inactive objects too, so Show can find the outline again after Hide has
        // deactivated it.
        OutlineController outline = GetComponentInChildren<OutlineController>(true);

        if (outline)
        {
            outline.gameObject.SetActive(false);
        }
    }
    public void Show ()
    {
        foreach(Renderer rend in childRenderers)
        {
            rend.enabled = true;
        }
        foreach(Collider col in childColliders)
        {
            col.enabled = true;
        }

        OutlineController outline = GetComponentInChildren<OutlineController>(true);

        if (outline)
        {
            outline.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Each frame moves curEmission by deltaTime × 5 of the remaining distance. At 60 fps, going
    /// from 0.1 toward 0.5 first adds 0.4 × 0.083 ≈ 0.033. Once it is within 0.01 of the target it
    /// snaps to the target and writes the final colour.
    /// </summary>
    private IEnumerator LerpMeshEmission (float lerpTarget)
    {
        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
        {
            curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);

            foreach (Renderer rend in childRenderers)
            {
                rend.material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
            }

            yield return new WaitForEndOfFrame();
        }

        curEmission = lerpTarget;

        foreach (Renderer rend in childRenderers)
        {
            rend.material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
        }

        _lerpIenu = null;
        yield break;
    }
}

}

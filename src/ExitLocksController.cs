/*
 * Removes the chainParent object in a timed sequence. Start collects the child renderers not
 * tagged MeshException and sorts them nearest first from distanceReference. RemoveAllChains runs a
 * one-time coroutine that lets the Animator play for 1.5 s, then ramps each renderer's _Cutoff
 * from 0 to 1 in a staggered order over 2.5 s, waits 0.5 s and destroys chainParent. In both timed
 * phases the Animator is disabled while the game is globally paused. PickedUpMasterKey separately
 * sets CanOpen and shows the master key on the HUD.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ExitLocksController : MonoBehaviour
{

    [SerializeField]
    private Transform chainParent;

    [SerializeField]
    private Transform distanceReference;

    /// <summary>
    /// Set to true only by PickedUpMasterKey; nothing here resets it.
    /// </summary>
    private bool _canOpen = false;
    public bool CanOpen
    {
        get { return _canOpen; }
    }

    /// <summary>
    /// Largest distance from distanceReference among the collected renderers, found in Start.
    /// </summary>
    private float maxDist = 0;

    DollhouseAPI _api;
    private Animator _anim;
    private bool hasRemoved = false;
    private List<Renderer> fadeRenderers = new List<Renderer>();

    void Start()
    {
        _api = DollhouseAPI.Instance;
        _anim = GetComponent<Animator>();

        Renderer[] rens = GetComponentsInChildren<Renderer>();
        for (int r = 0; r < rens.Length; r++)
        {
            // check for exception
            if (rens[r].gameObject.tag == "MeshException") continue;

            fadeRenderers.Add(rens[r]);
            float curDist = Vector3.Distance(rens[r].transform.position, distanceReference.position);
            if (curDist > maxDist)
            {
                maxDist = curDist;
            }
        }
        // Ascending distance, so the nearest renderer starts its cutoff ramp first in
        // AnimateChains.
        fadeRenderers.Sort((a, b) => { return Vector3.Distance(distanceReference.position, a.transform.position).CompareTo(Vector3.Distance(distanceReference.position, b.transform.position)); });
    }

    public void RemoveAllChains()
    {
        // hasRemoved is set in the coroutine's first step, which Unity runs before StartCoroutine
        // returns, so repeated calls start one sequence.
        if (hasRemoved) return;
        StartCoroutine(AnimateChains());
    }
    public IEnumerator AnimateChains()
    {
        hasRemoved = true;

        if (_anim)
        {
            _anim.enabled = true;
        }
        float animDuration = 1.5f;
        float startTime = Time.time;
        // Ends 1.5 s of Time.time after the start whether or not the game is paused; pausing only
        // halts the Animator.
        while (Time.time - startTime < animDuration)
        {
            // These paths check _anim the same way as above.
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                if (_anim && _anim.enabled)
                {
                    _anim.enabled = false;
                }
                yield return new WaitForEndOfFrame();
            }
            else
            {
                if (_anim && !_anim.enabled)
                {
                    _anim.enabled = true;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        // A property block sets _Cutoff per renderer without creating material copies.
        // GetPropertyBlock first keeps any other overrides already on the renderer.
        MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

        float partAnimDur = 0.25f;
        animDuration = 2.5f;
        startTime = Time.time;
        while (Time.time - startTime < animDuration)
        {
            if (_api.enableGlobalPausing && _api.localPlayer.paused)
            {
                if (_anim && _anim.enabled)
                {
                    _anim.enabled = false;
                }
                yield return new WaitForEndOfFrame();
            }
            else
            {
                if (_anim && !_anim.enabled)
                {
                    _anim.enabled = true;
                }
                for (int i = 0; i < fadeRenderers.Count; i++)
                {
                    // Starts are spread over 2.25 s. With 10 renderers, renderer 4 starts at 0.9 s
                    // and reaches 1 at 1.15 s, and renderer 9 finishes at 2.275 s, inside the 2.5
                    // s loop.
                    float partStartTime = startTime + (animDuration - partAnimDur) * ((float)i / (float)fadeRenderers.Count);
                    float partAnimTime = Mathf.Clamp01((Time.time - partStartTime) / partAnimDur);

                    fadeRenderers[i].GetPropertyBlock(_propBlock);
                    _propBlock.SetFloat("_Cutoff", partAnimTime);
                    fadeRenderers[i].SetPropertyBlock(_propBlock);
                }
                yield return new WaitForEndOfFrame();
            }
        }

        yield return new WaitForSeconds(0.5f);

        Destroy(chainParent.gameObject);
    }

    public void PickedUpMasterKey()
    {
        _canOpen = true;
        // The flag passed to ShowMasterKey follows mapgen.isStartingChapter.
        if (_api.mapgen.isStartingChapter)
        {
            _api.UI.hudDisplay.ShowMasterKey(true);
        }
        else
        {
            _api.UI.hudDisplay.ShowMasterKey(false);
        }
    }
}

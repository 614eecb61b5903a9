/*
 * Makes a clock usable only while its puzzle runs: StartPuzzle puts the renderer on the
 * Interactive layer and activates the object, and EndPuzzle restores the Default layer, resets the
 * emission and deactivates it. Interact runs whatever callback SetInteraction stored, and focus
 * changes fade the renderer's emission up or down, one fade coroutine at a time.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;

public class LobbyClockInteract : MonoBehaviour {
	private DollhouseAPI _api;
    private System.Action InteractCallback;

	[SerializeField]
	[Range(0, 1)] private float minGlowVal;
    [SerializeField][FormerlySerializedAs("renderer")]
    private Renderer clockRenderer;

	[Header("Focus")]
	[SerializeField]
	[Range(0, 1)] private float maxGlowVal = 0.25f;
	private float curEmission;
	private IEnumerator _lerpIenu;

	void Start() {
        if (_api == null)
        {
            _api = Singleton<DollhouseAPI>.Instance;
        }

		// Starts switched off; StartPuzzle must be called before the clock can be focused or used.
		clockRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        gameObject.SetActive(false);    //off to begin
	}

    public void SetInteraction(System.Action fcn)
    {
        InteractCallback = fcn;
    }

    public void StartPuzzle()
    {
        clockRenderer.gameObject.layer = LayerMask.NameToLayer("Interactive");
        gameObject.SetActive(true);
    }

    public void EndPuzzle()
    {
        clockRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        if(clockRenderer)
        {
            // Assigning through material gives this renderer its own material instance, so other
            // renderers sharing the asset keep their emission.
            clockRenderer.material.SetColor("_EmissionColor",Color.white * minGlowVal);
        }
        gameObject.SetActive(false);
    }

    public void Interact() {
        // With no callback set, interacting does nothing.
        if(InteractCallback != null)
        {
            InteractCallback();
        } 
    }

    public void Focus() {
		_api.UI.hudDisplay.ShowMessageHint("clockpuzzle");

		if(_lerpIenu != null) {	StopCoroutine(_lerpIenu); }
		_lerpIenu = LerpMeshEmission(maxGlowVal);
		StartCoroutine(_lerpIenu);
	}

	public void Unfocus() {
		_api.UI.hudDisplay.HideMessageHintLine();

		if(_lerpIenu != null) {	StopCoroutine(_lerpIenu);	}
		_lerpIenu = LerpMeshEmission(minGlowVal);
		StartCoroutine(_lerpIenu);
	}

	private IEnumerator LerpMeshEmission(float lerpTarget)
	{
		Renderer rend = clockRenderer;
        // The gap to the target shrinks by a factor of deltaTime*5 each frame until under 0.01,
        // then the value snaps to the target.
        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
        {
			curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5);
			if(rend) { rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission)); }
			yield return new WaitForEndOfFrame();
        }
		curEmission = lerpTarget;
		if(rend) { rend.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission)); }
        _lerpIenu = null;
	}
}

/*
 * Marks a film-set camera prop as usable or not by moving it and its renderer children between the
 * Default and Interactive layers. Interact is forwarded to a callback that FilmsetPuzzleChecker
 * supplies. Focus and Unfocus show or hide a hint and fade the renderers' emission, tinted by
 * glowCol, between two glow levels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FilmsetCameraPuzzle : MonoBehaviour
{
	private DollhouseAPI _api = null;

	[SerializeField]
	[Range(0.0f, 1.0f)]
	private float minGlowVal = 0.1f;
	[SerializeField]
	[Range(0.0f, 1.0f)]
	private float maxGlowVal = 0.4f;
	[SerializeField]
	private Color glowCol = Color.white;
	private float curEmission = 0.0f;

	private Renderer[] targetCamRenderers = null;

	public System.Action interactFcn; // set by FilmsetPuzzleChecker

	void Start()
	{
		_api = Singleton<DollhouseAPI>.Instance;
		// The prop starts on Default; EnableCamera switches it to Interactive.
		this.gameObject.layer = LayerMask.NameToLayer("Default");
		targetCamRenderers = this.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in targetCamRenderers)
		{
			r.gameObject.layer = LayerMask.NameToLayer("Default");
		}
	}

	public void EnableCamera()
	{
		this.gameObject.layer = LayerMask.NameToLayer("Interactive");
		// Renderers are fetched again so children added since Start are included, and the cached
		// list used by the glow follows.
		targetCamRenderers = this.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in targetCamRenderers)
		{
			r.gameObject.layer = LayerMask.NameToLayer("Interactive");
		}
	}

	public void DisableCamera()
	{
		this.gameObject.layer = LayerMask.NameToLayer("Default");
		targetCamRenderers = this.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in targetCamRenderers)
		{
			r.gameObject.layer = LayerMask.NameToLayer("Default");
		}
	}

	public void Interact()
	{
		// With no callback, Interact does nothing.
		if (interactFcn != null)
		{
			interactFcn();
		}
	}

	private IEnumerator _lerpIenu = null;
	public void Focus()
	{
		_api.UI.hudDisplay.ShowMessageHint("puzintfilmset");
		if (_lerpIenu != null)
		{
			StopCoroutine(_lerpIenu);
		}
		_lerpIenu = LerpMeshEmission(maxGlowVal);
		StartCoroutine(_lerpIenu);
	}

	public void Unfocus()
	{
		_api.UI.hudDisplay.HideMessageHintLine();
		if (_lerpIenu != null)
		{
			StopCoroutine(_lerpIenu);
		}
		_lerpIenu = LerpMeshEmission(minGlowVal);
		StartCoroutine(_lerpIenu);
	}

	/// <summary>
	/// Same curve as the other glow fades: each frame closes 5 × deltaTime of the gap, stops within
	/// 0.01, then snaps to the target. It uses the renderer list from the last Start, EnableCamera
	/// or DisableCamera.
	/// </summary>
	IEnumerator LerpMeshEmission(float lerpTarget)
	{
		while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
		{
			curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5.0f);
			foreach (Renderer r in targetCamRenderers)
			{
				r.material.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
			}
			yield return new WaitForEndOfFrame();
		}

		curEmission = lerpTarget;
		foreach (Renderer r in targetCamRenderers)
		{
			r.material.SetColor("_EmissionColor", glowCol * Mathf.LinearToGammaSpace(curEmission));
		}

		_lerpIenu = null;
	}
}

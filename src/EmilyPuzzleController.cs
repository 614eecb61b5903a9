/*
 * Drives a single-player figure that the player either interacts with or walks into. Interact
 * completes it quietly; touching it also flashes the lens, hurts the player and, outside Adventure
 * playthroughs, plays a scare and starts a chase. Either way the HUD objective at its position is
 * removed and the object hides itself. Focus and Unfocus fade the child renderers' emission toward
 * the max or min glow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EmilyPuzzleController : MonoBehaviour
{
	private DollhouseAPI _api = null;
	
	public bool complete = false;

	[SerializeField]
	[Range(0.0f, 1.0f)]
	private float minGlowVal = 0.0f;
	[Header("Focus")]
	[SerializeField]
	[Range(0.0f, 1.0f)]
	private float maxGlowVal = 0.25f;

	private float curEmission = 0.0f;

	[SerializeField] private GameObject finishedPuzzleEffect = null;
	[SerializeField] private AudioClip scareClip = null;

	private IEnumerator _lerpIenu = null;

	private void Start()
	{
		if (_api == null)
		{
			_api = Singleton<DollhouseAPI>.Instance;
		}

		if (!_api.gameManager.IsSinglePlayer)
		{
			// Destroy takes effect after this frame, so the collider setup below still runs.
			Destroy(this.gameObject);
		}

		// Every child collider becomes a trigger, so the player passes through and OnTriggerEnter
		// fires.
		Collider[] cols = this.GetComponentsInChildren<Collider>();
		foreach (Collider col in cols)
		{
			col.isTrigger = true;
		}
	}

	public void HideEmily()
	{
		this.gameObject.SetActive(false);
	}

	public void StartPuzzle()
	{
		// Re-arms it as incomplete; complete is the flag other code reads.
		complete = false;
		this.gameObject.SetActive(true);
	}

	public void Interact()
	{
		complete = true;
		_api.UI.hudDisplay.RemoveTargetPuzzleObjective(this.transform.position);
		this.gameObject.SetActive(false);
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
		{
			complete = true;
			_api.UI.hudDisplay.RemoveTargetPuzzleObjective(this.transform.position);
			_api.swarmManager.lensDamage.Flash(0.1f, 1.0f, 1.0f, 1.0f);
			var p = _api.localPlayerEntity.GetComponent<Dollhouse.PlayerController.PlayerController>();
			// Deals 0.5 damage with a zero direction vector.
			p.StruckByAmount(0.5f, Vector3.zero, true);
			if (_api.progressData.playthroughType != Dollhouse.PlaythroughType.Adventure)
			{
				if (scareClip)
				{
					_api.sfx.PlayClip(scareClip);
				}

				_api.scaresManager.StartChase(false, false);
			}

			if (finishedPuzzleEffect != null)
			{
				GameObject gobj = Instantiate(finishedPuzzleEffect);
				gobj.transform.position = this.transform.position;
			}
			this.gameObject.SetActive(false);
		}
	}

	public void Focus()
	{
		_api.UI.hudDisplay.ShowMessageHint("emilypuzzle");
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
	/// Each frame moves the glow 5 × deltaTime of the remaining gap toward the target; at 60 fps
	/// that is about 8%, so going from 0 to 0.25 takes roughly 37 frames before the 0.01 cutoff
	/// snaps it. Using .material gives each renderer its own material copy.
	/// </summary>
	IEnumerator LerpMeshEmission(float lerpTarget)
	{
		Renderer[] childRenderers = this.gameObject.GetComponentsInChildren<Renderer>();
		while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
		{
			curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5.0f);
			foreach (Renderer r in childRenderers)
			{
				r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
			}
			yield return new WaitForEndOfFrame();
		}

		curEmission = lerpTarget;
		foreach (Renderer r in childRenderers)
		{
			r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
		}

		// Clearing the handle tells Focus and Unfocus that no fade is running.
		_lerpIenu = null;
	}
}

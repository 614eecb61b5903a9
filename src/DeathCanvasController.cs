using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Dollhouse;
using JetBrains.Annotations;
using UnityEngine.EventSystems;

/// <summary>
/// Registers with the API, starts hidden, and is shown by ShowDeathCanvas.
/// </summary>
public class DeathCanvasController : MonoBehaviour
{
	#region PRIVATE FIELDS
	DollhouseAPI _api;

	[SerializeField] CanvasGroup deathCanvas;
	[SerializeField] Button firstButton;
	#endregion
	#region SETTINGS
	[SerializeField] float deathCanvasFadeDuration = 0.5f;
	#endregion
	#region COROUTINE HANDLERS
	IEnumerator deathFadeIEnu;
	#endregion

	private void Start()
	{
		//Get References
		if (_api == null)
		{
			_api = Singleton<DollhouseAPI>.Instance;
		}

		// Registered before deactivation, since Start only runs while the object is active.
		_api.UI.deathUI = this;
		//Start hidden to begin
		if (deathCanvas != null)
		{
			deathCanvas.alpha = 0.0f;
			deathCanvas.interactable = false;
			deathCanvas.blocksRaycasts = false;
		}

		//Stop coroutines if they are running
		if (deathFadeIEnu != null)
		{
			StopCoroutine(deathFadeIEnu);
			deathFadeIEnu = null;
		}
		// Stays inactive until ShowDeathCanvas re-enables it.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Display the Death panel and fade it in
	/// </summary>
	public void ShowDeathCanvas()
	{
		// Activate first: coroutines cannot start on an inactive object.
		gameObject.SetActive(true);
		//Start fading in the canvas
		//Stop canvas fade if it is still running
		if (deathFadeIEnu != null)
		{
			StopCoroutine(deathFadeIEnu);
		}

		// Restarts the reveal if it is shown again mid-wait.
		deathFadeIEnu = _DeathCanvasFadeIn();
		StartCoroutine(deathFadeIEnu);
	}

	public void HideDeathCanvas()
	{
		if (deathCanvas != null)
		{
			deathCanvas.alpha = 0.0f;
			deathCanvas.interactable = false;
			deathCanvas.blocksRaycasts = false;
		}

		gameObject.SetActive(false);
	}

	#region DEATH CANVAS
	/// <summary>
	/// Coroutine for revealing the death canvas
	/// </summary>
	IEnumerator _DeathCanvasFadeIn()
	{
		//Reveal canvas
		if (deathCanvas != null)
		{
			//Make sure the canvas is locked and made interactable
			deathCanvas.interactable = true;
			// Buttons take input during the wait, while alpha is still 0.
			deathCanvas.blocksRaycasts = true;
			//Select first button
			firstButton.Select();
			//Wait for the fade duration before showing its canvas group
			float _timer = Time.time + deathCanvasFadeDuration;
			// Alpha jumps to 1 once the wait ends, 0.5 seconds by default.
			while (_timer >= Time.time)
			{
				YieldInstruction wait = new WaitForEndOfFrame();
				yield return wait;
			}
			deathCanvas.alpha = 1.0f;
		}

		// Marks the reveal as finished.
		deathFadeIEnu = null;
	}
	#endregion

	#region BUTTONS
	public void RetryButtonPress()
	{
		// Leaves the death menu state before restarting.
		_api.localPlayer.StopInGameMenu(GameState.DeathUI);
		_api.gameManager.ForceRestart();
	}

	public void GiveUpButtonPress()
	{
		_api.localPlayer.StopInGameMenu(GameState.DeathUI);
		_api.gameManager.OnWinLevel();
	}
	#endregion
	#region SELECTION HANDLERS
	/// <summary>
	/// Select a UI object
	/// </summary>
	void SelectObject([NotNull] Selectable target)
	{
		if (target != null)
		{
			StartCoroutine(_SelectObject(target));
		}
	}

	IEnumerator _SelectObject([NotNull] Selectable target)
	{
		//Deselect all buttons so they don't highlight all at once
		EventSystem.current.SetSelectedGameObject(null);
		//Wait until end of frame as sometimes it makes the highlight persist
		yield return new WaitForEndOfFrame();
		//Select the current target button
		target.Select();
	}

	/// <summary>
	/// Select the element the user is hovering over
	/// </summary>
	public void SelectOnHover(BaseEventData input)
	{
		// Expects pointer event data; any other event type makes this cast throw.
		PointerEventData cast = (PointerEventData)input;
		Button convert = cast.pointerEnter.GetComponent<Button>();
		// Hovering over a non-button does nothing.
		if (convert)
		{
			SelectObject(convert);
		}
	}

	#endregion
}

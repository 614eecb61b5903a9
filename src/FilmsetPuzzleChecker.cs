/*
 * Checks one film-set photo target. Interacting with its camera prop starts a five-second
 * countdown. When the countdown ends, the photo succeeds only if the player, standing in this
 * object's trigger, has the prop near the screen centre and visible. Success marks the target
 * complete, disables the prop, clears its HUD objective and hides the object; failure lets the
 * player press again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FilmsetPuzzleChecker : MonoBehaviour
{
	private DollhouseAPI _api = null;

	public int id;

	[SerializeField] private GameObject targetCameraPos = null;
	private FilmsetCameraPuzzle filmCam = null;
	public Texture stillPicture = null;

	[SerializeField] private AudioClip photoTakenAudio = null;
	[SerializeField] private AudioClip photoTakenFailAudio = null;
	[SerializeField] private AudioClip photoCountAudio = null;

	public bool complete = false;
	public bool isPuzzle = false;
	/// <summary>
	/// Checkers not chosen as puzzle count as completed, so FilmsetPuzzle can require every
	/// checker.
	/// </summary>
	public bool isCompleted { get { return (isPuzzle && complete) || !isPuzzle; } }

	private Collider camCol = null;
	private Renderer[] targetCamRenderers = null;
	private bool inPosition = false;

	private IEnumerator counterIEnu = null;
	float countDown = 5.0f;

	void Start()
	{
		if (_api == null)
		{
			_api = Singleton<DollhouseAPI>.Instance;
		}
		filmCam = targetCameraPos.GetComponent<FilmsetCameraPuzzle>();
		if (filmCam != null)
		{
			// Subscribes once per Start; the prop's Interact then runs StartTimer.
			filmCam.interactFcn += StartTimer;
		}
		camCol = targetCameraPos.GetComponent<Collider>();
		complete = false;
		if (counterIEnu != null)
		{
			StopCoroutine(counterIEnu);
			counterIEnu = null;
		}
		inPosition = false;
	}

	public Vector3 GetCameraPos()
	{
		return targetCameraPos.transform.position;
	}

	public void StartPuzzle()
	{
		if (isPuzzle)
		{
			this.gameObject.SetActive(true);
			if (filmCam != null)
			{
				filmCam.EnableCamera();
			}
		}
	}

	public void SetIsPuzzle()
	{
		isPuzzle = true;
		complete = false;
	}

	void OnTriggerStay(Collider other)
	{
		if (targetCameraPos != null)
		{
			if (other.tag == "Player")
			{
				// In frame means the prop's viewport point lies in the middle box from 0.35 to
				// 0.65: (0.5, 0.4) passes, (0.7, 0.5) fails. The prop must also pass
				// Helpers.IsVisibleFrom.
				Vector3 vpCoord = _api.localPlayer.playerCam.WorldToViewportPoint(targetCameraPos.transform.position);
				bool inFrame = (vpCoord.x >= 0.35f && vpCoord.x <= 0.65f)
							&& (vpCoord.y >= 0.35f && vpCoord.y <= 0.65f);
				inFrame &= Helpers.IsVisibleFrom(camCol, _api.localPlayer.playerCam);
				inPosition = inFrame;
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "Player")
		{
			// Leaving the trigger clears the flag, so a photo taken from outside the trigger
			// fails.
			inPosition = false;
		}
	}

	private void StartTimer()
	{
		// Presses during a running countdown are ignored.
		if (counterIEnu == null)
		{
			counterIEnu = _StartTimer();
			StartCoroutine(counterIEnu);
		}
	}

	private IEnumerator _StartTimer()
	{
		// Shows the rounded-up seconds left each frame and plays the count sound when that number
		// changes, so typically 5, 4, 3, 2 and 1 each tick once.
		float timer = Time.time + countDown;
		int lastTimer = -1;
		while (timer >= Time.time)
		{
			int curTime = Mathf.CeilToInt(timer - Time.time);
			_api.UI.hudDisplay.ShowMessage(curTime.ToString(), 5.0f);
			if (curTime != lastTimer)
			{
				lastTimer = curTime;
				_api.interactionController.PlayTargetClip(photoCountAudio);
			}
			yield return new WaitForEndOfFrame();
		}

		_api.swarmManager.lensDamage.Flash(0.1f, 1.0f, 1.0f, 1.0f);

		string toShow = string.Empty;
		// Only the position at the moment the countdown ends decides the result.
		if (inPosition)
		{
			_api.interactionController.PlayTargetClip(photoTakenAudio);
			_api.UI.hudDisplay.CleanupMessage();
			CompletePuzzle();
			toShow = _api.local.GetStringValue("puzfilmsetsucces");
			if (toShow == null || toShow == string.Empty)
			{
				toShow = "SUCCESS!";
			}
		}
		else
		{
			_api.interactionController.PlayTargetClip(photoTakenFailAudio);
			toShow = _api.local.GetStringValue("puzfilmsettrayagain");
			if (toShow == null || toShow == string.Empty)
			{
				toShow = "TRY AGAIN";
			}
		}

		_api.UI.hudDisplay.ShowMessage(toShow, 5.0f);

		// Clearing the handle allows a retry after a failed photo.
		counterIEnu = null;
	}

	public void CompletePuzzle()
	{
		// Also called by FilmsetPuzzle when restoring saves; deactivating the object stops further
		// trigger callbacks on it.
		complete = true;
		if (filmCam != null)
		{
			filmCam.DisableCamera();
		}
		_api.UI.hudDisplay.RemoveTargetPuzzleObjective(targetCameraPos.transform.position);
		this.gameObject.SetActive(false);
	}
}

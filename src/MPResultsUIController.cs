/*
 * Runs the end-of-match multiplayer results screen: a timed end-canvas fade with a white flash and
 * looping sound, then a two-page scoreboard that the player can toggle. ShowResultsScreen
 * activates the object, and Reset stops earlier coroutines, rebuilds the data and 3D models, and
 * starts TheEndEffects and TheFlashPlayer side by side. Both run for theEndShowDuration plus twice
 * theEndFadeDuration; the flash then reveals the results canvas and starts ShowingWinner. The
 * winner page shows the top sorted entry's name, stats and character model, and the runner page
 * shows one row per party member with the local player's model. resultsIEnu holds the running page
 * animation and acts as a lock, so DisplayToggle ignores presses until it clears;
 * resultsDisplayState records which page was chosen last.
 */
using System.Collections;
using System.Collections.Generic;
using Bolt;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Start hides the object, so all visible work begins from ShowResultsScreen.
/// </summary>
public class MPResultsUIController : MonoBehaviour
{
	/// <summary>
	/// Outer group that Reset shows and HideResultsScreen hides; the end and results canvases fade
	/// separately inside it.
	/// </summary>
	public CanvasGroup masterCanvas;
	/// <summary>
	/// Fetched in Start; party data, character data, localization, the video clip manager and the
	/// quit events all come through it.
	/// </summary>
	DollhouseAPI _api;
	/// <summary>
	/// Handle to the running TheEndEffects coroutine, kept so Reset can stop it; TheEndEffects
	/// clears it when it finishes.
	/// </summary>
	IEnumerator resultsUIBehaviourIEnu;

	[Header("The End Variables")]
	public CanvasGroup theEndCanvas;
	/// <summary>
	/// Seconds for each of the two fades, in and out, of the end canvas.
	/// </summary>
	public float theEndFadeDuration = 1f;
	/// <summary>
	/// Seconds the end canvas stays fully opaque between its fades; with the defaults of 1 and 5,
	/// the whole sequence and the flash ramp each last 7 seconds.
	/// </summary>
	public float theEndShowDuration = 5f;

	public AudioSource theEndFlashSound;
	public RawImage theEndFlashImage;
	/// <summary>
	/// Seconds the fully white flash stays up after its ramp, before it clears and the winner page
	/// animation begins.
	/// </summary>
	public float theEndFlashMaxDuration = 1f;
	/// <summary>
	/// Clip path passed to the video clip manager's stop call when the flash ends.
	/// </summary>
	[SerializeField] string theFlashPath;

	[Header("Results Variables")]
	public CanvasGroup resultsCanvas;
	public RectTransform backgroundPos;
	/// <summary>
	/// Rows past the party size are kept transparent. The page animations read each row's
	/// wrapperRect and canvas without null checks.
	/// </summary>
	public ResultsDisplayObjects[] resultsDisplays;
	public WinnerResultsDisplayObjects winnerDisplays;
	/// <summary>
	/// Its height is the lowered y position of dropdownIcon, which rests at y 0 when raised.
	/// </summary>
	public RectTransform dropdownIconPos;
	public RectTransform dropdownIcon;
	/// <summary>
	/// Seconds for each slide; every later item in a cascade starts slideCascadeDelay seconds after
	/// the one before it.
	/// </summary>
	public float slideDuration = 1f;
	public float slideCascadeDelay = 0.5f;
	/// <summary>
	/// Shown on the winner page and cleared by colour on the runner page. Index 1 is also disabled
	/// during every page animation, so this array and runnerPageTexts need at least two entries.
	/// </summary>
	public Text[] winnerPageTexts;
	public Text[] runnerPageTexts;
	/// <summary>
	/// Its fill drops from 1 to 0 by a quarter in each of the four phases of a page animation.
	/// </summary>
	public Image toggleButtonLockIcon;

	/// <summary>
	/// Parent for the background scene and both character models; each is placed at its local
	/// origin with zero rotation and unit scale.
	/// </summary>
	[SerializeField] Transform scenePosition;
	[SerializeField] string backgroundScenePrefabLocation;
	/// <summary>
	/// Loaded once and reused across shows until HideResultsScreen destroys it.
	/// </summary>
	GameObject sceneClone;

	/// <summary>
	/// Model of the top-ranked entry's character, shown on the winner page; it is rebuilt on every
	/// show.
	/// </summary>
	GameObject winnerModel;
	/// <summary>
	/// Model of the local player's current character, shown on the runner page; it is rebuilt on
	/// every show.
	/// </summary>
	GameObject playerModel;

	private void Start ()
	{
		_api = Singleton<DollhouseAPI>.Instance;
		// The screen stays hidden until ShowResultsScreen turns it back on.
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Returns the screen to its opening state and starts the intro. Both reset helpers must run
	/// before the coroutines start: TheEndReset stops the old flash coroutine, and ResultsReset
	/// rebuilds the models and row layout that the flash and the winner animation then use.
	/// </summary>
	void Reset()
	{
		if (masterCanvas != null) {
			masterCanvas.alpha = 1f;
			masterCanvas.interactable = true;
			masterCanvas.blocksRaycasts = true;
		}
		if (resultsUIBehaviourIEnu != null) {
			StopCoroutine (resultsUIBehaviourIEnu);
			resultsUIBehaviourIEnu = null;
		}

		TheEndReset ();
		ResultsReset ();

		// The end fade and the flash run in parallel for the same total length, so the flash
		// reaches full white as the end canvas finishes fading out.
		resultsUIBehaviourIEnu = TheEndEffects ();
		StartCoroutine (resultsUIBehaviourIEnu);

		theFlashIEnu = TheFlashPlayer ();
		StartCoroutine (theFlashIEnu);
	}

	public void ShowResultsScreen ()
	{
		// Activation must come first, because Unity cannot start coroutines on an inactive object.
		gameObject.SetActive (true);
		Reset ();
	}

	/// <summary>
	/// Also destroys the scene and models. Deactivating the object stops any coroutines still
	/// running, and the next Reset clears their stale handles.
	/// </summary>
	public void HideResultsScreen ()
	{
		if (masterCanvas != null) {
			masterCanvas.alpha = 0f;
			masterCanvas.interactable = false;
			masterCanvas.blocksRaycasts = false;
		}
		if (sceneClone != null) {
			Destroy (sceneClone);
		}
		if (winnerModel != null) {
			Destroy (winnerModel);
		}
		if (playerModel != null) {
			Destroy (playerModel);
		}
		gameObject.SetActive (false);
	}
		
	public void QuitButtonPressed ()
	{
		// Leaves the in-game menu with the scoreboard state before raising the level quit event.
		_api.localPlayer.StopInGameMenu.Invoke (Dollhouse.GameState.InScoreboard);
		_api.LevelQuitEvent.Invoke ();
	}

	void TheEndReset()
	{
		if (theEndCanvas != null) {
			theEndCanvas.alpha = 0f;
			theEndCanvas.interactable = false;
			theEndCanvas.blocksRaycasts = false;
		}
		if (theEndFlashImage != null) {
			theEndFlashImage.color = Color.clear;
		}
		if (theEndFlashSound != null) {
			// Looping keeps the sound going through the whole flash ramp until TheFlashPlayer
			// stops it.
			theEndFlashSound.loop = true;
			theEndFlashSound.Stop ();
		}
		if (theFlashIEnu != null) {
			StopCoroutine (theFlashIEnu);
			theFlashIEnu = null;
		}
	}

	/// <summary>
	/// Fades the end canvas in, holds it, and fades it out. Because timer starts at start + d,
	/// progress (Time.time + d - timer) / d equals the elapsed seconds divided by d. With d = 1 and
	/// 0.4 s elapsed, SmoothStep gives an alpha of about 0.35.
	/// </summary>
	IEnumerator TheEndEffects()
	{
		float timer = Time.time + theEndFadeDuration;
		while(timer >= Time.time){
			theEndCanvas.alpha = Mathf.SmoothStep (0f, 1f, (Time.time + theEndFadeDuration - timer) / theEndFadeDuration);
			yield return new WaitForEndOfFrame ();
		}
		// The loop exits on the first frame past the deadline, which need not land exactly on 1,
		// so the end value is set explicitly.
		theEndCanvas.alpha = 1f;

		yield return new WaitForSeconds (theEndShowDuration);



		timer = Time.time + theEndFadeDuration;
		while(timer >= Time.time){
			theEndCanvas.alpha = Mathf.SmoothStep (1f, 0f, (Time.time + theEndFadeDuration - timer) / theEndFadeDuration);
			yield return new WaitForEndOfFrame ();
		}
		theEndCanvas.alpha = 0f;

		// Clearing the handle tells Reset there is nothing left to stop.
		resultsUIBehaviourIEnu = null;
	}

	IEnumerator theFlashIEnu;
	/// <summary>
	/// Ramps the white flash image from transparent to opaque over the full end sequence, then
	/// shows the results canvas, holds the white, clears the flash and starts the winner page. With
	/// the defaults, the ramp ends and the results canvas appears at 7 s, and the winner slides
	/// begin at 8 s.
	/// </summary>
	IEnumerator TheFlashPlayer()
	{
		if (theEndFlashSound != null) {
			theEndFlashSound.Play ();
		}

		// Matches the TheEndEffects length: fade in, show, fade out.
		float flashDuration = (theEndShowDuration + 2f * theEndFadeDuration);
		float timer = Time.time + flashDuration;
		// Only the alpha changes; the colour stays white.
		Color tC = Color.white;
		while(timer >= Time.time){
			tC.a = Mathf.SmoothStep (0f, 1f, (Time.time + flashDuration - timer) / flashDuration);
			theEndFlashImage.color = tC;
			yield return new WaitForEndOfFrame ();
		}
		tC.a = 1f;
		theEndFlashImage.color = tC;

		if (resultsCanvas != null) {
			resultsCanvas.alpha = 1f;
			resultsCanvas.interactable = true;
			resultsCanvas.blocksRaycasts = true;
		}

		yield return new WaitForSeconds (theEndFlashMaxDuration);

		theEndFlashImage.color = Color.clear;
		_api.videoClipsManager.StopVideoClip(theFlashPath);
		if (theEndFlashSound != null) {
			theEndFlashSound.Stop ();
		}
		// Stops any page animation already running, so two animations never drive the same rects.
		// Passing false skips the slide-out of the rows, because ResetResultsDisplay left them
		// hidden.
		if (resultsIEnu != null) {
			StopCoroutine (resultsIEnu);
		}
		resultsIEnu = ShowingWinner (false);
		StartCoroutine (resultsIEnu);

		theFlashIEnu = null;
	}

	/// <summary>
	/// Selection happens through _SelectObject, one frame later; a null target is ignored.
	/// </summary>
	void SelectObject(Selectable target)
	{
		if (target != null) {
			StartCoroutine (_SelectObject (target));
		}
	}

	IEnumerator _SelectObject(Selectable target)
	{
		// Clearing the selection and then waiting until the end of the frame lets the event system
		// drop its old selection before the new one is applied.
		EventSystem.current.SetSelectedGameObject (null);
		yield return new WaitForEndOfFrame ();
		target.Select ();
	}

	/// <summary>
	/// Hover handler; the cast assumes pointer event data, and only a Button on the hovered object
	/// is selected.
	/// </summary>
	public void SelectOnHover(BaseEventData input)
	{
		PointerEventData pData = (PointerEventData) input;
		Button target = pData.pointerEnter.GetComponent<Button> ();
		if (target != null) {
			SelectObject (target);
		}
	}

	/// <summary>
	/// 0 while the winner page is current or being shown, 1 for the runner page; DisplayToggle
	/// reads it to pick the other page.
	/// </summary>
	int resultsDisplayState;
	/// <summary>
	/// Count of filled rows, equal to the party size; it decides which rows become visible on the
	/// runner page.
	/// </summary>
	int showLength;
	/// <summary>
	/// Running page animation; while it is non-null, DisplayToggle does nothing.
	/// </summary>
	IEnumerator resultsIEnu;
	/// <summary>
	/// Hides the results canvas and stops any page animation, then rebuilds the data and lays out
	/// the starting pose. SetupAllResults must run before ResetResultsDisplay, which hides the rows
	/// it just made visible and toggles the models it just created.
	/// </summary>
	void ResultsReset()
	{
		if (resultsCanvas != null) {
			resultsCanvas.alpha = 0f;
			resultsCanvas.interactable = false;
			resultsCanvas.blocksRaycasts = false;
		}
		if (resultsIEnu != null) {
			StopCoroutine (resultsIEnu);
			resultsIEnu = null;
		}
		showLength = 0;
		SetupAllResults ();
		ResetResultsDisplay();
	}

	void SetupAllResults()
	{
		// Copies each party member's name, icon, score, cached pickup counts and character choice
		// into a display record.
		List<PartyMemberInfo> pList = _api.multiplayer.GetPartyInfo ();
		ResultsDisplayInfo[] dInfo = new ResultsDisplayInfo[pList.Count];
		for (int i = 0; i < dInfo.Length; i++) {
			dInfo [i] = new ResultsDisplayInfo ();
			dInfo [i].username = pList [i].playerName;
			dInfo [i].icon = pList [i].playerIcon;
			PartyMemberInfo pMInfo = pList [i];
			dInfo [i].score = _api.multiplayer.score (pMInfo);
			dInfo [i].bottle = pMInfo.cachedBottles;
			dInfo [i].chalk = pMInfo.cachedChalk;
			dInfo [i].key = pMInfo.cachedKeys;
			dInfo [i].clue = pMInfo.cachedClues;
			dInfo [i].rec = pMInfo.cachedRecs;
			dInfo [i].characterID = pMInfo.characterID;
			dInfo [i].costumeID = pMInfo.costumeID;
			dInfo[i].isManni = pMInfo.isManni;

		}
		showLength = dInfo.Length;
		// Sorting follows the ordering defined by ResultsDisplayInfo, and whatever lands at index
		// 0 becomes the winner for the name, stats and model below. With an empty party, every row
		// is hidden and no winner model is made.
		System.Array.Sort (dInfo);
			
		// Rows past the party size are made transparent; with three players and five rows, rows 3
		// and 4 get alpha 0.
		for (int i = 0; i < resultsDisplays.Length; i++) {
			if (i < dInfo.Length) {
				resultsDisplays [i].canvas.alpha = 1f;
				resultsDisplays [i].icon.sprite = dInfo [i].icon;
				resultsDisplays [i].username.text = dInfo [i].username;

				resultsDisplays [i].score.text = dInfo [i].score.ToString ();
				resultsDisplays [i].bottle.text = dInfo [i].bottle.ToString ();
				resultsDisplays [i].chalk.text = dInfo [i].chalk.ToString ();
				resultsDisplays [i].key.text = dInfo [i].key.ToString ();
				resultsDisplays [i].rec.text = dInfo [i].rec.ToString ();
				resultsDisplays [i].clue.text = dInfo [i].clue.ToString ();
				resultsDisplays [i].time.text = dInfo [i].time.ToString ();

			} else {
				resultsDisplays [i].canvas.alpha = 0f;
			}
		}

		if (winnerDisplays != null && dInfo.Length > 0) {
			// The name is set only when the winner's characterID indexes a playable character; the
			// localized name is upper-cased, with an empty string as the lookup fallback.
			if (dInfo [0].characterID >= 0 && dInfo [0].characterID < _api.upgradeData.playableCharacters.Count && winnerDisplays.winnerName != null) {
				winnerDisplays.winnerName.text = _api.local.GetStringValue (_api.upgradeData.playableCharacters [dInfo [0].characterID].localNameID, string.Empty).ToUpper();
			}
			if (winnerDisplays.score != null) {
				winnerDisplays.score.text = dInfo[0].score.ToString ();
			}
			if (winnerDisplays.bottle != null) {
				winnerDisplays.bottle.text = dInfo[0].bottle.ToString ();
			}
			if (winnerDisplays.chalk != null) {
				winnerDisplays.chalk.text = dInfo[0].chalk.ToString ();
			}
			if (winnerDisplays.key != null) {
				winnerDisplays.key.text = dInfo[0].key.ToString ();
			}
			if (winnerDisplays.rec != null) {
				winnerDisplays.rec.text = dInfo[0].rec.ToString ();
			}
			if (winnerDisplays.clue != null) {
				winnerDisplays.clue.text = dInfo[0].clue.ToString ();
			}
			if (winnerDisplays.time != null) {
				winnerDisplays.time.text = dInfo[0].time.ToString ();
			}
		}

		GameObject script = null;
		// A destroyed clone compares equal to null in Unity, so after HideResultsScreen this loads
		// the scene again.
		if (sceneClone == null) {
			script = Resources.Load<GameObject> (backgroundScenePrefabLocation);
			if (script != null) {
				sceneClone = (GameObject)Instantiate (script);

				sceneClone.transform.SetParent (scenePosition);
				sceneClone.transform.localPosition = Vector3.zero;
				sceneClone.transform.localEulerAngles = Vector3.zero;
				sceneClone.transform.localScale = Vector3.one;
			}
		}

		// Old models are destroyed before new ones are made, so repeated shows never stack copies
		// at scenePosition.
		if (winnerModel != null) {
			Destroy (winnerModel);
			winnerModel = null;
		}
		if (playerModel != null) {
			Destroy (playerModel);
			playerModel = null;
		}

		if (dInfo.Length > 0) {
			int charID = dInfo [0].characterID;
			// An out-of-range characterID leaves script null, so no winner model is created.
			script = (charID >= 0 && charID < _api.upgradeData.playableCharacters.Count) ? Resources.Load<GameObject> (_api.upgradeData.playableCharacters[charID].mpResultsCharacterModel) : null;
			if (script != null) {
				winnerModel = (GameObject)Instantiate (script);

				winnerModel.transform.SetParent (scenePosition);
				winnerModel.transform.localPosition = Vector3.zero;
				winnerModel.transform.localEulerAngles = Vector3.zero;
				winnerModel.transform.localScale = Vector3.one;
			}
		}

		// The local model comes from the character currently selected in the progress data,
		// independent of the party list.
		script = Resources.Load<GameObject> (_api.upgradeData.playableCharacters[_api.progressData.curCharacterID].mpResultsCharacterModel);
		if (script != null) {
			playerModel = (GameObject)Instantiate (script);

			playerModel.transform.SetParent (scenePosition);
			playerModel.transform.localPosition = Vector3.zero;
			playerModel.transform.localEulerAngles = Vector3.zero;
			playerModel.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Sets the starting pose for ShowingWinner(false). The winner sections are opaque but offset
	/// along x by their own width so they can slide in, the rows are transparent and offset by
	/// their height, and the dropdown icon sits at its lowered position.
	/// </summary>
	public void ResetResultsDisplay()
	{
		resultsDisplayState = 0;
		if (winnerModel != null) {
			winnerModel.SetActive (true);
		}
		if (playerModel != null) {
			playerModel.SetActive (false);
		}

		Vector2 tV2;
		if (winnerDisplays != null) {
			if (winnerDisplays.winnerTitleSection != null) {
				winnerDisplays.winnerTitleSection.alpha = 1f;
				if (winnerDisplays.winnerTitleRect != null) {
					tV2 = winnerDisplays.winnerTitleRect.anchoredPosition;
					tV2.x = winnerDisplays.winnerTitleSection.GetComponent<RectTransform> ().sizeDelta.x;
					winnerDisplays.winnerTitleRect.anchoredPosition = tV2;
				}
			}
			if (winnerDisplays.winnerFooterSection != null) {
				winnerDisplays.winnerFooterSection.alpha = 1f;
				if (winnerDisplays.winnerFooterRect != null) {
					tV2 = winnerDisplays.winnerFooterRect.anchoredPosition;
					tV2.x = winnerDisplays.winnerFooterSection.GetComponent<RectTransform> ().sizeDelta.x;
					winnerDisplays.winnerFooterRect.anchoredPosition = tV2;
				}
			}
			if (winnerDisplays.winnerScoreSection != null) {
				winnerDisplays.winnerScoreSection.alpha = 1f;
				if (winnerDisplays.winnerScoreRect != null) {
					tV2 = winnerDisplays.winnerScoreRect.anchoredPosition;
					tV2.x = winnerDisplays.winnerScoreSection.GetComponent<RectTransform> ().sizeDelta.x;
					winnerDisplays.winnerScoreRect.anchoredPosition = tV2;
				}
			}
		}
		if (resultsDisplays != null) {
			for (int i = 0; i < resultsDisplays.Length; i++) {
				if (resultsDisplays[i].canvas != null) {
					resultsDisplays [i].canvas.alpha = 0f;
					if (resultsDisplays [i].wrapperRect != null) {
						tV2 = resultsDisplays [i].wrapperRect.anchoredPosition;
						// Each wrapper is offset by its row canvas height, the distance the
						// cascades move it.
						tV2.y = resultsDisplays [i].canvas.GetComponent<RectTransform> ().sizeDelta.y;
						resultsDisplays [i].wrapperRect.anchoredPosition = tV2;
					}
				}
			}
		}
		if (dropdownIconPos != null && dropdownIcon != null) {
			tV2 = dropdownIcon.anchoredPosition;
			// Lowered position, from which the last phase of ShowingWinner raises the icon to 0.
			tV2.y = dropdownIconPos.sizeDelta.y;
			dropdownIcon.anchoredPosition = tV2;
		}
		if (winnerPageTexts != null) {
			for (int i = 0; i < winnerPageTexts.Length; i++) {
				winnerPageTexts [i].color = Color.white;
			}
		}
		if (runnerPageTexts != null) {
			for (int i = 0; i < runnerPageTexts.Length; i++) {
				runnerPageTexts [i].color = Color.clear;
			}
		}
	}

	/// <summary>
	/// Button handler. It first snaps to the resting layout of the current page, so each animation
	/// starts from a known layout. State 0 leads to the runner page, and anything else leads back
	/// to the winner page with the row slide-out.
	/// </summary>
	public void DisplayToggle()
	{
		if (resultsIEnu == null) {
			if (resultsDisplayState == 0) {
				SetupWinnerPage ();
				resultsIEnu = ShowingRunner ();
			} else {
				SetupRunnerPage ();
				resultsIEnu = ShowingWinner (true);
			}
			if (resultsIEnu != null) {
				StartCoroutine (resultsIEnu);
			}
		}
	}

	/// <summary>
	/// Resting layout of the winner page: sections opaque at x 0, rows hidden and offset, the
	/// dropdown icon raised at y 0, and the winner model shown. It runs just before ShowingRunner,
	/// whose first phase lowers the icon from 0.
	/// </summary>
	void SetupWinnerPage()
	{
		if (winnerModel != null) {
			winnerModel.SetActive (true);
		}
		if (playerModel != null) {
			playerModel.SetActive (false);
		}

		Vector2 tV2;
		if (winnerDisplays != null) {
			if (winnerDisplays.winnerTitleSection != null) {
				winnerDisplays.winnerTitleSection.alpha = 1f;
			}
			if (winnerDisplays.winnerTitleRect != null) {
				tV2 = winnerDisplays.winnerTitleRect.anchoredPosition;
				tV2.x = 0f;
				winnerDisplays.winnerTitleRect.anchoredPosition = tV2;
			}
			if (winnerDisplays.winnerFooterSection != null) {
				winnerDisplays.winnerFooterSection.alpha = 1f;
			}
			if (winnerDisplays.winnerFooterRect != null) {
				tV2 = winnerDisplays.winnerFooterRect.anchoredPosition;
				tV2.x = 0f;
				winnerDisplays.winnerFooterRect.anchoredPosition = tV2;
			}
			if (winnerDisplays.winnerScoreSection != null) {
				winnerDisplays.winnerScoreSection.alpha = 1f;
			}
			if (winnerDisplays.winnerScoreRect != null) {
				tV2 = winnerDisplays.winnerScoreRect.anchoredPosition;
				tV2.x = 0f;
				winnerDisplays.winnerScoreRect.anchoredPosition = tV2;
			}
		}
		if (resultsDisplays != null) {
			for (int i = 0; i < resultsDisplays.Length; i++) {
				if (resultsDisplays[i].canvas != null) {
					resultsDisplays [i].canvas.alpha = 0f;
					if (resultsDisplays [i].wrapperRect != null) {
						tV2 = resultsDisplays [i].wrapperRect.anchoredPosition;
						tV2.y = resultsDisplays [i].canvas.GetComponent<RectTransform> ().sizeDelta.y;
						resultsDisplays [i].wrapperRect.anchoredPosition = tV2;
					}
				}
			}
		}
		if (dropdownIconPos != null && dropdownIcon != null) {
			tV2 = dropdownIcon.anchoredPosition;
			tV2.y = 0f;
			dropdownIcon.anchoredPosition = tV2;
		}
		if (winnerPageTexts != null) {
			for (int i = 0; i < winnerPageTexts.Length; i++) {
				winnerPageTexts [i].color = Color.white;
			}
		}
		if (runnerPageTexts != null) {
			for (int i = 0; i < runnerPageTexts.Length; i++) {
				runnerPageTexts [i].color = Color.clear;
			}
		}
	}

	/// <summary>
	/// Resting layout of the runner page, the mirror of SetupWinnerPage: the winner sections are
	/// transparent and offset by their width, the first showLength rows are opaque at y 0, and the
	/// local model replaces the winner's.
	/// </summary>
	void SetupRunnerPage()
	{
		if (winnerModel != null) {
			winnerModel.SetActive (false);
		}
		if (playerModel != null) {
			playerModel.SetActive (true);
		}

		Vector2 tV2;
		if (winnerDisplays != null) {
			if (winnerDisplays.winnerTitleSection != null) {
				winnerDisplays.winnerTitleSection.alpha = 0f;
				if (winnerDisplays.winnerTitleRect != null) {
					tV2 = winnerDisplays.winnerTitleRect.anchoredPosition;
					tV2.x = winnerDisplays.winnerTitleSection.GetComponent<RectTransform> ().sizeDelta.x;
					winnerDisplays.winnerTitleRect.anchoredPosition = tV2;
				}
			}
			if (winnerDisplays.winnerFooterSection != null) {
				winnerDisplays.winnerFooterSection.alpha = 0f;
				if (winnerDisplays.winnerFooterRect != null) {
					tV2 = winnerDisplays.winnerFooterRect.anchoredPosition;
					tV2.x = winnerDisplays.winnerFooterSection.GetComponent<RectTransform> ().sizeDelta.x;
					winnerDisplays.winnerFooterRect.anchoredPosition = tV2;
				}
			}
			if (winnerDisplays.winnerScoreSection != null) {
				winnerDisplays.winnerScoreSection.alpha = 0f;
				if (winnerDisplays.winnerScoreRect != null) {
					tV2 = winnerDisplays.winnerScoreRect.anchoredPosition;
					tV2.x = winnerDisplays.winnerScoreSection.GetComponent<RectTransform> ().sizeDelta.x;
					winnerDisplays.winnerScoreRect.anchoredPosition = tV2;
				}
			}
		}
		if (resultsDisplays != null) {
			for (int i = 0; i < resultsDisplays.Length; i++) {
				if (resultsDisplays[i].canvas != null) {
					if (i < showLength) {
						resultsDisplays [i].canvas.alpha = 1f;
					} else {
						resultsDisplays [i].canvas.alpha = 0f;
					}
				}
				if (resultsDisplays [i].wrapperRect != null) {
					tV2 = resultsDisplays [i].wrapperRect.anchoredPosition;
					tV2.y = 0f;
					resultsDisplays [i].wrapperRect.anchoredPosition = tV2;
				}
			}
		}
		if (dropdownIconPos != null && dropdownIcon != null) {
			tV2 = dropdownIcon.anchoredPosition;
			tV2.y = 0f;
			dropdownIcon.anchoredPosition = tV2;
		}
		if (winnerPageTexts != null) {
			for (int i = 0; i < winnerPageTexts.Length; i++) {
				winnerPageTexts [i].color = Color.clear;
			}
		}
		if (runnerPageTexts != null) {
			for (int i = 0; i < runnerPageTexts.Length; i++) {
				runnerPageTexts [i].color = Color.white;
			}
		}
	}

	/// <summary>
	/// Moves to the winner page in up to four phases: lower the icon, slide the rows out, slide the
	/// three winner sections in, and raise the icon. A false argument skips the first two phases,
	/// and the entry from TheFlashPlayer relies on this because ResetResultsDisplay already left
	/// the icon lowered and the rows hidden.
	/// </summary>
	IEnumerator ShowingWinner(bool fromRunning)
	{
		// Set at the start, so the next toggle after this animation goes to the runner page.
		resultsDisplayState = 0;
		float delayTotal = 0f;
		float timer = 0f;
		Vector2 tV2;
		if (fromRunning) {
			timer = Time.time + slideDuration;
			toggleButtonLockIcon.fillAmount = 1f;
			// These stay disabled for the whole animation and are enabled again at its end.
			runnerPageTexts [1].enabled = false;
			winnerPageTexts [1].enabled = false;
			while (timer >= Time.time) {
				tV2 = dropdownIcon.anchoredPosition;
				tV2.y = Mathf.SmoothStep (0f, dropdownIconPos.sizeDelta.y, (Time.time + slideDuration - timer) / slideDuration);
				dropdownIcon.anchoredPosition = tV2;
				toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (1f, 0.75f, (Time.time + slideDuration - timer) / slideDuration);
				yield return new WaitForEndOfFrame ();
			}
			tV2 = dropdownIcon.anchoredPosition;
			tV2.y = dropdownIconPos.sizeDelta.y;
			dropdownIcon.anchoredPosition = tV2;
			toggleButtonLockIcon.fillAmount = 0.75f;

			// Cascades across all rows. Each row's progress is (elapsed - (i - 1) *
			// slideCascadeDelay) / slideDuration, which SmoothStep clamps to 0..1. With values of
			// 1, 0.5 and four rows, delayTotal is 1.5 and the loop runs 2.5 s; row 0 starts
			// halfway and finishes at 0.5 s, and row 3 starts at 1.0 s and finishes at 2.0 s.
			delayTotal = (resultsDisplays.Length - 1) * slideCascadeDelay;
			timer = Time.time + slideDuration + delayTotal;
			while (timer >= Time.time) {
				for (int i = 0; i < resultsDisplays.Length; i++) {
					tV2 = resultsDisplays [i].wrapperRect.anchoredPosition;
					tV2.y = Mathf.SmoothStep (0f, resultsDisplays [i].canvas.GetComponent<RectTransform> ().sizeDelta.y, ((Time.time + slideDuration + delayTotal) - timer - (i - 1) * slideCascadeDelay) / slideDuration);
					resultsDisplays [i].wrapperRect.anchoredPosition = tV2;
				}
				// The fill spans the whole cascade, not a single row.
				toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (0.75f, 0.5f, ((Time.time + slideDuration + delayTotal) - timer) / (slideDuration + delayTotal));
				yield return new WaitForEndOfFrame ();
			}
		}
		// With a false argument, the fill jumps straight here from its previous value.
		toggleButtonLockIcon.fillAmount = 0.5f;

		// Whichever branch ran, the rows are snapped to their offset and hidden.
		for (int i = 0; i < resultsDisplays.Length; i++) {
			tV2 = resultsDisplays [i].wrapperRect.anchoredPosition;
			tV2.y = resultsDisplays [i].canvas.GetComponent<RectTransform> ().sizeDelta.y;
			resultsDisplays [i].wrapperRect.anchoredPosition = tV2;
			resultsDisplays [i].canvas.alpha = 0f;
		}
		if (winnerPageTexts != null) {
			for (int i = 0; i < winnerPageTexts.Length; i++) {
				winnerPageTexts [i].color = Color.white;
			}
		}
		if (runnerPageTexts != null) {
			for (int i = 0; i < runnerPageTexts.Length; i++) {
				runnerPageTexts [i].color = Color.clear;
			}
		}

		// The sections are made opaque before they slide, since ShowingRunner and SetupRunnerPage
		// leave them transparent.
		winnerDisplays.winnerTitleSection.alpha = 1f;
		winnerDisplays.winnerFooterSection.alpha = 1f;
		winnerDisplays.winnerScoreSection.alpha = 1f;
		// Three sections cascade: the title's progress is elapsed / slideDuration, the footer's
		// subtracts one slideCascadeDelay, and the score's subtracts two. With the defaults of 1
		// and 0.5, the loop runs 2 s and the sections finish at 1, 1.5 and 2 s.
		delayTotal = 2f * slideCascadeDelay;
		timer = Time.time + slideDuration + delayTotal;
		while (timer >= Time.time) {
			tV2 = winnerDisplays.winnerTitleRect.anchoredPosition;
			tV2.x = Mathf.SmoothStep (winnerDisplays.winnerTitleSection.GetComponent<RectTransform> ().sizeDelta.x, 0f, (Time.time + slideDuration + delayTotal - timer) / slideDuration);
			winnerDisplays.winnerTitleRect.anchoredPosition = tV2;

			tV2 = winnerDisplays.winnerFooterRect.anchoredPosition;
			tV2.x = Mathf.SmoothStep (winnerDisplays.winnerFooterSection.GetComponent<RectTransform> ().sizeDelta.x, 0f, (Time.time + slideDuration + delayTotal - timer - slideCascadeDelay) / slideDuration);
			winnerDisplays.winnerFooterRect.anchoredPosition = tV2;

			tV2 = winnerDisplays.winnerScoreRect.anchoredPosition;
			tV2.x = Mathf.SmoothStep (winnerDisplays.winnerScoreSection.GetComponent<RectTransform> ().sizeDelta.x, 0f, (Time.time + slideDuration + delayTotal - timer - 2f * slideCascadeDelay) / slideDuration);
			winnerDisplays.winnerScoreRect.anchoredPosition = tV2;

			toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (0.5f, 0.25f, ((Time.time + slideDuration + delayTotal) - timer) / (slideDuration + delayTotal));
			yield return new WaitForEndOfFrame ();
		}
		toggleButtonLockIcon.fillAmount = 0.25f;
		// Snapped to exactly 0, since the last loop frame may stop short.
		tV2 = winnerDisplays.winnerTitleRect.anchoredPosition;
		tV2.x = 0f;
		winnerDisplays.winnerTitleRect.anchoredPosition = tV2;
		tV2 = winnerDisplays.winnerFooterRect.anchoredPosition;
		tV2.x = 0f;
		winnerDisplays.winnerFooterRect.anchoredPosition = tV2;
		tV2 = winnerDisplays.winnerScoreRect.anchoredPosition;
		tV2.x = 0f;
		winnerDisplays.winnerScoreRect.anchoredPosition = tV2;

		// Raises the icon from its lowered height back to 0 during the last quarter of the fill.
		timer = Time.time + slideDuration;
		while (timer >= Time.time) {
			tV2 = dropdownIcon.anchoredPosition;
			tV2.y = Mathf.SmoothStep (dropdownIconPos.sizeDelta.y, 0f, (Time.time + slideDuration - timer) / slideDuration);
			dropdownIcon.anchoredPosition = tV2;
			toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (0.25f, 0f, (Time.time + slideDuration - timer) / slideDuration);
			yield return new WaitForEndOfFrame ();
		}
		tV2 = dropdownIcon.anchoredPosition;
		tV2.y = 0f;
		dropdownIcon.anchoredPosition = tV2;
		toggleButtonLockIcon.fillAmount = 0f;

		runnerPageTexts [1].enabled = true;
		winnerPageTexts [1].enabled = true;
		// Clearing the handle releases the toggle lock.
		resultsIEnu = null;
	}

	/// <summary>
	/// Mirror of ShowingWinner(true), and it always runs all four phases: lower the icon, slide the
	/// winner sections out with the same three-step cascade, swap the pages and models, cascade the
	/// rows in from their offset to y 0, and raise the icon.
	/// </summary>
	IEnumerator ShowingRunner()
	{
		// Set at the start, so the next toggle goes back to the winner page.
		resultsDisplayState = 1;
		float delayTotal = 0f;
		float timer = 0f;
		Vector2 tV2;

		timer = Time.time + slideDuration;
		toggleButtonLockIcon.fillAmount = 1f;
		runnerPageTexts [1].enabled = false;
		winnerPageTexts [1].enabled = false;
		while (timer >= Time.time) {
			tV2 = dropdownIcon.anchoredPosition;
			tV2.y = Mathf.SmoothStep (0f, dropdownIconPos.sizeDelta.y, (Time.time + slideDuration - timer) / slideDuration);
			dropdownIcon.anchoredPosition = tV2;
			toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (1f, 0.75f, (Time.time + slideDuration - timer) / slideDuration);
			yield return new WaitForEndOfFrame ();
		}
		tV2 = dropdownIcon.anchoredPosition;
		tV2.y = dropdownIconPos.sizeDelta.y;
		dropdownIcon.anchoredPosition = tV2;
		toggleButtonLockIcon.fillAmount = 0.75f;

		delayTotal = 2f * slideCascadeDelay;
		timer = Time.time + slideDuration + delayTotal;
		while (timer >= Time.time) {
			tV2 = winnerDisplays.winnerTitleRect.anchoredPosition;
			tV2.x = Mathf.SmoothStep (0f, winnerDisplays.winnerTitleSection.GetComponent<RectTransform> ().sizeDelta.x, (Time.time + slideDuration + delayTotal - timer) / slideDuration);
			winnerDisplays.winnerTitleRect.anchoredPosition = tV2;

			tV2 = winnerDisplays.winnerFooterRect.anchoredPosition;
			tV2.x = Mathf.SmoothStep (0f, winnerDisplays.winnerFooterSection.GetComponent<RectTransform> ().sizeDelta.x, (Time.time + slideDuration + delayTotal - timer - slideCascadeDelay) / slideDuration);
			winnerDisplays.winnerFooterRect.anchoredPosition = tV2;

			tV2 = winnerDisplays.winnerScoreRect.anchoredPosition;
			tV2.x = Mathf.SmoothStep (0f, winnerDisplays.winnerScoreSection.GetComponent<RectTransform> ().sizeDelta.x, (Time.time + slideDuration + delayTotal - timer - 2f * slideCascadeDelay) / slideDuration);
			winnerDisplays.winnerScoreRect.anchoredPosition = tV2;

			toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (0.75f, 0.5f, ((Time.time + slideDuration + delayTotal) - timer) / (slideDuration + delayTotal));
			yield return new WaitForEndOfFrame ();
		}
		toggleButtonLockIcon.fillAmount = 0.5f;
		// After sliding out, the sections are hidden and snapped to their full offset, which
		// ShowingWinner later slides them in from.
		winnerDisplays.winnerTitleSection.alpha = 0f;
		tV2 = winnerDisplays.winnerTitleRect.anchoredPosition;
		tV2.x = winnerDisplays.winnerTitleSection.GetComponent<RectTransform> ().sizeDelta.x;
		winnerDisplays.winnerTitleRect.anchoredPosition = tV2;
		winnerDisplays.winnerFooterSection.alpha = 0f;
		tV2 = winnerDisplays.winnerFooterRect.anchoredPosition;
		tV2.x = winnerDisplays.winnerFooterSection.GetComponent<RectTransform> ().sizeDelta.x;
		winnerDisplays.winnerFooterRect.anchoredPosition = tV2;
		winnerDisplays.winnerScoreSection.alpha = 0f;
		tV2 = winnerDisplays.winnerScoreRect.anchoredPosition;
		tV2.x = winnerDisplays.winnerScoreSection.GetComponent<RectTransform> ().sizeDelta.x;
		winnerDisplays.winnerScoreRect.anchoredPosition = tV2;

		if (winnerModel != null) {
			winnerModel.SetActive (false);
		}
		if (playerModel != null) {
			playerModel.SetActive (true);
		}
		if (winnerPageTexts != null) {
			for (int i = 0; i < winnerPageTexts.Length; i++) {
				winnerPageTexts [i].color = Color.clear;
			}
		}
		if (runnerPageTexts != null) {
			for (int i = 0; i < runnerPageTexts.Length; i++) {
				runnerPageTexts [i].color = Color.white;
			}
		}
		// Only the first showLength rows become visible; the others stay transparent even though
		// the cascade still moves them.
		for (int i = 0; i < resultsDisplays.Length; i++) {
			if (i < showLength) {
				resultsDisplays [i].canvas.alpha = 1f;
			} else {
				resultsDisplays [i].canvas.alpha = 0f;
			}
		}
		delayTotal = (resultsDisplays.Length - 1) * slideCascadeDelay;
		timer = Time.time + slideDuration + delayTotal;
		while (timer >= Time.time) {
			for (int i = 0; i < resultsDisplays.Length; i++) {
				tV2 = resultsDisplays [i].wrapperRect.anchoredPosition;
				// Uses the same cascade timing as in ShowingWinner, here moving each row from its
				// offset to 0.
				tV2.y = Mathf.SmoothStep (resultsDisplays [i].canvas.GetComponent<RectTransform> ().sizeDelta.y, 0f, ((Time.time + slideDuration + delayTotal) - timer - (i - 1) * slideCascadeDelay) / slideDuration);
				resultsDisplays [i].wrapperRect.anchoredPosition = tV2;
			}
			toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (0.5f, 0.25f, ((Time.time + slideDuration + delayTotal) - timer) / (slideDuration + delayTotal));
			yield return new WaitForEndOfFrame ();
		}
		toggleButtonLockIcon.fillAmount = 0.25f;
		// Every row ends exactly at y 0, the resting pose of the runner page.
		for (int i = 0; i < resultsDisplays.Length; i++) {
			tV2 = resultsDisplays [i].wrapperRect.anchoredPosition;
			tV2.y = 0f;
			resultsDisplays [i].wrapperRect.anchoredPosition = tV2;
		}

		timer = Time.time + slideDuration;
		while (timer >= Time.time) {
			tV2 = dropdownIcon.anchoredPosition;
			tV2.y = Mathf.SmoothStep (dropdownIconPos.sizeDelta.y, 0f, (Time.time + slideDuration - timer) / slideDuration);
			dropdownIcon.anchoredPosition = tV2;
			toggleButtonLockIcon.fillAmount = Mathf.SmoothStep (0.25f, 0f, (Time.time + slideDuration - timer) / slideDuration);
			yield return new WaitForEndOfFrame ();
		}
		tV2 = dropdownIcon.anchoredPosition;
		tV2.y = 0f;
		dropdownIcon.anchoredPosition = tV2;
		toggleButtonLockIcon.fillAmount = 0f;

		runnerPageTexts [1].enabled = true;
		winnerPageTexts [1].enabled = true;
		// Clearing the handle releases the toggle lock.
		resultsIEnu = null;
	}
}

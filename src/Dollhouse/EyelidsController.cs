/*
 * Drives a full-screen black eyelid image and a death and story overlay. The eyelid covers the
 * view when its anchored position is zero and it is opaque black, and uncovers either by sliding
 * up to openPosition or by fading to clear. curOpenVal and curColVal record how far each motion
 * has gone, so the single-segment animations resume an interrupted motion with proportionally
 * shorter time. One eyelid coroutine runs at a time through animIenum, and calls that start an
 * animation stop the running one first. The death screens and the story caption share a second
 * slot, _deathSceneIEnu, fill their texts from DollhouseAPI data and fade them with SmoothStep.
 */
using UnityEngine;
using UnityEngine.UI;
using Bolt;
using System.Collections;
using System.Collections.Generic;

namespace Dollhouse
{
public class EyelidsController : MonoBehaviour
{
	[Header("Eyelid Settings")]
	[SerializeField] Image eyelidImg;
	DollhouseAPI _api;
	/// <summary>
	/// curOpenVal runs from 0, eyelid at Vector2.zero and covering, to 1, eyelid at openPosition;
	/// curColVal runs from 0, clear, to 1, opaque black.
	/// </summary>
	float curOpenVal;
	float curColVal;
	/// <summary>
	/// The single running eyelid coroutine; each coroutine clears it when it finishes normally,
	/// which is what InTransition reads.
	/// </summary>
	IEnumerator animIenum;

	[Header("Death Settings")]
	public CanvasGroup deathCanvas;
	public Text timeStampText;
	public Text declarationText;
	public Text fillerText;
	public Text takeCounterText;
	public Image characterBackSplash;
	public Color backSplashDefaultColour;
	public GameObject reviveText;
	public CanvasGroup levelBack;
	public CanvasGroup inventoryBack;
	public Text levelText;
	public Text bottleText;
	public Text chargeText;
	public Text recordingText;
	public Text chalkText;
	public Text keyText;
	[SerializeField] public Sprite mannequinKillSplash;
	/// <summary>
	/// Shared slot for both death screens and the story caption, so starting any of them cancels
	/// whichever one was playing.
	/// </summary>
	IEnumerator _deathSceneIEnu = null;
	/// <summary>
	/// Counts shown on the death screen; multiplayer takes them from SetMPInventoryData, while
	/// single player overwrites them from the player state in StartDeathScreen.
	/// </summary>
	int deathInvBottle = 0;
	int deathInvCharge = 0;
	int deathInvRecording = 0;
	int deathInvChalk = 0;
	int deathInvkey = 0;

	bool isOpen = true;
	/// <summary>
	/// Anchored offset of the raised eyelid; Vector2.Lerp between zero and this, driven by
	/// curOpenVal, traces the slide.
	/// </summary>
	Vector2 openPosition => Vector2.up * 1600f;
	public bool eyeClosed => !isOpen;

	/// <summary>
	/// Acts as the fade duration in seconds, because the fade loops divide elapsed time by it; the
	/// value 1 gives a one-second fade.
	/// </summary>
	float deathFadeSpeed = 1f;        //Speed of the death scene fading
	float deathCascadeWait = 0.5f;
	float deathDuration = 5f;       //How long the death screen should last in seconds

	public bool InTransition => animIenum != null;

	void Awake()
	{
		_api = Singleton<DollhouseAPI>.Instance;
		_api.LevelLoadProcessEvent += OnLevelLoad;

		// Runs at Awake so the overlay and its texts start hidden and empty before any death
		// screen plays.
		SetupDeathCanvas();
	}

	void OnLevelLoad()
	{

	}

	public void FadeInEyelids(float duration = 0.25f)
	{
		// Already fully closed, so this returns without touching a running coroutine.
		if (eyelidImg.color == Color.black && eyelidImg.rectTransform.anchoredPosition == Vector2.zero )
		{
			return;
		}

		// A zero duration snaps the eyelid closed at once, stopping any animation and setting both
		// progress values to the closed state.
		if (duration == 0)
		{
			if (eyelidImg.rectTransform.anchoredPosition != Vector2.zero)
			{
				if (animIenum != null)
				{
					StopCoroutine(animIenum);
					animIenum = null;
				}
				eyelidImg.rectTransform.anchoredPosition = Vector2.zero;
				curOpenVal = 0f;
				curColVal = 1f;
				eyelidImg.color = Color.black;
			}
			return;
		}

		if (animIenum != null)
		{
			StopCoroutine(animIenum);
		}
		animIenum = _FadeInEyelids(duration);
		StartCoroutine(animIenum);
	}

	IEnumerator _FadeInEyelids(float duration)
	{
		// A raised eyelid is moved back down but made transparent first, so closing from this
		// state shows as a fade, not a slide.
		if (eyelidImg.rectTransform.anchoredPosition != Vector2.zero)
		{
			eyelidImg.color = Color.clear;
			eyelidImg.rectTransform.anchoredPosition = Vector2.zero;
			curOpenVal = 0f;
		}

		float startColVal = curColVal;
		float startTime = Time.time;
		// Shortens the fade by the part already done: from curColVal 0.6 with 0.25 s the fade
		// takes 0.1 s; at 0 the full duration is used.
		if (curColVal != 0f)
		{
			duration *= 1 - startColVal;
		}
		while (Time.time - startTime < duration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / duration);
			curColVal = Mathfx.Hermite(startColVal, 1f, progress);
			// Color.black times a float scales all four channels, giving (0,0,0,x), so only alpha
			// changes; the value passes through LinearToGammaSpace first.
			eyelidImg.color = Color.black * Mathf.LinearToGammaSpace(curColVal);
			yield return new WaitForEndOfFrame();
		}

		// End values are set outright because the last loop frame usually stops with progress
		// below 1.
		curColVal = 1f;
		eyelidImg.color = Color.black;
		animIenum = null;
		yield break;
	}

	public void FadeOutEyelids(float duration = 0.25f)
	{
		// Already uncovered by either route, raised or transparent, so there is nothing to fade.
		if (eyelidImg.rectTransform.anchoredPosition == openPosition || eyelidImg.color == Color.clear)
		{
			return;
		}

		if (animIenum != null)
		{
			StopCoroutine(animIenum);
		}
		animIenum = _FadeOutEyelids(duration);
		StartCoroutine(animIenum);
	}

	IEnumerator _FadeOutEyelids(float duration)
	{
		// The fade happens in the covering position; curOpenVal is left unchanged.
		if (eyelidImg.rectTransform.anchoredPosition != Vector2.zero)
		{
			eyelidImg.rectTransform.anchoredPosition = Vector2.zero;
		}

		float startColVal = curColVal;
		float startTime = Time.time;
		// Time scales with the opacity left: curColVal 0.4 with 0.25 s fades out in 0.1 s.
		if (curColVal != 1f)
		{
			duration *= startColVal;
		}
		while (Time.time - startTime < duration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / duration);
			curColVal = Mathfx.Hermite(startColVal, 0f, progress);
			eyelidImg.color = Color.black * Mathf.LinearToGammaSpace(curColVal);
			yield return new WaitForEndOfFrame();
		}
		curColVal = 0f;
		eyelidImg.color = Color.clear;
		animIenum = null;
		yield break;
	}

	public void OpenEyelids(float duration = 0.15f)
	{
		// A raised or transparent eyelid counts as already open, so nothing slides.
		if (eyelidImg.rectTransform.anchoredPosition == openPosition ||  eyelidImg.color == Color.clear)
		{
			return;
		}

		if (animIenum != null)
		{
			StopCoroutine(animIenum);
		}
		animIenum = _OpenEyelids(duration);
		StartCoroutine(animIenum);
	}

	IEnumerator _OpenEyelids(float duration)
	{
		float startOpenVal = curOpenVal;
		float startTime = Time.time;
		// Only the remaining distance is timed: from curOpenVal 0.4 with 0.15 s the slide takes
		// 0.09 s.
		if (curOpenVal != 1f)
		{
			duration *= 1 - curOpenVal;
		}
		while (Time.time - startTime < duration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / duration);
			curOpenVal = Mathfx.Hermite(startOpenVal, 1f, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}
		curOpenVal = 1f;
		// The image stays black but is now off screen; recording colour as 0 makes a later
		// FadeInEyelids, which snaps it back down transparent, fade from zero.
		curColVal = 0f;
		eyelidImg.rectTransform.anchoredPosition = openPosition;
		animIenum = null;
		yield break;
	}

	/// <summary>
	/// Three-step open used by OpenEyelidsSlow: 18% of the time rising to 0.4 open, 32% sinking to
	/// 0.2, then 50% opening fully; with 3 s that is 0.54, 0.96 and 1.5 s.
	/// </summary>
	IEnumerator _WakeAnimations(float duration)
	{
		float startOpenVal = curOpenVal;
		float startTime = Time.time;

		float openTarget = 0.4f;

		float segmentDuration = duration * 0.18f;

		while (Time.time - startTime < segmentDuration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / segmentDuration);
			curOpenVal = Mathfx.Hermite(startOpenVal, openTarget, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}
		// Later segments start from the previous target rather than from curOpenVal, so each
		// begins where the prior segment aims to end.
		startOpenVal = openTarget;
		startTime = Time.time;

		openTarget = 0.2f;

		segmentDuration = duration * 0.32f;

		while (Time.time - startTime < segmentDuration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / segmentDuration);
			curOpenVal = Mathfx.Hermite(startOpenVal, openTarget, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}

		startOpenVal = openTarget;
		startTime = Time.time;
		segmentDuration = duration * 0.5f;

		while (Time.time - startTime < segmentDuration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / segmentDuration);
			curOpenVal = Mathfx.Hermite(startOpenVal, 1f, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}

		curOpenVal = 1f;
		curColVal = 0f;
		eyelidImg.rectTransform.anchoredPosition = openPosition;
		animIenum = null;
		yield break;
	}

	public void OpenEyelidsSlow(float duration = 3f)
	{
		if (eyelidImg.rectTransform.anchoredPosition == openPosition || eyelidImg.color == Color.clear)
		{
			return;
		}

		if (animIenum != null)
		{
			StopCoroutine(animIenum);
		}
		animIenum = _WakeAnimations(duration);
		StartCoroutine(animIenum);
	}

	public void CloseEyelids(float duration = 0.15f)
	{
		if (eyelidImg.color == Color.black && eyelidImg.rectTransform.anchoredPosition == Vector2.zero)
		{
			return;
		}

		if (animIenum != null)
		{
			StopCoroutine(animIenum);
		}
		animIenum = _CloseEyelids(duration);
		StartCoroutine(animIenum);
	}

	IEnumerator _CloseEyelids(float duration)
	{
		// A transparent or part-faded eyelid is made opaque and placed fully raised, so closing
		// always shows as a downward slide from the top.
		if (eyelidImg.color != Color.black)
		{
			eyelidImg.color = Color.black;
			eyelidImg.rectTransform.anchoredPosition = openPosition;
			curOpenVal = 1f;
		}

		float startOpenVal = curOpenVal;
		float startTime = Time.time;
		// Time scales with the distance left: curOpenVal 0.5 with 0.15 s closes in 0.075 s.
		if (curOpenVal != 0f)
		{
			duration *= curOpenVal;
		}
		while (Time.time - startTime < duration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / duration);
			curOpenVal = Mathfx.Hermite(startOpenVal, 0f, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}

		curOpenVal = 0f;
		// A closed eyelid at rest is opaque, so colour progress is set to 1 for the fade methods
		// that read it.
		curColVal = 1f;
		eyelidImg.rectTransform.anchoredPosition = Vector2.zero;
		animIenum = null;
		yield break;
	}

	public void Kill()
	{
		if (eyelidImg.color == Color.black && eyelidImg.rectTransform.anchoredPosition == Vector2.zero)
		{
			return;
		}

		if (animIenum != null)
		{
			StopCoroutine(animIenum);
		}
		// Fixed 3 s: a 0.3 s pause, then 0.54 s to a quarter open, 0.96 s up to 0.4, and 1.2 s
		// shut, summing to the full 3 s.
		animIenum = _KillAnimations(3f);
		StartCoroutine(animIenum);
	}

	IEnumerator _KillAnimations(float duration)
	{
		// As in _CloseEyelids, an image that is not black starts from a raised, opaque eyelid.
		if (eyelidImg.color != Color.black)
		{
			eyelidImg.color = Color.black;
			eyelidImg.rectTransform.anchoredPosition = openPosition;
			curOpenVal = 1f;
		}

		// Holds the starting position for a tenth of the duration before the eyelid moves.
		yield return new WaitForSeconds(duration * 0.1f);
		float startOpenVal = curOpenVal;
		float startTime = Time.time;

		// From fully open, the first segment drops to a quarter open, then the second reopens
		// slightly to 0.4 before the last one closes.
		float target = 0.25f;

		float segmentDuration = duration * 0.18f;

		while (Time.time - startTime < segmentDuration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / segmentDuration);
			curOpenVal = Mathfx.Hermite(startOpenVal, target, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}
		startOpenVal = target;
		startTime = Time.time;

		target = 0.4f;

		segmentDuration = duration * 0.32f;

		while (Time.time - startTime < segmentDuration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / segmentDuration);
			curOpenVal = Mathfx.Hermite(startOpenVal, target, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}

		startOpenVal = target;
		startTime = Time.time;
		segmentDuration = duration * 0.4f;

		while (Time.time - startTime < segmentDuration)
		{
			float progress = Mathf.Lerp(0f, 1f, (Time.time - startTime) / segmentDuration);
			curOpenVal = Mathfx.Hermite(startOpenVal, 0f, progress);

			eyelidImg.rectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, openPosition, curOpenVal);
			yield return new WaitForEndOfFrame();
		}
		curOpenVal = 0f;
		curColVal = 1f;
		eyelidImg.rectTransform.anchoredPosition = Vector2.zero;
		animIenum = null;
		yield break;
	}

	public void KillInstant()
	{
		// 0.01 is not zero, so this takes the coroutine path of FadeInEyelids and fades within
		// about a frame instead of snapping.
		FadeInEyelids(0.01f);
	}

	void SetupDeathCanvas()
	{
		// Each overlay reference is optional, and null ones are skipped.
		if ( deathCanvas != null )
		{
			deathCanvas.alpha = 0f;
		}
		if ( timeStampText != null )
		{
			timeStampText.text = string.Empty;
			timeStampText.color = Color.clear;
		}
		if (declarationText != null)
		{
			declarationText.text = string.Empty;
			declarationText.color = Color.clear;
		}
		if (fillerText != null)
		{
			fillerText.text = string.Empty;
		}
		if (takeCounterText != null)
		{
			takeCounterText.text = string.Empty;
		}
		if (characterBackSplash != null)
		{
			characterBackSplash.color = Color.clear;
		}
		// Stops a death or story sequence still running so it cannot show the overlay again after
		// this reset.
		if (_deathSceneIEnu != null)
		{
			StopCoroutine(_deathSceneIEnu);
			_deathSceneIEnu = null;
		}
	}

	/// <summary>
	/// Stores the counts for the next multiplayer death screen; single-player deaths replace them
	/// from the player state.
	/// </summary>
	public void SetMPInventoryData(int bottle, int charge, int recording, int chalk, int key)
	{
		deathInvBottle = bottle;
		deathInvCharge = charge;
		deathInvRecording = recording;
		deathInvChalk = chalk;
		deathInvkey = key;
	}

	//Whenever the player dies, fade the screen out, display the level timestamp and total death count for this particular level, then a respawn count
	public void StartDeathScreen(int targetKilled = -1, bool isTarget = false)
	{
		// The previous sequence is stopped here, and the new one replaces it in the shared slot
		// below.
		if (_deathSceneIEnu != null)
		{
			StopCoroutine(_deathSceneIEnu);
		}

		_api.UI.hudDisplay.HideAllMessageHintLine();
		_api.UI.hudDisplay.ClearPuzzleObjective();
		_api.UI.hudDisplay.ClearObjectives();
		_api.subtitles.StopAllAudio();

		var ps = _api.localPlayerEntity.GetState<IPlayerState>();

		if (_api.gameManager.IsSinglePlayer )
		{
			deathInvBottle = ps.invBottles.CurrAmount;
			deathInvCharge = ps.invLens.CurrAmount;
			// Recordings shown are those collected minus those the pickups manager records as
			// already spent.
			deathInvRecording = ps.invRecs.curCollectedCount - _api.pickups.savedRecsSpent;
			deathInvChalk = ps.invChalks.CurrAmount;
			deathInvkey = ps.invKeys.CurrAmount;
		}

		if (levelText != null)
		{
			int curLvl = _api.statsManager.LevelForExp(_api.statsManager.exp);
			// Nonzero values get a leading minus sign: level 3 shows "-3", while zero shows "0".
			levelText.text = (curLvl == 0 ? string.Empty : "-") + curLvl;
		}
		if (bottleText != null)
		{
			bottleText.text = (deathInvBottle == 0 ? string.Empty : "-") + deathInvBottle;
		}
		if (chargeText != null)
		{
			chargeText.text = (deathInvCharge == 0 ? string.Empty : "-") + deathInvCharge;
		}
		if (recordingText != null)
		{
			recordingText.text = (deathInvRecording == 0 ? string.Empty : "-") + deathInvRecording;
		}
		if (chalkText != null)
		{
			chalkText.text = (deathInvChalk == 0 ? string.Empty : "-") + deathInvChalk;
		}
		if (keyText != null)
		{
			keyText.text = (deathInvkey == 0 ? string.Empty : "-") + deathInvkey;
		}

		// Single player shows the level panel and revive text and plays the fixed-length screen;
		// multiplayer hides both and plays the countdown version.
		if ( _api.gameManager.IsSinglePlayer )
		{
			if (levelBack != null)
			{
				levelBack.alpha = 1f;
			}
			_deathSceneIEnu = _DeathScreenPlay();

			if (reviveText != null)
			{
				reviveText.SetActive(true);
			}
		}
		else
		{
			if (levelBack != null)
			{
				levelBack.alpha = 0;
			}
			_deathSceneIEnu = _DeathScreenPlayMP(targetKilled, isTarget);

			if (reviveText != null)
			{
				reviveText.SetActive(false);
			}
		}

		StartCoroutine(_deathSceneIEnu);
	}

	IEnumerator _DeathScreenPlayMP(int targetKilled = -1, bool isTarget= false)
	{
		bool isKiller = false;
		if ( deathCanvas != null )
		{
			deathCanvas.alpha = 1f;
		}
		CanvasGroup dcanvas = declarationText.GetComponent<CanvasGroup>();

		Color tempColour = Color.white;
		tempColour.a = 0f;
		if (timeStampText != null)
		{
			// Splits countDownTimer into parts: 125.37 gives minutes 2, seconds 5 and hundredths
			// 37, shown as "2:5:37." with no zero padding.
			int minutes = Mathf.FloorToInt(_api.progressData.countDownTimer / 60F);
			int seconds = Mathf.FloorToInt(_api.progressData.countDownTimer % 60F);
			int miliseconds = Mathf.FloorToInt((_api.progressData.countDownTimer - Mathf.Floor(_api.progressData.countDownTimer)) * 100F);

			//fetch random adjective for the map name localisation
			string curAdjective = string.Empty;
			// Checks every map-name entry against the current map type; if several match, the last
			// match's adjective is used. The map seed is passed to the pick.
			for (int i=0; i< _api.UI.mapNames.Length; i++)
			{
				if ( _api.UI.mapNames[i].theme == _api.mapgen.Settings.type )
				{
					curAdjective = _api.UI.mapNames[i].GetRandomLocalStringPair(_api.mapgen.Settings.seed).value;
				}
			}

			//set timestamp
			timeStampText.text = minutes + ":" + seconds + ":" + miliseconds + ". " + curAdjective;

			// Fade In
			timeStampText.color = tempColour;
		}
		if (declarationText != null)
		{
			if ( isKiller)
			{
				PlayableCharacter deadChar = _api.upgradeData.playableCharacters[targetKilled];
				declarationText.text = _api.local.GetStringValue("youkilled", string.Empty) + " " + _api.local.GetStringValue(deadChar.localNameID, string.Empty);
			}
			else
			{
				declarationText.text = _api.local.GetStringValue("youdied", string.Empty) + ".";
			}
			// The text colour is opaque white, and visibility comes from the CanvasGroup alpha,
			// which starts at zero here.
			declarationText.color = Color.white;	//Set to showing by instead changing the alpha
			dcanvas.alpha = tempColour.a;
		}
		float countDown = 5f;
		if (fillerText != null)
		{
			fillerText.gameObject.SetActive(true);
			fillerText.text = string.Format(_api.local.GetStringValue("respawnin", string.Empty), countDown);
		}
		if ( takeCounterText != null )
		{
			// Take number is the kill count plus one, padded to three digits: numKilled 6 shows
			// "007".
			takeCounterText.text = string.Format(_api.local.GetStringValue("take", string.Empty), (_api.levelProgress.numKilled + 1).ToString("000"));
			if ( !_api.gameManager.IsSinglePlayer )
			{
				// Incremented after being shown, so the next multiplayer death shows the following
				// take.
				_api.levelProgress.numKilled++;
			}
		}

		if (characterBackSplash != null)
		{
			// A non-negative index selects that character's death sprite; otherwise the mannequin
			// splash is used, made clear when it has no sprite.
			if (targetKilled >= 0 )
			{
				characterBackSplash.sprite = _api.upgradeData.playableCharacters[targetKilled].deathSprite;
				characterBackSplash.color = backSplashDefaultColour;
			}
			else
			{
				characterBackSplash.sprite = mannequinKillSplash;
				characterBackSplash.color = mannequinKillSplash == null ? Color.clear : Color.white;
			}
		}

		//Fade In
		float timer = Time.time + deathFadeSpeed;
		// Time.time + deathFadeSpeed - timer equals elapsed time, so the fraction runs 0 to 1 over
		// deathFadeSpeed; half a second in with the default it is 0.5, and SmoothStep also gives
		// 0.5.
		while (timer >= Time.time)
		{
			tempColour.a = Mathf.SmoothStep(0f, 1f, (Time.time + deathFadeSpeed - timer) / deathFadeSpeed);

			timeStampText.color = tempColour;
			takeCounterText.color = tempColour;
			dcanvas.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + deathFadeSpeed - timer) / deathFadeSpeed);
			fillerText.color = tempColour;

			yield return new WaitForEndOfFrame();
		}
		// Final values are set outright because the last loop frame can stop short of 1.
		tempColour.a = 1f;
		timeStampText.color = tempColour;
		fillerText.color = tempColour;
		takeCounterText.color = tempColour;
		dcanvas.alpha = 1f;

		//Start time for countdown
		timer = Time.time + countDown;
		while (timer >= Time.time)
		{
			// Floor of the seconds left: with 4.3 s remaining it shows 4, so after the initial 5
			// the display counts 4 down to 0.
			int curCountDown = Mathf.FloorToInt(timer - Time.time);
			fillerText.text = string.Format(_api.local.GetStringValue("respawnin", string.Empty), curCountDown);

			yield return new WaitForEndOfFrame();
		}

		// After the countdown the overlay hides, and the hint chosen depends on whether the dead
		// player was the target.
		if ( deathCanvas != null )
		{
			deathCanvas.alpha = 0f;
		}

		if ( isTarget )
		{
			_api.UI.hudDisplay.ShowMPHints("death");
		}
		else
		{
			_api.UI.hudDisplay.ShowMPHints("offdeath");
		}
		_api.UI.hudDisplay.ShowTargetObjective("collectmemories13");
		_deathSceneIEnu = null;
	}

	IEnumerator _DeathScreenPlay()
	{	
		if (deathCanvas != null)
		{
			deathCanvas.alpha = 1f;
		}
		Color tempColour = Color.white;
		tempColour.a = 0f;
		if ( timeStampText != null)
		{
			int minutes = Mathf.FloorToInt(_api.progressData.countDownTimer / 60F);
			int seconds = Mathf.FloorToInt(_api.progressData.countDownTimer % 60F);
			int miliseconds = Mathf.FloorToInt((_api.progressData.countDownTimer - Mathf.Floor(_api.progressData.countDownTimer)) * 100F);

			// The level's localised name is chosen by the current story type; an empty result
			// falls back to the level settings' name, and the result is upper-cased.
			string curStoryName = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].nameLocalID[(int)_api.progressData.curStoryType], string.Empty);
			if ( curStoryName == null || curStoryName.Length == 0 )
			{
				curStoryName = _api.levelSettings[_api.progressData.curLevel].name;
			}

			timeStampText.text = curStoryName.ToUpper();

			// Fade In
			timeStampText.color = tempColour;
		}
		if (takeCounterText != null)
		{
			// Single player reads progressData.numKilled and does not increment it here.
			takeCounterText.text = string.Format(_api.local.GetStringValue("take", string.Empty), (_api.progressData.numKilled + 1).ToString("000"));

			// Fade In
			takeCounterText.color = tempColour;
		}
		if (fillerText != null)
		{
			// The respawn countdown belongs to multiplayer, so its text is hidden.
			fillerText.gameObject.SetActive(false);
		}
		tempColour.a = 1f;
		if (declarationText != null)
		{
			string youDiedStr = _api.local.GetStringValue("youdied", string.Empty);
			// English fallback used when the localisation lookup returns nothing.
			if (youDiedStr == null || youDiedStr.Length == 0 ) { youDiedStr = "YOU DIED"; }

			PlayableCharacter curChar = _api.upgradeData.playableCharacters[_api.progressData.curCharacterID];		
			declarationText.text = _api.local.GetStringValue(curChar.localNameID, string.Empty);
			if ( declarationText.text == null || declarationText.text.Length == 0 ) { declarationText.text = curChar.name; }
			declarationText.text = youDiedStr;
			declarationText.color = tempColour;	//Set to showing by instead changing the alpha
		}
		if ( characterBackSplash != null )
		{
			characterBackSplash.color = Color.clear;
		}

		// Its alpha is driven by the fade loop below, whose first frame sets it near zero.
		CanvasGroup dcanvas = declarationText.GetComponent<CanvasGroup>();

		//Fade In
		float timer = Time.time + deathFadeSpeed;
		while (timer >= Time.time)
		{
			tempColour.a = Mathf.SmoothStep(0f, 1f, (Time.time + deathFadeSpeed - timer) / deathFadeSpeed);

			timeStampText.color = tempColour;
			takeCounterText.color = tempColour;
			dcanvas.alpha = Mathf.SmoothStep(0f, 1f, (Time.time + deathFadeSpeed - timer) / deathFadeSpeed);

			yield return new WaitForEndOfFrame();
		}
		tempColour.a = 1f;
		timeStampText.color = tempColour;
		takeCounterText.color = tempColour;
		dcanvas.alpha = 1f;

		// The overlay stays fully shown for deathDuration, 5 s, so with the default fade the whole
		// screen lasts about 6 s.
		yield return new WaitForSeconds(deathDuration);

		if ( deathCanvas != null )
		{
			deathCanvas.alpha = 0f;
		}
		if ( characterBackSplash != null )
		{
			// Clears the splash sprite so the next screen does not start with it.
			characterBackSplash.sprite = null;
		}

		_deathSceneIEnu = null;
	}

	/// <summary>
	/// Uses the death-screen slot, so it cancels a running death screen and is cancelled by a new
	/// one.
	/// </summary>
	public void DetectiveRoomStoryIs(string id = "")
	{
		if (_deathSceneIEnu != null)
		{
			StopCoroutine(_deathSceneIEnu);
		}
		_deathSceneIEnu = _DetectiveStoryIs(id);
		StartCoroutine(_deathSceneIEnu);
	}

	IEnumerator _DetectiveStoryIs(string id)
	{
		if (deathCanvas != null)
		{
			deathCanvas.alpha = 1f;
		}

		Color tempColour = Color.white;
		tempColour.a = 0f;

		string ts = _api.local.GetStringValue(id, string.Empty);
		// Localised caption for id, with an English fallback when the lookup is empty.
		if ( ts == null || ts.Length == 0 ) { ts = "THIS IS A TRUE STORY."; }
		declarationText.text = ts;
		timeStampText.color = tempColour;

		if ( fillerText != null)
		{
			fillerText.gameObject.SetActive(true);
			fillerText.color = tempColour;
		}

		//Fade In
		float timer = Time.time + deathFadeSpeed + deathCascadeWait * 2;
		// With the defaults this loop lasts 2 s, and the fraction equals elapsed time minus 1.5 s.
		// SmoothStep clamps it, so alpha stays 0 for 1.5 s and reaches 0.5 at 2 s, after which the
		// next lines set it to 1.
		while (timer >= Time.time)
		{
			tempColour.a = Mathf.SmoothStep(0f, 1f, (Time.time + deathFadeSpeed - deathCascadeWait - timer) / deathFadeSpeed);
			declarationText.color = tempColour;

			yield return new WaitForEndOfFrame();
		}
		tempColour.a = 1f;
		declarationText.color = tempColour;

		// Holds the caption fully visible for four seconds.
		timer = Time.time + 4f;
		while (timer >= Time.time)
		{
			yield return new WaitForEndOfFrame();
		}

		timer = Time.time + deathFadeSpeed;
		while (timer >= Time.time)
		{
			// SmoothStep from 1 to 0 fades the caption out over deathFadeSpeed.
			tempColour.a = Mathf.SmoothStep(1f, 0f, (Time.time + deathFadeSpeed - timer) / deathFadeSpeed);

			declarationText.color = tempColour;

			yield return new WaitForEndOfFrame();
		}
		tempColour.a = 0f;
		declarationText.color = tempColour;

		// Hides the overlay and frees the shared slot for the next death or story sequence.
		if (deathCanvas != null)
		{
			deathCanvas.alpha = 0f;
		}
		_deathSceneIEnu = null;
	}
}
}

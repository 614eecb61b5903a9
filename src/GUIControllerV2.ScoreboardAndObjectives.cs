/*
 * Drives the HUD's scanner label, the slide-in chapter and multiplayer hint panels, the scoreboard
 * and score bars, the fatigue meter and the objective banner, mostly by setting CanvasGroup alpha,
 * text, colours and active flags. Each animated element owns one IEnumerator field. Callers stop
 * the coroutine stored there before starting and storing a new one, so at most one animation per
 * element runs, and the Setup methods can cancel it. Setup methods return their section to a
 * hidden, non-interactive state and null its coroutine fields. Objective ids are resolved through
 * the objective display table and localisation into currentObjectiveText, then passed through
 * show, finish and hide coroutines. When a fade-out ends, the hide step takes the next id from
 * objectiveQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class GUIControllerV2 : MonoBehaviour
{
	/// <summary>
	/// Shows exactly one of the five scanner labels: it zeroes them all, then raises the one
	/// matching the state. Any state without its own case falls back to the idle scan label. FOUND
	/// and NOTHING are transient and restart the _SetScanState timer, which later returns the label
	/// to idle. Every other state cancels a pending timer so it cannot overwrite the label just
	/// set.
	/// </summary>
	public void ShowState(ScanStates newState)
	{
		this.scanScanText.alpha = 0f;
		this.scanScanningText.alpha = 0f;
		this.scanNothingText.alpha = 0f;
		this.scanFoundText.alpha = 0f;
		this.scanCannotText.alpha = 0f;

		switch (newState)
		{
			case ScanStates.SCANNING:
				this.scanScanningText.alpha = 1f;
				break;
			case ScanStates.NOTHING:
				this.scanNothingText.alpha = 1f;
				break;
			case ScanStates.FOUND:
				this.scanFoundText.alpha = 1f;
				break;
			case ScanStates.CANNOT:
				this.scanCannotText.alpha = 1f;
				break;
			default:
				this.scanScanText.alpha = 1f;
				break;
		}

		// CANNOT swaps the hotkey hint for the block icon, and every other state does the reverse;
		// each object is skipped if unassigned.
		bool cannotScan = newState == ScanStates.CANNOT;

		if (this.scanBlockIcon != null)
		{
			this.scanBlockIcon.gameObject.SetActive(cannotScan);
		}
		if (this.scanHotkeySection != null)
		{
			this.scanHotkeySection.SetActive(!cannotScan);
		}
		if (newState == ScanStates.FOUND || newState == ScanStates.NOTHING)
		{
			if (this.setScannerStateIEnu != null)
			{
				// Stopping the old timer restarts the countdown. For example, FOUND followed by
				// NOTHING one second later reverts about three seconds after NOTHING, not two.
				base.StopCoroutine(this.setScannerStateIEnu);
			}
			this.setScannerStateIEnu = this._SetScanState();
			base.StartCoroutine(this.setScannerStateIEnu);
		}
		else if (this.setScannerStateIEnu != null)
		{
			base.StopCoroutine(this.setScannerStateIEnu);
			this.setScannerStateIEnu = null;
		}
	}

	/// <summary>
	/// Accumulates Time.deltaTime only while the local player is unpaused, so the result label
	/// stays up through a pause. Once the total passes 3 seconds, it restores the idle label and
	/// calls SetScanBar(0, 1).
	/// </summary>
	private IEnumerator _SetScanState()
	{
		float timer = 0f;
		while (timer <= 3f)
		{
			if (!_api.localPlayer.paused)
			{
				timer += Time.deltaTime;
			}
			yield return new WaitForEndOfFrame();
		}
		this.scanScanText.alpha = 1f;
		this.scanScanningText.alpha = 0f;
		this.scanNothingText.alpha = 0f;
		this.scanFoundText.alpha = 0f;
		this.scanCannotText.alpha = 0f;
		this.SetScanBar(0f, 1f);
		yield break;
	}

	/// <summary>
	/// Hides all three slide-in panels with input disabled and blanks the chapter texts to a clear
	/// colour. It also cancels a running slide-in coroutine, so each Show method starts with only
	/// its own panel raised afterwards.
	/// </summary>
	private void SetupSlideInSection()
	{
		if (this.slideInSection != null)
		{
			this.slideInSection.alpha = 0f;
			this.slideInSection.interactable = false;
			this.slideInSection.blocksRaycasts = false;
		}
		if (this.chapterSlideSection != null)
		{
			this.chapterSlideSection.alpha = 0f;
			this.chapterSlideSection.interactable = false;
			this.chapterSlideSection.blocksRaycasts = false;
		}
		if (this.mpSlideSection != null)
		{
			this.mpSlideSection.alpha = 0f;
			this.mpSlideSection.interactable = false;
			this.mpSlideSection.blocksRaycasts = false;
		}
		if (this.chapterSlideNumberText != null)
		{
			this.chapterSlideNumberText.text = string.Empty;
			this.chapterSlideNumberText.color = Color.clear;
		}
		if (this.chapterSlideNameText != null)
		{
			this.chapterSlideNameText.text = string.Empty;
			this.chapterSlideNameText.color = Color.clear;
		}
		if (this.chapterSlideFlavourText != null)
		{
			this.chapterSlideFlavourText.text = string.Empty;
			this.chapterSlideFlavourText.color = Color.clear;
		}
		if (this.slideInSectionIEnu != null)
		{
			base.StopCoroutine(this.slideInSectionIEnu);
			this.slideInSectionIEnu = null;
		}
	}

	/// <summary>
	/// Fills the chapter panel from the current level's settings, with each array indexed by the
	/// current story type. It then hides the right-side HUD and starts the slide-in coroutine that
	/// restores it.
	/// </summary>
	public void ShowChapterSection()
	{
		this.SetupSlideInSection();
		if (this.chapterSlideSection != null)
		{
			this.chapterSlideSection.alpha = 1f;
		}
		if (this.chapterSlideNumberText != null)
		{
			// Each text is looked up in localisation with an empty default. When the lookup yields
			// nothing, the raw id is displayed, so a missing key shows its id instead of a blank.
			this.chapterSlideNumberText.text = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].loadingNameID[_api.progressData.curStoryType], string.Empty);
			this.chapterSlideNumberText.color = this.defaultTextColor;
			if (this.chapterSlideNumberText.text == string.Empty)
			{
				this.chapterSlideNumberText.text = _api.levelSettings[_api.progressData.curLevel].loadingNameID[_api.progressData.curStoryType];
			}
		}
		if (this.chapterSlideNameText != null)
		{
			this.chapterSlideNameText.text = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].nameLocalID[_api.progressData.curStoryType], string.Empty);
			if (this.chapterSlideNameText.text == null || this.chapterSlideNameText.text == string.Empty)
			{
				this.chapterSlideNameText.text = _api.levelSettings[_api.progressData.curLevel].nameLocalID[_api.progressData.curStoryType];
			}
			this.chapterSlideNameText.color = this.defaultTextColor;
		}
		if (this.chapterSlideFlavourText != null)
		{
			this.chapterSlideFlavourText.text = _api.local.GetStringValue(_api.levelSettings[_api.progressData.curLevel].description[_api.progressData.curStoryType], string.Empty);
			if (this.chapterSlideFlavourText.text == null || this.chapterSlideFlavourText.text == string.Empty)
			{
				this.chapterSlideFlavourText.text = _api.levelSettings[_api.progressData.curLevel].description[_api.progressData.curStoryType];
			}
			this.chapterSlideFlavourText.color = this.defaultTextColor;
		}
		this.HideRightSide();
		if (this.slideInSectionIEnu != null)
		{
			base.StopCoroutine(this.slideInSectionIEnu);
		}
		// The chapter slide passes -1 here and the multiplayer hint passes 5. The value is handed
		// unchanged to _FadeOnTimerEffect.
		this.slideInSectionIEnu = this._ShowSlideInSectionOnTimer(-1f);
		base.StartCoroutine(this.slideInSectionIEnu);
	}

	/// <summary>
	/// Hides the tooltip, waits for _FadeOnTimerEffect on slideInSection to complete, then restores
	/// the right side and the tooltip and clears its own field. If the coroutine is stopped early
	/// by SetupSlideInSection or a newer slide-in, these restore steps never run; only the
	/// replacing coroutine brings them back.
	/// </summary>
	private IEnumerator _ShowSlideInSectionOnTimer(float timer = -1f)
	{
		if (this.tooltipSection != null)
		{
			this.tooltipSection.gameObject.SetActive(false);
		}
		yield return this._FadeOnTimerEffect(this.slideInSection, timer);
		this.ShowRightSide();
		if (this.tooltipSection != null)
		{
			this.tooltipSection.gameObject.SetActive(true);
		}
		this.slideInSectionIEnu = null;
		yield break;
	}

	/// <summary>
	/// Does nothing when the "Tutorial" PlayerPref is 0; it defaults to 1. While searching, it
	/// calls Cleanup on every hint whose id differs from target. If several hints share the id, the
	/// last one wins. If none match, it returns after the cleanup without touching the panel.
	/// </summary>
	public void ShowMPHints(string target)
	{
		if (PlayerPrefs.GetInt("Tutorial", 1) == 0)
		{
			return;
		}
		MPHintData mphintData = null;
		for (int i = 0; i < _api.UI.mpHintDatas.Length; i++)
		{
			if (_api.UI.mpHintDatas[i].id == target)
			{
				mphintData = _api.UI.mpHintDatas[i];
			}
			else
			{
				_api.UI.mpHintDatas[i].Cleanup();
			}
		}
		if (mphintData == null)
		{
			return;
		}
		mphintData.shown = true;
		this.SetupSlideInSection();
		if (this.mpSlideSection != null)
		{
			this.mpSlideSection.alpha = 1f;
		}
		if (this.mpSlideIcon != null)
		{
			this.mpSlideIcon.sprite = mphintData.icon;
			// The icon's CanvasGroup is hidden when the hint has no sprite, so no empty image
			// frame is drawn.
			this.mpSlideIcon.GetComponent<CanvasGroup>().alpha = (float)((this.mpSlideIcon.sprite == null) ? 0 : 1);
		}
		if (this.mpSlideTitleText != null)
		{
			this.mpSlideTitleText.text = _api.local.GetStringValue(mphintData.titleLocalID, string.Empty);
			if (this.mpSlideTitleText.text == string.Empty)
			{
				this.mpSlideTitleText.text = mphintData.titleLocalID;
			}
			this.mpSlideTitleText.color = this.defaultTextColor;
		}
		if (this.mpSlideBodyText != null)
		{
			this.mpSlideBodyText.text = _api.local.GetStringValue(mphintData.bodyLocalID, string.Empty);
			if (this.mpSlideBodyText.text == string.Empty)
			{
				this.mpSlideBodyText.text = mphintData.bodyLocalID;
			}
			this.mpSlideBodyText.color = this.defaultTextColor;
		}
		this.HideRightSide();
		if (this.slideInSectionIEnu != null)
		{
			base.StopCoroutine(this.slideInSectionIEnu);
		}
		this.slideInSectionIEnu = this._ShowSlideInSectionOnTimer(5f);
		base.StartCoroutine(this.slideInSectionIEnu);
	}

	/// <summary>
	/// Mirror of HideRightSide: both toggle the same four objects and the level section.
	/// </summary>
	private void ShowRightSide()
	{
		if (this.sightSwapIconSection != null)
		{
			this.sightSwapIconSection.gameObject.SetActive(true);
		}
		if (this.resourceAltCounterSection != null)
		{
			this.resourceAltCounterSection.gameObject.SetActive(true);
		}
		if (this.healthPackSection != null)
		{
			this.healthPackSection.gameObject.SetActive(true);
		}
		if (this.expMessageWrapper != null)
		{
			this.expMessageWrapper.SetActive(true);
		}
		this.ShowLevelSection();
	}

	private void HideRightSide()
	{
		if (this.sightSwapIconSection != null)
		{
			this.sightSwapIconSection.gameObject.SetActive(false);
		}
		if (this.resourceAltCounterSection != null)
		{
			this.resourceAltCounterSection.gameObject.SetActive(false);
		}
		if (this.healthPackSection != null)
		{
			this.healthPackSection.gameObject.SetActive(false);
		}
		if (this.expMessageWrapper != null)
		{
			this.expMessageWrapper.SetActive(false);
		}
		this.HideLevelSection();
	}

	/// <summary>
	/// Resets the scoreboard completely. It hides and deactivates the full board, hides every row
	/// and the placement bar, and cancels the fade and both pop coroutines. It also clears
	/// showingScoreboard so ShowScoreboard can run again.
	/// </summary>
	private void SetupScoreboard()
	{
		if (this.scoreboardSection != null)
		{
			this.scoreboardSection.alpha = 0f;
			this.scoreboardSection.interactable = false;
			this.scoreboardSection.blocksRaycasts = false;
			this.scoreboardSection.gameObject.SetActive(false);
		}
		if (this.scoreboardSectionFadeIEnu != null)
		{
			base.StopCoroutine(this.scoreboardSectionFadeIEnu);
			this.scoreboardSectionFadeIEnu = null;
		}
		for (int i = 0; i < this.scoreboardItems.Length; i++)
		{
			this.scoreboardItems[i].canvas.alpha = 0f;
			this.scoreboardItems[i].canvas.interactable = false;
			this.scoreboardItems[i].canvas.blocksRaycasts = false;
		}
		this.showingScoreboard = false;
		if (this.scoreboardPlacementSection != null)
		{
			this.scoreboardPlacementSection.alpha = 0f;
			this.scoreboardPlacementSection.interactable = false;
			this.scoreboardPlacementSection.blocksRaycasts = false;
		}
		if (this.scorebarPlayerPopIEnu != null)
		{
			base.StopCoroutine(this.scorebarPlayerPopIEnu);
			this.scorebarPlayerPopIEnu = null;
		}
		if (this.scorebarOtherPopIEnu != null)
		{
			base.StopCoroutine(this.scorebarOtherPopIEnu);
			this.scorebarOtherPopIEnu = null;
		}
	}

	/// <summary>
	/// Single player shows the two header sections and hides the scoreboard headers; multiplayer
	/// does the reverse.
	/// </summary>
	public void SetScoreboardHeaders()
	{
		if (this.headerLeftSection != null)
		{
			if (_api.gameManager.IsSinglePlayer)
			{
				this.headerLeftSection.alpha = 1f;
			}
			else
			{
				this.headerLeftSection.alpha = 0f;
			}
		}
		if (this.headerRightSection != null)
		{
			if (_api.gameManager.IsSinglePlayer)
			{
				this.headerRightSection.alpha = 1f;
			}
			else
			{
				this.headerRightSection.alpha = 0f;
			}
		}
		if (this.scoreboardHeaderLeft != null)
		{
			if (_api.gameManager.IsSinglePlayer)
			{
				this.scoreboardHeaderLeft.alpha = 0f;
			}
			else
			{
				this.scoreboardHeaderLeft.alpha = 1f;
			}
		}
		if (this.scoreboardHeaderRight != null)
		{
			if (_api.gameManager.IsSinglePlayer)
			{
				this.scoreboardHeaderRight.alpha = 0f;
			}
			else
			{
				this.scoreboardHeaderRight.alpha = 1f;
			}
		}
	}

	/// <summary>
	/// The placement bar appears only in multiplayer and only while the sight-swap repair icon has
	/// alpha 0. Any alpha above zero hides it.
	/// </summary>
	private void ScorebarSectionCheck()
	{
		if (_api.gameManager.IsSinglePlayer)
		{
			this.HideScorebarSection();
			return;
		}
		if (this.sightSwapRepairIconSection.alpha > 0f)
		{
			this.HideScorebarSection();
			return;
		}
		this.ShowScorebarSection();
	}

	private void ShowScorebarSection()
	{
		if (this.scoreboardPlacementSection != null)
		{
			this.scoreboardPlacementSection.alpha = 1f;
		}
	}

	private void HideScorebarSection()
	{
		if (this.scoreboardPlacementSection != null)
		{
			this.scoreboardPlacementSection.alpha = 0f;
		}
	}

	/// <summary>
	/// Like ShowScoreboard, it refuses to open while the repair icon is visible. It fades the board
	/// toward 1 with a 0.1 argument.
	/// </summary>
	private void ShowScoreboardSection()
	{
		if (this.scoreboardSection != null && this.sightSwapRepairIconSection.alpha == 0f)
		{
			if (this.scoreboardSectionFadeIEnu != null)
			{
				base.StopCoroutine(this.scoreboardSectionFadeIEnu);
			}
			this.scoreboardSectionFadeIEnu = this._FadeSectionEffect(this.scoreboardSection, 1f, 0.1f);
			base.StartCoroutine(this.scoreboardSectionFadeIEnu);
		}
	}

	private void HideScoreboardSection()
	{
		if (this.scoreboardSection != null)
		{
			if (this.scoreboardSectionFadeIEnu != null)
			{
				base.StopCoroutine(this.scoreboardSectionFadeIEnu);
			}
			this.scoreboardSectionFadeIEnu = this._FadeSectionEffect(this.scoreboardSection, 0f, 0.1f);
			base.StartCoroutine(this.scoreboardSectionFadeIEnu);
		}
	}

	public void SetCharacterName(string target)
	{
		if (this.scoreboardPlayerCharacterText != null)
		{
			this.scoreboardPlayerCharacterText.text = target.ToUpper();
		}
	}

	public void SetLevelName(string target)
	{
		if (this.scoreboardLevelTitle != null)
		{
			this.scoreboardLevelTitle.text = target.ToUpper();
		}
	}

	/// <summary>
	/// Fills rows in order from input. Row i is shown only when i &lt; input.Length, so surplus
	/// rows are hidden and surplus entries are ignored. A null input changes nothing. The row at
	/// localPos gets the player background colour. Player text reads "[localised character name]
	/// player name". Scores use "#00", which pads to at least two digits: 7 becomes "07", 123 stays
	/// "123".
	/// </summary>
	public void SetScoreboardInfo(ScoreboardInfo[] input, int localPos, int otherPos)
	{
		if (input != null)
		{
			if (this.scoreboardItems != null)
			{
				for (int i = 0; i < this.scoreboardItems.Length; i++)
				{
					if (i < input.Length)
					{
						this.scoreboardItems[i].canvas.alpha = 1f;
						this.scoreboardItems[i].background.color = ((i == localPos) ? this.scoreboardPlayerBackColour : this.scoreboardDefaultBackColour);
						this.scoreboardItems[i].playerText.text = "[" + _api.local.GetStringValue(_api.upgradeData.playableCharacters[input[i].characterID].localNameID, string.Empty) + "] " + input[i].playerName;
						this.scoreboardItems[i].playerScore.text = input[i].playerScore.ToString("#00");
						this.scoreboardItems[i].playerImage.sprite = input[i].playerIcon;
						if (input[i].leader)
						{
							this.scoreboardItems[i].leaderStar.color = Color.white;
						}
						else
						{
							this.scoreboardItems[i].leaderStar.color = Color.clear;
						}
					}
					else
					{
						this.scoreboardItems[i].canvas.alpha = 0f;
					}
				}
			}
			// Both bars fill as score divided by maxPoint. For example, with maxPoint 20, a score
			// of 5 fills a quarter of the bar.
			float maxPoint = _api.multiplayer.maxPoint;
			if (this.scoreboardPlayerBar != null && localPos >= 0 && localPos < input.Length)
			{
				this.scoreboardPlayerBar.fillAmount = input[localPos].playerScore / maxPoint;
			}
			if (this.scoreboardPlayerScoreText != null && localPos >= 0 && localPos < input.Length)
			{
				this.scoreboardPlayerScoreText.text = input[localPos].playerScore.ToString("#00");
			}
			// Unlike SetCharacterName, this writes the player name, not upper-cased.
			if (this.scoreboardPlayerCharacterText != null && localPos >= 0 && localPos < input.Length)
			{
				this.scoreboardPlayerCharacterText.text = input[localPos].playerName;
			}
			// An otherPos outside input counts as no opponent: the bar is emptied and the texts
			// become "--" and "???".
			bool hasOther = otherPos < input.Length && otherPos >= 0;
			if (this.scoreboardOthersBar != null)
			{
				if (hasOther)
				{
					this.scoreboardOthersBar.fillAmount = input[otherPos].playerScore / maxPoint;
				}
				else
				{
					this.scoreboardOthersBar.fillAmount = 0f;
				}
			}
			if (this.scoreboardOthersScoreText != null)
			{
				if (hasOther)
				{
					this.scoreboardOthersScoreText.text = input[otherPos].playerScore.ToString("#00");
				}
				else
				{
					this.scoreboardOthersScoreText.text = "--";
				}
			}
			if (this.scoreboardOtherNameText != null)
			{
				if (hasOther)
				{
					this.scoreboardOtherNameText.text = input[otherPos].playerName;
				}
				else
				{
					this.scoreboardOtherNameText.text = "???";
				}
			}
			// The local player keeps first-place icon 0 when there is no opponent or on a tie,
			// e.g. 10 against 10. Icon 1 is shown only when the other player is strictly ahead.
			if (!hasOther || input[localPos].playerScore >= input[otherPos].playerScore)
			{
				this.scoreboardFirstPlaceIcon[0].gameObject.SetActive(true);
				this.scoreboardFirstPlaceIcon[1].gameObject.SetActive(false);
			}
			else
			{
				this.scoreboardFirstPlaceIcon[0].gameObject.SetActive(false);
				this.scoreboardFirstPlaceIcon[1].gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Ignored while the board is already showing or the repair icon is visible. The flag is set
	/// before hiding the general GUI, fading the board in and showing the timer.
	/// </summary>
	public void ShowScoreboard()
	{
		if (this.showingScoreboard || this.sightSwapRepairIconSection.alpha != 0f)
		{
			return;
		}
		this.showingScoreboard = true;
		this.HideAllGUISection();
		this.ShowScoreboardSection();
		this.ShowTimerSection();
	}

	/// <summary>
	/// Has no guard: it always fades the board out, restores the default GUI and clears the flag,
	/// even if the board was never shown.
	/// </summary>
	public void HideScoreboard()
	{
		this.HideScoreboardSection();
		this.ShowDefaultGUISection();
		this.showingScoreboard = false;
	}

	/// <summary>
	/// Restarting cancels a pop still running on the same RectTransform, so two pops never compete.
	/// The same applies to PopOtherScorebar.
	/// </summary>
	public void PopPlayerScorebar()
	{
		if (this.scorebarPlayerPopIEnu != null)
		{
			base.StopCoroutine(this.scorebarPlayerPopIEnu);
		}
		this.scorebarPlayerPopIEnu = this._PopSectionEffect(this.scoreboardPlayerScoreText.rectTransform, 1.25f, 0.1f);
		base.StartCoroutine(this.scorebarPlayerPopIEnu);
	}

	public void PopOtherScorebar()
	{
		if (this.scorebarOtherPopIEnu != null)
		{
			base.StopCoroutine(this.scorebarOtherPopIEnu);
		}
		this.scorebarOtherPopIEnu = this._PopSectionEffect(this.scoreboardOthersScoreText.rectTransform, 1.25f, 0.1f);
		base.StartCoroutine(this.scorebarOtherPopIEnu);
	}

	/// <summary>
	/// fatigueShowDirection is 1 while fading in, -1 while fading out and 0 after setup. Show runs
	/// only when it isn't already 1, and Hide only when it isn't already -1. Repeated per-frame
	/// calls therefore don't restart the fade, while from 0 either call proceeds.
	/// </summary>
	private void ShowFatigueSection()
	{
		if (this.fatigueSection != null && this.fatigueShowDirection <= 0)
		{
			this.fatigueShowDirection = 1;
			if (this.fatigueFadeIEnu != null)
			{
				base.StopCoroutine(this.fatigueFadeIEnu);
			}
			this.fatigueFadeIEnu = this._FadeSectionEffect(this.fatigueSection, 1f, 0f);
			base.StartCoroutine(this.fatigueFadeIEnu);
		}
	}

	private void HideFatigueSection()
	{
		if (this.fatigueSection != null && this.fatigueShowDirection >= 0)
		{
			this.fatigueShowDirection = -1;
			if (this.fatigueFadeIEnu != null)
			{
				base.StopCoroutine(this.fatigueFadeIEnu);
			}
			this.fatigueFadeIEnu = this._FadeSectionEffect(this.fatigueSection, 0f, 0f);
			base.StartCoroutine(this.fatigueFadeIEnu);
		}
	}

	/// <summary>
	/// Direction 0 lets the next Show or Hide go through.
	/// </summary>
	private void SetupFatigueSection()
	{
		if (this.fatigueSection != null)
		{
			this.fatigueSection.alpha = 0f;
			this.fatigueSection.interactable = false;
			this.fatigueSection.blocksRaycasts = false;
		}
		if (this.fatigueFadeIEnu != null)
		{
			base.StopCoroutine(this.fatigueFadeIEnu);
			this.fatigueFadeIEnu = null;
		}
		this.fatigueShowDirection = 0;
	}

	/// <summary>
	/// Maps tiredness above fatigueThreshold linearly onto 0..1 and clamps the result. For example,
	/// with a threshold of 0.4, tiredness 0.7 gives 0.3 / 0.6 = 0.5, and tiredness 0.3 gives a
	/// negative value clamped to 0. Every metre gets the same fill.
	/// </summary>
	public void SetFatigueMetre(float tiredness)
	{
		float fill = Mathf.Min(1f, Mathf.Max(0f, (tiredness - this.fatigueThreshold) / (1f - this.fatigueThreshold)));
		if (this.fatigueMetres != null)
		{
			for (int i = 0; i < this.fatigueMetres.Length; i++)
			{
				this.fatigueMetres[i].fillAmount = fill;
			}
		}
		if (this.fatigueIcon != null)
		{
			// Zero tiredness hides a visible section. Otherwise the section hides while sight swap
			// is active, and shows only if not fully visible and the lens shatterVal is exactly 0.
			if (tiredness == 0f)
			{
				if (this.fatigueSection.alpha > 0f)
				{
					this.HideFatigueSection();
				}
			}
			else
			{
				bool sightSwapActive = _api.abilities.sightSwap.IsActive(_api.localPlayerEntity);
				if (sightSwapActive)
				{
					this.HideFatigueSection();
				}
				else if (this.fatigueSection.alpha < 1f && _api.localPlayerEntity.GetState<IPlayerState>().invLens.shatterVal == 0f)
				{
					this.ShowFatigueSection();
				}
			}
			// The icon follows the fill: below 0.33 uses the fast sprite, below 0.67 the mid
			// sprite, otherwise the slow sprite. A fill of 0.5 picks mid.
			if (fill < 0.33)
			{
				this.fatigueIcon.sprite = this.fatigueFastSprite;
			}
			else if (fill < 0.67)
			{
				this.fatigueIcon.sprite = this.fatigueMidSprite;
			}
			else
			{
				this.fatigueIcon.sprite = this.fatigueSlowSprite;
			}
		}
	}

	public void SetFatigueLock(bool on)
	{
		if (this.fatigueLockIcon != null)
		{
			this.fatigueLockIcon.gameObject.SetActive(on);
		}
	}

	private void ShowTooltipSection()
	{
		if (this.tooltipSection != null)
		{
			if (this.tooltipFadeIEnu != null)
			{
				base.StopCoroutine(this.tooltipFadeIEnu);
			}
			this.tooltipFadeIEnu = this._FadeSectionEffect(this.tooltipSection, 1f, 0f);
			base.StartCoroutine(this.tooltipFadeIEnu);
		}
	}
	private void HideTooltipSection()
	{
		if (this.tooltipSection != null)
		{
			if (this.tooltipFadeIEnu != null)
			{
				base.StopCoroutine(this.tooltipFadeIEnu);
			}
			this.tooltipFadeIEnu = this._FadeSectionEffect(this.tooltipSection, 0f, 0f);
			base.StartCoroutine(this.tooltipFadeIEnu);
		}
	}

	private void SetupTooltipSection()
	{
		if (this.tooltipFadeIEnu != null)
		{
			base.StopCoroutine(this.tooltipFadeIEnu);
			this.tooltipFadeIEnu = null;
		}
	}

	public void SetTooltipDisplay()
	{
	}

	public void ShowObjectiveSection()
	{
		if (this.objectiveSection != null)
		{
			if (this.objectiveFadeIEnu != null)
			{
				base.StopCoroutine(this.objectiveFadeIEnu);
			}
			this.objectiveFadeIEnu = this._FadeSectionEffect(this.objectiveSection, 1f, 0f);
			base.StartCoroutine(this.objectiveFadeIEnu);
		}
	}

	public void HideObjectiveSection()
	{
		if (this.objectiveSection != null)
		{
			if (this.objectiveFadeIEnu != null)
			{
				base.StopCoroutine(this.objectiveFadeIEnu);
			}
			this.objectiveFadeIEnu = this._FadeSectionEffect(this.objectiveSection, 0f, 0f);
			base.StartCoroutine(this.objectiveFadeIEnu);
		}
	}

	/// <summary>
	/// Clears the objective queue and current text, hides the section and wrapper, blanks the text,
	/// and cancels both the fade and the animation coroutines.
	/// </summary>
	private void SetupObjectiveSection()
	{
		this.objectiveQueue.Clear();
		if (this.objectiveSection != null)
		{
			this.objectiveSection.alpha = 0f;
			this.objectiveSection.interactable = false;
			this.objectiveSection.blocksRaycasts = false;
		}
		if (this.objectiveWrapper != null)
		{
			this.objectiveWrapper.alpha = 0f;
			this.objectiveWrapper.interactable = false;
			this.objectiveWrapper.blocksRaycasts = false;
		}
		if (this.objectiveText != null)
		{
			this.objectiveText.text = string.Empty;
		}
		if (this.objectiveFadeIEnu != null)
		{
			base.StopCoroutine(this.objectiveFadeIEnu);
			this.objectiveFadeIEnu = null;
		}
		if (this.objectiveAnimIEnu != null)
		{
			base.StopCoroutine(this.objectiveAnimIEnu);
			this.objectiveAnimIEnu = null;
		}
		this.currentObjectiveText = string.Empty;
	}

	/// <summary>
	/// Resolves target to display text without any animation. The last matching entry wins, and
	/// localisation falls back to the raw id. An unknown id sets currentObjectiveText empty but
	/// leaves the on-screen text unchanged.
	/// </summary>
	public void SetTargetObjective(string target)
	{
		string text = string.Empty;
		for (int i = 0; i < _api.UI.objectiveDisplays.Length; i++)
		{
			if (_api.UI.objectiveDisplays[i].id == target)
			{
				text = _api.local.GetStringValue(_api.UI.objectiveDisplays[i].displayLocal, string.Empty);
				if (text == string.Empty)
				{
					text = _api.UI.objectiveDisplays[i].displayLocal;
				}
			}
		}
		this.currentObjectiveText = text;
		if (text != string.Empty && this.objectiveText != null)
		{
			this.objectiveText.text = this.currentObjectiveText;
		}
	}

	/// <summary>
	/// After clearing, HideObjective fades the wrapper out, and that fade can then start the next
	/// queued objective.
	/// </summary>
	public void ClearObjectives()
	{
		this.currentObjectiveText = string.Empty;
		if (this.objectiveText != null)
		{
			this.objectiveText.text = string.Empty;
		}
		this.HideObjective();
	}

	/// <summary>
	/// Cancels any objective animation, including one midway through a finish, before starting
	/// _ShowObjective.
	/// </summary>
	public void ShowTargetObjective(string target)
	{
		if (this.objectiveAnimIEnu != null)
		{
			base.StopCoroutine(this.objectiveAnimIEnu);
		}
		this.objectiveAnimIEnu = this._ShowObjective(target);
		base.StartCoroutine(this.objectiveAnimIEnu);
	}

	/// <summary>
	/// Runs only while an objective is current. _FinishObjective empties currentObjectiveText at
	/// once, so a second call during the animation does nothing.
	/// </summary>
	public void FinishObjective()
	{
		if (this.currentObjectiveText != null && this.currentObjectiveText.Length > 0)
		{
			if (this.objectiveAnimIEnu != null)
			{
				base.StopCoroutine(this.objectiveAnimIEnu);
			}
			this.objectiveAnimIEnu = this._FinishObjective(true);
			base.StartCoroutine(this.objectiveAnimIEnu);
		}
	}

	/// <summary>
	/// The queue is read only when a hide fade completes, so queued objectives appear one after
	/// another in insertion order.
	/// </summary>
	public void QueueObjective(string nextObjective)
	{
		this.objectiveQueue.Add(nextObjective);
	}

	/// <summary>
	/// Instant show, with no fade, and only when there is text to show.
	/// </summary>
	public void ShowCurrentObjective()
	{
		if (this.currentObjectiveText != null && !(this.currentObjectiveText == string.Empty) && this.objectiveWrapper != null)
		{
			this.objectiveWrapper.alpha = 1f;
		}
	}

	public void HideCurrentObjective()
	{
		if (this.objectiveWrapper != null)
		{
			this.objectiveWrapper.alpha = 0f;
		}
	}

	public void ShowObjectiveOnTimer()
	{
		if (this.objectiveAnimIEnu != null)
		{
			base.StopCoroutine(this.objectiveAnimIEnu);
		}
		this.objectiveAnimIEnu = this._ObjectiveShowOnTimer();
		base.StartCoroutine(this.objectiveAnimIEnu);
	}

	public void HideObjective()
	{
		if (this.objectiveAnimIEnu != null)
		{
			base.StopCoroutine(this.objectiveAnimIEnu);
		}
		this.objectiveAnimIEnu = this._HideObjective(true);
		base.StartCoroutine(this.objectiveAnimIEnu);
	}

	/// <summary>
	/// Resolves the id the same way SetTargetObjective does. If a different objective is showing,
	/// it first plays the finish sequence with cleanup false, so the nested hide leaves
	/// objectiveAnimIEnu alone. The same text skips straight to the fade-in. An unknown id leaves
	/// currentObjectiveText empty and nothing is shown.
	/// </summary>
	private IEnumerator _ShowObjective(string target)
	{
		string newValue = string.Empty;
		for (int i = 0; i < _api.UI.objectiveDisplays.Length; i++)
		{
			if (_api.UI.objectiveDisplays[i].id == target)
			{
				newValue = _api.local.GetStringValue(_api.UI.objectiveDisplays[i].displayLocal, string.Empty);
				if (newValue == string.Empty)
				{
					newValue = _api.UI.objectiveDisplays[i].displayLocal;
				}
			}
		}
		if (this.currentObjectiveText != null && !(this.currentObjectiveText == string.Empty) && !(newValue == this.currentObjectiveText))
		{
			yield return this._FinishObjective(false);
		}
		this.currentObjectiveText = newValue;
		if (newValue != string.Empty)
		{
			if (this.objectiveText != null)
			{
				this.objectiveText.text = newValue;
			}
			yield return this._ObjectiveShowOnTimer();
		}
		this.objectiveAnimIEnu = null;
		yield break;
	}

	/// <summary>
	/// Resets the completion fill, then eases the wrapper alpha from its current value to 1 with
	/// SmoothStep as masterTimer advances. Progress is elapsed time divided by objectiveShowSpeed.
	/// For example, with a speed of 0.5, after 0.25 the progress is 0.5 and alpha sits midway.
	/// Alpha is forced to 1 at the end, since the last frame may stop short.
	/// </summary>
	private IEnumerator _ObjectiveShowOnTimer()
	{
		if (this.objectiveCompleteIcon != null)
		{
			this.objectiveCompleteIcon.fillAmount = 0f;
		}
		float timer = this.masterTimer + this.objectiveShowSpeed;
		float origA = this.objectiveWrapper.alpha;
		while (timer >= this.masterTimer)
		{
			this.objectiveWrapper.alpha = Mathf.SmoothStep(origA, 1f, (this.masterTimer + this.objectiveShowSpeed - timer) / this.objectiveShowSpeed);
			yield return new WaitForEndOfFrame();
		}
		this.objectiveWrapper.alpha = 1f;
		yield break;
	}

	/// <summary>
	/// Clears currentObjectiveText immediately and forces the wrapper visible. It fills the
	/// completion icon over objectiveShowSpeed of masterTimer, holds for objectiveShowDuration
	/// seconds through WaitForSeconds, then hides, passing cleanup through.
	/// </summary>
	private IEnumerator _FinishObjective(bool cleanup = true)
	{
		this.currentObjectiveText = string.Empty;
		float timer = this.masterTimer + this.objectiveShowSpeed;
		this.objectiveWrapper.alpha = 1f;
		timer = this.masterTimer + this.objectiveShowSpeed;
		while (timer >= this.masterTimer)
		{
			this.objectiveCompleteIcon.fillAmount = Mathf.SmoothStep(0f, 1f, (this.masterTimer + this.objectiveShowSpeed - timer) / this.objectiveShowSpeed);
			yield return new WaitForEndOfFrame();
		}
		this.objectiveCompleteIcon.fillAmount = 1f;
		yield return new WaitForSeconds(this.objectiveShowDuration);
		yield return this._HideObjective(cleanup);
		yield break;
	}

	/// <summary>
	/// Fades from 1 regardless of the current alpha, so the curve always spans the full range over
	/// objectiveShowSpeed. With cleanup false, the field stays pointing at the outer coroutine that
	/// called this one.
	/// </summary>
	private IEnumerator _HideObjective(bool cleanup = true)
	{
		float timer = this.masterTimer + this.objectiveShowSpeed;
		while (timer >= this.masterTimer)
		{
			this.objectiveWrapper.alpha = Mathf.SmoothStep(1f, 0f, (this.masterTimer + this.objectiveShowSpeed - timer) / this.objectiveShowSpeed);
			yield return new WaitForEndOfFrame();
		}
		this.objectiveWrapper.alpha = 0f;
		if (cleanup)
		{
			this.objectiveAnimIEnu = null;
		}
		// Runs after the fade-out: the queued objective starts via ShowTargetObjective, which
		// replaces objectiveAnimIEnu, so a later StopCoroutine call reaches it.
		if (this.objectiveQueue.Count > 0)
		{
			string target = this.objectiveQueue[0];
			this.objectiveQueue.RemoveAt(0);
			this.ShowTargetObjective(target);
		}
		yield break;
	}

	/// <summary>
	/// Same stop-then-start pattern as the other section fades, passing 1 and 0 to
	/// _FadeSectionEffect.
	/// </summary>
	private void ShowRecordingSpawnSection()
	{
		if (this.recordingSpawnSection != null)
		{
			if (this.recordingSpawnFadeIEnu != null)
			{
				base.StopCoroutine(this.recordingSpawnFadeIEnu);
			}
			this.recordingSpawnFadeIEnu = this._FadeSectionEffect(this.recordingSpawnSection, 1f, 0f);
			base.StartCoroutine(this.recordingSpawnFadeIEnu);
		}
	}
}

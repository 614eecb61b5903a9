using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dollhouse;
using Dollhouse.PlayerController;
using Bolt;
using TMPro;

public partial class GUIControllerV2 : MonoBehaviour {

	public void MouseIconPop() { //used to 'pop'/expand mouse icon when doing a 'normal' click
		if (mouseIconAnimationIEnu != null) {
			StopCoroutine(mouseIconAnimationIEnu);	
		}
		mouseIconAnimationIEnu = _MouseIconPop();
		StartCoroutine(mouseIconAnimationIEnu);
	}
	
	IEnumerator _MouseIconPop() {
		// The pop lasts as long as the curve's last key time, so an empty mousePopCurve throws
		// here; this coroutine only waits out that time and clears its handle.
		float duration = mousePopCurve.keys[mousePopCurve.length-1].time;
		float timer = masterTimer + duration;
		// masterTimer is compared against an end time taken at start, so the loop ends once
		// masterTimer has advanced by duration; it never ends if masterTimer stops advancing.
		while (timer >= masterTimer) {
			yield return null;
		}
		mouseIconAnimationIEnu = null;
	}
	
	/// <summary>
	/// Clears every centre icon and both resource sections, so each Mouse* setter below shows
	/// exactly one icon on a blank centre.
	/// </summary>
	void CleanupCenterIcons() {

		for (int i =0; i < centerImages.Count; i++) {
			if (centerImages[i] != null) {
				centerImages[i].color = Color.clear;
			}
		}
		if (chalkResourcesSection != null) {
			chalkResourcesSection.alpha = 0.0f;
		}
		if (keysResourcesSection != null) {
			keysResourcesSection.alpha = 0.0f;
		}
	
	}

	public void MouseDetected () { //used to show 'focused' cursor icon
		CleanupCenterIcons();
		if (mouseLeftIcon != null) {
			mouseLeftIcon.color = cursorFocusedColor;
		}

	}
	public void MouseDefault () { //used to show normal cursor icon
		CleanupCenterIcons();
		if (mouseLeftIcon != null) {
			mouseLeftIcon.color = cursorUnfocusedColor;
		}

	}
	
	public void MouseKillableOn() { //used to show normal 'kill' cursor icon
		CleanupCenterIcons();
		if (killableIcon != null) {
			killableIcon.color = cursorUnfocusedColor;
		}
	}

	public void MouseChalkOn() { //used to show normal 'chalk' cursor icon
		CleanupCenterIcons();
		if (chalkCenterIcon != null) {
			chalkCenterIcon.color = cursorUnfocusedColor;
		}
		if (chalkResourcesSection != null) {
			chalkResourcesSection.alpha = 1.0f;
		}
	}
	
	public void MouseInteractableOn() { //used to show normal 'interact' cursor icon
		CleanupCenterIcons();
		if (interactCenterIcon != null) {
			interactCenterIcon.color = cursorUnfocusedColor;
		}
	}
	
	/// <summary>
	/// Order matters: MouseInteractableOn clears the centre first, so the keys section has to be
	/// raised after it or it would be hidden again.
	/// </summary>
	public void MouseDoorLocked() { //shows interact icon together with the keys section
		MouseInteractableOn();
		if (keysResourcesSection != null) {
			keysResourcesSection.alpha = 1.0f;
		}
	}
	
	public void SetDurationMetre(float currentTimer) { //updates the duration fill of the current ability
		if (durationMetre != null) {
			float tempFill = 0.0f;
			// A list position past the end of abilityList[0] leaves the metre empty instead of
			// throwing; it indexes the first ability list whatever the display.
			if (listPosition[(int)currentDisplay] < abilityList[0].Count) {
				GUIAbilityInfo currentAbility = abilityList[0][listPosition[(int)currentDisplay]];
				// Timers below zero or above the ability duration show an empty metre; e.g.
				// duration 4 and timer 1 gives fill 0.75, the remaining share. A zero duration
				// with timer 0 divides 0 by 0, and Clamp01 of NaN gives 0.
				if (currentTimer >= 0.0f && currentTimer <= currentAbility.duration) {
					tempFill = Mathf.Clamp01((currentAbility.duration - currentTimer) / (currentAbility.duration));
				}
			}
			durationMetre.fillAmount = tempFill;
		}
	}

	public void ShowFlashIndicator() { //shows the smoke screen bomb indicator
		if (flashIndicatorSectionIEnu != null) {
			StopCoroutine(flashIndicatorSectionIEnu);
		}
		// The flash indicator is only started while the repair section is fully transparent; any
		// running one has already been stopped, so a call during repair cancels it with nothing
		// shown.
		if (sightSwapRepairIconSection.alpha == 0) {
			flashIndicatorSectionIEnu = _ShowFlashIndicator();
			StartCoroutine(flashIndicatorSectionIEnu);
		}
	}
	
	public IEnumerator _ShowFlashIndicator() {
		if (flashIndicator != null) {
			float timer = masterTimer + flashIndicatorDuration;
			while (timer >= masterTimer) {
				// SmoothStep from 2 down to 0 keeps alpha at or above 1 for the first half, since
				// CanvasGroup alpha clamps at 1; the fade is visible only in the second half. E.g.
				// duration 1, at 0.5s it gives 1.0.
				flashIndicator.alpha = Mathf.SmoothStep(2.0f, 0.0f, (masterTimer + flashIndicatorDuration - timer) / flashIndicatorDuration);
				yield return new WaitForEndOfFrame();
			}
			flashIndicator.alpha = 0.0f;
		}
		flashIndicatorSectionIEnu = null;
	}
	
	public void ShowTeleportIndicator() { //shows the teleport indicator while aiming an aimable ability
		if (teleportIndicator != null) {
			Ability a = _api.abilities.GetCurrentAbility(_api.localPlayerEntity);
			if (a != null && a.isAimable && _api.localPlayer.aimed) {
				teleportIndicator.alpha = 1f;
			} else {
				teleportIndicator.alpha = 0f;
			}
		}
	}

	public void ShowDetectiveScanIcon(bool show) { //shows the 'detective scan' Icon
		if (detectiveScanIndicatorIcon != null) {
			detectiveScanIndicatorIcon.gameObject.SetActive(show);
		}
	}
	public void DisplayUseAbilityHotkey(bool toShow) { //shows the 'use ability' instruction cue
		if (useAbilityHotkey != null) {
			useAbilityHotkey.gameObject.SetActive(toShow);
		}
	}

	
	public bool IsPuslsingSightSwapIcon {//used to get boolean; determine whether currently pulsing up/down
		get { return sighSwapIsPulsing; }
	}
	
	public void ShowSightSwapSection() { //show 'sightswap' notification on screen
		if (headerSection != null && !sightswaplock) {
			if (sightSwapSectionFadeIEnu != null) {
				StopCoroutine(sightSwapSectionFadeIEnu);
			}
			sightSwapSectionFadeIEnu = _FadeSectionEffect(headerSection, 1.0f, 0.0f);
			StartCoroutine(sightSwapSectionFadeIEnu);
		}
	}
	
	public void CheckSwapSection() {
		// Repair takes priority: while the lens is shattered at all, only the repair and health
		// pack sections are shown and the lock and active checks are skipped.
		IPlayerState entityState = _api.localPlayerEntity.GetState<IPlayerState>();
		if(entityState.invLens.shatterVal > 0f){
		ShowRepairingSection();
		ShowHealthPackSection();
		return;
		}
		
		// When sight swap is locked all its sections stay hidden; the flash section still comes
		// back unless the player controller has locked the flashlight.
		if (sightswaplock){
			HideAllSightSwapSections();
			if(_api.abilities.sightSwap.IsActive(_api.localPlayerEntity) == false){
				ShowHealthPackSection();
			}
			
			bool flashlock = _api.localPlayerEntity.GetComponent<Dollhouse.PlayerController.PlayerController>().flashlightLock;
			if (!flashlock){
				_api.UI.hudDisplay.ShowFlashSection();
			}
			return;		
		}
	
	
	// While sight swap is active the return icon replaces the swap icon and the health pack
	// section is hidden.
	if(_api.abilities.sightSwap.IsActive(_api.localPlayerEntity) == true){
			ShowReturnIconSection();
			HideHealthPackSection();
			return;
		}
	
		
		// The lock was already handled above, so this check always passes here.
		bool sswaplock = sightswaplock;
		if(sswaplock == false){
			ShowSightSwapIconSection();
		}
		ShowHealthPackSection();
	}

	public void ShowFadeSightSwapSection() { //runs the timed fade on 'sightswap' notification
		if (headerSection != null) {
			if (sightSwapSectionFadeIEnu != null) {
				StopCoroutine(sightSwapSectionFadeIEnu);
			}
			sightSwapSectionFadeIEnu = _FadeOnTimerEffect(headerSection, -1.0f);
			StartCoroutine(sightSwapSectionFadeIEnu);
		}
	
	}

	public void ShowFlashSection() { //show 'flash bomb' icon
		if (flashSection != null) {
			flashSection.alpha = 1.0f;
			flashSection.gameObject.SetActive(true);
		}
	}
	
	public void HideFlashSection() {
		if (flashSection != null) {
			flashSection.alpha = 0.0f;
			flashSection.gameObject.SetActive(false);
		}
	}
	
	public void SightSwapPulseToggle(bool setEnable = false, bool isEnemy = false) { //toggle the pulsing of sight swap icon
		// isEnemy only sets the colour target; SightSwapAnimatePulse moves towards it each frame,
		// so this has no visible effect unless that is called every frame.
		sighSwapIsPulsing = setEnable;

		if (isEnemy) {
			sightSwapColTargetVal = 1f;
		} else {
			sightSwapColTargetVal = 0f;
		}
	}
	
	public void SightSwapAnimatePulse() { //re-active Colour pulsing icon when force shut down
		// Sine at 1.5 cycles per second mapped from -1..1 into 0..1.
		float tcurVal = (Mathf.Sin(Time.time * Mathf.PI * 3f) + 1f) / 2f;
		
		//1 - lerp in change from 0 to 1
		sightSwapColCurVal = Mathf.Lerp(sightSwapColCurVal, sightSwapColTargetVal, Time.deltaTime*5f);
		
		bool teamMode = false;
		// Red is used only when the network is running and the game manager reports single player;
		// otherwise the target colour is orange.
		if (BoltNetwork.IsRunning && _api.gameManager.IsSinglePlayer){
			teamMode = true;
		}

		Color tempCol = Color.Lerp(Color.white, teamMode ? Color.red: new Color(1f, 0.65f, 0.0f), sightSwapColCurVal);

		
		//2 - current size lerp in-out when active
		if (sighSwapIsPulsing) {
			sightSwapPulseCurVal = Mathf.Lerp(sightSwapPulseCurVal, tcurVal, Time.deltaTime*5f);
		} else { //3 - current size lerp back out back to normal size when not active
			sightSwapPulseCurVal = Mathf.Lerp(sightSwapPulseCurVal, 0.0f, Time.deltaTime*5f);
		}
		
		//4 - apply current size to current icon
		float tempScale = Mathf.Lerp(1.0f, 1.39f, sightSwapPulseCurVal);
		// Both rings are dereferenced without a null check, so either missing throws every call.
		sightSwapRingImage.rectTransform.localScale = Vector3.one * tempScale;
		sightSwapRingImage.color = tempCol;

		//5 - do same for return icon as well
		returnRingImage.rectTransform.localScale = Vector3.one * tempScale;
		returnRingImage.color = tempCol;
	}
	
	public void ShowSightSwapIcon() { //show 'sightswap' ready icon on screen
		if (sightSwapIconSection != null) {
			if (sightSwapIconSectionFadeIEnu != null) {
				StopCoroutine(sightSwapIconSectionFadeIEnu);
			}
			sightSwapIconSectionFadeIEnu = _FadeSectionEffect(sightSwapIconSection, 1.0f, 0.0f);
			StartCoroutine(sightSwapIconSectionFadeIEnu);
		}
	}
	
	public void HideSightSwapSection() { //hide 'sightswap' notification on screen
		if (headerSection != null) {
			if (sightSwapSectionFadeIEnu != null) {
				StopCoroutine(sightSwapSectionFadeIEnu);
			}
			sightSwapSectionFadeIEnu = _FadeSectionEffect(headerSection, 0.0f, 0.0f);
			StartCoroutine(sightSwapSectionFadeIEnu);
		}
	}
	
	public void HideSightSwapIcon() { //hide 'sightswap' ready icon on screen
		if (sightSwapIconSection != null) {
			if (sightSwapIconSectionFadeIEnu != null) {
				StopCoroutine(sightSwapIconSectionFadeIEnu);
			}
			sightSwapIconSectionFadeIEnu = _FadeSectionEffect(sightSwapIconSection, 0.0f, 0.0f);
			StartCoroutine(sightSwapIconSectionFadeIEnu);
		}
	}
	
	void HeaderNewClueValue() { //feeds the coroutine with new fill value for clues filler
		if (headerFillClues != null) {
			if (headerFillCluesIEnu != null) {
				StopCoroutine(headerFillCluesIEnu);
			}
			// The clues counter feeds the clue header; a zero or negative max shows an empty bar
			// instead of dividing by zero.
			if (resourceCounters[(int)GUICounterType.CLUES].maxCount > 0) {
				headerFillCluesIEnu = _HeaderNewClueValue((float)resourceCounters[(int)GUICounterType.CLUES].currentCount / (float)resourceCounters[(int)GUICounterType.CLUES].maxCount);
			} else {
				headerFillCluesIEnu = _HeaderNewClueValue(0.0f);
			}
			StartCoroutine(headerFillCluesIEnu);
		}
	}
	
	//this will smoothly increment/decrement the fill value of clues
	IEnumerator _HeaderNewClueValue(float newValue) {
		float timer = 0.0f;
		float origSpot = headerFillClues.fillAmount;
		timer = masterTimer + headerFillSpeed;
		while (timer >= masterTimer) {
			headerFillClues.fillAmount = Mathf.SmoothStep(origSpot, newValue, (masterTimer + headerFillSpeed - timer) / headerFillSpeed);
			yield return null;
		}
		headerFillClues.fillAmount = newValue;
		// The completed clue header text appears only once the fill reaches 1, after the animation
		// ends.
		if (newValue >= 1f){
			headerTextClues.text = headerStringClues[1];
		} else {
			headerTextClues.text = headerStringClues[0];
		}
	}
	
	void HeaderNewRecordingValue() { //feeds the coroutine with new fill value for recording filler
		if (headerFillReel != null) {
			if (headerFillReelIEnu != null) {
				StopCoroutine(headerFillReelIEnu);
			}
			// Resource counter 1 feeds the recording header, with the same zero-max guard as the
			// clues.
			if (resourceCounters[(int)GUICounterType.REEL].maxCount > 0) {
				headerFillReelIEnu = _HeaderNewRecordingValue((float)resourceCounters[(int)GUICounterType.REEL].currentCount / (float)resourceCounters[(int)GUICounterType.REEL].maxCount);
			} else {
				headerFillReelIEnu = _HeaderNewRecordingValue(0.0f);
			}
			StartCoroutine(headerFillReelIEnu);
		}
	}
	
	//this will smoothly increment/decrement the fill value of recordings
	IEnumerator _HeaderNewRecordingValue(float newValue) {
		float timer = 0.0f;
		float origSpot = headerFillReel.fillAmount;
		timer = masterTimer + headerFillSpeed;
		while (timer >= masterTimer) {
			headerFillReel.fillAmount = Mathf.SmoothStep(origSpot, newValue, (masterTimer + headerFillSpeed - timer) / headerFillSpeed);
			yield return null;
		}
		headerFillReel.fillAmount = newValue;
		// This needs an exact 1, so the count must equal the max; the lock icon only pops when the
		// bar was below 1 before, so repeated full updates don't pop it again.
		if (newValue == 1f){
			// The header string is used as a localisation key; a null or empty lookup falls back
			// to the raw string.
			headerTextReel.text = _api.local.GetStringValue(headerStringReel[1], string.Empty);
			if (headerTextReel.text == null || headerTextReel.text == string.Empty){
				headerTextReel.text = headerStringReel[1];
			}
			headerHalfway.sprite = headerHalfwayUnlocked;
			if (origSpot < 1){
			HeaderLockIconPop();
			}
		} else {
			headerTextReel.text = _api.local.GetStringValue(headerStringReel[0], string.Empty);
			if (headerTextReel.text == null || headerTextReel.text == string.Empty){
				headerTextReel.text = headerStringReel[0];
			}
			headerHalfway.sprite = headerHalfwayLocked;
		}
	}

	void HeaderLockIconPop(){ //used to 'pop'/expand the lock icon in header notification
		// The scale is reset before restarting so a pop cut short does not leave the icon
		// enlarged.
		headerHalfway.rectTransform.localScale = Vector3.one;
		if (lockIconPopIEnu != null) {
			StopCoroutine(lockIconPopIEnu);	
		}	
		lockIconPopIEnu = _HeaderLockIconPop();
		StartCoroutine(lockIconPopIEnu);
	}

	IEnumerator _HeaderLockIconPop () {
	float duration = headerIconPopCurve.keys[headerIconPopCurve.length-1].time;
		float timer = masterTimer + duration;
		Vector3 tempV3 = Vector3.one;
		float tempNum = 0.0f;
		while (timer >= masterTimer) {
			tempNum = masterTimer + duration - timer;
			// The curve is sampled by elapsed seconds; z stays 1 so only the flat scale changes.
			tempV3.x = headerIconPopCurve.Evaluate(tempNum);
			tempV3.y = headerIconPopCurve.Evaluate(tempNum);
			headerHalfway.rectTransform.localScale = tempV3;
			yield return null;
		}
		headerHalfway.rectTransform.localScale = Vector3.one;
		lockIconPopIEnu = null;
	}

	public void SetSightSwapIconCooldown(float fillAmount) { //determines the cooldown fill for 'sightswap' icon
		if (sightSwapUsedImage != null) {
			sightSwapUsedImage.fillAmount = fillAmount;
		}
		
		if (sightSwapUnavailableIcon != null) {
			// The unavailable overlay shows during any cooldown and also whenever the separate
			// lock is set, even with no cooldown.
			if (fillAmount > 0.0f || sightswapManniLock == true) {
				sightSwapUnavailableIcon.color = Color.white;
			} else {
				sightSwapUnavailableIcon.color = Color.clear;
			}
		}
	}
	
	public void SetSightSwapIconHotKeySection(bool show) { //determines whether showing the hotkey to inform player
		if (sightSwapUseHotkey != null) {
			sightSwapUseHotkey.SetActive(show && !sightswapManniLock);
		}
	}
	
	public void SetSightSwapLockManni(bool lockSwap) { //sets whether sight swap is locked
		sightswapManniLock = lockSwap;
	}

	public void LockFlash() {
		flashLock = true;
	}
		
	public void UnlockFlash() {	
		flashLock = false;
	}
	
	public void ShowSightSwapIconSection() { //hides all other sight swap sections on screen, then shows one
		HideAllSightSwapSections();
		if (!sightswaplock) {
			if (swappedSightIconSection != null) {
				swappedSightIconSection.gameObject.SetActive(true);
				swappedSightIconSection.alpha = 1.0f;
			}
		}
		
		ShowFlashSection();
		
		if (hintSSHideLayer != null){
		hintSSHideLayer.alpha = 1.0f;
		}
	}

	public void HideSightSwapIconSection() { //hide 'sightswap' ready icon on screen
		if (swappedSightIconSection != null) {
			swappedSightIconSection.alpha = 0.0f;
			swappedSightIconSection.gameObject.SetActive(false);
		}
	}

	public void ShowReturnIconSection() { //hides all other sight swap sections on screen, then shows one
		HideAllSightSwapSections();
		if (returnSightIconSection != null) {
			returnSightIconSection.gameObject.SetActive(true);
			returnSightIconSection.alpha = 1.0f;
		}
		if (hintSSHideLayer != null) {
			// Hints on a timer stay visible; otherwise they are hidden while the return icon
			// shows.
			if (hintIsOnTimer) {// this is used to not hide om hints if they are on timer 
			hintSSHideLayer.alpha = 1.0f;
			} else {
			hintSSHideLayer.alpha = 0.0f;
			}
		}
		
		// Swap toggle hotkeys appear only outside single player and when the swarm manager allows
		// toggling; the else branch reads sightswapToggleHotkeys without the null check done
		// above.
		if (!_api.swarmManager.isInNullCam && showMPTarget) { //swap scanner mode with multiple targets added
			ShowState(ScanStates.SCAN);
			if (sightswapToggleHotkeys != null && sightswapToggleHotkeys.Length > 0) {
				for (int i =0; i < sightswapToggleHotkeys.Length; i++) {
					if (sightswapToggleHotkeys[i] != null) {
						sightswapToggleHotkeys[i].SetActive(!_api.gameManager.IsSinglePlayer && _api.swarmManager.canSwapToggle);
					}
				}
			}
		} else { //going back to using main player as default target
			for (int i =0; i < sightswapToggleHotkeys.Length; i++) {
				if (sightswapToggleHotkeys[i] != null) {
					sightswapToggleHotkeys[i].SetActive(false);
				}
			}
		}

	}

	public void HideReturnIconSection() { //hide 'return' icon on screen
		if (returnSightIconSection != null) {
			returnSightIconSection.alpha = 0.0f;
			returnSightIconSection.gameObject.SetActive(false);
		}
	}
	
	public void ShowReturnCannotIcon (bool toShow) {
		if (returnSightCannotIcon != null) {
			returnSightCannotIcon.gameObject.SetActive(toShow);
		}
	}
	
	public void ShowRepairingKitEffect() { //calls for coroutine once for audio & visual feedback of using repair pack
		// Started only once; HideRepairingKitEffect must clear the handle before it can run again.
		if (repairPackEffectIEnu == null) {
			repairPackEffectIEnu = _RepairingKitEffect();
			StartCoroutine(repairPackEffectIEnu);
		}
	}

	
	public void HideRepairingKitEffect() { //resets rotation of repair animation, and resets/kills coroutine

		repairIconOverlay.rectTransform.localEulerAngles = Vector3.zero;
		if (repairPackEffectIEnu != null) {
			StopCoroutine(repairPackEffectIEnu);
			repairPackEffectIEnu = null;
		}
	}

	IEnumerator _RepairingKitEffect() { //runs repair animation on repair kit icon until exit
		
		if (repairIconOverlay == null) {
			repairPackEffectIEnu = null;
			yield break;
		}
		
		PlayerController pCon = _api.localPlayerEntity.GetComponent<PlayerController>();
		
		Vector3 angle = Vector3.zero;
		while(true) {
			// The overlay turns 1080 degrees per unit of lensHealDelta and is wrapped once per
			// frame, so it only stays in 0..360 while each step is under 360.
			angle.z += 1080f * pCon.lensHealDelta;
			if (angle.z > 360) {
				angle.z -= 360;
			}
			repairIconOverlay.rectTransform.localEulerAngles = angle;
			yield return new WaitForEndOfFrame();
		}
	}
	
	
	public void ShowRepairingSection() { //hides all other sight swap sections on screen, then shows repair animation
		HideAllSightSwapSections();
		if (sightSwapRepairIconSection != null) {
			sightSwapRepairIconSection.gameObject.SetActive(true);
			sightSwapRepairIconSection.alpha = 1.0f;
		}
		
		if (hintSSHideLayer != null){
		hintSSHideLayer.alpha = 0.0f;
		}
		
		//show hint texts
		bool canUse = false;
		if (repairHintTextSection != null) {
			if(_api.localPlayerEntity.GetState<IPlayerState>().invLens.numHealthpacks > 0){
				repairHintTextSection.text = GetHintString("repaireye");
				canUse = true;
			}else{
				repairHintTextSection.text = GetHintString("notenoughrepairkit");
				canUse = false;
			}
		}

		
		// Only one repair coroutine runs; canUse is read once here and the coroutine tracks later
		// kit changes itself.
		if (repairingEffectIEnu == null) {
			repairingEffectIEnu = _RepairingEffect(canUse); //pass in bool about whether this player can repair or not
			StartCoroutine(repairingEffectIEnu);
		}
	}
	
	IEnumerator _RepairingEffect(bool hasKit) {
		if (repairingImage != null) {
			bool showingRepair = hasKit;
			
			// Literally to save garbage collection hit during update,
			// otherwise GetState() calls cast on Bolt network state list 
			// which generates garbarge (entity.GetState().invLens.shatterVal) 
			// causes over 0.1 MB per second of garbage collection
			IPlayerState playerState = _api.localPlayerEntity.GetState<IPlayerState>();
			// The loop never exits, so the handle is cleared only by HideRepairingSection.
			while (true) {
				repairingImage.fillAmount = 1f - playerState.invLens.shatterVal;
				// While the kit effect runs the hint is blanked every frame, and showingRepair is
				// not updated, so the hint is rewritten on the first frame after it stops only if
				// the kit count changed.
				if (repairPackEffectIEnu != null) { //show nothing
					repairHintTextSection.text = string.Empty;
				
				} else if (showingRepair != playerState.invLens.numHealthpacks > 0) { //show change only
					if(playerState.invLens.numHealthpacks > 0){
						repairHintTextSection.text = GetHintString("repaireye");
					}else{
						repairHintTextSection.text = GetHintString("notenoughrepairkit");
					}
					showingRepair = playerState.invLens.numHealthpacks > 0;
				}
				yield return new WaitForEndOfFrame();
			}
		}
		repairingEffectIEnu = null;
	}

	public void HideRepairingSection() { //hide repair section on screen
		if (sightSwapRepairIconSection != null) {
			sightSwapRepairIconSection.alpha = 0.0f;
			sightSwapRepairIconSection.gameObject.SetActive(false);
		}
		if (repairingEffectIEnu != null) {
			StopCoroutine(repairingEffectIEnu);
			repairingEffectIEnu = null;
		}
		
		//hide hint texts
		if (repairHintTextSection != null) {
			repairHintTextSection.text = string.Empty;
		}
	}
	
	public void ShowRepairingText() { //show repair text
		if (repairingFlavourText != null) {
			repairingFlavourText.gameObject.SetActive(true);
		}
	}

	public void HideRepairingText() { //hide repair text
		if (repairingFlavourText != null) {
			repairingFlavourText.gameObject.SetActive(false);
		}
	}

	void HideAllSightSwapSections() { //simply hides all sight swap sections, for quick & easy calls
		HideSightSwapIconSection();
		// This also stops the repair coroutine and clears the hint text, so every Show* that calls
		// this restarts repair from scratch.
		HideRepairingSection();
		HideReturnIconSection();
		//there is no hide health pack icon; as couldn't figure out shared issue with use altar game mode
		HideFlashSection();
	}
	
	/// <summary>
	/// The order matters: every other section is hidden first, then the repair section and health
	/// packs are brought back.
	/// </summary>
	public void ShowRepairHUD() { //this is to disable UI for repair
		HideUIForRepair();
		ShowSightSwapIcon();
		ShowRepairingSection();
		ShowHealthPackSection();
	}
	
	void HideUIForRepair() { //this is to disable UI for repair
		if (resourceSection != null) {
			resourceSection.gameObject.SetActive(false);
		}
		if (infoSection != null) {
			infoSection.gameObject.SetActive(false);
		}
		if (abilitySection != null) {
			abilitySection.gameObject.SetActive(false);
		}
		if (centerSection != null) {
			centerSection.gameObject.SetActive(false);
		}
		if (headerSection != null) {
			headerSection.gameObject.SetActive(false);
		}
		if (timerSection != null) {
			timerSection.gameObject.SetActive(false);
		}
		if (sightSwapIconSection != null) {
			sightSwapIconSection.gameObject.SetActive(false);
		}
		if (tooltipSection != null) {
			tooltipSection.gameObject.SetActive(false);
		}
		if (objectiveSection != null) {
			objectiveSection.gameObject.SetActive(false);
		}
		if (threatsIndicatorSection != null) {
			threatsIndicatorSection.gameObject.SetActive(false);
		}
		if (fatigueSection != null) {
			fatigueSection.gameObject.SetActive(false);
		}
		if (recordingSpawnSection != null) {
			recordingSpawnSection.gameObject.SetActive(false);
		}
		HideSavingPin();
		if (multiplayerTargetContainer != null) {
			multiplayerTargetContainer.gameObject.SetActive(false);
		}
		if (flagObjectiveSection != null) {
			flagObjectiveSection.gameObject.SetActive(false);
		}
		if (puzzleObjectiveSection != null) {
			puzzleObjectiveSection.gameObject.SetActive(false);
		}
		HideScorebarSection();
		HideHealthPackSection();
		if (detectiveScanSection != null) {
			detectiveScanSection.gameObject.SetActive(false);
		}
		if (interactiveInfoSection != null) {
			interactiveInfoSection.gameObject.SetActive(false);
		}
	}
	
	public void HideRepairHUD() { //this is to enable UI for repair
		HideAllSightSwapSections();
		ShowDefaultGUISection();
		// When leaving repair the player gets the return icon if sight swap is still active,
		// otherwise the swap icon and health packs.
		if (_api.abilities.sightSwap.IsActive(_api.localPlayerEntity)) {
			ShowReturnIconSection();
		} else {
			ShowSightSwapIconSection();
			ShowHealthPackSection();
		}
	}

	
	public void ShowRoseEffectNotification(bool animated = false){ //show the 'rainbow rose effect' on sight swap icon
		if (roseNotificationFadeIEnu != null) {
			StopCoroutine(roseNotificationFadeIEnu);
			roseNotificationFadeIEnu = null;
		}
		if (animated) {
			roseNotificationFadeIEnu = _FadeSectionEffect(sightSwapRoseEffect, 1.0f, 0.0f);
			StartCoroutine(roseNotificationFadeIEnu);
			} else {
			sightSwapRoseEffect.alpha = 1f;
		}
	}
	
	public void HideRoseEffectNotication(bool animated = false){ //hide the 'rainbow rose effect' on sight swap icon
		if (roseNotificationFadeIEnu != null) {
			StopCoroutine(roseNotificationFadeIEnu);
			roseNotificationFadeIEnu = null;
		}
		if (animated) {
			roseNotificationFadeIEnu = _FadeSectionEffect(sightSwapRoseEffect, 0.0f, 0.0f);
			StartCoroutine(roseNotificationFadeIEnu);
		} else {
			sightSwapRoseEffect.alpha = 0f;
		}
	}
	
	//simple function to smoothly move a notification left or right in place
	IEnumerator _SlideNotificationToPosition (RectTransform target, float newPos, bool animated) {
		Vector2 tv2 = target.anchoredPosition;
		if (animated) {
			float timer = masterTimer + notificationSlideSpeed;
			float startingPos = target.anchoredPosition.x;
			while (timer >= masterTimer) {
				// The slide snaps to newPos at the end even when not animated, so the final
				// position is always exact.
				tv2.x = Mathf.SmoothStep(startingPos, newPos, (masterTimer + notificationSlideSpeed - timer) / notificationSlideSpeed);
				target.anchoredPosition = tv2;
				yield return new WaitForEndOfFrame();
			}
		}
		tv2.x = newPos;
		target.anchoredPosition = tv2;
	}
	
	public void ShowGhostIndicator() { //shows white ghost in middle HUD
		if (ghostIcon != null) {
			ghostIcon.color = Color.white;
		}
	}
	
	public void HideGhostIndicator() { //hides white ghost in middle HUD
		if (ghostIcon != null) {
			ghostIcon.color = Color.clear;
		}
	}
	
	public void ShowStealthNotification () { //shows hidden icon in middle HUD
		// The hidden icon does not overwrite the revealed one; only CleanupVisionNotification
		// clears the revealed state.
		if (sightedIcon != null && sightedIcon.color !=  revealledColour) {
			sightedIcon.sprite = hiddenSprite;
			sightedIcon.color = Color.white;
		}
	}
	
	public void ShowSeenNotification () { //shows revealed icon in middle HUD
		if (sightedIcon != null) {
			sightedIcon.sprite = revealedSprite;
			sightedIcon.color = revealledColour;
		}
	}
	
	public void CleanupVisionNotification () { //hides all stealth/vision icons from middle HUD
		if (sightedIcon != null) {
			sightedIcon.sprite = null;
			sightedIcon.color = Color.clear;
		}
	}
	
	public void SetScanBar(float cur, float max = 1f) {
		//filling the bar
		if (scanFillBarImage != null) {
			if (max > 0) {
				// The bar drains as cur grows: cur 3 of max 4 leaves 0.25; a zero or negative max
				// empties it.
				scanFillBarImage.fillAmount = 1f - (cur / max);
			} else {
				scanFillBarImage.fillAmount = 0f;
			}
		}
	
	
		if (scanTrackIcon != null){
			float scanRatio = max > 0 ? cur / max : 0f;
			// The tracker turns ten full turns over the whole scan, 3600 degrees; e.g. ratio 0.25
			// gives 900 degrees.
			scanTrackIcon.rectTransform.localEulerAngles = Vector3.forward * ( scanRatio *3600f);
			
		}
	}
	

}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Bolt;

public partial class GUIControllerV2 : MonoBehaviour
{
    #region Spawn Recording Section Methods
    /// <summary>
    /// Hides the recording spawn UI section from the GUI with a fade
    /// </summary>
    private void HideRecordingSpawnSection()
    {
        if (recordingSpawnSection != null)
        {
            // The running fade is stopped first so that two fades do not fight over the same
            // alpha.
            if (recordingSpawnFadeIEnu != null)
            { StopCoroutine(recordingSpawnFadeIEnu); }
            // Fades to 0 with no delay.
            recordingSpawnFadeIEnu = _FadeSectionEffect(recordingSpawnSection, 0.0f, 0.0f);
            StartCoroutine(recordingSpawnFadeIEnu);
        }
    }
    /// <summary>
    /// Resets the recording spawn section of the UI
    /// </summary>
    private void SetupRecordingSpawnSection()
    {
        if (recordingSpawnSection != null)
        {
            recordingSpawnSection.alpha = 0.0f;
            recordingSpawnSection.interactable = false;
            recordingSpawnSection.blocksRaycasts = false;
        }

        // reset fade and pop IEnumerators
        if (recordingSpawnFadeIEnu != null)
        {
            StopCoroutine(recordingSpawnFadeIEnu);
            recordingSpawnFadeIEnu = null;
        }
        if(recordingSpawnPopIEnu != null)
        {
            StopCoroutine(recordingSpawnPopIEnu);
            recordingSpawnPopIEnu = null;
        }

        // reset timer
        if (spawnTimerCountdown != null)
        { spawnTimerCountdown.fillAmount = 0.0f; }
        // Passing 0 puts the timer into its "--" state.
        SetRecordingTimer(0.0f);
        SetRecordingsAvailable(0);
    }
    /// <summary>
    /// Sets the timer countdown to display how much time differs between the spawn countdown and the matrix duration
    /// </summary>
    /// <param name="target"></param>
    /// <param name="timeLeft"></param>
    public void SetRecordingTimer(float target, float timeLeft = 30.0f)
    {
        if (recordingSpawnTimer != null)
        {
            // A target of zero or less shows "--" with an empty ring instead of "00".
            if (target <= 0)
            { recordingSpawnTimer.text = "--"; }
			else
			{ recordingSpawnTimer.text = Mathf.Floor(target).ToString("00");}
        }
        
        if (spawnTimerCountdown != null)
        {
            if(target <= 0)
            { spawnTimerCountdown.fillAmount = 0.0f; }
            else
            { spawnTimerCountdown.fillAmount = Mathf.Clamp01(target / timeLeft); }
        }
    }
    /// <summary>
    /// Displays the amount of how many recordings are available to spawn
    /// </summary>
    /// <param name="target"></param>
    public void SetRecordingsAvailable(int target)
    {
        if (recordingSpawnCount != null)
        {
            // Negative counts are shown as 0.
            recordingSpawnCount.text = Mathf.Max(0, target).ToString();
        }
    }
    /// <summary>
    /// Base method to pop the spawn icon
    /// </summary>
    public void PopRecordingSpawnIcon()
    {
        if (recordingSpawnIcon != null)
        {
            if(recordingSpawnPopIEnu != null)
            { StopCoroutine(recordingSpawnPopIEnu); }
            recordingSpawnPopIEnu = _PopRecordingSpawnIcon();
            StartCoroutine(recordingSpawnPopIEnu);
        }
    }
    /// <summary>
    /// Runs a pop animation on the recording icon to tell the player they may have more recordings to shoot down
    /// </summary>
    /// <returns></returns>
    private IEnumerator _PopRecordingSpawnIcon()
    {
        // timer is the fixed end time. (masterTimer + speed - timer) / speed is the elapsed
        // fraction, going from 0 to 1. For example, with speed 0.5, after 0.25 s the fraction is
        // 0.5 and the scale is halfway between 1 and recordingSpawnMaxSize.
        float timer = masterTimer + recordingSpawnPopSpeed;
        while (timer >= masterTimer)
        {
            recordingSpawnIcon.rectTransform.localScale = Vector3.one * Mathf.SmoothStep(1.0f, recordingSpawnMaxSize, (masterTimer + recordingSpawnPopSpeed - timer) / recordingSpawnPopSpeed);
            yield return null;
        }
        // Once the pop finishes, the scale snaps straight back to 1 rather than easing down.
        recordingSpawnIcon.rectTransform.localScale = Vector3.one;
        recordingSpawnPopIEnu = null;
        yield break;
    }
    #endregion
    #region Mulitplayer Round and Game Messages Section Methods
    /// <summary>
    /// Reset the UI to the default state of levf in a MP
    /// </summary>
    private void SetupMPMessages()
    {
        // reset round wrapper
        if (mpReadyActionSection != null)
        {
            mpReadyActionSection.alpha = 0.0f;

            mpReadyActionSection.interactable = false;
            mpReadyActionSection.blocksRaycasts = false;

            // The section is deactivated as well as hidden. _ShowMPMessageSection reactivates it.
            mpReadyActionSection.gameObject.SetActive(false);
        }

        // Perform object reset if required
        if (mpReadyTextComponent != null)
        { mpReadyTextComponent.text = string.Empty; }
        if (mpSubTextComponent != null)
        { mpSubTextComponent.text = string.Empty; }
        if (mpInsufficientPartySizeText != null)
        { mpInsufficientPartySizeText.gameObject.SetActive(false); }
        if(mpMessageShowIEnu != null)
        {
            StopCoroutine(mpMessageShowIEnu);
            mpMessageShowIEnu = null;
        }

        // reset flow
        if(mpStartDisplaySection != null)
        {
            mpStartDisplaySection.alpha = 0.0f;

            mpStartDisplaySection.gameObject.SetActive(false);
        }
        if(mpLightsText != null)
        {
            mpLightsText.text = string.Empty;
            // mpStartTitleObject is only taken here. ShowReadyAction and its coroutine use it, so
            // this setup must run first, and mpLightsText needs a CanvasGroup.
            mpStartTitleObject = mpLightsText.GetComponent<CanvasGroup>();
        }

        // reset spinner
        if(mpFinishReelSection != null)
        {
            mpFinishReelSection.alpha = 0.0f;

            mpFinishReelSection.interactable = false;
            mpFinishReelSection.blocksRaycasts = false;
        }
        if(mpFinishReelImage != null)
        { mpFinishReelImage.rectTransform.localEulerAngles = Vector3.zero; }
        if(mpFinishReelStripImage != null)
        { mpFinishReelStripImage.fillAmount = 1.0f; }

        // Enable special round message box hide
        if(mpRoundWrapperHide != null)
        { mpRoundWrapperHide.SetActive(true); }
    }
    /// <summary>
    /// Hides the MP round message section and resets its text and spinner.
    /// </summary>
    public void HideMPRoundSection()
    {
        if(mpMessageShowIEnu != null)
        {
            StopCoroutine(mpMessageShowIEnu);
            mpMessageShowIEnu = null;
        }
        if (mpReadyActionSection != null)
        {
            mpReadyActionSection.alpha = 0.0f;
            mpReadyActionSection.gameObject.SetActive(false);
        }

        // Perform object reset if required
        if (mpReadyTextComponent != null)
        { mpReadyTextComponent.text = string.Empty; }
        if (mpSubTextComponent != null)
        { mpSubTextComponent.text = string.Empty; }
        if (mpInsufficientPartySizeText != null)
        { mpInsufficientPartySizeText.gameObject.SetActive(false); }
        
        // reset spinner if active
        if (mpFinishReelSection != null)
        { mpFinishReelSection.alpha = 0.0f; }
        if (mpFinishReelImage != null)
        { mpFinishReelImage.rectTransform.localEulerAngles = Vector3.zero; }
        if (mpFinishReelStripImage != null)
        { mpFinishReelStripImage.fillAmount = 1.0f; }
    }
    /// <summary>
    /// Show the respawn message for a new round beginning up on the UI
    /// </summary>
    /// <param name="curRound"></param>
    public void ShowMPNewRound(int curRound)
    {
        if(mpReadyActionSection != null)
        {
            // configure alpha start
            mpReadyActionSection.alpha = 0.0f;

            // configure text
            if (mpReadyTextComponent != null)
            { mpReadyTextComponent.text = string.Format(_api.local.GetStringValue("scenestart"), curRound.ToString("00")).ToUpper(); }
            if (mpSubTextComponent != null)
            { mpSubTextComponent.text = string.Empty; }
            if (mpInsufficientPartySizeText != null)
            { mpInsufficientPartySizeText.gameObject.SetActive(false); }

            // fade in, hold for a seceond, spin the wheel and fade out
            if (mpMessageShowIEnu != null)
            { StopCoroutine(mpMessageShowIEnu); }
            mpMessageShowIEnu = _ShowMPMessageSection();
            StartCoroutine(mpMessageShowIEnu);
        }
    }
    /// <summary>
    /// Manages the round message box fades and spinner section
    /// </summary>
    /// <returns></returns>
    private IEnumerator _ShowMPMessageSection()
    {
        // fade in
        mpReadyActionSection.gameObject.SetActive(true);
        // The round wrapper hide object is switched off while a message shows. It is switched back
        // on at the end of the sequence.
        if (mpRoundWrapperHide != null) { mpRoundWrapperHide.SetActive(false); }
        // This fade uses the same end-time pattern as the pop. Alpha eases from 0 to 1 over
        // mpTextFadeDuration and is then forced to exactly 1.
        float timer = masterTimer + mpTextFadeDuration;
        while (timer >= masterTimer)
        {
            mpReadyActionSection.alpha = Mathf.SmoothStep(0.0f, 1.0f, (masterTimer + mpTextFadeDuration - timer) / mpTextFadeDuration);
            yield return new WaitForEndOfFrame();
        }
        mpReadyActionSection.alpha = 1.0f;

        // play sound
		// 15/08/2020 - Only play sound for new round, not when we unpause
        if (mpRoundDisplayClip != null && _api.progressData.countDownTimer > 30.0f)
        { _api.sfx.PlayClip(mpRoundDisplayClip); }

        // spin reel
        float spinDuration = 5.0f+0.5f;
        // The reel only spins when its section is already visible. Only ShowMPEndGame sets that
        // alpha to 1 before starting this coroutine. The round, kill and death messages leave it
        // at 0, so they just hold for spinDuration.
        if (mpFinishReelImage != null && mpFinishReelStripImage != null && mpFinishReelSection != null && mpFinishReelSection.alpha > 0.0f)
        {
            timer = masterTimer + spinDuration;
            Vector3 euler = Vector3.zero;
            while (timer >= masterTimer)
            {
                // At 720 degrees per second the reel turns twice a second, about 11 turns over the
                // 5.5 second spin. The angle is built from Time.deltaTime, so it keeps going at
                // the same rate whatever the frame rate.
                euler.z -= 720.0f * Time.deltaTime;
                mpFinishReelImage.rectTransform.localEulerAngles = euler;

                // if finishing strip is active, play that anim too
                mpFinishReelStripImage.fillAmount = Mathf.SmoothStep(1.0f, 0.0f, (masterTimer + spinDuration - timer) / spinDuration);

                yield return new WaitForEndOfFrame();
            }
        }
        else
        { yield return new WaitForSeconds(spinDuration); }

        // fade out
        timer = masterTimer + mpTextFadeDuration;
        while (timer >= masterTimer)
        {
            mpReadyActionSection.alpha = Mathf.SmoothStep(1.0f, 0.0f, (masterTimer + mpTextFadeDuration - timer) / mpTextFadeDuration);
            yield return new WaitForEndOfFrame();
        }
        mpReadyActionSection.alpha = 0.0f;

        // and reset objects again
        if (mpFinishReelSection != null)
        { mpFinishReelSection.alpha = 0.0f; }
        if (mpFinishReelImage != null)
        { mpFinishReelImage.rectTransform.localEulerAngles = Vector3.zero; }
        if (mpFinishReelStripImage != null)
        { mpFinishReelStripImage.fillAmount = 1.0f; }
        // The section is deactivated only after the fade-out, so the fade stays visible.
        mpReadyActionSection.gameObject.SetActive(false);
        if (mpRoundWrapperHide != null) { mpRoundWrapperHide.SetActive(true); }

        // Clearing the reference marks that no message sequence is running. Callers test it before
        // stopping a coroutine.
        mpMessageShowIEnu = null;
        yield break;
    }
    /// <summary>
    /// Show the take message for this round
    /// </summary>
    /// <param name="curTake"></param>
    public void ShowMPTakeRound(int curTake)
    {
        if (mpReadyActionSection != null)
        {
            // configure text
            if (mpReadyTextComponent != null)
            { mpReadyTextComponent.text = string.Format(_api.local.GetStringValue("take"), curTake.ToString("00")).ToUpper(); }
            if (mpSubTextComponent != null)
            { mpSubTextComponent.text = _api.local.GetStringValue("killdisable"); }
            if (mpInsufficientPartySizeText != null)
            { mpInsufficientPartySizeText.gameObject.SetActive(false); }

            // fade in and hold
            if (mpMessageShowIEnu != null)
            { StopCoroutine(mpMessageShowIEnu); }
            mpMessageShowIEnu = _ShowMPTakeSection();
            StartCoroutine(mpMessageShowIEnu);
        }
    }
    private IEnumerator _ShowMPTakeSection()
    {
        // fade in
        mpReadyActionSection.gameObject.SetActive(true);
        if (mpRoundWrapperHide != null) { mpRoundWrapperHide.SetActive(false); }

		// 15/08/2020 - Play sound only on new round, not on unpause
		if (mpRoundDisplayClip != null && _api.progressData.countDownTimer > 10.0f)
        { _api.sfx.PlayClip(mpRoundDisplayClip); }

        float timer = masterTimer + mpTextFadeDuration;
        // The fade starts from the current alpha, so calling this again while the panel is already
        // showing does not flash it back to zero.
        float startA = mpReadyActionSection.alpha;
        while (timer >= masterTimer)
        {
            mpReadyActionSection.alpha = Mathf.SmoothStep(startA, 1.0f, (masterTimer + mpTextFadeDuration - timer) / mpTextFadeDuration);
            yield return new WaitForEndOfFrame();
        }
        mpReadyActionSection.alpha = 1.0f;

        mpMessageShowIEnu = null;
        yield break;
    }
    /// <summary>
    /// Show the message for when a round has ended
    /// </summary>
    /// <param name="curRound"></param>
    public void ShowMPRoundEnd(int curRound)
    {
        if (mpReadyActionSection != null)
        {
            // configure alpha start
            mpReadyActionSection.alpha = 0.0f;

            // configure text
            if (mpReadyTextComponent != null)
            { mpReadyTextComponent.text = string.Format(_api.local.GetStringValue("sceneend"), curRound.ToString("00")).ToUpper(); }
            if (mpSubTextComponent != null)
            { mpSubTextComponent.text = string.Empty; }
            if (mpInsufficientPartySizeText != null)
            { mpInsufficientPartySizeText.gameObject.SetActive(false); }

            // fade in, hold for a seceond, spin the wheel and fade out
            if (mpMessageShowIEnu != null)
            { StopCoroutine(mpMessageShowIEnu); }
            mpMessageShowIEnu = _ShowMPMessageSection();
            StartCoroutine(mpMessageShowIEnu);
        }
    }
    /// <summary>
    /// Message for when the game has ended
    /// </summary>
    public void ShowMPEndGame()
    {
        if (mpReadyActionSection != null)
        {
            // configure alpha start
            mpReadyActionSection.alpha = 0.0f;

            // configure text
            if (mpReadyTextComponent != null)
            {
                // For patch 1.0 we changed this text so its stupidly generic. The localisation should have mtcut = "CUT"

                mpReadyTextComponent.text = _api.local.GetStringValue("mtcut");
                // When the localised "mtcut" text is missing, the literal "CUT!" is used.
                if (mpReadyTextComponent.text != null && mpReadyTextComponent.text != string.Empty)
                {
                    mpReadyTextComponent.text += "!";
                }
                else
                {
                    mpReadyTextComponent.text = "CUT!";
                }
            }
            if (mpSubTextComponent != null)
            {
                // For patch 1.0 we changed this text so its stupidly generic. The localisation string preparingcritic = "PREPARING REVIEWS"

                mpSubTextComponent.text = _api.local.GetStringValue("preparingcritic");
                // An empty sub text falls back to the literal "PREPARING REVIEWS".
                if(mpSubTextComponent.text == string.Empty)
                {
                    mpSubTextComponent.text = "PREPARING REVIEWS";
                }

            }
            if (mpInsufficientPartySizeText != null)
            { mpInsufficientPartySizeText.gameObject.SetActive(false); }

            // Enable spinner parts always
            if (mpFinishReelSection != null)
            { mpFinishReelSection.alpha = 1.0f; }
            if (mpFinishReelImage != null)
            { mpFinishReelImage.rectTransform.localEulerAngles = Vector3.zero; }
            if (mpFinishReelStripImage != null)
            { mpFinishReelStripImage.fillAmount = 1.0f; }

            // fade in, hold for a seceond, spin the wheel and fade out
            if(mpMessageShowIEnu != null)
            { StopCoroutine(mpMessageShowIEnu); }
            mpMessageShowIEnu = _ShowMPMessageSection();
            StartCoroutine(mpMessageShowIEnu);
        }
    }
    /// <summary>
    /// Show the murder message for when the local player has killed another monster and the round is starting (or has started) a new round
    /// </summary>
    public void ShowMPKillingMessage()
    {
        if (mpReadyActionSection != null)
        {
            // configure alpha start
            mpReadyActionSection.alpha = 0.0f;

            // configure text
            if (mpReadyTextComponent != null)
            { mpReadyTextComponent.text = _api.local.GetStringValue("rmurder").ToUpper(); }
            if (mpSubTextComponent != null)
            { mpSubTextComponent.text = string.Empty; }
            if (mpInsufficientPartySizeText != null)
            { mpInsufficientPartySizeText.gameObject.SetActive(false); }

            // fade in, hold for a seceond, spin the wheel and fade out
            if (mpMessageShowIEnu != null)
            { StopCoroutine(mpMessageShowIEnu); }
            mpMessageShowIEnu = _ShowMPMessageSection();
            StartCoroutine(mpMessageShowIEnu);
        }
    }
    /// <summary>
    /// Show the injury at local player has been killed but a new round is starting (or its started)
    /// </summary>
    public void ShowMPDyingMessage()
    {
        if (mpReadyActionSection != null)
        {
            // configure alpha start
            mpReadyActionSection.alpha = 0.0f;

            // configure text
            if (mpReadyTextComponent != null)
            { mpReadyTextComponent.text = _api.local.GetStringValue("rdeath").ToUpper(); }
            if (mpSubTextComponent != null)
            { mpSubTextComponent.text = string.Empty; }
            if (mpInsufficientPartySizeText != null)
            { mpInsufficientPartySizeText.gameObject.SetActive(false); }

            // fade in, hold for a seceond, spin the wheel and fade out
            if (mpMessageShowIEnu != null)
            { StopCoroutine(mpMessageShowIEnu); }
            mpMessageShowIEnu = _ShowMPMessageSection();
            StartCoroutine(mpMessageShowIEnu);
        }
    }

    /// <summary>
    /// Method to show the ready action UI
    /// </summary>
    public void ShowReadyAction()
    {
        if (mpStartDisplaySection != null && mpLightsText != null)
        {
            mpStartDisplaySection.gameObject.SetActive(true);
            mpStartDisplaySection.alpha = 1.0f;
            // The title starts hidden and the coroutine turns it on for each word.
            mpStartTitleObject.alpha = 0.0f;

            mpLightsText.text = string.Empty;

            StartCoroutine(_ShowReadyAction());
        }
    }

    /// <summary>
    /// Wait?. . . flash. . .wait?. . .flash. . .wait?. . .over
    /// </summary>
    /// <returns></returns>
    private IEnumerator _ShowReadyAction()
    {
        // There is a one second pause before the first countdown word appears.
        yield return new WaitForSeconds(1.0f);

        float duration = 0.5f;
        mpStartTitleObject.alpha = 0.0f;

        for (int i = 0; i < mpReadyDisplayStrings.Count; ++i)
        {
            // Each entry is a localisation key. If the lookup comes back null or empty, the key
            // itself is shown instead.
            string displayString = _api.local.GetStringValue(mpReadyDisplayStrings[i]);
            if (displayString == null || displayString == string.Empty)
            {
                displayString = mpReadyDisplayStrings[i];
            }
            // The text is lowercased, then uppercased before display, so it always shows in
            // capitals.
            displayString = displayString.ToLower();
            
            mpLightsText.text = displayString.ToUpper();
            mpStartTitleObject.alpha = 1.0f;

            if (mpReadySound != null)
            { _api.sfx.PlayClip(mpReadySound); }

            yield return new WaitForSeconds(0.5f);

            float timer = masterTimer + duration;
            while (timer >= masterTimer)
            {
                float newA = Mathf.SmoothStep(1.0f, 0.0f, (masterTimer + duration - timer) / duration);
                // The last entry fades out the whole start section. Earlier entries only fade the
                // title, so the section stays up between words.
                if (i + 1 == mpReadyDisplayStrings.Count)
                { mpStartDisplaySection.alpha = newA; }
                else
                { mpStartTitleObject.alpha = newA; }

                yield return new WaitForEndOfFrame();
            }

            mpStartTitleObject.alpha = 0.0f;
        }

        mpStartDisplaySection.alpha = 0.0f;

        // The objective is shown once the countdown has finished and before the section is
        // deactivated.
        ShowTargetObjective("collectmemories13");
        mpStartDisplaySection.gameObject.SetActive(false);
        yield break;
    }
    #endregion
    #region Multiplayer Target Section Methods
    /// <summary>
    /// Reset the MP Target UI back to default
    /// </summary>
    private void SetupMPTargetSection()
    {
        if(multiplayerTargetContainer != null)
        {
            multiplayerTargetContainer.alpha = 0.0f;
            multiplayerTargetContainer.interactable = false;
            multiplayerTargetContainer.blocksRaycasts = false;
        }
        if (multiplayerTargetWrapperFadeIEnu != null)
        {
            StopCoroutine(multiplayerTargetWrapperFadeIEnu);
            multiplayerTargetWrapperFadeIEnu = null;
        }

        if(multiplayerTargetSection != null)
        {
            multiplayerTargetSection.alpha = 0.0f;
            multiplayerTargetSection.interactable = false;
            multiplayerTargetSection.blocksRaycasts = false;
        }
        if (multiplayerTargetFadeIEnu != null)
        {
            StopCoroutine(multiplayerTargetFadeIEnu);
            multiplayerTargetFadeIEnu = null;
        }
        // With this flag cleared, MPTargetCheck hides the target section until
        // ShowKillTargetSection sets it again.
        showMPTarget = false;

        if(multiplayerKnifeIcon != null)
        {
            multiplayerKnifeIcon.alpha = 0.0f;
            multiplayerKnifeIcon.interactable = false;
            multiplayerKnifeIcon.blocksRaycasts = false;
        }
        if(multiplayerKnifeBlockedIcon != null)
        {
            multiplayerKnifeBlockedIcon.alpha = 0.0f;
            multiplayerKnifeBlockedIcon.interactable = false;
            multiplayerKnifeBlockedIcon.blocksRaycasts = false;
        }
        if (multiplayerKinfeAnimIEnu != null)
        {
            StopCoroutine(multiplayerKinfeAnimIEnu);
            multiplayerKinfeAnimIEnu = null;
        }
        if (multiplayerKnifeBlockedAnimIEnu != null)
        {
            StopCoroutine(multiplayerKnifeBlockedAnimIEnu);
            multiplayerKnifeBlockedAnimIEnu = null;
        }

    }
    /// <summary>
    /// Perform any checks needed on the kill taget section after an update was performed on the direction position
    /// </summary>
    public void MPTargetCheck()
    {
        // if able to show the target, do so
        if (showMPTarget)
        { ShowMultiplayerTargetSection(); }
        // otherwise make sure its not visible
        else
        { HideMultiplayerTargetSection(); }
    }
    /// <summary>
    /// Fade in the kill target container
    /// </summary>
    private void ShowMultiplayerTargetContainer()
    {
        if(multiplayerTargetContainer != null)
        {
            if(multiplayerTargetWrapperFadeIEnu != null)
            { StopCoroutine(multiplayerTargetWrapperFadeIEnu); }
            // Fades the container to full alpha with no delay.
            multiplayerTargetWrapperFadeIEnu = _FadeSectionEffect(multiplayerTargetContainer, 1.0f, 0.0f);
            StartCoroutine(multiplayerTargetWrapperFadeIEnu);
        }
    }
    /// <summary>
    /// Hide the kill target container
    /// </summary>
    public void HideMultiplayerTargetContainer()
    {
        if(multiplayerTargetContainer != null)
        {
            if (multiplayerTargetWrapperFadeIEnu != null)
            { StopCoroutine(multiplayerTargetWrapperFadeIEnu); }
            multiplayerTargetWrapperFadeIEnu = _FadeSectionEffect(multiplayerTargetContainer, 0.0f, 0.0f);
            StartCoroutine(multiplayerTargetWrapperFadeIEnu);
        }
    }
    /// <summary>
    /// Mark the kill target section as shown and show it
    /// </summary>
    public void ShowKillTargetSection()
    {
        // we only really need to show it
        showMPTarget = true;
        ShowMultiplayerTargetSection();
    }
    /// <summary>
    /// Show the kill target section of the UI
    /// </summary>
    private void ShowMultiplayerTargetSection()
    {
        // The target section does not fade in while subtitle audio effects are active. The text
        // part below is still updated.
        if (multiplayerTargetSection != null && !_api.subtitles.AudioEffectsActive())
        {
            if(multiplayerTargetFadeIEnu != null)
            { StopCoroutine(multiplayerTargetFadeIEnu); }
            multiplayerTargetFadeIEnu = _FadeSectionEffect(multiplayerTargetSection, 1.0f, 0.0f);
            StartCoroutine(multiplayerTargetFadeIEnu);
        }

        if (multiplayerTargetTextSection != null)
        {
            // In single player the score text stays hidden even when the section shows.
            if (_api.gameManager.IsSinglePlayer)
            { multiplayerTargetTextSection.alpha = 0.0f; }
            else
            { multiplayerTargetTextSection.alpha = 1.0f; }
        }
    }
    /// <summary>
    /// Method to be called when we dont want to render the kill target section
    /// </summary>
    public void HideKillTargetSection()
    {
        showMPTarget = false;
        HideMultiplayerTargetSection();
    }
    /// <summary>
    /// Hide the kill target section of the UI
    /// </summary>
    public void HideMultiplayerTargetSection()
    {
        if(multiplayerTargetSection != null)
        {
            if(multiplayerTargetFadeIEnu != null)
            { StopCoroutine(multiplayerTargetFadeIEnu); }
            multiplayerTargetFadeIEnu = _FadeSectionEffect(multiplayerTargetSection, 0.0f, 0.0f);
            StartCoroutine(multiplayerTargetFadeIEnu);
        }
    }
    /// <summary>
    /// Update the kill target UI elements accordingly
    /// </summary>
    /// <param name="targetIcon"></param>
    /// <param name="targetAngle"></param>
    /// <param name="fillAmount"></param>
    /// <param name="transparency"></param>
    /// <param name="score"></param>
    public void SetupKillTarget(Sprite targetIcon, float targetAngle, float fillAmount, float transparency, int score)
    {
        if(targetIcon == null)
        {
            // get which icon to display
            if(_api.multiplayer.nextRoundStartTime - BoltNetwork.ServerTime <= _api.multiplayer.roundGracePeriodDuration)
            { multiplayerTargetIcon.sprite = multiplayerTakeTenSprite; }
            else if(_api.multiplayer.ThisRoundHasDoneKill(_api.localPlayerEntity))
            { multiplayerTargetIcon.sprite = multiplayerNoKnifeSprite; }
            else
            { multiplayerTargetIcon.sprite = multiplayerNoTargetSprite; }

			if (multiplayerTargetDirection != null)
            {
                multiplayerTargetDirection.color = Color.clear;
                multiplayerTargetDirection.fillAmount = 1.0f;
            }
            multiplayerTargetScore.text = "--";
        }
        else
        {
            multiplayerTargetIcon.sprite = targetIcon;
            if (multiplayerTargetDirection != null)
            {
                // Multiplying by transparency scales every channel, including alpha. 0 makes the
                // arrow invisible.
                multiplayerTargetDirection.color = defaultDirectionCol * transparency;
                // fillAmount * 180 is half the arc the radial fill covers. For example, 0.25 fills
                // 90 degrees and the image is turned a further 45 degrees past targetAngle.
                multiplayerTargetDirection.rectTransform.localEulerAngles = new Vector3(0.0f, 0.0f, targetAngle + fillAmount*180.0f);
                multiplayerTargetDirection.fillAmount = fillAmount;
            }
            // Scores under 10 get a leading zero, for example "07".
            multiplayerTargetScore.text = score.ToString("00");
        }
    }
    /// <summary>
    /// Show the knife icon
    /// </summary>
    public void ShowMPKnife()
    {
        if(multiplayerKnifeIcon != null)
        {
            // The fade only starts from fully hidden, so repeated calls while it is visible or
            // fading do not restart it. The pop animation is not tracked, so it cannot be stopped
            // early.
            if(multiplayerKnifeIcon.alpha == 0.0f)
            {
                // Starting a knife fade stops any knife fade that was still running.
                if(multiplayerKinfeAnimIEnu != null)
                { StopCoroutine(multiplayerKinfeAnimIEnu); }
                multiplayerKinfeAnimIEnu = _FadeSectionEffect(multiplayerKnifeIcon, 1.0f, 0.01f);
                StartCoroutine(multiplayerKinfeAnimIEnu);
                StartCoroutine(_PopSectionEffect(multiplayerKnifeIcon.GetComponent<RectTransform>(), 2.5f, 0.1f));
            }
        }
    }
    /// <summary>
    /// Remove the knife icon
    /// </summary>
    public void HideMPKnife()
    {
        if(multiplayerKnifeIcon != null)
        {
            // The fade only starts from fully shown. A call made while the icon is still fading in
            // does nothing.
            if (multiplayerKnifeIcon.alpha == 1.0f)
            {
                if (multiplayerKinfeAnimIEnu != null)
                { StopCoroutine(multiplayerKinfeAnimIEnu); }
                multiplayerKinfeAnimIEnu = _FadeSectionEffect(multiplayerKnifeIcon, 0.0f, 0.0f);
                StartCoroutine(multiplayerKinfeAnimIEnu);
            }
        }
    }
    private IEnumerator multiplayerKnifeBlockedAnimIEnu;
    /// <summary>
    /// Show the blocked knife icon
    /// </summary>
    public void ShowMPKnifeBlock()
    {
        if (multiplayerKnifeBlockedIcon != null)
        {
            if (multiplayerKnifeBlockedIcon.alpha == 0.0f)
            {
                if (multiplayerKnifeBlockedAnimIEnu != null)
                { StopCoroutine(multiplayerKnifeBlockedAnimIEnu); }
                multiplayerKnifeBlockedAnimIEnu = _FadeSectionEffect(multiplayerKnifeBlockedIcon, 1.0f, 0.0f);
                StartCoroutine(multiplayerKnifeBlockedAnimIEnu);
            }
        }
    }
    /// <summary>
    /// Remove the blocked knife icon
    /// </summary>
    public void HideMPKnifeBlock()
    {
        if (multiplayerKnifeBlockedIcon != null)
        {
            if (multiplayerKnifeBlockedIcon.alpha == 1.0f)
            {
                if (multiplayerKnifeBlockedAnimIEnu != null)
                { StopCoroutine(multiplayerKnifeBlockedAnimIEnu); }
                multiplayerKnifeBlockedAnimIEnu = _FadeSectionEffect(multiplayerKnifeBlockedIcon, 0.0f, 0.0f);
                StartCoroutine(multiplayerKnifeBlockedAnimIEnu);
            }
        }
    }
    #endregion
}

/*
 * Drives the HUD's transient text: clue, puzzle and recording count pop-ups, a general message
 * line, queued tutorial interaction prompts, the experience and level readout with its level-up
 * animation, a contextual hint line, and an on-screen flag objective marker. Each timed display
 * runs as a coroutine stored in its own IEnumerator field; a new request stops the stored one
 * before starting another, and a null field means nothing is running. Most show methods do nothing
 * while sightSwapRepairIconSection has any alpha, so those requests are dropped rather than
 * deferred. Fades are timed against the shared masterTimer field, and ShowInteractMessage relies
 * on interactMessageQueue, which SetupMessageSection creates when it is null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dollhouse.PlayerController;

public partial class GUIControllerV2 : MonoBehaviour
{
    /// <summary>
    /// Puts every message, experience and level-up element into its hidden starting state and stops
    /// their coroutines, nulling the fields so later show calls start fresh. The general
    /// messageSection only has its alpha zeroed and keeps its GameObject active; the other sections
    /// are also deactivated.
    /// </summary>
    private void SetupMessageSection()
    {
        if (messageSection != null) { messageSection.alpha = 0; }

        if (cluesMessageSection != null) { cluesMessageSection.alpha = 0; cluesMessageSection.gameObject.SetActive(false); }
        if (puzzleMessageSection != null) { puzzleMessageSection.alpha = 0; puzzleMessageSection.gameObject.SetActive(false); }
        if (recordingMessageSection != null) { recordingMessageSection.alpha = 0; recordingMessageSection.gameObject.SetActive(false); }

        // The experience wrapper is switched on while the experience section inside it stays
        // hidden and inactive.
        if (expMessageWrapper != null) { expMessageWrapper.SetActive(true); }
        if (expMessageSection != null) { expMessageSection.alpha = 0; expMessageSection.gameObject.SetActive(false); }
        if (levelSection != null) { levelSection.SetActive(false); }
        if (levelExpFillBar != null) { levelExpFillBar.fillAmount = 0; }
        if (curLevelText != null) { curLevelText.text = string.Empty; }
        if (levelDecorations != null) { levelDecorations.gameObject.SetActive(false); }

        if (levelUpSection != null) { levelUpSection.alpha = 0; levelUpSection.gameObject.SetActive(false); }

        if (messageFadeIEnu != null) { StopCoroutine(messageFadeIEnu); messageFadeIEnu = null; }

        CleanupInfoMessages();

        if (expMessageFadeIEnu != null) { StopCoroutine(expMessageFadeIEnu); expMessageFadeIEnu = null; }
        if (levelUpFadeIEnu != null) { StopCoroutine(levelUpFadeIEnu); levelUpFadeIEnu = null; }

        // The queue is only created when missing, never cleared, so pending prompts survive a
        // re-setup; the consumer is stopped below, and the next ShowInteractMessage starts a new
        // one that drains them.
        if (interactMessageQueue == null) { interactMessageQueue = new List<TutorialInteractionMessages>(); }
        if (interactMessageQueueIEnu != null) { StopCoroutine(interactMessageQueueIEnu); interactMessageQueueIEnu = null; }
    }

    /// <summary>
    /// Hides the clue, puzzle and recording sections and stops their fades, so at most one of these
    /// three info pop-ups is visible at a time.
    /// </summary>
    private void CleanupInfoMessages()
    {
        if (cluesMessageSection != null) { cluesMessageSection.alpha = 0; cluesMessageSection.gameObject.SetActive(false); }
        if (puzzleMessageSection != null) { puzzleMessageSection.alpha = 0; puzzleMessageSection.gameObject.SetActive(false); }
        if (recordingMessageSection != null) { recordingMessageSection.alpha = 0; recordingMessageSection.gameObject.SetActive(false); }
        if (puzzleMessageSection != null) { puzzleMessageSection.alpha = 0; }
        if (recordingMessageSection != null) { recordingMessageSection.alpha = 0; }
        if (cluesMessageFadeIEnu != null) { StopCoroutine(cluesMessageFadeIEnu); cluesMessageFadeIEnu = null; }
        if (puzzleMessageFadeIEnu != null) { StopCoroutine(puzzleMessageFadeIEnu); puzzleMessageFadeIEnu = null; }
        if (recordingMessageFadeIEnu != null) { StopCoroutine(recordingMessageFadeIEnu); recordingMessageFadeIEnu = null; }
    }

    public void ShowCluesMessage()
    {
        // When the sight swap repair icon is visible, the request is ignored.
        if (cluesMessageText != null && cluesMessageSection != null && sightSwapRepairIconSection.alpha == 0)
        {
            // Counts are padded to two digits, e.g. currentCount 3 and maxCount 12 give "03/12 "
            // followed by the upper-cased localized text; values above 99 print every digit.
            cluesMessageText.text = resourceCounters[(int)GUICounterType.CLUES].currentCount.ToString("00") + "/" + resourceCounters[(int)GUICounterType.CLUES].maxCount.ToString("00") + " " + _api.local.GetStringValue("foundmovie", string.Empty).ToUpper();

            // Cleanup runs before the new coroutine is stored, because it stops and nulls
            // cluesMessageFadeIEnu; run afterwards, it would kill the fade just started.
            CleanupInfoMessages();
            cluesMessageFadeIEnu = _MessageFadeOnTimer(cluesMessageSection, messageShowDuration);
            StartCoroutine(cluesMessageFadeIEnu);
        }
    }

    public void ShowPuzzleMessage(int done, int total)
    {
        if (puzzleMessageText != null && puzzleMessageSection != null && sightSwapRepairIconSection.alpha == 0)
        {
            // Unlike the clue and recording counts, these numbers are not padded, e.g. done 2 and
            // total 5 give "2/5 ".
            puzzleMessageText.text = done + "/" + total + " " + _api.local.GetStringValue("completedmovie", string.Empty).ToUpper();

            CleanupInfoMessages();
            puzzleMessageFadeIEnu = _MessageFadeOnTimer(puzzleMessageSection, messageShowDuration);
            StartCoroutine(puzzleMessageFadeIEnu);
        }
    }

    public void ShowRecordingMessage()
    {
        if (recordingMessageText != null && recordingMessageSection != null && sightSwapRepairIconSection.alpha == 0)
        {
            recordingMessageText.text = resourceCounters[(int)GUICounterType.REEL].currentCount.ToString("00") + "/" + resourceCounters[(int)GUICounterType.REEL].maxCount.ToString("00") + " " + _api.local.GetStringValue("foundmovie", string.Empty).ToUpper();

            CleanupInfoMessages();
            recordingMessageFadeIEnu = _MessageFadeOnTimer(recordingMessageSection, messageShowDuration);
            StartCoroutine(recordingMessageFadeIEnu);
        }
    }

    public void ShowMPRecordingMessage(int diff)
    {
        if (recordingMessageText != null && recordingMessageSection != null && sightSwapRepairIconSection.alpha == 0)
        {
            // The format puts a plus sign on positive differences and a minus on negative ones,
            // e.g. 3 gives "+3" and -2 gives "-2".
            recordingMessageText.text = diff.ToString("+0;-#;") + " " + _api.local.GetStringValue("memoriestab", string.Empty).ToUpper();

            CleanupInfoMessages();
            recordingMessageFadeIEnu = _MessageFadeOnTimer(recordingMessageSection, messageShowDuration);
            StartCoroutine(recordingMessageFadeIEnu);
        }
    }

    /// <summary>
    /// General message line, independent of the three info pop-ups. Any showDurationOverride of
    /// zero or less, including the default -1, falls back to messageShowDuration.
    /// </summary>
    public void ShowMessage(string newString, float showDurationOverride = -1)
    {
        if (messageSection != null && sightSwapRepairIconSection.alpha == 0)
        {
            if (messageTextPro != null)
            {
                messageTextPro.text = newString;
                // Forces the horizontal layout pass now so the box fits the new text straight
                // away.
                messageTextPro.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
            }
            float showDurationToUse = showDurationOverride;
            if (showDurationToUse <= 0) { showDurationToUse = messageShowDuration; }

            // Restarting the fade resets the display timer; the new coroutine sets alpha back to 1
            // at once, even if the old one was mid-fade.
            if (messageFadeIEnu != null) { StopCoroutine(messageFadeIEnu); }

            messageFadeIEnu = _MessageFadeOnTimer(messageSection, showDurationToUse);
            StartCoroutine(messageFadeIEnu);
        }
    }

    public void CleanupMessage()
    {
        if (messageSection != null) { messageSection.alpha = 0; }
        if (messageFadeIEnu != null) { StopCoroutine(messageFadeIEnu); messageFadeIEnu = null; }
    }

    /// <summary>
    /// Queues a tutorial prompt for the first entry whose id matches and whose firstDisplay is
    /// still true, then clears that flag so the same entry is not queued again. Only localID and
    /// action are copied into a fresh object. The consumer coroutine is started only if none is
    /// running.
    /// </summary>
    public void ShowInteractMessage(string targetInteract)
    {
        foreach (TutorialInteractionMessages t in _api.UI.interactMessages)
        {
            if (t.id == targetInteract && t.firstDisplay == true)
            {
                t.firstDisplay = false;

                TutorialInteractionMessages next = new TutorialInteractionMessages();
                next.localID = t.localID;
                next.action = t.action;
                interactMessageQueue.Add(next);
                if (interactMessageQueueIEnu == null) { interactMessageQueueIEnu = _InteractMessageQueue(); StartCoroutine(interactMessageQueueIEnu); }

                break;
            }
        }
    }

    /// <summary>
    /// Consumer for interactMessageQueue: takes entries in first-in order, shows each for 8 seconds
    /// through ShowMessage and waits those same 8 seconds. The next prompt therefore replaces the
    /// previous one just as its fade would begin. Null entries are skipped without waiting. If
    /// ShowMessage is suppressed by the sight swap icon, the prompt still uses its 8-second slot
    /// and is lost.
    /// </summary>
    IEnumerator _InteractMessageQueue()
    {
        while (interactMessageQueue.Count > 0)
        {
            TutorialInteractionMessages t = interactMessageQueue[0];
            interactMessageQueue.RemoveAt(0);
            if (t != null)
            {
                InControl.PlayerAction pa = _api.GetPlayerActionFromString(t.action);
                string output = _api.local.GetStringValue(t.localID, string.Empty);
                // An empty or missing localization falls back to showing the raw localID.
                if (output == null || output == string.Empty) { output = t.localID; }

                if (pa != null)
                {
                    // When the action name resolves, the text is replaced by GetControllerInline's
                    // result for that action.
                    output = _api.UI.GetControllerInline(output, pa);
                }
                ShowMessage(output, 8);
                yield return new WaitForSeconds(8);
            }
        }
        // Clearing the field marks the consumer as finished, so the next ShowInteractMessage
        // starts a new one.
        interactMessageQueueIEnu = null;
    }

    /// <summary>
    /// Does nothing while the repair icon shows or sight swap is active for the local player.
    /// Otherwise the level section is shown in single player and actively hidden in any other mode.
    /// </summary>
    public void ShowLevelSection()
    {
        if (sightSwapRepairIconSection.alpha > 0 || _api.abilities.sightSwap.IsActive(_api.localPlayerEntity)) { return; }
        if (levelSection != null)
        {
            if (_api.gameManager.IsSinglePlayer)
            {
                levelSection.SetActive(true);
            }
            else
            {
                levelSection.SetActive(false);
            }
        }
    }

    public void HideLevelSection()
    {
        if (levelSection != null)
        {
            levelSection.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the EXP data array: index 0 is used as a zero-based level (displayed +1), and index 1
    /// over index 2 as the bar fill. For example, exp[0]=14 displays "15", and exp {14,30,120}
    /// fills the bar to 0.25.
    /// </summary>
    public void UpdateLevelSection()
    {
        int[] exp = _api.statsManager.GetEXPData(_api.statsManager.exp);

        if (curLevelText != null)
        {
            curLevelText.text = (exp[0] + 1).ToString();
        }

        if (levelDecorations != null)
        {
            // The decoration changes every ten displayed levels through integer division, clamped
            // to the sprite array: displayed levels 1 to 9 use index 0, 10 to 19 index 1, and
            // anything past the last sprite reuses it.
            levelDecorations.sprite = _api.UI.levelDecorationSprites[Mathf.Clamp(((exp[0] + 1) / 10), 0, _api.UI.levelDecorationSprites.Length - 1)];
            // A null sprite slot hides the decoration instead of showing an empty image.
            levelDecorations.gameObject.SetActive(levelDecorations.sprite != null);
        }

        if (levelExpFillBar != null)
        {
            levelExpFillBar.fillAmount = (float)exp[1] / (float)exp[2];
        }
    }

    /// <summary>
    /// The readout refresh at the end runs even when the pop-up is suppressed or unassigned, so the
    /// bar stays current.
    /// </summary>
    public void ShowExpMessage(int num)
    {
        if (expMessageText != null && expMessageSection != null && sightSwapRepairIconSection.alpha == 0)
        {
            expMessageText.text = num.ToString();

            if (expMessageFadeIEnu != null) { StopCoroutine(expMessageFadeIEnu); }
            expMessageFadeIEnu = _MessageFadeOnTimer(expMessageSection, expMessageShowDuration);
            StartCoroutine(expMessageFadeIEnu);
        }

        UpdateLevelSection();
    }

    /// <summary>
    /// Shared show-then-fade routine: activates the group at full alpha, holds for showDuration,
    /// then fades over messageFadeSpeed. Progress is (masterTimer - start) / messageFadeSpeed,
    /// because timer = start + messageFadeSpeed. For example, with a speed of 0.5 and masterTimer
    /// 0.25 past the start, progress is 0.5 and SmoothStep gives alpha 0.5. The loop relies on
    /// masterTimer advancing between frames.
    /// </summary>
    IEnumerator _MessageFadeOnTimer(CanvasGroup target, float showDuration)
    {
        target.gameObject.SetActive(true);
        target.alpha = 1;
        yield return new WaitForSeconds(showDuration);
        float timer = masterTimer + messageFadeSpeed;
        while (timer >= masterTimer)
        {
            target.alpha = Mathf.SmoothStep(1, 0, (masterTimer + messageFadeSpeed - timer) / messageFadeSpeed);
            yield return new WaitForEndOfFrame();
        }
        // The last frame can stop short of progress 1, so alpha is forced to 0 before the group is
        // deactivated.
        target.alpha = 0;
        target.gameObject.SetActive(false);
    }

    /// <summary>
    /// Calling again during an animation restarts it from the beginning.
    /// </summary>
    public void ShowLevelUp()
    {
        if (levelUpSection != null)
        {
            if (levelUpFadeIEnu != null) { StopCoroutine(levelUpFadeIEnu); }
            levelUpFadeIEnu = _LevelUpHUDSequence();
            StartCoroutine(levelUpFadeIEnu);
        }
    }

    /// <summary>
    /// Level-up animation: shows the current level and its decoration, waits 0.5 seconds, fills
    /// every bar over 2 seconds with a looping fill sound, then shows the next level with a short
    /// scale pop, holds 3 seconds and hides. For example, curPlayerLevel 8 shows "9" with
    /// decoration index 0, then "10" with index 1.
    /// </summary>
    IEnumerator _LevelUpHUDSequence()
    {
        _api.sfx.PlayClip(_api.sfx.xpLevelUpStartClip);

        // The level is read once so both displayed numbers come from the same value, even if the
        // stats change mid-animation.
        int curLevel = _api.statsManager.curPlayerLevel;

        if (levelUpSection != null)
        {
            levelUpSection.gameObject.SetActive(true);
            levelUpSection.alpha = 1;
        }

        for (int i = 0; i < levelUpFillBars.Length; i++)
        {
            // Bars start empty even when an earlier animation was interrupted part-way.
            if (levelUpFillBars[i] != null) { levelUpFillBars[i].fillAmount = 0; }
        }

        if (levelUpCurLevelText != null) { levelUpCurLevelText.text = (curLevel + 1).ToString(); }

        if (levelUpLevelDecoration != null)
        {
            levelUpLevelDecoration.sprite = _api.UI.levelDecorationSprites[Mathf.Clamp(((curLevel + 1) / 10), 0, _api.UI.levelDecorationSprites.Length - 1)];
            levelUpLevelDecoration.gameObject.SetActive(levelUpLevelDecoration.sprite != null);
        }

        yield return new WaitForSeconds(0.5f);
        float duration = 2f;
        float timer = masterTimer + duration;
        float fillAmt = 0;

        _api.sfx.PlayClipRepeat(_api.sfx.xpLevelUpFillClip);

        while (timer >= masterTimer)
        {
            fillAmt = Mathf.SmoothStep(0, 1, (masterTimer + duration - timer) / duration);
            for (int i = 0; i < levelUpFillBars.Length; i++)
            {
                if (levelUpFillBars[i] != null) { levelUpFillBars[i].fillAmount = fillAmt; }
            }
            yield return new WaitForEndOfFrame();
        }
        // Bars are forced full because the timed loop can exit just below 1.
        for (int i = 0; i < levelUpFillBars.Length; i++)
        {
            if (levelUpFillBars[i] != null) { levelUpFillBars[i].fillAmount = 1; }
        }

        // Stops the looping fill clip started above before the completion clip plays.
        _api.sfx.StopAudio();

        if (levelUpCurLevelText != null)
        {
            levelUpCurLevelText.text = (curLevel + 2).ToString();
            duration = 0.1f;
            timer = masterTimer + duration;

            _api.sfx.PlayClip(_api.sfx.xpLevelUpCompleteClip);

            while (timer >= masterTimer)
            {
                // Scales the level text from 1 to 1.5 over 0.1 seconds.
                levelUpCurLevelText.rectTransform.localScale = Vector3.one * Mathf.SmoothStep(1f, 1.5f, (masterTimer + duration - timer) / duration);
                yield return new WaitForEndOfFrame();
            }
            // The pop ends with a snap back to normal size rather than staying enlarged.
            levelUpCurLevelText.rectTransform.localScale = Vector3.one;
        }

        if (levelUpLevelDecoration != null)
        {
            levelUpLevelDecoration.sprite = _api.UI.levelDecorationSprites[Mathf.Clamp(((curLevel + 2) / 10), 0, _api.UI.levelDecorationSprites.Length - 1)];
            levelUpLevelDecoration.gameObject.SetActive(levelUpLevelDecoration.sprite != null);
        }

        yield return new WaitForSeconds(3f);

        if (levelUpSection != null)
        {
            levelUpSection.alpha = 0;
            levelUpSection.gameObject.SetActive(false);
        }

        // Bars are emptied so the hidden section is reset for the next level-up.
        for (int i = 0; i < levelUpFillBars.Length; i++)
        {
            if (levelUpFillBars[i] != null) { levelUpFillBars[i].fillAmount = 0; }
        }

        levelUpFadeIEnu = null;
    }

    /// <summary>
    /// Hides the hint section, makes it non-interactive and not raycast-blocking, clears its text
    /// and resets all hint state flags.
    /// </summary>
    private void SetupHintMessageSection()
    {
        if (hintMessageSection != null)
        {
            hintMessageSection.alpha = 0;
            hintMessageSection.interactable = false;
            hintMessageSection.blocksRaycasts = false;
            hintMessageSection.gameObject.SetActive(false);
        }
        if (hintMsgText != null) { hintMsgText.text = string.Empty; }
        if (hintMsgFadeIEnu != null) { StopCoroutine(hintMsgFadeIEnu); hintMsgFadeIEnu = null; hintIsOnTimer = false; }
        showingHintMessage = false;
        hideHintMessage = false;
    }

    /// <summary>
    /// Looks up the first hint entry with a matching id. The text falls back from the localized
    /// string to the entry's localID, and then to the target itself when no entry matches; for
    /// example, an unknown "door" yields "DOOR" with no controller action. Upper-casing happens
    /// before GetControllerInline, so whatever that call inserts keeps its own case.
    /// </summary>
    private string GetHintString(string target)
    {
        string output = string.Empty;
        InControl.PlayerAction pa = null;

        for (int i = 0; i < _api.UI.hintMessages.Length; i++)
        {
            if (_api.UI.hintMessages[i].id == target)
            {
                pa = _api.GetPlayerActionFromString(_api.UI.hintMessages[i].action);
                output = _api.local.GetStringValue(_api.UI.hintMessages[i].localID, string.Empty);
                if (output == null || output == string.Empty) { output = _api.UI.hintMessages[i].localID; }
                break;
            }
        }

        if (output == null || output == string.Empty) { output = target; }
        output = output.ToUpper();

        if (pa != null)
        {
            output = _api.UI.GetControllerInline(output, pa);
        }

        return output;
    }

    /// <summary>
    /// Blanks the hint line once nothing is scannable and the player is not focused on a doodle,
    /// unless a timed hint or another hint coroutine is running or the text is already empty.
    /// </summary>
    private void HintMessageHeuristicCheck()
    {
        if (_api.localPlayerEntity != null && hintMsgText != null)
        {
            PlayerController _pc = _api.localPlayerEntity.GetComponent<PlayerController>();

            if (_pc.intControl.hasScannable() == false && _pc.FocusedOnDoodle == false && hintIsOnTimer == false && hintMsgFadeIEnu == null && hintMsgText.text != string.Empty)
            {
                HideMessageHintLine();
            }
        }
    }

    /// <summary>
    /// Shows a hint that stays until hidden. It is ignored for empty text, while a timed hint is
    /// running, or when the player is dead.
    /// </summary>
    public void ShowMessageHint(string newString)
    {
        if (newString != string.Empty && hintMessageSection != null && !hintIsOnTimer && !_api.gameManager.IsDead)
        {
            showingHintMessage = true;

            if (hintMsgText != null)
            {
                hintMsgText.text = GetHintString(newString);
                ContentSizeFitter _csf = hintMsgText.GetComponent<ContentSizeFitter>();
                if (_csf != null) { _csf.SetLayoutHorizontal(); }
            }

            // Any leftover hint coroutine is stopped so it cannot later hide the section. The text
            // is updated even when the repair icon blocks the section from appearing.
            if (hintMsgFadeIEnu != null) { StopCoroutine(hintMsgFadeIEnu); hintMsgFadeIEnu = null; hintIsOnTimer = false; hideHintMessage = false; }
            if (sightSwapRepairIconSection.alpha == 0)
            {
                hintMessageSection.gameObject.SetActive(true);
                hintMessageSection.alpha = 1;
            }
        }
    }

    /// <summary>
    /// Timed hint with a default 5-second duration. Unlike ShowMessageHint, it does not check
    /// hintIsOnTimer, so it replaces a running timed hint.
    /// </summary>
    public void ShowMessageHintOntimer(string newString, float duration = 5)
    {
        if (newString != string.Empty && hintMessageSection != null && !_api.gameManager.IsDead)
        {
            showingHintMessage = true;
            hideHintMessage = false;

            if (hintMsgText != null)
            {
                hintMsgText.text = GetHintString(newString);
                ContentSizeFitter _csf = hintMsgText.GetComponent<ContentSizeFitter>();
                if (_csf != null) { _csf.SetLayoutHorizontal(); }
            }

            if (hintMsgFadeIEnu != null) { StopCoroutine(hintMsgFadeIEnu); hintMsgFadeIEnu = null; hintIsOnTimer = false; }
            if (sightSwapRepairIconSection.alpha == 0)
            {
                hintMsgFadeIEnu = _HintMessageOnTimer(duration);
                StartCoroutine(hintMsgFadeIEnu);
            }
        }
    }

    /// <summary>
    /// Soft hide: does nothing while a timed hint runs. Otherwise it only blanks the text and
    /// raises hideHintMessage; the section's alpha is left unchanged.
    /// </summary>
    public void HideMessageHintLine()
    {
        if (hintIsOnTimer) { return; }
        if (hintMsgText != null) { hintMsgText.text = string.Empty; }
        hideHintMessage = true;
    }

    /// <summary>
    /// Forced hide: also stops a timed hint, hides the section and blanks the text. hintSSHideLayer
    /// is reset only while the return sight icon is visible.
    /// </summary>
    public void HideAllMessageHintLine()
    {
        if (hintMsgFadeIEnu != null) { StopCoroutine(hintMsgFadeIEnu); hintMsgFadeIEnu = null; hintIsOnTimer = false; }
        if (hintMessageSection != null)
        {
            hintMessageSection.alpha = 0;
            hintMessageSection.gameObject.SetActive(false);
        }
        if (hintSSHideLayer != null && returnSightIconSection != null && returnSightIconSection.alpha > 0)
        {
            hintSSHideLayer.alpha = 0;
        }
        if (hintMsgText != null) { hintMsgText.text = string.Empty; }
        hideHintMessage = true;
    }

    /// <summary>
    /// Acts only when the hint section is visible, stopping any hint coroutine before hiding it.
    /// </summary>
    private void _HideMessageHintLine()
    {
        if (hintMessageSection.alpha > 0)
        {
            if (hintMsgFadeIEnu != null) { StopCoroutine(hintMsgFadeIEnu); hintIsOnTimer = false; hintMsgFadeIEnu = null; }
            hintMessageSection.alpha = 0;
            hintMessageSection.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// hintIsOnTimer stays true for the whole show-and-fade, which blocks ShowMessageHint and
    /// HideMessageHintLine. The hide layer is raised at the start and lowered afterwards only while
    /// the return sight icon is visible.
    /// </summary>
    IEnumerator _HintMessageOnTimer(float duration = 5)
    {
        if (hintSSHideLayer != null)
        {
            hintSSHideLayer.alpha = 1;
        }
        hintIsOnTimer = true;
        yield return _MessageFadeOnTimer(hintMessageSection, duration);
        hintIsOnTimer = false;
        if (returnSightIconSection != null && returnSightIconSection.alpha > 0 && hintSSHideLayer != null)
        {
            hintSSHideLayer.alpha = 0;
        }
        hintMsgFadeIEnu = null;
    }

    /// <summary>
    /// Snaps the hint section to full alpha, fades it out over messageFadeSpeed, then clears the
    /// text and the coroutine field.
    /// </summary>
    IEnumerator _HideHintMessage()
    {
        hintMessageSection.gameObject.SetActive(true);
        hintMessageSection.alpha = 1;
        float timer = masterTimer + messageFadeSpeed;
        while (timer >= masterTimer)
        {
            hintMessageSection.alpha = Mathf.SmoothStep(1, 0, (masterTimer + messageFadeSpeed - timer) / messageFadeSpeed);
            yield return new WaitForEndOfFrame();
        }
        hintMessageSection.alpha = 0;
        hintMessageSection.gameObject.SetActive(false);
        if (hintMsgText != null) { hintMsgText.text = string.Empty; }
        hintMsgFadeIEnu = null;
    }

    /// <summary>
    /// Leaves the objective section invisible and non-interactive, with no target, so
    /// UpdateFlagObjective does not move the icon.
    /// </summary>
    private void SetupFlagObjectiveSection()
    {
        if (flagObjectiveSection != null)
        {
            flagObjectiveSection.alpha = 0;
            flagObjectiveSection.blocksRaycasts = false;
            flagObjectiveSection.interactable = false;
        }
        flagOjbectiveHaveTarget = false;

        if (flagObjectiveFadeIEnu != null) { StopCoroutine(flagObjectiveFadeIEnu); flagObjectiveFadeIEnu = null; }
    }

    /// <summary>
    /// Runs only when recordingSpawnSection is assigned. It restarts _FadeSectionEffect on
    /// flagObjectiveSection with 1 here and 0 in the hide counterpart.
    /// </summary>
    private void ShowFlagObjectiveSection()
    {
        if (recordingSpawnSection != null)
        {
            if (flagObjectiveFadeIEnu != null) { StopCoroutine(flagObjectiveFadeIEnu); }
            flagObjectiveFadeIEnu = _FadeSectionEffect(flagObjectiveSection, 1, 0);

            StartCoroutine(flagObjectiveFadeIEnu);
        }
    }

    private void HideFlagObjectiveSection()
    {
        if (recordingSpawnSection != null)
        {
            if (flagObjectiveFadeIEnu != null) { StopCoroutine(flagObjectiveFadeIEnu); }
            flagObjectiveFadeIEnu = _FadeSectionEffect(flagObjectiveSection, 0, 0);

            StartCoroutine(flagObjectiveFadeIEnu);
        }
    }

    /// <summary>
    /// Dropping the target first stops UpdateFlagObjective from moving the icon while the section
    /// fades.
    /// </summary>
    public void ClearFlagObjective()
    {
        flagOjbectiveHaveTarget = false;
        HideFlagObjectiveSection();
    }

    /// <summary>
    /// Copies the transform's position once, so later movement of the target is not followed.
    /// </summary>
    public void StartFlagObjective(Transform target)
    {
        ShowFlagObjectiveSection();

        flagObjectivePosition = target.position;
        flagOjbectiveHaveTarget = true;
    }

    public void StartFlagObjective(Vector3 target)
    {
        ShowFlagObjectiveSection();

        flagObjectivePosition = target;
        flagOjbectiveHaveTarget = true;
    }

    /// <summary>
    /// Repositions the icon on each call while a target is set, inside the objective section's
    /// RectTransform.
    /// </summary>
    private void UpdateFlagObjective()
    {
        if (flagOjbectiveHaveTarget)
        {
            MoveObjectiveIcon(flagObjectiveIcon, flagObjectivePosition, flagObjectiveSection.GetComponent<RectTransform>());
        }
    }

    #region Common Objective Specific Functions
    /// <summary>
    /// Does nothing for a null icon. Otherwise it forwards to the RectTransform overload with a
    /// null final argument.
    /// </summary>
    private void MoveObjectiveIcon(Image icon, Vector3 targetV3, RectTransform iconParent, bool showDistance = false)
    {
        if (icon != null)
        {
            MoveObjectiveIcon(icon.rectTransform, targetV3, iconParent, showDistance, null);
        }
    }
    #endregion
}

/*
 * Runs several HUD sections of this partial GUI controller: the detective-scan tile scramble and
 * its ending, the interactive info panel, tutorial messages shown singly or from a queue, timed
 * status-effect icons, and a multiplayer message feed. Each faded section keeps one coroutine
 * handle, and its show and hide methods stop that handle before starting a new fade. Status
 * effects and feed messages are list entries stamped with masterTimer. The update methods drop
 * expired entries and then redraw a fixed array of UI slots, newest first. The setup methods put
 * each section back to hidden, non-blocking and empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public partial class GUIControllerV2 : MonoBehaviour
{
    // ---- Ability UI --------------------------------------------------------------------------------------------- \\
    [System.Serializable]
    public class AbilitiesUIIcon
    {
        public CanvasGroup icon;
        public RectTransform rect;
        public Image mask;
        public Image body;
        public Image shadow;
        public Image border;
        public Image cooldown;
        public Image cdIcon;
        public Image back;
        public Text nameText;
        /// <summary>
        /// Hidden from the Inspector, so it is not set there by hand.
        /// </summary>
        [HideInInspector]
        public CanvasGroup nameGroup;
        public RectTransform nameBackground;
        [HideInInspector]
        public CanvasGroup nameBackGroup;
        public float curCost;
        public IEnumerator cdAnimateIEnu;
    }

    // ---------------------------------------------------- \\
    // --------------------------
    // SEQUENCE: DETECTIVE SCAN
    // --------------------------
    private IEnumerator _StartImageScramble()
    {
        // pos maps each of the 16 display slots to a tile index in detectiveSplitImages, read as a
        // 4x4 grid where index = row * 4 + column; smallerPos holds the top-left tile of each 2x2
        // quadrant.
        int[] pos = new int[16];
        int[] smallerPos = new int[4];
        int temp = 0;
        int frameCount = 0;
        while (true)
        {
            // Tiles are picked again only on even frames, so each arrangement stays on screen for
            // two frames.
            if (frameCount % 2 == 0)
            {
                // Reset to the identity order first; when detectiveScanState is 1.0 or more
                // neither branch runs and the image shows unscrambled.
                for (int j = 0; j < pos.Length; j++)
                    pos[j] = j;

                //Check Type
                if (detectiveScanState <= 0.5f)
                {
                    // Full scramble: 32 random swaps over all 16 tiles; a swap where ranA equals
                    // ranB changes nothing.
                    for (int i = 0; i < (pos.Length * 2); i++)
                    {
                        int ranA = Random.Range(0, pos.Length);
                        int ranB = Random.Range(0, pos.Length);
                        temp = pos[ranA];
                        pos[ranA] = pos[ranB];
                        pos[ranB] = temp;
                    }
                }
                else if(detectiveScanState < 1.0f)           //Scramble
                {
                    // Coarse scramble: only the four quadrants are shuffled and each keeps its own
                    // 2x2 order. For example, if smallerPos[0] ends up as 10, slots 0, 1, 4 and 5
                    // show tiles 10, 11, 14 and 15, so the bottom-right quadrant appears top-left.
                    smallerPos[0] = 0;
                    smallerPos[1] = 2;
                    smallerPos[2] = 8;
                    smallerPos[3] = 10;
                    for (int i = 0; i < (smallerPos.Length * 2); i++)
                    {
                        int ranA = Random.Range(0, smallerPos.Length);
                        int ranB = Random.Range(0, smallerPos.Length);
                        temp = smallerPos[ranA];
                        smallerPos[ranA] = smallerPos[ranB];
                        smallerPos[ranB] = temp;
                    }
                    pos[0] = smallerPos[0];
                    pos[1] = smallerPos[0] + 1;
                    pos[4] = smallerPos[0] + 4;
                    pos[5] = smallerPos[0] + 5;

                    pos[2] = smallerPos[1];
                    pos[3] = smallerPos[1] + 1;
                    pos[6] = smallerPos[1] + 4;
                    pos[7] = smallerPos[1] + 5;

                    pos[8] = smallerPos[2];
                    pos[9] = smallerPos[2] + 1;
                    pos[12] = smallerPos[2] + 4;
                    pos[13] = smallerPos[2] + 5;

                    pos[10] = smallerPos[3];
                    pos[11] = smallerPos[3] + 1;
                    pos[14] = smallerPos[3] + 4;
                    pos[15] = smallerPos[3] + 5;
                }
                //lock in sprites
                for (int i = 0; i < detectiveScanImage.Length; i++)
                    detectiveScanImage[i].sprite = detectiveSplitImages[pos[i]];
            }
            frameCount++;
            // The loop has no exit, so the coroutine runs until it is stopped from outside.
            yield return new WaitForEndOfFrame();
        }
    }
    /// <summary>
    /// Puts each slot back on its own tile, fills the bar and switches the analyzing text for the
    /// complete text, then waits three seconds before it can hide the panel.
    /// </summary>
    private IEnumerator _EndDetectiveScanSequence()
    {
        //Reset Sprites
        for (int j = 0; j < detectiveScanImage.Length; j++)
            detectiveScanImage[j].sprite = detectiveSplitImages[j];

        //Reset Progress Bar
        if (detectiveScanBar != null)
            detectiveScanBar.fillAmount = 1.0f;

        //Reset Objective Hint
        HideMessageHintLine();
        //Reset Analyzing/Complete Text
        if (detectiveAnalyzingText != null)
            detectiveAnalyzingText.alpha = 0.0f;
        if (detectiveCompleteText != null)
            detectiveCompleteText.alpha = 1.0f;

        // After the wait, the scan is hidden only if there is no bar or the bar is still full. If the bar was lowered
        // during the wait, the panel stays up.
        yield return new WaitForSeconds(3.0f);
        
        //Drop Alpha
        if (detectiveScanBar == null || detectiveScanBar.fillAmount >= 1.0f)
        {
            // The sprites are cleared after hiding so no scan tiles linger for the next use.
            HideDetectiveScan();
            if (detectiveScanImage != null)
                for (int j = 0; j < detectiveScanImage.Length; j++)
                    detectiveScanImage[j].sprite = null;
        }


        // The handle is cleared in both outcomes, even when the panel stays up.
        detectiveScanWrapperFadeIEnu = null;
    }

    // --------------------------
    // SEQUENCE: INTERACTIVE
    // --------------------------
    private void SetupInteractiveSection()
    {
        // Both the section and its wrapper start invisible and let clicks pass through.
        if (interactiveInfoSection != null)
        {
            interactiveInfoSection.alpha = 0.0f;
            interactiveInfoSection.interactable = false;
            interactiveInfoSection.blocksRaycasts = false;
        }
        if (interactiveInfoSectionWrapper != null)
        {
            interactiveInfoSectionWrapper.alpha = 0.0f;
            interactiveInfoSectionWrapper.interactable = false;
            interactiveInfoSectionWrapper.blocksRaycasts = false;
        }

    }
    private void ShowInteractiveInfoSection()
    {
        // Any fade still running on this section is stopped first, so only the newest fade drives
        // its alpha.
        if (interactiveInfoSection != null)
        {
            if (interactiveInfoSectionIEnu != null)
                StopCoroutine(interactiveInfoSectionIEnu);
            interactiveInfoSectionIEnu = _FadeSectionEffect(interactiveInfoSection, 1.0f, 0.0f);
            StartCoroutine(interactiveInfoSectionIEnu);
        }
    }
    private void HideInteractiveInfoSection()
    {
        if (interactiveInfoSection != null)
        {
            if (interactiveInfoSectionIEnu != null)
                StopCoroutine(interactiveInfoSectionIEnu);
            interactiveInfoSectionIEnu = _FadeSectionEffect(interactiveInfoSection, 0.0f, 0.0f);
            StartCoroutine(interactiveInfoSectionIEnu);
        }
    }

    public void ShowTargetInteractiveInfo(string target)
    {
        // Linear search by id; the first match wins, and an unknown id leaves the panel as it was.
        InteractiveInfo targetInfo = null;
        for (int i = 0; i < _api.UI.interactiveInfoData.Length; i++)
        {
            if (target == _api.UI.interactiveInfoData[i].id)
            {
                targetInfo = _api.UI.interactiveInfoData[i];
                break;
            }
        }
        if (targetInfo != null)
        {
            if (interactiveInfoTitleText != null)
            {
                // When the lookup gives an empty string, the raw localization id is shown instead,
                // so a missing key stays visible on screen.
                interactiveInfoTitleText.text = _api.local.GetStringValue(targetInfo.titleLocalID, string.Empty);
                if (interactiveInfoTitleText.text == null || interactiveInfoTitleText.text == string.Empty)
                    interactiveInfoTitleText.text = targetInfo.titleLocalID;
            }
            if (interactiveInfoBodyText != null)
            {
                interactiveInfoBodyText.text = _api.local.GetStringValue(targetInfo.bodyLocalID, string.Empty);
                if (interactiveInfoBodyText.text == null || interactiveInfoBodyText.text == string.Empty)
                    interactiveInfoBodyText.text = targetInfo.bodyLocalID;
            }
            if (interactiveInfoDisclaimerText != null)
            {
                interactiveInfoDisclaimerText.text = _api.local.GetStringValue(targetInfo.disclaimerLocalID, string.Empty);
                if (interactiveInfoDisclaimerText.text == null || interactiveInfoDisclaimerText.text == string.Empty)
                    interactiveInfoDisclaimerText.text = targetInfo.disclaimerLocalID;
            }
            if (interactiveInfoIconImage != null)
                interactiveInfoIconImage.sprite = targetInfo.interactiveSprite;

            // Only the wrapper's alpha is set here; the inner section is faded on its own by
            // Show/HideInteractiveInfoSection.
            if (interactiveInfoSectionWrapper != null)
                interactiveInfoSectionWrapper.alpha = 1.0f;
        }
    }

    public void HideInteractiveInfo()
    {
        // Hides the wrapper at once, with no fade.
        if (interactiveInfoSectionWrapper != null)
            interactiveInfoSectionWrapper.alpha = 0.0f;
    }


    // --------------------------
    // SEQUENCE: TUTORIAL MSG
    // --------------------------
    private void SetupTutorialMessageSection()
    {
        if (tutorialMessageSection != null)
        {
            tutorialMessageSection.alpha = 0.0f;
            tutorialMessageSection.interactable = false;
            tutorialMessageSection.blocksRaycasts = false;
        }
        if (tutorialMessageText != null)
            tutorialMessageText.text = string.Empty;
        // Stops any running message or queue coroutine, then creates or empties the queue.
        if (tutorialMessageQueueIEnu != null)
        {
            StopCoroutine(tutorialMessageQueueIEnu);
            tutorialMessageQueueIEnu = null;
        }
        if (tutorialMessageQueue == null)
            tutorialMessageQueue = new List<string>();
        tutorialMessageQueue.Clear();
    }
    private void ShowTutorialMessageSection()
    {
        // These toggle the GameObject, separately from the alpha set by the message coroutines; a
        // message is seen only when both allow it.
        if (tutorialMessageSection != null)
            tutorialMessageSection.gameObject.SetActive(true);
    }
    private void HideTutorialMessageSection()
    {
        if (tutorialMessageSection != null)
            tutorialMessageSection.gameObject.SetActive(false);
    }

    // --- Single Message Methods
    public void ShowTargetTutorialMessage(string targetID)
    {
        // Runs only for a non-empty id and when the "Tutorial" pref is 1; a missing pref reads as
        // 1. The single message and the queue share tutorialMessageQueueIEnu, so starting one ends
        // whichever is running.
        if (targetID != null && targetID != string.Empty &&
            PlayerPrefs.GetInt("Tutorial", 1) == 1)
        {
            if (tutorialMessageQueueIEnu != null)
                StopCoroutine(tutorialMessageQueueIEnu);
            tutorialMessageQueueIEnu = _ShowTargetTutorialMessage(targetID);
            StartCoroutine(tutorialMessageQueueIEnu);
        }
    }
    private IEnumerator _ShowTargetTutorialMessage(string targetID)
    {
        // If either reference is null, nothing is shown and the handle is cleared at once.
        if (tutorialMessageText != null && tutorialMessageSection != null)
        {
            tutorialMessageSection.alpha = 1.0f;
            tutorialMessageText.text = _api.local.GetStringValue(targetID, string.Empty);
            if (tutorialMessageText.text == string.Empty)
                tutorialMessageText.text = targetID;
            // The text object must carry a ContentSizeFitter; forcing its horizontal layout now
            // makes the width match the new text straight away.
            tutorialMessageText.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
            // The message stays for hintMessageShowDuration seconds before the section goes back
            // to alpha 0.
            yield return new WaitForSeconds(hintMessageShowDuration);
            tutorialMessageSection.alpha = 0.0f;
        }
        tutorialMessageQueueIEnu = null;
    }
    private void StopTutorialMessages()
    {
        if (tutorialMessageSection != null)
            tutorialMessageSection.alpha = 0.0f;
        if (tutorialMessageQueueIEnu != null)
        {
            StopCoroutine(tutorialMessageQueueIEnu);
            tutorialMessageQueueIEnu = null;
        }
    }
    // --- Message Queue Methods
    private IEnumerator _ShowTutorialMessages()
    {
        // Shows queued ids oldest first, five seconds each. Each entry is removed before the wait,
        // and Count is checked again on every pass, so ids added while this runs are shown too.
        if (tutorialMessageText != null)
        {
            while (tutorialMessageQueue.Count > 0)
            {
                if (tutorialMessageSection != null)
                    tutorialMessageSection.alpha = 1.0f;

                tutorialMessageText.text = _api.local.GetStringValue(tutorialMessageQueue[0], string.Empty);
                if (tutorialMessageText.text == string.Empty)
                    tutorialMessageText.text = tutorialMessageQueue[0];
                tutorialMessageText.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();

                tutorialMessageQueue.RemoveAt(0);
                yield return new WaitForSeconds(5.0f);
            }
        }
        // The section is hidden and the handle cleared when the queue is empty, or at once if
        // there is no text component.
        if (tutorialMessageSection != null)
            tutorialMessageSection.alpha = 0.0f;
        tutorialMessageQueueIEnu = null;
    }

    // ---------------------------------------------------- \\
    // --------------------------
    // SEQUENCE: STATUS EFFECT
    // --------------------------

    /* HANDLERS*/
    //---
    private void ShowStatusEffectSection()
    {
        if (statusEffectSection != null)
        {
            if (statusEffectSectionFadeIEnu != null)
                StopCoroutine(statusEffectSectionFadeIEnu);
            statusEffectSectionFadeIEnu = _FadeSectionEffect(statusEffectSection, 1.0f, 0.0f);
            StartCoroutine(statusEffectSectionFadeIEnu);
        }
    }
    private void HideStatusEffectSection()
    {
        if (statusEffectSection != null)
        {
            if (statusEffectSectionFadeIEnu != null)
                StopCoroutine(statusEffectSectionFadeIEnu);
            statusEffectSectionFadeIEnu = _FadeSectionEffect(statusEffectSection, 0.0f, 0.0f);
            StartCoroutine(statusEffectSectionFadeIEnu);
        }
    }
    //---
    private void SetupStatusEffectSection()
    {
        if (statusEffectSection != null)
        {
            // Hides the section and every slot, empties the entries and stops any section fade.
            statusEffectSection.alpha = 0.0f;
            statusEffectSection.interactable = false;
            statusEffectSection.blocksRaycasts = false;
        }
        for (int i = 0; i < statusEffectElement.Length; i++)
        {
            if (statusEffectElement[i] != null)
            {
                statusEffectElement[i].alpha = 0.0f;
                statusEffectElement[i].interactable = false;
                statusEffectElement[i].blocksRaycasts = false;
            }
        }
        if (statusEffectEntries == null)
            statusEffectEntries = new List<StatusEffectUIData>();
        statusEffectEntries.Clear();
        if (statusEffectSectionFadeIEnu != null)
        {
            StopCoroutine(statusEffectSectionFadeIEnu);
            statusEffectSectionFadeIEnu = null;
        }
    }
    public void UpdateTargetStatusEffect()
    {
        if (statusEffectEntries == null)
            statusEffectEntries = new List<StatusEffectUIData>();

        // - Tick
        for (int j = statusEffectEntries.Count - 1; j >= 0; j--)
        {
            // fillAmt is the share of time left. Example: startTime 10, duration 4 and masterTimer
            // 11 give (14 - 11) / 4 = 0.75; from masterTimer 14 onward it is 0 or less and the
            // entry is removed.
            statusEffectEntries[j].fillAmt = ((statusEffectEntries[j].startTime + statusEffectEntries[j].duration) - masterTimer) / statusEffectEntries[j].duration;
            if (statusEffectEntries[j].fillAmt <= 0.0f)
                statusEffectEntries.RemoveAt(j);
        }

        // - Update
        for (int drawCount = 0; drawCount < statusEffectElement.Length; drawCount++)
        {
            // Slots are filled newest first: with 3 entries, slot 0 shows index 2 and slot 2 shows
            // index 0. Slots past the entry count are blanked.
            if (drawCount < statusEffectEntries.Count)
            {
                int index = statusEffectEntries.Count - drawCount - 1;
                if (index >= 0)
                {
                    // - Show
                    if (drawCount < statusEffectElement.Length)
                        statusEffectElement[drawCount].alpha = 1.0f;
                    // Show - Icon
                    if (drawCount < statusEffectBackIcon.Length)
                        statusEffectBackIcon[drawCount].sprite = statusEffectSprites[(int)statusEffectEntries[index].type];
                    if (drawCount < statusEffectFrontIcon.Length)
                    {
                        statusEffectFrontIcon[drawCount].sprite = statusEffectSprites[(int)statusEffectEntries[index].type];
                        statusEffectFrontIcon[drawCount].fillAmount = statusEffectEntries[index].fillAmt;
                    }
                    // Show - Text
                    if (drawCount < statusEffectText.Length)
                        statusEffectText[drawCount].text = statusEffectEntries[index].displayText;
                }

            }
            else
            {
                // - Clear
                if (drawCount < statusEffectElement.Length)
                    statusEffectElement[drawCount].alpha = 0.0f;
                // Clear - Icon
                if (drawCount < statusEffectBackIcon.Length)
                    statusEffectBackIcon[drawCount].sprite = null;
                if (drawCount < statusEffectFrontIcon.Length)
                {
                    statusEffectFrontIcon[drawCount].sprite = null;
                    statusEffectFrontIcon[drawCount].fillAmount = 0.0f;
                }
                // Clear - Text
                if (drawCount < statusEffectText.Length)
                    statusEffectText[drawCount].text = string.Empty;
            }
        }
    }

    [System.Serializable]
    private class StatusEffectUIData
    {
        /// <summary>
        /// One active effect, keyed by id; fillAmt is recomputed on each UpdateTargetStatusEffect.
        /// </summary>
        public string id;
        public float startTime;
        public float duration;
        public string displayText;
        public StatusEffectType type;
        public float fillAmt;
    }


    // - API
    public void ShowTargetStatusEffect(string id, float duration, StatusEffectType type)
    {
        if (statusEffectEntries == null)
            statusEffectEntries = new List<StatusEffectUIData>();

        // An existing id restarts its timer with the new duration but keeps its original text and
        // type; it also keeps its place in the list.
        bool createNew = true;
        for (int i = 0; i < statusEffectEntries.Count; i++)
        {
            if (statusEffectEntries[i].id == id)
            {
                createNew = false;
                statusEffectEntries[i].startTime = masterTimer;
                statusEffectEntries[i].duration = duration;
            }
        }
        if (createNew == true)
        {
            StatusEffectUIData sd = new StatusEffectUIData();
            sd.id = id;
            sd.startTime = masterTimer;
            sd.duration = duration;
            // The label comes from statusEffectLocalID indexed by the enum. Unlike the other texts
            // there is no fallback to the id, so a missing key shows blank.
            sd.displayText = _api.local.GetStringValue(statusEffectLocalID[(int)type], string.Empty);
            sd.type = type;
            // New entries go at the end of the list, which the update draws in slot 0.
            statusEffectEntries.Add(sd);
        }
    }
    public bool HasStatusEffect(string id)
    {
        // An entry counts until it is hidden or until an update after it has expired, not at the
        // exact expiry moment.
        if(statusEffectEntries != null)
        {
            for (int i = 0; i < statusEffectEntries.Count; i++)
            {
                if (statusEffectEntries[i].id == id)
                    return true;
            }
        }
        return false;
    }
    public void HideTargetStatusEffect(string id)
    {
        // Only the list changes here; the slots are redrawn on the next UpdateTargetStatusEffect.
        if (statusEffectEntries != null)
        {
            for (int i = 0; i < statusEffectEntries.Count; i++)
            {
                if (statusEffectEntries[i].id == id)
                {
                    statusEffectEntries.RemoveAt(i);
                }
            }
        }
    }
    public void ClearAllStatusEffect()
    {
        // The list is emptied, not the UI; the next update blanks every slot.
        if (statusEffectEntries == null)
            statusEffectEntries = new List<StatusEffectUIData>();
        statusEffectEntries.Clear();
    }
    // ---------------------------------------------------- \\
    // ---------------------
    // SEQUENCE: MP MESSAGE
    // ---------------------
    public class MPMessageData
    {
        /// <summary>
        /// One feed line; it expires once masterTimer passes startTime + duration.
        /// </summary>
        public string displayText;
        public float startTime;
        public float duration;
    }

    private void SetupMPMessageSection()
    {
        // Blanks every feed line, replaces the message list and stops any feed fade.
        for(int i = 0; i < mpDisplayMessages.Length; i++)
        {
            mpDisplayMessages[i].text = string.Empty;
        }
        mpMessageData = new List<MPMessageData>();

        if(mpMessageFadeIEnu != null)
        {
            StopCoroutine(mpMessageFadeIEnu);
            mpMessageFadeIEnu = null;
        }
    }
    public void ShowMPMessagesSection()
    {
        if(mpMessageCanvas != null)
        {
            if (mpMessageFadeIEnu != null)
                StopCoroutine(mpMessageFadeIEnu);
            mpMessageFadeIEnu = _FadeSectionEffect(mpMessageCanvas, 1.0f, 0.0f);
            StartCoroutine(mpMessageFadeIEnu);
        }
    }
    public void HideMPMessageSection()
    {
        if(mpMessageCanvas != null)
        {
            if (mpMessageFadeIEnu != null)
                StopCoroutine(mpMessageFadeIEnu);
            mpMessageFadeIEnu = _FadeSectionEffect(mpMessageCanvas, 0.0f, 0.0f);
            StartCoroutine(mpMessageFadeIEnu);
        }
    }
    private void UpdateMPMessages()
    {
        if(mpMessageData != null)
        {
            // - Clear old values
            for(int i = mpMessageData.Count - 1; i >=0; i--)
            {
                // The comparison is strict, so a message with startTime 20 and duration 5 is still
                // shown at masterTimer 25 and removed just after.
                if(mpMessageData[i].startTime + mpMessageData[i].duration < masterTimer)
                {
                    mpMessageData.RemoveAt(i);
                }
            }

            // - Update display
            int messageCount = mpMessageData.Count;
            for(int i = 0; i < mpDisplayMessages.Length; i++)
            {
                if(i < messageCount)
                {
                    mpDisplayMessages[i].text = mpMessageData[(messageCount - i) - 1].displayText;
                }
                else
                {
                    mpDisplayMessages[i].text = string.Empty;
                }
            }

        }
    }

    public void ShowMPKillEvent(string playerA, string playerB)
    {
        string tBuild = string.Empty;
        // With playerA given, the kill string is formatted with playerA as {0} and playerB as {1}.
        // Without it, the other string gets only playerB as {0}. An empty lookup gives an empty
        // message, which ShowTargetMPMessage drops.
        if (playerA != null && playerA != string.Empty)
        {
            tBuild = _api.local.GetStringValue(killStringValue, string.Empty);
            tBuild = string.Format(tBuild, playerA, playerB);
        }
        else
        {
            tBuild = _api.local.GetStringValue(manniKillString, string.Empty);
            tBuild = string.Format(tBuild, playerB);
        }
        ShowTargetMPMessage(tBuild);
    }
    public void ShowTargetMPMessage(string display, float duration = 5.0f)
    {
        if (mpMessageData == null)
            mpMessageData = new List<MPMessageData>();
        // Null or empty text is ignored; the default lifetime is five seconds of masterTimer.
        if (display != null && display != string.Empty)
        {
            MPMessageData mpD = new MPMessageData();
            mpD.displayText = display;
            mpD.startTime = masterTimer;
            mpD.duration = duration;
            mpMessageData.Add(mpD);
        }
    }
    public void CleanupMPMessages()
    {
        // Creates the list if needed and empties it; the lines go blank on the next
        // UpdateMPMessages.
        if (mpMessageData == null)
            mpMessageData = new List<MPMessageData>();
        mpMessageData.Clear();
    }

    // ---------------------------------------------------- \\
    // ---------------------------------------------------- \\

    [System.Serializable]
    public class ObjectiveData
    {
        public string id;
        public string displayLocal;
    }
}

/*
 * Drives the resource and info parts of the HUD: counter texts, the bottle resources panel, the
 * strip of newly cleansed abilities, the flashlight widgets, the quest item slot, the info panel
 * and the fades of the ability section. Timed effects run as coroutines whose handles sit in
 * fields (bottleResourcesFadeIEnu, each counter's iEnu, updateCleanseAbilitiesList,
 * infoSectionFadeIEnu, abilitySectionFadeIEnu). Each coroutine sets its handle back to null when
 * it ends. The starters shown here stop the stored handle before they launch a new one, so only
 * one effect per element runs at a time. All timing is measured against masterTimer, so every
 * animation depends on that value advancing between frames.
 */
using Dollhouse;
using Dollhouse.PlayerController;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public partial class GUIControllerV2 : MonoBehaviour
{
    /// <summary>
    /// Coroutine that highlights the selected ability icon, shows the bottle panel at full alpha,
    /// waits showDuration seconds, then fades the panel out over messageFadeSpeed. The fade
    /// progress is (elapsed masterTimer since the fade began) / messageFadeSpeed, eased with
    /// SmoothStep. For example, with messageFadeSpeed 0.5, a point 0.25 s into the fade gives
    /// progress 0.5 and alpha 0.5. The loop ends once masterTimer passes the end time.
    /// </summary>
    private IEnumerator _ShowBottleResourcesOnTimer(float showDuration = 5f)
    {
        int curPos = listPosition[(int)currentDisplay];
        List<GUIAbilityInfo> currentList = abilityList[(int)currentDisplay];

        // The selected index must fall inside both the ability list and the icon array, or the
        // icon highlight is skipped.
        if (curPos < currentList.Count && curPos < abilitiesIcons.Length)
        {
            // ShowAbilitySection does nothing while hideAbilitiesSection is set, but the icon
            // colours below are still applied.
            this.ShowAbilitySection();
            abilitiesIcons[curPos].icon.alpha = 1.0f;
            abilitiesIcons[curPos].body.color = Color.white;
            abilitiesIcons[curPos].border.color = Color.white;
            abilitiesIcons[curPos].mask.color = abilitiesMaskColor;
            abilitiesIcons[curPos].shadow.color = abilitiesShadowColor;
            abilitiesIcons[curPos].back.color = Color.black;
            abilitiesIcons[curPos].cdIcon.color = Color.clear;
        }

        // With no bottle panel, the wait and fade are skipped entirely and the handle is cleared
        // at once.
        if (bottleResourcesSection != null)
        {
            bottleResourcesSection.alpha = 1.0f;
            yield return new WaitForSeconds(showDuration);

            float timer = masterTimer + messageFadeSpeed;
            while (timer >= masterTimer)
            {
                bottleResourcesSection.alpha = Mathf.SmoothStep(1.0f, 0f, ((masterTimer + messageFadeSpeed) - timer) / messageFadeSpeed);
                yield return new WaitForEndOfFrame();
            }

            // Forces exact zero, because the last SmoothStep sample taken inside the loop may stop
            // short of it.
            bottleResourcesSection.alpha = 0f;
        }
        // Clearing the handle marks that no bottle fade is running.
        bottleResourcesFadeIEnu = null;
    }

    /// <summary>
    /// Sets a counter's maximum, then rewrites its texts and plays the pulse animation through
    /// GUICounterNotification. A target whose index is past the end of resourceCounters is ignored.
    /// </summary>
    public void UpdateGUICounterMax(GUICounterType target, int newValue)
    {
        int intTarget = (int)target;
        if (resourceCounters.Length > intTarget)
        {
            resourceCounters[intTarget].maxCount = newValue;
            GUICounterNotification(resourceCounters[intTarget]);
        }
    }

    /// <summary>
    /// Sets the current count and rewrites the texts without the pulse. counterText receives only
    /// the current value, and fullCounterText receives "current/max"; for example current 3 and max
    /// 10 give "3" and "3/10".
    /// </summary>
    public void UpdateGUICounterCurrentNoAni(GUICounterType target, int newValue)
    {
        int intTarget = (int)target;
        if (resourceCounters.Length > intTarget)
        {
            resourceCounters[intTarget].currentCount = newValue;

            string tempCounter = resourceCounters[intTarget].currentCount.ToString();
            for (int i = 0; i < resourceCounters[intTarget].counterText.Length; ++i)
            {
                resourceCounters[intTarget].counterText[i].text = tempCounter;
            }

            tempCounter += ("/" + resourceCounters[intTarget].maxCount.ToString());
            for (int i = 0; i < resourceCounters[intTarget].fullCounterText.Length; ++i)
            {
                resourceCounters[intTarget].fullCounterText[i].text = tempCounter;
            }

            // Reel and clue counters also refresh the header's values after their texts change.
            if (target == GUICounterType.REEL)
            {
                this.HeaderNewRecordingValue();
            }
            if (target == GUICounterType.CLUES)
            {
                this.HeaderNewClueValue();
            }

            // The bottle count text is made invisible when abilityList[0] is empty and gets
            // defaultTextColor otherwise.
            if (target == GUICounterType.BOTTLE)
            {
                Color tempTargetColor = Color.clear;
                if (abilityList[0].Count > 0)
                {
                    tempTargetColor = defaultTextColor;
                }
                for (int i = 0; i < resourceCounters[intTarget].counterText.Length; ++i)
                {
                    resourceCounters[intTarget].counterText[i].color = tempTargetColor;
                }
            }
        }
    }

    /// <summary>
    /// Same text refresh as the max update above, without the pulse, and it skips null text
    /// entries.
    /// </summary>
    public void UpdateGUICounterMaxNoAni(GUICounterType target, int newValue)
    {
        int intTarget = (int)target;
        if (resourceCounters.Length > intTarget)
        {
            resourceCounters[intTarget].maxCount = newValue;

            string tempCounter = resourceCounters[intTarget].currentCount.ToString();
            for (int i = 0; i < resourceCounters[intTarget].counterText.Length; ++i)
            {
                if (resourceCounters[intTarget].counterText[i] != null)
                {
                    resourceCounters[intTarget].counterText[i].text = tempCounter;
                }
            }

            tempCounter += ("/" + resourceCounters[intTarget].maxCount.ToString());
            for (int i = 0; i < resourceCounters[intTarget].fullCounterText.Length; ++i)
            {
                if (resourceCounters[intTarget].fullCounterText[i] != null)
                {
                    resourceCounters[intTarget].fullCounterText[i].text = tempCounter;
                }
            }
        }
    }

    /// <summary>
    /// Writes "current" and "current/max" into the counter's texts, then restarts its icon pulse.
    /// </summary>
    private void GUICounterNotification(GUIResourceCounter target)
    {
        string tempCounter = target.currentCount.ToString();
        for (int i = 0; i < target.counterText.Length; ++i)
        {
            if (target.counterText[i] != null)
            {
                target.counterText[i].text = tempCounter;
            }
        }

        tempCounter += ("/" + target.maxCount.ToString());
        for (int i = 0; i < target.fullCounterText.Length; ++i)
        {
            if (target.fullCounterText[i] != null)
            {
                target.fullCounterText[i].text = tempCounter;
            }
        }

        // A pulse interrupted midway would leave the icon scaled, so its size is restored to
        // origSize before the old coroutine is stopped.
        if (target.iEnu != null)
        {
            target.counterIcon.rectTransform.sizeDelta = target.origSize;
            StopCoroutine(target.iEnu);
        }

        target.iEnu = _ResourceCounterNotificationAnimation(target);
        StartCoroutine(target.iEnu);
    }

    /// <summary>
    /// Scales the counter icon by GUIResourcesNotificationCurve for as long as the time of the
    /// curve's last key. The curve is sampled at the remaining time (timer - masterTimer), so it is
    /// played from its last key back toward zero. For example, with a last key at 0.4 s, a frame
    /// 0.1 s in samples the curve at 0.3.
    /// </summary>
    private IEnumerator _ResourceCounterNotificationAnimation(GUIResourceCounter target)
    {
        float timer = masterTimer + GUIResourcesNotificationCurve.keys[GUIResourcesNotificationCurve.length - 1].time;
        // Scaling from the stored origSize rather than the current sizeDelta keeps repeated pulses
        // from compounding.
        Vector2 originalSize = target.origSize;
        float modifier = 1.0f;

        if (target.counterIcon != null)
        {
            while (timer >= masterTimer)
            {
                modifier = GUIResourcesNotificationCurve.Evaluate(timer - masterTimer);
                target.counterIcon.rectTransform.sizeDelta = originalSize * modifier;

                yield return null;
            }
            target.counterIcon.rectTransform.sizeDelta = originalSize;
        }

        // Clearing iEnu tells GUICounterNotification that no pulse needs stopping next time.
        target.iEnu = null;
    }

    /// <summary>
    /// The recording count shows newCount minus the total recordings spent. The deposit text shows
    /// how many deposits are still required: puzzleRequiredCount 5 with depositCount 2 displays
    /// "3".
    /// </summary>
    public void UpdateRecordingCount(int newCount, int depositCount)
    {
        if (recordingCountText != null)
        {
            recordingCountText.text = (newCount - _api.pickups.totalRecsSpent).ToString();
        }
        if (recordingDepositCountText != null)
        {
            recordingDepositCountText.text = (this._api.mapgen.Settings.recordingsControl.puzzleRequiredCount - depositCount).ToString();
        }
    }

    /// <summary>
    /// Shows (reel max - recordingsLeft) / reel max followed by the localized "remaining" label.
    /// For example, max 6 with 2 left gives "4/6 " and then the label.
    /// </summary>
    public void UpdateRecordingLeftCount(int recordingsLeft)
    {
        if (recordingLeftCounterText != null)
        {
            recordingLeftCounterText.text = (resourceCounters[(int)GUICounterType.REEL].maxCount - recordingsLeft).ToString() + "/" + resourceCounters[(int)GUICounterType.REEL].maxCount + " " + _api.local.GetStringValue("remaining", "REMAINING");
        }
    }

    public void SetRecordingSubCountSection(bool showing)
    {
        if (recordingSubCounterSection != null)
        {
            recordingSubCounterSection.gameObject.SetActive(showing);
        }
    }

    public void UpdateRecordingUnpolishedCount(int newCount)
    {
        if (recordingUnpolishedText != null)
        {
            recordingUnpolishedText.text = newCount.ToString();
        }
    }

    public void UpdateRecordingCleansedCount(int newCount)
    {
        if (recordingCleansedCountText != null)
        {
            recordingCleansedCountText.text = newCount.ToString();
        }
    }

    public void UpdateRecordingBlacklistedCount(int newCount)
    {
        if (recordingBlacklistedCountText != null)
        {
            recordingBlacklistedCountText.text = newCount.ToString();
        }
    }

    public void UpdateRecordingPurifiedCount(int newCount)
    {
        if (recordingPurifiedCountText != null)
        {
            recordingPurifiedCountText.text = newCount.ToString();
        }
    }

    /// <summary>
    /// Each icon is toggled only when its active state differs from the wanted one, so repeated
    /// calls with the same value change nothing.
    /// </summary>
    public void UpdatePuzzleRoomLock(bool isUnlocked)
    {
        if (puzzleRoomLockedIcon != null && puzzleRoomLockedIcon.gameObject.activeSelf != !isUnlocked)
        {
            puzzleRoomLockedIcon.gameObject.SetActive(!isUnlocked);
        }
        if (puzzleRoomUnlockedIcon != null && puzzleRoomUnlockedIcon.gameObject.activeSelf != isUnlocked)
        {
            puzzleRoomUnlockedIcon.gameObject.SetActive(isUnlocked);
        }
    }

    /// <summary>
    /// Returns the cleansed strip background to its base width of 261 and blanks every icon slot.
    /// </summary>
    public void ResetCleansedAbilityDisplay()
    {
        if (recordingBackgroundImage != null)
        {
            Vector2 tempVector = recordingBackgroundImage.sizeDelta;
            tempVector.x = 261.0f;
            recordingBackgroundImage.sizeDelta = tempVector;
        }

        for (int i = 0; i < cleansedAbilitiesIcons.Length; ++i)
        {
            if (cleansedAbilitiesIcons[i] != null)
            {
                cleansedAbilitiesIcons[i].texture = null;
                cleansedAbilitiesIcons[i].color = Color.clear;
            }
        }
    }

    /// <summary>
    /// Any running strip animation is stopped first. With enable, the strip is animated and then
    /// filled. Without it, the icons and width are set immediately and the handle is cleared.
    /// </summary>
    public void UpdateCleansedAbilityDisplay(bool enable = true)
    {
        if (updateCleanseAbilitiesList != null)
        {
            StopCoroutine(updateCleanseAbilitiesList);
        }

        if (enable)
        {
            updateCleanseAbilitiesList = _UpdateCleansedAbilityDisplay();
            StartCoroutine(updateCleanseAbilitiesList);
        }
        else
        {
            this.PopulateCleanseAbilitiesDisplay();
            updateCleanseAbilitiesList = null;
        }
    }

    private IEnumerator _UpdateCleansedAbilityDisplay()
    {
        // The net change in unlocked items: cached normal abilities plus cached augments, minus
        // the saved counts of the same. The result can be negative when the cache holds fewer
        // items than the save.
        int newUpdateCount = _api.upgradeData.cachedUnlockedUpgrades.normalAbilities.Count + _api.upgradeData.cachedUnlockedUpgrades.GetAugmentIDs().Count - _api.progressData.unlockedUpgrades.normalAbilities.Count - _api.progressData.unlockedUpgrades.GetAugmentIDs().Count;
        float duration = 0.5f;
        float timer = masterTimer + duration;
        float state = 0;

        if (recordingBackgroundImage != null)
        {
            Vector2 tempSizeDelta = recordingBackgroundImage.sizeDelta;
            float startPos = tempSizeDelta.x;
            // Target width is 261 plus 36 per net new item; for example 2 new items give 333.
            // PopulateCleanseAbilitiesDisplay later sets the width to 261 plus 31 per shown icon,
            // so the width changes again once the icons appear.
            float endPos = 261.0f + (newUpdateCount * 36.0f);
            // The sign of the width change picks the sound. Growth plays the gain clip, shrinkage
            // plays the store clip, and no change plays nothing. Without a background image, state
            // stays 0 and no clip plays.
            state = endPos - startPos;
            while (timer >= masterTimer)
            {
                // Same eased progress as the bottle fade, here over a fixed 0.5 s from the current
                // width to the target.
                tempSizeDelta.x = Mathf.SmoothStep(startPos, endPos, ((masterTimer + duration) - timer) / duration);
                recordingBackgroundImage.sizeDelta = tempSizeDelta;
                yield return new WaitForEndOfFrame();
            }
            tempSizeDelta.x = endPos;
            recordingBackgroundImage.sizeDelta = tempSizeDelta;

            // A short pause after the resize comes before the sound and the icons.
            yield return new WaitForSeconds(0.25f);
        }

        if (state > 0)
        {
            _api.sfx.PlayClip(_api.sfx.cleanseGainClip);
        }
        else if (state < 0)
        {
            _api.sfx.PlayClip(_api.sfx.cleanseStoreClip);
        }

        // The icons are filled only after the width animation and the pause.
        PopulateCleanseAbilitiesDisplay();

        updateCleanseAbilitiesList = null;
    }

    /// <summary>
    /// Fills the icon slots in order: first the normal abilities in the cached unlocks that are
    /// missing from saved progress, then the augments whose (ID, type) pair is missing from saved
    /// progress. Items beyond the number of slots are not shown. The background width becomes 261
    /// plus 31 per filled slot, and the remaining slots are blanked. The augment ID and type lists
    /// are read as parallel lists, index by index.
    /// </summary>
    private void PopulateCleanseAbilitiesDisplay()
    {
        List<int> savedAbilities = _api.progressData.unlockedUpgrades.normalAbilities;
        List<int> savedAugIDs = _api.progressData.unlockedUpgrades.GetAugmentIDs();
        List<int> savedAugTypes = _api.progressData.unlockedUpgrades.GetAugmentTypes();
        List<int> currentAbilities = _api.upgradeData.cachedUnlockedUpgrades.normalAbilities;
        List<int> currentAugIDs = _api.upgradeData.cachedUnlockedUpgrades.GetAugmentIDs();
        List<int> currentAugTypes = _api.upgradeData.cachedUnlockedUpgrades.GetAugmentTypes();

        int texturePos = 0;
        for (int i = 0; i < currentAbilities.Count; ++i)
        {
            // Membership is tested by ID only, so a normal ability already present in the saved
            // list is never shown.
            if (!savedAbilities.Contains(currentAbilities[i]))
            {
                if (texturePos < cleansedAbilitiesIcons.Length && cleansedAbilitiesIcons[texturePos] != null)
                {
                    cleansedAbilitiesIcons[texturePos].texture = _api.upgradeData.GetAbilityFromID(currentAbilities[i]).icon;
                    cleansedAbilitiesIcons[texturePos].color = Color.white;
                    ++texturePos;
                }
            }
        }
        for (int i = 0; i < currentAugIDs.Count; ++i)
        {
            // Stays true only if no saved augment matches both ID and type.
            bool hasNotFlagged = true;
            for (int j = 0; j < savedAugIDs.Count; ++j)
            {
                // An augment with a saved ID but a different type still counts as new.
                if (savedAugIDs[j] == currentAugIDs[i] && savedAugTypes[j] == currentAugTypes[i])
                {
                    hasNotFlagged = false;
                }
            }
            if (texturePos < cleansedAbilitiesIcons.Length && cleansedAbilitiesIcons[texturePos] != null && hasNotFlagged)
            {
                cleansedAbilitiesIcons[texturePos].texture = _api.upgradeData.GetAugmentFromID(currentAugIDs[i], currentAugTypes[i]).icon;
                cleansedAbilitiesIcons[texturePos].color = Color.white;
                ++texturePos;
            }
        }

        if (recordingBackgroundImage != null)
        {
            Vector2 tempSizeDelta = recordingBackgroundImage.sizeDelta;
            // For example, 3 filled slots give a width of 261 + 93 = 354.
            tempSizeDelta.x = 261.0f + (texturePos * 31.0f);
            recordingBackgroundImage.sizeDelta = tempSizeDelta;
        }

        // Starting at texturePos clears only the slots left over from an earlier, longer list.
        for (int i = texturePos; i < cleansedAbilitiesIcons.Length; ++i)
        {
            if (cleansedAbilitiesIcons[i] != null)
            {
                cleansedAbilitiesIcons[i].texture = null;
                cleansedAbilitiesIcons[i].color = Color.clear;
            }
        }
    }

    /// <summary>
    /// target is used as the cooldown image's fill fraction. While it is above 0 the lock image is
    /// shown and the hotkey hidden. At 0 or below the lock is cleared and the hotkey shown. With no
    /// lock image, showKey stays false, so the hotkey is hidden.
    /// </summary>
    public void SetFlashCD(float target)
    {
        if (flashCooldownImage != null)
        {
            flashCooldownImage.fillAmount = target;
        }
        bool showKey = false;
        if (flashLockImage != null)
        {
            if (target > 0)
            {
                flashLockImage.color = Color.white;
                showKey = false;
            }
            else
            {
                flashLockImage.color = Color.clear;
                showKey = true;
            }
        }
        if (flashHotkey != null)
        {
            flashHotkey.gameObject.SetActive(showKey);
        }
    }

    public void SetFlashlightStatus(bool isOn)
    {
        if (flashlightAvailableImage != null)
        {
            flashlightAvailableImage.gameObject.SetActive(isOn);
        }
    }

    public void SetFlashlightHotkey(bool isOn)
    {
        if (flashlightHotkey != null)
        {
            flashlightHotkey.gameObject.SetActive(isOn);
        }
    }

    /// <summary>
    /// Shares questItemImage and masterKeySection with ShowKnife. Each call swaps in its own
    /// sprite, so the last caller decides which item is shown.
    /// </summary>
    public void ShowMasterKey(bool show)
    {
        if (questItemImage != null)
        {
            questItemImage.sprite = masterKeySprite;
        }

        if (masterKeySection != null)
        {
            if (show)
            {
                masterKeySection.alpha = 1;
            }
            else
            {
                masterKeySection.alpha = 0f;
            }
        }
    }

    /// <summary>
    /// Same slot as ShowMasterKey, with the knife sprite.
    /// </summary>
    public void ShowKnife(bool showing)
    {
        if (questItemImage != null)
        {
            questItemImage.sprite = knifeSprite;
        }

        if (masterKeySection != null)
        {
            if (showing)
            {
                masterKeySection.alpha = 1;
            }
            else
            {
                masterKeySection.alpha = 0f;
            }
        }
    }

    public void UpdateFlashChargeCounter(int cur, int max)
    {
        if (flashChargeCounterText != null)
        {
            flashChargeCounterText.text = (cur + "/" + max);
        }
    }

    /// <summary>
    /// Places the charge arrow and colours it. A maxCharge of 0 is skipped to avoid dividing by
    /// zero.
    /// </summary>
    public void UpdateCurrentFlashlightCharge(float curCharge, float maxCharge)
    {
        if (flashlightChargeImage != null && maxCharge != 0f)
        {
            // The charge ratio is clamped to 0..1 and mapped to 0.15..0.85. The arrow's x position
            // is (1 - mapped) times the image width. For example, half charge gives 0.5 and x at
            // half the width, and full charge gives 0.85 and x at 0.15 of the width.
            float lerpVal = Mathf.Clamp01(curCharge / maxCharge);
            float arrowLerpVal = Mathf.Lerp(0.15f, 0.85f, lerpVal);
            // The player's flashlight flags are read on each call through GetComponent on the
            // local player entity.
            PlayerController flashlightManager = _api.localPlayerEntity.GetComponent<PlayerController>();
            // Red marks charge below 10 percent, or a flashlight that must wait for a full charge
            // or is locked.
            if (lerpVal < 0.1f || flashlightManager.flashlightMustWaitFull || flashlightManager.flashlightLock)
            {
                flashlightChargeImage.color = Color.red;
            }
            else
            {
                flashlightChargeImage.color = new Color(1.0f, 1.0f, 0.631f, 0.75f);
            }
            flashlightChargeImage.rectTransform.anchoredPosition = new Vector2((1.0f - arrowLerpVal) * flashlightChargeImage.rectTransform.sizeDelta.x, 0f);
        }
    }

    public void ShowHealthPackSection()
    {
        if (healthPackSection != null)
        {
            healthPackSection.alpha = 1f;
        }
    }

    public void HideHealthPackSection()
    {
        if (healthPackSection != null)
        {
            healthPackSection.alpha = 0;
        }
    }

    public void SetHealthPackCounter(int cur, int tot)
    {
        if (healthPackCounterText != null)
        {
            healthPackCounterText.text = (cur + "/" + tot);
        }
    }

    public void ShowTutorialResourcesSection(bool isShown)
    {
        if (resourceTutorialWrapper != null)
        {
            resourceTutorialWrapper.gameObject.SetActive(isShown);
        }
    }

    public void ShowRecordingsSection(bool show)
    {
        if (recordingResourceSection != null)
        {
            recordingResourceSection.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// The key counter reads 1/1 when the HaveMasterKey progress flag is set, else 0/1. The kill
    /// counter is shown against a fixed total of 7.
    /// </summary>
    public void UpdateFinalTapeSection()
    {
        if (finalTapeKeyCounter != null)
        {
            finalTapeKeyCounter.text = (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey) ? 1 : 0) + "/1";
        }
        if (finalTapeKillCounter != null)
        {
            finalTapeKillCounter.text = _api.swarmManager.killedCount + "/7";
        }
    }

    public void ShowFinalTapeSection(bool show)
    {
        if (finalTapeSection != null)
        {
            finalTapeSection.gameObject.SetActive(show);
        }
    }

    public void ShowMpRecordingSection(bool show)
    {
        if (recordingMPResourcesSection != null)
        {
            recordingMPResourcesSection.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// The info and ability sections each keep their own fade handle, so a show or hide cancels any
    /// fade still running on the same section.
    /// </summary>
    public void ShowInfoSection()
    {
        if (infoSection != null)
        {
            if (infoSectionFadeIEnu != null)
            {
                StopCoroutine(infoSectionFadeIEnu);
            }
            infoSectionFadeIEnu = _FadeSectionEffect(infoSection, 1.0f, 0f);
            StartCoroutine(infoSectionFadeIEnu);
        }
    }

    public void ShowFadeInfoSection()
    {
        if (infoSection != null)
        {
            if (infoSectionFadeIEnu != null)
            {
                StopCoroutine(infoSectionFadeIEnu);
            }
            // _FadeOnTimerEffect is used here instead of the plain fade used by Show and Hide.
            infoSectionFadeIEnu = _FadeOnTimerEffect(infoSection);
            StartCoroutine(infoSectionFadeIEnu);
        }
    }

    public void HideInfoSection()
    {
        if (infoSection != null)
        {
            if (infoSectionFadeIEnu != null)
            {
                StopCoroutine(infoSectionFadeIEnu);
            }
            infoSectionFadeIEnu = _FadeSectionEffect(infoSection, 0f, 0f);
            StartCoroutine(infoSectionFadeIEnu);
        }
    }

    /// <summary>
    /// Restores the default colours of the info panel elements. HideInfoContent below blanks the
    /// same elements to clear.
    /// </summary>
    private void ShowInfoContent()
    {
        infoHeaderText.color = defaultTextColor;
        infoBodyText.color = defaultTextColor;
        infoCostIcon.color = defaultTextColor;
        infoCostText.color = defaultTextColor;
        infoCooldownIcon.color = defaultTextColor;
        infoCooldown.color = defaultTextColor;
        infoVerticleBar.color = infoVerticleBarDefaultColor;
    }

    private void HideInfoContent()
    {
        infoHeaderText.color = Color.clear;
        infoBodyText.color = Color.clear;
        infoCostIcon.color = Color.clear;
        infoCostText.color = Color.clear;
        infoCooldownIcon.color = Color.clear;
        infoCooldown.color = Color.clear;
        infoVerticleBar.color = Color.clear;
    }

    /// <summary>
    /// Collects header, body, cost and cooldown strings from newInfo or, when newInfo is null, from
    /// placeholders for the current tab. It then writes them and sets which cost and cooldown
    /// widgets are visible for that tab.
    /// </summary>
    public void UpdateInfoSection(GUIAbilityInfo newInfo)
    {
        string tempInfoHeader = string.Empty;
        string tempInfoBody = string.Empty;
        string tempCostText = string.Empty;
        string tempCooldownText = string.Empty;
        if (newInfo != null)
        {
            // The header prefers localID, falls back to name when that is null or empty, and is
            // then uppercased.
            tempInfoHeader = newInfo.localID;
            if (tempInfoHeader == null || tempInfoHeader == string.Empty)
            {
                tempInfoHeader = newInfo.name;
            }
            tempInfoHeader = tempInfoHeader.ToUpper();
            tempInfoBody = newInfo.description;
            // A negative cooldown shows "N/A"; otherwise the seconds are followed by "s".
            if (newInfo.cooldown >= 0f)
            {
                tempCooldownText = newInfo.cooldown + "s";
            }
            else
            {
                tempCooldownText = "N/A";
            }
            if (newInfo.cost >= 0f)
            {
                // The cost is formatted with at least two digits, so 5 becomes "05"; a negative
                // cost shows "N/A".
                tempCostText = newInfo.cost.ToString("00");
            }
            else
            {
                tempCostText = "N/A";
            }

            if (infoTipText != null)
            {
                infoTipText.color = infoTipTextColor;
            }

            ShowInfoContent();
        }
        else
        {
            // Each placeholder title and body reads a key from infoNoValueTitle or infoNoValueBody
            // (index 0 for abilities, 1 for chalk, 2 for reels). The lookup runs only when the
            // array is longer than that index plus one. The localized value is used first, then
            // the raw key, then a built-in English text. For example, a one-element title array
            // falls straight to "NO ESSENCES" on the ability tab.
            if (currentDisplay == GUIAbilityDisplay.ABILITY)
            {
                tempInfoHeader = string.Empty;
                if (infoNoValueTitle.Length > 1)
                {
                    tempInfoHeader = _local.GetStringValue(infoNoValueTitle[0]);
                    if (tempInfoHeader == null || tempInfoHeader.Length == 0)
                    {
                        tempInfoHeader = infoNoValueTitle[0];
                    }
                }
                if (tempInfoHeader.Length == 0)
                {
                    tempInfoHeader = "NO ESSENCES";
                }

                tempInfoBody = string.Empty;
                if (infoNoValueBody.Length > 1)
                {
                    tempInfoBody = _local.GetStringValue(infoNoValueBody[0]);
                    if (tempInfoBody == null || tempInfoBody.Length == 0)
                    {
                        tempInfoBody = infoNoValueBody[0];
                    }
                }
                if (tempInfoBody.Length == 0)
                {
                    tempInfoBody = "Equip essences from your safe.";
                }

                // The ability tab shows zeros for cost and cooldown, the chalk tab shows blanks,
                // and the reel tab shows "0s".
                tempCostText = "0";
                tempCooldownText = "0";
            }
            else if (currentDisplay == GUIAbilityDisplay.CHALK)
            {
                tempInfoHeader = string.Empty;
                if (infoNoValueTitle.Length > 2)
                {
                    tempInfoHeader = _local.GetStringValue(infoNoValueTitle[1]);
                    if (tempInfoHeader == null || tempInfoHeader.Length == 0)
                    {
                        tempInfoHeader = infoNoValueTitle[1];
                    }
                }
                if (tempInfoHeader.Length == 0)
                {
                    tempInfoHeader = "NO CHALK";
                }

                tempInfoBody = string.Empty;
                if (infoNoValueBody.Length > 2)
                {
                    tempInfoBody = _local.GetStringValue(infoNoValueBody[1]);
                    if (tempInfoBody == null || tempInfoBody.Length == 0)
                    {
                        tempInfoBody = infoNoValueBody[1];
                    }
                }
                if (tempInfoBody.Length == 0)
                {
                    tempInfoBody = "Equip doodles from your safe.";
                }

                tempCostText = string.Empty;
                tempCooldownText = string.Empty;
            }
            else if (currentDisplay == GUIAbilityDisplay.REEL)
            {
                tempInfoHeader = string.Empty;
                if (infoNoValueTitle.Length > 3)
                {
                    tempInfoHeader = _local.GetStringValue(infoNoValueTitle[2]);
                    if (tempInfoHeader == null || tempInfoHeader.Length == 0)
                    {
                        tempInfoHeader = infoNoValueTitle[2];
                    }
                }
                if (tempInfoHeader.Length == 0)
                {
                    tempInfoHeader = "NO MEMORIES";
                }

                tempInfoBody = string.Empty;
                if (infoNoValueBody.Length > 3)
                {
                    tempInfoBody = _local.GetStringValue(infoNoValueBody[2]);
                    if (tempInfoBody == null || tempInfoBody.Length == 0)
                    {
                        tempInfoBody = infoNoValueBody[2];
                    }
                }
                if (tempInfoBody.Length == 0)
                {
                    tempInfoBody = "Collect memories to fill up this tab.";
                }

                tempCostText = string.Empty;
                tempCooldownText = "0s";
            }

            // The tip text is hidden while a placeholder is shown.
            if (infoTipText != null)
            {
                infoTipText.color = Color.clear;
            }

            // Content colours are restored even for placeholders, so that the empty-tab texts are
            // visible.
            ShowInfoContent();
        }

        if (infoHeaderText != null)
        {
            infoHeaderText.text = tempInfoHeader;
        }
        if (infoCooldown != null)
        {
            infoCooldown.text = tempCooldownText;
        }
        // The ability tab uses the power duration sprite and the reel tab the clip duration
        // sprite. Chalk hides the cooldown icon and text. Any other display value keeps the
        // earlier colours.
        if (infoCooldownIcon != null)
        {
            if (currentDisplay == GUIAbilityDisplay.ABILITY)
            {
                infoCooldownIcon.color = Color.white;
                infoCooldown.color = defaultTextColor;
                if (infoPowerDurationSprite != null)
                {
                    infoCooldownIcon.sprite = infoPowerDurationSprite;
                }
            }
            else if (currentDisplay == GUIAbilityDisplay.CHALK)
            {
                infoCooldownIcon.color = Color.clear;
                infoCooldown.color = Color.clear;
            }
            else if (currentDisplay == GUIAbilityDisplay.REEL)
            {
                infoCooldownIcon.color = Color.white;
                infoCooldown.color = defaultTextColor;
                if (infoClipDurationSprite != null)
                {
                    infoCooldownIcon.sprite = infoClipDurationSprite;
                }
            }
        }
        if (infoBodyText != null)
        {
            infoBodyText.text = tempInfoBody;
        }
        if (infoCostIcon != null && infoCostText != null)
        {
            infoCostText.text = tempCostText;
            if (currentDisplay == GUIAbilityDisplay.ABILITY)
            {
                infoCostIcon.color = Color.white;
                // The cost icon on the ability tab takes its sprite from
                // abilityMarkers[0].altIconSprite.
                infoCostIcon.sprite = abilityMarkers[0].altIconSprite;
                infoCostText.color = defaultTextColor;
                infoVerticleBar.color = infoVerticleBarDefaultColor;
            }
            else if (currentDisplay == GUIAbilityDisplay.CHALK)
            {
                // The cost icon, cost text and vertical bar are shown only on the ability tab.
                infoCostIcon.color = Color.clear;
                infoCostText.color = Color.clear;
                infoVerticleBar.color = Color.clear;
            }
            else if (currentDisplay == GUIAbilityDisplay.REEL)
            {
                infoCostIcon.color = Color.clear;
                infoCostText.color = Color.clear;
                infoVerticleBar.color = Color.clear;
            }
        }
    }

    /// <summary>
    /// Does nothing while ShowAbilityOverrideSection has hidden the abilities.
    /// </summary>
    public void ShowAbilitySection()
    {
        if (hideAbilitiesSection)
        {
            return;
        }

        if (abilitySection != null)
        {
            if (abilitySectionFadeIEnu != null)
            {
                StopCoroutine(abilitySectionFadeIEnu);
            }
            abilitySectionFadeIEnu = _FadeSectionEffect(abilitySection);
            StartCoroutine(abilitySectionFadeIEnu);
        }
    }

    public void ShowFadeAbilitySection()
    {
        if (abilitySection != null)
        {
            if (abilitySectionFadeIEnu != null)
            {
                StopCoroutine(abilitySectionFadeIEnu);
            }
            abilitySectionFadeIEnu = _FadeOnTimerEffect(abilitySection);
            StartCoroutine(abilitySectionFadeIEnu);
        }
    }

    public void HideAbilitySection()
    {
        if (abilitySection != null)
        {
            if (abilitySectionFadeIEnu != null)
            {
                StopCoroutine(abilitySectionFadeIEnu);
            }
            abilitySectionFadeIEnu = _FadeSectionEffect(abilitySection, 0f, 0f);
            StartCoroutine(abilitySectionFadeIEnu);
        }
    }


    /// <summary>
    /// Records whether the ability section is allowed to show. Without forceChange, only later
    /// ShowAbilitySection calls are affected. With forceChange, the section's active state and
    /// alpha are set at once to match.
    /// </summary>
    public void ShowAbilityOverrideSection(bool toShow, bool forceChange = false)
    {
        hideAbilitiesSection = !toShow;
        if (forceChange)
        {
            if (hideAbilitiesSection)
            {
                if (abilitySection != null)
                {
                    abilitySection.gameObject.SetActive(false);
                    abilitySection.alpha = 0f;
                }
            }
            else
            {
                if (abilitySection != null)
                {
                    abilitySection.gameObject.SetActive(true);
                    abilitySection.alpha = 1f;
                }
            }
        }
    }

    /// <summary>
    /// Replaces reelInfo with one entry per recording, in the same order as recs.
    /// </summary>
    public void SetupLevelReels(List<Recording> recs)
    {
        reelInfo = new GUIAbilityInfo[recs.Count];
        for (int i = 0; i < reelInfo.Length; ++i)
        {
            reelInfo[i] = new GUIAbilityInfo();
            reelInfo[i].name = recs[i].name;
            reelInfo[i].localID = recs[i].localNameID;
            // Reels have no cost.
            reelInfo[i].cost = 0;
            // Cooldown and duration both take the recording's duration, so the info panel's
            // cooldown field shows the clip length on the reel tab.
            reelInfo[i].cooldown = recs[i].duration;
            reelInfo[i].duration = recs[i].duration;
            // A recording without a preview leaves iconSprite unset. Otherwise a sprite covering
            // the whole preview texture is created, with its pivot at the centre.
            if (recs[i].preview != null)
            {
                reelInfo[i].iconSprite = Sprite.Create(recs[i].preview, new Rect(0, 0, recs[i].preview.width, recs[i].preview.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}

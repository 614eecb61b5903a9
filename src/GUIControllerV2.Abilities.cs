/*
 * Builds and runs the HUD ability wheel. The setup methods turn upgrade data and doodles into
 * GUIAbilityInfo arrays, and InputNewAbilityList copies entries from one of those arrays, chosen
 * by name, into abilityList for one display. The fixed pool abilitiesIcons is then laid out and
 * animated around the focused index held in listPosition. currentDisplay indexes both abilityList
 * and listPosition, so the setup arrays must be filled before a list is input. Each coroutine
 * handle is stopped before it is restarted and set to null when its coroutine ends, which is how
 * ShowCurrentAbility tells that no move is running. The file also drives the cooldown fills, the
 * memory and projector indicators, the saving pin animation, and the reset of the mouse center
 * section.
 */
using Bolt;
using Dollhouse;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GUIControllerV2 : MonoBehaviour
{
	#region HUD functions

	/// <summary>
	/// Replaces powerInfo with one entry per upgrade, in the same order. Lists that
	/// InputNewAbilityList built earlier keep pointing at the old entries until they are input
	/// again. Duration comes from the ability's effectDuration when the lookup by id and chID finds
	/// one. The sprite covers the whole icon texture with a centered pivot.
	/// </summary>
	public void SetupAbilityInfo(List<PlayerUpgradeData> normAbilities)
	{
		powerInfo = new GUIAbilityInfo[normAbilities.Count];
		Dollhouse.Ability newAbil = null;
		for (int i = 0; i < normAbilities.Count; i++)
		{
			powerInfo[i] = new GUIAbilityInfo();
			powerInfo[i].name = normAbilities[i].name;
			powerInfo[i].localID = normAbilities[i].localNameID;
			powerInfo[i].cooldown = normAbilities[i].cooldown;
			newAbil = _api.abilities.GetAbility(normAbilities[i].id, normAbilities[i].chID, false);
			if (newAbil != null)
			{
				powerInfo[i].duration = _api.abilities.GetAbility(normAbilities[i].id, normAbilities[i].chID, false).effectDuration;
			}
			else
			{
				// A zero duration means SetCooldownValues subtracts nothing from the incoming
				// value for this ability.
				powerInfo[i].duration = 0f;
			}
			powerInfo[i].cost = normAbilities[i].useCost;
			powerInfo[i].description = normAbilities[i].descContent;
			powerInfo[i].iconSprite = Sprite.Create(normAbilities[i].icon,
				new Rect(0f, 0f, normAbilities[i].icon.width, normAbilities[i].icon.height), new Vector2(0.5f, 0.5f));
		}
	}

	/// <summary>
	/// Linear search of powerInfo by exact, case-sensitive name; only the first match is changed.
	/// The default duration of -1, or any negative value, keeps the stored duration. abilityList
	/// holds the same objects, so a NORMAL list that is already input sees the change without being
	/// input again.
	/// </summary>
	public void UpdateAbilityInfo(string name, float cooldown, int useCost, float duration = -1f)
	{
		foreach (GUIAbilityInfo abil in powerInfo)
		{
			if (abil.name == name)
			{
				abil.cooldown = cooldown;
				abil.cost = useCost;
				if (duration >= 0f)
				{
					abil.duration = duration;
				}
				return;
			}
		}
		// Reached only when no name matched; the call logs and returns without throwing.
		Debug.LogError("Could not find and update ability " + name);
	}

	/// <summary>
	/// Monster entries always get cost 0. localID and duration keep their defaults, and description
	/// holds localDescID.
	/// </summary>
	public void SetupMonsterInfo(List<PlayerUpgradeData> data)
	{
		monsterInfo = new GUIAbilityInfo[data.Count];
		for (int i = 0; i < data.Count; i++)
		{
			monsterInfo[i] = new GUIAbilityInfo();
			monsterInfo[i].name = data[i].name;
			monsterInfo[i].cooldown = data[i].cooldown;
			monsterInfo[i].cost = 0;
			monsterInfo[i].description = data[i].localDescID;
			monsterInfo[i].iconSprite = Sprite.Create(data[i].icon,
				new Rect(0f, 0f, data[i].icon.width, data[i].icon.height), new Vector2(0.5f, 0.5f));
		}
	}

	/// <summary>
	/// Doodles carry no cooldown or cost. menuTex is assigned directly as the sprite, without
	/// Sprite.Create.
	/// </summary>
	public void SetupDoodleInfo(List<Doodle> doodles)
	{
		chalkInfo = new GUIAbilityInfo[doodles.Count];
		for (int i = 0; i < doodles.Count; i++)
		{
			chalkInfo[i] = new GUIAbilityInfo();
			chalkInfo[i].name = doodles[i].name;
			chalkInfo[i].localID = doodles[i].localNameID;
			chalkInfo[i].cooldown = 0f;
			chalkInfo[i].cost = 0;
			chalkInfo[i].description = doodles[i].description;
			chalkInfo[i].iconSprite = doodles[i].menuTex;
		}
	}

	public void InputNewAbilityList(GUIAbilityDisplay listToEdit, string[] input)
	{
		// The enum value is the index into abilityList and listPosition, so both arrays must have
		// a slot for every display value.
		int indexToEdit = (int)listToEdit;
		bool foundMatch = false;
		if (abilityList[indexToEdit] == null)
		{
			abilityList[indexToEdit] = new List<GUIAbilityInfo>();
		}
		else
		{
			abilityList[indexToEdit].Clear();
		}
		GUIAbilityInfo[] source = null;
		if (listToEdit == GUIAbilityDisplay.NORMAL)
		{
			source = powerInfo;
		}
		else if (listToEdit == GUIAbilityDisplay.CHALK)
		{
			source = chalkInfo;
		}
		else if (listToEdit == GUIAbilityDisplay.REEL)
		{
			source = reelInfo;
		}
		else if (listToEdit == GUIAbilityDisplay.MONSTER)
		{
			source = monsterInfo;
		}
		// The result follows the order of input, not the order of the source. Unmatched names are
		// skipped silently, and a name given twice adds the same entry twice. Matching ignores
		// case, so "Dash" and "dash" both match.
		for (int i = 0; i < input.Length; i++)
		{
			foundMatch = false;
			// The loop stops at the first match, so only the first of any duplicate names in the
			// source is ever used.
			for (int j = 0; j < source.Length && !foundMatch; j++)
			{
				if (source[j].name.ToLower() == input[i].ToLower())
				{
					abilityList[indexToEdit].Add(source[j]);
					foundMatch = true;
				}
			}
		}
		// Update the ability display icon if it's the chalk display.
		if (listToEdit == GUIAbilityDisplay.CHALK && abilityList[indexToEdit].Count > 0 && chalkDisplayIcon != null)
		{
			chalkDisplayIcon.sprite = abilityList[indexToEdit][0].iconSprite;
		}

		// Focus returns to the first entry so listPosition can never point past a shorter new
		// list.
		listPosition[indexToEdit] = 0;

		// Only the visible page is redrawn; other pages are drawn when AbilitiesShiftToTargetPage
		// switches to them.
		if (currentDisplay == (GUIAbilityDisplay)indexToEdit)
		{
			AbilitiesAnimateComplete();
		}
	}
	
	/// <summary>
	/// Widget i shows list entry i, so one index in listPosition picks both the entry and its
	/// widget. Widgets beyond the list length are made fully transparent with cost 0. List entries
	/// beyond the pool size never get a widget. The CanvasGroup lookups run once per widget and are
	/// cached.
	/// </summary>
	private void SetupAbilitiesIcons()
	{
		List<GUIAbilityInfo> curList = abilityList[(int)currentDisplay];

		for (int i = 0; i < abilitiesIcons.Length; ++i)
		{
			if (abilitiesIcons[i].nameGroup == null)
			{
				abilitiesIcons[i].nameGroup = abilitiesIcons[i].nameText.GetComponent<CanvasGroup>();
			}
			if (abilitiesIcons[i].nameBackGroup == null)
			{
				abilitiesIcons[i].nameBackGroup = abilitiesIcons[i].nameBackground.GetComponent<CanvasGroup>();
			}
			if (i < curList.Count)
			{
				// Give its info and values
				abilitiesIcons[i].body.sprite = curList[i].iconSprite;
				abilitiesIcons[i].border.sprite = bordersSprites[(int)currentDisplay];
				// Looks up the localized name by localID, passing the raw name as the second
				// argument.
				abilitiesIcons[i].nameText.text = _local.GetStringValue(curList[i].localID, curList[i].name);
				abilitiesIcons[i].body.color = Color.white;
				abilitiesIcons[i].border.color = Color.white;
				abilitiesIcons[i].mask.color = abilitiesMaskColor;
				abilitiesIcons[i].shadow.color = abilitiesShadowColor;
				abilitiesIcons[i].back.color = Color.black;
				// Names start hidden; _ShowCurrentAbility or the move coroutine reveals them
				// later.
				abilitiesIcons[i].nameGroup.alpha = 0f;
				abilitiesIcons[i].cdIcon.color = Color.clear;
				// The background is 90 units wider than the name text and 20 high, so text 150
				// wide gives a 240 by 20 background.
				abilitiesIcons[i].nameBackground.sizeDelta = new Vector2(abilitiesIcons[i].nameText.rectTransform.sizeDelta.x + 90f, 20f);
				abilitiesIcons[i].nameBackGroup.alpha = 0f;

				// The cost is kept on the widget so AbilitiesSetupIconPosition can print the
				// focused widget's cost.
				abilitiesIcons[i].curCost = curList[i].cost;
			}
			else
			{
				// Deal with extra icon objects
				abilitiesIcons[i].nameText.text = string.Empty;
				abilitiesIcons[i].icon.alpha = 0f;
				abilitiesIcons[i].body.color = Color.clear;
				abilitiesIcons[i].border.color = Color.clear;
				abilitiesIcons[i].mask.color = Color.clear;
				abilitiesIcons[i].shadow.color = Color.clear;
				abilitiesIcons[i].back.color = Color.clear;
				abilitiesIcons[i].nameGroup.alpha = 0f;
				abilitiesIcons[i].cdIcon.color = Color.clear;
				abilitiesIcons[i].curCost = 0;
				abilitiesIcons[i].nameBackGroup.alpha = 0f;
			}
		}

		if (abilityTipTextGroup != null)
		{
			if (curList.Count > 0)
			{
				abilityTipTextGroup.alpha = 1f;
			}
			else
			{
				abilityTipTextGroup.alpha = 0f;
			}
		}

		AbilitiesIconIndicatorsSetup();

		// An empty list passes null so the info section can clear itself.
		if (curList.Count > 0)
		{
			UpdateInfoSection(curList[listPosition[(int)currentDisplay]]);
		}
		else
		{
			UpdateInfoSection(null);
		}

		if (abilityCurCanvas != null)
		{
			if (curList.Count > 0)
			{
				abilityCurCanvas.alpha = 1f;
			}
			else
			{
				abilityCurCanvas.alpha = 0f;
			}
		}

		if (abilityCurIcon != null && curList.Count > 0)
		{
			abilityCurIcon.sprite = curList[listPosition[(int)currentDisplay]].iconSprite;
		}
	}

	// switch between pages
	public void AbilitiesShiftToTargetPage(GUIAbilityDisplay targetPage)
	{
		// Choosing the page already shown does nothing, so the layout is not rebuilt.
		if (targetPage != currentDisplay)
		{
			currentDisplay = targetPage;
			AbilitiesAnimateComplete();
		}
	}

	// Animate in the new lists
	private void AbilitiesAnimateComplete()
	{
		// Stops any pending run so two rebuilds cannot interleave on the same widgets.
		if (abilitiesAnimationIEnu != null)
		{
			StopCoroutine(abilitiesAnimationIEnu);
		}
		abilitiesAnimationIEnu = _AbilitiesAnimateComplete();
		StartCoroutine(abilitiesAnimationIEnu);
	}

	// IEnumerator to smooth out effects
	private IEnumerator _AbilitiesAnimateComplete()
	{
		// assign and set all values for Icons according to their new list
		SetupAbilitiesIcons();
		AbilitiesSetupIconPosition(listPosition[(int)currentDisplay]);

		// there's a one-frame gap after this, so we can make further changes.
		yield return null;

		// The handle is cleared one frame later, after the layout has been set, so the next call
		// has nothing left to stop.
		abilitiesAnimationIEnu = null;
		yield break;
	}

	// position the icons based on focus, and change out attributes
	public void AbilitiesFocusTarget(string newTarget)
	{			
		// Matching ignores case, and the last matching index wins. An unknown name falls back to
		// index 0. The previous focus is kept so the move coroutine can animate from it.
		int newFocus = 0;

		// find the new position of the target
		for (int i = 0; i < abilityList[(int)currentDisplay].Count; ++i)
		{
			if (abilityList[(int)currentDisplay][i].name.ToLower() == newTarget.ToLower())
			{
				newFocus = i;
			}
		}

		int prevFocus = listPosition[(int)currentDisplay];
		listPosition[(int)currentDisplay] = newFocus;

		if (abilityList[(int)currentDisplay].Count > 0)
		{
			UpdateInfoSection(abilityList[(int)currentDisplay][listPosition[(int)currentDisplay]]);
		}
		else
		{
			UpdateInfoSection(null);
		}

		if (abilityCurCanvas != null)
		{
			if (abilityList[(int)currentDisplay].Count > 0)
			{
				abilityCurCanvas.alpha = 1f;
			}
			else
			{
				abilityCurCanvas.alpha = 0f;
			}
		}

		if (abilityCurIcon != null && abilityList[(int)currentDisplay].Count > 0)
		{
			abilityCurIcon.sprite = abilityList[(int)currentDisplay][listPosition[(int)currentDisplay]].iconSprite;
		}

		// The bottle fade is stopped because the move coroutine sets bottleResourcesSection alpha
		// itself. Any running move or _ShowCurrentAbility shares abilitiesMoveAnimationIEnu and is
		// replaced.
		if (bottleResourcesFadeIEnu != null)
		{
			StopCoroutine(bottleResourcesFadeIEnu);
			bottleResourcesFadeIEnu = null;
		}
		if (abilitiesMoveAnimationIEnu != null)
		{
			StopCoroutine(abilitiesMoveAnimationIEnu);
		}
		abilitiesMoveAnimationIEnu = _AbilitiesIconMoveToNewPosition(newFocus, prevFocus);
		StartCoroutine(abilitiesMoveAnimationIEnu);
	}

	public void ShowCurrentAbility()
	{
		// Runs only when no move or show is in progress, because both use the same handle, and
		// only when the focus index is inside the list.
		if (abilitiesMoveAnimationIEnu == null
			&& listPosition[(int)currentDisplay] < abilityList[(int)currentDisplay].Count)
		{
			if (bottleResourcesFadeIEnu != null)
			{
				StopCoroutine(bottleResourcesFadeIEnu);
				bottleResourcesFadeIEnu = null;
			}
			abilitiesMoveAnimationIEnu = _ShowCurrentAbility();
			StartCoroutine(abilitiesMoveAnimationIEnu);
		}
	}

	private IEnumerator _ShowCurrentAbility()
	{
		abilitiesIcons[listPosition[(int)currentDisplay]].icon.alpha = 1f;
		abilitiesIcons[listPosition[(int)currentDisplay]].nameGroup.alpha = 1f;
		abilitiesIcons[listPosition[(int)currentDisplay]].nameBackGroup.alpha = 1f;
		if (bottleResourcesSection != null)
		{
			bottleResourcesSection.alpha = 1f;
		}

		// The names stay fully visible for messageShowDuration, then fade.
		yield return new WaitForSeconds(messageShowDuration);

		// timer is a deadline. (masterTimer + messageFadeSpeed - timer) / messageFadeSpeed is the
		// fraction of the fade that has elapsed, so with a speed of 0.5, after 0.25 the fraction
		// is 0.5. The loop ends once masterTimer passes the deadline.
		float timer = masterTimer + messageFadeSpeed;
		float curA = 1f;

		while (timer >= masterTimer)
		{
			curA = Mathf.SmoothStep(1f, 0f, (masterTimer + messageFadeSpeed - timer) / messageFadeSpeed);
			abilitiesIcons[listPosition[(int)currentDisplay]].nameGroup.alpha = curA;
			if (bottleResourcesSection != null)
			{
				bottleResourcesSection.alpha = curA;
			}
			yield return new WaitForEndOfFrame();
		}

		// The loop fades only nameGroup; the name background and bottle section are snapped to
		// zero here.
		abilitiesIcons[listPosition[(int)currentDisplay]].nameGroup.alpha = 0f;
		abilitiesIcons[listPosition[(int)currentDisplay]].nameBackGroup.alpha = 0f;
		if (bottleResourcesSection != null)
		{
			bottleResourcesSection.alpha = 0f;
		}
		abilitiesMoveAnimationIEnu = null;
	}

	/// <summary>
	/// Lays the pool out as a ring. The focus sits at the origin, enlarged. Following indices go
	/// upward at i * abXOffsetDefault and i * abIconSpacing + abIconSpacingOffset, and preceding
	/// indices go downward with y negated. With 5 widgets and focus 0, widgets 1 and 2 are above
	/// and 4 and 3 below. With 6 widgets the extra one goes below. A focus outside the pool changes
	/// nothing.
	/// </summary>
	private void AbilitiesSetupIconPosition(int focusPos)
	{
		// decide various amounts first
		int iconCount = abilitiesIcons.Length;
		int topHalfCount = Mathf.FloorToInt((iconCount - 1) / 2f);
		int bottomHalfCount = Mathf.CeilToInt((iconCount - 1) / 2f);

		// Abort if this doesn't make sense
		if (focusPos >= 0 && focusPos < iconCount)
		{
			int curInd;
			Vector2 size = Vector2.one * abIconDefault;

			// default all icons first
			for (int i = 0; i < iconCount; ++i)
			{
				// Every widget is reset to default size and hidden before the focus and its two
				// cyclic neighbors are shown, the neighbors at abIconDimmed alpha.
				abilitiesIcons[i].rect.sizeDelta = size;
				abilitiesIcons[i].icon.alpha = 0f;
			}

			// setup focus icons
			size = Vector2.one * abIconEnlarge;
			abilitiesIcons[focusPos].rect.sizeDelta = size;
			int prev = focusPos - 1;
			int next = focusPos + 1;
			if (prev < 0)
			{
				prev += iconCount;
			}
			if (next >= iconCount)
			{
				next -= iconCount;
			}
			abilitiesIcons[prev].icon.alpha = abIconDimmed;
			abilitiesIcons[next].icon.alpha = abIconDimmed;
			abilitiesIcons[focusPos].icon.alpha = 1f;
			size = Vector2.zero;
			abilitiesIcons[focusPos].rect.anchoredPosition = size;

			// top half
			for (int i = 1; i <= topHalfCount; ++i)
			{
				curInd = focusPos + i;
				if (curInd >= iconCount)
				{
					curInd -= iconCount;
				}
				size.x = (float)i * abXOffsetDefault;
				size.y = (float)i * abIconSpacing + abIconSpacingOffset;
				abilitiesIcons[curInd].rect.anchoredPosition = size;
			}

			// bottom half
			size = Vector2.zero;
			for (int i = 1; i <= bottomHalfCount; ++i)
			{
				curInd = focusPos - i;
				if (curInd < 0)
				{
					curInd += iconCount;
				}
				size.x = (float)i * abXOffsetDefault;
				size.y = (-1f) * ((float)i * abIconSpacing + abIconSpacingOffset);
				abilitiesIcons[curInd].rect.anchoredPosition = size;
			}
			 
			if (abCurAbilityText != null)
			{
				abCurAbilityText.text = abilitiesIcons[focusPos].nameText.text;
			}

			if (abCostText != null)
			{
				// The cost is printed with at least two digits, so 5 becomes "05".
				abCostText.text = abilitiesIcons[focusPos].curCost.ToString("00");
			}

			if (abCostBackgroundCanvas != null)
			{
				// The cost background is 200 units wider than the focused name text and 5 high.
				size = new Vector2(abilitiesIcons[focusPos].nameText.rectTransform.sizeDelta.x + 200f, 5);
				abCostBackgroundCanvas.GetComponent<RectTransform>().sizeDelta = size;
			}
		}
	}

	private IEnumerator _AbilitiesIconMoveToNewPosition(int newFocus, int oldFocus)
	{
		float timer = 0f;
		Vector2 startPos = Vector2.zero;
		Vector2 endPos = Vector2.zero;
		float curT = 0f;
		int curInd = 0;
		int listCount = abilitiesIcons.Length;
		int topHalfCount = Mathf.FloorToInt((listCount - 1) / 2f);
		int bottomHalfCount = Mathf.CeilToInt((listCount - 1) / 2f);
		Vector2 tv2 = Vector2.zero;
		// find the direction of movement based on distance between new focus and old focus.
		int left = newFocus - oldFocus;
		int right = listCount - Mathf.Abs(left);
		int dir = 0;
		if (Mathf.Abs(left) >= right)
		{
			dir = left;
		}
		else
		{
			dir = (-1) * left;
		}
		if (dir != 0)
		{
			dir /= Mathf.Abs(dir);

			// check direction of movement to see which half needs an extra icon... peeking in from outside...
			if (dir > 0)
			{
				topHalfCount -= 1;
				bottomHalfCount += 1;
			}
			else
			{
				topHalfCount += 1;
				bottomHalfCount -= 1;
			}

			// split the offset to the side of the screen
			AbilitiesSetupIconPosition(oldFocus);
			for (int i = 0; i < abilitiesIcons.Length; ++i)
			{
				abilitiesIcons[i].nameGroup.alpha = 1f;
				abilitiesIcons[i].nameBackGroup.alpha = 1f;
			}

			tv2 = Vector2.one * abIconDefault;
			for (int i = 0; i < listCount; ++i)
			{
				// going to make the focused icon big at the end
				if (i < abilitiesIcons.Length)
				{
					abilitiesIcons[i].rect.sizeDelta = tv2;
				}
			}

			// left now holds the index of the widget that slides in, which is newFocus + dir
			// wrapped round the pool.
			left = newFocus + dir;
			if (left < 0)
			{
				left += listCount;
			}
			if (left >= listCount)
			{
				left -= listCount;
			}

			if (bottleResourcesSection != null)
			{
				bottleResourcesSection.alpha = 1f;
			}

			abilitiesIcons[oldFocus].icon.alpha = abIconDimmed;
			abilitiesIcons[newFocus].icon.alpha = 1f;

			// Init values for coroutine
			timer = masterTimer + abilityScrollTime;
			while (timer >= masterTimer)
			{
				// curT is the elapsed fraction of abilityScrollTime, counted from the deadline in
				// the same way as the fade.
				curT = ((masterTimer + abilityScrollTime) - timer) / abilityScrollTime;

				// order of moving top down is important, so no overlapping of render order occurs
				tv2 = Vector2.zero;

				// move top icons from old position to new position
				for (int i = 1; i <= topHalfCount; ++i)
				{
					curInd = oldFocus + i;
					if (curInd >= listCount)
					{
						curInd -= listCount;
					}
					startPos.x = (float)i * abXOffsetDefault;
					startPos.y = (float)i * abIconSpacing + abIconSpacingOffset;
					endPos.x = ((float)i + dir) * abXOffsetDefault;
					// Each top widget moves one slot in the direction of dir. When i + dir is 0
					// the widget lands in the focus slot, so the spacing offset is dropped and it
					// ends at y 0.
					endPos.y = ((float)i + dir) * abIconSpacing + (i + dir == 0 ? 0f : abIconSpacingOffset);
					tv2 = Vector2.Lerp(startPos, endPos, curT);
					abilitiesIcons[curInd].rect.anchoredPosition = tv2;
				}

				// move bottom icons from old position to new position
				for (int i = 1; i <= bottomHalfCount; ++i)
				{
					curInd = oldFocus - i;
					if (curInd < 0)
					{
						curInd += listCount;
					}
					startPos.x = (-1f) * (float)i * abXOffsetDefault;
					startPos.y = (float)i * abIconSpacing + abIconSpacingOffset;
					endPos.x = (-1f) * ((float)i - dir) * abXOffsetDefault;
					endPos.y = ((float)i - dir) * abIconSpacing + (i - dir == 0 ? 0f : abIconSpacingOffset);
					// The bottom positions are computed with mirrored signs and the whole lerp is
					// then negated. This gives the same positive x as the top half and a negative
					// y.
					tv2 = (-1f) * Vector2.Lerp(startPos, endPos, curT);
					abilitiesIcons[curInd].rect.anchoredPosition = tv2;
				}

				// move added icon from side to new position
				endPos.x = (1f) * abXOffsetDefault;
				endPos.y = dir * (abIconSpacing + abIconSpacingOffset);
				// The entering widget slides out from the origin to the first slot on the side
				// given by dir.
				tv2 = Vector2.Lerp(Vector2.zero, endPos, curT);
				abilitiesIcons[left].rect.anchoredPosition = tv2;

				yield return null;
			}

			// Second phase: over another abilityScrollTime, only the new focus grows from default
			// to enlarged size with SmoothStep, and then it is snapped to the exact size.
			timer = masterTimer + abilityScrollTime;
			while (timer >= masterTimer)
			{
				float t = ((masterTimer + abilityScrollTime) - timer) / abilityScrollTime;
				tv2 = Vector2.one * Mathf.SmoothStep(abIconDefault, abIconEnlarge, t);
				abilitiesIcons[newFocus].rect.sizeDelta = tv2;
				yield return null;
			}

			tv2 = Vector2.one * abIconEnlarge;
			abilitiesIcons[newFocus].rect.sizeDelta = tv2;
		}

		// A full layout at the new focus removes any leftover lerp offset and sets the neighbors
		// back to dimmed alpha.
		AbilitiesSetupIconPosition(newFocus);

		// Time before next update
		yield return new WaitForSeconds(messageShowDuration);

		int prev = newFocus - 1;
		int next = newFocus + 1;
		if (prev < 0)
		{
			prev += listCount;
		}
		if (next >= listCount)
		{
			next -= listCount;
		}

		// fade away ability name
		float startA = abilitiesIcons[prev].icon.alpha;
		float newA = 0f;

		timer = masterTimer + messageFadeSpeed;
		while (timer >= masterTimer)
		{
			curT = ((masterTimer + messageFadeSpeed) - timer) / messageFadeSpeed;
			newA = Mathf.SmoothStep(startA, 0f, curT);
			abilitiesIcons[prev].icon.alpha = newA;
			abilitiesIcons[next].icon.alpha = newA;
			abilitiesIcons[newFocus].nameGroup.alpha = newA;
			abilitiesIcons[newFocus].nameBackGroup.alpha = newA;
			if (bottleResourcesSection != null)
			{
				bottleResourcesSection.alpha = newA;
			}
			yield return null;
		}

		// snap to zero
		abilitiesIcons[prev].icon.alpha = 0f;
		abilitiesIcons[next].icon.alpha = 0f;
		if (bottleResourcesSection != null)
		{
			bottleResourcesSection.alpha = 0f;
		}

		// set no more moving going on
		abilitiesMoveAnimationIEnu = null;
		yield break;
	}

	private void AbilitiesIconIndicatorsSetup()
	{
		// Three fixed orderings of abilityMarkers. The center shows marker 0, 1 or 2 for NORMAL,
		// CHALK or REEL. Any other display leaves the sprites unchanged.
		if (currentDisplay == GUIAbilityDisplay.NORMAL)
		{
			abilityTypeIcon[0].sprite = abilityMarkers[2].iconSprite;	// left
			abilityTypeIcon[1].sprite = abilityMarkers[0].iconSprite;	// center
			abilityTypeIcon[2].sprite = abilityMarkers[1].iconSprite;	// right
		}
		else if (currentDisplay == GUIAbilityDisplay.CHALK)
		{
			abilityTypeIcon[0].sprite = abilityMarkers[0].iconSprite;	// left
			abilityTypeIcon[1].sprite = abilityMarkers[1].iconSprite;	// center
			abilityTypeIcon[2].sprite = abilityMarkers[2].iconSprite;	// right
		}
		else if (currentDisplay == GUIAbilityDisplay.REEL)
		{
			abilityTypeIcon[0].sprite = abilityMarkers[1].iconSprite;	// left
			abilityTypeIcon[1].sprite = abilityMarkers[2].iconSprite;	// center
			abilityTypeIcon[2].sprite = abilityMarkers[0].iconSprite;	// right
		}
	}

	// Controls Cooldown and Lock indicators
	public void SetCooldownValues(float[] values, float[] cooldownDurations)
	{
		// Mismatched array lengths make the whole update a no-op, and the indicators keep their
		// last state. Cooldowns are drawn only on the NORMAL and MONSTER pages. Other pages clear
		// every widget.
		if (values.Length != cooldownDurations.Length)
		{
			return;
		}

		if (currentDisplay == GUIAbilityDisplay.NORMAL || currentDisplay == GUIAbilityDisplay.MONSTER)
		{
			List<GUIAbilityInfo> list = (currentDisplay == GUIAbilityDisplay.NORMAL ? abilityList[(int)GUIAbilityDisplay.NORMAL] : abilityList[(int)GUIAbilityDisplay.MONSTER]);
			for (int i = 0; i < abilitiesIcons.Length; ++i)
			{
				// The value minus the ability's duration is compared with the cooldown. With value
				// 7, duration 2 and cooldown 10, 5 < 10 gives a fill of 1 - 0.5 = 0.5. A value
				// still inside the duration clamps to a full fill, and a negative value hides the
				// lock.
				if (i < values.Length && i < list.Count && values[i] >= 0f && cooldownDurations[i] - (values[i] - list[i].duration) > 0)
				{
					abilitiesIcons[i].cooldown.fillAmount = 1f - Mathf.Clamp01((values[i] - list[i].duration) / cooldownDurations[i]);
					abilitiesIcons[i].cdIcon.color = abilitiesLockColor;
					// The cost background is set once per widget, so the last widget processed
					// decides its final alpha.
					abCostBackgroundCanvas.alpha = 1f;
				}
				else
				{
					abilitiesIcons[i].cooldown.fillAmount = 0f;
					abilitiesIcons[i].cdIcon.color = Color.clear;
					abCostBackgroundCanvas.alpha = 0f;
				}
			}
		}
		else
		{
			for (int i = 0; i < abilitiesIcons.Length; ++i)
			{
				abilitiesIcons[i].cooldown.fillAmount = 0f;
				abilitiesIcons[i].cdIcon.color = Color.clear;
				abCostBackgroundCanvas.alpha = 0f;
			}
		}
	}

	public void SetAbilityAvailable(bool on)
	{
	}

	// Monster / Detective
	public void SetMemoryCooldown(float value, bool isPlaying)
	{
		if (memoryCooldownImage != null)
		{
			// The value is used directly as the fill fraction. Any positive value shows the
			// unavailable icon.
			memoryCooldownImage.fillAmount = value;
		}
		if (memoryUnavailableIcon != null)
		{
			if (value > 0.0f)
			{
				memoryUnavailableIcon.color = Color.white;
			}
			else
			{
				memoryUnavailableIcon.color = Color.clear;
			}
		}
		if (resourceProjectorImage != null)
		{
			if (isPlaying)
			{
				resourceProjectorImage.sprite = resourceProjectSpriteOn;
			}
			else
			{
				resourceProjectorImage.sprite = resourceProjectSpriteOff;
			}
		}

		if (resourceCounters[(int)GUICounterType.REEL].counterIcon != null)
		{
			Vector3 fullRot = resourceCounters[(int)GUICounterType.REEL].counterIcon.rectTransform.localEulerAngles;
			if (isPlaying)
			{
				// The spin speed is 360 degrees per second only when this runs once per frame,
				// because each call adds one frame's deltaTime. Stopping snaps the rotation back
				// to 0.
				fullRot.z += Time.deltaTime * 360f;
			}
			else
			{
				fullRot.z = 0f;
			}
			resourceCounters[(int)GUICounterType.REEL].counterIcon.rectTransform.localEulerAngles = fullRot;
		}
	}

	public void PopAbilitiesLockIcon()
	{
		// Each widget has its own handle, so restarting a pop cancels only that widget's earlier
		// pop.
		if (abilitiesIcons[listPosition[(int)currentDisplay]].cdAnimateIEnu != null)
		{
			StopCoroutine(abilitiesIcons[listPosition[(int)currentDisplay]].cdAnimateIEnu);
		}
		abilitiesIcons[listPosition[(int)currentDisplay]].cdAnimateIEnu = _PopSectionEffect(abilitiesIcons[listPosition[(int)currentDisplay]].cdIcon.rectTransform, 2f, 0.1f);
		StartCoroutine(abilitiesIcons[listPosition[(int)currentDisplay]].cdAnimateIEnu);
	}

	// shows HUD icon hint for charge abilities
	public void SetNextSelectionHotkeySection(bool show)
	{
		if (nextSelectionHotkeySection != null)
		{
			nextSelectionHotkeySection.SetActive(show);
		}
	}

	#endregion // HUD functions

	#region Saving functions

	private void HideSavingPin()
	{
		// Both coroutines are stopped so a pending timer cannot show the pin again and the pin
		// cannot keep moving after it is hidden.
		if (savingTimerIEnu != null)
		{
			StopCoroutine(savingTimerIEnu);
			savingTimerIEnu = null;
		}
		if (pinAnimation != null)
		{
			StopCoroutine(pinAnimation);
			pinAnimation = null;
		}
		savingSection.alpha = 0f;
		savingPin.rectTransform.anchoredPosition = savingPinDefaultPosition;
	}

	public void ShowSaving()
	{
		if (savingSection != null)
		{
			savingSection.alpha = 1f;
			if (savingPin != null)
			{
				if (pinAnimation != null)
				{
					StopCoroutine(pinAnimation);
				}
				// Each call restarts the pin curve from time 0.
				pinAnimation = _PinAnimation();
				StartCoroutine(pinAnimation);
			}
		}
	}

	public void StopSaving()
	{
		if (savingSection != null)
		{
			if (pinAnimation != null)
			{
				StopCoroutine(pinAnimation);
				pinAnimation = null;
			}
			savingPin.rectTransform.anchoredPosition = savingPinDefaultPosition;
			savingSection.alpha = 0f;
		}
	}

	public void ShowSavingOnTimer()
	{
		// The previous countdown is stopped so only one StopSaving fires, counted from the latest
		// call.
		if (savingTimerIEnu != null)
		{
			StopCoroutine(savingTimerIEnu);
		}
		savingTimerIEnu = _SavingOnTimer();
		StartCoroutine(savingTimerIEnu);
	}

	private IEnumerator _PinAnimation()
	{
		float timer = 0f;
		while (true)
		{
			// A curve value m moves the pin from its default position by (-m, +m), so m = 4 gives
			// default + (-4, 4). The timer is never reset, and the loop ends only through
			// StopCoroutine.
			float modifier = pinPositionCurve.Evaluate(timer);
			savingPin.rectTransform.anchoredPosition = savingPinDefaultPosition - new Vector2(modifier, (-1f) * modifier);
			timer += Time.deltaTime;
			yield return null;
		}
	}

	// Turns saving on and then waits some frames to turn it off
	private IEnumerator _SavingOnTimer()
	{
		ShowSaving();
		// The wait counts frames, not seconds: savingTimerCount end-of-frame waits.
		int counter = 0;
		while (counter < savingTimerCount)
		{
			++counter;
			yield return new WaitForEndOfFrame();
		}
		StopSaving();
		savingTimerIEnu = null;
	}

	#endregion // Saving functions

	#region Mouse center section functions

	public void ShowCenterSection()
	{
		if (centerSection != null)
		{
			// The running fade is stopped so two fades cannot fight over centerSection alpha.
			if (centerSectionFadeIEnu != null)
			{
				StopCoroutine(centerSectionFadeIEnu);
			}
			centerSectionFadeIEnu = _FadeSectionEffect(centerSection, 1f, 0f);
			StartCoroutine(centerSectionFadeIEnu);
		}
	}

	public void HideCenterSection()
	{
		if (centerSection != null)
		{
			if (centerSectionFadeIEnu != null)
			{
				StopCoroutine(centerSectionFadeIEnu);
			}
			centerSectionFadeIEnu = _FadeSectionEffect(centerSection, 0f, 0f);
			StartCoroutine(centerSectionFadeIEnu);
		}
	}

	/// <summary>
	/// Puts the center area into its hidden state. It stops the mouse, fade, flash and bottle
	/// coroutines and rebuilds centerImages in a fixed order of four images.
	/// </summary>
	private void SetupCenterSection()
	{
		if (centerSection != null)
		{
			centerSection.alpha = 0f;
		}
		if (mouseIconAnimationIEnu != null)
		{
			StopCoroutine(mouseIconAnimationIEnu);
			mouseIconAnimationIEnu = null;
		}
		if (centerSectionFadeIEnu != null)
		{
			StopCoroutine(centerSectionFadeIEnu);
			centerSectionFadeIEnu = null;
		}
		// Build list of images
		centerImages = new List<Image>();
		centerImages.Add(mouseLeftIcon);
		centerImages.Add(killableIcon);
		centerImages.Add(chalkCenterIcon);
		centerImages.Add(interactCenterIcon);

		MouseDefault();

		if (flashIndicator != null)
		{
			flashIndicator.alpha = 0f;
		}

		if (flashIndicatorSectionIEnu != null)
		{
			StopCoroutine(flashIndicatorSectionIEnu);
			flashIndicatorSectionIEnu = null;
		}

		// The hidden resource sections are also made non-interactable and stop blocking raycasts,
		// so they cannot catch clicks while invisible.
		if (bottleResourcesSection != null)
		{
			bottleResourcesSection.alpha = 0f;
			bottleResourcesSection.interactable = false;
			bottleResourcesSection.blocksRaycasts = false;
		}
		if (chalkResourcesSection != null)
		{
			chalkResourcesSection.alpha = 0f;
			chalkResourcesSection.interactable = false;
			chalkResourcesSection.blocksRaycasts = false;
		}
		if (keysResourcesSection != null)
		{
			keysResourcesSection.alpha = 0f;
			keysResourcesSection.interactable = false;
			keysResourcesSection.blocksRaycasts = false;
		}
		if (bottleResourcesFadeIEnu != null)
		{
			StopCoroutine(bottleResourcesFadeIEnu);
			bottleResourcesFadeIEnu = null;
		}

		if (teleportIndicator != null)
		{
			teleportIndicator.alpha = 0f;
			teleportIndicator.interactable = false;
			teleportIndicator.blocksRaycasts = false;
		}

		if (detectiveScanIndicatorIcon != null)
		{
			detectiveScanIndicatorIcon.gameObject.SetActive(false);
		}
	}

	#endregion // Mouse center section functions
}

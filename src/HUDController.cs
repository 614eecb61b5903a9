/*
 * Drives the local player's heads-up display: it subscribes to level lifecycle events, reads the
 * networked player state on each in-game frame and pushes changes into a GUIControllerV2 view. A
 * level load seeds a set of last-shown counters and name caches from the state, so that Update
 * afterwards only animates values that actually changed. Update also derives values each frame,
 * such as processed-recording tallies, focus page and selection, cooldown fractions, flashlight
 * charge, the multiplayer scoreboard order and the radar kill-target angle, scale and opacity.
 * Public methods let other code toggle HUD visibility through a forced latch, switch to sight-swap
 * or repair layouts and run a recording-respawn countdown coroutine. They also post one-frame
 * requests (scan icon, interactive info) that Update consumes and clears.
 */
using Bolt;
using Dollhouse;
using Dollhouse.AI;
using Dollhouse.Mapgen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class HUDController : MonoBehaviour
{
	/// <summary>
	/// Interactive text requested for the current frame. ShowTargetInteractiveInfo sets it and
	/// Update shows it, then resets it to empty, so a caller must set it again every frame to keep
	/// it visible.
	/// </summary>
	private string targetInteractiveInfo = string.Empty;

	[SerializeField]
	private Sprite killTargetFinalBossSprite;

	public bool refresh = true;

	/// <summary>
	/// True while the HUD is shown by TurnOnHUD or TurnSightSwapOff; the inactivity check in Update
	/// only starts while this is true.
	/// </summary>
	public bool hudEnable;

	[HideInInspector]
	public bool manualToggleHUD;

	[HideInInspector]
	public bool pressedBefore;

	protected DollhouseAPI _api;

	private HudFocusType lastCategoryFocus;

	private HudFocusType displayedFocus;

	/// <summary>
	/// Each last* counter holds the value last pushed to the view. Update compares the live state
	/// against it every frame and sends an animated update only when the two differ; OnLevelLoaded
	/// reseeds them without animation.
	/// </summary>
	private int lastBottleCount;

	private int lastChalkCount;

	private int lastKeyCount;

	private int lastChargeCount;

	private int lastMemoriesCount;

	private int lastCluesCount;

	private int lastRecordingCount;

	private int lastDepositCount;

	private int lastUnpolishedCount;

	private int lastCleansedCount;

	private int lastBlacklistCount;

	private int lastPurifiedCount;

	private int lastMPScore;

	private int lastMPOther;

	/// <summary>
	/// Set once the 30-second countdown warning clip has played, so the clip plays once;
	/// DelayedSetup clears it when it shows the timer section.
	/// </summary>
	private bool playCountdownSound;

	/// <summary>
	/// Cursor states last applied to the view. The cursor and ability-availability calls in Update
	/// run only when the live state differs from these.
	/// </summary>
	private CursorState cachedM1state = CursorState.Unfocused;

	private CursorState cachedM2State = CursorState.Unfocused;

	/// <summary>
	/// Within this class inactive is only ever set to true. inactiveFor accumulates seconds while
	/// inactive is true and is zeroed on frames where it is false.
	/// </summary>
	public bool inactive;

	public float inactiveFor;

	/// <summary>
	/// Latch set by TurnOffHUD(forced: true). While it is set, only TurnOnHUD(forced: true) can
	/// show the HUD again, and that call clears the latch.
	/// </summary>
	private bool isForced;

	public GUIControllerV2 view;

	/// <summary>
	/// Focus index last sent to the view for the current category; Update compares it each frame to
	/// detect a selection move.
	/// </summary>
	private int lastAbilitySelected;

	/// <summary>
	/// Display names of the loaded abilities, doodles and collected recordings. They are rebuilt by
	/// the Update*Cache methods and indexed by focus index in FindCurrentFocusName.
	/// </summary>
	private string[] abilityNamesNormal;

	private string[] doodleNames;

	private string[] memoryNames;

	private string[] abilityNames;

	/// <summary>
	/// The running respawn-countdown coroutine, or null. It is kept so that a new timer,
	/// StopRecordingSpawnTimer or a level load can stop the previous one.
	/// </summary>
	private IEnumerator recordingRespawnIEnu;

	/// <summary>
	/// Set when the stab hint is shown, so that a later cursor change knows to hide it; reset on
	/// level load.
	/// </summary>
	private bool shownKillHint;

	/// <summary>
	/// True after the final-boss kill target has taken over the ability override section, so that
	/// SetupKillTarget restores the section exactly once when killing is no longer possible.
	/// </summary>
	private bool setupKillState;

	/// <summary>
	/// One-frame flag set by ShowDetectiveScanIcon; Update passes it to the view and then clears
	/// it.
	/// </summary>
	private bool showDetectiveScanIcon;

	private void Start()
	{
		// A multicast delegate invokes its handlers in the order they were added, so on
		// LevelLoadEndEvent the HUD is turned on before OnLevelLoaded reseeds it.
		_api = Singleton<DollhouseAPI>.Instance;
		_api.LevelLoadEndEvent += delegate
		{
			TurnOnHUD();
		};
		_api.LevelUnloadProcessEvent += delegate
		{
			TurnOffHUD();
		};
		_api.LevelLoadEndEvent += OnLevelLoaded;
		_api.LevelUnloadEndEvent += OnLevelUnload;
		_api.LevelEnterEvent += OnLevelEnter;
		_api.LevelExitEvent += OnLevelExit;
		// Falls back to the shared HUD display when no view was assigned in the inspector.
		if (view == null)
		{
			view = _api.UI.hudDisplay;
		}
	}

	private void OnLevelLoaded()
	{
		IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
		UpdateAbilityCache();
		UpdateDoodleCache();
		// Recording names start empty here; UpdateRecordingCache fills them further down, after
		// the counters are seeded.
		memoryNames = new string[0];
		view.InputNewAbilityList(GUIAbilityDisplay.REEL, memoryNames);
		lastBottleCount = state.invBottles.CurrAmount;
		lastChalkCount = state.invChalks.CurrAmount;
		lastKeyCount = state.invKeys.CurrAmount;
		lastChargeCount = state.invLens.CurrAmount;
		lastMemoriesCount = state.invRecs.curCollectedCount;
		lastCluesCount = state.cluesCollected;
		lastMPScore = 0;
		lastMPOther = 0;
		// A recording slot counts as processed when its processedState entry is anything other
		// than -1.
		int processedCount = 0;
		foreach (int item in state.invRecs.processedState)
		{
			if (item != -1)
			{
				processedCount++;
			}
		}
		lastRecordingCount = processedCount;
		int depositCount = 0;
		// If several puzzle-room doors exist, the last one in the list supplies both the deposit
		// count and the lock state shown.
		foreach (DoorController door in _api.doorsManager.doors)
		{
			if (door.type == MapRoomType.PuzzleRoom)
			{
				depositCount = door.doorDepositCount;
				view.UpdatePuzzleRoomLock(door.hasUnlocked);
			}
		}
		lastDepositCount = depositCount;
		lastCleansedCount = 0;
		lastBlacklistCount = 0;
		lastPurifiedCount = 0;
		// Tallies processed states here: 0 counts as cleansed and 1 counts as blacklisted.
		for (int i = 0; i < state.invRecs.processedState.Length; i++)
		{
			switch (state.invRecs.processedState[i])
			{
			case 0:
				lastCleansedCount++;
				break;
			case 1:
				lastBlacklistCount++;
				break;
			}
		}
		// Unpolished is whatever remains of the collected recordings after the tallies. For
		// example, 5 collected with 2 cleansed and 1 blacklisted gives 2.
		lastUnpolishedCount = state.invRecs.curCollectedCount - lastCleansedCount - lastBlacklistCount - lastPurifiedCount;
		view.UpdateGUICounterCurrentNoAni(GUICounterType.BOTTLE, lastBottleCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.CHALK, lastChalkCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.KEY, lastKeyCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.REEL, lastMemoriesCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.CLUES, lastCluesCount);
		view.UpdateGUICounterMaxNoAni(GUICounterType.REEL, _api.recordingsManager.RecordingsAvailable.Count);
		view.UpdateFlashChargeCounter(state.invLens.CurrAmount, state.invLens.MaxAmount);
		view.UpdateRecordingCount(lastRecordingCount, lastDepositCount);
		view.SetRecordingSubCountSection(_api.gameManager.IsSinglePlayer);
		view.UpdateRecordingUnpolishedCount(lastUnpolishedCount);
		view.UpdateRecordingCleansedCount(lastCleansedCount);
		view.UpdateRecordingBlacklistedCount(lastBlacklistCount);
		view.UpdateRecordingPurifiedCount(lastPurifiedCount);
		// The master key icon shows only between picking up the master key and reaching the exit
		// room.
		if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey) && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.ReachedExitRoom))
		{
			view.ShowMasterKey(show: true);
		}
		else
		{
			view.ShowMasterKey(show: false);
		}
		// The clue maximum is the pursuer's clue entries minus the unused clue indexes; for
		// example, 15 entries with 3 unused gives 12. Level 12 takes its clues from the Prison
		// special character instead. Any exception falls back to a maximum of 15 and is logged, so
		// level setup carries on.
		try
		{
			KillableCharType pursuerPersona = _api.levelProgress.pursuerPersona;
			CharacterClues characterClues = null;
			if (_api.progressData.curLevel == 12)
			{
				characterClues = _api.charactersData.GetSpecialCharcterContainer(SpecialKillableType.Prison).clues;
			}
			else
			{
				characterClues = _api.charactersData.GetClues(_api.levelProgress.pursuerPersona, _api.mapgen.isStartingChapter);
			}
			int total_clues = (characterClues != null) ? (characterClues.entries.Count - _api.levelProgress.unusedClueIndexes.Count) : 0;
			view.UpdateGUICounterMaxNoAni(GUICounterType.CLUES, total_clues);
		}
		catch (Exception ex)
		{
			view.UpdateGUICounterMaxNoAni(GUICounterType.CLUES, 15);
			Debug.LogException(ex);
		}
		// -1 tells the duration metre that no ability use is running, the same value Update sends
		// before the level starts.
		view.SetDurationMetre(-1f);
		CheckAutoHUD();
		view.ShowDefaultGUISection();
		view.ShowCenterSection();
		view.ShowObjectiveSection();
		view.SetupThreatsIndicatorDisplay();
		UpdateDoodleCache();
		UpdateAbilityCache();
		UpdateRecordingCache();
		float[] cooldownValue;
		float[] cooldownDurations;
		// Cooldowns are sent only when a local player entity exists; otherwise
		// GetAbilitiesCooldown returns false and nothing is sent.
		if (GetAbilitiesCooldown(out cooldownValue, out cooldownDurations))
		{
			view.SetCooldownValues(cooldownValue, cooldownDurations);
		}
		view.UpdateGUICounterCurrentNoAni(GUICounterType.BOTTLE, lastBottleCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.CHALK, lastChalkCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.KEY, lastKeyCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.REEL, lastMemoriesCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.CLUES, lastCluesCount);
		view.SetScoreboardHeaders();
		view.SetTooltipDisplay();
		// Relies on UpdateAbilityCache above having filled abilityNamesNormal; the first loaded
		// ability gets the focus, if there is one.
		if (abilityNamesNormal.Length > 0)
		{
			view.AbilitiesFocusTarget(abilityNamesNormal[0]);
		}
		view.ShowInterestIndicatorsFor(InterestIndicatorType.Doodle);
		view.ShowThreatsIndicators();
		// A respawn countdown left over from the previous level is stopped here, so its final
		// timer reset never runs.
		if (recordingRespawnIEnu != null)
		{
			StopCoroutine(recordingRespawnIEnu);
			recordingRespawnIEnu = null;
		}
		// Interact messages are marked for first-time display only on tutorial maps.
		for (int j = 0; j < _api.UI.interactMessages.Length; j++)
		{
			_api.UI.interactMessages[j].firstDisplay = _api.mapgen.Settings.isTutorial;
		}
		view.ClearFlagObjective();
		view.SetFlashlightStatus(state.invLens.isLightOn);
		shownKillHint = false;
		view.HideRepairingKitEffect();
		view.SetSightSwapLockManni(lockSwap: false);
		view.UpdateLevelSection();
		view.UpdateCleansedAbilityDisplay(enable: false);
		// Single player shows either the regular recordings section or, on the final level, the
		// final tape section; multiplayer shows only the MP recording section.
		if (_api.gameManager.IsSinglePlayer)
		{
			if (_api.mapgen.isFinalLevel)
			{
				view.ShowRecordingsSection(show: false);
				view.ShowFinalTapeSection(show: true);
				view.ShowMpRecordingSection(show: false);
				view.UpdateFinalTapeSection();
			}
			else
			{
				view.ShowRecordingsSection(show: true);
				view.ShowFinalTapeSection(show: false);
				view.ShowMpRecordingSection(show: false);
			}
		}
		else
		{
			view.ShowRecordingsSection(show: false);
			view.ShowFinalTapeSection(show: false);
			view.ShowMpRecordingSection(show: true);
		}
		showDetectiveScanIcon = false;
		view.SetNextSelectionHotkeySection(show: false);
		targetInteractiveInfo = string.Empty;
		view.SetFatigueLock(on: false);
		view.ShowAbilityOverrideSection(false, true);
		setupKillState = false;
	}

	private void OnLevelEnter()
	{
		// Setup for level entry runs as a coroutine so that it can wait for the end of the current
		// frame.
		StartCoroutine(DelayedSetup());
	}

	private IEnumerator DelayedSetup()
	{
		yield return new WaitForEndOfFrame();
		// The timer section is shown here only when the map is a tutorial and also uses a
		// countdown; the countdown sound flag is reset along with it.
		if (!_api.mapgen.isTutorial)
		{
		}
		else if (_api.mapgen.Settings.useCountDown)
		{
			playCountdownSound = false;
			view.ShowTimerSection();
		}
		UpdateDoodleCache();
		UpdateAbilityCache();
		UpdateRecordingCache();
		view.UpdateGUICounterCurrentNoAni(GUICounterType.BOTTLE, lastBottleCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.CHALK, lastChalkCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.KEY, lastKeyCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.REEL, lastMemoriesCount);
		view.UpdateGUICounterCurrentNoAni(GUICounterType.CLUES, lastCluesCount);
		view.SetScoreboardHeaders();
		view.SetTooltipDisplay();
		if (_api.gameManager.IsSinglePlayer)
		{
			// In single player the chapter section appears only on even level numbers, for example
			// on level 4 but not on level 5.
			if (_api.progressData.curLevel % 2 == 0)
			{
				view.ShowChapterSection();
			}
		}
		else
		{
			string localName = string.Empty;
			// In multiplayer the name comes from the map-name entry whose theme matches the versus
			// map type. If several entries match, the last one wins, and the entry chooses its
			// string using the map seed.
			for (int i = 0; i < _api.UI.mapNames.Length; i++)
			{
				if (_api.gameManager.versusLevelSettings.mapgenSettings.type == _api.UI.mapNames[i].theme)
				{
					localName = _api.local.GetStringValue(_api.UI.mapNames[i].GetRandomLocalStringPair(_api.mapgen.Settings.seed).localID, string.Empty);
				}
			}
			view.SetLevelName(localName.ToUpper());
		}
		if (abilityNamesNormal.Length > 0)
		{
			view.AbilitiesFocusTarget(abilityNamesNormal[0]);
		}
		view.ShowInterestIndicatorsFor(InterestIndicatorType.Doodle);
		view.ShowThreatsIndicators();
		// The next-selection hotkey hint shows only when there is more than one ability to cycle
		// through.
		view.SetNextSelectionHotkeySection(abilityNamesNormal.Length > 1);
		view.ShowAbilityOverrideSection(true, true);
	}

	/// <summary>
	/// Rebuilds the ability names from the first abilityLoadedCount IDs for the local character and
	/// sends them to the LUCID page. Slots whose ID has no upgrade data are left out, so names
	/// after a skipped slot sit one position lower than their slot index.
	/// </summary>
	public void UpdateAbilityCache()
	{
		IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
		List<string> names = new List<string>();
		for (int i = 0; i < state.invBottles.abilityLoadedCount; i++)
		{
			int abilityID = state.invBottles.abilityIDs[i];
			PlayerUpgradeData abilityFromID = _api.upgradeData.GetAbilityFromID(abilityID, state.characterID);
			if (!(abilityFromID == null))
			{
				names.Add(abilityFromID.name);
			}
		}
		abilityNamesNormal = names.ToArray();
		view.InputNewAbilityList(GUIAbilityDisplay.LUCID, abilityNamesNormal);
	}

	/// <summary>
	/// Rebuilds the doodle names from the chalk inventory; IDs outside playerDoodles are logged and
	/// left out of the list.
	/// </summary>
	public void UpdateDoodleCache()
	{
		IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
		List<string> names = new List<string>();
		for (int i = 0; i < state.invChalks.curDoodleList.Length; i++)
		{
			int doodleId = state.invChalks.curDoodleList[i];
			if (doodleId >= 0 && doodleId < _api.upgradeData.playerDoodles.Count)
			{
				Doodle doodle = _api.upgradeData.playerDoodles[doodleId];
				names.Add(doodle.name);
			}
			else
			{
				Debug.LogError("HUDController Error - chalk id range is wrong: " + doodleId);
			}
		}
		doodleNames = names.ToArray();
		view.InputNewAbilityList(GUIAbilityDisplay.CHALK, doodleNames);
	}

	/// <summary>
	/// Walks the first curCollectedCount Collected slots, skips empty (-1) slots and looks up each
	/// remaining index in RecordingsAvailable.
	/// </summary>
	public void UpdateRecordingCache()
	{
		IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
		List<string> names = new List<string>();
		for (int i = 0; i < state.invRecs.curCollectedCount; i++)
		{
			int recordingIndex = state.invRecs.Collected[i];
			if (recordingIndex == -1)
			{
				continue;
			}
			Recording recording = _api.recordingsManager.RecordingsAvailable[recordingIndex];
			names.Add(recording.name);
		}
		memoryNames = names.ToArray();
		view.InputNewAbilityList(GUIAbilityDisplay.REEL, memoryNames);
	}

	private void OnLevelExit()
	{
		view.ShowCenterSection();
		view.ShowObjectiveSection();
	}

	private void OnLevelUnload()
	{
		// Objectives are cleared when a level unloads, so the next level starts with none.
		view.ClearObjectives();
		view.ClearPuzzleObjective();
		view.ClearFlagObjective();
	}

	private void Update()
	{
		// Nothing runs outside InGame or without an attached local entity, so every last* value
		// stays frozen until both hold.
		if (_api.gameState != GameState.InGame)
		{
			return;
		}
		if (_api.localPlayerEntity == null || !_api.localPlayerEntity.isAttached)
		{
			return;
		}
		IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
		// While the game is unpaused, the cursor is relocked and hidden every frame, which
		// overrides any change made elsewhere.
		if (!_api.localPlayer.paused)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
		// Inactivity starts only after pressedBefore and hudEnable are both true, on a frame with
		// no key held. Once inactive, the HUD is turned off after more than 15 accumulated
		// seconds.
		if (pressedBefore && hudEnable && !Input.anyKey)
		{
			inactive = true;
		}
		if (inactive)
		{
			inactiveFor += Time.deltaTime;
			if (inactiveFor > 15f)
			{
				TurnOffHUD();
				manualToggleHUD = !manualToggleHUD;
			}
		}
		else
		{
			inactiveFor = 0f;
		}
		if (lastBottleCount != state.invBottles.CurrAmount)
		{
			lastBottleCount = state.invBottles.CurrAmount;
			view.UpdateGUICounterCurrent(GUICounterType.BOTTLE, lastBottleCount);
		}
		if (lastChalkCount != state.invChalks.CurrAmount)
		{
			lastChalkCount = state.invChalks.CurrAmount;
			view.UpdateGUICounterCurrent(GUICounterType.CHALK, lastChalkCount);
		}
		if (lastKeyCount != state.invKeys.CurrAmount)
		{
			lastKeyCount = state.invKeys.CurrAmount;
			view.UpdateGUICounterCurrent(GUICounterType.KEY, lastKeyCount);
		}
		if (lastCluesCount != state.cluesCollected)
		{
			lastCluesCount = state.cluesCollected;
			view.UpdateGUICounterCurrent(GUICounterType.CLUES, lastCluesCount);
		}
		if (_api.gameManager.IsSinglePlayer)
		{
			if (lastMemoriesCount != state.invRecs.curCollectedCount)
			{
				lastMemoriesCount = state.invRecs.curCollectedCount;
				view.UpdateGUICounterCurrent(GUICounterType.REEL, lastMemoriesCount);
			}
		}
		else if (lastMemoriesCount != state.invRecs.curCollectedCount && !_api.gameManager.IsDead)
		{
			// Multiplayer updates the counter without animation and shows the change as a message.
			// While IsDead is true, lastMemoriesCount is left unchanged, so going from 3 to 5
			// during that time shows +2 once IsDead is false.
			int curCollectedCount = state.invRecs.curCollectedCount;
			view.UpdateGUICounterCurrentNoAni(GUICounterType.REEL, curCollectedCount);
			view.ShowMPRecordingMessage(curCollectedCount - lastMemoriesCount);
			lastMemoriesCount = curCollectedCount;
		}
		// Repeats the processed and deposit counting from OnLevelLoaded every frame, so a change
		// in either value refreshes the recording count.
		int processedCount = 0;
		foreach (int item in state.invRecs.processedState)
		{
			if (item != -1)
			{
				processedCount++;
			}
		}
		int depositCount = 0;
		foreach (DoorController door in _api.doorsManager.doors)
		{
			if (door.type == MapRoomType.PuzzleRoom)
			{
				depositCount = door.doorDepositCount;
				view.UpdatePuzzleRoomLock(door.hasUnlocked);
			}
		}
		if (lastRecordingCount != processedCount || lastDepositCount != depositCount)
		{
			lastRecordingCount = processedCount;
			lastDepositCount = depositCount;
			view.UpdateRecordingCount(processedCount, lastDepositCount);
		}
		// The left count is sent every frame, without a change check.
		view.UpdateRecordingLeftCount(state.invRecs.curCollectedCount);
		if (_api.gameManager.IsSinglePlayer)
		{
			int unpolishedCount = 0;
			int cleansedCount = 0;
			int blacklistedCount = 0;
			int purifiedCount = 0;
			// Here state 2 also counts, as purified. Each tally updates the view only when it
			// differs from the last one shown.
			for (int j = 0; j < state.invRecs.processedState.Length; j++)
			{
				switch (state.invRecs.processedState[j])
				{
				case 0:
					cleansedCount++;
					break;
				case 1:
					blacklistedCount++;
					break;
				case 2:
					purifiedCount++;
					break;
				}
			}
			unpolishedCount = state.invRecs.curCollectedCount - cleansedCount - blacklistedCount - purifiedCount;
			if (lastUnpolishedCount != unpolishedCount)
			{
				lastUnpolishedCount = unpolishedCount;
				view.UpdateRecordingUnpolishedCount(lastUnpolishedCount);
			}
			if (lastCleansedCount != cleansedCount)
			{
				lastCleansedCount = cleansedCount;
				view.UpdateRecordingCleansedCount(lastCleansedCount);
			}
			if (lastBlacklistCount != blacklistedCount)
			{
				lastBlacklistCount = blacklistedCount;
				view.UpdateRecordingBlacklistedCount(lastBlacklistCount);
			}
			if (lastPurifiedCount != purifiedCount)
			{
				lastPurifiedCount = purifiedCount;
				view.UpdateRecordingPurifiedCount(lastPurifiedCount);
			}
		}
		HudFocusType hudFocusType = (HudFocusType)state.categoryFocusID;
		int focusIndex = 0;
		if (lastCategoryFocus != hudFocusType)
		{
			// On a category change the page shifts, and lastAbilitySelected takes the new index.
			// The focus-name call below therefore does not fire on that frame; it fires on the
			// next index change within the category.
			lastCategoryFocus = hudFocusType;
			GUIAbilityDisplay displayType;
			switch (lastCategoryFocus)
			{
			case HudFocusType.Abilities:
				displayType = GUIAbilityDisplay.LUCID;
				focusIndex = state.invBottles.curFocusIndex;
				break;
			case HudFocusType.Doodles:
				displayType = GUIAbilityDisplay.CHALK;
				focusIndex = state.invChalks.curDoodleIndex;
				break;
			case HudFocusType.Memories:
				displayType = GUIAbilityDisplay.REEL;
				focusIndex = state.invRecs.curFocusIndex;
				break;
			default:
				displayType = GUIAbilityDisplay.LUCID;
				focusIndex = state.invBottles.curFocusIndex;
				break;
			}
			view.ShowDefaultGUISection();
			view.AbilitiesShiftToTargetPage(displayType);
			lastAbilitySelected = focusIndex;
		}
		else
		{
			// For a category other than the three listed, focusIndex stays 0.
			switch (lastCategoryFocus)
			{
			case HudFocusType.Abilities:
				focusIndex = state.invBottles.curFocusIndex;
				break;
			case HudFocusType.Doodles:
				focusIndex = state.invChalks.curDoodleIndex;
				break;
			case HudFocusType.Memories:
				focusIndex = state.invRecs.curFocusIndex;
				break;
			}
		}
		if (lastAbilitySelected != focusIndex)
		{
			lastAbilitySelected = focusIndex;
			view.ShowDefaultGUISection();
			view.AbilitiesFocusTarget(FindCurrentFocusName((HudFocusType)state.categoryFocusID, focusIndex));
		}
		AbilitySightSwap sightSwap = _api.abilities.sightSwap;
		// The sight-swap icon shows remaining cooldown only after a swap, while neither sight swap
		// nor Awaken is active. For example, a 10 s cooldown with 4 s elapsed gives 1 - 0.4 = 0.6;
		// every other case shows 0.
		if (sightSwap != null && !sightSwap.IsActive(_api.localPlayerEntity) && state.lastSwappedTime > 0f && !_api.abilities.GetAbility(BasicAbilityType.Awaken).IsActive(_api.localPlayerEntity))
		{
			float timeSinceSwap = BoltNetwork.ServerTime - state.lastSwappedTime;
			float cooldownDuration = sightSwap.cooldownDuration;
			float sightSwapIconCooldown = 1f - Mathf.Clamp01(timeSinceSwap / cooldownDuration);
			view.SetSightSwapIconCooldown(sightSwapIconCooldown);
		}
		else
		{
			view.SetSightSwapIconCooldown(0f);
		}
		// Without a countdown the view gets infinity. With one, it gets the remaining time, or 0
		// once the time runs out, and the warning clip plays once when 30 s or less remain.
		if (!_api.mapgen.Settings.useCountDown)
		{
			view.NewTime(float.PositiveInfinity);
		}
		else if (_api.progressData.countDownTimer > 0f)
		{
			view.NewTime(_api.progressData.countDownTimer);
			if (_api.progressData.countDownTimer <= 30f && !playCountdownSound)
			{
				playCountdownSound = true;
				_api.interactionController.PlayTargetClip(view.mpCountdownClip);
			}
		}
		else
		{
			view.NewTime(0f);
		}
		view.SetFatigueMetre(_api.localPlayerEntity.GetState<IPlayerState>().tiredness);
		// Before the level starts, cooldowns are skipped and the metre gets -1. After that, the
		// metre gets the time since the focused ability was last used, or -1 if it was never used.
		if (_api.levelStarted)
		{
			float[] cooldownValue;
			float[] cooldownDurations;
			if (GetAbilitiesCooldown(out cooldownValue, out cooldownDurations))
			{
				view.SetCooldownValues(cooldownValue, cooldownDurations);
			}
			float timeSinceAbilityUse = -1f;
			if (state.invBottles.abilityLastUseTime[state.invBottles.curFocusIndex] != -1f)
			{
				timeSinceAbilityUse = BoltNetwork.ServerTime - state.invBottles.abilityLastUseTime[state.invBottles.curFocusIndex];
			}
			view.SetDurationMetre(timeSinceAbilityUse);
		}
		else
		{
			view.SetDurationMetre(-1f);
		}
		CursorState m1State = _api.localPlayer.m1State;
		CursorState m2State = _api.localPlayer.m2State;
		// While swapped, both cursor states are treated as Unfocused, so swapping resets the
		// cursor to its default look.
		if (_api.localPlayer.swapped)
		{
			m1State = CursorState.Unfocused;
			m2State = CursorState.Unfocused;
		}
		if (cachedM1state != m1State)
		{
			if (m1State == CursorState.Unfocused)
			{
				view.MouseDefault();
			}
			else
			{
				if (m1State == CursorState.Focused)
				{
					view.MouseInteractableOn();
				}
				else if (m1State == CursorState.Killable)
				{
					view.MouseKillableOn();
					view.ShowMessageHint("stab");
					shownKillHint = true;
				}
				else if (m1State == CursorState.Door)
				{
					view.MouseInteractableOn();
				}
				else if (m1State == CursorState.DoorLocked)
				{
					view.MouseDoorLocked();
				}
				else if (m1State == CursorState.Chalk)
				{
					view.MouseChalkOn();
				}
				// Moving to any state other than Unfocused or Killable hides a kill hint shown
				// earlier; the Unfocused branch leaves the hint up.
				if (m1State != CursorState.Killable && shownKillHint)
				{
					view.HideMessageHintLine();
				}
			}
			cachedM1state = m1State;
		}
		if (cachedM2State != m2State)
		{
			// The ability reads as available only while the secondary cursor state is Focused.
			if (m2State == CursorState.Focused)
			{
				view.SetAbilityAvailable(on: true);
			}
			else
			{
				view.SetAbilityAvailable(on: false);
			}
			cachedM2State = m2State;
		}
		if (!_api.gameManager.IsSinglePlayer)
		{
			// Builds one scoreboard row per player entity, in entity order, copying the name, icon
			// and character ID from the party member whose id matches playerId.
			List<BoltEntity> playerEntities = _api.multiplayer.allPlayerEntities.ToList();
			List<ScoreboardInfo> scoreboard = new List<ScoreboardInfo>();
			int topScore = -1;
			int leaderIndex = -1;
			int score = 0;
			ulong playerId = 0uL;
			List<PartyMemberInfo> partyInfo = _api.multiplayer.GetPartyInfo();
			int localIndex = -1;
			for (int k = 0; k < playerEntities.Count; k++)
			{
				scoreboard.Add(new ScoreboardInfo());
				IPlayerState playerState = playerEntities[k].GetState<IPlayerState>();
				// Players with no info key keep the previous loop's playerId, so they can match the
				// party member of an earlier player.
				if (playerState.playerInfoKey != null)
				{
					playerId = ulong.Parse(playerState.playerInfoKey);
					if (playerState.playerInfoKey == _api.localPlayerEntity.GetState<IPlayerState>().playerInfoKey)
					{
						localIndex = k;
					}
				}
				for (int l = 0; l < partyInfo.Count; l++)
				{
					if (partyInfo[l].id == playerId)
					{
						scoreboard[k].playerName = partyInfo[l].playerName;
						scoreboard[k].playerIcon = partyInfo[l].playerIcon;
						scoreboard[k].characterID = partyInfo[l].characterID;
					}
				}
				score = _api.multiplayer.score(playerState);
				scoreboard[k].playerScore = score;
				// The comparison is strictly greater, so the leader is the first player with the
				// top score; a later player with an equal score does not take the flag.
				if (scoreboard[k].playerScore > topScore)
				{
					if (leaderIndex >= 0)
					{
						scoreboard[leaderIndex].leader = false;
					}
					topScore = scoreboard[k].playerScore;
					leaderIndex = k;
					scoreboard[leaderIndex].leader = true;
				}
			}
			// Sorted by ascending score and reversed, so highest first. The leader flags and
			// localIndex were set from the unsorted order, and localIndex is then found again in
			// the sorted list.
			ScoreboardInfo localInfo = (localIndex >= 0) ? scoreboard[localIndex] : null;
			scoreboard.Sort((ScoreboardInfo p1, ScoreboardInfo p2) => p1.playerScore.CompareTo(p2.playerScore));
			scoreboard.Reverse();
			if (localInfo != null)
			{
				localIndex = scoreboard.IndexOf(localInfo);
			}
			// Picks the highest-scoring entry other than the local player, taking the earliest one
			// on ties, or leaves -1 if no entry scores above -1.
			topScore = -1;
			int otherIndex = -1;
			for (int m = 0; m < scoreboard.Count; m++)
			{
				if (scoreboard[m].playerScore > topScore && m != localIndex)
				{
					topScore = scoreboard[m].playerScore;
					otherIndex = m;
				}
			}
			// The scoreboard is sent only once the local player's row is found. Each score bar
			// pops when the score it shows changes.
			if (localIndex >= 0)
			{
				view.SetScoreboardInfo(scoreboard.ToArray(), localIndex, otherIndex);
				if (lastMPScore != scoreboard[localIndex].playerScore)
				{
					lastMPScore = scoreboard[localIndex].playerScore;
					view.PopPlayerScorebar();
				}
				if (otherIndex < scoreboard.Count && otherIndex >= 0 && lastMPOther != scoreboard[otherIndex].playerScore)
				{
					lastMPOther = scoreboard[otherIndex].playerScore;
					view.PopOtherScorebar();
				}
			}
		}
		// The flash cooldown is the time until the lens refills, divided by the maximum refill
		// duration, with the time floored at -0.5 s; for example, 3 s left of 6 gives 0.5. When
		// the lens is empty with charge used, or the tutorial flash lock is on, the value is held
		// at 0.0001 or more so that the display stays in cooldown.
		float chargeDurationLeft = Mathf.Max(-0.5f, state.invLens.nextFullTime - BoltNetwork.ServerTime);
		float maxRefillDuration = state.invLens.maxRefillDuration;
		float flashCooldown = chargeDurationLeft / maxRefillDuration;
		if ((state.invLens.CurrAmount == 0 && state.invLens.chargeUsedPercentage > 0.01f) || (_api.mapgen.isTutorial && _api.UI.hudDisplay.flashLock))
		{
			flashCooldown = Mathf.Max(flashCooldown, 0.0001f);
		}
		view.SetFlashCD(flashCooldown);
		view.SetFlashlightStatus(state.invLens.isLightOn);
		// The count of available recording pickups is sent only while a networked multiplayer
		// session is running.
		if (BoltNetwork.IsRunning && !_api.gameManager.IsSinglePlayer)
		{
			view.SetRecordingsAvailable(_api.pickups.CurRecordingPickups.Count);
		}
		view.SightSwapAnimatePulse();
		SetupKillTarget(state);
		view.ShowTeleportIndicator();
		if (!_api.gameManager.IsSinglePlayer)
		{
			view.HideMPKnifeBlock();
		}
		// Shows the charge change as a signed message. The format "+0;-#;" renders 2 as "+2" and
		// -1 as "-1", so a drop from 3 to 1 gives "-2" followed by the localized Pickup_Charge
		// text.
		if (lastChargeCount != state.invLens.CurrAmount)
		{
			int amount = state.invLens.CurrAmount - lastChargeCount;
			lastChargeCount = state.invLens.CurrAmount;
			view.UpdateFlashChargeCounter(state.invLens.CurrAmount, state.invLens.MaxAmount);
			view.ShowMessage(amount.ToString("+0;-#;") + " " + _api.local.GetStringValue("Pickup_Charge", string.Empty), 1.5f);
		}
		// The remaining charge fraction is eased through Mathfx.Coserp before being sent against a
		// fixed maximum of 1.
		float charge = Mathfx.Coserp(0f, 1f, 1f - state.invLens.chargeUsedPercentage);
		view.UpdateCurrentFlashlightCharge(charge, 1f);
		view.SetHealthPackCounter(state.invLens.numHealthpacks, state.invLens.maxHealthpacks);
		view.UpdateTargetStatusEffect();
		if (_api.mapgen.isFinalLevel)
		{
			view.UpdateFinalTapeSection();
		}
		// Consumes the one-frame requests: both the scan icon and the interactive text must be
		// requested again on the next frame to stay visible.
		view.ShowDetectiveScanIcon(show: showDetectiveScanIcon);
		showDetectiveScanIcon = false;
		if (targetInteractiveInfo == null || targetInteractiveInfo == string.Empty)
		{
			view.HideInteractiveInfo();
		}
		else
		{
			view.ShowTargetInteractiveInfo(targetInteractiveInfo);
		}
		targetInteractiveInfo = string.Empty;
		// The can't-return icon shows during an Ivy scare in single player, or whenever the view's
		// sight-swap lock is set.
		view.ShowReturnCannotIcon((_api.gameManager.IsSinglePlayer && (bool)_api.swarmManager.focus && _api.swarmManager.focus.scareType == Dollhouse.AI.MonsterScareType.Ivy && _api.swarmManager.focus.ivyDoingScare) || view.sightswaplock);
	}

	/// <summary>
	/// Places the radar icon for whoever is hunting or being hunted, then sends the icon, signed
	/// angle, scale, opacity and the target's collected count to the view. During a mapgen
	/// override, a cutscene or the null cam nothing is sent, so the view keeps its last values.
	/// With no target, the distance stays 0, which gives a scale of 0.05 before the final pulse.
	/// </summary>
	private void SetupKillTarget(IPlayerState playerState)
	{
		if (!_api.mapgen.Settings.isOverridingMapgen && !_api.gameManager.inCutscene && !_api.swarmManager.isInNullCam)
		{
			float angle = 0f;
			Sprite icon = null;
			bool showsKillTarget = false;
			bool targetHasEyeAugment = false;
			bool targetHidden = false;
			float distance = 0f;
			float target_opacity = 1f;
			int curCollectedCount = 0;
			if (_api.gameManager.IsSinglePlayer)
			{
				if (_api.swarmManager.focus != null)
				{
					// When the monster can be killed, the boss sprite is placed by the angle from
					// the player's facing towards the monster. The override section is taken over
					// once the state is set.
					if (_api.swarmManager.CanPlayerKillMonster)
					{
						icon = killTargetFinalBossSprite;
						angle = KillTargetAngle(_api.localPlayerEntity.transform, _api.swarmManager.focus.motionController.transform);
						distance = Vector3.Distance(_api.localPlayerEntity.transform.position, _api.swarmManager.focus.motionController.transform.position);
						showsKillTarget = true;
						view.ShowAbilityOverrideSection(false, true);
						setupKillState = true;
					}
					else
					{
						// Otherwise the icon is playable character 0, placed by the angle from the
						// monster's facing towards the player, and the override section is
						// restored once if it was taken.
						icon = _api.upgradeData.playableCharacters[0].hudRadarCharcterImage;
						angle = KillTargetAngle(_api.swarmManager.focus.motionController.transform, _api.localPlayerEntity.transform);
						distance = Vector3.Distance(_api.swarmManager.focus.motionController.transform.position, _api.localPlayerEntity.transform.position);
						if (setupKillState)
						{
							setupKillState = false;
							view.ShowAbilityOverrideSection(true, true);
						}
					}
				}
			}
			else if (_api.localPlayer.swapped && _api.swarmManager.curMPFocus != null)
			{
				// While swapped in multiplayer, the icon shows the local player's own character
				// (Manni when isManni), placed relative to curMPFocus's facing. showsKillTarget
				// stays false, so no wobble is applied.
				if (playerState.isManni)
				{
					icon = _api.upgradeData.playableCharacters[(int)CharacterType.Manni].hudRadarCharcterImage;
				}
				else
				{
					icon = _api.upgradeData.playableCharacters[playerState.characterID].hudRadarCharcterImage;
				}
				angle = KillTargetAngle(_api.swarmManager.curMPFocus.transform, _api.localPlayerEntity.transform);
				distance = Vector3.Distance(_api.swarmManager.curMPFocus.transform.position, _api.localPlayerEntity.transform.position);
				curCollectedCount = playerState.invRecs.curCollectedCount;
			}
			else if (playerState.killTarget != null)
			{
				// For a hunted player, the target counts as hidden when it is invisible, disguised
				// or has a decoy out. It counts as eye-augmented when Helpers.LoadedAugment
				// reports EyeAugment with argument 4.
				IPlayerState state = playerState.killTarget.GetState<IPlayerState>();
				if (state.isManni)
				{
					icon = _api.upgradeData.playableCharacters[(int)CharacterType.Manni].hudRadarCharcterImage;
				}
				else
				{
					icon = _api.upgradeData.playableCharacters[state.characterID].hudRadarCharcterImage;
				}
				if (Helpers.LoadedAugment(playerState.killTarget, PlayerUpgradeType.EyeAugment, 4))
				{
					targetHasEyeAugment = true;
				}
				angle = KillTargetAngle(_api.localPlayerEntity.transform, playerState.killTarget.transform);
				distance = Vector3.Distance(_api.localPlayerEntity.transform.position, playerState.killTarget.transform.position);
				showsKillTarget = true;
				if (state.invisible || state.disguiseID != -1 || state.invBottles.decoyEntity != null)
				{
					targetHidden = true;
				}
				curCollectedCount = state.invRecs.curCollectedCount;
			}
			// For example, a 40 x 30 map with a block unit of 5 gives 40 * 5 * 0.6 = 120. Beyond
			// that range the icon is drawn at scale 0.4 and opacity 0.3.
			float referenceRange = Mathf.Max(_api.mapgen.Dimension.x, _api.mapgen.Dimension.y) * _api.mapgen.MapBlockUnit * 0.6f;
			float target_scale = 0.25f;
			if (distance > referenceRange)
			{
				target_scale = 0.4f;
				target_opacity = 0.3f;
			}
			else
			{
				// Within range, scale grows with distance, clamped to 0.05 to 0.4, and opacity
				// falls from 1 to at least 0.7. Example: referenceRange = 100, distance 20 gives
				// scale 0.2 and opacity 0.8.
				target_scale = Mathf.Clamp(distance / referenceRange, 0.05f, 0.4f);
				target_opacity = 1f - Mathf.Clamp(distance / referenceRange, 0f, 0.3f);
			}
			if (showsKillTarget)
			{
				// The sine term repeats every 20 s, and the Perlin term ranges about ±0.75, so the
				// two together swing the angle slowly.
				float sineWobble = Mathf.Sin(Time.time * (float)Math.PI * 0.1f);
				float noiseWobble = (Mathf.PerlinNoise(Time.time * 0.1f, 1f) - 0.5f) * 1.5f;
				// Wobble weight is 0 within 51.2 units, then grows to 1 at referenceRange + 51.2;
				// raising it to the power 1.5 keeps the wobble small at mid range.
				float t = Mathf.Clamp(distance - 51.2f, 0f, referenceRange) / referenceRange;
				float wobbleAngle = 60f;
				t = Mathf.Pow(t, 1.5f);
				if (targetHidden)
				{
					// A hidden target forces the weight to 5, so the angle swings by up to 300
					// degrees times the wobble sum at any distance. The scale pulses as sin * 0.1,
					// clamped to 0.05–0.5, which in practice spans 0.05 to 0.1, and the opacity
					// pulses by ±0.2.
					t = 5f;
					angle += (sineWobble + noiseWobble) * wobbleAngle * t;
					target_scale = Mathf.Clamp(Mathf.Sin(Time.time * (float)Math.PI) * 0.1f, 0.05f, 0.5f);
					target_opacity = target_opacity + Mathf.Sin(Time.time * (float)Math.PI) * 0.2f;
					target_opacity = Mathf.Clamp01(target_opacity);
				}
				else
				{
					// For a visible target the wobble is also multiplied by target_scale, so close
					// targets barely move. The eye augment adds a faster noise wobble and an
					// opacity pulse on top.
					angle += (sineWobble + noiseWobble) * wobbleAngle * t * target_scale;
					target_scale = Mathf.Clamp(target_scale + sineWobble * 0.05f, 0.05f, 0.4f);
					if (targetHasEyeAugment)
					{
						angle += (Mathf.PerlinNoise(Time.time, 1f) - 0.5f) * 2f * wobbleAngle * t;
						target_opacity += Mathf.Sin(Time.time * (float)Math.PI) * 0.2f;
					}
					target_opacity = Mathf.Clamp01(target_opacity);
				}
			}
			// This final pulse has an amplitude of half the scale, is added after the clamps and
			// applies even when no kill target is shown.
			target_opacity += Mathf.Sin(Time.time * (float)Math.PI) * (target_scale / 2f);
			view.SetupKillTarget(icon, angle, target_scale, target_opacity, curCollectedCount);
		}
	}

	/// <summary>
	/// Returns the signed horizontal angle in degrees from viewTransform's forward direction to
	/// objTransform, ignoring height. Targets to the left give positive values and targets to the
	/// right negative ones: a target straight to the right gives Cross((1,0,0),(0,0,1)).y = -1, so
	/// the result is -90.
	/// </summary>
	private float KillTargetAngle(Transform viewTransform, Transform objTransform)
	{
		Vector3 viewPos = viewTransform.position;
		viewPos.y = 0f;
		Vector3 objPos = objTransform.position;
		objPos.y = 0f;
		Vector3 direction = objPos - viewPos;
		direction = direction.normalized;
		float angle = Vector3.Angle(direction, viewTransform.forward);
		int side = (!(Vector3.Cross(direction, viewTransform.forward).y < 0f)) ? 1 : (-1);
		return side * angle;
	}

	/// <summary>
	/// Maps a focus category and index to the name cached for it. The memory and monster lookups
	/// return an empty string for an index outside their array, and the ability lookup does the
	/// same for an index past its end.
	/// </summary>
	private string FindCurrentFocusName(HudFocusType type, int focusID)
	{
		string result = string.Empty;
		switch (type)
		{
		case HudFocusType.Abilities:
			if (abilityNamesNormal.Length > focusID)
			{
				result = abilityNamesNormal[focusID];
			}
			break;
		case HudFocusType.Doodles:
			result = doodleNames[focusID];
			break;
		case HudFocusType.Memories:
			result = ((focusID < 0 || focusID >= memoryNames.Length) ? string.Empty : memoryNames[focusID]);
			break;
		case HudFocusType.Monster:
			result = ((focusID < 0 || focusID >= abilityNames.Length) ? string.Empty : abilityNames[focusID]);
			break;
		default:
			result = abilityNamesNormal[focusID];
			break;
		}
		return result;
	}

	/// <summary>
	/// Fills one elapsed time and one cooldown duration for each loaded ability slot, with -1
	/// elapsed for a slot never used. With no local entity it returns false and empty arrays.
	/// </summary>
	private bool GetAbilitiesCooldown(out float[] cooldownValue, out float[] cooldownDurations)
	{
		if (_api.localPlayerEntity == null)
		{
			cooldownValue = new float[0];
			cooldownDurations = new float[0];
			return false;
		}
		IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
		cooldownValue = new float[state.invBottles.abilityLoadedCount];
		cooldownDurations = new float[state.invBottles.abilityLoadedCount];
		for (int i = 0; i < state.invBottles.abilityLoadedCount; i++)
		{
			// Ability ID 1 on character 5 reports -1 elapsed, whatever its last use time, while
			// the Dahlia ability is active.
			if (state.invBottles.abilityIDs[i] == 1 && state.characterID == 5 && _api.abilities.GetAbility(CharacterAbilityType.Dahlia).IsActive(_api.localPlayerEntity))
			{
				cooldownValue[i] = -1f;
				cooldownDurations[i] = _api.abilities.GetFinalCooldown(_api.localPlayerEntity, state.invBottles.abilityIDs[i]);
				continue;
			}
			if (state.invBottles.abilityLastUseTime[i] < 0f)
			{
				cooldownValue[i] = -1f;
			}
			else
			{
				cooldownValue[i] = BoltNetwork.ServerTime - state.invBottles.abilityLastUseTime[i];
			}
			cooldownDurations[i] = _api.abilities.GetFinalCooldown(_api.localPlayerEntity, state.invBottles.abilityIDs[i]);
		}
		return true;
	}

	/// <summary>
	/// Latch trace: a forced off followed by an unforced on keeps the HUD hidden, and a forced on
	/// shows it and clears the latch. An unforced off neither sets nor clears the latch.
	/// </summary>
	public void TurnOffHUD(bool forced = false)
	{
		if (forced)
		{
			isForced = true;
		}
		hudEnable = false;
		view.HideGUI();
	}

	public void TurnOnHUD(bool forced = false)
	{
		if (!isForced || forced)
		{
			if (isForced && forced)
			{
				isForced = false;
			}
			hudEnable = true;
			view.ShowGUI();
		}
	}

	public void TurnSightSwapOn()
	{
		// Clearing hudEnable also keeps the inactivity timer from starting in Update while the
		// sight swap is on.
		hudEnable = false;
		view.ShowDefaultGUISection();
		view.ShowInterestsIndicatorSection();
		view.ShowReturnIconSection();
		view.MPTargetCheck();
		view.ShowSightSwapIcon();
		if (_api.mapgen.Settings.useCountDown)
		{
			view.ShowTimerSection();
		}
	}

	public void TurnSightSwapOff()
	{
		hudEnable = true;
		// Restores hudEnable and the default section that TurnSightSwapOn hid.
		view.ShowSightSwapIconSection();
		view.ShowDefaultGUISection();
	}

	public void TurnRepairOn()
	{
		view.ShowRepairHUD();
	}

	public void TurnRepairOff()
	{
		view.HideRepairHUD();
		// Clears the repairing-kit effect along with the repair HUD; TurnRepairOn only shows the
		// HUD.
		view.HideRepairingKitEffect();
	}

	public void StopRecordingSpawnTimer()
	{
		// Stops the countdown directly, so the coroutine's final timer reset does not run.
		if (recordingRespawnIEnu != null)
		{
			StopCoroutine(recordingRespawnIEnu);
			recordingRespawnIEnu = null;
		}
	}

	/// <summary>
	/// timer is an absolute server time. In multiplayer the last-shot hint shows when the round
	/// countdown is no longer than the wait until respawn; for example, 20 s left with the respawn
	/// 25 s away shows the hint. Any running countdown is replaced.
	/// </summary>
	public void StartRecordingRespawnTimer(float timer)
	{
		if (!_api.gameManager.IsSinglePlayer && _api.progressData.countDownTimer <= timer - BoltNetwork.ServerTime)
		{
			view.ShowMPHints("lastshot");
		}
		if (recordingRespawnIEnu != null)
		{
			StopCoroutine(recordingRespawnIEnu);
		}
		recordingRespawnIEnu = _RecordingRespawnCountdown(timer);
		StartCoroutine(recordingRespawnIEnu);
	}

	/// <summary>
	/// C# does not allow yield return inside a try block that has a catch, so the network check
	/// sits in the try and the yield comes after it.
	/// </summary>
	private IEnumerator _RecordingRespawnCountdown(float timer)
	{
		float totalTimeInRound = timer - BoltNetwork.ServerTime;
		bool run = true;
		while (run)
		{
			try
			{
				// The loop ends only when the network is running and the respawn time has passed,
				// or when this check throws.
				if (BoltNetwork.IsRunning && timer < BoltNetwork.ServerTime)
				{
					run = false;
					break;
				}
			}
			catch
			{
				run = false;
				break;
			}
			if (run)
			{
				// Shows the remaining time minus 10 s against the total minus 10 s, floored at 1.
				// For example, a 40 s total with 35 s left shows 25 of 30.
				view.SetRecordingTimer(timer - BoltNetwork.ServerTime - 10f, Mathf.Max(totalTimeInRound - 10f, 1f));
				yield return new WaitForEndOfFrame();
				continue;
			}
			break;
		}
		// Reached only when the loop ends on its own; stopping the coroutine from outside skips
		// this reset.
		view.SetRecordingTimer(0f, 30f);
		recordingRespawnIEnu = null;
	}

	public void ToggleAutoHUD()
	{
		// Only works with cheats enabled, and toggles only when the alpha is exactly 1 or 0, so a
		// value mid-fade is left as it is.
		if (view != null && _api.gameManager.t_debug.enableCheats)
		{
			float hudAlpha = view.GetHUDAlpha();
			if (hudAlpha == 1f)
			{
				view.SetHUDAlpha(0f);
			}
			else if (hudAlpha == 0f)
			{
				view.SetHUDAlpha(1f);
			}
		}
	}

	public void CheckAutoHUD()
	{
		if (view != null)
		{
			// The saved "HUD" preference defaults to 1. The current alpha is truncated to an int
			// before comparing, so 0.5 counts as 0.
			int hudSetting = PlayerPrefs.GetInt("HUD", 1);
			int hudAlpha = (int)view.GetHUDAlpha();
			if (hudSetting != hudAlpha)
			{
				view.SetHUDAlpha(hudSetting);
			}
		}
	}

	public void ShowDetectiveScanIcon()
	{
		// Sets a one-frame request that Update applies and then clears.
		showDetectiveScanIcon = true;
	}

	public void ShowTargetInteractiveInfo(string target)
	{
		// Null or empty targets are ignored, so the last non-empty call in a frame wins.
		if (target != null && target != string.Empty)
		{
			targetInteractiveInfo = target;
		}
	}
}

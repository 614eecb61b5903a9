/*
 * Runs the multiplayer menu canvas through a whole session: quick search or hosting, the lobby,
 * host controls, voting, preparation, chat, the how-to pages and a lockdown screen. Navigation is
 * a stack of MPMenuID values, and every page change goes through MenuPageChange, which finds the
 * matching MPMenuPagesInfo, shows its sections and moves controller focus to its default
 * Selectable. Network results arrive through public methods such as HostServerReady, JoinServer,
 * StartPreparationMenu and UpdateChatboxNewLine, and requests go out through the
 * MultiplayerManager held in network. Voting and preparation run as timed coroutines that write
 * curSeqTimer and press the ready buttons themselves when time runs out. ShowMPMenu calls Reset,
 * which rebuilds every section and restarts navigation at firstMenu.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Dollhouse;
using Dollhouse.Multiplayer;
using Dollhouse.Mapgen;

using Bolt;

/// <summary>
/// Fields are grouped by menu section and are mostly scene references assigned in the Inspector;
/// many are checked for null before use, so an unassigned optional widget is skipped rather than
/// drawn.
/// </summary>
public class MultiplayerMenuController : MonoBehaviour {
	[SerializeField]
	CanvasGroup multiplayerMenu;
	[SerializeField]
	Text versionNumber;

	/// <summary>
	/// Resolved once in FirstSetup from DollhouseAPI.Instance; many methods use it without a null
	/// check, so FirstSetup (run from Start) has to have run before they are called.
	/// </summary>
	DollhouseAPI _api;
	/// <summary>
	/// Taken from _api.multiplayer in FirstSetup, and again in GetPlayerInfo if it is still null;
	/// other methods call it directly.
	/// </summary>
	MultiplayerManager network;
	
	#region Debug Variables
	/// <summary>
	/// When true, GetVotingOptions returns the fixed _votingData labels instead of the manager's
	/// options; the sprites still come from the manager either way.
	/// </summary>
	[Header("Debug Variables")]
	[SerializeField]
	bool debugVotingText = false;
	#endregion

	#region MP Navigation Variables
	/// <summary>
	/// Page table searched by id on each navigation; the lookups never stop early, so if two
	/// entries share an id the later one is used.
	/// </summary>
	[Header("MP Menu Navigation Variables")]
	public MPMenuPagesInfo[] mpPages = null;
	/// <summary>
	/// Pushed right after FlushMPMenuStack clears the stack, so it sits at the bottom of every
	/// navigation history.
	/// </summary>
	public MPMenuID firstMenu;

	/// <summary>
	/// Navigation history whose top is the visible page. MoveToTargetMenu pushes and
	/// MoveToPreviousPage pops; popping the last entry leaves the multiplayer menu for the main
	/// menu.
	/// </summary>
	Stack<MPMenuID> menuStack = null;
	/// <summary>
	/// Number of consecutive UIFocusCheck calls that found nothing selected; focus is restored when
	/// it reaches uiFocusCheckCounterThreshold.
	/// </summary>
	int uiFocusCheckCounter;
	#endregion
	#region Network Message Variables
	[Header("Network Message Variables")]
	[SerializeField]
	CanvasGroup networkMessageSection;
	[SerializeField]
	Text networkMessageText;

	/// <summary>
	/// Five consecutive empty-selection checks by default before UIFocusCheck restores focus.
	/// </summary>
	int uiFocusCheckCounterThreshold = 5;
	/// <summary>
	/// Key (or raw text) last shown by UpdateNetworkMessage. ResetNetworkMessage shows it once more
	/// and then clears it, and HideMPMenu clears it so a message does not outlive hiding the menu.
	/// </summary>
	string lastNetworkMessage = string.Empty;
	#endregion
	#region Chatbox Variables
	[Header("Chatbox Variables")]
	[SerializeField]
	CanvasGroup chatboxCanvas;
	[SerializeField]
	RectTransform chatboxMask;
	[SerializeField]
	Text chatboxOutputText;
	[SerializeField]
	Slider chatboxSlider;
	[SerializeField]
	InputField chatboxInputField;

	/// <summary>
	/// Flag read by ChatboxDisplayUpdateCheck to run a deferred layout pass; ResetChatbox clears
	/// it.
	/// </summary>
	bool updateChatbox;
	#endregion
	#region Main Menu Variables
	[Header("Main Menu Variables")]
	[SerializeField]
	Text quickSearchText;
	[SerializeField]
	Text cancelSearchText;
	[SerializeField]
	Image quickSearchImage;
	[SerializeField]
	Button startLobbyButton;
	/// <summary>
	/// Child label of startLobbyButton, cached in SetupMainMenu so the search methods can grey it
	/// out while a quick search runs.
	/// </summary>
	Text startLobbyButtonText;
	
	/// <summary>
	/// True while a quick match search is running; StartServerSearching toggles it, and HostServer
	/// does nothing while it is set.
	/// </summary>
	bool serverSearching;
	/// <summary>
	/// Handle of the search spinner coroutine, kept so each reset or toggle can stop the old
	/// spinner before another starts.
	/// </summary>
	IEnumerator quickSearchAnimIEnu;

	/// <summary>
	/// Name of an MPMenuID page for JoinServerCheck to open; it is emptied after use, so each value
	/// opens its page once.
	/// </summary>
	string joinServerString = string.Empty;
	#endregion
	#region Host Control Variables
	[Header("Host Control Variables")]
	[SerializeField]
	RectTransform playerKickContainer;
	[SerializeField]
	Button startVoteButton;
	[SerializeField]
	Button[] playerKickButtons;
	[SerializeField]
	Button cancelKickButton;
	[SerializeField]
	InputField serverNameInput;
	[SerializeField]
	InputField serverPassInput;
	[SerializeField]
	Text serverPublicText;
	[SerializeField]
	Text serverPrivateText;

	/// <summary>
	/// Smallest party count StartVote accepts; also exposed read-only as MinPlayerSize.
	/// </summary>
	[SerializeField]
	int minGroupSize = 3;
	/// <summary>
	/// Pending privacy label change for SetNewServerPrivacyText: 0 means none, 1 shows the public
	/// label and any other value shows the private one.
	/// </summary>
	int newPrivacyText = 0;

	/// <summary>
	/// Row height in UI units; SetupKickPlayer uses it both to size the kick list and to place the
	/// cancel button below the last row.
	/// </summary>
	float kickButtonHeight = 50f;
	/// <summary>
	/// Labels of playerKickButtons cached in ResetHostControl, with the same indices as the
	/// buttons.
	/// </summary>
	Text[] playerKickButtonsText;
	#endregion
	#region Voting Variables
	/// <summary>
	/// Four button rows, one per vote category in the order GetVotingOptions returns them: theme,
	/// size, token, time. VoteFor picks the row from the tens digit of its argument and the button
	/// from the units digit.
	/// </summary>
	[Header("Voting Variables")]
	[SerializeField]
	VotingButtonGrouping[] votingButtons1;
	[SerializeField]
	VotingButtonGrouping[] votingButtons2;
	[SerializeField]
	VotingButtonGrouping[] votingButtons3;
	[SerializeField]
	VotingButtonGrouping[] votingButtons4;
	/// <summary>
	/// Colour given to the highlight of the chosen button in a row; the other highlights in that
	/// row are cleared.
	/// </summary>
	[SerializeField]
	Color votingHighlightColor = Color.white;
	[SerializeField]
	Image readyIcon;
	[SerializeField]
	Button readyButton;
	[SerializeField]
	Selectable votingOptionButton;
	[SerializeField]
	Text votingTimerText;

	/// <summary>
	/// Length of the voting countdown in seconds, read by _VotingTimer each time it starts.
	/// </summary>
	[SerializeField]
	float votingTimer = 30.0f;

	/// <summary>
	/// Fixed labels used only when debugVotingText is set: four rows in the vote category order,
	/// three options each.
	/// </summary>
	[SerializeField]
	string[][] _votingData = new string[4][]{
		new string[]{"HOUSE", "HOTEL", "HOSPITAL"},
		new string[]{"15", "20", "25"},
		new string[]{"INDIE", "NORMAL", "EPIC"},
		new string[]{"5m", "7m", "9m"}
	};
	/// <summary>
	/// Seconds left in the running voting or preparation countdown, or -1 when none runs; it is set
	/// back to -1 on hide, on flush and at the end of each countdown.
	/// </summary>
	[HideInInspector]
	public float curSeqTimer = -1.0f;

	/// <summary>
	/// Chosen option index per category, -1 meaning no choice. During voting it holds the local
	/// choices; StartPreparationMenu replaces the array with the results it receives.
	/// </summary>
	int[] playerVotes = null;
	/// <summary>
	/// Set once the local vote has been sent, so the voting timer does not send it again when it
	/// expires.
	/// </summary>
	bool voteReady = false;
	/// <summary>
	/// Handle of the voting countdown, stopped on reset, on flush and when preparation starts.
	/// </summary>
	IEnumerator votingTimerIEnu = null;
	#endregion
	#region Preparation Variables
	[Header("Preparation Variables")]
	[SerializeField]
	Text[] votingResults;
	/// <summary>
	/// Keys for the unit words appended to the size, token and time results; translated once into
	/// votingResultsTranslated.
	/// </summary>
	[SerializeField]
	string[] votingResultsLocalID;
	[SerializeField]
	CanvasGroup prepCastButton;
	[SerializeField]
	Button prepButtonCast;
	[SerializeField]
	CanvasGroup prepSafeButton;
	[SerializeField]
	Button prepButtonSafe;
	[SerializeField]
	Image selectedCharImage;
	/// <summary>
	/// Tint for character icons until the preparation countdown lights the characters that were
	/// picked.
	/// </summary>
	[SerializeField]
	Color notSelectedCharacterColor;
	[SerializeField]
	Image[] allSelectedCharacterIcons;
	[SerializeField]
	Image votedSceneImage;
	/// <summary>
	/// Theme preview images keyed by option key; SetMapThemeResults chooses one by matching id.
	/// </summary>
	[SerializeField]
	StringSprite[] votedSceneTextures;
	[SerializeField]
	Image prepReadyIcon;
	[SerializeField]
	Button prepReadyButton;
	[SerializeField]
	Selectable prepOptionButton;
	[SerializeField]
	Text prepCountdownTimer;

	/// <summary>
	/// Length of the second preparation phase, which starts after every character is locked in.
	/// </summary>
	[SerializeField]
	float prepTime = 90;//Seconds
	/// <summary>
	/// Length of the first preparation phase, while players pick characters; it ends early once the
	/// manager reports every character selected.
	/// </summary>
	[SerializeField]
	float charSelectTime = 20;//Seconds

	/// <summary>
	/// Built on the first ResetPreparations and reused afterwards; an entry whose translation comes
	/// back empty keeps its key.
	/// </summary>
	string[] votingResultsTranslated = null;

	/// <summary>
	/// prepReady marks that preparations were sent. charSelected switches PrepReadyButtonPressed
	/// from sending the character to sending preparations.
	/// </summary>
	bool prepReady = false;
	bool charSelected = false;
	/// <summary>
	/// Handle of the two-phase preparation countdown.
	/// </summary>
	IEnumerator prepCountdownIEnu = null;
	#endregion
	#region Party Control Variables
	[Header("Party Control Variables")]
	public PartyDisplays[] partyMemberDisplays;

	/// <summary>
	/// Latest list from the multiplayer manager, rebuilt by SetupPartySection; StartVote and the
	/// kick list read it, and GetMPPlayerNameList skips its first entry.
	/// </summary>
	[SerializeField]
	List<PartyMemberInfo> party;
	[SerializeField]
	Text playerCount;
	/// <summary>
	/// Icon used when a party member has none.
	/// </summary>
	public Sprite defaultPlayerSprite;
	#endregion
	#region Safe Variables
	[Header("Character and Safe Variables")]
	[SerializeField]
	CharacterSelectController characterSelect;
	[SerializeField]
	GameObject mainMenuEmily;

	/// <summary>
	/// Full-body outfit textures indexed [character][outfit], filled by
	/// SetupCharacterSelectSection.
	/// </summary>
	Texture[][] costumeBackground;
	/// <summary>
	/// Running whole-menu fade; it is non-null while a fade runs, and OpenEquipMenu and
	/// CloseEquipMenu refuse to act during that time.
	/// </summary>
	IEnumerator mainMenuFadeIEnu;
	/// <summary>
	/// Focus saved before an overlay opens, restored when it closes.
	/// </summary>
	GameObject previouslySelectedSelectable = null;
	/// <summary>
	/// Which overlay is open: character select, loadout or options. The preparation countdown reads
	/// these flags to finish or close an overlay when its phase ends.
	/// </summary>
	bool toCast = false;
	bool toSafe = false;
	bool toOptions = false;
	/// <summary>
	/// Fade duration in seconds for _CharacterSelectFade.
	/// </summary>
	[SerializeField]
	float characterSelectFadeTime = 0.25f;
	#endregion
	#region How To Play Variables
	[Header("How To Play Variables")]
	[SerializeField]
	CanvasGroup howToCanvas;
	[SerializeField]
	CanvasGroup[] howToPages;
	[SerializeField]
	Image howToBackground;
	/// <summary>
	/// Resources path for the how-to background, loaded on open and unloaded on close.
	/// </summary>
	[SerializeField]
	string howToBackgroundPath;
	[SerializeField]
	Image[] howToSplashes;
	/// <summary>
	/// Resources paths with the same indices as howToSplashes; sprites are loaded when the pages
	/// open and unloaded when they close.
	/// </summary>
	[SerializeField]
	string[] howToSpritesPath;
	[SerializeField]
	Button[] howToButtons;

	/// <summary>
	/// Index of the visible how-to page; it wraps at both ends.
	/// </summary>
	int curHowToPage = 0;

	/// <summary>
	/// Selectable focused before the how-to pages opened, reselected when they close.
	/// </summary>
	Selectable hintOldSelectable = null;
	#endregion
	
	#region LockdownCheck Variables
	[Header("Lockdown Variables")]
	[SerializeField]
	Text lockdownText;
	[SerializeField]
	Image lockdownImage;

	/// <summary>
	/// True while a lockdown message is shown, read through lockeddown.
	/// </summary>
	bool _lockeddown = false;

	/// <summary>
	/// Spinner coroutine for the lockdown icon; a new one starts only when this is null.
	/// </summary>
	IEnumerator lockdownSpinIEnu;
	/// <summary>
	/// Coroutine that waits for the network shutdown and then clears the lockdown.
	/// </summary>
	IEnumerator lockdownCheckIEnu;
	#endregion

	#region Setup
	/// <summary>
	/// Runs setup once the component starts; FirstSetup is also public so it can be called earlier.
	/// </summary>
	void Start() {
		FirstSetup();
	}
	/// <summary>
	/// Binds to the API singleton only on the first call; later calls just refresh the version
	/// label, reset the how-to pages and hide the menu. The menu is hidden with turnOffSound false
	/// so startup leaves the main menu music alone.
	/// </summary>
	public void FirstSetup() {
		if(_api == null) {
			_api = DollhouseAPI.Instance;
			if(_api.UI != null) {
				_api.UI.mpMenu = this;
			}
			if(_api.multiplayer != null) {
				network = _api.multiplayer;
			}
		}
		// Without an API the label falls back to a fixed alpha tag.
		if(versionNumber != null) {
			if(_api != null) {
				versionNumber.text = "v." + _api.version;
			}
			else {
				versionNumber.text = "v.Alpha";
			}
		}
		
		SetupHowToPage();

		HideMPMenu(false);
	}

	/// <summary>
	/// Navigation is reset first so the page lists and menuStack exist, with firstMenu on top,
	/// before the other sections reset their own state and focus.
	/// </summary>
	public void Reset() {
		DebugSetup();

		ResetMenuNavigation();
		ResetNetworkMessage();
		ResetChatbox();

		SetupMainMenu();
		ResetHostControl();
		ResetVoting();
		ResetPreparations();
		ResetPartyControls();
	}
	#endregion

	#region MP Menu Control
	/// <summary>
	/// Convenience overload for UI buttons.
	/// </summary>
	public void ShowMPMenu() {
		ShowMPMenu(false);
	}
	/// <summary>
	/// Shows the canvas, starts platform-specific menu work and keeps the app running while
	/// unfocused, then resets every section. The first-launch PlayerPrefs flag is set here whether
	/// or not the call came from an invite.
	/// </summary>
	public void ShowMPMenu(bool fromInvite) {
		gameObject.SetActive(true);
		
		if (multiplayerMenu != null) {
			multiplayerMenu.alpha = 1;
			multiplayerMenu.interactable = true;
			multiplayerMenu.blocksRaycasts = true;
		}

		_api.multiplayer.StartPlatformSpecificInMenu();
		Application.runInBackground = true;

		Reset();

		if(PlayerPrefs.GetInt("MPHowToFirstTime", 0) == 0) {//First time launching
			PlayerPrefs.SetInt("MPHowToFirstTime", 1);

			if(!fromInvite) {
			}
		}
	}

	/// <summary>
	/// Hides and disables the canvas and drops the countdown value and any pending network message.
	/// </summary>
	public void HideMPMenu(bool turnOffSound = true) {
		//NOTE: DO NOT have a reset for main menu as it the next time it turns visible, it would already be in an active search

		if (multiplayerMenu != null) {
			multiplayerMenu.alpha = 0;
			multiplayerMenu.interactable = false;
			multiplayerMenu.blocksRaycasts = false;
		}

		if (turnOffSound) {
			_api.UI.mainMenu.MainMenuBGM(false);
		}

		curSeqTimer = -1.0f;
		lastNetworkMessage = string.Empty;

		// Application.runInBackground stays on only when the DisplayMode preference is 1; any
		// other value, including a missing key, turns it off.
		int dMode = PlayerPrefs.GetInt("DisplayMode");
		if (dMode == 1) {
			Application.runInBackground = true;
		}
		else {
			Application.runInBackground = false;
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Hands control back to the main menu, which closes this menu.
	/// </summary>
	void GOTOMainMenu() {
		Debug.Log("Going to main menu!");

		_api.UI.mainMenu.CloseMPMenu();
	}

	public void QuitGame() {
		Application.Quit();

		Debug.Log("QUIT!");
	}

	/// <summary>
	/// Input is read only while the canvas alpha is exactly 1, so during a fade, or while an
	/// overlay has faded it to 0, cancel and bumper presses are ignored.
	/// </summary>
	void Update() {
		//Controller and button checks for UI
		if (multiplayerMenu != null && multiplayerMenu.alpha == 1.0f) {
			ControllerCheck();
		}
	}
	#endregion

	#region Controller Check
	/// <summary>
	/// Cancel first closes the how-to pages if they are open. Otherwise, if the chat field has
	/// focus, focus moves to the page default, so the first cancel leaves typing and a second one
	/// leaves the page. In any other case the page's back action runs.
	/// </summary>
	void ControllerCheck() {
		if (_api.playerActions.Cancel.WasReleased) {
			if (howToCanvas != null && howToCanvas.alpha > 0) {
				HideHowToPage();
			}
			else if (EventSystem.current.currentSelectedGameObject == chatboxInputField.gameObject) {
				MPMenuID curMenu = menuStack.Peek();
				int curPageInt = -1;
				for (int mCount = 0; mCount < mpPages.Length; mCount++) {
					if (curMenu == mpPages[mCount].id) {
						curPageInt = mCount;
					}
				}
				SelectObject(mpPages[curPageInt].defaultFocus);
			}
			else {
				SelectCurrentBack();
			}
		}

		// Shoulder buttons page through the how-to pages only while they are visible.
		if(howToCanvas != null && howToCanvas.alpha > 0) {
			if (_api.playerActions.UIL1.WasReleased) {
				PreviousHowToPage();
			}
			if (_api.playerActions.UIR1.WasReleased) {
				NextHowToPage();
			}
		}
	}
	#endregion

	#region Debug Variables
	void DebugSetup() {
		
	}
	#endregion

	#region MP Menu Navigation
	/// <summary>
	/// Rebuilds each page's selectable list, then clears the stack and pushes firstMenu.
	/// </summary>
	void ResetMenuNavigation() {
		for (int mCount = 0; mCount < mpPages.Length; mCount++) {
			mpPages[mCount].InitalizeSelectableList();
		}

		if (menuStack == null) {
			menuStack = new Stack<MPMenuID>();
		}

		FlushMPMenuStack();
	}
	
	/// <summary>
	/// Hides both sections of every page and disables their selectables; the chatbox canvas is
	/// hidden along with them.
	/// </summary>
	void HideAllMenus() {
		for (int mCount = 0; mCount < mpPages.Length; mCount++) {
			if (mpPages[mCount].centerSection != null) {
				mpPages[mCount].centerSection.alpha = 0;
				mpPages[mCount].centerSection.interactable = false;
				mpPages[mCount].centerSection.blocksRaycasts = false;
			}
			if (mpPages[mCount].leftSection != null) {
				mpPages[mCount].leftSection.alpha = 0;
				mpPages[mCount].leftSection.interactable = false;
				mpPages[mCount].leftSection.blocksRaycasts = false;
			}

			mpPages[mCount].DisableAllSelectable();
		}

		if (chatboxCanvas != null) {
			chatboxCanvas.alpha = 0;
			chatboxCanvas.interactable = false;
			chatboxCanvas.blocksRaycasts = false;
		}
	}

	/// <summary>
	/// Lets UI buttons navigate by page name. Enum.Parse is case-sensitive and throws when the
	/// string is not an MPMenuID name.
	/// </summary>
	public void MoveToTargetMenu(string newPage) {
		MPMenuID newID = (MPMenuID)Enum.Parse(typeof(MPMenuID), newPage);

		MoveToTargetMenu(newID);
	}
	/// <summary>
	/// Pushes rather than replaces, so MoveToPreviousPage can return here; a click sound plays on
	/// each push.
	/// </summary>
	public void MoveToTargetMenu(MPMenuID newPage) {
		if (menuStack == null) {
			menuStack = new Stack<MPMenuID>();
		}
		menuStack.Push(newPage);
		MenuPageChange();

		MenuPlaySound(MenuSoundType.CLICK);
	}

	/// <summary>
	/// Pops the current page and shows the one below it. When that leaves the stack empty, the
	/// search and platform menu work are stopped and control goes back to the main menu. A cancel
	/// sound plays in both cases.
	/// </summary>
	public void MoveToPreviousPage() {
		if (menuStack.Count > 0) {
			menuStack.Pop();
		}
		if (menuStack.Count > 0) {
			MenuPageChange();
		}
		else {
			ServerSearchingCleanup();
			network.StopPlatformSpecificInMenu();

			GOTOMainMenu();
		}

		MenuPlaySound(MenuSoundType.CANCEL);
	}

	/// <summary>
	/// Restarts navigation at firstMenu, refreshes the party list and stops both countdown
	/// coroutines; used by Reset and when leaving or closing a lobby.
	/// </summary>
	public void FlushMPMenuStack() {
		if (menuStack != null) {
			menuStack.Clear();
		}
		MoveToTargetMenu(firstMenu);
		curSeqTimer = -1.0f;

		SetupPartySection();

		if (votingTimerIEnu != null) {
			StopCoroutine(votingTimerIEnu);
			votingTimerIEnu = null;
		}
		if (prepCountdownIEnu != null) {
			StopCoroutine(prepCountdownIEnu);
			prepCountdownIEnu = null;
		}
	}

	/// <summary>
	/// Shows the page on top of menuStack. The current selection gets a pointer-exit and is cleared
	/// first so no hover highlight stays on the outgoing page. Non-overlay pages hide everything
	/// else; overlay pages are drawn over the page below, which stays visible. If no page has the
	/// id, nothing changes.
	/// </summary>
	void MenuPageChange() {
		MPMenuID curMenu = menuStack.Peek();
		int curPageInt = -1;
		for (int mCount = 0; mCount < mpPages.Length; mCount++) {
			if (curMenu == mpPages[mCount].id) {
				curPageInt = mCount;
			}
		}

		if (curPageInt >= 0 && curPageInt < mpPages.Length) {
			GameObject goCheck = EventSystem.current.currentSelectedGameObject;
			if (goCheck != null) {
				goCheck.GetComponent<Selectable>().OnPointerExit(null);
			}
			EventSystem.current.SetSelectedGameObject(null);
			
			if (!mpPages[curPageInt].overlay) {
				//Hide any and all menu objects
				HideAllMenus();
			}
			//Reveal targetted menu
			if (mpPages[curPageInt].centerSection != null) {
				mpPages[curPageInt].centerSection.alpha = 1;
				mpPages[curPageInt].centerSection.interactable = true;
				mpPages[curPageInt].centerSection.blocksRaycasts = true;
			}
			if (mpPages[curPageInt].leftSection != null) {
				mpPages[curPageInt].leftSection.alpha = 1;
				mpPages[curPageInt].leftSection.interactable = true;
				mpPages[curPageInt].leftSection.blocksRaycasts = true;
			}

			//Enable targetted menu's selectable objects to rescan
			mpPages[curPageInt].EnableAllSelectable();

			if (mpPages[curPageInt].defaultFocus != null) {
				SelectObject(mpPages[curPageInt].defaultFocus);
			}
		}
	}

	/// <summary>
	/// Sound is played by the main menu controller and is skipped when there is no API.
	/// </summary>
	public void MenuPlaySound(MenuSoundType type) {
		if (_api != null) {
			_api.UI.mainMenu.MenuPlaySound(type);
		}
	}
	#endregion

	#region Cancel and Back Controls
	/// <summary>
	/// On a page with a back button, cancel clicks that button, so the button and the controller
	/// share one path. The PRESHOW page is handled without one: cancel moves focus to the cast
	/// button while it is visible and usable, else to the safe button, else to the options button.
	/// </summary>
	void SelectCurrentBack() {
		MPMenuID curMenu = menuStack.Peek();
		for (int mCount = 0; mCount < mpPages.Length; mCount++) {
			if (curMenu == mpPages[mCount].id) {
				if (mpPages[mCount].backButton != null) {
					mpPages[mCount].backButton.onClick.Invoke();
				}
				else if (mpPages[mCount].id == MPMenuID.PRESHOW) {
					if (prepCastButton.alpha == 1.0f && prepCastButton.interactable) {
						SelectObject(prepButtonCast);
					}
					else if (prepSafeButton.alpha == 1.0f && prepButtonSafe.interactable) {
						SelectObject(prepButtonSafe);
					}
					else {
						SelectObject(prepOptionButton);
					}
				}
			}
		}
	}
	#endregion

	#region Object Select
	/// <summary>
	/// Clears the current selection and waits until the end of the frame before selecting, so the
	/// new selection is made after the EventSystem has handled this frame's change.
	/// </summary>
	IEnumerator _SelectObject(Selectable target) {
		GameObject tgo = EventSystem.current.currentSelectedGameObject;
		if (tgo != null) {
			tgo.GetComponent<Selectable>().OnPointerExit(null);
		}
		EventSystem.current.SetSelectedGameObject(null);

		yield return new WaitForEndOfFrame();

		target.Select();
	}
	#endregion

	/// <summary>
	/// Resets navigation and the search UI before leaving the lobby, then waits for the network
	/// shutdown when doShutDownCheck is set. The reason is a localization key shown as the network
	/// message.
	/// </summary>
	public void LeaveServer(string reason = "youleftlobby", bool doShutDownCheck = true) {
		Debug.Log("Leaving Server");
		FlushMPMenuStack();
		CleanUpSearch();

		network.LeaveLobby(true);
		network.LobbyCleanup();
		if (doShutDownCheck) {
			BoltShutdownCheck();
		}
		UpdateNetworkMessage(reason);
	}

	/// <summary>
	/// Like LeaveServer with the default reason, but without LobbyCleanup, and the shutdown check
	/// always runs.
	/// </summary>
	public void CloseServer() {
		Debug.Log("Closing Server");
		FlushMPMenuStack();

		network.LeaveLobby(true);
		CleanUpSearch();
		BoltShutdownCheck();
		UpdateNetworkMessage("youleftlobby");
	}

	#region System UI Controls
	/// <summary>
	/// Null targets are ignored. Coroutines cannot be started on an inactive object, so while the
	/// menu is inactive the selection is made at once instead of at the end of the frame.
	/// </summary>
	void SelectObject(Selectable target) {
		if (target != null) {
			if (gameObject.activeInHierarchy) {
				StartCoroutine(_SelectObject(target));
			}
			else {
				GameObject tgo = EventSystem.current.currentSelectedGameObject;
				if (tgo != null) {
					tgo.GetComponent<Selectable>().OnPointerExit(null);
				}
				EventSystem.current.SetSelectedGameObject(null);
				target.Select();
			}
		}
	}

	/// <summary>
	/// Hooked to a pointer-enter event: selects the hovered Button so mouse hover and controller
	/// focus mark the same item. The cast assumes the event data is pointer data.
	/// </summary>
	public void SelectOnHover(BaseEventData input) {
		PointerEventData cEvent = (PointerEventData)input;
		Button cButton = cEvent.pointerEnter.GetComponent<Button>();
		if (cButton != null) {
			SelectObject(cButton);
		}
	}

	/// <summary>
	/// Counts consecutive calls in which the menu is visible but nothing is selected; after
	/// uiFocusCheckCounterThreshold such calls the current page's default gets focus again. Any
	/// call with a selection, or with the menu hidden, resets the count. Page 0 is used if no page
	/// matches the top id.
	/// </summary>
	void UIFocusCheck() {
		if (multiplayerMenu.alpha > 0 && EventSystem.current.currentSelectedGameObject == null) {
			uiFocusCheckCounter++;

			if (uiFocusCheckCounter >= uiFocusCheckCounterThreshold) {
				uiFocusCheckCounter = 0;

				int curPage = 0;
				MPMenuID menuID = menuStack.Peek();
				for (int mCount = 0; mCount < mpPages.Length; mCount++) {
					if (menuID == mpPages[mCount].id) {
						curPage = mCount;
					}
				}
				MPMenuPagesInfo curMenu = mpPages[curPage];

				if (curMenu != null) {
					SelectObject(curMenu.defaultFocus);
				}
			}
		}
		else {
			uiFocusCheckCounter = 0;
		}
	}
	#endregion

	#region Network Message
	/// <summary>
	/// Shows the message set before this reset, translated, and then forgets it, so a message set
	/// just before a Reset is shown after it once.
	/// </summary>
	void ResetNetworkMessage() {
		if (networkMessageSection != null) {
			networkMessageSection.alpha = 1;
			networkMessageSection.interactable = false;
			networkMessageSection.blocksRaycasts = false;
		}

		if (networkMessageText != null) {
			if (lastNetworkMessage == null || lastNetworkMessage == string.Empty) {
				networkMessageText.text = string.Empty;
			}
			else {
				// Uses the key itself as the text when no translation is found.
				string networkString = _api.local.GetStringValue(lastNetworkMessage);
				if(networkString == null || networkString.Length == 0) {
					networkString = lastNetworkMessage;
				}
				networkMessageText.text = networkString;
			}
		}

		lastNetworkMessage = string.Empty;
	}

	/// <summary>
	/// Shows the translation of the key, or the key as text if there is none, and remembers the key
	/// for the next ResetNetworkMessage. Nothing is shown or remembered without a label.
	/// </summary>
	public void UpdateNetworkMessage(string targetLocalID) {
		if (networkMessageText != null) {
			string networkString = _api.local.GetStringValue(targetLocalID);
			if (networkString == null || networkString.Length == 0) {
				networkString = targetLocalID;
			}
			networkMessageText.text = networkString;
			lastNetworkMessage = targetLocalID;
		}
	}
	#endregion

	#region Option Controls
	/// <summary>
	/// Saves focus, opens options, blocks input to this canvas and fades it to 0; toOptions lets
	/// the preparation countdown close options when its time runs out.
	/// </summary>
	public void OpenOptionsMenu() {
		previouslySelectedSelectable = EventSystem.current.currentSelectedGameObject;
		_api.UI.options.ShowOptions();
		multiplayerMenu.interactable = false;
		multiplayerMenu.blocksRaycasts = false;

		toOptions = true;

		if (mainMenuFadeIEnu != null) {
			StopCoroutine(mainMenuFadeIEnu);
		}
		mainMenuFadeIEnu = _CharacterSelectFade(0.0f);
		StartCoroutine(mainMenuFadeIEnu);
	}

	/// <summary>
	/// Restores input and the saved focus before hiding options, then fades the menu back in.
	/// </summary>
	public void CloseOptionsMenu() {
		multiplayerMenu.interactable = true;
		multiplayerMenu.blocksRaycasts = true;

		if (previouslySelectedSelectable != null) {
			EventSystem.current.SetSelectedGameObject(previouslySelectedSelectable);
		}

		_api.UI.options.HideOptions();

		toOptions = false;

		if (mainMenuFadeIEnu != null) {
			StopCoroutine(mainMenuFadeIEnu);
		}
		mainMenuFadeIEnu = _CharacterSelectFade(1.0f);
		StartCoroutine(mainMenuFadeIEnu);
	}
	#endregion

	#region Chatbox Controls
	/// <summary>
	/// Empties the output and input and drops any pending layout pass.
	/// </summary>
	void ResetChatbox() {
		UpdateChatboxComplete(string.Empty);
		if (chatboxInputField != null) {
			chatboxInputField.text = string.Empty;
		}
		updateChatbox = false;
	}

	/// <summary>
	/// Scrolls the output text inside the mask from the slider value. maxDist is mask height minus
	/// text height, so it is negative only when the text overflows, and min(0, …) keeps short text
	/// at 0. For a 200-high mask and 500-high text, maxDist is -300: slider 1 puts the text at y 0
	/// and slider 0 at y -300.
	/// </summary>
	public void ChatboxSliderValueChanged() {
		if (chatboxSlider != null) {
			if (chatboxOutputText != null) {
				if (chatboxMask != null) {
					float curSliderVal = chatboxSlider.value;
					float maxDist = chatboxMask.sizeDelta.y - chatboxOutputText.rectTransform.sizeDelta.y;
					Vector2 newPos = Vector2.zero;
					newPos.y = Mathf.Min(0, (1 - curSliderVal) * maxDist);

					chatboxOutputText.rectTransform.anchoredPosition = newPos;
				}
			}
		}
	}


	/// <summary>
	/// Deferred form of ChatboxDisplayUpdate: runs only while updateChatbox is set and clears the
	/// flag afterwards.
	/// </summary>
	void ChatboxDisplayUpdateCheck() {
		if (updateChatbox) {
			if (chatboxSlider != null && chatboxOutputText != null && chatboxMask != null) {
				chatboxSlider.value = 1;
				chatboxOutputText.GetComponent<ContentSizeFitter>().SetLayoutVertical();
				ChatboxSliderValueChanged();

				float maxDist = chatboxOutputText.rectTransform.sizeDelta.y - chatboxMask.sizeDelta.y;
				if (maxDist < 0) {
					chatboxSlider.interactable = false;
				}
				else {
					chatboxSlider.interactable = true;
				}
			}

			updateChatbox = false;
		}
	}
	/// <summary>
	/// Moves the slider to 1 and forces the size fitter to lay out first, so sizeDelta already
	/// matches the new text when the scroll position is computed.
	/// </summary>
	void ChatboxDisplayUpdate() {
		if (chatboxSlider != null && chatboxOutputText != null && chatboxMask != null) {
			chatboxSlider.value = 1;
			chatboxOutputText.GetComponent<ContentSizeFitter>().SetLayoutVertical();
			ChatboxSliderValueChanged();

			// Here maxDist is text height minus mask height, so a negative value means the text
			// fits and the slider is disabled.
			float maxDist = chatboxOutputText.rectTransform.sizeDelta.y - chatboxMask.sizeDelta.y;
			if (maxDist < 0) {
				chatboxSlider.interactable = false;
			}
			else {
				chatboxSlider.interactable = true;
			}
		}
	}

	/// <summary>
	/// Appends a line, adding a newline separator except when the box is empty.
	/// </summary>
	public void UpdateChatboxNewLine(string newLine) {
		if (chatboxOutputText != null) {
			if (chatboxOutputText.text == string.Empty) {
				chatboxOutputText.text = newLine;
			}
			else {
				chatboxOutputText.text += "\n" + newLine;
			}

			ChatboxDisplayUpdate();
		}
	}

	/// <summary>
	/// Replaces the whole output and re-runs the layout.
	/// </summary>
	public void UpdateChatboxComplete(string newOutput) {
		if (chatboxOutputText != null) {
			chatboxOutputText.text = newOutput;

			ChatboxDisplayUpdate();
		}
	}

	/// <summary>
	/// Clears the field first, then sends non-empty input as a chat event to every target, but only
	/// while Bolt is running. The text carries a "msg" prefix before the local username; nothing is
	/// written to the chatbox here.
	/// </summary>
	public void SendNewLineToChatbox() {
		string input = chatboxInputField.text;
		chatboxInputField.text = string.Empty;
		if (input != string.Empty) {
			if (BoltNetwork.IsRunning) {
				SendNewChatMessage newMsg = SendNewChatMessage.Create(GlobalTargets.Everyone);
				newMsg.message = "msg" + network.GetLocalUsername() + ": " + input;
				newMsg.Send();
			}
		}
	}
	#endregion

	#region Main Menu Controls
	/// <summary>
	/// Puts the search controls into their idle state, stops the spinner, caches the lobby button
	/// label and forgets any pending join target.
	/// </summary>
	void SetupMainMenu() {
		serverSearching = false;
		if (quickSearchText != null) {
			quickSearchText.color = Color.white;
		}
		if (cancelSearchText != null) {
			cancelSearchText.color = Color.clear;
		}
		if (startLobbyButton != null) {
			startLobbyButton.interactable = true;
			startLobbyButtonText = startLobbyButton.GetComponentInChildren<Text>();
			if (startLobbyButtonText != null) {
				startLobbyButtonText.color = Color.white;
			}
		}
		if (quickSearchImage != null) {
			quickSearchImage.gameObject.SetActive(false);
			quickSearchImage.rectTransform.eulerAngles = Vector3.zero;
		}

		if (quickSearchAnimIEnu != null) {
			StopCoroutine(quickSearchAnimIEnu);
			quickSearchAnimIEnu = null;
		}

		joinServerString = string.Empty;
	}

	/// <summary>
	/// Restores the idle search UI without telling the network to stop; ServerSearchingCleanup does
	/// the same and also stops the quick match.
	/// </summary>
	public void CleanUpSearch() {
		serverSearching = false;
		if (quickSearchText != null) {
			quickSearchText.color = Color.white;
		}
		if (cancelSearchText != null) {
			cancelSearchText.color = Color.clear;
		}
		if (startLobbyButton != null) {
			startLobbyButton.interactable = true;
		}
		if (startLobbyButtonText != null) {
			startLobbyButtonText.color = Color.white;
		}
		if (quickSearchImage != null) {
			quickSearchImage.gameObject.SetActive(false);
			quickSearchImage.rectTransform.eulerAngles = Vector3.zero;
		}
		if (quickSearchAnimIEnu != null) {
			StopCoroutine(quickSearchAnimIEnu);
			quickSearchAnimIEnu = null;
		}
	}
	
	/// <summary>
	/// Works as a toggle. Example: with serverSearching false and not in a room it becomes true,
	/// the labels swap, the lobby button is disabled, the mode becomes VERSUS and a quick match
	/// starts; a second press makes it false, sets CAMPAIGN and stops the quick match. While
	/// already in a room, a press never starts a search.
	/// </summary>
	public void StartServerSearching() {
		Debug.Log("Starting to look up servers");
		Color curSearchTextColor = Color.white;
		Color curCancelTextColor = Color.clear;
		serverSearching = (!serverSearching) && (!_api.multiplayer.CurrentlyInRoom());
		if (serverSearching) {
			curSearchTextColor = Color.clear;
			curCancelTextColor = Color.white;
		}
		if (quickSearchText != null) {
			quickSearchText.color = curSearchTextColor;
		}
		if (cancelSearchText != null) {
			cancelSearchText.color = curCancelTextColor;
		}
		if (startLobbyButton != null) {
			startLobbyButton.interactable = !serverSearching;
		}
		if (startLobbyButtonText != null) {
			startLobbyButtonText.color = (serverSearching) ? Color.gray : Color.white;
		}
		if (quickSearchImage != null) {
			quickSearchImage.gameObject.SetActive(serverSearching);
			quickSearchImage.rectTransform.eulerAngles = Vector3.zero;
		}

		if (quickSearchAnimIEnu != null) {
			StopCoroutine(quickSearchAnimIEnu);
			quickSearchAnimIEnu = null;
		}

		if (serverSearching) {
			_api.curGameMode = GameModeType.VERSUS;
			network.StartQuickMatch();

			if (quickSearchImage != null) {
				quickSearchAnimIEnu = _QuickSearchAnimation();
				StartCoroutine(quickSearchAnimIEnu);
			}
		}
		else {
			_api.curGameMode = GameModeType.CAMPAIGN;
			network.StopQuickMatch();
		}
	}

	/// <summary>
	/// Spins the search icon one full turn per second in the negative direction about z until the
	/// coroutine is stopped.
	/// </summary>
	IEnumerator _QuickSearchAnimation() {
		Vector3 tRot = Vector3.zero;

		while (true) {
			tRot.z -= Time.deltaTime * 360;
			quickSearchImage.rectTransform.localEulerAngles = tRot;
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Full stop of a search: idle UI, no spinner, and the network quick match stopped.
	/// </summary>
	public void ServerSearchingCleanup() {
		serverSearching = false;
		if (quickSearchText != null) {
			quickSearchText.color = Color.white;
		}
		if (cancelSearchText != null) {
			cancelSearchText.color = Color.clear;
		}
		if (startLobbyButton != null) {
			startLobbyButton.interactable = true;
		}
		if (startLobbyButtonText != null) {
			startLobbyButtonText.color = Color.white;
		}
		if (quickSearchImage != null) {
			quickSearchImage.gameObject.SetActive(false);
			quickSearchImage.rectTransform.eulerAngles = Vector3.zero;
		}

		if (quickSearchAnimIEnu != null) {
			StopCoroutine(quickSearchAnimIEnu);
			quickSearchAnimIEnu = null;
		}
		network.StopQuickMatch();
	}
	
	/// <summary>
	/// Ignored while a quick search runs, so hosting and searching do not overlap.
	/// </summary>
	public void HostServer() {
		if (!serverSearching) {
			Debug.Log("Starting a server");
			network.CreateLobby();
		}
	}

	/// <summary>
	/// Opens the page named by joinServerString once, in VERSUS mode, with cleared chat and a join
	/// message.
	/// </summary>
	void JoinServerCheck() {
		if (joinServerString != null && joinServerString != string.Empty) {
			_api.curGameMode = GameModeType.VERSUS;

			UpdateChatboxComplete(string.Empty);
			MoveToTargetMenu(joinServerString);
			UpdateNetworkMessage("succesfullyjoined");

			SetupPartySection();
			joinServerString = string.Empty;
		}
	}

	/// <summary>
	/// Called once hosting succeeds: clears any lockdown, sets VERSUS, clears chat, shows the
	/// hosted message and opens the host lobby, then fills the party list.
	/// </summary>
	public void HostServerReady() {
		//Clear Lockdown Message
		ClearLockdown();

		//Set Game Mode
		_api.curGameMode = GameModeType.VERSUS;

		//Clear Server Chat
		UpdateChatboxComplete(string.Empty);

		//Send Message to current screen
		UpdateNetworkMessage("serverhosted");
		
		//Moste to Host Lobby
		MoveToTargetMenu("LOBBY_HOST");

		SetupPartySection();
	}
	/// <summary>
	/// Called once joining succeeds; the same steps as HostServerReady, but opening the player
	/// lobby.
	/// </summary>
	public void JoinServer() {
		//Clear Lockdown Message
		ClearLockdown();

		//Set Game Mode
		_api.curGameMode = GameModeType.VERSUS;

		//Clear Server Chat
		UpdateChatboxComplete(string.Empty);

		//Moste to Player Lobby
		MoveToTargetMenu("LOBBY_PLAYER");

		//Send Message to current screen
		UpdateNetworkMessage("succesfullyjoined");
		SetupPartySection();
	}

	public void CastButton() {
		OpenCharacterSelect();
	}
	#endregion

	#region Host Control Controls
	/// <summary>
	/// Read-only access to minGroupSize.
	/// </summary>
	public int MinPlayerSize { get { return minGroupSize; } }

	/// <summary>
	/// Caches kick labels, shows the public label, cancels a pending need-more-players warning and
	/// clears any pending privacy change.
	/// </summary>
	void ResetHostControl() {
		if (playerKickButtons != null) {
			playerKickButtonsText = new Text[playerKickButtons.Length];
			for (int pCount = 0; pCount < playerKickButtons.Length; pCount++) {
				playerKickButtonsText[pCount] = playerKickButtons[pCount].GetComponentInChildren<Text>();
			}
		}

		SetServerPrivacyText(true);

		if (_needMorePlayerShowIEnu != null) {
			StopCoroutine(_needMorePlayerShowIEnu);
			_needMorePlayerShowIEnu = null;
		}

		newPrivacyText = 0;
	}

	/// <summary>
	/// Needs enough members and exactly one Bolt connection for each party entry but one: party
	/// count minus 1 must equal the connection count. Example: minGroupSize 3, a party of 4 with 3
	/// connections starts the vote; a party of 4 with 2 connections shows the warning instead.
	/// </summary>
	public void StartVote() {
		if (party.Count >= minGroupSize && party.Count - 1 == BoltNetwork.Connections.Count()) {
			Debug.Log("Starting Vote");
			network.StartVote();
		}
		else {
			ShowNeedMorePlayerWarning();
		}
	}
	/// <summary>
	/// Shows one kick button per party member after the first, hides the rest, resizes the list,
	/// moves the cancel button under it and opens KICK_PLAYER. Names beyond the number of buttons
	/// are not shown. Example: 3 names with a height of 50 give a container 100 high and the cancel
	/// button at y -150.
	/// </summary>
	public void SetupKickPlayer() {
		if(playerKickButtons != null && playerKickButtonsText != null) {
			//Get Player List
			string[] playerNames = GetMPPlayerNameList();

			//Cycle Through each kick button
			for (int bCount = 0; bCount < playerKickButtons.Length; bCount++) {
				//If there is a player at that index
				if (bCount < playerNames.Length) {
					//Turn it on, assign name
					playerKickButtons[bCount].gameObject.SetActive(true);
					playerKickButtonsText[bCount].text = playerNames[bCount];
				}
				//If there isn't, turn off
				else {
					playerKickButtons[bCount].gameObject.SetActive(false);
				}
			}

			if (playerKickContainer != null) {
				Vector2 newSize = playerKickContainer.sizeDelta;
				newSize.y = (playerNames.Length - 1) * kickButtonHeight;

				playerKickContainer.sizeDelta = newSize;
			}

			if (cancelKickButton != null) {
				Vector2 newSize = cancelKickButton.GetComponent<RectTransform>().anchoredPosition;
				newSize.y = -1 * playerNames.Length * kickButtonHeight;

				cancelKickButton.GetComponent<RectTransform>().anchoredPosition = newSize;
			}

			MoveToTargetMenu("KICK_PLAYER");
		}
	}

	/// <summary>
	/// Shows the current name as the input placeholder; an empty value keeps the old placeholder.
	/// </summary>
	public void DisplayServerName(string newValue) {
		if(newValue.Length > 0) {
			serverNameInput.placeholder.GetComponent<Text>().text = newValue;
		}
	}
	public void DisplayServerPassword(string newValue) {
		if (newValue.Length > 0) {
			serverPassInput.placeholder.GetComponent<Text>().text = newValue;
		}
	}

	/// <summary>
	/// Names of every party entry but the first, in order, so kick button i shows party entry i +
	/// 1; empty when the party is null or has a single entry.
	/// </summary>
	string[] GetMPPlayerNameList() {
		string[] res = new string[0];
		if (party != null && party.Count > 1) {
			res = new string[party.Count - 1];

			for (int pCount = 1; pCount < party.Count; pCount++) {
				res[pCount - 1] = party[pCount].playerName;
			}
		}

		return res;
	}
	
	/// <summary>
	/// The index from the button is passed to the network unchanged, then the kick page closes.
	/// </summary>
	public void KickPlayer(int target) {
		network.KickPlayer(target);
		MoveToPreviousPage();
	}

	/// <summary>
	/// An empty field leaves the name as it was; the page closes either way.
	/// </summary>
	public void SetServerName() {
		string servName = serverNameInput.text;
		if(servName.Length > 0) {
			network.SetServerName(servName);
		}

		MoveToPreviousPage();
	}
	public void SetServerPassword() {
		MoveToPreviousPage();
	}

	/// <summary>
	/// Applies and clears a pending label change. Example: 1 shows the public label; 2 shows the
	/// private one; 0 does nothing.
	/// </summary>
	public void SetNewServerPrivacyText() {
		if (newPrivacyText != 0) {
			bool isPublic = (newPrivacyText == 1);
			if (serverPublicText != null) {
				serverPublicText.color = (isPublic) ? Color.white : Color.clear;
			}
			if (serverPrivateText != null) {
				serverPrivateText.color = (isPublic) ? Color.clear : Color.white;
			}

			newPrivacyText = 0;
		}
	}

	/// <summary>
	/// Exactly one of the two labels is visible, selected by isPublic.
	/// </summary>
	public void SetServerPrivacyText(bool isPublic) {
		if (serverPublicText != null) {
			serverPublicText.color = (isPublic) ? Color.white : Color.clear;
		}
		if (serverPrivateText != null) {
			serverPrivateText.color = (isPublic) ? Color.clear : Color.white;
		}
	}

	/// <summary>
	/// Only asks the network to toggle privacy; the labels are not changed here.
	/// </summary>
	public void ToggleServerPrivacy() {
		network.OnServerPrivacyToggle();
	}

	/// <summary>
	/// Handle of the warning timer, kept so a new warning can restart it.
	/// </summary>
	IEnumerator _needMorePlayerShowIEnu = null;
	/// <summary>
	/// Restarts the warning, so repeated presses keep it up for 3 seconds after the last one.
	/// </summary>
	void ShowNeedMorePlayerWarning() {
		if (_needMorePlayerShowIEnu != null) {
			StopCoroutine(_needMorePlayerShowIEnu);
		}
		_needMorePlayerShowIEnu = _NeedMorePlayersOnTimer();
		StartCoroutine(_needMorePlayerShowIEnu);
	}
	/// <summary>
	/// Shows the message on the lockdown page for 3 seconds, then ClearLockdown removes the page if
	/// it is still on top.
	/// </summary>
	IEnumerator _NeedMorePlayersOnTimer() {
		ShowTargetMPLockdownMessage("needmorep");
		yield return new WaitForSeconds(3.0f);
		ClearLockdown();
		_needMorePlayerShowIEnu = null;
	}
	#endregion

	#region Invite Controls
	/// <summary>
	/// Hands invites to the multiplayer manager.
	/// </summary>
	public void SetupInviteSection() {
		_api.multiplayer.InviteFriend();
	}
	#endregion

	#region Voting Controls
	/// <summary>
	/// Marks each category as unvoted (-1), blanks all four rows, re-enables ready, shows "00" and
	/// stops the voting timer.
	/// </summary>
	void ResetVoting() {
		curSeqTimer = -1.0f;

		if (playerVotes == null) {
			playerVotes = new int[4];
		}
		if (playerVotes != null) {
			for (int pCount = 0; pCount < playerVotes.Length; pCount++) {
				playerVotes[pCount] = -1;
			}
		}

		if (votingButtons1 != null) {
			for (int vCount = 0; vCount < votingButtons1.Length; vCount++) {
				if (votingButtons1[vCount].text != null) {
					votingButtons1[vCount].text.text = string.Empty;
				}
				if (votingButtons1[vCount].highlight != null) {
					votingButtons1[vCount].highlight.color = Color.clear;
				}
				if (votingButtons1[vCount].background != null) {
					votingButtons1[vCount].background.color = Color.clear;
				}
			}
		}
		if (votingButtons2 != null) {
			for (int vCount = 0; vCount < votingButtons2.Length; vCount++) {
				if (votingButtons2[vCount].text != null) {
					votingButtons2[vCount].text.text = string.Empty;
				}
				if (votingButtons2[vCount].highlight != null) {
					votingButtons2[vCount].highlight.color = Color.clear;
				}
				if (votingButtons2[vCount].background != null) {
					votingButtons2[vCount].background.color = Color.clear;
				}
			}
		}
		if (votingButtons3 != null) {
			for (int vCount = 0; vCount < votingButtons3.Length; vCount++) {
				if (votingButtons3[vCount].text != null) {
					votingButtons3[vCount].text.text = string.Empty;
				}
				if (votingButtons3[vCount].highlight != null) {
					votingButtons3[vCount].highlight.color = Color.clear;
				}
				if (votingButtons3[vCount].background != null) {
					votingButtons3[vCount].background.color = Color.clear;
				}
			}
		}
		if (votingButtons4 != null) {
			for (int vCount = 0; vCount < votingButtons4.Length; vCount++) {
				if (votingButtons4[vCount].text != null) {
					votingButtons4[vCount].text.text = string.Empty;
				}
				if (votingButtons4[vCount].highlight != null) {
					votingButtons4[vCount].highlight.color = Color.clear;
				}
				if (votingButtons4[vCount].background != null) {
					votingButtons4[vCount].background.color = Color.clear;
				}
			}
		}

		voteReady = false;
		if (readyIcon != null) {
			readyIcon.color = Color.clear;
		}
		if (readyButton != null) {
			readyButton.interactable = true;
		}

		if (votingTimerText != null) {
			votingTimerText.text = "00";
		}

		if (votingTimerIEnu != null) {
			StopCoroutine(votingTimerIEnu);
			votingTimerIEnu = null;
		}
	}

	//Useed by Voting Navigation button by nameso it can be accessed from the Editor
	public void MoveToVoteScreen() {
		SetupVoteOptions();
		MoveToTargetMenu("VOTING");
	}

	/// <summary>
	/// Fills each row from the current options: the label is the option key's translation, or the
	/// key when the translation is empty, the background is the option icon and the buttons become
	/// usable. Each option list needs at least as many entries as its row has buttons. It ends by
	/// restarting the voting timer, so a second call restarts the countdown.
	/// </summary>
	void SetupVoteOptions() {
		string[][] curVoteOptions = GetVotingOptions();
		Sprite[][] curVoteSprites = GetVotingSprites();

		if (playerVotes == null) {
			playerVotes = new int[4];
		}
		if (playerVotes != null) {
			for (int pCount = 0; pCount < playerVotes.Length; pCount++) {
				playerVotes[pCount] = -1;
			}
		}

		if (votingButtons1 != null) {
			for (int vCount = 0; vCount < votingButtons1.Length; vCount++) {
				if (votingButtons1[vCount].text != null) {
					if (curVoteOptions[0] != null && curVoteOptions[0].Length > 0) {
						votingButtons1[vCount].text.text = _api.local.GetStringValue(curVoteOptions[0][vCount]);
						if (votingButtons1[vCount].text.text == string.Empty) {
							votingButtons1[vCount].text.text = curVoteOptions[0][vCount];
						}
					}
				}
				if (votingButtons1[vCount].highlight != null) {
					votingButtons1[vCount].highlight.color = Color.clear;
				}
				if (votingButtons1[vCount].background != null) {
					votingButtons1[vCount].background.sprite = curVoteSprites[0][vCount];
					votingButtons1[vCount].background.color = Color.white;
				}
				if (votingButtons1[vCount].button != null) {
					votingButtons1[vCount].button.interactable = true;
				}
			}
		}
		if (votingButtons2 != null) {
			for (int vCount = 0; vCount < votingButtons2.Length; vCount++) {
				if (votingButtons2[vCount].text != null) {
					if (curVoteOptions[1] != null && curVoteOptions[1].Length > 0) {
						votingButtons2[vCount].text.text = _api.local.GetStringValue(curVoteOptions[1][vCount]);
						if (votingButtons2[vCount].text.text == string.Empty) {
							votingButtons2[vCount].text.text = curVoteOptions[1][vCount];
						}
					}
				}
				if (votingButtons2[vCount].highlight != null) {
					votingButtons2[vCount].highlight.color = Color.clear;
				}
				if (votingButtons2[vCount].background != null) {
					votingButtons2[vCount].background.sprite = curVoteSprites[1][vCount];
					votingButtons2[vCount].background.color = Color.white;
				}
				if (votingButtons2[vCount].button != null) {
					votingButtons2[vCount].button.interactable = true;
				}
			}
		}
		if (votingButtons3 != null) {
			for (int vCount = 0; vCount < votingButtons3.Length; vCount++) {
				if (votingButtons3[vCount].text != null) {
					if (curVoteOptions[2] != null && curVoteOptions[2].Length > 0) {
						votingButtons3[vCount].text.text = _api.local.GetStringValue(curVoteOptions[2][vCount]);
						if (votingButtons3[vCount].text.text == string.Empty) {
							votingButtons3[vCount].text.text = curVoteOptions[2][vCount];
						}
					}
				}
				if (votingButtons3[vCount].highlight != null) {
					votingButtons3[vCount].highlight.color = Color.clear;
				}
				if (votingButtons3[vCount].background != null) {
					votingButtons3[vCount].background.sprite = curVoteSprites[2][vCount];
					votingButtons3[vCount].background.color = Color.white;
				}
				if (votingButtons3[vCount].button != null) {
					votingButtons3[vCount].button.interactable = true;
				}
			}
		}
		if (votingButtons4 != null) {
			for (int vCount = 0; vCount < votingButtons4.Length; vCount++) {
				if (votingButtons4[vCount].text != null) {
					if (curVoteOptions[3] != null && curVoteOptions[3].Length > 0) {
						votingButtons4[vCount].text.text = _api.local.GetStringValue(curVoteOptions[3][vCount]);
						if (votingButtons4[vCount].text.text == string.Empty) {
							votingButtons4[vCount].text.text = curVoteOptions[3][vCount];
						}
					}
				}
				if (votingButtons4[vCount].highlight != null) {
					votingButtons4[vCount].highlight.color = Color.clear;
				}
				if (votingButtons4[vCount].background != null) {
					votingButtons4[vCount].background.sprite = curVoteSprites[3][vCount];
					votingButtons4[vCount].background.color = Color.white;
				}
				if (votingButtons4[vCount].button != null) {
					votingButtons4[vCount].button.interactable = true;
				}
			}
		}

		if (readyIcon != null) {
			readyIcon.color = Color.clear;
		}
		voteReady = false;
		if(votingTimerIEnu != null) {
			StopCoroutine(votingTimerIEnu);
		}
		votingTimerIEnu = _VotingTimer();
		StartCoroutine(votingTimerIEnu);
	}

	/// <summary>
	/// Returns option keys as four rows: theme, size, token, time. This order is the category order
	/// used by VoteFor, playerVotes and the result labels.
	/// </summary>
	string[][] GetVotingOptions() {
		string[][] res = new string[4][];
		
		if (debugVotingText) {
			res = _votingData;
		}
		else {
			AvailableVoteOptions voteOptions = _api.multiplayer.CurVoteOptions;
			res[0] = voteOptions.themeOptions.ConvertAll<string>(t=>t.localId).ToArray();
			res[1] = voteOptions.sizeOptions.ConvertAll<string>(t => t.localId).ToArray();
			res[2] = voteOptions.tokenOptions.ConvertAll<string>(t => t.localId).ToArray();
			res[3] = voteOptions.timeOptions.ConvertAll<string>(t => t.localId).ToArray();
		}

		return res;
	}
	/// <summary>
	/// Icons in the same order as GetVotingOptions, always taken from the multiplayer manager.
	/// </summary>
	Sprite[][] GetVotingSprites() {
		Sprite[][] res = new Sprite[4][];
		
		AvailableVoteOptions voteOptions = _api.multiplayer.CurVoteOptions;
		res[0] = voteOptions.themeOptions.ConvertAll<Sprite>(t => t.icon).ToArray();
		res[1] = voteOptions.sizeOptions.ConvertAll<Sprite>(t => t.icon).ToArray();
		res[2] = voteOptions.tokenOptions.ConvertAll<Sprite>(t => t.icon).ToArray();
		res[3] = voteOptions.timeOptions.ConvertAll<Sprite>(t => t.icon).ToArray();

		return res;
	}

	/// <summary>
	/// Buttons pass one number: the tens digit is the category and the units digit the choice.
	/// Example: 21 gives category 2 (tokens), choice 1; 3 gives category 0, choice 3. Categories
	/// outside 0–3 are ignored; a choice past the end of its row is stored but not highlighted.
	/// </summary>
	public void VoteFor(int input) {
		int targetVote = Mathf.FloorToInt(input / 10);
		int targetChoice = input % 10;
		VotingButtonGrouping[] curButtonList = null;

		if (playerVotes != null && targetVote >= 0 && targetVote < playerVotes.Length && targetChoice >= 0) {
			playerVotes[targetVote] = targetChoice;

			switch(targetVote) {
				case 0: {
					curButtonList = votingButtons1;
					break;
				}
				case 1: {
					curButtonList = votingButtons2;
					break;
				}
				case 2: {
					curButtonList = votingButtons3;
					break;
				}
				case 3: {
					curButtonList = votingButtons4;
					break;
				}
				default: {
					break;
				}
			}

			if (curButtonList != null && targetChoice < curButtonList.Length) {
				for (int vCount = 0; vCount < curButtonList.Length; vCount++) {
					curButtonList[vCount].highlight.color = Color.clear;
				}
				curButtonList[targetChoice].highlight.color = votingHighlightColor;
			}
		}
	}

	/// <summary>
	/// Counts votingTimer seconds down each frame, showing floored seconds, so with 30 the first
	/// frame shows 29. At zero it sends the vote if the player had not, and on the server waits one
	/// more second before compiling the results.
	/// </summary>
	IEnumerator _VotingTimer() {
		float timer = Time.time + votingTimer;

		while (timer >= Time.time) {
			curSeqTimer = timer - Time.time;
			if (votingTimerText != null) {
				votingTimerText.text = Mathf.FloorToInt(curSeqTimer).ToString();
			}
			yield return null;
		}

		curSeqTimer = -1.0f;

		if (!voteReady) {
			ReadyButtonPress();
		}

		if (BoltNetwork.IsServer) {
			yield return new WaitForSeconds(1.0f);
			network.CompileVoteResults();
		}

		votingTimerIEnu = null;
	}
	
	/// <summary>
	/// Locks in the vote: shows ready, disables every vote button, moves focus to the options
	/// button and sends playerVotes, where unchosen categories are still -1.
	/// </summary>
	public void ReadyButtonPress() {
		voteReady = true;
		if (readyIcon != null) {
			readyIcon.color = Color.white;
		}
		if (readyButton != null) {
			readyButton.interactable = false;
		}
		Debug.Log("Ready button pressed");
		for (int vCount = 0; vCount < votingButtons1.Length; vCount++) {
			if (votingButtons1[vCount].button != null) {
				votingButtons1[vCount].button.interactable = false;
			}
		}
		for (int vCount = 0; vCount < votingButtons2.Length; vCount++) {
			if (votingButtons2[vCount].button != null) {
				votingButtons2[vCount].button.interactable = false;
			}
		}
		for (int vCount = 0; vCount < votingButtons3.Length; vCount++) {
			if (votingButtons3[vCount].button != null) {
				votingButtons3[vCount].button.interactable = false;
			}
		}
		for (int vCount = 0; vCount < votingButtons4.Length; vCount++) {
			if (votingButtons4[vCount].button != null) {
				votingButtons4[vCount].button.interactable = false;
			}
		}

		if (votingOptionButton != null) {
			SelectObject(votingOptionButton);
		}

		network.SendVote(playerVotes);
	}
	#endregion

	#region Preparation Controls
	/// <summary>
	/// Clears result labels and images, builds the translated unit words on the first call only,
	/// and puts the ready, cast and safe controls back to their starting state.
	/// </summary>
	void ResetPreparations() {
		if (votingResults != null) {
			for (int vCount = 0; vCount < votingResults.Length; vCount++) {
				votingResults[vCount].text = string.Empty;
			}
		}

		if (votingResultsTranslated == null) {
			votingResultsTranslated = new string[votingResultsLocalID.Length];
			for (int vCount = 0; vCount < votingResultsLocalID.Length; vCount++) {
				if (_api.local != null) {
					votingResultsTranslated[vCount] = _api.local.GetStringValue(votingResultsLocalID[vCount]);
				}
				if (votingResultsTranslated[vCount] == null || votingResultsTranslated[vCount] == string.Empty) {
					votingResultsTranslated[vCount] = votingResultsLocalID[vCount];
				}
			}
		}

		if (selectedCharImage != null) {
			selectedCharImage.sprite = null;
		}
		if(votedSceneImage != null) {
			votedSceneImage.sprite = null;
		}

		prepReady = false;
		charSelected = false;
		if (prepReadyIcon != null) {
			prepReadyIcon.color = Color.clear;
		}
		if (prepReadyButton != null) {
			prepReadyButton.interactable = true;
		}
		if (prepCastButton != null) {
			prepCastButton.alpha = 1;
			prepCastButton.interactable = true;
			prepCastButton.blocksRaycasts = true;
		}
		if (prepButtonCast != null) {
			prepButtonCast.interactable = false;
		}
		if (prepSafeButton != null) {
			prepSafeButton.alpha = 0;
			prepSafeButton.interactable = false;
			prepSafeButton.blocksRaycasts = false;
		}
		if (prepButtonSafe != null) {
			prepButtonSafe.interactable = true;
		}
		if (prepCountdownIEnu != null) {
			StopCoroutine(prepCountdownIEnu);
			prepCountdownIEnu = null;
		}
		if (prepCountdownTimer != null) {
			prepCountdownTimer.text = string.Empty;
		}
	}

	/// <summary>
	/// Replaces playerVotes with the received results, so GetVotingResults reads the outcome rather
	/// than the local vote.
	/// </summary>
	public void StartPreparationMenu(int[] voteResults) {
		playerVotes = voteResults;
		MoveToTargetMenu("PRESHOW");
		SetupPreparationMenu();
	}

	/// <summary>
	/// Shows the results and the chosen character, resets the prep controls to the character phase,
	/// stops the voting timer and starts the preparation countdown.
	/// </summary>
	void SetupPreparationMenu() {
		//Get Voting Options
		string[] votingResult = GetVotingResults();
		SetSelectedCharacter();
		SetMapThemeResults(votingResult[0]);
		votingResults[0].text = _api.local.GetStringValue(votingResult[0]);
		// The size line shows the second playerVotes entry followed by the first unit word.
		votingResults[1].text = playerVotes[1] + " " + votingResultsTranslated[0];
		// Token count comes from the token option whose key matches the result; 0 if none match.
		// Format "00" pads it, so 5 becomes "05".
		int tokenCount = 0;
		foreach(TokenVoteOption tvo in _api.multiplayer.TokenOptions) {
			if(tvo.localId == votingResult[2]) {
				tokenCount = tvo.amount;
			}
		}
		votingResults[2].text = tokenCount.ToString("00") + " " + votingResultsTranslated[1];
		// Duration in minutes from the matching time option, padded the same way: 7 becomes "07".
		float timerSeconds = 0.0f;
		foreach(TimeVoteOption tvo in _api.multiplayer.TimeOptions) {
			if(tvo.localId == votingResult[3]) {
				timerSeconds = tvo.durationInMinutes;
			}
		}
		votingResults[3].text = timerSeconds.ToString("00") + " " + votingResultsTranslated[2];

		prepReady = false;
		charSelected = false;
		if (prepReadyIcon != null) {
			prepReadyIcon.color = Color.clear;
		}
		if (prepReadyButton != null) {
			prepReadyButton.interactable = true;
		}
		if(prepCastButton != null) {
			prepCastButton.alpha = 1;
			prepCastButton.interactable = true;
			prepCastButton.blocksRaycasts = true;
		}
		if(prepButtonCast != null) {
			prepButtonCast.interactable = true;
		}
		if(prepSafeButton != null) {
			prepSafeButton.alpha = 0;
			prepSafeButton.interactable = false;
			prepSafeButton.blocksRaycasts = false;
		}
		if(prepButtonSafe != null) {
			prepButtonSafe.interactable = false;
		}
		if(prepOptionButton != null) {
			prepOptionButton.interactable = true;
		}
		if(prepCountdownIEnu != null) {
			StopCoroutine(prepCountdownIEnu);
			prepCountdownIEnu = null;
		}

		// Every character icon starts dimmed until the countdown lights the chosen ones.
		for(int pCount = 0; pCount < allSelectedCharacterIcons.Length; pCount++) {
			if(allSelectedCharacterIcons[pCount] != null) {
				allSelectedCharacterIcons[pCount].color = notSelectedCharacterColor;
			}
		}

		if (votingTimerIEnu != null) {
			StopCoroutine(votingTimerIEnu);
			votingTimerIEnu = null;
		}

		if(prepCountdownIEnu != null) {
			StopCoroutine(prepCountdownIEnu);
		}
		prepCountdownIEnu = _PrepCountdownSequence();
		StartCoroutine(prepCountdownIEnu);
	}

	/// <summary>
	/// Turns each category's result index into its option key; a -1 or out-of-range index leaves
	/// that entry null.
	/// </summary>
	string[] GetVotingResults() {
		string[] res = new string[4];

		//Get possible options
		string[][] votingOptions = GetVotingOptions();
		for(int rCount = 0; rCount < res.Length; rCount++) {
			if(playerVotes[rCount] >= 0 && playerVotes[rCount] < votingOptions[rCount].Length) {
				res[rCount] = votingOptions[rCount][playerVotes[rCount]];
			}
		}

		return res;
	}

	/// <summary>
	/// Shows the prep-page image of the character chosen in progress data.
	/// </summary>
	public void SetSelectedCharacter() {
		selectedCharImage.sprite = _api.upgradeData.playableCharacters[_api.progressData.curCharacterID].mpPrepSectionImage;
	}
	/// <summary>
	/// Clears the preview, then uses the sprite whose id equals the key; with duplicate ids the
	/// last one wins, and no match leaves the image empty.
	/// </summary>
	public void SetMapThemeResults(string target) {
		if (votedSceneTextures != null && votedSceneImage != null) {
			votedSceneImage.sprite = null;
			for(int tCount = 0; tCount < votedSceneTextures.Length; tCount++) {
				if(votedSceneTextures[tCount].id == target) {
					votedSceneImage.sprite = votedSceneTextures[tCount].sprite;
				}
			}
		}
	}

	/// <summary>
	/// Runs both preparation phases. Phase one lasts charSelectTime or until the manager reports
	/// every character selected. An open character select is then finished, the character is sent
	/// (charSelected is still false), and the coroutine waits with no time limit until every
	/// character is in.
	/// </summary>
	IEnumerator _PrepCountdownSequence() {
		float timer = Time.time + charSelectTime;
		while (timer >= Time.time && !_api.multiplayer.allCharacterSelected) {
			curSeqTimer = timer - Time.time;
			if (prepCountdownTimer != null) {
				prepCountdownTimer.text = Mathf.FloorToInt(curSeqTimer).ToString();
			}
			yield return new WaitForEndOfFrame();
		}

		if (toCast) {
			characterSelect.DoneButtonPress();
		}
		PrepReadyButtonPressed();
		while (!_api.multiplayer.allCharacterSelected) {
			yield return new WaitForEndOfFrame();
		}

		//NOTE: Code to assign the other player's selected characters
		for(int pCount = 0; pCount < network.playerPrepResults.Count; pCount++) {
			// Each received character ID is used as an index into allSelectedCharacterIcons to
			// light that icon.
			if(network.playerPrepResults[pCount] != null && allSelectedCharacterIcons[network.playerPrepResults[pCount].characterID] != null) {
				allSelectedCharacterIcons[network.playerPrepResults[pCount].characterID].color = Color.white;
			}
		}
		
		// Looks up a saved loadout for the chosen character and current token count and, when one
		// exists, equips its upgrades and doodles.
		int newToken = _api.localPlayer.unlockTokenCount;
		MPLoadout tload = _api.UI.loadout.MPLoadoutCheckForNullOrEmpty(_api.progressData.curCharacterID, newToken);
		if (tload != null) {
			_api.progressData.equippedUpgrades = tload.loadout;
			_api.progressData.equippedDoodles = tload.doodles;
		}

		// Switches from the cast button to the safe button for phase two and gives it focus.
		if(prepCastButton != null) {
			prepCastButton.alpha = 0;
			prepCastButton.interactable = false;
			prepCastButton.blocksRaycasts = false;
		}
		if (prepSafeButton != null) {
			prepSafeButton.alpha = 1;
			prepSafeButton.interactable = true;
			prepSafeButton.blocksRaycasts = true;
		}
		if (prepButtonSafe != null) {
			prepButtonSafe.interactable = true;
		}
		if (prepButtonSafe != null) {
			SelectObject(prepButtonSafe);
		}
		if (prepOptionButton != null) {
			prepOptionButton.interactable = true;
		}
		if (prepReadyIcon != null) {
			prepReadyIcon.color = Color.clear;
		}
		if (prepReadyButton != null) {
			prepReadyButton.interactable = true;
		}
		// From here on, PrepReadyButtonPressed sends preparations instead of the character.
		charSelected = true;

		// Phase two lasts prepTime seconds; then any open loadout or options overlay is closed and
		// preparations are sent if the player had not already done so.
		timer = Time.time + prepTime;
		while (timer >= Time.time) {
			curSeqTimer = timer - Time.time;
			if (prepCountdownTimer != null) {
				prepCountdownTimer.text = Mathf.FloorToInt(curSeqTimer).ToString();
			}
			yield return null;
		}
		curSeqTimer = -1.0f;

		if (toSafe) {
			_api.UI.loadout.HideMenu();
		}
		if (toOptions) {
			_api.UI.options.HideOptions();
		}

		if (!prepReady) {
			PrepReadyButtonPressed();
		}

		prepCountdownIEnu = null;
	}

	/// <summary>
	/// Shared by the button and the countdown. Before a character is locked it disables the cast
	/// group and sends the character; afterwards it sets prepReady, locks the safe button and sends
	/// preparations.
	/// </summary>
	public void PrepReadyButtonPressed() {
		if (prepReadyIcon != null) {
			prepReadyIcon.color = Color.white;
		}
		if (prepReadyButton != null) {
			prepReadyButton.interactable = false;
		}
		if (prepOptionButton != null) {
			SelectObject(prepOptionButton);
		}

		if (!charSelected) {
			if (prepCastButton != null) {
				prepCastButton.interactable = false;
			}
			network.SendCharacter();
		}
		else {
			prepReady = true;
			if (prepButtonSafe != null) {
				prepButtonSafe.interactable = false;
			}
			network.SendPrep();
		}
	}
	#endregion

	#region Deck/Loadout Controls
	/// <summary>
	/// Same as CastButton: opens character select.
	/// </summary>
	public void PrepCastButtonClick() {
		OpenCharacterSelect();
	}
	/// <summary>
	/// Opens the loadout with argument true, where OpenEquipMenu passes false, and without
	/// OpenEquipMenu's guards against repeats and running fades.
	/// </summary>
	public void PrepInventoryClick() {
		previouslySelectedSelectable = EventSystem.current.currentSelectedGameObject;
		_api.UI.loadout.ShowMenu(true);
		multiplayerMenu.interactable = false;
		multiplayerMenu.blocksRaycasts = false;

		if (mainMenuEmily != null) {
			mainMenuEmily.SetActive(false);
		}

		toSafe = true;

		if (mainMenuFadeIEnu != null) {
			StopCoroutine(mainMenuFadeIEnu);
		}
		mainMenuFadeIEnu = _CharacterSelectFade(0.0f);
		StartCoroutine(mainMenuFadeIEnu);
	}
	#endregion

	#region Party Controls
	/// <summary>
	/// Hides every party display, then refills the ones that have a connected member.
	/// </summary>
	void ResetPartyControls() {
		if (partyMemberDisplays != null) {
			for (int pCount = 0; pCount < partyMemberDisplays.Length; pCount++) {
				if (partyMemberDisplays[pCount].section != null) {
					partyMemberDisplays[pCount].section.alpha = 0;
					partyMemberDisplays[pCount].section.interactable = false;
					partyMemberDisplays[pCount].section.blocksRaycasts = false;
				}
			}
		}

		SetupPartySection();
	}

	/// <summary>
	/// Fills displays in order with connected party members only. curDisplay walks the party,
	/// skipping unconnected entries, and each filled display stores the party index it shows in
	/// partyInfoPos. Example: party [A connected, B not, C connected] with three displays gives
	/// display 0 → 0, display 1 → 2, display 2 hidden with -1, and "(2/8)".
	/// </summary>
	public void SetupPartySection() {
		//Get Display List
		party = GetPlayerInfo();

		int curDisplay = 0;
		int displayCount = 0;
		if (partyMemberDisplays != null) {
			for(int dCount = 0; dCount < partyMemberDisplays.Length; dCount++) {
				//Cycle through party array and match up connected count to display
				while(curDisplay < party.Count && !party[curDisplay].boltConnected) {
					curDisplay++;
				}

				if (curDisplay < party.Count && party[curDisplay].boltConnected) {
					if (partyMemberDisplays[dCount].section != null) {
						partyMemberDisplays[dCount].section.alpha = 1;
						partyMemberDisplays[dCount].section.interactable = true;
						partyMemberDisplays[dCount].section.blocksRaycasts = true;
					}

					if (partyMemberDisplays[dCount].playerName != null) {
						string targetName = party[curDisplay].playerName;
						// A non-empty real name is shown on a second line in parentheses.
						if(party[curDisplay].playerRealName != null && party[curDisplay].playerRealName != string.Empty) {
							targetName = targetName + "\n(" + party[curDisplay].playerRealName + ")";
						}
						partyMemberDisplays[dCount].playerName.text = targetName;
					}
					if (partyMemberDisplays[dCount].playerIcon != null) {
						if (party[curDisplay].playerIcon != null) {
							partyMemberDisplays[dCount].playerIcon.sprite = party[curDisplay].playerIcon;
						}
						else {
							partyMemberDisplays[dCount].playerIcon.sprite = defaultPlayerSprite;
						}
					}
					
					partyMemberDisplays[dCount].partyInfoPos = curDisplay++;
					displayCount++;
				}
				else {
					if (partyMemberDisplays[dCount].section != null) {
						partyMemberDisplays[dCount].section.alpha = 0;
						partyMemberDisplays[dCount].section.interactable = false;
						partyMemberDisplays[dCount].section.blocksRaycasts = false;
					}

					partyMemberDisplays[dCount].partyInfoPos = -1;
				}
			}
		}
		if (playerCount != null) {
			// The limit of 8 is fixed text and is not checked against the party size.
			playerCount.text = "(" + displayCount + "/8)";
		}
	}

	/// <summary>
	/// Gets network from the API if it is still unset, since this can run before FirstSetup has
	/// assigned it.
	/// </summary>
	List<PartyMemberInfo> GetPlayerInfo() {
		if(network == null) {
			network = _api.multiplayer;
		}
		return network.GetPartyInfo();
	}

	/// <summary>
	/// partyInfoPos maps the clicked display back to its party index; a hidden display passes -1.
	/// Indices past the display count are ignored.
	/// </summary>
	public void OnPartyClick(int target) {
		Debug.Log("Player " + target + " clicked! Displaying Steam profile");
		if(target < partyMemberDisplays.Length) {
			network.ShowTargetProfile(partyMemberDisplays[target].partyInfoPos);
		}
	}
	#endregion

	#region Safe/Character Controls
	/// <summary>
	/// Stops any fade, collects outfit textures per character and clears the overlay flags.
	/// </summary>
	private void SetupCharacterSelectSection() {
		if (mainMenuFadeIEnu != null) {
			StopCoroutine(mainMenuFadeIEnu);
			mainMenuFadeIEnu = null;
		}

		if (_api != null) {
			costumeBackground = new Texture[_api.upgradeData.playableCharacters.Count][];
			for(int cCount = 0; cCount < costumeBackground.Length; cCount++) {
				costumeBackground[cCount] = new Texture[_api.upgradeData.playableCharacters[cCount].outfits.Count];
				for(int oCount = 0; oCount < _api.upgradeData.playableCharacters[cCount].outfits.Count; oCount++) {
					costumeBackground[cCount][oCount] = _api.upgradeData.playableCharacters[cCount].outfits[oCount].fullbodyImage;
				}
			}
		}

		toCast = false;
		toSafe = false;
		toOptions = false;
	}

	/// <summary>
	/// Lowers the skybox exposure, cleans up and hides the character select, gives input back,
	/// focuses the current page default, refreshes the prep portrait and fades the menu back in.
	/// </summary>
	public void CloseCharacterSelect() {
		RenderSettings.skybox.SetFloat("_Exposure", 0.0f);
		characterSelect.CleanUp();

		characterSelect.transform.parent.gameObject.SetActive(false);

		multiplayerMenu.interactable = true;
		multiplayerMenu.blocksRaycasts = true;

		if (mainMenuEmily != null) {
			mainMenuEmily.SetActive(true);
		}

		MPMenuID curMenu = menuStack.Peek();
		for(int mCount = 0; mCount < mpPages.Length; mCount++) {
			if(mpPages[mCount].id == curMenu) {
				SelectObject(mpPages[mCount].defaultFocus);
			}
		}

		toCast = false;

		SetSelectedCharacter();

		if (mainMenuFadeIEnu != null) {
			StopCoroutine(mainMenuFadeIEnu);
		}
		mainMenuFadeIEnu = _CharacterSelectFade(1.0f);
		StartCoroutine(mainMenuFadeIEnu);
	}
	/// <summary>
	/// Raises skybox exposure, resets and shows the character select, blocks input to this canvas
	/// and fades it out; toCast lets the preparation countdown finish the selection when its time
	/// runs out.
	/// </summary>
	public void OpenCharacterSelect() {
		RenderSettings.skybox.SetFloat("_Exposure", 1.0f);
		characterSelect.transform.parent.gameObject.SetActive(true);
		characterSelect.Reset();
		multiplayerMenu.interactable = false;
		multiplayerMenu.blocksRaycasts = false;

		if (mainMenuEmily != null) {
			mainMenuEmily.SetActive(false);
		}

		toCast = true;

		if (mainMenuFadeIEnu != null) {
			StopCoroutine(mainMenuFadeIEnu);
		}
		mainMenuFadeIEnu = _CharacterSelectFade(0.0f);
		StartCoroutine(mainMenuFadeIEnu);
	}
	/// <summary>
	/// Ignored while the loadout is already open or flagged, or while a fade runs, so quick
	/// repeated presses cannot open it twice.
	/// </summary>
	public void OpenEquipMenu() {
		if (!toSafe && mainMenuFadeIEnu == null && !_api.UI.loadout.gameObject.activeInHierarchy) {
			previouslySelectedSelectable = EventSystem.current.currentSelectedGameObject;
			_api.UI.loadout.ShowMenu(false);
			multiplayerMenu.interactable = false;
			multiplayerMenu.blocksRaycasts = false;

			if (mainMenuEmily != null) {
				mainMenuEmily.SetActive(false);
			}


			toSafe = true;

			if (mainMenuFadeIEnu != null) {
				StopCoroutine(mainMenuFadeIEnu);
			}
			mainMenuFadeIEnu = _CharacterSelectFade(0.0f);
			StartCoroutine(mainMenuFadeIEnu);
		}
	}
	/// <summary>
	/// Mirror of OpenEquipMenu with the same guards; focus is restored after a delay by
	/// SelectPreviousSetting.
	/// </summary>
	public void CloseEquipMenu() {
		if (toSafe && mainMenuFadeIEnu == null && _api.UI.loadout.gameObject.activeInHierarchy) {
			multiplayerMenu.interactable = true;
			multiplayerMenu.blocksRaycasts = true;

			if (mainMenuEmily != null) {
				mainMenuEmily.SetActive(true);
			}

			toSafe = false;

			if (mainMenuFadeIEnu != null) {
				StopCoroutine(mainMenuFadeIEnu);
			}
			mainMenuFadeIEnu = _CharacterSelectFade(1.0f);
			StartCoroutine(mainMenuFadeIEnu);
			StartCoroutine(SelectPreviousSetting());
		}
	}

	/// <summary>
	/// Waits 0.41 seconds, longer than the default 0.25 second fade, then restores the saved focus,
	/// or the current page default when none was saved.
	/// </summary>
	IEnumerator SelectPreviousSetting() {
		yield return new WaitForSeconds(0.41f);

		EventSystem evnt = EventSystem.current;
		if (previouslySelectedSelectable != null) {
			evnt.SetSelectedGameObject(previouslySelectedSelectable);
		}
		else {
			MPMenuID curMenuID = menuStack.Peek();

			for (int mCount = 0; mCount < mpPages.Length; mCount++) {
				if (curMenuID == mpPages[mCount].id) {
					if (mpPages[mCount].defaultFocus != null) {
						SelectObject(mpPages[mCount].defaultFocus);
					}
				}
			}
		}
	}
	/// <summary>
	/// Eases alpha from its current value to targetA over characterSelectFadeTime, so an
	/// interrupted fade continues from where it stopped; then it sets the exact target and clears
	/// mainMenuFadeIEnu. Example: 0.25 s from 1 to 0; after 0.125 s the fraction is 0.5 and
	/// SmoothStep gives 0.5.
	/// </summary>
	IEnumerator _CharacterSelectFade(float targetA) {
		float timer = Time.time + characterSelectFadeTime;
		float orig = multiplayerMenu.alpha;

		while (timer > Time.time) {
			multiplayerMenu.alpha = Mathf.SmoothStep(orig, targetA, (Time.time + characterSelectFadeTime - timer) / characterSelectFadeTime);
			yield return null;
		}

		multiplayerMenu.alpha = targetA;

		mainMenuFadeIEnu = null;
	}
	void SetupCostumeBackground() {
	}
	#endregion

	#region How To Play Controls
	/// <summary>
	/// Hides the how-to canvas and pages, returns to page 0 and forgets the saved selection.
	/// </summary>
	void SetupHowToPage() {

		curHowToPage = 0;
		if (howToCanvas != null) {
			howToCanvas.alpha = 0;
			howToCanvas.interactable = false;
			howToCanvas.blocksRaycasts = false;
		}
		HideAllHowToPages();
		hintOldSelectable = null;
	}

	void HideAllHowToPages() {
		for(int hCount = 0; hCount < howToPages.Length; hCount++) {
			howToPages[hCount].alpha = 0;
			howToPages[hCount].interactable = false;
			howToPages[hCount].blocksRaycasts = false;
		}
	}

	/// <summary>
	/// Wraps from page 0 to the last page.
	/// </summary>
	public void PreviousHowToPage() {
		curHowToPage--;
		if(curHowToPage < 0) {
			curHowToPage = howToPages.Length - 1;
		}

		HideAllHowToPages();
		howToPages[curHowToPage].alpha = 1;

		MenuPlaySound(MenuSoundType.CLICK);
	}
	/// <summary>
	/// Wraps from the last page to page 0.
	/// </summary>
	public void NextHowToPage() {
		curHowToPage++;
		if(curHowToPage == howToPages.Length) {
			curHowToPage = 0;
		}

		HideAllHowToPages();
		howToPages[curHowToPage].alpha = 1;

		MenuPlaySound(MenuSoundType.CLICK);
	}

	/// <summary>
	/// Loads the first splash at once so page 0 shows immediately; the rest load in the background.
	/// The current selection is cleared, and the Selectable on it is saved for HideHowToPage.
	/// </summary>
	public void ShowHowToPage() {
		HideAllHowToPages();
		curHowToPage = 0;
		howToPages[curHowToPage].alpha = 1;
		
		if(howToBackground != null) {
			if(howToBackground.sprite == null) {
				if(howToBackgroundPath != null && howToBackgroundPath != string.Empty) {
					howToBackground.sprite = Resources.Load<Sprite>(howToBackgroundPath);
				}
			}
		}

		if (howToSplashes[0].sprite == null) {
			if (howToSpritesPath[0] != null && howToSpritesPath[0] != string.Empty) {
				howToSplashes[0].sprite = Resources.Load<Sprite>(howToSpritesPath[0]);
			}
		}

		if (howToSplashes.Length > 0) {
			StartCoroutine(_HowToLoadAsync());
		}

		if (howToCanvas != null) {
			howToCanvas.alpha = 1;
			howToCanvas.interactable = true;
			howToCanvas.blocksRaycasts = true;
		}

		if(howToButtons != null) {
			for(int bCount = 0; bCount < howToButtons.Length; bCount++) {
				if(howToButtons[bCount] != null) {
					howToButtons[bCount].interactable = true;
				}
			}
		}

		GameObject tempGnO =  EventSystem.current.currentSelectedGameObject;
		if(tempGnO != null) {
			Selectable tempSelectable = tempGnO.GetComponent<Selectable>();
			if (tempSelectable != null) {
				tempSelectable.OnPointerExit(null);
			}
			hintOldSelectable = tempSelectable;
			EventSystem.current.SetSelectedGameObject(null);
		}

		MenuPlaySound(MenuSoundType.CLICK);
	}

	/// <summary>
	/// Starts async loads for splashes 1 onward that have no sprite, then polls every frame,
	/// assigning each finished sprite and dropping its request, until none remain.
	/// </summary>
	IEnumerator _HowToLoadAsync() {
		ResourceRequest[] requests = new ResourceRequest[howToSpritesPath.Length];
		for(int hCount = 1; hCount < howToSplashes.Length; hCount++) {
			if (howToSplashes[hCount].sprite == null) {
				if (howToSpritesPath[hCount] != null && howToSpritesPath[hCount] != string.Empty) {
					requests[hCount] = Resources.LoadAsync(howToSpritesPath[hCount], typeof(Sprite));
				}
			}
		}
		bool complete = false;
		while (!complete) {
			complete = true;
			for (int hCount = 0; hCount < requests.Length; hCount++) {
				if (requests[hCount] != null) {
					complete = false;
					if (requests[hCount].isDone) {
						howToSplashes[hCount].sprite = (Sprite)requests[hCount].asset;
						requests[hCount] = null;
					}
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Unloads every how-to sprite and then unused assets to free memory, so the next ShowHowToPage
	/// loads them again; buttons are disabled and focus returns.
	/// </summary>
	public void HideHowToPage() {
		MenuPlaySound(MenuSoundType.CLICK);
		HideAllHowToPages();
		if (howToCanvas != null) {
			howToCanvas.alpha = 0;
			howToCanvas.interactable = false;
			howToCanvas.blocksRaycasts = false;
		}
		if (hintOldSelectable != null) {
			SelectObject(hintOldSelectable);
		}

		if (howToBackground != null) {
			if (howToBackground.sprite != null) {
				Resources.UnloadAsset(howToBackground.sprite);
				howToBackground.sprite = null;
			}
		}

		for (int hCount = 0; hCount < howToSplashes.Length; hCount++) {
			if (howToSplashes[hCount].sprite != null) {
				Resources.UnloadAsset(howToSplashes[hCount].sprite);
				howToSplashes[hCount].sprite = null;
			}
		}

		Resources.UnloadUnusedAssets();

		if (howToButtons != null) {
			for (int bCount = 0; bCount < howToButtons.Length; bCount++) {
				if (howToButtons[bCount] != null) {
					howToButtons[bCount].interactable = false;
				}
			}
		}

		MPMenuID curMenuID = menuStack.Peek();

		for (int mCount = 0; mCount < mpPages.Length; mCount++) {
			if (curMenuID == mpPages[mCount].id) {
				if (mpPages[mCount].defaultFocus != null) {
					SelectObject(mpPages[mCount].defaultFocus);
				}
			}
		}
	}
	#endregion

	#region Lockscreen Controls
	/// <summary>
	/// Read-only view of _lockeddown.
	/// </summary>
	public bool lockeddown { get { return _lockeddown; } }

	/// <summary>
	/// Clears the lockdown flag and stops both lockdown coroutines.
	/// </summary>
	void SetupMPLockdownSection() {
		_lockeddown = false;
		if (lockdownSpinIEnu != null) {
			StopCoroutine(lockdownSpinIEnu);
			lockdownSpinIEnu = null;
		}

		if(lockdownCheckIEnu != null) {
			StopCoroutine(lockdownCheckIEnu);
			lockdownCheckIEnu = null;
		}
	}
	//NOTE: Has the lockdown page AS the previous page 
	public void ShowTargetMPLockdownMessage(string target) {
		if (lockdownText != null) {
			lockdownText.text = _api.local.GetStringValue(target);
			if (lockdownText.text == null || lockdownText.text == string.Empty) {
				lockdownText.text = target;
			}

			if(lockdownSpinIEnu == null && gameObject.activeInHierarchy) {
				lockdownSpinIEnu = _SpinLockdownIcon();
				StartCoroutine(lockdownSpinIEnu);
			}

			bool onLockScreenAlready = false;
			if(menuStack != null) {
				if(menuStack.Count > 0) {
					if (menuStack.Peek() == MPMenuID.LOCKSCREEN) {
						onLockScreenAlready = true;
					}
					else {
						onLockScreenAlready = false;
					}
				}
			}
			else {
				onLockScreenAlready = false;
			}

			if (!onLockScreenAlready) {
				MoveToTargetMenu(MPMenuID.LOCKSCREEN);
			}

			_lockeddown = true;
		}
	}

	/// <summary>
	/// Spins the icon about y at 180 degrees per second, wrapping after 360, until the coroutine is
	/// stopped.
	/// </summary>
	IEnumerator _SpinLockdownIcon() {
		if (lockdownImage != null) {
			float rotationRate = 180;

			Vector3 tr = Vector3.zero;

			while (true) {
				tr.y += Time.deltaTime * rotationRate;
				if (tr.y > 360) {
					tr.y -= 360;
				}

				lockdownImage.rectTransform.localEulerAngles = tr;

				yield return new WaitForEndOfFrame();
			}
		}

		lockdownSpinIEnu = null;
	}

	/// <summary>
	/// Stops and resets the spinner, clears the text and pops the lockdown page only when it is on
	/// top, so pages opened above it stay.
	/// </summary>
	public void ClearLockdown() {
		if (lockdownSpinIEnu != null) {
			StopCoroutine(lockdownSpinIEnu);
			lockdownSpinIEnu = null;
		}

		if (lockdownImage != null) {
			lockdownImage.rectTransform.localEulerAngles = Vector3.zero;
		}
		if (lockdownText != null) {
			lockdownText.text = string.Empty;
		}
		_lockeddown = false;

		if (menuStack.Count > 0 && menuStack.Peek() == MPMenuID.LOCKSCREEN) {
			MoveToPreviousPage();
		}
	}

	//Make sure that things have been closed out (after banning, etc)
	public void BoltShutdownCheck() {
		// Coroutines cannot start on an inactive object, so an inactive menu clears the lockdown
		// at once instead of waiting.
		if (gameObject.activeInHierarchy) {
			if (lockdownCheckIEnu != null) {
				StopCoroutine(lockdownCheckIEnu);
			}
			lockdownCheckIEnu = _BoltShutdownCheck();
			StartCoroutine(lockdownCheckIEnu);
		}
		else {
			ClearLockdown();
		}
	}
	/// <summary>
	/// Polls each frame until the game manager stops reporting a Bolt shutdown, then clears the
	/// lockdown.
	/// </summary>
	IEnumerator _BoltShutdownCheck() {
		while (_api.gameManager.boltShutting) {
			yield return new WaitForEndOfFrame();
		}
		ClearLockdown();

		lockdownCheckIEnu = null;
	}
	#endregion

	#region Exlusive Classes
	/// <summary>
	/// One vote option's widgets: the button, its highlight, its icon background and its label.
	/// </summary>
	[System.Serializable]
	public class VotingButtonGrouping {
		public Button button;
		public Image highlight;
		public Image background;
		public Text text;
	}

	/// <summary>
	/// Pairs a theme key with its preview sprite for SetMapThemeResults.
	/// </summary>
	[System.Serializable]
	public class StringSprite {
		public string id;
		public Sprite sprite;
	}

	/// <summary>
	/// One party slot's widgets, plus the party index it shows.
	/// </summary>
	[System.Serializable]
	public class PartyDisplays {
		public CanvasGroup section;
		public Text playerName;
		public Image playerIcon;
		/// <summary>
		/// Index into the party list shown by this slot, or -1 when the slot is hidden.
		/// </summary>
		public int partyInfoPos = -1;
	}
	#endregion
}

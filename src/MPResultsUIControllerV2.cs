/*
 * Runs the multiplayer end-of-match results screen: a timed splash, then ranked player panels that
 * slide away one by one, a winner reveal, and an animated experience bar. ShowResultsScreen
 * activates the object and calls Setup, which resets every section and fills it from party data.
 * It then starts one tracked coroutine that chains _WrapSectionEffect and _ResultsSectionEffect.
 * Setup also works out the local player's experience and adds it to the stats before any animation
 * runs, keeping the old total in oldXP so the bar can count up from it. HideResultsScreen waits
 * for a suitable game state before it releases loaded sprites and deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Holds one party member's values for the results screen; sorting an array of these puts them in
/// order of score, highest first.
/// </summary>
public class ResultsDisplayInfo : IComparable
{
	public string username;
	public Sprite icon;
	public int score;
	public int bottle;
	public int chalk;
	public int key;
	public int rec;
	public int clue;

	public int time;

	public int characterID;
	public int costumeID;
	public bool isManni;
	public bool isLocal;

	/// <summary>
	/// Compares the other entry's score to this one, the reverse of the usual order, so Array.Sort
	/// puts higher scores first; for example, scores 5 and 9 sort as 9, 5. A null argument returns
	/// -1, which places this entry before it.
	/// </summary>
	public int CompareTo(object obj)
	{
		if (obj == null) return -1;

		ResultsDisplayInfo otherScore = obj as ResultsDisplayInfo;
		return otherScore.score.CompareTo(this.score);
	}
}

public class MPResultsUIControllerV2 : MonoBehaviour 
{
	#region Variables
		private DollhouseAPI _api;
		private CanvasGroup mainCanvas;

		/// <summary>
		/// The running results coroutine is kept so Setup and ShowResultsSequence can stop it
		/// before a new run starts; without this, two sequences could animate the same panels at
		/// once.
		/// </summary>
		private IEnumerator resultsSequenceIEnu;

		[SerializeField] private Text versionText;

		[Header("Button Variables")]
		[SerializeField] private Selectable showButton;
		[SerializeField] private Selectable hideButton;
		[SerializeField] private Selectable quitButton;
		[SerializeField] private Selectable defaultConfirmButton;
		[SerializeField] private GameObject quitConfirmButton;

		[Header("Leave Confirm Section")]
		[SerializeField] private CanvasGroup leaveConfirmCanvas;

		[Header("Audio Clip Variables")]
		[SerializeField] private AudioClip wrapClip;
		[SerializeField] private AudioClip proceedClip;
		[SerializeField] private AudioClip cancelClip;

		[SerializeField] private AudioClip gainExpClip;
		[SerializeField] private AudioClip gainLevelClip;
		[SerializeField] private AudioClip nomineeSlideInClip;
		[SerializeField] private AudioClip spotlightClip;

		private AudioSource _audio;

		[Header("Wrap Splash Variables")]
		[SerializeField] private CanvasGroup wrapContainerSection;
		[SerializeField] private CanvasGroup wrapSplashSection;

		[Header("MP Results Variables")]
		[SerializeField] private CanvasGroup resultsSection;
		[SerializeField] private CanvasGroup dataSection;

		[SerializeField] private Text levelNameText;

		[SerializeField] private Text timeText;

		[SerializeField] private CanvasGroup winnerSplashCanvas;
		[SerializeField] private Image winnerCharacterImage;

		[SerializeField] private CanvasGroup[] resultsSlideIns;
		[SerializeField] private Text[] playerNameTexts;
		[SerializeField] private Text[] playerNameDataTexts;
		[SerializeField] private Image[] playerIconImages;
		[SerializeField] private Image[] playerCharacterSprites;
		[SerializeField] private CanvasGroup[] playerDataSections;
		[SerializeField] private Text[] playerRecordingTexts;
		[SerializeField] private Text[] playerKillsTexts;
		[SerializeField] private Text[] playerDeathsTexts;
		[SerializeField] private Text[] playerKeyTexts;
		[SerializeField] private Text[] playerBottleTexts;
		[SerializeField] private Text[] playerChalkTexts;
		/// <summary>
		/// Base experience indexed by the local player's rank after sorting, where index 0 is the
		/// winner.
		/// </summary>
		[SerializeField] private int[] expBaseAmount;

		[SerializeField] private CanvasGroup expSection;
		[SerializeField] private Text[] expTexts;
		[SerializeField] private Image expBar;

		/// <summary>
		/// Parallel to resultsSlideIns; SetupResultsVariables fills it and the slide animation
		/// reads it.
		/// </summary>
		private RectTransform[] slideInRects;
		/// <summary>
		/// Number of party members shown, which bounds the slide loop so empty slots never move.
		/// </summary>
		private int showLength;
		private int expGain;
		/// <summary>
		/// Experience total read before the gain is added; the count-up animation starts from here.
		/// </summary>
		private int oldXP;

		[Header("Optimization Variables")]
		[SerializeField] private Image[] optimizedImages;
		/// <summary>
		/// Resources paths matched by index to optimizedImages.
		/// </summary>
		[SerializeField] private string[] optimizedImagesPath;

		/// <summary>
		/// Length in seconds of the splash fade, used for both fading in and fading out;
		/// wrapShowduration is how long the splash stays fully visible.
		/// </summary>
		private float wrapFadeSpeed = 1f;
		private float wrapShowduration = 3f;
		[SerializeField] private int expScoreModifier = 20;
		[SerializeField] private float expSpeeds = 1f;
		private float winnerFadeInSpeed = 0.25f;
		private float slideinSpeedMin = 0.1f;
		private float slideinSpeedMax = 1f;
	#endregion
	
	#region Functions
		/// <summary>
		/// Runs once and deactivates the object, so the panel stays hidden until ShowResultsScreen
		/// enables it; the canvas group and audio source are cached first because later calls use
		/// them.
		/// </summary>
		void Start()
		{
			_api = Singleton<DollhouseAPI>.Instance;

			if (versionText != null)
			{
				if (_api != null)
					versionText.text = "v." + _api.version;
				else
					versionText.text = "v.Alpha";
			}

			mainCanvas = GetComponent<CanvasGroup>();
			SetupAudio();

			gameObject.SetActive (false);
		}

		/// <summary>
		/// Resets every section before a new showing; any sequence still running from the last
		/// showing is stopped first so its coroutine cannot keep changing the alpha values being
		/// reset here.
		/// </summary>
		void Setup()
		{
			if (resultsSequenceIEnu != null)
			{
				StopCoroutine(resultsSequenceIEnu);
				resultsSequenceIEnu = null;
			}

			SetupWrapSplash();
			SetupResultsVariables();
			SetupLeaveConfirm();
			SetupButtons();
			InitializeOptimizedObjects();
		}

		/// <summary>
		/// Maps controller releases to buttons: cancel or sight swap backs out one level, closing
		/// the stats panel first, then an open leave prompt, and otherwise opening the leave
		/// prompt; use chalk toggles the stats panel.
		/// </summary>
		void Update()
		{
			if (gameObject.activeInHierarchy)
			{
				if (_api.playerActions.Cancel.WasReleased || _api.playerActions.SightSwap.WasReleased)
				{
					if (hideButton != null && hideButton.gameObject.activeInHierarchy)
						HideStatsButtonPressed();
					else if (quitConfirmButton.activeInHierarchy)
						LeaveScoreboardCancelled();
					else
						LeaveScoreboardRequested();
				}

				if (_api.playerActions.UseChalk.WasReleased)
				{
					if (showButton != null && showButton.gameObject.activeInHierarchy)
						ShowStatsButtonPressed();
					else if (hideButton != null && hideButton.gameObject.activeInHierarchy)
						HideStatsButtonPressed();
				}
			}
		}

		public void ShowResultsScreen()
		{
			// The object is activated before Setup because coroutines cannot start on an inactive
			// GameObject.
			gameObject.SetActive (true);
			_api.debug.Log("Setting up Scoreboard");
			Setup();

			if (mainCanvas != null)
			{
				mainCanvas.alpha = 1f;
				mainCanvas.interactable = true;
				mainCanvas.blocksRaycasts = true;
			}

			ShowResultsSequence();
		}

		public void HideResultsScreen()
		{
			StartCoroutine(_HideResultsScreen());
		}
		/// <summary>
		/// Polls every frame, and the panel stays visible until the game state is PlayingGame or
		/// InMPMenu.
		/// </summary>
		IEnumerator _HideResultsScreen()
		{
			while (_api.gameState != Dollhouse.GameState.PlayingGame && _api.gameState != Dollhouse.GameState.InMPMenu)
				yield return new WaitForEndOfFrame();

			if (mainCanvas != null)
			{
				mainCanvas.alpha = 0f;
				mainCanvas.interactable = false;
				mainCanvas.blocksRaycasts = false;
			}

			StopAudio();
			CleanupOptimizedObjects();
			// Deactivating the object also stops any coroutine still running on this behaviour.
			gameObject.SetActive (false);
		}

		void ShowResultsSequence()
		{
			if (resultsSequenceIEnu != null)
			{
				StopCoroutine(resultsSequenceIEnu);
			}

			resultsSequenceIEnu = _ShowResultsSequence();
			StartCoroutine(resultsSequenceIEnu);
		}
		IEnumerator _ShowResultsSequence()
		{
			if (wrapContainerSection != null)
			{
				wrapContainerSection.alpha = 1f;
				wrapContainerSection.interactable = true;
				wrapContainerSection.blocksRaycasts = true;
			}

			// Yielding the nested IEnumerator runs it to completion, so the results animation
			// starts only after the splash has faded out.
			yield return _WrapSectionEffect();

			if (wrapContainerSection != null)
			{
				wrapContainerSection.alpha = 0f;
				wrapContainerSection.interactable = false;
				wrapContainerSection.blocksRaycasts = false;
			}

			yield return _ResultsSectionEffect();
		}

		/// <summary>
		/// Hides every button while the sequence plays; _ResultsSectionEffect turns the show and
		/// quit buttons back on at its end.
		/// </summary>
		void SetupButtons()
		{
			if (showButton != null)
				showButton.gameObject.SetActive(false);

			if (hideButton != null)
				hideButton.gameObject.SetActive(false);

			if (quitButton != null)
				quitButton.gameObject.SetActive(false);

			if (defaultConfirmButton != null)
				defaultConfirmButton.gameObject.SetActive(false);
			if (quitConfirmButton != null)
				quitConfirmButton.gameObject.SetActive(false);
		}

		void SelectObject(Selectable target)
		{
			if (target != null)
			{
				StartCoroutine(_SelectObject(target));
			}
		}
		IEnumerator _SelectObject(Selectable target)
		{
			// The selection is cleared now and the target is chosen only after the frame ends, so
			// the input that caused the change is handled before the new selection takes effect.
			EventSystem.current.SetSelectedGameObject(null);
			yield return new WaitForEndOfFrame();
			target.Select();
		}

		/// <summary>
		/// Pointer-enter handler; the cast expects pointer event data, and only a Button on the
		/// exact object under the pointer is selected.
		/// </summary>
		public void SelectOnHover(BaseEventData input)
		{
			PointerEventData pointerData = (PointerEventData)input;
			Button target = pointerData.pointerEnter.GetComponent<Button>();
			if (target != null)
			{
				SelectObject(target);
			}
		}

		/// <summary>
		/// The show and hide buttons swap visibility, and Update reads which one is active to
		/// decide what a press does.
		/// </summary>
		public void ShowStatsButtonPressed()
		{
			if (dataSection != null)
			{
				dataSection.alpha = 1f;
				dataSection.interactable = true;
				dataSection.blocksRaycasts = true;
			}

			if (showButton != null)
				showButton.gameObject.SetActive(false);

			if (hideButton != null)
			{
				hideButton.gameObject.SetActive(true);
				SelectObject(hideButton);
			}

			PlayClip(proceedClip);
		}

		public void HideStatsButtonPressed()
		{
			if (dataSection != null)
			{
				dataSection.alpha = 0f;
				dataSection.interactable = false;
				dataSection.blocksRaycasts = false;
			}

			if (showButton != null)
			{
				showButton.gameObject.SetActive(true);
				SelectObject(showButton);
			}

			if (hideButton != null)
				hideButton.gameObject.SetActive(false);

			PlayClip(cancelClip);
		}

		public void LeaveScoreboardRequested()
		{
			if (leaveConfirmCanvas != null)
			{
				leaveConfirmCanvas.alpha = 1f;
				leaveConfirmCanvas.interactable = true;
				leaveConfirmCanvas.blocksRaycasts = true;
			}

			if (defaultConfirmButton != null)
			{
				defaultConfirmButton.gameObject.SetActive(true);
				SelectObject(defaultConfirmButton);
			}

			if (quitConfirmButton != null)
				quitConfirmButton.gameObject.SetActive(true);

			PlayClip(proceedClip);
		}
		/// <summary>
		/// Notifies the local player's menu handling with the InScoreboard state and raises the
		/// level quit event; this method does not hide the panel itself.
		/// </summary>
		public void LeaveScoreboardConfirmed()
		{
			_api.localPlayer.StopInGameMenu.Invoke(Dollhouse.GameState.InScoreboard);
			_api.LevelQuitEvent.Invoke();
			PlayClip(proceedClip);
		}
		/// <summary>
		/// Reverses LeaveScoreboardRequested and hands focus back to whichever stats button is
		/// visible.
		/// </summary>
		public void LeaveScoreboardCancelled()
		{
			if (leaveConfirmCanvas != null)
			{
				leaveConfirmCanvas.alpha = 0f;
				leaveConfirmCanvas.interactable = false;
				leaveConfirmCanvas.blocksRaycasts = false;
			}

			// Oh boy. Selection with cancel. Fun.
			if (showButton != null && showButton.gameObject.activeInHierarchy)
				SelectObject(showButton);
			else if (hideButton != null && hideButton.gameObject.activeInHierarchy)
				SelectObject(hideButton);

			if (defaultConfirmButton != null)
				defaultConfirmButton.gameObject.SetActive(false);
			if (quitConfirmButton != null)
				quitConfirmButton.gameObject.SetActive(false);

			PlayClip(cancelClip);
		}
		void SetupLeaveConfirm()
		{
			if (leaveConfirmCanvas != null)
			{
				leaveConfirmCanvas.alpha = 0f;
				leaveConfirmCanvas.interactable = false;
				leaveConfirmCanvas.blocksRaycasts = false;
			}
		}

		// Function to delegate Audio location.
		void SetupAudio()
		{
			_audio = GetComponent<AudioSource>();
			if (_audio != null)
			{
				_audio.playOnAwake = false;
				_audio.loop = false;
			}
		}
		/// <summary>
		/// PlayOneShot lets clips overlap on the one source; StopAudio cuts all of them together.
		/// </summary>
		void PlayClip(AudioClip clip)
		{
			// Redirecting to using Audio Source attached.
            if (_audio != null)
            {
                _audio.PlayOneShot(clip);
            }
		}
		void StopAudio()
		{
			if (_audio != null)
				_audio.Stop();
		}

		// SECTION: Wrap Section Functions
		void SetupWrapSplash()
		{
			if (wrapContainerSection != null)
			{
				wrapContainerSection.alpha = 0f;
				wrapContainerSection.interactable = false;
				wrapContainerSection.blocksRaycasts = false;
			}

			// Wrap Splash section is to be shown manually as this is for that dramatic effect
			if (wrapSplashSection != null)
			{
				wrapSplashSection.alpha = 0f;
				wrapSplashSection.interactable = false;
				wrapSplashSection.blocksRaycasts = false;
			}
		}
		/// <summary>
		/// The splash fades in over wrapFadeSpeed, holds for wrapShowduration and fades out, which
		/// takes about five seconds with the defaults. If wrapSplashSection is unassigned, the
		/// effect ends at once.
		/// </summary>
		IEnumerator _WrapSectionEffect()
		{
			if (wrapSplashSection != null)
			{
				wrapSplashSection.alpha = 0f;
				float timer = Time.time + wrapFadeSpeed;
				while (timer >= Time.time)
				{
					// ((Time.time + wrapFadeSpeed) - timer) equals the seconds elapsed since the
					// fade began, so dividing by wrapFadeSpeed gives progress from 0 to 1; half a
					// second into the default one-second fade gives 0.5.
					wrapSplashSection.alpha = Mathf.SmoothStep(0f, 1f, ((Time.time + wrapFadeSpeed) - timer) / wrapFadeSpeed);
					yield return new WaitForEndOfFrame();
				}
				// The loop can end on a frame just short of full progress, so alpha is snapped to
				// its final value.
				wrapSplashSection.alpha = 1f;

				// Play the clip and wait for the wrapSection display duration
				PlayClip(wrapClip);
				yield return new WaitForSeconds(wrapShowduration);

				// Perform a fadeout.
				timer = Time.time + wrapFadeSpeed;
				while (timer >= Time.time)
				{
					wrapSplashSection.alpha = Mathf.SmoothStep(1f, 0f, ((Time.time + wrapFadeSpeed) - timer) / wrapFadeSpeed);
					yield return new WaitForEndOfFrame();
				}
				wrapSplashSection.alpha = 0f;
			}
		}

		// SECTION: Results Section functions
		void SetupResultsVariables()
		{
			if (resultsSection != null)
			{
				resultsSection.alpha = 1f;
				resultsSection.interactable = true;
				resultsSection.blocksRaycasts = true;
			}
			if (dataSection != null)
			{
				dataSection.alpha = 0f;
				dataSection.interactable = false;
				dataSection.blocksRaycasts = false;
			}

			// SlideIns will be shown individually during this sequence
			slideInRects = new RectTransform[resultsSlideIns.Length];
			// Each slide-in is put back at x = 0, its on-screen place, and the animation later
			// moves it left by its own width; an object without a RectTransform falls back to
			// localPosition.
			for (int i = 0; i < resultsSlideIns.Length; i++)
			{
				slideInRects [i] = resultsSlideIns[i].GetComponent<RectTransform>();
				if (slideInRects [i] != null)
				{
					Vector2 localPos = slideInRects[i].anchoredPosition;
					localPos.x = 0f;
					slideInRects [i].anchoredPosition = localPos;
				}
				else
				{
					Vector3 localVecPos = resultsSlideIns [i].transform.localPosition;
					localVecPos.x = 0f;
					resultsSlideIns [i].transform.localPosition = localVecPos;
				}
			}

			if (levelNameText != null)
			{
				// The loop does not break, so if several map name entries share the theme, the
				// last one wins; the map's generation seed is passed to the name pick.
				for (int i = 0; i < _api.UI.mapNames.Length; i++)
				{
					if (_api.gameManager.versusLevelSettings.mapgenSettings.type == _api.UI.mapNames[i].theme)
					{
						LocalizationStringPair result = _api.UI.mapNames[i].GetRandomLocalStringPair(_api.mapgen.Settings.seed);
						levelNameText.text = _api.local.GetStringValue(result.localID);
						// An empty localized lookup falls back to the pair's own value text.
						if (levelNameText.text == string.Empty)
							levelNameText.text = result.value;
					}
				}
			}

			if (timeText != null)
			{
				timeText.text = string.Empty;
			}

			// One display entry is made per party member; members whose showFinal is false keep
			// default values, such as a score of 0 and no name, but still take a slot.
			List<PartyMemberInfo> partyInfoList = _api.multiplayer.GetPartyInfo();
			ResultsDisplayInfo[] showMemberInfo = new ResultsDisplayInfo[partyInfoList.Count];
			ResultsDisplayInfo localInfo = null;
			expGain = 0;

			for (int i = 0; i < showMemberInfo.Length; i++)
			{
				showMemberInfo [i] = new ResultsDisplayInfo();

				PartyMemberInfo curMem = partyInfoList [i];

				if (partyInfoList[i].showFinal)
                {
                	showMemberInfo[i].username = curMem.playerName;
					showMemberInfo[i].icon = curMem.playerIcon;
					showMemberInfo[i].score = _api.multiplayer.score(curMem);

					showMemberInfo[i].bottle = curMem.cachedBottles;
					showMemberInfo[i].chalk = curMem.cachedChalk;
					showMemberInfo[i].key = curMem.cachedKeys;
					showMemberInfo[i].clue = curMem.cachedClues;
					showMemberInfo[i].rec = curMem.cachedRecs;

					showMemberInfo[i].characterID = curMem.characterID;
					showMemberInfo[i].costumeID = curMem.costumeID;
					showMemberInfo[i].isManni = curMem.isManni;
					showMemberInfo[i].isLocal = curMem.isLocal;

					if (curMem.id == _api.multiplayer.GetLocalID())
					{
						// Experience is score times expScoreModifier plus a base amount chosen by
						// the member's rank after sorting. For example, a score of 3 with a
						// modifier of 20 and a base of 50 gives 110.
						// expBaseAmount must have at least as many entries as there are party
						// members.
						localInfo = showMemberInfo[i];
					}
                }
			}
			// Sorting happens before the experience calculation and before filling the slide-ins.
			// From here on, index 0 is the winner and the slide-in order matches the ranking.
			Array.Sort(showMemberInfo);
			// Array.IndexOf finds the local entry by reference after the sort, which gives its
			// rank; Array.Sort is not stable, so players tied on score may come out in either
			// order.
			if (localInfo != null)
				expGain = localInfo.score * expScoreModifier + expBaseAmount[Array.IndexOf(showMemberInfo, localInfo)];
			// oldXP must be read before AddToExp; reading it afterwards would make the count-up
			// start at the new total.
			oldXP = _api.statsManager.exp;
			_api.statsManager.AddToExp(expGain);

			if (expSection != null)
			{
				expSection.alpha = 0f;
				expSection.interactable = false;
				expSection.blocksRaycasts = false;
			}
			// The texts and bar are filled from the pre-gain total, showing where the count-up
			// starts; index 0 of the data appears plus one and plus two as the two level labels,
			// and indices 1 and 2 form the progress fraction.
			int[] expData = _api.statsManager.GetEXPData(oldXP);
			if (expTexts != null)
			{
				expTexts[0].text = "+" + expGain.ToString() + " " + _api.local.GetStringValue("exptext");
				expTexts[1].text = (expData[0] + 1).ToString();
				expTexts[2].text = (expData[0] + 2).ToString();
				expTexts[3].text = expData[1] + "/" + expData[2];
			}

			if (expBar != null)
			{
				expBar.fillAmount = (float)expData[1] / (float)expData[2];
			}

			showLength = showMemberInfo.Length;
			// Slots at or beyond the party size are hidden, and each per-slot array is checked
			// against its own length, so a shorter array simply leaves later slots unfilled.
			for (int i = 0; i < resultsSlideIns.Length; i++)
			{
				resultsSlideIns [i].interactable = false;
				resultsSlideIns [i].blocksRaycasts = false;
				if (i < showLength)
				{
					resultsSlideIns [i].alpha = 1f;
					if (i < playerNameTexts.Length)
						playerNameTexts [i].text = showMemberInfo [i].username;
					if (i < playerNameDataTexts.Length)
						playerNameDataTexts [i].text = showMemberInfo [i].username;

					if (i < playerIconImages.Length)
					{
						if (showMemberInfo [i].icon != null)
							playerIconImages [i].sprite = showMemberInfo [i].icon;
						else
							playerIconImages[i].sprite = _api.UI.mpMenu.defaultPlayerSprite;
					}
					if (i < playerCharacterSprites.Length)
					{
						// Entries marked isManni use entry 13 of playableCharacters instead of
						// their characterID.
						if (showMemberInfo[i].isManni)
							playerCharacterSprites [i].sprite = _api.upgradeData.playableCharacters [13].mpResultsBanner;
						else
							playerCharacterSprites [i].sprite = _api.upgradeData.playableCharacters[showMemberInfo[i].characterID].mpResultsBanner;
					}

					if (i < playerDataSections.Length)
						playerDataSections [i].alpha = 1f;

					if (i < playerRecordingTexts.Length)
					{
						playerRecordingTexts [i].text = showMemberInfo [i].rec.ToString();
					}
					if (i < playerKillsTexts.Length)
					{
						playerKillsTexts [i].text = string.Empty;
					}
					if (i < playerDeathsTexts.Length)
					{
						playerDeathsTexts [i].text = string.Empty;
					}
					if (i < playerKeyTexts.Length)
					{
						playerKeyTexts [i].text = showMemberInfo [i].key.ToString();
					}
					if (i < playerBottleTexts.Length)
					{
						playerBottleTexts [i].text = showMemberInfo [i].bottle.ToString();
					}
					if (i < playerChalkTexts.Length)
					{
						playerChalkTexts [i].text = showMemberInfo [i].chalk.ToString();
					}
				}
				else
				{
					resultsSlideIns [i].alpha = 0f;

					if (i < playerDataSections.Length)
						playerDataSections [i].alpha = 0f;
				}
			}

			// After sorting, index 0 holds the highest score, so the winner art comes from that
			// entry, using the same isManni rule as the banners plus the costume's outfit splash.
			if (winnerCharacterImage != null)
			{
				if (showMemberInfo[0].isManni)
					winnerCharacterImage.sprite = _api.upgradeData.playableCharacters [13].outfits[showMemberInfo[0].costumeID].outfitSplash;
				else
					winnerCharacterImage.sprite = _api.upgradeData.playableCharacters[showMemberInfo[0].characterID].outfits[showMemberInfo[0].costumeID].outfitSplash;
			}

			if (winnerSplashCanvas != null)
			{
				winnerSplashCanvas.alpha = 0f;
				winnerSplashCanvas.interactable = false;
				winnerSplashCanvas.blocksRaycasts = false;
			}
		}
		/// <summary>
		/// Panels slide out in reverse rank order, then the winner splash fades in, and after a
		/// two-second pause the experience section fades in and counts up; only then do the show
		/// and quit buttons appear.
		/// </summary>
		IEnumerator _ResultsSectionEffect()
		{
			if (resultsSection != null)
			{
				resultsSection.alpha = 1f;
				resultsSection.interactable = true;
				resultsSection.blocksRaycasts = true;
			}

			// From the last showMember backwards, slide the info in.
			for (int i = showLength - 1; i >= 0; i--)
			{
				// The duration runs from slideinSpeedMax at index 0 to slideinSpeedMin at the last
				// slot. With four slots, index 3 takes 0.1 s, while index 1 has t = 1/3 and a
				// SmoothStep weight of 0.259, so it takes about 0.77 s; the winner at index 0
				// takes 1 s.
				float slideInSpeed = Mathf.SmoothStep(slideinSpeedMax, slideinSpeedMin, (float)i / ((float)slideInRects.Length - 1f));
				float timer = Time.time + slideInSpeed;

				Vector2 tv2 = slideInRects [i].anchoredPosition;
				if (nomineeSlideInClip != null)
					PlayClip(nomineeSlideInClip);
				while (timer >= Time.time)
				{
					tv2.x = Mathf.SmoothStep(0f, -slideInRects [i].sizeDelta.x, ((Time.time + slideInSpeed) - timer) / slideInSpeed);
					slideInRects [i].anchoredPosition = tv2;

					yield return new WaitForEndOfFrame();
				}
				tv2.x = -slideInRects [i].sizeDelta.x;
				slideInRects [i].anchoredPosition = tv2;
			}
			// Cuts any slide-in clips still playing before the spotlight clip starts.
			StopAudio();

			// Time for the huge reveal. Hope everyone already knows who won.
			if (spotlightClip != null)
				PlayClip(spotlightClip);
			if (winnerSplashCanvas != null)
			{
				float timer = Time.time + winnerFadeInSpeed;
				while (timer >= Time.time)
				{
					winnerSplashCanvas.alpha = Mathf.SmoothStep(0f, 1f, ((Time.time + winnerFadeInSpeed) - timer) / winnerFadeInSpeed);
					yield return new WaitForEndOfFrame();
				}
				winnerSplashCanvas.alpha = 1f;
			}
			// This stop comes right after the quarter-second fade, so the spotlight clip is cut
			// after about that long.
			StopAudio();

			yield return new WaitForSeconds(2f);

			float duration = 0.2f;
			float timer2 = Time.time + duration;
			while (timer2 >= Time.time)
			{
				expSection.alpha = Mathf.SmoothStep(0f, 1f, ((Time.time + duration) - timer2) / duration);
				yield return new WaitForEndOfFrame();
			}
			expSection.alpha = 1f;

			int curExp = oldXP;
			int targetExp = expGain + oldXP;
			int[] expData = _api.statsManager.GetEXPData(curExp);

			int curLevel = _api.statsManager.GetEXPData(curExp)[0];

			// Each frame adds the gain times the frame time, at least 1, so the count takes about
			// one second whatever its size. For example, a gain of 110 at 60 frames per second
			// adds round(1.83) = 2 per frame and takes about 55 frames. The minimum of 1 keeps
			// small gains moving when the product rounds to 0.
			while (curExp < targetExp)
			{
				expData = _api.statsManager.GetEXPData(curExp);
				expBar.fillAmount = (float)expData[1] / (float)expData[2];
				expTexts[3].text = expData[1] + "/" + expData[2];

				// A change in index 0 of the data means a level was crossed, so the level labels
				// move up and the level clip plays instead of the per-frame gain clip.
				if (curLevel != expData[0])
				{
					curLevel = expData[0];
					expTexts[1].text = "" + (expData[0] + 1);
					expTexts[2].text = "" + (expData[0] + 2);
					PlayClip(gainLevelClip);
				} else
				{
					PlayClip(gainExpClip);
				}

				yield return new WaitForEndOfFrame();
				curExp += Mathf.Max(1, Mathf.RoundToInt(Time.deltaTime * expGain));
			}
			// curExp can overshoot the target by up to one step, so the final state is read from
			// targetExp itself.
			expData = _api.statsManager.GetEXPData(targetExp);
			expBar.fillAmount = (float)expData[1] / (float)expData[2];
			expTexts[3].text = expData[1] + "/" + expData[2];

			if (showButton != null)
			{
				showButton.gameObject.SetActive(true);
				SelectObject(showButton);
			}
			if (quitButton != null)
				quitButton.gameObject.SetActive(true);
		}

		// Optimization
		void InitializeOptimizedObjects()
		{
			// Loads a sprite only into images that have none and have a non-empty path; paths are
			// read by the same index, so optimizedImagesPath needs at least as many entries.
			for (int i = 0; i < optimizedImages.Length; i++)
			{
				if (optimizedImages[i] != null && optimizedImages[i].sprite == null && optimizedImagesPath[i] != string.Empty)
				{
					optimizedImages[i].sprite = Resources.Load<Sprite>(optimizedImagesPath[i]);
				}
			}
		}
		/// <summary>
		/// Sprite references are dropped first so Resources.UnloadUnusedAssets can free textures no
		/// longer in use; on the next showing, InitializeOptimizedObjects reloads them because
		/// those images are now empty.
		/// </summary>
		void CleanupOptimizedObjects()
		{
			if (winnerCharacterImage != null)
            {
				winnerCharacterImage.sprite = null;
            }

			for (int i = 0; i < optimizedImages.Length; i++)
			{
				if (optimizedImages[i] != null && optimizedImages[i].sprite != null)
				{
					optimizedImages[i].sprite = null;
				}
			}

			Resources.UnloadUnusedAssets();
		}
	#endregion
}

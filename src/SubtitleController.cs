/*
 * Loads a table of voice clips and a table of timed subtitle lines from text resources, joins them
 * by clip ID, and plays the clips through one AudioSource while showing the subtitle line whose
 * time window covers the current playback time. Clips wait in a linked-list queue that a single
 * coroutine drains. Each frame, Update mirrors the player's pause state, clears finished clips and
 * refreshes the subtitle text. A second path plays grouped recordings from the
 * AudioEffectDataGroup reached through the API's UI: a chain of coroutines slides a panel open,
 * plays an opening sting, queues the recording, plays a closing sting and slides the panel shut.
 * Reset must run first, since it registers this instance with the API and builds the tables every
 * later call reads.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The LocalizationAPI on the same object supplies subtitle text, speaker names and fonts, and
/// Reset starts it before any lookup is made.
/// </summary>
[RequireComponent (typeof(LocalizationAPI))]
public class SubtitleController : MonoBehaviour {
	/// <summary>
	/// The two folder values are joined to Application.dataPath by SetupAudioMappingFile, while the
	/// "Files/..." values are Resources.Load paths and so carry no extension.
	/// </summary>
	private string audioResourcesLocation = "/DollhouseAssets/Resources/";
	private string audioFolderLocation = "Dialoog";
	private string audioMappingResourcesLocation = "/Localization/Resources/";
	private string audioMappingFileLocation = "Files/audio_mapping";
	private string subtitleFile = "Files/subtitles";

	private Canvas rootCanvas;
	[SerializeField] private CanvasGroup audioHUDCanvas;

	/// <summary>
	/// Copy of Time.time taken at the start of each Update; the panel animations measure their
	/// progress against it, so they only advance while Update runs.
	/// </summary>
	private float masterTimer = 0;

	[SerializeField] private bool t_debug = false;

	/// <summary>
	/// One playable recording. audioID lists the clips to queue in order, and InitializeTargetList
	/// fills audioEntry at the same indexes, leaving a slot null where the ID is empty; picture and
	/// name are copied from the owning list's splash sprite and name ID rather than set per item.
	/// </summary>
	[Serializable]
	public class AudioEffectInfo{
		public string id;
		public AudioDisplayType type;

		public string[] audioID;
		[HideInInspector] public AudioEntry[] audioEntry;

		[HideInInspector] public Sprite 	picture;
		[HideInInspector] public string 	name;

		/// <summary>
		/// When multiVocal is set, vocalsPortrait and vocalNames are indexed by the position of the
		/// clip now playing, so each needs one element per audioID entry that should switch the
		/// portrait.
		/// </summary>
		public Boolean multiVocal;
		public Sprite[] vocalsPortrait;
		public string[] vocalNames;

		// Try to only have 2 vocals
	}

	[Serializable]
	public class AudioEffectDataGroup{
		public AudioEffectInfo[] ivy;
		public AudioEffectInfo[] evelyn;
		public AudioEffectInfo[] dahlia;
		public AudioEffectInfo[] alice;
		public AudioEffectInfo[] emilyKid;
		public AudioEffectInfo[] emilyAdult;
		public AudioEffectInfo[] emilyInjured;
		public AudioEffectInfo[] emilyOld;
		public AudioEffectInfo[] katherine;
		public AudioEffectInfo[] rose;
		public AudioEffectInfo[] vesper;
		public AudioEffectInfo[] marie;

		public Sprite splashIvy;
		public Sprite splashEvelyn;
		public Sprite splashDahlia;
		public Sprite splashAlice;
		public Sprite splashEmilyKid;
		public Sprite splashEmilyAdult;
		public Sprite splashEmilyInjured;
		public Sprite splashEmilyOld;
		public Sprite splashKatherine;
		public Sprite splashRose;
		public Sprite splashVesper;
		public Sprite splashMarie;

		public string nameIDIvy;
		public string nameIDEvelyn;
		public string nameIDDahlia;
		public string nameIDAlice;
		public string nameIDEmilyKid;
		public string nameIDEmilyAdult;
		public string nameIDEmilyInjured;
		public string nameIDEmilyOld;
		public string nameIDKatherine;
		public string nameIDRose;
		public string nameIDVesper;
		public string nameIDMarie;

		/// <summary>
		/// Must run after the audio table is loaded, because each lookup goes through the API's
		/// subtitles instance; AudioEffectSetup calls it at the end of Reset.
		/// </summary>
		public void InitializeAllAudio(){
			InitializeTargetList(ivy,			splashIvy, 			nameIDIvy);
			InitializeTargetList(evelyn,		splashEvelyn, 		nameIDEvelyn);
			InitializeTargetList(dahlia,		splashDahlia, 		nameIDDahlia);
			InitializeTargetList(alice,			splashAlice, 		nameIDAlice);
			InitializeTargetList(emilyKid,		splashEmilyKid, 	nameIDEmilyKid);
			InitializeTargetList(emilyAdult,	splashEmilyAdult, 	nameIDEmilyAdult);
			InitializeTargetList(emilyInjured,	splashEmilyInjured, nameIDEmilyInjured);
			InitializeTargetList(emilyOld,		splashEmilyOld, 	nameIDEmilyOld);
			InitializeTargetList(katherine,		splashKatherine, 	nameIDKatherine);
			InitializeTargetList(rose,			splashRose, 		nameIDRose);
			InitializeTargetList(vesper,		splashVesper, 		nameIDVesper);
			InitializeTargetList(marie,			splashMarie, 		nameIDMarie);
		}

		private void InitializeTargetList(AudioEffectInfo[] targetList, Sprite targetSprite, String localID){
			// Each audio ID is resolved through FindAudioFromID on the registered controller. An
			// item with no IDs keeps whatever audioEntry it already had, but still receives the
			// sprite and name.
			DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
			for(int i = 0; i < targetList.Length; i++){
				if(targetList[i].audioID.Length > 0){
					targetList[i].audioEntry = new AudioEntry[targetList[i].audioID.Length];
					for(int n = 0; n < targetList[i].audioID.Length; n++){
						if(targetList[i].audioID[n].Length > 0){
							targetList[i].audioEntry[n] = api.subtitles.FindAudioFromID(targetList[i].audioID[n]);
						}
					}
				}
				targetList[i].picture = targetSprite;
				targetList[i].name = localID;
			}
		}

		public void CleanupAllAudio(){
			CleanupTargetList(ivy);
			CleanupTargetList(evelyn);
			CleanupTargetList(dahlia);
			CleanupTargetList(alice);
			CleanupTargetList(emilyKid);
			CleanupTargetList(emilyAdult);
			CleanupTargetList(emilyInjured);
			CleanupTargetList(emilyOld);
			CleanupTargetList(katherine);
			CleanupTargetList(rose);
			CleanupTargetList(vesper);
			CleanupTargetList(marie);
		}

		/// <summary>
		/// Unloads each resolved entry's audio but keeps the audioEntry arrays and their links in
		/// place, so no new lookup is needed before the next play.
		/// </summary>
		private void CleanupTargetList(AudioEffectInfo[] targetList){
			for(int i = 0; i < targetList.Length; i++){
				if(targetList[i].audioEntry != null){
					for(int n = 0; n < targetList[i].audioEntry.Length; n++){
						if(targetList[i].audioEntry[n] != null){
							targetList[i].audioEntry[n].UnloadAudio();
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks the lists in the fixed order of the chain below and stops at the first ID match,
		/// so if two lists share an ID the earlier list wins; returns null when no list matches.
		/// </summary>
		public AudioEffectInfo FindAudio(String target){
			AudioEffectInfo tAudio = null;
			if(tAudio == null){ tAudio = SearchTargetList(ivy, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(evelyn, target);}
			if(tAudio == null){ tAudio = SearchTargetList(dahlia, target);}
			if(tAudio == null){ tAudio = SearchTargetList(alice, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(emilyKid, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(emilyAdult, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(emilyInjured, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(emilyOld, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(katherine, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(rose, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(vesper, target);	}
			if(tAudio == null){ tAudio = SearchTargetList(marie, target);	}
			return tAudio;
		}

		/// <summary>
		/// Linear scan comparing IDs with string equality, so case and whitespace must match
		/// exactly.
		/// </summary>
		private AudioEffectInfo SearchTargetList(AudioEffectInfo[] targetList, string targetID){
			for(int i = 0; i < targetList.Length; i++){
				if(targetList[i].id == targetID){
					return targetList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Sorts each list in place by id with String.Compare, which follows the current culture's
		/// ordering.
		/// </summary>
		public void SortAudioEffectInfos(){
			Array.Sort(ivy, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(evelyn, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(dahlia, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(alice, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(emilyKid, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(emilyAdult, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(emilyInjured, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(emilyOld, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(katherine, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(rose, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(vesper, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
			Array.Sort(marie, delegate(AudioEffectInfo x, AudioEffectInfo y) { return String.Compare(x.id, y.id); });
		}
	}

	/// <summary>
	/// Chooses the look of the panel and which opening and closing clips wrap the recording.
	/// </summary>
	public enum AudioDisplayType{
		AUDIO_CLIP, RADIO
	}

	private DollhouseAPI _api;

	[Header("SubtitleAPI Section")]
	private LocalizationAPI _local;
	[SerializeField] private List<AudioEntry> audioDictionary;
	/// <summary>
	/// Subtitle lines grouped by clip ID in file order; after LinkSubtitleToAudio the same list
	/// objects are held by AudioEntry.subtitles.
	/// </summary>
	private Dictionary<string, List<SubtitleEntry>> subtitleDictionary;
	/// <summary>
	/// Inspector toggle: setting it true makes the next Update print one consistency report and
	/// then clears it.
	/// </summary>
	[SerializeField] private Boolean audioMappingLookup;

	/// <summary>
	/// Handle of the running queue coroutine. Null means no tracker is running, which
	/// StartQueueAudioTracker, IsDonePlayingAudio and AudioEffectAnimateDuration all rely on.
	/// </summary>
	private IEnumerator audioClipTrackerIEnu = null;

	private LinkedList<AudioEntry> audioQueue;
	/// <summary>
	/// curClip is the entry now playing from the queue; prevClip is the entry whose subtitle is on
	/// screen, and SubtitleChecker uses the pair to drop a line when the clip changes.
	/// </summary>
	private AudioEntry curClip;
	/// <summary>
	/// Records whether this controller has paused the source for the game's pause, so Update pauses
	/// and resumes it only once per change.
	/// </summary>
	[SerializeField] private bool isPaused = false;

	/// <summary>
	/// Font sizes indexed by the "SubtitleSize" player preference.
	/// </summary>
	[SerializeField] private int[] fontSizes;
	
	[Header("Subtitle Variables")]
	[SerializeField] private CanvasGroup subtitleSection;
	[SerializeField] private Text subtitleText;
	private SubtitleEntry curSubEntry;
	private AudioEntry prevClip;

	[Header("Audio Effect Variables")]
	public CanvasGroup audioEffectSection;
	public AudioSource audioEffectSource;
	public RectTransform audioEffectWrapper;
	public RectTransform audioEffectOffset;
	public RectTransform audioEffectBackRect;
	public Image audioEffectBackImage;
	public Image audioEffectPortImage;
	public Image audioEffectFrontImage;
	public CanvasGroup audioEffectClipSection;
	public CanvasGroup audioEffectRadioSection;
	public Image[] audioEffectRotatingImages;
	public Sprite audioEffectClipFrontSprite;
	public Sprite audioEffectRadioFrontSprite;

	[HideInInspector] public string audioEffectClipFrontSpritePath = "";
	[HideInInspector] public string audioEffectRadioFrontSpritePath = "";
	public AudioClip recordingOpeningClip;
	public AudioClip recordingClosingClip;
	[HideInInspector] public string recordingOpeningClipPath;
	[HideInInspector] public string recordingClosingClipPath;
	public AudioClip radioOpeningClip;
	public AudioClip radioClosingClip;
	[HideInInspector] public string radioOpeningClipPath;
	[HideInInspector] public string radioClosingClipPath;

	public Text speakerNameText;
	
	/// <summary>
	/// The recording the panel is showing. It is set by PlayWithAudioEffectWithDelay and cleared
	/// when the close animation ends, which is what AudioEffectsActive reports.
	/// </summary>
	private AudioEffectInfo targetAudio = null;

	/// <summary>
	/// spinnerSpeed is in degrees per second, audioEffectOpenPos is the x position the back rect
	/// slides to, and audioEffectTransitionDuration is the length of each slide in seconds.
	/// </summary>
	public float spinnerSpeed = 180;
	public float audioEffectOpenPos = 115;
	public float audioEffectTransitionDuration = 1;
	/// <summary>
	/// audioEffectIEnu always points at whichever stage of the open, play and close chain is
	/// running, and is null once the panel has closed.
	/// </summary>
	private IEnumerator audioEffectIEnu = null;
	private IEnumerator spinnerIEnu = null;

	/// <summary>
	/// Sets everything up in dependency order: it registers with the API first so recording lookups
	/// reach this instance, starts localization before subtitles are resolved, loads the audio
	/// table before linking subtitles to it, and only then builds the recording data in
	/// AudioEffectSetup. Calling it again reloads all tables and stops the queue and panel
	/// coroutines.
	/// </summary>
	public void Reset () {
		_api = Singleton<DollhouseAPI>.Instance;
		_api.subtitles = this;
		rootCanvas = audioHUDCanvas.GetComponent<Canvas>();
		if(audioEffectSource == null){
			audioEffectSource = GetComponentInChildren<AudioSource>();
		}
		// The pause hooks hide the panel while the game is paused and show it again on resume. A
		// missing local player makes this throw, and the catch then leaves the hooks unregistered.
		try{
			_api.localPlayer.GamePause 		+= HideAudioEffectSection;
			_api.localPlayer.GameUnpause 	+= ShowAudioEffectSection;
		} catch(Exception e){}

		if(_local == null){
			_local = GetComponent<LocalizationAPI>();
		}
		_local.StartLocalizationAPI();

		// The HUD canvas stays visible but never takes clicks or input.
		if(audioHUDCanvas != null){
			audioHUDCanvas.alpha = 1;
			audioHUDCanvas.blocksRaycasts = false;
			audioHUDCanvas.interactable = false;
		}
		ResetHelperVariables();
		ReadAudioFolder();
		ReadSubtitleFile();
		LinkSubtitleToAudio();

		SubtitleSectionSetup();
		AudioEffectSetup();

		UpdateFontSize();
	}

	/// <summary>
	/// Stores the resource path of each assigned sprite and clip, as returned by
	/// Helpers.GetResourcePath, into the matching hidden path field and logs it; an unassigned
	/// asset leaves its path field unchanged.
	/// </summary>
	public void SVTTRSCFVD(){
		String resourcePath;
		Debug.Log("Converting to string");
		if(audioEffectClipFrontSprite != null){
			resourcePath = Helpers.GetResourcePath(audioEffectClipFrontSprite);
			audioEffectClipFrontSpritePath = resourcePath;
			Debug.Log(resourcePath);
		}
		if(audioEffectRadioFrontSprite != null){
			resourcePath = Helpers.GetResourcePath(audioEffectRadioFrontSprite);
			audioEffectRadioFrontSpritePath = resourcePath;
			Debug.Log(resourcePath);
		}
		if(recordingOpeningClip != null){
			resourcePath = Helpers.GetResourcePath(recordingOpeningClip);
			recordingOpeningClipPath = resourcePath;
			Debug.Log(resourcePath);
		}
		if(recordingClosingClip != null){
			resourcePath = Helpers.GetResourcePath(recordingClosingClip);
			recordingClosingClipPath = resourcePath;
			Debug.Log(resourcePath);
		}
		if(radioOpeningClip != null){
			resourcePath = Helpers.GetResourcePath(radioOpeningClip);
			radioOpeningClipPath = resourcePath;
			Debug.Log(resourcePath);
		}
		if(radioClosingClip != null){
			resourcePath = Helpers.GetResourcePath(radioClosingClip);
			radioClosingClipPath = resourcePath;
			Debug.Log(resourcePath);
		}
	}

	void Start () {
		// Any extra instance destroys its own object and skips setup.
		if(FindObjectsOfType<SubtitleController>().Length > 1){
			Destroy(this.gameObject);	
			return;
		}
		Reset();
	}

	void Update() {
		masterTimer = Time.time;
		// Only while global pausing is on: a change in the player's pause flag pauses or resumes
		// the source once, and isPaused records which state it is in.
		if(_api.localPlayer != null && _api.enableGlobalPausing){
			if(_api.localPlayer.paused == true && isPaused == false){
				isPaused = true;
				audioEffectSource.Pause();
			} else if(_api.localPlayer.paused == false && isPaused == true){
				isPaused = false;
				audioEffectSource.UnPause();
			}
		}
		// Order matters. AudioEffectUpdate clears a clip that has reached its end before
		// SubtitleChecker runs, so a finished clip's last line is hidden in the same frame.
		AudioEffectUpdate();
		SubtitleChecker();

		SubtitleDictionaryCheckup();
	}

	// Debug tool Code
	// Meant to double check if the naming of the subtitles file match this, for debugging purposes
	private void SubtitleDictionaryCheckup(){
		// The flag is cleared first so the report prints once per toggle. An entry's subtitles are
		// null when no subtitle line used its ID, and a line's text is null or empty when
		// localization returned nothing for its key.
		if(audioMappingLookup){
			audioMappingLookup = false;
			Debug.Log("===============");
			if(audioDictionary == null){
				Debug.Log("Audio dictionary not formed");
			} else if(audioDictionary.Count == 0){
				Debug.Log("Audio dictionary zero sized list");
			} else{
				Debug.Log("Audio dictionary comparison begins");
				for(int i = 0; i < audioDictionary.Count; i++){
					if(audioDictionary[i].subtitles == null){
						Debug.Log("[" + audioDictionary[i].id + "] subtitles not initialized");
					} else if(audioDictionary[i].subtitles.Count == 0){
						Debug.Log("[" + audioDictionary[i].id + "] subtitles are missing");
					} else{
						for(int n = 0; n < audioDictionary[i].subtitles.Count; n++){
							if(audioDictionary[i].subtitles[n].subtitle == null){
								Debug.Log("[" + audioDictionary[i].id + "] <" + audioDictionary[i].subtitles[n].localID + "> not found");
							} else if(audioDictionary[i].subtitles[n].subtitle.Length == 0){
								Debug.Log("[" + audioDictionary[i].id + "] <" + audioDictionary[i].subtitles[n].localID + "> empty");
							}
						}
					}
				}
			}
			Debug.Log("===============");
		}
	}

	/// <summary>
	/// Rebuilds the mapping file that ReadAudioFolder loads. It walks the dialogue folder breadth
	/// first: dirsToCheck grows while it is being iterated, so each subfolder found is visited
	/// later in the same loop.
	/// </summary>
	public void SetupAudioMappingFile(){
		if (Directory.Exists(Application.dataPath + audioResourcesLocation + audioFolderLocation)){
			try{
				String[] dirs = null;
				
				List<String> files = new List<String>();
				List<String> dirsToCheck = new List<String>();
				List<String> audioFileList = new List<String>();
				
				dirsToCheck.Add(Application.dataPath + audioResourcesLocation + audioFolderLocation);
				for(int i = 0; i < dirsToCheck.Count; i++){
					dirs = Directory.GetDirectories(dirsToCheck[i]);
					foreach(String dir in dirs){
						dirsToCheck.Add(dir);
					}
					dirs = Directory.GetFiles(dirsToCheck[i]);
					foreach(String dir in dirs){
						files.Add(dir);
					}
				}

				// Keeps the path after the Resources folder and cuts four characters for the
				// extension. For example, ".../DollhouseAssets/Resources/Dialoog/a/b.wav" becomes
				// the line "b;Dialoog/a/b", a path that Resources.Load accepts.
				int cutoutLength = Application.dataPath.Length + audioResourcesLocation.Length;
				foreach(String fileEntry in files){
					switch(Path.GetExtension(fileEntry)){
						case ".wav":
						case ".ogg":
						case ".mp3":
						audioFileList.Add(Path.GetFileNameWithoutExtension(fileEntry) + ";" + fileEntry.Substring(cutoutLength, fileEntry.Length - cutoutLength - 4));
						break;
					}
				}
				
				String[] subtitleLines = audioFileList.ToArray();
				// The file is overwritten as a whole, and any exception from the folder walk or
				// the write is reduced to one log line.
				File.WriteAllLines(Application.dataPath + audioMappingResourcesLocation + audioMappingFileLocation + ".txt", subtitleLines);

				Debug.Log("Audio Mapping File Saved");
			}catch{
				Debug.Log("Audio Mapping Error");
			}
		}
		
	}

	/// <summary>
	/// Rebuilds the audio table from lines of the form "id;path". A missing resource leaves the
	/// table empty, and the list object is cleared rather than replaced.
	/// </summary>
	private void ReadAudioFolder(){
		if(audioDictionary == null){
			audioDictionary = new List<AudioEntry>();
		} else{
			audioDictionary.Clear();
		}
		TextAsset tt = Resources.Load<TextAsset>(audioMappingFileLocation);
		
		if(tt != null){
			String[] lines = tt.text.Split('\n');
			for(int i = 0; i < lines.Length; i++){
				// Trimming removes the carriage return of CRLF files and stray spaces, so IDs and
				// paths compare exactly.
				lines[i] = lines[i].Trim();
			}

			String[] splits;
			AudioEntry workEntry = null;
			
			for(int i = 0; i < lines.Length; i++){
				splits = lines[i].Split(';');
				// Lines with no ';' or with more than one, including blank lines, are skipped.
				if(splits.Length == 2){
					workEntry = new AudioEntry();
					workEntry.id = splits[0];
					workEntry.audioPath = splits[1];
					audioDictionary.Add(workEntry);
				}
			}
		}
		// The table is sorted only when t_debug is set; otherwise file order is kept, and when IDs
		// repeat FindAudioFromID returns the last match in that order.
		if(t_debug){
			audioDictionary.Sort(AudioEntrySorting);
		}
	}

	private int AudioEntrySorting(AudioEntry x, AudioEntry y){
		return x.id.CompareTo(y.id);
	}

	/// <summary>
	/// Each usable line is "id,start,end,localID", with times in seconds parsed using the invariant
	/// culture, so "clip01,0.5,2.25,SUB_01" adds a 0.5 to 2.25 window to clip01's list. Lines with
	/// fewer than four fields, an empty ID or key, or unparsable times are skipped, and fields
	/// after the fourth are ignored.
	/// </summary>
	private void ReadSubtitleFile(){
		if(subtitleFile.Length > 0){
			if(subtitleDictionary == null){
				subtitleDictionary = new Dictionary<string, List<SubtitleEntry>>();
			}
			subtitleDictionary.Clear();

			TextAsset tassett = Resources.Load<TextAsset>(subtitleFile);
			
			if(tassett != null){
				try{
					String[] lines = tassett.text.Split('\n');
					String lineWork;
					String[] splits;
					SubtitleEntry workEntry = null;
					float workPar1 = 0;
					float workPar2 = 0;
					for(int i = 0; i < lines.Length; i++){
						lineWork = lines[i].Trim();
						splits = lineWork.Split(',');
						if(splits.Length >= 4 && splits[0].Length > 0 && float.TryParse(splits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out workPar1) && float.TryParse(splits[2], NumberStyles.Float, CultureInfo.InvariantCulture, out workPar2) && splits[3].Length > 0){
							workEntry = new SubtitleEntry();
							workEntry.id = splits[0];
							workEntry.startTime = workPar1;
							workEntry.endTime = workPar2;
							workEntry.localID = splits[3];
							if(!subtitleDictionary.ContainsKey(workEntry.id)){
								subtitleDictionary.Add(workEntry.id, new List<SubtitleEntry>());
							}
							subtitleDictionary[workEntry.id].Add(workEntry);
						}
					}
					// The text asset is released once every line is parsed; if parsing throws, the
					// entries read so far stay in the dictionary.
					Resources.UnloadAsset(tassett);
				} catch{
					Debug.Log("Subtitle file error");
				}
			}
		}
	}

	/// <summary>
	/// Comparison that orders two subtitle lines by id using string.CompareTo.
	/// </summary>
	private int TC(SubtitleEntry a, SubtitleEntry b){
		return a.id.CompareTo(b.id);
	}

	/// <summary>
	/// Attaches to each audio entry the subtitle list with the same ID and caches each line's
	/// localized text, with an empty default; entries with no lines get null. Because the list
	/// objects are shared, this also fills the dictionary's entries.
	/// </summary>
	private void LinkSubtitleToAudio(){
		if(subtitleDictionary != null && audioDictionary != null){
			for(int i = 0; i < audioDictionary.Count; i++){
				audioDictionary[i].subtitles = GetSubtitleEntries(audioDictionary[i].id);
				if(audioDictionary[i].subtitles != null){
					for(int n = 0; n < audioDictionary[i].subtitles.Count; n++){
						audioDictionary[i].subtitles[n].subtitle = _local.GetStringValue(audioDictionary[i].subtitles[n].localID, String.Empty);
					}
				}
			}
		}
	}

	/// <summary>
	/// Stops the queue tracker and replaces the queue with an empty one; the panel coroutines are
	/// stopped separately in AudioEffectSetup.
	/// </summary>
	private void ResetHelperVariables(){
		if(audioClipTrackerIEnu != null){
			StopCoroutine(audioClipTrackerIEnu);
			audioClipTrackerIEnu = null;
		}
		audioQueue = new LinkedList<AudioEntry>();
		isPaused = false;
	}

	// Getter Methods ==========
	public List<SubtitleEntry> GetSubtitleEntries(string id){
		if(subtitleDictionary.ContainsKey(id)){
			return subtitleDictionary[id];
		}
		return null;
	}

	/// <summary>
	/// Linear scan with no early exit, so with duplicate IDs the last entry wins. A miss returns
	/// null and logs a warning unless the localization component suppresses warnings.
	/// </summary>
	public AudioEntry FindAudioFromID(string id){
		AudioEntry returnAudio = null;
		for(int i = 0; i < audioDictionary.Count; i++){
			if(audioDictionary[i].id == id){
				returnAudio = audioDictionary[i];
			}
		}
		if(returnAudio == null && !_local.ignoreLocalizationWarnings){
			Debug.LogWarning("Missing audio ID: " + id);
		} 
		return returnAudio;
	}

	/// Making the load and unload more open and aware to outside input
	public void LoadAudio(string id){
		// For an unknown ID, this and CleanUpAudio do nothing beyond the warning from
		// FindAudioFromID.
		AudioEntry workEntry = FindAudioFromID(id);
		if(workEntry != null){
			workEntry.LoadAudio();
		}
	}

	public void CleanUpAudio(string id){
		AudioEntry workEntry = FindAudioFromID(id);
		if(workEntry != null){
			workEntry.UnloadAudio();
		}
	}

	/// <summary>
	/// Unloads every entry's clip, whether or not it is playing or queued.
	/// </summary>
	public void UnloadAllAudio(){
		for(int i = 0; i < audioDictionary.Count; i++){
			audioDictionary[i].UnloadAudio();
		}
	}

	/// <summary>
	/// Sets the volume to exactly 0 or 1, so any other level set elsewhere is replaced.
	/// </summary>
	public void ToggleMute(bool isMuted) {
		if(isMuted){audioEffectSource.volume = 0f;}
		else{audioEffectSource.volume = 1;}
	}

	// Doesn't wait until last thing played in the queue
	public void PlayTargetAudio(string id){
		// A missing ID still enters the queue as null, and the tracker skips it.
		AudioEntry foundAudio = FindAudioFromID(id);

		if(audioQueue == null){
			audioQueue = new LinkedList<AudioEntry>();
		}
		audioQueue.Clear();
		audioQueue.AddLast(foundAudio);

		// Cleanup unloads every recording's audio and clears curClip before the source is stopped.
		// If a tracker is already running, StartQueueAudioTracker leaves it alone, and with the
		// source stopped it starts the new queue head on its next frame.
		AudioEffectCleanup();
		if(audioEffectSource.isPlaying){
			audioEffectSource.Stop();
		}
		StartQueueAudioTracker();
	}

	// Doesn't wait until last thing played in the queue
	public void PlayTargetAudio(string[] ids){
		if(ids != null){
			if(audioQueue == null){
				audioQueue = new LinkedList<AudioEntry>();
			}
			audioQueue.Clear();
			foreach(string id in ids){
				audioQueue.AddLast(FindAudioFromID(id));
			}

			AudioEffectCleanup();
			if(audioEffectSource.isPlaying){
				audioEffectSource.Stop();
			}
			StartQueueAudioTracker();
		} else {
			Debug.LogWarning("Subtitle controller: null entry put into PlayTargetAudio");
		}
	}

	/// <summary>
	/// Appends to the queue rather than replacing it, and does not run AudioEffectCleanup.
	/// AudioEffectAnimateDuration calls it after the opening sting, and stopping the source here
	/// cuts off that sting if it is still sounding.
	/// </summary>
	private void PlayTargetAudio(AudioEntry[] audioEntries){
		if(audioEntries != null){
			if(audioQueue == null){
				audioQueue = new LinkedList<AudioEntry>();
			}
			foreach(AudioEntry target in audioEntries){
				audioQueue.AddLast(target);
			}

			if(audioEffectSource.isPlaying){
				audioEffectSource.Stop();
			}
			StartQueueAudioTracker();
		}
	}

	/// <summary>
	/// Adds behind whatever is queued without interrupting the current clip; a tracker is started
	/// only if none is running.
	/// </summary>
	public void AddToAudioQueue(string id){
		if(audioQueue == null){
			audioQueue = new LinkedList<AudioEntry>();
		}
		audioQueue.AddLast(FindAudioFromID(id));
		StartQueueAudioTracker();
	}

	public void AddToAudioQueue(string[] ids){
		if(audioQueue == null){
			audioQueue = new LinkedList<AudioEntry>();
		}
		foreach(string id in ids){
			audioQueue.AddLast(FindAudioFromID(id));
		}
		StartQueueAudioTracker();
	}

	/// <summary>
	/// Stopping the tracker directly skips its own end-of-loop cleanup, so the same reset of the
	/// source clip and curClip is done here.
	/// </summary>
	public void StopAllAudio(){
		Debug.Log("Stopping all audio clips");
		if(audioQueue != null){
			audioQueue.Clear();
		}

		if(audioClipTrackerIEnu != null){
			StopCoroutine(audioClipTrackerIEnu);
			audioClipTrackerIEnu = null;
		}

		if(audioEffectSource != null){
			audioEffectSource.Stop();
			audioEffectSource.clip = null;
		}
		curClip = null;
	}

	/// <summary>
	/// The null check keeps at most one tracker running. The field is cleared by the tracker when
	/// it finishes, or by StopAllAudio and ResetHelperVariables.
	/// </summary>
	private void StartQueueAudioTracker(){
		if(audioClipTrackerIEnu == null){
			audioClipTrackerIEnu = _AudioClipTracker();
			StartCoroutine(audioClipTrackerIEnu);
		}
	}

	/// <summary>
	/// Each frame, the current clip counts as playing while the source plays or the local player is
	/// paused, so a paused clip is not skipped; a null clip or a time at the clip's end counts as
	/// finished. When the clip finishes, the queue head is started and removed, and a null entry
	/// plays nothing, so the next frame moves on. The loop ends on the first frame with nothing
	/// playing and an empty queue, then clears the source and its own handle, which
	/// IsDonePlayingAudio reads.
	/// </summary>
	private IEnumerator _AudioClipTracker(){
		bool playing = true;
		while(playing){
			playing = audioEffectSource.isPlaying || (_api.localPlayer != null && _api.localPlayer.paused);
			if(audioEffectSource.clip == null || audioEffectSource.clip.length <= audioEffectSource.time){
				playing = false;
			}
			if(!playing && audioQueue.Count > 0){
				_PlayTargetAudio(audioQueue.First.Value);
				playing = true;
				audioQueue.RemoveFirst();
			}
			yield return null;
		}
		
		audioEffectSource.Stop();
		audioEffectSource.clip = null;
		curClip = null;
		audioClipTrackerIEnu = null;
	}

	/// <summary>
	/// If the game is paused when a clip starts, the clip is paused at once and the panel hidden;
	/// setting isPaused lets Update's resume branch restart it on unpause.
	/// </summary>
	private void _PlayTargetAudio(AudioEntry audio){
		if(audio != null){
			audioEffectSource.clip = audio.GetAudio();
			curClip = audio;
			audioEffectSource.Play();
			if(_api.enableGlobalPausing && _api.localPlayer != null && _api.localPlayer.paused){
				if(audioEffectSection != null){ audioEffectSection.alpha = 0;}
				audioEffectSource.Pause();
				isPaused = true;
			}
		}
	}

	/// <summary>
	/// A queue that was never created also counts as empty.
	/// </summary>
	public bool IsQueueEmpty(){
		if(audioQueue == null || audioQueue.Count == 0){
			return true;
		} else{
			return false;
		}
	}

	/// <summary>
	/// True once the panel chain has closed and the source is silent, which includes the closing
	/// sting.
	/// </summary>
	public bool IsDonePlayingEffect{get{
		return (audioEffectIEnu == null) && (audioEffectSource.isPlaying == false);
	}}

	/// <summary>
	/// Checks only the queue tracker, so it can be true between panel stages while no queue is
	/// running.
	/// </summary>
	public bool IsDonePlayingAudio{get{
		return (audioClipTrackerIEnu == null) && (audioEffectSource.isPlaying == false);
	}}

	// Subtitle Stuff
	public void UpdateFontSize(){
		if(subtitleText != null){
			int work = PlayerPrefs.GetInt("SubtitleSize", 0);
			if(work < fontSizes.Length){
				subtitleText.fontSize = fontSizes[work];
			} else{
				subtitleText.fontSize = fontSizes[0];
			}
		}
	}
	private void SubtitleSectionSetup(){
		subtitleSection.alpha = 0;
		subtitleSection.interactable = false;
		subtitleSection.blocksRaycasts = false;
		subtitleText.text = String.Empty;
	}

	private void SubtitleChecker(){
		if(audioEffectSource.clip != null && curClip != null && subtitleText != null && subtitleSection != null && audioEffectSource.isPlaying){
			float workTime = audioEffectSource.time;

			// Very first is to make sure the subtitle is in alignment with the audio
			// The which speaker should be in question as well
			if(curSubEntry != null){
				// A line already on screen is dropped when playback leaves its window or another
				// clip has started.
				if(workTime < curSubEntry.startTime || workTime > curSubEntry.endTime || curClip != prevClip){
					curSubEntry = null;
					subtitleText.text = String.Empty;
					subtitleSection.alpha = 0;
					prevClip = null;
				}
			}
			if(curSubEntry == null){
				// The "Subtitles" preference defaults to 1, and any other value keeps the text
				// hidden. All lines are searched without stopping, so when windows overlap the
				// last matching line is shown.
				if(curClip.subtitles != null && PlayerPrefs.GetInt("Subtitles", 1) == 1){
					for(int i = 0; i < curClip.subtitles.Count; i++){
						if(workTime >= curClip.subtitles[i].startTime && workTime <= curClip.subtitles[i].endTime){
							prevClip = curClip;
							curSubEntry = curClip.subtitles[i];
							// The key is looked up again when the line is shown, so the current
							// localization result takes priority over the text cached by
							// LinkSubtitleToAudio; if both are empty, the section stays hidden.
							String checkingValue = _local.GetStringValue(curSubEntry.localID, String.Empty);
							Font checkingFont = _local.GetFont(curSubEntry.localID);
							subtitleSection.alpha = 1;
							if(checkingValue != null && checkingValue.Length > 0){
								subtitleText.text = checkingValue;
							} else{
								subtitleText.text = curSubEntry.subtitle;
								if(subtitleText.text == null || subtitleText.text == String.Empty){
									subtitleSection.alpha = 0;
								}
							}
							if(checkingFont != null){
								subtitleText.font = checkingFont;
							}
						}
					}
				} else{
					subtitleText.text = String.Empty;
					subtitleSection.alpha = 0;
				}
			}
		} else{
			// Reached when nothing is playing, including while the source is paused, so subtitles
			// disappear during a game pause and are found again on resume.
			curSubEntry = null;
			subtitleText.text = String.Empty;
			subtitleSection.alpha = 0;
		}
	}


	// Audio Effect Stuff ==========================================

	public void ShowAudioEffectSection(){
		// This method and HideAudioEffectSection are the handlers Reset hooks to the player's
		// unpause and pause events.
		if(audioEffectSection != null){
			audioEffectSection.alpha = 1;
		}
	}

	public void HideAudioEffectSection(){
		if(audioEffectSection != null){
			audioEffectSection.alpha = 0;
		}
	}

	/// <summary>
	/// Hides the panel, stops any panel coroutines and links recordings to audio entries; without
	/// _api.UI the recordings stay unresolved.
	/// </summary>
	private void AudioEffectSetup(){
		if(audioEffectSection != null){
			audioEffectSection.alpha = 0;
			audioEffectSection.interactable = false;
			audioEffectSection.blocksRaycasts = false;
		}
		if(audioEffectIEnu != null){
			StopCoroutine(audioEffectIEnu);
			audioEffectIEnu = null;
		}
		if(spinnerIEnu != null){
			StopCoroutine(spinnerIEnu);
			spinnerIEnu = null;
		}

		if(_api.UI != null){
			_api.UI.clipRecordingData.InitializeAllAudio();
		}
		targetAudio = null;
	}
	
	private void AudioEffectUpdate(){
		// Clears a clip whose time has reached its length, so a finished clip is not left on the
		// source; _AudioClipTracker then also treats it as finished.
		if(audioEffectSource.clip != null && audioEffectSource.clip.length <= audioEffectSource.time){
			audioEffectSource.Stop();
			audioEffectSource.clip = null;
		}
	}
	
	/// <summary>
	/// Unloads every recording's clips and forgets the current clip; PlayTargetAudio calls it
	/// before replacing the queue.
	/// </summary>
	private void AudioEffectCleanup(){
		if(_api.UI != null){
			_api.UI.clipRecordingData.CleanupAllAudio();
		}
		curClip = null;
	}
	
	public void PlayWithAudioEffect(string target){
		PlayWithAudioEffectWithDelay(target, 0);
	}
	
	/// <summary>
	/// An unknown target only logs, keeps the previous targetAudio and leaves any running panel
	/// alone. A found target stops all audio, resets both slides to x = 0 (fully closed) and sets
	/// the look before the open animation starts.
	/// </summary>
	public void PlayWithAudioEffectWithDelay(string target, float delayDuration){
		AudioEffectInfo foundTarget = null;
		if(_api.UI != null){
			foundTarget = _api.UI.clipRecordingData.FindAudio(target);
			if(foundTarget != null){targetAudio = foundTarget;}
		}
		
		Debug.Log("Now Playing Audio /w Effect " + target + " [" + (foundTarget != null) + "]");
		if(foundTarget != null){
			// Play audio here since everything should be already in place
			StopAllAudio();

			Vector2 tv2;

			if(audioEffectOffset != null){
				tv2 = audioEffectOffset.anchoredPosition;
				tv2.x = 0;
				audioEffectOffset.anchoredPosition = tv2;
			}

			if(audioEffectBackRect != null){
				tv2 = audioEffectBackRect.anchoredPosition;
				tv2.x = 0;
				audioEffectBackRect.anchoredPosition = tv2;
			}

			// A recording shows the clip section over a white back image; a radio shows the radio
			// section over a transparent back, since tAlpha and 1 - tAlpha split visibility
			// between the two sections.
			Color tempColor = Color.clear;
			Sprite tempSprite = null;
			float tAlpha = 1;
			switch(targetAudio.type){
				case AudioDisplayType.AUDIO_CLIP:
				tempColor = Color.white;
				tempSprite = audioEffectClipFrontSprite;
				tAlpha = 1;
				break;
				case AudioDisplayType.RADIO:
				tempColor = Color.clear;
				tempSprite = audioEffectRadioFrontSprite;
				tAlpha = 0;
				break;
			}

			if(audioEffectFrontImage != null){
				audioEffectFrontImage.sprite = tempSprite;
			}

			if(audioEffectBackImage != null){
				audioEffectBackImage.color = tempColor;
			}
			
			if(audioEffectClipSection != null){
				audioEffectClipSection.alpha = tAlpha;
			}
			
			if(audioEffectRadioSection != null){
				audioEffectRadioSection.alpha = 1 - tAlpha;
			}
			
			// With multiVocal and at least one portrait, the first portrait and first vocal name
			// are shown; otherwise the list's splash sprite and name key are used, and the key is
			// shown as is when localization returns empty.
			if(audioEffectPortImage != null){
				if(targetAudio.multiVocal && targetAudio.vocalsPortrait.Length > 0){
					audioEffectPortImage.sprite = targetAudio.vocalsPortrait[0];
				} else{
					audioEffectPortImage.sprite = targetAudio.picture;
				}
			}

			if(speakerNameText != null){
				if(targetAudio.multiVocal && targetAudio.vocalsPortrait.Length > 0){
					speakerNameText.text = targetAudio.vocalNames[0];
				} else{
					speakerNameText.text = _local.GetStringValue(targetAudio.name, String.Empty);
					if(speakerNameText.text == String.Empty){
						speakerNameText.text = targetAudio.name;
					}
				}
			}

			// Spinner images restart from zero rotation on each play.
			Vector3 tempRot = Vector3.zero;
			for(int i = 0; i < audioEffectRotatingImages.Length; i++){
				audioEffectRotatingImages[i].rectTransform.localEulerAngles = tempRot;
			}

			// Stopping the handles ends only the stage now running, and the new open stage then
			// takes its place.
			if(audioEffectIEnu != null){StopCoroutine(audioEffectIEnu);}
			if(spinnerIEnu != null){StopCoroutine(spinnerIEnu);}

			audioEffectIEnu = AudioEffectAnimateOpen(delayDuration);
			StartCoroutine(audioEffectIEnu);
		}
	}

	/// <summary>
	/// Slides the offset from 0 to the wrapper width, then the back rect from 0 to
	/// audioEffectOpenPos. Progress is (now - start) / duration: with a duration of 1 started at
	/// time 10, progress at 10.5 is 0.5 and SmoothStep puts the offset at half the wrapper width.
	/// The assignments after each loop snap to the exact end value, since the last frame can stop
	/// short.
	/// </summary>
	private IEnumerator AudioEffectAnimateOpen(float delayDuration = 0){
		yield return new WaitForSeconds(delayDuration);

		// The multiplayer target section is hidden while the panel is open, and the close stage
		// asks the HUD to check it again.
		_api.UI.hudDisplay.HideMultiplayerTargetSection();

		if(audioEffectSection != null){
			// The panel stays transparent if the game is paused at the moment it opens.
			if(_api.enableGlobalPausing && _api.localPlayer.paused){
				audioEffectSection.alpha = 0;
			} else{
				audioEffectSection.alpha = 1;
			}
		}

		float timer = masterTimer + audioEffectTransitionDuration;
		Vector2 tv2;
		tv2 = audioEffectOffset.anchoredPosition;
		while(timer >= masterTimer){
			tv2.x = Mathf.SmoothStep(0, audioEffectWrapper.sizeDelta.x, (masterTimer + audioEffectTransitionDuration - timer) / audioEffectTransitionDuration);
			audioEffectOffset.anchoredPosition = tv2;
			yield return new WaitForEndOfFrame();
		}
		tv2.x = audioEffectWrapper.sizeDelta.x;
		audioEffectOffset.anchoredPosition = tv2;

		timer = masterTimer + audioEffectTransitionDuration;
		tv2 = audioEffectBackRect.anchoredPosition;
		while(timer >= masterTimer){
			tv2.x = Mathf.SmoothStep(0, audioEffectOpenPos, (masterTimer + audioEffectTransitionDuration - timer) / audioEffectTransitionDuration);
			audioEffectBackRect.anchoredPosition = tv2;
			yield return new WaitForEndOfFrame();
		}
		tv2.x = audioEffectOpenPos;
		audioEffectBackRect.anchoredPosition = tv2;

		// Each stage hands over by replacing the handle, so stopping audioEffectIEnu always stops
		// the live stage.
		audioEffectIEnu = AudioEffectAnimateDuration();
		StartCoroutine(audioEffectIEnu);
	}
	
	private IEnumerator AudioEffectAnimateDuration(){
		spinnerIEnu = AudioEffectSpinnerAnimate();
		StartCoroutine(spinnerIEnu);
		
		AudioClip tClip = null;

		// The sting is chosen by display type, and the wait lasts the sting's length in scaled
		// time before the recording is queued.
		if(targetAudio.type == AudioDisplayType.AUDIO_CLIP){
			tClip = recordingOpeningClip;
		} else if(targetAudio.type == AudioDisplayType.RADIO){
			tClip = radioOpeningClip;
		} else{
			tClip = null;
		}
		if(tClip != null){
			audioEffectSource.clip = tClip;
			audioEffectSource.Play();
			yield return new WaitForSeconds(tClip.length);
		}
		
		PlayTargetAudio(targetAudio.audioEntry);
		
		if(audioEffectPortImage != null && speakerNameText != null && targetAudio.multiVocal){
			// When the player is not paused, StartCoroutine runs the tracker up to its first
			// yield, so the first entry is already dequeued when initialCount is read. With three
			// entries, initialCount is 2, and deltaCount 0 selects portrait 0 while the first
			// entry plays, then 1 when the queue drops to one for the second.
			int initialCount = audioQueue.Count;
			int deltaCount = 0;
			while(audioClipTrackerIEnu != null){
				deltaCount = (initialCount - audioQueue.Count);
				if(deltaCount < targetAudio.vocalsPortrait.Length){
					audioEffectPortImage.sprite = targetAudio.vocalsPortrait[deltaCount];
					speakerNameText.text = targetAudio.vocalNames[deltaCount];
				}
				yield return null;
			}
		} else{
			// Waits until the tracker clears its handle after the last queued entry.
			while(audioClipTrackerIEnu != null){yield return null;}
		}
		
		if(targetAudio.type == AudioDisplayType.AUDIO_CLIP){
			tClip = recordingClosingClip;
		} else if(targetAudio.type == AudioDisplayType.RADIO){
			tClip = radioClosingClip;
		} else{
			tClip = null;
		}
		if(tClip != null){
			audioEffectSource.clip = tClip;
			audioEffectSource.Play();
			yield return new WaitForSeconds(tClip.length);
		}
		// The spinner is stopped only after the closing sting, so it turns for the whole playback.
		if(spinnerIEnu != null){
			StopCoroutine(spinnerIEnu);
			spinnerIEnu = null;
		}

		audioEffectIEnu = AudioEffectAnimateClose();
		StartCoroutine(audioEffectIEnu);
	}
	
	/// <summary>
	/// Reverses the open animation: the back rect slides back to 0 first, then the offset slides
	/// from the wrapper width back to 0.
	/// </summary>
	private IEnumerator AudioEffectAnimateClose(){
		float timer = masterTimer + audioEffectTransitionDuration;
		Vector2 tv2;
		tv2 = audioEffectBackRect.anchoredPosition;
		while(timer >= masterTimer){
			tv2.x = Mathf.SmoothStep(audioEffectOpenPos, 0, (masterTimer + audioEffectTransitionDuration - timer) / audioEffectTransitionDuration);
			audioEffectBackRect.anchoredPosition = tv2;
			yield return new WaitForEndOfFrame();
		}
		tv2.x = 0;
		audioEffectBackRect.anchoredPosition = tv2;

		timer = masterTimer + audioEffectTransitionDuration;
		tv2 = audioEffectOffset.anchoredPosition;
		while(timer >= masterTimer){
			tv2.x = Mathf.SmoothStep(audioEffectWrapper.sizeDelta.x, 0, (masterTimer + audioEffectTransitionDuration - timer) / audioEffectTransitionDuration);
			audioEffectOffset.anchoredPosition = tv2;
			yield return new WaitForEndOfFrame();
		}
		tv2.x = 0;
		audioEffectOffset.anchoredPosition = tv2;

		if(audioEffectSection != null){
			audioEffectSection.alpha = 0;
		}
		
		// Clearing targetAudio makes AudioEffectsActive false.
		targetAudio = null;
		
		if(_api.UI.hudDisplay != null){
			_api.UI.hudDisplay.MPTargetCheck();
		}
		// A null handle marks the chain as finished for IsDonePlayingEffect.
		audioEffectIEnu = null;
	}

	/// <summary>
	/// Runs until stopped by AudioEffectAnimateDuration or a new play. At 180 degrees per second
	/// and 60 frames per second it turns 3 degrees per frame, a full turn every 2 seconds, and the
	/// wrap keeps the angle from growing without bound.
	/// </summary>
	private IEnumerator AudioEffectSpinnerAnimate(){
		Vector3 rotation = Vector3.zero;
		while(true){
			rotation.z += Time.deltaTime * spinnerSpeed;
			if(rotation.z > 360){
				rotation.z -= 360;
			}
			for(int i = 0; i < audioEffectRotatingImages.Length; i++){
				audioEffectRotatingImages[i].rectTransform.localEulerAngles = rotation;
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// True from a successful PlayWithAudioEffect call until the close animation ends.
	/// </summary>
	public bool AudioEffectsActive(){
		return !(targetAudio == null);
	}
}

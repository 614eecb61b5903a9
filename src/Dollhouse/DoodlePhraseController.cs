using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dollhouse.Mapgen;
using Bolt;
using UnityEngine;
namespace Dollhouse
{

	/// <summary>
	/// Doodle phrase controller.
	/// A puzzle thing that appears in the environment with a hidden clue. Player must collate in the right order to get a lore.
	/// </summary>
	public class DoodlePhraseController : EntityBehaviour<IPickupState> 
	{		
		public DoodleDebug t_debug;
		public GameObject phraseText;

		private DollhouseAPI _api;
		private CollectedClue metaData;
		private bool hasInit = false;

		/// <summary>
		/// Experience granted on collection; only the owner writes it into state.exp.
		/// </summary>
		[Range(1,13)]
		[SerializeField]
		private int worth = 7;

		public CollectedClue data {
			get { return metaData; }
		}

		public bool Clicked {
			get { return added; }
		}

		bool added = false;

		List<CluePartController> segments = new List<CluePartController>();

		int cachedClueID = -1;

		private void Init() {

			_api = Singleton<DollhouseAPI>.Instance;

			// _api is assigned before the guard because SetMetadata may call Init before Attached
			// does.
			if (hasInit) {
				return;
			}

			//default 
			state.id = -1;

			state.AddCallback("id", SetupDoodle);

			state.OnCollected += Collected;

			hasInit = true;
		}

		// The doodle was spawned by "some player", so we can handle its information here
		public override void Attached()
		{
			Init ();

			if (entity.isOwner) {
				// Give me that XP mommy!
				state.exp = worth;
			}
		}

		/// <summary>
		// Sets the initial values for the mark. At the time of a mark place, this gets sent out
		/// </summary>
		public void SetMetadata(int clueID) {
			Init();

			// This check is always false (a value cannot be both below 0 and at or above Count),
			// so every clueID is cached as given.
			if (clueID < 0 && clueID >= _api.upgradeData.playerDoodles.Count) {
				return;
			}

			cachedClueID = clueID;

			// Send the state over;
			Invoke ("DelayedStateSet", 0.1f);
		}

		void DelayedStateSet() {
			state.id = cachedClueID;
		}

		/// <summary>
		/// Draws all the parts to the screen
		/// </summary>
		void SetupDoodle() {

			var doodleID = state.id;

			if (doodleID == -1) return;

			// A replicated id change rebuilds the phrase, so segments from an earlier id are
			// removed first.
			if (segments!=null && segments.Count > 0) {
				for (int i = 0; i < segments.Count; i++) {

					Destroy (segments [i]);
					segments [i] = null;
				}
				segments.Clear ();
			}

			//we don't want to make any used clues
			var charClues = _api.charactersData.GetClues(_api.levelProgress.pursuerPersona, _api.mapgen.isStartingChapter);

			//find the correct clue according to the packet that's arrived
			int ind = 0;
			// state.id counts only the clue indexes not listed in unusedClueIndexes. For example,
			// if that list is {1}, id 1 maps to entry 2. If id is past the end, doodleID stays
			// unchanged and is used as a raw index.
			for(int i=0; i<charClues.entries.Count; i++) {
				
				if(!_api.levelProgress.unusedClueIndexes.Contains(i)) {
					if(ind == doodleID) {
						doodleID = i;
						break;
					}
					ind++;
				}
			}
				

			metaData = new CollectedClue ( charClues.entries[ doodleID ], _api.levelProgress.pursuerPersona, ind );

			var parent = transform;
			string[] texts = null;

			// Spaceless languages split into single characters; newlines and spaces leave null
			// slots, which append as just " ".
			if (_api.local.IsCurrentLanguageSpaceless ()) {
				var chrs = metaData.text.ToCharArray();
				texts = new string[chrs.Length];
				for (int i = 0; i < chrs.Length; i++) {
					if (chrs [i] != '\n' && chrs [i] != ' ') {
						texts [i] = chrs [i].ToString ();
					}
				}
			} else {
				texts = metaData.text.Split (' ');
			}

			float lines = 2f;

			List<string> phrases = new List<string> ();
			phrases.Add (string.Empty);
			phrases.Add (string.Empty);
			if (texts.Length > 10) {
				lines = 3f;	
				phrases.Add (string.Empty);
			}
			// Two lines, or three once there are more than 10 words. For example, 11 words gives
			// perLine = ceil(11/3) = 4, so the lines hold 4, 4 and 3.
			int perLine = Mathf.CeilToInt(texts.Length / lines);
			for (int i = 0; i < texts.Length; i++) {
				int index = Mathf.FloorToInt (i / (float)perLine);
				phrases [index] += texts [i] + " ";
			}


			//spawn phrases, larger amounts
			UnityEngine.Random.InitState ((_api.mapgen.Settings.seed-(doodleID))+10);
			int angleDir = (UnityEngine.Random.Range (0f, 1f) > 0.5f) ? 1 : -1;
			bool alignLeft = (UnityEngine.Random.Range (0f, 1f) > 0.5f) ? true : false;
			for (int j = 0; j < phrases.Count; j++) {

				var textitem = Instantiate (phraseText, parent.position, Quaternion.AngleAxis (angleDir * UnityEngine.Random.Range (5f, 15f), Vector3.forward));
				textitem.transform.SetParent (parent, false);

				textitem.transform.localPosition = Vector3.up * (-j + lines / 2f) * UnityEngine.Random.Range (0.15f, 0.325f);

				//lefts or rights spawn
				textitem.transform.localPosition += Vector3.left * (alignLeft ? 1 : -1) * UnityEngine.Random.Range(0.05f, 0.35f);

				// Flipped 180 degrees on Y so the text reads from the wall's facing side.
				textitem.transform.localEulerAngles += new Vector3 (0, -180f, 0);

				var textUI = textitem.GetComponent<TMPro.TextMeshPro> ();
				if (textUI != null) {
					textUI.alignment = alignLeft ? TMPro.TextAlignmentOptions.MidlineLeft : TMPro.TextAlignmentOptions.MidlineRight;
					if (charClues.fontTMP != null) {
						textUI.font = charClues.fontTMP;
					}
					textUI.text = phrases [j];
				}
				segments.Add (textitem.GetComponent<CluePartController> ());
			}

			//set found if not already
			if (_api.levelProgress.collectedClues.Any(t=> t.index == metaData.index)) {
				added = true;
				gameObject.SetActive (false);
			}

			// The component is disabled once setup finishes; the replicated state callbacks still
			// fire.
			enabled = false;
		}

		public void SetState(int partState, BoltEntity playerEntity = null) {

			foreach (CluePartController cpCntrl in segments) {
				cpCntrl.SetState (partState);
			}

			if (!entity.isOwner) return;
			// A part state of -1 means collected. The owner counts it once, since Clicked blocks
			// repeats, and playerEntity must not be null on this path.
			if (partState == -1 && !Clicked) {

				var otherState = playerEntity.GetState<IPlayerState> ();

				otherState.cluesCollected++;

				//ONLY XP IF IT'S SINGLE PLAYER
				if(_api.gameManager.IsSinglePlayer)
					_api.statsManager.AddToExp(state.exp);

				added = true;
				state.Collected ();
				StartCoroutine (DelayedDestroy ());
			}
		}

		void Collected() {
			foreach (CluePartController cpCntrl in segments) {
				cpCntrl.SetState (-1);
			}

			var audSource = GetComponent<AudioSource> ();
			audSource.PlayOneShot (audSource.clip);
		}

		IEnumerator DelayedDestroy() {
			yield return new WaitForSeconds (1f);
			gameObject.SetActive (false);
		}

		[Serializable]
		public class DoodleDebug {
			public CollectedClue testEntry;
			public Font font;
			public bool enabled = true;
		}
	}
}

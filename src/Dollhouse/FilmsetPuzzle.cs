/*
 * Runs a photo puzzle on a film set. At setup it seeds Unity's random generator from the map seed,
 * picks a default checker plus further FilmsetPuzzleChecker objects with distinct ids, and shows
 * each chosen checker's still on a picture frame. Starting the puzzle lights the spotlights one
 * per second, then activates the chosen checkers. Each later completion check swaps finished
 * pictures for the completion image and ends the puzzle once every checker reports done. Save data
 * records each checker's completion by array position, and loading replays that onto the checkers
 * without the lighting delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Dollhouse
{
	public class FilmsetPuzzle : PuzzleController
	{
		[Header("Filmset Puzzle Variables")]
		[SerializeField] private FilmsetPuzzleChecker defaultChecker = null;

		[SerializeField] private LightController[] spotlights = null;
		[SerializeField] private Renderer[] spotlightsEmission = null;
		[SerializeField] private GameObject[] spotlightBeam = null;
		[SerializeField] private Renderer[] pictureAssets = null;
		[SerializeField] private Texture puzzleCompletePicture = null;
		[SerializeField] private AudioClip lightsOnSound = null;

		/// <summary>
		/// Every FilmsetPuzzleChecker found at setup, chosen or not; save data, hints and the
		/// completion check all index into this array.
		/// </summary>
		private FilmsetPuzzleChecker[] controllers;
		/// <summary>
		/// Checkers chosen to photograph, in pick order; entry i owns picture frame i, and its
		/// length never exceeds pictureAssets.Length because of the cap in _Setup.
		/// </summary>
		private List<FilmsetPuzzleChecker> selectedList;

		protected override void _Setup()
		{
			puzzleCompleted = false;

			// find puzzle controllers and assign which ones to solve
			controllers = FindObjectsOfType<FilmsetPuzzleChecker>();
			// All checkers start hidden; FilmsetPuzzleChecker.StartPuzzle later reactivates only
			// the ones marked as puzzle.
			for (int i = 0; i < controllers.Length; i++)
			{
				controllers[i].gameObject.SetActive(false);
			}

			// Distinct checker ids; checkers sharing an id count once, so the number of pictures
			// to take is also limited by how many ids exist.
			List<int>compiledCtrlr = new List<int>();
			for (int i = 0; i < controllers.Length; i++)
			{
				if (!compiledCtrlr.Contains(controllers[i].id))
				{
					compiledCtrlr.Add(controllers[i].id);
				}
			}

			selectedList = new List<FilmsetPuzzleChecker>();
			// The default checker is always picked and always first, so picture frame 0 shows its
			// still.
			defaultChecker.SetIsPuzzle();
			selectedList.Add(defaultChecker);

			// Seeding from the map seed makes the same map pick the same checkers each time; it
			// also resets Unity's shared random state.
			Random.InitState(_api.mapgen.Settings.seed);
			int selected;
			// Example: 4 picture frames, 10 checkers and 3 distinct ids give a target of 3, the
			// default plus two random picks.
			int targetCount = Mathf.Min(pictureAssets.Length, controllers.Length, compiledCtrlr.Count);
			List<int> compiledSelected = new List<int>();
			compiledSelected.Add(defaultChecker.id);
			while (selectedList.Count < targetCount)
			{
				do
				{
					// Retries until it hits a checker whose id is not yet picked, so no two chosen
					// checkers share an id.
					selected = Random.Range(0, controllers.Length);
				} while (compiledSelected.Contains(controllers[selected].id));

				controllers[selected].SetIsPuzzle();
				selectedList.Add(controllers[selected]);
				compiledSelected.Add(controllers[selected].id);
			}

			// set picture assets
			for (int i = 0; i < pictureAssets.Length; i++)
			{
				// Frames beyond the chosen checkers, or whose checker has no still, show the
				// completion picture; with 3 frames and 2 picks, frame 2 starts as completed.
				if (i < selectedList.Count && selectedList[i].stillPicture != null)
				{
					pictureAssets[i].material.SetTexture("_MainTex", selectedList[i].stillPicture);
					pictureAssets[i].material.SetTexture("_EmissionMap", selectedList[i].stillPicture);
				}
				else
				{
					pictureAssets[i].material.SetTexture("_MainTex", puzzleCompletePicture);
					pictureAssets[i].material.SetTexture("_EmissionMap", puzzleCompletePicture);
				}
				// Frames stay unlit until _TurnSpotlightsOn enables emission.
				pictureAssets[i].material.DisableKeyword("_EMISSION");
			}

			// setup lights
			for (int i = 0; i < spotlights.Length; i++)
			{
				// Null entries are skipped in these setup loops, so individual spotlight, emissive
				// and beam slots may be left empty.
				if (spotlights[i] != null)
				{
					spotlights[i].LightsOff();
				}
			}

			for (int i = 0; i < spotlightsEmission.Length; i++)
			{
				if (spotlightsEmission[i] != null)
				{
					foreach (Material m in spotlightsEmission[i].materials)
					{
						m.DisableKeyword("_EMISSION");
					}
				}
			}

			for (int i = 0; i < spotlightBeam.Length; i++)
			{
				if (spotlightBeam[i] != null)
				{
					spotlightBeam[i].SetActive(false);
				}
			}
		}

		/// <summary>
		/// Starts the staged lighting as a coroutine and returns at once; the to-do counter shows
		/// how many found checkers are marked as puzzle.
		/// </summary>
		public override void _StartPuzzle()
		{
			puzzleStarted = true;
			StartCoroutine(_TurnSpotlightsOn());

			int puzzleCount = 0;
			for (int i = 0; i < controllers.Length; i++)
			{
				if (controllers[i].isPuzzle)
				{
					puzzleCount++;
				}
			}

			if (todoCounter != null)
			{
				todoCounter.text = "x" + puzzleCount.ToString();
			}
		}

		/// <summary>
		/// Slot i turns on spotlight i together with picture frame i, emissive renderer i and beam
		/// i where those arrays reach that far, plays the lights-on sound, then waits one second;
		/// with 3 spotlights the checkers activate about 3 seconds after the start.
		/// </summary>
		private IEnumerator _TurnSpotlightsOn()
		{
			for (int i = 0; i < spotlights.Length; i++)
			{
				spotlights[i].LightsOn();
				if (i < pictureAssets.Length)
				{
					pictureAssets[i].material.EnableKeyword("_EMISSION");
				}
				if (i < spotlightsEmission.Length && spotlightsEmission[i] != null)
				{
					foreach (Material m in spotlightsEmission[i].materials)
					{
						m.EnableKeyword("_EMISSION");
					}
				}
				if (i < spotlightBeam.Length && spotlightBeam[i] != null)
				{
					spotlightBeam[i].SetActive(true);
				}
				_api.interactionController.PlayTargetClip(lightsOnSound);

				yield return new WaitForSeconds(1.0f);
			}

			// Called on every checker; only those marked as puzzle become active and interactive.
			for (int i = 0; i < controllers.Length; i++)
			{
				controllers[i].StartPuzzle();
			}
		}

		/// <summary>
		/// Done only when every found checker reports isCompleted, which is true for checkers not
		/// chosen, so only the chosen ones decide.
		/// </summary>
		public override void PuzzleCheckCompletion()
		{
			if (!puzzleCompleted)
			{
				if (controllers != null && controllers.Length > 0)
				{
					puzzleCompleted = true;
					for (int i = 0; i < controllers.Length; i++)
					{
						puzzleCompleted &= controllers[i].isCompleted;
					}

					// Frame i mirrors selectedList[i]; a finished checker's frame loses its glow
					// and shows the completion picture, and this repeats on each check.
					for (int i = 0; i < selectedList.Count; i++)
					{
						if (selectedList[i].complete)
						{
							pictureAssets[i].material.DisableKeyword("_EMISSION");
							pictureAssets[i].material.SetTexture("_MainTex", puzzleCompletePicture);
							pictureAssets[i].material.SetTexture("_EmissionMap", puzzleCompletePicture);
						}
					}

					if (puzzleCompleted)
					{
						CompletePuzzleProcess(true);
					}
				}
			}
		}

		protected override void _PuzzleCleanup() {}

		public override void PenalizeProcess() {}

		#region PUZZLE_SAVING
		/// <summary>
		/// Stores only each checker's complete flag keyed by array position; which checkers are
		/// puzzles is not saved and is rebuilt by the seeded pick in _Setup.
		/// </summary>
		protected override PuzzleSaveState _GenerateSaveState()
		{
			PuzzlePieceState[] piecesState = new PuzzlePieceState[controllers.Length];
			for (int i = 0; i < piecesState.Length; i++)
			{
				piecesState[i] = new PuzzlePieceState();
				piecesState[i].id = i;
				piecesState[i].completed = controllers[i].complete;
			}

			return new PuzzleSaveState(puzzleStarted, puzzleCompleted, piecesState, curRoomID);
		}

		/// <summary>
		/// Branches on the started and completed flags as they stand when called. For a started
		/// puzzle it restarts each checker before marking saved ones complete, so that checker is
		/// activated and then hidden again with its objective removed.
		/// </summary>
		protected override void _LoadSaveState(PuzzleSaveState state)
		{
			if (puzzleCompleted)
			{
				CompletePuzzleControl();
			}
			else if (puzzleStarted)
			{
				for (int i = 0; i < controllers.Length; i++)
				{
					controllers[i].StartPuzzle();
					if (state.piecesState[i].completed)
					{
						controllers[i].CompletePuzzle();
					}
				}

				// Restores the lit state at once, without the one-second steps or the lights-on
				// sound.
				for (int i = 0; i < spotlights.Length; i++)
				{
					spotlights[i].LightsOn();
					if (i < pictureAssets.Length)
					{
						pictureAssets[i].material.EnableKeyword("_EMISSION");
					}
					if (i < spotlightsEmission.Length && spotlightsEmission[i] != null)
					{
						foreach (Material m in spotlightsEmission[i].materials)
						{
							m.EnableKeyword("_EMISSION");
						}
					}
					if (i < spotlightBeam.Length && spotlightBeam[i] != null)
					{
						spotlightBeam[i].SetActive(true);
					}
				}

				int puzzleCount = 0;
				for (int i = 0; i < controllers.Length; i++)
				{
					if (controllers[i].isPuzzle)
					{
						puzzleCount++;
					}
				}

				if (todoCounter != null)
				{
					todoCounter.text = "x" + puzzleCount.ToString();
				}
			}
		}

		/// <summary>
		/// Same restore as _LoadSaveState for a started, unfinished puzzle; a finished or unstarted
		/// puzzle is left untouched here.
		/// </summary>
		protected override void _ReloadSaveState(PuzzleSaveState state)
		{
			if (puzzleStarted && !puzzleCompleted)
			{
				for (int i = 0; i < controllers.Length; i++)
				{
					controllers[i].StartPuzzle();
					if (state.piecesState[i].completed)
					{
						controllers[i].CompletePuzzle();
					}
				}

				for (int i = 0; i < spotlights.Length; i++)
				{
					spotlights[i].LightsOn();
					if (i < pictureAssets.Length)
					{
						pictureAssets[i].material.EnableKeyword("_EMISSION");
					}
					if (i < spotlightsEmission.Length && spotlightsEmission[i] != null)
					{
						foreach (Material m in spotlightsEmission[i].materials)
						{
							m.EnableKeyword("_EMISSION");
						}
					}
					if (i < spotlightBeam.Length && spotlightBeam[i] != null)
					{
						spotlightBeam[i].SetActive(true);
					}
				}

				int puzzleCount = 0;
				for (int i = 0; i < controllers.Length; i++)
				{
					if (controllers[i].isPuzzle)
					{
						puzzleCount++;
					}
				}

				if (todoCounter != null)
				{
					todoCounter.text = "x" + puzzleCount.ToString();
				}
			}
		}
		#endregion

		// teleport hints stuff
		public override List<Vector3> GetPuzzlePieces()
		{
			// Hint targets: camera prop positions of chosen checkers not yet photographed.
			List<Vector3> l = new List<Vector3>();
			for (int i = 0; i < controllers.Length; i++)
			{
				if (controllers[i].isPuzzle && !controllers[i].complete)
				{
					l.Add(controllers[i].GetCameraPos());
				}
			}
			return l;
		}

		public override int[] GetPuzzleCompletenessCount()
		{
			// Index 0 is finished chosen checkers, index 1 all chosen checkers found in setup; for
			// example [1, 3] after one of three photos.
			int[] count = new int[2];
			count[0] = 0;
			count[1] = 0;
			for (int i = 0; i < controllers.Length; i++)
			{
				if (controllers[i].isPuzzle)
				{
					if (controllers[i].complete)
					{
						count[0]++;
					}
					count[1]++;
				}
			}

			return count;
		}
	}
}

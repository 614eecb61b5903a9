/*
 * Sets up a merry-go-round puzzle from a fixed first merry-go-round plus prefab copies placed over
 * randomly chosen center furniture, whose original objects are hidden. The choice, spin speeds and
 * decelerations come from Unity's random generator seeded with the map seed, so the same map gives
 * the same layout. The puzzle is done once at least puzzlesToSolve merry-go-rounds report
 * complete, at most two. Save data stores each one's complete flag by array position.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Dollhouse.Mapgen;

namespace Dollhouse
{
	public class HedgePuzzle : PuzzleController
	{
		[Header("Hedge Puzzle Variables")]
		[SerializeField] private MerryGoRoundController firstController = null;
		[SerializeField] private GameObject merryGoRoundLocation = null;

		private MerryGoRoundController[] controllers;
		/// <summary>
		/// Upper bound for puzzlesToSolve; _Setup lowers it when fewer merry-go-rounds exist.
		/// </summary>
		private int targetPuzlesToSolve = 2;
		private int puzzlesToSolve = 2;

		protected override void _Setup()
		{
			puzzleCompleted = false;

			// spread out x number of merry-go-rounds in center furnitures
			List<GroupModelController> ctrCenFurns = new List<GroupModelController>(_api.mapgen.curCenterFurnitures);

			GameObject gobj = null;
			if (merryGoRoundLocation != null)
			{
				// Total merry-go-rounds including the first. Examples: 7 furniture pieces give
				// min(7, 2 + 3) + 1 = 6; 3 give min(3, 3) + 1 = 4; 0 give 1, only the first. The
				// copies, targetCount - 1, never exceed the furniture count, so the distinct-index
				// loop below can finish.
				int targetCount = Mathf.Min(ctrCenFurns.Count, Mathf.FloorToInt((ctrCenFurns.Count - 3) / 2) + 3) + 1;
				puzzlesToSolve = Mathf.Min(targetPuzlesToSolve, targetCount);

				List<int> compiledSelected = new List<int>();
				Random.InitState(_api.mapgen.Settings.seed);
				int selected;
				// Picks targetCount - 1 distinct furniture indices.
				for (int i = 0; i < targetCount - 1; i++)
				{
					do
					{
						selected = Random.Range(0, ctrCenFurns.Count);
					} while (compiledSelected.Contains(selected));
					compiledSelected.Add(selected);
				}

				controllers = new MerryGoRoundController[targetCount];
				// The first merry-go-round gets fixed values; each copy gets a random speed
				// between 90 and 180 and deceleration between 3 and 8.
				controllers[0] = firstController;
				firstController.SetSpinSpeed(120.0f);
				firstController.decelerationRate = 3.0f;
				for (int i = 1; i < targetCount; i++)
				{
					int targetCenFurn = compiledSelected[i - 1];
					gobj = Instantiate(merryGoRoundLocation);
					// Copies the furniture's parent, local position and rotation, so the
					// merry-go-round sits exactly where the hidden furniture was.
					gobj.transform.SetParent(ctrCenFurns[targetCenFurn].transform.parent);
					gobj.transform.localPosition = ctrCenFurns[targetCenFurn].transform.localPosition;
					gobj.transform.localEulerAngles = ctrCenFurns[targetCenFurn].transform.localEulerAngles;
					controllers[i] = gobj.GetComponent<MerryGoRoundController>();
					controllers[i].TurnOffPiece();
					float spinSpeed = 60.0f;
					float decelerationRate = 3.0f;
					spinSpeed = Random.Range(90.0f, 180.0f);
					decelerationRate = Random.Range(3.0f, 8.0f);
					controllers[i].SetSpinSpeed(spinSpeed);
					controllers[i].decelerationRate = decelerationRate;
					ctrCenFurns[targetCenFurn].transform.gameObject.SetActive(false);
				}
			}

			// startPuzzle lets the puzzle begin right after setup.
			if (startPuzzle)
			{
				StartPuzzle();
			}
		}

		public override void _StartPuzzle()
		{
			puzzleStarted = true;

			if (controllers != null)
			{
				for (int i = 0; i < controllers.Length; i++)
				{
					controllers[i].Setup();
				}
			}

			if (todoCounter != null)
			{
				todoCounter.text = "x" + puzzlesToSolve.ToString();
			}
		}

		/// <summary>
		/// Any merry-go-rounds may count: with 6 of them and puzzlesToSolve 2, any two complete
		/// ones finish the puzzle.
		/// </summary>
		public override void PuzzleCheckCompletion()
		{
			if (!puzzleCompleted)
			{
				if (controllers != null && controllers.Length > 0)
				{
					int totalComplete = 0;
					for (int i = 0; i < controllers.Length; i++)
					{
						if (controllers[i].complete)
						{
							totalComplete++;
						}
					}

					puzzleCompleted = totalComplete >= puzzlesToSolve;
					if (puzzleCompleted)
					{
						CompletePuzzleProcess(true);
					}
				}
			}
		}

		protected override void _PuzzleCleanup()
		{
			// Cleanup marks every merry-go-round complete, including those not needed for
			// completion.
			for (int i = 0; i < controllers.Length; i++)
			{
				controllers[i].CompletePiece();
			}
		}

		public override void PenalizeProcess() {}

		#region PUZZLE_SAVING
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

		protected override void _LoadSaveState(PuzzleSaveState state)
		{
			if (puzzleCompleted)
			{
				CompletePuzzleControl();
			}
			else if (puzzleStarted)
			{
				// Same order as a live start: Setup on each merry-go-round first, then
				// CompletePiece for those saved as complete.
				if (controllers != null)
				{
					for (int i = 0; i < controllers.Length; i++)
					{
						controllers[i].Setup();
						if (state.piecesState[i].completed)
						{
							controllers[i].CompletePiece();
						}
					}
				}

				if (todoCounter != null)
				{
					todoCounter.text = "x" + puzzlesToSolve.ToString();
				}
			}
		}

		protected override void _ReloadSaveState(PuzzleSaveState state)
		{
			// Same restore as _LoadSaveState for a started, unfinished puzzle; otherwise nothing
			// changes.
			if (puzzleStarted && !puzzleCompleted)
			{
				if (controllers != null)
				{
					for (int i = 0; i < controllers.Length; i++)
					{
						controllers[i].Setup();
						if (state.piecesState[i].completed)
						{
							controllers[i].CompletePiece();
						}
					}
				}

				if (todoCounter != null)
				{
					todoCounter.text = "x" + puzzlesToSolve.ToString();
				}
			}
		}
		#endregion

		#region HINTS
		public override List<Vector3> GetPuzzlePieces()
		{
			List<Vector3> l = new List<Vector3>();
			for (int i = 0; i < controllers.Length; i++)
			{
				if (!controllers[i].complete)
				{
					l.Add(controllers[i].transform.position);
				}
			}
			return l;
		}

		public override int[] GetPuzzleCompletenessCount()
		{
			int[] count = new int[2];
			count[0] = 0;
			// Index 1 is the number required, not the number of merry-go-rounds, and index 0
			// counts every complete one, so it can exceed index 1.
			count[1] = puzzlesToSolve;
			for (int i = 0; i < controllers.Length; i++)
			{
				if (controllers[i].complete)
				{
					count[0]++;
				}
			}

			return count;
		}
		#endregion
	}
}

/*
 * A minimal PuzzleController subclass. Setup clears the started and completed flags, starting sets
 * started, and any completion check at once marks the puzzle complete and calls
 * CompletePuzzleProcess(true). Save states hold only the two flags and the room ID, with null
 * piece states, and loading calls CompletePuzzleControl when puzzleCompleted is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse {
    // The idea of this file is to be a base example for any casual puzzle to start from

    public class DefaultPuzzle : PuzzleController {

        #region >>>>>>>>> SETUP * FLOW

        protected override void _Setup() {
            puzzleCompleted = false;
            puzzleStarted = false;
        }

        public override void _StartPuzzle() {
            puzzleStarted = true;
        }

        public override void PuzzleCheckCompletion() {
            // No condition is checked; any call completes the puzzle.
            puzzleCompleted = true;

            CompletePuzzleProcess(true);
        }

        protected override void _PuzzleCleanup() {

        }

        #endregion

        #region >>>>>>>>> CHEATS

        public override void PenalizeProcess() {

        }

        #endregion

        #region >>>>>>>>> SAVESTATES

        protected override PuzzleSaveState _GenerateSaveState() {
            PuzzlePieceState[] pieceStates = null;

            return new PuzzleSaveState(puzzleStarted, puzzleCompleted, pieceStates, curRoomID);
        }

        protected override void _LoadSaveState(PuzzleSaveState state) {
            if (puzzleCompleted) {
                CompletePuzzleControl();
            }
        }

        protected override void _ReloadSaveState(PuzzleSaveState state) {

        }

        #endregion

        #region >>>>>>>>> OTHER

        public override List<Vector3> GetPuzzlePieces() {
            // Returns null rather than an empty list, so callers must handle null.
            return null;
        }
        public override int[] GetPuzzleCompletenessCount() {
            // Both counts stay at their default, giving [0, 0].
            int[] result = new int[2]; // completed, required, fun!

            return result;
        }

        #endregion
    }
}

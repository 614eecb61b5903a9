/*
 * Serializable snapshot of one puzzle's progress: the started and completed flags, the per-piece
 * states and the room ID. All are set once in the constructor and exposed read-only.
 */
using System;

namespace Dollhouse
{
    [Serializable]
    public class PuzzleSaveState
    {
        private bool _started;

        private bool _complete;

        private PuzzlePieceState[] _piecesState;

        private int _roomID;

        public bool started => _started;

        public bool complete => _complete;

        public PuzzlePieceState[] piecesState => _piecesState;

        public int roomID => _roomID;

        /// <summary>
        /// begin becomes started and end becomes complete. states is stored as given, and a null
        /// array makes Setup treat this state as no save.
        /// </summary>
        public PuzzleSaveState(bool begin, bool end, PuzzlePieceState[] states, int roomID)
        {
            _started = begin;
            _complete = end;
            _piecesState = states;
            _roomID = roomID;
        }
    }
}

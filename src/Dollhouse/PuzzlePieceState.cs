/*
 * Serializable record of one puzzle piece: its id and whether it is completed.
 */
using System;

namespace Dollhouse
{
    [Serializable]
    public class PuzzlePieceState
    {
        public int id;

        public bool completed;
    }
}

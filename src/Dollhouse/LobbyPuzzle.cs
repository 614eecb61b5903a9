/*
 * Builds and runs a seeded matching puzzle: _Setup draws half-hour times, gives each lobby clock a
 * different target time and matching cast model, and fills every lobby screen with names and
 * times. On each screen one slot carries a clock's answer and the other slots show decoy movies.
 * The clocks track their own completion, and PuzzleCheckCompletion finishes the puzzle once all of
 * them report complete. Save states keep one completed flag per clock, matched to clocks by array
 * index.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dollhouse {
public class LobbyPuzzle : PuzzleController {
    [Header("Lobby Puzzle Variables")]
    [SerializeField]
    LobbyClockController[] lobbyClocks;
    [SerializeField]
    LobbyPuzzleCastSelector[] castSelectors;
    /// <summary>
    /// Not serialized; filled from the scene in _Setup, in whatever order FindObjectsOfType
    /// returns, and also used by GetPuzzlePieces.
    /// </summary>
    LobbyScreenController[] lobbyScreens;

    [SerializeField]
    string[] answerNames;
    [SerializeField]
    string[] movieNames;

    protected override void _Setup() {
        puzzleCompleted = false;

        lobbyScreens = FindObjectsOfType<LobbyScreenController>();

        // Seeding with the map seed makes every Random call below, including target choice, slot
        // choice and decoys, repeat for the same seed.
        Random.InitState(_api.mapgen.Settings.seed);

        string[] clockNames = _api.local.GetStringValues(answerNames);
        float[] clockVals = new float[clockNames.Length];
        for(int i=0; i<clockNames.Length; i++)
        {
            // The int overload of Range(0,24) yields 0 to 23, so times are minutes from 0 to 690
            // in 30-minute steps; for example 13 gives 390, later shown as 0630.
            clockVals[i] = UnityEngine.Random.Range(0,24)*30f;
            // A missing localized string falls back to its key, read by position from answerNames,
            // so the looked-up array is assumed to line up with it.
            if(clockNames[i] == null || clockNames[i] == string.Empty ) { clockNames[i] = answerNames[i]; }
        }

        string[] mNameVals = _api.local.GetStringValues(movieNames);
        float[] mTimeVals = new float[mNameVals.Length];
        for(int i=0; i<mNameVals.Length; i++)
        {
            mTimeVals[i] = UnityEngine.Random.Range(0,24)*30f;
            if(mNameVals[i] == null || mNameVals[i] == string.Empty) { mNameVals[i] = movieNames[i]; }
        }

        List<int> usedIndexes = new List<int>();
        int index;
        // Rejection sampling gives each clock a different answer index, so there must be at least
        // as many answer names as clocks or the do-while never ends; castSelectors is indexed in
        // step with lobbyClocks.
        for(int i=0; i<lobbyClocks.Length; i++)
        {
            do
            {
                index = Random.Range(0, clockVals.Length);
            }
            while(usedIndexes.Contains(index));
            usedIndexes.Add(index);
            lobbyClocks[i].SetTargetTime(clockVals[index]);

            castSelectors[i].SelectTarget(index);
        }

        List<int> tliIndxs = new List<int>();
        int j = 0; string h = string.Empty; string m = string.Empty;
        // Each screen shows the answer for usedIndexes[j] in a random slot r from 0 to 3, and j
        // walks the clocks in order and wraps, so two clocks over three screens give answers 0, 1,
        // 0. A screen with fewer than r+1 slots shows no answer.
        foreach(LobbyScreenController lsc in lobbyScreens) {
            int r = Random.Range(0,4);
            // Decoys are kept distinct only within one screen, so the movie list needs at least as
            // many entries as decoy slots on the largest screen.
            tliIndxs.Clear();
            for(int i=0; i<lsc.movieNames.Length; i++) {
                if(i == r) {
                    h = Mathf.FloorToInt(clockVals[usedIndexes[j]]/60f).ToString("00");
                    m = Mathf.FloorToInt(clockVals[usedIndexes[j]]%60f).ToString("00");
                    lsc.movieNames[i].text = clockNames[usedIndexes[j]];
                }
                else {
                    do {
                        index = Random.Range(0, mTimeVals.Length);
                    }
                    while(tliIndxs.Contains(index));
                    tliIndxs.Add(index);

                    h = Mathf.FloorToInt(mTimeVals[index]/60f).ToString("00");
                    m = Mathf.FloorToInt(mTimeVals[index]%60f).ToString("00");
                    lsc.movieNames[i].text = mNameVals[index];
                }
                // Times print in 12-hour form: hour 0 becomes 12, so a value of 0 shows as 1200
                // inside the TextMeshPro monospace tag.
                if(h == "00") { h = "12"; }
                lsc.movieTimes[i].text = "<mspace=2em>"+h+m+"</mspace>";
            }
            j++;
            if(j == usedIndexes.Count) { j = 0; }
        }
    }

    public override void _StartPuzzle() {
        puzzleStarted = true;

        for(int i=0; i<lobbyClocks.Length; i++) {
            lobbyClocks[i].StartPuzzle();
        }

        if(todoCounter != null)
        {
            todoCounter.text = "x"+lobbyClocks.Length.ToString();
        }
    }

    public override void PuzzleCheckCompletion() {
        // Once completed, later calls do nothing; a missing or empty clock array never completes.
        if(!puzzleCompleted && lobbyClocks != null && lobbyClocks.Length > 0) {
            puzzleCompleted = true;
            // Starts true and ANDs in each clock, so one unfinished clock leaves it false and the
            // next call checks again.
            for(int i=0; i<lobbyClocks.Length; i++)
            {
                puzzleCompleted &= lobbyClocks[i].complete;
            }

            if(puzzleCompleted) {
                CompletePuzzleProcess(true);
            }
        }
    }

    protected override void _PuzzleCleanup() {
        foreach(LobbyClockController lcc in lobbyClocks) {
            lcc.EndPuzzle();
        }
    }

    public override void PenalizeProcess() {
    }

    protected override PuzzleSaveState _GenerateSaveState() {
        PuzzlePieceState[] tempStates = new PuzzlePieceState[lobbyClocks.Length];
        for(int i=0; i<tempStates.Length; i++) {
            tempStates[i] = new PuzzlePieceState();
            // The id is the clock's array index; _LoadSaveState reads piecesState back by that
            // same index.
            tempStates[i].id = i;
            tempStates[i].completed = lobbyClocks[i].GetComplete();
        }

        PuzzleSaveState ret = new PuzzleSaveState(puzzleStarted, puzzleCompleted, tempStates, curRoomID);
        return ret;
    }

    protected override void _LoadSaveState(PuzzleSaveState state) {
        // Branches on this controller's own flags; only piecesState is read from the argument.
        if(puzzleCompleted) {
            foreach(LobbyClockController lcc in lobbyClocks) {
                lcc.EndPuzzle();
            }
            CompletePuzzleControl(); 
        }
        else if(puzzleStarted) {
            for(int i=0; i<lobbyClocks.Length; i++) {
                lobbyClocks[i].StartPuzzle();
                if(state.piecesState[i].completed) {
                    lobbyClocks[i].SolvePuzzle();
                }
            }

            if(todoCounter != null)
            {
                todoCounter.text = "x"+lobbyClocks.Length.ToString();
            }
        }
    }

    protected override void _ReloadSaveState(PuzzleSaveState state) {
        // Rebuilds through Setup instead of restoring per-clock progress.
        Setup();
    }

    public override List<Vector3> GetPuzzlePieces() {
        List<Vector3> ret = new List<Vector3>();
        // Reports screen positions, not clock positions, as the puzzle pieces.
        for(int i=0; i<lobbyScreens.Length; i++) {
            ret.Add(lobbyScreens[i].transform.position);
        }
        return ret;
    }

    public override int[] GetPuzzleCompletenessCount() {
        // Returns {remaining, total}: three clocks with one complete give {2, 3}.
        int[] count  = new int[2];
        count[0] = 0; count[1] = 0;

        for(int i=0; i<lobbyClocks.Length; i++) {
            if(!lobbyClocks[i].complete) { count[0]++; }
            count[1] += 1;
        }

        return count;
    }
}
}

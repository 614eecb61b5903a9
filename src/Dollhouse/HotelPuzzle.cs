/*
 * Builds a painting-matching puzzle from the scene's paintings, seeded by the map seed. Four
 * distinct painting textures are drawn and their descriptions go to the display texts. Each drawn
 * texture is given an order position on one main-room painting or on pairs of other paintings, and
 * the remaining paintings get decoy textures from outside that set. During play,
 * PuzzleCheckCompletion sums each controller's CheckOrder result and feeds the total back to all
 * of them, finishing once every controller reports complete. Save data stores each controller's
 * checked flag by its index in controllers.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;

namespace Dollhouse
{
    public class HotelPuzzle : PuzzleController
    {
        [Header("Hotel Puzzle Variables")]
        [SerializeField] PaintingPuzzleController[] mainRoomPaintings;
        [SerializeField] Texture[] rightTexture;
        [SerializeField] Texture wrongTexture;
        [SerializeField] Texture orderTexture;
        [SerializeField] Texture finishTexture;
        [SerializeField] TextMeshPro[] displayText;
        [SerializeField] Texture[] paintingTexture;
        [SerializeField] string[] paintingDescID;
        /// <summary>
        /// Number of distinct textures drawn; it is also reported as the total in
        /// GetPuzzleCompletenessCount.
        /// </summary>
        int puzzlePaintingCount = 4;

        PaintingPuzzleController[] controllers;
        int curOrderPos = -1;

        protected override void _Setup() {

            puzzleCompleted = false;

            controllers = FindObjectsOfType<PaintingPuzzleController>();

            // find paintings
            UnityEngine.Random.InitState(_api.mapgen.Settings.seed);
            int rng;
            List<int> usedIndex = new List<int>();
            for (int i = 0; i < puzzlePaintingCount; i++)
            {
                // This is rejection sampling for distinct indices; paintingTexture needs at least
                // puzzlePaintingCount entries or the loop cannot end.
                do
                {
                    rng = UnityEngine.Random.Range(0, paintingTexture.Length);
                } while (usedIndex.Contains(rng));
                usedIndex.Add(rng);
            }

            for (int i = 0; i < displayText.Length; i++)
            {
                // displayText[i] uses the i-th drawn painting, so displayText must not be longer
                // than puzzlePaintingCount. The raw ID is used when the lookup returns the empty
                // default.
                displayText[i].text = _api.local.GetStringValue(paintingDescID[usedIndex[i]], string.Empty);
                if (displayText[i].text == string.Empty)
                {
                    displayText[i].text = paintingDescID[usedIndex[i]];
                }
            }

            for (int i = 0; i < controllers.Length; i++)
            {
                // Resetting every controller to -1 clears positions left by any earlier Setup run
                // before new ones are assigned.
                controllers[i].SetOrderPosition(-1);
            }
            curOrderPos = -1;
            // One main-room painting, chosen at random, gets order 0 and the first drawn texture.
            rng = UnityEngine.Random.Range(0, mainRoomPaintings.Length);
            mainRoomPaintings[rng].SetOrderPosition(0);
            mainRoomPaintings[rng].SetPaintingTexture(paintingTexture[usedIndex[0]]);
            if (0 < rightTexture.Length)
            {
                mainRoomPaintings[rng].SetRightTexture(rightTexture[0]);
            }
            mainRoomPaintings[rng].SetOrderTexture(orderTexture);

            // Counts the controllers outside mainRoomPaintings, plus one because the loop below
            // starts at 1. For example, 10 controllers with 3 main-room paintings give 8, allowing
            // i from 1 to 7.
            int remainingPaintings = controllers.Length - mainRoomPaintings.Length + 1;

            // i / 2 maps i = 1 to order 0 and the pairs 2-3, 4-5 and 6-7 to orders 1, 2 and 3.
            // With enough paintings, order 0 therefore gets one painting besides the main-room
            // one, and each other order gets two.
            for (int i = 1; i < usedIndex.Count * 2 && i < remainingPaintings; i++)
            {
                int paintingIndex;
                bool contain;
                do
                {
                    // Redraws until it finds a controller that is neither already tagged nor in
                    // mainRoomPaintings.
                    paintingIndex = UnityEngine.Random.Range(0, controllers.Length);
                    contain = controllers[paintingIndex].GetIsTagged();
                    foreach (var paint in mainRoomPaintings)
                    {
                        if (controllers[paintingIndex] == paint)
                        {
                            contain = true;
                        }
                    }
                } while (contain);
                controllers[paintingIndex].SetOrderPosition(i / 2);
                controllers[paintingIndex].SetPaintingTexture(paintingTexture[usedIndex[i / 2]]);
                if (i / 2 < rightTexture.Length)
                {
                    controllers[paintingIndex].SetRightTexture(rightTexture[i / 2]);
                }
                controllers[paintingIndex].SetOrderTexture(orderTexture);
            }

            // fill up with random paintings
            for (int i = 0; i < controllers.Length; i++)
            {
                // Untagged paintings get a texture outside the four drawn ones, so they cannot
                // match any order. This needs paintingTexture to hold more than
                // puzzlePaintingCount textures whenever a painting is left untagged.
                if (!controllers[i].GetIsTagged())
                {
                    do
                    {
                        rng = UnityEngine.Random.Range(0, paintingTexture.Length);
                    } while (usedIndex.Contains(rng));
                    controllers[i].SetPaintingTexture(paintingTexture[rng]);
                }
                // Every painting, tagged or not, gets the wrong texture.
                controllers[i].SetWrongTexture(wrongTexture);
            }
        }
        public override void _StartPuzzle() {
            puzzleStarted = true;

            for (int i = 0; i < controllers.Length; i++)
            {
                controllers[i].StartPuzzle();
            }

            // setup puzzle stuff
            int tagCount = 0;
            for (int i = 0; i < controllers.Length; i++)
            {
                puzzleCompleted &= controllers[i].complete;
                if (!controllers[i].complete && controllers[i].GetIsTagged())
                {
                    tagCount++;
                }
            }

            if (todoCounter != null)
            {
                todoCounter.text = "x" + tagCount.ToString();
            }
        }

        public override void PuzzleCheckCompletion() {
            
            if (!puzzleCompleted && controllers != null && controllers.Length > 0) {

                // The flag starts true and any incomplete controller clears it, so untagged
                // paintings must also report complete for the puzzle to finish.
                puzzleCompleted = true;

                int currentTotal = 0;
                // Check paintings for completion
                for (int i = 0; i < controllers.Length; i++)
                {
                    puzzleCompleted &= controllers[i].complete;
                    currentTotal += controllers[i].CheckOrder();
                }
                for(int i = 0; i < controllers.Length; i++)
                {
                    // The summed CheckOrder results are broadcast so that each painting sees the
                    // shared order progress.
                    controllers[i].SetCurrentOrderPos(currentTotal);
                }
                if (puzzleCompleted)
                {
                    CompletePuzzleProcess(true);
                }
            }
        }

        // called when puzzle is completed
        protected override void _PuzzleCleanup() {

            for(int i = 0; i < controllers.Length; i++)
            {
                controllers[i].EndPuzzle();
                // Only tagged paintings switch to finishTexture; decoys keep their textures.
                if (controllers[i].GetIsTagged())
                {
                    controllers[i].SetPaintingTexture(finishTexture);
                }
            }
        }

        public override void PenalizeProcess() {
        }

        protected override PuzzleSaveState _GenerateSaveState() {
            PuzzlePieceState[] pieceState = new PuzzlePieceState[controllers.Length];
            for (int i = 0; i < pieceState.Length; i++)
            {
                pieceState[i] = new PuzzlePieceState();
                pieceState[i].id = i;
                // Stores the checked flag rather than complete; loading restores it with
                // SetIsChecked by the same index.
                pieceState[i].completed = controllers[i].GetIsChecked();
            }
            return new PuzzleSaveState(puzzleStarted, puzzleCompleted, pieceState,curRoomID);
        }

        protected override void _LoadSaveState(PuzzleSaveState state) {
            if (puzzleCompleted)
            {
                // apply finish texture
                for (int i = 0; i < controllers.Length; i++)
                {
                    if (controllers[i].GetIsTagged())
                    {
                        controllers[i].SetPaintingTexture(finishTexture);
                    }
                }
                CompletePuzzleControl();
            }
            else if (puzzleStarted)
            {
                // setup puzzle stuff
                for (int i = 0; i < controllers.Length; i++)
                {
                    controllers[i].StartPuzzle();
                    // Indexing state.piecesState by controller index requires the controllers to
                    // come back in the order they were saved.
                    controllers[i].SetIsChecked(state.piecesState[i].completed);
                }
                int tagCount = 0;
                for (int i = 0; i < controllers.Length; i++)
                {
                    puzzleCompleted &= controllers[i].complete;
                    if (!controllers[i].complete && controllers[i].GetIsTagged())
                    {
                        tagCount++;
                    }
                }
                if (todoCounter != null)
                {
                    todoCounter.text = "x" + tagCount.ToString();
                }
            }
        }
        protected override void _ReloadSaveState(PuzzleSaveState state)
        {
            // Restores nothing from the saved pieces; it calls Setup again, so the seeded layout
            // is drawn afresh.
            Setup();
        }

        public override List<Vector3> GetPuzzlePieces()
        {
            List<Vector3> positions = new List<Vector3>();
            for (int i = 0; i < controllers.Length; i++)
            {
                // Only incomplete paintings are reported, untagged ones included.
                if (!controllers[i].complete)
                {
                    positions.Add(controllers[i].transform.position);
                }
            }
            return positions;
        }

        public override int[] GetPuzzleCompletenessCount()
        {
            int[] count = new int[2];
            count[0] = 0;
            // The total is fixed at puzzlePaintingCount, while slot 0 counts complete tagged
            // paintings.
            count[1] = puzzlePaintingCount;
            for (int i = 0; i < controllers.Length; i++)
            {
                if (controllers[i].complete && controllers[i].GetIsTagged())
                {
                    count[0]++;
                }

            }
            return count;
        }
    }
}

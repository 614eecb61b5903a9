/*
 * Turns a scene's body-bag clues into a seeded subset-sum puzzle. _Setup activates a random number
 * of existing clue objects and spawns more at placeholder spots, giving each a value, then picks a
 * target total from those values. The player selects bags, and PuzzleCheckCompletion compares the
 * sum of the selected values with the target. The clues list built in _Setup is the shared state
 * that every later method walks. Save data refers to clues only by list index, so the list must be
 * rebuilt in the same order before a save is applied.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Dollhouse
{
    public class HospitalPuzzle : PuzzleController
    {
        [Header("Hospital Puzzle Variables")]
        [Range(1,4)]
        [SerializeField] float multiplier = 2;
        [SerializeField] BodyBagClueController original;
        [SerializeField] float incrementChance = 0.5f;
        [SerializeField] GameObject bodyBagClue;
        [SerializeField] int minBodyBag = 3;
        
        private float targetValue;
        private List<BodyBagClueController> clues;

        protected override void _Setup() {

            puzzleCompleted = false;

            BodyBagPlaceholder[] bagPlaceholders = FindObjectsOfType<BodyBagPlaceholder>();
            BodyBagClueController[] bodyBagClueControllers = FindObjectsOfType<BodyBagClueController>();

            // Seeding from the map seed makes the bag count, the values and the target repeat for
            // the same map.
            Random.InitState(_api.mapgen.Settings.seed);

            clues = new List<BodyBagClueController>();

            // get number of body bags to spawn
            int targetNumberOfBodyBags = (bagPlaceholders.Length+bodyBagClueControllers.Length) > 0 ? Random.Range(1, (bagPlaceholders.Length + bodyBagClueControllers.Length) + 1) : 0;

            //get total sum
            int increment = 1;
            // Running total of all assigned values; it starts at 1, the value given to the
            // original clue. Because the int Random.Range excludes its max, the bag count above
            // falls from 1 to the number of placeholders plus clue objects, or is 0 when there are
            // none.
            int currentSum = increment;

            if (original != null)
            {
                original.SelectKnife();
                original.HideBody();
                original.SetValue(increment);
                // When present, the original holds value 1 and sits at index 0, so it is counted
                // first toward the minimum-bag sum below.
                clues.Add(original);
            }
            int tempIncrement = currentSum;
            // Random.value reaches incrementChance with a probability of about one minus
            // incrementChance, so a higher incrementChance makes growth less likely. When the test
            // passes here, the next value becomes 2.
            if (Random.value >= incrementChance)
            {
                increment = tempIncrement + 1;
            }

            // turn active body bags
            for (int i = 0; i < bodyBagClueControllers.Length; i++)
            {
                // The original already took its value above, so it is skipped here rather than
                // destroyed.
                if(bodyBagClueControllers[i] != original)
                {
                    // Subtracting one leaves the original out of the count, so up to
                    // targetNumberOfBodyBags bags are added beside it. The running sum must stay
                    // below 100.
                    if (clues.Count - 1 < targetNumberOfBodyBags && currentSum < 100)
                    {
                        bodyBagClueControllers[i].SelectKnife();
                        bodyBagClueControllers[i].HideBody();
                        bodyBagClueControllers[i].SetValue(increment);
                        clues.Add(bodyBagClueControllers[i]);
                        currentSum += increment;

                        if (Random.value >= incrementChance)
                        {
                            // Setting the next value to the sum plus one makes it larger than all
                            // earlier values together: values 1, 2, 4, 8 give sums 1, 3, 7, 15.
                            // When the test fails the same value repeats, e.g. 1, 2, 2, 5, so more
                            // than one selection can reach the same total.
                            increment = currentSum + 1;
                        }
                    }
                    else
                    {
                        // Clue objects beyond the chosen count are removed from the scene.
                        Destroy(bodyBagClueControllers[i].gameObject);
                    }
                }            
            }

            // turn empty body bags
            for (int i = 0; i < bagPlaceholders.Length; i++)
            {
                // Uses the same limits as the loop above; placeholders are only consumed while
                // room remains, and leftover placeholders stay in the scene.
                if (clues.Count - 1 < targetNumberOfBodyBags && currentSum < 100 && bodyBagClue != null)
                {
                    GameObject instance = Instantiate(bodyBagClue);
                    // Copying the parent and the local position, rotation and scale puts the
                    // spawned bag exactly where the placeholder stood.
                    instance.transform.SetParent(bagPlaceholders[i].transform.parent);
                    instance.transform.localPosition = bagPlaceholders[i].transform.localPosition;
                    instance.transform.localEulerAngles = bagPlaceholders[i].transform.localEulerAngles;
                    instance.transform.localScale = bagPlaceholders[i].transform.localScale;
                    BodyBagClueController bbCC = instance.GetComponent<BodyBagClueController>();
                    if(bbCC != null)
                    {
                        bbCC.SelectKnife();
                        bbCC.HideBody();
                        bbCC.SetValue(increment);
                        clues.Add(bbCC);
                        currentSum += increment;

                        if (Random.value >= incrementChance)
                        {
                            increment = currentSum + 1;
                        }
                    }
                    // Destroy takes effect at the end of the frame, so the placeholder is
                    // deactivated first to vanish at once.
                    bagPlaceholders[i].gameObject.SetActive(false);
                    Destroy(bagPlaceholders[i].gameObject);
                }
            }
        
            // find puzzle solution value
            int realtargetIncrement = 0;
            // The target's lower bound is the sum of the first minBodyBag values, original first.
            // For example, values 1, 2, 4, 8 with minBodyBag 3 give 7.
            for(int i = 0; i < clues.Count && i < minBodyBag; i++)
            {
                realtargetIncrement += clues[i].value;
            }

            // The int Random.Range excludes its max, so with the example sum of 15 the target lies
            // from 7 through 14. The cap of 99 keeps the target at two digits.
            targetValue = Random.Range(realtargetIncrement, Mathf.Min(99, currentSum));

        }
        public override void _StartPuzzle() {
            puzzleStarted = true;

            foreach(BodyBagClueController clue in clues)
            {
                clue.ShowBody();
            }

            if(todoCounter != null)
            {
                // The "00" format pads to two digits, so a target of 7 shows as x07.
                todoCounter.text = "x" + targetValue.ToString("00") ;
            }
        }

        public override void PuzzleCheckCompletion() {
            
            if (!puzzleCompleted && clues != null) {

                // Only selected clues are summed. Completion needs exact equality, so overshooting
                // the target does not complete the puzzle.
                int currentSum = 0;
                for(int i = 0; i < clues.Count; i++)
                {
                    if (clues[i].selected)
                    {
                        currentSum += clues[i].value;
                    }
                }
                puzzleCompleted = currentSum == targetValue;

                if (puzzleCompleted) {
                    CompletePuzzleProcess(true);
                }
            }
        }

        // called when puzzle is completed
        protected override void _PuzzleCleanup() {
            for(int i = 0; i < clues.Count; i++)
            {
                clues[i].Cleanup();
            }
        }

        public override void PenalizeProcess() {
        }

        protected override PuzzleSaveState _GenerateSaveState() {
            // Each entry records a clue's list index and whether that clue is selected.
            PuzzlePieceState[] pieceState = new PuzzlePieceState[clues.Count];
            for( int i = 0; i < pieceState.Length; i++)
            {
                pieceState[i] = new PuzzlePieceState();
                pieceState[i].id = i;
                pieceState[i].completed = clues[i].selected;
            }
            return new PuzzleSaveState(puzzleStarted, puzzleCompleted, pieceState,curRoomID);
        }

        protected override void _LoadSaveState(PuzzleSaveState state) {
            if (puzzleCompleted)
            {
                for (int i = 0; i < clues.Count; i++)
                {
                    clues[i].Cleanup();
                }
                CompletePuzzleControl();
            }
            else if (puzzleStarted)
            {
                for(int i = 0; i < clues.Count; i++)
                {
                    clues[i].ShowBody();
                    // piecesState[i] is read by clue index, so the saved array must be at least
                    // clues.Count long and in the same order.
                    if (state.piecesState[i].completed)
                    {
                        clues[i].KnifeSelected();
                    }
                }
                // setup puzzle stuff
                if (todoCounter != null)
                {
                    todoCounter.text = "x" + targetValue.ToString("00");
                }
            }
        }
        protected override void _ReloadSaveState(PuzzleSaveState state)
        {
            // Progress is restored only for a started, unfinished puzzle; otherwise nothing
            // changes.
            if(puzzleStarted && !puzzleCompleted)
            {
                for (int i = 0; i < clues.Count; i++)
                {
                    clues[i].ShowBody();
                    if (state.piecesState[i].completed)
                    {
                        clues[i].KnifeSelected();
                    }
                }
                if (todoCounter != null)
                {
                    todoCounter.text = "x" + targetValue.ToString("00");
                }
            }
        }

        public override List<Vector3> GetPuzzlePieces()
        {
            List<Vector3> positions = new List<Vector3>();
            for (int i = 0; i < clues.Count; i++)
            {
                // Selected clues are included as well as unselected ones.
                positions.Add(clues[i].transform.position);
            }
            return positions;
        }
        public override int[] GetPuzzleCompletenessCount()
        {
            // Slot 0 counts selected clues, and slot 1 counts all clues.
            int[] count = new int[2];
            count[0] = 0;
            count[1] = 0;
            for (int i = 0; i < clues.Count; i++)
            {
                if (clues[i].selected)
                {
                    count[0]++;
                }
                count[1]++;
            }
            return count;
        }
    }
}

/*
 * Runs a TV channel puzzle. The pursuer persona fixes one target channel, every TV in the scene is
 * told that channel, and surplus TVs are dropped from the puzzle by a seeded draw so that a set
 * number stay in play. An answer TV stays non-interactive with its light off until _StartPuzzle,
 * then shows the target channel, and the player must bring puzzlesToSolve TVs to the complete
 * state. PuzzleCheckCompletion counts complete TVs, and _PuzzleCleanup switches the answer TV to
 * the finish image. The save methods store each TV's complete flag by its index in controllers.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Dollhouse
{
    public class HousePuzzle : PuzzleController
    {
        [Header("House Puzzle Variables")]
        [SerializeField] int numberOfPuzzles = 3;
        /// <summary>
        /// Multiplies numberOfPuzzles to size the pool of puzzle TVs kept in play, which leaves
        /// spares beyond those that must be solved.
        /// </summary>
        [SerializeField] int bufferFactor = 2;
        [SerializeField] Renderer answerTV;
        [SerializeField] GameObject answerTVBox;
        [SerializeField] GameObject answerTVLight;
        [SerializeField] TVPuzzleController[] roomTVScreens;

        private TVPuzzleController[] controllers;
        /// <summary>
        /// Channel index shared by all TVs; it also indexes roomTVScreens[0].channels on the answer
        /// TV.
        /// </summary>
        private int targetChannel;
        private int puzzlesToSolve;

        protected override void _Setup() {

            puzzleCompleted = false;

            // get target tv channel
            switch (_api.levelProgress.pursuerPersona)
            {
                // Alice and any persona not listed both map to channel 0, and the others map to 1
                // through 5. roomTVScreens[0].channels must cover whichever index is chosen.
                case KillableCharType.Alice:
                default:
                    targetChannel = 0;
                    break;
                case KillableCharType.Dahlia:
                    targetChannel = 1;
                    break;
                case KillableCharType.Evelyn:
                    targetChannel = 2;
                    break;
                case KillableCharType.Ivy:
                    targetChannel = 3;
                    break;
                case KillableCharType.Katherine:
                    targetChannel = 4;
                    break;
                case KillableCharType.Vesper:
                    targetChannel = 5;
                    break;
            }



            // Until the puzzle starts, the answer TV shows the first room screen's default
            // texture, sits on the Default layer and has its light off.
            answerTV.material.SetTexture("_MainTex", roomTVScreens[0].defaultTex);
            answerTV.gameObject.layer = LayerMask.NameToLayer("Default");
            answerTVBox.layer = LayerMask.NameToLayer("Default");
            answerTVLight.SetActive(false);

            controllers = FindObjectsOfType<TVPuzzleController>();

            for(int i = 0; i < controllers.Length; i++)
            {
                // Every TV gets the target, including those later marked as not part of the
                // puzzle.
                controllers[i].SetTargetChannel(targetChannel);
            }

            // For example, 12 TVs with bufferFactor 2, numberOfPuzzles 3 and 2 room screens give
            // 12 - (6 + 2) = 4 TVs to drop, leaving 8 in play. A zero or negative result skips the
            // loop.
            int extraPieces = controllers.Length - (((bufferFactor * numberOfPuzzles) + roomTVScreens.Length));
            

            int rnd = 0;
            bool match = false;
            UnityEngine.Random.InitState(_api.mapgen.Settings.seed);
            
            for(int i = 0; i < extraPieces; i++)
            {
                
                do
                {
                    // Redraws until it finds a TV that is not a room screen and is still a puzzle
                    // TV. No TV is dropped twice, and room screens are never dropped.
                    rnd = UnityEngine.Random.Range(0, controllers.Length);
                    match = true;
                    foreach (var rTV in roomTVScreens)
                    {
                        match &= (rTV != controllers[rnd]);
                    }
                    match &= controllers[rnd].isPuzzle;
                } while (!match);
                controllers[rnd].SetNotPuzzle();            
            }

            // In the example above, 3 + 2 = 5 TVs must be solved out of the 8 in play; the number
            // is capped at the count of TVs found.
            puzzlesToSolve = numberOfPuzzles + roomTVScreens.Length;
            puzzlesToSolve = Mathf.Min(puzzlesToSolve, controllers.Length);
        }
        public override void _StartPuzzle() {
            puzzleStarted = true;
            
            if (controllers != null)
            {
                for (int i = 0; i < controllers.Length; i++)
                {
                    controllers[i].OnPuzzleStart();
                }
            }        

            // Moving the answer TV to the Interactive layer makes it interactive once the puzzle
            // runs.
            answerTV.gameObject.layer = LayerMask.NameToLayer("Interactive");
            answerTVBox.layer = LayerMask.NameToLayer("Interactive");
            answerTVLight.SetActive(true);

            answerTV.material.SetTexture("_MainTex", roomTVScreens[0].channels[targetChannel]);
            answerTV.material.SetTexture("_EmissionMap", roomTVScreens[0].channels[targetChannel]);
            // The emission uses the target channel image at full strength; cleanup lowers it to
            // 0.5.
            answerTV.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(1));

            // setup puzzle stuff
            if (todoCounter != null)
            {
                todoCounter.text = "x" + puzzlesToSolve.ToString();
            }
        }

        public override void PuzzleCheckCompletion() {
            
            if (!puzzleCompleted && controllers != null && controllers.Length > 0) {

                int currentTotal = 0;

                // Check TVs for completion
                for (int i = 0; i < controllers.Length; i++)
                {
                    if (controllers[i].complete)
                    {
                        currentTotal++;
                    }
                }

                // The puzzle completes only when the count of complete TVs, taken over every TV in
                // controllers, exactly equals puzzlesToSolve.
                puzzleCompleted = currentTotal == puzzlesToSolve;

                if (puzzleCompleted) {
                    CompletePuzzleProcess(true);
                }
            }
        }

        // called when puzzle is completed
        protected override void _PuzzleCleanup() {
            for (int i = 0; i < controllers.Length; i++)
            {
                controllers[i].OnPuzzleFinish();
            }

            answerTV.gameObject.layer = LayerMask.NameToLayer("Default");
            answerTVBox.layer = LayerMask.NameToLayer("Default");
            answerTVLight.SetActive(false);

            // The finish image replaces the channel on both the main map and the emission map.
            answerTV.material.SetTexture("_MainTex", roomTVScreens[0].finishTex);
            answerTV.material.SetTexture("_EmissionMap", roomTVScreens[0].finishTex);
            answerTV.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(.5f));

        }

        public override void PenalizeProcess() {
        }

        protected override PuzzleSaveState _GenerateSaveState() {
            PuzzlePieceState[] pieceState = new PuzzlePieceState[controllers.Length];
            for (int i = 0; i < pieceState.Length; i++)
            {
                pieceState[i] = new PuzzlePieceState();
                pieceState[i].id = i;
                pieceState[i].completed = controllers[i].complete;
            }
            return new PuzzleSaveState(puzzleStarted, puzzleCompleted, pieceState, curRoomID);
        }

        protected override void _LoadSaveState(PuzzleSaveState state) {
            if (puzzleCompleted)
            {
                for (int i = 0; i < controllers.Length; i++)
                {
                    controllers[i].OnPuzzleFinish();
                }
                answerTV.gameObject.layer = LayerMask.NameToLayer("Default");
                answerTVBox.layer = LayerMask.NameToLayer("Default");
                answerTVLight.SetActive(false);
                // A finished save puts the default texture back on the answer TV, not the finish
                // texture that _PuzzleCleanup sets.
                answerTV.material.SetTexture("_MainTex", roomTVScreens[0].defaultTex);
                CompletePuzzleControl();
            }
            else if (puzzleStarted)
            {
                // setup puzzle stuff
                if (controllers != null)
                {
                    for (int i = 0; i < controllers.Length; i++)
                    {
                        controllers[i].OnPuzzleStart();
                        // Saved completion is re-applied by tuning the TV to the target channel.
                        // piecesState is read by controller index, so TVs must come back in their
                        // saved order.
                        if (state.piecesState[i].completed && controllers[i].isPuzzle)
                        {
                            controllers[i].SetCurrentChannel(targetChannel);
                        }
                    }
                }
                answerTV.gameObject.layer = LayerMask.NameToLayer("Interactive");
                answerTVBox.layer = LayerMask.NameToLayer("Interactive");
                answerTVLight.SetActive(true);

                answerTV.material.SetTexture("_MainTex", roomTVScreens[0].channels[targetChannel]);
                answerTV.material.SetTexture("_EmissionMap", roomTVScreens[0].channels[targetChannel]);
                answerTV.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(1));

                if (todoCounter != null)
                {
                    todoCounter.text = "x" + puzzlesToSolve.ToString();
                }
            }
        }
        /// <summary>
        /// Unlike the load path, reload also sets every unsolved puzzle TV to a random channel.
        /// </summary>
        protected override void _ReloadSaveState(PuzzleSaveState state)
        {
            if(puzzleStarted && !puzzleCompleted)
            {
                if (controllers != null)
                {
                    for (int i = 0; i < controllers.Length; i++)
                    {
                        controllers[i].OnPuzzleStart();
                        if (controllers[i].isPuzzle)
                        {
                            if (state.piecesState[i].completed)
                            {
                                controllers[i].SetCurrentChannel(targetChannel);
                            }
                            else
                            {

                                int rng;
                                do
                                {
                                    // Redraws until the channel differs from the target, so a
                                    // reloaded unsolved TV never starts solved; each TV needs at
                                    // least two channels for this loop to end. Random continues
                                    // from its current state here rather than being reseeded.
                                    rng = Random.Range(0, controllers[i].channels.Length);
                                } while (rng == targetChannel);
                                controllers[i].SetCurrentChannel(rng);
                            }
                        }
                    }
                }
                answerTV.gameObject.layer = LayerMask.NameToLayer("Interactive");
                answerTVBox.layer = LayerMask.NameToLayer("Interactive");
                answerTVLight.SetActive(true);

                answerTV.material.SetTexture("_MainTex", roomTVScreens[0].channels[targetChannel]);
                answerTV.material.SetTexture("_EmissionMap", roomTVScreens[0].channels[targetChannel]);
                answerTV.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(1));

                if (todoCounter != null)
                {
                    todoCounter.text = "x" + puzzlesToSolve.ToString();
                }
            }
        }
        public override List<Vector3> GetPuzzlePieces()
        {
            List<Vector3> positions = new List<Vector3>();
            for (int i = 0; i < controllers.Length; i++)
            {
                // Only in-play, unsolved TVs are reported.
                if (controllers[i].isPuzzle && !controllers[i].complete)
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
            // Slot 1 holds the number to solve, while slot 0 counts every complete TV.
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

    }
}

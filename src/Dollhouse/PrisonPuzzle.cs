/*
 * Runs a puzzle centred on one EmilyPuzzleController. _Setup hides every EmilyPuzzleController in
 * the scene, keeps the one farthest from this puzzle, and lays out direction arrows over the map
 * graph that lead toward it. Starting, whether fresh or from a save, hides the room's own Emily
 * object, stops the spinning prop, shows a seeded share of the arrows and starts the chosen Emily.
 * The base class polls PuzzleCheckCompletion every frame while the puzzle is started, and the
 * puzzle completes once that Emily reports complete. Cleanup hides all arrows again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityStandardAssets.Utility;

namespace Dollhouse
{
    public class PrisonPuzzle : PuzzleController
    {
        [Header("Prison Puzzle Variables")]
        [SerializeField]
        private GameObject puzzleRoomEmily;

        [SerializeField]
        private AutoMoveAndRotate spinning;

        [SerializeField]
        private GameObject directionIndicator;

        /// <summary>
        /// Filled by SpawnIndicators in breadth-first discovery order, and that order decides which
        /// arrows the seeded draw in _StartPuzzle and _LoadSaveState shows.
        /// </summary>
        private List<GameObject> spawnedIndicators;

        private EmilyPuzzleController emily;

        /// <summary>
        /// Chance for each arrow to be shown. With 20 arrows, about 6 appear on average.
        /// </summary>
        private float percentShow = 0.3f;

        /// <summary>
        /// Starts each enabled child animator in its Idle_other state at a random time between 0
        /// and 5 seconds, so the animations are offset from one another.
        /// </summary>
        private void Awake()
        {
            foreach (Animator animator in GetComponentsInChildren<Animator>())
            {
                if (animator.enabled)
                {
                    animator.PlayInFixedTime("Idle_other", 0, UnityEngine.Random.Range(0f, 5f));
                }
            }
        }

        protected override void _Setup()
        {
            puzzleCompleted = false;
            puzzleRoomEmily.SetActive(value: true);
            spinning.enabled = true;
            // Every Emily in the scene is hidden here, including the one that is chosen below.
            EmilyPuzzleController[] emilyPuzzles = UnityEngine.Object.FindObjectsOfType<EmilyPuzzleController>();
            foreach (EmilyPuzzleController emilyPuzzleController in emilyPuzzles)
            {
                emilyPuzzleController.HideEmily();
            }
            if (emilyPuzzles.Length > 0)
            {
                // farthest starts below any real distance, so the first candidate is always taken.
                // A later one replaces it only when strictly farther, so a tie keeps the earlier
                // one. With no Emily in the scene, emily keeps its previous value, which
                // SpawnIndicators then reads.
                float farthest = -1f;
                float distance = 0f;
                for (int j = 0; j < emilyPuzzles.Length; j++)
                {
                    distance = Vector3.Distance(base.transform.position, emilyPuzzles[j].transform.position);
                    if (distance > farthest)
                    {
                        farthest = distance;
                        emily = emilyPuzzles[j];
                    }
                }
            }
            SpawnIndicators();
        }

        /// <summary>
        /// Breadth-first walk over the map graph from Emily's node. Each reached neighbour node
        /// gets one hidden arrow, turned to face the node it was first reached from, so following
        /// the arrows leads one step closer to Emily each time.
        /// </summary>
        private void SpawnIndicators()
        {
            Mapgen.MapNode emilyNode = _api.mapgen.GetMapNode(emily.transform.position);
            HashSet<Mapgen.MapNode> visited = new HashSet<Mapgen.MapNode>();
            LinkedList<Mapgen.MapNode> queue = new LinkedList<Mapgen.MapNode>();
            Dictionary<Mapgen.MapNode, int> distances = new Dictionary<Mapgen.MapNode, int>();
            Dictionary<Mapgen.MapNode, GameObject> indicators = new Dictionary<Mapgen.MapNode, GameObject>();
            spawnedIndicators = new List<GameObject>();
            // Emily's own node starts at distance 0. No neighbour step (at least 1) can undercut
            // that, so an arrow spawned on her node keeps its default rotation.
            queue.AddLast(emilyNode);
            distances.Add(emilyNode, 0);
            while (queue.Count > 0)
            {
                Mapgen.MapNode current = queue.First();
                queue.RemoveFirst();
                // Neighbours are queued without checking, so a node can be queued more than once.
                // This check drops the repeats when they are dequeued.
                if (visited.Contains(current))
                {
                    continue;
                }
                visited.Add(current);
                int currentDistance = distances[current];
                foreach (Mapgen.NodeConnector connected in current.connected)
                {
                    Mapgen.MapNode neighbour = connected.to;
                    queue.AddLast(neighbour);
                    int nextDistance = currentDistance + 1;
                    GameObject indicator;
                    if (!indicators.ContainsKey(neighbour))
                    {
                        // One arrow per node, placed on a random nav node of that node's model at
                        // height 0.1, and hidden until the puzzle starts.
                        indicator = UnityEngine.Object.Instantiate(directionIndicator);
                        List<Mapgen.NavNode> navNodes = _api.mapgen.GetMapNodeModelController(neighbour).navNodes;
                        Vector3 position = navNodes[UnityEngine.Random.Range(0, navNodes.Count)].transform.position;
                        position.y = 0.1f;
                        // The instance has no parent, so localPosition is its world position.
                        indicator.transform.localPosition = position;
                        indicators[neighbour] = indicator;
                        spawnedIndicators.Add(indicator);
                        indicator.SetActive(value: false);
                    }
                    else
                    {
                        indicator = indicators[neighbour];
                    }
                    // Nodes are expanded in breadth-first order, so a node's first recorded
                    // distance is already its smallest and this branch runs when the node is first
                    // discovered. Example: Emily's node E, its neighbour A gets distance 1 and
                    // faces E, and A's neighbour B gets 2 and faces A.
                    if (!distances.ContainsKey(neighbour) || nextDistance < distances[neighbour])
                    {
                        distances[neighbour] = nextDistance;
                        // The arrow is moved to the neighbour's centre only so that it can be
                        // aimed at the current node's centre. It is then put back, so it keeps its
                        // nav-node spot but points toward Emily.
                        Vector3 savedPosition = indicator.transform.position;
                        indicator.transform.position = _api.mapgen.MapSpaceToWorldSpace(neighbour);
                        indicator.transform.LookAt(_api.mapgen.MapSpaceToWorldSpace(current));
                        indicator.transform.position = savedPosition;
                    }
                }
            }
        }

        public override void _StartPuzzle()
        {
            puzzleStarted = true;
            puzzleRoomEmily.SetActive(value: false);
            spinning.enabled = false;
            // Seeding with the map seed makes the draws below repeat for the same map and arrow
            // order, so _LoadSaveState shows the same arrows. It also resets the global Random
            // state for any later caller.
            UnityEngine.Random.InitState(_api.mapgen.Settings.seed);
            foreach (GameObject spawnedIndicator in spawnedIndicators)
            {
                if (UnityEngine.Random.value < percentShow)
                {
                    spawnedIndicator.SetActive(value: true);
                }
            }
            emily.StartPuzzle();
            if (todoCounter != null)
            {
                todoCounter.text = "x1";
            }
        }

        public override void PuzzleCheckCompletion()
        {
            // The completed check makes completion run only once, even though the base Update
            // keeps polling afterwards. Completion here plays no end sound.
            if (!puzzleCompleted && emily != null)
            {
                puzzleCompleted = emily.complete;
                if (puzzleCompleted)
                {
                    CompletePuzzleProcess(playAudio: false);
                }
            }
        }

        protected override void _PuzzleCleanup()
        {
            // Undoes the started look: every arrow is hidden and the spinning prop restarts. The
            // room's Emily object is not shown again here.
            for (int i = 0; i < spawnedIndicators.Count; i++)
            {
                spawnedIndicators[i].gameObject.SetActive(value: false);
            }
            spinning.enabled = true;
        }

        public override void PenalizeProcess()
        {
        }

        protected override PuzzleSaveState _GenerateSaveState()
        {
            // An empty but non-null array. Setup treats a stored state whose piecesState is
            // non-null as a save to load.
            PuzzlePieceState[] states = new PuzzlePieceState[0];
            return new PuzzleSaveState(puzzleStarted, puzzleCompleted, states, curRoomID);
        }

        protected override void _LoadSaveState(PuzzleSaveState state)
        {
            // The flags were copied from state by LoadSaveState one frame earlier. The completed
            // branch uses CompletePuzzleControl only, so there is no hint deactivation, HUD
            // clearing, scare or sound.
            if (puzzleCompleted)
            {
                for (int i = 0; i < spawnedIndicators.Count; i++)
                {
                    spawnedIndicators[i].gameObject.SetActive(value: false);
                }
                puzzleRoomEmily.SetActive(value: true);
                spinning.enabled = true;
                CompletePuzzleControl();
            }
            else if (puzzleStarted)
            {
                puzzleRoomEmily.SetActive(value: false);
                spinning.enabled = false;
                // Same seeding and draw as _StartPuzzle, so the arrows shown match the ones shown
                // when the puzzle was first started.
                UnityEngine.Random.InitState(_api.mapgen.Settings.seed);
                foreach (GameObject spawnedIndicator in spawnedIndicators)
                {
                    if (UnityEngine.Random.value < percentShow)
                    {
                        spawnedIndicator.SetActive(value: true);
                    }
                }
                if (todoCounter != null)
                {
                    todoCounter.text = "x1";
                }
                emily.StartPuzzle();
            }
        }

        protected override void _ReloadSaveState(PuzzleSaveState state)
        {
            // Unlike _LoadSaveState, the arrows are not drawn again here. They keep whatever
            // active state they already have.
            if (puzzleStarted && !puzzleCompleted)
            {
                puzzleRoomEmily.SetActive(value: false);
                spinning.enabled = false;
                emily.StartPuzzle();
                if (todoCounter != null)
                {
                    todoCounter.text = "x1";
                }
            }
        }

        public override List<Vector3> GetPuzzlePieces()
        {
            List<Vector3> list = new List<Vector3>();
            // The puzzle has a single piece, the chosen Emily's position.
            list.Add(emily.transform.position);
            return list;
        }

        public override int[] GetPuzzleCompletenessCount()
        {
            // A fixed pair of 0 and 1 that does not change with puzzleCompleted.
            return new int[2]
            {
                0,
                1
            };
        }
    }
}

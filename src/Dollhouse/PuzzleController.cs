/*
 * Abstract base that runs the lifecycle shared by puzzles. Setup calls the subclass _Setup, then
 * either loads the stored PuzzleSaveState or stores a fresh one. StartPuzzle turns on lights and
 * emission, plays the start clip and calls _StartPuzzle, after which Update polls
 * PuzzleCheckCompletion while the puzzle is started. Completion goes through
 * CompletePuzzleControl, which sets the completed flag, calls _PuzzleCleanup and swaps the closed
 * master-key cage for the open one. The puzzleStarted and puzzleCompleted flags are shared with
 * subclasses, and optional child hint and reveal controllers are driven at each stage.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Dollhouse
{
    [System.Serializable]
    public abstract class PuzzleController : MonoBehaviour
    {
        /// <summary>
        /// Filled in Start from the singleton when not already set. Setup, StartPuzzle and both
        /// completion methods read it.
        /// </summary>
        protected DollhouseAPI _api;

        [Header("General Puzzle Variables")]
        [SerializeField]
        private Transform playerRespawnTransform;

        [SerializeField]
        protected GameObject masterKeyCage;

        [SerializeField]
        protected GameObject masterKeyCageOpen;

        private PuzzleHintController hint;

        private PuzzleRevealController reveal;

        [SerializeField]
        protected bool startPuzzle;

        protected bool puzzleStarted;

        protected bool puzzleCompleted;

        [SerializeField]
        protected GameObject[] puzzleLights;

        [SerializeField]
        protected Renderer[] puzzleLightEmissions;

        [SerializeField]
        protected TextMeshPro todoCounter;

        [Header("SFX Variables")]
        [SerializeField]
        private AudioClip sfxPuzzleStart;

        [SerializeField]
        private AudioClip sfxPuzzleEnd;

        public bool hasStarted => puzzleStarted;

        public bool isCompleted => puzzleCompleted;

        /// <summary>
        /// Looked up again on every read, from the map room under this object's position.
        /// </summary>
        protected int curRoomID
        {
            get
            {
                Mapgen.MapRoom room = _api.mapgen.GetRoom(base.transform.position);
                return _api.mapgen.GetRoomID(room);
            }
        }

        /// <summary>
        /// Falls back to this object's own transform when no respawn transform is assigned.
        /// </summary>
        public Transform PlayerSpawnTransform
        {
            get
            {
                if (playerRespawnTransform == null)
                {
                    return base.transform;
                }
                return playerRespawnTransform;
            }
        }

        public GameObject GetMasterKeyObject()
        {
            // Inactive children are searched too, so a key under a hidden object is still found.
            // Returns null when there is no key.
            MasterKeyController masterKey = GetComponentInChildren<MasterKeyController>(includeInactive: true);
            if (masterKey != null)
            {
                return masterKey.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Puts the puzzle into its idle look: closed cage shown, open cage hidden, both flags
        /// cleared, lights off and emission off.
        /// </summary>
        private void Start()
        {
            if (_api == null)
            {
                _api = Singleton<DollhouseAPI>.Instance;
            }
            if (masterKeyCage != null)
            {
                masterKeyCage.SetActive(value: true);
            }
            if (masterKeyCageOpen != null)
            {
                masterKeyCageOpen.SetActive(value: false);
            }
            puzzleStarted = false;
            puzzleCompleted = false;
            foreach (GameObject puzzleLight in puzzleLights)
            {
                if (puzzleLight != null)
                {
                    puzzleLight.SetActive(value: false);
                }
            }
            foreach (Renderer renderer in puzzleLightEmissions)
            {
                if (renderer != null)
                {
                    // Renderer.materials gives this renderer its own material instances, so
                    // changing the keyword leaves other renderers that share the asset alone.
                    Material[] materials = renderer.materials;
                    foreach (Material material in materials)
                    {
                        material.DisableKeyword("_EMISSION");
                    }
                }
            }
            // Only active children are searched. The reveal is handed the hint it works with.
            hint = GetComponentInChildren<PuzzleHintController>();
            reveal = GetComponentInChildren<PuzzleRevealController>();
            if (reveal != null)
            {
                reveal.SetHint(hint);
            }
            if (todoCounter != null)
            {
                todoCounter.gameObject.SetActive(value: true);
            }
        }

        /// <summary>
        /// Polling continues after completion as long as puzzleStarted stays true, so
        /// PuzzleCheckCompletion has to ignore calls once the puzzle is completed.
        /// </summary>
        private void Update()
        {
            if (puzzleStarted)
            {
                PuzzleCheckCompletion();
            }
        }

        /// <summary>
        /// Runs in this order: lights and emission, start clip, subclass _StartPuzzle, then the
        /// tutorial sequence on a tutorial map or the HUD objective plus reveal elsewhere, and last
        /// the hint becomes interactive.
        /// </summary>
        public void StartPuzzle()
        {
            foreach (GameObject puzzleLight in puzzleLights)
            {
                if (puzzleLight != null)
                {
                    puzzleLight.SetActive(value: true);
                }
            }
            foreach (Renderer renderer in puzzleLightEmissions)
            {
                if (renderer != null)
                {
                    Material[] materials = renderer.materials;
                    foreach (Material material in materials)
                    {
                        material.EnableKeyword("_EMISSION");
                    }
                }
            }
            _api.interactionController.PlayTargetClip(sfxPuzzleStart);
            _StartPuzzle();
            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("puzzleStart");
            }
            else
            {
                _api.UI.hudDisplay.ShowTargetObjective("puzzlestart");
                ActivateReveal();
            }
            if (hint != null)
            {
                hint.Activate();
            }
        }

        public void ActivateReveal(bool playSound = true)
        {
            if (reveal != null)
            {
                reveal.Activate(this, playSound);
            }
        }

        public void DeactivateReveal()
        {
            if (reveal != null)
            {
                reveal.Deactivate();
            }
        }

        /// <summary>
        /// Returns Vector3.zero when there is no reveal, which callers cannot tell apart from a
        /// reveal placed at the origin.
        /// </summary>
        public Vector3 GetRevealPosition()
        {
            if (reveal != null)
            {
                return reveal.transform.position;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Restores the started look after a load, with no start clip, subclass hook or HUD
        /// objective. It runs right after LoadSaveState has set puzzleStarted from the state, and
        /// it also runs for a completed puzzle. _ActivateLoadSaveState switches the reveal on again
        /// one frame later.
        /// </summary>
        private void StartPuzzleFromLoad()
        {
            if (puzzleStarted)
            {
                foreach (GameObject puzzleLight in puzzleLights)
                {
                    if (puzzleLight != null)
                    {
                        puzzleLight.SetActive(value: true);
                    }
                }
                foreach (Renderer renderer in puzzleLightEmissions)
                {
                    if (renderer != null)
                    {
                        Material[] materials = renderer.materials;
                        foreach (Material material in materials)
                        {
                            material.EnableKeyword("_EMISSION");
                        }
                    }
                }
                if (hint != null)
                {
                    hint.Activate();
                }
                ActivateReveal(playSound: false);
            }
        }

        /// <summary>
        /// Completion for live play. CompletePuzzleControl runs first, so the hint already shows
        /// its complete view, and hint.Deactivate keeps that view.
        /// </summary>
        public void CompletePuzzleProcess(bool playAudio = true)
        {
            CompletePuzzleControl();
            if (hint != null)
            {
                hint.Deactivate();
            }
            if (reveal != null)
            {
                reveal.Deactivate();
            }
            _api.UI.hudDisplay.ClearPuzzleObjective();
            // A scare fires on a coin flip only when more than 20 seconds have passed since the
            // last one. Example: last scare at 100 s and now 125 s gives 25 > 20, so there is a
            // 50% chance.
            if (Time.time - _api.scaresManager.lastScareTime > 20f && UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {
                _api.scaresManager.Scare(isEvent: true);
            }
            if (playAudio)
            {
                _api.interactionController.PlayTargetClip(sfxPuzzleEnd);
            }
        }

        /// <summary>
        /// Shared by live completion and by loading a completed save. It sets the flag before
        /// calling _PuzzleCleanup, and it adds no sound, scare or HUD clearing;
        /// CompletePuzzleProcess adds those.
        /// </summary>
        protected void CompletePuzzleControl()
        {
            puzzleCompleted = true;
            _PuzzleCleanup();
            if (masterKeyCage != null)
            {
                masterKeyCage.SetActive(value: false);
            }
            if (masterKeyCageOpen != null)
            {
                masterKeyCageOpen.SetActive(value: true);
            }
            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("puzzleDone");
            }
            else
            {
                _api.UI.hudDisplay.ShowTargetObjective("masterkey");
            }
            if (hint != null)
            {
                hint.ShowComplete();
            }
        }

        /// <summary>
        /// Subclass hooks: _StartPuzzle runs inside StartPuzzle, PuzzleCheckCompletion runs from
        /// Update, and _PuzzleCleanup runs from CompletePuzzleControl.
        /// </summary>
        public abstract void _StartPuzzle();

        public abstract void PuzzleCheckCompletion();

        protected abstract void _PuzzleCleanup();

        public abstract void PenalizeProcess();

        protected abstract PuzzleSaveState _GenerateSaveState();

        /// <summary>
        /// _LoadSaveState runs one frame after LoadSaveState, and _ReloadSaveState runs at once
        /// inside ReloadSaveState. In both cases the flags have already been copied from the state.
        /// </summary>
        protected abstract void _LoadSaveState(PuzzleSaveState state);

        protected abstract void _ReloadSaveState(PuzzleSaveState state);

        public PuzzleSaveState GenerateSaveState()
        {
            return _GenerateSaveState();
        }

        /// <summary>
        /// Null states are ignored. The flags are copied at once, so StartPuzzleFromLoad in Setup
        /// sees them, while the subclass restore waits one frame in the coroutine.
        /// </summary>
        public void LoadSaveState(PuzzleSaveState state)
        {
            if (state != null)
            {
                puzzleStarted = state.started;
                puzzleCompleted = state.complete;
                StartCoroutine(_ActivateLoadSaveState(state));
            }
        }

        /// <summary>
        /// Restores at once rather than a frame later. When the puzzle is not completed, the cage
        /// is closed again and the hint shows its default view. Lights and the reveal are left as
        /// they are.
        /// </summary>
        public void ReloadSaveState(PuzzleSaveState state)
        {
            if (state != null)
            {
                puzzleStarted = state.started;
                puzzleCompleted = state.complete;
                _ReloadSaveState(state);
                if (!puzzleCompleted)
                {
                    if (masterKeyCage != null)
                    {
                        masterKeyCage.gameObject.SetActive(value: true);
                    }
                    if (masterKeyCageOpen != null)
                    {
                        masterKeyCageOpen.gameObject.SetActive(value: false);
                    }
                    if (hint != null)
                    {
                        hint.ShowDefault();
                    }
                }
            }
        }

        private IEnumerator _ActivateLoadSaveState(PuzzleSaveState state)
        {
            // Waits one frame before the subclass restore. After the restore, an unfinished puzzle
            // gets its reveal switched on silently.
            yield return null;
            _LoadSaveState(state);
            if (puzzleStarted && !puzzleCompleted)
            {
                ActivateReveal(playSound: false);
            }
        }

        /// <summary>
        /// A stored state counts as a save only if both it and its piecesState array are non-null.
        /// Otherwise a fresh state built from the current flags is stored in levelProgress.
        /// </summary>
        public void Setup()
        {
            _Setup();
            PuzzleSaveState puzzleState = _api.levelProgress.puzzleState;
            if (puzzleState != null && puzzleState.piecesState != null)
            {
                LoadSaveState(_api.levelProgress.puzzleState);
                StartPuzzleFromLoad();
            }
            else
            {
                _api.levelProgress.puzzleState = GenerateSaveState();
            }
        }

        protected abstract void _Setup();

        public abstract List<Vector3> GetPuzzlePieces();

        public abstract int[] GetPuzzleCompletenessCount();
    }
}

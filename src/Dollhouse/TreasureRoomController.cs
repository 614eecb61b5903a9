using Dollhouse.AI;
using Dollhouse.Mapgen;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// Save state for treasure rooms
    /// </summary>
    [System.Serializable]
    public class TreasureRoomSaveState
    {
        // save state also used to when resuming metanode mission capture to track whether rooms with metanode tasks have been completed
        // that's why it has such a weird naming convention
        // knew index won't work - too fragile - experienced issues in testing with that config
        // couldn't use ref gameobj because refs to gameobj in the scene didn't work
        // used mission State here used to store the name of the room - got some ok results

        // name of the room - for metanode tasks, this is used to look for specific tc script which is not optimal
        private string _name;
        // completion check
        private bool _completed;
        // room id for locating OR tracking completion - used in both cases
        private int _roomID;
        // which loadout to use
        private int _loadoutID;

        /// <summary>
        /// The room name, completion flag, room id and loadout are all fixed when the state is
        /// built; it exposes getters only.
        /// </summary>
        public TreasureRoomSaveState(string room, bool comp, int id, int loadout)
        {
            _name = room;
            _completed = comp;
            _roomID = id;
            _loadoutID = loadout;
        }

        public string name
        {
            get
            {
                return _name;
            }
        }
        public bool completed
        {
            get
            {
                return _completed;
            }
        }
        public int roomID
        {
            get
            {
                return _roomID;
            }
        }
        public int loadoutId
        {
            get
            {
                return _loadoutID;
            }
        }
    }

    /// <summary>
    /// Attached to seasonal treasure room gameobjects. Handles all points of room logic for setup, progress tracking, saving & loading progress
    /// and depending on the answer sequence, switching between mannequin, treasure, attacking states
    /// </summary>
    public class TreasureRoomController : MonoBehaviour
    {
        // references to other files

        private DollhouseAPI _api;

        // move player here if entering from debug keys or c && v debug functions
        [SerializeField]
        private Transform playerRespawnTransform = null;

        // the door of this treasure room,  for closing and allowing entry as a part of setup and decoration for mannequins and lights
        [HideInInspector]
        public DoorController door;
        private PuzzleDoorController pdoor;

        // version of level has been setup
        private bool levelSetup = false;

        // check level has been entered already - for saving progress even if you don't start the puzzle
        private bool entered = false;
        // check puzzle has been started
        private bool started = false;
        // was this completed already
        private bool _completed = false;

        [Header("Audio Clips")]
        // audio clip to play when starting
        [SerializeField]
        private AudioClip startClip;
        // audio clip to play when puzzle is completed
        [SerializeField]
        private AudioClip successClip;
        // audio clip to play when failed
        [SerializeField]
        private AudioClip failClip;
        // audio source attached to this room 
        private AudioSource _audioSource;
        // for spotlight and treasure pieces spawning
        private AudioSource spotlightSource;

        // for testing
        private int showCounter = 0;
        private int startCounter = 0;

        [Header("Treasure Room Variables")]
        // light grid variables
        [SerializeField]
        private GameObject lightsPrefabs;
        [SerializeField]
        private Transform lightsSpawnLocation;
        private TreasureGridController _grid;

        [SerializeField]
        private GameObject spotlight;
        // controller at the starter hint
        private TreasureStartController _starter;

        // delay between when showing final result and character wandering away
        // change to match on how well the sfx is synchronized
        private float delayedTimer = 5f;

        // what loadout id was actually used so restarting doesn't allow user to memorize easily
        private int loadoutID = -1;

        // used in spawning the thing
        public Transform PlayerSpawnTransform
        {
            get
            {
                if (playerRespawnTransform == null)
                {
                    return transform;
                }

                return playerRespawnTransform;
            }
        }

        /// <summary>
        /// Has this treasure room started
        /// </summary>
        public bool hasStarted
        {
            get
            {
                return started;
            }
        }

        /// <summary>
        /// Has this puzzle been completed
        /// </summary>
        public bool isCompleted
        {
            get
            {
                return _completed;
            }
        }

        /// <summary>
        /// Looked up from the room's world position on each read, so a room that moves would report
        /// a different id.
        /// </summary>
        public int curRoomID
        {
            get
            {
                var curRoom = _api.mapgen.GetRoom(transform.position);
                return _api.mapgen.GetRoomID(curRoom);
            }
        }

        private void Start()
        {
            // Another caller may have set the API already, so it is only fetched here when still
            // missing.
            if (_api == null)
            {
                _api = DollhouseAPI.Instance;
            }

            // not set up
            levelSetup = false;
            // has not been entered by the player
            entered = false;
            // has not started the puzzle
            started = false;

            _completed = false;

            // set up audio source for playing the various vo and sfx
            _audioSource = GetComponent<AudioSource>();
            if (_audioSource != null)
            {
                _audioSource.loop = false;
            }

            _starter = GetComponentInChildren<TreasureStartController>();
            if (_starter != null)
            {
                _starter.SetTreasureRoom(this);
            }
            else
            {
                Debug.Log("ERROR - treasure room start trigger not found");
            }

            if (lightsPrefabs != null && lightsSpawnLocation != null)
            {
                // Each room spawns its own light grid under the spawn point with an identity local
                // transform, so the grid lines up with the room.
                var lightObj = Instantiate(lightsPrefabs);

                lightObj.transform.SetParent(lightsSpawnLocation);

                lightObj.transform.localPosition = Vector3.zero;
                lightObj.transform.localEulerAngles = Vector3.zero;
                lightObj.transform.localScale = Vector3.one;

                _grid = lightObj.GetComponent<TreasureGridController>();
            }

            if (spotlight != null)
            {
                spotlightSource = spotlight.GetComponentInChildren<AudioSource>();
                spotlight.SetActive(false);
            }

            // to set up initial lightsoff and mannequin poses
            _api.LevelLoadEndEvent += OnLevelLoaded;
        }

        private void OnDestroy()
        {
            _api.LevelLoadEndEvent -= OnLevelLoaded;
        }

        /// <summary>
        /// Setup pieces for the beginning - turn off lights next to all pieces, 
        /// setup loadout, get door and puzzle door etc
        /// </summary>
        public void OnLevelLoaded()
        {
            // only setup once
            if (!levelSetup)
            {
                // setting up level now
                levelSetup = true;

                loadoutID = -1;
                TreasureRoomSaveState testState = null;

                // let's test that we are getting the right id when starting up - works correctly
                foreach (var state in _api.levelProgress.treasureStates)
                {
                    // The list is not exited early, so if several states share this room id the
                    // last one wins.
                    if (curRoomID == state.roomID)
                    {
                        loadoutID = state.loadoutId;
                        testState = state;
                    }
                }


                // update grid's loadout to use and get the updated id
                if (_grid != null)
                {
                    // The grid may replace the saved loadout, for example when none was found and
                    // -1 was passed; the returned id is what gets saved.
                    loadoutID = _grid.LoadConfig(loadoutID);
                    _grid.SetAllTreasures(this);
                    // start off - just incase lights and objects are already there
                    _grid.TurnOffAll();
                }


                // get door for this roomcontroller
                var rm = GetComponent<RoomModelController>();
                if (rm != null)
                {
                    door = _api.mapgen.GetDoorFor(rm);

                    // get puzzle door controller for resetting purposes too
                    pdoor = door.GetComponentInChildren<PuzzleDoorController>();
                    if (pdoor != null)
                    {
                        pdoor.UpdateTreasureCounter(string.Empty);
                        // hide counter on map since no longer shows the counter at all for treasureroom
                        pdoor.HideAllTexture();
                    }
                }

                // reset starter trigger - make it turn on solid only when player enters triggerarea
                if(_starter != null)
                {
                    _starter.Disable();
                }

                showCounter = 0;
                startCounter = 0;
                // if we had saved this room, update resume syas
                if (testState != null)
                {
                    // This runs after the grid, door and starter are set up, because resuming uses
                    // all of them.
                    ResumeSaveState(testState);
                }
            }
        }

        /// <summary>
        /// Convenience function for playing audio connected to this treasure room
        /// Used in narration sequences within TreasureStartController for consistency
        /// </summary>
        /// <param name="target">audio to play</param>
        public void PlayAudio(AudioClip target)
        {
            if (_audioSource != null)
            {
                // PlayOneShot lets clips overlap instead of cutting off narration that is already
                // playing.
                _audioSource.PlayOneShot(target);
            }
        }

        /// <summary>
        /// Stop the entire thing and mark it as unstarted
        /// </summary>
        public void StopTreasureRoom()
        {
            // reset lights to and turn off
            if (_grid != null)
            {
                _grid.TurnOffAll();
            }

            // same start
            if (_starter != null)
            {
                _starter.StopSequence();
                _starter.Disable();
            }

            // if door wasn't closed, close
            if (door != null && !door.isClosed)
            {
                door.Close();
            }

            // does not count as started
            started = false;
        }

        /// <summary>
        /// Mark room as not started and not completed and set it up again
        /// </summary>
        public void ResetPuzzleRoom()
        {
            started = false;
            _completed = false;
            SetupTreasureRoom();
        } 

        /// <summary>
        /// Actually start room - called by TreasureStartController after it's finished 
        /// doing its own stuff and play sequences
        /// </summary>
        public void SetupTreasureRoom()
        {
            // Does nothing while a run is active or once the room is complete; ResetPuzzleRoom
            // clears both flags first to force a setup.
            if (!started && !_completed)
            {
                // Entering counts as progress, so from here on GenerateSaveState returns a state
                // even if the puzzle is never started.
                entered = true;

                // make sure door is closed
                if (door != null)
                {
                    door.Close();
                }

                // hide unused texture on map
                if (pdoor != null)
                {
                    pdoor.UpdateTreasureCounter(string.Empty);
                    pdoor.HideAllTexture();
                }

                // start coroutine
                StartCoroutine(_SetupTreasureRoom());
            }
        }

        /// <summary>
        /// Final setup before starting on alibaba sequences
        /// </summary>
        /// <returns></returns>
        IEnumerator _SetupTreasureRoom()
        {
            // alibaba says 'welcome to my treasure room'
            _api.tutorialManager.SetTreasureRoom(_starter);
            _api.tutorialManager.PlayTutorialSequence("treasureEnter");
            // Waits one frame after starting the narration before the start trigger is enabled.
            yield return new WaitForEndOfFrame();

            // turn on start trigger so player can start sequences
            if (_starter != null)
            {
                _starter.EnableSequence();
            }

            // treasurecontroller `waits for starter to tell it to set up manniquins and lights depending on how many correct answers so far
        }

        /// <summary>
        /// Set whether player has started puzzle
        /// </summary>
        public void StartTreasurePuzzle()
        {
            // safety check
            if(!started)
            {
                // set as started
                started = true;

                // turn off lights and set mannequins as you see them in the beginning
                // assume that this has been called when selection point has been set properly
                if (_grid != null)
                {
                    _grid.ResetAllLightHits();
                    _grid.ShowAnswers();
                }

                // count how many starts happen in a session
                startCounter++;
            }
        }

        /// <summary>
        /// Step when showing the sequence of answers to make it slow and readable
        /// </summary>
        public void ShowAnswers()
        {
            if(_grid != null)
            {
                showCounter++;
                _grid.ShowAnswers();
            }
        }

        /// <summary>
        /// Show hits
        /// </summary>
        public void ShowHits()
        {
            // will only saw larger parts if number of light pairs increases in the future
            if (_grid != null)
            {
                _grid.ShowHits();
            }
        }

        /// <summary>
        /// Start spawner for treasure pieces in this room
        /// Call only if completed
        /// </summary>
        public void StartSpawner()
        {
            // get the treasure spawner from the game manager
            if (_api.gameManager.treasureSpawner != null)
            {
                // start only if spotlight is available
                if(spotlight != null)
                {
                    _api.gameManager.treasureSpawner.StartSpawning(spotlight.transform.position, spotlight.transform.forward);
                }
                else
                {
                    // Without a spotlight, spawning happens 60 units above the starter, so
                    // _starter has to exist in that case.
                    _api.gameManager.treasureSpawner.StartSpawning(_starter.gameObject.transform.position + (Vector3.up * 60f));
                }
            }
        }

        public void CleanupTreasureRoom()
        {
            // basically like after puzzle has been completed
            if (started)
            {
                // open door
                if (door != null)
                {
                    door.Open();
                }

                // show pass
                if (pdoor != null)
                {
                    pdoor.UpdateTreasureCounter(string.Empty);
                }

                // Completion is only marked when a run was active; calling this when no run is
                // active changes nothing.
                _completed = true;
            }
        }

        /// <summary>
        /// Check for completion bsaed on how many correct pairs there are in a grid
        /// </summary>
        public  void CompletionCheck()
        {
            if (_grid != null)
            {
                // Called after every correct hit; success waits until the grid reports every light
                // as correct.
                if (_grid.isComplete)
                {
                    PuzzleCompleteSuccess();
                }
            }
        }

        /// <summary>
        /// called from elswhere - start completion sequence
        /// </summary>
        public void PuzzleCompleteSuccess()
        {            
            // start coroutine if not already completed
            if (!_completed)
            {
                PiecesCompleteSequence();
                StartCoroutine(DelayedSuccess());
            }
        }

        /// <summary>
        /// Delay after finishing the puzzle - maybe mannequins do some sort of animation or something for a few sec to show that they attacked and then remove
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayedSuccess()
        {
            // show pass
            if (pdoor != null)
            {
                pdoor.ShowPassTexture();
            }

            // turn off start object and area trigger immediately after completion as you can't pick up pieces anymore
            if (_starter != null)
            {
                _starter.SetNoBeam();
                _starter.Disable();
            }

            // 125 exp
            _api.tutorialManager.PlayTutorialSequence("treasurePass");
            _api.statsManager.AddToExp(125);
            // Progress is saved while _completed is still false; that flag only becomes true at
            // the end of this coroutine.
            _api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);

            // flicker lights for the final duration
            if (_grid != null)
            {
                _grid.StartFlicker();
            }
            
            // visual sfx for success

            if (successClip != null)
            {
                PlayAudio(successClip);
                // The wait follows the success clip's length; the fixed 5-second delay is used
                // only when no clip is set.
                yield return new WaitForSeconds(successClip.length);
            }
            else
            {
                yield return new WaitForSeconds(delayedTimer);
            }
            
            // turn off lights
            if (_grid != null)
            {
                _grid.TurnOffAll();
            }

            // turn on spotlight if climax, it starts to point towards the end of this room
            if(spotlight != null)
            {
                spotlight.SetActive(true);
            }
            // have the sound playing too
            if(spotlightSource != null)
            {
                spotlightSource.Play();
            }

            // set state to complete, just to make it show differently
            // mark completed before spawner starts
            if(_starter != null)
            {
                // The starter is put into its complete state before the spawner starts.
                _starter.SetCompleteState();
            }

            // after completing start the spawner for treasure pieces
            StartSpawner();

            // mark as completed
            started = false;
            _completed = true;
        }

        public void PuzzleCompleteFailed()
        {
            // start coroutine if not already completed
            if (!_completed)
            {
                PiecesCompleteSequence();
                // The same teardown as success runs first, so no further hits land while the fail
                // sequence plays.
                StartCoroutine(DelayedFailed());
            }
        }

        /// <summary>
        /// Delay after failing the puzzle - play fail sequence, then allow retrying
        /// </summary>
        /// <returns></returns>
        IEnumerator DelayedFailed()
        {
            // play the fail vo
            _api.tutorialManager.PlayTutorialSequence("treasureFail");
            
            // turn off start object immediately after completion as you can't pick up pieces anymore
            if (_starter != null)
            {
                _starter.Disable();
            }
                        
            // before turning this objects off, play fail lights syhcned with sound
            if (_grid != null)
            {
                _grid.FailSequence();
            }

            if (failClip != null)
            {
                PlayAudio(failClip);
                yield return new WaitForSeconds(failClip.length);
            }
            else
            {
                yield return new WaitForSeconds(delayedTimer);
            }
            // turn off lights
            if (_grid != null)
            {
                _grid.TurnOffAll();
            }

            // immediately turn back on for retrying
            // but we need to do some back end stuff here because after failing we can allow going back to it like the intro to 'enter'
            if (_starter != null)
            {
                // The starter is armed again so the player can retry; started is cleared at the
                // end, which lets StartTreasurePuzzle run again.
                _starter.Enable(true);
            }

            started = false;
        }

        /// <summary>
        /// Animations and things to quickly do to make player focus on this area and not be too distracted thinking of the last pieces they placed or moved
        /// </summary>
        void PiecesCompleteSequence()
        {
            // turn off lights next to all blocked pieces as it will basically become a solid block now
            if (_grid != null)
            {
                _grid.DisableAll();
            }

            // turn off solid set so that player can move through initial lights to start the climatic sequence
            // different from complete one because we aren't permanently disabling solidset controller since it's being used in the complete sequence
            // just the trigger solid state for now
            if(_starter != null)
            {
                _starter.SetTriggerState(false);
            }
        }

        /// <summary>
        /// Create save state and return to api to save along with level progress
        /// </summary>
        /// <returns></returns>
        public TreasureRoomSaveState GenerateSaveState()
        {
            // Rooms never entered return null, so they add no save entry and get a new loadout
            // next time.
            if(entered)
            {
                // name here is the GameObject's name; the saved state stores it as the room name.
                return new TreasureRoomSaveState(name, _completed, curRoomID, loadoutID);
            }

            return null;
        }

        /// <summary>
        /// Setup completed state / not complete state
        /// </summary>
        /// <param name="state"></param>
        public void ResumeSaveState(TreasureRoomSaveState state)
        {
            // Called from OnLevelLoaded after the grid has already loaded its config, so this
            // loadout id only changes the value saved later.
            loadoutID = state.loadoutId;
            _completed = state.completed;
            entered = true;

            if (_completed)
            {
                // show pass
                if (pdoor != null)
                {
                    pdoor.ShowPassTexture();
                }

                // turn off start object and area trigger immediately after completion as you can't pick up pieces anymore
                if (_starter != null)
                {
                    _starter.SetNoBeam();
                    _starter.Disable();
                    _starter.SetCompleteState();
                }

                // turn off lights
                if (_grid != null)
                {
                    _grid.TurnOffAll();
                }

                // turn on spotlight if climax, it starts to point towards the end of this room
                if (spotlight != null)
                {
                    spotlight.SetActive(true);
                }
            }
            else
            {
                // incomplete state - get door for this roomcontroller
                // null check
                if(door == null || pdoor == null)
                {
                    // Door lookup is repeated here in case this is called before OnLevelLoaded has
                    // found the door.
                    var rm = GetComponent<RoomModelController>();
                    if (rm != null)
                    {
                        door = _api.mapgen.GetDoorFor(rm);

                        // get puzzle door controller for resetting purposes too
                        pdoor = door.GetComponentInChildren<PuzzleDoorController>();
                        if (pdoor != null)
                        {
                            pdoor.UpdateTreasureCounter(string.Empty);
                            // hide counter on map since no longer shows the counter at all for treasureroom
                            pdoor.HideAllTexture();
                        }
                    }
                }

                // do not enable trigger area yet, stil needs to get into area first
                _starter.Enable(false);
            }
        }


        /*        Missions methods, debug methods handled from that folder*/

        /// <summary>
        /// Used in missions to delete this room from game so next time player returns there is no mission there
        /// </summary>
        public void DeleteAndCleanup()
        {
            // Setting both started and _completed blocks SetupTreasureRoom and both completion
            // paths for this room.
            started = true;

            // hide counter and textures
            if (pdoor != null)
            {
                pdoor.UpdateTreasureCounter(string.Empty);
                pdoor.HideAllTexture();
            }

            // mark as completed
            _completed = true;
        }
    }
}

/*
 * Runs one hallway segment of the generated map: it decorates the segment at generation time and
 * reacts when the local player crosses between it and the room behind its door. Setup spawns
 * debris, mannequins and furniture into marker transforms chosen by hallway type and settings, and
 * hands four-cornered big halls to SetupBigHall. EnteredHallways and ExitedHallways each start a
 * polling coroutine, held in doorCheckIenu so only one runs at a time. It waits until the player
 * is far enough into the hall or the room, then runs a callback that updates music, objectives,
 * saves and level events for the door's room type. SetDoorTo must be called before either handler,
 * and ResetDoorway must have created the fake wall before ReplaceDoorwayWithWalls animates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.Mapgen
{
    public class HallwayModelController : MapNodeModelController
    {
        /// <summary>
        /// Chooses which marker branch Setup takes, and U hallways are refused furniture by
        /// CheckCanPlaceFurniture.
        /// </summary>
        public HallwayType type;
        public Transform carpetBase;

        /// <summary>
        /// Prefabs that Setup instantiates as children when the settings allow them.
        /// </summary>
        public GroupModelController debris;
        public GroupModelController mannequins;

        /// <summary>
        /// Set only by SetDoorTo; both crossing handlers and all three coroutines read door.type
        /// and look up its room through GetRoom(door).
        /// </summary>
        DoorController _door;

        /// <summary>
        /// Shared by the entry poll, the exit poll and the wall animation; while it is non-null
        /// neither handler starts a new poll, and each coroutine sets it to null when it ends or
        /// breaks off.
        /// </summary>
        IEnumerator doorCheckIenu;

        /// <summary>
        /// Filled lazily by DoorwayDirection; RemoveDoorFrames and ReplaceDoorwayWithWalls read
        /// this field directly, so DoorwayDirection must have been read first (ResetDoorway does
        /// read it).
        /// </summary>
        Transform doorwayTransform;
        /// <summary>
        /// Created once, hidden, by ResetDoorway; ReplaceDoorwayWithWalls moves and shows it.
        /// </summary>
        Transform fakeDoorWall;

        /// <summary>
        /// The pillars of this hallway.
        /// </summary>
        public List<Transform> pillars
        {
            get
            {
                // Builds a new list on every access from the children of "Corners/", and returns
                // an empty list if that child is missing.
                Transform pillarsTrans = transform.Find("Corners/");
                List<Transform> pillars = new List<Transform>();
                if (pillarsTrans != null)
                {
                    for (int i = 0; i < pillarsTrans.childCount; i++)
                    {
                        pillars.Add(pillarsTrans.GetChild(i));
                    }
                }

                return pillars;
            }
        }

        /// <summary>
        /// The door in this hallway, if there is any.
        /// </summary>
        public DoorController door
        {
            get
            {
                return _door;
            }
        }

        void Start()
        {
            // Caches the API singleton that the other methods of this hallway use.
            _api = DollhouseAPI.Instance;

            if (_api.mapgen == null) return;
            if (_api.gameManager.t_debug.loadMode == GameController.DebugSettings.TestLoadType.Start) return;
            if (_api.gameManager.t_debug.loadMode == GameController.DebugSettings.TestLoadType.AbilityTestRig) return;
        }

        /// <summary>
        /// Connect a door to this hallway.
        /// </summary>
        public void SetDoorTo(DoorController targetDoor)
        {
            _door = targetDoor;
        }

        /// <summary>
        /// Called when a player WILL enter this hallway.
        /// </summary>
        /// <param name="player">The Character Controller of the player in this hallway.</param>
        public void EnteredHallways(BoltEntity player)
        {
            if (player == null)
            {
                Debug.Log("Character Controller is missing BoltEntity!");
                return;
            }

            // Reacts only for the local player, only while no poll is running, only for a known
            // room type, and only while the player is still in a safe room, which is the case of
            // leaving a room into this hall.
            if (player == _api.localPlayerEntity && doorCheckIenu == null && (door.type != MapRoomType.Unknown) && _api.inSafeRoom)
            {
                // The callback runs once the player reaches a neighbouring node linked by a
                // non-door path, or strays ten block units away.
                doorCheckIenu = ExecuteOncePlayerIsInHall(
                    player.transform,
                    () =>
                    {
                        _api.ambientMusic.OnRoomExit(player, door.type);
                        if (door.isEntryDoor)
                        {
                            // On the first exit through the entry door the level is started, the
                            // door is shut and the doorway is walled off.
                            if (!_api.levelStarted)
                            {
                                _api.gameManager.OnLevelEnter();
                                door.Close();
                                StartCoroutine(ReplaceDoorwayWithWalls());
                            }
                            if (_api.mapgen.isTutorial)
                            {
                                if (_api.tutorialManager != null)
                                    _api.tutorialManager.PlayTutorialSequence("leaveStartingRoom");
                            }
                            else
                            {
                                // Outside the tutorial, the next objective depends on which room
                                // the entry door led from.
                                if (door.type == MapRoomType.CuttingRoom)
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("objunlocklostroom");
                                }
                                else if (door.type == MapRoomType.DressingRoom)
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("headbackcutting");
                                }
                            }
                        }
                        else
                        {
                            // Leaving the treasure room shuts it and stops every treasure room in
                            // the scene; the objective then follows progress: master key first,
                            // then puzzle started, otherwise unlock the lost room.
                            if (door.type == MapRoomType.TreasureRoom)
                            {
                                door.Close();
                                TreasureRoomController[] arr = FindObjectsOfType<TreasureRoomController>();
                                if (arr != null)
                                {
                                    foreach (TreasureRoomController ctrl in arr)
                                    {
                                        ctrl.StopTreasureRoom();
                                    }
                                }
                                if (_api.mapgen.isTutorial)
                                {

                                }
                                else if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey))
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("headbacktodressing");
                                }
                                else if (_api.levelProgress.puzzleState.started)
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("puzzlestart");
                                }
                                else
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("objunlocklostroom");
                                }
                                // Sent by name to the local player's object.
                                _api.localPlayerEntity.SendMessage("OnLevelEnter");
                            }
                            else if (door.type == MapRoomType.PuzzleRoom)
                            {
                                // The puzzle room follows the same order, except that a started
                                // and completed puzzle points to the master key.
                                door.Close();
                                if (_api.mapgen.isTutorial)
                                {
                                    _api.tutorialManager.PlayTutorialSequence("manniCurse");
                                }
                                else if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey))
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("headbacktodressing");
                                }
                                else if (_api.levelProgress.puzzleState.started)
                                {
                                    if (_api.levelProgress.puzzleState.complete)
                                    {
                                        _api.UI.hudDisplay.ShowTargetObjective("masterkey");
                                    }
                                    else
                                    {
                                        _api.UI.hudDisplay.ShowTargetObjective("puzzlestart");
                                    }
                                }
                                else
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("objunlocklostroom");
                                }
                                // A scare can happen only when more than 40 s have passed since
                                // the last one, and then with a 20% chance; for example, a last
                                // scare at 100 s and a time of 150 s gives 50 s, so the roll is
                                // made.
                                if (Time.time - _api.scaresManager.lastScareTime > 40f && Random.Range(0f, 1f) < 0.2f)
                                {
                                    _api.scaresManager.Scare(true);
                                }
                                _api.localPlayerEntity.SendMessage("OnLevelEnter");
                            }
                        }

                        // Saves the DoneCutscenes section whenever the door's room type is known.
                        if (door.type != MapRoomType.Unknown)
                        {
                            _api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
                        }

                        // Holding the master key outside the tutorial sets the escape objective,
                        // but only when no objective text is currently shown.
                        if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.HaveMasterKey) && !_api.mapgen.isTutorial)
                        {
                            if (_api.UI.hudDisplay.currentObjectiveText == null || _api.UI.hudDisplay.currentObjectiveText == string.Empty)
                                _api.UI.hudDisplay.ShowTargetObjective("findescape");
                        }

                        // Starts the level if it has not started yet, whichever door was used.
                        if (!_api.levelStarted)
                        {
                            _api.gameManager.OnLevelEnter();
                        }

                        // Resets the corner scare timers with 0 each time the player settles into
                        // the hall.
                        _api.cornerScares.ResetTimes(0f);
                    }
                );
                StartCoroutine(doorCheckIenu);
            }
        }

        /// <summary>
        /// Called when a player has WILL exit this hallway.
        /// </summary>
        /// <param name="player">The Character Controller of the player in this hallway.</param>
        public void ExitedHallways(BoltEntity player)
        {
            if (player == null)
            {
                Debug.Log("Character Controller is missing BoltEntity!");
                return;
            }

            // The mirror of EnteredHallways: single-player only, and only while the player is not
            // in a safe room, which is the case of moving from this hall into the room.
            if (player == _api.localPlayerEntity && _api.gameManager.IsSinglePlayer && doorCheckIenu == null && (door.type != MapRoomType.Unknown) && !_api.inSafeRoom)
            {
                doorCheckIenu = ExecuteOncePlayerIsInRoom(
                    player.transform,
                    () => {
                        _api.ambientMusic.OnRoomEnter(player, door.type);
                        _api.UI.hudDisplay.HideThreatsIndicators();
                        MapRoom room = _api.mapgen.GetRoom(door);
                        // room.model uses Unity's object truth test, so a destroyed or missing
                        // model skips this branch.
                        if (door.type == MapRoomType.PuzzleRoom && room.model)
                        {
                            PuzzleController ctrl = room.model.GetComponent<PuzzleController>();
                            // Starts the puzzle only once, on the first arrival.
                            if (ctrl && !ctrl.hasStarted)
                            {
                                ctrl.StartPuzzle();
                            }
                            // Reaching a safe room saves that section, resets the static
                            // mannequins and tells the player's object OnLevelExit.
                            _api.gameManager.SaveProgress(CompletedLevelSectionsType.ReachedSafeRoom);
                            _api.swarmManager.ResetStaticMannequins();
                            _api.localPlayerEntity.SendMessage("OnLevelExit");
                        }
                        else if (door.type == MapRoomType.TreasureRoom && room.model)
                        {
                            TreasureRoomController ctrl = room.model.GetComponent<TreasureRoomController>();
                            if (ctrl != null && !ctrl.isCompleted)
                            {
                                ctrl.SetupTreasureRoom();
                            }
                            _api.gameManager.SaveProgress(CompletedLevelSectionsType.ReachedSafeRoom);
                            _api.swarmManager.ResetStaticMannequins();
                            _api.localPlayerEntity.SendMessage("OnLevelExit");
                        }
                        else if (door.isExitDoor && !_api.levelProgress.HasFlag(CompletedLevelSectionsType.ReachedExitRoom))
                        {
                            // The argument is whether the exit door belongs to a normal room.
                            door.DisableInteractivity(door.type == MapRoomType.NormalRoom);
                            _api.LevelExitEvent.Invoke();

                            if (_api.mapgen.isFinalLevel)
                            {
                                _api.subtitles.PlayTargetAudio("EM_Momyoudidit");
                                _api.gameManager.OnWinLevel();
                            }
                            else
                            {
                                // Levels 0 and 1 play tutorial sequences; after that even levels
                                // show editscript and odd ones editmemories, e.g. level 4 gives
                                // editscript and level 5 editmemories; a negative odd level gives
                                // -1 from % 2 and shows neither.
                                if (_api.progressData.curLevel == 0)
                                {
                                    _api.tutorialManager.PlayTutorialSequence("reachedDressingRoomUnlocked");
                                }
                                else if (_api.progressData.curLevel == 1)
                                {
                                    _api.tutorialManager.PlayTutorialSequence("reachCuttingRoom");
                                }
                                else if (_api.progressData.curLevel % 2 == 0)
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("editscript");
                                }
                                else if (_api.progressData.curLevel % 2 == 1)
                                {
                                    _api.UI.hudDisplay.ShowTargetObjective("editmemories");
                                }
                            }
                            _api.UI.hudDisplay.ShowMasterKey(false);
                        }
                        // Every completed arrival shuts the door behind the player and ends any
                        // running duration scares, whatever the room type.
                        door.Close();
                        _api.scaresManager.StopAllDurationScares();
                    }
                );
                StartCoroutine(doorCheckIenu);
                // Stand-by is stopped as soon as the poll starts, not when the callback runs.
                if (door.type != MapRoomType.Unknown)
                {
                    _api.swarmManager.StopStandby();
                }

            }
        }

        IEnumerator ExecuteOncePlayerIsInRoom(Transform player, System.Action completionCallback)
        {
            // World position of the room's start cell, used as the point the player must come
            // close to.
            Vector3 roomPos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetRoom(door).startPos);
            MapNode curNode = _api.mapgen.GetMapNode(transform.position);
            List<MapNode> excludedNodes = new List<MapNode>();
            // Neighbours of this hall reached by a non-door path lie back along the corridor, so
            // the player walking onto one means they turned back.
            foreach (NodeConnector connector in curNode.connected)
            {
                if (connector.type != PathType.Door)
                {
                    excludedNodes.Add(connector.to);
                }
            }

            bool inRoomEnough = false;
            while (!inRoomEnough)
            {
                yield return new WaitForEndOfFrame();

                // Map loading cancels the wait without running the callback.
                if (_api.gameManager.IsLoading)
                {
                    doorCheckIenu = null;
                    yield break;
                }

                MapNode playerNode = _api.mapgen.GetMapNode(player.position);
                if (excludedNodes.Contains(playerNode))
                {
                    doorCheckIenu = null;
                    yield break;
                }
                bool playerIsInRoom = _api.mapgen.GetRoom(player.position) != null;
                // The player counts as inside when they are in some room, more than one block unit
                // from the hall centre, and within half a unit of the room start; with
                // MapBlockUnit 4 that means over 4 from the hall and under 2 from the start.
                inRoomEnough = playerIsInRoom && Vector3.Distance(transform.position, player.position) > _api.mapgen.MapBlockUnit && Vector3.Distance(roomPos, player.position) < (_api.mapgen.MapBlockUnit / 2f);
            }

            if (completionCallback != null) completionCallback();
            doorCheckIenu = null;
        }

        IEnumerator ExecuteOncePlayerIsInHall(Transform player, System.Action completionCallback)
        {

            Vector3 roomPos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetRoom(door).startPos);
            // The target nodes are the same non-door neighbours that the room poll excludes:
            // reaching one means the player is well into the corridor.
            MapNode curNode = _api.mapgen.GetMapNode(transform.position);

            List<MapNode> targetNodes = new List<MapNode>();
            foreach (NodeConnector connector in curNode.connected)
            {
                if (connector.type != PathType.Door)
                {
                    targetNodes.Add(connector.to);
                }
            }

            bool inHallEnough = false;
            // The wait also ends once the player is ten block units away (40 world units with
            // MapBlockUnit 4), and the callback then runs anyway; a player already that far away
            // gets the callback with no wait.
            while (!inHallEnough && Vector3.Distance(player.position, transform.position) < _api.mapgen.MapBlockUnit * 10f)
            {
                yield return new WaitForEndOfFrame();

                if (_api.gameManager.IsLoading)
                {
                    doorCheckIenu = null;
                    yield break;
                }

                if (player == null)
                {
                    // A destroyed player transform ends the wait as if the hall had been reached,
                    // so the callback still runs.
                    inHallEnough = true;
                }
                else
                {
                    MapNode playerNode = _api.mapgen.GetMapNode(player.position);
                    inHallEnough = targetNodes.Contains(playerNode);
                }
            }

            if (completionCallback != null) completionCallback();
            doorCheckIenu = null;
        }

        /// <summary>
        /// Does this hallway have a door on it or not?
        /// </summary>
        /// <returns>True if there is a door, false if there is not.</returns>
        public bool HasDoor()
        {
            // True when this hallway has a child named "Doorway".
            return DoorwayDirection != null;
        }

        /// <summary>
        /// The direction in which this hallway's door is facing.
        /// </summary>
        public Transform DoorwayDirection
        {
            get
            {
                if (doorwayTransform == null)
                {
                    // If no "Doorway" child exists, the lookup is repeated on every access,
                    // because the cache stays null.
                    doorwayTransform = transform.Find("Doorway");
                }
                return doorwayTransform;
            }
        }

        IEnumerator ReplaceDoorwayWithWalls()
        {
            Vector3 roomPos = _api.mapgen.MapSpaceToWorldSpace(_api.mapgen.GetRoom(door).startPos);

            // With the feature flag set, the door only loses interactivity and the frame stays in
            // place.
            if (_api.features.doNotRecedeDoorFrame)
            {
                door.DisableInteractivity(false);
                yield break;
            }

            yield return new WaitForSeconds(5f);

            // The wall first appears 10% of the way from the room start toward the hall centre;
            // for a room start 10 units away, that is 1 unit in front of the room.
            Vector3 targetPos = Vector3.Lerp(roomPos, fakeDoorWall.position, 0.1f);
            fakeDoorWall.position = targetPos;
            fakeDoorWall.gameObject.SetActive(true);

            float animTime = 2f;
            // Hermite eases the slide over 2 s, with i/animTime running from 0 to 1.
            for (float i = 0f; i < animTime; i += Time.deltaTime)
            {
                float val = Mathfx.Hermite(0f, 1f, i / animTime);
                fakeDoorWall.position = Vector3.Lerp(targetPos, transform.position, val);
                yield return new WaitForEndOfFrame();
            }

            // Snaps the wall to the hall centre, since the loop can stop short of 1.
            fakeDoorWall.position = transform.position;
            for (float i = 0f; i < animTime; i += Time.deltaTime)
            {
                float val = Mathfx.Hermite(0f, 1f, i / animTime);
                // Once the wall is in place, the doorway and the door slide out to where the wall
                // started, behind it on the room side.
                doorwayTransform.position = Vector3.Lerp(transform.position, targetPos, val);
                door.transform.position = Vector3.Lerp(transform.position, targetPos, val);
                yield return new WaitForEndOfFrame();
            }

            // Sets the shared poll handle to null once the animation ends.
            doorCheckIenu = null;
        }

        public void ResetDoorway()
        {
            // The fake wall is built only once, as a hidden child that takes the doorway's
            // rotation.
            if (fakeDoorWall == null)
            {
                GameObject obj = Instantiate(_api.mapgen.themeResources.starterDoorWall, transform.position, DoorwayDirection.rotation);
                obj.transform.SetParent(transform);
                obj.SetActive(false);
                obj.name = "FakeDoorWall";
                fakeDoorWall = obj.transform;
            }
            fakeDoorWall.gameObject.SetActive(false);
            // Returns the doorway to the hall centre so ReplaceDoorwayWithWalls can run again; the
            // door's own transform is not moved here.
            DoorwayDirection.position = transform.position;
            doorCheckIenu = null;
        }

        public void RemoveDoorFrames(GameObject prefab)
        {
            // Unity's Destroy is deferred to the end of the frame, so childCount and the GetChild
            // indices stay valid throughout this loop.
            for (int i = 0; i < doorwayTransform.childCount; i++)
            {
                Destroy(doorwayTransform.GetChild(i).gameObject);
            }
            // The new frame is placed at the hall centre with the doorway's rotation and parented
            // under it.
            GameObject item = Instantiate(prefab, transform.position, doorwayTransform.rotation, doorwayTransform);
            item.transform.SetParent(doorwayTransform);
        }

        public void SetupBigHall(MapNodeModelSettings settings)
        {
            // For each furniture spot, a prefab is picked by the size of the spot's box, and the
            // spot is destroyed afterwards.
            List<BoxCollider> spots = furnitureSpots;
            if (spots.Count > 0)
            {
                GameObject objToSpawn = null;

                foreach (BoxCollider spot in spots)
                {
                    // A spot wider than 1.5 gets wide furniture and one taller than 2 gets a
                    // centre fixture; e.g. a size of (2, 1, 1) takes the wide prefab if one is
                    // set.
                    if (spot.size.x > 1.5 && settings.wideFurnitures != null)
                    {
                        objToSpawn = settings.wideFurnitures.gameObject;
                    }
                    else if (spot.size.y > 2f && settings.centerFixtures != null)
                    {
                        objToSpawn = settings.centerFixtures.gameObject;
                    }
                    else
                    {
                        _api = DollhouseAPI.Instance;
                        MapNode node = _api.mapgen.GetMapNode(spot.transform.position);
                        // The hallway type of the node under the spot decides the rest: L halls
                        // get corner furniture only at spots with local Y rotation 0, T halls get
                        // wall fixtures, and the others get small furniture.
                        if (node.model.type == HallwayType.L && settings.cornerFurniture != null)
                        {
                            if (spot.transform.localEulerAngles.y == 0)
                            {
                                objToSpawn = settings.cornerFurniture.gameObject;
                            }
                            else
                            {
                                objToSpawn = null;
                            }
                        }
                        else if (node.model.type == HallwayType.T && settings.wallFixtures)
                        {
                            objToSpawn = settings.wallFixtures.gameObject;
                        }
                        else
                        {
                            objToSpawn = settings.smallFurnitures != null ? settings.smallFurnitures.gameObject : null;
                        }
                    }

                    if (objToSpawn != null)
                    {
                        GameObject item = GameObject.Instantiate(objToSpawn, spot.transform.position, spot.transform.rotation);
                        // Parenting to the spot's parent keeps the item when the spot itself is
                        // destroyed.
                        item.transform.SetParent(spot.transform.parent);
                    }
                    Destroy(spot.gameObject);
                }
            }
        }

        /// <summary>
        /// Setup how furnitures and such will spawn in this hallway. Based on settings, this class will determine where to spawn debris and furnitures.
        /// </summary>
        /// <param name="settings">The ModelSettings to use to setup decoratio spawns.</param>
        public void Setup(MapNodeModelSettings settings)
        {
            // The API may not be cached yet when Setup runs before Start.
            if (_api == null)
            {
                _api = DollhouseAPI.Instance;
            }

            this.settings = settings;
            // The navigation node count before any decoration is what CheckCanPlaceFurniture
            // tests.
            startNavNodeCount = navNodes.Count;

            if (debris != null && settings.hasDebris)
            {
                GameObject item = (GameObject)GameObject.Instantiate(debris.gameObject, transform.position, transform.rotation);
                item.transform.SetParent(transform);
            }

            if (!settings.isBigHall && mannequins != null && settings.canPlaceMannequins)
            {
                GameObject item = (GameObject)GameObject.Instantiate(mannequins.gameObject, transform.position, transform.rotation);
                item.transform.SetParent(transform);
            }

            Transform fSpots = transform.Find("Furnitures/");
            Transform baseSpot = null;
            Transform fixtureSpot = null;
            // With a single marker, a big hall defers to SetupBigHall, a hall with a doorway takes
            // a wall fixture, and otherwise small furniture is placed or, failing that, a light.
            if (fSpots != null && fSpots.childCount == 1)
            {
                baseSpot = fSpots.GetChild(0);
                if (settings.isBigHall)
                {
                    if (settings.hasFourCorners)
                    {
                        SetupBigHall(settings);
                        // After a four-cornered big hall is set up, one light is allowed during
                        // the group pass below.
                        settings.canPlaceLight = true;
                    }
                }
                else if (HasDoor() && settings.wallFixtures != null)
                {
                    GameObject obj = (GameObject)GameObject.Instantiate(settings.wallFixtures.gameObject, baseSpot.position, baseSpot.rotation);
                    obj.transform.parent = baseSpot.parent;
                    GameObject.Destroy(baseSpot.gameObject);
                }
                else if (settings.canPlaceFurniture && settings.smallFurnitures != null)
                {
                    GameObject obj = (GameObject)GameObject.Instantiate(settings.smallFurnitures.gameObject, baseSpot.position, baseSpot.rotation);
                    obj.transform.parent = baseSpot.parent;
                    GameObject.Destroy(baseSpot.gameObject);
                }
                else if (settings.canPlaceLight && settings.wallFixtures != null)
                {
                    GameObject obj = (GameObject)GameObject.Instantiate(settings.wallFixtures.gameObject, baseSpot.position, baseSpot.rotation);
                    obj.transform.parent = baseSpot.parent;
                    GameObject.Destroy(baseSpot.gameObject);
                }
            }
            else if (fSpots != null && fSpots.childCount == 2)
            {
                baseSpot = fSpots.GetChild(0);
                fixtureSpot = fSpots.GetChild(1);

                if (type == HallwayType.End)
                {
                    if (settings.canPlaceFurniture && settings.smallFurnitures != null)
                    {
                        GameObject obj = (GameObject)GameObject.Instantiate(settings.smallFurnitures.gameObject, baseSpot.position, baseSpot.rotation);
                        obj.transform.parent = baseSpot.parent;
                        GameObject.Destroy(baseSpot.gameObject);
                    }

                    if (settings.canPlaceLight && settings.wallFixtures != null)
                    {
                        GameObject obj = (GameObject)GameObject.Instantiate(settings.wallFixtures.gameObject, fixtureSpot.position, fixtureSpot.rotation);
                        obj.transform.parent = fixtureSpot.parent;
                        GameObject.Destroy(fixtureSpot.gameObject);
                    }
                }
                else if (type == HallwayType.L)
                {
                    if (settings.isBigHall)
                    {
                        if (settings.hasFourCorners)
                        {
                            SetupBigHall(settings);
                            settings.canPlaceLight = true;
                        }
                    }
                    else
                    {
                        if (settings.canPlaceFurniture && settings.cornerFurniture != null)
                        {
                            GameObject obj = (GameObject)GameObject.Instantiate(settings.cornerFurniture.gameObject, baseSpot.position, baseSpot.rotation);
                            obj.transform.parent = baseSpot.parent;
                            GameObject.Destroy(baseSpot.gameObject);
                        }

                        if (settings.canPlaceLight && settings.wallFixtures != null)
                        {
                            GameObject obj = (GameObject)GameObject.Instantiate(settings.wallFixtures.gameObject, fixtureSpot.position, fixtureSpot.rotation);
                            obj.transform.parent = fixtureSpot.parent;
                            GameObject.Destroy(fixtureSpot.gameObject);
                        }
                    }
                }
                else if (type == HallwayType.U)
                {
                    // A U hallway uses only the first marker, and only for a wall fixture.
                    if (settings.canPlaceLight && settings.wallFixtures != null)
                    {
                        GameObject obj = (GameObject)GameObject.Instantiate(settings.wallFixtures.gameObject, baseSpot.position, baseSpot.rotation);
                        obj.transform.parent = baseSpot.parent;
                        GameObject.Destroy(baseSpot.gameObject);
                    }
                }
            }
            else if (settings.isBigHall && settings.hasFourCorners)
            {
                SetupBigHall(settings);
                settings.canPlaceLight = true;
            }

            if (settings.isBigHall)
            {
                settings.canPlaceFurniture = true;
            }

            List<GroupModelController> arr = furnitures;
            // The groups are shuffled, so in a big hall the group that gets the single light
            // varies between runs.
            arr = Helpers.Shuffle(arr);
            foreach (GroupModelController gmc in arr)
            {
                SetupGroup(gmc, settings);
                // Once a group has been set up with a light in a big hall, later groups may not
                // place one.
                if (settings.isBigHall && settings.canPlaceLight && hasLight)
                {
                    settings.canPlaceLight = false;
                }

                // Sends "Setup" to the group and all its children; DontRequireReceiver keeps
                // objects without that method from raising an error.
                gmc.BroadcastMessage("Setup", SendMessageOptions.DontRequireReceiver);
            }
        }

        protected override bool CheckCanPlaceFurniture()
        {
            // Furniture is allowed only when fewer than 3 nav nodes were recorded at Setup and the
            // hall is not a U; e.g. an L hall with 2 nodes passes.
            return startNavNodeCount < 3 && type != HallwayType.U;
        }
    }
}

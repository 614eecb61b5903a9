/*
 * Builds a grid-based level at run time and answers spatial queries about it afterwards.
 * GenerateNewMap clones the settings, loads the theme scene and the transitional-room scenes from
 * asset bundles, then retries layout up to 30 times: CreateRooms places rooms on the MapNode grid,
 * and CreatePaths joins their door cells with A* hallways along a pruned Delaunay triangulation.
 * When the Bolt network is running, it then instantiates room and hall prefabs (PopulateModels),
 * rebuilds boundary colliders, links navigation nodes by raycasts and bakes the nav mesh. Optimize
 * is a separate step that fills per-node visibility and hearing lists. The grid (metaMap), the
 * room list, starterOffset, hallNodes and bigHalls are shared by all of these steps. The Unity
 * random state is saved before each frame yield and restored after it, so the same seed gives the
 * same map.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using Delaunay;
using Delaunay.Geo;
using AssetBundles;
using Priority_Queue;
using UnityEngine;
using Dollhouse.AI;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Bolt;
using Random = UnityEngine.Random;

namespace Dollhouse
{
    namespace Mapgen
    {
        /// <summary>
        /// One generator component; Start stores it in _api.mapgen, and GetMapNodeModelController
        /// and the mannequin distance check reach it again through that reference.
        /// </summary>
        public class MapGenerator : MonoBehaviour
        {
            public MapgenDebugSettings t_debug = new MapgenDebugSettings();
            public MapThemes mapThemes;
            /// <summary>
            /// Used twice in CreateRooms: as the number of candidate positions tried for one room,
            /// and as the number of rooms in a row that may fail before room placement stops.
            /// </summary>
            public int maxPlacingTries = 10;
            /// <summary>
            /// CreateRooms stops adding rooms once the filled-space quotient (room cells plus one
            /// door cell each, over all grid cells) is no longer below this value.
            /// </summary>
            public float roomPlacementThreshold = 0.85f;
            /// <summary>
            /// Only read when story-specific themes are on; a theme picked from LevelSettings that
            /// is not in this list is replaced by MapThemeType.Test.
            /// </summary>
            [SerializeField]
            List<MapThemeType> allowedThemes = new List<MapThemeType> { MapThemeType.Test, MapThemeType.Hoosegow };
            /// <summary>
            /// Layers hit by GenerateNavMap's link raycasts; a link is made only when the first hit
            /// is the target nav node itself, so any other collider on these layers in between
            /// blocks the link.
            /// </summary>
            [SerializeField]
            LayerMask navNodesMask;
            /// <summary>
            /// Layers hit by the visibility rays in Optimize; whatever a ray hits decides which
            /// node model it marks as visible.
            /// </summary>
            [SerializeField]
            LayerMask optimizeCheckLayers;

            /// <summary>
            /// Applied to RenderSettings when the loaded theme does not ask for its own skybox.
            /// </summary>
            [SerializeField]
            Material defaultSkybox;

            /// <summary>
            /// Cached in Start; every other member assumes Start has already run.
            /// </summary>
            DollhouseAPI _api;

            public MapgenSettings Settings {
                get { return mapSettings; }
            }
            /// <summary>
            /// Replaced by a deep clone in LoadMapSettings, so per-map changes made during
            /// generation (room count, compactness growth, seed) do not leak back into the caller's
            /// LevelSettings.
            /// </summary>
            MapgenSettings mapSettings;

            // Map containing objects built up for the game.
            MapResources _models;
            /// <summary>
            /// Theme art references taken from the MapThemeContainer in the loaded theme scene;
            /// UnloadTheme and ResetLevel set it back to null, and generation reads it throughout.
            /// </summary>
            public MapResources themeResources {
                get { return _models; }
            }
            /// <summary>
            /// Grid of nodes indexed [x, y] in map space; each node has a type (Impassable, Room or
            /// Hall) and a list of two-way connectors that make up the level graph.
            /// </summary>
            private MapNode[,] metaMap;
            /// <summary>
            /// Same shape as metaMap; ResetColliderGrid stores a boundary BoxCollider for each
            /// impassable cell that borders open space and null for the other neighbour cells it
            /// checks.
            /// </summary>
            private BoxCollider[,] colliderGrid;
            private NavMeshSurface navSurface;

            /// <summary>
            /// Order is placement order from CreateRooms: outside VERSUS, index 0 is the cutting or
            /// final entry room and the last index is the dressing or final exit room.
            /// </summary>
            private List<MapRoom> rooms;
            public IEnumerable<MapRoom> Rooms {
                get { return rooms; }
            }
            /// <summary>
            /// Returns the list index of the room, -1 when the room is not in the list, and 0 for
            /// null, which is also the index of the first room.
            /// </summary>
            public int GetRoomID(MapRoom targetRoom)
            {
                return targetRoom != null ? rooms.IndexOf(targetRoom) : 0;
            }

            /// <summary>
            /// Filtered again every time it is enumerated, so the result follows the current rooms
            /// list.
            /// </summary>
            public IEnumerable<MapRoom> NormalRooms {
                get { return rooms.Where(t => t.type == MapRoomType.NormalRoom); }
            }
            public IEnumerable<MapRoom> PuzzleRooms {
                get { return rooms.Where(t => t.type == MapRoomType.PuzzleRoom); }
            }
            public IEnumerable<MapRoom> TreasureRooms {
                get { return rooms.Where(t => t.type == MapRoomType.TreasureRoom); }
            }

            /// <summary>
            /// Start subscribes OnGeneratorResult; CreatePaths invokes this with true as its last
            /// step, which sets createdMap and ends GenerateNewMap's retry loop.
            /// </summary>
            System.Action<bool> SetGeneratorResult;
            public float MapBlockUnit {
                get { return mapSettings.mapBlockUnit; }
            }

            public bool isRunning {
                get { return _isRunning; }
            }
            /// <summary>
            /// Toggled by the MapgenStartEvent and MapgenEndEvent handlers added in Start.
            /// </summary>
            bool _isRunning = false;
            /// <summary>
            /// Grid size in nodes, stored as whole-number floats; recomputed on each layout attempt
            /// and used as the bound for every grid index check.
            /// </summary>
            Vector2 dimension = Vector2.zero;
            public Vector2 Dimension {
                get { return dimension; }
            }

            /// <summary>
            /// Only a successful CreatePaths sets this to true; GenerateNewMap clears it before the
            /// first layout attempt and whenever room placement falls short.
            /// </summary>
            private bool createdMap = false;
            /// <summary>
            /// Parent of the boundary colliders; ResetColliderGrid destroys and recreates it on
            /// each call.
            /// </summary>
            private GameObject mapBoundRoot;
            /// <summary>
            /// Parent of every instantiated map piece; GenerateNewMap waits for the previous one to
            /// be destroyed before creating a new one.
            /// </summary>
            private GameObject _mapEnvRoot;
            public Transform mapRootTransform {
                get { return _mapEnvRoot == null ? null : _mapEnvRoot.transform; }
            }

            /// <summary>
            /// Set by CreateRooms to the negated start cell of the first placed room, so that cell
            /// maps to the world origin; added in MapSpaceToWorldSpace and subtracted in
            /// WorldSpaceToMapSpace.
            /// </summary>
            Vector2 starterOffset = Vector2.zero;
            public bool isTutorial {
                get { return mapSettings.isTutorial; }
            }
            bool _loadingResources = false;
            public bool loadingResources {
                get { return _loadingResources; }
            }

            /// <summary>
            /// Edges of the Delaunay triangulation of the room door cells; CreatePaths prunes them
            /// and cuts one hallway per remaining edge.
            /// </summary>
            List<Delaunay.Geo.LineSegment> delunacyEdges;

            private List<DoodlePhraseController> hallwayDoodlePositions = new List<DoodlePhraseController>();
            private List<DoodlePhraseController> roomDoodlePositions = new List<DoodlePhraseController>();

            private List<PosterController> hallwayPosterPositions = new List<PosterController>();
            private List<PosterController> roomPosterPositions = new List<PosterController>();

            /// <summary>
            /// May hold controllers whose objects were destroyed; the archways property drops them
            /// through Unity's null comparison.
            /// </summary>
            private List<ArchwayController> _arches = new List<ArchwayController>();

            public IEnumerable<ArchwayController> archways {
                get { return _arches.Where(arch => arch != null); }
            }

            /// <summary>
            /// Set from mapSettings.type in GenerateNewMap after the theme filter; it chooses the
            /// start room variant and the spawn point.
            /// </summary>
            MapThemeType currMapTheme;
            public MapThemeType CurMapTheme {
                get { return currMapTheme; }
            }
            [SerializeField]
            MapThemeMeta cuttingRoomSceneData;
            [SerializeField]
            MapThemeMeta dressingRoomSceneData;
            [SerializeField]
            MapThemeMeta finalRoomSceneData;
            [SerializeField]
            List<MapThemeMeta> cutsceneLinkData;
            /// <summary>
            /// Scene handles for the additively loaded scenes: startRoomScene holds the cutting
            /// room or the final room, exitRoomScene holds the dressing room, and mapThemeScene
            /// holds the theme art.
            /// </summary>
            Scene startRoomScene;
            Scene exitRoomScene;
            Scene mapThemeScene;

            /// <summary>
            /// Linear search by scene name; returns the first match or null.
            /// </summary>
            public MapThemeMeta GetCutSceneData(string sceneName)
            {
                foreach(MapThemeMeta meta in cutsceneLinkData)
                {
                    if(meta.themeSceneName == sceneName)
                    {
                        return meta;
                    }
                }
                return null;
            }

            /// <summary>
            /// Yaw angles, in degrees, from which the big-hall center furniture spot takes its
            /// random rotation.
            /// </summary>
            readonly float[] furnitureDirections = { 0f, 90f, 180f, 270f };
            /// <summary>
            /// Maps a big-hall group id to the four or more hall nodes that form it; Optimize uses
            /// it to make a whole group visible together, and curCenterFurnitures reads it too.
            /// </summary>
            private Dictionary<int, HashSet<MapNode>> bigHalls = new Dictionary<int, HashSet<MapNode>>();


            void Start()
            {
                // Registers this component on the API singleton, which is how other systems and
                // several members of this class reach it.
                _api = Singleton<DollhouseAPI>.Instance;
                _api.mapgen = this;
                _api.MapgenStartEvent += () => { _isRunning = true; };
                _api.MapgenEndEvent += () => { _isRunning = false; };
                // CreatePaths reports success through this delegate, so the subscription must
                // exist before GenerateNewMap runs.
                SetGeneratorResult += OnGeneratorResult;
                mapSettings = new MapgenSettings();

                // Expected on the same GameObject; ResetLevel and GenerateNewMap call into it
                // without a null check.
                navSurface = GetComponent<NavMeshSurface>();
            }

            void OnGeneratorResult(bool result)
            {
                createdMap = result;
            }

            #region Public Map Methods

            /// <summary>
            /// Does nothing when map generation is overridden; otherwise unloads the theme scene
            /// (when loaded) and its bundle and drops the theme resources.
            /// </summary>
            public IEnumerator UnloadTheme()
            {
                if(Settings.isOverridingMapgen)
                {
                    yield break;
                }

                // The scene must be unloaded before its bundle is released below.
                if (mapThemeScene.isLoaded)
                {
                    yield return SceneManager.UnloadSceneAsync(mapThemeScene);
                }
                // Uses currMapTheme, the theme of the last generated map, to find which bundle to
                // release.
                MapThemeMeta meta = mapThemes.Get(currMapTheme);
                AssetBundleManager.UnloadAssetBundle(meta.themeBundleName);
                _models = null; 
                // Currently leaving StartRoom as a theme agnostic room. This will need to be modified, if we ever decide to make themed starting rooms.
                // Also unloading startroomscene here causes the main menu scene to duplicate for some reason.
            }

            /// <summary>
            /// Lazily filled by the finalRoomModel, cuttingRoomModel and dressRoomModel properties;
            /// clearing one makes the next read search its scene again.
            /// </summary>
            RoomModelController cachedFinRoomModel;
            RoomModelController cachedCutRoomModel;
            RoomModelController cachedDressRoomModel;

            /// <summary>
            /// Replaces the loaded cutting room scene with the final room scene, then puts the
            /// final room model into rooms[0] and rebuilds the boundary colliders; rooms must
            /// already be populated.
            /// </summary>
            public IEnumerator SwapCuttingForFinalRoom()
            {
                if (Settings.isOverridingMapgen)
                {
                    yield break;
                }

                // Other code can poll loadingResources to see that the swap is still in progress.
                _loadingResources = true;

                // Cleared so no stale reference to the unloaded cutting room model remains.
                cachedCutRoomModel = null;
                // The cutting room scene must be gone before its bundle is released on the next
                // line.
                yield return SceneManager.UnloadSceneAsync(startRoomScene);
                AssetBundleManager.UnloadAssetBundle(cuttingRoomSceneData.themeBundleName);
                // Gives the unload one frame to settle before the next scene load starts.
                yield return new WaitForEndOfFrame();

                AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(finalRoomSceneData.themeBundleName, finalRoomSceneData.themeSceneName, true);
                if (request == null)
                {
                    _api.MapgenUpdateEvent("Could not find final room!");
                    yield break;
                }

                // Runs the load operation to completion; the scene may still not report isLoaded
                // afterwards, hence the wait below.
                yield return StartCoroutine(request);
                startRoomScene = SceneManager.GetSceneByName(finalRoomSceneData.themeSceneName);
                // finalRoomModel falls back to rooms[0].model while startRoomScene is not loaded,
                // so the scene must be loaded before that property is read below.
                while (!startRoomScene.isLoaded) {
                    yield return new WaitForEndOfFrame();
                }

                _loadingResources = false;

                // With startRoomScene loaded, finalRoomModel scans that scene for the
                // FinalEntryRoom controller, unless a final room model was cached earlier.
                rooms[0].model = finalRoomModel;
                MapNodeModelSettings curNodeSettings = new MapNodeModelSettings();
                curNodeSettings.type = NodeType.Room;
                rooms[0].model.Setup(curNodeSettings);
                // ResetColliderGrid skips cells of a FinalEntryRoom, so rebuilding it after the
                // swap removes the boundary colliders that would otherwise sit over the final
                // room.
                ResetColliderGrid();
            }

            ////////////////////////////////////////
            // General Functions
            ////////////////////////////////////////
            public IEnumerator ResetLevel(bool unloadTransitionalRooms = false)
            {
                // Clears the per-map collections first so nothing from the old map is reused if
                // generation starts again.
                hallwayPosterPositions.Clear();
                roomPosterPositions.Clear();
                hallwayDoodlePositions.Clear();
                roomDoodlePositions.Clear();
                _arches.Clear();

                // hallNodes and bigHalls hold MapNode references of the old grid; leaving them
                // would let GetRandomHallNode and Optimize return nodes of a discarded map.
                hallNodes.Clear();
                bigHalls.Clear();

                starterOffset = Vector2.zero;
                // With metaMap null, GetMapNode(int, int) returns null instead of reading an old
                // grid.
                metaMap = null;
                createdMap = false;
                // Removes the baked nav mesh so agents do not walk on the old layout.
                navSurface.RemoveData();

                // Lets one frame pass before scenes are unloaded and objects destroyed.
                yield return new WaitForEndOfFrame();

                _models = null;
                // When transitional rooms are unloaded too, the start room bundle to release is
                // picked by whether a final room model was cached, and all three room caches are
                // cleared so the next map searches the new scenes.
                if (unloadTransitionalRooms)
                {
                    if (startRoomScene.isLoaded)
                    {
                        yield return SceneManager.UnloadSceneAsync(startRoomScene);
                        if (cachedFinRoomModel != null)
                        {
                            AssetBundleManager.UnloadAssetBundle(finalRoomSceneData.themeSceneName);
                        }
                        else
                        {
                            AssetBundleManager.UnloadAssetBundle(cuttingRoomSceneData.themeSceneName);
                        }
                    }
                    cachedCutRoomModel = null;
                    cachedFinRoomModel = null;
                    if (exitRoomScene.isLoaded)
                    {
                        yield return SceneManager.UnloadSceneAsync(exitRoomScene);
                        AssetBundleManager.UnloadAssetBundle(dressingRoomSceneData.themeSceneName);
                    }
                    cachedDressRoomModel = null;
                }
                else if (_api.progressData.curLevel == 14)
                {
                    // When transitional rooms are kept, the dressing room scene is still unloaded
                    // when progressData.curLevel equals 14.
                    if (exitRoomScene.isLoaded)
                    {
                        yield return SceneManager.UnloadSceneAsync(exitRoomScene);
                        AssetBundleManager.UnloadAssetBundle(dressingRoomSceneData.themeSceneName);
                    }
                    cachedDressRoomModel = null;
                }

                if (_mapEnvRoot != null)
                {
                    float delay = 0.01f;
                    // Destroys children from last to first with a delay that grows by 0.005 s
                    // each, then the root after them; with three children, child 2 goes at 0.01 s,
                    // child 1 at 0.015 s and the root (with child 0) at 0.02 s.
                    for (int i = _mapEnvRoot.transform.childCount - 1; i > 0; i--)
                    {
                        Destroy(_mapEnvRoot.transform.GetChild(i).gameObject, delay);
                        delay += 0.005f;
                    }
                    // GenerateNewMap waits for this object to be gone before creating the next map
                    // root, so the delayed destroy also delays the next map.
                    Destroy(_mapEnvRoot, delay);
                }

                // Destroys every root object of the scene at build index 0 in the scene manager's
                // list.
                GameObject[] roots = SceneManager.GetSceneAt(0).GetRootGameObjects();
                foreach (GameObject t in roots)
                {
                    Destroy(t.gameObject);
                }

                Debug.Log("Finish Cleaning up previous map!");
            }

            /// <summary>
            /// A deep clone is kept so generation can change fields freely without touching the
            /// caller's settings.
            /// </summary>
            public void LoadMapSettings(MapgenSettings setting)
            {
                mapSettings = setting.DeepClone();
            }

            /// <summary>
            /// Runs an asset bundle load while nudging the loading bar; every half second the bar
            /// rises by 0.001667, clamped to [startVal, target], so going from 0.1 to 0.2 takes
            /// about 60 steps, roughly 30 seconds.
            /// </summary>
            IEnumerator LoadProgressUpdate(AssetBundleLoadOperation request, float startVal, float target)
            {
                float curVal = startVal;
                StartCoroutine(request);
                float lastUpdateTime = Time.time;

                while (!request.IsDone())
                {
                    // Throttles bar updates to once per half second of game time, independent of
                    // frame rate.
                    if (Time.time - lastUpdateTime > 0.5f)
                    {
                        lastUpdateTime = Time.time;
                        // Small fixed step so the bar keeps moving without reaching target before
                        // the load ends.
                        curVal += 0.001667f;
                        curVal = Mathf.Clamp(curVal, startVal, target);
                        _api.UI.loadingScreen.ShowLoadingBar(curVal);
                    }

                    yield return new WaitForEndOfFrame();
                }
            }

            /// <summary>
            /// Loads the theme scene for mapSettings.type and takes its MapThemeContainer
            /// resources; when transitional rooms are wanted it also loads the start room scene
            /// (cutting or final) and, except on the final level, the dressing room scene.
            /// </summary>
            IEnumerator LoadThemeBundles(MapThemeType theme, bool loadTransitionalRooms = false)
            {
                _loadingResources = true;

                // The theme comes from mapSettings.type, which GenerateNewMap has already set
                // before this call.
                MapThemeMeta themeBundle = mapThemes.Get(mapSettings.type);

                if (themeBundle != null)
                {
                    // Resources
                    _loadingResources = true;

                    // A theme scene from an earlier map is unloaded before the new one is loaded.
                    if (mapThemeScene.isLoaded)
                    {
                        yield return SceneManager.UnloadSceneAsync(mapThemeScene);
                    }

                    // Loading bar fractions: 0.1 to 0.2 for the theme, 0.2 to 0.3 for the start
                    // room, 0.3 to 0.4 for the dressing room.
                    _api.UI.loadingScreen.ShowLoadingBar(0.1f);
                    AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(themeBundle.themeBundleName, themeBundle.themeSceneName, true);
                    if (request == null)
                    {
                        _loadingResources = false;
                        yield break;
                    }
                    // LoadProgressUpdate returns when the bundle request is done; the scene may
                    // need further frames before isLoaded is true, hence the loop below.
                    yield return LoadProgressUpdate(request, 0.1f, 0.2f);
                    mapThemeScene = SceneManager.GetSceneByName(themeBundle.themeSceneName);
                    while (!mapThemeScene.isLoaded) {
                        yield return new WaitForEndOfFrame();
                    }

                    // MapThemeContainer contains a reference to all the art assets for a specific theme at specific locations, which this chunk of code references.
                    MapThemeContainer container = null;
                    // Takes the first MapThemeContainer found under any root object of the theme
                    // scene.
                    GameObject[] roots = mapThemeScene.GetRootGameObjects();
                    foreach (GameObject t in roots)
                    {
                        MapThemeContainer comp = t.GetComponentInChildren<MapThemeContainer>();
                        if (comp != null)
                        {
                            container = comp;
                            break;
                        }
                    }

                    _api.UI.loadingScreen.ShowLoadingBar(0.2f);
                    // The theme scene is expected to contain a MapThemeContainer; themeResources
                    // is read from here on.
                    _models = container.theme;
                } else
                {
                    _api.MapgenUpdateEvent("Could not find theme!");
                    _loadingResources = false;
                    yield break;
                }



                // Without transitional rooms, only theme art is loaded and the start and exit
                // rooms stay as they are.
                if (!loadTransitionalRooms)
                {
                    _loadingResources = false;
                    yield break;
                }
                
                // Load startingroom scene, which contains the Cutting room and the Exit room, as well as the floor, walls, etc.
                // Note on exit room: We just use the exit room from the start room scene for now. Hopefully no issues. We don't want to be instantiating a whole new exit room dynamically.
                
                if (!isFinalLevel) {
                    // Hoosegow outside the starting chapter starts in the final room; all other
                    // non-final themes start in the cutting room.
                    if(themeBundle.type == MapThemeType.Hoosegow && !isStartingChapter) 
                    {
                        // Loading final room
                        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(finalRoomSceneData.themeBundleName, finalRoomSceneData.themeSceneName, true);
                        if (request == null)
                        {
                            _api.MapgenUpdateEvent("Could not find final room!");
                            _loadingResources = false;
                            yield break;
                        }

                        // The start room load moves the bar from 0.2 to 0.3.
                        yield return LoadProgressUpdate(request, 0.2f, 0.3f);
                        startRoomScene = SceneManager.GetSceneByName(finalRoomSceneData.themeSceneName);
                    } else 
                    {
                        // Loading cutting room
                        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(cuttingRoomSceneData.themeBundleName, cuttingRoomSceneData.themeSceneName, true);
                        if (request == null)
                        {
                            _api.MapgenUpdateEvent("Could not find cutting room!");
                            _loadingResources = false;
                            yield break;
                        }

                        yield return LoadProgressUpdate(request, 0.2f, 0.3f);
                        startRoomScene = SceneManager.GetSceneByName(cuttingRoomSceneData.themeSceneName);
                    }
                    

                    // Loading dressing room
                    _api.UI.loadingScreen.ShowLoadingBar(0.3f);
                    // The dressing room scene supplies the exit room model that dressRoomModel
                    // finds later.
                    AssetBundleLoadOperation dressingRoomRequest = AssetBundleManager.LoadLevelAsync(dressingRoomSceneData.themeBundleName, dressingRoomSceneData.themeSceneName, true);
                    if (dressingRoomRequest == null)
                    {
                        _api.MapgenUpdateEvent("Could not find dressing room!");
                        _loadingResources = false;
                        yield break;
                    }

                    yield return LoadProgressUpdate(dressingRoomRequest, 0.3f, 0.4f);
                    exitRoomScene = SceneManager.GetSceneByName(dressingRoomSceneData.themeSceneName);
                    // Waits until both transitional scenes are loaded, since the room model
                    // properties fall back to rooms entries while their scene is not loaded.
                    while(!exitRoomScene.isLoaded || !startRoomScene.isLoaded)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                } else
                {
                    // Loading final room
                    AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(finalRoomSceneData.themeBundleName, finalRoomSceneData.themeSceneName, true);
                    if (request == null)
                    {
                        _api.MapgenUpdateEvent("Could not find final room!");
                        _loadingResources = false;
                        yield break;
                    }

                    // On the final level only the final room scene is loaded and no dressing room
                    // is loaded; the loading bar is not advanced here.
                    yield return StartCoroutine(request);
                    startRoomScene = SceneManager.GetSceneByName(finalRoomSceneData.themeSceneName);
                    while (!startRoomScene.isLoaded) {
                        yield return new WaitForEndOfFrame();
                    }
                }
                _loadingResources = false;
            }

            /// <summary>
            /// Entry point for a new map. Runs layout attempts until CreatePaths reports success or
            /// 30 attempts pass, then, when the network is running, builds models, boundary
            /// colliders and navigation, fires MapgenEndEvent and invokes Callback.
            /// </summary>
            public IEnumerator GenerateNewMap(LevelSettings settings, System.Action Callback, bool loadTransitionalRooms = false)
            {
                Debug.Log("Begin Generating New map!");
                // Fires the start event, which sets _isRunning through the handler added in Start.
                if(_api.MapgenStartEvent != null)
                {
                    _api.MapgenStartEvent();
                }
                int i = 0, j = 0;

                // Load Settings
                LoadMapSettings(settings.mapgenSettings);
                // Each story step past the first adds one normal room; with curStoryType 3 the
                // count grows by 2.
                mapSettings.normalRoomCount += _api.progressData.curStoryType - 1;
                
                // Single-player Hedge maps with save version 2 or higher get fewer normal rooms.
                if(_api.gameManager.IsSinglePlayer 
                    && mapSettings.type == MapThemeType.Hedge
                    && _api.saveWrapper.saveVerion >= 2)
                {
                    // For example 10 normal rooms become ceil(6.5) = 7.
                    mapSettings.normalRoomCount = Mathf.CeilToInt(mapSettings.normalRoomCount * 0.65f);
                }

                // Get which themes this playthrough should have
                if(_api.features.useStorySpecificThemes)
                {
                    // The per-story theme is used only when the array has an entry for the current
                    // story index.
                    if(settings.mapThemeTypes.Length > 0 && _api.progressData.curStoryType < settings.mapThemeTypes.Length)
                    {
                        mapSettings.type = settings.mapThemeTypes[_api.progressData.curStoryType];
                    }

                    // A theme not in allowedThemes is replaced by Test.
                    if (!allowedThemes.Contains(mapSettings.type))
                    {
                        mapSettings.type = MapThemeType.Test;
                    }
                }

                // The chosen theme is cached before loading so room choices and spawn logic read
                // the same value.
                currMapTheme = mapSettings.type;

                starterOffset = Vector2.zero;
                bigHalls.Clear();
                hallNodes.Clear();

                // ResetLevel destroys the old root with a delay; waiting here keeps two map roots
                // from existing at once.
                while (_mapEnvRoot != null)
                {
                    yield return new WaitForEndOfFrame();
                }

                // Every room and hall prefab instantiated during this map is parented under this
                // object.
                _mapEnvRoot = new GameObject();
                _mapEnvRoot.name = "_map";

                // Runs inline in this coroutine; themeResources must be set when this returns,
                // since the next lines read it.
                yield return LoadThemeBundles(mapSettings.type, loadTransitionalRooms);

                _api.UI.loadingScreen.ShowLoadingBar(0.4f);

                if(themeResources.useCustomSkybox)
                {
                    RenderSettings.skybox = themeResources.customSkybox;
                } else
                {
                    RenderSettings.skybox = defaultSkybox;
                }

                // Seed priority: the debug override when testing single player with override on,
                // else the per-theme seed from progress data in single player, else the seed
                // already in the settings.
                if (_api.gameManager.t_debug.isTestingSP && _api.gameManager.t_debug.isUsingSeedOverride)
                {
                    mapSettings.seed = _api.gameManager.t_debug.seedOverride;
                }
                else if (_api.gameManager.IsSinglePlayer)
                {
                    mapSettings.seed = _api.progressData.GetSeed(mapSettings.type);
                }

                // Seeds Unity's shared random generator; every Random call from here on, including
                // node and room seeds, follows from this value.
                UnityEngine.Random.InitState(mapSettings.seed);
                _api.debug.Log("Using seed: " + mapSettings.seed + " for Mapgen.");

                _api.MapgenUpdateEvent("Drawing a new design.");

                _api.debug.Log("Current playthrough type: " + _api.progressData.playthroughType);

                int iterCount = 0;
                // Generate Rooms
                createdMap = false;
                // Each attempt builds a fresh grid, places rooms and cuts paths; a failed attempt
                // leaves createdMap false and the next attempt uses a larger grid.
                while (!createdMap && iterCount < 30)
                {
                    // Grows before use, so the first attempt already runs at 1.2 times the
                    // configured compactness and each retry adds another 20 percent.
                    mapSettings.compactness *= 1.2f;
                    // Calculate room dimensions
                    int maxDimension = Mathf.RoundToInt(Mathf.Sqrt((mapSettings.totalRoomCount + 2) * themeResources.roomPieces.maxRoomSize.x) * mapSettings.compactness);
                    int DimensionArea = maxDimension * maxDimension;

                    // Skew is the configured shape skew with up to 0.025 of random jitter, clamped
                    // to [0, 1].
                    float skew = Mathf.Clamp01(UnityEngine.Random.Range(mapSettings.mapShapeSkew - 0.025f, mapSettings.mapShapeSkew + 0.025f));
                    dimension = Vector2.zero;
                    // Width is skew times side length, kept between the largest room width and the
                    // side length; skew 0.5 with side 8 gives 4.
                    dimension.x = (int)Mathf.Clamp(Mathf.RoundToInt(skew * maxDimension), themeResources.roomPieces.maxRoomSize.x, maxDimension);
                    // Height is area over width, clamped to [maxRoomSize.y, side], plus 6 rows;
                    // with area 64 and width 4, 16 clamps to 8 and becomes 14.
                    dimension.y = (int)Mathf.Clamp(Mathf.RoundToInt(DimensionArea / dimension.x), themeResources.roomPieces.maxRoomSize.y, maxDimension) + 6;

                    // Initialize map elements
                    metaMap = new MapNode[(int)dimension.x, (int)dimension.y];
                    Debug.Log("Attempting to create map size:" + dimension);

                    // Fill map elements with dummy v_maps
                    for (i = 0; i < dimension.x; i++)
                    {
                        for (j = 0; j < dimension.y; j++)
                        {
                            // Nodes are created fresh each attempt, so a failed attempt leaves no
                            // rooms or links behind.
                            metaMap[i, j] = new MapNode();
                            metaMap[i, j].coordinates = new Vector2(i, j);
                            // Per-node seeds come from the seeded generator, so the same map seed
                            // gives the same node seeds.
                            metaMap[i, j].seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
                        }
                    }

                    // For each dimension fit the rooms
                    yield return StartCoroutine(CreateRooms());
                    // Success needs the configured rooms plus the start and exit rooms; with
                    // fewer, no paths are cut and the attempt counts as failed.
                    if (rooms.Count == mapSettings.totalRoomCount + 2)
                    {
                        // Create paths between rooms
                        yield return StartCoroutine(CreatePaths());
                    } else
                    {
                        createdMap = false;
                    }

                    if (!createdMap)
                    {
                        _api.MapgenUpdateEvent("Drawing new designs.");
                    }

                    iterCount++;
                }

                Debug.Log("Final Dimension of the map:" + dimension);

                // Without a running Bolt network, generation stops after layout: no models,
                // navigation, end event or callback.
                if (!BoltNetwork.IsRunning)
                    yield break;

                _api.MapgenUpdateEvent("Fabricating hallways.");
                // Other code may call Random during the frame wait; restoring the saved state
                // keeps the map determined by the seed alone.
                Random.State rState = UnityEngine.Random.state;
                yield return new WaitForEndOfFrame();
                UnityEngine.Random.state = rState;
                
                yield return StartCoroutine(PopulateModels());

                // Needs room models in place, since it reads each room cell's model room type.
                ResetColliderGrid();

                _api.UI.loadingScreen.ShowLoadingBar(0.45f);
                _api.MapgenUpdateEvent("Sewing navigation graphs.");
                rState = UnityEngine.Random.state;
                yield return new WaitForEndOfFrame();
                UnityEngine.Random.state = rState;
                // Nav node links are built first, then the nav mesh is baked from the finished
                // geometry.
                yield return StartCoroutine(GenerateNavMap());
                navSurface.BuildNavMesh();

                // A single trigger-less box on the map root under the whole grid: centered under
                // the grid middle, 1.2 below floor level, sized to the grid footprint and 2.1
                // high.
                BoxCollider floorCol = _mapEnvRoot.AddComponent<BoxCollider>();
                floorCol.center = MapSpaceToWorldSpace(dimension / 2f) - Vector3.up * 1.2f;
                // Uses the block unit from the passed settings object rather than the clone; the
                // two hold the same value unless the clone was changed.
                floorCol.size = Helpers.Vec2toVec3(dimension) * settings.mapgenSettings.mapBlockUnit + Vector3.up * 2.1f;
                _mapEnvRoot.gameObject.layer = LayerMask.NameToLayer("Floor");

                _api.MapgenUpdateEvent("Initializing optimizers.");
                rState = UnityEngine.Random.state;
                yield return new WaitForEndOfFrame();
                UnityEngine.Random.state = rState;
                // Fires the end event (clearing _isRunning) before Callback runs.
                if (_api.MapgenEndEvent != null)
                {
                    _api.MapgenEndEvent();
                }

                if (Callback != null)
                {
                    Callback();
                }
            }

            // Calculates the distrbution function of a random number where values are averaged around a central number. This is used to generate a 'nice' map shape.
            // See graphs at https://en.wikipedia.org/wiki/Triangular_distribution
            float TriangularDistribution(float min, float max, float pow) //One peak distribution with controllable spread of the others      
            {
                // Averages pow uniform samples in [min, max]; one sample is uniform, more samples
                // cluster the result near the midpoint, for example three samples from 0 to 10
                // rarely land near 0 or 10.
                float total = 0f;
                for (int i = 0; i < pow; i++)
                {
                    total += UnityEngine.Random.Range(min, max);

                }

                total = total / pow;
                return total;
            }

            #region Hall Generation Helper Functions

            // Functions that help determine of the node has specific features nearby, so that we don't place those same features nearby. 
            // These 'same features' are declared from the difficulty settings scriptable object.
            bool HasLightInDepth(MapNode startNode, int depth)
            {
                // Checks halls within depth steps for a light; room and impassable nodes never
                // count, so a lit room next to a hall does not block the hall's light.
                return AnyInMapNodeDepth(startNode, depth, (MapNode curNode) =>
                {
                    if (curNode.type == NodeType.Room || curNode.type == NodeType.Impassable)
                        return false;
                    return curNode.model && curNode.model.hasLight;
                });
            }

            /// <summary>
            /// Same search as HasLightInDepth but looks for a hall model with a door; used to space
            /// out fake doors.
            /// </summary>
            bool HasDoorInDepth(MapNode startNode, int depth)
            {
                return AnyInMapNodeDepth(startNode, depth, (MapNode curNode) =>
                {
                    if (curNode.type == NodeType.Room || curNode.type == NodeType.Impassable)
                        return false;
                    return curNode.model && curNode.model.HasDoor();
                });
            }

            /// <summary>
            /// Same search as HasLightInDepth but looks for hall models that already placed
            /// furniture.
            /// </summary>
            bool HasFurnituresInDepth(MapNode startNode, int depth)
            {
                return AnyInMapNodeDepth(startNode, depth, (MapNode curNode) =>
                {
                    if (curNode.type == NodeType.Room || curNode.type == NodeType.Impassable)
                        return false;
                    return curNode.model && curNode.model.placedFurniture;
                });
            }

            // Little more complicated search - looks to see if there is a circular room connecting to this node.
            bool IsCircularHallway(MapNode node, MapNode adjNode1, MapNode adjNode2, out MapNode circleNode)
            {
                // Looks for a 2x2 square of hall nodes containing node; the two neighbours must be
                // halls and must be diagonal from each other, and circleNode receives the fourth
                // corner.
                if (adjNode1.type == NodeType.Room || adjNode2.type == NodeType.Room)
                {
                    circleNode = null;
                    return false;
                }

                // Checks if the 2 adjacent nodes are diagonal from one another.
                if ((adjNode1.coordinates - adjNode2.coordinates).magnitude < 2.0f)
                {
                    // Two diagonal neighbours lie at distance sqrt(2), under 2; two opposite
                    // neighbours lie at distance 2, so straight runs never match.
                    foreach (NodeConnector node2Pathway in adjNode1.connected)
                    {
                        if (node2Pathway.to == node)
                            continue;

                        // A node reached from adjNode1 that also links to adjNode2 closes the
                        // square; node itself is skipped so it is not found as its own fourth
                        // corner.
                        foreach (NodeConnector node3Pathway in node2Pathway.to.connected)
                        {
                            // node2 and node3's mutual connection is our 4th node, nodeX. 
                            // i.e. One node away from the center node is diagonal.
                            if (node3Pathway.to == adjNode2)
                            {
                                circleNode = node2Pathway.to;
                                return true;
                            }
                        }
                    }
                }

                circleNode = null;
                return false;
            }

            /// <summary>
            /// Turns a 2x2 square of hall pieces into one big hall: removes origin's pillar at the
            /// shared corner, gives the four nodes a common group id, merges nearby small furniture
            /// spots and adds one spot at the square's center.
            /// </summary>
            void ApplyBigHallSettings(MapNode origin, MapNode adjNode1, MapNode adjNode2, MapNode diagNode)
            {
                // Disable the yellow pillar because we will be replacing it.
                List<Transform> originPillars = origin.model.pillars;
                // Each hall piece has corner pillars; only the one pointing at diagNode is
                // removed.
                for (int j = 0; j < originPillars.Count; ++j)
                {
                    // The pillar direction is its forward turned 44 degrees about the up axis; a
                    // pillar within 10 degrees of the origin-to-diagonal direction is the one at
                    // the shared corner.
                    Vector3 pilliarDir = originPillars[j].rotation * Quaternion.AngleAxis(44f, Vector3.up) * Vector3.forward;
                    Vector3 newPillarDir = Helpers.Vec2toVec3(diagNode.coordinates - origin.coordinates);
                    if (Vector3.Angle(pilliarDir, newPillarDir) < 10f)
                    {
                        Destroy(originPillars[j].gameObject, 0.5f);

                        // Set before the model check below, so origin is marked as a big hall even
                        // when the rest of the setup is skipped.
                        origin.isBigHall = true;
                        Vector2 center = Vector2.Lerp(origin.coordinates, diagNode.coordinates, 0.5f);

                        // Error Correction Check
                        if (origin.model == null || adjNode1.model == null || adjNode2.model == null || diagNode.model == null)
                        {
                            continue;
                        }
                        // Marks origin as already holding a full big hall, which later stops
                        // neighbouring squares from adding a second center spot.
                        origin.hasFourCorners = true;
                        // Create a group id to stitch the nodes together, and change the large crossroads back into a hall
                        int groupId = -1;
                        // Reuses an existing group id from any of the other three nodes, so
                        // overlapping squares join one group; when several have ids, diagNode wins
                        // over adjNode2, and adjNode2 over adjNode1.
                        if (adjNode1.bigHallID != -1) { groupId = adjNode1.bigHallID; }
                        if (adjNode2.bigHallID != -1) { groupId = adjNode2.bigHallID; }
                        if (diagNode.bigHallID != -1) { groupId = diagNode.bigHallID; }
                        // If still not found, create a new number
                        if (groupId == -1)
                        {
                            // A new id comes from the seeded generator, so the same map seed gives
                            // the same ids.
                            groupId = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
                        }
                        origin.bigHallID = groupId;
                        adjNode1.bigHallID = groupId;
                        adjNode2.bigHallID = groupId;
                        diagNode.bigHallID = groupId;

                        // Creates the set the first time an id is seen; the HashSet ignores nodes
                        // already in the group.
                        if (!this.bigHalls.ContainsKey(groupId))
                        {
                            bigHalls[groupId] = new HashSet<MapNode>();
                        }
                        bigHalls[groupId].Add(origin);
                        bigHalls[groupId].Add(adjNode1);
                        bigHalls[groupId].Add(adjNode2);
                        bigHalls[groupId].Add(diagNode);

                        // Prune out furniture spots too close together
                        HashSet<BoxCollider> combinedFurnitureSpots = new HashSet<BoxCollider>();
                        // Pools the furniture spots of all four pieces so spots near the shared
                        // seams can be compared.
                        combinedFurnitureSpots.UnionWith(origin.model.furnitureSpots);
                        combinedFurnitureSpots.UnionWith(adjNode1.model.furnitureSpots);
                        combinedFurnitureSpots.UnionWith(adjNode2.model.furnitureSpots);
                        combinedFurnitureSpots.UnionWith(diagNode.model.furnitureSpots);

                        // Every ordered pair is compared; two small spots closer than 1.2 blocks
                        // with the same rotation are merged, fs1 growing and moving to their
                        // midpoint and fs2 being removed.
                        foreach (BoxCollider fs1 in combinedFurnitureSpots)
                        {
                            foreach (BoxCollider fs2 in combinedFurnitureSpots)
                            {
                                // compared the two - neither is null
                                if (fs1 == null || fs2 == null || fs1 == fs2 || fs1.transform.parent == null || fs2.transform.parent == null)
                                {
                                    continue;
                                }
                                // Spots may belong to different hall pieces, so each spot's own
                                // hallway controller is checked.
                                HallwayModelController hw1 = fs1.GetComponentInParent<HallwayModelController>();
                                HallwayModelController hw2 = fs2.GetComponentInParent<HallwayModelController>();
                                // also compare that they aren't L shapes with doors
                                bool hw1OK = false;
                                bool hw2OK = false;
                                // A spot is usable unless its hall is an L piece with a door.
                                if ((hw1.type == HallwayType.L && !hw1.HasDoor()) || hw1.type != HallwayType.L)
                                {
                                    hw1OK = true;
                                }
                                if ((hw2.type == HallwayType.L && !hw2.HasDoor()) || hw2.type != HallwayType.L)
                                {
                                    hw2OK = true;
                                }

                                if (!hw1OK || !hw2OK)
                                {
                                    continue;
                                }
                                // if their sizes are small
                                if (fs1.size.x < 1.5 && fs2.size.x < 1.5 && fs1.size.y < 2.0f && fs2.size.y < 2.0f)
                                {
                                    // if their directions (forward) are the same or opposite
                                    if (Vector3.Distance(fs1.transform.position, fs2.transform.position) < MapBlockUnit * 1.2f)
                                    {
                                        // Rotations within 1 degree count as equal, so only spots
                                        // facing the same way are merged.
                                        if (Quaternion.Angle(fs1.transform.rotation, fs2.transform.rotation) < 1f)
                                        {
                                            // then transform fs1 into being a big area, destroy fs2
                                            Vector3 newPosition = Vector3.Lerp(fs1.transform.position, fs2.transform.position, 0.5f);
                                            // Widens the spot by 2 along its local x; a spot 1.4
                                            // wide becomes 3.4 wide.
                                            Vector3 newSize = fs1.size + Vector3.right * 2f;
                                            fs1.GetComponent<BoxCollider>().size = newSize;
                                            fs1.GetComponent<BoxCollider>().isTrigger = true;
                                            fs1.transform.position = newPosition;
                                            fs1.transform.name = "Spot Combined";
                                            fs2.transform.name = "Destroyed Spot";
                                            // Detaching before Destroy matters: Destroy takes
                                            // effect after the current frame, so within these
                                            // loops the parent null check is what keeps the
                                            // removed spot from being merged again or re-added.
                                            fs2.transform.SetParent(null);
                                            Destroy(fs2.gameObject);
                                        }
                                    }
                                }
                            }

                            // Surviving spots are registered on origin only when no other node of
                            // the square already holds a full big hall, which avoids duplicate
                            // spots.
                            if (fs1 != null && fs1.transform.parent != null && !adjNode1.hasFourCorners && !adjNode2.hasFourCorners && !diagNode.hasFourCorners)
                            {
                                origin.model.AddFurnitureSpot(fs1.transform);
                            }
                        }

                        // Pseudo Check to make sure we aren't replacing a circular hall that already had a big hall initialized, so that we don't create too many furniture spots.
                        if (!adjNode1.hasFourCorners && !adjNode2.hasFourCorners && !diagNode.hasFourCorners)
                        {
                            // Create just one add
                            GameObject spotHolder = new GameObject("Spot Center");
                            // On Ignore Raycast so the spot does not block line-of-sight and
                            // placement raycasts.
                            spotHolder.layer = LayerMask.NameToLayer("Ignore Raycast");
                            spotHolder.transform.position = MapSpaceToWorldSpace(center);
                            // The random yaw comes from the seeded generator, so the spot's facing
                            // follows the map seed.
                            spotHolder.transform.rotation = Quaternion.Euler(0, furnitureDirections[UnityEngine.Random.Range(0, furnitureDirections.Length)], 0);
                            BoxCollider bigHallCenter = spotHolder.AddComponent<BoxCollider>();
                            bigHallCenter.size = Vector3.one + Vector3.up * 2;
                            bigHallCenter.center = Vector3.up * 1.5f;
                            bigHallCenter.isTrigger = true;
                            origin.model.AddFurnitureSpot(spotHolder.transform);
                            spotHolder.transform.localScale = Vector3.one;
                        }
                    }
                }
            }

            /// <summary>
            /// Runs for each hall as it is built; checks every unordered pair of its neighbours for
            /// a 2x2 hall square and applies big-hall settings to each square found.
            /// </summary>
            void FixCircularHallway(MapNode origin)
            {
                // Records which neighbour pairs were tested, so each pair is tested once rather
                // than once per order.
                Dictionary<MapNode, HashSet<MapNode>> connectedHallShapes = new Dictionary<MapNode, HashSet<MapNode>>();

                // Search the adjacent nodes to see if there exists a triangle or square of hallways
                foreach (NodeConnector node1Pathway in origin.connected)
                {
                    MapNode node1 = node1Pathway.to;

                    // Pairs are taken from the same connector list, so for k neighbours up to k *
                    // (k - 1) / 2 distinct pairs are tested.
                    foreach (NodeConnector node2Pathway in origin.connected)
                    {
                        MapNode node2 = node2Pathway.to;

                        // skip if we are searching the same adjacent nodes
                        if (node1 == node2)
                            continue;
                        // skip around searching any nodes we have already searched.
                        if (connectedHallShapes.ContainsKey(node2) && connectedHallShapes.ContainsKey(node1)
                            && connectedHallShapes.ContainsKey(node2) && connectedHallShapes[node2].Contains(node1))
                            continue;

                        // add them to a 'already searched'!
                        if (!connectedHallShapes.ContainsKey(node1))
                            connectedHallShapes[node1] = new HashSet<MapNode>();
                        // Both directions are recorded so the skip test above matches whichever
                        // order the pair comes up in next.
                        if (!connectedHallShapes.ContainsKey(node2))
                            connectedHallShapes[node2] = new HashSet<MapNode>();
                        connectedHallShapes[node1].Add(node2);
                        connectedHallShapes[node2].Add(node1);

                        MapNode diagNode;
                        // Only squares made of halls count, since IsCircularHallway rejects room
                        // neighbours.
                        if (IsCircularHallway(origin, node1, node2, out diagNode))
                        {
                            ApplyBigHallSettings(origin, node1, node2, diagNode);
                        }
                    }
                }
            }

            #endregion

            /// <summary>
            /// Rebuilds the invisible walls around open space: every impassable cell that sits next
            /// to a hall or room cell gets a tall box collider, so objects cannot leave the map.
            /// </summary>
            private void ResetColliderGrid()
            {
                // Only orthogonal neighbours are checked, so an impassable cell touching open
                // space only at a corner gets no collider.
                Vector2[] normals = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
                if (mapBoundRoot)
                {
                    Destroy(mapBoundRoot);
                }
                mapBoundRoot = new GameObject("MapBounds");
                mapBoundRoot.transform.SetParent(mapRootTransform);
                // A fresh array each call; entries for cells never checked stay null.
                colliderGrid = new BoxCollider[metaMap.GetLength(0), metaMap.GetLength(1)];

                // Each neighbour cell is handled once even when several open cells border it, so
                // no cell gets two colliders.
                HashSet<MapNode> numNodesCreated = new HashSet<MapNode>();
                for (int i = 0; i < metaMap.GetLength(0); ++i)
                {
                    for (int j = 0; j < metaMap.GetLength(1); ++j)
                    {
                        // Sees if the position being reviewed is close to a node cell that is open. If so, place a collider.
                        if (metaMap[i, j].type == NodeType.Impassable)
                            continue;
                        // For some reason if we create a collider on the final room, it acts like an invisible wall for placing map objects. Remove the collider.
                        if (metaMap[i, j].type == NodeType.Room && metaMap[i, j].containedInRoom.model.roomType == MapRoomType.FinalEntryRoom)
                            continue;
                        
                        foreach (Vector2 normal in normals)
                        {
                            // Neighbour offsets are unit vectors, so rounding gives exactly -1, 0
                            // or 1.
                            int ii = i + Mathf.RoundToInt(normal.x);
                            int jj = j + Mathf.RoundToInt(normal.y);
                            if (ii >= metaMap.GetLength(0) || ii < 0 || jj >= metaMap.GetLength(1) || jj < 0)
                                continue;

                            MapNode node = metaMap[ii, jj];
                            // A cell already handled keeps its first result.
                            if (numNodesCreated.Contains(node))
                                continue;
                            numNodesCreated.Add(node);

                            // Only impassable neighbours get walls; open neighbours are set to
                            // null.
                            if (node.type == NodeType.Impassable)
                            {
                                GameObject newCollider = new GameObject("node" + ii + "x" + jj, typeof(BoxCollider));
                                newCollider.transform.SetParent(mapBoundRoot.transform);
                                newCollider.transform.position = MapSpaceToWorldSpace(node);
                                newCollider.layer = LayerMask.NameToLayer("Ignore Raycast");
                                BoxCollider col = newCollider.GetComponent<BoxCollider>();
                                // Size is 25.6 x 51.2 x 25.6 with the center raised 12.8, so the
                                // box starts 12.8 below the cell's floor and rises 38.4 above it.
                                col.size = (Vector3.one * 25.6f) + Vector3.up * 25.6f;
                                col.center = Vector3.up * 12.8f;

                                colliderGrid[ii, jj] = col;
                                
                            } else
                            {
                                // Keeps the grid entry empty for open cells.
                                colliderGrid[ii, jj] = null;
                            }  
                        }
                    }
                }

                // Pushes the new transforms into the physics scene so raycasts and overlap checks
                // made before the next physics step already see these walls.
                Physics.SyncTransforms();
            }
            /// <summary>
            /// Instantiates and sets up every room and hall model. Rooms are handled in list order
            /// with per-room seeds; halls are built by a breadth-first walk from the first room's
            /// hall cell, picking a prefab shape and rotation from each node's links.
            /// </summary>
            private IEnumerator PopulateModels()
            {
                int i = 0, count = 0, instantiateCount = 0;
                int normRoomCount = 0;
                GameObject tmpRoom = null;

                // Reseeding per room from its stored seed makes each room's prefab and furniture
                // choices depend only on that room.
                for (i = 0; i < rooms.Count; ++i)
                {
                    Random.InitState(rooms[i].seed);
                    // Outside VERSUS the first room reuses the loaded start room model, so only
                    // the other rooms choose prefabs here.
                    if ((i > 0 && i < rooms.Count) || _api.curGameMode == GameModeType.VERSUS)
                    {
                        List<GameObject> availableRooms = themeResources.roomPieces.GetRooms(rooms[i].dimension, rooms[i].type);
                        if (availableRooms != null)
                        {
                            // A random prefab matching the room's size and type.
                            tmpRoom = availableRooms[UnityEngine.Random.Range(0, availableRooms.Count)];

                            // Make sure Hollywood does not end up with a single room in the middle of nowhere.
                            if (rooms[i].type == MapRoomType.NormalRoom)
                            {
                                if (_api.curGameMode != GameModeType.VERSUS && themeResources.type == MapThemeType.Hollywood
                                    && normRoomCount < 5)
                                {
                                    // The first five Hollywood normal rooms exclude the last three
                                    // prefabs in the list; with 7 candidates only indices 0 to 3
                                    // can be picked.
                                    tmpRoom = availableRooms[Random.Range(0, availableRooms.Count - 3)];
                                } else if(_api.curGameMode != GameModeType.VERSUS 
                                    && themeResources.type == MapThemeType.Hoosegow
                                    && normRoomCount == 0)
                                {
                                    // The first Hoosegow normal room always uses the first prefab
                                    // in the list.
                                    tmpRoom = availableRooms[0];
                                }
                                normRoomCount++;
                            }
                        } else if (rooms[i].type == MapRoomType.NormalRoom)
                        {
                            Debug.LogError("There are no models for room size: " + rooms[i].dimension + "!");
                        }
                    }

                    // The door side sets the rotation: hall cell offset (0,-1) gives 0 degrees,
                    // (-1,0) gives 90, (0,1) gives 180 and (1,0) gives 270.
                    int roomDir = 0;
                    Vector2 delta = rooms[i].hallSpace - rooms[i].startPos;
                    Vector3 position = MapSpaceToWorldSpace(rooms[i].startPos);

                    if (delta.x == -1 && delta.y == 0)
                    {
                        roomDir = 1;
                    }
                    else if (delta.x == 0 && delta.y == 1)
                    {
                        roomDir = 2;
                    }
                    else if (delta.x == 1 && delta.y == 0)
                    {
                        roomDir = 3;
                    }

                    // Rotation is about the vertical axis in 90-degree steps.
                    Quaternion rotation = Quaternion.Euler(0, 90 * roomDir, 0f);

                    // Start node will include the cutting room, even if it's the final level.
                    if (i == 0 && _api.curGameMode != GameModeType.VERSUS)
                    {
                        // The start room comes from the loaded transitional scene and is only
                        // moved, not rotated; the final room is used on the final level and for
                        // Hoosegow outside the starting chapter.
                        if (isFinalLevel || (currMapTheme == MapThemeType.Hoosegow && !isStartingChapter))
                        {
                            rooms[i].model = finalRoomModel;
                        }
                        else
                        {
                            rooms[i].model = cuttingRoomModel;
                        }
                        rooms[i].model.transform.position = position;
                    }
                    // End node will include the final dressing room, even if it's the final level.
                    else if (i == rooms.Count - 1 && _api.curGameMode != GameModeType.VERSUS)
                    {
                        // The final level's exit room is a theme prefab; otherwise the loaded
                        // dressing room is moved into place.
                        if (rooms[i].type == MapRoomType.FinalExitRoom)
                        {
                            GameObject room = Instantiate(tmpRoom, position,
                                rotation);
                            room.transform.parent = _mapEnvRoot.transform;
                            instantiateCount++;
                            rooms[i].model = room.GetComponent<RoomModelController>();
                        } else
                        {
                            rooms[i].model = dressRoomModel;
                        }
                        rooms[i].model.transform.position = position;
                    }
                    else
                    {
                        // Rooms that are neither start nor exit (and every room in VERSUS) are
                        // instantiated under the map root.
                        GameObject room = Instantiate(tmpRoom, position, rotation);
                        room.transform.parent = _mapEnvRoot.transform;
                        instantiateCount++;
                        rooms[i].model = room.GetComponent<RoomModelController>();
                    }

                    if (rooms[i].model == null)
                    {
                        Debug.LogError("Cannot find model for room at " + rooms[i].startPos);
                    }

                    // Set up settings that we want to apply to each room
                    MapNodeModelSettings curNodeSettings = new MapNodeModelSettings();
                    curNodeSettings.type = NodeType.Room;
                    

                    // Each room takes its furniture lists from
                    // themeResources.roomPieces.randomFurnitureSet.
                    RoomFurnitureSet furnitureSet = themeResources.roomPieces.randomFurnitureSet;
                    if(furnitureSet == null)
                    {
                        Debug.LogError("Missing Furniture Sets for level: ");
                    }

                    curNodeSettings.cornerFurniture = furnitureSet.cornerFurnitures;
                    curNodeSettings.smallFurnitures = furnitureSet.shortFurnitures;
                    curNodeSettings.wideFurnitures = furnitureSet.wideFurnitures;
                    curNodeSettings.longFixtures = furnitureSet.longFurnitures;
                    curNodeSettings.centerFixtures = furnitureSet.centerFurnitures;
                    curNodeSettings.wallFixtures = themeResources.hallPieces.wallFixtures;
                    curNodeSettings.canPlaceFurniture = true;
                    // Rooms early in the list are lit; with 10 rooms and litRoomPercentage 0.5,
                    // rooms 0 to 4 get lights.
                    curNodeSettings.canPlaceLight = ((float)i / rooms.Count) < mapSettings.litRoomPercentage;
                    rooms[i].model.Setup(curNodeSettings);

                    // Cherrypicking objects to move around later for doodles.
                    if (rooms[i].model.HasDoodleStandin)
                    {
                        roomDoodlePositions.Add(rooms[i].model.DoodleStandin);
                    }

                    if (rooms[i].model.HasPosterStandin)
                    {
                        roomPosterPositions.Add(rooms[i].model.PosterStandin);
                    }


                    // Yields after every fifth room to spread instantiation over frames, saving
                    // and restoring the random state around the wait.
                    if (i % 5 == 0)
                    {
                        Random.State rState = UnityEngine.Random.state;
                        yield return new WaitForEndOfFrame();
                        UnityEngine.Random.state = rState;
                    }
                }

                // The hall cell in front of the last room; halls on this node are allowed a light
                // regardless of spacing.
                MapNode exitNode = metaMap[(int)rooms[rooms.Count - 1].hallSpace.x, (int)rooms[rooms.Count - 1].hallSpace.y];

                // Random Walk with depth traversal
                MapNode curNode = metaMap[(int)rooms[0].hallSpace.x, (int)rooms[0].hallSpace.y];

                // A list used as a FIFO queue gives a breadth-first order from the first room's
                // door cell.
                List<MapNode> openSet = new List<MapNode>();
                HashSet<MapNode> closedSet = new HashSet<MapNode>();
                openSet.Add(curNode);
                while (openSet.Count > 0)
                {
                    // Reseeds from a node seed so hall piece choices depend on the map seed rather
                    // than on how much random state earlier steps used.
                    Random.InitState(curNode.seed);
                    curNode = openSet[0];
                    openSet.RemoveAt(0);
                    // Nodes can be queued more than once; the closed set skips repeats.
                    if (closedSet.Contains(curNode)) continue;
                    closedSet.Add(curNode);
                    // no instantiation if it is a room
                    if (curNode.type != NodeType.Hall)
                    {
                        // Room cells get no hall piece; only hall nodes are instantiated below.
                        continue;
                    }

                    GameObject hallPref = null;
                    MapNode doorNode = null;
                    MapNode hallNode1 = null, hallNode2 = null;

                    int hallDir = 0;
                    int connectedCount = curNode.connected.Count;
                    // Queues unvisited hall neighbours; doors into rooms are not followed.
                    for (i = 0; i < connectedCount; ++i)
                    {
                        if (!closedSet.Contains(curNode.connected[i].to) && curNode.connected[i].to.type != NodeType.Room)
                        {
                            openSet.Add(curNode.connected[i].to);
                        }
                    }

                    // Hallway Direction:
                    // 0 - Right
                    // 1 - Up
                    // 2 - Left
                    // 3 - Down

                    bool mightBeCorner = false;
                    bool hasFakeDoor = false;
                    // One link means a dead end, built from a door-less U piece turned to open
                    // toward the single neighbour.
                    if (connectedCount == 1)
                    {
                        // Offset to the neighbour: (1,0) gives direction 0, (0,-1) gives 1, (-1,0)
                        // gives 2 and anything else gives 3.
                        Vector2 vect = (curNode.connected[0].to.coordinates - curNode.coordinates);

                        if (vect.x > 0 && vect.y == 0)//right
                        {
                            hallDir = 0;
                            count = themeResources.hallPieces.hallUBlocks.noDoors.Count;
                            hallPref = themeResources.hallPieces.hallUBlocks.noDoors[UnityEngine.Random.Range(0, count)];
                        }
                        else if (vect.y < 0 && vect.x == 0)//up
                        {
                            hallDir = 1;
                            count = themeResources.hallPieces.hallUBlocks.noDoors.Count;
                            hallPref = themeResources.hallPieces.hallUBlocks.noDoors[UnityEngine.Random.Range(0, count)];
                        }
                        else if (vect.x < 0 && vect.y == 0)//left
                        {
                            hallDir = 2;
                            count = themeResources.hallPieces.hallUBlocks.noDoors.Count;
                            hallPref = themeResources.hallPieces.hallUBlocks.noDoors[UnityEngine.Random.Range(0, count)];
                        }
                        else//down
                        {
                            hallDir = 3;
                            count = themeResources.hallPieces.hallUBlocks.noDoors.Count;
                            hallPref = themeResources.hallPieces.hallUBlocks.noDoors[UnityEngine.Random.Range(0, count)];
                        }
                    }
                    else if (connectedCount == 2)
                    {
                        // Two neighbours at distance 2 sit on opposite sides, so the node is a
                        // straight corridor; otherwise the links form a corner.
                        Vector2 vect = curNode.connected[0].to.coordinates - curNode.connected[1].to.coordinates;

                        // Corridor between two connections
                        if (vect.magnitude == 2)
                        {
                            // A corridor leading into a door becomes a U piece with one door,
                            // facing the door; its direction comes from the offset from the door
                            // cell to this node.
                            if (curNode.connected[0].type == PathType.Door || curNode.connected[1].type == PathType.Door)
                            {
                                count = themeResources.hallPieces.hallUBlocks.oneDoorC.Count;
                                hallPref = themeResources.hallPieces.hallUBlocks.oneDoorC[UnityEngine.Random.Range(0, count)];

                                // Identify the other non-door node
                                doorNode =
                                    curNode.connected[0].type == PathType.Door ? curNode.connected[0].to : curNode.connected[1].to;

                                // Offset from the door cell to this node: (1,0) gives 0, (0,-1)
                                // gives 1, (-1,0) gives 2, otherwise 3.
                                Vector2 diff = curNode.coordinates - doorNode.coordinates;
                                if (diff.x > 0 && diff.y == 0)//right
                                {
                                    hallDir = 0;
                                }
                                else if (diff.y < 0 && diff.x == 0)//up
                                {
                                    hallDir = 1;
                                }
                                else if (diff.x < 0 && diff.y == 0)//left
                                {
                                    hallDir = 2;
                                }
                                else//down
                                {
                                    hallDir = 3;
                                }
                            } else
                            {
                                // Collects the orthogonal cells beside the corridor that are
                                // impassable, as places a fake door can face.
                                Vector2[] surroundingNodes = new Vector2[4] { Vector2.up, Vector2.right, -Vector2.up, -Vector2.right };
                                List<Vector2> availablePositions = new List<Vector2>();
                                for (i = 0; i < 4; ++i)
                                {
                                    Vector2 pos = surroundingNodes[i] + curNode.coordinates;
                                    if (pos.x < dimension.x && pos.x >= 0 && pos.y < dimension.y && pos.y >= 0 
                                        && metaMap[(int)pos.x, (int)pos.y].type == NodeType.Impassable)
                                    {
                                        availablePositions.Add(pos);
                                    }
                                }

                                // A fake door is added only when the theme has fake doors, a wall
                                // side is free and no hall within doorSpacing steps already has a
                                // door.
                                if (themeResources.hasFakeDoors && availablePositions.Count > 0 && !HasDoorInDepth(curNode, mapSettings.doorSpacing))
                                {
                                    Vector2 newPos = availablePositions[UnityEngine.Random.Range(0, availablePositions.Count)];
                                    Vector2 deltaDir = newPos - curNode.coordinates;
                                    Vector2 node1Dir = curNode.connected[0].to.coordinates - curNode.coordinates;
                                    Vector2 node2Dir = curNode.connected[1].to.coordinates - curNode.coordinates;

                                    count = themeResources.hallPieces.hallIBlocks.oneDoor.Count;
                                    hallPref = themeResources.hallPieces.hallIBlocks.oneDoor[UnityEngine.Random.Range(0, count)];
                                    // The two link offsets cancel for a straight corridor, so
                                    // newDir equals the chosen wall side; a wall at (1,0) gives
                                    // direction 1 and one at (0,1) gives direction 0.
                                    Vector2 newDir = deltaDir + node1Dir + node2Dir;
                                    if (newDir.x == 1)
                                    {
                                        hallDir = 1;
                                    } else if (newDir.x == -1)
                                    {
                                        hallDir = 3;
                                    } else if (newDir.y == 1)
                                    {
                                        hallDir = 0;
                                    } else if (newDir.y == -1)
                                    {
                                        hallDir = 2;
                                    }
                                    hasFakeDoor = true;                                
                                } else
                                {
                                    count = themeResources.hallPieces.hallIBlocks.noDoors.Count;
                                    hallPref = themeResources.hallPieces.hallIBlocks.noDoors[UnityEngine.Random.Range(0, count)];
                                    // The two facings of a straight piece look the same, so one of
                                    // them is picked at random; this also advances the seeded
                                    // generator.
                                    if (vect.x != 0)
                                    {
                                        hallDir = UnityEngine.Random.Range(0f, 1f) > 0.5 ? 0 : 2;
                                    }
                                    else
                                    {
                                        hallDir = UnityEngine.Random.Range(0f, 1f) > 0.5 ? 1 : 3;
                                    }
                                }
                            }
                        }
                        else if (curNode.connected[0].type == PathType.Door || curNode.connected[1].type == PathType.Door)
                        {
                            // A corner with one door: the door neighbour and the hall neighbour
                            // are told apart by connector type.
                            doorNode = curNode.connected[0].type == PathType.Door ? curNode.connected[0].to : curNode.connected[1].to;
                            hallNode1 = curNode.connected[0].type != PathType.Door ? curNode.connected[0].to : curNode.connected[1].to;

                            // hallDiff picks the base direction from the hall side, and doorDir
                            // picks the left- or right-door U variant.
                            Vector2 hallDiff = curNode.coordinates - hallNode1.coordinates;
                            Vector2 doorDir = curNode.coordinates - doorNode.coordinates;

                            // Hall neighbour at +x gives direction 0; the door then decides
                            // between the left-door and right-door pieces.
                            if (hallDiff.x < 0 && hallDiff.y == 0)//left
                            {
                                hallDir = 0;

                                if (doorDir.y < 0)
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorL.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                }
                                else
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorR.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                }
                            }
                            else if (hallDiff.y > 0 && hallDiff.x == 0)//up
                            {
                                hallDir = 1;

                                if (doorDir.x < 0)
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorL.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                }
                                else
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorR.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                }
                            }
                            else if (hallDiff.x > 0 && hallDiff.y == 0)//right
                            {
                                hallDir = 2;

                                if (doorDir.y > 0)
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorL.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                }
                                else
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorR.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                }
                            }
                            else//down
                            {
                                hallDir = 3;

                                if (doorDir.x > 0)
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorL.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                }
                                else
                                {
                                    count = themeResources.hallPieces.hallUBlocks.oneDoorR.Count;
                                    hallPref = themeResources.hallPieces.hallUBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                }
                            }
                        }
                        else //L - Shapes
                        {
                            // Corner with no door uses a door-less L piece.
                            count = themeResources.hallPieces.hallLBlocks.noDoors.Count;
                            hallPref = themeResources.hallPieces.hallLBlocks.noDoors[UnityEngine.Random.Range(0, count)];

                            Vector2 firstHall = curNode.connected[0].to.coordinates - curNode.coordinates;
                            Vector2 secondHall = curNode.connected[1].to.coordinates - curNode.coordinates;
                            // The two unit offsets add up to a diagonal: (1,1) gives 0, (1,-1)
                            // gives 1, (-1,-1) gives 2 and (-1,1) gives 3.
                            Vector2 sumHalls = firstHall + secondHall;

                            // Stored on the node as isCorner; whether other code uses it is not
                            // decided here.
                            mightBeCorner = true;

                            if (sumHalls.x == 1 && sumHalls.y == 1)
                            {
                                hallDir = 0;
                            }
                            else if (sumHalls.x == -1 && sumHalls.y == 1)
                            {
                                hallDir = 3;
                            }
                            else if (sumHalls.x == -1 && sumHalls.y == -1)
                            {
                                hallDir = 2;
                            }
                            else if (sumHalls.x == 1 && sumHalls.y == -1)
                            {
                                hallDir = 1;
                            }
                        }
                    }
                    else if (connectedCount == 3)
                    {
                        // Three links including a door: the door neighbour and the two hall
                        // neighbours are separated first.
                        if (curNode.connected[0].type == PathType.Door || curNode.connected[1].type == PathType.Door || curNode.connected[2].type == PathType.Door)
                        {
                            if (curNode.connected[0].type == PathType.Door)
                            {
                                doorNode = curNode.connected[0].to;
                                hallNode1 = curNode.connected[1].to;
                                hallNode2 = curNode.connected[2].to;
                            }
                            else if (curNode.connected[1].type == PathType.Door)
                            {
                                doorNode = curNode.connected[1].to;
                                hallNode1 = curNode.connected[0].to;
                                hallNode2 = curNode.connected[2].to;
                            }
                            else{
                                doorNode = curNode.connected[2].to;
                                hallNode1 = curNode.connected[0].to;
                                hallNode2 = curNode.connected[1].to;
                            }

                            Vector2 doorDif = doorNode.coordinates - curNode.coordinates;
                            Vector2 hallDif1 = hallNode1.coordinates - curNode.coordinates;
                            Vector2 hallDif2 = hallNode2.coordinates - curNode.coordinates;

                            // Opposite hall neighbours make a straight piece with a door on the
                            // side.
                            if ((hallNode1.coordinates - hallNode2.coordinates).magnitude == 2)
                            {
                                count = themeResources.hallPieces.hallIBlocks.oneDoor.Count;
                                hallPref = themeResources.hallPieces.hallIBlocks.oneDoor[UnityEngine.Random.Range(0, count)];
                                // The hall offsets cancel, so newDif is the door offset; a door at
                                // (1,0) gives direction 1 and one at (0,1) gives direction 0.
                                Vector2 newDif = doorDif + hallDif1 + hallDif2;

                                if (newDif.x == 1)
                                {
                                    hallDir = 1;
                                }
                                else if (newDif.x == -1)
                                {
                                    hallDir = 3;
                                }
                                else if (newDif.y == 1)
                                {
                                    hallDir = 0;
                                }
                                else if (newDif.y == -1)
                                {
                                    hallDir = 2;
                                }
                            }
                            else
                            {
                                // Perpendicular hall neighbours make an L piece with a door; the
                                // diagonal sum sets the base direction as for door-less L pieces.
                                Vector2 sumHalls = hallDif1 + hallDif2;
                                mightBeCorner = true;

                                // Within each corner case the door offset selects the left-door or
                                // right-door L variant.
                                if (sumHalls.x == 1 && sumHalls.y == 1)
                                {
                                    hallDir = 0;
                                    if (doorDif.x < 0)
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorL.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                    }
                                    else
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorR.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                    }
                                }
                                else if (sumHalls.x == -1 && sumHalls.y == 1)
                                {
                                    hallDir = 3;
                                    if (doorDif.y < 0)
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorL.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                    }
                                    else
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorR.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                    }
                                }
                                else if (sumHalls.x == -1 && sumHalls.y == -1)
                                {
                                    hallDir = 2;
                                    if (doorDif.x > 0)
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorL.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                    }
                                    else
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorR.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                    }
                                }
                                else if (sumHalls.x == 1 && sumHalls.y == -1)
                                {
                                    hallDir = 1;
                                    if (doorDif.y > 0)
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorL.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorL[UnityEngine.Random.Range(0, count)];
                                    }
                                    else
                                    {
                                        count = themeResources.hallPieces.hallLBlocks.oneDoorR.Count;
                                        hallPref = themeResources.hallPieces.hallLBlocks.oneDoorR[UnityEngine.Random.Range(0, count)];
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Three hall links without a door make a door-less T piece.
                            count = themeResources.hallPieces.hallTBlocks.noDoors.Count;
                            hallPref = themeResources.hallPieces.hallTBlocks.noDoors[UnityEngine.Random.Range(0, count)];

                            Vector2 firstHall = curNode.connected[0].to.coordinates - curNode.coordinates;
                            Vector2 secondHall = curNode.connected[1].to.coordinates - curNode.coordinates;
                            Vector2 thirdHall = curNode.connected[2].to.coordinates - curNode.coordinates;
                            // Opposite links cancel, so the sum is the middle arm's offset; links
                            // at (1,0), (-1,0) and (0,1) sum to (0,1), giving direction 0.
                            Vector2 sumHalls = firstHall + secondHall + thirdHall;

                            mightBeCorner = true;

                            if (sumHalls.x == 1)
                            {
                                hallDir = 1;
                            }
                            else if (sumHalls.x == -1)
                            {
                                hallDir = 3;
                            }
                            else if (sumHalls.y == 1)
                            {
                                hallDir = 0;
                            }
                            else if (sumHalls.y == -1)
                            {
                                hallDir = 2;
                            }
                        }
                    }
                    else if (connectedCount == 4)
                    {
                        // Four links including a door use a T piece with a door in place of one
                        // arm.
                        if (curNode.connected[0].type == PathType.Door || curNode.connected[1].type == PathType.Door 
                            || curNode.connected[2].type == PathType.Door || curNode.connected[3].type == PathType.Door)
                        {
                            count = themeResources.hallPieces.hallTBlocks.oneDoor.Count;
                            hallPref = themeResources.hallPieces.hallTBlocks.oneDoor[UnityEngine.Random.Range(0, count)];

                            mightBeCorner = true;

                            // The first door connector in list order is taken as the door.
                            doorNode = curNode.connected[0].type == PathType.Door ? curNode.connected[0].to : 
                                curNode.connected[1].type == PathType.Door ? curNode.connected[1].to :
                                curNode.connected[2].type == PathType.Door ? curNode.connected[2].to : curNode.connected[3].to;

                            // The door offset sets the rotation: (0,-1) gives 0, (-1,0) gives 1,
                            // (0,1) gives 2, otherwise 3.
                            Vector2 doorDif = doorNode.coordinates - curNode.coordinates;
                            if (doorDif.y == -1)
                            {
                                hallDir = 0;
                            }
                            else if (doorDif.x == -1)
                            {
                                hallDir = 1;
                            }
                            else if (doorDif.y == 1)
                            {
                                hallDir = 2;
                            }
                            else
                            {
                                hallDir = 3;
                            }
                        }
                        else
                        {
                            // Four plain links use a cross piece with no rotation.
                            count = themeResources.hallPieces.hallXBlocks.Count;
                            hallPref = themeResources.hallPieces.hallXBlocks[UnityEngine.Random.Range(0, count)];
                        }
                    }

                    // Without a prefab the whole coroutine ends, so later halls are not built.
                    if (hallPref == null)
                    {
                        Debug.LogError("Could not find prefab for hallway shape!");
                        yield break;
                    }

                    Vector3 position = MapSpaceToWorldSpace(curNode);
                    Quaternion rotation = Quaternion.Euler(0, 90 * hallDir, 0f);

                    // Placed at the node's world position and rotated by the chosen direction.
                    GameObject hallInstance = Instantiate(hallPref, position, rotation);
                    hallInstance.transform.parent = _mapEnvRoot.transform;
                    curNode.model = hallInstance.GetComponent<HallwayModelController>();
                    // Stores the shape decisions on the node so later setup and queries can read
                    // them.
                    curNode.hasFakeDoor = hasFakeDoor;
                    curNode.direction = hallDir;
                    curNode.isCorner = mightBeCorner;
                     
                    if (curNode.model == null)
                    {
                        Debug.LogError("Cannot instantiate model for hallway!");
                        yield break;
                    }

                    // Nav Nodes are small spheres that denote where characters can move, using Nav Mesh.
                    for (i = 0; i < connectedCount; ++i)
                    {
                        // One sphere per link, placed halfway between this hall and each hall
                        // neighbour not yet built; the neighbour sees this node as closed later,
                        // so a shared link gets one sphere.
                        if (!closedSet.Contains(curNode.connected[i].to) && curNode.connected[i].to.type != NodeType.Room)
                        {
                            GameObject center = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                            center.name = "NavNode Center";
                            center.layer = LayerMask.NameToLayer("Navigation");
                            // Raised half a unit above the midpoint of the two node positions.
                            center.transform.position = Vector3.Lerp(MapSpaceToWorldSpace(curNode), MapSpaceToWorldSpace(curNode.connected[i].to), 0.5f) +
                                                        Vector3.up * 0.5f;
                            center.transform.localScale = Vector3.one * 1f;
                            NavNode nodeData = center.AddComponent<NavNode>();
                            nodeData.type = PathType.Clear;
                            SphereCollider col = center.GetComponent<SphereCollider>();
                            col.radius = 0.5f;
                            // Spheres go under the piece's navigation child when there is one, so
                            // they are grouped with that piece's own nav nodes.
                            Transform navTransformGroup = curNode.model.transform.Find("navigation");
                            if(navTransformGroup != null)
                            {
                                center.transform.SetParent(navTransformGroup);
                            } else
                            {
                                center.transform.SetParent(curNode.model.transform);
                            }
                        }
                    }

                    

                    if (curNode.model.carpetBase != null)
                    {
                        // Turns the carpet back against the piece rotation, which leaves it at the
                        // same world orientation on every hall piece.
                        curNode.model.carpetBase.Rotate(Vector3.up, curNode.direction * -90f);
                    }

                    // Circular Hall detection - for big halls
                    FixCircularHallway(curNode);

                    // Set up settings that we want to apply to each hall
                    MapNodeModelSettings curNodeSettings = new MapNodeModelSettings();
                    // Runs after FixCircularHallway, so this node's big-hall flags are current;
                    // neighbours built earlier may get those flags after their own setup has
                    // already run.
                    curNodeSettings.type = NodeType.Hall;
                    
                    curNodeSettings.cornerFurniture = themeResources.hallPieces.floorFixutres;
                    curNodeSettings.smallFurnitures = themeResources.hallPieces.smallFurnitures;
                    curNodeSettings.wallFixtures = themeResources.hallPieces.wallFixtures;
                    curNodeSettings.wideFurnitures = themeResources.hallPieces.bigHallFurnitures;
                    curNodeSettings.centerFixtures = themeResources.hallPieces.bigHallFurnituresCenter;
                    // Copied from the node, which FixCircularHallway may have marked as a big hall
                    // just above.
                    curNodeSettings.isBigHall = curNode.isBigHall;
                    curNodeSettings.hasFourCorners = curNode.hasFourCorners;
                    if (curNode.model.type == HallwayType.U)
                    {
                        // U pieces take furniture only at dead ends or when they have a door.
                        curNodeSettings.canPlaceFurniture = curNode.connected.Count == 1 || curNode.model.HasDoor();
                    } else
                    {
                        // Other shapes take furniture only when no hall within furnitureSpacing
                        // steps already has some.
                        curNodeSettings.canPlaceFurniture = !HasFurnituresInDepth(curNode, mapSettings.furnitureSpacing);
                    }
                    // Light spacing is checked only against other halls; the exit node's hall is
                    // always allowed a light.
                    curNodeSettings.canPlaceLight = !HasLightInDepth(curNode, UnityEngine.Random.Range(mapSettings.lightSpacing, mapSettings.lightSpacing + 1)) || curNode == exitNode;
                    curNodeSettings.hasFakeDoor = curNode.hasFakeDoor;
                    // Debris needs the setting on and a random roll under debrisPlacementChance.
                    curNodeSettings.hasDebris = mapSettings.hasDebris && Random.Range(0f, 1f) < mapSettings.debrisPlacementChance;
                    // The spacing gets a random offset; spacing 5 with fudge 2 gives 3 to 6, since
                    // the integer range excludes its upper end.
                    int mannequinSpacing = mapSettings.mannequinSpacing + Random.Range(-mapSettings.mannequinSpacingFudgeValue, mapSettings.mannequinSpacingFudgeValue);

                    // Mannequins need no other mannequin within the spacing, a non-cross piece,
                    // and a shortest path of more than 6 steps from both start and exit nodes.
                    curNodeSettings.canPlaceMannequins
                        = !AnyObjectsInHallways<MannequinPoserController>(curNode, mannequinSpacing)
                        && curNode.model.type != HallwayType.X
                        && Helpers.ShortestPathDistance(_api.mapgen.StartNode, curNode) > 6
                        && Helpers.ShortestPathDistance(_api.mapgen.ExitNode, curNode) > 6;

                    // Archways are only added when the theme supplies a prefab.
                    if(themeResources.hallwayArchwayPrefab != null)
                    {
                        // No archway when another lies within archwaySpacing steps.
                        bool hasArches = AnyObjectsInHallways<ArchwayController>(curNode, themeResources.archwaySpacing);

                        if (!hasArches && curNode.model.type == HallwayType.I)
                        {
                            // Get the (non-door) connection
                            bool archSet = false;
                            foreach(NodeConnector conn in curNode.connected)
                            {
                                if(!archSet && conn.type == PathType.Clear && conn.to.model != null && conn.to.model.type == curNode.model.type)
                                {
                                    archSet = true;
                                    GameObject newArch = Instantiate(themeResources.hallwayArchwayPrefab, 
                                        Vector3.Lerp(MapSpaceToWorldSpace(curNode), MapSpaceToWorldSpace(conn.to), 0.5f), curNode.model.transform.rotation);
                                    newArch.transform.SetParent(curNode.model.transform);
                                    ArchwayController controller = newArch.GetComponent<ArchwayController>();
                                    if (controller != null)
                                    {
                                        _arches.Add(controller);
                                    }
                                }
                            }
                        }
                    }

                    // Runs after all settings are gathered; the piece places furniture, lights and
                    // fixtures from them.
                    curNode.model.Setup(curNodeSettings);

                    // Collect all the doodle standins and posters so we can separate them into room standins and hall standins.
                    if (curNode.model.HasDoodleStandin)
                    {
                        hallwayDoodlePositions.Add(curNode.model.DoodleStandin);
                    }
                    if (curNode.model.HasPosterStandin)
                    {
                        hallwayPosterPositions.Add(curNode.model.PosterStandin);
                    }
                    

                    // Little Hacking to prevent things from breaking down too much when populating models ~
                    instantiateCount++;
                    // Counts both rooms and halls, yielding every tenth instance with the random
                    // state saved and restored.
                    if (instantiateCount % 10 == 0)
                    {
                        Random.State rState = UnityEngine.Random.state;
                        yield return new WaitForEndOfFrame();
                        UnityEngine.Random.state = rState;
                    }
                }

                // Randomly selects an archway and destroys its 'header', making it traversable without ducking through
                if(_arches.Count > 0)
                {
                    // Spreads ducking arches evenly: with 10 arches and archwayObstaclePercentage
                    // 0.3, newChange is 4 and the step is ceil(10 / 4) = 3, so arches 0, 3, 6 and
                    // 9 get Setup(true).
                    int newChange = Mathf.FloorToInt(_arches.Count * themeResources.archwayObstaclePercentage) + 1;
                    // Step is at least 1, so every arch gets Setup(true) when newChange reaches
                    // the arch count.
                    int checker = Mathf.Max(1, Mathf.CeilToInt((float)_arches.Count / newChange));
                    for (int k = 0; k < _arches.Count; ++k)
                    {
                        if (k % checker == 0)
                        {
                            _arches[k].Setup(true);
                            continue;
                        }
                        _arches[k].Setup(false);
                    }
                }


                // A last frame yield with the random state kept.
                Random.State rState0 = UnityEngine.Random.state;
                yield return new WaitForEndOfFrame();
                UnityEngine.Random.state = rState0;
            }

            /// <summary>
            /// Links nav nodes with raycasts: first inside each room, joining the room's door node
            /// to the door nodes of its hall cell, then between neighbouring halls in a
            /// breadth-first walk.
            /// </summary>
            private IEnumerator GenerateNavMap()
            {
                // Let the Doors connect to the dressing / cutting rooms
                int rayCastCount = 0;
                // Every room, including the start and exit rooms, is processed.
                for (int i = 0; i < rooms.Count; ++i)
                {
                    // Find the door node in the cutting room
                    NavNode doorNode = null;
                    List<NavNode> nodesInRoom = rooms[i].model.navNodes;
                    for (int j = 0; j < nodesInRoom.Count; ++j)
                    {
                        NavNode jthNode = nodesInRoom[j];
                        // The last door-type nav node found in the room is used as its door.
                        if (jthNode.type == PathType.Door)
                        {
                            doorNode = jthNode;
                        }

                        for (int k = 0; k < nodesInRoom.Count; ++k)
                        {
                            NavNode kthNode = nodesInRoom[k];
                            if (jthNode != kthNode)
                            {
                                // We don't need to raycast the two nodes if they are already traversable
                                if (jthNode.Contains(kthNode) || kthNode.Contains(jthNode))
                                    continue;

                                // Each nav node is mapped to its grid cell so the CanReach check
                                // below can use the cells.
                                MapNode jthNodeMeta = GetMapNode(jthNode.transform.position);
                                MapNode kthNodeMeta = GetMapNode(kthNode.transform.position);

                                // Pairs whose cells fail CanReach are skipped without a raycast.
                                if (!jthNodeMeta.CanReach(kthNodeMeta))
                                    continue;

                                Vector3 origin = jthNode.transform.position;
                                Vector3 target = kthNode.transform.position;
                                Vector3 direction = target - origin;

                                Ray ray = new Ray(origin, direction);
                                RaycastHit hit;

                                // Range 15; a node farther away is never linked. The link is made
                                // only when the first hit is the target node, so anything in
                                // between on navNodesMask blocks it.
                                if (Physics.Raycast(ray, out hit, 15f, navNodesMask))
                                {
                                    if (hit.transform == kthNode.transform)
                                    {
                                        jthNode.Add(kthNode);
                                        kthNode.Add(jthNode);
                                    }
                                    // Counts only raycasts that hit something, yielding every 2000
                                    // of them.
                                    rayCastCount++;
                                    if (rayCastCount % 2000 == 0)
                                        yield return new WaitForEndOfFrame();
                                }
                            }
                        }
                    }

                    // A room without a door nav node is logged and left unlinked to the hall.
                    if (doorNode == null)
                    {
                        Debug.LogError("Room " + rooms[i].model.name + " does not have a navNode for the doors.");
                        continue;
                    }
                    
                    // Joins the room's door node to every door nav node of the hall piece in front
                    // of it, in both directions.
                    MapNode metaHallNode = metaMap[(int)rooms[i].hallSpace.x, (int)rooms[i].hallSpace.y];
                    List<NavNode> nodesInHall = metaHallNode.model.navNodes;
                    for(int j = 0; j < nodesInHall.Count; ++j)
                    {
                        if (nodesInHall[j].type == PathType.Door)
                        {
                            doorNode.Add(nodesInHall[j]);
                            nodesInHall[j].Add(doorNode);
                        }
                    }
                }


                // Second pass: breadth-first over hall nodes from the first room's hall cell.
                MapNode curNode = metaMap[(int)rooms[0].hallSpace.x, (int)rooms[0].hallSpace.y];

                List<MapNode> openSet = new List<MapNode>();
                HashSet<MapNode> closedSet = new HashSet<MapNode>();
                openSet.Add(curNode);

                List<NavNode> navNodes = new List<NavNode>();
                rayCastCount = 0;
                // For each hall, its nav nodes are pooled with those of unvisited hall neighbours
                // so links across piece seams are found.
                while (openSet.Count > 0)
                {
                    curNode = openSet[0];
                    openSet.RemoveAt(0);
                    if (closedSet.Contains(curNode))
                        continue;
                    if (curNode.type != NodeType.Hall)
                    {
                        continue;
                    }

                    int connectedCount = curNode.connected.Count;
                    navNodes.Clear();
                    // The pool is rebuilt per hall; nav nodes of already closed halls are not
                    // included.
                    navNodes.AddRange(curNode.model.navNodes);
                    for (int i = 0; i < connectedCount; ++i)
                    {
                        if (!closedSet.Contains(curNode.connected[i].to) && curNode.connected[i].to.type != NodeType.Room)
                        {
                            openSet.Add(curNode.connected[i].to);
                            navNodes.AddRange(curNode.connected[i].to.model.navNodes);
                        }
                    }

                    // Every ordered pair in the pool is tried, skipping pairs already linked in
                    // either direction.
                    for (int i = 0; i < navNodes.Count; ++i)
                    {
                        for (int j = 0; j < navNodes.Count; ++j)
                        {
                            if (navNodes[i] != navNodes[j])
                            {
                                // We don't need to raycast the two nodes if they are already traversable
                                if (navNodes[i].Contains(navNodes[j]) || navNodes[j].Contains(navNodes[i]))
                                    continue;

                                Vector3 origin = navNodes[i].transform.position;
                                Vector3 target = navNodes[j].transform.position;

                                // Only pairs within 0.8 blocks are cast; with a block unit of 10,
                                // pairs farther than 8 apart are skipped.
                                if (Vector3.Distance(target, origin) > mapSettings.mapBlockUnit * 0.8f)
                                    continue;

                                Vector3 direction = target - origin;

                                Ray ray = new Ray(origin, direction);
                                RaycastHit hit;
                                
                                // Range 20, with the same first-hit rule as the room pass.
                                if (Physics.Raycast(ray, out hit, 20f, navNodesMask))
                                {
                                    if (hit.transform == navNodes[j].transform)
                                    {
                                        navNodes[i].Add(navNodes[j]);
                                        navNodes[j].Add(navNodes[i]);
                                    }
                                    rayCastCount++;
                                    if (rayCastCount % 2000 == 0)
                                        yield return new WaitForEndOfFrame();
                                }
                            }
                        }
                    }
                    // Closed after processing, so the neighbours' pools built later leave this
                    // hall's nodes out.
                    closedSet.Add(curNode);
                }
            }

            /// <summary>
            /// Computes which piece models are visible from each node. Nodes are taken in order of
            /// link distance from StartNode; for each link a fan of rays marks hit cells' models as
            /// visible, then hall neighbours and whole big-hall groups are added, room cells share
            /// one list, and occluders within 4.5 blocks are recorded as hearable.
            /// </summary>
            public IEnumerator Optimize()
            {
                // Every node reachable from StartNode over links is processed, rooms included.
                MapNode startNode = StartNode;
                HashSet<MapNode> closedSet = new HashSet<MapNode>();
                SimplePriorityQueue<MapNode> openSet = new SimplePriorityQueue<MapNode>();
                HashSet<MapNode> openSetHash = new HashSet<MapNode>();
                Dictionary<MapNode, int> depth = new Dictionary<MapNode, int>();
                // Depth is the priority, so nodes come out in breadth-first order.
                depth[startNode] = 0;

                openSet.Enqueue(startNode, depth[startNode]);
                openSetHash.Add(startNode);

                int counter = 0; // How many raycasts this thing does for each of the instances.
                while (openSet.Count > 0)
                {
                    MapNode curNode = openSet.Dequeue();
                    openSetHash.Remove(curNode);
                    closedSet.Add(curNode);

                    // A node always sees its own model.
                    MapNodeModelController curModel = GetMapNodeModelController(curNode);

                    curNode.visibleNodes.Clear();
                    curNode.visibleNodes.Add(curModel);

                    // A room cell also sees the hall piece in front of its door.
                    if(curNode.type == NodeType.Room)
                    {
                        MapNode hallNode = GetMapNode(curNode.containedInRoom.hallSpace);
                        MapNodeModelController hallModel = GetMapNodeModelController(hallNode);
                        curNode.visibleNodes.Add(hallModel);
                    }

                    int curDepth = depth[curNode];

                    for (int i = 0; i < curNode.connected.Count; i++)
                    {
                        MapNode nextNode = curNode.connected[i].to;

                        Vector3 curNodePos = MapSpaceToWorldSpace(curNode);
                        Vector3 tarNodePos = MapSpaceToWorldSpace(nextNode);
                        // Rays start 55 percent of the way toward the neighbour and 13 units up.
                        Vector3 collisionRaycastPosition = Vector3.Lerp(curNodePos, tarNodePos, 0.55f) + Vector3.up * 13f;
                        Vector3 tarDir = tarNodePos - curNodePos;
                        // The horizontal perpendicular of the link, which the fan is rotated from.
                        Vector3 castDirection = Vector3.Cross(tarDir, Vector3.up);
                        // Array of raycasts.
                        float castAngleRange = 180f;
                        // 512 rays per link, spread over 180 degrees.
                        float totalCasts = 512;
                        // reduce the number of casts done for rooms
                        if (curNode.type == NodeType.Room)
                        {
                            // Room models are placed at their door cell, so only that cell casts
                            // rays; other room cells cast none and take that cell's list at the
                            // end.
                            if (curNode != GetMapNode(curModel.transform.position))
                            {
                                totalCasts = 0;
                            }
                        }

                        for (float c = 0.0f; c < totalCasts; c += 1f)
                        {

                            Vector3 offset = Vector3.zero;
                            float offDist = 3f;
                            // The first half of the rays starts 3 units to one side along the link
                            // line and the second half 3 units to the other side.
                            if (c < (totalCasts / 2f))
                            {
                                offset = Vector3.Cross(castDirection, Vector3.up).normalized * offDist;
                            }
                            else
                            {
                                offset = -Vector3.Cross(castDirection, Vector3.up).normalized * offDist;
                            }

                            // Ray c is turned (c / 512) * 180 degrees about the vertical, so the
                            // first half sweeps 0 to about 90 degrees and the second half about 90
                            // to 180.
                            Ray collisionRay = new Ray(collisionRaycastPosition + offset, Quaternion.Euler(0f,
                                (c / totalCasts) * castAngleRange, 0f) * castDirection);
                            RaycastHit hit;

                            // Range 154 on optimizeCheckLayers.
                            if (Physics.Raycast(collisionRay, out hit, 154, optimizeCheckLayers))
                            {
                                if (_api.isTesting)
                                {
                                    Debug.DrawLine(collisionRaycastPosition + offset, hit.point, Color.red);
                                }
                                // The hit point is mapped back to a grid cell and its piece model
                                // is added once.
                                MapNode hitNode = GetMapNode(hit.point);
                                if (hitNode != null)
                                {
                                    MapNodeModelController hitNmc = GetMapNodeModelController(hitNode);
                                    if (hitNmc != null)
                                    {
                                        if (!curNode.visibleNodes.Contains(hitNmc))
                                        {
                                            curNode.visibleNodes.Add(hitNmc);
                                        }
                                    }
                                }
                            } else if(_api.isTesting)
                            {
                                Debug.DrawRay(collisionRaycastPosition, collisionRay.direction * _api.mapgen.MapBlockUnit * 0.5f);
                            }

                            // Counter starts at 0, so the first ray yields too; afterwards every
                            // 8000 rays.
                            if (counter % 8000 == 0)
                            {
                                Random.State rState = UnityEngine.Random.state;
                                yield return new WaitForEndOfFrame();
                                UnityEngine.Random.state = rState;
                            }

                            counter++;
                        }

                        // Queued once, at one more than the current depth.
                        if (!openSetHash.Contains(nextNode) && !closedSet.Contains(nextNode))
                        {
                            openSet.Enqueue(nextNode, curDepth + 1);
                            openSetHash.Add(nextNode);
                            depth[nextNode] = curDepth + 1;
                        }

                    }

                    //Check if adjacent hallway pieces are visible
                    System.Collections.Generic.HashSet<MapNodeModelController> additionals = new System.Collections.Generic.HashSet<MapNodeModelController>(curNode.visibleNodes);
                    // Works on a snapshot, so models added in this loop are not expanded further.
                    foreach (MapNodeModelController add in additionals)
                    {
                        MapNode mapNode = GetMapNode(add.transform.position);
                        foreach (NodeConnector con in mapNode.connected)
                        {
                            MapNode adjNode = con.to; 
                            MapNodeModelController adjController = GetMapNodeModelController(adjNode);
                            if (!additionals.Contains(adjController) && adjNode.type == NodeType.Hall)
                            {
                                curNode.visibleNodes.Add(adjController);
                            }
                        }

                        //Big halls are visible even if out of line of sight?
                        if (mapNode.isBigHall && mapNode.bigHallID != -1)
                        {
                            // Every piece of a big hall is visible once any piece of it is.
                            HashSet<MapNode> mapNodes = bigHalls[mapNode.bigHallID];
                            foreach (MapNode bigMapNode in mapNodes)
                            {
                                MapNodeModelController bigController = GetMapNodeModelController(bigMapNode);
                                if (!additionals.Contains(bigController))
                                {
                                    curNode.visibleNodes.Add(bigController);
                                }
                            }
                        }
                    }
                    additionals.Clear();
                }


                //Set room visibility to its start node's visibility
                foreach (MapRoom room in rooms)
                {
                    // All cells of a room share the same list object as the door cell, so a later
                    // change to one room cell's list shows in all of them.
                    foreach (MapNode mapNode in room.metaMapNodes)
                    {
                        mapNode.visibleNodes = GetMapNode(room.startPos).visibleNodes;
                    }
                }

                // Random state stuff to prevent repetition on each loop.
                Random.State rState0 = UnityEngine.Random.state;
                yield return new WaitForEndOfFrame();
                UnityEngine.Random.state = rState0;

                // Occluders are collected once, then tested against every open cell.
                OccludedEffect[] occluders = FindObjectsOfType<OccludedEffect>();
                for (int i = 0; i < metaMap.GetLength(0); ++i)
                {
                    for (int j = 0; j < metaMap.GetLength(1); ++j)
                    {
                        MapNode node = metaMap[i, j];
                        if (node.type == NodeType.Impassable) continue;

                        //Figure out which occluders can hear each mapnode
                        Vector3 pos = MapSpaceToWorldSpace(node);
                        foreach (OccludedEffect occ in occluders)
                        {
                            // An occluder within 4.5 blocks of a cell's position counts as
                            // hearable from it.
                            if (Vector3.Distance(occ.transform.position, pos) < MapBlockUnit * 4.5f)
                            {
                                node.hearableNodes.Add(occ);
                            }
                        }
                    }
                }
            }

            #endregion

            /// <summary>
            /// Filled during CreatePaths' hall walk, skipping half halls; GetRandomHallNode picks
            /// from it.
            /// </summary>
            private List<MapNode> hallNodes = new List<MapNode>();
            /// <summary>
            /// The hallway cells cut for each triangulation edge; EdgePaths copies them out.
            /// </summary>
            private Dictionary<Delaunay.Geo.LineSegment, List<MapNode>> edgePaths = new Dictionary<Delaunay.Geo.LineSegment, List<MapNode>>();
            #region Querying Map
            /// <summary>
            /// Returns false and a null room for open hall cells, impassable cells and positions
            /// off the grid.
            /// </summary>
            public bool GetRoom(Vector3 position, out MapRoom room)
            {
                MapNode node = GetMapNode(position);
                return GetRoom(node, out room);
            }

            /// <summary>
            /// Wrapper that drops the bool and returns the room or null.
            /// </summary>
            public MapRoom GetRoom(MapNode node)
            {
                MapRoom room;
                GetRoom(node, out room);
                return room;
            }

            public MapRoom GetRoom(Vector3 position)
            {
                MapNode node = GetMapNode(position);
                return GetRoom(node);
            }

            /// <summary>
            /// Finds the door's grid cell, then the room cell across its last door connector; a
            /// cell without one gives null.
            /// </summary>
            public MapRoom GetRoom(DoorController door)
            {
                MapNode doorNode = GetMapNode(door.transform.position);
                MapNode roomNode = null;
                // When a cell has several door connectors, the last one wins.
                foreach (NodeConnector connector in doorNode.connected) {
                    if (connector.type == PathType.Door) roomNode = connector.to;
                }

                return GetRoom(roomNode);
            }

            /// <summary>
            /// Only Room cells belong to a room; halls, impassable cells and null give false.
            /// </summary>
            public bool GetRoom(MapNode node, out MapRoom room)
            {
                if (node == null)
                {
                    room = null;
                    return false;
                }

                if (node.type == NodeType.Room)
                {
                    room = node.containedInRoom;
                    return true;
                }

                room = null;
                return false;
            }

            /// <summary>
            /// Gets all map nodes reachable from startNode in fewer than maxDepth steps.
            /// </summary>
            public HashSet<MapNode> MapNodeInDepth(MapNode startNode, int maxDepth)
            {
                // Collects nodes reachable from startNode in fewer than maxDepth link steps.
                var closedSet = new HashSet<MapNode>();
                var openSet = new HashSet<MapNode>();
                Dictionary<MapNode, int> depth = new Dictionary<MapNode, int>();
                depth[startNode] = 0;

                openSet.Add(startNode);

                HashSet<MapNode> mapNodesWithT = new HashSet<MapNode>();
                while (openSet.Count > 0)
                {
                    MapNode curNode = openSet.ElementAt(0);
                    if (closedSet.Contains(curNode)) continue;

                    openSet.Remove(curNode);
                    closedSet.Add(curNode);

                    int curDepth = depth[curNode];

                    // maxDepth 1 returns only startNode; maxDepth 0 or less returns an empty set.
                    if (curDepth < maxDepth)
                    {
                        if (!mapNodesWithT.Contains(curNode))
                        {
                            mapNodesWithT.Add(curNode);
                        }
                    }
                    
                    foreach (NodeConnector connector in curNode.connected)
                    {
                        MapNode nextNode = connector.to;
                        int nextDepth = curDepth + 1;

                        if (nextDepth < maxDepth && !closedSet.Contains(nextNode))
                        {
                            openSet.Add(nextNode);
                            depth[nextNode] = nextDepth;
                        }
                    }
                }

                return mapNodesWithT;
            }

            /// <summary>
            /// Gets all mapnodes within range of maxRange, and minRange exclusive.
            /// </summary>
            /// <returns>The nodes in range.</returns>
            public HashSet<MapNode> MapNodesInRange(MapNode startNode, float maxRange, float minRange, System.Func<MapNode, bool> predicate)
            {
                // Searches a square of cells around startNode, then keeps open cells whose world
                // distance is in [minRange, maxRange); maxRange 30 with a block unit of 10 scans 3
                // cells each way.
                int rangeInBlocks = Mathf.CeilToInt(maxRange / mapSettings.mapBlockUnit);
                var mapNodesWithT = new HashSet<MapNode>();

                int ii = (int)startNode.coordinates.x;
                int jj = (int)startNode.coordinates.y;

                // Bounds are clamped to the grid and the upper bounds are exclusive, so from cell
                // (5,5) with 3 blocks the loop covers x and y 2 to 7.
                int minX = (int)Mathf.Clamp(ii - rangeInBlocks, 0, dimension.x);
                int minY = (int)Mathf.Clamp(jj - rangeInBlocks, 0, dimension.y);
                int maxX = (int)Mathf.Clamp(ii + rangeInBlocks, 0, dimension.x);
                int maxY = (int)Mathf.Clamp(jj + rangeInBlocks, 0, dimension.y);

                for (int i = minX; i < maxX; ++i)
                {
                    for (int j = minY; j < maxY; j++)
                    {
                        MapNode node = metaMap[i, j];
                        // Distance is measured between world positions, so the square is trimmed
                        // to a circle.
                        var dist = Vector3.Distance(MapSpaceToWorldSpace(startNode.coordinates), MapSpaceToWorldSpace(node.coordinates));

                        if (dist >= minRange && dist < maxRange && !mapNodesWithT.Contains(node) &&  node.type != NodeType.Impassable)
                        {
                            mapNodesWithT.Add(node);
                        }
                    }
                }

                return mapNodesWithT;
            }

            /// <summary>
            /// Range from zero, so the start cell itself is included.
            /// </summary>
            public HashSet<MapNode> MapNodesInRange(MapNode startNode, float maxRange)
            {
                return MapNodesInRange(startNode, maxRange, 0, t => { return true; });
            }

            /// <summary>
            /// True when any node within maxDepth steps has a piece model with a T component in its
            /// children; room cells use their room's model.
            /// </summary>
            public bool AnyObjectsInHallways<T>(MapNode startNode, int maxDepth)
            {
                return AnyInMapNodeDepth(startNode, maxDepth, (MapNode curNode)=> {
                    var mapNodeModel = GetMapNodeModelController(curNode);
                    return mapNodeModel != null && (mapNodeModel.GetComponentInChildren<T>() != null);
                });
            }


            /// <summary>
            /// Tests predicate on startNode and on nodes fewer than maxDepth link steps away,
            /// returning on the first match; maxDepth 3 covers depths 0, 1 and 2.
            /// </summary>
            public bool AnyInMapNodeDepth(MapNode startNode, int maxDepth, System.Func<MapNode, bool> predicate, bool searchRooms = false)
            {
                var closedSet = new HashSet<MapNode>();
                var openSet = new SimplePriorityQueue<MapNode>();
                Dictionary<MapNode, int> depth = new Dictionary<MapNode, int>();
                depth[startNode] = 0;

                // Depth is the priority, so closer nodes are tested first.
                openSet.Enqueue(startNode, 0);

                while (openSet.Count > 0)
                {
                    MapNode curNode = openSet.Dequeue();
                    if (closedSet.Contains(curNode)) continue;

                    closedSet.Add(curNode);
                    int curDepth = depth[curNode];

                    // The start node is tested too, so a match there returns true at once.
                    if (predicate(curNode))
                    {
                        return true;
                    }
                    foreach (NodeConnector connector in curNode.connected)
                    {
                        // With searchRooms true, door connectors are not followed.
                        if (connector.type == PathType.Door && searchRooms) continue;
                        MapNode nextNode = connector.to;
                        int nextDepth = curDepth + 1;

                        // A node may be queued more than once; the closed-set check above skips
                        // repeats.
                        if (nextDepth < maxDepth && !closedSet.Contains(nextNode))
                        {
                            openSet.Enqueue(nextNode, nextDepth);
                            depth[nextNode] = nextDepth;
                        }
                    }
                }

                return false;
            }

            public HashSet<T> GetAllObjectsInDepth<T>(MapNode startNode, int maxDepth)
            {
                var closedSet = new HashSet<MapNode>();
                var openSet = new HashSet<MapNode>();
                Dictionary<MapNode, int> depth = new Dictionary<MapNode, int>();
                depth[startNode] = 0;

                openSet.Add(startNode);

                HashSet<T> mapNodesWithT = new HashSet<T>();
                while (openSet.Count > 0)
                {
                    MapNode curNode = openSet.ElementAt(0);
                    if (closedSet.Contains(curNode)) continue;

                    openSet.Remove(curNode);
                    closedSet.Add(curNode);

                    int curDepth = depth[curNode];

                    foreach (NodeConnector connector in curNode.connected)
                    {
                        MapNode nextNode = connector.to;
                        int nextDepth = curDepth + 1;

                        if (nextDepth < maxDepth && !closedSet.Contains(nextNode))
                        {
                            openSet.Add(nextNode);
                            depth[nextNode] = nextDepth;
                        }
                    }
                }
                return mapNodesWithT;
            }

            /// <summary>
            /// Gathers every T component under the piece models of all nodes reachable from
            /// StartNode.
            /// </summary>
            public HashSet<T> ObjectsInMap<T>(bool searchDisabledTrees = false)
            {
                MapNode startNode = StartNode;
                var closedSet = new HashSet<MapNode>();
                var openSet = new HashSet<MapNode>();
                openSet.Add(startNode);
                HashSet<T> mapNodesWithT = new HashSet<T>();

                while (openSet.Count > 0)
                {
                    MapNode curNode = openSet.ElementAt(0);
                    if (closedSet.Contains(curNode)) continue;
                    openSet.Remove(curNode);
                    closedSet.Add(curNode);

                    // Room cells return their room's model, so a room's components are added once
                    // per visited cell; the HashSet keeps each one once.
                    MapNodeModelController model = GetMapNodeModelController(curNode);
                    mapNodesWithT.UnionWith(model.GetComponentsInChildren<T>(searchDisabledTrees));
                    Debug.Log(mapNodesWithT.Count);
                    foreach (NodeConnector connector in curNode.connected)
                    {
                        MapNode nextNode = connector.to;
                        // Links between room cells are not followed, so each room is entered only
                        // through its door cell, which already gives the whole room model.
                        if (curNode.type == NodeType.Room && nextNode.type == NodeType.Room) continue;
                        if (!closedSet.Contains(nextNode))
                        {
                            openSet.Add(nextNode);
                        }
                    }
                }

                return mapNodesWithT;
            }

            /// <summary>
            /// Overload whose predicate accepts every node.
            /// </summary>
            public List<MapNode> EvenlySpacedMapNodes(MapNode startNode, int spacing)
            {
                return EvenlySpacedMapNodes(startNode, spacing, node => { return true; });
            }

            /// <summary>
            /// Picks hall nodes spaced along the link graph: a node is taken when its depth is a
            /// nonzero multiple of spacing, it passes predicate, and it is more than spacing cells
            /// from every node taken before.
            /// </summary>
            public List<MapNode> EvenlySpacedMapNodes(MapNode startNode, int spacing, System.Func<MapNode, bool> predicate)
            {
                // Zero or negative spacing returns an empty list.
                if (spacing <= 0)
                {
                    return new List<MapNode>();
                }

                HashSet<MapNode> closedSet = new HashSet<MapNode>();
                SimplePriorityQueue<MapNode> openSet = new SimplePriorityQueue<MapNode>();
                HashSet<MapNode> openSetHash = new HashSet<MapNode>();
                Dictionary<MapNode, int> depth = new Dictionary<MapNode, int>();
                List<MapNode> nodesInSpace = new List<MapNode>();
                depth[startNode] = 0;

                openSet.Enqueue(startNode, depth[startNode]);
                openSetHash.Add(startNode);

                while (openSet.Count > 0)
                {
                    MapNode curNode = openSet.Dequeue();
                    openSetHash.Remove(curNode);
                    closedSet.Add(curNode);

                    int curDepth = depth[curNode];
                    // With spacing 3, nodes at depths 3, 6 and 9 are candidates.
                    bool valid = predicate(curNode);

                    //Adds node if it follows the predicate, it can be reached by at least #spacing, and every other node in nodesInSpace
                    if (curDepth > 0 && curDepth % spacing == 0 && valid && nodesInSpace.All(n => Vector3.Distance((Vector3)n.coordinates, (Vector3)curNode.coordinates) > spacing))
                    {
                        nodesInSpace.Add(curNode);
                    }

                    for (int i = 0; i < curNode.connected.Count; ++i)
                    {
                        int newDepth = curDepth + 1;
                        //Keep going when we should hop to another node if predicate is not fulfilled
                        if (curDepth % spacing == 0 && !valid) newDepth = curDepth;
                        // Rooms are not entered; when a node at a multiple of spacing fails
                        // predicate, its neighbours keep the same depth so the next node gets the
                        // chance to be picked instead.
                        MapNode adjNode = curNode.connected[i].to;
                        if (closedSet.Contains(adjNode) || adjNode.type == NodeType.Room) continue;
                        
                        // A neighbour is queued again when a smaller depth is found for it.
                        if (!openSetHash.Contains(adjNode) || depth[adjNode] > newDepth)
                        {
                            depth[adjNode] = newDepth;
                            openSet.Enqueue(adjNode, newDepth);
                            openSetHash.Add(adjNode);  
                        }
                    }
                }

                return nodesInSpace;
            }

            /// <summary>
            /// Returns a random node from hallNodes whose world distance from position lies
            /// strictly between minDistance and maxDistance; null when there are none.
            /// </summary>
            public MapNode GetRandomHallNode(Vector3 position, float minDistance = 0f, float maxDistance = Mathf.Infinity)
            {
                if (hallNodes.Count == 0)
                {
                    return null;
                }

                // With no distance limits, any hall node is picked with equal chance.
                if (maxDistance == Mathf.Infinity && minDistance <= 0)
                {
                    int indexX = UnityEngine.Random.Range(0, hallNodes.Count);
                    return hallNodes[indexX];
                }
                else
                {
                    // Both bounds are strict, so a node exactly at either distance is excluded.
                    List<MapNode> validNodes = hallNodes.Where(n => {
                        float dist = Vector3.Distance(MapSpaceToWorldSpace(n), position);
                        return dist > minDistance && dist < maxDistance;
                    }).ToList();

                    if (validNodes.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        int indexXX = UnityEngine.Random.Range(0, validNodes.Count);
                        return validNodes[indexXX];
                    }
                }
            }

            /// <summary>
            /// Picks from all hall nodes; each call advances Unity's shared random state.
            /// </summary>
            public MapNode GetRandomHallNode()
            {
                return GetRandomHallNode(Vector3.zero, 0, Mathf.Infinity);
            }

            /// <summary>
            /// Returns open cells farther than maxDistance from every given position.
            /// </summary>
            public List<MapNode> GetNodesNotInRange(List<Vector3> positions, float maxDistance)
            {

                // Impassable cells are dropped first.
                IEnumerable<MapNode> theNodes = metaMap.Cast<MapNode>().Where(node => !(node.type == NodeType.Impassable)); //All map nodes that aren't impassable
                foreach (Vector3 pos in positions)
                {
                    MapNode curNode = GetMapNode(pos);

                    // Except is evaluated lazily at ToList and also drops duplicates; each
                    // position's range includes its own cell.
                    theNodes = theNodes.Except(MapNodesInRange(curNode, maxDistance)); //Remove map nodes that are in range

                }

                return theNodes.ToList();
            }

            /// <summary>
            /// Starts with the neighbour of startNode that points most closely along direction,
            /// then searches outward for a non-room node exactly depth steps from startNode, not
            /// passing locked doors.
            /// </summary>
            public MapNode GetNodeInDirectionAndDepth(MapNode startNode, Vector3 direction, int depth)
            {
                HashSet<MapNode> closedSet = new HashSet<MapNode>();
                HashSet<MapNode> openSet = new HashSet<MapNode>();
                Dictionary<MapNode, int> nodeDepth = new Dictionary<MapNode, int>();

                // Defaults to the first neighbour; the loop below replaces it with any neighbour
                // whose angle is under 180 degrees.
                MapNode targetNode = startNode.connected[0].to;

                closedSet.Add(startNode);
                nodeDepth[startNode] = 0;

                Vector3 fromPos = MapSpaceToWorldSpace(startNode);
                float smallestAngle = 180f;
                // Picks the smallest angle between the link and direction; on ties the earlier
                // link wins.
                foreach (NodeConnector connector in startNode.connected)
                {
                    Vector3 targetPos = MapSpaceToWorldSpace(connector.to);
                    Vector3 tarDir = targetPos - fromPos;
                    float angle = Vector3.Angle(tarDir, direction);
                    if (angle < smallestAngle)
                    {
                        smallestAngle = angle;
                        targetNode = connector.to;
                    }
                }

                openSet.Add(targetNode);
                nodeDepth[targetNode] = 1;
                while (openSet.Count > 0)
                {
                    targetNode = openSet.ElementAt(0);
                    openSet.Remove(targetNode);
                    int nodeDistance = nodeDepth[targetNode];
                    // depth 1 returns the chosen neighbour itself when it is not a room.
                    if (nodeDistance == depth && (targetNode.type != NodeType.Room))
                    {
                        return targetNode;
                    }

                    closedSet.Add(targetNode);

                    foreach (NodeConnector connector in targetNode.connected)
                    {
                        MapNode curNode = connector.to;
                        int dist = nodeDistance + 1;
                        bool canMove = true;

                        // Door links read the lock from the hall side's model, whichever side the
                        // search is coming from.
                        if (connector.type == PathType.Door)
                        {
                            if (curNode.type == NodeType.Hall)
                            {
                                canMove = !curNode.model.door.isLocked;
                            }
                            else
                            {
                                canMove = !targetNode.model.door.isLocked;
                            }
                        }

                        // Nodes beyond depth are not queued.
                        if (!closedSet.Contains(curNode) && dist <= depth && canMove)
                        {
                            nodeDepth[curNode] = dist;
                            openSet.Add(curNode);

                        }
                    }
                }

                // When no node is found at that depth, the last node taken from the set is
                // returned.
                return targetNode;
            }
            
            /// <summary>
            /// World to map coordinates, then to the nearest cell.
            /// </summary>
            public MapNode GetMapNode(Vector3 worldPos)
            {
                return GetMapNode(WorldSpaceToMapSpace(worldPos));
            }

            /// <summary>
            /// Clamps to [0, dimension] and rounds; x 3.4 gives cell 3 and x 3.6 gives cell 4,
            /// while a value clamped to dimension.x lies outside the grid and gives null.
            /// </summary>
            public MapNode GetMapNode(Vector2 mapPos)
            {
                int x = Mathf.RoundToInt(Mathf.Clamp(mapPos.x, 0, dimension.x));
                int y = Mathf.RoundToInt(Mathf.Clamp(mapPos.y, 0, dimension.y));
                return GetMapNode(x, y);
            }

            /// <summary>
            /// Null before any grid exists and for indices outside it.
            /// </summary>
            public MapNode GetMapNode(int x, int y) {
                if (metaMap == null || x < 0 || x >= metaMap.GetLength(0) || y < 0 || y >= metaMap.GetLength(1)) return null;
                return metaMap[x, y];
            }

            /// <summary>
            /// Halls return their own piece model, rooms return the room's model, impassable cells
            /// return null.
            /// </summary>
            public MapNodeModelController GetMapNodeModelController(MapNode node)
            {
                if (node == null)
                {
                    return null;
                }

                if (node.type == NodeType.Hall)
                {
                    var hallNodeModel = node.model;
                    return hallNodeModel;
                }
                else if (node.type == NodeType.Room)
                {
                    // Goes through _api.mapgen, which Start sets to this component.
                    var roomNodeModel = _api.mapgen.GetRoom(node).model;
                    return roomNodeModel;
                }

                return null;
            }

            /// <summary>
            /// A room's door is taken from the hall piece at its hall cell.
            /// </summary>
            public DoorController GetDoorFor(MapRoom room)
            {
                return GetMapNode(room.hallSpace).model.door;
            }

            /// <summary>
            /// Finds the room from the model's position, which lies on the room's door cell.
            /// </summary>
            public DoorController GetDoorFor(RoomModelController room)
            {
                return GetDoorFor(GetRoom(room.transform.position));
            }

            /// <summary>
            /// Returns null for cells that are not room cells.
            /// </summary>
            public DoorController GetDoorFor(MapNode roomNode)
            {
                if (roomNode.type != NodeType.Room) return null;
                return GetDoorFor(GetRoom(roomNode));
            }

            /// <summary>
            /// Returns the nav node of the cell's room or hall piece that lies nearest to pos; null
            /// for cells off the grid, impassable cells and pieces without nav nodes.
            /// </summary>
            public NavNode GetClosestNavNode(Vector3 pos)
            {
                MapNode node = GetMapNode(pos);
                if (node == null) { return null; }

                MapNodeModelController roomOrHall;

                if (node.type == NodeType.Room)
                {
                    roomOrHall = GetRoom(node).model;
                }
                else if (node.type == NodeType.Hall)
                {
                    roomOrHall = node.model;
                }
                else
                {
                    return null;
                }

                // Only nav nodes of that one piece are considered, so a nearer node in the next
                // piece is not returned.
                List<GameObject> objectsNearby = roomOrHall.navNodes.ConvertAll(n => n.gameObject);

                var sorted = Helpers.SortByDist(pos, objectsNearby);
                if (sorted.Count == 0) { return null; }
                var theNode = sorted[0].GetComponent<NavNode>();
                return theNode;
            }

            /// <summary>
            /// Lifts the query point to 0.1 before the search.
            /// </summary>
            public NavNode GetClosestNavNode(MapNode mapNode)
            {
                Vector3 realPos = MapSpaceToWorldSpace(mapNode);
                realPos.y = 0.1f;
                return GetClosestNavNode(realPos);
            }



            /// <summary>
            /// Uses the node's grid coordinates.
            /// </summary>
            public Vector3 MapSpaceToWorldSpace(MapNode node)
            {
                return MapSpaceToWorldSpace(node.coordinates);
            }

            /// <summary>
            /// Adds starterOffset, converts with Helpers.Vec2toVec3 and scales by the block unit;
            /// with offset (-3,-7) and unit 10, cell (5,9) becomes (2,2) and then 20 units on each
            /// axis.
            /// </summary>
            public Vector3 MapSpaceToWorldSpace(Vector2 mapPos)
            {
                Vector3 tmpPos = mapPos + starterOffset;
                Vector3 realPos = Helpers.Vec2toVec3(tmpPos) * mapSettings.mapBlockUnit;
                return realPos;
            }

            /// <summary>
            /// Inverse of MapSpaceToWorldSpace: scale down, convert with Helpers.Vec3toVec2,
            /// subtract the offset; the result is not rounded.
            /// </summary>
            public Vector2 WorldSpaceToMapSpace(Vector3 worldPos)
            {
                Vector3 realPos = worldPos / mapSettings.mapBlockUnit;
                Vector2 vTrueRealPos = Helpers.Vec3toVec2(realPos);
                vTrueRealPos -= starterOffset;
                return vTrueRealPos;
            }

            /// <summary>
            /// In a starting chapter play starts at the first room's hall cell, otherwise at the
            /// last room's; ExitNode is the other end.
            /// </summary>
            public MapNode StartNode
            {
                get
                {
                    return isStartingChapter 
                        ? metaMap[(int)rooms[0].hallSpace.x, (int)rooms[0].hallSpace.y] 
                        : metaMap[(int)rooms[rooms.Count - 1].hallSpace.x, (int)rooms[rooms.Count - 1].hallSpace.y];
                }
            }

            /// <summary>
            /// The mirror of StartNode.
            /// </summary>
            public MapNode ExitNode
            {
                get
                {
                    return isStartingChapter
                        ? metaMap[(int)rooms[rooms.Count - 1].hallSpace.x, (int)rooms[rooms.Count - 1].hallSpace.y]
                        : metaMap[(int)rooms[0].hallSpace.x, (int)rooms[0].hallSpace.y];
                }
            }

            /// <summary>
            /// Returns the hall cell of the room whose door cell is nearest ExitNode; on equal
            /// distance the earlier room is kept.
            /// </summary>
            public MapNode ClosetDoorHallNodeToExit
            {
                get
                {
                    MapRoom closestRoom = rooms[0];
                    foreach (MapRoom r in rooms)
                    {
                        if (Vector2.Distance(r.hallSpace, ExitNode.coordinates) < Vector2.Distance(closestRoom.hallSpace, ExitNode.coordinates))
                        {
                            closestRoom = r;
                        }
                    }

                    return metaMap[(int)closestRoom.hallSpace.x, (int)closestRoom.hallSpace.y];
                }
            }

            /// <summary>
            /// Set from the map settings passed in before generation.
            /// </summary>
            public bool isStartingChapter {
                get { return mapSettings.isChapterStart; }
            }

            /// <summary>
            /// The Hell theme marks the final level.
            /// </summary>
            public bool isFinalLevel
            {
                get { return mapSettings.type == MapThemeType.Hell; }
            }

            /// <summary>
            /// Cached once found; while the start scene is not loaded it falls back to
            /// rooms[0].model, otherwise it scans the scene's root objects and the last
            /// FinalEntryRoom controller found wins.
            /// </summary>
            public RoomModelController finalRoomModel
            {
                get {
                    if(cachedFinRoomModel != null)
                    {
                        return cachedFinRoomModel;
                    }

                    // The fallback is cached too, so it is returned until ResetLevel clears the
                    // cache.
                    if(!startRoomScene.isLoaded) 
                    {
                        if (rooms == null)
                        {
                            return null;
                        }
                        if (rooms.Count > 0)
                        {
                            cachedFinRoomModel = rooms[0].model;
                            return cachedFinRoomModel;
                        }
                    }

                    // Inactive children are included in the search.
                    GameObject[] roots = startRoomScene.GetRootGameObjects();
                    foreach (GameObject t in roots)
                    {
                        RoomModelController comp = t.GetComponentInChildren<RoomModelController>(true);
                        if (comp != null && comp.roomType == MapRoomType.FinalEntryRoom) cachedFinRoomModel = comp;
                    }
                    return cachedFinRoomModel;
                }
            }

            /// <summary>
            /// Same lookup as finalRoomModel, matching CuttingRoom.
            /// </summary>
            public RoomModelController cuttingRoomModel
            {
                get {
                    if(cachedCutRoomModel != null)
                    {
                        return cachedCutRoomModel;
                    }
                    if (!startRoomScene.isLoaded) {
                        if (rooms == null)
                        {
                            return null;
                        }
                        if (rooms.Count > 0)
                        {
                            cachedCutRoomModel = rooms[0].model;
                            return cachedCutRoomModel;
                        }
                    }

                    GameObject[] roots = startRoomScene.GetRootGameObjects();
                    foreach (GameObject t in roots)
                    {
                        RoomModelController comp = t.GetComponentInChildren<RoomModelController>(true);
                        if (comp != null && comp.roomType == MapRoomType.CuttingRoom) cachedCutRoomModel = comp;
                    }
                    return cachedCutRoomModel;
                }
            }

            /// <summary>
            /// Same lookup against exitRoomScene, falling back to the last room's model and
            /// matching DressingRoom.
            /// </summary>
            public RoomModelController dressRoomModel {
                get {
                    if(cachedDressRoomModel != null)
                    {
                        return cachedDressRoomModel;
                    }

                    // The fallback uses the last room, which holds the dressing room outside
                    // VERSUS.
                    if (!exitRoomScene.isLoaded) {
                        if (rooms == null)
                        {
                            return null;
                        }
                        if (rooms.Count > 0)
                        {
                            cachedDressRoomModel = rooms[rooms.Count - 1].model;
                            return cachedDressRoomModel;
                        }
                    }

                    GameObject[] roots = exitRoomScene.GetRootGameObjects();
                    foreach (GameObject t in roots)
                    {
                        RoomModelController comp = t.GetComponentInChildren<RoomModelController>(true);
                        if (comp != null && comp.roomType == MapRoomType.DressingRoom) cachedDressRoomModel = comp;
                    }
                    return cachedDressRoomModel;
                }
            }

            /// <summary>
            /// Spawn order: the exit end when the player reached it before, then a reached safe
            /// room, then the start room's spawn for the chapter, and finally a random nav node of
            /// the first room.
            /// </summary>
            public Transform playerSpawnTransform
            {
                get {
                    // Spawn the player at the exit room if the player made it there last time
                    if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.ReachedExitRoom))
                    {
                        if (isStartingChapter && dressRoomModel)
                        {
                            return dressRoomModel.transform;
                        } 
                        else if (!isStartingChapter)
                        {
                            
                            if(CurMapTheme == MapThemeType.Hoosegow)
                            {
                                return finalRoomModel.transform;
                            } else
                            {
                                return cuttingRoomModel.transform;
                            }
                            
                        }
                    }
                    // Spawn the player in the safe room if the player made it there last time
                    else if (_api.levelProgress.HasFlag(CompletedLevelSectionsType.ReachedSafeRoom))
                    {
                        // The stored room index is used only when it is within the current room
                        // list.
                        int roomId = _api.levelProgress.spawnRoomID;
                        if (roomId < rooms.Count)
                        {
                            MapRoom safeRoom = rooms[roomId];
                            // Puzzle and treasure rooms supply their own spawn points; other rooms
                            // and missing controllers give the room model's transform.
                            if (safeRoom.type == MapRoomType.PuzzleRoom)
                            {
                                var puzzleController = safeRoom.model.GetComponent<PuzzleController>();
                                if (puzzleController != null)
                                {
                                    return puzzleController.PlayerSpawnTransform;
                                }
                            } else if (safeRoom.type == MapRoomType.TreasureRoom)
                            {
                                var treasureController = safeRoom.model.GetComponent<TreasureRoomController>();
                                if(treasureController != null)
                                {
                                    return treasureController.PlayerSpawnTransform;
                                }
                            }
                            return safeRoom.model.transform;
                        }
                    }

                    // Put the player in the starting room if nothing else applies
                    if (isStartingChapter && currMapTheme != MapThemeType.Hell)
                    {
                        // Starting chapters outside Hell spawn at the cutting room's transitional
                        // spawn point.
                        if(cuttingRoomModel != null)
                        {
                            var startroomTransform = cuttingRoomModel.GetComponentInChildren<TransitionalRoomController>();
                            if (startroomTransform != null)
                            {
                                return startroomTransform.SpawnTransform;
                            }
                        }
                    } else if(isStartingChapter && currMapTheme == MapThemeType.Hell)
                    {
                        // In Hell the starting chapter spawns in the final room instead.
                        if(finalRoomModel != null)
                        {
                            var startroomTransform = finalRoomModel.GetComponentInChildren<TransitionalRoomController>();
                            if(startroomTransform != null)
                            {
                                return startroomTransform.SpawnTransform;
                            }
                        }
                    }
                    else if (dressRoomModel != null)
                    {
                        var dressroom = dressRoomModel.GetComponentInChildren<TransitionalRoomController>();
                        if(dressroom != null)
                        {
                            return dressroom.SpawnTransform;
                        }
                    }

                    // The last fallback picks a random nav node of the first room, which uses
                    // Unity's shared random state.
                    return rooms[0].model.navNodes[Random.Range(0, rooms[0].model.navNodes.Count)].transform;
                }
            }

            /// <summary>
            /// Each read evaluates playerSpawnTransform again; with no transform it uses the first
            /// room's position.
            /// </summary>
            public Vector3 playerSpawnPosition
            {
                get {
                    var transform = playerSpawnTransform;
                    if (transform != null) return transform.position;
                    return rooms[0].model.transform.position;
                }
            }

            /// <summary>
            /// Identity rotation when no spawn transform is found.
            /// </summary>
            public Quaternion playerSpawnRotation
            {
                get {
                    var transform = playerSpawnTransform;
                    if (transform != null) return transform.rotation;
                    return Quaternion.identity;
                }
            }

            // Reregisters Archway Controllers as Ducking/Non-Ducking Archways if their counterpart has been turned into a duck archway
            public void RegisterDestroyedArchway(ArchwayController target)
            {
                // Removing the arch keeps it out of the archways list from then on.
                if (_arches.Contains(target))
                {
                    _arches.Remove(target);
                }
            }
            #endregion

            #region Level Specific Section

            /// <summary>
            /// Built fresh on each read from all big-hall groups, keeping furniture groups of the
            /// CenterFurnitures type.
            /// </summary>
            public IEnumerable<GroupModelController> curCenterFurnitures 
            {
                get
                {
                    List<GroupModelController> tmp = new List<GroupModelController>();
                    foreach(KeyValuePair<int, HashSet<MapNode>> kv in bigHalls)
                    {
                        var allNodes = kv.Value;
                        foreach(MapNode mapNode in allNodes)
                        {
                            MapNodeModelController nodeController = GetMapNodeModelController(mapNode);
                            foreach(GroupModelController controller in nodeController.furnitures)
                            {
                                if(controller.type == GroupModelType.CenterFurnitures)
                                {
                                    tmp.Add(controller);
                                }
                            }
                        }
                    }
                    return tmp;
                }
            }

            /// <summary>
            /// Debug helper that stacks the remaining pickups just in front of the local player.
            /// </summary>
            public void CheatPutRecsCloseBy()
            {
                Transform target = _api.localPlayerEntity.transform;
                // A third of a block ahead of the player.
                Vector3 centerTarget = target.position + target.forward * MapBlockUnit / 3;
                int count = 0;

                // On the final level only tape pickups are moved; otherwise recordings and then
                // tapes.
                if (_api.mapgen.isFinalLevel)
                {
                    List<TapeRecordingController> curPickupsRemaining = _api.pickups.CurTapePickups;
                    Debug.Log("Teleporting tape recordings near me. " + curPickupsRemaining);

                    foreach (TapeRecordingController pickup in curPickupsRemaining)
                    {
                        // Each pickup sits 2 units above the last and steps one unit along
                        // Vector3.left; the first sits 3 units toward +x and the fourth is
                        // centered.
                        pickup.transform.position = centerTarget + Vector3.up * 2f * count + Vector3.left * (count - 3);
                        pickup.transform.SetParent(null);
                        pickup.gameObject.SetActive(true);
                        count++;
                    }
                }
                else
                {
                    List<RecordingController> curRecsRemaining = _api.pickups.CurRecordingPickups;
                    foreach (RecordingController pickup in curRecsRemaining)
                    {
                        pickup.transform.position = centerTarget + Vector3.up * 2f * count + Vector3.left * (count - 3);
                        pickup.transform.SetParent(null);
                        pickup.gameObject.SetActive(true);
                        // Only the owning side pauses the pickup's expiry renewal.
                        if (pickup.entity.isOwner)
                                pickup.PauseExpRenew(300);
                        count++;
                    }

                    List<TapeRecordingController> curTapesRemaining = _api.pickups.CurTapePickups;
                    if (curTapesRemaining.Count > 0)
                    {
                        foreach (TapeRecordingController pickup in curTapesRemaining)
                        {
                            pickup.transform.position = centerTarget + Vector3.up * 2f * count + Vector3.left * (count - 3);
                            pickup.transform.SetParent(null);
                            pickup.gameObject.SetActive(true);
                            count++;
                        }
                    }
                }
            }

            // Cheat
            public void CheatPutRecsInRoom(MapRoom room, int num)
            {
                // Moves up to num recordings to random nav nodes of the room, 3 units above them,
                // and parents them to the room model.
                int numPickedup = 0;
                List<RecordingController> curPickupsRemaining = _api.pickups.CurRecordingPickups;
                foreach (RecordingController pickup in curPickupsRemaining)
                {
                    if (numPickedup >= num)
                    {
                        return;
                    }

                    // Each recording picks its own nav node, so several may land at the same spot.
                    List<NavNode> openNodes = room.model.navNodes;
                    Vector3 newPosing = openNodes[Random.Range(0, openNodes.Count)].transform.position;
                    pickup.transform.position = newPosing + Vector3.up * 3;
                    pickup.transform.SetParent(room.model.transform);
                    numPickedup++;
                }
            }

            #endregion

            // Places the starting room, the special rooms and the normal rooms on the grid, each with a door onto a hall node.
            private IEnumerator CreateRooms()
            {
                // Yields once first, keeping the random state, so room placement starts on a fresh
                // frame.
                Random.State rState = UnityEngine.Random.state;
                yield return new WaitForEndOfFrame();
                UnityEngine.Random.state = rState;

                // Built locally and assigned to rooms only at the end.
                List<MapRoom> tmpRooms = new List<MapRoom>();
                int roomCounter = 0;
                int attempts = 0;
                int spaceFilled = 0;
                int normRoomCount = 0;
                // Total grid cells, used in the space-filled check of the loop below.
                int spaceAvailable = (int)(dimension.x * dimension.y);

                // Places the start room, the special rooms and the normal rooms, then the exit
                // room; stops after totalRoomCount + 2 rooms, after maxPlacingTries failed rooms
                // in a row, or when the space threshold is reached.
                while (roomCounter <= mapSettings.totalRoomCount + 1 && attempts < maxPlacingTries && spaceFilled / spaceAvailable < roomPlacementThreshold)
                {
                    MapRoom newRoom = new MapRoom();

                    // Pick the type and size of the next room
                    if (tmpRooms.Count == 0 && _api.curGameMode != GameModeType.VERSUS)
                    {
                        // The start room takes the size of the loaded final or cutting room model,
                        // using the same condition that PopulateModels uses to choose between
                        // them.
                        if ((currMapTheme == MapThemeType.Hoosegow && !isStartingChapter) || isFinalLevel)
                        {
                            newRoom.dimension = finalRoomModel.size;
                        }
                        else
                        {
                            newRoom.dimension = cuttingRoomModel.size;
                        }

                        if (isFinalLevel)
                        {
                            newRoom.type = MapRoomType.FinalEntryRoom;
                        }
                        else
                        {
                            newRoom.type = MapRoomType.CuttingRoom;
                        }
                    }
                    else if (roomCounter == mapSettings.totalRoomCount + 1 && _api.curGameMode != GameModeType.VERSUS)
                    {
                        // The last room takes the final exit room size on the final level and the
                        // dressing room size otherwise.
                        if (isFinalLevel)
                        {
                            newRoom.dimension = themeResources.roomPieces.exitRoom.size;
                            newRoom.type = MapRoomType.FinalExitRoom;
                        }
                        else
                        {
                            newRoom.dimension = dressRoomModel.size;
                            newRoom.type = MapRoomType.DressingRoom;
                        }
                    }
                    else if (roomCounter <= mapSettings.puzzleRoomCount && _api.curGameMode != GameModeType.VERSUS && themeResources.roomPieces.puzzleRoomSizes.Count > 0)
                    {
                        // Room counters 1 to puzzleRoomCount are puzzle rooms when the theme has
                        // puzzle sizes, with a random size.
                        List<RoomSizeData> puzzleSizes = themeResources.roomPieces.puzzleRoomSizes;
                        int sizeIndex = UnityEngine.Random.Range(0, puzzleSizes.Count);
                        newRoom.dimension = puzzleSizes[sizeIndex].size;
                        newRoom.type = MapRoomType.PuzzleRoom;
                    }
                    else if (roomCounter <= mapSettings.puzzleRoomCount + mapSettings.treasureRoomCount && _api.curGameMode != GameModeType.VERSUS && themeResources.roomPieces.treasureRoomSizes.Count > 0)
                    {
                        // The next treasureRoomCount counters are treasure rooms.
                        List<RoomSizeData> treasureSizes = themeResources.roomPieces.treasureRoomSizes;
                        int sizeIndex = UnityEngine.Random.Range(0, treasureSizes.Count);
                        newRoom.dimension = treasureSizes[sizeIndex].size;
                        newRoom.type = MapRoomType.TreasureRoom;
                    }
                    else
                    {
                        // Every other room is a normal room of a random theme size.
                        List<Vector2> availableSizes = themeResources.roomPieces.availableSizes;
                        int sizeIndex = UnityEngine.Random.Range(0, availableSizes.Count);
                        // The first five Hollywood normal rooms are 3x3, matching the prefab
                        // restriction in PopulateModels.
                        if (_api.curGameMode != GameModeType.VERSUS && themeResources.type == MapThemeType.Hollywood && normRoomCount < 5)
                        {
                            newRoom.dimension = Vector2.one * 3f;
                        }
                        else
                        {
                            newRoom.dimension.x = availableSizes[sizeIndex].x;
                            newRoom.dimension.y = availableSizes[sizeIndex].y;
                        }
                        newRoom.type = MapRoomType.NormalRoom;
                        normRoomCount++;
                    }

                    // Each room gets up to maxPlacingTries candidate positions.
                    int placingTries = 0;
                    bool placed = false;
                    while (!placed && placingTries < maxPlacingTries)
                    {
                        // Pick a candidate position depending on the room's role
                        Vector2 startPos = Vector2.zero;
                        if (tmpRooms.Count == 0)
                        {
                            // The start room goes near the top; with grid height 14 and room
                            // height 4, y is 8 or 9.
                            startPos.x = UnityEngine.Random.Range(0, Mathf.RoundToInt(dimension.x - newRoom.dimension.x));
                            startPos.y = UnityEngine.Random.Range(Mathf.RoundToInt(dimension.y - newRoom.dimension.y * 1.5f), Mathf.RoundToInt(dimension.y - newRoom.dimension.y));
                        }
                        else if (roomCounter == mapSettings.totalRoomCount + 1)
                        {
                            // The exit room goes near the bottom; with room height 4, y is 0 to 5.
                            startPos.x = UnityEngine.Random.Range(0, Mathf.RoundToInt(dimension.x - newRoom.dimension.x));
                            startPos.y = UnityEngine.Random.Range(0, Mathf.RoundToInt(newRoom.dimension.y * 1.5f));
                        }
                        else if (roomCounter <= mapSettings.puzzleRoomCount && _api.curGameMode != GameModeType.VERSUS && themeResources.roomPieces.puzzleRoomSizes.Count > 0)
                        {
                            // Puzzle rooms go to fixed positions down the middle column; with 2
                            // puzzle rooms and height 14, rooms 1 and 2 get y 5 and 9.
                            startPos.x = Mathf.RoundToInt(dimension.x / 2f);
                            startPos.y = Mathf.RoundToInt(dimension.y * (roomCounter / (mapSettings.puzzleRoomCount + 1f)));
                        }
                        else
                        {
                            // Other rooms go anywhere across the width and keep 4 rows from the
                            // top and bottom.
                            startPos.x = UnityEngine.Random.Range(0, Mathf.RoundToInt(dimension.x - newRoom.dimension.x));
                            startPos.y = UnityEngine.Random.Range(4, Mathf.RoundToInt(dimension.y - newRoom.dimension.y) - 4);
                        }

                        // Check if the area (optionally with a one node border) is still free
                        bool overlaps = false;
                        int i, j;
                        // With chance roomSpacing the check also includes a one-cell border,
                        // keeping rooms apart.
                        if (UnityEngine.Random.Range(0f, 1f) < mapSettings.roomSpacing)
                        {
                            for (i = -1; i <= newRoom.dimension.x && !overlaps; i++)
                            {
                                for (j = -1; j <= newRoom.dimension.y && !overlaps; j++)
                                {
                                    int x = i + (int)startPos.x;
                                    int y = j + (int)startPos.y;
                                    if (x < 0 || x >= dimension.x || y < 0 || y >= dimension.y)
                                        continue;
                                    if (metaMap[x, y].type != NodeType.Impassable)
                                    {
                                        overlaps = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Otherwise only the room's own cells must be free, so rooms may
                            // touch.
                            for (i = 0; i < newRoom.dimension.x && !overlaps; i++)
                            {
                                for (j = 0; j < newRoom.dimension.y && !overlaps; j++)
                                {
                                    int x = i + (int)startPos.x;
                                    int y = j + (int)startPos.y;
                                    if (x < 0 || x >= dimension.x || y < 0 || y >= dimension.y)
                                        continue;
                                    if (metaMap[x, y].type != NodeType.Impassable)
                                    {
                                        overlaps = true;
                                    }
                                }
                            }
                        }

                        // A failed try moves on to the next candidate position.
                        if (overlaps)
                        {
                            placingTries++;
                            continue;
                        }

                        // Collect possible door positions on each side of the room
                        List<Vector2> roomSides = new List<Vector2>();
                        // Candidate doors: one cell per side, on the room's edge, with the hall
                        // cell outside it; a room touching the grid edge on any side fails the
                        // try.
                        List<Vector2> hallSides = new List<Vector2>();
                        Vector2 pos = Vector2.zero;
                        // Right side: bottom row, hall cell just past the right edge.
                        if (startPos.x + newRoom.dimension.x < dimension.x)
                        {
                            pos.x = startPos.x + newRoom.dimension.x;
                            pos.y = startPos.y;
                            if (metaMap[(int)pos.x, (int)pos.y].type == NodeType.Impassable)
                            {
                                hallSides.Add(pos);
                                pos.x--;
                                roomSides.Add(pos);
                            }
                        }
                        else
                        {
                            placingTries++;
                            continue;
                        }

                        // Top side: right column, hall cell just above.
                        if (startPos.y + newRoom.dimension.y < dimension.y)
                        {
                            pos.x = startPos.x + newRoom.dimension.x - 1;
                            pos.y = startPos.y + newRoom.dimension.y;
                            if (metaMap[(int)pos.x, (int)pos.y].type == NodeType.Impassable)
                            {
                                hallSides.Add(pos);
                                pos.y--;
                                roomSides.Add(pos);
                            }
                        }
                        else
                        {
                            placingTries++;
                            continue;
                        }

                        // Left side: top row, hall cell just left of the edge.
                        if (startPos.x - 1 >= 0)
                        {
                            pos.x = startPos.x - 1;
                            pos.y = startPos.y + newRoom.dimension.y - 1;
                            if (metaMap[(int)pos.x, (int)pos.y].type == NodeType.Impassable)
                            {
                                hallSides.Add(pos);
                                pos.x++;
                                roomSides.Add(pos);
                            }
                        }
                        else
                        {
                            placingTries++;
                            continue;
                        }

                        // Bottom side: left column, hall cell just below.
                        if (startPos.y - 1 >= 0)
                        {
                            pos.x = startPos.x;
                            pos.y = startPos.y - 1;
                            if (metaMap[(int)pos.x, (int)pos.y].type == NodeType.Impassable)
                            {
                                hallSides.Add(pos);
                                pos.y++;
                                roomSides.Add(pos);
                            }
                        }
                        else
                        {
                            placingTries++;
                            continue;
                        }

                        // Doors closer to the map center are more likely
                        Vector2 mapCenter = dimension / 2f;
                        // Weights favour door cells near the grid center.
                        float[] sideWeights = new float[roomSides.Count];
                        float totalWeight = 0f;
                        for (i = 0; i < roomSides.Count; i++)
                        {
                            // Closeness is 1 minus distance over the center's length, raised to
                            // the 4th power; with center (4,7), length 8.06, a door cell 4 away
                            // gets 0.504 to the 4th, about 0.065, and one at the center gets 1.
                            float closeness = (mapCenter.magnitude - (hallSides[i] - mapCenter).magnitude) / mapCenter.magnitude;
                            sideWeights[i] = Mathf.Pow(closeness, 4f);
                            totalWeight += sideWeights[i];
                        }

                        // Weighted pick: the random value is stepped through the weights until it
                        // falls inside one.
                        float pick = UnityEngine.Random.Range(0f, totalWeight);
                        int chosenSide = 0;
                        // A room with no free door side fails the try.
                        if (roomSides.Count > 0)
                        {
                            for (i = 0; i < sideWeights.Length; i++)
                            {
                                if (pick < sideWeights[i])
                                {
                                    chosenSide = i;
                                    break;
                                }
                                pick -= sideWeights[i];
                            }
                        }
                        else
                        {
                            placingTries++;
                            continue;
                        }

                        // The start room's door is fixed below its first cell, whatever side was
                        // chosen.
                        if (tmpRooms.Count == 0)
                        {
                            newRoom.startPos = startPos;
                            pos.x = startPos.x;
                            pos.y = startPos.y - 1;
                            newRoom.hallSpace = pos;
                        }
                        else if (roomCounter == mapSettings.totalRoomCount + 1)
                        {
                            // The exit room's door is fixed above its top-right cell, and the try
                            // fails when that cell is already in use.
                            pos.x = startPos.x + newRoom.dimension.x - 1;
                            pos.y = startPos.y + newRoom.dimension.y;
                            newRoom.hallSpace = pos;
                            if (GetMapNode(pos).type != NodeType.Impassable)
                            {
                                placingTries++;
                                continue;
                            }
                            pos.y--;
                            newRoom.startPos = pos;
                        }
                        else
                        {
                            // Other rooms use the weighted side.
                            newRoom.hallSpace = hallSides[chosenSide];
                            newRoom.startPos = roomSides[chosenSide];
                        }

                        // Mark the room's nodes and connect them to each other
                        for (i = 0; i < newRoom.dimension.x; i++)
                        {
                            // Marks each room cell, records it on the room and links it to its
                            // right and upper neighbours, both ways.
                            for (j = 0; j < newRoom.dimension.y; j++)
                            {
                                MapNode roomNode = metaMap[i + (int)startPos.x, j + (int)startPos.y];
                                roomNode.type = NodeType.Room;
                                newRoom.metaMapNodes.Add(roomNode);
                                roomNode.containedInRoom = newRoom;

                                // Links only to cells inside the room.
                                if (i + 1 < newRoom.dimension.x)
                                {
                                    MapNode neighbourNode = metaMap[i + (int)startPos.x + 1, j + (int)startPos.y];
                                    roomNode.connected.Add(new NodeConnector(neighbourNode, PathType.Clear));
                                    neighbourNode.connected.Add(new NodeConnector(roomNode, PathType.Clear));
                                }
                                if (j + 1 < newRoom.dimension.y)
                                {
                                    MapNode neighbourNode = metaMap[i + (int)startPos.x, j + (int)startPos.y + 1];
                                    roomNode.connected.Add(new NodeConnector(neighbourNode, PathType.Clear));
                                    neighbourNode.connected.Add(new NodeConnector(roomNode, PathType.Clear));
                                }
                            }
                        }

                        // Connect the door of the room to its hall node
                        MapNode doorRoomNode = metaMap[(int)newRoom.startPos.x, (int)newRoom.startPos.y];
                        // A door link joins the room's door cell and its hall cell, both ways; the
                        // hall cell becomes a Hall node and a start point for path finding.
                        MapNode doorHallNode = metaMap[(int)newRoom.hallSpace.x, (int)newRoom.hallSpace.y];
                        doorRoomNode.type = NodeType.Room;
                        doorHallNode.type = NodeType.Hall;
                        doorHallNode.connected.Add(new NodeConnector(doorRoomNode, PathType.Door));
                        doorRoomNode.connected.Add(new NodeConnector(doorHallNode, PathType.Door));

                        // A door on the left or right swaps the stored width and height; a 2x3
                        // room with its door on the right is stored as 3x2, matching the rotated
                        // prefab.
                        Vector2 doorOffset = newRoom.hallSpace - startPos;
                        if (doorOffset.x == -1 || doorOffset.x == newRoom.dimension.x)
                        {
                            int tmpSize = (int)newRoom.dimension.x;
                            newRoom.dimension.x = newRoom.dimension.y;
                            newRoom.dimension.y = tmpSize;
                        }

                        // The first room's door cell becomes the world origin for all later
                        // map-to-world conversions.
                        if (tmpRooms.Count == 0)
                        {
                            starterOffset = -newRoom.startPos;
                        }

                        // Each room's seed is drawn here, in placement order, from the seeded
                        // generator.
                        newRoom.seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
                        tmpRooms.Add(newRoom);
                        // Adds the room area plus one for the door hall cell.
                        spaceFilled += (int)newRoom.dimension.x * (int)newRoom.dimension.y + 1;
                        placed = true;
                    }

                    // A placed room resets the failure count; the counter then moves on to the
                    // next room type.
                    if (placed)
                    {
                        attempts = 0;
                        roomCounter++;
                    }
                    else
                    {
                        attempts++;
                    }
                }

                // Replaces the room list even when fewer rooms than wanted were placed;
                // GenerateNewMap checks the count.
                rooms = tmpRooms;
            }

            /// <summary>
            /// Manhattan distance, the A* estimate for four-way moves; from (1,2) to (4,6) it is 3
            /// + 4 = 7.
            /// </summary>
            private int PathCostEstimate(Vector2 startNode, Vector2 endNode)
            {
                int dx = Mathf.FloorToInt(Mathf.Abs(startNode.x - endNode.x));
                int dy = Mathf.FloorToInt(Mathf.Abs(startNode.y - endNode.y));
                return dx + dy;
            }

            // Walks back along the found path and turns every node on it into a connected hall node.
            private MapNode[,] ReconstructPath(MapNode[,] tmpMap, Dictionary<Vector2, Vector2> cameFrom, Vector2 startNode, out List<MapNode> path)
            {
                // Follows cameFrom from the goal back to the start, adding each node to path and
                // turning it into a hall linked to the next one.
                bool reachedStart = false;
                path = new List<MapNode>();
                path.Add(GetMapNode(startNode));
                Vector2 current = startNode;
                while (!reachedStart)
                {
                    // The start cell has no cameFrom entry, which ends the walk.
                    if (cameFrom.ContainsKey(current))
                    {
                        Vector2 previous = current;
                        current = cameFrom[current];
                        path.Add(GetMapNode(current));

                        MapNode previousNode = tmpMap[(int)previous.x, (int)previous.y];
                        MapNode currentNode = tmpMap[(int)current.x, (int)current.y];

                        // Existing links are left as they are, so halls shared by several paths
                        // are not linked twice.
                        bool alreadyConnected = false;
                        for (int k = 0; !alreadyConnected && k < previousNode.connected.Count; k++)
                        {
                            if (previousNode.connected[k].to.coordinates == current)
                            {
                                alreadyConnected = true;
                            }
                        }

                        // The start cell is a room's hall cell, so it is already a hall when the
                        // walk reaches it.
                        if (!alreadyConnected)
                        {
                            previousNode.type = NodeType.Hall;
                            previousNode.connected.Add(new NodeConnector(currentNode, PathType.Clear));
                            currentNode.connected.Add(new NodeConnector(previousNode, PathType.Clear));
                        }
                    }
                    else
                    {
                        reachedStart = true;
                    }
                }
                return tmpMap;
            }

            /// <summary>
            /// Copies the stored paths into a new list on each read.
            /// </summary>
            public List<List<MapNode>> EdgePaths
            {
                get { return edgePaths.Values.ToList(); }
            }

            // Connects the rooms with hallways along a pruned Delaunay triangulation, then widens and links the halls.
            private IEnumerator CreatePaths()
            {
                // Cuts hallways between rooms: triangulates the door cells, prunes edges that are
                // not in the minimum spanning tree, runs A* for each remaining edge, then walks
                // the halls to widen and link them.
                edgePaths.Clear();
                int edgeCount = 0;
                HashSet<Vector2> closedSet = new HashSet<Vector2>();
                Dictionary<Vector2, Vector2> cameFrom = new Dictionary<Vector2, Vector2>();
                Dictionary<Vector2, float> gScore = new Dictionary<Vector2, float>();
                Dictionary<Vector2, float> fScore = new Dictionary<Vector2, float>();
                // Array.Clone is shallow, so both arrays hold the same MapNode objects and changes
                // made through tmpMap show in metaMap.
                MapNode[,] tmpMap = metaMap.Clone() as MapNode[,];

                List<Vector2> directions = new List<Vector2>();
                directions.Add(Vector2.right);
                directions.Add(Vector2.up);
                directions.Add(-Vector2.right);
                directions.Add(-Vector2.up);

                List<uint> colors = new List<uint>();
                List<Vector2> hallPoints = new List<Vector2>();
                // One point per room at its door cell; the color list only supplies the values the
                // Voronoi constructor takes.
                for (int i = 0; i < rooms.Count; ++i)
                {
                    colors.Add(0);
                    hallPoints.Add(rooms[i].hallSpace);
                }

                // Triangulation is bounded by the grid rectangle.
                Voronoi voronoi = new Voronoi(hallPoints, colors, new Rect(0, 0, dimension.x, dimension.y));
                delunacyEdges = voronoi.DelaunayTriangulation();
                // The minimum spanning tree keeps every room connected however many edges are
                // pruned.
                List<LineSegment> spanningTree = voronoi.SpanningTree(KruskalType.MINIMUM);

                int maxEdgeCount = delunacyEdges.Count;
                // No edges means the attempt fails and GenerateNewMap retries.
                if (maxEdgeCount == 0)
                {
                    createdMap = false;
                    yield break;
                }

                // Remove edges that are not part of the minimum spanning tree
                while (delunacyEdges.Count / maxEdgeCount > mapSettings.pruneRate && delunacyEdges.Count > spanningTree.Count)
                {
                    // The upper bound of Range(int, int) is exclusive, so every edge in the
                    // list can be chosen for removal.
                    int checkIndex = UnityEngine.Random.Range(0, delunacyEdges.Count);
                    // A randomly chosen edge is removed only when it matches no spanning-tree edge
                    // in either direction.
                    LineSegment checkEdge = delunacyEdges[checkIndex];
                    if (spanningTree.TrueForAll(t => !((checkEdge.p0 == t.p0 && checkEdge.p1 == t.p1) || (checkEdge.p0 == t.p1 && checkEdge.p1 == t.p0))))
                    {
                        delunacyEdges.RemoveAt(checkIndex);
                    }
                }

                // A* search for a hallway along each remaining edge
                foreach (LineSegment edge in delunacyEdges)
                {
                    // A* from one door cell to the other over non-room cells.
                    Vector2 startNode = edge.p0.Value;
                    Vector2 endNode = edge.p1.Value;
                    SimplePriorityQueue<Vector2> openSet = new SimplePriorityQueue<Vector2>();
                    HashSet<Vector2> openSetHash = new HashSet<Vector2>();
                    closedSet.Clear();
                    cameFrom.Clear();
                    gScore.Clear();
                    fScore.Clear();

                    gScore[startNode] = 0f;
                    fScore[startNode] = PathCostEstimate(startNode, endNode);
                    openSet.Enqueue(startNode, fScore[startNode]);
                    openSetHash.Add(startNode);

                    bool donePathgen = false;
                    while (openSet.Count > 0 && !donePathgen)
                    {
                        // Counts node expansions over all edges, yielding every 1500.
                        edgeCount++;
                        if (edgeCount % 1500 == 0)
                        {
                            Random.State rState = UnityEngine.Random.state;
                            yield return new WaitForEndOfFrame();
                            UnityEngine.Random.state = rState;
                        }

                        Vector2 curNode = openSet.Dequeue();
                        openSetHash.Remove(curNode);
                        // On reaching the goal the path is written into the grid at once, so later
                        // edges treat these cells as existing halls.
                        if (curNode == endNode)
                        {
                            List<MapNode> path;
                            tmpMap = ReconstructPath(tmpMap, cameFrom, curNode, out path);
                            edgePaths[edge] = path;
                            donePathgen = true;
                            break;
                        }

                        // Closed after the goal check.
                        closedSet.Add(curNode);
                        for (int j = 0; j < directions.Count; j++)
                        {
                            // Four-way moves inside the grid; room cells are never entered.
                            Vector2 neighbour = curNode + directions[j];
                            if (neighbour.x < dimension.x && neighbour.x >= 0 && neighbour.y < dimension.y && neighbour.y >= 0
                                && tmpMap[(int)neighbour.x, (int)neighbour.y].type != NodeType.Room)
                            {
                                // Cost is 1 per step, 3 more for a new cell, branchCost per hall
                                // cell beside it, 2.5 more with no room beside it, or 0.5 less per
                                // room beside it; a new cell beside one room and one hall with
                                // branchCost 2 costs 1 + 3 + 2 - 0.5 = 5.5.
                                float tentativeScore = gScore[curNode] + 1f;
                                if (tmpMap[(int)neighbour.x, (int)neighbour.y].type != NodeType.Hall)
                                {
                                    tentativeScore += 3f;
                                }

                                // Prefer running along rooms, avoid running alongside other halls
                                int adjacentRooms = 0;
                                // Counts the four cells around the neighbour.
                                for (int k = 0; k < directions.Count; k++)
                                {
                                    Vector2 around = neighbour + directions[k];
                                    if (around.x < dimension.x && around.x >= 0 && around.y < dimension.y && around.y >= 0)
                                    {
                                        if (tmpMap[(int)around.x, (int)around.y].type == NodeType.Room)
                                        {
                                            adjacentRooms++;
                                        }
                                        else if (tmpMap[(int)around.x, (int)around.y].type == NodeType.Hall)
                                        {
                                            tentativeScore += mapSettings.branchCost;
                                        }
                                    }
                                }

                                // Cells beside rooms cost less, so paths hug room walls.
                                if (adjacentRooms == 0)
                                {
                                    tentativeScore += 2.5f;
                                }
                                else
                                {
                                    tentativeScore -= 0.5f * adjacentRooms;
                                }

                                // Closed cells are considered again only when a cheaper route
                                // reaches them.
                                if (closedSet.Contains(neighbour) && gScore.ContainsKey(neighbour) && tentativeScore >= gScore[neighbour])
                                    continue;

                                // Records a better route and queues the neighbour when it is not
                                // already queued.
                                if (!openSetHash.Contains(neighbour) || tentativeScore < gScore[neighbour])
                                {
                                    cameFrom[neighbour] = curNode;
                                    gScore[neighbour] = tentativeScore;
                                    float estimate = tentativeScore + PathCostEstimate(neighbour, endNode);
                                    fScore[neighbour] = estimate;
                                    if (!openSetHash.Contains(neighbour))
                                    {
                                        openSet.Enqueue(neighbour, estimate);
                                        openSetHash.Add(neighbour);
                                    }
                                }
                            }
                        }
                    }

                    // An unreachable edge ends the attempt without signalling success, so
                    // createdMap stays false and GenerateNewMap tries a bigger grid.
                    if (!donePathgen)
                    {
                        Debug.Log("Could not reach one room.");
                        Vector3 from = MapSpaceToWorldSpace(startNode);
                        Vector3 to = MapSpaceToWorldSpace(endNode);
                        Debug.DrawLine(from, to, Color.magenta);
                        yield break;
                    }
                }

                // Walk the halls to add big hall corners and widen halls next to doors
                MapNode curMapNode = metaMap[(int)rooms[0].hallSpace.x, (int)rooms[0].hallSpace.y];
                // Breadth-first walk over halls from the first room's door cell.
                List<MapNode> availableNodes = new List<MapNode>();
                HashSet<MapNode> visitedNodes = new HashSet<MapNode>();
                availableNodes.Add(curMapNode);
                // Counts side checks on all halls, not halls, for the occasional side branch
                // below.
                int uSkipCount = 0;
                while (availableNodes.Count > 0)
                {
                    curMapNode = availableNodes[0];
                    availableNodes.RemoveAt(0);
                    if (visitedNodes.Contains(curMapNode))
                        continue;

                    visitedNodes.Add(curMapNode);
                    // Hall nodes flagged as half halls are left out of hallNodes.
                    if (!curMapNode.isHalfHall)
                    {
                        hallNodes.Add(curMapNode);
                    }

                    // Only halls are expanded.
                    if (curMapNode.type != NodeType.Hall)
                        continue;

                    int connectedCount = curMapNode.connected.Count;
                    // A hall with a door link gets widened below.
                    bool hasDoor = false;
                    for (int i = 0; i < connectedCount; ++i)
                    {
                        if (curMapNode.connected[i].type == PathType.Door)
                        {
                            hasDoor = true;
                        }
                    }

                    // With the feature on, a corner between two hall neighbours has a 30 percent
                    // chance of filling its inside corner, forming a 2x2 square that
                    // FixCircularHallway later turns into a big hall.
                    if (_api.features.addMoreBigHalls && connectedCount == 2
                        && curMapNode.connected[0].to.type != NodeType.Room && curMapNode.connected[1].to.type != NodeType.Room)
                    {
                        if ((curMapNode.connected[0].to.coordinates - curMapNode.connected[1].to.coordinates).magnitude < 2f && UnityEngine.Random.Range(0f, 1f) < 0.3f)
                        {
                            // With the node at (5,5) and neighbours (6,5) and (5,6), the corner
                            // cell is (6,6).
                            Vector2 cornerPos = curMapNode.coordinates
                                + (curMapNode.connected[0].to.coordinates - curMapNode.coordinates)
                                + (curMapNode.connected[1].to.coordinates - curMapNode.coordinates);
                            if (cornerPos.x >= 0 && cornerPos.x < dimension.x && cornerPos.y >= 0 && cornerPos.y < dimension.y
                                && metaMap[(int)cornerPos.x, (int)cornerPos.y].type == NodeType.Impassable)
                            {
                                MapNode cornerNode = metaMap[(int)cornerPos.x, (int)cornerPos.y];
                                cornerNode.connected.Add(new NodeConnector(curMapNode.connected[0].to, PathType.Clear));
                                cornerNode.connected.Add(new NodeConnector(curMapNode.connected[1].to, PathType.Clear));
                                curMapNode.connected[0].to.connected.Add(new NodeConnector(cornerNode, PathType.Clear));
                                curMapNode.connected[1].to.connected.Add(new NodeConnector(cornerNode, PathType.Clear));
                                cornerNode.type = NodeType.Hall;
                            }
                        }
                    }

                    // Checks the four cells beside this hall.
                    for (int i = 0; i < directions.Count; i++)
                    {
                        Vector2 sidePos = curMapNode.coordinates + directions[i];
                        if (sidePos.x < 0 || sidePos.x >= dimension.x || sidePos.y < 0 || sidePos.y >= dimension.y)
                            continue;

                        MapNode sideNode = metaMap[(int)sidePos.x, (int)sidePos.y];
                        // Next to a door, an impassable side cell becomes a hall when a hall lies
                        // beside it in a perpendicular direction, linking to that hall; this
                        // widens the space in front of doors.
                        if (hasDoor && sideNode.type == NodeType.Impassable)
                        {
                            for (int j = 0; j < directions.Count; ++j)
                            {
                                // Only the two directions perpendicular to the side are checked.
                                if (directions[j] != directions[i] && directions[j] != -directions[i])
                                {
                                    Vector2 besidePos = sideNode.coordinates + directions[j];
                                    if (besidePos.x >= 0 && besidePos.x < dimension.x && besidePos.y >= 0 && besidePos.y < dimension.y
                                        && metaMap[(int)besidePos.x, (int)besidePos.y].type == NodeType.Hall)
                                    {
                                        sideNode.type = NodeType.Hall;
                                        metaMap[(int)besidePos.x, (int)besidePos.y].connected.Add(new NodeConnector(sideNode, PathType.Clear));
                                        sideNode.connected.Add(new NodeConnector(metaMap[(int)besidePos.x, (int)besidePos.y], PathType.Clear));
                                    }
                                }
                            }
                        }
                        else if (connectedCount == 2 && sideNode.type == NodeType.Impassable && uSkipCount % 25 == 0)
                        {
                            // Every 25th in-bounds side check on a straight corridor turns the
                            // side cell into a one-link stub, which PopulateModels builds as a
                            // dead-end U piece.
                            if ((curMapNode.connected[0].to.coordinates - curMapNode.connected[1].to.coordinates).magnitude >= 2f)
                            {
                                sideNode.type = NodeType.Hall;
                            }
                        }
                        // Increments only for side cells inside the grid.
                        uSkipCount++;

                        // A side cell that is a hall and not yet linked to this node is linked
                        // both ways, joining new stubs and widened cells to the corridor.
                        bool alreadyConnected = false;
                        foreach (NodeConnector connector in sideNode.connected)
                        {
                            if (connector.to == curMapNode)
                            {
                                alreadyConnected = true;
                            }
                        }

                        if (!alreadyConnected && sideNode.type == NodeType.Hall && curMapNode.type == NodeType.Hall)
                        {
                            curMapNode.connected.Add(new NodeConnector(sideNode, PathType.Clear));
                            sideNode.connected.Add(new NodeConnector(curMapNode, PathType.Clear));
                        }
                    }

                    // Uses the link count taken before this node's new links, so side cells added
                    // above are not queued from here.
                    for (int i = 0; i < connectedCount; ++i)
                    {
                        if (!visitedNodes.Contains(curMapNode.connected[i].to) && curMapNode.connected[i].to.type != NodeType.Room)
                        {
                            availableNodes.Add(curMapNode.connected[i].to);
                        }
                    }
                }

                // Reports success, which sets createdMap and ends GenerateNewMap's retry loop.
                SetGeneratorResult(true);
            }
        }
    }
}

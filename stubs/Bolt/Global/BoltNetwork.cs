// Stand-in for BoltNetwork (Photon Bolt networking plug-in): plain replacement that runs a local server
// in this process and nothing else. Started by BoltLauncher: on the next frame IsRunning and IsServer
// (or IsClient) are true and every enabled GlobalEventListener gets BoltStartBegin then BoltStartDone;
// a client finds no server and gets ConnectFailed one frame later. Each frame it delivers the events
// sent the frame before and simulates the attached entities. Instantiate creates the prefab registered
// for an id (RegisterPrefab; none is registered by default, as no prefab exists here) and attaches its
// BoltEntity with a new state object. Time members follow UnityEngine.Time. The static state is
// cleared by BoltLauncher.Shutdown (session) and by EngineLoop.Reset (everything, prefabs included).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using UdpKit;
using UnityEngine;

public static class BoltNetwork
{
    enum StartStage
    {
        None,
        Callbacks,
        ConnectFailed,
        Running,
    }

    static bool s_Running;
    static bool s_Server;
    static bool s_Client;
    static bool s_ShuttingDown;
    static StartStage s_Stage;
    static UdpPlatform s_Platform;
    static ulong s_NextNetworkId;
    static int s_NextAutoPrefabId = 100000;
    static string s_ServerName;
    static IProtocolToken s_ServerInfo;

    static readonly List<BoltEntity> s_Entities = new List<BoltEntity>();
    static readonly List<GameObject> s_GlobalObjects = new List<GameObject>();
    static readonly List<Bolt.Event> s_Events = new List<Bolt.Event>();
    static readonly List<KeyValuePair<UdpEndPoint, IProtocolToken>> s_ConnectFailures = new List<KeyValuePair<UdpEndPoint, IProtocolToken>>();
    static readonly List<BoltConnection> s_Connections = new List<BoltConnection>();
    static readonly HashSet<Type> s_TokenClasses = new HashSet<Type>();
    static readonly Dictionary<int, GameObject> s_Prefabs = new Dictionary<int, GameObject>();
    static readonly Dictionary<Type, Type> s_StateClasses = new Dictionary<Type, Type>();

    static BoltNetwork()
    {
        EngineLoop.OnFrame += Poll;
        EngineLoop.OnReset += OnEngineReset;
    }

    // ---- status ----

    public static bool IsRunning { get { return s_Running; } }
    public static bool IsServer { get { return s_Running && s_Server; } }
    public static bool IsClient { get { return s_Running && s_Client; } }
    public static bool isClient { get { return IsClient; } }

    /// <summary>A running server is connected; a client only with a server connection (never here).</summary>
    public static bool IsConnected { get { return IsServer || (IsClient && server != null); } }

    /// <summary>The connection to the server (a client's); none here.</summary>
    public static BoltConnection server { get { return null; } }

    public static IEnumerable<BoltConnection> Connections { get { return s_Connections.ToArray(); } }

    /// <summary>The socket platform given to BoltLauncher.SetUdpPlatform.</summary>
    public static UdpPlatform UdpPlatform { get { return s_Platform; } }

    // ---- time (follows UnityEngine.Time) ----

    public static float Time { get { return UnityEngine.Time.time; } }
    public static float ServerTime { get { return UnityEngine.Time.time; } }
    public static float FrameDeltaTime { get { return UnityEngine.Time.deltaTime; } }
    public static int Frame { get { return UnityEngine.Time.frameCount; } }
    public static int ServerFrame { get { return UnityEngine.Time.frameCount; } }

    // ---- prefabs and tokens ----

    /// <summary>Registers the prefab that Instantiate creates for this id (the game's BoltPrefabs ids).</summary>
    public static void RegisterPrefab(PrefabId prefabId, GameObject prefab)
    {
        if (prefab == null)
            s_Prefabs.Remove(prefabId.Value);
        else
            s_Prefabs[prefabId.Value] = prefab;
    }

    public static void RegisterTokenClass<T>() where T : IProtocolToken, new()
    {
        s_TokenClasses.Add(typeof(T));
    }

    // ---- entities ----

    public static BoltEntity Instantiate(PrefabId prefabId)
    {
        return Spawn(prefabId, null, false, Vector3.zero, Quaternion.identity);
    }

    public static BoltEntity Instantiate(PrefabId prefabId, Vector3 position, Quaternion rotation)
    {
        return Spawn(prefabId, null, true, position, rotation);
    }

    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        return Spawn(prefabId, token, true, position, rotation);
    }

    public static BoltEntity Instantiate(GameObject prefab)
    {
        return Spawn(IdOf(prefab), null, false, Vector3.zero, Quaternion.identity);
    }

    public static BoltEntity Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return Spawn(IdOf(prefab), null, true, position, rotation);
    }

    public static BoltEntity Instantiate(GameObject prefab, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        return Spawn(IdOf(prefab), token, true, position, rotation);
    }

    /// <summary>Detaches the object's entity (Detached) and destroys the object.</summary>
    public static void Destroy(GameObject gameObject)
    {
        BoltEntity entity = gameObject == null ? null : gameObject.GetComponent<BoltEntity>();
        if (entity == null || !entity.isAttached)
        {
            Debug.LogError("BoltNetwork.Destroy: " + (gameObject == null ? "null" : gameObject.name) + " is not an attached Bolt entity");
            return;
        }
        DetachEntity(entity);
        UnityEngine.Object.Destroy(gameObject);
    }

    // A prefab given as an object: the plug-in knows every prefab with a BoltEntity, so an object not
    // registered yet is registered under a new id.
    static PrefabId IdOf(GameObject prefab)
    {
        if (prefab == null)
            return new PrefabId(0);
        foreach (var pair in s_Prefabs)
        {
            if (pair.Value == prefab)
                return new PrefabId(pair.Key);
        }
        while (s_Prefabs.ContainsKey(s_NextAutoPrefabId))
            s_NextAutoPrefabId++;
        var id = new PrefabId(s_NextAutoPrefabId++);
        s_Prefabs[id.Value] = prefab;
        return id;
    }

    static BoltEntity Spawn(PrefabId prefabId, IProtocolToken token, bool placed, Vector3 position, Quaternion rotation)
    {
        if (!s_Running)
        {
            Debug.LogError("BoltNetwork.Instantiate: Bolt is not running");
            return null;
        }
        GameObject prefab;
        if (!s_Prefabs.TryGetValue(prefabId.Value, out prefab) || prefab == null)
        {
            Debug.LogError("BoltNetwork.Instantiate: no prefab with id " + prefabId);
            return null;
        }
        if (token != null && !s_TokenClasses.Contains(token.GetType()))
            Debug.LogError("BoltNetwork.Instantiate: token class " + token.GetType().Name + " is not registered (BoltNetwork.RegisterTokenClass)");

        GameObject instance = placed
            ? UnityEngine.Object.Instantiate(prefab, position, rotation)
            : UnityEngine.Object.Instantiate(prefab);
        // The registered object stands for a prefab asset: its copy is always live in the scene.
        if (!instance.activeSelf)
            instance.SetActive(true);

        BoltEntity entity = instance.GetComponent<BoltEntity>();
        if (entity == null)
            entity = instance.AddComponent<BoltEntity>();
        s_Entities.Add(entity);
        entity.Attach(prefabId, new NetworkId(++s_NextNetworkId), CreateState(instance), token);
        return entity;
    }

    // The state class is chosen by the generic type of the object's EntityBehaviour<TState>.
    static IState CreateState(GameObject instance)
    {
        foreach (var behaviour in instance.GetComponentsInChildren<EntityBehaviour>(true))
        {
            for (Type t = behaviour.GetType(); t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EntityBehaviour<>))
                {
                    Type stateClass = StateClassFor(t.GetGenericArguments()[0]);
                    if (stateClass != null)
                        return (IState)Activator.CreateInstance(stateClass);
                }
            }
        }
        return null;
    }

    static Type StateClassFor(Type stateInterface)
    {
        Type stateClass;
        if (s_StateClasses.TryGetValue(stateInterface, out stateClass))
            return stateClass;
        stateClass = stateInterface.Assembly.GetTypes().FirstOrDefault(t =>
            t.IsClass && !t.IsAbstract && stateInterface.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
        if (stateClass == null)
            Debug.LogError("Bolt: no state class implements " + stateInterface.Name);
        s_StateClasses[stateInterface] = stateClass;
        return stateClass;
    }

    internal static void DetachEntity(BoltEntity entity)
    {
        s_Entities.Remove(entity);
        entity.Detach();
    }

    // ---- events ----

    internal static void QueueEvent(Bolt.Event evnt)
    {
        if (!s_Running)
        {
            Debug.LogWarning("Bolt is not running: event " + evnt.GetType().Name + " was not sent");
            return;
        }
        s_Events.Add(evnt);
    }

    static GlobalEventListener[] Listeners()
    {
        return UnityEngine.Object.FindObjectsOfType<GlobalEventListener>().Where(l => l.isActiveAndEnabled).ToArray();
    }

    static void ForEachListener(Action<GlobalEventListener> call)
    {
        foreach (var listener in Listeners())
        {
            try
            {
                call(listener);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // ---- sessions and connections (no other peer exists here) ----

    /// <summary>Publishes this server's session name and info token (nobody else can list it here).</summary>
    public static void SetServerInfo(string serverName, IProtocolToken info)
    {
        s_ServerName = serverName;
        s_ServerInfo = info;
    }

    public static void Connect(UdpSession session, IProtocolToken token)
    {
        if (!IsClient)
        {
            Debug.LogError("BoltNetwork.Connect: only a running client can connect");
            return;
        }
        // No server runs anywhere the client could reach: the attempt fails on the next frame.
        s_ConnectFailures.Add(new KeyValuePair<UdpEndPoint, IProtocolToken>(default(UdpEndPoint), token));
    }

    public static void Accept(UdpEndPoint endpoint, IProtocolToken acceptToken)
    {
        Debug.LogWarning("BoltNetwork.Accept: no connection request from " + endpoint + " is pending");
    }

    public static void Refuse(UdpEndPoint endpoint, IProtocolToken refuseToken)
    {
        Debug.LogWarning("BoltNetwork.Refuse: no connection request from " + endpoint + " is pending");
    }

    internal static void CloseConnection(BoltConnection connection, UdpConnectionDisconnectReason reason)
    {
        if (!s_Connections.Remove(connection))
            return;
        connection.DisconnectReason = reason;
        ForEachListener(l => l.Disconnected(connection));
    }

    // ---- start / poll / shutdown (driven by BoltLauncher and EngineLoop) ----

    internal static void SetPlatform(UdpPlatform platform)
    {
        s_Platform = platform;
    }

    internal static void Start(bool server)
    {
        if (s_Running || s_Stage != StartStage.None)
        {
            Debug.LogError("Bolt is already running or starting; shut it down first");
            return;
        }
        EnsureHooked();
        s_Server = server;
        s_Client = !server;
        s_Stage = StartStage.Callbacks;
        CreateGlobalBehaviours(server);
    }

    static void EnsureHooked()
    {
        EngineLoop.OnFrame -= Poll;
        EngineLoop.OnFrame += Poll;
    }

    // Made when the start is asked for, so that their Awake and Start have run by the next frame.
    static void CreateGlobalBehaviours(bool server)
    {
        foreach (Type type in GlobalBehaviourTypes())
        {
            var attribute = type.GetCustomAttribute<BoltGlobalBehaviourAttribute>();
            BoltNetworkModes mode = attribute.Mode;
            if (mode != BoltNetworkModes.None && mode != (server ? BoltNetworkModes.Host : BoltNetworkModes.Client))
                continue;
            var go = new GameObject(type.Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_GlobalObjects.Add(go);
            go.AddComponent(type);
        }
    }

    static Type[] s_GlobalBehaviourTypes;

    static Type[] GlobalBehaviourTypes()
    {
        if (s_GlobalBehaviourTypes == null)
        {
            s_GlobalBehaviourTypes = typeof(BoltNetwork).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(t)
                            && t.GetCustomAttribute<BoltGlobalBehaviourAttribute>() != null)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .ToArray();
        }
        return s_GlobalBehaviourTypes;
    }

    static void Poll()
    {
        switch (s_Stage)
        {
            case StartStage.None:
                return;
            case StartStage.Callbacks:
                s_Running = true;
                s_Stage = s_Client ? StartStage.ConnectFailed : StartStage.Running;
                ForEachListener(l => l.BoltStartBegin());
                if (s_Running)
                    ForEachListener(l => l.BoltStartDone());
                return;
            case StartStage.ConnectFailed:
                // A client finds no server in this process.
                s_Stage = StartStage.Running;
                s_ConnectFailures.Add(new KeyValuePair<UdpEndPoint, IProtocolToken>(default(UdpEndPoint), null));
                break;
        }

        if (s_ConnectFailures.Count > 0)
        {
            var failures = s_ConnectFailures.ToArray();
            s_ConnectFailures.Clear();
            foreach (var failure in failures)
                ForEachListener(l => l.ConnectFailed(failure.Key, failure.Value));
        }

        if (s_Events.Count > 0)
        {
            var events = s_Events.ToArray();
            s_Events.Clear();
            foreach (var evnt in events)
            {
                if (!s_Running)
                    break;
                ForEachListener(l => evnt.Dispatch(l));
            }
        }

        foreach (var entity in s_Entities.ToArray())
        {
            if (!s_Running)
                break;
            if (entity == null || !s_Entities.Contains(entity))
                continue;
            try
            {
                entity.Simulate();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal static void Shutdown()
    {
        if (s_ShuttingDown || (!s_Running && s_Stage == StartStage.None))
            return;
        s_ShuttingDown = true;
        try
        {
            var doneCallbacks = new List<Action>();
            if (s_Running)
            {
                AddCallback register = callback =>
                {
                    if (callback != null)
                        doneCallbacks.Add(callback);
                };
                ForEachListener(l => l.BoltShutdownBegin(register));
            }

            foreach (var entity in s_Entities.ToArray())
            {
                if (entity == null)
                    continue;
                DetachEntity(entity);
                UnityEngine.Object.Destroy(entity.gameObject);
            }

            foreach (var go in s_GlobalObjects)
            {
                if (go == null)
                    continue;
                go.SetActive(false);
                UnityEngine.Object.Destroy(go);
            }

            ClearSession();

            foreach (var callback in doneCallbacks)
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        finally
        {
            s_ShuttingDown = false;
        }
    }

    static void ClearSession()
    {
        s_Running = false;
        s_Server = false;
        s_Client = false;
        s_Stage = StartStage.None;
        s_Entities.Clear();
        s_GlobalObjects.Clear();
        s_Events.Clear();
        s_ConnectFailures.Clear();
        s_Connections.Clear();
        s_TokenClasses.Clear();
        s_ServerName = null;
        s_ServerInfo = null;
        s_NextNetworkId = 0;
    }

    // Every object is gone after an engine reset: drop the session, the platform and the prefabs.
    static void OnEngineReset()
    {
        ClearSession();
        s_ShuttingDown = false;
        s_Platform = null;
        s_Prefabs.Clear();
        s_NextAutoPrefabId = 100000;
        EnsureHooked();
    }
}

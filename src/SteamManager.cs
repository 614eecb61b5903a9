using Steamworks;
using UnityEngine;

/// <summary>
/// Starts Steam once for the whole run and keeps it running: Awake initialises the Steam API,
/// Update hands the queued Steam callbacks to their receivers every frame, and the API is shut
/// down when the manager goes away. Callers only ask whether Steam is ready; if no manager has
/// been placed in a scene yet, the first question creates one.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;

    private bool m_bStarted;
    private bool m_bInitialized;

    private static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                SteamManager created = new GameObject("SteamManager").AddComponent<SteamManager>();
                if (s_instance == null)
                {
                    s_instance = created;
                }
            }
            if (s_instance != null)
            {
                s_instance.StartSteam();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// True once the Steam API has started; Steam calls must wait for it.
    /// </summary>
    public static bool Initialized
    {
        get
        {
            SteamManager manager = Instance;
            return manager != null && manager.m_bInitialized;
        }
    }

    /// <summary>
    /// Whether Steam can be used now (the multiplayer menu needs it); a start that failed before is tried again.
    /// </summary>
    public static bool CheckSteamReady()
    {
        SteamManager manager = Instance;
        if (manager == null)
        {
            return false;
        }
        if (!manager.m_bInitialized)
        {
            manager.m_bStarted = false;
            manager.StartSteam();
        }
        return manager.m_bInitialized;
    }

    private void Awake()
    {
        // Only one manager: a second one removes itself.
        if (s_instance != null && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        StartSteam();
    }

    private void StartSteam()
    {
        if (m_bStarted)
        {
            return;
        }
        m_bStarted = true;
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("SteamAPI.Init() failed: Steam is not running or not signed in.");
        }
    }

    private void Update()
    {
        if (m_bInitialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        if (s_instance != this)
        {
            return;
        }
        s_instance = null;
        if (m_bInitialized)
        {
            m_bInitialized = false;
            SteamAPI.Shutdown();
        }
    }
}

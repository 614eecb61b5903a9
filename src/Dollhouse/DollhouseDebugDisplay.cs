/*
 * Registers itself on the DollhouseAPI singleton in Awake. Each frame it samples a smoothed frame
 * rate, polls the backquote key, refreshes the ping value and shows, hides or refreshes the FPS,
 * log and ping widgets. Log and LogError write to the Unity console and feed UpdateLogs, which
 * keeps a bounded backlog and redraws the log text with the newest message first. The FPS and ping
 * labels share one throttle: fpsLastShown moves to Time.time at most once per fpsUpdateFrequency
 * seconds, and labels are rewritten only on that frame.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Dollhouse;

namespace Dollhouse
{
public class DollhouseDebugDisplay : MonoBehaviour
{
    [Header("Debug Flags")]
    [SerializeField]private bool fpsCounterShown = false;
    /// <summary>
    /// Flipped by the backquote key in PollKeys and read through debugOverlayShown to show or hide
    /// logContainer.
    /// </summary>
    [SerializeField]private bool _debugOverlayShown = false;

    [Space(20)]
    [SerializeField] private CanvasGroup container;
    [SerializeField] private Text versionText;

    [Header("Fps Counter")]
    [SerializeField] private RectTransform fpsContainer;
    [SerializeField] private Text fpsText;
    /// <summary>
    /// Seconds between label refreshes; with the default of 1, the FPS and ping text change at most
    /// once per second.
    /// </summary>
    [SerializeField] private float fpsUpdateFrequency = 1f;
    /// <summary>
    /// Starting at negative infinity makes the first throttle check pass, so the labels are filled
    /// on the very first frame.
    /// </summary>
    private float fpsLastShown = Mathf.NegativeInfinity;
    /// <summary>
    /// Written every frame in Update; a smoothed delta of 0.016 seconds gives 62.5.
    /// </summary>
    private float curFps;

    [Header("Release Log")]
    [SerializeField] private RectTransform logContainer;
    [SerializeField] private Text debugLogText;
    /// <summary>
    /// Capacity of backLog: once this many messages are stored, UpdateLogs drops the oldest before
    /// adding a new one.
    /// </summary>
    [SerializeField] private int maxLines = 10;
    private List<string> backLog = new List<string>();
    private List<int> logTypes = new List<int>();

    private DollhouseAPI _api;
    private bool updateLog = false;

    /// <summary>
    /// Read-only view of the overlay flag; within this class only PollKeys changes it.
    /// </summary>
    public bool debugOverlayShown { get { return _debugOverlayShown; } }
    public float fps
    {
        get
        {
            return curFps;
        }
    }

    [Header("Beta Version Variables")]
    [SerializeField] private Text demoText;

    [Header("Ping Counter")]
    [SerializeField] private GameObject pingWrapper;
    [SerializeField] private Text pingCounter;
    [SerializeField] private bool activatePing = false;

    private float ping;

    [Header("Overlay Message Variables")]
    [SerializeField] private GameObject controllerConnectionMessage;

    [SerializeField] private string demoPrefixString = "v:";

    void Awake()
    {
        // Other code reaches this component as DollhouseAPI.Instance.debug, so the singleton must
        // exist before this Awake runs.
        _api = DollhouseAPI.Instance;
        _api.debug = this;

        // container is used directly here, so it must be assigned in the Inspector.
        container.alpha = 1f;
        if (pingWrapper != null)
        {
            pingWrapper.SetActive(false);
        }

        if (versionText != null)
        {
            versionText.text = ("v." + _api.version);
        }
    }

    void Start()
    {
        if (demoText != null)
        {
            demoText.gameObject.SetActive(false);
            demoText.text = string.Empty;

            // Reads 1 as shown and anything else, including the default 0 when the key is absent,
            // as hidden.
            fpsCounterShown = PlayerPrefs.GetInt("FPS", 0) == 1;
        }
    }

    enum LogType
    {
        Normal,
        Warning
    }

    public void Log(string message,Object context = null)
    {
        UnityEngine.Debug.Log(message, context);
        // The console line is written even when no log label exists, because UpdateLogs returns
        // early in that case.
        UpdateLogs(message);
    }

    public void LogError(string message, Object context = null)
    {
        UnityEngine.Debug.LogError(message, context);
        UpdateLogs(message);
    }

    public void UpdateLogs(string message)
    {
        // Unity's bool conversion is false for an unassigned or destroyed Text, so no backlog is
        // kept without a target label.
        if (!debugLogText)
        {
            return;
        }


        // With maxLines 10 and ten stored messages, the oldest is removed before the eleventh is
        // added.
        if (backLog.Count >= maxLines)
        {
            backLog.RemoveAt(0);
        }

        backLog.Add(message);

        var stringBuilder = new StringBuilder();
        // Walks backwards so the newest message is on top; a backlog of a, b, c renders as c, b,
        // a, one per line.
        for (int i = backLog.Count - 1; i >= 0; i--)
        {
            stringBuilder.AppendLine(backLog[i]);
        }

        debugLogText.text = stringBuilder.ToString();
    }

    void Update()
    {
        // A smoothed delta of 0 gives positive infinity, which UpdateDisplay shows as "---".
        curFps = 1f / Time.smoothDeltaTime;

        // Keypresses without using a controller manager
        PollKeys();

        PingCheck();

        UpdateDisplay();
    }

    void PollKeys()
    {
        // Requires _api.gameManager to be set when the key is released; the cheat flag is only
        // read after the key check succeeds.
        if (Input.GetKeyUp(KeyCode.BackQuote) && _api.gameManager.t_debug.enableCheats)
        {
            _debugOverlayShown = !_debugOverlayShown;
        }
    }

    /// <summary>
    /// Takes effect on the next UpdateDisplay, which shows or hides fpsContainer; the preference in
    /// PlayerPrefs is not written.
    /// </summary>
    public void SetFPSDisplay(bool target)
    {
        fpsCounterShown = target;
    }

    void UpdateDisplay()
    {
        // Throttle step: after fpsUpdateFrequency seconds, fpsLastShown becomes the current time,
        // and the equality checks below hold on this frame only. With frequency 1, a refresh at
        // 3.0 s blocks further refreshes until Time.time reaches 4.0 s.
        if (fpsLastShown + fpsUpdateFrequency <= Time.time)
        {
            fpsLastShown = Time.time;
        }

        if (fpsCounterShown) //this is when the FPS display state is turned On
        {
            // here we check that the fps anchor is inactive and then turn it on
            if (fpsContainer && !fpsContainer.gameObject.activeInHierarchy)
            {
                fpsContainer.gameObject.SetActive(true);
            }

            // The container is shown on every frame, but the text changes only on throttle frames.
            if (fpsText && fpsLastShown == Time.time)
            {
                if (float.IsInfinity(curFps))
                {
                    fpsText.text = ("---");
                }
                else
                {
                    // The format "#00" rounds to a whole number with at least two digits: 7.4
                    // shows as 07 and 143.6 as 144.
                    fpsText.text = (curFps.ToString("#00"));
                }
            }
        }
        else if (fpsContainer && fpsContainer.gameObject.activeInHierarchy)
        {
            // here we check that the fps anchor is active and then turn it off
            fpsContainer.gameObject.SetActive(false);
        }

        // Only the container's visibility follows the overlay flag; UpdateLogs keeps the text
        // current while it is hidden.
        if(debugOverlayShown)
        {
            if (logContainer && !logContainer.gameObject.activeInHierarchy)
            {
                logContainer.gameObject.SetActive(true);
            }
        }
        else if (logContainer && logContainer.gameObject.activeInHierarchy)
        {
            // here we check that the log anchor is active and then turn it off
            logContainer.gameObject.SetActive(false);
        }

        if (pingCounter != null)
        {
            // Ping text shares the FPS throttle and is refreshed even while the ping wrapper is
            // hidden.
            if (fpsLastShown == Time.time)
            {
                pingCounter.text = ping.ToString("#00");
            }
        }
    }

    /// <summary>
    /// The wrapper is shown, and the server's PingNetwork value copied, only in a running
    /// multiplayer Bolt session where this peer is a client with a server connection. Every other
    /// case with activatePing set hides it. With activatePing false or no wrapper, nothing changes,
    /// so the wrapper stays inactive as Awake left it.
    /// </summary>
    void PingCheck()
    {
        if(pingWrapper != null)
        {
            if (activatePing)
            {
                if (!_api.gameManager.IsSinglePlayer && BoltNetwork.IsRunning)
                {
                    if (BoltNetwork.isClient)
                    {
                        if (BoltNetwork.server != null)
                        {
                            if (!pingWrapper.activeInHierarchy)
                            {
                                pingWrapper.SetActive(true);
                            }

                            ping = BoltNetwork.server.PingNetwork;
                        }
                        else
                        {
                            if (pingWrapper.activeInHierarchy)
                            {
                                pingWrapper.SetActive(false);
                            }
                        }
                    }
                    else
                    {
                        if (pingWrapper.activeInHierarchy)
                        {
                            pingWrapper.SetActive(false);
                        }
                    }
                }
                else
                {
                    if (pingWrapper.activeInHierarchy)
                    {
                        pingWrapper.SetActive(false);
                    }
                }
            }
        }
    }

    void SetupOverlayMessages()
    {
        if (controllerConnectionMessage != null)
        {
            controllerConnectionMessage.SetActive(false);
        }
    }

    /// <summary>
    /// Both methods check activeInHierarchy first, so SetActive runs only when the visible state
    /// would change; with no message object assigned they do nothing.
    /// </summary>
    public void ShowControllerConnectionMessage()
    {
        if (controllerConnectionMessage != null)
        {
            if (!controllerConnectionMessage.activeInHierarchy)
            {
                controllerConnectionMessage.SetActive(true);
            }
        }
    }

    public void HideControllerConnectionMessage()
    {
        if (controllerConnectionMessage != null)
        {
            if (controllerConnectionMessage.activeInHierarchy)
            {
                controllerConnectionMessage.SetActive(false);
            }
        }
    }
}
}

// Stand-in for UnityEngine.Application (Unity engine): plain replacement. persistentDataPath is the
// folder named by GAME_PERSISTENT_DATA_PATH, else ./PersistentData (created on first use); dataPath and
// streamingAssetsPath lie beside the build output; Quit() ends EngineLoop.Run after the frame.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public const string PersistentDataEnvironmentVariable = "GAME_PERSISTENT_DATA_PATH";

        /// <summary>True once Quit() has been handled (same as EngineLoop.HasQuit).</summary>
        public static bool isQuitting
        {
            get { return EngineLoop.HasQuit; }
        }

        public static event Action quitting;

        internal static void RaiseQuitting()
        {
            var q = quitting;
            if (q != null)
            {
                try
                {
                    q();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static void Quit()
        {
            EngineLoop.RequestQuit();
        }

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable(PersistentDataEnvironmentVariable);
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                p = Path.GetFullPath(p);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        // The build output folder (it holds Resources/ as a project's Assets folder would).
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        /// <summary>
        /// Always "1.0" here; Unity returns the version set in Player Settings.
        /// </summary>
        public static string version
        {
            get { return "1.0"; }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                    return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS())
                    return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// Always false in this stub, even inside an editor; Unity returns true when running in the
        /// Unity Editor.
        /// </summary>
        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isFocused
        {
            get { return true; }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only prints the URL to standard output; Unity opens it with the system's default
        /// handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }
}

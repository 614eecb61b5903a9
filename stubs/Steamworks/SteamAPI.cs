// Stand-in for Steamworks.NET SteamAPI (Steamworks plug-in): replacement that behaves as a Steam client
// that is running and signed in as one local user (named after the operating system's user), with no
// network and no other users. Init() succeeds; RunCallbacks() delivers what the other calls queued;
// Shutdown() forgets what it holds in memory (lobbies, stats, queued results, registered callbacks), so a
// test can start again with Init(); stored stats and achievements stay in their file (SteamUserStats).
using System;
using System.IO;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static bool s_Initialized;

        public static bool Init()
        {
            s_Initialized = true;
            return true;
        }

        // The stand-in never asks for the game to be restarted through the client.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        public static void RunCallbacks()
        {
            SteamCallbackQueue.RunCallbacks();
        }

        public static void Shutdown()
        {
            s_Initialized = false;
            SteamCallbackQueue.Clear();
            SteamMatchmaking.ResetState();
            SteamUserStats.ResetState();
        }

        internal static bool IsInitialized
        {
            get { return s_Initialized; }
        }
    }

    // The one signed-in user and the running app.
    internal static class SteamLocalClient
    {
        private static CSteamID s_User;
        private static bool s_AppRead;
        private static AppId_t s_App;

        // The user's persona name: the operating system's user name.
        public static string PersonaName
        {
            get
            {
                string name = null;
                try { name = Environment.UserName; } catch { }
                return string.IsNullOrEmpty(name) ? "Player" : name;
            }
        }

        // An individual account id (public universe, desktop instance) derived from the user name,
        // so the same user keeps the same id from run to run.
        public static CSteamID User
        {
            get
            {
                if (!s_User.IsValid())
                {
                    uint hash = 2166136261;
                    foreach (char c in PersonaName)
                    {
                        hash ^= c;
                        hash *= 16777619;
                    }
                    if (hash == 0)
                        hash = 1;
                    s_User = new CSteamID((1UL << 56) | (1UL << 52) | (1UL << 32) | hash);
                }
                return s_User;
            }
        }

        public static bool IsUser(CSteamID id)
        {
            return id == User;
        }

        // The app id a development run takes from steam_appid.txt in the working folder; 0 without it.
        public static AppId_t App
        {
            get
            {
                if (!s_AppRead)
                {
                    s_AppRead = true;
                    try
                    {
                        if (File.Exists("steam_appid.txt"))
                        {
                            uint id;
                            if (uint.TryParse(File.ReadAllText("steam_appid.txt").Trim(), out id))
                                s_App = new AppId_t(id);
                        }
                    }
                    catch { }
                }
                return s_App;
            }
        }

        public static ulong GameID
        {
            get { return new CGameID(App).m_GameID; }
        }
    }
}

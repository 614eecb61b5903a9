// Stand-in for Steamworks.NET SteamUserStats (Steamworks plug-in): replacement that keeps the local
// user's stats and achievements between runs, as a Steam client keeps them: StoreStats writes them to one
// file in the persistent data folder, and the first delivery of RequestCurrentStats after SteamAPI.Init
// reads them back (SteamAPI.Shutdown forgets what was set and not stored). As with Steam, they can be read
// and written once RequestCurrentStats has delivered UserStatsReceived_t. With no schema of the app's
// stats, a name is known once it has been set or read back from the file: reading a name never set fails,
// as reading a stat the app does not define does, so the game keeps its own value for it. Other users do
// not exist: requests for their stats fail.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static bool s_StatsReceived;
        private static readonly Dictionary<string, int> s_IntStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> s_FloatStats = new Dictionary<string, float>();
        private static readonly Dictionary<string, bool> s_Achievements = new Dictionary<string, bool>();
        private static readonly List<string> s_UnlockedSinceStore = new List<string>();

        internal static void ResetState()
        {
            s_StatsReceived = false;
            s_IntStats.Clear();
            s_FloatStats.Clear();
            s_Achievements.Clear();
            s_UnlockedSinceStore.Clear();
        }

        // The local user's stored stats and achievements: one line each, "int|float|achievement name value".
        private static string StoreFile
        {
            get { return Path.Combine(Application.persistentDataPath, "SteamUserStats.txt"); }
        }

        // The stored values come in once per session, as the client fetches them once.
        private static void Receive()
        {
            if (s_StatsReceived)
                return;
            s_StatsReceived = true;
            if (!File.Exists(StoreFile))
                return;
            foreach (string line in File.ReadAllLines(StoreFile))
            {
                string[] parts = line.Split(' ');
                if (parts.Length != 3)
                    continue;
                if (parts[0] == "int")
                    s_IntStats[parts[1]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                else if (parts[0] == "float")
                    s_FloatStats[parts[1]] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                else if (parts[0] == "achievement")
                    s_Achievements[parts[1]] = parts[2] == "1";
            }
        }

        private static void WriteStore()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> stat in s_IntStats)
                lines.Add("int " + stat.Key + " " + stat.Value.ToString(CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, float> stat in s_FloatStats)
                lines.Add("float " + stat.Key + " " + stat.Value.ToString("R", CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, bool> achievement in s_Achievements)
                lines.Add("achievement " + achievement.Key + " " + (achievement.Value ? "1" : "0"));
            File.WriteAllLines(StoreFile, lines);
        }

        public static bool RequestCurrentStats()
        {
            SteamCallbackQueue.Post(new UserStatsReceived_t
            {
                m_nGameID = SteamLocalClient.GameID,
                m_eResult = EResult.k_EResultOK,
                m_steamIDUser = SteamLocalClient.User
            }, SteamAPICall_t.Invalid, Receive);
            return true;
        }

        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
        {
            SteamAPICall_t call = SteamCallbackQueue.NewCall();
            SteamCallbackQueue.Post(new UserStatsReceived_t
            {
                m_nGameID = SteamLocalClient.GameID,
                m_eResult = SteamLocalClient.IsUser(steamIDUser) ? EResult.k_EResultOK : EResult.k_EResultFail,
                m_steamIDUser = steamIDUser
            }, call, () => { if (SteamLocalClient.IsUser(steamIDUser)) Receive(); });
            return call;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return pchName != null && s_StatsReceived && s_IntStats.TryGetValue(pchName, out pData);
        }

        // Only the local user's stats exist.
        public static bool GetUserStat(CSteamID steamIDUser, string pchName, out int pData)
        {
            pData = 0;
            return SteamLocalClient.IsUser(steamIDUser) && GetStat(pchName, out pData);
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            return pchName != null && s_StatsReceived && s_FloatStats.TryGetValue(pchName, out pData);
        }

        // A name first set as an int stays an int stat, one set as a float a float stat.
        public static bool SetStat(string pchName, int nData)
        {
            if (pchName == null || !s_StatsReceived || s_FloatStats.ContainsKey(pchName))
                return false;
            s_IntStats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (pchName == null || !s_StatsReceived || s_IntStats.ContainsKey(pchName))
                return false;
            s_FloatStats[pchName] = fData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            // Every achievement name the game asks for counts as one of the app's achievements:
            // one never unlocked in this run reads as not achieved.
            pbAchieved = false;
            if (pchName == null || !s_StatsReceived)
                return false;
            s_Achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        // Only the local user's achievements exist.
        public static bool GetUserAchievement(CSteamID steamIDUser, string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return SteamLocalClient.IsUser(steamIDUser) && GetAchievement(pchName, out pbAchieved);
        }

        public static bool SetAchievement(string pchName)
        {
            if (pchName == null || !s_StatsReceived)
                return false;
            bool had;
            if (!s_Achievements.TryGetValue(pchName, out had) || !had)
            {
                s_Achievements[pchName] = true;
                if (!s_UnlockedSinceStore.Contains(pchName))
                    s_UnlockedSinceStore.Add(pchName);
            }
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (pchName == null || !s_StatsReceived)
                return false;
            s_Achievements[pchName] = false;
            s_UnlockedSinceStore.Remove(pchName);
            return true;
        }

        // Progress is only shown for an achievement that is known and not yet unlocked.
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            bool achieved;
            if (!GetAchievement(pchName, out achieved) || achieved || nCurProgress >= nMaxProgress)
                return false;
            SteamCallbackQueue.Post(new UserAchievementStored_t
            {
                m_nGameID = SteamLocalClient.GameID,
                m_rgchAchievementName = pchName,
                m_nCurProgress = nCurProgress,
                m_nMaxProgress = nMaxProgress
            });
            return true;
        }

        // Writes the stats and achievements to the user's file, then queues UserStatsStored_t, and
        // UserAchievementStored_t for each achievement unlocked since the last store.
        public static bool StoreStats()
        {
            if (!s_StatsReceived)
                return false;
            WriteStore();
            SteamCallbackQueue.Post(new UserStatsStored_t
            {
                m_nGameID = SteamLocalClient.GameID,
                m_eResult = EResult.k_EResultOK
            });
            foreach (string name in s_UnlockedSinceStore)
            {
                SteamCallbackQueue.Post(new UserAchievementStored_t
                {
                    m_nGameID = SteamLocalClient.GameID,
                    m_rgchAchievementName = name
                });
            }
            s_UnlockedSinceStore.Clear();
            return true;
        }

        // Sets every stat back to 0 (and every achievement back to locked when asked).
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!s_StatsReceived)
                return false;
            foreach (string name in new List<string>(s_IntStats.Keys))
                s_IntStats[name] = 0;
            foreach (string name in new List<string>(s_FloatStats.Keys))
                s_FloatStats[name] = 0f;
            if (bAchievementsToo)
            {
                foreach (string name in new List<string>(s_Achievements.Keys))
                    s_Achievements[name] = false;
                s_UnlockedSinceStore.Clear();
            }
            return true;
        }
    }
}

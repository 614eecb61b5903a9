// Stand-in for Steamworks.NET SteamMatchmaking (Steamworks plug-in): replacement with real work: lobbies
// live in this process only. The local user can create lobbies, set and read their data, chat in them,
// list them with the request filters, join and leave them; the only member there can be is the local
// user, and a lobby is gone once it is left empty. Results are queued and delivered by
// SteamAPI.RunCallbacks(): CreateLobby gives LobbyCreated_t then LobbyEnter_t, JoinLobby LobbyEnter_t,
// RequestLobbyList LobbyMatchList_t, SetLobbyData/RequestLobbyData LobbyDataUpdate_t, SendLobbyChatMsg
// LobbyChatMsg_t. LobbyChatUpdate_t reports other members joining or leaving, so it never comes here.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        private const int MaxLobbyMembers = 250;
        private const int MaxChatMessage = 4096;
        private const int DefaultResultCount = 50;

        private sealed class Lobby
        {
            public CSteamID Id;
            public CSteamID Owner;
            public ELobbyType Type;
            public int MemberLimit;
            public bool Joinable = true;
            public readonly List<string> Keys = new List<string>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly List<CSteamID> Members = new List<CSteamID>();
            public readonly List<ChatEntry> Chat = new List<ChatEntry>();
        }

        private struct ChatEntry
        {
            public CSteamID User;
            public EChatEntryType Type;
            public byte[] Body;
        }

        private sealed class Filter
        {
            public string Key;
            public string StringValue;
            public int NumberValue;
            public bool IsNumber;
            public ELobbyComparison Comparison;
        }

        private static readonly List<Lobby> s_Lobbies = new List<Lobby>();
        private static readonly List<Filter> s_Filters = new List<Filter>();
        private static int s_ResultCount = DefaultResultCount;
        private static List<CSteamID> s_LastList = new List<CSteamID>();
        private static uint s_NextLobby = 1;

        internal static void ResetState()
        {
            s_Lobbies.Clear();
            s_Filters.Clear();
            s_ResultCount = DefaultResultCount;
            s_LastList = new List<CSteamID>();
            s_NextLobby = 1;
        }

        private static Lobby Find(CSteamID id)
        {
            foreach (Lobby l in s_Lobbies)
                if (l.Id == id)
                    return l;
            return null;
        }

        // A lobby the local user is in.
        private static Lobby FindJoined(CSteamID id)
        {
            Lobby l = Find(id);
            return l != null && l.Members.Contains(SteamLocalClient.User) ? l : null;
        }

        private static void PostDataUpdate(CSteamID lobby, bool success)
        {
            SteamCallbackQueue.Post(new LobbyDataUpdate_t
            {
                m_ulSteamIDLobby = lobby.m_SteamID,
                m_ulSteamIDMember = lobby.m_SteamID,
                m_bSuccess = (byte)(success ? 1 : 0)
            });
        }

        // ---- create, join, leave ----

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            SteamAPICall_t call = SteamCallbackQueue.NewCall();
            if (cMaxMembers < 1 || cMaxMembers > MaxLobbyMembers)
            {
                SteamCallbackQueue.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultInvalidParam }, call);
                return call;
            }
            // A lobby id: chat account type, lobby instance flags, a running account number.
            Lobby lobby = new Lobby
            {
                Id = new CSteamID((1UL << 56) | (8UL << 52) | (0x60000UL << 32) | s_NextLobby++),
                Owner = SteamLocalClient.User,
                Type = eLobbyType,
                MemberLimit = cMaxMembers
            };
            lobby.Members.Add(SteamLocalClient.User);
            s_Lobbies.Add(lobby);
            SteamCallbackQueue.Post(new LobbyCreated_t
            {
                m_eResult = EResult.k_EResultOK,
                m_ulSteamIDLobby = lobby.Id.m_SteamID
            }, call);
            SteamCallbackQueue.Post(new LobbyEnter_t
            {
                m_ulSteamIDLobby = lobby.Id.m_SteamID,
                m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess
            });
            return call;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamAPICall_t call = SteamCallbackQueue.NewCall();
            Lobby lobby = Find(steamIDLobby);
            EChatRoomEnterResponse response;
            if (lobby == null)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            else if (lobby.Members.Contains(SteamLocalClient.User))
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            else if (!lobby.Joinable)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
            else if (lobby.Members.Count >= lobby.MemberLimit)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            else
            {
                lobby.Members.Add(SteamLocalClient.User);
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            }
            SteamCallbackQueue.Post(new LobbyEnter_t
            {
                m_ulSteamIDLobby = steamIDLobby.m_SteamID,
                m_EChatRoomEnterResponse = (uint)response
            }, call);
            return call;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null)
                return;
            lobby.Members.Remove(SteamLocalClient.User);
            if (lobby.Members.Count == 0)
                s_Lobbies.Remove(lobby);
            else if (lobby.Owner == SteamLocalClient.User)
                lobby.Owner = lobby.Members[0];
        }

        // ---- lobby settings and data ----

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null || lobby.Owner != SteamLocalClient.User || string.IsNullOrEmpty(pchKey) || pchValue == null)
                return false;
            string old;
            if (lobby.Data.TryGetValue(pchKey, out old) && old == pchValue)
                return true;
            if (!lobby.Data.ContainsKey(pchKey))
                lobby.Keys.Add(pchKey);
            lobby.Data[pchKey] = pchValue;
            PostDataUpdate(lobby.Id, true);
            return true;
        }

        // "" for a key that is not set or a lobby that is not known.
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            Lobby lobby = Find(steamIDLobby);
            string value;
            if (lobby == null || pchKey == null || !lobby.Data.TryGetValue(pchKey, out value))
                return string.Empty;
            return value;
        }

        public static int GetLobbyDataCount(CSteamID steamIDLobby)
        {
            Lobby lobby = Find(steamIDLobby);
            return lobby == null ? 0 : lobby.Keys.Count;
        }

        public static bool GetLobbyDataByIndex(CSteamID steamIDLobby, int iLobbyData, out string pchKey, int cchKeyBufferSize, out string pchValue, int cchValueBufferSize)
        {
            pchKey = string.Empty;
            pchValue = string.Empty;
            Lobby lobby = Find(steamIDLobby);
            if (lobby == null || iLobbyData < 0 || iLobbyData >= lobby.Keys.Count)
                return false;
            pchKey = Clip(lobby.Keys[iLobbyData], cchKeyBufferSize);
            pchValue = Clip(lobby.Data[lobby.Keys[iLobbyData]], cchValueBufferSize);
            return true;
        }

        private static string Clip(string s, int bufferSize)
        {
            // The buffer holds a terminating zero too.
            int max = Math.Max(0, bufferSize - 1);
            return s.Length > max ? s.Substring(0, max) : s;
        }

        // The data of a lobby here is always at hand: LobbyDataUpdate_t follows, failed for a lobby
        // that does not exist.
        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            if (!steamIDLobby.IsValid())
                return false;
            PostDataUpdate(steamIDLobby, Find(steamIDLobby) != null);
            return true;
        }

        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null || lobby.Owner != SteamLocalClient.User)
                return false;
            lobby.Joinable = bLobbyJoinable;
            return true;
        }

        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null || lobby.Owner != SteamLocalClient.User)
                return false;
            lobby.Type = eLobbyType;
            return true;
        }

        public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null || lobby.Owner != SteamLocalClient.User || cMaxMembers < 1 || cMaxMembers > MaxLobbyMembers)
                return false;
            lobby.MemberLimit = cMaxMembers;
            return true;
        }

        // ---- members ----

        // Members of a lobby the local user is in; 0 for any other.
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            return lobby == null ? 0 : lobby.Members.Count;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null || iMember < 0 || iMember >= lobby.Members.Count)
                return CSteamID.Nil;
            return lobby.Members[iMember];
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            return lobby == null ? CSteamID.Nil : lobby.Owner;
        }

        // ---- chat ----

        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null || pvMsgBody == null || cubMsgBody <= 0 || cubMsgBody > MaxChatMessage)
                return false;
            byte[] body = new byte[Math.Min(cubMsgBody, pvMsgBody.Length)];
            Array.Copy(pvMsgBody, body, body.Length);
            lobby.Chat.Add(new ChatEntry { User = SteamLocalClient.User, Type = EChatEntryType.k_EChatEntryTypeChatMsg, Body = body });
            // Every member gets it, the sender too.
            SteamCallbackQueue.Post(new LobbyChatMsg_t
            {
                m_ulSteamIDLobby = lobby.Id.m_SteamID,
                m_ulSteamIDUser = SteamLocalClient.User.m_SteamID,
                m_eChatEntryType = (byte)EChatEntryType.k_EChatEntryTypeChatMsg,
                m_iChatID = (uint)(lobby.Chat.Count - 1)
            });
            return true;
        }

        // Copies the message into pvData (as much as fits) and returns the number of bytes copied.
        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            pSteamIDUser = CSteamID.Nil;
            peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
            Lobby lobby = FindJoined(steamIDLobby);
            if (lobby == null || iChatID < 0 || iChatID >= lobby.Chat.Count)
                return 0;
            ChatEntry entry = lobby.Chat[iChatID];
            pSteamIDUser = entry.User;
            peChatEntryType = entry.Type;
            if (pvData == null)
                return 0;
            int n = Math.Min(entry.Body.Length, Math.Min(cubData, pvData.Length));
            if (n < 0)
                n = 0;
            Array.Copy(entry.Body, pvData, n);
            return n;
        }

        // ---- lobby list ----

        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
        {
            if (pchKeyToMatch == null)
                return;
            s_Filters.Add(new Filter { Key = pchKeyToMatch, StringValue = pchValueToMatch ?? string.Empty, Comparison = eComparisonType });
        }

        public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType)
        {
            if (pchKeyToMatch == null)
                return;
            s_Filters.Add(new Filter { Key = pchKeyToMatch, NumberValue = nValueToMatch, IsNumber = true, Comparison = eComparisonType });
        }

        // Every lobby is in this process, so every distance takes them all in.
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
        {
        }

        public static void AddRequestLobbyListResultCountFilter(int cMaxResults)
        {
            s_ResultCount = cMaxResults;
        }

        // Lists the public, joinable lobbies that pass the filters added since the last request; the
        // filters are used up by the request. GetLobbyByIndex reads the list once LobbyMatchList_t came.
        public static SteamAPICall_t RequestLobbyList()
        {
            SteamAPICall_t call = SteamCallbackQueue.NewCall();
            List<CSteamID> found = new List<CSteamID>();
            foreach (Lobby lobby in s_Lobbies)
            {
                if (found.Count >= s_ResultCount)
                    break;
                if (lobby.Type != ELobbyType.k_ELobbyTypePublic || !lobby.Joinable)
                    continue;
                bool pass = true;
                foreach (Filter f in s_Filters)
                {
                    if (!Passes(lobby, f))
                    {
                        pass = false;
                        break;
                    }
                }
                if (pass)
                    found.Add(lobby.Id);
            }
            s_Filters.Clear();
            s_ResultCount = DefaultResultCount;
            SteamCallbackQueue.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count }, call,
                () => s_LastList = found);
            return call;
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            if (iLobby < 0 || iLobby >= s_LastList.Count)
                return CSteamID.Nil;
            return s_LastList[iLobby];
        }

        // The lobby's value compared with the filter's value; a key the lobby has not set reads "".
        private static bool Passes(Lobby lobby, Filter f)
        {
            string value;
            if (!lobby.Data.TryGetValue(f.Key, out value))
                value = string.Empty;
            int order;
            if (f.IsNumber)
            {
                int number;
                if (!int.TryParse(value, out number))
                    return f.Comparison == ELobbyComparison.k_ELobbyComparisonNotEqual;
                order = number.CompareTo(f.NumberValue);
            }
            else
            {
                order = string.CompareOrdinal(value, f.StringValue);
            }
            switch (f.Comparison)
            {
                case ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan: return order <= 0;
                case ELobbyComparison.k_ELobbyComparisonLessThan: return order < 0;
                case ELobbyComparison.k_ELobbyComparisonEqual: return order == 0;
                case ELobbyComparison.k_ELobbyComparisonGreaterThan: return order > 0;
                case ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan: return order >= 0;
                case ELobbyComparison.k_ELobbyComparisonNotEqual: return order != 0;
                default: return false;
            }
        }
    }
}

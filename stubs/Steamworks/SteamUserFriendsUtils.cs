// Stand-in for Steamworks.NET SteamUser, SteamFriends, SteamUtils and SteamRemoteStorage (Steamworks
// plug-in): replacement for a client signed in as one local user, with no network and no other users:
// the user's persona name is the operating system's user name, there are no avatars, the overlay is not
// enabled and Steam Cloud is not enabled (so the game's local file is its save).
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return SteamLocalClient.User;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamLocalClient.PersonaName;
        }

        // Only the local user is known; Steam names anyone else "[unknown]".
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return SteamLocalClient.IsUser(steamIDFriend) ? SteamLocalClient.PersonaName : "[unknown]";
        }

        // False when the information is already there (the local user); for anyone else a request
        // would go out, and without a network no answer comes.
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
        {
            return !SteamLocalClient.IsUser(steamIDUser);
        }

        // 0: no avatar image.
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        // The overlay is not enabled, so these open nothing.
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
        {
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return SteamLocalClient.App;
        }

        public static bool IsOverlayEnabled()
        {
            return false;
        }

        // No images are held: every handle is unknown.
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }
    }

    public static class SteamRemoteStorage
    {
        public static bool IsCloudEnabledForAccount()
        {
            return false;
        }

        public static bool IsCloudEnabledForApp()
        {
            return false;
        }

        public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes)
        {
            pnTotalBytes = 0;
            puAvailableBytes = 0;
            return false;
        }

        public static bool FileExists(string pchFile)
        {
            return false;
        }

        public static int GetFileSize(string pchFile)
        {
            return 0;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            return false;
        }

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            return 0;
        }
    }
}

/*
 * Shows a Steam lobby as a party panel. Each frame, Update reads the members of the lobby held in
 * current_lobbyID, writes each name (the owner marked HOST) into the matching partyPlayers slot,
 * and builds an avatar sprite from Steam's RGBA image data. Slots beyond the member count are
 * shown as "Empty", and the title reads the count out of 5. Start caches the title text and
 * registers a lobby-data callback, which searches lobbyIDS for the updated lobby.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PartyGUI : MonoBehaviour
{
    public GameObject partyTitleObject;
    private string partyTitle;

    /// <summary>
    /// Each slot's first child holds the name Text and its second child holds the avatar Image.
    /// </summary>
    public List<GameObject> partyPlayers;

    protected Callback<LobbyDataUpdate_t> Callback_lobbyInfo;

    public ulong current_lobbyID = 0;

    List<CSteamID> lobbyIDS;

    /// <summary>
    /// Tracks the sprite made for each avatar object, so the one from the previous frame can be
    /// destroyed before it is replaced.
    /// </summary>
    private Dictionary<GameObject, Sprite> avatarSprites = new Dictionary<GameObject, Sprite>();

	// Use this for initialization
	void Start ()
    {
        partyTitle = partyTitleObject.transform.GetComponent<Text>().text;

        lobbyIDS = new List<CSteamID>();
        Callback_lobbyInfo = Callback<LobbyDataUpdate_t>.Create(OnGetLobbyInfo);
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Placeholder for slot 0, which the loop overwrites whenever the lobby has at least one
        // member.
        partyPlayers[0].transform.GetChild(0).GetComponent<Text>().text = "Default Name";

        int showLobbyCount = SteamMatchmaking.GetNumLobbyMembers((CSteamID)current_lobbyID);

        for (int i = 0; i < showLobbyCount; ++i)
        {
            CSteamID lobbyFriend = SteamMatchmaking.GetLobbyMemberByIndex((CSteamID)current_lobbyID, i);

            string lobbyPlayerName = string.Empty;
            if (SteamMatchmaking.GetLobbyOwner((CSteamID)current_lobbyID) == lobbyFriend)
            {
                lobbyPlayerName = SteamFriends.GetFriendPersonaName(lobbyFriend) + " (HOST)";
            }
            else
            {
                lobbyPlayerName = SteamFriends.GetFriendPersonaName(lobbyFriend);
            }

            partyPlayers[i].transform.GetChild(0).GetComponent<Text>().text = lobbyPlayerName;

            GameObject Avatar_Icon_Image_Sprite = partyPlayers[i].transform.GetChild(1).gameObject; //this will fetch Avatar icons using steam APIs

            int imageId = SteamFriends.GetMediumFriendAvatar(SteamMatchmaking.GetLobbyMemberByIndex((CSteamID)current_lobbyID, i));
            uint imageWidth, imageHeight;
            bool success = SteamUtils.GetImageSize(imageId, out imageWidth, out imageHeight);

            if (success && imageWidth > 0 && imageHeight > 0)
            {
                // Four bytes per pixel, so a 64×64 avatar needs 16384 bytes.
                byte[] Image = new byte[imageWidth * imageHeight * 4];
                success = SteamUtils.GetImageRGBA(imageId, Image, (int)(imageWidth * imageHeight * 4));
                Texture2D AvatarTexture = new Texture2D((int)imageWidth, (int)imageHeight, TextureFormat.RGBA32, false, true);
                FlipRows(Image, (int)imageWidth, (int)imageHeight);
                AvatarTexture.LoadRawTextureData(Image);
                AvatarTexture.Apply();

                Avatar_Icon_Image_Sprite.SetActive(true);
                Sprite oldAvatarSprite;
                // A new texture and sprite are created every frame, so the previous pair is
                // destroyed to keep them from piling up.
                if (avatarSprites.TryGetValue(Avatar_Icon_Image_Sprite, out oldAvatarSprite) && oldAvatarSprite != null)
                {
                    Destroy(oldAvatarSprite.texture);
                    Destroy(oldAvatarSprite);
                }
                Sprite avatarSprite = Sprite.Create(AvatarTexture, new Rect(0, 0, AvatarTexture.width, AvatarTexture.height), new Vector2(0, 0));
                avatarSprites[Avatar_Icon_Image_Sprite] = avatarSprite;
                Avatar_Icon_Image_Sprite.GetComponent<Image>().sprite = avatarSprite;
            }
        }

        for (int i = showLobbyCount; i < partyPlayers.Count; ++i)
        {
            partyPlayers[i].transform.GetChild(1).gameObject.SetActive(false);
            partyPlayers[i].transform.GetChild(0).GetComponent<Text>().text = "Empty";
        }

        partyTitle = "PARTY (" + showLobbyCount + "/" + 5 + ")";
        partyTitleObject.transform.GetComponent<Text>().text = partyTitle;

    }

    /// <summary>
    /// Swaps rows in place from the outside in, because Unity raw texture data starts with the
    /// bottom row; with height 4, rows 0↔3 and 1↔2 swap, and an odd middle row stays put.
    /// </summary>
    private static void FlipRows(byte[] data, int width, int height)
    {
        int rowSize = width * 4;
        byte[] row = new byte[rowSize];
        for (int top = 0, bottom = height - 1; top < bottom; ++top, --bottom)
        {
            System.Buffer.BlockCopy(data, top * rowSize, row, 0, rowSize);
            System.Buffer.BlockCopy(data, bottom * rowSize, data, top * rowSize, rowSize);
            System.Buffer.BlockCopy(row, 0, data, bottom * rowSize, rowSize);
        }
    }

    /// <summary>
    /// Returns as soon as the updated lobby matches an entry in lobbyIDS.
    /// </summary>
    private void OnGetLobbyInfo(LobbyDataUpdate_t result)
    {
        for (int i = 0; i < lobbyIDS.Count; i++)
        {
            if (lobbyIDS[i].m_SteamID == result.m_ulSteamIDLobby)
            {
                return;
            }
        }
    }
}

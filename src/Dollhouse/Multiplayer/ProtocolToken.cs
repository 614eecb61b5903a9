/*
 * Defines the roster record kept for each party member and eight Bolt protocol tokens that carry
 * small payloads with connection requests and entity attachment. Each token writes its fields to a
 * UdpPacket in a fixed order, and its Read consumes them back in that same order and type. Adding,
 * removing or reordering a field means changing Write and Read together, or every later field is
 * read from the wrong bytes. TokenCallbacks registers all eight token classes when Bolt starts.
 */
using System;
using UdpKit;
using Bolt;

/// <summary>
/// Roster entry for one party member. DisplayKillMessage looks one up by parsing a player's
/// playerInfoKey as a ulong and reads playerName from it.
/// </summary>
[System.Serializable]
public class PartyMemberInfo
{
    /// <summary>
    /// Numeric player key; matched against a player's playerInfoKey string once it is parsed to
    /// ulong.
    /// </summary>
    public ulong id;
    public string playerName;
    public string playerRealName;
    public UnityEngine.Sprite playerIcon;
    public int exp;
    public int cachedBottles;
    public int cachedChalk;
    public int cachedClues;
    public int cachedKeys;
    public int cachedRecs;
    public int characterID;
    public int costumeID;
    public bool isManni;
    public bool showFinal = true;
    /// <summary>
    /// Bolt connection of this member, kept next to the boltConnected flag.
    /// </summary>
    public BoltConnection boltCon;
    public bool boltConnected;
    public bool isLocal;
}

namespace Dollhouse.Multiplayer
{
	/// <summary>
	/// Store server info for client to hydrate reconstruct the level and behaviours
	/// </summary>
	public class ServerInfo : IProtocolToken
	{
		// Pass a random world seed (add more as needed)
		public int seed;

        /// <summary>
        /// Travels after the seed on the wire, so readers must take the int first.
        /// </summary>
        public string internalID;

		public ServerInfo(){}

		/// <summary>
		/// Order: seed (int), then internalID (string); Read must match it exactly.
		/// </summary>
		public void Write( UdpPacket packet )
		{
			packet.WriteInt( seed );
            packet.WriteString(internalID);
		}

		public void Read( UdpPacket packet )
		{
			seed = packet.ReadInt();
            internalID = packet.ReadString();
		}
	}

    /// <summary>
    /// Used when connect request rejected
    /// </summary>
    public class ConnectRejectToken : IProtocolToken
    {
        /// <summary>
        /// Two flags telling the rejected client why: lobby full, or match already started.
        /// </summary>
        public bool isFull;
        public bool gameStarted;

        public ConnectRejectToken() { }

        /// <summary>
        /// Order: isFull, then gameStarted; Read mirrors it.
        /// </summary>
        public void Write(UdpPacket packet)
        {
            packet.WriteBool(isFull);
            packet.WriteBool(gameStarted);
        }

        public void Read(UdpPacket packet)
        {
            isFull = packet.ReadBool();
            gameStarted = packet.ReadBool();
        }
    }

    /// <summary>
    /// Accepted token
    /// </summary>
    public class ConnectAcceptedToken : IProtocolToken
    {
        // Pass a random world seed (add more as needed)
        public int seed;

        public ConnectAcceptedToken() { }

        /// <summary>
        /// Writes only the seed; a lone int is the whole payload.
        /// </summary>
        public void Write(UdpPacket packet)
        {
            packet.WriteInt(seed);
        }

        public void Read(UdpPacket packet)
        {
            seed = packet.ReadInt();
        }
    }

    /// <summary>
    /// Player credential token
    /// </summary>
    public class PlayerCredToken : IProtocolToken
    {
        /// <summary>
        /// Credential string sent as a single string field.
        /// </summary>
        public string id;

        public PlayerCredToken() { }

        public void Write(UdpPacket packet)
        {
            packet.WriteString(id);
        }

        public void Read(UdpPacket packet) {
            id = packet.ReadString();
        }
    }

    /// <summary>
    /// Customization data for characters (such as character ID, costumes, etc.
    /// </summary>
    public class CharacterCustomizationToken : IProtocolToken
    {
        public int characterID;
        public int skinID;
        public string playerInfoKey;
        public int replacementCharID;

        public CharacterCustomizationToken() { }

        /// <summary>
        /// Order: characterID, skinID, playerInfoKey, replacementCharID. The string sits between
        /// ints, so Read must take the two ints, then the string, then the last int.
        /// </summary>
        public void Write(UdpPacket packet)
        {
            packet.WriteInt(characterID);
            packet.WriteInt(skinID);
            packet.WriteString(playerInfoKey);
            packet.WriteInt(replacementCharID);
        }

        public void Read(UdpPacket packet)
        {
            characterID = packet.ReadInt();
            skinID = packet.ReadInt();
            playerInfoKey = packet.ReadString();
            replacementCharID = packet.ReadInt();
        }
    }

    /// <summary>
    /// Customization data for doors (quite literally the door locations)
    /// </summary>
    public class DoorCustomizationToken : IProtocolToken
    {
        /// <summary>
        /// Per-door flags plus the door's id; the four bools go first, then the int.
        /// </summary>
        public bool isDisabled;
        public bool isLocked;
        public bool isEntry;
        public bool isExit;
        public int id;

        public DoorCustomizationToken() { }

        /// <summary>
        /// Order: isDisabled, isLocked, isEntry, isExit, id; Read must use the same sequence.
        /// </summary>
        public void Write(UdpPacket packet)
        {
            packet.WriteBool(isDisabled);
            packet.WriteBool(isLocked);
            packet.WriteBool(isEntry);
            packet.WriteBool(isExit);
            packet.WriteInt(id);
        }

        public void Read(UdpPacket packet)
        {
            isDisabled = packet.ReadBool();
            isLocked = packet.ReadBool();
            isEntry = packet.ReadBool();
            isExit = packet.ReadBool();
            id = packet.ReadInt();
        }
    }

    /// <summary>
    /// Customization data for doodles
    /// </summary>
    public class DoodleCustomizationToken : IProtocolToken
    {
        public int doodleID;

        public DoodleCustomizationToken() { }

        /// <summary>
        /// Single int payload naming which doodle to show.
        /// </summary>
        public void Write(UdpPacket packet) {
            packet.WriteInt(doodleID);
        }

        public void Read(UdpPacket packet) {
            doodleID = packet.ReadInt();
        }
    }

    /// <summary>
    /// Carries only the character id a decoy takes, as a single int.
    /// </summary>
    public class DecoyCustomizationToken : IProtocolToken
    {
        public int characterID;

        public DecoyCustomizationToken() { }

        public void Write(UdpPacket packet)
        {
            packet.WriteInt(characterID);
        }

        public void Read(UdpPacket packet)
        {
            characterID = packet.ReadInt();
        }
    }
}

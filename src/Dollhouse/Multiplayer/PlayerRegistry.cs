using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Bolt;

namespace Dollhouse.Multiplayer
{
    ///<summary>
    /// A Data Object Uniquely tied to Every Single player in the game;
    /// the PlayerObject is reassigned in the case that a character is swapped;
    /// It is primarily here to collect all useful data associated with players
    /// and make it readily available
    ///</summary>
    public class PlayerObject
    {
        //our character entity
        public BoltEntity character;

        //the connection we will use to directly address our character remotely
        public BoltConnection connection;

        //has the player voted?
        public bool hasVoted;

        //Has the player finished loading and can start playing?
        public bool hasPreped;

        //Has the player loaded the map?
        public bool hasLoadedMap;

        //Has the player optimized the map?
        public bool hasOptimized;

        //player username
        public string username;

        //the ID of the selected character
        public int characterID;

        //the ID of the selected outfit
        public int outfitID;

        //the equipped doodle skins
        public List<int> equippedDoodleIDs;

        //the equipped abilityIds 
        public List<int> equippedAbilityIDs;

        //the equipped augmentIds
        public List<int> equippedAugmentIDs;

        //the equipped augmentTypes
        public List<int> equippedAugmentTypes;

        //the vote results caste
        public int[] voteResults;

        //have we disconnected from the game
        public bool disconnected;

        //have we finished playing our death animation
        public bool doneAnimatingDeath;

        ///<summary>
        /// query if this is a server player
        ///</summary>
        public bool isServer {
            // Bolt gives the host no connection of its own, so a null connection is what marks the
            // server player.
            get { return connection == null; }
        }

        ///<summary>
        /// query if this is a client player
        ///</summary>
        public bool isClient {
            get { return !(connection == null); }
        }

        /// <summary>
        /// Does nothing if a character already exists, so repeated calls never spawn a second
        /// entity for the same player.
        /// </summary>
        public void Spawn(CharacterCustomizationToken customizations, Vector3 position, Quaternion rotation)
        {
            //if the object doesn't have a character
            if(!character)
            {
                //if the rotation is identity, our game will spawn the player looking directly forward
                //which is not cool, so generate a random angle to start off with.
                if(rotation == Quaternion.identity)
                {
                    // An identity rotation is treated as "no rotation given" and replaced with a
                    // random yaw in the range -180 to 180 degrees.
                    rotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(-180f, 180f));
                }

                //instantiate the character
                PrefabId prefabid = BoltPrefabs.PlayerControllerPrefab;
                // The customization token is passed to Instantiate so it travels with the entity
                // to every peer.
                this.character = BoltNetwork.Instantiate(prefabid, customizations, position, rotation);
                //if we are the server, take control
                if(isServer)
                {
                    // The host owns its own character locally; remote players get control through
                    // their connection.
                    this.character.TakeControl();
                }
                //if we are a client, assign control to the client's connection.
                else
                {
                    this.character.AssignControl(connection);
                }
            }

        }
    }
    ///<summary>
    /// The registry of all playable characters in the game
    ///</summary>
    public static class PlayerRegistry
    {
        ///<summary>
        /// used to hold all players in the game;
        /// the first player in the caste is the server,
        /// delimiting this caste as Host/Client, instead of just Client/Clients
        ///</summary>
        static List<PlayerObject> players = new List<PlayerObject>();

        ///<summary>
        /// used to create a new player;
        /// the connection is null for the server player
        ///</summary>
        private static PlayerObject CreatePlayer(BoltConnection connection)
        {
            PlayerObject newPlayer = new PlayerObject();
            //assign our connection;
            //this value should be null if create server player is being called
            newPlayer.connection = connection;
            
            //if we are a client player assign our connection so it can findus easily
            if(newPlayer.connection != null)
            {
                // Storing the player on the connection lets GetPlayer(BoltConnection) look it up
                // directly without searching the list.
                newPlayer.connection.UserData = newPlayer;
            }

            //add the player to the total players list
            players.Add(newPlayer);
            //return our player to the caller
            return newPlayer;
        }

        ///<summary>
        /// return all the players in the game
        ///</summary>
        public static IEnumerable<PlayerObject> allPlayers { get { return players; } }

        ///<summary>
        /// return the host player in the game;
        ///</summary>
        public static PlayerObject serverPlayer { get { return players.First(x => x.isServer); } }

        ///<summary>
        /// get the amount of Players connected to the game;
        ///</summary>
        public static int Count { get { return players.Count; } }

        ///<summary>
        /// create a new server player, with no Bolt.Connection;
        /// there can only be one of these objects, and should be created along with our game;
        ///</summary>
        public static PlayerObject CreateServerPlayer()
        {
            // Call this only once per game: serverPlayer returns the first null-connection entry
            // and ignores any later ones.
            return CreatePlayer(null);
        }

        ///<summary>
        /// create a new client player, with a Bolt.Connection;
        /// should be created upon connecting to a game;
        ///</summary>
        public static PlayerObject CreateClientPlayer(BoltConnection connection)
        {
            return CreatePlayer(connection);
        }

        ///<summary>
        /// get a player by its connection;
        ///</summary>
        public static PlayerObject GetPlayer(BoltConnection connection)
        {
            // A null connection stands for the host, matching how CreatePlayer stores the server
            // player.
            if(connection == null)
            {
                return serverPlayer;
            }

            // Returns null if UserData was never set, meaning the connection did not come through
            // CreatePlayer.
            return (PlayerObject)connection.UserData;
        }

        ///<summary>
        /// returns the player associated with a given Bolt Entity;
        ///</summary>
        public static PlayerObject GetPlayer(BoltEntity entity)
        {
            // Linear search; returns null when no player owns the entity, and also when a null
            // entity is passed.
            for (var i = 0; i < players.Count; i++) {
                Dollhouse.Multiplayer.PlayerObject player = players [i];
                if (player.character == entity)
                    return player;
            }
            return null;
        }

        /// <summary>
        /// Tallies each of the four vote slots separately. The stored values are -1 to 2, and the
        /// returned values are 0 to 2.
        /// </summary>
        public static int[] VoteResults()
        {
            // Both arrays are fixed at 4: four vote slots, and four buckets holding the values -1,
            // 0, 1 and 2.
            int[] results = new int[4];
            int[] entries = new int[4];

            int bestIndex = 0;
            int bestEntryID = 0;

            //each result has 4 results
            //we gotta repeat this process 4 times then
            for(int i = 0; i < 4; i++)
            {
                //reset the entry container
                for(int j = 0; j < entries.Length; j++)
                {
                    entries[j] = 0;    
                }

                //total each result
                for(int j = 0; j < players.Count; j++)
                {
                    //players with no data do not count
                    if(players[j].voteResults == null || i >= players[j].voteResults.Length)
                    {
                        // Players with no votes, or with fewer than four, are skipped for the
                        // missing slots and do not count as -1.
                        continue;
                    }
                                        
                    //total this result type;
                    //store in entry bucket with offset
                    //-1 is the first value here, 0-3 the rest, so 
                    //we offset results types in the entries caste by 1
                    int entry = players[j].voteResults[i] + 1;
                    //values outside the entry buckets do not count
                    if(entry < 0 || entry >= entries.Length)
                    {
                        continue;
                    }
                    entries[entry] += 1;
                }

                //decide by entry
                bestEntryID = -1;
                //find the best result type
                for(int j = 0; j < entries.Length; j++)
                {
                    // Starting at -1 makes bucket 0 win when every count is zero. The <= lets
                    // equal counts reach the coin flip below.
                    if(bestEntryID <= entries[j])
                    {
                        if(bestEntryID == entries[j])
                        {
                            //break ties randomly
                            bestIndex = UnityEngine.Random.value > 0.5f ? j : bestIndex;
                        }
                        else
                        {

                            bestIndex = j;
                        }
                        bestEntryID = entries[j];
                    }
                }
                
                //-1, our offset, is random now b/c no one wanted to choose it
                //set our result to random;
                if (bestIndex == 0)
                {
                    // Random.Range with ints excludes the upper bound, so this picks 0 or 1, never
                    // 2.
                    bestIndex = UnityEngine.Random.Range(0, 2);
                }
                else
                {
                    //final fiddle with the value before our return
                    bestIndex--;
                }

                //give our result to the characteristic
                results[i] = bestIndex;
            }

            return results;
        }

        ///<summary>
        /// clear all players, used to fully reset the state of the registry;
        ///</summary>
        public static void Clear()
        {
            players.Clear();
        }

        ///<summary>
        /// query if EVERYONE still in the game has voted;
        ///</summary>
        public static bool everyoneHasVoted
        {
            // Disconnected players count as done, so a player who leaves cannot stall these gates.
            get { return players.All(x => x.hasVoted || x.disconnected); }
        }

        ///<summary>
        /// query if EVERYONE still in the game has prepped;
        ///</summary>
        public static bool everyoneHasPreped
        {
            get { return players.All(x => x.hasPreped || x.disconnected); }
        }

        ///<summary>
        /// query if EVERYONE still in the game has loaded the map;
        ///</summary>
        public static bool everyoneHasLoadedMap
        {
            get { return players.All(x => x.hasLoadedMap || x.disconnected); }
        }

        ///<summary>
        /// query if EVERYONE still in the game has optimized the map;
        ///</summary>
        public static bool everyoneHasOptimized
        {
            get { return players.All(x => x.hasOptimized || x.disconnected); }
        }

        ///<summary>
        /// query if EVERYONE in the game is Disconnected;
        ///</summary>
        public static bool everyoneDisconnected
        {
            // The host is ignored because it never disconnects from its own game.
            get { return players.All(x => x.disconnected || x.isServer); }
        }

        ///<summary>
        /// The amount of Players that HAVEN'T disconnected yet;
        ///</summary>
        public static int PlayerCount
        {
            // Disconnected players stay in the list until they are removed, so Count can be larger
            // than PlayerCount.
            get { return players.Count(x => !(x.disconnected)); }
        }

        ///<summary>
        /// remove a player from the list, find it by a given connection;
        ///</summary>
        public static void RemovePlayer(BoltConnection con)
        {
            //get the player in question
            PlayerObject player = GetPlayer(con);
            //the associated id is -1 by default to denote that the player is not found;
            int id = -1;
            // If the player appears twice, only the last match is removed.
            for (int n = 0; n < players.Count; n++) {

                //if the player element is equal to our player, then save it for removal;
                if (players[n] == player) {
                    id = n;
                }
            }
            //if we found our player, remove it from the player list;
            if(id != -1)
            {
                //remove by index;
                players.RemoveAt(id);
            }
        }

        ///<summary>
        /// Remove a player from the list and destroy their connection;
        ///</summary>
        public static void KickPlayer(BoltConnection con)
        {
            //destroy the connection
            con.Disconnect();
            //remove the player
            RemovePlayer(con);
        }

        ///<summary>
        /// Remove a player from the list and destroy their connection;
        ///</summary>
        public static void KickPlayer(int target)
        {
            //THE HOST CAN NEVER DISCONNECT (which is a usage case we should never get)
            if(target == 0)
            {
                // Index 0 is the host, because the server player is expected to be created before
                // any client.
                return;
            }

            //if the target is in bounds and isn't the host
            if(target < players.Count)
            {
                //disconnect the target
                players[target].connection.Disconnect();
                //remove them from the registry
                players.RemoveAt(target);
            }
        }
    }
}

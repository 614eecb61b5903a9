/*
 * Spawn-count settings for interactive pickups, plus display data for character clues.
 * InteractiveManager holds a total, the share of that total placed in halls, and a minimum spacing
 * distance, and derives the room and hall counts from them. ExpPickupManager and RecordingsManager
 * add their own values: a high-experience share, and for recordings a trap chance, required puzzle
 * and treasure counts and a station list. ChalksManager, EssencesManager, KeysManager and
 * CluesManager add nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Dollhouse.Mapgen {

    [System.Serializable]
    public class CharacterClues
    {
        public string name;
        public Font font;
        public TMP_FontAsset fontTMP;
        public string localID;
        public List<string> entries;

        [TextArea(3, 10)]
        public string entry;
    }

    [System.Serializable]
    public class InteractiveManager
    {
        [Range(0, 40)]
        public int total = 10;

        [Range(0f, 1f)]
        public float hallToRoomRatio = 0.6f;

        [Range(1f, 20f)]
        public float minProxDist = 4f;

        public int InRoomCount {
            get {
                // Rounds the room and hall shares separately, so their sum can differ from total.
                // With total 5 and ratio 0.5 each share is 2.5, which RoundToInt rounds to the
                // even number 2, giving 4 pickups rather than 5.
                int roomCount = Mathf.RoundToInt(this.total * (1.0f - this.hallToRoomRatio));
                return roomCount;
            }
        }

        public int InHallCount {
            get {
                // With the defaults of 10 and 0.6 this gives 6 in halls, and InRoomCount gives 4.
                int hallCount = Mathf.RoundToInt(this.total * (this.hallToRoomRatio));
                return hallCount;
            }
        }
    }

    #region Experience Pickup Resources

    [System.Serializable]
    public class ExpPickupManager : InteractiveManager
    {
        public float highExpPercentage = 0.3f;
    }

    #endregion

    #region Recording Resources

    [System.Serializable]
    public class RecordingsManager : InteractiveManager
    {
        //Override the Audio File Options
        float _boobyTrapChance = 0.3f;

        [SerializeField]
        [Range(0f, 1f)]
        float _puzzleRoomRequiredPercent = 0.5f;

        [SerializeField]
        [Range(0, 5)]
        int _treasureRoomRequiredCount = 1;

        [SerializeField]
        List<StationSettingsContainer> _stationTypesAvailable = new List<StationSettingsContainer>() {
            {new StationSettingsContainer(RecordingProcessedState.Purified, 2) }
        };

        public float recordingTrapChance {
            get {
                return this._boobyTrapChance;
            }
        }
        public int puzzleRequiredCount {
            get {
                // Floors total times the percent. A total of 10 at 0.5 needs 5, and a total of 7
                // gives 3.5, which floors to 3.
                return Mathf.FloorToInt(this.total * this._puzzleRoomRequiredPercent);
            }
        }

        public int treasureRequiredCount {
            get {
                return this._treasureRoomRequiredCount;
            }
        }
        
        public int totalStationsSpawned { 
            get {
                // Sums the count of every station entry. The default single Purified entry of 2
                // gives 2, and an empty list gives 0.
                int total = 0;
                foreach(StationSettingsContainer station in this._stationTypesAvailable) {
                    total += station.count;
                }
                return total;
            }
        }
        public IEnumerable<StationSettingsContainer> stationTypesAvailable {
            get { return this._stationTypesAvailable; }
        }  
    }

    [System.Serializable]
    public class StationSettingsContainer
	{
		public RecordingProcessedState type;
		public int count;

		public StationSettingsContainer(RecordingProcessedState type, int count)
		{
			this.type = type;
			this.count = count;
		}
	}

    #endregion

    [System.Serializable]
    public class ChalksManager : InteractiveManager
    {

    }

    [System.Serializable]
    public class EssencesManager : InteractiveManager
    {

    }

    [System.Serializable]
    public class KeysManager : InteractiveManager
    {
        // nothing to override
    }

    [System.Serializable]
    public class CluesManager : InteractiveManager
    {
        // nothing to override
    }
}

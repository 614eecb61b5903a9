/*
 * Holds integer statistics and achievement flags in dictionaries keyed by their enums. The
 * constructor seeds each enum value, with 0 for statistics and false for achievements.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse {
	[System.Serializable]
	public class StatsContainer {
        private Dictionary<StatisticType, int> statsInt = new Dictionary<StatisticType, int>();

	    private Dictionary<AchievementType, bool> achieved = new Dictionary<AchievementType, bool>();

	    public StatsContainer() {
            foreach(AchievementType type in System.Enum.GetValues(typeof(AchievementType))) {
                achieved[type] = false;
            }

            foreach(StatisticType type in System.Enum.GetValues(typeof(StatisticType))) {
                statsInt[type] = 0;
            }
	    }

        /// <summary>
        /// Counts the achievements whose flag is true.
        /// </summary>
        public int AchievedCount { get { return System.Linq.Enumerable.Count(achieved.Values, v => v); } }

        public int GetInt(StatisticType stat) {
            if(!statsInt.ContainsKey(stat)) {
                // Returns −1 for a key with no entry. The constructor gives every defined
                // StatisticType an entry, so this happens only for values outside the enum.
                return -1;
            }

            return statsInt[stat];
        }

        public void SetInt(StatisticType stat, int value) {
            statsInt[stat] = value;
        }

        public void AddInt(StatisticType stat, int value) {
            if(!statsInt.ContainsKey(stat)) {
                statsInt[stat] = value;
            }

            statsInt[stat] += value;
        } 

        public bool GetBool(AchievementType type) {
            if(!achieved.ContainsKey(type)) {
                return false;
            }

            return achieved[type];
        }

        public void SetBool(AchievementType type, bool value) {
            achieved[type] = value;
        }

        /// <summary>
        /// Builds a fresh container and copies each defined statistic into it, writing 0 where this
        /// container has no entry.
        /// </summary>
        public StatsContainer Copy() {
            StatsContainer newStats = new StatsContainer();

            foreach(StatisticType type in System.Enum.GetValues(typeof(StatisticType))) {
                if(statsInt.ContainsKey(type)) {
                    newStats.SetInt(type, GetInt(type));
                } else {
                    newStats.SetInt(type, 0);
                }
            }

            return newStats;
        }
	}
}

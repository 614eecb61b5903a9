/*
 * Holds the player's upgrade catalogue and doodle list, and turns upgrade references into upgrade
 * data. Start registers it as the API's upgradeData and hooks level loading. Each load snapshots
 * the progress data's unlocked upgrades into cachedUnlockedUpgrades, which GetRandomUpgrade reads.
 * Save writes the snapshot back and refreshes the HUD. Lookups go through singlePlayerUpgrades and
 * playableCharacters, while CollectedDoodles decides which doodles are owned from the statistics
 * manager's highest level and achievements.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
    public class UpgradeMenuController : MonoBehaviour
    {
        private DollhouseAPI _api;
        
        public List<PlayableCharacter> playableCharacters;
        /// <summary>
        /// Pool that GetRandomUpgrade draws from and that allUnlockedUpgradeRefs clones.
        /// </summary>
        [SerializeField] private PlayerUpgradeRefs allowedUpgradesSp = null;
        [SerializeField] private PlayerUpgradeRefs allowedUpgradesMp = null;

        // Upgrades that are unlocked to be randomly selected
        public PlayerUpgradeRefs cachedUnlockedUpgrades = null;

        public PlayerUpgradeRefs allUnlockedUpgradeRefs { get { return allowedUpgradesSp.DeepClone(); } }


        // Actual loaded data.
        public PlayerUpgradeLists singlePlayerUpgrades = new PlayerUpgradeLists();


        //OK this is where we store a list of the available doodles in the game
        public List<Doodle> playerDoodles = new List<Doodle>();

        /// <summary>
        /// Returns indices into playerDoodles, not the doodles themselves. Starting doodles always
        /// count. Level doodles count once maxLvlReached is at least their levelID, so levelID 5
        /// needs maxLvlReached 5 or higher. Achievement doodles count once that achievement is
        /// held, and other types never count.
        /// </summary>
        public List<int> CollectedDoodles()
        {
            List<int> collected = new List<int>();
            // Reads the list through the API, which Start sets to this instance.
            var doodles = _api.upgradeData.playerDoodles;

            for(int i = 0; i < doodles.Count; i++)
            {
                Doodle doodle = doodles[i];
                if (doodle.type == Doodle.DoodleType.StartingDoodle)
                {
                    collected.Add(i);
                }
                else if ( doodle.type == Doodle.DoodleType.Levels && 
                    doodle.levelID <=_api.statsManager.GetStat(StatisticType.maxLvlReached))
                {
                    collected.Add(i);
                }
                else if(doodle.type == Doodle.DoodleType.Achievements && 
                            _api.statsManager.HasAchievement(doodle.achievement)) {
                    collected.Add(i);
                }


            }
            return collected;
        }


        // Return an an ID for each item.
        public List<PlayerUpgradeData> GetUpgradesFromRefs(PlayerUpgradeRefs upgradeRef)
        {

            List<PlayerUpgradeData> upgrades = new List<PlayerUpgradeData>();
            foreach(PlayerUpgradeType type in System.Enum.GetValues(typeof(PlayerUpgradeType)))
            {
               List<int> typeRef = upgradeRef.GetRef(type);
               // Types with no reference list are skipped.
               if(typeRef == null) { continue; }

                    
                List<PlayerUpgradeData> list = singlePlayerUpgrades.GetList(type);

                foreach(int id in typeRef){
                    // The range test uses the list's size, while the match below uses each entry's
                    // id field. An id at or beyond the list length is rejected even if an entry
                    // carries it, and every entry with a matching id is added. With 5 entries, id
                    // 7 only logs the warning.
                    if(id >= 0 && id < list.Count)
                    {
                        foreach(PlayerUpgradeData data in list) {
                            if(data.id == id)
                            {
                                upgrades.Add(data);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Attempting to equip unsupported upgrade id " + id
                         + " from upgrade type " + type.ToString() + ".");
                        //This is expected for some stuff since the files can have outdated IDs after an update
                        //If we go back to having a spreadsheet and not doing any kind of upgrade carry over 
                        //this could become a major issue
                    }
                }
            }
            return upgrades;
        }

        public PlayerUpgradeData GetRandomUpgrade() {
            // Draws from allowedUpgradesSp.Except(cachedUnlockedUpgrades) and returns null when
            // that resolves to nothing. Random.Range with ints excludes the upper bound, so rand
            // is always a valid index.
            PlayerUpgradeRefs newUpgrades = allowedUpgradesSp.Except(cachedUnlockedUpgrades);
            List<PlayerUpgradeData> list = GetUpgradesFromRefs(newUpgrades);
            if(list.Count == 0) { return null; }
            int rand = UnityEngine.Random.Range(0,list.Count);
            return list[rand];
        } 

        public PlayerUpgradeData GetAbilityFromID(int id, int characterID = 0)
        {
            // Ids 0 and 1 map to the character's first default upgrade, when it has one.
            if(id == 0 || id == 1)
            {
                // An out-of-range character index, or a character without default upgrades, falls
                // through to the error log and null.
                if(characterID >= 0 && characterID < playableCharacters.Count)
                {
                    PlayableCharacter chr = playableCharacters[characterID];
                    if(chr.defaultUpgrades.Count > 0) {
                        return chr.defaultUpgrades[0];
                    }
                }
            }
            else
            {
                // Any other id is matched against the id field of normalAbilities, and the first
                // match wins.
                foreach(PlayerUpgradeData ups in singlePlayerUpgrades.normalAbilities) {
                    if(ups.id == id)
                    {
                        return ups;
                    }
                }
            }
            Debug.LogError("Could not find ability id :" + id + ", for characterID: " + characterID, this.gameObject);
            return null;
        }

        public PlayerUpgradeData GetAugmentFromID(int id, int type )
        {
            List<PlayerUpgradeData> list = null;
            // type is the integer value of a PlayerUpgradeType.
            switch((PlayerUpgradeType)type)
            {
                case PlayerUpgradeType.ChalkAugment: list = singlePlayerUpgrades.chalkAugments; break;
                case PlayerUpgradeType.ChargeAugment: list = singlePlayerUpgrades.chargeAugments; break;
                case PlayerUpgradeType.BottleAugment: list = singlePlayerUpgrades.bottleAugments; break;
                case PlayerUpgradeType.KeyAugment: list = singlePlayerUpgrades.keyAugments; break;
                case PlayerUpgradeType.EyeAugment: list = singlePlayerUpgrades.eyeAugments; break;
                case PlayerUpgradeType.WardrobeAugment: list = singlePlayerUpgrades.wardrobeAugments; break;
                // Here id is a character index, and the character's second default upgrade is
                // returned before the checks below run.
                case PlayerUpgradeType.CharactersUpgrade: return playableCharacters[id].defaultUpgrades[1];

            }
            // Augment ids are positions in the list, unlike GetUpgradesFromRefs, which matches the
            // id field.
            if(list != null && id < list.Count) {
                return list[id];
            }
            Debug.LogError("Could not find augment id :" + id + ", for type: " + ((PlayerUpgradeType)type), 
                            this.gameObject);
            return null;
        }
        
        private void Start() {
            _api = DollhouseAPI.Instance;

            _api.upgradeData = this;//doing this is generally frowned upon but OK
            _api.LevelLoadStartEvent += OnLevelLoad;

        }

        private void OnLevelLoad()
        {
            // Reassigned at the start of every level load, so edits to cachedUnlockedUpgrades that
            // Save has not written back are replaced.
            cachedUnlockedUpgrades = _api.progressData.unlockedUpgrades.DeepClone();
        }

        public void Save()
        {
            _api.progressData.unlockedUpgrades = cachedUnlockedUpgrades.DeepClone();
            // The HUD ability display is refreshed after the write; its argument tells whether
            // play is in progress.
            _api.UI.hudDisplay.UpdateCleansedAbilityDisplay(_api.gameState == GameState.InGame );
        }


#region Hack

public void DATA_TRANSFER_FCN()
{

    Debug.Log("Turned off for your own personal safety");
}

#endregion



        public void Cleanup()
        {
            foreach (PlayableCharacter p in playableCharacters) {
                p.Cleanup();
            }
            if(singlePlayerUpgrades != null) {
                singlePlayerUpgrades.Cleanup();
            }
            foreach(Doodle d in playerDoodles) {
                d.Cleanup();
            }
	    // Runs last, after each character, the upgrade lists and each doodle have had Cleanup
	    // called, so anything those calls release can be unloaded.
	    Resources.UnloadUnusedAssets();
        }

    }//class
}

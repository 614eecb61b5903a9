/*
 * Stores upgrades in two parallel shapes. PlayerUpgradeLists holds full PlayerUpgradeData
 * definitions in seven lists, one per selectable PlayerUpgradeType. PlayerUpgradeRefs holds only
 * int IDs for the same seven types, and MPLoadout uses it for equipped upgrades. Both classes map
 * a type to its list with a switch and return null for any other type. PlayerUpgradeRefs adds
 * flattening into matching ID and type lists, set union and difference, and deep copying.
 * PlayerUpgradeData loads its icon from Resources on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dollhouse
{
    /// <summary>
    /// Stores serialized lists of upgrades.
    /// </summary>
    [Serializable]
    public class PlayerUpgradeLists
    {
        public List<PlayerUpgradeData> normalAbilities = new List<PlayerUpgradeData>();
        public List<PlayerUpgradeData> keyAugments = new List<PlayerUpgradeData>();
        public List<PlayerUpgradeData> chalkAugments = new List<PlayerUpgradeData>();
        /// <summary>
        /// FormerlySerializedAs lets Unity read data stored under the old field name into this
        /// field. PlayerUpgradeRefs still uses the old names globeAugments and threatAugments for
        /// the BottleAugment and EyeAugment types.
        /// </summary>
        [FormerlySerializedAs("globeAugments")]
        public List<PlayerUpgradeData> bottleAugments = new List<PlayerUpgradeData>();
        public List<PlayerUpgradeData> wardrobeAugments = new List<PlayerUpgradeData>();
        [FormerlySerializedAs("threatAugments")]
        public List<PlayerUpgradeData> eyeAugments = new List<PlayerUpgradeData>();
        [FormerlySerializedAs("clueAugments")]
        public List<PlayerUpgradeData> chargeAugments = new List<PlayerUpgradeData>();

        /// <summary>
        /// Returns the live list, not a copy. Any type outside the seven cases returns null.
        /// </summary>
        public List<PlayerUpgradeData> GetList(PlayerUpgradeType type)
        {
            switch (type)
            {
                case PlayerUpgradeType.NormAbility:
                    return normalAbilities;
                case PlayerUpgradeType.KeyAugment:
                    return keyAugments;
                case PlayerUpgradeType.ChalkAugment:
                    return chalkAugments;
                case PlayerUpgradeType.BottleAugment:
                    return bottleAugments;
                case PlayerUpgradeType.WardrobeAugment:
                    return wardrobeAugments;
                case PlayerUpgradeType.EyeAugment:
                    return eyeAugments;
                case PlayerUpgradeType.ChargeAugment:
                    return chargeAugments;
            }

            return null;
        }

        /// <summary>
        /// Calls Cleanup on every entry, which only drops each entry's cached icon. The lists
        /// themselves are kept.
        /// </summary>
        public void Cleanup()
        {
            foreach (PlayerUpgradeData keyAugmentData in normalAbilities)
            {
                keyAugmentData.Cleanup();
            }

            foreach (PlayerUpgradeData keyAugmentData in keyAugments)
            {
                keyAugmentData.Cleanup();
            }
            
            foreach (PlayerUpgradeData keyAugmentData in chalkAugments)
            {
                keyAugmentData.Cleanup();
            }
            
            foreach (PlayerUpgradeData keyAugmentData in bottleAugments)
            {
                keyAugmentData.Cleanup();
            }
            
            foreach (PlayerUpgradeData keyAugmentData in wardrobeAugments)
            {
                keyAugmentData.Cleanup();
            }
            
            foreach (PlayerUpgradeData keyAugmentData in eyeAugments)
            {
                keyAugmentData.Cleanup();
            }
            
            foreach (PlayerUpgradeData keyAugmentData in chargeAugments)
            {
                keyAugmentData.Cleanup();
            }
        }
    }

    //mirrors player upgrade list, but only contains reference id in PlayerUpgradeLoadData
    [Serializable]
    public class PlayerUpgradeRefs
    {
        //format: list of upgrade id
        public List<int> normalAbilities = new List<int>();
        public List<int> keyAugments = new List<int>();
        public List<int> chalkAugments = new List<int>();
        public List<int> globeAugments = new List<int>();
        public List<int> wardrobeAugments = new List<int>();
        public List<int> threatAugments = new List<int>();
        public List<int> chargeAugments = new List<int>();

        /// <summary>
        /// Mirrors GetList but returns ID lists. BottleAugment maps to globeAugments and EyeAugment
        /// maps to threatAugments.
        /// </summary>
        public List<int> GetRef(PlayerUpgradeType type)
        {
            switch (type)
            {
                case PlayerUpgradeType.NormAbility:
                    return normalAbilities;
                case PlayerUpgradeType.KeyAugment:
                    return keyAugments;
                case PlayerUpgradeType.ChalkAugment:
                    return chalkAugments;
                case PlayerUpgradeType.BottleAugment:
                    return globeAugments;
                case PlayerUpgradeType.WardrobeAugment:
                    return wardrobeAugments;
                case PlayerUpgradeType.EyeAugment:
                    return threatAugments;
                case PlayerUpgradeType.ChargeAugment:
                    return chargeAugments;
            }

            return null;
        }

        /// <summary>
        /// Walks the enum values in Enum.GetValues order, which is ascending by underlying value.
        /// It skips the four types that have no list and appends each list in turn, keeping
        /// duplicates. GetAugmentTypes uses the same walk, so index i in both results describes the
        /// same upgrade.
        /// </summary>
        public List<int> GetAugmentIDs()
        {
            var allTypes = Enum.GetValues(typeof(PlayerUpgradeType));
            List<int> allSelectedUpgrades = new List<int>();
            foreach (PlayerUpgradeType type in allTypes)
            {
                if (type == PlayerUpgradeType.CharactersUpgrade 
                    || type == PlayerUpgradeType.Unselected
                    || type == PlayerUpgradeType.NA
                    || type == PlayerUpgradeType.PersonalAugment)
                {
                    continue;
                }

                var list = GetRef(type);
                // A new PlayerUpgradeType member needs either a case in GetRef or an entry in the
                // skip list above; otherwise GetRef returns null at this point.
                if (list == null)
                {
                    Debug.Log("What is this? " + type);
                }
                allSelectedUpgrades.AddRange(list);
            }

            return allSelectedUpgrades;
        }

        /// <summary>
        /// Adds one type code per ID in the matching list. If the KeyAugment list is [5,7] and the
        /// ChalkAugment list is [2], this yields two KeyAugment codes and one ChalkAugment code, in
        /// the same order and count as the IDs returned by GetAugmentIDs.
        /// </summary>
        public List<int> GetAugmentTypes()
        {
            var allTypes = Enum.GetValues(typeof(PlayerUpgradeType));
            List<int> allSelectedUpgrades = new List<int>();
            foreach (PlayerUpgradeType type in allTypes)
            {
                if (type == PlayerUpgradeType.CharactersUpgrade 
                    || type == PlayerUpgradeType.Unselected
                    || type == PlayerUpgradeType.NA
                    || type == PlayerUpgradeType.PersonalAugment)
                {
                    continue;
                }

                var list = GetRef(type);
                foreach (var aug in list)
                {
                    allSelectedUpgrades.Add((int) type);
                }
            }

            return allSelectedUpgrades;
        }

        /// <summary>
        /// Appends without checking for duplicates. A type outside the seven cases is silently
        /// ignored.
        /// </summary>
        public void AddRef(PlayerUpgradeType type, int value)
        {
            switch (type)
            {
                case PlayerUpgradeType.NormAbility:
                    normalAbilities.Add(value);
                    break;
                case PlayerUpgradeType.KeyAugment:
                    keyAugments.Add(value);
                    break;
                case PlayerUpgradeType.ChalkAugment:
                    chalkAugments.Add(value);
                    break;
                case PlayerUpgradeType.BottleAugment:
                    globeAugments.Add(value);
                    break;
                case PlayerUpgradeType.WardrobeAugment:
                    wardrobeAugments.Add(value);
                    break;
                case PlayerUpgradeType.EyeAugment:
                    threatAugments.Add(value);
                    break;
                case PlayerUpgradeType.ChargeAugment:
                    chargeAugments.Add(value);
                    break;
            }
        }

        /// <summary>
        /// Stores the caller's list instance, so later changes to actives appear here. A type
        /// outside the seven cases is ignored.
        /// </summary>
        public void SetRef(PlayerUpgradeType type, List<int> actives)
        {
            switch (type)
            {
                case PlayerUpgradeType.NormAbility:
                    normalAbilities = actives;
                    break;
                case PlayerUpgradeType.KeyAugment:
                    keyAugments = actives;
                    break;
                case PlayerUpgradeType.ChalkAugment:
                    chalkAugments = actives;
                    break;
                case PlayerUpgradeType.BottleAugment:
                    globeAugments = actives;
                    break;
                case PlayerUpgradeType.WardrobeAugment:
                    wardrobeAugments = actives;
                    break;
                case PlayerUpgradeType.EyeAugment:
                    threatAugments = actives;
                    break;
                case PlayerUpgradeType.ChargeAugment:
                    chargeAugments = actives;
                    break;
            }
        }

        /// <summary>
        /// Add augments in other to local list
        /// </summary>
        public PlayerUpgradeRefs Union(PlayerUpgradeRefs other)
        {
            // Builds a new object and leaves both inputs unchanged. LINQ Union also removes
            // duplicates within each list and keeps first-seen order: [1,2,2] united with [2,3]
            // gives [1,2,3].
            return new PlayerUpgradeRefs()
            {
                normalAbilities = normalAbilities.Union(other.normalAbilities).ToList(),
                chalkAugments = chalkAugments.Union(other.chalkAugments).ToList(),
                globeAugments = globeAugments.Union(other.globeAugments).ToList(),
                keyAugments = keyAugments.Union(other.keyAugments).ToList(),
                chargeAugments = chargeAugments.Union(other.chargeAugments).ToList(),
                threatAugments = threatAugments.Union(other.threatAugments).ToList(),
                wardrobeAugments = wardrobeAugments.Union(other.wardrobeAugments).ToList(),
            };
        }

        /// <summary>
        /// Remove augments in other from local list
        /// </summary>
        public PlayerUpgradeRefs Except(PlayerUpgradeRefs other)
        {
            // LINQ Except also returns distinct values, so [1,1,2] except [2] gives [1]. The
            // result is a new object.
            return new PlayerUpgradeRefs()
            {
                normalAbilities = normalAbilities.Except(other.normalAbilities).ToList(),
                chalkAugments = chalkAugments.Except(other.chalkAugments).ToList(),
                globeAugments = globeAugments.Except(other.globeAugments).ToList(),
                keyAugments = keyAugments.Except(other.keyAugments).ToList(),
                chargeAugments = chargeAugments.Except(other.chargeAugments).ToList(),
                threatAugments = threatAugments.Except(other.threatAugments).ToList(),
                wardrobeAugments = wardrobeAugments.Except(other.wardrobeAugments).ToList(),
            };
        }

        /// <summary>
        /// Copies each list so the clone can be edited independently. Unlike Union and Except, a
        /// null list stays null here.
        /// </summary>
        public PlayerUpgradeRefs DeepClone()
        {
            return new PlayerUpgradeRefs()
            {
                normalAbilities = CloneList(normalAbilities),
                keyAugments = CloneList(keyAugments),
                chalkAugments = CloneList(chalkAugments),
                globeAugments = CloneList(globeAugments),
                wardrobeAugments = CloneList(wardrobeAugments),
                threatAugments = CloneList(threatAugments),
                chargeAugments = CloneList(chargeAugments),
            };
        }

        private static List<int> CloneList(List<int> source)
        {
            return source == null ? null : new List<int>(source);
        }
    }

    /// <summary>
    /// Serializable data of upgrades
    /// </summary>
    [Serializable]
    public class PlayerUpgradeData
    {
        public string name;                                 //just as a reference, maybe
        public int id;
        public string localNameID;							//in game localized name id 
        /// <summary>
        /// When true, only one upgrade of this kind can be selected at a time.
        /// </summary>
        public bool isUnique;                               //Is unique, if unique, only 1 can be selected at a time
        public PlayerUpgradeType type;
        /// <summary>
        /// Defaults to -1 when no value is serialized.
        /// </summary>
        public int chID = -1;
        public string localHeaderID;
        public string descHeader;							//descriptor header
        public string localDescID;
        [TextArea(4, 4)]
        public string descContent;							//descriptor
        public string descriptInsert;                       // inserted into descriptor
        
        /// <summary>
        /// Private and not serialized, so the icon is reloaded from iconPath after deserialization.
        /// </summary>
        private Texture2D _icon;							//UI image
        public string iconPath;
        
        public int unlockCost;								//cost in chalk to unlock
        public int useCost;									//in chalk cost to use
        
        public float cooldown;								//cooldown for abilities, only use for abilities for now
        public float effectDuration;						//effect duration if applied
        
        public Texture2D icon
        {
            get
            {
                // A load that fails leaves the cache null, so the next read calls Resources.Load
                // again.
                if (_icon == null)
                {
                    _icon = Resources.Load<Texture2D>(iconPath);
                }
                
                return _icon;
            }
        }
                
        /// <summary>
        /// Only clears the cached reference and does not call Resources.UnloadAsset, unlike
        /// Outfit.Cleanup. The next read of icon loads it through Resources again.
        /// </summary>
        public void Cleanup()
        {
            if (_icon != null)
            {
                _icon = null;
            }
        }
    }
}

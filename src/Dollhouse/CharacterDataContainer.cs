/*
 * Indexes the child character data containers by type at Awake, registers itself on the
 * DollhouseAPI, and answers lookups for recordings, clues and clue titles. GetRecordings builds a
 * level's recording set: an even split in multiplayer, the prison set on levels 12 and 13, and
 * otherwise a fixed share per surviving character with the remainder given to Rose, excluding
 * recordings already collected. CalculateKillOrder derives an order of characters from a saved
 * movie's clips, at most one per block of five. Cleanup releases both kinds of container data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Dollhouse.Mapgen;

namespace Dollhouse
{
    public class CharacterDataContainer : MonoBehaviour
    {

        Dictionary<KillableCharType, SpCharacterNormalContainer> normMonstersData = new Dictionary<KillableCharType, SpCharacterNormalContainer>();
        Dictionary<SpecialKillableType, SpCharacterSpecialContainer> specMonstersData = new Dictionary<SpecialKillableType, SpCharacterSpecialContainer>();

        public CharacterClues mpClues;
		public CharacterClues epilogueBurnedClues;

        void Awake() {
			DollhouseAPI api = Singleton<DollhouseAPI>.Instance;
			api.charactersData = this;

			SpCharacterNormalContainer[] normMonsters = GetComponentsInChildren<SpCharacterNormalContainer>();
            foreach (SpCharacterNormalContainer containerData in normMonsters) {
				// A later container with the same type replaces an earlier one.
				normMonstersData[containerData.data.type] = containerData;
            }

			SpCharacterSpecialContainer[] specMonsters = GetComponentsInChildren<SpCharacterSpecialContainer>();
			foreach (SpCharacterSpecialContainer containerData in specMonsters) {
				specMonstersData[containerData.data.type] = containerData;
			}
        }

        // Gets recordings for each of the SpecialInteractives in a level
        public List<Recording> GetRecordings(int curLevel, int totalRecs, List<KillableCharType> killedChars, List<Recording> collectedRecs){
			// Rose is removed from the caller's own list, so she always remains in the cast below.
			killedChars.Remove(KillableCharType.Rose);

			List<Recording> recordings = new List<Recording>();

            List<KillableCharType> characterList = new List<KillableCharType>() { KillableCharType.Alice, 
																				  KillableCharType.Dahlia, 
																				  KillableCharType.Evelyn, 
																				  KillableCharType.Ivy, 
																				  KillableCharType.Katherine, 
																				  KillableCharType.Vesper, 
																				  KillableCharType.Rose
			};
			if (!Singleton<DollhouseAPI>.Instance.gameManager.IsSinglePlayer) {
				// Multiplayer splits recordings across all seven characters, rounding up and giving
				// the last characters what is left, so for example 20 recordings give 3 each to the
				// first six and 2 to the seventh.
				int numPerChar = Mathf.CeilToInt((float)totalRecs / characterList.Count);

				int totalAdded = 0;
                foreach (KillableCharType character in characterList)
                {
                    if (totalAdded + numPerChar > totalRecs)
                    {
                        numPerChar = totalRecs - totalAdded;
                    }

                    // Once the total is reached, numPerChar drops to 0 and the remaining
                    // characters are skipped. A character with no recordings is skipped without
                    // its share passing to the others.
                    if (numPerChar > 0)
                    {
						CharacterRecordings availableRecs = GetCharacterRecordings(character);
						if (availableRecs == null) {
							Debug.LogError("Missing Recordings for character: " + character.ToString());
							continue;
						}
                        recordings.AddRange(Helpers.Shuffle(availableRecs.recordings).GetRange(0, numPerChar));
                        totalAdded += numPerChar;
                    }
                }

				return recordings;
			}

			
			
            // Levels 12 and 13 draw only from the Prison special container's recordings, minus any
            // whose id matches a collected Vesper recording.
            if(curLevel == 12 || curLevel == 13) {
                List<Recording> vesperRecordings = GetSpecialCharcterContainer(SpecialKillableType.Prison).recordings;

                KillableCharType character = KillableCharType.Vesper;
                List<Recording> usedRecs = collectedRecs.FindAll((Recording rec)=> rec.type == character);
                List<int> usedRecIDs = usedRecs.ConvertAll((Recording rec) => rec.id);
                List<Recording> newUsedRecs = vesperRecordings.FindAll((Recording rec) => !usedRecIDs.Contains(rec.id));
                recordings = Helpers.Shuffle(newUsedRecs).GetRange(0, totalRecs);
            }
            else {
                int buffer = 2;
                int wheat = 0;
                // deadChar counts the surviving non-Rose characters. For example, 2 killed of 6
                // leaves 4, giving a buffer of ceil(12 / 4) = 3 each; with 15 total recordings,
                // Rose gets 15 - 12 = 3. With one survivor or none, each survivor gets 15 and Rose
                // gets none.
                int deadChar = Mathf.Clamp(6 - killedChars.Count, 0, 6);
                if (deadChar > 1)
                {
                    buffer = Mathf.CeilToInt(12f / deadChar);
                    wheat = totalRecs - buffer * deadChar;
                }
                else {
                    buffer = 15;
                }

                List<KillableCharType> casting = characterList.Except(killedChars).ToList();
                // If Rose is the only one left in the cast, she gets no recordings.
                if (casting.Count == 1) {
                    wheat = 0;
                }

                Debug.Log("Currently using " + wheat + " Buffer clips");

                foreach (KillableCharType character in casting)
                {
                    CharacterRecordings chars = GetCharacterRecordings(character);
                    if (chars == null)
                    {
                        Debug.LogError("Missing Recordings for character: " + character.ToString());
                        continue;
                    }
                    List<Recording> usedRecs = collectedRecs.FindAll((Recording rec) => rec.type == character);
                    List<int> usedRecIDs = usedRecs.ConvertAll((Recording rec) => rec.id);
                    // Collected recordings are excluded by matching ids among those of the same
                    // character type.
                    List<Recording> newUsedRecs = chars.recordings.FindAll((Recording rec) => !usedRecIDs.Contains(rec.id));
				    if (character != KillableCharType.Rose)
				    {
					    recordings.AddRange(Helpers.Shuffle(newUsedRecs).GetRange(0, buffer));
				    }
                    else {
                        if (wheat > 0) {
                            recordings.AddRange(Helpers.Shuffle(newUsedRecs).GetRange(0, wheat));
                        }
                    }
                }
            }

            // The picks are trimmed to exactly totalRecs; a shortfall is only logged.
            if(totalRecs > recordings.Count) {
                Debug.LogError("total recs needed:" + totalRecs + "does not match total recs picked:" + recordings.Count);
            } else {
                recordings = recordings.GetRange(0, totalRecs);
                Debug.Log("Total Recs picked: " + recordings.Count);
            }

            return recordings;
        }

		public CharacterRecordings GetCharacterRecordings(KillableCharType type) {
			if (normMonstersData.ContainsKey(type)) {
				return normMonstersData[type].data;
			}

			return null;
		}

		public SpecialKillableCharacterContainer GetSpecialCharcterContainer(SpecialKillableType type) {
			if (specMonstersData.ContainsKey(type)) {
				return specMonstersData[type].data;
			}

			return null;
		}

		public Recording GetRecording(KillableCharType type, int id) {
			CharacterRecordings chars = GetCharacterRecordings(type);
			// Linear search by id; returns null when no recording matches.
			for (int i = 0; i < chars.recordings.Count; i++) {
				if (chars.recordings[i].id == id) {
					return chars.recordings[i];
				}
			}

			return null;
		}

		public CharacterClues GetClues(KillableCharType type, bool isChapterStart){

			// In a running networked multiplayer game, every character shares mpClues.
			if (BoltNetwork.IsRunning && !Singleton<DollhouseAPI>.Instance.gameManager.IsSinglePlayer) {
				return mpClues;
			}

			CharacterRecordings chars = GetCharacterRecordings(type);
			if (chars == null) {
				return null;
			}
			// Chapter start gives cluesP1; otherwise cluesP2.
			return (isChapterStart) ? chars.cluesP1 : chars.cluesP2 ;
		}


		public List<KillableCharType> CalculateKillOrder(MovieSaveData movie)
        {
			HashSet<KillableCharType> allKillableTypes = new HashSet<KillableCharType>() {
				KillableCharType.Alice,
				KillableCharType.Dahlia,
				KillableCharType.Evelyn,
				KillableCharType.Ivy,
				KillableCharType.Katherine,
				KillableCharType.Vesper
			};

			List<KillableCharType> killOrder = new List<KillableCharType>();
			// Each step handles one block of five clips; for example, 12 clips give blocks
			// starting at 0, 5 and 10.
			for (int i = 0; i < movie.killableTypes.Length; i+=5) {
				Dictionary<KillableCharType, int> typeToCountMap = new Dictionary<KillableCharType, int>();
				foreach (KillableCharType type in allKillableTypes) {
					if (!killOrder.Contains(type)) {
						typeToCountMap.Add(type, 0);
					}
				}

				// A type that appears anywhere after this block is dropped as a candidate for it.
				for (int j = i + 5; j < movie.killableTypes.Length; j++) {
					if (j < movie.killableTypes.Length && typeToCountMap.ContainsKey(movie.killableTypes[j])) {
						typeToCountMap.Remove(movie.killableTypes[j]);
					}
				}

				// Counts the current block's clips for each candidate.
				for (int j = i; j < i + 5; j++) {
					// Only clips with a clip number above 0 are counted.
					if (j < movie.killableTypes.Length && j < movie.clipNumbers.Length && typeToCountMap.ContainsKey(movie.killableTypes[j]) && movie.clipNumbers[j] > 0) {
						typeToCountMap[movie.killableTypes[j]]++;
					}
				}

				if (typeToCountMap.Count > 0) {
					KillableCharType lowestCouthType = KillableCharType.Vesper;
					int lowestCount = int.MaxValue;
					foreach (KillableCharType type in typeToCountMap.Keys) {
						// Because of the >=, a tie goes to the type enumerated last. Each picked
						// type is excluded from later blocks, and a block with no candidate adds
						// nothing, so the order can be shorter than the number of blocks.
						if (lowestCount >= typeToCountMap[type]) {
							lowestCount = typeToCountMap[type];
							lowestCouthType = type;
						}
					}

					killOrder.Add(lowestCouthType);
				}
			}
			

			return killOrder;
        }

		public string GetCluesTitle(KillableCharType type) {
			CharacterRecordings chars = GetCharacterRecordings(type);
			if (chars != null) {
				return chars.cluesTitleLocal;
			}

			return string.Empty;
		}

		public void Cleanup() {
			foreach (var v in normMonstersData.Values)
			{
				v.data.Cleanup();
			}
			// Unused assets are unloaded after the normal containers' Cleanup and before the
			// special containers' CleanUp.
			Resources.UnloadUnusedAssets();

            foreach (var v in specMonstersData.Values)
            {
                v.data.CleanUp();
            }
		}
    }
}

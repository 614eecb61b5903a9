/*
 * Manages a networked player's item and ability actions. It fills the synchronized Bolt inventory
 * state with equipped doodles, abilities and augments, tests from a ray whether an ability or a
 * chalk doodle can be used, and carries out those actions by spending stock and recording use
 * times and frames. The focus checks return a bool and set the cursor state, and callers can pass
 * that bool as canBeUsed to ActionAbility or ActionDoodle; on false those methods only show hints
 * and sounds to the controlling client. Attached must run first, because it caches the API and the
 * state object every other method reads. Placement and ability use are throttled by a 10-frame gap
 * against BoltNetwork.ServerFrame.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Dollhouse.Multiplayer;
using Dollhouse.AI;

namespace Dollhouse.PlayerController
{
	public class PlayerDoAction : Bolt.EntityBehaviour<IPlayerState>
	{
		/// <summary>
		/// Layers the doodle raycast can hit; the hit collider must also be on the "Doodle" layer
		/// to count as drawable.
		/// </summary>
		[SerializeField	]
		private LayerMask drawMask;
        /// <summary>
        /// Base draw range, multiplied by extend_rangeMultiplier while ChalkAugment 0 is loaded.
        /// </summary>
        [SerializeField, Range(12.8f, 25.6f)]
        private float maxDrawDistance = 18.0f;
        /// <summary>
        /// Base number of doodles one entity may have on walls, raised by
        /// memorize_additionalDoodleCount while ChalkAugment 3 is loaded.
        /// </summary>
        [SerializeField, Range(1, 10)]
        private int maxDrawCount = 3;

		private DollhouseAPI _api;

		private int doMonsterActionFrame;
		/// <summary>
		/// ServerFrame of the last doodle placement; FocusCheckDoodle and ActionDoodle refuse for
		/// 10 frames after it.
		/// </summary>
		private int doDoodleActionFrame;
		/// <summary>
		/// ServerFrame of the last ability use; ActionAbility ignores calls for 10 frames after it.
		/// </summary>
		private int doAbilityActionFrame;
		private int doRecordingActionFrame;
		/// <summary>
		/// Incremented on each ability use while CharactersUpgrade 10 is loaded; each count adds 3
		/// seconds to the focused ability's cooldown in FocusCheckAbility.
		/// </summary>
		private int faithSecondActCount;
		/// <summary>
		/// Full cost of the previous ability use, -1 before any; ActionAbility compares against it
		/// under CharactersUpgrade 4.
		/// </summary>
		private float absolute_lastUseCost = -1;

        private Camera mainPlayerCamera;
		private IPlayerState playerState;

		/// <summary>
		/// One flag per ability slot, created lazily in FocusCheckAbility with all flags true;
		/// ActionAbility clears a slot's flag so that one bottle is refunded once that slot's
		/// cooldown ends.
		/// </summary>
		private bool[] reveraCooldownGoodiesApplied;

		public override void Attached()
		{
			_api = Singleton<DollhouseAPI>.Instance;

			// The "[]" paths register for changes to any element of these arrays, so a change to
			// one slot triggers a HUD cache refresh.
			state.AddCallback("invChalks.curDoodleList[]", OnDoodleListChanged);
			state.AddCallback("invBottles.abilityIDs[]", OnAbilityListChanged);

			playerState = state;
		}

		public void OnDoodleListChanged(Bolt.IState state, string path, Bolt.ArrayIndices indices)
		{
			// Only the client controlling this player has a HUD to update.
			if (entity.hasControl) { _api.UI.hudControls.UpdateDoodleCache();}
		}

		public void OnAbilityListChanged(Bolt.IState state, string path, Bolt.ArrayIndices indices)
		{
			if (entity.hasControl) { _api.UI.hudControls.UpdateAbilityCache();	}
		}

        public void SetUpCamera(Camera playerCam)
        {
            mainPlayerCamera = playerCam;
        }

        /// <summary>
        /// Single player rebuilds the inventory from saved progress; in multiplayer only the owner
        /// fills it from the registry record, and other peers write nothing here.
        /// </summary>
        public void LoadData()
		{
			if (_api.gameManager.IsSinglePlayer)
			{
				// Clearing first leaves every slot not covered by the equipped lists at its reset
				// value.
				UnloadData();

				var doodIDs = _api.progressData.equippedDoodles;
				// Copies stop at the shorter of the saved list and the state array, so extra saved
				// doodles are dropped.
				for (int i = 0; i < doodIDs.Count && i < state.invChalks.curDoodleList.Length; i++)
				{
					state.invChalks.curDoodleList[i] = doodIDs[i];
				}

				var abilityIDs = _api.progressData.equippedUpgrades.normalAbilities;
				for (int i = 0; i < abilityIDs.Count && i < state.invBottles.abilityIDs.Length; i++)
				{
					state.invBottles.abilityIDs[i] = abilityIDs[i];
					state.invBottles.abilityLastUseTime[i] = -1;
				}

				state.invBottles.abilityLoadedCount = abilityIDs.Count;

				var augmentIDs = _api.upgradeData.GetUpgradesFromRefs(_api.progressData.equippedUpgrades);
				int augIndex = 0;
				// Augments are packed from slot 0 in list order, skipping CharactersUpgrade
				// entries, so augIndex counts only the stored ones.
				foreach (PlayerUpgradeData augment in augmentIDs)
				{
					if (augment.type == PlayerUpgradeType.CharactersUpgrade) continue;
					else {
						state.invBottles.augmentIDs[augIndex] = augment.id;
						state.invBottles.augmentTypes[augIndex] = (int)augment.type;
						augIndex++;
					}
				}
			}
			else if (entity.isOwner)
			{
				// No registry record for the controlling connection leaves the state untouched and
				// also skips the HUD refresh below.
				PlayerObject playerData = PlayerRegistry.GetPlayer(entity.controller);
				if (playerData == null)
					return;
				
				List<int> doodIDs = playerData.equippedDoodleIDs;
				for (int i = 0; i < doodIDs.Count; i++)
				{
					state.invChalks.curDoodleList[i] = doodIDs[i];
				}
				
				// Slot 0 always holds the character's first default upgrade, and equipped
				// abilities are shifted up by one; e.g. two equipped IDs and four slots give slot
				// 1 = IDs[0], slot 2 = IDs[1], slot 3 = -1, and a loaded count of 3.
				List<PlayerUpgradeData> upgrades = _api.upgradeData.playableCharacters[state.characterID].defaultUpgrades;
				this.state.invBottles.abilityIDs[0] = upgrades[0].id;
				this.state.invBottles.abilityLastUseTime[0] = -1;

				for (int i = 1; i < state.invBottles.abilityIDs.Length; i++)
				{
					if (i > playerData.equippedAbilityIDs.Count)
						state.invBottles.abilityIDs[i] = -1;
					else state.invBottles.abilityIDs[i] = playerData.equippedAbilityIDs[i - 1];

					state.invBottles.abilityLastUseTime[i] = -1;
				}

				state.invBottles.abilityLoadedCount = playerData.equippedAbilityIDs.Count + 1;

				// Augment slot 0 holds the character ID with the type of the character's second
				// default upgrade; equipped augments follow from slot 1 with the same one-step
				// shift.
				this.state.invBottles.augmentIDs[0] = this.state.characterID;
				this.state.invBottles.augmentTypes[0] = (int)upgrades[1].type;
				for (int i = 1; i < state.invBottles.augmentIDs.Length; i++)
				{
					if (i > playerData.equippedAugmentIDs.Count)
					{
						state.invBottles.augmentIDs[i] = -1;
						state.invBottles.augmentTypes[i] = -1;
					}
					else {
						state.invBottles.augmentIDs[i] = playerData.equippedAugmentIDs[i - 1];
						state.invBottles.augmentTypes[i] = playerData.equippedAugmentTypes[i - 1];
					}
				}
			}

			if (entity.hasControl)
			{
				_api.UI.hudControls.UpdateDoodleCache();
				_api.UI.hudControls.UpdateAbilityCache();
			}
		}

		/// <summary>
		/// Resets doodle slots to their own index and sets ability and augment slots to -1, with
		/// use times of -1 meaning never used.
		/// </summary>
		public void UnloadData()
		{
			for (int i = 0; i < state.invChalks.curDoodleList.Length; i++)
			{
				state.invChalks.curDoodleList[i] = i;
			}

			state.invBottles.abilityLoadedCount = 0;
			for (int i = 0; i < state.invBottles.abilityIDs.Length; i++)
			{
				state.invBottles.abilityIDs[i] = -1;
				state.invBottles.abilityLastUseTime[i] = -1;
			}

			for (int i = 0; i < state.invBottles.augmentIDs.Length; i++)
			{
				state.invBottles.augmentIDs[i] = -1;
				state.invBottles.augmentTypes[i] = -1;
			}
		}

		/// <summary>
		/// Gates run in order: swarm kill state, sight swap, safe room, damage lock, then empty
		/// ability list; the early exits before the damage check leave the cursor unchanged.
		/// </summary>
		public bool FocusCheckAbility(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();

			if (_api.swarmManager.CanPlayerKillMonster)
				return false;
			if (_api.features.disableFocusOnSightSwap && _api.localPlayer.swapped)
				return false;
			if (_api.inSafeRoom)
				return false;

			if (_api.features.disableAbilityOnDamage && playerState.invLens.shatterVal > 0.0f)
			{
				if (entity.hasControl) 
					_api.localPlayer.m2State = CursorState.Unfocused;
				return false;
			}

			
			if (playerState.invBottles.abilityLoadedCount == 0)
			{
				if (entity.hasControl)
					_api.localPlayer.m2State = CursorState.Unfocused;
				return false;
			}

			// The focused slot decides which ability is tested; an ID of 0 fails without touching
			// the cursor.
			int currentAbilityID = playerState.invBottles.abilityIDs[playerState.invBottles.curFocusIndex];
			if (currentAbilityID == 0)
				return false;

			float currentAbilityLastUseTime = playerState.invBottles.abilityLastUseTime[playerState.invBottles.curFocusIndex];

			float timeInterval = BoltNetwork.ServerTime - currentAbilityLastUseTime;

			PlayerUpgradeData currentAbilityData = _api.upgradeData.GetAbilityFromID(currentAbilityID, this.state.characterID);
			if (currentAbilityData == null) 
				return false;

			int finalUseCost = _api.abilities.GetFinalUseCost(entity, currentAbilityID);

			float finalCooldown = _api.abilities.GetFinalCooldown(entity, currentAbilityID);
			if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 10))
			{
				//Faith's second act
				finalCooldown += (faithSecondActCount * 3.0f);
			}

			// Ready if never used or if the elapsed time exceeds cooldown plus effect duration;
			// e.g. used at 100 with cooldown 10 and duration 5, it is ready after 115.
			bool ifWorksOn = currentAbilityLastUseTime == -1.0f || timeInterval > (finalCooldown + currentAbilityData.effectDuration);
				
			// Scans every slot; a slot whose flag was cleared and whose cooldown has now passed
			// refunds one bottle, capped at MaxAmount, and sets its flag again so the refund
			// happens once.
			if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 9))
			{
				if(reveraCooldownGoodiesApplied == null)
				{
					reveraCooldownGoodiesApplied = new bool[playerState.invBottles.abilityLoadedCount];
					for(int g = 0; g < reveraCooldownGoodiesApplied.Length; ++g)
					{
						reveraCooldownGoodiesApplied[g] = true;
					}
				}
				for(int i = 0; i < reveraCooldownGoodiesApplied.Length; ++i)
				{
					int abilityID = playerState.invBottles.abilityIDs[i];
					PlayerUpgradeData abilityData = _api.upgradeData.GetAbilityFromID(abilityID, playerState.characterID);
					float abilityLastUse = playerState.invBottles.abilityLastUseTime[i];
					float abilityCooldown = _api.abilities.GetFinalCooldown(entity, abilityID);
					bool ifWorks = BoltNetwork.ServerTime - abilityLastUse > (abilityCooldown + abilityData.effectDuration);
					if(ifWorks && reveraCooldownGoodiesApplied[i] == false)													
					{
						++playerState.invBottles.CurrAmount;
						if(playerState.invBottles.CurrAmount > playerState.invBottles.MaxAmount)
							playerState.invBottles.CurrAmount = playerState.invBottles.MaxAmount;
						reveraCooldownGoodiesApplied[i] = true;
					}
				}
			}

			// While Dahlia's own ability is active, her Flash counts as ready and costs nothing.
			if (currentAbilityID == (int)CharacterAbilityType.Flash && 
				playerState.characterID == (int)CharacterType.Dahlia && 
				_api.abilities.GetAbility(CharacterAbilityType.Dahlia).IsActive(entity))
			{
				ifWorksOn = true;
				finalUseCost = 0;
			}
			
			int currentAmount = playerState.invBottles.CurrAmount;
			// This augment lets keys, chalks, lens stock and healthpacks count toward the cost
			// together with bottles.
			if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 10))
			{
				currentAmount += playerState.invKeys.CurrAmount;
				currentAmount += playerState.invChalks.CurrAmount;
				currentAmount += playerState.invLens.CurrAmount;
				currentAmount += playerState.invLens.numHealthpacks;
			}

			// CanUseAbility runs only after cost and readiness pass, so hit stays a default
			// RaycastHit whenever an earlier check fails.
			if (currentAmount >= finalUseCost && ifWorksOn && _api.abilities.CanUseAbility(entity, ray, out hit))
			{
				if (entity.hasControl)
					_api.localPlayer.m2State = CursorState.Focused;
				return true;
			}
			else
			{
				if (entity.hasControl)
					_api.localPlayer.m2State = CursorState.Unfocused;
				return false;
			}
		}

		public bool FocusCheckDoodle(Ray ray, out RaycastHit hit, bool setCursor = true)
		{
			hit = new RaycastHit();

			// Blocks focusing for 10 server frames after a placement.
			if (doDoodleActionFrame + 10 > BoltNetwork.ServerFrame)
				return false;


			if (_api.swarmManager.CanPlayerKillMonster)
				return false;
			if (_api.features.disableFocusOnSightSwap && _api.localPlayer.swapped)
				return false;

			int maxDrawCount = this.maxDrawCount;

			if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChalkAugment, 3))
			{
				maxDrawCount = this.maxDrawCount + _api.augments.chalks.memorize_additionalDoodleCount;
			}

			// Counts only doodles this entity owns; at or above the limit nothing can be drawn.
			int existingCount = _api.wallAttachments.playerDoodles.Count(dood => dood.state.owner == this.entity);
			if (existingCount >= maxDrawCount)
				return false;


			float maxDrawDistance = this.maxDrawDistance;
			
			if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChalkAugment, 0))
			{
				maxDrawDistance = maxDrawDistance * _api.augments.chalks.extend_rangeMultiplier;
			}

			if (Physics.Raycast(ray, out hit, maxDrawDistance, drawMask))
			{	
				// A hit counts only on the "Doodle" layer with at least one chalk; the cursor
				// moves to Chalk only from Unfocused and only when setCursor is true.
				if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Doodle") && playerState.invChalks.CurrAmount > 0)
				{
					if (entity.hasControl && setCursor && _api.localPlayer.m1State == CursorState.Unfocused)
						_api.localPlayer.m1State = CursorState.Chalk;
					return true;
				}
				else return false;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// canBeUsed normally comes from FocusCheckAbility; when false, only the controlling client
		/// gets a sound and a hint, and nothing is spent.
		/// </summary>
		public void ActionAbility(bool canBeUsed)
		{
			if (doAbilityActionFrame + 10 > BoltNetwork.ServerFrame)
				return;

			// With no loaded abilities the slot lookup below is skipped entirely.
			if (!canBeUsed && this.state.invBottles.abilityLoadedCount == 0)
			{
				_api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5.0f);
				return;
			}

			int abilityID = state.invBottles.abilityIDs[state.invBottles.curFocusIndex];
			int finalUseCost = _api.abilities.GetFinalUseCost(entity, abilityID);

			// Hints are picked in priority order: swarm, safe room, Katherine copying an ID at or
			// below Flash, cooldown, stock, then a generic refusal.
			if (!canBeUsed)
			{
				if (entity.hasControl)
				{
					Ability ability = _api.abilities.GetAbility(abilityID, state.characterID, false);
					_api.abilities.PlayCannotUseClip();

					float finalCooldown = _api.abilities.GetFinalCooldown(entity, abilityID);

					float currentAbilityLastUseTime =
						this.state.invBottles.abilityLastUseTime[state.invBottles.curFocusIndex];
					float timeInterval = (BoltNetwork.ServerTime) - currentAbilityLastUseTime;

					//Does player even has enough juice?
					int currentAmount = playerState.invBottles.CurrAmount;

					if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 10))
					{
						currentAmount += playerState.invKeys.CurrAmount;
						currentAmount += playerState.invChalks.CurrAmount;
						currentAmount += playerState.invLens.CurrAmount;
						currentAmount += playerState.invLens.numHealthpacks;
					}

					bool ifWorksOn = currentAbilityLastUseTime == -1.0f || timeInterval > finalCooldown;

					if (_api.swarmManager.CanPlayerKillMonster)
					{
						_api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5.0f);
					}
					else if(_api.inSafeRoom)
					{
						_api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5.0f);
					}
					else if (ability.characterID == (int)CharacterType.Katherine &&
						this.state.invBottles.lastUsedAbilityID <= (int)CharacterAbilityType.Flash)
					{
						//Nothing ! Katherine can not copy Dummy and Flash just like that
						_api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5.0f);
					}

					else if (ifWorksOn == false)
					{
						_api.UI.hudDisplay.ShowMessageHintOntimer("abiloncd", 5.0f);
						_api.UI.hudDisplay.PopAbilitiesLockIcon();
					}
					else if (finalUseCost > currentAmount)
					{
						_api.UI.hudDisplay.ShowMessageHintOntimer("notenoughstock", 5.0f);
					}
					else _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5.0f);
				}
				return;
			}

			if (_api.gameManager.IsSinglePlayer)
			{
				//If Katherine's escape monster is scaring, force her into escaping if used ability.
				if (_api.swarmManager.focus &&
					 _api.swarmManager.focus.scareType == MonsterScareType.Katherine &&
					 _api.swarmManager.focus.DoingScare)
					_api.swarmManager.focus.TriggerScareEvent(MonsterScareType.Katherine);
			}

			// Only the owner sends the event and changes inventory; the single-player scare
			// trigger above still runs on every peer.
			if (entity.isOwner == false)
				return;

			PlayerUpgradeData currentAbilityData = _api.upgradeData.GetAbilityFromID(abilityID, this.state.characterID);

			// Sent to everyone so every peer runs the ability effect for this executer.
			ExecuteAbilityEvent evnt = ExecuteAbilityEvent.Create(Bolt.GlobalTargets.Everyone);
			evnt.executer = entity;
			evnt.characterID = this.state.characterID;
			evnt.abilityID = abilityID;
			evnt.Send();
			
			// Under this augment, a cost equal to the previous one (not Flash) is charged one less
			// and a gain hint is shown; the stored value stays the full cost, so each repeat
			// qualifies, e.g. costs 3, 3, 3 charge 3, 2, 2.
			if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 4))
			{
				//If you cannot gain stock from using ability, we try to gain stock 

				if (this.absolute_lastUseCost == finalUseCost && abilityID != (int)CharacterAbilityType.Flash)
				{
					--finalUseCost;

					// The localized text is used as a format string with 1 as its argument; a
					// missing or empty entry falls back to a fixed English message.
					string gainMessage = _api.local.GetStringValue("popstockcount", string.Empty);
					if(gainMessage == null || gainMessage == string.Empty)
						gainMessage = "Gained 1 bottle.";
					else
						gainMessage = string.Format(gainMessage, 1);
						
					_api.UI.hudDisplay.ShowMessageHintOntimer(gainMessage, 1.0f);
					this.absolute_lastUseCost = finalUseCost + 1;
				}
				else
				{
					this.absolute_lastUseCost = finalUseCost;
				}
			}
			else
			{
				this.absolute_lastUseCost = finalUseCost;
			}

			// Katherine remembers her last non-Flash ability, and the HUD "Copy" entry shows that
			// ability's cooldown and cost.
			if (this.state.characterID == (int)CharacterType.Katherine && abilityID != (int)CharacterAbilityType.Flash)
			{
				UnityEngine.Debug.Log("updating last ability used for Katherine");
				this.state.invBottles.lastUsedAbilityID = abilityID;
				_api.UI.hudDisplay.UpdateAbilityInfo("Copy", currentAbilityData.cooldown, currentAbilityData.useCost, -1.0f);
			}

			// The code drains bottles, then lens stock, chalks, keys and healthpacks; e.g. cost 5
			// with 2 bottles, 1 lens and 4 chalks leaves bottles 0, lens 0 and chalks 2.
			if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 10))
			{
				//Take stuff from different category
				//Bottle first, Recorder, Doodles, Keys then Healthpacks
				if (finalUseCost > state.invBottles.CurrAmount)
				{
					finalUseCost -= state.invBottles.CurrAmount;
					state.invBottles.CurrAmount = 0;
				}
				else { state.invBottles.CurrAmount -= finalUseCost; finalUseCost = 0; }

				if (finalUseCost > state.invLens.CurrAmount)
				{
					finalUseCost -= state.invLens.CurrAmount;
					state.invLens.CurrAmount = 0;
				}
				else { state.invLens.CurrAmount -= finalUseCost; finalUseCost = 0; }

				if (finalUseCost > state.invChalks.CurrAmount)
				{
					finalUseCost -= state.invChalks.CurrAmount;
					state.invChalks.CurrAmount = 0;
				}
				else { state.invChalks.CurrAmount -= finalUseCost; finalUseCost = 0; }

				if (finalUseCost > state.invKeys.CurrAmount)
				{
					finalUseCost -= state.invKeys.CurrAmount;
					state.invKeys.CurrAmount = 0;
				}
				else { state.invKeys.CurrAmount -= finalUseCost; finalUseCost = 0; }

				if (finalUseCost > state.invLens.numHealthpacks)
				{
					finalUseCost -= state.invLens.numHealthpacks;
					state.invLens.numHealthpacks = 0;
				}
				else state.invLens.numHealthpacks -= finalUseCost;

				faithSecondActCount += 1;
			}
			else
			{
				// Without that augment only bottles pay, with no lower bound applied here.
				state.invBottles.CurrAmount -= finalUseCost;
			}

			float useTime = BoltNetwork.ServerTime;
			if (abilityID == (int)CharacterAbilityType.Flash && 
				state.characterID == (int)CharacterType.Dahlia && 
				_api.abilities.GetAbility(CharacterAbilityType.Dahlia).IsActive(entity))
			{
				//Take current effectDuration from last used time.
				//Makes Dahlia think she cannot use the ability, however, her flash speed will still be boosted.
				useTime -= currentAbilityData.effectDuration;
			}
			// The use time and frame recorded here drive the readiness and 10-frame checks in the
			// focus and action methods.
			state.invBottles.abilityLastUseTime[state.invBottles.curFocusIndex] = useTime;
			doAbilityActionFrame = BoltNetwork.ServerFrame;
			// Clearing the slot's flag arms the one-bottle refund that FocusCheckAbility grants
			// when this slot's cooldown ends.
			if (_api.gameManager.IsSinglePlayer == false)
			{
				if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 9))
				{
					//Make Revera think she can gain something then!
					this.reveraCooldownGoodiesApplied[state.invBottles.curFocusIndex] = false;
				}
			}
			else if (_api.progressData.curLevel == 0)
			{
				// Level 0 of single-player progress plays the ability tutorial step.
				_api.tutorialManager.PlayTutorialSequence("useAbility");
			}
		}

		public void ActionDoodle(RaycastHit hit, Ray ray, bool canBeUsed = false)
		{
			if (doDoodleActionFrame + 10 > BoltNetwork.ServerFrame) return;

			// When placement is refused, the hint depends on the doodle count: at the limit no
			// hint is shown, below it the hint reports missing chalk or a generic refusal; the
			// failure sound always plays.
			if (!canBeUsed)
			{
				if (entity.hasControl) {
					int maxDrawCount = this.maxDrawCount;

					if (Helpers.LoadedAugment(state, PlayerUpgradeType.ChalkAugment, 3))
					{
						maxDrawCount = this.maxDrawCount + _api.augments.chalks.memorize_additionalDoodleCount;
					}

					if (_api.swarmManager.CanPlayerKillMonster)
					{
						_api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5.0f);
					}
					else if (_api.wallAttachments.playerDoodles.Count(dood => dood.state.owner == this.entity) < maxDrawCount)
					{
						if (this.state.invChalks.CurrAmount == 0)
						{
							_api.UI.hudDisplay.ShowMessageHintOntimer("notenoughchalk", 5.0f);
						}
						else _api.UI.hudDisplay.ShowMessageHintOntimer("notrightnow", 5.0f);
					}

					_api.interactionController.PlayDoodleSound((int)DoodleSoundEffect.FailedToDraw);
				}
				return;
			}

			if (entity.hasControl)
				_api.interactionController.PlayDoodleSound((int)DoodleSoundEffect.Draw);

			// Only the owner spawns the networked doodle, and only on a "Doodle" surface.
			if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Doodle") && entity.isOwner) {
				float angle = Vector3.Angle(ray.direction, hit.normal);
				Vector3 cross = Vector3.Cross(ray.direction, hit.normal);
				// f is 0 when the ray hits the wall straight on and grows toward ±1 as it grazes,
				// with its sign taken from cross.y; e.g. an angle of 135 degrees and positive
				// cross.y give f = -0.25.
				float f = (180.0f - angle) * (cross.y > 0 ? -1 : 1) / 180.0f;

				int id = state.invChalks.curDoodleList[state.invChalks.curDoodleIndex];

				// The doodle faces into the wall and is rolled about the normal by f × 80 degrees,
				// so the roll stays within ±80; the f = -0.25 above gives -20 degrees.
				Quaternion orientation = Quaternion.AngleAxis((f * 80.0f), -hit.normal) * Quaternion.LookRotation(-hit.normal);
				// This local entity is the new doodle and hides the field; this.entity is still
				// the drawing player.
				BoltEntity entity = BoltNetwork.Instantiate(BoltPrefabs.DoodlePlayer, hit.point, orientation);
				// Parenting to the hit collider's parent makes the doodle follow that object.
				entity.transform.SetParent(hit.collider.transform.parent);

				DoodleController doodle = entity.GetComponent<DoodleController>();
				doodle.SetMetadata(this.entity, id);

				// Each placement uses one chalk and starts the 10-frame throttle.
				this.state.invChalks.CurrAmount--;
				doDoodleActionFrame = BoltNetwork.ServerFrame;

				//Tutorial event hook
				if (_api.mapgen.isTutorial)
				{
					_api.tutorialManager.PlayTutorialSequence("useChalk");
				}

				if (Helpers.LoadedAugment(state, PlayerUpgradeType.CharactersUpgrade, 3))
				{
					//If the player can escape from monster, do it now that they've drew stuff!
					this.state.invBottles.AugmentEscapeTriggered();
				}
			}
		}

        /// <summary>
        /// After the delay, removes recording focusID by shifting later entries down one and
        /// clearing the last; e.g. [a,b,c] with focusID 0 becomes [b,c,-1] with count 2.
        /// </summary>
        IEnumerator RemoveRecording(int focusID, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            int curMax = state.invRecs.curCollectedCount;

            for (int i = focusID; i < curMax; i++)
            {
                if (i + 1 < curMax)
                {
                    state.invRecs.Collected[i] = state.invRecs.Collected[i + 1];
                    state.invRecs.playTime[i] = state.invRecs.playTime[i + 1];
                }
                else if (i == curMax - 1)
                {
                    state.invRecs.Collected[i] = -1;
                    state.invRecs.playTime[i] = 0.0f;
                }
            }

            state.invRecs.curCollectedCount -= 1;
            // A focus index left pointing one past the new end is moved back to the last entry.
            if (state.invRecs.curFocusIndex == state.invRecs.curCollectedCount)
                state.invRecs.curFocusIndex -= 1;
            _api.UI.hudControls.UpdateRecordingCache();
        }
	}
}

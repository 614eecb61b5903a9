/*
 * Repeats the caster's last used ability by forwarding both the usability check and the effect to
 * the ability stored in invBottles.lastUsedAbilityID. IDs of 1 or lower count as nothing to copy.
 */
using UnityEngine;

namespace Dollhouse
{
	public class AbilityCopy_Katherine : Ability
	{
		private void Awake()
		{
			_api = DollhouseAPI.Instance;
		}

		public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			IPlayerState state = playerEntity.GetState<IPlayerState>();
			if (state.invBottles.lastUsedAbilityID > 1)
			{
				Ability ability = _api.abilities.GetAbility(state.invBottles.lastUsedAbilityID, -1, isMonster: false);
				if (ability == null)
				{
					return false;
				}
				return ability.CanIUse(playerEntity, ray, out hit);
			}
			return false;
		}

		public override void EffectOn(BoltEntity playerEntity)
		{
			if (playerEntity == null || !playerEntity.StateIs<IPlayerState>()) { 
				return; 
			} 
			// The lens flash plays on the controlling client before the ability lookup, so it
			// shows even when there is nothing to copy.
			if (playerEntity.hasControl) {
				Debug.Log("Flash");
				_api.swarmManager.lensDamage.Flash(0.1f, 1f, 1f, 1f);
			}
			IPlayerState state = playerEntity.GetState<IPlayerState>();
			if (state.invBottles.lastUsedAbilityID > 1)
			{
				Ability ability = _api.abilities.GetAbility(state.invBottles.lastUsedAbilityID, -1, isMonster: false);
				if (ability == null)
				{
					return;
				}
				ability.EffectOn(playerEntity);
			}
		}
	}
}

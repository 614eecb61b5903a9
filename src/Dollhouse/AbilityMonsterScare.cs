/*
 * Triggers a scare through the scares manager and ends the ability within the same EffectOn call.
 */
using UnityEngine;

namespace Dollhouse
{
	public class AbilityMonsterScare : Ability
	{
		public AbilityMonsterScare()
		{
			
		}

		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);
            _api.scaresManager.Scare(false);
            EffectOff(playerEntity);
		}
	}
}

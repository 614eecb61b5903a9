using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
	/// <summary>
	/// A brief effect that ends after 0.1 seconds.
	/// </summary>
	public class AbilityMonsterInvisible : Ability
	{
		public AbilityMonsterInvisible()
		{
		}

		// Generic ability calls called by the controller:
		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);

			// On peers without control, the coroutine never runs, so EffectOff is not called here.
			if (!playerEntity.hasControl)
				return;
			
            StartCoroutine(EffectTracking(playerEntity));
		}

		private IEnumerator EffectTracking(BoltEntity playerEntity)
		{
			// Wait a bit so that the OnEnter triggers for any
			// lockers that the player's in when this is fired off...
			yield return new WaitForSeconds(0.1f);

			EffectOff(playerEntity);
			yield break;
		}
	}
}

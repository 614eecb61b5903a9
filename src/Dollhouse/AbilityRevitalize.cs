namespace Dollhouse
{
	/// <summary>
	/// Grants one of each inventory item type that isn't full, spaced out over time, and ends the
	/// ability right away.
	/// </summary>
	public class AbilityRevitalize : Ability
	{
		public AbilityRevitalize()
		{

		}

		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);

            // Gives 1 of each inventory item the player isn't full on
            StartCoroutine(DelayedAddThings(playerEntity));
			
            // EffectOff runs at once, before the coroutine has finished, so the items keep
            // arriving after the ability has ended.
            EffectOff(playerEntity);
		}

        private System.Collections.IEnumerator DelayedAddThings(BoltEntity playerEntity)
        {
            // Each item type goes up by at most one, and only while it is below its MaxAmount. A
            // full slot is skipped with no wait.
            IPlayerState pState = playerEntity.GetState<IPlayerState>();

            // Try to add a new chalk if the player isn't full
            if (pState.invChalks.CurrAmount < pState.invChalks.MaxAmount)
            {
                pState.invChalks.CurrAmount++;
                // There is a 0.3 second gap after each item added, so four additions take up to
                // 1.2 seconds.
                yield return new UnityEngine.WaitForSeconds(0.3f);
            }

            // Try to add a new bottle if the player isn't full
            if (pState.invBottles.CurrAmount < pState.invBottles.MaxAmount)
            {
                pState.invBottles.CurrAmount++;
                yield return new UnityEngine.WaitForSeconds(0.3f);
            }

            // Try to add a new key if the player isn't full
            if (pState.invKeys.CurrAmount < pState.invKeys.MaxAmount)
            {
                pState.invKeys.CurrAmount++;
                yield return new UnityEngine.WaitForSeconds(0.3f);
            }

            // Try to add a new lens if the player isn't full
            if (pState.invLens.CurrAmount < pState.invLens.MaxAmount)
            {
                pState.invLens.CurrAmount++;
                yield return new UnityEngine.WaitForSeconds(0.3f);
            }

            // Try to add a new health pack
            pState.invLens.numHealthpacks++;
            
            yield break;
        }
	}
}

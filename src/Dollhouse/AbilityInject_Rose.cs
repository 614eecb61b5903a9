/*
 * Makes Rose's ability fire every other ability in the player's `invBottles.abilityIDs` whose
 * CanIUse check passes, using a ray cast from the player's camera. It then calls EffectOff for
 * itself.
 */
using UnityEngine;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    // Activated ability that triggers all other activated ability effects.
    public class AbilityInject_Rose : Ability
    {
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            if (playerEntity == null || !playerEntity.StateIs<IPlayerState>()) return;

            var state = playerEntity.GetState<IPlayerState>();
            var abilityIDs = state.invBottles.abilityIDs;

            foreach (int code in abilityIDs)
            {
                // IDs of 1 or less are not looked up or fired.
                if (code <= 1) continue;
                Ability codeAbility = _api.abilities.GetAbility(code, -1);
                if (codeAbility == null) return;

                Camera playerCam = playerEntity.GetComponentInChildren<Camera>(true);
                // The ray comes from the first camera found under the player, inactive ones
                // included. It is rebuilt for each ability checked.
                Ray _camRay = new Ray(playerCam.transform.position, playerCam.transform.forward);

                RaycastHit hit;
                if (codeAbility.CanIUse(playerEntity, _camRay, out hit)) {
                    codeAbility.EffectOn(playerEntity);
                }
            }
            EffectOff(playerEntity);
        }
        
    }
}

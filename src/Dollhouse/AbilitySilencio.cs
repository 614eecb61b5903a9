/*
 * Mutes a player's footsteps for effectDuration and restores full volume when the effect ends.
 * EffectOn caches each entity's FootstepController in a dictionary, sets its volume to zero and
 * starts a timer that stretches while the local player is paused. EffectOff sets the cached
 * controller back to one before the base call, and Setup empties the cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
	public class AbilitySilencio : Ability
	{
        private Dictionary<BoltEntity, FootstepController> footsteppers = new Dictionary<BoltEntity, FootstepController>();

		public AbilitySilencio()
		{
			
		}

        private void Start()
        {
            this._api = Singleton<DollhouseAPI>.Instance;    
        }
        
        public override void Setup()
        {
            footsteppers.Clear();
        }

		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);

            // Get the footstep controller and zero out the volume
            footsteppers[playerEntity] = playerEntity.GetComponentInChildren<FootstepController>();
			// The entry was just written, so this only checks whether a FootstepController was
			// found; a null entry is skipped.
			if (footsteppers.ContainsKey(playerEntity) && footsteppers[playerEntity])
            {
                footsteppers[playerEntity].SetFootstepVolume(0f);
			}

			StartCoroutine(EffectTracking(playerEntity));
		}

		private IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            var startTime = BoltNetwork.ServerTime;
            while(BoltNetwork.ServerTime - startTime < effectDuration) {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                    startTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
			}

			EffectOff(playerEntity);
			yield break;
		}

		public override void EffectOff(BoltEntity playerEntity)
		{
			if (footsteppers.ContainsKey(playerEntity) && footsteppers[playerEntity])
            {
                footsteppers[playerEntity].SetFootstepVolume(1f);
			}

			base.EffectOff(playerEntity);
		}
	}
}

/*
 * Flashes every other player within effectRange of the caster. For a single-player local caster it
 * also shows a shatter image effect and fades it out before ending the ability. On clients that
 * own or control a target, flash strength is effectDuration over that target's eyeHealDuration,
 * clamped to 0–1. ApplyFlashedEffect runs for every target in range. The coroutine holds for
 * effectDuration minus half a second, then spends the last half second fading, and both waits
 * stretch while the local player is paused.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    public class AbilityShatter : Ability
    {
        [Header("Shatter Specific Variables")]
        [SerializeField]
        private float effectRange = 102.4f;

        public AbilityShatter()
        {

        }
        
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            foreach (BoltEntity otherEntity in _api.multiplayer.allPlayerEntities)
            {
                if (otherEntity == playerEntity) continue;

                if (Vector3.Distance(
                        playerEntity.transform.position,
                        otherEntity.transform.position
                    ) < effectRange
                )
                {
                    var con = otherEntity.GetComponent<PlayerController.PlayerController>();

                    if (otherEntity.hasControl || otherEntity.isOwner) {
                        // For example, an effectDuration of 3 with an eyeHealDuration of 6 gives
                        // 0.5, and any duration at or beyond the heal time gives a full 1.
                        var flashPct = Mathf.Clamp01(effectDuration / con.eyeHealDuration);
                        con.StruckByAmount(flashPct, Vector3.zero, true);
                    }

                    con.ApplyFlashedEffect();
                }
            }

            StartCoroutine(EffectTracking(playerEntity));
        }
        
        private IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            ImageEffectsController _imCon = null;
            
            if (_api.gameManager.IsSinglePlayer)
            {
                if (playerEntity == _api.localPlayerEntity)
                {
                    _imCon = _api.swarmManager.focus.monsterCam.GetComponent<ImageEffectsController>();
                    _imCon.SetShatterEffect(0.5f);
                }
            }

            var extraTime = 0.5f;
            var startTime = Time.time;
            while (Time.time - startTime < effectDuration - extraTime)
            {
                // Moving the start forward by each paused frame's delta stops paused time from
                // counting toward the effect.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                    startTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            startTime = Time.time;
            while (Time.time - startTime < extraTime)
            {
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                    startTime += Time.deltaTime;

                if (_imCon)
                {
                    // Fades from 0.5 (extraTime, matching the value set at the start) down to 0
                    // over the final half second; a quarter second in gives 0.25.
                    var fadeMag = Mathf.Lerp(extraTime, 0f,  (Time.time - startTime) / extraTime);
                    _imCon.SetShatterEffect(fadeMag);
                }

                yield return new WaitForEndOfFrame();
            }

            // Zeroing after the loop clears whatever the last fade frame left behind.
            if (_imCon)
                _imCon.SetShatterEffect(0f);

            EffectOff(playerEntity);
        }

        public override void EffectOff(BoltEntity playerEntity)
        {
            base.EffectOff(playerEntity);
        }
    }
}

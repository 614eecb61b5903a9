/*
 * Runs the Detach ability. EffectOn has the player's PlayerController apply invisibility for
 * effectDuration and starts a tracking coroutine. For the controlling player, the coroutine flips
 * the ImageEffectsController detach animation target between 0.8 and 1.0 once per second. After
 * EffectOff it resets the target to 0. The loop is timed on server time, shifts its start while
 * globally paused, and stops early when the level is exited.
 */
using Dollhouse;
using UnityEngine;
using System.Collections;

namespace Dollhouse
{
    public class AbilityDetach : Ability
    {
        [Header("Detach Specific Variables")] public float fadeOutSpeed = 1.5f;

        void Start()
        {
            _api = DollhouseAPI.Instance;
        }

        /// <summary>
        /// Applies the Ability's effect to the player
        /// </summary>
        /// <param name="playerEntity"></param>
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);
            Dollhouse.PlayerController.PlayerController pc = playerEntity.GetComponent<Dollhouse.PlayerController.PlayerController>();
            if (pc)
            {
                pc.ApplyInvisibility(effectDuration);
            }

            StartCoroutine(EffectTracking(playerEntity));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            // The camera and its ImageEffectsController are read from the local player for every
            // entity, but they are only driven when this client controls the entity.
            Camera playerCam = _api.localPlayer.playerCam;
            ImageEffectsController imCon = playerCam.GetComponent<ImageEffectsController>();
            float startTime = BoltNetwork.ServerTime;
            if (playerEntity.hasControl)
            {
                imCon.SetDetachAnimTarget(1.0f);
            }

            // curPlayTime starts at 1, so the first frame already passes the threshold and sets
            // the target to 0.8. After that it toggles about every second: 0.8, 1.0, 0.8 and so
            // on.
            int curSwapVal = 1;
            float curPlayTime = 1f;

            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                if(_api.exitedLevel) break; // catch for exiting game
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                {
                    startTime += Time.deltaTime;
                }

                if (playerEntity.hasControl)
                {
                    curPlayTime += Time.deltaTime;
                    if (curPlayTime > 1.0f)
                    {
                        curPlayTime -= 1.0f;
                        curSwapVal = 1 - curSwapVal;
                        if (curSwapVal == 0)
                        {
                            imCon.SetDetachAnimTarget(0.8f);
                        }
                        else
                        {
                            imCon.SetDetachAnimTarget(1.0f);
                        }
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            // EffectOff runs before the visual target is reset to 0, and the reset is only done on
            // the controlling client.
            EffectOff(playerEntity);
            if (playerEntity.hasControl)
            {
                imCon.SetDetachAnimTarget(0.0f);
            }
        }
    }
}

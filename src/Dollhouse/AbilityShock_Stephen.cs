/*
 * Gives Stephen's ability its effect: a proximity audio and screen cue that runs all the time,
 * plus an activated reveal of the nearest recording pickup. Update runs only when the local
 * player's `characterID` is 11. At each level start it spawns an audio object. Every frame it sets
 * that object's volume and the ImageEffectsController's Stephen target from how close the nearest
 * other player is, mixed with slow Perlin noise. The level is damped while the ability is active.
 * EffectOn records the closest recording's outline for the player. EffectTracking shows that
 * outline with a HUD indicator and a brief LUT flash on the reveal camera, hides it near the end,
 * and cleans up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UnityEngine;
using UnityEngine.PostProcessing;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class AbilityShock_Stephen : Ability
    {
        [Header("Stephen specific section")]
        [SerializeField] private GameObject audioSourcePrefab;
        /// <summary>
        /// Set once the audio object and `imCon` exist for the current level. The exit branch in
        /// Update tears them down and clears the flag.
        /// </summary>
        bool isTracking = false;
        Camera revealCam;
        ImageEffectsController imCon;

        void Update()
        {
            if (!BoltNetwork.IsRunning) return;
            if (BoltNetwork.IsConnected && _api.gameManager.IsSinglePlayer) return;

            if (_api.exitedLevel && isTracking)
            {
                // On level exit the screen effect is zeroed, and the spawned audio objects are
                // destroyed before the flag is reset.
                imCon.SetStephenAnimTarget(0f);
                foreach (Transform transform in audioTransforms)
                {
                    Destroy(transform.gameObject, 0.1f);
                }
                audioTransforms.Clear();
                Destroy(baseAudioTransform.gameObject);
                baseAudioTransform = null;
                isTracking = false;
            }

            if (!_api.levelStarted || _api.exitedLevel) return;

            IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
            if (state.characterID != 11) return; // Get out if we are not Stephen

            if (_api.levelStarted && !isTracking)
            {// This is needed because all players might not be in the level at the same time and might start the game later 
                Camera cam = _api.localPlayer.playerCam;
                imCon = cam.GetComponent<ImageEffectsController>();

                // The audio object spawns at a random yaw and is parented to this ability, so
                // Setup can find and destroy it.
                GameObject go = Instantiate(audioSourcePrefab, Vector3.zero, Quaternion.AngleAxis(Random.Range(-180, 180f), Vector3.up));
                baseAudioTransform = go.transform;
                go.transform.SetParent(transform);

                isTracking = true;
            }
            // Simulation here
            float distValue = 0;
            float targetAmp = 0;

            List<BoltEntity> allPlayers = _api.multiplayer.allPlayerEntities.ToList();
            allPlayers.Remove(_api.localPlayerEntity);

            List<float> distanceList = allPlayers.ConvertAll<float>(delegate(BoltEntity p) { return Vector3.Distance(_api.localPlayerEntity.transform.position, p.transform.position); } );

            // The nearest other player's distance is scaled, cubed and inverted. With
            // `maxListenDist` 100, a distance of 50 gives 1 − 0.5³ = 0.875. At 100 or more it
            // gives 0. With no other players it stays 0.
            if (distanceList.Count > 0)
            {
                distanceList.Sort();
                distValue = Mathf.Clamp01(distanceList[0] / maxListenDist);
                distValue = distValue * distValue * distValue;
                distValue = 1f - distValue;
            }

            baseAudioTransform.position = _api.localPlayerEntity.transform.position;

            // Other effect here
            float otherSoundEffect = Mathf.Clamp01((Mathf.PerlinNoise(Time.time * 0.05f, 0)) * 2f - 1f);
            targetAmp = Mathf.Max(0.75f * otherSoundEffect, distValue);
            
            // `curVal` eases toward 0.1 while the ability is active and back toward 1 otherwise.
            // This damps the cue during use without a sudden jump.
            curVal = (IsActive(_api.localPlayerEntity)) ? Mathf.Lerp(curVal, 0.1f, Time.deltaTime) : Mathf.Lerp(curVal, 1f, Time.deltaTime);
            targetAmp = Mathf.Clamp01(targetAmp * curVal);

            AudioSource aSource = baseAudioTransform.GetComponentInChildren<AudioSource>();
            aSource.volume = targetAmp;
            imCon.SetStephenAnimTarget(targetAmp);
            // Small noise-driven yaw drift of at most ±2.5 degrees per frame.
            baseAudioTransform.Rotate(0f, 5 * (Mathf.PerlinNoise(0, Time.time * 0.4f) - 0.5f), 0);
        }

        /// <summary>
        /// Distance at which the proximity term reaches zero.
        /// </summary>
        [SerializeField] float maxListenDist = 100;
        List<Transform> audioTransforms = new List<Transform>();

        float curVal = 1.0f;

        /// <summary>
        /// The recording outline chosen for each player by EffectOn. EffectTracking reads the entry
        /// and removes it at the end.
        /// </summary>
        Dictionary<BoltEntity, OutlineController> closestOutline = new Dictionary<BoltEntity, OutlineController>();
        Transform baseAudioTransform;
        public override void Setup()
        {
            base.Setup();
            closestOutline.Clear();
            // The audio object is destroyed so the next Update spawns a fresh one, and
            // `isTracking` is reset to allow that.
            if (baseAudioTransform) Destroy(baseAudioTransform.gameObject);
            baseAudioTransform = null;
            isTracking = false;
        }

        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            if (animationID != -1)
            {
                PlayerController.PlayerController controller = playerEntity.GetComponent<PlayerController.PlayerController>();
                if (controller != null)
                {
                    controller.DoAbilityAnimation(animationID);

                }
                else
                {
                    Animator anim = playerEntity.GetComponentInChildren<Animator>();
                    if (anim != null)
                    {
                        anim.SetTrigger("DoAbility");
                        anim.SetInteger("AbilityAnimID", animationID);
                    }
                }
            }

            // The nearest recording is measured from playerEntity.
            List<RecordingController> pickupRecList = _api.pickups.CurRecordingPickups;
            // Null recordings are skipped. The outline is stored only if a closest recording was
            // found, so later lookups check for the key first.
            if (pickupRecList.Count > 0) {

                // Closest Recording
                RecordingController closestRecording = null;
                float closestDist = float.MaxValue;
                foreach (RecordingController recController in pickupRecList)
                {
                    if (recController == null) continue;
                    float testDist = Vector3.Distance(playerEntity.transform.position, recController.transform.position);
                    if (testDist < closestDist)
                    {
                        closestDist = testDist;
                        closestRecording = recController;
                    }
                }

                if (closestRecording)
                {
                    closestOutline[playerEntity] = closestRecording.GetComponentInChildren<OutlineController>();
                }
            }

            StartCoroutine(EffectTracking(playerEntity, BoltNetwork.ServerTime));
        }

        IEnumerator EffectTracking(BoltEntity playerEntity, float startTime)
        {
            PostProcessingController postfx = null;

            if (playerEntity.hasControl)
            {
                Camera playerCam = _api.localPlayer.playerCam;
                playerCam = _api.localPlayer.playerCam;
                // The "RecordingOutline" layer is ORed into the reveal camera's mask, keeping
                // whatever else it already renders.
                revealCam = playerCam.transform.Find("RevealCamera").GetComponent<Camera>();
                revealCam.cullingMask |= 1 << LayerMask.NameToLayer("RecordingOutline");
                revealCam.gameObject.SetActive(true);

                if (closestOutline.ContainsKey(playerEntity))
                {
                    closestOutline[playerEntity].Show();
                    _api.UI.hudDisplay.InterestIndicatorAdd(closestOutline[playerEntity].transform, InterestIndicatorType.StephenRec);
                    _api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.StephenRec);
                }

                postfx = playerCam.GetComponent<PostProcessingController>();
                postfx.enableUserLut = true;
            }
            bool hidden = false;

            while (BoltNetwork.ServerTime - startTime < effectDuration)
            {
                if (postfx)
                {
                    float curDuration = BoltNetwork.ServerTime - startTime;
                    float currDurationLeft = effectDuration - curDuration;

                    // LUT flash timing: the contribution rises from 0 to 1 over the first 0.1 s.
                    // It falls back to 0 by 0.3 s, since t is clamped, and after 0.35 s the LUT is
                    // switched off.
                    if (curDuration < 0.1f)
                    {
                        float t = curDuration / 0.1f;
                        postfx.userLut.contribution = Mathf.Lerp(0f, 1f, t);
                    }
                    else if (curDuration < 0.35f)
                    {
                        float t = (curDuration - 0.1f) / 0.2f;
                        postfx.userLut.contribution = Mathf.Lerp(1f, 0f, Mathf.Clamp01(t));
                    }
                    else if (curDuration > 0.35f && postfx.enableUserLut)
                    {
                        postfx.userLut.contribution = 0f;
                        postfx.enableUserLut = false;
                    }

                    // The outline and indicator hide when 20% of the duration is left, for example
                    // at 8 s of 10 s. This sits inside the `postfx` check, so it happens only for
                    // the controlling player.
                    if (currDurationLeft <= effectDuration * 0.2f && !hidden)
                    {
                        if (closestOutline.ContainsKey(playerEntity))
                        {
                            closestOutline[playerEntity].Hide();
                            _api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.StephenRec);
                        }
                        hidden = true;
                    }
                }

                yield return new WaitForEndOfFrame();
            }


            // A half-second grace period after the duration before the indicator and layer are
            // removed.
            yield return new WaitForSeconds(0.5f);
            if (playerEntity.hasControl)
            {
                if (closestOutline.ContainsKey(playerEntity))
                {
                    _api.UI.hudDisplay.InterestIndicatorRemove(closestOutline[playerEntity].transform);
                    closestOutline.Remove(playerEntity);
                }

                
                revealCam.cullingMask &= ~(1 << LayerMask.NameToLayer("RecordingOutline"));
                // The reveal camera is deactivated only if no other layer is left in its mask.
                if (revealCam.cullingMask == 0)
                {
                    revealCam.gameObject.SetActive(false);
                }
            }
            EffectOff(playerEntity);
        }

        
    }
}

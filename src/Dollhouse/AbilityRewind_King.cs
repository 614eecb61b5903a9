/*
 * Gives King's rewind ability its effect: every player whose `characterID` equals 1 is sent back
 * to where they stood about `totalTrackedDuration` seconds earlier. Update samples those players'
 * positions `updatesPerSecond` times a second into a capped list, and restarts sampling at each
 * level start. While the ability is selected, the controlling player gets a HUD indicator that
 * follows the oldest sample. EffectOn teleports the owner to that sample and calls the bottle's
 * recovery hook. A separate coroutine pulses the camera's field of view for two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.PlayerController;

namespace Dollhouse
{
    public class AbilityRewind_King : Ability
    {
        /// <summary>
        /// Set once `pastPositions` has been seeded for the current level. It is cleared on level
        /// exit and in Setup, so the next Update reseeds.
        /// </summary>
        bool isTracking = false;
        float lastTrackedTime;

        /// <summary>
        /// Handle to the running indicator coroutine, kept so Select and Deselect can stop it
        /// before anything else runs.
        /// </summary>
        IEnumerator localIndicatorIenu = null;
        Transform localIndicatorTransform = null;

        [Header("King's Rewind Visual Settings")]
        [SerializeField, Range(30f, 180f)] float minFoV = 45f;
        [SerializeField, Range(30f, 180f)] float maxFoV = 120f;
        [SerializeField, Range(0f, 20f)] float distortSpeed = 5f;
        [SerializeField, Range(1, 10)] int updatesPerSecond = 5;
        [SerializeField, Range(1, 30)] float totalTrackedDuration = 10f;
        /// <summary>
        /// Rolling position history per tracked player, oldest first. CanIUse and EffectOn both
        /// depend on the player having an entry here.
        /// </summary>
        Dictionary<BoltEntity, List<Vector3>> pastPositions = new Dictionary<BoltEntity, List<Vector3>>();
        /// <summary>
        /// Set to false by Deselect to end the LocalPositionTracking loop.
        /// </summary>
        bool localIsTracking;
        void Update()
        {
            if (!BoltNetwork.IsRunning) return;
            if (BoltNetwork.IsConnected && _api.gameManager.IsSinglePlayer) return;

            var players = _api.multiplayer.allPlayerEntities;

            if (_api.exitedLevel && isTracking)
            {
                isTracking = false;
            }

            if (!_api.levelStarted || _api.exitedLevel) return;

            if (_api.levelStarted && !isTracking)
            {// This is needed because all players might not be in the level at the same time and might start the game later
                pastPositions.Clear();
                foreach (BoltEntity player in players)
                {
                    if (player.GetState<IPlayerState>().characterID == 1)
                        pastPositions[player] = new List<Vector3>();
                }
                isTracking = true;
            }

            if (!isTracking) return;

            // Throttles sampling. At 5 updates per second, a new sample is taken only when 0.2 s
            // have passed since the last one.
            if (Time.time - lastTrackedTime < 1f / updatesPerSecond) return;
            lastTrackedTime = Time.time;

            foreach (BoltEntity player in pastPositions.Keys)
            {
                // Caps each list at `totalTrackedDuration * updatesPerSecond` entries by dropping
                // the oldest. With 10 s and 5 per second, the list holds 50 samples, so index 0 is
                // about 10 s old.
                if (pastPositions[player].Count == totalTrackedDuration * updatesPerSecond)
                {
                    pastPositions[player].RemoveAt(0);
                }
                pastPositions[player].Add(player.transform.position);
            }
        }
        public override void Select(BoltEntity playerEntity)
        {
            base.Select(playerEntity);
            if (playerEntity.hasControl)
            {
                // Any earlier indicator coroutine is stopped first, so reselecting never leaves
                // two running.
                if (localIndicatorIenu != null)
                    StopCoroutine(localIndicatorIenu);
                _api.UI.hudDisplay.InterestIndicatorAdd(localIndicatorTransform, InterestIndicatorType.KingRewind);

                localIndicatorIenu = LocalPositionTracking(playerEntity);
                StartCoroutine(localIndicatorIenu);
            }
        }
        public override void Deselect(BoltEntity playerEntity)
        {
            base.Deselect(playerEntity);
            if (playerEntity.hasControl)
            {
                localIsTracking = false;
                if (localIndicatorIenu != null)
                    StopCoroutine(localIndicatorIenu);
                _api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.KingRewind);
                _api.UI.hudDisplay.InterestIndicatorRemove(localIndicatorTransform);
            }
        }

        IEnumerator LocalPositionTracking(BoltEntity playerEntity)
        {
            bool isShowing = false;
            localIsTracking = true;
            while (localIsTracking)
            {
                
                if (_api.exitedLevel)
                {
                    Deselect(playerEntity);
                    yield break;
                }


                // The indicator moves only for tracked players. It eases toward the oldest sample
                // at a rate of `deltaTime * 5` per frame, which is about 8% of the gap per frame
                // at 60 fps.
                if (localIndicatorTransform && pastPositions.ContainsKey(playerEntity))
                {
                    Vector3 target = pastPositions[playerEntity][0];
                    localIndicatorTransform.position = Vector3.Lerp(localIndicatorTransform.position, target, Time.deltaTime * 5);

                    // Show vs Hide
                    if (Vector3.Distance(localIndicatorTransform.position, playerEntity.transform.position) > 12)
                    {
                        if (!isShowing)
                        {
                            isShowing = true;
                            _api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.KingRewind);
                        }
                    } else if (isShowing)
                    {
                        isShowing = false;
                        _api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.KingRewind);
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }

        public override void Setup()
        {
            base.Setup();
            pastPositions.Clear();
            isTracking = false;

            // The indicator object is created only once and parented to this ability, so repeated
            // Setup calls reuse it.
            if (localIndicatorTransform == null)
            {
                GameObject emptyObj = new GameObject("King's Indicator");
                localIndicatorTransform = emptyObj.transform;
                localIndicatorTransform.SetParent(transform);
            }
        }

        /// <summary>
        /// Usable only by players that have a position history, which Update gives only to players
        /// with `characterID` 1. The out `hit` is always empty.
        /// </summary>
        public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (!pastPositions.ContainsKey(playerEntity))
            {
                return false;
            }
            return true;
        }
        public override void EffectOn(BoltEntity playerEntity)
        {
            base.EffectOn(playerEntity);

            StartCoroutine(EffectTracking(playerEntity));

            // The visual coroutine runs on every peer, but only the owner moves the transform and
            // changes `invBottles`.
            if (!playerEntity.isOwner) return;
        
            if (pastPositions.Count == 0 || !pastPositions.ContainsKey(playerEntity)) return;

            List<Vector3> trackedPos = pastPositions[playerEntity];
            // Index 0 is the oldest stored sample, so the player goes back by roughly the full
            // tracked window.
            Vector3 oldPos = trackedPos[0];

            playerEntity.transform.position = oldPos;
            IPlayerState state = playerEntity.GetState<IPlayerState>();
            state.invBottles.AugmentRecoverActivate();
            EffectOff(playerEntity);
        }

        IEnumerator EffectTracking(BoltEntity playerEntity)
        {
            Camera playerCam = null;
            float defaultFoV = 60;

            if (playerEntity.hasControl)
            {
                playerCam = _api.localPlayer.playerCam;
                defaultFoV = playerCam.fieldOfView;

                float startTime = BoltNetwork.ServerTime;

                // A two-second FOV pulse on the controlling camera. It eases toward `maxFoV` for
                // the first 0.4 s, then toward `minFoV` until 0.8 s, then back to the FOV it had
                // at the start.
                while (BoltNetwork.ServerTime - startTime < 2f)
                {
                    float curProgress = BoltNetwork.ServerTime - startTime;

                    if (curProgress < 0.4f && playerCam.fieldOfView < maxFoV)
                    {
                        playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, maxFoV, Time.deltaTime * distortSpeed);
                    }
                    else if (curProgress >= 0.4f && curProgress < 0.8f)
                    {
                        playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, minFoV, Time.deltaTime * distortSpeed);
                    } else if (curProgress >= 0.8f)
                    {
                        playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, defaultFoV, Time.deltaTime * distortSpeed);
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }
}

/*
 * Switches a player's view between their own camera and the monster camera, and runs a scan that
 * marks nearby recordings on the HUD for a limited time. CanIUse gates swapping on game mode,
 * monster scare state, an in-progress transition, lens shatter and a cooldown stored in the
 * networked player state. DoSwap flips the active state, records the swap time and runs
 * EyelidSwap, which closes the eyelids, applies SetSwapStateTo and reopens them. CompletScanning
 * restarts _ScannerTracker, which marks up to indicationCount recordings and keeps them shown
 * while the player is swapped and for a timed window afterward.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Dollhouse.AI;

namespace Dollhouse
{
	public class AbilitySightSwap : Ability
	{
		[Header("Sightswap settings")]
		[Range(1f, 120f)]
		public float cooldownDuration = 60f;
		
		[Header("Scanning settings")]
        [SerializeField][Range(5f, 60f)]
        private float indicationDuration = 10f;
        [SerializeField][Range(1, 5)]
        private int indicationCount = 3;
        public enum ScanAudioType {
            Denied,
            Start,
            Abort,
            Success,
            Failure,
            Kicked
        }
        [SerializeField]
        private AudioClip startSwapClip;
        [SerializeField]
        private AudioClip stopSwapClip;
        [Space(5f)]
        [SerializeField]
        private AudioSource scanSource;
        [SerializeField]
        private AudioClip scanDeniedClip;
        [SerializeField]
        private AudioClip scanStartClip;
        [SerializeField]
        private AudioClip scanLoopClip;
        [SerializeField]
        private AudioClip scanAbortClip;
        [SerializeField]
        private AudioClip scanSuccessClip;
        [SerializeField]
        private AudioClip scanFailureClip;
        [SerializeField]
        private AudioClip scanKickedClip;
        [SerializeField]
        private List<string> _abortTaunts = new List<string>();
        [SerializeField]
        private List<string> _kickTaunts = new List<string>();

		/// <summary>
		/// Entities in the middle of an eyelid transition. CanIUse refuses them until EyelidSwap
		/// removes them, 0.3 s after it starts.
		/// </summary>
		private HashSet<BoltEntity> inSwapTransition = new HashSet<BoltEntity>();
        /// <summary>
        /// Recordings marked by the running scan, kept so a restarted scan can remove their
        /// indicators first.
        /// </summary>
        private HashSet<Transform> revealedRecs = new HashSet<Transform>();

        IEnumerator swapIenu;
		
		public AbilitySightSwap()
		{
		}

        public IEnumerable<string> abortTaunts { get { return _abortTaunts; } }
        public IEnumerable<string> kickTaunts { get { return _kickTaunts; } }

		public override void Setup()
		{
			base.Setup();
			inSwapTransition.Clear();
		}     

        /// <summary>
        /// Pauses and resumes soundEffect only when it is set to loop; a non-looping source is
        /// never touched here.
        /// </summary>
        private void Update()
        {
            if (_api.enableGlobalPausing)
            {
                if (_api.localPlayer.paused) {
                    if (soundEffect && soundEffect.loop && soundEffect.isPlaying)
                    {
                        soundEffect.Pause();
                    }
                }
                else
                { 
                    if (soundEffect && soundEffect.loop && !soundEffect.isPlaying)
                    {
                        soundEffect.UnPause();
                    }
                }
            }
        }
		
		public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
		{
            // The hit is returned empty because sight swap uses no raycast target.
            hit = new RaycastHit();
            var pState = playerEntity.GetState<IPlayerState>();
            
            if (!_api.gameManager.IsSinglePlayer && _api.multiplayer.IsUnderRoseEffect(playerEntity))
            {
                return false;
            }

            if (_api.gameManager.IsSinglePlayer && _api.swarmManager.CanPlayerKillMonster)
            {
                return false;
            }

            if (_api.gameManager.IsSinglePlayer
                && _api.swarmManager.focus
                && _api.swarmManager.focus.scareType == MonsterScareType.Ivy
                && _api.swarmManager.focus.ivyDoingScare
                )
			{
                return false;
            }

            if (inSwapTransition.Contains(playerEntity))
            {
                return false;
            }

            // The cooldown has passed when more than cooldownDuration seconds have gone by since
            // the last swap, or when lastSwappedTime is negative. With the default 60, a swap at
            // server time 100 allows the next one just after 160. The positive infinity set by
            // LockSightswap makes the elapsed time negative infinity, so the cooldown never
            // passes.
            var cooldownPassed = (BoltNetwork.ServerTime - pState.lastSwappedTime > cooldownDuration || pState.lastSwappedTime < 0f);
            var isActivePlayer = IsActive(playerEntity);
            
            // A shattered lens (shatterVal above zero) blocks swapping in but still lets a swapped
            // player swap back out.
            if (pState.invLens.shatterVal > 0f && !isActivePlayer)
            {
                return false;
            }

            // On the first level in single player, a locked sightswap (infinite last swap time)
            // keeps a swapped player from swapping back until UnlockSightswap runs.
            if (_api.gameManager.IsSinglePlayer
                && _api.progressData.curLevel == 0
                && isActivePlayer
                && Single.IsInfinity(pState.lastSwappedTime)
                )
            {
                return false;
            }

            // A swapped player passes once the earlier checks allow it; a player who is not
            // swapped needs the cooldown to have passed or an active Awaken ability.
            return isActivePlayer
                || (!isActivePlayer && cooldownPassed)
                || _api.abilities.GetAbility(BasicAbilityType.Awaken).IsActive(playerEntity);
		}

        /// <summary>
        /// Disallows swapping until it is swapped back.  Used
        /// in the tutorial so that the player is always able to
        /// use the sightswap item.
        /// </summary>
        public void LockSightswap()
        {
            var pState = _api.localPlayerEntity.GetState<IPlayerState>();
            // Infinity makes the cooldown in CanIUse fail. Any later DoSwap overwrites it with the
            // current server time, which lifts the lock.
            pState.lastSwappedTime = Single.PositiveInfinity;
            _api.UI.hudDisplay.sightswaplock = true;
        }

        public void UnlockSightswap()
        {
            var pState = _api.localPlayerEntity.GetState<IPlayerState>();
            // Zero counts as a past swap, so the cooldown passes once server time is beyond
            // cooldownDuration, for example at 200 with the default 60.
            pState.lastSwappedTime = 0f;
            _api.UI.hudDisplay.sightswaplock = false;
        }

        /// <summary>
        /// Order matters: base.EffectOn or EffectOff runs first, so the IsActive read below already
        /// holds the new state written to isSwapped. The sound choice uses the earlier state: the
        /// start clip when swapping in, the stop clip when swapping out.
        /// </summary>
        public void DoSwap(BoltEntity playerEntity)
        {
            if (!IsActive(playerEntity))
            {
                if (startSwapClip && playerEntity.hasControl)
                    soundEffect.PlayOneShot(startSwapClip);

                base.EffectOn(playerEntity);
            }
            else
            {
                base.EffectOff(playerEntity);
                if (stopSwapClip && playerEntity.hasControl)
                    soundEffect.PlayOneShot(stopSwapClip);
            }

            // Only the owner or controller writes the networked state; other clients just flip the
            // local active state and run the eyelid transition.
            if (playerEntity.isOwner || playerEntity.hasControl)
            {
                var pState = playerEntity.GetState<IPlayerState>();
                pState.lastSwappedTime = BoltNetwork.ServerTime;
                pState.isSwapped = IsActive(playerEntity);

                if (_api.gameManager.IsSinglePlayer && _api.progressData.curLevel == 0)
                {
                    if (pState.isSwapped)
                    {
                        if (!_api.swarmManager.focus.isInactive)
                        {
                            _api.tutorialManager.PlayTutorialSequence("sightswapped");
                        }
                    }
                    else
                    {
                        _api.tutorialManager.PlayTutorialSequence("unfocus");
                    }
                }
            }

            // Only one swap coroutine is tracked. A new swap stops it and clears the transition
            // flags before starting over.
            if (swapIenu != null)
            {
                StopCoroutine(swapIenu);
                // The whole set is cleared, not just this entity, because the stopped coroutine
                // never reaches its own Remove.
                inSwapTransition.Clear();
            }
            // The swap state is read from isRunning here, after the flip above.
            swapIenu = EyelidSwap(playerEntity, isRunning.Contains(playerEntity));
			StartCoroutine(swapIenu);
        }

		/// <summary>
		/// The view change is applied 0.15 s in, behind closed eyelids, and the entity stays in
		/// inSwapTransition for 0.3 s in total.
		/// </summary>
		private IEnumerator EyelidSwap(BoltEntity playerEntity, bool swapState)
		{
			inSwapTransition.Add(playerEntity);

            if (playerEntity.hasControl)
			    _api.UI.eyelidsController.CloseEyelids(0.1f);

			yield return new WaitForSeconds(0.15f);
			SetSwapStateTo(playerEntity, swapState);

            if (playerEntity.hasControl)
			    _api.UI.eyelidsController.OpenEyelids(0.1f);
			
			yield return new WaitForSeconds(0.15f);

			inSwapTransition.Remove(playerEntity);	
		}
        
		/// <summary>
		/// Only the controlling client changes cameras, HUD controls and doodle indicators; for any
		/// other entity this does nothing.
		/// </summary>
		private void SetSwapStateTo(BoltEntity playerEntity, bool swapState)
		{
			// Swap the player's view to the monster
			// follow cam regardless of the type of
			// player entity that's activating this
			// ability (as it's global)
            if (playerEntity.hasControl)
            {
                if (swapState)
                {
                    _api.swarmManager.SwapOn();
                    _api.UI.hudControls.TurnSightSwapOn();

                    _api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.Doodle);

                    // If Ivy's scare is in progress when the player swaps in, its scare event is
                    // triggered.
                    if (_api.gameManager.IsSinglePlayer
                        && _api.swarmManager.focus
                        && _api.swarmManager.focus.scareType == MonsterScareType.Ivy
                        && _api.swarmManager.focus.DoingScare
                        )
                    {
                        _api.swarmManager.focus.TriggerScareEvent(MonsterScareType.Ivy);
                    }
                }
                else
                {
                    _api.swarmManager.SwapOff();
                    _api.UI.hudControls.TurnSightSwapOff();

                    _api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.Doodle);

                    _api.optimizer.Refresh();
                }
			}
		}

        /// <summary>
        /// Turning the loop on needs both the source and the loop clip; turning it off stops the
        /// source whatever clip it is playing.
        /// </summary>
        public void EnableScanningLoop(bool scan)
        {
            if (scan)
            {
                if (scanSource && scanLoopClip)
                {
                    scanSource.loop = true;
                    scanSource.clip = scanLoopClip;
                    scanSource.Play();
                }
            }
            else
            {
                if (scanSource && scanSource.isPlaying)
                    scanSource.Stop();
            }
        }

        /// <summary>
        /// A missing source or unset clip makes this silent instead of failing. PlayOneShot lets
        /// the clip overlap a running scan loop.
        /// </summary>
        public void PlayScanSfx(ScanAudioType type)
        {
            AudioClip clip = null;
            switch (type)
            {
                case ScanAudioType.Denied:
                    clip = scanDeniedClip;
                    break;
                case ScanAudioType.Start:
                    clip = scanStartClip;
                    break;
                case ScanAudioType.Abort:
                    clip = scanAbortClip;
                    break;
                case ScanAudioType.Success:
                    clip = scanSuccessClip;
                    break;
                case ScanAudioType.Failure:
                    clip = scanFailureClip;
                    break;
                case ScanAudioType.Kicked:
                    clip = scanKickedClip;
                    break;
            }

            if (scanSource && clip)
            {
                scanSource.PlayOneShot(clip);
            }
        }
        
        /// <summary>
        /// Only one scanner runs at a time. A repeated call removes the previous scan's indicators
        /// and stops it, then starts a fresh tracker. For a non-controlling entity it returns
        /// before doing anything.
        /// </summary>
        public void CompletScanning(BoltEntity playerEntity)
        {
            // Tracker will eventually tell UI
            // listeners to hide themselves
            // Only do this for a locally controlled player
            if (!playerEntity.hasControl)
                return;

            // If it's running, stop it
            if (scannerIenu != null)
            {
                // If anything is currently in there, start
                // indicating their removal
                if (revealedRecs.Count > 0)
                {
                    foreach (var rec in revealedRecs)
                    {
                        // A destroyed recording tests false under Unity's object check, so it is
                        // skipped.
                        if (!rec)
                            continue;
                        _api.UI.hudDisplay.InterestIndicatorRemove(rec.transform);
                    }
                    revealedRecs.Clear();
                }

                StopCoroutine(scannerIenu);

            }
            scannerIenu = _ScannerTracker(playerEntity);
            StartCoroutine(scannerIenu);
        }

        IEnumerator scannerIenu;

        /// <summary>
        /// Recordings whose renderer is in the monster's RevealCamera viewport are taken first:
        /// tape pickups on the final level, recording pickups otherwise. If none qualify, the
        /// nearest recording pickup is taken when it is within 100 units, or at any distance until
        /// the successfulScan tutorial flag is reached.
        /// </summary>
        public IEnumerator _ScannerTracker(BoltEntity playerEntity)
        {
            // Get the recordings closest to the player
            var playerState = playerEntity.GetState<IPlayerState>();
            var indicatedRecs = new List<Transform>();

            // Prefer recordings within the monster cam's
            // reveal viewport
            var scannedCam = _api.swarmManager.curMonsterCam.transform.Find("RevealCamera").GetComponent<Camera>();
            if (_api.mapgen.isFinalLevel)
            {
                var tRecordings = _api.pickups.CurTapePickups;
                foreach (var rec in tRecordings)
                {
                    var renderer = rec.recRenderer;
                    if (renderer != null && renderer.IsInViewportOf(scannedCam))
                    {
                        indicatedRecs.Add(rec.transform);
                    }
                }
            }
            else
            {
                var recordings = _api.pickups.CurRecordingPickups;
                foreach (var rec in recordings)
                {
                    var renderer = rec.recRenderer;
                    if (renderer != null && renderer.IsInViewportOf(scannedCam))
                    {
                        indicatedRecs.Add(rec.transform);
                    }
                }
            }

            // If nothing is found within the monster cam's viewport,
            // indicate the recording nearest to the player if it's
            // close enough (or the tutorial scan hasn't succeeded yet)
            if (indicatedRecs.Count == 0)
            {
                var recordings = _api.pickups.CurRecordingPickups;
                // Starting at positive infinity makes the first recording the nearest so far; with
                // no recordings, lastRecording stays null and nothing is added.
                var nearestAverageDist = float.PositiveInfinity;
                float averageDist = 0;
                RecordingController lastRecording = null;
                foreach (var rec in recordings)
                {
                    averageDist = Vector3.Distance(
                                    rec.transform.position,
                                    playerEntity.transform.position
                                );

                    if (averageDist < nearestAverageDist)
                    {
                        nearestAverageDist = averageDist;
                        lastRecording = rec;
                    }
                }

                if (lastRecording != null)
                {
                    if (nearestAverageDist < 100f
                        || !_api.progressData.tutorialState.tutorialFlagsReached.Contains(
                              "successfulScan"
                            )
                        )
                    {
                        indicatedRecs.Add(lastRecording.transform);
                    }
                }
            }

            // Sorted nearest first so the cap keeps the closest ones; with distances 40, 10 and 25
            // and a cap of 2, the recordings at 10 and 25 are marked.
            indicatedRecs.Sort((d1, d2) => {
                return Vector3.Distance(
                            d1.transform.position,
                            playerEntity.transform.position
                        ).CompareTo(
                            Vector3.Distance(
                                d2.transform.position,
                                playerEntity.transform.position
                            )
                        );
            });
            int count = 0;
            foreach (var rec in indicatedRecs)
            {
                if (count >= indicationCount)
                    continue;
                revealedRecs.Add(rec);
                _api.UI.hudDisplay.InterestIndicatorAdd(rec, InterestIndicatorType.Recording);
                ++count;
            }

            // Display the scan outcome in the HUD - found
            // or not found
            if (indicatedRecs.Count > 0)
            {
                // FOUND and the success sound depend on the whole selection being non-empty, even
                // when the cap marks fewer.
                _api.UI.hudDisplay.ShowState(ScanStates.FOUND);
                PlayScanSfx(ScanAudioType.Success);
            }
            else
            {
                _api.UI.hudDisplay.ShowState(ScanStates.NOTHING);
                PlayScanSfx(ScanAudioType.Failure);
            }
            _api.UI.hudDisplay.ShowInterestIndicatorsFor(InterestIndicatorType.Recording);
            // If in tutorial, tell the tutorial manager that
            // we've *finished* the scanning thing
            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("successfulScan");
            }
            // Indicators stay up for as long as the player remains swapped, unless the level is
            // exited or the safe room is entered first.
            while (playerState.isSwapped
                    && !_api.exitedLevel
                    && !_api.ambientMusic.isInSafeRoom) { yield return new WaitForEndOfFrame(); }

            var exitStartTime = BoltNetwork.ServerTime;
            // The window after unswapping is indicationDuration, 10 s by default, plus the
            // big-eyes modifier when the EyeAugment check returns true.
            var scanDuration = Helpers.LoadedAugment(playerEntity, PlayerUpgradeType.EyeAugment, 5) ?
                                    indicationDuration + _api.augments.special.bigEyesIndicatorIncreaseModifier :
                                    indicationDuration;
            
            while (!_api.exitedLevel 
                   && !_api.ambientMusic.isInSafeRoom 
                   && BoltNetwork.ServerTime - exitStartTime < scanDuration 
                   )
            { 
                // Paused frames move the start forward so paused time does not count toward the
                // window.
                if (_api.enableGlobalPausing && _api.localPlayer.paused)
                    exitStartTime += Time.deltaTime;
                
                yield return new WaitForEndOfFrame();
            }
            
            // Indicators are removed for every selected recording except destroyed ones, and then
            // the recording category is hidden on the HUD.
            foreach (var rec in indicatedRecs)
            {
                if (!rec)
                    continue;
                _api.UI.hudDisplay.InterestIndicatorRemove(rec.transform);
            }
            revealedRecs.Clear();

            _api.UI.hudDisplay.HideInterestIndicatorsFor(InterestIndicatorType.Recording);
            yield break;
		}
	}
}

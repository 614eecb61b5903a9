/*
 * Keeps a countdown whose remaining seconds live in the shared progress data and are recomputed
 * each frame as a target end time minus the network server time. Events from the shared API drive
 * it: level load enables counting when the game is not single player, entering a level starts
 * counting, and burning a recording moves the end time later by a capped bonus. Exiting a level
 * does the same in single player, pause and unpause stop and resume counting, and unload resets
 * the shown value. At zero the timer raises a kill event in single player, or finishes the match
 * after a delay in multiplayer.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    public class CountDownController : MonoBehaviour
    {        
        private DollhouseAPI _api;
        /// <summary>
        /// Full length of the countdown in seconds. Progress divides by it, and the exit bonus and
        /// single-player burn bonus are trimmed so the timer does not pass it.
        /// </summary>
        [SerializeField]
        private float _COUNTDOWNMAX = 793;
        /// <summary>
        /// Cap used instead of the full length when a burn adds time in multiplayer. SetMPTimer
        /// replaces it.
        /// </summary>
        [SerializeField]
        private float mpMaxTimer = 793;
        /// <summary>
        /// Timer value last read in Update. Exit and unload set it back to the full length, so
        /// progress reads 1 between levels.
        /// </summary>
        private float curTimer = 793;
        private bool canCountDown;
        private bool isCounting;
        [SerializeField]
        private float addedDurationOnBurn = 120;
        [SerializeField]
        private float addedDurationMP = 20;
        [SerializeField]
        private float addedDurationOnExit = 10;
        private float maxHeight;
        private float minHeight;
        /// <summary>
        /// Server time at which the countdown reaches zero. The remaining time is derived from it
        /// every frame, so adding seconds here extends the countdown.
        /// </summary>
        private float targetEndTime;
        /// <summary>
        /// A non-null value means a delayed match finish has already been started, which stops
        /// Update from starting another one on each later frame.
        /// </summary>
        private IEnumerator delayCleanupIEnu;
        /// <summary>
        /// Timer value captured on level entry, restored on unload after a death in a non-hardcore
        /// run.
        /// </summary>
        private float startingTimer;


        public float progress
        {
            get
            {
                // Fraction of time left. For example, 396.5 of 793 seconds gives 0.5.
                return curTimer / _COUNTDOWNMAX;
            }
        }

        public float COUNTDOWNMAX
        {
            get
            {
                return _COUNTDOWNMAX;
            }
        }

        public float curCountDownTime
        {
            get
            {
                return curTimer;
            }
        }

        public float TargetEndTime
        {
            get
            {
                return targetEndTime;
            }
            set
            {
                targetEndTime = value;
            }
        }

        private void Setup()
        {
            var sttngs = _api.mapgen.Settings;
            // With mapgen overridden, setup is skipped, and the counting flag and pending
            // coroutine from the previous level stay as they were.
            if (sttngs.isOverridingMapgen)
            {
                return;
            }
            var mapCenter = _api.mapgen.Dimension / 2;
            canCountDown = !_api.gameManager.IsSinglePlayer;
            maxHeight = _api.mapgen.themeResources.ceilingHeightMax;
            minHeight = _api.mapgen.themeResources.ceilingHeightMin;
            // Cancels a match finish still pending from the last level so that it cannot end the
            // new one.
            if (delayCleanupIEnu != null) StopCoroutine(delayCleanupIEnu);
            delayCleanupIEnu = null;
        }

        private void OnLevelEnter()
        {
            if (!canCountDown)
            {
                return;
            }            
            isCounting = true;
            startingTimer = _api.progressData.countDownTimer;
            if (_api.gameManager.IsSinglePlayer)
            {
                // Anchors the end time to server time plus the saved remainder. For example, 500 s
                // left at server time 1000 gives 1500.
                targetEndTime = BoltNetwork.ServerTime + startingTimer;
            }
        }

        private void OnLevelExit()
        {
            isCounting = false;
            // Trims the exit bonus so the timer cannot exceed the full length. With 790 s left, a
            // 10 s bonus would overshoot 793, so only 3 s are added.
            float exitDuration = (addedDurationOnExit + _api.progressData.countDownTimer > _COUNTDOWNMAX) ? _COUNTDOWNMAX - _api.progressData.countDownTimer : addedDurationOnExit;
            if (_api.gameManager.IsSinglePlayer)
            {
                targetEndTime += exitDuration;
            }
            _api.progressData.countDownTimer = Mathf.Clamp(_api.progressData.countDownTimer, 0, _COUNTDOWNMAX);
            curTimer = _COUNTDOWNMAX;
            _api.UI.hudDisplay.TimeDifferenceEffect(exitDuration);
        }

        private void Reset()
        {
            // Restores the entry value only after a death outside hardcore; otherwise the time
            // spent in the level stays spent.
            if ((!_api.progressData.isHardcore) && (_api.levelProgress.playerWasKilled))
            {
                _api.progressData.countDownTimer = startingTimer;
            }
            curTimer = _COUNTDOWNMAX;
        }

        private void OnBurnRecording()
        {
            float burnDuration = 0;
            if (_api.gameManager.IsSinglePlayer)
            {
                // Example: with 700 s left and a full length of 793, the 120 s bonus shrinks to
                // 93.
                burnDuration = (addedDurationOnBurn + _api.progressData.countDownTimer > _COUNTDOWNMAX) ? _COUNTDOWNMAX - _api.progressData.countDownTimer : addedDurationOnBurn;
            }
            else
            {
                // Multiplayer caps at mpMaxTimer instead. With mpMaxTimer at 793 and 780 s left,
                // the 20 s bonus shrinks to 13.
                burnDuration = (addedDurationMP + _api.progressData.countDownTimer > mpMaxTimer) ? mpMaxTimer - _api.progressData.countDownTimer : addedDurationMP;
            }
            
            targetEndTime += burnDuration;
            _api.UI.hudDisplay.TimeDifferenceEffect(burnDuration);
        }

        private void OnGlobalPause()
        {
            // Pausing only changes the flag once the level has started or has been exited.
            if (!_api.levelStarted && !_api.exitedLevel)
            {
                return;
            }
            if (!canCountDown)
            {
                return;
            }
            isCounting = false;
        }

        private void OnGlobalUnpause()
        {
            if (!_api.levelStarted && !_api.exitedLevel)
            {
                return;
            }
            if (!canCountDown)
            {
                return;
            }
            isCounting = true;
        }

        private void Start()
        {
            // Registers itself on the API singleton so other code can reach the timer. The
            // handlers added below are removed again in OnDestroy.
            _api = Singleton<DollhouseAPI>.Instance;
            _api.countDownTimer = this;

            _api.LevelLoadEndEvent += Setup;
            _api.LevelEnterEvent += OnLevelEnter;
            _api.LevelExitEvent += OnLevelExit;
            _api.LevelUnloadStartEvent += Reset;
            _api.BurnRecording += OnBurnRecording;
            
            _api.GamePause += OnGlobalPause;
            _api.GameUnpause += OnGlobalUnpause;
        }

        private void OnDestroy()
        {
            _api.LevelLoadEndEvent -= Setup;
            _api.LevelEnterEvent -= OnLevelEnter;
            _api.LevelExitEvent -= OnLevelExit;
            _api.LevelUnloadStartEvent -= Reset;
            _api.BurnRecording -= OnBurnRecording;

            _api.GamePause -= OnGlobalPause;
            _api.GameUnpause -= OnGlobalUnpause;
        }

        private void Update()
        {
            if (!canCountDown)
            {
                return;
            }
            if (!isCounting)
            {
                return;
            }
            if (!_api.levelStarted)
            {
                return;
            }
            if (_api.exitedLevel)
            {
                return;
            }
            // Reads the value written at the end of the previous frame, so expiry is seen one
            // frame after the remainder reaches zero.
            curTimer = _api.progressData.countDownTimer;
            if (curTimer <= 0)
            {
                _api.progressData.countDownTimer = 0;
                if (_api.abilities.sightSwap.IsActive(_api.localPlayerEntity))
                {
                    _api.swarmManager.ForceOutMonsterSight();
                }
                if (_api.gameManager.IsSinglePlayer)
                {
                    _api.LevelKilledEvent.Invoke(DeathType.Explosion);
                }                
                else if (delayCleanupIEnu == null)
                {
                    // Multiplayer waits in a coroutine. The null check before it keeps the
                    // coroutine to a single instance.
                    delayCleanupIEnu = _DelayCleanup();
                    StartCoroutine(delayCleanupIEnu);
                }
                // Counting stops, but the timer is still rewritten once more below in this same
                // frame.
                isCounting = false;
            }
            var sentTime = Mathf.Clamp(curTimer, 0, _COUNTDOWNMAX) / _COUNTDOWNMAX;
            _api.progressData.countDownTimer = targetEndTime - BoltNetwork.ServerTime;

            if (!_api.localPlayer.paused)
            {
                // Play time grows only while the local player is not paused, separately from the
                // countdown.
                _api.progressData.curLevelProgress.playTime += Time.deltaTime;
            }
        }

        IEnumerator _DelayCleanup()
        {
            yield return new WaitForSeconds(5f);
            // After five seconds the match is finished, unless the level was exited in the
            // meantime.
            if (!_api.exitedLevel)
            {
                _api.multiplayer.FinishMatch();
            }
        }

        public void SetMPTimer(float target)
        {
            mpMaxTimer = target;
        }
    }
}

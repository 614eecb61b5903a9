/*
 * Drives a restore point: its child renderers glow brighter while focused and dimmer when not, and
 * the first interaction by the owning player rolls the local player up to the state saved in the
 * level's restore container. Recovery raises experience and inventory counts to the saved values
 * when they are lower. When the player holds fewer recordings than were saved, it also rebuilds
 * recording pickups, station use counts, cached upgrades and the recording inventory from the
 * container. The glow fades and the recovery fade share one coroutine handle, so starting one
 * stops the other, and curEmission carries the glow level between them and the pulse in Update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dollhouse
{
    public class RestorePointRecoveryController : MonoBehaviour
    {
        [SerializeField]
        private AudioSource _audioSource;
        [SerializeField]
        private AudioClip restoreClip;
        [Range(0, 1), SerializeField]
        private float maxGlowVal = 1;
        [Range(0, 1), SerializeField]
        private float minGlowVal = 0.01f;
        private DollhouseAPI _api;
        [Range(0, 1), SerializeField]
        private float maxPulseVal = 0.2f;
        [Range(0, 1), SerializeField]
        private float minPulseVal = 0.1f;
        [SerializeField]
        private Color glowColor = Color.white;
        /// <summary>
        /// Filled once in Start with every child renderer. Each glow or fade step writes to their
        /// per-renderer material instances.
        /// </summary>
        private List<Renderer> childRenderers = new List<Renderer>();
        private bool isPulsing;
        /// <summary>
        /// Current glow strength, shared by the fade coroutines and the pulse, so a new fade starts
        /// from wherever the last one stopped.
        /// </summary>
        private float curEmission = 0;
        /// <summary>
        /// Set on the first owner interaction. After that, focus, unfocus and interaction all
        /// return at once.
        /// </summary>
        private bool doneRecovery = false;
        [SerializeField]
        private ParticleSystem restoreParticles;

        public bool hasRecovered
        {
            get
            {
                return doneRecovery;
            }
        }
        /// <summary>
        /// The glow or recovery coroutine that is running, stopped before a new one starts so that
        /// two never write emission together. LerpMeshEmission clears it when it finishes.
        /// </summary>
        private IEnumerator _lerpIenu;


        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            childRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
            // Fades from zero up to the resting glow at start.
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        private void Update()
        {
            if (isPulsing)
            {
                // Maps a sine wave from -1..1 to 0..1 with a one-second period. For example, at
                // 0.25 s it peaks at 1.
                float pulseValLerp = (Mathf.Sin(Time.time * Mathf.PI * 2) + 1f) / 2f;
                // Taking the max with curEmission keeps the pulse from dimming below a brighter
                // focus glow.
                var lerpedEm = Mathf.Max(Mathf.Lerp(minPulseVal, maxPulseVal, pulseValLerp), curEmission);
                foreach (var r in childRenderers)
                {
                    r.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(lerpedEm));
                }
            }
        }

        public void Focus()
        {
            if (doneRecovery)
            {
                return;
            }
            _api.UI.hudDisplay.ShowMessageHint("playback");
            if (_lerpIenu != null)
            {
                StopCoroutine(_lerpIenu);
            }
            _lerpIenu = LerpMeshEmission(maxGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Unfocus()
        {
            if (doneRecovery)
            {
                return;
            }
            _api.UI.hudDisplay.HideMessageHintLine();
            if (_lerpIenu != null)
            {
                StopCoroutine(_lerpIenu);
            }
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }

        public void Interact(BoltEntity playerEntity)
        {
            // Only the entity's owner runs recovery, so copies of the player entity that are not
            // the owner do nothing.
            if (!playerEntity.isOwner)
            {
                return;
            }
            if (doneRecovery)
            {
                return;
            }
            // Marked done before any other work, so a repeated call returns early.
            doneRecovery = true;
            _api.UI.hudDisplay.HideMessageHintLine();
            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("foundPlayback");
            }
            if (restoreClip && _audioSource)
            {
                _audioSource.PlayOneShot(restoreClip);
            }
            if (_lerpIenu != null)
            {
                StopCoroutine(_lerpIenu);
            }
            _lerpIenu = RecoveryAnimations();
            StartCoroutine(_lerpIenu);

            ProgressRestoreContainer container = _api.levelProgress.restorePoint;

            int curXp = _api.statsManager.exp;
            // Values are only raised: a player who has gained experience since the restore point
            // keeps it.
            if (curXp < container.xp)
            {
                _api.statsManager.ResetExp(container.xp);
            }

            _api.UI.hudDisplay.UpdateLevelSection();

            IPlayerState iPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
            if (iPlayerState.invBottles.CurrAmount < container.bottleCount)
            {
                iPlayerState.invBottles.CurrAmount = container.bottleCount;
            }
            if (iPlayerState.invChalks.CurrAmount < container.chalkCount)
            {
                iPlayerState.invChalks.CurrAmount = container.chalkCount;
            }
            if (iPlayerState.invLens.CurrAmount < container.chargeCount)
            {
                iPlayerState.invLens.CurrAmount = container.chargeCount;
            }
            if (iPlayerState.invKeys.CurrAmount < container.keyCount)
            {
                iPlayerState.invKeys.CurrAmount = container.keyCount;
            }
            // Recordings are rebuilt only when the player holds fewer than the restore point
            // saved.
            if (iPlayerState.invRecs.curCollectedCount < container.recordingsCollected.Count)
            {
                // Maps each held recording's local name to its inventory id. It is used later to
                // respawn pickups for held recordings that the restore point does not list.
                var invRecIds = new Dictionary<string, int>();
                var spentInvRecs = new List<Recording>();
                var freeInvRecs = new List<Recording>();
                // Splits held recordings: the first savedRecsSpent that qualify count as spent,
                // and the rest as free. With processing stations on, only recordings that are not
                // unprocessed can count as spent.
                for (int i = 0; i < iPlayerState.invRecs.curCollectedCount; i++)
                {
                    var id = iPlayerState.invRecs.Collected[i];
                    var recording = _api.recordingsManager.RecordingFromId(id);
                    if (recording == null)
                    {
                        continue;
                    }
                    invRecIds[recording.localNameID] = id;
                    Recording invRec = recording.DeepClone();
                    if (_api.features.useProcessingStations)
                    {
                        invRec.state = (RecordingProcessedState)iPlayerState.invRecs.processedState[i];
                        if (spentInvRecs.Count < _api.pickups.savedRecsSpent && invRec.state != RecordingProcessedState.Unprocessed)
                        {
                            spentInvRecs.Add(invRec);
                        }
                        else
                        {
                            freeInvRecs.Add(invRec);
                        }
                    }
                    else
                    {
                        if (spentInvRecs.Count < _api.pickups.savedRecsSpent)
                        {
                            spentInvRecs.Add(invRec);
                        }
                        else
                        {
                            freeInvRecs.Add(invRec);
                        }
                    }

                }
                // Free held recordings that the restore point does not list. The query is lazy, so
                // it is evaluated after the container changes below, where it is counted and
                // iterated.
                var missingRecs = freeInvRecs.Where(invRec => !(container.recordingsCollected.Any(resRec => resRec.localNameID == invRec.localNameID)));
                // When more recordings were spent than the restore point recorded, spent ones it
                // does not list are added to the front of its saved list so the rebuild below
                // keeps them.
                if (container.recsUsed < spentInvRecs.Count)
                {
                    var usedRecsMissingFromRecsUsed = spentInvRecs.Where(invRec => !(container.recordingsCollected.Any(resRec => resRec.localNameID == invRec.localNameID)));
                    foreach (var rec in usedRecsMissingFromRecsUsed)
                    {
                        container.recordingsCollected.Insert(0, rec);
                    }
                }

                // Destroys world pickups for recordings the restore point holds, since the rebuild
                // below puts those recordings back into the inventory.
                foreach (var pickup in _api.pickups.CurRecordingPickups)
                {
                    Recording resRec = _api.recordingsManager.RecordingFromId(pickup.state.id);
                    if (container.recordingsCollected.Any(keptRec => resRec.localNameID == keptRec.localNameID))
                    {
                        BoltNetwork.Destroy(pickup.gameObject);
                    }
                }
                // One spawn target is requested per missing recording, before any of them are
                // added.
                List<Transform> spawnTemplates = _api.pickups.InvisibleSpawnTargets(missingRecs.Count());
                foreach (Recording missingRec in missingRecs)
                {
                    // Every missing recording came from the held list, so its name is always in
                    // invRecIds.
                    int recId = invRecIds[missingRec.localNameID];
                    _api.pickups.AddRecording(recId, spawnTemplates);
                }
                if (_api.features.useProcessingStations)
                {
                    // Stations are reset in placement order and given the saved use count at the
                    // same index. Stations beyond the saved list keep their reset state.
                    int stationIndex = 0;
                    foreach (var station in _api.stationsManager.placedStations)
                    {
                        station.Reset();
                        if (container.stationUsedCount != null && container.stationUsedCount.Count > 0 && stationIndex < container.stationUsedCount.Count)
                        {
                            station.state.count = container.stationUsedCount[stationIndex];
                        }
                        stationIndex++;
                    }
                }
                // Upgrades come from the restore point when it saved any, and otherwise from the
                // overall progress data.
                if (container.unlockedUpgrade != null)
                {
                    _api.upgradeData.cachedUnlockedUpgrades = container.unlockedUpgrade.DeepClone();
                }
                else
                {
                    _api.upgradeData.cachedUnlockedUpgrades = _api.progressData.unlockedUpgrades.DeepClone();
                }
                _api.UI.hudDisplay.UpdateCleansedAbilityDisplay(true);
                // Refills the inventory in RecordingsAvailable order, not the saved order, writing
                // each kept recording's id and saved processing state.
                iPlayerState.invRecs.curCollectedCount = 0;
                foreach (var curRec in _api.recordingsManager.RecordingsAvailable)
                {
                    var targetRec = container.recordingsCollected.FirstOrDefault(t => t.localNameID == curRec.localNameID);
                    int targetIndex = _api.recordingsManager.IdFromRecording(targetRec);
                    // A saved recording with no match among the available recordings, or with a
                    // negative id, is left out.
                    if ((targetRec != null) && (targetIndex >= 0))
                    {
                        int index = iPlayerState.invRecs.curCollectedCount;
                        iPlayerState.invRecs.curCollectedCount++;
                        iPlayerState.invRecs.Collected[index] = targetIndex;
                        iPlayerState.invRecs.processedState[index] = (int)targetRec.state;
                    }
                }
            }
            // Runs on the HUD object, so the message coroutine does not depend on this object
            // staying active.
            _api.UI.hudDisplay.StartCoroutine(_DelayedMessage());
            _api.swarmManager.StopStandby();
        }

        IEnumerator _DelayedMessage()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _api.UI.hudDisplay.ShowMessage(_api.local.GetStringValue("popplaybackd"));
        }

        IEnumerator RecoveryAnimations()
        {
            // Starts the rewind, then over one second fades the base color from white to black and
            // the glow from its current level to zero.
            _api.recordingsManager.Rewind();
            float startEmission = curEmission;
            float duration = 1f;
            // Steps by frame time. The last step usually falls short of one second, so the exact
            // final values are written after the loop.
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                float currentFadeVal = time / duration;
                float animVal = Mathf.Lerp(1, 0, currentFadeVal);
                curEmission = Mathf.Lerp(startEmission, 0, currentFadeVal);
                foreach (var r in childRenderers)
                {
                    r.material.SetColor("_Color", Color.white * Mathf.LinearToGammaSpace(animVal));
                    r.material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                }
                yield return new WaitForEndOfFrame();
            }
            foreach (var r in childRenderers)
            {
                r.material.SetColor("_Color", Color.white * Mathf.LinearToGammaSpace(0));
                r.material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
            }
            yield break;
        }
        private IEnumerator LerpMeshEmission(float lerpTarget, float speed = 5f)
        {
            // Approaches the target exponentially: each frame closes deltaTime times speed of the
            // remaining gap, about 8% at 60 fps and speed 5. It stops within 0.01 of the target
            // and then snaps to it.
            while (Mathf.Abs(lerpTarget - curEmission) > 0.01f)
            {
                curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * speed);
                foreach (var r in childRenderers)
                {
                    r.material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
                }
                yield return new WaitForEndOfFrame();
            }
            curEmission = lerpTarget;
            foreach (var r in childRenderers)
            {
                r.material.SetColor("_EmissionColor", glowColor * Mathf.LinearToGammaSpace(curEmission));
            }
            // Clears the shared handle so Focus and Unfocus see that no fade is running.
            _lerpIenu = null;
            yield break;
        }

    }
}

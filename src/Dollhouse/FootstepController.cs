/*
 * Works out which floor surfaces this trigger is touching, picks a footstep clip list for them,
 * and plays a step whenever the parent Animator's FootStep curve rises past a threshold. The
 * trigger callbacks keep a per-tag contact count and an ordered list of tags. FixedUpdate keeps
 * this object on the animator, decides whether sound is allowed, calls DetermineFootClipType, and
 * plays a clip. In networked coop it also places the next pooled footprint under the lower foot.
 * In single player, objects tagged Player raise the API's FootstepEvent instead. The Start
 * coroutine must finish before footprints can be placed, because it fills the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.AI;

namespace Dollhouse
{
    public class FootstepController : MonoBehaviour
    {
        public enum FootstepperType
        {
            Child, Classic, HighHeel, LowHeel, Man, Woman, Shoes
        }

        /// <summary>
        /// Next slot in footprintsArray to reuse; it cycles through 0 to maxPrintCount - 1.
        /// </summary>
        private int footprintIndex = 0;

        [SerializeField]
        private const int maxPrintCount = 100;

        [SerializeField]
        private AudioSource feetPlayer;

        [SerializeField]
        private FootstepperType type;

        private DollhouseAPI _api;

        protected Animator m_Animator;
        private bool isMannequin = false;

        private bool playedSound = false;
        private float lastPlatedSound = 0;

        private List<AudioClip> curClips = null;
        private float lastCheckTime;
        private bool canPlaySound = true;

        /// <summary>
        /// Counts the overlapping floor colliders per tag, so leaving one of two touching Wood
        /// colliders does not drop Wood while the other is still touched.
        /// </summary>
        private Dictionary<string, int> floorTypesInContactCount = new Dictionary<string, int>();
        /// <summary>
        /// Tags in the order they were first entered; index 0 is the oldest surface still touched
        /// and acts as the default surface.
        /// </summary>
        private List<string> floorTypesInContact = new List<string>();

        /// <summary>
        /// Fixed-size footprint pool, filled by Start only in networked games; slots stay null
        /// otherwise.
        /// </summary>
        private Footprint[] footprintsArray = new Footprint[maxPrintCount];

        private void OnTriggerEnter(Collider other)
        {
            if (_api == null)
            {
                return;
            }

            if (other.gameObject.layer == LayerMask.NameToLayer("Floor"))
            {
                var playerFloorType = string.Empty + other.gameObject.tag;
                if (playerFloorType == "Untagged")
                {
                    return;
                }

                // Counts are only incremented here and decremented in OnTriggerExit. A tag whose
                // count drops to zero stays in the dictionary, so re-entering it goes through the
                // increment branch.
                if (!floorTypesInContactCount.ContainsKey(playerFloorType))
                {
                    floorTypesInContactCount[playerFloorType] = 1;
                }
                else
                {
                    floorTypesInContactCount[playerFloorType]++;
                }

                if (!floorTypesInContact.Contains(playerFloorType))
                {
                    floorTypesInContact.Add(playerFloorType);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_api == null)
            {
                return;
            }

            if (other.gameObject.layer == LayerMask.NameToLayer("Floor"))
            {
                var playerFloorType = other.gameObject.tag;
                if (playerFloorType == "Untagged")
                {
                    return;
                }

                // A tag leaves floorTypesInContact only when its last overlapping collider exits,
                // which keeps the list in step with the counts.
                if (floorTypesInContactCount.ContainsKey(playerFloorType))
                {
                    floorTypesInContactCount[playerFloorType]--;
                    if (floorTypesInContactCount[playerFloorType] == 0 && floorTypesInContact.Contains(playerFloorType))
                    {
                        floorTypesInContact.Remove(playerFloorType);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves curClips unchanged when nothing is touched, so the last chosen surface keeps
        /// playing after the character leaves every floor trigger.
        /// </summary>
        private void DetermineFootClipType()
        {
            if (_api == null || _api.soundClips == null)
            {
                return;
            }

            FootStepSoundClips soundClips;
            // Every branch of this switch selects classicFootSteps, so the footstepper type does
            // not change the clip set.
            switch (type)
            {
                case FootstepperType.Child:
                    soundClips = _api.soundClips.classicFootSteps;
                    break;
                case FootstepperType.Man:
                    soundClips = _api.soundClips.classicFootSteps;
                    break;
                default:
                    soundClips = _api.soundClips.classicFootSteps;
                    break;
            }

            // Debris and Carpet win over every other surface, in list order, but only if their
            // clip list is non-empty. For example, touching Wood then Carpet gives carpet clips.
            foreach (var curType in floorTypesInContact)
            {
                if (curType == "Debris" && soundClips.debris.Count > 0)
                {
                    curClips = soundClips.debris;
                    return;
                }
                if (curType == "Carpet" && soundClips.carpet.Count > 0)
                {
                    curClips = soundClips.carpet;
                    return;
                }
            }

            // Without Debris or Carpet, only the oldest touched surface is used. Touching Wood
            // then Stone gives wooden clips.
            if (floorTypesInContact.Count > 0)
            {
                var deftype = floorTypesInContact[0];
                if (deftype == "Wood" && soundClips.wooden.Count > 0)
                {
                    curClips = soundClips.wooden;
                }
                else if (deftype == "Grass" && soundClips.grass.Count > 0)
                {
                    curClips = soundClips.grass;
                }
                else if (deftype == "Metal" && soundClips.metal.Count > 0)
                {
                    curClips = soundClips.metal;
                }
                else if (deftype == "Soil" && soundClips.soil.Count > 0)
                {
                    curClips = soundClips.soil;
                }
                else if (deftype == "Stone" && soundClips.stone.Count > 0)
                {
                    curClips = soundClips.stone;
                }
                else
                {
                    // Concrete is the fallback for any other tag, and also for a listed surface
                    // whose clip list is empty.
                    curClips = soundClips.concrete;
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine. _api and m_Animator are set before the half-second wait, so
        /// FixedUpdate can already run, and until the wait ends the object counts as a
        /// non-mannequin with sound allowed.
        /// </summary>
        IEnumerator Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            m_Animator = GetComponentInParent<Animator>();

            // Small hack.. wait half a second before deciding to play or not the footsteps for mannequin monsters
            yield return new WaitForSeconds(.5f);
            var monsterAI = GetComponentInParent<MonsterAIController>();

            // Mannequins never get canPlaySound back, because FixedUpdate's monster branch skips
            // mannequins.
            if (monsterAI != null && monsterAI.profile == AIProfile.Mannequin)
            {
                canPlaySound = false;
                isMannequin = true;
            }

            if (feetPlayer == null)
            {
                feetPlayer = GetComponentInChildren<AudioSource>();
            }

            // Footprints are only used in networked coop games.
            if (!BoltNetwork.IsRunning || _api.gameManager.IsSinglePlayer)
            {
                yield break;
            }

            // SEPARATE NETWORKED FOOTSTEP LOGIC AFTER THIS POINT.
            var footprintsContainer = new GameObject("footprints " + m_Animator.transform.name);
            footprintsContainer.transform.SetParent(_api.mapgen.mapRootTransform);

            // Preload all footprint object pooling entities
            var footprint = Resources.Load("footprint") as GameObject;
            // Builds every pool entry up front. Each one gets a Footprint component, adding one if
            // the prefab lacks it, and is set up with the parent BoltEntity and grouped under a
            // container placed below the map root.
            for (int i = 0; i < maxPrintCount; i++)
            {
                var footprintObject = GameObject.Instantiate(footprint, Vector3.zero, new Quaternion(0, 0, 0, 0)) as GameObject;
                var fp = footprintObject.GetComponent<Footprint>();

                if (fp == null)
                {
                    footprintsArray[i] = footprintObject.AddComponent<Footprint>();
                }
                else
                {
                    footprintsArray[i] = fp;
                }

                var boltEntity = GetComponentInParent<BoltEntity>();
                footprintsArray[i].SetUp(boltEntity);

                footprintObject.transform.SetParent(footprintsContainer.transform);
            }

            // Detach this object from the hierarchy.
            transform.SetParent(null);
        }

        /// <summary>
        /// Clamps the amount to 0–1 and passes it to an OccludedEffect under the feet AudioSource.
        /// The AudioSource volume is not set directly, and nothing happens if no OccludedEffect is
        /// found.
        /// </summary>
        public void SetFootstepVolume(float amount)
        {
            amount = Mathf.Clamp01(amount);
            if (feetPlayer == null)
            {
                feetPlayer = GetComponentInChildren<AudioSource>();
            }

            var occludedEffect = feetPlayer.GetComponentInChildren<OccludedEffect>();
            if (occludedEffect != null)
            {
                occludedEffect.ChangeVolumeModifier(amount);
            }
        }

        /// <summary>
        /// Without an animator nothing runs, including the position follow.
        /// </summary>
        void FixedUpdate()
        {
            if (m_Animator)
            {
                transform.position = m_Animator.transform.position;
            }
            else
            {
                return;
            }

            if (tag == "Monster" && !isMannequin)
            {
                if (_api.features.monsterIsSilentByDefault)
                {
                    if (_api.localPlayerEntity != null)
                    {
                        var playerPosition = _api.localPlayerEntity.transform.position;
                        // Hysteresis with a MapBlockUnit of 4: sound turns on below 20 units,
                        // turns off beyond 28, and between the two the previous state is kept, so
                        // it does not toggle at a single boundary.
                        if (Vector3.Distance(transform.position, playerPosition) < _api.mapgen.MapBlockUnit * 5.0f)
                        {
                            canPlaySound = true;
                        }
                        else if (Vector3.Distance(transform.position, playerPosition) > _api.mapgen.MapBlockUnit * 7.0f)
                        {
                            canPlaySound = false;
                        }
                    }
                }

                // Applies only to non-mannequin monsters. canPlaySound stays false until the
                // distance check turns it on again.
                if (!_api.levelStarted || _api.exitedLevel)
                {
                    canPlaySound = false;
                }
            }

            if (!canPlaySound)
            {
                return;
            }

            var footstepPlayIntensity = m_Animator.GetFloat("FootStep");
            var isCrouching = m_Animator.GetBool("isCrouching");

            if (isCrouching || (_api.enableGlobalPausing && _api.localPlayer.paused))
            {
                // Skip steps if we are crouching.
                return;
            }

            // The 0.3 and 0.5 thresholds together with the 0.2 s gap set the pacing. If the curve
            // is held at 0.4, a step plays, the flag clears 0.2 s later, and the next FixedUpdate
            // plays again, giving about one step every 0.2 s.
            if (!playedSound && footstepPlayIntensity >= 0.3f)
            {
                DetermineFootClipType();

                if (curClips == null)
                {
                    return;
                }

                AudioClip clip;

                var clipIndex = Random.Range(0, curClips.Count);
                clip = curClips[clipIndex];

                // A random pitch between 0.75 and 1.25 stops repeated clips from sounding
                // identical.
                feetPlayer.pitch = Random.Range(0.75f, 1.25f);
                feetPlayer.clip = clip;
                feetPlayer.Play();
                lastPlatedSound = Time.time;

                Transform footTransform = m_Animator.GetBoneTransform(HumanBodyBones.LeftFoot);
                Transform footToeBaseTransform = m_Animator.GetBoneTransform(HumanBodyBones.RightFoot);

                if (!_api.gameManager.IsSinglePlayer)
                {
                    // The foot with the lower world height gets the print. True is passed for the
                    // left foot and false for the right.
                    if (footTransform.position.y < footToeBaseTransform.position.y)
                    {
                        if (footprintsArray[footprintIndex] != null)
                        {
                            footprintsArray[footprintIndex].PlacePrint(footTransform, true);
                        }
                        else
                        {
                            // Only the left-foot case logs a missing slot; an empty right-foot
                            // slot is skipped silently.
                            Debug.LogError("Missing footprint");
                        }
                    }
                    else
                    {
                        if (footprintsArray[footprintIndex] != null)
                        {
                            footprintsArray[footprintIndex].PlacePrint(footToeBaseTransform, false);
                        }
                    }

                    // Round-robin reuse: after slot 99 the index returns to 0, so the oldest print
                    // is moved first.
                    footprintIndex++;
                    if (footprintIndex == maxPrintCount)
                    {
                        footprintIndex = 0;
                    }
                }
                else
                {
                    if (this.gameObject.tag == "Player")
                    {
                        // FootstepEvent is raised only in single player and only from
                        // Player-tagged objects.
                        _api.FootstepEvent.Invoke();
                    }
                }

                playedSound = true;
            }
            else if (playedSound && footstepPlayIntensity < 0.5f && Time.time - lastPlatedSound > 0.2f)
            {
                // Clears the flag so that the next rise of the curve to 0.3 or more plays another
                // step.
                playedSound = false;
            }
        }

        void OnPlayFootSound()
        {
            // Currently unused but we need this because animator has an event to trigger at the right intensity.
        }
    }
}

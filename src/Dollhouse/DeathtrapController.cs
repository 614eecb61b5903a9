using System;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.Mapgen;
using UdpKit;

namespace Dollhouse
{
    [Serializable]
    public class DeathTrapThemeConfig
    {
        public MapThemeType type;
        public float ceilingOffset;
        public float wallOffset;
    }


    public class DeathtrapController : MonoBehaviour
    {
        /// <summary>
        /// The type of this trap.
        /// </summary>
        public TrapType type { get { return _type; } }

        [Header("Basic Configs")]
        [SerializeField] TrapType _type;
        [SerializeField] List<DeathTrapThemeConfig> themeConfigs = new List<DeathTrapThemeConfig>();

        // Child objects of this deathtrap
        private DollhouseAPI _api;
        private List<TrapPartController> parts;

        // State booleans
        private bool isRunning;
        private bool isPlaying;


        /// <summary>
        /// Gets the DollhouseAPI and collects the trap parts among the children.
        /// </summary>
        private void Awake()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            parts = new List<TrapPartController>(GetComponentsInChildren<TrapPartController>());
        }


        /// <summary>
        /// Polled every frame to separate distance calcs by frame
        /// </summary>
        private void Update()
        {
            // Check if this part needs to kick on
            if (_api.levelStarted && !_api.exitedLevel && !isRunning)
            {
                // Register the blades as wall blocks on update to wait for the wall block
                //      array creation if needed.
                _api.wallBlocks.Register(this);

                // Setup runs before the mode check, so offsets apply even when the trap stays
                // idle.
                Setup();

                // Do not run in adventure playthroughs or in starting chapters other than levels 6 and 10.
                if (_api.progressData.playthroughType == PlaythroughType.Adventure ||
                    (_api.mapgen.isStartingChapter &&
                        (_api.progressData.curLevel != 6 &&
                            _api.progressData.curLevel != 10)))
                {
                    // isRunning stays false, so this block runs again next frame and the parts
                    // never play.
                    return;
                }

                // Start this guy up!
                isRunning = true;
            }
            else if (_api.exitedLevel && isRunning)
            {
                // Exit update
                isRunning = false;
                foreach (TrapPartController part in parts)
                {
                    part.Stop();
                }
            }

            // Optimize Traps
            if (isRunning)
            {
                // Parts play only while the viewpoint is within 180 units. Beyond that they are
                // stopped and hidden.
                if (Vector3.Distance(_api.optimizer.PerspectivePosition, transform.position) < 180)
                {
                    if (!isPlaying)
                    {
                        foreach (TrapPartController part in parts)
                        {
                            part.gameObject.SetActive(true);
                            part.Play();
                        }
                        isPlaying = true;
                    }
                }
                else if (isPlaying)
                {
                    foreach (TrapPartController part in parts)
                    {
                        part.Stop();
                        // Deactivating the part also halts its running coroutines, so the cycle
                        // stops at once instead of finishing its pass.
                        part.gameObject.SetActive(false);
                    }
                    isPlaying = false;
                }
            }
        }


        /// <summary>
        /// Setups up the offsets based off the current map theme.
        /// </summary>
        private void Setup()
        {
			DeathTrapThemeConfig themeConfig = null;
            // The last config matching the current theme wins. With no match the parts keep their
            // positions.
            foreach (DeathTrapThemeConfig config in themeConfigs)
            {
                if (config.type == _api.mapgen.CurMapTheme) {
                    themeConfig = config;
                }
            }
            if (themeConfig == null) {
                return;
            }
			foreach (TrapPartController part in parts) {
				// The sign of each part's z picks the sign of wallOffset, so parts on opposite
				// sides push out in opposite directions. The y position is replaced by
				// ceilingOffset.
				part.transform.localPosition =
                    (Vector3.right * part.transform.localPosition.x) +
                    (Vector3.forward * (part.transform.localPosition.z < 0.0f? -themeConfig.wallOffset : themeConfig.wallOffset)) +
					(Vector3.up * themeConfig.ceilingOffset);
			}
        }


        /// <summary>
        /// Executes all the deathtraps to retract.
        /// </summary>
        public void GoAway()
        {
            foreach (TrapPartController part in parts)
            {
                // Each part freezes, then resumes its own cycle after the freeze timings.
                part.Pause();
            }

            if (_api.mapgen.isTutorial)
            {
                _api.tutorialManager.PlayTutorialSequence("useFlashOnTrap");
            }
        }
    }
}

/*
 * Maps string ids to audio clips stored under Resources and plays them through this object's
 * AudioSource. Start registers the controller on the shared API and subscribes to the level load
 * and unload events. On load, entries marked allLevel or listing the current level in preload get
 * their clips loaded ahead of time. On unload, every cached clip reference is dropped. PlaySound
 * plays the first entry whose id matches, and a clip that was not preloaded loads on its first
 * access.
 */
using UnityEngine;

namespace Dollhouse {
    [System.Serializable]
    public class PuzzleSoundEntry {
        [Header("Puzzle Sound Data")]
        public string id;
        public string fileLocation;

        [Header("Optimization")]
        public bool allLevel;
        public int[] preload;

        private AudioClip _audioclip;
        /// <summary>
        /// Loads on first read and caches the result. If nothing is found at fileLocation the cache
        /// stays null, so each later read tries the load again.
        /// </summary>
        public AudioClip audioClip {
            get {
                if (_audioclip == null) {
                    _audioclip = Resources.Load<AudioClip>(fileLocation);
                }
                return _audioclip;
            }
        }
        public void LoadAudioClip() {
            if (_audioclip == null) {
                _audioclip = Resources.Load<AudioClip>(fileLocation);
            }
        }
        /// <summary>
        /// Only drops the cached reference, so the next read of audioClip or LoadAudioClip loads
        /// the clip again.
        /// </summary>
        public void Cleanup() {
            _audioclip = null;
        }
    }

    public class PuzzleSoundController : MonoBehaviour {
        private DollhouseAPI _api;

        [SerializeField] private PuzzleSoundEntry[] soundsData;

        private AudioSource _source;

        /// <summary>
        /// The API link, the event subscriptions and _source all come from here, so PlaySound must
        /// not be called before Start has run.
        /// </summary>
        private void Start() {
            if (_api == null)
                _api = Singleton<DollhouseAPI>.Instance;

            _api.puzzleSound = this;

            _api.LevelLoadEndEvent += OnLevelLoad;
            _api.LevelUnloadStartEvent += OnLevelExit;

            if (_source == null)
                _source = GetComponent<AudioSource>();
        }

        private void OnLevelLoad() {
            int curLevel = _api.progressData.curLevel;
            foreach (PuzzleSoundEntry entry in soundsData) {
                // allLevel is only tested inside this loop. An entry therefore needs at least one
                // preload element to load here; otherwise its clip loads on first play.
                for (int i = 0; i < entry.preload.Length; i++) {
                    if (entry.allLevel || curLevel == entry.preload[i]) {
                        entry.LoadAudioClip();
                        break;
                    }
                }
            }
        }

        private void OnLevelExit() {
            foreach (PuzzleSoundEntry data in soundsData) {
                data.Cleanup();
            }
        }

        public void PlaySound(string target) {
            foreach (PuzzleSoundEntry data in soundsData) {
                // The first matching entry wins and later duplicates are ignored. An unknown id
                // plays nothing.
                if (data.id == target) {
                    _source.clip = data.audioClip;
                    _source.Play();
                    break;
                }
            }
        }
    }
}

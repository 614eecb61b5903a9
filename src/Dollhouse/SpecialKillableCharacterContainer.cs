/*
 * Holds the data for one special killable character: paths to the monster texture, the standby
 * image and the prefab, each loaded lazily from Resources and cached. It also keeps the scare
 * audio settings, one clue set, recordings, and taunts grouped by type. The two monster paths are
 * private serialized fields, so only serialized data sets them. CleanUp clears the caches, so the
 * next read loads again.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Dollhouse.Mapgen;
using Dollhouse.AI;

namespace Dollhouse {
    [System.Serializable]
    public class SpecialKillableCharacterContainer {
        public SpecialKillableType type;
        /// <summary>
        /// Defaults to an empty string, so name is not null even when no data sets it.
        /// </summary>
        public string name = string.Empty;

        [SerializeField]
        private string monsterTexturePath;
        private Texture2D _monsterTexture;

        public string standbyImgPath;
        private Texture2D _standbyImg;

        [SerializeField]
        private string monsterPrefabPath;
        private GameObject _monsterPrefab;

        [SerializeField]
        private AudioClip _scareEffect;
        [SerializeField]
        private bool _scareUseLoop;

        public CharacterClues clues;

        /// <summary>
        /// The 20-pixel gap only spaces the recordings list in the inspector.
        /// </summary>
        [Space (20)]
        public List<Recording> recordings = new List<Recording>();
        [SerializeField]
        private List<TauntContainer> _tauntsData = new List<TauntContainer>();

        public Texture2D monsterTexture {
            get {
                if (_monsterTexture == null) {
                    _monsterTexture = Resources.Load<Texture2D>(this.monsterTexturePath);
                }
                return _monsterTexture;
            }
        }
        public Texture2D standbyImg {
            get {
                if (_standbyImg == null) {
                    _standbyImg = Resources.Load<Texture2D>(this.standbyImgPath);
                }
                return _standbyImg;
            }
        }
        public GameObject monsterPrefab {
            get {
                if (_monsterPrefab == null) {
                    _monsterPrefab = Resources.Load<GameObject>(this.monsterPrefabPath);
                }
                return _monsterPrefab;
            }
        }
        /// <summary>
        /// Returns a copy of the taunts in the first container of the matching type; later
        /// duplicates are ignored, and null is returned when nothing matches.
        /// </summary>
        public List<string> GetTaunts(MonsterTauntType type) {
            foreach (var t in _tauntsData) {
                if (t.type == type) {
                    return t.taunts.ToList();
                }
            }

            return null;
        }
        public AudioClip scareEffect {
            get {
                return _scareEffect;
            }
        }
        public bool scareUseLoop {
            get {
                return _scareUseLoop;
            }
        }

        /// <summary>
        /// All three cache fields are cleared; the assets are not unloaded, and the next read loads
        /// them again from their paths.
        /// </summary>
        public void CleanUp() {
            _monsterTexture = null;
            _monsterPrefab = null;
            if (_standbyImg != null) { _standbyImg = null; }
        }
    }
}

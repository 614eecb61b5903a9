/*
 * Holds the serialized data for one killable character: its dialogue and phone-call ids, movie
 * clip, two clue sets, its recordings and its taunts grouped by type. The standby image, monster
 * prefab and monster texture are stored as Resources paths and are loaded only when their getter
 * is first read. Each getter caches what it loaded in a private field. Cleanup clears those
 * caches, so the next read loads from the path again.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Dollhouse.AI;

namespace Dollhouse {
    [System.Serializable]
    public class CharacterRecordings {
        [Header("Character Specific Metadata")]
        public string name;

        [Header("Recording data")]
        public KillableCharType type;

        [Header("Cutting Room projection and phone call dialogues")]
        public string                     cuttingRoomMovieClip;
        public List<string>     cuttingRoomDialogues;
        public List<string>          cuttingRoomPhoneCall;

        [Header("Dressing Room phone call dialogues")]
        public string                    dressingRoomDialogues;
        public List<string>         dressingRoomPhoneCall;
        public string                 dressingRoomExitRadioId;

        [Header ("Monster data")]
        public string               standbyImgPath;
        private Texture2D _standbyImg;
        private GameObject _monsterPrefab;
        public string               monsterPrefabPath;
        private Texture2D _monsterTexture;
        public string               monsterTexturePath;

        /// <summary>
        /// Scare audio settings are serialized privately and exposed only through the read-only
        /// scareEffect and scareUseLoop properties.
        /// </summary>
        [SerializeField]
        private AudioClip _scareEffect;
        [SerializeField]
        private bool _scareUseLoop;

        [Header ("Clues")]
        public string cluesTitleLocal;
        public Mapgen.CharacterClues  cluesP1;
        public Mapgen.CharacterClues  cluesP2;

        public List<Recording> recordings = new List<Recording>();
        [SerializeField]
        private List<TauntContainer> _tauntsData = new List<TauntContainer>();

        /// <summary>
        /// Loads once and then serves the cached texture; if the path resolves to nothing, the
        /// field stays null and every later read tries the load again.
        /// </summary>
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
        public Texture2D monsterTexture {
            get {
                if (_monsterTexture == null) {
                    _monsterTexture = Resources.Load<Texture2D>(this.monsterTexturePath);
                }
                return _monsterTexture;
            }
        }
        /// <summary>
        /// Walks _tauntsData in order and returns a new list copied from the first container whose
        /// type matches, so later containers with the same type are never read. Returns null rather
        /// than an empty list when nothing matches, so callers must check for null.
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
        /// Only forgets the cached references; the assets are not unloaded here, and the getters
        /// load them again from their paths on the next read.
        /// </summary>
        public void Cleanup() {
            if (_standbyImg != null) { _standbyImg = null; }
            if (_monsterPrefab != null) { _monsterPrefab = null; }
            if (_monsterTexture != null) { _monsterTexture = null; }
        }
    }
}

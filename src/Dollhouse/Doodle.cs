/*
 * Describes one doodle entry: its localization ids, its type, its linked level or achievement, and
 * two images loaded lazily from Resources paths. Cleanup unloads both images and clears them, so a
 * later read of preview or menuTex loads them again.
 */
namespace Dollhouse {
    [System.Serializable]
    public class Doodle {
        public enum DoodleType {
            Standard,
            Levels,
            Achievements,
            /// <summary>
            /// Has the same underlying value as Standard, so the two compare equal and cannot both
            /// be case labels in one switch.
            /// </summary>
            StartingDoodle = Standard // the name the upgrade menu uses for the starting doodles
        }
        public string name;
        public string localNameID;
        public DoodleType type;
        public int levelID;
        public string localDescID;
        public string description;
        /// <summary>
        /// Defaults to NONE for doodles that are not linked to an achievement.
        /// </summary>
        public AchievementType achievement = AchievementType.NONE;

        private UnityEngine.Texture2D _preview;
        public string previewPath;

        private UnityEngine.Sprite _menuTex;
        public string menuTexPath;

        public UnityEngine.Texture2D preview {
            get {
                if (_preview == null) {
                    _preview = UnityEngine.Resources.Load<UnityEngine.Texture2D>(this.previewPath);
                }
                return _preview;
            }
        }
        public UnityEngine.Sprite menuTex {
            get {
                if (_menuTex == null) {
                    _menuTex = UnityEngine.Resources.Load<UnityEngine.Sprite>(this.menuTexPath);
                }
                return _menuTex;
            }
        }

        /// <summary>
        /// Each asset is unloaded while the reference is still held, and only then is the field set
        /// to null, so that the getter reloads it on the next read.
        /// </summary>
        public void Cleanup() {
            if (_preview != null) {
                UnityEngine.Resources.UnloadAsset(_preview);
                _preview = null;
            }
            if (_menuTex != null) {
                UnityEngine.Resources.UnloadAsset(_menuTex);
                _menuTex = null;
            }
            
        }
    }
}

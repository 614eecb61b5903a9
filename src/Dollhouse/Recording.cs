/*
 * Serializable metadata for one recording, with a preview texture that exists only at runtime and
 * can be cloned without sharing that texture.
 */
namespace Dollhouse {
    [System.Serializable]
    public class Recording {
        public string     name;
        public string     localNameID;
        public int        id;
        public KillableCharType type;
        public string     resourcePath;

        /// <summary>
        /// Kept out of serialization so that saved data holds no texture.
        /// </summary>
        [System.NonSerialized]
        public UnityEngine.Texture2D preview;

        public float      duration;

        public RecordingProcessedState state = RecordingProcessedState.Unprocessed;

        /// <summary>
        /// MemberwiseClone copies every field, and preview is then cleared so the clone must load
        /// its own image.
        /// </summary>
        public Recording DeepClone() {
            var clone = (Recording)MemberwiseClone();
            clone.preview = null;
            return clone;
        }
    }
}

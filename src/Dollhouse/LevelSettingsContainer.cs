using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// Component attached to scene to hold a reference to a resource-loaded
    /// LevelSettings SO. This way APIs can easily grab it.
    /// </summary>
    public class LevelSettingsContainer : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the inspector; the property exposes it read-only.
        /// </summary>
        [SerializeField] private LevelSettings _settings;
        public LevelSettings settings { get { return _settings; } }
    }
}

/*
 * Serializable vote option data: a name, local id and icon, extended for theme votes with a map
 * theme, a 7–30 minute duration and a −7 to 7 room-count modifier.
 */
using Dollhouse.Mapgen;
using UdpKit;

namespace Dollhouse.Multiplayer
{
    [System.Serializable]
    public class BaseVoteOption
    {
        public string name;
        public string localId;

        public UnityEngine.Sprite icon;
    }

    [System.Serializable]
    public class ThemeVoteOption : BaseVoteOption
    {
        public MapThemeType type;
        [UnityEngine.Range(7, 30)] public float durationInMinutes;
        [UnityEngine.Range(-7, 7)] public int sizeModifier;
    }
}

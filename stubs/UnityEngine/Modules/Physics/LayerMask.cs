// Stand-in for UnityEngine.LayerMask (Unity engine): plain replacement. A mask value with implicit
// int conversions, and the project's layer table: the engine's built-in layers plus the layers the
// scripts name, each at a fixed index.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Index = layer number; null = unnamed layer.
        static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Player", "Floor", "Interactive", "Doodle", "Monster", "PlayerDoodle", "Navigation", "Clue",
            "DoorLocked", "DoorUnlocked", "DoorSpecial", "Footprints", "LevelTriggers", "MemoryBlock",
            "MonsterOutline", "PlayerOutline", "RecordingOutline", "ReflectionOnly", null, null, null, null,
            null, null
        };

        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The layer number of a named layer, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++)
                if (s_Names[i] != null && s_Names[i] == layerName)
                    return i;
            return -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_Names.Length)
                return string.Empty;
            return s_Names[layer] ?? string.Empty;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null)
                return mask;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }
}

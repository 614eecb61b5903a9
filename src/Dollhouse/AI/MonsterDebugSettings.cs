/*
 * Serializable toggle that, when enabled, makes the controller draw its head-look line.
 */
using System;
using Dollhouse.Mapgen;

namespace Dollhouse.AI {
    [Serializable]
    public class MonsterDebugSettings {
        public Boolean enabled;
    }
}

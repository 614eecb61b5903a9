/*
 * Serializable record grouping per-theme flavour texts under one game mode type, for inspector
 * editing.
 */
using Dollhouse.Mapgen;
using System;
using UnityEngine;

namespace Dollhouse {
    [Serializable]
    public class LoadingScreenInfo {
        [SerializeField]
        public GameModeType type;
        [SerializeField]
        public LevelFlavourText[] text;
    }
}

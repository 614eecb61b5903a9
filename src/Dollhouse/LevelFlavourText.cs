/*
 * Serializable record pairing a map theme with its localized flavour text, editable in the Unity
 * inspector.
 */
using Dollhouse.Mapgen;
using System;
using UnityEngine;

namespace Dollhouse {
    [Serializable]
    public class LevelFlavourText {
        [SerializeField]
        public MapThemeType mapTheme;
        [SerializeField]
        public LocalizationStringPair text;
    }
}

/*
 * Serializable per-level data: names, descriptions and loading-screen strings, allowed map themes,
 * a bonus requirement count, a hidden loading sprite and map generation settings.
 */
using UnityEngine;
using System;
using Dollhouse.Mapgen;


namespace Dollhouse
{
    [Serializable]
    public class LevelSettings
    {
        public string name;
        public string[] nameLocalID;
        public string[] description;
        public string[] loadingNameID;
        public string[] loadingDesc;
        public string[] loadingSprites;
        public MapThemeType[] mapThemeTypes;
        public int bonusNumRequirements;
        [HideInInspector]
        public Sprite loadingBack;

        public MapgenSettings mapgenSettings;
    }

}//end of namespace

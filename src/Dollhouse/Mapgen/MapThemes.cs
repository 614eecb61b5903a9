/*
 * Maps each theme type to the bundle and scene names that hold it, and remembers the last theme
 * found so a caller can ask whether a theme matches it. Get searches the list in order and returns
 * the first entry with that type. On a match it stores the type in the cache; on no match it
 * returns null and leaves the cache as it was. ClearCache resets the cache to None.
 * MatchCachedTheme compares against the cache and logs the result. MapgenDebugSettings holds
 * debug-drawing toggles and heights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.Mapgen {
    
    #region MapThemeMeta, MapThemes
    [System.Serializable]
    public class MapThemeMeta {
        public string themeBundleName;
        public string themeSceneName;
        public MapThemeType type;
    }

    [System.Serializable]
    public class MapThemes {

        /// <summary>
        /// This field is private and has no SerializeField, so it is never saved. It holds the
        /// enum's zero value until Get or ClearCache sets it.
        /// </summary>
        MapThemeType cachedTheme;

        [SerializeField]
        List<MapThemeMeta> themeTypes;

        public MapThemeMeta Get(MapThemeType type) {
            foreach(MapThemeMeta theme in this.themeTypes) {
                if(theme.type == type) {
                    this.cachedTheme = type;
                    return theme;
                }
            }

            return null;
        }
        public void ClearCache() {
            this.cachedTheme = MapThemeType.None;
        }

        public bool MatchCachedTheme(MapThemeType type) {
            Debug.Log("Matching theme: " + (type == this.cachedTheme));
            return type == this.cachedTheme;
        }
    }

    #endregion

    #region MapgenDebugSettings
    [System.Serializable]
    public class MapgenDebugSettings {
        public bool enabled = false;
        public bool testMonster = false;
        public bool drawMap = true;
        public bool drawNavGraph = true;
        public bool drawDelunacy = false;
        public float pathHeight = 3.5f;
        public float roomHeight = 3.5f;
    }
    #endregion
}

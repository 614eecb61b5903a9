/*
 * Describes one outfit as serialized asset paths plus a cost and a localization id. Its textures
 * and sprites are loaded through Resources only when a property is first read, and each is cached
 * in a private field. Cleanup unloads every cached asset and clears its field, so the next
 * property read loads it again. Unity does not serialize private fields, so a deserialized outfit
 * starts with every cache empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Dollhouse
{
    /// <summary>
    /// Oufit for character, contains references to outift textures and in app outift paths
    /// </summary>
    [Serializable]
    public class Outfit
    {
        public string name;
        public string localNameID;              //localizationId for UI name
        public int cost;                        //Outfit cost

        //paths
        private Texture2D _fullbodyImage;
        /// <summary>
        /// Only the path strings are saved. The matching private field holds the loaded asset for
        /// the current session.
        /// </summary>
        public string fullbodyImagePath;
        private Sprite _icon;
        public string iconPath;

        private Texture2D[] _outfit;
        public string[] outfitPath;

        private Sprite _outfitSplash;
        public string outfitSplashPath;

        //properties
        public Texture2D fullbodyImage
        {
            get
            {
                // Unity's overloaded == also treats a destroyed asset as null, which forces a
                // reload. Resources.Load returns null for a bad path, so a missing asset is
                // requested again on every read.
                if (_fullbodyImage == null)
                {
                    _fullbodyImage = Resources.Load<Texture2D>(fullbodyImagePath);
                }

                return _fullbodyImage;
            }
        }

        public Sprite icon
        {
            get
            {
                if (_icon == null)
                {
                    _icon = Resources.Load<Sprite>(iconPath);
                }

                return _icon;
            }
        }

        public Texture2D[] outfit
        {
            get
            {
                // The loaded textures follow the order of outfitPath. A path that fails to load
                // leaves a null slot at its index, and the whole array stays cached because the
                // array itself is not null.
                if (_outfit == null)
                {
                    _outfit = new Texture2D[outfitPath.Length];
                    List<Texture2D> outfitList = new List<Texture2D>();
                    foreach (var path in outfitPath)
                    {
                        outfitList.Add(Resources.Load<Texture2D>(path));
                    }
                    _outfit = outfitList.ToArray();
                }

                return _outfit;
            }

        }

        public Sprite outfitSplash
        {
            get
            {
                if (_outfitSplash == null)
                {
                    _outfitSplash = Resources.Load<Sprite>(outfitSplashPath);
                }

                return _outfitSplash;
            }
        }

        // Call to remove Resources data
        public void Cleanup()
        {
            // Each cache is unloaded only if it was loaded, and is then set to null so the
            // matching getter reloads it on demand.
            if (_fullbodyImage != null)
            {
                Resources.UnloadAsset(_fullbodyImage);
                _fullbodyImage = null;
            }

            if (_icon != null)
            {
                Resources.UnloadAsset(_icon);
                _icon = null;
            }

            if (_outfit != null)
            {
                foreach (var tex in _outfit)
                {
                    Resources.UnloadAsset(tex);
                }
                _outfit = null;
            }

            if (_outfitSplash != null)
            {
                Resources.UnloadAsset(_outfitSplash);
                _outfitSplash = null;
            }
        }
    }
}

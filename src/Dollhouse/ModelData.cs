using System;
using UnityEngine;

namespace Dollhouse
{
    /// <summary>
    /// A character's splash art for the character select screen: the character's name, the
    /// resources path of the splash and the sprite once loaded from it (null while unloaded).
    /// </summary>
    [Serializable]
    public class ModelData
    {
        public string name;
        public string charSplashLocation;
        public Sprite charSplash;
    }
}

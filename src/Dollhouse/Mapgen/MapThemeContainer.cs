/*
 * Holds a map theme's resources and a light range value.
 */
using UnityEngine;

namespace Dollhouse.Mapgen
{
    public class MapThemeContainer : MonoBehaviour
    {
        public MapResources theme;
        public float newLightRange = 70f;
    }
}

/*
 * Marker attribute for a serialized field; it takes no arguments and holds no data.
 */
using UnityEngine;

namespace UnityEngine.PostProcessing
{
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
        public TrackballGroupAttribute()
        {
        }
    }
}

/*
 * Serializable pairing of a texture with a KillableCharType, editable in the inspector.
 */
using UnityEngine;

namespace Dollhouse
{
    [System.Serializable]
    public class TextureSwap
    {
        public Texture texture;       
        public KillableCharType type;
    }
}

/*
 * Stores two LUT textures and an Inspector-limited 0–1 blend weight.
 */
using UnityEngine;

public class LUTCombiner : MonoBehaviour
{
    public Texture2D lut1;
    public Texture2D lut2;
    [Range(0f, 1f)] public float blendAmount;

    public LUTCombiner() {
    }
}

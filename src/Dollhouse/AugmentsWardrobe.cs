/*
 * Holds inspector-tuned values for wardrobe augments: a reveal range and three multipliers.
 */
using UnityEngine;

namespace Dollhouse
{
    public class AugmentsWardrobe : MonoBehaviour
    {
        [Header("Veil")]
        [Tooltip("If you have this augment, the reveal ability on the target your pursuing will be limited by this range")]
        [Range(51.2f, 4096)] public float veil_revealRange = 409.6f;
        [Header("Heels")]
        [Range(1.05f, 1.2f)] public float heels_moveSpeedMod = 1.1f;
        [Header("Tights")]
        [Range(1.05f, 2f)] public float tights_recoveryMod = 1.5f;
        [Header("Couture")]
        [Range(.5f, .95f)] public float couture_runTimeMod = .85f;
    }
}

/*
 * Holds inspector-tuned modifiers and distances for special augments, each limited by its slider
 * range in the editor.
 */
using UnityEngine;

public class AugmentsSpecial : MonoBehaviour
{
    [Header("Screen Healing")]
    [Range(0.1f, 1f)] public float screenHealingModifier = .8f;
    [Header("Details Speed")]
    [Range(.1f, 1f)] public float detailsScanningModifier = .8f;
    [Header("Alert Detection Range")]
    [Range(51.2f, 409.6f)] public float minCloseIndicationDistance = 200f;
    [Header("Timeless Minimum Range")]
    [Range(51.2f, 409.6f)] public float timelessRecIndicationDistMin = 102.4f;
    [Header("Big Eyes")]
    [Range(1f, 5f)] public float bigEyesIndicatorIncreaseModifier = 3f;
}

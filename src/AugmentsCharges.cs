/*
 * Holds inspector-tuned values for charge-related augments. The sliders keep most of these fields
 * between 0 and 1; the refill duration uses a wider range.
 */
using UnityEngine;

public class AugmentsCharges : MonoBehaviour
{
    [Header("Energize Section")]
    [Range(0, 1f)] public float energize_lightRechargeModifier = .8f;
    [Header("Surge Section")]
    [Range(0, 1f)] public float surge_flashRateModifier = .8f;
    [Header("Renewal Section")]
    [Range(0, 1f)] public float renewal_flashFreeChance = .2f;
    [Header("Enlight Section")]
    [Range(0, 1f)] public float enlight_pickupChance = .2f;
    [Header("Charga Section")]
    [Range(10, 120)] public float charga_refillDuration = 40f;
    [Header("Overload Section")]
    [Range(0, 1f)] public float overload_slowModifier = .2f;
}

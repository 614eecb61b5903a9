using UnityEngine;

/// <summary>
/// Tuning values for the characters' passive abilities. Only the Vesper value is limited by Range
/// in the inspector; the others accept any number.
/// </summary>
public class AugmentsCharacters : MonoBehaviour
{
    // KING PASSIVE RECOVER
    [Header("King's Passive: Recover")] 
    public float king_recover_speedMultiplier = 1.15f;
    public float king_recover_duration = 5;
    
    // ALICE PASSIVE FRAME
    [Header("Alice's Passive: Frame")] 
    public float alice_frame_invisibleDuration = 5;
    public float alice_frame_cooldown = 60;

    // IVY PASSIVE ESCAPE
    [Header("Ivy's Passive Escape")] 
    public float ivy_escape_invisibleDuration = 3f;

    // DAHLIA PASSIVE LUSTFUL
    [Header("Dahlia's Passive Lustful")] 
    public float dahlia_lustful_cooldownModifier = 0.5f;

    // EVELYN PASSIVE Last Will
    [Header("Evelyn's Passive Last Will")] 
    public int evelyn_lastWill_addCount = 2;

    // ROSE PASSIVE IV DRIP
    [Header("Rose's Passive IV Drip")] 
    public float rose_iv_cooldownModifier = 0.9f;
    
    // VESPER PASSIVE TEASE
    [Header("Vesper's Passive Tease")]
    [Range(1,2)]
    public float vesper_tease_speedIncrease = 1.1f;
}

using UnityEngine;

/// <summary>
/// Eased interpolation between two floats, used for UI fades, camera moves and door swings.
/// Each takes the start value, the end value and the progress (clamped to 0..1 like Mathf.Lerp).
/// </summary>
public static class Mathfx
{
    /// <summary>
    /// Smooth start and end (the cubic 3t² - 2t³): slow at both ends, fastest in the middle.
    /// </summary>
    public static float Hermite(float start, float end, float value)
    {
        float t = Mathf.Clamp01(value);
        return Mathf.Lerp(start, end, t * t * (3f - 2f * t));
    }

    /// <summary>
    /// Eases out: fast at the start, slowing to the end (a quarter sine wave).
    /// </summary>
    public static float Sinerp(float start, float end, float value)
    {
        float t = Mathf.Clamp01(value);
        return Mathf.Lerp(start, end, Mathf.Sin(t * Mathf.PI * 0.5f));
    }

    /// <summary>
    /// Eases in: slow at the start, speeding up to the end (one minus a quarter cosine wave).
    /// </summary>
    public static float Coserp(float start, float end, float value)
    {
        float t = Mathf.Clamp01(value);
        return Mathf.Lerp(start, end, 1f - Mathf.Cos(t * Mathf.PI * 0.5f));
    }
}

/*
 * A serializable record pairing one detection type with the experience collected for it.
 */
using UnityEngine;

[System.Serializable]
public class DetectiveProgress
{
    public DetectionTypes type;
    public int collectedExp;

    public DetectiveProgress(DetectionTypes target, int exp)
    {
        type = target;
        collectedExp = exp;
    }
}

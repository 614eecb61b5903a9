/*
 * Plain serializable records holding preset values, each tagged with a string id: one gathers
 * Unity shadow settings, the other a set of integer camera options.
 */
using System;
using UnityEngine;


[System.Serializable]
public class ShadowsQualitySettings
{
    public string id;
    public PresetShadowQuality shadowPreset;
    public ShadowQuality quality;
    public ShadowResolution resolution;
    public ShadowProjection projections;
    public float distance;
    public ShadowmaskMode maskMode;
    public float nearPlaneOffset;
    public int cascade;
}

[System.Serializable]
public class CustomCameraSettings
{
    public string id;
    public int aa;
    public int dof;
    public int ssao;
    public int bloom;
    public int motion;
    public int vsync;
}

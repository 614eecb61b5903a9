/*
 * Serializable holders for UI text and images: one describes an evidence entry with its experience
 * and level, the other a collectible, and only the collectible can copy itself.
 */
using UnityEngine;

[System.Serializable]
public class EvidenceUIData {
    public DetectionTypes id;
    public int exp;
    public int level;

    public string titleLocal;
    public string bodyLocal;
    public bool noSplash;
    public string splashPath;
    public Sprite splash;

    public EvidenceUIData() { }
}

// Data for the UI
[System.Serializable]
public class CollectibleUIData {
    public string titleLocal;
    public CollectibleTypes type;
    public string bodyLocal;
    public string replaceLocal;
    public Sprite icon;
    public Sprite splash;
    public Texture2D tSplash;
    public string extra;

    public CollectibleUIData() { }
    /// <summary>
    /// Builds a new object and copies every field by assignment. The strings are shared, and the
    /// icon, splash and tSplash assets are the same objects, not duplicates.
    /// </summary>
    public CollectibleUIData DeepClone() {
        return new CollectibleUIData {
            titleLocal = this.titleLocal,
            type = this.type,
            bodyLocal = this.bodyLocal,
            replaceLocal = this.replaceLocal,
            icon = this.icon,
            tSplash = this.tSplash,
            splash = this.splash,
            extra = this.extra
        };
    }
}

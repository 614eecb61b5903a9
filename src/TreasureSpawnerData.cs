/*
 * Holds a GameObject paired with an integer range, serializable for Unity's inspector.
 */
using UnityEngine;

[System.Serializable]
public class TreasureSpawnerData
{
    public GameObject item;
    public Vector2Int range;
}

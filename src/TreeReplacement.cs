/*
 * Swaps every child of this object for a new treeTarget instance at the same position, with a
 * random yaw between 0° and 180°, named "tree (i)" by its index.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreeReplacement : MonoBehaviour
{
    [SerializeField]
    private GameObject treeTarget;

    public void Replace ()
    {
        List<Transform> toDestroy = new List<Transform>();
        List<Transform> newChild = new List<Transform>();
        // New instances stay unparented inside this loop, so childCount and GetChild indices stay
        // stable. The old children are destroyed only afterwards.
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            GameObject obj = Instantiate(treeTarget, t.position, Quaternion.AngleAxis(Random.Range(0f, 180f), Vector3.up));
            obj.name = "tree (" + i + ")";
            newChild.Add(obj.transform);
            toDestroy.Add(t);
        }
        for (int i = 0; i < toDestroy.Count; i++)
        {
            Transform t = toDestroy[i];
            DestroyImmediate(t.gameObject);
        }
        for (int i = 0; i < newChild.Count; i++)
        {
            Transform t = newChild[i];
            // Reparenting after the old children are gone keeps each tree's world position and
            // puts the trees in index order.
            t.parent = transform;
        }
    }
}

/*
 * Gives this object's renderer one randomly chosen texture from the list when it starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecalSwapper : MonoBehaviour
{
    [SerializeField]
    private List<Texture2D> decalImages;

    Renderer plane;

    void Start()
    {
        plane = GetComponent<Renderer>();
        // Leaves the material unchanged when there is no renderer or no image.
        if (plane == null || decalImages.Count == 0) { return; }
        var randomIndex = Random.Range(0, decalImages.Count);
        plane.material.SetTexture("_MainTex", decalImages[randomIndex]);
    }
}

/*
 * On Start, applies a randomly chosen decal and its same-index gradient texture to this object's
 * mesh material, so the two lists work as paired entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class MannequinDecalSwapper : MonoBehaviour {

    [SerializeField]
    List<Texture2D> decalImages;

    [SerializeField]
    List<Texture2D> gradientImages;

    MeshRenderer plane;

	// Use this for initialization
	void Start () 
	{
        plane = GetComponent<MeshRenderer>();
        if (plane == null || decalImages.Count == 0)
            return;
        if (decalImages.Count != gradientImages.Count)
            return;
        // Integer Random.Range excludes the max: with three decals, i is 0, 1 or 2.
        int i = Random.Range(0, decalImages.Count);

        plane.material.EnableKeyword("_DetailAlbedoMap");
        plane.material.SetTexture("_DetailAlbedoMap", decalImages[i]);
        plane.material.SetTexture("_MainTex", gradientImages[i]);
	}


}//end of class

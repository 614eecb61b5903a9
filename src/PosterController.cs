/*
 * Setup dresses a poster: it picks a random theme image, picks an optional random mesh, and adds a
 * small random tilt and shift. It returns early if there is no child renderer or no poster images.
 */
using UnityEngine;

using System.Collections.Generic;
using Dollhouse.Mapgen;

public class PosterController : MonoBehaviour {
    private Renderer canvas;
    [SerializeField]
    private List<Mesh> possibleMeshes = new List<Mesh>();

    // Use this for initialization
    void Start () {
    }

    public void Setup() {
        canvas = GetComponentInChildren<Renderer>();
        if (canvas == null) {
            Debug.LogWarning("Missing Mesh for poster!");
            return;
        }

        var thematic = Singleton<DollhouseAPI>.Instance.mapgen.themeResources;
        if (thematic.posterImages.Count == 0) {
            return;
        }

        var tex = thematic.posterImages[Random.Range(0, thematic.posterImages.Count)];

        // The mesh is replaced only when alternatives are listed; otherwise the existing mesh
        // stays.
        if (possibleMeshes.Count > 0) {
            GetComponentInChildren<MeshFilter>().mesh = possibleMeshes[Random.Range(0, possibleMeshes.Count)];
        }

        canvas.material.SetTexture("_MainTex", tex);

        // Tilts up to 5 degrees either way around local forward and shifts up to 5 units either
        // way along local left.
        transform.Rotate(Vector3.forward * Random.Range(-5.0f, 5.0f), Space.Self);
        transform.Translate(Vector3.left * Random.Range(-5.0f, 5.0f), Space.Self);
    }
}

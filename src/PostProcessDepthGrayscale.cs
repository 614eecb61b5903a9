/*
 * Camera image effect that requests a depth-normals texture and blits every rendered frame through
 * mat, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostProcessDepthGrayscale : MonoBehaviour {
    public Material mat;
    void Start() {
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.DepthNormals;
    }
    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        Graphics.Blit(source, destination, mat);
    }
}

/*
 * Draws a soft outline as an image effect. Each frame a disabled mask camera copies the attached
 * camera's settings and renders the scene with the DrawSimple replacement shader into a
 * black-cleared mask texture. The Post Outline material then combines that mask with the source
 * image into the destination. The mask texture is rebuilt whenever the camera's pixel size changes
 * and destroyed along with the component.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class SoftOutlineEffect : MonoBehaviour
{
    Shader postOutlineShader;

    Shader drawSimpleShader;

    Camera AttachedCamera;

    [SerializeField]
    Camera maskCamera;

    Material postMat;

    int width;
    int height;

    RenderTexture maskTexture;

    void Awake()
    {
        AttachedCamera = GetComponent<Camera>();

        drawSimpleShader = Shader.Find("Hidden/DrawSimple");
        postOutlineShader = Shader.Find("Hidden/Post Outline");

        postMat = new Material(postOutlineShader);

        UpdateRenderTextures();
        UpdateCameraProperties();
    }

    void UpdateRenderTextures()
    {
        int width = AttachedCamera.pixelWidth;
        int height = AttachedCamera.pixelHeight;
        // The fields hold the last size, so the texture is rebuilt only on a change, for example a
        // resize from 1920x1080 to 1280x720.
        if (this.width != width || this.height != height)
        {
            this.width = width;
            this.height = height;
            if (maskTexture != null)
            {
                DestroyImmediate(maskTexture);
            }
            maskTexture = new RenderTexture(width, height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Linear)
            {
                hideFlags = HideFlags.HideAndDontSave,
                name = "MaskTexture"
            };
            maskTexture.antiAliasing = QualitySettings.antiAliasing > 0 ? QualitySettings.antiAliasing : 1;
            maskTexture.Create();
        }
    }

    void UpdateCameraProperties()
    {
        Camera mainCamera = AttachedCamera;
        maskCamera.CopyFrom(mainCamera);
        // The mask camera covers half the main camera's draw distance, so more distant objects get
        // no outline.
        maskCamera.farClipPlane = mainCamera.farClipPlane / 2.0f;
        maskCamera.targetTexture = maskTexture;
        maskCamera.clearFlags = CameraClearFlags.SolidColor;
        maskCamera.backgroundColor = Color.black;
        maskCamera.renderingPath = RenderingPath.VertexLit;
        maskCamera.pixelRect = new Rect(0, 0, width, height);
        maskCamera.depthTextureMode = DepthTextureMode.None;
        maskCamera.allowHDR = false;
        // Kept disabled so it draws only when OnRenderImage calls RenderWithShader, not in the
        // normal camera loop.
        maskCamera.enabled = false;
    }

    void OnDestroy()
    {
        DestroyImmediate(maskTexture);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        UpdateRenderTextures();
        UpdateCameraProperties();
        maskCamera.targetTexture = maskTexture;
        // An empty replacement tag makes every object render with the replacement shader.
        maskCamera.RenderWithShader(drawSimpleShader, string.Empty);

        postMat.SetTexture("_SceneTex", source);

        Graphics.Blit(maskTexture, destination, postMat);
    }
}

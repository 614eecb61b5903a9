/*
 * Runs a full-screen image effect on this camera and restarts a timed ring animation each time a
 * sweep is invoked. The shader and its material are created lazily on first use. Each sweep writes
 * a duration, a start time, a run flag and a colour into the material. OnRenderImage applies that
 * material to every rendered frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DepthRingPass : MonoBehaviour
{
    private DollhouseAPI _api;

    private Shader SCShader;
    private Material SCMaterial;

    private Material material
    {
        get
        {
            // The material is built once and then reused, and its hide flags keep it out of the
            // scene and out of saved data.
            if (SCMaterial == null)
            {
                SCMaterial = new Material(shader);
                SCMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return SCMaterial;
        }
    }

    private Shader shader
    {
        get
        {
            if (SCShader == null)
            {
                SCShader = Shader.Find("Hidden/RadialSpreadEffect");
            }
            return SCShader;
        }
    }

    Camera curCamera;

    [SerializeField, Range(0.25f, 2)]
    private float animationDuration = 1.5f;
 
    void Start ()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            // Disabling the component also stops OnRenderImage from being called.
            enabled = false;
            return;
        }

        curCamera = GetComponent<Camera>();
        curCamera.depthTextureMode = DepthTextureMode.Depth;
        _api = Singleton<DollhouseAPI>.Instance;

    }

    public void OnInvokeSweep(bool setRingCol = false)
    {
        RaycastHit hit;
        var r = curCamera.ScreenPointToRay(new Vector3(Screen.width, Screen.height));
        Physics.Raycast(r, out hit);

        material.SetFloat("_AnimDuration", animationDuration);
        // Time.time is stored at each call, so a new sweep restarts the timing from the current
        // moment.
        material.SetFloat("_StartingTime", Time.time);
        material.SetFloat("_RunRingPass", 1);
        if (!setRingCol) {
            material.SetColor("_Color", Color.white);
        }
    }

    public void OnInvokeSweep(Color ringColor)
    {
        if (_api.gameManager.t_debug.isTesting)
        {
            Debug.Log("Invoked Sweep", gameObject);
        }

        // Passing true skips the white default, so the caller's colour set below is the one that
        // stays.
        OnInvokeSweep(true);
        material.SetColor("_Color", ringColor);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);


    }

}

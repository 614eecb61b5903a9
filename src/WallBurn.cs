/*
 * While burnOut is set, lowers this object's material _Cutoff each frame so the wall dissolves.
 * Once it reaches zero, the wall shrinks, the replacement doorway is activated and each child
 * under its Doorway transform has its own _Cutoff raised. Non-wall pieces switch to the original
 * frame material at 0.5. When a child reaches 1, the wall material is turned into a transparent
 * specular one and its alpha eases toward zero. Below 0.1 the doorway children's shaders are reset
 * and the wall is destroyed.
 */
using UnityEngine;

public class WallBurn : MonoBehaviour
{
    public float burnSpeed;

    public bool burnOut;

    public GameObject replacementDoorway;

    public Material originalFrameMat;

    public Texture2D fadeAwayTexture;

    private bool stop;
    private bool fadeAway;
    private float curFadeAwayValue = 1f;

    private Transform doorway;
    public Texture2D specularTex;

    // Use this for initialization
    void Start()
    {
        // replacementDoorway must contain a direct child named Doorway, or the loops over its
        // children have nothing to reach.
        doorway = replacementDoorway.transform.Find("Doorway");
    }

    // Update is called once per frame
    void Update()
    {
        if (burnOut)
        {
            float currentBurnValue = GetComponent<Renderer>().material.GetFloat("_Cutoff");
            GetComponent<Renderer>().material.SetFloat("_Cutoff", currentBurnValue - burnSpeed * Time.deltaTime);

            // The value was read before this frame's decrement, so the swap happens the frame
            // after the cutoff crosses zero.
            if (currentBurnValue <= 0 && !stop)
            {
                transform.localScale = new Vector3(.1f, 1f, 1f);
                replacementDoorway.SetActive(true);
                foreach (Transform child in doorway)
                {
                    child.GetComponent<Renderer>().material.SetFloat("_Cutoff", child.GetComponent<Renderer>().material.GetFloat("_Cutoff") + Time.deltaTime * burnSpeed);
                    if (child.GetComponent<Renderer>().material.GetFloat("_Cutoff") >= .5f && !child.name.ToLower().Contains("wall"))
                    {
                        child.GetComponent<Renderer>().material = originalFrameMat;
                    }
                    // stop only keeps the swap from running again; the rest of the children in
                    // this pass still advance.
                    if (child.GetComponent<Renderer>().material.GetFloat("_Cutoff") >= 1)
                    {
                        stop = true;
                        FadeAway(gameObject);
                        fadeAway = true;
                    }
                }
            }
        }

        if (fadeAway)
        {
            // At 60 fps each frame keeps about 96.8% of the alpha, so going from 1 down to 0.1
            // takes roughly 71 frames, a little over a second.
            curFadeAwayValue = Mathf.Lerp(curFadeAwayValue, 0f, Time.deltaTime * 2f);
            GetComponent<Renderer>().material.color = new Color(1, 1, 1, curFadeAwayValue);
            if (curFadeAwayValue <= .1)
            {
                ResetShaders(doorway);
                Destroy(gameObject);
            }
        }
    }

    private void ResetShaders(Transform toReset)
    {
        foreach (Transform child in toReset)
        {
            child.GetComponent<Renderer>().material.shader = Shader.Find("Standard (Specular setup)");
            child.GetComponent<Renderer>().material.SetTexture("_SpecGlossMap", specularTex);
        }
    }

    private void FadeAway(GameObject toFadeAway)
    {
        Material material = toFadeAway.GetComponent<Renderer>().material;
        material.shader = Shader.Find("Standard (Specular setup)");

        // Mode 3 together with these blend, depth-write, keyword and queue settings puts the
        // Standard shader into its transparent mode so that alpha fades the wall.
        material.SetFloat("_Mode", 3);
        material.SetTexture("_MainTex", fadeAwayTexture);
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 0);
        material.DisableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = 3000;

        toFadeAway.GetComponent<Renderer>().material = material;
    }
}

/*
 * On Start, picks one texture at random from randomTexture and sets it as the renderer's _MainTex.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class EmilyIndicatorController : MonoBehaviour {
    [SerializeField] Texture[] randomTexture;
    [SerializeField, FormerlySerializedAs("renderer")] Renderer emilyRenderer;


    void Start() {
        emilyRenderer.material.SetTexture("_MainTex", randomTexture[Random.Range(0, randomTexture.Length)]);
    }
}

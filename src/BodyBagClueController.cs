/*
 * Drives one body-bag clue made of a bag with a numbered tag, a knife shown on a table, and one
 * knife the player pushes into or pulls out of the bag. Start parks every part on the Default
 * layer and hides the table knife and tag, ShowBody moves them to the Interactive layer and
 * reveals them, and HideBody undoes that. SelectKnife has to run before Interact, KnifeSelected or
 * KnifeDeselected, because those use the chosen knife without a null check. Focus and Unfocus
 * share one coroutine handle, so only the latest glow fade runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BodyBagClueController : MonoBehaviour {
    DollhouseAPI _api;

    [SerializeField] Renderer bodyBagRenderer;
    [SerializeField] GameObject tableKnife;
    [SerializeField] GameObject[] knives;
    /// <summary>
    /// The one knife SelectKnife keeps out of knives; null until SelectKnife runs.
    /// </summary>
    GameObject knife;

    [SerializeField] GameObject tagObject;
    [SerializeField] TextMeshPro tagText;

    /// <summary>
    /// True while the knife is in the bag; Interact flips it and Focus reads it to choose the hint.
    /// </summary>
    public bool selected;

    public int value;

    [SerializeField] AudioSource stabSound;

    [SerializeField][Range(0, 1)] float minGlowVal;
    [SerializeField][Range(0, 1)] float maxGlowVal = 0.25f;
    [SerializeField]              Color glowCol = Color.red;
    /// <summary>
    /// Current glow level in linear space, shared across fades so each new fade starts from
    /// wherever the previous one stopped.
    /// </summary>
    float curEmission;
    /// <summary>
    /// Handle of the running fade; Focus and Unfocus stop it before starting another, and
    /// LerpMeshEmission sets it back to null when it finishes.
    /// </summary>
    IEnumerator _lerpIenu;

    void Start() {
        if (_api == null) {
            _api = Singleton<DollhouseAPI>.Instance;
        }

        selected = false;

        if (stabSound != null) {
            stabSound.loop = false;
        }

        if (tableKnife != null) { tableKnife.SetActive(false); }
        if (tagObject != null) {
            tagObject.layer = LayerMask.NameToLayer("Default");
            tagObject.SetActive(false);
        }

        gameObject.layer = LayerMask.NameToLayer("Default");
        bodyBagRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        if (tagObject != null) { tagObject.layer = LayerMask.NameToLayer("Default"); }
        if (tableKnife != null) {
            Renderer r = tableKnife.GetComponent<Renderer>();
            if (r != null) {
                // Accessing material gives this renderer its own material instance, and the
                // emission keyword must be on for the _EmissionColor writes in LerpMeshEmission to
                // show.
                r.material.EnableKeyword("_EMISSION");
            }
        }
    }

    public void SelectKnife() {
        if (knife == null) {
            // The upper bound of the int Range is exclusive, so three knives give 0, 1 or 2;
            // knives needs at least one entry or the index throws.
            int rand = Random.Range(0, knives.Length);
            knife = knives[rand];

            // Every other knife is destroyed, leaving only the chosen one in the scene.
            for (int i = 0; i < knives.Length; i++) {
                if (i != rand) { Destroy(knives[i]); }
            }

            // The array is emptied so it holds no references to destroyed objects.
            knives = new GameObject[0];

            if (knife != null) {
                Renderer r = knife.GetComponent<Renderer>();
                if (r != null) {
                    r.material.EnableKeyword("_EMISSION");
                }
            }
        }
    }

    public void SetValue(int target) {
        value = target;
        if (tagText != null) {
            // The "00" format pads to two digits: 7 shows as "07", while 123 stays "123".
            tagText.text = value.ToString("00");
        }
    }

    public void ShowBody() {
        bodyBagRenderer.gameObject.SetActive(true);

        gameObject.layer = LayerMask.NameToLayer("Interactive");
        bodyBagRenderer.gameObject.layer = LayerMask.NameToLayer("Interactive");
        if (tableKnife != null) { tableKnife.SetActive(true); }
        if (tagObject != null) {
            tagObject.SetActive(true);
            tagObject.layer = LayerMask.NameToLayer("Interactive");
        }
    }

    public void HideBody() {
        bodyBagRenderer.gameObject.SetActive(false);

        gameObject.layer = LayerMask.NameToLayer("Default");
        bodyBagRenderer.gameObject.layer = LayerMask.NameToLayer("Default");

        // The knife is hidden but selected is left as it was.
        if (knife != null) { knife.SetActive(false); }
        if (tableKnife != null) { tableKnife.SetActive(false); }
        if (tagObject != null) {
            tagObject.SetActive(false);
            tagObject.layer = LayerMask.NameToLayer("Default");
        }
    }

    /// <summary>
    /// Only the layers are reset; what is shown or hidden does not change.
    /// </summary>
    public void Cleanup() {
        gameObject.layer = LayerMask.NameToLayer("Default");
        bodyBagRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        if (tagObject != null) { tagObject.layer = LayerMask.NameToLayer("Default"); }
    }

    public void KnifeSelected() {
        selected = true;
        knife.SetActive(true);
        if (tableKnife != null) { tableKnife.SetActive(false); }
    }

    public void KnifeDeselected() {
        selected = false;
        knife.SetActive(false);
        if (tableKnife != null) { tableKnife.SetActive(true); }
    }

    /// <summary>
    /// Toggles the knife: when it is in the bag, play the unstab sound and return it to the table,
    /// otherwise play the stab sound and put it in the bag. The hint shown afterwards matches the
    /// one Focus picks for the new state.
    /// </summary>
    public void Interact() {
        if (selected) {
            if (stabSound != null) { stabSound.PlayOneShot(_api.sfx.hospitalUnstabSound); }
            KnifeDeselected();
            _api.UI.hudDisplay.ShowMessageHint("bodybag");
        } else {
            if (stabSound != null) { stabSound.PlayOneShot(_api.sfx.hospitalStabSound); }
            KnifeSelected();
            _api.UI.hudDisplay.ShowMessageHint("bodybags");
        }
    }

    public void Focus() {
        if (selected) {
            _api.UI.hudDisplay.ShowMessageHint("bodybags");
        } else {
            _api.UI.hudDisplay.ShowMessageHint("bodybag");
        }

        // Stopping the old fade keeps two coroutines from stepping curEmission toward different
        // targets.
        if (_lerpIenu != null) {
            StopCoroutine(_lerpIenu);
        }

        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }

    public void Unfocus() {
        _api.UI.hudDisplay.HideMessageHintLine();

        if (_lerpIenu != null) {
            StopCoroutine(_lerpIenu);
        }

        _lerpIenu = LerpMeshEmission(minGlowVal);
        StartCoroutine(_lerpIenu);
    }

    /// <summary>
    /// Each frame, moves curEmission a fraction deltaTime*5 of the remaining gap toward lerpTarget.
    /// At 60 fps that fraction is about 0.083, so going from 0 to 0.25 first reaches about 0.021.
    /// The value is converted to gamma space and applied as glowCol on the bag and as white on both
    /// knives. The knife renderers are looked up once when the fade starts.
    /// </summary>
    IEnumerator LerpMeshEmission(float lerpTarget) {
        Renderer rend = bodyBagRenderer;
        Renderer knifeRend = null;
        Renderer tableKnifeRend = null;
        if (knife != null) {
            knifeRend = knife.GetComponent<Renderer>();
        }
        if (tableKnife != null) {
            tableKnifeRend = tableKnife.GetComponent<Renderer>();
        }
        float gammaSpace = 0;
        // Stops within 0.01 of the target; if the gap is already that small, only the final write
        // below runs.
        while (Mathf.Abs(lerpTarget - curEmission) > 0.01f) {
            curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);
            gammaSpace = Mathf.LinearToGammaSpace(curEmission);
            if (rend) {
                rend.material.SetColor("_EmissionColor", glowCol * gammaSpace);
            }
            if (knifeRend != null) {
                knifeRend.material.SetColor("_EmissionColor", Color.white * gammaSpace);
            }
            if (tableKnifeRend != null) {
                tableKnifeRend.material.SetColor("_EmissionColor", Color.white * gammaSpace);
            }
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact target so the leftover gap below 0.01 does not remain.
        curEmission = lerpTarget;
        gammaSpace = Mathf.LinearToGammaSpace(curEmission);
        if (rend) { rend.material.SetColor("_EmissionColor", glowCol * gammaSpace); }
        if (knifeRend != null) { knifeRend.material.SetColor("_EmissionColor", Color.white * gammaSpace); }
        if (tableKnifeRend != null) { tableKnifeRend.material.SetColor("_EmissionColor", Color.white * gammaSpace); }

        _lerpIenu = null;
        yield break;
    }
}

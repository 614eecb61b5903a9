/*
 * Runs a body bag whose light the player switches on and off during a puzzle; complete reports
 * whether the switch state matches whether the bag was marked as spawned. Start and EndPuzzle put
 * it on the Default layer with its triggers off and the light dark, and StartPuzzle does the same
 * but makes it Interactive with its triggers on. Interact toggles the light object, the emission
 * keyword on the second material and a sound.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BodyBagController : MonoBehaviour {
    DollhouseAPI _api;

    [SerializeField, FormerlySerializedAs("renderer")] Renderer bagRenderer;
    [SerializeField] GameObject interactTriggers;

    [SerializeField] GameObject lightSource;
    [SerializeField] Renderer lightEmission;
    [SerializeField] AudioSource sound;
    [SerializeField] AudioClip lightsOnAudio;
    [SerializeField] AudioClip lightsOffAudio;

    [SerializeField] bool isSpawned;
    bool selected;
    /// <summary>
    /// True when both flags agree: a spawned bag that is lit, or a bag that is not spawned and
    /// stays dark.
    /// </summary>
    public bool complete {
        get {
            return isSpawned == selected;
        }
    }

    void Start() {
        if (_api == null) {
            _api = Singleton<DollhouseAPI>.Instance;
        }

        selected = false;

        gameObject.layer = LayerMask.NameToLayer("Default");
        bagRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        interactTriggers.SetActive(false);

        lightSource.SetActive(false);
        // The renderer needs at least two materials; the one at index 1 carries the light's
        // emission.
        lightEmission.materials[1].DisableKeyword("_EMISSION");
    }

    public void SetIsSpawned(bool target) {
        isSpawned = target;
    }

    public void StartPuzzle() {
        // selected is reset so complete reflects only this run's choices, while isSpawned is kept.
        selected = false;

        gameObject.layer = LayerMask.NameToLayer("Interactive");
        bagRenderer.gameObject.layer = LayerMask.NameToLayer("Interactive");
        interactTriggers.SetActive(true);

        lightSource.SetActive(false);
        lightEmission.materials[1].DisableKeyword("_EMISSION");
    }

    public void EndPuzzle() {
        gameObject.layer = LayerMask.NameToLayer("Default");
        bagRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
        interactTriggers.SetActive(false);

        lightSource.SetActive(false);
        lightEmission.materials[1].DisableKeyword("_EMISSION");
    }

    void PlayLightsOnSound() {
        if (sound != null) { sound.PlayOneShot(lightsOnAudio); }
    }

    void PlayLightsOffSound() {
        if (sound != null) { sound.PlayOneShot(lightsOffAudio); }
    }

    public void Interact() {
        if (selected) {
            lightSource.SetActive(false);
            lightEmission.materials[1].DisableKeyword("_EMISSION");
            PlayLightsOffSound();
        } else {
            lightSource.SetActive(true);
            lightEmission.materials[1].EnableKeyword("_EMISSION");
            PlayLightsOnSound();
        }

        // The flip comes after the effects so the branch above reads the previous state.
        selected = !selected;
    }

    public void Focus() {
        _api.UI.hudDisplay.ShowMessageHint("bodybag");
    }

    public void Unfocus() {
        _api.UI.hudDisplay.HideMessageHintLine();
    }
}

using UnityEngine;

/// <summary>
/// Controller script that co-ordinates with DullhouseAPI to to set main audio source config on PauseMenu scene load. 
/// Makes alot of assumptions about prefab structure.
/// </summary>
public class PauseMenuSoundController : MonoBehaviour {

    public AudioSource target;

    // Use this for initialization
    void Start() {
        // we should do more defensive checks, but I'm assume prefab is set appropriately
        if (target != null) {
            // Registers only when a target is assigned; otherwise the pause menu keeps whatever
            // sound source it already had.
            Singleton<DollhouseAPI>.Instance.UI.pauseMenu.pauseMenuSoundSource = target;
        }
    }
}

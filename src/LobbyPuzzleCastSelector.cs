/*
 * Shows one cast model by index and hides the one shown before; -1 means none, and an index past
 * the array is stored but shows nothing.
 */
using UnityEngine;

public class LobbyPuzzleCastSelector : MonoBehaviour {
    [SerializeField]
    GameObject[] models;

    int current = -1;

    public void SelectTarget(int target) {
        if(current != -1 && current < models.Length) {
            models[current].SetActive(false);
        }

        current = target;
        if(current < models.Length) {
            models[current].SetActive(true);
        }
    }
}

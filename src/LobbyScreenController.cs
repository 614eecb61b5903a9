/*
 * One screen's name and time text slots, paired by index.
 */
using UnityEngine;
using TMPro;

public class LobbyScreenController : MonoBehaviour {
    public TextMeshPro[] movieNames;
    public TextMeshPro[] movieTimes;
}

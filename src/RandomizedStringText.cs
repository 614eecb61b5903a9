/*
 * Picks one localization id at random on Start and sets the TextMeshPro text to its localized
 * string, with the id itself as the fallback.
 */
using Dollhouse;
using TMPro;
using UnityEngine;

public class RandomizedStringText : MonoBehaviour {
    public string[] localIDs;

    private void Start() {
        TextMeshPro textRender = GetComponent<TextMeshPro>();

        if (textRender != null) {
            DollhouseAPI api = Singleton<DollhouseAPI>.Instance;

            int index = Random.Range(0, localIDs.Length);
            if (api.local != null)
                textRender.text = api.local.GetStringValue(localIDs[index], localIDs[index]);

        }
    }

}

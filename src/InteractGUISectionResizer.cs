/*
 * Each frame, widens this RectTransform to fit its widest descendant plus a buffer. Each child is
 * measured as the absolute x of its anchored position plus its sizeDelta width.
 */
using UnityEngine;

public class InteractGUISectionResizer : MonoBehaviour
{
    private RectTransform rectTransform;

    private RectTransform[] childrenTransforms;
    [SerializeField]
    private float buffer = 5.0f;

    // Use this for initialization
    private void Start ()
    {
        rectTransform = GetComponent<RectTransform>();
        // Includes inactive children and this object itself, which Update skips. The list is taken
        // once, so children added later are not measured.
        childrenTransforms = GetComponentsInChildren<RectTransform>(true);

    }

    // Update is called once per frame
    private void Update ()
    {
        float maxWidth = 0.0f;
        float tempWidth = 0.0f;
        if(childrenTransforms != null)
        {
            for(int y = 0; y < childrenTransforms.Length; y++)
            {
                if(childrenTransforms[y] != null && childrenTransforms[y] != rectTransform)
                {
                    // Right(Padding) towards Pivot - Size Width
                    tempWidth = Mathf.Abs(childrenTransforms[y].anchoredPosition.x) + childrenTransforms[y].sizeDelta.x;
                    maxWidth = Mathf.Max(maxWidth, tempWidth);
                }
            }
            Vector2 newSize = rectTransform.sizeDelta;
            // Padding from child towards Pivot
            newSize.x = maxWidth + buffer;
            rectTransform.sizeDelta = newSize;
        }

    }
}

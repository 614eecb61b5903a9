/*
 * While searchingGroup is fully shown, the icon's Z angle follows fullCycle over accumulated time;
 * the timer pauses, not resets, while the group is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchingIndicator : MonoBehaviour 
{
	public CanvasGroup searchingGroup;
	public Image icon;
	public AnimationCurve fullCycle;

	float timer = 0;

	Vector3 rotation = Vector3.zero;

	// Update is called once per frame
	void Update () 
	{
		if (searchingGroup.alpha == 1)
		{
			timer += Time.deltaTime;
			rotation.z = fullCycle.Evaluate(timer);
			icon.rectTransform.localEulerAngles = rotation;
		}
	}
}

/*
 * Flashes a ghost renderer at random moments. While it is hidden a timer counts up, and once that
 * timer passes a random threshold the ghost object is moved to a random X/Z offset and shown for
 * duration seconds before it hides again.
 */
using UnityEngine;

public class MKHisakoEffect : MonoBehaviour 
{
	public GameObject ghostingEffectObject;

	public Renderer ghostEffect;

	[Header("Ghosting Effect Interval Seconds")]
	public float intervalMinValue;
	public float intervalMaxValue;

	float intervalTimer = 0f;

	[Header("Ghosting Effect Distance")]
	public float distMinMaxValue;

	[Header("Each Ghost Effect Tick Duration")]
    public float duration;

	float durationTimer = 0f;

	void Start () 
	{
		ghostEffect.enabled = false;
	}
	
	void Update () 
	{
		if(ghostEffect.enabled == false)
		{
			intervalTimer += Time.deltaTime;
		}
		else
		{
			durationTimer += Time.deltaTime;
			if(durationTimer >= duration)
			{
				ghostEffect.enabled = false;
				durationTimer = 0f;
			}
		}

		// A new threshold between the min and max is drawn every frame, not once per wait.
		if(intervalTimer >= UnityEngine.Random.Range(intervalMinValue, intervalMaxValue))
		{
			// Rearrange Position X Z Only
			ghostingEffectObject.transform.localPosition = new Vector3( Random.Range(-distMinMaxValue, distMinMaxValue), 0, Random.Range(-distMinMaxValue, distMinMaxValue) );
			ghostEffect.enabled = true;
			intervalTimer = 0;
		}


	}
}

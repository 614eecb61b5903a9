/*
 * Sets every listed light's enabled flag to turnOn whenever a collider with the target tag enters.
 */
using UnityEngine;

public class LightTriggerController : MonoBehaviour 
{
	public bool turnOn;
	public Light[] lightSources;
	public string targetTag = "Player";
	public void OnTriggerEnter(Collider other)
	{
		if(other.tag == targetTag)
		{
			for(int i = 0; i < lightSources.Length; i++)
			{
				lightSources[i].enabled = turnOn;
			}
		}
	}
}

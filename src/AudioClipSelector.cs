/*
 * Plays a random clip from the list on the attached AudioSource, either on a repeating randomized
 * timer or, when the object has a Collider, only when a Player-tagged collider enters it. PlayClip
 * sets the next allowed time, which both Update and OnTriggerEnter check.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class AudioClipSelector : MonoBehaviour
{
	#region SERIALIZED_PARAMS

	[SerializeField]
	private List<AudioClip> clipSelections = new List<AudioClip>();

    [SerializeField]
    [Range(10, 180)]
    private float waitToPlayDuration = 30;

    [SerializeField]
    [Range(5, 90)]
    private float waitToPlayFudgeTime = 10;
    
    [SerializeField]
	private bool playOnce;
	#endregion

	#region PRIVATES

	private AudioSource audioSource;

	private bool played;
	private bool playOnlyOnTrigger;

	private float nextPlayTime;
    
	private bool cantPlay;

	#endregion

	#region MONOBEHAVIOURS

	void Start()
	{
		audioSource = GetComponent<AudioSource>();

		// Any Collider on this object switches it to trigger-only playback, so Update never starts
		// a clip.
		if (GetComponent<Collider>() != null)
		{
			playOnlyOnTrigger = true;
		}

        foreach (var clip in clipSelections)
        {
            if (clip == null)
            {
                cantPlay = true;
                Debug.LogError("AudioClipSelector has missing clips.", gameObject);
                break;
            }
        }
    }

	void Update()
	{
        if(playOnce && played)
        {
            return;
        }

        if (Time.time > nextPlayTime && !playOnlyOnTrigger)
        {
            PlayClip();
        }
	}

	void OnTriggerEnter(Collider col)
	{
        if(cantPlay)
        {
            return;
        }

		if (col.tag != "Player")
			return;

		if (playOnce && played)
			return;

		if (Time.time < nextPlayTime)
			return;
        
        PlayClip();
    }
    #endregion

    #region INTERNAL_FUNCTIONS 

    void PlayClip()
	{
		// Example: a duration of 30, a fudge of 10 and a roll of -4 give 26 seconds, and a 5
		// second clip picked below pushes the next play to 31 seconds from now.
		nextPlayTime = Time.time + waitToPlayDuration + Random.Range(-waitToPlayFudgeTime, waitToPlayFudgeTime);

		played = true;

		if (clipSelections.Count > 0)
		{
			audioSource.clip = clipSelections[Random.Range(0, clipSelections.Count)];
			nextPlayTime += audioSource.clip.length;

			audioSource.Play();
		}
	}
	#endregion
}

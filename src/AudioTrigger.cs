/*
 * Plays the attached AudioSource once when a collider with the target tag enters, then destroys
 * this object after the clip stops.
 */
using UnityEngine;
using System.Collections;

[RequireComponent( typeof( AudioSource ) )]
public class AudioTrigger : MonoBehaviour {
	public string targetTag = "Player";
	
	private bool waiting = true;
	
	private void OnTriggerEnter( Collider target ) {
		if( target.tag == targetTag && waiting ) {
			GetComponent< AudioSource >().Play();
			// Cleared so that later entries do not restart the sound.
			waiting = false;			
			StartCoroutine( _AudioDestroyCheck() );
		}
	}
	
	private IEnumerator _AudioDestroyCheck() {
		AudioSource audio = GetComponent< AudioSource >();
		
		while( audio.isPlaying ) {
			yield return null;
		}
		
		Destroy( gameObject );
	}
}

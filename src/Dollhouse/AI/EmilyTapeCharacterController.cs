/*
 * Plays a one-shot appearance: on start the object sinks to y = 0 over one second while its child
 * light fades in, then turns its head toward the viewer through IK. It waits until the subtitle
 * effect is done and the game is unpaused, then waits until the viewer looks away. At that point
 * it hides its renderers, fades the light out and destroys itself. Every wait loop checks
 * `_api.exitedLevel` and jumps straight to that same fade-out and destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dollhouse;

namespace Dollhouse.AI {
    public class EmilyTapeCharacterController : MonoBehaviour {
        DollhouseAPI _api;

        Light embeddedLight;
        Renderer[] childRenderers;

        [SerializeField]
        Color noiseColor = Color.white;

        Animator animator;

        bool startHeadLook;
        
        Vector3 headLookPosition = Vector3.zero;

        IEnumerator Start() {
            _api = Singleton<DollhouseAPI>.Instance;
			animator = GetComponent<Animator>();
			embeddedLight = GetComponentInChildren<Light>();
            childRenderers = GetComponentsInChildren<Renderer>();
			
			Vector3 startPos = transform.position;
			Vector3 stopPos = transform.position;
			stopPos.y = 0f;

			// Light starts dark and rises with movement progress. GetComponentInChildren can
			// return null, and this line assumes a child light exists.
			embeddedLight.intensity = 0f;
			float riseDuration = 1f;
			float startTime = Time.time;
			while(Time.time - startTime < riseDuration) {
				if(_api.exitedLevel)
				{
					yield return CleanUp();
                    yield break;
				}
				if( _api.enableGlobalPausing && _api.localPlayer.paused) {
					// Pushing startTime forward by each paused frame freezes progress, so pause
					// time never counts toward the one-second rise.
					startTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
					continue;
				}
				
				// Example: 0.25 s of unpaused time gives progress 0.25, which puts the object a
				// quarter of the way down with light intensity 0.25.
				float progress = (Time.time - startTime) / riseDuration;
				transform.position = Vector3.Lerp(startPos, stopPos, progress);
				embeddedLight.intensity = progress;
				
				yield return new WaitForEndOfFrame();
			}
			// The loop exits with progress just under 1, so the end state is set exactly.
			transform.position = stopPos;
			embeddedLight.intensity = 1f;

			// The first look target is 140 units straight ahead; OnAnimatorIK then blends it
			// toward the viewer's head.
			headLookPosition = transform.position + transform.forward * 140f;

			yield return new WaitForSeconds(1f);
			startHeadLook = true;

			// Also keeps waiting while the game is globally paused, so the look-away check cannot
			// start during a pause.
			while(!_api.subtitles.IsDonePlayingEffect || (_api.enableGlobalPausing && _api.localPlayer.paused)) {
				if(_api.exitedLevel)
				{
					yield return CleanUp();
                    yield break;
				}
				yield return new WaitForEndOfFrame();
			}

            bool lookedAway = false;
            while (!lookedAway)
            {
                if (_api.exitedLevel)
                {
                    yield return CleanUp();
                    yield break;
                }
                Vector3 charDir = transform.position - _api.optimizer.PerspectivePosition;
                // An angle over 90 degrees means the character is behind the viewer's facing
                // direction.
                if (Vector3.Angle(_api.optimizer.PerspectiveDirection, charDir) > 90f)
                {
                    lookedAway = true;
                }
                
                yield return new WaitForEndOfFrame();

            }
            foreach (Renderer r in childRenderers)
            {
                r.enabled = false;
            }


			yield return CleanUp();
		}

		/// <summary>
		/// Fades the light from 1 to 0 over two unpaused seconds, then destroys the object; it does
		/// not check exitedLevel itself.
		/// </summary>
		IEnumerator CleanUp() {
			float downDuration = 2f;
			float startTime = Time.time;
			while(Time.time - startTime < downDuration) {
				if( _api.enableGlobalPausing && _api.localPlayer.paused) {
					startTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
					continue;
				}
				
				float progress = (Time.time - startTime) / downDuration;
				embeddedLight.intensity = 1f - progress;
				
				yield return new WaitForEndOfFrame();
			}
			embeddedLight.intensity = 0f;
			yield return new WaitForEndOfFrame();
			Destroy (gameObject);
		}
		
		/// <summary>
		/// Runs only after the first second of head look has begun, and only for layer 0.
		/// </summary>
		void OnAnimatorIK(int layerIndex) {
			if(!startHeadLook || animator == null || layerIndex != 0) {
				return;
			}

			if(_api.optimizer.PerspectiveHeadTransform) {
				Vector3 overridePosition = _api.optimizer.PerspectiveHeadTransform.position;
				
				// The target is followed only while the viewer's head is within 120 degrees of the
				// body's forward. Each frame moves deltaTime*5 of the way: at 60 fps that is about
				// 8% per frame.
				if(Vector3.Angle(transform.forward, overridePosition - transform.position) < 120f) {
					headLookPosition = Vector3.Lerp(headLookPosition, overridePosition, Time.deltaTime * 5f);
				}
			}
			animator.SetLookAtWeight(.8f);
			animator.SetLookAtPosition(headLookPosition);
		}
	}
}

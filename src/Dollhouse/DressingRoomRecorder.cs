/*
 * Drives a dressing room tape recorder cutscene. Interact starts PlayTape once, and the walker is
 * revealed by fading its renderers' _Cutoff through RendererCutoff. Its route advances while the
 * subtitle audio runs. It is then turned toward a point mirrored behind the mirror, which Update
 * moves each frame, and after that the exit door opens with the master key. Focus and Unfocus fade
 * the emission glow of the cached child renderers. isPlaying blocks a second playback until
 * PlayTape or CleanUp ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dollhouse.AI;
using Dollhouse.Mapgen;
using Bolt;

namespace Dollhouse
{
	public class DressingRoomRecorder : MonoBehaviour
	{
		[SerializeField] private Transform reelRight;
		[SerializeField] private Transform reelLeft;
		[SerializeField] private CutSceneMonsterController walker;
		[SerializeField] private Transform mirrorTransform;
		[SerializeField] private MirrorReflection mirrorController;
		[SerializeField, Range(0.0f, 1f)] private float maxGlowVal = 0.5f;
		[SerializeField, Range(0.0f, 1f)] private float minGlowVal = 0;
		private bool isPulsing;
		private float curEmission;

		private List<Renderer> childRenderers = new List<Renderer>();
		private Transform playerMirror;
		private DollhouseAPI _api;

		private bool isPlaying = false;

		private System.Collections.IEnumerator _lerpIenu;

		void Update()
		{
			// playerMirror exists only while a tape is playing, so the reflection is tracked only
			// during playback.
			if(playerMirror == null || mirrorTransform == null)
			{
				return;
			}

			// find the vector from the player to the vertical point on the mirror (same Y-axis as the player)
			// then find the reflection of that vector, add to the point on the mirror location

			var playerHead = _api.localPlayer.GetBoneTransform(HumanBodyBones.Head);
			if(playerHead == null)
			{
				return;
			}

			var virtRealMirror = new Vector3(mirrorTransform.position.x, playerHead.position.y, mirrorTransform.position.z);
			var playerVector = playerHead.position - virtRealMirror;
			var mirrorNormal = playerMirror.forward;
			// Reflects the head offset across the mirror plane at head height. For example, with
			// the mirror at (0, y, 0), its forward (0, 0, 1) and the head at (2, 1.6, 3), the
			// offset (2, 0, 3) becomes (2, 0, -3), and the point lands at (2, 1.6, -3).
			var reflVector = Vector3.Reflect(playerVector, mirrorNormal) + virtRealMirror;
			
			playerMirror.position = reflVector;
		}

		System.Collections.IEnumerator Start()
		{
			_api = Singleton<DollhouseAPI>.Instance;

			// make sure it's hidden by default
			yield return new WaitForSeconds(0.5f); // wait for mapgen
			walker.gameObject.SetActive(false);
			// childRenderers stays empty until this runs, so glow fades and interactivity layer
			// changes before then touch no renderers.
			childRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
		}

		public void CleanUp()
		{
			if(playerMirror)
			{
				Destroy(playerMirror.gameObject);
			}

			walker.CleanUp();
			gameObject.SetActive(false);
			isPlaying = false;
		}

		public void Interact(BoltEntity playerEntity)
		{
			// play once if player hasn't used yet
			if(!isPlaying)
				StartCoroutine(PlayTape());

			// if this is player, hide the subtitles
			if(playerEntity.hasControl)
			{
				_api.UI.hudDisplay.HideMessageHintLine();
			}

			// Unlike the tape, this runs on every Interact, not just the first.
			if (_api.progressData.curLevel != 1) {
				_api.UI.hudDisplay.FinishObjective();
			}
		}

		public void Focus()
		{
			_api.UI.hudDisplay.ShowMessageHint("tapeRecFocus");

			if (_lerpIenu != null)
			{
				StopCoroutine(_lerpIenu);
			}
			// The running fade is kept so that a later Focus or Unfocus can stop it, which avoids
			// two fades fighting over curEmission.
			_lerpIenu = LerpMeshEmission(maxGlowVal);
			StartCoroutine(_lerpIenu);
		}

		public void Unfocus()
		{
			_api.UI.hudDisplay.HideMessageHintLine();

			if (_lerpIenu != null)
			{
				StopCoroutine(_lerpIenu);
			}
			_lerpIenu = LerpMeshEmission(minGlowVal);
			StartCoroutine(_lerpIenu);
		}

		private IEnumerator LerpMeshEmission(float lerpTarget)
		{
			while(Mathf.Abs(lerpTarget - curEmission) > 0.01f)
			{
				// Exponential approach: each frame closes deltaTime*5 of the remaining gap, which
				// is about 8% at 60 fps. The value is snapped once it is within 0.01.
				curEmission = Mathf.Lerp(curEmission, lerpTarget, Time.deltaTime * 5f);

				foreach (var renderer in childRenderers)
				{
					renderer.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
				}

				yield return new WaitForEndOfFrame();
			}

			curEmission = lerpTarget;
			foreach (var renderer in childRenderers)
			{
				renderer.material.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
			}
			_lerpIenu = null;
		}

		private IEnumerator PlayTape()
		{
			isPlaying = true;
			walker.Setup();

			AIMotionController motion = walker.GetComponentInChildren<AIMotionController>();
			var renderers = new List<Renderer>();

			// Until this frame passes, the walker may not have its story assigned.
			yield return new WaitForEndOfFrame(); // wait for story to be assigned to walker

			playerMirror = new GameObject("MirrorPoint").transform;
			playerMirror.SetParent(mirrorTransform);

			var meshRenderers = GetComponentsInChildren<Renderer>();
			foreach(var renderer in meshRenderers)
			{
				// The recorder's own meshes are hidden during playback by deactivating the objects
				// that hold them.
				renderer.gameObject.SetActive(false);
			}

			var rigidbody = GetComponentInChildren<Rigidbody>();
			rigidbody.gameObject.layer = LayerMask.NameToLayer("Default"); // don't block stuff

			var data = _api.charactersData.GetCharacterRecordings(_api.levelProgress.pursuerPersona);
			var path = data.dressingRoomDialogues;
			// A non-empty override from the map settings replaces the persona's recording.
			if (_api.mapgen.Settings.tapeRecordingOverride != string.Empty)
			{
				path = _api.mapgen.Settings.tapeRecordingOverride;
			}

			if (_api.progressData.curLevel == 13)
			{
				_api.statsManager.UnlockAchievement(AchievementType.WELCOME_TO_YOUR_TAPE);
			}

			_api.tutorialManager.PlayTutorialSequence("pickUpReveal");

			foreach (var renderer in motion.GetComponentsInChildren<Renderer>())
			{
				// Renderers tagged MeshException are left out of the fades and the hiding below.
				if (renderer.tag == "MeshException")
				{
					continue;
				}

				renderer.enabled = true;
				renderers.Add(renderer);
			}

			// Walkers that are not Prison fade in by moving _Cutoff to 0. Prison walkers are
			// revealed by Show after the subtitles start.
			if(walker.scareType != AI.MonsterScareType.Prison)
				yield return RendererCutoff(renderers, 0f);

			if(path != string.Empty)
			{
				_api.subtitles.PlayWithAudioEffect(path);

				yield return new WaitForEndOfFrame(); // Wait for ResolutionController to resize subtitles, else billboard won't work
				if (walker)
				{
					walker.gameObject.SetActive(true);
					if(walker.scareType == AI.MonsterScareType.Prison)
					{
						walker.Show(0.25f);
						yield return RendererCutoff(renderers, 1f, 0f);
						foreach (var renderer in renderers)
						{
							renderer.enabled = false;
						}
					}
				}

				var nextRouteTime = Time.time;
				var skipped = false;

				// Runs until the subtitle audio effect reports done. Reels spin at 20 degrees per
				// second, and a new route is picked every 8–12 s, starting at once.
				while(!_api.subtitles.IsDonePlayingEffect && !skipped)
				{
					if(_api.enableGlobalPausing && _api.localPlayer.paused)
					{
						yield return new WaitForEndOfFrame();
						continue;
					}
					reelRight.localRotation *= Quaternion.Euler(0, 0, Time.deltaTime * 20);
					reelLeft.localRotation *= Quaternion.Euler(0, 0, Time.deltaTime * 20);

					if(Time.time > nextRouteTime)
					{
						walker.SetNextRoute();
						nextRouteTime = Time.time + Random.Range(8f, 12f);
					}

					yield return new WaitForEndOfFrame();
				}
			}

			if (walker)
			{
				walker.Stop();
				walker.SetLookTarget(playerMirror);

				yield return new WaitForSeconds(1);

				// Flash and the dramatic mirror setup happen together, and then the walker fades
				// out over 0.5 s.
				_api.swarmManager.lensDamage.Flash(Color.white);
				mirrorController.Setup(dramatic: true);

				yield return RendererCutoff(renderers);
				foreach (var renderer in renderers)
				{
					renderer.enabled = false;
				}

				yield return new WaitForSeconds(3);
				walker.SetLookTarget(null);

				walker.GoOutTheDoor();
			}
			yield return new WaitForSeconds(0.5f);

			// Remove the lock on the level exit door, replaces it with the master key
			_api.doorsManager.exitLocks.PickedUpMasterKey();

			// Open the exit door
			var parentController = GetComponentInParent<TransitionalRoomController>();
			parentController.EnableDoors();
			// Opens the door of the room that contains this recorder on behalf of the local
			// player.
			_api.mapgen.GetDoorFor(parentController.GetComponent<RoomModelController>()).Interact(_api.localPlayerEntity);

			// play hook VO

			_api.tutorialManager.PlayTutorialSequence("revealIt");

			yield return new WaitForSeconds(10f);
			if (walker)
			{
				var dupper = walker.GetComponentInChildren<DuplicateAnimatorState>();
				if (dupper)
				{
					dupper.Hide(0.25f);
				}
				yield return new WaitForSeconds(1f);
				walker.gameObject.SetActive(false);
			}

			if (playerMirror)
			{
				Destroy(playerMirror.gameObject);
			}

			// Deactivating the recorder and clearing isPlaying mirrors CleanUp and ends the
			// playback.
			gameObject.SetActive(false);
			isPlaying = false;
		}

		private IEnumerator RendererCutoff(List<Renderer> renderers, float target = 1, float duration = 0.5f)
		{
			if(renderers == null || renderers.Count == 0)
			{
				yield break;
			}

			var startTime = Time.time;
			// The start value is read from the first renderer only and then applied to all. The
			// linear ramp runs from 0 to 1 over 0.5 s, reaching 0.5 at 0.25 s, and it finishes
			// exactly at target.
			var startVal = renderers[0].material.GetFloat("_Cutoff");

			while (Time.time - startTime <= duration)
			{
				var progress = Mathf.Lerp(startVal, target, (Time.time - startTime) / duration);

				foreach (var renderer in renderers)
				{
					renderer.material.SetFloat("_Cutoff", progress);
				}

				yield return new WaitForEndOfFrame();
			}

			foreach (var renderer in renderers)
			{
				renderer.material.SetFloat("_Cutoff", target);
			}
		}

		public void EnableInteractivity()
		{
			// so player can start interacting with tape
			gameObject.layer = LayerMask.NameToLayer("Interactive");

			foreach (var renderer in childRenderers)
			{
				renderer.gameObject.layer = LayerMask.NameToLayer("Interactive");
			}
		}

		public void DisableInteractivity()
		{
			gameObject.layer = LayerMask.NameToLayer("Default"); 

			foreach (var renderer in childRenderers)
			{
				renderer.gameObject.layer = LayerMask.NameToLayer("Default");
			}
		}
	}
}

/*
 * Runs the detective office cutscene for the epilogue and the false awakening. When the level-load
 * event fires with curLevel equal to 15, OnLevelLoaded enables the burned or unburned object set,
 * saves cutscene progress and starts the GiveControl coroutine through Setup. GiveControl picks
 * one of three branches from progressData: curLevel below 15 gives the false awakening, otherwise
 * burnedEndMovie picks the burned or unburned ending. In each branch it shows a year title, glides
 * the camera toward the painting, plays that branch's clips and subtitle dialogue, and waits for
 * the subtitles to end. The public DoEpilogueTapeSequence later hides the tape and fades the
 * music, then either plays the kill scare and finishes the cutscene or reveals a sketch and wins
 * the game.
 */
using Dollhouse.PlayerController;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dollhouse
{
    public class DetectiveOfficeController : CutsceneController
    {
		/// <summary>
		/// Backdrop group that the year title methods set fully opaque before a title fades in,
		/// then clear after it fades out.
		/// </summary>
		[Header("General Things")]
		[SerializeField]
		private CanvasGroup quoteGroup;

		/// <summary>
		/// Optional music source; every use checks it first. Setup plays it, GiveControl fades it
		/// up to full volume over six seconds, and PlayTape fades it to zero and stops it.
		/// </summary>
		[SerializeField]
		private AudioSource musicSource;

		[SerializeField]
		private Transform profilerTransform;

		/// <summary>
		/// Receives burnedEndMovie and lastVanquished at the very start of GiveControl, before the
		/// player entity exists.
		/// </summary>
		[SerializeField]
		private EpiloguePaintingController paintingController;

		/// <summary>
		/// Start point of the camera glide in TrackCamera(PlayerController). The end point is
		/// tapeIntroTargetStop only when no player controller is found; otherwise it is the
		/// player's IK head position.
		/// </summary>
		[SerializeField]
		private Transform tapeIntroTargetStart;

		[SerializeField]
		private Transform tapeIntroTargetStop;

		/// <summary>
		/// The player is forced to look at this target when control is given, and the camera faces
		/// it on every frame of the glide.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("paintingLookTarget")]
		private Transform tapeIntroPaintingLookTarget;

		/// <summary>
		/// Plays each branch's open, dialogue-start and dialogue-stop clips as one-shots; an
		/// unassigned clip is simply skipped.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("falseAwakeningWhisperSource")]
		private AudioSource paintingSource;

		/// <summary>
		/// LookTowards forces the player to look here before the sketch fades in.
		/// </summary>
		[SerializeField]
		private Transform lookTarget;

		/// <summary>
		/// Fields in this group are used only when curLevel is below 15.
		/// </summary>
		[Header("False Awakening Configs:")]
		[SerializeField]
		[FormerlySerializedAs("tapeOpeningClip")]
		private AudioClip falseOpenClip;

		[SerializeField]
		private AudioClip falseOpenDialogueStartClip;

		[SerializeField]
		private string falseOpenDialogueId;

		[SerializeField]
		private AudioClip falseOpenDialogueStopClip;

		/// <summary>
		/// Enabled only in the below-15 branch of GiveControl; OnLevelLoaded turns it off in both
		/// epilogue branches.
		/// </summary>
		[SerializeField]
		private Transform falseAwakeningObjects;

		/// <summary>
		/// Subtitle id played near the end of DoScare, unless it is empty.
		/// </summary>
		[SerializeField]
		private string falseAwakeningDiagEmilyID;

		[SerializeField]
		private AudioSource falseAwakeningScareSource;

		[SerializeField]
		private AudioClip falseAwakeningScareDialogueClip;

		/// <summary>
		/// DoScare turns the death sequence to face this transform, then deactivates it.
		/// </summary>
		[SerializeField]
        private Transform falseAwakeningRosePoser;

        [SerializeField]
        private Transform deathSequenceTransform;

        /// <summary>
        /// Only used when it and the death sequence, killer animator, victim animator and rose
        /// poser are all assigned; DoScare skips the whole kill sequence otherwise.
        /// </summary>
        [SerializeField]
        private DuplicateAnimatorState falseAwakeningDupper;

        [SerializeField]
        private Animator falseAwakeningKillerAnimator;

        [SerializeField]
        private Animator falseAwakeningVictimAnimator;

		/// <summary>
		/// Fields in this group are used when curLevel is 15 or more and burnedEndMovie is true.
		/// </summary>
		[Header("Burned Epilogue Configs:")]
		[SerializeField]
		private AudioClip burnedOpenClip;

		[SerializeField]
		private AudioClip burnedOpenDiaglueStartClip;

		[SerializeField]
		private string burnedOpenDialogueId;

		[SerializeField]
		private AudioClip burnedOpenDiaglueStopClip;

		[SerializeField]
		private CanvasGroup year2005CanvasGroup;

		[SerializeField]
		private Transform EpilogueBurnedEndingObjects;

		[SerializeField]
		private string epilogueBurnedEndingRoseDialogueID;

		[SerializeField]
		private string epilogueBurnedEndingNameID;

		/// <summary>
		/// LookTowards fades in this renderer's shared material through FadeInMaterial.
		/// </summary>
		[SerializeField]
		private Renderer epilogueBurnedEndingSketchMesh;

		/// <summary>
		/// Fields in this group are used when curLevel is 15 or more and burnedEndMovie is false.
		/// </summary>
		[Header("Unburned Epilogue Configs:")]
		[SerializeField]
		private AudioClip unburnedOpenClip;

		[SerializeField]
		private AudioClip unburnedOpenDiaglueStartClip;

		[SerializeField]
		private string unburnedOpenDialogueId;

		[SerializeField]
		private AudioClip unburnedOpenDiaglueStopClip;

		/// <summary>
		/// Faded in and out by ShowYear1955, which both the false-awakening branch and the unburned
		/// branch call.
		/// </summary>
		[SerializeField]
		private CanvasGroup year1995CanvasGroup;

		[SerializeField]
		private Transform EpilogueUnburnEndingObjects;

		[SerializeField]
		private string epilogueUnburnEndingRoseDialogueID;

		/// <summary>
		/// LookTowards fades in this renderer's own material instance through FadeInMaterial.
		/// </summary>
		[SerializeField]
		private Renderer epilogueUnburnedEndingSketchMesh;

		/// <summary>
		/// GetNameIsId reads it to pick the unburned ending's name subtitle from lastVanquished.
		/// </summary>
		[SerializeField]
		private EpilogueNameIsIds epilogueNameIsIds;

		/// <summary>
		/// During the false awakening, every rig whose type matches a counted victim is enabled.
		/// Several rigs of the same type all appear.
		/// </summary>
		[SerializeField]
		private List<DetectiveCharacterTransform> killedCharacters = new List<DetectiveCharacterTransform>();

		/// <summary>
		/// During the false awakening, every rig whose type equals lastVanquished is enabled.
		/// </summary>
		[SerializeField]
		private List<DetectiveCharacterTransform> aliveCharacters = new List<DetectiveCharacterTransform>();

        /// <summary>
        /// The subscription made here is removed in OnDestroy with the same handler.
        /// </summary>
        private void Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.LevelLoadEndEvent += OnLevelLoaded;
        }

        /// <summary>
        /// Only curLevel 15 continues. Both branches hide the false-awakening objects, and progress
        /// is saved before Setup starts the coroutine.
        /// </summary>
        private void OnLevelLoaded()
        {
			if(_api.progressData.curLevel != 15)
			{
				return;
			}

			if (_api.progressData.burnedEndMovie)
			{
				EpilogueBurnedEndingObjects.gameObject.SetActive(true);
				EpilogueUnburnEndingObjects.gameObject.SetActive(false);
				falseAwakeningObjects.gameObject.SetActive(false);
			}
			else
			{
                EpilogueBurnedEndingObjects.gameObject.SetActive(false);
                EpilogueUnburnEndingObjects.gameObject.SetActive(true);
                falseAwakeningObjects.gameObject.SetActive(false);
            }

            _api.gameManager.SaveProgress(CompletedLevelSectionsType.DoneCutscenes);
			Setup();
		}

		/// <summary>
		/// Unsubscribing keeps the singleton's event from calling back into this controller after
		/// it is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			_api.LevelLoadEndEvent -= OnLevelLoaded;
		}

        /// <summary>
        /// The runner is stored in cutSceneRunner, a field of the base class, before it is started.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            if (musicSource)
            {
				musicSource.Play();
			}

			cutSceneRunner = GiveControl();
			StartCoroutine(cutSceneRunner);
		}

		/// <summary>
		/// The steps run in order: title, eyelids and opening clip, a 15-second hold, then the
		/// camera glide together with the dialogue, then the stop clip. The false awakening also
		/// shows its objective at the end.
		/// </summary>
		private IEnumerator GiveControl()
		{
            paintingController.Setup(_api.progressData.burnedEndMovie, _api.progressData.lastVanquished);
            // Waits, polling once per frame end, until the local player entity exists; every later
            // step reads it.
            while (_api.localPlayerEntity == null)
            {
				yield return new WaitForEndOfFrame();
			}

			// pCon can stay null, and every use checks it. TrackCamera then glides to
			// tapeIntroTargetStop and skips the IK and look-release steps.
			PlayerController.PlayerController pCon = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
			if (pCon != null)
			{
				pCon.ForceLookAt(tapeIntroPaintingLookTarget);
			}

			// Levels below 15 take the false awakening. Any level of 15 or more takes one of the
			// two endings, chosen by burnedEndMovie.
			if (_api.progressData.curLevel < 15)
			{
                yield return ShowYear1955();
                EpilogueBurnedEndingObjects.gameObject.SetActive(false);
                EpilogueUnburnEndingObjects.gameObject.SetActive(false);
                falseAwakeningObjects.gameObject.SetActive(true);
				// Rose entries are skipped without counting, and at most five victims get rigs.
				// For example, [Rose, Alice, Ivy, Dahlia, Evelyn, Katherine, Alice] skips Rose,
				// counts Alice through Katherine as 1 to 5, and breaks on the last Alice.
				int killableCount = 0;
                foreach (KillableCharType victim in _api.progressData.vanquishedCharacters)
                {
                    if (victim == KillableCharType.Rose)
                    {
                        continue;
                    }

                    if (killableCount == 5)
                    {
                        break;
                    }

                    foreach (DetectiveCharacterTransform rig in killedCharacters)
                    {
                        if (rig.type == victim)
                        {
                            rig.target.gameObject.SetActive(true);
                        }
                    }
                    killableCount++;
                }

                KillableCharType lastVanquished = _api.progressData.lastVanquished;
                foreach (DetectiveCharacterTransform aliveRig in aliveCharacters)
                {
                    if (aliveRig.type == lastVanquished)
                    {
                        aliveRig.target.gameObject.SetActive(true);
                    }
                }
            }
            else if (_api.progressData.burnedEndMovie)
            {
				yield return ShowYear2005();
			}
			else
			{
				yield return ShowYear1955();
			}

            // Not yielded, so the six-second music fade-in runs alongside everything below.
            StartCoroutine(FadeMusicVolume(1f, 6f));
			_api.UI.eyelidsController.FadeInEyelids(0.25f);

			if (paintingSource)
			{
				if(_api.progressData.curLevel < 15)
				{
                    if (falseOpenClip)
                    {
                        paintingSource.PlayOneShot(falseOpenClip);
                    }
                }
				else if(_api.progressData.burnedEndMovie)
				{
			  		if(burnedOpenClip)
					{
						paintingSource.PlayOneShot(burnedOpenClip);
					}
                }
				else
				{
					if(unburnedOpenClip)
					{
						paintingSource.PlayOneShot(unburnedOpenClip);
					}
				}
				
			}

			// During the hold below, the camera object is active but the Camera component is
			// disabled, so it renders nothing. It is re-enabled just before the glide starts.
			if (_api.localPlayer.playerCam != null)
			{
				_api.localPlayer.playerCam.gameObject.SetActive(true);
				_api.localPlayer.playerCam.enabled = false;
			}

			float startTime = Time.time;
			while (Time.time - startTime < 15f)
			{
				yield return new WaitForEndOfFrame();
			}

			// DontRequireReceiver keeps SendMessage from raising an error when no component on the
			// entity has an OnLevelLoaded method.
			_api.localPlayerEntity.SendMessage("OnLevelLoaded", SendMessageOptions.DontRequireReceiver);
			if(_api.localPlayer.playerCam != null)
			{
				_api.localPlayer.playerCam.enabled = true;
			}
			// Started without yielding, so the glide runs while the dialogue below plays.
			StartCoroutine(TrackCamera(pCon));

            yield return new WaitForSeconds(.25f);
            _api.LevelFadeIn.Invoke();
            _api.UI.hudDisplay.ShowCenterSectionOnly();
            // The false awakening waits 4 seconds between its start clip and the subtitle; both
            // endings wait 2.
            if (_api.progressData.curLevel < 15)
			{
				if (paintingSource && falseOpenDialogueStartClip)
				{
					paintingSource.PlayOneShot(falseOpenDialogueStartClip);
				}

				yield return new WaitForSeconds(4f);

				_api.subtitles.PlayTargetAudio(falseOpenDialogueId);
			}
			else if(_api.progressData.burnedEndMovie)
			{
                if (paintingSource && burnedOpenDiaglueStartClip)
                {
                    paintingSource.PlayOneShot(burnedOpenDiaglueStartClip);
                }

                yield return new WaitForSeconds(2f);

                _api.subtitles.PlayTargetAudio(burnedOpenDialogueId);
            }
			else
			{
                if (paintingSource && unburnedOpenDiaglueStartClip)
                {
                    paintingSource.PlayOneShot(unburnedOpenDiaglueStartClip);
                }

                yield return new WaitForSeconds(2f);

                _api.subtitles.PlayTargetAudio(unburnedOpenDialogueId);
            }

			// The stop clip below waits until the subtitle effect reports it has finished.
			while (!_api.subtitles.IsDonePlayingEffect)
			{
				yield return new WaitForEndOfFrame();
			}

			if (_api.progressData.curLevel < 15)
			{
				if (paintingSource && falseOpenDialogueStopClip)
				{
					paintingSource.PlayOneShot(falseOpenDialogueStopClip);
				}
			}
            else if (_api.progressData.burnedEndMovie)
			{
                if (paintingSource && burnedOpenDiaglueStopClip)
                {
                    paintingSource.PlayOneShot(burnedOpenDiaglueStopClip);
                }
            }
			else if(paintingSource && unburnedOpenDiaglueStopClip)
			{
				paintingSource.PlayOneShot(unburnedOpenDiaglueStopClip);
			}

			// Only the false awakening shows the objective HUD, 2 seconds after the stop clip.
			if (_api.progressData.curLevel < 15)
			{
				yield return new WaitForSeconds(2f);
                _api.UI.hudDisplay.ShowObjectiveSection();
                _api.UI.hudDisplay.ShowTargetObjective("obgfinish");
                _api.UI.hudDisplay.ShowCurrentObjective();
				yield return new WaitForSeconds(1f);
            }
		}

		/// <summary>
		/// Moves the camera in a straight line from tapeIntroTargetStart to endPos while keeping it
		/// aimed at the painting. Player IK is disabled during the glide and re-enabled afterwards,
		/// and the forced look is released.
		/// </summary>
		private IEnumerator TrackCamera(PlayerController.PlayerController pCon)
		{
			Vector3 endPos = tapeIntroTargetStop.position;
			if(pCon != null)
			{
				PlayerIK playerIK = pCon.GetComponentInChildren<PlayerIK>(true);
				endPos = playerIK.headPos;
				playerIK.enabled = false;
            }
			// The glide lasts 16 seconds when curLevel is exactly 15, and 7 seconds otherwise.
			float animDuration = _api.progressData.curLevel == 15 ? 16f : 7f;

			float startTime = Time.time;
			// The loop keeps going past the duration while subtitles are still playing, but the
			// camera only moves while progress is below 1. At 8 seconds on level 15, progress is
			// 0.5, so the camera sits halfway along the path.
			while (Time.time - startTime < animDuration || !_api.subtitles.IsDonePlayingEffect)
			{
				float progress = (Time.time - startTime) / animDuration;
				if (progress < 1f)
				{
                    _api.localPlayer.playerCam.transform.position = Vector3.Lerp(tapeIntroTargetStart.position, endPos, progress);
                    _api.localPlayer.playerCam.transform.forward = tapeIntroPaintingLookTarget.position - _api.localPlayer.playerCam.transform.position;
                }
				yield return new WaitForEndOfFrame();
			}

			if (pCon != null)
			{
                pCon.GetComponentInChildren<PlayerIK>(true).enabled = true;
                pCon.ReleaseLookAt();
            }
		}

		/// <summary>
		/// Takes about seven seconds in total: 1 second of backdrop, a 2-second fade-in, a 2-second
		/// hold, then a 2-second fade-out that starts together with the eyelid fade.
		/// </summary>
		private IEnumerator ShowYear1955()
		{
			quoteGroup.alpha = 1f;
			yield return new WaitForSeconds(1f);
			yield return AnimateTitles(year1995CanvasGroup, 1f, 2f);
			yield return new WaitForSeconds(2f);
            _api.UI.eyelidsController.FadeInEyelids(0.25f);
            yield return AnimateTitles(year1995CanvasGroup, 0f, 2f);
			quoteGroup.alpha = 0f;
        }

		private IEnumerator ShowYear2005()
		{
            quoteGroup.alpha = 1f;
            yield return new WaitForSeconds(1f);
            yield return AnimateTitles(year2005CanvasGroup, 1f, 2f);
            yield return new WaitForSeconds(2f);
            _api.UI.eyelidsController.FadeInEyelids(0.25f);
            yield return AnimateTitles(year2005CanvasGroup, 0f, 2f);
			quoteGroup.alpha = 0f;
		}

        /// <summary>
        /// Eases alpha from its current value with Hermite. The final assignment lands exactly on
        /// the target, because the last frame inside the loop has progress below 1. With a duration
        /// of zero, the loop is skipped and alpha jumps straight to the target.
        /// </summary>
        private IEnumerator AnimateTitles(CanvasGroup group, float targetVal, float fadeDuration = 1f)
        {
            float startTime = Time.time;
            float startVal = group.alpha;

            while (Time.time - startTime < fadeDuration)
            {
                float progress = (Time.time - startTime) / fadeDuration;
                float curVal = Mathfx.Hermite(startVal, targetVal, progress);
                group.alpha = curVal;
                yield return new WaitForEndOfFrame();
            }

            group.alpha = targetVal;
        }

        public void DoEpilogueTapeSequence(BoltEntity playerEntity, Transform tapeTransform)
		{
			StartCoroutine(PlayTape(playerEntity, tapeTransform));
		}

		/// <summary>
		/// Deactivates the GameObject of every renderer under the tape, children included, then
		/// hides the HUD. The 0.5-second wait matches the music fade, so Stop only runs once the
		/// volume has reached zero.
		/// </summary>
		private IEnumerator PlayTape(BoltEntity playerEntity, Transform tapeTransform)
		{
			Renderer[] meshRenderers = tapeTransform.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in meshRenderers)
			{
				r.gameObject.SetActive(false);
			}	

			_api.UI.hudDisplay.HideAllGUISection();

            StartCoroutine(FadeMusicVolume(0f, 0.5f));
            yield return new WaitForSeconds(.5f);
            if (musicSource)
			{
				musicSource.Stop();
			}

			if(_api.progressData.curLevel < 15)
			{
				yield return DoScare(playerEntity);
			}
			else
			{
				yield return LookTowards();
			}


			// Below level 15 the cutscene is finished through the CutsceneController found on this
			// GameObject or one of its parents. Otherwise the game is won.
			if(_api.progressData.curLevel < 15)
			{
				CutsceneController cc = GetComponentInParent<CutsceneController>();
				cc.Done();
			}
			else
			{
				_api.gameManager.OnWinGame();
			}
		}

		/// <summary>
		/// Puts the game into the Transition state, marks the local player as killing and disables
		/// its IK before staging the kill.
		/// </summary>
		public IEnumerator DoScare(BoltEntity playerEntity)
        {
	        _api.gameState = GameState.Transition;
            PlayerController.PlayerController playerController = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();

            playerController.state.isKilling = true;

            Camera targetCam = playerController.mainCamera;
			PlayerIK ik = playerController.GetComponentInChildren<PlayerIK>();
			ik.enabled = false;

			// If any of these five references is missing, the staging is skipped and only the
			// eyelid and subtitle steps at the end run.
			if (deathSequenceTransform && falseAwakeningDupper && falseAwakeningKillerAnimator && falseAwakeningVictimAnimator && falseAwakeningRosePoser)
			{
                falseAwakeningDupper.Hide(0);
                falseAwakeningDupper.SetHeadLook(targetCam.transform.position);
                // The death sequence is placed at the player and turned to face the rose poser's
                // position.
                deathSequenceTransform.position = playerController.transform.position;
                deathSequenceTransform.forward = falseAwakeningRosePoser.position - deathSequenceTransform.position;
                deathSequenceTransform.gameObject.SetActive(true);
                falseAwakeningRosePoser.gameObject.SetActive(false);
                falseAwakeningDupper.transform.localScale = Vector3.one * 1.2f;
                falseAwakeningDupper.dupplicatedAnimator.runtimeAnimatorController = falseAwakeningKillerAnimator.runtimeAnimatorController;
                falseAwakeningDupper.targetAnimator = falseAwakeningKillerAnimator;
                // Only renderers on the ReflectionOnly layer are moved to the Player layer;
                // renderers on other layers keep theirs.
                Renderer[] childRenderers = falseAwakeningDupper.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in childRenderers)
                {
                    if (r.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly"))
                    {
                        r.gameObject.layer = LayerMask.NameToLayer("Player");
                    }
                }

                // The knife is parented to the duplicate's right middle proximal bone. Its local
                // offset is the prefab's offset divided by 10, so a prefab offset of (0, 0.5, 0)
                // becomes (0, 0.05, 0).
                GameObject knifePrefab = _api.swarmManager.monsterKnife;
                if (knifePrefab != null)
                {
                    Transform dupperRightHand = falseAwakeningDupper.dupplicatedAnimator.GetBoneTransform(HumanBodyBones.RightMiddleProximal);
                    GameObject knife = GameObject.Instantiate(knifePrefab, dupperRightHand.position, dupperRightHand.rotation);
                    Transform knifeParent = knife.transform;
                    knifeParent.SetParent(dupperRightHand);

                    knifeParent.transform.localPosition = knifePrefab.transform.localPosition / 10f;
                    knifeParent.transform.localRotation = knifePrefab.transform.localRotation;
                }
                falseAwakeningDupper.Show(0.5f);
                yield return new WaitForEndOfFrame();

                if (falseAwakeningScareSource && falseAwakeningScareDialogueClip)
                {
                    falseAwakeningScareSource.PlayOneShot(falseAwakeningScareDialogueClip);
                }

                // Each frame interpolates from the head pose toward the camera with t equal to
                // deltaTime, so the camera moves most of the way onto the victim's head at once.
                // The loop ends once the camera is within 0.25 units and 0.25 degrees of the head.
                Transform headBoneTransform = falseAwakeningVictimAnimator.GetBoneTransform(HumanBodyBones.Head);
                while (Vector3.Distance(targetCam.transform.position, headBoneTransform.position) > 0.25f ||
                    Quaternion.Angle(targetCam.transform.rotation, headBoneTransform.rotation) > 0.25f)
                {
                    targetCam.transform.rotation = Quaternion.Slerp(headBoneTransform.rotation, targetCam.transform.rotation, Time.deltaTime);
                    targetCam.transform.position = Vector3.Slerp(headBoneTransform.position, targetCam.transform.position, Time.deltaTime);
                    yield return new WaitForEndOfFrame();
                }

                // Not yielded. This pins the camera to the victim's head for 5 seconds while the
                // kill animations play.
                StartCoroutine(TrackCamera(targetCam));

				yield return new WaitForSeconds(0.5f);

                falseAwakeningKillerAnimator.SetTrigger("DeathAnimation");
                falseAwakeningKillerAnimator.SetInteger("DeathAnimID", 0);

                falseAwakeningDupper.Trigger("DeathAnimation", 0);

                // Plays the clip assigned to the source itself, in addition to the one-shot
                // dialogue started earlier.
                if (falseAwakeningScareSource != null && falseAwakeningScareSource.clip != null)
                    falseAwakeningScareSource.Play();

                yield return new WaitForSeconds(0.75f);

                falseAwakeningVictimAnimator.SetBool("Kill", true);

                _api.swarmManager.lensDamage.SetShatterEffect(1f);
                _api.swarmManager.lensDamage.Shock();
                _api.swarmManager.LensDamageStart(false);

                yield return new WaitForSeconds(2f);
            }
            // Runs whether or not the staging above ran.
            _api.UI.eyelidsController.Kill();
            yield return new WaitForSeconds(4f);
            if (falseAwakeningDiagEmilyID != string.Empty)
            {
                _api.subtitles.PlayTargetAudio(falseAwakeningDiagEmilyID);
            }
            yield return new WaitForSeconds(2f);
        }

        /// <summary>
        /// Copies the victim head bone's position and rotation onto the camera every frame for 5
        /// seconds.
        /// </summary>
        private IEnumerator TrackCamera(Camera targetCam)
        {
            Transform headBoneTransform = falseAwakeningVictimAnimator.GetBoneTransform(HumanBodyBones.Head);
			
            float startTime = Time.time;
            while (Time.time - startTime < 5f)
            {
                targetCam.transform.position = headBoneTransform.position; 
                targetCam.transform.rotation = headBoneTransform.rotation;
                yield return new WaitForEndOfFrame();
            }
			
        }

        /// <summary>
        /// Roughly 3.75 seconds pass before the name subtitle starts: a 0.5-second pause, the
        /// 2-second sketch fade, another 0.5-second pause, and a 0.75-second wait after the eyelid
        /// fade.
        /// </summary>
        public IEnumerator LookTowards()
        {
            PlayerController.PlayerController playerController = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
            playerController.ForceLookAt(lookTarget);
        
            yield return new WaitForSeconds(0.5f);
            if (_api.progressData.burnedEndMovie)
            {
                yield return FadeInMaterial(epilogueBurnedEndingSketchMesh.sharedMaterial);
            }
            else
            {
                yield return FadeInMaterial(epilogueUnburnedEndingSketchMesh.material);
            }
            yield return new WaitForSeconds(0.5f);
            _api.UI.eyelidsController.FadeInEyelids(0.1f);
            yield return new WaitForSeconds(0.75f);

            if(_api.progressData.burnedEndMovie)
            {
                _api.subtitles.PlayTargetAudio(epilogueBurnedEndingNameID);
            }
			else
			{
				// In the unburned ending the name line depends on the last vanquished character;
				// the burned ending always uses one fixed id.
				string nameId = GetNameIsId(_api.progressData.lastVanquished);
				_api.subtitles.PlayTargetAudio(nameId);
			}

            while (!_api.subtitles.IsDonePlayingEffect)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Does nothing when there is no music source. Otherwise it eases the volume with Hermite
        /// and finishes exactly on the target.
        /// </summary>
        private IEnumerator FadeMusicVolume(float target, float duration = 1f)
        {
            if (musicSource)
            {
                float startTime = Time.time;
                float startVal = musicSource.volume;

                while (Time.time - startTime < duration)
                {
                    float progress = (Time.time - startTime) / duration;
                    musicSource.volume = Mathfx.Hermite(startVal, target, progress);
                    yield return new WaitForEndOfFrame();
                }

                musicSource.volume = target;
            }
        }

		/// <summary>
		/// Moves the material's _Cutoff linearly from 1 to 0 over 2 seconds; at 0.5 seconds the
		/// value is 0.75. The final assignment guarantees it ends at exactly 0.
		/// </summary>
		private IEnumerator FadeInMaterial(Material mat)
		{
			mat.SetFloat("_Cutoff", 1f);

            float animDuration = 2f;
            float startTime = Time.time;
            while (Time.time - startTime < animDuration)
            {
                float progress = (Time.time - startTime) / animDuration;
                float animVal = Mathf.Lerp(1f,0,progress);

                mat.SetFloat("_Cutoff", animVal);
                yield return new WaitForEndOfFrame();
            }

            mat.SetFloat("_Cutoff", 0);
        }

		/// <summary>
		/// Maps five character types to their configured ids. Any other type, such as Rose, returns
		/// string.Empty.
		/// </summary>
		private string GetNameIsId(KillableCharType type)
		{
			string nameIsId = string.Empty;
			switch(type)
			{
				case KillableCharType.Alice:
					nameIsId = epilogueNameIsIds.alice;
					break;
				case KillableCharType.Dahlia:
					nameIsId = epilogueNameIsIds.dahlia;
					break;
				case KillableCharType.Evelyn:
					nameIsId = epilogueNameIsIds.evelyn;
					break;
				case KillableCharType.Ivy:
					nameIsId = epilogueNameIsIds.ivy;
					break;
				case KillableCharType.Katherine:
					nameIsId = epilogueNameIsIds.katherine;
					break;
			}

			return nameIsId;
		}

        /// <summary>
        /// Serializable so the Inspector can hold one subtitle id for each of the five characters
        /// that GetNameIsId handles.
        /// </summary>
        [System.Serializable]
        private class EpilogueNameIsIds
        {
            public string alice;
            public string dahlia;
            public string evelyn;
            public string ivy;
            public string katherine;
        }
    }
}

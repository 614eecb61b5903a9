/*
 * Runs one maze wall block that can be a fake, solid or flash-removable illusion, picked at random
 * from the level's allowed types in Setup. Update gates everything on the level running, then runs
 * per-type checks: fading the wall in when the player comes near, pulsing and healing damage, or
 * turning a walk-through into a swarm request. GoAway starts a flash reaction; FlashEffect lowers
 * health and, at zero, hides the wall and asks for a new placement. The cutout and flash
 * coroutines share the _wallAnim handle and the curVisibleVal value, so starting a new one stops
 * the running one first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dollhouse.PlayerController;

namespace Dollhouse
{
	public class MemoryBlockLogic : MonoBehaviour 
	{

		/// <summary>
		/// Base delay before asking to move; the next delay is drawn from this value minus to plus
		/// waitToMoveMargin, so the defaults 60 and 30 give 30 to 90 seconds.
		/// </summary>
		[SerializeField]
		[Range(30f, 90f)]
		private float waitToMoveDuration = 60f;
		[SerializeField]
		[Range(20f, 80f)]
		private float waitToMoveMargin = 30f;
		[SerializeField]
		[Range(0f, 1f)]
		private float chanceToChase = 0.1f;
		[SerializeField]
		[Range(0f, 1f)]
		private float maxVisible = 0.5f;
		/// <summary>
		/// Seconds to heal from empty to full: health rises by deltaTime / maxHealDuration per
		/// frame, so the default 10 restores 0.1 each second.
		/// </summary>
		[SerializeField]
		[Range(0.1f, 30f)]
		private float maxHealDuration = 10f;
		/// <summary>
		/// Multi-flash walls lose 1/hitsToRemove + 0.1 per flash; with the default 3 that is about
		/// 0.433, so health goes 1, 0.567, 0.133, then clamps to 0 on the third flash.
		/// </summary>
		[SerializeField]
		[Range(2, 5)]
		private int hitsToRemove = 3;

		// health
		private float health = 1f;

		// walls
		[SerializeField]
		private Transform wall1;
		[SerializeField]
		private Transform wall2;

		/// <summary>
		/// Filled once in Awake from both walls; every animation and collider toggle works only on
		/// these lists.
		/// </summary>
		private List<Renderer> wallRenderers = new List<Renderer>();
		private List<Collider> wallColliders = new List<Collider>();

		// audio
		[Header("Audio")]
		[SerializeField]
		private AudioSource source;
		[SerializeField]
		private AudioClip presenceLoop;
		[SerializeField]
		private AudioClip spawningClip;
		[SerializeField]
		private AudioClip flashedClip;
		[SerializeField]
		private AudioClip cannotFlashClip;
		[SerializeField]
		private AudioClip removalClip;
		[SerializeField]
		private AudioClip walkedThroughClip;

		private IllusionWallType _type;
		public IllusionWallType type {
			get { return _type; }
		}

		public bool CanFlash {
			get { return isShown; }
		}

		// API referenecs
		private DollhouseAPI _api;

		// toggles
		private bool isShown = false;
		/// <summary>
		/// Set by the trigger callback and consumed by CheckChase in the next Update.
		/// </summary>
		private bool requestChase = false;

		/// <summary>
		/// Mirrors the _Cutoff value last written to the renderers; cutout animations start from
		/// it, and 1 means hidden with renderers disabled.
		/// </summary>
		private float curVisibleVal = 0f;
		/// <summary>
		/// Starts at -1 so healing is not held back before the first flash.
		/// </summary>
		private float lastFlashedTime = -1f;

		/// <summary>
		/// Only the first renderer under wall1, inactive ones included, is used for the viewport
		/// test.
		/// </summary>
		public Renderer wallRenderer {
			get { return wall1.GetComponentInChildren<Renderer>( true ); }
		}

		public Collider wallCollider {
			get { return GetComponent<Collider>(); }
		}

		private float nextRequestPositionTime = -1f;

		private ParticleSystem ps;

		private void Awake() 
		{
			_api = Singleton<DollhouseAPI>.Instance;
			// The first move request can happen 40 to 90 seconds after spawn.
			nextRequestPositionTime = Time.time + Random.Range( 40f, 90f );

			wallRenderers.AddRange( wall1.GetComponentsInChildren<Renderer>() );
			wallRenderers.AddRange( wall2.GetComponentsInChildren<Renderer>() );

			wallColliders.AddRange ( wall1.GetComponentsInChildren<Collider>() );
			wallColliders.AddRange ( wall2.GetComponentsInChildren<Collider>() );

			ps = GetComponentInChildren<ParticleSystem>();
		}

		private void Update() 
		{
			// hold up, still loading into level
			if (_api.localPlayerEntity == null) 
				return;

			// can't do anything if we're at the end
			if( !_api.levelStarted || _api.exitedLevel ) {
				return;
			}
			
			// pause sounds on the wall when paused
			if( _api.enableGlobalPausing && _api.localPlayer.paused == true ) {
				// Pausing and unpausing only touches a source that has a clip, so one-shot sounds
				// alone are not resumed here.
				if( source && source.clip != null && source.isPlaying == true ) {
					source.Pause();
				}
			} else {
				if( source && source.clip != null && source.isPlaying == false ) {
					source.UnPause();
				}
			}

			bool inView = Helpers.IsInViewportOf( wallRenderer, _api.localPlayer.playerCam );
			float playerDist = Vector3.Distance( _api.localPlayerEntity.transform.position, transform.position );

			// FlashOnceNoFadeIn has no per-frame work; FlashMultNoFadeIn starts visible from Setup
			// and so only pulses.
			switch (_type) 
			{
				case IllusionWallType.FlashOnce:
				case IllusionWallType.Solid:
					CheckShow( inView, playerDist );
					break;
				case IllusionWallType.FlashMulti:
					CheckShow( inView, playerDist );
					CheckPulse();
					break;
				case IllusionWallType.FlashMultNoFadeIn:
					CheckPulse();
					break;
				case IllusionWallType.Fake:
					CheckChase();
					break;
			}
				
			// ask for new position if requested
			if( Time.time > nextRequestPositionTime && inView == false && playerDist > _api.mapgen.MapBlockUnit * 4f ) {
				// if we are in the tutorial, can only move if we've learned how to flash them
				if ( _api.mapgen.isTutorial == false || _api.progressData.tutorialState.tutorialFlagsReached.Contains("useFlashOnManni")) {
					// The timer is reset before asking, so a refused placement still waits a full
					// new interval before trying again.
					nextRequestPositionTime = Time.time + Random.Range( waitToMoveDuration - waitToMoveMargin, 
						waitToMoveDuration + waitToMoveMargin );
					if ( _api.wallBlocks.AskForNewPlacement( this ) ) {
						// A granted placement re-runs Setup, which picks a fresh type and resets
						// health and visibility.
						Setup();
					}
				}
			}
		}
			
		private void OnTriggerEnter( Collider other )
		{
			// ignore if not currently running
			if( !_api.levelStarted || _api.exitedLevel ) {
				return;
			}

			// chase player if walk into me
			if( other.gameObject.layer == LayerMask.NameToLayer( "Player" ) && type == IllusionWallType.Fake) {

				// random to swarm you
				if (Random.Range(0f, 1f) <= chanceToChase ) {
					// With the default 0.1 about one walk-through in ten raises a chase.
					requestChase = true;  
				}

				// sound
				if (source && walkedThroughClip) {
					source.PlayOneShot( walkedThroughClip );
				}

				PlayerController.PlayerController player = _api.localPlayerEntity.GetComponent<PlayerController.PlayerController>();
				if( player ) {
					player.mainCamera.GetComponent<ImageEffectsController>().TriggerStaticEffect();
				}
			}
		}

		private void CheckChase()
		{
			if ( requestChase ) {
				_api.swarmManager.PleaseStandby( true );
				requestChase = false;
			}
		}

		/// <summary>
		/// Skipped while any cutout or flash coroutine runs, so the pulse does not fight that
		/// coroutine over _Cutoff.
		/// </summary>
		private void CheckPulse()
		{
			if( _wallAnim != null ) {
				return;
			}

			// timers
			if( Time.time - lastFlashedTime > 2f ) {
				// Healing starts only two seconds after the last flash, as set by GoAway.
				health = Mathf.Clamp01( health + Time.deltaTime * (1f / maxHealDuration ) );
			}

			MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
			// Cutoff is damage (1 - health) plus a 1 Hz wobble of ±0.025; at full health that is
			// clamped to 0 to 0.025.
			curVisibleVal = Mathf.Clamp01( 1f-health + Mathf.Lerp( -0.025f, 0.025f, Mathf.Sin( Time.time * Mathf.PI * 2f ) ) );
			foreach( Renderer wallRenderer in wallRenderers ) {
				wallRenderer.GetPropertyBlock( _propBlock );
				_propBlock.SetFloat( "_Cutoff", curVisibleVal );
				// Bump scale wobbles only while the wall is partly damaged; Lerp clamps, so
				// negative sine halves stay at 1.
				if ( health > 0f && health < 1f ) {
					_propBlock.SetFloat( "_BumpScale", Mathf.Lerp( 1f, 10f, Mathf.Sin( Time.time * Mathf.PI * 2f ) ));
				}
				wallRenderer.SetPropertyBlock( _propBlock );
			}
		}

		private void CheckShow( bool isInView, float playerDist )
		{		
			// Close means within two map block units.
			bool playerIsClose = playerDist < _api.mapgen.MapBlockUnit * 2f;

			// special Tutorial flag to show close up
			if ( _api.mapgen.isTutorial ) {
				if ( (_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeManni") && !_api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeWall")) || 
					(_api.progressData.tutorialState.tutorialFlagsReached.Contains("useFlashOnManni") && !_api.progressData.tutorialState.tutorialFlagsReached.Contains("useFlashOnWall"))) 
				{
					// While the tutorial is waiting for the player to analyze or flash the wall,
					// distance is ignored and the objective marker is refreshed every frame.
					playerIsClose = true;
					_api.UI.hudDisplay.StartFlagObjective( transform.position );
				}
			}
			// show wall
			if( health == 1f && !isShown && playerIsClose && isInView ) {

				isShown = true;
				if( _wallAnim != null ) {
					StopCoroutine( _wallAnim );
				}
				// Fades from the current cutoff down to maxVisible over 1.2 seconds.
				_wallAnim = CutoutAnimation( maxVisible, 1.2f );
				StartCoroutine( _wallAnim );

				// play some particles
				if( ps ) {
					ps.Play();
					ps.Emit( 30 );
				}					

				// play some sound
				if( source && spawningClip ) {
					source.PlayOneShot( spawningClip );
				}

			}
		}
			
		public void Setup() 
		{			
			List<IllusionWallType> allowedWalls = _api.mapgen.Settings.allowedWallTypes;

			// With no allowed types the block keeps whatever state it already had.
			if( allowedWalls.Count == 0 ) return;

			// select a random type
			_type = allowedWalls[ Random.Range( 0, allowedWalls.Count ) ];

			// turn walls on
			foreach( Renderer wallRenderer in wallRenderers ) {
				wallRenderer.enabled = true;
			}
			// Renderers are enabled here, but for the hidden types the zero-duration cutout below
			// runs to completion at once inside StartCoroutine and disables them again.
			wallCollider.enabled = true;

			// setup appearance
			switch( _type ) {
				case IllusionWallType.FlashOnce:
				case IllusionWallType.FlashMulti:
				case IllusionWallType.Solid:
					// animate out
					if( _wallAnim != null ) {
						StopCoroutine( _wallAnim );
					}
					// Duration 0 skips the loop, so the wall becomes hidden in the same frame.
					_wallAnim = CutoutAnimation( 1f, 0f );
					StartCoroutine( _wallAnim );
					isShown = false;
					if( ps ) ps.Stop();
					break;
				case IllusionWallType.Fake:
				case IllusionWallType.FlashOnceNoFadeIn:
				case IllusionWallType.FlashMultNoFadeIn:
					// animate in
					if( _wallAnim != null ) {
						StopCoroutine( _wallAnim );
					}
					// Fake and no-fade-in walls appear at maxVisible immediately.
					_wallAnim = CutoutAnimation( maxVisible, 0f );
					StartCoroutine( _wallAnim );
					isShown = true;
					if( ps ) ps.Play();
					break;
			}

			health = 1f;

			// setup collision / render options
			if( type == IllusionWallType.Fake ) {
				foreach( Renderer wallRenderer in wallRenderers ) {
					wallRenderer.material.ChangeRenderMode( Helpers.BlendMode.Fade );
					wallRenderer.receiveShadows = false;
				}
				foreach( Collider _collider in wallColliders ) {
					_collider.enabled = false;
				}
			} else {
				foreach( Renderer wallRenderer in wallRenderers ) {
					wallRenderer.material.ChangeRenderMode( Helpers.BlendMode.Cutout );
					wallRenderer.receiveShadows = true;
				}
				foreach( Collider _collider in wallColliders ) {
					_collider.enabled = true;
				}
			}

			SetDetectiveScanType();

			if( source && presenceLoop ) {
				source.clip = presenceLoop;
				source.Play();
			}
		}

		private void SetDetectiveScanType()
		{
			DetectiveScanController _detective = GetComponentInChildren<DetectiveScanController>( true );
			if ( _detective != null ) {
				_detective.SetDetectionType( Helpers.GetDetectiveType( _type ));
				// In the tutorial the scanner is typed but left disabled until the analyzeManni
				// flag is reached.
				if ( _api.mapgen.isTutorial == false || _api.progressData.tutorialState.tutorialFlagsReached.Contains("analyzeManni")  ) {
					_detective.Enable();
				}
			}
		}

		public void GoAway( bool fully = false, bool requestNewPos = true )
		{
			// Recording the time pauses healing in CheckPulse for two seconds.
			lastFlashedTime = Time.time;
			if( fully ) {
				// A full hit removes all health whatever the type.
				_wallAnim = FlashEffect( 1f, requestNewPos );
				StartCoroutine( _wallAnim );
				return;
			}

			switch( _type ) {
				case IllusionWallType.FlashOnce:
				case IllusionWallType.FlashOnceNoFadeIn:
					if( _wallAnim != null ) {
						StopCoroutine( _wallAnim );
					}
					_wallAnim = FlashEffect( 1f, requestNewPos );
					StartCoroutine( _wallAnim );
					break;
				case IllusionWallType.FlashMulti:
				case IllusionWallType.FlashMultNoFadeIn:
					float _factor = (1f / (float)hitsToRemove) + 0.1f;
					if( _wallAnim != null ) {
						StopCoroutine( _wallAnim );
					}
					_wallAnim = FlashEffect( _factor, requestNewPos );
					StartCoroutine( _wallAnim );
					break;
				case IllusionWallType.Fake:
				case IllusionWallType.Solid:
					if( _wallAnim != null ) {
						StopCoroutine( _wallAnim );
					}
					// Fake and solid walls only get the feedback flash, with no health change.
					_wallAnim = NoFlashEffect();
					StartCoroutine( _wallAnim );
					break;
			}
		}

		private IEnumerator NoFlashEffect()
		{
			// sound
			if( source && cannotFlashClip ) {
				source.PlayOneShot( cannotFlashClip );
			}
			
			// dim out the flash
			yield return FlashAnimation( 0.25f, 0.5f );

			yield return new WaitForSeconds( 0.1f );

			// and in
			yield return FlashAnimation( 0.5f, 0.1f );
		}

		private IEnumerator FlashEffect( float amount = 1f, bool requestNewPos = true )
		{			
			// play some particles
			if( ps ) {
				ps.Emit( 30 );
			}

			// sound
			if( source && flashedClip ) {
				source.PlayOneShot( flashedClip );
			}

			health = Mathf.Clamp01( health - amount );
			bool remove = health <= 0f;

			// Runs as a separate coroutine so the glow plays alongside the cutout fade below.
			StartCoroutine( FlashAnimation( 0.2f, 1f ) );
				
			// just ignore health if fake
			if( type == IllusionWallType.Fake ) {
				yield break;
			}

			// fade out the wall
			yield return CutoutAnimation( 1f-health, 1.5f );

			// TUTORIAL
			if ( _api.mapgen.isTutorial ) {
				_api.tutorialManager.PlayTutorialSequence( "useFlashOnWall" );
			}

			if( remove ) {
				MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

				// sound
				if( source && removalClip ) {
					source.PlayOneShot( removalClip );
				}

				isShown = false;
				foreach( Collider _collider in wallColliders ) { 
					_collider.enabled = false;
				}
				wallCollider.enabled = false;
				foreach( Renderer wallRenderer in wallRenderers ) {
					wallRenderer.GetPropertyBlock( _propBlock );
					_propBlock.SetFloat( "_BumpScale", 1f );
					wallRenderer.SetPropertyBlock( _propBlock );
				}
				if( ps ) {
					ps.Stop();
				}
				// Sets a fresh 40 to 80 second move delay for the emptied block.
				nextRequestPositionTime = Time.time + Random.Range( 40f, 80f );
				if( requestNewPos ) {
					_api.wallBlocks.AskForNewPlacement( this );
				}
				// stop playing presence
				if( source && source.clip != null && source.isPlaying == true ) {
					source.Stop();
				}
			}
		}

		private IEnumerator FlashAnimation( float duration = 0.2f, float target = 1f )
		{
			MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();

			// setup
			float curEmission = target;
			foreach( Renderer wallRenderer in wallRenderers ) {
				wallRenderer.GetPropertyBlock( _propBlock );
				// Emission jumps straight to the target before easing back down.
				_propBlock.SetColor( "_EmissionColor", Color.white * Mathf.LinearToGammaSpace( curEmission ) );
				wallRenderer.SetPropertyBlock( _propBlock );
			}

			float startTime = Time.time;
			while( duration > 0f && Time.time - startTime < duration ) {
				// animate
				float progress = ( Time.time - startTime ) / duration;
				// Hermite eases emission from the target down to 0 over the duration.
				curEmission = Mathfx.Hermite( target, 0f, progress );
				foreach( Renderer wallRenderer in wallRenderers ) {
					wallRenderer.GetPropertyBlock( _propBlock );
					_propBlock.SetColor( "_EmissionColor", Color.white * Mathf.LinearToGammaSpace( curEmission ) );
					wallRenderer.SetPropertyBlock( _propBlock );
				}

				// wait for next frame
				yield return new WaitForEndOfFrame();
			}
			// The last write always leaves emission at 0, even for a zero duration.
			curEmission = 0f;

			// done
			foreach( Renderer wallRenderer in wallRenderers ) {
				wallRenderer.GetPropertyBlock( _propBlock );
				_propBlock.SetColor( "_EmissionColor", Color.white * Mathf.LinearToGammaSpace( curEmission ) );
				wallRenderer.SetPropertyBlock( _propBlock );
			}

			yield break;
		}

		/// <summary>
		/// Handle to the running cutout or flash coroutine; callers stop it before starting
		/// another, and CutoutAnimation sets it back to null when done.
		/// </summary>
		private IEnumerator _wallAnim;

		private IEnumerator CutoutAnimation( float target = 0f, float duration = 0.5f )
		{
			// show wall first
			if( target < 1f ) {
				foreach( Renderer wallRenderer in wallRenderers ) {
					// only enable for now here, since disabling would allow faster turning
					if( wallRenderer.enabled == false ) {
						wallRenderer.enabled = true; 
					}
				}
			}
			target = Mathf.Clamp01( target );

			// animate
			float startVal = curVisibleVal;
			float startTime = Time.time;
			MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
			while( duration > 0f && Time.time - startTime < duration ) {
				// animate
				curVisibleVal = Mathf.Lerp( startVal, target, (Time.time - startTime) / duration );
				foreach( Renderer wallRenderer in wallRenderers ) {
					wallRenderer.GetPropertyBlock( _propBlock );
					_propBlock.SetFloat( "_Cutoff", curVisibleVal );
					wallRenderer.SetPropertyBlock( _propBlock );
				}
				
				// wait for next frame
				yield return new WaitForEndOfFrame();
			}

			// done
			curVisibleVal = target;
			foreach( Renderer wallRenderer in wallRenderers ) {
				wallRenderer.GetPropertyBlock( _propBlock );
				_propBlock.SetFloat( "_Cutoff", curVisibleVal );
				wallRenderer.SetPropertyBlock( _propBlock );
				
				// false after hiding
				if( target == 1f ) {
					wallRenderer.enabled = false; 
				}
			}
			curVisibleVal = target;
			_wallAnim = null;
		}

		private IEnumerator FadeAnimation( float target = 0f, float duration = 0.5f )
		{
			target = Mathf.Clamp01( target );
			yield break;
		}
	}
}

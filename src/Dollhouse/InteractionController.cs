/*
 * Sets up the player's input bindings, plays one-shot sound effects when other code asks, and
 * reads input each frame for pausing, the multiplayer scoreboard, swarm swapping and debug cheats.
 * Start registers the component on the shared DollhouseAPI instance and subscribes to level load
 * and unload events. Those events set loadedLevel, which gates most of Update. Start then builds
 * default bindings, applies any saved ones and connects the UI input module to them. Bindings are
 * written back to PlayerPrefs when the application quits. Update does nothing until a local player
 * entity exists and is attached.
 */
using Dollhouse.Mapgen;
using Dollhouse.PlayerController;
using InControl;
using UnityEngine;
using System.Linq;

namespace Dollhouse
{
	public class InteractionController : MonoBehaviour
	{
		private DollhouseAPI _api;

		private bool loadedLevel = false;

		InControlInputModule _inputModule;
		[HideInInspector]
		public InControlInputModule inputModule
		{
			// Searches the children only while the cached module is null, so if no child has one,
			// every access searches again.
			get
			{
				if (_inputModule == null)
				{
					_inputModule = GetComponentInChildren<InControlInputModule>();
				}
				return _inputModule;
			}
		}

		/// <summary>
		/// Fetched from this GameObject in Start; the Play methods that test source play nothing
		/// when it is absent.
		/// </summary>
		private AudioSource source;
		[Header("Pickup sound clips")]
		[SerializeField] private AudioClip bottlePickupClip;
		[SerializeField] private AudioClip chalkPickupClip;
		[SerializeField] private AudioClip keyPickupClip;
		[SerializeField] private AudioClip recordingPickupClip;
		[SerializeField] private AudioClip chargePickupClip;
		[SerializeField] private AudioClip healthpackPickupClip;
		[SerializeField] private AudioClip vinylPickupClip;
		[SerializeField] private AudioClip starBronzePickupClip;
		[SerializeField] private AudioClip starSilverPickupClip;
		[SerializeField] private AudioClip starGoldPickupClip;
		[SerializeField] private AudioClip cannotPickupClip;
		[SerializeField] private AudioClip doodlePlacementClip;
		[SerializeField] private AudioClip doodleCannotUseClip;
		[SerializeField] private AudioClip doodleRemoveIndClip;
		[SerializeField] private AudioClip lightOnClip;
		[SerializeField] private AudioClip lightOffClip;
		[SerializeField] private AudioClip lightFlickerClip;
		[SerializeField] private AudioClip lightChangeClip;

		[HideInInspector] public bool isKatherine;
		[HideInInspector] public GameObject focusedItem;

		/// <summary>
		/// playerActions must exist before LoadBindings, because saved data is loaded into that
		/// object. The input module is wired afterwards so the UI uses the same Submit, Cancel and
		/// UIAxis actions.
		/// </summary>
		void Start()
		{
			_api = DollhouseAPI.Instance;
			_api.interactionController = this;

			_api.LevelLoadEndEvent += OnLevelLoad;
			_api.LevelUnloadStartEvent += OnLevelExit;

			_api.playerActions = DollhousePlayerActions.CreateWithDefaultBindings();

			LoadBindings();

			inputModule.SubmitAction = _api.playerActions.Submit;
			inputModule.CancelAction = _api.playerActions.Cancel;
			inputModule.MoveAction = _api.playerActions.UIAxis;

			source = GetComponent<AudioSource>();
		}

		/// <summary>
		/// Bindings are saved only here, so changes made during play are kept only when the
		/// application quits.
		/// </summary>
		void OnApplicationQuit()
		{
			SaveBindings();
		}

		public void OnLevelLoad()
		{
			loadedLevel = true;
		}

		public void OnLevelExit()
		{
			loadedLevel = false;
		}

		/// <summary>
		/// Serializes the whole action set into one string under the "Bindings" key, which
		/// LoadBindings reads back.
		/// </summary>
		private void SaveBindings()
		{
			string bindings = _api.playerActions.Save();
			PlayerPrefs.SetString("Bindings", bindings);
		}

		private void LoadBindings()
		{
			// With no saved key the default bindings stay. InvertY is read either way: a missing
			// key yields 0, and only a stored 1 inverts the Rotate Y axis.
			if (PlayerPrefs.HasKey("Bindings"))
			{
				string data = PlayerPrefs.GetString("Bindings");
				_api.playerActions.Load(data);
			}
			// Load the y axis setting
			_api.playerActions.Rotate.InvertYAxis = PlayerPrefs.GetInt("InvertY", 0) == 1;
		}

		/// <summary>
		/// Maps each pickup type to its own clip, for example RepairKit to healthpackPickupClip. A
		/// type with no case, or an unassigned clip, plays nothing.
		/// </summary>
		public void PlayPickupSound(PickupType pickupType)
		{
			switch (pickupType)
			{
				case PickupType.Chalk:
					if (chalkPickupClip != null)
						source.PlayOneShot(chalkPickupClip);
					break;
				case PickupType.Bottle:
					if (bottlePickupClip != null)
						source.PlayOneShot(bottlePickupClip);
					break;
				case PickupType.Key:
					if (keyPickupClip != null)
						source.PlayOneShot(keyPickupClip);
					break;
				case PickupType.Recording:
					if (recordingPickupClip != null)
						source.PlayOneShot(recordingPickupClip);
					break;
				case PickupType.Charge:
					if (chargePickupClip != null)
						source.PlayOneShot(chargePickupClip);
					break;
				case PickupType.RepairKit:
					if (healthpackPickupClip != null)
						source.PlayOneShot(healthpackPickupClip);
					break;
				case PickupType.Vinyl:
					if (vinylPickupClip != null)
						source.PlayOneShot(vinylPickupClip);
					break;
				case PickupType.StarBronze:
					if (starBronzePickupClip != null)
						source.PlayOneShot(starBronzePickupClip);
					break;
				case PickupType.StarSilver:
					if (starSilverPickupClip != null)
						source.PlayOneShot(starSilverPickupClip);
					break;
				case PickupType.StarGold:
					if (starGoldPickupClip != null)
						source.PlayOneShot(starGoldPickupClip);
					break;
			}
		}

		public void PlayCannotPickupSound()
		{
			if (cannotPickupClip && source)
				source.PlayOneShot(cannotPickupClip);
		}

		/// <summary>
		/// doodId 0 plays the placement clip, 1 plays the removal clip, and any other value plays
		/// the cannot-use clip.
		/// </summary>
		public void PlayDoodleSound(int doodId)
		{
			switch (doodId)
			{
				case 0:
					if (doodlePlacementClip && source)
						source.PlayOneShot(doodlePlacementClip);
					break;
				case 1:
					if (doodleRemoveIndClip && source)
						source.PlayOneShot(doodleRemoveIndClip);
					break;
				default:
					if (doodleCannotUseClip && source)
						source.PlayOneShot(doodleCannotUseClip);
					break;
			}
		}

		/// <summary>
		/// lightId 0 plays on, 1 off and 2 flicker; every other value plays the change clip.
		/// </summary>
		public void PlayLightSound(int lightId)
		{
			switch (lightId)
			{
				case 0:
					if (lightOnClip && source)
						source.PlayOneShot(lightOnClip);
					break;
				case 1:
					if (lightOffClip && source)
						source.PlayOneShot(lightOffClip);
					break;
				case 2:
					if (lightFlickerClip && source)
						source.PlayOneShot(lightFlickerClip);
					break;
				default:
					if (lightChangeClip && source)
						source.PlayOneShot(lightChangeClip);
					break;
			}
		}

		public void PlayTargetClip(AudioClip clip)
		{
			if (clip != null)
				source.PlayOneShot(clip);
		}

		/// <summary>
		/// Kept between frames so that each press of O in single player flips the kill-monster
		/// state passed to swarmManager.
		/// </summary>
		bool cheatKillMonsterToggle = false;

		void Update()
		{
			if (_api.localPlayerEntity == null || !_api.localPlayerEntity.isAttached)
				return;

			var localPlayerState = _api.localPlayerEntity.GetState<IPlayerState>();
			// In multiplayer, once the countdown timer is zero or below, the pause button is
			// ignored. It is also ignored while the local player is killing.
			bool antiPadQuitExploit = !_api.gameManager.IsSinglePlayer && _api.progressData.countDownTimer <= 0;

            if (_api.playerActions.Pause.WasReleased && !localPlayerState.isKilling && !antiPadQuitExploit)
			{
				switch (_api.gameState)
				{
					case GameState.InGame:
					case GameState.PauseMenu:
					{
						// Pause is handled before the loadedLevel check, so it can open the menu
						// even before a level-load event. It acts only when the player is not
						// already paused.
						if (!_api.localPlayer.paused)
						{
							_api.localPlayer.StartInGameMenu.Invoke(GameState.PauseMenu);
						}
						break;
					}
				}
			}

			// Everything below needs a loaded level and an unpaused local player.
			if (!loadedLevel) return;

			if (_api.localPlayer.paused) return;

			if (!_api.gameManager.IsSinglePlayer)
			{
                // The scoreboard shows on the frame the button goes down and hides on the frame it
                // is released.
                if (_api.playerActions.Scoreboard.WasPressed)
                {
                    _api.UI.hudDisplay.ShowScoreboard();
                }
                else if (_api.playerActions.Scoreboard.WasReleased)
                {
                    _api.UI.hudDisplay.HideScoreboard();
                }

				if (_api.swarmManager.canSwapToggle)
				{
				    // IsPressed is true every frame the button is held, so holding it swaps once
				    // per frame. Increment wins when both are held.
				    if (_api.playerActions.ItemIncrement.IsPressed)
					    _api.swarmManager.SwapNext();
				    else if (_api.playerActions.ItemDecrement.IsPressed)
					    _api.swarmManager.SwapPrev();
				}
			}

			// Every branch below runs only when the debug settings enable cheats.
			if (_api.gameManager.t_debug.enableCheats)
			{
				// RightShift plus releasing Backslash wins the level. Holding Backslash teleports
				// to the exit hall every frame it is down, even with RightShift held, until the
				// key is released.
				if ((Input.GetKey(KeyCode.RightShift) && Input.GetKeyUp(KeyCode.Backslash)))
				{
					_api.gameManager.OnWinLevel();
				}
				else if (Input.GetKey(KeyCode.Backslash))
				{
					_api.gameManager.CheatTeleportExitHall();
				}

				// Both stick-click actions must report release on the same frame.
				if (_api.playerActions.UIR3.WasReleased && _api.playerActions.UIL3.WasReleased)
				{
					_api.gameManager.OnWinLevel();
				}

				// RightShift is tested before RightAlt, so holding both with Equals teleports to
				// the next station. Equals alone goes to the next safe room.
				if ((Input.GetKey(KeyCode.RightShift) && Input.GetKeyUp(KeyCode.Equals)))
				{
					_api.gameManager.CheatTeleportToNextStation();
				}
				else if ((Input.GetKey(KeyCode.RightAlt) && Input.GetKeyUp(KeyCode.Equals)))
				{
					_api.gameManager.CheatTeleportToNextFakeWall();
				}
				else if (Input.GetKeyUp(KeyCode.Equals))
				{
					_api.gameManager.CheatTeleportToNextSafeRoom(true);
				}

				if (Input.GetKeyUp(KeyCode.Minus))
				{
					Debug.Log("Complete Puzzle!");
					// Completes every puzzle room by index; each room's model needs a
					// PuzzleController component.
					for (int i = 0; i < _api.mapgen.PuzzleRooms.Count(); i++)
					{
						var curPuzzleRoom = _api.mapgen.PuzzleRooms.ElementAt(i);
						var puzzleController = curPuzzleRoom.model.GetComponent<PuzzleController>();
						puzzleController.CompletePuzzleProcess(true);
					}	
				}

				if (Input.GetKeyUp(KeyCode.RightBracket))
				{
					_api.mapgen.CheatPutRecsCloseBy();
				}

				if (Input.GetKey(KeyCode.RightShift) && Input.GetKeyUp(KeyCode.LeftBracket))
				{
					// Adds exactly the experience between the current level's threshold and the
					// next one. For example, if ExpForLevel(3) is 300 and ExpForLevel(4) is 450, a
					// level-3 player gains 150.
					int playerLevel = _api.statsManager.curPlayerLevel;
					int expToLevel = _api.statsManager.ExpForLevel(playerLevel + 1) - _api.statsManager.ExpForLevel(playerLevel);
					_api.statsManager.AddToExp(expToLevel);

				}
				else if (Input.GetKeyUp(KeyCode.LeftBracket))
				{	// Give all items to player
					// Adds one bottle, chalk, lens and key per press, each only if below its
					// maximum. It runs only in single player while Bolt is running.
					if (BoltNetwork.IsRunning && _api.gameManager.IsSinglePlayer && _api.localPlayerEntity != null)
					{
						IPlayerState state = _api.localPlayerEntity.GetState<IPlayerState>();
						if (state.invBottles.CurrAmount < state.invBottles.MaxAmount)
							state.invBottles.CurrAmount++;
						if (state.invChalks.CurrAmount < state.invChalks.MaxAmount)
							state.invChalks.CurrAmount++;
						if (state.invLens.CurrAmount < state.invLens.MaxAmount)
							state.invLens.CurrAmount++;
						if (state.invKeys.CurrAmount < state.invKeys.MaxAmount)
							state.invKeys.CurrAmount++;
					}
				}

				// In single player this toggles monster killing; in multiplayer only a running
				// Bolt server switches controls.
				if (Input.GetKeyUp(KeyCode.O))
				{
					if (_api.gameManager.IsSinglePlayer)
					{
						cheatKillMonsterToggle = !cheatKillMonsterToggle;
						_api.swarmManager.ToggleKillMonster(cheatKillMonsterToggle, false);
					}
					else
					{
						if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
							_api.gameManager.CheatSwitchControls();
					}

				}

				if (Input.GetKeyUp(KeyCode.L))
				{
					_api.localPlayerEntity.GetComponent<PlayerMotor>().InfiniteStaminaForeverCheat();
				}

				// Kills the local player. Single player raises LevelKilledEvent, while multiplayer
				// sends KillingPlayerStart to all clients with a null killer.
				if ((Input.GetKey(KeyCode.RightShift) && Input.GetKeyUp(KeyCode.P)))
				{
    			    if(_api.gameManager.IsSinglePlayer)
					{
					    _api.LevelKilledEvent.Invoke(DeathType.Monster);
					}
					else
					{
						KillingPlayerStart killingPlayerStart = KillingPlayerStart.Create(Bolt.GlobalTargets.AllClients);
						killingPlayerStart.killer = null;
						killingPlayerStart.killed = _api.localPlayerEntity;
						killingPlayerStart.Send();
					}
				}
				else if (Input.GetKeyUp(KeyCode.P))
				{
				    // Plain P starts a chase only in single player.
				    if (_api.gameManager.IsSinglePlayer)
					{
						_api.scaresManager.StartChase(true, true);
					}
				}

				// Clears the current objective, then marks every TreasureRoomController door at a
				// point 15 units above its door mesh.
				if (Input.GetKeyUp(KeyCode.Slash))
				{
					var controllers = FindObjectsOfType<TreasureRoomController>();
					_api.UI.hudDisplay.ClearPuzzleObjective();

					if (controllers != null)
					{
						var locations = new Vector3[controllers.Length];
						var offset = Vector3.up * 15.0f;
						
						for (int i = 0; i < controllers.Length; i++)
						{
							locations[i] = controllers[i].door.doorMeshTransform.position + offset;
						}

						_api.UI.hudDisplay.StartPuzzleObjective(locations);
					}
					
				}

				if (Input.GetKeyUp(KeyCode.Period))
				{
					if (_api.UI.hudControls != null)
						_api.UI.hudControls.ToggleAutoHUD();
				}

				//NUMPAD PLUS
				if (Input.GetKeyUp(KeyCode.KeypadPlus))
				{
					// Counts recording slots whose processed state is not -1. If that count is
					// below curCollectedCount, the first -1 slot is set to Cleanse and 50
					// experience is awarded, one slot per press. For example, processedState
					// [2,-1,-1] with curCollectedCount 2 gives a count of 1, so slot 1 becomes
					// Cleanse.
					if (_api.localPlayerEntity != null && localPlayerState != null)
					{
						int playerRecCount = 0;
						for (int i = 0; i < localPlayerState.invRecs.processedState.Length; i++)
						{

							if (localPlayerState.invRecs.processedState[i] != -1)
							{
								playerRecCount++;
							}
						}

						if (playerRecCount < localPlayerState.invRecs.curCollectedCount)
						{

							for (int i = 0; i < localPlayerState.invRecs.processedState.Length; i++)
							{
								if (localPlayerState.invRecs.processedState[i] == -1)
								{
									localPlayerState.invRecs.processedState[i] = (int)RecordingProcessedState.Cleanse;

									_api.statsManager.AddToExp(50);

									break;
								}
							}
						}
					}
				}
			}
		}
	}
}

/*
 * Holds a grid of treasure lights, loads target patterns for them from a text resource and runs
 * group actions over every light. Start copies the serialized rows into a jagged grid and a flat
 * list of the non-null lights. LoadConfig writes answers by row and column into the grid, while
 * the other methods loop over the flat list. The starting sequence runs as a single coroutine
 * tracked by startingSequenceIEnu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse {
	public class TreasureGridController : MonoBehaviour {

		[SerializeField]
		private TreasureLightRow[] row;
		
		[SerializeField]
		private string puzzleFilesPath;

		/// <summary>
		/// Indexed as [row][column]; null slots from the serialized rows are kept so positions line
		/// up with the pattern file.
		/// </summary>
		private TreasureLightsController[][] _lightsGrid;
		
		/// <summary>
		/// Only the non-null lights; every group action and isComplete iterate this list.
		/// </summary>
		private List<TreasureLightsController> _lights;

		private IEnumerator startingSequenceIEnu;

		private void Start () {
			_lightsGrid = new TreasureLightsController[row.Length][];
			_lights = new List<TreasureLightsController>();
			
			for (var x = 0; x < row.Length; x++) {
				_lightsGrid[x] = new TreasureLightsController[row[x].lights.Length];
				for (var y = 0; y < row[x].lights.Length; y++) {
					_lightsGrid[x][y] = row[x].lights[y];
					if (_lightsGrid[x][y] != null) {
						_lightsGrid[x][y].Reset();
						_lights.Add(row[x].lights[y]);
					}
				}
			}
			
			SetupSequences();
		}

		/**
		 * Sets up the grid from a config. 
		 * If targetConfig is blank, it will select randomly.
		 **/
		public int LoadConfig(int targetConfig = -1) {
			var configID = -1;
			// With an empty path or a missing resource no light is touched and -1 is returned.
			if (puzzleFilesPath.Length > 0) {
				var asset = Resources.Load<TextAsset>(puzzleFilesPath);
				if (asset != null) {
					var configs = new List<List<List<bool>>>();
					try {
						// A line with more than one ';'-separated field is a grid row, where a
						// field reading 1 after trimming is true and any other is false; a line
						// with one field, such as a blank line, closes the current pattern. Trim
						// also strips a trailing carriage return.
						var rows = asset.text.Split('\n');

						List<bool> line;
						var pattern = new List<List<bool>>();
						foreach (var row in rows) {
							var cols = row.Split(';');
							line = new List<bool>();
							if (cols.Length > 1) {
								for (var y = 0; y < cols.Length; y++) {
									line.Add(cols[y].Trim() == "1");
								}
								pattern.Add(line);
							}
							else if (pattern.Count > 0) {
								configs.Add(pattern);
								pattern = new List<List<bool>>();
							}
						}
						// The last pattern has no closing line after it, so it is added here.
						if (pattern.Count > 0) {
							configs.Add(pattern);
						}
					}
					catch {
						Debug.LogError("Treasure Grid File Error");
					}
					
					List<List<bool>> config = null;
					if (configs.Count > 0) {
						configID = Random.Range(0, configs.Count);
						// A targetConfig other than -1 that is less than the pattern count
						// replaces the random pick.
						if (targetConfig != -1 && targetConfig < configs.Count) {
							configID = targetConfig;
						}
						config = configs[configID];
					}
					else {
						// With no patterns parsed, the lights are still reset below but get no
						// answers, and -1 is returned.
						config = new List<List<bool>>();
					}

					ResetAllLights();
					
					// Grid rows or columns beyond the pattern keep their reset state, and pattern
					// cells beyond the grid are ignored.
					for (var x = 0; x < _lightsGrid.Length; x++) {
						if (config != null && x < config.Count) {
							for (var y = 0; y < _lightsGrid[x].Length; y++) {
								if (config[x] != null && y < config[x].Count &&_lightsGrid[x][y] != null) {
									_lightsGrid[x][y].SetAnswer(config[x][y]);		
								}
							}
						}
					}
				}
			}

			return configID;
		}

		private void ResetAllLights() {
			if (_lightsGrid != null) {
				for (var x = 0; x < _lightsGrid.Length; x++) {
					for (var y = 0; y < _lightsGrid[x].Length; y++) {
						if (_lightsGrid[x][y] != null) {
							_lightsGrid[x][y].Reset();
						}
					}
				}
			}
		}

		public bool isComplete {
			get {
				var tmpReturn = true;
				// True only when every light is correct; with no lights it is true.
				foreach (var light in _lights) {
					tmpReturn &= light.isCorrect;
				}
				return tmpReturn;
			}
		}
		
		public void SetAllTreasures(TreasureRoomController target) {
			foreach (var light in _lights) {
				light.SetTreasure(target);
			}
		}

		private void SetupSequences() {
			// Stops a starting sequence left running so StartPuzzleSequence can begin a new one.
			if (startingSequenceIEnu != null) {
				StopCoroutine(startingSequenceIEnu);
				startingSequenceIEnu = null;
			}
		}

		public void TurnOffAll() {
			foreach (var light in _lights) {
				light.StopFlickerEffects();
				light.Disable();
				light.LightOff();
			}
		}
		
		public void DisableAll() {
			foreach (var light in _lights) {
				light.Disable();
			}
		}
		
		public void ResetAllLightHits() {
			foreach (var light in _lights) {
				light.Reset();
			}
		}

		public void StartPuzzleSequence() {
			// Ignored while a sequence is already running.
			if (startingSequenceIEnu == null) {
				startingSequenceIEnu = _StartPuzzleSequence();
				StartCoroutine(startingSequenceIEnu);
			}
		}
		
		private IEnumerator _StartPuzzleSequence() {
			ResetAllLightHits();
			foreach (var light in _lights) {
				light.Disable();
				light.ShowAnswer();
			}
			
			// The answers stay shown, with the lights disabled, for five seconds before the lights
			// are re-enabled and switched off.
			yield return new WaitForSeconds(5f);
			
			foreach (var light in _lights) {
				light.Enable();
				light.LightOff();
			}

			// Cleared so the next StartPuzzleSequence call can run.
			startingSequenceIEnu = null;
		}

		public void ShowAnswers() {
			foreach (var light in _lights) {
				light.ShowAnswer();
			}
		}

		public void ShowHits() {
			foreach (var light in _lights) {
				light.ShowHit();
			}
		}

		public void StartFlicker() {
			foreach (var light in _lights) {
				light.StartFlickerEffects();
			}
		}

		public void FailSequence() {
			foreach (var light in _lights) {
				light.ShowRedEmission();
			}
		}
	}

	/// <summary>
	/// Wraps each row so the rows can be set in the inspector, since Unity does not serialize
	/// jagged arrays directly.
	/// </summary>
	[System.Serializable]
	public class TreasureLightRow {
		public TreasureLightsController[] lights; 
	}
} // namespace Dollhouse

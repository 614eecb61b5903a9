/*
 * Places screen-space HUD markers over world positions and runs three HUD sections: puzzle
 * objective icons, a pooled set of threat and interest indicators, and a detective scan panel with
 * a progress bar and a split image. MoveObjectiveIcon is the shared placement routine. It sets the
 * marker's horizontal anchor from the flat angle between the look direction and the target, pins
 * out-of-view targets to a screen edge, sets the vertical anchor from camera pitch and target
 * height, then clamps the result inside padding of the parent rect. Puzzle icons and positions are
 * parallel lists matched by index. Indicators move between a prefilled pool and a dictionary keyed
 * by the target Transform. Each section fade is a coroutine held in a field, so starting a new
 * fade first stops the one already running.
 */
using Dollhouse;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

	public partial class GUIControllerV2 : MonoBehaviour
	{
		// ***************** Setup / Common Functions ***************** //

		// ------ Moving Above Target Marker ------ //
		private void MoveObjectiveIcon(RectTransform rect, UnityEngine.Vector3 targetV3, RectTransform iconParent, bool showDistance = false, Color? flagCol = null)
		{
			// A null rect makes the call do nothing.
			if (rect != null)
			{
				// Pitch stays 0 when there is no local player entity; otherwise it comes from the
				// player state.
				Camera cam = _api.localPlayer.playerCam;
				float playerCamRotX = 0f;
				if (_api.localPlayerEntity != null)
				{
					IPlayerState playerState = _api.localPlayerEntity.GetState<IPlayerState>();
					playerCamRotX = playerState.pitch;
				}
				// The icon image must be the first child of rect.
				Image flagImg = rect.transform.GetChild(0).GetComponent<Image>();
				Color normalObjectiveColor = new Color(0.902f, 1f, 0.631f);
				// Without a camera the icon is made transparent and keeps its last position.
				if (!cam) { flagImg.color = UnityEngine.Color.clear; return; }
				
				// Look direction and position come from the optimizer's perspective, not straight
				// from cam, unless sight swap replaces them below.
				UnityEngine.Vector3 playerLookDir = _api.optimizer.PerspectiveDirection;
				UnityEngine.Vector3 playerPos = _api.optimizer.PerspectivePosition;	
				
				// in sight swap toggle for icons for monsters
				if (_api.abilities.sightSwap.IsActive(_api.localPlayerEntity))
				{
					// While sight swap is active, the icon is transparent in the null cam but its
					// position is still computed. Otherwise the monster camera replaces cam, pitch
					// and look direction, and the look direction is flattened so the angle below
					// stays on the horizontal plane.
					if (_api.swarmManager.isInNullCam)
					{
						flagImg.color = Color.clear;
					}
					else
					{
						// With no colour given, the icon uses the same pale yellow-green that
						// InterestIndicatorAdd gives recording-type markers.
						flagImg.color = flagCol == null ? normalObjectiveColor : flagCol.Value;
					
						cam = _api.swarmManager.curMonsterCam;
						playerCamRotX = cam.transform.localRotation.eulerAngles.x;
						playerLookDir = cam.transform.forward;
						playerLookDir.y = 0;
					}
				}
				else
				{
					flagImg.color = flagCol == null ? normalObjectiveColor : flagCol.Value;
				}

				// move objective icons
				UnityEngine.Vector3 flagPos = targetV3;
			
				// fade the opacity of objective icon when far away from player
				if (showDistance)
				{
					// Distance is measured from the chosen camera to the target before its y is
					// zeroed below.
					float distFromPlayer = UnityEngine.Vector3.Distance(flagPos, cam.transform.position);
					Color col = flagImg.color;
					// Only visible icons fade, so an icon cleared above stays invisible. Example:
					// fade range (10, 50), opacity 0.2, distance 30 gives alpha 1 - 0.5 + 0.2 =
					// 0.7. At distance 50 or more, alpha stays at objectiveOpacityRange.
					if (col.a > 0)
					{
						col.a = 1 - Mathf.Clamp01((distFromPlayer - objectiveFadeRange.x) / (objectiveFadeRange.y - objectiveFadeRange.x)) + objectiveOpacityRange;
						flagImg.color = col;
					}
				}
			
				// calculate the x,y normalized position in camera's view
				float flagCamAnchorX = 0.5f; // x (0-1): 0 = left of screen / 0.5 = mid / 1 = right
				float flagCamAnchorY = 0.5f;// y (0-1): 0 = bot of screen / 0.5 = mid / 1 = top
				float scale = 1.0f; // scale of the icon
			
				// recalc positions
				flagPos.y = 0; // consider all from playerPos to flag only on the same plane (on x-z axis plane)	
				// Both points are flattened so the angle and side tests below ignore height.
				playerPos.y = 0;
				UnityEngine.Vector3 toFlag = (flagPos - playerPos);
				// Vector3.Angle is unsigned (0 to 180), so the side comes from the cross product.
				// With look (0,0,1) and the target at (-1,0,0), y is 1 and isClock is true, which
				// means the target lies left of the look direction.
				float flagAngle = UnityEngine.Vector3.Angle(toFlag, playerLookDir); // angle between look and target
				bool isClock = UnityEngine.Vector3.Cross(toFlag, playerLookDir).y > 0;
			
				// adjust objective icon horz pos
				float fov = Mathf.Tan(0.5f * cam.fieldOfView * Mathf.Deg2Rad);
				float target = Mathf.Tan(flagAngle * Mathf.Deg2Rad);
				float diff = target / (fov * 5);
				flagCamAnchorX += isClock ? -diff : diff;
			
				// clip the icon to player's view
				bool isBehind = flagAngle < cam.fieldOfView;
				if (!isBehind)
				{
					// degtToAnchorY rises from 0 at 90 degrees to 1 at 180. distToCenterAdjust
					// rises from 0 at the FOV to 1 thirty degrees past it. scale only multiplies
					// the Y anchor at the clamp below, so it moves the icon toward the bottom
					// padding and does not resize it.
					float degtToAnchorY = Mathf.Clamp01((flagAngle - 90f) / 90f);
					float distToCenterAdjust = Mathf.Clamp01((flagAngle - cam.fieldOfView) / 30);
					scale = Mathf.Lerp(1f, 0f, distToCenterAdjust); // if target angle is out of screen, fade by distance from view screen
					if (isClock)
					{
						// Targets between the FOV and 90 degrees sit on the left edge. Further
						// round they slide toward the centre, for example to 0.25 at 135 degrees
						// and to 0.5 directly behind.
						flagCamAnchorX = Mathf.Lerp(0f, 0.5f, degtToAnchorY); // clip to left
					}
					else
					{
						flagCamAnchorX = Mathf.Lerp(1f, 0.5f, degtToAnchorY); // clip to right
					}
				}
			
				// adjust objective icon horz pos (when player looking up and down)				
				float closeToCenterScale = Mathf.Clamp01((UnityEngine.Vector3.Distance(playerPos, flagPos) - 12.5f) / (200));
				// Pitch is wrapped into -180..180, then scaled to -1..1.
				playerCamRotX = playerCamRotX > 180 ? playerCamRotX - 360f : playerCamRotX < -180 ? playerCamRotX + 360f : playerCamRotX;
				playerCamRotX /= 180f;
				// Example: vertical 60 degrees at aspect 16/9 gives 2 * atan(0.577 * 1.778), which
				// is about 91.5 degrees.
				float convertVertFOV = cam.fieldOfView * Mathf.Deg2Rad; // convert vert from unity vert FOV to deg FOV by using 2*atan(tan(vert/2)*aspect)
				double flagVertFOV = 2d * System.Math.Atan(Mathf.Tan(convertVertFOV / 2f) * cam.aspect);
				float flagCamRatio = Mathf.Rad2Deg * (float)flagVertFOV; // for converting angle to camera screen ratio

				// The offset works out to 2 * pitch / flagCamRatio. Example: pitch 20 with a ratio
				// of 91.5 adds 0.437, so a positive pitch raises the anchor.
				flagCamAnchorY += (playerCamRotX / (flagCamRatio / 360));


				// This is the angle between the flat line to the target and the line from a point
				// 18 units above the flattened player to the real target, measured around the
				// horizontal axis across toFlag. It is weighted fully within 12.5 units and drops
				// to nothing at 212.5. Example: 10 degrees with a ratio of 91.5 adds 10 / 61 =
				// 0.164.
				UnityEngine.Vector3 fwd = (targetV3 - (playerPos + Vector3.up * 18f));
				UnityEngine.Vector3 toutp = UnityEngine.Vector3.Cross(Vector3.up, toFlag);
				float flagAngle2 = UnityEngine.Vector3.SignedAngle(fwd, toFlag, toutp);
				flagCamAnchorY += Mathf.Lerp(1f, 0f, closeToCenterScale) * flagAngle2 / (flagCamRatio / 1.5f);

				// make anchor's x-y to not exceed the actual size of the canvas
				Vector3 paddingSize = Vector3.Lerp(iconParent.sizeDelta * 0.18f, iconParent.sizeDelta * 0.08f, closeToCenterScale);
				paddingSize.x = Mathf.Lerp(iconParent.sizeDelta.x * 0.1f, iconParent.sizeDelta.x * 0.05f, closeToCenterScale);
				flagCamAnchorX = Mathf.Clamp(flagCamAnchorX * iconParent.sizeDelta.x, paddingSize.x, iconParent.sizeDelta.x - paddingSize.x);
				flagCamAnchorY = Mathf.Clamp(flagCamAnchorY * scale * iconParent.sizeDelta.y, paddingSize.y, iconParent.sizeDelta.y - paddingSize.y);
			
				// X is shifted left by half the icon's width; Y is used as is.
				UnityEngine.Vector2 dist = new UnityEngine.Vector2((flagCamAnchorX) - (rect.sizeDelta.x / 2f), flagCamAnchorY);
				rect.anchoredPosition = dist;
			}
		}

		// ***************** Puzzle Objective ****************** //

		// ------ Setup Puzzle Objective Section ------ //
		private void SetupPuzzleObjectiveSection()
		{
			// The section is hidden at once rather than faded, and a running fade is stopped so it
			// cannot bring the section back.
			if (puzzleObjectiveSection != null)
			{
				puzzleObjectiveSection.alpha = 0f;
				puzzleObjectiveSection.blocksRaycasts = false;
				puzzleObjectiveSection.interactable = false;
			}

			if (puzzleObjectiveFadeIEnu != null)
			{
				StopCoroutine(puzzleObjectiveFadeIEnu);
				puzzleObjectiveFadeIEnu = null;
			}

			if (_puzzleObjectives != null)
			{
				// The icon GameObjects are destroyed here. The list is then dropped so
				// UpdatePuzzleObjective stops placing icons.
				foreach (Image obj in _puzzleObjectives)
				{
					Destroy(obj.gameObject);
				}
				_puzzleObjectives = null;
			}
		
			// The UpdatePuzzleObjective loop does not run after this, because it needs both the
			// target flag and the icon list.
			puzzleObjectivePosition = null;
			puzzleObjectiveHaveTarget = false;
		}

		// ------ Show Puzzle Objective Section ------ //
		private void ShowPuzzleObjectiveSection()
		{
			if (puzzleObjectiveSection != null)
			{
				// Stopping the old fade first keeps two coroutines from writing the same section's
				// alpha.
				if (puzzleObjectiveFadeIEnu != null)
				{
					StopCoroutine(puzzleObjectiveFadeIEnu);
				}
				// _FadeSectionEffect gets 1 here and 0 in HidePuzzleObjectiveSection.
				puzzleObjectiveFadeIEnu = _FadeSectionEffect(puzzleObjectiveSection, fadeInValue: 1);
				StartCoroutine(puzzleObjectiveFadeIEnu);
			}
		}
	
		// ------ Hide Puzzle Objective Section ------ //
		private void HidePuzzleObjectiveSection()
		{
			if (puzzleObjectiveSection != null)
			{
				if (puzzleObjectiveFadeIEnu != null)
				{
					StopCoroutine(puzzleObjectiveFadeIEnu);
				}
				puzzleObjectiveFadeIEnu = _FadeSectionEffect(puzzleObjectiveSection, 0);
				StartCoroutine(puzzleObjectiveFadeIEnu);
			}
		}
	
		// ------ Clear Puzzle Objective UI ------ //
		public void ClearPuzzleObjective()
		{
			puzzleObjectiveHaveTarget = false;
			puzzleObjectivePosition = null;

			// The list is only dropped; the icons are destroyed by the loop below, because
			// StartPuzzleObjective parents them under this section.
			_puzzleObjectives = null;

			foreach (Transform child in puzzleObjectiveSection.transform)
			{
				Destroy(child.gameObject);
			}

			HidePuzzleObjectiveSection();
		}
	
		public void StartPuzzleObjective(Vector3[] target)
		{
			// The array is copied into a new list. The List overload stores its argument by
			// reference, so RemoveTargetPuzzleObjective edits the caller's list.
			List<Vector3> newList = new List<Vector3>();
			foreach (Vector3 elem in target)
			{
				newList.Add(elem);
			}
		
			StartPuzzleObjective(newList);
		}
	
		public void StartPuzzleObjective(List<Vector3> target)
		{
			// A null argument only overwrites the stored positions; the section, the flag and the
			// icons are left unchanged.
			puzzleObjectivePosition = target;
			if (puzzleObjectivePosition != null)
			{
				ShowPuzzleObjectiveSection();
				puzzleObjectiveHaveTarget = true;
				if (puzzleObjectiveSection != null && puzzleObjectiveIcon != null)
				{
					// One icon is made per position, in the same order, because
					// UpdatePuzzleObjective pairs icon i with position i.
					_puzzleObjectives = new List<Image> ();
					for (int i = 0; i < target.Count; i++)
					{
						Image obj = Instantiate(puzzleObjectiveIcon);
						obj.transform.SetParent(puzzleObjectiveSection.transform);
						// The local transform is reset after reparenting, so the clone starts at
						// the parent origin with unit scale until MoveObjectiveIcon places it.
						obj.transform.localPosition = Vector3.zero;
						obj.transform.localEulerAngles = Vector3.zero;
						obj.transform.localScale = Vector3.one;

						_puzzleObjectives.Add(obj);
					}
				}
			}
		}
	
		// ------ Update Puzzle Objective Arrow (V1) ------ //
		private void UpdatePuzzleObjective()
		{
			// update objective flag
			if (puzzleObjectiveHaveTarget && _puzzleObjectives != null)
			{
				// Puzzle icons pass showDistance as true, so they fade with distance, and they
				// keep the default colour.
				RectTransform parentRect = puzzleObjectiveSection.GetComponent<RectTransform> ();

				// The loop is bounded by the icon count. RemoveTargetPuzzleObjective trims icons
				// so their count never exceeds the number of positions.
				for (int i = 0; i < _puzzleObjectives.Count; i++)
				{
					MoveObjectiveIcon(_puzzleObjectives[i].rectTransform, puzzleObjectivePosition[i], parentRect, true);
				}
			}
		}

		// ------ Add Remove for Target for Example ------ //
		public void RemoveTargetPuzzleObjective(Vector3 target)
		{
			if (puzzleObjectivePosition != null && _puzzleObjectives != null)
			{
				// Matches are collected first, because removing from a list inside its own foreach
				// throws. Unity's Vector3 == is an approximate comparison, so near-equal positions
				// also match.
				List<Vector3> toRemove = new List<Vector3> ();
				foreach (Vector3 pos in puzzleObjectivePosition)
				{
					if (target == pos)
					{
						toRemove.Add(pos);
					}
				}

				// Each duplicate match triggers one Remove, and each Remove deletes one
				// occurrence, so every matching position goes.
				foreach (Vector3 pos in toRemove)
				{
					puzzleObjectivePosition.Remove(pos);
				}

				// Icons are interchangeable, so the surplus is taken from the front. Example: 3
				// positions and 3 icons, one position removed, leaves icons[1] and icons[2].
				if (puzzleObjectivePosition.Count < _puzzleObjectives.Count)
				{
					int toDelete = _puzzleObjectives.Count - puzzleObjectivePosition.Count;
					for (int i = 0; i < toDelete; i++)
					{
						if (_puzzleObjectives.Count > 0)
						{
							Image obj = _puzzleObjectives[0];
							_puzzleObjectives.RemoveAt(0);
							Destroy(obj.gameObject);
						}
					}
				}

			}
		}

		// ***************** Threats Indicator ****************** //

		// ------ Clear Threats Indicator Section ------ //
		private void ClearThreatsIndicatorSection()
		{
			if (threatsIndicatorSection != null)
			{
				// The section is hidden and its GameObject deactivated at once, not faded.
				threatsIndicatorSection.alpha = 0f;
				threatsIndicatorSection.blocksRaycasts = false;
				threatsIndicatorSection.interactable = false;
				threatsIndicatorSection.gameObject.SetActive(false);
			}

			if (threatsIndicatorFadeIEnu != null)
			{
				StopCoroutine(threatsIndicatorFadeIEnu);
				threatsIndicatorFadeIEnu = null;
			}

			// clear everything

			if (interestIndicatorInstancesUsed.Count > 0)
			{
				foreach (ThreatsIndicatorController obj in interestIndicatorInstancesUsed.Values)
				{
					interestIndicatorPool.Add(obj);
				}
				interestIndicatorInstancesUsed.Clear();
			}

			if (interestIndicatorPool.Count > 0)
			{
				foreach (ThreatsIndicatorController obj in interestIndicatorPool)
				{
					Destroy(obj.gameObject);
				}
				interestIndicatorPool.Clear();
			}

			// The focus set is not cleared here; SetupThreatsIndicatorDisplay clears it after
			// refilling the pool.
			threatsIndicatorPlayerStates.Clear();
		}

		// ------ Setup Threats Indicator Display Ahead ------ //
		public void SetupThreatsIndicatorDisplay()
		{
			// The pool is built once at this size and never grows; InterestIndicatorAdd ignores
			// requests once it is empty.
			ClearThreatsIndicatorSection();

			// computing instances we need, and instantiate them ahead
			int requiredInstancesN = 3; // minimum three = traps

			requiredInstancesN += _api.swarmManager.Monsters.Count;
			requiredInstancesN += _api.swarmManager.maxActiveEnemyMannequinsCount;
			requiredInstancesN += 10; // safe room for all type of interuser

			// Example: 2 monsters and a mannequin limit of 4 give 3+2+4+10+10 = 29 in single
			// player. Multiplayer with 4 connected players gives 3+2+4+10+4+1+32 = 56.
			if (_api.gameManager.IsSinglePlayer)
			{
				requiredInstancesN += 10; // additiona interuser for editor dev
			}
			else
			{
				requiredInstancesN += _api.multiplayer.CurConnectedPlayersCount; // doll minion
				requiredInstancesN += 1; // playerseer

				requiredInstancesN += 32; // safe room for all type of interuser
			}
			
			// ------ Instantiating Instances ------ //
			
			for (int i = 0; i < requiredInstancesN; i++)
			{
				GameObject obj = Instantiate(threatsIndicatorPrefab);
				obj.transform.SetParent(threatsIndicatorSection.transform);
				obj.transform.localPosition = Vector3.zero;
				// World rotation is zeroed here, unlike the local reset used for puzzle icons.
				obj.transform.eulerAngles = Vector3.zero;
				obj.transform.localScale = Vector3.one;

				ThreatsIndicatorController interestIndicatorController = obj.GetComponent<ThreatsIndicatorController> ();
				// Every pooled indicator starts hidden.
				interestIndicatorController.Hide();

				interestIndicatorPool.Add(interestIndicatorController);
			}

			threatsIndicatorHasFocus.Clear();

			// There is one slot per doodle sprite, and null marks a free slot;
			// InterestIndicatorAdd takes the first free slot and InterestIndicatorRemove frees it.
			doodleSpritesAv = new ThreatsIndicatorController[doodleSprites.Length];
			for (int i = 0; i < doodleSpritesAv.Length; i++)
			{
				doodleSpritesAv[i] = null;
			}
		}

		// ------ Update Insterest Indicators ------ //
		private void UpdateInsterestIndicators()
		{
			RectTransform parentRect = threatsIndicatorSection.GetComponent<RectTransform> ();
			
			foreach (KeyValuePair<Transform, ThreatsIndicatorController> item in interestIndicatorInstancesUsed)
			{
				Transform target = item.Key;
				// Destroyed targets are skipped, but their entries stay in the dictionary until
				// InterestIndicatorRemove is called.
				if (!target)
				{
					continue;
				}
				ThreatsIndicatorController outputController = item.Value;

				// Players for which LoadedAugment returns true with WardrobeAugment and 3 are
				// shown only while threat indicators are on and they are within veil_revealRange
				// of the local player. Their visibility is re-checked on every call, so it follows
				// distance.
				if (outputController.type == InterestIndicatorType.Player && threatsIndicatorPlayerStates.ContainsKey(target))
				{
					BoltEntity targetState = threatsIndicatorPlayerStates[target];

					if (targetState)
					{
						if (Helpers.LoadedAugment(targetState, PlayerUpgradeType.WardrobeAugment, 3))
						{
							if (isShowingThreatsIndicators && Vector3.Distance(targetState.transform.position, _api.localPlayerEntity.transform.position) < _api.augments.wardrobe.veil_revealRange)
							{
								if (!outputController.isShown)
								{
									outputController.Show();
								}
							}
							else
							{
								if (outputController.isShown)
								{
									outputController.Hide();
								}
							}
							
						}
					}
				}

				// focused goes to MoveObjectiveIcon as showDistance, so only doodles outside the
				// focus set fade with distance. Doodles in the focus set turn red and do not fade.
				bool focused = false;
				Color color = outputController.curCol;
				
				Vector3 pos = target.position;
				if (outputController.type == InterestIndicatorType.Doodle)
				{
					pos = target.position;
					if (threatsIndicatorHasFocus.Contains(target))
					{
						color = Color.red;
					}
					focused = !threatsIndicatorHasFocus.Contains(target);
				}
				// Every marker except Recording is lifted to height 18, the same eye height
				// MoveObjectiveIcon uses for its vertical correction; Recording keeps its target's
				// own height.
				if (outputController.type != InterestIndicatorType.Recording)
				{
					pos.y = 18f; // where marker positions on the object
				}

				// Hidden indicators are not moved.
				if (target != null && outputController.isShown)
				{
					MoveObjectiveIcon(outputController.rectTransform, pos, parentRect, focused, color);
				}
			}

			foreach (ThreatsIndicatorController indicatorController in interestIndicatorPool)
			{
				// Each pooled indicator whose iconRenderer colour differs from curCol is set back
				// to curCol.
				if (indicatorController.iconRenderer.color != indicatorController.curCol)
				{
					indicatorController.iconRenderer.color = indicatorController.curCol;
				}
			}
		}
		
		// ------ Show Interests Indicator Section ------ //
		public void ShowInterestsIndicatorSection()
		{
			if (threatsIndicatorSection != null)
			{
				if (threatsIndicatorFadeIEnu != null)
				{
					StopCoroutine(threatsIndicatorFadeIEnu);
				}
				threatsIndicatorFadeIEnu = _FadeSectionEffect(threatsIndicatorSection, fadeInValue: 1);
				StartCoroutine(threatsIndicatorFadeIEnu);
			}
		}
	
		// ------ Hide Interests Indicator Section ------ //
		public void HideInterestsIndicatorSection()
		{
			if (threatsIndicatorSection != null)
			{
				if (threatsIndicatorFadeIEnu != null)
				{
					StopCoroutine(threatsIndicatorFadeIEnu);
				}
				threatsIndicatorFadeIEnu = _FadeSectionEffect(threatsIndicatorSection, 0);
				StartCoroutine(threatsIndicatorFadeIEnu);
			}
		}
		
		// ------ Show / Hide Threats Indicators (for Trap 2) ------ //
		public void ShowThreatsIndicators()
		{
			// UpdateInsterestIndicators reads this flag on every call to decide the range-based
			// visibility of augmented players.
			isShowingThreatsIndicators = true;
			foreach (KeyValuePair<Transform, ThreatsIndicatorController> item in interestIndicatorInstancesUsed)
			{
				Transform target = item.Key;
				ThreatsIndicatorController outputController = item.Value;

				if (outputController)
				{
					// Only Player and Mannequin markers are affected. Each is unlocked before
					// Show, the reverse of the Hide-then-Lock order in HideThreatsIndicators.
					if (outputController.type == InterestIndicatorType.Player ||
					    outputController.type == InterestIndicatorType.Mannequin)
					{
						outputController.Unlock();

						// Targets without a stored entity, such as mannequins, are always shown.
						// Players with the augment are shown only within range.
						if (threatsIndicatorPlayerStates.ContainsKey(target))
						{
							BoltEntity targetState = threatsIndicatorPlayerStates[target];
						
							if (Helpers.LoadedAugment(targetState, PlayerUpgradeType.WardrobeAugment, 3))
							{
								if (Vector3.Distance(targetState.transform.position, _api.localPlayerEntity.transform.position) < _api.augments.wardrobe.veil_revealRange)
								{
									outputController.Show();
								}
							}
							else
							{
								outputController.Show();
							}
						}
						else
						{
							outputController.Show();
						}
					}
				}
			}
		}

		public void HideThreatsIndicators()
		{
			isShowingThreatsIndicators = false;
			foreach (KeyValuePair<Transform, ThreatsIndicatorController> item in interestIndicatorInstancesUsed)
			{
				Transform target = item.Key;
				ThreatsIndicatorController outputController = item.Value;

				if (outputController)
				{
					if (outputController.type == InterestIndicatorType.Player ||
					    outputController.type == InterestIndicatorType.Mannequin)
					{
						// Hide comes before Lock, mirroring Unlock before Show.
						outputController.Hide();
						outputController.Lock();
					}
				}
			}
		}

		// ------ Key Player Indicator Focus------ //
		public void InterestIndicatorFocus(Transform targetTransform)
		{
			// Only tracked targets can be focused, and the focus set holds no duplicates.
			if (interestIndicatorInstancesUsed.ContainsKey(targetTransform) && !threatsIndicatorHasFocus.Contains(targetTransform))
			{
				threatsIndicatorHasFocus.Add(targetTransform);
			}
		}

		public void InterestIndicatorUnfocus(Transform targetTransform)
		{
			if (interestIndicatorInstancesUsed.ContainsKey(targetTransform) && threatsIndicatorHasFocus.Contains(targetTransform))
			{
				threatsIndicatorHasFocus.Remove(targetTransform);
			}
		}

		public void ShowInterestIndicatorsFor(InterestIndicatorType type)
		{
			// The section fade runs only when the section object is inactive, as
			// ClearThreatsIndicatorSection leaves it.
			if (!threatsIndicatorSection.gameObject.activeSelf)
			{
				ShowInterestsIndicatorSection();
			}

			foreach (KeyValuePair<Transform, ThreatsIndicatorController> item in interestIndicatorInstancesUsed)
			{
				Transform target = item.Key;
				ThreatsIndicatorController outputController = item.Value;

				if (outputController && outputController.type == type)
				{
					outputController.Unlock();
					outputController.Show();
				}
			}
		}

		public void HideInterestIndicatorsFor(InterestIndicatorType type)
		{
			foreach (KeyValuePair<Transform, ThreatsIndicatorController> item in interestIndicatorInstancesUsed)
			{
				Transform target = item.Key;
				ThreatsIndicatorController outputController = item.Value;

				if (outputController && outputController.type == type)
				{
					outputController.Hide();
					outputController.Lock();
				}
			}
		}

		// ------ Interest Indicators Usage ------ //
		public void InterestIndicatorAdd(Transform targetTranform, InterestIndicatorType indicatorType)
		{
			// The call does nothing when the pool is empty or the target is already tracked.
			// Otherwise it takes the front pooled indicator.
			if (interestIndicatorPool.Count > 0 && !interestIndicatorInstancesUsed.ContainsKey(targetTranform))
			{
				ThreatsIndicatorController obj = interestIndicatorPool[0];
				interestIndicatorPool.RemoveAt(0);
				interestIndicatorInstancesUsed[targetTranform] = obj;

				// col starts red, so any type not listed below is red too.
				Color col = Color.red;
				Sprite sprite = null;

				switch (indicatorType) {
				case InterestIndicatorType.Monster:
				case InterestIndicatorType.Mannequin:
					col = Color.red;
					break;

				case InterestIndicatorType.Recording:
				case InterestIndicatorType.StephenRec:
				case InterestIndicatorType.KingRewind:
				case InterestIndicatorType.DahliaDeceive:
				case InterestIndicatorType.IvyDrawn:
					col = new Color(0.902f, 1f, 0.631f);
					break;

				case InterestIndicatorType.Doodle:
					col = Color.white;
					// A doodle takes the sprite of the first free slot; if all slots are taken,
					// the sprite stays null.
					for (int i = 0; i < doodleSpritesAv.Length; i++)
					{
						if (doodleSpritesAv[i] == null)
						{
							doodleSpritesAv[i] = obj;
							sprite = doodleSprites[i];
							break;
						}
					}

					break;
				}

				obj.Setup(indicatorType, targetTranform, col, sprite);

				// Only targets tagged Player get an entity stored, which the augment range checks
				// use.
				if (targetTranform.tag == "Player")
				{
					BoltEntity targetEntity = targetTranform.GetComponent<BoltEntity>();
					threatsIndicatorPlayerStates[targetTranform] = targetEntity;
				}
			}
		}

		public void InterestIndicatorRemove(Transform targetTransform)
		{
			if (interestIndicatorInstancesUsed.ContainsKey(targetTransform))
			{
				ThreatsIndicatorController obj = interestIndicatorInstancesUsed[targetTransform];
				// The indicator goes back to the end of the pool hidden and locked, and the loop
				// below frees any doodle slot it held.
				interestIndicatorPool.Add(obj);
				interestIndicatorInstancesUsed.Remove(targetTransform);
				obj.Hide();
				obj.Lock();

				for (int i = 0; i < doodleSpritesAv.Length; i++)
				{
					if (doodleSpritesAv[i] == obj)
					{
						doodleSpritesAv[i] = null;
					}
				}
			}

			// This runs even when the target was not tracked, so a stale entity entry is still
			// dropped.
			if (threatsIndicatorPlayerStates.ContainsKey(targetTransform))
			{
				threatsIndicatorPlayerStates.Remove(targetTransform);
			}
		}
		
		// ***************** Detective Scan ****************** //
		
		// ------ Initialize / Cleanup Detective Scan ------ //
		void SetupDetectiveScan()
		{
			// Every scan panel is hidden at once, and the wrapper is also deactivated.
			if (detectiveScanSection != null)
			{
				detectiveScanSection.alpha = 0f;
				detectiveScanSection.interactable = false;
				detectiveScanSection.blocksRaycasts = false;
			}
			
			if (detectiveScanWrapperSection != null)
			{
				detectiveScanWrapperSection.alpha = 0f;
				detectiveScanWrapperSection.interactable = false;
				detectiveScanWrapperSection.blocksRaycasts = false;
				detectiveScanWrapperSection.gameObject.SetActive (false);
			}
			
			if (detectiveAnalyzingText != null)
			{
				detectiveAnalyzingText.alpha = 0f;
				detectiveAnalyzingText.interactable = false;
				detectiveAnalyzingText.blocksRaycasts = false;
			}
			
			if (detectiveCompleteText != null)
			{
				detectiveCompleteText.alpha = 0f;
				detectiveCompleteText.interactable = false;
				detectiveCompleteText.blocksRaycasts = false;
			}
			
			// Clearing the path forces DetectiveImageSplit to reload the next image, even one with
			// the same path.
			detectiveImagePath = String.Empty;
			 
			if (detectiveScanBar != null)
			{
				detectiveScanBar.fillAmount = 0f;
			}
			detectiveScanState = 0f;
			
			if (detectiveScanFadeIEnu != null)
			{
				StopCoroutine(detectiveScanFadeIEnu);
				detectiveScanFadeIEnu = null;
			}
			
			if (detectiveScanScrambleIEnu != null)
			{
				StopCoroutine(detectiveScanScrambleIEnu);
				detectiveScanScrambleIEnu = null;
			}
			
			if (detectiveScanWrapperFadeIEnu != null)
			{
				StopCoroutine(detectiveScanWrapperFadeIEnu);
				detectiveScanWrapperFadeIEnu = null;
			}
			
			turnOnDetectiveScan = false;
		}
		
		// ------ Show / Hide Detective Scan ------ //
		public void ShowDetectiveScanSection()
		{
			if (detectiveScanSection != null)
			{
				if (detectiveScanFadeIEnu != null)
				{
					StopCoroutine(detectiveScanFadeIEnu);
				}
				detectiveScanFadeIEnu = _FadeSectionEffect(detectiveScanSection, fadeInValue: 1);
				StartCoroutine(detectiveScanFadeIEnu);
			}
		}
		
		public void HideDetectiveScanSection()
		{
			if (detectiveScanSection != null)
			{
				if (detectiveScanFadeIEnu != null)
				{
					StopCoroutine(detectiveScanFadeIEnu);
				}
				detectiveScanFadeIEnu = _FadeSectionEffect(detectiveScanSection, 0);
				StartCoroutine(detectiveScanFadeIEnu);
			}
		}
		
		public void ShowDetectiveScan()
		{
			// This is a request for one update: UpdateDetectiveScanCheck consumes it, so the
			// caller must repeat it on every update to keep the wrapper shown.
			turnOnDetectiveScan = true;
		}
		
		public void HideDetectiveScan()
		{
			if (detectiveScanWrapperSection != null)
			{
				detectiveScanWrapperSection.alpha = 0f;
				detectiveScanWrapperSection.gameObject.SetActive (false);
			}
		}
		
		// ------ Update Detective Scan ------ //
		private void UpdateDetectiveScanCheck()
		{
			// The wrapper also stays visible while the end sequence coroutine field is set.
			// EndImageScramble sets that field and DetectiveScanCleanup clears it.
			if (turnOnDetectiveScan || detectiveScanWrapperFadeIEnu != null)
			{
				if (detectiveScanWrapperSection != null)
				{
					detectiveScanWrapperSection.alpha = 1f;
					detectiveScanWrapperSection.gameObject.SetActive (true);
				}
			}
			else
			{
				HideDetectiveScan();
			}
			
			// The request is cleared each time, so a missed update hides the wrapper on the next
			// call.
			turnOnDetectiveScan = false;
		}

		private void DetectiveImageSplit(String target)
		{
			// The split is skipped for a null or empty path, or for the path already split.
			if (target != null && target != String.Empty && detectiveImagePath != target)
			{
				Sprite sourceImg = Resources.Load<Sprite>(target);
				// If loading fails, the previous path and split stay in place.
				if (sourceImg != null) // make sure the image exists
				{
					detectiveImagePath = target;
					// The image is split into a 4 by 4 grid.
					detectiveSplitImages = new Sprite[16];

					float height = sourceImg.rect.height / 4;
					float width = sourceImg.rect.width / 4;
					Vector2 pivot = 0.5f * Vector2.one; // default value
					Rect newRect;
					Vector2 newOffset = Vector2.zero;
					Vector2 size = new Vector2(width, height);
					for (int i = 0; i < detectiveSplitImages.Length; i++)
					{
						// Column is i / 4 and row is i % 4, so indexes 0 to 3 fill the first
						// column. Example: in a 512 by 512 image each tile is 128, and i = 6
						// starts at (128, 256).
						newOffset.x = width * (i / 4);
						newOffset.y = height * (i % 4);
						newRect = new Rect (newOffset, size);

						Sprite newSprite = Sprite.Create(sourceImg.texture, newRect, pivot);
						detectiveSplitImages [i] = newSprite;
					}
				}
			}
		}
		
		public void SetDetectiveScanValue(float cur, float max)
		{
			// Example: 30 of 120 gives 0.25. A max of 0 gives 0. The ratio is stored unclamped, so
			// a cur above max stores a value above 1.
			if (max != 0f)
			{
				detectiveScanState = cur / max;
			}
			else
			{
				detectiveScanState = 0f;
			}
			
			if (detectiveScanBar != null)
			{
				detectiveScanBar.fillAmount = detectiveScanState;
			}
		}
		
		public void StartImageScramble(String imagePath)
		{
			// A null or empty path does nothing.
			if (imagePath != null && imagePath != String.Empty)
			{	
				if (detectiveAnalyzingText != null)
				{
					detectiveAnalyzingText.alpha = 1f;
				}
				if (detectiveCompleteText != null)
				{
					detectiveCompleteText.alpha = 0f;
				}
				
				DetectiveImageSplit(imagePath);
				
				// The scramble coroutine starts only when none is running; repeat calls only
				// switch texts and re-split the image.
				if (detectiveScanScrambleIEnu == null)
				{
					detectiveScanScrambleIEnu = _StartImageScramble ();
					StartCoroutine (detectiveScanScrambleIEnu);
				}
			}
		}

		public void EndImageScramble()
		{
			// The scramble is stopped and the end sequence is restarted from its beginning.
			if (detectiveScanScrambleIEnu != null)
			{
				StopCoroutine (detectiveScanScrambleIEnu);
				detectiveScanScrambleIEnu = null;
			}
			
			if (detectiveScanWrapperFadeIEnu != null)
			{
				StopCoroutine(detectiveScanWrapperFadeIEnu);
			}
			detectiveScanWrapperFadeIEnu = _EndDetectiveScanSequence ();
			
			StartCoroutine (detectiveScanWrapperFadeIEnu);
		}
		
		// Abrupt Cleanup to be called
		public void DetectiveScanCleanup()
		{
			// Both coroutines are stopped without running the end sequence, and the fields are
			// nulled, so a later StartImageScramble can start a new scramble.
			if (detectiveScanScrambleIEnu != null)
			{
				StopCoroutine (detectiveScanScrambleIEnu);
				detectiveScanScrambleIEnu = null;
			}
			
			if (detectiveScanWrapperFadeIEnu != null)
			{
				StopCoroutine(detectiveScanWrapperFadeIEnu);
				detectiveScanWrapperFadeIEnu = null;
			}
			
			detectiveImagePath = String.Empty;
			detectiveScanState = 0f;
			if (detectiveScanBar != null)
			{
				detectiveScanBar.fillAmount = 0f;
			}
			
			// Each scan image loses its sprite.
			if (detectiveScanImage != null)
			{
				for (int i = 0; i < detectiveScanImage.Length; i++)
				{
					detectiveScanImage [i].sprite = null;
				}
			}
			
			// The array is kept with every entry cleared.
			if (detectiveSplitImages != null)
			{
				for (int i = 0; i < detectiveSplitImages.Length; i++)
				{
					detectiveSplitImages [i] = null;
				}
			}
		}
	}

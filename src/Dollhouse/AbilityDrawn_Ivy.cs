/*
 * Implements a blink to doodles on walls. Each frame, Update looks at every player whose current
 * ability is this one and filters the visible doodles by a screen-proximity check. It stores the
 * doodle nearest the screen centre in focusedDoodle, and CanIUse is true only while that entry
 * exists. While the ability is selected, the controlling client keeps localPlayer.aimedTarget on
 * that doodle. EffectOn casts a ray toward it and moves the owner to a ground point in front of
 * the hit. A 2 s field-of-view pulse then plays on the controlling client before EffectOff.
 */
using Dollhouse.PlayerController;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
	public class AbilityDrawn_Ivy : Ability
	{
		[SerializeField]
		private LayerMask checkMask;

		private IEnumerator localIndicatorIenu;

		private bool localIsTracking;

		[Header("Drawn Specific Variables")]
		[SerializeField]
		private float blinkRange = 180f;

		[SerializeField]
		private float minFoV = 55f;

		[SerializeField]
		private float maxFoV = 70f;

		[SerializeField]
		private float distortSpeed = 5f;

		/// <summary>
		/// Maps each player to their focused doodle. An entry is removed as soon as that player has
		/// no qualifying doodle, so the key's presence is the usability flag.
		/// </summary>
		private Dictionary<BoltEntity, DoodleController> focusedDoodle = new Dictionary<BoltEntity, DoodleController>();

		private void Update()
		{
			if (!_api.levelStarted || _api.exitedLevel)
			{
				return;
			}
			foreach (BoltEntity allPlayerEntity in _api.multiplayer.allPlayerEntities)
			{
				// Players using another ability are skipped, so their entries are left as they
				// were.
				if (this != _api.abilities.GetCurrentAbility(allPlayerEntity))
				{
					continue;
				}
				List<DoodleController> list = new List<DoodleController>();
				HashSet<DoodleController> hashSet = _api.wallAttachments.VisibleDoodles(allPlayerEntity);
				PlayerController.PlayerController playerCon = allPlayerEntity.GetComponent<PlayerController.PlayerController>();
				foreach (DoodleController item in hashSet)
				{
					if (Helpers.VisualProximityCheck(_api.mapgen, playerCon.mainCamera, item.doodleCollider, 0.15f, checkMask))
					{
						list.Add(item);
					}
				}
				if (list.Count > 0)
				{
					// Sorts by 2D viewport distance from (0.5, 0.5), ignoring depth. For example,
					// a doodle at viewport (0.6, 0.5) is 0.1 away and sorts before one at (0.2,
					// 0.5), which is 0.3 away.
					list.Sort(delegate(DoodleController d1, DoodleController d2)
					{
						Vector3 screenCentre = new Vector3(0.5f, 0.5f, 0f);
						Vector3 pos1 = playerCon.mainCamera.WorldToViewportPoint(d1.transform.position);
						pos1.z = 0f;
						Vector3 pos2 = playerCon.mainCamera.WorldToViewportPoint(d2.transform.position);
						pos2.z = 0f;
						return Vector3.Distance(screenCentre, pos1).CompareTo(Vector3.Distance(screenCentre, pos2));
					});
					// Unfocus on the previously focused doodle is called only for the local
					// player's entry before it is replaced.
					if (focusedDoodle.ContainsKey(allPlayerEntity) && allPlayerEntity == _api.localPlayerEntity)
					{
						focusedDoodle[allPlayerEntity].Unfocus();
					}
					focusedDoodle[allPlayerEntity] = list[0];
				}
				else if (focusedDoodle.ContainsKey(allPlayerEntity))
				{
					focusedDoodle.Remove(allPlayerEntity);
				}
			}
		}

		public override void Setup()
		{
			base.Setup();
			focusedDoodle.Clear();
		}

		public override bool CanIUse(BoltEntity playerEntity, Ray ray, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			return focusedDoodle.ContainsKey(playerEntity);
		}

		public override void EffectOn(BoltEntity playerEntity)
		{
			base.EffectOn(playerEntity);
			StartCoroutine(TrackingEffect(playerEntity));
			// The camera pulse starts on every client, but only the owner with a focused doodle
			// actually moves.
			if (!playerEntity.isOwner || !focusedDoodle.ContainsKey(playerEntity))
			{
				return;
			}
			Camera playerCamera = playerEntity.GetComponentInChildren<Camera>(includeInactive: true);
			// The ray runs from the camera toward localPlayer.aimedTarget, which
			// LocalPositionTracking keeps on the focused doodle, and reaches at most blinkRange
			// units.
			Vector3 aimDirection = _api.localPlayer.aimedTarget.position - playerCamera.transform.position;
			Ray ray = new Ray(playerCamera.transform.position, aimDirection);
			if (Physics.Raycast(ray, out var hitInfo, blinkRange))
			{
				// The landing point is 6 units back along the camera's forward from the hit,
				// flattened to y = 0. For example, a hit at (10, 2, 20) with forward (0, 0, 1)
				// lands at (10, 0, 14).
				Vector3 landing = hitInfo.point - playerCamera.transform.forward * 6f;
				landing.y = 0f;
				Mapgen.MapNode landingNode = _api.mapgen.GetMapNode(landing);
				// If the landing node is unvisited (impassable), fall back to the centre of the doodle's own map
				// node.
				if (landingNode != null && landingNode.type == Mapgen.NodeType.Impassable)
				{
					Mapgen.MapNode doodleNode = _api.mapgen.GetMapNode(focusedDoodle[playerEntity].transform.position);
					landing = _api.mapgen.MapSpaceToWorldSpace(doodleNode);
					landing.y = 0f;
				}
				playerEntity.transform.position = landing;
			}
			// Deselect runs whether or not the ray hit. It clears aimedTarget and stops the
			// tracking coroutine on the controlling client.
			Deselect(playerEntity);
		}

		public override void Select(BoltEntity playerEntity)
		{
			base.Select(playerEntity);
			if (playerEntity.hasControl)
			{
				if (localIndicatorIenu != null)
				{
					StopCoroutine(localIndicatorIenu);
				}
				localIndicatorIenu = LocalPositionTracking(playerEntity);
				StartCoroutine(localIndicatorIenu);
			}
		}

		public override void Deselect(BoltEntity playerEntity)
		{
			base.Deselect(playerEntity);
			if (playerEntity.hasControl)
			{
				_api.localPlayer.aimedTarget = null;
				localIsTracking = false;
				if (localIndicatorIenu != null)
				{
					StopCoroutine(localIndicatorIenu);
				}
			}
		}

		private IEnumerator LocalPositionTracking(BoltEntity playerEntity)
		{
			bool isShowing = false;
			localIsTracking = true;
			while (localIsTracking)
			{
				if (_api.exitedLevel)
				{
					Deselect(playerEntity);
					yield break;
				}
				if (focusedDoodle.ContainsKey(playerEntity))
				{
					// aimedTarget is reassigned whenever it differs from the focused doodle, so a
					// focus change made in Update is picked up on the next frame.
					if (!isShowing || _api.localPlayer.aimedTarget != focusedDoodle[playerEntity].transform)
					{
						isShowing = true;
						_api.localPlayer.aimedTarget = focusedDoodle[playerEntity].transform;
					}
				}
				else if (isShowing)
				{
					isShowing = false;
					_api.localPlayer.aimedTarget = null;
				}
				yield return new WaitForEndOfFrame();
			}
		}

		private IEnumerator TrackingEffect(BoltEntity playerEntity)
		{
			Camera playerCam = null;
			float defaultFoV = 60f;
			// Only the controlling client reaches the EffectOff at the end; other clients leave
			// here.
			if (!playerEntity.hasControl)
			{
				yield break;
			}
			playerCam = _api.localPlayer.playerCam;
			defaultFoV = playerCam.fieldOfView;
			float startTime = BoltNetwork.ServerTime;
			// Applies the same 2 s pulse: widen toward maxFoV until 0.4 s, narrow toward minFoV
			// until 0.8 s, then ease back to the captured FoV.
			while (BoltNetwork.ServerTime - startTime < 2f)
			{
				float elapsed = BoltNetwork.ServerTime - startTime;
				if (elapsed < 0.4f && playerCam.fieldOfView < maxFoV)
				{
					playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, maxFoV, Time.deltaTime * distortSpeed);
				}
				else if (elapsed >= 0.4f && elapsed < 0.8f)
				{
					playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, minFoV, Time.deltaTime * distortSpeed);
				}
				else if (elapsed >= 0.8f)
				{
					playerCam.fieldOfView = Mathf.Lerp(playerCam.fieldOfView, defaultFoV, Time.deltaTime * distortSpeed);
				}
				yield return new WaitForEndOfFrame();
			}
			EffectOff(playerEntity);
		}
	}
}

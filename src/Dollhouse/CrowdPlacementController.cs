/*
 * Builds and animates a crowd of mannequins inside this object's box collider. `SpawnTargets`
 * clears the existing children and lays out randomly chosen prefabs in staggered rows, and
 * `AssignAnimators` gives each child a random animator from the male or female list based on its
 * name. At `Start`, each existing child gets a random animation index, a
 * `MannequinStaticController` that hides it, and its own head light instance, stored in arrays by
 * child position. After `StartFlashing`, `Update` picks a random child whose light is off every
 * 0.25–0.5 seconds and runs a coroutine that briefly shows it under a light flash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.AI;
using Dollhouse.PlayerController;

namespace Dollhouse {

	[RequireComponent(typeof(BoxCollider))]
	public class CrowdPlacementController : MonoBehaviour {

		[SerializeField]
		List<GameObject> prefabList;
		[SerializeField]
		List<RuntimeAnimatorController> maleAnimators;
		[SerializeField]
		List<RuntimeAnimatorController> femaleAnimators;

		/// <summary>
		/// `faders`, `ienu` and `headLights` are parallel: index i in each refers to the ith child
		/// at `Start`.
		/// </summary>
		List<MannequinStaticController> faders = new List<MannequinStaticController>();
	
		[SerializeField, Range(10, 150)]
		int totalSpawned = 10;
		[SerializeField, Range(4, 25.6f)]
		float maxCloseness = 12.8f;

		[SerializeField]
		float prefabSize = 2f;

		IEnumerator[] ienu;

		[SerializeField]
		GameObject lightPrefab;

		HeadLightController[] headLights;

		float lastFlashTime = -1f;
		float nextFlashWaitDuration = 0.25f;

		[SerializeField]
		bool reverseDirection;

		bool canDoFlash;

		void Start() {
			// With no children there is nothing to fade or light, so the arrays are left
			// unallocated.
			if (transform.childCount == 0) {
				return;
			}
			ienu = new IEnumerator[transform.childCount];
			headLights = new HeadLightController[transform.childCount];
			for (int i = 0; i < transform.childCount; i++) {

				GameObject child = transform.GetChild(i).gameObject;

				Animator childAnim = child.GetComponentInChildren<Animator>();
				// The integer `Random.Range` excludes its upper bound, so the index is 0 to 8.
				childAnim.SetInteger("index", Random.Range(0, 9));			
				MannequinStaticController fader = child.AddComponent<MannequinStaticController>();
				faders.Add(fader);
				ienu[i] = null;
				fader.Hide(0.25f);


				GameObject go = Instantiate<GameObject>(lightPrefab);
				go.transform.SetParent(child.transform);
				HeadLightController hlc = go.GetComponent<HeadLightController>();
				headLights[i] = hlc;
			}
		}

		void Update() {
			if (!canDoFlash) {
				return;
			}

			if (Time.time - lastFlashTime > nextFlashWaitDuration) {
				List<int> lightsLeft = new List<int>();
				for (int i = 0; i < faders.Count; i++) {
					// Only children whose light is off are candidates; if every light is on,
					// `lastFlashTime` is left unchanged and the search repeats on the next frame.
					if (!headLights[i].isOn) {
						lightsLeft.Add(i);
					}
				}

				if (lightsLeft.Count == 0) {
					return;
				}

				int index = lightsLeft[Random.Range(0, lightsLeft.Count)];
				MannequinStaticController fader = faders[index];
				// A flash still running for this child is stopped before a new one starts, so two
				// coroutines never drive the same fader.
				if (ienu[index] != null) {
					StopCoroutine(ienu[index]);
				}
				ienu[index] = DoFlashAnim(index);
				StartCoroutine(ienu[index]);
				lastFlashTime = Time.time;
				nextFlashWaitDuration = Random.Range(0.25f, 0.5f);
			}
		}

		IEnumerator DoFlashAnim(int i) {
		
			MannequinStaticController fader = faders[i];
			fader.SetHeadLook(true);
			yield return new WaitForSeconds(0.1f);
			
			fader.Show(0.05f);

			// The light is placed 4 units in front of the figure and 18 above it.
			Vector3 flashPos = fader.transform.position + fader.transform.forward * 4f + Vector3.up * 18f;
			headLights[i].transform.position = flashPos;
			headLights[i].DoFlash();
			yield return new WaitForSeconds(0.1f);
			
			fader.Hide(0.5f);
			
			yield return new WaitForSeconds(1f);
			fader.SetHeadLook(false);
		}


		public void StartFlashing() {
			canDoFlash = true;
		}

		public void StopFlashing() {
			canDoFlash = false;
		}


		public void SpawnTargets() {
			if (prefabList == null || prefabList.Count == 0) {
				Debug.LogWarning("No Prefabs");
				return;
			}

			// Children are copied to a list first, because destroying them while indexing
			// `transform` would shift the remaining children.
			if (transform.childCount > 0) {
				List<GameObject> goList = new List<GameObject>();
				for (int i = 0; i < transform.childCount; i++) {
					goList.Add(transform.GetChild(i).gameObject);
				}
				foreach (GameObject go in goList) {
					DestroyImmediate(go);
				}
			}

			Collider c = GetComponent<Collider>();

			Vector3 ext = c.bounds.extents;
			// Shrinking the extents by `prefabSize` insets the first row and column from the box
			// edges.
			ext -= (Vector3.one * prefabSize);

			int rot = 0;
			int column = 0;
			int spawn = 0;
			while (spawn < totalSpawned) {


				float offset = 0f;
				// Odd rows shift by half the spacing, giving a staggered layout; with
				// `maxCloseness` 12.8 the shift is 6.4.
				if (rot % 2 == 1) {
					offset = maxCloseness / 2f;
				}

				// Each position is jittered by up to `prefabSize`/8, which is ±0.25 for a size of
				// 2.
				float randomOffset = prefabSize / 8f;

				float adjustedX = c.bounds.center.x - ext.x + column * maxCloseness + offset + Random.Range(-randomOffset, randomOffset);
				float adjustedZ = c.bounds.center.z - ext.z + rot * maxCloseness + Random.Range(-randomOffset, randomOffset);
				if (reverseDirection) {
					// With `reverseDirection`, rows start at the far z edge and step toward the
					// near one.
					adjustedZ = c.bounds.center.z + ext.z - rot * maxCloseness + Random.Range(-randomOffset, randomOffset);
				}
				Vector3 pos = new Vector3(adjustedX, 0, adjustedZ);

				// The skip chance grows by 0.15 per row: row 0 is never skipped, row 2 about 30%
				// of the time, and from row 7 on (1.05 > any roll) always.
				bool skipSpawn = (rot * 0.15f) > Random.Range(0f, 1f);

				if (!skipSpawn) {
					int index = Random.Range(0, prefabList.Count);
					GameObject prefab = prefabList[index];
					// The yaw spread widens with the row, ±8° on row 0 and ±24° on row 2; about
					// one in five figures instead gets any yaw within ±30°.
					Quaternion rGoal = Quaternion.Euler(0, (1 + rot) * Random.Range(-8f, 8f), 0);

					if (Random.Range(0f, 1f) > 0.8f) {
						rGoal = Quaternion.Euler(0, Random.Range(-30f, 30f), 0);
					}

					GameObject pInst = Instantiate<GameObject>(prefab, pos, transform.rotation * rGoal);
					pInst.transform.SetParent(transform);
					pInst.name = prefab.name + " (" + spawn + ")";

					// Names containing "woman" get a height change of -0.25 to +0.05, others -0.05
					// to +0.35.
					if (prefab.name.Contains("woman")) {
						pInst.transform.localScale += Vector3.up * Random.Range(-0.25f, 0.05f);
					} else {
						pInst.transform.localScale += Vector3.up * Random.Range(-0.05f, 0.35f);
					}
					spawn++;
				}

				column++;

				float distance = column * maxCloseness;
				// Each row is allowed 2×`prefabSize` less width than the one before it, so rows
				// get shorter as they go deeper.
				if (distance > (c.bounds.size.x - prefabSize * rot * 2)) {
					column = 0;
					rot++;
				}

				float depth = rot * maxCloseness;
				// When the next row would pass the box depth, spawning stops with fewer than
				// `totalSpawned` placed.
				if (depth > c.bounds.size.z - prefabSize) {
					Debug.Log("Can only spawn " + (spawn + 1) + " elements in current bounds");
					return;
				}

			}
		}

		public void AssignAnimators() {


			if (maleAnimators.Count == 0 || femaleAnimators.Count == 0) {
				Debug.LogWarning("Need to populate animator source lists");
				return;
			}

			if (transform.childCount == 0) {
				return;
			}

			for (int i = 0; i < transform.childCount; i++) {
				GameObject child = transform.GetChild(i).gameObject;
				Animator childAnim = child.GetComponentInChildren<Animator>();
				// The same name test as in `SpawnTargets` works here because spawned names begin
				// with the prefab name.
				if (child.name.Contains("woman")) {
					childAnim.runtimeAnimatorController = femaleAnimators[Random.Range(0, femaleAnimators.Count)];
				} else {
					childAnim.runtimeAnimatorController = maleAnimators[Random.Range(0, maleAnimators.Count)];
				}
			}

		}

	}
}

/*
 * Places a doll prefab for the current monster scare type under this object and removes it again.
 * DelayedSetup loads "Dolls/Dolls-" plus the type name asynchronously from Resources, polling each
 * frame, and stops if the result is not a GameObject. It then instantiates the doll at this
 * transform's pose and parents it here. CleanUp destroys that instance and clears doneSetup.
 */
using UnityEngine;
using System.Collections;
using Dollhouse.AI;

namespace Dollhouse {
	public class TransitionalRoomDollPlacementController : MonoBehaviour {

		bool doneSetup = false;
		GameObject prefabInstance;

		public void Setup() {
		}

		IEnumerator DelayedSetup() {
			DollhouseAPI _api = Singleton<DollhouseAPI>.Instance;
			MonsterScareType curDollType = _api.swarmManager.curMonsterScareType;
			string dollStraing = curDollType.ToString();
			if (curDollType == MonsterScareType.Bullet) dollStraing = "Faith"; // not a legacy reference, it really is Bullet and Faith!
			ResourceRequest dollPrefabOp = Resources.LoadAsync("Dolls/Dolls-" + dollStraing);
			while (!dollPrefabOp.isDone) {
				yield return new WaitForEndOfFrame();
			}
			GameObject dollPrefab = dollPrefabOp.asset as GameObject;
			if (dollPrefab == null) {
				yield break;
			}

			prefabInstance = Instantiate(dollPrefab, transform.position, transform.rotation);
			prefabInstance.transform.SetParent(transform);
			doneSetup = true;
		}

		public void CleanUp() {
			Destroy(prefabInstance);
			doneSetup = false;
		}
	}
}

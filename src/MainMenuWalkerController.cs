/*
 * Spawns decorative walkers on a left and a right lane of the main menu, each lane waiting a
 * random pause, picking a prefab by weighted random choice, and destroying the instance once it is
 * farther from the lane start than that lane's start-to-end distance. Start turns the weights into
 * cumulative ratios and measures both lanes; SetupMainMenuWalker then clears old walkers, resets
 * timers and loads prefabs, after which Update drives both lanes each frame. CleanupAll destroys
 * current walkers and drops the cached prefab references.
 */
using UnityEngine;

public class MainMenuWalkerController : MonoBehaviour
{
	private float leftTimer;
	private float rightTimer;
	private int leftTarget;
	private int rightTarget;

	[SerializeField]
	private Transform wrapper;
	[SerializeField]
	private Transform leftStart;
	[SerializeField]
	private Transform leftEnd;
	[SerializeField]
	private Transform rightStart;
	[SerializeField]
	private Transform rightEnd;
	private float leftWalkDistance;
	private float rightWalkDistance;

	[SerializeField]
	private Vector2 pauseDuration = new Vector2(0.0f, 10.0f);

	[System.Serializable]
	public class MainMenuWalker {
		public string prefab;
		[HideInInspector]
		public GameObject obj;
		public float weight;
		[HideInInspector]
		public float ratio;
	}
	[SerializeField]
	private MainMenuWalker[] walkingObjectData;
	private float waitTotal;

	private GameObject leftWalker;
	private GameObject rightWalker;

	void Start()
	{
		waitTotal = 0.0f;
		// Cumulative sum then normalise: weights 1 and 3 give ratios 1 and 4, then 0.25 and 1.0
		// after dividing by the total of 4.
		for (int i = 0; i < walkingObjectData.Length; i++) {
			waitTotal += walkingObjectData[i].weight;
			walkingObjectData[i].ratio = waitTotal;
		}
		for (int i = 0; i < walkingObjectData.Length; i++) {
			walkingObjectData[i].ratio /= waitTotal;
		}
		
		leftWalkDistance = Vector3.Distance(leftStart.localPosition, leftEnd.localPosition);
		rightWalkDistance = Vector3.Distance(rightStart.localPosition, rightEnd.localPosition);
	}

	public void SetupMainMenuWalker() {
		if (leftWalker != null) {
			GameObject.Destroy (leftWalker);
			leftWalker = null;
		}
		if (rightWalker != null) {
			GameObject.Destroy (rightWalker);
			rightWalker = null;
		}

		leftTarget = -1;
		rightTarget = -1;
		// Timers hold absolute times: now plus a random pause between pauseDuration.x and
		// pauseDuration.y seconds.
		leftTimer = Time.time + UnityEngine.Random.Range (pauseDuration.x, pauseDuration.y);
		rightTimer = Time.time + UnityEngine.Random.Range (pauseDuration.x, pauseDuration.y);

		for (int i = 0; i < walkingObjectData.Length; i++) {
			walkingObjectData [i].obj = Resources.Load<GameObject> (walkingObjectData[i].prefab);
		}
	}
		
	void Update()
	{
		if (leftWalker != null) {
			// This code never moves the walker; it only measures how far it has got from the lane
			// start.
			float dist = Vector3.Distance (leftStart.localPosition, leftWalker.transform.localPosition);
			if (dist > leftWalkDistance) {
				GameObject.Destroy (leftWalker);
				leftTarget = -1;
				leftTimer = Time.time + UnityEngine.Random.Range (pauseDuration.x, pauseDuration.y);
			}
		} else if (leftTimer < Time.time) {
			leftTarget = NextWalkerTarget();
			if (leftTarget >= 0) {
				leftWalker = NextWalkerObject (leftTarget, leftStart);
			}
		}

		if (rightWalker != null) {
			float dist = Vector3.Distance (rightStart.localPosition, rightWalker.transform.localPosition);
			if (dist > rightWalkDistance) {
				GameObject.Destroy (rightWalker);
				rightTarget = -1;
				rightTimer = Time.time + UnityEngine.Random.Range (pauseDuration.x, pauseDuration.y);
			}
		} else if (rightTimer < Time.time) {
			rightTarget = NextWalkerTarget();
			if (rightTarget >= 0) {
				rightWalker = NextWalkerObject (rightTarget, rightStart);
			}
		}
	}

	private int NextWalkerTarget() {
		int newTarget;
		float compare;

		newTarget = -1;
		compare = UnityEngine.Random.value;
		for (int i = 0; i < walkingObjectData.Length; i++) {
			// The first entry whose cumulative ratio reaches the random value wins; with ratios
			// 0.25 and 1.0, a value of 0.6 selects index 1.
			if (compare <= walkingObjectData [i].ratio) {
				newTarget = i;
				break;
			}
		}
		// Rejects an index already held by either lane, so the same entry is not spawned on both
		// lanes at once.
		if (newTarget == leftTarget || newTarget == rightTarget) {
			newTarget = -1;
		}

		return newTarget;
	}

	private GameObject NextWalkerObject(int target, Transform start) {
		GameObject obj = null;

		if (target >= 0) {
			// Loads the prefab here if SetupMainMenuWalker did not cache it.
			if (target < walkingObjectData.Length && walkingObjectData[target].obj == null) {
				walkingObjectData [target].obj = Resources.Load<GameObject> (walkingObjectData [target].prefab);
			}
			if (walkingObjectData [target].obj != null) {
				obj = Instantiate (walkingObjectData [target].obj);
				obj.transform.SetParent (wrapper);
				// Placed under wrapper at the lane start's local position and rotation, matching
				// the space the distance checks in Update use.
				obj.transform.localPosition = start.localPosition;
				obj.transform.localEulerAngles = start.localEulerAngles;
			}
		}

		return obj;
	}

	public void CleanupAll() {		
		if (leftWalker != null) {
			GameObject.Destroy (leftWalker);
		}
		if (rightWalker != null) {
			GameObject.Destroy (rightWalker);
		}

		// Drops cached prefab references, so the next setup loads them again.
		for (int i = 0; i < walkingObjectData.Length; i++) {
			walkingObjectData [i].obj = null;
		}
	}
}

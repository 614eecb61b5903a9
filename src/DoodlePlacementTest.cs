/*
 * Each frame, casts a ray from the camera through the mouse. When Action is released while the ray
 * hits a layer-13 object within 2 units, it clamps the hit point so the doodle fits inside the hit
 * collider's bounds. It then tilts the doodle to match the viewing angle and instantiates the
 * prefab there.
 */
using UnityEngine;

public class DoodlePlacementTest : MonoBehaviour {

	public GameObject doodle;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		RaycastHit hit;
		Ray raycast = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);

		if (Physics.Raycast (raycast, out hit, 2f)) {

			//raycast rotation angle test
			if (Input.GetButtonUp ("Action") && hit.transform.gameObject.layer == 13) {

				//two vectors
				float angle = Vector3.Angle (raycast.direction, hit.normal);
				// The sign of the cross product's Y tells which side of the normal the ray came
				// from and sets the tilt direction.
				Vector3 rotateOffset = Vector3.Cross (raycast.direction, hit.normal);
				float direction = rotateOffset.y > 0 ? -1f : 1f;
				// A head-on hit (angle 180) gives tilt 0. At angle 150, tilt is ±30/180 ≈ 0.167,
				// which becomes about 6.7° after the ×40 below.
				float tilt = (180f - angle) * direction / 180f;

				var hitBounds = hit.collider.bounds.extents;

				var hitPoint = hit.point;

				// The doodle's half-size is taken as its local scale divided by 1.5.
				Vector3 doodleExtents = doodle.transform.localScale / 1.5f;

				//correct the placement on wall bounds. - x
				if (hitBounds.x > 0.001f) {
					// Clamps the doodle inside the bounds measured around the hit transform's
					// position. For example, position x 0, extent 2, doodle extent 0.5 and hit x
					// 1.8 give 2.3 > 2, so x becomes 1.5.
					if ((hit.point.x + doodleExtents.x) > (hit.transform.position.x + hitBounds.x)) {
						hitPoint.x = (hit.transform.position.x + hitBounds.x) - doodleExtents.x;
					} else if((hit.point.x - doodleExtents.x) < (hit.transform.position.x - hitBounds.x)) {
						hitPoint.x = (hit.transform.position.x - hitBounds.x) + doodleExtents.x;
					}
				}

				//correct the placement on wall bounds. - y
				if ((hit.point.y + doodleExtents.y) > (hit.transform.position.y + hitBounds.y)) {
					// Y is always clamped. X and Z are skipped when the bounds extent on that axis
					// is 0.001 or less.
					hitPoint.y = (hit.transform.position.y + hitBounds.y) - doodleExtents.y;
				} else if((hit.point.y - doodleExtents.y) < (hit.transform.position.y - hitBounds.y)) {
					hitPoint.y = (hit.transform.position.y - hitBounds.y) + doodleExtents.y;
				}

				//correct the placement on wall bounds. - z
				if (hitBounds.z > 0.001f) {
					if ((hit.point.z + doodleExtents.z) > (hit.transform.position.z + hitBounds.z)) {
						hitPoint.z = (hit.transform.position.z + hitBounds.z) - doodleExtents.z;
					} else if((hit.point.z - doodleExtents.z) < (hit.transform.position.z - hitBounds.z)) {
						hitPoint.z = (hit.transform.position.z - hitBounds.z) + doodleExtents.z;
					}
				}

				// LookRotation(-normal) faces the doodle into the surface, then it is rolled about
				// the normal by tilt × 40 degrees.
				var rotation = Quaternion.AngleAxis (tilt * 40f, -hit.normal) * Quaternion.LookRotation (-hit.normal);
				Instantiate (doodle, hitPoint, rotation);
			}
		}
	}


}

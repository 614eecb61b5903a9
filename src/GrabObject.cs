/*
 * Lets the player grab a physics object at the centre of the screen with the left mouse button and
 * drag it with a spring. On a click on a suitable body within interactiveRange, Update places a
 * kinematic dragger body at the hit point, connects it to the target with a SpringJoint and starts
 * GrabIt. While the button is held, GrabIt keeps the dragger at the original grab distance along
 * the centre ray. It raises the body's drag for the duration and restores it on every exit path. A
 * quick click without mouse movement pushes the body instead.
 */
using UnityEngine;
using System.Collections;

public class GrabObject : MonoBehaviour
{
	public float spring = 80f;
	public float damper = 5f;
	public float drag = 10f;
	public float angularDrag = 5f;
	public float distance = 0.2f;
	public float pushForce = 0.2f;
	public float breakForce = 5f;
	public float interactiveRange = 1f;
	public float springMaxLength = 3.5f;
	public bool attachToCenterOfMass;
	public float targetMinAlpha = 0.1f;
	public float targetMaxAlpha = 0.5f;
	
	public Texture2D targetMark;
	
	SpringJoint springJoint;
	GameObject player;

	Camera mainCamera;
	Vector3 screenCenter;
	
	void Awake ()
	{
	}

	void Update ()
	{
		mainCamera = FindCamera();
		// Screen.width and Screen.height are ints, so the centre uses integer division; a width of
		// 1921 gives 960.
		screenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0);

		RaycastHit hit;
		// The ray reaches 99 units, but anything beyond interactiveRange is rejected on the next
		// check.
		if (!Physics.Raycast(mainCamera.ScreenPointToRay(screenCenter), out hit, 99f))
			return;

		if (hit.distance > interactiveRange)
			return;
		
		// Only non-kinematic rigidbodies on layer 10 can be grabbed.
		if (!hit.rigidbody || hit.rigidbody.isKinematic
		    || hit.rigidbody.gameObject.layer != 10) //fix Clipping issue
			return;
		
		if (!Input.GetMouseButtonDown(0))
			return;

		// The dragger is created once under this transform and reused for later grabs; it is
		// destroyed only when its joint breaks.
		if (!springJoint)
		{
			GameObject go = new GameObject("Rigidbody dragger");
			go.AddComponent<Rigidbody>();
			springJoint = go.AddComponent<SpringJoint>();
			go.GetComponent<Rigidbody>().isKinematic = true;
			go.transform.parent = transform;
		}
		
		springJoint.transform.position = hit.point;
		
		if (attachToCenterOfMass)
		{
			Vector3 anchor = transform.TransformDirection(hit.rigidbody.centerOfMass) + hit.rigidbody.transform.position;
			anchor = springJoint.transform.InverseTransformPoint(anchor);
			springJoint.anchor = anchor;
		}
		else
		{
			springJoint.anchor = Vector3.zero;
		}
		
		// Heavier bodies get a weaker spring. Mass 1 gives 80 / 0.5 = 160, mass 4 gives 80 / 1 =
		// 80, and mass 16 gives 80 / 2 = 40.
		springJoint.spring = spring / (Mathf.Sqrt(hit.rigidbody.mass) / 2); // smooth object control
		springJoint.damper = damper;
		springJoint.maxDistance = distance;
		springJoint.connectedBody = hit.rigidbody;
		springJoint.breakForce = breakForce; // 断裂
		
		hit.collider.SendMessage("Grabbed", null, SendMessageOptions.DontRequireReceiver); //TriggerEvent
		// Passes the hit distance so that the dragger keeps that distance from the camera while
		// the object is dragged.
		StartCoroutine(GrabIt(hit.distance, hit.point, mainCamera.ScreenPointToRay(screenCenter).direction));
	}

	IEnumerator GrabIt(float distance, Vector3 hitpoint, Vector3 dir)
	{
		float startTime = Time.time; 
		Vector3 mousePos = Input.mousePosition;
	    
		if (springJoint.connectedBody == null)
			yield return null;
		
		// The body and the dragger are saved in locals so that drag can be restored and the
		// dragger destroyed even after a broken joint has become null.
		float oldDrag = springJoint.connectedBody.drag;
		float oldAngularDrag = springJoint.connectedBody.angularDrag;
		Rigidbody body = springJoint.connectedBody;
		GameObject dragger = springJoint.gameObject;
		springJoint.connectedBody.drag = drag;
		springJoint.connectedBody.angularDrag = angularDrag;

		Camera mainCamera = FindCamera();

		while (springJoint && Input.GetMouseButton(0))
		{
			// condition to break
			Vector3 objectPosition = springJoint.connectedBody.transform.position;
			float dist = Vector3.Distance(transform.position, objectPosition);
			// Measured from this object's position, not the camera's. Going past springMaxLength
			// drops the grab and restores the body's drag.
			if (dist > springMaxLength) 
			{
			    Debug.Log("broke: " + dist);
			    springJoint.connectedBody.drag = oldDrag;
			    springJoint.connectedBody.angularDrag = oldAngularDrag;
			    springJoint.connectedBody = null;
			    yield break;
			}

			Ray ray = mainCamera.ScreenPointToRay(screenCenter);
			// Moves only the kinematic dragger; the spring pulls the connected body after it.
			springJoint.transform.position = ray.GetPoint(distance);
			yield return null;
		}
		
		// The joint is destroyed when its break force is exceeded; release the body and the dragger.
		if (!springJoint)
		{
			// Reached when the joint was destroyed by exceeding breakForce. Clearing the dragger
			// makes the next click build a fresh one.
			if (body)
			{
				body.drag = oldDrag;
				body.angularDrag = oldAngularDrag;
			}
			Destroy(dragger);
			yield break;
		}
		
		// if bolted (clicked on the same place)
		if (Mathf.Abs(mousePos.x - Input.mousePosition.x) <= 2)
		{
			if (Mathf.Abs(mousePos.y - Input.mousePosition.y) <= 2)
			{
				// A push needs the mouse within 2 pixels on both axes and the button held for less
				// than 0.2 s. The impulse acts along the horizontal look direction at the original
				// hit point.
				if ((Time.time - startTime < 0.2f) && springJoint.connectedBody)
				{
					dir.y = 0; //constrain y to avoid jump in the air
					dir.Normalize();
					springJoint.connectedBody.AddForceAtPosition(dir * pushForce, hitpoint, ForceMode.Impulse);
				}
			}
		}
		
		// Normal release: restores the saved drag values and disconnects the body, keeping the
		// dragger for reuse.
		if (springJoint.connectedBody)
		{
			springJoint.connectedBody.drag = oldDrag;
			springJoint.connectedBody.angularDrag = oldAngularDrag;
			springJoint.connectedBody = null;
		}
	}
	
	/// <summary>
	/// Returns the cached camera once Update has stored one, otherwise Camera.main.
	/// </summary>
	protected Camera FindCamera()
	{
		if (mainCamera)
			return mainCamera;
		else
			return Camera.main;
	}
	
	void OnGUI()
	{
	}
}

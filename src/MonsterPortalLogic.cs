/*
 * When a collider on layer 12 enters this portal from its front side, the first child of that
 * collider's parent is moved 1.5 units in front of the exit portal, keeping its height, and both
 * portals are destroyed.
 */
using UnityEngine;
using Dollhouse.AI;

public class MonsterPortalLogic : MonoBehaviour 
{
	[HideInInspector]
	public GameObject entrancePortal;
	
	public GameObject exitPortal;

	public GameObject theDoor;

	[HideInInspector]
	public Camera playerCam;

	void Start ()
	{
		entrancePortal = gameObject;
	}

	void Update () 
	{
	}
	
	void OnTriggerEnter(Collider col)
	{
		if(col.gameObject.layer == 12)
		{
			// Fix Position

			bool bFront = Vector3.Dot(Vector3.forward, transform.InverseTransformPoint(col.transform.position)) > 0;
			if(bFront == true)
			{
			        col.transform.parent.GetChild(0).transform.position = new Vector3( (exitPortal.transform.position + (exitPortal.transform.forward * 1.5f)).x, col.transform.parent.GetChild(0).transform.position.y, (exitPortal.transform.position + (exitPortal.transform.forward * 1.5f)).z );

					Destroy(exitPortal);
					Destroy(gameObject);
			}
		}
	}
}

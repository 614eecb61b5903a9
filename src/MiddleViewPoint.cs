using UnityEngine;

/// <summary>
/// Carries no behaviour; the component only marks its GameObject.
/// </summary>
public class MiddleViewPoint : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}

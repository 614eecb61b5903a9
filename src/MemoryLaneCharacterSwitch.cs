/*
 * Keeps one memory lane character model visible at a time. SwtichTo hides the current transform
 * and shows the one matching the requested type, while type and curChar record what is showing.
 */
using UnityEngine;

public class MemoryLaneCharacterSwitch : MonoBehaviour
{
    [SerializeField]
    Transform aliceTransform;
    [SerializeField]
    Transform dahliaTransform;
    [SerializeField]
    Transform evelynTransform;
    [SerializeField]
    Transform ivyTransform;
    [SerializeField]
    Transform katherineTranform;

    [SerializeField]
    Transform curChar;
    [SerializeField]
    Dollhouse.KillableCharType type;

    void Start () {
        
    }
	
    void Update () {
		
	}

    public void SwtichTo(Dollhouse.KillableCharType charType)
    {
        Debug.Log("Called Switch To");

        // Repeats of the current type return early; type and curChar are serialized, so their
        // inspector values must match the model shown at start.
        if (type == charType)
            return;

        type = charType;
        curChar.gameObject.SetActive (false);

        // A type with no case here leaves curChar unchanged, so the old model is hidden and shown
        // again.
        switch (charType) 
        {
            case Dollhouse.KillableCharType.Alice:
                curChar = aliceTransform;
                break;
            case Dollhouse.KillableCharType.Dahlia:
                curChar = dahliaTransform;
                break;
            case Dollhouse.KillableCharType.Evelyn:
                curChar = evelynTransform;
                break;
            case Dollhouse.KillableCharType.Ivy:
                curChar = ivyTransform;
                break;
            case Dollhouse.KillableCharType.Katherine:
                curChar = katherineTranform;
                break;
        }

        curChar.gameObject.SetActive (true);
    }
}

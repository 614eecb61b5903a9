/*
 * Shows the model of the character vanquished last: at Start it reads the final entry of
 * progressData.vanquishedCharacters and activates the matching one of six transforms.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Dollhouse;

public class ShowLastVanquishedCharacter : MonoBehaviour 
{
    [SerializeField]
    Transform alice;
    [SerializeField]
    Transform dahlia;
    [SerializeField]
    Transform evelyn;
    [SerializeField]
    Transform ivy;
    [SerializeField]
    Transform katherine;
    [SerializeField]
    Transform vesper;

    void Start () 
    {
        List<KillableCharType> chars = DollhouseAPI.Instance.progressData.vanquishedCharacters;
        // An empty list makes the index -1 and throws ArgumentOutOfRangeException, so at least one
        // vanquished character must be recorded before Start.
        KillableCharType lastVanquished = chars[ chars.Count - 1 ];

        // This only activates a model; the others are never hidden here, and a type with no case
        // activates nothing.
        switch ( lastVanquished )
        {
            case KillableCharType.Alice:
            {
                alice.gameObject.SetActive( true );
                break;
            }

            case KillableCharType.Dahlia:
            {
                dahlia.gameObject.SetActive( true );
                break;
            }

            case KillableCharType.Evelyn:
            {
                evelyn.gameObject.SetActive( true );
                break;
            }

            case KillableCharType.Ivy:
            {
                ivy.gameObject.SetActive( true );
                break;
            }

            case KillableCharType.Katherine:
            {
                katherine.gameObject.SetActive( true );
                break;
            }

            case KillableCharType.Vesper:
            {
                vesper.gameObject.SetActive( true );
                break;
            }
        }
    }
}

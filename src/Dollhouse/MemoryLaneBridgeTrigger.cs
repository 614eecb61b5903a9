/*
 * The first time an object tagged Player enters this trigger, it starts a five-second coroutine
 * that lowers and rocks the bridge and turns on the pathBlock collider. When isTheEnd is set, it
 * also ends the sequence through the parent MemoryLaneController.Complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

using Bolt;

using Dollhouse.Mapgen;
using UnityEngine.UI;

namespace Dollhouse
{
public class MemoryLaneBridgeTrigger : MonoBehaviour 
{
    [SerializeField]
    Collider pathBlock;

    [SerializeField]
    Transform bridgeTransform;

    [SerializeField]
    bool isTheEnd;

    bool startedAnimation = false;

    void OnTriggerEnter( Collider other )
    {
        if ( other.tag == "Player" && !startedAnimation )
        {
            StartCoroutine( AnimateBridge() );
            pathBlock.enabled = true;
            startedAnimation = true;

            if ( isTheEnd )
                GetComponentInParent<MemoryLaneController>().Complete();
        }
    }

    IEnumerator AnimateBridge()
    {
        float animationTime = 5.0f;
        float shakeSpeed = 6;
        float startTime = Time.time;

        while ( Time.time - startTime < animationTime )
        {
            Vector3 tempPos = bridgeTransform.position;
            // The drop is per frame, not per second, so the total depends on frame rate: at 60
            // fps, 300 frames lower the bridge 60 units.
            tempPos.y -= 0.2f;

            float shake = Mathf.PerlinNoise( Time.time * shakeSpeed, 0.0f );
            // PerlinNoise near 0..1, minus 0.5, times 6 tilts the parent about ±3 degrees around
            // z.
            transform.parent.localRotation = Quaternion.Euler( 0, 0, ( shake - .5f ) * 6f );

            bridgeTransform.position = tempPos;


            yield return new WaitForEndOfFrame(); 
        }

        yield return new WaitForEndOfFrame();    }
}
}

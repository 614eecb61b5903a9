/*
 * Declares an empty component class with no members.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Bolt;

public class PhysicsAnimationRecorder : MonoBehaviour
{
}

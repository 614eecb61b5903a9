/*
 * Copies the world-space rotation of each humanoid bone from one Animator's rig onto another's, so
 * the target takes on the source's pose while bone positions stay as they are.
 */
using System;
using UnityEngine;

public class CopyBoneTransform : MonoBehaviour
{
    public Animator sourcePose;

    public Animator targetPose;

    public void Copy()
    {
        if (sourcePose == null || targetPose == null)
        {
            Debug.LogError("Missing source pose or target pose animator", gameObject);
            return;
        }

        // Enum values include LastBone, which is not a real bone. It is skipped before any
        // lookup.
        var enums = Enum.GetValues(typeof(HumanBodyBones));
        foreach (var en in enums)
        {
            if ((HumanBodyBones)en == HumanBodyBones.LastBone) continue;
            var source = sourcePose.GetBoneTransform((HumanBodyBones)en);
            var target = targetPose.GetBoneTransform((HumanBodyBones)en);
            // Bones that a rig does not map return null and are skipped, so rigs with different
            // optional bones still copy every bone they share.
            if (source == null || target == null) continue;
            target.rotation = source.rotation;
        }
    }
}

/*
 * Eases the layer's weight toward 1 while a non-Idle state plays, and toward 0 once such a state
 * exits; Idle entries and exits leave the target unchanged.
 */
using UnityEngine;

public class ArmAnimBehaviour : StateMachineBehaviour {
    float curWeight = 0;
    float curWeightTarget = 0;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!stateInfo.IsName("Idle"))
            curWeightTarget = 1;
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // At 60 fps the blend factor is 5/60, about 0.083, so each frame closes roughly 8% of the
        // remaining gap.
        curWeight = Mathf.Lerp(curWeight, curWeightTarget, Time.deltaTime * 5);
        animator.SetLayerWeight(layerIndex, curWeight);
    }
    
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!stateInfo.IsName("Idle"))
            curWeightTarget = 0;
    }
}

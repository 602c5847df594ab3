using UnityEngine;

/// <summary>
/// StateMachineBehaviour attached to an animator state; it runs per state, not per GameObject.
/// </summary>
public class FlappingSound : StateMachineBehaviour
{
    private AudioSource[] FlapSounds;
    // Called when the animator enters the state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Collects every AudioSource on the animated object each time the state is entered.
        FlapSounds = animator.gameObject.GetComponents<AudioSource>();
    }

    // Called every frame during the animation state
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Logs only for looping states, once per frame while the state is active.
        if (stateInfo.loop)
        {
            Debug.Log("On State Update ");
        }
    }

    // Called immediately after root-motion is performed
    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.loop)
        {
            Debug.Log("On State Move ");
        }
    }

    // Called after IK application on the Animator
    public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Debug.Log("On Attack IK ");
    }
}

using UnityEngine;

/// <summary>
/// Root motion is forced on each frame in case other code turns it off, and switched off on exit.
/// </summary>
public class RootMotion : StateMachineBehaviour
{
	// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.applyRootMotion = true; 
	}
	
	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.applyRootMotion = false; 
	}
}

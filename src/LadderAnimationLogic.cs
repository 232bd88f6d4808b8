using UnityEngine;

/// <summary>
/// Holds the character on the ladder: collision becomes a trigger, pathfinding is held off, and
/// each frame the character is drawn towards the ladder object.
/// </summary>
public class LadderAnimationLogic : StateMachineBehaviour
{
    private GameObject m_GameObject;
    private MovingEntity m_MovingEntity;
    private int m_pathFindingDisabledKey;

    float m_RotateToDirSpeed  = 6.0f;
    float m_MoveToObjectSpeed = 6.0f;
	
	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        m_GameObject                            = animator.gameObject;
        m_MovingEntity                          = MovingEntity.GetMovingEntity(animator.gameObject);
        // As a trigger the collider lets the character move through the ladder geometry while
        // climbing.
        m_MovingEntity.GetCollider(MovingEntity.ColliderType.Collision).isTrigger = true;

        m_pathFindingDisabledKey                = m_MovingEntity.DisablePathFinding("Ladder animation");
    }
	
	// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        // Only x and z are drawn in, so the climb animation still controls height.
        if (m_MovingEntity.m_LadderClimbObject != null)
        {
            // Interpolate rotation to climb object
            Quaternion desiredRotation = Quaternion.LookRotation(m_MovingEntity.m_LadderClimbObject.transform.forward);
            // At 6 per second and 60 fps each frame covers about 10% of the remaining gap.
            Quaternion newRotation = Quaternion.Slerp(m_GameObject.transform.rotation, desiredRotation, Time.deltaTime * m_RotateToDirSpeed);
            m_GameObject.transform.rotation = newRotation;

            // Interpolate towards the climb object position
            m_GameObject.transform.position = Vector3.Lerp(m_GameObject.transform.position, 
                                                           new Vector3(m_MovingEntity.m_LadderClimbObject.transform.position.x, m_GameObject.transform.position.y, m_MovingEntity.m_LadderClimbObject.transform.position.z), 
                                                           m_MoveToObjectSpeed * Time.deltaTime);
        }
	}
	
	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        // All entry changes are undone here: solid collider, ladder status cleared, pathfinding
        // released with its key, ladder value reset.
        m_MovingEntity.GetCollider(MovingEntity.ColliderType.Collision).isTrigger       = false;
        m_MovingEntity.SetLadderStatus(false, null);
        m_MovingEntity.EnablePathFinding(m_pathFindingDisabledKey);
        m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.LadderInteraction, 0);
    }
}

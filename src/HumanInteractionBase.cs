/*
 * Base state behaviour for paired AI interactions. On entry, the animated character must be an
 * AINormal whose current behaviour is InteractingWithAI with a partner set. That partner then
 * becomes the target: both are eased to face each other, the character is placed one unit from the
 * partner, and both velocities are zeroed. On exit, the HumanInteraction value on the character
 * and the HumanReaction value on the partner are set back to 0.
 */
using UnityEngine;

public class HumanInteractionBase : AnimationLogicBase
{
	protected AINormal m_TargetAINormal;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        base.OnStateEnter(animator, stateInfo, layerIndex);

		// Despite its name, this variable holds the animated character itself; the partner is read
		// from that character's behaviour stack.
		AINormal targetAINormal = m_GameobjectMovingEntity as AINormal;
		if (targetAINormal != null)
		{
			InteractingWithAI interactingWithAIBehaviour = targetAINormal.BehaviourStack.CurrentBehaviour() as InteractingWithAI;
			if (interactingWithAIBehaviour != null && interactingWithAIBehaviour.m_InteractingAI != null)
			{
				m_TargetObject = interactingWithAIBehaviour.m_InteractingAI.gameObject;
				if (m_TargetObject != null)
				{
                    m_InteractionTargetMovingEntity = MovingEntity.GetMovingEntity(m_TargetObject);
                    m_TargetAINormal = m_InteractionTargetMovingEntity as AINormal;
                    if (m_Gameobject != null)
					{
                        // Points from the character to the partner and uses the character's own
                        // height, so the direction has no vertical part and turning is only around
                        // the up axis. Example: character at (0,0,0) and partner at (3,2,4) gives
                        // (3,0,4)/5 = (0.6,0,0.8).
                        Vector3 gameObjectDir     = (new Vector3(m_TargetObject.transform.position.x, m_Gameobject.transform.position.y, m_TargetObject.transform.position.z) - m_Gameobject.transform.position).normalized;
                        // The partner faces back along the opposite direction. SetupInteraction
                        // also moves the character to the partner's position plus this direction
                        // times 1.0, so partner (3,2,4) puts the character at (2.4,2,3.2).
                        Vector3 AttackTargetDir   = -gameObjectDir;

                        // With snapToRotation false, the base OnStateUpdate eases the rotation in
                        // over frames, while the position and the zeroed velocities take effect at
                        // once.
                        SetupInteraction(gameObjectDir, AttackTargetDir, 1.0f, false);
                    }
                }
            }
        }
	}
	
	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        // Base exit runs first and stops the eased rotation.
        base.OnStateExit(animator, stateInfo, layerIndex);

        if (m_GameobjectMovingEntity != null && m_GameobjectMovingEntity.AnimatedObjComponent != null) 
			m_GameobjectMovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.HumanInteraction, 0);
		
		// This field is set only on an entry that finds a partner, and it is not cleared here.
		if (m_InteractionTargetMovingEntity != null && m_InteractionTargetMovingEntity.AnimatedObjComponent  != null)
            m_InteractionTargetMovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.HumanReaction, 0);
    }
}

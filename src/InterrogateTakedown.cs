/*
 * Runs an interrogation takedown animation state. On entry it takes the entity's current melee
 * enemy as the target and points a direction at it, using the entity's forward vector when there
 * is no target. It passes that direction, its reverse and a distance of 0.75 to SetupInteraction,
 * and holds the rigidbody kinematic. On exit it ends the melee attack, restores the rigidbody's
 * default, ends an AI's combat animation override, zeroes TakeDownInteraction on both entities,
 * and calls the base exit last.
 */
using UnityEngine;

/// <summary>
/// FSM for piece movement
/// </summary>
public class InterrogateTakedown : AnimationLogicBase 
{
    // functions
    //------------------
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        // These null checks only log, and only in offline mode; execution continues either way.
        if (m_Combat == null && NetManager.NetOfflineMode)
        {
            Debug.LogErrorFormat (this, "Interrogate.OnStateEnter - m_Gameobject = {0}, m_Combat is NULL", 
                m_Gameobject == null ? "<UNKNOWN" : m_Gameobject.name);
        }
        if (m_GameobjectMovingEntity.CurrentEnemyBeingMeleeAttacked == null && NetManager.NetOfflineMode)
        {
            Debug.LogErrorFormat (this, "Interrogate.OnStateEnter - m_Gameobject = {0}, m_Combat.CurrentEnemyBeingMeleeAttacked is NULL", 
                m_Gameobject == null ? "<UNKNOWN" : m_Gameobject.name);
        }
        // A target is resolved only when an enemy is set, so m_TargetObject and
        // m_InteractionTargetMovingEntity keep their earlier values otherwise.
        if (m_GameobjectMovingEntity.CurrentEnemyBeingMeleeAttacked != null)
        {
            m_TargetObject = m_GameobjectMovingEntity.CurrentEnemyBeingMeleeAttacked.gameObject;
            m_InteractionTargetMovingEntity = MovingEntity.GetMovingEntity(m_TargetObject, false);
        }

        // get the local start offset from the animator and apply the move delta to the parent and reset the local offset to its original value
        // similar to non-temp-melee, but less dynamic (i.e. this knows it will always be in skulk mode)
        Vector3 dirVectorTowardTarget;
        // Distance passed to SetupInteraction, fixed for this takedown.
        float dist = 0.75f;

        if (m_TargetObject != null)
        {
            // For a target offset of (3,0,4) from the attacker, this gives (0.6,0,0.8).
            dirVectorTowardTarget = (m_TargetObject.transform.position - m_Gameobject.transform.position).normalized;
        }
        else
        {
            if (NetManager.NetOfflineMode)
            {
                Debug.LogErrorFormat (this, "Interrogate.OnStateEnter - m_Gameobject = {0}, m_TargetObject is null",
                    m_Gameobject == null ? "<UNKNOWN" : m_Gameobject.name);
            }
            dirVectorTowardTarget = m_Gameobject.transform.forward;
        }

        // The reverse of the target direction, so (0.6,0,0.8) becomes (-0.6,0,-0.8).
        Vector3 dirVectorTowardSource = -dirVectorTowardTarget;

		SetupInteraction(dirVectorTowardTarget, dirVectorTowardSource, dist,true);
		// Kept kinematic for the whole state; OnStateExit restores it.
		m_GameobjectMovingEntity.rigidBody.isKinematic = true;
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // do this here too, it's the end to the melee interaction otherwise, it's too fast
        m_Combat._MeleeAttackEnd(m_InteractionTargetMovingEntity);

		// Restores the entity's own default rather than forcing false.
		m_GameobjectMovingEntity.rigidBody.isKinematic = m_GameobjectMovingEntity.IsKinematicByDefault;
		// The cast yields null for non-AI entities, so only an AI ends its override.
		AI ai = m_GameobjectMovingEntity as AI;
		if (ai != null)
		{
			ai.CombatAnimBehaviourOverrideEnd(BehaviourStack.BehaviourStackChangeBlockReason.Animating);
		}
		if (m_GameobjectMovingEntity != null)
		{
			if (m_GameobjectMovingEntity.AnimatedObjComponent != null)
			{
				// Zero clears the takedown parameter on the attacker.
				m_GameobjectMovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.TakeDownInteraction, 0, false);
			}
			else
			{
				Debug.LogErrorFormat (this, "Interrogate.OnStateExit - m_Gameobject = {0}, m_GameobjectMovingEntity.AnimatedObjComponent is null",
					m_Gameobject == null ? "<UNKNOWN" : m_Gameobject.name);
			}
		}
		if (m_InteractionTargetMovingEntity != null)
		{
			if (m_InteractionTargetMovingEntity.AnimatedObjComponent != null)
			{
				// The target's parameter is cleared the same way so both sides leave the
				// interaction.
				m_InteractionTargetMovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.TakeDownInteraction, 0, false);
			}
			else
			{
				Debug.LogErrorFormat (this, "Interrogate.OnStateExit - m_Gameobject = {0}, m_AttackTargetMovingEntity.AnimatedObjComponent is null",
					m_Gameobject == null ? "<UNKNOWN" : m_Gameobject.name);
			}
		}
		
		// Base exit runs after this class's cleanup.
		base.OnStateExit(animator, stateInfo, layerIndex);
	}

    protected override bool ResetComponents()
    {
        // Always reports true to the base class.
        return true;
    }
}

using UnityEngine;

/// <summary>
/// Base for behaviours that align two characters for a paired animation; OnStateEnter caches the
/// animated object, its Combat, MovingEntity and DamageDealer for subclasses.
/// </summary>
public class AnimationLogicBase : StateMachineBehaviour
{
	protected GameObject m_TargetObject;
	protected GameObject m_Gameobject;
	protected Vector3 m_MoveToPosition;

	private float	   m_RotationSpeed = 8.0f;
	private bool	   m_UseSlowRotation;
	private Vector3    m_DesiredRotationDirecton;
	private Vector3    m_DesiredTargetObjRotationDirecton;
	protected DamageDealer m_DamageDealer;
	protected Combat 	   m_Combat;
	protected MovingEntity m_GameobjectMovingEntity;
	protected MovingEntity m_InteractionTargetMovingEntity;

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// These are refreshed on every enter, since one behaviour asset can be entered by
		// different animators.
		m_Gameobject		   = animator.gameObject;
		m_Combat 			   = m_Gameobject.GetComponent<Combat>();
		m_GameobjectMovingEntity   = MovingEntity.GetMovingEntity(m_Gameobject, false);
		m_DamageDealer		   = m_GameobjectMovingEntity.GetDamageDealer();
	}
	
	// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Slow rotation turns both characters a little each frame; the target is only turned when
		// m_TargetObject is set.
		if (m_UseSlowRotation)
		{
			Quaternion desiredRotation = Quaternion.LookRotation(m_DesiredRotationDirecton, Vector3.up);
			// Zeroing x after LookRotation leaves a quaternion that is no longer normalised; Slerp
			// still takes it as the target.
			desiredRotation.x = 0.0f;
			// With speed 8 at 60 fps each frame covers about 8/60, or 13%, of the remaining angle,
			// so it eases in and never quite arrives.
			m_Gameobject.transform.rotation = Quaternion.Slerp(m_Gameobject.transform.rotation, desiredRotation, 
				Time.deltaTime * m_RotationSpeed);

			Quaternion desiredRotation2 = Quaternion.LookRotation(m_DesiredTargetObjRotationDirecton, Vector3.up);
			desiredRotation2.x = 0.0f;
			if (m_TargetObject != null)
				m_TargetObject.transform.rotation = Quaternion.Slerp(m_TargetObject.transform.rotation, desiredRotation2,
					Time.deltaTime * m_RotationSpeed);
		}
	}

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Clearing the flag stops the per-frame turn once the state is left, so a later state does
		// not keep rotating either character.
		m_DesiredRotationDirecton = Vector3.zero;
		m_UseSlowRotation         = false;
	}

	/// <summary>
	/// Faces both characters along the given directions, either at once or over frames, then puts
	/// this object forwardPosOffset along AttackTargetDir from the target and zeroes both
	/// velocities.
	/// </summary>
	protected void SetupInteraction(Vector3 gameObjectDir, Vector3 AttackTargetDir, float forwardPosOffset, bool snapToRotation = true)
	{
		// Before everything make them face each other
		if (snapToRotation)
		{
			m_Gameobject.transform.rotation = Quaternion.LookRotation(gameObjectDir);

			if (m_TargetObject != null)
				m_TargetObject.transform.rotation = Quaternion.LookRotation(AttackTargetDir);
		}
		else
		{
			m_DesiredRotationDirecton = gameObjectDir;
			m_DesiredTargetObjRotationDirecton = AttackTargetDir;
			m_UseSlowRotation = true;
		}

		// Move to the desired position
		// Get Target position
		if (m_TargetObject != null)
			m_MoveToPosition = m_TargetObject.transform.position + (AttackTargetDir.normalized 
				* forwardPosOffset);

		// Set Position
		m_Gameobject.transform.position = m_MoveToPosition;

		// Zeroing velocity stops physics from drifting the object off the position just set.
		m_GameobjectMovingEntity.rigidBody.velocity    = new Vector3(0.0f, 0.0f, 0.0f);

		if (m_InteractionTargetMovingEntity != null && m_InteractionTargetMovingEntity.rigidBody != null)
			m_InteractionTargetMovingEntity.rigidBody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
	}

	/// <summary>
	/// Hook for subclasses; the base has nothing to reset and reports false.
	/// </summary>
	virtual protected bool ResetComponents()
	{
		return false;
	}

	/// <summary>
	/// Turns pathfinding, WaitTrigger and every collider on the AI on or off together; a null AI
	/// does nothing.
	/// </summary>
	protected void SetAIComponentsEnabled(AI ai, bool enabled)
	{
		if (ai != null)
		{
			// Enabling uses the key saved by the last disable, so calls must come in disable then
			// enable pairs or the wrong key is released.
			if (enabled)
				ai.EnablePathFinding(ai.animationLogicPathFindingDisabledKey);
			else
				ai.animationLogicPathFindingDisabledKey = ai.DisablePathFinding(this.ToString());

			ai.WaitTrigger = enabled;

			var colliders = ai.gameObject.GetComponents<Collider>();
			foreach (var collider in colliders)
				collider.enabled = enabled;
		}
	}
}

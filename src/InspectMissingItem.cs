/*
 * Sends a suspicious AI running to the spot where an item is missing, after an optional reaction
 * animation chosen by the hold type of its gun. The objective is the target's first look-at object
 * when it has one, and otherwise the target's own object. SetObjectiveObjectCheckReturnValue has
 * to run first to build the target node. TopOfStack then starts the reaction, AnimationTrigger
 * releases the pause, and ExecuteBehaviour ends the behaviour either within 0.5 units of the spot
 * or once the position can no longer be targeted.
 */
using UnityEngine;

public class InspectMissingItem : AIBehaviour
{
	GameObject			m_objectiveObject;
	bool				m_playReactionAnim;
	SimpleNode			m_targetSimpleNode;

	bool				m_PauseAnimationCompleted;
	int[]				m_AnimationPistolValues = new int[3] { 14, 21,30 };
	int[]				m_AnimationRifleValues = new int[3] { 20, 22, 31 } ;

	public InspectMissingItem() : base(Type.InspectMissingItem) {}

	public bool SetObjectiveObjectCheckReturnValue(VisionSenseTarget visionSenseTarget, bool playReactionAnim)
	{
		// A null or empty look-at array falls back to the target's own gameObject; later position
		// reads all use the object chosen here.
		m_objectiveObject = visionSenseTarget.m_lookAtPositions != null && visionSenseTarget.m_lookAtPositions.Length > 0 ? visionSenseTarget.m_lookAtPositions[ 0 ] : visionSenseTarget.gameObject;
		m_playReactionAnim = playReactionAnim;
		m_targetSimpleNode = new SimpleNode();
		// When this returns false, the objective and the animation flag are already stored, but no
		// node list is populated.
		if( m_targetSimpleNode.SetTargetPositionCheckReturnValue( m_objectiveObject.transform.position, true ) )
		{	
			PopulateTargetNodeList( m_targetSimpleNode, false, -1 );
			return true;
		}
		return false;
	}

	public override AIManager.MovementSpeed GetMovementSpeed() { return AIManager.MovementSpeed.RunningSpeed; }
	public override AIBehaviour.StateOfMind GetStateOfMind(){ return AIBehaviour.StateOfMind.Suspicious; }

	public override bool AllowedToCheckAlcoves() { return false; }

	public override void TopOfStack(){
		base.TopOfStack();

		if(m_playReactionAnim && AIObj.CanDoReactionAnim)
		{
			// Stays 0 when no gun is held or the hold type doesn't match either case, and that 0
			// is still written to GeneralInteraction.
			int ReactionType = 0;
			Gun heldGun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState);
			if(heldGun != null)
			{
				if(heldGun.holdType == ItemKing.WeaponHoldType.SingleHand)
				{
					int RandomIndex = Random.Range(0,m_AnimationPistolValues.Length);
					ReactionType = m_AnimationPistolValues[RandomIndex];
				}
				else if(heldGun.holdType == ItemKing.WeaponHoldType.BothHands)
				{
					int RandomIndex = Random.Range(0,m_AnimationPistolValues.Length);
					ReactionType = m_AnimationRifleValues[RandomIndex];
				}
			}
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, ReactionType);

			// Uses the objective's x and z with the AI's own y, so the AI turns only horizontally
			// to face the spot.
			Vector3 normalized = ( new Vector3( m_objectiveObject.transform.position.x, AIObj.transform.position.y, m_objectiveObject.transform.position.z ) - AIObj.transform.position ).normalized;
			AIObj.transform.rotation = Quaternion.LookRotation( normalized );

			AIObj.ReactionAnimStarted();
		}
		else
		{	m_PauseAnimationCompleted = true;
		}

	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		// Losing the top of the stack ends the behaviour outright, and clearing GeneralInteraction
		// stops any reaction still playing.
		KillSelf();
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
	}

	protected override float StoppingDistance()
	{
		return 0.5f;
	}

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);
		// A trigger value of 0 also releases the pause, alongside the two reaction triggers.
		if(behaviourAnimation == BehaviourAnimationEnum.SeenSomethingReaction || behaviourAnimation == BehaviourAnimationEnum.HeardSomethingReaction || behaviourAnimation == 0)
		{
			m_PauseAnimationCompleted = true;
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
		}
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if(m_PauseAnimationCompleted)
		{
			// With a null objective the refresh is skipped, and the AI keeps heading to the last
			// target position it was given.
			if(m_objectiveObject != null && m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_objectiveObject.transform.position, true) == false)
			{
				KillSelf();
				return;
			}

			// Arrival within 0.5 units simply ends the behaviour; no follow-up search is pushed.
			if(IsAlmostAtStoppingDistance(targetPos))
			{
				KillSelf();
			}
		}

		base.ExecuteBehaviour(updateTime);
	}

    public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
    {
        get { return AIBehaviour.eBehaviourIndicator.Suspicious; }
    }
}

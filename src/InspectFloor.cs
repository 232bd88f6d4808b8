/*
 * Drives an AI that runs to a seen target's position while suspicious, optionally first turning to
 * face it and playing a reaction animation picked by the hold type of its gun.
 * SetObjectiveObjectCheckReturnValue has to run before the behaviour is used, because it creates
 * the node that TopOfStack and ExecuteBehaviour read. Movement waits for the reaction to end,
 * which AnimationTrigger reports; when no reaction plays, that wait is skipped. A static set of
 * instances currently on top of their stacks lets other code ask whether a target is already being
 * inspected. On arrival the behaviour starts a long map search aimed at the likely instigator and
 * ends, and Destroying hands over or destroys any picture-in-picture camera and caches a threat
 * report.
 */
using UnityEngine;
using System.Collections.Generic;

public class InspectFloor : AIBehaviour
{
	/// <summary>
	/// Age limit, in the units of LastDamageEntityData.timeSince, below which a player who last
	/// damaged the target's AI becomes the instigator of the follow-up search.
	/// </summary>
	const float kTimeSinceKilledToSearchTowardsPlayer = 30.0f;

	VisionSenseTarget	m_objectiveObject;
	bool				m_playReactionAnim;
	SimpleNode			m_targetSimpleNode;
	GameObject 			m_PIPCamera;

	bool				m_PauseAnimationCompleted;

	/// <summary>
	/// Values written to GeneralInteraction: one entry is picked at random for single-hand guns
	/// here, and one from the next array for both-hands guns.
	/// </summary>
	int[]				m_PistolReactions = new int[3] { 26,32,33 };
	int[]				m_RifleReactions = new int[3] { 27,34,35 };

	public InspectFloor() : base(Type.InspectFloor) {}

	/// <summary>
	/// On false, the objective and the animation flag are still stored, but no target node list is
	/// populated, so the behaviour has nowhere to go.
	/// </summary>
	public bool SetObjectiveObjectCheckReturnValue(VisionSenseTarget visionSenseTarget, bool playReactionAnim)
	{
		m_objectiveObject = visionSenseTarget;
		m_playReactionAnim = playReactionAnim;
		m_targetSimpleNode = new SimpleNode();
		if(m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_objectiveObject.ThreadSafePosition(), true))
		{	PopulateTargetNodeList(m_targetSimpleNode, false, -1);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shared across all AIs: holds each InspectFloor from the end of its TopOfStack until its
	/// LeavingTopOfStack.
	/// </summary>
	static HashSet<InspectFloor>	m_allTopOfStack = new HashSet<InspectFloor>();

	/// <summary>
	/// Linear scan that compares targets by reference; it returns true if any AI currently running
	/// this behaviour on top of its stack has the same target.
	/// </summary>
	public static bool TargetBeingInspected(VisionSenseTarget target)
	{
		foreach(InspectFloor inspectFloor in m_allTopOfStack)
		{
			if (inspectFloor.m_objectiveObject == target)
			{
				return true;
			}
		}
		return false;
	}

	public override AIManager.MovementSpeed GetMovementSpeed() { return AIManager.MovementSpeed.RunningSpeed; }
	public override AIBehaviour.StateOfMind GetStateOfMind(){ return AIBehaviour.StateOfMind.Suspicious; }

	public override bool AllowedToCheckAlcoves() { return false; }

	public override void Start()
	{
		base.Start();
	}

	public override void TopOfStack(){
		base.TopOfStack();

		// The camera is created whenever this behaviour gains the top of the stack, and who ends
		// up owning it is settled in Destroying.
		m_PIPCamera = AISeenBodies.CreatePIPIfShould(m_objectiveObject, m_aiWaveManager);

		// When no reaction is played, the pause is marked complete at once, so ExecuteBehaviour
		// starts moving on its first update.
		if(m_playReactionAnim && AIObj.CanDoReactionAnim)
		{
			// Stays 0 when no gun is held or the hold type is neither single nor both hands, and
			// that 0 is still written below.
			int ReactionType = 0;
			Gun heldGun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState);
			if(heldGun != null)
			{
				if(heldGun.holdType == ItemKing.WeaponHoldType.SingleHand)
				{
					// The integer overload of Random.Range excludes the upper bound, so a
					// three-entry array yields indices 0 to 2.
					int RandomIndex = Random.Range(0,m_PistolReactions.Length);
					ReactionType = m_PistolReactions[RandomIndex];
				}
				else if(heldGun.holdType == ItemKing.WeaponHoldType.BothHands)
				{
					int RandomIndex = Random.Range(0,m_RifleReactions.Length);
					ReactionType = m_RifleReactions[RandomIndex];
				}
			}
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, ReactionType);

			Vector3 positionDiff = m_objectiveObject.ThreadSafePosition();
			// The target's height is replaced with the AI's own y, so the look direction is
			// horizontal and the AI only turns about the vertical axis.
			Vector3 normalized = ( new Vector3( positionDiff.x, AIObj.transform.position.y, positionDiff.z ) - AIObj.transform.position ).normalized;
			AIObj.transform.rotation = Quaternion.LookRotation( normalized );

			AIObj.ReactionAnimStarted();
		}
		else
		{	m_PauseAnimationCompleted = true;
		}

		// Registered only after the reaction setup has finished, so TargetBeingInspected sees this
		// instance from here until LeavingTopOfStack.
		m_allTopOfStack.Add(this);
	}

	public override void LeavingTopOfStack(){
		base.LeavingTopOfStack();
		// Losing the top of the stack ends the behaviour rather than pausing it, and zeroing
		// GeneralInteraction stops any reaction still playing.
		m_allTopOfStack.Remove(this);
		KillSelf();
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
	}

	public override void Destroying()
	{
		if(m_PIPCamera != null)
		{
			// A dead AI has the camera destroyed; a living one takes ownership of it. In both
			// cases the field is cleared so the camera is not handled a second time.
			if(AIObj.GetHealthComponent().Dead())
				GameObject.Destroy(m_PIPCamera);
			else
				AIObj.AddOwnedCameraShow(m_PIPCamera);

			m_PIPCamera = null;
		}

		AISeenBodies.CacheThreatReport(m_objectiveObject, AIObj);
		base.Destroying();
	}

    protected override float StoppingDistance()
    {
        // A stunned body is approached only to within 3 units, and every other threat event to
        // within 1 unit.
        return AISeenBodies.GetThreatEventForTarget(m_objectiveObject) == AIDirector.ThreatEvent.FoundStunnedBody ? 3.0f : 1.0f;
    }

    public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
    {
        get { return AIBehaviour.eBehaviourIndicator.Suspicious; }
    }

	protected override VOManager.VO GetBehaviourStartedVO()
	{
		return GetVOForSeeingTarget(m_objectiveObject);
	}

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);
		// A trigger value of 0 also ends the pause, as do the two reaction triggers, and
		// GeneralInteraction is reset along with it.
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
			if(m_objectiveObject != null)
			{
				// Re-targeting on each update follows a moving target; once its position can no
				// longer be used as a target, the behaviour stops immediately.
				if(m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_objectiveObject.ThreadSafePosition(), true) == false)
				{
					KillSelf();
					return;
				}
				else
				{	if(m_aiWaveManager.ObjectSeen(m_objectiveObject.gameObject))
					{
						// There is no return after this KillSelf, so the arrival check below still
						// runs during this update.
						KillSelf();
					}
				}
			}

			if(IsAlmostAtStoppingDistance(targetPos))
			{
				MovingEntity instigator = null;
				AI visionSenseAI = m_objectiveObject.GetAI();
				if(visionSenseAI != null)
				{
					DecisionManagerBase.LastDamageEntityData lastDamageEntityData = visionSenseAI.DecisionManager.LastDamageEntity;
					// Example: a player who dealt the last damage 12 seconds ago becomes the
					// instigator through their player control; at 45 seconds the damaged AI itself
					// is used instead. When the target has no AI, instigator stays null.
					if(lastDamageEntityData.m_damageDealer != null && lastDamageEntityData.m_damageDealer.IsPlayer && lastDamageEntityData.timeSince < kTimeSinceKilledToSearchTowardsPlayer)
					{	instigator = lastDamageEntityData.m_damageDealer.Player.PlayerControl;
					}
					else
					{	instigator = visionSenseAI;
					}
				}

				StackParent.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearch(DispositionOptions.Disposition.SearchMap, LocalSearch.Duration.Long, instigator);
				KillSelf();
			}
		}

		// Runs on every update, including while the reaction pause is still in progress and after
		// a KillSelf above.
		base.ExecuteBehaviour(updateTime);
	}

	/// <summary>
	/// Also used by GetBehaviourStartedVO; any threat event other than the three body-found events
	/// maps to VO.None.
	/// </summary>
	public static VOManager.VO GetVOForSeeingTarget(VisionSenseTarget target)
	{
		AIDirector.ThreatEvent threatEvent = AISeenBodies.GetThreatEventForTarget(target);
		if(threatEvent == AIDirector.ThreatEvent.FoundAssassinateNPCBody)
		{	return VOManager.VO.ImportantBodyFound;
		}
		else if(threatEvent == AIDirector.ThreatEvent.FoundDeadBody)
		{	return VOManager.VO.DeadBodyFound;
		}
		else if(threatEvent == AIDirector.ThreatEvent.FoundStunnedBody)
		{	return VOManager.VO.UnconsciousBodyFound;
		}
		return VOManager.VO.None;
	}
}

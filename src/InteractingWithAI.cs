/*
 * Runs a conversation between two AIs, each holding its own instance of this behaviour. The
 * Transimitter side walks to its partner, creates a Receiver instance pointing back at itself, and
 * hands it over through the partner's InteractRequested decision. The Receiver turns on the spot
 * toward the speaker. Once within 1 unit, the Transimitter freezes both sides, sets the
 * interaction and reaction animation values taken from the attributes on InteractType, and starts
 * conversation VO. It ends when its interaction value returns to 0 or the VO stops. Either side
 * ends as soon as its partner is gone, unconscious, or neither in this behaviour nor requesting
 * one. Leaving the top of the stack clears the animations and restores path finding.
 */
using UnityEngine;
using System;

public class InteractingWithAI : AIBehaviour
{
	public InteractingWithAI() : base(Type.InteractingWithAI) {}

	/// <summary>
	/// The partner AI; it must be set before TopOfStack, which reads its position and components.
	/// </summary>
	public AI m_InteractingAI { get; set; }

	INode m_targetNode;
	bool m_AnimationsSet;
	AIManager.MovementSpeed m_MovementSpeed;
	/// <summary>
	/// Key returned by DisablePathFinding; 0 means this instance has not disabled path finding, and
	/// LeavingTopOfStack hands a nonzero key back to re-enable it.
	/// </summary>
	int m_pathFindingDisabledKey;


	public InteractionStatus CurrentInteractionStatus
	{
		get { return m_InteractionStatus; }
		set { m_InteractionStatus = value; }
	}
	InteractionStatus m_InteractionStatus = InteractionStatus.None;

	public InteractType InteractionType
	{
		get { return m_InteractType; }
		set { m_InteractType = value; }
	}
	InteractType m_InteractType = InteractType.None;


	// Cache
	public static EnumCacheContiguous<InteractType> InteractTypeCache = new EnumCacheContiguous<InteractType>();

	/// <summary>
	/// Walks indices 0 to count minus 1, which matches InteractType's implicit values 0 to 3,
	/// reading every attribute field through the cache; the values read are discarded.
	/// </summary>
	public static void PrePopulateInteractTypeCache()
	{
		int values = System.Enum.GetValues( typeof(InteractType) ).Length;
		for(int i = 0; i < values ; ++i)
		{	
			Enum enumVal = InteractTypeCache.Get(i);
			int animValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).animValue;
			animValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).animInteractID;
			animValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).animReactID;
			animValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).voScenario;
			OutPutBehaviours outputBehaviour = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).outputBehaviour;
		}
	}

	/// <summary>
	/// Each of these lookups logs any exception and returns a fallback: 0 for the animator IDs and
	/// the VO scenario, -1 for the animation value, and None for the output behaviour.
	/// </summary>
	private int GetAnimInteractID(InteractType Interaction)
	{
		int retVal;
		try
		{	Enum enumVal = InteractTypeCache.Get( (int)Interaction );
			retVal = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).animInteractID;
		}
		catch(Exception e)
		{	Debug.LogException(e);
			retVal = 0;
		}
		return retVal;
	}

	private int GetAnimReactID(InteractType Interaction)
	{
		int retVal;
		try
		{	Enum enumVal = InteractTypeCache.Get( (int)Interaction );
			retVal = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).animReactID;
		}
		catch(Exception e)
		{	Debug.LogException(e);
			retVal = 0;
		}
		return retVal;
	}

	private int GetAnimationValue(InteractType Interaction)
	{
		int retVal;
		try
		{	Enum enumVal = InteractTypeCache.Get( (int)Interaction );
			retVal = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).animValue;
		}
		catch(Exception e)
		{	Debug.LogException(e);
			retVal = -1;
		}
		return retVal;
	}

	private int GetVOScenario(InteractType Interaction)
	{
		int retVal;
		try
		{	Enum enumVal = InteractTypeCache.Get( (int)Interaction );
			retVal = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).voScenario;
		}
		catch(Exception e)
		{	Debug.LogException(e);
			retVal = 0;
		}
		return retVal;
	}

	private OutPutBehaviours GetOutputBehaviour(InteractType Interaction)
	{
		OutPutBehaviours retVal;
		try
		{	Enum enumVal = InteractTypeCache.Get( (int)Interaction );
			retVal = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enumVal).outputBehaviour;
		}
		catch(Exception e)
		{	Debug.LogException(e);
			retVal = OutPutBehaviours.None;
		}
		return retVal;
	}



    /// <summary>
    /// Per-interaction data attached to each InteractType value; animator parameter IDs are
    /// resolved through AnimationID.Lookup when the attribute is constructed, and an empty name
    /// leaves the ID at 0.
    /// </summary>
    public class InteractAnimInfo : Attribute
    {
        public InteractAnimInfo(Int32 AnimationValue, string AnimationInteractProp, string AnimationReactProp, int VOScenario, OutPutBehaviours Behaviour)
        {
            animValue = AnimationValue;
			
            if (!string.IsNullOrEmpty(AnimationInteractProp))
            	animInteractID = AnimationID.Lookup(AnimationInteractProp);

            if (!string.IsNullOrEmpty(AnimationReactProp))
            	animReactID = AnimationID.Lookup(AnimationReactProp);

			voScenario = VOScenario;
			outputBehaviour = Behaviour;
        }

        public int animValue { get; private set; }
        public int animInteractID { get; private set; }
        public int animReactID { get; private set; }
        public int voScenario { get; private set; }
        public OutPutBehaviours outputBehaviour { get; private set; }
    }

	// determines animation that plays
	public enum InteractType
	{
		/// <summary>
		/// Empty parameter names leave both animator IDs at 0 for None.
		/// </summary>
		[InteractAnimInfo(0, "", "" , 0, OutPutBehaviours.None)]
		None,
		[InteractAnimInfo(1, "HumanInteraction", "HumanReaction" , 1, OutPutBehaviours.LocalSearch)]
		ArgueInteract,
		[InteractAnimInfo(2, "HumanInteraction", "HumanReaction", 0, OutPutBehaviours.None)]
		JokeInteract,
		[InteractAnimInfo(3, "HumanInteraction", "HumanReaction", 2, OutPutBehaviours.None)]
		TalkInteract
	};

	public enum InteractionStatus
	{
		None			= 0,
		Transimitter	= 1,
		Receiver		= 2
	};

	public enum OutPutBehaviours
	{
		None,
		LocalSearch
	};
	
	public override void Start()
	{
		base.Start();
	}

	public override bool ShouldHeadLookAround()
	{
		return false;
	}

	public override AI.VisionConeType GetVisionConeType()
	{
		return AI.VisionConeType.Talking;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();

		// Walking speed is set before the node is tried, so even an unusable position leaves the
		// transmitter walking.
		if(CurrentInteractionStatus == InteractionStatus.Transimitter)
		{
			m_MovementSpeed = AIManager.MovementSpeed.WalkingSpeed;
			SimpleNode simpleNode = new SimpleNode();
			// If the partner's position can't be targeted, m_targetNode stays null and
			// ExecuteBehaviour retries building it.
			if(simpleNode.SetTargetPositionCheckReturnValue( m_InteractingAI.transform.position, true ))
			{
				PopulateTargetNodeList(simpleNode, false, -1);
				m_targetNode = simpleNode;
			}

			InteractingWithAI Receiver = ScriptableObject.CreateInstance<InteractingWithAI>();
			Receiver.m_InteractingAI = AIObj;
			Receiver.CurrentInteractionStatus = InteractionStatus.Receiver;
			// The partner receives its Receiver only through its InteractRequested decision;
			// without one, the new instance is destroyed so it is not left unused.
			InteractRequested interactRequested = m_InteractingAI.DecisionManager.GetDecisionOfType<InteractRequested>();
			if(interactRequested != null)
			{	interactRequested.SetBehaviour(Receiver);
			}
			else
			{	GameObject.Destroy(Receiver);
			}
		}
		else if(CurrentInteractionStatus == InteractionStatus.Receiver)
		{
			SimplePathNode simplePathNode = new SimplePathNode();
			// The node sits at the receiver's own position, rotated toward the speaker, so the
			// receiver turns in place; if Init fails, the receiver freezes at once.
			if(simplePathNode.Init(AIObj.transform.position, Quaternion.LookRotation((m_InteractingAI.transform.position - AIObj.transform.position).normalized), false, null))
			{	PopulateTargetNodeList(simplePathNode, false, -1);
				m_targetNode = simplePathNode;
				AIObj.currentNode = simplePathNode;
				m_MovementSpeed = AIManager.MovementSpeed.WalkingSpeed;
			}
			else
			{	SetReceiverStatic();
			}

		}
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.HumanInteraction, 0);
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.HumanReaction, 0);

		// Only the transmitter set the partner's animations and started the VO, so only it clears
		// and stops them.
		if(CurrentInteractionStatus == InteractionStatus.Transimitter)
		{
			m_InteractingAI.AnimatedObjComponent.SetAnimationInt(AnimationID.HumanInteraction, 0);
			m_InteractingAI.AnimatedObjComponent.SetAnimationInt(AnimationID.HumanReaction, 0);

			if(AIObj.AIVO != null && AIObj.AIVO.IsPlayingVO(VOManager.VO.Conversation))
			{
				AIObj.AIVO.RequestStopVO(VOManager.VO.Conversation);
			}
		}

		// Hands back the key so path finding is re-enabled, then zeroes it so it is not released
		// twice.
		if(m_pathFindingDisabledKey != 0)
		{	AIObj.EnablePathFinding( m_pathFindingDisabledKey );
			m_pathFindingDisabledKey = 0;
		}

		KillSelf();
	}

	public override AIManager.MovementSpeed GetMovementSpeed() { return m_MovementSpeed; }
	public override AIBehaviour.StateOfMind GetStateOfMind(){ return AIBehaviour.StateOfMind.Calm; }

	public override bool AllowedToCheckAlcoves() { return false; }

	public override bool ShouldRotateToTargetNode()
	{
		// Rotation is requested only on the receiver side, before it freezes, and once it is
		// within 0.5 of its node.
		return (!m_AnimationsSet && CurrentInteractionStatus == InteractionStatus.Receiver && IsAlmostAtStoppingDistance(m_targetNode.GetTargetPosition(), 0.5f));
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		// The base update runs before the partner check, so it still runs on the update where the
		// behaviour ends.
		base.ExecuteBehaviour(updateTime);
		// The update stops after KillSelf, so the partner fields are not read for the rest of
		// this update.
		if(ConversationTargetValid() == false)
		{
			KillSelf();
			return;
		}

		if(CurrentInteractionStatus == InteractionStatus.Transimitter)
		{
			if(!m_AnimationsSet)
			{
				// A squared distance under 1.0 means less than 1 unit apart; for example, partners
				// 0.8 apart give 0.64 and start the conversation.
				if( ( m_InteractingAI.transform.position - AIObj.transform.position ).sqrMagnitude < 1.0f )
				{
					// The partner is frozen only if its current behaviour is of this type.
					InteractingWithAI interactingWithAI = m_InteractingAI.BehaviourStack.CurrentBehaviour() as InteractingWithAI;
					if(interactingWithAI != null)
						interactingWithAI.SetReceiverStatic();

					// Values come from the attribute; for example, TalkInteract sets
					// HumanInteraction to 3 on this AI and HumanReaction to 3 on the partner, and
					// requests VO scenario 2.
					AIObj.AnimatedObjComponent.SetAnimationInt(GetAnimInteractID(m_InteractType), GetAnimationValue(m_InteractType));
					m_InteractingAI.AnimatedObjComponent.SetAnimationInt(GetAnimReactID(m_InteractType), GetAnimationValue(m_InteractType));
					m_MovementSpeed = AIManager.MovementSpeed.Stationary;
					m_pathFindingDisabledKey = AIObj.DisablePathFinding("Speaking to someone");
					m_AnimationsSet = true;
					if(AIObj.AIVO != null)
						AIObj.AIVO.RequestPlayVO(VOManager.VO.Conversation, GetVOScenario(m_InteractType), true);
				}
				else if(m_targetNode == null)
				{
					// Retries the node when TopOfStack could not build it; once it exists, the
					// next branch re-targets it only after the partner has moved at least about
					// 0.71 units (squared 0.5) from the current target.
					SimpleNode simpleNode = new SimpleNode();
					if(simpleNode.SetTargetPositionCheckReturnValue( m_InteractingAI.transform.position, true ))
					{
						PopulateTargetNodeList(simpleNode, false, -1);
						m_targetNode = simpleNode;
					}
				}
				else if((targetPos - m_InteractingAI.transform.position).sqrMagnitude >= 0.5f)
				{
					(m_targetNode as SimpleNode).SetTargetPositionCheckReturnValue(m_InteractingAI.transform.position, true);
				}
			}
			else if(m_AnimationsSet)
			{
				// Ends when the animator's HumanInteraction integer is back to 0, or when a VO
				// component exists but conversation VO is no longer playing.
				if(AIObj.AnimatorComponent.GetInteger( AnimationID.HumanInteraction ) == 0 || ( AIObj.AIVO != null && !AIObj.AIVO.IsPlayingVO( VOManager.VO.Conversation) ) )
				{
					KillSelf();
				}
			}
		}
		else
		{
			if(!m_AnimationsSet)
			{
				// The receiver freezes by itself within 1 unit, even before the transmitter does;
				// otherwise its node is re-aimed at the partner's position flattened to the
				// receiver's height.
				if( ( m_InteractingAI.transform.position - AIObj.transform.position ).sqrMagnitude < 1.0f )
				{
					SetReceiverStatic();
				}
				else
				{
					(m_targetNode as SimplePathNode).Init(AIObj.transform.position,Quaternion.LookRotation((new Vector3(m_InteractingAI.transform.position.x,AIObj.transform.position.y,m_InteractingAI.transform.position.z) - AIObj.transform.position).normalized), false, null);
				}
			}
		}
	}

	private bool ConversationTargetValid()
	{
		// A missing partner, or one that is unconscious or stunned, ends the conversation.
		if(m_InteractingAI == null || m_InteractingAI.IsConsciousNotStunned() == false)
		{
			return false;
		}
		if(m_InteractingAI.BehaviourStack.CurrentBehaviourIsType<InteractingWithAI>() == true)
		{
			return true; // Transmitter is already in this state
		}
		else
		{
			// A partner not yet running this behaviour stays valid only while its
			// InteractRequested decision reports ActionRequested.
			InteractRequested interactRequested = m_InteractingAI.DecisionManager.GetDecisionOfType<InteractRequested>();
			if(interactRequested != null && interactRequested.ActionRequested == true)
			{
				return true;
			}
		}

		return false;
	}

	private void SetReceiverStatic()
	{
		// The guard makes repeat calls harmless, so path finding is disabled only once and the
		// stored key is never overwritten.
		if(!m_AnimationsSet)
		{
			m_MovementSpeed = AIManager.MovementSpeed.Stationary;
			m_pathFindingDisabledKey = AIObj.DisablePathFinding("Being spoken to");
			m_AnimationsSet = true;
		}
	}
}

/*
 * Base class for the AI behaviours kept on a BehaviourStack, holding the shared movement,
 * waypoint, animation and status-icon logic that each derived behaviour tailors through its
 * overrides. A behaviour is given its AI through AIObj, its managers through SetSystems and its
 * path components through Start, and only then can the per-frame code run. TopOfStack resets the
 * on-top timer and publishes the icon, state of mind and a one-off voice line, while
 * ContinuousExecuteBehaviour advances that timer and pushes speed, icon, turn and gun requests to
 * the AI. Waypoints live in m_targetNodes, filled by PopulateTargetNodeList and advanced by
 * ReachedTargetNode through SelectNextTargetNode, with m_pathDirection carried across both. Each
 * eBehaviourIndicator value carries an attribute that supplies the sprites and colour shown for
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding;

public abstract class AIBehaviour : ScriptableObject
{
	public delegate void ReplacedBehaviourDelegate(AIBehaviour originalBehaviour, AIBehaviour replacementBehaviour);
	/// <summary>
	/// Listeners that are told when one behaviour replaces another; nothing in this class invokes
	/// it.
	/// </summary>
	public ReplacedBehaviourDelegate m_replacedBehaviourDelegate = null;

	public const float StoppingDistWithGun = 1.5f;
	public const float StoppingDistClose = 0.01f;
	public const float StoppingDistInvestigate = 1.5f;
	/// <summary>
	/// Widens the XZ stopping radius in IsAlmostAtStoppingDistance, so that check passes 0.2
	/// further out than IsAtStoppingDistance.
	/// </summary>
	private const float StoppingDistanceDeltaXZ = 0.2f;
	/// <summary>
	/// Together with the next constant, this sets the vertical band a target must lie in, relative
	/// to the AI, to count as reachable: from 0.5 below to 2.5 above.
	/// </summary>
	private const float StoppingDistanceDeltaYPos = 2.5f;
	private const float StoppingDistanceDeltaYNeg = -0.5f;
	protected const float DefaultMaxSpeedSlowdownRate = 0.5f;

	// Note: Derived classes must override with their "own" implementations
	// This is so that if someone changes this behaviour's stopping distance we don't want to impact other behaviours
	protected virtual float StoppingDistance()
	{
		// An AI holding a gun stops 1.5 short of its target, and an unarmed one stops essentially
		// on it at 0.01.
		return (AIObj && AIObj.IsHoldingGun) ? StoppingDistWithGun : StoppingDistClose;
	}
	
	public virtual bool InstantVisionSense()
	{
		return false;
	}
	
	public virtual bool ShouldHeadLookAround()
	{
		// Looks around only when nearly stationary (speed at most 0.15) and no melee or explosion
		// reaction animation is driving the head.
		if (AIObj.Speed <= 0.15f && !HeadLookOverrideAnimationActive())
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public bool HeadLookOverrideAnimationActive()
	{
		// A reaction counts as active when either animator integer is positive, so zero or
		// negative values leave head look free.
		return ((AIObj.AnimatorComponent.GetInteger(AnimationID.MeleeReaction) > 0)
				|| (AIObj.AnimatorComponent.GetInteger(AnimationID.ExplosionReaction) > 0));
	}

	public virtual bool ShouldRotateToTargetNode()
	{
		return false;
	}
	
	public virtual AI.VisionConeType GetVisionConeType()
	{
		return AI.VisionConeType.Normal;
	}
	
	public abstract StateOfMind GetStateOfMind();

	public abstract AIManager.MovementSpeed GetMovementSpeed();

	public virtual bool AllowedToCheckAlcoves()
	{
		// By default only a suspicious behaviour may check alcoves; the two alcove methods below
		// defer to this unless they are overridden.
		return (GetStateOfMind() == StateOfMind.Suspicious);
	}

	public virtual bool AllowedToRecheckRecentlyCheckedAlcoves()
	{
		return false;
	}

	public virtual bool AllowedToCheckSpecificAlcove(ShadowVolume shadowVolume)
	{
		return AllowedToCheckAlcoves();
	}

	private bool IsWithinHeightTolerance(Vector3 myPos, Vector3 position)
	{
		// Positive when the target is above the AI; compared against the signed band so a target 3
		// above or 1 below fails.
		float yDifference = position.y - myPos.y;
		return (yDifference >= StoppingDistanceDeltaYNeg && yDifference <= StoppingDistanceDeltaYPos);
	}

	public float GetStoppingDistance(Vector3 myPos, Vector3 position)
	{
		// Outside the height band the stopping distance becomes 0, so the AI must reach the exact
		// point rather than stop short.
		return IsWithinHeightTolerance(myPos, position) ? StoppingDistance() : 0.0f;
	}

	public bool IsAtStoppingDistance(Vector3 myPos, Vector3 position, float additional = 0.0f)
	{
		if(!IsWithinHeightTolerance(myPos, position))
		{
			return false;
		}

		// Height is ignored once the band test passes; with the AI at (0,0,0) and a target at
		// (1,1,1), the XZ squared distance is 2, which passes with a gun (1.5 squared is 2.25) and
		// fails without one (0.01 squared is 0.0001).
		Vector3 deltaPos = new Vector3(position.x - myPos.x, 0.0f, position.z - myPos.z);
		float distance = (StoppingDistance() + additional);
		float distSq = distance * distance;
		return deltaPos.sqrMagnitude <= distSq;
	}

	public bool IsAlmostAtStoppingDistance(Vector3 position, float additional = 0.0f)
	{
		// With a gun and no extra allowance, the threshold becomes 1.5 + 0.2 = 1.7.
		additional += StoppingDistanceDeltaXZ;
		
		if(m_RichAIComponent.targetHasPath)
		{
			// This compares a squared distance against 0.01, so the position counts as the current
			// path target only within 0.1; in that case the remaining distance along the path is
			// used instead of the straight-line XZ distance.
			if(((position) - m_RichAIComponent.target).sqrMagnitude < StoppingDistClose)
			{
				return m_RichAIComponent.ApproximatePathDistanceRemaining <= StoppingDistance() + additional;
			}
		}
		
		return IsAtStoppingDistance(AIObj.transform.position, position, additional);
	}


	// accessors
	public string behaviourName
	{
		get
		{
			return behaviourType.ToString();
		}
	}
	public Type behaviourType
	{
		get
		{
			return m_behaviourType;
		}
	}


	public Vector3 targetPos
	{
		get
		{
            // With no queued node, the AI's own position is returned, so distance checks against
            // targetPos pass at once.
            if ( m_targetNodes.Count > 0)
            {
                return m_targetNodes[0].GetTargetPosition();
			}
			else
			{
                return AIObj.transform.position;
            }
		}
	}

    public INode targetNode
    {
        get
        {
            if (m_targetNodes.Count > 0)
            {
                return m_targetNodes[0];
            }
            else
            {
                return null;
            }
        }
    }

	/// <summary>
	/// Read-and-clear: returns true once after PopulateTargetNodeList has been asked to wait for a
	/// path, then false until it is asked again.
	/// </summary>
	public bool NeedToWaitForNextPathBeforeMoving_ResetFlag()
	{
		if ( m_needToWaitForNextPathBeforeMoving )
		{
			m_needToWaitForNextPathBeforeMoving = false;
			return true;
		}
		return false;
	}
	
	public List<INode> targetNodes
	{
		get
		{
			return m_targetNodes;
		}
	}

	public INode lastTargetNodeReached
	{
		get
		{
			return m_lastTargetNodeReached;
		}
	}

	public eBehaviourIndicator LastMentalState
	{
		get
		{
			return m_lastMentalState;
		}
		set
		{
			m_lastMentalState = value;
		}
	}

    /// <summary>
    /// Both properties are refreshed from the AI only in the AIObj setter and are null while no AI
    /// is assigned.
    /// </summary>
    public MentalStateIcon MentalStateIcon { get; private set; }
    public AIObserved AIObserved { get; private set; }

	public AI AIObj
	{
		get
		{
			return ai;
		}
		set
		{
			// Assigning the same AI again skips the cache refresh below.
			if (ai != value)
			{
				ai = value;
                this.MentalStateIcon = (ai != null) ? ai.mentalStateIcon : null;
                this.AIObserved = (ai != null) ? ai.AIObserved : null;

                // Caches the class type and variant number handed to AIManager.GetMovementSpeed
                // each frame; without a ClassType, these fall back to type1 and variant 1.
                m_movementSpeedClassType = (AIObj.ClassType != null ? AIObj.ClassType.StartingType : ClassType.type.type1);
                m_movementSpeedVariant = AIObj.ClassType ? EnemyVariants.GetVariantNumber(AIObj.ClassType.m_VariantType) : 1;
			}
		}
	}

	public BehaviourStack StackParent
	{
		get
		{
			return stack;
		}
		set
		{
			stack = value;
		}
	}

	public int UniqueId
	{
		get
		{
			return m_uniqueId;
		}
	}
	
	public float TopOfStackTime
	{
		get
		{
			return m_topOfStackTime;
		}
	}

	public AIDirector AIDirector
	{
		get
		{
			return m_aiDirector;
		}
	}

	public AIManager AIManager
	{
		get
		{
			return m_AiManager;
		}
	}
	
	public LevelEdges AILevelEdges
	{
		get
		{
			return m_aiLevelEdges;
		}
	}
	
	
	
	// The stack parent uses Kill rather than RemoveFromStack to remove from the stack
	// This is because RemoveFromStack will call LeavingTopOfStack and we may not want
	// to run any of the logic in there, for example if an animated action has been removed
	// it could start waiting on a new animation.	
	public AIBehaviour(Type type)
	{
		// Ids come from a static counter starting at 0, so each constructed instance gets a
		// distinct id, which KillSelf uses to locate it in the stack.
		m_uniqueId = m_nextUniqueId++;
		m_behaviourType = type;
	}
		
	public static void PrePopulateBehaviourIndicatorCache()
	{
		// The loop runs from 0 to count minus one through the contiguous cache, so it relies on
		// eBehaviourIndicator values running 0, 1, 2, ... without gaps.
		int max = Enum.GetValues(typeof(eBehaviourIndicator)).Length;
		for (int i = 0; i < max; i++)
		{
			Enum val = BehaviourIndicatorCache.Get(i);
			// The results are discarded; the reads exist for the side effects of fetching the
			// attribute, whose constructor loads sprites with Resources.Load.
			var iconSprite = EnumHelpers.GetAttribute<BehaviourIndicatorAttribute>(ref val).BehaviourIconSprite;
			iconSprite = EnumHelpers.GetAttribute<BehaviourIndicatorAttribute>(ref val).OffscreenIndicatorSprite;
			iconSprite = EnumHelpers.GetAttribute<BehaviourIndicatorAttribute>(ref val).OffscreenIndicatorArrowSprite;
			Color col = EnumHelpers.GetAttribute<BehaviourIndicatorAttribute>(ref val).BehaviourIconColour;
		}
	}

	public static EnumCacheContiguous<eBehaviourIndicator> BehaviourIndicatorCache = new EnumCacheContiguous<eBehaviourIndicator>();

	public virtual eBehaviourIndicator BehaviourIndicator { get { return eBehaviourIndicator.None; } }

	public enum RaiseGunType
	{
		None,			// Do not raise gun
		Forwards, 		// Raise gun in front
		AtTarget, 		// Raise gun at target position
		AtTargetFire, 	// Raise gun at target and fire at target
		AtTargetFireRequireSight, // Raise gun at target and fire at target only if we have a sight line to the player
		RaiseGunLow,	// Raise gun low
	}

	public enum StateOfMind : byte
	{
		Calm,
		Suspicious,
		Scared,
		Agro,
	}

	public virtual RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
	{
		return RaiseGunType.None;
	}

	public void UpdateMentalStateIcon()
	{
		// HAS to wrapped in try/catch as will sometimes fail when game is quitting and all objects in scene destroyed
		try
		{
			if (MentalStateIcon != null)
			{
				// The attribute lookup runs only when the indicator changes. The initial cached
				// values (null sprite, white colour, None) match None's attribute entry, so a
				// behaviour that starts at None needs no lookup.
				eBehaviourIndicator newBehaviourIndicator = BehaviourIndicator;
				if (LastMentalState != newBehaviourIndicator)
				{
					if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkMentalState))
					{
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkMentalState, "UpdateMentalStateIcon : CHANGED : Behaviour = {0}", newBehaviourIndicator.ToString());
					}

					Enum val = BehaviourIndicatorCache.Get((byte)newBehaviourIndicator);
					behaviourIconSprite = EnumHelpers.GetAttribute<BehaviourIndicatorAttribute>(ref val).BehaviourIconSprite;
					behaviourIconColour = EnumHelpers.GetAttribute<BehaviourIndicatorAttribute>(ref val).BehaviourIconColour;

					LastMentalState = newBehaviourIndicator;
				}

				// Network clients track the indicator but do not write to the icon or AIObserved.
				if (ai.IsNetWorkClient == false)
				{
					MentalStateIcon.SetIcon(behaviourIconSprite);
					MentalStateIcon.SetColour(behaviourIconColour);

                    if (AIObserved != null)
                    {
                        AIObserved.BehaviourIndicator = newBehaviourIndicator;
                    }
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}

	public class BehaviourIndicatorAttribute : System.Attribute
	{
		public BehaviourIndicatorAttribute(string behaviourIconSprite, string offscreenIndicatorSprite, string offscreenIndicatorArrowSprite,
			float behaviourIconColourR, float behaviourIconColourG, float behaviourIconColourB)
		{
			// A null or empty name yields a null sprite and skips the load; otherwise the name is
			// loaded from the BehaviourIcons or OffscreenIndicator resources folder.
			BehaviourIconSprite = (string.IsNullOrEmpty(behaviourIconSprite) ? null : Resources.Load<Sprite>("BehaviourIcons/" + behaviourIconSprite));
			OffscreenIndicatorSprite = (string.IsNullOrEmpty(offscreenIndicatorSprite) ? null : Resources.Load<Sprite>("OffscreenIndicator/" + offscreenIndicatorSprite));
			OffscreenIndicatorArrowSprite = (string.IsNullOrEmpty(offscreenIndicatorArrowSprite) ? null : Resources.Load<Sprite>("OffscreenIndicator/" + offscreenIndicatorArrowSprite));
			// The colour is always opaque; callers give components in 0 to 1, such as 83/255 for
			// roughly 0.33.
			BehaviourIconColour = new Color(behaviourIconColourR, behaviourIconColourG, behaviourIconColourB, 1.0f);
		}

		public Sprite BehaviourIconSprite { get; private set; }
		public Sprite OffscreenIndicatorSprite { get; private set; }
		public Sprite OffscreenIndicatorArrowSprite { get; private set; }
		
		public Color BehaviourIconColour { get; private set; }
	}

	/// <summary>
	/// Backed by byte and used as a contiguous index by BehaviourIndicatorCache and
	/// UpdateMentalStateIcon, so new values must be appended without gaps.
	/// </summary>
	public enum eBehaviourIndicator : byte
	{
		[BehaviourIndicatorAttribute(null, "Icon_AI", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		None,

		[BehaviourIndicatorAttribute("AI_Agro", "Icon_Agro", "Arrow_White", 1.0f, 83.0f / 255.0f, 49.0f / 255.0f)]
		Agro,

		[BehaviourIndicatorAttribute("AI_Scared", "Icon_Scared", "Arrow_White", 101.0f / 255.0f, 173.0f / 255.0f, 239.0f / 255.0f)]
		Scared,

		[BehaviourIndicatorAttribute("AI_Suspicous", "Icon_Suprise", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		Suspicious,

		[BehaviourIndicatorAttribute("AI_Radio", "Icon_Radio", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		Radio,

		[BehaviourIndicatorAttribute("AI_Search", "Icon_Search", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		Search,

		[BehaviourIndicatorAttribute("AI_Unconcious", "Icon_Sleep", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		Stunned,

		[BehaviourIndicatorAttribute("AI_Neurolized", "Icon_Neurolized", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		Neuralised,

		[BehaviourIndicatorAttribute("AI_Radio_jammed", "Icon_Radio_jammed", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		RadioJammed,

		[BehaviourIndicatorAttribute("AI_Alarm", "Icon_Alarm", "Arrow_White", 1.0f, 83.0f / 255.0f, 49.0f / 255.0f)]
		Alarm,

		[BehaviourIndicatorAttribute("AI_GuardPoint", "Icon_GuardPoint", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		Guard,

		[BehaviourIndicatorAttribute("Player_Revive", "Icon_Revive", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		Revive,

		[BehaviourIndicatorAttribute(null, "PlayerSmall", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		OtherPlayer,

		[BehaviourIndicatorAttribute(null, "PlayerSmall_Dead", "Arrow_White", 1.0f, 1.0f, 1.0f)]
		DeadPlayer
	}

	/// <summary>
	/// Compares and hashes by underlying value, so collections keyed by eBehaviourIndicator can use
	/// the shared Default instance in place of the framework's default comparer.
	/// </summary>
	public class eBehaviourIndicatorEqualityComparer : IEqualityComparer<eBehaviourIndicator>
	{
		private static eBehaviourIndicatorEqualityComparer defaultInstance;

		public static eBehaviourIndicatorEqualityComparer Default
		{
			get
			{
				if(defaultInstance == null)
				{
					defaultInstance = new eBehaviourIndicatorEqualityComparer();
				}
				return defaultInstance;
			}
		}

		public eBehaviourIndicatorEqualityComparer()
		{
		}
	
		public bool Equals(eBehaviourIndicator x, eBehaviourIndicator y)
		{
			return x == y;
		}

		public int GetHashCode(eBehaviourIndicator obj)
		{
			return (byte)obj;
		}
	}

	/// <summary>
	/// Same pattern as the indicator comparer, but for behaviour Type keys, hashing by the enum's
	/// int value.
	/// </summary>
	public class AIBehaviourTypeEqualityComparer : IEqualityComparer<AIBehaviour.Type>
	{
		private static AIBehaviourTypeEqualityComparer defaultInstance;

		public static AIBehaviourTypeEqualityComparer Default
		{
			get
			{
				if(defaultInstance == null)
				{
					defaultInstance = new AIBehaviourTypeEqualityComparer();
				}
				return defaultInstance;
			}
		}

		public AIBehaviourTypeEqualityComparer()
		{
		}
		
		public bool Equals(AIBehaviour.Type x, AIBehaviour.Type y)
		{
			return x == y;
		}

		public int GetHashCode(AIBehaviour.Type obj)
		{
			return (int)obj;
		}
	}

	/// <summary>
	/// Must be called before any per-frame use, since ContinuousExecuteBehaviour reads m_AiManager
	/// and PlayGiveUpInvestigateAnimation reads m_aiDirector.
	/// </summary>
	public void SetSystems(UserManager userManager, AudioManager audioManager, AIManager aiManager, AIDirector aiDirector, SearchOverlord searchOverlord, LevelEdges aiLevelEdges, ZoneManager zoneManager, AIWaveManager aiWaveManager)
	{
		m_userManager = userManager;
		audio_Manager = audioManager;
		m_AiManager = aiManager;
		m_aiDirector = aiDirector;
		m_searchOverlord = searchOverlord;
		m_aiLevelEdges = aiLevelEdges;
		m_zoneManager = zoneManager;
		m_aiWaveManager = aiWaveManager;
	}

	private void ValidateStateOfMind()
	{
		// Copies the behaviour's state of mind onto the AI, and on non-clients onto AIObserved as
		// well, so both agree with whatever GetStateOfMind now returns.
		AIObj.stateOfMind = GetStateOfMind();

        if (!ai.IsNetWorkClient)
        {
            if (AIObserved != null)
            {
                AIObserved.stateOfMind = AIObj.stateOfMind;
            }
        }
    }

	public virtual void Start()
	{
		// Caches the path components; IsAlmostAtStoppingDistance and CheckTurnAnimation read them,
		// so Start has to run before either.
		m_RichAIComponent = AIObj.RichAIComponent;
		m_RVOController = AIObj.RVOControllerComponent;
	}
	
	public virtual void UpdateBehaviour(UpdateTime updateTime)
	{
		return;
	}
	
	public virtual void ExecuteBehaviour(UpdateTime updateTime)
	{
		return;
	}
	
	public void ContinuousExecuteBehaviour(float dt)
	{
		// The timer is reset to 0 in TopOfStack, so it measures time spent on top since the most
		// recent promotion.
		m_topOfStackTime += dt;
        // Max speed is recomputed every call from this behaviour's speed category and the class
        // and variant cached by the AIObj setter.
        AIObj.EntityMaxSpeed = m_AiManager.GetMovementSpeed(AIObj, GetMovementSpeed(), m_movementSpeedClassType, m_movementSpeedVariant);

		UpdateMentalStateIcon();
	
		CheckTurnAnimation();

        CheckRaiseGun();
	}
	private void TopOfStackVO()
	{
		// The flag is private and is only ever set here, so each behaviour instance requests its
		// start voice line at most once, even if it returns to the top of the stack again.
		if(!m_doneBehaviourStartedVO)
		{
			m_doneBehaviourStartedVO = true;
			VOManager.VO behaviourStartedVO = GetBehaviourStartedVO();
			if(behaviourStartedVO != VOManager.VO.None)
			{
                if(AIObj.AIVO != null)
					AIObj.AIVO.RequestPlayVO(behaviourStartedVO);
			}
		}
	}

	protected virtual VOManager.VO GetBehaviourStartedVO()
	{
		return VOManager.VO.None;
	}
	
	public virtual void TopOfStack()
	{
		// Resetting before the icon and state-of-mind updates means an override that calls the
		// base here sees a fresh timer.
		m_topOfStackTime = 0.0f;
		UpdateMentalStateIcon();
		ValidateStateOfMind();
		TopOfStackVO();
	}
	
	public virtual void LeavingTopOfStack()
	{
		if(m_SetDistractedAnim)
		{
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
			m_SetDistractedAnim = false;
		}

		// A give-up animation still awaited is treated as finished when the behaviour loses the
		// top, so later checks do not wait on it.
		if(m_WaitingForAnimationKill)
		{
			m_GiveUpAnimationFinished = true;
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
		}

        if (AIObj != null)
        {
            if (AIObj.m_TurnAnimationControl)
            {
                // Clears a turn this behaviour may have started, so the next behaviour's
                // CheckTurnAnimation is not blocked by m_TurnAnimationControl.
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TurningIndicator, (int)RotateDirection.None);
                AIObj.m_TurnAnimationControl = false;
            }
        }
        m_lastTargetNodeReached = null;
	}
	
	public virtual void Destroying()
	{}
	
	public virtual bool CanBeAddedToStack()
	{
		return true;
	}
	
	public void KillSelf()
	{
		// Requires StackParent to have been set, since it is dereferenced without a check.
		StackParent.Kill(UniqueId);
	}

    public bool HasQueuedTargetNode()
    {
        // More than one because index 0 is the current target and anything after it is lookahead.
        return (m_targetNodes.Count > 1);
    }

    public void ReachedTargetNode(Node node)
    {
		if(node == null)
		{
			Debug.LogError("AI has reached a target that isn't a Node. [click me]", AIObj);
			return;
		}

		// Records the current head as the node just reached, before SelectNextTargetNode removes
		// it.
		m_lastTargetNodeReached = targetNode;

		// Example: a node with wait_Time 2 and a distinct next node makes the AI wait 2; at the
		// end of the path the wait becomes infinite, so the AI holds there.
		float waitTime = node.wait_Time;
		if(!SelectNextTargetNode())
		{
			waitTime = Mathf.Infinity;
		}
		else if(targetNode == m_lastTargetNodeReached)
		{
			// When the newly selected head is the node just reached, the record is cleared so it
			// does not report a node the AI is about to head for again.
			m_lastTargetNodeReached = null;
		}

		if(waitTime > 0.0f)
		{
			// An AI already waiting keeps its existing wait time rather than being overwritten.
			if(!AIObj.WaitTrigger)
			{
				AIObj.WaitTime = waitTime;
				AIObj.WaitTrigger = true;
			}
		}

		

		if(node.m_animationToPerformAtNode != AnimationStateEnum.AnimationState_None)
		{
			AnimatedAction newBehaviour = ScriptableObject.CreateInstance<AnimatedAction>();
			if(newBehaviour.InitCheckReturnValue(node.transform.position, node.m_animationToPerformAtNode, node.wait_Time, node.m_triggerToFireAtAnimationEnd, null))
			{
				// The animation behaviour is pushed with this behaviour preserved beneath it; if
				// its initialisation fails, the instance is destroyed instead.
				AIObj.BehaviourStack.AddToStackWithPreservation(this, newBehaviour);
			}
			else
			{
				UnityEngine.Object.Destroy(newBehaviour);
			}
		}
		AIObj.currentNode = node;
    }

    public bool SelectNextTargetNode()
    {
        INode firstTargetNode = null;
        if (m_targetNodes.Count > 0)
        {
			// Each pass extends the list by the tail's successor and then drops the head, keeping
			// the lookahead length steady. Example: with [A,B,C] and C followed by D, the list
			// becomes [B,C,D]; if B is disabled, a further pass gives [C,D,E]. Disabled nodes are
			// skipped but still drive the extension.
			while (m_targetNodes.Count > 0)
			{
				firstTargetNode = m_targetNodes[0];

				INode lastTarget = m_targetNodes[m_targetNodes.Count - 1];
				if (lastTarget != null)
				{
					// GetNextNode also updates m_pathDirection through its out parameter, so the
					// direction carries forward from node to node.
					INode nextInSequence = lastTarget.GetNextNode(m_pathDirection, out m_pathDirection);
					if (nextInSequence != null)
					{
						m_targetNodes.Add(nextInSequence);
					}
				}
				// remove the target that we are currently standing on
				m_targetNodes.RemoveAt(0);

				if (m_targetNodes.Count == 0 || m_targetNodes[0].NodeEnabled())
				{
					break;
				}
			}
        }

        // The hook fires whenever a head remains, even if it is the node the list started with,
        // but true is returned only when the head has changed.
        if (m_targetNodes.Count > 0)
        {
            NextTargetNodeSelected();
            if (m_targetNodes[0] != firstTargetNode)
            {
                return true;
            }
        }
        return false;
    }

	// override for any internal behaviour notification
	protected virtual void NextTargetNodeSelected()
	{
	}

    public void PopulateTargetNodeList(INode startNode, bool shouldWaitForPathResult = false, int maxTargetNodesListLength = -1)
    {
        // -1 means a default length of 5.
        if (maxTargetNodesListLength == -1) { maxTargetNodesListLength = 5; }

        if (m_targetNodes.Count != 0)
        {
            m_targetNodes.Clear();
        }

        INode currentTarget = startNode;
        // The length cap also bounds looping paths; with A and B linking to each other and the
        // default cap, the list is [A,B,A,B,A].
        while (currentTarget != null && m_targetNodes.Count < maxTargetNodesListLength)
        {
            m_targetNodes.Add(currentTarget);
            currentTarget = currentTarget.GetNextNode( m_pathDirection, out m_pathDirection );
        }

		// ORed in, so a pending wait request survives later calls that pass false, until
		// NeedToWaitForNextPathBeforeMoving_ResetFlag consumes it.
		m_needToWaitForNextPathBeforeMoving |= shouldWaitForPathResult;
    }

    protected GameObject GetClosestObject(GameObject[] obj_List)
    {
        // Returns null for an empty array; on equal distances the earlier object wins because the
        // comparison is strict. Distance is full 3D, including height.
        GameObject closest_Obj = null;
        float distance = Mathf.Infinity;
        Vector3 me_Position = AIObj.transform.position;

        foreach (GameObject obj in obj_List)
        {
            float obj_Distance = Vector3.Distance(obj.transform.position, me_Position);
            if (obj_Distance < distance)
            {
                closest_Obj = obj;
                distance = obj_Distance;
            }
        }
        return closest_Obj;
    }

    /// <summary>
    /// The values written to the GeneralInteraction animator integer for the give-up animation,
    /// chosen by weapon hold type and by whether rotation is limited.
    /// </summary>
    private int m_NonLimitedRotationPistolAnim = 12;
    private int m_NonLimitedRotationRifleAnim = 13;
    private int m_LimitedRotationPistolAnim = 28;
    private int m_LimitedRotationRifleAnim = 29;
    
    protected void PlayGiveUpInvestigateAnimation(bool limitedRotationAnim)
    {
        if (m_SetDistractedAnim == false)
        {
            int iAnimToUse = 0;

            // Stop the AI playing the animation if they were reacting to a body
            AIDirector.SearchSessionData searchSession = m_aiDirector.GetSearchSessionForAI(AIObj, true);
            // Without a search session, the animation plays; with one, it plays only if the AI has
            // neither reacted to a body nor been in combat or a chase during that session.
            if (searchSession == null || (searchSession.ReactedToBodyThisSearchSession == false && searchSession.BeenInCombatOrChaseThisSearchSession == false))
            {
                // check what weapon the AI is holding
                Gun aIGun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState, false);
                // Holding no gun picks the single-hand (pistol) value; a gun with any hold type
                // other than single or both hands leaves the value at 0.
                if (aIGun == null || aIGun.holdType == ItemKing.WeaponHoldType.SingleHand)
                {
                    if (limitedRotationAnim)
                    {
                        iAnimToUse = m_LimitedRotationPistolAnim;
                    }
                    else
                    {
                        iAnimToUse = m_NonLimitedRotationPistolAnim;
                    }
                }
                else if (aIGun != null && aIGun.holdType == ItemKing.WeaponHoldType.BothHands)
                {
                    if (limitedRotationAnim)
                    {
                        iAnimToUse = m_LimitedRotationRifleAnim;
                    }
                    else
                    {
                        iAnimToUse = m_NonLimitedRotationRifleAnim;
                    }
                }
            }

            if (iAnimToUse != 0)
            {
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, iAnimToUse, false);
                m_SetDistractedAnim = true;
                m_WaitingForAnimationKill = true;
                m_GiveUpAnimationFinished = false;
            }
            else
            {
                // With no animation chosen, the give-up is marked finished at once, so code
                // waiting on m_GiveUpAnimationFinished proceeds without an animation trigger.
                m_SetDistractedAnim = false;
                m_WaitingForAnimationKill = true;
                m_GiveUpAnimationFinished = true;
            }
        }
    }
    
    protected void CancelGiveUpInvestigateAnimation()
    {
        // Resets all three flags, so a later PlayGiveUpInvestigateAnimation is not blocked by
        // m_SetDistractedAnim.
        AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0, false);
        m_SetDistractedAnim = false;
        m_WaitingForAnimationKill = false;
        m_GiveUpAnimationFinished = false;
    }

    int[] m_RandomAnimationPistolValues = new int[]
    {
        12,
        16,
        17,
    };

    int[] m_RandomAnimationRifleValues = new int[]
    {
        13,
        18,
        19,
    };

    protected void PlaySoundReactionAnimation()
    {        
        if (m_SetDistractedAnim == false)
        {
            int iAnimToUse = 0;
            
            // check what weapon the AI is holding
            Gun aIGun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState, false);
            int index = 0;
            if (aIGun == null || aIGun.holdType == ItemKing.WeaponHoldType.SingleHand)
            {
                // Random.Range with int arguments excludes the upper bound, so the index is 0, 1
                // or 2.
                index = UnityEngine.Random.Range(0, m_RandomAnimationPistolValues.Length);
                iAnimToUse = m_RandomAnimationPistolValues[index];
            }
            else if (aIGun != null && aIGun.holdType == ItemKing.WeaponHoldType.BothHands)
            {
                index = UnityEngine.Random.Range(0, m_RandomAnimationRifleValues.Length);
                iAnimToUse = m_RandomAnimationRifleValues[index];
            }
            
            if (iAnimToUse != 0)
            {
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, iAnimToUse, false);
                // Unlike the give-up animation, this leaves the waiting flags alone, so
                // AnimationTrigger does not treat its end as a give-up finishing;
                // LeavingTopOfStack clears it.
                m_SetDistractedAnim = true;
            }
        }
    }

	public virtual float GetMaxSpeedSlowdownRate()
	{
		return DefaultMaxSpeedSlowdownRate;
	}

	protected virtual bool GetCanSpeedUpWithThreatLevel()
	{
		return true;
	}
	
	public void ThreatLevelChanged(AIDirector.ThreatLevel newThreatLevel, AIDirector.ThreatLevel targetThreatLevel)
	{
		// Both parameters are ignored; the call just republishes GetStateOfMind to the AI and
		// AIObserved.
		ValidateStateOfMind();
	}

	protected virtual bool CanUseRotateAnimation()
	{
		return false;
	}

    protected void CheckTurnAnimation()
    {
        // Turn animations are only considered for behaviours that opt in, and never while the AI
        // is checking an alcove.
        if (CanUseRotateAnimation() && AIObj.CheckingAlcove == false)
        {
            // before checking for a turn we have to make sure the slow down distance has been calculated and applied to the AI path
            if (m_RichAIComponent.m_InitalLastPointSet)
            {
                // Only non-client instances start turn animations.
                if (AIObj.IsNetWorkClient == false)
                {
                    CheckTurnAnimation(m_RichAIComponent.lastTargetPoint);
                }
            }
        }
    }

    public bool CheckTurnAnimation(Vector3 targetPos)
    {
        bool turnAnimationNeeded = false;

        // don't check for a turn if doing a turn already - stops looping
        if (AIObj.AnimatorComponent.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.WalkTurn180) == false
            && AIObj.AnimatorComponent.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.Turns) == false)
        {
            // Only walking and investigating speeds use turn animations; faster movement turns
            // without them.
            if (GetMovementSpeed() == AIManager.MovementSpeed.WalkingSpeed || GetMovementSpeed() == AIManager.MovementSpeed.InvestigatingSpeed)
            {
                // ok to rotate
                if (AIObj.m_TurnAnimationControl == false && AIObj.Waiting() == false && targetNode != null)
                {
                    // get the direction of our movement
                    Vector3 deltaPos = targetPos - AIObj.transform.position;
                    // Targets within about 0.71 (square root of 0.5) are ignored.
                    if (deltaPos.sqrMagnitude > 0.5f)
                    {
                        Vector3 myDirection = AIObj.transform.forward;
                        float angle = Vector3.Angle(deltaPos, myDirection);
                        // The sign comes from the cross product's y. Example: facing +Z with the
                        // target at (-1,0,-1) relative to the AI, the angle is 135 and the cross y
                        // is 1, so the stored angle is -135, which exceeds MaxAngle and starts the
                        // 180 turn.
                        if (Vector3.Cross(deltaPos, myDirection).y > 0)
                        {
                            // clockwise
                            angle = -angle;
                        }

                        // check if angle is too high
                        if (Mathf.Abs(angle) > MaxAngle)
                        {
                            AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TurningIndicator, (int)RotateDirection.Turn180, false);
                            AIObj.AnimatedObjComponent.SetAnimationFloat(AnimationID.TurnAngle, angle, false);
                            // Setting this flag blocks further turn checks until it is cleared,
                            // for example in LeavingTopOfStack.
                            AIObj.m_TurnAnimationControl = true;
                            turnAnimationNeeded = true;
                        }
                    }
                }
            }
        }
        return turnAnimationNeeded;
    }

    private void CheckRaiseGun()
    {
        MovingEntity targetMovingEntity = null;
        Vector3 aimPos = Vector3.zero;
        RaiseGunType aimRequested = RaiseGun(ref targetMovingEntity, ref aimPos);

        if (aimRequested != RaiseGunType.None)
        {
            // If the AI has no gun, nothing is aimed and the locomotion-animation flag keeps its
            // previous value.
            Gun gun = AIObj.Inventory.GetGun(AIObj.Inventory.m_WeaponSelectState, true);
            if (gun != null)
            {
                if (aimRequested == RaiseGunType.Forwards || aimRequested == RaiseGunType.RaiseGunLow)
                {
                    // Forward-facing requests ignore any position the override supplied and aim 10
                    // units ahead of the AI.
                    aimPos = (AIObj.transform.position + AIObj.transform.forward * 10.0f);
                }
                    
                AICombat.FireGunState fireState = AICombat.FireGunState.No;
                if (aimRequested == RaiseGunType.AtTargetFire)
                {
                    fireState = AICombat.FireGunState.Yes;
                }
                else if (aimRequested == RaiseGunType.AtTargetFireRequireSight)
                    fireState = AICombat.FireGunState.RequireSight;
                
                bool raiseGunLow = false;
                // A low raise only sets the locomotion-animation request (for either hold type)
                // and skips AimingGun.
                if (aimRequested == RaiseGunType.RaiseGunLow)
                {
                    raiseGunLow = true;
                    if (gun.holdType == ItemKing.WeaponHoldType.SingleHand)
                    {
                        AIObj.inventory.m_RequestedLocomotionAnimation = true;
                    }
                    else if (gun.holdType == ItemKing.WeaponHoldType.BothHands)
                    {
                        AIObj.inventory.m_RequestedLocomotionAnimation = true;
                    }
                }
                else
                {
                    AIObj.inventory.m_RequestedLocomotionAnimation = false;
                }

                if(!raiseGunLow)
                {
                    // The boolean passed here is true for the three AtTarget types and false for
                    // Forwards; the locomotion request is then cleared.
                    AIObj.m_aiCombat.AimingGun(gun, targetMovingEntity, aimPos, AICombat.AimGunPriority.Behaviour, (aimRequested != RaiseGunType.Forwards && !(aimRequested == RaiseGunType.RaiseGunLow)), fireState);
                    AIObj.inventory.m_RequestedLocomotionAnimation = false;
                }
            }
        }
        else
        {
            AIObj.inventory.m_RequestedLocomotionAnimation = false;
        }
    }

    // This function may be overwritten to do extra behaviours
	// before other behaviours are affected by the animation trigger
	// Example: Investigate behaviour does something before the Distracted behaviour recieves the Animation trigger
	public virtual void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		// A Distract_Variation1 trigger ends an awaited give-up animation; overrides that run
		// extra logic first should still call this base version.
		if (behaviourAnimation == BehaviourAnimationEnum.Distract_Variation1 && m_WaitingForAnimationKill)
		{
			m_GiveUpAnimationFinished = true;
			m_SetDistractedAnim = false;
		}
	}

	/// <summary>
	/// Variant and class type are the movement-speed inputs cached by the AIObj setter, with these
	/// defaults until an AI is assigned.
	/// </summary>
	private int m_movementSpeedVariant = 1;

	private AI ai;
	private eBehaviourIndicator m_lastMentalState = eBehaviourIndicator.None;
	private Sprite behaviourIconSprite = null;
	private Color behaviourIconColour = Color.white;
	private ClassType.type m_movementSpeedClassType = ClassType.type.type1; // ClassType of AI

	/// <summary>
	/// Degrees; a required turn larger than this in either direction triggers the 180 turn
	/// animation.
	/// </summary>
	private float MaxAngle = 125.0f;

	public enum Type
	{
		AnimatedAction,
		Barking,
		Chase,
		CheckOnResponsibility,
		CheckPockets,
		DispositionBehaviour,
		Distracted,
		EscortBehaviour,
		EvadeGrenade,
		ExplosionReactionAnimationBehaviour,
		Flee,
		GuardBehaviour,
		GuardDoor,
		GuardPersonBehaviour,
		GuardVentBehaviour,
		HoldUp,
		InspectFloor,
		InspectMissingItem,
		Instruct,
		InteractingWithAI,
		Interrogate,
		Investigate,
		InvestigatePlayer,
		LocalSearch,
		LookAtInvestigateTarget,
		MoveToBackupLocation,
		MoveToObjective,
		MoveToPlayer,
		NullBehaviour,
		Patrol,
		ReactionAnimationBehaviour,
		ReinforcementGuardBehaviour,
		ReportThreats,
		Scared,
		SearchMap,
		SetNewDispositionBehaviour,
		CombatBehaviour,
		Sitting,
		Still,
		StillLookAround,
		StillSearch,
		StuckWithStickyDeviceReactionBehaviour,
		Subdue,
		TriggerActionAnimation,
		TriggerAlarm,
		Wander,

		/// <summary>
		/// Count of the behaviour types, not a real behaviour.
		/// </summary>
		NUM
	}

	private static int m_nextUniqueId = 0;

	
	/// <summary>
	/// Index 0 is the current target and the remaining entries are lookahead along the path;
	/// derived classes may edit the list directly.
	/// </summary>
	protected System.Collections.Generic.List<INode> m_targetNodes = new System.Collections.Generic.List<INode>();
	private int m_uniqueId = 0;
	
	////////////////////////////////////
	// branch related
	protected UserManager		m_userManager = null;
	protected AudioManager		audio_Manager = null;
	protected AIManager			m_AiManager = null;
    protected AIDirector        m_aiDirector = null;
    protected SearchOverlord    m_searchOverlord = null;
	protected LevelEdges        m_aiLevelEdges = null;
	protected ZoneManager		m_zoneManager = null;
	protected AIWaveManager		m_aiWaveManager = null;
	
	private BehaviourStack stack = null;
	
	protected float m_topOfStackTime;
	
	private Type m_behaviourType;

	protected Pathfinding.RichAI m_RichAIComponent = null;
	protected Pathfinding.RVO.RVOController m_RVOController = null;

	private bool m_needToWaitForNextPathBeforeMoving = false;

	protected bool m_SetDistractedAnim = false;
	protected bool m_GiveUpAnimationFinished = false;
	protected bool m_WaitingForAnimationKill = false;
	
	
	private bool m_doneBehaviourStartedVO = false;

	/// <summary>
	/// Shared by PopulateTargetNodeList and SelectNextTargetNode and never reset in this class, so
	/// a new list starts in the direction the last traversal left.
	/// </summary>
	protected PathDirection m_pathDirection= PathDirection.None; // direction along a path sequence
	protected INode m_lastTargetNodeReached;
}

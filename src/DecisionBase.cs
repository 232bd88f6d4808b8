/*
 * Base for one AI decision, a ScriptableObject that each subclass fills with a ConditionsSatisfied
 * test, an allowed threat-level range and, on success, an OutputBehaviour. Owner has to be
 * assigned before Start, which derives the decision manager, moving entity and director from it.
 * CheckConditionsSatisfied wraps the subclass test and timestamps each change from false to true.
 * UpdateDecision and PostCheckUpdateDecision are empty hooks that subclasses override.
 */
using UnityEngine;

public abstract class DecisionBase : ScriptableObject 
{
    protected abstract bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime);
    public abstract AIDirector.ThreatLevel GetMinAllowedThreatLevel();
    public abstract AIDirector.ThreatLevel GetMaxAllowedThreatLevel();
    
    // Higher is better
    private int m_priority = -1;
    public int priority 
    { 
        get { return m_priority; }
        private set { m_priority = value; }
    }

    /// <summary>
    /// Returns this, so creating and ranking a decision fit in one expression, as DecisionNPC does;
    /// until it is called, priority stays -1.
    /// </summary>
    public DecisionBase SetPriority(int p)
    {
        priority = p;
        return this;
    }

    private AIBehaviour m_OutputBehaviour;
    public AIBehaviour OutputBehaviour
    {
        get { return m_OutputBehaviour; }
        set { m_OutputBehaviour = value; }
    }

    private AI m_Owner;
    public AI Owner
    {
        get { return m_Owner; }
        set { m_Owner = value; }
    }

    private ClassType m_OwnerClass;
    public ClassType OwnerClass
    {
        get { return m_OwnerClass; }
        set { m_OwnerClass = value; }
    }

    private DecisionManagerBase m_OwnerDecisionManager;
    public DecisionManagerBase OwnerDecisionManager
    {
        get { return m_OwnerDecisionManager; }
        set { m_OwnerDecisionManager = value; }
    }

    private MovingEntity m_OwnerMovingEntity;
    public MovingEntity OwnerMovingEntity
    {
        get { return m_OwnerMovingEntity; }
        set { m_OwnerMovingEntity = value; }
    }

    protected AIDirector m_aiDirector;
    private bool m_lastConditionCheckValue;
    private float m_timeLastBecameTrue;
    
    /// <summary>
    /// Measured from the last false-to-true change seen by CheckConditionsSatisfied; before any
    /// such change the stored time is 0, so this equals the time since the level loaded.
    /// </summary>
    public float TimeSinceLastBecameSatisfied
    {
    	get { return Time.timeSinceLevelLoad - m_timeLastBecameTrue; }
    }
    
    public virtual void Start()
    {
        // Owner must already be set, since a null Owner throws here; GameLogic.AIDirector must
        // hold an AIDirector for the cast to succeed.
        OwnerDecisionManager = Owner.GetComponent<DecisionManagerBase>();
        OwnerMovingEntity = Owner;
        m_aiDirector = (AIDirector)GameLogic.AIDirector;
    }

    public virtual void UpdateDecision(UpdateTime updateTime)
    {
    }

    public virtual void PostCheckUpdateDecision(UpdateTime updateTime)
    {
    }

    public bool CheckConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        bool currentResult = ConditionsSatisfied(sensedObjects, numSensedObjects, updateTime);
        
        // Only the transition moves the timestamp; a result that stays true across checks keeps
        // its first time.
        if (!m_lastConditionCheckValue && currentResult)
        {
        	m_timeLastBecameTrue = Time.timeSinceLevelLoad;
        }
        
		m_lastConditionCheckValue = currentResult;
        
        return currentResult;
    }

    public virtual bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        return true;
    }
}

/// <summary>
/// Starts a responsibility check when one of the owner's responsibilities is due, and outputs that
/// responsibility's check behaviour. UpdateDecision notices the moment a patrolling owner stops
/// waiting at a node with a positive wait time. ConditionsSatisfied uses that one-update flag, so a
/// patrol whose path has a wait node breaks off only right after a wait ends.
/// </summary>
public class CheckResponsibilities : DecisionBase
{
    private bool m_ownerWasWaitingLastUpdate;
    private bool m_ownerJustFinishedWaiting;

    public override void UpdateDecision(UpdateTime updateTime)
    {
        // Cleared at the start of every update, so the just-finished flag stays true only until
        // the next call; ConditionsSatisfied sees it only if it runs in between.
        m_ownerJustFinishedWaiting = false;
        
        Patrol patrolBehaviour = Owner.BehaviourStack.CurrentBehaviour() as Patrol;
        Node currentNode = Owner.currentNode as Node;
        if (patrolBehaviour != null
            && currentNode != null
            && currentNode.wait_Time > 0.0f
            && Owner.WaitTrigger)
        {
            m_ownerWasWaitingLastUpdate = true;
        }
        else
        {
            // Falling edge: the owner was waiting last update but not now, for example because the
            // wait trigger dropped or the current behaviour is no longer Patrol.
            if (m_ownerWasWaitingLastUpdate)
            {
                m_ownerJustFinishedWaiting = true;
            }
            m_ownerWasWaitingLastUpdate = false;
        }
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // No new check starts while the owner interacts with another AI, or while a responsibility
        // check, pocket check or guard behaviour is anywhere in the stack.
        if (!Owner.BehaviourStack.CurrentBehaviourIsType<InteractingWithAI>()
            && !Owner.BehaviourStack.BehaviourTypeInStack<CheckOnResponsibility>()
            && !Owner.BehaviourStack.BehaviourTypeInStack<CheckPockets>()
            && !Owner.BehaviourStack.BehaviourTypeInStack<GuardPersonBehaviour>())
        {
            int numberOfResponsibilities = Owner.GetNumResponsibilities();
            for (int i = 0; i < numberOfResponsibilities; i++)
            {
                AIResponsibility responsibility = Owner.GetResponsibility(i);
                if (responsibility.TimeToCheck())
                {
                    Patrol currentBehaviour = Owner.BehaviourStack.CurrentBehaviour() as Patrol;

                    bool shouldCheckResponsibility = true;
                    if (currentBehaviour != null)
                    {
                        // Off a wait-node path a patrol can be interrupted at any time; on one,
                        // only in the update in which the wait just ended.
                        shouldCheckResponsibility = !currentBehaviour.OnPatrolPathWithWaitNode() || m_ownerJustFinishedWaiting;
                    }

                    // Responsibilities are tried in index order, and the first due one not already
                    // being checked wins; any others wait for a later update.
                    if (shouldCheckResponsibility && !CheckOnResponsibility.ResponsibilityIsBeingChecked(responsibility))
                    {
                        OutputBehaviour = responsibility.CreateCheckBehaviour();
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }

    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }
}

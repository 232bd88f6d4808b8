/*
 * A semi-automatic gun whose shot affects only an AI currently in one of eight listed alert or
 * search behaviours. If the behaviour stack allows it, that AI is put back to its disposition's
 * behaviour and its cached threat events are cleared.
 */
using Pathfinding;
using UnityEngine;

public class Neuraliser : SemiAutomaticGun
{
    protected override void Start()
    {
        base.Start();
        // This is paired with the ItemUsed call in BespokeShootLogic, which records a use only
        // when a target is actually reset.
        m_customItemUseTracking = true;
    }

    protected override void BespokeShootLogic()
    {
        if (m_aimTarget != null)
        {
            AI target = MovingEntity.GetAI(m_aimTarget, true);
            if (target != null)
            {
                if (target.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>() ||
                    target.BehaviourStack.CurrentBehaviourIsType<InvestigatePlayer>() ||
                    target.BehaviourStack.CurrentBehaviourIsType<LocalSearch>() ||
                    target.BehaviourStack.CurrentBehaviourIsType<Chase>() ||
                    target.BehaviourStack.CurrentBehaviourIsType<ReportThreats>() ||
                    target.BehaviourStack.CurrentBehaviourIsType<InspectFloor>() ||
                    target.BehaviourStack.CurrentBehaviourIsType<Investigate>() ||
                    target.BehaviourStack.CurrentBehaviourIsType<InspectMissingItem>())
                {
                    // The stack can refuse a change for the Neuralised reason. In that case the
                    // shot does nothing and no use is recorded.
                    if (target.BehaviourStack.AllowBehaviourChange(BehaviourStack.BehaviourStackChangeBlockReason.Neuralised))
                    {
                        if (m_playerStats != null)
                        {
                            m_playerStats.ItemUsed(m_itemType);
                        }
                        target.BehaviourStack.ResetBehaviourStackToDisposition();
                        target.AIThreatEventCache.ClearCache();
                    }
                }
            }
        }
    }

    protected override bool UseShotReactionsOnDamage()
    {
        return false;
    }
}

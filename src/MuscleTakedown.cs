/*
 * Runs the loud takedown, built on TakeDownBase. On entry it takes the direction toward the
 * target, or the forward vector if there is none. It calls SetupInteraction with a distance of
 * 0.7, passing that same vector for both directions rather than its reverse. Exit is left to the
 * base, and the damage type it reports is LoudTakedown.
 */
using UnityEngine;

/// <summary>
/// FSM for piece movement
/// </summary>
public class MuscleTakedown : TakeDownBase 
{
    // functions
    //------------------
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        float dist = 0.7f;

        Vector3 dirVectorTowardTarget;
        if (m_TargetObject != null)
        {
            dirVectorTowardTarget = (m_TargetObject.transform.position - m_Gameobject.transform.position).normalized;
        }
        else
        {
            // Only the master client logs the missing target.
            if (NetManager.isMasterClient)
            {
                Debug.LogErrorFormat (this, "MuscleTakedown.OnStateExit - m_Gameobject = {0}, m_AttackTarget is null", m_Gameobject.name);
            }
            dirVectorTowardTarget = m_Gameobject.transform.forward;
        }

        // Same vector as the target direction, not negated.
        Vector3 dirVectorTowardSource = dirVectorTowardTarget;

		SetupInteraction(dirVectorTowardTarget, dirVectorTowardSource, dist,true);
    }


    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit (animator, stateInfo, layerIndex);
    }

    protected override DamageDealer.DamageType DamageType
    {
        get 
        {
            // TakeDownBase uses this for the death VO and for the damage applied on exit.
            return DamageDealer.DamageType.LoudTakedown;
        }
    }
}

using UnityEngine;

/// <summary>
/// FSM for piece movement
/// </summary>
public class TheifTakedown : TakeDownBase 
{
    // functions
    //------------------
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        // get the local start offset from the animator and apply the move delta to the parent and reset the local offset to its original value

        float dist = 0.8f;

        Vector3 dirVectorTowardTarget;
        if (m_TargetObject != null)
        {
            dirVectorTowardTarget = (m_TargetObject.transform.position - m_Gameobject.transform.position).normalized;
        }
        else
        {
            dirVectorTowardTarget = m_Gameobject.transform.forward;
        }

        // Same direction for both, as in MuscleTakedown.
        Vector3 dirVectorTowardSource = dirVectorTowardTarget;

		SetupInteraction(dirVectorTowardTarget, dirVectorTowardSource, dist,true);
    }


    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
    }

    protected override DamageDealer.DamageType DamageType
    {
        get 
        {
            return DamageDealer.DamageType.QuietTakedown;
        }
    }
}

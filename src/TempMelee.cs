using UnityEngine;

/// <summary>
/// FSM for thief melee
/// </summary>
public class TempMelee : AnimationLogicBase 
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The base enter sets up m_Gameobject, m_TargetObject and the interaction target used
        // below.
        base.OnStateEnter(animator, stateInfo, layerIndex);

        // disabling sensing for both the attacker and the attackee
        if (m_InteractionTargetMovingEntity != null)
        {
            m_InteractionTargetMovingEntity.DisableSenses = true;
        }
        else if (NetManager.isMasterClient)
        {
            // Only the master client logs, so a missing target is not reported once per client.
            Debug.LogErrorFormat(this, "TempMelee.OnStateEnter - m_Gameobject = {0}, m_AttackTargetMovingEntity is null", m_Gameobject.name);
        }

        // Distance passed to SetupInteraction for placing the two characters.
        float dist = 2f;

        Vector3 dirVectorTowardTarget;
        if (m_TargetObject != null)
        {
            dirVectorTowardTarget = (m_TargetObject.transform.position - m_Gameobject.transform.position).normalized;
        }
        else
        {
            if (NetManager.isMasterClient)
            {
                Debug.LogErrorFormat (this, "TempMelee.OnStateExit - m_Gameobject = {0}, m_AttackTarget is null", m_Gameobject.name);
            }
            // Without a target the attacker's forward direction is used, so placement still has a
            // direction.
            dirVectorTowardTarget = m_Gameobject.transform.forward;
        }

        // Source faces the opposite way from target, so the two characters face each other.
        Vector3 dirVectorTowardSource = -dirVectorTowardTarget;


		SetupInteraction(dirVectorTowardTarget, dirVectorTowardSource, dist,true);
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Inventory inv = m_Gameobject.GetComponent<Inventory>();

		// enable sensing for both the attacker and the attackee
        if (m_InteractionTargetMovingEntity != null)
        {
            m_InteractionTargetMovingEntity.DisableSenses = false;
        }
        else if (NetManager.isMasterClient)
        {
            Debug.LogErrorFormat(this, "TempMelee.OnStateExit - m_Gameobject = {0}, m_AttackTargetMovingEntity is null", m_Gameobject.name);
        }

        // Damage is only dealt when a damage dealer exists; the animation parameters below are
        // reset either way.
        if (m_DamageDealer != null)
        {
            // damageAmount is now applied to all TEMPORARY melees
            float damageAmount = 20f;

            m_DamageDealer.Set(ItemKing.Item.Empty, DamageDealer.DamageType.Normal);
            // give melee less damage if melee is on an AI (note: this only accounts/controls damage, a single AI combat profile can determine the length of the attack, etc. )
            if (MovingEntity.GetAI(animator.gameObject, true) != null)
            {
                // AI attackers deal 10 instead of 20, half the damage of a player attacker.
                damageAmount = 10;
            }

            // do this here (it's the end to the melee interaction otherwise, it's too fast) ;that is specific to thiefMelee, hence move code
            if (m_InteractionTargetMovingEntity != null)
            {
                m_InteractionTargetMovingEntity.GetHealthComponent().ApplyDamage(new Health.DamageParam(damageAmount), 1f, m_DamageDealer);
            }
            else if (NetManager.isMasterClient)
            {
                Debug.LogErrorFormat(this, "TempMelee.OnStateExit - m_Gameobject = {0}, m_AttackTargetMovingEntity is null", m_Gameobject.name);
            }

        }
        // Both attacker and target parameters are cleared so neither stays stuck in the melee
        // state.
        MovingEntity.GetMovingEntity(m_Gameobject, false).AnimatedObjComponent.SetAnimationInt(AnimationID.MeleeInteraction, 0, false);

        if (m_TargetObject != null)
        {
            MovingEntity.GetMovingEntity(m_TargetObject, false).AnimatedObjComponent.SetAnimationInt(AnimationID.MeleeReaction, 0, false);
        }
        else if (NetManager.isMasterClient)
        {
            Debug.LogErrorFormat(this, "TempMelee.OnStateExit - m_Gameobject = {0}, m_AttackTarget is null", m_Gameobject.name);
        }

		// The base exit runs last, after the target references above have been used.
		base.OnStateExit(animator, stateInfo, layerIndex);
	}
}

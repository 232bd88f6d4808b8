using UnityEngine;

/// <summary>
/// FSM for piece movement
/// </summary>
public abstract class TakeDownBase : AnimationLogicBase 
{
    /// <summary>
    /// Each subclass picks the damage type, which sets both the voice line and the lethal finish.
    /// </summary>
    protected abstract DamageDealer.DamageType DamageType
    {
        get;
    }

    // functions
    //------------------
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        // The target comes from the attacker's current melee victim; with none, the base enter's
        // target stays.
        if (m_GameobjectMovingEntity != null && m_GameobjectMovingEntity.CurrentEnemyBeingMeleeAttacked != null)
        {
            // get the local start offset from the animator and apply the move delta to the parent and reset the local offset to its original value
            m_TargetObject = m_GameobjectMovingEntity.CurrentEnemyBeingMeleeAttacked.gameObject;
            if (m_TargetObject != null)
            {
                m_InteractionTargetMovingEntity = MovingEntity.GetMovingEntity(m_TargetObject,true);
                if (m_InteractionTargetMovingEntity == null)
                {
                    Debug.LogErrorFormat(this, "AnimationLogicBase.OnStateEnter - m_Gameobject = {0}, m_AttackTargetMovingEntity is null",m_Gameobject.name);
                }
            }
        }
        // disabling sensing for both the attacker and the attackee
        if (m_InteractionTargetMovingEntity != null)
        {
            m_InteractionTargetMovingEntity.DisableSenses = true;
            // Victim is held kinematic so physics does not move it during the animation.
            m_InteractionTargetMovingEntity.rigidBody.isKinematic = true;
        }

        AI aiGameobject = m_InteractionTargetMovingEntity as AI;

        // The cast yields null for a player attacker; SetAIComponentsEnabled is relied on to
        // accept that.
        SetAIComponentsEnabled(m_GameobjectMovingEntity as AI, false);

        if (aiGameobject != null)
        {
            SetAIComponentsEnabled(aiGameobject, false);

            // play the AI take down VO, if this is an AI
            PlayTakeDownVO(aiGameobject);

            aiGameobject.AnimatorComponent.applyRootMotion = true;

        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // do this here too, it's the end to the melee interaction otherwise, it's too fast
        m_Combat._MeleeAttackEnd(m_InteractionTargetMovingEntity);

        // Subclasses can return false to keep AI components off after the takedown.
        if (ResetComponents())
        {
            SetAIComponentsEnabled(m_GameobjectMovingEntity as AI, true);
            SetAIComponentsEnabled(m_InteractionTargetMovingEntity as AI, true);
        }

        // enable sensing for both the attacker and the attackee
        if (m_InteractionTargetMovingEntity != null)
        {
            m_InteractionTargetMovingEntity.DisableSenses = false;

            if (m_DamageDealer != null)
            {
                m_DamageDealer.Set(ItemKing.Item.Empty, DamageType);

                // Health is set to 0, a lethal finish rather than an amount of damage.
                m_InteractionTargetMovingEntity.GetHealthComponent().SetHealth(0, 0, m_DamageDealer);
            }
        }

        MovingEntity.GetMovingEntity(m_Gameobject, false).AnimatedObjComponent.SetAnimationInt(AnimationID.TakeDownInteraction, 0, false);

        base.OnStateExit(animator, stateInfo, layerIndex);
    }

    private void PlayTakeDownVO(AI ai)
    {
        if (ai != null && ai.AIVO != null)
        {
            // Damage types not listed play no voice line.
            switch (DamageType) 
            {
            case DamageDealer.DamageType.QuietTakedown:
                ai.AIVO.RequestPlayVO (VOManager.VO.DeathQuietTakedown, 0, true);
                break;
            case DamageDealer.DamageType.LoudTakedown:
                ai.AIVO.RequestPlayVO (VOManager.VO.DeathLoudTakedown, 0, true);
                break;
            case DamageDealer.DamageType.QuietTakedownSeated:
                ai.AIVO.RequestPlayVO (VOManager.VO.DeathQuietTakedownSeated, 0, true);
                break;
            case DamageDealer.DamageType.LoudTakedownSeated:
                ai.AIVO.RequestPlayVO (VOManager.VO.DeathLoudTakedownSeated, 0, true);
                break;
            default:
                break;
            }
        }
    }
}

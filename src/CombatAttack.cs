/*
 * Runs the attack state inside a CombatBehaviour: the AI shoots with constant aim at strafing
 * speed and holds its spot. Each update first tries evading when too close, evading when aimed on,
 * and throwing a grenade, returning as soon as one acts. After a random 2 to 4 seconds, or after
 * taking damage, it asks for a retreat or tactical move; if the target is in range and visible
 * above minimal damage it asks to move to attack. EnteringState resets the timer, the random time
 * and the damage flag for each new stay in this state.
 */
using UnityEngine;

public class CombatAttack : CombatBase
{
    // Generics
    public CombatAttack( CombatBehaviour parentBehaviour ) : base(Type.Attack, parentBehaviour)
    {	
		// Each instance has its own seeded generator for move times and retreat choices.
		m_rand = new BasicRand();
		m_rand.Init();
    }

    protected override void Dispose( bool disposing )
    {
        if( disposing )
        {
        }
        
        base.Dispose( disposing );
    }
    public override string GetDebugString()
    {
        return "Attack";
    }
    public override void LeavingState()
    {
    }

    public override void EnteringState()
    {
        m_moveTimer = 0.0f;
        // A new move time is drawn each time the state is entered.
        m_moveTime = m_rand.Range(2.0f, 4f);
        m_hasTakenDamage = false;
    }

    // Update
    public override void Update( ref UpdateData updateData, ref UpdateReturnData updateReturnData )
    {
        // The order sets priority: evading when too close comes before evading aim, which comes
        // before a grenade.
        if( EvadeIfTooClose( ref updateData, ref updateReturnData ) )
		{
			return;
		}
		if( EvadeIfAimedOn( ref updateData, ref updateReturnData ) )
		{
			return;
		}
		if( ConsiderThrowingGrenade( ref updateData, ref updateReturnData ) )
		{
			return;
		}

        m_moveTimer += updateData.m_behaviourUpdateTime.deltaTime;
        // For example, with a move time of 3.1 and 0.5 seconds per update, the seventh update
        // (3.5) asks for a move.
        if (m_hasTakenDamage || m_moveTimer >= m_moveTime)
        {
            if (updateData.m_okToTakeCover)
            {
                // When cover is allowed, retreating to cover and plain retreat are picked at
                // random with even odds.
                updateReturnData.Set(m_rand.boolean ? Type.RetreatToCover : Type.Retreat);
            }
            else
            {
				updateReturnData.Set(Type.MoveToTacticalPosition);
            }
        }
        else if( (int)updateData.m_targetInRangeAndVisible > (int)CombatBase.RangeState.MinimalDamage )
        {
            // The range states are compared as ints, so any state above MinimalDamage asks to move
            // to attack.
            updateReturnData.Set(CombatBase.Type.MoveToAttack);
        }
        else
        {
            //We haven't move, just update time and give current time back to the AI so it waits patiently.
            updateReturnData.Set(m_parentBehaviour.AIObj.transform.position, false);
        }

    }


    public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
    {
        // A failed target position gives Invalid instead of another state.
        return CombatBase.Type.Invalid;
    }

    // Get
    public override AIManager.MovementSpeed GetMovementSpeed( AIBehaviour.RaiseGunType raiseType )
    {
        return AIManager.MovementSpeed.StrafingSpeed;
    }

    // Get CanShoot
    public override CombatBase.ShootType CanShoot()
    {
        return CombatBase.ShootType.CanShoot_ConstantAim;
    }

    public override void OnEvent( CombatEvent e )
    {
        if( e == CombatBase.CombatEvent.TakenDamage )
        {
            // The flag makes the next update move the AI and is cleared only when the state is
            // entered again.
            m_hasTakenDamage = true;
        }
    }

    // Members
    private BasicRand m_rand;
    private float m_moveTimer;
    private float m_moveTime;
    private bool m_hasTakenDamage;
}

/*
 * Holds an AI stationary while it plays a throw animation, then sends it to Evade. EnteringState
 * clears the thrown flag and starts the animation. Update keeps the current target position until
 * OnEvent receives GrenadeThrown, and the next update then returns Evade.
 */
using UnityEngine;

public class CombatThrowGrenade : CombatBase
{
	private bool m_grenadeThrown;

	public CombatThrowGrenade(CombatBehaviour parentBehaviour)
	: base(CombatBase.Type.ThrowGrenade, parentBehaviour)
	{
	}
	
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
		}
		
		base.Dispose(disposing);
	}
	
	
	public override string GetDebugString()
	{
		return "Throw Grenade";
	}
	
	public override void LeavingState()
	{
	}
	
	public override void EnteringState()
	{
		m_grenadeThrown = false;
		m_parentBehaviour.AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.Throw, true);
		// The throw variant is passed as the float 4.0 alongside the Throw bool.
		m_parentBehaviour.AIObj.AnimatedObjComponent.SetAnimationFloat(AnimationID.ThrowType, 4.0f);
	}
	
	public override void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		// The flag only changes through OnEvent, so the state lasts until the GrenadeThrown event
		// arrives.
		if (m_grenadeThrown)
		{
			updateReturnData.Set(CombatBase.Type.Evade);
		}
		else
		{
			updateReturnData.Set(updateData.m_targetPosition);
		}
	}

	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		// Should always be set
		return CombatBase.Type.Invalid;
	}

	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		// The AI stays stationary for the whole throw, while CanShoot still allows constant aim.
		return AIManager.MovementSpeed.Stationary;
	}
	
	public override CombatBase.ShootType CanShoot()
	{
		return(CombatBase.ShootType.CanShoot_ConstantAim);
	}

	public override void OnEvent(CombatBase.CombatEvent e)
	{
		if (e == CombatBase.CombatEvent.GrenadeThrown)
		{
			m_grenadeThrown = true;
		}
	}
}

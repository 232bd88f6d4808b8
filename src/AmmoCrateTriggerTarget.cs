using UnityEngine;

/// <summary>
/// This is a trigger target that holds a reference to a AmmoCrate component on it.
/// It's designed to work alongside a AmmoCrateTriggerCondition component.
/// Yehaw!
/// </summary>
public class AmmoCrateTriggerTarget : TriggerTarget 
{
	/// <summary>
	/// Must be assigned; Activate calls it without a null check.
	/// </summary>
	public AmmoCrate m_ammoCrate;
	
	public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        // Only players use the crate; AI activators still run the base activation but get no ammo.
        if (activator.m_player != null)
        {
            m_ammoCrate.UseCrate(activator.m_player);
        }
    }

	public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        if (triggerColliderState.m_player != null && m_ammoCrate != null)
        {
            Gun curGun = triggerColliderState.m_player.Inventory.GetGun(triggerColliderState.m_player.Inventory.m_WeaponSelectState, false);
            bool hasCurGunPool = false;
            if (curGun != null)
            {
                // A gun with an empty magazine but bullets left in its pool blocks the crate,
                // because it only needs a reload.
                hasCurGunPool = curGun.m_AmmoCount == 0 && curGun.m_BulletPool != 0;
            }
            return !m_ammoCrate.GetPlayerHasUsedCrate(triggerColliderState.m_player) && !hasCurGunPool && m_ammoCrate.GetPlayerCanUseCrate(triggerColliderState.m_player);
        }
        return false;
    }
}

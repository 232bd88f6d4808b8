/*
 * A volume effect that stuns whatever it hits through a zero-damage health update. AIs and players
 * have separate base stun times, and AI times are scaled by enemy variant. Both values can be
 * overridden by tuning data or reported back into it.
 */
using UnityEngine;


public class StunVolume : AffectFromPointVolume
{
	public float m_stunTime = 5.0f;
	public float m_PlayerStunTime = 4.0f;

	protected override bool ApplyAffect(Collider collider)
	{
		// A collider that is neither AI nor player still receives the health call, with a stun of
		// 0, and still counts as affected.
		bool isAI = (MovingEntity.GetAI(collider.gameObject) != null);
		bool isPlayer = (MovingEntity.GetPlayer(collider.gameObject) != null);
		Health health = Health.GetHealth(collider.gameObject);
		// Downed targets or targets without Health are skipped, and the method returns false for
		// them.
		if (health != null && !health.Downed)
		{
			float stunTimeAI = 0.0f;
			if (isAI)
			{
				stunTimeAI = m_stunTime;
			}
			else if ( isPlayer )
			{
				stunTimeAI = m_PlayerStunTime;
			}

		    // The health amount is zero, so only the stun value (second argument) has any effect.
		    health.IncrementHealth(0f, CalculateStunMultiplier(stunTimeAI, collider.gameObject), damageDealer);
		    return true;
		}
		return false;
	}

	/// <summary>
	/// The multiplier is 1 unless the object is an AI with a class type. For example, 5 s with a
	/// 0.5 variant multiplier gives 2.5 s.
	/// </summary>
	private float CalculateStunMultiplier(float stunTime, GameObject gameObject)
	{
		float outputStunTime = 1.0f;
		AI ai = MovingEntity.GetAI(gameObject);
		if (ai != null && ai.ClassType != null)
		{
			outputStunTime = EnemyVariants.GetVariantStunTimeMultiplier(ai.ClassType.m_VariantType);
		}

		return stunTime * outputStunTime;
	}

	/// <summary>
	/// Only values present in the tuning data overwrite the fields.
	/// </summary>
	public override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
	{
		base.ApplyTuneableItemValues(tuneableItemsValues);
		if (tuneableItemsValues.m_aiStunTime.HasValue)
		{
			m_stunTime = tuneableItemsValues.m_aiStunTime.Value;
		}

		if (tuneableItemsValues.m_playerStunTime.HasValue)
		{
			m_PlayerStunTime = tuneableItemsValues.m_playerStunTime.Value;
		}
	}

	/// <summary>
	/// Fills only the missing values with the current fields, leaving any values already set.
	/// </summary>
	public override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
	{
		base.GetUntunedTunableValues(tuneableItemsValues);

		if (!tuneableItemsValues.m_aiStunTime.HasValue)
		{
			tuneableItemsValues.m_aiStunTime = m_stunTime;
		}

		if (!tuneableItemsValues.m_playerStunTime.HasValue)
		{
			tuneableItemsValues.m_playerStunTime = m_PlayerStunTime;
		}
	}
}

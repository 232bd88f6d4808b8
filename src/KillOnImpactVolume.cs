/*
 * Sets to zero the health of any Health-bearing object that hits this object's rigidbody hard
 * enough, and credits the kill to the DamageDealer set up in Start.
 */
using UnityEngine;

[RequireComponent(typeof(DamageDealer))]
public class KillOnImpactVolume : MonoBehaviour
{
	private DamageDealer m_damageDealer;

	private Rigidbody m_rigidBody;

	private void Start()
	{
		m_damageDealer = base.gameObject.GetComponent<DamageDealer>();
		if (m_damageDealer == null)
		{
			Debug.LogErrorFormat(this, "KillOnImpactVolume.Start - missing DamageDealer component on {0}.", base.gameObject.name);
			m_damageDealer = base.gameObject.AddComponent<DamageDealer>();
		}
		// The dealer carries an empty item and normal damage, so kills from this volume report no
		// weapon.
		m_damageDealer.Set(ItemKing.Item.Empty, DamageDealer.DamageType.Normal);
		m_rigidBody = GetComponentInParent<Rigidbody>();
		if (m_rigidBody == null)
		{
			Debug.LogError("KillOnImpactVolume is on a gameobject which doesn't have a rigidbody.", this);
			base.enabled = false;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// A squared relative speed above 30 means a speed above about 5.48 units per second.
		// Slower contacts are ignored.
		if (collision.relativeVelocity.sqrMagnitude > 30f)
		{
			Health component = collision.gameObject.GetComponent<Health>();
			if (component != null)
			{
				component.SetHealth(0f, 0f, m_damageDealer);
			}
		}
	}
}

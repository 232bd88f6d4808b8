/*
 * On its first activation, asks the ObjectSpawner to create m_objectToSpawn at this transform. The
 * instance arrives through a callback. DUOUpdate waits until both the instance and an activator
 * exist, then activates the instance and can auto-pickup its first child Item into the activator's
 * inventory. m_spawnRequested is never reset, so each component spawns at most once.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Mission/Space Object Trigger Target")]
public class SpawnObjectTriggerTarget : TriggerTarget
{
	public GameObject		m_objectToSpawn;
	public bool				m_autoPickup;
	
	/// <summary>
	/// Static, so the counter is shared across all these targets. It keeps each spawned name unique
	/// by appending 0, 1, 2 and so on.
	/// </summary>
	private static int 		m_spawnNum = 0;
	private GameObject		m_instance = null;
	private bool			m_spawnRequested = false;
	private TriggerCollider.TriggerColliderState	m_activator;

	public SpawnObjectTriggerTarget()
	{
	}


	public override bool	DoUpdate
	{
		get
		{
			return true;
		}
	}

	public override void		Activate				(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		base.Activate(activator, reason, conditionMet);

		if (!m_spawnRequested)
		{
			Spawn();
		}		
		
		// Stored apart from the spawn because the callback may arrive later. DUOUpdate pairs the
		// two once both are set.
		m_activator = activator;
	}

	public override void OnStayTriggerNonEmpty()
	{
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		return true;
	}
	
	public override void DUOUpdate()
	{
		base.DUOUpdate();

		if (m_activator != null && m_instance != null)
		{
			m_instance.SetActive(true);

			if (m_autoPickup)
			{
				Inventory activatorsInventory = m_activator.m_inventory;

				if(activatorsInventory != null)
				{
					Item pickupItem = m_instance.GetComponentInChildren<Item>();

					if(pickupItem != null)
					{
						activatorsInventory.PickupItem(pickupItem);
					}
				}				
			}

			m_activator = null;
			m_instance = null;
		}
	}

	private void Spawn()
	{
		ObjectSpawner spawner = (ObjectSpawner)GameLogic.ObjectSpawner;

		if (spawner != null)
		{
			ObjectSpawner.Params spawnParams = new ObjectSpawner.Params();
			spawnParams.Init(m_objectToSpawn, m_objectToSpawn.name+(m_spawnNum++)+"(SpawnObjectTriggerAction)", gameObject.transform.position, gameObject.transform.rotation, gameObject.transform, false);
			spawner.CreateObject(spawnParams, delegate (GameObject g) { m_instance = g; } );
		}

		// Set even when no spawner exists, so no later activation retries.
		m_spawnRequested = true;
	}
}

/*
 * Tracks something an AI must check on at random intervals: either another character staying
 * alive, or an item staying where it was or in the AI's pocket. The abstract base owns the timing.
 * TimeToCheck reports a due check, and CheckIsResponsibilityOK reschedules it and asks the
 * subclass whether all is well. The static Report methods pass one observation to every AI holding
 * a responsibility for the same GameObject. Interval bounds are static tuneables shared by all
 * instances, read from level data on first construction and again on each tuneables load. The two
 * creator classes attach responsibilities for spawned characters and items, including ones spawned
 * later.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AIResponsibility
{
	protected AI m_responsibleAi;
	BasicRand m_random;
	/// <summary>
	/// Starts at zero, so a new responsibility is due at once until PickNewCheckTime is first
	/// called.
	/// </summary>
	protected float m_nextCheckTime = 0.0f;
	protected float m_lastCheckedTime = 0.0f;
	bool m_responsibilityPreventsMapSearches;

	/// <summary>
	/// Bounds in seconds for the random gap picked by PickNewCheckTime; subclasses return one of
	/// the shared static tuneable pairs.
	/// </summary>
	protected abstract float GetMinTimeBetweenChecks();
	protected abstract float GetMaxTimeBetweenChecks();

	/// <summary>
	/// Reached only through CheckIsResponsibilityOK, so each query also counts as a check.
	/// </summary>
	protected abstract bool IsResponsibilityOK();

	public abstract bool ResponsibilityRestrictsMovement();

	public abstract AIBehaviour CreateCheckBehaviour();

	public abstract GameObject GetCheckGameObject();
	public abstract Vector3 GetCheckPosition();

	public AIResponsibility(AI responsibleAI, bool responsibilityPreventsMapSearches)
	{
		// Tuneables are static and shared, and the first constructor to run reads them from the
		// persistent level data. If that data is null, the defaults below stay and the next
		// constructor tries again.
		if (!m_tuneablesRead)
		{
			LevelData levelData = (LevelData) PersistentScripts.LevelData;
			ReadTuneables(levelData);
		}

		m_responsibleAi = responsibleAI;
		// Each responsibility draws its intervals from its own generator, created by the owning AI
		// and released in the finalizer.
		m_random = responsibleAI.CreateRand();
		m_responsibilityPreventsMapSearches = responsibilityPreventsMapSearches;
	}

	~AIResponsibility()
	{
		if (m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}
	}

    public bool TimeToCheck()
    {
		// Compared against time since the level loaded, so schedules are relative to the current
		// level.
		return ( Time.timeSinceLevelLoad >= m_nextCheckTime );
    }

	public float TimeSinceChecked()
	{
		return ( Time.timeSinceLevelLoad - m_lastCheckedTime );
	}

	public void PickNewCheckTime()
	{
		// With level time 100, min 30 and max 60, the next check falls between about 130 and 160.
		m_nextCheckTime = Time.timeSinceLevelLoad + m_random.Range(GetMinTimeBetweenChecks(), GetMaxTimeBetweenChecks());
	}

	/// <summary>
	/// Counts as a check whatever the outcome. The next check is rescheduled and the timestamp
	/// reset before the subclass is asked. The owning AI is asked to re-sort because
	/// TimeSinceChecked has just dropped to zero for this one.
	/// </summary>
	public bool CheckIsResponsibilityOK()
	{
		PickNewCheckTime();
		m_lastCheckedTime = Time.timeSinceLevelLoad;
		m_responsibleAi.RequestSortResponsibilitiesOnTimeSinceChecked();
		return IsResponsibilityOK();
	}

	public bool ResponsibilityPreventsMapSearches()
	{
		return m_responsibilityPreventsMapSearches;
	}

	static void ReadTuneables(LevelData levelData)
	{
		if (levelData != null)
		{
			// Each pair bounds one kind of check: pocket checks for items the AI carries, person
			// checks for guarded characters, and location checks for items left in place.
			levelData.TryGetValue("ResponsibilityChecks/MinTimeBetweenPocketChecks",		out m_minTimeBetweenPocketChecks);
			levelData.TryGetValue("ResponsibilityChecks/MaxTimeBetweenPocketChecks",		out m_maxTimeBetweenPocketChecks);
			levelData.TryGetValue("ResponsibilityChecks/MinTimeBetweenPersonChecks",		out m_minTimeBetweenPersonChecks);
			levelData.TryGetValue("ResponsibilityChecks/MaxTimeBetweenPersonChecks",		out m_maxTimeBetweenPersonChecks);
			levelData.TryGetValue("ResponsibilityChecks/MinTimeBetweenLocationChecks",		out m_minTimeBetweenLocationChecks);
			levelData.TryGetValue("ResponsibilityChecks/MaxTimeBetweenLocationChecks",		out m_maxTimeBetweenLocationChecks);

			// Set only after non-null level data was read, which keeps later constructors from
			// reading again.
			m_tuneablesRead = true;
		}
	}

	/// <summary>
	/// Creating this instance runs TuneablesUpdater's static constructor, which hooks tuneable
	/// reloads for the whole class.
	/// </summary>
	private static TuneablesUpdater m_tuneablesUpdater = new TuneablesUpdater();
	private static bool m_tuneablesRead = false;

    /// <summary>
    /// Defaults in seconds, used until level data supplies values, so checks fall 30 to 60 seconds
    /// apart.
    /// </summary>
    protected static float m_minTimeBetweenPocketChecks = 30.0f;
    protected static float m_maxTimeBetweenPocketChecks = 60.0f;

    protected static float m_minTimeBetweenPersonChecks = 30.0f;
    protected static float m_maxTimeBetweenPersonChecks = 60.0f;

    protected static float m_minTimeBetweenLocationChecks = 30.0f;
    protected static float m_maxTimeBetweenLocationChecks = 60.0f;

    public static void ReportResponsibilityOK(AIResponsibility responsibility)
	{
		GameObject checkObject = responsibility.GetCheckGameObject();

		ReportResponsibilityObjectOK(checkObject);
	}

	/// <summary>
	/// One observation counts for every AI: each responsibility anywhere that checks this
	/// GameObject is marked checked and rescheduled, and its OK result is ignored. If an AI had a
	/// match and its running CheckOnResponsibility is checking the same object, that behaviour ends
	/// in success.
	/// </summary>
	public static void ReportResponsibilityObjectOK(GameObject checkObject)
	{
		foreach (AI ai in AIManager.all_AI)
		{
			bool bCheckedResponsibility = false;
			int numResponsibilities = ai.GetNumResponsibilities();
			for (int i = 0; i < numResponsibilities; i++)
			{
				AIResponsibility responsibility = ai.GetResponsibility(i);
				if (responsibility.GetCheckGameObject() == checkObject)
				{
					responsibility.CheckIsResponsibilityOK();
					bCheckedResponsibility = true;
				}
			}

			if (bCheckedResponsibility)
			{
				CheckOnResponsibility checkOnResponsibility = ai.BehaviourStack.GetBehaviourOfType<CheckOnResponsibility>();
				if (checkOnResponsibility != null && checkOnResponsibility.Responsibility != null && checkOnResponsibility.Responsibility.GetCheckGameObject() == checkObject)
				{
					checkOnResponsibility.CheckEndSuccess();
				}
			}
		}
	}

	public static void ReportResponsibilityNotOK(AIResponsibility responsibility)
	{
		GameObject checkObject = responsibility.GetCheckGameObject();

		ReportResponsibilityObjectNotOK(checkObject);
	}

	/// <summary>
	/// Matches are gathered first and removed afterwards, because removing inside the indexed loop
	/// would shift indices and skip entries. A new set is built for each AI.
	/// </summary>
	public static void ReportResponsibilityObjectNotOK(GameObject checkObject)
	{
		foreach (AI ai in AIManager.all_AI)
		{
			HashSet<AIResponsibility> responsibilitiesThatFail = new HashSet<AIResponsibility>();
			int numResponsibilities = ai.GetNumResponsibilities();
			for (int i = 0; i < numResponsibilities; i++)
			{
				AIResponsibility responsibility = ai.GetResponsibility(i);
				if (responsibility.GetCheckGameObject() == checkObject)
				{
					responsibilitiesThatFail.Add(responsibility);
				}
			}

			if (responsibilitiesThatFail.Count > 0)
			{
				CheckOnResponsibility checkOnResponsibility = ai.BehaviourStack.GetBehaviourOfType<CheckOnResponsibility>();
				// A responsibility the AI is actively checking is left to the behaviour's failure
				// path instead of being removed here.
				if (checkOnResponsibility != null && responsibilitiesThatFail.Contains(checkOnResponsibility.Responsibility))
				{
					responsibilitiesThatFail.Remove(checkOnResponsibility.Responsibility);
					checkOnResponsibility.CheckEndFailure();
				}

				foreach (AIResponsibility responsibility in responsibilitiesThatFail)
				{
                    ai.RemoveResponsibility(responsibility);

					// Runs once per removed responsibility, asking the AI's disposition for a map
					// search or a long local search.
					ai.BehaviourStack.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearch(DispositionOptions.Disposition.SearchMap, LocalSearch.Duration.Long, null);
				}
			}
		}

		// Reinforcement guard points are told once, after every AI has been handled.
		ReinforcementGuardPoint.ReportGuardingObjectNotOK(checkObject);
	}

	/// <summary>
	/// Maps an object to the one a responsibility should track. Characters and real items stand for
	/// themselves, and a proxy yields the item it finally spawned. Anything else, including a proxy
	/// that has not spawned yet, gives null.
	/// </summary>
	public static GameObject ResolveActualResponsibilityObject(GameObject objectToBeResolved)
	{
		MovingEntity movingEntity = MovingEntity.GetMovingEntity( objectToBeResolved, true );
		if (movingEntity != null)
		{
			return objectToBeResolved;
		}

		Item item = objectToBeResolved.GetComponent<Item>();
		if ( item != null )
		{
			return objectToBeResolved;
		}

		ProxyItem proxyItem = objectToBeResolved.GetComponent<ProxyItem>();
		if ( proxyItem != null && proxyItem.m_FinalSpawnedItem != null )
		{
			return proxyItem.m_FinalSpawnedItem.gameObject;
		}

		return null;
	}

	/// <summary>
	/// Exists for its static constructor alone.
	/// </summary>
	private class TuneablesUpdater
	{
		static TuneablesUpdater()
		{
			// Re-reads the intervals on every tuneables load, so instances pick up new values at
			// their next reschedule.
			LevelData.OnTuneablesLoaded += (LevelData levelData) =>
			{
				ReadTuneables(levelData);
			};
		}
	}
}

/// <summary>
/// Guards another AI; the responsibility holds while that AI has a Health component reporting
/// alive.
/// </summary>
public class AICharacterResponsibility : AIResponsibility
{
	AI m_guardedAI = null;

	public AICharacterResponsibility(AI responsibleAi, AI guardedAI, bool responsibilityPreventsMapSearches)
	: base( responsibleAi, responsibilityPreventsMapSearches )
	{
		m_guardedAI = guardedAI;
	}

	// Protected

	protected override float GetMinTimeBetweenChecks()
	{
		return m_minTimeBetweenPersonChecks;
	}

	protected override float GetMaxTimeBetweenChecks()
	{
		return m_maxTimeBetweenPersonChecks;
	}

	protected override bool IsResponsibilityOK()
	{
		// A destroyed guarded AI also fails here, since Unity objects compare equal to null once
		// destroyed.
		if (m_guardedAI != null)
		{
			Health health = m_guardedAI.GetHealthComponent();
			if ( health != null && health.Alive() )
			{
				return true;
			}
		}

		return false;
	}

	public override bool ResponsibilityRestrictsMovement()
	{
		return true;
	}

	public override AIBehaviour CreateCheckBehaviour()
	{
		CheckOnResponsibility checkOnResponsibility = ScriptableObject.CreateInstance<CheckOnResponsibility>();
		// If setup fails, the created behaviour is destroyed and null returned, so callers must
		// cope with getting no behaviour.
		if ( checkOnResponsibility.InitCheckReturnValue( this ) )
		{
			return checkOnResponsibility;
		}
		else
		{
			GameObject.Destroy( checkOnResponsibility );
			return null;
		}
	}

	public override GameObject GetCheckGameObject()
	{
		return m_guardedAI.gameObject;
	}

	public override Vector3 GetCheckPosition()
	{
		return m_guardedAI.transform.position;
	}
}

/// <summary>
/// Guards an item that is either carried by the AI or left at a spot. Which kind it is selects both
/// the interval tuneables and the check behaviour.
/// </summary>
public class AIItemResponsibility : AIResponsibility
{
	Item m_item = null;
	bool m_itemTakenByPlayer = false;
	bool m_itemDroppedByAI = false;
	bool m_itemOwnedByAI = false;
	/// <summary>
	/// Captured at construction, so checks go to where the item started, not where it is now.
	/// </summary>
	Vector3 m_itemOriginalPosition;

	public AIItemResponsibility(AI responsibleAi, Item item, bool responsibilityPreventsMapSearches = false)
	: base( responsibleAi, responsibilityPreventsMapSearches )
	{
		m_item = item;
		m_itemOriginalPosition = m_item.transform.position;

		// Ownership can turn on later through ItemPickedUp, and nothing in this class clears it.
		m_itemOwnedByAI = (m_item.owner == m_responsibleAi.gameObject);
		// These delegates keep the taken and dropped flags current between checks; the finalizer
		// unregisters them.
		m_item.AddItemPickedUpDelegate(ItemPickedUp);
		m_item.AddItemDroppedDelegate(ItemDropped);
	}

	~AIItemResponsibility()
	{
		if ( m_item != null )
		{
			m_item.RemoveItemPickedUpDelegate(ItemPickedUp);
			m_item.RemoveItemDroppedDelegate(ItemDropped);
		}
	}

	// Protected

	protected override float GetMinTimeBetweenChecks()
	{
		return m_itemOwnedByAI ? m_minTimeBetweenPocketChecks : m_minTimeBetweenLocationChecks;
	}

	protected override float GetMaxTimeBetweenChecks()
	{
		return m_itemOwnedByAI ? m_maxTimeBetweenPocketChecks : m_maxTimeBetweenLocationChecks;
	}

	protected override bool IsResponsibilityOK()
	{
		// Both flags are only ever set, so once the player took the item or the AI dropped it,
		// every later check fails.
		return (!m_itemTakenByPlayer && !m_itemDroppedByAI);
	}

	public override bool ResponsibilityRestrictsMovement()
	{
		// A carried item moves with the AI, so only an item left in place ties the AI to a
		// position.
		return !m_itemOwnedByAI;
	}

	public override AIBehaviour CreateCheckBehaviour()
	{
		if (m_itemOwnedByAI)
        {
            // Carried items get CheckPockets, whose setup here returns no status. Location checks
            // can yield null, as for characters.
            CheckPockets checkPockets = ScriptableObject.CreateInstance<CheckPockets>();
            checkPockets.InitCheck(this);
            return checkPockets;
        }
        else
        {
			CheckOnResponsibility checkOnResponsibility = ScriptableObject.CreateInstance<CheckOnResponsibility>();
			if ( checkOnResponsibility.InitCheckReturnValue( this ) )
			{
				return checkOnResponsibility;
			}
			else
			{
				GameObject.Destroy( checkOnResponsibility );
				return null;
			}
		}
	}

	public override GameObject GetCheckGameObject()
	{
		// Quick check to catch invalid references (Errors if referencing destroyed objects)
		return ( m_item != null ) ? m_item.gameObject : null;
	}

	public override Vector3 GetCheckPosition()
	{
		return m_itemOriginalPosition;
	}

	void ItemPickedUp( Item item )
	{
		// A player pickup marks the loss and reschedules, so the AI learns of it at a check min to
		// max seconds from now. When the responsible AI itself picks the item up, it becomes a
		// pocket responsibility from then on.
		if (item.ownerIsPlayer)
		{
			m_itemTakenByPlayer = true;
			PickNewCheckTime();
		}
		else if ( item.owner == m_responsibleAi.gameObject )
		{
			m_itemOwnedByAI = true;
		}
	}

	void ItemDropped( Item item )
	{
		// Counts only when the item was considered carried and its last owner is this AI; other
		// drops change nothing.
		if ( m_itemOwnedByAI && item.m_currentOrLastOwnerMovingEntity == m_responsibleAi )
		{
			m_itemDroppedByAI = true;
			PickNewCheckTime();
		}
	}
}


/// <summary>
/// Gives an AI a person responsibility for each character a spawner has already produced and each
/// it produces later.
/// </summary>
public class AICharacterResponsibilityCreator
{
	CharacterSpawn m_spawner = null;
	AI m_ai = null;
	bool m_responsibilitiesPreventMapSearches;

	public AICharacterResponsibilityCreator( AI ai, CharacterSpawn spawner, bool responsibilitiesPreventMapSearches )
	{
		m_ai = ai;
		m_spawner = spawner;
		m_responsibilitiesPreventMapSearches = responsibilitiesPreventMapSearches;

		// Existing spawns are covered first, then the spawn delegate handles new ones; the
		// finalizer unsubscribes.
		foreach( GameObject objectSpawned in m_spawner.ObjectsSpawned() )
		{
			AddCharacterResponsibility(m_spawner, objectSpawned);
		}

		m_spawner.AddSpawnDelegate( AddCharacterResponsibility );
	}

	~AICharacterResponsibilityCreator()
	{
		if (m_spawner)
		{
			m_spawner.RemoveSpawnDelegate( AddCharacterResponsibility );
		}
	}

	void AddCharacterResponsibility(Spawner spawner, GameObject objectSpawned)
	{
		// Spawned objects without an AI get no responsibility.
		AI otherAI = MovingEntity.GetAI(objectSpawned, true);
		if ( otherAI != null )
		{
			m_ai.AddResponsibility( new AICharacterResponsibility( m_ai, otherAI, m_responsibilitiesPreventMapSearches ) );
		}
	}
}

/// <summary>
/// Gives an AI an item responsibility for the item a proxy spawns, whether it spawned already or
/// does so later.
/// </summary>
public class AIItemResponsibilityCreator
{
	ProxyItem m_proxyItem = null;
	AI m_ai = null;
	bool m_responsibilitiesPreventMapSearches;

	public AIItemResponsibilityCreator( AI ai, ProxyItem proxyItem, bool responsibilitiesPreventMapSearches )
	{
		m_ai = ai;
		m_proxyItem = proxyItem;
		m_responsibilitiesPreventMapSearches = responsibilitiesPreventMapSearches;

		m_proxyItem.AddProxyItemSpawnedDelegate( ProxyItemSpawned );
		// An item that already exists gets its responsibility at once; later spawns arrive through
		// the delegate.
		if (m_proxyItem.m_FinalSpawnedItem != null)
		{
			m_ai.AddResponsibility( new AIItemResponsibility( m_ai, m_proxyItem.m_FinalSpawnedItem , m_responsibilitiesPreventMapSearches ) );
		}
	}

	~AIItemResponsibilityCreator()
	{
		if (m_proxyItem != null)
		{
			m_proxyItem.RemoveProxyItemSpawnedDelegate( ProxyItemSpawned );
		}
	}

	void ProxyItemSpawned( ProxyItem proxyItem )
	{
		m_ai.AddResponsibility( new AIItemResponsibility( m_ai, m_proxyItem.m_FinalSpawnedItem, m_responsibilitiesPreventMapSearches ) );
	}
}

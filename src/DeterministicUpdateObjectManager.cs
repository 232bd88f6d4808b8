/*
 * Keeps a registry of update objects sorted by unique id and runs their fixed, late and regular
 * updates in that id order each frame. Add, Remove, Started, Enabled and Disabled change the
 * registry at once when no update pass is running. During a pass they are queued instead, then
 * replayed in order once the pass ends. Enable state changes only set a flag, and the per-phase
 * update arrays are rebuilt from the sorted registry at the start of the next pass. An object is
 * updated only after it has been added, started and enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class DeterministicUpdateObjectManager<T> : MonoBehaviour, ILevelState
{
	#region Nested type: KeyComparer

	/// <summary>
	/// Orders keys by ascending m_uniqueId, which fixes the order of every update list and of the
	/// level-ready calls.
	/// </summary>
	public class KeyComparer : IComparer<DUOUniqueId>
	{
		#region Implementation of IComparer<in DUOUniqueId>

		public int Compare(DUOUniqueId x, DUOUniqueId y)
		{
			return x.m_uniqueId.CompareTo(y.m_uniqueId);
		}

		#endregion
	}

	#endregion

	#region Nested type: ObjectData

	/// <summary>
	/// Per-object bookkeeping; m_enabled can only turn true once m_started is true.
	/// </summary>
	protected class ObjectData
	{
		public DeterministicUpdateObject<T> m_object;
		public bool                 m_started;
		public bool                 m_enabled;

		public ObjectData(DeterministicUpdateObject<T> o)
		{
			m_object    = o;
			m_started   = false;
			m_enabled   = false;
		}
	}

	#endregion

	/// <summary>
	/// SortedList.Add throws on a duplicate key, so each unique id can be registered only once;
	/// 2048 is only the initial capacity.
	/// </summary>
	private SortedList<DUOUniqueId,ObjectData> m_objectsStorage = new SortedList<DUOUniqueId,ObjectData>(2048, new KeyComparer());		// 2k buffer
	/// <summary>
	/// Reassigned together with m_numObjects after every successful add or remove.
	/// </summary>
	protected IList<ObjectData> m_sortedObjects;
	protected int               m_numObjects;
	protected int m_numFixedUpdate;
	protected int m_numLateUpdate;
	protected int m_numUpdate;

	//
	// Objects that are started (started==true)
	//

	private DeterministicUpdateObject<T>[] m_fixedUpdate = new DeterministicUpdateObject<T>[2048];		// 2K buffer
	/// <summary>
	/// Only the first m_numLateUpdate entries are valid; later slots may still hold references left
	/// by an earlier, longer build.
	/// </summary>
	private DeterministicUpdateObject<T>[]  m_lateUpdate = new DeterministicUpdateObject<T>[2048];
	private DeterministicUpdateObject<T>[]        m_update = new DeterministicUpdateObject<T>[2048];

	//
	// Deferred operations
	//

	#region Nested type: DeferredOperation

	private class DeferredOperation
	{
		public DeferredOperationType    m_type;
		public DeterministicUpdateObject<T>	m_target;

		public DeferredOperation(DeferredOperationType type, DeterministicUpdateObject<T> target)
		{
			m_type	= type;
			m_target	= target;
		}
	}

	#endregion

	#region Nested type: DeferredOperationType

	private enum DeferredOperationType
	{
		Add,
		Remove,
		Start,
		Enable,
		Disable
	}

	#endregion

	/// <summary>
	/// Replayed first-in first-out, so an Add queued before a Start for the same object is applied
	/// first.
	/// </summary>
	private Queue<DeferredOperation> m_deferredOperations = new Queue<DeferredOperation>(64);	// 64 buffer

	public int numObjects{ get { return m_numObjects; } }

	public int numFixedUpdate { get { return m_numFixedUpdate; } }

	public int numLateUpdate { get { return m_numLateUpdate; } }

	public int numUpdate { get { return m_numUpdate; } }

	// Note: we could avoid the added complexity of tracking the m_updateCounter
	// and just track when we were doing updates (a bool), and then just defer all operations
	// until the update was done.  It's basically the same.  This way, though, lets us 
	// be concurrent until we actually hit an update.

	private bool m_levelReady;
	#region Implementation of ILevelState

	/// <summary>
	/// LevelReady arms a one-shot DUOLevelReady broadcast in the next DUOUpdate; Unloading disarms
	/// it if it has not fired yet.
	/// </summary>
	void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		if (state == LevelData.LevelLoadState.LevelReady) 
		{
			m_levelReady = true;
		}
		else if (state == LevelData.LevelLoadState.Unloading) 
		{
			m_levelReady = false;
		}
	}

	#endregion



	/// <summary>
	/// Greater than zero while an update pass is iterating; any registry or enable change requested
	/// then is queued.
	/// </summary>
	private int  m_updateCounter;

	void Awake()
	{
		m_sortedObjects	= m_objectsStorage.Values;
		m_numObjects 		= m_sortedObjects.Count;
	}

	private static int m_instanceCount = 0;

	private void OnEnable()
	{
		// A static field in a generic class is separate for each T, so this counts instances per
		// object type and logs when a second one is enabled.
		if ((++m_instanceCount) != 1)
		{
			Debug.LogError("We should only ever have one instance of DeterministicUpdateObjectManager for " + typeof(T).ToString()); // Not the best message, but nice to know something isn't asploding
		}
	}

	private void OnDisable()
	{
		if ((--m_instanceCount) != 0)
		{
			Debug.LogError("Something bad has happened in DeterministicUpdateObjectManager for " + typeof(T).ToString()); // Not the best message, but nice to know something isn't asploding
		}
	}

	public virtual void DUOFixedUpdate()
	{
		// Runs before the counter is raised, because the rebuild is allowed only when the counter
		// is zero.
		CheckUpdateListGenerationRequired();

		// Raised so that calls made from inside object callbacks are queued, not applied while the
		// arrays are being walked.
		m_updateCounter++;
		for (int i=0;i<m_numFixedUpdate;i++)
		{
			try
			{
				// Each call has its own try, so an exception is logged against that object and the
				// remaining objects still update.
				m_fixedUpdate[i].DUOFixedUpdate();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e, m_fixedUpdate[i]);
			}
		}
		m_updateCounter--;

		// Applies changes queued during the pass now that the counter is back to zero.
		DeferredOperations();
	}

	public virtual void DUOLateUpdate()
	{
		CheckUpdateListGenerationRequired();

		m_updateCounter++;
		for (int i=0;i<m_numLateUpdate;i++)
		{
			try
			{
				m_lateUpdate[i].DUOLateUpdate();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e, m_lateUpdate[i]);
			}
		}
		m_updateCounter--;

		DeferredOperations();
	}

	public virtual void DUOUpdate()
	{
		CheckUpdateListGenerationRequired();

		m_updateCounter++;
		if (m_levelReady)
		{
			// Cleared before the loop, so each LevelReady notice gives one broadcast; it reaches
			// every enabled object, whether or not it uses DoUpdate.
			m_levelReady = false;

			for (int i=0;i<m_numObjects;i++)
			{
				try
				{
					ObjectData o = m_sortedObjects[i];
					if (o.m_enabled)
					{
						o.m_object.DUOLevelReady();
					}
				}
				catch (System.Exception e)
				{
					Debug.LogException(e, m_sortedObjects[i].m_object);
				}
			}
		}
		for (int i=0;i<m_numUpdate;i++)
		{
			try
			{
				m_update[i].DUOUpdate();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e, m_update[i]);
			}
		}
		m_updateCounter--;

		DeferredOperations();
	}

	/// <summary>
	/// Outside a pass, the object is stored under its DUOGetUniqueId key but is not updated until
	/// Started and Enabled are called for it.
	/// </summary>
	public virtual void Add(DeterministicUpdateObject<T> o)
	{
		if (m_updateCounter <= 0)
		{
			DUOUniqueId   key  = o.DUOGetUniqueId();
			m_objectsStorage.Add(key, new ObjectData(o));
			m_sortedObjects		= m_objectsStorage.Values;
			m_numObjects		= m_sortedObjects.Count;
		}
		else
		{
			m_deferredOperations.Enqueue(new DeferredOperation(DeferredOperationType.Add,o));
		}
	}

	public void Remove(DeterministicUpdateObject<T> o)
	{
		if (m_updateCounter <= 0)
		{
			DUOUniqueId key  = o.DUOGetUniqueId();
			// Returns false for an unknown key; that case logs an error unless the application is
			// quitting.
			if (m_objectsStorage.Remove(key))
			{
				m_sortedObjects = m_objectsStorage.Values;
				m_numObjects	= m_sortedObjects.Count;
			}
			else if (!PersistentScripts.IsApplicationQuitting)
			{
				Debug.LogError("Remove: This should not be possible");
			}
		}
		else
		{
			m_deferredOperations.Enqueue(new DeferredOperation(DeferredOperationType.Remove,o));
		}
	}

	/// <summary>
	/// Marks the object started, then routes through Enabled, so starting also enables it and
	/// requests a list rebuild.
	/// </summary>
	public void Started(DeterministicUpdateObject<T> o)
	{
		if (m_updateCounter <= 0)
		{
			DUOUniqueId key  = o.DUOGetUniqueId();
			ObjectData data;
			if (m_objectsStorage.TryGetValue(key, out data))
			{
				data.m_started = true;
				Enabled(o); // This will recheck m_started...it's just an efficiency thing
			}
			else
			{
				Debug.LogError("Started: This should not be possible"); // Not the best message, but nice to know something isn't asploding
			}
		}
		else
		{
			m_deferredOperations.Enqueue(new DeferredOperation(DeferredOperationType.Start,o));
		}
	}

	public void Enabled(DeterministicUpdateObject<T> o)
	{
		if (m_updateCounter <= 0)
		{
			DUOUniqueId key  = o.DUOGetUniqueId();
			ObjectData data;
			if (m_objectsStorage.TryGetValue(key, out data))
			{
				// Enabling before Started is ignored. For example, Add, then Enabled (ignored),
				// then Started leaves the object enabled.
				if (data.m_started)
				{
					data.m_enabled	= true;
					m_updateListGenerationRequired	= true;
				}
			}
			else
			{
				Debug.LogError("Enabled: This should not be possible"); // Not the best message, but nice to know something isn't asploding
			}
		}
		else
		{
			m_deferredOperations.Enqueue(new DeferredOperation(DeferredOperationType.Enable,o));
		}
	}

	public void Disabled(DeterministicUpdateObject<T> o)
	{
		if (m_updateCounter <= 0)
		{
			DUOUniqueId key  = o.DUOGetUniqueId();
			ObjectData data;
			if (m_objectsStorage.TryGetValue(key, out data))
			{
				// As with Enabled, objects that are not yet started are left unchanged.
				if (data.m_started)
				{
					data.m_enabled	= false;
					m_updateListGenerationRequired	= true;
				}
			}
			else if (!PersistentScripts.IsApplicationQuitting)
			{
				// If the Singleton is already null, then we can't do any of this bookkeeping.
				Debug.LogError("Disabled: This should not be possible"); // Not the best message, but nice to know something isn't asploding
			}
		}
		else
		{
			m_deferredOperations.Enqueue(new DeferredOperation(DeferredOperationType.Disable,o));
		}
	}

	/// <summary>
	/// Set by Enabled and Disabled, and cleared once the lists are rebuilt at the start of a later
	/// pass.
	/// </summary>
	private bool	m_updateListGenerationRequired;

	/// <summary>
	/// Walks the id-sorted registry and appends each enabled object to every list whose Do property
	/// is true, so one object can appear in several lists. The Do properties are read only here, so
	/// a change in them takes effect at the next rebuild.
	/// </summary>
	private void BuildUpdateLists()
	{ 
		m_numFixedUpdate	= 0;
		m_numLateUpdate	= 0;
		m_numUpdate		= 0;
		int fixeUpdateLength	= m_fixedUpdate.Length;
		int lateUpdateLength	= m_lateUpdate.Length;
		int updateLength		= m_update.Length;

		for (int i=0;i<m_numObjects;i++)
		{
			ObjectData o = m_sortedObjects[i];
			if (o.m_enabled)
			{
				if (o.m_object.DoFixedUpdate)
				{
					// A full array grows by 1024 slots; for example, the 2049th entry grows the
					// array from 2048 to 3072.
					if (m_numFixedUpdate == fixeUpdateLength)
					{							// Grow by 1k
						fixeUpdateLength += 1024;
						System.Array.Resize(ref m_fixedUpdate, fixeUpdateLength);
					}
					m_fixedUpdate[m_numFixedUpdate++] = o.m_object;
				}
				if (o.m_object.DoLateUpdate)
				{
					if (m_numLateUpdate == lateUpdateLength)
					{							// Grow by 1k
						lateUpdateLength += 1024;
						System.Array.Resize(ref m_lateUpdate, lateUpdateLength);
					}
					m_lateUpdate[m_numLateUpdate++] = o.m_object;
				}
				if (o.m_object.DoUpdate)
				{
					if (m_numUpdate == updateLength)
					{							// Grow by 1k
						updateLength += 1024;
						System.Array.Resize(ref m_update, updateLength);
					}
					m_update[m_numUpdate++] = o.m_object;
				}
			}
		}
	}

	private void CheckUpdateListGenerationRequired()
	{
		// Skipped inside a pass, so the arrays never change while they are being iterated.
		if ((m_updateCounter == 0) && m_updateListGenerationRequired)
		{
			BuildUpdateLists();
			m_updateListGenerationRequired	= false;
		}
	}

	private void DeferredOperations()
	{
		// The replayed calls act at once because the counter is zero, so they do not requeue and
		// the loop drains the queue.
		if (m_updateCounter == 0)
		{
			// Process any deferred operations
			while (m_deferredOperations.Count > 0)
			{
				DeferredOperation op = m_deferredOperations.Dequeue();
				switch (op.m_type)
				{
					case DeferredOperationType.Add:        Add(op.m_target); break;
					case DeferredOperationType.Remove:  Remove(op.m_target); break;
					case DeferredOperationType.Start:   Started(op.m_target); break;
					case DeferredOperationType.Enable:  Enabled(op.m_target); break;
					case DeferredOperationType.Disable: Disabled(op.m_target); break;
				}
			}
		}
	}
}

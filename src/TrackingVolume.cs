/*
 * A generic base (each T gets its own static state) that records which ITrackables are inside each
 * trigger volume. Each volume keeps a trackable-to-"centre inside" map plus an array for
 * iteration, and a shared map per T counts how many volumes hold each trackable and how many hold
 * its centre. Trigger enter/exit callbacks add and remove entries, while fixed updates recompute
 * the centre flags. All of this is guarded by one static lock.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class TrackingVolume<T> :  GenericDeterministicUpdateObject
{
	/// <summary>
	/// Per-trackable totals across all volumes of this T, plus trackables that callers ask to be
	/// treated as not inside.
	/// </summary>
	private class VolumeEntry
	{
		public int m_insideVolumesCount = 0;
		public int m_centreInsideVolumesCount = 0;
		public ITrackable[] m_ignoreTrackables = new ITrackable[0];
	}

	private static object m_lockObj = new object(); // a class to lock on, as volatilised objects can be queued and interfering with us in interleaved calls that lock when we haven't released
	private static Dictionary<ITrackable, VolumeEntry> m_trackablesInside = new Dictionary<ITrackable, VolumeEntry>(64, Helpers.ITrackableEqualityComparer.Default); // list of all ALCOVE IDs and how many volumes they're inside - we only want to have this update once per volume enter/exit, not once per object
	protected static TrackingVolume<T>[] m_all = new TrackingVolume<T>[0];

	protected Collider m_collider = null;
	private OnTriggerEnterExitFilter m_onTriggerFilter = null;

	private Dictionary<ITrackable, bool> m_trackablesInsideThisVolume = new Dictionary<ITrackable, bool>(64, Helpers.ITrackableEqualityComparer.Default);
	private ITrackable[] m_trackablesInsideThisVolumeArray = new ITrackable[0];

	public override bool DoFixedUpdate { get { return true; } }
	public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return false; } }

	/// <summary>
	/// Example: a trackable overlapping two volumes with its centre in neither has counts 2/0. That
	/// returns false by default and true when onlyIfCentreIsInVolume is false. A match in the
	/// ignore list always returns false.
	/// </summary>
	public static bool TrackableInAnyVolume(ITrackable trackable, bool onlyIfCentreIsInVolume = true, ITrackable testIgnoreTrackable = null)
	{
		lock (m_lockObj)
		{
			VolumeEntry entry = null;
			if (m_trackablesInside.TryGetValue(trackable, out entry))
			{
				bool foundInside = (entry.m_centreInsideVolumesCount > 0);
				if (foundInside || (onlyIfCentreIsInVolume == false && entry.m_insideVolumesCount > 0))
				{
					if (testIgnoreTrackable != null)
					{
						var ignoreTrackables = entry.m_ignoreTrackables;
						for (int i = 0, n = ignoreTrackables.Length; i < n; ++i)
						{
							if (ignoreTrackables[i] == testIgnoreTrackable)
							{
								return false;
							}
						}
					}
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Does nothing unless the trackable is currently inside some volume. The ignore list is lost
	/// when the entry is removed on leaving the last volume.
	/// </summary>
	public static void AddIgnoreTrackableForTrackableInVolumes(ITrackable trackable, ITrackable ignoreTrackable)
	{
		lock (m_lockObj)
		{
			VolumeEntry entry = null;
			if (m_trackablesInside.TryGetValue(trackable, out entry))
			{
				Helpers.AddToArray(ref entry.m_ignoreTrackables, ignoreTrackable);
			}
		}
	}

	/// <summary>
	/// With onlyIfCentreIsInVolume false, any recorded occupant counts, whether or not its centre
	/// is inside.
	/// </summary>
	public bool TrackableInThisVolume(ITrackable trackable, bool onlyIfCentreIsInVolume = true)
	{
		lock (m_lockObj)
		{
			bool foundInside = false;
			if (m_trackablesInsideThisVolume.TryGetValue(trackable, out foundInside))
			{
				return (foundInside || onlyIfCentreIsInVolume == false);
			}

			return false;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		m_collider = GetComponent<Collider>();
		if (m_collider == null)
		{
			Debug.LogError("This component needs a collider to work", this);
		}

		m_onTriggerFilter = gameObject.AddComponent<OnTriggerEnterExitFilter>();
		// Registers under the name "ShadowVolume" whatever T is.
		m_onTriggerFilter.Init("ShadowVolume", new Collider[] { m_collider }, FilteredOnTriggerEnter, FilteredOnTriggerExit);
	}
	protected override void OnEnable()
	{
		base.OnEnable();
		Helpers.AddToArray(ref m_all, this);
	}

	protected override void OnDisable()
	{
		lock (m_lockObj)
		{
			// remove us from the all arrays
			Helpers.RemoveFromArrayQuick<TrackingVolume<T>>(ref m_all, this);

			// kick our occupants out of the dictionaries
			int insideCount = m_trackablesInsideThisVolume.Count;
			int index = 0;
			// Keys are copied first because RemoveTrackable changes the dictionary, and changing a
			// Dictionary while enumerating it throws.
			ITrackable[] keyArray = new ITrackable[insideCount];
			foreach (var trackablePair in m_trackablesInsideThisVolume)
			{
				keyArray[index++] = trackablePair.Key;
			}

			index = 0;
			for (; index < insideCount; ++index)
			{
				RemoveTrackable(keyArray[index]);
			}

			// Once the last volume of this T is disabled, the shared counts are wiped.
			if (m_all.Length == 0)
			{
				m_trackablesInside.Clear();			
			}
		}

		base.OnDisable();
	}

	public override void DUOFixedUpdate()
	{
		base.DUOFixedUpdate();

		lock (m_lockObj)
		{
			// check if any trackables have changed their centre shenanigans
			int insideCount = m_trackablesInsideThisVolumeArray.Length;
			for (int k = 0; k < insideCount; ++k)
			{
				ITrackable trackable = m_trackablesInsideThisVolumeArray[k];
				bool centreIsInVolume = false;
				if (m_trackablesInsideThisVolume.TryGetValue(trackable, out centreIsInVolume))
				{
					VolumeEntry entry = null;
					if (m_trackablesInside.TryGetValue(trackable, out entry))
					{
						Collider collider = trackable.GetTrackableCollider();
						// The centre test checks the trackable's bounds centre against this
						// collider's axis-aligned bounds. A trackable without a collider counts as
						// not centred.
						bool newCentreInVolume = collider != null ? m_collider.bounds.Contains(collider.bounds.center) : false;
						if (newCentreInVolume != centreIsInVolume)
						{
							if (centreIsInVolume)
							{
								entry.m_centreInsideVolumesCount--;
							}
							else
							{
								entry.m_centreInsideVolumesCount++;
							}
							m_trackablesInsideThisVolume[trackable] = newCentreInVolume;
						}
					}
				}
			}
		}
	}

	private void FilteredOnTriggerEnter(Collider collider)
	{
		if (collider.gameObject != null)
		{
			ITrackable trackable = TrackableHelpers.GetTrackableForCollider(collider);
			lock (m_lockObj)
			{
				// Repeat enters, for example from several colliders of one trackable, are ignored,
				// so there is at most one record per trackable per volume.
				if (trackable != null && m_trackablesInsideThisVolume.ContainsKey(trackable) == false)
				{
					// manage our insideThisVolume array
					bool centreInThisVolume = m_collider.bounds.Contains(collider.bounds.center);
					m_trackablesInsideThisVolume.Add(trackable, centreInThisVolume);
					Helpers.AddToArray(ref m_trackablesInsideThisVolumeArray, trackable);

					// manage our main array
					VolumeEntry entry = null;
					if (m_trackablesInside.TryGetValue(trackable, out entry))
					{
						entry.m_insideVolumesCount++;
						if (centreInThisVolume)
						{
							entry.m_centreInsideVolumesCount++;
						}
					}
					else
					{
						entry = new VolumeEntry();
						entry.m_insideVolumesCount = 1;
						// A first entry starts at 1/1 if the centre is inside, otherwise 1/0.
						entry.m_centreInsideVolumesCount = (centreInThisVolume ? 1 : 0);
						m_trackablesInside.Add(trackable, entry);
					}
				}
			}
		}
	}

	private void FilteredOnTriggerExit(Collider collider)
	{
		if (collider.gameObject != null)
		{
			ITrackable trackable = TrackableHelpers.GetTrackableForCollider(collider);
			if (trackable != null)
			{
				RemoveTrackable(trackable);
			}
		}
	}

	private void RemoveTrackable(ITrackable trackable)
	{
		if (trackable != null)
		{
			lock (m_lockObj)
			{
				// our occupant has exited the volume, update bookkeeping stuff
				bool centreOfExitingTrackableInside = false;
				if (m_trackablesInsideThisVolume.TryGetValue(trackable, out centreOfExitingTrackableInside))
				{
					// manage our main array
					// decrement ALCOVE ID instance count from our volume
					VolumeEntry entry = null;
					if (m_trackablesInside.TryGetValue(trackable, out entry))
					{
						// When the last containing volume is left, the whole entry is dropped, so
						// the centre count needs no decrement.
						if (--entry.m_insideVolumesCount == 0)
						{
							// if we've removed our last instance, remove the ID completely
							m_trackablesInside.Remove(trackable);
						}
						else if (centreOfExitingTrackableInside)
						{
							entry.m_centreInsideVolumesCount--;
						}
					}

					// manage our insideThisVolume array
					m_trackablesInsideThisVolume.Remove(trackable);
					// The array is kept in step with the dictionary so DUOFixedUpdate only visits
					// current occupants.
					Helpers.RemoveFromArrayQuick<ITrackable>(ref m_trackablesInsideThisVolumeArray, trackable);
				}
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

public class ObjectSpawner : Spawner
{
	/// <summary>
	/// At most this many queued requests are instantiated per update, which spreads spawn cost
	/// across frames.
	/// </summary>
	const int allowedToSpawnPerFrame = 1;
	
	public struct Params
	{
		public GameObject	m_prefab;
		public string		m_name;
		public Vector3		m_position;
		public Quaternion	m_rotation;
		public Transform	m_parent;
		public bool			m_initiallyActive;
			
		public void	Init( GameObject prefab, string name, Vector3 position, Quaternion rotation, Transform parent, bool initiallyActive )
		{
			m_prefab = prefab;
			m_name = name;
			m_position = position;
			m_rotation = rotation;
			m_parent = parent;
			m_initiallyActive = initiallyActive;
		}
	}
	
	public delegate void CreateObjectDelegate( GameObject o );
	
	/// <summary>
	/// Requests are keyed by their Params, so identical Params cannot be queued twice at once;
	/// Dictionary.Add throws on a duplicate. Spawn order follows dictionary enumeration order.
	/// </summary>
	Dictionary<Params, CreateObjectDelegate> m_createObjectRequests = new Dictionary<Params, CreateObjectDelegate>();
	
	public override bool DoUpdate 
	{ 
		get { return true; }
	}
	
	public override int GetNumInProgressSpawns()
	{
		return m_createObjectRequests.Count;
	}
	
	public void CreateObject( Params p, CreateObjectDelegate d )
	{
		m_createObjectRequests.Add( p, d );
	}

	public override void DUOUpdate()
	{
		// base update
		base.DUOUpdate();

		// check for any requests from the queue
		Dictionary<Params, CreateObjectDelegate>.Enumerator requestIterator = m_createObjectRequests.GetEnumerator();
		// One request per update means the enumerator is never advanced after the Remove below.
		for(int toSpawn = allowedToSpawnPerFrame; toSpawn > 0; --toSpawn)
		{
			// try and get the next entry in the dictionary
			if(!requestIterator.MoveNext())
			{
				break;
			}

			// get the parameters of the creation call
			Params p = requestIterator.Current.Key;

			// create the GameObject prefab
			GameObject	go = Object.Instantiate(p.m_prefab, p.m_position, p.m_rotation);

			// if all went well set up the usual things that we set up when instantiating
			if (go != null)
			{
				go.name = p.m_name;
				go.transform.parent = p.m_parent;
				// The callback still receives go, which may be null.
				go.SetActive(p.m_initiallyActive);
			}

			// call the callback
			requestIterator.Current.Value(go);
			
			// remove this from the dictionary
			m_createObjectRequests.Remove(requestIterator.Current.Key);
		}
	}
}

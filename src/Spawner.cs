/*
 * Base for networked spawners. The master client, or an offline game, allocates a scene view ID
 * and sends it by RPC to all peers. Each peer then runs SpawnObjectWithSceneID with the next
 * number from a static counter shared by every spawner. An override must create the object and
 * assign ObjectSpawned once, then call this base version. The base applies saved level data to the
 * object, notifies spawn delegates and clears the slot for the next spawn.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NetView))]
public abstract class Spawner : DeterministicUpdateObject<Spawner>
{
	protected Spawner()
	{
	}

	public override DUOUniqueId DUOGetUniqueId()
	{
		return m_uniqueId;
	}

	public override bool DoFixedUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoLateUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return false;
		}
	}

	public override Spawner DUOGetObject()
	{
		return this;
	}

	/// <summary>
	/// The unique ID is a hash of the name set by SetName, so spawners with the same name share an
	/// ID. It is set before base.Awake runs.
	/// </summary>
	protected override void Awake()
	{
		SetName();
		m_uniqueName = ToString();
		m_uniqueId = new DUOUniqueId(Animator.StringToHash(m_uniqueName));
		base.Awake();
		m_netView = GetComponent<NetView>();
	}

	public void AddSpawnDelegate(Spawner.SpawnDelegate spawnDelegate)
	{
		m_spawnDelegate += spawnDelegate;
	}

	public void RemoveSpawnDelegate(Spawner.SpawnDelegate spawnDelegate)
	{
		m_spawnDelegate -= spawnDelegate;
	}

	protected void SpawnObject()
	{
		// Other clients act only when the RPC arrives.
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			if (m_netView != null)
			{
				// The scene view ID is narrowed to short for the RPC.
				m_netView.RPC("RPC_SpawnerSpawnObject", NetTargets.All, new object[] { (short)NetManager.AllocateSceneViewID() });
			}
			else
			{
				Debug.LogErrorFormat(this, "SpawnObject : NetView component missing from {0}", new object[] { gameObject.name });
			}
		}
	}

	[PunRPC]
	public void RPC_SpawnerSpawnObject(short sceneViewID)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.Spawner, new object[] { sceneViewID });
		// Post-increment: the first spawn after ResetSpawnCounter gets 0.
		SpawnObjectWithSceneID(sceneViewID, m_spawnNum++);
	}

	protected virtual void SpawnObjectWithSceneID(int sceneViewID, int spawnNum)
	{
		if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.Spawner))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Spawner, "Spawner.SpawnObjectWithSceneID {0}: sceneViewID={1} spawnNum={2}", new object[] { gameObject.name, sceneViewID, spawnNum });
		}
		if (m_objectSpawned != null)
		{
			// Collects level-data interfaces on the object itself and then on its children. Each
			// is cast to Component for ApplyIndividual.
			List<ILevelDataSerializable> serializables = new List<ILevelDataSerializable>(ExtensionMethods.GameObjectExtensions.GetInterfaces<ILevelDataSerializable>(m_objectSpawned));
			serializables.AddRange(ExtensionMethods.GameObjectExtensions.GetInterfacesInChildren<ILevelDataSerializable>(m_objectSpawned, false));
			if (serializables.Count > 0)
			{
				LevelData levelData = (LevelData)PersistentScripts.LevelData;
				if (levelData)
				{
					foreach (Component component in serializables)
					{
						levelData.ApplyIndividual(component);
					}
				}
			}
			if (m_spawnDelegate != null)
			{
				m_spawnDelegate(this, m_objectSpawned);
			}
			// Cleared so the next ObjectSpawned assignment does not report a double set.
			m_objectSpawned = null;
		}
		else
		{
			Debug.LogError(string.Format("<color=red>Spawner.SpawnObject: ObjectSpawned is null. <i>{0}</i> implementation of SpawnObject is incorrect. ObjectSpawned <b>MUST</b> be set during override of SpawnObject.</color>", GetType().ToString()));
		}
	}

	private string m_uniqueName;

	private DUOUniqueId m_uniqueId;

	protected NetView m_netView;

	public string m_pipReasonLocalisationID;

	private GameObject m_objectSpawned;

	private Spawner.SpawnDelegate m_spawnDelegate;

	protected static int m_spawnNum = 0;

	protected GameObject ObjectSpawned
	{
		set
		{
			// A second assignment logs an error but still replaces the value, and both objects
			// stay in m_objectsSpawned.
			if (m_objectSpawned != null)
			{
				Debug.LogError(string.Format("<color=red>Spawner.set_ObjectSpawned: ObjectSpawned is already set. <i>{0}</i> implementation of SpawnObject is incorrect. ObjectSpawned should be set <b>ONCE</b> only during override of SpawnObject.</color>", GetType().ToString()));
			}
			m_objectSpawned = value;
			m_objectsSpawned.Add(m_objectSpawned);
		}
	}

	private List<GameObject> m_objectsSpawned = new List<GameObject>();

	public abstract int GetNumInProgressSpawns();

	/// <summary>
	/// Yields only entries Unity has not destroyed; the list itself keeps them.
	/// </summary>
	public IEnumerable<GameObject> ObjectsSpawned()
	{
		foreach (GameObject objectSpawned in m_objectsSpawned)
		{
			if (objectSpawned != null)
			{
				yield return objectSpawned;
			}
		}
	}

	public delegate void SpawnDelegate(Spawner spawner, GameObject objectSpawned);
}

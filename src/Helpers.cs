/*
 * Groups static helpers used across the game. They classify the active scene and change layers or
 * gather components down a hierarchy, halting at a stop layer. They rank targets by walked path
 * length through pooled pathfinding seekers, or by straight-line distance. They find types and
 * live instances by reflection and edit arrays. Scene queries share one lazily built cache indexed
 * by build index. Path-length queries borrow a Seeker from a pool that CreateSeekerPool must build
 * first; without it they report no result, and a borrowed seeker goes back to the pool after the
 * process delegate runs.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Helpers
{
	/// <summary>
	/// Cached classification of one build-settings scene; m_type stays Unknown until a query runs
	/// while that scene is active, and that same query fills m_name.
	/// </summary>
	private class SceneData
	{
		public enum SceneType
		{
			Unknown,
			Empty,
			Menu,
			SafeHouse,
			Gameplay
		}

		public Helpers.SceneData.SceneType m_type;

		public string m_name;

		public SceneData()
		{
			this.m_type = Helpers.SceneData.SceneType.Unknown;
		}
	}

	/// <summary>
	/// Orders objects by name and breaks name ties by hash code, so two distinct objects sharing a
	/// name compare as equal only if their hash codes also match.
	/// </summary>
	public class GameObjectNameComparer : IComparer<GameObject>
	{
		public GameObjectNameComparer()
		{
		}

		public int Compare(GameObject x, GameObject y)
		{
			int num = x.name.CompareTo(y.name);
			if (num == 0)
			{
				return x.GetHashCode().CompareTo(y.GetHashCode());
			}
			return num;
		}
	}

	/// <summary>
	/// Reuses instances of one prefab: Push deactivates an object and stacks it, and Pop
	/// reactivates the most recently pushed one or instantiates a new one under m_parent when the
	/// stack is empty.
	/// </summary>
	public class PrefabPool
	{
		private Stack<GameObject> m_stack;

		private GameObject m_parent;

		private GameObject m_prefab;

		/// <summary>
		/// Suffix counter that gives each instance a distinct name within this pool: the prefab
		/// name followed by 0, 1, 2 and so on.
		/// </summary>
		private int m_prefabPoolSpawnNum;

		/// <summary>
		/// Stays false while the constructor preallocates, so filling the pool up front does not
		/// log the empty-pool warning that later growth logs.
		/// </summary>
		private bool m_initialised;

		public PrefabPool(GameObject parent, GameObject prefab, int preAlloc = 0)
		{
			this.m_stack = new Stack<GameObject>();
			this.m_parent = parent;
			this.m_prefab = prefab;
			for (int i = 0; i < preAlloc; i++)
			{
				this.Push(this.NewInstance());
			}
			this.m_initialised = true;
		}

		public GameObject Pop()
		{
			GameObject gameObject = (this.m_stack.Count <= 0) ? this.NewInstance() : this.m_stack.Pop();
			if (gameObject != null)
			{
				gameObject.SetActive(true);
			}
			return gameObject;
		}

		private GameObject NewInstance()
		{
			if (this.m_initialised)
			{
				Debug.LogWarning("Prefab pool is empty so creating new instance. Pool should probablly be increased for prefab " + this.m_prefab.name);
			}
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_prefab);
			gameObject.name = this.m_prefab.name + this.m_prefabPoolSpawnNum;
			this.m_prefabPoolSpawnNum++;
			gameObject.transform.SetParent(this.m_parent.transform);
			return gameObject;
		}

		public void Push(GameObject item)
		{
			item.SetActive(false);
			this.m_stack.Push(item);
		}
	}

	/// <summary>
	/// Result record for the path-length queries: the object, the summed length of its path and the
	/// path's waypoints. The parameterless constructor builds the "nothing found" value with a null
	/// object, zero distance and an empty path.
	/// </summary>
	public class ProcessObject<T> where T : class
	{
		public T m_object;

		public float m_distance;

		public List<Vector3> m_path;

		public ProcessObject()
		{
			this.m_object = (T)((object)null);
			this.m_distance = 0f;
			this.m_path = new List<Vector3>();
		}

		public ProcessObject(T o, float distance, List<Vector3> path)
		{
			this.m_object = o;
			this.m_distance = distance;
			this.m_path = path;
		}
	}

	/// <summary>
	/// Catmull-Rom spline through m_points. With n points there are n - 3 segments; the curve
	/// starts at points[1] when t is 0 and ends at points[n - 2] when t is 1, and the first and
	/// last points only shape the ends.
	/// </summary>
	public class CRSpline
	{
		public const int MinPoints = 4;

		private Vector3[] m_points;

		public CRSpline()
		{
		}

		public CRSpline(Vector3[] points)
		{
			this.Points = points;
		}

		public Vector3[] Points
		{
			get
			{
				return this.m_points;
			}
			set
			{
				// The array is stored even when it is too short, and Interp and Velocity then
				// return Vector3.zero.
				this.m_points = value;
				if (this.m_points.Length < MinPoints)
				{
					Debug.LogError("CRSpline doesn't have enough points. Need at least 4.");
				}
			}
		}

		public Vector3 Interp(float t)
		{
			if (this.m_points.Length < MinPoints)
			{
				return Vector3.zero;
			}
			// Maps t across the segments. With 5 points there are 2 segments: t = 0.75 gives 1.5,
			// so segment 1 at local 0.5 using points 1 to 4; t = 1 gives 2, which is clamped to
			// segment 1 at local 1.0 so the index never runs past the array.
			int num = this.m_points.Length - 3;
			int num2 = Mathf.Min(Mathf.FloorToInt(t * (float)num), num - 1);
			float num3 = t * (float)num - (float)num2;
			Vector3 vector = this.m_points[num2];
			Vector3 vector2 = this.m_points[num2 + 1];
			Vector3 vector3 = this.m_points[num2 + 2];
			Vector3 vector4 = this.m_points[num2 + 3];
			// Cubic Catmull-Rom polynomial in the local parameter; at local 0 it reduces to
			// vector2 and at local 1 to vector3, so neighbouring segments meet.
			return 0.5f * ((-vector + 3f * vector2 - 3f * vector3 + vector4) * (num3 * num3 * num3) + (2f * vector - 5f * vector2 + 4f * vector3 - vector4) * (num3 * num3) + (-vector + vector3) * num3 + 2f * vector2);
		}

		public Vector3 Velocity(float t)
		{
			if (this.m_points.Length < MinPoints)
			{
				return Vector3.zero;
			}
			int num = this.m_points.Length - 3;
			int num2 = Mathf.Min(Mathf.FloorToInt(t * (float)num), num - 1);
			float num3 = t * (float)num - (float)num2;
			Vector3 vector = this.m_points[num2];
			Vector3 vector2 = this.m_points[num2 + 1];
			Vector3 vector3 = this.m_points[num2 + 2];
			Vector3 vector4 = this.m_points[num2 + 3];
			// Derivative of Interp's polynomial with respect to the local segment parameter, not
			// t; a rate per unit of t would be this value times the segment count.
			return 1.5f * (-vector + 3f * vector2 - 3f * vector3 + vector4) * (num3 * num3) + (2f * vector - 5f * vector2 + 4f * vector3 - vector4) * num3 + 0.5f * vector3 - 0.5f * vector;
		}
	}

	public class AutoProfilerSample : IDisposable
	{
		private bool disposed;

		public AutoProfilerSample(string name)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}
			if (disposing)
			{
			}
			this.disposed = true;
		}
	}

	public delegate void ForEachInterfaceImplementorDelegate(UnityEngine.Object o);

	public delegate bool AsTheCrowFliesAccept<T>(T o) where T : MonoBehaviour;

	/// <summary>
	/// Compares ints by value and hashes each as itself; Default lazily creates one shared instance
	/// on first use.
	/// </summary>
	public class IntEqualityComparer : IEqualityComparer<int>
	{
		private static IntEqualityComparer defaultInstance;

		public IntEqualityComparer()
		{
		}

		public static IntEqualityComparer Default
		{
			get
			{
				if (IntEqualityComparer.defaultInstance == null)
				{
					IntEqualityComparer.defaultInstance = new IntEqualityComparer();
				}
				return IntEqualityComparer.defaultInstance;
			}
		}

		public bool Equals(int x, int y)
		{
			return x == y;
		}

		public int GetHashCode(int obj)
		{
			return obj;
		}
	}

	/// <summary>
	/// Equality uses the == operator of MovingEntity, and hashing uses its GetHashCode; Default is
	/// created lazily on first use.
	/// </summary>
	public class MovingEntityEqualityComparer : IEqualityComparer<MovingEntity>
	{
		private static MovingEntityEqualityComparer defaultInstance;

		public MovingEntityEqualityComparer()
		{
		}

		public static MovingEntityEqualityComparer Default
		{
			get
			{
				if (MovingEntityEqualityComparer.defaultInstance == null)
				{
					MovingEntityEqualityComparer.defaultInstance = new MovingEntityEqualityComparer();
				}
				return MovingEntityEqualityComparer.defaultInstance;
			}
		}

		public bool Equals(MovingEntity x, MovingEntity y)
		{
			return x == y;
		}

		public int GetHashCode(MovingEntity obj)
		{
			return obj.GetHashCode();
		}
	}

	public class ITrackableEqualityComparer : IEqualityComparer<ITrackable>
	{
		private static ITrackableEqualityComparer defaultInstance;

		public ITrackableEqualityComparer()
		{
		}

		public static ITrackableEqualityComparer Default
		{
			get
			{
				if (ITrackableEqualityComparer.defaultInstance == null)
				{
					ITrackableEqualityComparer.defaultInstance = new ITrackableEqualityComparer();
				}
				return ITrackableEqualityComparer.defaultInstance;
			}
		}

		public bool Equals(ITrackable x, ITrackable y)
		{
			return x == y;
		}

		public int GetHashCode(ITrackable obj)
		{
			return obj.GetHashCode();
		}
	}

	public delegate void ObjectList<T>(List<T> objs) where T : class;

	public delegate bool ByPathLengthAccept<T>(T obj) where T : class;

	public delegate Vector3 ByPathLengthObjectPosition<T>(T obj) where T : class;

	/// <summary>
	/// Receives one result, or an empty ProcessObject when no target was reached or no query ran.
	/// </summary>
	public delegate void ByPathLengthProcessObject<T>(Helpers.ProcessObject<T> o) where T : class;

	/// <summary>
	/// Receives results sorted by path length, shortest first, or null when no query ran or the
	/// query failed.
	/// </summary>
	public delegate void ByPathLengthProcessObjects<T>(List<Helpers.ProcessObject<T>> objs) where T : class;

	/// <summary>
	/// One entry per build-settings scene, allocated by the first scene query.
	/// </summary>
	private static Helpers.SceneData[] m_sceneData;

	/// <summary>
	/// GetCurrentSceneData compares against its own string literals, not these fields, so assigning
	/// new values here leaves scene classification unchanged.
	/// </summary>
	public static string SafeHouseLevelName = "SafeHouse";

	public static string EmptySceneLevelName = "EmptyScene";

	public static string BootFlowLevelName = "BootFlow";

	public static string EndGameFlowLevelName = "OutroScene";

	private static Helpers.PrefabPool m_seekerPool;

	private static void InitialiseSceneData()
	{
		if (Helpers.m_sceneData == null)
		{
			int sceneCountInBuildSettings = SceneManager.sceneCountInBuildSettings;
			Helpers.m_sceneData = new Helpers.SceneData[sceneCountInBuildSettings];
			for (int i = 0; i < sceneCountInBuildSettings; i++)
			{
				Helpers.m_sceneData[i] = new Helpers.SceneData();
			}
		}
	}

	/// <summary>
	/// Returns null for a scene outside build settings (build index -1) or beyond the array. A
	/// scene's type is decided from its name the first time it is queried and then reused.
	/// </summary>
	private static Helpers.SceneData GetCurrentSceneData()
	{
		Helpers.InitialiseSceneData();
		Scene activeScene = SceneManager.GetActiveScene();
		if (activeScene.buildIndex >= 0 && activeScene.buildIndex < Helpers.m_sceneData.Length)
		{
			if (Helpers.m_sceneData[activeScene.buildIndex].m_type == Helpers.SceneData.SceneType.Unknown)
			{
				// Names are checked in order: the empty scene, the safe house, the two menu
				// scenes, and any other name counts as gameplay.
				if (activeScene.name == "EmptyScene")
				{
					Helpers.m_sceneData[activeScene.buildIndex].m_type = Helpers.SceneData.SceneType.Empty;
				}
				else if (activeScene.name == "SafeHouse")
				{
					Helpers.m_sceneData[activeScene.buildIndex].m_type = Helpers.SceneData.SceneType.SafeHouse;
				}
				else if (activeScene.name == "BootFlow" || activeScene.name == "OutroScene")
				{
					Helpers.m_sceneData[activeScene.buildIndex].m_type = Helpers.SceneData.SceneType.Menu;
				}
				else
				{
					Helpers.m_sceneData[activeScene.buildIndex].m_type = Helpers.SceneData.SceneType.Gameplay;
				}
				Helpers.m_sceneData[activeScene.buildIndex].m_name = activeScene.name;
			}
			return Helpers.m_sceneData[activeScene.buildIndex];
		}
		return null;
	}

	public static bool IsInSafeHouse()
	{
		Helpers.SceneData currentSceneData = Helpers.GetCurrentSceneData();
		return currentSceneData != null && currentSceneData.m_type == Helpers.SceneData.SceneType.SafeHouse;
	}

	public static bool IsInEmptyScene()
	{
		Helpers.SceneData currentSceneData = Helpers.GetCurrentSceneData();
		return currentSceneData != null && currentSceneData.m_type == Helpers.SceneData.SceneType.Empty;
	}

	public static bool IsInMenuScene()
	{
		Helpers.SceneData currentSceneData = Helpers.GetCurrentSceneData();
		return currentSceneData != null && currentSceneData.m_type == Helpers.SceneData.SceneType.Menu;
	}

	public static bool IsInGameplayScene()
	{
		Helpers.SceneData currentSceneData = Helpers.GetCurrentSceneData();
		return currentSceneData != null && currentSceneData.m_type == Helpers.SceneData.SceneType.Gameplay;
	}

	public static bool IsInScene(string sceneName)
	{
		Helpers.SceneData currentSceneData = Helpers.GetCurrentSceneData();
		return currentSceneData != null && currentSceneData.m_name == sceneName;
	}

	/// <summary>
	/// Depth-first walk that moves objects on oldLayer to layer. With useStopLayer set, an object
	/// on the stop layer keeps its layer and its whole subtree is skipped; objects on other layers
	/// keep their layer, but their children are still visited.
	/// </summary>
	public static void ChangeLayersRecursively(Transform trans, int layer, int oldLayer, bool useStopLayer = true)
	{
		GameObject gameObject = trans.gameObject;
		if (useStopLayer && gameObject.layer == MultiFloor.stopChangeLayerRecursion)
		{
			return;
		}
		if (gameObject.layer == oldLayer)
		{
			gameObject.layer = layer;
		}
		int childCount = trans.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Helpers.ChangeLayersRecursively(trans.GetChild(i), layer, oldLayer, useStopLayer);
		}
	}

	/// <summary>
	/// Same walk, but also records each changed object in changedList so the caller can restore it.
	/// changedCount is shared across the recursion by ref; once it reaches changedListSize, further
	/// matches are logged and left unchanged while the walk goes on.
	/// </summary>
	public static void ChangeLayersRecursively(Transform trans, int layer, int oldLayer, GameObject[] changedList, int changedListSize, ref int changedCount, bool useStopLayer = true)
	{
		GameObject gameObject = trans.gameObject;
		if (useStopLayer && gameObject.layer == MultiFloor.stopChangeLayerRecursion)
		{
			return;
		}
		if (gameObject.layer == oldLayer)
		{
			if (changedCount < changedListSize)
			{
				gameObject.layer = layer;
				changedList[changedCount++] = gameObject;
			}
			else
			{
				Debug.LogError("Blown buffer. Some layers not changed [click me]", gameObject);
			}
		}
		int childCount = trans.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Helpers.ChangeLayersRecursively(trans.GetChild(i), layer, oldLayer, changedList, changedListSize, ref changedCount, useStopLayer);
		}
	}

	/// <summary>
	/// Sets every visited object to layer whatever its current layer, pruning at the stop layer in
	/// the same way.
	/// </summary>
	public static void ChangeLayersRecursivelyRegardlessOfOldLayer(Transform trans, int layer, bool useStopLayer = true)
	{
		GameObject gameObject = trans.gameObject;
		if (useStopLayer && gameObject.layer == MultiFloor.stopChangeLayerRecursion)
		{
			return;
		}
		gameObject.layer = layer;
		int childCount = trans.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(trans.GetChild(i), layer, useStopLayer);
		}
	}

	/// <summary>
	/// Walks depth-first and adds the entries of all whose GameObject is the current node, so
	/// results come in hierarchy order and skip stop-layer subtrees. Each node scans the whole of
	/// all, so the cost grows with nodes times components.
	/// </summary>
	private static void InternalRecursiveGetComponentsInChildrenUsingStopLayer<T>(Transform trans, T[] all, int allNum, ref T[] ret, ref int retNum) where T : Component
	{
		GameObject gameObject = trans.gameObject;
		if (gameObject.layer == MultiFloor.stopChangeLayerRecursion)
		{
			return;
		}
		for (int i = 0; i < allNum; i++)
		{
			if (all[i].gameObject == gameObject)
			{
				// A caller-supplied array that is too small grows by one slot per added component.
				if (retNum == ret.Length)
				{
					Array.Resize<T>(ref ret, retNum + 1);
				}
				ret[retNum++] = all[i];
			}
		}
		// Every component has been found, so deeper children cannot add any.
		if (retNum == allNum)
		{
			return;
		}
		int childCount = trans.childCount;
		for (int j = 0; j < childCount; j++)
		{
			Helpers.InternalRecursiveGetComponentsInChildrenUsingStopLayer<T>(trans.GetChild(j), all, allNum, ref ret, ref retNum);
		}
	}

	/// <summary>
	/// Collects T components under trans, leaving out any in or below a stop-layer object, trans
	/// included. A non-null ret is reused and resized to the exact count; for example, passing a
	/// 10-slot array with 3 matches leaves a 3-slot array.
	/// </summary>
	public static void GetComponentsInChildrenUsingStopLayer<T>(ref T[] ret, Transform trans, bool includeInactive = true) where T : Component
	{
		T[] componentsInChildren = trans.GetComponentsInChildren<T>(includeInactive);
		int num = componentsInChildren.Length;
		if (ret == null)
		{
			ret = new T[num];
		}
		int num2 = 0;
		Helpers.InternalRecursiveGetComponentsInChildrenUsingStopLayer<T>(trans, componentsInChildren, num, ref ret, ref num2);
		if (ret.Length > num2)
		{
			Array.Resize<T>(ref ret, num2);
		}
	}

	/// <summary>
	/// Pre-order depth-first search that includes trans itself; returns the first match in that
	/// order, or null.
	/// </summary>
	public static Transform FindChildTransform(Transform trans, string name)
	{
		if (trans.name == name)
		{
			return trans;
		}
		int childCount = trans.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Transform transform = Helpers.FindChildTransform(trans.GetChild(i), name);
			if (transform != null)
			{
				return transform;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null until CreateSeekerPool has built the pool.
	/// </summary>
	private static Seeker GetSeeker()
	{
		if (Helpers.m_seekerPool != null)
		{
			return Helpers.m_seekerPool.Pop().GetComponent<Seeker>();
		}
		return null;
	}

	/// <summary>
	/// Builds the pool once, and repeat calls return early. Its root object survives scene loads
	/// through DontDestroyOnLoad, and four seekers are created up front.
	/// </summary>
	public static void CreateSeekerPool()
	{
		if (Helpers.m_seekerPool != null)
		{
			return;
		}
		GameObject gameObject = Resources.Load("Prefabs/Helpers/Seeker") as GameObject;
		if (gameObject)
		{
			GameObject gameObject2 = new GameObject("SeekerPool");
			UnityEngine.Object.DontDestroyOnLoad(gameObject2);
			Helpers.m_seekerPool = new Helpers.PrefabPool(gameObject2, gameObject, 4);
		}
		else
		{
			Debug.LogError("Failed to locate 'Prefabs/Helpers/Seeker'");
		}
	}

	private static void PutSeeker(Seeker seeker)
	{
		if (Helpers.m_seekerPool != null && seeker != null)
		{
			// The seeker's claimed path is released before the seeker goes back on the stack.
			seeker.ReleaseClaimedPath();
			Helpers.m_seekerPool.Push(seeker.gameObject);
		}
	}

	public static Vector3 GetPosition(GameObject go)
	{
		return go.transform.position;
	}

	public static Vector3 GetPosition(MonoBehaviour mb)
	{
		return mb.transform.position;
	}

	/// <summary>
	/// Filters objectsToTest through accept, keeping their order, and passes the kept list to
	/// process before returning.
	/// </summary>
	public static void ProcessObjects<T>(List<T> objectsToTest, Helpers.ByPathLengthAccept<T> accept, Helpers.ObjectList<T> process) where T : class
	{
		List<T> list = new List<T>(objectsToTest.Count);
		int num = 0;
		foreach (T t in objectsToTest)
		{
			if (accept(t))
			{
				list.Add(t);
				num++;
			}
		}
		process(list);
	}

	private static void DeclareGenericTypes()
	{
		new List<KeyValuePair<float, SearchNode>>();
		Helpers.SortDictionaryOnKey<SearchNode>(new Dictionary<float, SearchNode>());
		new List<KeyValuePair<float, AI>>();
		Helpers.SortDictionaryOnKey<AI>(new Dictionary<float, AI>());
	}

	/// <summary>
	/// Copies the pairs into a list and sorts it by key, ascending.
	/// </summary>
	private static List<KeyValuePair<float, T>> SortDictionaryOnKey<T>(Dictionary<float, T> d)
	{
		List<KeyValuePair<float, T>> list = new List<KeyValuePair<float, T>>(d.Count);
		Dictionary<float, T>.Enumerator enumerator = d.GetEnumerator();
		while (enumerator.MoveNext())
		{
			list.Add(enumerator.Current);
		}
		list.Sort((KeyValuePair<float, T> firstPair, KeyValuePair<float, T> nextPair) => firstPair.Key.CompareTo(nextPair.Key));
		return list;
	}

	/// <summary>
	/// Finds walking paths from position to every accepted object and hands process the reached
	/// ones, shortest first. process gets null when no seeker is available, nothing is accepted or
	/// the path fails; otherwise it is called from the callback given to StartMultiTargetPath.
	/// </summary>
	public static void ProcessClosestObjectsByPathLength<T>(Vector3 position, T[] objectsToTest, Helpers.ByPathLengthObjectPosition<T> getPosition, bool invalidPathsOK, Helpers.ByPathLengthAccept<T> accept, Helpers.ByPathLengthProcessObjects<T> process) where T : class
	{
		Seeker seeker = Helpers.GetSeeker();
		if (seeker)
		{
			int num = objectsToTest.Length;
			T[] acceptedObjects = new T[num];
			int num2 = 0;
			for (int i = 0; i < num; i++)
			{
				if (accept(objectsToTest[i]))
				{
					acceptedObjects[num2++] = objectsToTest[i];
				}
			}
			if (num2 > 0)
			{
				Vector3[] targetPoints = new Vector3[num2];
				for (int j = 0; j < num2; j++)
				{
					targetPoints[j] = getPosition(acceptedObjects[j]);
				}
				MultiTargetPath multiTargetPath = seeker.StartMultiTargetPath(position, targetPoints, true, delegate(Path p)
				{
					p.Claim(targetPoints);
					if (p.error)
					{
						Debug.Log("Ouch, the path returned an error\nError: " + p.errorLog);
						process(null);
						p.Release(targetPoints, false);
						Helpers.PutSeeker(seeker);
						return;
					}
					MultiTargetPath multiTargetPath2 = p as MultiTargetPath;
					if (multiTargetPath2 == null)
					{
						Debug.LogError("The Path was no MultiTargetPath");
						process(null);
						p.Release(targetPoints, false);
						Helpers.PutSeeker(seeker);
						return;
					}
					List<Helpers.ProcessObject<T>> list = new List<Helpers.ProcessObject<T>>(num);
					List<Vector3>[] vectorPaths = multiTargetPath2.vectorPaths;
					// vectorPaths lines up with targetPoints, which lines up with acceptedObjects,
					// so index k maps a path back to its object.
					for (int k = 0; k < vectorPaths.Length; k++)
					{
						List<Vector3> list2 = vectorPaths[k];
						// An unreached target has a null path and is dropped, so the list may be
						// shorter than the accepted count, or empty.
						if (list2 == null)
						{
							if (!invalidPathsOK)
							{
								Debug.LogWarning("Path number " + k + " could not be found");
							}
						}
						else
						{
							// Path length is the sum of the distances between consecutive
							// waypoints; for example, (0,0,0), (3,0,0), (3,4,0) gives 3 + 4 = 7,
							// and a single waypoint gives 0.
							float num3 = 0f;
							for (int l = 0; l < list2.Count - 1; l++)
							{
								num3 += (list2[l + 1] - list2[l]).magnitude;
							}
							list.Add(new Helpers.ProcessObject<T>(acceptedObjects[k], num3, list2));
						}
					}
					list.Sort(delegate(Helpers.ProcessObject<T> o1, Helpers.ProcessObject<T> o2)
					{
						return o1.m_distance.CompareTo(o2.m_distance);
					});
					process(list);
					p.Release(targetPoints, false);
					Helpers.PutSeeker(seeker);
				}, -1);
				// Claims and at once releases the returned path, keyed on targetPoints, the same
				// key the callback uses for its own claim and release.
				multiTargetPath.Claim(targetPoints);
				multiTargetPath.Release(targetPoints, false);
			}
			else
			{
				process(null);
				Helpers.PutSeeker(seeker);
			}
		}
		else
		{
			process(null);
			Helpers.PutSeeker(seeker);
		}
	}

	/// <summary>
	/// Like the multi-target query, but asks for a single result and uses chosenTarget to pick
	/// which accepted object was reached. Each failure or empty case passes a parameterless
	/// ProcessObject instead of null.
	/// </summary>
	public static void ProcessClosestObjectByPathLength<T>(Vector3 position, T[] objectsToTest, Helpers.ByPathLengthObjectPosition<T> getPosition, Helpers.ByPathLengthAccept<T> accept, Helpers.ByPathLengthProcessObject<T> process) where T : class
	{
		Seeker seeker = Helpers.GetSeeker();
		if (seeker)
		{
			int num = objectsToTest.Length;
			T[] acceptedObjects = new T[num];
			int numAcceptedObjects = 0;
			for (int i = 0; i < num; i++)
			{
				if (accept(objectsToTest[i]))
				{
					acceptedObjects[numAcceptedObjects++] = objectsToTest[i];
				}
			}
			if (numAcceptedObjects > 0)
			{
				Vector3[] targetPoints = new Vector3[numAcceptedObjects];
				for (int j = 0; j < numAcceptedObjects; j++)
				{
					targetPoints[j] = getPosition(acceptedObjects[j]);
				}
				MultiTargetPath multiTargetPath = seeker.StartMultiTargetPath(position, targetPoints, false, delegate(Path p)
				{
					p.Claim(targetPoints);
					if (p.error)
					{
						Debug.Log("Ouch, the path returned an error\nError: " + p.errorLog);
						process(new Helpers.ProcessObject<T>());
						p.Release(targetPoints, false);
						Helpers.PutSeeker(seeker);
						return;
					}
					MultiTargetPath multiTargetPath2 = p as MultiTargetPath;
					if (multiTargetPath2 == null)
					{
						Debug.LogError("The Path was no MultiTargetPath");
						process(new Helpers.ProcessObject<T>());
						p.Release(targetPoints, false);
						Helpers.PutSeeker(seeker);
						return;
					}
					// A chosenTarget outside the range means no target was reached. In that case
					// process is called with an empty ProcessObject.
					if (multiTargetPath2.chosenTarget >= 0 && multiTargetPath2.chosenTarget < numAcceptedObjects)
					{
						List<Vector3> list = multiTargetPath2.vectorPaths[multiTargetPath2.chosenTarget];
						float num2 = 0f;
						for (int k = 0; k < list.Count - 1; k++)
						{
							num2 += (list[k + 1] - list[k]).magnitude;
						}
						process(new Helpers.ProcessObject<T>(acceptedObjects[multiTargetPath2.chosenTarget], num2, list));
					}
					else
					{
						process(new Helpers.ProcessObject<T>());
					}
					p.Release(targetPoints, false);
					Helpers.PutSeeker(seeker);
				}, -1);
				multiTargetPath.Claim(targetPoints);
				multiTargetPath.Release(targetPoints, false);
			}
			else
			{
				process(new Helpers.ProcessObject<T>());
				Helpers.PutSeeker(seeker);
			}
		}
		else
		{
			process(new Helpers.ProcessObject<T>());
			Helpers.PutSeeker(seeker);
		}
	}

	/// <summary>
	/// Ranks accepted objects by straight-line distance from position, nearest first, without
	/// pathfinding.
	/// </summary>
	public static List<T> GetClosestObjectsAsTheCrowFlies<T>(Vector3 position, T[] objectsToTest, Helpers.AsTheCrowFliesAccept<T> accept) where T : MonoBehaviour
	{
		int num = objectsToTest.Length;
		Dictionary<float, T> dictionary = new Dictionary<float, T>(num);
		for (int i = 0; i < num; i++)
		{
			if (accept(objectsToTest[i]))
			{
				// The distance is used as the dictionary key, so an accepted object at exactly the
				// same distance as an earlier one is keyed at the next larger representable value.
				float key = Vector3.Distance(objectsToTest[i].transform.position, position);
				// Later duplicates step past earlier ones, so ties keep input order; for example,
				// three objects at 2.0 get 2.0 and then two successive keys just above it.
				while (dictionary.ContainsKey(key))
				{
					key = BitConverter.ToSingle(BitConverter.GetBytes(BitConverter.ToInt32(BitConverter.GetBytes(key), 0) + 1), 0);
				}
				dictionary.Add(key, objectsToTest[i]);
			}
		}
		List<KeyValuePair<float, T>> list = Helpers.SortDictionaryOnKey<T>(dictionary);
		List<T> list2 = new List<T>(list.Count);
		List<KeyValuePair<float, T>>.Enumerator enumerator = list.GetEnumerator();
		while (enumerator.MoveNext())
		{
			list2.Add(enumerator.Current.Value);
		}
		return list2;
	}

	/// <summary>
	/// Lazily yields instances of each concrete class in the executing assembly that implements T.
	/// onlyActive picks FindObjectsOfType, which returns active loaded objects, over
	/// Resources.FindObjectsOfTypeAll, which also returns inactive objects and assets.
	/// </summary>
	public static IEnumerable<T> ImplementorsOf<T>(bool onlyActive = true) where T : class
	{
		IEnumerable<Type> types = from type in Assembly.GetExecutingAssembly().GetTypes()
		where type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type)
		select type;
		foreach (Type t in types)
		{
			bool ok = false;
			Type innerT = t;
			// Climbs the base types and skips a class whose nearest concrete ancestor also
			// implements T, because searching that ancestor already returns derived instances.
			// With concrete A implementing T and B deriving from A, only A is searched; abstract
			// ancestors are passed over.
			do
			{
				if (!typeof(T).IsAssignableFrom(innerT.BaseType))
				{
					ok = true;
				}
				else if (!innerT.BaseType.IsAbstract)
				{
					break;
				}
				else
				{
					innerT = innerT.BaseType;
				}
			}
			while (!ok);
			if (ok)
			{
				UnityEngine.Object[] objects = (!onlyActive) ? Resources.FindObjectsOfTypeAll(t) : UnityEngine.Object.FindObjectsOfType(t);
				UnityEngine.Object[] array = objects;
				for (int j = 0; j < array.Length; j++)
				{
					UnityEngine.Object o = array[j];
					yield return o as T;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Scans every assembly loaded in the current domain.
	/// </summary>
	public static List<Type> GetDerivedTypes(Type baseType)
	{
		List<Type> list = new List<Type>();
		foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
		{
			list.AddRange(Helpers.GetDerivedTypes(baseType, asm));
		}
		return list;
	}

	public static List<Type> GetDerivedTypes(Type baseType, Assembly assembly)
	{
		Type[] types = assembly.GetTypes();
		List<Type> list = new List<Type>();
		int i = 0;
		int num = types.Length;
		while (i < num)
		{
			Type type = types[i];
			if (Helpers.IsSubclassOf(type, baseType))
			{
				list.Add(type);
			}
			i++;
		}
		return list;
	}

	/// <summary>
	/// True when baseType is a strict ancestor of type. For a generic baseType, generic definitions
	/// are compared, so Bar&lt;string&gt; matches a class deriving from Bar&lt;int&gt;; only
	/// ancestors are tested, never type itself.
	/// </summary>
	public static bool IsSubclassOf(Type type, Type baseType)
	{
		if (type == null || baseType == null || type == baseType)
		{
			return false;
		}
		if (!baseType.IsGenericType)
		{
			if (!type.IsGenericType)
			{
				return type.IsSubclassOf(baseType);
			}
		}
		else
		{
			baseType = baseType.GetGenericTypeDefinition();
		}
		// Stops at object or at a null base, so object itself never matches here.
		for (type = type.BaseType; type != typeof(object) && type != null; type = type.BaseType)
		{
			Type type2 = (!type.IsGenericType) ? type : type.GetGenericTypeDefinition();
			if (baseType == type2)
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsAnimatorInitialised(Animator animator)
	{
		return animator.isInitialized;
	}

	/// <summary>
	/// Grows the array by one and appends val; each call reallocates.
	/// </summary>
	public static void AddToArray<T>(ref T[] arr, T val)
	{
		int num = arr.Length;
		Array.Resize<T>(ref arr, num + 1);
		arr[num] = val;
	}

	/// <summary>
	/// Removes the first match by moving the last element into its slot, so order changes: removing
	/// b from [a, b, c, d] gives [a, d, c]. Returns false when val is absent.
	/// </summary>
	public static bool RemoveFromArrayQuick<T>(ref T[] arr, T val)
	{
		int num = Array.IndexOf<T>(arr, val);
		if (num < 0)
		{
			return false;
		}
		int num2 = arr.Length - 1;
		arr[num] = arr[num2];
		Array.Resize<T>(ref arr, num2);
		return true;
	}

	/// <summary>
	/// Shifts later elements one place left: removing b from [a, b, c, d] gives [a, c, d]. An
	/// absent value gives index -1 and returns false.
	/// </summary>
	public static bool RemoveFromArrayMaintainOrder<T>(ref T[] arr, T val)
	{
		return Helpers.RemoveFromArrayMaintainOrder<T>(ref arr, Array.IndexOf<T>(arr, val));
	}

	public static bool RemoveFromArrayMaintainOrder<T>(ref T[] arr, int index)
	{
		int num = arr.Length;
		if (index < 0 || index >= num)
		{
			return false;
		}
		int num2 = num - 1;
		for (int i = index; i < num2; i++)
		{
			arr[i] = arr[i + 1];
		}
		Array.Resize<T>(ref arr, num2);
		return true;
	}

	/// <summary>
	/// Searches and shifts only within the first usedLength slots and keeps the array length,
	/// setting the freed slot to default; the caller lowers its own count. For example, [a, b, c,
	/// x] with usedLength 3, removing a, gives [b, c, default, x].
	/// </summary>
	public static bool RemoveFromArrayMaintainOrderDontResize<T>(ref T[] arr, T val, int usedLength)
	{
		return Helpers.RemoveFromArrayMaintainOrderDontResize<T>(ref arr, Array.IndexOf<T>(arr, val, 0, usedLength), usedLength);
	}

	public static bool RemoveFromArrayMaintainOrderDontResize<T>(ref T[] arr, int index, int usedLength)
	{
		if (index < 0 || index >= usedLength)
		{
			return false;
		}
		int num = usedLength - 1;
		for (int i = index; i < num; i++)
		{
			arr[i] = arr[i + 1];
		}
		arr[num] = default(T);
		return true;
	}

	/// <summary>
	/// Each invalid filename character becomes one underscore: "a/b" gives "a_b", and "a//b" gives
	/// "a__b".
	/// </summary>
	public static string GetSafeFilename(string filename)
	{
		return string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars()));
	}

	public static void LoadScene(string sceneName)
	{
		SceneManager.LoadScene(sceneName);
	}

	public static AsyncOperation LoadSceneAsync(string sceneName)
	{
		return SceneManager.LoadSceneAsync(sceneName);
	}

	public static int GetLoadedSceneIndex()
	{
		return SceneManager.GetActiveScene().buildIndex;
	}

	/// <summary>
	/// Falls back to the active scene's own name for a scene outside build settings.
	/// </summary>
	public static string GetLoadedSceneName()
	{
		Helpers.SceneData currentSceneData = Helpers.GetCurrentSceneData();
		return (currentSceneData == null) ? SceneManager.GetActiveScene().name : currentSceneData.m_name;
	}

	/// <summary>
	/// Does nothing, without logging, unless both colliders exist and both of their objects are
	/// active in the hierarchy.
	/// </summary>
	public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
	{
		if (collider1 != null && collider1.gameObject != null && collider1.gameObject.activeInHierarchy && collider2 != null && collider2.gameObject != null && collider2.gameObject.activeInHierarchy)
		{
			Physics.IgnoreCollision(collider1, collider2, ignore);
		}
	}
}

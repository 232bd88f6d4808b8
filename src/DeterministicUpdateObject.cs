/*
 * Registers behaviours with a single manager per type T and gives them update, fixed update, late
 * update and level-ready hooks that do nothing unless overridden. In Awake, each object takes any
 * pending name from DeterministicUpdateObjectData, finds its manager through
 * DeterministicUpdateObjectManagerCache or a scene search, and adds itself. OnEnable, OnDisable,
 * Start and OnDestroy then report each lifecycle change to that manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DUOUniqueId
{
    public int m_uniqueId;

    public DUOUniqueId(int uniqueId)
    {
        this.m_uniqueId = uniqueId;
    }
}
/// <summary>
/// Derived types must supply a unique id, which appears in the error messages here, and the object
/// of type T.
/// </summary>
public abstract class DeterministicUpdateObject<T> : MonoBehaviour
{
    private DeterministicUpdateObjectManager<T> m_manager;

    protected DeterministicUpdateObject()
    {
    }

    public abstract DUOUniqueId DUOGetUniqueId();
    public virtual void DUOFixedUpdate()
    {
    }

    public virtual void DUOLateUpdate()
    {
    }

    public virtual void DUOLevelReady()
    {
    }

    public virtual void DUOUpdate()
    {
    }

    public abstract T DUOGetObject();
    protected virtual void Awake()
    {
        this.SetName();
        MonoBehaviour behaviour = null;
        // The cache key is the concrete derived type, not T, so each derived class searches the
        // scene again only when it has no live cached manager.
        if (DeterministicUpdateObjectManagerCache.TryGetValue(base.GetType(), out behaviour)) {
            this.m_manager = behaviour as DeterministicUpdateObjectManager<T>;
        } else {
            DeterministicUpdateObjectManager<T>[] managerArray = UnityEngine.Object.FindObjectsOfType<DeterministicUpdateObjectManager<T>>();
            int num = managerArray.Length;
            // A single manager is used even if it is disabled. With several, the first enabled one
            // is used and each further enabled one logs an error.
            if (num == 1) {
                this.m_manager = managerArray[0];
                DeterministicUpdateObjectManagerCache.Add(base.GetType(), this.m_manager);
            } else {
                for (int i = 0; i < num; i++) {
                    if (managerArray[i].enabled) {
                        if (this.m_manager == null) {
                            this.m_manager = managerArray[i];
                            DeterministicUpdateObjectManagerCache.Add(base.GetType(), this.m_manager);
                        } else {
                            Debug.LogError("We should not have more than one manager of each type " + this.DUOGetUniqueId().m_uniqueId);
                        }
                    }
                }
            }
        }
        if (this.m_manager == null) {
            // Awake throws when no manager is found, so the object is never added to any manager.
            throw new NullReferenceException("We dont have a manager " + this.DUOGetUniqueId().m_uniqueId);
        }
        this.m_manager.Add(this);
    }

    protected virtual void OnDestroy()
    {
        if (this.m_manager != null) {
            this.m_manager.Remove(this);
        }
    }

    protected virtual void OnDisable()
    {
        if (this.m_manager != null) {
            this.m_manager.Disabled(this);
        }
    }

    /// <summary>
    /// Unity calls OnEnable right after Awake on an active object, so an object enabled from the
    /// start reaches its manager through both Add and Enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (this.m_manager != null) {
            this.m_manager.Enabled(this);
        }
    }

    protected virtual void Start()
    {
        this.m_manager.Started(this);
    }

    protected void SetName()
    {
        string gameObjectName = DeterministicUpdateObjectData.GetNextName();
        // A pending name is applied to only one object, because it is cleared as soon as it is
        // used.
        if (gameObjectName != null) {
            base.gameObject.name = gameObjectName;
            DeterministicUpdateObjectData.ResetNextName();
        }
    }

    public abstract bool DoFixedUpdate {
        get;
    }

    public abstract bool DoLateUpdate {
        get;
    }

    public abstract bool DoUpdate {
        get;
    }
}
public class DeterministicUpdateObjectData
{
    private static string m_nextName = null;

    public static string GetNextName()
    {
        return m_nextName;
    }

    public static void ResetNextName()
    {
        m_nextName = null;
    }

    /// <summary>
    /// The name set here goes to the next DeterministicUpdateObject whose Awake runs.
    /// </summary>
    public static void SetNextName(string name)
    {
        ValidateNameUsed();
        m_nextName = name;
    }

    public static void ValidateNameUsed()
    {
    }
}
public class DeterministicUpdateObjectManagerCache
{
    private static Dictionary<Type, MonoBehaviour> m_managerLookup = new Dictionary<Type, MonoBehaviour>(0x20);

    internal static void Add(Type type, MonoBehaviour manager)
    {
        m_managerLookup[type] = manager;
    }

    internal static bool TryGetValue(Type type, out MonoBehaviour mb)
    {
        // Returns false when the stored manager has been destroyed, because Unity's null check
        // then fails. Awake then searches the scene again and overwrites the entry.
        return (m_managerLookup.TryGetValue(type, out mb) && (mb != null));
    }
}

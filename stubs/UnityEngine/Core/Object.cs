// Stand-in for the Unity engine: UnityEngine.Object (identity, lifetime, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId = 1;
        internal static readonly List<Object> s_all = new List<Object>();
        internal int m_id;
        internal bool m_destroyed;
        internal bool m_isAsset;
        string m_name;

        public Object()
        {
            m_id = s_nextId++;
            s_all.Add(this);
        }

        public virtual string name { get { return m_name ?? ""; } set { m_name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_id; }
        public override int GetHashCode() { return m_id; }
        public override bool Equals(object other) { return this == (other as Object) && (other is Object || other == null); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal Object CloneShallow()
        {
            Object o = (Object)MemberwiseClone();
            o.m_id = s_nextId++;
            o.m_isAsset = false;
            o.name = name + "(Clone)";
            s_all.Add(o);
            return o;
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return b.m_destroyed;
            if (ReferenceEquals(b, null)) return a.m_destroyed;
            return false;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Lifecycle.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub. Unity refuses, with an error, to destroy
        /// an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            Lifecycle.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation); }
        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }

        internal static IEnumerable<Object> Live(bool includeInactive)
        {
            foreach (Object o in s_all.ToArray())
            {
                if (o.m_destroyed || o.m_isAsset) continue;
                if (!includeInactive)
                {
                    GameObject go = o as GameObject ?? (o as Component)?.m_gameObject;
                    if (go != null && !go.activeInHierarchy) continue;
                }
                yield return o;
            }
        }

        public static Object FindObjectOfType(Type type) { return Live(false).FirstOrDefault(type.IsInstanceOfType); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type) { return Typed(Live(false), type); }

        // The objects of a type in an array of that type, as Unity gives (callers cast it: "as T[]").
        internal static Object[] Typed(IEnumerable<Object> all, Type type)
        {
            Object[] found = all.Where(type.IsInstanceOfType).ToArray();
            if (!typeof(Object).IsAssignableFrom(type)) return found;
            Object[] typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return Live(false).OfType<T>().ToArray(); }
    }
}

// Stand-in for the Unity engine: GameObject (components, active state, tags, layers, find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroy;
        internal int m_scene;
        internal Transform m_transform;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_scene = SceneManagement.SceneManager.s_active;
            m_transform = (Transform)Lifecycle.Create(this, typeof(Transform));
            m_components.Add(m_transform);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any value is kept here; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value; } }
        public bool CompareTag(string t) { return m_tag == t; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Lifecycle.ActiveChanged(this, now);
        }

        public Component AddComponent(Type type)
        {
            if (m_destroyed) return null;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == m_transform.GetType() || !m_transform.GetType().IsAssignableFrom(type)) return null;
                Transform nt = (Transform)Lifecycle.Create(this, type);
                Lifecycle.ReplaceTransform(m_transform, nt);
                return nt;
            }
            // DisallowMultipleComponent is not checked here; Unity refuses a second such component
            // and logs an error.
            Component c = Lifecycle.Create(this, type);
            m_components.Add(c);
            if (!m_isAsset && activeInHierarchy) Lifecycle.Activate(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component[] GetComponents(Type type) { return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (m_destroyed || (!includeInactive && !activeInHierarchy)) yield break;
            yield return this;
            foreach (Transform c in m_transform.m_children.ToArray())
                foreach (GameObject g in c.m_gameObject.Tree(includeInactive)) yield return g;
        }
        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            foreach (GameObject g in Tree(includeInactive))
                foreach (Component c in g.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
        }
        internal IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                foreach (Component c in t.m_gameObject.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        public Component GetComponentInChildren(Type type) { return InChildren(type, false).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return InChildren(type, includeInactive).ToArray(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component GetComponentInParent(Type type) { return InParent(type, false).FirstOrDefault(); }
        public T GetComponentInParent<T>() { return (T)(object)InParent(typeof(T), false).FirstOrDefault(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return InParent(type, includeInactive).ToArray(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return InParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

        public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            for (Transform t = m_transform; t != null; t = t.m_parent) any |= Messages.Send(t.m_gameObject, methodName, value, value != null, SendMessageOptions.DontRequireReceiver);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string first = i < 0 ? path : path.Substring(0, i);
                foreach (GameObject r in Roots())
                {
                    if (r.name != first || !r.activeInHierarchy) continue;
                    if (i < 0) return r;
                    Transform t = r.m_transform.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Live(false).OfType<GameObject>().FirstOrDefault(g => g.name == name);
        }
        internal static IEnumerable<GameObject> Roots() { return Live(true).OfType<GameObject>().Where(g => g.m_transform.m_parent == null); }
                /// <summary>
                /// A tag that is not defined gives an empty array here; Unity throws a
                /// UnityException for it.
                /// </summary>
                public static GameObject[] FindGameObjectsWithTag(string tag) { return Live(false).OfType<GameObject>().Where(g => g.m_tag == tag).ToArray(); }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            AddPrimitiveParts(go, type);
            return go;
        }
        static partial void AddPrimitiveParts(GameObject go, PrimitiveType type);
    }
}

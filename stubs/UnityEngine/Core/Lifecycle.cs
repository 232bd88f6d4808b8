// Stand-in for the Unity engine: component creation, activation, messages and destruction (engine internals).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

        // arity: 0 or 1 parameter; -1 means either (one-parameter form first)
        internal static MethodInfo Find(Type type, string name, int arity)
        {
            var key = (type, name, arity);
            MethodInfo m;
            if (s_cache.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    int n = mi.GetParameters().Length;
                    if (n == arity || (arity == -1 && n <= 1)) { if (m == null || n == 1) m = mi; }
                }
            s_cache[key] = m;
            return m;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static bool Has(object target, string name) { return Find(target.GetType(), name, 0) != null; }

        // Calls a message with no argument, or with one when hasArg.
        internal static object Call(object target, string name, object arg, bool hasArg)
        {
            MethodInfo m = Find(target.GetType(), name, hasArg ? -1 : 0);
            if (m == null) return null;
            int n = m.GetParameters().Length;
            return Invoke(target, m, n == 0 ? null : new[] { hasArg ? arg : null });
        }

        internal static bool Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            bool any = false;
            if (!go.activeInHierarchy) return false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour)) continue;
                if (Find(c.GetType(), name, hasArg ? -1 : 0) == null) continue;
                any = true;
                Call(c, name, arg, hasArg);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
            return any;
        }
    }

    internal static class Lifecycle
    {
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> s_pending = new List<(Object, float)>();

        internal static Component Create(GameObject go, Type type)
        {
            Component.s_creating = go;
            Component.s_creatingType = type;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                Component.s_creating = null;
                Component.s_creatingType = null;
            }
            c.m_gameObject = go;
            c.m_isAsset = go.m_isAsset;
            if (!Cloner.IsEngine(type)) Cloner.FillSerialized(c, type.Assembly, 0);
            if (c is MonoBehaviour mb && !go.m_isAsset) s_behaviours.Add(mb);
            return c;
        }

        // A Transform subclass (RectTransform) added to an object takes the place of its Transform.
        internal static void ReplaceTransform(Transform old, Transform nt)
        {
            GameObject go = old.m_gameObject;
            nt.localPosition = old.localPosition;
            nt.localRotation = old.localRotation;
            nt.localScale = old.localScale;
            nt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = nt;
            foreach (Transform ch in old.m_children) { ch.m_parent = nt; nt.m_children.Add(ch); }
            go.m_components[go.m_components.IndexOf(old)] = nt;
            go.m_transform = nt;
            Kill(old);
        }

        static void Message(Component c, string name)
        {
            MethodInfo m = Messages.Find(c.GetType(), name, 0);
            if (m != null) Messages.Invoke(c, m, null);
        }

        static bool IsEnabled(Component c) { return !(c is Behaviour b) || b.m_enabled; }

        // Awake (once) then OnEnable, on a component of an active object.
        internal static void Activate(Component c)
        {
            if (c.m_destroyed) return;
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Message(c, "Awake");
            }
            if (!c.m_destroyed && IsEnabled(c) && c.m_gameObject.activeInHierarchy) Message(c, "OnEnable");
        }

        internal static void EnabledChanged(Behaviour b, bool on)
        {
            Message(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool now)
        {
            foreach (GameObject g in Subtree(go))
            {
                if (g != go && !g.m_activeSelf) continue;
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c.m_destroyed) continue;
                    if (now)
                    {
                        if (g.activeInHierarchy) Activate(c);
                    }
                    else
                    {
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                        if (c.m_awoken && IsEnabled(c)) Message(c, "OnDisable");
                    }
                }
            }
        }

        static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> l = new List<GameObject>();
            void Add(GameObject g)
            {
                l.Add(g);
                foreach (Transform t in g.m_transform.m_children) if (t.m_gameObject.m_activeSelf) Add(t.m_gameObject);
            }
            Add(go);
            return l;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_pending.Add((obj, Time.time + t));
        }

        internal static void ProcessDestroys()
        {
            if (s_pending.Count == 0) return;
            float now = Time.time;
            var due = s_pending.FindAll(p => p.at <= now);
            s_pending.RemoveAll(p => p.at <= now);
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go) DestroyObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c) DestroyComponent(c);
            else
            {
                if (obj is ScriptableObject)
                {
                    Messages.Call(obj, "OnDisable", null, false);
                    Messages.Call(obj, "OnDestroy", null, false);
                }
                Kill(obj);
            }
        }

        static void Kill(Object obj)
        {
            obj.m_destroyed = true;
            Object.s_all.Remove(obj);
            if (obj is MonoBehaviour mb)
            {
                s_behaviours.Remove(mb);
                Coroutines.StopAll(mb);
                mb.m_invokes.Clear();
            }
        }

        static void DestroyComponent(Component c)
        {
            GameObject go = c.m_gameObject;
            if (c.m_awoken && IsEnabled(c) && go != null && go.activeInHierarchy) Message(c, "OnDisable");
            if (c.m_awoken) Message(c, "OnDestroy");
            go?.m_components.Remove(c);
            Kill(c);
        }

        static void DestroyObject(GameObject go)
        {
            if (go.activeInHierarchy) { go.m_activeSelf = false; ActiveChanged(go, false); }
            go.m_transform.m_parent?.m_children.Remove(go.m_transform);
            go.m_transform.m_parent = null;
            Finish(go);
        }

        static void Finish(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (!c.m_destroyed && c.m_awoken) Message(c, "OnDestroy");
            foreach (Transform t in go.m_transform.m_children.ToArray()) Finish(t.m_gameObject);
            foreach (Component c in go.m_components) Kill(c);
            Kill(go);
        }

        internal static void Reset()
        {
            foreach (Object o in Object.s_all.ToArray())
                if (!o.m_destroyed && (o is GameObject g ? g.m_transform.m_parent == null : !(o is Component)))
                    DestroyNow(o);
            foreach (Object o in Object.s_all.ToArray()) o.m_destroyed = true;
            Object.s_all.Clear();
            s_behaviours.Clear();
            s_pending.Clear();
        }
    }
}

// Stand-in for the Unity engine: Object.Instantiate's copy of an object tree (serialized fields, references remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();
        static readonly Dictionary<Type, List<FieldInfo>> s_fillable = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
            if (src == null) return CloneAsset(original);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(src, null, map);
            foreach (KeyValuePair<Object, Object> p in map)
                if (p.Key is ISerializationCallbackReceiver r) Call(r.OnBeforeSerialize);
            foreach (KeyValuePair<Object, Object> p in map)
                if (p.Key is Component c) CopyComponent(c, (Component)p.Value, map);
            root.name = src.name + "(Clone)";
            Transform st = src.m_transform, rt = root.m_transform;
            if (parent != null) rt.SetParent(parent, false);
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            else if (parent == null) { rt.localPosition = st.position; rt.localRotation = st.rotation; rt.localScale = st.lossyScale; }
            else if (worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
            foreach (Object o in map.Values)
                if (o is ISerializationCallbackReceiver r) Call(r.OnAfterDeserialize);
            if (src.m_activeSelf) root.SetActive(true);
            return map[original];
        }

        // An asset (material, scriptable object, ...): its copy constructor where it has one, else a field-wise copy.
        static Object CloneAsset(Object original)
        {
            Type t = original.GetType();
            ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { t }, null);
            Object c;
            if (ci != null)
            {
                c = (Object)ci.Invoke(new object[] { original });
                c.name = original.name + "(Clone)";
                return c;
            }
            c = original.CloneShallow();
            Dictionary<Object, Object> map = new Dictionary<Object, Object> { { original, c } };
            foreach (FieldInfo f in Fields(t))
                if (!f.IsStatic) f.SetValue(c, Copy(f.GetValue(original), map, 0));
            return c;
        }

        static void Call(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static GameObject CloneTree(GameObject g, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject n = new GameObject(g.name);
            n.m_activeSelf = parent == null ? false : g.m_activeSelf;
            n.layer = g.layer;
            n.tag = g.tag;
            map[g] = n;
            foreach (Component c in g.m_components)
            {
                if (c.m_destroyed) continue;
                Component nc;
                if (c is Transform)
                {
                    if (c.GetType() != typeof(Transform))
                    {
                        n.m_components.Remove(n.m_transform);
                        n.m_transform.m_destroyed = true;
                        Object.s_all.Remove(n.m_transform);
                        n.m_transform = (Transform)Lifecycle.Create(n, c.GetType());
                        n.m_components.Insert(0, n.m_transform);
                    }
                    nc = n.m_transform;
                }
                else
                {
                    nc = Lifecycle.Create(n, c.GetType());
                    n.m_components.Add(nc);
                }
                map[c] = nc;
            }
            if (parent != null)
            {
                n.m_transform.m_parent = parent;
                parent.m_children.Add(n.m_transform);
            }
            foreach (Transform ch in g.m_transform.m_children) CloneTree(ch.m_gameObject, n.m_transform, map);
            return n;
        }

        static void CopyComponent(Component s, Component d, Dictionary<Object, Object> map)
        {
            if (s is Transform st)
            {
                Transform dt = (Transform)d;
                dt.localPosition = st.localPosition;
                dt.localRotation = st.localRotation;
                dt.localScale = st.localScale;
            }
            if (s is Behaviour sb) ((Behaviour)d).m_enabled = sb.m_enabled;
            d.hideFlags = s.hideFlags;
            foreach (FieldInfo f in Fields(s.GetType()))
            {
                try { f.SetValue(d, Copy(f.GetValue(s), map, 0)); }
                catch (Exception) { }
            }
        }

        internal static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

        // The fields Instantiate copies: the serialized ones (public or [SerializeField], of a type Unity serializes) of
        // the game's classes; every field but delegates of the engine's and SDKs' stand-ins.
        static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> l;
            if (s_fields.TryGetValue(type, out l)) return l;
            l = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (IsEngine(t) || Serialized(f))
                        l.Add(f);
                }
            s_fields[type] = l;
            return l;
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && Serializable(f.FieldType);
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // As Unity's serializer does for a game component as it is made: a serialized array or list that holds nothing
        // gets an empty one, and a serialized [Serializable] class of the game's an instance; the fields of such classes
        // and structs are filled alike (to the serializer's depth).
        internal static void FillSerialized(object o, Assembly game, int depth)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in Fillable(o.GetType(), game))
            {
                Type t = f.FieldType;
                object v = f.GetValue(o);
                if (v == null)
                {
                    if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t)) v = Activator.CreateInstance(t);
                    else
                    {
                        try { v = Activator.CreateInstance(t, true); }
                        catch (Exception) { continue; }
                    }
                    f.SetValue(o, v);
                }
                if (t.IsArray || IsList(t)) continue;
                FillSerialized(v, game, depth + 1);
                if (t.IsValueType) f.SetValue(o, v);
            }
        }

        static List<FieldInfo> Fillable(Type type, Assembly game)
        {
            List<FieldInfo> l;
            if (s_fillable.TryGetValue(type, out l)) return l;
            l = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    Type ft = f.FieldType;
                    bool collection = (ft.IsArray && !ft.GetElementType().IsArray && !IsList(ft.GetElementType())) || (IsList(ft) && !ft.GetGenericArguments()[0].IsArray && !IsList(ft.GetGenericArguments()[0]));
                    bool serializable = ft.Assembly == game && ft.IsSerializable && !ft.IsEnum && !ft.IsAbstract && !ft.IsGenericType && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft);
                    if ((collection || serializable) && Serialized(f)) l.Add(f);
                }
            s_fillable[type] = l;
            return l;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested arrays and lists pass this check here, though Unity's serializer skips them.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (IsList(t)) return Serializable(t.GetGenericArguments()[0]);
            if (IsEngine(t)) return true;
            return t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !t.IsInterface;
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o)
            {
                Object m;
                return map.TryGetValue(o, out m) ? m : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 7) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return v;
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (IsList(t))
            {
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) r.Add(Copy(e, map, depth + 1));
                return r;
            }
            if (v is ICollection)
            {
                try { return Activator.CreateInstance(t, v); }
                catch (Exception) { return v; }
            }
            if (!t.IsSerializable && !(IsEngine(t) && t.IsValueType)) return v;
            object c = v;
            if (!t.IsValueType)
            {
                try { c = Activator.CreateInstance(t, true); }
                catch (Exception) { return v; }
            }
            foreach (FieldInfo f in Fields(t))
                if (!f.IsStatic) f.SetValue(c, Copy(f.GetValue(v), map, depth + 1));
            return c;
        }
    }
}

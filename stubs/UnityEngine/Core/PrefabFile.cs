// Stand-in for the Unity engine: prefab assets under Resources, read from plain files (README: "Prefab files").
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // A prefab file is a JSON node for the root object: name, active, layer, tag, position, rotation (Euler), scale,
    // components (type names, or objects with "type" and serialized field values) and children (nodes). A field that
    // holds an engine object takes "#" (the root), "#A/B" (an object below it; ":Type" picks a component) or a
    // Resources path. An older form, a component type name a line, gives the root object's components only.
    internal static class PrefabFile
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject Read(string file)
        {
            string text = File.ReadAllText(file);
            List<Action> links = new List<Action>();
            GameObject root = text.TrimStart().StartsWith("{")
                ? Node(JObject.Parse(text), null, null, Path.GetFileNameWithoutExtension(file), file, links)
                : List(text, Path.GetFileNameWithoutExtension(file), file);
            foreach (Action link in links) link();
            return root;
        }

        static GameObject Asset(string name)
        {
            GameObject go = new GameObject(name);
            go.m_isAsset = true;
            go.m_transform.m_isAsset = true;
            return go;
        }

        static GameObject List(string text, string name, string file)
        {
            GameObject go = Asset(name);
            foreach (string line in text.Split('\n'))
            {
                string n = line.Trim();
                if (n.Length > 0 && !n.StartsWith("#")) Add(go, n, file);
            }
            return go;
        }

        static Component Add(GameObject go, string typeName, string file)
        {
            Type t = Resources.Find(typeName);
            if (t == null || !typeof(Component).IsAssignableFrom(t))
            {
                Debug.LogWarning("Prefab " + file + ": no component type " + typeName);
                return null;
            }
            return go.AddComponent(t) ?? go.GetComponent(t);
        }

        static GameObject Node(JObject n, GameObject root, Transform parent, string name, string file, List<Action> links)
        {
            GameObject go = Asset((string)n["name"] ?? name);
            root = root ?? go;
            if (parent != null) go.m_transform.SetParent(parent, false);
            if (n["active"] != null) go.m_activeSelf = (bool)n["active"];
            if (n["layer"] != null) go.layer = (int)n["layer"];
            if (n["tag"] != null) go.tag = (string)n["tag"];
            foreach (JToken c in n["components"] ?? new JArray())
            {
                Component comp = Add(go, c.Type == JTokenType.String ? (string)c : (string)c["type"], file);
                if (comp == null || !(c is JObject fields)) continue;
                foreach (JProperty p in fields.Properties())
                    if (p.Name != "type") links.Add(() => Set(comp, p.Name, p.Value, root, file));
            }
            Transform t = go.m_transform;
            if (n["position"] != null) t.localPosition = (Vector3)Value(typeof(Vector3), n["position"], root, file);
            if (n["rotation"] != null) t.localEulerAngles = (Vector3)Value(typeof(Vector3), n["rotation"], root, file);
            if (n["scale"] != null) t.localScale = (Vector3)Value(typeof(Vector3), n["scale"], root, file);
            foreach (JToken child in n["children"] ?? new JArray()) Node((JObject)child, root, t, null, file, links);
            return go;
        }

        internal static void Set(object target, string name, JToken value, GameObject root, string file)
        {
            // A field of that name; an engine stand-in's value may be a property.
            FieldInfo f = null;
            PropertyInfo p = null;
            for (Type t = target.GetType(); t != null && f == null && p == null; t = t.BaseType)
            {
                f = t.GetField(name, Members);
                p = f == null ? t.GetProperty(name, Members) : null;
            }
            if (f != null) f.SetValue(target, Value(f.FieldType, value, root, file));
            else if (p != null && p.CanWrite) p.SetValue(target, Value(p.PropertyType, value, root, file));
            else Debug.LogWarning("Prefab " + file + ": " + target.GetType().Name + " has no field " + name);
        }

        static object Value(Type type, JToken v, GameObject root, string file)
        {
            if (v.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference(type, (string)v, root, file);
            Type element = type.IsArray ? type.GetElementType()
                : Cloner.IsList(type) ? type.GetGenericArguments()[0] : null;
            if (element != null && v is JArray items)
            {
                IList l = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    object e = Value(element, items[i], root, file);
                    if (type.IsArray) l[i] = e;
                    else l.Add(e);
                }
                return l;
            }
            if (v is JObject members && !type.IsPrimitive && type != typeof(string) && !typeof(IDictionary).IsAssignableFrom(type))
            {
                object o = Activator.CreateInstance(type, true);
                foreach (JProperty p in members.Properties()) Set(o, p.Name, p.Value, root, file);
                return o;
            }
            if (v is JArray parts && type.IsValueType && !type.IsPrimitive)
            {
                // A vector or colour as [x, y, z] / [r, g, b, a]: its fields in order.
                object o = Activator.CreateInstance(type);
                FieldInfo[] fs = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                for (int i = 0; i < parts.Count && i < fs.Length; i++) fs[i].SetValue(o, parts[i].ToObject(fs[i].FieldType));
                return o;
            }
            return v.ToObject(type);
        }

        static Object Reference(Type type, string s, GameObject root, string file)
        {
            if (!s.StartsWith("#"))
            {
                Object asset = Resources.Load(s, type);
                if (asset == null) Debug.LogWarning("Prefab " + file + ": no " + type.Name + " at " + s);
                return asset;
            }
            string path = s.Substring(1);
            int colon = path.IndexOf(':');
            Type want = colon < 0 ? type : Resources.Find(path.Substring(colon + 1));
            if (colon >= 0) path = path.Substring(0, colon);
            Transform t = root.m_transform.Find(path);
            Object found = t == null ? null
                : want == typeof(GameObject) || want == typeof(Object) ? t.m_gameObject
                : (Object)t.m_gameObject.GetComponent(want);
            if (found == null) Debug.LogWarning("Prefab " + file + ": no " + (want?.Name ?? path) + " at " + s);
            return found;
        }
    }
}

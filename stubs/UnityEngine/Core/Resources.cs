// Stand-in for the Unity engine: Resources (assets from the build output's Resources folder), TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_bytes;
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }
        public byte[] bytes { get { return m_bytes; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static Dictionary<string, List<string>> s_index;
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly string[] s_text = { ".txt", ".json", ".bytes", ".xml", ".csv", ".yaml", ".html", ".htm", ".fnt", ".tsv" };

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        static Dictionary<string, List<string>> Index
        {
            get
            {
                if (s_index != null) return s_index;
                s_index = new Dictionary<string, List<string>>();
                if (!Directory.Exists(Root)) return s_index;
                foreach (string f in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                {
                    if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    string key = Key(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length));
                    List<string> l;
                    if (!s_index.TryGetValue(key, out l)) s_index[key] = l = new List<string>();
                    l.Add(f);
                }
                return s_index;
            }
        }
        static string Key(string path) { return path.Replace('\\', '/').Trim('/').ToLowerInvariant(); }

        static Type EngineType(string name) { return typeof(Object).Assembly.GetType("UnityEngine." + name); }

        // What an asset file loads as, given its extension (null: whatever type is asked for).
        static Type KindOf(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".prefab") return typeof(GameObject);
            if (s_text.Contains(ext) || ext == "") return typeof(TextAsset);
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".tga" || ext == ".psd") return EngineType("Texture2D");
            if (ext == ".wav" || ext == ".ogg" || ext == ".mp3" || ext == ".aif") return EngineType("AudioClip");
            if (ext == ".mat") return EngineType("Material");
            if (ext == ".asset") return typeof(ScriptableObject);
            if (ext == ".compute") return EngineType("ComputeShader");
            if (ext == ".controller") return EngineType("RuntimeAnimatorController");
            return null;
        }

        internal static Type Find(string typeName)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(typeName) ?? a.GetType("UnityEngine." + typeName);
                if (t != null) return t;
            }
            return null;
        }

        static Object Make(string file, Type type)
        {
            string key = file + "|" + type.FullName;
            Object o;
            if (s_cache.TryGetValue(key, out o) && o) return o;
            Type kind = KindOf(file);
            if (kind == typeof(GameObject))
            {
                if (type != typeof(GameObject) && type != typeof(Object) && !typeof(Component).IsAssignableFrom(type)) return null;
                Object cached;
                GameObject go = s_cache.TryGetValue(file, out cached) && cached ? (GameObject)cached : (GameObject)(s_cache[file] = PrefabFile.Read(file));
                if (type == typeof(GameObject) || type == typeof(Object)) return go;
                return go.GetComponent(type);
            }
            else if (kind == typeof(TextAsset))
            {
                if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
                o = new TextAsset(File.ReadAllBytes(file));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && (kind == null || kind == typeof(ScriptableObject)))
            {
                if (type.IsAbstract) return null;
                ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
                if (Path.GetExtension(file).ToLowerInvariant() == ".json")
                    Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(file), so);
                Messages.Call(so, "Awake", null, false);
                Messages.Call(so, "OnEnable", null, false);
                o = so;
            }
            else
            {
                if (kind != null && !type.IsAssignableFrom(kind) && !(kind == EngineType("Texture2D") && type == EngineType("Sprite"))) return null;
                Type t = kind != null && type.IsAssignableFrom(kind) ? kind : type;
                if (t == null || t.IsAbstract || t == typeof(Object) || t == typeof(GameObject) || !typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t)) return null;
                o = Blank(t);
                if (o == null) return null;
                // A controller file is JSON of the controller's states and parameters.
                if (kind == EngineType("RuntimeAnimatorController")) Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(file), o);
            }
            o.name = Path.GetFileNameWithoutExtension(file);
            o.m_isAsset = true;
            s_cache[key] = o;
            return o;
        }
        // A blank asset of the type: its parameterless constructor, else another with default arguments.
        static Object Blank(Type t)
        {
            foreach (System.Reflection.ConstructorInfo ci in t.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length))
            {
                System.Reflection.ParameterInfo[] ps = ci.GetParameters();
                if (ps.Any(p => p.ParameterType == t)) continue;
                try { return (Object)ci.Invoke(ps.Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray()); }
                catch (Exception) { }
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            List<string> files;
            if (path == null || !Index.TryGetValue(Key(path), out files)) return null;
            foreach (string f in files)
            {
                Object o = Make(f, systemTypeInstance);
                if (o != null) return o;
            }
            return null;
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string k = Key(path);
            List<Object> r = new List<Object>();
            foreach (var e in Index.OrderBy(e => e.Key, StringComparer.Ordinal))
            {
                if (k.Length > 0 && e.Key != k && !e.Key.StartsWith(k + "/")) continue;
                foreach (string f in e.Value)
                {
                    Object o = Make(f, systemTypeInstance);
                    if (o != null) r.Add(o);
                }
            }
            return r.ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.Typed(Object.s_all.Where(o => !o.m_destroyed), type); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.s_all.Where(o => !o.m_destroyed).OfType<T>().ToArray(); }

        /// <summary>
        /// Finishes at once and frees nothing, unlike Unity, which unloads unused assets over later
        /// frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }

        internal static void Reset()
        {
            s_cache.Clear();
            s_index = null;
        }
    }
}

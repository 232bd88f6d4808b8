// Stand-in for Photon's ExitGames.Client.Photon library: Hashtable, SupportClass and the ToStringFull extension.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(IDictionary<object, object> other) : base(other) { }

        // As in Photon, a missing key reads as null.
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (KeyValuePair<object, object> kv in (Dictionary<object, object>)this)
                yield return new DictionaryEntry(kv.Key, kv.Value);
        }

        public override string ToString() { return this.ToStringFull(); }
    }

    public static class SupportClass
    {
        public static int GetTickCount() { return Environment.TickCount; }
    }

    public static class Extensions
    {
        public static string ToStringFull(this IDictionary<object, object> dict)
        {
            if (dict == null) return "null";
            return "{" + string.Join(", ", dict.Select(kv => "(" + kv.Key?.GetType().Name + ")" + kv.Key + "=(" + kv.Value?.GetType().Name + ")" + kv.Value)) + "}";
        }
    }
}

// Stand-in for the I2 Localization library: LocalizationManager's term lookup, from a language source in Resources.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static Dictionary<string, string> s_terms;

        // The source is the text resource "I2Languages", one "Category/Term,Translation" a line; a term it lacks gives null.
        public static string GetTranslation(string Term)
        {
            if (s_terms == null)
            {
                s_terms = new Dictionary<string, string>();
                TextAsset source = Resources.Load<TextAsset>("I2Languages");
                if (source != null)
                {
                    foreach (string line in source.text.Split('\n'))
                    {
                        int comma = line.IndexOf(',');
                        if (comma > 0) s_terms[line.Substring(0, comma)] = line.Substring(comma + 1).TrimEnd('\r');
                    }
                }
            }
            string translation;
            return Term != null && s_terms.TryGetValue(Term, out translation) ? translation : null;
        }
    }
}

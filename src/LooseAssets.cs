/*
 * Keeps a serializable list of path and asset pairs on a component, used as a small map with a
 * linear search by exact path.
 */
using System.Collections.Generic;
using UnityEngine;

public class LooseAssets : MonoBehaviour
{
    [System.Serializable()]
    public class LooseAsset
    {
        public LooseAsset(string path, Object asset)
        {
            Path = path;
            Asset = asset;
        }
        public string Path;
        public Object Asset;
    }

    public List<LooseAsset> m_looseAssets = new List<LooseAsset>();

    /// <summary>
    /// Adding a path that is already listed replaces its asset rather than adding a duplicate, so a
    /// path added through here appears once.
    /// </summary>
    public void Add(string path, Object asset)
    {
        for (int i = 0, c = m_looseAssets.Count; i < c; i++)
        {
            if (m_looseAssets[i].Path.CompareTo(path) == 0)
            {
                m_looseAssets[i].Asset = asset;
                return;
            }
        }
        m_looseAssets.Add(new LooseAsset(path, asset));
    }

    /// <summary>
    /// Returns false with asset set to null when no entry's path matches.
    /// </summary>
    public bool TryGetValue(string path, out Object asset)
    {
        asset = null;
        for (int i = 0, c = m_looseAssets.Count; i < c; i++)
        {
            if (m_looseAssets[i].Path.CompareTo(path) == 0)
            {
                asset = m_looseAssets[i].Asset;
                return true;
            }
        }
        return false;
    }
}

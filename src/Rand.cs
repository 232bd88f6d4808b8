/*
 * Extends BasicRand by keeping every instance in a static set from construction until Dispose, and
 * by recording the MonoBehaviour that owns it. Both Init overloads set that parent and log an
 * error when called while the level is past LevelReady and before Unloading.
 */
using System.Collections.Generic;
using UnityEngine;

public class Rand : BasicRand
{
    /// <summary>
    /// The set holds strong references, so a Rand stays listed and is never finalised until Dispose
    /// is called explicitly.
    /// </summary>
    public static HashSet<Rand> m_all = new HashSet<Rand>();

    private MonoBehaviour m_parent = null;

    // Creator
    public Rand()
    {
        m_all.Add(this);
    }
    // Cleanup
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
        }
        m_all.Remove(this);
        m_parent = null;
        base.Dispose(disposing);
    }
    // Initialise using a random seed
    public void Init(MonoBehaviour parent)
    {
        // Calls BasicRand.Init(), which draws the seed from Unity's global generator.
        Init();
        m_parent = parent;
        // Rands created between LevelReady and Unloading, both exclusive, are reported
        // because they are not serialised.
        if ((LevelData.levelLoadState > LevelData.LevelLoadState.LevelReady) && (LevelData.levelLoadState < LevelData.LevelLoadState.Unloading))
        {
            Debug.LogError("Creating a Rand during gameplay. This will not serialise [click me]", m_parent);
        }
    }
    // Initialise using a specific seed
    public void Init(MonoBehaviour parent, int seed)
    {
        base.Init(seed);
        m_parent = parent;
        if ((LevelData.levelLoadState > LevelData.LevelLoadState.LevelReady) && (LevelData.levelLoadState < LevelData.LevelLoadState.Unloading))
        {
            Debug.LogError("Creating a Rand during gameplay. This will not serialise [click me]", m_parent);
        }
    }
    /// <summary>
    /// RandTools reads this both to name the Rand and to re-initialise it.
    /// </summary>
    public MonoBehaviour parent
    {
        get { return m_parent; }
    }
}

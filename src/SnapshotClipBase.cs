/*
 * Base for snapshot clips: keeps the name set by Init and returns 1 for environment scaling,
 * leaving volume and distances to subclasses.
 */
using UnityEngine;

public abstract class SnapshotClipBase : IClip
{
    public void Init(string name)
    {
        m_name = name;
    }

    public string GetName()
    {
        return m_name;
    }

    public float CalculateScalerForEnvironment(AudioLocation location, AudioDataType type, bool debugDraw)
    {
        return 1f;
    }

    public abstract float GetVolume();
    public abstract float GetMinDistance(AudioDataType type);
    public abstract float GetMaxDistance(AudioDataType type);
    public abstract float GetMaxDistanceLowThreat();

    private string m_name;
}

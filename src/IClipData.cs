/*
 * Base of all clip data: stores the clip name and makes subclasses report which backend type they
 * belong to.
 */
using System;
using UnityEngine;

public abstract class IClipData
{
    public enum Type
    {
        Unity,
        FMOD,
        FMODSnapshot
    }

    private string m_clipName;

    protected IClipData()
    {
    }

    public string clipName
    {
        get
        {
            return m_clipName;
        }
        set
        {
            m_clipName = value;
        }
    }

    public abstract Type type { get; }

    public virtual void ValidateData()
    {
        // An empty name is only logged and left as is. Length is read directly, so the name must
        // be set before validation.
        if (m_clipName.Length == 0)
        {
            Debug.LogError("Missing clip name");
        }
    }
}

/*
 * Small handle naming a playing clip by array slot, unique id and name. An index of -1 marks it
 * invalid, and both the constructor and SetInvalid set that.
 */
using UnityEngine;

public class AudioClipInstance
{
    private int m_arrayIndex;
    private long m_uniqueId;
    private string m_name;

    public AudioClipInstance()
    {
        SetInvalid();
    }

    public void Set( int arrayIndex, long uniqueid, string name )
    {
        m_arrayIndex = arrayIndex;
        m_uniqueId = uniqueid;
        m_name = name;
    }

    /// <summary>
    /// Copies all three fields from another handle, including an invalid one.
    /// </summary>
    public void Set( AudioClipInstance rhs )
    {
        m_arrayIndex = rhs.m_arrayIndex;
        m_uniqueId = rhs.m_uniqueId;
        m_name = rhs.m_name;
    }

    /// <summary>
    /// Only the index is reset; id and name keep their old values, so check Valid before trusting
    /// them.
    /// </summary>
    public void SetInvalid()
    {
        m_arrayIndex = -1;
    }

    public bool Valid
    {
        get
        {
            return m_arrayIndex != -1;
        }
    }

    public int ArrayIndex
    {
        get
        {
            return m_arrayIndex;
        }
    }

    public long UniqueId
    {
        get
        {
            return m_uniqueId;
        }
    }

    public string Name
    {
        get
        {
            return m_name;
        }
    }
}

/*
 * Wraps a System.Random seeded either from Unity's global generator or from a given seed, and
 * builds Unity-style helpers (unit circle, unit sphere, rotation, bool, sign) on its draws. Every
 * draw sets a dirty flag, so a later Init logs an error because the values already handed out came
 * from the old seed. Init must run before any draw, since m_random is only created there, and
 * Dispose drops it again.
 */
using System;
using UnityEngine;

public class BasicRand : IDisposable
{
    public const float PI_D2 = (Mathf.PI / 2.0f);
    public const float PI_2 = (Mathf.PI * 2.0f);

    private int m_seed;
    private System.Random m_random;
    /// <summary>
    /// Set by every draw and cleared by Init; it is only read to warn about re-seeding after use.
    /// </summary>
    private bool m_dirty;

    // Creator
    public BasicRand()
    {
    }
    // Destructor
    ~BasicRand()
    {
        Dispose(false);
    }
    // Cleanup - Can be overriden (but still called).
	public void Dispose()
	{
		Dispose(true);
		System.GC.SuppressFinalize(this);
	}
	protected virtual void Dispose(bool disposing)
	{
        if (disposing)
        {
        }
        m_random = null;
	}
    // Initialise
    public void Init()
    {
        if (m_dirty)
        {
            Debug.LogError("Initialising after being used. Random values will have been using the wrong seed");
        }
        m_dirty = false;
        m_seed = UnityEngine.Random.Range(0, int.MaxValue);
        m_random = new System.Random(m_seed);
    }
    // Initialise
    public void Init(int seed)
    {
        if (m_dirty)
        {
            Debug.LogError("Initialising after being used. Random values will have been using the wrong seed");
        }
        m_dirty = false;
        m_seed = seed;
        m_random = new System.Random(m_seed);
    }
    // Retrieve the current seed being used
    public int seed
    {
        get { return m_seed; }
    }
    // RANGE [0.0f->1.0f]
    public float value
    {
        get
        {
            m_dirty = true;
            return (float)m_random.NextDouble();
        }
    }
    public float Range(float min, float max)
    {
        m_dirty = true;
        // The result lies in [min, max) because NextDouble stays below 1; e.g. Range(2, 4) with a
        // draw of 0.5 gives 3.
        return ((float)(m_random.NextDouble() * (max - min))) + min;
    }
    public int Range(int min, int max)
    {
        m_dirty = true;
        // max is exclusive here, so Range(0, 2) returns 0 or 1.
        return m_random.Next(min, max);
    }
    public Vector2 insideUnitCircle
    {
        get
        {
            // Drops z, projecting the sphere point onto the xy plane.
            Vector3 vec = insideUnitSphere;
            return new Vector2(vec.x, vec.y);
        }
    }
    public Vector3 insideUnitSphere
    {
        // The radius is the cube root of a uniform draw, e.g. a draw of 0.125 gives radius 0.5.
        get { return onUnitSphere * Mathf.Pow(value, 0.3333333333333333f); }
    }
    public Vector3 onUnitSphere
    {
        get
        {
            float alpha = Range(0.0f, PI_2);
            // Latitude in [-PI/2, PI/2]: 1 - sqrt(value) lies in (0, 1], e.g. value 0.25 with sign
            // -1 gives -PI/4.
            float beta = (sign * (1.0f - Mathf.Sqrt(value))) * PI_D2;
            return new Vector3(Mathf.Cos(alpha) * Mathf.Cos(beta), Mathf.Sin(beta), Mathf.Sin(alpha) * Mathf.Cos(beta));
        }
    }
    public Quaternion rotation
    {
        get { return rotationUniform; }
    }
    public Quaternion rotationUniform
    {
        get { return Quaternion.FromToRotation(Vector3.forward, onUnitSphere); }
    }
    public bool boolean
    {
        get { return Range(0, 2) != 0; }
    }
    public float sign
    {
        get { return boolean ? 1.0f : -1.0f; }
    }
}

using DeterministicGameplay.Random;
using UnityEngine;

// An Item that starts relocated to a hiding spot.
public class RelocatingItem : Item
{
    /// <summary>
    /// Item moved to a hiding spot on Start, using a random source that must be supplied through
    /// SetBasicRand first.
    /// </summary>
    public ItemRelocator m_relocator = new ItemRelocator();

    protected BasicRand m_basicRand;
    private bool m_relocated;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        Relocate();
    }

    protected override void OnDestroy()
    {
        // This item disposes the random source it was given, so it cannot be shared with anything
        // that outlives it.
        if (m_basicRand != null)
        {
            m_basicRand.Dispose();
            m_basicRand = null;
        }

        base.OnDestroy();
    }

    public void SetBasicRand(BasicRand random)
    {
        m_basicRand = random;
    }

    internal void Relocate()
    {
        // Do it once
        if (!m_relocated)
        {
            m_relocated = true;
            // Proxy items don't physically live in the scene, so don't move them.
            if (!m_IsProxyItem)
            {
                if (m_basicRand == null)
                {
                    Debug.LogError("Relocating item created without basicRand passed in [CLICK ME]", gameObject);
                }
                else
                {
                    m_relocator.Relocate(this, m_basicRand);
                }
            }
        }
    }
}

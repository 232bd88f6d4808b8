/*
 * Blends two branches of a music tree, a from branch and a to branch, by moving a lerp value
 * between 0 and 1 over a blend time. Each frame the from branch gets volumeScale*(1-lerp) and the
 * to branch gets volumeScale*lerp. Either branch can itself be a CrossFade, so the nodes nest into
 * a chain. A child whose Update returns false is replaced by whatever its Detach returns, and is
 * then disposed. Once a blend out reaches 0, this node returns false, so its owner keeps only the
 * from branch.
 */
using UnityEngine;

public class CrossFade : MusicBlender
{
    private enum State
    {
        BlendIn,
        BlendOut,
        ReadyToDelete
    }

    /// <summary>
    /// Starts in BlendIn. Only BlendOut() moves it to BlendOut, and ReadyToDelete is never left.
    /// </summary>
    private State m_state;
    private MusicObject m_from;
    private MusicObject m_to;
    /// <summary>
    /// At 0 only the from branch is heard; at 1 only the to branch is heard.
    /// </summary>
    private float m_lerpVal = 0f;
    private float m_timeToBlend = 0f;
    private bool m_deleteAfterBlend;

    public CrossFade(MusicObject from, MusicObject to, float timeToBlend, bool deleteAfterBlend)
    {
        m_state = State.BlendIn;
        m_from = from;
        m_to = to;
        m_lerpVal = 0f;
        m_timeToBlend = timeToBlend;
        m_deleteAfterBlend = deleteAfterBlend;
    }

    public override void BlendOut(float timeToBlend)
    {
        m_state = State.BlendOut;
        m_timeToBlend = timeToBlend;
        m_deleteAfterBlend = true;
    }

    public override bool Update(float volumeScale, float dt)
    {
        switch (m_state)
        {
            case State.BlendIn:
                // Example: with timeToBlend 2 and dt 0.5, each frame adds 0.25, so the value
                // reaches 1 after 4 frames. A zero or negative blend time jumps straight to 1.
                m_lerpVal = m_timeToBlend > 0f ? Mathf.Min(1f, m_lerpVal + (dt/m_timeToBlend)) : 1f;
                // The lerp value stays at 1, so this runs on every later frame while m_from is
                // non-null. A nested CrossFade in m_from is therefore consumed one level per
                // frame, because its Detach hands back its own from branch.
                if (m_deleteAfterBlend && m_lerpVal == 1f && m_from != null)
                {
                    CleanUp(ref m_from);
                }
                break;

            case State.BlendOut:
                // Lowering the lerp value fades the to branch out and the from branch back in;
                // reaching 0 marks this node for removal, and its parent keeps the from branch.
                m_lerpVal = m_timeToBlend > 0f ? Mathf.Max(0f, m_lerpVal - (dt / m_timeToBlend)) : 0f;
                // BlendOut also sets the delete flag, so in this state reaching 0 always ends the
                // node.
                if (m_deleteAfterBlend && m_lerpVal == 0f)
                {
                    m_state = State.ReadyToDelete;
                }
                break;

            case State.ReadyToDelete:
                m_lerpVal = 0f;
                break;
        }

        // Children are updated after the lerp step, so they receive this frame's volumes.
        if (m_from != null && !m_from.Update(volumeScale * (1f - m_lerpVal), dt))
        {
            CleanUp(ref m_from);
        }
        if (m_to != null && !m_to.Update( volumeScale * m_lerpVal, dt))
        {
            CleanUp(ref m_to);
        }

        // False makes the owner, either MusicManager.Update or a parent CrossFade, detach and then
        // dispose this node.
        return (m_state != State.ReadyToDelete);
    }

    /// <summary>
    /// Detach must run before Dispose: it pulls out the branch worth keeping, so that branch is not
    /// freed along with the child.
    /// </summary>
    private void CleanUp(ref MusicObject child)
    {
        MusicObject temp = child;
        child = child.Detach();

        temp.Dispose();
        temp = null;
    }

    public override bool IsReadyToDelete()
    {
        return (m_state == State.ReadyToDelete);
    }

    /// <summary>
    /// Searches the from subtree first, then the to subtree. It returns this node when a direct
    /// child matches; otherwise it returns the deepest blender found by recursion, or null.
    /// </summary>
    public override MusicBlender GetBlenderForMusic(AudioClipInstance inst)
    {
        if (m_from != null)
        {
            if (m_from.IsObject(inst))
            {
                return this;
            }
            MusicBlender blender = m_from.GetBlenderForMusic(inst);
            if (blender != null)
            {
                return blender;
            }
        }

        if (m_to != null)
        {
            if (m_to.IsObject(inst))
            {
                return this;
            }
            MusicBlender blender = m_to.GetBlenderForMusic(inst);
            if (blender != null)
            {
                return blender;
            }
        }

        return null;
    }

    /// <summary>
    /// A blender never matches an instance itself; only leaf objects compare clip ids.
    /// </summary>
    public override bool IsObject(AudioClipInstance inst)
    {
        return false;
    }

    public override MusicObject Detach()
    {
        // we lose the 'from' passed into us, since it was blended out
        MusicObject ret = m_from;
        m_from = null;
        return ret;
    }

    /// <summary>
    /// Children are disposed only on an explicit Dispose, not from the finalizer. The fields are
    /// cleared in both cases.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (m_from != null)
            {
                m_from.Dispose();
            }
            if (m_to != null)
            {
                m_to.Dispose();
            }
        }

        m_from = null;
        m_to = null;

        base.Dispose(disposing);
    }
}

/*
 * An abstract music tree node using the dispose pattern. The public Dispose calls Dispose(true)
 * and suppresses finalization, while the finalizer calls Dispose(false). Subclasses therefore
 * touch other objects only when disposing is true.
 */
using System;
using UnityEngine;

public abstract class MusicObject : System.IDisposable
{
    /// <summary>
    /// Returns false when the owner should detach and dispose this node.
    /// </summary>
    public abstract bool Update(float volumeScale, float dt);
    public abstract bool IsReadyToDelete();
    public abstract MusicBlender GetBlenderForMusic(AudioClipInstance inst);
    public abstract bool IsObject(AudioClipInstance inst);
    public abstract MusicObject Detach();

    protected MusicObject()
    {
    }

    ~MusicObject()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}

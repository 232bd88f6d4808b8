/*
 * A music tree node that can fade its content out; MusicManager.StopMusic finds one through
 * GetBlenderForMusic and calls BlendOut.
 */
using UnityEngine;

public abstract class MusicBlender : MusicObject
{
    public abstract void BlendOut(float timeToBlend);
}

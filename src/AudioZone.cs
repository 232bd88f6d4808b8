/*
 * Zone emitters whose volume, pitch, occlusion and pause behaviour come from inspector fields,
 * always in the SFX category. Their default is Mute: while listeners exist but none gets an
 * audible position, the clip starts or keeps playing at zero volume instead of stopping.
 */
using UnityEngine;

public abstract class AudioZone : AudioZoneBase
{
    [Range(0.0f, 1.0f)]
    public float m_volumeMultiplier = 1.0f;

    [Range(0.0f, 2.0f)]
    public float m_pitchMultiplier = 1.0f;

    public bool m_occluded = false;
    public bool m_playWhenPaused = false;

    public override bool Loop()
    {
        return m_loop;
    }

    public override bool PlayWhenPaused()
    {
        return m_playWhenPaused;
    }

    public override float VolumeMultiplier()
    {
        return m_volumeMultiplier;
    }

    public override float PitchMultiplier()
    {
        return m_pitchMultiplier;
    }

    public override bool[] GetOccluded()
    {
        // One occlusion flag is reported twice, as a two-element array.
        return new bool[] { m_occluded, m_occluded };
    }

    public override AudioManager.Category AudioCategory()
    {
        return AudioManager.Category.SFX;
    }

    protected override ShouldPlayRet GetDefaultShouldPlay()
    {
        return ShouldPlayRet.Mute;
    }
}

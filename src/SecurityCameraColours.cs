/*
 * Inspector-editable colour presets for a security camera in two states, normal and sensed, each
 * giving side, line and projector colours, plus two flash timing values.
 */
using UnityEngine;

public class SecurityCameraColours : MonoBehaviour
{
    /// <summary>
    /// Channels are bytes from 0 to 255; side alpha 30 is fainter than line alpha 95, and projector
    /// alpha 255 is opaque.
    /// </summary>
    public Color32 m_normalColourSide_RGBA = new Color32(0x44, 0x4C, 0x56, 30);     // 68, 76, 86, 30;
    public Color32 m_normalColourLine_RGBA = new Color32(7, 159, 65, 95);           // 7, 159, 65, 95;
    public Color32 m_normalColourProjector_RGBA = new Color32(22, 116, 138, 255);   // 22, 116, 138, 255;

    public Color32 m_sensedColourSide_RGBA = new Color32(114, 72, 73, 30);          // 114, 72, 73, 30;
    public Color32 m_sensedColourLine_RGBA = new Color32(159, 86, 7, 95);           // 159, 86, 7, 95;
    public Color32 m_sensedColourProjector_RGBA = new Color32(133, 106, 96, 255);   // 133, 106, 96, 255;

    public float m_timeToFlash = 1.5f;
    public int m_numFlashes = 8;
}

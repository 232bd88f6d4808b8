/*
 * Holds a vision cone's distance, timing and field-of-view values, read from level data under a
 * key prefix, and blends two cones field by field into a caller-supplied object.
 */
using UnityEngine;

// Wraps the parameters that define a frustum so we can interpolate them.
public class VisionConeFrustum
{
    public float m_maxDistance;
    public float m_instantSeeDistance;
    public float m_maxTimeToSee;
    public float m_horizontalFOVDegrees;
    public float m_verticalFOVDegrees;

    public VisionConeFrustum()
    {

    }
    /// <summary>
    /// Each key is the prefix plus a suffix; for example, the prefix "Guard." reads
    /// "Guard.MaxDistance".
    /// </summary>
    public VisionConeFrustum(LevelData levelData, string path)
    {
        levelData.TryGetValue(path + "MaxDistance", out m_maxDistance);
        levelData.TryGetValue(path + "InstantSeeDistance", out m_instantSeeDistance);
        levelData.TryGetValue(path + "MaxTimeToSee", out m_maxTimeToSee);
        levelData.TryGetValue(path + "HorizontalFOVDeg", out m_horizontalFOVDegrees);
        levelData.TryGetValue(path + "VerticalFOVDeg", out m_verticalFOVDegrees);
    }

    /// <summary>
    /// res is either b itself or scratch, so callers must not modify res when it is b, and each
    /// blended call overwrites scratch.
    /// </summary>
    public static void Lerp(out VisionConeFrustum res, VisionConeFrustum a, VisionConeFrustum b, float lerpVal, VisionConeFrustum scratch)
    {
        if (a == b || lerpVal == 1.0f)
        {
            // For perf, we're not copying; this won't catch all so callers accessing this data must pay attention.
            res = b;
        }
        else
        {
            // With lerpVal 0.5 and max distances 10 and 20, the result is 15; Mathf.Lerp clamps
            // lerpVal to 0 to 1, and a lerpVal of 0 still copies a's values into scratch.
            res = scratch;
            res.m_maxDistance = Mathf.Lerp(a.m_maxDistance, b.m_maxDistance, lerpVal);
            res.m_instantSeeDistance = Mathf.Lerp(a.m_instantSeeDistance, b.m_instantSeeDistance, lerpVal);
            res.m_maxTimeToSee = Mathf.Lerp(a.m_maxTimeToSee, b.m_maxTimeToSee, lerpVal);
            res.m_horizontalFOVDegrees = Mathf.Lerp(a.m_horizontalFOVDegrees, b.m_horizontalFOVDegrees, lerpVal);
            res.m_verticalFOVDegrees = Mathf.Lerp(a.m_verticalFOVDegrees, b.m_verticalFOVDegrees, lerpVal);
        }
    }
}
